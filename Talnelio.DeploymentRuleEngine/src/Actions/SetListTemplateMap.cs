/*
 * Chooses a target list template for a list item by looking up its source server template number
 * in a user-defined map of ListTemplateMapEntry rows. Items that get no template are marked as not
 * to be deployed. Entries is the stored parameter, and _mapping is a lookup rebuilt from it on
 * every assignment, so both must change through the property. Candidates come either from the
 * target site, for items without parent options, or from the lists of the template chosen for the
 * parent site. Both GetBestMatch overloads then apply the same selection rules to those
 * candidates.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Talnelio.Common.Collection;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;

namespace Talnelio.DeploymentRuleEngine.Actions {
	[DataContractAttribute(Name = "ListTemplateMap", Namespace = "DRE")]
	[RuleEditorAttribute("Talnelio.DeploymentRuleEngine.Gui.RulesEditors.SetListTemplateMapEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null", "")]
	[RulePartUsageAttribute(MaxInstances=1)]
	[RulePartInfoStoreTypeUsage(InfoStoreType=InfoStoreType.OD)]
	[RulePartInfoStoreTypeUsage(InfoStoreType=InfoStoreType.STS)]
	[RulePartInfoStoreTypeUsage(InfoStoreType=InfoStoreType.OTL)]
	[RulePartInfoStoreTypeUsage(InfoStoreType=InfoStoreType.WSS)]
	public class SetListTemplateMap : DeploymentAction {
		/// <summary>
		/// Maps a source server template number to every entry for it. It is filled only by the
		/// Entries setter.
		/// </summary>
		private OneToListMap<int,ListTemplateMapEntry> _mapping;
		public SetListTemplateMap(List<ListTemplateMapEntry> entries) {
			Entries = entries;
		}
		

		#region Parameters
		List<ListTemplateMapEntry> _entries;
		[DataMember]
		public List<ListTemplateMapEntry> Entries {
			get { return _entries; }
			set {
				if (_entries == value) return;
				_entries = value;
				if (_entries != null) {
					_mapping = new OneToListMap<int, ListTemplateMapEntry>();
					foreach (ListTemplateMapEntry entry in _entries) {
						_mapping.AddValue(entry.SourceServerTemplate,entry);
					}
				}
				RaiseActionModified();
			}
		}
		#endregion

		protected override void ConcreteExecute(DeployItemsOptions options, InfoItem item) {

			// Both are null when the action was built from Default and never given entries.
			if (_mapping == null || _entries == null) {
				throw new InvalidOperationException("There are no entries in mapping.");
			}

			SPS2003BaseList baseList = item as SPS2003BaseList;
			CompositeDeploymentOptions compOptions = options[item as CompositeInfoItem];
			if (compOptions == null) {
				compOptions = new CompositeDeploymentOptions(options, item as CompositeInfoItem);
				options[item as CompositeInfoItem] = compOptions;
			}

			//"do not deploy" option for non-list elements
			if(baseList == null) {
				compOptions.TargetType = typeof(IDoNotDeployOption);
				return;
			}

			if (item.Parent == null || options[item.Parent] == null) {
				if (options.Target is SPS2003Site) {
					SPS2003Site site = (SPS2003Site)options.Target;
					IEnumerable<SPS2003ListTemplate> lists;

					// Area listings are always looked up as source template 103 against the site's
					// base-type-0 lists, whatever their own ServerTemplate is.
					if (item is SPS2003AreaListing) {
						lists = site.GetCreatableLists(0);
						compOptions.ListTemplate = GetBestMatch(103, lists);
					}
					else {
						// Other lists are only matched against site lists of their own base type.
						lists = site.GetCreatableLists(baseList.BaseType);
						compOptions.ListTemplate = GetBestMatch(baseList.ServerTemplate, lists);
					}
				}
			}
			else {
				CompositeDeploymentOptions parentOptions = options[item.Parent];

				if (Utils.IsSiteType(parentOptions.TargetType)) {
					if (parentOptions.Template != null) {
						bool onlyVisible = (parentOptions.TargetType == typeof(SPS2003RootWss));

						IEnumerable<SPS2003SiteTemplateList> creatable = parentOptions.Template.GetCreatableLists(onlyVisible);
						IEnumerable<SPS2003SiteTemplateList> autocreated = parentOptions.Template.GetAutocreatedLists(onlyVisible);

						// Creatable and autocreated lists are merged with duplicates dropped,
						// creatable first. This gives GetBestMatch candidates with AutoCreated
						// both true and false to choose between.
						List<SPS2003SiteTemplateList> templateLists = new List<SPS2003SiteTemplateList>();
						foreach (SPS2003SiteTemplateList listTemplate in creatable) {
							if (!templateLists.Contains(listTemplate))
								templateLists.Add(listTemplate);
						}
						foreach (SPS2003SiteTemplateList listTemplate in autocreated) {
							if (!templateLists.Contains(listTemplate))
							templateLists.Add(listTemplate);
						}

						compOptions.ListTemplate = GetBestMatch(baseList.ServerTemplate, templateLists.ToArray());
					}
				}
			}
			// This is also reached when no site or parent template could be examined, so any list
			// left without a template is excluded from deployment.
			if (compOptions.ListTemplate == null) {
				compOptions.TargetType = typeof(IDoNotDeployOption);
				return;
			}
		}

		/// <summary>
		/// Tries the mapping entries for the source number in turn and returns from the first one
		/// whose target type is offered. A single candidate wins outright. With several candidates,
		/// PreferExisting picks the first autocreated one, otherwise the first non-autocreated one,
		/// falling back to the first candidate. Example: an entry with target 101 and
		/// PreferExisting set, against candidates 101 (not autocreated) and 101 (autocreated),
		/// returns the autocreated one. Returns null when no entry matches.
		/// </summary>
		private SPS2003SiteTemplateList GetBestMatch(int sourceServerTemplate, IEnumerable<SPS2003SiteTemplateList> listTemplates) {
			var listMappings = _mapping.GetValuesCollection(sourceServerTemplate);
			if (listMappings.Count == 0) {
				return null;
			}

			List<SPS2003SiteTemplateList> lists = new List<SPS2003SiteTemplateList>(listTemplates);

			foreach (ListTemplateMapEntry listMapping in listMappings) {
				var selected = lists.FindAll(delegate(SPS2003SiteTemplateList template) { return template.Type == listMapping.TargetServerTemplate; });

				if (selected.Count == 0) {
					continue;
				}
				if (selected.Count == 1) {
					return selected[0];
				}

				if (listMapping.PreferExisting) {
					var exists = selected.FindAll(delegate(SPS2003SiteTemplateList template) { return template.AutoCreated; });
					if (exists.Count > 0) return exists[0];
				}
				else {
					var createNew = selected.FindAll(delegate(SPS2003SiteTemplateList template) { return !template.AutoCreated; });
					if (createNew.Count > 0) return createNew[0];
				}
				return selected[0];
			}
			return null;
		}

		/// <summary>
		/// Applies the same rules as the other overload, comparing ServerTemplate and
		/// IsAutomaticallyCreated on site list templates.
		/// </summary>
		private SPS2003ListTemplate GetBestMatch(int sourceServerTemplate, IEnumerable<SPS2003ListTemplate> listTemplates) {
			var listMappings = _mapping.GetValuesCollection(sourceServerTemplate);
			if (listMappings.Count == 0) {
				return null;
			}

			List<SPS2003ListTemplate> lists = new List<SPS2003ListTemplate>(listTemplates);

			foreach (ListTemplateMapEntry listMapping in listMappings) {
				var selected = lists.FindAll(delegate(SPS2003ListTemplate template) { return template.ServerTemplate == listMapping.TargetServerTemplate; });

				if (selected.Count == 0) {
					continue;
				}
				if (selected.Count == 1) {
					return selected[0];
				}

				if (listMapping.PreferExisting) {
					var exists = selected.FindAll(delegate(SPS2003ListTemplate template) { return template.IsAutomaticallyCreated; });
					if (exists.Count > 0) return exists[0];
				}
				else {
					var createNew = selected.FindAll(delegate(SPS2003ListTemplate template) { return !template.IsAutomaticallyCreated; });
					if (createNew.Count > 0) return createNew[0];
				}
				return selected[0];
			}
			return null;
		}

		public override bool IsComplete {
			get {
				// An empty list builds an empty lookup, so it counts as incomplete, just like
				// null.
				return (_entries != null && _entries.Count > 0 && _mapping != null && _mapping.Count > 0);
			}
		}

		#region Static Properties
		public static SetListTemplateMap Default {
			get {
				return new SetListTemplateMap(null);
			}
		}
		#endregion

		#region IRulePart Members
		public override double Priority { get { return 400; } }
		#endregion



		#region Action Edit and Cancel handling

		private Data _data;
		private bool _inEdit;

		/// <summary>
		/// The list object is copied, so adding to or removing from the current Entries list does
		/// not change the snapshot.
		/// </summary>
		public override void BeginEdit() {
			if (!_inEdit) {
				_data = new Data();
				if (_entries != null) {
					_data.entries = new List<ListTemplateMapEntry>(_entries);
				}
				else {
					_data.entries = new List<ListTemplateMapEntry>(0);
				}
				_inEdit = true;
			}
		}

		public override void EndEdit() {
			if (_inEdit) {
				_data = new Data();
				_inEdit = false;
				RaiseActionModified();
			}
		}

		public override void CancelEdit() {
			if (_inEdit) {
				// Restores a copy taken at BeginEdit and rebuilds the lookup from it. A null
				// list before editing comes back as an empty list.
				Entries = _data.entries;
				_data = new Data();
				_inEdit = false;
				RaiseActionModified();
			}
		}

		private struct Data {
			internal List<ListTemplateMapEntry> entries;
		}

		#endregion



	}
}

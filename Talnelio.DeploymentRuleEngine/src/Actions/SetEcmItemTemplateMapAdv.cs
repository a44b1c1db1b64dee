/*
 * Maps a named item property value to an SPS2003 list template in the item's deployment options,
 * and marks items without a template source as do-not-deploy. The Entries setter and CancelEdit
 * keep _mapping, a lookup from source value to entries, matched to _entries. ConcreteExecute reads
 * the property, looks up the entries and hands them with the candidate templates to a GetBestMatch
 * overload. Among several matches it always prefers auto-created templates and never reads a
 * per-entry preference.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Talnelio.Common.Collection;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Talnelio.Common.RuleEngine.Gui;

namespace Talnelio.DeploymentRuleEngine.Actions
{
	/// <summary>
	/// DataContract fixes the serialized name and namespace independently of the class name.
	/// </summary>
	[DataContract(Name = "EcmItemTemplateMapAdv", Namespace = "DRE")]
	[RuleEditor("Talnelio.DeploymentRuleEngine.Gui.RulesEditors.SetEcmItemTemplateMapAdvEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null")]
	[Talnelio.Common.RuleEngine.RulePartUsage(MaxInstances = 1)]
	[RulePartInfoStoreTypeUsage(InfoStoreType = Talnelio.DE2.BusinessLogic.InfoStoreType.Portal)]
	[RulePartInfoStoreTypeUsage(InfoStoreType = Talnelio.DE2.BusinessLogic.InfoStoreType.DataConnectionFile)]
	[RulePartInfoStoreTypeUsage(InfoStoreType = Talnelio.DE2.BusinessLogic.InfoStoreType.DataTransformation)]
	[RulePartInfoStoreTypeUsage(InfoStoreType = Talnelio.DE2.BusinessLogic.InfoStoreType.DataViewCore)]
	[RulePartInfoStoreTypeUsage(InfoStoreType = Talnelio.DE2.BusinessLogic.InfoStoreType.Folder)]
	[RulePartInfoStoreTypeUsage(InfoStoreType = Talnelio.DE2.BusinessLogic.InfoStoreType.FormsLibrary)]
	[RulePartInfoStoreTypeUsage(InfoStoreType = Talnelio.DE2.BusinessLogic.InfoStoreType.FormTemplate)]
	[RulePartInfoStoreTypeUsage(InfoStoreType = Talnelio.DE2.BusinessLogic.InfoStoreType.Library)]
	public class SetEcmItemTemplateMapAdv : DeploymentAction
	{
		/// <summary>
		/// The setters run here, so a non-null entry list builds _mapping; null returns early
		/// because _entries is already null.
		/// </summary>
		public SetEcmItemTemplateMapAdv(string sourcePropertyName,
									  List<EcmItemTemplateMapEntryAdv> entries)
		{
			SourcePropertyName = sourcePropertyName;
			Entries = entries;
		}

		/// <summary>
		/// DataContractSerializer assigns DataMember properties through their setters without
		/// running constructors, so deserialization builds _mapping here.
		/// </summary>
		[DataMember]
		public List<EcmItemTemplateMapEntryAdv> Entries
		{
			get
			{
				return _entries;
			}
			set
			{
				// Reassigning the same list instance neither re-indexes nor raises ActionModified.
				if (_entries == value)
				{
					return;
				}
				_entries = value;
				// A null assignment keeps the earlier _mapping; ConcreteExecute and IsComplete
				// therefore also check _entries.
				if (_entries != null)
				{
					_mapping = new OneToListMap<string, EcmItemTemplateMapEntryAdv>();
					foreach (EcmItemTemplateMapEntryAdv listMapping in _entries)
					{
						// Entries sharing a source value form one list in insertion order, which
						// GetBestMatch walks front to back.
						_mapping.AddValue(listMapping.SourcePropertyValue, listMapping);
					}
				}
				RaiseActionModified();
			}
		}

		/// <summary>
		/// Chooses the list template for one item from the deployment target, or from the parent's
		/// site template when the parent has options.
		/// </summary>
		protected override void ConcreteExecute(DeployItemsOptions options, Talnelio.DE2.BusinessLogic.InfoItem item)
		{
			if (_mapping == null || _entries == null)
			{
				throw new InvalidOperationException("There are no entries in mapping.");
			}

			var compositeItem = item as CompositeInfoItem;
			var itemOptions = options[item as CompositeInfoItem];
			// Options are created and stored when missing, so later rules reading options for this
			// item see the same object.
			if (itemOptions == null)
			{
				itemOptions = new CompositeDeploymentOptions(options, item as CompositeInfoItem);
				options[item as CompositeInfoItem] = itemOptions;
			}
			// Only composite items can take a list template; any other item is marked not to
			// deploy.
			if (compositeItem == null)
			{
				itemOptions.TargetType = typeof(IDoNotDeployOption);
				return;
			}

			object sourcePropertyValue = item.Properties.GetPropertyValueByDisplayName(SourcePropertyName);
			// A missing source value leaves the item with neither a template nor a do-not-deploy
			// mark.
			if (sourcePropertyValue == null)
			{
				return;
			}

			// Lookup uses ToString of the property value; for example, a boolean true becomes
			// "True" and must match an entry's SourcePropertyValue exactly.
			var listMappings = _mapping[sourcePropertyValue.ToString()];

			#region Set template for item
			// Items with no parent, or whose parent has no options, use the target's creatable
			// lists. A target that is not an SPS2003Site ends at the do-not-deploy line.
			if (item.Parent == null || options[item.Parent] == null)
			{
				var rootSPS2003Object = options.Target;
				var rootSPS2003Site = rootSPS2003Object as SPS2003Site;
				if (rootSPS2003Site != null)
				{
					var listTemplates = rootSPS2003Site.GetCreatableLists();
					itemOptions.ListTemplate = GetBestMatch(listMappings, listTemplates);
					return;
				}
			}
			else
			{
				// get listtemplate
				CompositeDeploymentOptions parentOptions = options[item.Parent];
				// The parent must deploy as a site type and carry a template; otherwise the item
				// is discarded below.
				if (Utils.IsSiteType(parentOptions.TargetType) && parentOptions.Template != null)
				{
					var isRoot = parentOptions.TargetType == typeof(SPS2003RootWss);

					// get in one array for more efficient processing
					var creatable = parentOptions.Template.GetCreatableLists(isRoot);
					var autoCreated = parentOptions.Template.GetAutocreatedLists(isRoot);
					var listTemplateList = new List<SPS2003SiteTemplateList>();
					// The list is deduplicated by Equals with creatable templates first, so within
					// each group GetBestMatch examines them before auto-created ones.
					foreach (SPS2003SiteTemplateList template in creatable)
					{
						if (!listTemplateList.Contains(template))
						{
							listTemplateList.Add(template);
						}
					}
					foreach (SPS2003SiteTemplateList template in autoCreated)
					{
						if (!listTemplateList.Contains(template))
						{
							listTemplateList.Add(template);
						}
					}

					itemOptions.ListTemplate = GetBestMatch(listMappings, listTemplateList.ToArray());
					return;
				}
			}

			// no luck so far, discard
			itemOptions.TargetType = typeof(IDoNotDeployOption);

			#endregion
		}

		/// <summary>
		/// The first entry whose TargetServerTemplate matches any candidate decides. Several
		/// matches resolve to the first auto-created one, or else the first one overall. Example:
		/// entries A(type 101) and B(type 100) against candidates 101 not auto, 101 auto and 100. A
		/// has two matches, so the auto-created 101 is returned.
		/// </summary>
		private static SPS2003SiteTemplateList GetBestMatch(IEnumerable<EcmItemTemplateMapEntryAdv> mappingEntries,
															IEnumerable<SPS2003SiteTemplateList> listTemplates)
		{
			var candidates = new List<SPS2003SiteTemplateList>(listTemplates);

			foreach (EcmItemTemplateMapEntryAdv listMapping in mappingEntries)
			{
				// get all candidates - correct template
				List<SPS2003SiteTemplateList> mappedCandidates = candidates.FindAll(
					delegate (SPS2003SiteTemplateList template)
					{
						return (template.Type == listMapping.TargetServerTemplate);
					});

				// no candidates? oh well..
				if (mappedCandidates.Count == 0)
				{
					// No match for this entry, so the next entry for the same source value is
					// tried.
					continue;
				}
				// one candidate, only one choice anyway...
				if (mappedCandidates.Count == 1)
				{
					return mappedCandidates[0];
				}

				// Auto-created matches win for every entry, unlike the preference-driven choice in
				// SetEcmItemTemplateMap.
				List<SPS2003SiteTemplateList> autoCreated = mappedCandidates.FindAll(
					delegate (SPS2003SiteTemplateList template)
					{
						return template.AutoCreated;
					});

				if (autoCreated.Count > 0)
				{
					return autoCreated[0];
				}

				// With two or more matches and none auto-created, all of them are
				// non-auto-created, so this returns the first one.
				List<SPS2003SiteTemplateList> nonAutoCreated = mappedCandidates.FindAll(
					delegate (SPS2003SiteTemplateList template)
					{
						return !template.AutoCreated;
					});

				if (nonAutoCreated.Count > 0)
				{
					return nonAutoCreated[0];
				}
				// return whatever we've got left...

				return mappedCandidates[0];
			}

			// Null when no entry matches or the list is empty; ConcreteExecute stores it as
			// ListTemplate and does not mark the item.
			return null;
		}
		/// <summary>
		/// Same selection over SPS2003ListTemplate objects, comparing ServerTemplate and preferring
		/// IsAutomaticallyCreated.
		/// </summary>
		private static SPS2003ListTemplate GetBestMatch(IEnumerable<EcmItemTemplateMapEntryAdv> mappingEntries,
															IEnumerable<SPS2003ListTemplate> listTemplates)
		{
			var candidates = new List<SPS2003ListTemplate>(listTemplates);

			foreach (var listMapping in mappingEntries)
			{
				// get all candidates - correct template
				List<SPS2003ListTemplate> mappedCandidates = candidates.FindAll(
					delegate (SPS2003ListTemplate template)
					{
						return (template.ServerTemplate == listMapping.TargetServerTemplate);
					});

				// no candidates? oh well..
				if (mappedCandidates.Count == 0)
				{
					continue;
				}
				// one candidate, only one choice anyway...
				if (mappedCandidates.Count == 1)
				{
					return mappedCandidates[0];
				}

				var autoCreated = mappedCandidates.FindAll(
				delegate (SPS2003ListTemplate template)
				{
					return template.IsAutomaticallyCreated;
				});

				if (autoCreated.Count > 0)
				{
					return autoCreated[0];
				}

				var nonAutoCreated = mappedCandidates.FindAll(
					delegate (SPS2003ListTemplate template)
					{
						return !template.IsAutomaticallyCreated;
					});

				if (nonAutoCreated.Count > 0)
				{
					return nonAutoCreated[0];
				}

				// return whatever we've got left...
				return mappedCandidates[0];
			}

			return null;
		}

		public override bool IsComplete
		{
			get
			{
				// Complete only with a non-empty property name and at least one entry present in
				// the map.
				return !string.IsNullOrEmpty(_sourcePropertyName)
					&& _entries != null
					&& _entries.Count > 0
					&& _mapping != null
					&& _mapping.Count > 0;
			}
		}

		[DataMember(Name = "SourcePropertyName")]
		public string SourcePropertyName
		{
			get
			{
				return _sourcePropertyName;
			}
			set
			{
				// A name change does not raise ActionModified.
				if (value == _sourcePropertyName)
				{
					return;
				}
				_sourcePropertyName = value;
			}
		}

		/// <summary>
		/// Built with no name and no entries, so it starts incomplete.
		/// </summary>
		public static SetEcmItemTemplateMapAdv Default => new SetEcmItemTemplateMapAdv(null, null);

		public override double Priority => 300;

		#region IEditable Members

		/// <summary>
		/// Holds the entry list saved by BeginEdit for CancelEdit.
		/// </summary>
		private struct Data
		{
			internal List<EcmItemTemplateMapEntryAdv> entries;
		}

		public override void BeginEdit()
		{
			// Nested BeginEdit calls keep the first snapshot.
			if (!_inEdit)
			{
				_data = new Data();
				if (_entries != null)
				{
					// A separate list, so entries added or removed during the edit do not reach
					// the snapshot.
					_data.entries = new List<EcmItemTemplateMapEntryAdv>(_entries);
				}
				else
				{
					// A null list is saved as empty; after a cancel, Entries is an empty list and
					// IsComplete is false.
					_data.entries = new List<EcmItemTemplateMapEntryAdv>(0);
				}
				_inEdit = true;
			}
		}

		public override void EndEdit()
		{
			if (_inEdit)
			{
				// _mapping is not rebuilt here, so it stays as built when Entries was last set or
				// an edit was cancelled.
				_data = new Data();
				_inEdit = false;
				RaiseActionModified();
			}
		}

		public override void CancelEdit()
		{
			if (_inEdit)
			{
				// _data.entries is non-null here because BeginEdit always stores a list. The field
				// is set directly, so the map is rebuilt inline.
				_entries = _data.entries;
				_mapping = new OneToListMap<string, EcmItemTemplateMapEntryAdv>();
				foreach (EcmItemTemplateMapEntryAdv listMapping in _entries)
				{
					_mapping.AddValue(listMapping.SourcePropertyValue, listMapping);
				}
				_data = new Data();
				_inEdit = false;
				RaiseActionModified();
			}
		}

		#endregion

		#region fields
		/// <summary>
		/// Lookup from SourcePropertyValue to its entries in list order, built from _entries.
		/// </summary>
		private OneToListMap<string, EcmItemTemplateMapEntryAdv> _mapping;
		private List<EcmItemTemplateMapEntryAdv> _entries;
		private string _sourcePropertyName;
		private Data _data;
		private bool _inEdit;
		#endregion
	}
}

/*
 * Maps each source list to a list template at the target, using an editable table of
 * source-to-target server template numbers. The Entries setter indexes that table by source
 * template into _mapping, which ConcreteExecute requires and both GetBestMatch overloads read.
 * Top-level items are matched against the target site's creatable list templates. Items whose
 * parent already has options are matched against the parent's chosen site template. Items that are
 * not lists are marked not to deploy, as are lists left without a template. BeginEdit, EndEdit and
 * CancelEdit snapshot and restore Entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Talnelio.Common.Collection;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;

namespace Talnelio.DeploymentRuleEngine.Actions
{
	#region SetListTemplateMapAdv

	[RuleEditor("Talnelio.DeploymentRuleEngine.Gui.RulesEditors.SetListTemplateMapAdvEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null", "")]
	[DataContract(Name = "ListTemplateMapAdv", Namespace = "DRE")]
	[RulePartUsage(MaxInstances = 1)]
	[RulePartInfoStoreTypeUsage(InfoStoreType = InfoStoreType.MOSS2007)]
	[RulePartInfoStoreTypeUsage(InfoStoreType = InfoStoreType.SPS2007)]
	[RulePartInfoStoreTypeUsage(InfoStoreType = InfoStoreType.SPS2003)]
	public class SetListTemplateMapAdv : DeploymentAction
    {
		public SetListTemplateMapAdv(List<ListTemplateMapAdvEntry> entries)
		{
			Entries = entries;
		}

		[DataMember]
		public List<ListTemplateMapAdvEntry> Entries
		{
			get { return _entries; }
			set
			{
				// Assigning the same list instance skips the rebuild, while a different instance,
				// even with equal contents, rebuilds _mapping. A null value leaves _mapping as it
				// was, but ConcreteExecute and IsComplete also check _entries.
				if (ReferenceEquals(_entries, value))
					return;

				_entries = value;

				if (_entries != null)
				{
					// Several entries may share one SourceServerTemplate; they are kept per key in
					// Entries order, which is the order GetBestMatch tries them.
					_mapping = new OneToListMap<int, ListTemplateMapAdvEntry>();
					foreach (var listMap in _entries)
						_mapping.AddValue(listMap.SourceServerTemplate, listMap);
				}
			}
		}

		protected override void ConcreteExecute(DeployItemsOptions options, InfoItem item)
		{
			// Running with no table throws instead of quietly deploying nothing.
			if (_mapping == null || _entries == null)
				throw new InvalidOperationException("There are no entries in mapping.");

			var list = item as SPS2003BaseList;
			var itemOpts = options[item as CompositeInfoItem];

			// Options are created before the list check so that a non-list item can be marked with
			// IDoNotDeployOption.
			if (itemOpts == null)
			{
				itemOpts = new CompositeDeploymentOptions(options, item as CompositeInfoItem);
				options[item as CompositeInfoItem] = itemOpts;
			}

			if (list == null)
			{
				itemOpts.TargetType = typeof(IDoNotDeployOption);
				return;
			}

			// An item counts as top-level when it has no parent or its parent has no options yet.
			// Then only an SPS2003Site target is searched, and only for templates of the source
			// list's base type.
			if (!(item.Parent != null && options[item.Parent] != null))
			{
				var target = options.Target;

				if (target is SPS2003Site)
				{
					var creatableLists = (target as SPS2003Site).GetCreatableLists(list.BaseType);

					itemOpts.ListTemplate = GetBestMatch(list, creatableLists);
				}
			}
			else
			{
				var parentOpts = options[item.Parent];
				// When the parent is not a site type or has no template, ListTemplate is left
				// unchanged here.
				if (Utils.IsSiteType(parentOpts.TargetType) && parentOpts.Template != null)
				{
					var isWss = parentOpts.TargetType == typeof(SPS2003RootWss);

					var creatableLists = parentOpts.Template.GetCreatableLists(isWss);
					var autoCreatedLists = parentOpts.Template.GetAutocreatedLists(isWss);

					// Creatable lists come first and auto-created ones after, so wherever a rule
					// below takes the first match, this order decides it.
					var listTemplates = new List<SPS2003SiteTemplateList>();
					listTemplates.AddRange(creatableLists);
					listTemplates.AddRange(autoCreatedLists);

					// When either language is unknown, the flag stays false, which enables the URL
					// fallback in GetBestMatch.
					bool isTargetLangauageSameAsSource = false;
					if (itemOpts.Language != null && parentOpts.Language != null)
						isTargetLangauageSameAsSource = itemOpts.Language.LanguageId == parentOpts.Language.LanguageId;

					itemOpts.ListTemplate = GetBestMatch(list, listTemplates.ToArray(), isTargetLangauageSameAsSource);
				}
			}

			// This also covers a top-level list whose target is not a site, and a parent without a
			// template, unless ListTemplate was already set.
			if (itemOpts.ListTemplate == null)
				itemOpts.TargetType = typeof(IDoNotDeployOption);
		}

		/// <summary>
		/// Tries the mapping entries for the list's ServerTemplate in order, skipping any entry
		/// with no candidate of its TargetServerTemplate. The first entry with at least one
		/// candidate decides the result, so later entries only matter when earlier target types are
		/// absent. Returns null when no entry applies.
		/// </summary>
		private SPS2003SiteTemplateList GetBestMatch(SPS2003BaseList list, IEnumerable<SPS2003SiteTemplateList> listTemplates, bool isTargetLangauageSameAsSource)
		{
			var sourceTemplate = list.ServerTemplate;

			var mappings = _mapping.GetValuesCollection(sourceTemplate);
			if (mappings.Count == 0) return null;

			var templateList = new List<SPS2003SiteTemplateList>(listTemplates);

			foreach (var listMapping in mappings)
			{
				var matchingTemplates = templateList.FindAll(
					delegate (SPS2003SiteTemplateList template) { return template.Type == listMapping.TargetServerTemplate; }
				);

				// A single candidate is taken without the title or URL checks.
				if (matchingTemplates.Count == 0) continue;
				if (matchingTemplates.Count == 1) return matchingTemplates[0];

				// With several candidates, an auto-created one titled like the source list wins
				// first. For example, a source "Shared Documents" list facing an auto-created
				// "Shared Documents" and a creatable template of the same type gets the
				// auto-created one.
				var autoCreatedList = matchingTemplates.FindAll(delegate (SPS2003SiteTemplateList template) { return template.AutoCreated; });
				if (autoCreatedList.Count > 0)
				{
					var listTitle = list.Title;
					var templateMatch = autoCreatedList.FindAll(delegate (SPS2003SiteTemplateList template) { return template.Title == listTitle; });

					if (templateMatch.Count > 0)
						return templateMatch[0];

					// When languages differ or are unknown, an auto-created template whose Url is
					// a suffix of the source list's Url is also accepted.
					if (!isTargetLangauageSameAsSource)
					{
						var sourceUlr = list.Url;
						var urlMatch = autoCreatedList.FindAll(delegate (SPS2003SiteTemplateList template) { return sourceUlr.EndsWith(template.Url); });

						if (urlMatch.Count > 0)
							return urlMatch[0];
					}

				}
				// The parent's "Template Name" property identifies the personal-site case; for the
				// two titles below, the first auto-created candidate is used even without a title
				// match.
				var parentTemplateObj = list.Parent.Properties.GetPropertyValueByName("Template Name");
				if (parentTemplateObj != null && parentTemplateObj.ToString().StartsWith("SPSPERS#"))
				{
					//On personal sites these libraries use their auto-created version
					if (list.Title.Equals("My Pictures") || list.Title.Equals("Private Documents"))
                    {
					    var autoCreatedOnlyList = matchingTemplates.FindAll(delegate (SPS2003SiteTemplateList template) { return template.AutoCreated; });
					    if (autoCreatedOnlyList.Count > 0)
						  return autoCreatedOnlyList[0];
			        }
				}

				//Prefer a template that is not auto-created
				var nonDoesntHaveUITemplates = matchingTemplates.FindAll(delegate (SPS2003SiteTemplateList template) { return !template.AutoCreated; });
				if (nonDoesntHaveUITemplates.Count > 0)
					return nonDoesntHaveUITemplates[0];

				// Reached only when every candidate is auto-created and none was picked by title,
				// URL or the personal-site rule.
				return matchingTemplates[0];
			}

			return null;
		}

		/// <summary>
		/// Overload for top-level lists with the same entry order and single-candidate rule. It
		/// then prefers an automatically created template with the list's title, then the first
		/// template that is not automatically created, then the first candidate. It has no URL or
		/// personal-site step.
		/// </summary>
		private SPS2003ListTemplate GetBestMatch(SPS2003BaseList list, IEnumerable<SPS2003ListTemplate> listTemplates)
		{
			var sourceTemplate = list.ServerTemplate;

			ReadOnlyCollection<ListTemplateMapAdvEntry> mappings = _mapping.GetValuesCollection(sourceTemplate);
			if (mappings.Count == 0) return null;

			var templateList = new List<SPS2003ListTemplate>(listTemplates);
			foreach (ListTemplateMapAdvEntry listMapping in mappings)
			{
				List<SPS2003ListTemplate> matchingTemplates = templateList.FindAll(
					delegate (SPS2003ListTemplate template) { return template.ServerTemplate == listMapping.TargetServerTemplate; }
				);

				if (matchingTemplates.Count == 0) continue;
				if (matchingTemplates.Count == 1) return matchingTemplates[0];

				List<SPS2003ListTemplate> autoCreatedList = matchingTemplates.FindAll(delegate (SPS2003ListTemplate template) { return template.IsAutomaticallyCreated; });
				if (autoCreatedList.Count > 0)
				{
					var listTitle = list.Title;
					var templateMatch = autoCreatedList.FindAll(
						delegate (SPS2003ListTemplate template) { return template.Title == listTitle; });

					if (templateMatch.Count > 0)
						return templateMatch[0];
				}

				var nonAutoCreatedList = matchingTemplates.FindAll(delegate (SPS2003ListTemplate template) { return !template.IsAutomaticallyCreated; });
				if (nonAutoCreatedList.Count > 0)
					return nonAutoCreatedList[0];

				return matchingTemplates[0];
			}

			return null;
		}

		/// <summary>
		/// Holds the snapshot of Entries taken by BeginEdit for CancelEdit.
		/// </summary>
		private struct Data
		{
			internal List<ListTemplateMapAdvEntry> entries;
		}

		public override bool IsComplete
		{
			// Default, with null entries, is therefore incomplete, and so is an empty list.
			get { return _entries != null && _entries.Count > 0 && _mapping != null && _mapping.Count > 0; }
		}

		public static SetListTemplateMapAdv Default
		{
			get { return new SetListTemplateMapAdv(null); }
		}

		public override double Priority
		{
			get { return 400d; }
		}

		public override void BeginEdit()
		{
			// Repeated BeginEdit calls keep the first snapshot. The copy is a new list holding the
			// same entry objects, so it reverts added or removed entries, not changes inside an
			// entry.
			if (!_inEdit)
			{
				_data = new Data();
				if (_entries != null)
				{
					_data.entries = new List<ListTemplateMapAdvEntry>(_entries);
				}
				else
				{
					// A null Entries is snapshotted as an empty list, so cancelling leaves Entries
					// empty rather than null.
					_data.entries = new List<ListTemplateMapAdvEntry>(0);
				}
				_inEdit = true;
			}
		}

		public override void EndEdit()
		{
			if (_inEdit)
			{
				// Dropping the snapshot commits the current Entries, and listeners are notified
				// once.
				_data = new Data();
				_inEdit = false;
				RaiseActionModified();
			}
		}

		public override void CancelEdit()
		{
			// The snapshot is always a new list instance, so restoring it never hits the setter's
			// same-reference shortcut.
			if (_inEdit)
			{
				// Restores through the setter, so _mapping is rebuilt from
				// the restored list.
				Entries = _data.entries;
				_data = new Data();
				_inEdit = false;
				RaiseActionModified();
			}
		}

		/// <summary>
		/// Holds entries grouped by source server template, derived from _entries only by the
		/// Entries setter.
		/// </summary>
		OneToListMap<int, ListTemplateMapAdvEntry> _mapping;
		List<ListTemplateMapAdvEntry> _entries;

		Data _data;
		/// <summary>
		/// True between BeginEdit and the matching EndEdit or CancelEdit.
		/// </summary>
		bool _inEdit;
	}

	#endregion
}

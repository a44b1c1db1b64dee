/*
 * Picks a list's target template by comparing a user-given display name, ignoring case, against
 * list templates available at the target. Lists whose parent already has options search the
 * parent's chosen site template first. Top-level lists search the target site's creatable list
 * templates. Both paths also search the list templates held under the nearest root site above the
 * target; for top-level lists, a match there replaces one found on the target site. When nothing
 * matches, the item's list template is left as it was.
 */
using System.Linq;
using System.Runtime.Serialization;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;

namespace Talnelio.DeploymentRuleEngine.Actions
{
    #region SetListTemplateName

    [RuleEditor("Talnelio.DeploymentRuleEngine.Gui.RulesEditors.SetListTemplateNameEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null", "")]
	[DataContract(Name = "ListTemplateName", Namespace = "DRE")]
	[RulePartUsage(MaxInstances = 1)]
	public class SetListTemplateName : DeploymentAction
    {
		public SetListTemplateName(string listTemplateName)
		{
			ListTemplateName = listTemplateName;
		}

		protected override void ConcreteExecute(DeployItemsOptions options, InfoItem item)
		{
			// Options are created and registered before any other check, so every item leaves with
			// an options entry.
			CompositeDeploymentOptions itemOpts = options[item as CompositeInfoItem];
			if (itemOpts == null)
			{
				itemOpts = new CompositeDeploymentOptions(options, item as CompositeInfoItem);
				options[item as CompositeInfoItem] = itemOpts;
			}

			// An item is top-level when it has no parent or its parent has no options; in that
			// case only an SPS2003Site target is searched.
			if (!(itemOpts.Item.Parent != null && options[itemOpts.Item.Parent] != null))
			{
				var target = options.Target as SPS2003Site;

				if (target == null)
					return;

				if (!string.IsNullOrEmpty(ListTemplateName))
				{
					// With ignoreCase set to true, the comparison is culture-sensitive and ignores
					// case; the first equal DisplayName wins.
					foreach (SPS2003ListTemplate listTemplate in target.GetCreatableLists())
					{
						if (string.Compare(this.ListTemplateName, listTemplate.DisplayName, true) == 0)
						{
							itemOpts.ListTemplate = listTemplate;
							break;
						}
					}

					// The walk starts at the target itself, so a target that is a root site stops
					// at once and the return below skips the second search; otherwise a match at
					// the root overrides the one just found.
					CompositeInfoItem currentLevel = options.Target;
					while (currentLevel != null && !(currentLevel is ISPS2003RootSite))
					{
						currentLevel = currentLevel.Parent;
					}

					if (currentLevel == null || currentLevel == options.Target)
						return;

					foreach (SPS2003ListTemplate listTemplate in currentLevel.OfType<SPS2003ListTemplate>())
					{
						if (string.Compare(this.ListTemplateName, listTemplate.DisplayName, true) == 0)
						{
							itemOpts.ListTemplate = listTemplate;
							return;
						}
					}
				}
			}
			else
			{
				var parentOptions = options[itemOpts.Item.Parent];

				// A parent mapped to a non-site type offers no list templates, so nothing is
				// chosen.
				if (!Utils.IsSiteType(parentOptions.TargetType))
					return;

				if (!string.IsNullOrEmpty(this.ListTemplateName))
				{
					var isRootWss = parentOptions.TargetType == typeof(SPS2003RootWss);

					SPS2003SiteTemplateList foundListTemplate = null;
					// A parent with no template offers no lists of its own; the root site is still searched.
					foreach (SPS2003SiteTemplateList listTemplate in parentOptions.Template?.GetCreatableLists(isRootWss) ?? Enumerable.Empty<SPS2003SiteTemplateList>())
					{
						if (string.Compare(this.ListTemplateName, listTemplate.DisplayName, true) == 0)
						{
							foundListTemplate = listTemplate;
							break;
						}
					}

					// A parent-template match ends the search, and only without one is the root
					// site consulted.
					if (foundListTemplate != null)
					{
						itemOpts.ListTemplate = foundListTemplate;
						return;
					}

					// Unlike the top-level path, a target that is itself a root site is searched
					// here too.
					CompositeInfoItem currentLevel = options.Target;
					while (currentLevel != null && !(currentLevel is ISPS2003RootSite))
					{
						currentLevel = currentLevel.Parent;
					}

					if (currentLevel == null)
						return;

					foreach (SPS2003ListTemplate listTemplate in currentLevel.OfType<SPS2003ListTemplate>())
					{
						if (string.Compare(this.ListTemplateName, listTemplate.DisplayName, true) == 0)
						{
							itemOpts.ListTemplate = listTemplate;
							return;
						}
					}
				}
			}
		}

		public override bool IsComplete
		{
			// Default passes null to the constructor, which overwrites the field's empty-string
			// initial value, so the action starts incomplete.
			get { return !string.IsNullOrEmpty(_listTemplateName); }
		}

		[DataMember]
		public string ListTemplateName
		{
			get
			{
				return _listTemplateName;
			}
			set
			{
				// Setting an equal string does nothing, and neither path raises a notification.
				if (value == _listTemplateName)
					return;

				_listTemplateName = value;
			}
		}

		public static SetListTemplateName Default
		{
			get { return new SetListTemplateName(null); }
		}

		public override double Priority
		{
			get { return 301d; }
		}

		public override void BeginEdit()
		{
			// Repeated BeginEdit calls keep the first snapshot.
			if (!_inEdit)
			{
				_data = new Data();
				_data.listTemplateName = _listTemplateName;
				_inEdit = true;
			}
		}

		public override void EndEdit()
		{
			if (_inEdit)
			{
				_data = new Data();
				_inEdit = false;
				RaiseActionModified();
			}
		}

		public override void CancelEdit()
		{
			if (_inEdit)
			{
				// Restores the field directly, bypassing the setter.
				_listTemplateName = _data.listTemplateName;
				_data = new Data();
				_inEdit = false;
				RaiseActionModified();
			}
		}

		struct Data
		{
			internal string listTemplateName;
		}

		Data _data;
		bool _inEdit;

		string _listTemplateName = string.Empty;
	}

	#endregion
}

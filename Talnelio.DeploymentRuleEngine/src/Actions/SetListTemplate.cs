/*
 * Picks the list template for one list item from a single configured server template number and
 * stores it in the item's CompositeDeploymentOptions, which live in the shared DeployItemsOptions.
 * A list with no parent options is matched against the target site's creatable lists. A sub-list
 * is matched against the site template already chosen for its parent, the value SetSiteTemplate
 * writes. BeginEdit, EndEdit and CancelEdit keep a snapshot so an edit can be rolled back.
 */
using System;
using System.Runtime.Serialization;

using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DeploymentRuleEngine.Actions {
	[DataContractAttribute(Name = "ListTemplate", Namespace = "DRE")]
	[RuleEditorAttribute("Talnelio.DeploymentRuleEngine.Gui.RulesEditors.SetListTemplateEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null", "")]
	[RulePartUsageAttribute(MaxInstances=1)]
	public class SetListTemplate : DeploymentAction {

		public SetListTemplate(int serverTemplate) {
			ServerTemplate = serverTemplate;
		}

		/// <summary>
		/// Only composite items are accepted. The options entry is created on first use, so later
		/// actions on the same item share it.
		/// </summary>
		protected override void ConcreteExecute(DeployItemsOptions options, InfoItem item) {
			CompositeInfoItem compositeInfoItem = item as CompositeInfoItem;
			if (compositeInfoItem == null) {
				throw new ArgumentException("item");
			}

			CompositeDeploymentOptions compOptions = options[compositeInfoItem];
			if (compOptions == null) {
				compOptions = new CompositeDeploymentOptions(options, compositeInfoItem);
				options[compositeInfoItem] = compOptions;
			}

			// In case of LIST
			if (compOptions.Item.Parent == null || options[compOptions.Item.Parent] == null) {
				// Siteless list
				if (!(options.Target is SPS2003Site)) {
					return;
				}

				SPS2003Site site = (SPS2003Site)options.Target;
				// Takes the first creatable list whose ServerTemplate equals the parameter. With
				// no match, or with the -1 default, ListTemplate stays as it was.
				foreach (SPS2003ListTemplate listTemplate in site.GetCreatableLists()) {
					if (ServerTemplate != -1 && listTemplate.ServerTemplate == ServerTemplate) {
						compOptions.ListTemplate = listTemplate;
						return;
					}
				}
				return;
			}

			// In case of SUB-LIST
			CompositeDeploymentOptions parentOptions = options[compOptions.Item.Parent];

			if (!Utils.IsSiteType(parentOptions.TargetType)) {
				return;
			}

			// When the parent is deployed as SPS2003RootWss, only visible lists are offered.
			bool onlyVisible = (parentOptions.TargetType == typeof(SPS2003RootWss));

			// Without a template chosen for the parent site there is nothing to match against, so
			// the item is left unchanged.
			if (parentOptions.Template == null) {
				return;
			}
			foreach (SPS2003SiteTemplateList siteTemplateList in parentOptions.Template.GetCreatableLists(onlyVisible)) {
				if( ServerTemplate != -1 && siteTemplateList.Type == ServerTemplate) {
					compOptions.ListTemplate = siteTemplateList;
					return;
				}
			}
		}

		public override bool IsComplete {
			get {
				// -1 is the unset value that Default uses, so the action counts as configured once
				// any other number is set.
				return (_serverTemplate != -1);
			}
		}

		#region Parameters
		private int _serverTemplate = -1;
		[DataMember]
		public int ServerTemplate {
			get { return _serverTemplate; }
			set {
				if (value == _serverTemplate) return;
				_serverTemplate = value;
			}
		}
		#endregion

		#region Static Properties
		public static SetListTemplate Default {
			get {
				return new SetListTemplate(-1);
			}
		}
		#endregion

		#region IRulePart Members
		public override double Priority { get { return 300; } }
		#endregion



		#region Action Edit and Cancel handling

		private Data _data;
		private bool _inEdit;

		/// <summary>
		/// The snapshot is taken only on the first call. Repeated BeginEdit calls keep the original
		/// value until EndEdit or CancelEdit.
		/// </summary>
		public override void BeginEdit() {
			if( !_inEdit ) {
				_data = new Data();
				_data.serverTemplate = _serverTemplate;
				_inEdit = true;
			}
		}

		public override void EndEdit() {
			if( _inEdit ) {
				_data = new Data();
				_inEdit = false;
				RaiseActionModified();
			}
		}

		public override void CancelEdit() {
			if( _inEdit ) {
				_serverTemplate = _data.serverTemplate;
				_data = new Data();
				_inEdit = false;
				RaiseActionModified();
			}
		}

		private struct Data {
			internal int serverTemplate;
		}

		#endregion



	}
}

/*
 * Picks a site template by title and stores it, with a language, in the item's
 * CompositeDeploymentOptions. Visible templates of the target info store are searched first,
 * preferring one whose language matches the language already in the options. Failing that, when
 * the target is not a virtual server, the custom site templates of the enclosing root site are
 * searched by the same title. The chosen Template is what list actions read from a parent's
 * options when offering lists.
 */
using System;
using System.Runtime.Serialization;

using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;

namespace Talnelio.DeploymentRuleEngine.Actions {
	[DataContract(Name = "SiteTemplate", Namespace = "DRE")]
	[RuleEditor("Talnelio.DeploymentRuleEngine.Gui.RulesEditors.SetSiteTemplateEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null", "")]
	[RulePartUsage(MaxInstances = 1)]
	public class SetSiteTemplate : DeploymentAction {

		public SetSiteTemplate(string siteTemplateName) {
			_siteTemplateName = siteTemplateName;
		}

		#region Parameters
		private string _siteTemplateName;
		[DataMember]
		public string SiteTemplateName {
			get { return _siteTemplateName; }
			set {
				if (value == _siteTemplateName) return;
				_siteTemplateName = value;
			}
		}
		#endregion

		protected override void ConcreteExecute(DeployItemsOptions options, InfoItem item) {
			CompositeDeploymentOptions compOptions = options[item as CompositeInfoItem];
			if (compOptions == null) {
				compOptions = new CompositeDeploymentOptions(options, item as CompositeInfoItem);
				options[item as CompositeInfoItem] = compOptions;
			}

			SPS2003Language sourceLanguage = compOptions.Language;
			SPS2003SiteTemplate sameNameTempplate = null;
			SPS2003SiteTemplate sameLanguageTemplate = null;
			bool hasSameNameTemplate = false;
			bool hasSameLanguageTemplate = false;
			SPS2003InfoStore targetInfoStore = (SPS2003InfoStore)options.Target.InfoStore;
			// Loops over every visible title match. Without a language match the last one seen is
			// kept, and a language match stops the loop at once.
			foreach (SPS2003SiteTemplate siteTemplate in targetInfoStore.SiteTemplates) {
				if (!siteTemplate.IsHidden && String.Compare(SiteTemplateName, siteTemplate.Title, true, System.Globalization.CultureInfo.CurrentCulture) == 0) {
					hasSameNameTemplate = true;
					sameNameTempplate = siteTemplate;
					if (sourceLanguage != null && siteTemplate.LanguageID == sourceLanguage.LanguageId) {
						hasSameLanguageTemplate = true;
						sameLanguageTemplate = siteTemplate;
						break;
					}
				}
			}
			// Example: if the title matches in two languages and one equals the options' language,
			// that one is used together with its own language.
			if (hasSameLanguageTemplate) {
				compOptions.Template = sameLanguageTemplate;
				SPS2003Language sourceSiteLanguage = targetInfoStore.GetLanguageById((int)sameLanguageTemplate.LanguageID);
				compOptions.UpdateSiteTemplateAndLanguage(sameLanguageTemplate, sourceSiteLanguage);
			}
			else if (hasSameNameTemplate) {
				compOptions.Template = sameNameTempplate;
				if (sourceLanguage != null) {
					SPS2003Language sourceSiteLanguage = targetInfoStore.GetLanguageById(sourceLanguage.LanguageId);
					compOptions.UpdateSiteTemplateAndLanguage(sameNameTempplate, sourceSiteLanguage);
				}
				else {
					SPS2003Language sourceSiteLanguage = targetInfoStore.GetLanguageById((int)sameNameTempplate.LanguageID);
					compOptions.UpdateSiteTemplateAndLanguage(sameNameTempplate, sourceSiteLanguage);
				}
			}
			else if (!(options.Target is SPS2003VirtualServer)) {
				// Walks up from the target through Parent until it reaches an SPS2003Site, so its
				// root site can be found.
				CompositeInfoItem parentItem = options.Target;
				while (!(parentItem is SPS2003Site)) {
					parentItem = parentItem.Parent;
				}
				ISPS2003RootSite parentSite = ((SPS2003Site)parentItem).GetRootSite();
				// Only root sites of type SPS2003RootWss offer custom templates. On this path only
				// Template is set, not the language, and a failed search leaves the options
				// unchanged.
				if (parentSite is SPS2003RootWss) {
					foreach (SPS2003SiteTemplate siteTemplate in ((SPS2003RootWss)parentSite).CustomSiteTemplates) {
						if (!siteTemplate.IsHidden && String.Compare(SiteTemplateName, siteTemplate.Title, true, System.Globalization.CultureInfo.CurrentCulture) == 0) {
							compOptions.Template = siteTemplate;
							break;
						}
					}
				}
			}
		}

		#region Static Properties
		public static SetSiteTemplate Default {
			get {
				return new SetSiteTemplate(null);
			}
		}
		#endregion

		#region IRulePart Members
		public override double Priority { get { return 150; } }
		#endregion



		#region Action Edit and Cancel handling

		private Data _data;
		private bool _inEdit;

		public override void BeginEdit() {
			if (!_inEdit) {
				_data = new Data();
				_data.siteTemplateName = _siteTemplateName;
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
				_siteTemplateName = _data.siteTemplateName;
				_data = new Data();
				_inEdit = false;
				RaiseActionModified();
			}
		}

		private struct Data {
			internal string siteTemplateName;
		}

		#endregion

		#region Check
		public override bool IsComplete {
			// Empty and null names both mean the action is not configured.
			get { return !string.IsNullOrEmpty(_siteTemplateName); }
		}
		#endregion
	}
}

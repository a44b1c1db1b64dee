/*
 * Sets one named deployment option on an item's CompositeDeploymentOptions, creating the options
 * if the item has none yet. The value is held as an object and read through ToString. Text options
 * get macro resolution, language ids and boolean options are parsed, and values that fail to parse
 * leave the options unchanged. Changing the language by name also swaps the site template for the
 * same template in the new language when the store has one. BeginEdit/CancelEdit/EndEdit snapshot
 * and restore both the option name and the value.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using Talnelio.Common;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;

namespace Talnelio.DeploymentRuleEngine.Actions
{
    [DataContract(Name = "SetDeployOption", Namespace = "DRE")]
    [RuleEditor("Talnelio.DeploymentRuleEngine.Gui.RulesEditors.SetDeployOptionEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null", "")]
    public class SetDeployOption : DeploymentAction
    {
        #region ------------------ Fields ------------------

        /// <summary>
        /// Held as an object so one action can carry text, a number or a boolean. Every case
        /// converts it with ToString.
        /// </summary>
        private object _value;

        private DeployOptionName _deployOption;
        private Data _data;
        private bool _inEdit = false;

        #endregion ------------------ Fields ------------------


        #region ------------------ Constructor ------------------

        public SetDeployOption(DeployOptionName deployOption, object value)
        {
            _deployOption = deployOption;
            _value = value;
        }

        #endregion ------------------ Constructor ------------------


        #region ------------------ Overriden Implementation ------------------
        protected override
        void ConcreteExecute(DE2.SPS2003.DeployItemsOptions options, InfoItem item)
        {
            // Only composite items carry deployment options, so any other item is rejected.
            CompositeInfoItem ciItem = item as CompositeInfoItem;

            if (ciItem == null)
                throw new ArgumentException("item");

            CompositeDeploymentOptions cdOptions = options[ciItem];

            if (cdOptions == null)
            {
                cdOptions = new CompositeDeploymentOptions(options, ciItem);
                options[ciItem] = cdOptions;
            }

            switch (_deployOption)
            {
                // Macros are resolved against the item only for non-empty text. An empty string is
                // stored as it is.
                case DeployOptionName.Description:
                    string desc = _value.ToString();
                    if (!string.IsNullOrEmpty(desc))
                        desc = MacrosResolver.ResolveMacros(desc, item);

                    cdOptions.Description = desc;
                    break;

                case DeployOptionName.Title:
                    string title = _value.ToString();
                    if (!string.IsNullOrEmpty(title))
                        title = MacrosResolver.ResolveMacros(title, item);

                    cdOptions.Title = title;
                    // The title also becomes the default title.
                    cdOptions.DefaultTitle = title;
                    break;

                case DeployOptionName.LanguageName:
                    // Languages are matched by exact, case-sensitive name in the target store. The
                    // first match is applied and ends the loop, and no match changes nothing.
                    foreach (SPS2003Language language in
                        ((SPS2003InfoStore)options.Target.InfoStore).LanguageCollection)
                    {
                        if (string.Compare(language.Name, _value.ToString()) == 0)
                        {
                            cdOptions.Language = language;
                            // update template
                            System.Collections.Generic.IEnumerable<SPS2003SiteTemplate> templates = ((SPS2003InfoStore)options.Target.InfoStore).SiteTemplates;
                            // Falls back to the store's first template, replaced by the template
                            // that has the current template's id in the chosen language. With no
                            // current template, the fallback is always used.
                            SPS2003SiteTemplate newTemplate = templates.FirstOrDefault();

                            foreach (SPS2003SiteTemplate template in templates)
                            {
                                if (cdOptions.Template != null &&
                                    template.LanguageID == language.LanguageId &&
                                    template.TemplateId == cdOptions.Template.TemplateId)
                                {
                                    newTemplate = template;
                                    break;
                                }
                            }
                            // The template and language are set together here, after Language was
                            // already assigned above.
                            cdOptions.UpdateSiteTemplateAndLanguage(newTemplate, language);
                            break;
                        }
                    }
                    break;

                case DeployOptionName.LanguageId:
                    int languageId;

                    // Unlike LanguageName, this case sets only the language and leaves the
                    // template as it is. A non-numeric value or an unknown id changes nothing.
                    if (int.TryParse(_value.ToString(), out languageId))
                    {
                        foreach (SPS2003Language language in
                            ((SPS2003InfoStore)options.Target.InfoStore).LanguageCollection)
                        {
                            if (language.LanguageId == languageId)
                            {
                                cdOptions.Language = language;
                                return;
                            }
                        }
                    }
                    break;

                case DeployOptionName.DeployFiles:
                    bool deployDocuments;
                    if (bool.TryParse(_value.ToString(), out deployDocuments))
                    {
                        cdOptions.DeployDocuments = deployDocuments;
                        // DeployFiles also sets DefaultDeployChildren, not
                        // DefaultDeployDocuments.
                        cdOptions.DefaultDeployChildren = deployDocuments;
                    }
                    break;

                case DeployOptionName.DeployHierarchy:
                    bool deployChildren;
                    if (bool.TryParse(_value.ToString(), out deployChildren))
                    {
                        // DeployHierarchy sets both the current and the default child-deployment
                        // flag.
                        cdOptions.DeployChildren = deployChildren;
                        cdOptions.DefaultDeployHierarchy = deployChildren;
                    }
                    break;

                case DeployOptionName.FlatDeploy:
                    bool flatDeploy;
                    if (bool.TryParse(_value.ToString(), out flatDeploy))
                    {
                        cdOptions.FlatDeploy = flatDeploy;
                        cdOptions.DefaultFlatDeploy = flatDeploy;
                    }
                    break;

                case DeployOptionName.EnableQuickLaunch:
                    bool onQuickLaunch;
                    if (bool.TryParse(_value.ToString(), out onQuickLaunch))
                    {
                        // A single flag sets both the list's quick-launch setting and the site's
                        // OnQuickLaunch setting.
                        cdOptions.EnableQuickLaunch = onQuickLaunch;
                        cdOptions.OnQuickLaunch = onQuickLaunch;
                    }
                    break;

                case DeployOptionName.InheritNavigation:
                    bool inheritNav;
                    if (bool.TryParse(_value.ToString(), out inheritNav))
                    {
                        cdOptions.InheritNavigation = inheritNav;
                    }
                    break;

                case DeployOptionName.OnTopNavigationBar:
                    bool showTopNav;
                    if (bool.TryParse(_value.ToString(), out showTopNav))
                    {
                        cdOptions.OnTopNavigationBar = showTopNav;
                    }
                    break;
            }
        }

        [DataMember]
        public object Value
        {
            get { return _value; }
            set
            {
                // The comparison is == on object, which is reference equality, so a new boxed
                // value always replaces the stored one.
                if (value == _value)
                    return;

                _value = value;
            }
        }

        [DataMember]
        public DeployOptionName DeployOption
        {
            get { return _deployOption; }
            set
            {
                if (value == _deployOption)
                    return;

                _deployOption = value;
            }
        }

        /// <summary>
        /// Needs both a value and a real option name. A value that later fails to parse still
        /// counts as complete.
        /// </summary>
        public override bool IsComplete
        {
            get
            {
                return
                    _value != null &&
                    _deployOption != DeployOptionName.Invalid;
            }
        }

        public static SetDeployOption Default
        {
            get
            {
                // The default starts incomplete, with an Invalid option and no value.
                return new SetDeployOption(DeployOptionName.Invalid, null);
            }
        }

        public override double Priority
        {
            get { return 100; }
        }

        #region IEditableRulePart Members
        private struct Data
        {
            internal object value;
            internal DeployOptionName deployOption;
        }

        public override void BeginEdit()
        {
            if (_inEdit)
                return;

            _data = new Data();
            _data.value = _value;
            _data.deployOption = _deployOption;

            _inEdit = true;
        }

        public override void EndEdit()
        {
            if (_inEdit == false)
                return;

            _data = new Data();
            _inEdit = false;
            RaiseActionModified();
        }

        public override void CancelEdit()
        {
            if (_inEdit == false)
                return;

            // Restores both the value and the option name saved by BeginEdit.
            _value = _data.value;
            _deployOption = _data.deployOption;
            _data = new Data();

            _inEdit = false;
            RaiseActionModified();
        }
        #endregion IEditableRulePart Members
        #endregion ------------------ Overriden Implementation ------------------
    }
}

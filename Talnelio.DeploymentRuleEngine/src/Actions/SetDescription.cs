/*
 * Sets the description in an item's deployment options, resolving macros in the text against the
 * item, and creates the options when the item has none. The description is serialized as a plain
 * string. BeginEdit/CancelEdit/EndEdit keep a copy of it so an edit can be undone, and each of
 * these calls returns at once when not in the matching edit state.
 */
using System;
using System.Runtime.Serialization;

using Talnelio.Common;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;

namespace Talnelio.DeploymentRuleEngine.Actions
{
    [DataContract(Name = "SetDescription", Namespace = "DRE")]
    [RulePartUsage(MaxInstances = 1)]
    [RuleEditor("Talnelio.DeploymentRuleEngine.Gui.RulesEditors.SetDescriptionEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null", "")]
    public class SetDescription : DeploymentAction
    {
        #region ------------------ Fields ------------------

        private string _description;
        private Data _data;
        private bool _inEdit = false;

        #endregion ------------------ Fields ------------------


        #region ------------------ Constructor ------------------

        public SetDescription(string description)
        {
            _description = description;
        }
        #endregion ------------------ Constructor ------------------


        #region ------------------ Overriden Implementation ------------------
        protected override
        void ConcreteExecute(DE2.SPS2003.DeployItemsOptions options, InfoItem item)
        {
            CompositeInfoItem ciItem = item as CompositeInfoItem;

            // Non-composite items have no deployment options and are rejected.
            if (ciItem == null)
                throw new ArgumentException("item");

            CompositeDeploymentOptions cdOptions = options[ciItem];

            if (cdOptions == null)
            {
                cdOptions = new CompositeDeploymentOptions(options, ciItem);
                options[ciItem] = cdOptions;
            }

            string desc = _description;
            // Macros are resolved only for non-empty text. Null or empty is written as it is,
            // which clears the description.
            if (!string.IsNullOrEmpty(desc))
                desc = MacrosResolver.ResolveMacros(desc, item);

            cdOptions.Description = desc;
        }

        #region IRulePart Member
        public override bool IsComplete
        {
            get
            {
                // An empty or null description makes the action incomplete, so Default starts
                // incomplete.
                return !string.IsNullOrEmpty(_description);
            }
        }
        #endregion IRulePart Member

        [DataMember]
        public string Description
        {
            get { return _description; }
            set
            {
                // Setting the same string returns early. Unlike EndEdit and CancelEdit, this
                // setter raises no modification event.
                if (value == _description)
                    return;

                _description = value;
            }
        }

        public static SetDescription Default
        {
            get
            {
                return new SetDescription(null);
            }
        }

        public override double Priority
        {
            get { return 1000; }
        }

        #region IEditableRulePart Members
        private struct Data
        {
            internal string description;
        }

        public override void BeginEdit()
        {
            if (_inEdit)
                return;

            _data = new Data();
            // Snapshot used by CancelEdit to undo changes made during the edit.
            _data.description = _description;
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

            // Restores the description saved by BeginEdit.
            _description = _data.description;
            _data = new Data();

            _inEdit = false;
            RaiseActionModified();
        }
        #endregion IEditableRulePart Members
        #endregion ------------------ Overriden Implementation ------------------
    }
}

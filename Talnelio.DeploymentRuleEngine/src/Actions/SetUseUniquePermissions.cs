/*
 * Marks the item's deployment options to use unique permissions. The action has no settings, so it
 * is always complete and its edit methods only track the _inEdit flag.
 */
using System.Runtime.Serialization;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Talnelio.DeploymentRuleEngine.Gui.RulesEditors;

namespace Talnelio.DeploymentRuleEngine.Actions
{
    [RuleEditor(GuiEditorType = typeof(SetUseUniquePermissionsEditor))]
    [DataContract(Name = "UseUniquePermissions", Namespace = "DRE")]
    [RulePartUsage(MaxInstances = 1)]
    public class SetUseUniquePermissions : DeploymentAction
    {
        #region Executing
        protected override void ConcreteExecute(DeployItemsOptions options, InfoItem item)
        {
            // Options for the item are created and registered on first use, so this flag is kept
            // for later actions on the same item.
            CompositeDeploymentOptions itemOptions = options[item as CompositeInfoItem];
            if (itemOptions == null)
            {
                itemOptions = new CompositeDeploymentOptions(options, item as CompositeInfoItem);
                options[item as CompositeInfoItem] = itemOptions;
            }
            // Always sets the flag to true; nothing in this action turns it off.
            itemOptions.UseUniquePermissions = true;
        }
        #endregion

        #region RulePart properties
        public override bool IsComplete
        {
            get { return (true); }
        }
        #endregion

        #region Static methods

        public static SetUseUniquePermissions Default//for GUI creating
        {
            get { return new SetUseUniquePermissions(); }
        }

        #endregion

        #region Rule Part properties

        public override double Priority
        {
            get { return 1000d; }
        }
        #endregion

        #region IEditableObjectEx Members

        /// <summary>
        /// Is the object in a BeginEdit call which has not been matched.
        /// </summary>
        bool _inEdit;
        /// <summary>
        /// Begins an edit on an object.
        /// </summary>
        public override void BeginEdit()
        {
            // There is no state to copy; the flag only pairs this call with a later EndEdit or
            // CancelEdit.
            if (!_inEdit)
            {
                _inEdit = true;
            }
        }
        /// <summary>
        /// Pushes changes since BeginEdit or IBindingList.AddNew into the underlying object.
        /// </summary>
        public override void EndEdit()
        {
            if (_inEdit)
            {
                _inEdit = false;
                RaiseActionModified();
            }
        }
        /// <summary>
        /// Discards changes since the last BeginEdit or IBindingList.AddNew call.
        /// </summary>
        public override void CancelEdit()
        {
            if (_inEdit)
            {
                // Nothing is restored, but the change is still reported as it is in EndEdit.
                _inEdit = false;
                RaiseActionModified();
            }
        }
        #endregion
    }
}

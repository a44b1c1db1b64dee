/*
 * Sets the title used for a deployed item. The stored text has its macros resolved against the
 * item and is written to both Title and DefaultTitle of that item's deployment options. BeginEdit,
 * EndEdit and CancelEdit keep a copy of the title so an edit can be rolled back.
 */
using System;
using System.Runtime.Serialization;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Talnelio.DeploymentRuleEngine.Gui.RulesEditors;

namespace Talnelio.DeploymentRuleEngine.Actions
{
    [RuleEditor(GuiEditorType = typeof(SetTitleEditor))]
    [DataContract(Name = "SetTitle", Namespace = "DRE")]
    [RulePartUsage(MaxInstances = 1)]
    public class SetTitle : DeploymentAction
    {
        #region Fields
        string _title;
        #endregion

        #region Construction
        public SetTitle(string title)
        {
            _title = title;
        }
        #endregion

        #region Executing
        protected override void ConcreteExecute(DeployItemsOptions options, InfoItem item)
        {
            // Options for the item are fetched or created and registered, so later actions on the
            // same item see this title.
            CompositeDeploymentOptions itemOptions = options[item as CompositeInfoItem];
            if (itemOptions == null)
            {
                itemOptions = new CompositeDeploymentOptions(options, item as CompositeInfoItem);
                options[item as CompositeInfoItem] = itemOptions;
            }
            string title = _title;
            // Macros are resolved only for non-empty text. A null or empty title is still written,
            // replacing any earlier Title and DefaultTitle.
            if (!String.IsNullOrEmpty(title))
            {
			    title = MacrosResolver.ResolveMacros(title, item); 
            }
            itemOptions.Title = title;
		    itemOptions.DefaultTitle = title;
        }
        #endregion

        #region RulePart properties
        public override bool IsComplete
        {
            // Complete only when a non-empty title has been given.
            get { return (!String.IsNullOrEmpty(_title)); }
        }

        [DataMember]
        public string Title
        {
            get { return _title; }
            set
            {
                // Assigning the same value returns early. The setter raises no change event
                // itself; notification comes from EndEdit and CancelEdit.
                if (value == _title)
                    return;

                _title = value;
            }
        }
        #endregion

        #region Static methods

        public static SetTitle Default//for GUI creating
        {
            // Created with a null title, so it stays incomplete until the editor fills in a title.
            get { return new SetTitle(null); }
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
        /// Values for the transacted edit buffer.
        /// </summary>
        Data _data;

        /// <summary>
        /// Begins an edit on an object.
        /// </summary>
        public override void BeginEdit()
        {
            if (!_inEdit)
            {
                _data = default(Data);
                // Only the title needs saving, since it is the action's one setting.
                _data.title = _title;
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
                _data = default(Data);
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
                // Restores the title captured by BeginEdit and reports the change, even if the
                // title was never altered.
                _title = _data.title;
                _data = default(Data);
                _inEdit = false;
                RaiseActionModified();
            }
        }

        struct Data
        {
            internal string title;
        }

        #endregion
    }
}

/*
 * Adds a property mapping file to an item's deployment options and sets whether required target
 * properties are added. The filename is resolved against the item's project before use. BeginEdit,
 * EndEdit and CancelEdit save and restore both settings so an edit can be rolled back.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Talnelio.DeploymentRuleEngine.Gui.RulesEditors;

namespace Talnelio.DeploymentRuleEngine.Actions
{
    [RuleEditor(GuiEditorType = typeof(UsePropertyMappingEditor))]
    [DataContract(Name = "UsePropertyMapping", Namespace = "DRE")]
    [RulePartUsage(MaxInstances = 1)]
    public class UsePropertyMapping : DeploymentAction
    {
        #region Fields
        bool _addRequiredTargetProperties;
        string _propertyMappingFilename;
        #endregion

        #region Construction
        public UsePropertyMapping(string propertyMappingFilename, bool addRequiredTargetProperties)
        {
            // Goes through the property setters. On a new instance the fields hold their defaults,
            // so a null name or false flag simply leaves them unchanged.
            Filename = propertyMappingFilename;
            AddRequiredTargetProperties = addRequiredTargetProperties;
        }
        #endregion

        #region Executing
        protected override void ConcreteExecute(DeployItemsOptions options, InfoItem item)
        {
            CompositeDeploymentOptions itemOptions = options[item as CompositeInfoItem];
            if (itemOptions == null)
            {
                itemOptions = new CompositeDeploymentOptions(options, item as CompositeInfoItem);
                options[item as CompositeInfoItem] = itemOptions;
            }
            string filename = _propertyMappingFilename;
            // Relative names are resolved through the rules set against the item's project, so the
            // same rule can point to different files in different projects.
            filename = DeploymentRulesSet.ResolvePath(filename, item.InfoStore.InfoProject);
            // The Contains check keeps a file from being listed twice when the action runs more
            // than once for the same item.
            if (!itemOptions.PropertyMappingFiles.Contains(filename))
                itemOptions.PropertyMappingFiles.Add(filename);
            // Unlike the file list, this flag is overwritten, so the last run wins.
            itemOptions.AddRequiredTargetProperties = _addRequiredTargetProperties;
        }
        #endregion

        #region RulePart properties
        public override bool IsComplete
        {
            // Complete only when a filename is set; the flag does not affect completeness.
            get { return (!String.IsNullOrEmpty(_propertyMappingFilename)); }
        }

        [DataMember(Name = "Filename")]
        public string Filename
        {
            get { return _propertyMappingFilename; }
            set
            {
                if (value == _propertyMappingFilename)
                    return;

                _propertyMappingFilename = value;
            }
        }

        /// <summary>
        /// IsRequired=false lets older data without this member load, leaving the flag at false.
        /// </summary>
        [DataMember(Name="AddRequiredTargetProperties", IsRequired = false)]
        public bool AddRequiredTargetProperties
        {
            get { return _addRequiredTargetProperties; }
            set
            {
                if (value == _addRequiredTargetProperties)
                    return;

                _addRequiredTargetProperties = value;
            }
        }
        #endregion

        #region Static methods

        public static UsePropertyMapping Default//for GUI creating
        {
            // Starts with no file and the flag off, so it stays incomplete until the editor sets a
            // filename.
            get { return new UsePropertyMapping(null, false); }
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
                _data.propertyMappingFilename = _propertyMappingFilename;
                _data.addRequiredTargetProperties = _addRequiredTargetProperties;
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
                // Both settings are restored from the snapshot, and the change is reported even if
                // nothing was altered.
                _propertyMappingFilename = _data.propertyMappingFilename;
                _addRequiredTargetProperties = _data.addRequiredTargetProperties;
                _data = default(Data);
                _inEdit = false;
                RaiseActionModified();
            }
        }

        struct Data
        {
            internal string propertyMappingFilename;
            internal bool addRequiredTargetProperties;
        }

        #endregion
    }
}

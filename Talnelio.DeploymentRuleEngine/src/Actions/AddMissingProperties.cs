using System.Collections.Generic;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Talnelio.DE2.SPS2003;
using System.Runtime.Serialization;
using System;

namespace Talnelio.DeploymentRuleEngine.Actions
{
    /// <summary>
    /// The class handling the Add Missing Properties Action on the deploy rules
    /// Add missing properties takes 1 parameter:  
    /// PropertiesToExclude    (List<string>)
    /// 
    /// This simplified action uses the default constructor 
    /// and it has been left here to keep it simple.
    /// 
    /// Specific implementations can actually use the 2nd constructor
    /// or even override them + set the paremeters once they are known
    /// </summary>
    [RuleEditorAttribute(@"Talnelio.DeploymentRuleEngine.Gui.RulesEditors.AddMissingPropertiesEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null", "")]
    [DataContract(Name = "AddMissingProperties", Namespace = "DRE")]
    public class AddMissingProperties : DeploymentAction
    {
        private bool _inEdit;        
        private List<string> _excludedProps;

        /// <summary>
        /// The 1st type of Add missing properties allows the caller not to provide it with any
        /// extra arguments, so all properties are added once don't exist.
        /// </summary>
        public AddMissingProperties() : this(new List<string>(0)) { }

        /// <summary>
        /// The constructor overwrites this initializer, so its value is only seen if no constructor
        /// assigns the field.
        /// </summary>
        private List<string> _propertiesToExclude = new List<string>();

        /// <summary>
        /// The 2nd is overwritten to allow the caller to provide the _propertiesToExclude list 
        /// of names (not displaynames).
        /// </summary>
        /// <param name="excluded"></param>
        public AddMissingProperties(List<string> excluded)
        {
            // The caller's list is stored by reference; later changes to it change what this
            // action excludes.
            _propertiesToExclude = excluded;
        }
        
        [DataMember(Name = "PropertiesToExclude")]       
        public List<string> PropertiesToExclude
        {
            get { return _propertiesToExclude; }
            // Replacing the list raises ActionModified immediately, even outside an edit.
            set
            {
                _propertiesToExclude = value;
                RaiseActionModified();
            }
        }
                
       /// <summary>
        /// Check that the target is the correct type & sets it.
        /// Then excutes the options given by the properties.
        /// </summary>
        /// <param name="options">Deploy options to execute on.</param>
        /// <param name="item">Item to execute on.</param>
        protected override void ConcreteExecute( DeployItemsOptions options, InfoItem item)
        {            
            // When the item has no options yet, new ones are created and registered so the flags
            // set below are kept.
            CompositeDeploymentOptions deploymentoptions = options[item as CompositeInfoItem];

            if (deploymentoptions == null)
            {
                deploymentoptions = new CompositeDeploymentOptions(options, item as CompositeInfoItem);
                options[item as CompositeInfoItem] = deploymentoptions;
            }
            
            deploymentoptions.AddMissingProperties = true;
            // Exclusion is switched on even when the list is empty, which then excludes nothing.
            deploymentoptions.ExcludeSomeMissingProperties = true;
            // The options receive the same list reference this action holds, not a copy.
            deploymentoptions.ExcludedMissingProperties = PropertiesToExclude;
        }

        #region IRulePart Members
        /// <summary>
        /// AddMissingProperties does not require values
        /// </summary>
        public override bool IsComplete
        {
            // Always complete, since an empty exclusion list means every missing property is
            // added.
            get { return true; }
        }

        /// <summary>
        /// Gets a default instance
        /// </summary>
        public static AddMissingProperties Default
        {
            get { return new AddMissingProperties(); }
        }
        #endregion

        #region ISimpleRulePart Members
        public override double Priority
        {
            get
            {
                // The high priority places this action after the condition and content-type parts,
                // 1100 against 100 to 305.
                return 1100;
            }
        }
        #endregion

        public override void BeginEdit()
        {
            if (!_inEdit)
            {
                if (_propertiesToExclude != null)
                {
                    // A copy is taken so cancel can restore the list even if the editor changed
                    // the live one in place; a null list is snapshotted as empty.
                    _excludedProps = new List<string>(_propertiesToExclude);
                }
                else
                {
                    _excludedProps = new List<string>(0);
                }
                _inEdit = true;
            }
        }

        public override void EndEdit()
        {
            if (_inEdit)
            {
                _excludedProps = new List<string>(0);
                _inEdit = false;
                RaiseActionModified();
            }
        }

        public override void CancelEdit()
        {
            if (_inEdit)
            {
                // Cancel restores the copy, so a null list before editing comes back as an empty
                // list.
                _propertiesToExclude = _excludedProps;
                _excludedProps = new List<string>(0);
                _inEdit = false;
                RaiseActionModified();
            }
        }
    }
}

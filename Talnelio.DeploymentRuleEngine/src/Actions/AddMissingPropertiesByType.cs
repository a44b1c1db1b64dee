using System.Collections.Generic;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Talnelio.DE2.SPS2003;
using System.Runtime.Serialization;

namespace Talnelio.DeploymentRuleEngine.Actions
{
    /// <summary>
    /// The class handling the Add Missing Properties by type Action on the deploy rules
    /// Add missing properties by type takes 1 parameter:
    /// TypesToExclude    (List<string>)
    /// 
    /// </summary>
    [RuleEditorAttribute(@"Talnelio.DeploymentRuleEngine.Gui.RulesEditors.AddMissingPropertiesByTypeEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null", "")]
    [DataContract(Name = "AddMissingPropertiesByType", Namespace = "DRE")]
    public class AddMissingPropertiesByType : DeploymentAction
    {
        private bool _inEdit;    
        private List<string> _excludedTypes;

        /// <summary>
        /// Allows the caller to provide the list of types to exclude.
        /// </summary>
        /// <param name="excludedTypes"></param>
        public AddMissingPropertiesByType(List<string> excludedTypes)
        {
            // The auto-property keeps the list reference as given, including null.
            TypesToExclude = excludedTypes;
        }
        
        [DataMember(Name = "TypesToExclude")]
        public List<string> TypesToExclude { get; set; }
        
        /// <summary>
        /// Check that the target is the correct type & sets it.
        /// Then excutes the options given by the properties.
        /// </summary>
        /// <param name="options">Deploy options to execute on.</param>
        /// <param name="item">Item to execute on.</param>
        protected override void ConcreteExecute( DeployItemsOptions options, InfoItem item)
        {            
            // Missing options for the item are created and registered, as in AddMissingProperties.
            CompositeDeploymentOptions deploymentoptions = options[item as CompositeInfoItem];

            if (deploymentoptions == null)
            {
                deploymentoptions = new CompositeDeploymentOptions(options, item as CompositeInfoItem);
                options[item as CompositeInfoItem] = deploymentoptions;
            }

            deploymentoptions.AddMissingProperties = true;
            deploymentoptions.ExcludeSomeMissingProperties = true;
            // Types are excluded through a separate option from the by-name exclusions, so both
            // actions can apply to one item.
            deploymentoptions.ExcludedTypesMissingProperties = TypesToExclude;
        }
        #region IRulePart Members
        /// <summary>
        /// AddMissingProperties does not require values
        /// </summary>
        public override bool IsComplete
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a default instance
        /// </summary>
        public static AddMissingPropertiesByType Default
        {
            get { return new AddMissingPropertiesByType(new List<string>()); }
        }
        #endregion

        #region ISimpleRulePart Members
        public override double Priority
        {
            get
            {
                // Priority 1101 places this directly after AddMissingProperties at 1100.
                return 1101;
            }
        }
        #endregion

        public override void BeginEdit()
        {
            if (!_inEdit)
            {
                if (TypesToExclude != null)
                {
                    // A copy is taken so cancel undoes in-place edits; a null list is snapshotted
                    // as empty.
                    _excludedTypes = new List<string>(TypesToExclude);
                }
                else
                {
                    _excludedTypes = new List<string>(0);
                }
                
                _inEdit = true;
            }
        }

        public override void EndEdit()
        {
            if (_inEdit)
            {
                _excludedTypes = new List<string>(0);
                _inEdit = false;
                RaiseActionModified();
            }
        }

        public override void CancelEdit()
        {
            if (_inEdit)
            {
                // Cancel restores the copy, so a list that was null before editing becomes empty.
                TypesToExclude = _excludedTypes;
                _excludedTypes = new List<string>(0);

                _inEdit = false;
                RaiseActionModified();
            }
        }
    }
}

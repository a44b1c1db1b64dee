/*
 * A deployment rule action that writes its configured values, as strings, into the content-type
 * list of the deployment options already held for a composite item. Values come from the params
 * constructor or the serialized Values member, and both wrap them in a new ValuesList.
 * ConcreteExecute does nothing unless at least one value is set. BeginEdit, EndEdit and CancelEdit
 * bracket editor changes: BeginEdit keeps the list held at that moment so that CancelEdit can put
 * it back.
 */
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Talnelio.Common.RuleEngine;

namespace Talnelio.DeploymentRuleEngine.Actions
{
    /// <summary>
    /// The rule action that adds content types to the deployment options of an item.
    /// </summary>
    [RuleEditorAttribute(@"Talnelio.DeploymentRuleEngine.Gui.RulesEditors.AddContentTypeEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null", "")]
    [DataContract(Name = "AddContentType", Namespace = "DRE")]
    [RulePartUsage( MaxInstances = 1)]
    public class AddContentType : DeploymentAction
    {
        /// <summary>
        /// Never null after construction, because a null params array gives an empty list;
        /// IsComplete needs at least one entry.
        /// </summary>
        private ValuesList _values;

        private Data _data;
        /// <summary>
        /// Makes a second BeginEdit a no-op, and makes EndEdit and CancelEdit no-ops outside an
        /// edit.
        /// </summary>
        private bool _inEdit;

        public
            AddContentType(params object[] values)
        {
            // Default passes null as the whole params array, so it reaches the empty-list branch.
            if (values != null)
            {
                _values = new ValuesList(values);
            }
            else
            {
                _values = new ValuesList(0);
            }
        }

        protected override void ConcreteExecute(DeployItemsOptions options, InfoItem item)
        {
            if (_values.Count > 0)
            {
                CompositeDeploymentOptions deploymentOptions = options[item as CompositeInfoItem];
                // When the options hold no entry for the item, nothing is recorded; this action
                // never creates an entry.
                if (deploymentOptions == null)
                {
                    return;
                }

                // A new list replaces any earlier one, so each run overwrites rather than appends.
                // For example, values {"Doc", "Page"} leave exactly ["Doc", "Page"].
                deploymentOptions.ContentTypeAddedFromRule = new List<string>();

                foreach (object tempValue in _values)
                {
                    // The as cast gives null for a non-string entry, and that null is still added.
                    string value = tempValue as string;
                    deploymentOptions.ContentTypeAddedFromRule.Add(value);
                }
            }
        }

        #region Properties
        [DataMember(Name = "Values")]
        public List<object> Values
        {
            get { return _values; }
            // Replaces _values with a new ValuesList object. CancelEdit undoes such a swap by
            // restoring the reference taken at BeginEdit.
            set { _values = new ValuesList(value); }
        }
        #endregion

        #region IComparisonRulePart Members

        /// <summary>
        /// Defines if the rule is complete
        /// </summary>
        public override bool IsComplete
        {
            get
            {
                return
                    _values != null && _values.Count > 0;
            }
        }

        /// <summary>
        /// Gets a default instance
        /// </summary>
        public static AddContentType Default
        {
            get { return new AddContentType(null); }
        }

        #endregion

        #region ISimpleRulePart Members

        public override double Priority
        {
            get
            {
                return 305;
            }
        }

        #endregion

        #region IRulePart Members

        public override void BeginEdit()
        {
            if (!_inEdit)
            {
                _data = new Data();
                // Keeps the current list reference, so a Values set during the edit leaves the
                // snapshot pointing at the earlier list.
                _data.values = _values;

                _inEdit = true;
            }
        }

        public override void EndEdit()
        {
            if (_inEdit)
            {
                _data = new Data();
                _inEdit = false;

                // Raised on every EndEdit inside an edit, whether or not anything changed.
                RaiseActionModified();
            }
        }

        public override void CancelEdit()
        {
            if (_inEdit)
            {
                _values = _data.values;

                _data = new Data();
                _inEdit = false;

                RaiseActionModified();
            }
        }

        #endregion

        #region Nested Classes
        private struct Data
        {
            internal ValuesList values;
        }
        #endregion
    }
}

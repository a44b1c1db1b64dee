/*
 * A deployment rule condition that is true when a folder item's parent list has a server template
 * number found among the selected values. It keeps two lists, Values and SelectedValues.
 * Evaluation reads only SelectedValues, while IsComplete needs both lists to be non-empty. Any
 * item that is not an SPS2003Folder evaluates to false. BeginEdit builds separate lists from both
 * so that CancelEdit can rebuild the live lists from them. EndEdit empties those lists and raises
 * ConditionModified.
 */
using System;

using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Talnelio.Common.RuleEngine;

namespace Talnelio.DeploymentRuleEngine.Conditions
{
    /// <summary>
    /// Evaluates if the parent list of an item is of a certain ServerTemplate. 
    /// </summary>
    /// <remarks>
    /// On MOSS this describes the list template.
    /// </remarks>
    [RuleEditorAttribute(@"Talnelio.DeploymentRuleEngine.Gui.RulesEditors.IsSourceOfServerTemplateEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null", "")]
    [DataContract(Name = "IsSourceOfServerTemplate", Namespace = "DRE")]
    [RulePartInfoStoreTypeUsage(InfoStoreType = InfoStoreType.Site)]
    [RulePartInfoStoreTypeUsage(InfoStoreType = InfoStoreType.List)]
    [RulePartInfoStoreTypeUsage(InfoStoreType = InfoStoreType.Item)]
    public class IsSourceOfServerTemplate : DeploymentCondition
    {
        private ValuesList _values;
        private ValuesList _selectedValues;

        /// <summary>
        /// Holds the lists built at BeginEdit; it is meaningful only while _inEdit is true.
        /// </summary>
        private Data _data;
        private bool _inEdit;

        public
            IsSourceOfServerTemplate(IEnumerable<object> values)
        {
            if (values != null)
            {
                _values = new ValuesList(values);
            }
            else
            {
                _values = new ValuesList(0);
            }

            // Selections always start empty, even when values are given, so a newly built
            // condition is incomplete and evaluates to false until entries are selected.
            _selectedValues = new ValuesList(0);
        }

        protected override bool ConcreteEvaluate(DeployItemsOptions options, InfoItem item)
        {
            // Checked first, so an empty selection fails without touching the item.
            if (SelectedValues.Count == 0)
                return false;

            CompositeInfoItem composite = item as CompositeInfoItem;
            if (composite == null)
                return false;

            // The is test also admits subclasses of SPS2003Folder; other composites such as lists
            // or sites do not match.
            if (!(composite is SPS2003Folder))
                return false;

            SPS2003Folder folder = (SPS2003Folder)composite;

            int serverTemplate = folder.GetParentList().ServerTemplate;
            // List<object>.Contains compares with object.Equals, so the boxed int matches only int
            // entries of the same value. For example, a parent template of 101 matches a selected
            // int 101, but not the string "101" or a long 101.
            return SelectedValues.Contains(serverTemplate);
        }

        #region Properties
        [DataMember(Name = "Values")]
        public List<object> Values
        {
            get { return _values; }
            set { _values = new ValuesList(value); }
        }

        [DataMember(Name = "SelectedValues")]
        public List<object> SelectedValues
        {
            get { return _selectedValues; }
            // Wraps the given list in a new ValuesList; evaluation reads through this property.
            set { _selectedValues = new ValuesList(value); }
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
                // Both lists must be non-null and non-empty, so Default (two empty lists) is
                // incomplete.
                return
                    _values != null && _values.Count > 0 &&
                    _selectedValues != null && _selectedValues.Count > 0;
            }
        }

        /// <summary>
        /// Gets a default instance
        /// </summary>
        public static IsSourceOfServerTemplate Default
        {
            get { return new IsSourceOfServerTemplate(null); }
        }

        #endregion

        #region ISimpleRulePart Members

        public override double Priority
        {
            get
            {
                return 200;
            }
        }

        #endregion

        #region IRulePart Members

        public override void BeginEdit()
        {
            if (!_inEdit)
            {
                _data = new Data();

                if (_values != null)
                {
                    // A new ValuesList object, distinct from _values, so EndEdit and CancelEdit
                    // can clear it without emptying the live list.
                    _data.values = new ValuesList(_values);
                }
                else
                {
                    _data.values = null;
                }

                if (_selectedValues != null)
                {
                    _data.selectedValues = new ValuesList(_selectedValues);
                }
                else
                {
                    _data.selectedValues = null;
                }

                _inEdit = true;
            }
        }

        public override void EndEdit()
        {
            if (_inEdit)
            {
                if (_data.values != null)
                {
                    // Clears only the lists built at BeginEdit, which are separate objects from
                    // _values and _selectedValues.
                    _data.values.Clear();
                }

                if (_data.selectedValues != null)
                {
                    _data.selectedValues.Clear();
                }

                _data.values = null;
                _data = new Data();
                _inEdit = false;

                RaiseConditionModified();
            }
        }

        public override void CancelEdit()
        {
            if (_inEdit)
            {
                if (_data.values != null)
                {
                    // The new list is built before the snapshot is cleared on the next line;
                    // otherwise the restored entries would be lost.
                    _values = new ValuesList(_data.values);
                    _data.values.Clear();
                }
                else
                {
                    _values = null;
                }

                if (_data.selectedValues != null)
                {
                    // Same order as above: rebuild the live list first, then empty the snapshot.
                    _selectedValues = new ValuesList(_data.selectedValues);
                    _data.selectedValues.Clear();
                }
                else
                {
                    _values = null;
                }

                _data.values = null;
                _data.selectedValues = null;
                _data = new Data();
                _inEdit = false;

                RaiseConditionModified();
            }
        }

        #endregion

        #region Nested Classes
        /// <summary>
        /// Data is a struct, so new Data() resets both list fields to null.
        /// </summary>
        private struct Data
        {
            internal ValuesList values;
            internal ValuesList selectedValues;
        }
        #endregion
    }
}

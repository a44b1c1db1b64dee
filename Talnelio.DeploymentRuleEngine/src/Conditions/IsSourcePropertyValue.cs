/*
 * A deployment rule condition that looks up an item property by display name and compares its
 * value with the configured values. Each configured value is first converted to the runtime type
 * of the property value. A single value matches when any configured value equals it. An array
 * value matches only when each of its elements equals some configured value. IsComplete needs a
 * display name and at least one value. BeginEdit builds a separate list from the values and keeps
 * the name so that CancelEdit can restore both; EndEdit empties that list, and both raise
 * ConditionModified.
 */
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace Talnelio.DeploymentRuleEngine.Conditions
{
    [RuleEditorAttribute(@"Talnelio.DeploymentRuleEngine.Gui.RulesEditors.IsSourcePropertyValueEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null", "")]
    [DataContract(Name = "SourcePropertyValue", Namespace = "DRE")]
    public class IsSourcePropertyValue : DeploymentCondition
    {
        /// <summary>
        /// Never null after construction, because a null params array gives an empty list.
        /// </summary>
        private ValuesList _values;
        private string _propertyDisplayName;

        private Data _data;
        private bool _inEdit;

        public
            IsSourcePropertyValue(string propertyDisplayName, params object[] values)
        {
            _propertyDisplayName = propertyDisplayName;

            if (values != null)
            {
                _values = new ValuesList(values);
            }
            else
            {
                _values = new ValuesList(0);
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteFMssageParameteTolLcalizedFMssage", Scope = "member", Target = "Talnelio.DeploymentRuleEngine.Conditions.IsSourcePropertyValue.ConcreteEvaluate(System.Object,System.Object)", Justification = "The value is used for compare")]
        protected override bool ConcreteEvaluate(DeployItemsOptions options, InfoItem item)
        {
            // Looks up by display name only, with no fallback; an unknown name gives null and the
            // condition fails.
            InfoItemProperty property = item.PropertySet.GetPropertyByDisplayName(_propertyDisplayName);

            if (property == null) return false;

            object actualValue = item.Properties[property];

            if (actualValue == null)
                return false;

            // Arrays use all-of matching, while single values use any-of matching.
            if (actualValue is System.Array)
            {
                System.Array array = (System.Array)actualValue;

                // An empty array skips this loop and returns true.
                foreach (object arrayValue in array)
                {
                    bool found = false;

                    foreach (object value in _values)
                    {
                        // A configured value that cannot convert to the element's type, for
                        // example the string "abc" to int, does not match.
                        if (value == null) continue;
                        try
                        {
                            // The conversion runs from the configured value to the element's type.
                            // For example, an int element 5 and a configured "5" give 5, which is
                            // equal, so the element is found.
                            if (System.Convert.ChangeType(value, arrayValue.GetType()).Equals(arrayValue))
                            {
                                found = true;
                                break;
                            }
                        }
                        catch (System.InvalidCastException) { }
                        catch (System.FormatException) { }
                        catch (System.OverflowException) { }
                    }

                    // One unmatched element fails the whole condition. For example, the array {1,
                    // 3} against values {"1", "2"} finds 1 but not 3, so the result is false.
                    if (!found)
                    {
                        return false;
                    }
                }
                return (true);
            }
            else
            {
                // Entries are tried in order, and the first one that converts and compares equal
                // returns true.
                foreach (object value in _values)
                {
                    if (value == null) continue;
                    try
                    {
                        // For example, an actual bool true and a configured "True" convert to
                        // true, which is a match.
                        if (System.Convert.ChangeType(value, actualValue.GetType()).Equals(actualValue))
                        {
                            return true;
                        }
                    }
                    catch (System.InvalidCastException) { }
                    catch (System.FormatException) { }
                    catch (System.OverflowException) { }
                }
            }


            // Reached when nothing matched, including the case of an empty values list with a
            // non-array value.
            return false;
        }

        #region Properties
        [DataMember(Name = "Values")]
        public System.Collections.Generic.List<object> Values
        {
            get { return _values; }
            set { _values = new ValuesList(value); }
        }

        [DataMember]
        public string PropertyDisplayName
        {
            get { return _propertyDisplayName; }
            set
            {
                // Assigns without raising ConditionModified; the edit methods raise it instead.
                if (value == _propertyDisplayName) return;
                _propertyDisplayName = value;
            }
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
                    _propertyDisplayName != null &&
                    _values != null &&
                    _values.Count > 0;
            }
        }

        /// <summary>
        /// Gets a default instance
        /// </summary>
        public static IsSourcePropertyValue Default
        {
            get { return new IsSourcePropertyValue(null, null); }
        }

        #endregion

        #region ISimpleRulePart Members

        public override double Priority
        {
            get
            {
                return 300;
            }
        }

        #endregion

        #region IRulePart Members

        public override void BeginEdit()
        {
            if (!_inEdit)
            {
                _data = new Data();
                // A new ValuesList object, distinct from _values, which EndEdit and CancelEdit can
                // clear safely.
                _data.values = new ValuesList(_values);
                _data.propertyDisplayName = _propertyDisplayName;

                _inEdit = true;
            }
        }

        public override void EndEdit()
        {
            if (_inEdit)
            {
                if (_data.values != null)
                {
                    // Empties only the list built at BeginEdit, not _values.
                    _data.values.Clear();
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
                _propertyDisplayName = _data.propertyDisplayName;
                // The live list is rebuilt before the snapshot is cleared on the next line.
                _values = new ValuesList(_data.values);
                _data.values.Clear();
                _data.values = null;
                _data = new Data();
                _inEdit = false;

                RaiseConditionModified();
            }
        }

        #endregion

        #region Nested Classes
        private struct Data
        {
            internal ValuesList values;
            internal string propertyDisplayName;
        }
        #endregion
    }
}

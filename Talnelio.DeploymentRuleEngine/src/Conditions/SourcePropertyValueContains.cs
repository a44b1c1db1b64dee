/*
 * A deployment rule condition that is true when an item property's value, as text, contains the
 * configured string regardless of letter case. The property is found by display name. When that
 * lookup fails, the URL, name and version properties are found by internal name instead.
 * IsComplete needs both a property display name and a value. BeginEdit records both strings,
 * CancelEdit puts them back, EndEdit drops the record, and both of the latter raise
 * ConditionModified.
 */
using System;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using System.Runtime.Serialization;

namespace Talnelio.DeploymentRuleEngine.Conditions
{
    [RuleEditorAttribute(@"Talnelio.DeploymentRuleEngine.Gui.RulesEditors.SourcePropertyValueContainsEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null", "")]
    [DataContract(Name = "SourcePropertyValueContains", Namespace = "DRE")]
    public class SourcePropertyValueContains : DeploymentCondition
    {
        /// <summary>
        /// The substring to look for; it must be non-null before evaluation, which IsComplete
        /// checks.
        /// </summary>
        private string _value;
        private string _propertyDisplayName;

        private Data _data;
        private bool _inEdit;

        public
            SourcePropertyValueContains(string propertyDisplayName, string value)
        {
            _propertyDisplayName = propertyDisplayName;
            _value = value;
        }

        protected override bool ConcreteEvaluate(DeployItemsOptions options, InfoItem item)
        {
            InfoItemProperty property = item.PropertySet.GetPropertyByDisplayName(_propertyDisplayName);

            // The fallbacks run only when the display-name lookup found nothing.
            if (property == null)
            {
                // URL is accepted as the URL display-name constant or as "URL" in any letter case,
                // for example "url" or "Url", because string.Compare is called with ignoreCase
                // true.
                if ((_propertyDisplayName == InfoItemProperty.UrlPropertyDisplayName) || (string.Compare(_propertyDisplayName, "URL", true) == 0))
                {
                    // This lookup uses the internal property name, not the display name.
                    property = item.PropertySet[InfoItemProperty.UrlPropertyName];
                }
                else if (_propertyDisplayName == InfoItemProperty.NamePropertyDisplayName)
                {
                    property = item.PropertySet[InfoItemProperty.NamePropertyName];
                }
                else if (_propertyDisplayName == InfoItemProperty.VersionPropertyDisplayName)
                {
                    property = item.PropertySet[InfoItemProperty.VersionPropertyName];
                }

                // Unknown names, and fallbacks that also find nothing, fail the condition.
                if (property == null) return false;
            }

            object actualValue = item.Properties[property];

            if (actualValue == null)
                return false;

            // Both sides are lowercased with the current culture, so the test ignores case. For
            // example, the value "report" against "Q1 Report.docx" compares "q1 report.docx" with
            // "report" and matches. Non-string values go through ToString, so an int 1234 contains
            // "23".
            if (actualValue.ToString().ToLower().Contains(_value.ToLower()))
                return true;

            return false;
        }

        #region Properties
        [DataMember(Name = "Value")]
        public string Value
        {
            get { return _value; }
            set
            {
                // Assigns without raising ConditionModified; only the edit methods raise it.
                if (_value == value) return;
                _value = value;
            }
        }

        [DataMember]
        public string PropertyDisplayName
        {
            get { return _propertyDisplayName; }
            set
            {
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
                // Both strings must be non-null; Default passes null for both, so it is
                // incomplete.
                return
                    _propertyDisplayName != null &&
                    _value != null;
            }
        }

        /// <summary>
        /// Gets a default instance
        /// </summary>
        public static SourcePropertyValueContains Default
        {
            get { return new SourcePropertyValueContains(null, null); }
        }

        #endregion

        #region ISimpleRulePart Members

        public override double Priority
        {
            get
            {
                return 301;
            }
        }

        #endregion

        #region IRulePart Members

        public override void BeginEdit()
        {
            if (!_inEdit)
            {
                _data = new Data();
                // Strings are immutable, so keeping the references is enough to restore them
                // later.
                _data.value = _value;
                _data.propertyDisplayName = _propertyDisplayName;

                _inEdit = true;
            }
        }

        public override void EndEdit()
        {
            if (_inEdit)
            {
                _data = new Data();
                _inEdit = false;

                RaiseConditionModified();
            }
        }

        public override void CancelEdit()
        {
            if (_inEdit)
            {
                // Restores both strings recorded at BeginEdit, undoing any setter calls made
                // during the edit.
                _propertyDisplayName = _data.propertyDisplayName;
                _value = _data.value;
                _data = new Data();
                _inEdit = false;

                RaiseConditionModified();
            }
        }

        #endregion

        #region Nested Classes
        private struct Data
        {
            internal string value;
            internal string propertyDisplayName;
        }
        #endregion
    }
}

/*
 * Renders an AllChildrenPropertyValue condition as "all subitems' 'X' property equals V (using
 * flags)" and lets the user edit its three parts. The label builders place three links, for the
 * property name, the values and the flags, each keyed by a string. ll_LinkClicked matches that key
 * to pick a dialog: a ValueSelector for the name, a MultiValuesSelector for the values or an
 * EnumMultiSelector for the flags. Each dialog writes its result to the shared _rulePart between
 * BeginEdit and EndEdit. GetText and GetGeneralText build the same sentence as plain strings.
 */
using System;
using System.Windows.Forms;

using Talnelio.Common.RuleEngine.Gui;
using System.Text;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    public class AllChildrenPropertyValueEditor : IRuleEditor
    {
        readonly DeploymentRuleEngine.Conditions.AllChildrenPropertyValue _rulePart;

        public AllChildrenPropertyValueEditor(DeploymentRuleEngine.Conditions.AllChildrenPropertyValue rulePart)
        {
            _rulePart = rulePart;
        }
        public System.Windows.Forms.LinkLabel GetEventLabel(bool isFirst)
        {
            System.Windows.Forms.LinkLabel label = GetLabel(isFirst);
            label.LinkClicked += new LinkLabelLinkClickedEventHandler(ll_LinkClicked);
            return label;
        }

        public System.Windows.Forms.LinkLabel GetLabel(bool isFirst)
        {
            System.Windows.Forms.LinkLabel label = new LinkLabel();
            System.Text.StringBuilder text = new StringBuilder();
            if (isFirst)
                text.Append("If all subitems' '");
            else
                text.Append("  and all subitems' '");

            // An unset display name shows as "Property Name", so the link always has text to
            // click.
            string property = string.IsNullOrEmpty(_rulePart.PropertyDisplayName) ? "Property Name" : _rulePart.PropertyDisplayName;
            // Each link begins at the text length before its segment is appended. For a first rule
            // with nothing set, "If all subitems' '" is 18 characters, so the name link spans 18
            // to 30. The values link then starts at 49, after "' property equals ", and the flags
            // link starts at 63, after " (using ".
            label.Links.Add(text.Length, property.Length, "PropertyDisplayName");
            text.Append(property);
            text.Append("' property equals ");

            // A null or empty Values list shows "Values"; the next check also covers a list that
            // formats to an empty string.
            string value = _rulePart.Values != null && _rulePart.Values.Count > 0 ? new ValuesList(_rulePart.Values).ToString() : "Values";

            if (string.IsNullOrEmpty(value))
                value = "Values";
            label.Links.Add(text.Length, value.Length, "Values");
            text.Append(value);
            text.Append(" (using ");
            // The word "flags" is fixed text, so the current flag values never appear in the label
            // and can only be reached through this link.
            label.Links.Add(text.Length, "flags".Length, "Flags");
            text.Append("flags");
            text.Append(")");
            label.Text = text.ToString();
            label.AutoSize = true;
            return label;
        }
        public string GetText(bool isFirst)
        {

            // The plain text uses the same placeholders and wording as GetLabel, without links.
            string prop = string.IsNullOrEmpty(_rulePart.PropertyDisplayName) ? "Property Name" : _rulePart.PropertyDisplayName;
            string value = _rulePart.Values != null && _rulePart.Values.Count > 0 ? new ValuesList(_rulePart.Values).ToString() : "Values";
            if (string.IsNullOrEmpty(value))
                value = "Values";

            if (isFirst)
                return string.Format("If all subitems' '{0}' property equals {1} (using flags)", prop, value);

            return string.Format("  and all subitems' '{0}' property equals {1} (using flags)", prop, value);
        }

        public System.Windows.Forms.LinkLabel GetGeneralLabel()
        {
            System.Windows.Forms.LinkLabel label = new LinkLabel();
            System.Text.StringBuilder text = new StringBuilder();
            text.Append("All subitems' '");

            string property = string.IsNullOrEmpty(_rulePart.PropertyDisplayName) ? "Property Name" : _rulePart.PropertyDisplayName;
            // Same link arithmetic as GetLabel, but the prefix "All subitems' '" is 15 characters,
            // so every link starts three characters earlier.
            label.Links.Add(text.Length, property.Length, "PropertyDisplayName");
            text.Append(property);
            text.Append("' property equals ");

            string value = _rulePart.Values != null && _rulePart.Values.Count > 0 ? new ValuesList(_rulePart.Values).ToString() : "Values";

            if (string.IsNullOrEmpty(value))
                value = "Values";
            label.Links.Add(text.Length, value.Length, "Values");
            text.Append(value);
            text.Append(" (using ");
            label.Links.Add(text.Length, "flags".Length, "Flags");
            text.Append("flags");
            text.Append(")");

            label.Text = text.ToString();
            label.AutoSize = true;
            return label;
        }
        public string GetGeneralText()
        {
            string property = string.IsNullOrEmpty(_rulePart.PropertyDisplayName) ? "Property Name" : _rulePart.PropertyDisplayName;
            string value = _rulePart.Values != null && _rulePart.Values.Count > 0 ? new ValuesList(_rulePart.Values).ToString() : "Values";
            if (string.IsNullOrEmpty(value))
                value = "Values";
            return string.Format("All subitems' '{0}' property equals {1} (using flags)", property, value);
        }
        void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _rulePart.BeginEdit();
            try
            {
                // Each branch returns after its dialog, so one click edits at most one part; an
                // unknown key falls through to the finally block.
                string prop = e.Link.LinkData.ToString();
                if (prop == "PropertyDisplayName")
                {
                    using (ValueSelector valueSelector = new ValueSelector(_rulePart.PropertyDisplayName))
                    {
                        if (valueSelector.ShowDialog() != DialogResult.OK)
                            return;
                        _rulePart.PropertyDisplayName = valueSelector.SelectedValue;
                        _rulePart.EndEdit();
                        return;
                    }
                }
                if (prop == "Values")
                {
                    using (MultiValuesSelector valueSelector = new MultiValuesSelector(_rulePart.Values, false))
                    {
                        if (valueSelector.ShowDialog() != DialogResult.OK)
                            return;
                        _rulePart.Values = valueSelector.SelectedValues;
                        _rulePart.EndEdit();
                        return;

                    }
                }
                if (prop == "Flags")
                {
                    // The dialog gets the flags enum type and the current value, and its selected
                    // value is cast back to that enum type.
                    using (EnumMultiSelector enumSelector = new EnumMultiSelector(typeof(DeploymentRuleEngine.Conditions.AllChildrenPropertyValueFlags), "Flags", _rulePart.Flags))
                    {
                        if (enumSelector.ShowDialog() != DialogResult.OK)
                            return;
                        _rulePart.Flags = (DeploymentRuleEngine.Conditions.AllChildrenPropertyValueFlags)enumSelector.SelectedValue;
                        _rulePart.EndEdit();
                        return;

                    }

                }
            }
            finally
            {
                // Runs on every exit from the try, including after EndEdit and when a dialog is
                // cancelled.
                _rulePart.CancelEdit();
            }
        }
    }
}

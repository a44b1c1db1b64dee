/*
 * Shows an AddContentType action as a sentence and lets the user edit its list of values. The
 * Get*Text methods return plain strings. The Get*Label methods build a LinkLabel with one link
 * over the values segment. GetEventLabel also wires that link to ll_LinkClicked, which opens a
 * MultiValuesSelector and writes the chosen values back to the shared _rulePart between BeginEdit
 * and EndEdit.
 */
using System.Windows.Forms;
using System.Collections.Generic;

using Talnelio.Common.RuleEngine.Gui;
using System.Text;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    public class AddContentTypeEditor : IRuleEditor
    {
        /// <summary>
        /// The action that every method reads and the click handler edits; a label reads it only
        /// when built, so it keeps showing the values it had at that moment.
        /// </summary>
        readonly DeploymentRuleEngine.Actions.AddContentType _rulePart;

        public AddContentTypeEditor(DeploymentRuleEngine.Actions.AddContentType rulePart)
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
                text.Append("Add ContentTypes ");
            else
                text.Append(" and add ContentTypes ");

            // A null or empty Values list shows the placeholder "ContentTypes", and the check
            // below only fires when the list formats to an empty string.
            string property = _rulePart.Values != null && _rulePart.Values.Count > 0 ? new ValuesList(_rulePart.Values).ToString() : "ContentTypes";
            if (string.IsNullOrEmpty(property))
                property = "Properties";
            // The link starts at the current text length, so it covers exactly the segment
            // appended next. For a first rule, "Add ContentTypes " is 17 characters, so the
            // placeholder link spans characters 17 to 28. Its data "Properties" is the key that
            // ll_LinkClicked matches.
            label.Links.Add(text.Length, property.Length, "Properties");
            text.Append(property);
            text.Append(" to List ");
            label.Text = text.ToString();
            label.AutoSize = true;
            return label;
        }
        public string GetText(bool isFirst)
        {
            string property = _rulePart.Values != null && _rulePart.Values.Count > 0 ? new ValuesList(_rulePart.Values).ToString() : "ContentTypes";
            if (string.IsNullOrEmpty(property))
                property = "ContentTypes";
            if (isFirst)
                return string.Format("Add ContentTypes {0} to list", property);

            return string.Format("  and add ContentTypes {0} to list", property);
        }

        public System.Windows.Forms.LinkLabel GetGeneralLabel()
        {
            System.Windows.Forms.LinkLabel label = new LinkLabel();
            System.Text.StringBuilder text = new StringBuilder();
            text.Append("Add ContentTypes ");

            // Same placeholder rules as GetLabel; the fixed prefix is always "Add ContentTypes ",
            // so the link again starts at 17.
            string property = _rulePart.Values != null && _rulePart.Values.Count > 0 ? new ValuesList(_rulePart.Values).ToString() : "ContentTypes";
            if (string.IsNullOrEmpty(property))
                property = "Properties";
            label.Links.Add(text.Length, property.Length, "Properties");
            text.Append(property);
            text.Append(" to List");
            label.Text = text.ToString();
            label.AutoSize = true;
            return label;
        }
        public string GetGeneralText()
        {
            string property = _rulePart.Values != null && _rulePart.Values.Count > 0 ? new ValuesList(_rulePart.Values).ToString() : "Values";
            if (string.IsNullOrEmpty(property))
                property = "ContentTypes ";
            return string.Format("Add ContentTypes {0} to list", property);
        }
        void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _rulePart.BeginEdit();
            try
            {
                // LinkData is the key passed to Links.Add. Only "Properties" opens a dialog; any
                // other key goes straight to the finally block.
                string prop = e.Link.LinkData.ToString();
                if (prop == "Properties")
                {
                    using (MultiValuesSelector valueSelector = new MultiValuesSelector(_rulePart.Values, false))
                    {
                        // Cancelling the dialog returns without calling EndEdit, and the finally
                        // block still runs.
                        if (valueSelector.ShowDialog() != DialogResult.OK)
                            return;
                        _rulePart.Values = valueSelector.SelectedValues;
                        _rulePart.EndEdit();
                        return;

                    }
                }
            }
            finally
            {
                // Runs on every exit from the try, including after EndEdit and when the dialog
                // throws.
                _rulePart.CancelEdit();
            }
        }
    }
}

using System.Text;
using System.Windows.Forms;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    /// <summary>
    /// This rule part editor allows to edit IsSourceParentPropertyValue parts
    /// </summary>
    public class IsSourceParentPropertyValueEditor : IRuleEditor
    {
        /// <summary>
        /// Editor for specific IsSourcePropertyValue rule part object
        /// </summary>
        private readonly Conditions.IsSourcePropertyValue _rulePart;

        /// <summary>
        /// The item the texts name after "source": "parent item" here, "item" in IsSourcePropertyValueEditor.
        /// </summary>
        private readonly string _item;

        /// <summary>
        /// Initializes a new instance of the <see cref="IsSourceParentPropertyValueEditor"/> class.
        /// </summary>
        /// <param name="rulePart">The rule part for editing.</param>
        public IsSourceParentPropertyValueEditor(Conditions.IsSourceParentPropertyValue rulePart)
            : this(rulePart, "parent item")
        {
        }

        protected IsSourceParentPropertyValueEditor(Conditions.IsSourcePropertyValue rulePart, string item)
        {
            _item = item;
            // Every label and text below reads this field, and the click handler writes to it, so
            // edits show up in labels built after the change.
            _rulePart = rulePart;
        }

        /// <summary>
        /// Gets the link label which allows to edit the rule part.
        /// Label label has LinkClicked event already set with handled.
        /// </summary>
        /// <param name="isFirst">Determines whether a target rule part is first in rule sequence.</param>
        /// <returns>Label for target rule part</returns>
        public LinkLabel GetEventLabel(bool isFirst)
        {
            // Each call returns a new label with its own handler. The handler edits _rulePart
            // directly, not the label, so a shown label keeps its old text until it is rebuilt.
            LinkLabel result = GetLabel(isFirst);

            // Add event handler, for mouse click
            result.LinkClicked += ll_LinkClicked;

            return result;
        }

        /// <summary>
        /// Gets the link label which allows to edit the rule part.
        /// Client must subscribe on LinkClicked event by itself.
        /// </summary>
        /// <param name="isFirst">Determines whether a target rule part is first in rule sequence.</param>
        /// <returns>Label for target rule part</returns>
        public LinkLabel GetLabel(bool isFirst)
        {
            // Link ranges are taken from sb.Length before each append, so each link covers exactly
            // the text appended next. With the first prefix (25 chars) and "Title", the name link
            // is (25, 5).
            LinkLabel result = new LinkLabel();
            StringBuilder sb = new StringBuilder();
            if (isFirst)
            {
                sb.Append("If source " + _item + "'s '");
            }
            else
            {
                sb.Append("  and source " + _item + "'s '");
            }

            // An empty or null name shows a placeholder, so the link always has text to click on;
            // a zero-length link could not be clicked.
            var propertyDisplayName = string.IsNullOrEmpty(_rulePart.PropertyDisplayName) ? "Property Name" : _rulePart.PropertyDisplayName;

            // The "PropertyDisplayName" and "Values" link data strings must match the strings
            // ll_LinkClicked compares against.
            result.Links.Add(sb.Length, propertyDisplayName.Length, "PropertyDisplayName");
            sb.Append(propertyDisplayName);
            sb.Append("' property equals ");

            // A null or empty list, or a list that formats to an empty string, shows as "Values".
            var values = _rulePart.Values != null && _rulePart.Values.Count > 0 ? new ValuesList(_rulePart.Values).ToString() : "Values";

            if (string.IsNullOrEmpty(values))
            {
                values = "Values";
            }

            // This range starts after "' property equals ", so it never overlaps the name link.
            // LinkLabel does not accept overlapping link regions.
            result.Links.Add(sb.Length, values.Length, "Values");
            sb.Append(values);

            result.Text = sb.ToString();
            result.AutoSize = true;
            return result;
        }

        /// <summary>
        /// Plain text string, which describes a rule part.
        /// </summary>
        /// <param name="isFirst">Determines whether a target rule part is first in rule sequence.</param>
        /// <returns>Text with description</returns>
        public string GetText(bool isFirst)
        {
            // Uses the same placeholders as GetLabel so the plain text and the label read alike.
            var propertyDisplayName = string.IsNullOrEmpty(_rulePart.PropertyDisplayName) ? "Property Name" : _rulePart.PropertyDisplayName;

            var values = _rulePart.Values != null && _rulePart.Values.Count > 0 ? new ValuesList(_rulePart.Values).ToString() : "Values";

            if (string.IsNullOrEmpty(values))
            {
                values = "Values";
            }

            if (isFirst)
            {
                return string.Format("If source {2}'s '{0}' property equals {1}",
                    propertyDisplayName,
                    values,
                    _item);
            }
            else
            {
                return string.Format("  and source {2}'s '{0}' property equals {1}",
                    propertyDisplayName,
                    values,
                    _item);
            }

        }

        /// <summary>
        /// Gets the link label which allows to edit the rule part.
        /// Label label has LinkClicked event already set with handled.
        /// </summary>
        /// <returns>Label for target rule part</returns>
        public LinkLabel GetGeneralLabel()
        {
            LinkLabel result = new LinkLabel();
            StringBuilder sb = new StringBuilder();
            sb.Append("Source " + _item + "'s '");

            var propertyDisplayName = string.IsNullOrEmpty(_rulePart.PropertyDisplayName) ? "Property Name" : _rulePart.PropertyDisplayName;

            // Same range rule as GetLabel, but the prefix here is "Source parent item's '" with no
            // leading "If".
            result.Links.Add(sb.Length, propertyDisplayName.Length, "PropertyDisplayName");
            sb.Append(propertyDisplayName);
            sb.Append("' property equals ");

            var values = _rulePart.Values != null && _rulePart.Values.Count > 0 ? new ValuesList(_rulePart.Values).ToString() : "Values";

            if (string.IsNullOrEmpty(values))
            {
                values = "Values";
            }

            result.Links.Add(sb.Length, values.Length, "Values");
            sb.Append(values);

            result.Text = sb.ToString();
            result.AutoSize = true;
            return result;
        }

        /// <summary>
        /// Plain text string, which describes a rule part.
        /// </summary>
        /// <returns>Text with description</returns>
        public string GetGeneralText()
        {
            var propertyDisplayName = string.IsNullOrEmpty(_rulePart.PropertyDisplayName) ? "Property Name" : _rulePart.PropertyDisplayName;

            var values = _rulePart.Values != null && _rulePart.Values.Count > 0 ? new ValuesList(_rulePart.Values).ToString() : "Values";

            if (string.IsNullOrEmpty(values))
            {
                values = "Values";
            }

            return string.Format("Source {2}'s '{0}' property equals {1}",
                    propertyDisplayName,
                    values,
                    _item);

        }

        /// <summary>
        /// Handles the LinkClicked event of the ll control.
        /// Is used to limit number of dialogs per target rule part (single in this case).
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="LinkLabelLinkClickedEventArgs"/> instance containing the event data.</param>
        private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Every path, including a cancelled dialog and an exception, reaches the CancelEdit in
            // finally. Changes are committed by EndEdit only after OK.
            _rulePart.BeginEdit();
            try
            {
                // Link data is set by GetLabel and GetGeneralLabel. A link with other data opens
                // no dialog.
                if (e.Link.LinkData.ToString() == "PropertyDisplayName")
                {
                    using (ValueSelector selector = new ValueSelector(_rulePart.PropertyDisplayName))
                    {
                        if (selector.ShowDialog() != DialogResult.OK)
                        {
                            return;
                        }

                        _rulePart.PropertyDisplayName = selector.SelectedValue;
                        _rulePart.EndEdit();
                    }

                }
                else if (e.Link.LinkData.ToString() == "Values")
                {
                    using (MultiValuesSelector selector = new MultiValuesSelector(_rulePart.Values, false))
                    {
                        if (selector.ShowDialog() != DialogResult.OK)
                        {
                            return;
                        }

                        // The selector's list replaces Values as a whole; it is not merged into
                        // the old values.
                        _rulePart.Values = selector.SelectedValues;
                        _rulePart.EndEdit();
                    }
                }
            }
            finally
            {
                _rulePart.CancelEdit();
            }
        }
    }
}

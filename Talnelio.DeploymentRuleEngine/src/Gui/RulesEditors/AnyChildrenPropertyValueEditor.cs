/*
 * Builds clickable sentence labels, and matching plain strings, that describe a condition on one
 * property of any subitem, tested against a list of values and optionally applied to
 * sub-containers. Each clickable part of a label carries a key ("PropertyDisplayName", "Values" or
 * "Recursive"), and ll_LinkClicked uses that key to choose which dialog to open. The dialog's
 * result is then written back to the shared rule part. Every edit begins with BeginEdit, and
 * CancelEdit runs in the finally block on every path, including after a successful EndEdit. When
 * the property name or the values are empty, the placeholders "Property Name" and "Values" are
 * shown instead.
 */
using System.Windows.Forms;

using Talnelio.Common.RuleEngine.Gui;
using System.Text;
using System.Collections.Generic;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    public class AnyChildrenPropertyValueEditor : IRuleEditor
    {
        /// <summary>
        /// The condition is shared by all the label builders and by the click handler. Only its
        /// members are changed; the field itself is never reassigned.
        /// </summary>
        readonly DeploymentRuleEngine.Conditions.AnyChildrenPropertyValue _rulePart;

        /// <summary>
        /// Editor for a condition on any subitem. Besides the property name and values, it has a
        /// link that switches recursion into sub-containers.
        /// </summary>
        public AnyChildrenPropertyValueEditor(DeploymentRuleEngine.Conditions.AnyChildrenPropertyValue rulePart)
        {
            _rulePart = rulePart;
        }
        /// <summary>
        /// Each call builds a new label and attaches the click handler to that label only. Labels
        /// from GetLabel or GetGeneralLabel get no handler, so clicking their links does nothing.
        /// </summary>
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
                text.Append("If any of the subitems' '");
            else
                text.Append("  and any of the subitems' '");

            // Each link starts at the current text length. With isFirst true, the prefix "If any
            // of the subitems' '" is 25 characters long, so for a property named "Size" the link
            // covers offsets 25 to 28.
            string property = string.IsNullOrEmpty(_rulePart.PropertyDisplayName) ? "Property Name" : _rulePart.PropertyDisplayName;
            label.Links.Add(text.Length, property.Length, "PropertyDisplayName");
            text.Append(property);
            text.Append("' property equals ");

            // A null or empty list shows the placeholder; otherwise ValuesList formats the values.
            string value = _rulePart.Values != null && _rulePart.Values.Count > 0 ? new ValuesList(_rulePart.Values).ToString() : "Values";

            // If the formatted list comes back empty, the placeholder is used again so the link
            // still has visible text with a nonzero length.
            if (string.IsNullOrEmpty(value))
                value = "Values";
            label.Links.Add(text.Length, value.Length, "Values");
            text.Append(value);
            text.Append(" (");
            // The same phrase is used as the link text and as a choice in the dialog, so the
            // wording has to stay the same in both places.
            string look = _rulePart.Recursive ? "Look recursively in sub-containers" : "Do not look recursively in sub-containers";

            // The recursion link is added before its text is appended, because the start offset is
            // the current text length.
            label.Links.Add(text.Length, look.Length, "Recursive");
            text.Append(look);
            text.Append(")");
            label.Text = text.ToString();
            label.AutoSize = true;
            return label;
        }
        /// <summary>
        /// Produces the same sentence as GetLabel without any links; the non-first form also starts
        /// with two spaces, so it matches the label text exactly.
        /// </summary>
        public string GetText(bool isFirst)
        {
            string look = _rulePart.Recursive ? "Look recursively in sub-containers" : "Do not look recursively in sub-containers";
            string prop = string.IsNullOrEmpty(_rulePart.PropertyDisplayName) ? "Property Name" : _rulePart.PropertyDisplayName;
            string value = _rulePart.Values != null && _rulePart.Values.Count > 0 ? new ValuesList(_rulePart.Values).ToString() : "Values";
            if (string.IsNullOrEmpty(value))
                value = "Values";
            if (isFirst)
                return string.Format("If any of the subitems' '{0}' property equals {1} ({2})", prop, value, look);

            return string.Format("  and any of the subitems' '{0}' property equals {1} ({2})", prop, value, look);
        }

        /// <summary>
        /// Builds the same three links as GetLabel, but the sentence starts without "If" or "and",
        /// and no click handler is attached.
        /// </summary>
        public System.Windows.Forms.LinkLabel GetGeneralLabel()
        {
            System.Windows.Forms.LinkLabel label = new LinkLabel();
            System.Text.StringBuilder text = new StringBuilder();
            text.Append("Any of the subitems' '");

            string property = string.IsNullOrEmpty(_rulePart.PropertyDisplayName) ? "Property Name" : _rulePart.PropertyDisplayName;
            label.Links.Add(text.Length, property.Length, "PropertyDisplayName");
            text.Append(property);
            text.Append("' property equals ");

            string value = _rulePart.Values != null && _rulePart.Values.Count > 0 ? new ValuesList(_rulePart.Values).ToString() : "Values";

            if (string.IsNullOrEmpty(value))
                value = "Values";
            label.Links.Add(text.Length, value.Length, "Values");
            text.Append(value);
            string look = _rulePart.Recursive ? "Look recursively in sub-containers" : "Do not look recursively in sub-containers";
            text.Append(" (");
            label.Links.Add(text.Length, look.Length, "Recursive");
            text.Append(look);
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
            string look = _rulePart.Recursive ? "Look recursively in sub-containers" : "Do not look recursively in sub-containers";
            return string.Format("Any of the subitems' '{0}' property equals {1} ({2})", property, value, look);
        }
        /// <summary>
        /// The link's data key selects the dialog to open. A key that matches no branch falls
        /// through to CancelEdit, which undoes the BeginEdit.
        /// </summary>
        void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _rulePart.BeginEdit();
            try
            {
                string prop = e.Link.LinkData.ToString();
                if (prop == "PropertyDisplayName")
                {
                    // The dialog opens with the current name filled in. On OK, the selected value
                    // replaces the name even if it is empty, and the label text then falls back to
                    // the "Property Name" placeholder.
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
                    // Only on OK is the Values list replaced by the selector's SelectedValues;
                    // cancelling the dialog leaves Values as it was.
                    using (MultiValuesSelector valueSelector = new MultiValuesSelector(_rulePart.Values, false))
                    {
                        if (valueSelector.ShowDialog() != DialogResult.OK)
                            return;
                        _rulePart.Values = valueSelector.SelectedValues;
                        _rulePart.EndEdit();
                        return;

                    }
                }
                if (prop == "Recursive")
                {
                    // Choice 0 means recursive and choice 1 means not recursive; the selected
                    // index passed in and the comparison below depend on this order.
                    List<string> choices = new List<string>(new string[] { "Look recursively in sub-containers", "Do not look recursively in sub-containers" });
                    // The dialog opens with the current setting selected: true selects index 0 and
                    // false selects index 1.
                    using (ChoiceSelector choiceEditor = new ChoiceSelector(choices, _rulePart.Recursive ? 0 : 1))
                    {
                        if (choiceEditor.ShowDialog() != DialogResult.OK)
                            return;
                        // The comparison ignores case. Any answer other than choice 0, including
                        // no selection, sets Recursive to false.
                        if (string.Compare(choiceEditor.ChoiceSelectedValue, choices[0], true) == 0)
                            _rulePart.Recursive = true;
                        else
                            _rulePart.Recursive = false;
                        // EndEdit commits Recursive before the finally block runs CancelEdit.
                        _rulePart.EndEdit();
                        return;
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

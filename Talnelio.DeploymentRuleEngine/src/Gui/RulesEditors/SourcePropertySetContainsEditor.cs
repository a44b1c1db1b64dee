/*
 * Renders a SourceChildrenPropertySetContains condition as a sentence about a source item's
 * children having any or all of a set of properties, either as plain text or as a LinkLabel with
 * clickable parts. Each rendering reads RequireAll to pick "any" or "all", and formats Values
 * through ValuesList, falling back to "Values" when the list is null or empty. The label forms
 * register link ranges keyed "RequireAll" and "Properties". GetEventLabel hooks ll_LinkClicked so
 * that a click on either range opens a ChoiceSelector or a MultiValuesSelector. Each change is
 * bracketed by BeginEdit, EndEdit on OK, and CancelEdit in finally.
 */
using System.Text;
using System.Windows.Forms;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Talnelio.DeploymentRuleEngine.Conditions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    /// <summary>
    /// Editor for the "source item's children have any/all of the properties" condition, which
    /// works on SourceChildrenPropertySetContains despite the class name.
    /// </summary>
    public class SourcePropertySetContainsEditor : IRuleEditor
    {
        /// <summary>
        /// The condition that the renderings read and the dialogs update; it is set at construction
        /// and never replaced.
        /// </summary>
        private readonly SourceChildrenPropertySetContains _rulePart;

        public SourcePropertySetContainsEditor(SourceChildrenPropertySetContains rulePart)
        {
            _rulePart = rulePart;
        }

        /// <summary>
        /// Attaches ll_LinkClicked to a new GetLabel result; GetGeneralLabel gets no handler in
        /// this class, so its links open no dialog unless a caller wires one.
        /// </summary>
        public LinkLabel GetEventLabel(bool isFirst)
        {
            LinkLabel linkLabel = GetLabel(isFirst);
            linkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(ll_LinkClicked);
            return linkLabel;
        }

        public LinkLabel GetLabel(bool isFirst)
        {
            LinkLabel linkLabel = new LinkLabel();
            StringBuilder statement = new StringBuilder();
            if (isFirst)
            {
                statement.Append("If source item's children have ");
            }
            else
            {
                statement.Append("  and source item's children have ");
            }
            string value;
            if (_rulePart.RequireAll)
            {
                value = "all";
            }
            else
            {
                value = "any";
            }
            // Example: for the first clause, "If source item's children have " is 31 characters,
            // so "any" is linked at 31 to 34. After " of the properties " (19 characters), the
            // values link starts at 31 + 3 + 19 = 53.
            linkLabel.Links.Add(statement.Length, value.Length, "RequireAll");
            statement.Append(value);
            statement.Append(" of the properties ");
            // An unset or empty Values shows "Values"; "Properties" is used only if the list turns
            // into an empty string.
            string valuesText = ((_rulePart.Values != null) && (_rulePart.Values.Count > 0)) ? new ValuesList(_rulePart.Values).ToString() : "Values";
            if (string.IsNullOrEmpty(valuesText))
            {
                valuesText = "Properties";
            }
            // "Properties" is the link key the click handler tests.
            linkLabel.Links.Add(statement.Length, valuesText.Length, "Properties");
            statement.Append(valuesText);
            linkLabel.Text = statement.ToString();
            linkLabel.AutoSize = true;
            return linkLabel;
        }

        /// <summary>
        /// Uses the same words as GetLabel; with no values and RequireAll true it returns "If
        /// source item's children have all of the properties Values".
        /// </summary>
        public string GetText(bool isFirst)
        {
            string value;
            if (_rulePart.RequireAll)
            {
                value = "all";
            }
            else
            {
                value = "any";
            }
            string valuesText = ((_rulePart.Values != null) && (_rulePart.Values.Count > 0)) ? new ValuesList(_rulePart.Values).ToString() : "Values";
            if (string.IsNullOrEmpty(valuesText))
            {
                valuesText = "Values";
            }
            if (isFirst)
            {
                return string.Format("If source item's children have {0} of the properties {1}", value, valuesText);
            }
            return string.Format("  and source item's children have {0} of the properties {1}", value, valuesText);
        }
        
        /// <summary>
        /// Same link keys as GetLabel after the prefix "Source item's children have " (28
        /// characters), so with "any" the values link starts at 28 + 3 + 19 = 50.
        /// </summary>
        public LinkLabel GetGeneralLabel()
        {
            LinkLabel linkLabel = new LinkLabel();
            StringBuilder statement = new StringBuilder();
            statement.Append("Source item's children have ");
            string value;
            if (_rulePart.RequireAll)
            {
                value = "all";
            }
            else
            {
                value = "any";
            }
            linkLabel.Links.Add(statement.Length, value.Length, "RequireAll");
            statement.Append(value);
            statement.Append(" of the properties ");
            string valuesText = ((_rulePart.Values != null) && (_rulePart.Values.Count > 0)) ? new ValuesList(_rulePart.Values).ToString() : "Values";
            if (string.IsNullOrEmpty(valuesText))
            {
                valuesText = "Properties";
            }
            linkLabel.Links.Add(statement.Length, valuesText.Length, "Properties");
            statement.Append(valuesText);
            linkLabel.Text = statement.ToString();
            linkLabel.AutoSize = true;
            return linkLabel;
        }
        
        /// <summary>
        /// Plain-text form of GetGeneralLabel, using the same "Values" placeholder when the list is
        /// null or empty.
        /// </summary>
        public string GetGeneralText()
        {
            string value;
            if (_rulePart.RequireAll)
            {
                value = "all";
            }
            else
            {
                value = "any";
            }
            
            string valuesText = ((_rulePart.Values != null) && (_rulePart.Values.Count > 0)) ? new ValuesList(_rulePart.Values).ToString() : "Values";
            if (string.IsNullOrEmpty(valuesText))
            {
                valuesText = "Values";
            }
            return string.Format("Source item's children have {0} of the properties {1}", value, valuesText);
        }

        /// <summary>
        /// Commits with EndEdit only on OK; otherwise CancelEdit in finally throws away the begun
        /// edit.
        /// </summary>
        private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Called outside the try, so an exception here skips the CancelEdit in finally.
            _rulePart.BeginEdit();
            try
            {
                // The key comes from the third argument of Links.Add in the label builders;
                // renaming a key there without changing it here leaves that link inert.
                if (e.Link.LinkData.ToString() == "RequireAll")
                {
                    System.Collections.Generic.List<string> items = new System.Collections.Generic.List<string>();
                    items.Add("Any");
                    items.Add("All");
                    // Index 1 ("All") maps to RequireAll true, and the current value preselects
                    // the matching index.
                    using (ChoiceSelector form = new ChoiceSelector(items, _rulePart.RequireAll? 1:0))
                    {
                        if (form.ShowDialog() == DialogResult.OK)
                        {
                            // ChoiceSelectedNumber 0 ("Any"), or any other value except 1, clears
                            // RequireAll.
                            _rulePart.RequireAll = (form.ChoiceSelectedNumber == 1);
                            _rulePart.EndEdit();
                            return;
                        }
                    }
                }
                // This test is also reached after a cancelled Any/All dialog, but a link cannot
                // carry both keys, so no second dialog opens.
                if (e.Link.LinkData.ToString() == "Properties")
                {
                    using (MultiValuesSelector form = new MultiValuesSelector(_rulePart.Values, false))
                    {
                        if (form.ShowDialog() == DialogResult.OK)
                        {
                            // Replaces the list with the dialog result rather than merging into
                            // it.
                            _rulePart.Values = form.SelectedValues;
                            _rulePart.EndEdit();
                            return;
                        }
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

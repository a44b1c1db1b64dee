/*
 * Renders an IsSourceContentTypeValue condition as a sentence, either as plain text or as a
 * LinkLabel with clickable parts, and edits it through dialogs when those parts are clicked. Every
 * rendering reads RequireAll to choose "any" or "all", and formats Values through ValuesList,
 * using a placeholder when the list is null or empty. The label forms register two link ranges,
 * keyed "RequireAll" and "Properties". GetEventLabel hooks ll_LinkClicked onto a GetLabel result,
 * and the handler uses the clicked key to open a ChoiceSelector or a MultiValuesSelector.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Talnelio.DeploymentRuleEngine.Conditions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    /// <summary>
    /// Editor for the "source list contains any/all of content types" condition; the any/all word
    /// and the value list are separate links.
    /// </summary>
    public class IsSourceContentTypeValueEditor : IRuleEditor
    {
        /// <summary>
        /// Held for the editor's lifetime and read fresh by every rendering, so text and labels
        /// reflect the current RequireAll and Values; the click handler writes dialog results
        /// straight into this object.
        /// </summary>
        private readonly IsSourceContentTypeValue _rulePart;

        public IsSourceContentTypeValueEditor(IsSourceContentTypeValue rulePart)
        {
            _rulePart = rulePart;
        }
        
        /// <summary>
        /// Each call builds a new label from GetLabel and subscribes ll_LinkClicked to it, so
        /// within this class the edit dialogs open only from labels made here.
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
                statement.Append("If source list contains ");
            }
            else
            {
                statement.Append("  and source list contains ");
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
            // Example: for the first clause, the prefix "If source list contains " is 24
            // characters, so this link covers 24 to 27 for "any". The value link then starts at 24
            // + 3 + 17 = 44, after " of ContentTypes ".
            linkLabel.Links.Add(statement.Length, value.Length, "RequireAll");
            statement.Append(value);
            statement.Append(" of ContentTypes ");
            // A null or empty Values shows the placeholder "ContentTypes"; the "Properties"
            // fallback only applies when the list turns into an empty string.
            string valuesText = ((_rulePart.Values != null) && (_rulePart.Values.Count > 0)) ? new ValuesList(_rulePart.Values).ToString() : "ContentTypes";
            if (string.IsNullOrEmpty(valuesText))
            {
                valuesText = "Properties";
            }
            // The link data stays "Properties" even though the text is about content types; the
            // click handler matches on this key.
            linkLabel.Links.Add(statement.Length, valuesText.Length, "Properties");
            statement.Append(valuesText);
            linkLabel.Text = statement.ToString();
            linkLabel.AutoSize = true;
            return linkLabel;
        }

        /// <summary>
        /// Builds the same words as GetLabel with string.Format instead of tracking link offsets;
        /// with no values and RequireAll false it returns "If source list contains any of
        /// ContentTypes ContentTypes".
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
            string valuesText = ((_rulePart.Values != null) && (_rulePart.Values.Count > 0)) ? new ValuesList(_rulePart.Values).ToString() : "ContentTypes";
            if (string.IsNullOrEmpty(valuesText))
            {
                valuesText = "ContentTypes";
            }
            if (isFirst)
            {
                return string.Format("If source list contains {0} of ContentTypes {1}", value, valuesText);
            }
            return string.Format("  and source list contains {0} of ContentTypes {1}", value, valuesText);
        }
        
        /// <summary>
        /// Registers the same two link keys as GetLabel, but after the capitalised prefix "Source
        /// list contains " (21 characters), so with "any" the value link starts at 21 + 3 + 17 =
        /// 41.
        /// </summary>
        public LinkLabel GetGeneralLabel()
        {
            LinkLabel linkLabel = new LinkLabel();
            StringBuilder statement = new StringBuilder();
            statement.Append("Source list contains ");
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
            statement.Append(" of ContentTypes ");
            string valuesText = ((_rulePart.Values != null) && (_rulePart.Values.Count > 0)) ? new ValuesList(_rulePart.Values).ToString() : "ContentTypes";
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
        /// Plain-text form of GetGeneralLabel; unlike GetText it has no first-clause or "and"
        /// variant.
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
            
            // This placeholder is "Values", not "ContentTypes" as in the other three renderings.
            string valuesText = ((_rulePart.Values != null) && (_rulePart.Values.Count > 0)) ? new ValuesList(_rulePart.Values).ToString() : "Values";
            if (string.IsNullOrEmpty(valuesText))
            {
                valuesText = "ContentTypes ";
            }
            return string.Format("Source list contains {0} of ContentTypes {1}", value, valuesText);
        }

        /// <summary>
        /// Each dialog commits with EndEdit only on OK; CancelEdit in finally runs on every path.
        /// </summary>
        private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // BeginEdit is called before the try, so if it throws, the finally block and its
            // CancelEdit are not reached.
            _rulePart.BeginEdit();
            try
            {
                // LinkData is the key string given to Links.Add in GetLabel or GetGeneralLabel, so
                // these comparisons must match those keys exactly; a click on any other key skips
                // both branches.
                if (e.Link.LinkData.ToString() == "RequireAll")
                {
                    List<string> items = new List<string>();
                    items.Add("Any");
                    items.Add("All");
                    // Item order matters: index 1 is "All" and maps to RequireAll true, and index
                    // 0 is "Any".
                    using (ChoiceSelector form = new ChoiceSelector(items, _rulePart.RequireAll? 1:0))
                    {
                        if (form.ShowDialog() == DialogResult.OK)
                        {
                            // Any number other than 1, including 0 for "Any", sets RequireAll to
                            // false.
                            _rulePart.RequireAll = (form.ChoiceSelectedNumber == 1);
                            _rulePart.EndEdit();
                            return;
                        }
                    }
                }
                // This test is also reached after the Any/All dialog is cancelled, because that
                // path leaves the using block without returning; the two keys differ, so only one
                // dialog opens per click.
                if (e.Link.LinkData.ToString() == "Properties")
                {
                    // The current list object is handed over and on OK replaced with the dialog's
                    // result.
                    using (MultiValuesSelector form = new MultiValuesSelector(_rulePart.Values, false))
                    {
                        if (form.ShowDialog() == DialogResult.OK)
                        {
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

/*
 * Shows and edits a rule condition on the source server template. The condition keeps integer
 * template values in two lists: SelectedValues, which the labels and texts show through its string
 * form, and Values, which the selector receives as existing entries. On a click, both lists are
 * mapped to display names and handed to a multi-value selector that also offers every known
 * template. On confirmation, the returned names are mapped back to integers, duplicates are
 * removed, and both lists are written to the condition before EndEdit.
 */
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DeploymentRuleEngine.Conditions;
using System.Text;
using System.Collections.Generic;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Utils = Talnelio.DE2.SPS2003.DeploymentRuleEngine.Utils;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    public class IsSourceOfServerTemplateEditor : IRuleEditor
    {
        private readonly IsSourceOfServerTemplate _rulePart;

        public IsSourceOfServerTemplateEditor(IsSourceOfServerTemplate rulePart)
        {
            _rulePart = rulePart;
        }

        #region IRuleEditor Members

        public LinkLabel GetEventLabel(bool isFirst)
        {
            var label = GetLabel(isFirst);
            label.LinkClicked += ll_LinkClicked;
            return label;
        }

        public LinkLabel GetLabel(bool isFirst)
        {
            var sb = new StringBuilder();
            var ll = new LinkLabel();

            if (isFirst)
                sb.Append("If source server template is ");
            else
                sb.Append("  and source server template is ");

            // The list's string form is shown as it is. An empty text or "()" is replaced by the
            // "Server Template" placeholder, so the link always covers some text.
            var textVal = _rulePart.SelectedValues.ToString();
            if (string.IsNullOrEmpty(textVal) || textVal == "()")
                textVal = "Server Template";

            // The link starts after the prefix, for example at offset 29 for "If source server
            // template is ".
            ll.Links.Add(sb.Length, textVal.Length, "SourceServerTemplate");
            sb.Append(textVal);

            ll.Text = sb.ToString();
            ll.AutoSize = true;

            return ll;
        }

        public string GetText(bool isFirst)
        {
            string returnValue = _rulePart.SelectedValues.ToString();
            if (string.IsNullOrEmpty(returnValue) || returnValue == "()")
                returnValue = "Server Template";
            if (isFirst)
                return string.Format("If source server template is {0}", returnValue);

            return string.Format("  and source server template is {0}", returnValue);
        }

        public LinkLabel GetGeneralLabel()
        {
            var sb = new StringBuilder();
            var ll = new LinkLabel();
            sb.Append("Source server template is ");

            var textVal = _rulePart.SelectedValues.ToString();
            if (string.IsNullOrEmpty(textVal) || textVal == "()")
                textVal = "Server Template";

            ll.Links.Add(sb.Length, textVal.Length, "SourceServerTemplate");
            sb.Append(textVal);

            ll.Text = sb.ToString();
            ll.AutoSize = true;

            return ll;
        }

        public string GetGeneralText()
        {
            string returnValue = _rulePart.SelectedValues.ToString();
            if (string.IsNullOrEmpty(returnValue) || returnValue == "()")
                returnValue = "Server Template";
            return string.Format("Source server template is {0}", returnValue);
        }

        #endregion

        private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Begin edit rule
            _rulePart.BeginEdit();
            try
            {
                // all server templates values
                List<object> allValues = Utils.GetServerTemplatesDisplayNames();
                // The selector works only with display names, so the stored integers are converted
                // here. Each stored entry must be a boxed int or the cast throws, and in that case
                // the finally block still calls CancelEdit.
                List<object> selected = new List<object>();

                // existing selected values
                if (_rulePart.SelectedValues != null && _rulePart.SelectedValues.Count > 0)
                {
                    for (int i = 0; i < _rulePart.SelectedValues.Count; i++)
                    {
                        selected.Add(Utils.GetServerTemplateDisplayName((int)_rulePart.SelectedValues[i]));
                    }
                }
                // The same conversion is done for Values, which the selector receives as its
                // existing entries.
                List<object> existing = new List<object>();
                if (_rulePart.Values != null && _rulePart.Values.Count > 0)
                {
                    for (int i = 0; i < _rulePart.Values.Count; i++)
                    {
                        existing.Add(Utils.GetServerTemplateDisplayName((int)_rulePart.Values[i]));
                    }
                }

                // The selector gets three lists: every known template name, the existing entries
                // and the current selection.
                using (var es = new ExistingMultiValuesAndCusomAdderSelector(allValues, existing, selected))
                {
                    if (es.ShowDialog() != DialogResult.OK)
                        return;

                    List<object> templateValues = new List<object>();
                    if (es.SelectedValues != null && es.SelectedValues.Count > 0)
                    {
                        foreach (object displayName in es.SelectedValues)
                        {
                            // Each name is converted separately, so a name that cannot be
                            // converted is logged and skipped instead of ending the whole edit.
                            // For example, three names where the middle one fails give a two-item
                            // list.
                            try
                            {
                                int serverTemplate = Utils.GetServerTemplateFromDisplayName(displayName.ToString());
                                // Duplicates are dropped, so two names that map to the same
                                // integer store it only once.
                                if (!templateValues.Contains(serverTemplate))
                                    templateValues.Add(serverTemplate);
                            }
                            catch (System.Exception ex)
                            {
                                Log.WriteLine(LogLevel.Error, this, "Failed retrieving ServerTemplate value from string '{0}'", displayName.ToString(), ex);
                            }
                        }
                    }

                    // The existing-values list is rebuilt from the selector's Values in the same
                    // way, with the same per-name logging and duplicate removal.
                    List<object> existingValues = new List<object>();
                    if (es.Values != null && es.Values.Count > 0)
                    {
                        foreach (object displayName in es.Values)
                        {
                            try
                            {
                                int serverTemplate = Utils.GetServerTemplateFromDisplayName(displayName.ToString());
                                if (!existingValues.Contains(serverTemplate))
                                    existingValues.Add(serverTemplate);
                            }
                            catch (System.Exception ex)
                            {
                                Log.WriteLine(LogLevel.Error, this, "Failed retrieving ServerTemplate value from string '{0}'", displayName.ToString(), ex);
                            }
                        }
                    }

                    // Both lists are replaced, with empty lists when the selector returns none,
                    // before EndEdit is called.
                    _rulePart.SelectedValues = templateValues;
                    _rulePart.Values = existingValues;

                    // end edit rule
                    _rulePart.EndEdit();
                }
            }
            finally
            {
                // cancel edit (if not already ended)
                _rulePart.CancelEdit();
            }
        }
    }
}

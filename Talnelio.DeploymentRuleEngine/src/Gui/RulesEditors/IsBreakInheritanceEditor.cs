/*
 * Shows and edits a rule condition that tests whether the source item has unique permissions.
 * GetLabel and GetText render the same sentence: the first puts a clickable link over the "has" /
 * "does not have" word, and the second returns plain text. GetEventLabel wires that link to the
 * click handler, which opens a two-option chooser and writes the flag back between BeginEdit and
 * EndEdit. The general variants always show a fixed sentence that does not depend on the
 * condition's state.
 */
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DeploymentRuleEngine.Conditions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    public class IsBreakInheritanceEditor : IRuleEditor
    {
        /// <summary>
        /// The condition being shown. Each label and text is built from its UseUniquePermissions
        /// value at the moment of the call, so a label made before an edit keeps its old wording.
        /// </summary>
        private readonly IsBreakInheritance _rulePart;

        public IsBreakInheritanceEditor(IsBreakInheritance rulePart)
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
            var ll = new LinkLabel();
            var prefix = new System.Text.StringBuilder();
            int linkStart;
            if (isFirst)
            {
                prefix.Append("If source item {0} unique permissions ");
                // This is the offset of the {0} placeholder: "If source item " is 15 characters,
                // so after formatting the link covers "has" (3 characters) or "does not have" (13
                // characters).
                linkStart = 15;
            }
            else
            {
                prefix.Append("  and source item {0} unique permissions ");
                // The two leading spaces indent a chained condition, and "  and source item " is
                // 18 characters, so the link starts at 18.
                linkStart = 18;
            }
            string text;
            if (_rulePart.UseUniquePermissions)
            {
                text = "has";
            }
            else
            {
                text = "does not have";
            }
            ll.Links.Add(linkStart, text.Length, "UseUniquePermissions");
            ll.Text = string.Format(prefix.ToString(), text);
            ll.AutoSize = true;
            return ll;
        }

        public string GetText(bool isFirst)
        {
            string text;
            if (_rulePart.UseUniquePermissions)
            {
                text = "has";
            }
            else
            {
                text = "does not have";
            }
            if (isFirst)
            {
                return string.Format("If source item {0} unique permissions", text);
            }
            return string.Format("  and source item {0} unique permissions", text);
        }

        public LinkLabel GetGeneralLabel()
        {
            // The link starts at 12 because "Source item " is 12 characters, and its length of 18
            // is exactly "Does/Does not have".
            var ll = new LinkLabel
                         {
                             Links =
                                 {
                                     {12, 18, "UseUniquePermissions"}
                                 },
                             Text = "Source item Does/Does not have unique permissions",
                             AutoSize = true,
                         };
            return ll;
        }

        public string GetGeneralText()
        {
            return "Source item Does/Does not have unique permissions";
        }

        #endregion

        private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _rulePart.BeginEdit();
            try
            {
                var options =
                    new System.Collections.Generic.List<string>
                        {
                            "Has unique permissions",
                            "Does not have unique permissions"
                        };

                // Index 0 means true and index 1 means false, both for the preselected option here
                // and when ChoiceSelectedNumber is read back.
                using (var cs = new ChoiceSelector(options, (_rulePart.UseUniquePermissions) ? 0 : 1))
                {
                    if (cs.ShowDialog() != DialogResult.OK)
                        return;

                    if (cs.ChoiceSelectedNumber == 0)
                        _rulePart.UseUniquePermissions = true;
                    else
                        _rulePart.UseUniquePermissions = false;

                    _rulePart.EndEdit();
                }
            }
            finally
            {
                // This runs on every exit: after EndEdit, on the early return when the chooser is
                // not confirmed, and on an exception.
                _rulePart.CancelEdit();
            }
        }
    }
}

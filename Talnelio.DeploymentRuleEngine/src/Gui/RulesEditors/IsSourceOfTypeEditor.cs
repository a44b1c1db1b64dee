/*
 * Shows and edits a rule condition on the type of the source item. The labels place one "Type"
 * link over TypeName, or over the placeholder "Source Type" when it is null or empty, and the
 * plain texts use a lower-case "source Type" instead. The click handler finds the store type
 * through the owning rule's rules set and opens an enum selector over SPS2003SourceType. The
 * string of the selected value is written into TypeName between BeginEdit and EndEdit.
 */
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DeploymentRuleEngine.Conditions;
using System.Text;

using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    public class IsSourceOfTypeEditor : IRuleEditor
    {
        private readonly IsSourceOfType _rulePart;

        public IsSourceOfTypeEditor(IsSourceOfType rulePart)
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
                sb.Append("If source is of type ");
            else
                sb.Append("  and source is of type ");

            string typeText = _rulePart.TypeName;
            if (string.IsNullOrEmpty(typeText))
                typeText = "Source Type";

            // The link start equals the prefix length, for example 21 for "If source is of type "
            // and 24 for the indented "  and source is of type ".
            ll.Links.Add(sb.Length, typeText.Length, "Type");
            sb.Append(typeText);

            ll.Text = sb.ToString();
            ll.AutoSize = true;

            return ll;
        }

        public string GetText(bool isFirst)
        {
            string typeText = _rulePart.TypeName;
            // The lower-case placeholder here differs from the "Source Type" used by the labels.
            if (string.IsNullOrEmpty(typeText))
                typeText = "source Type";

            if (isFirst)
                return $"If source is of type {typeText}";

            return $"  and source is of type {typeText}";
        }

        public LinkLabel GetGeneralLabel()
        {
            var sb = new StringBuilder();
            var ll = new LinkLabel();

            sb.Append("Source is of type ");

            string typeText = _rulePart.TypeName;
            if (string.IsNullOrEmpty(typeText))
                typeText = "Source Type";

            ll.Links.Add(sb.Length, typeText.Length, "Type");
            sb.Append(typeText);

            ll.Text = sb.ToString();
            ll.AutoSize = true;

            return ll;
        }

        public string GetGeneralText()
        {
            string typeText = _rulePart.TypeName;
            if (string.IsNullOrEmpty(typeText))
                typeText = "source Type";

            return $"Source is of type {typeText}";
        }

        #endregion

        private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _rulePart.BeginEdit();
            try
            {
                // InfoPath is the fallback when the parent is not a DeploymentRule or its rules
                // set is not a DeploymentRulesSet, and both casts are checked before use.
                InfoStoreType storeType = InfoStoreType.InfoPath;
                var rule = this._rulePart.ParentRule as DeploymentRule;
                if (rule != null)
                {
                    var rs = rule.RulesSet as DeploymentRulesSet;
                    if (rs != null)
                        storeType = rs.StoreType;
                }
                // Types are offered for the source side. The rest matches the parent-type editor,
                // which uses Target.
                using (var es = new EnumSelector(typeof(SPS2003SourceType),
                    "Type",
                    _rulePart.TypeName,
                    InfoStoreLocation.Source,
                    storeType))
                {
                    if (es.ShowDialog() != DialogResult.OK)
                        return;

                    // The string form of the selected value becomes TypeName, which the labels
                    // then show exactly as stored.
                    _rulePart.TypeName = es.SelectedValue.ToString();
                    _rulePart.EndEdit();
                }
            }
            finally
            {
                // Runs on every exit, so the early return after a dismissed selector and any
                // exception thrown while the selector is shown still reach CancelEdit.
                _rulePart.CancelEdit();
            }
        }
    }
}

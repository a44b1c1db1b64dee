/*
 * Shows and edits a rule condition on the type of the expected target parent. The label methods
 * place one "Type" link over the type name, or over the placeholder "Parent Type" when the name is
 * null or empty. GetEventLabel attaches the click handler, which opens an enum selector over
 * SPS2003SourceType for the target location. The string form of the chosen value replaces TypeName
 * between BeginEdit and EndEdit.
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
    public class IsNewParentOfTypeEditor : IRuleEditor
    {
        private readonly IsNewParentOfType _rulePart;

        public IsNewParentOfTypeEditor(IsNewParentOfType rulePart)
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
                sb.Append("If expected target parent is of type ");
            else
                sb.Append("  and expected target parent is of type ");

            string typeText = _rulePart.TypeName;
            if (string.IsNullOrEmpty(typeText))
                typeText = "Parent Type";

            // The link starts at the prefix length, for example 37 for "If expected target parent
            // is of type ".
            ll.Links.Add(sb.Length, typeText.Length, "Type");
            sb.Append(typeText);

            ll.Text = sb.ToString();
            ll.AutoSize = true;

            return ll;
        }

        public string GetText(bool isFirst)
        {
            string typeText = _rulePart.TypeName;
            if (string.IsNullOrEmpty(typeText))
                typeText = "parent Type";

            if (isFirst)
                return $"If expected target parent is of type {typeText}";

            return $"  and expected target parent is of type {typeText}";
        }

        public LinkLabel GetGeneralLabel()
        {
            var sb = new StringBuilder();
            var ll = new LinkLabel();

            sb.Append("Parent is of type ");

            string typeText = _rulePart.TypeName;
            if (string.IsNullOrEmpty(typeText))
                typeText = "Parent Type";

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
                typeText = "parent Type";

            // The general text keeps the "Expected target" wording, which GetGeneralLabel does not
            // use.
            return $"Expected target parent is of type {typeText}";
        }

        #endregion

        private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _rulePart.BeginEdit();
            try
            {
                // The selector is given the store type of the owning rules set. When that set is
                // not a DeploymentRulesSet, InfoPath is used.
                var rs = this._rulePart.ParentRule.RulesSet as DeploymentRulesSet;
                InfoStoreType storeType = (rs != null) ? rs.StoreType : InfoStoreType.InfoPath;
                using (var es = new EnumSelector(typeof(SPS2003SourceType),
                    "Type",
                    _rulePart.TypeName,
                    InfoStoreLocation.Target,
                    storeType))
                {
                    if (es.ShowDialog() != DialogResult.OK)
                        return;

                    // TypeName stores the selected value's ToString, which is the same string the
                    // labels later display.
                    _rulePart.TypeName = es.SelectedValue.ToString();
                    _rulePart.EndEdit();
                }
            }
            finally
            {
                // Runs whether the edit ended, the selector was dismissed or an exception
                // occurred.
                _rulePart.CancelEdit();
            }
        }
    }
}

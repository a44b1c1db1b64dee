/*
 * Shows an AddMissingProperties action as "add all missing properties [except]" and lets the user
 * pick properties to exclude. The sentence is fixed and never lists the excluded names. The labels
 * link only the "[except]" segment, under the key "ExcludedProperties". GetEventLabel wires that
 * link to ll_LinkClicked, which replaces PropertiesToExclude on the shared _rulePart between
 * BeginEdit and EndEdit.
 */
using System.Windows.Forms;
using System.Collections.Generic;

using Talnelio.Common.RuleEngine.Gui;
using System.Text;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    public class AddMissingPropertiesEditor : IRuleEditor
    {
        readonly DeploymentRuleEngine.Actions.AddMissingProperties _rulePart;

        public AddMissingPropertiesEditor(DeploymentRuleEngine.Actions.AddMissingProperties rulePart)
        {
            _rulePart = rulePart;
        }
        #region IRuleEditor Members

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
                text.Append("then add all missing properties ");
            else
                text.Append("  and add all missing properties ");

            // "then add all missing properties " is 32 characters, so the link covers characters
            // 32 to 39, which are the eight characters of "[except]".
            label.Links.Add(text.Length, "[except]".Length, "ExcludedProperties");
            text.Append("[except]");

            label.Text = text.ToString();
            label.AutoSize = true;
            return label;
        }
        public string GetText(bool isFirst)
        {
            // The text methods do not read the rule part, so their output depends only on isFirst.
            string property = "[except]";

            if (isFirst)
                return string.Format("then add all missing properties {0}", property);

            return string.Format(" and add all missing properties {0}", property);
        }

        public System.Windows.Forms.LinkLabel GetGeneralLabel()
        {
            System.Windows.Forms.LinkLabel label = new LinkLabel();

            StringBuilder text = new StringBuilder();
            text.Append("Add all missing properties ");


            // "Add all missing properties " is 27 characters, so here the link spans characters 27
            // to 34.
            label.Links.Add(text.Length, "[except]".Length, "ExcludedProperties");
            text.Append("[except]");

            label.Text = text.ToString();
            label.AutoSize = true;
            return label;
        }
        public string GetGeneralText()
        {
            string property = "[except]";


            return string.Format("Add all missing properties {0}", property);
        }
        #endregion


        void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _rulePart.BeginEdit();
            try
            {

                string prop = e.Link.LinkData.ToString();
                // Must equal the link data used in both label builders, or the click opens
                // nothing.
                if (prop == "ExcludedProperties")
                {
                    // The string list is copied into a List<object> for the selector.
                    // PropertiesToExclude must not be null here, because the List constructor
                    // throws on a null collection.
                    using (MultiValuesSelector valueSelector = new MultiValuesSelector(new List<object>(_rulePart.PropertiesToExclude), true))
                    {
                        if (valueSelector.ShowDialog() != DialogResult.OK)
                            return;
                        // A new list replaces the old one rather than being merged with it, and
                        // each selected object is stored through ToString.
                        _rulePart.PropertiesToExclude = new List<string>();
                        foreach (object selectedValue in valueSelector.SelectedValues)
                            _rulePart.PropertiesToExclude.Add(selectedValue.ToString());
                        _rulePart.EndEdit();
                        return;

                    }
                }
            }
            finally
            {
                // Reached on every exit, so a cancelled dialog or an unknown link key still closes
                // the edit opened by BeginEdit.
                _rulePart.CancelEdit();
            }
        }

    }
}

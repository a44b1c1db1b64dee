/*
 * Renders an action rule part as sentence text and lets the user edit the type names it excludes.
 * GetLabel and GetGeneralLabel build LinkLabels whose bracketed phrase is a link range carrying
 * the data "ExcludedProperties". GetEventLabel attaches the click handler. That handler opens a
 * multi-value selector seeded with the current TypesToExclude and stores the chosen values between
 * BeginEdit and EndEdit on the rule part.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DeploymentRuleEngine.Actions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    public class AddMissingPropertiesByTypeEditor : IRuleEditor
    {
        private readonly AddMissingPropertiesByType _rulePart;

        public AddMissingPropertiesByTypeEditor(AddMissingPropertiesByType rulePart)
        {
            _rulePart = rulePart;
        }

        /// <summary>
        /// Labels from GetLabel alone show the link range but have no click handler; only this
        /// method makes the phrase editable.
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
                statement.Append("then add all missing properties ");
            }
            else
            {
                statement.Append("  and add all missing properties ");
            }
            string hypertext = "[except of types]";
            // The start offset is read before the phrase is appended, so the link covers exactly
            // the 17 characters of "[except of types]". It starts at 32 after the first-rule
            // prefix and at 33 after the two-space "and" prefix.
            linkLabel.Links.Add(statement.Length, hypertext.Length, "ExcludedProperties");
            statement.Append(hypertext);
			linkLabel.Text = statement.ToString();
			linkLabel.AutoSize = true;
			return linkLabel;
		}

		public string GetText(bool isFirst)
		{
            if (isFirst)
            {
                return "then add all missing properties [except of types]";
            }
            return " and add all missing properties [except of types]";
		}
        
        public LinkLabel GetGeneralLabel()
        {
            LinkLabel linkLabel = new LinkLabel();
            StringBuilder statement = new StringBuilder();
            statement.Append("Add all missing properties ");
            string hypertext = "[except of types]";
            linkLabel.Links.Add(statement.Length, hypertext.Length, "ExcludedProperties");
            statement.Append(hypertext);
			linkLabel.Text = statement.ToString();
			linkLabel.AutoSize = true;
			return linkLabel;
		}
        
        public string GetGeneralText()
        {
            return string.Format("Add all missing properties [except of types]");
        }

        private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			_rulePart.BeginEdit();
			try
			{
				if (e.Link.LinkData.ToString() == "ExcludedProperties")
				{

						using (MultiValuesSelector form = new MultiValuesSelector(new List<object>(_rulePart.TypesToExclude), true))
					{
						if (form.ShowDialog() == DialogResult.OK)
						{
							// The list is replaced with a new one, not cleared, and each selected
							// value is stored as its string form.
							_rulePart.TypesToExclude = new List<string>();
							foreach (object value in form.SelectedValues)
							{
								_rulePart.TypesToExclude.Add(value.ToString());
							}
							_rulePart.EndEdit();
							return;
						}
					}
				}
			}
			finally
			{
				// Runs on every exit: after Cancel, after an exception, and also after EndEdit on
				// the OK path.
				_rulePart.CancelEdit();
			}
		}
    }
}

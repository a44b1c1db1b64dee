/*
 * Renders a SetDeployOption action as "set 'option' to 'value'" with two clickable spans and edits
 * the action through dialogs. GetEventLabel attaches ll_LinkClicked to the label from GetLabel.
 * The handler picks a dialog by the link's key string and applies the result to the rule part. It
 * brackets the change with BeginEdit, EndEdit and a CancelEdit in finally. GetText and the general
 * forms use the same placeholders for an unset option or value.
 */
using System.Text;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Talnelio.DeploymentRuleEngine.Actions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
	/// <summary>
	/// Summary description for SetDeployOptionEditor.
	/// </summary>
	public class SetDeployOptionEditor : IRuleEditor
	{
		/// <summary>
		/// Builds "set 'option' to 'value'" with two links; DeployOptionName.Invalid and a null Value
		/// show placeholders.
		/// </summary>
		private readonly SetDeployOption _rulePart;
		public SetDeployOptionEditor(SetDeployOption rulePart)
		{
			_rulePart = rulePart;
        }

        #region IRuleEditor Members

        /// <summary>
        /// Only labels from this method respond to clicks.
        /// </summary>
        public LinkLabel GetEventLabel(bool isFirst)
        {
            LinkLabel label = GetLabel(isFirst);
            label.LinkClicked += ll_LinkClicked;
            return label;
        }

        public LinkLabel GetLabel(bool isFirst)
        {
            LinkLabel label = new LinkLabel();
            StringBuilder sb = new StringBuilder();
            if (isFirst)
            {
                sb.Append("Then set '");
            }
            else
            {
                sb.Append("  and set '");
            }

            string deployOption = _rulePart.DeployOption == DeployOptionName.Invalid ? "Deploy Option" : EnumDisplayNameAttribute.GetDisplayName(_rulePart.DeployOption);
            // The link starts at the builder's current length, so it spans exactly the option text
            // appended next: 10 after "Then set '" and 11 after "  and set '".
            label.Links.Add(sb.Length, deployOption.Length, "DeployOption");
            sb.Append(deployOption);
            sb.Append("' to '");
            // A non-null Value is shown through its ToString, so the displayed form depends on the
            // stored object's type.
            string values = _rulePart.Value != null ? _rulePart.Value.ToString() : "Value";
            label.Links.Add(sb.Length, values.Length, "Value");
            sb.Append(values);
            sb.Append("'");

            label.Text = sb.ToString();
            label.AutoSize = true;
            return label;
        }

        public string GetText(bool isFirst)
        {
            string deployOption = _rulePart.DeployOption == DeployOptionName.Invalid ? "Deploy Option" : EnumDisplayNameAttribute.GetDisplayName(_rulePart.DeployOption);
            var values = _rulePart.Value != null ? _rulePart.Value.ToString() : "Value";

            // Same sentence as GetLabel without links; keep the two in step.
            return isFirst 
                ? $"Then set '{deployOption}' to '{values}'" 
                : $"  and set '{deployOption}' to '{values}'";
        }

        public LinkLabel GetGeneralLabel()
        {
            LinkLabel label = new LinkLabel();
            StringBuilder sb = new StringBuilder();

            // The general forms start with a capital "Set" and have no "Then" or "and" prefix.
            sb.Append("Set '");

            var deployOption = _rulePart.DeployOption == DeployOptionName.Invalid ? "Deploy Option" : EnumDisplayNameAttribute.GetDisplayName(_rulePart.DeployOption);
            label.Links.Add(sb.Length, deployOption.Length, "DeployOption");
            sb.Append(deployOption);

            sb.Append("' to '");

            var values = _rulePart.Value != null ? _rulePart.Value.ToString() : "Value";
            label.Links.Add(sb.Length, values.Length, "Values");
            sb.Append(values);
            sb.Append("'");

            label.Text = sb.ToString();
            label.AutoSize = true;
            return label;
        }

        public string GetGeneralText()
        {
            string deployOption = _rulePart.DeployOption == DeployOptionName.Invalid ? "Deploy Option" : EnumDisplayNameAttribute.GetDisplayName(_rulePart.DeployOption);
            var values = _rulePart.Value != null ? _rulePart.Value.ToString() : "Value";
            return string.Format("Set '{0}' to '{1}'", deployOption, values);
        }
        #endregion

        private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Every exit passes through the finally block's CancelEdit, including the early return
            // from a dialog that was not accepted and the path after EndEdit.
            _rulePart.BeginEdit();
			try
			{
				if (e.Link.LinkData.ToString() == "DeployOption")
				{
					// Invalid is passed as an empty string so the dialog opens with nothing selected.
					var deployOption = _rulePart.DeployOption != DeployOptionName.Invalid ? _rulePart.DeployOption.ToString() : string.Empty;
					using (var tsForm = new EnumSelector(typeof(DeployOptionName), "Deploy Option", deployOption, InfoStoreLocation.Both))
					{
						if (tsForm.ShowDialog() != DialogResult.OK)
						{
							return;
						}
						// The selection is stored by a cast; if this throws, the finally block
						// still runs CancelEdit.
						_rulePart.DeployOption = (DeployOptionName)tsForm.SelectedValue;
						_rulePart.EndEdit();
					}
				}
				else if (e.Link.LinkData.ToString() == "Value")
				{
					// The dialog receives the whole rule part rather than a string, and its
					// SelectedValue is stored unchanged as the new Value.
					using (ValueSelector vsForm = new ValueSelector(_rulePart))
					{
						if (vsForm.ShowDialog() != DialogResult.OK)
						{
							return;
						}
						_rulePart.Value = vsForm.SelectedValue;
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

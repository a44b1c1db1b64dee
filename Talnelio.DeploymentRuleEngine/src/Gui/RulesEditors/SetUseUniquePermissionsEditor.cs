/*
 * Shows the use-unique-permissions action as fixed text. The constructor ignores its argument, and
 * GetEventLabel adds no click handler, so nothing can be edited.
 */
namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
	using System.Windows.Forms;
	using Common.RuleEngine.Gui;
	using Actions;

	public class SetUseUniquePermissionsEditor : IRuleEditor
	{
		public SetUseUniquePermissionsEditor(SetUseUniquePermissions rulePart)
		{
		}

		public LinkLabel GetEventLabel(bool isFirst)
		{
			return this.GetLabel(isFirst);
		}

		public LinkLabel GetLabel(bool isFirst)
		{
			LinkLabel ll = new LinkLabel();

			if (isFirst)
			{
				ll.Text = "then use unique permissions";
			}
			else
			{
				ll.Text = "  and use unique permissions";
			}

			// Clearing the collection leaves the label with no clickable region.
			ll.Links.Clear();
			ll.AutoSize = true;

			return ll;
		}

		public string GetText(bool isFirst)
		{
			if (isFirst)
			{
				return "then use unique permissions";
			}
			else
			{
				return "  and use unique permissions";
			}
		}

		public LinkLabel GetGeneralLabel()
		{
			LinkLabel ll = new LinkLabel();

			ll.Text = "Use unique permissions";
			ll.Links.Clear();
			ll.AutoSize = true;

			return ll;
		}

		public string GetGeneralText()
		{
			return "Use unique permissions";
		}
	}
}

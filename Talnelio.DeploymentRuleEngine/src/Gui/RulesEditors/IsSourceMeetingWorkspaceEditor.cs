using System.Windows.Forms;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DeploymentRuleEngine.Conditions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
	/// <summary>
	/// Summary description for IsSourceMeetingWorkspaceEditor.
	/// </summary>
	public class IsSourceMeetingWorkspaceEditor : IRuleEditor
	{
		#region Constructors

		/// <summary>
		/// The condition has no settings, so the rule part is not kept.
		/// </summary>
		public IsSourceMeetingWorkspaceEditor(IsSourceMeetingWorkspace rulePart)
		{
		}

		#endregion

		#region IRuleEditor Members

		/// <summary>
		/// When user clicked this
		/// </summary>
		/// <param name="isFirst"></param>
		/// <returns></returns>
		public LinkLabel GetEventLabel(bool isFirst)
		{
			// No click handler is attached, since there is nothing to edit.
			return GetLabel(isFirst);
		}


		/// <summary>
		/// this method used to present this Rule Part only
		/// </summary>
		/// <param name="isFirst"></param>
		/// <returns></returns>
		public LinkLabel GetLabel(bool isFirst)
		{
			LinkLabel ll = new LinkLabel();
			// The first condition of a rule reads "If ...", and later ones read "  and ...".
			if (isFirst)
			{
				ll.Text = "If source item is a Meeting Workspace";
			}
			else
			{
				ll.Text = "  and source item is a Meeting Workspace";
			}
			// Removes the default whole-text link so the label shows as plain text.
			ll.Links.Clear();
			ll.AutoSize = true;

			return ll;
		}


		/// <summary>
		/// this method used to present this Rule Part only
		/// </summary>
		/// <param name="isFirst"></param>
		/// <returns></returns>
		public string GetText(bool isFirst)
		{
			if (isFirst)
			{
				return "If source item is a Meeting Workspace";
			}
			else
			{
				return "  and source item is a Meeting Workspace";
			}
		}


		/// <summary>
		/// this method used to present this Rule Part only
		/// </summary>
		/// <returns></returns>
		public LinkLabel GetGeneralLabel()
		{
			LinkLabel ll = new LinkLabel
			{
				Text = "Source item is a Meeting Workspace"
			};
			// Without this the whole text would show as a single link.
			ll.Links.Clear();
			ll.AutoSize = true;
			return ll;
		}


		/// <summary>
		/// this method used to present this Rule Part only
		/// </summary>
		/// <returns></returns>
		public string GetGeneralText()
		{
			return "Source item is a Meeting Workspace";
		}

		#endregion
	}
}

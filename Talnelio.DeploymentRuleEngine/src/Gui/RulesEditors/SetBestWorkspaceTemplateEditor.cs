using System.Windows.Forms;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DeploymentRuleEngine.Actions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
	/// <summary>
	/// Summary description for SetBestWorkspaceTemplateEditor.
	/// </summary>
	public class SetBestWorkspaceTemplateEditor : IRuleEditor
	{
		#region Constructors

		/// <summary>
		/// This step has no settings, so nothing from the rule part is kept and no dialog is
		/// opened.
		/// </summary>
		public SetBestWorkspaceTemplateEditor(SetBestWorkspaceTemplate rulePart)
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
			// No LinkClicked handler is attached, so clicking the label does nothing.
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
			if (isFirst)
			{
				ll.Text = "then set the best-matching workspace template";
			}
			else
			{
				ll.Text = "  and set the best-matching workspace template";
			}
			// A LinkLabel with no explicit links treats its whole text as one link. Clearing makes
			// it plain text.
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
				return "then set the best-matching workspace template";
			}
			else
			{
				return "  and set the best-matching workspace template";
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
				Text = "Set the best-matching workspace template"
			};
			// Clearing the default whole-text link shows the label as plain text.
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
			return "Set the best-matching workspace template";
		}

		#endregion
	}
}

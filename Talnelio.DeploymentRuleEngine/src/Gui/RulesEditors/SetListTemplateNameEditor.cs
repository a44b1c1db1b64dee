/*
 * Renders a SetListTemplateName action as "use list template <name>" with the name as a single
 * clickable span. A click replaces the name through a ValueSelector dialog. GetEventLabel attaches
 * ll_LinkClicked to the label from GetLabel. The handler checks the "ServerTemplate" key set by
 * the label builders, stores the entered text and brackets the change with BeginEdit, EndEdit and
 * a CancelEdit in finally.
 */
using System.Text;
using System.Windows.Forms;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DeploymentRuleEngine.Actions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
	/// <summary>
	/// Summary description for SetListTemplateNameEditor.
	/// </summary>
	public class SetListTemplateNameEditor : IRuleEditor
	{
		private readonly SetListTemplateName _rulePart;
		public SetListTemplateNameEditor(SetListTemplateName rulePart)
		{
			_rulePart = rulePart;
		}

		#region IRuleEditor Members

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
				sb.Append("then use list template ");
			}
			else
			{
				sb.Append("  and use list template ");
			}

			string tmplt = _rulePart.ListTemplateName;
			// A null or empty name shows the placeholder, so the link always has text to click.
			if (string.IsNullOrEmpty(tmplt))
				tmplt = "Server Template Name";
			// The link starts at the builder's length: 23 after "then use list template " and 24
			// after "  and use list template ".
			label.Links.Add(sb.Length, tmplt.Length, "ServerTemplate");
			sb.Append(tmplt);
			label.Text = sb.ToString();
			label.AutoSize = true;
			return label;
		}

		public string GetText(bool isFirst)
		{
			StringBuilder sb = new StringBuilder();
			if (isFirst)
			{
				sb.Append("then use list template ");
			}
			else
			{
				sb.Append("  and use list template ");
			}

			string tmplt = _rulePart.ListTemplateName;
			if (string.IsNullOrEmpty(tmplt))
				tmplt = "Server Template Name";
			sb.Append(tmplt);
			return sb.ToString();
		}

		/// <summary>
		/// The general forms start with a capital "Use" and have no "then" or "and" prefix.
		/// </summary>
		public LinkLabel GetGeneralLabel()
		{
			LinkLabel label = new LinkLabel();
			StringBuilder sb = new StringBuilder();
            sb.Append("Use list template ");

			var listTemplateName = _rulePart.ListTemplateName;
			if (string.IsNullOrEmpty(listTemplateName))
				listTemplateName = "Server Template Name";
			label.Links.Add(sb.Length, listTemplateName.Length, "ServerTemplate");
			sb.Append(listTemplateName);
			label.Text = sb.ToString();
			label.AutoSize = true;
			return label;
		}

		public string GetGeneralText()
		{
			StringBuilder sb = new StringBuilder();
            sb.Append("Use list template ");

			var listTemplateName = _rulePart.ListTemplateName;
			if (string.IsNullOrEmpty(listTemplateName))
				listTemplateName = "Server Template Name";
			sb.Append(listTemplateName);
			return sb.ToString();
		}
		#endregion

		private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			_rulePart.BeginEdit();
			// The finally block runs CancelEdit on every exit, including a cancelled dialog and
			// the path after EndEdit.
			try
			{
				if (e.Link.LinkData.ToString() == "ServerTemplate")
				{
					// The placeholder never seeds the dialog, so an unset name opens an empty box.
					var typeName = string.Empty;
					if (!string.IsNullOrEmpty(_rulePart.ListTemplateName))
					{
						typeName = _rulePart.ListTemplateName;
					}

					using (var tsForm = new ValueSelector(typeName))
					{
						if (tsForm.ShowDialog() != DialogResult.OK)
						{
							return;
						}
						// The entered text is stored as is, and an empty entry falls back to the
						// placeholder in every label and text.
						_rulePart.ListTemplateName = tsForm.SelectedValue;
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

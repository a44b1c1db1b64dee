using System.Windows.Forms;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DeploymentRuleEngine.Actions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
	/// <summary>
	/// Summary description for SetListTemplateMapAdvEditor.
	/// </summary>
	public class SetListTemplateMapAdvEditor : IRuleEditor
	{
		#region Fields

		private readonly SetListTemplateMapAdv _rulePart;

		#endregion

		#region Constructor

		/// <summary>
		/// Opens ListTemplateMapAdvEditor on the rule part's entries when "mapping" is clicked.
		/// </summary>
		public SetListTemplateMapAdvEditor(SetListTemplateMapAdv rulePart)
		{
			_rulePart = rulePart;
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
			LinkLabel ll = GetLabel(isFirst);
			ll.LinkClicked += ll_LinkClicked;
			return ll;
		}

		/// <summary>
		/// this method used to present this Rule Part only
		/// </summary>
		/// <param name="isFirst"></param>
		/// <returns></returns>
		public LinkLabel GetLabel(bool isFirst)
		{
			LinkLabel ll = new LinkLabel();
			ll.Text = isFirst ? "then set list template using the following mapping (automatic)" : "  and set list template using the following mapping (automatic)";
			// "mapping" starts at character 43 after "then " and at 44 after "  and ". It is 7
			// long in both.
			ll.Links.Add(isFirst ? 43 : 44, 7, "Mapping");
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
			return isFirst ? "then set list template using the following mapping (automatic)" : "  and set list template using the following mapping (automatic)";
		}

		/// <summary>
		/// this method used to present this Rule Part only
		/// </summary>
		/// <returns></returns>
		public LinkLabel GetGeneralLabel()
		{
			// Without a leading word, "mapping" starts at character 38.
			return new LinkLabel
			{
				Text = "Set list template using the following mapping (automatic)",
				Links =
				{
					{38, 7, "Mapping"}
				},
				AutoSize = true
			};
		}

		/// <summary>
		/// this method used to present this Rule Part only
		/// </summary>
		/// <returns></returns>
		public string GetGeneralText()
		{
			return "Set list template using the following mapping (automatic)";
		}

		#endregion

		#region Event Handlers

		private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			_rulePart.BeginEdit();
			try
			{
				if (e.Link.LinkData.ToString() == "Mapping")
				{
					// The dialog copies these entries, so cancelling leaves the rule part's list
					// unchanged.
					using (var viewTemplateMap = new ListTemplateMapAdvEditor(_rulePart.Entries))
					{
						if (viewTemplateMap.ShowDialog() != DialogResult.OK)
						{
							return;
						}

						// Assigned only after OK. The dialog has already refused OK for an empty
						// list.
						_rulePart.Entries = viewTemplateMap.Entries;
						_rulePart.EndEdit();
					}
				}
			}
			finally
			{
				_rulePart.CancelEdit();
			}
		}

		#endregion
	}
}

using System.Windows.Forms;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DeploymentRuleEngine.Actions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
	/// <summary>
	/// Shows the step as a sentence whose "mapping" word opens the mapping dialog.
	/// </summary>
	public class SetEcmItemTemplateMapAdvEditor : IRuleEditor
	{
		#region Fields

		private readonly SetEcmItemTemplateMapAdv _rulePart;

		#endregion

		#region Constructor

		public SetEcmItemTemplateMapAdvEditor(SetEcmItemTemplateMapAdv rulePart)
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
			if (isFirst)
			{
				ll.Text = "then set list template using the following mapping (automatic)";
				// "mapping" starts at character 43 of this text and is 7 long. The link data
				// "Mapping" is what the click handler matches.
				ll.Links.Add(43, 7, "Mapping");
			}
			else
			{
				ll.Text = "  and set list template using the following mapping (automatic)";
				// The two leading spaces push "mapping" to character 44.
				ll.Links.Add(44, 7, "Mapping");
			}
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
				return "then set list template using the following mapping (automatic)";
			}
			else
			{
				return "  and set list template using the following mapping (automatic)";
			}
		}


		/// <summary>
		/// this method used to present this Rule Part only
		/// </summary>
		/// <returns></returns>
		public LinkLabel GetGeneralLabel()
		{
			// Without the leading "then ", "mapping" starts at character 38.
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
			// The finally runs on every exit, so a cancelled dialog or an exception leaves the
			// edit cancelled.
			_rulePart.BeginEdit();
			try
			{
				// Compares with the link data set in GetLabel. Changing one means changing the
				// other.
				if (e.Link.LinkData.ToString() == "Mapping")
				{
					using (EcmItemTemplateMapAdvEditor itemTemplateMap = new EcmItemTemplateMapAdvEditor(_rulePart))
					{
						if (itemTemplateMap.ShowDialog() != DialogResult.OK)
						{
							return;
						}
						_rulePart.SourcePropertyName = itemTemplateMap.SourcePropertyName;
						_rulePart.Entries = itemTemplateMap.Entries;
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

using System.Windows.Forms;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DeploymentRuleEngine.Actions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
	/// <summary>
	/// Same as the automatic variant, but without the "(automatic)" suffix. That suffix comes after
	/// the link, so the offsets are unchanged.
	/// </summary>
	public class SetEcmItemTemplateMapEditor : IRuleEditor
	{
		#region Fields

		private readonly SetEcmItemTemplateMap _rulePart;

		#endregion

		#region Constructor

		public SetEcmItemTemplateMapEditor(SetEcmItemTemplateMap rulePart)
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
				ll.Text = "then set list template using the following mapping";
				// "mapping" starts at character 43 and is 7 long. Link data "Mapping" must match
				// the click handler.
				ll.Links.Add(43, 7, "Mapping");
			}
			else
			{
				ll.Text = "  and set list template using the following mapping";
				// The two leading spaces shift "mapping" to character 44.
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
				return "then set list template using the following mapping";
			}
			else
			{
				return "  and set list template using the following mapping";
			}
		}


		/// <summary>
		/// this method used to present this Rule Part only
		/// </summary>
		/// <returns></returns>
		public LinkLabel GetGeneralLabel()
		{
			// Without "then ", "mapping" starts at character 38.
			return new LinkLabel
			{
				Text = "Set list template using the following mapping",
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
			return "Set list template using the following mapping";
		}

		#endregion

		#region Event Handlers

		private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// CancelEdit in the finally runs on every path, so a dialog that is dismissed or
			// throws leaves the edit cancelled.
			_rulePart.BeginEdit();
			try
			{
				if (e.Link.LinkData.ToString() == "Mapping")
				{
					using (EcmItemTemplateMapEditor itemTemplateMap = new EcmItemTemplateMapEditor(_rulePart))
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

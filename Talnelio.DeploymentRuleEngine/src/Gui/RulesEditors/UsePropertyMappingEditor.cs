/*
 * Shows a use-property-mapping action as text or as a LinkLabel with two links: one chooses the
 * XML mapping file and one sets whether required target properties are added. On labels from
 * GetEventLabel, the click handler opens a FileSelector or a ChoiceSelector, depending on the link
 * key. It stores the result in the rule part between BeginEdit and EndEdit, with CancelEdit in a
 * finally block.
 */
namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
	using System.Collections.Generic;
	using System.Text;
	using System.Windows.Forms;
	using Common.RuleEngine.Gui;
	using Actions;

	public class UsePropertyMappingEditor : IRuleEditor
	{
		private readonly UsePropertyMapping _rulePart;

		public UsePropertyMappingEditor(UsePropertyMapping rulePart)
		{
			this._rulePart = rulePart;
		}

		public LinkLabel GetEventLabel(bool isFirst)
		{
			LinkLabel ll = this.GetLabel(isFirst);
			ll.LinkClicked += this.ll_LinkClicked;
			return ll;
		}

		public LinkLabel GetLabel(bool isFirst)
		{
			LinkLabel ll = new LinkLabel();
			StringBuilder sb = new StringBuilder();

			if (isFirst)
			{
				sb.Append("then use property mapping file and ");
				// These offsets are fixed: 9 skips "then use " and 21 is the length of "property
				// mapping file". The other prefix adds two leading spaces, which gives 10.
				// Changing either text means recomputing them.
				ll.Links.Add(9, 21, "PropertyMapping");
			}
			else
			{
				sb.Append("  and use property mapping file and ");
				ll.Links.Add(10, 21, "PropertyMapping");
			}

			// The toggle link starts right after the prefix, at 35 for the first line and at 36
			// otherwise.
			int start = sb.Length;
			string text;
			if (this._rulePart.AddRequiredTargetProperties)
			{
				text = "add required target properties";
			}
			else
			{
				text = "don't add required target properties";
			}
			sb.Append(text);

			ll.Links.Add(start, text.Length, "AddRequired");

			ll.Text = sb.ToString();
			ll.AutoSize = true;

			return ll;
		}

		public string GetText(bool isFirst)
		{
			StringBuilder sb = new StringBuilder();

			if (isFirst)
			{
				sb.Append("then use property mapping file and ");
			}
			else
			{
				sb.Append("  and use property mapping file and ");
			}

			if (this._rulePart.AddRequiredTargetProperties)
			{
				sb.Append("add required target properties");
			}
			else
			{
				sb.Append("don't add required target properties");
			}

			return sb.ToString();
		}

		public LinkLabel GetGeneralLabel()
		{
			LinkLabel ll = new LinkLabel();
			StringBuilder sb = new StringBuilder();

			sb.Append("Use property mapping file and ");
			// The offset 4 skips "Use ". The second link starts at 30 and always covers the add
			// wording, because this label does not read AddRequiredTargetProperties.
			ll.Links.Add(4, 21, "PropertyMapping");
			int start = sb.Length;

			sb.Append("add required target properties");
			ll.Links.Add(start, "add required target properties".Length, "AddRequired");

			ll.Text = sb.ToString();
			ll.AutoSize = true;

			return ll;
		}

		public string GetGeneralText()
		{
			return "Use property mapping file add required target properties";
		}

		private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			this._rulePart.BeginEdit();

			try
			{
				if (e.Link.LinkData.ToString() == "PropertyMapping")
				{
					using (FileSelector vs = new FileSelector(this._rulePart.Filename, true, "XML Files (*.xml)|*.xml", true))
					{
						if (vs.ShowDialog() != DialogResult.OK)
						{
							return;
						}

						this._rulePart.Filename = vs.SelectedFilename;

						this._rulePart.EndEdit();
						return;
					}
				}
				else if (e.Link.LinkData.ToString() == "AddRequired")
				{
					List<string> choices = new List<string>();
					choices.Add("Add required target properties");
					choices.Add("Don't add required target properties");

					// Choice 0 means add and choice 1 means don't add, so the preselected index
					// reflects the current flag and the result is read back by testing for index
					// 0.
					using (ChoiceSelector cs = new ChoiceSelector(choices, !this._rulePart.AddRequiredTargetProperties ? 1 : 0))
					{
						if (cs.ShowDialog() != DialogResult.OK)
						{
							return;
						}

						this._rulePart.AddRequiredTargetProperties = cs.ChoiceSelectedNumber == 0;

						this._rulePart.EndEdit();
						return;
					}
				}
			}
			finally
			{
				// Runs on every exit, including after EndEdit and when a dialog closes without OK.
				this._rulePart.CancelEdit();
			}
		}
	}
}

/*
 * Shows a set-title rule action as plain text or as a LinkLabel whose title part can be clicked,
 * and edits that title through a ValueSelector dialog. All four display methods show the word
 * Title when the title is null or empty. Only labels from GetEventLabel get the click handler.
 * That handler wraps each edit in BeginEdit and closes it in a finally block.
 */
namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
	using System.Text;
	using System.Windows.Forms;
	using Common.RuleEngine.Gui;
	using Actions;

	public class SetTitleEditor : IRuleEditor
	{
		/// <summary>
		/// The rule action shared with the caller; the click handler writes the chosen title
		/// straight into it.
		/// </summary>
		private readonly SetTitle _rulePart;

		public SetTitleEditor(SetTitle rulePart)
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
				sb.Append("then set title to ");
			}
			else
			{
				sb.Append("  and set title to ");
			}

			string value = string.IsNullOrEmpty(this._rulePart.Title) ? "Title" : this._rulePart.Title;

			// The link starts at the builder's length before the value is appended, so it covers
			// only the title: with an empty title and isFirst true it spans characters 18 to 22,
			// the word Title.
			ll.Links.Add(sb.Length, value.Length, "Title");
			sb.Append(value);

			ll.Text = sb.ToString();
			ll.AutoSize = true;

			return ll;
		}

		public string GetText(bool isFirst)
		{
			string value = string.IsNullOrEmpty(this._rulePart.Title) ? "Title" : this._rulePart.Title;

			if (isFirst)
			{
				return string.Format("then set title to {0}", value);
			}
			else
			{
				return string.Format("  and set title to {0}", value);
			}
		}

		public LinkLabel GetGeneralLabel()
		{
			LinkLabel ll = new LinkLabel();
			StringBuilder sb = new StringBuilder();

			sb.Append("Set title to ");

			string value = string.IsNullOrEmpty(this._rulePart.Title) ? "Title" : this._rulePart.Title;

			ll.Links.Add(sb.Length, value.Length, "Title");
			sb.Append(value);

			ll.Text = sb.ToString();
			ll.AutoSize = true;

			return ll;
		}

		public string GetGeneralText()
		{
			string value = string.IsNullOrEmpty(this._rulePart.Title) ? "Title" : this._rulePart.Title;
			return string.Format("Set title to {0}", value);
		}

		private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			this._rulePart.BeginEdit();

			try
			{
				// LinkData is the key given to Links.Add in GetLabel; any other key goes straight
				// to the finally block.
				if (e.Link.LinkData.ToString() == "Title")
				{
					using (ValueSelector vs = new ValueSelector(this._rulePart.Title))
					{
						if (vs.ShowDialog() != DialogResult.OK)
						{
							return;
						}

						this._rulePart.Title = vs.SelectedValue;

						this._rulePart.EndEdit();
						return;
					}
				}
			}
			finally
			{
				// Runs on every exit, including after EndEdit and when the dialog closes without
				// OK.
				this._rulePart.CancelEdit();
			}
		}
	}
}

using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Talnelio.DE2.SPS2003
{
	/// <summary>
	/// Asks for the template, title, description and relative url of a new list in a site.
	/// </summary>
	public class CreateNewListForm : Form
	{
		private readonly ComboBox comboBoxTemplate = new ComboBox();
		private readonly TextBox textBoxTitle = new TextBox();
		private readonly TextBox textBoxDescription = new TextBox();
		private readonly TextBox textBoxRelativePath = new TextBox();
		private readonly CheckBox checkBoxQuickLaunch = new CheckBox();
		private readonly Button buttonOk = new Button();
		private readonly Button buttonCancel = new Button();
		private bool _relativePathEdited;

		public CreateNewListForm(SPS2003Site site)
		{
			Text = "Create New List";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(400, 210);

			AddRow("Template:", comboBoxTemplate, 12);
			AddRow("Title:", textBoxTitle, 42);
			AddRow("Description:", textBoxDescription, 72);
			AddRow("URL:", textBoxRelativePath, 102);

			comboBoxTemplate.DropDownStyle = ComboBoxStyle.DropDownList;
			comboBoxTemplate.DisplayMember = "DisplayName";
			comboBoxTemplate.Items.AddRange(site.SupportedListTemplates.Cast<object>().ToArray());
			if (comboBoxTemplate.Items.Count > 0)
				comboBoxTemplate.SelectedIndex = 0;

			// The url follows the title until the user edits it.
			textBoxTitle.TextChanged += (sender, e) => { if (!_relativePathEdited) textBoxRelativePath.Text = textBoxTitle.Text.Trim(); };
			textBoxRelativePath.KeyPress += (sender, e) => _relativePathEdited = true;

			checkBoxQuickLaunch.Text = "Display this list on the Quick Launch";
			checkBoxQuickLaunch.Checked = true;
			checkBoxQuickLaunch.AutoSize = true;
			checkBoxQuickLaunch.Location = new Point(110, 132);
			Controls.Add(checkBoxQuickLaunch);

			buttonOk.Text = "OK";
			buttonOk.Location = new Point(232, 172);
			buttonOk.Click += (sender, e) =>
			{
				if (Template == null || Title.Length == 0 || RelativePath.Length == 0)
				{
					MessageBox.Show(this, "Choose a template and enter a title and a URL for the new list.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				DialogResult = DialogResult.OK;
			};
			buttonCancel.Text = "Cancel";
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.Location = new Point(315, 172);
			Controls.Add(buttonOk);
			Controls.Add(buttonCancel);
			AcceptButton = buttonOk;
			CancelButton = buttonCancel;
		}

		private void AddRow(string caption, Control control, int top)
		{
			Controls.Add(new Label { Text = caption, Location = new Point(12, top + 3), AutoSize = true });
			control.Location = new Point(110, top);
			control.Width = 278;
			Controls.Add(control);
		}

		public SPS2003ListTemplate Template
		{
			get { return comboBoxTemplate.SelectedItem as SPS2003ListTemplate; }
		}

		public string Title
		{
			get { return textBoxTitle.Text.Trim(); }
		}

		public string Description
		{
			get { return textBoxDescription.Text; }
		}

		/// <summary>The list's url relative to the site, e.g. "Lists/Tasks".</summary>
		public string RelativePath
		{
			get { return textBoxRelativePath.Text.Trim().Trim('/'); }
		}

		public bool EnableQuickLaunch
		{
			get { return checkBoxQuickLaunch.Checked; }
		}
	}
}

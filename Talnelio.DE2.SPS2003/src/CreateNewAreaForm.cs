using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Talnelio.DE2.SPS2003
{
	/// <summary>
	/// Asks for the title of a new area under the given area, and optionally for its portal site
	/// template and language.
	/// </summary>
	public class CreateNewAreaForm : Form
	{
		private readonly TextBox textBoxTitle = new TextBox();
		private readonly ComboBox comboBoxTemplate = new ComboBox();
		private readonly ComboBox comboBoxLanguage = new ComboBox();
		private readonly Button buttonOk = new Button();
		private readonly Button buttonCancel = new Button();

		public CreateNewAreaForm(SPS2003Area parentArea)
		{
			var infoStore = (SPS2003InfoStore)parentArea.InfoStore;

			Text = "Create New Area";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(380, 150);

			AddRow("Title:", textBoxTitle, 12);
			AddRow("Template:", comboBoxTemplate, 42);
			AddRow("Language:", comboBoxLanguage, 72);

			comboBoxTemplate.DropDownStyle = ComboBoxStyle.DropDownList;
			comboBoxTemplate.Items.AddRange(infoStore.PortalSiteTemplates.Cast<object>().ToArray());
			comboBoxLanguage.DropDownStyle = ComboBoxStyle.DropDownList;
			comboBoxLanguage.Items.AddRange(infoStore.LanguageCollection.Cast<object>().ToArray());
			if (parentArea.Language != null && comboBoxLanguage.Items.Contains(parentArea.Language))
				comboBoxLanguage.SelectedItem = parentArea.Language;
			else if (comboBoxLanguage.Items.Count > 0)
				comboBoxLanguage.SelectedIndex = 0;

			buttonOk.Text = "OK";
			buttonOk.Location = new Point(212, 112);
			buttonOk.Click += (sender, e) =>
			{
				if (textBoxTitle.Text.Trim().Length == 0)
				{
					MessageBox.Show(this, "Enter a title for the new area.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				DialogResult = DialogResult.OK;
			};
			buttonCancel.Text = "Cancel";
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.Location = new Point(295, 112);
			Controls.Add(buttonOk);
			Controls.Add(buttonCancel);
			AcceptButton = buttonOk;
			CancelButton = buttonCancel;
		}

		private void AddRow(string caption, Control control, int top)
		{
			Controls.Add(new Label { Text = caption, Location = new Point(12, top + 3), AutoSize = true });
			control.Location = new Point(100, top);
			control.Width = 268;
			Controls.Add(control);
		}

		public string Title
		{
			get { return textBoxTitle.Text.Trim(); }
		}

		/// <summary>Null when no template was chosen.</summary>
		public SPS2003SiteTemplate Template
		{
			get { return comboBoxTemplate.SelectedItem as SPS2003SiteTemplate; }
		}

		public SPS2003Language Language
		{
			get { return comboBoxLanguage.SelectedItem as SPS2003Language; }
		}
	}
}

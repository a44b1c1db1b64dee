using System;
using System.Drawing;
using System.Windows.Forms;

namespace Talnelio.DE2.BusinessLogic
{
	/// <summary>
	/// The dialog that asks for a mapping file to import: the file, and whether mappings already
	/// there are overwritten. Forms for one kind of mapping add their own choices to it.
	/// </summary>
	public class MappingImportForm : Form
	{
		protected TextBox textBoxFileName;
		protected Button buttonBrowse;
		protected CheckBox checkBoxOverwriteExisting;
		protected Button buttonOK;
		protected Button buttonCancel;
		private Label labelFileName;

		public MappingImportForm()
		{
			labelFileName = new Label { Text = "Import from file:", Location = new Point(12, 15), AutoSize = true };
			textBoxFileName = new TextBox { Location = new Point(12, 33), Size = new Size(240, 20), Name = "textBoxFileName", TabIndex = 0 };
			buttonBrowse = new Button { Text = "Browse...", Location = new Point(258, 31), Size = new Size(75, 23), Name = "buttonBrowse", TabIndex = 1 };
			checkBoxOverwriteExisting = new CheckBox { Text = "Overwrite existing mappings", Location = new Point(12, 55), AutoSize = true, Name = "checkBoxOverwriteExisting", TabIndex = 2 };
			buttonOK = new Button { Text = "OK", Location = new Point(177, 147), Size = new Size(75, 23), Name = "buttonOK", TabIndex = 8, DialogResult = DialogResult.OK, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			buttonCancel = new Button { Text = "Cancel", Location = new Point(258, 147), Size = new Size(75, 23), Name = "buttonCancel", TabIndex = 9, DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };

			buttonBrowse.Click += buttonBrowse_Click;
			textBoxFileName.TextChanged += (sender, e) => buttonOK.Enabled = textBoxFileName.Text.Length > 0;
			buttonOK.Enabled = false;

			Controls.AddRange(new Control[] { labelFileName, textBoxFileName, buttonBrowse, checkBoxOverwriteExisting, buttonOK, buttonCancel });
			AcceptButton = buttonOK;
			CancelButton = buttonCancel;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
		}

		/// <summary>
		/// The mapping file chosen.
		/// </summary>
		public string FileName
		{
			get { return textBoxFileName.Text; }
		}

		/// <summary>
		/// Whether mappings already in the store are replaced by the imported ones.
		/// </summary>
		public bool OverwriteExistingMappings
		{
			get { return checkBoxOverwriteExisting.Checked; }
		}

		private void buttonBrowse_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";
				if (dialog.ShowDialog(this) == DialogResult.OK)
					textBoxFileName.Text = dialog.FileName;
			}
		}
	}
}

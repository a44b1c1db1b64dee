using System;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common.Branding;

namespace Talnelio.DE2
{
	/// <summary>
	/// Asks, when no project is open, for the folder holding the migration verification files.
	/// </summary>
	public class PostMigrationVerificationForm : Form
	{
		private readonly TextBox _locationBox = new TextBox { Width = 320 };

		public PostMigrationVerificationForm(string verificationFilesLocation)
		{
			Text = "Migration Verification";
			Icon = Branding.WindowsIcon;
			StartPosition = FormStartPosition.CenterParent;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			_locationBox.Text = verificationFilesLocation ?? string.Empty;

			var layout = new TableLayoutPanel { ColumnCount = 3, AutoSize = true, Padding = new Padding(8) };
			layout.Controls.Add(new Label { Text = "Verification files:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
			layout.Controls.Add(_locationBox, 1, 0);
			var browseButton = new Button { Text = "Browse..." };
			browseButton.Click += (sender, e) =>
			{
				using (var dialog = new FolderBrowserDialog())
				{
					dialog.SelectedPath = _locationBox.Text;
					if (dialog.ShowDialog(this) == DialogResult.OK)
						_locationBox.Text = dialog.SelectedPath;
				}
			};
			layout.Controls.Add(browseButton, 2, 0);

			var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
			buttons.Controls.Add(cancelButton);
			buttons.Controls.Add(okButton);
			layout.Controls.Add(buttons, 1, 1);
			AcceptButton = okButton;
			CancelButton = cancelButton;
			Controls.Add(layout);
		}

		public string VerificationFilesLocation
		{
			get { return _locationBox.Text.Trim(); }
		}
	}
}

using System;
using System.Windows.Forms;

namespace Talnelio.Common.SPS2001Exporter
{
	/// <summary>
	/// Asks for the SharePoint 2001 export's source and destination: the workspace URL, its documents folder,
	/// the account, the folder name range to export and the folder the export is written to. The workspace,
	/// documents folder, destination and user name are kept in the options for the next export.
	/// </summary>
	public class ExportSPS2001Form : Form
	{
		private readonly TextBox _workSpaceUrl = new TextBox();
		private readonly TextBox _documentsRelativePath = new TextBox();
		private readonly TextBox _userName = new TextBox();
		private readonly TextBox _password = new TextBox { UseSystemPasswordChar = true };
		private readonly TextBox _folderNameRangeStart = new TextBox();
		private readonly TextBox _folderNameRangeEnd = new TextBox();
		private readonly TextBox _destinationFolder = new TextBox();

		public ExportSPS2001Form()
		{
			SetDialogStyle(this, "Export SharePoint 2001");

			var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(8) };
			AddRow(layout, "Workspace URL:", _workSpaceUrl);
			AddRow(layout, "Documents folder:", _documentsRelativePath);
			AddRow(layout, "User name:", _userName);
			AddRow(layout, "Password:", _password);
			AddRow(layout, "Folder names from:", _folderNameRangeStart);
			AddRow(layout, "Folder names to:", _folderNameRangeEnd);
			AddRow(layout, "Destination folder:", _destinationFolder);

			var ok = new Button { Text = "OK" };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			ok.Click += OnOk;
			var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
			buttons.Controls.Add(cancel);
			buttons.Controls.Add(ok);
			layout.Controls.Add(buttons);
			layout.SetColumnSpan(buttons, 2);
			Controls.Add(layout);
			AcceptButton = ok;
			CancelButton = cancel;

			_workSpaceUrl.Text = Options.OptionSPS2001_DefaultWorkSpace;
			_documentsRelativePath.Text = Options.OptionSPS2001_RelativePath;
			_destinationFolder.Text = Options.OptionSPS2001_Destination;
			_userName.Text = Options.OptionSPS2001_Username;
		}

		/// <summary>A fixed dialog that fits its controls, centred on its owner.</summary>
		internal static void SetDialogStyle(Form form, string text)
		{
			form.Text = text;
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.MaximizeBox = form.MinimizeBox = false;
			form.StartPosition = FormStartPosition.CenterParent;
			form.AutoSize = true;
			form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		}

		private static void AddRow(TableLayoutPanel layout, string label, TextBox box)
		{
			box.Width = 320;
			layout.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
			layout.Controls.Add(box);
		}

		private void OnOk(object sender, EventArgs e)
		{
			if (WorkSpaceUrl.Length == 0 || DestinationFolder.Length == 0)
			{
				MessageBox.Show(this, "Enter the workspace URL and the destination folder.", Text);
				return;
			}
			Options.OptionSPS2001_DefaultWorkSpace = WorkSpaceUrl;
			Options.OptionSPS2001_RelativePath = DocumentsRelativePath;
			Options.OptionSPS2001_Destination = DestinationFolder;
			Options.OptionSPS2001_Username = UserName;
			DialogResult = DialogResult.OK;
		}

		public string WorkSpaceUrl { get { return _workSpaceUrl.Text.Trim(); } }
		public string DocumentsRelativePath { get { return _documentsRelativePath.Text.Trim(); } }
		public string UserName { get { return _userName.Text.Trim(); } }
		public string Password { get { return _password.Text; } }
		public string FolderNameRangeStart { get { return _folderNameRangeStart.Text.Trim(); } }
		public string FolderNameRangeEnd { get { return _folderNameRangeEnd.Text.Trim(); } }
		public string DestinationFolder { get { return _destinationFolder.Text.Trim(); } }
	}

	/// <summary>
	/// Tells that the SharePoint Portal Server 2001 client components (PKMCDO) are missing and where to get them.
	/// </summary>
	public class PkmcdoErrorForm : Form
	{
		public PkmcdoErrorForm()
		{
			ExportSPS2001Form.SetDialogStyle(this, "SharePoint 2001 Export");

			var layout = new TableLayoutPanel { ColumnCount = 1, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(8) };
			layout.Controls.Add(new Label { Text = ExportSPS2001.PKMCDO_FAILED + ExportSPS2001.PKMCDO_REFERENCE, MaximumSize = new System.Drawing.Size(420, 0), AutoSize = true });
			var link = new LinkLabel { Text = ExportSPS2001.PKMCDO_LINK, UseMnemonic = false, MaximumSize = new System.Drawing.Size(420, 0), AutoSize = true };
			link.LinkClicked += (sender, e) => System.Diagnostics.Process.Start(ExportSPS2001.PKMCDO_LINK);
			layout.Controls.Add(link);
			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
			layout.Controls.Add(ok);
			Controls.Add(layout);
			AcceptButton = CancelButton = ok;
		}
	}
}

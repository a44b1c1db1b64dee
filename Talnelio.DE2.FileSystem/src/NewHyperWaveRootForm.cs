/*
 * A dialog that collects a name and a folder for a new root, plus three check-box settings and
 * three optional "after" date filters. The constructor fills the controls from the shared Options,
 * and every text change rechecks whether OK may be enabled. Browse opens a folder dialog started
 * from the typed path. Closing with OK validates the name and the path, shows a message for the
 * first failure found, and writes the choices back to Options and to RootName and RootLocation.
 * The filter properties read each picker's Enabled state, which only the check-box handlers
 * change.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Talnelio.Common.Branding;
using Talnelio.Common.Windows;
using Talnelio.DE2.FileSystem.MessageBoxes;
using Talnelio.Common;

namespace Talnelio.DE2.FileSystem
{
	public class NewHyperWaveRootForm : Form
	{
		/// <summary>
		/// There is no backing field: the value lives in Options.OptionPropertiesType as the enum's
		/// name, so setting it stores the option at once.
		/// </summary>
		public HmiPropertiesType PropertiesType
		{
			get
			{
				// Any stored value other than "FileSystem", including none, gives HmiProperties.
				if (Talnelio.Common.Options.OptionPropertiesType == HmiPropertiesType.FileSystem.ToString())
				{
					return HmiPropertiesType.FileSystem;
				}

				return HmiPropertiesType.HmiProperties;
			}
			set
			{
				Talnelio.Common.Options.OptionPropertiesType = value.ToString();
			}
		}

		/// <summary>
		/// DateTime.MinValue means no filter: the picker is enabled only while its check box is
		/// ticked.
		/// </summary>
		public DateTime ModificationFilter
		{
			get
			{
				if (dateTimePicker1.Enabled)
					return dateTimePicker1.Value;
				else
					return DateTime.MinValue;
			}
		}

		/// <summary>
		/// Follows the same rule as ModificationFilter, driven by checkBox2 and dateTimePicker2.
		/// </summary>
		public DateTime CreationFilter
		{
			get
			{
                if (dateTimePicker2.Enabled)
                    return dateTimePicker2.Value;
                else
                    return DateTime.MinValue;
			}
		}

		/// <summary>
		/// Follows the same rule as ModificationFilter, driven by checkBox3 and dateTimePicker3.
		/// </summary>
		public DateTime AccessFilter
		{
			get
			{
                if (dateTimePicker3.Enabled)
                    return dateTimePicker3.Value;
                else
                    return DateTime.MinValue;
			}
		}

		private Label label1;
		private Label label2;
		private CheckBox checkBoxAnalyze;
		private TextBox textBoxName;
		private AutoCompleteTextBox autoCompleteTextBoxFolder;
		private Button buttonBrowse;
		private Button buttonOK;
		private Button buttonCancel;
		private GroupBox groupBox1;
		private CheckBox checkBox1;
		private DateTimePicker dateTimePicker1;
		private CheckBox checkBox2;
		private DateTimePicker dateTimePicker2;
        private FolderBrowserDialog folderBrowserDialog;
        private CheckBox checkBox3;
        private DateTimePicker dateTimePicker3;
		/// <summary>
		/// Used only in Closing, to reject a location that contains the project file's folder.
		/// </summary>
		private readonly FileSystemInfoStore _infoStore;
        private CheckBox checkBoxHideInternalProperties;
		private CheckBox checkBoxOverwriteFSProperties;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// These are still null when the constructor reads them, since no caller can assign them
		/// before it returns. Closing fills them from the trimmed text boxes.
		/// </summary>
		public string RootName;
		public string RootLocation;

		/// <summary>
		/// InitializeComponent must run first, because the lines after it set properties on
		/// controls it creates. infoStore must have a project set before OK is pressed, because
		/// Closing dereferences it.
		/// </summary>
		public NewHyperWaveRootForm(FileSystemInfoStore infoStore)
		{
			this._infoStore = infoStore;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			this.textBoxName.Text = RootName;
			this.autoCompleteTextBoxFolder.Text = RootLocation;

			this.checkBoxAnalyze.Checked = Talnelio.Common.Options.OptionAnalyze;
            this.checkBoxHideInternalProperties.Checked = Talnelio.Common.Options.OptionHideInternalProperties;

			// The check box is the reverse of the stored type: ticked means HmiProperties.
			if (this.PropertiesType == HmiPropertiesType.FileSystem)
				this.checkBoxOverwriteFSProperties.Checked = false;
			else
				this.checkBoxOverwriteFSProperties.Checked = true;
			
			// Replaces the RootLocation set just above with the last folder the user requested.
			this.autoCompleteTextBoxFolder.Text = Talnelio.Common.Options.OptionFSLastRequestedFolder;
			// Setting Text already fires TextChanged and CheckOkEnabled. This call covers the case
			// where the text did not change and no event fired, such as an empty last folder.
			CheckOkEnabled();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		    ComponentResourceManager resources = new ComponentResourceManager(typeof(NewHyperWaveRootForm));
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.checkBoxAnalyze = new System.Windows.Forms.CheckBox();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.autoCompleteTextBoxFolder = new Talnelio.Common.Windows.AutoCompleteTextBox();
			this.buttonBrowse = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.checkBox3 = new System.Windows.Forms.CheckBox();
			this.dateTimePicker3 = new System.Windows.Forms.DateTimePicker();
			this.checkBox2 = new System.Windows.Forms.CheckBox();
			this.dateTimePicker2 = new System.Windows.Forms.DateTimePicker();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.dateTimePicker1 = new System.Windows.Forms.DateTimePicker();
			this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.checkBoxHideInternalProperties = new System.Windows.Forms.CheckBox();
			this.checkBoxOverwriteFSProperties = new System.Windows.Forms.CheckBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(38, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "&Name:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label2.Location = new System.Drawing.Point(12, 44);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(51, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "&Location:";
			// 
			// checkBoxAnalyze
			// 
			this.checkBoxAnalyze.AutoSize = true;
			this.checkBoxAnalyze.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxAnalyze.Location = new System.Drawing.Point(358, 67);
			this.checkBoxAnalyze.Name = "checkBoxAnalyze";
			this.checkBoxAnalyze.Size = new System.Drawing.Size(158, 18);
			this.checkBoxAnalyze.TabIndex = 7;
			this.checkBoxAnalyze.Text = "&Analyze document content";
			// 
			// textBoxName
			// 
			this.textBoxName.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.textBoxName.Location = new System.Drawing.Point(69, 12);
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.Size = new System.Drawing.Size(448, 20);
            this.textBoxName.MaxLength = 255;
			this.textBoxName.TabIndex = 1;
			this.textBoxName.TextChanged += new System.EventHandler(this.textBox_TextChanged);
			// 
			// autoCompleteTextBoxFolder
			// 
			this.autoCompleteTextBoxFolder.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.autoCompleteTextBoxFolder.AutoCompleteFlags = Talnelio.Common.Interop.WinApi.SHAutoCompleteFlags.FILESYS_ONLY;
			this.autoCompleteTextBoxFolder.Location = new System.Drawing.Point(69, 41);
			this.autoCompleteTextBoxFolder.Name = "autoCompleteTextBoxFolder";
			this.autoCompleteTextBoxFolder.Size = new System.Drawing.Size(354, 20);
			this.autoCompleteTextBoxFolder.TabIndex = 3;
			this.autoCompleteTextBoxFolder.TextChanged += new System.EventHandler(this.textBox_TextChanged);
			// 
			// buttonBrowse
			// 
			this.buttonBrowse.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.buttonBrowse.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonBrowse.Location = new System.Drawing.Point(429, 38);
			this.buttonBrowse.Name = "buttonBrowse";
			this.buttonBrowse.Size = new System.Drawing.Size(88, 24);
			this.buttonBrowse.TabIndex = 4;
			this.buttonBrowse.Text = "&Browse...";
			this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(335, 211);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(88, 24);
			this.buttonOK.TabIndex = 9;
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(429, 211);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(88, 24);
			this.buttonCancel.TabIndex = 10;
			this.buttonCancel.Text = "Cancel";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.checkBox3);
			this.groupBox1.Controls.Add(this.dateTimePicker3);
			this.groupBox1.Controls.Add(this.checkBox2);
			this.groupBox1.Controls.Add(this.dateTimePicker2);
			this.groupBox1.Controls.Add(this.checkBox1);
			this.groupBox1.Controls.Add(this.dateTimePicker1);
			this.groupBox1.Location = new System.Drawing.Point(12, 91);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(505, 109);
			this.groupBox1.TabIndex = 8;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Filter";
			// 
			// checkBox3
			// 
			this.checkBox3.Location = new System.Drawing.Point(8, 80);
			this.checkBox3.Name = "checkBox3";
			this.checkBox3.Size = new System.Drawing.Size(104, 24);
			this.checkBox3.TabIndex = 4;
			this.checkBox3.Text = "Accessed After";
			this.checkBox3.CheckedChanged += new System.EventHandler(this.checkBox3_CheckedChanged);
			// 
			// dateTimePicker3
			// 
			this.dateTimePicker3.Enabled = false;
			this.dateTimePicker3.Location = new System.Drawing.Point(136, 80);
			this.dateTimePicker3.Name = "dateTimePicker3";
			this.dateTimePicker3.Size = new System.Drawing.Size(200, 20);
			this.dateTimePicker3.TabIndex = 5;
			// 
			// checkBox2
			// 
			this.checkBox2.Location = new System.Drawing.Point(8, 16);
			this.checkBox2.Name = "checkBox2";
			this.checkBox2.Size = new System.Drawing.Size(96, 22);
			this.checkBox2.TabIndex = 0;
			this.checkBox2.Text = "Created After";
			this.checkBox2.CheckedChanged += new System.EventHandler(this.checkBox2_CheckedChanged);
			// 
			// dateTimePicker2
			// 
			this.dateTimePicker2.Enabled = false;
			this.dateTimePicker2.Location = new System.Drawing.Point(136, 16);
			this.dateTimePicker2.Name = "dateTimePicker2";
			this.dateTimePicker2.Size = new System.Drawing.Size(200, 20);
			this.dateTimePicker2.TabIndex = 1;
			// 
			// checkBox1
			// 
			this.checkBox1.Location = new System.Drawing.Point(8, 48);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(96, 24);
			this.checkBox1.TabIndex = 2;
			this.checkBox1.Text = "Modified After";
			this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
			// 
			// dateTimePicker1
			// 
			this.dateTimePicker1.Enabled = false;
			this.dateTimePicker1.Location = new System.Drawing.Point(136, 48);
			this.dateTimePicker1.Name = "dateTimePicker1";
			this.dateTimePicker1.Size = new System.Drawing.Size(200, 20);
			this.dateTimePicker1.TabIndex = 3;
			// 
			// checkBoxHideInternalProperties
			// 
			this.checkBoxHideInternalProperties.AutoSize = true;
			this.checkBoxHideInternalProperties.Location = new System.Drawing.Point(12, 68);
			this.checkBoxHideInternalProperties.Name = "checkBoxHideInternalProperties";
			this.checkBoxHideInternalProperties.Size = new System.Drawing.Size(134, 17);
			this.checkBoxHideInternalProperties.TabIndex = 5;
			this.checkBoxHideInternalProperties.Text = "Hide internal properties";
			this.checkBoxHideInternalProperties.UseVisualStyleBackColor = true;
			// 
			// checkBoxOverwriteFSProperties
			// 
			this.checkBoxOverwriteFSProperties.AutoSize = true;
			this.checkBoxOverwriteFSProperties.Location = new System.Drawing.Point(164, 68);
			this.checkBoxOverwriteFSProperties.Name = "checkBoxOverwriteFSProperties";
			this.checkBoxOverwriteFSProperties.Size = new System.Drawing.Size(171, 17);
			this.checkBoxOverwriteFSProperties.TabIndex = 6;
			this.checkBoxOverwriteFSProperties.Text = "Overwrite file system properties";
			this.checkBoxOverwriteFSProperties.UseVisualStyleBackColor = true;
			// 
			// NewHyperWaveRootForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(529, 247);
			this.Controls.Add(this.checkBoxAnalyze);
			this.Controls.Add(this.checkBoxOverwriteFSProperties);
			this.Controls.Add(this.checkBoxHideInternalProperties);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonBrowse);
			this.Controls.Add(this.autoCompleteTextBoxFolder);
			this.Controls.Add(this.textBoxName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = Branding.WindowsIcon;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NewHyperWaveRootForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add HyperWave Root";
			this.Load += new System.EventHandler(this.NewHyperWaveRootForm_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.NewHyperWaveRootForm_Closing);
			this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private void buttonBrowse_Click(object sender, EventArgs e)
		{
            this.folderBrowserDialog.Description = "Select folder to add as content source:";
            // The type is kept for the reflection call in the share-path branch below.
            Type t = this.folderBrowserDialog.GetType();
            if (this.autoCompleteTextBoxFolder.Text != "" && !DirUtil.IsValid(this.autoCompleteTextBoxFolder.Text))
			{
				// Text that fails DirUtil.IsValid stops browsing before any DirectoryInfo is built
				// from it.
				MessageBoxManager.Instance.Show(this, "InvalidCharacters", new object[0]);
				return;
			}
            if (this.autoCompleteTextBoxFolder.Text.StartsWith(@"\\"))
			{
                // A bare "\\" or an unchecked share path is passed on to the dialog; only a valid
                // share path that does not exist stops browsing.
                if (this.autoCompleteTextBoxFolder.Text.CompareTo(@"\\") != 0 && DirUtil.IsValid(this.autoCompleteTextBoxFolder.Text.Substring(2, this.autoCompleteTextBoxFolder.Text.Length - 2)) && !new DirectoryInfo(this.autoCompleteTextBoxFolder.Text).Exists)
				{
					MessageBoxManager.Instance.Show(this, "UnableToBrowse", new object[0]);
					return;
				}
                // Sets the dialog's non-public rootFolder field by reflection to a raw value for
                // paths starting with \\, which the RootFolder property cannot take.
                t.GetField("rootFolder", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this.folderBrowserDialog, 0x12);
			}
            else if (this.autoCompleteTextBoxFolder.Text.Trim() != "" && !new DirectoryInfo(this.autoCompleteTextBoxFolder.Text).Exists)
            {
                MessageBoxManager.Instance.Show(this, "UnableToBrowse", new object[0]);
                return;
            }
            else
            {
                // Local or empty paths browse from the desktop.
                this.folderBrowserDialog.RootFolder = Environment.SpecialFolder.Desktop;
            }
			// The dialog opens with the typed folder preselected; for empty text no folder is
			// preselected.
			this.folderBrowserDialog.SelectedPath = this.autoCompleteTextBoxFolder.Text;
			this.folderBrowserDialog.ShowNewFolderButton = false;
			if (this.folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
            {
                try
                {
                    this.autoCompleteTextBoxFolder.Text = this.folderBrowserDialog.SelectedPath;
                }
                catch (Exception exception)
                {
                    object[] args = new object[] {exception.Message};
                    Talnelio.Common.MessageBoxes.MessageBoxManager.Instance.Show(this, "ErrorBrowsingFolder", args);
                }
            }
		}

		private void NewHyperWaveRootForm_Closing(object sender, CancelEventArgs e)
		{
			// Cancel closes without checks and leaves the options unchanged.
			if (DialogResult == DialogResult.Cancel)
				return;

			// An empty key means every check passed; args carries the message arguments, which
			// only PathNotFound uses.
			String key = "";
			object[] args = null;
            // A path must start with a drive letter and colon, or with \\.
            if (!Talnelio.Common.Utils.StartsWith(autoCompleteTextBoxFolder.Text.Trim(), @"\w\:.*") && !autoCompleteTextBoxFolder.Text.Trim().StartsWith(@"\\"))
			{
				MessageBoxManager.Instance.Show(
					this
					, "RequireAbsolutePath"
					, new object[0]
					);
				// Cancelling here does not stop the steps below, which may show a second message
				// and still save the options.
				e.Cancel = true;
			}

			// The trimmed text is written back, so the checks, the messages and the saved options
			// all see the same value.
			textBoxName.Text = textBoxName.Text.Trim();
			autoCompleteTextBoxFolder.Text = autoCompleteTextBoxFolder.Text.Trim();
			// A trailing backslash is removed except after a drive colon, so "C:\data\" becomes
			// "C:\data" but "C:\" stays.
			if (autoCompleteTextBoxFolder.Text.EndsWith("\\") && autoCompleteTextBoxFolder.Text.Length > 1 && autoCompleteTextBoxFolder.Text[autoCompleteTextBoxFolder.Text.Length - 2] != ':')
				autoCompleteTextBoxFolder.Text = autoCompleteTextBoxFolder.Text.Remove(autoCompleteTextBoxFolder.Text.Length - 1, 1);

			// Only the first failing check sets key, so at most one message appears. For the last
			// check, a project file at C:\data\proj\p.prj gives the folder C:\data\proj. A
			// location of C:\data matches because C:\data\ is a prefix, while C:\data\proj itself
			// passes because C:\data\proj\ is not.
			if (textBoxName.Text.Length == 0)
				key = "NoFolderName";
            else if (textBoxName.Text.LastIndexOfAny(Validation.InvalidFileChars) != -1)
				key = "InvalidCharFolderName";
			else if (!Validation.IsValidFileName(textBoxName.Text))
				key = "InvalidFolderName";
			else if (autoCompleteTextBoxFolder.Text.Length == 0)
				key = "NoFolderPath";
			else if (!(new DirectoryInfo(autoCompleteTextBoxFolder.Text).Exists))
			{
				key = "PathNotFound";
				args = new object[] { this.autoCompleteTextBoxFolder.Text };
			}
			else if (Path.GetDirectoryName(_infoStore.InfoProject.ProjectFilePath).StartsWith(autoCompleteTextBoxFolder.Text + "\\"))
				key = "PathProjectParent";


			// The form stays open with the controls as they are, so the user can correct them.
			if (key.Length > 0)
			{
				MessageBoxManager.Instance.Show(this, key, args);
				e.Cancel = true;
			}
            
            // Options are saved even when the close was cancelled above.
            this.RootName = textBoxName.Text;
			this.RootLocation = autoCompleteTextBoxFolder.Text;
			Talnelio.Common.Options.OptionAnalyze = checkBoxAnalyze.Checked;
			// The constructor reads this value back the next time the dialog opens.
			Talnelio.Common.Options.OptionFSLastRequestedFolder = this.RootLocation;
            Talnelio.Common.Options.OptionHideInternalProperties = checkBoxHideInternalProperties.Checked;

			// This mirrors the constructor: an unticked box stores FileSystem, and a ticked one
			// stores HmiProperties.
			if (!checkBoxOverwriteFSProperties.Checked)
				PropertiesType = HmiPropertiesType.FileSystem;
			else
				PropertiesType = HmiPropertiesType.HmiProperties;
		}

		/// <summary>
		/// This only checks that both fields have text and that the folder exists. Name characters
		/// and the project-folder rule are left to Closing, so OK can be enabled and still be
		/// refused there.
		/// </summary>
		private void CheckOkEnabled()
		{
			bool ok = false;
			if (this.textBoxName.Text.Trim().Length > 0 && this.autoCompleteTextBoxFolder.Text.Trim().Length > 0)
			{
				try
				{
					// Bad path characters make DirectoryInfo throw; the catch leaves OK disabled.
					ok = (new DirectoryInfo(this.autoCompleteTextBoxFolder.Text.Trim()).Exists);
				}
				catch
				{
				}
			}
			this.buttonOK.Enabled = ok;
		}

		/// <summary>
		/// Both the name box and the folder box are wired to this handler.
		/// </summary>
		private void textBox_TextChanged(object sender, EventArgs e)
		{
			CheckOkEnabled();
		}

		/// <summary>
		/// Enabling the picker is what makes ModificationFilter return its date instead of
		/// DateTime.MinValue.
		/// </summary>
		private void checkBox1_CheckedChanged(object sender, EventArgs e)
		{
			this.dateTimePicker1.Enabled = this.checkBox1.Checked;
		}

		private void checkBox2_CheckedChanged(object sender, EventArgs e)
		{
			this.dateTimePicker2.Enabled = this.checkBox2.Checked;
		}

		private void NewHyperWaveRootForm_Load(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// This drives AccessFilter the same way checkBox1 drives ModificationFilter.
		/// </summary>
		private void checkBox3_CheckedChanged(object sender, EventArgs e)
        {
            this.dateTimePicker3.Enabled = this.checkBox3.Checked;
        }
    }
}

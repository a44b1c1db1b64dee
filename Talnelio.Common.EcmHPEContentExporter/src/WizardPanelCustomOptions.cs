/*
 * Shows a wizard panel for connection settings, export flags, extra root record numbers, a server
 * time zone and daily auto-pause times. The constructor fills the time-zone list, then either
 * shows the options passed in or loads the XML file saved under the user's local application data
 * folder. IsValid checks the username and password, then writes the current values back to that
 * file with the password encrypted, or removed when it is not to be remembered. GetExportParams
 * and SetExportParams copy values between the controls and a CustomOptions object. The auto-pause
 * values are not kept in the XML file; they go to and from the shared Options settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporterWizard;
using Talnelio.Common.MessageBoxes;
using Talnelio.Common.Branding;

namespace Talnelio.Common.EcmHPEContentExporter
{
    public class WizardPanelCustomOptions : CustomOptionsWizardPanel
    {
        private IContainer components;
        private TabPage tabPageConnection;
        private CheckBox checkBoxRememberPass;
        private Label labelPassword;
        private Label labelUsername;
        private TextBox textBoxPassword;
        private TextBox textBoxUsername;
        private TabControl tabControl;
        private Label labelNamespaceurl;
        private TextBox textBoxServerName;
        private TabPage tabPageGeneral;
        private GroupBox groupBoxForExportOptions;
        private CheckBox checkBoxExportVersions;
        private ComboBox comboBoxTimeZones;
        private Label lblServerTimeZone;
        private Label lblDatasetID;
        private TextBox textBoxDatasetId;
        private Label lblPort;
        private TextBox textBoxPort;
        private CheckBox checkBoxExportSecurity;
        private CheckBox checkBoxExportCustomProperties;
        private CheckBox checkBoxExportCustomRecords;
        private CheckBox checkBoxExportLocation;
        private CheckBox checkBoxExportOrpanRootDocument;
        private TabPage tabPageRoots;
        private TextBox textBoxAdditionalRoots;
        private Label labelAdditionalRoots;
        private GroupBox groupBox1;
        private TabPage tabPage1;
        private GroupBox groupBox5;

        public WizardPanelCustomOptions(HPEContentExporter exporter, CustomOptions options)
        {
            this.InitializeComponent();

            // The zones are sorted by base UTC offset, so the most negative offsets come first.
            // Each item is a TimeZoneInfo, and its display name is the text that FindString
            // searches.
            this.comboBoxTimeZones.Items.AddRange(TimeZoneInfo.GetSystemTimeZones().OrderBy(tz => tz.BaseUtcOffset).ToArray());
            // Selecting the first zone means SelectedItem is set before any saved zone is applied,
            // because GetExportParams casts SelectedItem to read its Id.
            this.comboBoxTimeZones.SelectedItem = this.comboBoxTimeZones.Items[0];

            // Options passed in take precedence over the saved file; the file is read only when
            // none are given.
            if (options != null)
                SetExportParams(options);
            else
                LoadCustomOptions();
        }

        /// <summary>
        /// Reads the auto-pause values from Options first, then the saved XML file if one exists.
        /// Any exception is logged and not rethrown, so the controls filled before the failure keep
        /// their new values and the rest keep their defaults.
        /// </summary>
        void LoadCustomOptions()
        {
            try
            {
                
                pauseTimePicker.Text = Options.OptionExporterOptionPause;
                ResumeTimePicker.Text = Options.OptionExporterOptionResume;
                chkUseAutoPause.Checked = Options.OptionExportOptionUseAutoPauseAndResume;
                XmlSerializer serializer = new XmlSerializer(typeof(CustomOptions));
                // This path must match the one IsValid writes to:
                // <LocalApplicationData>\<CompanyName>\HPECOptions.xml.
                var filePath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Talnelio.Common.Branding.Branding.CompanyName), "HPECOptions.xml");
                if (File.Exists(filePath))
                {
                    CustomOptions options;
                    using (FileStream stream = new FileStream(filePath, FileMode.Open))
                    {
                        options = serializer.Deserialize(stream) as CustomOptions;
                        // IsValid stores the password encrypted, so it is decrypted here before it
                        // is shown.
                        options = options.GetPasswordDecryptedCustomOptions() as CustomOptions;
                        stream.Close();
                    }
                    this.textBoxServerName.Text = options.ServerName;
                    this.textBoxPort.Text = options.Port;
                    this.textBoxDatasetId.Text = options.DatasetID;
                    this.textBoxUsername.Text = options.Username;
                    this.checkBoxRememberPass.Checked = options.RememberPassword;
                    // The password box is filled only when the saved options say to remember it;
                    // otherwise it stays empty and the user must type it again.
                    if (options.RememberPassword)
                    {
                        this.textBoxPassword.Text = options.Password;
                    }

                    this.checkBoxExportVersions.Checked = options.ExportVersions;
                    this.checkBoxExportSecurity.Checked = options.ExportSecurity;
                    this.checkBoxExportLocation.Checked = options.ExportLocation;
                    this.checkBoxExportCustomRecords.Checked = options.ExportCustomRecords;
                    this.checkBoxExportCustomProperties.Checked = options.ExportCustomProperties;
                    this.checkBoxExportOrpanRootDocument.Checked = options.ExportOrpanRootDocument;

                    this.textBoxAdditionalRoots.Lines = options.AdditionalRootFolders.ToArray();

                    // An older or hand-edited file may have no zone, so the machine's local
                    // zone Id is used instead.
                    if (string.IsNullOrEmpty(options.TimeZoneInfoId))
                    {
                        options.TimeZoneInfoId = TimeZoneInfo.Local.Id;
                    }
                    SetTimeZoneInfo(options.TimeZoneInfoId);
                }
                else
                {
                    // With no saved file, the machine's local zone is preselected.
                    SetTimeZoneInfo(TimeZoneInfo.Local.Id);
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(this, "Failed loading HPEC CustomOptions", e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public override void Start()
        {
        }

        private void ShowWarning(string message)
        {
            MessageBoxManager.Instance.Show(this,
                message,
                "HPEC Exporter",
                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// Whitespace-only input counts as empty because the text is trimmed. Once both fields are
        /// filled this returns true even if saving fails, because save errors are only logged.
        /// </summary>
        public override bool IsValid()
        {
            if ( this.textBoxUsername.Text.Trim().Length == 0 )
            {
                ShowWarning("You must enter a username");
                this.textBoxUsername.Focus();
                return false;
            }
            if (this.textBoxPassword.Text.Trim().Length == 0)
            {
                ShowWarning("You must enter a password");
                this.textBoxPassword.Focus();
                return false;
            }
            try
            {
                // GetExportParams also writes the auto-pause values into Options as a side effect.
                CustomOptions options = GetExportParams() as CustomOptions;
                options = options.GetPasswordEncryptedCustomOptions() as CustomOptions;
                // This clears the password only on this copy, after encryption, so the file holds
                // no password when Remember Password is off.
                if (!this.checkBoxRememberPass.Checked)
                    options.Password = null;
                XmlSerializer serializer = new XmlSerializer(typeof(CustomOptions));
                var filePath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Talnelio.Common.Branding.Branding.CompanyName), "HPECOptions.xml");
                // Creates the company folder on the first save.
                if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                // FileMode.Create replaces any earlier file completely.
                using (FileStream stream = new FileStream(filePath, FileMode.Create))
                {
                    serializer.Serialize(stream, options);
                    stream.Flush();
                    stream.Close();
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(this, "Failed saving HPEC CustomOptions", e);
            }
            return true;
        }

        /// <summary>
        /// Builds a new CustomOptions from the controls, with the password in plain text; IsValid
        /// encrypts its own copy before saving.
        /// </summary>
        public override object GetExportParams()
        {
            CustomOptions options = new CustomOptions();
            options.Username = this.textBoxUsername.Text;
            options.Port = this.textBoxPort.Text;
            options.Password = this.textBoxPassword.Text;
            options.ServerName = this.textBoxServerName.Text;
            options.DatasetID = this.textBoxDatasetId.Text;
            options.RememberPassword = this.checkBoxRememberPass.Checked;
            options.TimeZoneInfoId = (this.comboBoxTimeZones.SelectedItem as TimeZoneInfo).Id;
            options.ExportVersions= this.checkBoxExportVersions.Checked;
            options.ExportSecurity = this.checkBoxExportSecurity.Checked;
            options.ExportLocation = this.checkBoxExportLocation.Checked;
            options.ExportCustomRecords = this.checkBoxExportCustomRecords.Checked ;
            options.ExportCustomProperties = this.checkBoxExportCustomProperties.Checked;
            options.ExportOrpanRootDocument = this.checkBoxExportOrpanRootDocument.Checked;
            // Each line of the box becomes one list entry, so two typed record numbers give a
            // two-item list.
            options.AdditionalRootFolders = new List<string>(this.textBoxAdditionalRoots.Lines);

            
            Options.OptionExporterOptionPause = pauseTimePicker.Text;
            Options.OptionExporterOptionResume = ResumeTimePicker.Text;
            Options.OptionExportOptionUseAutoPauseAndResume = chkUseAutoPause.Checked;
            return options;
        }

        /// <summary>
        /// Objects that are not CustomOptions are ignored. The password box is not set here, so it
        /// keeps its current text.
        /// </summary>
        public sealed override void SetExportParams(object options)
        {
            CustomOptions CustomOptions = options as CustomOptions;
            if (CustomOptions == null)
                return;
            this.textBoxUsername.Text = CustomOptions.Username;
            this.textBoxServerName.Text = CustomOptions.ServerName;
            this.textBoxPort.Text = CustomOptions.Port;
            this.textBoxDatasetId.Text = CustomOptions.DatasetID;
            this.checkBoxRememberPass.Checked = CustomOptions.RememberPassword;
            this.checkBoxExportVersions.Checked = CustomOptions.ExportVersions;
            this.checkBoxExportSecurity.Checked = CustomOptions.ExportSecurity;
            this.checkBoxExportLocation.Checked = CustomOptions.ExportLocation;
            this.checkBoxExportCustomRecords.Checked = CustomOptions.ExportCustomRecords;
            this.checkBoxExportCustomProperties.Checked = CustomOptions.ExportCustomProperties;
            this.checkBoxExportOrpanRootDocument.Checked = CustomOptions.ExportOrpanRootDocument;
            this.textBoxAdditionalRoots.Lines = CustomOptions.AdditionalRootFolders.ToArray();
            SetTimeZoneInfo(CustomOptions.TimeZoneInfoId);
            pauseTimePicker.Text = Options.OptionExporterOptionPause;
            ResumeTimePicker.Text = Options.OptionExporterOptionResume;
            chkUseAutoPause.Checked = Options.OptionExportOptionUseAutoPauseAndResume;
            // Setting Checked only raises CheckedChanged when the value actually changes, so this
            // call makes the pickers' enabled state match the checkbox in every case.
            CheckAndUnchecked();
        }

        /// <summary>
        /// Selects the combo item whose text starts with the zone's display name. FindString
        /// returns -1 when no item matches. FindSystemTimeZoneById throws for an unknown Id; inside
        /// LoadCustomOptions that exception is caught and logged.
        /// </summary>
        private void SetTimeZoneInfo(string timeZoneInfoId)
        {
            // UTC causes a crash in FindSystemTimeZoneById
            if ( timeZoneInfoId == "UTC")
            {
                this.comboBoxTimeZones.SelectedIndex = comboBoxTimeZones.FindString("(UTC) Coordinated Universal Time");
            }
            else
            {
                TimeZoneInfo info = TimeZoneInfo.FindSystemTimeZoneById(timeZoneInfoId);
                this.comboBoxTimeZones.SelectedIndex = comboBoxTimeZones.FindString(info.DisplayName);
            }

        }

        /// <summary>
        /// Designer layout with four tabs: Connection, General, Roots and Actions. The password box
        /// masks its input with '*'. It also wires the port TextChanged handler and the auto-pause
        /// CheckedChanged handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.tabPageConnection = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.labelNamespaceurl = new System.Windows.Forms.Label();
            this.textBoxPort = new System.Windows.Forms.TextBox();
            this.textBoxUsername = new System.Windows.Forms.TextBox();
            this.lblPort = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.textBoxDatasetId = new System.Windows.Forms.TextBox();
            this.labelUsername = new System.Windows.Forms.Label();
            this.lblDatasetID = new System.Windows.Forms.Label();
            this.labelPassword = new System.Windows.Forms.Label();
            this.comboBoxTimeZones = new System.Windows.Forms.ComboBox();
            this.checkBoxRememberPass = new System.Windows.Forms.CheckBox();
            this.lblServerTimeZone = new System.Windows.Forms.Label();
            this.textBoxServerName = new System.Windows.Forms.TextBox();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageGeneral = new System.Windows.Forms.TabPage();
            this.groupBoxForExportOptions = new System.Windows.Forms.GroupBox();
            this.checkBoxExportOrpanRootDocument = new System.Windows.Forms.CheckBox();
            this.checkBoxExportCustomProperties = new System.Windows.Forms.CheckBox();
            this.checkBoxExportCustomRecords = new System.Windows.Forms.CheckBox();
            this.checkBoxExportLocation = new System.Windows.Forms.CheckBox();
            this.checkBoxExportSecurity = new System.Windows.Forms.CheckBox();
            this.checkBoxExportVersions = new System.Windows.Forms.CheckBox();
            this.tabPageRoots = new System.Windows.Forms.TabPage();
            this.textBoxAdditionalRoots = new System.Windows.Forms.TextBox();
            this.labelAdditionalRoots = new System.Windows.Forms.Label();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.ResumeTimePicker = new System.Windows.Forms.DateTimePicker();
            this.label12 = new System.Windows.Forms.Label();
            this.pauseTimePicker = new System.Windows.Forms.DateTimePicker();
            this.label13 = new System.Windows.Forms.Label();
            this.chkUseAutoPause = new System.Windows.Forms.CheckBox();
            this.tabPageConnection.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tabControl.SuspendLayout();
            this.tabPageGeneral.SuspendLayout();
            this.groupBoxForExportOptions.SuspendLayout();
            this.tabPageRoots.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabPageConnection
            // 
            this.tabPageConnection.Controls.Add(this.groupBox1);
            this.tabPageConnection.Location = new System.Drawing.Point(4, 22);
            this.tabPageConnection.Name = "tabPageConnection";
            this.tabPageConnection.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageConnection.Size = new System.Drawing.Size(472, 202);
            this.tabPageConnection.TabIndex = 0;
            this.tabPageConnection.Text = "Connection";
            this.tabPageConnection.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.labelNamespaceurl);
            this.groupBox1.Controls.Add(this.textBoxPort);
            this.groupBox1.Controls.Add(this.textBoxUsername);
            this.groupBox1.Controls.Add(this.lblPort);
            this.groupBox1.Controls.Add(this.textBoxPassword);
            this.groupBox1.Controls.Add(this.textBoxDatasetId);
            this.groupBox1.Controls.Add(this.labelUsername);
            this.groupBox1.Controls.Add(this.lblDatasetID);
            this.groupBox1.Controls.Add(this.labelPassword);
            this.groupBox1.Controls.Add(this.comboBoxTimeZones);
            this.groupBox1.Controls.Add(this.checkBoxRememberPass);
            this.groupBox1.Controls.Add(this.lblServerTimeZone);
            this.groupBox1.Controls.Add(this.textBoxServerName);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(466, 193);
            this.groupBox1.TabIndex = 13;
            this.groupBox1.TabStop = false;
            // 
            // labelNamespaceurl
            // 
            this.labelNamespaceurl.AutoSize = true;
            this.labelNamespaceurl.Location = new System.Drawing.Point(6, 16);
            this.labelNamespaceurl.Name = "labelNamespaceurl";
            this.labelNamespaceurl.Size = new System.Drawing.Size(72, 13);
            this.labelNamespaceurl.TabIndex = 1;
            this.labelNamespaceurl.Text = "Server Name:";
            // 
            // textBoxPort
            // 
            this.textBoxPort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxPort.Location = new System.Drawing.Point(391, 13);
            this.textBoxPort.Name = "textBoxPort";
            this.textBoxPort.Size = new System.Drawing.Size(69, 20);
            this.textBoxPort.TabIndex = 3;
            this.textBoxPort.TextChanged += new System.EventHandler(this.textBoxPort_TextChanged);
            // 
            // textBoxUsername
            // 
            this.textBoxUsername.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxUsername.Location = new System.Drawing.Point(95, 70);
            this.textBoxUsername.Name = "textBoxUsername";
            this.textBoxUsername.Size = new System.Drawing.Size(365, 20);
            this.textBoxUsername.TabIndex = 7;
            // 
            // lblPort
            // 
            this.lblPort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(356, 16);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(29, 13);
            this.lblPort.TabIndex = 2;
            this.lblPort.Text = "Port:";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxPassword.Location = new System.Drawing.Point(95, 96);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(365, 20);
            this.textBoxPassword.TabIndex = 9;
            // 
            // textBoxDatasetId
            // 
            this.textBoxDatasetId.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxDatasetId.Location = new System.Drawing.Point(95, 41);
            this.textBoxDatasetId.Name = "textBoxDatasetId";
            this.textBoxDatasetId.Size = new System.Drawing.Size(81, 20);
            this.textBoxDatasetId.TabIndex = 5;
            // 
            // labelUsername
            // 
            this.labelUsername.AutoSize = true;
            this.labelUsername.Location = new System.Drawing.Point(6, 73);
            this.labelUsername.Name = "labelUsername";
            this.labelUsername.Size = new System.Drawing.Size(58, 13);
            this.labelUsername.TabIndex = 6;
            this.labelUsername.Text = "Username:";
            // 
            // lblDatasetID
            // 
            this.lblDatasetID.AutoSize = true;
            this.lblDatasetID.Location = new System.Drawing.Point(6, 44);
            this.lblDatasetID.Name = "lblDatasetID";
            this.lblDatasetID.Size = new System.Drawing.Size(90, 13);
            this.lblDatasetID.TabIndex = 4;
            this.lblDatasetID.Text = "Dataset Number: ";
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(6, 99);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(56, 13);
            this.labelPassword.TabIndex = 8;
            this.labelPassword.Text = "Password:";
            // 
            // comboBoxTimeZones
            // 
            this.comboBoxTimeZones.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxTimeZones.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTimeZones.FormattingEnabled = true;
            this.comboBoxTimeZones.Location = new System.Drawing.Point(95, 122);
            this.comboBoxTimeZones.Name = "comboBoxTimeZones";
            this.comboBoxTimeZones.Size = new System.Drawing.Size(365, 21);
            this.comboBoxTimeZones.TabIndex = 10;
            // 
            // checkBoxRememberPass
            // 
            this.checkBoxRememberPass.AutoSize = true;
            this.checkBoxRememberPass.Location = new System.Drawing.Point(95, 158);
            this.checkBoxRememberPass.Name = "checkBoxRememberPass";
            this.checkBoxRememberPass.Size = new System.Drawing.Size(126, 17);
            this.checkBoxRememberPass.TabIndex = 12;
            this.checkBoxRememberPass.Text = "Remember Password";
            this.checkBoxRememberPass.UseVisualStyleBackColor = true;
            // 
            // lblServerTimeZone
            // 
            this.lblServerTimeZone.AutoSize = true;
            this.lblServerTimeZone.Location = new System.Drawing.Point(6, 125);
            this.lblServerTimeZone.Name = "lblServerTimeZone";
            this.lblServerTimeZone.Size = new System.Drawing.Size(61, 13);
            this.lblServerTimeZone.TabIndex = 11;
            this.lblServerTimeZone.Text = "Time Zone:";
            // 
            // textBoxServerName
            // 
            this.textBoxServerName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxServerName.Location = new System.Drawing.Point(95, 13);
            this.textBoxServerName.Name = "textBoxServerName";
            this.textBoxServerName.Size = new System.Drawing.Size(243, 20);
            this.textBoxServerName.TabIndex = 2;
            // 
            // tabControl
            // 
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl.Controls.Add(this.tabPageConnection);
            this.tabControl.Controls.Add(this.tabPageGeneral);
            this.tabControl.Controls.Add(this.tabPageRoots);
            this.tabControl.Controls.Add(this.tabPage1);
            this.tabControl.Location = new System.Drawing.Point(3, 3);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(480, 228);
            this.tabControl.TabIndex = 0;
            // 
            // tabPageGeneral
            // 
            this.tabPageGeneral.Controls.Add(this.groupBoxForExportOptions);
            this.tabPageGeneral.Location = new System.Drawing.Point(4, 22);
            this.tabPageGeneral.Name = "tabPageGeneral";
            this.tabPageGeneral.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageGeneral.Size = new System.Drawing.Size(472, 202);
            this.tabPageGeneral.TabIndex = 1;
            this.tabPageGeneral.Text = "General";
            this.tabPageGeneral.UseVisualStyleBackColor = true;
            // 
            // groupBoxForExportOptions
            // 
            this.groupBoxForExportOptions.Controls.Add(this.checkBoxExportOrpanRootDocument);
            this.groupBoxForExportOptions.Controls.Add(this.checkBoxExportCustomProperties);
            this.groupBoxForExportOptions.Controls.Add(this.checkBoxExportCustomRecords);
            this.groupBoxForExportOptions.Controls.Add(this.checkBoxExportLocation);
            this.groupBoxForExportOptions.Controls.Add(this.checkBoxExportSecurity);
            this.groupBoxForExportOptions.Controls.Add(this.checkBoxExportVersions);
            this.groupBoxForExportOptions.Location = new System.Drawing.Point(4, 3);
            this.groupBoxForExportOptions.Name = "groupBoxForExportOptions";
            this.groupBoxForExportOptions.Size = new System.Drawing.Size(466, 124);
            this.groupBoxForExportOptions.TabIndex = 11;
            this.groupBoxForExportOptions.TabStop = false;
            this.groupBoxForExportOptions.Text = "Export Options";
            // 
            // checkBoxExportOrpanRootDocument
            // 
            this.checkBoxExportOrpanRootDocument.AutoSize = true;
            this.checkBoxExportOrpanRootDocument.Location = new System.Drawing.Point(6, 88);
            this.checkBoxExportOrpanRootDocument.Name = "checkBoxExportOrpanRootDocument";
            this.checkBoxExportOrpanRootDocument.Size = new System.Drawing.Size(179, 17);
            this.checkBoxExportOrpanRootDocument.TabIndex = 15;
            this.checkBoxExportOrpanRootDocument.Text = "Export Orphan/Root Documents";
            this.checkBoxExportOrpanRootDocument.UseVisualStyleBackColor = true;
            // 
            // checkBoxExportCustomProperties
            // 
            this.checkBoxExportCustomProperties.AutoSize = true;
            this.checkBoxExportCustomProperties.Location = new System.Drawing.Point(155, 42);
            this.checkBoxExportCustomProperties.Name = "checkBoxExportCustomProperties";
            this.checkBoxExportCustomProperties.Size = new System.Drawing.Size(144, 17);
            this.checkBoxExportCustomProperties.TabIndex = 17;
            this.checkBoxExportCustomProperties.Text = "Export Custom Properties";
            this.checkBoxExportCustomProperties.UseVisualStyleBackColor = true;
            // 
            // checkBoxExportCustomRecords
            // 
            this.checkBoxExportCustomRecords.AutoSize = true;
            this.checkBoxExportCustomRecords.Location = new System.Drawing.Point(155, 19);
            this.checkBoxExportCustomRecords.Name = "checkBoxExportCustomRecords";
            this.checkBoxExportCustomRecords.Size = new System.Drawing.Size(137, 17);
            this.checkBoxExportCustomRecords.TabIndex = 16;
            this.checkBoxExportCustomRecords.Text = "Export Custom Records";
            this.checkBoxExportCustomRecords.UseVisualStyleBackColor = true;
            // 
            // checkBoxExportLocation
            // 
            this.checkBoxExportLocation.AutoSize = true;
            this.checkBoxExportLocation.Location = new System.Drawing.Point(6, 65);
            this.checkBoxExportLocation.Name = "checkBoxExportLocation";
            this.checkBoxExportLocation.Size = new System.Drawing.Size(105, 17);
            this.checkBoxExportLocation.TabIndex = 14;
            this.checkBoxExportLocation.Text = "Export Locations";
            this.checkBoxExportLocation.UseVisualStyleBackColor = true;
            // 
            // checkBoxExportSecurity
            // 
            this.checkBoxExportSecurity.AutoSize = true;
            this.checkBoxExportSecurity.Location = new System.Drawing.Point(6, 42);
            this.checkBoxExportSecurity.Name = "checkBoxExportSecurity";
            this.checkBoxExportSecurity.Size = new System.Drawing.Size(97, 17);
            this.checkBoxExportSecurity.TabIndex = 13;
            this.checkBoxExportSecurity.Text = "Export Security";
            this.checkBoxExportSecurity.UseVisualStyleBackColor = true;
            // 
            // checkBoxExportVersions
            // 
            this.checkBoxExportVersions.AutoSize = true;
            this.checkBoxExportVersions.Location = new System.Drawing.Point(6, 19);
            this.checkBoxExportVersions.Name = "checkBoxExportVersions";
            this.checkBoxExportVersions.Size = new System.Drawing.Size(99, 17);
            this.checkBoxExportVersions.TabIndex = 12;
            this.checkBoxExportVersions.Text = "Export Versions";
            this.checkBoxExportVersions.UseVisualStyleBackColor = true;
            // 
            // tabPageRoots
            // 
            this.tabPageRoots.Controls.Add(this.textBoxAdditionalRoots);
            this.tabPageRoots.Controls.Add(this.labelAdditionalRoots);
            this.tabPageRoots.Location = new System.Drawing.Point(4, 22);
            this.tabPageRoots.Name = "tabPageRoots";
            this.tabPageRoots.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageRoots.Size = new System.Drawing.Size(472, 202);
            this.tabPageRoots.TabIndex = 2;
            this.tabPageRoots.Text = "Roots";
            this.tabPageRoots.UseVisualStyleBackColor = true;
            // 
            // textBoxAdditionalRoots
            // 
            this.textBoxAdditionalRoots.AcceptsReturn = true;
            this.textBoxAdditionalRoots.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxAdditionalRoots.Location = new System.Drawing.Point(3, 27);
            this.textBoxAdditionalRoots.MaxLength = 0;
            this.textBoxAdditionalRoots.Multiline = true;
            this.textBoxAdditionalRoots.Name = "textBoxAdditionalRoots";
            this.textBoxAdditionalRoots.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxAdditionalRoots.Size = new System.Drawing.Size(466, 172);
            this.textBoxAdditionalRoots.TabIndex = 48;
            // 
            // labelAdditionalRoots
            // 
            this.labelAdditionalRoots.AutoSize = true;
            this.labelAdditionalRoots.Location = new System.Drawing.Point(3, 11);
            this.labelAdditionalRoots.Name = "labelAdditionalRoots";
            this.labelAdditionalRoots.Size = new System.Drawing.Size(318, 13);
            this.labelAdditionalRoots.TabIndex = 47;
            this.labelAdditionalRoots.Text = "Additional items to be used as roots (one Record Number per line):";
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.groupBox5);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(472, 202);
            this.tabPage1.TabIndex = 3;
            this.tabPage1.Text = "Actions";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.label10);
            this.groupBox5.Controls.Add(this.label11);
            this.groupBox5.Controls.Add(this.ResumeTimePicker);
            this.groupBox5.Controls.Add(this.label12);
            this.groupBox5.Controls.Add(this.pauseTimePicker);
            this.groupBox5.Controls.Add(this.label13);
            this.groupBox5.Controls.Add(this.chkUseAutoPause);
            this.groupBox5.Location = new System.Drawing.Point(0, -1);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(473, 114);
            this.groupBox5.TabIndex = 10;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Auto Pause";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(272, 63);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(112, 13);
            this.label10.TabIndex = 6;
            this.label10.Text = "(24 Hour Time Format)";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(272, 37);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(112, 13);
            this.label11.TabIndex = 6;
            this.label11.Text = "(24 Hour Time Format)";
            // 
            // ResumeTimePicker
            // 
            this.ResumeTimePicker.CustomFormat = "HH:mm";
            this.ResumeTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.ResumeTimePicker.Location = new System.Drawing.Point(194, 59);
            this.ResumeTimePicker.Name = "ResumeTimePicker";
            this.ResumeTimePicker.ShowUpDown = true;
            this.ResumeTimePicker.Size = new System.Drawing.Size(69, 20);
            this.ResumeTimePicker.TabIndex = 5;
            this.ResumeTimePicker.Value = new System.DateTime(2023, 2, 21, 17, 0, 0, 0);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(30, 62);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(142, 13);
            this.label12.TabIndex = 4;
            this.label12.Text = "Resume export everyday at :";
            // 
            // pauseTimePicker
            // 
            this.pauseTimePicker.CustomFormat = "HH:mm";
            this.pauseTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.pauseTimePicker.Location = new System.Drawing.Point(194, 34);
            this.pauseTimePicker.Name = "pauseTimePicker";
            this.pauseTimePicker.ShowUpDown = true;
            this.pauseTimePicker.Size = new System.Drawing.Size(69, 20);
            this.pauseTimePicker.TabIndex = 4;
            this.pauseTimePicker.Value = new System.DateTime(2022, 4, 12, 10, 0, 0, 0);
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(30, 39);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(133, 13);
            this.label13.TabIndex = 3;
            this.label13.Text = "Pause export everyday at :";
            // 
            // chkUseAutoPause
            // 
            this.chkUseAutoPause.AutoSize = true;
            this.chkUseAutoPause.Checked = true;
            this.chkUseAutoPause.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkUseAutoPause.Location = new System.Drawing.Point(8, 19);
            this.chkUseAutoPause.Name = "chkUseAutoPause";
            this.chkUseAutoPause.Size = new System.Drawing.Size(103, 17);
            this.chkUseAutoPause.TabIndex = 0;
            this.chkUseAutoPause.Text = "Use Auto Pause";
            this.chkUseAutoPause.UseVisualStyleBackColor = true;
            this.chkUseAutoPause.CheckedChanged += new System.EventHandler(this.chkUseAutoPause_CheckedChanged);
            // 
            // WizardPanelCustomOptions
            // 
            this.ClientSize = new System.Drawing.Size(484, 234);
            this.Controls.Add(this.tabControl);
            this.Name = "WizardPanelCustomOptions";
            this.tabPageConnection.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabControl.ResumeLayout(false);
            this.tabPageGeneral.ResumeLayout(false);
            this.groupBoxForExportOptions.ResumeLayout(false);
            this.groupBoxForExportOptions.PerformLayout();
            this.tabPageRoots.ResumeLayout(false);
            this.tabPageRoots.PerformLayout();
            this.tabPage1.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Any text that does not parse as an Int32 empties the whole box, so typing "80a" leaves
        /// "". Setting an already empty box to "" is no change and raises no further event.
        /// Negative values such as "-5" still pass.
        /// </summary>
        private void textBoxPort_TextChanged(object sender, EventArgs e)
        {
            int port;
            if (!Int32.TryParse(textBoxPort.Text, out port))
            {
                textBoxPort.Text = "";
            }
        }
        #region auto pause and resume
        private ToolTip toolTip1;
        private Label label10;
        private Label label11;
        private DateTimePicker ResumeTimePicker;
        private Label label12;
        private DateTimePicker pauseTimePicker;
        private Label label13;
        private CheckBox chkUseAutoPause;


        private void chkUseAutoPause_CheckedChanged(object sender, EventArgs e)
        {
            CheckAndUnchecked();
        }

        /// <summary>
        /// Both time pickers are enabled only while Use Auto Pause is checked; clearing the box
        /// disables both.
        /// </summary>
        private void CheckAndUnchecked()
        {
            pauseTimePicker.Enabled = true;
            ResumeTimePicker.Enabled = true;

            if (!chkUseAutoPause.Checked)
            {
                pauseTimePicker.Enabled = false;
                ResumeTimePicker.Enabled = false;
            }
        }

        #endregion

    }
}

/*
 * Wizard panel that collects DM5 login details, a library name, export flags, a server time zone
 * and daily auto-pause times, and turns them into a CustomOptions object. The constructor fills
 * the controls either from options passed in or, when none are given, from DM5Options.xml under
 * the user's local application data folder. IsValid checks the required fields and logs in through
 * a DOCSObjects application object to confirm the credentials and library. It then releases that
 * object with DM5Exporter.NAR and writes the options back to the same XML file. Pause and resume
 * settings never go into CustomOptions; they live in the shared static Options.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Talnelio.Common.EcmExporter.MessageBoxes;
using Talnelio.Common.EcmExporterWizard;
using DOCSObjects;
using System.Windows.Forms;
using Talnelio.Common.Branding;

namespace Talnelio.Common.EcmDM5Exporter
{
    /// <summary>
    /// All option state lives in the controls themselves; no values are cached in fields, so
    /// GetExportParams always reflects what is on screen.
    /// </summary>
    public class WizardPanelCustomOptions : CustomOptionsWizardPanel
    {
        /// <summary>
        /// Disposed in Dispose only when it is not null.
        /// </summary>
        private Container components;
        private TabPage tabPageCredentials;
        private Label labelLibraryName;
        private Label labelPassword;
        private Label labelUsername;
        private ComboBox comboBoxLibraryName;
        private Button buttonRefresh;
        private TextBox textBoxPassword;
        private CheckBox rememberPassword;
        private TextBox textBoxUsername;
        private CheckBox checkBoxExportDuplicateItemsOneTime;
        private CheckBox checkBoxExportVersions;
        private CheckBox checkBoxExportSecurity;
        private Label labelServerStandardTimeZone;
        private ComboBox comboBoxServerTimeZone;
        private Panel panel1;
        private TabPage tabPage1;
        private GroupBox groupBox5;
        private Label label10;
        private Label label11;
        /// <summary>
        /// Resume time, shown and read back as 24-hour HH:mm text; its value travels through
        /// Options.OptionExporterOptionResume, not through CustomOptions.
        /// </summary>
        private DateTimePicker ResumeTimePicker;
        private Label label12;
        /// <summary>
        /// Pause time, handled like the resume picker but stored in
        /// Options.OptionExporterOptionPause.
        /// </summary>
        private DateTimePicker pauseTimePicker;
        private Label label13;
        /// <summary>
        /// Turns auto-pause on or off; its CheckedChanged handler enables or disables both time
        /// pickers to match.
        /// </summary>
        private CheckBox chkUseAutoPause;
        private TabControl tabControl;

        /// <summary>
        /// Instantiates a new instance of the <see cref="WizardPanelCustomOptions"/> class.
        /// </summary>
        public WizardPanelCustomOptions ( DM5Exporter exporter, CustomOptions options )
        {
            // Creates and lays out every control; all later steps in the constructor read or set
            // them, so this must run first.
            InitializeComponent ( );

            // Items are the MapZone objects themselves, added in ZoneStandardMaps order, and
            // FindServerTimeComboBoxIndexByValue returns a position in that same list. The two
            // orders must stay equal for SelectedIndex to land on the right zone. This must also
            // run before options are applied, since setting SelectedIndex to a nonnegative index
            // on an empty combo would be out of range.
            this.comboBoxServerTimeZone.Items.AddRange ( TimeZoneConverter.ZoneStandardMaps.ToArray ( ) );

            // Null options means there is no caller-supplied state, so the last saved settings
            // file is used; otherwise the given options are applied and the file is not read.
            if ( options == null )
            {
                LoadCustomOptions ( );
            }
            else
            {
                this.SetExportParams ( options );
            }
        }

        /// <summary>
        /// Restores the panel from the settings file that IsValid writes, using the same path. The
        /// file must hold an XML-serialized CustomOptions whose password is in the form produced by
        /// GetPasswordEncryptedCustomOptions. When the file is missing, only the time zone gets a
        /// default. Any exception is logged and swallowed, so a bad file leaves the controls after
        /// the failing step at their earlier values.
        /// </summary>
        private void LoadCustomOptions ( )
        {
            try
            {
                CustomOptions customOptions;
                XmlSerializer serializer = new XmlSerializer ( typeof ( CustomOptions ) );
                // Same path as the save in IsValid: DM5Options.xml in the company-named folder
                // under local application data.
                string path = Path.Combine ( Path.Combine ( Environment.GetFolderPath ( Environment.SpecialFolder.LocalApplicationData ), Talnelio.Common.Branding.Branding.CompanyName ), "DM5Options.xml" );

                // Without a settings file, every control except the time zone and the auto-pause
                // group keeps its designer default.
                if ( File.Exists ( path ) )
                {
                    using ( FileStream file = new FileStream ( path, FileMode.Open ) )
                    {
                        customOptions = ( CustomOptions ) serializer.Deserialize ( file );
						// Passes the loaded options through GetPasswordDecryptedCustomOptions, the
						// counterpart of the call IsValid makes before saving, and uses its result
						// in place of the deserialized object.
						customOptions = (CustomOptions)customOptions.GetPasswordDecryptedCustomOptions();
                        file.Close ( );
                    }

                    this.textBoxUsername.Text  = customOptions.Username;

                    // The password box is filled only when the saved options say to remember it;
                    // IsValid saves a null password otherwise.
                    if ( customOptions.RememberPassword )
                    {
                        this.textBoxPassword.Text  = customOptions.Password;
                    }

                    // RememberPassword is restored as saved, even when the password box stayed
                    // empty.
                    this.rememberPassword.Checked                     = customOptions.RememberPassword;
                    this.comboBoxLibraryName.Text                     = customOptions.LibraryName;
                    this.checkBoxExportDuplicateItemsOneTime.Checked  = customOptions.ExportDuplicateItemsOneTime;
                    this.checkBoxExportVersions.Checked               = customOptions.ExportVersions;
                    this.checkBoxExportSecurity.Checked               = customOptions.ExportSecurity;
                    // A saved zone name found in no entry of ZoneStandardMaps yields -1, which
                    // clears the selection instead of throwing.
                    this.comboBoxServerTimeZone.SelectedIndex         = this.FindServerTimeComboBoxIndexByValue ( customOptions.ServerStandardTimeZone );
                }
                else
                {
                    // With no settings file, the default is the first map whose WindowsTimeZone
                    // equals the machine's standard time zone name. Find returns null when none
                    // matches, and the combo then stays unselected.
                    MapZone map = TimeZoneConverter.ZoneStandardMaps.Find ( x => x.WindowsTimeZone == TimeZone.CurrentTimeZone.StandardName );

                    if ( map != null )
                    {
                        this.comboBoxServerTimeZone.SelectedIndex = this.FindServerTimeComboBoxIndexByValue ( map.IANATimeZone );
                    }
                }

                // Runs whether or not the file exists, because the pause and resume settings come
                // from the static Options rather than the XML file; the pickers are set through
                // their text.
                this.pauseTimePicker.Text = Options.OptionExporterOptionPause;
                this.ResumeTimePicker.Text = Options.OptionExporterOptionResume;
                this.chkUseAutoPause.Checked = Options.OptionExportOptionUseAutoPauseAndResume;
            }
            catch ( Exception exception )
            {
                // Errors only go to the log; the user sees no message and the constructor carries
                // on.
                Log.WriteLine ( this, "Failed loading DM5 CustomOptions", exception );
            }
        }

        /// <summary>
        /// Linear search of ZoneStandardMaps for the first entry whose IANATimeZone equals value
        /// exactly, using ordinal, case-sensitive string equality. For example, a value matching
        /// the third entry returns 2. The result is used as a combo index, which works only because
        /// the constructor adds the items in this same order.
        /// </summary>
        private int FindServerTimeComboBoxIndexByValue ( string value )
        {
            List < MapZone > zones = TimeZoneConverter.ZoneStandardMaps;
            int index = 0;

            foreach ( MapZone zone in zones )
            {
                if ( zone.IANATimeZone == value )
                {
                    return index;
                }

                index++;
            }

            // No match: -1, which clears a combo's selection when assigned to SelectedIndex.
            return -1;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes components only during an explicit Dispose and only if it exists, then lets
            // the base class run its own dispose.
            if (disposing && (components != null))
            {
                components.Dispose ( );
            }

            base.Dispose ( disposing );
        }

        /// <summary>
        /// Method called when the panel is started
        /// </summary>
        public override void Start ( )
        {
        }

        private void ShowWarning ( string message )
        {
            // All warnings share this caption and icon and are shown with this panel as owner.
            MessageBoxManager.Instance.Show(this, message, "DM5 Exporter", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Called to see if the panel is valid to continue on to the next stage
        /// </summary>
        /// <returns>Whether the panel is valid to proceed</returns>
        public override bool IsValid ( )
        {
            // Checks run in order: username, password, library name. The first empty one gets a
            // warning and focus, and the method stops. Because of Trim, a field holding only
            // spaces counts as empty.
            if ( this.textBoxUsername.Text.Trim ( ).Length == 0 )
            {
                ShowWarning ( "You must enter a username" );
                this.textBoxUsername.Focus ( );
                return false;
            }

            if ( this.textBoxPassword.Text.Trim ( ).Length == 0 )
            {
                ShowWarning ( "You must enter a password" );
                this.textBoxPassword.Focus ( );
                return false;
            }

            if ( this.comboBoxLibraryName.Text.Trim ( ).Length == 0 )
            {
                ShowWarning ( "You must enter a Library name" );
                this.comboBoxLibraryName.Focus ( );
                return false;
            }

            // Declared outside the try so the finally block can release it on every path.
            IApplication2 application = null;

            try
            {
                application = new ApplicationClass ( );
                // Logs in with the trimmed username and password and empty strings as the first
                // and last arguments. The outcome is read from ErrCode and ErrText below, and any
                // thrown exception goes to the catch.
                application.Login ( "", this.textBoxUsername.Text.Trim(), this.textBoxPassword.Text.Trim(), "" );
                string e = application.ErrText;
                int d = application.ErrCode;
                
                // This one error text is swapped for a readable sentence before it is logged and
                // shown.
                if ( String.Compare ( e, "800401fb" ) == 0 )
                {
                    e = "HummingBird DM Exporter can only be run on a HummingBird DM Server.";
                }

                // Only a nonzero ErrCode counts as failure; the text alone never blocks the login.
                if ( d != 0 )
                {
                    // The raw code and the text, possibly replaced above, are logged at error
                    // level before the user sees the warning.
                    Log.WriteLine ( LogLevel.Error, typeof ( DM5Exporter ), "Failed to login. Error Code: {0}. Error Text: {1}", d, e );
                    this.ShowWarning(string.Format("Failed connecting to DM5:\n{0}", e));
                    return false;
                }

                // The combo accepts typed names, so the text is checked against the server's
                // libraries here.
                bool found = false;
    
                foreach ( ILibrary library in application.Libraries ) 
                {
                    // Case-insensitive match, so a library typed as "main" matches "MAIN"; the
                    // loop stops at the first hit.
                    if ( String.Compare ( library.Name, this.comboBoxLibraryName.Text, true ) == 0 )
                    {
                        found = true;
                        break;
                    }
                }

                if ( !found )
                {
                    // Returning here still runs the finally block, so the application object is
                    // released.
                    this.ShowWarning ( "Unknown Library Name" );
                    return false;
                }
            }
            catch ( Exception exception )
            {
                // Any exception from creating the application object, logging in or listing
                // libraries ends validation with false.
                Log.WriteLine ( LogLevel.Error, typeof ( DM5Exporter ), "Failed connecting to DM5", exception );
                this.ShowWarning ( "Failed connecting to DM5" );
                return false;
            }
            finally
            {
                // Runs after every return above as well as after success, so each validation
                // attempt releases the object it created through DM5Exporter.NAR.
                if ( application != null )
                {
                    DM5Exporter.NAR ( application );
                    application = null;
                }
            }

            // Saving only happens after the server checks pass. A failure here is logged but does
            // not stop the wizard, since the method still returns true.
            try
            {
                // GetExportParams also writes the auto-pause settings into the static Options, so
                // validation updates them as a side effect.
                CustomOptions customOptions =  ( CustomOptions ) GetExportParams ( );
				// Converted before serialization so the file holds the form that LoadCustomOptions
				// passes to GetPasswordDecryptedCustomOptions.
				customOptions = (CustomOptions)customOptions.GetPasswordEncryptedCustomOptions();

                XmlSerializer serializer = new XmlSerializer ( typeof ( CustomOptions ) );
                string path = Path.Combine ( Path.Combine ( Environment.GetFolderPath ( Environment.SpecialFolder.LocalApplicationData ), Talnelio.Common.Branding.Branding.CompanyName ), "DM5Options.xml" );

                // With Remember password off, the file gets no password at all, and
                // LoadCustomOptions then leaves the password box empty.
                if ( !this.rememberPassword.Checked )
                {
                    customOptions.Password = null;
                }

                // FileStream does not create folders, so the company folder is made on the first
                // save.
                if ( !Directory.Exists ( Path.GetDirectoryName ( path ) ) )
                {
                    Directory.CreateDirectory ( Path.GetDirectoryName ( path ) );
                }

                // FileMode.Create overwrites any earlier file, so only the latest validated
                // options are kept.
                using ( FileStream file = new FileStream ( path, FileMode.Create ) )
                {
                    serializer.Serialize ( file, customOptions );
                    file.Flush ( );
                    file.Close ( );
                }
            }
            catch ( Exception exception )
            {
                Log.WriteLine ( this, "Failed saving DM5 CustomOptions", exception );
            }

            return true;
        }

        /// <summary>
        /// Builds a new CustomOptions from the controls on each call, using untrimmed text. The
        /// password is always included here; only the saved file drops it. The method also writes
        /// the three auto-pause values into the static Options, so calling it changes shared state.
        /// </summary>
        public override object GetExportParams ( )
		{
			CustomOptions newOptions = new CustomOptions();
			newOptions.Username = textBoxUsername.Text;
			newOptions.Password = textBoxPassword.Text;
			newOptions.LibraryName = comboBoxLibraryName.Text;
			newOptions.ExportDuplicateItemsOneTime = checkBoxExportDuplicateItemsOneTime.Checked;
			newOptions.ExportVersions = checkBoxExportVersions.Checked;
			newOptions.RememberPassword = rememberPassword.Checked;
			newOptions.ExportSecurity = checkBoxExportSecurity.Checked;
            // With no time zone selected, SelectedItem is null and no zone name is stored.
            MapZone selectedZone = this.comboBoxServerTimeZone.SelectedItem as MapZone;
            newOptions.ServerStandardTimeZone = selectedZone != null ? selectedZone.IANATimeZone : null;

            // DateTimePicker.Text follows the HH:mm custom format, so with the designer defaults
            // Options receives "10:00" for pause and "17:00" for resume.
            Options.OptionExporterOptionPause = pauseTimePicker.Text;
            Options.OptionExporterOptionResume = ResumeTimePicker.Text;
            Options.OptionExportOptionUseAutoPauseAndResume = chkUseAutoPause.Checked;

            return newOptions;
        }

        /// <summary>
        /// Applies options handed in by the wizard. Anything that is not a CustomOptions, including
        /// null, is ignored, and the controls keep their current values.
        /// </summary>
        public sealed override void SetExportParams(object options)
        {
            CustomOptions newOptions = options as CustomOptions;

            if ( newOptions == null )
            {
                return;
            }

            textBoxUsername.Text = newOptions.Username;

            // Depends on the current state of the Remember password box, which this method leaves
            // as it is; newOptions.RememberPassword is not read.
            if ( this.rememberPassword.Checked )
            {
                textBoxPassword.Text = newOptions.Password;
            }

            comboBoxLibraryName.Text = newOptions.LibraryName;
            checkBoxExportDuplicateItemsOneTime.Checked = newOptions.ExportDuplicateItemsOneTime;
            checkBoxExportVersions.Checked = newOptions.ExportVersions;
            checkBoxExportSecurity.Checked = newOptions.ExportSecurity;
            // No matching zone gives -1 and clears the selection. The index is valid only because
            // of the item order set up in the constructor.
            this.comboBoxServerTimeZone.SelectedIndex = this.FindServerTimeComboBoxIndexByValue ( newOptions.ServerStandardTimeZone ) ;
            // Auto-pause values come from the static Options, not from newOptions.
            this.pauseTimePicker.Text = Options.OptionExporterOptionPause;
            this.ResumeTimePicker.Text= Options.OptionExporterOptionResume;
            this.chkUseAutoPause.Checked= Options.OptionExportOptionUseAutoPauseAndResume;
            // Setting Checked to its current value raises no CheckedChanged, so the pickers'
            // enabled state is synced explicitly here.
            CheckAndUnchecked();
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent ( )
        {
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageCredentials = new System.Windows.Forms.TabPage();
            this.panel1 = new System.Windows.Forms.Panel();
            this.labelUsername = new System.Windows.Forms.Label();
            this.comboBoxServerTimeZone = new System.Windows.Forms.ComboBox();
            this.textBoxUsername = new System.Windows.Forms.TextBox();
            this.labelServerStandardTimeZone = new System.Windows.Forms.Label();
            this.rememberPassword = new System.Windows.Forms.CheckBox();
            this.checkBoxExportSecurity = new System.Windows.Forms.CheckBox();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.checkBoxExportVersions = new System.Windows.Forms.CheckBox();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.checkBoxExportDuplicateItemsOneTime = new System.Windows.Forms.CheckBox();
            this.comboBoxLibraryName = new System.Windows.Forms.ComboBox();
            this.labelLibraryName = new System.Windows.Forms.Label();
            this.labelPassword = new System.Windows.Forms.Label();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.ResumeTimePicker = new System.Windows.Forms.DateTimePicker();
            this.label12 = new System.Windows.Forms.Label();
            this.pauseTimePicker = new System.Windows.Forms.DateTimePicker();
            this.label13 = new System.Windows.Forms.Label();
            this.chkUseAutoPause = new System.Windows.Forms.CheckBox();
            // Layout is suspended while the children are created, added and positioned, then
            // resumed at the end of this method.
            this.tabControl.SuspendLayout();
            this.tabPageCredentials.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            // Two tabs: General for credentials and export flags, and Actions for auto-pause.
            this.tabControl.Controls.Add(this.tabPageCredentials);
            this.tabControl.Controls.Add(this.tabPage1);
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(452, 220);
            this.tabControl.TabIndex = 0;
            // 
            // tabPageCredentials
            // 
            this.tabPageCredentials.Controls.Add(this.panel1);
            this.tabPageCredentials.Location = new System.Drawing.Point(4, 22);
            this.tabPageCredentials.Name = "tabPageCredentials";
            this.tabPageCredentials.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageCredentials.Size = new System.Drawing.Size(444, 194);
            this.tabPageCredentials.TabIndex = 0;
            this.tabPageCredentials.Text = "General";
            this.tabPageCredentials.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.labelUsername);
            this.panel1.Controls.Add(this.comboBoxServerTimeZone);
            this.panel1.Controls.Add(this.textBoxUsername);
            this.panel1.Controls.Add(this.labelServerStandardTimeZone);
            this.panel1.Controls.Add(this.rememberPassword);
            this.panel1.Controls.Add(this.checkBoxExportSecurity);
            this.panel1.Controls.Add(this.textBoxPassword);
            this.panel1.Controls.Add(this.checkBoxExportVersions);
            this.panel1.Controls.Add(this.buttonRefresh);
            this.panel1.Controls.Add(this.checkBoxExportDuplicateItemsOneTime);
            this.panel1.Controls.Add(this.comboBoxLibraryName);
            this.panel1.Controls.Add(this.labelLibraryName);
            this.panel1.Controls.Add(this.labelPassword);
            // The panel docks to the top of the General tab. The anchored text and combo boxes
            // stretch with its width, while Refresh and Remember password stay pinned to the
            // right.
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(438, 183);
            this.panel1.TabIndex = 31;
            // 
            // labelUsername
            // 
            this.labelUsername.AutoSize = true;
            this.labelUsername.Location = new System.Drawing.Point(3, 11);
            this.labelUsername.Name = "labelUsername";
            this.labelUsername.Size = new System.Drawing.Size(58, 13);
            this.labelUsername.TabIndex = 0;
            this.labelUsername.Text = "Username:";
            // 
            // comboBoxServerTimeZone
            // 
            this.comboBoxServerTimeZone.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxServerTimeZone.FormattingEnabled = true;
            this.comboBoxServerTimeZone.Location = new System.Drawing.Point(79, 87);
            this.comboBoxServerTimeZone.Name = "comboBoxServerTimeZone";
            this.comboBoxServerTimeZone.Size = new System.Drawing.Size(258, 21);
            this.comboBoxServerTimeZone.TabIndex = 30;
            // 
            // textBoxUsername
            // 
            this.textBoxUsername.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxUsername.Location = new System.Drawing.Point(79, 8);
            this.textBoxUsername.Name = "textBoxUsername";
            this.textBoxUsername.Size = new System.Drawing.Size(215, 20);
            this.textBoxUsername.TabIndex = 1;
            // 
            // labelServerStandardTimeZone
            // 
            this.labelServerStandardTimeZone.AutoSize = true;
            this.labelServerStandardTimeZone.Location = new System.Drawing.Point(3, 91);
            this.labelServerStandardTimeZone.Name = "labelServerStandardTimeZone";
            this.labelServerStandardTimeZone.Size = new System.Drawing.Size(67, 13);
            this.labelServerStandardTimeZone.TabIndex = 29;
            this.labelServerStandardTimeZone.Text = "Server Time:";
            // 
            // rememberPassword
            // 
            this.rememberPassword.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.rememberPassword.AutoSize = true;
            this.rememberPassword.Location = new System.Drawing.Point(300, 34);
            this.rememberPassword.Name = "rememberPassword";
            this.rememberPassword.Size = new System.Drawing.Size(125, 17);
            this.rememberPassword.TabIndex = 25;
            this.rememberPassword.Text = "Remember password";
            // 
            // checkBoxExportSecurity
            // 
            this.checkBoxExportSecurity.AutoSize = true;
            this.checkBoxExportSecurity.Location = new System.Drawing.Point(6, 157);
            this.checkBoxExportSecurity.Name = "checkBoxExportSecurity";
            this.checkBoxExportSecurity.Size = new System.Drawing.Size(95, 17);
            this.checkBoxExportSecurity.TabIndex = 26;
            this.checkBoxExportSecurity.Text = "Export security";
            this.checkBoxExportSecurity.UseVisualStyleBackColor = true;
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxPassword.Location = new System.Drawing.Point(79, 34);
            this.textBoxPassword.Name = "textBoxPassword";
            // Masks the typed password on screen.
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(215, 20);
            this.textBoxPassword.TabIndex = 4;
            // 
            // checkBoxExportVersions
            // 
            this.checkBoxExportVersions.AutoSize = true;
            this.checkBoxExportVersions.Location = new System.Drawing.Point(6, 111);
            this.checkBoxExportVersions.Margin = new System.Windows.Forms.Padding(3, 8, 3, 3);
            this.checkBoxExportVersions.Name = "checkBoxExportVersions";
            this.checkBoxExportVersions.Size = new System.Drawing.Size(98, 17);
            this.checkBoxExportVersions.TabIndex = 8;
            this.checkBoxExportVersions.Text = "Export versions";
            this.checkBoxExportVersions.UseVisualStyleBackColor = true;
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonRefresh.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonRefresh.Location = new System.Drawing.Point(345, 60);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(75, 23);
            this.buttonRefresh.TabIndex = 7;
            this.buttonRefresh.Text = "Refresh";
            // Refresh fills the library list from the server.
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // checkBoxExportDuplicateItemsOneTime
            // 
            this.checkBoxExportDuplicateItemsOneTime.AutoSize = true;
            this.checkBoxExportDuplicateItemsOneTime.Location = new System.Drawing.Point(6, 134);
            this.checkBoxExportDuplicateItemsOneTime.Name = "checkBoxExportDuplicateItemsOneTime";
            this.checkBoxExportDuplicateItemsOneTime.Size = new System.Drawing.Size(225, 17);
            this.checkBoxExportDuplicateItemsOneTime.TabIndex = 9;
            this.checkBoxExportDuplicateItemsOneTime.Text = "Export duplicate items only on first location";
            this.checkBoxExportDuplicateItemsOneTime.UseVisualStyleBackColor = true;
            // 
            // comboBoxLibraryName
            // 
            this.comboBoxLibraryName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxLibraryName.Location = new System.Drawing.Point(79, 60);
            this.comboBoxLibraryName.Name = "comboBoxLibraryName";
            this.comboBoxLibraryName.Size = new System.Drawing.Size(258, 21);
            // Sorted keeps library names alphabetical, whatever order the server returns them in.
            this.comboBoxLibraryName.Sorted = true;
            this.comboBoxLibraryName.TabIndex = 6;
            // 
            // labelLibraryName
            // 
            this.labelLibraryName.AutoSize = true;
            this.labelLibraryName.Location = new System.Drawing.Point(3, 63);
            this.labelLibraryName.Name = "labelLibraryName";
            this.labelLibraryName.Size = new System.Drawing.Size(72, 13);
            this.labelLibraryName.TabIndex = 5;
            this.labelLibraryName.Text = "Library Name:";
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(3, 37);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(56, 13);
            this.labelPassword.TabIndex = 3;
            this.labelPassword.Text = "Password:";
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.groupBox5);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(444, 194);
            this.tabPage1.TabIndex = 1;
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
            this.groupBox5.Location = new System.Drawing.Point(2, -1);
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
            // ShowUpDown replaces the calendar drop-down with a spin control, so only the time is
            // edited.
            this.ResumeTimePicker.ShowUpDown = true;
            this.ResumeTimePicker.Size = new System.Drawing.Size(69, 20);
            this.ResumeTimePicker.TabIndex = 5;
            // Only the 17:00 time of this default is shown; the date part is hidden by the format.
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
            // Default pause time of 10:00; the date part is not shown.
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
            // Auto-pause starts on, which matches the pickers' default enabled state.
            this.chkUseAutoPause.Checked = true;
            this.chkUseAutoPause.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkUseAutoPause.Location = new System.Drawing.Point(8, 19);
            this.chkUseAutoPause.Name = "chkUseAutoPause";
            this.chkUseAutoPause.Size = new System.Drawing.Size(103, 17);
            this.chkUseAutoPause.TabIndex = 0;
            this.chkUseAutoPause.Text = "Use Auto Pause";
            this.chkUseAutoPause.UseVisualStyleBackColor = true;
            // Wired after Checked is set above, so the designer default does not invoke the
            // handler.
            this.chkUseAutoPause.CheckedChanged += new System.EventHandler(this.chkUseAutoPause_CheckedChanged);
            // 
            // WizardPanelCustomOptions
            // 
            this.ClientSize = new System.Drawing.Size(452, 220);
            this.Controls.Add(this.tabControl);
            this.Name = "WizardPanelCustomOptions";
            this.tabControl.ResumeLayout(false);
            this.tabPageCredentials.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.tabPage1.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Fills the library drop-down from the server so the user can pick a name. Unlike IsValid,
        /// these checks do not trim, so input of only spaces passes and is trimmed to empty before
        /// Login.
        /// </summary>
        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.textBoxUsername.Text))
            {
                this.ShowWarning("You must enter a username");
                return;
            }

            if (string.IsNullOrEmpty(this.textBoxPassword.Text))
            {
                this.ShowWarning("You must enter a password");
                return;
            }

            // The old list is cleared before login, so a failed refresh leaves no entries to pick
            // from.
            this.comboBoxLibraryName.Items.Clear();
            IApplication2 application = null;

            try
            {
                application = new ApplicationClass();
                // Same login call as in IsValid, with the outcome read from ErrCode and ErrText.
                application.Login("", this.textBoxUsername.Text.Trim(), this.textBoxPassword.Text.Trim(), "");
                string e1 = application.ErrText;
                int d = application.ErrCode;

                // Same replacement of one error text as in IsValid.
                if (String.Compare(e1, "800401fb") == 0)
                {
                    e1 = "HummingBird DM Exporter can only be run on a HummingBird DM Server.";
                }

                // A failed login shows the message and returns; the finally block still releases
                // the application object.
                if (d != 0)
                {
                    Log.WriteLine(LogLevel.Error, typeof (DM5Exporter), "Failed to login. Error Code: {0}. Error Text: {1}", d, e1);
                    MessageBoxManager.Instance.Show(this, string.Format("Failed connecting to DM5:\n{0}", e1), "DM5 Exporter", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // Captured once before the loop: only an empty library box gets a default, so a
                // name already typed is kept. If more than one library reports IsPrimary, the last
                // one listed wins, since each sets Text in turn.
                bool defaultSet = string.IsNullOrEmpty(this.comboBoxLibraryName.Text);

                foreach (ILibrary library in application.Libraries)
                {
                    // Names go into a sorted combo, so they appear in alphabetical order rather
                    // than server order.
                    this.comboBoxLibraryName.Items.Add(library.Name);

                    if (defaultSet && library.IsPrimary)
                    {
                        this.comboBoxLibraryName.Text = library.Name;
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures are logged and shown, but the method returns normally, and the list
                // keeps whatever was added before the failure.
                Log.WriteLine ( LogLevel.Error, typeof ( DM5Exporter ), "Failed retrieving list of Libraries", exception );
                MessageBoxManager.Instance.Show ( this, "Failed connecting to DM5", "DM5 Exporter", MessageBoxButtons.OK, MessageBoxIcon.Warning );
            }
            finally
            {
                // Releases the application object on every path, including the early return after
                // a failed login.
                if ( application != null )
                {
                    DM5Exporter.NAR ( application );
                    application = null;
                }
            }
        }

        #endregion

        private void chkUseAutoPause_CheckedChanged(object sender, EventArgs e)
        {
            // Keeps the time pickers in step whenever auto-pause is toggled.
            CheckAndUnchecked();
        }
        private void CheckAndUnchecked()
        {
            // Leaves both pickers enabled exactly when auto-pause is checked: they are enabled
            // first, then disabled if the box is clear.
            this.pauseTimePicker.Enabled = true;
            this.ResumeTimePicker.Enabled = true;
            if (!chkUseAutoPause.Checked)
            {
                this.pauseTimePicker.Enabled = false;
                this.ResumeTimePicker.Enabled = false;
            }
        }
    }
}

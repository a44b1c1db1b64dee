/*
 * Wizard panel where the user enters a server or site collection address, chooses how to
 * authenticate and tests the connection. Pressing Connect runs IsUrlValid and IsValid on the UI
 * thread and saves the chosen credential type to the app config. It then copies the entered values
 * onto the ConnectionWizard, flagging a root-site reload when any changed, rebuilds the store's
 * network configuration when one exists, and starts CheckPermissionsThreadFunc on a ThreadHelper.
 * That worker calls the reader's permission check, re-enables inputs and wizard buttons, and
 * either advances the wizard or leaves Next disabled with a balloon on the report panel. Setters
 * and control helpers marshal to the UI thread because the worker calls them.
 */
#region

using System;
using System.ComponentModel;
using System.Configuration;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Contracts;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.ServiceClientManager;
using Talnelio.Common.Threading;
using Talnelio.Common.Windows.Wizard;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.DataAccess;
using Talnelio.DE2.SPS2003.MessageBoxes;

#endregion

namespace Talnelio.DE2.SPS2003.Wizards
{
    /// <summary>
    /// Summary description for ConnectionWizardPanelConnectToSPS.
    /// </summary>
    public class ConnectionWizardPanelConnectToSPS : WizardPanel
    {
        #region Controls + Data Members

        private GroupBox groupBoxConnectAs;
        private Label label2;
        private TextBox textBoxPassword;
        private TextBox textBoxUserName;
        private RadioButton radioButtonOtherUser;
        private RadioButton radioButtonWebUser;
        private RadioButton radioButtonCurrentUser;
        private TextBox textBoxServerAddress;
        private Label labelServerAddress;
        private System.Windows.Forms.Timer timer1;
        private Button buttonAdvanced;
        private Button btnConnect;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is created in InitializeComponent; the null check covers disposal before
            // that ran.
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Set by StartCheckPermissions and cleared when the worker ends or on cancel; OnCanceled
        /// uses it to abort a check that is still running.
        /// </summary>
        private ThreadHelper _threadHelperCheckPermissions;
        public string ServerUrl;
        private ExecutionReportPanel executionReportPanel;
        private readonly SPSReader _reader;
        /// <summary>
        /// Cast to ConnectionWizard throughout the class, so this panel must be hosted by a
        /// ConnectionWizard or those casts throw InvalidCastException.
        /// </summary>
        private readonly WizardManager _manager;
        #region Constructor

        /// <summary>
        /// The layout depends on the info store type. SharePoint shows Advanced and keeps Windows
        /// logon user selected. ProjectServer and SharePointOnlineTenant relabel the address,
        /// disable Windows logon and preselect from the saved DefaultCredentialType, and
        /// ProjectServer also disables web credentials. Other types keep the designer defaults.
        /// </summary>
        public ConnectionWizardPanelConnectToSPS(SPSReader reader, WizardManager manager)
        {
            _reader = reader;
            _manager = manager;
            // Must come first: every control field is null until the designer code builds it.
            InitializeComponent();
            // Replaces the '*' mask set by the designer code.
            textBoxPassword.PasswordChar = '●';
            radioButtonCurrentUser.Checked = true;
            executionReportPanel.AutoFitColumns = true;
            if(_reader.InfoStore.InfoStoreType == InfoStoreType.SharePoint)
            {
                buttonAdvanced.Visible = true;
                // The early return skips the site-collection setup below, so SharePoint stores
                // never read DefaultCredentialType here.
                return;
            }
            if(_reader.InfoStore.InfoStoreType == InfoStoreType.ProjectServer || _reader.InfoStore.InfoStoreType == InfoStoreType.SharePointOnlineTenant)
            {
                labelServerAddress.Text = "Site Collection URL:";
                radioButtonCurrentUser.Enabled = false;
                // Runs after Windows logon is disabled, so a saved type 0 falls through to
                // Different user name with its text boxes enabled.
                UpdateRadioCheckStatusFromConfig();
                if (_reader.InfoStore.InfoStoreType == InfoStoreType.ProjectServer)
                {
                    // Set after the config read, which checks the web option for any saved type
                    // other than 0 or 1 whatever this button's enabled state.
                    radioButtonWebUser.Enabled = false;
                }
            }

        }
        #endregion

        #region Overridden Functions

        /// <summary>
        /// Not used.
        /// </summary>
        public override void Start()
        { }

        /// <summary>
        ///  Validate the input.
        /// </summary>
        /// <returns>true if the information is valid, false otherwise.</returns>
        public override bool IsValid()
        {
            // ProjectServer and SharePointOnlineTenant are the site-collection stores: they get
            // their own empty-address prompt and the HTTP probe further down.
            bool isPSEntered = _reader.InfoStore.InfoStoreType == InfoStoreType.ProjectServer || _reader.InfoStore.InfoStoreType == InfoStoreType.SharePointOnlineTenant;
            // Checked on the URL-decoded address; an address of only spaces counts as empty.
            if (ServerAddress.Trim().Length == 0)
            {
                if (isPSEntered)
                {
                    MessageBoxManager.Instance.Show(this, "Connection.ProvideSiteCollection");
                }
                else
                {
                    MessageBoxManager.Instance.Show(this, "Connection.ProvideServer");
                }
                return false;
            }
            // Windows logon user needs neither credentials nor the probe, so validation ends here
            // without touching the stored version number.
            if (CurrentUser)
                return true;

            // Set SP version number
            _reader.InfoStore.ServerVersionNumber = int.Parse(InfoStoreUtility.GetSPInfoStoreVersion(_reader.InfoStore.InfoStoreType));

            // Validate entered user and password when using other user
            //      (Or web user, because for PS we need to use local admin username/password 
            //       to connect to the config db on the target server and this form is used always 
            //       to enter UN/PW).
            NetworkCredential credential = null;
            if (OtherUser)
            {
                // Both fields must contain non-space characters, but the untrimmed values are what
                // the credential receives.
                if (UserName.Trim().Length == 0 || Password.Trim().Length == 0)
                {
                    MessageBoxManager.Instance.Show(this, "Connection.ProvideCredentials");
                    return false;
                }

                // This credential is built only to read its Domain; an empty Domain rejects the
                // input before anything is sent.
                credential = UserImpersonation.CreateCredential(UserName, string.Empty);
                if (string.IsNullOrEmpty(credential.Domain))
                {
                    MessageBoxManager.Instance.Show(this, "Connection.CredentialsNoDomain");
                    return false;
                }

                // When the name contains a backslash, keeps the second piece of the split as the
                // bare user name.
                var userPartOnly = UserName.Contains(@"\")
                                       ? UserName.Split(StringSplits.BackSlash)[1]
                                       : UserName;

                // Domain is already known to be non-empty here, so the three-argument constructor
                // is the branch that runs.
                credential = string.IsNullOrEmpty(credential.Domain) ?
                    new NetworkCredential(userPartOnly, Password) :
                    new NetworkCredential(userPartOnly, Password, credential.Domain);
            }

            // Probes the typed address with the credential built above; it stays null for web
            // credentials, leaving the WebClient without explicit credentials.
            if (isPSEntered)
            {
                bool wrongSPMajorVersion = false;
                // Validate server address
                try
                {
                    try
                    {
                        using (WebClient client = new WebClient())
                        {
                            if (credential != null)
                            {
                                client.Credentials = credential;
                            }
                            // Any successful download accepts the address at once, skipping every
                            // version check.
                            client.DownloadString(textBoxServerAddress.Text.Trim());
                            return true;
                        }
                    }
                    catch (WebException ex)
                    {
                        
                        // A failed request is read for the MicrosoftSharepointTeamServices header.
                        // The first period-separated piece is the major version and the fourth,
                        // cut at ':', is the minor; for a header '15.0.0.4420:x' that gives major
                        // 15 and minor 4420. A missing response, header or piece throws, and the
                        // outer catch logs it, leaving the validation to pass.
                        string[] versionSplit = ex.Response.Headers["MicrosoftSharepointTeamServices"].Split(StringSplits.Period);
                        //version number
                        int minorVersion = int.Parse(versionSplit[3].Split(':')[0]);
                        int majorVersion = int.Parse(versionSplit[0]);
                        // A tenant target is accepted when the server reports major version 14 or
                        // later.
                        if (_reader.InfoStore.InfoStoreType == InfoStoreType.SharePointOnlineTenant && majorVersion < 14)
                        {
                            wrongSPMajorVersion = true;
                        }
                        // For ProjectServer the parsed versions replace the ones set earlier, are
                        // saved as UTF-8 XML into ExtraData of the Target InfoStores row, and a
                        // major version below 15 is rejected.
                        if (_reader.InfoStore.InfoStoreType == InfoStoreType.ProjectServer) {  
                            _reader.InfoStore.ServerVersionNumber = majorVersion;
                            _reader.InfoStore.ServerMinorVersionNumber = minorVersion;
                            // Update values in DB for later use, on the mapping window.
                            InfoStoreExtraData extraData = new InfoStoreExtraData(_reader.InfoStore);
                            byte[] extraDataBytes = Encoding.UTF8.GetBytes(Utils.SerializeToXml(extraData));
                            using (var cmd = _reader.InfoStore.InfoProject.DbBoundary.CreateDataCommand(
                                "UPDATE InfoStores SET ExtraData = @extraData WHERE Location = 'Target'"))
                            {
                                cmd.Parameters.Add(_reader.InfoStore.InfoProject.DbBoundary.CreateDataParameter(
                                                                "@extraData", extraDataBytes));
                                cmd.ExecuteNonQuery();
                            }
                            if (majorVersion < 15) {
                                wrongSPMajorVersion = true;
                            }
                        }   
            
                    }
                }
                catch (Exception ex)
                {
                    // Failures in the probe, the header parse or the database update are only
                    // logged; execution then reaches the version check with its flag unchanged.
                    Log.WriteLine(LogLevel.ERROR, this, "Could not find your in {0}", new object[] { textBoxServerAddress.Text, ex });
                }
                // True only after a header was parsed and its major version was below the limit
                // for the store type.
                if (wrongSPMajorVersion)
                {
                    Log.WriteLine(LogLevel.ERROR, this, "mismatch SharePointVersion: {0}", new object[] {textBoxServerAddress.Text});
                    MessageBoxManager.Instance.Show(this, "WorngURL");
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Public Properties

        [Browsable(false)]
        private delegate void SetServerAddressDelegate(string value);

        private void SetServerAddress(string value)
        {
            if (InvokeRequired)
            {
                // BeginInvoke queues the update, so a call from the worker returns before the text
                // box changes.
                BeginInvoke(new SetServerAddressDelegate(SetServerAddress), value);
            }
            else
            {
                if (string.Compare(textBoxServerAddress.Text, value, true) == -1)
                {
                    textBoxServerAddress.Text = value;
                }
            }
        }

        /// <summary>
        /// Reads URL-decode the text box, so the wizard copies and the permission check see the
        /// decoded form; the HTTP probe in IsValid and IsUrlValid read the raw text instead.
        /// </summary>
        public string ServerAddress
        {
            get { return Utils.UrlDecode(textBoxServerAddress.Text); }
            set { SetServerAddress(value); }
        }

        [Browsable(false)]
        private delegate void SetServerAddressStatusDelegate(bool value);

        private void SetServerAddressStatus(bool value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new SetServerAddressStatusDelegate(SetServerAddressStatus), value);
            }
            else
            {
                textBoxServerAddress.Enabled = value;    
            }
        }

        public bool ServerAddressEnabled
        {
            get { return textBoxServerAddress.Enabled; }
            set { SetServerAddressStatus(value); }
        }
        [Browsable(false)]
        private delegate void SetUserNameDelegate(string value);

        private void SetUserName(string value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new SetUserNameDelegate(SetUserName), value);
            }
            else
            {
                textBoxUserName.Text = value;
            }
        }

        /// <summary>
        /// Returned exactly as typed; like the other setters here, writes from a non-UI thread are
        /// queued rather than applied at once.
        /// </summary>
        public string UserName
        {
            get { return textBoxUserName.Text; }
            set { SetUserName(value); }
        }

        [Browsable(false)]
        private delegate void SetPasswordDelegate(string value);

        private void SetPassword(string value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new SetPasswordDelegate(SetPassword), value);
            }
            else
            {
                textBoxPassword.Text = value;
            }
        }

        public string Password
        {
            get { return textBoxPassword.Text; }
            set { SetPassword(value); }
        }

        [Browsable(false)]
        private delegate void SetOtherUserStatusDelegate(bool value);

        private void SetOtherUserStatus(bool value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new SetOtherUserStatusDelegate(SetOtherUserStatus), value);
            }
            else
            {
                UpdateRadioCheckStatusFromConfig();
            }
        }

        public bool OtherUser
        {
            get { return radioButtonOtherUser.Checked; }
            set { SetOtherUserStatus(value); }
        }

        [Browsable(false)]
        private delegate void SetCurrentUserStatusDelegate(bool value);

        private void SetCurrentUserStatus(bool value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new SetCurrentUserStatusDelegate(SetCurrentUserStatus), value);
            }
            else
            {
                UpdateRadioCheckStatusFromConfig();
            }
        }

        /// <summary>
        /// Chooses a radio button from the DefaultCredentialType app setting, where a missing or
        /// non-numeric value counts as 1. Both text boxes are disabled first and enabled only when
        /// Different user name ends up checked. A 0 falls back to Different user name when Windows
        /// logon is disabled, and any value other than 0 or 1, such as 2 or 7, checks Using Web
        /// Credentials.
        /// </summary>
        private void UpdateRadioCheckStatusFromConfig()
        {
            var value = ConfigurationManager.AppSettings["DefaultCredentialType"];
            //0 = Current,1 = Other,2 = Web
            int defaultCredntialType;
            if (!int.TryParse(value, out defaultCredntialType))
                defaultCredntialType = 1;
            textBoxPassword.Enabled = false;
            textBoxUserName.Enabled = false;
            switch(defaultCredntialType)
            {
                case (0):
                    if (radioButtonCurrentUser.Enabled)
                    {
                        radioButtonCurrentUser.Checked = true;
                    }
                    else
                    {
                        radioButtonOtherUser.Checked = true;
                        textBoxPassword.Enabled = true;
                        textBoxUserName.Enabled = true;
                    }
                    break;
                case(1):
                    radioButtonOtherUser.Checked = true;
                    textBoxPassword.Enabled = true;
                    textBoxUserName.Enabled = true;
                    break;
                default:
                    radioButtonWebUser.Checked = true;
                    break;
            }
        }

        public bool CurrentUser
        {
            get { return radioButtonCurrentUser.Checked; }
            set { SetCurrentUserStatus(value); }
        }

        public bool IsUrlValid() {
            bool isPSEntered = _reader.InfoStore.InfoStoreType == InfoStoreType.ProjectServer || _reader.InfoStore.InfoStoreType == InfoStoreType.SharePointOnlineTenant;
            bool isTargetOnPremise = Options.OptionIsTargetOnPremiseAsOnline;
            
            bool returnStatus = true;
            string ServerAddressSlash = textBoxServerAddress.Text.ToString().ToLower().TrimEnd('/');
            if (isPSEntered)
            {
                if (ServerAddressSlash.Contains("http:") || ServerAddressSlash.Contains("https:"))
                {
                    string[] serverAddressSplit = ServerAddressSlash.Split('/');
                    if (serverAddressSplit.Length>5 || serverAddressSplit.Length ==2)
                    {
                        returnStatus = false;
                    }
                    
                }
                else
                {
                    returnStatus = false;
                }
            }

            return returnStatus;
        }
        #endregion

        /// <summary>
        /// Setting it replaces what the report panel shows; the worker assigns a fresh report for
        /// every check.
        /// </summary>
        public IExecutionReport ExecutionReport
        {
            get { return executionReportPanel.Report; }
            set { executionReportPanel.Report = value; }
        }

        #region Designer generated code

        /// <summary>
        /// Owns the timer and the image list, so the Dispose override releases them with the panel.
        /// </summary>
        IContainer components;
        private ImageList imageList1;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionWizardPanelConnectToSPS));
            this.groupBoxConnectAs = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.textBoxUserName = new System.Windows.Forms.TextBox();
            this.radioButtonOtherUser = new System.Windows.Forms.RadioButton();
            this.radioButtonWebUser = new System.Windows.Forms.RadioButton();
            this.radioButtonCurrentUser = new System.Windows.Forms.RadioButton();
            this.textBoxServerAddress = new System.Windows.Forms.TextBox();
            this.labelServerAddress = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.buttonAdvanced = new System.Windows.Forms.Button();
            this.executionReportPanel = new Talnelio.Common.ExecutionReport.ExecutionReportPanel();
            this.btnConnect = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.groupBoxConnectAs.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxConnectAs
            // 
            this.groupBoxConnectAs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxConnectAs.Controls.Add(this.label2);
            this.groupBoxConnectAs.Controls.Add(this.textBoxPassword);
            this.groupBoxConnectAs.Controls.Add(this.textBoxUserName);
            this.groupBoxConnectAs.Controls.Add(this.radioButtonOtherUser);
            this.groupBoxConnectAs.Controls.Add(this.radioButtonWebUser);
            this.groupBoxConnectAs.Controls.Add(this.radioButtonCurrentUser);
            this.groupBoxConnectAs.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBoxConnectAs.Location = new System.Drawing.Point(8, 30);
            this.groupBoxConnectAs.Name = "groupBoxConnectAs";
            this.groupBoxConnectAs.Size = new System.Drawing.Size(392, 113);
            this.groupBoxConnectAs.TabIndex = 2;
            this.groupBoxConnectAs.TabStop = false;
            this.groupBoxConnectAs.Text = "Connect As:";
            // 
            // label2
            // 
            this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label2.Location = new System.Drawing.Point(38, 67);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(88, 16);
            this.label2.TabIndex = 6;
            this.label2.Text = "&Password:";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxPassword.Enabled = false;
            this.textBoxPassword.Location = new System.Drawing.Point(136, 64);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(250, 20);
            this.textBoxPassword.TabIndex = 6;
            this.textBoxPassword.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // textBoxUserName
            // 
            this.textBoxUserName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxUserName.Enabled = false;
            this.textBoxUserName.Location = new System.Drawing.Point(136, 40);
            this.textBoxUserName.Name = "textBoxUserName";
            this.textBoxUserName.Size = new System.Drawing.Size(250, 20);
            this.textBoxUserName.TabIndex = 5;
            this.textBoxUserName.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // radioButtonOtherUser
            // 
            this.radioButtonOtherUser.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.radioButtonOtherUser.Location = new System.Drawing.Point(20, 40);
            this.radioButtonOtherUser.Name = "radioButtonOtherUser";
            this.radioButtonOtherUser.Size = new System.Drawing.Size(136, 20);
            this.radioButtonOtherUser.TabIndex = 4;
            this.radioButtonOtherUser.Text = "Different &user name:";
            this.radioButtonOtherUser.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // radioButtonWebUser
            // 
            this.radioButtonWebUser.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.radioButtonWebUser.Location = new System.Drawing.Point(20, 40);
            this.radioButtonWebUser.Name = "radioButtonWebUser";
            this.radioButtonWebUser.Size = new System.Drawing.Size(136, 20);
            this.radioButtonWebUser.TabIndex = 5;
            this.radioButtonWebUser.Text = "Using Web Credentials";
            this.radioButtonWebUser.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // radioButtonCurrentUser
            // 
            this.radioButtonCurrentUser.AutoSize = true;
            this.radioButtonCurrentUser.Checked = true;
            this.radioButtonCurrentUser.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.radioButtonCurrentUser.Location = new System.Drawing.Point(20, 16);
            this.radioButtonCurrentUser.Name = "radioButtonCurrentUser";
            this.radioButtonCurrentUser.Size = new System.Drawing.Size(127, 18);
            this.radioButtonCurrentUser.TabIndex = 3;
            this.radioButtonCurrentUser.TabStop = true;
            this.radioButtonCurrentUser.Text = "Windows &logon user";
            this.radioButtonCurrentUser.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // textBoxServerAddress
            // 
            this.textBoxServerAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxServerAddress.Location = new System.Drawing.Point(106, 8);
            this.textBoxServerAddress.Name = "textBoxServerAddress";
            this.textBoxServerAddress.Size = new System.Drawing.Size(294, 20);
            this.textBoxServerAddress.TabIndex = 1;
            this.textBoxServerAddress.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // labelServerAddress
            // 
            this.labelServerAddress.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelServerAddress.Location = new System.Drawing.Point(8, 11);
            this.labelServerAddress.Name = "labelServerAddress";
            this.labelServerAddress.Size = new System.Drawing.Size(100, 16);
            this.labelServerAddress.TabIndex = 0;
            this.labelServerAddress.Text = "Se&rver Address:";
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            // 
            // buttonAdvanced
            // 
            this.buttonAdvanced.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAdvanced.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonAdvanced.Location = new System.Drawing.Point(406, 6);
            this.buttonAdvanced.Name = "buttonAdvanced";
            this.buttonAdvanced.Size = new System.Drawing.Size(75, 23);
            this.buttonAdvanced.TabIndex = 21;
            this.buttonAdvanced.Text = "Adva&nced";
            this.buttonAdvanced.Visible = false;
            this.buttonAdvanced.Click += new System.EventHandler(this.buttonAdvanced_Click);
            // 
            // executionReportPanel
            // 
            this.executionReportPanel.AutoFitColumns = false;
            this.executionReportPanel.Description = "";
            this.executionReportPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.executionReportPanel.Location = new System.Drawing.Point(0, 122);
            this.executionReportPanel.Name = "executionReportPanel";
            this.executionReportPanel.Report = null;
            this.executionReportPanel.ShowErrorsOnly = false;
            this.executionReportPanel.Size = new System.Drawing.Size(496, 100);
            this.executionReportPanel.TabIndex = 20;
            // 
            // btnConnect
            // 
            this.btnConnect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnConnect.ImageIndex = 0;
            this.btnConnect.ImageList = this.imageList1;
            this.btnConnect.Location = new System.Drawing.Point(406, 51);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(75, 60);
            this.btnConnect.TabIndex = 7;
            this.btnConnect.Text = "&Connect";
            this.btnConnect.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnTestConnection_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Magenta;
            this.imageList1.Images.SetKeyName(0, "Test Connection2.bmp");
            // 
            // ConnectionWizardPanelConnectToSPS
            // 
            this.Controls.Add(this.btnConnect);
            this.Controls.Add(this.buttonAdvanced);
            this.Controls.Add(this.executionReportPanel);
            this.Controls.Add(this.textBoxServerAddress);
            this.Controls.Add(this.labelServerAddress);
            this.Controls.Add(this.groupBoxConnectAs);
            this.Name = "ConnectionWizardPanelConnectToSPS";
            this.Size = new System.Drawing.Size(496, 256);
            this.groupBoxConnectAs.ResumeLayout(false);
            this.groupBoxConnectAs.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private delegate void InvokableEnableInputControlsHandler(Control parent, bool enable);

        private void SetConnectButtonFocus()
        {
            btnConnect.Focus();
        }

        /// <summary>
        /// Callable from any thread; off the UI thread the focus change is queued with BeginInvoke.
        /// </summary>
        public void ConnectButtonFocus()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new ThreadStart(SetConnectButtonFocus));
            }
            else
            {
                btnConnect.Focus();
            }
        }

        /// <summary>
        /// Hides the user name option and its fields and selects web credentials. The group box
        /// shrinks by both text box heights and the report panel grows by the same amount, but only
        /// while _manager.isNextButtonClicked is true and isNextButtonAlreadyClicked is false.
        /// </summary>
        public void removeUserNameAndPassword()
        {
            this.textBoxUserName.Visible = false;
            this.textBoxPassword.Visible = false;
            this.radioButtonOtherUser.Visible = false;
            this.label2.Visible = false;
            this.radioButtonWebUser.Checked = true;

            if (_manager.isNextButtonClicked && !_manager.isNextButtonAlreadyClicked)
            {
                this.groupBoxConnectAs.Height -= this.textBoxUserName.Height;
                this.groupBoxConnectAs.Height -= this.textBoxPassword.Height;
                this.executionReportPanel.Height += this.textBoxUserName.Height;
                this.executionReportPanel.Height += this.textBoxPassword.Height;
            }
        }

        /// <summary>
        /// Hides the web credentials option and selects Different user name, moving one radio
        /// button's height from the group box to the report panel under the same manager flags as
        /// removeUserNameAndPassword.
        /// </summary>
        public void removeWebUserCredential()
        {
            this.radioButtonWebUser.Visible = false;
            this.radioButtonOtherUser.Checked = true;

            if (_manager.isNextButtonClicked && !_manager.isNextButtonAlreadyClicked)
            {
                this.groupBoxConnectAs.Height -= this.radioButtonWebUser.Height;
                this.executionReportPanel.Height += this.radioButtonWebUser.Height;
            }
        }


        /// <summary>
        /// Uses a synchronous Invoke, so the worker waits until the controls are updated. The
        /// credential text boxes follow the flag only while Different user name is checked.
        /// Site-collection stores keep Windows logon disabled even when enabling, and the web
        /// credentials option is not changed here.
        /// </summary>
        public void EnableInputControls(Control parent, bool enable)
        {
            if (InvokeRequired)
            {
                Invoke(new InvokableEnableInputControlsHandler(EnableInputControls), parent, enable);
            }
            else
            {
                groupBoxConnectAs.Enabled = enable;
                label2.Enabled = enable;
                radioButtonOtherUser.Enabled = enable;
                radioButtonCurrentUser.Enabled = enable;
                textBoxServerAddress.Enabled = enable;
                labelServerAddress.Enabled = enable;
                buttonAdvanced.Enabled = enable;
                btnConnect.Enabled = enable;

                textBoxPassword.Enabled = enable && radioButtonOtherUser.Checked;
                textBoxUserName.Enabled = enable && radioButtonOtherUser.Checked;
                if (_reader.InfoStore.InfoStoreType == InfoStoreType.ProjectServer || _reader.InfoStore.InfoStoreType == InfoStoreType.SharePointOnlineTenant)
                {
                    radioButtonCurrentUser.Enabled = false;
                }

                Refresh();
            }
        }

        /// <summary>
        /// Wired to all three radio buttons: any change enables the credential boxes only for
        /// Different user name and requires a new Connect before Next.
        /// </summary>
        private void RadioButton_CheckedChanged(object sender, EventArgs e)
        {
            textBoxPassword.Enabled = radioButtonOtherUser.Checked;
            textBoxUserName.Enabled = radioButtonOtherUser.Checked;
            DisableStepNextButton();
        }

        /// <summary>
        /// Raised only by the Advanced button, which the constructor makes visible for SharePoint
        /// stores alone.
        /// </summary>
        public event EventHandler AdvancedOptions;
        private void RaiseAdvancedOptions()
        {
            if (AdvancedOptions != null)
                AdvancedOptions(this, EventArgs.Empty);
        }

        #region btnTestConnection

        private void buttonAdvanced_Click(object sender, EventArgs e)
        {
            RaiseAdvancedOptions();
        }

        /// <summary>
        /// Order matters: the URL shape is checked, then IsValid, then the credential choice is
        /// saved, then the wizard copies are compared and overwritten, and only then does the
        /// background check start.
        /// </summary>
        private void btnTestConnection_Click(object sender, EventArgs e)
        {

            if (!IsUrlValid())
            {
                MessageBox.Show("Failed connecting to the site due to invalid Site Collection URL. Please enter the exact URL of the Site Collection.", "Talnelio Deployer - Information", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // IsValid shows its own messages and, for site-collection stores, makes a blocking
            // HTTP request on the UI thread.
            if (!IsValid())
            {
                return;
            }
            // Saved only after validation passes; UpdateRadioCheckStatusFromConfig reads it back.
            UpdateDefaultCredentialType();

            // Disable the next, back, cancel buttons
            DisableStepButtons();
            // The comparison must run before the assignments below: any entered value that differs
            // from the wizard's stored copy marks the root sites for reload. The address is
            // compared against both ServerAddress and SpsServerFQN.
            if (((ConnectionWizard)_manager).ServerAddress != ServerAddress
                || ((ConnectionWizard)_manager).SpsServerFQN != ServerAddress
                || ((ConnectionWizard)_manager).Username != UserName
                || ((ConnectionWizard)_manager).Password != Password
                || ((ConnectionWizard)_manager).CurrentUser != CurrentUser
                || ((ConnectionWizard)_manager).OtherUser != OtherUser)
            {
                ((ConnectionWizard)_manager).ReloadRootSites = true;                
            }
            ((ConnectionWizard)_manager).ServerAddress = ServerAddress;
            ((ConnectionWizard)_manager).SpsServerFQN = ServerAddress;
            ((ConnectionWizard)_manager).Username = UserName;
            ((ConnectionWizard)_manager).Password = Password;
            ((ConnectionWizard)_manager).CurrentUser = CurrentUser;
            ((ConnectionWizard)_manager).OtherUser = OtherUser;

            // Start a thread for checking permissions
            StartCheckPermissions();
        }
        #endregion
        /// <summary>
        /// Any edit, including text set through the ServerAddress property, requires a new Connect
        /// before Next and returns focus to the edited box.
        /// </summary>
        private void textBox_TextChanged(object sender, EventArgs e)
        {
            DisableStepNextButton();
            TextBox textbox;
            textbox = sender as TextBox;
            if (textbox != null)
            {
                textbox.Focus();
            }
        }
        #region Start checking permissions thread

        private void StartCheckPermissions()
        {
            // The worker receives the decoded address, trimmed, lowercased and stripped of
            // trailing StringSplits.Slash characters.
            var serverUrl = ServerAddress.Trim().ToLower().TrimEnd(StringSplits.Slash);
            // Builds the network configuration from the wizard values assigned just before in
            // btnTestConnection_Click, so it must run after them.
            UpdateNetworkConfiguration();
            EnableInputControls(this, false);
            _threadHelperCheckPermissions = new ThreadHelper(new ParameterizedThreadStart(CheckPermissionsThreadFunc),
                                                   serverUrl);
            _threadHelperCheckPermissions.Start();
        }
        #endregion

        /// <summary>
        /// Web credentials is the fallback code whenever neither of the other two buttons is
        /// checked.
        /// </summary>
        private void UpdateDefaultCredentialType()
        {
            //0 = Current,1 = Other,2 = Web
            int defaultCredntialType;
            if (radioButtonCurrentUser.Checked)
            {
                defaultCredntialType = 0;
            }
            else if (radioButtonOtherUser.Checked)
            {
                defaultCredntialType = 1;
            }
            else
            {
                defaultCredntialType = 2;
            }
            AddOrUpdateAppSettings("DefaultCredentialType", defaultCredntialType.ToString());
        }

        /// <summary>
        /// Writes the key to the executable's config file, then refreshes the appSettings section
        /// so later ConfigurationManager.AppSettings reads in this process see the new value. A
        /// ConfigurationErrorsException is only written to the console; other exceptions propagate
        /// to the caller.
        /// </summary>
        public static void AddOrUpdateAppSettings(string key, string value)
        {
            try
            {
                var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var settings = configFile.AppSettings.Settings;
                if (settings[key] == null)
                {
                    settings.Add(key, value);
                }
                else
                {
                    settings[key].Value = value;
                }
                configFile.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection(configFile.AppSettings.SectionInformation.Name);
            }
            catch (ConfigurationErrorsException)
            {
                Console.WriteLine("Error writing app settings");
            }
        }

        #region CheckPermissionsThreadFunc

        /// <summary>
        /// Aborts a check that is still running before the base cancel handling; a finished or
        /// never-started check is left alone.
        /// </summary>
        public override void OnCanceled()
        {
            if (_threadHelperCheckPermissions != null && _threadHelperCheckPermissions.IsAlive)
            {
                _threadHelperCheckPermissions.Abort();
                _threadHelperCheckPermissions = null;
            }
            base.OnCanceled();
        }

        // This function is launched in a new thread context, it is used to check if the user has appropriate permissions
        // in case it doesn't, the "Next" button remains disabled.
        void CheckPermissionsThreadFunc(object serverUrl)
        {
            // The panel gets its own report, registered into the reader's freshly reset report
            // only for the duration of the CheckPermissions call and unregistered right after it.
            IExecutionReport internalExecutionReport = new ExecutionReport();
            // Reader.ExecutionReport is the report aggregated to the main report of the application
            _reader.ResetExecutionReport();
            IExecutionReport aggregatedReport = _reader.ExecutionReport;
            // The internal execution report and the this.ExecutionReport panel are for this dialog use only
            ExecutionReport = internalExecutionReport;

            // The reader's server name is set before its content manager is reset and the check
            // runs.
            _reader.ServerName = (string)serverUrl;

            internalExecutionReport.RegisterToReport(aggregatedReport);

            _reader.ResetContentManager();

            bool permissions;
            // Reads the wizard copies written by the click handler, not the live controls, which
            // the user cannot change while inputs are disabled.
            if (((ConnectionWizard)_manager).OtherUser)
            {
                permissions = _reader.CheckPermissions((string)serverUrl, ((ConnectionWizard)_manager).Username, ((ConnectionWizard)_manager).Password, ((ConnectionWizard)_manager).AdminSiteUrl, ((ConnectionWizard)_manager).AdminSitePort, ((ConnectionWizard)_manager).ConfigDBSQLServerInstance);
            }
            else
            {
                // If CookieAuthenticator is used then delete cookies and authenticate again.
                var cookieAuthenticator = Talnelio.Common.IoC.Container.Current.Resolve<ICookieAuthenticator>();
                // Without other-user credentials, cookies cached for this URL are loaded first,
                // and blank user name and password are passed to the check.
                cookieAuthenticator.UseCache = true;
                cookieAuthenticator.CacheLocation = Utils.GetTalnelioSiteCookie((string) serverUrl);
                cookieAuthenticator.LoadCookies();

                permissions = _reader.CheckPermissions((string) serverUrl, "", "", ((ConnectionWizard)_manager).AdminSiteUrl, ((ConnectionWizard)_manager).AdminSitePort, ((ConnectionWizard)_manager).ConfigDBSQLServerInstance);
            }

            internalExecutionReport.UnregisterFromReport(aggregatedReport);

            // If the wizard form closed during the check, the panel and buttons are left
            // untouched.
            if (_manager.FormClosed)
                return;

            // Enable Back / Next / Cancel 
            EnableInputControls(this, true);
            EnableStepButtons();
            // Disable Done until we click Next
            DisableStepDoneButton();

            // For anything but a SharePoint source, a remote evaluation licence replaces the
            // address with this machine's name and locks the field, unless the store is a
            // site-collection type. Every other case writes back the normalized URL.
            if (_reader.InfoStore.InfoStoreType != InfoStoreType.SharePoint || _reader.InfoStore.Location != InfoStoreLocation.Source)
            {
                if (LicenseHelper.IsRemoteEvalVersion && _reader.InfoStore.InfoStoreType != InfoStoreType.ProjectServer && _reader.InfoStore.InfoStoreType != InfoStoreType.SharePointOnlineTenant)
                {
                    ServerAddress = Environment.MachineName;
                    ServerAddressEnabled = false;
                }
                else
                {
                    ServerAddress = (string)serverUrl;
                }
            }
            else
            {
                ServerAddress = (string)serverUrl;
            }

            // On failure Next stays disabled and focus moves to the report's View button; a
            // balloon appears only for error or warning results.
            if (!permissions)
            {
                DisableStepNextButton();
                if (executionReportPanel.InvokeRequired)
                {
                    executionReportPanel.BeginInvoke(new ThreadStart(executionReportPanel.SetFocusInViewButton));
                }
                else
                {
                    executionReportPanel.SetFocusInViewButton();
                }
                if (executionReportPanel.Report.ExecutionResult == ExecutionReportResult.SuccessWithErrors ||
                    executionReportPanel.Report.ExecutionResult == ExecutionReportResult.Failure)
                {
                    executionReportPanel.SetBalloonForViewButton("There were errors encountered while connecting.\nClick View to see the errors and possible resolutions.", EBalloonType.Error);
                }
                else if (executionReportPanel.Report.ExecutionResult == ExecutionReportResult.SuccessWithWarnings)
                {
                    executionReportPanel.SetBalloonForViewButton("There were warnings encountered while connecting.\nClick View to see the errors and possible resolutions.", EBalloonType.Warning);
                }
            }
            else
            {
                // With the migration API on, the Azure storage settings from Options are copied
                // into the target credentials holder of the network configuration, which is then
                // set on the store again.
                if (Options.OptionMigrationApi_IsUsing)
                {
                    string msg = Options.OptionMigrationApi_AzureStorageType == MigrationAPIStorageType.SPOProvided.ToString() ? "SPO-Provided Azure Storage is used for migration api" : "Private Azure Storage is used for migration api";
                    ExecutionReport.AddEntry(ExecutionReportEntryType.Info, msg);
                    Log.WriteLine(LogLevel.ERROR, this, msg);
                    SPS2003NetworkConfigurationWrapper networkConfigurationWrapper = ((SPS2003InfoStore)_reader.InfoStore).NetworkConfiguration;
                    if (networkConfigurationWrapper != null)
                    {
                        networkConfigurationWrapper._sps2003NetworkConfiguration.TargetAzureCredentialsHolder.IsMigrationAPI = true;
                        networkConfigurationWrapper._sps2003NetworkConfiguration.TargetAzureCredentialsHolder.AccountName = Options.OptionMigrationApi_AzureAccountName;
                        networkConfigurationWrapper._sps2003NetworkConfiguration.TargetAzureCredentialsHolder.AccountKey = Options.OptionMigrationApi_AzureAccountKey;
                        networkConfigurationWrapper._sps2003NetworkConfiguration.TargetAzureCredentialsHolder.UseEncryption = Options.OptionMigrationApi_PackageEncryption;
                        networkConfigurationWrapper._sps2003NetworkConfiguration.TargetAzureCredentialsHolder.IsSPOProvidedAzure = (Options.OptionMigrationApi_AzureStorageType == MigrationAPIStorageType.SPOProvided.ToString());
                        ((SPS2003InfoStore) _reader.InfoStore).SetNetworkConfiguration(networkConfigurationWrapper);
                    }
                }
                EnableStepNextButton();
                // Next is enabled before the wizard is told to move on.
                _manager.ProceedToNextStep();
            }

            // Cleared last so OnCanceled no longer finds a helper once the check is over.
            _threadHelperCheckPermissions = null;

        }
        #endregion

        /// <summary>
        /// Does nothing while the store has no network configuration. Otherwise it builds a new one
        /// from the wizard's address, with credentials only for Different user name. For
        /// ProjectServer the domain separator is '//' when ServerVersionNumber is 15 and '@'
        /// otherwise, and the existing Azure credentials holder is carried over.
        /// </summary>
        private void UpdateNetworkConfiguration()
        {
            var infoStore = (SPS2003InfoStore)_reader.InfoStore;
            var networkConfigWrapper = infoStore.NetworkConfiguration;
            if (networkConfigWrapper == null)
                return;
            SPS2003NetworkConfigurationWrapper newNetworkConfigWrapper;
            if (((ConnectionWizard)_manager).OtherUser)
            {
                newNetworkConfigWrapper = infoStore.CreateNetworkConfiguration(((ConnectionWizard)_manager).ServerAddress, ((ConnectionWizard)_manager).Username, ((ConnectionWizard)_manager).Password);
            }
            else
            {
                newNetworkConfigWrapper = infoStore.CreateNetworkConfiguration(((ConnectionWizard)_manager).ServerAddress, string.Empty, string.Empty);
            }
            if (infoStore.InfoStoreType == InfoStoreType.ProjectServer)
            {
                newNetworkConfigWrapper._sps2003NetworkConfiguration.DomainNameSeparator = infoStore.ServerVersionNumber == 15 ? "//" : "@";
                newNetworkConfigWrapper._sps2003NetworkConfiguration.TargetAzureCredentialsHolder = networkConfigWrapper._sps2003NetworkConfiguration.TargetAzureCredentialsHolder;
            }
            infoStore.SetNetworkConfiguration(newNetworkConfigWrapper);
        }

        /// <summary>
        /// Also makes Enter press Connect. The form's AcceptButton is set through BeginInvoke off
        /// the UI thread, while NextEnabled is set directly on the step.
        /// </summary>
        private void DisableStepNextButton()
        {
            WizardStep wizardstep = GetConnectionWizardStepConnectToSPS();
            if (wizardstep != null)
            {
                wizardstep.NextEnabled = false;
            }
            if (InvokeRequired)
                BeginInvoke((MethodInvoker)delegate { _manager.WizardForm.AcceptButton = btnConnect; });
            else
                _manager.WizardForm.AcceptButton = btnConnect;
        }

        private void DisableStepDoneButton()
        {
            WizardStep wizardstep = GetConnectionWizardStepConnectToSPS();
            if (wizardstep != null)
            {
                wizardstep.DoneEnabled = false;
            }
        }

        /// <summary>
        /// Enable only next button.
        /// </summary>
        private void EnableStepNextButton()
        {
            WizardStep wizardstep = GetConnectionWizardStepConnectToSPS();
            if (wizardstep != null)
            {
                wizardstep.NextEnabled = true;
            }
        }

        /// <summary>
        /// Disable Next, Back and CancelButtons. 
        /// Used before checking permissions
        /// </summary>
        private void DisableStepButtons()
        {
            WizardStep wizardstep = GetConnectionWizardStepConnectToSPS();
            if (wizardstep != null)
            {
                wizardstep.SetButtonValues(false, false, true, false);
                if (executionReportPanel.InvokeRequired)
                {
                    executionReportPanel.BeginInvoke(new ThreadStart(executionReportPanel.SetFocusInViewButton));
                }
                else
                {
                    executionReportPanel.SetFocusInViewButton();
                }
            }
        }

        /// <summary>
        /// Enable Next, Back, Done and Cancel. 
        /// </summary>
        private void EnableStepButtons()
        {
            WizardStep wizardstep = GetConnectionWizardStepConnectToSPS();
            if (wizardstep != null)
            {
                // Called by the worker after the check; the argument order belongs to
                // WizardStep.SetButtonValues.
                wizardstep.SetButtonValues(true, true, true, false);
            }
        }

        /// <summary>
        /// Search if ConnectionWizardStepConnectToSPS is being used. 
        /// </summary>
        private WizardStep GetConnectionWizardStepConnectToSPS()
        {
            // Prefers the current step, then the first matching step in _manager.Steps. It returns
            // null when neither matches, and every caller then skips its button change.
            if (_manager.CurrentStep is ConnectionWizardStepConnectToSPS)
            {
                return _manager.CurrentStep;
            }
            foreach (WizardStep ws in _manager.Steps)
            {
                if (ws is ConnectionWizardStepConnectToSPS)
                {
                    return ws;
                }
            }
            return null;
        }
    }
}

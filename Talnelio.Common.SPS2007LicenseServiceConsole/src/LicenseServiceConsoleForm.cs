/*
 * Runs a Windows Forms console that shows the license held by a local license service and lets the
 * user install, lock or refresh it through a WCF ILicenseManager channel. The constructor builds
 * the controls, picks which inputs and tabs to show from the current license mode, sets up logging
 * and does the first fetch. A two-second timer then repeats that fetch through InitControls. Every
 * fetch or install ends by assigning LocalLicenseKey, whose setter clears the per-store labels
 * when the key's identity or lock state changes and then redraws status, challenge code and store
 * rows. A separate tab reads proxy settings from a mapped appSettings file and sends edits to the
 * service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.ServiceModel;

using System.Windows.Forms;
using System.Windows.Forms.Layout;
using Talnelio.Common.CloudLicensingHelper;
using Talnelio.Common.License;
using Talnelio.Common.Branding;
using Talnelio.Common.MessageBoxes;
using Talnelio.Common.Interop.WinApi;
using Talnelio.Common.SPS2007LicenseService.CloudModels;

namespace Talnelio.Common.SPS2007LicenseService
{
    public partial class LicenseServiceConsoleForm : Form
    {
        #region Private Members

        /// <summary>
        /// Backing field of LocalLicenseKey; null means no license is known, and the drawing
        /// methods then show the "No License Installed" state.
        /// </summary>
        private LicensingServiceLicenseKey m_localeLicenseKey;
        /// <summary>
        /// Application context created in the constructor and disposed when the form closes; the
        /// field is nulled afterwards so it is not used again.
        /// </summary>
        private LogApplicationContext m_licenseServiceVussCoordinatorSystemTrayIcon;
        /// <summary>
        /// Read once in the constructor; decides whether the on-premises key controls or the cloud
        /// login controls are shown.
        /// </summary>
        private readonly LicenseMode _licenseMode;
        private const string LOG_PREFIX = "LicenseServiceConsole";
        /// <summary>
        /// Set after the first failed fetch so the error box and log entry appear once per outage;
        /// the next successful InitControls resets it.
        /// </summary>
        private bool m_errorReconnecting;
        /// <summary>
        /// Cached channel reused by InitLicenseManager while its communication state is still
        /// usable.
        /// </summary>
        private ILicenseManager m_licenseManager;
        private const bool c_initErrorProviderAsBlinkingIcon = true;
        private const string c_TextBoxModificationErrorMessage = "You have typed an incorrect value in the textbox. License will not be locked.";
        private const string c_consoleTitle = "Storeapp for SharePoint - License Service Console";
        private const string c_licenseManagerNotReachedMessage = "Unable to connect to Storeapp License Service license manager.\nPlease check that:\n1) License Service is working under appropriate user\n2) License Service is listening to the port designated to License Manager service (8760, by default)\n3) Port has granted Read/Write access for the appropriate user";
        /// <summary>
        /// Maps an info store's FullInfoStoreName to its three row labels in the order remaining,
        /// name, total; ClearLabelsInTabs empties it so the rows are rebuilt.
        /// </summary>
        readonly Dictionary<string, List<Label>> m_dicStoreDetailsAndLabels = new Dictionary<string, List<Label>>();
        /// <summary>
        /// Stays true until the first InitControls call gets through its try block; lets a
        /// LicenseNotFound on that first call force a redraw even though the key is already null.
        /// </summary>
        private bool _isFirstLoad = true;
        #endregion

        #region Ctor
        public LicenseServiceConsoleForm()
        {

            // Must run first, since every later step touches the controls it creates and the timer
            // it wires to m_testConnectionTimer_Tick.
            InitializeComponent();

            // The designer sets a 2000 ms interval, so InitControls re-polls the service about
            // every two seconds; ticks are delivered on the UI thread, so the first one cannot run
            // before this constructor returns.
            m_testConnectionTimer.Start();
            _licenseMode = LicenseModeHelper.GetCurrentLicensMode();
            // Hides or removes controls before the first draw so the layout matches the license
            // mode.
            initTabControl(_licenseMode);
            // Log files go into a subfolder next to the executing assembly, created below when it
            // does not exist yet.
            var directoryName = new FileInfo(GetType().Assembly.Location).DirectoryName;
            directoryName = Path.Combine(directoryName, StringDecoder.Decode(36157));
            m_licenseServiceVussCoordinatorSystemTrayIcon = new LogApplicationContext((ApplicationContext)null);

            if (Directory.Exists(directoryName) == false)
                Directory.CreateDirectory(directoryName);

            // Logging is set up before InitControls, whose error paths write to the log.
            Log.InitializeLog(directoryName);
            Log.LoggingLevel = LogLevel.Debug;

            Log.SetSeparateLogFile("LicenseServiceConsole", "LicenseServiceConsole");
            Log.WriteLine("LicenseServiceConsole", "LicenseServiceConsoleForm created", Array.Empty<object>());

            // First fetch of the license; it also clears _isFirstLoad when the call gets through.
            InitControls();
        }

        /// <summary>
        /// Switches the online tab between two layouts: OnPrem hides the credential inputs and
        /// relabels their labels, any other mode hides the key and challenge controls and removes
        /// the manual import tab entirely.
        /// </summary>
        private void initTabControl(LicenseMode licenseMode)
        {
            switch (licenseMode)
            {
                // In OnPrem mode the username and password labels stay visible with new text,
                // while the text boxes and the login button are hidden.
                case LicenseMode.OnPrem:
                    m_userNameTextBox.Visible = false;
                    m_passwordTextBox.Visible = false;
                    m_cloudLoginButton.Visible = false;
                    m_userNameLabel.Text = StringDecoder.Decode(36091);
                    m_passwordLabel.Text = StringDecoder.Decode(36072);
                    break;
                default:
                    m_licenseKeyTextBox.Visible = false;
                    m_challengeCodeTextBox.Visible = false;
                    m_copyChallengeCodeButton.Visible = false;
                    m_addLicenseKeyButton.Visible = false;
                    m_userNameLabel.Text = "License Status:";
                    m_passwordLabel.Text = "Username";
                    // Removing the page drops it from the tab strip, so
                    // m_tabControl_SelectedIndexChanged never sees it in cloud mode.
                    m_tabControl.TabPages.Remove(m_onPremTabPage);
                    break;
            }
        }


        #endregion

        #region public API

        /// <summary>
        /// Every assignment redraws the online tab; the old and new UID and lock flag are compared
        /// first to decide whether the cached store rows must be thrown away.
        /// </summary>
        public LicensingServiceLicenseKey LocalLicenseKey
        {
            get { return m_localeLicenseKey; }
            set
            {
                // A null key is treated as an empty UID that is not locked, so null to null counts
                // as unchanged.
                string uid = string.Empty;
                bool islocked = false;
                if (m_localeLicenseKey != null)
                {
                    uid = m_localeLicenseKey.UID;
                    islocked = m_localeLicenseKey.IsLicenseLocked;
                }

                bool newIsLocked = false;

                string newUid = string.Empty;
                if (value != null)
                {
                    newUid = value.UID;
                    newIsLocked = value.IsLicenseLocked;
                }

                // The field is replaced before the drawing calls below, because they read the new
                // key through this property.
                m_localeLicenseKey = value;

                bool localeLicenseKeyHasChanged = false;
                // The UID comparison ignores case: for example old UID "ab12" unlocked and new
                // "AB12" unlocked counts as unchanged and keeps the labels, while the same UID
                // going from unlocked to locked clears them.
                if (string.Compare(newUid, uid, true) != 0 || newIsLocked != islocked)
                {
                    ClearLabelsInTabs();
                    localeLicenseKeyHasChanged = true;
                }

                // Runs on every assignment, changed or not, so a periodic fetch that returns the
                // same key still refreshes texts and colours.
                DrawingOfLabels(localeLicenseKeyHasChanged);
            }
        }

        /// <summary>
        /// Each access goes through InitLicenseManager, so a faulted or closed channel is replaced
        /// on the next use without callers having to check.
        /// </summary>
        public ILicenseManager LicenseManager
        {
            get { return InitLicenseManager(); }
        }

        #endregion
        public ILicenseManager InitLicenseManager()
        {
            // Uses the endpoint configuration name from the application's WCF configuration,
            // passed through StringDecoder.
            return InitLicenseManager(StringDecoder.Decode(35138), true);
        }

        protected ILicenseManager InitLicenseManager(string endPointConfigurationName, bool useSpnEndpointIdentity)
        {
            // The cached channel is returned only when it is an ICommunicationObject in a state
            // other than Closing, Closed or Faulted; in any other case a new channel is built.
            if (m_licenseManager != null)
            {
                if (m_licenseManager is ICommunicationObject channel)
                {
                    if (channel.State != CommunicationState.Closing && channel.State != CommunicationState.Closed && channel.State != CommunicationState.Faulted)
                        return m_licenseManager;
                }
            }

            ILicenseManager licenseManager;
            // The channel factory and channel are created inside a UserImpersonation scope, which
            // is disposed as soon as the channel exists.
            using (var impersonatedIdent = new UserImpersonation())
            {
                Log.WriteLine(LogLevel.Debug, "LicenseServiceConsole", "in InitLicenseManager", Array.Empty<object>());

                var channelFactory = new ChannelFactory<ILicenseManager>(StringDecoder.Decode(35138));
                if (channelFactory.Credentials != null)
                {
                    // Lets the channel's credentials be requested interactively when the binding
                    // needs them.
                    channelFactory.Credentials.SupportInteractive = true;
                }

                licenseManager = channelFactory.CreateChannel();
                Log.WriteLine(LogLevel.Debug, "LicenseServiceConsole", "LicenseManager endpoint address: {0}", new object[] { channelFactory.Endpoint.Address.Uri.ToString() });
            }

            // Cached so later LicenseManager accesses reuse this channel until it closes or
            // faults.
            m_licenseManager = licenseManager;
            return m_licenseManager;
        }


        #region UI event handlers

        /// <summary>
        /// The hidden m_showPasswordCheckBox serves only as the toggle state: when checked, the
        /// password becomes readable and the flag clears; otherwise it is masked and the flag sets.
        /// Traced from the designer state (unchecked, masked), the first click keeps the mask and
        /// sets the flag, the second shows the text.
        /// </summary>
        private void m_pictureBox_Click(object sender, EventArgs e)
        {
            if (m_showPasswordCheckBox.Checked)
            {
                ToggleCheckingLicenseServiceInstallationOption(true);
                m_pictureBox.Image = global::Talnelio.Common.SPS2007LicenseService.Properties.Resources.SecondaryBitmap;

                m_showPasswordCheckBox.Checked = false;
            }
            else
            {
                ToggleCheckingLicenseServiceInstallationOption(false);
                m_pictureBox.Image = global::Talnelio.Common.SPS2007LicenseService.Properties.Resources.PrimaryBitmap;

                m_showPasswordCheckBox.Checked = true;
            }
        }

        /// <summary>
        /// Hovering stretches the icon and shows a hand cursor; leaving switches to Zoom and the
        /// default cursor.
        /// </summary>
        private void m_pictureBox_MouseEnter(object sender, EventArgs e)
        {
            m_pictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
            m_pictureBox.Cursor = Cursors.Hand;
        }

        private void m_pictureBox_MouseLeave(object sender, EventArgs e)
        {
            m_pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            m_pictureBox.Cursor = Cursors.Default;
        }

        /// <summary>
        /// PasswordChar '\0' shows typed text as is; '*' masks every character.
        /// </summary>
        private void ToggleCheckingLicenseServiceInstallationOption(bool enabled)
        {

            if (enabled)
            {
                m_passwordTextBox.PasswordChar = '\0';
            }
            else
            {
                m_passwordTextBox.PasswordChar = '*';
            }
        }

        /// <summary>
        /// Locks the license through the service after two confirmations: the question dialog must
        /// return OK with IsValid true, then the user picks a .lic file name for
        /// SaveLicenseAndLock.
        /// </summary>
        private void m_applyButton_Click(object sender, EventArgs e)
        {
            using (var questionForm = new DummyQuestionForm())
            {
                if (questionForm.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                // A dialog closed with OK but a wrong answer still stops here, before any service
                // call.
                if (questionForm.IsValid == false)
                {
                    MessageBoxManager.Instance.Show(this,
                                                    "Sum of your numbers is not correct, please try again.\t\t\t",
                                                    MessageBoxButtons.OK, MessageBoxIcon.Error,
                                                    MessageBoxDefaultButton.Button1);
                    return;
                }
            }

            // The outer finally unchecks m_saveToFileCheckBox on every path from here on,
            // including a cancelled save dialog; its CheckedChanged handler then disables the
            // Apply button again.
            try
            {
                var sfd = new SaveFileDialog();

                try
                {
                    sfd.RestoreDirectory = true;
                    sfd.CheckFileExists = false;
                    sfd.Filter = "Digitally signed license files (*.lic)|*.lic";

                    if (sfd.ShowDialog(this) != DialogResult.OK)
                    {
                        return;
                    }

                    // Only the chosen path is sent; the service writes the file and locks the
                    // license.
                    var saveLicenseAndLockRequest = new SaveLicenseAndLockRequest { fileName = sfd.FileName };

                    var saveLicenseAndLockResponse = LicenseManager.SaveLicenseAndLock(saveLicenseAndLockRequest);

                    if (ContainsErrors(saveLicenseAndLockResponse.errorsAndWarnings))
                    {
                        DisplayErrorMessageUsingMessageBox(saveLicenseAndLockResponse.errorsAndWarnings);
                    }
                    else
                    {
                        // On success the license is re-read from the service so the locked state
                        // shows up at once instead of on the next timer tick.
                        InitControls();
                    }
                }
                finally
                {
                    // Disposes the dialog even when the service call throws, before the outer
                    // catch blocks run.
                    if (sfd != null) ((IDisposable)sfd).Dispose();
                }
            }
            catch (EndpointNotFoundException exception)
            {
                MessageBoxManager.Instance.Show(this, c_licenseManagerNotReachedMessage, "Error Occurred", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Log.WriteLine("LicenseServiceConsole", StringDecoder.Decode(35545), new object[] { exception });
            }
            catch (Exception ex)
            {
                MessageBoxManager.Instance.Show(this, ex.Message, c_consoleTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Log.WriteLine("LicenseServiceConsole", StringDecoder.Decode(34929), new object[] { ex });
            }
            finally
            {
                m_saveToFileCheckBox.Checked = false;
            }
        }

        private void m_saveToFileCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            EnableApplyButtonIfNeeded();
        }

        /// <summary>
        /// Apply is enabled only when a key is loaded, the key is not yet locked and the save
        /// checkbox is ticked; any other combination disables it.
        /// </summary>
        private void EnableApplyButtonIfNeeded()
        {
            if (LocalLicenseKey != null && LocalLicenseKey.IsLicenseLocked == false && m_saveToFileCheckBox.Checked)
            {
                m_applyButton.Enabled = true;
                return;
            }

            m_applyButton.Enabled = false;
        }

        private void GenerateNewSupportRequestKeyIfNeeded()
        {
            EnableCloudLoginButtonIfNeeded();
        }

        /// <summary>
        /// With an unlocked key, the login button needs both text boxes non-empty; with no key or a
        /// locked key it is always enabled. The timer reruns this every tick, so typing updates the
        /// button within two seconds.
        /// </summary>
        private void EnableCloudLoginButtonIfNeeded()
        {
            if (LocalLicenseKey != null && LocalLicenseKey.IsLicenseLocked == false)
            {
                if (string.IsNullOrEmpty(m_userNameTextBox.Text))
                {
                    m_cloudLoginButton.Enabled = false;
                }
                else if (string.IsNullOrEmpty(m_passwordTextBox.Text))
                {
                    m_cloudLoginButton.Enabled = false;
                }
                else
                {
                    m_cloudLoginButton.Enabled = true;
                }
            }
            else
            {
                m_cloudLoginButton.Enabled = true;
            }
        }

        /// <summary>
        /// Installs a license file on premises: the file is decoded against a freshly generated
        /// machine code, its store details are refreshed, and the re-serialized XML is sent to
        /// SetLicenseOnPrem.
        /// </summary>
        private void m_addLicenseKeyButton_Click(object sender, EventArgs e)
        {
            try
            {
                using (var ofd = new OpenFileDialog())
                {
                    ofd.RestoreDirectory = true;
                    ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    ofd.Filter = "Digitally signed license files (*.lic)|*.lic";
                    ofd.FilterIndex = 1;
                    // The dialog refuses names of files that do not exist, so LoadLicense always
                    // gets an existing path.
                    ofd.CheckFileExists = true;

                    if (ofd.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }

                    SetLSLicenseRequest setLSLicenseRequest = new SetLSLicenseRequest();

                    // The string form of a newly generated local key serves as the machine code,
                    // both for reading the file and for the request sent to the service.
                    var localKey = LicensingServiceLicenseKey.GenerateLocalKey();
                    var machineCode = localKey.ToString();

                    var licenseXmlEnvelopeHandler = new LicenseServiceLicenseXmlEnvelopeHandler(machineCode, ofd.FileName);
                    var licenseFromFile = licenseXmlEnvelopeHandler.LoadLicense();
                    // Each store entry is replaced with the details that
                    // InfoStoreDetails.GetStoreDetails returns for its store type and name before
                    // the license is serialized again.
                    foreach (var infoStoreLicense in licenseFromFile.InfoStoreLicenses)
                    {
                        infoStoreLicense.InfoStoreDetails = InfoStoreDetails.GetStoreDetails(infoStoreLicense.InfoStoreDetails.StoreType, infoStoreLicense.InfoStoreDetails.Name);
                    }
                    setLSLicenseRequest.lsLicenseXml = licenseXmlEnvelopeHandler.GetLicenseXml(licenseFromFile);
                    setLSLicenseRequest.machineCode = machineCode;
                    var setLSLicenseResponse = LicenseManager.SetLicenseOnPrem(setLSLicenseRequest);

                    if (ContainsErrors(setLSLicenseResponse.warningAndErrors))
                    {
                        DisplayErrorMessageUsingMessageBox(setLSLicenseResponse.warningAndErrors);

                    }
                    else
                    {
                        // Only a response without errors updates the console; the setter then
                        // redraws from the license as read from the file, not from a fresh service
                        // read.
                        LocalLicenseKey = licenseFromFile;
                    }
                }
            }
            catch (EndpointNotFoundException exception)
            {
                MessageBoxManager.Instance.Show(this, c_licenseManagerNotReachedMessage, "Error Occurred", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Log.WriteLine("LicenseServiceConsole", StringDecoder.Decode(35545), new object[] { exception });
            }
            catch (Exception ex)
            {
                MessageBoxManager.Instance.Show(this, ex.Message, c_consoleTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Log.WriteLine("LicenseServiceConsole", StringDecoder.Decode(35227), new object[] { ex });
            }
        }

        /// <summary>
        /// Fetches a cloud license with the typed credentials, applies it through SetLicense and,
        /// on success, shows it locally and clears the credentials.
        /// </summary>
        private void m_cloudLoginButton_Click(object sender, EventArgs e)
        {
            try
            {
                bool isUserNameEmpty = string.IsNullOrEmpty(m_userNameTextBox.Text);
                if (isUserNameEmpty)
                    return;
                // The password is trimmed before both the empty check and sending, so "  x " is
                // sent as "x" and a blank-only password makes the click do nothing.
                bool isPasswordEmpty = string.IsNullOrEmpty(m_passwordTextBox.Text.Trim());
                if (isPasswordEmpty)
                    return;

                var cloudLicenseRequest = new CloudLicenseRequest();
                cloudLicenseRequest.userName = m_userNameTextBox.Text;
                cloudLicenseRequest.passWord = m_passwordTextBox.Text.Trim();

                var cloudLicenseResponse = LicenseManager.GetLicenseFromCloud(cloudLicenseRequest);
                // Only a null warningAndErrors counts as success here; any non-null value,
                // whatever its codes, leads to the credentials error box with its Message.
                if (cloudLicenseResponse.warningAndErrors == null)
                {
                    var setLicenseCloudResponse = LicenseManager.SetLicense(cloudLicenseResponse);
                    if (ContainsErrors(setLicenseCloudResponse.warningAndErrors))
                    {
                        DisplayErrorMessageUsingMessageBox(setLicenseCloudResponse.warningAndErrors);
                    }
                    else
                    {
                        // The local key is built from the cloud response itself rather than by
                        // re-reading the license from the service.
                        var licenseKeyFromCloud =
                            CloudLicensingClassHelper.GetLocalKeyFromCLoudResponse(cloudLicenseResponse);
                        LocalLicenseKey = licenseKeyFromCloud;
                        MessageBoxManager.Instance.Show(this, "Cloud license was applied!",
                            c_consoleTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        // After the boxes are emptied, the next EnableCloudLoginButtonIfNeeded
                        // call disables the login button while the new key is unlocked.
                        ClearCredentialsIfNetworkIsOff();
                    }

                }
                else
                {
                    MessageBoxManager.Instance.Show(this, "Error!\nYour credentials may be incorrect!\n" + cloudLicenseResponse.warningAndErrors.Message,
                        c_consoleTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (EndpointNotFoundException exception)
            {
                MessageBoxManager.Instance.Show(this, c_licenseManagerNotReachedMessage, "Error Occurred", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Log.WriteLine("LicenseServiceConsole", StringDecoder.Decode(35545), new object[] { exception });
            }
            catch (Exception ex)
            {
                MessageBoxManager.Instance.Show(this, ex.Message, c_consoleTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Log.WriteLine("LicenseServiceConsole", StringDecoder.Decode(35227), new object[] { ex });
            }
        }

        /// <summary>
        /// Empties both credential boxes unconditionally.
        /// </summary>
        private void ClearCredentialsIfNetworkIsOff()
        {
            m_passwordTextBox.Text = string.Empty;
            m_userNameTextBox.Text = string.Empty;
        }

        /// <summary>
        /// Polls the service and then re-evaluates the login button, so button state follows both
        /// the license and the typed credentials.
        /// </summary>
        private void m_testConnectionTimer_Tick(object sender, EventArgs e)
        {
            InitControls();
            GenerateNewSupportRequestKeyIfNeeded();
        }

        private void m_copyChallengeCodeButton_Click(object sender, EventArgs e)
        {
            // Copies the challenge code, which the user cannot select directly because its text
            // box is disabled.
            Clipboard.SetDataObject(m_challengeCodeTextBox.Text);
        }
        #endregion

        #region License usage processing

        /// <summary>
        /// Returns false for a null struct; otherwise true unless Error is NoError and Warning is
        /// NoWarning or LessLicenses. For example NoError with LessLicenses gives false and the
        /// result is used, while NoError with any other warning gives true.
        /// </summary>
        private static bool ContainsErrors(WarningOrErrorStruct errorOrWarningInfo)
        {
            if (errorOrWarningInfo == null)
            {
                return false;
            }

            return !((errorOrWarningInfo.Error == EErrors.NoError)
                    && ((errorOrWarningInfo.Warning == EWarnings.NoWarning) || (errorOrWarningInfo.Warning == EWarnings.LessLicenses)));
        }

        /// <summary>
        /// Reacts only to two error codes: LicenseNotFound clears the shown key, StoreNotLicensed
        /// shows the service message; every other error or warning-only result passes silently.
        /// </summary>
        private void DisplayErrorMessageUsingMessageBox(WarningOrErrorStruct errorOrWarningInfo)
        {
            switch (errorOrWarningInfo.Error)
            {
                case EErrors.LicenseNotFound:
                    // Assigning null when the key is already null would still redraw, so that is
                    // done only on the first load; later polls that keep finding no license leave
                    // the screen untouched.
                    if (LocalLicenseKey != null || _isFirstLoad)
                    {
                        LocalLicenseKey = null;
                    }
                    break;
                case EErrors.StoreNotLicensed:
                    MessageBoxManager.Instance.Show(this, errorOrWarningInfo.Message, "Error Occurred", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
            }
        }

        #endregion

        #region UI Processing

        /// <summary>
        /// Resets the dynamic store rows: removes labels from all six panels, then disposes every
        /// tracked label and empties the dictionary so the next draw builds fresh labels.
        /// </summary>
        private void ClearLabelsInTabs()
        {
            m_licenseUserDetailsLabelsPanel.Controls.Clear();
            m_licenseMachineDetailsLabelPanel.Controls.Clear();
            m_licenseUserDetailsValuesPanel.Controls.Clear();
            m_licenseMachineDetailsValuesPanel.Controls.Clear();
            m_licenseUserDetailsTotalsPanel.Controls.Clear();
            m_serialsValuesPanel.Controls.Clear();
            foreach (var cPair in m_dicStoreDetailsAndLabels)
            {
                foreach (var label in cPair.Value)
                {
                    // Text is cleared and each label disposed, since Controls.Clear only detaches
                    // the labels from their panels.
                    label.Text = string.Empty;
                    label.Dispose();
                }
            }

            m_dicStoreDetailsAndLabels.Clear();
        }

        /// <summary>
        /// Releases the application context when the form closes; the field is nulled so nothing
        /// uses the disposed object.
        /// </summary>
        private void LicenseServiceConsoleForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            m_licenseServiceVussCoordinatorSystemTrayIcon.Dispose();
            m_licenseServiceVussCoordinatorSystemTrayIcon = null;
        }

        /// <summary>
        /// One poll of the service: a result without errors is parsed with the returned machine
        /// code and assigned to LocalLicenseKey, while an error result goes to
        /// DisplayErrorMessageUsingMessageBox.
        /// </summary>
        private void InitControls()
        {
            try
            {
                GetLicenseDetailsResponse licenseDetails = LicenseManager.GetLicense();
                if (!ContainsErrors(licenseDetails.warningsAndErrorsStruct))
                {
                    var licenseKey = new LicenseServiceLicenseXmlEnvelopeHandler(licenseDetails.machineCode).LoadKeyFromString(licenseDetails.licenseXml);
                    LocalLicenseKey = licenseKey;
                }
                else
                {
                    DisplayErrorMessageUsingMessageBox(licenseDetails.warningsAndErrorsStruct);
                }

                // Reached only when the call and parsing did not throw, which ends any outage and
                // clears the first-load flag.
                m_errorReconnecting = false;
                _isFirstLoad = false;
            }
            catch (EndpointNotFoundException ex1)
            {
                if (!m_errorReconnecting)
                {
                    m_errorReconnecting = true;

                    // Clearing the key redraws the tab in its no-license state while the service
                    // cannot be reached.
                    LocalLicenseKey = null;

                    MessageBoxManager.Instance.Show(this, c_licenseManagerNotReachedMessage, c_consoleTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    //The issue must be logged only once even if connection is lost for some time
                    Log.WriteLine("LicenseServiceConsole", StringDecoder.Decode(35545), new object[] { ex1 });
                }
            }
            catch (FaultException ex2)
            {
                // FaultException covers faults returned over the channel; the user gets a generic
                // retry message instead of the connection checklist.
                if (!m_errorReconnecting)
                {
                    m_errorReconnecting = true;

                    LocalLicenseKey = null;

                    MessageBoxManager.Instance.Show(this, "Unable to connect to Storeapp License Service license manager. Please try again later.", c_consoleTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    //The issue must be logged only once even if connection is lost for some time
                    Log.WriteLine("LicenseServiceConsole", StringDecoder.Decode(35545), new object[] { ex2 });
                }
            }
            catch (Exception ex)
            {
                if (!m_errorReconnecting)
                {
                    m_errorReconnecting = true;

                    LocalLicenseKey = null;

                    MessageBoxManager.Instance.Show(this, ex.Message, c_consoleTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    //The issue must be logged only once even if connection is lost for some time
                    Log.WriteLine("LicenseServiceConsole", StringDecoder.Decode(35503), new object[] { ex });
                }
            }
        }

        /// <summary>
        /// Draw failures are logged rather than thrown, so a bad license field does not interrupt
        /// the setter or the timer tick that triggered it.
        /// </summary>
        private void DrawingOfLabels(bool localeLicenseKeyHasChanged)
        {
            try
            {
                DrawingAllLabels();
            }
            catch (Exception ex)
            {
                Log.WriteLine("LicenseServiceConsole", StringDecoder.Decode(35978), new object[] { ex });
            }
        }

        /// <summary>
        /// Store rows and status come first; the login button check runs last so it sees the key
        /// that was just drawn.
        /// </summary>
        private void DrawingAllLabels()
        {
            DrawingLicenseDetails();
            DrawingLicenseStatus();
            GenerateNewSupportRequestKeyIfNeeded();
        }

        private void DrawingLicenseDetails()
        {
            DrawingLicenseValidity();
            DrawingGeneralLicenceDetails();
            DrawingStoreLicenses();
        }

        private void DrawingLicenseStatus()
        {
            UpdateChallengeCode();
        }

        /// <summary>
        /// Keeps the challenge code in step with the key: with no key a new challenge is generated
        /// on every redraw; with an unlocked key the box is cleared and copying disabled; with a
        /// locked key a challenge is generated only when the box is empty, so the code stays stable
        /// across polls.
        /// </summary>
        private void UpdateChallengeCode()
        {
            if (LocalLicenseKey == null)
            {
                m_challengeCodeTextBox.Text = LicensingServiceLicenseKey.GenerateChallengeKey();
                m_challengeCodeTextBox.Select();
                m_copyChallengeCodeButton.Enabled = true;
                return;
            }

            if (LocalLicenseKey.IsLicenseLocked == false)
            {
                m_challengeCodeTextBox.Text = string.Empty;
                m_copyChallengeCodeButton.Enabled = false;
                return;
            }

            if (string.IsNullOrEmpty(m_challengeCodeTextBox.Text))
            {
                m_challengeCodeTextBox.Text = LicensingServiceLicenseKey.GenerateChallengeKey();
                m_challengeCodeTextBox.Select();
                m_copyChallengeCodeButton.Enabled = true;
            }
        }

        /// <summary>
        /// The expiry check comes before the lock check, so an expired and locked license shows
        /// only the expiry text; with neither, the red text is hidden.
        /// </summary>
        private void DrawingLicenseValidity()
        {
            if (LocalLicenseKey != null && LicenseExpired())
            {
                m_licenseStatusRedText.Visible = true;
                // The support address from Branding is appended directly to the sentence.
                m_licenseStatusRedText.Text = "License is expired. Please disable evaluation in order to proceed" + global::Talnelio.Common.Branding.Branding.CompanySupportEmail;
                return;
            }

            if (LocalLicenseKey != null && LocalLicenseKey.IsLicenseLocked)
            {
                m_licenseStatusRedText.Visible = true;
                m_licenseStatusRedText.Text = StringDecoder.Decode(35856) + global::Talnelio.Common.Branding.Branding.CompanySupportEmail;
                return;
            }

            m_licenseStatusRedText.Visible = false;
        }

        /// <summary>
        /// Compares against local time, so a license expiring today becomes expired once the clock
        /// passes its ExpirationDate value; callers must ensure the key is not null.
        /// </summary>
        private bool LicenseExpired()
        {
            return (LocalLicenseKey.ExpirationDate < DateTime.Now);
        }

        /// <summary>
        /// Red "No License Installed" without a key; otherwise the key's GeneralLicenseDetails text
        /// in the default colour.
        /// </summary>
        private void DrawingGeneralLicenceDetails()
        {
            if (LocalLicenseKey == null)
            {
                m_productNameLabel.ForeColor = Color.Red;
                m_productNameLabel.Text = "No License Installed";
            }
            else
            {
                m_productNameLabel.ForeColor = Control.DefaultForeColor;
                m_productNameLabel.Text = LocalLicenseKey.GeneralLicenseDetails();
            }
        }

        /// <summary>
        /// Without a key the six column headings are blanked; with one they are restored and store
        /// rows are drawn, InfoStore types into the upper user panels and Network types into the
        /// machine panels.
        /// </summary>
        private void DrawingStoreLicenses()
        {
            if (LocalLicenseKey == null)
            {
                m_usersLabel.Text = string.Empty;
                m_machinesLabel.Text = string.Empty;
                m_usersTotalLabel.Text = string.Empty;
                m_usersRemainingLabel.Text = string.Empty;
                m_machinesTotalLabel.Text = string.Empty;
                m_machinesRemainingLabel.Text = string.Empty;
                return;
            }

            m_usersLabel.Text = "Client";
            m_machinesLabel.Text = StringDecoder.Decode(35783);
            m_usersTotalLabel.Text = StringDecoder.Decode(35806);
            m_machinesTotalLabel.Text = StringDecoder.Decode(35806);
            m_usersRemainingLabel.Text = StringDecoder.Decode(35797);
            m_machinesRemainingLabel.Text = StringDecoder.Decode(35797);
            DrawingInfoStoreLicenses(EStoreType.InfoStore);
            DrawingInfoStoreLicenses(EStoreType.Network);
        }

        /// <summary>
        /// Walks every store license of the given type, reusing its cached label triple when one
        /// exists and has exactly three labels, otherwise creating new ones, then applies the quota
        /// colours.
        /// </summary>
        private void DrawingInfoStoreLicenses(EStoreType type)
        {
            List<Label> labels;
            foreach (var license in LocalLicenseKey.InfoStoreLicenses)
            {
                if (license.InfoStoreDetails.StoreType != type)
                {
                    continue;
                }

                labels = GetExistingStoreLicenseLabels(license);
                if (labels == null || labels.Count != 3)
                {
                    labels = CreateAndFormatStoreLicenseLabels(license, type);
                }

                SetColorForLabels(labels, license);
            }
        }

        /// <summary>
        /// Colours by PercentageRemaining: below 10 and non-zero gives orange, exactly 0 gives red,
        /// and 10 or more leaves ForeColor unchanged. For example 5 becomes orange, 0 red, 40 keeps
        /// its current colour.
        /// </summary>
        private static void SetColorForLabels(IEnumerable<Label> labels, LicensingServiceInfoStoreLicense currentLicense)
        {
            foreach (var label in labels)
            {
                if (currentLicense.PercentageRemaining < 10)
                {
                    if (currentLicense.PercentageRemaining != 0)
                    {
                        label.ForeColor = Color.Orange;
                        continue;
                    }
                    label.ForeColor = Color.Red;
                    continue;
                }
            }
        }

        /// <summary>
        /// Creates one row of three labels and puts each into the panel for its column: name in
        /// column 0, remaining in column 1, total in column 2, choosing the user or machine panels
        /// by store type.
        /// </summary>
        private List<Label> CreateAndFormatStoreLicenseLabels(LicensingServiceInfoStoreLicense license, EStoreType type)
        {
            var modelLabels = new List<Label>(3);

            var labelName = new Label
            {
                AutoSize = true,
                Text = nameOfLicensedAsset(license),
                Padding = new Padding(2),
            };

            if (type == EStoreType.InfoStore)
            {
                m_licenseUserDetailsLabelsPanel.Controls.Add(labelName);
            }
            else
            {
                m_licenseMachineDetailsLabelPanel.Controls.Add(labelName);
            }

            var labelNameValue = new Label
            {
                AutoSize = true,
                Text = getRemaining(license),
                Anchor = AnchorStyles.Right,
                Padding = new Padding(2, 2, 16, 2)
            };

            if (type == EStoreType.InfoStore)
            {
                m_licenseUserDetailsValuesPanel.Controls.Add(labelNameValue);
            }
            else
            {
                m_licenseMachineDetailsValuesPanel.Controls.Add(labelNameValue);
            }

            var labelNameRemaining = new Label()
            {
                AutoSize = true,
                Text = namesOfLicenseatedAsset(license),
                Anchor = AnchorStyles.Right,
                Padding = new Padding(2, 2, 16, 2)
            };

            if (type == EStoreType.InfoStore)
            {
                m_licenseUserDetailsTotalsPanel.Controls.Add(labelNameRemaining);
            }
            else
            {
                m_serialsValuesPanel.Controls.Add(labelNameRemaining);
            }

            // The list order remaining, name, total matters: GetExistingStoreLicenseLabels updates
            // index 0 as the remaining text.
            modelLabels.Add(labelNameValue);
            modelLabels.Add(labelName);
            modelLabels.Add(labelNameRemaining);

            // Indexer assignment replaces any earlier triple stored under the same store name.
            m_dicStoreDetailsAndLabels[license.InfoStoreDetails.FullInfoStoreName] = modelLabels;

            return modelLabels;
        }

        /// <summary>
        /// Returns the total quota, or "Unlimited" when the quota string is the "**NoLimit"
        /// sentinel.
        /// </summary>
        private static string namesOfLicenseatedAsset(LicensingServiceInfoStoreLicense license)
        {
            if (license.TotalSizeQuotaString != "**NoLimit")
            {
                return license.TotalSizeQuotaString;
            }
            return "Unlimited";
        }

        private static string nameOfLicensedAsset(LicensingServiceInfoStoreLicense license)
        {
            return license.InfoStoreDetails.FullName;
        }

        /// <summary>
        /// Returns null when no row exists for the store; otherwise refreshes the remaining text of
        /// the cached row and returns it. The case-insensitive comparison skips the assignment when
        /// only letter case differs.
        /// </summary>
        private List<Label> GetExistingStoreLicenseLabels(LicensingServiceInfoStoreLicense license)
        {
            if (!m_dicStoreDetailsAndLabels.ContainsKey(license.InfoStoreDetails.FullInfoStoreName))
            {
                return null;
            }

            List<Label> modelLabels;
            string textForUserInSettingsTab;

            modelLabels = m_dicStoreDetailsAndLabels[license.InfoStoreDetails.FullInfoStoreName];
            textForUserInSettingsTab = getRemaining(license);
            if (String.Compare(textForUserInSettingsTab, modelLabels[0].Text, true) != 0)
            {
                modelLabels[0].Text = textForUserInSettingsTab;
            }
            return modelLabels;
        }

        /// <summary>
        /// Formats the remaining column: "Unlimited" for the "**NoLimit" sentinel, otherwise
        /// remaining quota, a tab-dash-tab separator and the percentage, for example "40" and 80
        /// give "40\t-\t80".
        /// </summary>
        private static string getRemaining(LicensingServiceInfoStoreLicense license)
        {
            if (license.TotalSizeQuotaString == "**NoLimit")
            {
                return "Unlimited";
            }
            return license.RemainigSizeQuotaString + "\t-\t" + license.PercentageOfOriginalRemaining;
        }

        #endregion

        /// <summary>
        /// Ticking enables the proxy inputs and fills them from the settings file; unticking
        /// disables and empties them. The ProxyAddress, Username, Password and Timeout keys must
        /// exist in the file, since each .Value is read without a null check.
        /// </summary>
        private void m_proxyCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (m_proxyCheckBox.Checked)
            {
                radioButton1.Enabled = true;
                radioButton2.Enabled = true;
                m_proxyAddressTextBox.Enabled = true;
                m_nudTimeOut.Enabled = true;
                m_proxyUserNameTextBox.Enabled = false;
                m_proxyPasswordTextBox.Enabled = false;
                // Checking radioButton1 fires its handler, which clears and disables the
                // credential boxes before the saved values are considered.
                radioButton1.Checked = true;
                m_proxyCheckBox.Checked = true;

                var configuration = AppSettingsSection();

                m_proxyAddressTextBox.Text =
                        configuration.Settings["ProxyAddress"].Value;
                if (!string.IsNullOrEmpty(configuration.Settings["Username"].Value.ToString())
                    && !string.IsNullOrEmpty(configuration.Settings["Password"].Value.ToString()))
                {
                    // Checking radioButton2 fires its handler, which enables the credential boxes
                    // and loads them from the file; the two lines below then set the same values
                    // again.
                    radioButton2.Checked = true;
                    m_proxyUserNameTextBox.Text = configuration.Settings["Username"].Value.ToString();
                    // The password is stored encrypted in the file and decrypted with
                    // Utils.DecryptString before display.
                    m_proxyPasswordTextBox.Text = Utils.DecryptString(configuration.Settings["Password"].Value.ToString());
                }
                else
                {
                    radioButton2.Enabled = true;
                    m_proxyUserNameTextBox.Enabled = false;
                    m_proxyPasswordTextBox.Enabled = false;
                }
                m_nudTimeOut.Text = configuration.Settings["Timeout"].Value.ToString();

                return;

            }
            // Reached only when the box is unticked: every proxy input is disabled and emptied,
            // and both radio buttons are unchecked.
            radioButton1.Enabled = false;
            radioButton2.Enabled = false;
            m_proxyAddressTextBox.Enabled = false;
            m_nudTimeOut.Enabled = false;
            m_proxyUserNameTextBox.Enabled = false;
            m_proxyPasswordTextBox.Enabled = false;

            m_proxyAddressTextBox.Text = "";
            m_proxyUserNameTextBox.Text = "";
            m_proxyPasswordTextBox.Text = "";
            m_nudTimeOut.Text = "";
            radioButton1.Checked = false;
            radioButton2.Checked = false;
        }

        /// <summary>
        /// Validates the credentials when the credential option is chosen, then sends all proxy
        /// fields to the service; success needs both a true return and an empty errorMessage.
        /// </summary>
        private void m_saveProxySettingsButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Blank or whitespace-only credentials are refused with a message and focus moves
                // to the empty box, so no request is sent.
                if (radioButton2.Checked)
                {
                    if (string.IsNullOrWhiteSpace(m_proxyUserNameTextBox.Text))
                    {
                        MessageBox.Show(StringDecoder.Decode(34752), StringDecoder.Decode(34797));
                        m_proxyUserNameTextBox.Focus();
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(m_proxyPasswordTextBox.Text))
                    {
                        MessageBox.Show(StringDecoder.Decode(34704), StringDecoder.Decode(34797));
                        m_proxyPasswordTextBox.Focus();
                        return;
                    }
                }

                string errorMessage = "";
                // UseProxy carries a fixed token when the box is ticked and an empty string
                // otherwise; the tab handler compares the stored value against the same token to
                // restore the ticked state.
                var proxySettingsRequest = new ProxySettingsRequest
                {
                    UseProxy = m_proxyCheckBox.Checked ? StringDecoder.Decode(34746) : "",
                    ProxyAddress = m_proxyAddressTextBox.Text,
                    Username = m_proxyUserNameTextBox.Text,
                    Password = m_proxyPasswordTextBox.Text,
                    Timeout = m_nudTimeOut.Text
                };

                if (LicenseManager.SaveProxySettings(proxySettingsRequest, ref errorMessage) && string.IsNullOrEmpty(errorMessage))
                {
                    MessageBox.Show(StringDecoder.Decode(34721), StringDecoder.Decode(34647));
                    // The green label follows the saved state only after a successful save.
                    if (m_proxyCheckBox.Checked)
                    {
                        m_usingProxyLabel.Show();
                    }
                    else
                    {
                        m_usingProxyLabel.Hide();
                    }
                }
                else
                {
                    MessageBox.Show(StringDecoder.Decode(34655) + errorMessage, StringDecoder.Decode(36392));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringDecoder.Decode(34655) + ex.Message, StringDecoder.Decode(36392));
            }
        }

        /// <summary>
        /// Runs only when the proxy tab is selected and reloads it from the settings file every
        /// time, so edits made elsewhere show up on each visit.
        /// </summary>
        private void m_tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_tabControl.SelectedTab.Text != "Proxy Settings")
            {
                return;
            }

            var configuration = AppSettingsSection();
            // An empty section, as when the settings file does not exist, disables the whole tab
            // after telling the user and writing a log line.
            if (configuration.Settings.Count == 0)
            {
                MessageBox.Show(StringDecoder.Decode(34686), StringDecoder.Decode(36392));
                Log.WriteLine(StringDecoder.Decode(34598), StringDecoder.Decode(34521), Array.Empty<object>());
                DisableControls();
                return;
            }

            m_proxyCheckBox.Enabled = true;
            m_saveProxySettingsButton.Enabled = true;
            // The stored value is lowercased before comparison, so the same token in any letter
            // case counts as using a proxy.
            if (configuration.Settings[StringDecoder.Decode(34534)].Value.ToLower() == StringDecoder.Decode(34746))
            {
                m_usingProxyLabel.Show();
                // Ticking the box fires m_proxyCheckBox_CheckedChanged, which enables the inputs
                // and loads them from the file as well.
                m_proxyCheckBox.Checked = true;
                m_proxyAddressTextBox.Text = configuration.Settings["ProxyAddress"].Value;
                if (!string.IsNullOrEmpty(configuration.Settings["Username"].Value.ToString())
                    && !string.IsNullOrEmpty(configuration.Settings["Password"].Value.ToString()))
                {
                    radioButton2.Checked = true;
                    m_proxyUserNameTextBox.Text = configuration.Settings["Username"].Value.ToString();
                    m_proxyPasswordTextBox.Text = Utils.DecryptString(configuration.Settings["Password"].Value.ToString());
                }
                else
                {
                    radioButton2.Enabled = true;
                    m_proxyUserNameTextBox.Enabled = false;
                    m_proxyPasswordTextBox.Enabled = false;
                }
                m_nudTimeOut.Text = configuration.Settings["Timeout"].Value.ToString();
                return;
            }

            // Proxy not in use: inputs are disabled and the label hidden, but the checkbox stays
            // enabled so the user can turn the proxy on.
            radioButton2.Enabled = false;
            radioButton1.Enabled = false;
            m_proxyAddressTextBox.Enabled = false;
            m_proxyUserNameTextBox.Enabled = false;
            m_proxyPasswordTextBox.Enabled = false;
            m_nudTimeOut.Enabled = false;
            m_usingProxyLabel.Hide();
        }

        /// <summary>
        /// Disables every proxy control, including the checkbox and save button, and hides the
        /// in-use label.
        /// </summary>
        public void DisableControls()
        {
            m_proxyCheckBox.Enabled = false;
            m_saveProxySettingsButton.Enabled = false;
            radioButton2.Enabled = false;
            radioButton1.Enabled = false;
            m_proxyAddressTextBox.Enabled = false;
            m_proxyUserNameTextBox.Enabled = false;
            m_proxyPasswordTextBox.Enabled = false;
            m_nudTimeOut.Enabled = false;
            m_usingProxyLabel.Hide();
        }


        /// <summary>
        /// Opens the appSettings section of a config file under the common application data folder
        /// through a mapped exe configuration, so the file can sit apart from the executable. The
        /// result is null when the section cannot be cast to AppSettingsSection.
        /// </summary>
        public static System.Configuration.AppSettingsSection AppSettingsSection()
        {
            var configPath =

              Path.Combine(
                  Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                  StringDecoder.Decode(34449),
                  StringDecoder.Decode(36833),
                  StringDecoder.Decode(34457));
            var configFile = new ExeConfigurationFileMap { ExeConfigFilename = configPath };
            var tempConfig = ConfigurationManager.OpenMappedExeConfiguration(configFile,
                                                                             ConfigurationUserLevel.None);

            return tempConfig.GetSection("appSettings") as System.Configuration.AppSettingsSection;
        }

        /// <summary>
        /// Selecting the credential option enables and fills both boxes from the file, decrypting
        /// the password; deselecting disables and empties them.
        /// </summary>
        private void radioButton2_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButton2.Checked)
            {
                m_proxyUserNameTextBox.Enabled = true;
                m_proxyPasswordTextBox.Enabled = true;
                var configuration = AppSettingsSection();
                m_proxyUserNameTextBox.Text = configuration.Settings["Username"].Value.ToString();
                m_proxyPasswordTextBox.Text =
                                Utils.DecryptString(configuration.Settings["Password"].Value.ToString());
                return;
            }


            m_proxyUserNameTextBox.Enabled = false;
            m_proxyPasswordTextBox.Enabled = false;
            m_proxyUserNameTextBox.Text = "";
            m_proxyPasswordTextBox.Text = "";
        }

        /// <summary>
        /// Selecting the option without credentials disables and empties the credential boxes;
        /// deselection is left to radioButton2's handler, which fires when the other button in the
        /// group is checked.
        /// </summary>
        private void radioButton1_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButton1.Checked)
            {
                m_proxyUserNameTextBox.Enabled = false;

                m_proxyPasswordTextBox.Enabled = false;
                m_proxyUserNameTextBox.Text = "";
                m_proxyPasswordTextBox.Text = "";
            }
        }
    }
}

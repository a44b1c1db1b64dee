/*
 * A settings dialog for a remote service: it reads endpoint addresses, TCP ports, send and receive
 * timeouts, three delay values and a logging level from the service's config through AppManager,
 * and writes them back when closed with OK. The constructor builds the controls and fills the port
 * boxes. The Load handler then fills the address boxes, timeouts, delays and logging level.
 * FormClosing validates both addresses, cancelling the close on the first failed check, then
 * writes every setting and asks for a service restart if anything changed. Reading and writing are
 * both skipped when AppManager.ApplicationExePath is empty.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Talnelio.Common.MessageBoxes;
using Talnelio.Common.Branding;

namespace Talnelio.Common.SettingsManager
{
    public class RemoteServiceSetting : Form
    {
        //Service contract names to retrieve binding and endpoint information from the application config file
        const string licensingcontractName = "Talnelio.Common.SPS2007LicenseService.ILicensingService";
        const string linkresolvercontractName = "Talnelio.Common.SPS2007LinkResolverService.ILinkResolverService";

        /// <summary>
        /// InitializeComponent must run first, because ReadPortNumber writes into the port text
        /// boxes that it creates.
        /// </summary>
        public RemoteServiceSetting()
        {
            InitializeComponent();
            this.Icon = Talnelio.Common.Branding.Branding.WindowsIcon;
            // This runs before the Load event, so the address text boxes are still empty when
            // ReadPortNumber passes their text on.
            ReadPortNumber();
         }

        /// <summary>
        /// The button's DialogResult property, set to Cancel in InitializeComponent, gives the form
        /// the result that FormClosing checks; closing alone saves nothing.
        /// </summary>
        private void cancelButton_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The button carries DialogResult.OK, which is the only result that makes FormClosing
        /// validate and save.
        /// </summary>
        private void OkButton_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /***********************************************************************************************************
         * Updates the remote service App config file with the new settings
         ***********************************************************************************************************/
        private void RSConfigurationTool_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancel, Escape (the form's CancelButton) and the title-bar close all leave the
            // config file untouched.
            if (DialogResult != DialogResult.OK)
                return;

            string lservice = lserviceAddressTextBox.Text;
            string lrservice = lrserviceAddressTextBox.Text;
            // Each TimeSpan is built from hours, minutes and seconds, e.g. 1, 30, 0 gives
            // 01:30:00; the hour controls allow up to 24.
            TimeSpan receivetimeout = new TimeSpan(decimal.ToInt32(hourreceiveNumericUpDown.Value), decimal.ToInt32(minutereceiveNumericUpDown.Value), decimal.ToInt32(secondreceiveNumericUpDown.Value));
            TimeSpan sendtimeout = new TimeSpan(decimal.ToInt32(hoursentNumericUpDown.Value), decimal.ToInt32(minutesentNumericUpDown.Value), decimal.ToInt32(secondsentNumericUpDown.Value));

            // The checks run in order and the first failure sets e.Cancel, so the dialog stays
            // open for correction. Because of short-circuit ||, the second address is not checked
            // when the first one fails.
            if (AppManager.IsAddressNullOrEmpty(lservice, lrservice, this))
            {
                e.Cancel = true;
            }
            else if (AppManager.CheckWhiteSpace(lservice, this) || AppManager.CheckWhiteSpace(lrservice, this))
            {
                e.Cancel = true;
            }
            else if (AppManager.CheckAddressForNumber(lservice, this) || AppManager.CheckAddressForNumber(lrservice, this))
            {
                e.Cancel = true;
            }
            else if (!AppManager.AddressIsValidMachineName(lservice, this) || !AppManager.AddressIsValidMachineName(lrservice, this))
            {
                e.Cancel = true;
            }
            else
            {
                // If no radio button is checked, Normal is saved, matching the fallback in
                // AssignLogLevel.
                LogLevel LoggingLevel;

                if (radioButtonLow.Checked)
                    LoggingLevel = LogLevel.Low;
                else if (radioButtonNormal.Checked)
                    LoggingLevel = LogLevel.Normal;
                else if (radioButtonHigh.Checked)
                    LoggingLevel = LogLevel.High;
                else if (radioButtonDebug.Checked)
                    LoggingLevel = LogLevel.Debug;
                else
                    LoggingLevel = LogLevel.Normal;


                // The decimal control values go straight to AppManager, and the result is stored
                // as text in the app settings.
                string updatedelay = AppManager.ConvertToMillisecond(numericUpDownMinUpdate.Value, numericUpDownSecUpdate.Value, numericUpDownMillisecUpdate.Value).ToString();
                string uploaddelay = AppManager.ConvertToMillisecond(numericUpDownMinUpload.Value, numericUpDownSecUpload.Value, numericUpDownMillisecUpload.Value).ToString();
                string listreadbackdelay = AppManager.ConvertToMillisecond(numericUpDownMinListreadback.Value, numericUpDownSecListreadback.Value, numericUpDownMillisecListreadback.Value).ToString();
                try
                {
                    // The finally block restores the cursor even if a config update throws; the
                    // exception itself is not caught here and leaves FormClosing.
                    Cursor.Current = Cursors.WaitCursor;
                    bool isLicAddressChanged = false;
                    bool isLinkResAddressChanged = false;
                    bool isTimeoutChanged = false;
                    // One flag is shared by reference across all four UpdateAppSetting calls, and
                    // isTimeoutChanged across both timeout calls.
                    bool isAppConfigSettingChanged_Success = false;

                    // With no executable path, nothing is written and every flag stays false, so
                    // the form closes silently.
                    if (!string.IsNullOrEmpty(AppManager.ApplicationExePath))
                    {
                        //Update the endpoint addresses
                        AppManager.UpdateAddressConfiguration(licensingcontractName, lservice, this, ref isLicAddressChanged, LicenseTCPPort.Text.ToString());
                        AppManager.UpdateAddressConfiguration(linkresolvercontractName, lrservice, this, ref isLinkResAddressChanged, LinkResolverTCPPort.Text.ToString());

                        //Update the timeout value
                        AppManager.UpdateTimeoutConfiguration(receivetimeout, sendtimeout, this, "netTcpBindingLS_SPRemote", ref isTimeoutChanged);
                        AppManager.UpdateTimeoutConfiguration(receivetimeout, sendtimeout, this, "netTcpBindingLR_SPRemote", ref isTimeoutChanged);

                        //Update the delay time and Log LvL settings
                        AppManager.UpdateAppSetting(updatedelay, "UpdateDelay", this, ref isAppConfigSettingChanged_Success);
                        AppManager.UpdateAppSetting(uploaddelay, "UploadDelay", this, ref isAppConfigSettingChanged_Success);
                        AppManager.UpdateAppSetting(listreadbackdelay, "ListReadBackDelay", this, ref isAppConfigSettingChanged_Success);
                        AppManager.UpdateAppSetting(LoggingLevel.ToString(), "LoggingLevel", this, ref isAppConfigSettingChanged_Success);

                    }
                    // The restart notice appears if any of the four flags came back true.
                    if (isLicAddressChanged | isLinkResAddressChanged | isTimeoutChanged | isAppConfigSettingChanged_Success)
                    {
                        MessageBoxManager.Instance.Show(this, "Application config file has been altered for the remote service.\r\n" +
                                        "In order for the changes to take place you need to stop and restart the remote service " +
                                        "('Talnelio Deployer Remote Service').", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Runs after the constructor, so the port boxes are already filled when the remaining
        /// settings are loaded here.
        /// </summary>
        private void RSConfigurationTool_Load(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(AppManager.ApplicationExePath))
            {
                string lservice = AppManager.GetAddressConfiguration(licensingcontractName, this);
                // A null or empty address from the config shows as an empty box.
                lserviceAddressTextBox.Text = !string.IsNullOrEmpty(lservice) ? lservice : string.Empty;

                string lrservice = AppManager.GetAddressConfiguration(linkresolvercontractName, this);
                lrserviceAddressTextBox.Text = !string.IsNullOrEmpty(lrservice) ? lrservice : string.Empty;

                // Index 0 of the returned array is the receive timeout and index 1 the send
                // timeout, as AssignTimeout uses them.
                AssignTimeout(AppManager.GetTimeoutConfiguration("netTcpBindingLS_SPRemote", this));
                AssignDelayTime(AppManager.GetDelayTime("UpdateDelay", this), "UpdateDelay");
                AssignDelayTime(AppManager.GetDelayTime("UploadDelay", this), "UploadDelay");
                AssignDelayTime(AppManager.GetDelayTime("ListReadBackDelay", this), "ListReadBackDelay");
                AssignLogLevel(AppManager.GetLoggingLevel(this));
            }
        }

        /// <summary>
        /// Errors are logged rather than shown, which leaves the port box that failed unchanged.
        /// The ref flags filled by AppManager are not used afterwards.
        /// </summary>
        public void ReadPortNumber()
        {
            try
            {
                string lservice = lserviceAddressTextBox.Text;
                string lrservice = lrserviceAddressTextBox.Text;
                bool blFlag = false;
                bool bl = false;
                LicenseTCPPort.Text = AppManager.ReadPortConfiguration(licensingcontractName, lservice, this, ref blFlag).ToString();
                LinkResolverTCPPort.Text = AppManager.ReadPortConfiguration(linkresolvercontractName, lrservice, this, ref bl).ToString();
            }
            catch (Exception ex)
            {
                Log.WriteLine("Error occured while accessing/reading file." + ex.Message.ToString(), ex);
            }
        }

        /// <summary>
        /// Checking one radio button clears the others in groupBoxLoggingLevel. Any unrecognised
        /// level selects Normal.
        /// </summary>
        private void AssignLogLevel(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Low:
                    radioButtonLow.Checked = true;
                    break;
                case LogLevel.Normal:
                    radioButtonNormal.Checked = true;
                    break;
                case LogLevel.High:
                    radioButtonHigh.Checked = true;
                    break;
                case LogLevel.Debug:
                    radioButtonDebug.Checked = true;
                    break;
                default:
                    radioButtonNormal.Checked = true;
                    break;
            }
        }

        /// <summary>
        /// A null array leaves the timeout controls at their initial values. Only the Hours,
        /// Minutes and Seconds components are shown, so any Days part of the TimeSpan has no
        /// control.
        /// </summary>
        private void AssignTimeout(TimeSpan[] timeout)
        {

            if (timeout != null)
            {
                hourreceiveNumericUpDown.Value = timeout[0].Hours;
                minutereceiveNumericUpDown.Value = timeout[0].Minutes;
                secondreceiveNumericUpDown.Value = timeout[0].Seconds;
                hoursentNumericUpDown.Value = timeout[1].Hours;
                minutesentNumericUpDown.Value = timeout[1].Minutes;
                secondsentNumericUpDown.Value = timeout[1].Seconds; ;
            }
                
        }

        /// <summary>
        /// A delay of -1 leaves the controls as they are. DelayString picks which row of controls
        /// gets the split value, and an unknown key changes nothing.
        /// </summary>
        private void AssignDelayTime(int DelayInt,string DelayString)
        {
            if (DelayInt != -1)
            {
                int minute;
                int second;
                int millisecond;
                
                // The minute controls accept 0 to 60, seconds 0 to 59 and milliseconds 0 to 999.
                AppManager.ConvertToMinuteSecondFormat(DelayInt, out minute, out second,out millisecond);

                if (DelayString.Equals("UpdateDelay"))
                {
                    numericUpDownMinUpdate.Value = minute;
                    numericUpDownSecUpdate.Value = second;
                    numericUpDownMillisecUpdate.Value = millisecond;
                }
                    
                else if (DelayString.Equals("UploadDelay"))
                {
                    numericUpDownMinUpload.Value = minute;
                    numericUpDownSecUpload.Value = second;
                    numericUpDownMillisecUpload.Value = millisecond;
                }
                else if (DelayString.Equals("ListReadBackDelay"))
                {
                    numericUpDownMinListreadback.Value = minute;
                    numericUpDownSecListreadback.Value = second;
                    numericUpDownMillisecListreadback.Value = millisecond;
                }

            }
        }

        /// <summary>
        /// Setting Handled for any key that is neither a digit nor a control character (such as
        /// Backspace) drops it from the text box.
        /// </summary>
        private void LicenseTCPPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!(char.IsControl(e.KeyChar) || char.IsDigit(e.KeyChar)))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same digit-only filter as LicenseTCPPort_KeyPress, applied to the link resolver port
        /// box.
        /// </summary>
        private void LinkResolverTCPPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!(char.IsControl(e.KeyChar) || char.IsDigit(e.KeyChar)))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lserviceAddressLabel = new System.Windows.Forms.Label();
            this.lserviceAddressTextBox = new System.Windows.Forms.TextBox();
            this.lrserviceAddressLabel = new System.Windows.Forms.Label();
            this.lrserviceAddressTextBox = new System.Windows.Forms.TextBox();
            this.receiveTimeoutLabel = new System.Windows.Forms.Label();
            this.sendTimeoutLabel = new System.Windows.Forms.Label();
            this.hourreceiveNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.minutereceiveNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.secondreceiveNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.hoursentNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.minutesentNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.secondsentNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.hourLabel = new System.Windows.Forms.Label();
            this.minuteLabel = new System.Windows.Forms.Label();
            this.secondLabel = new System.Windows.Forms.Label();
            this.addressGroupBox = new System.Windows.Forms.GroupBox();
            this.LinkResolverTCPPort = new System.Windows.Forms.TextBox();
            this.LicenseTCPPort = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.timeoutGroupBox = new System.Windows.Forms.GroupBox();
            this.OkButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.numericUpDownMillisecListreadback = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownSecListreadback = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownMinListreadback = new System.Windows.Forms.NumericUpDown();
            this.listreadbackLabel = new System.Windows.Forms.Label();
            this.numericUpDownSecUpdate = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownMinUpdate = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownSecUpload = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownMinUpload = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.numericUpDownMillisecUpload = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownMillisecUpdate = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBoxLoggingLevel = new System.Windows.Forms.GroupBox();
            this.radioButtonDebug = new System.Windows.Forms.RadioButton();
            this.radioButtonHigh = new System.Windows.Forms.RadioButton();
            this.radioButtonNormal = new System.Windows.Forms.RadioButton();
            this.radioButtonLow = new System.Windows.Forms.RadioButton();
            ((System.ComponentModel.ISupportInitialize)(this.hourreceiveNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.minutereceiveNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.secondreceiveNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hoursentNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.minutesentNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.secondsentNumericUpDown)).BeginInit();
            this.addressGroupBox.SuspendLayout();
            this.timeoutGroupBox.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMillisecListreadback)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownSecListreadback)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMinListreadback)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownSecUpdate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMinUpdate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownSecUpload)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMinUpload)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMillisecUpload)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMillisecUpdate)).BeginInit();
            this.groupBoxLoggingLevel.SuspendLayout();
            this.SuspendLayout();
            // 
            // lserviceAddressLabel
            // 
            this.lserviceAddressLabel.AutoSize = true;
            this.lserviceAddressLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.lserviceAddressLabel.Location = new System.Drawing.Point(10, 28);
            this.lserviceAddressLabel.Name = "lserviceAddressLabel";
            this.lserviceAddressLabel.Size = new System.Drawing.Size(94, 13);
            this.lserviceAddressLabel.TabIndex = 0;
            this.lserviceAddressLabel.Text = "Licensing Service:";
            // 
            // lserviceAddressTextBox
            // 
            this.lserviceAddressTextBox.Location = new System.Drawing.Point(139, 25);
            this.lserviceAddressTextBox.Name = "lserviceAddressTextBox";
            this.lserviceAddressTextBox.Size = new System.Drawing.Size(104, 20);
            this.lserviceAddressTextBox.TabIndex = 0;
            // 
            // lrserviceAddressLabel
            // 
            this.lrserviceAddressLabel.AutoSize = true;
            this.lrserviceAddressLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.lrserviceAddressLabel.Location = new System.Drawing.Point(10, 59);
            this.lrserviceAddressLabel.Name = "lrserviceAddressLabel";
            this.lrserviceAddressLabel.Size = new System.Drawing.Size(114, 13);
            this.lrserviceAddressLabel.TabIndex = 0;
            this.lrserviceAddressLabel.Text = "Link Resolver Service:";
            // 
            // lrserviceAddressTextBox
            // 
            this.lrserviceAddressTextBox.Location = new System.Drawing.Point(139, 56);
            this.lrserviceAddressTextBox.Name = "lrserviceAddressTextBox";
            this.lrserviceAddressTextBox.Size = new System.Drawing.Size(104, 20);
            this.lrserviceAddressTextBox.TabIndex = 1;
            // 
            // receiveTimeoutLabel
            // 
            this.receiveTimeoutLabel.AutoSize = true;
            this.receiveTimeoutLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.receiveTimeoutLabel.Location = new System.Drawing.Point(10, 26);
            this.receiveTimeoutLabel.Name = "receiveTimeoutLabel";
            this.receiveTimeoutLabel.Size = new System.Drawing.Size(87, 13);
            this.receiveTimeoutLabel.TabIndex = 0;
            this.receiveTimeoutLabel.Text = "Receive timeout:";
            // 
            // sendTimeoutLabel
            // 
            this.sendTimeoutLabel.AutoSize = true;
            this.sendTimeoutLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.sendTimeoutLabel.Location = new System.Drawing.Point(10, 57);
            this.sendTimeoutLabel.Name = "sendTimeoutLabel";
            this.sendTimeoutLabel.Size = new System.Drawing.Size(72, 13);
            this.sendTimeoutLabel.TabIndex = 0;
            this.sendTimeoutLabel.Text = "Send timeout:";
            // 
            // hourreceiveNumericUpDown
            // 
            this.hourreceiveNumericUpDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.hourreceiveNumericUpDown.Location = new System.Drawing.Point(138, 23);
            this.hourreceiveNumericUpDown.Maximum = new decimal(new int[] {
            24,
            0,
            0,
            0});
            this.hourreceiveNumericUpDown.Name = "hourreceiveNumericUpDown";
            this.hourreceiveNumericUpDown.Size = new System.Drawing.Size(44, 20);
            this.hourreceiveNumericUpDown.TabIndex = 2;
            this.hourreceiveNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // minutereceiveNumericUpDown
            // 
            this.minutereceiveNumericUpDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.minutereceiveNumericUpDown.Location = new System.Drawing.Point(199, 23);
            this.minutereceiveNumericUpDown.Maximum = new decimal(new int[] {
            59,
            0,
            0,
            0});
            this.minutereceiveNumericUpDown.Name = "minutereceiveNumericUpDown";
            this.minutereceiveNumericUpDown.Size = new System.Drawing.Size(44, 20);
            this.minutereceiveNumericUpDown.TabIndex = 3;
            this.minutereceiveNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // secondreceiveNumericUpDown
            // 
            this.secondreceiveNumericUpDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.secondreceiveNumericUpDown.Location = new System.Drawing.Point(260, 23);
            this.secondreceiveNumericUpDown.Maximum = new decimal(new int[] {
            59,
            0,
            0,
            0});
            this.secondreceiveNumericUpDown.Name = "secondreceiveNumericUpDown";
            this.secondreceiveNumericUpDown.Size = new System.Drawing.Size(44, 20);
            this.secondreceiveNumericUpDown.TabIndex = 4;
            this.secondreceiveNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // hoursentNumericUpDown
            // 
            this.hoursentNumericUpDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.hoursentNumericUpDown.Location = new System.Drawing.Point(138, 54);
            this.hoursentNumericUpDown.Maximum = new decimal(new int[] {
            24,
            0,
            0,
            0});
            this.hoursentNumericUpDown.Name = "hoursentNumericUpDown";
            this.hoursentNumericUpDown.Size = new System.Drawing.Size(44, 20);
            this.hoursentNumericUpDown.TabIndex = 5;
            this.hoursentNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // minutesentNumericUpDown
            // 
            this.minutesentNumericUpDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.minutesentNumericUpDown.Location = new System.Drawing.Point(199, 54);
            this.minutesentNumericUpDown.Maximum = new decimal(new int[] {
            59,
            0,
            0,
            0});
            this.minutesentNumericUpDown.Name = "minutesentNumericUpDown";
            this.minutesentNumericUpDown.Size = new System.Drawing.Size(44, 20);
            this.minutesentNumericUpDown.TabIndex = 6;
            this.minutesentNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // secondsentNumericUpDown
            // 
            this.secondsentNumericUpDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.secondsentNumericUpDown.Location = new System.Drawing.Point(260, 54);
            this.secondsentNumericUpDown.Maximum = new decimal(new int[] {
            59,
            0,
            0,
            0});
            this.secondsentNumericUpDown.Name = "secondsentNumericUpDown";
            this.secondsentNumericUpDown.Size = new System.Drawing.Size(44, 20);
            this.secondsentNumericUpDown.TabIndex = 7;
            this.secondsentNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // hourLabel
            // 
            this.hourLabel.AutoSize = true;
            this.hourLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.hourLabel.Location = new System.Drawing.Point(135, 10);
            this.hourLabel.Name = "hourLabel";
            this.hourLabel.Size = new System.Drawing.Size(29, 13);
            this.hourLabel.TabIndex = 0;
            this.hourLabel.Text = "Hour";
            // 
            // minuteLabel
            // 
            this.minuteLabel.AutoSize = true;
            this.minuteLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.minuteLabel.Location = new System.Drawing.Point(196, 10);
            this.minuteLabel.Name = "minuteLabel";
            this.minuteLabel.Size = new System.Drawing.Size(39, 13);
            this.minuteLabel.TabIndex = 0;
            this.minuteLabel.Text = "Minute";
            // 
            // secondLabel
            // 
            this.secondLabel.AutoSize = true;
            this.secondLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.secondLabel.Location = new System.Drawing.Point(257, 10);
            this.secondLabel.Name = "secondLabel";
            this.secondLabel.Size = new System.Drawing.Size(43, 13);
            this.secondLabel.TabIndex = 0;
            this.secondLabel.Text = "Second";
            // 
            // addressGroupBox
            // 
            this.addressGroupBox.Controls.Add(this.LinkResolverTCPPort);
            this.addressGroupBox.Controls.Add(this.LicenseTCPPort);
            this.addressGroupBox.Controls.Add(this.label11);
            this.addressGroupBox.Controls.Add(this.label10);
            this.addressGroupBox.Controls.Add(this.lserviceAddressLabel);
            this.addressGroupBox.Controls.Add(this.lserviceAddressTextBox);
            this.addressGroupBox.Controls.Add(this.lrserviceAddressLabel);
            this.addressGroupBox.Controls.Add(this.lrserviceAddressTextBox);
            this.addressGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.addressGroupBox.Location = new System.Drawing.Point(9, 10);
            this.addressGroupBox.Name = "addressGroupBox";
            this.addressGroupBox.Size = new System.Drawing.Size(317, 85);
            this.addressGroupBox.TabIndex = 0;
            this.addressGroupBox.TabStop = false;
            this.addressGroupBox.Text = "Address";
            // 
            // LinkResolverTCPPort
            // 
            this.LinkResolverTCPPort.Location = new System.Drawing.Point(254, 56);
            this.LinkResolverTCPPort.Name = "LinkResolverTCPPort";
            this.LinkResolverTCPPort.Size = new System.Drawing.Size(54, 20);
            this.LinkResolverTCPPort.TabIndex = 11;
            this.LinkResolverTCPPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.LinkResolverTCPPort_KeyPress);
            // 
            // LicenseTCPPort
            // 
            this.LicenseTCPPort.Location = new System.Drawing.Point(254, 25);
            this.LicenseTCPPort.Name = "LicenseTCPPort";
            this.LicenseTCPPort.Size = new System.Drawing.Size(54, 20);
            this.LicenseTCPPort.TabIndex = 10;
            this.LicenseTCPPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.LicenseTCPPort_KeyPress);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(258, 9);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(50, 13);
            this.label11.TabIndex = 9;
            this.label11.Text = "TCP Port";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(156, 9);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(79, 13);
            this.label10.TabIndex = 8;
            this.label10.Text = "Server Address";
            // 
            // timeoutGroupBox
            // 
            this.timeoutGroupBox.Controls.Add(this.hourLabel);
            this.timeoutGroupBox.Controls.Add(this.minuteLabel);
            this.timeoutGroupBox.Controls.Add(this.secondLabel);
            this.timeoutGroupBox.Controls.Add(this.receiveTimeoutLabel);
            this.timeoutGroupBox.Controls.Add(this.hourreceiveNumericUpDown);
            this.timeoutGroupBox.Controls.Add(this.minutereceiveNumericUpDown);
            this.timeoutGroupBox.Controls.Add(this.secondreceiveNumericUpDown);
            this.timeoutGroupBox.Controls.Add(this.sendTimeoutLabel);
            this.timeoutGroupBox.Controls.Add(this.hoursentNumericUpDown);
            this.timeoutGroupBox.Controls.Add(this.minutesentNumericUpDown);
            this.timeoutGroupBox.Controls.Add(this.secondsentNumericUpDown);
            this.timeoutGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.timeoutGroupBox.Location = new System.Drawing.Point(9, 98);
            this.timeoutGroupBox.Name = "timeoutGroupBox";
            this.timeoutGroupBox.Size = new System.Drawing.Size(317, 85);
            this.timeoutGroupBox.TabIndex = 1;
            this.timeoutGroupBox.TabStop = false;
            this.timeoutGroupBox.Text = "Service Timeouts";
            // 
            // OkButton
            // 
            this.OkButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OkButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.OkButton.Location = new System.Drawing.Point(148, 428);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size(75, 23);
            this.OkButton.TabIndex = 14;
            this.OkButton.Text = "OK";
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.cancelButton.Location = new System.Drawing.Point(251, 428);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 15;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.numericUpDownMillisecListreadback);
            this.groupBox1.Controls.Add(this.numericUpDownSecListreadback);
            this.groupBox1.Controls.Add(this.numericUpDownMinListreadback);
            this.groupBox1.Controls.Add(this.listreadbackLabel);
            this.groupBox1.Controls.Add(this.numericUpDownSecUpdate);
            this.groupBox1.Controls.Add(this.numericUpDownMinUpdate);
            this.groupBox1.Controls.Add(this.numericUpDownSecUpload);
            this.groupBox1.Controls.Add(this.numericUpDownMinUpload);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.numericUpDownMillisecUpload);
            this.groupBox1.Controls.Add(this.numericUpDownMillisecUpdate);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.groupBox1.Location = new System.Drawing.Point(9, 187);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(318, 115);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Delays";
            // 
            // numericUpDownMillisecListreadback
            // 
            this.numericUpDownMillisecListreadback.Location = new System.Drawing.Point(260, 85);
            this.numericUpDownMillisecListreadback.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.numericUpDownMillisecListreadback.Name = "numericUpDownMillisecListreadback";
            this.numericUpDownMillisecListreadback.Size = new System.Drawing.Size(44, 20);
            this.numericUpDownMillisecListreadback.TabIndex = 16;
            this.numericUpDownMillisecListreadback.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // numericUpDownSecListreadback
            // 
            this.numericUpDownSecListreadback.Location = new System.Drawing.Point(199, 85);
            this.numericUpDownSecListreadback.Maximum = new decimal(new int[] {
            59,
            0,
            0,
            0});
            this.numericUpDownSecListreadback.Name = "numericUpDownSecListreadback";
            this.numericUpDownSecListreadback.Size = new System.Drawing.Size(44, 20);
            this.numericUpDownSecListreadback.TabIndex = 15;
            this.numericUpDownSecListreadback.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // numericUpDownMinListreadback
            // 
            this.numericUpDownMinListreadback.Location = new System.Drawing.Point(138, 85);
            this.numericUpDownMinListreadback.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.numericUpDownMinListreadback.Name = "numericUpDownMinListreadback";
            this.numericUpDownMinListreadback.Size = new System.Drawing.Size(44, 20);
            this.numericUpDownMinListreadback.TabIndex = 14;
            this.numericUpDownMinListreadback.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // listreadbackLabel
            // 
            this.listreadbackLabel.AutoSize = true;
            this.listreadbackLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.listreadbackLabel.Location = new System.Drawing.Point(10, 88);
            this.listreadbackLabel.Name = "listreadbackLabel";
            this.listreadbackLabel.Size = new System.Drawing.Size(99, 13);
            this.listreadbackLabel.TabIndex = 0;
            this.listreadbackLabel.Text = "List read back time:";
            // 
            // numericUpDownSecUpdate
            // 
            this.numericUpDownSecUpdate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.numericUpDownSecUpdate.Location = new System.Drawing.Point(199, 54);
            this.numericUpDownSecUpdate.Maximum = new decimal(new int[] {
            59,
            0,
            0,
            0});
            this.numericUpDownSecUpdate.Name = "numericUpDownSecUpdate";
            this.numericUpDownSecUpdate.Size = new System.Drawing.Size(44, 20);
            this.numericUpDownSecUpdate.TabIndex = 12;
            this.numericUpDownSecUpdate.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // numericUpDownMinUpdate
            // 
            this.numericUpDownMinUpdate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.numericUpDownMinUpdate.Location = new System.Drawing.Point(138, 54);
            this.numericUpDownMinUpdate.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.numericUpDownMinUpdate.Name = "numericUpDownMinUpdate";
            this.numericUpDownMinUpdate.Size = new System.Drawing.Size(44, 20);
            this.numericUpDownMinUpdate.TabIndex = 11;
            this.numericUpDownMinUpdate.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // numericUpDownSecUpload
            // 
            this.numericUpDownSecUpload.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.numericUpDownSecUpload.Location = new System.Drawing.Point(199, 23);
            this.numericUpDownSecUpload.Maximum = new decimal(new int[] {
            59,
            0,
            0,
            0});
            this.numericUpDownSecUpload.Name = "numericUpDownSecUpload";
            this.numericUpDownSecUpload.Size = new System.Drawing.Size(44, 20);
            this.numericUpDownSecUpload.TabIndex = 9;
            this.numericUpDownSecUpload.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // numericUpDownMinUpload
            // 
            this.numericUpDownMinUpload.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.numericUpDownMinUpload.Location = new System.Drawing.Point(138, 23);
            this.numericUpDownMinUpload.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.numericUpDownMinUpload.Name = "numericUpDownMinUpload";
            this.numericUpDownMinUpload.Size = new System.Drawing.Size(44, 20);
            this.numericUpDownMinUpload.TabIndex = 8;
            this.numericUpDownMinUpload.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
            this.label4.Location = new System.Drawing.Point(196, 10);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(43, 13);
            this.label4.TabIndex = 0;
            this.label4.Text = "Second";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
            this.label3.Location = new System.Drawing.Point(135, 10);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(39, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "Minute";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
            this.label5.Location = new System.Drawing.Point(257, 10);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(48, 13);
            this.label5.TabIndex = 0;
            this.label5.Text = "Milli Sec.";
            // 
            // numericUpDownMillisecUpload
            // 
            this.numericUpDownMillisecUpload.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.numericUpDownMillisecUpload.Location = new System.Drawing.Point(260, 23);
            this.numericUpDownMillisecUpload.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.numericUpDownMillisecUpload.Name = "numericUpDownMillisecUpload";
            this.numericUpDownMillisecUpload.Size = new System.Drawing.Size(44, 20);
            this.numericUpDownMillisecUpload.TabIndex = 10;
            this.numericUpDownMillisecUpload.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // numericUpDownMillisecUpdate
            // 
            this.numericUpDownMillisecUpdate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.numericUpDownMillisecUpdate.Location = new System.Drawing.Point(260, 54);
            this.numericUpDownMillisecUpdate.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.numericUpDownMillisecUpdate.Name = "numericUpDownMillisecUpdate";
            this.numericUpDownMillisecUpdate.Size = new System.Drawing.Size(44, 20);
            this.numericUpDownMillisecUpdate.TabIndex = 13;
            this.numericUpDownMillisecUpdate.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.label2.Location = new System.Drawing.Point(10, 26);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(110, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Post upload wait time:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.label1.Location = new System.Drawing.Point(10, 57);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(111, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Post update wait time:";
            // 
            // groupBoxLoggingLevel
            // 
            this.groupBoxLoggingLevel.Controls.Add(this.radioButtonDebug);
            this.groupBoxLoggingLevel.Controls.Add(this.radioButtonHigh);
            this.groupBoxLoggingLevel.Controls.Add(this.radioButtonNormal);
            this.groupBoxLoggingLevel.Controls.Add(this.radioButtonLow);
            this.groupBoxLoggingLevel.Location = new System.Drawing.Point(9, 306);
            this.groupBoxLoggingLevel.Name = "groupBoxLoggingLevel";
            this.groupBoxLoggingLevel.Size = new System.Drawing.Size(318, 115);
            this.groupBoxLoggingLevel.TabIndex = 0;
            this.groupBoxLoggingLevel.TabStop = false;
            this.groupBoxLoggingLevel.Text = "Logging Level";
            // 
            // radioButtonDebug
            // 
            this.radioButtonDebug.AutoSize = true;
            this.radioButtonDebug.Location = new System.Drawing.Point(10, 92);
            this.radioButtonDebug.Name = "radioButtonDebug";
            this.radioButtonDebug.Size = new System.Drawing.Size(57, 17);
            this.radioButtonDebug.TabIndex = 3;
            this.radioButtonDebug.TabStop = true;
            this.radioButtonDebug.Text = "Debug";
            this.radioButtonDebug.UseVisualStyleBackColor = true;
            // 
            // radioButtonHigh
            // 
            this.radioButtonHigh.AutoSize = true;
            this.radioButtonHigh.Location = new System.Drawing.Point(10, 68);
            this.radioButtonHigh.Name = "radioButtonHigh";
            this.radioButtonHigh.Size = new System.Drawing.Size(47, 17);
            this.radioButtonHigh.TabIndex = 2;
            this.radioButtonHigh.TabStop = true;
            this.radioButtonHigh.Text = "High";
            this.radioButtonHigh.UseVisualStyleBackColor = true;
            // 
            // radioButtonNormal
            // 
            this.radioButtonNormal.AutoSize = true;
            this.radioButtonNormal.Location = new System.Drawing.Point(10, 44);
            this.radioButtonNormal.Name = "radioButtonNormal";
            this.radioButtonNormal.Size = new System.Drawing.Size(58, 17);
            this.radioButtonNormal.TabIndex = 1;
            this.radioButtonNormal.TabStop = true;
            this.radioButtonNormal.Text = "Normal";
            this.radioButtonNormal.UseVisualStyleBackColor = true;
            // 
            // radioButtonLow
            // 
            this.radioButtonLow.AutoSize = true;
            this.radioButtonLow.Location = new System.Drawing.Point(10, 20);
            this.radioButtonLow.Name = "radioButtonLow";
            this.radioButtonLow.Size = new System.Drawing.Size(45, 17);
            this.radioButtonLow.TabIndex = 0;
            this.radioButtonLow.TabStop = true;
            this.radioButtonLow.Text = "Low";
            this.radioButtonLow.UseVisualStyleBackColor = true;
            // 
            // RemoteServiceSetting
            // 
            this.AcceptButton = this.OkButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(338, 457);
            this.Controls.Add(this.groupBoxLoggingLevel);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.addressGroupBox);
            this.Controls.Add(this.timeoutGroupBox);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RSConfigurationTool";
            this.Text = "Talnelio Deployer Services Settings";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.RSConfigurationTool_FormClosing);
            this.Load += new System.EventHandler(this.RSConfigurationTool_Load);
            ((System.ComponentModel.ISupportInitialize)(this.hourreceiveNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.minutereceiveNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.secondreceiveNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hoursentNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.minutesentNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.secondsentNumericUpDown)).EndInit();
            this.addressGroupBox.ResumeLayout(false);
            this.addressGroupBox.PerformLayout();
            this.timeoutGroupBox.ResumeLayout(false);
            this.timeoutGroupBox.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMillisecListreadback)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownSecListreadback)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMinListreadback)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownSecUpdate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMinUpdate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownSecUpload)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMinUpload)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMillisecUpload)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMillisecUpdate)).EndInit();
            this.groupBoxLoggingLevel.ResumeLayout(false);
            this.groupBoxLoggingLevel.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.Label sendTimeoutLabel;
        private System.Windows.Forms.Label receiveTimeoutLabel;
        private System.Windows.Forms.Label lserviceAddressLabel;
        private System.Windows.Forms.Label lrserviceAddressLabel;
        private System.Windows.Forms.Label hourLabel;
        private System.Windows.Forms.Label minuteLabel;
        private System.Windows.Forms.Label secondLabel;
        /// <summary>
        /// The receive row is read as hours, minutes, seconds in FormClosing and written back from
        /// index 0 in AssignTimeout.
        /// </summary>
        private System.Windows.Forms.NumericUpDown hourreceiveNumericUpDown;
        private System.Windows.Forms.NumericUpDown minutereceiveNumericUpDown;
        private System.Windows.Forms.NumericUpDown secondreceiveNumericUpDown;
        /// <summary>
        /// The send row pairs with index 1 of the timeout array.
        /// </summary>
        private System.Windows.Forms.NumericUpDown hoursentNumericUpDown;
        private System.Windows.Forms.NumericUpDown minutesentNumericUpDown;
        private System.Windows.Forms.NumericUpDown secondsentNumericUpDown;
        private System.Windows.Forms.GroupBox addressGroupBox;
        private System.Windows.Forms.GroupBox timeoutGroupBox;
        /// <summary>
        /// The two address boxes are validated in FormClosing before anything is saved.
        /// </summary>
        private System.Windows.Forms.TextBox lserviceAddressTextBox;
        private System.Windows.Forms.TextBox lrserviceAddressTextBox;
        private System.Windows.Forms.Button OkButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown numericUpDownMillisecUpload;
        private System.Windows.Forms.NumericUpDown numericUpDownMillisecUpdate;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NumericUpDown numericUpDownMinUpload;
        private System.Windows.Forms.NumericUpDown numericUpDownSecUpload;
        private System.Windows.Forms.NumericUpDown numericUpDownSecUpdate;
        private System.Windows.Forms.NumericUpDown numericUpDownMinUpdate;
        private System.Windows.Forms.NumericUpDown numericUpDownMinListreadback;
        private System.Windows.Forms.Label listreadbackLabel;
        private System.Windows.Forms.NumericUpDown numericUpDownSecListreadback;
        private System.Windows.Forms.NumericUpDown numericUpDownMillisecListreadback;
        private System.Windows.Forms.GroupBox groupBoxLoggingLevel;
        private System.Windows.Forms.RadioButton radioButtonDebug;
        private System.Windows.Forms.RadioButton radioButtonHigh;
        private System.Windows.Forms.RadioButton radioButtonNormal;
        private System.Windows.Forms.RadioButton radioButtonLow;
        /// <summary>
        /// The port boxes are filled by ReadPortNumber and passed as text to
        /// UpdateAddressConfiguration on save.
        /// </summary>
        private System.Windows.Forms.TextBox LinkResolverTCPPort;
        private System.Windows.Forms.TextBox LicenseTCPPort;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label10;
    }
}

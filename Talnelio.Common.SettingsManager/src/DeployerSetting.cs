/*
 * Dialog that shows and edits the address, TCP port and send/receive timeouts of three service
 * endpoints (licensing, link resolver, O365 AD), with AppManager doing all reading and writing of
 * the configuration. The constructor builds the controls and reads the ports, then the Load
 * handler fills the addresses and timeouts. Closing with OK validates the addresses and, if every
 * check passes, writes the addresses, ports and timeouts back. Each endpoint is keyed by its
 * contract-name constant and each timeout pair by a binding-name string. The same binding strings
 * must match across Load, AssignTimeout and FormClosing.
 */
using System;
using System.Windows.Forms;


using Talnelio.Common;
using Talnelio.Common.Branding;
using Talnelio.Common.MessageBoxes;

namespace Talnelio.Common.SettingsManager
{
    public partial class DeployerSetting : Form
    {
        /// <summary>
        /// Contract names are the keys AppManager uses to read and write each endpoint's address
        /// and port. The same constant is passed for the load, the port read and the save, so
        /// changing one changes which entry all three touch.
        /// </summary>
        private const string licensingcontractName = "Talnelio.Common.SPS2007LicenseService.ILicensingService";
        private const string linkresolvercontractName = "Talnelio.Common.SPS2007LinkResolverService.ILinkResolverService";
        private const string adcontractName = "Talnelio.O365ActiveDirectory.ServiceAndDataContract.IO365ActiveDirectoryService";

        public DeployerSetting()
        {
            InitializeComponent();
            this.Icon = Talnelio.Common.Branding.Branding.WindowsIcon;
            // This runs before the Load handler fills the address boxes, so the addresses passed
            // here are the boxes' text as the designer left it, not the configured values.
            ReadPortNumber();
        } 

        public void ReadPortNumber()
        {
            // Any failure in the three reads is logged and swallowed. Port boxes filled before the
            // failure keep their new text, and the rest keep what they had.
            try
            {
                string licensingAddress = LServiceDeployerAddressTextBox.Text;
                string linkresolverAddress = LResolverDeployerAddressTextBox.Text;
                string adAddress = ADAddressTextBox.Text;

                bool isUriSchemeHTTP=false;
                bool isLinkResolverUriSchemeHttp = false;
                bool isO365UriSchemeHttp = false;

                // The scheme flags are filled by reference but never used afterwards; only the
                // returned port, turned to text, reaches the form.
                LicenseTCPPort.Text = AppManager.ReadPortConfiguration(licensingcontractName, licensingAddress, this,ref isUriSchemeHTTP).ToString();
                LinkResolverTCPPort.Text = AppManager.ReadPortConfiguration(linkresolvercontractName, linkresolverAddress, this,ref isLinkResolverUriSchemeHttp).ToString();
                O365TCPPort.Text = AppManager.ReadPortConfiguration(adcontractName, adAddress, this, ref isO365UriSchemeHttp).ToString();
            }
            catch (Exception e)
            {
                Log.WriteLine("Error occured while accessing/reading file." + e.Message.ToString(), e);
            }

        }  

        private void DeployerServiceSetting_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // OK and Cancel both just call Close, so the button's DialogResult decides here
            // whether anything is saved. Any other result closes the form without validation or
            // writing.
            if (this.DialogResult == DialogResult.OK)
            {
                string licensingAddress = LServiceDeployerAddressTextBox.Text;
                string linkresolverAddress = LResolverDeployerAddressTextBox.Text;
                string adAddress = ADAddressTextBox.Text;

                // Each timeout is built from the hour, minute and second spinners: for example, 1,
                // 30, 0 gives 01:30:00. The designer allows hours up to 24, so 24, 0, 0 yields one
                // day.
                TimeSpan licReceiveTimeout = new TimeSpan(decimal.ToInt32(hourLSreceiveNumericUpDown.Value), decimal.ToInt32(minuteLSreceiveNumericUpDown.Value), decimal.ToInt32(secondLSreceiveNumericUpDown.Value));
                TimeSpan licSendTimeout = new TimeSpan(decimal.ToInt32(hourLSsentNumericUpDown.Value), decimal.ToInt32(minuteLSsentNumericUpDown.Value), decimal.ToInt32(secondLSsentNumericUpDown.Value));

                TimeSpan linkresolverReceiveTimeout = new TimeSpan(decimal.ToInt32(hourLRSreceiveNumericUpDown.Value), decimal.ToInt32(minuteLRSreceiveNumericUpDown.Value), decimal.ToInt32(secondLRSreceiveNumericUpDown.Value));
                TimeSpan linkresolverSendTimeout = new TimeSpan(decimal.ToInt32(hourLRSsentNumericUpDown.Value), decimal.ToInt32(minuteLRSsentNumericUpDown.Value), decimal.ToInt32(secondLRSsentNumericUpDown.Value));

                TimeSpan adReceiveTimeout = new TimeSpan(decimal.ToInt32(hourADreceiveNumericUpDown.Value), decimal.ToInt32(minuteADreceiveNumericUpDown.Value), decimal.ToInt32(secondADreceiveNumericUpDown.Value));
                TimeSpan adSendTimeout = new TimeSpan(decimal.ToInt32(hourADsentNumericUpDown.Value), decimal.ToInt32(minuteADsentNumericUpDown.Value), decimal.ToInt32(secondADsentNumericUpDown.Value));

                // Validation runs in order and stops at the first failing check, and setting
                // Cancel keeps the dialog open so the user can correct the input. This first check
                // receives only the licensing and link resolver addresses.
                if (AppManager.IsAddressNullOrEmpty(licensingAddress, linkresolverAddress, this))
                {
                    e.Cancel = true;
                }
                else if (AppManager.CheckWhiteSpace(licensingAddress, this) || AppManager.CheckWhiteSpace(linkresolverAddress, this) || AppManager.CheckWhiteSpace(adAddress, this))
                {
                    e.Cancel = true;
                }
                else if (AppManager.CheckAddressForNumber(licensingAddress, this) || AppManager.CheckAddressForNumber(linkresolverAddress, this) || AppManager.CheckAddressForNumber(adAddress, this))
                {
                    e.Cancel = true;
                }
                else if (!AppManager.AddressIsValidMachineName(licensingAddress, this) || !AppManager.AddressIsValidMachineName(linkresolverAddress, this) || !AppManager.AddressIsValidMachineName(adAddress, this))
                {
                    e.Cancel = true;
                }
                else
                {
                    try
                    {
                        // The finally block resets the wait cursor even if an update throws; in
                        // that case the exception leaves this handler.
                        Cursor.Current = Cursors.WaitCursor;

                        bool isUpdateL = false;
                        bool isUpdateLR = false;
                        bool isUpdateAD = false;
                        bool isUpdateTimeout = false;

                        // Without an application exe path nothing is written, the flags stay
                        // false, no message is shown and the form still closes.
                        if (!String.IsNullOrEmpty(AppManager.ApplicationExePath))
                        {
                            AppManager.UpdateAddressConfiguration(licensingcontractName, licensingAddress, this, ref isUpdateL, LicenseTCPPort.Text.ToString());
                            AppManager.UpdateAddressConfiguration(linkresolvercontractName, linkresolverAddress, this, ref isUpdateLR, LinkResolverTCPPort.Text.ToString());
                            AppManager.UpdateAddressConfiguration(adcontractName, adAddress, this, ref isUpdateAD, O365TCPPort.Text.ToString());
                            // All three timeout updates share one flag by reference, so the notice
                            // below cannot tell which binding changed.
                            AppManager.UpdateTimeoutConfiguration(licReceiveTimeout, licSendTimeout, this, "netTcpBindingLS_SPRemote", ref isUpdateTimeout);
                            AppManager.UpdateTimeoutConfiguration(linkresolverReceiveTimeout, linkresolverSendTimeout, this, "netTcpBindingLR_SPRemote", ref isUpdateTimeout);
                            AppManager.UpdateTimeoutConfiguration(adReceiveTimeout, adSendTimeout, this, "NetTcp_O365AD", ref isUpdateTimeout);
                           
                        }

                        // A non-short-circuit OR over the four flags means the restart notice
                        // appears once if any update reported a change.
                        if (isUpdateL | isUpdateLR | isUpdateAD | isUpdateTimeout)
                        {
                            MessageBoxManager.Instance.Show(this, "Application config file has been altered for the Deployer and Exporter." +
                                "\r\nIn order for the changes to take place you need to stop and restart the Deployer and Exporter ('Talnelio Deployer/Exporter').", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    finally
                    {
                        Cursor.Current = Cursors.Default;
                    }
                }
            }
        }

        private void DeployerServiceSetting_Load(object sender, EventArgs e)
        {
            // When no exe path is known, the boxes and spinners keep their designer defaults.
            if (!String.IsNullOrEmpty(AppManager.ApplicationExePath))
            {
                string licensingAddress = AppManager.GetAddressConfiguration(licensingcontractName, this);
                // A null or empty configured address becomes an empty box.
                LServiceDeployerAddressTextBox.Text = !string.IsNullOrEmpty(licensingAddress) ? licensingAddress : String.Empty;

                string linkresolverAddress = AppManager.GetAddressConfiguration(linkresolvercontractName, this);
                LResolverDeployerAddressTextBox.Text = !string.IsNullOrEmpty(linkresolverAddress) ? linkresolverAddress : String.Empty;

                string adAddress = AppManager.GetAddressConfiguration(adcontractName, this);
                ADAddressTextBox.Text = !string.IsNullOrEmpty(adAddress) ? adAddress : String.Empty;


                //Load timeout
                AssignTimeout(AppManager.GetTimeoutConfiguration("netTcpBindingLS_SPRemote", this), "netTcpBindingLS_SPRemote");
                AssignTimeout(AppManager.GetTimeoutConfiguration("netTcpBindingLR_SPRemote", this), "netTcpBindingLR_SPRemote");
                AssignTimeout(AppManager.GetTimeoutConfiguration("NetTcp_O365AD", this), "NetTcp_O365AD");

            }
        }

        /// <summary>
        /// Copies a receive/send pair into the spinners of the group that matches the binding name:
        /// index 0 goes to the receive row and index 1 to the send row. Only the Hours, Minutes and
        /// Seconds components are used, so days are dropped: for example, 1.02:30:00 shows as 2,
        /// 30, 0. A null array or an unknown name leaves the spinners unchanged.
        /// </summary>
        private void AssignTimeout(TimeSpan[] timeout, string netTcpBindingName)
        {
            if (timeout != null)
            {
                if (netTcpBindingName.Equals("netTcpBindingLS_SPRemote"))
                {
                    hourLSreceiveNumericUpDown.Value = timeout[0].Hours;
                    minuteLSreceiveNumericUpDown.Value = timeout[0].Minutes;
                    secondLSreceiveNumericUpDown.Value = timeout[0].Seconds;
                    hourLSsentNumericUpDown.Value = timeout[1].Hours;
                    minuteLSsentNumericUpDown.Value = timeout[1].Minutes;
                    secondLSsentNumericUpDown.Value = timeout[1].Seconds;
                }
                else if (netTcpBindingName.Equals("NetTcp_O365AD"))
                {
                    hourADreceiveNumericUpDown.Value = timeout[0].Hours;
                    minuteADreceiveNumericUpDown.Value = timeout[0].Minutes;
                    secondADreceiveNumericUpDown.Value = timeout[0].Seconds;
                    hourADsentNumericUpDown.Value = timeout[1].Hours;
                    minuteADsentNumericUpDown.Value = timeout[1].Minutes;
                    secondADsentNumericUpDown.Value = timeout[1].Seconds;
                }
                else if (netTcpBindingName.Equals("netTcpBindingLR_SPRemote"))
                {
                    hourLRSreceiveNumericUpDown.Value = timeout[0].Hours;
                    minuteLRSreceiveNumericUpDown.Value = timeout[0].Minutes;
                    secondLRSreceiveNumericUpDown.Value = timeout[0].Seconds;
                    hourLRSsentNumericUpDown.Value = timeout[1].Hours;
                    minuteLRSsentNumericUpDown.Value = timeout[1].Minutes;
                    secondLRSsentNumericUpDown.Value = timeout[1].Seconds;
                }
            }
        }

        /// <summary>
        /// Closing here raises FormClosing, where the OK result triggers validation and saving.
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The Cancel result set on this button makes FormClosing skip validation and saving.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Lets through digits and control characters such as Backspace; any other key is marked
        /// handled, so the box never receives it. The two handlers below apply the same rule to the
        /// other port boxes.
        /// </summary>
        private void LicenseTCPPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
            {
                // Discard the character
                e.Handled = true;
            }
        }

        private void LinkResolverTCPPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
            {
                // Discard the character
                e.Handled = true;
            }
        }

        private void O365TCPPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
            {
                // Discard the character
                e.Handled = true;
            }
        }




    }
}

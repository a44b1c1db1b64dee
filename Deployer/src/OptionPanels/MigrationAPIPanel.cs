/*
 * Lets the user choose SPO-provided or private Azure storage for the migration API and stores the
 * choice, the account name and key, and the package-encryption flag in Options. The account group
 * box is shown only for private storage, and the outer group box shrinks or grows by its height to
 * match. A private account is saved only after a passing connection test or when it matches the
 * stored one, and editing either text box clears the test result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.MessageBoxes;
using Talnelio.SPOMigrationPackage;

namespace Talnelio.DE2.OptionPanels
{
    public partial class MigrationAPIPanel : UserControl, IOptionPanel
    {
        public MigrationAPIPanel()
        {
            this.InitializeComponent();
            // The designer sizes the outer group with the account group included, so it starts
            // reduced (196 - 144 = 52). The CheckedChanged handler adds the height back when
            // private storage is chosen, so these two steps must stay paired.
            groupBoxStorageType.Height -= groupBoxAccountKey.Height;
            ReadSettings();
            
        }

        public void ReadSettings()
        {
            if (Options.OptionMigrationApi_AzureStorageType == MigrationAPIStorageType.Private.ToString())
            {
                // Checking this raises radioButtonAzure_CheckedChanged, which shows the account
                // group and restores the height; the text assignments then raise TextChanged and
                // leave the status label empty.
                this.radioButtonPrivateAzure.Checked = true;
                this.textBoxAccountName.Text = Options.OptionMigrationApi_AzureAccountName;
                this.tbAccountKey.Text = Options.OptionMigrationApi_AzureAccountKey;
                this.checkBox1.Checked = Options.OptionMigrationApi_PackageEncryption;
            }
            else
            {
                // The private button stays unchecked, so its handler never runs and the group
                // keeps its reduced height; hiding the account group matches that.
                radioButtonSPOProvided.Checked = true;
                this.groupBoxAccountKey.Visible = false;
            }
        }

        public void ResetSettings()
        {
            // If private storage was not already checked, this raises the height-restoring
            // handler; nothing is written to Options.
            this.radioButtonPrivateAzure.Checked = true;
            this.radioButtonSPOProvided.Checked = false;
            this.textBoxAccountName.Text = string.Empty;
            this.tbAccountKey.Text = string.Empty;
            this.checkBox1.Checked = false;
        }

        public bool SaveSettings()
        {
            if (this.radioButtonPrivateAzure.Checked)
            {
                // A private account is stored only when the label reads "Connected", which only
                // btnTestConnection_Click sets and any edit to name or key clears, or when it is the
                // private account already stored; otherwise nothing is saved and the page reports it.
                if (this.lblConnectionStatus.Text == "Connected"
                    || (Options.OptionMigrationApi_AzureStorageType == MigrationAPIStorageType.Private.ToString()
                        && this.textBoxAccountName.Text == Options.OptionMigrationApi_AzureAccountName
                        && this.tbAccountKey.Text == Options.OptionMigrationApi_AzureAccountKey))
                {
                    Options.OptionMigrationApi_AzureAccountName = this.textBoxAccountName.Text;
                    Options.OptionMigrationApi_AzureAccountKey = this.tbAccountKey.Text;
                    Options.OptionMigrationApi_PackageEncryption = this.checkBox1.Checked;

                    Options.OptionMigrationApi_AzureStorageType = MigrationAPIStorageType.Private.ToString(); 
                }
                else
                {
                    MessageBoxManager.Instance.Show(this, "Test the connection before saving the Migration API setting.", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
            }
            else
            {
                // SPO-provided storage keeps no account data, so the stored name, key and
                // encryption flag are cleared.
                Options.OptionMigrationApi_AzureAccountName = string.Empty;
                Options.OptionMigrationApi_AzureAccountKey = string.Empty;
                Options.OptionMigrationApi_PackageEncryption = false;

                Options.OptionMigrationApi_AzureStorageType = MigrationAPIStorageType.SPOProvided.ToString();
            }
            return true;
        }

        private void radioButtonAzure_CheckedChanged(object sender, EventArgs e)
        {
            // Only the private button has this handler, but both buttons share one group, so any
            // switch changes its Checked and lands here once. Each grow is thus matched by a
            // shrink: 52 becomes 196 on private and goes back to 52 on SPO-provided.
            if(radioButtonPrivateAzure.Checked)
            {
                this.groupBoxAccountKey.Visible = true;
                groupBoxStorageType.Height += groupBoxAccountKey.Height;
            }
            else
            {
                this.groupBoxAccountKey.Visible = false;
                groupBoxStorageType.Height -= groupBoxAccountKey.Height;
            }
        }

        private void btnTestConnection_Click(object sender, EventArgs e)
        {
            // Values made only of whitespace are rejected too, and the status label is left as it
            // was.
            if (string.IsNullOrWhiteSpace(this.textBoxAccountName.Text) || string.IsNullOrWhiteSpace(this.tbAccountKey.Text))
            {
                MessageBoxManager.Instance.Show(this, "The parameters cannot be empty.", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            string connectionString;
            try
            {
                // Building the string in its own try lets a failure here report its own message
                // and mark the status Failed before any connection is tried.
                connectionString = Talnelio.SPOMigrationPackage.Utils.GetConnectionString(textBoxAccountName.Text, tbAccountKey.Text);
            }
            catch (Exception exception)
            {
                var err = exception.Message;
                MessageBoxManager.Instance.Show(this, err, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                lblConnectionStatus.Text = "Failed";
                lblConnectionStatus.ForeColor = Color.Red;
                return;
            }

            
            try
            {
                // A false result carries its reason in errorMessage, and an exception is handled
                // the same way below, so every failure ends with a red Failed label.
                bool isConnectSuccess = Talnelio.SPOMigrationPackage.Utils.TestAzureConnection(connectionString, out var errorMessage);
                if (!isConnectSuccess)
                {
                    MessageBoxManager.Instance.Show(this, errorMessage, MessageBoxButtons.OK, MessageBoxIcon.Hand);                    
                    lblConnectionStatus.Text = "Failed";
                    lblConnectionStatus.ForeColor = Color.Red;
                    return;
                }
            }
            catch (Exception exception)
            {
                string err = exception.Message;
                MessageBoxManager.Instance.Show(this, err, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                lblConnectionStatus.Text = "Failed";
                lblConnectionStatus.ForeColor = Color.Red;
                return;
            }
            
            lblConnectionStatus.Text = "Connected";
            lblConnectionStatus.ForeColor = Color.Green;
        }

        private void textBoxAccount_TextChanged(object sender, EventArgs e)
        {
                // Any edit to either field drops the previous result, so changed credentials must
                // be tested again before SaveSettings accepts them.
                lblConnectionStatus.Text = string.Empty;
                lblConnectionStatus.ForeColor = Color.Green;
        }
    }
}

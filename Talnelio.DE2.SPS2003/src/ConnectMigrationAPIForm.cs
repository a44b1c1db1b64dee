/*
 * Collects an Azure storage account name and key, checks them with a test connection, and saves
 * them to the shared Talnelio.Common.Options settings only when that test passes. The constructor
 * fills the fields from those settings. The Load handler then tries the OK path when every field
 * is already filled, so a complete saved set is checked and the form closes with no user input. A
 * failed test unchecks the remember box, and that box decides on the next successful OK whether
 * the key is saved or erased.
 */
using System;
using System.Windows.Forms;
using Talnelio.Common.MessageBoxes;
using Talnelio.SPOMigrationPackage;

namespace Talnelio.DE2.SPS2003
{
    public partial class ConnectMigrationAPIForm : Form
    {
        public ConnectMigrationAPIForm()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it writes to the controls created there, and
            // it fills them before the Load event, which PerformOkButtonClick relies on.
            LoadOptions();
        }

        /// <summary>
        /// Loads options from registry
        /// </summary>
        private void LoadOptions()
        {
            // When called from a thread other than the one that owns the controls, the call is
            // reposted through BeginInvoke and returns at once, so the fields are filled later on
            // the UI thread.
            if (InvokeRequired)
            {
                BeginInvoke(new LoadOptionsDelegate(LoadOptions));
            }
            else
            {
                checkBoxAzureAccountKeyRemember.Checked = Talnelio.Common.Options.OptionMigrationApi_RememberAzureAccountKey;

                // The key is restored only when it was saved with the remember flag. Otherwise the
                // key box stays empty and PerformOkButtonClick does not auto-submit.
                if (checkBoxAzureAccountKeyRemember.Checked)
                {
                    textBoxAzureAccountKey.Text = Talnelio.Common.Options.OptionMigrationApi_AzureAccountKey;
                }
                textBoxAzureAccountName.Text = Talnelio.Common.Options.OptionMigrationApi_AzureAccountName;
                // No protocol is stored: the connection string always uses https, the list's first item.
                comboBoxAzureEndpointsProtocal.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Updates the options.
        /// </summary>
        private void SetOptions()
        {
            // Runs only after a passed connection test. With the box unchecked, the stored key is
            // overwritten with an empty string, so unchecking the box and pressing OK erases a key
            // saved earlier.
            Talnelio.Common.Options.OptionMigrationApi_RememberAzureAccountKey = checkBoxAzureAccountKeyRemember.Checked;
            if (Talnelio.Common.Options.OptionMigrationApi_RememberAzureAccountKey)
            {
                Talnelio.Common.Options.OptionMigrationApi_AzureAccountKey = textBoxAzureAccountKey.Text;
            }
            else
            {
                // Remove the saved key
                Talnelio.Common.Options.OptionMigrationApi_AzureAccountKey = String.Empty;
            }

            // The account name is saved whatever the remember setting is.
            Talnelio.Common.Options.OptionMigrationApi_AzureAccountName = textBoxAzureAccountName.Text;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // All three fields are required. The protocol list is preselected by LoadOptions.
            if (String.IsNullOrWhiteSpace(comboBoxAzureEndpointsProtocal.Text) || String.IsNullOrWhiteSpace(textBoxAzureAccountName.Text) || String.IsNullOrWhiteSpace(textBoxAzureAccountKey.Text))
            {
                MessageBoxManager.Instance.Show(this, "The parameters cannot be empty.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            string exMessage;
            string connectionString;
            try
            {
                // An error while building the connection string is shown and the form stays open.
                // Unlike the test failures below, this path leaves the remember box as it is.
                connectionString = Utils.GetConnectionString(textBoxAzureAccountName.Text, textBoxAzureAccountKey.Text);
            }
            catch (Exception exc)
            {
                exMessage = exc.Message;
                MessageBoxManager.Instance.Show(this, exMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            try
            {
                // A false result and a thrown exception are handled the same way: the remember box
                // is unchecked, the message is shown and the form stays open. Nothing is saved
                // here, so the stored options change only on the next successful OK, and that OK
                // clears the saved key unless the user checks the box again.
                if (!Utils.TestAzureConnection(connectionString, out exMessage))
                {
                    SetRememberAzureAccountKey(false);
                    MessageBoxManager.Instance.Show(this, exMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            catch (Exception exc)
            {
                exMessage = exc.Message;
                SetRememberAzureAccountKey(false);
                MessageBoxManager.Instance.Show(this, exMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Options are written only after the test passes, and the form closes after that.
            SetOptions();
            Close();
        }

        public void PerformOkButtonClick()
        {
            // Uses the same emptiness test as btnOk_Click, but an incomplete form is skipped
            // silently instead of showing the error box.
            if (!String.IsNullOrWhiteSpace(comboBoxAzureEndpointsProtocal.Text) && !String.IsNullOrWhiteSpace(textBoxAzureAccountName.Text) && !String.IsNullOrWhiteSpace(textBoxAzureAccountKey.Text))
            {
                btnOk.PerformClick();
            }
        }

        /// <summary>
        /// Sets the remember azure account key.
        /// </summary>
        private void SetRememberAzureAccountKey(bool value)
        {
            // Called from the failure paths of btnOk_Click. It marshals to the UI thread in the
            // same way as LoadOptions and passes value as the single delegate argument.
            if (InvokeRequired)
            {
                BeginInvoke(new RememberAzureAccountKeyDelegate(SetRememberAzureAccountKey), new object[] { value });
            }
            else
            {
                checkBoxAzureAccountKeyRemember.Checked = value;
            }
        }

        /// <summary>
        /// Delegate types used only to repost LoadOptions and SetRememberAzureAccountKey through
        /// BeginInvoke.
        /// </summary>
        private delegate void LoadOptionsDelegate();
        private delegate void RememberAzureAccountKeyDelegate(bool value);

        /// <summary>
        /// Handles the Load event of the ConnectMigrationAPIForm control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ConnectMigrationAPIForm_Load(object sender, EventArgs e)
        {
            // Auto-submits on open when LoadOptions has restored a name and a key.
            PerformOkButtonClick();
        }

    }
}

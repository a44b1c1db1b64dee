/*
 * A wizard panel that holds the Azure account name, the account key and the package encryption
 * choice. Its setters can be called from any thread: off the UI thread, each one queues itself on
 * the UI thread with BeginInvoke and returns, so a getter may not see the new value until that
 * queued call runs. Whenever the encryption checkbox changes, it pushes its state into the owning
 * ConnectionWizard. The panel does nothing on start and always reports itself valid.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Talnelio.Common.Windows.Wizard;

namespace Talnelio.DE2.SPS2003.Wizards
{
    public class ConnectionWizardPanelAzure : WizardPanel
    {
        private readonly SPSReader _reader;
        /// <summary>
        /// This is stored as the base WizardManager type. Only the checkbox handler uses it, and
        /// only when it is a ConnectionWizard.
        /// </summary>
        private readonly WizardManager _manager;

        private TextBox textBoxAzureAccountKey;
        private Label label1;
        private TextBox textBoxAzureAccountName;
        private Label label3;
        private CheckBox checkBoxAzurePackageEncryption;
        private Container components = null;

        public ConnectionWizardPanelAzure(SPSReader reader, WizardManager manager)
        {
            _reader = reader;
            _manager = manager;
            InitializeComponent();
        }

        public string AccountName
        {
            get { return textBoxAzureAccountName.Text; }
            set { SetAccountName(value); }
        }

        private void SetAccountName(string value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new SetAccountNameDelegate(SetAccountName), new object[] { value });
                return;
            }

            // The text is assigned only when it differs, so setting the same value raises no
            // TextChanged event.
            if (!string.Equals(textBoxAzureAccountName.Text, value))
            {
                textBoxAzureAccountName.Text = value;
            }
        }

        public bool AzurePackageEncryption
        {
            get { return checkBoxAzurePackageEncryption.Checked; }
            set { SetAzurePackageEncryption(value); }
        }

        private void SetAzurePackageEncryption(bool value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new AzurePackageEncryptionDelegate(SetAzurePackageEncryption), new object[] { value });
                return;

            }

            // The value is assigned unconditionally. An actual change raises CheckStateChanged,
            // which copies the value into the ConnectionWizard.
            checkBoxAzurePackageEncryption.Checked = value;
        }


        public string AccountKey
        {
            get { return textBoxAzureAccountKey.Text; }
            set { SetAccountKey(value); }
        }

        private void SetAccountKey(string value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new SetAccountKeyDelegate(SetAccountKey), new object[] { value });
                return;
            }

            if (!string.Equals(textBoxAzureAccountKey.Text, value))
            {
                textBoxAzureAccountKey.Text = value;
            }
        }


        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Nothing is loaded here; field values arrive only through the property setters.
        /// </summary>
        public override void Start()
        {

        }

        /// <summary>
        /// This always returns true, so an empty account name or key never blocks navigation at
        /// this panel.
        /// </summary>
        public override bool IsValid()
        {
            return true;
        }

        private delegate void AzurePackageEncryptionDelegate(bool value);
        
        #region Windows Form Designer generated code

        /// <summary>
        /// This handler is wired to the encryption checkbox's CheckStateChanged event. With any
        /// other manager type, the change stays in the panel only.
        /// </summary>
        private void checkBoxAzureAccountKeyRemember_CheckStateChanged(object sender, System.EventArgs e)
        {
            var wizardManager = _manager as ConnectionWizard;            
            if (wizardManager != null)
            {
                wizardManager.AzurePackageEncryption = checkBoxAzurePackageEncryption.Checked;
            }
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxAzureAccountKey = new System.Windows.Forms.TextBox();
            this.textBoxAzureAccountName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.checkBoxAzurePackageEncryption = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 46);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(68, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Account Key";
            // 
            // textBoxAzureAccountKey
            // 
            this.textBoxAzureAccountKey.AllowDrop = true;
            this.textBoxAzureAccountKey.Location = new System.Drawing.Point(117, 43);
            this.textBoxAzureAccountKey.Name = "textBoxAzureAccountKey";
            this.textBoxAzureAccountKey.Size = new System.Drawing.Size(355, 20);
            this.textBoxAzureAccountKey.TabIndex = 1;
            // 
            // textBoxAzureAccountName
            // 
            this.textBoxAzureAccountName.Location = new System.Drawing.Point(117, 12);
            this.textBoxAzureAccountName.Name = "textBoxAzureAccountName";
            this.textBoxAzureAccountName.Size = new System.Drawing.Size(355, 20);
            this.textBoxAzureAccountName.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 15);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(78, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Account Name";
            // 
            // checkBoxAzurePackageEncryption
            // 
            this.checkBoxAzurePackageEncryption.AutoSize = true;
            this.checkBoxAzurePackageEncryption.Location = new System.Drawing.Point(9, 74);
            this.checkBoxAzurePackageEncryption.Name = "checkBoxAzurePackageEncryption";
            this.checkBoxAzurePackageEncryption.Size = new System.Drawing.Size(141, 17);
            this.checkBoxAzurePackageEncryption.TabIndex = 8;
            this.checkBoxAzurePackageEncryption.RightToLeft = RightToLeft.Yes;
            this.checkBoxAzurePackageEncryption.Text = "    Encrypt Package";
            this.checkBoxAzurePackageEncryption.UseVisualStyleBackColor = true;
            this.checkBoxAzurePackageEncryption.CheckStateChanged += new System.EventHandler(this.checkBoxAzureAccountKeyRemember_CheckStateChanged);
            // 
            // ConnectionWizardPanelAzure
            // 
            this.ClientSize = new System.Drawing.Size(479, 215);
            this.Controls.Add(this.checkBoxAzurePackageEncryption);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textBoxAzureAccountName);
            this.Controls.Add(this.textBoxAzureAccountKey);
            this.Controls.Add(this.label1);
            this.Name = "ConnectionWizardPanelAzure";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private delegate void SetAccountNameDelegate(string value);

        private delegate void SetAccountKeyDelegate(string value);
    }
}

/*
 * Wizard page that collects the connection address and credentials for an IEcmXmlStoreExporter.
 * The constructor copies the exporter's capability flags. LoadFieldsFromSettings fills the fields
 * from saved Options.Default values, or the four-argument constructor fills them from arguments.
 * Start and UpdateUI then enable controls from those flags and the exporter's partial-migration
 * state. The read-only properties return what the user entered, with credentials only when Basic
 * is selected; methods that touch controls hop onto the UI thread when called from another thread.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmExporterWizard
{
    public class WizardPanelConnection : Talnelio.Common.Windows.Wizard.WizardPanel
    {
		private System.Windows.Forms.GroupBox gpAccess;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.TextBox txtUser;
		private System.Windows.Forms.RadioButton rbIntegrated;
		private System.Windows.Forms.RadioButton rbAccount;
		private System.Windows.Forms.TextBox txtConnection;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label lblObsoleteNotes;
		private System.Windows.Forms.CheckBox cbRememberPassword;
        
        private System.ComponentModel.Container components = null;

		/// <summary>
		/// Read once at construction; later enable and visibility decisions use these copies rather
		/// than asking the exporter again.
		/// </summary>
		private readonly bool requires_remoteAccess;
		private readonly bool requires_authentication;
		private readonly bool requires_openauth;
		private readonly IEcmXmlStoreExporter m_exporter;

		public WizardPanelConnection(IEcmXmlStoreExporter exporter)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Replaces the '*' mask that InitializeComponent sets, so it has to run after that
			// call.
			txtPassword.PasswordChar='●';
			requires_remoteAccess=exporter.SupportsRemoteAccess;
			requires_authentication=exporter.RequiresAuthentication;
			requires_openauth=exporter.RequiresOpenAuthentication;
			m_exporter=exporter;
		}

		public void LoadFieldsFromSettings()
		{
			// Invoke blocks the calling thread until the fields are filled on the UI thread.
			if(this.InvokeRequired)
			{
				Invoke(new MethodInvoker(LoadFieldsFromSettings));
				return;
			}

			// This only disables the box; Start and UpdateUI decide its enabled state again later.
			if(m_exporter.IsPartialMigration)
			{
				txtConnection.Enabled=false;
			}

			if(requires_remoteAccess)
				txtConnection.Text=Talnelio.Common.EcmExporter.Options.Default.ServerAddress;
			else
				txtConnection.Text=String.Empty;					

			if(requires_authentication)
			{
				txtUser.Text=Talnelio.Common.EcmExporter.Options.Default.UserName;
				// Checking Basic raises OnIntegratedChanged, which enables the user and password
				// boxes; a saved name of only spaces leaves Default (Anonymous) selected.
				if(txtUser.Text!=null && txtUser.Text.Trim().Length>0)
				{
					rbAccount.Checked=true;
				}
			}

			// Nothing in this class makes the password row visible again once it is hidden here.
			if(requires_openauth==false)
			{
				label2.Visible=false;
				txtPassword.Visible=false;
			}			
            
			cbRememberPassword.Checked=Talnelio.Common.EcmExporter.Options.Default.RememberPassword;

			// The saved password is restored only when the remember flag was saved, and it passes
			// through Utils.DecryptString before display.
			if(cbRememberPassword.Checked)
			{
				txtPassword.Text=Utils.DecryptString(Talnelio.Common.EcmExporter.Options.Default.Password);
			}
		}

		/// <summary>
		/// The password is copied only when the username is not blank, so a username of "  " leaves
		/// Default selected and the password box empty.
		/// </summary>
		public WizardPanelConnection(IEcmXmlStoreExporter exporter,string connection,string username,string password)
			:this(exporter)
		{
			txtConnection.Text=connection;
			requires_authentication=exporter.RequiresAuthentication;
			if(requires_authentication)
			{
				txtUser.Text=username;
				if(txtUser.Text!=null)
				{
					if(txtUser.Text.Trim().Length>0)
					{
						rbAccount.Checked=true;
						txtPassword.Text=password;
					}
				}
			}
		}

        

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.gpAccess = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.rbIntegrated = new System.Windows.Forms.RadioButton();
            this.rbAccount = new System.Windows.Forms.RadioButton();
            this.txtConnection = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.lblObsoleteNotes = new System.Windows.Forms.Label();
            this.cbRememberPassword = new System.Windows.Forms.CheckBox();
            this.gpAccess.SuspendLayout();
            this.SuspendLayout();
            // 
            // gpAccess
            // 
            this.gpAccess.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.gpAccess.Controls.Add(this.cbRememberPassword);
            this.gpAccess.Controls.Add(this.label2);
            this.gpAccess.Controls.Add(this.txtPassword);
            this.gpAccess.Controls.Add(this.txtUser);
            this.gpAccess.Controls.Add(this.rbAccount);
            this.gpAccess.Controls.Add(this.rbIntegrated);
            this.gpAccess.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.gpAccess.Location = new System.Drawing.Point(17, 112);
            this.gpAccess.Name = "gpAccess";
            this.gpAccess.Size = new System.Drawing.Size(463, 144);
            this.gpAccess.TabIndex = 5;
            this.gpAccess.TabStop = false;
            // 
            // label2
            // 
            this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label2.Location = new System.Drawing.Point(34, 88);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(112, 16);
            this.label2.TabIndex = 6;
            this.label2.Text = "Password:";
            // 
            // txtPassword
            // 
            this.txtPassword.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.txtPassword.Enabled = false;
            this.txtPassword.Location = new System.Drawing.Point(152, 84);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(296, 20);
            this.txtPassword.TabIndex = 6;
            // 
            // txtUser
            // 
            this.txtUser.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.txtUser.Enabled = false;
            this.txtUser.Location = new System.Drawing.Point(152, 56);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(296, 20);
            this.txtUser.TabIndex = 5;
            // 
            // rbIntegrated
            // 
            this.rbIntegrated.Checked = true;
            this.rbIntegrated.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.rbIntegrated.Location = new System.Drawing.Point(16, 24);
            this.rbIntegrated.Name = "rbIntegrated";
            this.rbIntegrated.Size = new System.Drawing.Size(304, 16);
            this.rbIntegrated.TabIndex = 3;
            this.rbIntegrated.TabStop = true;
            this.rbIntegrated.Text = "Default (Anonymous)";
            // 
            // rbAccount
            // 
            this.rbAccount.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.rbAccount.Location = new System.Drawing.Point(16, 56);
            this.rbAccount.Name = "rbAccount";
            this.rbAccount.Size = new System.Drawing.Size(136, 16);
            this.rbAccount.TabIndex = 4;
            this.rbAccount.Text = "Basic";
            this.rbAccount.CheckedChanged += new System.EventHandler(this.OnIntegratedChanged);
            // 
            // txtConnection
            // 
            this.txtConnection.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtConnection.Location = new System.Drawing.Point(104, 16);
            this.txtConnection.Name = "txtConnection";
            this.txtConnection.Size = new System.Drawing.Size(368, 20);
            this.txtConnection.TabIndex = 4;
            // 
            // label4
            // 
            this.label4.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label4.Location = new System.Drawing.Point(17, 17);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(88, 16);
            this.label4.TabIndex = 3;
            this.label4.Text = "Please enter the connection parameters for the Exporter instance.\r\nNOTE: For Shar" +
                "ePoint these are typically the URL of the Site Collection where the content we " +
                "wish to export resides.";
            // 
            // lblObsoleteNotes
            // 
            this.lblObsoleteNotes.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblObsoleteNotes.Location = new System.Drawing.Point(16, 48);
            this.lblObsoleteNotes.Name = "lblObsoleteNotes";
            this.lblObsoleteNotes.Size = new System.Drawing.Size(456, 48);
            this.lblObsoleteNotes.TabIndex = 6;
            this.lblObsoleteNotes.Text = "Obsolete: These connection parameters and access credentials are NOT used when ex" +
                "porting from the EMC File Share, File System or MOSS 2003 Exporter sources";
            // 
            // cbRememberPassword
            // 
            this.cbRememberPassword.AutoSize = true;
            this.cbRememberPassword.Location = new System.Drawing.Point(152, 115);
            this.cbRememberPassword.Name = "cbRememberPassword";
            this.cbRememberPassword.Size = new System.Drawing.Size(126, 17);
            this.cbRememberPassword.TabIndex = 7;
            this.cbRememberPassword.Text = "Remember Password";
            this.cbRememberPassword.UseVisualStyleBackColor = true;
            // 
            // WizardPanelConnection
            // 
            this.Controls.Add(this.lblObsoleteNotes);
            this.Controls.Add(this.gpAccess);
            this.Controls.Add(this.txtConnection);
            this.Controls.Add(this.label4);
            this.Name = "WizardPanelConnection";
            this.Size = new System.Drawing.Size(496, 256);
            this.gpAccess.ResumeLayout(false);
            this.gpAccess.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

		public string Connection
		{
			get
			{
				return txtConnection.Text.TrimEnd();
			}
		}

		public string UserName
		{
			get
			{
				// With Default (Anonymous) selected this returns null even if a name was typed.
				if(rbAccount.Checked==false)
					return null ;
				return txtUser.Text;
			}
		}

		public string Password
		{
			get
			{
				// Same rule as UserName: null unless Basic is selected.
				if(rbAccount.Checked==false)
					return null;
				return txtPassword.Text;
			}
		}

		public bool RememberPassword
		{
			get
			{
				return cbRememberPassword.Checked;
			}
		}

        public override void Start()
        {
            if (this.InvokeRequired)
            {
                // BeginInvoke queues the call and returns at once, so a caller on another thread
                // cannot assume the controls are updated when Start returns.
                BeginInvoke(new MethodInvoker(Start));
                return;
            }
            // A disabled group box also disables every control inside it, whatever their own
            // Enabled values are.
            if (requires_authentication)
            {
                gpAccess.Enabled = true;
            }
            else
            {
                gpAccess.Enabled = false;
            }
            if (requires_remoteAccess)
            {
                txtConnection.Enabled = !m_exporter.IsPartialMigration;
                label4.Enabled = true;
                lblObsoleteNotes.Enabled = true;
                txtConnection.Focus();
            }
            else
            {
                txtConnection.Enabled = false;
                label4.Enabled = false;
                lblObsoleteNotes.Enabled = false;
                // Without remote access the Default option is disabled as well.
                rbIntegrated.Enabled = false;
            }
            // Keeps the user and password boxes in step with the radio selection, as
            // OnIntegratedChanged does.
            txtUser.Enabled = rbAccount.Checked;
            txtPassword.Enabled = rbAccount.Checked;
        }

        public void UpdateUI(bool enabled)
        {
            if (this.InvokeRequired)
            {
                Invoke(new MethodInvoker(delegate
                {
                    UpdateUI(enabled);
                }
                ));
                return;
            }
            // When false, every control is disabled and the method stops; when true, all are
            // enabled and Start then applies the capability rules again, so features the exporter
            // lacks end up disabled.
            if (enabled == false)
            {
                txtPassword.Enabled = false;
                txtUser.Enabled = false;
                label2.Enabled = false;
                label4.Enabled = false;
                lblObsoleteNotes.Enabled = false;
                rbIntegrated.Enabled = false;
                rbAccount.Enabled = false;
                gpAccess.Enabled = false;
                txtConnection.Enabled = false;
                label4.Enabled = false;
                lblObsoleteNotes.Enabled = false;
                return;
            }
            txtPassword.Enabled = true;
            txtUser.Enabled = true;
            label2.Enabled = true;
            label4.Enabled = true;
            lblObsoleteNotes.Enabled = true;
            rbIntegrated.Enabled = true;
            rbAccount.Enabled = true;
            gpAccess.Enabled = true;
            if (m_exporter.IsPartialMigration)
            {
                txtConnection.Enabled = false;
            }
            else
            {
                txtConnection.Enabled = true;
            }
            Start();
        }

        public override bool IsValid()
        {
            // The page never blocks moving on; no field is checked here.
            return true;
        }

		/// <summary>
		/// Wired to rbAccount.CheckedChanged, so it runs both when Basic is selected and when it is
		/// cleared.
		/// </summary>
		private void OnIntegratedChanged(object sender, System.EventArgs e)
		{
			this.txtUser.Enabled =this.rbAccount.Checked;
			this.txtPassword.Enabled =this.rbAccount.Checked;
		}
    }
}

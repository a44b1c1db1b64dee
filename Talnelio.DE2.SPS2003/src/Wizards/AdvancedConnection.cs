/*
 * A dialog for viewing and editing four connection values: the server fully qualified name, the
 * administration site host and port, and the configuration database SQL Server instance. Each
 * property reads and writes its text box directly, so callers pass the starting values to the
 * constructor and read the properties back after the dialog closes. OK and Cancel set the dialog
 * result. EnableInputControls can be called from any thread.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using Branding = Talnelio.Common.Branding.Branding;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.ServiceClientManager;

namespace Talnelio.DE2.SPS2003.Wizards
{
    public class AdvancedConnection : Form
    {
        private TextBox textBoxAdminSitePort;
        private Label label5;
        private TextBox textBoxAdminSiteUrl;
        private Label label6;
        private Label label4;
        private TextBox textBoxConfigDBSQLServerInstance;
        private TextBox textBoxSpsServerFqn;
        private Label label7;
        private Button buttonOK;
        private Button buttonCancel;
        private Container components = null;

        public AdvancedConnection(string adminSiteUrl, string adminSitePort, string spsServerFQN, string configDBSQLServerInstance)
        {
            // This must run first, because the property setters below write into text boxes that
            // exist only after InitializeComponent.
            InitializeComponent();
            
            // Under the remote evaluation license, the passed server name is ignored. The field is
            // forced to this machine's name and disabled so it cannot be edited.
            if (LicenseHelper.IsRemoteEvalVersion)
            {
                SpsServerFQN = System.Environment.MachineName;
                textBoxSpsServerFqn.Enabled = false;
            }
            else
            {
                SpsServerFQN = spsServerFQN;
            }

            AdminSiteUrl = adminSiteUrl;
            AdminSitePort = adminSitePort;
            ConfigDBSQLServerInstance = configDBSQLServerInstance;

        }

        public string SpsServerFQN
        {
            get { return textBoxSpsServerFqn.Text; }
            set { textBoxSpsServerFqn.Text = value; }
        }
        public string AdminSiteUrl
        {
            get { return textBoxAdminSiteUrl.Text; }
            set { textBoxAdminSiteUrl.Text = value; }
        }
        public string AdminSitePort
        {
            get { return textBoxAdminSitePort.Text; }
            set { textBoxAdminSitePort.Text = value; }
        }       
        public string ConfigDBSQLServerInstance
        {
            get { return textBoxConfigDBSQLServerInstance.Text; }
            set { textBoxConfigDBSQLServerInstance.Text = value; }
        }

        public void EnableInputControls(Control parent, bool enable)
        {
            // When called off the UI thread, the same call is re-run synchronously on the UI
            // thread through Invoke, and this invocation returns.
            if (InvokeRequired)
            {
                Invoke(new InvokableEnableInputControlsHandler(EnableInputControls), new object[] { parent, enable });
                return;
            }
            // Text boxes, combo boxes, radio buttons and buttons, OK and Cancel included, are
            // toggled directly. Any other control, such as a label or a container, is not toggled
            // itself but is searched recursively for such controls.
            foreach (Control c in parent.Controls)
            {
                if (c is TextBox || c is ComboBox || c is RadioButton || c is Button)
                {
                    c.Enabled = enable;
                }
                else
                {
                    EnableInputControls(c, enable);
                }
            }
            Refresh();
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
        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AdvancedConnection));
            textBoxAdminSitePort = new TextBox();
            label5 = new Label();
            textBoxAdminSiteUrl = new TextBox();
            label6 = new Label();
            label4 = new Label();
            textBoxConfigDBSQLServerInstance = new TextBox();
            textBoxSpsServerFqn = new TextBox();
            label7 = new Label();
            buttonOK = new Button();
            buttonCancel = new Button();
            SuspendLayout();
            // 
            // textBoxAdminSitePort
            // 
            textBoxAdminSitePort.Location = new System.Drawing.Point(344, 70);
            textBoxAdminSitePort.Name = "textBoxAdminSitePort";
            textBoxAdminSitePort.Size = new System.Drawing.Size(52, 20);
            textBoxAdminSitePort.TabIndex = 127;
            // 
            // label5
            // 
            label5.FlatStyle = FlatStyle.System;
            label5.Location = new System.Drawing.Point(12, 93);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(112, 16);
            label5.TabIndex = 128;
            label5.Text = "SQL Server &Instance:";
            // 
            // textBoxAdminSiteUrl
            // 
            textBoxAdminSiteUrl.Location = new System.Drawing.Point(12, 70);
            textBoxAdminSiteUrl.Name = "textBoxAdminSiteUrl";
            textBoxAdminSiteUrl.Size = new System.Drawing.Size(312, 20);
            textBoxAdminSiteUrl.TabIndex = 125;
            // 
            // label6
            // 
            label6.FlatStyle = FlatStyle.System;
            label6.Location = new System.Drawing.Point(12, 51);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(160, 16);
            label6.TabIndex = 124;
            label6.Text = "&Administration Site and Port:";
            // 
            // label4
            // 
            label4.FlatStyle = FlatStyle.System;
            label4.Location = new System.Drawing.Point(330, 73);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(8, 16);
            label4.TabIndex = 126;
            label4.Text = ":";
            // 
            // textBoxConfigDBSQLServerInstance
            // 
            textBoxConfigDBSQLServerInstance.Location = new System.Drawing.Point(12, 112);
            textBoxConfigDBSQLServerInstance.Name = "textBoxConfigDBSQLServerInstance";
            textBoxConfigDBSQLServerInstance.Size = new System.Drawing.Size(384, 20);
            textBoxConfigDBSQLServerInstance.TabIndex = 129;
            // 
            // textBoxSpsServerFqn
            // 
            textBoxSpsServerFqn.Location = new System.Drawing.Point(12, 28);
            textBoxSpsServerFqn.Name = "textBoxSpsServerFqn";
            textBoxSpsServerFqn.Size = new System.Drawing.Size(384, 20);
            textBoxSpsServerFqn.TabIndex = 123;
            // 
            // label7
            // 
            label7.FlatStyle = FlatStyle.System;
            label7.Location = new System.Drawing.Point(12, 9);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(152, 16);
            label7.TabIndex = 122;
            label7.Text = "Server Fully &Qualified Name:";
            // 
            // buttonOK
            // 
            buttonOK.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.FlatStyle = FlatStyle.System;
            buttonOK.Location = new System.Drawing.Point(240, 154);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size(75, 23);
            buttonOK.TabIndex = 130;
            buttonOK.Text = "&OK";
            // 
            // buttonCancel
            // 
            buttonCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.FlatStyle = FlatStyle.System;
            buttonCancel.Location = new System.Drawing.Point(321, 154);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(75, 23);
            buttonCancel.TabIndex = 131;
            buttonCancel.Text = "&Cancel";
            // 
            // AdvancedConnection
            // 
            AcceptButton = buttonOK;
            AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            CancelButton = buttonCancel;
            ClientSize = new System.Drawing.Size(408, 189);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOK);
            Controls.Add(textBoxAdminSitePort);
            Controls.Add(label5);
            Controls.Add(textBoxAdminSiteUrl);
            Controls.Add(label6);
            Controls.Add(label4);
            Controls.Add(textBoxConfigDBSQLServerInstance);
            Controls.Add(textBoxSpsServerFqn);
            Controls.Add(label7);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = Branding.WindowsIcon;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AdvancedConnection";
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Advanced Connection options";            
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion

        private delegate void InvokableEnableInputControlsHandler(Control parent, bool enable);
    }
}

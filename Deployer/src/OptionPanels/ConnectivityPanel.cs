/*
 * Binds the Connectivity options to WinForms controls: the constructor builds the controls, adds
 * tooltips and calls ReadSettings to copy values from Talnelio.Common.Options into them.
 * SaveSettings writes the controls back into the same static options. ResetSettings only changes
 * the controls, so its defaults take effect once SaveSettings runs. The two radio buttons form one
 * exclusive group whose state is stored as a single boolean.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Talnelio.DE2.OptionPanels
{
    /// <summary>
    /// User control contains settings for the Connectivity tab of the Options dialog. 
    /// </summary>
    public class ConnectivityPanel : UserControl, IOptionPanel
    {
        /// <summary>
        /// Container that owns toolTip1; Dispose releases it through this field.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private CheckBox checkBoxforceUsingRemoteService;
        private CheckBox checkBoxuseIECookieBasedAuthentication;
        private CheckBox checkBoxUseRemoteDeployerProxyCache;
        private CheckBox checkBoxUseSpnEndpointIdentity;
        private Label label1;
        private TextBox textBoxLanguageFilter;
        private TextBox textBoxSqlServerPort;
        private Label label2;
        private Label label3;

        private ToolTip toolTip1;
        /// <summary>
        /// radioButton1 and radionBtnDeployMMField share this control as parent, so checking one
        /// unchecks the other; only the state of radionBtnDeployMMField is stored.
        /// </summary>
        private System.Windows.Forms.RadioButton radioButton1;
        private RadioButton radionBtnDeployMMField;

        public ConnectivityPanel()
        {
            InitializeComponent();

            ToolTip tooltip = new ToolTip();

            tooltip.SetToolTip(label1, "Allow filtering the reading of site templates based on Language. For example the value:' 1033; English'.\n Multiple entries are allowed separated with comma");
            tooltip.SetToolTip(label2, "Controls the ports used to connect the SharePoint DB server");
            tooltip.SetToolTip(checkBoxuseIECookieBasedAuthentication, "Set this flag to true to enable deployer to use the authentication cookie \n from Internet Explorer cookie cache otherwise set it false");
            tooltip.SetToolTip(checkBoxUseSpnEndpointIdentity, "Specifies the endpoint identity mode to use when connectiong to remote service using WCF ");
                
            // Must follow InitializeComponent, because ReadSettings writes into the controls it
            // creates.
            ReadSettings();
        }

        //---------------------------------------------------------------------
        public void ReadSettings()
        {
            checkBoxforceUsingRemoteService.Checked = Talnelio.Common.Options.OptionForceUsingRemoteService;
            checkBoxuseIECookieBasedAuthentication.Checked = Talnelio.Common.Options.OptionUseIECookieBasedAuthentication;
            checkBoxUseRemoteDeployerProxyCache.Checked = Talnelio.Common.Options.OptionUseRemoteDeployerProxyCache;
            checkBoxUseSpnEndpointIdentity.Checked = Talnelio.Common.Options.OptionUseSpnEndpointIdentity;
            // When the option is false, nothing is checked here, and radioButton1 keeps the
            // Checked state given by InitializeComponent.
            radionBtnDeployMMField.Checked = Talnelio.Common.Options.OptionDeploySourceMMField;
            textBoxLanguageFilter.Text = Talnelio.Common.Options.OptionLanguageFilter;
            // The port is kept as free text; no parsing or range check happens in this panel.
            textBoxSqlServerPort.Text = Talnelio.Common.Options.OptionSqlServerPort;
        }

        //---------------------------------------------------------------------
        public bool SaveSettings()
        {
            Talnelio.Common.Options.OptionForceUsingRemoteService = checkBoxforceUsingRemoteService.Checked;
            Talnelio.Common.Options.OptionUseIECookieBasedAuthentication = checkBoxuseIECookieBasedAuthentication.Checked;
            Talnelio.Common.Options.OptionUseRemoteDeployerProxyCache = checkBoxUseRemoteDeployerProxyCache.Checked;
            Talnelio.Common.Options.OptionUseSpnEndpointIdentity = checkBoxUseSpnEndpointIdentity.Checked;
            Talnelio.Common.Options.OptionDeploySourceMMField = radionBtnDeployMMField.Checked;
            Talnelio.Common.Options.OptionLanguageFilter = textBoxLanguageFilter.Text;
            Talnelio.Common.Options.OptionSqlServerPort = textBoxSqlServerPort.Text;
            // Written as true on every save, whatever the controls show; no control on this panel
            // reads or shows it.
            Talnelio.Common.Options.OptionUseAzureAuthentication = true; // Assume Azure Authentication
            // Always returns true, since no input is validated here.
            return true;
        }

        //---------------------------------------------------------------------
        public void ResetSettings()
        {
            checkBoxforceUsingRemoteService.Checked = false;
            checkBoxuseIECookieBasedAuthentication.Checked = false;
            checkBoxUseRemoteDeployerProxyCache.Checked = true;
            checkBoxUseSpnEndpointIdentity.Checked = false;
            radionBtnDeployMMField.Checked = false;
            textBoxLanguageFilter.Text = "1033;English";
            textBoxSqlServerPort.Text = "1433";
            // Checking radioButton1 last leaves the pair with exactly one selection, which the
            // next save stores as OptionDeploySourceMMField false.
            radioButton1.Checked = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and positions the controls; radioButton1 starts checked, so the radio pair
        /// already has a selection before ReadSettings runs.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.checkBoxforceUsingRemoteService = new System.Windows.Forms.CheckBox();
            this.checkBoxuseIECookieBasedAuthentication = new System.Windows.Forms.CheckBox();
            this.checkBoxUseRemoteDeployerProxyCache = new System.Windows.Forms.CheckBox();
            this.checkBoxUseSpnEndpointIdentity = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxLanguageFilter = new System.Windows.Forms.TextBox();
            this.textBoxSqlServerPort = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.radionBtnDeployMMField = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // checkBoxforceUsingRemoteService
            // 
            this.checkBoxforceUsingRemoteService.AutoSize = true;
            this.checkBoxforceUsingRemoteService.Location = new System.Drawing.Point(7, 2);
            this.checkBoxforceUsingRemoteService.Name = "checkBoxforceUsingRemoteService";
            this.checkBoxforceUsingRemoteService.Size = new System.Drawing.Size(224, 17);
            this.checkBoxforceUsingRemoteService.TabIndex = 1;
            this.checkBoxforceUsingRemoteService.Text = "Enable self-hosting of the Remote Service";
            this.toolTip1.SetToolTip(this.checkBoxforceUsingRemoteService, "Set this flag to True to enable self-hosting of Deployer Remote Service.");
            this.checkBoxforceUsingRemoteService.UseVisualStyleBackColor = true;
            // 
            // checkBoxuseIECookieBasedAuthentication
            // 
            this.checkBoxuseIECookieBasedAuthentication.AutoSize = true;
            this.checkBoxuseIECookieBasedAuthentication.Location = new System.Drawing.Point(7, 25);
            this.checkBoxuseIECookieBasedAuthentication.Name = "checkBoxuseIECookieBasedAuthentication";
            this.checkBoxuseIECookieBasedAuthentication.Size = new System.Drawing.Size(253, 17);
            this.checkBoxuseIECookieBasedAuthentication.TabIndex = 2;
            this.checkBoxuseIECookieBasedAuthentication.Text = "Use authentication cookie from Internet Explorer";
            this.checkBoxuseIECookieBasedAuthentication.UseVisualStyleBackColor = true;
            // 
            // checkBoxUseRemoteDeployerProxyCache
            // 
            this.checkBoxUseRemoteDeployerProxyCache.AutoSize = true;
            this.checkBoxUseRemoteDeployerProxyCache.Location = new System.Drawing.Point(7, 48);
            this.checkBoxUseRemoteDeployerProxyCache.Name = "checkBoxUseRemoteDeployerProxyCache";
            this.checkBoxUseRemoteDeployerProxyCache.Size = new System.Drawing.Size(277, 17);
            this.checkBoxUseRemoteDeployerProxyCache.TabIndex = 3;
            this.checkBoxUseRemoteDeployerProxyCache.Text = "Cache the Remote Service for improved performance";
            this.toolTip1.SetToolTip(this.checkBoxUseRemoteDeployerProxyCache, "When this flag is enabled the proxy object to the Deployer Remote handler is cach" +
        "ed and\r\n not created from scratch for each request. ");
            this.checkBoxUseRemoteDeployerProxyCache.UseVisualStyleBackColor = true;
            // 
            // checkBoxUseSpnEndpointIdentity
            // 
            this.checkBoxUseSpnEndpointIdentity.AutoSize = true;
            this.checkBoxUseSpnEndpointIdentity.Location = new System.Drawing.Point(7, 68);
            this.checkBoxUseSpnEndpointIdentity.Name = "checkBoxUseSpnEndpointIdentity";
            this.checkBoxUseSpnEndpointIdentity.Size = new System.Drawing.Size(369, 17);
            this.checkBoxUseSpnEndpointIdentity.TabIndex = 4;
            this.checkBoxUseSpnEndpointIdentity.Text = "Use WCF Service Endpoint Identity when connecting to Remote Service";
            this.checkBoxUseSpnEndpointIdentity.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(4, 136);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(464, 30);
            this.label1.TabIndex = 4;
            this.label1.Text = "Language filter for reading site templates. Separate multiple entries with commas" +
    ":";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxLanguageFilter
            // 
            this.textBoxLanguageFilter.Location = new System.Drawing.Point(33, 166);
            this.textBoxLanguageFilter.Name = "textBoxLanguageFilter";
            this.textBoxLanguageFilter.Size = new System.Drawing.Size(110, 20);
            this.textBoxLanguageFilter.TabIndex = 6;
            this.textBoxLanguageFilter.Text = "1033;English";
            // 
            // textBoxSqlServerPort
            // 
            this.textBoxSqlServerPort.Location = new System.Drawing.Point(33, 220);
            this.textBoxSqlServerPort.Name = "textBoxSqlServerPort";
            this.textBoxSqlServerPort.Size = new System.Drawing.Size(110, 20);
            this.textBoxSqlServerPort.TabIndex = 8;
            this.textBoxSqlServerPort.Text = "1433";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(4, 189);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(372, 28);
            this.label2.TabIndex = 7;
            this.label2.Text = "Specify the port used to connect to the SharePoint 2003 DB Server:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.label3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label3.Location = new System.Drawing.Point(7, 102);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(439, 2);
            this.label3.TabIndex = 5;
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Checked = true;
            this.radioButton1.Location = new System.Drawing.Point(7, 89);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(331, 17);
            this.radioButton1.TabIndex = 10;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "Migrate Managed Metadata field as Choice/Multichoice property.";
            this.radioButton1.UseVisualStyleBackColor = true;
            // 
            // radionBtnDeployMMField
            // 
            this.radionBtnDeployMMField.AutoSize = true;
            this.radionBtnDeployMMField.Location = new System.Drawing.Point(7, 110);
            this.radionBtnDeployMMField.Name = "radionBtnDeployMMField";
            this.radionBtnDeployMMField.Size = new System.Drawing.Size(302, 17);
            this.radionBtnDeployMMField.TabIndex = 11;
            this.radionBtnDeployMMField.Text = "Migrate Managed Metadata field preserving term hierarchy.";
            this.radionBtnDeployMMField.UseVisualStyleBackColor = true;
            // 
            // ConnectivityPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.radionBtnDeployMMField);
            this.Controls.Add(this.radioButton1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textBoxSqlServerPort);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBoxLanguageFilter);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.checkBoxUseSpnEndpointIdentity);
            this.Controls.Add(this.checkBoxUseRemoteDeployerProxyCache);
            this.Controls.Add(this.checkBoxuseIECookieBasedAuthentication);
            this.Controls.Add(this.checkBoxforceUsingRemoteService);
            this.Name = "ConnectivityPanel";
            this.Size = new System.Drawing.Size(445, 342);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}

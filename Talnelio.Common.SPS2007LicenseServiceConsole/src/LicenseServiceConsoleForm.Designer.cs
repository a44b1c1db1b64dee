namespace Talnelio.Common.SPS2007LicenseService
{
    partial class LicenseServiceConsoleForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button m_permanentLockButton;
        private System.Windows.Forms.Button m_applyButton;
        private System.Windows.Forms.ErrorProvider m_errorProvider;
        private System.Windows.Forms.Timer m_testConnectionTimer;
        private System.Windows.Forms.TabControl m_tabControl;
        private System.Windows.Forms.TabPage m_onlineTabPage;
        private System.Windows.Forms.GroupBox m_onlineGroupBox;
        private System.Windows.Forms.CheckBox m_showPasswordCheckBox;
        private System.Windows.Forms.PictureBox m_pictureBox;
        private System.Windows.Forms.TableLayoutPanel m_mainLayout;
        private System.Windows.Forms.FlowLayoutPanel m_licenseMachineDetailsValuesPanel;
        private System.Windows.Forms.Label m_usersLabel;
        private System.Windows.Forms.Label m_machinesLabel;
        private System.Windows.Forms.Label m_usersTotalLabel;
        private System.Windows.Forms.Label m_usersRemainingLabel;
        private System.Windows.Forms.Label m_machinesRemainingLabel;
        private System.Windows.Forms.FlowLayoutPanel m_licenseUserDetailsTotalsPanel;
        private System.Windows.Forms.FlowLayoutPanel m_licenseMachineDetailsLabelPanel;
        private System.Windows.Forms.Label m_machinesTotalLabel;
        private System.Windows.Forms.FlowLayoutPanel m_licenseUserDetailsValuesPanel;
        private System.Windows.Forms.FlowLayoutPanel m_licenseUserDetailsLabelsPanel;
        private System.Windows.Forms.FlowLayoutPanel m_serialsValuesPanel;
        private System.Windows.Forms.Label m_productNameLabel;
        private System.Windows.Forms.Label m_licenseStatusRedText;
        private System.Windows.Forms.Label m_licenseStatusLabel;
        private System.Windows.Forms.Button m_cloudLoginButton;
        private System.Windows.Forms.Label m_passwordLabel;
        private System.Windows.Forms.TextBox m_passwordTextBox;
        private System.Windows.Forms.Label m_userNameLabel;
        private System.Windows.Forms.TextBox m_userNameTextBox;
        private System.Windows.Forms.TabPage m_onPremTabPage;
        private System.Windows.Forms.GroupBox m_onPremGroupBox;
        private System.Windows.Forms.Label m_onPremWarningLabel;
        private System.Windows.Forms.CheckBox m_saveToFileCheckBox;
        private System.Windows.Forms.Label m_onPremDescriptionLabel;
        private System.Windows.Forms.TextBox m_licenseKeyTextBox;
        private System.Windows.Forms.Button m_copyChallengeCodeButton;
        private System.Windows.Forms.TextBox m_challengeCodeTextBox;
        private System.Windows.Forms.Button m_addLicenseKeyButton;
        private System.Windows.Forms.TabPage m_proxySettingsTabPage;
        private System.Windows.Forms.CheckBox m_proxyCheckBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label m_labelPassword;
        private System.Windows.Forms.Label m_labelUserName;
        private System.Windows.Forms.Label m_labelProxyAddress;
        private System.Windows.Forms.TextBox m_proxyPasswordTextBox;
        private System.Windows.Forms.TextBox m_proxyUserNameTextBox;
        private System.Windows.Forms.TextBox m_proxyAddressTextBox;
        private System.Windows.Forms.Button m_saveProxySettingsButton;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown m_nudTimeOut;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton radioButton2;
        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.Label m_usingProxyLabel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseServiceConsoleForm));
            this.m_permanentLockButton = new System.Windows.Forms.Button();
            this.m_errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.m_testConnectionTimer = new System.Windows.Forms.Timer(this.components);
            this.m_onPremTabPage = new System.Windows.Forms.TabPage();
            this.m_onPremGroupBox = new System.Windows.Forms.GroupBox();
            this.m_onPremWarningLabel = new System.Windows.Forms.Label();
            this.m_saveToFileCheckBox = new System.Windows.Forms.CheckBox();
            this.m_onPremDescriptionLabel = new System.Windows.Forms.Label();
            this.m_applyButton = new System.Windows.Forms.Button();
            this.m_onlineTabPage = new System.Windows.Forms.TabPage();
            this.m_onlineGroupBox = new System.Windows.Forms.GroupBox();
            this.m_addLicenseKeyButton = new System.Windows.Forms.Button();
            this.m_licenseKeyTextBox = new System.Windows.Forms.TextBox();
            this.m_copyChallengeCodeButton = new System.Windows.Forms.Button();
            this.m_challengeCodeTextBox = new System.Windows.Forms.TextBox();
            this.m_showPasswordCheckBox = new System.Windows.Forms.CheckBox();
            this.m_pictureBox = new System.Windows.Forms.PictureBox();
            this.m_mainLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_licenseMachineDetailsValuesPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.m_usersLabel = new System.Windows.Forms.Label();
            this.m_machinesLabel = new System.Windows.Forms.Label();
            this.m_usersTotalLabel = new System.Windows.Forms.Label();
            this.m_usersRemainingLabel = new System.Windows.Forms.Label();
            this.m_machinesRemainingLabel = new System.Windows.Forms.Label();
            this.m_licenseUserDetailsTotalsPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.m_licenseMachineDetailsLabelPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.m_machinesTotalLabel = new System.Windows.Forms.Label();
            this.m_licenseUserDetailsValuesPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.m_licenseUserDetailsLabelsPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.m_serialsValuesPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.m_productNameLabel = new System.Windows.Forms.Label();
            this.m_licenseStatusRedText = new System.Windows.Forms.Label();
            this.m_licenseStatusLabel = new System.Windows.Forms.Label();
            this.m_cloudLoginButton = new System.Windows.Forms.Button();
            this.m_passwordLabel = new System.Windows.Forms.Label();
            this.m_passwordTextBox = new System.Windows.Forms.TextBox();
            this.m_userNameLabel = new System.Windows.Forms.Label();
            this.m_userNameTextBox = new System.Windows.Forms.TextBox();
            this.m_tabControl = new System.Windows.Forms.TabControl();
            this.m_proxySettingsTabPage = new System.Windows.Forms.TabPage();
            this.m_usingProxyLabel = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.m_proxyUserNameTextBox = new System.Windows.Forms.TextBox();
            this.m_proxyPasswordTextBox = new System.Windows.Forms.TextBox();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.m_labelUserName = new System.Windows.Forms.Label();
            this.m_labelPassword = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.m_proxyCheckBox = new System.Windows.Forms.CheckBox();
            this.m_nudTimeOut = new System.Windows.Forms.NumericUpDown();
            this.m_proxyAddressTextBox = new System.Windows.Forms.TextBox();
            this.m_saveProxySettingsButton = new System.Windows.Forms.Button();
            this.m_labelProxyAddress = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).BeginInit();
            this.m_onPremTabPage.SuspendLayout();
            this.m_onPremGroupBox.SuspendLayout();
            this.m_onlineTabPage.SuspendLayout();
            this.m_onlineGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).BeginInit();
            this.m_mainLayout.SuspendLayout();
            this.m_tabControl.SuspendLayout();
            this.m_proxySettingsTabPage.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_nudTimeOut)).BeginInit();
            this.SuspendLayout();
            // 
            // m_permanentLockButton
            // 
            this.m_permanentLockButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_permanentLockButton.Location = new System.Drawing.Point(0, 0);
            this.m_permanentLockButton.Name = "requestLockButton";
            this.m_permanentLockButton.Size = new System.Drawing.Size(75, 46);
            this.m_permanentLockButton.TabIndex = 37;
            this.m_permanentLockButton.Text = "Lock license for Cloud";
            this.m_permanentLockButton.UseVisualStyleBackColor = true;
            // 
            // m_errorProvider
            // 
            this.m_errorProvider.ContainerControl = this;
            // 
            // m_testConnectionTimer
            // 
            this.m_testConnectionTimer.Interval = 2000;
            this.m_testConnectionTimer.Tick += new System.EventHandler(this.m_testConnectionTimer_Tick);
            // 
            // m_onPremTabPage
            // 
            this.m_onPremTabPage.Controls.Add(this.m_onPremGroupBox);
            this.m_onPremTabPage.Location = new System.Drawing.Point(4, 22);
            this.m_onPremTabPage.Name = "m_onPremTabPage";
            this.m_onPremTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.m_onPremTabPage.Size = new System.Drawing.Size(637, 595);
            this.m_onPremTabPage.TabIndex = 1;
            this.m_onPremTabPage.Text = "Manual Import";
            this.m_onPremTabPage.UseVisualStyleBackColor = true;
            // 
            // m_onPremGroupBox
            // 
            this.m_onPremGroupBox.Controls.Add(this.m_onPremWarningLabel);
            this.m_onPremGroupBox.Controls.Add(this.m_saveToFileCheckBox);
            this.m_onPremGroupBox.Controls.Add(this.m_onPremDescriptionLabel);
            this.m_onPremGroupBox.Controls.Add(this.m_applyButton);
            this.m_onPremGroupBox.Location = new System.Drawing.Point(4, 6);
            this.m_onPremGroupBox.Name = "m_onPremGroupBox";
            this.m_onPremGroupBox.Size = new System.Drawing.Size(628, 175);
            this.m_onPremGroupBox.TabIndex = 13;
            this.m_onPremGroupBox.TabStop = false;
            this.m_onPremGroupBox.Text = "Drag and drop your Storeapp license file";
            // 
            // m_onPremWarningLabel
            // 
            this.m_onPremWarningLabel.AutoSize = true;
            this.m_onPremWarningLabel.Location = new System.Drawing.Point(16, 68);
            this.m_onPremWarningLabel.Name = "m_onPremWarningLabel";
            this.m_onPremWarningLabel.Size = new System.Drawing.Size(386, 13);
            this.m_onPremWarningLabel.TabIndex = 13;
            this.m_onPremWarningLabel.Text = "Detach the license key from the product serial — license will be locked permanentl" +
                "y!";
            // 
            // m_saveToFileCheckBox
            // 
            this.m_saveToFileCheckBox.AutoSize = true;
            this.m_saveToFileCheckBox.Location = new System.Drawing.Point(19, 96);
            this.m_saveToFileCheckBox.Name = "m_saveToFileCheckBox";
            this.m_saveToFileCheckBox.Size = new System.Drawing.Size(359, 17);
            this.m_saveToFileCheckBox.TabIndex = 12;
            this.m_saveToFileCheckBox.Text = "Save support request message in the file  (Storeapp-SupportRequestFromLicenseServ" +
                "iceConsole.txt)";
            this.m_saveToFileCheckBox.UseVisualStyleBackColor = true;
            this.m_saveToFileCheckBox.CheckedChanged += new System.EventHandler(this.m_saveToFileCheckBox_CheckedChanged);
            // 
            // m_onPremDescriptionLabel
            // 
            this.m_onPremDescriptionLabel.Location = new System.Drawing.Point(16, 33);
            this.m_onPremDescriptionLabel.Name = StringDecoder.Decode(34286);
            this.m_onPremDescriptionLabel.Size = new System.Drawing.Size(575, 44);
            this.m_onPremDescriptionLabel.TabIndex = 11;
            this.m_onPremDescriptionLabel.Text = StringDecoder.Decode(34199);
            // 
            // m_applyButton
            // 
            this.m_applyButton.Enabled = false;
            this.m_applyButton.Location = new System.Drawing.Point(19, 127);
            this.m_applyButton.Name = "m_applyButton";
            this.m_applyButton.Size = new System.Drawing.Size(179, 28);
            this.m_applyButton.TabIndex = 9;
            this.m_applyButton.Text = "Apply";
            this.m_applyButton.UseVisualStyleBackColor = true;
            this.m_applyButton.Click += new System.EventHandler(this.m_applyButton_Click);
            // 
            // m_onlineTabPage
            // 
            this.m_onlineTabPage.Controls.Add(this.m_onlineGroupBox);
            this.m_onlineTabPage.Location = new System.Drawing.Point(4, 22);
            this.m_onlineTabPage.Name = StringDecoder.Decode(34011);
            this.m_onlineTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.m_onlineTabPage.Size = new System.Drawing.Size(637, 595);
            this.m_onlineTabPage.TabIndex = 0;
            this.m_onlineTabPage.Text = StringDecoder.Decode(36833);
            // 
            // m_onlineGroupBox
            // 
            this.m_onlineGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_onlineGroupBox.Controls.Add(this.m_addLicenseKeyButton);
            this.m_onlineGroupBox.Controls.Add(this.m_licenseKeyTextBox);
            this.m_onlineGroupBox.Controls.Add(this.m_copyChallengeCodeButton);
            this.m_onlineGroupBox.Controls.Add(this.m_challengeCodeTextBox);
            this.m_onlineGroupBox.Controls.Add(this.m_showPasswordCheckBox);
            this.m_onlineGroupBox.Controls.Add(this.m_pictureBox);
            this.m_onlineGroupBox.Controls.Add(this.m_mainLayout);
            this.m_onlineGroupBox.Controls.Add(this.m_productNameLabel);
            this.m_onlineGroupBox.Controls.Add(this.m_licenseStatusRedText);
            this.m_onlineGroupBox.Controls.Add(this.m_licenseStatusLabel);
            this.m_onlineGroupBox.Controls.Add(this.m_cloudLoginButton);
            this.m_onlineGroupBox.Controls.Add(this.m_passwordLabel);
            this.m_onlineGroupBox.Controls.Add(this.m_passwordTextBox);
            this.m_onlineGroupBox.Controls.Add(this.m_userNameLabel);
            this.m_onlineGroupBox.Controls.Add(this.m_userNameTextBox);
            this.m_onlineGroupBox.Location = new System.Drawing.Point(6, 1);
            this.m_onlineGroupBox.Name = StringDecoder.Decode(33102);
            this.m_onlineGroupBox.Size = new System.Drawing.Size(625, 588);
            this.m_onlineGroupBox.TabIndex = 20;
            this.m_onlineGroupBox.TabStop = false;
            // 
            // m_addLicenseKeyButton
            // 
            this.m_addLicenseKeyButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_addLicenseKeyButton.Location = new System.Drawing.Point(544, 47);
            this.m_addLicenseKeyButton.Name = StringDecoder.Decode(33144);
            this.m_addLicenseKeyButton.Size = new System.Drawing.Size(75, 23);
            this.m_addLicenseKeyButton.TabIndex = 28;
            this.m_addLicenseKeyButton.Text = StringDecoder.Decode(34365);
            this.m_addLicenseKeyButton.UseVisualStyleBackColor = true;
            this.m_addLicenseKeyButton.Click += new System.EventHandler(this.m_addLicenseKeyButton_Click);
            // 
            // m_licenseKeyTextBox
            // 
            this.m_licenseKeyTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_licenseKeyTextBox.Enabled = false;
            this.m_licenseKeyTextBox.Location = new System.Drawing.Point(86, 48);
            this.m_licenseKeyTextBox.Name = StringDecoder.Decode(34338);
            this.m_licenseKeyTextBox.Size = new System.Drawing.Size(441, 20);
            this.m_licenseKeyTextBox.TabIndex = 27;
            // 
            // m_copyChallengeCodeButton
            // 
            this.m_copyChallengeCodeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_copyChallengeCodeButton.Location = new System.Drawing.Point(544, 18);
            this.m_copyChallengeCodeButton.Name = StringDecoder.Decode(34263);
            this.m_copyChallengeCodeButton.Size = new System.Drawing.Size(75, 23);
            this.m_copyChallengeCodeButton.TabIndex = 25;
            this.m_copyChallengeCodeButton.Text = StringDecoder.Decode(34271);
            this.m_copyChallengeCodeButton.UseVisualStyleBackColor = true;
            this.m_copyChallengeCodeButton.Click += new System.EventHandler(this.m_copyChallengeCodeButton_Click);
            // 
            // m_challengeCodeTextBox
            // 
            this.m_challengeCodeTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_challengeCodeTextBox.Enabled = false;
            this.m_challengeCodeTextBox.Location = new System.Drawing.Point(86, 21);
            this.m_challengeCodeTextBox.Name = StringDecoder.Decode(33513);
            this.m_challengeCodeTextBox.Size = new System.Drawing.Size(441, 20);
            this.m_challengeCodeTextBox.TabIndex = 24;
            // 
            // m_showPasswordCheckBox
            // 
            this.m_showPasswordCheckBox.AutoSize = true;
            this.m_showPasswordCheckBox.Location = new System.Drawing.Point(447, 75);
            this.m_showPasswordCheckBox.Name = StringDecoder.Decode(33435);
            this.m_showPasswordCheckBox.Size = new System.Drawing.Size(149, 17);
            this.m_showPasswordCheckBox.TabIndex = 22;
            this.m_showPasswordCheckBox.Text = StringDecoder.Decode(33413);
            this.m_showPasswordCheckBox.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.m_showPasswordCheckBox.UseMnemonic = false;
            this.m_showPasswordCheckBox.UseVisualStyleBackColor = true;
            this.m_showPasswordCheckBox.Visible = false;
            // 
            // m_pictureBox
            // 
            this.m_pictureBox.BackColor = System.Drawing.SystemColors.Window;
            this.m_pictureBox.Image = global::Talnelio.Common.SPS2007LicenseService.Properties.Resources.PrimaryBitmap;
            this.m_pictureBox.Location = new System.Drawing.Point(413, 48);
            this.m_pictureBox.Name = "m_pictureBox";
            this.m_pictureBox.Size = new System.Drawing.Size(25, 18);
            this.m_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.m_pictureBox.TabIndex = 21;
            this.m_pictureBox.TabStop = false;
            this.m_pictureBox.Click += new System.EventHandler(this.m_pictureBox_Click);
            this.m_pictureBox.MouseEnter += new System.EventHandler(this.m_pictureBox_MouseEnter);
            this.m_pictureBox.MouseLeave += new System.EventHandler(this.m_pictureBox_MouseLeave);
            // 
            // m_mainLayout
            // 
            this.m_mainLayout.AutoScroll = true;
            this.m_mainLayout.ColumnCount = 3;
            this.m_mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.m_mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.m_mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.m_mainLayout.Controls.Add(this.m_licenseMachineDetailsValuesPanel, 1, 3);
            this.m_mainLayout.Controls.Add(this.m_usersLabel, 0, 0);
            this.m_mainLayout.Controls.Add(this.m_machinesLabel, 0, 2);
            this.m_mainLayout.Controls.Add(this.m_usersTotalLabel, 2, 0);
            this.m_mainLayout.Controls.Add(this.m_usersRemainingLabel, 1, 0);
            this.m_mainLayout.Controls.Add(this.m_machinesRemainingLabel, 1, 2);
            this.m_mainLayout.Controls.Add(this.m_licenseUserDetailsTotalsPanel, 2, 1);
            this.m_mainLayout.Controls.Add(this.m_licenseMachineDetailsLabelPanel, 0, 3);
            this.m_mainLayout.Controls.Add(this.m_machinesTotalLabel, 2, 2);
            this.m_mainLayout.Controls.Add(this.m_licenseUserDetailsValuesPanel, 1, 1);
            this.m_mainLayout.Controls.Add(this.m_licenseUserDetailsLabelsPanel, 0, 1);
            this.m_mainLayout.Controls.Add(this.m_serialsValuesPanel, 2, 3);
            this.m_mainLayout.Location = new System.Drawing.Point(6, 241);
            this.m_mainLayout.Name = "m_mainLayout";
            this.m_mainLayout.RowCount = 4;
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.Size = new System.Drawing.Size(534, 333);
            this.m_mainLayout.TabIndex = 20;
            // 
            // m_licenseMachineDetailsValuesPanel
            // 
            this.m_licenseMachineDetailsValuesPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_licenseMachineDetailsValuesPanel.AutoSize = true;
            this.m_licenseMachineDetailsValuesPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_licenseMachineDetailsValuesPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.m_licenseMachineDetailsValuesPanel.Location = new System.Drawing.Point(424, 47);
            this.m_licenseMachineDetailsValuesPanel.Name = StringDecoder.Decode(33502);
            this.m_licenseMachineDetailsValuesPanel.Size = new System.Drawing.Size(0, 0);
            this.m_licenseMachineDetailsValuesPanel.TabIndex = 18;
            this.m_licenseMachineDetailsValuesPanel.WrapContents = false;
            // 
            // m_usersLabel
            // 
            this.m_usersLabel.AutoSize = true;
            this.m_usersLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_usersLabel.Location = new System.Drawing.Point(3, 0);
            this.m_usersLabel.Name = "m_usersLabel";
            this.m_usersLabel.Size = new System.Drawing.Size(63, 15);
            this.m_usersLabel.TabIndex = 10;
            this.m_usersLabel.Text = "Client";
            // 
            // m_machinesLabel
            // 
            this.m_machinesLabel.AutoSize = true;
            this.m_machinesLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_machinesLabel.Location = new System.Drawing.Point(3, 25);
            this.m_machinesLabel.Name = StringDecoder.Decode(33076);
            this.m_machinesLabel.Size = new System.Drawing.Size(59, 15);
            this.m_machinesLabel.TabIndex = 16;
            this.m_machinesLabel.Text = StringDecoder.Decode(35783);
            // 
            // m_usersTotalLabel
            // 
            this.m_usersTotalLabel.AutoSize = true;
            this.m_usersTotalLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_usersTotalLabel.Location = new System.Drawing.Point(430, 0);
            this.m_usersTotalLabel.Name = StringDecoder.Decode(33057);
            this.m_usersTotalLabel.Padding = new System.Windows.Forms.Padding(2);
            this.m_usersTotalLabel.Size = new System.Drawing.Size(47, 19);
            this.m_usersTotalLabel.TabIndex = 14;
            this.m_usersTotalLabel.Text = StringDecoder.Decode(35806);
            // 
            // m_usersRemainingLabel
            // 
            this.m_usersRemainingLabel.AutoSize = true;
            this.m_usersRemainingLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_usersRemainingLabel.Location = new System.Drawing.Point(270, 0);
            this.m_usersRemainingLabel.Name = StringDecoder.Decode(32985);
            this.m_usersRemainingLabel.Padding = new System.Windows.Forms.Padding(2);
            this.m_usersRemainingLabel.Size = new System.Drawing.Size(85, 19);
            this.m_usersRemainingLabel.TabIndex = 12;
            this.m_usersRemainingLabel.Text = StringDecoder.Decode(35797);
            // 
            // m_machinesRemainingLabel
            // 
            this.m_machinesRemainingLabel.AutoSize = true;
            this.m_machinesRemainingLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_machinesRemainingLabel.Location = new System.Drawing.Point(270, 25);
            this.m_machinesRemainingLabel.Name = StringDecoder.Decode(33704);
            this.m_machinesRemainingLabel.Padding = new System.Windows.Forms.Padding(2);
            this.m_machinesRemainingLabel.Size = new System.Drawing.Size(85, 19);
            this.m_machinesRemainingLabel.TabIndex = 12;
            this.m_machinesRemainingLabel.Text = StringDecoder.Decode(35797);
            // 
            // m_licenseUserDetailsTotalsPanel
            // 
            this.m_licenseUserDetailsTotalsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_licenseUserDetailsTotalsPanel.AutoSize = true;
            this.m_licenseUserDetailsTotalsPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_licenseUserDetailsTotalsPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.m_licenseUserDetailsTotalsPanel.Location = new System.Drawing.Point(531, 22);
            this.m_licenseUserDetailsTotalsPanel.Name = StringDecoder.Decode(33629);
            this.m_licenseUserDetailsTotalsPanel.Size = new System.Drawing.Size(0, 0);
            this.m_licenseUserDetailsTotalsPanel.TabIndex = 15;
            this.m_licenseUserDetailsTotalsPanel.WrapContents = false;
            // 
            // m_licenseMachineDetailsLabelPanel
            // 
            this.m_licenseMachineDetailsLabelPanel.AutoSize = true;
            this.m_licenseMachineDetailsLabelPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_licenseMachineDetailsLabelPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_licenseMachineDetailsLabelPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.m_licenseMachineDetailsLabelPanel.Location = new System.Drawing.Point(3, 47);
            this.m_licenseMachineDetailsLabelPanel.Name = StringDecoder.Decode(34383);
            this.m_licenseMachineDetailsLabelPanel.Size = new System.Drawing.Size(261, 283);
            this.m_licenseMachineDetailsLabelPanel.TabIndex = 17;
            this.m_licenseMachineDetailsLabelPanel.WrapContents = false;
            // 
            // m_machinesTotalLabel
            // 
            this.m_machinesTotalLabel.AutoSize = true;
            this.m_machinesTotalLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_machinesTotalLabel.Location = new System.Drawing.Point(430, 25);
            this.m_machinesTotalLabel.Name = StringDecoder.Decode(34404);
            this.m_machinesTotalLabel.Padding = new System.Windows.Forms.Padding(2);
            this.m_machinesTotalLabel.Size = new System.Drawing.Size(47, 19);
            this.m_machinesTotalLabel.TabIndex = 14;
            this.m_machinesTotalLabel.Text = StringDecoder.Decode(35806);
            // 
            // m_licenseUserDetailsValuesPanel
            // 
            this.m_licenseUserDetailsValuesPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_licenseUserDetailsValuesPanel.AutoSize = true;
            this.m_licenseUserDetailsValuesPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_licenseUserDetailsValuesPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.m_licenseUserDetailsValuesPanel.Location = new System.Drawing.Point(424, 22);
            this.m_licenseUserDetailsValuesPanel.Name = "m_licenseUserDetailsValuesPanel";
            this.m_licenseUserDetailsValuesPanel.Size = new System.Drawing.Size(0, 0);
            this.m_licenseUserDetailsValuesPanel.TabIndex = 13;
            this.m_licenseUserDetailsValuesPanel.WrapContents = false;
            // 
            // m_licenseUserDetailsLabelsPanel
            // 
            this.m_licenseUserDetailsLabelsPanel.AutoSize = true;
            this.m_licenseUserDetailsLabelsPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_licenseUserDetailsLabelsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_licenseUserDetailsLabelsPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.m_licenseUserDetailsLabelsPanel.Location = new System.Drawing.Point(3, 22);
            this.m_licenseUserDetailsLabelsPanel.Name = StringDecoder.Decode(33212);
            this.m_licenseUserDetailsLabelsPanel.Size = new System.Drawing.Size(261, 1);
            this.m_licenseUserDetailsLabelsPanel.TabIndex = 11;
            this.m_licenseUserDetailsLabelsPanel.WrapContents = false;
            // 
            // m_serialsValuesPanel
            // 
            this.m_serialsValuesPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_serialsValuesPanel.AutoSize = true;
            this.m_serialsValuesPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_serialsValuesPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.m_serialsValuesPanel.Location = new System.Drawing.Point(531, 47);
            this.m_serialsValuesPanel.Name = StringDecoder.Decode(33109);
            this.m_serialsValuesPanel.Size = new System.Drawing.Size(0, 0);
            this.m_serialsValuesPanel.TabIndex = 19;
            this.m_serialsValuesPanel.WrapContents = false;
            // 
            // m_productNameLabel
            // 
            this.m_productNameLabel.AutoSize = true;
            this.m_productNameLabel.Location = new System.Drawing.Point(6, 94);
            this.m_productNameLabel.Margin = new System.Windows.Forms.Padding(3);
            this.m_productNameLabel.MaximumSize = new System.Drawing.Size(521, 130);
            this.m_productNameLabel.Name = "productNameLabel";
            this.m_productNameLabel.Size = new System.Drawing.Size(74, 13);
            this.m_productNameLabel.TabIndex = 8;
            this.m_productNameLabel.Text = "Product Name:";
            // 
            // m_licenseStatusRedText
            // 
            this.m_licenseStatusRedText.AutoSize = true;
            this.m_licenseStatusRedText.ForeColor = System.Drawing.Color.Red;
            this.m_licenseStatusRedText.Location = new System.Drawing.Point(94, 75);
            this.m_licenseStatusRedText.Margin = new System.Windows.Forms.Padding(3);
            this.m_licenseStatusRedText.Name = "licenseStatusRedText";
            this.m_licenseStatusRedText.Size = new System.Drawing.Size(275, 13);
            this.m_licenseStatusRedText.TabIndex = 7;
            this.m_licenseStatusRedText.Text = "The current license does not allow this user to view this product.\r\n";
            this.m_licenseStatusRedText.Visible = false;
            // 
            // m_licenseStatusLabel
            // 
            this.m_licenseStatusLabel.AutoSize = true;
            this.m_licenseStatusLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_licenseStatusLabel.Location = new System.Drawing.Point(6, 75);
            this.m_licenseStatusLabel.Margin = new System.Windows.Forms.Padding(3);
            this.m_licenseStatusLabel.Name = "licenseStatusLabel";
            this.m_licenseStatusLabel.Size = new System.Drawing.Size(82, 13);
            this.m_licenseStatusLabel.TabIndex = 6;
            this.m_licenseStatusLabel.Text = "Status Message:";
            // 
            // m_cloudLoginButton
            // 
            this.m_cloudLoginButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_cloudLoginButton.Location = new System.Drawing.Point(447, 45);
            this.m_cloudLoginButton.Name = "m_addProxyAddressButton";
            this.m_cloudLoginButton.Size = new System.Drawing.Size(96, 23);
            this.m_cloudLoginButton.TabIndex = 5;
            this.m_cloudLoginButton.Text = "Test Connection";
            this.m_cloudLoginButton.UseVisualStyleBackColor = true;
            this.m_cloudLoginButton.Click += new System.EventHandler(this.m_cloudLoginButton_Click);
            // 
            // m_passwordLabel
            // 
            this.m_passwordLabel.AutoSize = true;
            this.m_passwordLabel.Location = new System.Drawing.Point(6, 53);
            this.m_passwordLabel.Name = "m_usernameTextBox";
            this.m_passwordLabel.Size = new System.Drawing.Size(56, 13);
            this.m_passwordLabel.TabIndex = 3;
            this.m_passwordLabel.Text = "Username";
            // 
            // m_passwordTextBox
            // 
            this.m_passwordTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_passwordTextBox.Location = new System.Drawing.Point(92, 47);
            this.m_passwordTextBox.MaxLength = 60;
            this.m_passwordTextBox.Name = StringDecoder.Decode(33166);
            this.m_passwordTextBox.PasswordChar = '*';
            this.m_passwordTextBox.Size = new System.Drawing.Size(349, 20);
            this.m_passwordTextBox.TabIndex = 4;
            // 
            // m_userNameLabel
            // 
            this.m_userNameLabel.AutoSize = true;
            this.m_userNameLabel.Location = new System.Drawing.Point(6, 24);
            this.m_userNameLabel.Name = "m_localLicenseKeyLabel";
            this.m_userNameLabel.Size = new System.Drawing.Size(58, 13);
            this.m_userNameLabel.TabIndex = 0;
            this.m_userNameLabel.Text = "License Status:";
            // 
            // m_userNameTextBox
            // 
            this.m_userNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_userNameTextBox.Location = new System.Drawing.Point(92, 21);
            this.m_userNameTextBox.Name = StringDecoder.Decode(33134);
            this.m_userNameTextBox.Size = new System.Drawing.Size(349, 20);
            this.m_userNameTextBox.TabIndex = 1;
            // 
            // m_tabControl
            // 
            this.m_tabControl.Controls.Add(this.m_onlineTabPage);
            this.m_tabControl.Controls.Add(this.m_onPremTabPage);
            this.m_tabControl.Controls.Add(this.m_proxySettingsTabPage);
            this.m_tabControl.HotTrack = true;
            this.m_tabControl.ImeMode = System.Windows.Forms.ImeMode.Hiragana;
            this.m_tabControl.Location = new System.Drawing.Point(10, 10);
            this.m_tabControl.Margin = new System.Windows.Forms.Padding(1);
            this.m_tabControl.Name = StringDecoder.Decode(33052);
            this.m_tabControl.SelectedIndex = 0;
            this.m_tabControl.Size = new System.Drawing.Size(645, 621);
            this.m_tabControl.TabIndex = 0;
            this.m_tabControl.SelectedIndexChanged += new System.EventHandler(this.m_tabControl_SelectedIndexChanged);
            // 
            // m_proxySettingsTabPage
            // 
            this.m_proxySettingsTabPage.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.m_proxySettingsTabPage.Controls.Add(this.m_usingProxyLabel);
            this.m_proxySettingsTabPage.Controls.Add(this.groupBox1);
            this.m_proxySettingsTabPage.Controls.Add(this.label3);
            this.m_proxySettingsTabPage.Controls.Add(this.m_proxyCheckBox);
            this.m_proxySettingsTabPage.Controls.Add(this.m_nudTimeOut);
            this.m_proxySettingsTabPage.Controls.Add(this.m_proxyAddressTextBox);
            this.m_proxySettingsTabPage.Controls.Add(this.m_saveProxySettingsButton);
            this.m_proxySettingsTabPage.Controls.Add(this.m_labelProxyAddress);
            this.m_proxySettingsTabPage.Controls.Add(this.label2);
            this.m_proxySettingsTabPage.Location = new System.Drawing.Point(4, 22);
            this.m_proxySettingsTabPage.Name = "m_proxySettingsTabPage";
            this.m_proxySettingsTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.m_proxySettingsTabPage.Size = new System.Drawing.Size(637, 595);
            this.m_proxySettingsTabPage.TabIndex = 2;
            this.m_proxySettingsTabPage.Text = "Proxy Settings";
            // 
            // m_usingProxyLabel
            // 
            this.m_usingProxyLabel.AutoSize = true;
            this.m_usingProxyLabel.ForeColor = System.Drawing.Color.SeaGreen;
            this.m_usingProxyLabel.Location = new System.Drawing.Point(128, 24);
            this.m_usingProxyLabel.Name = StringDecoder.Decode(33633);
            this.m_usingProxyLabel.Size = new System.Drawing.Size(87, 13);
            this.m_usingProxyLabel.TabIndex = 14;
            this.m_usingProxyLabel.Text = StringDecoder.Decode(33556);
            this.m_usingProxyLabel.Visible = false;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radioButton2);
            this.groupBox1.Controls.Add(this.m_proxyUserNameTextBox);
            this.groupBox1.Controls.Add(this.m_proxyPasswordTextBox);
            this.groupBox1.Controls.Add(this.radioButton1);
            this.groupBox1.Controls.Add(this.m_labelUserName);
            this.groupBox1.Controls.Add(this.m_labelPassword);
            this.groupBox1.Location = new System.Drawing.Point(22, 126);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(318, 124);
            this.groupBox1.TabIndex = 13;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Standart Proxy Server";
            // 
            // radioButton2
            // 
            this.radioButton2.AutoSize = true;
            this.radioButton2.Location = new System.Drawing.Point(134, 19);
            this.radioButton2.Name = StringDecoder.Decode(33599);
            this.radioButton2.Size = new System.Drawing.Size(91, 17);
            this.radioButton2.TabIndex = 1;
            this.radioButton2.TabStop = true;
            this.radioButton2.Text = StringDecoder.Decode(33488);
            this.radioButton2.UseVisualStyleBackColor = true;
            this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
            // 
            // m_proxyUserNameTextBox
            // 
            this.m_proxyUserNameTextBox.Location = new System.Drawing.Point(87, 49);
            this.m_proxyUserNameTextBox.Name = StringDecoder.Decode(33947);
            this.m_proxyUserNameTextBox.Size = new System.Drawing.Size(213, 20);
            this.m_proxyUserNameTextBox.TabIndex = 2;
            // 
            // m_proxyPasswordTextBox
            // 
            this.m_proxyPasswordTextBox.Location = new System.Drawing.Point(87, 88);
            this.m_proxyPasswordTextBox.Name = StringDecoder.Decode(33922);
            this.m_proxyPasswordTextBox.PasswordChar = '*';
            this.m_proxyPasswordTextBox.Size = new System.Drawing.Size(213, 20);
            this.m_proxyPasswordTextBox.TabIndex = 3;
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Location = new System.Drawing.Point(17, 19);
            this.radioButton1.Name = StringDecoder.Decode(33933);
            this.radioButton1.Size = new System.Drawing.Size(83, 17);
            this.radioButton1.TabIndex = 0;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = StringDecoder.Decode(33978);
            this.radioButton1.UseVisualStyleBackColor = true;
            this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
            // 
            // m_labelUserName
            // 
            this.m_labelUserName.AutoSize = true;
            this.m_labelUserName.Location = new System.Drawing.Point(14, 52);
            this.m_labelUserName.Name = StringDecoder.Decode(36496);
            this.m_labelUserName.Size = new System.Drawing.Size(60, 13);
            this.m_labelUserName.TabIndex = 6;
            this.m_labelUserName.Text = StringDecoder.Decode(34486);
            // 
            // m_labelPassword
            // 
            this.m_labelPassword.AutoSize = true;
            this.m_labelPassword.Location = new System.Drawing.Point(14, 95);
            this.m_labelPassword.Name = StringDecoder.Decode(34464);
            this.m_labelPassword.Size = new System.Drawing.Size(53, 13);
            this.m_labelPassword.TabIndex = 7;
            this.m_labelPassword.Text = "Password";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(293, 91);
            this.label3.Name = StringDecoder.Decode(34473);
            this.label3.Size = new System.Drawing.Size(47, 13);
            this.label3.TabIndex = 11;
            this.label3.Text = StringDecoder.Decode(34478);
            // 
            // m_proxyCheckBox
            // 
            this.m_proxyCheckBox.AutoSize = true;
            this.m_proxyCheckBox.Location = new System.Drawing.Point(22, 24);
            this.m_proxyCheckBox.Name = "m_proxyCheckBox";
            this.m_proxyCheckBox.Size = new System.Drawing.Size(100, 17);
            this.m_proxyCheckBox.TabIndex = 0;
            this.m_proxyCheckBox.Text = "Отметьте чекбокс, если используется Proxy-сервер ";
            this.m_proxyCheckBox.UseVisualStyleBackColor = true;
            this.m_proxyCheckBox.CheckedChanged += new System.EventHandler(this.m_proxyCheckBox_CheckedChanged);
            // 
            // m_nudTimeOut
            // 
            this.m_nudTimeOut.Location = new System.Drawing.Point(99, 84);
            this.m_nudTimeOut.Name = StringDecoder.Decode(33240);
            this.m_nudTimeOut.Size = new System.Drawing.Size(188, 20);
            this.m_nudTimeOut.TabIndex = 10;
            // 
            // m_proxyAddressTextBox
            // 
            this.m_proxyAddressTextBox.Location = new System.Drawing.Point(99, 47);
            this.m_proxyAddressTextBox.Name = "m_proxyAddressTextBox";
            this.m_proxyAddressTextBox.Size = new System.Drawing.Size(241, 20);
            this.m_proxyAddressTextBox.TabIndex = 1;
            // 
            // m_saveProxySettingsButton
            // 
            this.m_saveProxySettingsButton.Location = new System.Drawing.Point(22, 256);
            this.m_saveProxySettingsButton.Name = "m_saveProxySettingsButton";
            this.m_saveProxySettingsButton.Size = new System.Drawing.Size(93, 23);
            this.m_saveProxySettingsButton.TabIndex = 9;
            this.m_saveProxySettingsButton.Text = "Apply Settings";
            this.m_saveProxySettingsButton.UseVisualStyleBackColor = true;
            this.m_saveProxySettingsButton.Click += new System.EventHandler(this.m_saveProxySettingsButton_Click);
            // 
            // m_labelProxyAddress
            // 
            this.m_labelProxyAddress.AutoSize = true;
            this.m_labelProxyAddress.Location = new System.Drawing.Point(19, 54);
            this.m_labelProxyAddress.Name = "m_labelProxyAddress";
            this.m_labelProxyAddress.Size = new System.Drawing.Size(74, 13);
            this.m_labelProxyAddress.TabIndex = 5;
            this.m_labelProxyAddress.Text = "Proxy Address";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(19, 91);
            this.label2.Name = StringDecoder.Decode(34242);
            this.label2.Size = new System.Drawing.Size(45, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "Timeout";
            // 
            // LicenseServiceConsoleForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(665, 640);
            this.Controls.Add(this.m_tabControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Storeapp License Service Console";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Storeapp for SharePoint - License Service Console";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LicenseServiceConsoleForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).EndInit();
            this.m_onPremTabPage.ResumeLayout(false);
            this.m_onPremGroupBox.ResumeLayout(false);
            this.m_onPremGroupBox.PerformLayout();
            this.m_onlineTabPage.ResumeLayout(false);
            this.m_onlineGroupBox.ResumeLayout(false);
            this.m_onlineGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).EndInit();
            this.m_mainLayout.ResumeLayout(false);
            this.m_mainLayout.PerformLayout();
            this.m_tabControl.ResumeLayout(false);
            this.m_proxySettingsTabPage.ResumeLayout(false);
            this.m_proxySettingsTabPage.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_nudTimeOut)).EndInit();
            this.ResumeLayout(false);

        }
    }
}

namespace Talnelio.DE2.OptionPanels
{
    partial class DeltaPanel
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox checkBoxDeploySecurity;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.ComboBox comboBoxVersionDeploymentChoiceList;
        private System.Windows.Forms.CheckBox checkBoxMinorAsMajor;
        private System.Windows.Forms.CheckBox checkBoxApprovedOnly;
        private System.Windows.Forms.GroupBox groupBoxModifiedDate;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox comboIncrementalModified;
        private System.Windows.Forms.DateTimePicker datetimeIncrementalModifiedDateTime1;
        private System.Windows.Forms.DateTimePicker datetimeIncrementalModifiedDateTime2;
        private System.Windows.Forms.GroupBox groupBoxOnlyLastVersions;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NumericUpDown numericUDVersions;
        private System.Windows.Forms.Label labelVersions;
        private System.Windows.Forms.GroupBox groupBoxMajorAndMinorVersion;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown numericUDDeployMinorVerNum;
        private System.Windows.Forms.NumericUpDown numericUDDeployMajorVerNum;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox checkBoxUseGlobalMapping;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.CheckBox checkBoxUseExistingContainers;
        private System.Windows.Forms.GroupBox groupBoxDuplicateFileNames;
        private System.Windows.Forms.RadioButton radioButtonExistingSkip;
        private System.Windows.Forms.RadioButton radioButtonExistingOverwrite;
        private System.Windows.Forms.RadioButton radioButtonExistingSuffix;
        private System.Windows.Forms.GroupBox groupBoxIncrementalMigration;
        private System.Windows.Forms.RadioButton radioButtonIncrementalMigration;
        private System.Windows.Forms.GroupBox groupBoxIncrementalOptions;
        private System.Windows.Forms.RadioButton radioButtonIncrementalMigrationUpdateSecurityOnly;
        private System.Windows.Forms.RadioButton radioButtonIncrementalMigrationAddVersion;
        private System.Windows.Forms.RadioButton radioButtonIncrementalMigrationUpdateProperties;
        private System.Windows.Forms.CheckBox checkBoxSkipNewItems;
        private System.Windows.Forms.GroupBox groupBoxSecurityOption;
        private System.Windows.Forms.RadioButton radioButtonOverWriteAll;
        private System.Windows.Forms.RadioButton radioButtonOverWriteMapped;
        private System.Windows.Forms.CheckBox checkBoxSkipSecurityforExisting;
        private System.Windows.Forms.GroupBox groupBoxExistingOptions;

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.checkBoxDeploySecurity = new System.Windows.Forms.CheckBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.checkBoxUseGlobalMapping = new System.Windows.Forms.CheckBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.comboBoxVersionDeploymentChoiceList = new System.Windows.Forms.ComboBox();
            this.checkBoxMinorAsMajor = new System.Windows.Forms.CheckBox();
            this.checkBoxApprovedOnly = new System.Windows.Forms.CheckBox();
            this.groupBoxModifiedDate = new System.Windows.Forms.GroupBox();
            this.label7 = new System.Windows.Forms.Label();
            this.comboIncrementalModified = new System.Windows.Forms.ComboBox();
            this.datetimeIncrementalModifiedDateTime1 = new System.Windows.Forms.DateTimePicker();
            this.datetimeIncrementalModifiedDateTime2 = new System.Windows.Forms.DateTimePicker();
            this.groupBoxOnlyLastVersions = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.numericUDVersions = new System.Windows.Forms.NumericUpDown();
            this.labelVersions = new System.Windows.Forms.Label();
            this.groupBoxMajorAndMinorVersion = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this.numericUDDeployMinorVerNum = new System.Windows.Forms.NumericUpDown();
            this.numericUDDeployMajorVerNum = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.checkBoxUseExistingContainers = new System.Windows.Forms.CheckBox();
            this.groupBoxDuplicateFileNames = new System.Windows.Forms.GroupBox();
            this.radioButtonExistingSkip = new System.Windows.Forms.RadioButton();
            this.radioButtonExistingOverwrite = new System.Windows.Forms.RadioButton();
            this.radioButtonExistingSuffix = new System.Windows.Forms.RadioButton();
            this.groupBoxIncrementalMigration = new System.Windows.Forms.GroupBox();
            this.groupBoxIncrementalOptions = new System.Windows.Forms.GroupBox();
            this.radioButtonIncrementalMigrationUpdateSecurityOnly = new System.Windows.Forms.RadioButton();
            this.radioButtonIncrementalMigrationAddVersion = new System.Windows.Forms.RadioButton();
            this.radioButtonIncrementalMigrationUpdateProperties = new System.Windows.Forms.RadioButton();
            this.groupBoxSecurityOption = new System.Windows.Forms.GroupBox();
            this.radioButtonOverWriteAll = new System.Windows.Forms.RadioButton();
            this.radioButtonOverWriteMapped = new System.Windows.Forms.RadioButton();
            this.groupBoxExistingOptions = new System.Windows.Forms.GroupBox();
            this.checkBoxSkipSecurityforExisting = new System.Windows.Forms.CheckBox();
            this.checkBoxSkipNewItems = new System.Windows.Forms.CheckBox();
            this.radioButtonIncrementalMigration = new System.Windows.Forms.RadioButton();
            this.groupBox3.SuspendLayout();
            this.groupBoxModifiedDate.SuspendLayout();
            this.groupBoxOnlyLastVersions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUDVersions)).BeginInit();
            this.groupBoxMajorAndMinorVersion.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUDDeployMinorVerNum)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUDDeployMajorVerNum)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.groupBoxDuplicateFileNames.SuspendLayout();
            this.groupBoxIncrementalMigration.SuspendLayout();
            this.groupBoxIncrementalOptions.SuspendLayout();
            this.groupBoxSecurityOption.SuspendLayout();
            this.groupBoxExistingOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // checkBoxDeploySecurity
            // 
            this.checkBoxDeploySecurity.AutoSize = true;
            this.checkBoxDeploySecurity.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.checkBoxDeploySecurity.Location = new System.Drawing.Point(7, 18);
            this.checkBoxDeploySecurity.Name = "checkBoxDeploySecurity";
            this.checkBoxDeploySecurity.Size = new System.Drawing.Size(100, 17);
            this.checkBoxDeploySecurity.TabIndex = 7;
            this.checkBoxDeploySecurity.Text = "Deploy Security";
            this.toolTip1.SetToolTip(this.checkBoxDeploySecurity, "Selecting this option enables you to deploy security.");
            // 
            // checkBoxUseGlobalMapping
            // 
            this.checkBoxUseGlobalMapping.AutoSize = true;
            this.checkBoxUseGlobalMapping.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.checkBoxUseGlobalMapping.Location = new System.Drawing.Point(15, 380);
            this.checkBoxUseGlobalMapping.Name = "checkBoxUseGlobalMapping";
            this.checkBoxUseGlobalMapping.Size = new System.Drawing.Size(122, 17);
            this.checkBoxUseGlobalMapping.TabIndex = 12;
            this.checkBoxUseGlobalMapping.Text = "Use Global Mapping";
            this.toolTip1.SetToolTip(this.checkBoxUseGlobalMapping, "Selecting this option enables you to use global mapping");
            this.checkBoxUseGlobalMapping.CheckedChanged += new System.EventHandler(this.checkBoxUseGlobalMapping_CheckedChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.comboBoxVersionDeploymentChoiceList);
            this.groupBox3.Controls.Add(this.checkBoxMinorAsMajor);
            this.groupBox3.Controls.Add(this.checkBoxApprovedOnly);
            this.groupBox3.Controls.Add(this.groupBoxModifiedDate);
            this.groupBox3.Controls.Add(this.groupBoxOnlyLastVersions);
            this.groupBox3.Controls.Add(this.groupBoxMajorAndMinorVersion);
            this.groupBox3.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox3.Location = new System.Drawing.Point(7, 232);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(284, 140);
            this.groupBox3.TabIndex = 11;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Deploy &Versions:";
            // 
            // comboBoxVersionDeploymentChoiceList
            // 
            this.comboBoxVersionDeploymentChoiceList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxVersionDeploymentChoiceList.FormattingEnabled = true;
            this.comboBoxVersionDeploymentChoiceList.Location = new System.Drawing.Point(9, 17);
            this.comboBoxVersionDeploymentChoiceList.Name = "comboBoxVersionDeploymentChoiceList";
            this.comboBoxVersionDeploymentChoiceList.Size = new System.Drawing.Size(270, 21);
            this.comboBoxVersionDeploymentChoiceList.TabIndex = 9;
            // 
            // checkBoxMinorAsMajor
            // 
            this.checkBoxMinorAsMajor.AutoSize = true;
            this.checkBoxMinorAsMajor.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxMinorAsMajor.Location = new System.Drawing.Point(9, 120);
            this.checkBoxMinorAsMajor.Name = "checkBoxMinorAsMajor";
            this.checkBoxMinorAsMajor.Size = new System.Drawing.Size(162, 18);
            this.checkBoxMinorAsMajor.TabIndex = 2;
            this.checkBoxMinorAsMajor.Text = "Deploy all versions as major";
            this.checkBoxMinorAsMajor.UseVisualStyleBackColor = true;
            // 
            // checkBoxApprovedOnly
            // 
            this.checkBoxApprovedOnly.AutoSize = true;
            this.checkBoxApprovedOnly.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxApprovedOnly.Location = new System.Drawing.Point(9, 103);
            this.checkBoxApprovedOnly.Name = "checkBoxApprovedOnly";
            this.checkBoxApprovedOnly.Size = new System.Drawing.Size(177, 18);
            this.checkBoxApprovedOnly.TabIndex = 5;
            this.checkBoxApprovedOnly.Text = "Deploy only a&pproved versions";
            // 
            // groupBoxModifiedDate
            // 
            this.groupBoxModifiedDate.Controls.Add(this.label7);
            this.groupBoxModifiedDate.Controls.Add(this.comboIncrementalModified);
            this.groupBoxModifiedDate.Controls.Add(this.datetimeIncrementalModifiedDateTime1);
            this.groupBoxModifiedDate.Controls.Add(this.datetimeIncrementalModifiedDateTime2);
            this.groupBoxModifiedDate.Location = new System.Drawing.Point(9, 41);
            this.groupBoxModifiedDate.Name = "groupBoxModifiedDate";
            this.groupBoxModifiedDate.Size = new System.Drawing.Size(270, 61);
            this.groupBoxModifiedDate.TabIndex = 8;
            this.groupBoxModifiedDate.TabStop = false;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(4, 14);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(47, 13);
            this.label7.TabIndex = 5;
            this.label7.Text = "Modified";
            // 
            // comboIncrementalModified
            // 
            this.comboIncrementalModified.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboIncrementalModified.Items.AddRange(new object[] {
            ">",
            "<",
            "=",
            "!=",
            ">=",
            "<=",
            "[ ]"});
            this.comboIncrementalModified.Location = new System.Drawing.Point(53, 12);
            this.comboIncrementalModified.Name = "comboIncrementalModified";
            this.comboIncrementalModified.Size = new System.Drawing.Size(40, 21);
            this.comboIncrementalModified.TabIndex = 2;
            this.comboIncrementalModified.SelectedIndexChanged += new System.EventHandler(this.comboIncrementalModified_SelectedIndexChanged);
            // 
            // datetimeIncrementalModifiedDateTime1
            // 
            this.datetimeIncrementalModifiedDateTime1.CustomFormat = "MM/dd/yyyy hh:mm:ss tt";
            this.datetimeIncrementalModifiedDateTime1.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.datetimeIncrementalModifiedDateTime1.Location = new System.Drawing.Point(99, 12);
            this.datetimeIncrementalModifiedDateTime1.Name = "datetimeIncrementalModifiedDateTime1";
            this.datetimeIncrementalModifiedDateTime1.Size = new System.Drawing.Size(166, 20);
            this.datetimeIncrementalModifiedDateTime1.TabIndex = 3;
            // 
            // datetimeIncrementalModifiedDateTime2
            // 
            this.datetimeIncrementalModifiedDateTime2.CustomFormat = "MM/dd/yyyy hh:mm:ss tt";
            this.datetimeIncrementalModifiedDateTime2.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.datetimeIncrementalModifiedDateTime2.Location = new System.Drawing.Point(99, 36);
            this.datetimeIncrementalModifiedDateTime2.Name = "datetimeIncrementalModifiedDateTime2";
            this.datetimeIncrementalModifiedDateTime2.Size = new System.Drawing.Size(166, 20);
            this.datetimeIncrementalModifiedDateTime2.TabIndex = 4;
            // 
            // groupBoxOnlyLastVersions
            // 
            this.groupBoxOnlyLastVersions.Controls.Add(this.label4);
            this.groupBoxOnlyLastVersions.Controls.Add(this.numericUDVersions);
            this.groupBoxOnlyLastVersions.Controls.Add(this.labelVersions);
            this.groupBoxOnlyLastVersions.Location = new System.Drawing.Point(9, 41);
            this.groupBoxOnlyLastVersions.Name = "groupBoxOnlyLastVersions";
            this.groupBoxOnlyLastVersions.Size = new System.Drawing.Size(270, 61);
            this.groupBoxOnlyLastVersions.TabIndex = 7;
            this.groupBoxOnlyLastVersions.TabStop = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(5, 17);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(47, 13);
            this.label4.TabIndex = 5;
            this.label4.Text = "Only last";
            // 
            // numericUDVersions
            // 
            this.numericUDVersions.Location = new System.Drawing.Point(55, 14);
            this.numericUDVersions.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numericUDVersions.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUDVersions.Name = "numericUDVersions";
            this.numericUDVersions.Size = new System.Drawing.Size(63, 20);
            this.numericUDVersions.TabIndex = 2;
            this.numericUDVersions.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numericUDVersions.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // labelVersions
            // 
            this.labelVersions.AutoSize = true;
            this.labelVersions.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelVersions.Location = new System.Drawing.Point(124, 18);
            this.labelVersions.Name = "labelVersions";
            this.labelVersions.Size = new System.Drawing.Size(50, 13);
            this.labelVersions.TabIndex = 4;
            this.labelVersions.Text = "Versions.";
            // 
            // groupBoxMajorAndMinorVersion
            // 
            this.groupBoxMajorAndMinorVersion.Controls.Add(this.label5);
            this.groupBoxMajorAndMinorVersion.Controls.Add(this.numericUDDeployMinorVerNum);
            this.groupBoxMajorAndMinorVersion.Controls.Add(this.numericUDDeployMajorVerNum);
            this.groupBoxMajorAndMinorVersion.Controls.Add(this.label3);
            this.groupBoxMajorAndMinorVersion.Controls.Add(this.label2);
            this.groupBoxMajorAndMinorVersion.Location = new System.Drawing.Point(9, 41);
            this.groupBoxMajorAndMinorVersion.Name = "groupBoxMajorAndMinorVersion";
            this.groupBoxMajorAndMinorVersion.Size = new System.Drawing.Size(270, 61);
            this.groupBoxMajorAndMinorVersion.TabIndex = 6;
            this.groupBoxMajorAndMinorVersion.TabStop = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(8, 16);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(47, 13);
            this.label5.TabIndex = 4;
            this.label5.Text = "Only last";
            // 
            // numericUDDeployMinorVerNum
            // 
            this.numericUDDeployMinorVerNum.Location = new System.Drawing.Point(129, 14);
            this.numericUDDeployMinorVerNum.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
            this.numericUDDeployMinorVerNum.Name = "numericUDDeployMinorVerNum";
            this.numericUDDeployMinorVerNum.Size = new System.Drawing.Size(34, 20);
            this.numericUDDeployMinorVerNum.TabIndex = 2;
            this.numericUDDeployMinorVerNum.Value = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
            // 
            // numericUDDeployMajorVerNum
            // 
            this.numericUDDeployMajorVerNum.Location = new System.Drawing.Point(59, 14);
            this.numericUDDeployMajorVerNum.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
            this.numericUDDeployMajorVerNum.Name = "numericUDDeployMajorVerNum";
            this.numericUDDeployMajorVerNum.Size = new System.Drawing.Size(34, 20);
            this.numericUDDeployMajorVerNum.TabIndex = 3;
            this.numericUDDeployMajorVerNum.Value = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(165, 17);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(79, 13);
            this.label3.TabIndex = 1;
            this.label3.Text = "Minor Versions.";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(96, 17);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(33, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Major";
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(145, 376);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnBrowse.TabIndex = 15;
            this.btnBrowse.Text = "Open Path";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.checkBoxUseExistingContainers);
            this.groupBox2.Controls.Add(this.groupBoxDuplicateFileNames);
            this.groupBox2.Controls.Add(this.groupBoxIncrementalMigration);
            this.groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox2.Location = new System.Drawing.Point(7, 41);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(437, 188);
            this.groupBox2.TabIndex = 16;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "&File Deploy Options:";
            // 
            // checkBoxUseExistingContainers
            // 
            this.checkBoxUseExistingContainers.AutoSize = true;
            this.checkBoxUseExistingContainers.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxUseExistingContainers.Location = new System.Drawing.Point(8, 120);
            this.checkBoxUseExistingContainers.Name = "checkBoxUseExistingContainers";
            this.checkBoxUseExistingContainers.Size = new System.Drawing.Size(169, 18);
            this.checkBoxUseExistingContainers.TabIndex = 5;
            this.checkBoxUseExistingContainers.Text = "Use existing folders hierarchy";
            // 
            // groupBoxDuplicateFileNames
            // 
            this.groupBoxDuplicateFileNames.Controls.Add(this.radioButtonExistingSkip);
            this.groupBoxDuplicateFileNames.Controls.Add(this.radioButtonExistingOverwrite);
            this.groupBoxDuplicateFileNames.Controls.Add(this.radioButtonExistingSuffix);
            this.groupBoxDuplicateFileNames.Location = new System.Drawing.Point(8, 18);
            this.groupBoxDuplicateFileNames.Name = "groupBoxDuplicateFileNames";
            this.groupBoxDuplicateFileNames.Size = new System.Drawing.Size(183, 95);
            this.groupBoxDuplicateFileNames.TabIndex = 9;
            this.groupBoxDuplicateFileNames.TabStop = false;
            this.groupBoxDuplicateFileNames.Text = "Duplicate File Names";
            // 
            // radioButtonExistingSkip
            // 
            this.radioButtonExistingSkip.AutoSize = true;
            this.radioButtonExistingSkip.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.radioButtonExistingSkip.Location = new System.Drawing.Point(10, 43);
            this.radioButtonExistingSkip.Name = "radioButtonExistingSkip";
            this.radioButtonExistingSkip.Size = new System.Drawing.Size(138, 18);
            this.radioButtonExistingSkip.TabIndex = 2;
            this.radioButtonExistingSkip.Text = "&Skip files with matches";
            this.radioButtonExistingSkip.CheckedChanged += new System.EventHandler(this.radioButtonExisting_CheckedChanged);
            // 
            // radioButtonExistingOverwrite
            // 
            this.radioButtonExistingOverwrite.AutoSize = true;
            this.radioButtonExistingOverwrite.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.radioButtonExistingOverwrite.Location = new System.Drawing.Point(10, 67);
            this.radioButtonExistingOverwrite.Name = "radioButtonExistingOverwrite";
            this.radioButtonExistingOverwrite.Size = new System.Drawing.Size(143, 18);
            this.radioButtonExistingOverwrite.TabIndex = 3;
            this.radioButtonExistingOverwrite.Text = "&Overwrite matching files";
            this.radioButtonExistingOverwrite.CheckedChanged += new System.EventHandler(this.radioButtonExisting_CheckedChanged);
            // 
            // radioButtonExistingSuffix
            // 
            this.radioButtonExistingSuffix.AutoSize = true;
            this.radioButtonExistingSuffix.Checked = true;
            this.radioButtonExistingSuffix.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.radioButtonExistingSuffix.Location = new System.Drawing.Point(10, 19);
            this.radioButtonExistingSuffix.Name = "radioButtonExistingSuffix";
            this.radioButtonExistingSuffix.Size = new System.Drawing.Size(182, 18);
            this.radioButtonExistingSuffix.TabIndex = 1;
            this.radioButtonExistingSuffix.TabStop = true;
            this.radioButtonExistingSuffix.Text = "&Add a numeric suffix to new files";
            this.radioButtonExistingSuffix.CheckedChanged += new System.EventHandler(this.radioButtonExisting_CheckedChanged);
            // 
            // groupBoxIncrementalMigration
            // 
            this.groupBoxIncrementalMigration.Controls.Add(this.groupBoxIncrementalOptions);
            this.groupBoxIncrementalMigration.Controls.Add(this.groupBoxExistingOptions);
            this.groupBoxIncrementalMigration.Controls.Add(this.radioButtonIncrementalMigration);
            this.groupBoxIncrementalMigration.Location = new System.Drawing.Point(195, 12);
            this.groupBoxIncrementalMigration.Name = "groupBoxIncrementalMigration";
            this.groupBoxIncrementalMigration.Size = new System.Drawing.Size(238, 172);
            this.groupBoxIncrementalMigration.TabIndex = 10;
            this.groupBoxIncrementalMigration.TabStop = false;
            // 
            // groupBoxIncrementalOptions
            // 
            this.groupBoxIncrementalOptions.Controls.Add(this.radioButtonIncrementalMigrationUpdateSecurityOnly);
            this.groupBoxIncrementalOptions.Controls.Add(this.radioButtonIncrementalMigrationAddVersion);
            this.groupBoxIncrementalOptions.Controls.Add(this.radioButtonIncrementalMigrationUpdateProperties);
            this.groupBoxIncrementalOptions.Controls.Add(this.groupBoxSecurityOption);
            this.groupBoxIncrementalOptions.Location = new System.Drawing.Point(10, 26);
            this.groupBoxIncrementalOptions.Name = "groupBoxIncrementalOptions";
            this.groupBoxIncrementalOptions.Size = new System.Drawing.Size(225, 99);
            this.groupBoxIncrementalOptions.TabIndex = 8;
            this.groupBoxIncrementalOptions.TabStop = false;
            // 
            // radioButtonIncrementalMigrationUpdateSecurityOnly
            // 
            this.radioButtonIncrementalMigrationUpdateSecurityOnly.AutoSize = true;
            this.radioButtonIncrementalMigrationUpdateSecurityOnly.Location = new System.Drawing.Point(6, 51);
            this.radioButtonIncrementalMigrationUpdateSecurityOnly.Name = "radioButtonIncrementalMigrationUpdateSecurityOnly";
            this.radioButtonIncrementalMigrationUpdateSecurityOnly.Size = new System.Drawing.Size(121, 17);
            this.radioButtonIncrementalMigrationUpdateSecurityOnly.TabIndex = 8;
            this.radioButtonIncrementalMigrationUpdateSecurityOnly.Text = "Update security only";
            this.radioButtonIncrementalMigrationUpdateSecurityOnly.UseVisualStyleBackColor = true;
            this.radioButtonIncrementalMigrationUpdateSecurityOnly.CheckedChanged += new System.EventHandler(this.radioButtonExisting_CheckedChanged);
            // 
            // radioButtonIncrementalMigrationAddVersion
            // 
            this.radioButtonIncrementalMigrationAddVersion.AutoSize = true;
            this.radioButtonIncrementalMigrationAddVersion.Checked = true;
            this.radioButtonIncrementalMigrationAddVersion.Location = new System.Drawing.Point(6, 9);
            this.radioButtonIncrementalMigrationAddVersion.Name = "radioButtonIncrementalMigrationAddVersion";
            this.radioButtonIncrementalMigrationAddVersion.Size = new System.Drawing.Size(153, 17);
            this.radioButtonIncrementalMigrationAddVersion.TabIndex = 6;
            this.radioButtonIncrementalMigrationAddVersion.TabStop = true;
            this.radioButtonIncrementalMigrationAddVersion.Text = "Add version to existing item";
            this.radioButtonIncrementalMigrationAddVersion.UseVisualStyleBackColor = true;
            this.radioButtonIncrementalMigrationAddVersion.CheckedChanged += new System.EventHandler(this.radioButtonExisting_CheckedChanged);
            // 
            // radioButtonIncrementalMigrationUpdateProperties
            // 
            this.radioButtonIncrementalMigrationUpdateProperties.AutoSize = true;
            this.radioButtonIncrementalMigrationUpdateProperties.Location = new System.Drawing.Point(6, 29);
            this.radioButtonIncrementalMigrationUpdateProperties.Name = "radioButtonIncrementalMigrationUpdateProperties";
            this.radioButtonIncrementalMigrationUpdateProperties.Size = new System.Drawing.Size(177, 17);
            this.radioButtonIncrementalMigrationUpdateProperties.TabIndex = 7;
            this.radioButtonIncrementalMigrationUpdateProperties.Text = "Update properties of last version";
            this.radioButtonIncrementalMigrationUpdateProperties.UseVisualStyleBackColor = true;
            this.radioButtonIncrementalMigrationUpdateProperties.CheckedChanged += new System.EventHandler(this.radioButtonExisting_CheckedChanged);
            // 
            // groupBoxSecurityOption
            // 
            this.groupBoxSecurityOption.Controls.Add(this.radioButtonOverWriteAll);
            this.groupBoxSecurityOption.Controls.Add(this.radioButtonOverWriteMapped);
            this.groupBoxSecurityOption.Enabled = false;
            this.groupBoxSecurityOption.Location = new System.Drawing.Point(20, 63);
            this.groupBoxSecurityOption.Name = "groupBoxSecurityOption";
            this.groupBoxSecurityOption.Size = new System.Drawing.Size(203, 31);
            this.groupBoxSecurityOption.TabIndex = 10;
            this.groupBoxSecurityOption.TabStop = false;
            // 
            // radioButtonOverWriteAll
            // 
            this.radioButtonOverWriteAll.AutoSize = true;
            this.radioButtonOverWriteAll.Location = new System.Drawing.Point(2, 9);
            this.radioButtonOverWriteAll.Name = "radioButtonOverWriteAll";
            this.radioButtonOverWriteAll.Size = new System.Drawing.Size(83, 17);
            this.radioButtonOverWriteAll.TabIndex = 9;
            this.radioButtonOverWriteAll.Text = "Overwrite all";
            this.radioButtonOverWriteAll.UseVisualStyleBackColor = true;
            this.radioButtonOverWriteAll.CheckedChanged += new System.EventHandler(this.radioButtonSecurityOption_CheckedChanged);
            // 
            // radioButtonOverWriteMapped
            // 
            this.radioButtonOverWriteMapped.AutoSize = true;
            this.radioButtonOverWriteMapped.Location = new System.Drawing.Point(87, 9);
            this.radioButtonOverWriteMapped.Name = "radioButtonOverWriteMapped";
            this.radioButtonOverWriteMapped.Size = new System.Drawing.Size(111, 17);
            this.radioButtonOverWriteMapped.TabIndex = 10;
            this.radioButtonOverWriteMapped.Text = "Overwrite mapped";
            this.radioButtonOverWriteMapped.UseVisualStyleBackColor = true;
            this.radioButtonOverWriteMapped.CheckedChanged += new System.EventHandler(this.radioButtonSecurityOption_CheckedChanged);
            // 
            // groupBoxExistingOptions
            // 
            this.groupBoxExistingOptions.Controls.Add(this.checkBoxSkipSecurityforExisting);
            this.groupBoxExistingOptions.Controls.Add(this.checkBoxSkipNewItems);
            this.groupBoxExistingOptions.Location = new System.Drawing.Point(10, 120);
            this.groupBoxExistingOptions.Name = "groupBoxExistingOptions";
            this.groupBoxExistingOptions.Size = new System.Drawing.Size(200, 48);
            this.groupBoxExistingOptions.TabIndex = 17;
            this.groupBoxExistingOptions.TabStop = false;
            // 
            // checkBoxSkipSecurityforExisting
            // 
            this.checkBoxSkipSecurityforExisting.AutoSize = true;
            this.checkBoxSkipSecurityforExisting.Location = new System.Drawing.Point(6, 28);
            this.checkBoxSkipSecurityforExisting.Name = "checkBoxSkipSecurityforExisting";
            this.checkBoxSkipSecurityforExisting.Size = new System.Drawing.Size(152, 17);
            this.checkBoxSkipSecurityforExisting.TabIndex = 11;
            this.checkBoxSkipSecurityforExisting.Text = "Skip ACL for Existing Items";
            this.checkBoxSkipSecurityforExisting.UseVisualStyleBackColor = true;
            // 
            // checkBoxSkipNewItems
            // 
            this.checkBoxSkipNewItems.Location = new System.Drawing.Point(6, 9);
            this.checkBoxSkipNewItems.Name = "checkBoxSkipNewItems";
            this.checkBoxSkipNewItems.Size = new System.Drawing.Size(100, 17);
            this.checkBoxSkipNewItems.TabIndex = 8;
            this.checkBoxSkipNewItems.Text = "Skip new items";
            this.checkBoxSkipNewItems.UseVisualStyleBackColor = true;
            // 
            // radioButtonIncrementalMigration
            // 
            this.radioButtonIncrementalMigration.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.radioButtonIncrementalMigration.Location = new System.Drawing.Point(6, 10);
            this.radioButtonIncrementalMigration.Name = "radioButtonIncrementalMigration";
            this.radioButtonIncrementalMigration.Size = new System.Drawing.Size(125, 18);
            this.radioButtonIncrementalMigration.TabIndex = 4;
            this.radioButtonIncrementalMigration.Text = "&Incremental migration";
            this.radioButtonIncrementalMigration.CheckedChanged += new System.EventHandler(this.radioButtonExisting_CheckedChanged);
            // 
            // DeltaPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.checkBoxUseGlobalMapping);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.checkBoxDeploySecurity);
            this.Name = "DeltaPanel";
            this.Size = new System.Drawing.Size(444, 426);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBoxModifiedDate.ResumeLayout(false);
            this.groupBoxModifiedDate.PerformLayout();
            this.groupBoxOnlyLastVersions.ResumeLayout(false);
            this.groupBoxOnlyLastVersions.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUDVersions)).EndInit();
            this.groupBoxMajorAndMinorVersion.ResumeLayout(false);
            this.groupBoxMajorAndMinorVersion.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUDDeployMinorVerNum)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUDDeployMajorVerNum)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBoxDuplicateFileNames.ResumeLayout(false);
            this.groupBoxDuplicateFileNames.PerformLayout();
            this.groupBoxIncrementalMigration.ResumeLayout(false);
            this.groupBoxIncrementalOptions.ResumeLayout(false);
            this.groupBoxIncrementalOptions.PerformLayout();
            this.groupBoxSecurityOption.ResumeLayout(false);
            this.groupBoxSecurityOption.PerformLayout();
            this.groupBoxExistingOptions.ResumeLayout(false);
            this.groupBoxExistingOptions.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

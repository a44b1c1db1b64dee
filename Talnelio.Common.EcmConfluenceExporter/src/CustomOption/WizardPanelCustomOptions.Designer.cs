namespace Talnelio.Common.EcmConfluenceExporter.CustomOption
{
    partial class WizardPanelCustomOptions
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        /// 

        private System.ComponentModel.IContainer components = null;
      
        private System.Windows.Forms.TabControl tabCustomOption;
        private System.Windows.Forms.TabPage tabPageAdvanced;
        private System.Windows.Forms.TabPage tabPageGeneral;
        private System.Windows.Forms.GroupBox gboxExportOnly;
        private System.Windows.Forms.CheckBox chkExportPage;
        private System.Windows.Forms.CheckBox chkExportBookMarks;
        private System.Windows.Forms.CheckBox chkExportAttachments;
        private System.Windows.Forms.CheckBox chkExportBlogs;
        private System.Windows.Forms.GroupBox gBoxExportVersionChoice;
        private System.Windows.Forms.Label lblMaxNosOfVersions2;
        private System.Windows.Forms.TextBox txtMaxNosOfVersions;
        private System.Windows.Forms.Label lblMaxNosOfVersions;
        private System.Windows.Forms.CheckBox chkExportVersions;
        private System.Windows.Forms.CheckBox chkExportComment;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox checkBoxSeperateAttachments;
        private System.Windows.Forms.CheckBox checkBoxCrossSpaceAttachments;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelCrossSpaceAttachments;
        private System.Windows.Forms.ComboBox cmbExportedLibraryList;
        private System.Windows.Forms.CheckBox chkExportEmails;
        private System.Windows.Forms.ComboBox comboBoxExportIncludeType;
        private System.Windows.Forms.CheckBox checkBoxExportIncludeMacroContent;
        private System.Windows.Forms.TabPage tabPageDirectRoot;
        private System.Windows.Forms.TextBox textBoxAdditionalRoots;
        private System.Windows.Forms.Label labelAdditionalRoots;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.CheckBox chkExportSecurity;
        private System.Windows.Forms.CheckBox chkExportPersonalSpaces;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.DateTimePicker ResumeTimePicker;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.DateTimePicker pauseTimePicker;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox chkUseAutoPause;
        private System.Windows.Forms.CheckBox checkBoxIsTargetOnPremise;
        /// <summary> 
        /// Clean up any resources being used. 
        /// </summary> 
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param> 
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) { components.Dispose(); }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary> 
        private void InitializeComponent()
        {
            this.tabCustomOption = new System.Windows.Forms.TabControl();
            this.tabPageGeneral = new System.Windows.Forms.TabPage();
            this.gboxExportOnly = new System.Windows.Forms.GroupBox();
            this.checkBoxIsTargetOnPremise = new System.Windows.Forms.CheckBox();
            this.comboBoxExportIncludeType = new System.Windows.Forms.ComboBox();
            this.checkBoxExportIncludeMacroContent = new System.Windows.Forms.CheckBox();
            this.chkExportEmails = new System.Windows.Forms.CheckBox();
            this.cmbExportedLibraryList = new System.Windows.Forms.ComboBox();
            this.chkExportComment = new System.Windows.Forms.CheckBox();
            this.chkExportPage = new System.Windows.Forms.CheckBox();
            this.chkExportBookMarks = new System.Windows.Forms.CheckBox();
            this.chkExportAttachments = new System.Windows.Forms.CheckBox();
            this.chkExportBlogs = new System.Windows.Forms.CheckBox();
            this.tabPageAdvanced = new System.Windows.Forms.TabPage();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.chkExportSecurity = new System.Windows.Forms.CheckBox();
            this.chkExportPersonalSpaces = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.checkBoxSeperateAttachments = new System.Windows.Forms.CheckBox();
            this.checkBoxCrossSpaceAttachments = new System.Windows.Forms.CheckBox();
            this.labelCrossSpaceAttachments = new System.Windows.Forms.Label();
            this.gBoxExportVersionChoice = new System.Windows.Forms.GroupBox();
            this.lblMaxNosOfVersions2 = new System.Windows.Forms.Label();
            this.txtMaxNosOfVersions = new System.Windows.Forms.TextBox();
            this.lblMaxNosOfVersions = new System.Windows.Forms.Label();
            this.chkExportVersions = new System.Windows.Forms.CheckBox();
            this.tabPageDirectRoot = new System.Windows.Forms.TabPage();
            this.labelAdditionalRoots = new System.Windows.Forms.Label();
            this.textBoxAdditionalRoots = new System.Windows.Forms.TextBox();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.ResumeTimePicker = new System.Windows.Forms.DateTimePicker();
            this.label4 = new System.Windows.Forms.Label();
            this.pauseTimePicker = new System.Windows.Forms.DateTimePicker();
            this.label2 = new System.Windows.Forms.Label();
            this.chkUseAutoPause = new System.Windows.Forms.CheckBox();
            this.tabCustomOption.SuspendLayout();
            this.tabPageGeneral.SuspendLayout();
            this.gboxExportOnly.SuspendLayout();
            this.tabPageAdvanced.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.gBoxExportVersionChoice.SuspendLayout();
            this.tabPageDirectRoot.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabCustomOption
            // 
            this.tabCustomOption.Controls.Add(this.tabPageGeneral);
            this.tabCustomOption.Controls.Add(this.tabPageAdvanced);
            this.tabCustomOption.Controls.Add(this.tabPageDirectRoot);
            this.tabCustomOption.Controls.Add(this.tabPage1);
            this.tabCustomOption.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabCustomOption.Location = new System.Drawing.Point(0, 0);
            this.tabCustomOption.Multiline = true;
            this.tabCustomOption.Name = "tabCustomOption";
            this.tabCustomOption.SelectedIndex = 0;
            this.tabCustomOption.Size = new System.Drawing.Size(488, 268);
            this.tabCustomOption.TabIndex = 0;
            // 
            // tabPageGeneral
            // 
            this.tabPageGeneral.Controls.Add(this.gboxExportOnly);
            this.tabPageGeneral.Location = new System.Drawing.Point(4, 22);
            this.tabPageGeneral.Name = "tabPageGeneral";
            this.tabPageGeneral.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageGeneral.Size = new System.Drawing.Size(480, 242);
            this.tabPageGeneral.TabIndex = 1;
            this.tabPageGeneral.Text = " General ";
            this.tabPageGeneral.UseVisualStyleBackColor = true;
            // 
            // gboxExportOnly
            // 
            this.gboxExportOnly.Controls.Add(this.checkBoxIsTargetOnPremise);
            this.gboxExportOnly.Controls.Add(this.comboBoxExportIncludeType);
            this.gboxExportOnly.Controls.Add(this.checkBoxExportIncludeMacroContent);
            this.gboxExportOnly.Controls.Add(this.chkExportEmails);
            this.gboxExportOnly.Controls.Add(this.cmbExportedLibraryList);
            this.gboxExportOnly.Controls.Add(this.chkExportComment);
            this.gboxExportOnly.Controls.Add(this.chkExportPage);
            this.gboxExportOnly.Controls.Add(this.chkExportBookMarks);
            this.gboxExportOnly.Controls.Add(this.chkExportAttachments);
            this.gboxExportOnly.Controls.Add(this.chkExportBlogs);
            this.gboxExportOnly.Location = new System.Drawing.Point(4, 6);
            this.gboxExportOnly.Name = "gboxExportOnly";
            this.gboxExportOnly.Size = new System.Drawing.Size(518, 142);
            this.gboxExportOnly.TabIndex = 3;
            this.gboxExportOnly.TabStop = false;
            this.gboxExportOnly.Text = "Export Items";
            // 
            // checkBoxIsTargetOnPremise
            // 
            this.checkBoxIsTargetOnPremise.AutoSize = true;
            this.checkBoxIsTargetOnPremise.Enabled = false;
            this.checkBoxIsTargetOnPremise.Location = new System.Drawing.Point(24, 42);
            this.checkBoxIsTargetOnPremise.Name = "checkBoxIsTargetOnPremise";
            this.checkBoxIsTargetOnPremise.Size = new System.Drawing.Size(115, 17);
            this.checkBoxIsTargetOnPremise.TabIndex = 18;
            this.checkBoxIsTargetOnPremise.Text = "Is target SP2019";
            this.checkBoxIsTargetOnPremise.UseVisualStyleBackColor = true;
            // 
            // comboBoxExportIncludeType
            // 
            this.comboBoxExportIncludeType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxExportIncludeType.FormattingEnabled = true;
            this.comboBoxExportIncludeType.Location = new System.Drawing.Point(194, 68);
            this.comboBoxExportIncludeType.Name = "comboBoxExportIncludeType";
            this.comboBoxExportIncludeType.Size = new System.Drawing.Size(87, 21);
            this.comboBoxExportIncludeType.TabIndex = 17;
            // 
            // checkBoxExportIncludeMacroContent
            // 
            this.checkBoxExportIncludeMacroContent.AutoSize = true;
            this.checkBoxExportIncludeMacroContent.Checked = true;
            this.checkBoxExportIncludeMacroContent.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExportIncludeMacroContent.Location = new System.Drawing.Point(6, 68);
            this.checkBoxExportIncludeMacroContent.Name = "checkBoxExportIncludeMacroContent";
            this.checkBoxExportIncludeMacroContent.Size = new System.Drawing.Size(182, 17);
            this.checkBoxExportIncludeMacroContent.TabIndex = 16;
            this.checkBoxExportIncludeMacroContent.Text = "Export Included Page Content as";
            this.checkBoxExportIncludeMacroContent.UseVisualStyleBackColor = true;
            // 
            // chkExportEmails
            // 
            this.chkExportEmails.AutoSize = true;
            this.chkExportEmails.Checked = true;
            this.chkExportEmails.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkExportEmails.Location = new System.Drawing.Point(292, 67);
            this.chkExportEmails.Name = "chkExportEmails";
            this.chkExportEmails.Size = new System.Drawing.Size(56, 17);
            this.chkExportEmails.TabIndex = 15;
            this.chkExportEmails.Text = "Emails";
            this.chkExportEmails.UseVisualStyleBackColor = true;
            // 
            // cmbExportedLibraryList
            // 
            this.cmbExportedLibraryList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbExportedLibraryList.FormattingEnabled = true;
            this.cmbExportedLibraryList.Location = new System.Drawing.Point(115, 19);
            this.cmbExportedLibraryList.Name = "cmbExportedLibraryList";
            this.cmbExportedLibraryList.Size = new System.Drawing.Size(166, 21);
            this.cmbExportedLibraryList.TabIndex = 14;
            this.cmbExportedLibraryList.SelectedIndexChanged += new System.EventHandler(this.cmbExportedLibraryList_SelectedIndexChanged);
            // 
            // chkExportComment
            // 
            this.chkExportComment.AutoSize = true;
            this.chkExportComment.Checked = true;
            this.chkExportComment.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkExportComment.Location = new System.Drawing.Point(6, 116);
            this.chkExportComment.Name = "chkExportComment";
            this.chkExportComment.Size = new System.Drawing.Size(75, 17);
            this.chkExportComment.TabIndex = 5;
            this.chkExportComment.Text = "Comments";
            this.chkExportComment.UseVisualStyleBackColor = true;
            // 
            // chkExportPage
            // 
            this.chkExportPage.AutoSize = true;
            this.chkExportPage.Checked = true;
            this.chkExportPage.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkExportPage.Location = new System.Drawing.Point(6, 19);
            this.chkExportPage.Name = "chkExportPage";
            this.chkExportPage.Size = new System.Drawing.Size(103, 17);
            this.chkExportPage.TabIndex = 0;
            this.chkExportPage.Text = "Export Pages as";
            this.chkExportPage.UseVisualStyleBackColor = true;
            this.chkExportPage.CheckStateChanged += new System.EventHandler(this.chkExportPage_CheckStateChanged);
            // 
            // chkExportBookMarks
            // 
            this.chkExportBookMarks.AutoSize = true;
            this.chkExportBookMarks.Checked = true;
            this.chkExportBookMarks.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkExportBookMarks.Location = new System.Drawing.Point(292, 42);
            this.chkExportBookMarks.Name = "chkExportBookMarks";
            this.chkExportBookMarks.Size = new System.Drawing.Size(79, 17);
            this.chkExportBookMarks.TabIndex = 3;
            this.chkExportBookMarks.Text = "Bookmarks";
            this.chkExportBookMarks.UseVisualStyleBackColor = true;
            // 
            // chkExportAttachments
            // 
            this.chkExportAttachments.AutoSize = true;
            this.chkExportAttachments.Checked = true;
            this.chkExportAttachments.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkExportAttachments.Location = new System.Drawing.Point(6, 93);
            this.chkExportAttachments.Name = "chkExportAttachments";
            this.chkExportAttachments.Size = new System.Drawing.Size(85, 17);
            this.chkExportAttachments.TabIndex = 2;
            this.chkExportAttachments.Text = "Attachments";
            this.chkExportAttachments.UseVisualStyleBackColor = true;
            this.chkExportAttachments.CheckedChanged += new System.EventHandler(this.chkExportAttachments_CheckedChanged);
            // 
            // chkExportBlogs
            // 
            this.chkExportBlogs.AutoSize = true;
            this.chkExportBlogs.Checked = true;
            this.chkExportBlogs.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkExportBlogs.Location = new System.Drawing.Point(292, 19);
            this.chkExportBlogs.Name = "chkExportBlogs";
            this.chkExportBlogs.Size = new System.Drawing.Size(52, 17);
            this.chkExportBlogs.TabIndex = 4;
            this.chkExportBlogs.Text = "Blogs";
            this.chkExportBlogs.UseVisualStyleBackColor = true;
            // 
            // tabPageAdvanced
            // 
            this.tabPageAdvanced.Controls.Add(this.groupBox2);
            this.tabPageAdvanced.Controls.Add(this.groupBox1);
            this.tabPageAdvanced.Controls.Add(this.gBoxExportVersionChoice);
            this.tabPageAdvanced.Location = new System.Drawing.Point(4, 22);
            this.tabPageAdvanced.Name = "tabPageAdvanced";
            this.tabPageAdvanced.Size = new System.Drawing.Size(480, 242);
            this.tabPageAdvanced.TabIndex = 2;
            this.tabPageAdvanced.Text = " Advanced ";
            this.tabPageAdvanced.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.chkExportSecurity);
            this.groupBox2.Controls.Add(this.chkExportPersonalSpaces);
            this.groupBox2.Location = new System.Drawing.Point(4, 173);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(518, 60);
            this.groupBox2.TabIndex = 20;
            this.groupBox2.TabStop = false;
            // 
            // chkExportSecurity
            // 
            this.chkExportSecurity.AutoSize = true;
            this.chkExportSecurity.Location = new System.Drawing.Point(9, 13);
            this.chkExportSecurity.Name = "chkExportSecurity";
            this.chkExportSecurity.Size = new System.Drawing.Size(97, 17);
            this.chkExportSecurity.TabIndex = 19;
            this.chkExportSecurity.Text = "Export Security";
            this.chkExportSecurity.UseVisualStyleBackColor = true;
            // 
            // chkExportPersonalSpaces
            // 
            this.chkExportPersonalSpaces.AutoSize = true;
            this.chkExportPersonalSpaces.Location = new System.Drawing.Point(8, 36);
            this.chkExportPersonalSpaces.Name = "chkExportPersonalSpaces";
            this.chkExportPersonalSpaces.Size = new System.Drawing.Size(139, 17);
            this.chkExportPersonalSpaces.TabIndex = 20;
            this.chkExportPersonalSpaces.Text = "Export Personal Spaces";
            this.chkExportPersonalSpaces.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.checkBoxSeperateAttachments);
            this.groupBox1.Controls.Add(this.checkBoxCrossSpaceAttachments);
            this.groupBox1.Controls.Add(this.labelCrossSpaceAttachments);
            this.groupBox1.Location = new System.Drawing.Point(4, 73);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(518, 100);
            this.groupBox1.TabIndex = 17;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Attachments";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(27, 35);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(306, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "(If unchecked, attachments are exported as item\'s attachments)";
            // 
            // checkBoxSeperateAttachments
            // 
            this.checkBoxSeperateAttachments.AutoSize = true;
            this.checkBoxSeperateAttachments.Location = new System.Drawing.Point(12, 19);
            this.checkBoxSeperateAttachments.Name = "checkBoxSeperateAttachments";
            this.checkBoxSeperateAttachments.Size = new System.Drawing.Size(287, 17);
            this.checkBoxSeperateAttachments.TabIndex = 0;
            this.checkBoxSeperateAttachments.Text = "Export bookmark\'s attachments as seperate documents\r\n";
            this.checkBoxSeperateAttachments.UseVisualStyleBackColor = true;
            // 
            // checkBoxCrossSpaceAttachments
            // 
            this.checkBoxCrossSpaceAttachments.AutoSize = true;
            this.checkBoxCrossSpaceAttachments.Location = new System.Drawing.Point(12, 59);
            this.checkBoxCrossSpaceAttachments.Name = "checkBoxCrossSpaceAttachments";
            this.checkBoxCrossSpaceAttachments.Size = new System.Drawing.Size(177, 17);
            this.checkBoxCrossSpaceAttachments.TabIndex = 0;
            this.checkBoxCrossSpaceAttachments.Text = "Export cross space attachments";
            this.checkBoxCrossSpaceAttachments.UseVisualStyleBackColor = true;
            // 
            // labelCrossSpaceAttachments
            // 
            this.labelCrossSpaceAttachments.AutoSize = true;
            this.labelCrossSpaceAttachments.Location = new System.Drawing.Point(27, 75);
            this.labelCrossSpaceAttachments.Name = "labelCrossSpaceAttachments";
            this.labelCrossSpaceAttachments.Size = new System.Drawing.Size(294, 13);
            this.labelCrossSpaceAttachments.TabIndex = 1;
            this.labelCrossSpaceAttachments.Text = "(If unchecked, cross space attachments will not be exported)";
            // 
            // gBoxExportVersionChoice
            // 
            this.gBoxExportVersionChoice.Controls.Add(this.lblMaxNosOfVersions2);
            this.gBoxExportVersionChoice.Controls.Add(this.txtMaxNosOfVersions);
            this.gBoxExportVersionChoice.Controls.Add(this.lblMaxNosOfVersions);
            this.gBoxExportVersionChoice.Controls.Add(this.chkExportVersions);
            this.gBoxExportVersionChoice.Location = new System.Drawing.Point(4, 6);
            this.gBoxExportVersionChoice.Name = "gBoxExportVersionChoice";
            this.gBoxExportVersionChoice.Size = new System.Drawing.Size(518, 64);
            this.gBoxExportVersionChoice.TabIndex = 16;
            this.gBoxExportVersionChoice.TabStop = false;
            this.gBoxExportVersionChoice.Text = "Versions ";
            // 
            // lblMaxNosOfVersions2
            // 
            this.lblMaxNosOfVersions2.AutoSize = true;
            this.lblMaxNosOfVersions2.Enabled = false;
            this.lblMaxNosOfVersions2.Location = new System.Drawing.Point(166, 40);
            this.lblMaxNosOfVersions2.Name = "lblMaxNosOfVersions2";
            this.lblMaxNosOfVersions2.Size = new System.Drawing.Size(122, 13);
            this.lblMaxNosOfVersions2.TabIndex = 3;
            this.lblMaxNosOfVersions2.Text = "(\'0\' to export all versions)";
            // 
            // txtMaxNosOfVersions
            // 
            this.txtMaxNosOfVersions.Enabled = false;
            this.txtMaxNosOfVersions.Location = new System.Drawing.Point(131, 37);
            this.txtMaxNosOfVersions.Name = "txtMaxNosOfVersions";
            this.txtMaxNosOfVersions.Size = new System.Drawing.Size(31, 20);
            this.txtMaxNosOfVersions.TabIndex = 2;
            this.txtMaxNosOfVersions.Text = "0";
            // 
            // lblMaxNosOfVersions
            // 
            this.lblMaxNosOfVersions.AutoSize = true;
            this.lblMaxNosOfVersions.Location = new System.Drawing.Point(7, 40);
            this.lblMaxNosOfVersions.Name = "lblMaxNosOfVersions";
            this.lblMaxNosOfVersions.Size = new System.Drawing.Size(122, 13);
            this.lblMaxNosOfVersions.TabIndex = 1;
            this.lblMaxNosOfVersions.Text = "Max number of versions:";
            // 
            // chkExportVersions
            // 
            this.chkExportVersions.AutoSize = true;
            this.chkExportVersions.Location = new System.Drawing.Point(12, 19);
            this.chkExportVersions.Name = "chkExportVersions";
            this.chkExportVersions.Size = new System.Drawing.Size(99, 17);
            this.chkExportVersions.TabIndex = 0;
            this.chkExportVersions.Text = "Export Versions";
            this.chkExportVersions.UseVisualStyleBackColor = true;
            this.chkExportVersions.CheckedChanged += new System.EventHandler(this.chkExportVersions_CheckedChanged);
            // 
            // tabPageDirectRoot
            // 
            this.tabPageDirectRoot.AccessibleName = "tabPageDirectRoot";
            this.tabPageDirectRoot.Controls.Add(this.labelAdditionalRoots);
            this.tabPageDirectRoot.Controls.Add(this.textBoxAdditionalRoots);
            this.tabPageDirectRoot.Location = new System.Drawing.Point(4, 22);
            this.tabPageDirectRoot.Name = "tabPageDirectRoot";
            this.tabPageDirectRoot.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageDirectRoot.Size = new System.Drawing.Size(480, 242);
            this.tabPageDirectRoot.TabIndex = 3;
            this.tabPageDirectRoot.Text = "Direct Roots";
            this.tabPageDirectRoot.UseVisualStyleBackColor = true;
            // 
            // labelAdditionalRoots
            // 
            this.labelAdditionalRoots.AutoSize = true;
            this.labelAdditionalRoots.Location = new System.Drawing.Point(6, 15);
            this.labelAdditionalRoots.Name = "labelAdditionalRoots";
            this.labelAdditionalRoots.Size = new System.Drawing.Size(295, 13);
            this.labelAdditionalRoots.TabIndex = 48;
            this.labelAdditionalRoots.Text = "Additional items to be used as roots (one Space Key per line):";
            // 
            // textBoxAdditionalRoots
            // 
            this.textBoxAdditionalRoots.AcceptsReturn = true;
            this.textBoxAdditionalRoots.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxAdditionalRoots.Location = new System.Drawing.Point(6, 31);
            this.textBoxAdditionalRoots.Multiline = true;
            this.textBoxAdditionalRoots.Name = "textBoxAdditionalRoots";
            this.textBoxAdditionalRoots.Size = new System.Drawing.Size(471, 205);
            this.textBoxAdditionalRoots.TabIndex = 47;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.groupBox3);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(480, 242);
            this.tabPage1.TabIndex = 4;
            this.tabPage1.Text = "Actions";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label6);
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.ResumeTimePicker);
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Controls.Add(this.pauseTimePicker);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Controls.Add(this.chkUseAutoPause);
            this.groupBox3.Location = new System.Drawing.Point(3, 3);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(473, 114);
            this.groupBox3.TabIndex = 9;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Auto Pause";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(272, 63);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(112, 13);
            this.label6.TabIndex = 6;
            this.label6.Text = "(24 Hour Time Format)";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(272, 37);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(112, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "(24 Hour Time Format)";
            // 
            // ResumeTimePicker
            // 
            this.ResumeTimePicker.CustomFormat = "HH:mm";
            this.ResumeTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.ResumeTimePicker.Location = new System.Drawing.Point(194, 59);
            this.ResumeTimePicker.Name = "ResumeTimePicker";
            this.ResumeTimePicker.ShowUpDown = true;
            this.ResumeTimePicker.Size = new System.Drawing.Size(69, 20);
            this.ResumeTimePicker.TabIndex = 5;
            this.ResumeTimePicker.Value = new System.DateTime(2023, 2, 21, 17, 0, 0, 0);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(30, 63);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(142, 13);
            this.label4.TabIndex = 4;
            this.label4.Text = "Resume export everyday at :";
            // 
            // pauseTimePicker
            // 
            this.pauseTimePicker.CustomFormat = "HH:mm";
            this.pauseTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.pauseTimePicker.Location = new System.Drawing.Point(194, 34);
            this.pauseTimePicker.Name = "pauseTimePicker";
            this.pauseTimePicker.ShowUpDown = true;
            this.pauseTimePicker.Size = new System.Drawing.Size(69, 20);
            this.pauseTimePicker.TabIndex = 4;
            this.pauseTimePicker.Value = new System.DateTime(2022, 4, 12, 10, 0, 0, 0);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(30, 39);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(133, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Pause export everyday at :";
            // 
            // chkUseAutoPause
            // 
            this.chkUseAutoPause.AutoSize = true;
            this.chkUseAutoPause.Location = new System.Drawing.Point(8, 19);
            this.chkUseAutoPause.Name = "chkUseAutoPause";
            this.chkUseAutoPause.Size = new System.Drawing.Size(103, 17);
            this.chkUseAutoPause.TabIndex = 0;
            this.chkUseAutoPause.Text = "Use Auto Pause";
            this.chkUseAutoPause.UseVisualStyleBackColor = true;
            this.chkUseAutoPause.CheckedChanged += new System.EventHandler(this.chkUseAutoPause_CheckedChanged);
            // 
            // WizardPanelCustomOptions
            // 
            this.ClientSize = new System.Drawing.Size(488, 268);
            this.Controls.Add(this.tabCustomOption);
            this.Name = "WizardPanelCustomOptions";
            this.tabCustomOption.ResumeLayout(false);
            this.tabPageGeneral.ResumeLayout(false);
            this.gboxExportOnly.ResumeLayout(false);
            this.gboxExportOnly.PerformLayout();
            this.tabPageAdvanced.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.gBoxExportVersionChoice.ResumeLayout(false);
            this.gBoxExportVersionChoice.PerformLayout();
            this.tabPageDirectRoot.ResumeLayout(false);
            this.tabPageDirectRoot.PerformLayout();
            this.tabPage1.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Talnelio.DE2.OptionPanels
{
    public class GeneralPanel : UserControl, IOptionPanel
    {
        private IContainer components;
        private GroupBox groupBox1;
        private RadioButton radioButtonDeployAllVersions;
        private RadioButton radioButtonNumVersions;
        private Label label15;
        private NumericUpDown numericUDVersions;
        private CheckBox checkBoxApprovedOnly;

        private CheckBox checkBoxDeploySecurity;
        private CheckBox checkBoxEnableMetaDataWarning;
        private Label labelInfoPathTemplateDeployLevel;
        private ComboBox comboBoxInfoPathTemplateOptions;
        private Label label1;
        private ToolTip toolTip1;
        private DateTimePicker datetimeIncrementalModifiedDateTime1;
        private ComboBox comboIncrementalModified;
        private RadioButton radioIncrementalModified;
        private DateTimePicker datetimeIncrementalModifiedDateTime2;

        public GeneralPanel()
        {
            this.InitializeComponent();
            this.comboBoxInfoPathTemplateOptions.Items.AddRange(new object[]
            {
                Talnelio.Common.HandleInfoPathTemplates.Site,
                Talnelio.Common.HandleInfoPathTemplates.SiteCollection
            });
            ReadSettings();
        }

        public void ReadSettings()
        {
            if (Talnelio.Common.Options.OptionDeployVersions == 0)
                radioButtonNumVersions.Checked = true;
            else if (Talnelio.Common.Options.OptionDeployVersions == -1)
                radioButtonDeployAllVersions.Checked = true;
            else
                this.radioIncrementalModified.Checked = true;

            if (!string.IsNullOrEmpty(Talnelio.Common.Options.OptionDeployVersionModifiedCondition))
                this.comboIncrementalModified.SelectedItem = BusinessLogic.DeploymentFilter
                    .GetConditionMapping((BusinessLogic.DeploymentFilter.DeploymentFilterCondition)
                        Enum.Parse(typeof(BusinessLogic.DeploymentFilter.DeploymentFilterCondition),
                            Talnelio.Common.Options.OptionDeployVersionModifiedCondition)).ToString();
            else
                this.comboIncrementalModified.SelectedIndex = 0;

            var filterDate = DateTime.Now;
            if (!string.IsNullOrEmpty(Talnelio.Common.Options.OptionDeployVersionModifiedDateTime1))
            {
                DateTime.TryParse(Talnelio.Common.Options.OptionDeployVersionModifiedDateTime1, out filterDate);
                if (filterDate < datetimeIncrementalModifiedDateTime1.MinDate)
                    this.datetimeIncrementalModifiedDateTime1.Value = this.datetimeIncrementalModifiedDateTime1.MinDate;
                else if (filterDate > datetimeIncrementalModifiedDateTime1.MaxDate)
                    this.datetimeIncrementalModifiedDateTime1.Value = this.datetimeIncrementalModifiedDateTime1.MaxDate;
                else
                    this.datetimeIncrementalModifiedDateTime1.Value = filterDate;
            }

            if (!string.IsNullOrEmpty(Talnelio.Common.Options.OptionDeployVersionModifiedDateTime2))
            {
                DateTime.TryParse(Talnelio.Common.Options.OptionDeployVersionModifiedDateTime2, out filterDate);
                if (filterDate < datetimeIncrementalModifiedDateTime2.MinDate)
                    this.datetimeIncrementalModifiedDateTime2.Value = this.datetimeIncrementalModifiedDateTime2.MinDate;
                else if (filterDate > datetimeIncrementalModifiedDateTime2.MaxDate)
                    this.datetimeIncrementalModifiedDateTime2.Value = this.datetimeIncrementalModifiedDateTime2.MaxDate;
                else
                    this.datetimeIncrementalModifiedDateTime2.Value = filterDate;
            }

            if (Talnelio.Common.Options.OptionDeployNumVersions > 0)
                numericUDVersions.Value = DE2.Common.Util.EnsureInRange(numericUDVersions, (decimal)Talnelio.Common.Options.OptionDeployNumVersions);
            else
                Talnelio.Common.Options.OptionDeployNumVersions = 1;
            checkBoxApprovedOnly.Checked = Talnelio.Common.Options.OptionDeployApprovedVersionsOnly;
            checkBoxDeploySecurity.Checked = Talnelio.Common.Options.OptionDeploySecurity;
            checkBoxEnableMetaDataWarning.Checked = Talnelio.Common.Options.OptionEnableMetaDataWarning;
            comboBoxInfoPathTemplateOptions.SelectedIndex = comboBoxInfoPathTemplateOptions.Items.IndexOf(Talnelio.Common.Options.OptionInfoPathTemplateDeployLevel);

            this.datetimeIncrementalModifiedDateTime1.Enabled =
                this.datetimeIncrementalModifiedDateTime2.Enabled = this.comboIncrementalModified.Enabled =
                    this.radioIncrementalModified.Checked;
        }

        public bool SaveSettings()
        {
            Talnelio.Common.Options.OptionDeployVersions = radioButtonNumVersions.Checked ? 0 : this.radioIncrementalModified.Checked ? 1 : -1;
            Talnelio.Common.Options.OptionDeployNumVersions = (int)numericUDVersions.Value;
            Talnelio.Common.Options.OptionDeployApprovedVersionsOnly = checkBoxApprovedOnly.Checked;
            Talnelio.Common.Options.OptionDeploySecurity = checkBoxDeploySecurity.Checked;
            Talnelio.Common.Options.OptionEnableMetaDataWarning = checkBoxEnableMetaDataWarning.Checked;
            Talnelio.Common.Options.OptionInfoPathTemplateDeployLevel = (Talnelio.Common.HandleInfoPathTemplates)comboBoxInfoPathTemplateOptions.SelectedItem;
            Talnelio.Common.Options.OptionDeployVersionModifiedDateTime1 = this.datetimeIncrementalModifiedDateTime1.Value.ToString();
            Talnelio.Common.Options.OptionDeployVersionModifiedDateTime2 = this.datetimeIncrementalModifiedDateTime2.Value.ToString();
            if (radioIncrementalModified.Checked)
                Talnelio.Common.Options.OptionDeployVersions = 1;
            else if (radioButtonDeployAllVersions.Checked)
                Talnelio.Common.Options.OptionDeployVersions = -1;
            else
                Talnelio.Common.Options.OptionDeployVersions = 0;
            Talnelio.Common.Options.OptionDeployVersionModifiedCondition = BusinessLogic.DeploymentFilter.GetConditionMapping(this.comboIncrementalModified.SelectedItem.ToString()).ToString();
            return true;
        }

        public void ResetSettings()
        {
            this.radioButtonDeployAllVersions.Checked = true;
            this.numericUDVersions.Value = 1;
            this.checkBoxApprovedOnly.Checked = false;
            this.checkBoxDeploySecurity.Checked = true;
            this.checkBoxEnableMetaDataWarning.Checked = true;
            this.comboBoxInfoPathTemplateOptions.SelectedItem =  Talnelio.Common.HandleInfoPathTemplates.Site;
        }

        private void radioButtonNumVersions_CheckedChanged(object sender, EventArgs e)
        {
            this.numericUDVersions.Enabled = this.radioButtonNumVersions.Checked;
        }

        private void comboIncrementalModified_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.datetimeIncrementalModifiedDateTime2.Visible = BusinessLogic.DeploymentFilter.GetConditionMapping(this.comboIncrementalModified.SelectedItem.ToString()) == BusinessLogic.DeploymentFilter.DeploymentFilterCondition.IsBetween;
        }

        private void radioIncrementalModified_CheckedChanged(object sender, EventArgs e)
        {
            this.datetimeIncrementalModifiedDateTime1.Enabled =
                this.datetimeIncrementalModifiedDateTime2.Enabled = this.comboIncrementalModified.Enabled =
                    this.radioIncrementalModified.Checked;
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.datetimeIncrementalModifiedDateTime2 = new System.Windows.Forms.DateTimePicker();
            this.datetimeIncrementalModifiedDateTime1 = new System.Windows.Forms.DateTimePicker();
            this.comboIncrementalModified = new System.Windows.Forms.ComboBox();
            this.radioIncrementalModified = new System.Windows.Forms.RadioButton();
            this.radioButtonDeployAllVersions = new System.Windows.Forms.RadioButton();
            this.radioButtonNumVersions = new System.Windows.Forms.RadioButton();
            this.label15 = new System.Windows.Forms.Label();
            this.numericUDVersions = new System.Windows.Forms.NumericUpDown();
            this.checkBoxApprovedOnly = new System.Windows.Forms.CheckBox();
            this.checkBoxDeploySecurity = new System.Windows.Forms.CheckBox();
            this.checkBoxEnableMetaDataWarning = new System.Windows.Forms.CheckBox();
            this.labelInfoPathTemplateDeployLevel = new System.Windows.Forms.Label();
            this.comboBoxInfoPathTemplateOptions = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUDVersions)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.datetimeIncrementalModifiedDateTime2);
            this.groupBox1.Controls.Add(this.datetimeIncrementalModifiedDateTime1);
            this.groupBox1.Controls.Add(this.comboIncrementalModified);
            this.groupBox1.Controls.Add(this.radioIncrementalModified);
            this.groupBox1.Controls.Add(this.radioButtonDeployAllVersions);
            this.groupBox1.Controls.Add(this.radioButtonNumVersions);
            this.groupBox1.Controls.Add(this.label15);
            this.groupBox1.Controls.Add(this.numericUDVersions);
            this.groupBox1.Controls.Add(this.checkBoxApprovedOnly);
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.groupBox1.Location = new System.Drawing.Point(4, 139);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(405, 137);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Select what versions Deployer will migrate";
            this.groupBox1.Visible = false;
            // 
            // datetimeIncrementalModifiedDateTime2
            // 
            this.datetimeIncrementalModifiedDateTime2.CustomFormat = "MM/dd/yyyy hh:mm:ss tt";
            this.datetimeIncrementalModifiedDateTime2.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.datetimeIncrementalModifiedDateTime2.Location = new System.Drawing.Point(146, 90);
            this.datetimeIncrementalModifiedDateTime2.Name = "datetimeIncrementalModifiedDateTime2";
            this.datetimeIncrementalModifiedDateTime2.Size = new System.Drawing.Size(144, 20);
            this.datetimeIncrementalModifiedDateTime2.TabIndex = 5;
            this.datetimeIncrementalModifiedDateTime2.Visible = false;
            // 
            // datetimeIncrementalModifiedDateTime1
            // 
            this.datetimeIncrementalModifiedDateTime1.CustomFormat = "MM/dd/yyyy hh:mm:ss tt";
            this.datetimeIncrementalModifiedDateTime1.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.datetimeIncrementalModifiedDateTime1.Location = new System.Drawing.Point(146, 64);
            this.datetimeIncrementalModifiedDateTime1.Name = "datetimeIncrementalModifiedDateTime1";
            this.datetimeIncrementalModifiedDateTime1.Size = new System.Drawing.Size(144, 20);
            this.datetimeIncrementalModifiedDateTime1.TabIndex = 4;
            // 
            // comboIncrementalModified
            // 
            this.comboIncrementalModified.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboIncrementalModified.FormattingEnabled = true;
            this.comboIncrementalModified.Items.AddRange(new object[] {
            ">",
            "<",
            "=",
            "!=",
            ">=",
            "<=",
            "[ ]"});
            this.comboIncrementalModified.Location = new System.Drawing.Point(82, 63);
            this.comboIncrementalModified.Name = "comboIncrementalModified";
            this.comboIncrementalModified.Size = new System.Drawing.Size(56, 21);
            this.comboIncrementalModified.TabIndex = 3;
            this.comboIncrementalModified.SelectedIndexChanged += new System.EventHandler(this.comboIncrementalModified_SelectedIndexChanged);
            // 
            // radioIncrementalModified
            // 
            this.radioIncrementalModified.AutoSize = true;
            this.radioIncrementalModified.Location = new System.Drawing.Point(11, 66);
            this.radioIncrementalModified.Name = "radioIncrementalModified";
            this.radioIncrementalModified.Size = new System.Drawing.Size(65, 17);
            this.radioIncrementalModified.TabIndex = 2;
            this.radioIncrementalModified.TabStop = true;
            this.radioIncrementalModified.Text = "Modified";
            this.toolTip1.SetToolTip(this.radioIncrementalModified, "All document versions whose modified date satisfies the given condition are deplo" +
        "yed. ");
            this.radioIncrementalModified.UseVisualStyleBackColor = true;
            this.radioIncrementalModified.CheckedChanged += new System.EventHandler(this.radioIncrementalModified_CheckedChanged);
            // 
            // radioButtonDeployAllVersions
            // 
            this.radioButtonDeployAllVersions.AutoSize = true;
            this.radioButtonDeployAllVersions.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.radioButtonDeployAllVersions.Location = new System.Drawing.Point(11, 17);
            this.radioButtonDeployAllVersions.Name = "radioButtonDeployAllVersions";
            this.radioButtonDeployAllVersions.Size = new System.Drawing.Size(78, 17);
            this.radioButtonDeployAllVersions.TabIndex = 0;
            this.radioButtonDeployAllVersions.Text = "A&ll versions";
            this.toolTip1.SetToolTip(this.radioButtonDeployAllVersions, "All document versions are deployed. ");
            // 
            // radioButtonNumVersions
            // 
            this.radioButtonNumVersions.AutoSize = true;
            this.radioButtonNumVersions.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.radioButtonNumVersions.Location = new System.Drawing.Point(10, 40);
            this.radioButtonNumVersions.Name = "radioButtonNumVersions";
            this.radioButtonNumVersions.Size = new System.Drawing.Size(65, 17);
            this.radioButtonNumVersions.TabIndex = 1;
            this.radioButtonNumVersions.Text = "O&nly last";
            this.toolTip1.SetToolTip(this.radioButtonNumVersions, "Only the specified number of previous versions is deployed.");
            this.radioButtonNumVersions.CheckedChanged += new System.EventHandler(this.radioButtonNumVersions_CheckedChanged);
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.label15.Location = new System.Drawing.Point(143, 42);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(46, 13);
            this.label15.TabIndex = 3;
            this.label15.Text = "versions";
            // 
            // numericUDVersions
            // 
            this.numericUDVersions.Enabled = false;
            this.numericUDVersions.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.numericUDVersions.Location = new System.Drawing.Point(81, 40);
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
            this.numericUDVersions.Size = new System.Drawing.Size(56, 20);
            this.numericUDVersions.TabIndex = 2;
            this.numericUDVersions.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numericUDVersions.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // checkBoxApprovedOnly
            // 
            this.checkBoxApprovedOnly.AutoSize = true;
            this.checkBoxApprovedOnly.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.checkBoxApprovedOnly.Location = new System.Drawing.Point(10, 116);
            this.checkBoxApprovedOnly.Name = "checkBoxApprovedOnly";
            this.checkBoxApprovedOnly.Size = new System.Drawing.Size(171, 17);
            this.checkBoxApprovedOnly.TabIndex = 6;
            this.checkBoxApprovedOnly.Text = "Deploy only a&pproved versions";
            this.toolTip1.SetToolTip(this.checkBoxApprovedOnly, "Only those versions marked as approved will be deployed. ");
            // 
            // checkBoxDeploySecurity
            // 
            this.checkBoxDeploySecurity.AutoSize = true;
            this.checkBoxDeploySecurity.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.checkBoxDeploySecurity.Location = new System.Drawing.Point(14, 17);
            this.checkBoxDeploySecurity.Name = "checkBoxDeploySecurity";
            this.checkBoxDeploySecurity.Size = new System.Drawing.Size(100, 17);
            this.checkBoxDeploySecurity.TabIndex = 7;
            this.checkBoxDeploySecurity.Text = "Deploy Security";
            this.toolTip1.SetToolTip(this.checkBoxDeploySecurity, "Selecting this option enables you to deploy security.");
            // 
            // checkBoxEnableMetaDataWarning
            // 
            this.checkBoxEnableMetaDataWarning.AutoSize = true;
            this.checkBoxEnableMetaDataWarning.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.checkBoxEnableMetaDataWarning.Location = new System.Drawing.Point(14, 40);
            this.checkBoxEnableMetaDataWarning.Name = "checkBoxEnableMetaDataWarning";
            this.checkBoxEnableMetaDataWarning.Size = new System.Drawing.Size(267, 17);
            this.checkBoxEnableMetaDataWarning.TabIndex = 8;
            this.checkBoxEnableMetaDataWarning.Text = "Show metadata warning of empty and required field";
            this.toolTip1.SetToolTip(this.checkBoxEnableMetaDataWarning, "Select this option to show metadata warning of empty and required fields.");
            this.checkBoxEnableMetaDataWarning.UseVisualStyleBackColor = true;
            // 
            // labelInfoPathTemplateDeployLevel
            // 
            this.labelInfoPathTemplateDeployLevel.AutoSize = true;
            this.labelInfoPathTemplateDeployLevel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.labelInfoPathTemplateDeployLevel.Location = new System.Drawing.Point(12, 86);
            this.labelInfoPathTemplateDeployLevel.Name = "labelInfoPathTemplateDeployLevel";
            this.labelInfoPathTemplateDeployLevel.Size = new System.Drawing.Size(216, 13);
            this.labelInfoPathTemplateDeployLevel.TabIndex = 4;
            this.labelInfoPathTemplateDeployLevel.Text = "InfoPath Form Templates Deployment Level:";
            this.toolTip1.SetToolTip(this.labelInfoPathTemplateDeployLevel, "Specify the location for deployment of InfoPath form template in the target Share" +
                    "Point. ");
            // 
            // comboBoxInfoPathTemplateOptions
            // 
            this.comboBoxInfoPathTemplateOptions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxInfoPathTemplateOptions.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.comboBoxInfoPathTemplateOptions.FormattingEnabled = true;
            this.comboBoxInfoPathTemplateOptions.Location = new System.Drawing.Point(244, 83);
            this.comboBoxInfoPathTemplateOptions.Name = "comboBoxInfoPathTemplateOptions";
            this.comboBoxInfoPathTemplateOptions.Size = new System.Drawing.Size(90, 21);
            this.comboBoxInfoPathTemplateOptions.TabIndex = 9;
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.label1.Location = new System.Drawing.Point(4, 70);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(405, 2);
            this.label1.TabIndex = 3;
            this.label1.Text = "InfoPath Form Templates Deployment Level:";
            // 
            // GeneralPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.checkBoxDeploySecurity);
            this.Controls.Add(this.checkBoxEnableMetaDataWarning);
            this.Controls.Add(this.comboBoxInfoPathTemplateOptions);
            this.Controls.Add(this.labelInfoPathTemplateDeployLevel);
            this.Controls.Add(this.groupBox1);
            this.Name = "GeneralPanel";
            this.Size = new System.Drawing.Size(409, 342);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUDVersions)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

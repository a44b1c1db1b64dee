using System.Windows.Forms;

namespace Talnelio.DE2.OptionPanels {
  partial class MappingsPanel {
    /// <summary>
    ///  Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    ///  Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    ///  Required method for Designer support - do not modify
    ///  the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      this.groupBox3 = new System.Windows.Forms.GroupBox();
      this.label2 = new System.Windows.Forms.Label();
      this.cbAddMissingPropertiesInTarget = new System.Windows.Forms.CheckBox();
      this.checkBoxShowOnlyRelevantValues = new System.Windows.Forms.CheckBox();
      this.checkBoxDeployShowDialogApprovalStatusProperties = new System.Windows.Forms.CheckBox();
      this.checkBoxDeployShowDialogBooleanProperties = new System.Windows.Forms.CheckBox();
      this.label1 = new System.Windows.Forms.Label();
      this.radioButtonsDeployShowDialogDefaultUnmapped = new System.Windows.Forms.RadioButton();
      this.radioButtonsDeployShowDialogAnyUnmapped = new System.Windows.Forms.RadioButton();
      this.radioButtonsDeployShowDialogAlways = new System.Windows.Forms.RadioButton();
      this.groupBox7 = new System.Windows.Forms.GroupBox();
      this.checkBoxPropertyMappingMissingProps = new System.Windows.Forms.CheckBox();
      this.checkBoxPropertyMappingUnmapped = new System.Windows.Forms.CheckBox();
      this.label4 = new System.Windows.Forms.Label();
      this.checkBoxHideForEmptyContainer = new System.Windows.Forms.CheckBox();
      this.radioButtonPropertyMappingHideAlways = new System.Windows.Forms.RadioButton();
      this.radioButtonPropertyMappingHideRE = new System.Windows.Forms.RadioButton();
      this.radioButtonPropertyMappingShowAlways = new System.Windows.Forms.RadioButton();
      this.label3 = new System.Windows.Forms.Label();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.checkBoxNormalUseGlobalMapping = new System.Windows.Forms.CheckBox();
      this.btnBrowse = new System.Windows.Forms.Button();
      this.groupBox3.SuspendLayout();
      this.groupBox7.SuspendLayout();
      this.SuspendLayout();
      // 
      // groupBox3
      // 
      this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.groupBox3.Controls.Add(this.label2);
      this.groupBox3.Controls.Add(this.cbAddMissingPropertiesInTarget);
      this.groupBox3.Controls.Add(this.checkBoxShowOnlyRelevantValues);
      this.groupBox3.Controls.Add(this.checkBoxDeployShowDialogApprovalStatusProperties);
      this.groupBox3.Controls.Add(this.checkBoxDeployShowDialogBooleanProperties);
      this.groupBox3.Controls.Add(this.label1);
      this.groupBox3.Controls.Add(this.radioButtonsDeployShowDialogDefaultUnmapped);
      this.groupBox3.Controls.Add(this.radioButtonsDeployShowDialogAnyUnmapped);
      this.groupBox3.Controls.Add(this.radioButtonsDeployShowDialogAlways);
      this.groupBox3.Location = new System.Drawing.Point(3, -2);
      this.groupBox3.Name = "groupBox3";
      this.groupBox3.Size = new System.Drawing.Size(419, 192);
      this.groupBox3.TabIndex = 0;
      this.groupBox3.TabStop = false;
      this.groupBox3.Text = "&Show Value Mapping Dialogs";
      // 
      // label2
      // 
      this.label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.label2.Location = new System.Drawing.Point(54, 92);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(339, 2);
      this.label2.TabIndex = 4;
      this.label2.Text = "label2";
      // 
      // cbAddMissingPropertiesInTarget
      // 
      this.cbAddMissingPropertiesInTarget.AutoSize = true;
      this.cbAddMissingPropertiesInTarget.Location = new System.Drawing.Point(14, 174);
      this.cbAddMissingPropertiesInTarget.Name = "cbAddMissingPropertiesInTarget";
      this.cbAddMissingPropertiesInTarget.Size = new System.Drawing.Size(192, 17);
      this.cbAddMissingPropertiesInTarget.TabIndex = 7;
      this.cbAddMissingPropertiesInTarget.Text = "Add All Missing Properties in Target";
      this.cbAddMissingPropertiesInTarget.UseVisualStyleBackColor = true;
      // 
      // checkBoxShowOnlyRelevantValues
      // 
      this.checkBoxShowOnlyRelevantValues.AutoSize = true;
      this.checkBoxShowOnlyRelevantValues.Location = new System.Drawing.Point(14, 151);
      this.checkBoxShowOnlyRelevantValues.Name = "checkBoxShowOnlyRelevantValues";
      this.checkBoxShowOnlyRelevantValues.Size = new System.Drawing.Size(150, 17);
      this.checkBoxShowOnlyRelevantValues.TabIndex = 7;
      this.checkBoxShowOnlyRelevantValues.Text = "Show only relevant values";
      this.toolTip1.SetToolTip(this.checkBoxShowOnlyRelevantValues, "Select this option to display value mapping for relevant values. ");
      this.checkBoxShowOnlyRelevantValues.UseVisualStyleBackColor = true;
      // 
      // checkBoxDeployShowDialogApprovalStatusProperties
      // 
      this.checkBoxDeployShowDialogApprovalStatusProperties.AutoSize = true;
      this.checkBoxDeployShowDialogApprovalStatusProperties.Location = new System.Drawing.Point(14, 128);
      this.checkBoxDeployShowDialogApprovalStatusProperties.Name = "checkBoxDeployShowDialogApprovalStatusProperties";
      this.checkBoxDeployShowDialogApprovalStatusProperties.Size = new System.Drawing.Size(243, 17);
      this.checkBoxDeployShowDialogApprovalStatusProperties.TabIndex = 6;
      this.checkBoxDeployShowDialogApprovalStatusProperties.Text = "Show mappings for Approval Status properties";
      this.toolTip1.SetToolTip(this.checkBoxDeployShowDialogApprovalStatusProperties, "Select this option to display value mapping for Approval Status properties. ");
      this.checkBoxDeployShowDialogApprovalStatusProperties.UseVisualStyleBackColor = true;
      // 
      // checkBoxDeployShowDialogBooleanProperties
      // 
      this.checkBoxDeployShowDialogBooleanProperties.AutoSize = true;
      this.checkBoxDeployShowDialogBooleanProperties.Location = new System.Drawing.Point(14, 105);
      this.checkBoxDeployShowDialogBooleanProperties.Name = "checkBoxDeployShowDialogBooleanProperties";
      this.checkBoxDeployShowDialogBooleanProperties.Size = new System.Drawing.Size(252, 17);
      this.checkBoxDeployShowDialogBooleanProperties.TabIndex = 5;
      this.checkBoxDeployShowDialogBooleanProperties.Text = "Show mappings for Yes/No (boolean) properties";
      this.toolTip1.SetToolTip(this.checkBoxDeployShowDialogBooleanProperties, "Select this option to display value mapping for Boolean properties. ");
      this.checkBoxDeployShowDialogBooleanProperties.UseVisualStyleBackColor = true;
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(6, 86);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(42, 13);
      this.label1.TabIndex = 3;
      this.label1.Text = "Special";
      // 
      // radioButtonsDeployShowDialogDefaultUnmapped
      // 
      this.radioButtonsDeployShowDialogDefaultUnmapped.AutoSize = true;
      this.radioButtonsDeployShowDialogDefaultUnmapped.Location = new System.Drawing.Point(14, 65);
      this.radioButtonsDeployShowDialogDefaultUnmapped.Name = "radioButtonsDeployShowDialogDefaultUnmapped";
      this.radioButtonsDeployShowDialogDefaultUnmapped.Size = new System.Drawing.Size(226, 17);
      this.radioButtonsDeployShowDialogDefaultUnmapped.TabIndex = 2;
      this.radioButtonsDeployShowDialogDefaultUnmapped.Text = "&Only when the default value is not mapped";
      this.toolTip1.SetToolTip(this.radioButtonsDeployShowDialogDefaultUnmapped, "Display Value Mapping steps only if the default source value is not mapped ");
      // 
      // radioButtonsDeployShowDialogAnyUnmapped
      // 
      this.radioButtonsDeployShowDialogAnyUnmapped.AutoSize = true;
      this.radioButtonsDeployShowDialogAnyUnmapped.Location = new System.Drawing.Point(14, 42);
      this.radioButtonsDeployShowDialogAnyUnmapped.Name = "radioButtonsDeployShowDialogAnyUnmapped";
      this.radioButtonsDeployShowDialogAnyUnmapped.Size = new System.Drawing.Size(186, 17);
      this.radioButtonsDeployShowDialogAnyUnmapped.TabIndex = 1;
      this.radioButtonsDeployShowDialogAnyUnmapped.Text = "When there are &unmapped values";
      this.toolTip1.SetToolTip(this.radioButtonsDeployShowDialogAnyUnmapped, "Display Value Mapping steps only if some of the source values are not mapped ");
      // 
      // radioButtonsDeployShowDialogAlways
      // 
      this.radioButtonsDeployShowDialogAlways.AutoSize = true;
      this.radioButtonsDeployShowDialogAlways.Location = new System.Drawing.Point(14, 19);
      this.radioButtonsDeployShowDialogAlways.Name = "radioButtonsDeployShowDialogAlways";
      this.radioButtonsDeployShowDialogAlways.Size = new System.Drawing.Size(58, 17);
      this.radioButtonsDeployShowDialogAlways.TabIndex = 0;
      this.radioButtonsDeployShowDialogAlways.Text = "&Always";
      this.toolTip1.SetToolTip(this.radioButtonsDeployShowDialogAlways, "Always display Value Mapping steps. ");
      // 
      // groupBox7
      // 
      this.groupBox7.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.groupBox7.Controls.Add(this.checkBoxPropertyMappingMissingProps);
      this.groupBox7.Controls.Add(this.checkBoxPropertyMappingUnmapped);
      this.groupBox7.Controls.Add(this.label4);
      this.groupBox7.Controls.Add(this.checkBoxHideForEmptyContainer);
      this.groupBox7.Controls.Add(this.radioButtonPropertyMappingHideAlways);
      this.groupBox7.Controls.Add(this.radioButtonPropertyMappingHideRE);
      this.groupBox7.Controls.Add(this.radioButtonPropertyMappingShowAlways);
      this.groupBox7.Controls.Add(this.label3);
      this.groupBox7.Location = new System.Drawing.Point(3, 194);
      this.groupBox7.Name = "groupBox7";
      this.groupBox7.Size = new System.Drawing.Size(419, 167);
      this.groupBox7.TabIndex = 1;
      this.groupBox7.TabStop = false;
      this.groupBox7.Text = "Show Property Mapping Dialogs";
      // 
      // checkBoxPropertyMappingMissingProps
      // 
      this.checkBoxPropertyMappingMissingProps.AutoSize = true;
      this.checkBoxPropertyMappingMissingProps.Enabled = false;
      this.checkBoxPropertyMappingMissingProps.Location = new System.Drawing.Point(33, 127);
      this.checkBoxPropertyMappingMissingProps.Name = "checkBoxPropertyMappingMissingProps";
      this.checkBoxPropertyMappingMissingProps.Size = new System.Drawing.Size(189, 17);
      this.checkBoxPropertyMappingMissingProps.TabIndex = 6;
      this.checkBoxPropertyMappingMissingProps.Text = "Unless there are missing properties";
      this.toolTip1.SetToolTip(this.checkBoxPropertyMappingMissingProps, "Do not skip Property Mapping steps if there are missing properties. ");
      this.checkBoxPropertyMappingMissingProps.UseVisualStyleBackColor = true;
      // 
      // checkBoxPropertyMappingUnmapped
      // 
      this.checkBoxPropertyMappingUnmapped.AutoSize = true;
      this.checkBoxPropertyMappingUnmapped.Enabled = false;
      this.checkBoxPropertyMappingUnmapped.Location = new System.Drawing.Point(33, 150);
      this.checkBoxPropertyMappingUnmapped.Name = "checkBoxPropertyMappingUnmapped";
      this.checkBoxPropertyMappingUnmapped.Size = new System.Drawing.Size(235, 17);
      this.checkBoxPropertyMappingUnmapped.TabIndex = 7;
      this.checkBoxPropertyMappingUnmapped.Text = "Unless there are unmapped target properties";
      this.toolTip1.SetToolTip(this.checkBoxPropertyMappingUnmapped, "Do not skip Property Mapping steps if any of the target properties is unmapped ");
      this.checkBoxPropertyMappingUnmapped.UseVisualStyleBackColor = true;
      // 
      // label4
      // 
      this.label4.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.label4.Location = new System.Drawing.Point(101, 115);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(292, 2);
      this.label4.TabIndex = 5;
      this.label4.Text = "label2";
      // 
      // checkBoxHideForEmptyContainer
      // 
      this.checkBoxHideForEmptyContainer.AutoSize = true;
      this.checkBoxHideForEmptyContainer.Checked = true;
      this.checkBoxHideForEmptyContainer.CheckState = System.Windows.Forms.CheckState.Checked;
      this.checkBoxHideForEmptyContainer.Location = new System.Drawing.Point(33, 41);
      this.checkBoxHideForEmptyContainer.Name = "checkBoxHideForEmptyContainer";
      this.checkBoxHideForEmptyContainer.Size = new System.Drawing.Size(146, 17);
      this.checkBoxHideForEmptyContainer.TabIndex = 1;
      this.checkBoxHideForEmptyContainer.Text = "Hide for empty containers";
      this.toolTip1.SetToolTip(this.checkBoxHideForEmptyContainer, "Check this option to skip Property Mapping steps for the empty container. ");
      this.checkBoxHideForEmptyContainer.UseVisualStyleBackColor = true;
      // 
      // radioButtonPropertyMappingHideAlways
      // 
      this.radioButtonPropertyMappingHideAlways.AutoSize = true;
      this.radioButtonPropertyMappingHideAlways.Location = new System.Drawing.Point(14, 89);
      this.radioButtonPropertyMappingHideAlways.Name = "radioButtonPropertyMappingHideAlways";
      this.radioButtonPropertyMappingHideAlways.Size = new System.Drawing.Size(82, 17);
      this.radioButtonPropertyMappingHideAlways.TabIndex = 3;
      this.radioButtonPropertyMappingHideAlways.TabStop = true;
      this.radioButtonPropertyMappingHideAlways.Text = "Hide always";
      this.toolTip1.SetToolTip(this.radioButtonPropertyMappingHideAlways, "Always skip Property Mapping steps.");
      this.radioButtonPropertyMappingHideAlways.UseVisualStyleBackColor = true;
      this.radioButtonPropertyMappingHideAlways.CheckedChanged += new System.EventHandler(this.radioButtonPropertyMappingHideAlways_CheckedChanged);
      // 
      // radioButtonPropertyMappingHideRE
      // 
      this.radioButtonPropertyMappingHideRE.AutoSize = true;
      this.radioButtonPropertyMappingHideRE.Location = new System.Drawing.Point(14, 66);
      this.radioButtonPropertyMappingHideRE.Name = "radioButtonPropertyMappingHideRE";
      this.radioButtonPropertyMappingHideRE.Size = new System.Drawing.Size(174, 17);
      this.radioButtonPropertyMappingHideRE.TabIndex = 2;
      this.radioButtonPropertyMappingHideRE.TabStop = true;
      this.radioButtonPropertyMappingHideRE.Text = "Hide if provided by Rule Engine";
      this.toolTip1.SetToolTip(this.radioButtonPropertyMappingHideRE, "Skip Property Mapping steps that are filled using the Rule Engine. ");
      this.radioButtonPropertyMappingHideRE.UseVisualStyleBackColor = true;
      this.radioButtonPropertyMappingHideRE.CheckedChanged += new System.EventHandler(this.radioButtonPropertyMappingHideRE_CheckedChanged);
      // 
      // radioButtonPropertyMappingShowAlways
      // 
      this.radioButtonPropertyMappingShowAlways.AutoSize = true;
      this.radioButtonPropertyMappingShowAlways.Checked = true;
      this.radioButtonPropertyMappingShowAlways.Location = new System.Drawing.Point(14, 19);
      this.radioButtonPropertyMappingShowAlways.Name = "radioButtonPropertyMappingShowAlways";
      this.radioButtonPropertyMappingShowAlways.Size = new System.Drawing.Size(87, 17);
      this.radioButtonPropertyMappingShowAlways.TabIndex = 0;
      this.radioButtonPropertyMappingShowAlways.TabStop = true;
      this.radioButtonPropertyMappingShowAlways.Text = "Show always";
      this.toolTip1.SetToolTip(this.radioButtonPropertyMappingShowAlways, "Always display Property Mapping steps. ");
      this.radioButtonPropertyMappingShowAlways.UseVisualStyleBackColor = true;
      this.radioButtonPropertyMappingShowAlways.CheckedChanged += new System.EventHandler(this.radioButtonPropertyMappingShowAlways_CheckedChanged);
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(33, 109);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(59, 13);
      this.label3.TabIndex = 4;
      this.label3.Text = "Exceptions";
      // 
      // checkBoxNormalUseGlobalMapping
      // 
      this.checkBoxNormalUseGlobalMapping.AutoSize = true;
      this.checkBoxNormalUseGlobalMapping.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
      this.checkBoxNormalUseGlobalMapping.Location = new System.Drawing.Point(17, 369);
      this.checkBoxNormalUseGlobalMapping.Name = "checkBoxNormalUseGlobalMapping";
      this.checkBoxNormalUseGlobalMapping.Size = new System.Drawing.Size(122, 17);
      this.checkBoxNormalUseGlobalMapping.TabIndex = 16;
      this.checkBoxNormalUseGlobalMapping.Text = "Use Global Mapping";
      this.toolTip1.SetToolTip(this.checkBoxNormalUseGlobalMapping, "Selecting this option enables you to use global mapping");
      this.checkBoxNormalUseGlobalMapping.CheckedChanged += new System.EventHandler(this.checkBoxNormalUseGlobalMapping_CheckedChanged);
      // 
      // btnBrowse
      // 
      this.btnBrowse.Location = new System.Drawing.Point(150, 367);
      this.btnBrowse.Name = "btnBrowse";
      this.btnBrowse.Size = new System.Drawing.Size(75, 23);
      this.btnBrowse.TabIndex = 19;
      this.btnBrowse.Text = "Open Path";
      this.btnBrowse.UseVisualStyleBackColor = true;
      this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
      // 
      // MappingsPanel
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.btnBrowse);
      this.Controls.Add(this.checkBoxNormalUseGlobalMapping);
      this.Controls.Add(this.groupBox7);
      this.Controls.Add(this.groupBox3);
      this.Name = "MappingsPanel";
      this.Size = new System.Drawing.Size(425, 410);
      this.groupBox3.ResumeLayout(false);
      this.groupBox3.PerformLayout();
      this.groupBox7.ResumeLayout(false);
      this.groupBox7.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion


    private GroupBox groupBox3;
    private Label label2;
    private CheckBox checkBoxShowOnlyRelevantValues;
    private CheckBox checkBoxDeployShowDialogApprovalStatusProperties;
    private CheckBox checkBoxDeployShowDialogBooleanProperties;
    private Label label1;
    private RadioButton radioButtonsDeployShowDialogDefaultUnmapped;
    private RadioButton radioButtonsDeployShowDialogAnyUnmapped;
    private RadioButton radioButtonsDeployShowDialogAlways;
    private GroupBox groupBox7;
    private Label label4;
    private CheckBox checkBoxHideForEmptyContainer;
    private RadioButton radioButtonPropertyMappingHideAlways;
    private RadioButton radioButtonPropertyMappingHideRE;
    private RadioButton radioButtonPropertyMappingShowAlways;
    private Label label3;
    private CheckBox checkBoxPropertyMappingMissingProps;
    private CheckBox checkBoxPropertyMappingUnmapped;
    private ToolTip toolTip1;
    private CheckBox cbAddMissingPropertiesInTarget;
    private Button btnBrowse;
    private CheckBox checkBoxNormalUseGlobalMapping;
  }
}

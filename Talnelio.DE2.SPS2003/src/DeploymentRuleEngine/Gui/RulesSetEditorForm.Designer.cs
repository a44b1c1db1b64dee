namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine.Gui
{
    partial class RulesSetEditorForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RulesSetEditorForm));
            this.panelRules = new System.Windows.Forms.Panel();
            this.rulePanel1 = new Talnelio.Common.RuleEngine.Gui.RulePanel();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonNewRule = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonCopyRule = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonEditRule = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonDeleteRule = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonUp = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonDown = new System.Windows.Forms.ToolStripButton();
            this.groupBoxRulesSetDetails = new System.Windows.Forms.GroupBox();
            this.checkBoxIsSelectedRuleSets = new System.Windows.Forms.CheckBox();
            this.comboBoxRulesSetType = new System.Windows.Forms.ComboBox();
            this.labelRulesSetName = new System.Windows.Forms.Label();
            this.labelRulesSetType = new System.Windows.Forms.Label();
            this.textBoxRulesSetName = new System.Windows.Forms.TextBox();
            this.deploymentRulesSetDataGridView = new System.Windows.Forms.DataGridView();
            this.dataGridViewColumnEnabled = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.dataGridViewColumnTitle = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewColumnDescription = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewColumnValid = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.dataGridViewColumnComplete = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.deploymentRulesSetBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripComboBoxRuleSet = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripButtonNewRulesSet = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonCopyRuleSet = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonDeleteRuleSet = new System.Windows.Forms.ToolStripButton();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonApply = new System.Windows.Forms.Button();
            this.buttonAdvancedSettings = new System.Windows.Forms.Button();
            this.panelRules.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.groupBoxRulesSetDetails.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.deploymentRulesSetDataGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.deploymentRulesSetBindingSource)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelRules
            // 
            this.panelRules.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelRules.Controls.Add(this.rulePanel1);
            this.panelRules.Controls.Add(this.toolStrip2);
            this.panelRules.Controls.Add(this.groupBoxRulesSetDetails);
            this.panelRules.Controls.Add(this.deploymentRulesSetDataGridView);
            this.panelRules.Controls.Add(this.toolStrip1);
            this.panelRules.Location = new System.Drawing.Point(12, 12);
            this.panelRules.Name = "panelRules";
            this.panelRules.Size = new System.Drawing.Size(692, 490);
            this.panelRules.TabIndex = 0;
            // 
            // rulePanel1
            // 
            this.rulePanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rulePanel1.AutoScroll = true;
            this.rulePanel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.rulePanel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.rulePanel1.Location = new System.Drawing.Point(6, 340);
            this.rulePanel1.Name = "rulePanel1";
            this.rulePanel1.Size = new System.Drawing.Size(683, 150);
            this.rulePanel1.TabIndex = 4;
            // 
            // toolStrip2
            // 
            this.toolStrip2.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip2.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonNewRule,
            this.toolStripButtonCopyRule,
            this.toolStripButtonEditRule,
            this.toolStripButtonDeleteRule,
            this.toolStripSeparator1,
            this.toolStripButtonUp,
            this.toolStripButtonDown});
            this.toolStrip2.Location = new System.Drawing.Point(6, 119);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(286, 25);
            this.toolStrip2.TabIndex = 2;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // toolStripButtonNewRule
            // 
            this.toolStripButtonNewRule.Image = global::Talnelio.DE2.SPS2003.Properties.Resources.Rule;
            this.toolStripButtonNewRule.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonNewRule.Name = "toolStripButtonNewRule";
            this.toolStripButtonNewRule.Size = new System.Drawing.Size(60, 22);
            this.toolStripButtonNewRule.Text = "New...";
            this.toolStripButtonNewRule.ToolTipText = "Create a new rule";
            this.toolStripButtonNewRule.Click += new System.EventHandler(this.toolStripButtonNewRule_Click);
            // 
            // toolStripButtonCopyRule
            // 
            this.toolStripButtonCopyRule.Image = global::Talnelio.DE2.SPS2003.Properties.Resources.Copy;
            this.toolStripButtonCopyRule.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonCopyRule.Name = "toolStripButtonCopyRule";
            this.toolStripButtonCopyRule.Size = new System.Drawing.Size(55, 22);
            this.toolStripButtonCopyRule.Text = "Copy";
            this.toolStripButtonCopyRule.Click += new System.EventHandler(this.toolStripButtonCopy_Click);
            // 
            // toolStripButtonEditRule
            // 
            this.toolStripButtonEditRule.Image = global::Talnelio.DE2.SPS2003.Properties.Resources.Edit;
            this.toolStripButtonEditRule.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonEditRule.Name = "toolStripButtonEditRule";
            this.toolStripButtonEditRule.Size = new System.Drawing.Size(56, 22);
            this.toolStripButtonEditRule.Text = "Edit...";
            this.toolStripButtonEditRule.ToolTipText = "Edit selected rule";
            this.toolStripButtonEditRule.Click += new System.EventHandler(this.toolStripButtonEditRule_Click);
            // 
            // toolStripButtonDeleteRule
            // 
            this.toolStripButtonDeleteRule.Image = global::Talnelio.DE2.SPS2003.Properties.Resources.Delete;
            this.toolStripButtonDeleteRule.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonDeleteRule.Name = "toolStripButtonDeleteRule";
            this.toolStripButtonDeleteRule.Size = new System.Drawing.Size(60, 22);
            this.toolStripButtonDeleteRule.Text = "Delete";
            this.toolStripButtonDeleteRule.ToolTipText = "Delete selected rule";
            this.toolStripButtonDeleteRule.Click += new System.EventHandler(this.toolStripButtonDeleteRule_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonUp
            // 
            this.toolStripButtonUp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonUp.Image = global::Talnelio.DE2.SPS2003.Properties.Resources.Up;
            this.toolStripButtonUp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonUp.Name = "toolStripButtonUp";
            this.toolStripButtonUp.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonUp.Text = "toolStripButton1";
            this.toolStripButtonUp.ToolTipText = "Move selected rule up";
            this.toolStripButtonUp.Click += new System.EventHandler(this.toolStripButtonUp_Click);
            // 
            // toolStripButtonDown
            // 
            this.toolStripButtonDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonDown.Image = global::Talnelio.DE2.SPS2003.Properties.Resources.Down;
            this.toolStripButtonDown.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonDown.Name = "toolStripButtonDown";
            this.toolStripButtonDown.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonDown.Text = "toolStripButton2";
            this.toolStripButtonDown.ToolTipText = "Move selected rule down";
            this.toolStripButtonDown.Click += new System.EventHandler(this.toolStripButtonDown_Click);
            // 
            // groupBoxRulesSetDetails
            // 
            this.groupBoxRulesSetDetails.Controls.Add(this.buttonAdvancedSettings);
            this.groupBoxRulesSetDetails.Controls.Add(this.checkBoxIsSelectedRuleSets);
            this.groupBoxRulesSetDetails.Controls.Add(this.comboBoxRulesSetType);
            this.groupBoxRulesSetDetails.Controls.Add(this.labelRulesSetName);
            this.groupBoxRulesSetDetails.Controls.Add(this.labelRulesSetType);
            this.groupBoxRulesSetDetails.Controls.Add(this.textBoxRulesSetName);
            this.groupBoxRulesSetDetails.Location = new System.Drawing.Point(6, 28);
            this.groupBoxRulesSetDetails.Name = "groupBoxRulesSetDetails";
            this.groupBoxRulesSetDetails.Size = new System.Drawing.Size(510, 80);
            this.groupBoxRulesSetDetails.TabIndex = 1;
            this.groupBoxRulesSetDetails.TabStop = false;
            this.groupBoxRulesSetDetails.Text = "Details";
            // 
            // checkBoxIsSelectedRuleSets
            // 
            this.checkBoxIsSelectedRuleSets.AutoSize = true;
            this.checkBoxIsSelectedRuleSets.Enabled = true;
            this.checkBoxIsSelectedRuleSets.Location = new System.Drawing.Point(390, 22);
            this.checkBoxIsSelectedRuleSets.Name = "checkBoxIsSelectedRuleSets";
            this.checkBoxIsSelectedRuleSets.Size = new System.Drawing.Size(174, 17);
            this.checkBoxIsSelectedRuleSets.TabIndex = 0;
            this.checkBoxIsSelectedRuleSets.Text = "Selected Rule Set";
            this.checkBoxIsSelectedRuleSets.UseVisualStyleBackColor = true;
            this.checkBoxIsSelectedRuleSets.CheckedChanged += new System.EventHandler(this.checkBoxIsSelectedRuleSets_CheckedChanged);
            // 
            // comboBoxRulesSetType
            // 
            this.comboBoxRulesSetType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxRulesSetType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxRulesSetType.FormattingEnabled = true;
            this.comboBoxRulesSetType.Items.AddRange(new object[] {
            "AquaLogic",
            "Confluence",
            "Documentum",
            "DocumentumCloud",
            "DocuShare",
            "eRoom",
            "Exchange",
            "FileNet",
            "FileSystem",
            "HCP",
            "HPEContent",
            "ContentServer",
            "HummingbirdDM",
            "LiveLink",
            "OracleWCI",
            "LotusNotes",
            "SPS2001",
            "SPS2003",
            "SPS2007",
            "SPS2010",
            "SPS2013",
            "SPRemote",
            "Google",
            "SPS2016",
            "SPOnline",
            "SPS2019"});
            this.comboBoxRulesSetType.Location = new System.Drawing.Point(99, 45);
            this.comboBoxRulesSetType.Name = "comboBoxRulesSetType";
            this.comboBoxRulesSetType.Size = new System.Drawing.Size(277, 21);
            this.comboBoxRulesSetType.TabIndex = 3;
            this.comboBoxRulesSetType.SelectedIndexChanged += new System.EventHandler(this.comboBoxRulesSetType_SelectedIndexChanged);
            // 
            // labelRulesSetName
            // 
            this.labelRulesSetName.AutoSize = true;
            this.labelRulesSetName.Location = new System.Drawing.Point(6, 22);
            this.labelRulesSetName.Name = "labelRulesSetName";
            this.labelRulesSetName.Size = new System.Drawing.Size(87, 13);
            this.labelRulesSetName.TabIndex = 0;
            this.labelRulesSetName.Text = "Rules Set Name:";
            // 
            // labelRulesSetType
            // 
            this.labelRulesSetType.AutoSize = true;
            this.labelRulesSetType.Location = new System.Drawing.Point(6, 48);
            this.labelRulesSetType.Name = "labelRulesSetType";
            this.labelRulesSetType.Size = new System.Drawing.Size(34, 13);
            this.labelRulesSetType.TabIndex = 2;
            this.labelRulesSetType.Text = "Type:";
            // 
            // textBoxRulesSetName
            // 
            this.textBoxRulesSetName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxRulesSetName.Location = new System.Drawing.Point(99, 19);
            this.textBoxRulesSetName.Name = "textBoxRulesSetName";
            this.textBoxRulesSetName.Size = new System.Drawing.Size(277, 20);
            this.textBoxRulesSetName.TabIndex = 1;
            this.textBoxRulesSetName.TextChanged += new System.EventHandler(this.textBoxRulesSetName_TextChanged);
            // 
            // deploymentRulesSetDataGridView
            // 
            this.deploymentRulesSetDataGridView.AllowUserToAddRows = false;
            this.deploymentRulesSetDataGridView.AllowUserToDeleteRows = false;
            this.deploymentRulesSetDataGridView.AllowUserToResizeRows = false;
            this.deploymentRulesSetDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.deploymentRulesSetDataGridView.AutoGenerateColumns = false;
            this.deploymentRulesSetDataGridView.BackgroundColor = System.Drawing.SystemColors.ControlLightLight;
            this.deploymentRulesSetDataGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.deploymentRulesSetDataGridView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.deploymentRulesSetDataGridView.ColumnHeadersHeight = 22;
            this.deploymentRulesSetDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.deploymentRulesSetDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewColumnEnabled,
            this.dataGridViewColumnTitle,
            this.dataGridViewColumnDescription,
            this.dataGridViewColumnValid,
            this.dataGridViewColumnComplete});
            this.deploymentRulesSetDataGridView.DataSource = this.deploymentRulesSetBindingSource;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.LightBlue;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.deploymentRulesSetDataGridView.DefaultCellStyle = dataGridViewCellStyle1;
            this.deploymentRulesSetDataGridView.GridColor = System.Drawing.SystemColors.ControlLightLight;
            this.deploymentRulesSetDataGridView.Location = new System.Drawing.Point(6, 147);
            this.deploymentRulesSetDataGridView.MultiSelect = false;
            this.deploymentRulesSetDataGridView.Name = "deploymentRulesSetDataGridView";
            this.deploymentRulesSetDataGridView.RowHeadersVisible = false;
            this.deploymentRulesSetDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.deploymentRulesSetDataGridView.ShowCellErrors = false;
            this.deploymentRulesSetDataGridView.ShowEditingIcon = false;
            this.deploymentRulesSetDataGridView.ShowRowErrors = false;
            this.deploymentRulesSetDataGridView.Size = new System.Drawing.Size(683, 187);
            this.deploymentRulesSetDataGridView.TabIndex = 3;
            this.deploymentRulesSetDataGridView.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.deploymentRulesSetDataGridView_CellValueChanged);
            this.deploymentRulesSetDataGridView.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.deploymentRulesSetDataGridView_CellDoubleClick);
            this.deploymentRulesSetDataGridView.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.deploymentRulesSetDataGridView_RowsAdded);
            this.deploymentRulesSetDataGridView.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.deploymentRulesSetDataGridView_RowsRemoved);
            this.deploymentRulesSetDataGridView.SelectionChanged += new System.EventHandler(this.deploymentRulesSetDataGridView_SelectionChanged);
            this.deploymentRulesSetDataGridView.KeyUp += new System.Windows.Forms.KeyEventHandler(this.deploymentRulesSetDataGridView_KeyUp);
            this.deploymentRulesSetDataGridView.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.deploymentRulesSetDataGridView_CellContentClick);
            this.deploymentRulesSetDataGridView.Scroll += new System.Windows.Forms.ScrollEventHandler(this.deploymentRulesSetDataGridView_Scroll);
            // 
            // dataGridViewColumnEnabled
            // 
            this.dataGridViewColumnEnabled.DataPropertyName = "Enabled";
            this.dataGridViewColumnEnabled.FillWeight = 32F;
            this.dataGridViewColumnEnabled.HeaderText = "";
            this.dataGridViewColumnEnabled.Name = "dataGridViewColumnEnabled";
            this.dataGridViewColumnEnabled.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewColumnEnabled.Width = 32;
            // 
            // dataGridViewColumnTitle
            // 
            this.dataGridViewColumnTitle.DataPropertyName = "Title";
            this.dataGridViewColumnTitle.HeaderText = "Title";
            this.dataGridViewColumnTitle.Name = "dataGridViewColumnTitle";
            this.dataGridViewColumnTitle.ReadOnly = true;
            // 
            // dataGridViewColumnDescription
            // 
            this.dataGridViewColumnDescription.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewColumnDescription.DataPropertyName = "Description";
            this.dataGridViewColumnDescription.HeaderText = "Description";
            this.dataGridViewColumnDescription.Name = "dataGridViewColumnDescription";
            this.dataGridViewColumnDescription.ReadOnly = true;
            // 
            // dataGridViewColumnValid
            // 
            this.dataGridViewColumnValid.DataPropertyName = "IsValid";
            this.dataGridViewColumnValid.HeaderText = "Valid";
            this.dataGridViewColumnValid.MinimumWidth = 32;
            this.dataGridViewColumnValid.Name = "dataGridViewColumnValid";
            this.dataGridViewColumnValid.ReadOnly = true;
            this.dataGridViewColumnValid.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewColumnValid.Visible = false;
            this.dataGridViewColumnValid.Width = 32;
            // 
            // dataGridViewColumnComplete
            // 
            this.dataGridViewColumnComplete.DataPropertyName = "IsComplete";
            this.dataGridViewColumnComplete.HeaderText = "Complete";
            this.dataGridViewColumnComplete.MinimumWidth = 60;
            this.dataGridViewColumnComplete.Name = "dataGridViewColumnComplete";
            this.dataGridViewColumnComplete.ReadOnly = true;
            this.dataGridViewColumnComplete.Width = 60;
            // 
            // deploymentRulesSetBindingSource
            // 
            this.deploymentRulesSetBindingSource.DataSource = typeof(Talnelio.Common.RuleEngine.Rule);
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.toolStripComboBoxRuleSet,
            this.toolStripButtonNewRulesSet,
            this.toolStripButtonCopyRuleSet,
            this.toolStripButtonDeleteRuleSet});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(692, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(56, 22);
            this.toolStripLabel1.Text = "Rules set:";
            // 
            // toolStripComboBoxRuleSet
            // 
            this.toolStripComboBoxRuleSet.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripComboBoxRuleSet.DropDownWidth = 300;
            this.toolStripComboBoxRuleSet.Name = "toolStripComboBoxRuleSet";
            this.toolStripComboBoxRuleSet.Size = new System.Drawing.Size(200, 25);
            this.toolStripComboBoxRuleSet.SelectedIndexChanged += new System.EventHandler(this.toolStripComboBoxRuleSet_SelectedIndexChanged);
            // 
            // toolStripButtonNewRulesSet
            // 
            this.toolStripButtonNewRulesSet.Image = global::Talnelio.DE2.SPS2003.Properties.Resources.Rule;
            this.toolStripButtonNewRulesSet.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonNewRulesSet.Name = "toolStripButtonNewRulesSet";
            this.toolStripButtonNewRulesSet.Size = new System.Drawing.Size(109, 22);
            this.toolStripButtonNewRulesSet.Text = "&New Rules set...";
            this.toolStripButtonNewRulesSet.ToolTipText = "Create new Rules set";
            this.toolStripButtonNewRulesSet.Click += new System.EventHandler(this.toolStripButtonNewRulesSet_Click);
            // 
            // toolStripButtonCopyRuleSet
            // 
            this.toolStripButtonCopyRuleSet.Image = global::Talnelio.DE2.SPS2003.Properties.Resources.Copy;
            this.toolStripButtonCopyRuleSet.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonCopyRuleSet.Name = "toolStripButtonCopyRuleSet";
            this.toolStripButtonCopyRuleSet.Size = new System.Drawing.Size(55, 22);
            this.toolStripButtonCopyRuleSet.Text = "Copy";
            this.toolStripButtonCopyRuleSet.Click += new System.EventHandler(this.toolStripButtonCopyRuleSet_Click);
            // 
            // toolStripButtonDeleteRuleSet
            // 
            this.toolStripButtonDeleteRuleSet.Image = global::Talnelio.DE2.SPS2003.Properties.Resources.Delete;
            this.toolStripButtonDeleteRuleSet.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonDeleteRuleSet.Name = "toolStripButtonDeleteRuleSet";
            this.toolStripButtonDeleteRuleSet.Size = new System.Drawing.Size(60, 22);
            this.toolStripButtonDeleteRuleSet.Text = "&Delete";
            this.toolStripButtonDeleteRuleSet.ToolTipText = "Delete selected Rules set";
            this.toolStripButtonDeleteRuleSet.Click += new System.EventHandler(this.toolStripButtonDeleteRuleSet_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(467, 510);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(548, 510);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonApply
            // 
            this.buttonApply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonApply.Enabled = false;
            this.buttonApply.Location = new System.Drawing.Point(629, 510);
            this.buttonApply.Name = "buttonApply";
            this.buttonApply.Size = new System.Drawing.Size(75, 23);
            this.buttonApply.TabIndex = 3;
            this.buttonApply.Text = "Apply";
            this.buttonApply.UseVisualStyleBackColor = true;
            this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);
            // 
            // buttonAdvancedSettings
            // 
            this.buttonAdvancedSettings.AutoSize = true;
            this.buttonAdvancedSettings.Location = new System.Drawing.Point(390, 43);
            this.buttonAdvancedSettings.Name = "buttonAdvancedSettings";
            this.buttonAdvancedSettings.Size = new System.Drawing.Size(107, 23);
            this.buttonAdvancedSettings.TabIndex = 4;
            this.buttonAdvancedSettings.Text = "Advanced Settings";
            this.buttonAdvancedSettings.UseVisualStyleBackColor = true;
            this.buttonAdvancedSettings.Click += new System.EventHandler(this.buttonAdvancedSettings_Click);
            // 
            // RulesSetEditorForm
            // 
            this.AcceptButton = this.buttonApply;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(720, 550);
            this.MinimumSize = new System.Drawing.Size(740, 585);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonApply);
            this.Controls.Add(this.panelRules);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Icon = Talnelio.Common.Branding.Branding.WindowsIcon;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RulesSetEditorForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Rules Sets Editor";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.RulesSelector_FormClosing);
            this.panelRules.ResumeLayout(false);
            this.panelRules.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.groupBoxRulesSetDetails.ResumeLayout(false);
            this.groupBoxRulesSetDetails.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.deploymentRulesSetDataGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.deploymentRulesSetBindingSource)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panelRules;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonApply;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripButton toolStripButtonNewRulesSet;
        private System.Windows.Forms.ToolStripButton toolStripButtonDeleteRuleSet;
        private System.Windows.Forms.DataGridView deploymentRulesSetDataGridView;
        private System.Windows.Forms.BindingSource deploymentRulesSetBindingSource;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBoxRuleSet;
        private System.Windows.Forms.TextBox textBoxRulesSetName;
        private System.Windows.Forms.Label labelRulesSetName;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton toolStripButtonNewRule;
        private System.Windows.Forms.ToolStripButton toolStripButtonEditRule;
        private System.Windows.Forms.ToolStripButton toolStripButtonDeleteRule;
        private System.Windows.Forms.GroupBox groupBoxRulesSetDetails;
        private System.Windows.Forms.ComboBox comboBoxRulesSetType;
        private System.Windows.Forms.Label labelRulesSetType;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton toolStripButtonUp;
        private System.Windows.Forms.ToolStripButton toolStripButtonDown;
        private Talnelio.Common.RuleEngine.Gui.RulePanel rulePanel1;
        private System.Windows.Forms.ToolStripButton toolStripButtonCopyRule;
        private System.Windows.Forms.ToolStripButton toolStripButtonCopyRuleSet;
        private System.Windows.Forms.DataGridViewCheckBoxColumn dataGridViewColumnEnabled;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewColumnTitle;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewColumnDescription;
        private System.Windows.Forms.DataGridViewCheckBoxColumn dataGridViewColumnValid;
        private System.Windows.Forms.DataGridViewCheckBoxColumn dataGridViewColumnComplete;
        private System.Windows.Forms.CheckBox checkBoxIsSelectedRuleSets;
        private System.Windows.Forms.Button buttonAdvancedSettings;
    }
}

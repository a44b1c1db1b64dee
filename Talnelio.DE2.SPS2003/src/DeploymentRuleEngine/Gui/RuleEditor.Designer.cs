namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine.Gui
{
    partial class RuleEditor
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private global::System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.rulePartsListViewConditions = new Talnelio.Common.RuleEngine.Gui.RulePartsListView();
            this.columnHeaderCondition = ((global::System.Windows.Forms.ColumnHeader)(new global::System.Windows.Forms.ColumnHeader()));
            this.rulePartsListViewActions = new Talnelio.Common.RuleEngine.Gui.RulePartsListView();
            this.columnHeaderAction = ((global::System.Windows.Forms.ColumnHeader)(new global::System.Windows.Forms.ColumnHeader()));
            this.rulePanel1 = new Talnelio.Common.RuleEngine.Gui.RulePanel();
            this.buttonOK = new global::System.Windows.Forms.Button();
            this.buttonCancel = new global::System.Windows.Forms.Button();
            this.buttonApply = new global::System.Windows.Forms.Button();
            this.tabControl1 = new global::System.Windows.Forms.TabControl();
            this.tabPageGeneral = new global::System.Windows.Forms.TabPage();
            this.checkBoxEnabled = new global::System.Windows.Forms.CheckBox();
            this.textBoxDescription = new global::System.Windows.Forms.TextBox();
            this.textBoxTitle = new global::System.Windows.Forms.TextBox();
            this.labelDescription = new global::System.Windows.Forms.Label();
            this.labelTitle = new global::System.Windows.Forms.Label();
            this.tabPageConditions = new global::System.Windows.Forms.TabPage();
            this.toolStripConditions = new global::System.Windows.Forms.ToolStrip();
            this.toolStripButtonNewCondition = new global::System.Windows.Forms.ToolStripButton();
            this.toolStripButtonDeleteCondition = new global::System.Windows.Forms.ToolStripButton();
            this.tabPageActions = new global::System.Windows.Forms.TabPage();
            this.toolStripActions = new global::System.Windows.Forms.ToolStrip();
            this.toolStripButtonNewAction = new global::System.Windows.Forms.ToolStripButton();
            this.toolStripButtonDeleteAction = new global::System.Windows.Forms.ToolStripButton();
            this.tabControl1.SuspendLayout();
            this.tabPageGeneral.SuspendLayout();
            this.tabPageConditions.SuspendLayout();
            this.toolStripConditions.SuspendLayout();
            this.tabPageActions.SuspendLayout();
            this.toolStripActions.SuspendLayout();
            this.SuspendLayout();
            // 
            // rulePartsListViewConditions
            // 
            this.rulePartsListViewConditions.Anchor = ((global::System.Windows.Forms.AnchorStyles)((((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Bottom) 
            | global::System.Windows.Forms.AnchorStyles.Left) 
            | global::System.Windows.Forms.AnchorStyles.Right)));
            this.rulePartsListViewConditions.Columns.AddRange(new global::System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderCondition});
            this.rulePartsListViewConditions.Location = new global::System.Drawing.Point(6, 39);
            this.rulePartsListViewConditions.MultiSelect = true;
            this.rulePartsListViewConditions.Name = "rulePartsListViewConditions";
            this.rulePartsListViewConditions.OwnerDraw = true;
            this.rulePartsListViewConditions.Size = new global::System.Drawing.Size(419, 110);
            this.rulePartsListViewConditions.TabIndex = 1;
            this.rulePartsListViewConditions.UseCompatibleStateImageBehavior = false;
            this.rulePartsListViewConditions.View = global::System.Windows.Forms.View.Details;
            this.rulePartsListViewConditions.FullRowSelect = true;
            this.rulePartsListViewConditions.SelectedIndexChanged += new global::System.EventHandler(this.rulePartsListViewConditions_SelectedIndexChanged);
            this.rulePartsListViewConditions.KeyDown += new global::System.Windows.Forms.KeyEventHandler(this.rulePartsListViewConditions_KeyDown);
            // 
            // columnHeaderCondition
            // 
            this.columnHeaderCondition.Text = "Condition";
            this.columnHeaderCondition.Width = 415;
            // 
            // rulePartsListViewActions
            // 
            this.rulePartsListViewActions.Anchor = ((global::System.Windows.Forms.AnchorStyles)((((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Bottom) 
            | global::System.Windows.Forms.AnchorStyles.Left) 
            | global::System.Windows.Forms.AnchorStyles.Right)));
            this.rulePartsListViewActions.Columns.AddRange(new global::System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderAction});
            this.rulePartsListViewActions.Location = new global::System.Drawing.Point(6, 39);
            this.rulePartsListViewActions.MultiSelect = true;
            this.rulePartsListViewActions.Name = "rulePartsListViewActions";
            this.rulePartsListViewActions.OwnerDraw = true;
            this.rulePartsListViewActions.Size = new global::System.Drawing.Size(419, 110);
            this.rulePartsListViewActions.TabIndex = 1;
            this.rulePartsListViewActions.UseCompatibleStateImageBehavior = false;
            this.rulePartsListViewActions.View = global::System.Windows.Forms.View.Details;
            this.rulePartsListViewActions.FullRowSelect = true;
            this.rulePartsListViewActions.SelectedIndexChanged += new global::System.EventHandler(this.rulePartsListViewActions_SelectedIndexChanged);
            this.rulePartsListViewActions.KeyDown += new global::System.Windows.Forms.KeyEventHandler(this.rulePartsListViewActions_KeyDown);
            // 
            // columnHeaderAction
            // 
            this.columnHeaderAction.Text = "Action";
            this.columnHeaderAction.Width = 415;
            // 
            // rulePanel1
            // 
            this.rulePanel1.Anchor = ((global::System.Windows.Forms.AnchorStyles)(((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Left) 
            | global::System.Windows.Forms.AnchorStyles.Right)));
            this.rulePanel1.AutoScroll = true;
            this.rulePanel1.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
            this.rulePanel1.Location = new global::System.Drawing.Point(12, 199);
            this.rulePanel1.Name = "rulePanel1";
            this.rulePanel1.Size = new global::System.Drawing.Size(439, 139);
            this.rulePanel1.TabIndex = 1;
            this.rulePanel1.RuleModified += new global::System.EventHandler<Talnelio.Common.RuleEngine.Gui.RuleEventArgs>(this.rulePanel1_RuleModified);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.DialogResult = global::System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new global::System.Drawing.Point(214, 352);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new global::System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new global::System.Drawing.Point(295, 352);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new global::System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonApply
            // 
            this.buttonApply.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Right)));
            this.buttonApply.Enabled = false;
            this.buttonApply.Location = new global::System.Drawing.Point(376, 352);
            this.buttonApply.Name = "buttonApply";
            this.buttonApply.Size = new global::System.Drawing.Size(75, 23);
            this.buttonApply.TabIndex = 4;
            this.buttonApply.Text = "Apply";
            this.buttonApply.UseVisualStyleBackColor = true;
            this.buttonApply.Click += new global::System.EventHandler(this.buttonApply_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((global::System.Windows.Forms.AnchorStyles)(((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Left) 
            | global::System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.tabPageGeneral);
            this.tabControl1.Controls.Add(this.tabPageConditions);
            this.tabControl1.Controls.Add(this.tabPageActions);
            this.tabControl1.Location = new global::System.Drawing.Point(12, 12);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new global::System.Drawing.Size(439, 181);
            this.tabControl1.TabIndex = 0;
            // 
            // tabPageGeneral
            // 
            this.tabPageGeneral.Controls.Add(this.checkBoxEnabled);
            this.tabPageGeneral.Controls.Add(this.textBoxDescription);
            this.tabPageGeneral.Controls.Add(this.textBoxTitle);
            this.tabPageGeneral.Controls.Add(this.labelDescription);
            this.tabPageGeneral.Controls.Add(this.labelTitle);
            this.tabPageGeneral.Location = new global::System.Drawing.Point(4, 22);
            this.tabPageGeneral.Name = "tabPageGeneral";
            this.tabPageGeneral.Padding = new global::System.Windows.Forms.Padding(3);
            this.tabPageGeneral.Size = new global::System.Drawing.Size(431, 155);
            this.tabPageGeneral.TabIndex = 0;
            this.tabPageGeneral.Text = "General";
            this.tabPageGeneral.UseVisualStyleBackColor = true;
            // 
            // checkBoxEnabled
            // 
            this.checkBoxEnabled.AutoSize = true;
            this.checkBoxEnabled.Location = new global::System.Drawing.Point(9, 132);
            this.checkBoxEnabled.Name = "checkBoxEnabled";
            this.checkBoxEnabled.Size = new global::System.Drawing.Size(65, 17);
            this.checkBoxEnabled.TabIndex = 4;
            this.checkBoxEnabled.Text = "Enabled";
            this.checkBoxEnabled.UseVisualStyleBackColor = true;
            this.checkBoxEnabled.CheckedChanged += new global::System.EventHandler(this.GeneralInfoChanged);
            // 
            // textBoxDescription
            // 
            this.textBoxDescription.AcceptsReturn = true;
            this.textBoxDescription.Location = new global::System.Drawing.Point(75, 32);
            this.textBoxDescription.Multiline = true;
            this.textBoxDescription.Name = "textBoxDescription";
            this.textBoxDescription.Size = new global::System.Drawing.Size(350, 94);
            this.textBoxDescription.TabIndex = 3;
            this.textBoxDescription.TextChanged += new global::System.EventHandler(this.GeneralInfoChanged);
            // 
            // textBoxTitle
            // 
            this.textBoxTitle.Location = new global::System.Drawing.Point(75, 6);
            this.textBoxTitle.Name = "textBoxTitle";
            this.textBoxTitle.Size = new global::System.Drawing.Size(350, 20);
            this.textBoxTitle.TabIndex = 1;
            this.textBoxTitle.TextChanged += new global::System.EventHandler(this.GeneralInfoChanged);
            // 
            // labelDescription
            // 
            this.labelDescription.AutoSize = true;
            this.labelDescription.Location = new global::System.Drawing.Point(6, 35);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new global::System.Drawing.Size(63, 13);
            this.labelDescription.TabIndex = 2;
            this.labelDescription.Text = "Description:";
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Location = new global::System.Drawing.Point(6, 9);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new global::System.Drawing.Size(30, 13);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "Title:";
            // 
            // tabPageConditions
            // 
            this.tabPageConditions.Controls.Add(this.toolStripConditions);
            this.tabPageConditions.Controls.Add(this.rulePartsListViewConditions);
            this.tabPageConditions.Location = new global::System.Drawing.Point(4, 22);
            this.tabPageConditions.Name = "tabPageConditions";
            this.tabPageConditions.Padding = new global::System.Windows.Forms.Padding(3);
            this.tabPageConditions.Size = new global::System.Drawing.Size(431, 155);
            this.tabPageConditions.TabIndex = 1;
            this.tabPageConditions.Text = "Conditions";
            this.tabPageConditions.UseVisualStyleBackColor = true;
            // 
            // toolStripConditions
            // 
            this.toolStripConditions.Dock = global::System.Windows.Forms.DockStyle.None;
            this.toolStripConditions.GripStyle = global::System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripConditions.Items.AddRange(new global::System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonNewCondition,
            this.toolStripButtonDeleteCondition});
            this.toolStripConditions.Location = new global::System.Drawing.Point(6, 11);
            this.toolStripConditions.Name = "toolStripConditions";
            this.toolStripConditions.Size = new global::System.Drawing.Size(123, 25);
            this.toolStripConditions.TabIndex = 0;
            this.toolStripConditions.Text = "toolStrip2";
            // 
            // toolStripButtonNewCondition
            // 
            this.toolStripButtonNewCondition.Image = Talnelio.DE2.SPS2003.Properties.Resources.Rule;
            this.toolStripButtonNewCondition.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.toolStripButtonNewCondition.Name = "toolStripButtonNewCondition";
            this.toolStripButtonNewCondition.Size = new global::System.Drawing.Size(60, 22);
            this.toolStripButtonNewCondition.Text = "New...";
            this.toolStripButtonNewCondition.Click += new global::System.EventHandler(this.toolStripButtonNewCondition_Click);
            // 
            // toolStripButtonDeleteCondition
            // 
            this.toolStripButtonDeleteCondition.Image = Talnelio.DE2.SPS2003.Properties.Resources.Delete;
            this.toolStripButtonDeleteCondition.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.toolStripButtonDeleteCondition.Name = "toolStripButtonDeleteCondition";
            this.toolStripButtonDeleteCondition.Size = new global::System.Drawing.Size(60, 22);
            this.toolStripButtonDeleteCondition.Text = "Delete";
            this.toolStripButtonDeleteCondition.Click += new global::System.EventHandler(this.toolStripButtonDeleteCondition_Click);
            // 
            // tabPageActions
            // 
            this.tabPageActions.Controls.Add(this.toolStripActions);
            this.tabPageActions.Controls.Add(this.rulePartsListViewActions);
            this.tabPageActions.Location = new global::System.Drawing.Point(4, 22);
            this.tabPageActions.Name = "tabPageActions";
            this.tabPageActions.Padding = new global::System.Windows.Forms.Padding(3);
            this.tabPageActions.Size = new global::System.Drawing.Size(431, 155);
            this.tabPageActions.TabIndex = 2;
            this.tabPageActions.Text = "Actions";
            this.tabPageActions.UseVisualStyleBackColor = true;
            // 
            // toolStripActions
            // 
            this.toolStripActions.Dock = global::System.Windows.Forms.DockStyle.None;
            this.toolStripActions.GripStyle = global::System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripActions.Items.AddRange(new global::System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonNewAction,
            this.toolStripButtonDeleteAction});
            this.toolStripActions.Location = new global::System.Drawing.Point(6, 11);
            this.toolStripActions.Name = "toolStripActions";
            this.toolStripActions.Size = new global::System.Drawing.Size(154, 25);
            this.toolStripActions.TabIndex = 0;
            this.toolStripActions.Text = "toolStrip1";
            // 
            // toolStripButtonNewAction
            // 
            this.toolStripButtonNewAction.Image = Talnelio.DE2.SPS2003.Properties.Resources.Rule;
            this.toolStripButtonNewAction.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.toolStripButtonNewAction.Name = "toolStripButtonNewAction";
            this.toolStripButtonNewAction.Size = new global::System.Drawing.Size(60, 22);
            this.toolStripButtonNewAction.Text = "New...";
            this.toolStripButtonNewAction.Click += new global::System.EventHandler(this.toolStripButtonNewAction_Click);
            // 
            // toolStripButtonDeleteAction
            // 
            this.toolStripButtonDeleteAction.Image = Talnelio.DE2.SPS2003.Properties.Resources.Delete;
            this.toolStripButtonDeleteAction.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.toolStripButtonDeleteAction.Name = "toolStripButtonDeleteAction";
            this.toolStripButtonDeleteAction.Size = new global::System.Drawing.Size(60, 22);
            this.toolStripButtonDeleteAction.Text = "Delete";
            this.toolStripButtonDeleteAction.Click += new global::System.EventHandler(this.toolStripButtonDeleteAction_Click);
            // 
            // RuleEditor
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new global::System.Drawing.Size(463, 387);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonApply);
            this.Controls.Add(this.rulePanel1);
            this.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RuleEditor";
            this.ShowInTaskbar = false;
            this.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Rule Editor";
            this.FormClosing += new global::System.Windows.Forms.FormClosingEventHandler(this.RuleEditor_FormClosing);
            this.tabControl1.ResumeLayout(false);
            this.tabPageGeneral.ResumeLayout(false);
            this.tabPageGeneral.PerformLayout();
            this.tabPageConditions.ResumeLayout(false);
            this.tabPageConditions.PerformLayout();
            this.toolStripConditions.ResumeLayout(false);
            this.toolStripConditions.PerformLayout();
            this.tabPageActions.ResumeLayout(false);
            this.tabPageActions.PerformLayout();
            this.toolStripActions.ResumeLayout(false);
            this.toolStripActions.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private global::Talnelio.Common.RuleEngine.Gui.RulePartsListView rulePartsListViewConditions;
        private global::System.Windows.Forms.ColumnHeader columnHeaderCondition;
        private global::Talnelio.Common.RuleEngine.Gui.RulePartsListView rulePartsListViewActions;
        private global::System.Windows.Forms.ColumnHeader columnHeaderAction;
        private global::Talnelio.Common.RuleEngine.Gui.RulePanel rulePanel1;
        private global::System.Windows.Forms.Button buttonOK;
        private global::System.Windows.Forms.Button buttonCancel;
        private global::System.Windows.Forms.Button buttonApply;
        private global::System.Windows.Forms.TabControl tabControl1;
        private global::System.Windows.Forms.TabPage tabPageGeneral;
        private global::System.Windows.Forms.TabPage tabPageConditions;
        private global::System.Windows.Forms.TabPage tabPageActions;
        private global::System.Windows.Forms.CheckBox checkBoxEnabled;
        private global::System.Windows.Forms.TextBox textBoxDescription;
        private global::System.Windows.Forms.TextBox textBoxTitle;
        private global::System.Windows.Forms.Label labelDescription;
        private global::System.Windows.Forms.Label labelTitle;
        private global::System.Windows.Forms.ToolStrip toolStripConditions;
        private global::System.Windows.Forms.ToolStripButton toolStripButtonNewCondition;
        private global::System.Windows.Forms.ToolStripButton toolStripButtonDeleteCondition;
        private global::System.Windows.Forms.ToolStrip toolStripActions;
        private global::System.Windows.Forms.ToolStripButton toolStripButtonNewAction;
        private global::System.Windows.Forms.ToolStripButton toolStripButtonDeleteAction;
    }
}

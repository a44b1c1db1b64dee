#pragma warning disable 1591
namespace Talnelio.DE2.XmlStore.PropertiesMerge
{
    public partial class PropertiesMergeForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            this.ListBoxSourceProperties = new System.Windows.Forms.ListBox();
            this.ListBoxNewProperties = new System.Windows.Forms.ListBox();
            this.GroupBoxNewProperties = new System.Windows.Forms.GroupBox();
            this.ButtonRename = new System.Windows.Forms.Button();
            this.ButtonDelete = new System.Windows.Forms.Button();
            this.ButtonNew = new System.Windows.Forms.Button();
            this.ButtonMerge = new System.Windows.Forms.Button();
            this.ButtonRemove = new System.Windows.Forms.Button();
            this.GroupBoxMergedProperties = new System.Windows.Forms.GroupBox();
            this.DataGridViewMergeProperties = new System.Windows.Forms.DataGridView();
            this.Source = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Target = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ButtonExport = new System.Windows.Forms.Button();
            this.ButtonImport = new System.Windows.Forms.Button();
            this.ButtonOk = new System.Windows.Forms.Button();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.LabelSeparator = new System.Windows.Forms.Label();
            this.SeparatorComboBox = new System.Windows.Forms.ComboBox();
            this.GroupBoxSourceProperties = new System.Windows.Forms.GroupBox();
            this.GroupBoxNewProperties.SuspendLayout();
            this.GroupBoxMergedProperties.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DataGridViewMergeProperties)).BeginInit();
            this.GroupBoxSourceProperties.SuspendLayout();
            this.SuspendLayout();
            // 
            // ListBoxSourceProperties
            // 
            this.ListBoxSourceProperties.FormattingEnabled = true;
            this.ListBoxSourceProperties.Location = new System.Drawing.Point(12, 18);
            this.ListBoxSourceProperties.Name = "ListBoxSourceProperties";
            this.ListBoxSourceProperties.Size = new System.Drawing.Size(178, 173);
            this.ListBoxSourceProperties.TabIndex = 0;
            this.ListBoxSourceProperties.SelectedIndexChanged += new System.EventHandler(this.ListBoxSourceProperties_SelectedIndexChanged);
            // 
            // ListBoxNewProperties
            // 
            this.ListBoxNewProperties.FormattingEnabled = true;
            this.ListBoxNewProperties.Location = new System.Drawing.Point(17, 18);
            this.ListBoxNewProperties.Name = "ListBoxNewProperties";
            this.ListBoxNewProperties.Size = new System.Drawing.Size(178, 173);
            this.ListBoxNewProperties.TabIndex = 0;
            this.ListBoxNewProperties.SelectedIndexChanged += new System.EventHandler(this.ListBoxNewProperties_SelectedIndexChanged);
            // 
            // GroupBoxNewProperties
            // 
            this.GroupBoxNewProperties.Controls.Add(this.ButtonRename);
            this.GroupBoxNewProperties.Controls.Add(this.ButtonDelete);
            this.GroupBoxNewProperties.Controls.Add(this.ButtonNew);
            this.GroupBoxNewProperties.Controls.Add(this.ListBoxNewProperties);
            this.GroupBoxNewProperties.Location = new System.Drawing.Point(217, 16);
            this.GroupBoxNewProperties.Name = "GroupBoxNewProperties";
            this.GroupBoxNewProperties.Size = new System.Drawing.Size(294, 208);
            this.GroupBoxNewProperties.TabIndex = 1;
            this.GroupBoxNewProperties.TabStop = false;
            this.GroupBoxNewProperties.Text = "Ne&w Properties";
            // 
            // ButtonRename
            // 
            this.ButtonRename.Location = new System.Drawing.Point(213, 51);
            this.ButtonRename.Name = "ButtonRename";
            this.ButtonRename.Size = new System.Drawing.Size(75, 23);
            this.ButtonRename.TabIndex = 2;
            this.ButtonRename.Text = "&Rename";
            this.ButtonRename.UseVisualStyleBackColor = true;
            this.ButtonRename.Click += new System.EventHandler(this.ButtonRename_Click);
            // 
            // ButtonDelete
            // 
            this.ButtonDelete.Location = new System.Drawing.Point(213, 84);
            this.ButtonDelete.Name = "ButtonDelete";
            this.ButtonDelete.Size = new System.Drawing.Size(75, 23);
            this.ButtonDelete.TabIndex = 3;
            this.ButtonDelete.Text = "&Delete";
            this.ButtonDelete.UseVisualStyleBackColor = true;
            this.ButtonDelete.Click += new System.EventHandler(this.ButtonDelete_Click);
            // 
            // ButtonNew
            // 
            this.ButtonNew.Location = new System.Drawing.Point(213, 18);
            this.ButtonNew.Name = "ButtonNew";
            this.ButtonNew.Size = new System.Drawing.Size(75, 23);
            this.ButtonNew.TabIndex = 1;
            this.ButtonNew.Text = "&New";
            this.ButtonNew.UseVisualStyleBackColor = true;
            this.ButtonNew.Click += new System.EventHandler(this.ButtonNew_Click);
            // 
            // ButtonMerge
            // 
            this.ButtonMerge.Location = new System.Drawing.Point(430, 232);
            this.ButtonMerge.Name = "ButtonMerge";
            this.ButtonMerge.Size = new System.Drawing.Size(75, 23);
            this.ButtonMerge.TabIndex = 4;
            this.ButtonMerge.Text = "&Merge";
            this.ButtonMerge.UseVisualStyleBackColor = true;
            this.ButtonMerge.Click += new System.EventHandler(this.ButtonMerge_Click);
            // 
            // ButtonRemove
            // 
            this.ButtonRemove.Location = new System.Drawing.Point(419, 11);
            this.ButtonRemove.Name = "ButtonRemove";
            this.ButtonRemove.Size = new System.Drawing.Size(75, 23);
            this.ButtonRemove.TabIndex = 1;
            this.ButtonRemove.Text = "Remo&ve";
            this.ButtonRemove.UseVisualStyleBackColor = true;
            this.ButtonRemove.Click += new System.EventHandler(this.ButtonRemove_Click);
            // 
            // GroupBoxMergedProperties
            // 
            this.GroupBoxMergedProperties.Controls.Add(this.DataGridViewMergeProperties);
            this.GroupBoxMergedProperties.Controls.Add(this.ButtonExport);
            this.GroupBoxMergedProperties.Controls.Add(this.ButtonImport);
            this.GroupBoxMergedProperties.Controls.Add(this.ButtonRemove);
            this.GroupBoxMergedProperties.Location = new System.Drawing.Point(11, 264);
            this.GroupBoxMergedProperties.Name = "GroupBoxMergedProperties";
            this.GroupBoxMergedProperties.Size = new System.Drawing.Size(500, 115);
            this.GroupBoxMergedProperties.TabIndex = 5;
            this.GroupBoxMergedProperties.TabStop = false;
            this.GroupBoxMergedProperties.Text = "Merged Properties";
            // 
            // DataGridViewMergeProperties
            // 
            this.DataGridViewMergeProperties.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DataGridViewMergeProperties.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Source,
            this.Target});
            this.DataGridViewMergeProperties.Location = new System.Drawing.Point(13, 18);
            this.DataGridViewMergeProperties.MultiSelect = false;
            this.DataGridViewMergeProperties.Name = "DataGridViewMergeProperties";
            this.DataGridViewMergeProperties.ReadOnly = true;
            this.DataGridViewMergeProperties.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.DataGridViewMergeProperties.Size = new System.Drawing.Size(388, 84);
            this.DataGridViewMergeProperties.TabIndex = 0;
            this.DataGridViewMergeProperties.AllowUserToAddRows = false;
            this.DataGridViewMergeProperties.RowStateChanged += new System.Windows.Forms.DataGridViewRowStateChangedEventHandler(this.DataGridViewMergeProperties_RowStateChanged);
            // 
            // Source
            // 
            this.Source.HeaderText = "Source";
            this.Source.MinimumWidth = 225;
            this.Source.Name = "Source";
            this.Source.ReadOnly = true;
            this.Source.Width = 225;
            // 
            // Target
            // 
            this.Target.HeaderText = "Target";
            this.Target.MinimumWidth = 120;
            this.Target.Name = "Target";
            this.Target.ReadOnly = true;
            this.Target.Width = 120;
            // 
            // ButtonExport
            // 
            this.ButtonExport.Location = new System.Drawing.Point(419, 68);
            this.ButtonExport.Name = "ButtonExport";
            this.ButtonExport.Size = new System.Drawing.Size(75, 23);
            this.ButtonExport.TabIndex = 3;
            this.ButtonExport.Text = "&Export";
            this.ButtonExport.UseVisualStyleBackColor = true;
            this.ButtonExport.Click += new System.EventHandler(this.ButtonExport_Click);
            // 
            // ButtonImport
            // 
            this.ButtonImport.Location = new System.Drawing.Point(419, 40);
            this.ButtonImport.Name = "ButtonImport";
            this.ButtonImport.Size = new System.Drawing.Size(75, 23);
            this.ButtonImport.TabIndex = 2;
            this.ButtonImport.Text = "&Import";
            this.ButtonImport.UseVisualStyleBackColor = true;
            this.ButtonImport.Click += new System.EventHandler(this.ButtonImport_Click);
            // 
            // ButtonOk
            // 
            this.ButtonOk.Location = new System.Drawing.Point(326, 394);
            this.ButtonOk.Name = "ButtonOk";
            this.ButtonOk.Size = new System.Drawing.Size(88, 24);
            this.ButtonOk.TabIndex = 6;
            this.ButtonOk.Text = "&OK";
            this.ButtonOk.UseVisualStyleBackColor = true;
            this.ButtonOk.Click += new System.EventHandler(this.ButtonOk_Click);
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ButtonCancel.Location = new System.Drawing.Point(420, 394);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(88, 24);
            this.ButtonCancel.TabIndex = 7;
            this.ButtonCancel.Text = "&Cancel";
            this.ButtonCancel.UseVisualStyleBackColor = true;
            this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // LabelSeparator
            // 
            this.LabelSeparator.AutoSize = true;
            this.LabelSeparator.Location = new System.Drawing.Point(200, 235);
            this.LabelSeparator.Name = "LabelSeparator";
            this.LabelSeparator.Size = new System.Drawing.Size(83, 13);
            this.LabelSeparator.TabIndex = 2;
            this.LabelSeparator.Text = "Value &Separator";
            // 
            // SeparatorComboBox
            // 
            this.SeparatorComboBox.FormattingEnabled = true;
            this.SeparatorComboBox.Location = new System.Drawing.Point(287, 232);
            this.SeparatorComboBox.Name = "SeparatorComboBox";
            this.SeparatorComboBox.Size = new System.Drawing.Size(125, 21);
            this.SeparatorComboBox.TabIndex = 3;
            this.SeparatorComboBox.Text = ";";
            // 
            // GroupBoxSourceProperties
            // 
            this.GroupBoxSourceProperties.Controls.Add(this.ListBoxSourceProperties);
            this.GroupBoxSourceProperties.Location = new System.Drawing.Point(11, 16);
            this.GroupBoxSourceProperties.Name = "GroupBoxSourceProperties";
            this.GroupBoxSourceProperties.Size = new System.Drawing.Size(200, 208);
            this.GroupBoxSourceProperties.TabIndex = 0;
            this.GroupBoxSourceProperties.TabStop = false;
            this.GroupBoxSourceProperties.Text = "Source &Properties";
            // 
            // PropertiesMergeForm
            // 
            this.AcceptButton = this.ButtonOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.ButtonCancel;
            this.ClientSize = new System.Drawing.Size(524, 441);
            this.Controls.Add(this.GroupBoxSourceProperties);
            this.Controls.Add(this.ButtonMerge);
            this.Controls.Add(this.SeparatorComboBox);
            this.Controls.Add(this.LabelSeparator);
            this.Controls.Add(this.GroupBoxMergedProperties);
            this.Controls.Add(this.GroupBoxNewProperties);
            this.Controls.Add(this.ButtonCancel);
            this.Controls.Add(this.ButtonOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PropertiesMergeForm";
            this.ShowInTaskbar = false;
            this.Text = "Properties Merge";
            this.GroupBoxNewProperties.ResumeLayout(false);
            this.GroupBoxMergedProperties.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.DataGridViewMergeProperties)).EndInit();
            this.GroupBoxSourceProperties.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ListBox ListBoxSourceProperties;
        private System.Windows.Forms.ListBox ListBoxNewProperties;
        private System.Windows.Forms.GroupBox GroupBoxNewProperties;
        private System.Windows.Forms.Button ButtonMerge;
        private System.Windows.Forms.Button ButtonRename;
        private System.Windows.Forms.Button ButtonRemove;
        private System.Windows.Forms.Button ButtonNew;
        private System.Windows.Forms.GroupBox GroupBoxMergedProperties;
        private System.Windows.Forms.Button ButtonExport;
        private System.Windows.Forms.Button ButtonImport;
        private System.Windows.Forms.Button ButtonOk;
        private System.Windows.Forms.Button ButtonCancel;
        private System.Windows.Forms.Label LabelSeparator;
        private System.Windows.Forms.ComboBox SeparatorComboBox;
        private System.Windows.Forms.Button ButtonDelete;
        private System.Windows.Forms.GroupBox GroupBoxSourceProperties;
        private System.Windows.Forms.DataGridView DataGridViewMergeProperties;
        private System.Windows.Forms.DataGridViewTextBoxColumn Source;
        private System.Windows.Forms.DataGridViewTextBoxColumn Target;
    }
}

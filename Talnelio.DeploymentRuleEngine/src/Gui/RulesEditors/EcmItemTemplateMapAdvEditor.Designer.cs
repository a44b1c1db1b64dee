namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    partial class EcmItemTemplateMapAdvEditor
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
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EcmItemTemplateMapAdvEditor));
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.labelValues = new System.Windows.Forms.Label();
            this.textBoxSource = new System.Windows.Forms.TextBox();
            this.labelValue = new System.Windows.Forms.Label();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.textBoxTarget = new System.Windows.Forms.TextBox();
            this.listViewValues = new System.Windows.Forms.ListView();
            this.columnHeaderSource = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderTarget = new System.Windows.Forms.ColumnHeader();
            this.buttonUp = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.buttonDown = new System.Windows.Forms.Button();
            this.textBoxSourcePropertyName = new System.Windows.Forms.TextBox();
            this.labelAddSourceProperty = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(289, 211);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 9;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(197, 211);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 8;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // labelValues
            // 
            this.labelValues.AutoSize = true;
            this.labelValues.Location = new System.Drawing.Point(12, 77);
            this.labelValues.Name = "labelValues";
            this.labelValues.Size = new System.Drawing.Size(42, 13);
            this.labelValues.TabIndex = 5;
            this.labelValues.Text = "Values:";
            // 
            // textBoxSource
            // 
            this.textBoxSource.Location = new System.Drawing.Point(15, 54);
            this.textBoxSource.Name = "textBoxSource";
            this.textBoxSource.Size = new System.Drawing.Size(127, 20);
            this.textBoxSource.TabIndex = 1;
            this.textBoxSource.TextChanged += new System.EventHandler(this.textBoxValue_TextChanged);
            // 
            // labelValue
            // 
            this.labelValue.AutoSize = true;
            this.labelValue.Location = new System.Drawing.Point(12, 38);
            this.labelValue.Name = "labelValue";
            this.labelValue.Size = new System.Drawing.Size(106, 13);
            this.labelValue.TabIndex = 0;
            this.labelValue.Text = "Add mapping entries:";
            // 
            // buttonAdd
            // 
            this.buttonAdd.Enabled = false;
            this.buttonAdd.Location = new System.Drawing.Point(289, 14);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(75, 23);
            this.buttonAdd.TabIndex = 4;
            this.buttonAdd.Text = "&Add";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // buttonRemove
            // 
            this.buttonRemove.Enabled = false;
            this.buttonRemove.Location = new System.Drawing.Point(289, 93);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(75, 23);
            this.buttonRemove.TabIndex = 7;
            this.buttonRemove.Text = "&Remove";
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // textBoxTarget
            // 
            this.textBoxTarget.Location = new System.Drawing.Point(145, 55);
            this.textBoxTarget.Name = "textBoxTarget";
            this.textBoxTarget.Size = new System.Drawing.Size(127, 20);
            this.textBoxTarget.TabIndex = 2;
            this.textBoxTarget.TextChanged += new System.EventHandler(this.textBoxValue_TextChanged);
            // 
            // listViewValues
            // 
            this.listViewValues.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderSource,
            this.columnHeaderTarget});
            this.listViewValues.FullRowSelect = true;
            this.listViewValues.Location = new System.Drawing.Point(15, 102);
            this.listViewValues.Name = "listViewValues";
            this.listViewValues.Size = new System.Drawing.Size(257, 103);
            this.listViewValues.TabIndex = 6;
            this.listViewValues.UseCompatibleStateImageBehavior = false;
            this.listViewValues.View = System.Windows.Forms.View.Details;
            this.listViewValues.SelectedIndexChanged += new System.EventHandler(this.listBoxValues_SelectedIndexChanged);
            // 
            // columnHeaderSource
            // 
            this.columnHeaderSource.Text = "Source";
            this.columnHeaderSource.Width = 115;
            // 
            // columnHeaderTarget
            // 
            this.columnHeaderTarget.Text = "Target";
            this.columnHeaderTarget.Width = 131;
            // 
            // buttonUp
            // 
            this.buttonUp.AutoSize = true;
            this.buttonUp.Enabled = false;
            this.buttonUp.ImageKey = "Up.bmp";
            this.buttonUp.ImageList = this.imageList1;
            this.buttonUp.Location = new System.Drawing.Point(289, 122);
            this.buttonUp.Name = "buttonUp";
            this.buttonUp.Size = new System.Drawing.Size(23, 23);
            this.buttonUp.TabIndex = 10;
            this.buttonUp.UseVisualStyleBackColor = true;
            this.buttonUp.Click += new System.EventHandler(this.buttonUp_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Fuchsia;
            this.imageList1.Images.SetKeyName(0, "Up.bmp");
            this.imageList1.Images.SetKeyName(1, "Down.bmp");
            // 
            // buttonDown
            // 
            this.buttonDown.Enabled = false;
            this.buttonDown.ImageKey = "Down.bmp";
            this.buttonDown.ImageList = this.imageList1;
            this.buttonDown.Location = new System.Drawing.Point(289, 166);
            this.buttonDown.Name = "buttonDown";
            this.buttonDown.Size = new System.Drawing.Size(23, 23);
            this.buttonDown.TabIndex = 11;
            this.buttonDown.UseVisualStyleBackColor = true;
            this.buttonDown.Click += new System.EventHandler(this.buttonDown_Click);
            // 
            // textBoxSourcePropertyName
            // 
            this.textBoxSourcePropertyName.Location = new System.Drawing.Point(145, 16);
            this.textBoxSourcePropertyName.Name = "textBoxSourcePropertyName";
            this.textBoxSourcePropertyName.Size = new System.Drawing.Size(127, 20);
            this.textBoxSourcePropertyName.TabIndex = 12;
            this.textBoxSourcePropertyName.TextChanged += new System.EventHandler(this.textBoxSourcePropertyNameValue_TextChanged);
            // 
            // labelAddSourceProperty
            // 
            this.labelAddSourceProperty.AutoSize = true;
            this.labelAddSourceProperty.Location = new System.Drawing.Point(12, 16);
            this.labelAddSourceProperty.Name = "labelAddSourceProperty";
            this.labelAddSourceProperty.Size = new System.Drawing.Size(114, 13);
            this.labelAddSourceProperty.TabIndex = 13;
            this.labelAddSourceProperty.Text = "Source property name:";
            // 
            // EcmItemTemplateMapAdvEditor
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(378, 246);
            this.Controls.Add(this.labelAddSourceProperty);
            this.Controls.Add(this.textBoxSourcePropertyName);
            this.Controls.Add(this.buttonDown);
            this.Controls.Add(this.buttonUp);
            this.Controls.Add(this.listViewValues);
            this.Controls.Add(this.textBoxTarget);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.textBoxSource);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.labelValue);
            this.Controls.Add(this.labelValues);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EcmItemTemplateMapAdvEditor";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Ecm Item Template Mapping Editor";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DeploymentPropertySelector_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Label labelValues;
        private System.Windows.Forms.TextBox textBoxSource;
        private System.Windows.Forms.Label labelValue;
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.Button buttonRemove;
        private System.Windows.Forms.TextBox textBoxTarget;
        private System.Windows.Forms.ListView listViewValues;
        private System.Windows.Forms.ColumnHeader columnHeaderSource;
        private System.Windows.Forms.ColumnHeader columnHeaderTarget;
        private System.Windows.Forms.Button buttonUp;
        private System.Windows.Forms.Button buttonDown;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.TextBox textBoxSourcePropertyName;
        private System.Windows.Forms.Label labelAddSourceProperty;
    }
}

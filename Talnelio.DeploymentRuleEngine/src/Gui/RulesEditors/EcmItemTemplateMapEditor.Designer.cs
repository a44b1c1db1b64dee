namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
  partial class EcmItemTemplateMapEditor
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

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EcmItemTemplateMapEditor));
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
      this.columnHeaderExisting = new System.Windows.Forms.ColumnHeader();
      this.checkBoxExisting = new System.Windows.Forms.CheckBox();
      this.buttonUp = new System.Windows.Forms.Button();
      this.imageList1 = new System.Windows.Forms.ImageList(this.components);
      this.buttonDown = new System.Windows.Forms.Button();
      this.labelAddSourceProperty = new System.Windows.Forms.Label();
      this.textBoxSourcePropertyName = new System.Windows.Forms.TextBox();
      this.SuspendLayout();
      this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.Location = new System.Drawing.Point(278, 195);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(75, 23);
      this.buttonCancel.TabIndex = 13;
      this.buttonCancel.Text = "Cancel";
      this.buttonCancel.UseVisualStyleBackColor = true;
      this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.buttonOK.Location = new System.Drawing.Point(197, 195);
      this.buttonOK.Name = "buttonOK";
      this.buttonOK.Size = new System.Drawing.Size(75, 23);
      this.buttonOK.TabIndex = 12;
      this.buttonOK.Text = "OK";
      this.buttonOK.UseVisualStyleBackColor = true;
      this.labelValues.AutoSize = true;
      this.labelValues.Location = new System.Drawing.Point(12, 77);
      this.labelValues.Name = "labelValues";
      this.labelValues.Size = new System.Drawing.Size(42, 13);
      this.labelValues.TabIndex = 7;
      this.labelValues.Text = "Values:";
      this.textBoxSource.Location = new System.Drawing.Point(15, 54);
      this.textBoxSource.Name = "textBoxSource";
      this.textBoxSource.Size = new System.Drawing.Size(82, 20);
      this.textBoxSource.TabIndex = 3;
      this.textBoxSource.TextChanged += new System.EventHandler(this.textBoxValue_TextChanged);
      this.labelValue.AutoSize = true;
      this.labelValue.Location = new System.Drawing.Point(12, 38);
      this.labelValue.Name = "labelValue";
      this.labelValue.Size = new System.Drawing.Size(106, 13);
      this.labelValue.TabIndex = 2;
      this.labelValue.Text = "Add mapping entries:";
      this.buttonAdd.Enabled = false;
      this.buttonAdd.Location = new System.Drawing.Point(278, 52);
      this.buttonAdd.Name = "buttonAdd";
      this.buttonAdd.Size = new System.Drawing.Size(75, 23);
      this.buttonAdd.TabIndex = 6;
      this.buttonAdd.Text = "&Add";
      this.buttonAdd.UseVisualStyleBackColor = true;
      this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
      this.buttonRemove.Enabled = false;
      this.buttonRemove.Location = new System.Drawing.Point(278, 93);
      this.buttonRemove.Name = "buttonRemove";
      this.buttonRemove.Size = new System.Drawing.Size(75, 23);
      this.buttonRemove.TabIndex = 9;
      this.buttonRemove.Text = "&Remove";
      this.buttonRemove.UseVisualStyleBackColor = true;
      this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
      this.textBoxTarget.Location = new System.Drawing.Point(103, 54);
      this.textBoxTarget.Name = "textBoxTarget";
      this.textBoxTarget.Size = new System.Drawing.Size(82, 20);
      this.textBoxTarget.TabIndex = 4;
      this.textBoxTarget.TextChanged += new System.EventHandler(this.textBoxValue_TextChanged);
      this.listViewValues.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderSource,
            this.columnHeaderTarget,
            this.columnHeaderExisting});
      this.listViewValues.FullRowSelect = true;
      this.listViewValues.Location = new System.Drawing.Point(12, 93);
      this.listViewValues.Name = "listViewValues";
      this.listViewValues.Size = new System.Drawing.Size(260, 94);
      this.listViewValues.TabIndex = 8;
      this.listViewValues.UseCompatibleStateImageBehavior = false;
      this.listViewValues.View = System.Windows.Forms.View.Details;
      this.listViewValues.SelectedIndexChanged += new System.EventHandler(this.listBoxValues_SelectedIndexChanged);
      this.columnHeaderSource.Text = "Source";
      this.columnHeaderSource.Width = 103;
      this.columnHeaderTarget.Text = "Target";
      this.columnHeaderTarget.Width = 103;
      this.columnHeaderExisting.Text = "Existing";
      this.columnHeaderExisting.Width = 50;
      this.checkBoxExisting.AutoSize = true;
      this.checkBoxExisting.Location = new System.Drawing.Point(191, 56);
      this.checkBoxExisting.Name = "checkBoxExisting";
      this.checkBoxExisting.Size = new System.Drawing.Size(83, 17);
      this.checkBoxExisting.TabIndex = 5;
      this.checkBoxExisting.Text = "Use e&xisting";
      this.checkBoxExisting.UseVisualStyleBackColor = true;
      this.buttonUp.AutoSize = true;
      this.buttonUp.Enabled = false;
      this.buttonUp.ImageKey = "Up.bmp";
      this.buttonUp.ImageList = this.imageList1;
      this.buttonUp.Location = new System.Drawing.Point(278, 122);
      this.buttonUp.Name = "buttonUp";
      this.buttonUp.Size = new System.Drawing.Size(23, 23);
      this.buttonUp.TabIndex = 10;
      this.buttonUp.UseVisualStyleBackColor = true;
      this.buttonUp.Click += new System.EventHandler(this.buttonUp_Click);
      this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
      this.imageList1.TransparentColor = System.Drawing.Color.Fuchsia;
      this.imageList1.Images.SetKeyName(0, "Up.bmp");
      this.imageList1.Images.SetKeyName(1, "Down.bmp");
      this.buttonDown.Enabled = false;
      this.buttonDown.ImageKey = "Down.bmp";
      this.buttonDown.ImageList = this.imageList1;
      this.buttonDown.Location = new System.Drawing.Point(278, 151);
      this.buttonDown.Name = "buttonDown";
      this.buttonDown.Size = new System.Drawing.Size(23, 23);
      this.buttonDown.TabIndex = 11;
      this.buttonDown.UseVisualStyleBackColor = true;
      this.buttonDown.Click += new System.EventHandler(this.buttonDown_Click);
      this.labelAddSourceProperty.AutoSize = true;
      this.labelAddSourceProperty.Location = new System.Drawing.Point(12, 15);
      this.labelAddSourceProperty.Name = "labelAddSourceProperty";
      this.labelAddSourceProperty.Size = new System.Drawing.Size(114, 13);
      this.labelAddSourceProperty.TabIndex = 0;
      this.labelAddSourceProperty.Text = "Source property name:";
      this.textBoxSourcePropertyName.Location = new System.Drawing.Point(131, 12);
      this.textBoxSourcePropertyName.Name = "textBoxSourcePropertyName";
      this.textBoxSourcePropertyName.Size = new System.Drawing.Size(222, 20);
      this.textBoxSourcePropertyName.TabIndex = 1;
      this.textBoxSourcePropertyName.TextChanged += new System.EventHandler(this.textBoxSourcePropertyNameValue_TextChanged);
      this.AcceptButton = this.buttonOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.buttonCancel;
      this.ClientSize = new System.Drawing.Size(365, 230);
      this.Controls.Add(this.labelAddSourceProperty);
      this.Controls.Add(this.textBoxSourcePropertyName);
      this.Controls.Add(this.buttonDown);
      this.Controls.Add(this.buttonUp);
      this.Controls.Add(this.checkBoxExisting);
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
      this.Name = "EcmItemTemplateMapEditor";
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
    private System.Windows.Forms.CheckBox checkBoxExisting;
    private System.Windows.Forms.ColumnHeader columnHeaderExisting;
    private System.Windows.Forms.Button buttonUp;
    private System.Windows.Forms.Button buttonDown;
    private System.Windows.Forms.ImageList imageList1;
    private System.Windows.Forms.Label labelAddSourceProperty;
    private System.Windows.Forms.TextBox textBoxSourcePropertyName;
  }
}

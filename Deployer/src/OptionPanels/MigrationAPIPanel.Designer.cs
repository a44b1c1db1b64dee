namespace Talnelio.DE2.OptionPanels
{
    partial class MigrationAPIPanel
    {
        private System.ComponentModel.IContainer components = null;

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
            this.groupBoxStorageType = new System.Windows.Forms.GroupBox();
            this.groupBoxAccountKey = new System.Windows.Forms.GroupBox();
            this.lblInforamtion = new System.Windows.Forms.Label();
            this.lblConnectionStatus = new System.Windows.Forms.Label();
            this.btnTestConnection = new System.Windows.Forms.Button();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.tbAccountKey = new System.Windows.Forms.TextBox();
            this.textBoxAccountName = new System.Windows.Forms.TextBox();
            this.lblAccountKey = new System.Windows.Forms.Label();
            this.lblAccountName = new System.Windows.Forms.Label();
            this.radioButtonSPOProvided = new System.Windows.Forms.RadioButton();
            this.radioButtonPrivateAzure = new System.Windows.Forms.RadioButton();
            this.groupBoxStorageType.SuspendLayout();
            this.groupBoxAccountKey.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxStorageType
            // 
            this.groupBoxStorageType.Controls.Add(this.groupBoxAccountKey);
            this.groupBoxStorageType.Controls.Add(this.radioButtonSPOProvided);
            this.groupBoxStorageType.Controls.Add(this.radioButtonPrivateAzure);
            this.groupBoxStorageType.Location = new System.Drawing.Point(4, -2);
            this.groupBoxStorageType.Name = "groupBoxStorageType";
            this.groupBoxStorageType.Size = new System.Drawing.Size(418, 196);
            this.groupBoxStorageType.TabIndex = 0;
            this.groupBoxStorageType.TabStop = false;
            this.groupBoxStorageType.Text = "Azure Storage Type";
            // 
            // groupBoxAccountKey
            // 
            this.groupBoxAccountKey.Controls.Add(this.lblInforamtion);
            this.groupBoxAccountKey.Controls.Add(this.lblConnectionStatus);
            this.groupBoxAccountKey.Controls.Add(this.btnTestConnection);
            this.groupBoxAccountKey.Controls.Add(this.checkBox1);
            this.groupBoxAccountKey.Controls.Add(this.tbAccountKey);
            this.groupBoxAccountKey.Controls.Add(this.textBoxAccountName);
            this.groupBoxAccountKey.Controls.Add(this.lblAccountKey);
            this.groupBoxAccountKey.Controls.Add(this.lblAccountName);
            this.groupBoxAccountKey.Location = new System.Drawing.Point(6, 42);
            this.groupBoxAccountKey.Name = "groupBoxAccountKey";
            this.groupBoxAccountKey.Size = new System.Drawing.Size(406, 144);
            this.groupBoxAccountKey.TabIndex = 2;
            this.groupBoxAccountKey.TabStop = false;
            // 
            // lblInforamtion
            // 
            this.lblInforamtion.AutoSize = true;
            this.lblInforamtion.Location = new System.Drawing.Point(10, 124);
            this.lblInforamtion.Name = "lblInforamtion";
            this.lblInforamtion.Size = new System.Drawing.Size(367, 13);
            this.lblInforamtion.TabIndex = 7;
            this.lblInforamtion.Text = "* If the test connection is not passed, Migration API setting will not be saved.";
            // 
            // lblConnectionStatus
            // 
            this.lblConnectionStatus.AutoSize = true;
            this.lblConnectionStatus.Location = new System.Drawing.Point(122, 101);
            this.lblConnectionStatus.Name = "lblConnectionStatus";
            this.lblConnectionStatus.Size = new System.Drawing.Size(0, 13);
            this.lblConnectionStatus.TabIndex = 6;
            // 
            // btnTestConnection
            // 
            this.btnTestConnection.Location = new System.Drawing.Point(6, 96);
            this.btnTestConnection.Name = "btnTestConnection";
            this.btnTestConnection.Size = new System.Drawing.Size(101, 23);
            this.btnTestConnection.TabIndex = 5;
            this.btnTestConnection.Text = "Test Connection";
            this.btnTestConnection.UseVisualStyleBackColor = true;
            this.btnTestConnection.Click += new System.EventHandler(this.btnTestConnection_Click);
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(3, 73);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.checkBox1.Size = new System.Drawing.Size(154, 17);
            this.checkBox1.TabIndex = 4;
            this.checkBox1.Text = "Encrypt Migration Package";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // tbAccountKey
            // 
            this.tbAccountKey.Location = new System.Drawing.Point(79, 43);
            this.tbAccountKey.Name = "tbAccountKey";
            this.tbAccountKey.Size = new System.Drawing.Size(321, 20);
            this.tbAccountKey.TabIndex = 3;
            this.tbAccountKey.TextChanged += new System.EventHandler(this.textBoxAccount_TextChanged);
            // 
            // textBoxAccountName
            // 
            this.textBoxAccountName.Location = new System.Drawing.Point(79, 14);
            this.textBoxAccountName.Name = "textBoxAccountName";
            this.textBoxAccountName.Size = new System.Drawing.Size(321, 20);
            this.textBoxAccountName.TabIndex = 2;
            this.textBoxAccountName.TextChanged += new System.EventHandler(this.textBoxAccount_TextChanged);
            // 
            // lblAccountKey
            // 
            this.lblAccountKey.AutoSize = true;
            this.lblAccountKey.Location = new System.Drawing.Point(4, 46);
            this.lblAccountKey.Name = "lblAccountKey";
            this.lblAccountKey.Size = new System.Drawing.Size(68, 13);
            this.lblAccountKey.TabIndex = 1;
            this.lblAccountKey.Text = "Account Key";
            // 
            // lblAccountName
            // 
            this.lblAccountName.AutoSize = true;
            this.lblAccountName.Location = new System.Drawing.Point(4, 17);
            this.lblAccountName.Name = "lblAccountName";
            this.lblAccountName.Size = new System.Drawing.Size(78, 13);
            this.lblAccountName.TabIndex = 0;
            this.lblAccountName.Text = "Account Name";
            // 
            // radioButtonSPOProvided
            // 
            this.radioButtonSPOProvided.AutoSize = true;
            this.radioButtonSPOProvided.Location = new System.Drawing.Point(165, 21);
            this.radioButtonSPOProvided.Name = "radioButtonSPOProvided";
            this.radioButtonSPOProvided.Size = new System.Drawing.Size(162, 17);
            this.radioButtonSPOProvided.TabIndex = 1;
            this.radioButtonSPOProvided.TabStop = true;
            this.radioButtonSPOProvided.Text = "SPO-Provided Azure Storage";
            this.radioButtonSPOProvided.UseVisualStyleBackColor = true;
            // 
            // radioButtonPrivateAzure
            // 
            this.radioButtonPrivateAzure.AutoSize = true;
            this.radioButtonPrivateAzure.Location = new System.Drawing.Point(16, 21);
            this.radioButtonPrivateAzure.Name = "radioButtonPrivateAzure";
            this.radioButtonPrivateAzure.Size = new System.Drawing.Size(128, 17);
            this.radioButtonPrivateAzure.TabIndex = 0;
            this.radioButtonPrivateAzure.TabStop = true;
            this.radioButtonPrivateAzure.Text = "Private Azure Storage";
            this.radioButtonPrivateAzure.UseVisualStyleBackColor = true;
            this.radioButtonPrivateAzure.CheckedChanged += new System.EventHandler(this.radioButtonAzure_CheckedChanged);
            // 
            // MigrationAPIPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxStorageType);
            this.Name = "MigrationAPIPanel";
            this.Size = new System.Drawing.Size(425, 410);
            this.groupBoxStorageType.ResumeLayout(false);
            this.groupBoxStorageType.PerformLayout();
            this.groupBoxAccountKey.ResumeLayout(false);
            this.groupBoxAccountKey.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.GroupBox groupBoxStorageType;
        private System.Windows.Forms.RadioButton radioButtonPrivateAzure;
        private System.Windows.Forms.RadioButton radioButtonSPOProvided;
        private System.Windows.Forms.GroupBox groupBoxAccountKey;
        private System.Windows.Forms.TextBox tbAccountKey;
        private System.Windows.Forms.TextBox textBoxAccountName;
        private System.Windows.Forms.Label lblAccountKey;
        private System.Windows.Forms.Label lblAccountName;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.Label lblConnectionStatus;
        private System.Windows.Forms.Button btnTestConnection;
        private System.Windows.Forms.Label lblInforamtion;
    }
}

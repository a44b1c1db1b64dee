namespace Talnelio.DE2.SPS2003
{
    partial class ConnectMigrationAPIForm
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
            this.checkBoxAzureAccountKeyRemember = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.comboBoxAzureEndpointsProtocal = new System.Windows.Forms.ComboBox();
            this.textBoxAzureAccountName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxAzureAccountKey = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // checkBoxAzureAccountKeyRemember
            // 
            this.checkBoxAzureAccountKeyRemember.AutoSize = true;
            this.checkBoxAzureAccountKeyRemember.Location = new System.Drawing.Point(117, 132);
            this.checkBoxAzureAccountKeyRemember.Name = "checkBoxAzureAccountKeyRemember";
            this.checkBoxAzureAccountKeyRemember.Size = new System.Drawing.Size(141, 17);
            this.checkBoxAzureAccountKeyRemember.TabIndex = 17;
            this.checkBoxAzureAccountKeyRemember.Text = "Remember Account Key";
            this.checkBoxAzureAccountKeyRemember.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 49);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(70, 13);
            this.label4.TabIndex = 16;
            this.label4.Text = "Queue Name";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 80);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(78, 13);
            this.label3.TabIndex = 15;
            this.label3.Text = "Account Name";
            // 
            // comboBoxAzureEndpointsProtocal
            // 
            this.comboBoxAzureEndpointsProtocal.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAzureEndpointsProtocal.FormattingEnabled = true;
            this.comboBoxAzureEndpointsProtocal.Items.AddRange(new object[] {
            "https",
            "http"});
            this.comboBoxAzureEndpointsProtocal.Location = new System.Drawing.Point(117, 15);
            this.comboBoxAzureEndpointsProtocal.Name = "comboBoxAzureEndpointsProtocal";
            this.comboBoxAzureEndpointsProtocal.Size = new System.Drawing.Size(121, 21);
            this.comboBoxAzureEndpointsProtocal.TabIndex = 14;
            // 
            // textBoxAzureAccountName
            // 
            this.textBoxAzureAccountName.Location = new System.Drawing.Point(117, 77);
            this.textBoxAzureAccountName.Name = "textBoxAzureAccountName";
            this.textBoxAzureAccountName.Size = new System.Drawing.Size(355, 20);
            this.textBoxAzureAccountName.TabIndex = 12;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 18);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(96, 13);
            this.label2.TabIndex = 11;
            this.label2.Text = "Endpoints Protocol";
            // 
            // textBoxAzureAccountKey
            // 
            this.textBoxAzureAccountKey.AllowDrop = true;
            this.textBoxAzureAccountKey.Location = new System.Drawing.Point(117, 105);
            this.textBoxAzureAccountKey.Name = "textBoxAzureAccountKey";
            this.textBoxAzureAccountKey.Size = new System.Drawing.Size(355, 20);
            this.textBoxAzureAccountKey.TabIndex = 10;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 108);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(68, 13);
            this.label1.TabIndex = 9;
            this.label1.Text = "Account Key";
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(397, 142);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 18;
            this.btnOk.Text = "Ok";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // ConnectMigrationAPIForm
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(486, 172);
            this.ControlBox = false;
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.checkBoxAzureAccountKeyRemember);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.comboBoxAzureEndpointsProtocal);
            this.Controls.Add(this.textBoxAzureAccountName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBoxAzureAccountKey);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConnectMigrationAPIForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Azure Storage Account";
            this.Load += new System.EventHandler(this.ConnectMigrationAPIForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.CheckBox checkBoxAzureAccountKeyRemember;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox comboBoxAzureEndpointsProtocal;
        private System.Windows.Forms.TextBox textBoxAzureAccountName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBoxAzureAccountKey;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnOk;
    }
}

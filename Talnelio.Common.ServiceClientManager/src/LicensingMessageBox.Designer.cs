namespace Talnelio.Common.ServiceClientManager
{
    partial class LicensingMessageBox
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicensingMessageBox));
            this.button1 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.licenseMessageRichTextBox = new System.Windows.Forms.RichTextBox();
            this.licensePointed = new System.Windows.Forms.TextBox();
            this.licenseDetails = new System.Windows.Forms.GroupBox();
            this.listViewLicenseDetail = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.licenseDetails.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(360, 308);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(87, 24);
            this.button1.TabIndex = 0;
            this.button1.Text = "Close";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(105, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "License Pointed To :";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(61, 54);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Message :";
            // 
            // licenseMessageRichTextBox
            // 
            this.licenseMessageRichTextBox.BackColor = System.Drawing.SystemColors.MenuBar;
            this.licenseMessageRichTextBox.Location = new System.Drawing.Point(123, 54);
            this.licenseMessageRichTextBox.Name = "licenseMessageRichTextBox";
            this.licenseMessageRichTextBox.Size = new System.Drawing.Size(324, 87);
            this.licenseMessageRichTextBox.TabIndex = 5;
            this.licenseMessageRichTextBox.Text = "";
            // 
            // licensePointed
            // 
            this.licensePointed.BackColor = System.Drawing.SystemColors.Menu;
            this.licensePointed.Location = new System.Drawing.Point(123, 12);
            this.licensePointed.Name = "licensePointed";
            this.licensePointed.Size = new System.Drawing.Size(324, 20);
            this.licensePointed.TabIndex = 6;
            // 
            // licenseDetails
            // 
            this.licenseDetails.Controls.Add(this.listViewLicenseDetail);
            this.licenseDetails.Location = new System.Drawing.Point(15, 158);
            this.licenseDetails.Name = "licenseDetails";
            this.licenseDetails.Size = new System.Drawing.Size(432, 132);
            this.licenseDetails.TabIndex = 7;
            this.licenseDetails.TabStop = false;
            this.licenseDetails.Text = "License Details";
            // 
            // listViewLicenseDetail
            // 
            this.listViewLicenseDetail.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.listViewLicenseDetail.HideSelection = false;
            this.listViewLicenseDetail.Location = new System.Drawing.Point(6, 19);
            this.listViewLicenseDetail.Name = "listViewLicenseDetail";
            this.listViewLicenseDetail.Size = new System.Drawing.Size(420, 109);
            this.listViewLicenseDetail.TabIndex = 0;
            this.listViewLicenseDetail.UseCompatibleStateImageBehavior = false;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Width = 230;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Width = 200;
            // 
            // LicensingMessageBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(459, 344);
            this.Controls.Add(this.licenseDetails);
            this.Controls.Add(this.licensePointed);
            this.Controls.Add(this.licenseMessageRichTextBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "LicensingMessageBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "License Information";
            this.licenseDetails.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.RichTextBox licenseMessageRichTextBox;
        private System.Windows.Forms.TextBox licensePointed;
        private System.Windows.Forms.GroupBox licenseDetails;
        private System.Windows.Forms.ListView listViewLicenseDetail;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
    }
}

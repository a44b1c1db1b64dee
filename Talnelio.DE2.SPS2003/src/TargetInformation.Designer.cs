namespace Talnelio.DE2.SPS2003
{
    partial class TargetInformation
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ListBox targetInfoListBox;
        private System.Windows.Forms.Label numberOfItemsLabel;
        private System.Windows.Forms.Label numberOfItems;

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
            this.button1 = new System.Windows.Forms.Button();
            this.targetInfoListBox = new System.Windows.Forms.ListBox();
            this.numberOfItemsLabel = new System.Windows.Forms.Label();
            this.numberOfItems = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(288, 137);
            this.button1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(100, 28);
            this.button1.TabIndex = 0;
            this.button1.Text = "Close";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // targetInfoListBox
            // 
            this.targetInfoListBox.BackColor = System.Drawing.SystemColors.Control;
            this.targetInfoListBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.targetInfoListBox.FormattingEnabled = true;
            this.targetInfoListBox.ItemHeight = 16;
            this.targetInfoListBox.Location = new System.Drawing.Point(16, 15);
            this.targetInfoListBox.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.targetInfoListBox.Name = "targetInfoListBox";
            this.targetInfoListBox.Size = new System.Drawing.Size(371, 114);
            this.targetInfoListBox.TabIndex = 1;
            // 
            // numberOfItemsLabel
            // 
            this.numberOfItemsLabel.AutoSize = true;
            this.numberOfItemsLabel.Location = new System.Drawing.Point(16, 143);
            this.numberOfItemsLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.numberOfItemsLabel.Name = "numberOfItemsLabel";
            this.numberOfItemsLabel.Size = new System.Drawing.Size(119, 17);
            this.numberOfItemsLabel.TabIndex = 2;
            this.numberOfItemsLabel.Text = "Number of items :";
            // 
            // numberOfItems
            // 
            this.numberOfItems.AutoSize = true;
            this.numberOfItems.Location = new System.Drawing.Point(143, 143);
            this.numberOfItems.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.numberOfItems.Name = "numberOfItems";
            this.numberOfItems.Size = new System.Drawing.Size(16, 17);
            this.numberOfItems.TabIndex = 3;
            this.numberOfItems.Text = "0";
            // 
            // TargetInformation
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(404, 172);
            this.Controls.Add(this.numberOfItems);
            this.Controls.Add(this.numberOfItemsLabel);
            this.Controls.Add(this.targetInfoListBox);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TargetInformation";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Target Information";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.TargetInformation_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}

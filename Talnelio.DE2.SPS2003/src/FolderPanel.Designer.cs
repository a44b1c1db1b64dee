namespace Talnelio.DE2.SPS2003
{
    partial class FolderPanel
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
            this.labelTitle = new System.Windows.Forms.Label();
            this.textBoxTitle = new System.Windows.Forms.TextBox();
            this.labelExpectedURL = new System.Windows.Forms.Label();
            this.targetItemsCount = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            this.labelTitle.Location = new System.Drawing.Point(6, 7);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(48, 13);
            this.labelTitle.TabIndex = 1;
            this.labelTitle.Text = "&Name:";
            this.labelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxTitle
            // 
            this.textBoxTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxTitle.Location = new System.Drawing.Point(47, 4);
            this.textBoxTitle.MaxLength = 128;
            this.textBoxTitle.Name = "textBoxTitle";
            this.textBoxTitle.Size = new System.Drawing.Size(230, 20);
            this.textBoxTitle.TabIndex = 2;
            this.textBoxTitle.TextChanged += new System.EventHandler(this.textBoxTitle_TextChanged);
            this.textBoxTitle.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxTitle_Validating);
            // 
            // labelExpectedURL
            // 
            this.labelExpectedURL.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelExpectedURL.AutoEllipsis = true;
            this.labelExpectedURL.Location = new System.Drawing.Point(6, 37);
            this.labelExpectedURL.Name = "labelExpectedURL";
            this.labelExpectedURL.Size = new System.Drawing.Size(331, 61);
            this.labelExpectedURL.TabIndex = 8;
            this.labelExpectedURL.Text = "Expected URL:";
            // 
            // targetItemsCount
            // 
            this.targetItemsCount.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.targetItemsCount.AutoSize = true;
            this.targetItemsCount.ForeColor = System.Drawing.SystemColors.ControlText;
            this.targetItemsCount.Location = new System.Drawing.Point(6, 109);
            this.targetItemsCount.Name = "targetItemsCount";
            this.targetItemsCount.Size = new System.Drawing.Size(0, 13);
            this.targetItemsCount.TabIndex = 9;
            // 
            // FolderPanel
            // 
            this.Controls.Add(this.targetItemsCount);
            this.Controls.Add(this.labelExpectedURL);
            this.Controls.Add(this.textBoxTitle);
            this.Controls.Add(this.labelTitle);
            this.Size = new System.Drawing.Size(351, 131);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.TextBox textBoxTitle;
        private System.Windows.Forms.Label labelExpectedURL;
        private System.Windows.Forms.Label targetItemsCount;
    }
}

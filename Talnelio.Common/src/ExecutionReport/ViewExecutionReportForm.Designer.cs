namespace Talnelio.Common.ExecutionReport
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Talnelio.Common.Branding;

    using df = dotfuscator.df;

    partial class ViewExecutionReportForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private ExecutionReportViewPanel reportViewPanel;

        private Button closeButton;

        private Panel panel1;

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
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ViewExecutionReportForm));
            this.reportViewPanel = new ExecutionReportViewPanel();
            this.closeButton = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // reportViewPanel
            // 
            this.reportViewPanel.AutoFitColumns = true;
            this.reportViewPanel.BackColor = System.Drawing.SystemColors.Window;
            this.reportViewPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.reportViewPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.reportViewPanel.Location = new System.Drawing.Point(0, 0);
            this.reportViewPanel.MinimumSize = new System.Drawing.Size(485, 684);
            this.reportViewPanel.Name = df.bxy(99182);
            this.reportViewPanel.Report = null;
            this.reportViewPanel.ShowErrorsOnly = false;
            this.reportViewPanel.Size = new System.Drawing.Size(682, 685);
            this.reportViewPanel.TabIndex = 0;
            // 
            // closeButton
            // 
            int _u8061 = -17090;
            _u8061 += 43861;
            this.closeButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(595, 12);
            this.closeButton.Name = df.bxy(37733);
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 0;
            this.closeButton.Text = df.bxy(_u8061);
            this.closeButton.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.closeButton);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 685);
            this.panel1.Name = df.bxy(99072);
            this.panel1.Size = new System.Drawing.Size(682, 47);
            this.panel1.TabIndex = 0;
            // 
            // ViewExecutionReportForm
            // 
            this.AcceptButton = this.closeButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            this.ClientSize = new System.Drawing.Size(682, 732);
            this.Controls.Add(this.reportViewPanel);
            this.Controls.Add(this.panel1);
            this.Icon = Branding.WindowsIcon;
            int _u49866 = 40324;
            _u49866 += 58792;
            this.MinimumSize = new System.Drawing.Size(690, 756);
            this.MinimizeBox = false;
            this.Name = df.bxy(_u49866);
            this.Text = df.bxy(99124);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}

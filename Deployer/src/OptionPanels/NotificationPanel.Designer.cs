namespace Talnelio.DE2.OptionPanels
{
    partial class NotificationPanel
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
            this.textBoxMailTo = new System.Windows.Forms.TextBox();
            this.labelTo = new System.Windows.Forms.Label();
            this.checkBoxCommitReportNotification = new System.Windows.Forms.CheckBox();
            this.checkBoxScheduleAddedNotification = new System.Windows.Forms.CheckBox();
            this.checkBoxScheduleCommitStarted = new System.Windows.Forms.CheckBox();
            this.checkBoxScheduleCommitFinished = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBoxMailTo
            // 
            this.textBoxMailTo.Location = new System.Drawing.Point(41, 6);
            this.textBoxMailTo.Name = "textBoxMailTo";
            this.textBoxMailTo.Size = new System.Drawing.Size(275, 20);
            this.textBoxMailTo.TabIndex = 10;
            this.toolTip1.SetToolTip(this.textBoxMailTo, "Selected Notificationwill be send to this mail address. Mail address can be multi" +
        "ple with samicolon separated.");
            this.textBoxMailTo.MouseLeave += new System.EventHandler(this.textBoxMailTo_MouseLeave);
            // 
            // labelTo
            // 
            this.labelTo.AutoSize = true;
            this.labelTo.Location = new System.Drawing.Point(9, 9);
            this.labelTo.Name = "labelTo";
            this.labelTo.Size = new System.Drawing.Size(23, 13);
            this.labelTo.TabIndex = 9;
            this.labelTo.Text = "To:";
            this.labelTo.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // checkBoxCommitReportNotification
            // 
            this.checkBoxCommitReportNotification.AutoSize = true;
            this.checkBoxCommitReportNotification.Location = new System.Drawing.Point(6, 19);
            this.checkBoxCommitReportNotification.Name = "checkBoxCommitReportNotification";
            this.checkBoxCommitReportNotification.Size = new System.Drawing.Size(95, 17);
            this.checkBoxCommitReportNotification.TabIndex = 8;
            this.checkBoxCommitReportNotification.Text = "Migration Report";
            this.toolTip1.SetToolTip(this.checkBoxCommitReportNotification, "Send Migration Report Notification via email if this option is checked");
            this.checkBoxCommitReportNotification.UseVisualStyleBackColor = true;
            this.checkBoxCommitReportNotification.CheckedChanged += new System.EventHandler(this.checkBoxSend_CheckedChanged);
            // 
            // checkBoxScheduleAddedNotification
            // 
            this.checkBoxScheduleAddedNotification.AutoSize = true;
            this.checkBoxScheduleAddedNotification.Location = new System.Drawing.Point(6, 42);
            this.checkBoxScheduleAddedNotification.Name = "checkBoxScheduleAddedNotification";
            this.checkBoxScheduleAddedNotification.Size = new System.Drawing.Size(257, 17);
            this.checkBoxScheduleAddedNotification.TabIndex = 11;
            this.checkBoxScheduleAddedNotification.Text = "Schedule Migration Task Added/Updated/Deleted";
            this.toolTip1.SetToolTip(this.checkBoxScheduleAddedNotification, "Send Schedule Migration Added Notification via email if this option is checked");
            this.checkBoxScheduleAddedNotification.UseVisualStyleBackColor = true;
            this.checkBoxScheduleAddedNotification.CheckedChanged += new System.EventHandler(this.checkBoxScheduleAddedNotification_CheckedChanged);
            // 
            // checkBoxScheduleCommitStarted
            // 
            this.checkBoxScheduleCommitStarted.AutoSize = true;
            this.checkBoxScheduleCommitStarted.Location = new System.Drawing.Point(6, 65);
            this.checkBoxScheduleCommitStarted.Name = "checkBoxScheduleCommitStarted";
            this.checkBoxScheduleCommitStarted.Size = new System.Drawing.Size(145, 17);
            this.checkBoxScheduleCommitStarted.TabIndex = 12;
            this.checkBoxScheduleCommitStarted.Text = "Schedule Migration Started";
            this.toolTip1.SetToolTip(this.checkBoxScheduleCommitStarted, "Send Schedule Migration Started Notification via email if this option is checked");
            this.checkBoxScheduleCommitStarted.UseVisualStyleBackColor = true;
            this.checkBoxScheduleCommitStarted.CheckedChanged += new System.EventHandler(this.checkBoxScheduleCommitStarted_CheckedChanged);
            // 
            // checkBoxScheduleCommitFinished
            // 
            this.checkBoxScheduleCommitFinished.AutoSize = true;
            this.checkBoxScheduleCommitFinished.Location = new System.Drawing.Point(6, 88);
            this.checkBoxScheduleCommitFinished.Name = "checkBoxScheduleCommitFinished";
            this.checkBoxScheduleCommitFinished.Size = new System.Drawing.Size(150, 17);
            this.checkBoxScheduleCommitFinished.TabIndex = 13;
            this.checkBoxScheduleCommitFinished.Text = "Schedule Migration Finished";
            this.toolTip1.SetToolTip(this.checkBoxScheduleCommitFinished, "Send Schedule Migration Finished Notification via email if this option is checke" +
        "d");
            this.checkBoxScheduleCommitFinished.UseVisualStyleBackColor = true;
            this.checkBoxScheduleCommitFinished.CheckedChanged += new System.EventHandler(this.checkBoxScheduleCommitFinished_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkBoxCommitReportNotification);
            this.groupBox1.Controls.Add(this.checkBoxScheduleCommitFinished);
            this.groupBox1.Controls.Add(this.checkBoxScheduleAddedNotification);
            this.groupBox1.Controls.Add(this.checkBoxScheduleCommitStarted);
            this.groupBox1.Location = new System.Drawing.Point(12, 42);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(304, 112);
            this.groupBox1.TabIndex = 14;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Email Notification for :";
            // 
            // NotificationPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.textBoxMailTo);
            this.Controls.Add(this.labelTo);
            this.Name = "NotificationPanel";
            this.Size = new System.Drawing.Size(334, 170);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Label labelTo;
        private System.Windows.Forms.CheckBox checkBoxCommitReportNotification;
        private System.Windows.Forms.TextBox textBoxMailTo;
        private System.Windows.Forms.CheckBox checkBoxScheduleAddedNotification;
        private System.Windows.Forms.CheckBox checkBoxScheduleCommitFinished;
        private System.Windows.Forms.CheckBox checkBoxScheduleCommitStarted;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}

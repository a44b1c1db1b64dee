namespace Talnelio.DE2.OptionPanels
{
    partial class AutoRetryAndPausePanel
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
            this.components = new System.ComponentModel.Container();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.ResumeTimePicker = new System.Windows.Forms.DateTimePicker();
            this.label4 = new System.Windows.Forms.Label();
            this.pauseTimePicker = new System.Windows.Forms.DateTimePicker();
            this.label1 = new System.Windows.Forms.Label();
            this.chkUseAutoPause = new System.Windows.Forms.CheckBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.chkRetryOption = new System.Windows.Forms.CheckBox();
            this.retryTimes = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.retryAfterSeconds = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.retryTimes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.retryAfterSeconds)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label6);
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.ResumeTimePicker);
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Controls.Add(this.pauseTimePicker);
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Controls.Add(this.chkUseAutoPause);
            this.groupBox3.Location = new System.Drawing.Point(7, 96);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(393, 93);
            this.groupBox3.TabIndex = 7;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Auto Pause";
            // 
            // ResumeTimePicker
            // 
            this.ResumeTimePicker.CustomFormat = "HH:mm";
            this.ResumeTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.ResumeTimePicker.Location = new System.Drawing.Point(194, 59);
            this.ResumeTimePicker.Name = "ResumeTimePicker";
            this.ResumeTimePicker.ShowUpDown = true;
            this.ResumeTimePicker.Size = new System.Drawing.Size(69, 20);
            this.ResumeTimePicker.TabIndex = 5;
            this.toolTip1.SetToolTip(this.ResumeTimePicker, "Set the time at which the paused migration process will resume.");
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(28, 63);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(155, 13);
            this.label4.TabIndex = 4;
            this.label4.Text = "Resume migration everyday at :";
            // 
            // pauseTimePicker
            // 
            this.pauseTimePicker.CustomFormat = "HH:mm";
            this.pauseTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.pauseTimePicker.Location = new System.Drawing.Point(194, 34);
            this.pauseTimePicker.Name = "pauseTimePicker";
            this.pauseTimePicker.ShowUpDown = true;
            this.pauseTimePicker.Size = new System.Drawing.Size(69, 20);
            this.pauseTimePicker.TabIndex = 4;
            this.toolTip1.SetToolTip(this.pauseTimePicker, "Set the time at which the migration process will be put on hold.");
            this.pauseTimePicker.Value = new System.DateTime(2022, 4, 12, 14, 25, 0, 0);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(30, 39);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(146, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Pause migration everyday at :";
            // 
            // chkUseAutoPause
            // 
            this.chkUseAutoPause.AutoSize = true;
            this.chkUseAutoPause.Location = new System.Drawing.Point(8, 19);
            this.chkUseAutoPause.Name = "chkUseAutoPause";
            this.chkUseAutoPause.Size = new System.Drawing.Size(103, 17);
            this.chkUseAutoPause.TabIndex = 0;
            this.chkUseAutoPause.Text = "Use Auto Pause";
            this.toolTip1.SetToolTip(this.chkUseAutoPause, "Set this option to true to Pause/Resume the ongoing migration process.");
            this.chkUseAutoPause.UseVisualStyleBackColor = true;
            this.chkUseAutoPause.CheckedChanged += new System.EventHandler(this.chkUseAutoPause_CheckedChanged);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.chkRetryOption);
            this.groupBox4.Controls.Add(this.retryTimes);
            this.groupBox4.Controls.Add(this.label2);
            this.groupBox4.Controls.Add(this.retryAfterSeconds);
            this.groupBox4.Controls.Add(this.label5);
            this.groupBox4.Location = new System.Drawing.Point(6, 2);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(394, 91);
            this.groupBox4.TabIndex = 6;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Retry for failed items";
            // 
            // chkRetryOption
            // 
            this.chkRetryOption.AutoSize = true;
            this.chkRetryOption.Location = new System.Drawing.Point(8, 19);
            this.chkRetryOption.Name = "chkRetryOption";
            this.chkRetryOption.Size = new System.Drawing.Size(107, 17);
            this.chkRetryOption.TabIndex = 6;
            this.chkRetryOption.Text = "Use Retry Option";
            this.toolTip1.SetToolTip(this.chkRetryOption, " Set this flag to true to enable the auto retry feature for failed commands.");
            this.chkRetryOption.UseVisualStyleBackColor = true;
            this.chkRetryOption.CheckedChanged += new System.EventHandler(this.chkRetryOption_CheckedChanged);
            // 
            // retryTimes
            // 
            this.retryTimes.Location = new System.Drawing.Point(177, 64);
            this.retryTimes.Maximum = new decimal(new int[] {
            9,
            0,
            0,
            0});
            this.retryTimes.Name = "retryTimes";
            this.retryTimes.Size = new System.Drawing.Size(87, 20);
            this.retryTimes.TabIndex = 5;
            this.toolTip1.SetToolTip(this.retryTimes, "Set the number of retries for auto-retry procedure.");
            this.retryTimes.KeyUp += new System.Windows.Forms.KeyEventHandler(this.retryTimes_KeyUp);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(25, 67);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(75, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "No of Retries :";
            // 
            // retryAfterSeconds
            // 
            this.retryAfterSeconds.Location = new System.Drawing.Point(177, 38);
            this.retryAfterSeconds.Maximum = new decimal(new int[] {
            1440,
            0,
            0,
            0});
            this.retryAfterSeconds.Name = "retryAfterSeconds";
            this.retryAfterSeconds.Size = new System.Drawing.Size(87, 20);
            this.retryAfterSeconds.TabIndex = 4;
            this.toolTip1.SetToolTip(this.retryAfterSeconds, "Set the value for the auto-retry function for failed commands after specified time in minutes.");
            this.retryAfterSeconds.KeyUp += new System.Windows.Forms.KeyEventHandler(this.retryAfterSeconds_KeyUp);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(25, 41);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(134, 13);
            this.label5.TabIndex = 4;
            this.label5.Text = "Retry After Every (Minute) :";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(272, 37);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(112, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "(24 Hour Time Format)";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(272, 63);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(112, 13);
            this.label6.TabIndex = 6;
            this.label6.Text = "(24 Hour Time Format)";
            // 
            // AutoRetryAndPausePanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox4);
            this.Name = "AutoRetryAndPausePanel";
            this.Size = new System.Drawing.Size(409, 439);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.retryTimes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.retryAfterSeconds)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.DateTimePicker ResumeTimePicker;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.DateTimePicker pauseTimePicker;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chkUseAutoPause;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.CheckBox chkRetryOption;
        private System.Windows.Forms.NumericUpDown retryTimes;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown retryAfterSeconds;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}

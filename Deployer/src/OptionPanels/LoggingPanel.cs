/*
 * Binds the Logging options to controls: the constructor builds them and loads current values with
 * ReadSettings, SaveSettings writes them back to Options, and ResetSettings puts defaults into the
 * controls only. The retention period is stored as one integer, where 0 means the checkbox is off.
 * The log level maps one-to-one onto four radio buttons.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.DE2.Common;

namespace Talnelio.DE2.OptionPanels
{
	/// <summary>
	/// User control contains settings for the Logging tab of the Options dialog. 
	/// </summary>
	public class LoggingPanel : UserControl, IOptionPanel
	{
		/// <summary>
		/// Created in the constructor, apart from the designer's toolTip1; it carries the WCF log
		/// size tooltip.
		/// </summary>
		private System.Windows.Forms.ToolTip _toolTip;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckBox checkBoxLogStackTrace;
		private System.Windows.Forms.RadioButton radioButtonLogLevelLow;
		private System.Windows.Forms.RadioButton radioButtonLogLevelNormal;
		private System.Windows.Forms.RadioButton radioButtonLogLevelHigh;
		private System.Windows.Forms.RadioButton radioButtonLogLevelDebug;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.NumericUpDown numericUpDownDeleteLogs;
		private System.Windows.Forms.CheckBox checkBoxDeleteLogs;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.NumericUpDown numericUpDownOptionMaxWCFLogSize;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ToolTip toolTip1;

		public LoggingPanel()
		{
			InitializeComponent();
			this.ReadSettings();
            _toolTip = new System.Windows.Forms.ToolTip();

            this._toolTip.SetToolTip(this.numericUpDownOptionMaxWCFLogSize, "The maximum allowed size for app_tracelog.svclog");
            

        }

        public void ReadSettings()
        {
            // A value of 0 or less turns retention off; the spin box then keeps its designer value
            // of 10, which a later save ignores while the box is unchecked.
            int days = Options.OptionDaysToKeepLogs;
            checkBoxDeleteLogs.Checked = (days > 0);
            if (days > 0)
                numericUpDownDeleteLogs.Value = Util.EnsureInRange(numericUpDownDeleteLogs, (decimal)days);

            checkBoxLogStackTrace.Checked = Options.OptionLogLevelStackTrace;

            switch (Options.OptionLogLevel)
            {
                case LogLevel.Normal:
                    radioButtonLogLevelNormal.Checked = true;
                    break;
                case LogLevel.Low:
                    radioButtonLogLevelLow.Checked = true;
                    break;
                case LogLevel.High:
                    radioButtonLogLevelHigh.Checked = true;
                    break;
                case LogLevel.Debug:
                    radioButtonLogLevelDebug.Checked = true;
                    break;
                // An unknown level selects Normal, matching the fallback in SaveSettings.
                default:
                    radioButtonLogLevelNormal.Checked = true;
                    break;
            }
            numericUpDownOptionMaxWCFLogSize.Value = Util.EnsureInRange(numericUpDownOptionMaxWCFLogSize, Options.OptionMaxWCFLogSize);
        }

        public bool SaveSettings()
        {
            // Example: unchecked saves 0, which ReadSettings reads back as unchecked; checked with
            // 45 saves 45.
            Options.OptionDaysToKeepLogs = checkBoxDeleteLogs.Checked ? (int)numericUpDownDeleteLogs.Value : 0;

            Options.OptionLogLevelStackTrace = checkBoxLogStackTrace.Checked;

            // The first checked button in the order Low, Normal, High, Debug wins; with none
            // checked, Normal is stored.
            Options.OptionLogLevel =
                radioButtonLogLevelLow.Checked ? LogLevel.Low :
                radioButtonLogLevelNormal.Checked ? LogLevel.Normal :
                radioButtonLogLevelHigh.Checked ? LogLevel.High :
                radioButtonLogLevelDebug.Checked ? LogLevel.Debug :
                LogLevel.Normal;
            // Stored as the control's decimal value; its range is 5..10240, with MB shown beside
            // it.
            Options.OptionMaxWCFLogSize = this.numericUpDownOptionMaxWCFLogSize.Value;
            return true;
        }

        public void ResetSettings()
        {
            this.checkBoxDeleteLogs.Checked = true;
            // 30 lies inside the 5..365 range, so setting Value directly cannot throw; the 5 set
            // below is the WCF size minimum.
            this.numericUpDownDeleteLogs.Value = 30;
            this.checkBoxLogStackTrace.Checked = false;
            this.radioButtonLogLevelDebug.Checked = true;
            this.numericUpDownOptionMaxWCFLogSize.Value = 5;
        }

        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.checkBoxLogStackTrace = new System.Windows.Forms.CheckBox();
			this.radioButtonLogLevelLow = new System.Windows.Forms.RadioButton();
			this.radioButtonLogLevelNormal = new System.Windows.Forms.RadioButton();
			this.radioButtonLogLevelHigh = new System.Windows.Forms.RadioButton();
			this.radioButtonLogLevelDebug = new System.Windows.Forms.RadioButton();
			this.label11 = new System.Windows.Forms.Label();
			this.numericUpDownDeleteLogs = new System.Windows.Forms.NumericUpDown();
			this.checkBoxDeleteLogs = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.numericUpDownOptionMaxWCFLogSize = new System.Windows.Forms.NumericUpDown();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownDeleteLogs)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownOptionMaxWCFLogSize)).BeginInit();
			this.SuspendLayout();
			// 
			// checkBoxLogStackTrace
			// 
			this.checkBoxLogStackTrace.AutoSize = true;
			this.checkBoxLogStackTrace.Location = new System.Drawing.Point(6, 21);
			this.checkBoxLogStackTrace.Name = "checkBoxLogStackTrace";
			this.checkBoxLogStackTrace.Size = new System.Drawing.Size(100, 17);
			this.checkBoxLogStackTrace.TabIndex = 3;
			this.checkBoxLogStackTrace.Text = "Log &stack trace";
			this.toolTip1.SetToolTip(this.checkBoxLogStackTrace, "Specify whether to include additional information in the log files. ");
			// 
			// radioButtonLogLevelLow
			// 
			this.radioButtonLogLevelLow.AutoSize = true;
			this.radioButtonLogLevelLow.Location = new System.Drawing.Point(26, 69);
			this.radioButtonLogLevelLow.Name = "radioButtonLogLevelLow";
			this.radioButtonLogLevelLow.Size = new System.Drawing.Size(45, 17);
			this.radioButtonLogLevelLow.TabIndex = 6;
			this.radioButtonLogLevelLow.Text = "&Low";
			// 
			// radioButtonLogLevelNormal
			// 
			this.radioButtonLogLevelNormal.AutoSize = true;
			this.radioButtonLogLevelNormal.Location = new System.Drawing.Point(26, 91);
			this.radioButtonLogLevelNormal.Name = "radioButtonLogLevelNormal";
			this.radioButtonLogLevelNormal.Size = new System.Drawing.Size(58, 17);
			this.radioButtonLogLevelNormal.TabIndex = 7;
			this.radioButtonLogLevelNormal.Text = "&Normal";
			// 
			// radioButtonLogLevelHigh
			// 
			this.radioButtonLogLevelHigh.AutoSize = true;
			this.radioButtonLogLevelHigh.Location = new System.Drawing.Point(25, 113);
			this.radioButtonLogLevelHigh.Name = "radioButtonLogLevelHigh";
			this.radioButtonLogLevelHigh.Size = new System.Drawing.Size(47, 17);
			this.radioButtonLogLevelHigh.TabIndex = 8;
			this.radioButtonLogLevelHigh.Text = "&High";
			// 
			// radioButtonLogLevelDebug
			// 
			this.radioButtonLogLevelDebug.AutoSize = true;
			this.radioButtonLogLevelDebug.Location = new System.Drawing.Point(24, 135);
			this.radioButtonLogLevelDebug.Name = "radioButtonLogLevelDebug";
			this.radioButtonLogLevelDebug.Size = new System.Drawing.Size(57, 17);
			this.radioButtonLogLevelDebug.TabIndex = 9;
			this.radioButtonLogLevelDebug.Text = "Debu&g";
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(196, 2);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(29, 13);
			this.label11.TabIndex = 2;
			this.label11.Text = "days";
			// 
			// numericUpDownDeleteLogs
			// 
			this.numericUpDownDeleteLogs.Location = new System.Drawing.Point(128, 0);
			this.numericUpDownDeleteLogs.Maximum = new decimal(new int[] {
            365,
            0,
            0,
            0});
			this.numericUpDownDeleteLogs.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            0});
			this.numericUpDownDeleteLogs.Name = "numericUpDownDeleteLogs";
			this.numericUpDownDeleteLogs.Size = new System.Drawing.Size(65, 20);
			this.numericUpDownDeleteLogs.TabIndex = 1;
			this.numericUpDownDeleteLogs.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.numericUpDownDeleteLogs.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
			// 
			// checkBoxDeleteLogs
			// 
			this.checkBoxDeleteLogs.AutoSize = true;
			this.checkBoxDeleteLogs.Location = new System.Drawing.Point(6, 0);
			this.checkBoxDeleteLogs.Name = "checkBoxDeleteLogs";
			this.checkBoxDeleteLogs.Size = new System.Drawing.Size(116, 17);
			this.checkBoxDeleteLogs.TabIndex = 0;
			this.checkBoxDeleteLogs.Text = "Keep log history for";
			this.toolTip1.SetToolTip(this.checkBoxDeleteLogs, "Enables you to specify for how long Talnelio Deployer retain log files in the open" +
			" project. ");
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(3, 48);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(74, 13);
			this.label1.TabIndex = 4;
			this.label1.Text = "Logging Level";
			this.toolTip1.SetToolTip(this.label1, "Specify the verbosity of the logs. The higher the level you select, the more verb" +
			"ose the logs will be. \r\nIt is recommended to leave this to Debug level. ");
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label2.Location = new System.Drawing.Point(81, 55);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(323, 2);
			this.label2.TabIndex = 5;
			this.label2.Text = "Logging Level";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(3, 175);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(223, 13);
			this.label4.TabIndex = 11;
			this.label4.Text = "Specify the maximum size for the WCF log file:";
			this.toolTip1.SetToolTip(this.label4, "The maximum allowed size for WCF log.");
			// 
			// numericUpDownOptionMaxWCFLogSize
			// 
			this.numericUpDownOptionMaxWCFLogSize.Cursor = System.Windows.Forms.Cursors.Default;
			this.numericUpDownOptionMaxWCFLogSize.Location = new System.Drawing.Point(241, 172);
			this.numericUpDownOptionMaxWCFLogSize.Maximum = new decimal(new int[] {
            10240,
            0,
            0,
            0});
			this.numericUpDownOptionMaxWCFLogSize.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            0});
			this.numericUpDownOptionMaxWCFLogSize.Name = "numericUpDownOptionMaxWCFLogSize";
			this.numericUpDownOptionMaxWCFLogSize.Size = new System.Drawing.Size(65, 20);
			this.numericUpDownOptionMaxWCFLogSize.TabIndex = 12;
			this.numericUpDownOptionMaxWCFLogSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.numericUpDownOptionMaxWCFLogSize.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(308, 175);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(23, 13);
			this.label5.TabIndex = 13;
			this.label5.Text = "MB";
			// 
			// label6
			// 
			this.label6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.label6.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label6.Location = new System.Drawing.Point(9, 164);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(394, 2);
			this.label6.TabIndex = 10;
			this.label6.Text = "Logging Level";
			// 
			// LoggingPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.radioButtonLogLevelLow);
			this.Controls.Add(this.radioButtonLogLevelNormal);
			this.Controls.Add(this.checkBoxLogStackTrace);
			this.Controls.Add(this.radioButtonLogLevelHigh);
			this.Controls.Add(this.radioButtonLogLevelDebug);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label11);
			this.Controls.Add(this.numericUpDownOptionMaxWCFLogSize);
			this.Controls.Add(this.numericUpDownDeleteLogs);
			this.Controls.Add(this.checkBoxDeleteLogs);
			this.Name = "LoggingPanel";
			this.Size = new System.Drawing.Size(409, 342);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownDeleteLogs)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownOptionMaxWCFLogSize)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}

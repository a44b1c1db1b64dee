/*
 * A user control for a tab of the options dialog. It shows a checkbox for using the Link Resolver
 * Service and a bounded timeout field, and fills both from static Options properties when it is
 * constructed. SaveSettings writes the controls back to Options.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common;


namespace Talnelio.DE2.OptionPanels
{
	/// <summary>
	/// User control contains settings for the Link Registration tab of the Options dialog. 
	/// </summary>
	public class LinkRegistrationPanel : UserControl, IOptionPanel
	{
		private System.ComponentModel.IContainer components;
		private CheckBox checkBoxUseLinkResolverService;
		private Label label1;
		private Label label2;
		private NumericUpDown numericUpDownURLRegistrationTimeOut;
		private Label label3;

		public LinkRegistrationPanel()
		{
			// ReadSettings runs right after InitializeComponent, so the stored values replace the
			// designer default of 10000.
			InitializeComponent();
			ReadSettings();

			ToolTip tooltip=new ToolTip();
			tooltip.SetToolTip(label2,"Specify the timeout for registration of the source URL with the Link Resolver Service");
			tooltip.SetToolTip(checkBoxUseLinkResolverService,"Controls if Deployer will register committed items to Link Resolver Service");

		}

		public void ReadSettings()
		{
			checkBoxUseLinkResolverService.Checked = Options.OptionUseLinkResolverService;
			// Assigning a Value outside the control's 1 to 90000 range throws
			// ArgumentOutOfRangeException, so the stored value is clamped to that range.
			numericUpDownURLRegistrationTimeOut.Value = DE2.Common.Util.EnsureInRange(numericUpDownURLRegistrationTimeOut, Options.OptionURLRegistrationTimeOut);

		}

		/// <summary>
		/// Always returns true. No validation is needed here because the control's Minimum and
		/// Maximum already hold the value within 1 to 90000.
		/// </summary>
		public bool SaveSettings()
		{
			Options.OptionUseLinkResolverService = checkBoxUseLinkResolverService.Checked;
			// The value is stored as milliseconds, the unit the label beside the control shows,
			// for example 10000 for ten seconds.
			Options.OptionURLRegistrationTimeOut = numericUpDownURLRegistrationTimeOut.Value;
			return true;
		}

		/// <summary>
		/// Only the controls change here. The stored Options values stay as they were until
		/// SaveSettings runs.
		/// </summary>
		public void ResetSettings()
		{
			checkBoxUseLinkResolverService.Checked=true;
			// The reset value matches the designer default of 10000 milliseconds.
			numericUpDownURLRegistrationTimeOut.Value=10000;
		}

		private void numericUpDownURLRegistrationTimeOut_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			decimal nD = numericUpDownURLRegistrationTimeOut.Value;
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

		/// <summary>
		/// BeginInit and EndInit wrap the numeric control's setup, so Minimum, Maximum and Value
		/// can be assigned in any order without range errors along the way.
		/// </summary>
		private void InitializeComponent()
		{
			this.checkBoxUseLinkResolverService = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.numericUpDownURLRegistrationTimeOut = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownURLRegistrationTimeOut)).BeginInit();
			this.SuspendLayout();
			// 
			// checkBoxUseLinkResolverService
			// 
			this.checkBoxUseLinkResolverService.AutoSize = true;
			this.checkBoxUseLinkResolverService.Location = new System.Drawing.Point(5, 0);
			this.checkBoxUseLinkResolverService.Name = "checkBoxUseLinkResolverService";
			this.checkBoxUseLinkResolverService.Size = new System.Drawing.Size(152, 17);
			this.checkBoxUseLinkResolverService.TabIndex = 0;
			this.checkBoxUseLinkResolverService.Text = "Use Link Resolver Service";
			this.checkBoxUseLinkResolverService.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.label1.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.label1.Location = new System.Drawing.Point(23, 19);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(365, 37);
			this.label1.TabIndex = 1;
			this.label1.Text = "Migration of Top Navigation Bar, Quick Launch and Web Part will fail if this sett" +
			"ing is disabled.";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(2, 56);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(223, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "Registration timeout for Link Resolver service:";
			// 
			// numericUpDownURLRegistrationTimeOut
			// 
			this.numericUpDownURLRegistrationTimeOut.Location = new System.Drawing.Point(235, 54);
			this.numericUpDownURLRegistrationTimeOut.Maximum = new decimal(new int[] {
            90000,
            0,
            0,
            0});
			this.numericUpDownURLRegistrationTimeOut.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numericUpDownURLRegistrationTimeOut.Name = "numericUpDownURLRegistrationTimeOut";
			this.numericUpDownURLRegistrationTimeOut.Size = new System.Drawing.Size(65, 20);
			this.numericUpDownURLRegistrationTimeOut.TabIndex = 3;
			this.numericUpDownURLRegistrationTimeOut.Value = new decimal(new int[] {
            10000,
            0,
            0,
            0});
			this.numericUpDownURLRegistrationTimeOut.KeyUp += new System.Windows.Forms.KeyEventHandler(this.numericUpDownURLRegistrationTimeOut_KeyUp);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(306, 56);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(63, 13);
			this.label3.TabIndex = 4;
			this.label3.Text = "milliseconds";
			// 
			// LinkRegistrationPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.label3);
			this.Controls.Add(this.numericUpDownURLRegistrationTimeOut);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.checkBoxUseLinkResolverService);
			this.Name = "LinkRegistrationPanel";
			this.Size = new System.Drawing.Size(409, 342);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownURLRegistrationTimeOut)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}

namespace Talnelio.DE2.OptionPanels
{
	partial class ActiveDirectoryPanel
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

		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.checkBoxDisregardDisabledUsers = new System.Windows.Forms.CheckBox();
            this.numericUpDownReadingADBaseTimeOutInSeconds = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.numericUpDownCacheCompletionWaitTime = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.numericUpDownADEntitiesChunkSize = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownADQueryPageSize = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownMaximumADReadingThreads = new System.Windows.Forms.NumericUpDown();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.label5 = new System.Windows.Forms.Label();
            this.cbReadSecurityFromAD = new System.Windows.Forms.CheckBox();
            this.groupBoxDomain = new System.Windows.Forms.GroupBox();
            this.txtDnsToNetBiosMapping = new System.Windows.Forms.TextBox();
            this.groupBoxAPI_Setting = new System.Windows.Forms.GroupBox();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownReadingADBaseTimeOutInSeconds)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCacheCompletionWaitTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownADEntitiesChunkSize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownADQueryPageSize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaximumADReadingThreads)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBoxDomain.SuspendLayout();
            this.groupBoxAPI_Setting.SuspendLayout();
            this.SuspendLayout();
            // 
            // checkBoxDisregardDisabledUsers
            // 
            this.checkBoxDisregardDisabledUsers.AutoSize = true;
            this.checkBoxDisregardDisabledUsers.Location = new System.Drawing.Point(12, 3);
            this.checkBoxDisregardDisabledUsers.Name = "checkBoxDisregardDisabledUsers";
            this.checkBoxDisregardDisabledUsers.Size = new System.Drawing.Size(291, 17);
            this.checkBoxDisregardDisabledUsers.TabIndex = 0;
            this.checkBoxDisregardDisabledUsers.Text = "Ignore disabled users when reading from active directory";
            this.toolTip1.SetToolTip(this.checkBoxDisregardDisabledUsers, "Set this flag to ‘True’ to ignore disabled users while reading users from active " +
        "directory");
            this.checkBoxDisregardDisabledUsers.UseVisualStyleBackColor = true;
            // 
            // numericUpDownReadingADBaseTimeOutInSeconds
            // 
            this.numericUpDownReadingADBaseTimeOutInSeconds.Location = new System.Drawing.Point(199, 20);
            this.numericUpDownReadingADBaseTimeOutInSeconds.Name = "numericUpDownReadingADBaseTimeOutInSeconds";
            this.numericUpDownReadingADBaseTimeOutInSeconds.Size = new System.Drawing.Size(65, 20);
            this.numericUpDownReadingADBaseTimeOutInSeconds.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(178, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Active Directory connection timeout:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(270, 22);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(47, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "seconds";
            // 
            // numericUpDownCacheCompletionWaitTime
            // 
            this.numericUpDownCacheCompletionWaitTime.Location = new System.Drawing.Point(199, 46);
            this.numericUpDownCacheCompletionWaitTime.Name = "numericUpDownCacheCompletionWaitTime";
            this.numericUpDownCacheCompletionWaitTime.Size = new System.Drawing.Size(65, 20);
            this.numericUpDownCacheCompletionWaitTime.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(9, 46);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(163, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Active Directory caching timeout:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(270, 49);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(43, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "minutes";
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(12, 25);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(368, 23);
            this.label7.TabIndex = 9;
            this.label7.Text = "The number of AD entities to return from the Remote Service in one call:";
            this.toolTip1.SetToolTip(this.label7, "Configure how may Active Directory entities to return from the Remote Service in " +
        "one call.\r\n Large size might cause WCF buffer overflow.");
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(12, 48);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(328, 16);
            this.label8.TabIndex = 11;
            this.label8.Text = "The number of domains Deployer will read in parallel:";
            this.toolTip1.SetToolTip(this.label8, "Configure how many Domains to read in parallel based on resource availability on t" +
        "he Remote Server machine.\r\n This operation is memory intensive.");
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(12, 72);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(327, 17);
            this.label9.TabIndex = 13;
            this.label9.Text = "The number of AD entities to read from a domain in one request:";
            this.toolTip1.SetToolTip(this.label9, "Configure how many entities to read from an Active Directory domain at a time. Ma" +
        "ximum allowed size is 1000.\r\n Decrease in case AD overflow errors are seen while" +
        " reading.");
            // 
            // numericUpDownADEntitiesChunkSize
            // 
            this.numericUpDownADEntitiesChunkSize.Location = new System.Drawing.Point(368, 23);
            this.numericUpDownADEntitiesChunkSize.Maximum = new decimal(new int[] {
            5000,
            0,
            0,
            0});
            this.numericUpDownADEntitiesChunkSize.Name = "numericUpDownADEntitiesChunkSize";
            this.numericUpDownADEntitiesChunkSize.Size = new System.Drawing.Size(65, 20);
            this.numericUpDownADEntitiesChunkSize.TabIndex = 10;
            // 
            // numericUpDownADQueryPageSize
            // 
            this.numericUpDownADQueryPageSize.Location = new System.Drawing.Point(368, 72);
            this.numericUpDownADQueryPageSize.Maximum = new decimal(new int[] {
            3000,
            0,
            0,
            0});
            this.numericUpDownADQueryPageSize.Name = "numericUpDownADQueryPageSize";
            this.numericUpDownADQueryPageSize.Size = new System.Drawing.Size(65, 20);
            this.numericUpDownADQueryPageSize.TabIndex = 14;
            // 
            // numericUpDownMaximumADReadingThreads
            // 
            this.numericUpDownMaximumADReadingThreads.Location = new System.Drawing.Point(368, 49);
            this.numericUpDownMaximumADReadingThreads.Name = "numericUpDownMaximumADReadingThreads";
            this.numericUpDownMaximumADReadingThreads.Size = new System.Drawing.Size(65, 20);
            this.numericUpDownMaximumADReadingThreads.TabIndex = 12;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.numericUpDownADEntitiesChunkSize);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.label9);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.numericUpDownADQueryPageSize);
            this.groupBox1.Controls.Add(this.numericUpDownMaximumADReadingThreads);
            this.groupBox1.Location = new System.Drawing.Point(4, 74);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(439, 101);
            this.groupBox1.TabIndex = 15;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Advanced Active Directory Settings";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(14, 21);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(172, 13);
            this.label5.TabIndex = 0;
            this.label5.Text = "Map DNS name to NetBIOS name:";
            this.toolTip1.SetToolTip(this.label5, "For Mapping DNS name to NetBIOS name in case the DNS is different from NetBIOS na" +
        "me Add in format \'DOMAINNAME:NETBIOSNAME\' in case of multiple domain seperate wi" +
        "th \',\'");
            // 
            // cbReadSecurityFromAD
            // 
            this.cbReadSecurityFromAD.AutoSize = true;
            this.cbReadSecurityFromAD.Location = new System.Drawing.Point(6, 19);
            this.cbReadSecurityFromAD.Name = "cbReadSecurityFromAD";
            this.cbReadSecurityFromAD.Size = new System.Drawing.Size(267, 17);
            this.cbReadSecurityFromAD.TabIndex = 18;
            this.cbReadSecurityFromAD.Text = "Read users and groups from Azure Active Directory";
            this.toolTip1.SetToolTip(this.cbReadSecurityFromAD, "Whether to read users and groups from AD or not. If disabled skips loading from AD" +
        " as well as local xml file");
            this.cbReadSecurityFromAD.UseVisualStyleBackColor = true;
            // 
            // groupBoxDomain
            // 
            this.groupBoxDomain.Controls.Add(this.txtDnsToNetBiosMapping);
            this.groupBoxDomain.Controls.Add(this.label5);
            this.groupBoxDomain.Location = new System.Drawing.Point(4, 182);
            this.groupBoxDomain.Name = "groupBoxDomain";
            this.groupBoxDomain.Size = new System.Drawing.Size(439, 50);
            this.groupBoxDomain.TabIndex = 16;
            this.groupBoxDomain.TabStop = false;
            this.groupBoxDomain.Text = "Domain Settings";
            // 
            // txtDnsToNetBiosMapping
            // 
            this.txtDnsToNetBiosMapping.Location = new System.Drawing.Point(251, 18);
            this.txtDnsToNetBiosMapping.Name = "txtDnsToNetBiosMapping";
            this.txtDnsToNetBiosMapping.Size = new System.Drawing.Size(181, 20);
            this.txtDnsToNetBiosMapping.TabIndex = 1;
            // 
            // groupBoxAPI_Setting
            // 
            this.groupBoxAPI_Setting.Controls.Add(this.cbReadSecurityFromAD);
            this.groupBoxAPI_Setting.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBoxAPI_Setting.Location = new System.Drawing.Point(4, 238);
            this.groupBoxAPI_Setting.Name = "groupBoxAPI_Setting";
            this.groupBoxAPI_Setting.Size = new System.Drawing.Size(439, 113);
            this.groupBoxAPI_Setting.TabIndex = 18;
            this.groupBoxAPI_Setting.TabStop = false;
            this.groupBoxAPI_Setting.Text = "Read Settings";
            // 
            // ActiveDirectoryPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxAPI_Setting);
            this.Controls.Add(this.groupBoxDomain);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.numericUpDownCacheCompletionWaitTime);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.numericUpDownReadingADBaseTimeOutInSeconds);
            this.Controls.Add(this.checkBoxDisregardDisabledUsers);
            this.Name = "ActiveDirectoryPanel";
            this.Size = new System.Drawing.Size(459, 358);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownReadingADBaseTimeOutInSeconds)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCacheCompletionWaitTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownADEntitiesChunkSize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownADQueryPageSize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaximumADReadingThreads)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBoxDomain.ResumeLayout(false);
            this.groupBoxDomain.PerformLayout();
            this.groupBoxAPI_Setting.ResumeLayout(false);
            this.groupBoxAPI_Setting.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		private System.Windows.Forms.CheckBox checkBoxDisregardDisabledUsers;
		private System.Windows.Forms.NumericUpDown numericUpDownReadingADBaseTimeOutInSeconds;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown numericUpDownCacheCompletionWaitTime;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.NumericUpDown numericUpDownADEntitiesChunkSize;
		private System.Windows.Forms.NumericUpDown numericUpDownADQueryPageSize;
		private System.Windows.Forms.NumericUpDown numericUpDownMaximumADReadingThreads;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.GroupBox groupBoxDomain;
        private System.Windows.Forms.TextBox txtDnsToNetBiosMapping;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.GroupBox groupBoxAPI_Setting;
        private System.Windows.Forms.CheckBox cbReadSecurityFromAD;
    }
}

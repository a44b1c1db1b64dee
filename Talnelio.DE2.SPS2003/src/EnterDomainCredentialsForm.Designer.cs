namespace Talnelio.DE2.SPS2003
{
	partial class EnterDomainCredentialsForm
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
			this.buttonOk = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.labelDomainName = new System.Windows.Forms.Label();
			this.textBoxDomainName = new System.Windows.Forms.TextBox();
			this.labelStatus = new System.Windows.Forms.Label();
			this.buttonTest = new System.Windows.Forms.Button();
			this.labelPwd = new System.Windows.Forms.Label();
			this.labelUser = new System.Windows.Forms.Label();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.textBoxUserName = new System.Windows.Forms.TextBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonOk
			// 
			this.buttonOk.Location = new System.Drawing.Point(113, 165);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(75, 23);
			this.buttonOk.TabIndex = 6;
			this.buttonOk.Text = "OK";
			this.buttonOk.UseVisualStyleBackColor = true;
			this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(225, 165);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 7;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.labelDomainName);
			this.groupBox1.Controls.Add(this.textBoxDomainName);
			this.groupBox1.Controls.Add(this.labelStatus);
			this.groupBox1.Controls.Add(this.buttonTest);
			this.groupBox1.Controls.Add(this.labelPwd);
			this.groupBox1.Controls.Add(this.labelUser);
			this.groupBox1.Controls.Add(this.textBoxPassword);
			this.groupBox1.Controls.Add(this.textBoxUserName);
			this.groupBox1.Location = new System.Drawing.Point(8, 12);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(310, 144);
			this.groupBox1.TabIndex = 10;
			this.groupBox1.TabStop = false;
			// 
			// labelDomainName
			// 
			this.labelDomainName.AutoSize = true;
			this.labelDomainName.Location = new System.Drawing.Point(14, 24);
			this.labelDomainName.Name = "labelDomainName";
			this.labelDomainName.Size = new System.Drawing.Size(72, 13);
			this.labelDomainName.TabIndex = 14;
			this.labelDomainName.Text = "Domain name";
			// 
			// textBoxDomainName
			// 
			this.textBoxDomainName.Location = new System.Drawing.Point(116, 19);
			this.textBoxDomainName.Name = "textBoxDomainName";
			this.textBoxDomainName.Size = new System.Drawing.Size(176, 20);
			this.textBoxDomainName.TabIndex = 0;
			// 
			// labelStatus
			// 
			this.labelStatus.AutoSize = true;
			this.labelStatus.Location = new System.Drawing.Point(14, 113);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.Size = new System.Drawing.Size(0, 13);
			this.labelStatus.TabIndex = 12;
			// 
			// buttonTest
			// 
			this.buttonTest.Location = new System.Drawing.Point(217, 113);
			this.buttonTest.Name = "buttonTest";
			this.buttonTest.Size = new System.Drawing.Size(75, 23);
			this.buttonTest.TabIndex = 5;
			this.buttonTest.Text = "Test";
			this.buttonTest.UseVisualStyleBackColor = true;
			this.buttonTest.Click += new System.EventHandler(this.buttonTest_Click);
			// 
			// labelPwd
			// 
			this.labelPwd.AutoSize = true;
			this.labelPwd.Location = new System.Drawing.Point(14, 82);
			this.labelPwd.Name = "labelPwd";
			this.labelPwd.Size = new System.Drawing.Size(53, 13);
			this.labelPwd.TabIndex = 9;
			this.labelPwd.Text = "Password";
			// 
			// labelUser
			// 
			this.labelUser.AutoSize = true;
			this.labelUser.Location = new System.Drawing.Point(14, 53);
			this.labelUser.Name = "labelUser";
			this.labelUser.Size = new System.Drawing.Size(58, 13);
			this.labelUser.TabIndex = 6;
			this.labelUser.Text = "User name";
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.Location = new System.Drawing.Point(116, 79);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.PasswordChar = '*';
			this.textBoxPassword.Size = new System.Drawing.Size(176, 20);
			this.textBoxPassword.TabIndex = 2;
			this.textBoxPassword.TextChanged += new System.EventHandler(this.textBoxPassword_TextChanged);
			// 
			// textBoxUserName
			// 
			this.textBoxUserName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxUserName.Location = new System.Drawing.Point(116, 49);
			this.textBoxUserName.Name = "textBoxUserName";
			this.textBoxUserName.Size = new System.Drawing.Size(176, 20);
			this.textBoxUserName.TabIndex = 1;
			this.textBoxUserName.TextChanged += new System.EventHandler(this.textBoxUserName_TextChanged);
			// 
			// EnterDomainCredentialsForm
			// 
			this.AcceptButton = this.buttonOk;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(330, 201);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = Talnelio.Common.Branding.Branding.WindowsIcon;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EnterDomainCredentialsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Enter Domain Credentials";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);

		}

		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button buttonTest;
		private System.Windows.Forms.Label labelPwd;
		private System.Windows.Forms.Label labelUser;
		private System.Windows.Forms.TextBox textBoxPassword;
		private System.Windows.Forms.TextBox textBoxUserName;
		private System.Windows.Forms.Label labelStatus;
		private System.Windows.Forms.Label labelDomainName;
		private System.Windows.Forms.TextBox textBoxDomainName;
	}
}

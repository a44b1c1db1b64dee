namespace Talnelio.Common.SettingsManager
{
    partial class DeployerSetting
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

        private static System.Windows.Forms.NumericUpDown CreateTimeUpDown()
        {
            return new System.Windows.Forms.NumericUpDown();
        }

        private static void SetupTimeUpDown(System.Windows.Forms.NumericUpDown upDown, string name, int x, int y, int maximum, int tabIndex)
        {
            upDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            upDown.Location = new System.Drawing.Point(x, y);
            upDown.Maximum = new decimal(new int[] { maximum, 0, 0, 0 });
            upDown.Name = name;
            upDown.Size = new System.Drawing.Size(44, 20);
            upDown.TabIndex = tabIndex;
            upDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        }

        private static void SetupLabel(System.Windows.Forms.Label label, string name, string text, System.Drawing.Font font, int x, int y, int width, int tabIndex)
        {
            label.AutoSize = true;
            if (font != null)
            {
                label.Font = font;
            }
            label.Location = new System.Drawing.Point(x, y);
            label.Name = name;
            label.Size = new System.Drawing.Size(width, 13);
            label.TabIndex = tabIndex;
            label.Text = text;
        }

        private static System.Drawing.Font SmallFont()
        {
            return new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        }

        private static System.Drawing.Font NormalFont()
        {
            return new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
        }

        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.O365TCPPort = new System.Windows.Forms.TextBox();
            this.LinkResolverTCPPort = new System.Windows.Forms.TextBox();
            this.LicenseTCPPort = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.ADAddressTextBox = new System.Windows.Forms.TextBox();
            this.adserviceLabel = new System.Windows.Forms.Label();
            this.LResolverDeployerAddressTextBox = new System.Windows.Forms.TextBox();
            this.LServiceDeployerAddressTextBox = new System.Windows.Forms.TextBox();
            this.linkresolverAddressLabel = new System.Windows.Forms.Label();
            this.licensingAddressLabel = new System.Windows.Forms.Label();
            this.OkButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.hourLabel = new System.Windows.Forms.Label();
            this.minuteLabel = new System.Windows.Forms.Label();
            this.secondLabel = new System.Windows.Forms.Label();
            this.receivetimoutLabel = new System.Windows.Forms.Label();
            this.hourLSsentNumericUpDown = CreateTimeUpDown();
            this.sendtimeoutLabel = new System.Windows.Forms.Label();
            this.minuteLSsentNumericUpDown = CreateTimeUpDown();
            this.secondLSsentNumericUpDown = CreateTimeUpDown();
            this.secondLSreceiveNumericUpDown = CreateTimeUpDown();
            this.minuteLSreceiveNumericUpDown = CreateTimeUpDown();
            this.hourLSreceiveNumericUpDown = CreateTimeUpDown();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.hourLRSsentNumericUpDown = CreateTimeUpDown();
            this.minuteLRSsentNumericUpDown = CreateTimeUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.secondLRSsentNumericUpDown = CreateTimeUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.secondLRSreceiveNumericUpDown = CreateTimeUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.minuteLRSreceiveNumericUpDown = CreateTimeUpDown();
            this.hourLRSreceiveNumericUpDown = CreateTimeUpDown();
            this.sendtimeoutLRSLabel = new System.Windows.Forms.Label();
            this.receivetimoutLRSLabel = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.hourADsentNumericUpDown = CreateTimeUpDown();
            this.minuteADsentNumericUpDown = CreateTimeUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.secondADsentNumericUpDown = CreateTimeUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.secondADreceiveNumericUpDown = CreateTimeUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.minuteADreceiveNumericUpDown = CreateTimeUpDown();
            this.hourADreceiveNumericUpDown = CreateTimeUpDown();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();

            System.Windows.Forms.NumericUpDown[] upDowns = new System.Windows.Forms.NumericUpDown[]
            {
                this.hourLSsentNumericUpDown, this.minuteLSsentNumericUpDown, this.secondLSsentNumericUpDown,
                this.secondLSreceiveNumericUpDown, this.minuteLSreceiveNumericUpDown, this.hourLSreceiveNumericUpDown,
                this.hourLRSsentNumericUpDown, this.minuteLRSsentNumericUpDown, this.secondLRSsentNumericUpDown,
                this.secondLRSreceiveNumericUpDown, this.minuteLRSreceiveNumericUpDown, this.hourLRSreceiveNumericUpDown,
                this.hourADsentNumericUpDown, this.minuteADsentNumericUpDown, this.secondADsentNumericUpDown,
                this.secondADreceiveNumericUpDown, this.minuteADreceiveNumericUpDown, this.hourADreceiveNumericUpDown
            };

            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox2.SuspendLayout();
            foreach (System.Windows.Forms.NumericUpDown upDown in upDowns)
            {
                ((System.ComponentModel.ISupportInitialize)(upDown)).BeginInit();
            }
            this.SuspendLayout();

            this.groupBox1.Controls.Add(this.O365TCPPort);
            this.groupBox1.Controls.Add(this.LinkResolverTCPPort);
            this.groupBox1.Controls.Add(this.LicenseTCPPort);
            this.groupBox1.Controls.Add(this.label11);
            this.groupBox1.Controls.Add(this.label10);
            this.groupBox1.Controls.Add(this.ADAddressTextBox);
            this.groupBox1.Controls.Add(this.adserviceLabel);
            this.groupBox1.Controls.Add(this.LResolverDeployerAddressTextBox);
            this.groupBox1.Controls.Add(this.LServiceDeployerAddressTextBox);
            this.groupBox1.Controls.Add(this.linkresolverAddressLabel);
            this.groupBox1.Controls.Add(this.licensingAddressLabel);
            this.groupBox1.Location = new System.Drawing.Point(9, 40);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(317, 124);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Address";

            this.O365TCPPort.Location = new System.Drawing.Point(250, 89);
            this.O365TCPPort.Name = "O365TCPPort";
            this.O365TCPPort.Size = new System.Drawing.Size(54, 20);
            this.O365TCPPort.TabIndex = 8;
            this.O365TCPPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.O365TCPPort_KeyPress);

            this.LinkResolverTCPPort.Location = new System.Drawing.Point(250, 57);
            this.LinkResolverTCPPort.Name = "LinkResolverTCPPort";
            this.LinkResolverTCPPort.Size = new System.Drawing.Size(54, 20);
            this.LinkResolverTCPPort.TabIndex = 7;
            this.LinkResolverTCPPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.LinkResolverTCPPort_KeyPress);

            this.LicenseTCPPort.Location = new System.Drawing.Point(250, 26);
            this.LicenseTCPPort.Name = "LicenseTCPPort";
            this.LicenseTCPPort.Size = new System.Drawing.Size(54, 20);
            this.LicenseTCPPort.TabIndex = 6;
            this.LicenseTCPPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.LicenseTCPPort_KeyPress);

            SetupLabel(this.label11, "label11", "TCP Port", null, 254, 10, 50, 5);
            SetupLabel(this.label10, "label10", "Server Address", null, 156, 10, 79, 4);

            this.ADAddressTextBox.Location = new System.Drawing.Point(139, 89);
            this.ADAddressTextBox.Name = "ADAddressTextBox";
            this.ADAddressTextBox.Size = new System.Drawing.Size(104, 20);
            this.ADAddressTextBox.TabIndex = 3;

            SetupLabel(this.adserviceLabel, "adserviceLabel", "O365 AD  Service:", null, 10, 92, 96, 2);

            this.LResolverDeployerAddressTextBox.Location = new System.Drawing.Point(139, 57);
            this.LResolverDeployerAddressTextBox.Name = "LResolverDeployerAddressTextBox";
            this.LResolverDeployerAddressTextBox.Size = new System.Drawing.Size(104, 20);
            this.LResolverDeployerAddressTextBox.TabIndex = 1;

            this.LServiceDeployerAddressTextBox.Location = new System.Drawing.Point(139, 26);
            this.LServiceDeployerAddressTextBox.Name = "LServiceDeployerAddressTextBox";
            this.LServiceDeployerAddressTextBox.Size = new System.Drawing.Size(104, 20);
            this.LServiceDeployerAddressTextBox.TabIndex = 0;

            SetupLabel(this.linkresolverAddressLabel, "linkresolverAddressLabel", "Link Resolver Service:", null, 10, 60, 114, 0);
            SetupLabel(this.licensingAddressLabel, "licensingAddressLabel", "Licensing Service:", null, 10, 29, 94, 0);

            this.OkButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OkButton.Font = NormalFont();
            this.OkButton.Location = new System.Drawing.Point(507, 245);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size(75, 23);
            this.OkButton.TabIndex = 14;
            this.OkButton.Text = "OK";
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);

            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Font = NormalFont();
            this.cancelButton.Location = new System.Drawing.Point(592, 245);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 15;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);

            this.groupBox3.Controls.Add(this.hourLabel);
            this.groupBox3.Controls.Add(this.minuteLabel);
            this.groupBox3.Controls.Add(this.secondLabel);
            this.groupBox3.Controls.Add(this.receivetimoutLabel);
            this.groupBox3.Controls.Add(this.hourLSsentNumericUpDown);
            this.groupBox3.Controls.Add(this.sendtimeoutLabel);
            this.groupBox3.Controls.Add(this.minuteLSsentNumericUpDown);
            this.groupBox3.Controls.Add(this.secondLSsentNumericUpDown);
            this.groupBox3.Controls.Add(this.secondLSreceiveNumericUpDown);
            this.groupBox3.Controls.Add(this.minuteLSreceiveNumericUpDown);
            this.groupBox3.Controls.Add(this.hourLSreceiveNumericUpDown);
            this.groupBox3.Location = new System.Drawing.Point(9, 183);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(317, 85);
            this.groupBox3.TabIndex = 1;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Licensing Service";

            SetupLabel(this.hourLabel, "hourLabel", "Hour", SmallFont(), 135, 9, 29, 0);
            SetupLabel(this.minuteLabel, "minuteLabel", "Minute", SmallFont(), 196, 9, 39, 0);
            SetupLabel(this.secondLabel, "secondLabel", "Second", SmallFont(), 257, 9, 43, 0);
            SetupLabel(this.receivetimoutLabel, "receivetimoutLabel", "Receive timeout:", NormalFont(), 10, 26, 87, 0);
            SetupTimeUpDown(this.hourLSsentNumericUpDown, "hourLSsentNumericUpDown", 138, 53, 24, 5);
            SetupLabel(this.sendtimeoutLabel, "sendtimeoutLabel", "Send timeout:", NormalFont(), 10, 57, 72, 0);
            SetupTimeUpDown(this.minuteLSsentNumericUpDown, "minuteLSsentNumericUpDown", 199, 53, 59, 6);
            SetupTimeUpDown(this.secondLSsentNumericUpDown, "secondLSsentNumericUpDown", 260, 53, 59, 7);
            SetupTimeUpDown(this.secondLSreceiveNumericUpDown, "secondLSreceiveNumericUpDown", 260, 22, 59, 4);
            SetupTimeUpDown(this.minuteLSreceiveNumericUpDown, "minuteLSreceiveNumericUpDown", 199, 22, 59, 3);
            SetupTimeUpDown(this.hourLSreceiveNumericUpDown, "hourLSreceiveNumericUpDown", 138, 22, 24, 2);

            this.groupBox4.Controls.Add(this.hourLRSsentNumericUpDown);
            this.groupBox4.Controls.Add(this.minuteLRSsentNumericUpDown);
            this.groupBox4.Controls.Add(this.label1);
            this.groupBox4.Controls.Add(this.secondLRSsentNumericUpDown);
            this.groupBox4.Controls.Add(this.label2);
            this.groupBox4.Controls.Add(this.secondLRSreceiveNumericUpDown);
            this.groupBox4.Controls.Add(this.label3);
            this.groupBox4.Controls.Add(this.minuteLRSreceiveNumericUpDown);
            this.groupBox4.Controls.Add(this.hourLRSreceiveNumericUpDown);
            this.groupBox4.Controls.Add(this.sendtimeoutLRSLabel);
            this.groupBox4.Controls.Add(this.receivetimoutLRSLabel);
            this.groupBox4.Location = new System.Drawing.Point(350, 42);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(317, 85);
            this.groupBox4.TabIndex = 2;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Link Resolver Service";

            SetupTimeUpDown(this.hourLRSsentNumericUpDown, "hourLRSsentNumericUpDown", 138, 53, 24, 11);
            SetupTimeUpDown(this.minuteLRSsentNumericUpDown, "minuteLRSsentNumericUpDown", 199, 53, 59, 12);
            SetupLabel(this.label1, "label1", "Hour", SmallFont(), 136, 9, 29, 11);
            SetupTimeUpDown(this.secondLRSsentNumericUpDown, "secondLRSsentNumericUpDown", 260, 53, 59, 13);
            SetupLabel(this.label2, "label2", "Minute", SmallFont(), 196, 9, 39, 13);
            SetupTimeUpDown(this.secondLRSreceiveNumericUpDown, "secondLRSreceiveNumericUpDown", 260, 22, 59, 10);
            SetupLabel(this.label3, "label3", "Second", SmallFont(), 257, 9, 43, 12);
            SetupTimeUpDown(this.minuteLRSreceiveNumericUpDown, "minuteLRSreceiveNumericUpDown", 199, 22, 59, 9);
            SetupTimeUpDown(this.hourLRSreceiveNumericUpDown, "hourLRSreceiveNumericUpDown", 139, 22, 24, 8);
            SetupLabel(this.sendtimeoutLRSLabel, "sendtimeoutLRSLabel", "Send timeout:", NormalFont(), 10, 57, 72, 0);
            SetupLabel(this.receivetimoutLRSLabel, "receivetimoutLRSLabel", "Receive timeout:", NormalFont(), 10, 26, 87, 0);

            this.groupBox2.Controls.Add(this.hourADsentNumericUpDown);
            this.groupBox2.Controls.Add(this.minuteADsentNumericUpDown);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.secondADsentNumericUpDown);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.secondADreceiveNumericUpDown);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.minuteADreceiveNumericUpDown);
            this.groupBox2.Controls.Add(this.hourADreceiveNumericUpDown);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Controls.Add(this.label8);
            this.groupBox2.Location = new System.Drawing.Point(350, 149);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(317, 85);
            this.groupBox2.TabIndex = 14;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "O365 AD Service";

            SetupTimeUpDown(this.hourADsentNumericUpDown, "hourADsentNumericUpDown", 138, 53, 24, 11);
            SetupTimeUpDown(this.minuteADsentNumericUpDown, "minuteADsentNumericUpDown", 199, 53, 59, 12);
            SetupLabel(this.label4, "label4", "Hour", SmallFont(), 136, 9, 29, 11);
            SetupTimeUpDown(this.secondADsentNumericUpDown, "secondADsentNumericUpDown", 260, 53, 59, 13);
            SetupLabel(this.label5, "label5", "Minute", SmallFont(), 196, 9, 39, 13);
            SetupTimeUpDown(this.secondADreceiveNumericUpDown, "secondADreceiveNumericUpDown", 260, 22, 59, 10);
            SetupLabel(this.label6, "label6", "Second", SmallFont(), 257, 9, 43, 12);
            SetupTimeUpDown(this.minuteADreceiveNumericUpDown, "minuteADreceiveNumericUpDown", 199, 22, 59, 9);
            SetupTimeUpDown(this.hourADreceiveNumericUpDown, "hourADreceiveNumericUpDown", 139, 22, 24, 8);
            SetupLabel(this.label7, "label7", "Send timeout:", NormalFont(), 10, 57, 72, 0);
            SetupLabel(this.label8, "label8", "Receive timeout:", NormalFont(), 10, 26, 87, 0);

            this.label9.AutoSize = true;
            this.label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label9.Location = new System.Drawing.Point(12, 9);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(553, 15);
            this.label9.TabIndex = 16;
            this.label9.Text = "This service settings are applicable for Exporters and migration to SharePoint Online.";

            this.AcceptButton = this.OkButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(677, 278);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DeployerSetting";
            this.Text = "Talnelio Deployer Services Settings";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DeployerServiceSetting_FormClosing);
            this.Load += new System.EventHandler(this.DeployerServiceSetting_Load);

            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            foreach (System.Windows.Forms.NumericUpDown upDown in upDowns)
            {
                ((System.ComponentModel.ISupportInitialize)(upDown)).EndInit();
            }
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label licensingAddressLabel;
        private System.Windows.Forms.Label linkresolverAddressLabel;
        private System.Windows.Forms.TextBox LResolverDeployerAddressTextBox;
        private System.Windows.Forms.TextBox LServiceDeployerAddressTextBox;
        private System.Windows.Forms.Button OkButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label receivetimoutLabel;
        private System.Windows.Forms.NumericUpDown hourLSsentNumericUpDown;
        private System.Windows.Forms.Label sendtimeoutLabel;
        private System.Windows.Forms.NumericUpDown minuteLSsentNumericUpDown;
        private System.Windows.Forms.Label hourLabel;
        private System.Windows.Forms.NumericUpDown secondLSsentNumericUpDown;
        private System.Windows.Forms.Label minuteLabel;
        private System.Windows.Forms.NumericUpDown secondLSreceiveNumericUpDown;
        private System.Windows.Forms.Label secondLabel;
        private System.Windows.Forms.NumericUpDown minuteLSreceiveNumericUpDown;
        private System.Windows.Forms.NumericUpDown hourLSreceiveNumericUpDown;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.NumericUpDown hourLRSsentNumericUpDown;
        private System.Windows.Forms.NumericUpDown minuteLRSsentNumericUpDown;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown secondLRSsentNumericUpDown;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown secondLRSreceiveNumericUpDown;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown minuteLRSreceiveNumericUpDown;
        private System.Windows.Forms.NumericUpDown hourLRSreceiveNumericUpDown;
        private System.Windows.Forms.Label sendtimeoutLRSLabel;
        private System.Windows.Forms.Label receivetimoutLRSLabel;
        private System.Windows.Forms.TextBox ADAddressTextBox;
        private System.Windows.Forms.Label adserviceLabel;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.NumericUpDown hourADsentNumericUpDown;
        private System.Windows.Forms.NumericUpDown minuteADsentNumericUpDown;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NumericUpDown secondADsentNumericUpDown;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown secondADreceiveNumericUpDown;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.NumericUpDown minuteADreceiveNumericUpDown;
        private System.Windows.Forms.NumericUpDown hourADreceiveNumericUpDown;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox O365TCPPort;
        private System.Windows.Forms.TextBox LinkResolverTCPPort;
        private System.Windows.Forms.TextBox LicenseTCPPort;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label10;
    }
}

/*
 * Dialog that shows the current license, offers the challenge key for copying, and installs a
 * license file the user picks. Creating it calls LicenseManager.Initialize, so the shared license
 * state is reset and reloaded every time. Installing decrypts the file and rejects it if it is too
 * old or expired. Otherwise it stores the key through SetKey and refreshes the display by
 * initializing again.
 */
using System;
using System.Windows.Forms;
using System.Text;
using Talnelio.Common.Branding;
using Talnelio.Common.MessageBoxes;

namespace Talnelio.Common.License
{
	public class LicenseUpdateForm : Form
	{
		private System.ComponentModel.IContainer components;
		private Label m_lblLicenseInformation;
		private TextBox m_licenseInformationBox;
		private TextBox m_txtChallengeKey;
		private Label m_lblChallengeKey;
		private Button m_btnCopyChallenge;
		private Button m_btnOk;
		private Button m_btnInstallLicenseFile;
		private Label m_lblInstallLicenseFile;
		private TextBox m_txtInstallLicenseFile;

		public LicenseUpdateForm()
		{
			this.InitializeComponent();

			//Load the license
			LoadLicenseInformation();

			//Generate serial key
			this.m_txtChallengeKey.Text = LicenseKey.GenerateChallengeKey();
			this.m_txtChallengeKey.Select();
		}

		/// <summary>
		/// A valid license is shown as is. An invalid loaded license is shown under a warning
		/// header. Otherwise the trial key Initialize created after a failed load is shown.
		/// </summary>
		private void LoadLicenseInformation()
		{
			// A valid license is installed
			if (LicenseManager.Initialize())
			{
				var key = LicenseManager.GetKey();
				m_licenseInformationBox.Text = key.ToString();
				return;
			}

			// Show the invalid license
			var licenseInformation = LicenseManager.GetTemporaryKey();
			if (licenseInformation != null)
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendLine(LicenseRes.ik);
				sb.AppendLine();
				sb.Append(licenseInformation.ToString());
				m_licenseInformationBox.Text = sb.ToString();
				return;
			}
			// Reached only after a failed load, where Initialize stored the new trial key as the
			// validated key, so GetKey returns it.
			m_licenseInformationBox.Text = LicenseManager.GetKey().ToString();
		}

		private void OnCopyChallenge(object sender, EventArgs e)
		{
			Clipboard.SetDataObject(this.m_txtChallengeKey.Text);
		}

		private void OnInstallLicenseFile(object sender, EventArgs e)
		{
			using (OpenFileDialog file = new OpenFileDialog())
			{
				file.RestoreDirectory = true;
				file.Filter = "Talnelio Licence Files (*.lic;*.tzlic)|*.lic;*.tzlic|All Files (*.*)|*.*";
				file.FilterIndex = 1;
				file.CheckFileExists = true;
				if (file.ShowDialog() == DialogResult.OK)
				{
					m_txtInstallLicenseFile.Text = file.FileName;
					InstallLicenseFromFile(file.FileName);
				}
			}
		}

		/// <summary>
		/// Decryption is tried first with the local key number as the password, then with the
		/// default password. If both fail, an error box is shown and nothing is stored.
		/// </summary>
		private void InstallLicenseFromFile(string fileName)
		{
			int challengeInformation = LicenseKey.GenerateLocalKey();
			LicenseKey v;
			LicenseEnvelopeHandler x;

			// Load License file, using the current challenge information OR an otherwise existing license (update scenarios)
			x = new LicenseEnvelopeHandler(challengeInformation.ToString(), fileName);
			try
			{
				v = x.LoadLicense();
			}
			catch
			{
				try
				{
					x = new LicenseEnvelopeHandler(LocalKeyHandler.DEFAULT_PASSWORD, fileName);
					v = x.LoadLicense();
				}
				catch
				{
					MessageBoxManager.Instance.Show(this, LicenseRes.ii, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
			}

			//Check if the license file is expired
			if (v.GenerationDate.AddDays(30) < DateTime.Now)
			{
				MessageBoxManager.Instance.Show(this, LicenseRes.il, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			//Check if the license is expired
			if (v.ExpirationDate < DateTime.Now)
			{
				MessageBoxManager.Instance.Show(this, LicenseRes.ik, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// SetKey must come before LoadLicenseInformation, because that call re-runs
			// Initialize, which reloads the license through LicenseFileHandler.
			LicenseManager.SetKey(v);
			Branding.Branding.ProductBranding = v.ProductBranding;
			LoadLicenseInformation();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.m_lblLicenseInformation = new Label();
			this.m_licenseInformationBox = new TextBox();
			this.m_txtChallengeKey = new TextBox();
			this.m_lblChallengeKey = new Label();
			this.m_btnCopyChallenge = new Button();
			this.m_btnOk = new Button();
			this.m_btnInstallLicenseFile = new Button();
			this.m_lblInstallLicenseFile = new Label();
			this.m_txtInstallLicenseFile = new TextBox();
			this.SuspendLayout();
			//
			// m_lblLicenseInformation
			//
			this.m_lblLicenseInformation.AutoSize = true;
			this.m_lblLicenseInformation.FlatStyle = FlatStyle.System;
			this.m_lblLicenseInformation.Location = new System.Drawing.Point(12, 9);
			this.m_lblLicenseInformation.Name = "m_lblLicenseInformation";
			this.m_lblLicenseInformation.Size = new System.Drawing.Size(81, 13);
			this.m_lblLicenseInformation.TabIndex = 0;
			this.m_lblLicenseInformation.Text = "License details:";
			//
			// m_licenseInformationBox
			//
			this.m_licenseInformationBox.Location = new System.Drawing.Point(15, 25);
			this.m_licenseInformationBox.Multiline = true;
			this.m_licenseInformationBox.Name = "m_licenseInformationBox";
			this.m_licenseInformationBox.ScrollBars = ScrollBars.Vertical;
			this.m_licenseInformationBox.ReadOnly = true;
			this.m_licenseInformationBox.Size = new System.Drawing.Size(396, 280);
			this.m_licenseInformationBox.TabIndex = 1;
			//
			// m_txtChallengeKey
			//
			this.m_txtChallengeKey.Location = new System.Drawing.Point(93, 313);
			this.m_txtChallengeKey.Name = "m_txtChallengeKey";
			this.m_txtChallengeKey.ReadOnly = true;
			this.m_txtChallengeKey.Size = new System.Drawing.Size(230, 20);
			this.m_txtChallengeKey.TabIndex = 2;
			//
			// m_lblChallengeKey
			//
			this.m_lblChallengeKey.AutoSize = true;
			this.m_lblChallengeKey.FlatStyle = FlatStyle.System;
			this.m_lblChallengeKey.Location = new System.Drawing.Point(12, 316);
			this.m_lblChallengeKey.Name = "m_lblChallengeKey";
			this.m_lblChallengeKey.Size = new System.Drawing.Size(75, 13);
			this.m_lblChallengeKey.TabIndex = 3;
			this.m_lblChallengeKey.Text = "Challenge key:";
			//
			// m_btnCopyChallenge
			//
			this.m_btnCopyChallenge.FlatStyle = FlatStyle.System;
			this.m_btnCopyChallenge.Location = new System.Drawing.Point(329, 311);
			this.m_btnCopyChallenge.Name = "m_btnCopyChallenge";
			this.m_btnCopyChallenge.Size = new System.Drawing.Size(75, 23);
			this.m_btnCopyChallenge.TabIndex = 4;
			this.m_btnCopyChallenge.Text = "Copy";
			this.m_btnCopyChallenge.UseVisualStyleBackColor = true;
			this.m_btnCopyChallenge.Click += new EventHandler(this.OnCopyChallenge);
			//
			// m_btnOk
			//
			this.m_btnOk.DialogResult = DialogResult.OK;
			this.m_btnOk.FlatStyle = FlatStyle.System;
			this.m_btnOk.Location = new System.Drawing.Point(176, 386);
			this.m_btnOk.Name = "m_btnOk";
			this.m_btnOk.Size = new System.Drawing.Size(75, 23);
			this.m_btnOk.TabIndex = 5;
			this.m_btnOk.Text = "OK";
			this.m_btnOk.UseVisualStyleBackColor = true;
			//
			// m_btnInstallLicenseFile
			//
			this.m_btnInstallLicenseFile.FlatStyle = FlatStyle.System;
			this.m_btnInstallLicenseFile.Location = new System.Drawing.Point(329, 348);
			this.m_btnInstallLicenseFile.Name = "m_btnInstallLicenseFile";
			this.m_btnInstallLicenseFile.Size = new System.Drawing.Size(75, 23);
			this.m_btnInstallLicenseFile.TabIndex = 6;
			this.m_btnInstallLicenseFile.Text = "Browse...";
			this.m_btnInstallLicenseFile.UseVisualStyleBackColor = true;
			this.m_btnInstallLicenseFile.Click += new EventHandler(this.OnInstallLicenseFile);
			//
			// m_lblInstallLicenseFile
			//
			this.m_lblInstallLicenseFile.AutoSize = true;
			this.m_lblInstallLicenseFile.FlatStyle = FlatStyle.System;
			this.m_lblInstallLicenseFile.Location = new System.Drawing.Point(12, 353);
			this.m_lblInstallLicenseFile.Name = "m_lblInstallLicenseFile";
			this.m_lblInstallLicenseFile.Size = new System.Drawing.Size(63, 13);
			this.m_lblInstallLicenseFile.TabIndex = 7;
			this.m_lblInstallLicenseFile.Text = "License file:";
			//
			// m_txtInstallLicenseFile
			//
			this.m_txtInstallLicenseFile.Location = new System.Drawing.Point(93, 350);
			this.m_txtInstallLicenseFile.Name = "m_txtInstallLicenseFile";
			this.m_txtInstallLicenseFile.ReadOnly = true;
			this.m_txtInstallLicenseFile.Size = new System.Drawing.Size(230, 20);
			this.m_txtInstallLicenseFile.TabIndex = 8;
			//
			// LicenseUpdateForm
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(423, 421);
			this.CancelButton = this.m_btnOk;
			this.Controls.Add(this.m_txtInstallLicenseFile);
			this.Controls.Add(this.m_lblInstallLicenseFile);
			this.Controls.Add(this.m_btnInstallLicenseFile);
			this.Controls.Add(this.m_btnOk);
			this.Controls.Add(this.m_btnCopyChallenge);
			this.Controls.Add(this.m_lblChallengeKey);
			this.Controls.Add(this.m_txtChallengeKey);
			this.Controls.Add(this.m_licenseInformationBox);
			this.Controls.Add(this.m_lblLicenseInformation);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Icon = Branding.Branding.WindowsIcon;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LicenseUpdateForm";
			this.ShowInTaskbar = false;
			this.Text = "Update License";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}

/*
 * Downloads one file from a web address to a local path in a small window, then closes the window.
 * The two-argument constructor builds the controls, shows the address and starts an asynchronous
 * WebClient transfer. Progress events update the label, through SizeUtils, and the progress bar.
 * The completion event reports any error in a message box and then closes the form. SizeUtils
 * turns a byte count into a short string with a unit.
 */
namespace Talnelio.DE2.Forms
{
	using System;
	using System.Windows.Forms;
	using System.ComponentModel;
	using Talnelio.DE2;	

	public class TalnelioDownloaderForm : Form
	{
		#region Fields

		readonly System.Net.WebClient _client;

		#endregion

		#region Public Methods

		public TalnelioDownloaderForm()
		{
			// The controls must exist before the second constructor writes the title and address.
			this.InitializeComponent();
			this._client = new System.Net.WebClient();
		}

		/// <summary>
		/// Starts the download as soon as the form is built; the form closes itself once the
		/// transfer finishes.
		/// </summary>
		public TalnelioDownloaderForm(string address, string fileName)
			: this()
		{
			this.Text = "Downloading " + fileName;
			this.labelLinkAddress.Text = address;
			this.Download(address, fileName);
		}
		#endregion
		/// <summary>
		/// Each call creates its own WebClient and wires it to this form's handlers; new Uri throws
		/// for a malformed or relative address before any transfer begins.
		/// </summary>
		public void Download(string address, string fileName)
		{
			var client = new System.Net.WebClient();
			client.DownloadProgressChanged += Client_DownloadProgressChanged;
			client.DownloadFileCompleted += Client_DownloadFileCompleted;
			// The call returns at once; progress and completion arrive through the two handlers
			// above.
			client.DownloadFileAsync(new Uri(address), fileName);
		}

		#region Event Handlers

		void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				this.progressTextLabel.Text = "Download failed";
				// The box is modal, so a failed download keeps the form open until the user
				// dismisses it.
				MessageBox.Show(this, "Download failed: " + e.Error.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else
			{
				this.progressTextLabel.Text = "Download complete";
			}
			this._client.Dispose();
			this.Close();
		}

		void Client_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
		{
			this.progressTextLabel.Text = "Downloading (" + SizeUtils.GetReadbleSize(e.BytesReceived) + " / " +
				SizeUtils.GetReadbleSize(e.TotalBytesToReceive) + ")";
			// ProgressPercentage runs 0 to 100, which matches the bar's default Minimum and
			// Maximum.
			this.progressBarDownload.Value = e.ProgressPercentage;
		}

		#endregion

		#region Visual creation

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}


		/// <summary>
		/// The flow panel stacks the status label, the bar and the address top to bottom.
		/// </summary>
		private void InitializeComponent()
		{
			this.progressTextLabel = new System.Windows.Forms.Label();
			this.progressBarDownload = new System.Windows.Forms.ProgressBar();
			this.labelLinkAddress = new System.Windows.Forms.Label();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.flowLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// progressTextLabel
			// 
			this.progressTextLabel.AutoEllipsis = true;
			this.progressTextLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.progressTextLabel.Location = new System.Drawing.Point(3, 3);
			this.progressTextLabel.Margin = new System.Windows.Forms.Padding(3);
			this.progressTextLabel.Name = "progressTextLabel";
			this.progressTextLabel.Size = new System.Drawing.Size(342, 24);
			this.progressTextLabel.TabIndex = 0;
			this.progressTextLabel.Text = "Downloading...";
			this.progressTextLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// progressBarDownload
			// 
			this.progressBarDownload.Location = new System.Drawing.Point(3, 33);
			this.progressBarDownload.Name = "progressBarDownload";
			this.progressBarDownload.Size = new System.Drawing.Size(342, 23);
			this.progressBarDownload.TabIndex = 1;
			// 
			// labelLinkAddress
			// 
			this.labelLinkAddress.AutoEllipsis = true;
			this.labelLinkAddress.AutoSize = true;
			this.labelLinkAddress.Location = new System.Drawing.Point(351, 0);
			this.labelLinkAddress.Name = "labelLinkAddress";
			this.labelLinkAddress.Size = new System.Drawing.Size(412, 13);
			this.labelLinkAddress.TabIndex = 2;
			this.labelLinkAddress.Text = "https://chromedriver.storage.googleapis.com/XX.X.XXXX.XX/chromedriver_win32.zip";
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Controls.Add(this.progressTextLabel);
			this.flowLayoutPanel1.Controls.Add(this.progressBarDownload);
			this.flowLayoutPanel1.Controls.Add(this.labelLinkAddress);
			this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
			this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new System.Drawing.Size(349, 80);
			this.flowLayoutPanel1.TabIndex = 3;
			// 
			// TalnelioDownloaderForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.ClientSize = new System.Drawing.Size(349, 80);
			this.Controls.Add(this.flowLayoutPanel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "TalnelioDownloaderForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Downloading...";
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);

		}
		/// <summary>
		/// Dispose releases this only when it is non-null.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.Label progressTextLabel;
		private System.Windows.Forms.ProgressBar progressBarDownload;
		private System.Windows.Forms.Label labelLinkAddress;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		#endregion
	}

	public static class SizeUtils
	{
		/// <summary>
		/// Steps up a unit only when the value exceeds 1000, then divides by 1024. For example,
		/// 1500 gives "1.46KB" and exactly 1000 stays "1000.00B". PB is the largest unit.
		/// </summary>
		public static string GetReadbleSize(long size)
		{
			double s = size;
			string suffix = "B";
			// Each test divides again only if the previous result is still over 1000. For example,
			// 1,500,000 gives 1464.84 KB and then 1.43MB.
			if (s > 1000)
			{
				s /= 1024;
				suffix = "KB";
			}
			if (s > 1000)
			{
				s /= 1024;
				suffix = "MB";
			}
			if (s > 1000)
			{
				s /= 1024;
				suffix = "GB";
			}
			if (s > 1000)
			{
				s /= 1024;
				suffix = "TB";
			}
			if (s > 1000)
			{
				s /= 1024;
				suffix = "PB";
			}
			// Always two decimals, with no space before the suffix.
			return string.Format("{0:F2}{1}", s, suffix);
		}
	}
}

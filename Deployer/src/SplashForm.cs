using System;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common.Branding;

namespace Talnelio.DE2
{
	/// <summary>
	/// The window shown while the Deployer starts. With aboutBox set it is the About box: it shows
	/// in the task bar's manner of a dialog and closes on a click or on its OK button.
	/// </summary>
	public class SplashForm : Form
	{
		private readonly bool _aboutBox;

		public SplashForm()
			: this(false)
		{
		}

		public SplashForm(bool aboutBox)
		{
			_aboutBox = aboutBox;
			Text = Branding.FullProductName;
			Icon = Branding.WindowsIcon;
			StartPosition = FormStartPosition.CenterScreen;
			FormBorderStyle = aboutBox ? FormBorderStyle.FixedDialog : FormBorderStyle.None;
			ShowInTaskbar = aboutBox;
			MinimizeBox = false;
			MaximizeBox = false;
			ClientSize = new Size(420, 160);
			BackColor = Color.White;

			var productLabel = new Label
			{
				Text = Branding.FullProductName,
				Font = new Font(Font.FontFamily, 14f, FontStyle.Bold),
				AutoSize = true,
				Location = new Point(20, 20)
			};
			var versionLabel = new Label
			{
				Text = "Version " + Branding.ProductVersion,
				AutoSize = true,
				Location = new Point(20, 60)
			};
			var companyLabel = new Label
			{
				Text = Branding.CompanyName,
				AutoSize = true,
				Location = new Point(20, 85)
			};
			Controls.Add(productLabel);
			Controls.Add(versionLabel);
			Controls.Add(companyLabel);

			if (aboutBox)
			{
				var okButton = new Button
				{
					Text = "OK",
					DialogResult = DialogResult.OK,
					Location = new Point(ClientSize.Width - 95, ClientSize.Height - 35)
				};
				Controls.Add(okButton);
				AcceptButton = okButton;
				CancelButton = okButton;
				Click += (sender, e) => Close();
			}
		}
	}
}

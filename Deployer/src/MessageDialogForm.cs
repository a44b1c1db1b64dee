using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common.Branding;

namespace Talnelio.DE2
{
	/// <summary>
	/// A modal window that only shows a message, while work goes on elsewhere; whoever opened it
	/// closes it when the work ends.
	/// </summary>
	public class MessageDialogForm : Form
	{
		public MessageDialogForm(string message)
		{
			Text = Branding.ProductName;
			Icon = Branding.WindowsIcon;
			StartPosition = FormStartPosition.CenterParent;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ControlBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(360, 80);
			Controls.Add(new Label
			{
				Text = message,
				Dock = DockStyle.Fill,
				TextAlign = ContentAlignment.MiddleCenter
			});
		}
	}
}

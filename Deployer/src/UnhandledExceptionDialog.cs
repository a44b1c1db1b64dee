using System;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common.Branding;

namespace Talnelio.DE2
{
	/// <summary>
	/// Tells the user of an error nothing else handled: the message given, the exception's own
	/// message, and its full text (type and stack) below.
	/// </summary>
	public class UnhandledExceptionDialog : Form
	{
		public UnhandledExceptionDialog(Exception exception, string message)
		{
			Text = Branding.FullProductName + " - ERROR";
			Icon = Branding.WindowsIcon;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			ClientSize = new Size(560, 360);

			var messageLabel = new Label
			{
				Text = message + (exception != null ? ":\r\n" + exception.Message : string.Empty),
				Dock = DockStyle.Top,
				Height = 60,
				Padding = new Padding(8)
			};
			var details = new TextBox
			{
				Text = exception != null ? exception.ToString() : string.Empty,
				Multiline = true,
				ReadOnly = true,
				ScrollBars = ScrollBars.Both,
				WordWrap = false,
				Dock = DockStyle.Fill
			};
			var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, Height = 36 };
			var closeButton = new Button { Text = "Close", DialogResult = DialogResult.OK };
			buttons.Controls.Add(closeButton);
			AcceptButton = closeButton;
			CancelButton = closeButton;

			Controls.Add(details);
			Controls.Add(messageLabel);
			Controls.Add(buttons);
		}
	}
}

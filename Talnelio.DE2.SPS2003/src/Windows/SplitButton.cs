using System.Drawing;
using System.Windows.Forms;

namespace Talnelio.Common.Windows
{
	/// <summary>
	/// A button with an arrow on its right side: a click on the arrow opens SplitMenuStrip under
	/// the button, a click elsewhere is an ordinary click. With ShowSplit off it is a plain button.
	/// </summary>
	public class SplitButton : Button
	{
		private const int SplitWidth = 16;
		private bool _showSplit;

		public bool ShowSplit
		{
			get { return _showSplit; }
			set
			{
				_showSplit = value;
				Invalidate();
			}
		}

		public ContextMenuStrip SplitMenuStrip { get; set; }

		private bool IsOnSplit(Point location)
		{
			return _showSplit && location.X >= Width - SplitWidth;
		}

		protected override void OnMouseDown(MouseEventArgs mevent)
		{
			if (mevent.Button == MouseButtons.Left && IsOnSplit(mevent.Location) && SplitMenuStrip != null)
			{
				SplitMenuStrip.Show(this, new Point(0, Height));
				return;
			}
			base.OnMouseDown(mevent);
		}

		protected override void OnClick(System.EventArgs e)
		{
			if (IsOnSplit(PointToClient(Cursor.Position)))
				return;
			base.OnClick(e);
		}

		protected override void OnPaint(PaintEventArgs pevent)
		{
			base.OnPaint(pevent);
			if (!_showSplit)
				return;
			int x = Width - SplitWidth;
			pevent.Graphics.DrawLine(SystemPens.ButtonShadow, x, 4, x, Height - 5);
			int cx = x + SplitWidth / 2;
			int cy = Height / 2;
			Point[] arrow = { new Point(cx - 3, cy - 1), new Point(cx + 4, cy - 1), new Point(cx, cy + 3) };
			pevent.Graphics.FillPolygon(Enabled ? SystemBrushes.ControlText : SystemBrushes.GrayText, arrow);
		}
	}
}

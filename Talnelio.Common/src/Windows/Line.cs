/*
 * Draws a two-pixel etched separator: a dark line on row 0 and a light line on row 1, both across
 * the full width.
 */
namespace Talnelio.Common.Windows
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    using df = dotfuscator.df;

    public partial class Line : UserControl
    {
        public Line()
        {
            InitializeComponent();
        }

        private void OnPaint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.DrawLine(SystemPens.ControlDark, 0, 0, this.Width, 0);
            g.DrawLine(SystemPens.ControlLight, 0, 1, this.Width, 1);
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            // Height is pinned at 2 so only the width can change. Setting it again when it is
            // already 2 raises no further change.
            this.Height = 2;
        }
    }
}

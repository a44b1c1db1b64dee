using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common.Interop.WinApi;

namespace Talnelio.Common.RuleEngine.Gui
{
    /// <summary>
    /// Details-view list that paints each rule part as its link label, with an optional checkbox
    /// drawn by hand.
    /// </summary>
    public class RulePartsListView : ListView
    {
        /// <summary>
        /// Both the ANSI and Unicode divider double-click codes are checked, so either header
        /// notification resizes the column.
        /// </summary>
        const int WM_NOTIFY = 0x4E;
        const int HDN_DIVIDERDBLCLICKA = -305;
        const int HDN_DIVIDERDBLCLICKW = -325;

        IContainer components;

        public RulePartsListView()
        {
            InitializeComponent();

            // Optimize drawing a bit
            DoubleBuffered = true;

            OwnerDraw = true;

            View = View.Details;


            this.DrawItem += new DrawListViewItemEventHandler(RulePartsListView_DrawItem);
            this.DrawColumnHeader += new DrawListViewColumnHeaderEventHandler(RulePartsListView_DrawColumnHeader);

        }

        /// <summary>
        /// returns longest item
        /// </summary>
        /// <returns></returns>
        protected RulePartListViewItem GetMaxLengthListItem()
        {
            //local var
            string maxStr = string.Empty;
            RulePartListViewItem longestItem = null;

            // The first item with the longest label text wins ties; every item must be a
            // RulePartListViewItem or the cast throws.
            for (int i = 0; i < this.Items.Count; i++)
            {
                RulePartListViewItem li = (RulePartListViewItem)this.Items[i];
                if (li.Label.Text.Length > maxStr.Length)
                {
                    maxStr = li.Label.Text;
                    longestItem = li;
                }
            }

            return longestItem;
        }

       
        /// <summary>
        /// widens the first column to the longest item when a header divider is double-clicked
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // The base handler runs first, so this width overrides any width the default divider
            // double-click sets.
            base.WndProc(ref m);

            if (m.Msg == WM_NOTIFY)
            {
                NMHDR nmh = (NMHDR)m.GetLParam(typeof(NMHDR));

                if (nmh.code == HDN_DIVIDERDBLCLICKA
                  ||
                    nmh.code == HDN_DIVIDERDBLCLICKW)
                {
                    RulePartListViewItem maxLengthItem = GetMaxLengthListItem();
                    if (maxLengthItem != null)
                    {
                        // 23 pixels leaves room for the drawn checkbox, matching the 15 pixel box
                        // plus 8 pixel gap used in drawing.
                        int binf = this.CheckBoxes == false ? 0 : 23;

                        Columns[0].Width = maxLengthItem.Label.PreferredWidth + binf;
                    }
                }
            }//if wm_notify
        }
     
       
        ///<summary>
        ///Draw-code for column header
        ///</summary>
        static void RulePartsListView_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;

        }


        ///<summary>
        ///Draws the item
        ///</summary>
        void RulePartsListView_DrawItem(object sender, DrawListViewItemEventArgs e)
        {

            RulePartListViewItem rpli = e.Item as RulePartListViewItem;

            int xOffset = 0;

            if (rpli == null)
            {
                e.DrawDefault = true;
            }
            else
            {
                //Draw the background with an alternate color and take the selection into account
                LinkLabel li = ((RulePartListViewItem)e.Item).Label;

                e.Graphics.FillRectangle(
                  (e.Item.Selected == true)
                    ? Brushes.LightBlue : SystemBrushes.ControlLightLight, e.Bounds);

                if (CheckBoxes)
                {

                    // The box is drawn at 5 pixels from the left and 1 from the top, and the text
                    // shifts right by 15 + 8 = 23 pixels.
                    int boxSize = 15;

                    Rectangle r = e.Bounds;
                    r.Width = boxSize;
                    r.Height = boxSize;

                    ControlPaint.DrawCheckBox(e.Graphics, r.Location.X + 5, r.Location.Y + 1, r.Height, r.Height,
                      ((e.Item.Checked == true) ? ButtonState.Flat | ButtonState.Checked : ButtonState.Flat));

                    xOffset = boxSize + 8; //shift to right by checkbox size, to allow checkbox beeing displayed
                }


                //reads bounds of item-bitmap, reproduces them as this.width+this.height = bitmap.width+height
                Rectangle r1 = e.Bounds;
                // The label is rendered into a bitmap the size of the row and then blitted,
                // because it is not a child control of the list.
                Bitmap itemBitmap = new Bitmap(r1.Width, r1.Height);

                // The bitmap is disposed on every paint, even if drawing throws.
                try
                {
                    //inits LinkLabel label from listview-Item will have,
                    // LinkLabel will allow rulePart being clicked for editing
                    li.BackColor =
                      (e.Item.Selected == true) ? System.Drawing.Color.LightBlue : System.Drawing.SystemColors.ControlLightLight;

                    li.ForeColor =
                      (e.Item.Selected == true) ? System.Drawing.SystemColors.ControlText : this.ForeColor;

                    //inits bounds for item-label
                    li.Bounds = new Rectangle(li.Bounds.Left, li.Bounds.Top, li.PreferredWidth, e.Bounds.Height);

                    //writes item-bitmap
                    li.DrawToBitmap(itemBitmap, li.Bounds);

                    //draws item from bitmap
                    e.Graphics.DrawImageUnscaled(itemBitmap, e.Bounds.Left + xOffset, e.Bounds.Top + 1, e.Bounds.Width, e.Bounds.Height);
                }
                finally
                {
                    if (itemBitmap != null)
                        itemBitmap.Dispose();
                }

                if (e.Item.Focused == true)
                {
                    ControlPaint.DrawFocusRectangle(e.Graphics, e.Bounds);
                }
            }
            //end draw
        }

        
        /// <summary>
        /// disposes components used
        /// </summary>
        /// <param name="disposing"></param>

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            this.components = new Container();

        }
    }
}

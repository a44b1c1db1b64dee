/*
 * Text box that shows a grey hint by putting the hint string itself into Text. Focusing clears the
 * hint and restores the normal colour, and leaving the box empty puts it back.
 */
using System.Drawing;

namespace System.Windows.Forms
{
    public class PHTextBox : TextBox
    {
        private Color _phColor;
        private string _ph;

        public string PlaceHolderText
        {
            get { return _ph; }
            // Changing this after construction does not update the displayed text; the new value
            // appears only at the next empty LostFocus.
            set { _ph = value; }
        }

        public PHTextBox() : this("Search...") { }

        public PHTextBox(string placeholdertext)
        {
            // Saved before greying, so the focus handlers can restore the control's normal colour.
            _phColor = this.ForeColor;
            this.GotFocus += GotFocusHandler;
            this.LostFocus += LostFocusHandler;
            if (!string.IsNullOrEmpty(placeholdertext))
            {
                this.ForeColor = Color.Gray;
                PlaceHolderText = placeholdertext;
                this.Text = placeholdertext;
            }
        }

        private void GotFocusHandler(object sender, EventArgs e)
        {
            // Text equal to the hint counts as the hint, so typed text matching it is cleared on
            // the next focus.
            if (this.Text == PlaceHolderText)
            {
                this.Text = string.Empty;
                this.ForeColor = _phColor;
            }

        }

        private void LostFocusHandler(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.Text))
            {
                this.Text = PlaceHolderText;
                this.ForeColor = Color.Gray;
            }
            else if (this.Text == PlaceHolderText)
            {
                this.ForeColor = Color.Gray;
            }
            else
            {
                this.ForeColor = _phColor;
            }

        }

    }
}

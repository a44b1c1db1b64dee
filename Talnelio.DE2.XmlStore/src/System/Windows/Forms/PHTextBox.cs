/*
 * A TextBox that shows gray placeholder text while empty and unfocused. When the box gains focus,
 * the placeholder is cleared; when it loses focus, the placeholder comes back if the box is empty.
 * Because the placeholder is stored in Text itself, reading Text while it is shown returns the
 * placeholder, and typing exactly the placeholder text is treated as empty.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace System.Windows.Forms
{
    public class PHTextBox : TextBox
    {
        public string PlaceHolderText { get; set; }

        public PHTextBox()
            : this("Enter Placeholder text")
        { }

        public PHTextBox(string placeholdertext)
        {
            // The original color is captured before it is grayed, so focus handling can restore
            // it.
            DefaultColor = this.ForeColor;

            this.GotFocus += (sender, e) =>
            {
                if (string.Equals(this.Text, PlaceHolderText))
                {
                    this.Text = string.Empty;
                    this.ForeColor = DefaultColor;
                }
            };

            this.LostFocus += (sender, e) =>
            {
                // A value equal to the placeholder is grayed again, just like an empty box.
                if (string.IsNullOrEmpty(this.Text) || this.Text == PlaceHolderText)
                {
                    this.ForeColor = Color.Gray;
                    this.Text = PlaceHolderText;
                }
                else
                {
                    this.ForeColor = DefaultColor;
                }
            };


            // With a null or empty placeholder, the box starts empty and keeps its normal color.
            if (!string.IsNullOrEmpty(placeholdertext))
            {
                ForeColor = Color.Gray;
                PlaceHolderText = placeholdertext;
                Text = placeholdertext;
            }
        }

        private Color DefaultColor;
    }
}

/*
 * Dialog that asks the user for one string. The constructor fills in the caption, the prompt and
 * the starting value, then resizes the prompt label and the form to fit the measured prompt text.
 * OK is enabled only while the text box is non-empty or empty input is allowed. The TextChanged
 * handler re-checks this after every edit.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
namespace Talnelio.Common
{
    public class EditStringForm : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Label prompt;
        private System.Windows.Forms.TextBox text;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
        private System.ComponentModel.Container components = null;

        private bool allowEmpty = false;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
        protected override void Dispose(bool disposing)
		{
            if (disposing)
                if (components != null)
                    components.Dispose();
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent()
		{
            this.prompt = new System.Windows.Forms.Label();
            this.text = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // prompt
            // 
            this.prompt.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.prompt.Location = new System.Drawing.Point(8, 8);
            this.prompt.Name = df.bxy(22665);
            this.prompt.Size = new System.Drawing.Size(200, 64);
            this.prompt.TabIndex = 0;
            this.prompt.Text = df.bxy(22665);
            // 
            // text
            // 
            this.text.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.text.Location = new System.Drawing.Point(8, 88);
            this.text.Name = df.bxy(24568);
            this.text.Size = new System.Drawing.Size(200, 20);
            this.text.TabIndex = 1;
            this.text.Text = df.bxy(24568);
            this.text.TextChanged += text_TextChanged;
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.okButton.Location = new System.Drawing.Point(27, 136);
            this.okButton.Name = df.bxy(24464);
            this.okButton.TabIndex = 2;
            this.okButton.Text = df.bxy(14670);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancelButton.Location = new System.Drawing.Point(123, 136);
            this.cancelButton.Name = df.bxy(22710);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = df.bxy(14621);
            // 
            // EditStringForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(224, 166);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.text);
            this.Controls.Add(this.prompt);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = df.bxy(24547);
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = df.bxy(24547);
            this.ResumeLayout(false);

		}
		#endregion

        public EditStringForm(string caption, string text, string initialValue, bool allowEmpty)
        {
            InitializeComponent();
            // A null caption or prompt falls back to a built-in string, and a null initial value
            // becomes empty.
            this.Text = caption == null ? df.bxy(24475) : caption;
            this.prompt.Text = text == null ? df.bxy(24463) : text;
            this.text.Text = initialValue == null ? string.Empty : initialValue;

            System.Drawing.SizeF lb;
            using (var g = System.Drawing.Graphics.FromHwnd(this.prompt.Handle))
            {
                lb = g.MeasureString(this.prompt.Text, this.prompt.Font, this.prompt.Width, System.Drawing.StringFormat.GenericDefault);
            }
            // Example: a measured height of 30.4 gives 35, so with the label at 64 the label and
            // the form both shrink by 29 pixels.
            int expectedHeight = (int)lb.Height + 5;
            int currHeight = this.prompt.Height;

            this.prompt.Height = expectedHeight;
            this.Height += (expectedHeight - currHeight);

            this.allowEmpty = allowEmpty;

            // Needed after allowEmpty is set, because any TextChanged raised by setting the
            // initial value ran while allowEmpty was still false.
            UpdateOkButton();

        }

        private void UpdateOkButton()
        {
            this.okButton.Enabled = (this.text.Text.Length != 0 || this.allowEmpty == true);
        }

        private void text_TextChanged(object sender, EventArgs e)
        {
            UpdateOkButton();
        }
		public string InputString
		{
			get{ return this.text.Text; }
            set { this.text.Text = value; }
		}


	}
}

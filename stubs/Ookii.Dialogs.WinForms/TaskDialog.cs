// Stand-in for Ookii.Dialogs.WinForms' TaskDialog (not served by NuGet here). Only what the Deployer
// calls: a window with a main instruction, content text whose <a href="..."> links raise
// HyperlinkClicked, an optional verification check box, an icon and a row of standard buttons.
// ShowDialog returns the button that closed the window (a Cancel button when the window was closed
// otherwise).
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Ookii.Dialogs.WinForms
{
    /// <summary>The standard buttons, numbered as the dialog results they stand for.</summary>
    public enum ButtonType
    {
        Custom = 0,
        Ok = 1,
        Cancel = 2,
        Retry = 4,
        Yes = 6,
        No = 7,
        Close = 8
    }

    public class TaskDialogButton
    {
        public TaskDialogButton(ButtonType type)
        {
            this.ButtonType = type;
        }

        public ButtonType ButtonType { get; private set; }

        public string Text
        {
            get { return this.ButtonType == ButtonType.Ok ? "OK" : this.ButtonType.ToString(); }
        }
    }

    public class HyperlinkClickedEventArgs : EventArgs
    {
        public HyperlinkClickedEventArgs(string href)
        {
            this.Href = href;
        }

        public string Href { get; private set; }
    }

    public class TaskDialog : IDisposable
    {
        private static readonly Regex LinkPattern = new Regex("<a\\s+href=\"(?<href>[^\"]*)\"\\s*>(?<text>.*?)</a>", RegexOptions.IgnoreCase);

        public TaskDialog()
        {
            this.Buttons = new Collection<TaskDialogButton>();
        }

        public string WindowTitle { get; set; }

        public string MainInstruction { get; set; }

        public string Content { get; set; }

        public Icon CustomMainIcon { get; set; }

        public string VerificationText { get; set; }

        public bool IsVerificationChecked { get; set; }

        public bool EnableHyperlinks { get; set; }

        public Collection<TaskDialogButton> Buttons { get; private set; }

        public event EventHandler<HyperlinkClickedEventArgs> HyperlinkClicked;

        public TaskDialogButton ShowDialog()
        {
            return this.ShowDialog(null);
        }

        public TaskDialogButton ShowDialog(IWin32Window owner)
        {
            TaskDialogButton result = null;
            using (var form = new Form())
            {
                form.Text = this.WindowTitle ?? string.Empty;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;

                var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(10), WrapContents = false };
                form.Controls.Add(layout);

                var header = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, AutoSize = true, WrapContents = false };
                if (this.CustomMainIcon != null)
                {
                    header.Controls.Add(new PictureBox { Image = this.CustomMainIcon.ToBitmap(), SizeMode = PictureBoxSizeMode.AutoSize });
                }
                header.Controls.Add(new Label { Text = this.MainInstruction ?? string.Empty, AutoSize = true, MaximumSize = new Size(480, 0) });
                layout.Controls.Add(header);

                if (!string.IsNullOrEmpty(this.Content))
                {
                    layout.Controls.Add(this.CreateContent());
                }

                CheckBox verification = null;
                if (!string.IsNullOrEmpty(this.VerificationText))
                {
                    verification = new CheckBox { Text = this.VerificationText, AutoSize = true, Checked = this.IsVerificationChecked };
                    layout.Controls.Add(verification);
                }

                var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, WrapContents = false };
                for (int i = this.Buttons.Count - 1; i >= 0; i--)
                {
                    var dialogButton = this.Buttons[i];
                    var button = new Button { Text = dialogButton.Text, AutoSize = true };
                    button.Click += (sender, e) =>
                    {
                        result = dialogButton;
                        form.Close();
                    };
                    buttons.Controls.Add(button);
                }
                layout.Controls.Add(buttons);

                form.ShowDialog(owner);
                if (result == null)
                {
                    result = new TaskDialogButton(ButtonType.Cancel);
                }
                if (verification != null)
                {
                    this.IsVerificationChecked = verification.Checked;
                }
            }
            return result;
        }

        private Control CreateContent()
        {
            var label = new LinkLabel { AutoSize = true, MaximumSize = new Size(480, 0) };
            if (!this.EnableHyperlinks)
            {
                label.Text = this.Content;
                return label;
            }

            // The markup is shown as its text; each <a href> becomes a link over its text.
            var text = string.Empty;
            var last = 0;
            var links = new System.Collections.Generic.List<LinkLabel.Link>();
            foreach (Match match in LinkPattern.Matches(this.Content))
            {
                text += this.Content.Substring(last, match.Index - last);
                links.Add(new LinkLabel.Link(text.Length, match.Groups["text"].Value.Length, match.Groups["href"].Value));
                text += match.Groups["text"].Value;
                last = match.Index + match.Length;
            }
            text += this.Content.Substring(last);
            label.Text = text;
            label.Links.Clear();
            foreach (var link in links)
            {
                label.Links.Add(link);
            }
            label.LinkClicked += (sender, e) =>
            {
                var handler = this.HyperlinkClicked;
                if (handler != null)
                {
                    handler(this, new HyperlinkClickedEventArgs((string)e.Link.LinkData));
                }
            };
            return label;
        }

        public void Dispose()
        {
        }
    }
}

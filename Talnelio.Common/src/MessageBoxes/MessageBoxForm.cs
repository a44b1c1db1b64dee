/*
 * Builds a replacement for the standard Windows Forms message box. It adds an optional "save
 * response" checkbox and a Ctrl+C copy of the dialog's content. The constructor only stores the
 * arguments, picks the system message font and fixes size caps from the screen's working area. All
 * layout happens in OnLoad as one fixed sequence: create the buttons, set the icon, size the
 * label, show or hide the checkbox, shrink the form to fit, then place every control. Later steps
 * read sizes written by earlier ones, so the order matters. Button size comes from
 * GetMaximumButtonSize, which the creation, sizing and positioning steps each call again.
 */
namespace Talnelio.Common.MessageBoxes
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;  
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;
    using Talnelio.Common.Interop.WinApi;

    public class MessageBoxForm : Form
    {
        /// <summary>
        /// Layout margins in pixels. Icon_yMargin is also reused as the tab index of each first
        /// button in AdjustButtons.
        /// </summary>
        private const int MessageY_Margin = 16;
        private const int MessageX_Margin = 16;
        private const int MessageRightCornerX_Margin = 16;
        private const int MessageLeftCornerX_Margin = 16;
        private const int Icon_yMargin = 4;
        private const int Icon_xMargin = 4;
        private const int Icon_RightCornerXMargin = 4;
        private const int Icon_LeftCornerXMargin = 4;
        private const int MinButtonHeight = 23;
        private const int MinButtonWidth = 74;
        private const int Button_Margin = 10;
        private const int Checkbox_Margin = 15;
        private const int ButtonPanelMarginSum = 8;
        /// <summary>
        /// Upper bounds for the whole form, taken once in the constructor as 40% of the working
        /// area's width and 90% of its height; for a 1920x1040 working area they come to 768x936.
        /// </summary>
        private readonly int maximumFormWidth;
        private readonly int maximumFormHeight;
        /// <summary>
        /// Set in OnLoad only after the form has been stretched to maximumFormWidth, so it is the
        /// widest client area minus both horizontal margins. It stays 0 while AdjustButtons runs.
        /// </summary>
        private int messageTextMaximumWidth;
        private readonly string messageText;
        private readonly string messageCaption;
        private readonly MessageBoxButtons messageButtons;
        private readonly MessageBoxIcon messageIcon;
        private readonly MessageBoxDefaultButton messageDefaultButton;
        private readonly bool allowSaveResponse;
        private IContainer components;
        private CheckBox checkBox;
        private Label label;
        private Panel icon;
        private Panel panel;
        /// <summary>
        /// Filled only by AdjustButtons, in left-to-right display order. The default-button choice,
        /// width sums, positioning and disposal all rely on this order.
        /// </summary>
        private readonly List<Button> buttonList = new List<Button>();
        public MessageBoxForm(
            string text,
            string caption,
            MessageBoxButtons buttons,
            MessageBoxIcon icon,
            MessageBoxDefaultButton defaultButton,
            bool allowSaveResponse)
        {
            // Must run before anything else, because the later lines and OnLoad assume the child
            // controls exist.
            this.InitializeComponent();

            var workingArea = SystemInformation.WorkingArea;
            this.maximumFormWidth = (int)(workingArea.Width * 0.4);
            this.maximumFormHeight = (int)(workingArea.Height * 0.9);

            this.messageText = text;
            this.messageCaption = caption;
            this.messageButtons = buttons;
            this.messageIcon = icon;
            this.messageDefaultButton = defaultButton;
            this.allowSaveResponse = allowSaveResponse;

            // When the system font query fails, GetMessageBoxFont returns null and that null is
            // assigned here.
            this.Font = GetMessageBoxFont();
        }

        /// <summary>
        /// True only if the user ticked the checkbox. The box is visible only when
        /// allowSaveResponse was passed, so otherwise this stays at its initial unchecked state;
        /// read it after the dialog has closed.
        /// </summary>
        public bool SaveResponse
        {
            get
            {
                return this.checkBox.Checked;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            this.Text = this.messageCaption;

            this.label.Text = this.messageText;

            // Buttons are created first so buttonList is full before any width calculation counts
            // them.
            this.AdjustButtons();

            // Stretching to the maximum size first makes ClientSize on the next line reflect the
            // widest possible client area, which bounds text wrapping.
            this.Size = new Size(this.maximumFormWidth, this.maximumFormHeight);
            this.messageTextMaximumWidth = this.ClientSize.Width - MessageX_Margin - MessageRightCornerX_Margin;

            // The icon must be sized before the label, because AdjustLabelWidthAndHight subtracts
            // the icon's width from the space available for text.
            this.SetIcon();

            this.AdjustLabelWidthAndHight();

            // Must come before AdjustFormSizeToControlsSize, which reads the checkbox's Visible
            // and Width to compute the form size.
            this.AddCheckboxToMessageBox();

            this.AdjustFormSizeToControlsSize();

            // Positioning runs last because it depends on the final ClientSize and on the label
            // and icon heights set above.
            this.SetPositionsOfControls();
            base.OnLoad(e);
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Matches Control+C. The dialog text is copied to the clipboard, and the key is then
            // still passed on to the base handling.
            const Keys ShiftCopy = Keys.Control | Keys.C;
            if (keyData == ShiftCopy)
            {
                // A line of 27 dashes that frames each block of the copied text; the separator is
                // three spaces between button captions.
                string newLine = "-".PadLeft(27, '-');
                string seperator = "".PadRight(3);
                var sb = new StringBuilder();
                sb.AppendLine(newLine);
                sb.AppendLine(this.Text);
                sb.AppendLine(newLine);

                // Text containing two consecutive null characters is split on StringSplits.NewLine
                // and appended line by line; any other text is appended whole.
                if (this.label.Text.Contains("\0\0"))
                {
                    var tmpList = this.label.Text.Split(StringSplits.NewLine);
                    for (var i = 0; i < tmpList.Length; i++)
                    {
                        var line = tmpList[i];
                        sb.AppendLine(line);
                    }
                }
                else
                {
                    sb.AppendLine(this.label.Text);
                }
                sb.AppendLine(newLine);
                if (this.allowSaveResponse)
                {
                    sb.AppendLine(this.checkBox.Text);
                    sb.AppendLine(newLine);
                }

                // The panel holds only the buttons added in AdjustButtons, so the cast succeeds.
                // Ampersands are removed so mnemonic markers do not show up in the copy.
                foreach (var control in this.panel.Controls)
                {
                    var button = (Button)control;
                    sb.Append(button.Text.Replace("&", String.Empty) + seperator);
                }
                sb.AppendLine();
                sb.AppendLine(newLine);
                Clipboard.SetText(sb.ToString());
            }
            return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// Maps the requested icon to a system icon bitmap. Any other value, including None, leaves
        /// no image. A missing image gives the panel zero size, which the label and form layout
        /// treat as "no icon".
        /// </summary>
        private void SetIcon()
        {
            switch (this.messageIcon)
            {
                case MessageBoxIcon.Error:
                    this.icon.BackgroundImage = SystemIcons.Error.ToBitmap();
                    break;
                case MessageBoxIcon.Warning:
                    this.icon.BackgroundImage = SystemIcons.Exclamation.ToBitmap();
                    break;
                case MessageBoxIcon.Information:
                    this.icon.BackgroundImage = SystemIcons.Asterisk.ToBitmap();
                    break;
                case MessageBoxIcon.Question:
                    this.icon.BackgroundImage = SystemIcons.Question.ToBitmap();
                    break;
                default:
                    this.icon.BackgroundImage = null;
                    break;
            }

            if (this.icon.BackgroundImage != null)
            {
                this.icon.Size = new Size(32, 32);
                this.icon.Visible = true;
            }
            else
            {
                this.icon.Size = Size.Empty;
                this.icon.Visible = false;
            }
        }

        /// <summary>
        /// Measures all captions for the button set together, wrapped at messageTextMaximumWidth,
        /// and adds 4 pixels of padding per side. The result is clamped to at least 74x23. Example:
        /// a 60x13 measurement becomes 68x21 and then 74x23. Every button gets this same size.
        /// </summary>
        private Size GetMaximumButtonSize()
        {
            var buttonText = this.GetButtonText();
            var sizeMeasuredButtonText = this.MeasureString(buttonText, this.messageTextMaximumWidth);
            var maximumButtonSize = new Size(sizeMeasuredButtonText.Width + (4 + 4),
                                             sizeMeasuredButtonText.Height + (4 + 4));

            if (maximumButtonSize.Width < MinButtonWidth)
            {
                maximumButtonSize.Width = MinButtonWidth;
            }

            if (maximumButtonSize.Height < MinButtonHeight)
            {
                maximumButtonSize.Height = MinButtonHeight;
            }

            return maximumButtonSize;
        }

        private Size MeasureString(string text, int maximumWidth)
        {
            return this.MeasureStringWithFont(text, maximumWidth, this.Font);
        }

        /// <summary>
        /// Measures through a temporary Graphics from the form. The float result is rounded up, so
        /// text never gets less room than measured; 60.2 x 12.1 becomes 61 x 13.
        /// </summary>
        private Size MeasureStringWithFont(
            string text,
            int maximumWidth,
            Font font)
        {
            using (var graphics = this.CreateGraphics())
            {
                var sizeTextField = graphics.MeasureString(text, font, maximumWidth);

                var sizeTextFieldRounded = new Size(
                    (int)Math.Ceiling(sizeTextField.Width),
                    (int)Math.Ceiling(sizeTextField.Height));

                return sizeTextFieldRounded;
            }
        }

        /// <summary>
        /// Returns the combined caption text used only to measure button size. Unknown values yield
        /// an empty string, which falls back to the minimum button size.
        /// </summary>
        private string GetButtonText()
        {
            switch (this.messageButtons)
            {
                case MessageBoxButtons.AbortRetryIgnore:
                    return Resources.AbortRetryIgnore;
                case MessageBoxButtons.OK:
                    return Resources.OK;
                case MessageBoxButtons.OKCancel:
                    return Resources.OkCancel;
                case MessageBoxButtons.RetryCancel:
                    return Resources.OkCancel;
                case MessageBoxButtons.YesNo:
                    return Resources.YesNo;
                case MessageBoxButtons.YesNoCancel:
                    return Resources.OkCancel;
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Total width of the button row: every button has the same width, with 8 pixels between
        /// neighbours. Three 74-pixel buttons give 3*74 + 8*2 = 238.
        /// </summary>
        private int CalculateButtonWidth()
        {
            return this.GetMaximumButtonSize().Width * this.buttonList.Count + 8 * (this.buttonList.Count - 1);
        }

        /// <summary>
        /// Measures the caption in the system caption font, falling back to an 11-point font, so
        /// the form is never narrower than its title. The width of the caption buttons and both 3D
        /// borders is added on top. The using block disposes the font, since it is created only for
        /// this measurement.
        /// </summary>
        private Size CalculateMaxTextWidth()
        {
            const int notificationTextSize = 11;

            var fontBigCaption = GetMessageBoxFontSize();
            if (fontBigCaption == null)
            {
                fontBigCaption = new Font("Microsoft Sans Serif", notificationTextSize);
            }

            Size sizeTextWidth;
            using (var font = fontBigCaption)
            {
                var maximumMessageWidth = this.maximumFormWidth - SystemInformation.CaptionButtonSize.Width -
                                           SystemInformation.Border3DSize.Width * 2;
                sizeTextWidth = this.MeasureStringWithFont(this.Text, maximumMessageWidth, font);
            }

            sizeTextWidth.Width += SystemInformation.CaptionButtonSize.Width + SystemInformation.Border3DSize.Width * 2;
            return sizeTextWidth;
        }

        /// <summary>
        /// A hidden checkbox also gets an empty size, so it adds nothing to the width computed in
        /// AdjustFormSizeToControlsSize.
        /// </summary>
        private void AddCheckboxToMessageBox()
        {
            if (this.allowSaveResponse)
                {
                    this.checkBox.Visible = true;
                }
                else
                {
                    this.checkBox.Visible = false;
                    this.checkBox.Size = Size.Empty;
                }
        }

        /// <summary>
        /// Places the icon at the top-left margin. The label goes to its right, with a 15-pixel gap
        /// only when the icon has width: x is 63 with a 32-pixel icon and 16 without. The checkbox
        /// sits below the taller of icon and label, indented by half the icon width.
        /// </summary>
        private void SetPositionsOfControls()
        {
            this.icon.Location = new Point(MessageX_Margin, MessageY_Margin);
            this.label.Location = new Point(MessageX_Margin + this.icon.Width + Checkbox_Margin * (this.icon.Width != 0 ? 1 : 0), MessageY_Margin);

            this.checkBox.Location = new Point(MessageX_Margin + this.icon.Width / 2, MessageY_Margin + Math.Max(this.icon.Height, this.label.Height) + Button_Margin);

            // The panel is docked at the bottom and is 16 pixels taller than a button. With
            // 23-pixel buttons it is 39 high, and each button is centered vertically at y = (39 -
            // 23) / 2 = 8.
            this.panel.Height = this.GetMaximumButtonSize().Height + 16;

            var sizeMeasuredButtonText = this.GetMaximumButtonSize();
            var totalWidth = this.CalculateButtonWidth();

            // The button row is right-aligned: it starts at its total width plus the right margin
            // in from the client edge, and each following button moves right by its width plus 8.
            var xCoordinate = this.ClientSize.Width - totalWidth - MessageRightCornerX_Margin;
            var nextButtonLocation = new Point(xCoordinate,
                                               (this.panel.Height - sizeMeasuredButtonText.Height) / 2);

            foreach (var button in this.buttonList)
            {
                button.Size = sizeMeasuredButtonText;
                button.Location = nextButtonLocation;
                nextButtonLocation.X += sizeMeasuredButtonText.Width + 8;
            }
        }

        /// <summary>
        /// An empty or null message hides the label and gives it zero size. Otherwise the text is
        /// measured inside the maximum width, minus the icon and its gap and minus a vertical
        /// scroll bar width. The scroll bar width is then added back to the result. Example: 700
        /// available with a 32-pixel icon leaves 700 - 47 - 17 = 636 for wrapping.
        /// </summary>
        private void AdjustLabelWidthAndHight()
        {
            var anyMessageText = String.IsNullOrEmpty(this.label.Text);
            if (anyMessageText)
            {
                this.label.Size = Size.Empty;
                this.label.Visible = false;
                return;
            }

            var maximumLabelWidth = this.messageTextMaximumWidth;
            if (this.icon.Size.Width != 0)
            {
                maximumLabelWidth -= this.icon.Size.Width + Checkbox_Margin;
            }

            maximumLabelWidth -= SystemInformation.VerticalScrollBarWidth;

            var measured = this.MeasureString(this.label.Text, maximumLabelWidth);

            measured.Width += SystemInformation.VerticalScrollBarWidth;
            // The label is at least as tall as the icon, plus room for a horizontal scroll bar.
            measured.Height = Math.Max(this.icon.Height, measured.Height) +
                              SystemInformation.HorizontalScrollBarHeight;

            this.label.Size = measured;
            this.label.Visible = true;
        }

        private void AdjustFormSizeToControlsSize()
        {
            // Differences between outer and client size give the non-client frame thickness. It is
            // added back so the computed content size becomes a full form size.
            var formWidthLength = this.Width - this.ClientSize.Width;
            var formHeightLength = this.Height - this.ClientSize.Height;

            var messageWidth = this.label.Width + Checkbox_Margin + this.icon.Width;
            var checkBoxWidth = this.checkBox.Width + this.icon.Width / 2;
            var totalWidth = this.CalculateButtonWidth();
            var captionWidth = this.CalculateMaxTextWidth().Width;
            // Content width is the widest of the icon-plus-message row, the indented checkbox and
            // the button row. The caption width acts as a lower bound on the final form width.
            var contentWidth = Math.Max(checkBoxWidth, Math.Max(messageWidth, totalWidth));

            var totalFormWidth = MessageX_Margin + contentWidth + MessageRightCornerX_Margin + formWidthLength;
            if (totalFormWidth < captionWidth)
            {
                totalFormWidth = captionWidth;
            }

            var totalFormHeight = MessageY_Margin + (Math.Max(this.label.Height, this.icon.Height) + Button_Margin) +
                                  this.GetMaximumButtonSize().Height + 16 + formHeightLength;

            if (this.checkBox.Visible)
            {
                totalFormHeight += this.checkBox.Height + Button_Margin;
            }

            // When content would exceed maximumFormHeight, the label alone gives up the overflow.
            // For example, 1000 needed against a 936 cap shrinks the label by 64.
            if (totalFormHeight > this.maximumFormHeight)
            {
                this.label.Height -= totalFormHeight - this.maximumFormHeight;
            }

            var newFormHeight = Math.Min(totalFormHeight, this.maximumFormHeight);
            // Both dimensions are capped at the maxima fixed in the constructor, even when the
            // caption width asked for more.
            var newFormWidth = Math.Min(totalFormWidth, this.maximumFormWidth);

            this.Size = new Size(newFormWidth, newFormHeight);
        }

        /// <summary>
        /// Creates one to three buttons for the requested set and records them in display order.
        /// Unknown values fall back to a single OK button. Where a cancelling button exists, it
        /// becomes CancelButton, so Escape triggers it; for YesNo that is No.
        /// </summary>
        private void AdjustButtons()
        {
            switch (this.messageButtons)
            {
                case MessageBoxButtons.AbortRetryIgnore:
                    var buttonAbort = this.CreateButton(Resources.Abort, Icon_yMargin, Resources.Abort1, DialogResult.Abort);
                    this.buttonList.Add(buttonAbort);
                    var buttonRetry = this.CreateButton(Resources.Retry_J, 5, Resources.RetryText, DialogResult.Retry);
                    this.buttonList.Add(buttonRetry);
                    var buttonIgnore = this.CreateButton(Resources.Ignore, 6, Resources.Ignore1, DialogResult.Ignore);
                    this.buttonList.Add(buttonIgnore);
                    break;
                case MessageBoxButtons.OKCancel:
                    var buttonOk1 = this.CreateButton(Resources.OkText, Icon_yMargin, Resources.OkText1, DialogResult.OK);
                    this.buttonList.Add(buttonOk1);
                    var buttonCancel = this.CreateButton(Resources.Cancel, 5, Resources.Cancel1, DialogResult.Cancel);
                    this.buttonList.Add(buttonCancel);
                    this.CancelButton = buttonCancel;
                    break;
                case MessageBoxButtons.RetryCancel:
                    var buttonRetry1 = this.CreateButton(Resources.Retry_J, Icon_yMargin, Resources.RetryText, DialogResult.Retry);
                    this.buttonList.Add(buttonRetry1);
                    var buttonCancel1 = this.CreateButton(Resources.Cancel, 5, Resources.Cancel1, DialogResult.Cancel);
                    this.buttonList.Add(buttonCancel1);
                    this.CancelButton = buttonCancel1;
                    break;
                case MessageBoxButtons.YesNo:
                    var buttonYes = this.CreateButton(Resources.Yes, Icon_yMargin, Resources.YesNoCancel, DialogResult.Yes);
                    this.buttonList.Add(buttonYes);
                    var buttonNo = this.CreateButton(Resources.No, 5, Resources.No1, DialogResult.No);
                    this.buttonList.Add(buttonNo);
                    this.CancelButton = buttonNo;
                    break;
                case MessageBoxButtons.YesNoCancel:
                    var buttonYes1 = this.CreateButton(Resources.Yes, Icon_yMargin, Resources.YesNoCancel, DialogResult.Yes);
                    var buttonNo1 = this.CreateButton(Resources.No, 5, Resources.No1, DialogResult.No);
                    var buttonCancel2 = this.CreateButton(Resources.Cancel, 6, Resources.Cancel1, DialogResult.Cancel);
                    this.CancelButton = buttonCancel2;
                    this.buttonList.Add(buttonYes1);
                    this.buttonList.Add(buttonNo1);
                    this.buttonList.Add(buttonCancel2);
                    break;
                default:
                    var okCancelButton = this.CreateButton(Resources.OkText, Icon_yMargin, Resources.OkText1, DialogResult.OK);
                    this.buttonList.Add(okCancelButton);
                    break;
            }

            // The default button becomes AcceptButton, so Enter triggers it. A request beyond the
            // number of buttons falls back to the highest one present: Button3 with two buttons
            // picks the second.
            switch (this.messageDefaultButton)
            {
                case MessageBoxDefaultButton.Button1:
                    if (this.buttonList.Count > 0)
                    {
                        this.AcceptButton = this.buttonList[0];
                    }
                    break;
                case MessageBoxDefaultButton.Button2:
                    if (this.buttonList.Count > 1)
                    {
                        this.AcceptButton = this.buttonList[1];
                    }
                    else if (this.buttonList.Count > 0)
                    {
                        this.AcceptButton = this.buttonList[0];
                    }
                    break;
                case MessageBoxDefaultButton.Button3:
                    if (this.buttonList.Count > 2)
                    {
                        this.AcceptButton = this.buttonList[2];
                    }
                    else if (this.buttonList.Count > 1)
                    {
                        this.AcceptButton = this.buttonList[1];
                    }
                    else if (this.buttonList.Count > 0)
                    {
                        this.AcceptButton = this.buttonList[0];
                    }
                    break;
            }

            // Buttons join the bottom panel only after the defaults are assigned. Their order in
            // the panel is the order used by the Ctrl+C copy.
            foreach (var button in this.buttonList)
            {
                this.panel.Controls.Add(button);
            }
        }

        /// <summary>
        /// Tab indices 4, 5 and 6 are passed in by AdjustButtons. The size given here is later
        /// replaced in SetPositionsOfControls.
        /// </summary>
        private Button CreateButton(string name, int tabIndex, string text, DialogResult dialogResult)
        {
            return new Button()
            {
                Name = name,
                Size = this.GetMaximumButtonSize(),
                TabIndex = tabIndex,
                Text = text,
                DialogResult = dialogResult,
                UseVisualStyleBackColor = true
            };
        }

        /// <summary>
        /// Buttons are disposed explicitly from buttonList when disposing is true, and then the
        /// base form disposes itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var button in this.buttonList)
                {
                    button.Dispose();
                }

                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Reads the non-client metrics through SystemParametersInfo and builds a font from the
        /// caption font. It returns null when the call reports failure or throws, and the caller
        /// then supplies the fallback.
        /// </summary>
        private static Font GetMessageBoxFontSize()
        {
            var nCM = new NONCLIENTMETRICS();
            // cbSize must hold the structure's marshalled size before the call, as
            // SPI_GETNONCLIENTMETRICS requires.
            nCM.cbSize = Marshal.SizeOf(typeof(NONCLIENTMETRICS));
            try
            {
                if (User32Dll.SystemParametersInfo(
                    SystemParametersInfo.SPI_GETNONCLIENTMETRICS,
                    nCM.cbSize, ref nCM, 0))
                {
                    return Font.FromLogFont(nCM.lfCaptionFont);
                }

                Marshal.GetLastWin32Error();
                return null;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Same query as GetMessageBoxFontSize, but it builds the font from the message font, used
        /// for the body text and buttons. It also returns null on failure.
        /// </summary>
        private static Font GetMessageBoxFont()
        {
            var nCM = new NONCLIENTMETRICS();
            nCM.cbSize = Marshal.SizeOf(typeof(NONCLIENTMETRICS));
            try
            {
                if (User32Dll.SystemParametersInfo(
                    SystemParametersInfo.SPI_GETNONCLIENTMETRICS,
                    nCM.cbSize, ref nCM, 0))
                {
                    return Font.FromLogFont(nCM.lfMessageFont);
                }

                Marshal.GetLastWin32Error();
                return null;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Creates the child controls with placeholder sizes and positions; OnLoad replaces them.
        /// The form is a fixed, always-on-top dialog centered on the screen, with no control box
        /// and no taskbar entry. The button panel is docked to the bottom.
        /// </summary>
        private void InitializeComponent()
        {
            this.checkBox = new CheckBox();
            this.label = new Label();
            this.icon = new Panel();
            this.panel = new Panel();
            this.SuspendLayout();

            this.checkBox.AutoSize = true;
            this.checkBox.Location = new Point(16, 101);
            this.checkBox.Name = "checkBox";
            this.checkBox.Size = new Size(117, 17);
            this.checkBox.TabIndex = 2;
            this.checkBox.Text = Resources.CheckboxText;
            this.checkBox.UseVisualStyleBackColor = true;

            this.label.Location = new Point(54, 16);
            this.label.Name = "label";
            this.label.Size = new Size(206, 61);
            this.label.TabIndex = 1;

            this.icon.Location = new Point(16, 16);
            this.icon.Name = "icon";
            this.icon.Size = new Size(32, 32);
            this.icon.TabIndex = 3;

            this.panel.BackColor = SystemColors.ControlLightLight;
            this.panel.Dock = DockStyle.Bottom;
            this.panel.Location = new Point(0, 133);
            this.panel.Name = "panel";
            this.panel.Size = new Size(284, 71);
            this.panel.TabIndex = 0;

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ControlLightLight;
            this.ClientSize = new Size(284, 204);
            this.ControlBox = false;
            this.Controls.Add(this.panel);
            this.Controls.Add(this.icon);
            this.Controls.Add(this.label);
            this.Controls.Add(this.checkBox);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MessageBoxForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "MessageBoxForm";
            this.ResumeLayout(false);
            this.TopMost = true;
            this.PerformLayout();
        }
    }
}

/*
 * Shows a message box as an Ookii task dialog built from WinForms button and icon values. When a
 * file path is given, it also adds a report hyperlink and a verification checkbox. Two static
 * helpers translate the button set and the icon. The pressed button is cast back to DialogResult
 * and returned together with the checkbox state. Clicking the link passes its target to
 * Utils.ExecuteFile.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Ookii.Dialogs.WinForms;
using Talnelio.Common;
using Talnelio.Common.MessageBoxes;

namespace Talnelio.DE2.MessageBoxes
{
    public class OoKiiMessageBoxManager: IOoKiiMessageBoxManager
    {
        public MessageBoxResult HyperLinkMessageBoxShow(string message, string caption, MessageBoxButtons buttons,
            MessageBoxIcon messageBoxIcon, string filePath)

        {
            using (var taskDialog = new TaskDialog())
            {
                taskDialog.WindowTitle = caption;
                taskDialog.MainInstruction = message;
                taskDialog.CustomMainIcon = GetMessageBoxIcon(messageBoxIcon);

                // Only a non-blank path adds the link, the checkbox and hyperlink handling;
                // otherwise the dialog shows just the instruction and buttons.
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    // The href holds the path itself, so the click handler receives it unchanged
                    // as e.Href.
                    taskDialog.Content = $"Deployment <a href=\"{filePath}\">Report</a>";
                    taskDialog.VerificationText = "Migrate Security Later";
                    taskDialog.EnableHyperlinks = true;
                }

                foreach (var i in GetButtons(buttons))
                {
                    taskDialog.Buttons.Add(new TaskDialogButton(i));
                }
                // The handler is attached before ShowDialog so that link clicks made while the
                // dialog is open are handled.
                taskDialog.HyperlinkClicked += TaskDialog_HyperLinkClicked;
                var result = taskDialog.ShowDialog();

                // The numeric value of the pressed ButtonType is reinterpreted as a DialogResult,
                // and the checkbox state is read after the dialog has closed.
                return new MessageBoxResult(){DialogResult = (DialogResult)result.ButtonType,
                    MigrateLaterChecked = taskDialog.IsVerificationChecked};
            }
        }

        /// <summary>
        /// Buttons are returned in display order. AbortRetryIgnore yields only Retry, and any value
        /// not listed yields an empty list.
        /// </summary>
        private static IEnumerable<ButtonType> GetButtons(MessageBoxButtons buttons)
        {
            var values = new List<ButtonType>();

            switch (buttons)
            {
                case MessageBoxButtons.YesNo:
                    values.Add(ButtonType.Yes);
                    values.Add(ButtonType.No);
                    break;

                case MessageBoxButtons.OK:
                    values.Add(ButtonType.Ok);
                    break;

                case MessageBoxButtons.OKCancel:
                    values.Add(ButtonType.Ok);
                    values.Add(ButtonType.Cancel);
                    break;

                case MessageBoxButtons.AbortRetryIgnore:
                    values.Add(ButtonType.Retry);
                    break;

                case MessageBoxButtons.YesNoCancel:
                    values.Add(ButtonType.Yes);
                    values.Add(ButtonType.No);
                    values.Add(ButtonType.Cancel);
                    break;

                case MessageBoxButtons.RetryCancel:
                    values.Add(ButtonType.Retry);
                    values.Add(ButtonType.Cancel);
                    break;

                default:
                    break;
            }

            return values;
        }

        /// <summary>
        /// Information, Error, Stop and Warning share values with Asterisk, Hand and Exclamation,
        /// so they hit the same cases. None and any other value return null, which leaves no custom
        /// icon.
        /// </summary>
        private static Icon GetMessageBoxIcon(MessageBoxIcon messageBoxIcon)
        {
            switch (messageBoxIcon)
            {
                case MessageBoxIcon.Asterisk:
                    return SystemIcons.Information;
                case MessageBoxIcon.Hand:
                    return SystemIcons.Hand;
                case MessageBoxIcon.Question:
                    return SystemIcons.Question;
                case MessageBoxIcon.Exclamation:
                    return SystemIcons.Exclamation;
            }

            return null;
        }

        /// <summary>
        /// Passes the clicked link target, the report path, to Utils.ExecuteFile.
        /// </summary>
        private static void TaskDialog_HyperLinkClicked(object sender, HyperlinkClickedEventArgs e)
        {
            Utils.ExecuteFile(e.Href, true);
        }
    }
}

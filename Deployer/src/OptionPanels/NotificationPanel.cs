/*
 * Options panel for the notification email address and four flags choosing which migration events
 * send mail, copied to and from the shared Options store. ReadSettings fills the controls at
 * construction, SaveSettings writes them back, and ResetSettings clears only the controls. Each
 * check box's CheckedChanged handler refuses a tick while the To box is empty: it shows a message
 * and unchecks the box. Unchecking raises CheckedChanged again, but that second call sees Checked
 * false and does nothing.
 */
using System;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.MessageBoxes;

namespace Talnelio.DE2.OptionPanels
{
    public partial class NotificationPanel : UserControl, IOptionPanel
    {
        public NotificationPanel()
        {
            InitializeComponent();
            ReadSettings();
        }


        public void ReadSettings()
        {
            // The address is loaded before the flags because setting Checked fires the handlers,
            // which test this text. If the stored address is empty but a flag is true, the message
            // appears during construction and that flag is cleared.
            textBoxMailTo.Text = Options.OptionNotificationEmailId;
            checkBoxCommitReportNotification.Checked = Options.OptionSendCommitReportEmailNotification;
            checkBoxScheduleCommitFinished.Checked = Options.OptionSendScheduleCommitFinishedEmailNotification;
            checkBoxScheduleCommitStarted.Checked = Options.OptionSendScheduleCommitStartedEmailNotification;
            checkBoxScheduleAddedNotification.Checked = Options.OptionSendScheduleCommitAddedEmailNotification;
        }
        
        public void ResetSettings()
        {
            checkBoxCommitReportNotification.Checked = false;
            checkBoxScheduleCommitFinished.Checked = false;
            checkBoxScheduleCommitStarted.Checked = false;
            checkBoxScheduleAddedNotification.Checked = false;
            textBoxMailTo.Text = "";
        }

        /// <summary>
        /// Always returns true; the address is neither validated nor compared with the flags here.
        /// </summary>
        public bool SaveSettings()
        {
            Options.OptionNotificationEmailId = textBoxMailTo.Text;

            Options.OptionSendCommitReportEmailNotification = checkBoxCommitReportNotification.Checked;
            Options.OptionSendScheduleCommitFinishedEmailNotification = checkBoxScheduleCommitFinished.Checked;
            Options.OptionSendScheduleCommitStartedEmailNotification = checkBoxScheduleCommitStarted.Checked;
            Options.OptionSendScheduleCommitAddedEmailNotification = checkBoxScheduleAddedNotification.Checked;

            return true;
        }


        /// <summary>
        /// Handles the Migration Report box. Only a null or empty address is refused, so a single
        /// space counts as an address and the tick stays.
        /// </summary>
        private void checkBoxSend_CheckedChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(textBoxMailTo.Text) && checkBoxCommitReportNotification.Checked == true)
            {
                MessageBoxManager.Instance.Show(this, "Please provide To : email address first to check this", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                checkBoxCommitReportNotification.Checked = false;
            }
        }

        /// <summary>
        /// Runs only when the mouse pointer leaves the box, not on typing or saving.
        /// </summary>
        private void textBoxMailTo_MouseLeave(object sender, EventArgs e)
        {
            EmailHelper.ToEmailIdValidate(textBoxMailTo.Text);
        }

        /// <summary>
        /// Same empty-address rule as checkBoxSend_CheckedChanged, applied to the
        /// Added/Updated/Deleted box.
        /// </summary>
        private void checkBoxScheduleAddedNotification_CheckedChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(textBoxMailTo.Text) && checkBoxScheduleAddedNotification.Checked == true)
            {
                MessageBoxManager.Instance.Show(this, "Please provide To : email address first to check this", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                checkBoxScheduleAddedNotification.Checked = false;
            }
        }

        /// <summary>
        /// Same rule for the Started box.
        /// </summary>
        private void checkBoxScheduleCommitStarted_CheckedChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(textBoxMailTo.Text) && checkBoxScheduleCommitStarted.Checked == true)
            {
                MessageBoxManager.Instance.Show(this, "Please provide To : email address first to check this", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                checkBoxScheduleCommitStarted.Checked = false;
            }
        }

        /// <summary>
        /// Same rule for the Finished box.
        /// </summary>
        private void checkBoxScheduleCommitFinished_CheckedChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(textBoxMailTo.Text) && checkBoxScheduleCommitFinished.Checked == true)
            {
                MessageBoxManager.Instance.Show(this, "Please provide To : email address first to check this", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                checkBoxScheduleCommitFinished.Checked = false;
            }
        }
    }
}

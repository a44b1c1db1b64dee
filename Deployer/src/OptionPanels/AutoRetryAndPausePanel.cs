/*
 * Loads the retry and auto-pause settings from Options into the panel's controls and writes them
 * back. ReadSettings runs when the panel is built, SaveSettings stores the control values, and
 * ResetSettings clears the controls without touching Options. Each checkbox's CheckedChanged
 * handler keeps its two inputs enabled only while the box is ticked, so the inputs start disabled
 * and are switched on from the stored flags.
 */
using System;
using System.Windows.Forms;
using Talnelio.Common;

namespace Talnelio.DE2.OptionPanels
{
    public partial class AutoRetryAndPausePanel : UserControl, IOptionPanel
    {
        public AutoRetryAndPausePanel()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it writes into the controls that call
            // creates; ticking a checkbox here also raises its CheckedChanged handler.
            ReadSettings();
        }

        public void ReadSettings()
        {
            // All four inputs start disabled; the flag checks below re-enable only the pair whose
            // option is on.
            pauseTimePicker.Enabled = false;
            ResumeTimePicker.Enabled = false;
            retryAfterSeconds.Enabled = false;
            retryTimes.Enabled = false;

            retryAfterSeconds.Text = Options.OptionRetrySecond.ToString();
            retryTimes.Text = Options.OptionRetryTimes.ToString();


            if (!string.IsNullOrEmpty(Options.OptionPauseTime))
            {
                // Times are stored as picker text such as "14:25"; Convert.ToDateTime reads a
                // time-only string as that time on the current date, and the HH:mm pickers show
                // only hour and minute.
                pauseTimePicker.Value = Convert.ToDateTime(Options.OptionPauseTime);
            }
            if (!string.IsNullOrEmpty(Options.OptionResumeTime))
            {
                ResumeTimePicker.Value = Convert.ToDateTime(Options.OptionResumeTime);
            }


            if (Options.OptionUseAutoPauseAndResume)
            {
                chkUseAutoPause.Checked = true;
                pauseTimePicker.Enabled = true;
                ResumeTimePicker.Enabled = true;
            }
            if (Options.OptionUseRetryOption)
            {
                chkRetryOption.Checked = true;
                retryAfterSeconds.Enabled = true;
                retryTimes.Enabled = true;
            }
        }

        public void ResetSettings()
        {
            chkRetryOption.Checked = false;
            chkUseAutoPause.Checked = false;

            // Only the controls are cleared; Options keeps its values until SaveSettings runs.
            retryAfterSeconds.Value = 0;
            retryAfterSeconds.Enabled = false;
            retryTimes.Value = 0;
            retryTimes.Enabled = false;
            pauseTimePicker.Enabled = false;
            ResumeTimePicker.Enabled = false;
        }

        public bool SaveSettings()
        {
            // Convert.ToInt32 would throw on an empty string, so an emptied box is written back as
            // "0" before it is parsed.
            if (string.IsNullOrEmpty(retryAfterSeconds.Text))
            {
                retryAfterSeconds.Text = "0";
            }
            if (string.IsNullOrEmpty(retryTimes.Text))
            {
                retryTimes.Text = "0";
            }

            Options.OptionRetrySecond = Convert.ToInt32(retryAfterSeconds.Text);
            Options.OptionRetryTimes = Convert.ToInt32(retryTimes.Text);
            // Saved as the HH:mm display text, which is the form ReadSettings parses back.
            Options.OptionPauseTime = pauseTimePicker.Text;
            Options.OptionResumeTime = ResumeTimePicker.Text;
            Options.OptionUseAutoPauseAndResume = chkUseAutoPause.Checked;
            Options.OptionUseRetryOption = chkRetryOption.Checked;

            return true;
        }

        private void retryAfterSeconds_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = !char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar);
        }

        private void retryTimes_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = !char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar);

        }

        private void chkRetryOption_CheckedChanged(object sender, EventArgs e)
        {
            // The net effect is Enabled equal to Checked: ticking enables both inputs and
            // unticking disables them.
            retryAfterSeconds.Enabled = true;
            retryTimes.Enabled = true;
            if (!chkRetryOption.Checked)
            {
                retryAfterSeconds.Enabled = false;
                retryTimes.Enabled = false;
            }
            
        }

        private void chkUseAutoPause_CheckedChanged(object sender, EventArgs e)
        {
            pauseTimePicker.Enabled = true;
            ResumeTimePicker.Enabled = true;
            if (!chkUseAutoPause.Checked)
            {
                pauseTimePicker.Enabled = false;
                ResumeTimePicker.Enabled = false;
            }
        }

        private void retryAfterSeconds_KeyUp(object sender, KeyEventArgs e)
        {
            if (retryAfterSeconds.Value > retryAfterSeconds.Maximum)
            {
                // The designer sets this Maximum to 1440.
                retryAfterSeconds.Value = retryAfterSeconds.Maximum;
            }
        }

        private void retryTimes_KeyUp(object sender, KeyEventArgs e)
        {
            if (retryTimes.Value > retryTimes.Maximum)
            {
                // The designer sets this Maximum to 9.
                retryTimes.Value = retryTimes.Maximum;
            }
        }
    }
}

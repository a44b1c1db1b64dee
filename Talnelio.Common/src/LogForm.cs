/*
 * Shows Log entries live in a filtered virtual list view. OnLogEntryAdded only appends each entry
 * to a locked buffer. A 500 ms UI timer drains that buffer, keeps entries that pass the level
 * filter, formats them into string rows, adds the rows to the view and drops the oldest past the
 * maximum. Showing the form subscribes to Log and enables the timer. The Close button and the
 * Closed event unsubscribe and disable it. Close hides the form so it can be shown again.
 */
namespace Talnelio.Common 
{
    using System.Collections.Generic;
    using System.Windows.Forms;

    using System;

    using Common;
    using Common.Branding;
    using Talnelio.Common.Windows;

    /// <summary>
    /// A form of logging events
    /// </summary>
    public partial class LogForm : Form
    {
        /// <summary>
        /// Rows in insertion order, oldest first. The same array instances go to the list view, so
        /// RemoveItem receives the reference that was added.
        /// </summary>
        private readonly List<string[]> logEntries = new List<string[]>();
        /// <summary>
        /// Filled by the event handler and drained by the timer tick; the list itself is the lock
        /// object.
        /// </summary>
        private readonly List<LogArgs> newArguments = new List<LogArgs>();

        private readonly string projectPath;
        private int maximumLogEntries;

        /// <summary>
        /// Initializes a new instance of the LogForm class.
        /// </summary>
        /// <param name="projectPath">path to the project path</param>
        public LogForm(string projectPath)
        {
            this.InitializeComponent();
            // The view stores raw rows; this delegate turns each string[] into a ListViewItem when
            // the view needs it.
            this.listViewLogView.SetCreateListViewItemDelegate(ListView_CreateListViewItem);

            this.comboBoxLogFilter.Items.Add(LogLevel.None);
            this.comboBoxLogFilter.Items.Add(LogLevel.Low);
            this.comboBoxLogFilter.Items.Add(LogLevel.Normal);
            this.comboBoxLogFilter.Items.Add(LogLevel.High);
            this.comboBoxLogFilter.Items.Add(LogLevel.Debug);
            // Selects Debug, the last item added. Recognize compares levels with <=, so how much
            // passes depends on LogLevel's numeric order.
            this.comboBoxLogFilter.SelectedIndex = this.comboBoxLogFilter.Items.Count - 1;

            this.projectPath = projectPath;
            // Starts from the designer value of 100.
            this.maximumLogEntries = (int)this.numericUpDownMaxLogEntries.Value;
        }

        #region Implement
        //=====================================================================

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.logEntries.Clear();
                this.newArguments.Clear();
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Log.LogEntryAdded -= this.OnLogEntryAdded;
            // Entries still buffered stay there until the timer runs again after the next show.
            this.timerUpdateListView.Enabled = false;
            this.Hide();            
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            if (this.Visible)
            {
                Log.LogEntryAdded -= this.OnLogEntryAdded;
                // Removing before adding keeps repeated shows from stacking duplicate handlers.
                Log.LogEntryAdded += this.OnLogEntryAdded;
                this.timerUpdateListView.Enabled = true;
            }
        }

        private void buttonViewPrevLogs_Click(object sender, System.EventArgs e)
        {
            using (ViewLogsForm viewLogsForm = new ViewLogsForm(this.projectPath))
            {
                viewLogsForm.ShowDialog(this);
            }
        }

        private void LogForm_Load(object sender, System.EventArgs e)
        {
            Log.LogEntryAdded += new EventHandler<LogArgs>(this.OnLogEntryAdded);

            this.timerUpdateListView.Enabled = true;
        }

        private void numericUpDownMaxLogEntries_ValueChanged(object sender, System.EventArgs e)
        {
            // The new limit takes effect at the next trim, which happens only when a recognized
            // entry is added.
            this.maximumLogEntries = (int)this.numericUpDownMaxLogEntries.Value;
        }

        private void LogForm_Closed(object sender, System.EventArgs e)
        {
            Log.LogEntryAdded -= new EventHandler<LogArgs>(this.OnLogEntryAdded);
            this.timerUpdateListView.Enabled = false;
        }

        private void OnLogEntryAdded(object sender, LogArgs args)
        {
            lock(this.newArguments)
            {
                // Only buffers the entry; all list view work waits for the UI timer tick.
                this.newArguments.Add(args);
            }
        }

        private void OnTimerUpdateListViewTimerTick(object sender, EventArgs e)
        {
            lock(this.newArguments)
            {
                foreach(LogArgs args in this.newArguments)
                {
                    // The filter is read when the buffer is drained, so changing it affects later
                    // entries only and never re-filters rows already shown.
                    if (this.Recognize(args))
                    {
                        string[] rows = Parse(args);

                        this.logEntries.Add(rows);
                        this.listViewLogView.AddItem(rows);

                        // Lowering the limit from 100 to 40 with 100 rows shown makes the next
                        // added entry bring the count to 101, and 61 oldest rows are removed.
                        while (this.logEntries.Count > this.maximumLogEntries)
                        {
                            this.listViewLogView.RemoveItem(this.logEntries[0]);
                            this.logEntries.RemoveAt(0);
                        }
                    }
                }

                this.newArguments.Clear();
            }
        }

        private static string[] Parse(LogArgs args)
        {
            string text = args.Text;

            try
            {
                // Text "Count {0}" with Args [5] gives "Count 5". If formatting throws, the raw
                // Text is kept.
                text = string.Format(args.Text, args.Args);
            }
            catch
            {
                // Just not very important that arguments is not allowed to be null in Log
            }

            // The order matches the columns Time, Level, Source, Message. The time looks like
            // "13:05:09.1234".
            return new[]
            {
                args.TimeStamp.ToString("HH:mm:ss.ffff"),
                args.Level.ToString(),
                args.Source,
                text
            };
        }

        private static ListViewItem ListView_CreateListViewItem(object item)
        {
            if (item is string[] == false)
            {
                throw new TalnelioException("ListView_CreateListViewItem failed: Not string[]");
            }

            return new ListViewItem(item as string[]);
        }

        private bool Recognize(LogArgs args)
        {
            LogLevel allowedLogLevel = default(LogLevel);            

            // The combo items are LogLevel values, so their displayed text parses back to the
            // enum.
            allowedLogLevel = (LogLevel)Enum.Parse(typeof(LogLevel), this.comboBoxLogFilter.Text);

            // With Normal selected, an entry passes only if its level's numeric value is at most
            // Normal's.
            return args.Level <= allowedLogLevel;
        }
        #endregion
    }

}

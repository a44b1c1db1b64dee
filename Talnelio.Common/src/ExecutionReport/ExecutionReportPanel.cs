/*
 * Shows the entries of an IExecutionReport in a virtual-mode list view, with check boxes that
 * narrow the view to error or warning entries, a button that saves entries to a text file and one
 * that opens them in a separate form. Setting Report subscribes to its Modified event, and each
 * batch of new entries goes through report_Modified on the UI thread. There it is appended to the
 * master list and sorted into the warning and error lists, and the list view's row count is then
 * set from whichever list the check boxes select. Rows are built on demand by
 * ListLogEntries_RetrieveVirtualItem, which reads the same selected list by index, so the lists
 * and check-box state must stay in step. Balloon tooltips can also be attached to controls and are
 * hidden when the control's visibility changes or its form moves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Talnelio.Common.MessageBoxes;
using Talnelio.Common.Windows;

namespace Talnelio.Common.ExecutionReport
{
    /// <summary>
    /// A panel that displays execution logs.
    /// </summary>
    public class ExecutionReportPanel : UserControl
    {
        #region Private Members

        /// <summary>
        /// Holds the row icons; ListLogEntries_RetrieveVirtualItem picks images 1 to 7 from it by
        /// entry type.
        /// </summary>
        private ImageList imageList1;
        private ColumnHeader colTime;
        private ColumnHeader colDescription;
        private Label lblDescription;
        private IContainer components;
        private CheckBox ckOnlyErrors;
        private Button btnSaveToFile;
        /// <summary>
        /// ResetLogEntriesList disposes and replaces this instance on every filter change, so code
        /// must read the field each time rather than keep a reference.
        /// </summary>
        private ListViewVirtualModeFiltered listLogEntries;

        /// <summary>
        /// Only this report has report_Modified attached; the Report setter and Close detach it.
        /// </summary>
        private IExecutionReport report;
        //Log list is holding all log entries for future use.
        //we keep it to let the user also view the messages after the fact.
        private List<IExecutionReportEntry> executionEntriesList = new List<IExecutionReportEntry>();
        //this list will contain the warning log entries.
        private List<IExecutionReportEntry> executionEntriesFilteredList = new List<IExecutionReportEntry>();
        //this list will contain the errors logs
        private List<IExecutionReportEntry> executionEntriesErrorsList = new List<IExecutionReportEntry>();
        /// <summary>
        /// Recreated with each new list view in ResetLogEntriesList; AdjustLayout sizes these
        /// columns, so they must exist before it runs.
        /// </summary>
        private ColumnHeader colEntry;
        private ColumnHeader colMessage;
        private CheckBox ckAutoScroll;
        private Button btnViewExecutionReport;
        private bool autofitcolumns;
        private ToolTip ballonToolTip;
        /// <summary>
        /// When checked, the list shows executionEntriesFilteredList, the warning entries.
        /// </summary>
        private CheckBox ckExceptions;
        // Dictionary to hold all balloon tooltips that were created
        private readonly Dictionary<Control, string> _balloonTooltips = new Dictionary<Control, string>();
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance of the Execution Report Panel.
        /// </summary>
        public ExecutionReportPanel()
        {
            // An ApplicationException raised while the controls are built is caught and ignored,
            // so the constructor still returns.
            try
            {
                InitializeComponent();
            }
            catch (ApplicationException)
            { }
        }

        /// <summary>
        /// Creates a new instace of the Execution Report Panel.
        /// </summary>
        /// <param name="description">description text.</param>
        /// <param name="report">report.</param>
        public ExecutionReportPanel(string description, IExecutionReport report) : this()
        {
            // The description is applied before the report so the layout is in place when entries
            // load; a null report leaves the panel empty and unsubscribed.
            Description = description;
            if (report != null)
                Report = report;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Description text.
        /// </summary>
        public string Description
        {
            set
            {
                // Changing the label text also raises TextChanged, which runs AdjustLayout before
                // SetLayout below.
                lblDescription.Text = value;
                SetLayout();
            }
            get
            {
                return lblDescription.Text;
            }
        }

        /// <summary>
        /// Report.
        /// </summary>
        public IExecutionReport Report
        {
            set
            {
                // Reassigning the same report does nothing, so its entries are not loaded a second
                // time.
                if (this.report == value)
                    return;

                // The lists are replaced with empty ones so RefreshList sees an empty master list
                // and loads every entry of the new report.
                executionEntriesList = new List<IExecutionReportEntry>();
                executionEntriesFilteredList = new List<IExecutionReportEntry>();
                executionEntriesErrorsList = new List<IExecutionReportEntry>();

                // The old report is detached first so it no longer adds entries to this panel.
                if (report != null)
                    report.Modified -= report_Modified;

                report = value;

                if (report != null)
                    report.Modified += report_Modified;

                RefreshList();
            }
            get
            {
                return report;
            }
        }

        /// <summary>
        /// Set auto-fit columns.
        /// </summary>
        public bool AutoFitColumns
        {
            set
            {
                autofitcolumns = value;
                AutoFitExecutionReportColumns();
            }
            get
            {
                return autofitcolumns;
            }
        }
        #endregion

        #region Methods

        #region Preparation

        private void SetLayout()
        {
            if (InvokeRequired)
            {
                // Off the UI thread the work is posted to RefreshList, which calls SetLayout again
                // on the UI thread.
                BeginInvoke(new MethodInvoker(RefreshList));    // careful. recursive call...
                return;
            }
            else
            {
            // Keeps the auto-scroll check box level with the Only Errors check box.
            ckAutoScroll.Top = ckOnlyErrors.Top;
            }
            
            // Puts the save button 8 pixels above the panel's bottom edge; AdjustLayout then sizes
            // the list to end above this button.
            btnSaveToFile.Top = this.Height - btnSaveToFile.Height - 8;
        }
        /// <summary>
        /// This method is called to set the new report 
        /// (the view will be updated automatically).
        /// </summary>
        private void RefreshList()
        {
            // Posts itself to the UI thread because it touches controls and the entry lists.
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(RefreshList));
                return;
            }

            SetLayout();

            // Without a report only the layout is updated.
            if (report == null)
                return;

            if (report.Entries.Count > 0)
            {
                // Clears the Only Errors filter; if it was checked, its CheckedChanged handler
                // rebuilds the list view.
                ShowErrorsOnly = false;

                // Entries are loaded here only when the master list is empty, as after a report
                // change; otherwise they have already arrived through Modified. A copy of Entries
                // is passed as one batch.
                if (executionEntriesList.Count == 0)
                    report_Modified(this, new ExecutionReportEventArgs(
                                              new List<IExecutionReportEntry>(report.Entries)));
            }
        }
        #endregion

        #region Events

        #region New Events Handling
        /// <summary>
        /// This event handling method is responsible to add all newly added log entries to the list
        /// (if required) and adjusting the items display.
        /// </summary>
        private void report_Modified(object sender, ExecutionReportEventArgs e)
        {
        // A batch with no entry list, or a panel being disposed, is ignored.
        if (e.Entries == null)
            return;
        if (Disposing)
            return;
        if (InvokeRequired)            // is an asynchronous event, therefore we need to invoke this event on the panel's thread. 
                {
            // Reposts the same sender and arguments to the panel's thread; the handler runs again
            // there and passes this check.
            BeginInvoke(new EventHandler<ExecutionReportEventArgs>(report_Modified), new object[] { sender, e });
                    return;
                }

                // We need to check if the event was thrown in a different thread than the one of the potentially affected ListView and if so, invoke the state change notification in the other thread.
                if (listLogEntries.InvokeRequired)
                {
                    // The list view is tested separately, so the entries are added only on the
                    // list view's own thread.
                    listLogEntries.BeginInvoke(
                    new EventHandler<ExecutionReportEventArgs>(report_Modified),
                    new object[] { sender, e });
                    return;
                }


            //Prepare log entries and sorth them accordingly
                foreach (ExecutionReportEntry entry in e.Entries)
                {
                    executionEntriesList.Add(entry);  // all entries will be stored at executionEntriesList

                    if (entry.EntryType == ExecutionReportEntryType.Warning)
                        executionEntriesFilteredList.Add(entry);
                    else if (entry.EntryType != ExecutionReportEntryType.Info
                        && entry.EntryType != ExecutionReportEntryType.Pause
                        && entry.EntryType != ExecutionReportEntryType.Resume
                        && entry.EntryType != ExecutionReportEntryType.Success)
                        executionEntriesErrorsList.Add(entry);
                }

                // this is to also allow to view all list content since opening.
                if (ckOnlyErrors.Checked)
                    listLogEntries.VirtualListSize = executionEntriesErrorsList.Count;
                else if (ckExceptions.Checked)
                    listLogEntries.VirtualListSize = executionEntriesFilteredList.Count;
                else
                    listLogEntries.VirtualListSize = executionEntriesList.Count;

                // Scrolls to the last row of the selected list; its index is Count - 1, matching
                // the VirtualListSize just set, and reading Items on a virtual list raises
                // RetrieveVirtualItem for that row.
                if (ckAutoScroll.Checked)
                {
                    if (ckOnlyErrors.Checked)
                    {
                        // this is just to make sure that last item is being selected.
                        if (executionEntriesErrorsList.Count > 0)
                            listLogEntries.Items[executionEntriesErrorsList.Count - 1].EnsureVisible();
                    }
                    else if (ckExceptions.Checked)
                    {
                        if (executionEntriesFilteredList.Count > 0)
                            listLogEntries.Items[executionEntriesFilteredList.Count - 1].EnsureVisible();
                    }
                    else if (executionEntriesList.Count > 0)
                        listLogEntries.Items[executionEntriesList.Count - 1].EnsureVisible();
            }
            }
        #endregion

        #region Controls Events
        /// <summary>
        /// Close underlying report.
        /// </summary>
        public void Close()
        {
            // Only detaches from the report; the report reference and loaded entries are kept, so
            // the rows stay visible.
            if (report != null)
                report.Modified -= report_Modified;
        }

        /// <summary>
        /// Dispose the other components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Detaches from the report and releases the balloon tooltip, which is created outside
            // the components container.
            if (disposing)
            {
                if (report != null)
                    report.Modified -= report_Modified;
                _balloonTooltips.Clear();
                if (this.ballonToolTip != null)
                    ballonToolTip.Dispose();
                if(components != null)
                components.Dispose();
                
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer generated code.
        /// Initialize components.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExecutionReportPanel));
            this.imageList1 = new ImageList(this.components);
            this.colTime = new ColumnHeader();
            this.colDescription = new ColumnHeader();
            this.lblDescription = new Label();
            this.ckOnlyErrors = new CheckBox();
            this.btnSaveToFile = new Button();
            this.ckAutoScroll = new CheckBox();
            this.btnViewExecutionReport = new Button();
            this.ckExceptions = new CheckBox();
            this.listLogEntries = new ListViewVirtualModeFiltered();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Fuchsia;
            this.imageList1.Images.SetKeyName(0, "");
            this.imageList1.Images.SetKeyName(1, "");
            this.imageList1.Images.SetKeyName(2, "");
            this.imageList1.Images.SetKeyName(3, "");
            this.imageList1.Images.SetKeyName(4, "");
            this.imageList1.Images.SetKeyName(5, "");
            this.imageList1.Images.SetKeyName(6, "");
            this.imageList1.Images.SetKeyName(7, "");
            // 
            // colTime
            // 
            this.colTime.Text = Resources.ExecutionReportTimeColumnLabel;
            this.colTime.Width = 83;
            // 
            // colDescription
            // 
            this.colDescription.Text = Resources.ExecutionReportDescriptionColumnLabel;
            this.colDescription.Width = 356;
            // 
            // lblDescription
            // 
            this.lblDescription.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.lblDescription.Location = new System.Drawing.Point(8, 8);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(433, 32);
            this.lblDescription.TabIndex = 0;
            this.lblDescription.Text = "Description label";
            this.lblDescription.TextChanged += new System.EventHandler(this.lblDescription_TextChanged);
            // 
            // ckOnlyErrors
            // 
            this.ckOnlyErrors.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.ckOnlyErrors.AutoSize = true;
            this.ckOnlyErrors.Location = new System.Drawing.Point(8, 276);
            this.ckOnlyErrors.Name = "ckOnlyErrors";
            this.ckOnlyErrors.Size = new System.Drawing.Size(75, 17);
            this.ckOnlyErrors.TabIndex = 2;
            this.ckOnlyErrors.Text = "Only Errors";
            this.ckOnlyErrors.CheckedChanged += new System.EventHandler(this.ckOnlyErrors_CheckedChanged);
            // 
            // btnSaveToFile
            // 
            this.btnSaveToFile.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnSaveToFile.FlatStyle = FlatStyle.System;
            this.btnSaveToFile.Location = new System.Drawing.Point(353, 272);
            this.btnSaveToFile.Name = "btnSaveToFile";
            this.btnSaveToFile.Size = new System.Drawing.Size(88, 23);
            this.btnSaveToFile.TabIndex = 5;
            this.btnSaveToFile.Text = "Save to File";
            this.btnSaveToFile.Click += new System.EventHandler(this.btnSaveExecutionReport_Click);
            // 
            // ckAutoScroll
            // 
            this.ckAutoScroll.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.ckAutoScroll.AutoSize = true;
            this.ckAutoScroll.Checked = true;
            this.ckAutoScroll.CheckState = CheckState.Checked;
            this.ckAutoScroll.Location = new System.Drawing.Point(185, 276);
            this.ckAutoScroll.Name = "ckAutoScroll";
            this.ckAutoScroll.Size = new System.Drawing.Size(75, 17);
            this.ckAutoScroll.TabIndex = 3;
            this.ckAutoScroll.Text = "Show New Items";
            // 
            // btnViewExecutionReport
            // 
            this.btnViewExecutionReport.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnViewExecutionReport.Location = new System.Drawing.Point(259, 272);
            this.btnViewExecutionReport.Name = "btnViewExecutionReport";
            this.btnViewExecutionReport.Size = new System.Drawing.Size(88, 23);
            this.btnViewExecutionReport.TabIndex = 4;
            this.btnViewExecutionReport.Text = "View";
            this.btnViewExecutionReport.UseVisualStyleBackColor = true;
            this.btnViewExecutionReport.Click += new System.EventHandler(this.btnViewExecutionReport_Click);
            // 
            // ckExceptions
            // 
            this.ckExceptions.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.ckExceptions.AutoSize = true;
            this.ckExceptions.Location = new System.Drawing.Point(88, 276);
            this.ckExceptions.Name = "ckExceptions";
            this.ckExceptions.Size = new System.Drawing.Size(105, 17);
            this.ckExceptions.TabIndex = 6;
            this.ckExceptions.Text = "Exceptions";
            this.ckExceptions.CheckedChanged += new System.EventHandler(this.ckExceptions_CheckedChanged);
            // 
            // listLogEntries
            // 
            this.listLogEntries.AllFilteredItems = ((System.Collections.ICollection)(resources.GetObject("listLogEntries.AllFilteredItems")));
            this.listLogEntries.AllItems = ((System.Collections.ICollection)(resources.GetObject("listLogEntries.AllItems")));
            this.listLogEntries.FilteringDelay = 100;
            this.listLogEntries.FilterText = "";
            this.listLogEntries.HideSelection = false;
            this.listLogEntries.Location = new System.Drawing.Point(0, 0);
            this.listLogEntries.Name = "listLogEntries";
            this.listLogEntries.Size = new System.Drawing.Size(121, 97);
            this.listLogEntries.TabIndex = 7;
            this.listLogEntries.UseCompatibleStateImageBehavior = false;
            // 
            // ExecutionReportPanel
            // 
            this.Controls.Add(this.ckExceptions);
            this.Controls.Add(this.btnViewExecutionReport);
            this.Controls.Add(this.ckAutoScroll);
            this.Controls.Add(this.listLogEntries);
            this.Controls.Add(this.btnSaveToFile);
            this.Controls.Add(this.ckOnlyErrors);
            this.Controls.Add(this.lblDescription);
            this.Name = "ExecutionReportPanel";
            this.Size = new System.Drawing.Size(449, 302);
            this.Resize += new System.EventHandler(this.ExecutionReportPanel_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();

            ResetLogEntriesList();
        }

        /// <summary>
        /// Relays out the panel whenever the description changes, including through the Description
        /// property.
        /// </summary>
        private void lblDescription_TextChanged(object sender, EventArgs e)
        {
            AdjustLayout();
        }

        /// <summary>
        /// Recreates the log entries list and sizes it according to the selected filter.
        /// </summary>
        private void ResetLogEntriesList()
        {
            // The old list view's handler is detached and the control disposed before replacing
            // it, so it no longer requests rows.
            listLogEntries.RetrieveVirtualItem -= ListLogEntries_RetrieveVirtualItem;
            listLogEntries.Dispose();
            listLogEntries = new ListViewVirtualModeFiltered();
            listLogEntries.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            // New column headers are needed because the old ones belonged to the disposed list
            // view.
            colEntry = new ColumnHeader()
            {
                Text = Resources.ExecutionReportTimeColumnLabel
            };
            colMessage = new ColumnHeader()
            {
                Text = Resources.ExecutionReportDescriptionColumnLabel
            };
            listLogEntries.Columns.AddRange(new ColumnHeader[] { colEntry, colMessage });

            listLogEntries.FullRowSelect = true;
            listLogEntries.MultiSelect = false;
            listLogEntries.Name = "listLogEntries";
            listLogEntries.TabIndex = 6;
            listLogEntries.UseCompatibleStateImageBehavior = false;
            listLogEntries.View = View.Details;
            listLogEntries.SmallImageList = imageList1;
            // In virtual mode no rows are stored; the size starts at 0 until the handler below is
            // attached.
            listLogEntries.VirtualMode = true;
            listLogEntries.VirtualListSize = 0;

            // Runs before the control is added and needs colEntry and colMessage assigned just
            // above.
            AdjustLayout();
            Controls.Add(listLogEntries);

            listLogEntries.RetrieveVirtualItem += new RetrieveVirtualItemEventHandler(ListLogEntries_RetrieveVirtualItem);

            // The row count comes from the list selected by the check boxes, so a filter change
            // applies to entries already loaded. Example: 10 entries with 2 errors give 2 rows
            // when Only Errors is checked.
            if (ckOnlyErrors.Checked)
                listLogEntries.VirtualListSize = executionEntriesErrorsList.Count;
            else if (ckExceptions.Checked)
                listLogEntries.VirtualListSize = executionEntriesFilteredList.Count;
            else
                listLogEntries.VirtualListSize = executionEntriesList.Count;
        }

        /// <summary>
        /// Places the description label and the log entries list and sizes the columns.
        /// </summary>
        private void AdjustLayout()
        {
            // The list is 18 pixels narrower than the panel and the message column fills what
            // remains after the 77-pixel entry column and 24 more pixels. Example: a 449-wide
            // panel gives a 431-wide list and a 330-wide message column.
            colEntry.Width = 77;
            listLogEntries.Size = new System.Drawing.Size(this.Size.Width - 18, this.Height - btnSaveToFile.Height - 10);
            colMessage.Width = listLogEntries.Width - colEntry.Width - 24;
            // Only the X position of 8 lasts; Top is set again below.
            listLogEntries.Location = new System.Drawing.Point(8, lblDescription.Bottom + 20);

            // An empty or whitespace-only description hides the label and moves the list up to 12.
            if (lblDescription.Text != null && lblDescription.Text.Trim().Length > 0)
            {
                lblDescription.Top = 12;
                lblDescription.Visible = true;
                listLogEntries.Top = lblDescription.Bottom;
            }
            else
            {
                lblDescription.Visible = false;
                listLogEntries.Top = 12;
            }

            // Ends the list 8 pixels above the save button. Example: panel height 302 and button
            // height 23 put the button at 271, so a list at Top 12 is 251 high.
            listLogEntries.Height = btnSaveToFile.Top - listLogEntries.Top - 8;
        }

        /// <summary>
        /// Changes the data in the retrieved list item.
        /// </summary>
        void ListLogEntries_RetrieveVirtualItem
            (object sender, RetrieveVirtualItemEventArgs e)
        {
            try
            {
                // The index is read from the same list that set VirtualListSize, so rows match the
                // active filter.
                IExecutionReportEntry entry;
                if (ckOnlyErrors.Checked) entry = executionEntriesErrorsList[e.ItemIndex];
                else if (ckExceptions.Checked) entry = executionEntriesFilteredList[e.ItemIndex];
                else entry = executionEntriesList[e.ItemIndex];
                
                int entryIndex;
                string entryType;
                // Each known type sets the image index and the type text shown in the first
                // column; any other type returns with e.Item unset.
                switch (entry.EntryType)
                {
                    case ExecutionReportEntryType.Info:
                        entryIndex = 1;
                        entryType = Resources.Info;
                        break;
                    case ExecutionReportEntryType.Warning:
                        entryIndex = 2;
                        entryType = Resources.Warnings;
                        break;
                    case ExecutionReportEntryType.Error:
                        entryIndex = 3;
                        entryType = Resources.Errors;
                        break;
                    case ExecutionReportEntryType.Fatal:
                        entryIndex = 4;
                        entryType = Resources.Fatals;
                        break;
                    case ExecutionReportEntryType.Success:
                        entryIndex = 5;
                        entryType = Resources.Success;
                        break;
                    case ExecutionReportEntryType.Pause:
                        entryIndex = 6;
                        entryType = Resources.Pause;
                        break;
                    case ExecutionReportEntryType.Resume:
                        entryIndex = 7;
                        entryType = Resources.Resume;
                        break;
                    default:
                        return;
                }

                //Copies details to the updated list.
                e.Item = new ListViewItem(new string[] { entryType,
                                                         entry.Description}, entryIndex);
            }
            catch
            {
                // Any exception while building the row yields an empty row with image 1.
                e.Item = new ListViewItem(new string[] { "","" }, 1);
            }
        }

        /// <summary>
        /// Checking one filter unchecks the other, which runs that handler as well, so the list
        /// view is rebuilt twice in that case.
        /// </summary>
        private void ckOnlyErrors_CheckedChanged(object sender, EventArgs e)
        {
            if (ckOnlyErrors.Checked)
                ckExceptions.Checked = false;

            // refreshes the items
            ResetLogEntriesList();
        }
        /// <summary>
        /// Mirrors ckOnlyErrors_CheckedChanged: the two filters are never both checked.
        /// </summary>
        private void ckExceptions_CheckedChanged(object sender, EventArgs e)
        {
            if (ckExceptions.Checked)
                ckOnlyErrors.Checked = false;
            
            // refreshes the items
            ResetLogEntriesList();
        }
        /// <summary>
        /// Writes entries straight from report.Entries, not from the filtered lists shown on
        /// screen.
        /// </summary>
        private void btnSaveExecutionReport_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog f = new SaveFileDialog())
            {
                // Offers .log files first, then any file.
                f.Filter = "Log Files (*.log)|*.log|All files (*.*)|*.*";

                if (f.ShowDialog() != DialogResult.OK)
                    return;

                // With Only Errors checked only Info entries are skipped, so warnings and success
                // entries are still written; the Exceptions check box has no effect here.
                bool onlyErrors = ckOnlyErrors.Checked;

                try
                {
                    // The second argument false overwrites an existing file. Each line holds
                    // timestamp, entry type and description separated by vertical bars.
                    using (System.IO.StreamWriter fileStream = new 
                           System.IO.StreamWriter(f.FileName, false))
                    {
                        if (report != null && report.Count > 0)
                        {
                            foreach (ExecutionReportEntry entry in report.Entries)
                            {
                                if (entry.EntryType == ExecutionReportEntryType.Info && onlyErrors)
                                    continue;

                                fileStream.WriteLine(
                                    string.Format("{0}|{1}|{2}", entry.TimeStamp,
                                    entry.EntryType, entry.Description));
                            }
                        }

                        fileStream.Flush();
                    }
                }
                catch (Exception ex)
                {
                    // On failure a message box shows the exception's message; lines already
                    // written stay in the file.
                    MessageBoxManager.Instance.Show(this,
                        Resources.UnableToSaveToFile, ex.Message);
                }
            }
        }

        private void btnViewExecutionReport_Click(object sender, EventArgs e)
        {
            // Opens a modal form for the current report, which may be null.
            using (ViewExecutionReportForm f = new ViewExecutionReportForm(report))
            {
                f.ShowDialog();
            }
        }

        /// <summary>
        /// Relays out on every resize so the list keeps filling the panel.
        /// </summary>
        private void ExecutionReportPanel_Resize(object sender, EventArgs e)
        {
            AutoFitExecutionReportColumns();
            AdjustLayout();
        }
        #endregion

        #region Support for Auto-Fit.
        private void AutoFitExecutionReportColumns()
        {
        }
        #endregion

        #endregion

        #endregion

        #region Balloon Tools
        /// <summary>
        /// Lets SetBalloonForControl invoke itself on the UI thread.
        /// </summary>
        delegate void SetBalloonForControlDelegate(Control control, string balloonText, EBalloonType balloonType);

        /// <summary>
        /// Gets / Sets Only Errors flag state.
        /// </summary>
        public bool ShowErrorsOnly
        {
            // Reads and sets the Only Errors check box; setting it runs the same handler as a
            // click.
            get { return ckOnlyErrors.Checked; }
            set { ckOnlyErrors.Checked = value; }
        }

        /// <summary>
        /// Sets a balloon for a given control.
        /// </summary>
        /// <param name="control">The control to put the balloon next to.</param>
        /// <param name="balloonText">The text to show in the balloon</param>
        /// <param name="balloonType">The kind of balloon to show</param>
        public void SetBalloonForControl(Control control, string balloonText, EBalloonType balloonType)
        {
            // Nothing is shown for a disposed control or panel.
            if (control.IsDisposed)
                return;

            if (this.IsDisposed)
                return;

            // Uses Invoke, not BeginInvoke, so the calling thread waits until the balloon is
            // shown.
            if (InvokeRequired)
            {
                Invoke(new SetBalloonForControlDelegate(SetBalloonForControl), new object[] { control, balloonText, balloonType });
                return;
            }

            try
            {
                // add new balloon to dictionary
                _balloonTooltips[control] = balloonText;

                // The tooltip is created once and its icon comes from the first call's balloon
                // type; later calls reuse it whatever type they pass.
                if (ballonToolTip == null)
                {
                    this.ballonToolTip = new ToolTip
                    {
                        ShowAlways = true,
                        Active = true,
                        IsBalloon = true,
                        OwnerDraw = true
                    };
                    if (balloonType == EBalloonType.error)
                    {
                        this.ballonToolTip.ToolTipTitle = "";
                        this.ballonToolTip.ToolTipIcon = ToolTipIcon.Error;
                    }
                    if (balloonType == EBalloonType.warning)
                    {
                        this.ballonToolTip.ToolTipTitle = "";
                        this.ballonToolTip.ToolTipIcon = ToolTipIcon.Warning;
                    }
                }

                // Each call attaches these handlers again, to the control and to its form if it
                // has one.
                control.VisibleChanged += control_VisibleChanged;
                Rectangle coordinates = control.ClientRectangle;
                Form f = control.FindForm();
                if (f != null)
                {
                    f.Move += Process_Move;
                }

                // Shows the balloon 5 pixels inside the control's bottom-right corner for
                // int.MaxValue milliseconds, so it stays until hidden.
                this.ballonToolTip.Show(balloonText, control, 
                    coordinates.Right - 5, coordinates.Bottom - 5, int.MaxValue);
                this.ballonToolTip.Show(balloonText, control, 
                    coordinates.Right - 5, coordinates.Bottom - 5, int.MaxValue);
            }
            catch
            {
                // Any failure while showing the balloon is ignored.
                return;
            }
        }

        void control_VisibleChanged(object sender, EventArgs e)
        {
            Control control = sender as Control;
            // Only controls registered through SetBalloonForControl have their balloon hidden.
            if (control == null || _balloonTooltips.ContainsKey(control) == false)
                return;

            // Hide is called only while the control and its form are undisposed and have handles.
            if (control.IsDisposed || control.IsHandleCreated == false)
                return;

            Form frm = control.FindForm();
            if (frm == null || frm.IsDisposed || frm.IsHandleCreated == false)
                return;
            ballonToolTip.Hide(control);
        }

        void Process_Move(object sender, EventArgs e)
        {
            // Moving the form hides every registered balloon; the controls remain in the
            // dictionary.
            foreach (KeyValuePair<Control, string> tooltip in _balloonTooltips)
                this.ballonToolTip.Hide(tooltip.Key);
        }

        /// <summary>
        /// Sets a balloon for the view button with the specified content
        /// </summary>
        /// <param name="balloonText">The text to show in the balloon</param>
        /// <param name="balloonType">The kind of balloon to show</param>
        public void SetBalloonForViewButton(string balloonText, EBalloonType balloonType)
        {
            // Puts the balloon next to the View button.
            SetBalloonForControl(btnViewExecutionReport, balloonText, balloonType);
        }

        public void SetFocusInViewButton()
        {
            // Moves keyboard focus to the View button.
            this.btnViewExecutionReport.Focus();
        }
        #endregion
    }
}

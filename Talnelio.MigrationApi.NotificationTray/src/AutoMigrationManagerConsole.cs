/*
 * Shows migration plans from the auto-migration service in a grid, filtered by status and schedule
 * date, and lets the user import, reschedule, pause, save and delete them. FillGridViewWithFilter
 * rebuilds every row and is the common refresh path: the constructor, the search button, a timer,
 * and successful save, delete and import all call it. Each row gets stage icons, and folder paths
 * are stored in cell Tags. Cell clicks read those Tags to open folders, or lay a DateTimePicker or
 * ComboBox held in a field over the Date or Status cell. The overlay handlers write into the
 * current cell, and the Save column later sends that row to the service. A user close only hides
 * the form.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Configuration;

using Talnelio.Common;
using Talnelio.Common.MessageBoxes;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.DE2.BusinessLogic;
using Talnelio.MigrationApi.NotificationTray.Properties;

#endregion Usings

namespace Talnelio.MigrationApi.NotificationTray
{
    /// <summary>
    /// Class handles auto migration apis.
    /// </summary>
    public partial class AutoMigrationManagerConsole : Form
    {
        // Declare the ShowWindow API
        private const int SW_MAXIMIZE = 3;
        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        #region Variables

        /// <summary>
        /// Log source name passed to Log.WriteLine for save and import failures and for the import
        /// count.
        /// </summary>
        private const string LogName = "AutoMigration";

        /// <summary>
        /// Replaced by a new picker on each Date-cell click; the previous one is only hidden, and
        /// ClearCustomAddedUI hides the current one on every reload or column resize.
        /// </summary>
        private DateTimePicker oDateTimePicker; // Use as a temporary control when any cell needs date picker
        /// <summary>
        /// Recreated on each Status-cell click with the row's current status listed first; its
        /// handlers write into dataGridView1.CurrentCell, so they rely on the clicked cell still
        /// being current.
        /// </summary>
        private ComboBox oComboBox; // Use as a temporary control when any cell needs drop down

        #endregion Variables

        #region Events

        /// <summary>
        /// Event for imported migration plan.
        /// </summary>
        public event EventHandler<EventArgs> Imported;

        #endregion Events

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoMigrationManagerConsole"/> class.
        /// </summary>
        public AutoMigrationManagerConsole()
        {
            InitializeComponent();
            // The status filter must have a selection before the first fill, because
            // FillGridViewWithFilter calls SelectedItem.ToString(); with no selection that throws,
            // and the empty catch would leave the grid blank.
            this.comboBoxStatus.SelectedIndex = this.comboBoxStatus.FindStringExact("All");
            // Defaults the schedule-date filter to today, which becomes Filter.Date for the first
            // fetch.
            this.dateTimePickerSchedule.Value = DateTime.Today;
            this.FillGridViewWithFilter();

            // Refresh interval in milliseconds from app settings; a missing or empty value falls
            // back to 300000 ms, that is five minutes, and a non-numeric value makes
            // Convert.ToInt32 throw here in the constructor.
            string timeInterval = ConfigurationManager.AppSettings["GridRefreshInterval"];
            if (timeInterval == "" || timeInterval == null)
                timeInterval = 300000.ToString();

            // A Windows Forms timer, so Tick runs OnTimerEvent on the UI thread and can touch the
            // grid directly; it starts at once and reloads with whatever filter is selected at
            // each tick.
            Timer timer1 = new Timer { Interval = Convert.ToInt32(timeInterval), Enabled = true }; // Timer refreshes the grid at the configured interval
            timer1.Tick += OnTimerEvent;
        }

        #endregion Constructor

        #region Methods
        /// <summary>
        /// Filling data to grid according to filter.
        /// </summary>
        private void FillGridViewWithFilter()
        {
            // Any failure while fetching or filling is swallowed by the empty catch, so a grid
            // left partly filled or empty is the only sign of an error.
            try
            {
                // Hides the overlay editors first, because the rows are about to be replaced and
                // an overlay would otherwise sit over a different row.
                this.ClearCustomAddedUI(); // It is used to Invisible customized control

                Filter filter = new Filter();
                filter.Status = this.comboBoxStatus.SelectedItem.ToString();
                filter.Date = this.dateTimePickerSchedule.Value;

                // Fetch runs the lambda against the service client with retry enabled and returns
                // its result; plans are numbered in the order they arrive.
                IEnumerable<MigrationPlanItem> plans = AutoMigrationServiceClient.Fetch(x =>
            {
                return x.GetFilterdMigrationPlan(filter);
            }, retry: true);

                // Rows are cleared and re-added one at a time, so row index i - 1 always matches
                // the item being added, which updateDataGridView relies on.
                this.dataGridView1.Rows.Clear();
                int i = 1;
                foreach (MigrationPlanItem item in plans)
                {
                   
                    // Multiple source paths arrive joined by '|'; turning them into CRLF puts each
                    // on its own line in the wrapping Source column, e.g. C:\A|C:\B shows as two
                    // lines.
                    item.SourcePath = item.SourcePath.Replace("|", "\r\n").Trim();


                    // Values go in column order Id, S.N, Source, source folder icon, Target,
                    // project folder icon, four stage icons, Status, progress and Date; Save and
                    // Delete get no value and so show their column images. Pending rows get blank
                    // folder icons.
                    if (item.Status == MigrationPlanStatus.Pending.ToString())
                    {
                        this.dataGridView1.Rows.Add(item.Id, i, item.SourcePath, Resource.empty, item.TargetUrl, Resource.empty,Resource.empty, Resource.empty, Resource.empty, Resource.empty, item.Status, Resource.empty, item.Schedule.ToString("yyyy/MM/dd HH:mm:ss"));
                    }
                    else if(item.Status == MigrationPlanStatus.Error.ToString())
                    {
                        // Error rows show the report icon in the progress column, which
                        // updateDataGridView makes visible; that cell's Tag holds the item's
                        // remarks.
                        this.dataGridView1.Rows.Add(item.Id, i, item.SourcePath, Resource.folderOpen, item.TargetUrl, Resource.folderOpen, Resource.empty, Resource.empty, Resource.empty, Resource.empty, item.Status, Resource.report, item.Schedule.ToString("yyyy/MM/dd HH:mm:ss"));
                    }
                    else
                    {
                        // Every other status shows folder icons in both folder columns and in the
                        // progress column.
                        this.dataGridView1.Rows.Add(item.Id, i, item.SourcePath, Resource.folderOpen, item.TargetUrl, Resource.folderOpen, Resource.empty, Resource.empty, Resource.empty, Resource.empty, item.Status, Resource.folderOpen, item.Schedule.ToString("yyyy/MM/dd HH:mm:ss"));
                    }

                    // Must follow Rows.Add, because the new row is addressed by index i - 1.
                    this.updateDataGridView(filter, i, item);
                    i++;
                }
                dataGridView1.Refresh();
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// Updating data grid as per condition.
        /// </summary>
        /// <param name="filter">Filter Object</param>
        /// <param name="i">Line Number</param>
        /// <param name="item">MigrationPlanItem</param>
        private void updateDataGridView(Filter filter, int i, MigrationPlanItem item)
        {

            // A running plan cannot be deleted: its Delete cell is made read-only, which makes
            // dataGridView1_CellContentClick return early, and it gets a different image.
            if (item.Status == MigrationPlanStatus.Running.ToString())
            {
                this.dataGridView1.Rows[i-1].Cells[14].ReadOnly = true;
                ((DataGridViewImageCell)(this.dataGridView1.Rows[i - 1].Cells[14])).Value = Properties.Resources.newdelete;
            }


            // Folder columns 3 and 5 are hidden when filtering on Pending, since pending rows hold
            // only blank icons there. This is re-applied for each row, so with no rows the
            // previous visibility stays.
            if (filter.Status == MigrationPlanStatus.Pending.ToString())
            {
                this.dataGridView1.Columns[3].Visible = false;
                this.dataGridView1.Columns[5].Visible = false;
            }
            else
            {
                this.dataGridView1.Columns[3].Visible = true;
                this.dataGridView1.Columns[5].Visible = true;
            }

            // Cell 6 shows the reading stage as a colored icon; a stage string matching none of
            // these cases leaves the blank icon set when the row was added.
            if (item.Reading == MigrationPlanStatus.Pending.ToString()) // Reading Status  = Pending hence set Gray circle.
            {
                this.dataGridView1.Rows[i - 1].Cells[6].Value = Resource.gray;
            }
            else if (item.Reading == MigrationPlanStatus.Running.ToString()) // Reading Status  = Running hence set Blue circle.
            {
                this.dataGridView1.Rows[i - 1].Cells[6].Value = Resource.blue;
            }
            else if (item.Reading == MigrationPlanStatus.Completed.ToString())
            {
                this.dataGridView1.Rows[i - 1].Cells[6].Value = Resource.green;
            }
            else if (item.Reading == MigrationPlanStatus.Error.ToString()) // Reading Status  = Error hence set red circle.
            {
                this.dataGridView1.Rows[i - 1].Cells[6].Value = Resource.red;
            }
            else if (item.Reading == null)
            {
                this.dataGridView1.Rows[i - 1].Cells[6].Value = Resource.empty;
            }

            // Export
            if (item.Export == MigrationPlanStatus.Pending.ToString()) // Export Status  = Pending hence set Gray circle.
            {
                this.dataGridView1.Rows[i - 1].Cells[7].Value = Resource.gray;
            }
            else if (item.Export == MigrationPlanStatus.Running.ToString()) // Export Status  = Running hence set Blue circle.
            {
                this.dataGridView1.Rows[i - 1].Cells[7].Value = Resource.blue;
            }
            else if (item.Export == MigrationPlanStatus.Completed.ToString())
            {
                this.dataGridView1.Rows[i - 1].Cells[7].Value = Resource.green;
            }
            else if (item.Export == MigrationPlanStatus.Error.ToString()) // Export Status  = Error hence set red circle.
            {
                this.dataGridView1.Rows[i - 1].Cells[7].Value = Resource.red;
            }
            else if (item.Export == MigrationPlanStatus.PartiallyCompleted.ToString())
            {
                // Only Export and Migration map PartiallyCompleted, to the gradient icon; for
                // Reading and Deployment that value falls through and the blank icon stays.
                this.dataGridView1.Rows[i - 1].Cells[7].Value = Resource.gradientgreenred;
            }
            else if (item.Export == null)
            {
                this.dataGridView1.Rows[i - 1].Cells[7].Value = Resource.empty;
            }

            // Deployment
            if (item.Deployment == MigrationPlanStatus.Pending.ToString()) // Deployment Status  = Pending hence set Gray circle.
            {
                this.dataGridView1.Rows[i - 1].Cells[8].Value = Resource.gray;
            }
            else if (item.Deployment == MigrationPlanStatus.Running.ToString()) // Deployment Status  = Running hence set Blue circle.
            {
                this.dataGridView1.Rows[i - 1].Cells[8].Value = Resource.blue;
            }
            else if (item.Deployment == MigrationPlanStatus.Completed.ToString())
            {
                this.dataGridView1.Rows[i - 1].Cells[8].Value = Resource.green;
            }
            else if (item.Deployment == MigrationPlanStatus.Error.ToString()) // Deployment Status  = Error hence set Red circle.
            {
                this.dataGridView1.Rows[i - 1].Cells[8].Value = Resource.red;
            }
            else if (item.Deployment == null)
            {
                this.dataGridView1.Rows[i - 1].Cells[8].Value = Resource.empty;
            }

            // Migration
            if (item.Migration == MigrationPlanStatus.Pending.ToString()) // Migration Status  = Pending hence set Gray circle.
            {
                this.dataGridView1.Rows[i - 1].Cells[9].Value = Resource.gray;
            }
            else if (item.Migration == MigrationPlanStatus.Running.ToString()) // Migration Status  = Running hence set Blue circle.
            {
                this.dataGridView1.Rows[i - 1].Cells[9].Value = Resource.blue;
            }
            else if (item.Migration == MigrationPlanStatus.Completed.ToString())
            {
                this.dataGridView1.Rows[i - 1].Cells[9].Value = Resource.green;
            }
            else if (item.Migration == MigrationPlanStatus.Error.ToString()) // Migration Status  = Error hence set Red circle.
            {
                this.dataGridView1.Rows[i - 1].Cells[9].Value = Resource.red;
            }
            else if (item.Migration == MigrationPlanStatus.PartiallyCompleted.ToString())
            {
                this.dataGridView1.Rows[i - 1].Cells[9].Value = Resource.gradientgreenred;
            }
            else if (item.Migration == null)
            {
                this.dataGridView1.Rows[i - 1].Cells[9].Value = Resource.empty;
            }

      

            // Remarks column view hide/show based on status.
            if (item.Status == MigrationPlanStatus.Error.ToString())
            {
                // Column 11 ends up visible if any row is an Error: the first row hides it unless
                // it is an error, and later non-error rows never hide it again. E.g. Pending,
                // Error, Pending: row 1 hides, row 2 shows, row 3 leaves it shown.
                this.dataGridView1.Columns[11].Visible = true;
            }
            else if (i == 1)
            {
                this.dataGridView1.Columns[11].Visible = false;
            }

            // To add project path, export reports location and remarks
            this.dataGridView1.Rows[i -1].Cells[5].Tag = item.ProjectPath;
            // Cell Tags carry the paths dataGridView1_CellClick opens: column 5 holds the project
            // path and column 3 the export reports folder.
            this.dataGridView1.Rows[i -1].Cells[3].Tag = ExportLocation(item);

            // Remarks are kept on the progress cell's Tag, beside the report icon shown for error
            // rows.
            this.dataGridView1.Rows[i -1].Cells[11].Tag = item.Remarks;

        }

        /// <summary>
        /// Builds the reports folder from ExportLocation and ECM, e.g. ExportLocation C:\Exp and
        /// ECM X give C:\Exp\X Data\Reports. A null ExportLocation throws here, and
        /// FillGridViewWithFilter's catch then stops the fill at that row.
        /// </summary>
        private static string ExportLocation(MigrationPlanItem item)
        {
            return item.ExportLocation.ToString() + "\\" + item.ECM + " Data\\Reports";
        }

        /// <summary>
        /// Setting the status cell of every row read only when filtering running plans.
        /// </summary>
        /// <param name="filter">Filter object</param>
        private void SetDGVButtonColumnEnable(Filter filter)
        {
            if (filter.Status == "Running")
            {
                foreach (DataGridViewRow row in this.dataGridView1.Rows)
                {
                   
                    this.dataGridView1.Rows[row.Index].Cells[10].ReadOnly= true;
                    ((DataGridViewImageCell)(this.dataGridView1.Rows[row.Index].Cells[10])).Value = Properties.Resources.newdelete;
              
                }
                this.dataGridView1.Refresh();
            }
        }

        void dataGridView1_Paint(object sender, PaintEventArgs e)
        {
            const int heightAdjustmentPixel = -5; // Height adjustment of the header "Action" rectangle
            const int widthAdjustmentPixel = -2; // Width adjustment of the header "Action" rectangle
            const int xAxisAdjustment = 0;  // X offset of the header "Action" rectangle
            const int firstActionColumnIndex = 13; // Index of the first action column
            const int totalActionColumn = 2; // One for Edit(Save) and other for Delete
            // Save (13) and Delete (14) both have the header Action; after each grid paint, one
            // white box with a single Action label is drawn over both header cells. Row index -1
            // gives the header cell rectangle.
            Rectangle r = dataGridView1.GetCellDisplayRectangle(firstActionColumnIndex, -1, true);

            //Update the new X Location.
            int x = r.Location.X + xAxisAdjustment;
            //Update the new Y Location.
            int y = r.Location.Y + 5;
            // The box width is both action columns' widths minus 2, e.g. 30 + 24 - 2 = 52 pixels.
            // Its top is 5 pixels below the header top and its height 5 pixels short of the
            // header's.
            int totalWidth = dataGridView1.Columns[firstActionColumnIndex].Width + dataGridView1.Columns[(firstActionColumnIndex + totalActionColumn - 1)].Width + widthAdjustmentPixel;
            Rectangle newRect = new Rectangle(x, y, totalWidth, r.Height + heightAdjustmentPixel);
            // The white fill covers the two separate captions before the merged label is drawn 2
            // pixels right and 3 down inside the box.
            e.Graphics.FillRectangle(new SolidBrush(Color.White), newRect);
            e.Graphics.DrawString("Action", dataGridView1.ColumnHeadersDefaultCellStyle.Font, Brushes.Black, x + 2, y + 3);

        }

        #endregion Methods

        /// <summary>
        /// Cell click event opens the report folders, shows close up calender for Schedule Date and drop down for Status.
        /// </summary>
        /// <param name="sender">Auto parameter</param>
        /// <param name="e">Auto parameter</param>
        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks have row index -1 and are ignored.
            if (e.RowIndex < 0)
            {
                return;
            }

            DataGridViewRow currentRow = dataGridView1.Rows[e.RowIndex];
            // Status cell, used below to stop date and status editing for running and completed
            // plans.
            DataGridViewCell rowstatus = currentRow.Cells[10];
            // Source folder icon: opens the export reports folder stored in the Tag; a missing
            // folder, a null Tag or any other failure is ignored silently.
            if (e.ColumnIndex == 3)
            {
                try
                {
                    Process.Start(currentRow.Cells[3].Tag.ToString());
                }
                catch (Exception)
                {

                   
                }
               
            }
            // Project folder icon: opens the Reports folder beside the project path by dropping
            // the last path segment, e.g. C:\P\proj.xml gives C:\P\Reports.
            if (e.ColumnIndex == 5)
            {
                try
                {
                    string[] leafname;
                    leafname = currentRow.Cells[5].Tag.ToString().Split('\\');
                    string filehtml = "";
                    for (int i = 0; i < leafname.Length - 1; i++)
                    {
                        filehtml += leafname[i];
                          filehtml+= @"\";
                    }
                    filehtml += "Reports";
                    Process.Start(filehtml);
                }
                catch (Exception)
                {

              
                }
                

            }

            // Reports of the project location
            if (e.ColumnIndex == 6 || e.ColumnIndex == 8 || e.ColumnIndex == 9)
            {
                // The reading, deployment and migration icons open the same Reports folder beside
                // the project path, but a failure shows a message instead of being ignored.
                try
                {
                    string[] leafname;
                    leafname = currentRow.Cells[5].Tag.ToString().Split('\\');
                    string filehtml = "";
                    for (int i = 0; i < leafname.Length - 1; i++)
                    {
                        filehtml += leafname[i];
                        filehtml += @"\";
                    }
                    filehtml += "Reports";
                    Process.Start(filehtml);
                }
                catch (Exception)
                {
                    MessageBox.Show("Reports not generated yet.", "Auto Migration");
                }
            }

            // From Export file location
            if (e.ColumnIndex == 7)
            {

         
                // The export stage icon opens the export reports folder from the column 3 Tag,
                // with the same message on failure.
                try
                {
                    Process.Start(currentRow.Cells[3].Tag.ToString());
                }
                catch (Exception)
                {
                    MessageBox.Show("Reports not generated yet.", "Auto Migration");
                }
            }
            // End

            if (rowstatus.Value.ToString() == "Running" || rowstatus.Value.ToString() == "Completed")
            {
                // Running and completed plans keep their date and status; the folder checks above
                // still ran for them, but the editors below do not.
                return;
            }

            // 10 = Status Index and 12 = Schedule Date
            if (e.ColumnIndex == 12)
            {

                // Only one date overlay is shown at a time; the previous picker is hidden before a
                // new one is created.
                if (oDateTimePicker != null)
                {
                    oDateTimePicker.Visible = false;
                }

               
                oDateTimePicker = new DateTimePicker();
              
                string rawDate = currentRow.Cells[12].Value.ToString();
              
                // The picker starts at the cell's schedule text, written as yyyy/MM/dd HH:mm:ss by
                // the fill; DateTime.Parse reads it with the current culture and throws if it
                // cannot.
                oDateTimePicker.Value = DateTime.Parse(rawDate);
                // Added to the grid's own controls, so the grid-relative rectangle from
                // GetCellDisplayRectangle places it exactly over the cell.
                dataGridView1.Controls.Add(oDateTimePicker);
                oDateTimePicker.Format = DateTimePickerFormat.Custom;
                oDateTimePicker.CustomFormat = "yyyy/MM/dd HH:mm:ss";
               
                // Adjust Size
                Rectangle rectangle = dataGridView1.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
                oDateTimePicker.Size = new Size(rectangle.Width, rectangle.Height);
                oDateTimePicker.Location = new Point(rectangle.X, rectangle.Y);
                

                // Closing the calendar or leaving the picker hides it; TextChanged copies each
                // change into the current cell, so the new date is in the grid before Save reads
                // column 12.
                oDateTimePicker.CloseUp += new EventHandler(oDateTimePicker_CloseUp);
                oDateTimePicker.Leave += new System.EventHandler(oDateTimePicker_CloseUp);
                oDateTimePicker.TextChanged += new EventHandler(dateTimePicker_OnTextChange);
                oDateTimePicker.Visible = true;

             
            }

            // Status Drop Down
            if (e.ColumnIndex == 10)
            {

                // Only one status overlay is shown at a time; the previous box is hidden before a
                // new one is created.
                if (oComboBox != null)
                {
                    oComboBox.Visible = false;
                }
            

                oComboBox = new ComboBox();
                dataGridView1.Controls.Add(oComboBox);
                oComboBox.DropDownStyle = ComboBoxStyle.DropDownList;

                // The row's current status is listed first, so Items[0] is Pending for a pending
                // row and Paused for any other editable status, such as Paused or Error.
                if (rowstatus.Value.ToString() == MigrationPlanStatus.Pending.ToString())
                {
                    oComboBox.Items.AddRange(new object[] { "Pending", "Paused" });
                }
                else
                {
                    oComboBox.Items.AddRange(new object[] {  "Paused", "Pending"});
                }

                // Adjust Size
                Rectangle rectangle = dataGridView1.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
                oComboBox.Size = new Size(rectangle.Width, rectangle.Height);
                oComboBox.Location = new Point(rectangle.X, rectangle.Y);
               



                // Closing the list writes Items[0] into the current cell, and choosing an item
                // writes that item and hides the box; neither value reaches the service until Save
                // is clicked.
                oComboBox.DropDownClosed += new EventHandler(oComboBox_CloseUp);
                oComboBox.SelectedIndexChanged += new EventHandler(oComboBox_OnTextChange);
                oComboBox.Visible = true;
            } // End Status Drop Down

        } // End 

        /// <summary>
        /// ComboBox event for setting selected value in the cell.
        /// </summary>
        /// <param name="sender">Auto parameter</param>
        /// <param name="e">Auto parameter</param>
        private void oComboBox_OnTextChange(object sender, EventArgs e)
        {
            this.dataGridView1.CurrentCell.Value = this.oComboBox.SelectedItem.ToString();
            oComboBox.Visible = false;
        }

        /// <summary>
        /// ComboBox event for setting default value in the cell.
        /// </summary>
        /// <param name="sender">Auto parameter</param>
        /// <param name="e">Auto parameter</param>
        private void oComboBox_CloseUp(object sender, EventArgs e)
        {
            // Writes the first item, which is the row's status when the box opened, except for
            // statuses other than Pending and Paused, which become Paused.
            this.dataGridView1.CurrentCell.Value = this.oComboBox.Items[0].ToString();
            oComboBox.Visible = false;
        }

        /// <summary>
        /// Setting yyyy/MM/dd HH:mm:ss to the cell.
        /// </summary>
        /// <param name="sender">Auto parameter</param>
        /// <param name="e">Auto parameter</param>
        private void dateTimePicker_OnTextChange(object sender, EventArgs e)
        {
            // The text follows the picker's custom format yyyy/MM/dd HH:mm:ss, the same shape the
            // fill writes, so Save can parse it back.
            this.dataGridView1.CurrentCell.Value = this.oDateTimePicker.Text.ToString();
        }

        /// <summary>
        /// DateTimePicker event for hide customize control.
        /// </summary>
        /// <param name="sender">Auto parameter</param>
        /// <param name="e">Auto parameter</param>
        void oDateTimePicker_CloseUp(object sender, EventArgs e)
        {
            // Shared by CloseUp and Leave; the picker is hidden but stays in the grid's controls.
            this.oDateTimePicker.Visible = false;
        }

        /// <summary>
        /// Cell Click event handle save and update event.
        /// </summary>
        /// <param name="sender">Auto parameter</param>
        /// <param name="e">Auto parameter</param>
        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

            if (e.RowIndex == -1)
            {
                return;
            }

            // Read-only cells do nothing; updateDataGridView sets this on the Delete cell of
            // running plans.
            if (dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].ReadOnly == true)
            {
                return;
            }

            DataGridView dgView = (DataGridView)sender;
            if (dgView.Columns[e.ColumnIndex] is DataGridViewImageColumn)
            {
                if (e.RowIndex >= 0) // Save and save changes to the row on UI
                {
                    // Save sends the row's Status and Date cells, as edited through the overlays,
                    // to the service.
                    if (e.ColumnIndex == 13)
                    {
                        DataGridViewRow currentRow = dgView.Rows[e.RowIndex];
                        string status = currentRow.Cells[10].Value.ToString();
                        // Rows already running or completed cannot be saved, matching the editing
                        // lock in dataGridView1_CellClick.
                        if (status == MigrationPlanStatus.Running.ToString() || status == MigrationPlanStatus.Completed.ToString())
                        {
                            return;
                        }

                        string message = "Do you want to save the changes?";
                        string title = "Save";
                        MessageBoxButtons buttons = MessageBoxButtons.YesNo;
                        if (System.Windows.Forms.MessageBox.Show(message, title, buttons) == DialogResult.Yes)
                        {
                            MigrationPlanUpdateItem item = new MigrationPlanUpdateItem();


                            // The hidden Id column identifies the plan on the service.
                            item.Id = Int32.Parse(currentRow.Cells[0].Value.ToString());

                            item.Status = status;
                            // Parses the date text written by the fill or by
                            // dateTimePicker_OnTextChange.
                            item.Date = DateTime.Parse(currentRow.Cells[12].Value.ToString());
                            try
                            {
                                AutoMigrationServiceClient.Fetch( x =>
                            {
                                return x.UpdateMigrationPlanStatusandSchedule(item);
                            }, retry: true);
                                // The reload rebuilds every row from the service, so unsaved edits
                                // in other rows are discarded.
                                this.FillGridViewWithFilter();
                            }
                            catch (Exception ex)
                            {
                                // The failure is logged and shown, and the grid keeps the edited
                                // values.
                                Log.WriteLine(LogLevel.Error, LogName, "Fail to update auto migration item", ex);
                                MessageBoxManager.Instance.Show(this, "Failed to save the changes.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                    }// End. If Save
                    else if (e.ColumnIndex == 14) // Delete
                    {

                        string message = "Do you want to delete the row?";
                        string title = "Delete";
                        MessageBoxButtons buttons = MessageBoxButtons.YesNo;
                        if (System.Windows.Forms.MessageBox.Show(message, title, buttons) == DialogResult.Yes)
                        {
                            DataGridViewRow currentRow = dgView.Rows[e.RowIndex];

                            int Id = Int32.Parse(currentRow.Cells[0].Value.ToString());

                            try
                            {
                                // The service's result decides whether to reload; on false the row
                                // stays as it is, and exceptions are ignored.
                                bool isDeleted = AutoMigrationServiceClient.Fetch( x =>
                                {
                                    return x.DeleteMigrationPlanItem(Id);
                                }, retry: true);
                                if (isDeleted)
                                {
                                    this.FillGridViewWithFilter();
                                }
                            }
                            catch (Exception )
                            {
                            }
                        }
                    }
                }// End.  if (e.RowIndex >= 0)
            }// End. if (dgView.Columns[e.ColumnIndex] is DataGridViewImageColumn)
        }// End. dataGridView1_CellContentClick

        /// <summary>
        /// Button Click event for search or refresh.
        /// </summary>
        /// <param name="sender">Auto parameter</param>
        /// <param name="e">Auto parameter</param>
        private void btnSearch_Click(object sender, EventArgs e)
        {
            this.FillGridViewWithFilter();
        }

        /// <summary>
        /// Hide Customize control.
        /// </summary>
        private void ClearCustomAddedUI()
        {
            // Hides, but does not remove, the overlay editors; called before each reload and on
            // column resize, when their positions no longer match the cells.
            if (this.oDateTimePicker != null)
            {
                this.oDateTimePicker.Visible = false;
            }

            if (this.oComboBox != null)
            {
                this.oComboBox.Visible = false;
            }
        } // End

        /// <summary>
        /// Column width changed event for Redraw
        /// </summary>
        /// <param name="sender">Auto parameter</param>
        /// <param name="e">Auto parameter</param>
        private void dataGridView1_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            this.ClearCustomAddedUI();
            // Repainting the grid makes dataGridView1_Paint redraw the merged Action header at the
            // new column widths.
            this.dataGridView1.Invalidate();
        }

        /// <summary>
        /// Row added event.
        /// </summary>
        /// <param name="sender">Auto parameter</param>
        /// <param name="e">Auto parameter</param>
        private void dataGridView1_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
        }

        /// <summary>
        /// Mouse down event to open link (Target Path) with secondary mouse button
        /// </summary>
        /// <param name="sender">Auto parameter</param>
        /// <param name="e">Auto parameter</param>
        private void dataGridView1_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                // Right-clicking the Target column opens the target URL with Process.Start; a
                // header hit gives row -1, and that exception, like any other here, is swallowed.
                if (e.Button ==System.Windows.Forms.MouseButtons.Right)
                {
                    DataGridView hit = (DataGridView)sender;
                    if (hit.HitTest(e.X, e.Y).ColumnIndex == 4)
                    {
                        int rowIndex = hit.HitTest(e.X, e.Y).RowIndex;
                        Process.Start(dataGridView1.Rows[rowIndex].Cells[4].Value.ToString());
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Select migration plan file.
        /// </summary>
        /// <param name="sender">Auto parameter</param>
        /// <param name="e">Auto parameter</param>
        private void btnBrowseMigration_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog theDialog = new OpenFileDialog())
            {
                // CSV files are offered first, with an all-files fallback; the chosen path only
                // fills the text box, and btnImportPlan_Click does the import.
                theDialog.Filter = "CSV file (*.csv;*.CSV)|*.csv;*.CSV|All files (*.*)|*.*";
                theDialog.RestoreDirectory = true;
                if (theDialog.ShowDialog() == DialogResult.OK)
                {
                    this.tbMigrationPlan.Text = theDialog.FileName;
                }
            }
        }

        /// <summary>
        /// Import migration plan to grid.
        /// </summary>
        /// <param name="sender">Auto parameter</param>
        /// <param name="e">Auto parameter</param>
        private void btnImportPlan_Click(object sender, EventArgs e)
        {
            // Attributes specified in the MigrationPlan.
            // SourcePath
            // TargetURL
            // Schedule
            if (string.IsNullOrEmpty(this.tbMigrationPlan.Text))
            {
                // Checks run in order: an empty path, then a missing file; each one warns and
                // stops before the file is parsed.
                MessageBoxManager.Instance.Show(this, "Please select the migration plan to start.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (!File.Exists(this.tbMigrationPlan.Text))
            {
                MessageBoxManager.Instance.Show(this, "Selected file does not exist. Please select valid file. ", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string errorMessage = string.Empty;
            // The parser reports problems through the ref errorMessage; any non-empty message
            // aborts the import, even if items were returned.
            List<MigrationPlanItem> planItems = AutoMigration.GetMigrationPlanFromFile(this.tbMigrationPlan.Text, ref errorMessage);
            if(!string.IsNullOrEmpty(errorMessage))
            {
                MessageBoxManager.Instance.Show(this, errorMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // A null or empty list with no error message does nothing and shows nothing.
            if (planItems != null && planItems.Count > 0)
            {
                try
                {
                    // Register the plan items at the service
                    AutoMigrationServiceClient.Fetch( x =>
                    {
                        return x.RegisterMigrationPlan(planItems);
                    }, retry: true);
                    // Reached only when registration did not throw, so the logged count is the
                    // number of items sent.
                    Log.WriteLine(LogLevel.Debug, LogName, "Register auto migration items count - '{0}'", planItems.Count);

                    this.FillGridViewWithFilter();
                    // Clearing the path means a second click warns instead of registering the same
                    // items again; Imported is then raised with a null sender.
                    this.tbMigrationPlan.Text = string.Empty;
                    // After successful import, raise imported event
                    this.Imported?.Invoke(null, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    // Registration failures are only logged; the user sees no message, and the
                    // path stays in the text box.
                    Log.WriteLine(LogLevel.Error, LogName, "Fail to register auto migration items", ex);                    
                }
            }

        }

        /// <summary>
        /// Event for closing application form while press X.
        /// </summary>
        /// <param name="sender">Auto parameter</param>
        /// <param name="e">Auto parameter</param>
        private void AutoMigrationManagerConsole_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A user close, such as the X button, is cancelled and the form hidden, so the
            // instance and its timer keep running; closes for other reasons, such as application
            // exit, go ahead.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        /// <summary>
        /// Event Listner for timer events
        /// </summary>
        /// <param name="source">TimeObject</param>
        /// <param name="e">EventHandler</param>
        private void OnTimerEvent(object source, EventArgs e)
        {
            // Each tick rebuilds the grid with the current filter, which also hides any open
            // overlay editor and drops unsaved Status or Date edits.
            this.FillGridViewWithFilter();
        }
    }//End.
}//End. 

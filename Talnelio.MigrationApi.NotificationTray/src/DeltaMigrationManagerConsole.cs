/*
 * Shows delta migration plan items from a remote service in a grid and lets the user import a CSV
 * plan, filter by status and schedule date, edit a row's status or schedule, and save or delete
 * it. FillGridViewWithFilter builds a Filter from the status ComboBox and date picker, fetches
 * items through DeltaMigrationServiceClient.Fetch and rebuilds the rows, and UpdateDataGridView
 * then decorates each row. Clicking the Status or Date cell of a row that is neither Running nor
 * Completed lays a ComboBox or DateTimePicker over that cell, and its handlers write the edit back
 * into the grid's CurrentCell. Save sends the Id, status and schedule from the grid cells to the
 * service and refills the grid. The oComboBox and oDateTimePicker fields hold the current
 * overlays, which are hidden before every refill and after any column resize. When the user closes
 * the window, it is hidden rather than closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Talnelio.Common;
using Talnelio.Common.MessageBoxes;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.Common.SPS2007SPOMigrationApiService;

namespace Talnelio.MigrationApi.NotificationTray
{
    /// <summary>
    /// Form for displaying delta migration manager UI
    /// </summary>
    public class DeltaMigrationManagerConsole : Form
    {
        #region OnTextChange Event
        /// <summary>
        /// Date overlay created by the latest click on a Date cell. It is null until the first such
        /// click, and each new click hides the previous picker and replaces it.
        /// </summary>
        DateTimePicker oDateTimePicker = null;
        /// <summary>
        /// Status overlay created by the latest click on a Status cell. It follows the same
        /// lifecycle as oDateTimePicker.
        /// </summary>
        ComboBox oComboBox = null;
        #endregion

        /// <summary>
        /// Log category used for every Log.WriteLine call in this form.
        /// </summary>
        private const string LogName = "AutoMigration";

        private IContainer components = null;
        private GroupBox groupBox2;
        private GroupBox groupBox3;
        private Button btnImportPlan;
        private Button btnBrowseDelta;
        private TextBox tbDeltaPlan;
        private Label lblImportDelta;
        private DataGridView dataGridView1;
        private GroupBox groupBox1;
        private Button btnSearch;
        private DateTimePicker dateTimePickerSchedule;
        private Label lblScheduleDate;
        private ComboBox comboBoxStatus;
        private Label lblStatus;
        /// <summary>
        /// InitializeComponent adds these columns in this order, which fixes the cell indexes used
        /// by the handlers: Id 0, SN 1, Project 2, source_export 3, Status 4, Date 5, Save 6,
        /// Delete 7.
        /// </summary>
        private DataGridViewTextBoxColumn Id;
        private DataGridViewTextBoxColumn SN;
        private DataGridViewTextBoxColumn Project;
        private DataGridViewImageColumn source_export;
        private DataGridViewTextBoxColumn Status;
        private DataGridViewTextBoxColumn Date;
        private DataGridViewImageColumn Save;
        private DataGridViewImageColumn Delete;

        /// <summary>
        /// Constructor of DeltaMigrationManagerConsole
        /// </summary>
        public DeltaMigrationManagerConsole()
        {
            // This must run first because it creates comboBoxStatus and dateTimePickerSchedule,
            // which the next lines set.
            this.InitializeComponent();

            // The status filter must be set before FillGridViewWithFilter, which calls
            // SelectedItem.ToString and would fail on no selection.
            this.comboBoxStatus.SelectedIndex = this.comboBoxStatus.FindStringExact("All");
            // DateTime.Today has a midnight time part, and the picker's yyyy/MM/dd format shows
            // only the date.
            dateTimePickerSchedule.Value = DateTime.Today;

            // The first load calls the service from the constructor, on the UI thread.
            this.FillGridViewWithFilter();
        }

        #region Events

        /// <summary>
        /// This event is fired when delta plan is registered successfully
        /// </summary>
        public event EventHandler<EventArgs> Imported;
        #endregion

        #region Private method

        /// <summary>
        /// To get filter and fill grid view with data
        /// </summary>
        private void FillGridViewWithFilter()
        {
            // An exception anywhere in this block ends the fill without any message. If the fetch
            // throws, Rows.Clear has not run yet, so the previous rows stay on screen.
            try
            {
                // Overlay editors sit on top of specific rows; they are hidden before the rows are
                // rebuilt so they do not float over different items.
                this.ClearCustomAddedUI();

                Filter filter = new Filter();
                // The filter sends the text of the chosen item, including "All"; the constructor
                // selects "All" before the first fill.
                filter.Status = this.comboBoxStatus.SelectedItem.ToString();
                // The picker's whole DateTime value is sent, including any time part it carries.
                filter.Date = this.dateTimePickerSchedule.Value;

                // Fetch runs the delegate against an IDeltaMigrationService and returns the
                // delegate's result, here the filtered plan items.
                IEnumerable<DeltaPlanItem> deltaPlanItems = DeltaMigrationServiceClient.Fetch(delegate(IDeltaMigrationService x)
                    {
                        return x.GetFilterdDeltaMigrationPlan(filter);
                    }
                    , true);

                // Rows are cleared only after the fetch has returned.
                this.dataGridView1.Rows.Clear();

                // The 1-based serial number shown in the S.N column, also used to find the row
                // just added.
                int count = 1;
                foreach (DeltaPlanItem item in deltaPlanItems)
                {
                    // The status comparisons are exact, case-sensitive string matches.
                    if (item.Status == "Pending" || item.Status == "Paused")
                    {
                        // Pending and Paused rows get an empty image in the source_export column;
                        // only other statuses get the folder icon that opens the reports folder on
                        // click.
                        this.dataGridView1.Rows.Add(item.Id, count, item.ProjectPath, Resource.empty, item.Status, item.Schedule.ToString("yyyy/MM/dd HH:mm:ss"));
                    }
                    else
                    {
                        // The values fill columns 0 to 5 in order. The schedule text uses the same
                        // yyyy/MM/dd HH:mm:ss pattern as the date overlay, and Save and CellClick
                        // read it back with DateTime.Parse.
                        this.dataGridView1.Rows.Add(item.Id, count, item.ProjectPath, Resource.folderOpen, item.Status, item.Schedule.ToString("yyyy/MM/dd HH:mm:ss"));
                    }

                    // Row index is count - 1 because rows are appended in order after Rows.Clear,
                    // so the just-added row is always at count - 1.
                    this.UpdateDataGridView(count, item);
                    count++;
                }

                // Refresh repaints the grid, which also runs the Paint handler that draws the
                // shared Action header.
                this.dataGridView1.Refresh();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// To clear custom added UI on the grid view. i.e ComboBox, DateTimePicker
        /// </summary>
        private void ClearCustomAddedUI()
        {
            // The overlays are only hidden. They stay in the grid's Controls collection until a
            // later click replaces the field.
            if (oDateTimePicker != null)
            {
                oDateTimePicker.Visible = false;
            }
            if (oComboBox != null)
            {
                oComboBox.Visible = false;
            }
        }

        /// <summary>
        /// Update datagridview based on status
        /// </summary>
        /// <param name="i">count</param>
        /// <param name="item">Migration Plan Item</param>
        private void UpdateDataGridView(int i, DeltaPlanItem item)
        {
            // i is the 1-based serial number, so the row index is i - 1. For example, the third
            // item has i = 3 and sits at row 2.
            if (item.Status == "Running")
            {
                // Running rows have their delete cell made read-only and given a different image;
                // CellContentClick skips read-only cells, so a running item cannot be deleted from
                // here.
                this.dataGridView1.Rows[i - 1].Cells[7].ReadOnly = true;
                ((DataGridViewImageCell)(this.dataGridView1.Rows[i - 1].Cells[7])).Value = Properties.Resources.newdelete;
            }
            // The project path is kept in the image cell's Tag because that cell shows an icon,
            // not text. The CellClick handler reads it to find the Reports folder next to the
            // project file.
            this.dataGridView1.Rows[i - 1].Cells[3].Tag = item.ProjectPath;
        }

        #endregion

        #region Form Event


        /// <summary>
        /// This protected method is an override to free up windows resource when user close the form
        /// </summary>
        /// <param name="disposing">Boolean value</param>
        protected override void Dispose(bool disposing)
        {
            // This follows the standard dispose pattern: managed components are released only when
            // disposing is true.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region UIEvents

        /// <summary>
        /// Event to browse csv file for the delta plan
        /// </summary>
        private void btnBrowseDelta_Click(object sender, EventArgs e)
        {
            // The dialog is disposed on leaving the using block; the chosen path is only copied
            // into the text box when the user confirms.
            using (var dlg = new OpenFileDialog())
            {
                // The filter offers two choices: CSV files in either letter case, and all files.
                dlg.Filter = "CSV file (*.csv;*.CSV)|*.csv;*.CSV|All files (*.*)|*.*";
                // RestoreDirectory puts the process's current directory back after the dialog
                // closes.
                dlg.RestoreDirectory = true;

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    this.tbDeltaPlan.Text = dlg.FileName;
                }
            }
        }

        /// <summary>
        /// Event to register delta plan into database
        /// </summary>
        private void btnImportPlan_Click(object sender, EventArgs e)
        {
            // A path made only of spaces passes this check and is rejected by the File.Exists test
            // below.
            if (string.IsNullOrEmpty(tbDeltaPlan.Text))
            {
                MessageBoxManager.Instance.Show(this, "Please select the delta plan to start.", MessageBoxButtons.OK,
                                                MessageBoxIcon.Warning);
                return;
            }

            if (!File.Exists(tbDeltaPlan.Text))
            {
                MessageBoxManager.Instance.Show(this, "Selected file does not exist. Please select valid file. ", MessageBoxButtons.OK,
                                                MessageBoxIcon.Warning);

                return;
            }

            string exMessage = string.Empty;
            // The parser returns the items and reports any error text through exMessage, which
            // starts empty so that an empty value afterwards means success.
            List<DeltaPlanItem> planItems = Talnelio.DE2.BusinessLogic.AutoMigration.GetDeltaMigrationPlanFromFile(tbDeltaPlan.Text, ref exMessage);

            // A non-empty message means parsing failed; nothing is registered even if some items
            // were read.
            if (!string.IsNullOrEmpty(exMessage))
            {
                MessageBoxManager.Instance.Show(this, exMessage, MessageBoxButtons.OK,
                                                MessageBoxIcon.Error);
                return;
            }

            // An empty or null list leaves the grid and the path text box unchanged and raises no
            // event.
            if (planItems != null && planItems.Count > 0)
            {
                try
                {
                    // The register call's return value is not used. Success here means only that
                    // no exception was thrown.
                    DeltaMigrationServiceClient.Fetch(delegate(IDeltaMigrationService x)
                    {
                        return x.RegisterDeltaMigrationPlan(planItems);
                    }
                    , true);

                    // The logged count is the number of parsed items sent, e.g. 12 lines read
                    // gives "12".
                    Log.WriteLine(LogLevel.Verbose, LogName, "Registered delta migration items count - '{0}'", planItems.Count);

                    //Clear
                    this.FillGridViewWithFilter();
                    // Clearing the path means a second click on Import shows the "select the delta
                    // plan" warning instead of registering the same file again.
                    tbDeltaPlan.Text = string.Empty;

                    //Finally Raise below event
                    if (Imported != null)
                    {
                        // Raised only after a successful register and grid refresh; the sender is
                        // null, not this form.
                        Imported(null, EventArgs.Empty);
                    }
                }
                catch (Exception ex)
                {
                    // On failure the error is only logged. The path stays in the text box so the
                    // user can retry, and Imported is not raised.
                    Log.WriteLine(LogLevel.Error, LogName, "Fail to register auto migration items", ex);
                }
            }
        }

        //serarch button click event
        private void btnSearch_Click(object sender, EventArgs e)
        {
            // Both searching and refreshing use the current status and date filter values.
            this.FillGridViewWithFilter();
        }
        #endregion

        #region GridView Event

        //grid view paint event
        private void dataGridView1_Paint(object sender, PaintEventArgs e)
        {
            // The offsets shrink and shift the painted box so the grid's own header border lines
            // stay visible around it.
            int heightAdjustment = -5;
            // Together these values give the box's size: with Save 30 px wide, Delete 24 px and a
            // 22 px header, the box is 30 + 24 - 2 = 52 px wide and 22 - 5 = 17 px tall, drawn 5
            // px below the header top.
            int widthAdjustment = -2;
            int margin = 0;
            int nudgeDown = 5;

            // Column 6 (Save) and column 7 (Delete) both carry the header text "Action"; one white
            // box covering both columns hides their two header texts.
            int firstActionColumnIndex = 6;
            int totalColumnSpan = 2;

            //Get display rectangle for first cell
            Rectangle rect = this.dataGridView1.GetCellDisplayRectangle(firstActionColumnIndex, -1, true); ;
            int x = rect.Location.X + margin;
            int y = rect.Location.Y + nudgeDown;
            // The width adds the first and last spanned columns. With a span of 2, that is exactly
            // Save plus Delete.
            int totalWidth = this.dataGridView1.Columns[firstActionColumnIndex].Width + this.dataGridView1.Columns[firstActionColumnIndex + totalColumnSpan - 1].Width + widthAdjustment;

            //Create new rectangle to draw the background by adding heightAdjustment of two cells together
            Rectangle newRect = new Rectangle(x, y, totalWidth, rect.Height + heightAdjustment);

            //Colour control
            e.Graphics.FillRectangle(new SolidBrush(Color.White), newRect);

            // Display first column text in header
            e.Graphics.DrawString("Action", this.dataGridView1.ColumnHeadersDefaultCellStyle.Font, Brushes.Black, x + 2, y + 3);

        }

        //grid view click event
        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // RowIndex -1 means a click on the column header, which has no row data.
            if (e.RowIndex < 0)
                return;
            DataGridViewRow dataGridRow = this.dataGridView1.Rows[e.RowIndex];
            // The Status cell drives which interactions the row allows.
            DataGridViewCell statusCell = dataGridRow.Cells[4];

            //if status is running, completed, cell click event is not allowed
            if (statusCell.Value.ToString() == "Running" || statusCell.Value.ToString() == "Completed")
            {
                // Column 3 holds the folder icon. The path comes from the Tag set in
                // UpdateDataGridView, and a missing folder or Tag ends quietly in the catch.
                if (e.ColumnIndex == 3)
                {
                    //open folder
                    try
                    {
                        // The Tag may hold a quoted path. Example: "C:\Plans\p1.proj" becomes
                        // C:\Plans\p1.proj, and Explorer opens C:\Plans\Reports.
                        System.Diagnostics.Process.Start(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(
                            dataGridRow.Cells[3].Tag.ToString().Trim('"')), "Reports"));
                    }
                    catch (Exception ex)
                    {
                    }
                }
                // Running and Completed rows stop here, so no overlay editor opens for them.
                return;
            }

            if (e.ColumnIndex == 4)
            {
                if (this.oComboBox != null)
                {
                    this.oComboBox.Visible = false;
                }

                // A new ComboBox is created on every click, and the old one is only hidden.
                this.oComboBox = new ComboBox();
                this.dataGridView1.Controls.Add(this.oComboBox);
                // DropDownList limits the choice to the listed items, so no free text reaches the
                // Status cell.
                this.oComboBox.DropDownStyle = ComboBoxStyle.DropDownList;

                // Item 0 is always the current status: a Pending row gets [Pending, Paused], and
                // any other editable row, such as Paused, gets [Paused, Pending].
                if (statusCell.Value.ToString() == "Pending")
                {
                    this.oComboBox.Items.AddRange(new object[] { "Pending", "Paused" });
                }
                else
                {
                    this.oComboBox.Items.AddRange(new object[] { "Paused", "Pending" });
                }

                //Specify position and sizing requirement
                Rectangle recCell = this.dataGridView1.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
                // The overlay is a child of the grid, so the cell rectangle, which is in grid
                // coordinates, can be used directly. It is measured once, at click time.
                this.oComboBox.Size = new Size(recCell.Width, recCell.Height);
                this.oComboBox.Location = new Point(recCell.X, recCell.Y);

                //Register Event 
                this.oComboBox.DropDownClosed += new EventHandler(this.oComboBox_CloseUp);
                // SelectedIndex starts at -1 after AddRange, so this handler first fires when the
                // user picks an item.
                this.oComboBox.SelectedIndexChanged += new EventHandler(this.oComboBox_OnTextChange);
                this.oComboBox.Visible = true;
            }

            // This is a separate if, not an else-if, but because the column indexes differ, at
            // most one of the two overlays opens per click.
            if (e.ColumnIndex == 5)
            {
                if (this.oDateTimePicker != null)
                {
                    oDateTimePicker.Visible = false;
                }

                this.oDateTimePicker = new DateTimePicker();
                // The text comes from column 5, in the yyyy/MM/dd HH:mm:ss form written by the
                // fill or by the picker's text handler.
                string dateTimeString = dataGridRow.Cells[5].Value.ToString();

                //To change the datetime as required 
                this.oDateTimePicker.Value = DateTime.Parse(dateTimeString);
                this.dataGridView1.Controls.Add(this.oDateTimePicker);
                this.oDateTimePicker.Format = DateTimePickerFormat.Custom;
                // This is the same pattern as the grid's date text, so text written back by
                // dateTimePicker_OnTextChange can be parsed again by Save.
                this.oDateTimePicker.CustomFormat = "yyyy/MM/dd HH:mm:ss";


                //Specify position and sizing requirement
                Rectangle recCell = this.dataGridView1.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
                this.oDateTimePicker.Size = new Size(recCell.Width, recCell.Height);
                this.oDateTimePicker.Location = new Point(recCell.X, recCell.Y);


                //Registewr Events
                this.oDateTimePicker.CloseUp += new EventHandler(this.oDateTimePicker_CloseUp);
                // Leave is wired to the same handler as CloseUp so the picker hides when focus
                // moves away even if its calendar never opened.
                this.oDateTimePicker.Leave += new EventHandler(this.oDateTimePicker_CloseUp);
                // Every change in the picker is written to the cell at once, before any Save.
                this.oDateTimePicker.TextChanged += new EventHandler(dateTimePicker_OnTextChange);

                this.oDateTimePicker.Visible = true;
            }
        }

        //click event of save and delete in data grid view
        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Read-only cells, such as the delete cell of a running item, ignore content clicks.
            if (e.RowIndex < 0 || dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].ReadOnly)
            {
                // The read-only test comes first, so a locked delete cell never reaches the
                // confirmation dialog.
                return;
            }

            // sender is the grid that raised the event, the same instance as dataGridView1.
            DataGridView dataGridView = (DataGridView)sender;

            // Image columns are 3, 6 and 7. A content click on column 3 matches neither branch
            // below and does nothing here.
            if (dataGridView.Columns[e.ColumnIndex] is DataGridViewImageColumn && e.RowIndex >= 0)
            {
                if (e.ColumnIndex == 6)    //save, index Equals 6
                {
                    DataGridViewRow row = dataGridView.Rows[e.RowIndex];
                    string status = row.Cells[4].Value.ToString();
                    // Checked again here because the Save cell is not read-only for running rows;
                    // only the delete cell is locked.
                    if (status == "Running" || status == "Completed")
                    {
                        return;
                    }

                    string message = "Do you want to save the changes?";
                    string caption = "Save";

                    MessageBoxButtons buttons = MessageBoxButtons.YesNo;

                    // If the user answers No, nothing is sent and any overlay edits stay visible
                    // in the grid but are not stored.
                    if (MessageBox.Show(message, caption, buttons) == System.Windows.Forms.DialogResult.Yes)
                    {
                        DeltaPlanItem item = new DeltaPlanItem();
                        // The Id is read from the hidden column 0, filled from item.Id during the
                        // fetch.
                        item.Id = int.Parse(row.Cells[0].Value.ToString());
                        item.Status = status;
                        // Status and schedule are taken from the grid cells, which hold any edits
                        // made through the ComboBox or DateTimePicker overlays.
                        item.Schedule = DateTime.Parse(row.Cells[5].Value.ToString());

                        try
                        {
                            // The update's return value is not used. The refill that follows
                            // reloads the rows from the service, so the grid shows what the
                            // service now holds.
                            DeltaMigrationServiceClient.Fetch(delegate(IDeltaMigrationService x)
                            {
                                return x.UpdateDeltaMigrationPlanStatusandSchedule(item);
                            }
                                , true);

                            // The refill also hides any open overlay through ClearCustomAddedUI.
                            this.FillGridViewWithFilter();
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Error, LogName, "Fail to save delta migration item", ex);
                            // The user sees a generic message, and the exception details go only
                            // to the log.
                            MessageBoxManager.Instance.Show(this, "Failed to save the changes.", MessageBoxButtons.OK,
                                                            MessageBoxIcon.Error);
                        }
                    }

                }
                else if (e.ColumnIndex == 7)//delete
                {
                    string message = "Do you want to delete the row?";
                    string caption = "Delete";

                    MessageBoxButtons buttons = MessageBoxButtons.YesNo;

                    // The delete runs only when the user confirms.
                    if (MessageBox.Show(message, caption, buttons) == System.Windows.Forms.DialogResult.Yes)
                    {
                        DataGridViewRow row = dataGridView.Rows[e.RowIndex];
                        // The same hidden Id column identifies the item to delete.
                        int Id = int.Parse(row.Cells[0].Value.ToString());

                        try
                        {
                            bool result = DeltaMigrationServiceClient.Fetch(delegate(IDeltaMigrationService x)
                            {
                                return x.DeleteDeltaMigrationPlanItem(Id);
                            }
                            , true);

                            // If the service returns false, the row stays displayed. An exception
                            // is ignored by the empty catch below, and the row likewise stays.
                            if (result)
                            {
                                this.FillGridViewWithFilter();
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                }
            }

        }

        //grid view column width changed event
        private void dataGridView1_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            // The overlay controls are placed at fixed pixel positions, so they are hidden after a
            // resize instead of being moved.
            this.ClearCustomAddedUI();
            // Invalidate repaints the grid so the Action header box is redrawn at the new column
            // widths.
            this.dataGridView1.Invalidate();
        }

        //Event occured when combobox change on grid
        private void oComboBox_OnTextChange(object sender, EventArgs e)
        {
            // Writes into CurrentCell, which is assumed to be the Status cell that opened this
            // ComboBox; the value stays in the grid only until Save sends it to the service.
            this.dataGridView1.CurrentCell.Value = this.oComboBox.SelectedItem.ToString();
            // The overlay is hidden right after writing, so each pick updates the cell once from
            // this handler.
            this.oComboBox.Visible = false;
        }

        //Event occured when combobox close on grid
        private void oComboBox_CloseUp(object sender, EventArgs e)
        {
            // Item 0 is always the row's status at the time the ComboBox opened, so closing the
            // list without picking keeps the old value. This handler and the SelectedIndexChanged
            // one can both run for a single pick.
            this.dataGridView1.CurrentCell.Value = this.oComboBox.Items[0].ToString();
            // Closing the list without a pick restores the status the row had when the ComboBox
            // opened.
            this.oComboBox.Visible = false;
        }

        //Event occured whrn datetime is changed
        private void dateTimePicker_OnTextChange(object sender, EventArgs e)
        {
            // The picker's Text follows its custom format, so the cell keeps the same yyyy/MM/dd
            // HH:mm:ss shape. The picker stays visible here; CloseUp or Leave hides it.
            this.dataGridView1.CurrentCell.Value = this.oDateTimePicker.Text.ToString();
        }

        //Event occured when datetime is closed
        private void oDateTimePicker_CloseUp(object sender, EventArgs e)
        {
            // This one handler serves both CloseUp and Leave, so either closing the calendar or
            // moving focus away hides the picker.
            this.oDateTimePicker.Visible = false;
        }

        #endregion
        
        private void DeltaMigrationManagerConsole_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a user close, such as the title-bar button or Alt+F4, is cancelled, and the
            // form is hidden with its grid and overlays kept. Other close reasons, such as
            // application exit, close the form normally.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
                return;
            }
        }

        /// <summary>
        /// Creates the controls, styles the grid and wires the event handlers. The order in
        /// Columns.AddRange sets the cell indexes used throughout, and the image columns take their
        /// null-value images from the form's resources.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle columnHeadersStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle defaultCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle rowHeadersStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle sourceExportStyle = new DataGridViewCellStyle();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DeltaMigrationManagerConsole));
            DataGridViewCellStyle saveStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle deleteStyle = new DataGridViewCellStyle();
            this.groupBox2 = new GroupBox();
            this.groupBox3 = new GroupBox();
            this.btnImportPlan = new Button();
            this.btnBrowseDelta = new Button();
            this.tbDeltaPlan = new TextBox();
            this.lblImportDelta = new Label();
            this.dataGridView1 = new DataGridView();
            this.groupBox1 = new GroupBox();
            this.btnSearch = new Button();
            this.dateTimePickerSchedule = new DateTimePicker();
            this.lblScheduleDate = new Label();
            this.comboBoxStatus = new ComboBox();
            this.lblStatus = new Label();
            this.Id = new DataGridViewTextBoxColumn();
            this.SN = new DataGridViewTextBoxColumn();
            this.Project = new DataGridViewTextBoxColumn();
            this.source_export = new DataGridViewImageColumn();
            this.Status = new DataGridViewTextBoxColumn();
            this.Date = new DataGridViewTextBoxColumn();
            this.Save = new DataGridViewImageColumn();
            this.Delete = new DataGridViewImageColumn();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox2.Controls.Add(this.groupBox3);
            this.groupBox2.Controls.Add(this.dataGridView1);
            this.groupBox2.Controls.Add(this.groupBox1);
            this.groupBox2.Location = new Point(14, 6);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(960, 493);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.btnImportPlan);
            this.groupBox3.Controls.Add(this.btnBrowseDelta);
            this.groupBox3.Controls.Add(this.tbDeltaPlan);
            this.groupBox3.Controls.Add(this.lblImportDelta);
            this.groupBox3.Location = new Point(9, 8);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new Size(945, 45);
            this.groupBox3.TabIndex = 3;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Import Delta Migration";
            // 
            // btnImportPlan
            // 
            this.btnImportPlan.Location = new Point(867, 16);
            this.btnImportPlan.Name = "btnImportPlan";
            this.btnImportPlan.Size = new Size(75, 23);
            this.btnImportPlan.TabIndex = 3;
            this.btnImportPlan.Text = "Import Plan";
            this.btnImportPlan.UseVisualStyleBackColor = true;
            this.btnImportPlan.Click += new EventHandler(this.btnImportPlan_Click);
            // 
            // btnBrowseDelta
            // 
            this.btnBrowseDelta.Location = new Point(395, 16);
            this.btnBrowseDelta.Name = "btnBrowseDelta";
            this.btnBrowseDelta.Size = new Size(75, 23);
            this.btnBrowseDelta.TabIndex = 2;
            this.btnBrowseDelta.Text = "Browse";
            this.btnBrowseDelta.UseVisualStyleBackColor = true;
            this.btnBrowseDelta.Click += new EventHandler(this.btnBrowseDelta_Click);
            // 
            // tbDeltaPlan
            // 
            this.tbDeltaPlan.Location = new Point(69, 18);
            this.tbDeltaPlan.Name = "tbDeltaPlan";
            this.tbDeltaPlan.Size = new Size(319, 20);
            this.tbDeltaPlan.TabIndex = 1;
            // 
            // lblImportDelta
            // 
            this.lblImportDelta.AutoSize = true;
            this.lblImportDelta.Location = new Point(6, 21);
            this.lblImportDelta.Name = "lblImportDelta";
            this.lblImportDelta.Size = new Size(65, 13);
            this.lblImportDelta.TabIndex = 0;
            this.lblImportDelta.Text = "Delta Plan : ";
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            columnHeadersStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            columnHeadersStyle.BackColor = Color.FromArgb(206, 207, 156);
            columnHeadersStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            columnHeadersStyle.ForeColor = SystemColors.WindowText;
            columnHeadersStyle.SelectionBackColor = SystemColors.HighlightText;
            columnHeadersStyle.SelectionForeColor = SystemColors.ControlText;
            columnHeadersStyle.WrapMode = DataGridViewTriState.True;
            this.dataGridView1.ColumnHeadersDefaultCellStyle = columnHeadersStyle;
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new DataGridViewColumn[] {
                this.Id,
                this.SN,
                this.Project,
                this.source_export,
                this.Status,
                this.Date,
                this.Save,
                this.Delete});
            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            defaultCellStyle.BackColor = SystemColors.Window;
            defaultCellStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            defaultCellStyle.ForeColor = SystemColors.ControlText;
            defaultCellStyle.SelectionBackColor = SystemColors.Highlight;
            defaultCellStyle.SelectionForeColor = SystemColors.HighlightText;
            defaultCellStyle.WrapMode = DataGridViewTriState.False;
            this.dataGridView1.DefaultCellStyle = defaultCellStyle;
            this.dataGridView1.Location = new Point(6, 104);
            this.dataGridView1.Name = "dataGridView1";
            rowHeadersStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            rowHeadersStyle.BackColor = SystemColors.Control;
            rowHeadersStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            rowHeadersStyle.ForeColor = SystemColors.WindowText;
            rowHeadersStyle.SelectionBackColor = SystemColors.Highlight;
            rowHeadersStyle.SelectionForeColor = SystemColors.HighlightText;
            rowHeadersStyle.WrapMode = DataGridViewTriState.True;
            this.dataGridView1.RowHeadersDefaultCellStyle = rowHeadersStyle;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.RowTemplate.Resizable = DataGridViewTriState.False;
            this.dataGridView1.Size = new Size(948, 383);
            this.dataGridView1.TabIndex = 0;
            this.dataGridView1.CellClick += new DataGridViewCellEventHandler(this.dataGridView1_CellClick);
            this.dataGridView1.CellContentClick += new DataGridViewCellEventHandler(this.dataGridView1_CellContentClick);
            this.dataGridView1.ColumnWidthChanged += new DataGridViewColumnEventHandler(this.dataGridView1_ColumnWidthChanged);
            this.dataGridView1.Paint += new PaintEventHandler(this.dataGridView1_Paint);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox1.Controls.Add(this.btnSearch);
            this.groupBox1.Controls.Add(this.dateTimePickerSchedule);
            this.groupBox1.Controls.Add(this.lblScheduleDate);
            this.groupBox1.Controls.Add(this.comboBoxStatus);
            this.groupBox1.Controls.Add(this.lblStatus);
            this.groupBox1.Location = new Point(9, 53);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(945, 45);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Filter";
            // 
            // btnSearch
            // 
            this.btnSearch.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnSearch.Location = new Point(836, 15);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new Size(106, 23);
            this.btnSearch.TabIndex = 4;
            this.btnSearch.Text = "Search / Refresh";
            this.btnSearch.UseVisualStyleBackColor = true;
            this.btnSearch.Click += new EventHandler(this.btnSearch_Click);
            // 
            // dateTimePickerSchedule
            // 
            this.dateTimePickerSchedule.CustomFormat = "yyyy/MM/dd";
            this.dateTimePickerSchedule.Format = DateTimePickerFormat.Custom;
            this.dateTimePickerSchedule.Location = new Point(306, 17);
            this.dateTimePickerSchedule.Name = "dateTimePickerSchedule";
            this.dateTimePickerSchedule.Size = new Size(123, 20);
            this.dateTimePickerSchedule.TabIndex = 3;
            // 
            // lblScheduleDate
            // 
            this.lblScheduleDate.AutoSize = true;
            this.lblScheduleDate.Location = new Point(215, 20);
            this.lblScheduleDate.Name = "lblScheduleDate";
            this.lblScheduleDate.Size = new Size(84, 13);
            this.lblScheduleDate.TabIndex = 2;
            this.lblScheduleDate.Text = "Schedule Date :";
            // 
            // comboBoxStatus
            // 
            this.comboBoxStatus.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxStatus.FormattingEnabled = true;
            this.comboBoxStatus.Items.AddRange(new object[] {
                "All",
                "Pending",
                "Running",
                "Completed",
                "Paused"});
            this.comboBoxStatus.Location = new Point(66, 17);
            this.comboBoxStatus.Name = "comboBoxStatus";
            this.comboBoxStatus.Size = new Size(121, 21);
            this.comboBoxStatus.TabIndex = 1;
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new Point(17, 20);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new Size(43, 13);
            this.lblStatus.TabIndex = 0;
            this.lblStatus.Text = "Status :";
            // 
            // Id
            // 
            this.Id.HeaderText = "Id";
            this.Id.Name = "Id";
            this.Id.ReadOnly = true;
            this.Id.Visible = false;
            this.Id.Width = 5;
            // 
            // SN
            // 
            this.SN.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.SN.FillWeight = 5.19532F;
            this.SN.HeaderText = "S.N";
            this.SN.Name = "SN";
            // 
            // Project
            // 
            this.Project.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.Project.FillWeight = 31.17192F;
            this.Project.HeaderText = "Project";
            this.Project.Name = "Project";
            // 
            // source_export
            // 
            this.source_export.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            sourceExportStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            sourceExportStyle.NullValue = resources.GetObject("dataGridViewCellStyle8.NullValue");
            sourceExportStyle.SelectionBackColor = Color.White;
            sourceExportStyle.SelectionForeColor = Color.White;
            this.source_export.DefaultCellStyle = sourceExportStyle;
            this.source_export.FillWeight = 5.456937F;
            this.source_export.HeaderText = "";
            this.source_export.ImageLayout = DataGridViewImageCellLayout.Zoom;
            this.source_export.Name = "source_export";
            this.source_export.Resizable = DataGridViewTriState.False;
            // 
            // Status
            // 
            this.Status.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.Status.FillWeight = 10.39064F;
            this.Status.HeaderText = "Status";
            this.Status.Name = "Status";
            // 
            // Date
            // 
            this.Date.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.Date.FillWeight = 15.58596F;
            this.Date.HeaderText = "Date";
            this.Date.Name = "Date";
            // 
            // Save
            // 
            this.Save.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            saveStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            saveStyle.NullValue = resources.GetObject("dataGridViewCellStyle9.NullValue");
            saveStyle.SelectionBackColor = Color.White;
            saveStyle.SelectionForeColor = Color.White;
            this.Save.DefaultCellStyle = saveStyle;
            this.Save.FillWeight = 3.656659F;
            this.Save.HeaderText = "Action";
            this.Save.Image = Resource.save;
            this.Save.ImageLayout = DataGridViewImageCellLayout.Zoom;
            this.Save.Name = "Save";
            this.Save.Resizable = DataGridViewTriState.False;
            // 
            // Delete
            // 
            this.Delete.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            deleteStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            deleteStyle.NullValue = resources.GetObject("dataGridViewCellStyle10.NullValue");
            deleteStyle.SelectionBackColor = Color.White;
            deleteStyle.SelectionForeColor = Color.White;
            this.Delete.DefaultCellStyle = deleteStyle;
            this.Delete.FillWeight = 2.918782F;
            this.Delete.HeaderText = "Action";
            this.Delete.Image = Resource.delete;
            this.Delete.ImageLayout = DataGridViewImageCellLayout.Zoom;
            this.Delete.Name = "Delete";
            this.Delete.Resizable = DataGridViewTriState.False;
            this.Delete.SortMode = DataGridViewColumnSortMode.Automatic;
            // 
            // DeltaMigrationManagerConsole
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(988, 514);
            this.Controls.Add(this.groupBox2);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "DeltaMigrationManagerConsole";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Talnelio Delta Migration Manager";
            this.FormClosing += new FormClosingEventHandler(this.DeltaMigrationManagerConsole_FormClosing);
            this.groupBox2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((ISupportInitialize)(this.dataGridView1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}

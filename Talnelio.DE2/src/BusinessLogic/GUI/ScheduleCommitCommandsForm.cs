/*
 * Lets the user create, update or delete up to two Windows Task Scheduler tasks, Normal and Delta,
 * that rerun the current executable on a project file at a chosen time. The constructor checks
 * whether either task already exists, caches the answer in _update, and loads the existing trigger
 * time and arguments into the controls. Save builds or edits a TaskDefinition per checked type
 * through CreateUpdateTaskByType, registers it, and deletes the task of any unchecked type. Delete
 * removes both tasks. The task names come from the project file name, so every scheduler lookup
 * here depends on _projectFilePath.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows.Forms;
using Microsoft.Win32.TaskScheduler;
using Talnelio.Common;
using Talnelio.Common.MessageBoxes;
using Action = Microsoft.Win32.TaskScheduler.Action;
using Task = Microsoft.Win32.TaskScheduler.Task;

#region

#endregion

namespace Talnelio.DE2.BusinessLogic.GUI
{
  /// <summary>
  /// Modal dialog bound to one project file, given to the constructor; that file is both the source
  /// of the task names and the first argument of each scheduled command.
  /// </summary>
  public class ScheduleCommitCommandsForm : Form
    {
        #region Variable Definations

        /// <summary>
        /// Path of the project file; used as the quoted first argument of every scheduled command
        /// and as the base of both task names.
        /// </summary>
        private readonly String _projectFilePath;
        /// <summary>
        /// True when either task already existed when the form was built; switches the form between
        /// create mode and update mode.
        /// </summary>
        private readonly Boolean _update;
        /// <summary>
        /// Selects which of the two tasks CreateUpdateTaskByType builds.
        /// </summary>
        public enum TaskType { Normal, Delta }
        #endregion

        #region Constructors
        public ScheduleCommitCommandsForm(String projectFilePath)
        {
            InitializeComponent();
            _projectFilePath = projectFilePath;
            // IsUpdate queries the scheduler on every read, so the answer is cached once here and
            // used for the whole life of the form.
            _update = IsUpdate;
            if (_update)
            {
                using (var ts = new TaskService())
                {
                    Task NormalTask = null;
                    Task DeltaTask = null;

                    #region Normal Type

                    // GetTask returns null when no task has this name, and that null selects the
                    // else branch.
                    NormalTask = ts.GetTask(NormalTaskName);

                    if (NormalTask != null)
                    {
                        checkBoxNormal.Checked = true;
                        EnableNormalParam(true);
                        TaskDefinition td = NormalTask.Definition;

                        // The start boundary is split into a date-only value and a time-only value
                        // for the two pickers; rebuilding the time from its short string puts it
                        // on today's date and drops the seconds.
                        txtNormaldate.Value = Convert.ToDateTime(Convert.ToDateTime(td.Triggers[0].StartBoundary).ToShortDateString());
                        txtNormaltime.Value = Convert.ToDateTime(Convert.ToDateTime(td.Triggers[0].StartBoundary).ToShortTimeString());

                        foreach (Action action in td.Actions)
                        {
                            String[] args = ((ExecAction)action).Arguments.Split(StringSplits.Slash);

                            // Mini GUI is the default, and it is replaced only when an argument
                            // token contains "nogui".
                            rbtnMinigui.Checked = true;
                            foreach (String t in args)
                            {
                                if (t.Contains("nogui"))
                                    rbtnNogui.Checked = true;
                                
                            }
                        }
                    }
                    else
                    {
                        checkBoxNormal.Checked = false;
                        EnableNormalParam(false);
                    }

                    #endregion

                    DeltaTask = ts.GetTask(DeltaTaskName);

                    #region Delta Type

                    if (DeltaTask != null)
                    {

                        checkBoxDelta.Checked = true;
                        EnableDeltaParam(true);
                        TaskDefinition td = DeltaTask.Definition;

                        txtDeltadate.Value = Convert.ToDateTime(Convert.ToDateTime(td.Triggers[0].StartBoundary).ToShortDateString());
                        txtDeltatime.Value = Convert.ToDateTime(Convert.ToDateTime(td.Triggers[0].StartBoundary).ToShortTimeString());

                        foreach (Action action in td.Actions)
                        {
                            String[] args = ((ExecAction)action).Arguments.Split(StringSplits.Slash);
                                         foreach (String t in args)
                            {
                                if (t.Contains("schedule"))
                                    txtFilePath.Text = (t.Substring(9)).Trim('\"');
                            }
                        }
                    }
                    else
                    {

                        checkBoxDelta.Checked = false;
                        EnableDeltaParam(false);
                    }

                    #endregion
                }
            }
        }
        #endregion

        #region Private & Protected Methods
        /// <summary>
        /// Mode switch passed in the Normal task's arguments; the Delta task passes no mode.
        /// </summary>
        private String GUIMode
        {
            get { return rbtnMinigui.Checked ? "/minigui" : "/nogui"; }
        }
     
        private void btnSave_Click(object sender,EventArgs  e)
        {

            // The checkbox handlers keep at least one box checked, and this guard stops the save
            // if both are clear anyway.
            if (!checkBoxNormal.Checked && !checkBoxDelta.Checked)
            {

                MessageBoxManager.Instance.Show(this, "Select one of the schedule type", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            using (var ts = new TaskService())
            {
                TaskDefinition td = null;

                #region  Creating Normal Task
                if (checkBoxNormal.Checked)
                {
                    td = CreateUpdateTaskByType(TaskType.Normal, ts);
                    // A validation failure stops the save without closing the form; a Normal task
                    // registered just before a failed Delta check stays registered.
                    if (td == null) { return; }
                    // CreateOrUpdate replaces any task with this name. With InteractiveToken the
                    // task runs as the current user and only while that user is logged on.
                    ts.RootFolder.RegisterTaskDefinition(NormalTaskName, td, TaskCreation.CreateOrUpdate, ts.UserName, null, TaskLogonType.InteractiveToken, null);

                    Log.WriteLine(LogLevel.Debug, this, "Deployer Task: '{0}' successfully scheduled for commit", NormalTaskName);
                }
                else if (ts.GetTask(NormalTaskName) != null)
                    ts.RootFolder.DeleteTask(NormalTaskName);


                #endregion
                #region  Creating Delta Task

                if (checkBoxDelta.Checked)
                {

                    td = CreateUpdateTaskByType(TaskType.Delta, ts);
                    if (td == null) { return; }
                    ts.RootFolder.RegisterTaskDefinition(DeltaTaskName, td, TaskCreation.CreateOrUpdate, ts.UserName, null, TaskLogonType.InteractiveToken, null);
                    Log.WriteLine(LogLevel.Debug, this, "Deployer Task: '{0}' successfully scheduled for commit", DeltaTaskName);
                }

                else if (ts.GetTask(DeltaTaskName) != null)
                    ts.RootFolder.DeleteTask(DeltaTaskName);

                #endregion

                String resultMessage = _update ? "Task has been updated successfully" : "Task has been scheduled successfully";
                MessageBoxManager.Instance.Show(this, resultMessage, MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The form closes before the optional notification mail is sent, so a slow or
                // failing mail no longer holds the dialog open.
                Close();
                if (Talnelio.Common.Options.OptionSendScheduleCommitAddedEmailNotification)
                    EmailHelper.SendMail(resultMessage, resultMessage, null);
            }
        }
        /// <summary>
        /// Validates the inputs for one task type and returns a definition that is ready to
        /// register, or null after showing a message. Existing definitions are edited in place, and
        /// new ones get one time trigger and one exec action.
        /// </summary>
        private TaskDefinition CreateUpdateTaskByType(TaskType type, TaskService taskService)
        {
            String strdate=null;
            String strMode=null;
            String strTask=null;
            String sFilePath = String.Empty;

            // Joins the date picker's date with the time picker's time as text and parses the
            // result with the current culture. For example, day D and 14:30 become "D 14:30".
            DateTime scheduleDate = Convert.ToDateTime(type == TaskType.Normal ? (txtNormaldate.Value.ToShortDateString() + " " + txtNormaltime.Value.ToShortTimeString()) : (txtDeltadate.Value.ToShortDateString() + " " + txtDeltatime.Value.ToShortTimeString()));

            if (scheduleDate <= DateTime.Now)
            {
                MessageBoxManager.Instance.Show(this, "ValidateScheduledDateTime");
                return null;
            }

            // When both types are scheduled, the Delta start must come strictly after the Normal
            // start; an equal time is rejected.
            if (type == TaskType.Delta && checkBoxNormal.Checked)
            {
                if (scheduleDate <= Convert.ToDateTime(txtNormaldate.Value.ToShortDateString() + " " + txtNormaltime.Value.ToShortTimeString()))
                {
                    MessageBoxManager.Instance.Show(this, "Delta schedule start date should be greater than normal schedule", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return null;
                }
            }

            #region TaskType Definations

            if (type == TaskType.Normal)
            {
                strdate = "commit";
                strMode = GUIMode;
                strTask = NormalTaskName;
            }
            else
            {
                strdate = "delta";
                strMode = "";
                strTask = DeltaTaskName;
                sFilePath = txtFilePath.Text;
                // The specification file must exist when the task is saved; nothing checks it
                // again at run time.
                if (String.IsNullOrEmpty(sFilePath) || !File.Exists(sFilePath))
                {
                    MessageBoxManager.Instance.Show(this, "Please select valid specification file", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return null;
                }
                // Quoted so that a path containing spaces stays one argument.
                sFilePath = '\"' + sFilePath + '\"';
            }

            #endregion
            Boolean newTask = false;
            TaskDefinition td = null;
            // In update mode a type that had no task yet still needs a fresh definition, and
            // newTask records that so a trigger and an action are added rather than edited.
            if (_update)
            {
                Task task = taskService.GetTask(strTask);
                if (task != null) { td = task.Definition; }
                else
                {
                    td = taskService.NewTask();
                    newTask = true;
                }
            }
            else
            {
                td = taskService.NewTask();
            }

            if (td == null)
                return null;
            try
            {
                // Setting the run level can throw. The failure is only logged, and the task is
                // registered with its default run level.
                td.Principal.RunLevel = TaskRunLevel.Highest;
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Debug, this, "Unable to set the Task: '{0}' to 'Run with highest privileges'", strTask, e);
            }
            td.RegistrationInfo.Description = "Schedule Migration";

            // Only the first trigger of an existing definition is moved; any other triggers are
            // kept unchanged.
            if (_update && !newTask)
                td.Triggers[0].StartBoundary = scheduleDate;
            else
            {
                Trigger trigger = Trigger.CreateTrigger(TaskTriggerType.Time);
                trigger.StartBoundary = scheduleDate;
                td.Triggers.Add(trigger);
            }

            String strArg = String.Empty;

            // Normal with Mini GUI gives "\"<project>\" /minigui /commit /schedule " with nothing
            // after schedule. Delta gives "\"<project>\"  /delta /schedule \"<spec>\"" with a
            // double space, because its mode is empty.
            strArg = String.Format("\"{0}\" {1} /{2} /schedule {3}", _projectFilePath, strMode, strdate, sFilePath);
            if (_update && !newTask)
            {
                // Every existing action is cast to ExecAction and given the new arguments, while
                // its executable path stays unchanged.
                foreach (Action action in td.Actions)
                {
                    ((ExecAction)action).Arguments = strArg;
                }
            }
            else
                td.Actions.Add(new ExecAction(Application.ExecutablePath,  strArg, null));
            return td;
        }

       
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Deletes whichever of the two tasks exist, after a Yes/No confirmation; unchecked boxes
        /// do not affect it.
        /// </summary>
        private void btnDelete_Click_1(object sender, EventArgs e)
        {
            if (MessageBoxManager.Instance.Show(this, " Are you sure you want to delete?", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
            {
                return;
            }

            using (var ts = new TaskService())
            {

                if (ts.GetTask(NormalTaskName) != null)
                    ts.RootFolder.DeleteTask(NormalTaskName);

                if (ts.GetTask(DeltaTaskName) != null)
                    ts.RootFolder.DeleteTask(DeltaTaskName);

            }
            Close();
            if (Talnelio.Common.Options.OptionSendScheduleCommitAddedEmailNotification)
               EmailHelper.SendMail("Deployer task deleted", "Deployer task deleted", null);

        }

        /// <summary>
        /// In update mode Save is relabelled; in create mode Delete is hidden, since there is
        /// nothing yet to delete.
        /// </summary>
        private void ScheduleCommitCommandsForm_Load(object sender, EventArgs e)
        {
            if (_update)
                btnSave.Text = "Update";
            else
                btnDelete.Hide();
        }

        public String NormalTaskName
        {
            get
            {
              // The name uses only the file name without folder or extension, so a project file
              // named Alpha.xyz gives Alpha_Normal.
              return Path.GetFileNameWithoutExtension(_projectFilePath) + "_Normal" ;
            }
        }

        public String DeltaTaskName
        {
            get
            {
            return       Path.GetFileNameWithoutExtension(_projectFilePath) + "_Delta" ;
            }
        }

        /// <summary>
        /// Opens a TaskService on each read and is true when at least one of the two named tasks
        /// exists.
        /// </summary>
        public Boolean IsUpdate
        {
            get
            {
                using (var ts = new TaskService())
                {
                    Task task = ts.GetTask(NormalTaskName);
                    Task deltatask = ts.GetTask(DeltaTaskName);

                    return task != null || deltatask != null;
                }
            }
        }

        /// <summary>
        /// Clearing this box forces Delta on, and Delta's handler does the same in reverse, so one
        /// type always stays selected. These handlers also run when the constructor changes
        /// Checked.
        /// </summary>
        private void checkBoxNormal_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxNormal.Checked)
            {
                EnableNormalParam(true);
            }
            else
            {
                EnableNormalParam(false);
                checkBoxDelta.Checked = true;
            }
        }

        private void checkBoxDelta_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxDelta.Checked)
            {
                EnableDeltaParam(true);
            }
            else
            {
                EnableDeltaParam(false);
                checkBoxNormal.Checked = true;
            }
        }

        /// <summary>
        /// Turns the Normal start and mode controls on or off together.
        /// </summary>
        private void EnableNormalParam(bool value)
        {
            lblStart.Enabled = value;
            lblMode.Enabled = value;
            txtNormaldate.Enabled = value;
            txtNormaltime.Enabled = value;
            rbtnMinigui.Enabled = value;
            rbtnNogui.Enabled = value;
        }
        /// <summary>
        /// Covers only the Delta start controls; the specification path box and Browse button stay
        /// enabled.
        /// </summary>
        private void EnableDeltaParam(bool value)
        {
            lblDeltaStart.Enabled = value;
            txtDeltadate.Enabled = value;
            txtDeltatime.Enabled = value;
        }

        /// <summary>
        /// Starts in the project file's folder and writes the selected path into txtFilePath, where
        /// CreateUpdateTaskByType checks it at save time.
        /// </summary>
        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (var openFile = new OpenFileDialog())
            {
                openFile.InitialDirectory = Path.GetDirectoryName(_projectFilePath);
                openFile.Filter = "xml files|*.xml*";
                openFile.RestoreDirectory = true;
                if (openFile.ShowDialog() == DialogResult.OK)
                {
                    txtFilePath.Text = openFile.FileName;
                }
            }
        }
        #endregion

        #region Windows Form Designer generated code

        private IContainer components;
        private DateTimePicker txtNormaltime;
        private DateTimePicker txtNormaldate;
        private GroupBox Choose;
        private RadioButton rbtnMinigui;
        private RadioButton rbtnNogui;
        private Button btnSave;
        private Button btnCancel;
        private Label lblStart;
        private Label lblMode;
        private Button btnDelete;
        private Label label1;
        private GroupBox groupBox2;
        private GroupBox groupBox1;
        private GroupBox groupBoxType;
        private CheckBox checkBoxDelta;
        private CheckBox checkBoxNormal;
        private Label label3;
        private Label lblDeltaStart;
        private DateTimePicker txtDeltatime;
        private DateTimePicker txtDeltadate;
        private Label lblpath;
        private TextBox txtFilePath;
        private Button btnBrowse;

        /// <summary>
        /// Releases designer components before the base form is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. Normal starts checked with Mini GUI selected, and Delta starts
        /// unchecked, which gives create mode its defaults before the constructor applies any
        /// existing task.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtNormaltime = new DateTimePicker();
            this.txtNormaldate = new DateTimePicker();
            this.Choose = new GroupBox();
            this.rbtnMinigui = new RadioButton();
            this.rbtnNogui = new RadioButton();
            this.btnSave = new Button();
            this.btnCancel = new Button();
            this.lblStart = new Label();
            this.lblMode = new Label();
            this.btnDelete = new Button();
            this.label1 = new Label();
            this.groupBox2 = new GroupBox();
            this.groupBoxType = new GroupBox();
            this.btnBrowse = new Button();
            this.lblpath = new Label();
            this.txtFilePath = new TextBox();
            this.lblDeltaStart = new Label();
            this.txtDeltatime = new DateTimePicker();
            this.txtDeltadate = new DateTimePicker();
            this.label3 = new Label();
            this.checkBoxDelta = new CheckBox();
            this.checkBoxNormal = new CheckBox();
            this.groupBox1 = new GroupBox();
            this.Choose.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBoxType.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtNormaltime
            // 
            this.txtNormaltime.CustomFormat = "";
            this.txtNormaltime.Format = DateTimePickerFormat.Time;
            this.txtNormaltime.Location = new Point(230, 34);
            this.txtNormaltime.Name = "txtNormaltime";
            this.txtNormaltime.ShowUpDown = true;
            this.txtNormaltime.Size = new Size(125, 20);
            this.txtNormaltime.TabIndex = 2;
            // 
            // txtNormaldate
            // 
            this.txtNormaldate.Format = DateTimePickerFormat.Short;
            this.txtNormaldate.Location = new Point(93, 34);
            this.txtNormaldate.Name = "txtNormaldate";
            this.txtNormaldate.Size = new Size(125, 20);
            this.txtNormaldate.TabIndex = 1;
            // 
            // Choose
            // 
            this.Choose.Controls.Add(this.rbtnMinigui);
            this.Choose.Controls.Add(this.rbtnNogui);
            this.Choose.Location = new Point(93, 58);
            this.Choose.Name = "Choose";
            this.Choose.Size = new Size(262, 39);
            this.Choose.TabIndex = 4;
            this.Choose.TabStop = false;
            // 
            // rbtnMinigui
            // 
            this.rbtnMinigui.Checked = true;
            this.rbtnMinigui.Location = new Point(6, 13);
            this.rbtnMinigui.Name = "rbtnMinigui";
            this.rbtnMinigui.Size = new Size(66, 17);
            this.rbtnMinigui.TabIndex = 0;
            this.rbtnMinigui.TabStop = true;
            this.rbtnMinigui.Text = "Mini GUI";
            this.rbtnMinigui.UseVisualStyleBackColor = true;
            // 
            // rbtnNogui
            // 
            this.rbtnNogui.Location = new Point(140, 13);
            this.rbtnNogui.Name = "rbtnNogui";
            this.rbtnNogui.Size = new Size(66, 17);
            this.rbtnNogui.TabIndex = 1;
            this.rbtnNogui.Text = "No GUI";
            this.rbtnNogui.UseVisualStyleBackColor = true;
            // 
            // btnSave
            // 
            this.btnSave.Location = new Point(247, 225);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(55, 23);
            this.btnSave.TabIndex = 8;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(309, 225);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(55, 23);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // lblStart
            // 
            this.lblStart.AutoSize = true;
            this.lblStart.Location = new Point(50, 40);
            this.lblStart.Name = "lblStart";
            this.lblStart.Size = new Size(32, 13);
            this.lblStart.TabIndex = 0;
            this.lblStart.Text = "Start:";
            this.lblStart.TextAlign = ContentAlignment.MiddleRight;
            // 
            // lblMode
            // 
            this.lblMode.AutoSize = true;
            this.lblMode.Location = new Point(50, 70);
            this.lblMode.Name = "lblMode";
            this.lblMode.Size = new Size(37, 13);
            this.lblMode.TabIndex = 3;
            this.lblMode.Text = "Mode:";
            this.lblMode.TextAlign = ContentAlignment.MiddleRight;
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new Point(185, 225);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new Size(55, 23);
            this.btnDelete.TabIndex = 7;
            this.btnDelete.Text = "Delete";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new EventHandler(this.btnDelete_Click_1);
            // 
            // label1
            // 
            this.label1.BackColor = SystemColors.Info;
            this.label1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Underline);
            this.label1.ForeColor = SystemColors.HotTrack;
            this.label1.Location = new Point(5, -6);
            this.label1.Name = "label1";
            this.label1.Size = new Size(365, 40);
            this.label1.TabIndex = 0;
            this.label1.Text = "Please ensure that the project file is not open in any Deployer instances during the scheduled time.";
            this.label1.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.groupBoxType);
            this.groupBox2.Controls.Add(this.btnDelete);
            this.groupBox2.Controls.Add(this.btnSave);
            this.groupBox2.Controls.Add(this.btnCancel);
            this.groupBox2.Location = new Point(2, -7);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(370, 258);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            // 
            // groupBoxType
            // 
            this.groupBoxType.Controls.Add(this.btnBrowse);
            this.groupBoxType.Controls.Add(this.lblpath);
            this.groupBoxType.Controls.Add(this.txtFilePath);
            this.groupBoxType.Controls.Add(this.lblDeltaStart);
            this.groupBoxType.Controls.Add(this.txtDeltatime);
            this.groupBoxType.Controls.Add(this.txtDeltadate);
            this.groupBoxType.Controls.Add(this.label3);
            this.groupBoxType.Controls.Add(this.checkBoxDelta);
            this.groupBoxType.Controls.Add(this.checkBoxNormal);
            this.groupBoxType.Controls.Add(this.lblStart);
            this.groupBoxType.Controls.Add(this.Choose);
            this.groupBoxType.Controls.Add(this.lblMode);
            this.groupBoxType.Controls.Add(this.txtNormaltime);
            this.groupBoxType.Controls.Add(this.txtNormaldate);
            this.groupBoxType.Location = new Point(3, 9);
            this.groupBoxType.Name = "groupBoxType";
            this.groupBoxType.Size = new Size(361, 209);
            this.groupBoxType.TabIndex = 11;
            this.groupBoxType.TabStop = false;
            this.groupBoxType.Text = "Type";
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new Point(300, 180);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new Size(55, 23);
            this.btnBrowse.TabIndex = 15;
            this.btnBrowse.Text = "Browse";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new EventHandler(this.btnBrowse_Click);
            // 
            // lblpath
            // 
            this.lblpath.AutoSize = true;
            this.lblpath.Location = new Point(14, 164);
            this.lblpath.Name = "lblpath";
            this.lblpath.Size = new Size(90, 13);
            this.lblpath.TabIndex = 14;
            this.lblpath.Text = "Specification File:";
            this.lblpath.TextAlign = ContentAlignment.MiddleRight;
            // 
            // txtFilePath
            // 
            this.txtFilePath.Location = new Point(14, 182);
            this.txtFilePath.Name = "txtFilePath";
            this.txtFilePath.Size = new Size(285, 20);
            this.txtFilePath.TabIndex = 13;
            // 
            // lblDeltaStart
            // 
            this.lblDeltaStart.AutoSize = true;
            this.lblDeltaStart.Location = new Point(50, 141);
            this.lblDeltaStart.Name = "lblDeltaStart";
            this.lblDeltaStart.Size = new Size(32, 13);
            this.lblDeltaStart.TabIndex = 10;
            this.lblDeltaStart.Text = "Start:";
            this.lblDeltaStart.TextAlign = ContentAlignment.MiddleRight;
            // 
            // txtDeltatime
            // 
            this.txtDeltatime.CustomFormat = "";
            this.txtDeltatime.Format = DateTimePickerFormat.Time;
            this.txtDeltatime.Location = new Point(230, 134);
            this.txtDeltatime.Name = "txtDeltatime";
            this.txtDeltatime.ShowUpDown = true;
            this.txtDeltatime.Size = new Size(125, 20);
            this.txtDeltatime.TabIndex = 12;
            // 
            // txtDeltadate
            // 
            this.txtDeltadate.Format = DateTimePickerFormat.Short;
            this.txtDeltadate.Location = new Point(93, 135);
            this.txtDeltadate.Name = "txtDeltadate";
            this.txtDeltadate.Size = new Size(125, 20);
            this.txtDeltadate.TabIndex = 11;
            // 
            // label3
            // 
            this.label3.BorderStyle = BorderStyle.Fixed3D;
            this.label3.Location = new Point(2, 103);
            this.label3.Name = "label3";
            this.label3.Size = new Size(353, 2);
            this.label3.TabIndex = 9;
            // 
            // checkBoxDelta
            // 
            this.checkBoxDelta.AutoSize = true;
            this.checkBoxDelta.Location = new Point(14, 112);
            this.checkBoxDelta.Name = "checkBoxDelta";
            this.checkBoxDelta.Size = new Size(51, 17);
            this.checkBoxDelta.TabIndex = 6;
            this.checkBoxDelta.Text = "Delta";
            this.checkBoxDelta.UseVisualStyleBackColor = true;
            this.checkBoxDelta.CheckedChanged += new EventHandler(this.checkBoxDelta_CheckedChanged);
            // 
            // checkBoxNormal
            // 
            this.checkBoxNormal.AutoSize = true;
            this.checkBoxNormal.Checked = true;
            this.checkBoxNormal.CheckState = CheckState.Checked;
            this.checkBoxNormal.Location = new Point(14, 17);
            this.checkBoxNormal.Name = "checkBoxNormal";
            this.checkBoxNormal.Size = new Size(59, 17);
            this.checkBoxNormal.TabIndex = 5;
            this.checkBoxNormal.Text = "Normal";
            this.checkBoxNormal.UseVisualStyleBackColor = true;
            this.checkBoxNormal.CheckedChanged += new EventHandler(this.checkBoxNormal_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new Point(2, 257);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(370, 36);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // ScheduleCommitCommandsForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(375, 297);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox2);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ScheduleCommitCommandsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Schedule Migrate";
            this.Load += new EventHandler(this.ScheduleCommitCommandsForm_Load);
            this.Choose.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBoxType.ResumeLayout(false);
            this.groupBoxType.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }

}

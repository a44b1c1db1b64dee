/*
 * Runs a commit (migration) of an info store's executed commands and then lists the commands that
 * failed or are still pending, so the user can pick which ones to run again. The constructor picks
 * one of two modes: with viewPending only the commands list is shown, otherwise the commit page
 * shows progress and the list is added when the run ends. Start runs an optional permission-check
 * command first and then StartCommitCommand, which clones the commit command and runs it
 * asynchronously; its Executed event returns to the UI thread through commitCmd_Executed and
 * UpdateCommandsPage. FillTreeView builds one tree node per persistent command and records it in
 * four lookup maps, and UpdateCommands later writes the checkbox states back into each command's
 * Commit flag before a retry or a close. Three timers run alongside: a one-second clock check for
 * automatic pause and resume, a one-second retry countdown, and a two-minute network throughput
 * sampler whose state is shared through static members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using Talnelio.Common;
using Talnelio.Common.Branding;
using Talnelio.Common.Collection;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Windows;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic.Reports;
using Talnelio.DE2.Common;
using Talnelio.DE2.BusinessLogic.MessageBoxes;
using Talnelio.DE2.GUI;
using Talnelio.DE2.BusinessLogic.GUI.Commands;

using Timer = System.Timers.Timer;

namespace Talnelio.DE2.BusinessLogic.GUI
{
    /// <summary>
    /// A dialog that hosts the commit progress page and the failed or pending commands page, and
    /// keeps the tree's checkboxes and the commands' Commit flags in step.
    /// </summary>
    public class PendingCommitCommandsForm : Form
    {
        // Holds the node to item information received during the FillTreeView call

        private readonly OneToListMap<object, TreeNode> _itemToNode = new OneToListMap<object, TreeNode>();
        /// <summary>
        /// Node to its InfoItem or InfoItemProperty; UpdateCommands only handles nodes found here,
        /// and GetNodeItem reads it before falling back to the command.
        /// </summary>
        private readonly Dictionary<TreeNode, object> _nodeToItem = new Dictionary<TreeNode, object>();
        /// <summary>
        /// Node to its command; treeView1_AfterSelect reads this for the failure text, and
        /// UpdateCommands writes the checkbox state into the command found here.
        /// </summary>
        private readonly Dictionary<TreeNode, CommitCommand> _nodeToCommand = new Dictionary<TreeNode, CommitCommand>();
        /// <summary>
        /// The reverse of _nodeToCommand, filled at the same moment; the per-type Check All and
        /// UnCheck All buttons use it to find the node for each command of a description.
        /// </summary>
        private readonly Dictionary<CommitCommand, TreeNode> _commandToNode = new Dictionary<CommitCommand, TreeNode>();
        /// <summary>
        /// Receives the commit report filename after each finished run whose command supplies one.
        /// </summary>
        private readonly List<string> _commitReports = new List<string>(2);
        private Button buttonTryAgain;
        private ToolTip toolTip1;
        private Button buttonReverseCheck;
        private Label lableSelectItemToCommit;
        private Label lableCommands;
        private Button buttonSave;
        private TreeView treeView1;
        private Button buttonShowCommands;
        private ListViewEx listViewCommands;
        private ColumnHeader columnHeader1;
        private TextBox textBoxError;
        private TabControl tabControl1;
        private TabPage tabPageCommands;
        private TabPage tabPageCommit;
        private Label labelCommands;
        private ProgressBar progressBar1;
        private Label labelProcess;
        private Panel panelCommands;
        private Panel panelCommit;
        private Panel panelMain;
        private Button buttonClose;
        private Button buttonCancelCommit;
        private Button buttonPauseCommit;
        private Button buttonResumeCommit;
        private Button buttonViewReport;
        private ExecutionReportPanel executionReportPanel1;
        private ColumnHeader columnHeader2;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Set once when the form is created and never changed, so the time-left estimate for a
        /// retry is still measured from when the form opened.
        /// </summary>
        private readonly DateTime _startTime = DateTime.Now;
        /// <summary>
        /// DateTime.MinValue means no commit has started yet; only the first StartCommitCommand
        /// call sets it, and it is passed to ViewCommitReportsForm.
        /// </summary>
        private DateTime _firstCommitDate = DateTime.MinValue;
        private Button buttonClearAllPendingCommands;
        private Button buttonCheckAllPendingCommands;
        /// <summary>
        /// True only while the cancel confirmation is open; FormClosing skips all of its own
        /// prompts while this is set.
        /// </summary>
        private bool _cancelling = false;
        private bool _pausing = false;
        /// <summary>
        /// PendingCommitCommandsForm_Closing cancels every close while this is false; it is false
        /// from the start of a commit run until the run ends or the permission check is given up.
        /// </summary>
        private bool _allowClose = true;
        private bool _resuming = false;
        private NotifyIcon notifyIcon1;
        private Button buttonOpen;

        /// <summary>
        /// Countdown length in one-second ticks; with OptionRetrySecond = 2 the countdown starts at
        /// 120 and, at one tick per second, lasts two minutes before the retry runs.
        /// </summary>
        private int duration = Options.OptionRetrySecond * 60;
        /// <summary>
        /// Automatic retries still allowed; retry() decrements it each time it starts a countdown,
        /// and nothing in this form sets it back.
        /// </summary>
        private int retryCount = Options.OptionRetryTimes;
        /// <summary>
        /// Sampling timer for network throughput; System.Timers.Timer raises Elapsed on a
        /// thread-pool thread, so TimerOnElapsed does not run on the UI thread.
        /// </summary>
        private Timer timer = new Timer();

        /// <summary>
        /// Byte counters of the first interface returned by GetAllNetworkInterfaces, taken when the
        /// form is built; TimerOnElapsed subtracts them to get the traffic since the last sample
        /// and then replaces them.
        /// </summary>
        private double previousbytessend = NetworkInterface.GetAllNetworkInterfaces()[0].GetIPv4Statistics().BytesSent;
        private double previousbytesreceived = NetworkInterface.GetAllNetworkInterfaces()[0].GetIPv4Statistics().BytesReceived;
        private NetworkInterface[] ArrNwInterfaces = NetworkInterface.GetAllNetworkInterfaces();
        private Button btnStartVerification;

        /// <summary>
        /// One-second UI timer that drives count_down; retry() stops and replaces it each time.
        /// </summary>
        private System.Windows.Forms.Timer autoRetry;
        /// <summary>
        /// Created only when OptionUseAutoPauseAndResume is set, so it stays null otherwise.
        /// </summary>
        private System.Windows.Forms.Timer autoPauseAndResume;

        /// <summary>
        /// Static, so it is shared with every other instance; StartCommitCommand sets it true and
        /// UpdateCommandsPage sets it false, and the next sample after that stops the timer.
        /// </summary>
        public static bool ContinueSpeedCheck = true;
        /// <summary>
        /// Number of automatic retries started; the countdown label shows this minus one, so the
        /// first retry shows no count.
        /// </summary>
        private int totalNumberCount;
        private Button button1;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        /// <summary>
        /// True while an automatic retry is pending; CommitFailedCommands then skips writing
        /// checkbox state back into the commands and skips the canceled-items summary.
        /// </summary>
        private bool isRetry ;
        /// <summary>
        /// Static throughput samples, each rounded to two decimals, appended by TimerOnElapsed and
        /// cleared once sampling stops.
        /// </summary>
        public static List<double> DownloadList = new List<double>();
        public static List<double> UploadList = new List<double>();
        private double downloadspeed;
        private double uploadspeed;

        /// <summary>
        /// Tracks whether tabPageCommands is currently in the tab control, so SetupCommandsPage
        /// adds it only once; CommitFailedCommands removes the page and clears this flag.
        /// </summary>
        private bool _existingCommandPage;
        /// <summary>
        /// Set when progress reaches 1 before the Load event; PendingCommitCommandsForm_Load then
        /// closes the form right away.
        /// </summary>
        private bool _signalClose;
        private bool _loaded;
        private readonly bool _viewPending;
        /// <summary>
        /// Set once a cancel is confirmed, which stops FormClosing from asking to cancel a second
        /// time.
        /// </summary>
        private bool _canceledCommit;
        /// <summary>
        /// Set by pause; while it is true FormClosing does not ask to cancel the running commit.
        /// </summary>
        private bool _pausedCommit;
        private bool _resumedCommit;
        private Command _startCommitCommand;
        private Command _checkPermissionsCommand;
        private InfoStore _infoStore;
        private InfoStoreVisualManager _visualManager;
        private IExecutionReport _report;
        /// <summary>
        /// Decides whether a node's new check state is copied to its children; it starts false, so
        /// the first AfterCheck event does not cascade downward.
        /// </summary>
        private bool _checkSubItems;
        /// <summary>
        /// Running count of checked nodes kept by OnAfterCheck, one up or down per event, including
        /// events raised by code; ClearAllNodes and FillTreeView set it back to zero.
        /// </summary>
        private int _checkedNodes;
        /// <summary>
        /// Number of nodes FillTreeView added; buttonTryAgain_Click compares it with _checkedNodes
        /// to decide whether to warn that some items will be left out.
        /// </summary>
        private int _nodesCount;

        public PendingCommitCommandsForm(InfoStore infoStore, string title, IExecutionReport report, Command startCommitCommand, Command checkPermissionsCommand, bool viewPending)
        {
            // Controls must exist before any of the setup below touches them.
            InitializeComponent();

            this.Icon = Branding.WindowsIcon;
            if (infoStore == null)
            {
                // Inside the designer a null store is allowed and the form is left without its
                // data.
                if (this.DesignMode) return;
                throw new ArgumentNullException("infoStore");
            }
            this._infoStore = infoStore;
            this._report = report;
            this._startCommitCommand = startCommitCommand;
            this._checkPermissionsCommand = checkPermissionsCommand;
            _viewPending = viewPending;
            // The visual manager may be null; only then are the tooltip and image list left unset.
            this._visualManager = infoStore.CreateVisualManager();
            if (this._visualManager != null)
            {
                this._visualManager.ToolTip = toolTip1;
                treeView1.ImageList = this._visualManager.ImageList;
            }
            // Both tab pages are removed here, and each mode adds back only the pages it needs.
            tabControl1.TabPages.Clear();
            if (viewPending)
            {
                // Pending-view mode: SetupCommandsPage fills the tree first, then the commands
                // panel replaces the tab control in panelMain so no tabs show, and Escape maps to
                // Close.
                SetupCommandsPage();
                panelMain.Controls.Clear();
                // Removes the cancel handler, so PerformClick on the cancel button from
                // FormClosing does nothing in this mode.
                this.buttonCancelCommit.Click -= new EventHandler(this.buttonCancelCommit_Click);
                panelMain.Controls.Add(panelCommands);
                // Must come after SetupCommandsPage, which sets Visible to true.
                buttonTryAgain.Visible = false;
                CancelButton = buttonClose;
            }
            else
            {
                // SetupCommitPage dereferences _startCommitCommand, so this mode needs a non-null
                // commit command.
                SetupCommitPage();
            }
            this.Text = title;
            this.AutoPauseAndResume();
            // Verification stays off for SharePoint 2019 and 2016 targets; commitCmd_Executed
            // repeats this check after it enables the button.
            if (Options.TargetInfostore.Equals(InfoStoreType.SPS2019.ToString()) || Options.TargetInfostore.Equals(InfoStoreType.SPS2016.ToString()))
            {
                btnStartVerification.Enabled = false;
            }

        }

        /// <summary>
        /// Hooks both the pause and the resume check to one one-second timer that keeps running for
        /// the life of the form.
        /// </summary>
        private void AutoPauseAndResume()
        {
            if (Options.OptionUseAutoPauseAndResume)
            {
                autoPauseAndResume = new System.Windows.Forms.Timer();
                autoPauseAndResume.Tick += auto_pause;
                autoPauseAndResume.Tick += auto_resume;
                autoPauseAndResume.Interval = 1000;
                autoPauseAndResume.Start();
            }
        }

        /// <summary>
        /// Compares times at minute precision, so every tick in the matching minute passes the
        /// test; buttonPauseCommit_Click disables its own button, and PerformClick on a disabled
        /// button does nothing, so later ticks in that minute have no effect.
        /// </summary>
        private void auto_pause(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(Options.OptionPauseTime))
            {
                // Convert.ToDateTime throws FormatException if the option text cannot be parsed; a
                // value of 14:30 formats as 02:30 PM and matches for the whole minute while the
                // clock shows 2:30 PM.
                if (Convert.ToDateTime(Options.OptionPauseTime).ToString("hh:mm tt").Equals(DateTime.Now.ToString("hh:mm tt")))
                {
                    buttonPauseCommit.PerformClick();
                }
            }
        }
        /// <summary>
        /// Mirror of auto_pause for OptionResumeTime; it clicks Resume, which disables its own
        /// button.
        /// </summary>
        private void auto_resume(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(Options.OptionResumeTime))
            {
                if (Convert.ToDateTime(Options.OptionResumeTime).ToString("hh:mm tt").Equals(DateTime.Now.ToString("hh:mm tt")))
                {
                    buttonResumeCommit.PerformClick();
                }
            }
        }

        /// <summary>
        /// Starts a countdown toward an automatic retry while retries remain; with OptionRetryTimes
        /// = 3, the first three calls each start a countdown and the fourth stops the timer and
        /// clears isRetry.
        /// </summary>
        private void retry()
        {
                // A zero or negative option turns automatic retry off entirely, and this method
                // then changes nothing.
                if (Options.OptionRetryTimes > 0)
                {
                    if (retryCount > 0)
                    {
                    // Marks the next CommitFailedCommands call as automatic, so it keeps the
                    // commands' current Commit flags rather than reading the checkboxes.
                    isRetry = true;
                        // A new timer is created on every call, and the one held in autoRetry
                        // before is stopped and replaced.
                        if (autoRetry != null)
                        {
                            autoRetry.Stop();
                        }
                        autoRetry = new System.Windows.Forms.Timer();
                        autoRetry.Tick += count_down;
                        autoRetry.Interval = 1000;
                        autoRetry.Start();
                        retryCount--;
                        totalNumberCount++;
                        Log.WriteLine(LogLevel.Info, "Migration is auto retry");
                    }
                    else
                    {
                        // Out of retries: the last countdown is stopped and isRetry is cleared, so
                        // the next manual retry reads the checkboxes again.
                        autoRetry.Stop();
                        isRetry = false;
                        Log.WriteLine(LogLevel.Info, "Migration is auto stop");
                    }
                }
        }

        /// <summary>
        /// Runs once per second. It counts duration down to zero, and on the next tick it resets
        /// duration and starts the retry, so a countdown from 120 shows 119 down to 0 and retries
        /// on the 121st tick.
        /// </summary>
        private void count_down(object sender, EventArgs e)
        {
            if (duration == 0)
            {
                autoRetry.Stop();
                duration = Options.OptionRetrySecond * 60;
                CommitFailedCommands();
            }
            else if (duration > 0)
            {
                duration--;
                if (totalNumberCount > 1)
                {
                    // totalNumberCount was already incremented for this countdown, so the second
                    // retry shows a total of 1.
                    labelProcess.Text = $"Total number of retries : {totalNumberCount-1} , Retrying in : {duration.ToString()} second";
                }
                else
                {
                    labelProcess.Text = $"Retrying in : {duration.ToString()} second";
                }
            }
        }

        /// <summary>
        /// Public entry point: runs the permission check if it is enabled, otherwise goes straight
        /// to the commit; if neither command is enabled nothing starts and the label keeps showing
        /// Connecting.
        /// </summary>
        public void Start()
        {
            if (_checkPermissionsCommand != null && _checkPermissionsCommand.Enabled)
            {
                this.labelProcess.Text = "Checking permissions...";
                // Registers the check's own report so its entries appear in the shared report;
                // OnPermissionsChecked unregisters it.
                if (_checkPermissionsCommand is IExecutionReportSupplier)
                    this._report.RegisterToReport(((IExecutionReportSupplier)_checkPermissionsCommand).ExecutionReport);
                // Subscribed once here; AskToChangeLogin reruns the same command without
                // subscribing again, and this handler still receives that result.
                _checkPermissionsCommand.Executed += OnPermissionsChecked;
                _checkPermissionsCommand.ExecuteAsync();
            }
            else if (this._startCommitCommand != null && this._startCommitCommand.Enabled)
            {
                this.labelProcess.Text = "Migrating commands...";
                this.buttonCancelCommit.Enabled = true;
                StartCommitCommand(false);
            }
        }

        /// <summary>
        /// Called when the permission check finishes, possibly off the UI thread, so it re-enters
        /// itself through Invoke before touching controls.
        /// </summary>
        private void OnPermissionsChecked(object sender, CommandExecutedEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new EventHandler<CommandExecutedEventArgs>(OnPermissionsChecked), sender, e);
                return;
            }
            this._report.UnregisterFromReport(((IExecutionReportSupplier)_checkPermissionsCommand).ExecutionReport);
            // A successful check with no enabled commit command leads to neither branch, and the
            // form stays in its commit-page state.
            if (e.Succeeded && this._startCommitCommand != null && this._startCommitCommand.Enabled)
            {
                this.labelProcess.Text = "Migrating commands...";
                this.buttonCancelCommit.Enabled = true;
                StartCommitCommand(false);
            }
            else if (!e.Succeeded)
            {
                AskToChangeLogin();
            }
        }

        /// <summary>
        /// Offers new login details only when the visual manager has a connect form; Yes reruns the
        /// permission check, whose result returns to OnPermissionsChecked, and No gives up and
        /// unlocks closing through UpdateCommitPage.
        /// </summary>
        private void AskToChangeLogin()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(AskToChangeLogin));
                return;
            }
            if (_visualManager.GetTypeConnectToForm != null && MessageBoxManager.Instance.Show(this, "Commit.ChangeLoginDetails") == DialogResult.Yes)
            {
                this._checkPermissionsCommand.ExecuteAsync();
            }
            else
            {
                UpdateCommitPage();
            }
        }

        /// <summary>
        /// Detaches every tree node, empties the maps, and disposes the visual manager this form
        /// created through CreateVisualManager before the base Form disposes its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _checkPermissionsCommand = null;
                if (_commitReports != null)
                {
                    _commitReports.Clear();
                }
                _infoStore = null;
                if (_itemToNode != null)
                {
                    foreach (var kvp in _itemToNode)
                    {
                        foreach (TreeNode node in kvp.Value)
                        {
                            node.Remove();
                        }
                        kvp.Value.Clear();
                    }
                    _itemToNode.Clear();
                }
                if (_nodeToCommand != null)
                {
                    _nodeToCommand.Clear();
                }
                if (_commandToNode != null)
                {
                    _commandToNode.Clear();
                }
                if (_nodeToItem != null)
                {
                    _nodeToItem.Clear();
                }
                _report = null;
                _startCommitCommand = null;
                if (_visualManager != null)
                {
                    _visualManager.Dispose();
                    _visualManager = null;
                }
                this.treeView1.Nodes.Clear();
                if (components != null)
                {
                    components.Dispose();
                }
                // Forces a full garbage collection after the tree and maps are released.
                GC.Collect();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.buttonTryAgain = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.buttonReverseCheck = new System.Windows.Forms.Button();
            this.lableSelectItemToCommit = new System.Windows.Forms.Label();
            this.lableCommands = new System.Windows.Forms.Label();
            this.buttonSave = new System.Windows.Forms.Button();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.buttonShowCommands = new System.Windows.Forms.Button();
            this.listViewCommands = new Talnelio.Common.Windows.ListViewEx();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.textBoxError = new System.Windows.Forms.TextBox();
            this.panelCommands = new System.Windows.Forms.Panel();
            this.button1 = new System.Windows.Forms.Button();
            this.buttonClearAllPendingCommands = new System.Windows.Forms.Button();
            this.buttonCheckAllPendingCommands = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageCommit = new System.Windows.Forms.TabPage();
            this.panelCommit = new System.Windows.Forms.Panel();
            this.executionReportPanel1 = new Talnelio.Common.ExecutionReport.ExecutionReportPanel();
            this.buttonCancelCommit = new System.Windows.Forms.Button();
            this.buttonPauseCommit = new System.Windows.Forms.Button();
            this.buttonResumeCommit = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.labelProcess = new System.Windows.Forms.Label();
            this.labelCommands = new System.Windows.Forms.Label();
            this.tabPageCommands = new System.Windows.Forms.TabPage();
            this.panelMain = new System.Windows.Forms.Panel();
            this.buttonViewReport = new System.Windows.Forms.Button();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.buttonOpen = new System.Windows.Forms.Button();
            this.btnStartVerification = new System.Windows.Forms.Button();
            this.panelCommands.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPageCommit.SuspendLayout();
            this.panelCommit.SuspendLayout();
            this.tabPageCommands.SuspendLayout();
            this.panelMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonTryAgain
            // 
            this.buttonTryAgain.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.buttonTryAgain.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonTryAgain.Location = new System.Drawing.Point(304, 358);
            this.buttonTryAgain.Name = "buttonTryAgain";
            this.buttonTryAgain.Size = new System.Drawing.Size(88, 23);
            this.buttonTryAgain.TabIndex = 1;
            this.buttonTryAgain.Text = "Try Again";
            this.buttonTryAgain.Click += new System.EventHandler(this.buttonTryAgain_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonClose.Location = new System.Drawing.Point(378, 440);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(88, 23);
            this.buttonClose.TabIndex = 2;
            this.buttonClose.Text = "Close";
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // buttonReverseCheck
            // 
            this.buttonReverseCheck.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.buttonReverseCheck.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonReverseCheck.Location = new System.Drawing.Point(8, 358);
            this.buttonReverseCheck.Name = "buttonReverseCheck";
            this.buttonReverseCheck.Size = new System.Drawing.Size(88, 23);
            this.buttonReverseCheck.TabIndex = 3;
            this.buttonReverseCheck.Text = "Reverse check";
            this.buttonReverseCheck.Visible = false;
            this.buttonReverseCheck.Click += new System.EventHandler(this.buttonReverseCheck_Click);
            // 
            // lableSelectItemToCommit
            // 
            this.lableSelectItemToCommit.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lableSelectItemToCommit.Location = new System.Drawing.Point(8, 8);
            this.lableSelectItemToCommit.Name = "lableSelectItemToCommit";
            this.lableSelectItemToCommit.Size = new System.Drawing.Size(232, 16);
            this.lableSelectItemToCommit.TabIndex = 4;
            this.lableSelectItemToCommit.Text = "Select items to be committed:";
            // 
            // lableCommands
            // 
            this.lableCommands.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.lableCommands.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lableCommands.Location = new System.Drawing.Point(112, 336);
            this.lableCommands.Name = "lableCommands";
            this.lableCommands.Size = new System.Drawing.Size(176, 16);
            this.lableCommands.TabIndex = 6;
            this.lableCommands.Text = "Total items: 0";
            // 
            // buttonSave
            // 
            this.buttonSave.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.buttonSave.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonSave.Location = new System.Drawing.Point(354, 320);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(88, 23);
            this.buttonSave.TabIndex = 8;
            this.buttonSave.Text = "Save As...";
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // treeView1
            // 
            this.treeView1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.treeView1.CheckBoxes = true;
            this.treeView1.Location = new System.Drawing.Point(8, 24);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(434, 152);
            this.treeView1.TabIndex = 9;
            this.treeView1.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterCheck);
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            // 
            // buttonShowCommands
            // 
            this.buttonShowCommands.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.buttonShowCommands.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonShowCommands.Location = new System.Drawing.Point(8, 320);
            this.buttonShowCommands.Name = "buttonShowCommands";
            this.buttonShowCommands.Size = new System.Drawing.Size(88, 23);
            this.buttonShowCommands.TabIndex = 8;
            this.buttonShowCommands.Text = "Hide Summary";
            this.buttonShowCommands.Click += new System.EventHandler(this.buttonShowCommands_Click);
            // 
            // listViewCommands
            // 
            this.listViewCommands.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.listViewCommands.Columns.AddRange(new ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.listViewCommands.FullRowSelect = true;
            this.listViewCommands.HideSelection = false;
            this.listViewCommands.Location = new System.Drawing.Point(8, 208);
            this.listViewCommands.MultiSelect = false;
            this.listViewCommands.Name = "listViewCommands";
            this.listViewCommands.ShowControlOnlyWhenSelected = false;
            this.listViewCommands.Size = new System.Drawing.Size(434, 104);
            this.listViewCommands.TabIndex = 10;
            this.listViewCommands.UseCompatibleStateImageBehavior = false;
            this.listViewCommands.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Command Type";
            this.columnHeader1.Width = 160;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Count";
            this.columnHeader2.Width = 50;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Check All";
            this.columnHeader3.Width = 80;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "UnCheck All";
            this.columnHeader4.Width = 80;
            // 
            // textBoxError
            // 
            this.textBoxError.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.textBoxError.Location = new System.Drawing.Point(8, 176);
            this.textBoxError.Multiline = true;
            this.textBoxError.Name = "textBoxError";
            this.textBoxError.ReadOnly = true;
            this.textBoxError.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxError.Size = new System.Drawing.Size(434, 32);
            this.textBoxError.TabIndex = 11;
            // 
            // panelCommands
            // 
            this.panelCommands.Controls.Add(this.button1);
            this.panelCommands.Controls.Add(this.buttonClearAllPendingCommands);
            this.panelCommands.Controls.Add(this.buttonCheckAllPendingCommands);
            this.panelCommands.Controls.Add(this.lableCommands);
            this.panelCommands.Controls.Add(this.buttonTryAgain);
            this.panelCommands.Controls.Add(this.buttonReverseCheck);
            this.panelCommands.Controls.Add(this.buttonSave);
            this.panelCommands.Controls.Add(this.treeView1);
            this.panelCommands.Controls.Add(this.buttonShowCommands);
            this.panelCommands.Controls.Add(this.listViewCommands);
            this.panelCommands.Controls.Add(this.textBoxError);
            this.panelCommands.Controls.Add(this.lableSelectItemToCommit);
            this.panelCommands.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelCommands.Location = new System.Drawing.Point(0, 0);
            this.panelCommands.Name = "panelCommands";
            this.panelCommands.Size = new System.Drawing.Size(450, 390);
            this.panelCommands.TabIndex = 12;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(196, 358);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 13;
            this.button1.Text = "Remove";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Visible = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // buttonClearAllPendingCommands
            // 
            this.buttonClearAllPendingCommands.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.buttonClearAllPendingCommands.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonClearAllPendingCommands.Location = new System.Drawing.Point(8, 358);
            this.buttonClearAllPendingCommands.Name = "buttonClearAllPendingCommands";
            this.buttonClearAllPendingCommands.Size = new System.Drawing.Size(88, 23);
            this.buttonClearAllPendingCommands.TabIndex = 12;
            this.buttonClearAllPendingCommands.Text = "Clear All";
            this.buttonClearAllPendingCommands.Click += new System.EventHandler(this.buttonClearAllPendingCommands_Click);
            // 
            // buttonCheckAllPendingCommands
            // 
            this.buttonCheckAllPendingCommands.Anchor = ((AnchorStyles)((AnchorStyles.Bottom)));
            this.buttonCheckAllPendingCommands.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCheckAllPendingCommands.Location = new System.Drawing.Point(102, 358);
            this.buttonCheckAllPendingCommands.Name = "buttonCheckAllPendingCommands";
            this.buttonCheckAllPendingCommands.Size = new System.Drawing.Size(88, 23);
            this.buttonCheckAllPendingCommands.TabIndex = 12;
            this.buttonCheckAllPendingCommands.Text = "Check All";
            this.buttonCheckAllPendingCommands.Click += new System.EventHandler(this.buttonCheckAllPendingCommands_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPageCommit);
            this.tabControl1.Controls.Add(this.tabPageCommands);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(458, 416);
            this.tabControl1.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
            this.tabControl1.TabIndex = 13;
            // 
            // tabPageCommit
            // 
            this.tabPageCommit.Controls.Add(this.panelCommit);
            this.tabPageCommit.Location = new System.Drawing.Point(4, 22);
            this.tabPageCommit.Name = "tabPageCommit";
            this.tabPageCommit.Size = new System.Drawing.Size(450, 390);
            this.tabPageCommit.TabIndex = 0;
            this.tabPageCommit.Text = "Migrate";
            // 
            // panelCommit
            // 
            this.panelCommit.Controls.Add(this.executionReportPanel1);
            this.panelCommit.Controls.Add(this.buttonCancelCommit);
            this.panelCommit.Controls.Add(this.buttonPauseCommit);
            this.panelCommit.Controls.Add(this.buttonResumeCommit);
            this.panelCommit.Controls.Add(this.progressBar1);
            this.panelCommit.Controls.Add(this.labelProcess);
            this.panelCommit.Controls.Add(this.labelCommands);
            this.panelCommit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelCommit.Location = new System.Drawing.Point(0, 0);
            this.panelCommit.Name = "panelCommit";
            this.panelCommit.Size = new System.Drawing.Size(450, 390);
            this.panelCommit.TabIndex = 0;
            // 
            // executionReportPanel1
            // 
            this.executionReportPanel1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.executionReportPanel1.AutoFitColumns = false;
            this.executionReportPanel1.Description = "Execution report:";
            this.executionReportPanel1.Location = new System.Drawing.Point(0, 88);
            this.executionReportPanel1.Name = "executionReportPanel1";
            this.executionReportPanel1.Report = null;
            this.executionReportPanel1.ShowErrorsOnly = false;
            this.executionReportPanel1.Size = new System.Drawing.Size(450, 263);
            this.executionReportPanel1.TabIndex = 14;
            // 
            // buttonCancelCommit
            // 
            this.buttonCancelCommit.Anchor = ((AnchorStyles)((AnchorStyles.Bottom)));
            this.buttonCancelCommit.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCancelCommit.Location = new System.Drawing.Point(351, 358);
            this.buttonCancelCommit.Name = "buttonCancelCommit";
            this.buttonCancelCommit.Size = new System.Drawing.Size(88, 23);
            this.buttonCancelCommit.TabIndex = 10;
            this.buttonCancelCommit.Text = "Cancel";
            this.buttonCancelCommit.Click += new System.EventHandler(this.buttonCancelCommit_Click);
            // 
            // buttonPauseCommit
            // 
            this.buttonPauseCommit.Anchor = ((AnchorStyles)((AnchorStyles.Bottom)));
            this.buttonPauseCommit.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonPauseCommit.Location = new System.Drawing.Point(165, 358);
            this.buttonPauseCommit.Name = "buttonPauseCommit";
            this.buttonPauseCommit.Size = new System.Drawing.Size(88, 23);
            this.buttonPauseCommit.TabIndex = 10;
            this.buttonPauseCommit.Text = "Pause";
            this.buttonPauseCommit.Click += new System.EventHandler(this.buttonPauseCommit_Click);
            // 
            // buttonResumeCommit
            // 
            this.buttonResumeCommit.Anchor = ((AnchorStyles)((AnchorStyles.Bottom)));
            this.buttonResumeCommit.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonResumeCommit.Location = new System.Drawing.Point(258, 358);
            this.buttonResumeCommit.Name = "buttonResumeCommit";
            this.buttonResumeCommit.Size = new System.Drawing.Size(88, 23);
            this.buttonResumeCommit.TabIndex = 10;
            this.buttonResumeCommit.Text = "Resume";
            this.buttonResumeCommit.Click += new System.EventHandler(this.buttonResumeCommit_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.progressBar1.Location = new System.Drawing.Point(8, 40);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(434, 16);
            this.progressBar1.TabIndex = 12;
            // 
            // labelProcess
            // 
            this.labelProcess.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.labelProcess.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelProcess.Location = new System.Drawing.Point(8, 8);
            this.labelProcess.Name = "labelProcess";
            this.labelProcess.Size = new System.Drawing.Size(434, 32);
            this.labelProcess.TabIndex = 11;
            this.labelProcess.Text = "Connecting...";
            // 
            // labelCommands
            // 
            this.labelCommands.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.labelCommands.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelCommands.Location = new System.Drawing.Point(8, 56);
            this.labelCommands.Name = "labelCommands";
            this.labelCommands.Size = new System.Drawing.Size(434, 32);
            this.labelCommands.TabIndex = 13;
            // 
            // tabPageCommands
            // 
            this.tabPageCommands.Controls.Add(this.panelCommands);
            this.tabPageCommands.Location = new System.Drawing.Point(4, 22);
            this.tabPageCommands.Name = "tabPageCommands";
            this.tabPageCommands.Size = new System.Drawing.Size(450, 390);
            this.tabPageCommands.TabIndex = 0;
            this.tabPageCommands.Text = "Commands";
            // 
            // panelMain
            // 
            this.panelMain.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.panelMain.Controls.Add(this.tabControl1);
            this.panelMain.Location = new System.Drawing.Point(8, 8);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(458, 416);
            this.panelMain.TabIndex = 14;
            // 
            // buttonViewReport
            // 
            this.buttonViewReport.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.buttonViewReport.Enabled = false;
            this.buttonViewReport.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonViewReport.Location = new System.Drawing.Point(282, 440);
            this.buttonViewReport.Name = "buttonViewReport";
            this.buttonViewReport.Size = new System.Drawing.Size(88, 23);
            this.buttonViewReport.TabIndex = 15;
            this.buttonViewReport.Text = "&View Reports";
            this.buttonViewReport.Click += new System.EventHandler(this.buttonViewReport_Click);
            // 
            // buttonOpen
            // 
            this.buttonOpen.Location = new System.Drawing.Point(186, 440);
            this.buttonOpen.Name = "buttonOpen";
            this.buttonOpen.Size = new System.Drawing.Size(88, 23);
            this.buttonOpen.TabIndex = 16;
            this.buttonOpen.Text = "Open";
            this.buttonOpen.UseVisualStyleBackColor = true;
            this.buttonOpen.Click += new System.EventHandler(this.buttonOpen_Click);
            // 
            // btnStartVerification
            // 
            this.btnStartVerification.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnStartVerification.Enabled = false;
            this.btnStartVerification.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnStartVerification.Location = new System.Drawing.Point(78, 440);
            this.btnStartVerification.Name = "btnStartVerification";
            this.btnStartVerification.Size = new System.Drawing.Size(100, 23);
            this.btnStartVerification.TabIndex = 17;
            this.btnStartVerification.Text = "&Start Verification";
            this.btnStartVerification.Click += new System.EventHandler(this.btnStartVerification_Click);
            // 
            // PendingCommitCommandsForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(476, 472);
            this.Controls.Add(this.buttonOpen);
            this.Controls.Add(this.btnStartVerification);
            this.Controls.Add(this.panelMain);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonViewReport);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PendingCommitCommandsForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Failed Commands";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.PendingCommitCommandsForm_Closing);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PendingCommitCommandsForm_FormClosing);
            this.Load += new System.EventHandler(this.PendingCommitCommandsForm_Load);
            this.panelCommands.ResumeLayout(false);
            this.panelCommands.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPageCommit.ResumeLayout(false);
            this.panelCommit.ResumeLayout(false);
            this.tabPageCommands.ResumeLayout(false);
            this.panelMain.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Rebuilds the summary list with one row per command Description; the grouping runs as an
        /// unordered parallel query, so rows can appear in any order.
        /// </summary>
        private void FillListView()
        {
            listViewCommands.Items.Clear();
            // Groups every executed command, including ones FillTreeView shows no node for, so the
            // counts here can be larger than the tree's total.
            foreach (var cGroup in _infoStore.ExecutedCommands.AsParallel().GroupBy(cmd => cmd.Description))
            {
                AddCommandTypeToListView(cGroup);
            }
        }

        /// <summary>
        /// Adds one row and two embedded buttons for a group; for a group keyed "Add Item" with
        /// five commands the row reads "Add Item", "5", and both buttons carry "Add Item" as their
        /// Tag for the click handlers.
        /// </summary>
        private void AddCommandTypeToListView(IGrouping<string, Command> group)
        {
            Button btnCheckAll = new Button();
            btnCheckAll.Text = "Check All";
            btnCheckAll.Height = 17;
            btnCheckAll.Click += new EventHandler(buttonCheckAll_Click);
            btnCheckAll.Tag = group.Key;
            Button btnUncheckAll = new Button();
            btnUncheckAll.Text = "UnCheck All";
            btnUncheckAll.Height = 17;
            btnUncheckAll.Click += new EventHandler(buttonUnCheckAll_Click);
            btnUncheckAll.Tag = group.Key;

            ListViewItem item = new ListViewItem(new string[] { group.Key, group.AsParallel().Count().ToString() });
            item.Tag = group.Key;
            listViewCommands.Items.Add(item);
            // Columns 2 and 3 are the Check All and UnCheck All columns; the buttons are placed by
            // the row index the ListView assigned when the item was added.
            listViewCommands.AddEmbeddedControl(btnCheckAll, 2, item.Index, DockStyle.None);
            listViewCommands.AddEmbeddedControl(btnUncheckAll, 3, item.Index, DockStyle.None);
        }

        /// <summary>
        /// Clears Commit on every command whose Description matches the button's Tag and that has a
        /// node; Cast throws InvalidCastException if a matching command is not a CommitCommand.
        /// </summary>
        private void buttonUnCheckAll_Click(object sender, EventArgs e)
        {
            string cmdDescription = ((Button)sender).Tag.ToString();
            var commands = _infoStore.ExecutedCommands.Where(cmd => cmd.Description == cmdDescription).Cast<CommitCommand>();
            // While this is set, OnAfterCheck still updates the checked count but skips cascading
            // to children and parents, so only nodes of this type change.
            CheckingCommandsByType = true;
            foreach (var c in commands)
            {
                TreeNode node;
                if (_commandToNode.TryGetValue(c, out node))
                {
                    // The flag is set directly because a changed checkbox only reaches the command
                    // later, through UpdateCommands.
                    c.Commit = false;
                    if (node.Checked)
                    {
                        node.Checked = false;
                    }
                }
            }
            CheckingCommandsByType = false;
        }

        /// <summary>
        /// Same as buttonUnCheckAll_Click but sets Commit and checks each node; ancestors of these
        /// nodes stay as they were because cascading is off.
        /// </summary>
        private void buttonCheckAll_Click(object sender, EventArgs e)
        {
            string cmdDescription = ((Button)sender).Tag.ToString();
            var commands = _infoStore.ExecutedCommands.Where(cmd => cmd.Description == cmdDescription).Cast<CommitCommand>();
            CheckingCommandsByType = true;
            foreach (var c in commands)
            {
                TreeNode node;
                if (_commandToNode.TryGetValue(c, out node))
                {
                    c.Commit = true;
                    if (!node.Checked)
                    {
                        node.Checked = true;
                    }
                }
            }
            CheckingCommandsByType = false;
        }

        /// <summary>
        /// Clears the tree and all four maps, then adds one node per persistent command in
        /// ExecutedCommandsOrdered order and records it in every map; nodes are nested only when an
        /// ancestor item's node was already added earlier in that order.
        /// </summary>
        protected void FillTreeView()
        {
            IEnumerable<Command> failedCommands = _infoStore.ExecutedCommands;

            if (failedCommands == null)
            {
                throw new NullReferenceException("failedCommands");
            }
            // The maps must be cleared together with the tree; Dictionary.Add below would throw if
            // an old command or node were still present.
            treeView1.Nodes.Clear();
            this._nodeToItem.Clear();
            this._nodeToCommand.Clear();
            this._commandToNode.Clear();
            this._itemToNode.Clear();
            _nodesCount = 0;
            _checkedNodes = 0;
            // Resetting both counters before adding nodes matters because the Checked assignments
            // below raise AfterCheck, which counts each node again.
            lableCommands.Text = string.Format("Total items: {0}", _nodesCount);
            if (_infoStore.ExecutedCommands.Count == 0)
            {
                return;
            }

            // The cast throws InvalidCastException for any ordered command that is not a
            // CommitCommand.
            foreach (CommitCommand cmd in _infoStore.ExecutedCommandsOrdered(this._report))
            {
                if (cmd is IPersistentCommand)
                {
                    // Property commands are always added at the root, described by the first entry
                    // of CommitProperties; the node shows the item's Url when there is an item,
                    // otherwise the property's DisplayName.
                    if (cmd is CommitPropertyCommand)
                    {
                        int imageIndex = 0;
                        string url;
                        InfoItemProperty property = (InfoItemProperty)((CommitPropertyCommand)cmd).CommitProperties[0];
                        if (cmd.CommitInfoItem != null)
                        {
                            imageIndex = this._visualManager.GetSelectedImageListIcon(cmd.CommitInfoItem);
                            url = cmd.CommitInfoItem.Url;
                        }
                        else
                        {
                            url = property.DisplayName;
                        }
                        TreeNode node = new TreeNode(cmd.Description + ": " + url, imageIndex, imageIndex);
                        // The message is wrapped twice, so a FailureMessage of "Access denied"
                        // gives "  [   [ Access denied ] ]" while a pending command gives "  [
                        // Pending ]".
                        string result = cmd.FailureMessage == null ? "Pending" : "  [ " + cmd.FailureMessage + " ]";
                        node.Text += "  [ " + result + " ]";
                        treeView1.Nodes.Add(node);
                        _nodesCount++;

                        // A new node starts unchecked, so only commands with Commit true raise
                        // AfterCheck here; that event counts the node and, if Try Again was
                        // disabled and retries are on, can also start a retry countdown.
                        if (node.Checked != cmd.Commit)
                        {
                            node.Checked = cmd.Commit;
                        }
                        AddItemNode(property, node);
                        this._nodeToItem.Add(node, property);
                        this._nodeToCommand.Add(node, cmd);
                        this._commandToNode.Add(cmd, node);
                    }
                    else if (cmd is CommitItemCommand)
                    {
                        // Skips deletions that the deployment itself ran when their item is
                        // already gone; any other command here has its CommitInfoItem dereferenced
                        // below.
                        if (!(cmd.CommitInfoItem == null && cmd is DeleteItemCommand && cmd.DeploymentExecutedDeleteCommand))
                        {
                            TreeNode node = null;
                            // The first ancestor in Ancestors order that already has a node
                            // becomes the parent; the first node recorded for that item is used.
                            foreach (InfoItem item in cmd.CommitInfoItem.Ancestors)
                            {
                                if (_itemToNode.ContainsKey(item))
                                {
                                    node = GetItemNodes(item)[0];
                                    break;
                                }
                            }

                            int imageIndex = this._visualManager.GetSelectedImageListIcon(cmd.CommitInfoItem);
                            TreeNode treeNode = new TreeNode(cmd.Description + ": " + cmd.CommitInfoItem.Url, imageIndex, imageIndex);
                            string result = cmd.FailureMessage;
                            if (result == null)
                            {
                                result = "Pending";
                            }
                            else
                            {
                                // The Url is already in the node text, so occurrences of it inside
                                // the failure message are shortened to "...".
                                result = result.Replace(cmd.CommitInfoItem.Url, "...");
                            }
                            treeNode.Text += "  [ " + result + " ]";
                            // The Tag holds the command so GetAllCommandFromTreeNode can collect
                            // it; property nodes get no Tag.
                            treeNode.Tag = cmd;
                            if (node == null)
                            {
                                treeView1.Nodes.Add(treeNode);
                            }
                            else
                            {
                                node.Nodes.Add(treeNode);
                            }

                            _nodesCount++;

                            // Same check-state sync as for property nodes, with the same effect on
                            // the AfterCheck counters.
                            if (treeNode.Checked != cmd.Commit)
                            {
                                treeNode.Checked = cmd.Commit;
                            }

                            AddItemNode(cmd.CommitInfoItem, treeNode);
                            this._nodeToItem.Add(treeNode, cmd.CommitInfoItem);
                            this._nodeToCommand.Add(treeNode, cmd);
                            // Dictionary.Add throws ArgumentException if the same command appears
                            // twice in the ordered sequence.
                            this._commandToNode.Add(cmd, treeNode);
                        }
                    }
                }
            }

            lableCommands.Text = "Total items: " + _nodesCount.ToString();
        }

        #region Nodes management

        /// <summary>
        /// The indexer expects the key to be present; FillTreeView checks ContainsKey before
        /// calling this.
        /// </summary>
        private IList<TreeNode> GetItemNodes(object item)
        {
            return _itemToNode[item];
        }

        private void AddItemNode(object item, TreeNode node)
        {
            _itemToNode.AddValue(item, node);
        }

        #endregion

        /// <summary>
        /// True only while the per-type Check All and UnCheck All handlers run; OnAfterCheck reads
        /// it to skip cascading.
        /// </summary>
        private bool CheckingCommandsByType
        {
            get;
            set;
        }

        /// <summary>
        /// Handles every check change, whether from the user, FillTreeView, or the cascades below,
        /// so its counting has to hold for code-driven changes as well.
        /// </summary>
        private void OnAfterCheck(object sender, TreeViewEventArgs e)
        {
            // refreshes the checked node count
            if (e.Node.Checked)
                _checkedNodes++;
            else
                _checkedNodes--;

            // Try Again is enabled when the count goes above zero while the button is disabled,
            // and an automatic retry countdown starts at that moment if retries are on.
            if (_checkedNodes > 0 && !buttonTryAgain.Enabled)
            {
                buttonTryAgain.Enabled = true;
                if (Options.OptionUseRetryOption)
                {
                    retry();
                }
            }
            else
            {
                if (_checkedNodes == 0 && buttonTryAgain.Enabled)
                {
                    buttonTryAgain.Enabled = false;
                }
            }

            // Cascade order: children first take this node's state, each of their own AfterCheck
            // events repeating this down the subtree; then, for a check only, the parent is
            // checked with _checkSubItems off, so the parent's handler checks its own parent but
            // not its other children, and the chain climbs to the root without touching siblings.
            if (!CheckingCommandsByType)
            {
                if (_checkSubItems)
                {
                    CheckAllSubItems(e.Node, e.Node.Checked);
                }

                _checkSubItems = false;
                // Unchecking never unchecks a parent, so a parent can stay checked with all its
                // children cleared.
                if (e.Node.Checked)
                {
                    CheckAllParentNodes(e.Node, e.Node.Checked);
                }
                _checkSubItems = true;
            }
        }

        /// <summary>
        /// Goes up only one level; the parent's own AfterCheck event carries the change further up.
        /// </summary>
        protected static void CheckAllParentNodes(TreeNode node, bool check)
        {
            if (node.Parent != null)
            {
                if (node.Parent.Checked != check)
                {
                    node.Parent.Checked = check;
                }
            }
        }

        /// <summary>
        /// Goes down only one level; each child's AfterCheck event carries the change deeper while
        /// _checkSubItems is true.
        /// </summary>
        protected static void CheckAllSubItems(TreeNode node, bool check)
        {
            foreach (TreeNode myNode in node.Nodes)
            {
                if (myNode.Checked != check)
                {
                    myNode.Checked = check;
                }
            }

        }

        /// <summary>
        /// Writes checkbox states back into the commands, recursing only beneath nodes found in the
        /// maps, and returns one line for each unchecked node whose command still targets that
        /// node's item or property, for example "urlA\r\nurlB\r\n" for two unchecked item nodes.
        /// </summary>
        protected string UpdateCommands(TreeNodeCollection nodes, bool generateSummary)
        {
            StringBuilder sb = new StringBuilder();
            foreach (TreeNode node in nodes)
            {
                CommitCommand cc;
                if (_nodeToItem.ContainsKey(node) && _nodeToCommand.TryGetValue(node, out cc))
                {
                    if (cc is CommitItemCommand)
                    {
                        InfoItem item = _nodeToItem[node] as InfoItem;
                        if (node.Checked)
                        {
                            // A checked item node rebinds the command to the node's item and sets
                            // Commit, so checking a node always makes its command run on the next
                            // commit.
                            if (cc.CommitInfoItem == null || cc.CommitInfoItem != item)
                            {
                                cc.CommitInfoItem = item;
                            }
                            if (!cc.Commit)
                            {
                                cc.Commit = true;
                            }
                        }
                        else if (!node.Checked && cc.CommitInfoItem == item)
                        {
                            // An unchecked node clears Commit only while the command still points
                            // at this node's item, so it does not undo a command that was already
                            // rebound elsewhere.
                            cc.Commit = false;
                            if (generateSummary)
                            {
                                sb.Append(item.Url).Append("\r\n");
                            }
                        }
                    }
                    else if (cc is CommitPropertyCommand)
                    {
                        InfoItemProperty property = _nodeToItem[node] as InfoItemProperty;
                        CommitPropertyCommand cpc = (CommitPropertyCommand)cc;
                        if (node.Checked)
                        {
                            // A checked property node puts its property back into CommitProperties
                            // if it was removed, so the command includes it again.
                            if (!cpc.CommitProperties.Contains(property))
                            {
                                cpc.CommitProperties.Add(property);
                            }

                            if (!cc.Commit)
                            {
                                cc.Commit = true;
                            }
                        }
                        else if (!node.Checked && cpc.CommitProperties.Contains(property))
                        {
                            cc.Commit = false;
                            if (generateSummary)
                            {
                                // Property lines read "Property SetName\DisplayName", or just
                                // "Property DisplayName" when the property has no set.
                                sb.Append("Property ")
                                    .Append((property.InfoItemPropertySet != null ? property.InfoItemPropertySet.Name + "\\" : "") + property.DisplayName)
                                    .Append("\r\n");
                            }
                        }
                    }
                    // Children are visited only through a mapped parent, so a child under an
                    // unmapped node is never updated.
                    sb.Append(UpdateCommands(node.Nodes, generateSummary));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Starts another commit run. A manual retry first copies the checkboxes into the commands
        /// and shows which items were dropped; an automatic retry keeps the Commit flags exactly as
        /// they were.
        /// </summary>
        private void CommitFailedCommands()
        {

            if (!isRetry)
            {
                // updates the commit status of each item in the tree

                string summary = UpdateCommands(this.treeView1.Nodes, true);

                if (!string.IsNullOrEmpty(summary))
                {
                    new ShowRemarkTextSaveAsFormCommand(_infoStore.InfoProject.VisualContainer.CurrentForm, "Warning", "Operations for the following items were canceled, and will not be retried:", summary, "Canceled operations")
                   .Execute();
                }
            }

            // With no commit command nothing runs; with a disabled one only the commit tab is
            // selected.
            if (this._startCommitCommand != null)
            {
                tabControl1.SelectedTab = tabPageCommit;

                if (this._startCommitCommand.Enabled)
                {
                    this.labelProcess.Text = "Migrating commands...";
                    this.buttonCancelCommit.Enabled = true;
                    this.buttonClose.Enabled = false;
                    this.buttonOpen.Enabled = false;
                    this._allowClose = false;
                    // The commands page is hidden for the run and comes back through
                    // SetupCommandsPage when it finishes, which is why _existingCommandPage is
                    // cleared as well.
                    tabControl1.TabPages.Remove(tabPageCommands);
                    this._existingCommandPage = false;
                    StartCommitCommand(true);
                }

            }
        }

        /// <summary>
        /// Records throughput every 120000 ms on a thread-pool thread; each value is kilobytes
        /// moved since the previous sample, so 245760 more bytes received gives a download value of
        /// 240.
        /// </summary>
        void TimerOnElapsed(object sender, System.Timers.ElapsedEventArgs elapsedEventArgs)
        {
            if (ContinueSpeedCheck)
            {
                IPv4InterfaceStatistics statistic = NetworkInterface.GetAllNetworkInterfaces()[0].GetIPv4Statistics();
                uploadspeed = ((statistic.BytesSent - previousbytessend) / 1024);
                downloadspeed = ((statistic.BytesReceived - previousbytesreceived) / 1024);


                // The counters are read again after the delta is computed, so bytes moved between
                // the two reads fall outside both samples.
                previousbytessend = NetworkInterface.GetAllNetworkInterfaces()[0].GetIPv4Statistics().BytesSent;
                previousbytesreceived = NetworkInterface.GetAllNetworkInterfaces()[0].GetIPv4Statistics().BytesReceived;

                var roundOffSpeedD = Math.Round(downloadspeed, 2);
                DownloadList.Add(roundOffSpeedD);
                var roundOffSpeedU = Math.Round(uploadspeed, 2);
                UploadList.Add(roundOffSpeedU);

                Log.WriteLine(LogLevel.Debug, "The internet download speed is " + roundOffSpeedD + "KB/s and upload speed is " + roundOffSpeedU + "KB/s during commit process");

            }
            else
            {
                // The first tick after ContinueSpeedCheck goes false stops the timer and empties
                // the shared sample lists.
                StopSpeedCheck();
                DownloadList.Clear();
                UploadList.Clear();
            }

        }
        /// <summary>
        /// Stops only the sampling timer; the static lists are left as they are.
        /// </summary>
        public void StopSpeedCheck()
        {
            timer.Stop();
        }
        /// <summary>
        /// Starts one commit run. The previous command instance is detached and a clone is run, so
        /// every run uses a fresh command, and the clone becomes _startCommitCommand so that
        /// cancel, pause and resume act on the running instance.
        /// </summary>
        private void StartCommitCommand(bool retry)
        {
            if (_firstCommitDate == DateTime.MinValue)
            {
                _firstCommitDate = DateTime.Now;
            }
            ContinueSpeedCheck = true;
            timer.Interval = 120000;
            // The Elapsed handler is added on every call, including each retry.
            timer.Elapsed += TimerOnElapsed;
            timer.Start();
            ((IExecutionReportSupplier)this._startCommitCommand).ExecutionReport.ClearReport();
            // Entries from the previous instance are cleared and that report is detached from the
            // shared report before the clone's report is attached.
            this._report.UnregisterFromReport(((IExecutionReportSupplier)_startCommitCommand).ExecutionReport);
            this._startCommitCommand.Executed -= commitCmd_Executed;
            var cmd = (Command)_startCommitCommand.Clone();
            // A stop signaled during the previous run is carried over to a clone started by
            // anything other than a retry, so a canceled run is not resumed by accident.
            if (_startCommitCommand.RequiresProgressStatusIndicator && _startCommitCommand.CurrentSubIndicator.StopSignaled && !retry)
            {
                cmd.CurrentSubIndicator.SignalStop();
            }
            // The progress handler is attached to the clone's indicator; SetupCommitPage attached
            // it only to the first instance.
            if (cmd.RequiresProgressStatusIndicator && cmd.CurrentSubIndicator != null)
            {
                cmd.CurrentSubIndicator.ProgressStatusUpdated += OnProgressStatusIndicatorUpdated;
            }

            cmd.Executed += commitCmd_Executed;

            cmd.ExecuteAsync();
            if (cmd is IExecutionReportSupplier)
            {
                this._report.RegisterToReport(((IExecutionReportSupplier)cmd).ExecutionReport);
            }

            this._startCommitCommand = cmd;


        }

        /// <summary>
        /// Runs when a commit run ends, possibly off the UI thread, so it re-enters itself through
        /// Invoke before touching controls.
        /// </summary>
        private void commitCmd_Executed(object sender, CommandExecutedEventArgs e)
        {
            if (InvokeRequired)
            {
                this.Invoke(new EventHandler<CommandExecutedEventArgs>(commitCmd_Executed), sender, e);
                return;
            }

            if (this._report != null && this._startCommitCommand != null)
            {
                this._report.UnregisterFromReport(((IExecutionReportSupplier)this._startCommitCommand).ExecutionReport);
            }

            // Only commands that supply a commit report enable View Reports, Open and
            // verification; the SharePoint 2019 and 2016 check then turns verification back off.
            if (this._startCommitCommand is ICommitReportSupplier)
            {
                _commitReports.Add(((ICommitReportSupplier)_startCommitCommand).CommitReportFilename);
                buttonViewReport.Enabled = true;
                buttonOpen.Enabled = true;
                btnStartVerification.Enabled = true;
                if (Options.TargetInfostore.Equals(InfoStoreType.SPS2019.ToString()) || Options.TargetInfostore.Equals(InfoStoreType.SPS2016.ToString()))
                {
                    btnStartVerification.Enabled = false;
                }
            }

            this.UpdateCommandsPage();
            this.buttonClose.Focus();

            // Automatic migration clicks Close, which still goes through the FormClosing prompts.
            if (Options.OptionAutoMigration)
            {
                this.buttonClose.PerformClick();
            }
        }

        /// <summary>
        /// Moves the form to its finished state, rebuilds the commands page, and reports the
        /// outcome by tray balloon and optional email.
        /// </summary>
        private void UpdateCommandsPage()
        {
            // The project title is read before the thread check, so it is computed on the calling
            // thread, and once more after Invoke.
            var
             Ftitle = Path.GetFileNameWithoutExtension(_infoStore.InfoProject.ProjectFilePath);
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(UpdateCommandsPage));
                return;
            }
            buttonPauseCommit.Enabled = false;
            buttonResumeCommit.Enabled = false;
            buttonCancelCommit.Enabled = false;
            buttonClose.Enabled = true;
            buttonOpen.Enabled = true;
            _allowClose = true;
            labelProcess.Text = "Done";
            progressBar1.Value = progressBar1.Maximum;
            labelCommands.Text = "";
            _report.AddEntry(ExecutionReportEntryType.Finish, "Migration finished.");
            // SetupCommandsPage refills the tree and can start another automatic retry countdown
            // when failed commands remain.
            SetupCommandsPage();
            ContinueSpeedCheck = false;

            // Commands still flagged Commit mean something is left to retry; only then is an HTML
            // table of the report's error entries built and the result sorted into errors,
            // warnings or success.
            if (_infoStore.ExecutedCommands.Where(x => ((CommitCommand)x).Commit).Count() > 0)
            {
                IList<IExecutionReportEntry> NewArList = executionReportPanel1.Report.ErrorEntries;

                StringBuilder reportStr = new StringBuilder("<html><body>" + "<table height=10>" + "<thead>" + "<tr>" + "<th>" + "Description" + "</th>" + "<th>" + "Entry Type" + "</th>"
                    + "<th>" + "Time Stamp" + "</th>" + "</tr>" + "</thead>" + "<tbody>");
                foreach (var list in NewArList)
                {
                    reportStr.Append("<tr><td height=50>" + list.Description + "</td><td height=50>" + list.EntryType.ToString() + "</td><td height=50>" + list.TimeStamp.ToString() + "</td></tr>");
                }
                reportStr.Append("</tbody></table>" + "</body></html>");
                // A run that finished with errors or was canceled gets an error balloon on the
                // View button and a tray error, plus an email with the error table and the report
                // file when that option is on.
                if (executionReportPanel1.Report.ExecutionResult == ExecutionReportResult.FinishedWithErrors || executionReportPanel1.Report.ExecutionResult == ExecutionReportResult.ExecutedWithCanceled)
                {
                    executionReportPanel1.SetBalloonForViewButton("There were errors encountered while migrating." +
                        "\nClick View to see the errors and possible resolutions.", EBalloonType.Error);
                    Displaynotify("Commit process has been completed, but with some errors.", SystemIcons.Error);
                    if (Options.OptionSendCommitReportEmailNotification)
                    {
                        EmailHelper.SendMail("Commit process has been completed, but with some errors.", "Dear Concern" + "," + "<br>" + "<br>" + "Migration for the project named &quot" + "<b>" + Ftitle + "</b>" + "&quot" + " saved at location " + "&quot" + "<b>" + _infoStore.InfoProject.ProjectFilePath + "</b>" + "&quot" + " has" + "<br>" + " " + "been completed, but with some errors. Summary of the commit process is as below:" + "<br>" + "Errors" + " = " + executionReportPanel1.Report.ErrorEntries.Count + reportStr.ToString() + "<br>" + "<b>" + "For more details please review attachments." + "</b>", _infoStore.CommitReportFilename);
                    }
                }
                else if (executionReportPanel1.Report.ExecutionResult == ExecutionReportResult.FinishedWithWarnings)
                {
                    executionReportPanel1.SetBalloonForViewButton("There were warnings encountered while migrating." +
                                                                  "\nClick View to see the warnings and possible resolutions.",
                        EBalloonType.Warning);
                    Displaynotify("Migration process has encountered Warnings.", SystemIcons.Warning);
                    if (Options.OptionSendCommitReportEmailNotification)
                    {
                        EmailHelper.SendMail("Migration process has been completed, but with some errors.", "Dear Concern" + "," + "<br>" + "<br>" + "Migration for the project named &quot" + "<b>" + Ftitle + "</b>" + "&quot" + " saved at location " + "&quot" + "<b>" + _infoStore.InfoProject.ProjectFilePath + "</b>" + "&quot" + " has" + "<br>" + " " + "been completed with, but with some errors. Summary of the commit process is as below:" + "<br>" + "Errors" + " = " + executionReportPanel1.Report.ErrorEntries.Count + reportStr.ToString() + "<br>" + "<b>" + "For more details please review attachments." + "</b>", _infoStore.CommitReportFilename);
                    }
                }
                else
                {
                    // The success branch here switches to the commands tab, so the user sees the
                    // remaining items.
                    Displaynotify("Commit process has been completed successfully.", SystemIcons.Information);
                    tabControl1.SelectedTab = tabPageCommands;
                    if (Options.OptionSendCommitReportEmailNotification)
                    {
                        EmailHelper.SendMail("Commit process has been completed successfully.", "Dear Concern" + ", " + "<br>" + "<br>" + " Migration for the project named &quot" + "<b>" + Ftitle + "</b>" + "&quot" + " " + " saved at location " + "&quot" + "<b>" + _infoStore.InfoProject.ProjectFilePath + "</b>" + "&quot" + " has been completed successfully." + reportStr.ToString() + "<br>" + "<b>" + "For more details please review attachments." + "</b>", _infoStore.CommitReportFilename);
                    }
                }
            }
            else
            {
                // Nothing is flagged for commit, so only the success notice and optional email are
                // sent, without an error table.
                Displaynotify("Commit process has been completed successfully.", SystemIcons.Information);
                if (Options.OptionSendCommitReportEmailNotification)
                {
                    EmailHelper.SendMail("Commit process has been completed successfully.", "Dear Concern" + "," + "<br>" + " " + "<br>" + " Migration for the project named &quot" + "<b>" + " " + Ftitle + "</b>" + "&quot" + " saved at location " + "&quot" + "<b>" + _infoStore.InfoProject.ProjectFilePath + "</b>" + "&quot" + " has been completed successfully." + "<br>" + "<b>" + "For more details please review attachments." + "</b>", _infoStore.CommitReportFilename);
                }
            }
        }

        /// <summary>
        /// Unlocks closing after the permission check is given up; cancel is disabled because no
        /// commit is running.
        /// </summary>
        private void UpdateCommitPage()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(UpdateCommitPage));
                return;
            }
            this.buttonCancelCommit.Enabled = false;
            this.buttonClose.Enabled = true;
            this.buttonOpen.Enabled = true;
            _allowClose = true;
        }

        /// <summary>
        /// Vetoes every close while _allowClose is false, including the Close called from
        /// buttonClose_Click.
        /// </summary>
        private void PendingCommitCommandsForm_Closing(object sender, CancelEventArgs e)
        {
            if (!_allowClose)
            {
                e.Cancel = true;
            }
        }

        private void buttonReverseCheck_Click(object sender, EventArgs e)
        {
            foreach (TreeNode node in treeView1.Nodes)
            {
                ReverseCheck(node);
            }
        }

        /// <summary>
        /// Toggles only leaf nodes; parent nodes change only through OnAfterCheck, which checks
        /// every ancestor of a leaf that becomes checked.
        /// </summary>
        private static void ReverseCheck(TreeNode node)
        {
            if (node.Nodes.Count > 0)
            {
                foreach (TreeNode child in node.Nodes)
                {
                    ReverseCheck(child);
                }
            }
            else
            {
                node.Checked = !node.Checked;
            }
        }

        /// <summary>
        /// Unchecks the roots, and their subtrees follow through the AfterCheck cascade while
        /// _checkSubItems is true; the count is then forced to zero whatever the events left
        /// behind.
        /// </summary>
        private void buttonClearAllPendingCommands_Click(object sender, EventArgs e)
        {
            ClearAllNodes();
        }

        /// <summary>
        /// Clears first so that every root changes state and raises AfterCheck, then checks all
        /// nodes, descending only into nodes this pass changed itself.
        /// </summary>
        private void buttonCheckAllPendingCommands_Click(object sender, EventArgs e)
        {
            ClearAllNodes();
            CheckAllNodes(treeView1.Nodes);
        }

        private void CheckAllNodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                if (!node.Checked)
                {
                    node.Checked = true;

                    if (node.Nodes.Count > 0)
                    {
                        CheckAllNodes(node.Nodes);
                    }
                }
            }
        }

        private void ClearAllNodes()
        {
            foreach (TreeNode node in treeView1.Nodes)
            {
                if (node.Checked)
                {
                    node.Checked = false;
                }
            }
            _checkedNodes = 0;

        }

        /// <summary>
        /// Writes each node on its own line, indented three spaces per depth, so a child gets three
        /// spaces and a grandchild six.
        /// </summary>
        private static void BuildErrorText(TreeNodeCollection nodes, StringBuilder sb, int level)
        {
            foreach (TreeNode node in nodes)
            {
                sb.Append(new string(' ', level * 3)).Append(node.Text).Append("\r\n");
                if (node.Nodes.Count > 0)
                {
                    BuildErrorText(node.Nodes, sb, level + 1);
                }
            }
        }

        /// <summary>
        /// Saves the tree text followed by a tab-separated list of command type and count; a write
        /// failure is shown in a message box rather than thrown.
        /// </summary>
        private void buttonSave_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = "Text Files (*.txt)|*.txt|All Files (*.*)|*.*";
                if (sfd.ShowDialog(this) != DialogResult.OK)
                {
                    sfd.Dispose();
                    return;
                }
                try
                {
                    StringBuilder sb = new StringBuilder();
                    BuildErrorText(treeView1.Nodes, sb, 0);
                    sb.Append("\r\n\r\nCommand Type\t# Commands\r\n");
                    foreach (ListViewItem item in listViewCommands.Items)
                    {
                        sb.Append(item.SubItems[0].Text + "\t" + item.SubItems[1].Text + "\r\n");
                    }
                    using (StreamWriter writer = new StreamWriter(sfd.FileName))
                    {
                        writer.Write(sb.ToString());
                    }
                }
                catch (Exception ex)
                {
                    MessageBoxManager.Instance.Show(this, "FailedSavingFile", ex.Message);
                }
            }
        }

        /// <summary>
        /// Hiding the summary moves the error box down to where the list ended and stretches the
        /// tree to meet it; with the designer layout the box moves from Top 176 to 280 and the tree
        /// height grows from 152 to 256.
        /// </summary>
        private void buttonShowCommands_Click(object sender, EventArgs e)
        {
            if (listViewCommands.Visible)
            {
                listViewCommands.Visible = false;
                buttonShowCommands.Text = "Show Summary";
                textBoxError.Top = listViewCommands.Bottom - textBoxError.Height;
                treeView1.Height = textBoxError.Top - treeView1.Top;
            }
            else
            {
                listViewCommands.Visible = true;
                buttonShowCommands.Text = "Hide Summary";
                textBoxError.Top = listViewCommands.Top - textBoxError.Height;
                treeView1.Height = textBoxError.Top - treeView1.Top;
            }
        }

        /// <summary>
        /// Every node comes from FillTreeView and is in _nodeToCommand; a node not in that map
        /// would make the indexer throw KeyNotFoundException.
        /// </summary>
        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            CommitCommand cc = _nodeToCommand[e.Node];
            textBoxError.Text = cc.FailureMessage ?? "Pending";
        }

        /// <summary>
        /// Asks for confirmation, then signals stop on the running command's indicator; the run
        /// ends later and reports through commitCmd_Executed.
        /// </summary>
        private void buttonCancelCommit_Click(object sender, EventArgs e)
        {
            _cancelling = true;

            // _cancelling stays true while this dialog is open, so a close attempted at the same
            // time skips the FormClosing prompts.
            if (MessageBoxManager.Instance.Show(this, "Commit.CancelCommit") ==
                DialogResult.Yes)
            {
                if (_startCommitCommand.RequiresProgressStatusIndicator)
                {
                    _startCommitCommand.CurrentSubIndicator.SignalStop();
                }
                this.labelProcess.Text = "Canceling... Please wait while " +
                                         this._infoStore.InfoProject.VisualContainer.CurrentForm.ProductName +
                                         " rolls back partially committed operations (this may take up to one minute).";
                this.buttonCancelCommit.Enabled = false;
                _canceledCommit = true;
            }
            _cancelling = false;
        }

        /// <summary>
        /// Signals pause to the running command, enables Close and Resume, and sets _pausedCommit,
        /// so FormClosing then stops asking to cancel.
        /// </summary>
        private void buttonPauseCommit_Click(object sender, EventArgs e)
        {
            _pausing = true;
            buttonResumeCommit.Enabled = true;
            buttonClose.Enabled = true;
            if (_startCommitCommand.RequiresProgressStatusIndicator)
            {
                _startCommitCommand.CurrentSubIndicator.SignalPause();
            }
            this.labelProcess.Text = "Pausing... Please wait while ";
            Log.WriteLine(LogLevel.Info, "Migration is auto pause");
            buttonPauseCommit.Enabled = false;
            _pausedCommit = true;
            _pausing = false;
        }

        /// <summary>
        /// Signals resume and switches the enabled state back to Pause; _pausedCommit is left as it
        /// was.
        /// </summary>
        private void buttonResumeCommit_Click(object sender, EventArgs e)
        {
            _resuming = true;
            buttonPauseCommit.Enabled = true;
            if (_startCommitCommand.RequiresProgressStatusIndicator)
            {
                _startCommitCommand.CurrentSubIndicator.SignalResume();
            }

            this.labelProcess.Text = "Resuming... Please wait while ";
            Log.WriteLine(LogLevel.Info, "Migration is auto resume");
            buttonResumeCommit.Enabled = false;
            _resumedCommit = true;
            _resuming = false;
        }

        /// <summary>
        /// Progress handler; BeginInvoke posts the update to the UI thread without waiting, so the
        /// command's thread is not blocked while the form repaints.
        /// </summary>
        private void OnProgressStatusIndicatorUpdated(object sender, ProgressStatusEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<ProgressStatusEventArgs>(OnProgressStatusIndicatorUpdated), sender, e);
                return;
            }
            // Progress 1 before the form has loaded means the run finished before the form was
            // shown; Load then closes the form.
            if (e.Progress == 1 && !_loaded)
            {
                _signalClose = true;
                return;
            }
            if (e.Progress == 0)
            {
                labelCommands.Text = "";
                labelProcess.Text = "Connecting...";
            }
            else
            {
                // Time-left example: 1 day 2 h 30 min shows "1 day, 2 hours"; 1 h 5 min 10 s shows
                // "1 hour, 5 minutes"; 5 min 10 s shows "5 minutes, 10 seconds", because minutes
                // appear only below one day and seconds only below one hour.
                TimeSpan span = Talnelio.Common.Utils.EstimateTimeLeft(_startTime, e.Progress);
                labelProcess.Text = e.Status;
                int failTemp = _infoStore.FailedExecutedCommandsCount;
                if (failTemp > 0)
                {
                    labelProcess.Text += ".\n" + failTemp.ToString() + " operations failed.";
                }

                string timeLeft = "\nEstimated time left: ";
                int index = 0;

                if (span.TotalDays >= 1)
                {
                    timeLeft += GetMeasureValue((int)span.TotalDays, "day");
                    index++;
                }

                if (span.TotalHours >= 1 && span.Hours > 0)
                {
                    if (index > 0)
                    {
                        timeLeft += ", ";
                    }
                    timeLeft += GetMeasureValue(span.Hours, "hour");
                    index++;
                }

                if (span.TotalDays < 1 && (span.Minutes > 0 || span.Seconds > 0))
                {
                    if (span.TotalMinutes >= 1)
                    {
                        if (index > 0)
                        {
                            timeLeft += ", ";
                        }
                        timeLeft += GetMeasureValue(span.Minutes, "minute");
                        index++;
                    }

                    if (span.TotalHours < 1 && span.Seconds > 0)
                    {
                        if (index > 0)
                        {
                            timeLeft += ", ";
                        }
                        timeLeft += GetMeasureValue(span.Seconds, "second");
                    }
                }

                labelCommands.Text = timeLeft;
            }
            // Progress is a fraction from 0 to 1 mapped onto the bar's default range of 0 to 100,
            // so 0.375 shows 37.
            progressBar1.Value = (int)(100 * e.Progress);
        }

        /// <summary>
        /// Adds "s" for every value except 1, so 1 gives "1 hour" and 0 gives "0 seconds".
        /// </summary>
        private static string GetMeasureValue(int value, string unit)
        {
            return string.Format("{0} {1}{2}", value, unit, value != 1 ? "s" : "");
        }

        /// <summary>
        /// Adds the commands tab the first time there are executed commands, rebuilds the tree and
        /// list, and enables Try Again only when something is checked.
        /// </summary>
        private void SetupCommandsPage()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(SetupCommandsPage));
                return;
            }
            if (!_existingCommandPage && _infoStore.ExecutedCommands.Count > 0)
            {
                _existingCommandPage = true;
                tabControl1.TabPages.Add(tabPageCommands);
            }
            FillTreeView();
            FillListView();
            buttonTryAgain.Enabled = _checkedNodes > 0;
            buttonTryAgain.Visible = true;
            // Pumps pending window messages so the rebuilt tree paints now; other queued events
            // can run inside this call.
            Application.DoEvents();
            // An automatic retry countdown starts only when failed nodes remain and a commit
            // command exists, so pending-view mode without one never retries on its own.
            if (treeView1.Nodes.Count > 0 && _startCommitCommand != null && Options.OptionUseRetryOption)
            {
                retry();
            }
        }

        private void SetupCommitPage()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(SetupCommandsPage));
                return;
            }
            // Locks closing and Resume for the run and binds the report panel to the shared
            // report.
            tabControl1.TabPages.Add(tabPageCommit);
            buttonClose.Enabled = false;
            buttonOpen.Enabled = false;
            buttonResumeCommit.Enabled = false;
            this._allowClose = false;
            executionReportPanel1.Report = this._report;


            // Only the first command instance is hooked here; StartCommitCommand hooks each clone.
            if (this._startCommitCommand.RequiresProgressStatusIndicator && _startCommitCommand.CurrentSubIndicator != null)
            {
                _startCommitCommand.CurrentSubIndicator.ProgressStatusUpdated += OnProgressStatusIndicatorUpdated;
            }

            this.labelProcess.Text = "Connecting...";
        }

        /// <summary>
        /// Disables Open when the title is "Pending Commands", then closes at once if the run
        /// already ended before load.
        /// </summary>
        private void PendingCommitCommandsForm_Load(object sender, EventArgs e)
        {
            if (this.Text == "Pending Commands")
            {
                buttonOpen.Enabled = false;
            }
            _loaded = true;
            if (_signalClose)
            {
                Close();
            }
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// A manual retry stops any countdown and clears isRetry, so CommitFailedCommands reads the
        /// checkboxes and lists the dropped items.
        /// </summary>
        private void buttonTryAgain_Click(object sender, EventArgs e)
        {
            bool tryAgain = false;
            if (autoRetry != null)
            {
                autoRetry.Stop();
            }
            isRetry = false;
            if (this._startCommitCommand != null)
            {
                // Fewer checked nodes than nodes asks whether to go on without the rest; more
                // checked than added is treated as an impossible state and throws.
                if (_checkedNodes < _nodesCount)
                {
                    if (MessageBoxManager.Instance.Show(this, "Commit.TryAgain") ==
                        DialogResult.Yes)
                    {
                        tryAgain = true;
                    }
                }
                else if (_checkedNodes == _nodesCount)
                {
                    tryAgain = true;
                }
                else
                {
                    throw new DEUnexpectedException("nodesCount");
                }
                if (tryAgain)
                {
                    tabControl1.SelectedTab = tabPageCommit;
                    CommitFailedCommands();
                }
            }
            else
            {
                // Without a commit command the checkbox states are only written back into the
                // commands.
                UpdateCommands(treeView1.Nodes, false);
            }
        }

        private void buttonViewReport_Click(object sender, EventArgs e)
        {
            using (var form = new ViewCommitReportsForm(_infoStore, _firstCommitDate))
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// x counts commands still flagged for commit; it decides which closing prompt, if any, is
        /// shown.
        /// </summary>
        private void PendingCommitCommandsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            int x = _infoStore.ExecutedCommands.Where(c => ((CommitCommand)c).Commit).Count();
            if (!this._cancelling)
            {
                // A finished run with remaining items asks to confirm the close and stops any
                // automatic retry countdown.
                if (!_viewPending && _existingCommandPage && x>0)
                {
                    if (MessageBoxManager.Instance.Show(this,
                        "Commit.CloseCommitWindow") != DialogResult.Yes)
                    {
                        e.Cancel = true;
                        return;
                    }
                    if (treeView1.Nodes.Count > 0)
                    {
                        if (Options.OptionRetryTimes > 0 && this.autoRetry != null && Options.OptionUseRetryOption)
                        {
                            autoRetry.Stop();
                            isRetry = false;
                        }
                    }
                }
                else if (!_viewPending && x > 0 && !_canceledCommit && this._startCommitCommand != null && !_pausedCommit)
                {
                    if (MessageBoxManager.Instance.Show(this,
                        "Commit.CancelCommit") == DialogResult.Yes)
                    {
                        if (_infoStore.ExecutedCommands.Count > 0 && this._startCommitCommand != null)
                        {
                            this.labelProcess.Text = "Canceling... Please wait while " +
                                                     this._infoStore.InfoProject.VisualContainer.CurrentForm.ProductName +
                                                     " rolls back partially committed operations (this may take up to one minute).";
                            if (_startCommitCommand.RequiresProgressStatusIndicator)
                            {
                                _startCommitCommand.CurrentSubIndicator.SignalStop();
                            }
                            this.buttonCancelCommit.Enabled = false;
                            this._cancelling = true;
                        }
                        _canceledCommit = true;
                        return;
                    }
                    else
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                else
                {
                    // Any other case goes through the cancel button, which prompts only while it
                    // is enabled and does nothing in pending-view mode, where its handler was
                    // removed.
                    buttonCancelCommit.PerformClick();
                }
            }
            // Each path that does not return writes the checkbox state into the commands before
            // the form closes.
            UpdateCommands(treeView1.Nodes, false);
        }
        /// <summary>
        /// Shows a tray balloon; any exception is swallowed so a notification failure cannot break
        /// the end-of-run handling.
        /// </summary>
        public void Displaynotify(string message, Icon Icon)
        {
            try
            {
                notifyIcon1.Icon = Icon;
                notifyIcon1.Text = "Commit Process";
                notifyIcon1.Visible = true;
                notifyIcon1.BalloonTipTitle = "Talnelio Deployer";
                notifyIcon1.BalloonTipText = message;
                notifyIcon1.ShowBalloonTip(100);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Property nodes map to an InfoItemProperty, so the cast gives null and the command's item
        /// is used instead.
        /// </summary>
        private InfoItem GetNodeItem(TreeNode node)
        {
            return this._nodeToItem[node] as InfoItem ?? this._nodeToCommand[node].CommitInfoItem;
        }

        /// <summary>
        /// Picks the item to open in order: the visual manager's target item when the title is
        /// "Migrate", then the selected node, then the only root, then the first checked root that
        /// has an item.
        /// </summary>
        private void buttonOpen_Click(object sender, EventArgs e)
        {
            InfoItem targetItem = InfoStoreVisualManager.TargetItem;
            if (targetItem != null && this.Text == "Migrate")
            {
                OpenItem(targetItem);
            }
            else if (treeView1.SelectedNode != null)
            {
                targetItem = GetNodeItem(treeView1.SelectedNode);
                if (targetItem != null)
                {
                    OpenItem(targetItem);
                }
            }
            else
            {
                TreeNodeCollection nodes = treeView1.Nodes;
                if (nodes.Count == 1)
                {
                    targetItem = GetNodeItem(nodes[0]);
                    if (targetItem != null)
                    {
                        OpenItem(targetItem);
                    }
                }
                else if (nodes.Count > 1)
                {
                    foreach (TreeNode node in nodes)
                    {
                        if (node.Checked)
                        {
                            targetItem = GetNodeItem(node);
                            if (targetItem != null)
                            {
                                OpenItem(targetItem);
                                return;
                            }
                        }
                    }

                    if (targetItem == null)
                    {
                        MessageBox.Show("Please select an Item to Open", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
            }
        }
        
        /// <summary>
        /// Opens the item's deploy source if it has one; when that cannot be opened it tries each
        /// parent in turn until one is enabled or there is no parent left.
        /// </summary>
        private void OpenItem(InfoItem targetItem)
        {
            InfoItem _originalItem = targetItem;
            if (targetItem.DeploySource != null)
            {
                _originalItem = targetItem.DeploySource;
            }
            StartOpenItemCommand testCommand = new StartOpenItemCommand(_infoStore.CreateVisualManager(),

                                                                        _originalItem);
            if (testCommand.Enabled)
            {
                testCommand.Execute();
            }
            else if (_originalItem.Parent != null)
            {
                OpenItem(_originalItem.Parent);
            }
        }

        /// <summary>
        /// Runs verification against a "Migration Verification" folder inside the project folder.
        /// </summary>
        private void btnStartVerification_Click(object sender, EventArgs e)
        {
            var txtFilePath = Path.Combine(_infoStore.InfoProject.ProjectFolder, "Migration Verification");
            var isUsingApi = Options.OptionMigrationApi_IsUsing;
            new MigrationVerificationCommand(txtFilePath, isUsingApi).Execute();
        }
        List<Command> Commands = new List<Command>();
        /// <summary>
        /// Collects the Tag of each descendant depth-first and then the node's own Tag; property
        /// nodes carry no command, so they add null entries.
        /// </summary>
        private List<Command> GetAllCommandFromTreeNode(TreeNode node)
        {
            
            if (node.Nodes.Count > 0)
            {
                foreach (TreeNode child in node.Nodes)
                {
                    Commands.Add(child.Tag as Command);
                    if (child.Nodes.Count > 0)
                    {
                        GetAllCommandFromTreeNode(child);
                    }
                }
            }

            var rootCommand = node.Tag as Command;
            Commands.Add(rootCommand);
            return Commands;
        }
        /// <summary>
        /// For each checked root, collects its subtree's commands and passes them to the store for
        /// removal, then rebuilds the list and tree, refreshes the visual manager and saves the
        /// project.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            foreach (TreeNode node in treeView1.Nodes)
            {
                if (node.Checked)
                {
                    List<Command> Cmds = GetAllCommandFromTreeNode(node);

                    foreach (CommitCommand CCommand in _infoStore.ExecutedCommandsOrdered(this._report))
                    {
                        InfoItem item = CCommand.CommitInfoItem;


                        CCommand.InfoStore.RemoveItemCommandExecuted(item, CCommand as IPersistentCommand);
                        CCommand.InfoStore.RemoveCommandExecuted(Cmds);

                    }
                }
            }
            
            FillListView();
            FillTreeView();
            _visualManager.RefreshItems();
            SaveProject();
        }
        /// <summary>
        /// Saves asynchronously only when the visual manager has a store and the save command is
        /// enabled; otherwise nothing is saved.
        /// </summary>
        private void SaveProject()
        {
            bool readyToSave = false;

            if (_visualManager.InfoStore != null)
            {
                readyToSave = true;
            }

            if (readyToSave)
            {
                SaveProjectCommand saveCommand = new SaveProjectCommand(_visualManager.InfoStore.InfoProject);
                if (saveCommand.Enabled)
                {
                    saveCommand.ExecuteAsync();
                }
            }
        }
    }

}

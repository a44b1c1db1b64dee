/*
 * Shows an IExecutionReport in a fixed dialog, with a close button and a pause/resume toggle. The
 * constructor hands the report to the panel and subscribes to its Modified event. The handler
 * moves to the UI thread and puts the window caption back to the title it was given. The pause
 * state is a static flag shared by every instance, and each toggle raises a static event so
 * listeners can pause or resume their work. When the form closes or is disposed, it drops the
 * Modified subscription and closes the panel.
 */
using System;
using System.Windows.Forms;

namespace Talnelio.Common.ExecutionReport
{

    public class ExecutionReportForm : System.Windows.Forms.Form
    {
        public delegate void PauseAndResumeDelegate();
        /// <summary>
        /// Static, so subscribers hear toggles from any instance; it is raised synchronously on the
        /// UI thread after Paused has been updated.
        /// </summary>
        public static event PauseAndResumeDelegate pauseAndResumeEvent;
        public ExecutionReportPanel executionReportPanel1;
        private Button _btnClose;
        private readonly IExecutionReport _executionReport;
        private Button _btnPauseResume;
        private readonly string _title;
        /// <summary>
        /// Set while subscribers run, so a re-entrant click during the event call returns at once.
        /// </summary>
        private bool _btnPauseResumeClickInProcess;
        /// <summary>
        /// Shared by all instances; subscribers read it after the event to learn the new state.
        /// </summary>
        public static bool Paused = false;

        public ExecutionReportForm(string title, string description, IExecutionReport report, bool enableClose = true)
        {
            // Checked before InitializeComponent, so no controls are built for a missing report.
            if (report == null)
            {
                throw new ArgumentNullException(Resources.UIStrings.ExecutionReport_ReportNotSet);
            }
            
            InitializeComponent();
            
            _title = title;
            _executionReport = report;
            executionReportPanel1.Report = _executionReport;
            executionReportPanel1.Description = description;
            // Removed again on closing and in Dispose, so the report stops calling into this form.
            _executionReport.Modified += this.OnExecutionReportModified;
            Icon = null;
            Text = _title;
            _btnClose.Enabled = enableClose;
        }

        private void OnExecutionReportModified(object sender, ExecutionReportEventArgs e)
        {
          
            // Modified may be raised from a worker thread; BeginInvoke queues this same handler on
            // the UI thread without blocking the caller.
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<ExecutionReportEventArgs>(OnExecutionReportModified), sender, e);
                return;
            }
            // Restores the constructor title if the caption was changed.
            var frmTitle = _title;
            if (frmTitle != Text)
            {
                Text = frmTitle;

            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Repeats the unsubscription done on FormClosing, covering a form that is disposed
                // without being closed.
                _executionReport.Modified -= this.OnExecutionReportModified;
                executionReportPanel1.Close();
             
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExecutionReportForm));
            this._btnClose = new System.Windows.Forms.Button();
            this.executionReportPanel1 = new Talnelio.Common.ExecutionReport.ExecutionReportPanel();
            this._btnPauseResume = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _btnClose
            // 
            this._btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._btnClose.Location = new System.Drawing.Point(384, 306);
            this._btnClose.Name = "_btnClose";
            this._btnClose.Size = new System.Drawing.Size(88, 23);
            this._btnClose.TabIndex = 6;
            this._btnClose.Text = Talnelio.Common.Resources.UIStrings.ExecutionReport_CloseBtn;
            this._btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // executionReportPanel1
            // 
            this.executionReportPanel1.AutoFitColumns = false;
            this.executionReportPanel1.Description = "";
            this.executionReportPanel1.Location = new System.Drawing.Point(0, 0);
            this.executionReportPanel1.Name = "executionReportPanel1";
            this.executionReportPanel1.Report = null;
            this.executionReportPanel1.ShowErrorsOnly = false;
            this.executionReportPanel1.Size = new System.Drawing.Size(480, 302);
            this.executionReportPanel1.TabIndex = 7;
            // 
            // _btnPauseResume
            // 
            this._btnPauseResume.Location = new System.Drawing.Point(290, 306);
            this._btnPauseResume.Name = "_btnPauseResume";
            this._btnPauseResume.Size = new System.Drawing.Size(88, 23);
            this._btnPauseResume.TabIndex = 8;
            this._btnPauseResume.Text = Talnelio.Common.Resources.UIStrings.ExecutionReport_CloseBtn + "a";
            this._btnPauseResume.UseVisualStyleBackColor = true;
            this._btnPauseResume.Click += this._btnPauseResume_Click;
            // 
            // ExecutionReportForm
            // 
            this.AcceptButton = this._btnClose;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this._btnClose;
            this.ClientSize = new System.Drawing.Size(480, 336);
            this.Controls.Add(this._btnPauseResume);
            this.Controls.Add(this.executionReportPanel1);
            this.Controls.Add(this._btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "ExecutionReportForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = Talnelio.Common.Resources.UIStrings.ExecutionReport_Title;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnExecutionReportFormClosing);
            this.ResumeLayout(false);

        }

        private void OnExecutionReportFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            if (_executionReport != null)
            {
                _executionReport.Modified -= this.OnExecutionReportModified;
            }
            executionReportPanel1.Close();
        }

        /// <summary>
        /// Close button can be enabled or disabled during the waiting of close
        /// </summary>
        public void EnableDisableCloseBtn(bool enable)
        {
            // Invoke blocks the calling thread until the UI thread has applied the change.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() =>
                {
                    _btnClose.Enabled = enable;
                })); 
                return;
            }
            else
            {
             _btnClose.Enabled = enable;
            }
            _btnPauseResume.Enabled = false;

        }
        private void btnClose_Click(object sender, System.EventArgs e)
        {
            Close();
        }
        public void PerformCloseButtonClick()
        {

            // Marshals to the UI thread and re-enters this method, which then takes the direct
            // path.
            if (_btnClose.InvokeRequired)
            {
                _btnClose.Invoke(new MethodInvoker(() =>
                {
                    this.PerformCloseButtonClick();

                }));
                return;
            }
            // Goes through the button, so btnClose_Click runs and closes the form.
            _btnClose.PerformClick();

        }
        private void _btnPauseResume_Click(object sender, System.EventArgs e)
        {
            if(_btnPauseResumeClickInProcess)
                return;
            try
            {

                // From Paused true, the button shows the pause text, a Resume entry is added and
                // Paused becomes false before subscribers run; from false the reverse happens with
                // a Pause entry.
                if (Paused)
                {
                    _btnPauseResume.Text = Resources.UIStrings.ExecutionReport_PauseBtn;
                    this._executionReport.AddEntry(ExecutionReportEntryType.Resume, "The process has resumed ");
                    Paused = false;
                    _btnPauseResumeClickInProcess = true;
                    var handler = pauseAndResumeEvent;
                    if (handler != null)
                    {
                        handler();
                    }
                   
                    return;
                }
                _btnPauseResume.Text = Resources.UIStrings.ExecutionReport_ResumeBtn;
                this._executionReport.AddEntry(ExecutionReportEntryType.Pause, "The process has paused");
                Paused = true;
                _btnPauseResumeClickInProcess = true;
                var resume = pauseAndResumeEvent;
                if (resume == null)
                {
                    return;
                }
                resume();



            }
            finally
            {
                // Runs after either return and after the event call, so the next click is
                // accepted.
                _btnPauseResumeClickInProcess = false;
            }
            
        }

    }
}

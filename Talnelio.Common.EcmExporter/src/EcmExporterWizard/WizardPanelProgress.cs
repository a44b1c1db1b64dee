/*
 * Shows export progress, the execution report and the retry flow for items that failed during an
 * ECM export. Worker code calls UpdateStatus to move the label and bar, and it marshals onto the
 * UI thread itself. After a run, UpdateFailedItem stores the failed-item lists and then either
 * scans HTML reports (partial migration) or retries automatically or through a dialog. Every retry
 * path ends in RetryPressed, which the host wizard handles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HtmlAgilityPack;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Windows.Wizard;

namespace Talnelio.Common.EcmExporterWizard
{
    public class WizardPanelProgress : WizardPanel
    {
        /// <summary>
        /// Counts automatic retries made in a row by UpdateFailedItem. It goes back to 0 whenever
        /// the retry dialog is shown instead.
        /// </summary>
        private int retryCount;
        private IContainer components = null;
        private bool IsPartialMigrationSupported;
        /// <summary>
        /// The two failed-item lists are set only by UpdateFailedItem. The button click reads them
        /// later, so they stay null until the first call.
        /// </summary>
        List<Item> DownloadFailedItems;
        List<Item> PermissionFailedItems;
        private Label lblStatus;
        private string StatusText;
        private ProgressBar progressBar;
        private ExecutionReport.ExecutionReportPanel ExecutionReportPanel;
        private Button btnViewRetryFiles;
        private double ProgressPercentage;

        public event EventHandler RetryPressed;

        public WizardPanelProgress()
            : this(null)
        {
        }

        /// <summary>
        /// A null report leaves the panel's report as the designer's null, and the ExecutionReport
        /// property can set it later.
        /// </summary>
        public WizardPanelProgress(IExecutionReport executionReport)
        {
            InitializeComponent();
            if (executionReport != null)
            {
                ExecutionReportPanel.Report = executionReport;
            }
        }

        public override void Start()
        {
        }

        public override bool IsValid()
        {
            return true;
        }

        #region UpdateStatus

        delegate void ChangeStatusDelegate(string status, double progress);

        /// <summary>
        /// Update status message and progress value 0-1.
        /// </summary>
        public void UpdateStatus(string status, double progress)
        {
            // Invoke blocks the worker until the UI thread has applied the update, so consecutive
            // calls are applied in order.
            if (InvokeRequired)
            {
                Invoke(new ChangeStatusDelegate(UpdateStatus), new object[] { status, progress });
                return;
            }

            if (status != null)
            {
                if (status != StatusText)
                {
                    StatusText = status;
                    lblStatus.Text = status;
                }
            }

            // A new status is shown above even when the progress value is unchanged; only the
            // bar waits for a changed value.
            if (object.Equals(progress, ProgressPercentage))
            {
                return;
            }

            lblStatus.Text = status;
            // Progress is scaled to the bar's range, so it must stay within 0-1. For example, 0.42
            // with Maximum 100 gives Value 42.
            progressBar.Value = (int)(progress * progressBar.Maximum);
            // This value is remembered so that a later call with the same progress returns early.
            ProgressPercentage = progress;
        }

        #endregion UpdateStatus

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The report is cleared and detached before the panel that shows it is disposed.
                if (ExecutionReportPanel.Report != null)
                {
                    ExecutionReportPanel.Report.ClearReport();
                    ExecutionReportPanel.Report = null;
                }

                if (components != null)
                {
                    components.Dispose();
                }

                ExecutionReportPanel.Dispose();
            }
            base.Dispose(disposing);
        }

        public IExecutionReport ExecutionReport
        {
            get
            {
                return ExecutionReportPanel.Report;
            }
            set
            {
                ExecutionReportPanel.Report = value;
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblStatus = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.btnViewRetryFiles = new System.Windows.Forms.Button();
            this.ExecutionReportPanel = new ExecutionReport.ExecutionReportPanel();
            this.SuspendLayout();
            // 
            // btnViewRetryFiles
            // 
            this.btnViewRetryFiles.Name = "btnViewRetryFiles";
            this.btnViewRetryFiles.TabIndex = 4;
            this.btnViewRetryFiles.Text = Arm.Lbl(142781l);
            this.btnViewRetryFiles.UseVisualStyleBackColor = true;
            this.btnViewRetryFiles.Size = new System.Drawing.Size(88, 23);
            this.btnViewRetryFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnViewRetryFiles.Location = new System.Drawing.Point(397, 233);
            this.btnViewRetryFiles.Enabled = false;
            this.btnViewRetryFiles.Click += new System.EventHandler(this.btnViewRetryFiles_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(9,24);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(60, 13);
            this.lblStatus.TabIndex = 0;
            this.lblStatus.Text = Arm.Lbl(125753l);
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(12, 40);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(472, 16);
            this.progressBar.TabIndex = 1;
            // 
            // ExecutionReportPanel
            // 
            this.ExecutionReportPanel.AutoFitColumns = false;
            this.ExecutionReportPanel.Description = "";
            this.ExecutionReportPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.ExecutionReportPanel.Location = new System.Drawing.Point(3, 62);
            this.ExecutionReportPanel.Name = "ExecutionReportPanel";
            this.ExecutionReportPanel.Report = null;
            this.ExecutionReportPanel.ShowErrorsOnly = false;
            this.ExecutionReportPanel.Size = new System.Drawing.Size(490, 171);
            this.ExecutionReportPanel.TabIndex = 3;
            // 
            // WizardPanelProgress
            // 
            this.Controls.Add(this.ExecutionReportPanel);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.btnViewRetryFiles);
            this.Location = new System.Drawing.Point(8, 32);
            this.Name = "WizardPanelProgress";
            this.Size = new System.Drawing.Size(496, 256);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion Component Designer generated code

        void btnViewRetryFiles_Click(object sender, EventArgs e)
        {
            // The dialog is opened with the lists stored by the last UpdateFailedItem call. Its
            // retry event is forwarded as this panel's RetryPressed.
            using (ViewRetryOptionForm frm = new ViewRetryOptionForm(DownloadFailedItems, PermissionFailedItems))
            {
                frm.RetryPressed += new EventHandler(RaiseRetryFromWizardMenu);
                frm.ShowDialog();
            }
        }

        void RaiseRetryFromWizardMenu(object sender, EventArgs e)
        {
            // If nothing has subscribed, a retry request does nothing.
            if (RetryPressed != null)
                RetryPressed(this, EventArgs.Empty);
        }

        /// <summary>
        /// The exporter decides which path is taken. Partial-migration exporters on a first export
        /// scan the export folder for report files. All other cases work from the two failed-item
        /// lists.
        /// </summary>
        public void UpdateFailedItem(List<Item> downloadFaileditems, List<Item> permissionFaileditems, GenericExporter exporter)
        {
            IsPartialMigrationSupported = exporter.SupportsPartialMigration;
            DownloadFailedItems = downloadFaileditems;
            PermissionFailedItems = permissionFaileditems;
            if (IsPartialMigrationSupported && !Options.IsReExport)
            {
                //For partial Migration we stop at this level.
                //Downloding Failed Items list
                var failedFiles = Directory.GetFiles(exporter.ExportFolder + Arm.Lbl(142791l), Arm.Lbl(125941l), SearchOption.TopDirectoryOnly).Where(e => !e.Contains(Arm.Lbl(142845l)));
                if (failedFiles != null)
                {
                    // Each matching file is loaded as HTML and checked with a node query. Each
                    // file with at least one match shows its own Yes/No prompt, so several files
                    // can raise several retries.
                    foreach (string file in failedFiles)
                    {
                        HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
                        doc.Load(file);
                        HtmlNodeCollection dataNodes = doc.DocumentNode.SelectNodes(Arm.Lbl(27492l));
                        if (dataNodes != null && dataNodes.Count > 0)
                        {
                            if (MessageBox.Show(Arm.Lbl(142881l), Arm.Lbl(77l), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
                            {
                                RaiseRetryFromWizardMenu(this, EventArgs.Empty);
                            }
                        }
                    }
                }
            }
            else
            {
                // The view button is enabled only while there is something to retry.
                if (DownloadFailedItems.Count > 0 || PermissionFailedItems.Count > 0)
                {
                    SwitchEnableButton(true);
                    using (ViewRetryOptionForm frm = new ViewRetryOptionForm(DownloadFailedItems, PermissionFailedItems))
                    {
                        // Missing settings give a retry limit of 0 and turn automatic retry off,
                        // because Convert turns null into 0 and false.
                        int RetryCount = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings[Arm.Lbl(24946l)]);
                        if (Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings[Arm.Lbl(69885l)]))
                        {
                            // The check is <=, so the limit allows one more automatic retry than
                            // its value. With a limit of 2, calls retry automatically while
                            // retryCount moves 0→1, 1→2 and 2→3. The fourth call finds 3 > 2,
                            // resets the count and shows the dialog.
                            if (retryCount <= RetryCount)
                            {
                                retryCount++;
                                frm.RetryPressed += new EventHandler(RaiseRetryFromWizardMenu);
                                // This raises the dialog's retry event directly, without showing
                                // the dialog, so the retry starts at once.
                                frm.RaiseRetryPressed();
                            }
                            else
                            {
                                retryCount = 0;
                                frm.RetryPressed += new EventHandler(RaiseRetryFromWizardMenu);
                                frm.ShowDialog();
                            }
                        }
                        else
                        {
                            retryCount = 0;
                            frm.RetryPressed += new EventHandler(RaiseRetryFromWizardMenu);
                            frm.ShowDialog();
                        }
                    }
                }
                else SwitchEnableButton(false);
            }
        }

        /// <summary>
        /// BeginInvoke queues the change without waiting, so the enabled state may change after
        /// this method returns.
        /// </summary>
        private void SwitchEnableButton(bool value)
        {
            if (InvokeRequired)
                BeginInvoke(new MethodInvoker(delegate { btnViewRetryFiles.Enabled = value; }));
            else
                btnViewRetryFiles.Enabled = value;
        }
    }
}

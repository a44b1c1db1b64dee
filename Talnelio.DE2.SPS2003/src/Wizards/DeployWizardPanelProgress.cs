/*
 * Shows the deployment step of the wizard. At first only a prompt to press Next is visible, and
 * StartDeploying then reveals the progress bar and the status label. The Label and Progress
 * setters hand their updates to the UI thread, so deployment code on another thread can call them.
 * SetReport runs synchronously on the UI thread. It stores the report path, shows the error and
 * warning counts, and reveals a link that opens the stored file.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common.Windows.Wizard;
using Talnelio.DE2.BusinessLogic.Reports;
using Talnelio.Common;

namespace Talnelio.DE2.SPS2003.Wizards
{
  public class DeployWizardPanelProgress : WizardPanel
  {
    private System.Windows.Forms.ProgressBar progressBar1;
    private System.Windows.Forms.TextBox textBox1;
    private System.Windows.Forms.LinkLabel linkDeployReport;
    private System.Windows.Forms.Label labelWarnings;
    private System.Windows.Forms.Label labelErrors;
    private System.Windows.Forms.Label labelStart;
    private System.Windows.Forms.Panel panel2;
    private System.Windows.Forms.Label labelProgress;
    /// <summary>
    /// Set only by SetReport and read by the link handler, so it stays null until a report has been
    /// delivered.
    /// </summary>
    private string _reportFile;

    private void InitializeComponent()
    {
      this.progressBar1 = new System.Windows.Forms.ProgressBar();
      this.textBox1 = new System.Windows.Forms.TextBox();
      this.linkDeployReport = new System.Windows.Forms.LinkLabel();
      this.labelWarnings = new System.Windows.Forms.Label();
      this.labelErrors = new System.Windows.Forms.Label();
      this.panel2 = new System.Windows.Forms.Panel();
      this.labelStart = new System.Windows.Forms.Label();
      this.labelProgress = new System.Windows.Forms.Label();
      this.panel2.SuspendLayout();
      this.SuspendLayout();
      // 
      // progressBar1
      // 
      this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.progressBar1.Location = new System.Drawing.Point(6, 44);
      this.progressBar1.Name = "progressBar1";
      this.progressBar1.Size = new System.Drawing.Size(566, 16);
      this.progressBar1.TabIndex = 0;
      this.progressBar1.Visible = false;
      // 
      // textBox1
      // 
      this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.textBox1.Location = new System.Drawing.Point(6, 230);
      this.textBox1.Multiline = true;
      this.textBox1.Name = "textBox1";
      this.textBox1.ReadOnly = true;
      this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
      this.textBox1.Size = new System.Drawing.Size(566, 81);
      this.textBox1.TabIndex = 2;
      this.textBox1.Text = "textBox1";
      this.textBox1.Visible = false;
      this.textBox1.WordWrap = false;
      // 
      // linkDeployReport
      // 
      this.linkDeployReport.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.linkDeployReport.Location = new System.Drawing.Point(55, 63);
      this.linkDeployReport.Name = "linkDeployReport";
      this.linkDeployReport.Size = new System.Drawing.Size(474, 23);
      this.linkDeployReport.TabIndex = 3;
      this.linkDeployReport.TabStop = true;
      this.linkDeployReport.Text = "Click here to view the deployment report";
      this.linkDeployReport.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.linkDeployReport.Visible = false;
      this.linkDeployReport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkDeployReport_LinkClicked);
      // 
      // labelWarnings
      // 
      this.labelWarnings.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.labelWarnings.ForeColor = System.Drawing.Color.Olive;
      this.labelWarnings.Location = new System.Drawing.Point(175, 117);
      this.labelWarnings.Name = "labelWarnings";
      this.labelWarnings.Size = new System.Drawing.Size(237, 13);
      this.labelWarnings.TabIndex = 1;
      this.labelWarnings.Text = "0 Warnings";
      this.labelWarnings.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.labelWarnings.Visible = false;
      // 
      // labelErrors
      // 
      this.labelErrors.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.labelErrors.ForeColor = System.Drawing.Color.Red;
      this.labelErrors.Location = new System.Drawing.Point(172, 95);
      this.labelErrors.Name = "labelErrors";
      this.labelErrors.Size = new System.Drawing.Size(240, 13);
      this.labelErrors.TabIndex = 1;
      this.labelErrors.Text = "0 Errors";
      this.labelErrors.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.labelErrors.Visible = false;
      // 
      // panel2
      // 
      this.panel2.Controls.Add(this.labelWarnings);
      this.panel2.Controls.Add(this.labelErrors);
      this.panel2.Controls.Add(this.textBox1);
      this.panel2.Controls.Add(this.progressBar1);
      this.panel2.Controls.Add(this.linkDeployReport);
      this.panel2.Controls.Add(this.labelStart);
      this.panel2.Controls.Add(this.labelProgress);
      this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panel2.Location = new System.Drawing.Point(0, 0);
      this.panel2.Name = "panel2";
      this.panel2.Size = new System.Drawing.Size(578, 323);
      this.panel2.TabIndex = 5;
      // 
      // labelStart
      // 
      this.labelStart.Location = new System.Drawing.Point(3, 9);
      this.labelStart.Name = "labelStart";
      this.labelStart.Size = new System.Drawing.Size(556, 32);
      this.labelStart.TabIndex = 1;
      this.labelStart.Text = "The Deployment Wizard finished gathering all required information.\nPlease press " +
    "the Next button to start deploying.";
      // 
      // labelProgress
      // 
      this.labelProgress.Location = new System.Drawing.Point(3, 63);
      this.labelProgress.Name = "labelProgress";
      this.labelProgress.Size = new System.Drawing.Size(556, 32);
      this.labelProgress.TabIndex = 1;
      this.labelProgress.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.labelProgress.Visible = false;
      // 
      // DeployWizardPanelProgress
      // 
      this.ClientSize = new System.Drawing.Size(578, 323);
      this.Controls.Add(this.panel2);
      this.Name = "DeployWizardPanelProgress";
      this.panel2.ResumeLayout(false);
      this.panel2.PerformLayout();
      this.ResumeLayout(false);

    }
    public DeployWizardPanelProgress()
      : base()
    {
      InitializeComponent();
    }

    public override bool IsValid()
    {
      return true;
    }

    public override void Start()
    {
    }

    /// <summary>
    /// Has to run before any status or progress change can be seen, because the designer creates
    /// the bar and the status label hidden. The start prompt stays visible.
    /// </summary>
    public void StartDeploying()
    {
      this.progressBar1.Visible = true;
      this.labelProgress.Visible = true;
      this.labelProgress.Text = "Starting Deployment...";
    }

    delegate void SetProgressStatusDelegate(string value);
    /// <summary>
    /// BeginInvoke only posts the call, so the worker thread does not wait. The posted call
    /// re-enters this method on the UI thread, where InvokeRequired is false and the text is set.
    /// </summary>
    void SetProgressStatus(string value)
    {
      if (this.InvokeRequired)
      {
        this.BeginInvoke(new SetProgressStatusDelegate(SetProgressStatus), value);
      }
      else
      {
        this.labelProgress.Text = value;
      }
    }

    public string Label
    {
      get
      {
        // The getter reads the control directly, without marshalling to the UI thread.
        return labelProgress.Text;
      }
      set
      {
        this.SetProgressStatus(value);
      }
    }

    delegate void SetProgressDelegate(int value);
    void SetProgress(int value)
    {
      if (this.InvokeRequired)
      {
        this.BeginInvoke(new SetProgressDelegate(SetProgress), value);
      }
      else
      {
        // The value has to lie within the bar's Minimum and Maximum (0 to 100 by default), or
        // WinForms throws on the UI thread.
        this.progressBar1.Value = value;
      }
    }

    /// <summary>
    /// Gets or sets Progress bar value.
    /// </summary>
    public int Progress
    {
      get
      {
        return this.progressBar1.Value;
      }
      set
      {
        this.SetProgress(value);
      }
    }

    delegate void SetReportTextDelegate(DeploymentReport report, string reportFile);
    public void SetReport(DeploymentReport report, string reportFile)
    {
      if (this.InvokeRequired)
      {
        // Invoke blocks the caller until the UI thread has applied the report, unlike the
        // BeginInvoke used for status and progress.
        this.Invoke(new SetReportTextDelegate(SetReport), new object[] { report, reportFile });
      }
      else
      {
        _reportFile = reportFile;
        this.linkDeployReport.Visible = true;

        // Each label appears only when its item count is positive. For example, 3 messages in 2
        // items shows "3 Errors in 2 items", while 0 error items leaves the label hidden.
        if (report.ErrorItemsCount > 0)
        {
          this.labelErrors.Visible = true;
          this.labelErrors.Text = string.Format("{0} Errors in {1} items", report.ErrorMessagesCount, report.ErrorItemsCount);
        }

        if (report.WarningItemsCount > 0)
        {
          this.labelWarnings.Visible = true;
          this.labelWarnings.Text = string.Format("{0} Warnings in {1} items", report.WarningMessagesCount, report.WarningItemsCount);
        }
      }
    }

    private void linkDeployReport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // Opens the path from SetReport through the shared helper, then blocks the UI thread for
      // half a second.
      Utils.ExecuteFile(_reportFile, true);
      System.Threading.Thread.Sleep(500);
    }
  }
}

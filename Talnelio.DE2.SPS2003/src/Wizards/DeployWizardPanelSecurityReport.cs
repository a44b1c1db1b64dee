/*
 * Shows a security report before deployment and asks whether security settings should be deployed.
 * The constructor reshapes the layout for any target store that is not a portal site: it hides the
 * report link, rewords the instructions and moves the checkbox up. DeploySecurity reads the
 * checkbox, which the designer checks by default. During deployment, StartProgress hides the
 * choice and runs a marquee bar. StopProgress, which may be called from another thread, marshals
 * back to the UI thread and turns the bar back to continuous.
 */
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common.Windows.Wizard;


namespace Talnelio.DE2.SPS2003.Wizards
{
  public class DeployWizardPanelSecurityReport : WizardPanel
  {
    /// <summary>
    /// Creates new panel that displays a security report and asks whether to deploy security or not.
    /// </summary>
    /// <param name="targetStore">Target store, determines whether or not the user is given this choice.</param>
    public DeployWizardPanelSecurityReport(BusinessLogic.InfoStore targetStore)
      : base()
    {
      this.InitializeComponent();

      // For every store type other than PortalSite, the link is hidden and the checkbox moves to
      // (16, 56) to close the gap. A PortalSite keeps the designer layout.
      if (targetStore.InfoStoreType != BusinessLogic.InfoStoreType.PortalSite)
      {
        this.labelInstructions.Text = "Uncheck the checkbox below to prevent security settings from being deployed.";
        this.checkBoxDeploySecurity.Location = new Point(16, 56);
        this.linkLabel1.Visible = false;
      }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    public override bool IsValid()
    {
      return true;
    }

    public override void Start()
    {
    }

    /// <summary>
    /// Gets a value indicating whether or not the security deployment should go through
    /// </summary>
    public bool DeploySecurity
    {
      get
      {
        // Returns true unless the user clears the box, since the designer starts it checked.
        return this.checkBoxDeploySecurity.Checked;
      }
    }


    #region Windows Form Designer generated code
    private System.Windows.Forms.Label labelInstructions;
    private System.Windows.Forms.LinkLabel linkLabel1;
    private System.Windows.Forms.CheckBox checkBoxDeploySecurity;
    private System.Windows.Forms.ProgressBar progressBar1;
    private FlowLayoutPanel flowLayoutPanel1;
    private System.ComponentModel.Container components = null;

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.labelInstructions = new System.Windows.Forms.Label();
      this.linkLabel1 = new System.Windows.Forms.LinkLabel();
      this.checkBoxDeploySecurity = new System.Windows.Forms.CheckBox();
      this.progressBar1 = new System.Windows.Forms.ProgressBar();
      this.flowLayoutPanel1 = new FlowLayoutPanel();
      this.flowLayoutPanel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // labelInstructions
      // 
      this.labelInstructions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.labelInstructions.AutoSize = true;
      this.labelInstructions.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.flowLayoutPanel1.SetFlowBreak(this.labelInstructions, true);
      this.labelInstructions.Location = new System.Drawing.Point(16, 16);
      this.labelInstructions.Margin = new System.Windows.Forms.Padding(16, 16, 16, 0);
      this.labelInstructions.Name = "labelInstructions";
      this.labelInstructions.Size = new System.Drawing.Size(350, 13);
      this.labelInstructions.TabIndex = 0;
      this.labelInstructions.Text = "Before applying the security settings, please examine the following report:";
      // 
      // linkLabel1
      // 
      this.linkLabel1.AutoSize = true;
      this.linkLabel1.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.linkLabel1.Location = new System.Drawing.Point(16, 48);
      this.linkLabel1.Margin = new System.Windows.Forms.Padding(16, 16, 16, 0);
      this.linkLabel1.Name = "linkLabel1";
      this.linkLabel1.Size = new System.Drawing.Size(134, 13);
      this.linkLabel1.TabIndex = 1;
      this.linkLabel1.TabStop = true;
      this.linkLabel1.Text = "Security Deployment report";
      this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
      // 
      // checkBoxDeploySecurity
      // 
      this.checkBoxDeploySecurity.AutoSize = true;
      this.checkBoxDeploySecurity.Checked = true;
      this.checkBoxDeploySecurity.CheckState = System.Windows.Forms.CheckState.Checked;
      this.checkBoxDeploySecurity.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.checkBoxDeploySecurity.Location = new System.Drawing.Point(19, 87);
      this.checkBoxDeploySecurity.Margin = new System.Windows.Forms.Padding(16, 16, 16, 0);
      this.checkBoxDeploySecurity.Name = "checkBoxDeploySecurity";
      this.checkBoxDeploySecurity.Size = new System.Drawing.Size(143, 18);
      this.checkBoxDeploySecurity.TabIndex = 2;
      this.checkBoxDeploySecurity.Text = "Deploy security settings";
      // 
      // progressBar1
      // 
      this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.progressBar1.Location = new System.Drawing.Point(9, 66);
      this.progressBar1.Name = "progressBar1";
      this.progressBar1.Size = new System.Drawing.Size(568, 16);
      this.progressBar1.Step = 100;
      this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
      this.progressBar1.TabIndex = 3;
      this.progressBar1.Value = 100;
      this.progressBar1.Visible = false;
      // 
      // flowLayoutPanel1
      // 
      this.flowLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.flowLayoutPanel1.AutoSize = true;
      this.flowLayoutPanel1.Controls.Add(this.labelInstructions);
      this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
      this.flowLayoutPanel1.Name = "flowLayoutPanel1";
      this.flowLayoutPanel1.Size = new System.Drawing.Size(585, 39);
      this.flowLayoutPanel1.TabIndex = 4;
      // 
      // DeployWizardPanelSecurityReport
      // 
      this.ClientSize = new System.Drawing.Size(586, 287);
      this.Controls.Add(this.flowLayoutPanel1);
      this.Controls.Add(this.linkLabel1);
      this.Controls.Add(this.progressBar1);
      this.Controls.Add(this.checkBoxDeploySecurity);
      this.Name = "DeployWizardPanelSecurityReport";
      this.flowLayoutPanel1.ResumeLayout(false);
      this.flowLayoutPanel1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // Opens whatever ReportFilename holds, which is an empty string until it is set. The UI
      // thread then pauses for half a second.
      Talnelio.Common.Utils.ExecuteFile(_reportFilename, true);
      System.Threading.Thread.Sleep(500);
    }

    private string _reportFilename = "";

    /// <summary>
    /// Gets/sets the filename of the report to be shown to the user.
    /// </summary>
    public string ReportFilename
    {
      get
      {
        return _reportFilename;
      }
      set
      {
        _reportFilename = value;
      }
    }

    /// <summary>
    /// Hiding the checkbox stops the choice from changing while deployment runs. The marquee style
    /// animates by itself, without Value updates.
    /// </summary>
    public void StartProgress()
    {
      this.labelInstructions.Text = "Please wait while security settings are being deployed.";
      this.checkBoxDeploySecurity.Visible = false;
      this.progressBar1.Visible = true;
      this.progressBar1.Style = ProgressBarStyle.Marquee;
    }

    public void StopProgress()
    {
      //the following may be executed from a different thread...
      if (this.InvokeRequired)
      {
        // Returns early on a disposed control instead of marshalling to it. Invoke blocks until
        // the UI thread has run StopProgress.
        if (this.IsDisposed)
          return;
        this.Invoke(new MethodInvoker(this.StopProgress));
        return;
      }

      // Checked again on the UI thread before the bar is touched.
      if (this.IsDisposed != true)
        this.progressBar1.Style = ProgressBarStyle.Continuous;
    }
  }
}

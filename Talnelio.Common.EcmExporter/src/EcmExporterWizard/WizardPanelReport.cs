/*
 * Shows the last page of the export wizard: a heading, a warning row and an error row with icons,
 * and a link that opens the export report. The caller sets ReportFileName, NumWarnings, NumErrors
 * and Caption after construction. Each setter updates the controls at once: a positive count
 * reveals its row and fills its label from a resource format string, and an empty report name
 * hides the link. Clicking the link opens the report file if it exists, or else shows an error box
 * titled with Caption that names the missing file. Start does nothing and IsValid always accepts,
 * so this page never holds the wizard back.
 */
#region System

using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

#endregion

#region Conditionalization

#endregion

namespace Talnelio.Common.EcmExporterWizard {
    public class WizardPanelReport : Talnelio.Common.Windows.Wizard.WizardPanel {

        /// <summary>
        /// Creates every child control, because the property setters below write straight to them;
        /// the warning and error rows start hidden.
        /// </summary>
        public WizardPanelReport() {

            InitializeLayout();

        } // WizardPanelReport

        #region Class Cleanup

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {

            // The loop body runs at most once and works as an if: done starts true when disposing
            // is false, so components is released only on the disposing path.
            for (Boolean done = !disposing; !done; done = true) {

                if (done || (components == null))        // Honoring disposing
                    break; // for

                components.Dispose();
            } // for loop

            // Reached on both paths, so the base panel always gets to release its own resources.
            base.Dispose(disposing);

        } // Dispose(bool)

        #endregion Class Cleanup

        /// <summary>
        /// There is nothing to prepare when the page is shown, because all of its content comes
        /// from the property setters.
        /// </summary>
        public override void Start() {

        } // Start()

        /// <summary>
        /// The page has no input to check, so it always reports itself valid.
        /// </summary>
        public override Boolean IsValid() {

            return true;

        } // IsValid()

        #region Properties

        /// <summary>
        /// Path of the report file that the link opens; the missing-file message also shows it.
        /// </summary>
        public String ReportFileName {

            get {
                return reportFileName;

            } // get

            set {

                reportFileName = value;

                // Hide the link when there is no report file
                for (Boolean done = !String.IsNullOrEmpty(reportFileName); !done; done = true) {

                    // Runs only for a null or empty name; a non-empty name leaves the link's
                    // visibility as it is.
                    linkLabelViewReport.Visible = false;

                } // for loop

            } // set

        } // ReportFileName

        public Int32 NumWarnings {

            get {
                return numWarnings;

            } // get

            set {

                numWarnings = value;

                // The body runs once, and only for a positive count; for 0 or below the row keeps
                // its current visibility, which InitializeLayout sets to hidden.
                for (Boolean done = (numWarnings <= 0); !done; done = true) {

                    if (done)
                        break;

                    panelWarning.Visible = true;
                    // The count goes in as argument {0} of the Report_Warnings format string; for
                    // example, 3 fills that slot with "3".
                    labelWarnings.Text   = String.Format(
                        Talnelio.Common.EcmExporter.Properties.Resources.Report_Warnings, 
                        value);
                    // Leaves after one pass; the iterator's done = true would end the loop anyway.
                    break;

                } // for loop

            } // set

        } // NumWarnings

        public Int32 NumErrors {

            get {
                return numErrors;

            } // get

            set {

                numErrors = value;

                // Same once-only pattern as NumWarnings: a positive count shows the error row, and
                // 0 or below changes nothing on screen.
                for (Boolean done = (numErrors <= 0); !done; done = true) {

                    if (done)
                        break;

                    panelError.Visible = true;
                    labelErrors.Text    = String.Format(
                        Talnelio.Common.EcmExporter.Properties.Resources.Report_Errors, value);
                    break;

                } // for loop

            } // set

        } // NumErrors

        /// <summary>
        /// Used only as the title of the message box shown when the report file is missing.
        /// </summary>
        public String Caption {
            get { return caption; }
            set { caption = value; }
            
        } // Caption

        #endregion Properties

        #region Internals

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeLayout() {
            // Every control is created before any container adds it, so the Controls.Add calls
            // below can refer to all of them.
            this.labelHeading = new System.Windows.Forms.Label();
            this.panelWarning = new System.Windows.Forms.Panel();
            this.labelWarnings = new System.Windows.Forms.Label();
            this.panelError = new System.Windows.Forms.Panel();
            this.pictureError = new System.Windows.Forms.PictureBox();
            this.pictureWarning = new System.Windows.Forms.PictureBox();
            this.labelErrors = new System.Windows.Forms.Label();
            this.labelLabelErrors = new System.Windows.Forms.Label();
            this.panelErrorsAndWarnings = new System.Windows.Forms.Panel();
            this.linkLabelViewReport = new System.Windows.Forms.LinkLabel();
            // Layout is suspended on each container, and the picture boxes are put in BeginInit,
            // before any property is set. Docking and sizing then run once, in the ResumeLayout,
            // PerformLayout and EndInit calls at the end, instead of after every change.
            this.panelErrorsAndWarnings.SuspendLayout();
            this.panelWarning.SuspendLayout();
            this.panelError.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureError)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureWarning)).BeginInit();
            this.SuspendLayout();
            // 
            // labelHeading
            // 
            this.labelHeading.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.labelHeading.Location = new System.Drawing.Point(8, 8);
            this.labelHeading.Name = "labelHeading";
            this.labelHeading.Size = new System.Drawing.Size(272, 56);
            this.labelHeading.TabIndex = 0;
            this.labelHeading.Text = "The export is complete.";
            // 
            // panelWarning
            // 
            this.panelWarning.Controls.Add(this.labelWarnings);
            this.panelWarning.Controls.Add(this.pictureWarning);
            // Both rows dock to the top of panelErrorsAndWarnings. panelError is added after
            // panelWarning, so it docks first at y 0, with the warning row below at y 22. A hidden
            // docked row takes no space, so when there are warnings only, the warning row moves up
            // to the top.
            this.panelWarning.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelWarning.Location = new System.Drawing.Point(0, 22);
            this.panelWarning.Name = "panelWarning";
            this.panelWarning.Size = new System.Drawing.Size(115, 22);
            this.panelWarning.TabIndex = 0;
            // Stays hidden until NumWarnings is set to a positive value.
            this.panelWarning.Visible = false;
            // 
            // labelWarnings
            // 
            this.labelWarnings.AutoSize = true;
            this.labelWarnings.Location = new System.Drawing.Point(25, 6);
            this.labelWarnings.Name = "labelWarnings";
            this.labelWarnings.Size = new System.Drawing.Size(61, 13);
            this.labelWarnings.TabIndex = 4;
            // Placeholder text; the NumWarnings setter replaces it before the row becomes visible.
            this.labelWarnings.Text = "labelWarning";
            // 
            // panelError
            // 
            this.panelError.Controls.Add(this.labelErrors);
            this.panelError.Controls.Add(this.pictureError);
            this.panelError.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelError.Location = new System.Drawing.Point(0, 0);
            this.panelError.Name = "panelError";
            this.panelError.Size = new System.Drawing.Size(115, 22);
            this.panelError.TabIndex = 0;
            // Stays hidden until NumErrors is set to a positive value.
            this.panelError.Visible = false;
            // 
            // pictureError
            // 
            this.pictureError.BackColor = this.BackColor;
            this.pictureError.Image = global::Talnelio.Common.EcmExporter.Properties.Resources.avk;
            this.pictureError.Location = new System.Drawing.Point(3, 3);
            this.pictureError.Name = "pictureError";
            this.pictureError.Size = new System.Drawing.Size(16, 16);
            this.pictureError.TabIndex = 0;
            this.pictureError.TabStop = false;
            // 
            // pictureWarning
            // 
            this.pictureWarning.BackColor = this.BackColor;
            this.pictureWarning.Image = global::Talnelio.Common.EcmExporter.Properties.Resources.avl;
            this.pictureWarning.Location = new System.Drawing.Point(3, 3);
            this.pictureWarning.Name = "pictureWarning";
            this.pictureWarning.Size = new System.Drawing.Size(16, 16);
            this.pictureWarning.TabIndex = 0;
            this.pictureWarning.TabStop = false;
            // 
            // labelErrors
            // 
            this.labelErrors.AutoSize = true;
            this.labelErrors.Location = new System.Drawing.Point(25, 6);
            this.labelErrors.Name = "labelErrors";
            this.labelErrors.Size = new System.Drawing.Size(43, 13);
            this.labelErrors.TabIndex = 3;
            this.labelErrors.Text = "labelErrors";
            // 
            // labelLabelErrors
            // 
            this.labelLabelErrors.AutoSize = true;
            this.labelLabelErrors.Location = new System.Drawing.Point(8, 80);
            this.labelLabelErrors.Name = "labelLabelErrors";
            this.labelLabelErrors.Size = new System.Drawing.Size(86, 13);
            this.labelLabelErrors.TabIndex = 1;
            this.labelLabelErrors.Text = "Errors and warnings:";
            // 
            // panelErrorsAndWarnings
            // 
            this.panelErrorsAndWarnings.Controls.Add(this.panelWarning);
            this.panelErrorsAndWarnings.Controls.Add(this.panelError);
            this.panelErrorsAndWarnings.Location = new System.Drawing.Point(8, 124);
            this.panelErrorsAndWarnings.Name = "panelErrorsAndWarnings";
            // A height of 73 leaves room for both 22-pixel rows stacked from the top.
            this.panelErrorsAndWarnings.Size = new System.Drawing.Size(115, 73);
            this.panelErrorsAndWarnings.TabIndex = 5;
            // 
            // linkLabelViewReport
            // 
            this.linkLabelViewReport.AutoSize = true;
            this.linkLabelViewReport.Location = new System.Drawing.Point(8, 102);
            this.linkLabelViewReport.Name = "linkLabelViewReport";
            this.linkLabelViewReport.Size = new System.Drawing.Size(119, 13);
            this.linkLabelViewReport.TabIndex = 2;
            this.linkLabelViewReport.TabStop = true;
            this.linkLabelViewReport.Text = "View the Export report ...";
            // The only event handler on the page; it opens the report or reports that the file is
            // missing.
            this.linkLabelViewReport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelViewReport_LinkClicked);
            // 
            // WizardPanelReport
            // 
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(328, 256);

            // 
            // Add controls
            // 
            Controls.Add(this.linkLabelViewReport);
            // These four controls have fixed Locations and no docking, so the order they are added
            // in changes only z-order, not placement.
            Controls.Add(this.labelLabelErrors);
            Controls.Add(this.labelHeading);
            Controls.Add(this.panelErrorsAndWarnings);

            // 
            // Name this object
            // 
            this.Name = "WizardPanelReport";

            // The inner panels resume before the page itself. Passing false holds off layout; the
            // PerformLayout calls then lay out each docked row, and the last pair lays out the
            // whole page.
            this.panelErrorsAndWarnings.ResumeLayout(false);
            this.panelWarning.ResumeLayout(false);
            this.panelWarning.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureWarning)).EndInit();
            this.panelError.ResumeLayout(false);
            this.panelError.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureError)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        } // InitializeLayout()
        #endregion

        private void linkLabelViewReport_LinkClicked(
            Object sender, 
            LinkLabelLinkClickedEventArgs e) {

            // File.Exists returns false for a null, empty or missing path, so a ReportFileName
            // that was never set goes to the message branch instead of throwing.
            if (File.Exists(reportFileName)) {
                Utils.ExecuteFile(reportFileName, true);

            } // if (file exists)

            else {

                // The text comes from the Wizard_Report_Missing format string with the path as
                // {0}, Caption titles the box, and the page is passed as its owner.
                Talnelio.Common.EcmExporter.MessageBoxes.MessageBoxManager.Instance.Show(
                    this, 
                    String.Format(Talnelio.Common.EcmExporter.Properties.Resources.Wizard_Report_Missing, 
                    reportFileName),
                    caption, 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Error);
            } // else

        } // linkLabelViewReport_LinkClicked()

        #region Class Members

        private System.Windows.Forms.Label labelHeading;
        private System.Windows.Forms.Label labelLabelErrors;
        private System.Windows.Forms.Panel panelErrorsAndWarnings;
        private System.Windows.Forms.LinkLabel linkLabelViewReport;
        private System.Windows.Forms.Label labelWarnings;
        private System.Windows.Forms.Panel panelError;
        private System.Windows.Forms.PictureBox pictureError;
        private System.Windows.Forms.Label labelErrors;
        private System.Windows.Forms.Panel panelWarning;
        private System.Windows.Forms.PictureBox pictureWarning;

        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Backing fields for the properties; both counts start at 0, which keeps both rows hidden.
        /// </summary>
        private string     reportFileName;
        private Int32      numWarnings;
        private Int32      numErrors;

        private String     caption;

        #endregion Class Members

        #endregion Internals
    } // class WizardPanelReport
}

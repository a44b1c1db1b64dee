/*
 * Shows a wizard page with a list of application names under a heading. The heading's resource
 * text takes a title through a {0} placeholder. Code on any thread can push a new list through
 * UpdateForm, which moves to the UI thread and then replaces the list contents.
 */
#region System

using System;
using System.Windows.Forms;

#endregion

namespace Talnelio.Common.EcmExporterWizard {
    /// <summary>
    /// Summary description for WizardPanelRunningApps.
    /// </summary>
    public class WizardPanelRunningApps : Talnelio.Common.Windows.Wizard.WizardPanel {

        /// <summary>
        /// String.Format puts title into {0} of the resource text; braces in that text that are not
        /// valid placeholders make this throw FormatException.
        /// </summary>
        public WizardPanelRunningApps(String title) {

            // Required for Windows Form Designer support.
            InitializeComponent();

            // Hook the title into the label
            labelThem.Text = String.Format(labelThem.Text, title);

        } // WizardPanelRunningApps

         /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {

            // The once-only loop works as an if, so components is released only when disposing is
            // true.
            for (Boolean done = !disposing; !done; done = true) {

                if (done || (components == null))        // Honoring disposing
                    break; // for loop;

                components.Dispose();

            } // for loop

            base.Dispose(disposing);

        } // Dispose(bool)

        private delegate void UpdateFormDelegate(String[] apps);
        public void UpdateForm(String[] apps) {
            // Off the UI thread, Invoke runs this method again on the UI thread, where
            // InvokeRequired is false, and waits for it to finish; the return keeps the calling
            // thread away from the ListBox.
            for (Boolean done = !(this.InvokeRequired); !done; done = true) {

                if (done)
                    break;

                this.Invoke(
                    new UpdateFormDelegate(this.UpdateForm), 
                    new Object[] { apps });
                return;

            } // for loop

            labelApps.Items.Clear();

            // A null array only clears the list; otherwise every name is added in order.
            for (Boolean done = (apps == null); !done; done = true) {
                
                labelApps.Items.AddRange(apps);
                break; // for

            } // for loop

        } // UpdateForm()

        public override void Start() {

        } // Start()

        public override Boolean IsValid() {

            return true;

        } // IsValid()

        #region Windows Form Designer generated code

        private void InitializeComponent() {

            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardPanelRunningApps));
            this.labelThem = new System.Windows.Forms.Label();
            this.labelApps = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // labelThem
            // 
            this.labelThem.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.labelThem.Location = new System.Drawing.Point(8, 8);
            this.labelThem.Name = "labelThem";
            this.labelThem.Size = new System.Drawing.Size(480, 36);
            this.labelThem.TabIndex = 1;
            this.labelThem.Text = (System.String) resources.GetObject("labelThem.Text");
            // 
            // labelApps
            // 
            this.labelApps.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.labelApps.Location = new System.Drawing.Point(8, 64);
            this.labelApps.Name = "labelApps";
            this.labelApps.Size = new System.Drawing.Size(480, 173);
            this.labelApps.TabIndex = 2;
            //
            // Add controls to the layout
            //
            this.Controls.Add(this.labelApps);
            this.Controls.Add(this.labelThem);

            // 
            // WizardPanelRunningApps
            // 
            this.Name = "WizardPanelRunningApps";
            this.Size = new System.Drawing.Size(496, 256);
            this.ResumeLayout(false);

        } // InitializeComponent()

        #endregion

        private System.Windows.Forms.Label labelThem;
        private System.Windows.Forms.ListBox labelApps;
        private System.ComponentModel.Container components = null;

    } // class WizardPanelRunningApps
}

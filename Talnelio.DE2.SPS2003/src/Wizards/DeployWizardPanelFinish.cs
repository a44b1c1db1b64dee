using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common.Windows.Wizard;

namespace Talnelio.DE2.SPS2003.Wizards
{
    /// <summary>
    /// Final wizard page: it only tells the user that the wizard is done.
    /// </summary>
    public class DeployWizardPanelFinish : WizardPanel
    {
        private Label labelFinished;

        public DeployWizardPanelFinish()
        {
            InitializeComponent();
        }

        #region WizardPanel

        public override void Start()
        {
        }

        public override bool IsValid()
        {
            return true;
        }

        #endregion

        private void InitializeComponent()
        {
            this.labelFinished = new Label();
            this.SuspendLayout();
            this.labelFinished.Location = new Point(16, 16);
            this.labelFinished.Size = new Size(440, 40);
            this.labelFinished.Text = "The deploy wizard has finished. Click Finish to deploy the selected items.";
            this.Controls.Add(this.labelFinished);
            this.Name = "DeployWizardPanelFinish";
            this.Size = new Size(472, 280);
            this.ResumeLayout(false);
        }
    }
}

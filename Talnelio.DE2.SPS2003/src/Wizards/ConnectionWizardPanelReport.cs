using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common.Windows.Wizard;

namespace Talnelio.DE2.SPS2003.Wizards
{
    /// <summary>
    /// Final wizard page: it only tells the user that the wizard is done.
    /// </summary>
    public class ConnectionWizardPanelReport : WizardPanel
    {
        private Label labelFinished;

        public ConnectionWizardPanelReport()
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
            this.labelFinished.Text = "The connection wizard has finished. Click Finish to connect to the server.";
            this.Controls.Add(this.labelFinished);
            this.Name = "ConnectionWizardPanelReport";
            this.Size = new Size(472, 280);
            this.ResumeLayout(false);
        }
    }
}

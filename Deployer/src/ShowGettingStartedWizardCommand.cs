/*
 * Runs the getting started wizard with a new manager on each execution, then terminates that
 * manager.
 */
using System.Windows.Forms;
using Talnelio.Common.Commands;

namespace Talnelio.DE2
{
    public class ShowGettingStartedWizardCommand : Command
    {
        private Talnelio.DE2.GettingStartedWizard.GettingStartedWizaredManager wizard;
        public ShowGettingStartedWizardCommand() { }

        public override string Description
        {
            get
            {
                return "Getting Started Wizard";
            }
        }

        protected override bool ConcreteExecute()
        {
            wizard = new GettingStartedWizard.GettingStartedWizaredManager();
            // Terminate is called only after RunWizard returns, and the field still references
            // that manager afterwards.
            wizard.RunWizard();
            wizard.Terminate();
            return true;
        }
    }
}

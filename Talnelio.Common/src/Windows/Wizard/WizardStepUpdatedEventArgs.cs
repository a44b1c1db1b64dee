/*
 * Carries the step that an update concerns, with Step fixed at construction because its setter is
 * private.
 */
using System;
namespace Talnelio.Common.Windows.Wizard {
    public class WizardStepUpdatedEventArgs : EventArgs {
        private WizardStep _step;
        public WizardStepUpdatedEventArgs (WizardStep step) {
            Step = step;
        }
        public WizardStep Step {
            get { return _step; }
            private set { _step = value; }
        }
    }
}

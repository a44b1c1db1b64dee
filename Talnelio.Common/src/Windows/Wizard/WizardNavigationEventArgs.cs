/*
 * Carries the step a wizard button press concerns. A handler sets Cancel to true to stop the move,
 * and WizardStep handlers act only when Step is themselves.
 */
using System;
namespace Talnelio.Common.Windows.Wizard {
    public class WizardNavigationEventArgs : EventArgs {
        private WizardStep _step;
        private bool _cancel;
        public WizardNavigationEventArgs (WizardStep step) {
            Step = step;
        }
        public WizardStep Step {
            get { return _step; }
            private set { _step = value; }
        }
        public bool Cancel {
            get { return _cancel; }
            set { _cancel = value; }
        }
    }
}

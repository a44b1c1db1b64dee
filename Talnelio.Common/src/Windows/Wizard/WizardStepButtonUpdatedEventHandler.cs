/*
 * Plain EventArgs signature for reporting that a wizard step's buttons were updated.
 */
using System;

namespace Talnelio.Common.Windows.Wizard
{
    #pragma warning disable 1591
    public delegate void WizardStepButtonUpdatedEventHandler(object sender, EventArgs e);
    #pragma warning restore 1591
}

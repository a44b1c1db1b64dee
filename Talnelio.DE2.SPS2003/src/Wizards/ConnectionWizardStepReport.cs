/*
 * Defines the last connection wizard page, which shows the report panel; its move checks refuse
 * Next but accept Done, and accept Back after the next-clicked flag is reset.
 */
using System;

using Talnelio.Common;
using Talnelio.Common.Windows.Wizard;

namespace Talnelio.DE2.SPS2003.Wizards
{
    /// <summary>
    /// Last page; only Done or Back are allowed.
    /// </summary>
    public class ConnectionWizardStepReport: WizardStep
    {
        public ConnectionWizardStepReport(WizardManager manager): base(manager)
        {
            Panel = new ConnectionWizardPanelReport();
            Type = PageType.Final;
            Title = "Finished";
            Description = "";
            // The flags are in the order Next, Back, Cancel, Done, so only Next starts disabled on
            // this page.
            SetButtonValues(false, true, true, true, RaiseButtonEvent.Raise);
        }

        #region WizardStep Members

        public override bool AllowMovingBack()
        {
            // Going back clears the manager's next-clicked flag.
            _manager.isNextButtonClicked = false;
            return true;
        }

        public override bool AllowMovingNext()
        {
            return false;
        }

        public override bool AllowMovingDone()
        {
            return true;
        }

        #endregion
    }
}

/*
 * Introduction step showing a panel for the reader's info store. Back is disabled and never
 * allowed, and Done is refused. Moving forward resets the reader's execution report, so each pass
 * through the wizard starts with an empty report.
 */
using System;

using Talnelio.Common;
using Talnelio.Common.Windows.Wizard;

namespace Talnelio.DE2.SPS2003.Wizards
{
    public class ConnectionWizardStepIntroduction : WizardStep
    {
        private readonly SPSReader _reader;

        public ConnectionWizardStepIntroduction(WizardManager manager, SPSReader reader): base(manager)
        {
            Panel = new ConnectionWizardPanelIntroduction(reader.InfoStore, manager);
            Type = PageType.Introduction;
            Title = "Introduction";
            Description = "Introduction to the Connection Wizard...";
            // Next and Cancel are enabled, while Back and Done are disabled.
            SetButtonValues(true, false, true, false, RaiseButtonEvent.RaiseWhenCurrent);
            _reader = reader;
        }

        #region WizardStep Members

        public override bool AllowMovingBack()
        {
            return false;
        }

        public override bool AllowMovingNext()
        {
            // Runs each time the user leaves this step forward, before the next step loads.
            _reader.ResetExecutionReport();
            return true;
        }

        public override bool AllowMovingDone()
        {
            return false;
        }

        #endregion
    }
}

/*
 * Opens the execution report form without blocking, using the given owner, icon and close setting.
 * Keeps the form so callers can later enable its close button or press it.
 */
using System.Windows.Forms;

namespace Talnelio.Common.ExecutionReport
{
    using Talnelio.Common.Commands;

    public class ShowExecutionReportFormCommand : Command
    {
        private ExecutionReportForm _form;

        private readonly string _title;
        private readonly string _description;
        private readonly IExecutionReport _report;
        private readonly Form _owner;
        private readonly System.Drawing.Icon _icon;
        private readonly bool _enableClose;

        public ShowExecutionReportFormCommand(System.Windows.Forms.Form owner, IExecutionReport report, string title, string description, System.Drawing.Icon icon, bool enableClose = true)
        {
            _owner = owner;
            _title = title;
            _description = description;
            _report = report;
            _icon = icon;
            _enableClose = enableClose;
        }

        /// <summary>
        /// Needs ConcreteExecute to have run first, since _form is null until then.
        /// </summary>
        public void RaiseProcessFinishedEvent()
        {
            _form.EnableDisableCloseBtn(true);
        }
        public override string Description
        {
            get { return Resources.UIStrings.ExecutionReport_ReportTitle; }
        }

        /// <summary>
        /// Declares that this command does not run asynchronously; the form is created inside
        /// ConcreteExecute.
        /// </summary>
        public override bool CanExecuteAsync
        {
            get { return false; }
        }

        protected override bool ConcreteExecute()
        {
            // The icon set here replaces the null Icon the form's constructor assigns.
            _form = new ExecutionReportForm(_title, _description, _report, _enableClose)
                        {
                            Icon = _icon
                        };
            if (_owner != null)
            {
                _form.Owner = _owner;                
            }
            // Show returns immediately, so the command reports success while the form stays open.
            _form.Show();

            return true;
        }
        public void PerformCloseButtonClick()
        {
            // Does nothing if the command has not been executed yet.
            if (_form != null)
            {
                _form.PerformCloseButtonClick();
            }
        }
    }
}

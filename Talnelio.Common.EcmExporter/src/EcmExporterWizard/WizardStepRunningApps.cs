/*
 * Holds the user on a wizard step while the exporter reports running applications, refreshing the
 * panel's list of them every two seconds from a timer. On loading, the step skips itself if no
 * apps are running; otherwise it shows the list and starts the timer, which Closing stops. On
 * Next, it refuses while apps still run. Otherwise it passes authenticating or remote-capable
 * exporters straight on, or tries a blank local connection and sets the later steps' state from
 * the outcome.
 */
namespace Talnelio.Common.EcmExporterWizard
{
    using System;
    using System.Timers;
    using System.Windows.Forms;
    using Talnelio.Common.EcmExporter;
    using Talnelio.Common.EcmExporter.MessageBoxes;
    using Talnelio.Common.Windows.Wizard;

    public class WizardStepRunningApps : WizardStep
    {
        private readonly WizardPanelRunningApps _panel;
        private readonly IEcmXmlStoreExporter _exporter;
        /// <summary>
        /// Interval is 2000 ms; with no SynchronizingObject set, Elapsed is raised on a thread-pool
        /// thread.
        /// </summary>
        private readonly System.Timers.Timer _appsChecker = new System.Timers.Timer(2000);

        public WizardStepRunningApps(Talnelio.Common.Windows.Wizard.WizardManager manager) : base(manager)
        {
            _exporter = ((ExporterWizard)manager).Exporter;
            _panel = new WizardPanelRunningApps(((ExporterWizard)manager).Exporter.Name);
            base.Panel = _panel;
            Type = PageType.Interior;
            Title = Strings.WizardRunningAppsTitle;
            Description = string.Empty;
            SetButtonValues(true, true, true, false, WizardStep.RaiseButtonEvent.False);
            _panel.UpdateForm(((ExporterWizard)Manager).Exporter.RunningApps);
            _appsChecker.Elapsed += new ElapsedEventHandler(AppsChecker_Elapsed);
        }

        protected override void Loading()
        {
            // Same button values as the constructor, but now with RaiseButtonEvent.True.
            SetButtonValues(true, true, true, false, WizardStep.RaiseButtonEvent.True);
            // With nothing running, the step disables itself and advances at once, so the timer is
            // never started.
            if (!((ExporterWizard)this.Manager).Exporter.AppsRunning)
            {
                base.Enabled = false;
                base.Manager.ProceedToNextStep();
                return;
            }
            this._panel.UpdateForm(((ExporterWizard)base.Manager).Exporter.RunningApps);
            this._appsChecker.Enabled = true;
        }

        protected override void Closing()
        {
            // Stops polling once the user leaves the step.
            this._appsChecker.Enabled = false;
            base.Closing();
        }

        public override bool AllowMovingBack()
        {
            return true;
        }

        public override bool AllowMovingNext()
        {
            // The running-apps check is repeated on every Next; while it holds, an error box is
            // shown, the list is refreshed and the user stays here.
            if (((ExporterWizard)this.Manager).Exporter.AppsRunning)
            {
                DialogResult result = MessageBoxManager.Instance.Show(_exporter.Name + Strings.WizardRunningAppsErrorMessage, this._panel, Strings.MessageBoxEcmExportError, new object[0]);
                this._panel.UpdateForm(((ExporterWizard)this.Manager).Exporter.RunningApps);
                return false;
            }
            _appsChecker.Enabled = false;
            // These exporters leave all step states untouched here and continue to the following
            // steps.
            if (_exporter.RequiresAuthentication || _exporter.SupportsRemoteAccess)
            {
                return true;
            }
            // Connect gets empty strings and false; any exception is swallowed and counted as a
            // failed connection.
            bool res = false;
            try
            {
                res = _exporter.Connect("", "", "", false);
            }
            catch
            {
            }
            if (res)
            {
                Log.WriteLine(LogLevel.Low, this, Strings.WizardRunningAppsConnectionSucceeded, new object[0]);
                // On success the Connection step is turned off and Folders, DestinationFolder and
                // Progress on. Filters is turned on only when SupplyFilters is set.
                // FoldersToExport is reset to null.
                base.Enabled = false;
                ((ExporterWizard)this._manager).UpdateStepsState(ExportWizardSteps.Connection, false);
                ((ExporterWizard)this._manager).UpdateStepsState(ExportWizardSteps.Folders, true);
                if (_exporter.SupplyFilters)
                {
                    ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.Filters, true);
                }
                ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.DestinationFolder, true);
                ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.Progress, true);
                ((ExporterWizard)base.Manager).Parameters.FoldersToExport = null;
            }
            else
            {
                // On failure TestConnection supplies the message shown to the user. Folders,
                // Filters, DestinationFolder and Progress are turned off. Next is still allowed.
                string errMsg;
                _exporter.TestConnection(out errMsg);
                MessageBoxManager.Instance.Show(base.Panel, errMsg, _exporter.Name + Strings.WizardRunningAppsErrorMessage, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                Log.WriteLine(LogLevel.Low, this, Strings.WizardRunningAppsConnectionError, new object[0]);
                base.Enabled = false;
                ((ExporterWizard)this._manager).UpdateStepsState(ExportWizardSteps.Folders, false);
                ((ExporterWizard)this._manager).UpdateStepsState(ExportWizardSteps.Filters, false);
                ((ExporterWizard)this._manager).UpdateStepsState(ExportWizardSteps.DestinationFolder, false);
                ((ExporterWizard)this._manager).UpdateStepsState(ExportWizardSteps.Progress, false);
                ((ExporterWizard)base.Manager).Parameters.FoldersToExport = null;
            }
            return true;
        }

        /// <summary>
        /// Finish is never offered from this step.
        /// </summary>
        public override bool AllowMovingDone()
        {
            return false;
        }

        /// <summary>
        /// Runs on each timer tick, re-reading the exporter's running apps into the panel.
        /// </summary>
        private void AppsChecker_Elapsed(object sender, ElapsedEventArgs e)
        {
            _panel.UpdateForm(((ExporterWizard)Manager).Exporter.RunningApps);
        }
    }
}

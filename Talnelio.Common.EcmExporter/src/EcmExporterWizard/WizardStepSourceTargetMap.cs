/*
 * Drives the page where the user maps source folders to targets. Loading either reuses folders
 * already set in the wizard parameters, or tests the exporter connection and asks the panel to
 * load root folders. The panel's RootFoldersLoaded event then enables the buttons. Next is refused
 * while the panel is busy or has no mapping; otherwise it stores the mapping on the wizard. Back
 * closes the exporter and disables earlier steps.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.MessageBoxes;
using Talnelio.Common.Windows.Wizard;

namespace Talnelio.Common.EcmExporterWizard
{
    public class WizardStepSourceTargetMap : WizardStep
    {

        private readonly IEcmXmlStoreExporter _exporter;
        private readonly WizardPanelSourceTargetMap _panelMapping;
        public WizardStepSourceTargetMap(WizardManager manager) : base(manager)
        {
            _exporter = ((ExporterWizard)manager).Exporter;
            Title = ExporterResources.WizardStepSourceTargetMap_Title;

            _panelMapping = new WizardPanelSourceTargetMap(_exporter, manager);
            _panelMapping.RootFoldersLoaded += delegate
            {
                SetButtonValues(true, true, true, false, RaiseButtonEvent.None);
            };
            Panel = _panelMapping;

            Type = PageType.Interior;
            Description = ExporterResources.WizardStepSourceTargetMap_Description;

            SetButtonValues(false, false, false, false, RaiseButtonEvent.CancelAndBackButtonOnly);
        }

        protected override void Loading()
        {

            // When folders were passed in, the panel is preset with a copy of them, and neither
            // the connection test nor the root folder load runs.
            Folder[] foldersToExport = ((ExporterWizard)base.Manager).Parameters.FoldersToExport;
            if (foldersToExport != null)
            {
                _panelMapping.PreviouslySelectedFolders = new List<Folder>(foldersToExport);
                return;
            }

            LoadSourceMapping();
        }

        private void LoadSourceMapping()
        {

            string errorMessage;
            // On a failed test the user sees the error, the Filters, DestinationFolder and
            // Progress steps are disabled, and the wizard returns to the previous step.
            if (!_exporter.TestConnection(out errorMessage))
            {
                MessageBoxManager.Instance.Show(base.Panel, errorMessage, _exporter.Name + ExporterResources.Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.Filters, false);
                ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.DestinationFolder, false);
                ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.Progress, false);
                this._manager.ReturnToPreviousStep();
                return;
            }

            // Any preset selection is emptied and dropped, so the root folder load starts without
            // it.
            if (_panelMapping.PreviouslySelectedFolders != null)
            {
                _panelMapping.PreviouslySelectedFolders.Clear();
                _panelMapping.PreviouslySelectedFolders = null;
            }

            _panelMapping.UpdateRootFolders();
        }

        public override bool AllowMovingBack()
        {
            // Leaving while the panel is still loading is refused with a message.
            if (_panelMapping.IsBusy)
            {
                MessageBox.Show(Panel, ExporterResources.WizardStepSource_Message, _manager.Title, MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
                return false;
            }

            ((ExporterWizard)base.Manager).Parameters.FoldersToExport = null;
            // Clearing FoldersToExport above makes the next Loading test the connection and load
            // root folders instead of reusing a preset. The exporter is then closed, and the
            // ApplicationsRunning and Connection steps are disabled.
            _exporter.Close();
            ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.ApplicationsRunning, false);
            ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.Connection, false);
            // The buttons are reset so they stay disabled until RootFoldersLoaded fires again.
            SetButtonValues(false, false, false, false, RaiseButtonEvent.CancelAndBackButtonOnly);
            return true;
        }

        public override bool AllowMovingNext()
        {
            var panel = (WizardPanelSourceTargetMap)Panel;
            if (panel.IsBusy)
            {
                MessageBox.Show(Panel, ExporterResources.WizardStepSource_Message, _manager.Title, MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
                return false;
            }
            // An empty mapping blocks Next with a message asking the user to select at least one
            // item.
            if (panel.SourceTargetMapping.Count > 0)
            {
                ((ExporterWizard)base.Manager).SourceTargetMapping = panel.SourceTargetMapping;
                return true;
            }

            MessageBox.Show(Panel, ExporterResources.MessageSelectAtleastOneItemToExport, _manager.Title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return false;
        }

        public override bool AllowMovingDone()
        {
            return false;
        }

    }
}

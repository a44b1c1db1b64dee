/*
 * Hosts an exporter-specific options panel as a wizard step. On load the panel is filled from the
 * exporter's CustomOptions unless the export is a partial migration. On Next the panel's values
 * are written back to both the wizard parameters and the exporter, and the Folders step's
 * selection is cleared so that folders are chosen again. The panel can also raise CloseExporter,
 * which disables the later export steps and moves the wizard on.
 */
using System.Windows.Forms;
using Talnelio.Common.Windows.Wizard;

namespace Talnelio.Common.EcmExporterWizard
{
    public class WizardStepCustomOptions : WizardStep
    {
        private readonly CustomOptionsWizardPanel _mPanel;

        public WizardStepCustomOptions(WizardManager manager, CustomOptionsWizardPanel panel) : base(manager)
        {
            _mPanel = panel;
            if (_mPanel != null)
            {
                // The handler is attached only when a panel is given, and Closing detaches it the
                // same way.
                _mPanel.CloseExporter += mPanel_CloseExporter;
            }
            Panel = _mPanel;
            Type = PageType.Interior;
            Title = ((ExporterWizard)_manager).Exporter.Name + " Custom Options";
            Description = "Specify parameters for " + ((ExporterWizard)_manager).Exporter.Name + " exporter";
            SetButtonValues(true, true, true, false, RaiseButtonEvent.Default);

        }

        /// <summary>
        /// Turns off the connection, custom options, folder, filter, destination and progress
        /// steps, then asks the manager to move forward with them disabled.
        /// </summary>
        void mPanel_CloseExporter(object sender, System.EventArgs e)
        {
            ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.Connection, false);
            ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.CustomOptions, false);
            ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.Folders, false);
            ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.Filters, false);
            ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.DestinationFolder, false);
            ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.Progress, false);
            _manager.ProceedToNextStep();
        }

        protected override void Loading()
        {

            base.Loading();
            // In a partial migration the panel keeps its current values instead of being reset
            // from the exporter's options.
            if (!((ExporterWizard)Manager).Exporter.IsPartialMigration) _mPanel.SetExportParams(((ExporterWizard)Manager).Exporter.CustomOptions);
            _mPanel.Loading();

        }
        protected override void Closing()
        {

            base.Closing();
            if (_mPanel != null)
            {
                _mPanel.CloseExporter -= mPanel_CloseExporter;
            }
        }

        public override bool AllowMovingBack()
        {
            return true;
        }
        public override bool AllowMovingNext()
        {
            var exportParams = _mPanel.GetExportParams();
            ((ExporterWizard)Manager).Parameters.CustomParams = exportParams;
            ((ExporterWizard)Manager).Exporter.CustomOptions = exportParams;
            // Only the first WizardStepFolders is changed. Its folder list is cleared, and the
            // FolderBrowse control, searched for among all nested child controls, has its text
            // emptied.
            foreach (WizardStep step in _manager.Steps)
            {
                if (step is WizardStepFolders)
                {
                    ((WizardPanelFolders)step.Panel).ClearFolders();
                    Control[] foldersControlSearch = ((WizardPanelFolders)step.Panel).Controls.Find("FolderBrowse", true);
                    if (foldersControlSearch.Length != 0)
                        foldersControlSearch[0].Text = "";
                    break;
                }
            }
            ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.Connection, true);

            return true;
        }
        /// <summary>
        /// Finish is never offered from this step.
        /// </summary>
        public override bool AllowMovingDone()
        {
            return false;
        }
    }
}

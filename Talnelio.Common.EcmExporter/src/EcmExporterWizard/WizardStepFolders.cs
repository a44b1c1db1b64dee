/*
 * The folder-selection step of the exporter wizard. On entry it either reshows a selection already
 * stored in the shared wizard parameters, or tests the exporter connection and asks its panel to
 * load root folders. Navigation buttons stay disabled until the panel raises RootFoldersLoaded.
 * Moving next copies the panel's selection into the shared parameters. Moving back clears that
 * selection, closes the exporter and disables the earlier steps. Both moves are refused while the
 * panel reports itself busy.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.MessageBoxes;
using Talnelio.Common.Windows.Wizard;

namespace Talnelio.Common.EcmExporterWizard
{
    public class WizardStepFolders : WizardStep
    {
        /// <summary>
        /// Exporter taken from the owning ExporterWizard, so it is the same instance the other
        /// steps use; AllowMovingBack closes it.
        /// </summary>
        private readonly IEcmXmlStoreExporter _exporter;
        private readonly WizardPanelFolders _panel;

        public WizardStepFolders(WizardManager manager)
            : base(manager)
        {
            _exporter = ((ExporterWizard)manager).Exporter;

            Title = Fonts.GetLanguageText(24621);
            Type = PageType.Extended;
            Description = Fonts.GetLanguageText(24778);
            // All four flags start false; they change only when PanelRootFoldersLoaded runs.
            SetButtonValues(false, false, false, false, WizardStep.RaiseButtonEvent.AutoBackNext);

            _panel = new WizardPanelFolders(_exporter, manager);
            // Ties the button state to the panel finishing its root folder load rather than to the
            // step being shown.
            _panel.RootFoldersLoaded += PanelRootFoldersLoaded;
            Panel = _panel;
        }

        protected override void Loading()
        {
            // This is non-null after AllowMovingNext has stored a selection and AllowMovingBack
            // has not yet cleared it, so no connection test or reload happens.
            if (((ExporterWizard)Manager).Parameters.FoldersToExport != null)
            {
                // A new list is used, so changes the panel makes do not alter the array held in
                // Parameters.
                _panel.PreviouslySelectedFolders = new List<Folder>(((ExporterWizard)Manager).Parameters.FoldersToExport);
                return;
            }

            string error;
            // On a failed test the later steps are disabled and the wizard goes back before any
            // folder load starts, so the buttons stay in their disabled state.
            if (!_exporter.TestConnection(out error))
            {
                MessageBoxManager.Instance.Show(Panel, error, _exporter.Name + Fonts.GetLanguageText(18547), MessageBoxButtons.OK, MessageBoxIcon.Error);
                ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.Filters, false);
                ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.DestinationFolder, false);
                ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.Progress, false);
                Manager.ReturnToPreviousStep();
                return;
            }

            // Clearing and then nulling the previous selection means a fresh load shows nothing
            // preselected.
            if (_panel.PreviouslySelectedFolders != null)
                _panel.PreviouslySelectedFolders.Clear();

            _panel.PreviouslySelectedFolders = null;

            // Buttons become usable again only through the RootFoldersLoaded handler.
            _panel.UpdateRootFolders();
        }

        public override bool AllowMovingBack()
        {
            if (_panel.IsBusy)
            {
                var msgboxRes = MessageBox.Show(Panel, Fonts.GetLanguageText(20578), _manager.Title,
                                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            ((ExporterWizard)base.Manager).Parameters.FoldersToExport = null;
            // Going back drops the stored selection and closes the exporter, and it disables the
            // ApplicationsRunning and Connection steps.
            _exporter.Close();
            ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.ApplicationsRunning, false);
            ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.Connection, false);
            SetButtonValues(false, false, false, false, WizardStep.RaiseButtonEvent.AutoBackNext);

            return true;
        }

        public override bool AllowMovingNext()
        {
            if (_panel.IsBusy)
            {
                var msgboxRes = MessageBox.Show(Panel, Fonts.GetLanguageText(20578), _manager.Title,
                                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            // For example, two selected folders are stored and the move is allowed; zero folders
            // shows a message and keeps the user on this step.
            if (_panel.SelectedFolders.Length > 0)
            {
                ((ExporterWizard)base.Manager).Parameters.FoldersToExport = ((WizardPanelFolders)Panel).SelectedFolders;
                return true;
            }

            if (_panel.SelectedFolders.Length <= 0)
            {
                MessageBox.Show(Panel, Fonts.GetLanguageText(24597),
                    _manager.Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            return false;
        }

        public override bool AllowMovingDone()
        {
            // This step never finishes the wizard directly.
            return false;
        }

        private void PanelRootFoldersLoaded(object sender)
        {
            // Replaces the all-false button state set in the constructor and in AllowMovingBack
            // once the panel has loaded its root folders.
            SetButtonValues(true, true, true, false, WizardStep.RaiseButtonEvent.AutoNext);
        }
    }
}

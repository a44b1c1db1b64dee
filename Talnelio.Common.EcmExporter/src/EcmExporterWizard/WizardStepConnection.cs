/*
 * Runs the wizard page that connects the exporter to its source store. On load the fields are
 * refilled from saved settings. Exporters that need neither authentication nor remote access are
 * connected automatically with empty credentials: the page moves forward on success, or steps back
 * and shows the error on failure. Otherwise, pressing Next connects with the typed values and
 * saves them to ConnectionSettings and the wizard parameters. It then enables the Folders,
 * DestinationFolder and Progress steps, and the Filters step only when the exporter supplies
 * filters.
 */
using System;
using System.Windows.Forms;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.MessageBoxes;
using Talnelio.Common.Windows.Wizard;

namespace Talnelio.Common.EcmExporterWizard
{
    public class WizardStepConnection : WizardStep
    {
        /// <summary>
        /// Taken from the owning ExporterWizard in the constructor and passed to the panel, so the
        /// step and the panel work on the same exporter instance.
        /// </summary>
        private readonly IEcmXmlStoreExporter _mExporter;

        public WizardStepConnection(WizardManager manager) : base(manager)
        {
            _mExporter = ((ExporterWizard) _manager).Exporter;
            Panel = new WizardPanelConnection(_mExporter);
            Title = "Connect to a source store";
            Description = "Choose a source store and specify appropriate credentials";
            Type = PageType.Interior;
            SetButtonValues(true, true, true, false, RaiseButtonEvent.Default);
        }
        protected override void Loading()
        {
            string errorMessages;
            var panel = (WizardPanelConnection)Panel;
            panel.LoadFieldsFromSettings();
            // Stores that need credentials or can be remote wait for the user to press Next; only
            // local, credential-free stores are connected here.
            if (_mExporter.RequiresAuthentication || _mExporter.SupportsRemoteAccess)
                return;
            // All buttons are switched off while the automatic attempt runs.
            SetButtonValues(false, false, false, false, RaiseButtonEvent.None);
            Log.WriteLine(LogLevel.Debug, this, "Attempting to connect...");
            bool isConnected=false;
            
            try
            {
                // A thrown exception is swallowed and leaves isConnected false, so it takes the
                // failure branch below.
                isConnected = _mExporter.Connect("", "", "", false); //connect using default credentials
            }            
                catch(Exception)
            {
              //ignored
            }

            if (isConnected)
            {
                Log.WriteLine(LogLevel.Debug, this, "Automatic connection succeeded...");
                // This step is disabled after the automatic attempt, whether it succeeded or
                // failed.
                Enabled = false;
                ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.Folders, true);

                if (_mExporter.SupplyFilters)
                    ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.Filters, true);
                ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.DestinationFolder, true);
                ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.Progress, true);
                _manager.ProceedToNextStep();
            }
            else
            {
                // On failure the wizard goes back a step. TestConnection is called only to get
                // readable error text, and a throw from it becomes the message instead.
                _manager.ReturnToPreviousStep();
                try
                {
                    _mExporter.TestConnection(out errorMessages);
                }
                catch (Exception ex)
                {
                    errorMessages = ex.Message;
                }
                if (!string.IsNullOrEmpty(errorMessages))
                {
                    MessageBoxManager.Instance.Show(Panel, errorMessages, _mExporter.Name + " Connect",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                Log.WriteLine(LogLevel.Debug, this, "Automatic connection failed...");
                Enabled = false;
            }

        }
        /// <summary>
        /// Going back first disables the ApplicationsRunning step, then always allows the move.
        /// </summary>
        public override bool AllowMovingBack()
        {
            ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.ApplicationsRunning, false);
            return true;
        }
        public override bool AllowMovingNext()
        {
            var panel = Panel as WizardPanelConnection;
            bool isConnected = false;
            // Buttons and panel input are disabled for the connect call. The finally block
            // re-enables the panel even if Connect throws, and the buttons are restored right
            // after.
            SetButtonValues(false, false, false, false, RaiseButtonEvent.None);
            if (panel != null)
            {
                panel.UpdateUI(false);
                try
                {
                    // Trailing whitespace is trimmed from the address before connecting. An
                    // exception is only logged at debug level and counts as not connected.
                    isConnected = _mExporter.Connect(panel.Connection.TrimEnd(), panel.UserName, panel.Password, false);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Debug, this, ex.Message);
                }
                finally
                {
                    panel.UpdateUI(true);
                }
            }
            SetButtonValues(true, true, true, false, RaiseButtonEvent.None);

            if (isConnected)
            {
                ConnectionSettings.ServerAddress = panel.Connection;
                ConnectionSettings.UserName = panel.UserName;
                ConnectionSettings.RememberPassword = panel.RememberPassword;
                // The password is stored encrypted only when RememberPassword is set; otherwise an
                // empty string replaces any stored one.
                ConnectionSettings.Password = (panel.RememberPassword) ? Utils.EncryptString(panel.Password) : string.Empty;
                // The wizard parameters then get the same values. FoldersToExport is reset to null
                // so that a folder selection made under an earlier connection is not carried over.
                ConnectionSettings.Save();
                ((ExporterWizard)base.Manager).Parameters.Connection = panel.Connection;
                ((ExporterWizard)base.Manager).Parameters.UserName = panel.UserName;
                ((ExporterWizard)base.Manager).Parameters.Password = panel.Password;
                ((ExporterWizard)base.Manager).Parameters.FoldersToExport = null;
                ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.Folders, true);
                if (_mExporter.SupplyFilters)
                {
                    ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.Filters, true);
                }
                ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.DestinationFolder, true);

                ((ExporterWizard)_manager).UpdateStepsState(ExportWizardSteps.Progress, true);
                return true;
            }
            // On failure TestConnection supplies the error text for the message box, and returning
            // false keeps the wizard on this page.
            string connectErrorMessages=string.Empty;
            try
            {
                _mExporter.TestConnection(out connectErrorMessages);
            }
            catch (Exception ex)
            {
                connectErrorMessages = ex.Message;
            }
            if (!string.IsNullOrEmpty(connectErrorMessages))
                MessageBoxManager.Instance.Show(Panel, connectErrorMessages, _mExporter.Name + " Connect",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            
            return false;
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

using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.SPS2001Exporter;
using Talnelio.DE2.GUI;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.XmlStore
{
    /// <summary>
    /// Starts sharepoint 2001 export command.
    /// </summary>
    public class StartExportSharePoint2001Command : InfoStoreVisualManagerCommandBase
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public StartExportSharePoint2001Command()
        {
        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="manager">the info store manager for this info store</param>
        /// <param name="infoItem">the item on which to execute this command</param>
        public StartExportSharePoint2001Command(InfoStoreVisualManager manager, InfoItem infoItem) : base(manager, infoItem)
        {
        }

        private Talnelio.Common.ProgressStatusForm _dlg;
        private SPS2001SourceInfo _sourceInfo;


        /// <summary>
        /// Gets description.
        /// </summary>
        /// <returns></returns>
        public override string Description
        {
            get
            {
                return "Exporting SharePoint 2001";
            }
        }

        /// <summary>
        /// False.
        /// </summary>
        /// <returns></returns>
        public override bool CanExecuteAsync
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Is ready.
        /// </summary>
        /// <returns></returns>
        protected override bool ConcreteEnabled
        {
           // The command is enabled only while the store reports itself ready.
           get{return InfoStore.IsReady;}
        }

        /// <summary>
        /// Gets a list of commands that cannot execute at the same time as this command.
        /// </summary>
        /// <value>
        /// The commands that cannot execute simultaneously with this command.
        /// </value>
        protected override IList<System.Type> CommandsThatCannotExecuteSimultaniously
        {
            get
            {
                // This stops the start command and the export it launches from running at the same
                // time.
                return new List<System.Type>(new [] { typeof (ExportSharePoint2001Command) });
            }
        }

        /// <summary>
        /// Executes command.
        /// </summary>
        /// <returns></returns>
        protected override bool ConcreteExecute()
        {
            // The PKMCDO check runs before any dialog; if it fails, the user sees the error form
            // and the command returns false.
            SPS2001XmlStoreExporter exporter = new SPS2001XmlStoreExporter();

            //Check PKMCDO
            if (!ExportSPS2001.CheckPKMCDO())
            {
                PkmcdoErrorForm warning = new PkmcdoErrorForm();
                warning.ShowDialog();
                warning.Dispose();
                return false;
            }
            
            object sourceInformation = exporter.GetSourceInformationWithGui();
            // A cancelled source dialog returns null, which ends the command without an error.
            if (sourceInformation == null)
            {
                return true;
            }
            _sourceInfo = (SPS2001SourceInfo)sourceInformation;

            // The handler is attached before the export starts, so a fast finish cannot be missed.
            ExportSharePoint2001Command cmd = new ExportSharePoint2001Command(exporter, _sourceInfo);
            cmd.Executed += OnExportSharePoint2001CommandExecuted;
            _dlg = new ProgressStatusForm(_manager.InfoStore.InfoProject.VisualContainer.CurrentForm,
                              cmd.GetProgressStatusIndicator(), "Exporting SharePoint 2001",
                              "Please wait while SharePoint 2001 data is being exported.");
            _dlg.ShowInTaskbar = false;

            // The export starts once the dialog is shown and runs in the background while ShowDialog
            // blocks here until the completion handler closes the dialog.
            _dlg.Shown += delegate { cmd.ExecuteAsync(); };
            _dlg.ShowDialog();
            _dlg.Dispose();
            // _dlg is cleared so a late completion callback finds null and skips closing a
            // disposed form.
            _dlg = null;
            return true;
        }

        /// <summary>
        /// Closes the progress status dialog.
        /// </summary>
        private void CloseDialog()
        {
            // The dialog is closed only if its window exists, is not disposed and is still shown.
            if (_dlg.IsHandleCreated && !_dlg.IsDisposed && _dlg.Visible)
            {
                _dlg.Close();
            }
        }


        /// <summary>
        /// Executed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CommandExecutedEventArgs"/> instance containing the event data.</param>
        private void OnExportSharePoint2001CommandExecuted(object sender, CommandExecutedEventArgs e)
        {
            // The handler removes itself so it runs once for each export.
            e.Command.Executed -= OnExportSharePoint2001CommandExecuted;
            // Completion may arrive on a worker thread, so closing is marshalled to the dialog's
            // thread.
            if ((_dlg != null) && _dlg.InvokeRequired)
            {
                _dlg.Invoke(new ThreadStart(CloseDialog));
            }
            else if (_dlg != null)
            {
                CloseDialog();
            }

            ExportSharePoint2001Command exportSharePoint2001Command = (ExportSharePoint2001Command) e.Command;
            Command cmd = null;

            // Warnings and failures both open the report; only full success skips it.
            if (exportSharePoint2001Command.ExecutionReport.ExecutionResult != ExecutionReportResult.Success)
            {
                cmd =
                new ShowExecutionReportFormCommand(
                    InfoStore.InfoProject.VisualContainer.CurrentForm,
                    exportSharePoint2001Command.ExecutionReport,
                    "Export SharePoint 2001",
                    "The following problems occurred while exporting SharePoint 2001:",
                    InfoStore.InfoProject.VisualContainer.CurrentForm.Icon, true);

                CommandManager.AddMainThreadPendingCommands(cmd);
            }


            // Loading is offered after success or warnings, and only when the store has no roots
            // yet.
            if (exportSharePoint2001Command.ExecutionReport.ExecutionResult != ExecutionReportResult.Failure
                && _manager.InfoStore.Roots.Count == 0)
            {
                StartSuggestLoadExportedDataCommand suggestCmd = new StartSuggestLoadExportedDataCommand(
                    _manager, Item, _sourceInfo.WorkspaceUrl.Substring(_sourceInfo.WorkspaceUrl.LastIndexOf('/') + 1), Path.Combine(_sourceInfo.DestinationFolder, "exportData.tdx"));

                
                // When a report is shown, the load suggestion is queued to run after it so the two
                // do not overlap.
                if (cmd == null)
                {
                    CommandManager.AddMainThreadPendingCommands(suggestCmd);
                }
                else
                {
                    CommandManager.ExecuteOnMainThreadAfterCommand(cmd, suggestCmd);
                }
            }
        }
    }
}

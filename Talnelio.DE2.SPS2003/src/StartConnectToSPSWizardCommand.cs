/*
 * Connects a SharePoint store by running a connection wizard, then reads the server in the
 * background. It is enabled only while the project and store are ready, the store has no roots
 * yet, and the matching SPS2003 or SPS2007 store on the other side of the project is not reading.
 * Execute creates a reader, copies the wizard's choices onto it, starts the connect command
 * asynchronously and shows an execution report window. The Executed handler disposes the reader,
 * tells the report window the process has finished and saves the project. The reader, connect
 * command and report window are fields so that handler can reach them.
 */
using System.Windows.Forms;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;
using Talnelio.DE2.Common;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Commands;
using Talnelio.DE2.SPS2003.Wizards;

namespace Talnelio.DE2.SPS2003
{
    public class StartConnectToSPSWizardCommand : InfoStoreVisualManagerCommandBase
    {
        private SPSReader _reader;
        private ConnectToSPSCommand _connectCommand;
        private ShowExecutionReportFormCommand _executionReportForm;

        public StartConnectToSPSWizardCommand()
        {
        }

        public StartConnectToSPSWizardCommand(InfoStoreVisualManager manager, InfoItem activeItem)
            : base(manager, activeItem)
        {
        }

        public override string Description
        {
            get
            {
                return "Connect to " + InfoStore.Title;
            }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                // check that the server store on the other side of the project is not being read

                var otherSourceLocation = _manager.InfoStore.Location == InfoStoreLocation.Source ? InfoStoreLocation.Target : InfoStoreLocation.Source;
                // The counterpart store is looked up first as SPS2003 and then as SPS2007, at the
                // location opposite this store's own.
                var infoStore = _manager.InfoStore.InfoProject.GetInfoStoreByType(typeof(SPS2003InfoStore).Name, otherSourceLocation);
                if (infoStore == null)
                    infoStore = _manager.InfoStore.InfoProject.GetInfoStoreByType(typeof(SPS2007InfoStore).Name, otherSourceLocation);

                if (InfoStore.InfoProject.IsReady &&
                    !InfoStore.InfoProject.IsLoading &&
                    !InfoStore.IsDisconnecting &&
                    (infoStore == null || !infoStore.IsReading) &&
                    InfoStore.IsReady &&
                    _manager.InfoStore.Roots.Count == 0)
                    return true;
                else
                    return false;
            }
        }

        protected override bool ConcreteExecute()
        {
            //
            // discover topology
            //
            _progressStatusIndicator.Update(0.0, "Reading server address");
            _reader = _manager.InfoStore.CreateReader() as SPSReader;

            // The on-premise-as-online flag is set on every run, not only for on-premise stores,
            // so a reused reader does not keep an old value.
            if (InfoStore is SPSOnPremiseServerInfoStore)
            {
                _reader.InfoStore.IsOnPremiseAsOnline = true;
            }
            else
            {
                _reader.InfoStore.IsOnPremiseAsOnline = false;
            }

            var wizard = new ConnectionWizard(_reader, (SPS2003InfoStoreVisualManager)_manager);
            wizard.RunWizard();
            wizard.Terminate();

            // Cancelling or leaving the wizard unfinished clears the network configuration and
            // disposes the reader. It still returns true, so this is not treated as a failure.
            if (wizard.Canceled || !wizard.Finished)
            {
                ((SPS2003InfoStore)InfoStore).SetNetworkConfiguration(null);
                _reader.Dispose();
                return true;
            }

            _reader.RootSites = wizard.SelectedRootSites;
            _reader.ReadAllDocumentVersions = wizard.ReadAllDocumentVersions;
            _reader.ListFilterText = wizard.ListFilterText;
            _reader.ListTemplateIds = wizard.ListTemplateIds;
            _reader.ReadHierarchyOnly = wizard.ReadHierarchyOnly;
            _reader.ReadAllFolders = wizard.ReadAllFolders;
            _reader.ReadImmediateChildFolders = wizard.ReadImmediateChildFolders;
            _reader.ReadNoFolder = wizard.ReadNoFolders;
            _reader.ReadSubSites = wizard.ReadSubSites;
            // 1 = site which is being read
            // 2 = next would be its children (top level orchid and llama for example)
            // 3 = children of children (immediate subsites, ex: orchid child and llama child)
            // 100 = all others (ex: orchid grandchildren)
            _reader.TotalDepthToGoForReadingSubsite = !wizard.ReadSubSites ? 2 : wizard.ReadImmediateSubSites ? 3 : 100;
            // Web parts are read only for source stores; a target store keeps the reader's
            // default.
            if (InfoStore.Location != InfoStoreLocation.Target)
                _reader.ReadWebParts = wizard.ReadWebParts;
            _reader.ReadNavigation = wizard.ReadNavigation;

            //
            // connect execution
            //
            _connectCommand = new ConnectToSPSCommand(_reader);
            // The handler is attached before ExecuteAsync starts, so the completion event cannot
            // be raised before anyone is listening.
            _connectCommand.Executed += ConnectCommand_Executed;
            _connectCommand.ExecuteAsync();
            _executionReportForm = new ShowExecutionReportFormCommand(InfoStore.InfoProject.VisualContainer.CurrentForm, _reader.ExecutionReport, "Loading " + InfoStore.Title, "", InfoStore.InfoProject.VisualContainer.CurrentForm.Icon, false);
            _executionReportForm.Execute();

            return true;
        }

        private void ConnectCommand_Executed(object sender, CommandExecutedEventArgs e)
        {
            if (_reader != null)
                _reader.Dispose();

            // Detaching the handler keeps it from running again if the command is executed again.
            _connectCommand.Executed -= ConnectCommand_Executed;

            _executionReportForm.RaiseProcessFinishedEvent();

            // The project is saved asynchronously after connecting, but only if the store and
            // project still exist and the save command is enabled.
            if (_manager.InfoStore != null &&
                _manager.InfoStore.InfoProject != null)
            {
                var command = new SaveProjectCommand(_manager.InfoStore.InfoProject);
                if (command.Enabled)
                    command.ExecuteAsync();
            }
        }
    }
}

/*
 * Runs an unattended migration of the open project as a chain of commands, each started from the
 * event handler of the one before. ConcreteExecute sets the static Options flags and queues a
 * connect command; once connected, a target load and a source export load start, and both report
 * to OnLoadExecuted. SaveProject reports each load's status and saves the project only once both
 * loads are ready. After the save, the deployment roots are written to a specification file and an
 * item-supply command is queued, and OnItemSupplied finishes the plan and exits the application.
 * Options and Utils.AutoCommit are process-wide state that this chain sets at the start and resets
 * at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using System.IO;
using Talnelio.Common.SPS2007SPOMigrationApiService;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.Common.Branding;
using Talnelio.Common.MigrationVerification;
using RootDeploySourceTargetInfo = Talnelio.DE2.BusinessLogic.RootDeploySourceTargetInfo;

namespace Talnelio.DE2.SPS2003
{
    public class AutoMigrationCommand : Command
    {
        public const string PostMigrationFilesFolderName = "Migration Verification";
        #region Member(s)

        /// <summary>
        /// Manager of the target store; InfoStore and the final save both read through it.
        /// </summary>
        private InfoStoreVisualManager _manager;
        private MigrationPlan _migrationPlan;
        /// <summary>
        /// Loads the source export; its IsReady is one of the two conditions SaveProject waits on.
        /// </summary>
        private AutoExportLoadCommand _autoExportLoadCommand;
        /// <summary>
        /// Loads the target; its IsReady is the other condition SaveProject waits on.
        /// </summary>
        private StartAutoTargetLoadCommand _autoTargetLoadCommand;
        private AutoConnectToSPSCommand _autoConnectToSPSCommand;
        /// <summary>
        /// Source store, set in OnConnectToSPSExecuted and later read by OnSaveExecuted to supply
        /// items for deployment.
        /// </summary>
        private InfoStore _sourceInfoStore;


        #endregion

        #region Constructor(s)

        /// <summary>
        /// Runs on the open project's target store, as the auto open command passes it.
        /// </summary>
        public AutoMigrationCommand(MigrationPlan migrationPlan)
            : this(DEContext.CurrentProject?.VisualContainer.GetVisualManager(DEContext.CurrentProject.VisualContainer.GetTargetInfoStore()), migrationPlan)
        {

        }

        public AutoMigrationCommand(InfoStoreVisualManager manager, MigrationPlan migrationPlan)
        {
            _manager = manager;
            _migrationPlan = migrationPlan;
        }

        #endregion

        #region Property(s)

        public override string Description
        {
            get { return "Auto Migration"; }
        }

        public override bool CanExecuteAsync
        {
            get { return true; }
        }

        public InfoStore InfoStore
        {
            get { return _manager.InfoStore; }
        }

        #endregion

        #region Overridden

        protected override bool ConcreteExecute()
        {
            Log.WriteLine(LogLevel.Info, "AutoMigrationCommand", "Auto Migration Started");
            // These flags are static and shared with the other commands in the chain;
            // OnItemSupplied turns OptionAutoMigration off again.
            Options.OptionAutoMigration = true;
            Options.OptionDeployUseExistingContainers = true;
            Options.OptionUseNormalGlobalMappingDeploy = true;
            Options.OptionGlobalMappingPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Talnelio", "Global Configuration");
            // OnItemSupplied reads this copy of the plan's Verification value to decide whether to
            // register post-migration verification.
            Options.OptionVerificationOnAutoMigration = _migrationPlan.Verification;
         
            // The reading status is marked in progress before connecting; the handlers later set
            // it to Completed or Error.
            AutoMigrationServiceClient.Fetch(x => x.UpdateReadingStatusByPath(InfoStore.InfoProject.ProjectFilePath, MigrationPlanStatus.InProgress));
            _autoConnectToSPSCommand = new AutoConnectToSPSCommand(InfoStore, this._migrationPlan.SiteCollectionUrl,_migrationPlan.UsingMigrationAPI);
            _autoConnectToSPSCommand.ConnectToSPSExecuted += OnConnectToSPSExecuted;
            // The connect command is queued to run on the main thread, so this method returns at
            // once and the chain continues in OnConnectToSPSExecuted.
            CommandManager.AddMainThreadPendingCommands(_autoConnectToSPSCommand);
            return true;
        }

        private void OnConnectToSPSExecuted(object sender, CommandExecutedEventArgs e)
        {
            // Unsubscribing first keeps a later ConnectToSPSExecuted event from starting the loads
            // a second time.
            _autoConnectToSPSCommand.ConnectToSPSExecuted -= OnConnectToSPSExecuted;
            // The target load receives one TargetParentUrl for each root of deployment in the
            // plan.
            _autoTargetLoadCommand = new StartAutoTargetLoadCommand(this._manager, InfoStore.FirstRoot as InfoItem, _migrationPlan.RootOfDeployment.Select(x => x.TargetParentUrl).ToList());
            try
            {
                _autoTargetLoadCommand.LoadExecuted += OnLoadExecuted;
                // If the command is not yet enabled, the else branch loops on Enabled with no
                // delay and starts the command once it turns true.
                if (_autoTargetLoadCommand.Enabled)
                    _autoTargetLoadCommand.ExecuteAsync();
                else
                {
                    Log.WriteLine(LogLevel.Debug, "AutoMigrationCommand", "Waiting for StartAutoTargetLoadCommand enable");
                    do
                    {

                    } while (_autoTargetLoadCommand.Enabled == false);
                    _autoTargetLoadCommand.ExecuteAsync();
                }
                // The export load starts from the topmost ancestor of the source store's first
                // root.
                _sourceInfoStore = InfoStore.InfoProject.VisualContainer.GetSourceInfoStore();
                var rootItem = GetRootItem(_sourceInfoStore.FirstRoot as InfoItem);
                _autoExportLoadCommand = new AutoExportLoadCommand(_sourceInfoStore, rootItem, _migrationPlan);
                // Both loads share OnLoadExecuted, so SaveProject runs once after each load
                // finishes.
                _autoExportLoadCommand.LoadExecuted += OnLoadExecuted;
                if (_autoExportLoadCommand.Enabled)
                    _autoExportLoadCommand.ExecuteAsync();
                else
                {
                    Log.WriteLine(LogLevel.Debug, "AutoMigrationCommand", "Waiting for AutoExportLoadCommand enable");
                    do
                    {

                    } while (_autoExportLoadCommand.Enabled == false);
                    _autoExportLoadCommand.ExecuteAsync();
                }
            }
            catch
            {
                // Any exception while starting the loads only sets the reading status to Error; it
                // is not rethrown, so the chain stops here.
                AutoMigrationServiceClient.Fetch(x => x.UpdateReadingStatusByPath(InfoStore.InfoProject.ProjectFilePath, MigrationPlanStatus.Error));
            }
        }

        void OnSaveExecuted(object sender, CommandExecutedEventArgs e)
        {
            _autoExportLoadCommand.LoadExecuted -= OnSaveExecuted;
            _autoTargetLoadCommand.LoadExecuted -= OnLoadExecuted;
            // The file sits at ProjectFolder\SpecificationFiles\RootDeploySourceTargetInfo.xml,
            // and any existing copy is deleted before the plan's deployment roots are serialized
            // into a new one.
            string rootDeploySourceTargetSpecificationFile = Path.Combine(Path.Combine(InfoStore.InfoProject.ProjectFolder, "SpecificationFiles"), "RootDeploySourceTargetInfo.xml");
            if (File.Exists(rootDeploySourceTargetSpecificationFile))
            {
                File.Delete(rootDeploySourceTargetSpecificationFile);
            }
            System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(List<RootDeploySourceTargetInfo>));
            FileStream fs = File.Create(rootDeploySourceTargetSpecificationFile);
            xs.Serialize(fs, _migrationPlan.RootOfDeployment);
            fs.Close();

            AutoDeployCommitItemSupplyCommand dependentExecutionCommand;
            
            // AutoCommit stays on while the queued supply command deploys, and OnItemSupplied
            // turns it off again.
            Utils.AutoCommit = true;
            dependentExecutionCommand =
                              new AutoDeployCommitItemSupplyCommand(InfoStore.InfoProject.VisualContainer.GetVisualManager(_sourceInfoStore), (_sourceInfoStore.FirstRoot as CompositeInfoItem).Children);
            dependentExecutionCommand.Executed += new EventHandler<CommandExecutedEventArgs>(OnItemSupplied);
            Log.WriteLine(LogLevel.Debug, "AutoMigrationCommand", "ItemSupplyCommand added Queue");
            // The command is not executed here; it is added to the deploy-commit queue.
            AutoMigration.AddDeployCommitCommandQueue(dependentExecutionCommand);
            
        }

        private void OnItemSupplied(object sender, CommandExecutedEventArgs e)
        {
            e.Command.Executed -= OnItemSupplied;
            // If not every command has executed, nothing happens and Options.OptionAutoMigration
            // and Utils.AutoCommit stay set.
            if ((e.Command as AutoDeployCommitItemSupplyCommand).IsAllCommandExecuted)
            {
                try
                {
                    SaveProjectCommand saveProject = new SaveProjectCommand(_manager.InfoStore.InfoProject);
                    saveProject.Execute();
                    // Both the auto-migration plan and the delta-migration plan are marked
                    // Completed for this project file path.
                    AutoMigrationServiceClient.Fetch(x => x.UpdateMigrationPlanStatus(_manager.InfoStore.InfoProject.ProjectFilePath, MigrationPlanStatus.Completed, String.Empty));
                    DeltaMigrationServiceClient.Fetch(x => x.UpdateDeltaMigrationPlanStatus(_manager.InfoStore.InfoProject.ProjectFilePath, MigrationPlanStatus.Completed));
                    if (Options.OptionVerificationOnAutoMigration)
                    {
                        var postMigrationVerificationPath = Path.Combine(_manager.InfoStore.InfoProject.ProjectFolder, PostMigrationFilesFolderName);
                        if (Directory.Exists(postMigrationVerificationPath))
                        {
                              // EnumerateDirectories returns only subdirectories, so files lying
                              // directly in the verification folder are not counted here.
                              var postMigrationVerificationFiles = Directory.EnumerateDirectories(postMigrationVerificationPath, "*", System.IO.SearchOption.AllDirectories)
                                                                  .SelectMany(x=> new DirectoryInfo(x).GetFiles().Select(y=>y.FullName)).ToArray();
                            if(postMigrationVerificationFiles.Length > 0)
                            { 
                                // A verification task is registered only when at least one file
                                // was found in a subfolder.
                                PostMigrationVerificationServiceClient.RegisterMigrationVerificationTask(postMigrationVerificationPath, Options.OptionMigrationApi_IsUsing);
                            }
                        }
                    }
                    // Application.Exit returns normally, so the two flag resets below still run.
                    System.Windows.Forms.Application.Exit();
                }
                catch (Exception exception)
                {
                    // A failed save or status update is logged at Debug level only, and the flags
                    // are reset all the same.
                    Log.WriteLine(LogLevel.Debug, "Failed to save and update auto migration status", exception);
                }
                Options.OptionAutoMigration = false;
                Utils.AutoCommit = false;
            }

        }

        private void OnLoadExecuted(object sender, CommandExecutedEventArgs e)
        {
            this.SaveProject();
        }


        /// <summary>
        /// Runs after each load completes: it reports the export and reading statuses of whichever
        /// loads are ready, and starts the save only once both are ready.
        /// </summary>
        private void SaveProject()
        {
            try
            {
                SaveProjectCommand command = new SaveProjectCommand(this.InfoStore.InfoProject);
                command.Executed += new EventHandler<CommandExecutedEventArgs>(this.OnSaveExecuted);

                if (_autoExportLoadCommand.IsReady) 
                {
                    // The export status becomes Paused when the export report lists an error
                    // message, and Completed otherwise.
                    if (ReadExportReport())
                    {
                        AutoMigrationServiceClient.Fetch(x => x.UpdateExportStatusByPath(this.InfoStore.InfoProject.ProjectFilePath, MigrationPlanStatus.Paused));
                    }
                    else
                        AutoMigrationServiceClient.Fetch(x => x.UpdateExportStatusByPath(this.InfoStore.InfoProject.ProjectFilePath, MigrationPlanStatus.Completed));
                }
                if (_autoTargetLoadCommand.IsReady)
                {
                    AutoMigrationServiceClient.Fetch(x => x.UpdateReadingStatusByPath(this.InfoStore.InfoProject.ProjectFilePath, MigrationPlanStatus.Completed));
                }
                // Because this method runs once per finished load, the first call usually only
                // reports a status, and the second call starts the save, which leads on to
                // OnSaveExecuted.
                if (command.Enabled && _autoTargetLoadCommand.IsReady && _autoExportLoadCommand.IsReady)
                {
                    command.ExecuteAsync();
                }
            }
            catch
            {
                // On any exception here, only the reading status is set to Error.
                AutoMigrationServiceClient.Fetch(x => x.UpdateReadingStatusByPath(this.InfoStore.InfoProject.ProjectFilePath, MigrationPlanStatus.Error));
            }
        }

        /// <summary>
        /// Walks up the Parent chain to the topmost ancestor, so for C under B under A it returns
        /// A; a null item gives null.
        /// </summary>
        private static InfoItem GetRootItem(InfoItem item)
        {
            if (item == null)
                return null;
            InfoItem rootItem = item;
            while (rootItem.Parent != null)
                rootItem = rootItem.Parent;
            return rootItem;
        }

        /// <summary>
        /// Returns true only if the export report's Message cells contain "Error"; a missing report
        /// or any exception gives false.
        /// </summary>
        private bool ReadExportReport()
        {
            try
            {
                // The reports folder is resolved relative to the project folder's parent; for
                // example, C:\P\Proj with EcmType X gives C:\P\Exports\X Data\Reports. The first
                // file whose name starts with Exporter_Report_ and does not contain Summary is
                // used.
                var exportReportFile = Directory.GetFiles(Path.Combine(InfoStore.InfoProject.ProjectFolder.Substring(0, InfoStore.InfoProject.ProjectFolder.LastIndexOf('\\')), "Exports", _migrationPlan.EcmType + " Data", "Reports")).Where(x => Path.GetFileName(x).StartsWith("Exporter_Report_") && !Path.GetFileName(x).Contains("Summary")).FirstOrDefault();

               

                if (exportReportFile != null)
                {
                    var content = File.ReadAllText(exportReportFile);

                    HtmlAgilityPack.HtmlDocument htmlDocument = new HtmlAgilityPack.HtmlDocument();
                    htmlDocument.LoadHtml(content);
                    // The report is parsed as HTML, and rows of the table with id myTable are read
                    // after skipping the header row and any row with one cell or fewer.
                    return htmlDocument.DocumentNode.SelectSingleNode("//table[@id='myTable']")
                             .Descendants("tr")
                             .Skip(1)
                             .Where(tr => tr.Elements("td").Count() > 1)
                             .Select(tr => tr.SelectNodes("//td[@id='Message']"))
                             .FirstOrDefault()
                             .ToList()
                             .Select(x => x.InnerHtml)
                             .ToList()
                             .Any(x => x.Contains("Error"));
                }
            }
            catch (Exception ex)
            {
                // A folder without backslashes, a missing directory or an unexpected table layout
                // all end up here; a warning is logged and the method returns false.
                Log.WriteLine(LogLevel.Warn, "AutoMigrationCommand", "Unable to read export report : Exception :" + ex.Message);
            }
            return false;
        }
        #endregion
    }
}

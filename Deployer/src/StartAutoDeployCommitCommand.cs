using System;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;
using Talnelio.DE2.SPS2003;

namespace Talnelio.DE2
{
    /// <summary>
    /// Deploys the selected items, then, if AutoCommit is set, commits to the online target,
    /// reporting deployment and migration status to the service at each step.
    /// </summary>
    public class StartAutoDeployCommitCommand : InfoStoreVisualManagerCommand
    {
        private readonly IExecutionReport _executionReport = new ExecutionReport();
        private bool _isDeployFinished = false;

        public StartAutoDeployCommitCommand(InfoStoreVisualManager manager, InfoItemCollection activeItem)
            : base(manager, activeItem)
        {
        }

        public override string Description
        {
            // The label changes after the first run, even when that deploy failed.
            get { return _isDeployFinished ? "Migrate To Sharepoint" : "Deploy To..."; }
        }

        protected override bool ConcreteEnabled
        {
            get 
            {
                return _manager != null && InfoItems != null && InfoItems.Count >= 1;
            }
        }

        protected override bool ConcreteExecute()
        {
            var pasteIntoCommand = new StartAutoSelectCopyTargetCommand(_manager, InfoItems);

            // If the paste command is disabled, no status is sent and the method returns true.
            if (pasteIntoCommand.Enabled)
            {
                // Update Deployment Status to in progress
                AutoMigrationServiceClient.Fetch(x => x.UpdateDeploymentStatusByPath(InfoStore.InfoProject.ProjectFilePath, MigrationPlanStatus.Inprogress));
                // Any exception from the deploy marks the deployment Failed and is swallowed, so
                // the commit phase still follows.
                try
                {
                    pasteIntoCommand.Execute();
                    AutoMigrationServiceClient.Fetch(x => x.UpdateDeploymentStatusByPath(InfoStore.InfoProject.ProjectFilePath, MigrationPlanStatus.Completed));
                }
                catch
                {
                    AutoMigrationServiceClient.Fetch(x => x.UpdateDeploymentStatusByPath(InfoStore.InfoProject.ProjectFilePath, MigrationPlanStatus.Failed));
                }

                _isDeployFinished = true;

                if (Utils.AutoCommit)
                {
                    // Looks up the online store by name; it is dereferenced below without a null
                    // check.
                    InfoStore targetInfoStore = InfoStoreManager.FindBySecurityTrimmedName(Common.Constants.SharePointOnlineMessageCatalog);
                    InfoStoreVisualManager manager = _manager.InfoStore.InfoProject.VisualContainer.GetVisualManager(_manager.InfoStore.InfoProject.VisualContainer.GetTargetInfoStore());
                    var root = manager.InfoStore.FirstRoot as InfoItem;
                    // reset exceution flag
                    targetInfoStore.IsExecuted = false;


                    // Update Migration Status to in progress
                    AutoMigrationServiceClient.Fetch(x => x.UpdateMigrationStatusByPath(InfoStore.InfoProject.ProjectFilePath, MigrationPlanStatus.Inprogress));

                    //Move from build to Online
                   var commitCommand = new StartAutoCommitToSPS2003Command(manager, root);

                    // When the commit command is disabled, the migration status stays Inprogress.
                    if (commitCommand.Enabled)
                    {
                        try
                        {
                            // The commit writes its errors to the reports of the commands that the
                            // commit command starts (the permission check and the commit), so this
                            // command's report is registered to each of them while it runs.
                            EventHandler<CommandEventArgs> registerReport = (sender, e) =>
                            {
                                if (e.Command.Parent == commitCommand && e.Command is IExecutionReportSupplier)
                                    _executionReport.RegisterToReport(((IExecutionReportSupplier)e.Command).ExecutionReport);
                            };
                            CommandManager.CommandStarted += registerReport;
                            // Execute catches an exception of the commit and returns false, as it
                            // does when the commit is refused, so the catch below never sees it.
                            var committed = commitCommand.Execute();
                            CommandManager.CommandStarted -= registerReport;

                           

                            // Errors are taken from this command's own _executionReport, which
                            // receives the entries of the commit's reports.
                            if (!committed || _executionReport.ErrorEntries.Count > 0)
                            {
                                //Updates migration status to fail
                                AutoMigrationServiceClient.Fetch(x => x.UpdateMigrationStatusByPath(InfoStore.InfoProject.ProjectFilePath, MigrationPlanStatus.Failed));
                            }
                            else
                            {
                                //Update the migration status to Completed
                                AutoMigrationServiceClient.Fetch(x => x.UpdateMigrationStatusByPath(InfoStore.InfoProject.ProjectFilePath, MigrationPlanStatus.Completed));
                            }
                        }
                        catch
                        {
                            //Update the migration status to Failed
                            AutoMigrationServiceClient.Fetch(x => x.UpdateMigrationStatusByPath(InfoStore.InfoProject.ProjectFilePath, MigrationPlanStatus.Failed));
                        }
                    }

                    //If one of commands is disabled it should indicate that it fail - so exit without success
                    if (manager.InfoStore.ExecutedCommands.Count > 0)
                    {
                        // Any commands still recorded on the target store count as failure.
                        return false;
                    }
                }
            }
            
            return true;
        }
    } //end class StartAutoDeployCommitCommand
} //end namespace Talnelio.DE2

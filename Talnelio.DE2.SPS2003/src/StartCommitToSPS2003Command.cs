/*
 * Starts a migration commit to the SharePoint target once a series of checks pass, and returns
 * false whenever the user or a check stops it. If the store's database handler has unsaved
 * changes, it saves the project first and queues a fresh commit command to run after the save. It
 * then checks the DSO file for online targets, checks the license, and reviews items flagged by
 * the structure check. It may offer a "migrate later" path that holds back security commands and
 * schedules the commit. Finally it resets the shared counters and runs the commit inside the
 * pending-commands dialog, then restores any options or command flags it changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.GUI.Commands;
using Talnelio.DE2.DataAccess;

namespace Talnelio.DE2.SPS2003
{
    public class StartCommitToSPS2003Command : StartCommitToTargetCommand
    {
        /// <summary>
        /// Static, so the navigation window is shared by every instance; a new warning closes and
        /// replaces the previous window instead of stacking them.
        /// </summary>
        private static InfoItemsMessageNavigationForm _navigationDlg;

        public StartCommitToSPS2003Command()
        {
            
        }

        public StartCommitToSPS2003Command(InfoStoreVisualManager manager, InfoItem activeItem)
            : base(manager, activeItem)
        {
        }

        public StartCommitToSPS2003Command(InfoStoreVisualManager manager, InfoItem activeItem, bool showWarningMessage)
            :this(manager, activeItem, showWarningMessage, false)
        {
        }

        public StartCommitToSPS2003Command(InfoStoreVisualManager manager, InfoItem activeItem, bool showWarningMessage, bool enableWhenNothingToCommit)
            : base(manager, activeItem, showWarningMessage, enableWhenNothingToCommit)
        {
        }

        protected override bool ConcreteExecute()
        {
            // The save step only applies when the project tracks a database handler for this
            // store; otherwise the flow goes straight to the checks below.
            if (InfoStore.InfoProject.StoresDbHandlers.TryGetValue(InfoStore, out InfoStoreDbHandler infoStoreDbHandler))
            {
                var doSaveProject = false;

                if (infoStoreDbHandler.HasUnsavedModifications)
                    doSaveProject = true;

                if (doSaveProject)
                {
                    //save project
                    var saveProjectCommand = new SaveProjectCommand(InfoStore.InfoProject);

                    // A disabled save command means the project cannot be saved right now, so the
                    // commit is refused rather than run against unsaved data.
                    if (!saveProjectCommand.Enabled)
                    {
                        MessageBoxes.MessageBoxManager.Instance.Show(InfoStore.InfoProject.VisualContainer.CurrentForm, "Commit.CantCommit");
                        return false;
                    }

                    if (Talnelio.Common.Utils.ConfirmSave)
                    {
                        Talnelio.Common.Utils.ConfirmSave = true;

                        if (MessageBoxes.MessageBoxManager.Instance.Show(InfoStore.InfoProject.VisualContainer.CurrentForm, "SaveBeforeCommit") == System.Windows.Forms.DialogResult.No)
                            return false;
                    }
                    // Registers a new commit command to run on the main thread after the save
                    // finishes. It passes showWarningMessage and enableWhenNothingToCommit as
                    // true, so the real commit resumes with warnings shown. This call returns true
                    // at once and does no commit itself.
                    CommandManager.ExecuteOnMainThreadAfterCommand(saveProjectCommand, new StartCommitToSPS2003Command(_manager, _infoItem, true, true));
                    saveProjectCommand.Execute();

                    return true;
                }
            }
            
            // Only SPS2013Online targets need the DSO file; if it is missing, answering Yes
            // continues without it and any other answer cancels.
            if (_manager.InfoStore.InfoStoreType == InfoStoreType.SPS2013Online)
            {
                if(!Talnelio.Common.SPS2003Handler.TzDSOFile.CheckDSOFile())
                {
                    var mrOw = MessageBoxes.MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm, "IgnoreMissingDSO");
                    if(mrOw == System.Windows.Forms.DialogResult.Yes)
                    {
                        // do nothing and continue;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            bool saveOriginalState = false;
            SPS2003InfoStore infoStore = (SPS2003InfoStore)InfoStore;

            // The license must exist and must not be past its expiry date; each rejection is
            // logged under "Commands" and shown to the user.
            if (!Talnelio.Common.ServiceClientManager.LicenseHelper.IsLicenseAvailable)
            {
                Talnelio.Common.Log.WriteLine("Commands", "Commit rejected: License not found");
                MessageBoxes.MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm, "LicenseNotFound");
                return false;
            }

            if (Talnelio.Common.ServiceClientManager.LicenseHelper.LicenseExpiryDate < DateTime.Now)
            {
                Talnelio.Common.Log.WriteLine("Commands", "Commit rejected: License expired with Date");
                MessageBoxes.MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm, "LicenseExpiredWithDate");
                return false;
            }


            // CheckStructure maps each problem item to a message. Items whose commit commands have
            // Commit set to false are removed below, because they are already excluded and should
            // not trigger the warning.
            IDictionary<InfoItem, string> itemsNavigation = infoStore.CheckStructure(true); //true = CheckExtensions
            foreach (Talnelio.Common.Commands.Command command in infoStore.ExecutedCommands)
            {
                if (command is CommitCommand && !((CommitCommand)command).Commit)
                {
                    var item = ((CommitCommand)command).CommitInfoItem;
                    if (itemsNavigation.ContainsKey(item))
                        itemsNavigation.Remove(item);
                }
            }

            // Remaining problem items only matter when warnings are on. Answering No opens a
            // non-modal list of the items and ends with true without committing; Yes continues
            // with the commit.
            if (itemsNavigation.Count > 0)
            {
                if (ShowWarningMessage)
                {
                    if(MessageBoxes.MessageBoxManager.Instance.Show(InfoStore.InfoProject.VisualContainer.CurrentForm, "ItemsCannotCommit") == System.Windows.Forms.DialogResult.No)
                    {
                        if (_navigationDlg != null)
                        {
                            _navigationDlg.Close();
                            _navigationDlg.Dispose();
                        }
                        _navigationDlg = new BusinessLogic.InfoItemsMessageNavigationForm(itemsNavigation, infoStore, "Warning: Migrating to SharePoint", "The following items might not be migrated to SharePoint:", this.InfoStore.InfoProject.VisualContainer.CurrentForm);
                        _navigationDlg.Show();
                        return true;
                    }
                }
            }

            // With no executed commands there is nothing to migrate, so this counts as success.
            if (InfoStore.ExecutedCommandsCount == 0)
            {
                return true;
            }

            if (ShowWarningMessage)
            {
                //show report and look for the Migrate Later option
                var reportDir = infoStore.InfoProject.ProjectFolder + "\\" + "Reports";
               
                // Builds the summary-report search pattern from the last folder name. For example,
                // a project folder ending in "Alpha" gives "Deploy_Report_Summary_Alpha_*.html",
                // and the newest match by LastWriteTime is chosen.
                var reportSummary = ("Deploy_Report_Summary_" + infoStore.InfoProject.ProjectFolder.Split(System.IO.Path.DirectorySeparatorChar).Last()) + "_*.html";
                var info = new System.IO.DirectoryInfo(reportDir);

                string summaryReportFile;
                try
                {
                   // GetFiles throws when the Reports folder does not exist, and First throws when
                   // nothing matches; either way the dialog gets an empty link.
                   summaryReportFile = info.GetFiles(reportSummary).OrderByDescending(f => f.LastWriteTime).First().FullName;

                }
                catch (Exception)
                {
                    summaryReportFile = string.Empty;
                   
                }

                

                // Personal storage uses a message key made of "Commit.Start" plus the store title;
                // No cancels the commit.
                var res = MessageBoxes.MessageBoxManager.Instance.ShowHyperLinkDialogResult(_manager.InfoStore.IsPersonalStorage ? "Commit.Start" + _manager.InfoStore.Title : "Commit.Start", summaryReportFile);
                if (res.DialogResult == System.Windows.Forms.DialogResult.No)
                {
                    return false;
                }
                else
                {
                    // Migrate later turns off the commit flag on the security commands, so the
                    // commit below skips them, and it also schedules a separate commit. The flag
                    // is set back at the end.
                    if (res.MigrateLaterChecked)
                    {
                        saveOriginalState = true;

                        //set commands to not commit
                        ModifySecurityCommands(false);

                        //execute StartScheduleCommitToSPS2003Command
                        var scheduleCommitCommand = new StartScheduleCommitToSPS2003Command(_manager, _infoItem);
                        scheduleCommitCommand.Execute();
                    }
                }
            }

            // Post-migration verification export runs before the commit, and only when its command
            // is enabled.
            var postVerificationCommand = new StartExportItemForPostMigrationVerificationCommand(infoStore);
            if (postVerificationCommand.Enabled)
            {
                postVerificationCommand.Execute();
            }
            
            // These global counters are cleared so the coming run counts only its own properties
            // and unique permissions.
            Talnelio.Common.Options.PropertiesCreatedCount = 0;
            Talnelio.Common.Options.PropertiesUpdatedCount = 0;
            Talnelio.Common.Options.UniquePermissionFileFolderCount = 0;

            var report = new Talnelio.Common.ExecutionReport.ExecutionReport();
            var cmd = new CommitToSPS2003Command(_manager.InfoStore);
            // Both the commit and the permission check are made children of the current thread
            // command before the dialog runs them.
            cmd.Parent = CommandManager.ThreadCommand;

            var permissionsCheckCommand = new CheckPermissionCommand(_manager.InfoStore);
            permissionsCheckCommand.Parent = CommandManager.ThreadCommand;
            // Start is called before ShowDialog, and the using block disposes the modal dialog
            // once it is closed.
            using (var commandsDlg = new BusinessLogic.GUI.PendingCommitCommandsForm(this.InfoStore, "Migrate", report, cmd, permissionsCheckCommand, false))
            {
                commandsDlg.Start();
                commandsDlg.ShowDialog();
            }

            // Delta migration is a one-run setting: once the commit dialog closes it is switched
            // off and the deploy options are restored from their stored copies.
            if (Talnelio.Common.Options.OptionDeployAsDeltaMigration)
            {
                Talnelio.Common.Options.OptionDeployAsDeltaMigration = false;
                GetDefaultOptions();
            }
               
            // Sets the security commands back to commit and saves the project, so the restored
            // flags are stored.
            if (saveOriginalState)
            {
                ModifySecurityCommands(true);
                new SaveProjectCommand(InfoStore.InfoProject).Execute();
            }

            return true;

        }

        /// <summary>
        /// Selects executed commands whose runtime type is exactly one of the three security
        /// command types, so subclasses are not matched, and sets each one's Commit flag to the
        /// argument.
        /// </summary>
        private void ModifySecurityCommands(bool CommitCommand)
        {
            List<Talnelio.Common.Commands.Command> commands = new List<Talnelio.Common.Commands.Command>();
            var manageAclComands = from x in _infoItem.InfoStore.ExecutedCommands where x.GetType() == typeof(Security.ManageSPS2007AccessControlListCommand) || x.GetType() == typeof(BusinessLogic.Security.BreakSecurityInheritanceCommand) || x.GetType() == typeof(Security.AddUserToRootSiteCommand) select x;
            commands.AddRange(manageAclComands);
            foreach (var item in commands)
            {
                (item as CommitCommand).Commit = CommitCommand;
            }
        }

        /// <summary>
        /// Copies each saved "Temp" deploy option back into its live option, which undoes any
        /// values changed for a delta migration.
        /// </summary>
        private void GetDefaultOptions()
        {
            Talnelio.Common.Options.OptionDeployVersions = Talnelio.Common.Options.OptionDeployVersionsTemp;
            Talnelio.Common.Options.OptionDeployApprovedVersionsOnly = Talnelio.Common.Options.OptionDeployApprovedVersionsOnlyTemp;
            Talnelio.Common.Options.OptionDeployMinorAsMajorVersions = Talnelio.Common.Options.OptionDeployMinorAsMajorVersionsTemp;
            Talnelio.Common.Options.OptionDeployVersionModifiedDateTime1 = Talnelio.Common.Options.OptionDeployVersionModifiedDateTime1Temp;
            Talnelio.Common.Options.OptionDeployVersionModifiedDateTime2 = Talnelio.Common.Options.OptionDeployVersionModifiedDateTime2Temp;
            Talnelio.Common.Options.OptionDeployNumMajorAndMinorVersions = Talnelio.Common.Options.OptionDeployNumMajorAndMinorVersionsTemp;
            Talnelio.Common.Options.OptionDeployNumVersions = Talnelio.Common.Options.OptionDeployNumVersionsTemp;
            Talnelio.Common.Options.OptionDeployVersionModifiedCondition = Talnelio.Common.Options.OptionDeployVersionModifiedConditionTemp;

            Talnelio.Common.Options.OptionDeploySecurity = Talnelio.Common.Options.OptionDeploySecurityTemp;
            Talnelio.Common.Options.OptionHandleExistingItem = Talnelio.Common.Options.OptionHandleExistingItemTemp;
            Talnelio.Common.Options.OptionHandleSecurity = Talnelio.Common.Options.OptionHandleSecurityTemp;

            Talnelio.Common.Options.OptionIncrementalSkipNewItems = Talnelio.Common.Options.OptionIncrementalSkipNewItemsTemp;
            Talnelio.Common.Options.OptionDeployUseExistingContainers = Talnelio.Common.Options.OptionDeployUseExistingContainersTemp;
        }
    }
}

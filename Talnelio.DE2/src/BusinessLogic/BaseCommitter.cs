/*
 * Drives the commit phase of an InfoStore by running its recorded commands against the target, one
 * by one, while writing progress, results and licence state to an execution report. Commit calls
 * BeforeCommit, then ConcreteCommit, then AfterCommit. ConcreteCommit brackets all work in
 * StartCommiting/EndCommiting. Inside that bracket it runs a first pass over the ordered executed
 * commands, then a second pass over only those flagged as retry commands. ExecuteCommands filters,
 * checks, commits and counts each command, and calls the subclass's ConcreteCommitCommand through
 * the licence gate in CommitCommand. Succeeded item commands are removed from the store, and
 * licence and link-resolver checks can end a pass early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.IoC;
using Talnelio.Common.ServiceClientManager;
using Talnelio.Common.License;
using Talnelio.DE2.BusinessLogic.Interfaces;
using System.Security.Principal;


namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// Subclasses supply Initialize and ConcreteCommitCommand. The base class owns ordering,
    /// progress, logging and licence gating.
    /// </summary>
    public abstract class BaseCommitter : ICommitter, IDisposable
    {
        ///////////////////////////////////////////////////////////////////////
        protected InfoStore _infoStore;
        /// <summary>
        /// Created fresh per committer in the constructor, so each committer reports separately.
        /// </summary>
        protected IExecutionReport _executionReport;
        /// <summary>
        /// Never assigned in this class; subclasses set it, typically from Initialize.
        /// </summary>
        protected bool _initialized;


        /// <summary>
        /// Runs from the base constructor, before any derived constructor body, so an override can
        /// rely only on _infoStore, _executionReport and field initializers.
        /// </summary>
        protected abstract void Initialize();
        /// <summary>
        /// Returns whether the command reached the target; false marks it failed, counts it in
        /// failedCmds and keeps it in the store.
        /// </summary>
        protected abstract bool ConcreteCommitCommand(Command cmd);

        ///////////////////////////////////////////////////////////////////////
        protected BaseCommitter(InfoStore infoStore)
        {
            // Assigned before Initialize runs so that Initialize may already write to the report.
            _executionReport = new ExecutionReport();

            _infoStore = infoStore;

            Initialize();
        }

        ////////////////////////////////////////////////////////////////////////
        #region Global Properties

        public string LogName
        {
            // Full runtime type name, so every subclass logs under its own class name rather than
            // BaseCommitter.
            get { return this.GetType().ToString(); }
        }

        /// <summary>
        /// InfoStore this committer commits to.
        /// </summary>
        public InfoStore InfoStore
        {
            get { return _infoStore; }
        }


        /// <summary>
        /// Report of the commit operation
        /// </summary>
        public IExecutionReport ExecutionReport
        {
            get { return _executionReport; }
        }


        public bool Initialized
        {
            get { return _initialized; }
        }
        #endregion


        ////////////////////////////////////////////////////////////////////////
        #region Methods

        protected void RemoveCommand(InfoItemCommand cmd)
        {
            // Only persistent commands are held by the store, so other InfoItemCommands are left
            // alone.
            if (cmd is IPersistentCommand)
            {
                InfoStore.RemoveCommandExecuted((IPersistentCommand)cmd);
            }
        }


        /// <summary>
        /// Per-instance lock, so it serializes internal link resolving only within one committer,
        /// not across committers.
        /// </summary>
        private readonly System.Object _resolveDeployLinkLock = new System.Object();

        /// <summary>
        /// Update command log
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="succeeded"></param>
        /// <param name="runTime"></param>
        /// <param name="itemToDeploySource">Dictionary of InfoItem's DeploySource, key = InfoItem</param>
        private void UpdateCommandLog(IPersistentCommand cmd, bool succeeded, double runTime, IDictionary itemToDeploySource)
        {
            // Only item commands produce a line in the "Commands" log.
            if (!(cmd is CommitItemCommand)) return;

            // Empty on success, so the second tab-separated column is blank for successful
            // commands.
            string prefixFailed = succeeded ? "" : "FAILED ";

            string log = string.Format("{0}\t{1}\t{2}\tTIME:\t{3}",
                LogName,
                prefixFailed,
                ((CommitItemCommand) cmd).FailureMessage,
                runTime);

            InfoItem item = ((CommitItemCommand) cmd).CommitInfoItem;
            // An executed delete has no item left, so its URL comes from the command itself;
            // otherwise the source is the item's DeploySource recorded in ExecuteCommands, or ""
            // when none was recorded.
            string sourceItemURL = (item == null && ((CommitItemCommand)cmd).DeploymentExecutedDeleteCommand) ?
                ((CommitItemCommand)cmd).DeploymentItemUrl :
                (itemToDeploySource[item] != null ? ((InfoItem) itemToDeploySource[item]).Url : "");
            // With no item the target URL falls back to the source URL, so a delete logs the same
            // URL twice.
            string targetItemURL = (item == null) ? sourceItemURL : item.Url;
            // "-1" marks an unknown size, covering both a missing item and a zero size.
            string itemSize = (item == null || item.Size == 0) ? "-1" : item.Size.ToString();
            log += "\t" + targetItemURL + "\tSIZE:\t";
            log += itemSize + "\t";
            log += sourceItemURL;
            // Final layout, tab-separated: type name, "FAILED " or blank, failure message, TIME,
            // milliseconds, target URL, SIZE, size, source URL.
            Log.WriteLine("Commands", log);
        }

        /// <summary>
        /// Subclass gate: returning false skips both the commit and AfterCommit.
        /// </summary>
        protected virtual bool BeforeCommit()
        {
            return true;
        }

        /// <summary>
        /// Not reached if ConcreteCommit throws, because Commit has no finally.
        /// </summary>
        protected virtual void AfterCommit() {}

        /// <summary>
        /// Commits the changes in the infostore to roll forward.
        /// </summary>
        public void Commit()
        {
            // Order matters: BeforeCommit gates the work, and AfterCommit only follows a commit
            // that returned normally.
            if (this.BeforeCommit())
            {
                this.ConcreteCommit();
                this.AfterCommit();
            }
        }

        /// <summary>
        /// Commits the changes in the infostore to roll forward.
        /// </summary>
        private void ConcreteCommit()
        {
            int totalCmds, cmdsUntilNow;
            int totalActions, actionsUntilNow;
            int failedCmds;
            // Totals are read once before the passes and used as denominators for progress.
            totalCmds = this.InfoStore.CommandsToCommitCount;
            totalActions = this.InfoStore.ActionsToCommitCount;
            cmdsUntilNow = 0;
            actionsUntilNow = 0;
            failedCmds = 0;

            // Paired with EndCommiting in the finally block, so the store leaves commit mode even
            // when a pass throws.
            this.InfoStore.StartCommiting();

            try
            {
                // Thread's current command, used for stop/pause signals and the progress bar; may
                // be null, and every use is guarded.
                Command currCmd = CommandManager.ThreadCommand;

                // Snapshot copied into a list so the link resolver and the first pass see the same
                // sequence.
                List<Command> commands = new List<Command>(this.InfoStore.ExecutedCommandsOrdered(this.ExecutionReport));

                string useInternalLinkResolver = ConfigurationManager.AppSettings["UseInternalLinkResolver"];
                // Only the exact value "true", in any letter case, turns on internal link
                // resolving; a missing or empty setting leaves it off.
                if (!string.IsNullOrEmpty(useInternalLinkResolver) && useInternalLinkResolver.Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    // internal link resolving work around for 2010 dest
                    lock (_resolveDeployLinkLock)
                    {
                        this.ExecutionReport.ERDebug("Resolving internal links");

                        IInternalLinkResolver linkResolver = Container.Current.Resolve<IInternalLinkResolver>();
                        linkResolver.ResolveInternalLinks(commands);

                        this.ExecutionReport.ERDebug("Internal links resolved");
                    }
                }

                // Make sure to reset all the search retry errors
                var searchRetryCommands = from x in commands.AsParallel().OfType<CommitCommand>()
                                          select x;

                foreach (CommitCommand cmd in searchRetryCommands)
                {
                    cmd.FailureMessage = null;
                }

                // The counters are passed by value, so neither pass changes ConcreteCommit's
                // locals.
                ExecuteCommands(commands, currCmd, cmdsUntilNow, totalCmds, actionsUntilNow, totalActions, failedCmds);

                // Re-read after the first pass so retry flags set during it are seen.
                var ordered = new List<Command>(this.InfoStore.ExecutedCommandsOrdered(this.ExecutionReport));

                var retryCommands = from x in ordered
                                    where x.IsRetryCommand
                                    select x;

                // Retry pass total. The query is deferred, but it runs over the fixed list
                // 'ordered', so Count and the pass see the same commands.
                int newTotalCmds = retryCommands.Count();

                // Re - Execute search retry commands only
                ExecuteCommands(retryCommands, currCmd, cmdsUntilNow, newTotalCmds, actionsUntilNow, totalActions, failedCmds);

            }
            finally
            {
                // Runs even when a pass throws or returns early.
                this.InfoStore.EndCommiting();
            }
        }

        /// <summary>
        /// Processes one pass. A stop signal, an abort after a failure, a licence problem or an
        /// unavailable link resolver service returns from this pass only, and ConcreteCommit still
        /// runs the retry pass afterwards.
        /// </summary>
        private void ExecuteCommands(IEnumerable<Command> commands, Command currCmd, int cmdsUntilNow, int totalCmds, int actionsUntilNow, int totalActions, int failedCmds)
        {
            // Local to the pass, so the retry pass starts again from zero before writing
            // PermissionMigrationTime.
            double totalPermissiondSecondsMigrated = 0;

            foreach (Command cmd in commands)
            {
                bool succeeded = false;
                // New table per command, handing this command's item-to-DeploySource mapping to
                // UpdateCommandLog.
                Hashtable itemToDeploySource = new Hashtable();
                DateTime start = DateTime.MinValue;
                double cmdRunTime, runTime;
                try
                {
                    // A stop request ends the pass before the next command is touched.
                    if (currCmd != null && currCmd.RequiresProgressStatusIndicator && currCmd.CurrentSubIndicator.StopSignaled)
                    {
                        return;
                    }

                    // pause to stop current batch and relaunch another batch and resume pending batches once current batch gets complete
                    // this will resume current InfoStoreCommiter launched previously for paused state.
                    if (currCmd != null && currCmd.RequiresProgressStatusIndicator && currCmd.CurrentSubIndicator.PausedSignaled)
                    {
                        // On pause, the remaining work is handed to PauseAndResumeCommit with the
                        // current counters. After Resume returns, the loop goes on with the
                        // current command.
                        PauseAndResumeCommit pause = new PauseAndResumeCommit(commands, currCmd, cmdsUntilNow, totalCmds,
                                                                              actionsUntilNow, totalActions, failedCmds, _infoStore);
                        pause.Resume();
                    }

                    // Non-persistent, non-CommitCommand and Commit == false commands are skipped
                    // silently and do not advance cmdsUntilNow or the actions count.
                    if (!(cmd is IPersistentCommand)) continue;
                    if (!(cmd is CommitCommand)) continue;
                    if (!((CommitCommand)cmd).Commit) continue;


                    // Numbers are 1-based: with cmdsUntilNow 0 and 40 commands this reads
                    // "Operation 1/40 started".
                    this.ExecutionReport.AddEntry(ExecutionReportEntryType.Information, "Operation {0}/{1} started {2}...",
                                                  cmdsUntilNow + 1, totalCmds,
                                                  (String.IsNullOrEmpty(cmd.Description) ? "" : "(" + cmd.Description +
                                                                                                ")"));

                    Log.WriteLine(LogLevel.Debug, LogName, "Committing operation {0} out of {1} ({2} remaining)", cmdsUntilNow,
                                  totalCmds, totalCmds - (cmdsUntilNow));

                    // display info before a batch upload to verify which batches are sitting in the migration log.
                    //Batch diagnostics logs
                    if (((CommitCommand)cmd).CommandType == CommitCommandType.Upload)
                    {
                        // The "Source Item" part of the diagnostic uses the DeploySource's name
                        // and its parent's URL; the "Target Item" part uses the commit item
                        // itself.
                        InfoItem diagnosticTargetInfoItem = ((CommitCommand)cmd).CommitInfoItem.DeploySource;
                        InfoItem diagnosticSourceInfoItem = ((CommitCommand)cmd).CommitInfoItem;
                        if (((CommitCommand)cmd).BatchCommitSucceedStatus == true)
                        {
                            this.ExecutionReport.AddEntry(ExecutionReportEntryType.Information, "Operation {0}/{1} Completed during Batch",
                                  cmdsUntilNow + 1, totalCmds);
                        }
                        else
                        {
                            var diagMessage = string.Format("Source Item : Display Name : {0}, URL : {1}"+Environment.NewLine+"Target Item : Display Name : {2}, URL : {3}",
                                diagnosticTargetInfoItem.DisplayName,
                                diagnosticTargetInfoItem.Parent.Url,
                                diagnosticSourceInfoItem.DisplayName,
                                diagnosticSourceInfoItem.Url
                                );
                            Log.WriteLine(LogLevel.Debug, LogName, "Diagnostic Logs:" + diagMessage, DateTime.Now);
                        }
                    }

                    // Holds the reason shown in the skip warning.
                    string noCommitMessage = string.Empty;
                    if (cmd is CommitItemCommand)
                    {
                        bool parentInfoItemExists = true;
                        bool commitInfoItemExists = true;

                        // Structure, upload, folder-, site- and list-create commands build their
                        // item, so only other command types need the item itself to exist in the
                        // target.
                        bool shouldCheckCommitInfoItem =
                            ((CommitItemCommand)cmd).CommandType != CommitCommandType.Structure &&
                            ((CommitItemCommand)cmd).CommandType != CommitCommandType.Upload &&
                            ((CommitItemCommand)cmd).CommandType != CommitCommandType.FolderCreate &&
                            ((CommitItemCommand)cmd).CommandType != CommitCommandType.CreateSite &&
                            ((CommitItemCommand)cmd).CommandType != CommitCommandType.CreateList;
                        InfoItem commitInfoItem = ((CommitItemCommand)cmd).CommitInfoItem;
                        // Both existence checks are done only when the migration API is not in
                        // use.
                        if (!Options.OptionMigrationApi_IsUsing)                       
                        {
                            // An executed delete with no item has nothing to check.
                            if (commitInfoItem != null || !((CommitItemCommand)cmd).DeploymentExecutedDeleteCommand)
                            {
                                // Structure, upload, folder-, site- and list-create commands build
                                // their own item, so only the parent is checked for them.
                                if (shouldCheckCommitInfoItem && !InfoStore.ItemExists(commitInfoItem))
                                {
                                    // A missing item takes precedence; the parent is checked only
                                    // when the item passes or is not checked.
                                    noCommitMessage = string.Format("Item '{0}' does not exist in the target", commitInfoItem.Url);
                                    commitInfoItemExists = false;
                                }
                                else if (!InfoStore.ItemExists(commitInfoItem.Parent) && !Options.OptionMigrationApi_IsUsing)
                                {
                                    noCommitMessage = string.Format("For item '{0}' - parent ({1}) does not exist in the target",
                                                                        commitInfoItem.Name, commitInfoItem.Parent.Url);
                                    parentInfoItemExists = false;
                                }

                            }
                        }

                        // A skipped command still advances cmdsUntilNow. It skips the commit,
                        // removal, action count, progress update and licence checks for this
                        // iteration.
                        if (shouldCheckCommitInfoItem && !commitInfoItemExists)
                        {
                            this.ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Operation {0}/{1} {2} skipped - {3}", cmdsUntilNow + 1, totalCmds,
                                (String.IsNullOrEmpty(cmd.Description) ? "" : "(" + cmd.Description + ")"), noCommitMessage);
                            cmdsUntilNow++;
                            continue;
                        }
                        else if (!parentInfoItemExists)
                        {
                            this.ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Operation {0}/{1} {2} skipped - {3}", cmdsUntilNow + 1, totalCmds,
                                (String.IsNullOrEmpty(cmd.Description) ? "" : "(" + cmd.Description + ")"), noCommitMessage);
                            cmdsUntilNow++;
                            continue;

                        }
                    }

                    #region deployment

                    // Records target-to-DeploySource for the command log under the same
                    // null/delete condition as above.
                    if (cmd is CommitItemCommand)                        
                    {
                        InfoItem deployTarget = ((CommitItemCommand)cmd).CommitInfoItem;
                        if (deployTarget != null ||
                            !((CommitItemCommand)cmd).DeploymentExecutedDeleteCommand)
                        {
                            itemToDeploySource.Add(deployTarget, deployTarget.DeploySource);
                        }
                    }

                    #endregion

                    // Start of timing; skipped commands never reach this point.
                    start = DateTime.Now;

                    try
                    {
                        // Batch-committed commands count as succeeded without another call to the
                        // target.
                        if (((CommitCommand)cmd).BatchCommitSucceedStatus == true)
                        {
                            succeeded = true;
                        }
                        else
                        {
                            // Exceptions from the commit itself are swallowed below, leaving
                            // succeeded false so the command is handled as a failure.
                            succeeded = CommitCommand(cmd);
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // With abort-on-error set, a failure ends the pass, except for migration API
                    // commands other than "Start Migration Job", which are allowed to fail and
                    // continue.
                    if (!succeeded && Options.OptionAbortCommitWhenErrorOccurs)
                    {
                        if (!this.InfoStore.IsMigrationAPICommand((CommitCommand)cmd) || cmd.Description == "Start Migration Job")
                        {
                            if (this.ExecutionReport != null)
                            {
                                this.ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Error occured, aborting commit");
                            }
                            return;
                        }

                    }

                    // A successful item command raises Modified on its item and then on every
                    // earlier version, following PrevVersion until null.
                    if (succeeded &&
                        cmd is InfoItemCommand &&
                        ((InfoItemCommand)cmd).Item != null &&
                        cmd.Description != "Start Migration Job")
                    {
                        InfoItem miItem = ((InfoItemCommand)cmd).Item;

                        miItem.RaiseModified();
                        
                        for (InfoItem prevMver = miItem.PrevVersion;
                                      prevMver != null;
                                      prevMver = prevMver.PrevVersion)
                        {
                            prevMver.RaiseModified();
                        }
                    }

                    if (cmd.Description == "Use unique permissions")
                    {
                        // Shared counter across all committers, incremented once per command with
                        // this description, whatever its outcome.
                        Options.UniquePermissionFileFolderCount++;
                    }
                }
                catch (Exception ex)
                {
                    
                    string msg = "";
                    try
                    {
                        if (cmd.Parameters != null)
                        {
                            foreach (var parm in cmd.Parameters)
                            {
                                if (parm != null)
                                    msg = msg + (parm != null ? parm.ToString() : null) + ", ";

                            }
                        }
                    }
                    catch { }
                    this.ExecutionReport?.ERError(ex, "Exception while migrating " + cmd.Description +
                                                      ", project may have been corrupted");
                }

                // Truncated to whole seconds; feeds the security-time total at the end of the
                // iteration.
                cmdRunTime = (int)(DateTime.Now - start).TotalSeconds;

                cmdsUntilNow++;

                // Adds the item's version count, or 1 for an executed delete with no item. For
                // example, an item with 3 versions moves actionsUntilNow from 10 to 13.
                actionsUntilNow += (((CommitCommand) cmd).CommitInfoItem != null || !((CommitCommand) cmd).DeploymentExecutedDeleteCommand)
                                       ? ((CommitCommand) cmd).CommitInfoItem.CountVersions
                                       : 1;

                if (currCmd != null && currCmd.RequiresProgressStatusIndicator)
                {
                    try
                    {
                        if (currCmd.CurrentSubIndicator.PausedSignaled && !currCmd.CurrentSubIndicator.ResumedSignaled)
                        {
                            // The double cast keeps the fraction from being cut to zero by integer
                            // division: 30 of 120 actions gives 0.25. " (Paused)" is appended
                            // while paused and not yet resumed.
                            currCmd.CurrentSubIndicator.Update(actionsUntilNow/(double) totalActions,
                                                               string.Format(
                                                                   "Migrating {0} of {1} operations{2}{3}", cmdsUntilNow,
                                                                   totalCmds,
                                                                   failedCmds == 0 ? "" : " (" + failedCmds + " failed)",
                                                                   " (Paused)"));
                        }
                        else
                        {
                             currCmd.CurrentSubIndicator.Update(actionsUntilNow / (double)totalActions,
                                                                string.Format(
                                                                    "Migrating {0} of {1} operations{2}", cmdsUntilNow,
                                                                    totalCmds,
                                                                    failedCmds == 0 ? "" : " (" + failedCmds + " failed)"));
                        }
                    }
                    catch { }
                }

                // Milliseconds, truncated, written to the command log.
                runTime = (int)(DateTime.Now - start).TotalMilliseconds;
                Log.WriteLine(LogLevel.Trace, LogName, "StatusUpload {0}: Start removing cmd && DB save", cmdsUntilNow);

                

                var IsMigrationAPICommand = this.InfoStore.IsMigrationAPICommand((CommitCommand)cmd);

                // With the migration API, its own commands are neither removed nor counted as
                // failures here. The failed counter is reset to 0 after every non-page command, so
                // it only accumulates across consecutive page commands.
                if (Options.OptionMigrationApi_IsUsing)
                {
                    if (!IsMigrationAPICommand)
                    {
                        if (succeeded == true && cmd is InfoItemCommand)
                        {
                            RemoveCommand((InfoItemCommand)cmd);
                        }
                        else
                        {
                            failedCmds++;
                        }
                    }

                    if (!this.InfoStore.isPageCommand((CommitCommand)cmd))
                    {
                        failedCmds = 0;
                    }
                }
                else
                {
                    // Without the migration API, a succeeded item command is removed from the
                    // store; anything else counts as failed and stays.
                    if (succeeded == true && cmd is InfoItemCommand)
                    {
                        RemoveCommand((InfoItemCommand) cmd);
                    }
                    else
                    {
                        failedCmds++;
                    }
                }

                Log.WriteLine(LogLevel.Trace, LogName, "StatusUpload {0}: End removing cmd && DB save", cmdsUntilNow);

                if (cmd is CommitItemCommand)
                {
                    UpdateCommandLog((IPersistentCommand)cmd, succeeded, runTime, itemToDeploySource);
                }


                string outputMessage = succeeded ? "Succeeded" : "Failed";
                ExecutionReportEntryType entryType = succeeded ? ExecutionReportEntryType.Information : ExecutionReportEntryType.Error;

                // Per-operation results are not reported for migration API or page commands.
                if (!IsMigrationAPICommand && !this.InfoStore.isPageCommand((CommitCommand)cmd))

                    this.ExecutionReport.AddEntry(entryType, "Operation {0}/{1} {2}. {3}", cmdsUntilNow, totalCmds, outputMessage,
                                              (string.IsNullOrEmpty(((CommitCommand)cmd).FailureMessage) ? "" : ((CommitCommand)cmd).FailureMessage));

                // The licence is checked after every command, and a missing or expired licence
                // ends the pass.
                if (!Talnelio.Common.ServiceClientManager.LicenseHelper.IsLicenseAvailable)
                {
                    entryType = ExecutionReportEntryType.Critical;
                    this.ExecutionReport.AddEntry(entryType, "License not found.");
                    return;
                }

                if (Talnelio.Common.ServiceClientManager.LicenseHelper.LicenseExpired)
                {
                    entryType = ExecutionReportEntryType.Critical;
                    this.ExecutionReport.AddEntry(entryType, "License has expired.");
                    return;
                }
                // Every 100th counted command (cmdsUntilNow 100, 200, ...) runs the full licence
                // check and refreshes link resolver availability.
                if (cmdsUntilNow % 100 == 0)
                {
                    if (!this.CheckLicenseValidity())
                    {
                        entryType = ExecutionReportEntryType.Critical;
                        this.ExecutionReport.AddEntry(entryType, "License validity check failed - please check logs for more details..");
                        return;
                    }

                    // The base check returns the current value, so availability only changes when
                    // a subclass overrides it or sets the property.
                    this.IsLinkResolverServiceAvailable = this.CheckLinkResolverServiceAvailability();
                    
                }
                // Only enforced when UseLinkResolverService is set; it defaults to false.
                if (this.UseLinkResolverService && !this.IsLinkResolverServiceAvailable)
                {
                    this.ExecutionReport.AddEntry(ExecutionReportEntryType.Error,
                        "Link Resolver Service Unavailable. It is required in order to commit.");
                    return;
                }
                if (cmd is CommitItemCommand)
                {
                    // Only the five security command types add their run time to the permission
                    // total.
                    if (((CommitItemCommand)cmd).CommandType == CommitCommandType.SecurityPreUpload ||
                        ((CommitItemCommand)cmd).CommandType == CommitCommandType.SecurityAcl ||
                        ((CommitItemCommand)cmd).CommandType == CommitCommandType.SecurityEntity ||
                        ((CommitItemCommand)cmd).CommandType == CommitCommandType.SecurityInheritance ||
                        ((CommitItemCommand)cmd).CommandType == CommitCommandType.SecurityRoles)
                        totalPermissiondSecondsMigrated = totalPermissiondSecondsMigrated + cmdRunTime;

                }

                // Static, so the latest pass of any committer overwrites it; the text has no
                // space, e.g. "12seconds".
                PermissionMigrationTime = totalPermissiondSecondsMigrated + "seconds";

            }
        }

        /// <summary>
        /// Convenience overload; the flag passed on is not read by the base implementation.
        /// </summary>
        protected virtual bool CheckLicenseValidity()
        {
            return this.CheckLicenseValidity(false);

        }

        protected virtual bool CheckLicenseValidity(bool initializeCache)
        {
            try
            {
                //Validating license
                try
                {
                    // Each exception thrown in this inner block, including the two
                    // LicenseValidationExceptions below, is rewrapped by its catch. The specific
                    // reason therefore becomes the InnerException, and the report shows the
                    // wrapper's generic message.
                    LicensingServiceLicenseKey licenseKey = Talnelio.Common.ServiceClientManager.LicenseHelper.GetLicense();

                    if (licenseKey == null)
                    {
                        string msg = "There is no license availabe for the operation";
                        throw new LicenseValidationException(null, msg);
                    }

                    if (!licenseKey.IsValid())
                    {
                        string msg = "Licensing service license has expired..";
                        msg += " " + "Expired on " + licenseKey.ExpirationDate.ToString();

                        throw new LicenseValidationException(null, msg);
                    }


                    // Looks for a source-side licence whose name is the store type followed by
                    // "InfoStore"; no match skips the quota warning without failing.
                    var infoStoreLicense =
                        licenseKey.InfoStoreLicenses.FirstOrDefault(
                            x =>
                            x.InfoStoreDetails.InfoStoreName == this.InfoStore.InfoStoreType.ToString() + "InfoStore" &&
                            x.InfoStoreDetails.StoreType == EStoreType.Source);

                    if (infoStoreLicense != null)
                    {
                        decimal remainSize = (decimal)infoStoreLicense.LicenseDetails.RemainingSizeQuota;
                        decimal totalSize = (decimal)infoStoreLicense.LicenseDetails.TotalSizeQuota;
                        // Percentage rounded to a whole number: remaining 5 of 80 gives 500/80 =
                        // 6.25, rounded to 6, which triggers the warning. A zero total quota
                        // throws, which is wrapped and makes the check fail.
                        decimal remainingPercentage = Math.Round((remainSize*100)/totalSize);

                        if (remainingPercentage < 10)
                        {
                            string warningMsg = string.Format("License remaining size quota is less than 10% of total size quota. Currently {0}% remaining.", remainingPercentage);
                            this.ExecutionReport.AddEntry(ExecutionReportEntryType.Warning,
                                warningMsg);

                            Log.WriteLine("RemoteComitter", warningMsg);
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new LicenseValidationException(ex, "Failed getting license details from licensing service");
                }

                return true;
            }
            catch (LicenseValidationException x)
            {
                Exception exception = x;
                // The trace log records the underlying cause when there is one.
                if (x.InnerException != null)
                {
                    exception = x.InnerException;
                }

                Log.WriteLine(LogLevel.Trace, this, exception.Message, exception);

                ExecutionReportEntryType entryType = ExecutionReportEntryType.Error;
                this.ExecutionReport.AddEntry(entryType, x.Message);

                // Adds a Critical entry after the Error entry; the caller in ExecuteCommands adds
                // its own Critical entry and ends the pass.
                entryType = ExecutionReportEntryType.Critical;
                this.ExecutionReport.AddEntry(entryType, "License validity check failed - please check logs for more details..");

                return false;
            }
            catch (Exception e)
            {
                // Other exceptions fail the check with only a trace log entry and nothing in the
                // report.
                Log.WriteLine(LogLevel.Trace, this, e.Message, e);
                return false;
            }

        }

        public bool IsLinkResolverServiceAvailable
        {
            get;
            set;
        }

        /// <summary>
        /// Off by default; set it to make an unavailable link resolver service stop commits.
        /// </summary>
        public bool UseLinkResolverService
        {
            get;
            set;
        }

        protected virtual bool CheckLinkResolverServiceAvailability()
        {
            return this.IsLinkResolverServiceAvailable;
        }

        /// <summary>
        /// Subclass hooks; the base accepts every registration.
        /// </summary>
        protected virtual bool RegisterToLinkResolverService(InfoItem sourceItem, InfoItem targetItem)
        {
            return true;
        }

        protected virtual bool UnRegisterFromLinkResolverService(InfoItem sourceItem)
        {
            return true;
        }

        /// <summary>
        /// Licence gate in front of ConcreteCommitCommand. An expired licence fails a CommitCommand
        /// with "License expired" as its failure message, without calling the subclass.
        /// </summary>
        private bool CommitCommand(Command cmd)
        {
            if (cmd is CommitCommand)
            {
                if (Talnelio.Common.ServiceClientManager.LicenseHelper.LicenseExpired)
                {
                    Log.WriteLine("Commands", "{0} operations licenses expired", this.InfoStore.InfoStoreType);
                    ((CommitCommand)cmd).FailureMessage = "License expired";
                    return false;
                }
            }

            return this.ConcreteCommitCommand(cmd);
        }
        /// <summary>
        /// Shared by all committers in the process; written by ExecuteCommands after every
        /// processed command.
        /// </summary>
        public static string PermissionMigrationTime { get; set; }

        #endregion

        ////////////////////////////////////////////////////////////////////////
        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            // No finalizer exists in this class; the call matters for subclasses that add one.
            GC.SuppressFinalize(this);
        }
        bool _disposed;
        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    // get rid of managed resources
                }

                // get rid of unmanaged resources
            }

            // Marked disposed on every call; the base holds nothing to release.
            this._disposed = true;
        }

        #endregion
    }
}

/*
 * Loads the first target URL's item under a virtual-server root, repeating hierarchy-only reads
 * until the item exists and is not broken, then raises `LoadExecuted`. `ReloadItem` walks up the
 * URL to the nearest loaded ancestor and configures an `SPSReader`. It then starts a
 * `RefreshSPS2003ItemCommand` asynchronously and queues an execution report form on the main
 * thread. When the refresh finishes, `RefreshCommand_Executed` either completes the load or calls
 * `ReloadItem` again. `_reloadedUrl` remembers the last URL read; if the walk lands on it again,
 * the migration plan is marked Failed and the application exits. The same failure path is taken
 * when no ancestor matches or a global error is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
    public class AutoTargetLoadCommand : Command
    {
        /// <summary>
        /// `GetItem` searches this item's descendants through an as-cast to `SPS2003VirtualServer`,
        /// so the root is expected to be one.
        /// </summary>
        private readonly InfoItem _rootItem;
        public event EventHandler<CommandExecutedEventArgs> LoadExecuted;
        private bool _isFinished;
        private SPSReader _reader;
        private RefreshSPS2003ItemCommand _refreshCommand;
        private ShowExecutionReportFormCommand _showExecutionReport;
        /// <summary>
        /// Only the first entry is ever read; every use goes through `FirstOrDefault`.
        /// </summary>
        private List<string> _targetUrls;
        /// <summary>
        /// The URL most recently handed to a read, used to detect that a read did not bring the
        /// target in.
        /// </summary>
        private string _reloadedUrl;

        public AutoTargetLoadCommand(InfoItem infoItem, List<string> targetUrls)
        {
            this._rootItem = infoItem;
            this._targetUrls = targetUrls;
        }

        public override string Description => _isFinished ? "Loading Item Finished" : "Loading Item";
     
    
        public override bool CanExecuteAsync => true;
        
      
        /// <summary>
        /// Becomes true on success and also on each failure path, so it signals only that loading
        /// has ended.
        /// </summary>
        public bool IsReady => _isFinished;

        /// <summary>
        /// The outcome is delivered later through `LoadExecuted` or the Failed status; this return
        /// value does not reflect it.
        /// </summary>
        protected override bool ConcreteExecute()
        {
            this.ReloadItem(_targetUrls.FirstOrDefault());

            return true;
        }

        private bool ReloadItem(string targetUrl)
        { 
            string originalUrl = targetUrl;
            List<CompositeInfoItem> itemsToReload = new List<CompositeInfoItem>();
            CompositeInfoItem target = GetItem(targetUrl);
            // Each pass trims one segment, for example ".../sites/a/Docs" becomes ".../sites/a",
            // until some ancestor is loaded.
            while (target==null)
            {
               // Once no "/" remains after index 0, there is no ancestor left to try, and the run
               // fails.
               if (targetUrl.LastIndexOf("/") > 0)
                {
                    targetUrl = targetUrl.Substring(0, targetUrl.LastIndexOf("/"));
                    target = GetItem(targetUrl);
                }
               else
                {
                    var message = $"Target url '{originalUrl}' is not found in deployer to load";
                    Log.WriteLine(LogLevel.Error,this,message);

                    // On the first call the report form and reader may not exist yet, hence the
                    // null checks here.
                    if (_showExecutionReport !=null)
                    _showExecutionReport.PerformCloseButtonClick();
                    _reader?.Dispose();
                    this._isFinished = true;
                    // Reports a Failed status with the message for this project file through the
                    // migration service.
                    AutoMigrationServiceClient.Fetch(x =>
                        x.UpdateMigrationPlanStatus(this.InfoStore.InfoProject.ProjectFilePath,
                            MigrationPlanStatus.Failed, message), true);
                    Application.Exit();
                    return false;
                }
            }
            // Loop guard. Suppose ".../a/Docs" is missing, so ".../a" is read; if the walk again
            // stops at ".../a", the read did not produce the target and the run fails rather than
            // reading forever.
            if (!string.IsNullOrEmpty(_reloadedUrl))
            {
                if (_reloadedUrl == targetUrl)
                {
                    var message = $"Target url '{originalUrl}' is not found in deployer to load";
                    Log.WriteLine(LogLevel.Error,this, $"Target url '{originalUrl}' is not found in deployer to load");

                    this._showExecutionReport.PerformCloseButtonClick();
                    this._reader.Dispose();
                    this._isFinished = true;
                    AutoMigrationServiceClient.Fetch(x =>
                        x.UpdateMigrationPlanStatus(this.InfoStore.InfoProject.ProjectFilePath,
                            MigrationPlanStatus.Failed, message), true);
                    Application.Exit();
                    return false;
                }
            }
            // The target itself, when not broken and with children, counts as loaded. LoadExecuted
            // is raised without any reading.
            if (target.IsBroken || target.ChildCount==0 || targetUrl != originalUrl)
            {
                // A read is needed when the item is broken or childless, or when an ancestor
                // stands in for the missing target.
                this._reloadedUrl = targetUrl;
                itemsToReload.Add(target);
                // The reader comes from the item's own store and is kept in a field so the
                // completion handler can report through it and dispose it.
                _reader = itemsToReload[0].InfoStore.CreateReader() as SPSReader;
                _reader.ReadAllDocumentVersions = false;
                _reader.ReadHierarchyOnly = true;
                _reader.ReadSubSites = false;
                _reader.ReadWebParts = false;
                _reader.ReadNavigation = false;
                if (target is SPS2003Site)
                {
                    // Sites get an empty template-id array, while other items get null.
                    _reader.ListTemplateIds = new int[] { };
                }
                else
                {
                    _reader.ListTemplateIds = null;
                }
                _reader.ReadNoFolder = false;
                _reader.ReadImmediateChildFolders = true;
                _reader.ReadAllFolders = false;
                _reader.UpdateLinkResolverDatabase = true;
                // The subsite depth limit is set to the item's current site depth.
                _reader.TotalDepthToGoForReadingSubsite = _reader.GetCurrentSiteDepth(itemsToReload[0]);

                // The reader settings are copied into the global `Options`, so the rest of the
                // program sees the same read mode.
                Options.OptionReadAllVersions = _reader.ReadAllDocumentVersions;
                Options.OptionReadHierarchyOnly = _reader.ReadHierarchyOnly;
                Options.OptionReadSubSites = _reader.ReadSubSites;
                Options.OptionReadNoFolders = _reader.ReadNoFolder;
                Options.OptionReadAllFolders = _reader.ReadAllFolders;
                Options.OptionReadImmediateChildFolders = _reader.ReadImmediateChildFolders;

                // The refresh runs asynchronously. Its completion continues the flow in
                // `RefreshCommand_Executed`.
                _refreshCommand = new RefreshSPS2003ItemCommand(_reader, itemsToReload);
                _refreshCommand.Executed +=
                    new EventHandler<CommandExecutedEventArgs>(RefreshCommand_Executed);
                _refreshCommand.ExecuteAsync();
                // The report title shows "SharePoint Online" for that store type and the enum name
                // otherwise.
                string titleAddition = (InfoStore.InfoStoreType ==
                                        InfoStoreType.SPS2013Online)
                    ? "SharePoint Online"
                    : InfoStore.InfoStoreType.ToString();

                // The form is created once and reused across repeated reads. It is queued as a
                // main-thread pending command rather than shown from here.
                if (this._showExecutionReport == null)
                {
                    this._showExecutionReport = new ShowExecutionReportFormCommand(
                        this.InfoStore.InfoProject.VisualContainer.CurrentForm,
                        this._reader.ExecutionReport, "Loading " + titleAddition, "",
                        this.InfoStore.InfoProject.VisualContainer.CurrentForm.Icon,
                        true);

                    CommandManager.AddMainThreadPendingCommands(this._showExecutionReport);
                }

            }
            else
            {
                this._isFinished = true;
                LoadExecuted?.Invoke(this, new CommandExecutedEventArgs(this, true));
            }
            return true;
        }

        /// <summary>
        /// Returns true only for a composite item that exists in SPS2003, has no deployed
        /// descendants, and is not a virtual server, while both the store and the project are
        /// ready. A root site that is already connected is refused unless
        /// `OptionOverrideReadSPSRestrictions` is set.
        /// </summary>
        protected bool IsItemAllowtoReload(InfoItem item)
        {
            if (item == null)
            {
                return false;
            }

            if (((SPS2003InfoStore)this.InfoStore).ExistsInSPS2003(item) == false)
            {
                return false;
            }

            if (item is CompositeInfoItem &&
                ((CompositeInfoItem)item).NumDeployedDescendants == 0 && (item is SPS2003VirtualServer) == false
                && this.InfoStore.IsReady
                && this.InfoStore.InfoProject.IsReady)
            {
                if (item is ISPS2003RootSite)
                {
                    Talnelio.Common.SPS2003Handler.Site sm = SPS2003Converter.GetSiteManager((SPS2003Site)item);
                    if (SPSReader.IsRootSiteAlreadyConnected(sm, (SPS2003InfoStore)item.InfoStore))
                    {
                            if (!Options.OptionOverrideReadSPSRestrictions)
                                return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Searches depth-first and stops at the first item, this one or a descendant, that has
        /// commands in the store.
        /// </summary>
        protected bool CheckTargetItemHasCommandsHierarchy(InfoItem item)
        {
            ICollection<Command> coll = this.InfoStore.GetItemCommands(item);
            if (coll != null && coll.Count > 0)
            {
                return true;
            }
            else
            {
                bool res = false;
                if (item is CompositeInfoItem)
                {
                    foreach (var child in ((CompositeInfoItem)item).Children)
                    {
                        res = res || CheckTargetItemHasCommandsHierarchy(child);
                        if (res)
                            break;
                    }
                }
                return res;
            }
        }
        private void RefreshCommand_Executed(object sender, CommandExecutedEventArgs e)
        {

            // A global error ends the run with a Failed status. Application.Exit does not stop
            // this method, so it returns explicitly.
            if (AutoMigration.ErrorType!=null)
            {
               var message= $"Failed loading items on site collection URL '{this._rootItem.Url}'";

                AutoMigrationServiceClient.Fetch(x =>
                    x.UpdateMigrationPlanStatus(this.InfoStore.InfoProject.ProjectFilePath,
                        MigrationPlanStatus.Failed, message), true);
                Application.Exit();
                return;
            }


            // Unsubscribes before any further `ReloadItem` round, which creates and subscribes a
            // fresh refresh command.
            this._refreshCommand.Executed -= RefreshCommand_Executed;
            var item = GetItem(_targetUrls.FirstOrDefault());

            // Finishes only if the target is now found, is not broken, and `LoadExecuted` has a
            // subscriber; otherwise another reload round starts.
            if (item != null && !item.IsBroken && LoadExecuted != null)
            {
                if (_reader.ReadingWithSuccess)
                {
                    if (this._reader.ExecutionReport != null)
                        this._reader.ExecutionReport.AddEntry(ExecutionReportEntryType.Information,
                            "Finished reading from SharePoint");
                }
                // Closes the report form and disposes the reader before raising `LoadExecuted`
                // with the refresh's success flag.
                this._showExecutionReport.PerformCloseButtonClick();
                this._reader.Dispose();
                this._isFinished = true;
                this.LoadExecuted(this, new CommandExecutedEventArgs(this, e.Succeeded));
            }
            else
            {
                ReloadItem(_targetUrls.FirstOrDefault());
            }
        }

        /// <summary>
        /// Matches case-insensitively through `ToLower` and returns null when nothing matches,
        /// which drives the ancestor walk in `ReloadItem`.
        /// </summary>
        private CompositeInfoItem GetItem(string url)
        {
            return ((this._rootItem as SPS2003VirtualServer)).AllCompositeDescendants
                .FirstOrDefault(x => x.Url.ToLower() == url.ToLower());
        }

        public InfoStore InfoStore => this._rootItem.InfoStore;
    }
}

/*
 * Reloads one or more selected SPS2003 items from SharePoint in the background and then puts the
 * reloaded items back into the tree. The enabled check and the execute loop both use
 * IsItemAllowtoReload to decide which items qualify. Execution warns about pending commands under
 * an item, then reads reader options from a reload dialog for the first item. It hands a
 * configured SPSReader and the item list to an asynchronous RefreshSPS2003ItemCommand and shows
 * the reader's execution report. When that command completes, RefreshCommand_Executed disposes the
 * reader, refreshes or reselects the items and saves the project. _reader, _refreshCommand and
 * _isFinished carry state from the execute step to the completion handler.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.MessageBoxes;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;
using System.Collections;
namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// This command refresh a given SPS2003 infoStore.
    /// If the given infoStore is already being loaded,
    /// this command does nothing.
    /// </summary>
    public class StartRefreshSPS2003ItemCommand : InfoStoreVisualManagerCommand
    {
        #region private members

        /// <summary>
        /// Created in ConcreteExecute and disposed in RefreshCommand_Executed. It also supplies the
        /// execution report that is shown while loading.
        /// </summary>
        private SPSReader _reader;  
        /// <summary>
        /// Kept so that the completion handler can unsubscribe from its Executed event.
        /// </summary>
        private RefreshSPS2003ItemCommand _refreshCommand;
        /// <summary>
        /// Set only at the end of the completion handler. After that, Description reports the load
        /// as finished.
        /// </summary>
        private bool _isFinished;

        #endregion

        #region constructor

        public StartRefreshSPS2003ItemCommand(InfoStoreVisualManager manager, InfoItemCollection infoItems)
            : base(manager, infoItems)
        {
        }

        #endregion

        #region public properties

        public override string Description
        {
            get
            {
                if (_isFinished)
                {
                    return "Loading Item Finished";
                }

                return "Loading Item";
            }
        }

        public override bool CanExecuteAsync
        {
            get { return true; }
        }

        protected override bool CommandSupportsExecutionForTheNumberOfItemsSelected()
        {
            // Any selection of at least one item is accepted here. Which of those items qualify is
            // decided in ConcreteEnabled and ConcreteExecute.
            if (SelectedItems != null && SelectedItems.Count >= 1)
            {
                return true;
            }

            return false;
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                {
                    return false;
                }

                if (_manager == null || _manager.SelectedItems == null)
                {
                    return false;
                }
                //Parameter count check to make reload enable for multiple selected items
                if (_manager.SelectedItems.Count == 1)
                {
                    return IsItemAllowtoReload(FirstItem);
                }
                if (_manager.SelectedItems.Count > 1)
                {
                    // If [atleast 1 item is loaded] then [go ahead]
                    foreach (var item in _manager.SelectedItems)
                    {
                        //Loading checks for multiple items as well.
                        if (IsItemAllowtoReload(item))
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true only for an item that exists in the SPS2003 store, is a CompositeInfoItem
        /// with no deployed descendants, and is not a virtual server. Both the store and the
        /// project must be ready. A root site that the reader reports as already connected is
        /// refused, unless the option that overrides read restrictions is set.
        /// </summary>
        protected bool IsItemAllowtoReload(InfoItem item)
        {
            if (item == null)
            {
                return false;
            }
            //Reload command should not be available for
            // 'News List' under 'Tasks List (Local)' in 'Document Workspace' type Site.
            if (!((SPS2003InfoStore)InfoStore).ExistsInSPS2003(item))
            {
                return false;
            }

            //Only composite items supports reload and only if they were not already deployed or deployed on the fly
            //or if their descendants were not deployed on the fly or deployed
            if ((item as CompositeInfoItem) != null && ((CompositeInfoItem)item).NumDeployedDescendants == 0)
            {
                // Virtual server does not have hierarchy so no reloading
                if (!(item is SPS2003VirtualServer) && InfoStore.IsReady && InfoStore.InfoProject.IsReady)
                {
                    if (item is ISPS2003RootSite)
                    {
                        Talnelio.Common.SPS2003Handler.Site site = SPS2003Converter.GetSiteManager((SPS2003Site)item);
                        SPS2003InfoStore sInfoStore = (SPS2003InfoStore)item.InfoStore;
                        // Even when this branch does not return false, a qualifying root site
                        // still reaches the return true below.
                        if (SPSReader.IsRootSiteAlreadyConnected(site, sInfoStore) &&
                            !Options.OptionOverrideReadSPSRestrictions)
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Searches depth-first for any command the store holds for this item or for any of its
        /// descendants. It stops at the first hit. For example, if the second child of a site has a
        /// command, the third child is never visited.
        /// </summary>
        protected bool CheckTargetItemHasCommandsHierarchy(InfoItem item)
        {
            ICollection<Command> colCommandsForItem = InfoStore.GetItemCommands(item);

            if (colCommandsForItem != null && colCommandsForItem.Count > 0)
                return true;

            bool isPending = false;

            if (item is CompositeInfoItem)
            {
                foreach (InfoItem child in ((CompositeInfoItem)item).Children)
                {
                    // Once isPending is true, the loop breaks, so the OR here only ever combines
                    // false with the child's result.
                    isPending |= CheckTargetItemHasCommandsHierarchy(child);

                    if (isPending)
                        break;
                }
            }

            return isPending;
        }

        #endregion

        #region public methods

        #endregion

        #region protected methods

        protected override bool ConcreteExecute()
        {
            // Collects the items to reload. The same list is later passed to
            // RefreshSPS2003ItemCommand, and its first entry drives the dialog and the reader.
            List<CompositeInfoItem> listReference = new List<CompositeInfoItem>(SelectedItems.Count);
            foreach (InfoItem item in SelectedItems)
            {
                //2003 Issue Multiple Selection.
                //If condition was added to check and remove null value
                if (SelectedItems.Count > 1 && !IsItemAllowtoReload(item))
                {
                    continue;
                }
                // An item that is not a CompositeInfoItem is added as null.
                listReference.Add(item as CompositeInfoItem);

                // The warning is shown for each qualifying item that has commands in its subtree.
                // Declining it for any one item ends the whole command with true and starts no
                // reload.
                if (CheckTargetItemHasCommandsHierarchy(item))
                {
                    DialogResult result = MessageBoxManager.Instance.Show(InfoStore.InfoProject.VisualContainer.CurrentForm,
                             "There are pending commands under this item which will be lost.\nContinue reloading?", Talnelio.Common.Branding.Branding.ProductName + " - Warning",
                         MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                    if (result != DialogResult.Yes)
                    {
                        return true;
                    }
                }
            }

            //Reload: Incorrect settings is read
            //Each item's own infostore is used for loading so that multiselect works.
                using (ReloadItemForm frmReload = new ReloadItemForm(_manager, listReference[0] as InfoItem))
                {
                    // Closing the dialog without OK ends the command as handled, without creating
                    // a reader.
                    if (frmReload.ShowDialog() != DialogResult.OK)
                    {
                        return true;
                    }

                    _reader =
                        ((InfoItem)listReference[0]).InfoStore.CreateReader() as SPSReader;
                    _reader.ReadAllDocumentVersions = frmReload.ReadAllDocumentVersions;
                    _reader.ReadHierarchyOnly = frmReload.ReadHierarchyOnly;
                    _reader.ReadSubSites = frmReload.ReadSubSites;
                    _reader.ReadWebParts = frmReload.ReadWebParts;
                    _reader.ReadNavigation = frmReload.ReadNavigation;
                    _reader.ListTemplateIds = frmReload.ListTemplateIds;
                    _reader.ReadNoFolder = frmReload.ReadNoFolders;
                    _reader.ReadImmediateChildFolders = frmReload.ReadImmediateChildFolders;
                    _reader.ReadAllFolders = frmReload.ReadAllFolders;
                    _reader.UpdateLinkResolverDatabase = frmReload.UpdateLRSDBForSelectedList;
                    // Sets how deep the reader goes. Without subsites, it is the current site
                    // depth. With subsites and the read-all option, it is 100. With subsites only,
                    // it is the current depth plus 1. For example, a site at depth 2 with subsites
                    // and no read-all option gives 3.
                    _reader.TotalDepthToGoForReadingSubsite = !frmReload.ReadSubSites
                        ? _reader.GetCurrentSiteDepth(listReference[0] as InfoItem)
                        : ( frmReload.ReadSubSites && frmReload.ReadAllSubsite
                            ? 100
                            : _reader.GetCurrentSiteDepth(listReference[0] as InfoItem) + 1 );
                }
            // The options must be on the reader before this command is created and started,
            // because the load runs asynchronously after this line.
            _refreshCommand = new RefreshSPS2003ItemCommand(_reader, listReference);
            // The handler is attached before ExecuteAsync, so a completion raised during the call
            // still reaches it.
            _refreshCommand.Executed += new EventHandler<CommandExecutedEventArgs>(RefreshCommand_Executed);
            _refreshCommand.ExecuteAsync();

            // For a target store, the dialog title uses the store title with "Target " removed.
            // Otherwise it uses the store type name.
            string toSPTooltip = InfoStore.InfoStoreType ==
                                 InfoStoreType.SPSTargetStore
                ? InfoStore.Title.Replace("Target ", null) : InfoStore.InfoStoreType.ToString();
            ShowExecutionReportFormCommand showCmd =
                new ShowExecutionReportFormCommand(InfoStore.InfoProject.VisualContainer.CurrentForm,
                                                   _reader.ExecutionReport,
                                                   "Loading " + toSPTooltip,
                                                   "",
                                                   InfoStore.InfoProject.VisualContainer.CurrentForm.Icon, true);

            // The report form is opened on the reader's live execution report while the
            // asynchronous load is still running.
            showCmd.Execute();

            return true;
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Runs when the asynchronous refresh completes. The order matters: the report entry is
        /// added before the reader is disposed, and the project is saved last, after all items are
        /// refreshed.
        /// </summary>
        private void RefreshCommand_Executed(object sender, CommandExecutedEventArgs e)
        {
            // The finishing entry is written only when reading succeeded and a report exists.
            if (_reader.ReadingWithSuccess && _reader.ExecutionReport != null)
            {
                _reader.ExecutionReport.AddEntry(ExecutionReportEntryType.Info, "Finished reading from SharePoint");
            }

            if (_reader != null)
            {
                _reader.Dispose();
            }

            // A new delegate for the same instance and method compares equal, so this removes the
            // handler that was added in ConcreteExecute.
            _refreshCommand.Executed -= new EventHandler<CommandExecutedEventArgs>(RefreshCommand_Executed);

            // The reload can replace items in their parent's children, so each selected item is
            // looked up again by URL in its parent. If a replacement is found, it is what gets
            // refreshed in the view.
            foreach (InfoItem item in SelectedItems)
            {
                InfoItem refreshedItemAtDisplayedLocation = item.Parent.Children[item.Url];
                if (refreshedItemAtDisplayedLocation != null)
                {
                    InfoStoreVisualManager.RefreshItem(refreshedItemAtDisplayedLocation, true);
                }
                else
                {
                    if (item is ISPS2003RootSite)
                    {
                        if (item is SPS2003RootWss)
                        {
                            SPS2003RootWss copyFromRoot = (SPS2003RootWss) item;
                            SPS2003RootWss newRoot = new SPS2003RootWss(copyFromRoot.Parent, copyFromRoot.Url, copyFromRoot.Name, copyFromRoot.Title,
                                                                          copyFromRoot.Description, Constants.BadItemId,
                                                                          copyFromRoot.Language, copyFromRoot.Template);
                        }
                        else if (item is SPS2003HomeArea)
                        {
                            SPS2003HomeArea copyFrom = (SPS2003HomeArea) item;
                            SPS2003HomeArea newRoot = new SPS2003HomeArea(copyFrom.Name, copyFrom.Title,
                                                            copyFrom.InfoStore, copyFrom.Url, Constants.BadItemId, null, null, copyFrom.Language);
                            newRoot.RootSiteId = Guid.Empty;
                        }
                    }
                }
            }

            // The selection is restored only when a single item was reloaded.
            if (SelectedItems.Count == 1)
            {
                FocusOnRefreshedList();
            }
            // Saving is started only after the tree has been updated.
            this.SaveProject();

            _isFinished = true;
        }

        #region Private Methods

        /// <summary>
        /// When we replace a children by URL we the list selection will change
        /// this method is intended to restore the selection in list
        /// </summary>
        private void FocusOnRefreshedList()
        {
            // The first item's URL is used to find the item that now sits at that URL under the
            // same parent, and that item is selected.
            string itemUrl = FirstItem.Url;

            InfoItem item = FirstItem.Parent.GetChildByUrl(itemUrl, true);
            InfoStoreVisualManager.SelectInfoItem(item);
        }

        /// <summary>
        /// Starts an asynchronous save of the manager's project when the manager has an info store
        /// and the save command is enabled. Otherwise nothing happens.
        /// </summary>
        private void SaveProject()
        {
            bool saveProject = false;

            if (_manager.InfoStore != null)
            {
                saveProject = true;
            }

            if (saveProject)
            {
                SaveProjectCommand spc = new SaveProjectCommand(_manager.InfoStore.InfoProject);
                if (spc.Enabled)
                    spc.ExecuteAsync();
            }
        }
        #endregion

        #endregion
    }
}

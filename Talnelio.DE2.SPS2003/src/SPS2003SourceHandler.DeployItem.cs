/*
 * Deploys one source item into an SPS 2003 target and then walks its subtree, creating sites,
 * areas, libraries, lists and folders for composite items and handing plain files to a shared
 * batch deployer. DeployItem first applies delta-migration, filter and validation checks. It then
 * picks a creation path from the item's kind and the target's type, and queues items for security
 * processing through AddTargetSource. Finally it recurses into composite children, using the newly
 * created container as their target. Failures are caught per item, written to the log and deploy
 * report, and added to the locked _failedFiles list, so the run does not stop. HandleViews copies
 * source list views onto a new list according to the configured views option, and uses
 * GetSourceItemPropertySet to map field names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Web;
using System.Xml;
using QuikGraph;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Reports;
using Talnelio.DE2.Common;
using Talnelio.DE2.FileSystem;
using Talnelio.DE2.XmlStore;
using DeploymentFilterCondition = Talnelio.DE2.BusinessLogic.DeploymentFilter.DeploymentFilterCondition;
namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// Provides an implementation of the deployment functionality for SPS 2003.
    /// </summary>
    public partial class SPS2003SourceHandler : InfoStoreSourceHandler, IInfoStoreSourceHandlerDownloader
    {
        /// <summary>
        /// Deploys item under target and then its children. totalItems and filesTillNow are
        /// progress counters passed by reference, so all recursive calls share them. flatItem means
        /// the item's contents go straight into target instead of into a new container. A non-empty
        /// nameForNewItem overrides the name taken from the source display name. existingItem marks
        /// an item already present on the target, so incremental runs can skip its security.
        /// </summary>
        void DeployItem(InfoItem item, CompositeInfoItem target, DeployItemsOptions options, bool flatItem, ref int totalItems, ref int filesTillNow, string nameForNewItem, InfoItem existingItem = null)
        {
            // In delta migration, an item is not deployed here when its target is broken, or when
            // its source URL is registered as a root deploy source with a different target parent.
            // In the second case it is queued with AutoMigration so that it is deployed under its
            // registered parent instead.
            if (Options.OptionDeployAsDeltaMigration)
            {
                if (target.IsBroken) { Log.WriteLine(LogLevel.WARNING, this, "Target is broken for item '{0}'", item.Name); return; }
                // FirstOrDefault matches on exact URL equality; when no entry matches, temp is
                // null and the item goes on through the normal path.
                var temp = AutoMigration.GetRootDeploySourceTargetInfo().FirstOrDefault(x => x.SourceUrl == item.UrlForReports);
                if (temp != null && target.Url != temp.TargetParentUrl )
                {
                    Log.WriteLine(LogLevel.WARNING, this, "Item found in RootDeploySourceTargetInfo '{0}'", item.Name);
                    AutoMigration.AddSourceItemForDeploy(item);
                    return;
                }
            }
                // Stored in a class field rather than a local, so it is shared across the handler
                // and overwritten by each nested call.
                tempExistingItem = existingItem;
            // Captured once so the batch file deployer created further down receives the command
            // that owns this thread.
            Command command = CommandManager.ThreadCommand;

            // Advance progress bar sub indicator
            var isRequiresProgressStatusIndicator = CommandManager.ThreadCommand?.RequiresProgressStatusIndicator;
            // The nullable is null when the thread has no command, and the progress update is then
            // skipped. The fraction shown is files done over total; for example, 30 of 120 gives
            // 0.25.
            if (isRequiresProgressStatusIndicator.HasValue && isRequiresProgressStatusIndicator.Value)
                CommandManager.ThreadCommand.CurrentSubIndicator.Update(((double)filesTillNow) / totalItems, "Deploying items");

            // Only the last version counts toward progress, so a file with several versions
            // advances the counter once. Interlocked keeps the shared counter consistent when
            // several threads deploy at once.
            if (item.IsLastVersion)
                Interlocked.Increment(ref filesTillNow);

            // Filtered and broken items are dropped with no report entry, after they were already
            // counted for progress.
            if (item.IsFiltered || item.IsBroken)
                return;

            // Do not deploy list templates
            if (item is SPS2003ListTemplate)
                return;

            // A composite already recorded as found in LRS is skipped when it has no non-composite
            // descendants, and so are its child containers. With one or more descendant files it
            // is deployed as usual.
            if (Options.OptionDeployAsDeltaMigration)
            {
                var sharePointItem = item as CompositeInfoItem;
                if (sharePointItem != null)
                {
                    var optionItem = options[sharePointItem];
                    if (optionItem != null && optionItem.FoundInLRS)
                    {
                        var countNonMigrated = sharePointItem.AllNonCompositeDescendants.ToList().Count;
                        if (countNonMigrated == 0)
                            return;
                    }
                }
            }

            //Check BeforeDeployValidations First
            string error = CanDeployItem(item, target);
            // CanDeployItem returns null when the item passes the pre-deploy checks; any other
            // value is the message used in the log, the report and the failure list.
            if (error != null)
            {
                // Format argument {2} is the error and {1} is the source URL, so the line reads as
                // type, then "Blocking invalid file - error", then the URL.
                Log.WriteLine(LogLevel.ERROR, this, "{0}\tBlocking invalid file - {2} \t{1}", GetType().Name, item.SourceItem.Url, error);
                AddDeployReportEntry(null, item, target, false, DeploymentErrorLevel.ERROR, error);
                lock (_failedFiles)
                {
                    _failedFiles.Add(string.Format("Error: {0} was not deployed: {1}", item.SourceItem.Url, error));
                }
                return;
            }

            // A virtual server can only hold composite items, so a file aimed directly at one
            // fails here, before any name is computed.
            if (target as SPS2003VirtualServer != null && !(item is CompositeInfoItem))
            {
                Log.WriteLine("Commands", "{0}\t{1}\tItem cannot be deployed to a virtual server", GetType().Name, item.SourceItem.Url);
                AddDeployReportEntry(null, item.SourceItem, target, false, DeploymentErrorLevel.ERROR, "Item cannot be deployed to a virtual server");
                lock (_failedFiles)
                {
                    _failedFiles.Add(string.Format("Error: {0} was not deployed: Item cannot be deployed to a virtual server", item.SourceItem.Url));
                    return;
                }
            }

            CompositeInfoItem newCompositeItem = null;
            // Handle valid name
            if (string.IsNullOrEmpty(nameForNewItem))
            {
                // Without a name from the caller, the display name is cleaned for SharePoint file
                // naming. The cleaning differs when the target counts as a site page for document
                // libraries.
                nameForNewItem = item.SourceItem.DisplayName;
                nameForNewItem = GetValidName(InfoStore.GetValidSPSFileName(nameForNewItem, SPSUtils.IsSitePage(target, typeof(SPS2003DocumentLibrary))));
            }

            // Maps the name through the configured reserved-name replacements. An empty result
            // means a reserved name has no mapping, and the item is reported as failed instead of
            // being deployed.
            nameForNewItem = GetValidReserveName(nameForNewItem, item, target);
            if (string.IsNullOrEmpty(nameForNewItem))
            {
                Log.WriteLine("Commands", "{0}\t{1}\tItem cannot be deployed Please Set the value for Reserve Names. Go to Options -> Auto Fixes -> Map Reserve Names", GetType().Name, item.SourceItem.Url);
                AddDeployReportEntry(null, item.SourceItem, target, false, DeploymentErrorLevel.ERROR, "Item cannot be deployed Please Set the value for Reserve Names. Go to Options -> Auto Fixes -> Map Reserve Names");
                lock (_failedFiles)
                {
                    _failedFiles.Add(string.Format("Error: {0} was not deployed: Item cannot be deployed Please Set the value for Reserve Names. Go to Options -> Auto Fixes -> Map Reserve Names", item.SourceItem.Url));
                    return;
                }
            }

            // When set, nested folders under lists and folders are flattened, unless the flat
            // filter property below keeps them.
            bool flatten = Options.OptionFlatteningStructureExceptFirstLevelCompoundDocument;
            // Becomes true when flattening decides that a composite folder is not created. Its
            // children then deploy into target, and the item counts as successful.
            bool flattenFiltered = false;
            // For non-composite items, the source store's generic type picks the deploy routine:
            // file-system files, XML items, or SPS 2003 files.
            InfoStoreGenericType genericType = InfoStoreUtility.GetInfoStoreGenericType(item.InfoStore);
            // Success flag for this item; the children are processed after the try block only when
            // it is true.
            bool ret;
            try
            {
                // Non-composite items must land in a folder target. Any other target, or an
                // unknown item kind, throws DEUnexpectedException, which the catch below turns
                // into a failure entry.
                if (!(item is CompositeInfoItem))
                {
                    if (genericType == InfoStoreGenericType.FileSystem)
                    {
                        if (target as SPS2003Folder == null) throw new DEUnexpectedException();

                        // With DeployFiles off, files are not copied but ret is still true, so
                        // security registration below still runs.
                        if (options.DeployFiles)
                        {
                            // In ModifiedDate mode, each file is compared with the one or two
                            // incremental boundaries. A string that fails to parse leaves its
                            // boundary at DateTime.MinValue.
                            if (options.ItemVersionsOption == DeployItemsOptions.ItemVersionsDeployment.ModifiedDate)
                            {
                                DateTime dtOne, dtTwo;
                                DeploymentFilterCondition filterCondition = options.IncrementalDeploymentCondition;
                                
                                string dateTimeString1 = options.IncrementalDeploymentDateTime1;
                                string dateTimeString2 = options.IncrementalDeploymentDateTime2;

                                DateTime.TryParse(dateTimeString1, out dtOne);
                                DateTime.TryParse(dateTimeString2, out dtTwo);

                                // A null Modified value converts to DateTime.MinValue. When the
                                // filter rejects the file, ret is set to true, so a skipped file
                                // counts as a success and not a failure.
                                if (!SPSUtils.FilterItemBasedOnModified(Convert.ToDateTime(item.Properties["Modified"]),
                                    new[] { dtOne, dtTwo }, filterCondition))
                                    ret = true;
                                else
                                    ret = DeployFileSystemFile(item, (SPS2003Folder)target, options, nameForNewItem);
                            }
                            else
                                ret = DeployFileSystemFile(item, (SPS2003Folder)target, options, nameForNewItem);
                        }
                        else
                            ret = true;
                    }
                    else if (genericType == InfoStoreGenericType.Xml)
                    {
                        if (target as SPS2003Folder == null) throw new DEUnexpectedException();

                        if (options.DeployFiles)
                        {
                            // Form templates from the item's parent container are handled before
                            // the XML item itself is uploaded.
                            InfoPathServices.HandleTemplates(target, item.Parent, target, options);
                            ret = DeployXmlItem(item, (SPS2003Folder)target, options, nameForNewItem);
                        }
                        else
                            ret = true;
                    }
                    else if (item is SPS2003File)
                    {
                        if (target as SPS2003Folder == null) throw new DEUnexpectedException();

                        if (options.DeployFiles)
                            ret = DeploySPS2003Item((SPS2003File)item, (SPS2003Folder)target, options, nameForNewItem);
                        else
                            ret = true;
                    }
                    else
                    {
                        throw new DEUnexpectedException();
                    }

                    // Security is queued only after a successful deploy. Design-library sources
                    // register the target folder. Other stores register the item's first recorded
                    // deploy target, and queue nothing when DeployTargets is null or empty. In
                    // both cases an existing item is skipped when incremental runs are set to skip
                    // security for existing items.
                    if (ret)
                    {
                        if (_infoStore.InfoStoreType == InfoStoreType.DesignLibraries)
                        {
                            if (options.DeploySecurity)
                            {
                                if ((existingItem == null) || (!Options.OptionIncrementalSkipSecurityForExistingItems))
                                    AddTargetSource(target, item);
                            }
                        }
                        else
                        {
                            if (options.DeploySecurity && item.DeployTargets != null && item.DeployTargets.Count > 0)
                            {
                                if ((existingItem == null) || (!Options.OptionIncrementalSkipSecurityForExistingItems))
                                    AddTargetSource(item.DeployTargets[0], item);
                            }
                        }
                    }
                }
                else
                {
                    {
                        // Per-composite options from the deployment plan. A null value leaves
                        // newCompositeItem null, so the item counts as failed and its children are
                        // not deployed.
                        CompositeDeploymentOptions itemOptions = options[(CompositeInfoItem)item];
                        // Skip structure
                        if (!options.DeployStructure)
                        {
                            // Without structure deployment no container is created; the
                            // composite's contents are later deployed straight into target, taken
                            // from AllDescendants.
                            newCompositeItem = target;
                        }
                        else
                        {

                            if (itemOptions != null)
                            {
                                Type targetType = itemOptions.TargetType;

                                InfoItemPropertySet propertySet = null;

                                // Site-type targets get a name cleaned for site URLs according to
                                // the target server version.
                                if (targetType == typeof(SPS2003Site) || (targetType != null && targetType.IsSubclassOf(typeof(SPS2003Site))))
                                    nameForNewItem = SPSUtils.GetValidSPSSiteName(nameForNewItem,
                                        target.InfoStore.ServerVersionNumber);

                                // IDoNotDeployOption creates nothing and leaves newCompositeItem
                                // null. The item then counts as failed, yet it is still raised as
                                // deployed below.
                                if (targetType != typeof(IDoNotDeployOption))
                                {
                                    // Under a virtual server, only a root WSS target type creates
                                    // anything. For every other type newCompositeItem stays null
                                    // and the item fails.
                                    if (target as SPS2003VirtualServer != null)
                                    {
                                        if (targetType == typeof(SPS2003RootWss))
                                            {
                                                newCompositeItem = CreateNewWssRoot((CompositeInfoItem)item, target, nameForNewItem, options);

                                                if (options.DeploySecurity)
                                                    AddTargetSource(newCompositeItem, item);

                                            // Custom site metadata is copied from a source site
                                            // onto the created container, which the cast requires
                                            // to be an SPS2003Site.
                                            if (item is SPS2003Site) ((SPS2003Site)newCompositeItem).SourceSiteCustomMetaData = ((SPS2003Site)item).SourceSiteCustomMetaData;
                                        }
                                    }
                                    else if (target as SPS2003Site != null)
                                    {

                                        // Under a site, the target type from the plan selects what
                                        // to create. For every type except SPS2003List, flatItem
                                        // reuses target as the container instead of creating one.
                                        if (targetType == typeof(SPS2003Area))
                                        {
                                            if (flatItem)
                                                newCompositeItem = target;
                                            else
                                            {
                                                propertySet = itemOptions.ChildrenPropertySet;
                                                newCompositeItem = CreateNewArea((CompositeInfoItem)item, (SPS2003Area)target,
                                                    nameForNewItem, options, propertySet);
                                            }

                                            if (options.DeploySecurity)
                                                AddTargetSource(newCompositeItem, item);

                                            if (item is SPS2003Site) ((SPS2003Site)newCompositeItem).SourceSiteCustomMetaData = ((SPS2003Site)item).SourceSiteCustomMetaData;

                                        }
                                        else if (targetType == typeof(SPS2003RootWss))
                                        {
                                            if (flatItem)
                                                newCompositeItem = target;
                                            else
                                                newCompositeItem = CreateNewWssRoot((CompositeInfoItem)item, target,
                                                                                    nameForNewItem, options);

                                            if (options.DeploySecurity)
                                                AddTargetSource(newCompositeItem, item);

                                            if (item is SPS2003Site) ((SPS2003Site)newCompositeItem).SourceSiteCustomMetaData = ((SPS2003Site)item).SourceSiteCustomMetaData;

                                        }
                                        else if (targetType == typeof(SPS2003Wss))
                                        {
                                            if (flatItem)
                                                newCompositeItem = target;
                                            else
                                                newCompositeItem = CreateNewWss((CompositeInfoItem)item, target, options);

                                            if (options.DeploySecurity)
                                                AddTargetSource(newCompositeItem, item);

                                            if (item is SPS2003Site) ((SPS2003Site)newCompositeItem).SourceSiteCustomMetaData = ((SPS2003Site)item).SourceSiteCustomMetaData;

                                        }
                                        else if (targetType == typeof(SPS2003DocumentLibrary))
                                        {
                                            if (flatItem)
                                                newCompositeItem = target;
                                            else
                                            {
                                                if (itemOptions.ChildrenPropertySet != null)
                                                    propertySet = itemOptions.ChildrenPropertySet;

                                                // Views and form templates are applied only when the
                                                // library was actually created.
                                                newCompositeItem = CreateNewDocLib((CompositeInfoItem)item, (SPS2003Site)target, options, propertySet);
                                                if (newCompositeItem != null)
                                                {

                                                    HandleViews(target, item, newCompositeItem, options);

                                                    InfoPathServices.HandleTemplates(target, item, newCompositeItem, options);

                                                }
                                            }
                                            if (options.DeploySecurity)
                                                AddTargetSource(newCompositeItem, item);
                                        }
                                        else if (targetType == typeof(SPS2003ImageLibrary))
                                        {
                                            if (flatItem)
                                                newCompositeItem = target;
                                            else
                                            {
                                                if (itemOptions.ChildrenPropertySet != null)
                                                    propertySet = itemOptions.ChildrenPropertySet;

                                                newCompositeItem = CreateNewImgLib((CompositeInfoItem)item, (SPS2003Site)target, options, propertySet);
                                                if (newCompositeItem != null)
                                                {

                                                    HandleViews(target, item, newCompositeItem, options);

                                                    InfoPathServices.HandleTemplates(target, item, newCompositeItem, options);

                                                }
                                            }
                                            if (options.DeploySecurity)
                                                AddTargetSource(newCompositeItem, item);
                                        }
                                        else if (targetType == typeof(SPS2003List))
                                        {
                                            // A list is only created for non-flat items. A flat
                                            // list item leaves newCompositeItem null, so it is
                                            // treated as failed and gets no child pass.
                                            if (!flatItem)
                                            {

                                                if (itemOptions.ChildrenPropertySet != null)
                                                    propertySet = itemOptions.ChildrenPropertySet;

                                                newCompositeItem = CreateNewList((CompositeInfoItem)item, (SPS2003Site)target, options, propertySet);
                                                if (newCompositeItem != null)
                                                {

                                                    HandleViews(target, item, newCompositeItem, options);

                                                    InfoPathServices.HandleTemplates(target, item, newCompositeItem, options);

                                                }

                                                if (options.DeploySecurity)
                                                    AddTargetSource(newCompositeItem, item);
                                            }
                                        }

                                        else if (targetType == typeof(SPS2003Folder))
                                        {
                                            if (flatItem)
                                                newCompositeItem = target;
                                            else
                                            {
                                                // A folder under a site is created inside the site's
                                                // document library. When the site has none,
                                                // newCompositeItem stays null and the item fails.
                                                SPS2003Folder doc = GetSiteDocLib((SPS2003Site)target);
                                                if (doc != null)
                                                {

                                                    newCompositeItem = CreateNewFolder((CompositeInfoItem)item, doc, options);
                                                    // Security is registered on the new folder unless it
                                                    // already existed and incremental runs skip security
                                                    // for existing items. Design-library sources do not
                                                    // register here.
                                                    if (_infoStore.InfoStoreType != InfoStoreType.DesignLibraries &&
                                                    options.DeploySecurity)
                                                    {
                                                        if (!newCompositeItem.IsExistingItem || (!Options.OptionIncrementalSkipSecurityForExistingItems))
                                                            AddTargetSource(newCompositeItem, item);
                                                    }

                                                    if (newCompositeItem != null)
                                                    {
                                                        HandleViews(target, item, newCompositeItem, options);

                                                        InfoPathServices.HandleTemplates(target, item, newCompositeItem, options);

                                                    }
                                                }
                                            }
                                        }

                                        else if (targetType == null)
                                        {
                                            // A null target type means the plan maps the item onto
                                            // the target itself.
                                            newCompositeItem = target;
                                        }
                                        else
                                        {
                                            throw new DEUnexpectedException();
                                        }
                                        // Versioning is turned on for a new library when any
                                        // direct child has more than one version, for example a
                                        // document with versions 1.0 and 2.0.
                                        if (targetType == typeof(SPS2003DocumentLibrary) ||
                                            targetType == typeof(SPS2003ImageLibrary))
                                        {

                                            if (newCompositeItem is SPS2003BaseList && (((CompositeInfoItem)item).Children.Any(x => x.Versions.Count() > 1)))
                                            {
                                                ((newCompositeItem as SPS2003BaseList)).SupportVersions = true;
                                            }
                                        }
                                    }
                                    else if (target as SPS2003List != null)
                                    {
                                        //Most likely attachments
                                        if (!((target as SPS2003List).CanSupportFolders))
                                        {
                                            // For a list without folder support, the item's
                                            // contents deploy straight into the list. A
                                            // folder-capable list with a target type other than
                                            // SPS2003Folder creates nothing, and the item fails.
                                            newCompositeItem = target;
                                        }
                                        else if (targetType == typeof(SPS2003Folder))
                                        {
                                            // With flattening on, a folder is normally dropped. It
                                            // is kept only when its value of the configured source
                                            // property is one of the comma-separated option values
                                            // and its parent's value is not. For example, with
                                            // values "A,B", an item valued "A" under a parent
                                            // valued "C" is created, but under a parent valued "B"
                                            // it is flattened. Split does not trim, so "A, B"
                                            // yields " B".
                                            if (flatten)
                                            {
                                                flattenFiltered = true;//collect all owssvr parents result after flattening
                                                var strSPRowSourceProperty = Options.OptionDeployFlatFilterSourceProperty;
                                                var objSourcePropertyValue = item.Properties[strSPRowSourceProperty];
                                                if (objSourcePropertyValue != null)
                                                {
                                                    List<string> listofPropertiesValues =
                                                        new List<string>(Options.OptionDeployFlatFilterSourcePropertyValue.Split(','));
                                                    if (listofPropertiesValues.Contains(objSourcePropertyValue.ToString()))
                                                    {
                                                        // The strings are cast to objects so the parent's
                                                        // raw property value can be compared; it matches
                                                        // only when that value equals one of the strings.
                                                        if (!listofPropertiesValues.Cast<object>().Contains(item.Parent.Properties[strSPRowSourceProperty]))
                                                        {
                                                            flattenFiltered = false;
                                                        }
                                                    }
                                                }
                                            }

                                            // flatItem takes priority over flattening. A folder
                                            // dropped by the filter leaves newCompositeItem null,
                                            // which is turned into success after the try body.
                                            if (flatItem)
                                                newCompositeItem = target;
                                            else if (flatten)
                                            {
                                                if (!flattenFiltered)
                                                {
                                                    newCompositeItem = CreateNewFolder((CompositeInfoItem)item,
                                                        (SPS2003Folder)target, options);

                                                    if (newCompositeItem != null)
                                                    {
                                                        HandleViews(target, item, newCompositeItem, options);

                                                        InfoPathServices.HandleTemplates(target, item, newCompositeItem, options);

                                                    }
                                                }
                                            }
                                            else
                                            {
                                                newCompositeItem = CreateNewFolder((CompositeInfoItem)item, (SPS2003Folder)target, options);

                                                if (newCompositeItem != null)
                                                {
                                                    HandleViews(target, item, newCompositeItem, options);

                                                    InfoPathServices.HandleTemplates(target, item, newCompositeItem, options);

                                                }
                                            }

                                            if (newCompositeItem != null)
                                            {
                                                // The plan's children property set is applied to the
                                                // list that owns the new folder.
                                                if (itemOptions.ChildrenPropertySet != null)
                                                    ((SPS2003Folder)newCompositeItem).GetParentList().ChildrenPropertySet = itemOptions.ChildrenPropertySet;

                                                if (options.DeploySecurity)
                                                {
                                                    // Design-library sources register the parent target
                                                    // for security; other stores register the new
                                                    // folder.
                                                    if (_infoStore.InfoStoreType == InfoStoreType.DesignLibraries)
                                                    {
                                                        if ((newCompositeItem == null) || (!newCompositeItem.IsExistingItem) ||
                                                            (!Options.OptionIncrementalSkipSecurityForExistingItems))
                                                            AddTargetSource(target, item);
                                                    }
                                                    else
                                                    {
                                                        if ((newCompositeItem == null) || (!newCompositeItem.IsExistingItem) ||
                                                            (!Options.OptionIncrementalSkipSecurityForExistingItems))
                                                            AddTargetSource(newCompositeItem, item);
                                                    }
                                                }
                                            }

                                        }
                                    }
                                    else if (target as SPS2003Folder != null)
                                    {                                        
                                        // Applies the same flatten rule as for folders directly
                                        // under a list, here to folders nested in folders.
                                        if (flatten)
                                        {
                                            flattenFiltered = true;//collect all owssvr parents result after flattening
                                            var strSPRowSourceProperty = Options.OptionDeployFlatFilterSourceProperty;
                                            var objSourcePropertyValue = item.Properties[strSPRowSourceProperty];
                                            if (objSourcePropertyValue != null)
                                            {
                                                List<string> listofPropertiesValues =
                                                    new List<string>(Options.OptionDeployFlatFilterSourcePropertyValue.Split(','));
                                                if (listofPropertiesValues.Contains(objSourcePropertyValue.ToString()))
                                                {
                                                    if (!listofPropertiesValues.Cast<object>().Contains(item.Parent.Properties[strSPRowSourceProperty]))
                                                    {
                                                        flattenFiltered = false;
                                                    }
                                                }
                                            }
                                        }
                                        if (flatItem)
                                            newCompositeItem = target;
                                        else if (flatten)
                                        {
                                            if (!flattenFiltered)
                                                newCompositeItem = CreateNewFolder((CompositeInfoItem)item, (SPS2003Folder)target, options);
                                        }
                                        else
                                            newCompositeItem = CreateNewFolder((CompositeInfoItem)item, (SPS2003Folder)target, options);

                                        if (newCompositeItem != null)
                                        {
                                            if (itemOptions.ChildrenPropertySet != null)
                                                ((SPS2003Folder)newCompositeItem).GetParentList().ChildrenPropertySet = itemOptions.ChildrenPropertySet;

                                            if (options.DeploySecurity)
                                            {
                                                if (_infoStore.InfoStoreType == InfoStoreType.DesignLibraries)
                                                {
                                                    if ((newCompositeItem == null) || (!newCompositeItem.IsExistingItem) ||
                                                        (!Options.OptionIncrementalSkipSecurityForExistingItems))
                                                        AddTargetSource(target, item);

                                                }
                                                else
                                                {
                                                    if ((newCompositeItem == null) || (!newCompositeItem.IsExistingItem) ||
                                                        (!Options.OptionIncrementalSkipSecurityForExistingItems))
                                                        AddTargetSource(newCompositeItem, item);
                                                }
                                            }

                                            // Unlike the list case, views are not handled here;
                                            // only form templates are applied to the new folder.
                                            InfoPathServices.HandleTemplates(target, item, newCompositeItem, options);
                                        }
                                    }

                                    else
                                    {
                                        throw new DEUnexpectedException();
                                    }
                                }

                                // A folder dropped by flattening is not raised as deployed. Every
                                // other composite with plan options is raised, even when nothing
                                // was created.
                                if (flatten)
                                {
                                    if (!flattenFiltered)
                                        RaiseItemDeployed(item, totalItems);
                                }
                                else
                                    RaiseItemDeployed(item, totalItems);
                            }
                        }
                    }
                    // For a composite, success means a container exists to deploy into. A folder
                    // dropped by flattening still counts as a success, so its contents go into
                    // target.
                    ret = newCompositeItem != null;

                    if (flatten)
                    {
                        if (flattenFiltered)
                            ret = true;
                    }
                }
            }
            catch (Exception error2)
            {
                // Any exception from the deploy routines marks the item failed; it is logged and
                // reported but not rethrown, so the run goes on with the next item. A failed
                // item's children are not deployed.
                ret = false;
                Log.WriteLine(LogName, "Failed deploying item '{0}'", item.SourceItem.Url, error2);
                string message = string.Format("Item '{0}' was not deployed: {1} ", item.SourceItem.Url, error2.Message);
                AddDeployReportEntry(null, item, target, false, DeploymentErrorLevel.ERROR, message);
                lock (_failedFiles)
                {
                    _failedFiles.Add(string.Format("Error: {0} was not deployed: {1} ", item.SourceItem.Url, error2.Message));
                }
            }

            // The child pass runs only after success, and only for composites whose plan is not
            // IDoNotDeployOption.
            if (ret)
            {
                var compositeInfoItem = item as CompositeInfoItem;
                if (compositeInfoItem != null)
                {
                    CompositeDeploymentOptions itemOptions = options[compositeInfoItem];
                    if (itemOptions != null && itemOptions.TargetType != typeof(IDoNotDeployOption))
                    {
                        // Children are processed when the plan deploys child containers or
                        // documents, or when the item is being flattened into target.
                        if (itemOptions.DeployChildren || itemOptions.DeployDocuments || flatItem)
                        {
                            // The child target starts as the created container and is adjusted
                            // step by step below; later steps override earlier ones.
                            CompositeInfoItem currTarget = newCompositeItem;

                            if (flatten && flattenFiltered)
                                currTarget = target;

                            if (itemOptions.FlatDeploy && flatItem)
                                currTarget = target;

                            // Flat deployment into a site puts everything into the site's document
                            // library.
                            if (itemOptions.FlatDeploy && currTarget as SPS2003Site != null)
                                currTarget = GetSiteDocLib((SPS2003Site)currTarget);

                            CompositeInfoItem currDocTarget = currTarget;

                            // File children of a site go to its document library, while container
                            // children still go to the site itself.
                            if (currTarget is SPS2003Site)
                                currDocTarget = GetSiteDocLib((SPS2003Site)currTarget);

                            if (currDocTarget != null || currTarget != null)
                            {
                                // With flat deployment or no structure, every descendant is
                                // collected, so files from nested folders all deploy into one
                                // target; otherwise only direct children are collected.
                                IEnumerable<InfoItem> children;

                                // flatten - get direct children
                                // same site - must be direct children (even on migration)
                                // different sites - must deploy structure or flatten
                                if (itemOptions.FlatDeploy || !options.DeployStructure)
                                    children = compositeInfoItem.AllDescendants;
                                else
                                    children = compositeInfoItem.Children;

                                List<InfoItem> spRowList = new List<InfoItem>();
                                List<InfoItem> generalFileList = new List<InfoItem>();
                                foreach (InfoItem child in children)
                                {
                                    if (!child.IsFiltered && !child.IsBroken)
                                    {
                                        // Files need a document target and go to the batch list;
                                        // containers need a container target and are deployed
                                        // recursively. A child whose target is missing is skipped.
                                        if (!(child is CompositeInfoItem) && (itemOptions.DeployDocuments || flatItem) && currDocTarget != null)
                                            generalFileList.Add(child);
                                        else if (child is CompositeInfoItem && currTarget != null && (itemOptions.DeployChildren || flatItem))
                                            spRowList.Add(child);
                                    }
                                }
                                InfoItemCollection infoItemCollection = new InfoItemCollection(generalFileList);
                                // The handler keeps one batch deployer. The first non-empty batch
                                // creates it, and later batches, even empty ones, are appended to
                                // it.
                                if (_deployNonComposites != null)
                                {
                                    _deployNonComposites.AddNonCompositeItems(infoItemCollection,
                                        currDocTarget, options, itemOptions.FlatDeploy || flatItem, command, this);
                                }
                                else if (generalFileList.Count > 0)
                                {
                                    _deployNonComposites = new DeployAllNonComposites(infoItemCollection,
                                        currDocTarget, options, itemOptions.FlatDeploy || flatItem, ref filesTillNow, ref totalItems, command, this, _deployReport);
                                }

                                // Recursion happens only with structure and without flat
                                // deployment, because in the other cases AllDescendants already
                                // supplied the nested files. nameForNewItem is passed as null, so
                                // each child derives its own name.
                                if (options.DeployStructure && !itemOptions.FlatDeploy)
                                {

                                    foreach (CompositeInfoItem childItem in spRowList)
                                    {
                                        DeployItem(childItem, currTarget, options, itemOptions.FlatDeploy || flatItem, ref totalItems,
                                            ref filesTillNow, null);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }




        /// <summary>
        /// Copies the source item's custom views onto the new list, or onto target when the new
        /// container is not a list; one of the two must be an SPS2003BaseList for the cast. Returns
        /// early when CanDeployViewsFromSourceToTarget rejects the pair.
        /// </summary>
        private static void HandleViews(CompositeInfoItem target, InfoItem sourceItem, CompositeInfoItem newItem, DeployItemsOptions options)
        {
            if (!CanDeployViewsFromSourceToTarget(sourceItem, target, newItem))
                return;

            //Find source custom views
            SPHandlerViewCollection views = ConvertSourceViewsToSpViews(sourceItem);
            InfoItemPropertySet sourcePropertySet = GetSourceItemPropertySet(sourceItem);

            //Find target list to copy views to
            SPS2003BaseList targetList;
            if (newItem is SPS2003BaseList)
                targetList = (SPS2003BaseList)newItem;
            else
                targetList = (SPS2003BaseList)target;

            SPHandlerViewCollection targetListViews = targetList.Views;

            HandleViews handleViewsOption = Options.OptionHandleViews;
            try
            {
                // Custom lists whose content types include "Event" never get views copied. If
                // reading the template or the content types throws, the exception is ignored and
                // the configured option applies.
                if (targetList.ServerTemplate == (int)SPListTemplateType.GenericList) //CustomList(Generic List)
                {
                    if (targetList.ContentTypeOrder.Contains("Event"))
                        handleViewsOption = Talnelio.Common.HandleViews.DoNotMigrate;
                }
            }
            catch (Exception)
            {

            }

            ListHandleViews targetHandleViewsOption;
            // Maps the user option: DoNotMigrate skips views, and Replace merges them with the
            // existing ones. Any other value replaces the target's collection with the source
            // views.
            switch (handleViewsOption)
            {
                case Talnelio.Common.HandleViews.DoNotMigrate:
                    targetHandleViewsOption = ListHandleViews.SkipViews;
                    break;
                case Talnelio.Common.HandleViews.Replace:
                    targetHandleViewsOption = ListHandleViews.MergeViews;
                    break;
                default:
                    targetHandleViewsOption = ListHandleViews.AddNewViews;
                    break;
            }

            if (targetHandleViewsOption == ListHandleViews.SkipViews)
                return;

            // In merge mode, a source view is added only when no similar view already exists. For
            // example, target views "All Items" and "Mine" merged with source views "All Items"
            // and "Recent" end up as three views. With no existing views, the source collection is
            // used as is.
            if (targetHandleViewsOption == ListHandleViews.MergeViews)
            {
                if ((targetListViews == null) || (targetListViews.Count == 0))
                {
                    // There are no original views, so add every source custom view
                    targetListViews = views;
                }
                else
                {
                    foreach (SPHandlerView view in views)
                    {
                        if (!(targetListViews.ContainsSimilar(view)))
                            targetListViews.Add(view);
                    }
                }
            }
            else if (targetHandleViewsOption == ListHandleViews.AddNewViews)
            {
                // Add every source custom view
                targetListViews = views;
            }

            // Field names in the views are rewritten from source to target names using the two
            // property sets, before the views are stored on the list.
            ReplaceFieldNamesWithNewFieldNames(targetListViews, options, targetList.ChildrenPropertySet, sourcePropertySet);
            targetList.Views = targetListViews;
            targetList.HandleViewsOption = targetHandleViewsOption;

            // The command is built from the list after Views and HandleViewsOption are set on it,
            // and runs at once.
            AddViewsToListCommand c = new AddViewsToListCommand(targetList, sourceItem);
            c.Execute();
        }

        /// <summary>
        /// Returns the property set describing the source item's fields, or null when none applies.
        /// SharePoint-row sources use the children property set of the parent list, which requires
        /// the item to be an SPS2003Folder. SPSite stores use the first children property set of an
        /// XML folder, and null for an XML root folder. Other stores return null.
        /// </summary>
        private static InfoItemPropertySet GetSourceItemPropertySet(InfoItem sourceItem)
        {
            InfoItemPropertySet sourcePropertySet = null;
            InfoStoreGenericType genericType = InfoStoreUtility.GetInfoStoreGenericType(sourceItem.InfoStore);

            if (genericType == InfoStoreGenericType.SPRow)
            {
                sourcePropertySet = (sourceItem as SPS2003Folder).GetParentList().ChildrenPropertySet;
            }
            else if (sourceItem.InfoStore.InfoStoreType == InfoStoreType.SPSite)
            {
                if (sourceItem is XmlRootFolder)
                    sourcePropertySet = null;
                else
                    sourcePropertySet = ((XmlFolder)sourceItem).ChildrenPropertySets[0];
            }

            return sourcePropertySet;
        }

       
    }
}

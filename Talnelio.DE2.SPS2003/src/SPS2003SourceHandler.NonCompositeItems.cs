/*
 * Deploys a batch of non-composite items into a composite target, optionally placing each item in
 * a subfolder chosen by a folder-hierarchy property value. AddNonCompositeItems groups the items
 * by resolved target, fills the shared per-target name tables through UpdateDictionaries, and then
 * runs DeployItems for each group, either inline or on the thread pool. Each group is signalled
 * complete through an AutoResetEvent. DeployItems settles each item's final name and checks it
 * against the duplicate tables, applies the existing-item rules, and deploys. After the loop it
 * removes executed delete commands for incremental modes and creates lookup columns for mapped
 * properties. The name and target dictionaries are shared across worker threads and are accessed
 * under locks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Talnelio.Common;
using System.Windows.Forms;
using Talnelio.Common.Collection;
using Talnelio.Common.Commands;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Reports;
using Talnelio.DE2.FileSystem;
using Talnelio.DE2.SPS2003.Helper_classes;
using Talnelio.DE2.SPS2003.MetaData;
using Talnelio.DE2.XmlStore;
using Talnelio.SPOMigrationPackage;
using System.Xml.Linq;
using Group = Microsoft.SharePoint.Client.Group;

namespace Talnelio.DE2.SPS2003
{
    public partial class SPS2003SourceHandler : InfoStoreSourceHandler, IInfoStoreSourceHandlerDownloader
    {
        /// <summary>
        /// The deploy all non composites class handles the deployment of items to target
        /// Each group of items with the same parent set in the target ("target") is deployed in a separate thread
        /// </summary>
        public partial class DeployAllNonComposites
        {
            /// <summary>
            /// Returns at once for an empty collection. Otherwise every item is assigned to a
            /// target, which is the given target unless a usable folder name resolves to another
            /// composite. Items are then deployed group by group. When options.DeployStructure is
            /// false the groups run one after another on the calling thread. Otherwise each group
            /// is queued to the thread pool and its handle is recorded in _deployments.
            /// </summary>
            public void AddNonCompositeItems(InfoItemCollection items, CompositeInfoItem target, DeployItemsOptions options, bool flatDeploy, Command command, SPS2003SourceHandler handler)
            {
                //Group the items by folder they are written into. 
                //Using a dictionary cause to we might come across the same folder twice
                //Create the folders if they doe not exist
                if (items.Count == 0)
                    return;
                // Maps each resolved target to the list of items that will be deployed into it, so
                // each folder gets exactly one DeployItems call.
                var itemsToDeployAndTarget = new OneToListMap<CompositeInfoItem, InfoItem>();
                // Keyed by the exact folder-name string, which is case-sensitive with the default
                // comparer. It prevents GetTargetForItem from being called again for a folder name
                // already resolved in this batch.
                var folderCache = new Dictionary<string, CompositeInfoItem>();
                foreach (InfoItem item in items)
                {
                    // The default target. It is kept when there is no hierarchy property, the
                    // value is null or empty, or the name is rejected as too long.
                    CompositeInfoItem currentTarget = target;

                    if (options.FolderHierarchyProperty != null)
                    {
                        // when each item deployed into different target folder
                        object folderName = ItemValueForAnyOf(item, options.FolderHierarchyProperty);
                        if (folderName != null)
                        {
                            string folderNameString = folderName.ToString();
                            if (string.IsNullOrEmpty(folderNameString))
                            {
                                // An empty name only logs at verbose level. The item stays under
                                // target and no report entry is written.
                                Log.WriteLine(LogLevel.Verbose, this, "Deploy item - can not put item '{0}' under folder... no folder name, putting it under parent", item.Url);
                            }
                            else if (folderNameString.Length > 128)
                            {
                                // Names over 128 characters, for example a 129-character value,
                                // are not created as folders. The item falls back to target and a
                                // warning is added to the deploy report.
                                Log.WriteLine(LogLevel.Verbose, this, "Deploy item - can not put item '{0}' under folder '{1}'... folder name is too long and will not be created, deploying item under '{2}'", item.DisplayName, folderNameString, target.Url);
                                _deployReport.AddItem(item, null, target, false, DeploymentErrorLevel.Warning, string.Format("Deploy item - can not put item '{0}' under folder '{1}'... folder name is too long and will not be created, deploying item under '{2}'", item.DisplayName, folderNameString, target.Url));
                            }
                            else //set target to be the folder
                            {
                                CompositeInfoItem folderTarget;
                                // A cache hit reuses the folder resolved for an earlier item with
                                // the same name.
                                if (folderCache.TryGetValue(folderNameString, out folderTarget))
                                    currentTarget = folderTarget;
                                else
                                {
                                    // When no folder is resolved, the item falls back to target
                                    // and nothing is cached. A later item with the same name will
                                    // call GetTargetForItem again.
                                    currentTarget = GetTargetForItem(folderNameString, target);
                                    if (currentTarget == null)
                                    {
                                        currentTarget = target;
                                    }
                                    else
                                    {
                                        folderCache.Add(folderNameString, currentTarget);
                                    }
                                }
                            }
                        }
                    }
                    // An item is added to a group only when its resolved target is non-null.
                    if (currentTarget != null)
                        itemsToDeployAndTarget.AddValue(currentTarget, item);

                }

                // Set only once, from the first item's store type, and then kept for later
                // batches. It must be assigned before UpdateDictionaries runs below, because that
                // method passes it to MigrationDataHelper. FirstOrDefault cannot return null here
                // since the collection was checked to be non-empty.
                if (string.IsNullOrEmpty(_deploymentItemFetchingKey))
                {
                    _deploymentItemFetchingKey = items.FirstOrDefault().InfoStore.InfoStoreType.ToString();
                }
                //Create a thread for each location
                foreach (var pair in itemsToDeployAndTarget)
                {
                    var currentTarget = pair.Key;
                    IList<InfoItem> itemsToDeploy = pair.Value;
                    // Items in a group are deployed in ascending order of their "ID" property
                    // values. A copy is made so the ordered list belongs to this group alone.
                    itemsToDeploy = itemsToDeploy.OrderBy(r => r.Properties["ID"]).ToList();
                    // Runs on the calling thread before any deployment of this group starts. This
                    // way the used-name and existing-item tables for the target are filled before
                    // DeployItems reads them.
                    UpdateDictionaries(currentTarget);
                    // One handle per group. DeployItems sets it in its finally block, so it is
                    // signalled even when deployment fails.
                    var handle = new AutoResetEvent(false);
                    if (!options.DeployStructure)
                    {
                        // Synchronous path. The handle is not added to _deployments and is set
                        // before this call returns.
                        DeployItems(itemsToDeploy, currentTarget, options, flatDeploy, command, handler, handle);
                    }
                    else
                    {
                        // Registered before queuing so the handle is already in _deployments when
                        // the worker can start.
                        _deployments.Add(handle);
                        // The lambda captures itemsToDeploy and currentTarget, which are declared
                        // inside the loop body. Each queued work item therefore deploys its own
                        // group and target.
                        ThreadPool.QueueUserWorkItem(a =>
                        {
                            DeployItems(itemsToDeploy, currentTarget, options, flatDeploy, command, handler, handle);
                        }, null);
                    }
                }
            }

            /// <summary>
            /// Add the folders with their names to the global
            /// table for all the names that are used.
            /// </summary>
            private void UpdateDictionaries(CompositeInfoItem target)
            {
                // The check below treats the presence of the lower-cased URL in the used-names map
                // as "target already processed". Only the first call per target fills the tables.
                // When the key is absent, a fresh case-insensitive name-to-item dictionary is
                // created for it.
                lock (_compositeTargetToListOfItemNamesUsed)
                {
                    var cacheKey = target.Url.ToLower();
                    if (!_compositeTargetToListOfItemNamesUsed.ContainsKey(cacheKey))
                        _compositeTargetToDictionaryOfItems[cacheKey] = new Dictionary<string, InfoItem>(StringComparer.InvariantCultureIgnoreCase);
                    else
                        return;
                    // Folders whose parent list is not a document library, discussion board,
                    // generic list or issue list are treated as custom lists. Their children are
                    // indexed by DisplayName instead of Name. Targets that are not SPS2003Folder
                    // always use Name.
                    bool isCustomList = false;
                    if (target is SPS2003Folder)
                    {
                        SPS2003BaseList parentList = ((SPS2003Folder)target).GetParentList();
                        if (parentList.BaseType != (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary && parentList.BaseType != (int)Talnelio.Common.SPS2003Handler.SPBaseType.DiscussionBoard && parentList.BaseType != (int)Talnelio.Common.SPS2003Handler.SPBaseType.GenericList && parentList.BaseType != (int)Talnelio.Common.SPS2003Handler.SPBaseType.Issue)
                        {
                            isCustomList = true;
                        }
                    }
                    var itemsInTarget = target.Children;
                    int count = itemsInTarget.Count;
                    for (var i = 0; i < count; i++)
                    {
                        InfoItem currentItem = itemsInTarget[i];
                        // Composite children are skipped unless their exact runtime type is
                        // SPS2003Folder, so subclasses of it are skipped too. Deleted children are
                        // also ignored.
                        if (currentItem is CompositeInfoItem && currentItem.GetType() != typeof(SPS2003Folder))
                            continue;
                        if (currentItem.IsDeleted)
                            continue;
                        string name = isCustomList ? itemsInTarget[i].DisplayName : itemsInTarget[i].Name;
                        // Every name is recorded lower-cased in the used-names map. The item
                        // dictionary keeps only the first child seen for each name.
                        _compositeTargetToListOfItemNamesUsed.AddValue(cacheKey, name.ToLower());
                        if (!_compositeTargetToDictionaryOfItems[cacheKey].ContainsKey(name.ToLower()))
                            _compositeTargetToDictionaryOfItems[cacheKey].Add(name.ToLower(), itemsInTarget[i]);
                    }
                    // Migration-database names are added only when the target was deployed in a
                    // previous migration. In addition, either the ignore-migration-DB option must
                    // be off or delta migration must be on.
                    bool itemWasDeployedInPreviousMigration = ((SPS2003InfoStore)target.InfoStore).ExistsInSPS2003(target);
                    if ((!Options.OptionIgnoreMigrationDBDuringDeployment || Options.OptionDeployAsDeltaMigration) && itemWasDeployedInPreviousMigration)
                    {
                        try
                        {
                            // The as-cast yields null for targets that are not SPS2003Folder. The
                            // resulting exception is handled by the catch below, so only folder
                            // targets get migration data.
                            var currentParentListId = (target as SPS2003Folder).GetParentList().Guid;
                            Log.WriteLine(LogLevel.Verbose, this, "SPS2003SourceHandle - UpdateDictionaries : Fetching data from Migration Database.");

                            //Store the items from Migration Database corresponding to the "target".
                            var item_URLs_from_migrationDB = new MigrationDataHelper(_deploymentItemFetchingKey, cacheKey, currentParentListId.ToString(), target.InfoStore.InfoStoreType == InfoStoreType.SPS2013, (target as SPS2003Folder).InfoStore.NetworkConfiguration._sps2003NetworkConfiguration);
                            item_URLs_from_migrationDB.FetchTargetURLs();
                            // Kept per lower-cased target URL so other members can look up the
                            // previously migrated URLs for this target.
                            _lrsDataHelperForCompositeAndNonCompositeCollection[cacheKey] = item_URLs_from_migrationDB;

                            //Update the list of item names used in target so that we don't have conflict during incremental deployment with incremental db enabled.
                            foreach (var itemName in item_URLs_from_migrationDB.GetNames())
                            {
                                // Names of items migrated earlier are reserved as used, so newly
                                // deployed items do not take names already present from a previous
                                // run.
                                _compositeTargetToListOfItemNamesUsed.AddValue(cacheKey, itemName.ToLower());
                            }

                            Log.WriteLine(LogLevel.Verbose, this, "SPS2003SourceHandle - UpdateDictionaries: Successfully collected data from Migration Database.");
                        }
                        catch (Exception ex)
                        {
                            // A failed database fetch is only logged at verbose level. The tables
                            // built from the target's children stay in place.
                            Log.WriteLine(LogLevel.Verbose, this, "SPS2003SourceHandle - UpdateDictionaries : Problem Fetching data from Migration Database.", ex.ToString());
                        }

                    }

                }
            }

            /// <summary>
            /// Records newTargetItem under its Name in the item dictionary for target. The outer
            /// lookup uses target.Url unchanged and throws if no entry exists under that exact key.
            /// The inner name comparison is case-insensitive, and an existing entry is replaced.
            /// </summary>
            public void UpdateCompositeTargetToDictionaryOfItems(InfoItem newTargetItem, InfoItem target)
            {
                lock (lockVariable)
                {
                    _compositeTargetToDictionaryOfItems[target.Url][newTargetItem.Name] = newTargetItem;
                }
            }

            /// <summary>
            /// Deploys one group into target. It runs on the caller's thread or a pool thread, and
            /// the same instance and tables are shared with other groups running at the same time.
            /// Per-item exceptions are logged and the loop moves on to the next item. An exception
            /// outside the item loop stops the remaining items and is reported as an error.
            /// waitHandle is always set at the end.
            /// </summary>
            private void DeployItems(IList<InfoItem> items, CompositeInfoItem target, DeployItemsOptions options, bool flatDeploy, Command command, SPS2003SourceHandler handler, EventWaitHandle waitHandle)
            {
                try
                {
                    // Ties the command to whichever thread runs this method, which may be a pool
                    // thread, before any work is done.
                    command.AssociateCommandToThread(Thread.CurrentThread);

                    // Survey lists need at least one question for their items to be committed. The
                    // check runs unless the deploy source is in an SPS2013Online store. A missing
                    // question only adds a warning and deployment continues.
                    if ((target is SPS2003List) && ((SPS2003List)target).BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.Survey)
                    {
                        if (target.DeploySource == null ||
                            (target.DeploySource.InfoStore != null && target.DeploySource.InfoStore.InfoStoreType != InfoStoreType.SPS2013Online))
                        {
                            bool containsQuestion = false;
                            // Only the first children property set is examined. A property counts
                            // as a question when it is an SPS2003InfoItemProperty flagged
                            // IsSurveyQuestion.
                            foreach (var property in target.ChildrenPropertySets[0])
                            {
                                if (property is SPS2003InfoItemProperty && ((SPS2003InfoItemProperty)property).IsSurveyQuestion)
                                {
                                    containsQuestion = true;
                                    break;
                                }
                            }
                            if (containsQuestion == false)
                            {
                                // Added in order to catch the error when committing the surveys that doesn't contain question.
                                handler.AddDeployReportEntry(null, null, target, false,
                                       DeploymentErrorLevel.Warning, string.Format("Items deployed in survey '{0}' cannot be committed as it does not contain any question. Add survey questions appearing as missing properties to fix this issue.", target.Url));
                            }
                        }
                    }

                    // Counter passed by reference to GetItemName for every item of the group, so
                    // its value carries over from one item to the next.
                    int i = 0;
                    //Deploy the items into the selected locations
                    for (int ii = 0; ii < items.Count; ii++)
                    {
                        InfoItem item = items[ii];
                        try
                        {
                            // The final name starts from GetItemName and is then adjusted for
                            // blocked extensions. The checks below all compare this adjusted name.
                            String alt = AppendAlternativeExtensionToBlockedExtension(target, GetItemName(target, item, ref i));

                            // On SPS2013 targets, trailing dots are removed from data item names,
                            // so "report." becomes "report".
                            if (item.IsDataItem && target.InfoStore.InfoStoreType == InfoStoreType.SPS2013)
                                alt = alt.TrimEnd('.');

                            #region Check if item is file or forder

                            // Data items, and items going into a generic list or a folder of one,
                            // are always truncated. The limit is the custom-list item length
                            // option, capped by the store. For example, an option of 255 with a
                            // store limit of 128 gives 128.
                            if (item.IsDataItem || (target is SPS2003List && ((SPS2003List)target).BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.GenericList)
                                || (target is SPS2003Folder && ((SPS2003Folder)target).GetParentList().BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.GenericList))
                            {
                                //Check item allowed length or/and not to much nested
                                int maxLength = Options.OptionsMaxCustomListItemLength;
                                int storeAllowedItemLength = target.InfoStore.GetValidFileFolderNameLength(maxLength);
                                if (maxLength > storeAllowedItemLength)
                                    maxLength = storeAllowedItemLength;
                                alt = FileUtil.TruncateItem(alt, item.IsDataItem, maxLength);
                            }
                            else if (Options.OptionAutoTruncateLongFiles && (target.Url.Length + alt.Length > target.InfoStore.GetMaxAllowedUrlLength(true) || !Options.IsProblematicOnly))
                            {
                                // Other items are truncated only with auto-truncate on, and only
                                // when the URL would be too long or IsProblematicOnly is false.
                                // For example, a 300-character target URL plus a 120-character
                                // name gives 420. If the store maximum is 400, that exceeds it and
                                // the name is cut to the file/folder limit.
                                int maxLength = Options.OptionMaxFileOrFolderNameLength;   //target.Url.Length + alt.Length could be 401
                                int storeAllowedItemLength = target.InfoStore.GetValidFileFolderNameLength(maxLength);
                                if (maxLength > storeAllowedItemLength)
                                    maxLength = storeAllowedItemLength;
                                alt = FileUtil.TruncateFilename(alt, maxLength, false);
                            }
                            #endregion
                            // With Overwrite and name-based duplicate checks, the first item to
                            // claim a lower-cased name in a lower-cased target wins across all
                            // threads. A later "A.doc" after "a.doc" in the same folder is
                            // reported and skipped.
                            if (options.HandleExisting == DeployItemsOptions.ExistingItemsHandling.Overwrite && handler._targetFieldToCheckForDuplicates == "Name" && handler._sourceFieldToCheckForDuplicates == "Name")
                            {
                                lock (_compositeTargetToListOfItemsBeingCreated)
                                {
                                    string cacheKey = target.Url.ToLower();
                                    string itemName = alt.ToLower();
                                    if (_compositeTargetToListOfItemsBeingCreated.ContainsPair(cacheKey, itemName))
                                    {
                                        handler.AddDeployReportEntry(null, item, target, false, DeploymentErrorLevel.Warning,
                                            string.Format("Several files with the same name were deployed into the same container - only first one was deployed"));
                                        handler.FailedFiles.Add(
                                            String.Format(
                                                "Warning: {0} was skipped: Several files with the same name were deployed into the same container", item.Url));

                                        continue;
                                    }
                                    _compositeTargetToListOfItemsBeingCreated.AddValue(cacheKey, itemName);
                                }
                            }
                            if ((options.HandleExisting == DeployItemsOptions.ExistingItemsHandling.IncrementalMigration ||
                                options.HandleExisting == DeployItemsOptions.ExistingItemsHandling.IncrementalMigrationAddVersion ||
                                options.HandleExisting == DeployItemsOptions.ExistingItemsHandling.IncrementalMigrationUpdateProperties)
                                )

                            {
                                // For incremental modes the same reservation is made, but a name
                                // already reserved does not block the source URL that reserved it.
                                // This is tracked by the name-to-source-URL map, which is keyed by
                                // name only and not by target. The two locks are always taken in
                                // this order.
                                if (handler._targetFieldToCheckForDuplicates == "Name" && handler._sourceFieldToCheckForDuplicates == "Name")
                                {
                                    lock (_compositeTargetToListOfItemsBeingCreated)
                                        lock (_compositeTargetToListOfItemsBeingDeployed)
                                        {
                                            string cacheKey = target.Url.ToLower();
                                            string itemName = alt.ToLower();
                                            if ((_compositeTargetToListOfItemsBeingCreated.ContainsPair(cacheKey, itemName)) && !(_compositeTargetToListOfItemsBeingDeployed.ContainsPair(itemName, item.Url)))
                                            {
                                                handler.AddDeployReportEntry(null, item, target, false, DeploymentErrorLevel.Warning,
                                                    string.Format("Several files with the same name were deployed into the same container - only first one was deployed"));
                                                handler.FailedFiles.Add(
                                                    String.Format(
                                                        "Warning: {0} was skipped: Several files with the same name were deployed into the same container", item.Url));

                                                continue;
                                            }
                                            _compositeTargetToListOfItemsBeingDeployed.AddValue(itemName, item.Url);
                                            _compositeTargetToListOfItemsBeingCreated.AddValue(cacheKey, itemName);
                                        }
                                }
                            }

                            InfoItem foundItem = null;
                            // The name is adjusted against reserved names before
                            // HandleExistingItem. That call may change alt again and sets
                            // foundItem when a matching item exists in the target. A false result
                            // means the item must not be deployed.
                            alt = GetValidReserveName(alt, item, target);
                            if (!HandleExistingItem(handler, target, options,
                                                    ref alt, item, ref foundItem))
                            {
                                //If we didnt migrate because we didnt want to see the item was not overwritten
                                handler.AddDeployReportEntry(null, item, target, true, DeploymentErrorLevel.Warning,
                                                             string.Format(
                                                                 "Item was skipped according to deploy options - another file with the same value in '{0}' already exist",
                                                                 handler._sourceFieldToCheckForDuplicates));
                                handler.FailedFiles.Add(
                                    String.Format("Warning: {0} was skipped: Another file with the same name already exist", item.Url));
                                continue;
                            }
                            //If due to the options used the item already existed and was not to be replaced then make sure we don't migrate it
                            if (options.HandleExisting >= DeployItemsOptions.ExistingItemsHandling.IncrementalMigration && foundItem == null && Options.OptionIncrementalSkipNewItems)
                            {
                                handler.AddDeployReportEntry(null, item, target, true,
                                                                 DeploymentErrorLevel.Warning,
                                                                 string.Format(
                                                                     "New Item was skipped according to deploy options - Incremental migration with skip new items checked"));
                                handler.FailedFiles.Add(
                                    string.Format("Warning: New Item '{0}' was skipped according to deploy options - Incremental migration with skip new items checked", item.Url));
                                continue;
                            }
                            // Incremental migration , just update properties in case of item exists.
                            if (options.HandleExisting == DeployItemsOptions.ExistingItemsHandling.IncrementalMigrationUpdateProperties && foundItem != null)
                            {
                                var propertyMapping = foundItem.InfoStore.CreateDefaultPropertyMapping(item.PropertySet, foundItem.PropertySet);

                                // With approved-only deployment, an item without an approved
                                // version is skipped silently, with no report entry.
                                if (options.DeployOnlyApprovedVersions == true)
                                {
                                    bool hasApprovedVersion = target.InfoStore.IsApprovedVersion(item);
                                    if (hasApprovedVersion == false)
                                    {
                                        continue;
                                    }
                                }

                                foreach (PropertyPair pair in propertyMapping.Pairs)
                                {
                                    // Only target properties that can take, change or add values
                                    // are written.
                                    if (pair.Target.CanAddValues || pair.Target.CanBeModified || pair.Target.CanChangeValue)
                                    {
                                        // When the target property has no entry, FirstOrDefault
                                        // returns a default pair with a null Key. The property is
                                        // then taken from foundItem's property set and added with
                                        // a null value, so SetPropertyValueIncremental always has
                                        // an entry to write into.
                                        var targetProp = foundItem.Properties.FirstOrDefault(x => x.Key == pair.Target);
                                        var targetPropKey = targetProp.Key;
                                        var targetPropValue = targetProp.Value;
                                        if (targetPropKey == null)       
                                        {
                                            targetPropKey = foundItem.PropertySet.Properties.First(x => x.Equals(pair.Target));
                                            foundItem.Properties.Add(targetPropKey, null);
                                        }

                                        // The source pair may also be the default with a null key
                                        // when the source item lacks the property. It is passed on
                                        // unchanged.
                                        var sourceProp = item.Properties.FirstOrDefault(x => x.Key == pair.Source);
                                        SetPropertyValueIncremental(sourceProp.Key, sourceProp.Value, targetPropKey, foundItem);
                                    }
                                }
                                //Handle any updates to file properties (file type field values)
                                UpdateSPS2003FilePropertiesCommand command1 = new UpdateSPS2003FilePropertiesCommand(
                                    foundItem as SPS2003File);
                                // Applies file-type field changes to the existing item after its
                                // property values have been set.
                                command1.Execute();
                                // Security is copied from the source to the existing item unless
                                // the option to skip security for existing items is set.
                                if (Options.OptionIncrementalSkipSecurityForExistingItems == false)
                                    handler.AddTargetSource(foundItem, item);
                                continue;
                            }
                            // Security-only mode just links an existing item to its source for
                            // security processing. New items fall through and are deployed
                            // normally.
                            if (options.HandleExisting == DeployItemsOptions.ExistingItemsHandling.IncrementalMigrationSecurityOnly && foundItem != null)
                            {
                                handler.AddTargetSource(foundItem, item);
                                continue;
                            }
                            // When a replacement is deployed over an existing item, it keeps that
                            // item's unique id. If the existing id is empty, a new GUID is
                            // assigned.
                            if (foundItem != null)
                            {
                                var id = foundItem.InfoItemUniqueId;
                                if (string.IsNullOrEmpty(id))
                                {
                                    Log.WriteLine(LogName, "Existing item {0} was found but the unique id was empty. Setting new ID.", foundItem.Url);
                                    item.InfoItemUniqueId = Guid.NewGuid().ToString();
                                }
                                else
                                {
                                    item.InfoItemUniqueId = id;
                                }
                                //Delete the existing item
                                new DeleteItemCommand(foundItem);
                                // The new item takes over the existing item's delete-before-commit
                                // flag.
                                item.ExecuteDeleteBeforeCommit = foundItem.ExecuteDeleteBeforeCommit;
                                // In every mode except Overwrite, the new item also carries the
                                // existing item's ID.
                                if (options.HandleExisting != DeployItemsOptions.ExistingItemsHandling.Overwrite)
                                {
                                    item.ExistingItemID = foundItem.ExistingItemID;
                                }
                            }
                            else
                            {
                                // A new item gets a fresh unique id, and ExistingItemID is set to
                                // -1 because there is no existing item.
                                item.InfoItemUniqueId = Guid.NewGuid().ToString();
                                item.ExistingItemID = -1;
                            }
                            // _totalItems and _fileSoFar are instance fields passed by reference,
                            // so every group updates the same counters.
                            handler.DeployItem(item, target, options, flatDeploy, ref _totalItems, ref _fileSoFar, alt, foundItem);
                            handler.RaiseItemDeployed(item, _totalItems);

                            // In case of incremental migration clean up the collection for each item after deployment.
                            if (options.HandleExisting == DeployItemsOptions.ExistingItemsHandling.Overwrite && options.ItemVersionsOption == DeployItemsOptions.ItemVersionsDeployment.ModifiedDate)
                                _compositeTargetToDictionaryOfItems[target.Url].Remove(alt);
                        }
                        catch (Exception ex)
                        {
                            // Per-item failures are only logged. No report entry is added and the
                            // next item is processed.
                            Log.WriteLine(LogName, "Failed while deploying item: '{0}' to the target '{1}' ", item.Url, target.Url, ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached only for failures outside the per-item handler, such as in the
                    // survey check. The remaining items of the group are not deployed and an error
                    // entry is reported.
                    Log.WriteLine(LogName, "Failed while deploying items to the target '{0}' ", target.Url, ex);
                    string message = string.Format("Item(s) were not deployed to '{0}': {1} ",
                                                    target.Url, ex.Message);
                    handler.AddDeployReportEntry(null, null, target, false, DeploymentErrorLevel.Error, message);
                    lock (handler.FailedFiles)
                    {
                        handler.FailedFiles.Add(
                            string.Format("Error: Item(s) were not deployed to '{0}': {1} ",
                                          target.Url, ex.Message));
                    }
                }

                //Clean up Delete Requests since we have successfully complete it.                             
                if (options.HandleExisting >= DeployItemsOptions.ExistingItemsHandling.IncrementalMigration)
                {
                    // For incremental modes, executed commands described as "Delete item" and
                    // marked for manual removal are removed one at a time. Any is evaluated again
                    // after each removal. A failed removal breaks the loop, because the same
                    // command would otherwise be found again. Exceptions from the scan itself are
                    // swallowed by the outer catch.
                    var commands = target.InfoStore.ExecutedCommands;
                    try
                    {
                        while (
                                commands.Any(
                                    x =>
                                    x.Description == "Delete item" && ((IPersistentCommand)x).ManuallyRemoveCommand)
                            )
                        {
                            try
                            {
                                var deleteCommand = commands.First(x =>
                                                             x.Description == "Delete item" &&
                                                             ((IPersistentCommand)x).ManuallyRemoveCommand);
                                target.InfoStore.RemoveCommandExecuted((IPersistentCommand)deleteCommand);

                            }

                            catch (Exception ex)
                            {
                                Log.WriteLine(LogName, "Failed while removing executed delete commands for the target '{0}' ", target.Url, ex);
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
                try
                {
                // Lookup columns are handled only when mappings exist. The target set of the first
                // mapping is used, and target is treated as a folder to find its parent list.
                // Failures here are logged and do not stop the handle from being set.
                if (options.Mappings.Count() != 0)
                {
                    SPS2003BaseList parentList = (target as SPS2003Folder).GetParentList();
                    var acl = options.Mappings.First().TargetSet;
                    var itemsAddLookup = new List<InfoItemProperty>();
                    Guid g = parentList.Guid;
                    var genericCmds = target.InfoStore.GetSpecificCommand<CreateLookupPropertyCommand>();

                    // When a lookup command already exists for this parent list, lookup and URL
                    // lookup properties that are not internal are added to it. Properties whose
                    // name is already in that command are skipped.
                    if (genericCmds.Any(x => object.Equals(x.ParentListId, parentList.Guid)))
                    {
                        CreateLookupPropertyCommand lookupcommand = genericCmds.Where(x => object.Equals(x.ParentListId, parentList.Guid)).FirstOrDefault();
                        foreach (InfoItemProperty targetProp in acl)
                        {
                            if ((targetProp.PropertyType == PropertyType.Lookup || targetProp.PropertyType == PropertyType.UrlLookup))
                            {
                                if (lookupcommand.InfoItemProperties.Any(x => x.Name == targetProp.Name))
                                {
                                    continue;
                                }
                                if (!targetProp.IsInternalLookupProperty)
                                {
                                    lookupcommand.InfoItemProperties.Add(targetProp);
                                    itemsAddLookup.Add(targetProp);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Otherwise lookup properties are collected for a new command. Properties
                        // are skipped when their SPID is set to anything other than the string
                        // form of Guid.Empty, and internal lookup properties are excluded too.
                        foreach (InfoItemProperty targetProp in acl)
                        {
                            if ((targetProp.PropertyType == PropertyType.Lookup || targetProp.PropertyType == PropertyType.UrlLookup))
                            {
                                SPS2003InfoItemProperty spprop = (targetProp as SPS2003InfoItemProperty);
                                if (!string.IsNullOrEmpty(spprop.SPID))
                                {
                                    if (spprop.SPID != Guid.Empty.ToString())
                                    {
                                        continue;
                                    }
                                }
                                if (!targetProp.IsInternalLookupProperty)
                                {
                                    itemsAddLookup.Add(targetProp);
                                }
                            }
                        }
                        if (itemsAddLookup.Count != 0)
                        {
                            // Created only when something was collected. It is parented to the
                            // thread's current command and executed immediately.
                            Command createHiddenLookupListCommand = new CreateLookupPropertyCommand(parentList, itemsAddLookup);
                            createHiddenLookupListCommand.Parent = CommandManager.ThreadCommand;
                            createHiddenLookupListCommand.Execute();
                        }
                    }

                }

                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogName, "Failed while creating lookup columns for the target '{0}' ", target.Url, ex);
                }
                finally
                {
                    // Set in finally so that anything waiting on this group's handle is released
                    // whatever happened above.
                    waitHandle.Set();
                }
            }

         
        }
    }
}

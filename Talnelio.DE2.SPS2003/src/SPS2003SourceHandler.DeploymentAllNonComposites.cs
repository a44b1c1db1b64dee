/*
 * Splits a batch of non-composite items into groups by destination folder and deploys each group
 * on a thread-pool thread. When a folder hierarchy property is set, each item's value for it names
 * a subfolder of the target. That subfolder is reused from the target's children or created
 * through CreateSPS2003FolderCommand, and unusable names fall back to the target itself. Each
 * group is sorted by ID, gets its own AutoResetEvent in _deployments and is queued to DeployItems.
 * The constructor returns without waiting on those handles.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using HtmlAgilityPack;
using Talnelio.Common;
using Talnelio.Common.Collection;
using Talnelio.Common.Commands;
using Talnelio.Common.LinkResolver;
using Talnelio.Common.SPHandlerBase;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Reports;
using Talnelio.DE2.FileSystem;
using Talnelio.DE2.SPS2003.Commands;
using Talnelio.DE2.SPS2003.Helper_classes;
using Talnelio.DE2.SPS2003.MetaData;
using Talnelio.DE2.XmlStore;

namespace Talnelio.DE2.SPS2003
{
    public partial class SPS2003SourceHandler : InfoStoreSourceHandler, IInfoStoreSourceHandlerDownloader
    {
        public partial class DeployAllNonComposites
        {
            private int _fileSoFar;
            private int _totalItems;
            private readonly DeploymentReport _deployReport;
            private object lockVariable = new object();
            /// <summary>
            /// filesTillNow and totalItems are passed by ref but only read: their values are copied
            /// into fields and never written back.
            /// </summary>
            public DeployAllNonComposites(IEnumerable<InfoItem> items, CompositeInfoItem target, DeployItemsOptions options, bool flatDeploy, ref int filesTillNow, ref int totalItems, Command command, SPS2003SourceHandler handler, DeploymentReport deployReport)
            {
                _deployReport = deployReport;
                _fileSoFar = filesTillNow;
                _totalItems = totalItems;
                OneToListMap<CompositeInfoItem, InfoItem> itemsToDeployByTarget = new OneToListMap<CompositeInfoItem, InfoItem>();

                Dictionary<string, CompositeInfoItem> itemDestinationByName = new Dictionary<string, CompositeInfoItem>();

                if (options.FolderHierarchyProperty != null) // Need to create folders 
                {

                    // Items are walked one by one, and itemDestinationByName, a plain Dictionary,
                    // makes each folder value resolve once and be reused afterwards.
                    foreach (InfoItem item in items) // do not do parallel please.
                    {
                        CompositeInfoItem destinationFolder = target;
                        // The first property in the option's list that has a non-null value on the
                        // item decides the folder.
                        object itemValue = ItemValueForAnyOf(item, options.FolderHierarchyProperty);
                        if (itemValue != null)
                        {

                            string hierarchyPropertyValue = itemValue.ToString();
                            if (string.IsNullOrEmpty(hierarchyPropertyValue))
                            {
                                Log.WriteLine(LogLevel.Warning, this, "Deploy item - can not put item '{0}' under folder... no folder name, putting it under parent", item.Url);
                            }
                            else
                            {
                                // A value over 128 characters is not used as a folder. The item is
                                // reported as a critical error yet still grouped under the target.
                                if (hierarchyPropertyValue.Length > 128)
                                {
                                    Log.WriteLine(LogLevel.Warning, this, "Deploy item - can not put item '{0}' under folder '{1}'... folder name is too long and will not be created, deploying item under '{2}'", item.DisplayName, hierarchyPropertyValue, destinationFolder.Url);
                                    _deployReport.AddItem(item, null, target, false, DeploymentErrorLevel.Critical, String.Format("Deploy item - can not put item '{0}' under folder '{1}'... folder name is too long and will not be created, deploying item under '{2}'", item.DisplayName, hierarchyPropertyValue, destinationFolder.Url));
                                }
                                else
                                {
                                    CompositeInfoItem itemDestination;
                                    // Folders resolved earlier in this batch are reused by exact
                                    // value, so only the first item with a given value triggers a
                                    // lookup or creation.
                                    if (itemDestinationByName.TryGetValue(hierarchyPropertyValue, out itemDestination))
                                    {
                                        destinationFolder = itemDestination;
                                    }
                                    else
                                    {
                                        destinationFolder = GetTargetForItem(hierarchyPropertyValue, target);
                                        // A null result is not cached, so the next item with the
                                        // same value tries again.
                                        if (destinationFolder == null) // No target found for this item
                                            destinationFolder = target;
                                        else
                                            itemDestinationByName.Add(hierarchyPropertyValue, destinationFolder);
                                    }
                                }
                            }
                        }
                        if (destinationFolder != null)
                            itemsToDeployByTarget.AddValue(destinationFolder, item);
                    }

                }
                else
                {
                    itemsToDeployByTarget.AddValueRange(target, items);
                }

                // Set from the first item's store type only while empty, so later batches keep the
                // first value.
                if (string.IsNullOrEmpty(_deploymentItemFetchingKey))
                    _deploymentItemFetchingKey = items.FirstOrDefault().InfoStore.InfoStoreType + "";

                foreach (KeyValuePair<CompositeInfoItem, IList<InfoItem>> pair in itemsToDeployByTarget)
                {
                    CompositeInfoItem currentTarget = pair.Key;
                    IList<InfoItem> itemsToDeploy = pair.Value;

                    // Items within a group are deployed in order of their ID property.
                    itemsToDeploy = itemsToDeploy.OrderBy(r => r.Properties["ID"]).ToList();

                    UpdateDictionaries(currentTarget);

                    // Target, item list and handle are declared inside the loop body, so each
                    // queued closure deploys its own group with its own handle, also kept in
                    // _deployments.
                    AutoResetEvent waitHandle = new AutoResetEvent(false);
                    _deployments.Add(waitHandle);

                    ThreadPool.QueueUserWorkItem(a => DeployItems(itemsToDeploy, currentTarget, options, flatDeploy, command, handler, waitHandle));
                }
            }
            
            /// <summary>
            /// String keys of this map are compared ignoring case.
            /// </summary>
            private readonly Dictionary<string, Dictionary<string, InfoItem>> _compositeTargetToDictionaryOfItems = new Dictionary<string, Dictionary<string, InfoItem>>(StringComparer.InvariantCultureIgnoreCase);
            private readonly OneToListMap<string, string> _compositeTargetToListOfItemNamesUsed = new OneToListMap<string, string>();
            private readonly OneToListMap<string, string> _compositeTargetToListOfItemsBeingCreated = new OneToListMap<string, string>();
            private readonly OneToListMap<string, string> _compositeTargetToListOfItemsBeingDeployed = new OneToListMap<string, string>();
            private readonly Dictionary<string, int> _duplicateItemNameToLastSuffix = new Dictionary<string, int>();
            private readonly List<AutoResetEvent> _deployments = new List<AutoResetEvent>();
            
            /// <summary>
            /// Returns the first non-null value among the properties, in their order, read by name;
            /// null when none has one or the list is empty.
            /// </summary>
            private object ItemValueForAnyOf(InfoItem item, IEnumerable<InfoItemProperty> properties)
            {
                foreach (InfoItemProperty property in properties)
                {
                    object value = item.Properties.GetPropertyValueByName(property.Name);
                    if (value != null)
                        return value;
                }
                return null;
            }
            /// <summary>
            /// Finds or creates the subfolder folderName under target. Returns null when target is
            /// not an SPS2003Folder, or is an SPS2003List that cannot hold folders.
            /// </summary>
            private CompositeInfoItem GetTargetForItem(string folderName, CompositeInfoItem target)
            {

                // The name is first made valid against the blocked extensions of the root item,
                // which is cast to SPS2003VirtualServer.
                folderName = (target.InfoStore as SPS2003InfoStore).GetValidSPSFolderName(folderName,((SPS2003VirtualServer)target.RootItem).BlockedExtensions);
                // A folder named Forms, ignoring case, directly in a list rather than in a
                // subfolder is renamed to Forms_.
                if (target is SPS2003BaseList && target.GetType() != typeof(SPS2003Folder) && String.Compare(folderName, "Forms", true) == 0)
                {
                    folderName = "Forms_";
                }
                if (!(target is SPS2003Folder))
                {
                    Log.WriteLine(LogLevel.Warning, this, "GetTargetForItem - parent is not SPS2003Folder... can not create new folder");
                    return null;
                }

                if (target is SPS2003List)
                {
                    SPS2003List list = target as SPS2003List;
                    if (!list.CanSupportFolders)
                    {
                        Log.WriteLine(LogLevel.Warning, this, "GetTargetForItem - parent can not support folders....can not create new folder");
                        return null;
                    }
                    // SupportFolders is turned on for a list that can hold folders but has them
                    // off.
                    if (!list.SupportFolders)
                    {
                        Log.WriteLine(LogLevel.Warning, this, "GetTargetForItem - parent does not support folders....changing list to support");
                        list.SupportFolders = true;
                    }
                }
                // An existing folder with the same name, ignoring case, is returned instead of
                // creating one.
                foreach (InfoItem child in target)
                {
                    if (String.Compare(child.Name, folderName, true) == 0)
                        if (child is SPS2003Folder)
                            return child as SPS2003Folder;
                }
                int suffix = 0;
                // A non-folder child holding the name forces a suffix, and suffixes pile onto the
                // growing name: "Reports" becomes "Reports 1", and if that is taken too, "Reports
                // 1 2".
                while (target.Children.Any(item => String.Compare(item.Name, folderName, true) == 0))
                {
                    folderName = folderName + " " + (++suffix);
                }

                // Runs synchronously as a child of the current thread command. A null NewFolder
                // makes the caller fall back to the target.
                CreateSPS2003FolderCommand cmd = new CreateSPS2003FolderCommand(target as SPS2003Folder, folderName, null);
                cmd.Parent = CommandManager.ThreadCommand;
                cmd.Execute();
                return cmd.NewFolder;
            }
        }



    }
}

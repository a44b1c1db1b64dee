/*
 * Turns the children of a LiveLink container into exportable items. GetFolderItems picks a builder
 * by the parent's LiveLink type and options, then narrows the result during a partial migration to
 * the failed entries recorded in _itemsToReExport, under a lock because childItemsToExport is
 * shared state. CreateDiscussionItems walks a discussion tree breadth-first from a queue. Topics
 * and replies become DataItems and are indexed by their data id, so that document children found
 * later in the walk are added as attachments to the item already built for their parent.
 */
using com.opentext.api;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Web;
using System.Xml.Serialization;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;
using Pri.LongPath;
using File = System.IO.File;


namespace Talnelio.Common.EcmLiveLinkExporter
{
    public partial class LiveLinkAPIExporter : PauseAndResume, IEcmXmlStoreExporter, ISecurityExporter, IFolderByIdResolver
    {
        /// <summary>
        /// Returns the parent's child items, or an empty array when the parent is skipped;
        /// numberOfItems is handed on to the builders, and filters with useORcondtion narrow the
        /// server query.
        /// </summary>
        public Item[] GetFolderItems(Folder parent, PropertyValuePair[] filters, bool useORcondtion, int numberOfItems)
        {
            // Rendition folders give no items, and no server query is made for them.
            if (String.Equals((string)parent.GetPropertyValue(LiveLinkProperties.ItemTypeTextProperty), "RenditionFolder"))
            {
                return new Item[0];
            }

            var parentId = (int)parent.GetPropertyValue(LiveLinkProperties.IdProperty);
            // A parent whose id is already a key in _folderHasSubitems also gives an empty array,
            // before any logging or querying.
            if (_folderHasSubitems.ContainsKey(parentId))
            {
                return new Item[0];
            }
            Log.WriteLine(LogLevel.INFO, LogName, "Retrieving items of folder '{0}' Id: {1}", parent.Name, parentId);
            var itemType = (LiveLinkType)parent.GetPropertyValue(LiveLinkProperties.ItemTypeProperty);
            // Stays empty when the matching export option is off, so a disabled container type
            // gives no items.
            var theItems = new Item[0];

            //Export Discussions, Tasks and News
            switch (itemType)
            {
                // Each case builds items only when its _customOptions flag is set; the Blog, FAQ
                // and default cases have no flag and always build.
                case LiveLinkType.Discussion:
                    if (_customOptions.ExportDiscussions)
                    {
                        Log.WriteLine(LogLevel.INFO, LogName, "Creating discussion items. Parent: {0}", parent.Name);
                        theItems = CreateDiscussionItems(parent, numberOfItems, filters, useORcondtion);
                    }
                    Log.WriteLine(LogLevel.INFO, LogName, "Skipping discussion items. Parent: {0}", parent.Name);
                    break;
                case LiveLinkType.TaskList:
                case LiveLinkType.TaskGroup:
                    if (_customOptions.ExportTasks)
                    {
                        Log.WriteLine(LogLevel.INFO, LogName, "Creating tasklist/taskgroup items. Parent: {0}", parent.Name);
                        theItems = CreateTasksItems(parent, numberOfItems, filters, useORcondtion);
                    }
                    Log.WriteLine(LogLevel.INFO, LogName, "Skipping tasklist/taskgroup items. Parent: {0}", parent.Name);
                    break;
                case LiveLinkType.Channel:
                    if (_customOptions.ExportChannels)
                    {
                        Log.WriteLine(LogLevel.INFO, LogName, "Creating channel items. Parent: {0}", parent.Name);
                        theItems = CreateChannelItems(parent, numberOfItems, filters, useORcondtion);
                    }
                    Log.WriteLine(LogLevel.INFO, LogName, "Skipping channel items. Parent: {0}", parent.Name);
                    break;
                case LiveLinkType.Project:
                    if (_customOptions.ExportProjects)
                    {
                        Log.WriteLine(LogLevel.INFO, LogName, "Creating project items. Parent: {0}", parent.Name);
                        theItems = CreateItems(parent, numberOfItems, filters, useORcondtion);
                    }
                    Log.WriteLine(LogLevel.INFO, LogName, "Skipping project items. Parent: {0}", parent.Name);
                    break;
                case LiveLinkType.Binder:
                case LiveLinkType.ContractManagementRepository: // [TZ-3755] Support Contract Management
                    if (_customOptions.ExportBinders)
                    {
                        Log.WriteLine(LogLevel.INFO, LogName, "Creating binder items. Parent: {0}", parent.Name);
                        theItems = CreateItems(parent, numberOfItems, filters, useORcondtion);
                    }
                    Log.WriteLine(LogLevel.INFO, LogName, "Skipping binder items. Parent: {0}", parent.Name);
                    break;
                // Blog and FAQ builders take no item limit, so numberOfItems does not apply to
                // them.
                case LiveLinkType.Blog:
                    Log.WriteLine(LogLevel.INFO, LogName, "Creating blog items. Parent: {0}", parent.Name);
                    theItems = CreateBlogItems(parent, filters, useORcondtion);
                    Log.WriteLine(LogLevel.INFO, LogName, "Skipping blog items. Parent: {0}", parent.Name);
                    break;
                case LiveLinkType.FAQ:
                    Log.WriteLine(LogLevel.INFO, LogName, "Creating FAQ items. Parent: {0}", parent.Name);
                    theItems = CreateFAQItems(parent, filters, useORcondtion);
                    Log.WriteLine(LogLevel.INFO, LogName, "Skipping FAQ items. Parent: {0}", parent.Name);
                    break;
                case LiveLinkType.BusinessWorkspace:
                    if (_customOptions.ExportBusinessWorkspaces)
                    {
                        Log.WriteLine(LogLevel.INFO, LogName, "Creating Business Workspace items. Parent: {0}", parent.Name);
                        theItems = CreateItems(parent, numberOfItems, filters, useORcondtion);
                    }
                    Log.WriteLine(LogLevel.INFO, LogName, "Skipping Business Workspace items. Parent: {0}", parent.Name);
                    break;
                case LiveLinkType.RelatedBusinessWorkspace:
                    if (_customOptions.ExportRelatedBusinessWorkspaces)
                    {
                        Log.WriteLine(LogLevel.INFO, LogName, "Creating Related Business Workspace items. Parent: {0}", parent.Name);
                        theItems = CreateItems(parent, numberOfItems, filters, useORcondtion);
                    }
                    Log.WriteLine(LogLevel.INFO, LogName, "Skipping Related Business items. Parent: {0}", parent.Name);
                    break;
                // Any other type, including plain folders, goes through the generic CreateItems.
                default:
                    Log.WriteLine(LogLevel.INFO, LogName, "Creating folder items. Parent: {0}", parent.Name);
                    theItems = CreateItems(parent, numberOfItems, filters, useORcondtion);
                    break;
            }

            // In a partial migration only items recorded as failed are returned, so the items
            // built above are filtered or dropped.
            if (IsPartialMigration)
            {
                // The lock serializes reads of _itemsToReExport and the appending to
                // childItemsToExport across concurrent folder calls.
                lock (lockCurrentlyReExportingFolder)
                {
                    // With no failed items at all, nothing in any folder is exported again.
                    if (_itemsToReExport.FailedItemCount <= 0)
                    {
                        Log.WriteLine(LogLevel.DBG, LogName, "No failed items found to re-export.");
                        return new Item[0];
                    }

                    else
                    {
                        // Check whether the failed items belongs to this particular folder.
                        if (!_itemsToReExport.FoldersToRexport.Any(x => IsReExportEntryOfFolder(x, parent)))
                        {
                            return new Item[0];
                        }

                        else
                        {
                            // An entry with ExportWhole is preferred; it returns every item built
                            // for the folder, unfiltered. The earlier Any check ensures at least
                            // one matching entry exists.
                            ReExportItem currentlyReExportingFolder = null;
                            currentlyReExportingFolder = _itemsToReExport.FoldersToRexport
                                    .Where(x => IsReExportEntryOfFolder(x, parent) && x.ExportWhole)
                                    .FirstOrDefault();
                            if (currentlyReExportingFolder == null)
                            {
                                currentlyReExportingFolder = _itemsToReExport.FoldersToRexport.Where(x => IsReExportEntryOfFolder(x, parent) && !x.ExportWhole)
                                  .FirstOrDefault();
                            }
                            // For a partial entry, failed files are selected when the part of
                            // their path before the last slash equals the folder entry's path; for
                            // example "Enterprise/A/B/doc.txt" matches an entry with path
                            // "Enterprise/A/B".
                            if (!currentlyReExportingFolder.ExportWhole)
                            {
                                // change the childItemsToExport 
                                childItemsToExport.AddRange(_itemsToReExport.FilesToReExport
                                                     .Where(x => (x.Path.Substring(0, x.Path.LastIndexOf("/"))).Equals(currentlyReExportingFolder.Path)).ToList());


                                // No failed files under this folder means nothing here is exported
                                // again.
                                if (childItemsToExport.Count <= 0)
                                {
                                    return new Item[0];
                                }

                                else
                                {
                                    // Keeps only built items whose path equals a recorded file
                                    // path, either directly or with the "Enterprise/" or "Direct
                                    // Roots/" root prefix; for example an item at "A/B/doc.txt"
                                    // matches a recorded "Enterprise/A/B/doc.txt".
                                    theItems = theItems.Where(x => childItemsToExport.Any(y => y.Path.Equals(x.Path) || y.Path.Equals(("Enterprise/" + x.Path)) || y.Path.Equals(("Direct Roots/" + x.Path)))).ToArray();
                                }

                            }
                        }
                    }
                }
            }

            return theItems;
        }

        // A recorded folder matches by name and by path; recorded paths may carry a root prefix.
        private static bool IsReExportEntryOfFolder(ReExportItem entry, Folder folder)
        {
            // Example: a folder named "B" at "A/B" matches an entry named "B" whose path is "A/B",
            // "Enterprise/A/B" or "Direct Roots/A/B"; the name must match as well.
            return entry.Name.Equals(folder.Name)
                   && (entry.Path.Equals(folder.Path)
                       || entry.Path.Equals("Enterprise/" + folder.Path)
                       || entry.Path.Equals("Direct Roots/" + folder.Path));
        }

        /// <summary>
        /// Builds DataItems for the topics and replies under a discussion and adds document
        /// children to them as attachments. At most numberOfItems topic or reply items are built,
        /// and -1 means no limit.
        /// </summary>
        private Item[] CreateDiscussionItems(Folder parent, int numberOfItems, IEnumerable<PropertyValuePair> filters,
                                             bool useORcondtion)
        {
            // Blocks here while the export is paused, before any server query.
            if (_psi.PausedSignaled)
                WaitOne();

            var items = new List<Item>();
            var parentId = (int)parent.GetPropertyValue(LiveLinkProperties.IdProperty);
            // The discussion's id is negated to query its top-level entries. An entry whose
            // ParentId equals this value is a top-level topic; any other entry is a reply.
            var parentIdForSubitems = -parentId;
            // The queue makes the walk breadth-first, so a topic is built before the entries found
            // beneath it, which are queued when it is processed.
            var subitems = new Queue<LLValue>(GetSubItems(parentIdForSubitems, parentId, parent.Name, _getDiscussionQuery,
                                                          filters, useORcondtion));

            // Maps a data id to the item built for it, so later attachments can find their parent
            // item.
            var dataIdMappings = new Dictionary<int, Item>();
            while (subitems.Count > 0)
            {
                // Only built topic and reply items count toward the limit; attachments do not.
                if (numberOfItems != -1 && items.Count >= numberOfItems)
                    break;
                var entry = subitems.Dequeue();
                var id = entry.toInteger("Id");
                var parentDataId = entry.toInteger("ParentId");
                var volId = entry.toInteger("VolumeId");
                var name = LLValueUtil.GetValue(entry, "Name");
                var subtype = (LiveLinkType)entry.toInteger("SubType");
                string fileNameWithType = LLValueUtil.GetValue(entry, "FileName");
                string fileType = LLValueUtil.GetValue(entry, "FileType");
                try
                {
                    // A document child is not an item of its own. It is added as an attachment to
                    // its parent's item when that item exists in dataIdMappings and attachments
                    // are enabled.
                    if (subtype == LiveLinkType.Document || subtype == LiveLinkType.TextDocument) // attachment
                    {
                        Item attachTo;
                        dataIdMappings.TryGetValue(parentDataId, out attachTo);
                        if (_customOptions.ExportAttachments && attachTo != null)
                        {
                            /* [TZ-5101] */
                            if (name.IndexOf(".") < 0) // [TZ-3102]
                            {
                                // A server name with no dot gets the file type appended and a
                                // warning is reported; for example "Report" with type "pdf"
                                // becomes "Report.pdf".
                                _executionReport.AddEntry(ExecutionReportEntryType.WARNING, "Actually File Name is " + fileNameWithType + " but in Livelink server " + name + " Now " + name + "." + fileType + " is seen in Target ");
                                name = name + "." + fileType;
                                Log.WriteLine(LogLevel.ERROR, LogName, " reading item: " + name);
                            }

                            // The attachment is named with a file-system-valid form of the name
                            // and points at the download URL for the object's version.
                            attachTo.AddAttachment(
                                                GetValidFileSystemName(name), "",
                                                GetObjectDownloadUrl(id, GetObjectVersion(id, volId)));
                        }
                        SetItemPropertyValue(attachTo, LiveLinkProperties.AttachmentsProperty, attachTo != null);
                    }
                    else
                    {
                        // read the next level..
                        // create a new item
                        foreach (var subitem in GetSubItems(id, volId, parent.Name, _getDiscussionQuery, filters,
                                                            useORcondtion))
                        {
                            // Entries found beneath this one join the end of the queue and are
                            // handled after the entries already waiting.
                            subitems.Enqueue(subitem);
                        }
                        // A top-level topic gets an empty parent reference; a reply names its
                        // parent's data id, so the thread structure is kept.
                        var newItem = new DataItem(parent,
                                                   id.ToString(),
                                                   GetObjectUrl(entry),
                                                   LiveLinkPropertySets.CustomizedTopicPropertySet,
                                                   id.ToString(), parentDataId == parentIdForSubitems ? "" : parentDataId.ToString());
                        // Topic and reply items take their security from the discussion.
                        newItem.InheritSecurity = true;
                        SetItemPropertyValue(newItem, LiveLinkProperties.AttachmentsProperty, false);
                        SetItemPropertyValue(newItem, LiveLinkProperties.DownloadUrlProperty,
                                             GetObjectDownloadUrl(id, GetObjectVersion(id, volId)));
                        SetItemPropertyValue(newItem, LiveLinkProperties.ItemTypeProperty, (int)subtype);
                        SetItemPropertyValue(newItem, LiveLinkProperties.ItemTypeTextProperty, LLUtils.GetSubtypeText((int)subtype));

                        AssignItemPropertyValue(newItem, LiveLinkProperties.ModifiedProperty, entry, "ModifyDate");
                        AssignItemPropertyValue(newItem, LiveLinkProperties.CreatedProperty, entry, "CreateDate");
                        SetItemPropertyValue(newItem, LiveLinkProperties.TitleProperty, name);
                        SetItemPropertyValue(newItem, LiveLinkProperties.IdProperty, id);
                        SetItemPropertyValue(newItem, LiveLinkProperties.VolIdProperty, volId);
                        AssignItemPropertyValue(newItem, LiveLinkProperties.CreatedByProperty, entry, "UserId");
                        AssignItemPropertyValue(newItem, LiveLinkProperties.OwnedByProperty, entry, "UserId");

                        var content = GetContent(id, volId);
                        // Line breaks in the body become HTML breaks, so the text keeps its layout
                        // as HTML.
                        content = content.Replace("\n", "<br/>");
                        // A top-level topic's content is its body alone, while a reply's content
                        // starts with its name followed by a break.
                        if (parentDataId == parentIdForSubitems)
                        {
                            SetItemPropertyValue(newItem, LiveLinkProperties.ContentProperty, content);
                        }
                        else
                        {
                            SetItemPropertyValue(newItem, LiveLinkProperties.ContentProperty, name + "<BR/>" + content);
                        }

                        AssignItemPropertyValue(newItem, LiveLinkProperties.DescriptionProperty, entry, "Comment");
                        SetItemPropertyValue(newItem, LiveLinkProperties.ParentFolderNameProperty, parent.Name);
                        SetItemPropertyValue(newItem, LiveLinkProperties.FolderPathProperty, parent.Path);
                        SetItemPropertyValues(entry, newItem, -1);
                        // Registered after it is built, so document children dequeued later can
                        // attach to it.
                        dataIdMappings[id] = newItem;
                        items.Add(newItem);
                    }
                }
                catch (StopExportException)
                {
                    // When the stop comes from an error pause, the walk waits in PauseWhileError
                    // and then goes on with the next queued entry; the current entry is not queued
                    // again. Any other stop propagates.
                    if (IsPauseFromError)
                    {
                        Log.WriteLine(LogLevel.ERROR, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
                        PauseWhileError();
                    }
                    else
                    {                        
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure is reported and logged, and the walk goes on with the next
                    // entry. If a pause is signalled meanwhile, the walk waits first.
                    if (_psi.PausedSignaled)
                        WaitOne();
                    _executionReport.AddEntry(ExecutionReportEntryType.ERROR,
                                              "Failed reading item '" + name + "'. See log for details.");
                    Log.WriteLine(LogLevel.ERROR, LogName, "Failed reading item: " + name, ex);
                }
            }
            // Only topic and reply items are returned; attachments are carried inside them.
            return items.ToArray();
        }
    }
}

/*
 * Turns eRoom attachments, project-plan tasks and poll ballots into exporter items.
 * GetItemAttachments walks an eRoom item's containers breadth-first. In one mode it makes a single
 * attachments Folder for the item's container; otherwise it adds each file, and optionally its
 * versions, as a uniquely named attachment on the exporter item. CreateProjectTask builds a
 * DataItem from a task's fields, resources, predecessors, polls and comments, then calls
 * GetItemAttachments and returns every item it produced. CreateBallots groups poll ballots into
 * one DataItem per participant, and its loops check _psi.PausedSignaled and call WaitOne so a
 * pause takes effect between items.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using Microsoft.Win32;
using eRoom.eRoomAPI;

using Talnelio.Common;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.ExecutionReport;
using ERUPrivs = eRoom.eRoomAPI.ERUPrivs;


namespace Talnelio.Common.EcmERoomExporter
{
	public partial class ERoomExporter : PauseAndResume, IEcmXmlStoreExporter
	{
        #region Attachments Related

        /// <summary>
        /// Fills ecmItem's attachment list from eItem's content, or creates a separate attachments
        /// folder returned through complexAttachments. Nested folder pages are flattened into the
        /// attachment name as prefixes joined with "__", so the whole tree becomes one flat list of
        /// names.
        /// </summary>
        private void GetItemAttachments(Item ecmItem, IERUItem eItem, out List<Item> complexAttachments)
        {
            complexAttachments = new List<Item>();

            // Each queued container maps to the name prefix built from its ancestor folder pages.
            // The root maps to an empty prefix, so files directly in the item keep their plain
            // names.
            Dictionary<IERUItem, string> containersToPathsMap = new Dictionary<IERUItem, string>();
            // Holds every name handed out for this item, including the "{0}" template names of
            // versioned files, so a clash is resolved with a counter suffix in the loop below.
            Dictionary<string, bool> attachmentsNames = new Dictionary<string, bool>();
            Queue<IERUItem> queue = new Queue<IERUItem>();

            queue.Enqueue(eItem);
            containersToPathsMap.Add(eItem, "");

            while (queue.Count > 0)
            {
                IERUItem folder = queue.Dequeue();

                // Only containers are read; a dequeued item that is not a container adds nothing.
                if (folder is IERUContainer && folder.IsContainer)
                {
                    string fileSystemPath;
                    // The key is always present here, because each item is put in the map before
                    // or right after it is queued and before it is dequeued.
                    containersToPathsMap.TryGetValue(folder, out fileSystemPath);

                    IERUCollection eCollection = null;

                    // Reading Items may throw; the error is swallowed and eCollection stays null,
                    // so this container is skipped with no log entry.
                    try
                    {
                        eCollection = folder.Container.Items;
                    }
                    catch (Exception) { }

                    try
                    {
                        if ((eCollection != null) && (eCollection.Count > 0))
                        {
                            // In this mode the contents are not walked and nested containers are
                            // never queued. The container becomes one Folder beside ecmItem under
                            // the same parent, and ecmItem gets a link to it.
                            if (_customOptions != null && _customOptions.ExportAttachmentsAsItems)
                            {
                                string folderName = GetAttachmentsFolderName(ecmItem, folder);

                                // The folder name is made valid within the parent, and the href is
                                // built from ecmItem's href plus the folder name and then made
                                // unique.
                                Folder attachmentsFolder = new Folder(ecmItem.Parent,
                                    GetValidName(folderName, ecmItem.Parent, true),
                                    GetUniqueFolderHref(ecmItem.Href + "/" + folderName),
                                    ERoomPropertySets.FolderPropertySet);

                                attachmentsFolder.Exported = true;

                                SetItemPropertyValue(attachmentsFolder, ERoomProperties.ItemTypeProperty, "AttachmentsFolder");
                                SetItemPropertyValue(attachmentsFolder, ERoomProperties.UrlProperty, GetAttachmentsFolderURL(eItem, folderName));

                                // Records the eRoom container behind the new folder, so the
                                // exported folder can be traced back to its source.
                                _folderToContainer[attachmentsFolder] = folder;
                                complexAttachments.Add(attachmentsFolder);

                                PropertySet ps = ecmItem.PropertySet;

                                // The link property is added to the item's property set on demand,
                                // so the value set below has a property to hold it.
                                if (!ps.Contains(ERoomProperties.AttachementsFolderLinkProperty))
                                    ps.AddProperty(ERoomProperties.AttachementsFolderLinkProperty);

                                SetItemPropertyValue(ecmItem, ERoomProperties.AttachementsFolderLinkProperty, GetAttachmentsFolderURL(eItem, folderName));

                                // HasAttachments is only set when the property set already defines
                                // it; unlike the link property, it is never added here.
                                if (ps.Contains(ERoomProperties.HasAttachmentsProperty))
                                    SetItemPropertyValue(ecmItem, ERoomProperties.HasAttachmentsProperty, true);
                            }
                            else
                            {
                                foreach (IERUItem item in eCollection)
                                {
                                    // Folder pages are queued with the parent prefix plus the
                                    // trimmed page name plus "__". For example, page "Old" inside
                                    // page "Docs" gets about "Docs__Old__", subject to
                                    // GetValidFileSystemName.
                                    if (item is IERUFolderPage)
                                    {
                                        queue.Enqueue(item);
                                        containersToPathsMap[item] = GetValidFileSystemName((fileSystemPath + item.Name.Trim() + "__"));
                                    }
                                    else if (item is IERUFile)
                                    {
                                        try
                                        {
                                            // When both file export options are off, continue
                                            // moves straight to the next collection item without
                                            // naming or recording this file.
                                            if (_customOptions != null && _customOptions.ExportFiles == false && _customOptions.ExportContainerFiles == false)
                                            {
                                                continue;
                                            }

                                            int attachmentNameCounter = 0;
                                            string fileNewName;

                                            bool versionTracking = ((IERUFile)item).TrackVersions;
                                            string originalFilename = item.File.BaseName;

                                            // The base name is cut to its first 125 characters,
                                            // and spaces and dots are trimmed from both ends
                                            // before validation. A warning goes to both the log
                                            // and the report only when the cut happened.
                                            string fileShortname = GetValidFileSystemName(originalFilename.Substring(0, Math.Min(125, originalFilename.Length)).Trim(' ', '.'));
                                            if (originalFilename.Length > 125)
                                            {
                                                Log.WriteLine(LogLevel.Warning, this, "Filename '{0}' of length {1} truncated to '{2}'", originalFilename, originalFilename.Length, fileShortname);
                                                ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Filename '{0}' of length {1} truncated to '{2}'", originalFilename, originalFilename.Length, fileShortname);
                                            }

                                            // Builds candidate names until one is short enough and
                                            // unused. A counter of 0 adds no suffix, then " 1", "
                                            // 2" and so on: "Report" with ".doc" tries
                                            // "Report.doc", then "Report 1.doc". Versioned files
                                            // keep a "{0}" slot that is filled with the version
                                            // label later.
                                            do
                                            {
                                                if ((_customOptions != null && _customOptions.ExportAttachmentsVersions) && versionTracking)
                                                {
                                                    fileNewName =
                                                        fileSystemPath +
                                                        fileShortname +
                                                        (attachmentNameCounter == 0 ? "" : " " + attachmentNameCounter) +
                                                        "{0}" +
                                                        item.File.Extension;
                                                }
                                                else
                                                {
                                                    fileNewName =
                                                        fileSystemPath +
                                                        fileShortname +
                                                        (attachmentNameCounter == 0 ? "" : " " + attachmentNameCounter) +
                                                        item.File.Extension;
                                                }

                                                // The counter advances before the length check, so a
                                                // retry after shortening already carries the next
                                                // numeric suffix.
                                                attachmentNameCounter++;

                                                // Over 115 characters, the innermost folder segment
                                                // is dropped from the prefix. For example, "A__B__"
                                                // trims to "A__B", the last '_' is at index 2, and
                                                // the prefix becomes "A__". With no such segment
                                                // left, the prefix is cleared and the base name
                                                // loses five characters.
                                                if (fileNewName.Length > 115)
                                                {
                                                    fileSystemPath = fileSystemPath.TrimEnd('_');

                                                    if (fileSystemPath.LastIndexOf('_') > 0)
                                                        fileSystemPath = fileSystemPath.Substring(0, fileSystemPath.LastIndexOf('_') + 1);
                                                    else
                                                    {
                                                        fileShortname = fileShortname.Substring(0, fileShortname.Length - 5);
                                                        fileSystemPath = "";
                                                    }
                                                }
                                            }
                                            while (fileNewName.Length > 115 || attachmentsNames.ContainsKey(fileNewName));

                                            // Reserves the template itself, placeholder included,
                                            // so another file in this item cannot produce the same
                                            // template.
                                            attachmentsNames[fileNewName] = true;

                                            // For a tracked file, the placeholder is filled with
                                            // the current version: "Report{0}.doc" at version 3
                                            // gives "Report (Version 3).doc". Without version
                                            // export, the template has no "{0}" and formatting
                                            // leaves the name as is.
                                            string fileName = versionTracking ? string.Format(fileNewName, " (Version " + item.Version.VersionNumber + ")") : fileNewName;

                                            attachmentsNames[fileName] = true;
                                            // The attachment is keyed by the eRoom item ID, and
                                            // the map below lets that ID be resolved back to the
                                            // eRoom file.
                                            ecmItem.AddAttachment(fileName, "", item.ID);
                                            _itemAttachmentIdToEruAttachmentItem[item.ID] = item;

                                            // Each entry on the version page adds another
                                            // attachment from the same template, differing only in
                                            // the version number.
                                            if ((_customOptions != null && _customOptions.ExportAttachmentsVersions) && versionTracking)
                                                foreach (IERUItem version in (IERUCollection)((IERUContainer)item.VersionPage).Items)
                                                {
                                                    fileName = string.Format(fileNewName, " (Version " + version.Version.VersionNumber + ")");
                                                    ecmItem.AddAttachment(fileName, "", version.ID);
                                                    attachmentsNames[fileName] = true;
                                                    _itemAttachmentIdToEruAttachmentItem[version.ID] = version;
                                                }
                                        }
                                        catch (Exception e)
                                        {
                                            // COM failures carry an HRESULT in ErrorCode, which is
                                            // added to the log text; other exceptions use -1,
                                            // which adds nothing. A failure here skips only this
                                            // one file.
                                            int errCode = e is ExternalException ? ((ExternalException)e).ErrorCode : -1;

                                            Log.WriteLine(LogLevel.Error, this,
                                                "Failed creating item's attachment{4}: {0}. Attachment Name: {1}, Type: {2}, Id: {3}",
                                                ecmItem.Name, item.Name, item.Type.ToString(), item.ID,
                                                errCode != -1 ? " (Error Code: " + errCode + ")" : "", e);

                                            ExecutionReport.AddEntry(
                                                ExecutionReportEntryType.Error,
                                                "Failed creating item's attachment: {0}. See logs for details.",
                                                ecmItem.Name);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while walking this container is logged against the container
                        // itself, and the loop goes on with the next queued container.
                        int errCode = ex is ExternalException ? ((ExternalException)ex).ErrorCode : -1;

                        Log.WriteLine(LogLevel.Error, this,
                            "Failed creating item's attachment{4}: {0}. Attachment Name: {1}, Type: {2}, Id: {3}",
                            ecmItem.Name, folder.Name, folder.Type.ToString(), folder.ID,
                            errCode != -1 ? " (Error Code: " + errCode + ")" : "", ex);

                        ExecutionReport.AddEntry(
                            ExecutionReportEntryType.Error,
                            "Failed creating item's attachment: {0}. See logs for details.",
                            ecmItem.Name);
                    }
                }
            }

            // Sets HasAttachments when the walk added any attachment, which covers the
            // file-listing mode where the earlier set is never reached.
            if (ecmItem.PropertySet.Contains(ERoomProperties.HasAttachmentsProperty) && ecmItem.Attachments != null && ecmItem.Attachments.Count > 0)
                SetItemPropertyValue(ecmItem, ERoomProperties.HasAttachmentsProperty, true);
        }


        /// <summary>
        /// Builds the attachments folder name. For a post, the name comes from the display-name
        /// value, with HTML tags stripped when it is rich text: topic "Budget" on item "12" yields
        /// "Budget (12) Attachments". GetUnusedName also receives a pattern with a {0} slot.
        /// </summary>
        private string GetAttachmentsFolderName(Item ecmItem, IERUItem currItem)
        {
            string name;

            if (currItem.Type == ERUItemType.eitPost)
            {
                try
                {
                    object topicNameObj = ecmItem.GetPropertyValue(ecmItem.PropertySet.DisplayNameProperty);
                    if (topicNameObj != null)
                    {
                        string topicName = topicNameObj.ToString();
                        if (ecmItem.PropertySet.DisplayNameProperty.PropertyType == PropertyType.RichText)
                            topicName = TextUtils.StripHtmlTags(topicName);

                        // An empty topic name after stripping tags falls back to the same
                        // "Untitled" form used when the value is null.
                        if (string.IsNullOrEmpty(topicName))
                            name = ecmItem.Parent.GetUnusedName("Untitled (" + ecmItem.Name + ") Attachments", "Untitled (" + ecmItem.Name + ") {0} Attachments", true);
                        else
                            name = ecmItem.Parent.GetUnusedName(topicName + " (" + ecmItem.Name + ") Attachments", topicName + " (" + ecmItem.Name + ") {0} Attachments", true);
                    }
                    else
                        name = ecmItem.Parent.GetUnusedName("Untitled (" + ecmItem.Name + ") Attachments", "Untitled (" + ecmItem.Name + ") {0} Attachments", true);
                }
                catch (Exception exc)
                {
                    // Any failure while reading the topic falls back to the "Untitled" name. It is
                    // logged as an error but reported only as a warning, because a folder is still
                    // created.
                    name = ecmItem.Parent.GetUnusedName("Untitled (" + ecmItem.Name + ") Attachments", "Untitled (" + ecmItem.Name + ") {0} Attachments", true);
                    Log.WriteLine(LogLevel.Error, this, "Failed constructing folder name of item's attachment '{0}'. A folder name '{1}' is created.",
                        ecmItem.Name, name, exc);

                    ExecutionReport.AddEntry(
                                ExecutionReportEntryType.Warning,
                                "Failed constructing folder name of item's attachment '{0}'. A folder name '{1}' is created. See logs for details.",
                                ecmItem.Name, name);
                }
            }
            else
            {
                // Without a parent there are no siblings to check against, so the plain name is
                // used as is.
                if (ecmItem.Parent == null)
                    name = ecmItem.Name + " Attachments";
                else
                    name = ecmItem.Parent.GetUnusedName(ecmItem.Name + " Attachments", ecmItem.Name + " {0} Attachments", true);
            }

            return name;
        }

        private string GetAttachmentsFolderURL(IERUItem eItem, string folderName)
        {
            // Every occurrence of the item's ID in its principal item's URL is replaced with the
            // folder name, so the result points to a sibling path named after the folder.
            return eItem.PrincipalItem.URL.Replace(eItem.ID, folderName);
        }

        #endregion


        #region Project Tasks
        // Project Task
        
        private Item[] CreateProjectTask(IERUProjectTask task, Folder parent)
        {
            // Returns null when project-plan export is switched off. Otherwise the returned array
            // holds any items added while reading rich text and polls, then the task item, then
            // the attachment items from GetItemAttachments.
            if (_customOptions != null && _customOptions.ExportProjectPlan == false)
                return null;

            IERUItem item = (IERUItem)task;
            Item ecmItem = null;

            List<Item> complexAttachments = new List<Item>();
            PropertySet propertySet;

            try
            {
                // Honors a pending pause before any eRoom data for this task is read.
                if (_psi.PausedSignaled)
                    WaitOne();

                // The property set comes from the task's parent plan. The category property is
                // looked up by "category " plus the plan ID and may be null, which is checked
                // before use.
                propertySet = GetPropSetFromProjectPlan(item.Parent);
                Property categoryProperty = propertySet.GetPropertyById("category " + item.Parent.ID);

                // The path is the parent path plus "/" plus the task name, and the task ID string
                // is passed in as an extra argument.
                ecmItem = new DataItem(parent, item.Name, parent.Path + "/" + item.Name, propertySet, task.TaskID.ToString(), string.Empty);

                IERURoom room = item.Room;
                string communityName = GetCommunityName(room);
                string roomName = SecurityUtils.GetRoomURLName(room);

                SetItemPropertyValue(ecmItem, ERoomProperties.ItemTypeProperty, "Task");
                SetItemPropertyValue(ecmItem, ERoomProperties.TitleProperty, item.Name);
                SetItemPropertyValue(ecmItem, ERoomProperties.IdProperty, item.ID);
                SetItemPropertyValue(ecmItem, ERoomProperties.TaskIdProperty, task.TaskID);

                IERUMember creator = null;
                IERUMember modifier = null;
                // Both members are released in finally even if an ID lookup throws; the exception
                // then reaches the outer catch.
                try
                {
                    creator = item.Creator;
                    modifier = item.Modifier;

                    string scName = GetEcmEntityId(creator, communityName, roomName);
                    SetItemPropertyValue(ecmItem, ERoomProperties.CreatedByProperty, scName);

                    string smName = GetEcmEntityId(modifier, communityName, roomName);
                    SetItemPropertyValue(ecmItem, ERoomProperties.ModifiedByProperty, smName);
                }
                finally
                {
                    NAR(creator);
                    NAR(modifier);
                }

                SetItemPropertyValue(ecmItem, ERoomProperties.CreatedProperty, item.CreateDate);
                SetItemPropertyValue(ecmItem, ERoomProperties.ModifiedProperty, item.ModifyDate);

                // Start and end are written only when the start year is after 1899. A zero
                // duration makes the end equal the start. Otherwise one second is taken off: a
                // start of 1 December 00:00 with 4 days ends 4 December 23:59:59.
                if (task.StartDate.Year > 1899)
                {
                    SetItemPropertyValue(ecmItem, ERoomProperties.StartAtProperty, task.StartDate);
                    if (task.Duration == 0)
                        SetItemPropertyValue(ecmItem, ERoomProperties.EndAtProperty, task.StartDate.AddDays(task.Duration));
                    else
                        SetItemPropertyValue(ecmItem, ERoomProperties.EndAtProperty, task.StartDate.AddDays(task.Duration).AddSeconds(-1)); // to avoid "2009 December 05 00:00" converting to "2009 December 04"
                }

                // Progress is progress days over duration as text: 3 of 4 days gives "0.75". Both
                // the formatting and the parses below use the current culture, so the text
                // round-trips.
                string progress = GetProgressPercent(task);

                SetItemPropertyValue(ecmItem, ERoomProperties.DurationProperty, task.Duration);
                SetItemPropertyValue(ecmItem, ERoomProperties.EffectiveStartAtProperty, task.EffectiveStartDate);
                SetItemPropertyValue(ecmItem, ERoomProperties.EffectiveEndAtProperty, task.EffectiveEndDate);
                SetItemPropertyValue(ecmItem, ERoomProperties.IsMilestoneProperty, task.IsMilestone.ToString());
                SetItemPropertyValue(ecmItem, ERoomProperties.StatusDaysProperty, task.TaskStatusDays.ToString());
                SetItemPropertyValue(ecmItem, ERoomProperties.StatusPercentProperty, task.TaskStatusPercent.ToString());
                SetItemPropertyValue(ecmItem, ERoomProperties.ProgressDaysProperty, task.Progress.ToString());
                SetItemPropertyValue(ecmItem, ERoomProperties.ProgressPercentProperty, progress);

                // The first choice marks the task done when the ratio is exactly 1 or the task is
                // a milestone; everything else gets the second choice.
                if (double.Parse(progress) == 1 || task.IsMilestone)
                    SetItemPropertyValue(ecmItem, ERoomProperties.DoneProperty, ERoomProperties.DoneProperty.Choices[0]);
                else
                    SetItemPropertyValue(ecmItem, ERoomProperties.DoneProperty, ERoomProperties.DoneProperty.Choices[1]);

                SetItemPropertyValue(ecmItem, ERoomProperties.NotesProperty, task.Notes);

                if (categoryProperty != null)
                    SetItemPropertyValue(ecmItem, categoryProperty, task.Category);

                string history = GetProjectTaskHistory(task);
                if (!string.IsNullOrEmpty(history))
                    SetItemPropertyValue(ecmItem, ERoomProperties.HistoryProperty, history);

                // Resources
                try
                {
                    // Collects the ID of each resource, skipping empty ones and releasing each
                    // member after use. A failure here is logged and reported, but the task is
                    // still exported.
                    List<string> escIds = new List<string>();

                    foreach( IERUMember member in (IERUCollection)task.Resources.Members )
                    {
                        if (_psi.PausedSignaled)
                            WaitOne();

                        string id = GetEcmEntityId(member, communityName, roomName);

                        if (!string.IsNullOrEmpty(id))
                            escIds.Add(id);

                        NAR(member);
                    }

                    SetItemPropertyValue(ecmItem, ERoomProperties.ResourcesProperty, escIds.ToArray());
                }
                catch (Exception exc)
                {
                    Log.WriteLine(LogLevel.Error, this, "Failed creating task's resources: {0}", item.Name, exc);
                    ExecutionReport.AddEntry(
                        ExecutionReportEntryType.Error,
                        "Failed creating task's resources: {0}. See logs for details.",
                        item.Name);
                }

                // Only task pages carry a description; objects found in its rich text may be
                // appended to complexAttachments.
                if (item is IERUProjectTaskPage)
                {
                    SetItemPropertyValueRichText(item, ecmItem, 
                        ERoomProperties.DescriptionProperty,
                        ((IERUProjectTaskPage)item).Description.Html, complexAttachments);
                }
                
                string taskStatus = string.Empty;

                // The product equals the task's progress days, so "On Time" is chosen exactly when
                // that is 1: 1 of 4 days gives 0.25 × 4 = 1. Otherwise the status label is used,
                // and a milestone overrides both.
                if ((double.Parse(progress) * task.Duration) == 1)
                    taskStatus = "On Time";
                else
                    taskStatus = GetTaskStatusText(task.TaskStatus);

                SetItemPropertyValue(ecmItem, ERoomProperties.StatusProperty, task.IsMilestone ? "Milestone" : taskStatus);

                // If the URL cannot be built, the error is ignored and the URL property stays
                // unset.
                try
                {
                    SetItemPropertyValue(ecmItem, ERoomProperties.UrlProperty, GetValidUrlValue(item.PrincipalItem.URL, item.Name));
                }
                catch { }
                
                SetItemPropertyValue(ecmItem, ERoomProperties.ItemPath, GetItemPath(item));

                SetItemPropertyValue(ecmItem, ERoomProperties.ParentFolderName, parent.Name);
                // The latest report date is written only for years after 1899, and only its date
                // part.
                if (task.LatestReportDate.Year > 1899)
                    SetItemPropertyValue(ecmItem, ERoomProperties.LatestReportProperty, task.LatestReportDate.Date);
                SetItemPropertyValue(ecmItem, ERoomProperties.OmitFromSummaries, task.IsExcludedFromTotals);
            }
            catch (Exception exc)
            {
                // A failure after the DataItem exists still returns the partly filled item. Only a
                // failure before its creation returns null.
                int errCode = exc is ExternalException ? ((ExternalException)exc).ErrorCode : -1;

                Log.WriteLine(LogLevel.Error, this, "Failed creating task item{0}: {1}",
                    errCode != -1 ? " (Error Code: " + errCode + ")" : "", item.Name, exc);

                ExecutionReport.AddEntry(
                    ExecutionReportEntryType.Error,
                    "Failed creating task item: {0}. See logs for details.",
                    item.Name);

                if (ecmItem == null)
                    return null;
            }

            // Predecessors
            try
            {
                // Predecessor values are copied as they come. A failure is only logged, with no
                // report entry, and does not stop the export.
                ArrayList predecessors = new ArrayList();

                foreach( Object predecessor in (IEnumerable)task.Predecessors )
                {
                    if (_psi.PausedSignaled)
                        WaitOne();

                    predecessors.Add(predecessor);
                }

                SetItemPropertyValue(ecmItem, ERoomProperties.PredecessorsProperty, predecessors);
            }
            catch (Exception exce)
            {
                Log.WriteLine(LogLevel.Error, this, "Failed reading task's predecessors: {0}", item.Name, exce);
            }

            try
            {
                if (item is IERUTopic)
                {
                    IERUTopic topic = item as IERUTopic;

                    // Polls are numbered from 1, counting only poll items among the topic items,
                    // and each number is passed on to CreateAndSetItemPoll.
                    int i = 0;
                    foreach (IERUItem topicItem in (IERUCollection)topic.TopicItems)
                    {
                        if (_psi.PausedSignaled)
                            WaitOne();

                        if (topicItem is IERUPoll)
                        {
                            i++;
                            CreateAndSetItemPoll(ecmItem, complexAttachments, item, topicItem, i);
                        }
                    }

                    // Comments may be exported as plain text, as HTML, or both, each controlled by
                    // its own option.
                    if (_customOptions.ExportCommentsAsText)
                        SetItemPropertyValue(ecmItem, ERoomProperties.CommentsProperty, eRoomCommentsUtils.GetTopicCommentsText(item as IERUTopic));

                    if (_customOptions.ExportCommentsAsHtml)
                        SetItemPropertyValue(ecmItem, ERoomProperties.CommentsHtmlProperty, eRoomCommentsUtils.GetTopicCommentsHtml(item as IERUTopic));
                }
            }
            catch (Exception exce)
            {
                Log.WriteLine(LogLevel.Error, this, "Failed reading task's comments: {0}", item.Name, exce);
            }

            // Maps the exported item back to its eRoom task.
            _itemToERoomItem[ecmItem] = task;

            List<Item> childComplexAttachments;
            // Attachments are gathered after the item is complete, so their items come after the
            // task in the returned array.
            GetItemAttachments(ecmItem, task, out childComplexAttachments);

            complexAttachments.Add(ecmItem);
            complexAttachments.AddRange(childComplexAttachments);

            return complexAttachments.ToArray();
        }

        /// <summary>
        /// Returns the task's change log as HTML, or an empty string. A failure reading History
        /// returns empty silently; a failure while processing it is logged and reported.
        /// </summary>
        private string GetProjectTaskHistory(IERUProjectTask task)
        {
            string html = string.Empty;
            IERURichText eItem;

            try
            {
                eItem = task.History;
            }
            catch
            {
                return html;
            }

            try
            {
                html = eItem.Html;
                // Strips one outer user div before wrapping the rest in a table. For example,
                // '<div class="user"><tr>…</tr></div>' becomes "<TABLE><tr>…</tr></TABLE>".
                if (html.StartsWith("<div class=\"user\">") && html.EndsWith("</div>"))
                {
                    html = html.Remove(0, "<div class=\"user\">".Length);
                    html = html.Remove(html.Length - "</div>".Length, "</div>".Length);
                }

                html = "<TABLE>" + html + "</TABLE>";
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogLevel.Error, this, "Failed creating task's change log: {0}", ((IERUItem)task).Name, exc);
                ExecutionReport.AddEntry(
                    ExecutionReportEntryType.Error,
                    "Failed creating task's change log: {0}. See logs for details.",
                    ((IERUItem)task).Name);
                return string.Empty;
            }

            return html;
        }

        /// <summary>
        /// Returns "0" for a zero duration before dividing, and also when the division or its
        /// formatting throws.
        /// </summary>
        private static string GetProgressPercent(IERUProjectTask task)
        {
            if (task.Duration == 0)
                return "0";

            try { return (task.Progress / task.Duration).ToString(); }
            catch { return "0"; }
        }

        /// <summary>
        /// Maps each listed status to a label; any value not listed gives null.
        /// </summary>
        private static string GetTaskStatusText( ERUTaskStatus status )
        {
            switch (status)
            {
                case ERUTaskStatus.eatsAhead:
                    return "Ahead";
                case ERUTaskStatus.eatsComplete:
                    return "Done";
                case ERUTaskStatus.eatsInProgress:
                    return "In Progress";
                case ERUTaskStatus.eatsNoStatus:
                    return "No Status";
                case ERUTaskStatus.eatsNotStarted:
                    return "Not Started";
                case ERUTaskStatus.eatsOnTime:
                    return "On Time";
                case ERUTaskStatus.eatsOverdue:
                    return "Overdue";
                case ERUTaskStatus.eatsTardy:
                    return "Tardy";
            }

            return null;
        }
        #endregion


        #region Poll Related
        /// <summary>
        /// Returns null when poll export is off. Otherwise it returns one DataItem per participant.
        /// A numberOfItems of -1 means no limit; any other value stops reading ballots once that
        /// many participant items exist, and this applies even to ballots of known participants.
        /// </summary>
        private Item[] CreateBallots(IERUPoll poll, Folder parent, int numberOfItems)
        {
            if (_customOptions != null && _customOptions.ExportPoll == false)
                return null;

            Dictionary<string, DataItem> pollParticipants = new Dictionary<string, DataItem>();
            List<DataItem> pollParticipantItems = new List<DataItem>();

            try
            {
                string pollId = ((IERUItem)poll).ID;
                ERUCollection pollEntries = poll.PollEntries;

                PropertySet propertySet;
                // Reuses the parent's first child property set if it has one. Otherwise it builds
                // one from the poll and registers it on the parent, so later calls find it.
                if (parent.ChildrenPropertySets.Count > 0)
                    propertySet = parent.ChildrenPropertySets[0];
                else
                {
                    propertySet = GetPropSetFromPoll(poll);
                    parent.ChildrenPropertySets.Add(propertySet);
                }

                IERURoom room = ((IERUItem)poll).Room;

                bool isAnonymous = false;
                foreach( IERUPollEntry entry in (IERUCollection)pollEntries )
                {
                    if (_psi.PausedSignaled)
                        WaitOne();

                    IERUItem topicItem = (IERUItem)entry;
                    Array choices = (Array)entry.Choices;

                    // Each entry's property ID is the poll ID followed by the entry ID; an entry
                    // with no matching property is skipped.
                    string propertyId =
                        pollId +
                        topicItem.ID;

                    Property property = null;
                    foreach (Property p in propertySet.Properties)
                    {
                        if (_psi.PausedSignaled)
                            WaitOne();

                        if (propertyId == p.Id)
                        {
                            property = p;
                            break;
                        }
                    }

                    if (property == null)
                        continue;

                    // Numbers anonymous ballots within this entry. It restarts for each entry, so
                    // "Anonymous User 1" is the same participant key in every entry and those
                    // ballots merge into one item.
                    int i = 1;

                    foreach (IERUBallot eBallot in (IERUCollection)entry.Ballots)
                    {
                        if (_psi.PausedSignaled)
                            WaitOne();

                        if (numberOfItems != -1 && pollParticipantItems.Count >= numberOfItems)
                            break;
                        
                        IERUItem item = (IERUItem)eBallot;
                        
                        string escId;
                        string displayName;
                        string loginName;
                        DataItem userBallot;

                        string createdBy = "";
                        string modifiedBy = "";

                        IERUMember creator = null;
                        IERUMember modifier = null;

                        // If the creator, its user or an ID lookup fails, the ballot is treated as
                        // anonymous. isAnonymous is set only for one specific COM error code and
                        // triggers the single warning after the loop.
                        try
                        {
                            creator = item.Creator;
                            modifier = item.Modifier;
                            escId = GetEcmEntityId(creator, room);
                            displayName = creator.User.DisplayName;
                            loginName = creator.User.LoginName;
                            createdBy = escId;
                            modifiedBy = GetEcmEntityId(modifier, room);
                        }
                        catch (Exception exc)
                        {
                            loginName = displayName = escId = "Anonymous User " + i++;

                            if (exc is ExternalException && ((ExternalException)exc).ErrorCode == -2147220957)
                                isAnonymous = true;
                        }
                        finally
                        {
                            NAR(creator);
                            NAR(modifier);
                        }

                        // Each participant key gets one DataItem, created on first sight. Later
                        // ballots from the same key only add values to it.
                        if (pollParticipants.ContainsKey(escId))
                            userBallot = pollParticipants[escId];
                        else
                        {
                            userBallot = new DataItem(parent, displayName + "'s Answers", parent.Path.Trim() + "/" + loginName, propertySet);

                            SetItemPropertyValue(userBallot, ERoomProperties.ItemTypeProperty, "Vote");
                            SetItemPropertyValue(userBallot, ERoomProperties.TitleProperty, displayName + "'s Answers");
                            SetItemPropertyValue(userBallot, ERoomProperties.IdProperty, item.ID);

                            if (!string.IsNullOrEmpty(createdBy))
                                SetItemPropertyValue(userBallot, ERoomProperties.CreatedByProperty, createdBy);

                            if (!string.IsNullOrEmpty(modifiedBy))
                                SetItemPropertyValue(userBallot, ERoomProperties.ModifiedByProperty, modifiedBy);

                            SetItemPropertyValue(userBallot, ERoomProperties.CreatedProperty, item.CreateDate);
                            SetItemPropertyValue(userBallot, ERoomProperties.ModifiedProperty, item.ModifyDate);

                            // The URL is first set to the parent's source URL, and then
                            // overwritten by the ballot's own URL when that can be built.
                            SetItemPropertyValue(userBallot, ERoomProperties.UrlProperty, parent.SourceItemURL);

                            try
                            {
                                SetItemPropertyValue(userBallot, ERoomProperties.UrlProperty, GetValidUrlValue(item.PrincipalItem.URL, item.Name));
                            }
                            catch { }

                            SetItemPropertyValue(userBallot, ERoomProperties.ItemPath, GetItemPath(item));
                            SetItemPropertyValue(userBallot, ERoomProperties.ParentFolderName, parent.Name);

                            pollParticipantItems.Add(userBallot);
                            pollParticipants[escId] = userBallot;
                        }

                        ERUCollection votes = eBallot.Votes;
                        List<string> values = new List<string>(((IERUCollection)votes).Count);

                        // Write-in votes keep their text. Other votes look up the choice label by
                        // index in the entry's Choices array.
                        foreach( IERUVote vote in (IERUCollection)votes )
                        {
                            if (_psi.PausedSignaled)
                                WaitOne();

                            if (vote.IsWriteIn)
                                values.Add(vote.WriteIn);
                            else
                                values.Add(choices.GetValue(vote.Choice).ToString());
                        }

                        // All of this ballot's vote values are added under the property that
                        // belongs to this entry.
                        userBallot.AddPropertyValue(property, values.ToArray());
                    }
                }

                // One warning for the whole poll, written to the log as an error and to the report
                // as a warning.
                if (isAnonymous)
                {
                    string msg = string.Format("Unable to retrieve names of participant users in the poll '{0}' Id='{1}'. The users will be read as 'Anonymous user'. In order to display real user names you can change the poll's display settings to 'Everybody' under 'Show the votes cast to'.", parent.Name, pollId);
                    Log.WriteLine(LogLevel.Error, this, msg);
                    ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, msg);
                }
            }
            catch (Exception exc)
            {
                // On failure the participant items built so far are still returned, not an empty
                // array.
                int errCode = exc is ExternalException ? ((ExternalException)exc).ErrorCode : -1;
                Log.WriteLine(LogLevel.Error, this, "Failed reading votes of poll{0}: {1}",
                    errCode != -1 ? " (Error Code: " + errCode + ")" : "", parent.Name, exc);

                ExecutionReport.AddEntry(
                    ExecutionReportEntryType.Error,
                    "Failed reading votes of poll: {0}. See logs for details.",
                    parent.Name);
            }

            return pollParticipantItems.ToArray();
        }
        #endregion
    }
}

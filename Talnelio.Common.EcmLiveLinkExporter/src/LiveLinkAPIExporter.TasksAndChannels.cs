/*
 * Turns the contents of a LiveLink task list or task group, and of a news channel, into exported
 * items. Each method fills a queue with child records from GetSubItems and works through it in
 * breadth-first order. Containers add their children to the back of the queue and become
 * DataItems. Documents and aliases are not items of their own: they are folded into the item whose
 * id matches their ParentId, through idToItemMap. The task path also builds a property set for
 * each task list, with a Milestone choice property that grows as milestones are found, and sets
 * milestone task counts after the loop. Both loops wait when a pause is signalled; a
 * StopExportException either pauses the export or is rethrown, and any other error is logged and
 * the loop moves on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.opentext.api;
using HtmlAgilityPack;
using Talnelio.Common;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Newtonsoft.Json;

namespace Talnelio.Common.EcmLiveLinkExporter
{
  public partial class LiveLinkAPIExporter : PauseAndResume, IEcmXmlStoreExporter, IFolderByIdResolver, ISecurityExporter
  {
    #region CreateTasksItems

    /// <summary>
    /// Returns the tasks, groups and milestones under a task list or task group. A numberOfItems of
    /// -1 means no limit. Only created items count towards the limit, because documents and aliases
    /// never add to itemsList.
    /// </summary>
    private Item[] CreateTasksItems(Folder parent, int numberOfItems, IEnumerable<PropertyValuePair> filters, bool useORcondtion)
    {
      // Waits on a pending pause before any server call is made.
      if (_psi.PausedSignaled)
        WaitOne();

      List<Item> itemsList = new List<Item>();
      // Counts tasks per milestone object id as tasks are read. The counts are applied only after
      // the loop, because a milestone can be dequeued before or after the tasks that refer to it.
      Dictionary<int, int> milestoneIdToTasksCountMap = new Dictionary<int, int>();
      List<Item> taskMilestonesItems = new List<Item>();

      int parentId = (int)parent.GetPropertyValue(LiveLinkProperties.IdProperty);
      int volId = (int)parent.GetPropertyValue(LiveLinkProperties.VolIdProperty);
      int parentType = (int)parent.GetPropertyValue(LiveLinkProperties.ItemTypeProperty);
      Queue<LLValue> folderItemsQueue;
      if (parentType == (int)LiveLinkType.TaskList)
      {
        // For a task list, GetSubItems gets -parentId as its first argument and parentId in the
        // volume position. A task group passes its own id and volume id.
        folderItemsQueue = new Queue<LLValue>(GetSubItems(-parentId, parentId, parent.Name, _getTasksQuery, filters, useORcondtion));
      }
      else if (parentType == (int)LiveLinkType.TaskGroup)
      {
        folderItemsQueue = new Queue<LLValue>(GetSubItems(parentId, volId, parent.Name, _getTasksQuery, filters, useORcondtion));
      }
      else
      {
        // Any other parent type gives an empty queue, so the method returns an empty array. The
        // property set below is still created and registered.
        folderItemsQueue = new Queue<LLValue>(0);
      }

      Dictionary<int, Item> idToItemMap = new Dictionary<int, Item>();

      // The milestone property id includes the list id, so each list has its own choice property;
      // parentId 4021 gives "milestone 4021". Its default value is "None".
      string milestoneLookupId = "milestone " + parentId.ToString();
      string milestoneLookupTitle = "Milestone";
      PropertyType milestonePropertyType = PropertyType.Choice;
      Property milestoneProperty = new Property(milestoneLookupId, milestoneLookupTitle, milestonePropertyType, "None") { Restricted = true };
      PropertySet taskListPropertySet;
      taskListPropertySet = LiveLinkPropertySets.GetTaskListPropertySet(parent.Name.Trim(), parentId.ToString());
      taskListPropertySet.AddProperty(milestoneProperty);            
      // Each call adds one more set to CustomizedLiveLinkPropertySets.
      LiveLinkPropertySets.CustomizedLiveLinkPropertySets.Add(taskListPropertySet);
      // _idToPropertySet is shared, so writes to it are locked. The indexer replaces any earlier
      // set with the same Id instead of throwing.
      lock (_idToPropertySet)
      {
        _idToPropertySet[taskListPropertySet.Id] = taskListPropertySet;
      }

      // Counts aliases across the whole call, not per item. The first alias uses the shared
      // LiveLinkAttachmentProperty. Later aliases get new RichText properties,
      // LiveLinkTaskListAlias1, LiveLinkTaskListAlias2 and so on, even when they belong to
      // different tasks.
      var alias_number = 0;
      while (folderItemsQueue.Count > 0)
      {
        // The limit is checked before dequeuing. Each pass adds at most one item, so the result
        // never exceeds numberOfItems.
        if (numberOfItems != -1 && itemsList.Count >= numberOfItems)
          break;

        LLValue llValue = folderItemsQueue.Dequeue();
        int id = llValue.toInteger("Id");
        int pId = llValue.toInteger("ParentId");
        int volumeId = llValue.toInteger("VolumeId");
        string name = LLValueUtil.GetValue(llValue, "Name");
        LiveLinkType type = (LiveLinkType)llValue.toInteger("SubType");

        try
        {
          // Document-like children become attachments of the task they sit under; they never
          // become items themselves.
          if (type == LiveLinkType.Document || type == LiveLinkType.TextDocument || type == LiveLinkType.QueryFile)
          {
            Item taskItem;
            // taskItem stays null when the parent id has not been mapped, either because it was
            // not processed before this entry or because it is not a created item.
            idToItemMap.TryGetValue(pId, out taskItem);

            if (_customOptions.ExportAttachments && taskItem != null)
            {
              // The current version is fetched so that the download URL points at it.
              int version = GetObjectVersion(id, volumeId);
              taskItem.AddAttachment(GetValidFileSystemName(name), "",
                                     GetObjectDownloadUrl(id, version));
            }
            // The Attachments flag is set only when the owning item was found in idToItemMap.
            if (taskItem != null)
              SetItemPropertyValue(taskItem, LiveLinkProperties.AttachmentsProperty, taskItem != null);
          }
          else if (type == LiveLinkType.Alias)
          {
            Item taskItem;
            idToItemMap.TryGetValue(pId, out taskItem);

            // OriginDataID holds the alias target. If it is undefined, the entry is skipped with a
            // warning.
            LLValue originDataIdvalue = llValue.toValue("OriginDataID");
            if (!originDataIdvalue.isDefined())
            {
              Log.WriteLine(LogLevel.Warn, LogName, "Alias Id '{0}' is not point to any item.", id);
              continue;
            }

            int originId = originDataIdvalue.toInteger();
            LLValue originInfo = new LLValue();
            // The target is looked up with volume 0. If the lookup returns a nonzero status, the
            // alias is dropped with no log entry.
            if (_llsessionImpers.GetObjectInfo(0, originId, originInfo) == 0)
            {
              LiveLinkType originType = (LiveLinkType)originInfo.toInteger("Subtype");

              string originUrl;
              Property attachmentProperty;
              // Document types get a direct fetch URL. For id 77 at version 3, the URL is
              // _basicUrl + "/" + the encoded name + "?func=doc.fetch&nodeId=77&vernum=3". Other
              // types use GetObjectUrl.
              if (originType == LiveLinkType.Document ||
                  originType == LiveLinkType.TextDocument ||
                  originType == LiveLinkType.XMLDTD)
              {
                string originName = LLValueUtil.GetValue(originInfo, "Name");
                int version = originInfo.toInteger("VERSIONNUM");
                originUrl = _basicUrl + "/" + Utils.UrlEncode(originName) +
                              "?func=doc.fetch&nodeId=" + originId + "&vernum=" + version;
              }
              else
              {
                originUrl = GetObjectUrl(originInfo);
              }

              if (alias_number > 0)
              {
                attachmentProperty = new Property("LiveLinkTaskListAlias" + alias_number, "LiveLinkTaskListAlias" + alias_number, PropertyType.RichText);
                taskListPropertySet.AddProperty(attachmentProperty);
                taskItem.PropertySet.AddProperty(attachmentProperty);
              }
              else
              {
                attachmentProperty = LiveLinkProperties.LiveLinkAttachmentProperty;
              }
              alias_number++;
              // Stored as "url, aliasName".
              SetItemPropertyValue(taskItem, attachmentProperty, string.Format("{0}, {1}", originUrl, name));
              // Categories are read for the alias id but written to the owning task, replacing the
              // values set when the task was created.
              SetItemPropertyValue(taskItem, LiveLinkProperties.CategoryProperty, GetCategoriesName(volumeId, id, taskItem.Name, 0));
              SetItemPropertyValue(taskItem, LiveLinkProperties.CategoriesProperty, GetObjectCategories(volumeId, id, 0));
            }
          }
          else
          {
            // Children are added to the back of the queue, so they are handled after this entry
            // has been put in idToItemMap. Attachments and aliases rely on that order to find
            // their owner.
            if (llValue.toInteger("ChildCount") > 0)
            {
              foreach (LLValue childLlValue in GetSubItems(id, volumeId, parent.Name, _getTasksQuery, filters, useORcondtion))
              {
                folderItemsQueue.Enqueue(childLlValue);
              }
            }

            LLValue extendedInfo = new LLValue();
            // A failed lookup is only logged. The item is still built with whatever extendedInfo
            // holds.
            int status = _llsessionImpers.GetObjectInfo(volumeId, id, extendedInfo);
            if (status != 0)
            {
              Log.WriteLine(LogLevel.Error, LogName, "Failed getting object {0} info: {1}", id, GetErrorMessage(status));
            }
            int version = extendedInfo.toInteger("VersionNum");

            // The object id serves as the item's name and as its fourth argument. Its property set
            // comes from the list's taskListPropertySet and the object version.
            DataItem taskItem = new DataItem(parent, id.ToString(), GetObjectUrl(llValue), GetItemPropertySet(volumeId, id, version, taskListPropertySet, -1), id.ToString(), "");
            taskItem.InheritSecurity = true;
            // Entries without a positive ParentId are attributed to the task list itself.
            SetItemPropertyValue(taskItem, LiveLinkProperties.ParentIdProperty, pId > 0 ? pId : parentId);
            // Starts as false. A document child processed later sets it to true.
            SetItemPropertyValue(taskItem, LiveLinkProperties.AttachmentsProperty, false);
            SetItemPropertyValue(taskItem, LiveLinkProperties.TitleProperty, name);
            SetItemPropertyValue(taskItem, LiveLinkProperties.ItemTypeProperty, (int)type);
            SetItemPropertyValue(taskItem, LiveLinkProperties.ItemTypeTextProperty, LLUtils.GetSubtypeText((int)type));
            SetItemPropertyValue(taskItem, LiveLinkProperties.IdProperty, id);
            SetItemPropertyValue(taskItem, LiveLinkProperties.VolIdProperty, volumeId);
            SetItemPropertyValue(taskItem, LiveLinkProperties.IsMilestoneProperty, type == LiveLinkType.TaskMilestone);
            AssignItemPropertyValue(taskItem, LiveLinkProperties.ModifiedProperty, llValue, "ModifyDate");
            AssignItemPropertyValue(taskItem, LiveLinkProperties.CreatedProperty, llValue, "CreateDate");
            // UserId fills both CreatedBy and OwnedBy.
            AssignItemPropertyValue(taskItem, LiveLinkProperties.CreatedByProperty, llValue, "UserId");
            AssignItemPropertyValue(taskItem, LiveLinkProperties.OwnedByProperty, llValue, "UserId");
            AssignItemPropertyValue(taskItem, LiveLinkProperties.DescriptionProperty, llValue, "Comment");
            if (type == LiveLinkType.Task)
            {
              AssignItemPropertyValue(taskItem, LiveLinkProperties.AssignedToProperty, extendedInfo, "AssignedTo");
              // Priority and status each have their own empty catch, so a missing or malformed
              // field leaves the property unset without dropping the task.
              try
              {
                LLValue priorityLlValue = extendedInfo.toValue("Priority");
                if (priorityLlValue.isDefined())
                {
                  SetItemPropertyValue(taskItem, LiveLinkProperties.PriorityProperty, LLUtils.GetPriorityText(priorityLlValue.toInteger()));
                }
              }
              catch
              {
              }
              try
              {
                // Status is read from the listing record, while Priority comes from extendedInfo.
                LLValue statusLlValue = llValue.toValue("Status");
                if (statusLlValue.isDefined())
                {
                  SetItemPropertyValue(taskItem, LiveLinkProperties.StatusProperty, LLUtils.GetTaskStatusText(statusLlValue.toInteger()));
                }
              }
              catch
              {
              }
              AssignItemPropertyValue(taskItem, LiveLinkProperties.DateCompleteProperty, extendedInfo, "DateCompleted");
              try
              {
                // Task have a reference to the TaskMilestone object.
                string milestoneName = null;
                // Milestone holds the id of the task's milestone object. If it is undefined, the
                // milestone property is not set at all.
                LLValue milestoneLlValue = extendedInfo.toValue("Milestone");
                if (milestoneLlValue.isDefined())
                {
                  int milestoneObjectId = milestoneLlValue.toInteger();
                  if (milestoneObjectId != 0)
                  {
                    // The count goes up even if the name lookup below fails.
                    if (milestoneIdToTasksCountMap.ContainsKey(milestoneObjectId))
                    {
                      milestoneIdToTasksCountMap[milestoneObjectId]++;
                    }
                    else
                    {
                      milestoneIdToTasksCountMap[milestoneObjectId] = 1;
                    }

                    LLValue milestoneExtendedInfo = new LLValue();
                    status = _llsessionImpers.GetObjectInfo(volumeId, milestoneObjectId, milestoneExtendedInfo);
                    if (status == 0)
                    {
                      milestoneName = LLValueUtil.GetValue(milestoneExtendedInfo, "Name");
                    }
                    else
                    {
                      Log.WriteLine(LogLevel.Error, LogName, "Failed getting milestone object {0} info: {1}", milestoneObjectId, GetErrorMessage(status));
                    }
                  }

                  // A name is added to the choices only once. A task with milestone id 0, or with
                  // a failed lookup, gets "None".
                  if (!string.IsNullOrEmpty(milestoneName) && Array.IndexOf(milestoneProperty.Choices.ToArray(), milestoneName) == -1)
                  {
                    milestoneProperty.Choices.Add(milestoneName);
                  }
                  SetItemPropertyValue(taskItem, milestoneProperty, !string.IsNullOrEmpty(milestoneName) ? milestoneName : "None");
                }
              }
              catch (StopExportException)
              {
                // Inside the milestone lookup, a pause from error only pauses, and the task is
                // still created. Otherwise the exception is rethrown to the outer handler.
                if (IsPauseFromError)
                {
                  Log.WriteLine(LogLevel.Error, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
                  PauseWhileError();
                }
                else
                {
                  throw;
                }
              }
              catch (Exception ex)
              {
                // Other milestone errors are logged, and the task is still built and returned.
                Log.WriteLine(LogLevel.Error, LogName, "Failed to get milestone object.", ex);
              }

            }
            if (type == LiveLinkType.TaskMilestone)
            {
              // A milestone's own title is added to the choices, so milestones with no tasks are
              // still selectable.
              string titleValue = (string)taskItem.GetPropertyValue(LiveLinkProperties.TitleProperty);
              if (!milestoneProperty.Choices.Contains(titleValue))
              {
                milestoneProperty.Choices.Add(titleValue);
              }
              // Kept so that TasksCount can be set once all tasks have been counted.
              taskMilestonesItems.Add(taskItem);
            }
            AssignItemPropertyValue(taskItem, LiveLinkProperties.DateDueProperty, extendedInfo, "DateDue");
            AssignItemPropertyValue(taskItem, LiveLinkProperties.DateStartProperty, extendedInfo, "DateStarted");
            SetItemPropertyValue(taskItem, LiveLinkProperties.CategoryProperty, GetCategoriesName(volumeId, id, taskItem.Name, 0));
            SetItemPropertyValue(taskItem, LiveLinkProperties.CategoriesProperty, GetObjectCategories(volumeId, id, 0));

            // ExtendedData, when present, carries the Comments and Instructions.
            LLValue amendmentExtendedInfo = extendedInfo.toValue("ExtendedData");
            if (amendmentExtendedInfo.isDefined())
            {
              AssignItemPropertyValue(taskItem, LiveLinkProperties.CommentsProperty, amendmentExtendedInfo, "Comments");
              AssignItemPropertyValue(taskItem, LiveLinkProperties.InstructionsProperty, amendmentExtendedInfo, "Instructions");
            }

            SetItemPropertyValue(taskItem, LiveLinkProperties.ParentFolderNameProperty, parent.Name);
            SetItemPropertyValue(taskItem, LiveLinkProperties.FolderPathProperty, parent.Path);
            SetItemPropertyValues(llValue, taskItem, -1);

            // The item is mapped only after it is fully built, for the document and alias entries
            // that follow it.
            idToItemMap[id] = taskItem;
            itemsList.Add(taskItem);
          }
        }
        catch (StopExportException)
        {
          // On a server-side stop, the export pauses and the loop moves to the next entry. The
          // entry that was being processed produces no item.
          if (IsPauseFromError)
          {
            Log.WriteLine(LogLevel.Error, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
            PauseWhileError();
          }
          else
          {
            throw;
          }
        }
        catch (Exception ex)
        {
          // A pending pause is honoured before the error is recorded in the execution report and
          // the log. The loop then continues.
          if (_psi.PausedSignaled)
            WaitOne();

          _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed reading item '" + name + "'. See log for details.");
          Log.WriteLine(LogLevel.Error, LogName, "Failed reading item: " + name, ex);
        }
      }

      // fix the milestone tasks - assign the count
      foreach (Item milestoneTask in taskMilestonesItems)
      {
        // Milestones with no counted task in this call get no TasksCount value.
        int milestoneId = (int)milestoneTask.GetPropertyValue(LiveLinkProperties.IdProperty);
        if (milestoneIdToTasksCountMap.ContainsKey(milestoneId))
        {
          SetItemPropertyValue(milestoneTask, LiveLinkProperties.TasksCountProperty, milestoneIdToTasksCountMap[milestoneId]);
        }
      }

      // Items are returned in queue order: top-level entries first, then deeper levels.
      return itemsList.ToArray();
    }

    #endregion

    /// <summary>
    /// Same queue walk for a news channel, with a few differences. No ChildCount check is made,
    /// there is no milestone handling, and items share CustomizedNewsPropertySet instead of a set
    /// built for this channel.
    /// </summary>
    private Item[] CreateChannelItems(Folder parent, int numberOfItems, IEnumerable<PropertyValuePair> filters, bool useORcondtion)
    {
      if (_psi.PausedSignaled)
        WaitOne();

      List<Item> itemsList = new List<Item>();

      int parentId = (int)parent.GetPropertyValue(LiveLinkProperties.IdProperty);
      int volId = (int)parent.GetPropertyValue(LiveLinkProperties.VolIdProperty);
      // The channel is always queried with -parentId and parentId, whatever its type. volId is
      // used only for the image lookup.
      Queue<LLValue> folderItemsQueue = new Queue<LLValue>(GetSubItems(-parentId, parentId, parent.Name, _getChannelsQuery, filters, useORcondtion));

      Dictionary<int, Item> idToItemMap = new Dictionary<int, Item>();

      // Counts aliases across the whole channel, as in the task path. The extra LiveLinkNewsAlias
      // properties are added to the shared NewsPropertySet.
      var alias_number = 0;
      while (folderItemsQueue.Count > 0)
      {
        // Same limit rule as the task path: only created news items count.
        if (numberOfItems != -1 && itemsList.Count >= numberOfItems)
          break;

        LLValue llValue = folderItemsQueue.Dequeue();
        int id = llValue.toInteger("Id");
        int pId = llValue.toInteger("ParentId");
        int volumeId = llValue.toInteger("VolumeId");
        string name = LLValueUtil.GetValue(llValue, "Name");
        LiveLinkType type = (LiveLinkType)llValue.toInteger("SubType");

        try
        {
          if (type == LiveLinkType.Document || type == LiveLinkType.TextDocument || type == LiveLinkType.QueryFile)
          {
            Item channelItem;
            // channelItem is null when no item with id ParentId has been created yet.
            idToItemMap.TryGetValue(pId, out channelItem);

            if (_customOptions.ExportAttachments && channelItem != null)
            {
              int version = GetObjectVersion(id, volumeId);
              channelItem.AddAttachment(GetValidFileSystemName(name), "",
                                        GetObjectDownloadUrl(id, version));
            }

            if (channelItem != null)
              SetItemPropertyValue(channelItem, LiveLinkProperties.AttachmentsProperty, channelItem != null);
          }
          else if (type == LiveLinkType.Alias)
          {
            Item newsItem;
            // newsItem is the item that owns this alias, found by ParentId.
            idToItemMap.TryGetValue(pId, out newsItem);

            LLValue originDataIdvalue = llValue.toValue("OriginDataID");
            if (!originDataIdvalue.isDefined())
            {
              Log.WriteLine(LogLevel.Warn, LogName, "Alias Id '{0}' is not point to any item.", id);
              continue;
            }

            int originId = originDataIdvalue.toInteger();
            LLValue originInfo = new LLValue();
            // A failed target lookup drops the alias without logging.
            if (_llsessionImpers.GetObjectInfo(0, originId, originInfo) == 0)
            {
              LiveLinkType originType = (LiveLinkType)originInfo.toInteger("Subtype");

              string originUrl;
              Property attachmentProperty;
              if (originType == LiveLinkType.Document ||
                  originType == LiveLinkType.TextDocument ||
                  originType == LiveLinkType.XMLDTD)
              {
                string originName = LLValueUtil.GetValue(originInfo, "Name");
                int version = originInfo.toInteger("VERSIONNUM");
                originUrl = _basicUrl + "/" + Utils.UrlEncode(originName) +
                              "?func=doc.fetch&nodeId=" + originId + "&vernum=" + version;
              }
              else
              {
                originUrl = GetObjectUrl(originInfo);
              }

              if (alias_number > 0)
              {
                attachmentProperty = new Property("LiveLinkNewsAlias" + alias_number, "LiveLinkNewsAlias" + alias_number, PropertyType.RichText);
                LiveLinkPropertySets.NewsPropertySet.AddProperty(attachmentProperty);
                newsItem.PropertySet.AddProperty(attachmentProperty);
              }
              else
              {
                attachmentProperty = LiveLinkProperties.LiveLinkAttachmentProperty;
              }
              alias_number++;

              // Stored as "url, aliasName"; the categories of the alias then replace those of the
              // owning item.
              SetItemPropertyValue(newsItem, attachmentProperty, string.Format("{0}, {1}", originUrl, name));
              SetItemPropertyValue(newsItem, LiveLinkProperties.CategoryProperty, GetCategoriesName(volumeId, id, newsItem.Name, 0));
              SetItemPropertyValue(newsItem, LiveLinkProperties.CategoriesProperty, GetObjectCategories(volumeId, id, 0));
            }
          }
          else
          {
            // Every news-level entry is queried for children, unlike tasks, which are queried only
            // when ChildCount is above zero.
            foreach (LLValue childLlValue in GetSubItems(id, volumeId, parent.Name, _getChannelsQuery, filters, useORcondtion))
            {
              folderItemsQueue.Enqueue(childLlValue);
            }

            LLValue extendedInfo = new LLValue();
            // A failed lookup is only logged, and processing continues.
            int status = _llsessionImpers.GetObjectInfo(volumeId, id, extendedInfo);
            if (status != 0)
            {
              Log.WriteLine(LogLevel.Error, LogName, "Failed getting object {0} info: {1}", id, GetErrorMessage(status));
            }
            // The version comes from "Major". It stays 0 when the field is missing or reading it
            // throws.
            int version = 0;
            try
            {
              if (extendedInfo.toValue("Major").isDefined())
                version = extendedInfo.toInteger("Major");
            }
            catch { }

            // A version of 0 gives an empty version string; a Major of 2 gives "2".
            // GetItemPropertySet is always called with version 0.
            DataItem newsItem = new DataItem(parent, id.ToString(), GetObjectUrl(llValue), GetItemPropertySet(volumeId, id, 0, LiveLinkPropertySets.CustomizedNewsPropertySet, -1), id.ToString(), version != 0 ? version.ToString() : "");
            newsItem.InheritSecurity = true;
            SetItemPropertyValue(newsItem, LiveLinkProperties.AttachmentsProperty, false);
            SetItemPropertyValue(newsItem, LiveLinkProperties.TitleProperty, name);
            SetItemPropertyValue(newsItem, LiveLinkProperties.ItemTypeProperty, (int)type);
            SetItemPropertyValue(newsItem, LiveLinkProperties.ItemTypeTextProperty, LLUtils.GetSubtypeText((int)type));
            SetItemPropertyValue(newsItem, LiveLinkProperties.IdProperty, id);
            SetItemPropertyValue(newsItem, LiveLinkProperties.VolIdProperty, volumeId);
            AssignItemPropertyValue(newsItem, LiveLinkProperties.ModifiedProperty, llValue, "ModifyDate");
            AssignItemPropertyValue(newsItem, LiveLinkProperties.CreatedProperty, llValue, "CreateDate");
            AssignItemPropertyValue(newsItem, LiveLinkProperties.CreatedByProperty, llValue, "UserId");
            AssignItemPropertyValue(newsItem, LiveLinkProperties.OwnedByProperty, llValue, "UserId");
            AssignItemPropertyValue(newsItem, LiveLinkProperties.DescriptionProperty, llValue, "Comment");
            AssignItemPropertyValue(newsItem, LiveLinkProperties.DateEffectiveProperty, extendedInfo, "DateEffective");
            AssignItemPropertyValue(newsItem, LiveLinkProperties.DateExpirationProperty, extendedInfo, "DateExpiration");
            SetItemPropertyValue(newsItem, LiveLinkProperties.CategoryProperty, GetCategoriesName(volumeId, id, newsItem.Name, 0));
            SetItemPropertyValue(newsItem, LiveLinkProperties.CategoriesProperty, GetObjectCategories(volumeId, id, 0));

            LLValue extendedData = extendedInfo.toValue("ExtendedData");
            if (extendedData.isDefined())
            {
              AssignItemPropertyValue(newsItem, LiveLinkProperties.HeadlineProperty, extendedData, "Headline");
              AssignItemPropertyValue(newsItem, LiveLinkProperties.StoryProperty, extendedData, "Story");

              // ImageID points to an image document, which is looked up on the channel's volume
              // (volId), not the item's.
              if (extendedData.toValue("ImageID").isDefined())
              {
                int imageObjectId = extendedData.toInteger("ImageID");
                LLValue att2LLValue = new LLValue();
                // If the image lookup fails, no Image property is set and nothing is logged.
                if(_llsessionImpers.GetObjectInfo(volId, imageObjectId, att2LLValue) == 0){
                  string imageName = LLValueUtil.GetValue(att2LLValue, "Name");
                  int imageVersion = att2LLValue.toInteger("VERSIONNUM");
                  string imageUrl = _basicUrl + "/" + Utils.UrlEncode(imageName) +
                                    "?func=doc.fetch&nodeId=" + imageObjectId + "&vernum=" + imageVersion;
                  // Stored as "url, imageName", with the URL built the same way as for document
                  // aliases.
                  SetItemPropertyValue(newsItem, LiveLinkProperties.ImageProperty, string.Format("{0}, {1}", imageUrl, imageName));
                }
              }
            }

            SetItemPropertyValue(newsItem, LiveLinkProperties.ParentFolderNameProperty, parent.Name);
            SetItemPropertyValue(newsItem, LiveLinkProperties.FolderPathProperty, parent.Path);
            SetItemPropertyValues(llValue, newsItem, -1);

            // The item is mapped after it is fully built, so that later attachments and aliases
            // can find it.
            idToItemMap[id] = newsItem;
            itemsList.Add(newsItem);
          }
        }
        catch (StopExportException)
        {
          if (IsPauseFromError)
          {
            // Pauses and continues with the next entry. If the stop is not a pause from error, it
            // is rethrown out of the method.
            Log.WriteLine(LogLevel.Error, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
            PauseWhileError();
          }
          else
          {
            throw;
          }
        }
        catch (Exception ex)
        {
          // Waits on a pending pause, then records the failure. The entry is skipped and the loop
          // continues.
          if (_psi.PausedSignaled)
            WaitOne();

          _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed reading item '" + name + "'. See logs for details.");
          Log.WriteLine(LogLevel.Error, LogName, "Failed reading item: " + name, ex);
        }
      }

      // Returns the news items in the order they were dequeued.
      return itemsList.ToArray();
    }
  }
}

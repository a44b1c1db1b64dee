/*
 * Builds export items for eRoom calendar events and threaded comments, and answers the exporter's
 * security queries for folders and items. CreateCalendarEvent turns one event into a DataItem plus
 * any rich-text, poll-folder and attachment items, filling properties through
 * SetItemPropertyValue, which drops empty values and converts dates with _serverTimeZone. Two
 * dictionaries link the halves: _folderToContainer maps export folders, including the poll folders
 * made here, to eRoom objects for GetFolderACL, and _itemToERoomItem maps exported items to eRoom
 * objects for GetItemACL, which drops non-container entries after reading their ACL. Room ACLs use
 * three per-room groups built under _lockCacheUsage and kept in Cache.
 */
namespace Talnelio.Common.EcmERoomExporter
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Talnelio.Common.ExecutionReport;
    using System.Linq;
    using System.Text;
    using System.Web;
    using Talnelio.Common.EcmExporter;
    using eRoom.eRoomAPI;
    using System.Reflection;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    #endregion
    #region Class: eRoom

    public partial class ERoomExporter : PauseAndResume, IEcmXmlStoreExporter
    {
        #region Public Methods [IEcmXmlStoreExporter Implementation]

        /// <summary>
        /// Returns null only when options exist and calendar export is off; otherwise an array
        /// ordered as rich-text and poll items, then the event item, then its attachments. Failures
        /// in optional parts are logged and the item is still returned.
        /// </summary>
        private Item[] CreateCalendarEvent(IERUCalendarEvent calEvent, Folder parent)
        {
            if (_customOptions != null)
            {
                if (_customOptions.ExportCalender == false)
                {
                    return null;
                }
            }

            IERUItem item = calEvent as IERUItem;
            IERUCalendarEventPage page = calEvent as IERUCalendarEventPage;
            Item newItem = null;
            List<Item> items = new List<Item>();
            // The facility-specific property set wins; the generic calendar set is used when none
            // is registered for this facility.
            PropertySet propertySet = GetPropertySetByFacility(item.Room.Facility.URLName, ItemType.Calendar) ?? ERoomPropertySets.CalendarPropertySet;

            try
            {
                // Blocks here while a pause is signalled, so no item is started during a pause.
                if (_psi.PausedSignaled)
                {
                    base.WaitOne();
                }
                
                              
                newItem = new DataItem(
                    parent, 
                    item.Name, 
                    parent.Path.Trim() + "/" + item.Name, 
                    propertySet,
                    null,
                    null,
                    null,
                    true); //marked as exported

                IERURoom room = item.Room;
                SetItemPropertyValue(newItem, ERoomProperties.ItemTypeProperty, "Calendar Event");
                SetItemPropertyValue(newItem, ERoomProperties.TitleProperty, item.Name);
                SetItemPropertyValue(newItem, ERoomProperties.IdProperty, item.ID);
                SecurityEntity user = GetUser(item.Creator, room);
                if (user != null)
                {
                    SetItemPropertyValue(newItem, ERoomProperties.CreatedByProperty, user.Id);
                }
                user = GetUser(item.Modifier, room);
                if (user != null)
                {
                    SetItemPropertyValue(newItem, ERoomProperties.ModifiedByProperty, user.Id);
                }
                SetItemPropertyValue(newItem, ERoomProperties.CreatedProperty, item.CreateDate);
                SetItemPropertyValue(newItem, ERoomProperties.ModifiedProperty, item.ModifyDate);

                SetCustomFieldPropertyValue(item, newItem, propertySet);


                // An event without a time keeps only its day at midnight with Local kind, so
                // SetItemPropertyValue converts it from server time like any other date.
                DateTime date = calEvent.Date;
                if (!calEvent.HasTime)
                {
                    date = DateTime.SpecifyKind(date.Date, DateTimeKind.Local);
                }
                SetItemPropertyValue(newItem, ERoomProperties.StartAtProperty, date);
                int duration = calEvent.Duration;
                // A duration of -1 is stored as 0, so an event with no length ends at its start.
                if (duration == -1)
                {
                    duration = 0;
                }
                SetItemPropertyValue(newItem, ERoomProperties.DurationProperty, duration);
                // End is start plus duration in minutes, e.g. a 10:00 start with 90 minutes gives
                // 11:30. For recurring events both values are set again further down.
                SetItemPropertyValue(newItem, ERoomProperties.EndAtProperty, date.AddMinutes(duration));
                SetItemPropertyValue(newItem, ERoomProperties.CalendarDescriptionTextProperty, page.Description.Text);
                // Rich-text conversion can append extra items (such as embedded content) to items,
                // which is why the shared list is passed in.
                SetItemPropertyValueRichText(item, newItem, ERoomProperties.CalendarDescriptionHtmlProperty,
                    page.Description.Html, items);
                // A failure reading the principal item's URL only leaves the URL property unset;
                // the rest of the item is still built.
                try
                {
                    SetItemPropertyValue(newItem, ERoomProperties.UrlProperty, 
                        GetValidUrlValue(item.PrincipalItem.URL, item.Name));
                }
                catch { }

                SetItemPropertyValue(newItem, ERoomProperties.ItemPath, GetItemPath(item));
                SetItemPropertyValue(newItem, ERoomProperties.ParentFolderName, parent.Name);

                try
                {
                    string communityName = GetCommunityName(room);
                    string roomName = SecurityUtils.GetRoomURLName(room);
                    List<string> members = new List<string>();
                    // Each participant is mapped to an ECM entity ID for this community and room;
                    // members that map to no ID are skipped, and NAR is called on every member
                    // after use.
                    foreach (IERUMember member in (IERUCollection)calEvent.Participants.Members)
                    {
                        string ecmEntityId = GetEcmEntityId(member, communityName, roomName);
                        if (!string.IsNullOrEmpty(ecmEntityId))
                        {
                            members.Add(ecmEntityId);
                        }
                        NAR(member);
                    }
                    // An empty array is dropped by SetItemPropertyValue, so events with no
                    // mappable participants get no participants value.
                    SetItemPropertyValue(newItem, ERoomProperties.ParticipantsProperty, members.ToArray());
                    if (!String.IsNullOrEmpty(calEvent.OtherParticipants))
                    {
                        SetItemPropertyValue(newItem, ERoomProperties.OtherParticipantsProperty,
                                             calEvent.OtherParticipants);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Error, this, "Failed creating event's members: {0}", item.Name, ex);
                    ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Failed creating event's members: {0}. See logs for details.", item.Name);
                }

                try
                {
                    // Only topic events carry polls and comments. Polls are numbered in collection
                    // order so each gets its own folder name and link property.
                    if (item is IERUTopic)
                    {
                        IERUTopic topic = item as IERUTopic;
                        int cntPollItem = 0;
                        foreach (IERUItem topicItem in (IERUCollection)topic.TopicItems)
                        {                            
                            if (topicItem is IERUPoll)
                            {
                                cntPollItem++;
                                CreateAndSetItemPoll(newItem, items, item, topicItem, cntPollItem);
                            }
                        }


                        if (_customOptions.ExportCommentsAsText)
                        {
                            SetItemPropertyValue(newItem, ERoomProperties.CommentsProperty, eRoomCommentsUtils.GetTopicCommentsText(item as IERUTopic));
                        }
                        if (_customOptions.ExportCommentsAsHtml)
                        {
                            SetItemPropertyValue(newItem, ERoomProperties.CommentsHtmlProperty, eRoomCommentsUtils.GetTopicCommentsHtml(item as IERUTopic));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Error, this, "Failed creating event's comment: {0}", item.Name, ex);
                    ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Failed creating event's comment: {0}. See logs for details.", item.Name);
                }

                // IsRecurring is always written; start, end and recurrence are overwritten only
                // when a real recurrence pattern exists.
                SetItemPropertyValue(newItem, ERoomProperties.IsRecurringProperty, calEvent.IsRecurring);
                if (calEvent.IsRecurring && item.CalendarRecurringEvent.RecurrencePattern != ERURecurrencePattern.erurpNone)
                {
                    bool hasTime = GetHasTime(item, calEvent);

                    // The series starts on the event's day at the recurrence start time, e.g. a 3
                    // March date with a 09:30 start time gives 3 March 09:30.
                    DateTime startAt = calEvent.Date.Date;
                    startAt = startAt.AddTicks(item.CalendarRecurringEvent.StartTime.TimeOfDay.Ticks);
                    if (!hasTime)
                    {
                        startAt = DateTime.SpecifyKind(startAt.Date, DateTimeKind.Local);
                    }
                    SetItemPropertyValue(newItem, ERoomProperties.StartAtProperty, startAt);
                    // The series ends on the recurrence end date at the same start time plus the
                    // duration, e.g. end date 30 June, 09:30 start, 60 minutes gives 30 June
                    // 10:30.
                    DateTime endAt = item.CalendarRecurringEvent.RecurrenceEndDate.Date;
                    endAt = endAt.AddTicks(item.CalendarRecurringEvent.StartTime.TimeOfDay.Ticks);
                    if (!hasTime)
                    {
                        endAt = DateTime.SpecifyKind(endAt.Date, DateTimeKind.Local);
                    }
                    if (duration > 0)
                    {
                        endAt = endAt.AddMinutes(duration);
                    }
                    SetItemPropertyValue(newItem, ERoomProperties.EndAtProperty, endAt);
                    RecurrenceUtil ru = new RecurrenceUtil(item.Parent.CalendarPage);
                    // The end value is converted from server time to UTC before building the
                    // recurrence string.
                    string recurrence = ru.GetRecurrenceStr(item.CalendarRecurringEvent, calEvent, _serverTimeZone.ToUniversalTime(endAt));
                    SetItemPropertyValue(newItem, ERoomProperties.RecurrenceProperty, recurrence);
                }
            }
            catch (Exception ex)
            {
                // When the failure is an ExternalException its ErrorCode is added to the log text;
                // otherwise the code stays -1 and is left out.
                int errorCode = -1;
                if (ex is ExternalException)
                {
                    errorCode = (ex as ExternalException).ErrorCode;
                }
                Log.WriteLine(LogLevel.Error, this, "Failed creating event item{0}: {1}",
                    errorCode != -1 ? " (Error Code: " + errorCode + ")" : "", item.Name, ex);
                ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Failed creating event item: {0}. See logs for details.", item.Name);
            }

            // The mapping is recorded even if the item failed to build, so GetItemACL can later
            // release the COM object. If the constructor threw, the items built so far are returned.
            if (newItem == null)
            {
                // newItem is null only when the pause wait or the DataItem constructor threw,
                // before anything was added to items, so an empty array is returned.
                return items.ToArray();
            }
            // Records the eRoom event for this item so GetItemACL can find the source object
            // later.
            _itemToERoomItem[newItem] = calEvent;
            List<Item> attachments;
            GetItemAttachments(newItem, item, out attachments);
            items.Add(newItem);
            items.AddRange(attachments);
            return items.ToArray();
        }

        /// <summary>
        /// Tries the event's HasTime through nested fallbacks and answers true when every attempt
        /// throws, so recurring events default to keeping their time of day.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool GetHasTime(IERUItem item, IERUCalendarEvent calEvent)
        {
            try
            {
                return ConcreteGetHasTime(item, calEvent);
            }
            catch
            {
                try
                {
                    return calEvent.HasTime;
                }
                catch
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Reads HasTime, retries once on an exception, and returns true if both reads throw.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool ConcreteGetHasTime(IERUItem item, IERUCalendarEvent calEvent)
        {
            try
            {
                return calEvent.HasTime;
            }
            catch
            {
                try
                {
                    return calEvent.HasTime;
                }
                catch
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Skips null, empty strings and empty string arrays, so absent values add no property.
        /// DateTime values are converted from server time to UTC. Any failure is logged and
        /// reported instead of thrown, so one bad property never stops an item.
        /// </summary>
        private void SetItemPropertyValue(Item item, Property property, Object value)
        {
            try
            {
                if (value == null)
                {
                    return;
                }
                if ((value is String) && String.IsNullOrEmpty(value.ToString()))
                {
                    return;
                }
                if (value is DateTime)
                {
                    value = _serverTimeZone.ToUniversalTime((DateTime)value);
                }
                else if (value is string[] && (value as string[]).Length == 0)
                {
                    return;
                }
                item.AddPropertyValue(property, value);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, this,
                    String.Format("An error occurred at item {0} when setting property {1} to {2}", item.Href,
                                  property.Title, (value == null ? "(null)" : value)), ex);

                ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "An error occurred at item {0} when setting property {1} to {2}. See logs for details.", item.Href, property.Title, value == null ? "(null)" : value);
            }
        }

        /// <summary>
        /// Creates an export folder for one poll of a topic and stores that folder's href on the
        /// topic item in a poll-link property; cntPollItem starts at 1.
        /// </summary>
        private void CreateAndSetItemPoll(Item ecmItem, List<Item> items, IERUItem item, IERUItem topicItem, int cntPollItem)
        {
            PropertySet propertySet = ecmItem.PropertySet; 
            string strPolllink;
            IERUItem parentContainer = _folderToContainer[ecmItem.Parent] as IERUItem;
            // The link property name is "polllink" unless the topic is a database row whose parent
            // folder maps to an eRoom item; then the container ID is prefixed, keeping links from
            // different databases apart.
            if (parentContainer == null || !(item is IERUDBRow))
                strPolllink = "polllink";
            else
            {
                strPolllink = parentContainer.ID + "_polllink";
            }
            IERUPoll topicPoll = topicItem as IERUPoll;
            string strParentFolderUrl = GetItemUrl(ecmItem.Parent.Href);
            string strFolderREName = string.Empty;
            // The first poll gets no index and later polls get cntPollItem - 1, e.g. the third
            // poll of topic "Plan" with ID X is named "Plan_X_2 Poll".
            if (cntPollItem > 1)
            {
                strFolderREName = string.Format("{0}_{1}_{2} Poll", item.Name, item.ID, cntPollItem - 1);
            }
            else
            {
                strFolderREName = string.Format("{0}_{1} Poll", item.Name, item.ID);
            }
            string folderHref = GetUniqueFolderHref(ecmItem.Parent.Href + "/" + strFolderREName);
            // Uses the unique href when it already contains the parent folder URL; otherwise the
            // parent URL is prefixed to a second unique-href result.
            string strPollHref = folderHref.Contains(strParentFolderUrl) ? folderHref :
                strParentFolderUrl + "/" + GetUniqueFolderHref(ecmItem.Parent.Href + "/" + strFolderREName);
            // The poll folder sits under the item's parent when that parent is a Room, and under
            // the grandparent otherwise.
            Folder newFolder = new Folder(((ecmItem.Parent.GetPropertyValue(ERoomProperties.ItemTypeProperty)).ToString() == "Room") ?                 
                ecmItem.Parent : ecmItem.Parent.Parent, GetValidName(strFolderREName, ecmItem.Parent, true), strPollHref, ERoomPropertySets.FolderPropertySet);            
            string description = topicPoll.IsClosed ? "This is closed." : "This is open.";
            SetItemPropertyValue(newFolder, ERoomProperties.DescriptionProperty, description);
            newFolder.Exported = true;
            SetItemPropertyValue(newFolder, ERoomProperties.ItemTypeProperty, "Poll");            
            // Mapping the folder to the poll lets GetFolderACL later read the poll's own access
            // control.
            _folderToContainer[newFolder] = topicItem;                  
            items.Add(newFolder);                    

           
            Property polllinkProperty = null;
            // Link property names follow the folder numbering, e.g. the third poll uses
            // "polllink_2" titled "Poll Link 2".
            if (cntPollItem > 1)
            {
                string strPolllinkIndex = string.Format("{0}_{1}", strPolllink, cntPollItem - 1);
                string strPolllink_Index = string.Format("Poll Link {0}", cntPollItem - 1);
                polllinkProperty = new Property(strPolllinkIndex, strPolllink_Index, PropertyType.ShortText);
            }
            else
                polllinkProperty = new Property(strPolllink, "Poll Link", PropertyType.ShortText);

            // The property is added to the item's property set only once, so later items reuse it
            // instead of adding a duplicate.
            if (!propertySet.Contains(polllinkProperty))
            {
                propertySet.AddProperty(polllinkProperty);

            }
            SetItemPropertyValue(ecmItem, polllinkProperty, strPollHref);  
        }
        /// <summary>
        /// Builds one topic item for an eRoom comment; parentComment, when given, supplies the
        /// parent UID that places this comment as a reply.
        /// </summary>
        private Item[] CreateComment(IERUItem item, Folder parent, DataItem parentComment)
        {
            DataItem newItem = null;
            List<Item> items = new List<Item>();
            try
            {
                // GetUnusedName avoids clashes with sibling names in the same folder before the
                // path is built from it.
                string name = parent.GetUnusedName(item.Name);
                string path = parent.Path.Trim() + "/" + name;
                // Each comment gets a fresh GUID as its UID so replies created later can point to
                // it.
                newItem = new DataItem(
                    parent, 
                    name, 
                    path, 
                    ERoomPropertySets.TopicPropertySet, 
                    Guid.NewGuid().ToString(), 
                    parentComment == null ? null : parentComment.Uid);

                IERURoom room = item.Room;
                SetItemPropertyValue(newItem, ERoomProperties.ItemTypeProperty, "Topic");
                SetItemPropertyValue(newItem, ERoomProperties.TitleProperty, item.Name);
                SetItemPropertyValue(newItem, ERoomProperties.IdProperty, item.ID);
                SecurityEntity user = GetUser(item.Creator, room);
                if (user != null)
                {
                    SetItemPropertyValue(newItem, ERoomProperties.CreatedByProperty, user.Id);
                }
                user = GetUser(item.Modifier, room);
                if (user != null)
                {
                    SetItemPropertyValue(newItem, ERoomProperties.ModifiedByProperty, user.Id);
                }
                SetItemPropertyValue(newItem, ERoomProperties.CreatedProperty, item.CreateDate);
                SetItemPropertyValue(newItem, ERoomProperties.ModifiedProperty, item.ModifyDate);
                SetItemPropertyValue(newItem, ERoomProperties.BodyTextProperty, eRoomCommentsUtils.GetCommentText(item.Comment));
                SetItemPropertyValueRichText(item, newItem, ERoomProperties.BodyHtmlProperty,
                    item.Comment.Body.Html, items);

                try
                {
                    SetItemPropertyValue(newItem, ERoomProperties.UrlProperty, 
                        GetValidUrlValue(item.PrincipalItem.URL, item.Name));
                }
                catch { }

                SetItemPropertyValue(newItem, ERoomProperties.ItemPath, GetItemPath(item));
                SetItemPropertyValue(newItem, ERoomProperties.ParentFolderName, parent.Name);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, this, "Failed creating comment item: {0}", item.Name, ex);
                ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Failed creating comment item: {0}. See logs for details.", 
                    item.Name);
            }



            // The comment item comes after any items added by the rich-text conversion.
            items.Add(newItem);
            return items.ToArray();
        }

        /// <summary>
        /// Whether the grouping is possible on the given db column
        /// </summary>
        private static bool IsGroupingSupportedForColumn(IERUDatabase db, int groupColumnId)
        {
            // Stays false when no column has the given ID. For the matching column, the listed
            // date, time, text and ECM object types give false and every other type gives true.
            bool value = false;
            foreach (IERUDBColumn dbColumn in (IERUCollection)db.Columns)
            {
                if (dbColumn.ID == groupColumnId)
                {
                    string[] errOut;
                    switch (GetERoomPropType(dbColumn, out errOut))
                    {
                        case PropertyType.DateOnly:
                        case PropertyType.DateTime:
                        case PropertyType.ECMobject:
                        case PropertyType.ECMset:
                        case PropertyType.ShortText:
                        case PropertyType.LongText:
                        case PropertyType.Time:
                            break;
                        default:
                            value = true;
                            break;
                    }
                    break;
                }
            }

            return value;
        }

        /// <summary>
        /// Get eRoom Item's path
        /// </summary>
        public static string GetItemPath(IERUItem item)
        {
            // Collects ancestor names from the nearest parent upward, then reverses them so the
            // root comes first; the item's own name is not included.
            List<string> res = new List<string>();
            IERUItem parent = item.Parent;
            if (parent == null)
            {
                return string.Empty;
            }
            do
            {
                res.Add(parent.Name);
                parent = parent.Parent;
            } while (parent != null);
            res.Reverse();
            StringBuilder sbBid = new StringBuilder();
            // Every name gets a trailing slash, e.g. ancestors Room and Docs give "Room/Docs/".
            for (int i = 0; i < res.Count; i++)
            {
                sbBid.Append(res[i] + "/");
            }
            return sbBid.ToString();
        }

        /// <summary>
        /// Returns the supported permissions by the given platform.
        /// </summary>
        public Permission[] GetPermissions()
        {
            // The fixed set of seven permissions this exporter reports for eRoom.
            return new[]
                {
                    ERoomPermissions.PermissionReadItem, ERoomPermissions.PermissionCreateItem,
                    ERoomPermissions.PermissionDeleteItem, ERoomPermissions.PermissionEditItem,
                    ERoomPermissions.PermissionChangeACL, ERoomPermissions.PermissionDeleteERoom,
                    ERoomPermissions.PermissionEditMetadata
                };
        }

        /// <summary>
        /// Returns the supported roles by the given platform.
        /// </summary>
        public Role[] GetRoles()
        {
            // The fixed set of four eRoom roles, ordered from observer to coordinator.
            return new[]
                {
                    ERoomRoles.RoleObserver, ERoomRoles.RoleOpenParticipant, ERoomRoles.RoleEditParticipant,
                    ERoomRoles.RoleCoordinator
                };
        }

        /// <summary>
        /// Get entity details in eRoom
        /// </summary>
        public SecurityEntity GetEntityDetails(string id)
        {
            // Looks in the user cache first and then the group cache under the shared lock; null
            // means the ID is in neither.
            lock (_lockCacheUsage)
            {
                User user = Cache.GetUserFromCache(id);
                if (user != null)
                {
                    return user;
                }
                Group group = Cache.GetGroupFromCache(id);
                if (group != null)
                {
                    return group;
                }
                return null;
            }
        }


        /// <summary>
        /// Gets the ACL of the given folder.
        /// </summary>
        /// <param name="folder">The folder whose ACL is needed.</param>
        public AccessControlList GetFolderACL(Folder folder)
        {
            // Null is returned when security export is off or the folder has no mapped eRoom
            // object.
            if (!_customOptions.ExportSecurity)
            {
                return null;
            }
            if (!_folderToContainer.ContainsKey(folder))
            {
                return null;
            }

            EnsureUserContext();

            if (_folderToContainer[folder] is IERURoom)
            {
                IERURoom room = _folderToContainer[folder] as IERURoom;
                // Records that export started at room level before the room groups are built.
                exportFromRoomlevel = true;

                try
                {
                    Group coordinatorsGroup;
                    Group participantsGroup;
                    Group observersGroup;
                    GetOrCreateRoomGroups(room, out coordinatorsGroup, out participantsGroup, out observersGroup);

                    AccessControlList acl = new AccessControlList();
                    // Participants receive the edit-participant mask; each role group gets exactly
                    // one entry.
                    acl.AddEntry(new AccessControlEntry(ERoomRoles.RoleCoordinator.Mask, coordinatorsGroup));
                    acl.AddEntry(new AccessControlEntry(ERoomRoles.RoleEditParticipant.Mask, participantsGroup));
                    acl.AddEntry(new AccessControlEntry(ERoomRoles.RoleObserver.Mask, observersGroup));
                    return acl;
                }
                catch (Exception ex)
                {
                    // After logging a room failure, control falls through to the poll check below,
                    // which ends in null here.
                    int errorCode = -1;
                    if (ex is ExternalException)
                    {
                        errorCode = (ex as ExternalException).ErrorCode;
                    }
                    Log.WriteLine(LogLevel.Error, this, "Failed retrieving folder's ACL{0}: {1}", 
                        errorCode != -1 ? " (Error Code: " + errorCode + ")" : "", folder.Name, ex);
                    ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Failed retrieving folder's ACL: {0}. See logs for details.", folder.Name);
                }
            }
            else if (_folderToContainer[folder] is IERUAccessControl)
            {
                // A null ACL from eRoom marks the folder as inheriting security and returns an
                // empty list, not null.
                AccessControlList eRoomAcl = GeteRoomItemACL(folder);
                if (eRoomAcl == null)
                {
                    folder.InheritSecurity = true;
                    eRoomAcl = new AccessControlList();
                }
                return eRoomAcl;
            }
            IERUItem eRoomItem = _folderToContainer[folder] as IERUItem;
            // Poll folders created by CreateAndSetItemPoll are mapped to their poll and handled
            // the same way as access-controlled containers.
            if (eRoomItem != null && eRoomItem is IERUPoll)
            {
                AccessControlList eRoomAcl = GeteRoomItemACL(folder);
                if (eRoomAcl == null)
                {
                    folder.InheritSecurity = true;
                    eRoomAcl = new AccessControlList();
                }
                return eRoomAcl;
            }
            return null;
        }

        /// <summary>
        /// Gets the coordinators, participants and observers groups of the given room.
        /// If the groups don't exist, then they are created and added to the ECM cache.
        /// </summary>
        public void GetOrCreateRoomGroups(IERURoom room,
             out Group coordinatorsGroup, out Group participantsGroup, out Group observersGroup)
        {
            // Group IDs have the form community|room|Coordinators, so each room has its own three
            // groups in the cache.
            string communityName = GetCommunityName(room);
            string roomName = SecurityUtils.GetRoomURLName(room);
            string groupPrefix = communityName + "|" + roomName;
            string coordinatorsGroupId = groupPrefix + "|Coordinators";
            string participantsGroupId = groupPrefix + "|Participants";
            string observersGroupId = groupPrefix + "|Observers";
            lock (_lockCacheUsage)
            {
                coordinatorsGroup = Cache.GetGroupFromCache(coordinatorsGroupId);
                participantsGroup = Cache.GetGroupFromCache(participantsGroupId);
                observersGroup = Cache.GetGroupFromCache(observersGroupId);
                string displayName = SecurityUtils.GetRoomDisplayName(room);
                bool saveToCache = false;
                if (coordinatorsGroup == null)
                {
                    saveToCache = true;
                    coordinatorsGroup = new Group(coordinatorsGroupId, displayName + " Coordinators", "");
                }
                if (participantsGroup == null)
                {
                    saveToCache = true;
                    participantsGroup = new Group(participantsGroupId, displayName + " Participants", "");
                }
                if (observersGroup == null)
                {
                    saveToCache = true;
                    observersGroup = new Group(observersGroupId, displayName + " Observers", "");
                }
                // When all three groups are already cached, the member list is not read again.
                if (!saveToCache)
                {
                    return;
                }
                // Member roles are read only when at least one group is new; every member with an
                // ECM entity is placed in the group matching its effective role.
                IERUCollection members = room.GetMembers(46);
                foreach (IERUMember member in members)
                {
                    try
                    {
                        SecurityEntity user = GetEcmEntity(member, communityName, roomName);
                        if (user == null)
                        {
                            continue;
                        }
                        ERUMemberRole role = GetEffectiveRole(member, room);
                        // ContainsMember is checked first so a member never appears twice in one
                        // group.
                        if (role == ERUMemberRole.erumMemberRole_Coordinator &&
                            !coordinatorsGroup.ContainsMember(user, this, true))
                        {
                            coordinatorsGroup.AddMember(user);
                        }
                        if (role == ERUMemberRole.erumMemberRole_Participant &&
                            !participantsGroup.ContainsMember(user, this, true))
                        {
                            participantsGroup.AddMember(user);
                        }
                        if (role == ERUMemberRole.erumMemberRole_Observer &&
                            !observersGroup.ContainsMember(user, this, true))
                        {
                            observersGroup.AddMember(user);
                        }
                    }
                    finally
                    {
                        // The finally block runs NAR on each member even when the loop continues
                        // or throws.
                        NAR(member);
                    }
                }
                NAR(members);
                // All three groups are stored again, including any that were already cached.
                Cache.AddGroupToCache(coordinatorsGroup);
                Cache.AddGroupToCache(participantsGroup);
                Cache.AddGroupToCache(observersGroup);
            }
        }

        /// <summary>
        /// Returns an empty list, never null, when security export is off; a null ACL from eRoom
        /// marks the item as inheriting and yields an empty list.
        /// </summary>
        public AccessControlList GetItemACL(Item item)
        {
            try
            {
                if (!_customOptions.ExportSecurity)
                {
                    return new AccessControlList();
                }
                EnsureUserContext();
                AccessControlList eRoomAcl = GeteRoomItemACL(item);
                if (eRoomAcl == null)
                {
                    item.InheritSecurity = true;
                    eRoomAcl = new AccessControlList();
                }
                return eRoomAcl;
            }
            finally
            {
                // Runs even when ACL reading throws. Non-container eRoom objects are passed to NAR
                // and unmapped, so a later call for the same item finds no mapping; containers
                // keep their entry.
                if (_itemToERoomItem.ContainsKey(item))
                {
                    IERUItem eRoomItem = (IERUItem)_itemToERoomItem[item];
                    if (!(eRoomItem is IERUContainer) || !eRoomItem.IsContainer)
                    {
                        NAR(_itemToERoomItem[item]);
                        _itemToERoomItem.Remove(item);
                    }
                }
            }
        }

        #endregion
    }
    #endregion
}

/*
 * Turns eRoom rooms and items into the exporter's Folder and Item model. Each worker thread first
 * gets its own site-administrator context, stored in `_threadsUserContext` under that thread.
 * `CreateFolder` and `CreateItem` then turn eRoom objects into model objects with titles, dates,
 * people, custom fields and descriptions. `GetEroomChildFolders`, `GetEroomChildItems` and
 * `GetDbRows` supply the children to walk, and `GetDbRows` can also register a database view in
 * `_dbViews`. Folder hrefs are made unique through the static `FoldersHref` set, which all threads
 * share under a lock, and `CloseeRoomObjects` releases the contexts and the other eRoom objects at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using eRoom.eRoomAPI;
using Talnelio.Common.ExecutionReport;
using System.Runtime.InteropServices;
using Talnelio.Common.EcmExporter;
using System.Collections;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Web;

namespace Talnelio.Common.EcmERoomExporter
{
    public partial class ERoomExporter : PauseAndResume, IEcmXmlStoreExporter
    {
        /// <summary>
        /// Ensures that the current thread creates a user context and impersonates as the site administrator 
        /// </summary>
        private void EnsureUserContext()
        {
            // The lookup is locked because other threads write to the same dictionary. The key is
            // always the current thread, so only this thread ever stores its own entry.
            IERUUserContext ctx;
            bool hasContext;

            lock (_threadsUserContext)
            {
                hasContext = _threadsUserContext.TryGetValue(Thread.CurrentThread, out ctx);
            }

            // A missing entry and a stored null are treated alike. A failed attempt stores
            // nothing, so the next call on the same thread tries to impersonate again.
            if (!hasContext || ctx == null)
            {
                try
                {
                    ctx = new ERUUserContextClass();
                    // The context is stored only after `ImpersonateUser` returns. If it throws,
                    // control goes straight to the outer catch and the thread keeps no context.
                    ctx.ImpersonateUser(ERUBuiltInUserID.ERU_SITEADMIN, ERUParameterType.ERU_BUILTIN);

                    lock (_threadsUserContext)
                    {
                        _threadsUserContext[Thread.CurrentThread] = ctx;
                    }

                    // The log call has its own catch. Without it, an error while reading
                    // `LoggedInMember` would reach the outer catch and report a failed
                    // impersonation even though the context is already stored.
                    try
                    {
                        Log.WriteLine(LogLevel.None, this, "Impresonated user on thread '{0}'" +
                                                          "\r\nDisplayName: {1}" +
                                                          "\r\nLoginName: {2}" +
                                                          "\r\nID: {3}", Thread.CurrentThread.ManagedThreadId, ctx.LoggedInMember.User.DisplayName, ctx.LoggedInMember.User.LoginName, ctx.LoggedInMember.ID);
                    }
                    catch { }

                }
                catch
                {
                    // Failure is only reported. The method returns normally, and the caller goes
                    // on without a context for this thread.
                    ExecutionReport.AddEntry(ExecutionReportEntryType.Warning,"Failed impersonating site administrator.");
                    Log.WriteLine(LogLevel.None, this, "Failed impersonating site administrator in thread '{0}'", Thread.CurrentThread.ManagedThreadId);
                }
            }
        }

        /// <summary>
        /// Releases every per-thread context, then the facilities, the manager and the app, each
        /// through `NAR`. `_facilities` is set to null once its entries are released.
        /// </summary>
        private void CloseeRoomObjects()
        {
            // clean impersonated user contexts 
            lock (_threadsUserContext)
            {
                foreach (var thread in _threadsUserContext.Keys)
                {
                    // Each release has its own catch, so one failing context does not stop the
                    // others. Clearing the dictionary afterwards makes `EnsureUserContext` build a
                    // fresh context on the next call.
                    try { NAR(_threadsUserContext[thread]); }
                    catch { }
                }

                _threadsUserContext.Clear();
            }

            foreach (var facility in _facilities)
            {
                NAR(facility);
            }

            _facilities = null;

            NAR(_eroomManager);
            NAR(_app);
        }

        /// <summary>
        /// Uses the principal item's URL as the href. If reading it throws, the item name is kept
        /// as the fallback, and the value is then made unique by the string overload.
        /// </summary>
        private static string GetUniqueFolderHref(IERUItem item)
        {
            //The folder href is used to create a unique href value for each folder.		
            var href = item.Name;
            
            try
            {
                href = item.PrincipalItem.URL;
            }
            catch { }

            return GetUniqueFolderHref(href);
        }

        /// <summary>
        /// To make sure the href for each folder is unique. 
        /// For each duplicate the href will be suffixed with #{number}
        /// </summary>
        private static string GetUniqueFolderHref(string itemHref)
        {
            // `FoldersHref` is static, so the lock makes the check and the insert one step across
            // all threads and instances.
            lock (FoldersHref)
            {
                var candidateHref = itemHref;

                var i = 1;

                // Suffixes pile up because the candidate itself is extended. If "a" is taken, the
                // next try is "a#1"; if that is taken too, the next is "a#1#2", not "a#2".
                while (FoldersHref.ContainsKey(candidateHref))
                {
                    candidateHref = candidateHref + "#" + (i++);
                }

                // The dictionary works as a set: only its keys matter, and storing the key
                // reserves the href for later calls.
                FoldersHref[candidateHref] = true;
                return candidateHref;
            }
        }


        /// <summary>
        /// Gets a folder or file name and creates a valid file-system and user name for it
        /// </summary>
        /// <param name="title"></param>
        /// <param name="parent"></param>
        /// <param name="isFolder"></param>
        /// <returns></returns>
        public static string GetValidName(string title, Folder parent, bool isFolder)
        {
            // The title is trimmed and made file-system-valid by `FileUtil`. With no parent the
            // result is returned as is, with no check for name clashes.
            var filesystemValidName = FileUtil.GetValidFileSystemName(title.Trim());
            if (parent == null)
            {
                return filesystemValidName;
            }

            if (isFolder)
            {
                // For folders the number pattern goes at the end, so "Reports" gets the pattern
                // "Reports {0}".
                return parent.GetUnusedName(filesystemValidName, filesystemValidName + " {0}", isFolder: true);
            }

            // For files the number goes before the last extension: "report.pdf" gives "report
            // {0}.pdf" and "a.b.c" gives "a.b {0}.c". The check is `> 0`, so a name starting with
            // a dot such as ".cfg" gets ".cfg {0}".
            var lastDotIndex = filesystemValidName.LastIndexOf('.');

            var unusedPattern = lastDotIndex > 0
                    ? filesystemValidName.Substring(0, lastDotIndex) + " {0}" + filesystemValidName.Substring(lastDotIndex)
                    : filesystemValidName + " {0}";

            return parent.GetUnusedName(filesystemValidName, unusedPattern, isFolder: false);
        }


        /// <summary>
        /// Builds "url, description" and doubles the commas inside the url, so the single ", "
        /// marks the split. One trailing comma is dropped first: url "a,b," with description "Docs"
        /// becomes "a,b", then "a,,b", then "a,,b, Docs". When both inputs are null or empty, the
        /// result is an empty string.
        /// </summary>
        public static string GetValidUrlValue(string url, string description)
        {
            if ((!string.IsNullOrEmpty(url)) || (!string.IsNullOrEmpty(description)))
            {
                if (url.EndsWith(","))
                {
                    url = url.Substring(0, url.Length - 1);
                }
                return url.Replace(",", ",,").Trim() + ", " +
                   description.Trim();
             }
            else
            {
                return String.Empty;
            }
        }


        /// <summary>
        /// Removes the nine characters `\ / : * ? " &lt; &gt; |`, so "Q1: Plan?" becomes "Q1 Plan".
        /// It does not trim.
        /// </summary>
        private static string RemoveInvalidCharacters(string name)
        {
            return name.Replace("\\", string.Empty).Replace("/", string.Empty).Replace(":", string.Empty).Replace("*", string.Empty)
                       .Replace("?", string.Empty).Replace("\"", string.Empty).Replace("<", string.Empty).Replace(">", string.Empty)
                       .Replace("|", string.Empty);
        }
        /// <summary>
        /// Copies each custom field of the principal item into the property whose id is the
        /// facility URL name, "_" and the field definition ID. For example, facility "fac" and
        /// definition 12 give "fac_12". Member fields become an array of entity ids; any other
        /// field's content is stored directly.
        /// </summary>
        private void SetCustomFieldPropertyValue(IERUItem roomItem, Item item, PropertySet propertySet)
        {
            var customFields = roomItem.PrincipalItem.CustomFieldSet.CustomFields;
            var communityName = GetCommunityName(roomItem.Room);
            var roomUrlName = SecurityUtils.GetRoomURLName(roomItem.Room);
            var entityIds = new List<string>();

            try
            {

                foreach (IERUCustomField c in customFields)
                {
                    try
                    {
                        var eRoomProp =
                            propertySet.GetPropertyById(roomItem.Room.Facility.URLName + "_" +
                                                        c.CustomFieldDef.ID);

                        // The display content of a member field is a comma-separated list of
                        // names. Every facility member is checked against it, and a user matches
                        // on display name, a group on group name.
                        if (c.CustomFieldDef.DataType == ERUCustomFieldDataType.ERU_CF_MEMBER)
                        {
                            if (!string.IsNullOrEmpty(c.DisplayContent))
                            {
                                var members = c.DisplayContent.Split(',');
                                var facilityMembers = roomItem.Room.Facility.GetMembers(46);

                                try
                                {
                                    foreach (IERUMember facilityMember in facilityMembers)
                                    {
                                        try
                                        {
                                            var memberName = string.Empty;

                                            if (facilityMember is IERUUser)
                                            {
                                                memberName = facilityMember.User.DisplayName;
                                            }

                                            if (facilityMember is IERUGroup)
                                            {
                                                memberName = facilityMember.Group.Name;
                                            }

                                            // only add member if it was defined in the CF values
                                            if (Array.Exists(members, s => s.Trim().Equals(memberName, StringComparison.OrdinalIgnoreCase)))
                                            {

                                                var id = GetEcmEntityId(facilityMember,
                                                                                      communityName, roomUrlName);

                                                entityIds.Add(id);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // -1 means the exception was not a COM-style
                                            // `ExternalException`. Only for those is the
                                            // `ErrorCode` added to the log text as " (ErrorCode:
                                            // n)".
                                            var errorCode = -1;

                                            if (ex is ExternalException)
                                            {
                                                errorCode = ((ExternalException)ex).ErrorCode;
                                            }

                                            Log.WriteLine(LogLevel.ErrorsOnly, this, "Failed reading member of custom property{0}",
                                                          errorCode != -1 ? " (ErrorCode: " + errorCode + ")" : "", ex);
                                        }
                                        finally
                                        {
                                            // Each enumerated member is passed to `NAR` here,
                                            // whether the name check succeeded or failed.
                                            NAR(facilityMember);
                                        }


                                    }

                                    // The property is set once, after all members are scanned. If
                                    // no member matched, an empty array is stored.
                                    SetItemPropertyValue(item, eRoomProp, entityIds.ToArray());
                                }
                                catch (Exception ex)
                                {
                                    var errorCode = -1;

                                    if (ex is ExternalException)
                                    {
                                        errorCode = ((ExternalException)ex).ErrorCode;
                                    }

                                    Log.WriteLine(LogLevel.ErrorsOnly, this, "Failed setting value in member type custom property{0}",
                                        errorCode != -1 ? " (ErrorCode: " + errorCode + ")" : "", ex);
                                }
                                finally
                                {
                                    NAR(facilityMembers);
                                    // `entityIds` is shared across all fields of the item.
                                    // Clearing it here keeps the ids of one member field out of
                                    // the next one.
                                    entityIds.Clear();
                                }

                            }
                        }
                        else
                        {
                            // 1899-12-30 is the OLE Automation date for zero, and a date equal to
                            // it is stored as null. A `Content` that is not a `DateTime` makes the
                            // cast throw, which the per-field catch logs.
                            if (eRoomProp.PropertyType == PropertyType.DateTime)
                            {
                                SetItemPropertyValue(item, eRoomProp,
                                                     DateTime.Compare((DateTime)c.Content, new DateTime(1899, 12, 30)) == 0
                                                         ? null
                                                         : c.Content);
                            }
                            else
                            {
                                SetItemPropertyValue(item, eRoomProp, c.Content);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // This catch covers a single field, so one bad field does not stop the
                        // rest. The outer catch handles failures while enumerating the collection
                        // itself.
                        var errorCode = -1;

                        if (ex is ExternalException)
                        {
                            errorCode = ((ExternalException)ex).ErrorCode;
                        }

                        Log.WriteLine(LogLevel.ErrorsOnly, this, "Failed setting value in custom property{0}",
                                      errorCode != -1 ? " (ErrorCode: " + errorCode + ")" : "", ex);
                    }
                    finally
                    {
                        NAR(c);
                    }
                }
            }
            catch (Exception ex)
            {
                var errorCode = -1;

                if (ex is ExternalException)
                {
                    errorCode = ((ExternalException)ex).ErrorCode;
                }

                Log.WriteLine(LogLevel.ErrorsOnly, this, "Failed setting value in custom property{0}",
                              errorCode != -1 ? " (ErrorCode: " + errorCode + ")" : "", ex);
            }
            finally
            {
                NAR(customFields);
            }
        }

        /// <summary>
        /// Returns the facility-specific property set for the item type when the per-facility cache
        /// holds a non-null one. Otherwise it falls back to the shared default for that type, or
        /// null for a type with no default.
        /// </summary>
        private PropertySet GetPropertySetByFacility(string name, ItemType itemType)
        {
            Dictionary<ItemType, PropertySet> typePropSets;

            _facilityPropertySets.TryGetValue(name, out typePropSets);
            if (typePropSets != null && typePropSets.Count > 0)
            {
                PropertySet propSet;
                typePropSets.TryGetValue(itemType, out propSet);
                if (propSet!=null)
                {
                    return propSet;
                }
            }


            PropertySet propertySet;
            switch (itemType)
            {
                case ItemType.Folder:
                    propertySet = ERoomPropertySets.FolderPropertySet;
                    break;
                case ItemType.File:
                    propertySet = ERoomPropertySets.FilePropertySet;
                    break;
                case ItemType.Note:
                    propertySet = ERoomPropertySets.NotePropertySet;
                    break;
                case ItemType.Link:
                    propertySet = ERoomPropertySets.LinkPropertySet;
                    break;
                case ItemType.Calendar:
                    propertySet = ERoomPropertySets.CalendarPropertySet;
                    break;
                case ItemType.Topic:
                    propertySet = ERoomPropertySets.TopicPropertySet;
                    break;
                default:
                    propertySet = null;
                    break;

            }

            return propertySet;


        }
        /// <summary>
        /// Builds one Folder for the eRoom item and returns it in a list, after any extra items
        /// that the rich-text comments step adds. The folder is always the last entry.
        /// </summary>
        private List<Item> CreateFolder(IERUItem item, Folder parent)
        {
            String folderTitle = item.Name;

            var propertySet = GetPropertySetByFacility(item.Room.Facility.URLName, ItemType.Folder) ?? ERoomPropertySets.FolderPropertySet;
            var additionalItems = new List<Item>();
            
                // The name is made unique among the parent's children, and the href across the
                // whole export. The href is reserved at this point even if a later step throws.
                var folder = new Folder(parent, GetValidName(folderTitle, parent, true),
                                        GetUniqueFolderHref(item), propertySet);

            SetItemPropertyValue(folder, ERoomProperties.TitleProperty,
                                             folderTitle);

                SetItemPropertyValue(folder, ERoomProperties.IdProperty, item.ID);

                SetItemPropertyValue(folder, ERoomProperties.CreatedProperty, item.CreateDate);
                SetItemPropertyValue(folder, ERoomProperties.ModifiedProperty, item.ModifyDate);

                SetCustomFieldPropertyValue(item, folder, propertySet);

                // There is no catch here, so a failure reading the creator or modifier leaves
                // `CreateFolder`. The finally still releases whichever of them was read.
                IERUMember creator = null;
                IERUMember modifier = null;

                try
                {
                    creator = item.Creator;
                    modifier = item.Modifier;
                    SetItemPropertyValue(folder, ERoomProperties.CreatedByProperty,
                                         GetEcmEntityId(creator, item.Room));
                    SetItemPropertyValue(folder, ERoomProperties.ModifiedByProperty,
                                         GetEcmEntityId(modifier, item.Room));
                }
                finally
                {
                    NAR(creator);
                    NAR(modifier);
                }

                // Each optional step below has an empty catch. A failure leaves that one property
                // unset, and the folder is still returned.
                try
                {
                   SetItemPropertyValue(folder, ERoomProperties.ItemTypeProperty, GetItemType(item));
                   SetItemPropertyValue(folder, ERoomProperties.UrlProperty, GetValidUrlValue(item.PrincipalItem.URL, folder.Name));
                }
                catch { } 


                try
                {
                    // For Topics get the comments and set them as properties
                    if (item is IERUTopic)
                    {
                        // The text and HTML forms of topic comments depend on separate options, so
                        // both, either or neither may be written.
                        if (_customOptions.ExportCommentsAsText)
                        {
                            SetItemPropertyValue(folder, ERoomProperties.CommentsProperty, eRoomCommentsUtils.GetTopicCommentsText(item as IERUTopic)); 
                        }
                        if (_customOptions.ExportCommentsAsHtml)
                        {
                            SetItemPropertyValueRichText(item, folder, ERoomProperties.CommentsHtmlProperty, eRoomCommentsUtils.GetTopicCommentsHtml(item as IERUTopic), additionalItems); 
                        }

                    }

                }
                catch { }


                try
                {
                    // Rooms get no owner property.
                    if (!(item is IERURoom))
                    {
                        SetItemPropertyValue(folder, ERoomProperties.OwnerProperty, GetOwners(item));
                    }
                }
                catch { }

                try
                {
                    SetItemPropertyValue(folder, ERoomProperties.IconTypeProperty, GetItemIconType(item));
                }
                catch { }

                //Get common properties for each item.
                var description = GetItemDescription(item);

                #region Poll
                try
                {
                    //Export Poll Document
                    if (item is IERUPoll)
                    {
                        var poll = item as IERUPoll;
                        if (!string.IsNullOrEmpty(description)) 
                        {
                            // Example: description "Vote" on a closed poll gives "Vote : This is
                            // closed.", while an empty description on an open poll gives just
                            // "This is open.".
                            description += " : ";
                        }
                        description += poll.IsClosed ? "This is closed." : "This is open.";
                        var pPropSet = GetPropSetFromPoll(poll);
                        folder.ChildrenPropertySets.Add(pPropSet);

                    }
                }
                catch { }
                #endregion


                // Set after the poll step so the status is included. If the poll step threw, the
                // description is stored as far as it was built.
                SetItemPropertyValue(folder, ERoomProperties.DescriptionProperty, description);
            #region Database
                try
                {
                    // A database, like a poll, adds its own property set to the folder's
                    // `ChildrenPropertySets`.
                    if (item is IERUDatabase)
                    {
                       var db = item as IERUDatabase;
                       var dbPropSet = GetPropSetFromDB(db);
                       folder.ChildrenPropertySets.Add(dbPropSet);
                    }
                 }
                catch { }
            #endregion

            additionalItems.Add(folder);
            return additionalItems;
        }

        /// <summary>
        /// Returns the HTML description for the listed page types, and an empty string for any
        /// other item. For database pages it adds two newlines and the instruction HTML. The checks
        /// run in order, so an item that implements more than one interface takes the first branch
        /// it matches.
        /// </summary>
        private string GetDescriptionHtml(IERUItem item)
        {
            //Eroom Folder Page Item.
            if (item is IERUCalendarPage)
            {
                return ((IERUCalendarPage)item).Description.Html;
            }
            if (item is IERUDBPage)
            {
                return ((IERUDBPage)item).Description.Html
                       + Environment.NewLine
                       + Environment.NewLine
                       + ((IERUDBPage)item).Instruction.Html;
            }
            if (item is IERUDiscussionPage)
            {
                return ((IERUDiscussionPage)item).Description.Html;
            }
            if (item is IERUFolderPage)
            {
                return ((IERUFolderPage)item).Description.Html;
            }
            if (item is IERUProjectSchedulePage)
            {
                return ((IERUProjectSchedulePage)item).Description.Html;
            }
            if (item is IERUProjectTaskPage)
            {
                return ((IERUProjectTaskPage)item).Description.Html;
            }
            if (item is IERUInboxPage)
            {
                return ((IERUInboxPage)item).Description.Html;
            }

            return string.Empty;
        }
        /// <summary>
        /// The plain-text twin of `GetDescriptionHtml`, with the same type order and the same
        /// database instruction suffix.
        /// </summary>
        private string GetDescriptionText(IERUItem item)
        {
            //Folder Page Item.
            if (item is IERUCalendarPage)
            {
                return ((IERUCalendarPage)item).Description.Text;
            }
            if (item is IERUDBPage)
            {
                return ((IERUDBPage)item).Description.Text
                       + Environment.NewLine
                       + Environment.NewLine
                       + ((IERUDBPage)item).Instruction.Text;
            }
            if (item is IERUDiscussionPage)
            {
                return ((IERUDiscussionPage)item).Description.Text;
            }
            if (item is IERUFolderPage)
            {
                return ((IERUFolderPage)item).Description.Text;
            }
            if (item is IERUProjectSchedulePage)
            {
                return ((IERUProjectSchedulePage)item).Description.Text;
            }
            if (item is IERUProjectTaskPage)
            {
                return ((IERUProjectTaskPage)item).Description.Text;
            }
            if (item is IERUInboxPage)
            {
                return ((IERUInboxPage)item).Description.Text;
            }

            return string.Empty;
        }


        /// <summary>
        /// Sends each eRoom item to the builder for its type and returns that builder's items.
        /// Unhandled types, and a topic page that is not `IERUTopicPage`, give null. An exception
        /// is logged, reported and gives an empty array.
        /// </summary>
        private IEnumerable<Item> CreateItem(IERUItem eItem, Folder parent, bool isFirst)
        {
            var type = eItem.Type;

            // check that it is the first item within this folder 
            if (isFirst && type == ERUItemType.ERU_DBROW)
            {
                var row = (IERUDBRow)eItem;
                var cells = (IERUCollection)row.Cells;

                foreach (IERUDBCell cell in cells)
                {
                    if (cell.Column.DataType == ERUColumnType.ERU_CT_ATTACHMENT)
                    {
                        hasAttachments = true;
                        break;
                    }
                }
            }

            Log.WriteLine(LogLevel.All, this, "GetFolderItems(): Handling item ID {0}, Name: '{1}' Type: '{2}'", eItem.ID, eItem.Name, type);

            try
            {
                Item[] results = null;

                switch (type)
                {
                    case ERUItemType.ERU_ATTACHMENTS:
                        results = CreateFiles(eItem, parent);
                        break;

                    case ERUItemType.ERU_LINK:
                        results = CreateLink((IERULink)eItem, parent);
                        break;

                    case ERUItemType.ERU_NOTEPAGE:
                        results = CreateNote((IERUNotePage)eItem, parent);
                        break;

                    case ERUItemType.ERU_TOPICPAGE:
                        // Need to open a new wiki page with the content from the original forum topic.
                        if (eItem is IERUTopicPage)
                        {
                            results = CreateTopicPage((IERUTopicPage)eItem, parent);
                        }
                        break;

                    case ERUItemType.ERU_CALENDAREVENT:
                        results = CreateCalendarEvent((IERUCalendarEvent)eItem, parent);
                        break;

                    case ERUItemType.ERU_DBROW:
                        results = CreateDBRow((IERUDBRow)eItem, parent, this.hasAttachments);
                        break;

                    case ERUItemType.ERU_PROJECTTASK:
                        results = CreateProjectTask((IERUProjectTask)eItem, parent);
                        break;

                    case ERUItemType.ERU_MAILPAGE:
                        results = CreateMail((IERUMailPage)eItem, parent);
                        break;

                    default:
                        break;

                }

                return results;

            }
            catch (Exception ex)
            {
                var errorCode = -1;

                if (ex is ExternalException)
                {
                    errorCode = ((ExternalException)ex).ErrorCode;
                }

                // The format arguments are ordered so that {0} is the optional error-code text,
                // {1} the item name and {2} the parent folder name.
                Log.WriteLine(LogLevel.ErrorsOnly, this, "Failed reading item {1} in folder {2}{0}",
                              errorCode != -1 ? " (Error Code: " + errorCode + ")" : "",
                              eItem.Name, parent.Name, ex);

                ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading item {0} in folder {1}. See logs for details.", eItem.Name, parent.Name);
            }

            return new Item[0];
        }

        /// <summary>
        /// Returns the plain-text description, picking the page kind either by the `Type` value or
        /// by the interface the item implements, checked in this order. Unlike
        /// `GetDescriptionText`, database pages get no instruction text, and calendar-event and
        /// topic pages are covered.
        /// </summary>
        private static string GetItemDescription(IERUItem item)
        {
            var type = item.Type;

            if ((type == ERUItemType.ERU_HOMEPAGE) || (item is IERUFolderPage))
            {
                return ((IERUFolderPage)item).Description.Text;
            }

            if ((type == ERUItemType.ERU_CALENDARPAGE) || (item is IERUCalendarPage))
            {
                return ((IERUCalendarPage)item).Description.Text;
            }

            if ((type == ERUItemType.ERU_DBPAGE) || (item is IERUDBPage))
            {
                return ((IERUDBPage)item).Description.Text;
            }

            if ((type == ERUItemType.ERU_DISCUSSIONPAGE) || (item is IERUDiscussionPage))
            {
                return ((IERUDiscussionPage)item).Description.Text;
            }

            if ((type == ERUItemType.ERU_INBOXPAGE) || (item is IERUInboxPage))
            {
                return ((IERUInboxPage)item).Description.Text;
            }

            if ((type == ERUItemType.ERU_PROJECTSCHEDULE) || (item is IERUProjectSchedulePage))
            {
                return ((IERUProjectSchedulePage)item).Description.Text;
            }

            if ((type == ERUItemType.ERU_PROJECTTASK) || (item is IERUProjectTaskPage))
            {
                return ((IERUProjectTaskPage)item).Description.Text;
            }

            if ((type == ERUItemType.ERU_CALENDAREVENT) || (item is IERUCalendarEventPage))
            {
                return ((IERUCalendarEventPage)item).Description.Text;
            }

            if ((type == ERUItemType.ERU_TOPICPAGE) || (item is IERUTopicPage))
            {
                return ((IERUTopicPage)item).Description.Text;
            }

            return string.Empty;
        }

        /// <summary>
        /// Replaces invalid filesystem characters with valid ones. Also HTML decodes the name, so the SDK can encode it properly
        /// </summary>
        /// <param name="name"></param>
        private static string GetValidFileSystemName(string name)
        {
            // Each character in `InvalidCharacters` is removed wherever it occurs, not replaced,
            // and the result is trimmed.
            var validName = name;

            // A null name becomes "(Untitled)". Otherwise the name is HTML-decoded first, so that
            // entities such as "&lt;" turn into characters that the next loop can then remove.
            if(validName == null)
            {
                return "(Untitled)";
            }

            validName = HttpUtility.HtmlDecode(name);

            // now remove invalid chars
            foreach (var c in InvalidCharacters)
            {
                validName = validName.Replace(c.ToString(), "");
            }

            return validName.Trim();

        }

        /// <summary>
        /// The property id is the item ID string followed straight away by the numeric column ID.
        /// For example, ID "d1" and column 5 give "d15".
        /// </summary>
        public static string GetPropertyId(IERUItem dbAsItem, IERUDBColumn column)
        {
            return dbAsItem.ID + column.ID;
        }

        #region Item Handlers

        /// <summary>
        /// Retrieves the children folders of an item (used for recursion)
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private IEnumerable GetEroomChildFolders(object item)
        {
            // top folder, will be exported only for home pages
            if (item is IERURoom)
            {
                return ((IERURoom)item).HomePage.Container.Items;
            }

            if (item is IERUFolderPage)
            {
                return ((IERUContainer)item).Items;
            }

            // Calendars are not exported yet, so they should not return children
            if ((item is IERUCalendar) ||
                (item is IERUDatabase) ||
                (item is IERUDiscussionPage) ||
                (item is IERUNotePage) ||
                (item is IERUPollPage))
            {
                return null;
            }

            if (item is IERUInboxPage)
            {
                return ((IERUContainer)item).Items;
            }

            if ((item is IERUProjectSchedulePage))
            {
                return null;
            }

            //General support for other types of Container
            if (item is IERUContainer)
            {
                return ((IERUContainer)item).Items;
            }

            return null;
        }


        /// <summary>
        /// Retrieves the children items of an item.
        /// </summary>
        /// <param name="item"></param>
        private IEnumerable GetEroomChildItems(object item, Folder itemFolder)
        {

            try
            {

                // top folder, will be exported only for home pages
                if (item is IERURoom)
                {
                    return ((IERURoom)item).HomePage.Container.Items;
                }

                if (item is IERUFolderPage)
                {
                    return ((IERUContainer)item).Items;
                }

                if (item is IERUCalendar)
                {
                    return ((IERUCalendar)item).GetEvents(0);
                }

                if (item is IERUDatabase)
                {
                    return GetDbRows((IERUDatabase)item, itemFolder);
                }

                if (item is IERUDiscussionPage)
                {
                    return ((IERUContainer)item).Items;
                }

                if (item is IERUNotePage)
                {
                    return ((IERUContainer)item).Items;
                }

                if (item is IERUInboxPage)
                {
                    return ((IERUContainer)item).Items;
                }

                if (item is IERUPollPage)
                {
                    return ((IERUContainer)item).Items;
                }

                if ((item is IERUProjectSchedulePage))
                {
                    return
                        ((IERUProjectSchedule)item).GetProjectTasks(ERUProjectFilter.ERU_PJFT_SHOWALL, null);
                }

                //General support for other types of Container
                if (item is IERUContainer)
                {
                    return ((IERUContainer)item).Items;
                }

            }
            catch (Exception ex)
            {
                var errorCode = -1;

                if (ex is ExternalException)
                {
                    errorCode = ((ExternalException)ex).ErrorCode;
                }

                Log.WriteLine(LogLevel.ErrorsOnly, this, "Failed retrieving item's children{0}: {1}",
                              errorCode != -1 ? " (Error Code: " + errorCode + ")" : "",
                              (item is IERUItem ? ((IERUItem)item).Name : item), ex);


                ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, 
                    "Failed retrieving item's children: {0}. See logs for details.", 
                    (item is IERUItem ? ((IERUItem)item).Name : item));
            }

            return null;
        }

        /// <summary>
        /// Queries every column of the database and collects its rows. When `itemFolder` has no
        /// views yet, it also builds an `EcmView` from the summary columns. That view is stored in
        /// `_dbViews` under the database ID and named in the folder's `Views`.
        /// </summary>
        private IEnumerable<IERUDBRow> GetDbRows(IERUDatabase db, Folder itemFolder)
        {
            var rows = new List<IERUDBRow>();

            try
            {
                // determine if view was not created in folder
                var createView = itemFolder.Views == null || itemFolder.Views.Count == 0;
                EcmView view = null;
                var dbEtid = string.Empty;
                var orderByColumn = string.Empty;
                var iDbAsItem = (IERUItem)db;
                

                var title = iDbAsItem.Name;
                // for workflows only
                var isWorkflow = false;
                
                
                
                if (createView)
                {
                    dbEtid = iDbAsItem.ID;

                    var groupColumn = db.GetGroupColumn(null);
                    var groupColumnId = string.Empty;

                    // The group column id is the database ID followed by the column number, so
                    // "d1" and 3 give "d13". An unsupported column is set to -1 so no group id is
                    // set on the view.
                    if (IsGroupingSupportedForColumn(db, groupColumn))
                    {
                        groupColumnId = dbEtid + groupColumn;
                    }
                    else
                    {
                        groupColumn = -1;
                    }

                    view = new EcmView(title + " View",
                                       dbEtid + "_View");

                    // The database counts as a workflow when a folder property titled "eRoom Item
                    // Type" has the value "Process DataBase", both compared without regard to
                    // case.
                    foreach (PropertyValuePair p in itemFolder.Properties)
                    {

                        if ( (String.Compare(p.Property.Title, "eRoom Item Type", true) == 0) && 
                            (String.Compare( (p.Value).ToString(), "Process DataBase", true) == 0))
                        {
                            isWorkflow = true;
                            break;
                        }
                    }
                    view.SortOrder = EcmSortOrder.Ascending;

                    if (groupColumn != -1)
                    {
                        view.GroupColumnId = groupColumnId;
                    }

                    view.ViewProperties = new List<string>();
                }

                Log.WriteLine(LogLevel.All, this, "Retrieving DB rows");

                IERUDBQuery query = db.CreateQuery();

                Log.WriteLine(LogLevel.All, this, "Retrieving DB columns IDs");


                //Build the query IDs columns 
                var columns = new List<int>();
                foreach (IERUDBColumn col in (IERUCollection)db.Columns)
                {
                    columns.Add(col.ID);

                    //Add as view property if applicable
                    if (createView && col.ShowInSummary)
                    {
                        view.ViewProperties.Add(GetPropertyId(iDbAsItem, col));

                        if (isWorkflow)
                        { 

                            // For workflows, a summary column named "step" becomes the main
                            // grouping and replaces any group set from `GetGroupColumn`. "Assigned
                            // To" becomes the second grouping when grouping is allowed for it.
                            if (string.Compare(col.Name, "step",true) == 0)
                            {
                                view.GroupColumnId = GetPropertyId(iDbAsItem, col);
                            }

                            if (string.Compare(col.Name, "Assigned To", true) == 0 && IsGroupingSupportedForColumn(db, col.ID))
                            {
                                view.GroupColumnId2 = GetPropertyId(iDbAsItem, col);
                            }
                        }

                        // Sorting by "created" is set only when at least one summary column
                        // exists.
                        orderByColumn = "created";
                    }
                }

                if (createView && !string.IsNullOrEmpty(orderByColumn))
                {
                    view.SortColumnId = orderByColumn;
                }

                query.ColumnIDs = columns.ToArray();

                //Execute the query
                query.Execute();

                var rowCount = query.ResultCount;
                var anyRowFailed = false;

                // Result positions run from 1 to `ResultCount` inclusive. A row that fails to load
                // is skipped and only sets a flag, so the export of the other rows goes on.
                for (var i = 1; i <= rowCount; i++)
                {
                    try
                    {
                        var rowId = query.GetRowID(i);
                        // The `as` cast gives null when the row is not an `IERUDBRow`, and that
                        // null is still added to the list.
                        var row = db.GetRow(rowId) as IERUDBRow;

                        rows.Add(row);
                    }
                    catch
                    {
                        anyRowFailed = true;
                    }
                }

                if (anyRowFailed)
                {
                    Log.WriteLine(LogLevel.ErrorsOnly, this, "One or more entries in the custom database '{0}' failed to export", title);
                }

                // The view is registered only when there are rows, and its row limit equals the
                // row count. With no rows, the folder stays without a view.
                if (createView && rowCount > 0)
                {
                    //Determine row limit
                    view.RowLimit = rowCount;

                    // The name check keeps the view name from being added to the folder twice.
                    if (!itemFolder.Views.Contains(dbEtid + "_View"))
                        itemFolder.Views.Add(dbEtid + "_View");

                    _dbViews[dbEtid] = view;
                }

                // clear search criteria to "unlock" db.
                query.ClearCriteria();

                NAR(query);
            }
            catch (Exception ex)
            {
                var errorCode = -1;

                if (ex is ExternalException)
                {
                    errorCode = ((ExternalException)ex).ErrorCode;
                }

                Log.WriteLine(LogLevel.ErrorsOnly, this, "Failed retrieving DB's rows{0}: {1}",
                              errorCode != -1 ? " (Error Code: " + errorCode + ")" : "",
                              ((IERUItem)db).Name, ex);

                ExecutionReport.AddEntry(ExecutionReportEntryType.Warning,
                    "Failed retrieving DB's rows: {0}. See logs for details.", 
                   ((IERUItem)db).Name);
            }

            // After a failure, the rows gathered so far are still returned, so the list may be
            // partial.
            return rows;
        }

        #endregion
    }


}

/*
 * Builds export items from eRoom databases, note pages, discussion topics and room announcements.
 * GetPropSetFromDB turns a database's columns into a property set that is cached per database, and
 * it uses GetERoomPropType to map each column's eRoom data type to an export property type.
 * CreateNote, CreateTopicPage and CreateAnnouncements each create DataItem objects and fill
 * standard properties through shared helpers. They record each item's eRoom source in
 * _itemToERoomItem and return an array that also holds any attachment, poll, reply or rich-text
 * side items. Loops check _psi.PausedSignaled and call WaitOne before going on. Most failures are
 * logged with any external error code and added to the execution report instead of being thrown,
 * so one bad item or column does not stop the rest.
 */
using System;
using System.Collections.Generic;
using eRoom.eRoomAPI;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.EcmERoomExporter
{
    public partial class ERoomExporter : PauseAndResume, IEcmXmlStoreExporter
    {
        /// <summary>
        /// Returns the property set that describes one database's columns. It builds the set on the
        /// first request and caches it in _dbPropertySets under the item ID, so later calls for the
        /// same database get the same instance. Throws ArgumentException when the database is not
        /// also an IERUItem, because the ID and name are read through that interface. If the outer
        /// step fails, the set as it stands is still cached and returned. That is null if the
        /// constructor itself threw, and the work is not retried on later calls.
        /// </summary>
        private PropertySet GetPropSetFromDB(IERUDatabase db)
        {
            IERUItem item = db as IERUItem;
            if (item == null)
                throw new ArgumentException("DB item is not a regular item.");

            PropertySet set = null;

            // A cached entry may be null from an earlier failure, and it is returned as it is.
            if (_dbPropertySets.ContainsKey(item.ID))
                return _dbPropertySets[item.ID];

            try
            {
                // The set name joins the trimmed item name and the ID: a database named "Tasks "
                // with ID 42 gives "Tasks DB PropSet (42)".
                set = new PropertySet(item.Name.Trim() + " DB PropSet (" + item.ID + ")",
                    "DB PropertySet for " + item.Name, false);

                // Fixed properties shared by every database set are added before any column
                // property. The two comment properties are added only when the matching export
                // option is on.
                set.AddProperty(ERoomProperties.IdProperty);
                if (_customOptions.ExportCommentsAsText)
                {
                    set.AddProperty(ERoomProperties.CommentsProperty);
                }
                if (_customOptions.ExportCommentsAsHtml)
                {
                    set.AddProperty(ERoomProperties.CommentsHtmlProperty);
                }
                set.AddProperty(ERoomProperties.CreatedByProperty);
                set.AddProperty(ERoomProperties.ModifiedByProperty);
                set.AddProperty(ERoomProperties.CreatedProperty);
                set.AddProperty(ERoomProperties.ModifiedProperty);
                set.AddProperty(ERoomProperties.ItemTypeProperty);
                set.AddProperty(ERoomProperties.HasAttachmentsProperty);
                set.AddProperty(ERoomProperties.TargetUrlProperty);
                set.AddProperty(ERoomProperties.ItemPath);

                // Each column gets its own try block, so a failing column is logged and reported
                // while the remaining columns still get properties.
                foreach (IERUDBColumn column in db.Columns)
                {
                    // Starts empty so the error log has a value even when the type lookup throws
                    // before the column name is read.
                    string name = String.Empty;
                    try
                    {
                        string[] choices;

                        PropertyType type = GetERoomPropType(column, out choices);

                        name = column.Name;
                        // Suffix rewrites: "_Deadline" is nine characters, so "Review_Deadline"
                        // becomes "Review Deadline"; "_IsDue" is six, so "Review_IsDue" becomes
                        // "Review IsDue". A column named "version" in any letter case becomes
                        // "version (eRoom)".
                        if (name.EndsWith("_Deadline"))
                        {
                            name = name.Substring(0, name.Length - 9) + " Deadline";
                        }
                        else if (name.EndsWith("_IsDue"))
                        {
                            name = name.Substring(0, name.Length - 6) + " IsDue";
                        }
                        else if (String.Compare(name, "version", true) == 0)
                        {
                            name += " (eRoom)";
                        }
                        // Linked and disposition columns get their process step name appended,
                        // e.g. "Deadline (Approve)". A COMException while reading the step is
                        // swallowed and leaves the name as it was.
                        if (column.DataType == ERUColumnType.ERU_LINKED ||
                            column.DataType == ERUColumnType.ERU_DISPOSITION)
                        {
                            try
                            {
                                if (column.AssociatedProcessStepItem != null)
                                {
                                    name += " (" + column.AssociatedProcessStepItem.Name + ")";
                                }
                            }
                            catch (System.Runtime.InteropServices.COMException)
                            {
                                // ignore, it sometimes ocurres and it's not blocking any functionallity
                            }
                        }

                        Property p;
                        // A title column of rich-text or multi-user type yields two properties. A
                        // long-text property under the plain ID becomes the set's display name.
                        // The real typed value goes under the ID plus "_Original", with "Original
                        // " put before the name. This gives the set a plain-text display name even
                        // when the title holds markup or several users.
                        if (column.IsTitleColumn && (type == PropertyType.RichText ||
                                                     type == PropertyType.UserMulti))
                        {
                            string baseId = GetPropertyId(item, column);
                            Property displayNameProp = new Property(baseId, name, PropertyType.LongText);
                            displayNameProp.Restricted = true;
                            set.AddProperty(displayNameProp);
                            set.DisplayNameProperty = displayNameProp;
                            p = new Property(baseId + "_Original", "Original " + name, type, choices);
                        }
                        else
                        {
                            // Other columns keep their own ID and carry the choices array, which
                            // is null except for keyword and traffic-light columns.
                            p = new Property(GetPropertyId(item, column), name, type, choices);
                        }
                        // Every column property is restricted, and both user types are allowed to
                        // hold groups as well as users.
                        p.Restricted = true;
                        if (type == PropertyType.UserMulti)
                        {
                            p.AllowsGroups = true;
                        }
                        if (type == PropertyType.User)
                        {
                            p.AllowsGroups = true;
                        }
                        set.AddProperty(p);
                        // Any other title column becomes the display name directly. The condition
                        // is the reverse of the branch above, so each title column sets the
                        // display name exactly once. With several title columns, the last one
                        // processed wins.
                        if (column.IsTitleColumn && p.PropertyType != PropertyType.RichText &&
                            type != PropertyType.UserMulti)
                        {
                            set.DisplayNameProperty = p;
                        }
                    }
                    catch (Exception exc)
                    {
                        // -1 means no error code is known. Only an ExternalException, which
                        // includes COMException, supplies one, and only then is it put into the
                        // log message.
                        int code = -1;
                        if (exc is System.Runtime.InteropServices.ExternalException)
                        { 
                            code = ((System.Runtime.InteropServices.ExternalException)exc).ErrorCode;
                        }
                        // The log carries the column name and exception, while the execution
                        // report entry names only the database.
                        Log.WriteLine(LogLevel.Error, this,
                                      "Failed generating Property for DB" + (code!=-1
                                                                                  ? " (Error Code: " + code + ")"
                                                                                  : "") +
                                      ":\r\nProperty: {0}\r\nDB: {1}", name, item.Name, exc);
                        ExecutionReport.AddEntry(ExecutionReportEntryType.Error,
                                                 "Failed generating Property for DB: {0}. See logs for details.",
                                                 item.Name);
                    }
                }
            }
            catch (Exception exc)
            {
                // The same code extraction as for a single column, applied when the set as a whole
                // fails.
                int code = -1;
                if (exc is System.Runtime.InteropServices.ExternalException)
                {
                    code = ((System.Runtime.InteropServices.ExternalException)exc).ErrorCode;
                }
                Log.WriteLine(LogLevel.Error, this,
                              "Failed generating Property Set for DB" + (code != -1
                                                              ? " (Error Code: " + code + ")"
                                                              : "") + ": {0}", item.Name, exc);
                ExecutionReport.AddEntry(ExecutionReportEntryType.Error,
                                         "Failed generating Property Set for DB: {0}. See logs for details.",
                                         item.Name);
            }
            // Cached even when null or partly built, so a database is processed at most once per
            // exporter.
            _dbPropertySets[item.ID] = set;
            return set;
        }

        /// <summary>
        /// Maps one column to an export property type and sets choices only for keyword and
        /// traffic-light columns, leaving it null for all others. A column named exactly "URL" is
        /// treated as a hyperlink whatever its data type, and the name check is case-sensitive.
        /// Data types not listed below fall back to LongText.
        /// </summary>
        private static PropertyType GetERoomPropType(IERUDBColumn column, out string[] choices)
        {
            choices = null;
            if (column.Name == "URL")
            {
                return PropertyType.HyperLink;
            }
            PropertyType type;
            switch (column.DataType)
            {
                    // date-time
                case ERUColumnType.ERU_DATE:
                case ERUColumnType.ERU_LINKED: // in this case, it's a date
                    type = PropertyType.DateOnly;
                    break;
                // Hyperlink-typed columns are exported as plain long text. Only the "URL" name
                // check above yields the HyperLink type.
                case ERUColumnType.ERU_HYPERLINK:
                    type = PropertyType.LongText;
                    break;
                    // richtext
                case ERUColumnType.ERU_COMMENTARY:
                case ERUColumnType.ERU_ERML:
                case ERUColumnType.ERU_SCRATCHPAD:
                    type = PropertyType.RichText;
                    break;
                    // text
                case ERUColumnType.ERU_TEXT:
                    type = PropertyType.LongText;
                    break;
                // Number and running-total columns both become Integer.
                case ERUColumnType.ERU_NUMBER:
                case ERUColumnType.ERU_RTOTAL:
                    type = PropertyType.Integer;
                    break;
                case ERUColumnType.ERU_KEYWORD:
                    // Keyword columns become multiple or single choice according to the column's
                    // multiple flag. The array is sized to the choice count and filled in
                    // collection order with each choice's string form.
                    if (column.KeywordAllowMultiple)
                    {
                        type = PropertyType.MultipleChoice;
                    }
                    else
                    {
                        type = PropertyType.Choice;
                    }
                    choices = new string[column.Choices.Count];
                    int i = 0;
                    foreach (object choice in column.Choices)
                    {
                        choices[i++] = choice.ToString();
                    }
                    break;
                case ERUColumnType.ERU_TRAFFIC:
                    type = PropertyType.Choice;
                    // Traffic-light columns are always a single choice with exactly three entries
                    // in fixed positions. The red-yellow-green style uses the column's own three
                    // labels, the other two named styles use fixed labels, and any other style
                    // uses Red, Yellow and Green.
                    choices = new string[3];
                    switch (column.TrafficLightStyle)
                    {
                        case ERUTrafficLightStyle.ERU_TLS_CROSSDASHCHECK:
                            choices[0] = "Cross";
                            choices[1] = "Dash";
                            choices[2] = "Check";
                            break;
                        case ERUTrafficLightStyle.ERU_TLS_REDYELLOWGREEN:
                            choices[0] = column.TrafficRedText;
                            choices[1] = column.TrafficYellowText;
                            choices[2] = column.TrafficGreenText;
                            break;
                        case ERUTrafficLightStyle.ERU_TLS_UPDOWN:
                            choices[0] = "Down";
                            choices[1] = "Up/Down";
                            choices[2] = "Up";
                            break;
                        default:
                            choices[0] = "Red";
                            choices[1] = "Yellow";
                            choices[2] = "Green";
                            break;
                    }
                    break;
                    // person (single/multi)
                case ERUColumnType.ERU_DISPOSITION:
                    // Disposition columns are always multi-user. Member columns are multi-user or
                    // single-user according to the column's multiple flag.
                    type = PropertyType.UserMulti;
                    break;
                case ERUColumnType.ERU_MEMBER:
                    if (column.MembersAllowMultiple)
                    {
                        type = PropertyType.UserMulti;
                    }
                    else
                    {
                        type = PropertyType.User;
                    }
                    break;
                default:
                    type = PropertyType.LongText;
                    break;
            }
            return type;
        }

        /// <summary>
        /// Builds the export items for one note page. Returns null when note export is switched
        /// off; null options count as enabled. The array holds whatever the rich-text and poll
        /// helpers add to results, then the note item itself, then its attachment items.
        /// </summary>
        private Item[] CreateNote(IERUNotePage note, Folder parent)
        {
            if (_customOptions != null && !_customOptions.ExportNote)
            {
                return null;
            }
            List<Item> results = new List<Item>();
            IERUItem item = (IERUItem) note;
            Item dataItem = null;
            try
            {
                // Pause check before any eRoom work on this note.
                if (_psi.PausedSignaled)
                    WaitOne();

                // A property set configured for the room's facility, looked up by facility URL
                // name, takes priority. The default note set is used when none is found.
                PropertySet notePropeSet = GetPropertySetByFacility(item.Room.Facility.URLName, ItemType.Note) ??
                                           ERoomPropertySets.NotePropertySet;
                
                // The path is the trimmed parent path plus '/' plus the note name: parent path
                // "/Room/Docs " and note "Minutes" give "/Room/Docs/Minutes".
                dataItem = new DataItem(parent, item.Name, parent.Path.Trim() + '/' + item.Name, notePropeSet, null,
                                        null);

                IERURoom room = item.Room;

                SetItemPropertyValue(dataItem, ERoomProperties.ItemTypeProperty, "Note");
                SetItemPropertyValue(dataItem, ERoomProperties.TitleProperty, item.Name);
                SetItemPropertyValue(dataItem, ERoomProperties.IdProperty, item.ID);
                // Creator and modifier are set only when GetUser resolves them to a security
                // entity; otherwise the properties stay unset.
                SecurityEntity u = GetUser(item.Creator, room);
                if (u != null)
                {
                    SetItemPropertyValue(dataItem, ERoomProperties.CreatedByProperty, u.Id);
                }
                u = GetUser(item.Modifier, room);
                if (u != null)
                {
                    SetItemPropertyValue(dataItem, ERoomProperties.ModifiedByProperty, u.Id);
                }
                SetItemPropertyValue(dataItem, ERoomProperties.OwnerProperty, GetOwners(item));
                SetItemPropertyValue(dataItem, ERoomProperties.CreatedProperty, item.CreateDate);
                SetItemPropertyValue(dataItem, ERoomProperties.ModifiedProperty, item.ModifyDate);
                // The HTML body goes through the rich-text helper, which receives results so it
                // can add extra items for the note.
                SetItemPropertyValueRichText(item, dataItem, ERoomProperties.BodyHtmlProperty, note.Description.Html, results);
                SetItemPropertyValue(dataItem, ERoomProperties.BodyTextProperty, note.Description.Text);
                // The URL lookup has its own empty catch, so a failing PrincipalItem or URL only
                // leaves the URL property unset and does not abort the note.
                try
                {
                    SetItemPropertyValue(dataItem, ERoomProperties.UrlProperty,
                                         GetValidUrlValue(item.PrincipalItem.URL, item.Name));
                }
                catch { }
                SetItemPropertyValue(dataItem, ERoomProperties.ItemPath, GetItemPath(item));
                SetItemPropertyValue(dataItem, ERoomProperties.ParentFolderName, parent.Name);
                // Custom field values are matched against the same property set chosen above.
                SetCustomFieldPropertyValue(item, dataItem, notePropeSet);
            }
            catch (Exception exc)
            {
                int code = -1;
                if (exc is System.Runtime.InteropServices.ExternalException)
                {
                    code = ((System.Runtime.InteropServices.ExternalException)exc).ErrorCode;
                }
                Log.WriteLine(LogLevel.Error, this,
                              "Failed creating note item" + (code != -1
                                                                  ? " (Error Code: " + code + ")"
                                                                  : "") + ": {0}", item.Name, exc);
                ExecutionReport.AddEntry(ExecutionReportEntryType.Error,
                                         "Failed creating note item: {0}. See logs for details.",
                                         item.Name);
            }
            // Topic content is handled in a separate try, so a failure here is only logged and the
            // note item is still returned. This part runs only when the note is also an IERUTopic.
            try
            {
                IERUTopic topic = item as IERUTopic;
                if (topic != null)
                {
                    // Counts polls only, so the first poll gets 1, the second 2, and other topic
                    // items are skipped.
                    int replies = 0;
                    foreach (IERUItem sub in topic.TopicItems)
                    {
                        if (_psi.PausedSignaled)
                            WaitOne();
                        if (sub is IERUPoll)
                        {
                            ++replies;
                            CreateAndSetItemPoll(dataItem, results, item, sub, replies);
                        }
                    }
                    // Comments are exported as text, as HTML, both or neither, following the two
                    // options. The HTML form goes through the rich-text helper.
                    if (_customOptions.ExportCommentsAsText)
                    {
                        SetItemPropertyValue(dataItem, ERoomProperties.CommentsProperty,
                            eRoomCommentsUtils.GetTopicCommentsText(item as IERUTopic));
                    }
                    if (_customOptions.ExportCommentsAsHtml)
                    {
                        SetItemPropertyValueRichText(item, dataItem, ERoomProperties.CommentsHtmlProperty,
                            eRoomCommentsUtils.GetTopicCommentsHtml(item as IERUTopic), results);
                    }
                }
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogLevel.Error, this,
                              "Failed creating note's comment: {0}", item.Name, exc);
            }
            // The map links each exported item back to its eRoom source for later lookups. A note
            // whose item could not be created is skipped here.
            if (dataItem == null)
            {
                return results.ToArray();
            }
            _itemToERoomItem[dataItem] = note;
            List<Item> Callouts;
            // Attachment items come back through the out list and are appended after the note
            // item.
            GetItemAttachments(dataItem, item, out Callouts);
            results.Add(dataItem);
            results.AddRange(Callouts);
            return results.ToArray();
        }

        /// <summary>
        /// Builds the export items for a discussion topic page. Returns null when discussion export
        /// is switched off. The topic item is added to results before its attachments, followed by
        /// poll items and reply items in topic order. Replies are nested under their parent reply
        /// by comment level.
        /// </summary>
        private Item[] CreateTopicPage(IERUTopicPage topicPage, Folder parent)
        {
            if (_customOptions != null && !_customOptions.ExportDiscussions)
            {
                return null;
            }
            IERUItem item = (IERUItem) topicPage;
            List<Item> results = new List<Item>();
            // Holds reply data items in the order they were pushed; its count is compared with
            // each reply's comment level to find that reply's parent.
            Stack<DataItem> replies = new Stack<DataItem>();
            DataItem replyParent = null;
            DataItem dataItem = null;
            try
            {
                // The same lookup as for notes: a facility-specific topic set, or the default
                // topic set when none is configured.
                PropertySet topicPropSet = GetPropertySetByFacility(item.Room.Facility.URLName, ItemType.Topic) ??
                                           ERoomPropertySets.TopicPropertySet;

                dataItem = new DataItem(parent, item.Name, parent.Path.Trim() + '/' + item.Name, topicPropSet, null, null);

                IERURoom room = item.Room;

                SetItemPropertyValue(dataItem, ERoomProperties.ItemTypeProperty, "Topic");
                SetItemPropertyValue(dataItem, ERoomProperties.TitleProperty, item.Name);
                SetItemPropertyValue(dataItem, ERoomProperties.IdProperty, item.ID);
                SecurityEntity u = GetUser(item.Creator, room);
                if (u != null)
                {
                    SetItemPropertyValue(dataItem, ERoomProperties.CreatedByProperty, u.Id);
                }
                u = GetUser(item.Modifier, room);
                if (u != null)
                {
                    SetItemPropertyValue(dataItem, ERoomProperties.ModifiedByProperty, u.Id);
                }

                SetItemPropertyValue(dataItem, ERoomProperties.CreatedProperty, item.CreateDate);
                SetItemPropertyValue(dataItem, ERoomProperties.ModifiedProperty, item.ModifyDate);
                SetItemPropertyValue(dataItem, ERoomProperties.BodyTextProperty, topicPage.Description.Text);
                SetItemPropertyValueRichText(item, dataItem, ERoomProperties.BodyHtmlProperty,
                                             topicPage.Description.Html, results);
                // As for notes, a URL failure only leaves the URL property unset.
                try
                {
                    SetItemPropertyValue(dataItem, ERoomProperties.UrlProperty,
                                         GetValidUrlValue(item.PrincipalItem.URL, item.Name));
                }
                catch { }
                SetItemPropertyValue(dataItem, ERoomProperties.ItemPath, GetItemPath(item));
                SetItemPropertyValue(dataItem, ERoomProperties.ParentFolderName, parent.Name);
                SetCustomFieldPropertyValue(item, dataItem, topicPropSet);
                // The topic is added to results and mapped to its source before attachments are
                // read, so an attachment failure still leaves the topic in the output.
                results.Add(dataItem);

                _itemToERoomItem[dataItem] = topicPage;

                List<Item> attachments;
                GetItemAttachments(dataItem, item, out attachments);

                results.AddRange(attachments);
            }
            catch (Exception exc)
            {
                int code = -1;
                if (exc is System.Runtime.InteropServices.ExternalException)
                {
                    code = ((System.Runtime.InteropServices.ExternalException)exc).ErrorCode;
                }
                Log.WriteLine(LogLevel.Error, this,
                              "Failed creating topic item" + (code!=-1
                                                                  ? " (Error Code: " + code + ")"
                                                                  : "") + ": {0}", item.Name, exc);
                ExecutionReport.AddEntry(ExecutionReportEntryType.Error,
                                         "Failed creating topic item: {0}. See logs for details.",
                                         item.Name);
            }
            // Replies run in a separate try, and each sub-item has its own try, so one failing
            // reply is logged and reported while the loop goes on to the next.
            try
            {
                if (item is IERUTopic)
                {
                    ERUCollection coll = ((IERUTopic) topicPage).TopicItems;
                    // Counts polls only; replies do not advance this number.
                    int replyNumber = 0;
                    foreach (IERUItem subItem in coll)
                    {
                        try
                        {
                            if (_psi.PausedSignaled)
                                WaitOne();
                            if (subItem is IERUPoll)
                            {
                                ++replyNumber;
                                CreateAndSetItemPoll(dataItem, results, item, subItem, replyNumber);
                            }
                            // Finds the parent for a reply at level L from the stack. Items are
                            // popped while the count exceeds L; if the count then equals L, the
                            // top is the parent; level 0 always uses the topic item. Example:
                            // after replies at levels 0, 1 and 2 the count is 3. A new level-1
                            // reply pops twice down to count 1, and Peek then gives the level-0
                            // reply as its parent.
                            if (subItem.Type == ERUItemType.ERU_REPLY)
                            {
                                //ver pop hasta el actual
                                while (subItem.Comment.Level < replies.Count && replies.Count > 0)
                                    replyParent = replies.Pop();
                                if (subItem.Comment.Level == replies.Count && replies.Count > 0)
                                    replyParent = replies.Peek();
                                if (subItem.Comment.Level == 0)
                                    replyParent = dataItem;
                                
                                // Comment items are created in the topic's parent folder. Only
                                // DataItem results are mapped to the reply and pushed as possible
                                // parents, but every returned item goes into results.
                                foreach (Item commentItem in CreateComment(subItem, parent, replyParent))
                                {
                                    if (_psi.PausedSignaled)
                                        WaitOne();
                                    if (commentItem is DataItem)
                                    {
                                        _itemToERoomItem[commentItem] = subItem;
                                        replies.Push(commentItem as DataItem);
                                    }
                                    results.Add(commentItem);
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            int code = -1;
                            if (exc is System.Runtime.InteropServices.ExternalException)
                            {
                                code = ((System.Runtime.InteropServices.ExternalException)exc).ErrorCode;
                            }
                            Log.WriteLine(LogLevel.Error, this,
                                          "Failed creating topic reply" + (code != -1
                                                                               ? " (Error Code: " + code + ")"
                                                                               : "") + ": {0}", subItem.Name, exc);
                            ExecutionReport.AddEntry(ExecutionReportEntryType.Error,
                                                     "Failed creating topic reply: {0}. See logs for details.",
                                                     subItem.Name);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                int code = -1;
                if (exc is System.Runtime.InteropServices.ExternalException)
                {
                    code = ((System.Runtime.InteropServices.ExternalException)exc).ErrorCode;
                }
                Log.WriteLine(LogLevel.Error, this,
                              "Failed creating topic's replies" + (code != -1
                                                                       ? " (Error Code: " + code + ")"
                                                                       : "") + ": {0}", item.Name, exc);
                ExecutionReport.AddEntry(ExecutionReportEntryType.Error,
                                         "Failed creating topic's replies: {0}. See logs for details.",
                                         item.Name);
            }
            return results.ToArray();
        }

        /// <summary>
        /// Exports a room's announcements into a new folder named from "Announcement" under parent.
        /// Returns null when announcements are switched off or the object is not an IERURoom. A
        /// numberOfItems of -1 means no limit. Otherwise the loop stops once results holds that
        /// many entries, and that count includes anything the rich-text helper adds.
        /// </summary>
        private IEnumerable<Item> CreateAnnouncements(Object eRoom, Folder parent, int numberOfItems)
        {
            if (_customOptions != null && !_customOptions.ExportAnnouncements)
            {
                return null;
            }
            if (!(eRoom is IERURoom))
            {
                return null;
            }
            // Announcements are read from the topic items of the room's home page.
            ERUCollection announcements = ((IERUTopic) ((IERURoom) eRoom).HomePage).TopicItems;
            List<Item> results = new List<Item>();
            bool anyAnnouncement = false;
            // The folder name is made valid and unique among parent's children, and the href is
            // made unique as well.
            string name = GetValidName("Announcement", parent, true);
            Folder announcementsFolder = new Folder(parent, name, GetUniqueFolderHref(parent.Href + "/" + name),
                                                    ERoomPropertySets.FolderPropertySet);
            SetItemPropertyValue(announcementsFolder, ERoomProperties.ItemTypeProperty, "Announcements");
            announcementsFolder.Exported = true;
            // A single view, with a new GUID as its ID, shows the title and HTML body of one row
            // in descending order. It is registered both on the folder and in _dbViews.
            EcmView view = new EcmView(name + " view", Guid.NewGuid().ToString())
                {
                    RowLimit = 1,
                    SortOrder = EcmSortOrder.Descending,
                    ViewProperties =
                        new List<string> {ERoomProperties.TitleProperty.Id, ERoomProperties.BodyHtmlProperty.Id}
                };
            announcementsFolder.Views.Add(view.ViewId);
            _dbViews.Add(view.ViewId, view);

            foreach (IERUItem item in announcements)
            {
                if (_psi.PausedSignaled)
                    WaitOne();
                // Checked before each item, so with a limit of 0 nothing is exported.
                if (numberOfItems != -1 && results.Count >= numberOfItems)
                {
                    break;
                }
                // Only items whose parent name equals the room's display name, compared with case
                // sensitivity, are treated as announcements. Others are skipped.
                if (String.Compare(item.Parent.Name, ((IERURoom) eRoom).DisplayName) == 0)
                {
                    // Set before the item is built, so the folder is still returned even if every
                    // matching item then fails.
                    anyAnnouncement = true;
                    try
                    {
                        // GetUnusedName avoids clashes among items already in this folder, and
                        // each announcement gets a new GUID.
                        string announcementName = announcementsFolder.GetUnusedName(item.Name);
                        Item dataItem = new DataItem(announcementsFolder, announcementName,
                                                     announcementsFolder.Path.Trim() + '/' + announcementName,
                                                     ERoomPropertySets.AnnouncementPropertySet, Guid.NewGuid().ToString(),
                                                     null);
                        IERURoom room = item.Room;

                        SetItemPropertyValue(dataItem, ERoomProperties.ItemTypeProperty, "Announcement");
                        SetItemPropertyValue(dataItem, ERoomProperties.TitleProperty, item.Name);
                        SetItemPropertyValue(dataItem, ERoomProperties.IdProperty, item.ID);
                        SecurityEntity u = GetUser(item.Creator, room);
                        if (u != null)
                        {
                            SetItemPropertyValue(dataItem, ERoomProperties.CreatedByProperty, u.Id);
                        }
                        u = GetUser(item.Modifier, room);
                        if (u != null)
                        {
                            SetItemPropertyValue(dataItem, ERoomProperties.ModifiedByProperty, u.Id);
                        }
                        SetItemPropertyValue(dataItem, ERoomProperties.CreatedProperty, item.CreateDate);
                        SetItemPropertyValue(dataItem, ERoomProperties.ModifiedProperty, item.ModifyDate);
                        // The text body is the title, a blank line, then the comment text:
                        // "Holiday" with body "Office closed" gives "Holiday\r\n\r\nOffice
                        // closed". The HTML form puts the title in bold.
                        SetItemPropertyValue(dataItem, ERoomProperties.BodyTextProperty,
                                             String.Format("{0}\r\n\r\n{1}", item.Name, item.Comment.Body.Text));
                        // Rich text is resolved against the room's home page, not the announcement
                        // item itself.
                        SetItemPropertyValueRichText(room.HomePage, dataItem, ERoomProperties.BodyHtmlProperty,
                                                     String.Format("<B>{0}</B><BR><BR>\r\n\r\n{1}", item.Name,
                                                                   item.Comment.Body.Html), results);
                        try
                        {
                            SetItemPropertyValue(dataItem, ERoomProperties.UrlProperty,
                                         GetValidUrlValue(item.PrincipalItem.URL, dataItem.Name));
                        }
                        catch { }
                        SetItemPropertyValue(dataItem, ERoomProperties.ItemPath, GetItemPath(item));
                        // ParentFolderName is the outer parent's name, not the announcements
                        // folder's.
                        SetItemPropertyValue(dataItem, ERoomProperties.ParentFolderName, parent.Name);

                        _itemToERoomItem.Add(dataItem, item);
                        results.Add(dataItem);
                    }
                    catch (Exception exc)
                    {
                        Log.WriteLine(LogLevel.Error, this, "Failed creating announcement item: {0}", item.Name, exc);
                        ExecutionReport.AddEntry(ExecutionReportEntryType.Error,
                                                 "Failed creating announcement item: {0}. See logs for details.",
                                                 item.Name);
                    }
                }
            }
            // The folder goes into the array last, after its items, and only when at least one
            // announcement matched.
            if (anyAnnouncement)
            {
                results.Add(announcementsFolder);
            }
            return results.ToArray();
        }
    }
}

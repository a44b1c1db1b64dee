/*
 * Turns rows of an eRoom database into exportable items. CreateDBRow reads each cell of a row and
 * converts its content according to the column type into a dictionary keyed by property id. It
 * then copies the values whose ids match the parent folder's property set onto a new
 * VirtualDataItem. The folder must already be registered in _folderToContainer, and the first row
 * stores the database's property set on the folder so that later rows reuse it. Cell conversion
 * relies on the static helpers GetDbCellValue, RemoveDivUser, RetrieveUrlValue, GetItemUrl and
 * ConvertRelativeUrl, which strip eRoom markup and make links absolute. The other methods build
 * property sets for polls and project plans, cache them by item ID, and map custom field types to
 * PropertyType values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Web;
using eRoom.eRoomAPI;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.EcmERoomExporter
{
    public partial class ERoomExporter : PauseAndResume, IEcmXmlStoreExporter
    {
        /// <summary>
        /// Returns null when database export is switched off. Otherwise it returns an array holding
        /// any items that poll or rich-text handling added to extraItems, then the row item, then
        /// the row's attachments. A failure anywhere in the main body is logged and reported as a
        /// warning, and whatever was built up to that point is still returned.
        /// </summary>
        private Item[] CreateDBRow(
            IERUDBRow row, 
            Folder parent,
            bool hasAttachments)
        {
            // When _customOptions is null the row is exported; only an explicit false in
            // ExportDatabase skips it.
            if (_customOptions != null && !_customOptions.ExportDatabase)
            {
                return null;
            }

            var currentERoomItem = (IERUItem) row;
            Item result = null;

            string plainTextSnippet = string.Empty;

            // Collects the items produced alongside the row. The row item itself is appended only
            // after all cells and properties are processed, so it comes after these items.
            var extraItems = new List<Item>();

            try
            {
                // Pause checks sit before the row, before each cell and before each property copy,
                // so a pause request stops in WaitOne at the next of these points.
                if (_psi.PausedSignaled)
                {
                    WaitOne();
                }

                // The parent folder must map to a container object. Both this check and the null
                // check below reject rows whose parent is not a database container.
                if (!_folderToContainer.ContainsKey(parent))
                {
                    throw new InvalidOperationException("Can't export DB row from a non-DB item.");
                }

                var parentItem = _folderToContainer[parent] as IERUItem;
                var db = parentItem as IERUDatabase; //If null , it could be a case of a custom Db in a temp workspaces that doesn't have a database item in front of it
                if (parentItem == null)
                {
                    throw new InvalidOperationException("Can't export DB row from a non-DB item.");
                }

                PropertySet dbPropertySet;
                // The schema is built once per folder. The first row gets it from the database and
                // stores it in ChildrenPropertySets, and every later row of the same folder takes
                // index 0 and shares that set.
                if (parent.ChildrenPropertySets.Count > 0)
                {
                    dbPropertySet = parent.ChildrenPropertySets[0];
                }
                else
                {
                    dbPropertySet = GetPropSetFromDB(db);
                    parent.ChildrenPropertySets.Add(dbPropertySet);
                }

                // The item path is the trimmed parent path plus the row name. For example, a
                // parent path "/Room/Tasks " and the name "Row1" give "/Room/Tasks/Row1". The
                // row's RowID is passed as a string.
                result = new VirtualDataItem(parent,
                                             currentERoomItem.ID,
                                             parent.Path.Trim() + "/" + currentERoomItem.Name,
                                             dbPropertySet,
                                             row.RowID.ToString(),
                                             null,
                                             row,
                                             this,
                                             parentItem);

                // Keys are the ids from GetPropertyId. People, rich text and URL columns also
                // store a companion key with the suffix "_PlainText", which the display name
                // property prefers when values are copied later.
                var dbRowProperties = new Dictionary<string, object>();

                var room = currentERoomItem.Room;
                var communityName = GetCommunityName(room);
                string roomURLName = SecurityUtils.GetRoomURLName(room);

                // Each cell has its own try, so a failing cell is logged and the rest of the row
                // still exports. The finally block hands column and cell to NAR for every cell.
                foreach (IERUDBCell cell in (IERUCollection)row.Cells)
                {
                    if (_psi.PausedSignaled)
                    {
                        WaitOne();
                    }

                    IERUDBColumn column = null;
                    try
                    {
                        column = cell.Column;
                        var columnType = column.DataType;
                        // A cell whose Content is null adds no entry, so its property stays unset
                        // on the item.
                        if (null != cell.Content)
                        {
                            // Each member is resolved to an entity id and empty ids are skipped.
                            // With ids "a" and "b", plainText becomes "a, b, " and the Substring
                            // cuts the last two characters to give "a, b". Both keys are written
                            // only when at least one id resolved, so Substring never runs on an
                            // empty string.
                            if (columnType == ERUColumnType.ERU_COLTYPE_PEOPLE ||
                                columnType == ERUColumnType.ERU_COLTYPE_PEOPLE_MUST_RESOLVE)
                            {
                                var people = new List<string>();
                                string plainText = string.Empty;

                                foreach (IERUMember member in (IERUCollection)((IERUMemberSet)cell.Content).Members)
                                {
                                    var personId = GetEcmEntityId(member, communityName, roomURLName);
                                    if (!string.IsNullOrEmpty(personId))
                                    {
                                        people.Add(personId);
                                        plainText += personId + ", ";
                                    }
                                    // Every member is passed to NAR once its id has been read,
                                    // whether or not the id was kept.
                                    NAR(member);
                                }
                                if (people.Count > 0)
                                {
                                    dbRowProperties[GetPropertyId(parentItem, column)] = people.ToArray();
                                    dbRowProperties[GetPropertyId(parentItem, column) + "_PlainText"] = plainText.Substring(0, plainText.Length - 2);
                                }
                            }
                            else if (columnType == ERUColumnType.ERU_COLTYPE_KEYWORD)
                            {
                                // Single-value keyword columns, and any cell whose content is
                                // already a string, are stored as one string.
                                if (!column.KeywordAllowMultiple || cell.Content is string)
                                {
                                    dbRowProperties[GetPropertyId(parentItem, column)] = cell.Content.ToString();
                                }
                                else
                                {
                                    // For multi-value keywords the content is read as an Array.
                                    // Null entries are skipped and the rest are trimmed. The
                                    // string array is stored only if at least one value remains.
                                    var valuesStrs = new List<string>();
                                    Array values = (Array)cell.Content;
                                    for (int i = 1; i <= values.Length; ++i)
                                    {
                                        var value = values.GetValue(i);
                                        if (value != null) valuesStrs.Add(value.ToString().Trim());
                                    }
                                    if (valuesStrs.Count > 0)
                                    {
                                        dbRowProperties[GetPropertyId(parentItem, column)] = valuesStrs.ToArray();
                                    }
                                }
                            }
                            else if (columnType == ERUColumnType.ERU_COLTYPE_TRAFFIC_LIGHT)
                            {
                                // The label depends on both the column's style and the cell's
                                // color. For example, the UP_UPDOWN_DOWN style with RED gives
                                // "Down", and the custom text style uses the column's own text for
                                // each color. Styles not listed fall back to color names, and an
                                // unlisted color gives an empty string, which is still stored.
                                var color = (ERUTrafficLightColor)cell.Content;
                                var style = column.TrafficLightStyle;
                                string s;
                                switch (style)
                                {
                                    case ERUTrafficLightStyle.ERU_TFSTYLE_CROSS_DASH_CHECK:
                                        switch (color)
                                        {
                                            case ERUTrafficLightColor.ERU_TFCOLOR_RED: s = "Cross"; break;
                                            case ERUTrafficLightColor.ERU_TFCOLOR_YELLOW: s = "Dash"; break;
                                            case ERUTrafficLightColor.ERU_TFCOLOR_GREEN: s = "Check"; break;
                                            default: s = string.Empty; break;
                                        }
                                        break;
                                    case ERUTrafficLightStyle.ERU_TFSTYLE_UP_UPDOWN_DOWN:
                                        switch (color)
                                        {
                                            case ERUTrafficLightColor.ERU_TFCOLOR_RED: s = "Down"; break;
                                            case ERUTrafficLightColor.ERU_TFCOLOR_YELLOW: s = "Up/Down"; break;
                                            case ERUTrafficLightColor.ERU_TFCOLOR_GREEN: s = "Up"; break;
                                            default: s = string.Empty; break;
                                        }
                                        break;
                                    case ERUTrafficLightStyle.ERU_TFSTYLE_CUSTOM_TEXT:
                                        switch (color)
                                        {
                                            case ERUTrafficLightColor.ERU_TFCOLOR_RED: s = column.TrafficRedText; break;
                                            case ERUTrafficLightColor.ERU_TFCOLOR_YELLOW: s = column.TrafficYellowText; break;
                                            case ERUTrafficLightColor.ERU_TFCOLOR_GREEN: s = column.TrafficGreenText; break;
                                            default: s = string.Empty; break;
                                        }
                                        break;
                                    default:
                                        switch (color)
                                        {
                                            case ERUTrafficLightColor.ERU_TFCOLOR_RED: s = "Red"; break;
                                            case ERUTrafficLightColor.ERU_TFCOLOR_YELLOW: s = "Yellow"; break;
                                            case ERUTrafficLightColor.ERU_TFCOLOR_GREEN: s = "Green"; break;
                                            default: s = string.Empty; break;
                                        }
                                        break;
                                }

                                dbRowProperties[GetPropertyId(parentItem, column)] = s;
                            }
                            else if (columnType == ERUColumnType.ERU_COLTYPE_TOPICS)
                            {
                                // Content that is not an IERUTopic adds nothing. Polls among the
                                // topic items are counted from 1 in the order they are listed, and
                                // each one is passed with that number, the row item and extraItems
                                // to CreateAndSetItemPoll.
                                var topic = cell.Content as IERUTopic;
                                if (topic != null)
                                {
                                    int pollCount = 0;

                                    foreach (IERUItem item in (IERUCollection)topic.TopicItems)
                                    {
                                        if (item is IERUPoll)
                                        {
                                            pollCount++;
                                            CreateAndSetItemPoll(result, extraItems, currentERoomItem, item, pollCount);
                                        }
                                    }

                                    // The column value is the topic's comments as HTML, as built
                                    // by eRoomCommentsUtils.
                                    var comments = eRoomCommentsUtils.GetTopicCommentsHtml(topic);
                                    dbRowProperties[GetPropertyId(parentItem, column)] = comments;
                                }
                            }
                            else if (columnType == ERUColumnType.ERU_COLTYPE_ATTACHMENTS)
                            {
                                // Attachment cells add no property. They only set hasAttachments
                                // so that attachments are collected after the row is built. The
                                // flag can also arrive already true from the caller.
                                hasAttachments = true;
                            }
                            else if (columnType == ERUColumnType.ERU_COLTYPE_RICHTEXT)
                            {
                                var richText = (IERURichText)cell.Content;
                                var cellHtml = richText.Html;
                                var plainText = richText.Text;
                                // The outer user div is removed only when it both opens and closes
                                // the string. For example, `<div class="user">Hi</div>` becomes
                                // "Hi" and is then wrapped as "<TABLE>Hi</TABLE>". The plain text
                                // from the rich text object is stored under the "_PlainText" key
                                // unchanged.
                                if (cellHtml.StartsWith("<div class=\"user\">") && cellHtml.EndsWith("</div>"))
                                {
                                    cellHtml = cellHtml.Remove(0, "<div class=\"user\">".Length);
                                    cellHtml = cellHtml.Remove(cellHtml.Length - "</div>".Length, "</div>".Length);
                                }
                                cellHtml = "<TABLE>" + cellHtml + "</TABLE>";
                                dbRowProperties[GetPropertyId(parentItem, column)] = cellHtml; 

                                dbRowProperties[GetPropertyId(parentItem, column) + "_PlainText"] = plainText;

                                if (string.IsNullOrEmpty(plainTextSnippet))
                                {
                                    plainTextSnippet = plainText;
                                }
                            }
                            else if (columnType == ERUColumnType.ERU_COLTYPE_URL)
                            {
                                // GetDbCellValue supplies the HTML and plain text.
                                // RetrieveUrlValue turns a single anchor into "url, title".
                                // ConvertRelativeUrl then rewrites root-relative links against the
                                // scheme and host taken from the parent's Href.
                                string value, secondaryValue;
                                GetDbCellValue(cell, columnType, out value, out secondaryValue);

                                value = RetrieveUrlValue(value);

                                // result was assigned above, so result.Parent is the folder passed
                                // in as parent.
                                var urlConventions = GetItemUrl(result.Parent.Href);
                                value = ConvertRelativeUrl(value, urlConventions);

                                dbRowProperties[GetPropertyId(parentItem, column)] = value;
                                dbRowProperties[GetPropertyId(parentItem, column) + "_PlainText"] =  secondaryValue;

                                if (string.IsNullOrEmpty(plainTextSnippet))
                                {
                                    plainTextSnippet = secondaryValue;
                                }                           
                            }
                            else
                            {
                                // Other column types are stored as they are, except that strings
                                // pass through RemoveDivUser. An int stored here for a choice
                                // column is later turned into its choice text.
                                var value = cell.Content;
                                if (value is string)
                                    value = RemoveDivUser((string)value);

                                dbRowProperties[GetPropertyId(parentItem, column)] = value;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // errorCode stays -1 for exceptions that are not ExternalException, and in
                        // that case the log message leaves out the error code text.
                        int errorCode = -1;
                        if (e is ExternalException)
                        {
                            errorCode = ((ExternalException)e).ErrorCode;
                        }
                        Log.WriteLine(LogLevel.ERROR, this, "Failed handling DB row's cell{0}: {1}", errorCode != -1 ? " (Error Code: " + errorCode + ")" : "", currentERoomItem.Name, e);
                    }
                    finally
                    {
                        NAR(column);
                        NAR(cell);
                    }
                }

                // The standard properties are set after the cells: the eRoom ID, creation and
                // modification dates, and the fixed item type "DB Entry".
                SetItemPropertyValue(result, ERoomProperties.IdProperty, currentERoomItem.ID);
                SetItemPropertyValue(result, ERoomProperties.CreatedProperty, currentERoomItem.CreateDate);
                SetItemPropertyValue(result, ERoomProperties.ModifiedProperty, currentERoomItem.ModifyDate);
                SetItemPropertyValue(result, ERoomProperties.ItemTypeProperty, "DB Entry");

                // Declared outside the try so that the finally block can release them after the
                // creator and modifier ids are resolved.
                IERUMember creator = null, modifier = null;

                try
                {
                    creator = currentERoomItem.Creator;
                    modifier = currentERoomItem.Modifier;
                    SetItemPropertyValue(result, ERoomProperties.CreatedByProperty, GetEcmEntityId(creator, currentERoomItem.Room));
                    SetItemPropertyValue(result, ERoomProperties.ModifiedByProperty, GetEcmEntityId(modifier, currentERoomItem.Room));
                }
                finally
                {
                    NAR(creator);
                    NAR(modifier);
                }                

                // Only properties defined in the set receive values, and dictionary entries with
                // no matching property are dropped. The "_Original" suffix is removed first, so
                // "Status_Original" reads the same value as "Status".
                foreach (var property in dbPropertySet.Properties)
                {
                    if (_psi.PausedSignaled)
                    {
                        WaitOne();
                    }

                    var propertyId = property.Id;

                    if (propertyId.EndsWith("_Original"))
                    {
                        propertyId = propertyId.Substring(0, propertyId.Length - "_Original".Length);
                    }
                    object foundValue;
                    if (dbRowProperties.TryGetValue(propertyId, out foundValue))
                    {
                        // An int stored for a Choice property is used as an index into its
                        // choices. For example, 2 with choices A, B, C gives "C". Otherwise, for
                        // the display name property only, the "_PlainText" companion replaces the
                        // value, so the title gets text instead of HTML or an id array.
                        if (property.PropertyType == PropertyType.Choice && foundValue is int)
                            foundValue = property.Choices[(int)foundValue];
                        else
                        {
                            object valueSecondary;
                            if (property == dbPropertySet.DisplayNameProperty &&
                                dbRowProperties.TryGetValue(propertyId + "_PlainText", out valueSecondary))
                            {
                                foundValue = valueSecondary;                            
                            }
                        }

                        // Rich text properties go through SetItemPropertyValueRichText, which also
                        // receives the source item and extraItems. All other property types are
                        // set directly.
                        if (property.PropertyType == PropertyType.RichText)
                            SetItemPropertyValueRichText(currentERoomItem, result, property, foundValue as string, extraItems);
                        else
                            SetItemPropertyValue(result, property, foundValue);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in the row is logged, with the COM error code when there is one, and
                // added to the execution report as a warning. The method then continues with what
                // it has.
                int errorCode = -1;

                if (ex is ExternalException)
                {
                    errorCode = ((ExternalException)ex).ErrorCode;
                }
                Log.WriteLine(LogLevel.ERROR, this, "Failed finding attachment for DB row{0}: {1}", errorCode != -1 ? " (Error Code: " + errorCode + ")" : "", currentERoomItem.Name, ex);
                ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed finding attachment for DB row: {0}. See logs for details.", currentERoomItem.Name);
            }

            // Records which eRoom row each exported item came from.
            if (result != null && row != null)
                _itemToERoomItem[result] = row;

            if (result != null)
            {
                extraItems.Add(result);
            }

            // Attachments are fetched for the row and added after the row item.
            if (hasAttachments)
            {
                List<Item> attachments;
                GetItemAttachments(result, (IERUItem) row, out attachments);
                extraItems.AddRange(attachments);
            }

            return extraItems.ToArray();
        }
        

        /// <summary>
        /// Content is read through GetDbCellContent. Rich text gives its Html, with the user div
        /// removed, and its Text. Any other value is turned into a string. For URL columns the
        /// plain text is that string with RemoveHTMLTags matches removed. Other columns pass the
        /// string through RemoveDivUser and reuse it as the plain text. When content is null,
        /// value.ToString() throws to the caller.
        /// </summary>
        public static void GetDbCellValue(IERUDBCell cell, ERUColumnType columnType, out string html, out string plainText)
        {

            object value = GetDbCellContent(cell);

            if (value is IERURichText)
            {
                var richTextObj = (IERURichText)value;
                html = richTextObj.Html;
                plainText = richTextObj.Text;

                html = RemoveDivUser(html);
            }
            else
            {
                html = value.ToString();
                
                if (columnType == ERUColumnType.ERU_COLTYPE_URL)
                {
                    plainText = RemoveHTMLTags.Replace(html, string.Empty);
                }
                else
                {                    
                    html = RemoveDivUser(html);
                    plainText = html;
                }
            }
        }

        /// <summary>
        /// Tries Content2 first and falls back to Content if that throws. Returns null only when
        /// both reads throw.
        /// </summary>
        private static object GetDbCellContent(IERUDBCell cell)
        {
            try
            {
                return GetDbCellContent2(cell);
            }
            catch
            {
                try
                {
                    // Fall back to value property.
                    return cell.Content;
                }
                catch
                {
                    return null;
                }
            }
        }

        private static object GetDbCellContent2(IERUDBCell cell)
        {
            // This may cause a exception, in which case the caller falls back to the value property.
            return cell.Content2;
        }

        private static string RemoveDivUser(string value)
        {
            // Each CRLF is replaced with a marker so that DivClassUserRegex can match across
            // lines, and the marker is turned back into CRLF afterwards. Each match adds
            // frontText, linkText and endText joined by spaces, so frontText "Hi" and linkText
            // "Bob" with an empty endText give "Hi Bob ". When nothing matches, the original value
            // is returned unchanged.
            string valueWithNewLine = value.Replace("\r\n", "NewLine");
            var result = new System.Text.StringBuilder();

            foreach (Match match in DivClassUserRegex.Matches(valueWithNewLine))
                result.Append(match.Groups["frontText"].Value + " " + match.Groups["linkText"].Value + " " + match.Groups["endText"].Value);

            if (!string.IsNullOrEmpty(result.ToString()))
            {
                result.Replace("NewLine", "\r\n");
                return result.ToString();
            }

            return value;

        }

        public static string ConvertRelativeUrl(string content, string baseUrl)
        {
            MatchCollection matches = RelativeLinkRegex.Matches(content);
            if (matches.Count > 0)
            {
                System.Text.StringBuilder newContent = new System.Text.StringBuilder(content);

                foreach (Match m in matches)
                {
                    string anchorLink = m.Groups["link"].Value;
                    if (anchorLink.StartsWith("/"))
                    {
                        var absoluteUrl = new Uri(new Uri(baseUrl), anchorLink).AbsoluteUri;
                        var linkText = m.Groups["linkText"].Value;
                        var otherAttribute = m.Groups["otherAttribute"].Value;

                        var newLink = string.Format("<a href=\"{0}\"{1}>{2}</a>",
                            absoluteUrl, otherAttribute, linkText);

                        newContent.Replace(m.Value, newLink);
                    }
                }

                return newContent.ToString();
            }

            // When there is no match, the content is returned unchanged. If it still contains a
            // root href, an HTML-encoded copy of the content is logged at the diagnostic level.
            if (content.Contains("<a href=\"/>"))
            {
                Log.WriteLine(LogLevel.DIAGNOSTIC, "EcmERoomExporter.ConvertRelativeUrl", string.Format(
                    "#Diagnostic: Could not match the relative url pattern for the Content: \"{0}\"",
                    HttpUtility.HtmlEncode(content)));
            }
            return content;
        }

        public static string GetItemUrl(string rawUrl)
        {
            var urlColon = rawUrl.Split(',');
            var normalUrl = urlColon[0]; //After removing the ",0" suffix
            var slashUrl = normalUrl.Split('/');
           
            return slashUrl[0] + "//" + slashUrl[2];
        }

        public static string RetrieveUrlValue(string value)
        {
            if (!value.StartsWith("<a href=")) return value;
            if (!value.EndsWith("</a>")) return value;

            try
            {
                var urlRegEx = new Regex(@"\A<a href=""(?<URL>[^<>""]*?)""(?<Action>(\s+)(action|onclick)=""[^<>]*?"")*?(\s*)>(?<Title>[^<>]*?)</a>\Z",
                                            RegexOptions.IgnoreCase);

                var matches = urlRegEx.Match(value);
                if (!matches.Success) return value;
                return string.Format("{0}, {1}", matches.Groups["URL"], matches.Groups["Title"]);
            }
            catch
            {                
                return value;
            }
        }

        /// <summary>
        /// Maps the provided poll IERUItem into a Talnelio.Common.EcmExporter.PropertySet. 
        /// Property Set will include the IERUPollEntries as Talnelio.Common.EcmExporter.Property items
        /// </summary>
        /// <param name="poll"></param>
        /// <returns></returns>
        private PropertySet GetPropSetFromPoll(IERUPoll poll)
        {
            if (!(poll is IERUItem))
            {
                throw new ArgumentException("Poll item is not a regular item.");
            }

            var pollItem = (IERUItem)poll;
            PropertySet pollPropSet = null;

            // Property sets are cached by poll ID, so every later call for the same poll returns
            // the same instance.
            if (_pollsPropertySets.ContainsKey(pollItem.ID))
            {
                return _pollsPropertySets[pollItem.ID];
            }

            try
            {
                // The set name includes the poll ID, which keeps polls with the same name apart.
                pollPropSet = new PropertySet(pollItem.Name.Trim() + " Poll PropSet (" + pollItem.ID + ")", "Poll PropertySet for " + pollItem.Name, false);

                foreach (IERUPollEntry pollEntry in (IERUCollection)poll.PollEntries)
                {
                    var itemPollEntry = (IERUItem)pollEntry;

                    // The choices array is sized from the entry's Choices array, and each choice
                    // is stored as its string form.
                    var choices = new String[((Array)pollEntry.Choices).Length];
                    var index = 0;

                    foreach (Object choice in (Array)pollEntry.Choices)
                    {
                        choices[index++] = choice.ToString();
                    }

                    // Each property id is the poll ID joined with the entry ID. Entries that allow
                    // several votes become MultipleChoice, and write-ins are refused (Restricted)
                    // unless AllowWriteIn is set.
                    var dataType = pollEntry.AllowMultipleVotes ? PropertyType.MultipleChoice : PropertyType.Choice;

                    var property = new Property(pollItem.ID + itemPollEntry.ID, pollEntry.Question.Text, dataType, choices) { Restricted = !pollEntry.AllowWriteIn };
                    pollPropSet.AddProperty(property);
                }
                pollPropSet.AddProperty(ERoomProperties.TitleProperty);
				// Comment properties are added only for the formats switched on in _customOptions.
				// Text and HTML are checked separately, so a set can contain both, one or neither.
				if (_customOptions.ExportCommentsAsText)
				{
                    pollPropSet.AddProperty(ERoomProperties.CommentsProperty);
                }
                if (_customOptions.ExportCommentsAsHtml)
                {
                    pollPropSet.AddProperty(ERoomProperties.CommentsHtmlProperty);
                }
                pollPropSet.AddProperty(ERoomProperties.CreatedByProperty);
                pollPropSet.AddProperty(ERoomProperties.ModifiedByProperty);
                pollPropSet.AddProperty(ERoomProperties.CreatedProperty);
                pollPropSet.AddProperty(ERoomProperties.ModifiedProperty);
                pollPropSet.AddProperty(ERoomProperties.UrlProperty);
                pollPropSet.AddProperty(ERoomProperties.ItemTypeProperty);
                pollPropSet.AddProperty(ERoomProperties.IdProperty);
                pollPropSet.AddProperty(ERoomProperties.ItemPath);
                pollPropSet.AddProperty(ERoomProperties.ParentFolderName);
            }
            catch (Exception e)
            {
                int errorCode = -1;

                if (e is ExternalException)
                {
                    errorCode = ((ExternalException)e).ErrorCode;
                }
                Log.WriteLine(LogLevel.ERROR, this, "Failed generating Property Set for Poll{0}: {1}", errorCode != -1 ? " (Error Code: " + errorCode + ")" : "", pollItem.Name, e);
                ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed generating Property Set for Poll: {0}. See logs for details.", pollItem.Name);
            }

            // The cache is written after the try, so a set that failed partway is stored and
            // returned in that state on later calls. If the constructor itself failed, null is
            // stored.
            _pollsPropertySets[pollItem.ID] = pollPropSet;

            return pollPropSet;
        }

        /// <summary>
        /// A schedule task with have a PropertySet that dynamliclay addresses the Categories (read Task Types) that have been defined at trhe time of export.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private PropertySet GetPropSetFromProjectPlan(IERUItem item)
        {
            if (!(item is IERUItem))
            {
                throw new ArgumentException("Project Plan is not a regular item.");
            }

            // Cached by item ID, like the poll sets. Because a cached ID returns early, the Add
            // below always receives a new key.
            if (_projectPlanPropertySets.ContainsKey(item.ID))
            {
                return _projectPlanPropertySets[item.ID];
            }

            // The category property is a restricted choice filled from the schedule's categories,
            // with parentheses trimmed from both ends, so "(Design)" becomes "Design". The item
            // must be an IERUProjectSchedule for this cast to succeed.
            var categoryProperty = new Property("category " + item.ID, "Category", PropertyType.Choice) { Restricted = true };
            
            foreach (object category in (IERUCollection)((IERUProjectSchedule)item).Categories)
            {
                categoryProperty.Choices.Add(category.ToString().Trim(new[] { '(', ')' }));
            }

            var psPlanItem = new PropertySet(item.Name + " PropSet (" + item.ID + ")", "Properties of a Project Task", false);
            psPlanItem.AddProperty(categoryProperty);
            psPlanItem.AddProperty(ERoomProperties.ItemTypeProperty);
            psPlanItem.AddProperty(ERoomProperties.TitleProperty);
            psPlanItem.AddProperty(ERoomProperties.CreatedProperty);
            psPlanItem.AddProperty(ERoomProperties.ModifiedProperty);
            psPlanItem.AddProperty(ERoomProperties.CreatedByProperty);
            psPlanItem.AddProperty(ERoomProperties.ModifiedByProperty);
            psPlanItem.AddProperty(ERoomProperties.StartAtProperty);
            psPlanItem.AddProperty(ERoomProperties.EndAtProperty);
            psPlanItem.AddProperty(ERoomProperties.DurationProperty);
            psPlanItem.AddProperty(ERoomProperties.EffectiveStartAtProperty);
            psPlanItem.AddProperty(ERoomProperties.EffectiveEndAtProperty);
            psPlanItem.AddProperty(ERoomProperties.DurationProperty);
            psPlanItem.AddProperty(ERoomProperties.IsMilestoneProperty);
            psPlanItem.AddProperty(ERoomProperties.StatusProperty);
            psPlanItem.AddProperty(ERoomProperties.StatusDaysProperty);
            psPlanItem.AddProperty(ERoomProperties.StatusPercentProperty);
            psPlanItem.AddProperty(ERoomProperties.ProgressDaysProperty);
            psPlanItem.AddProperty(ERoomProperties.ProgressPercentProperty);
            psPlanItem.AddProperty(ERoomProperties.NotesProperty);
			// Comment properties follow the same _customOptions switches as the poll sets.
			if (_customOptions.ExportCommentsAsText)
			{
                psPlanItem.AddProperty(ERoomProperties.CommentsProperty);
			}
            if (_customOptions.ExportCommentsAsHtml)
            {
                psPlanItem.AddProperty(ERoomProperties.CommentsHtmlProperty);
            }
            psPlanItem.AddProperty(ERoomProperties.PredecessorsProperty);
            psPlanItem.AddProperty(ERoomProperties.UrlProperty);
            psPlanItem.AddProperty(ERoomProperties.DescriptionProperty);
            psPlanItem.AddProperty(ERoomProperties.HasAttachmentsProperty);
            psPlanItem.AddProperty(ERoomProperties.ResourcesProperty);
            psPlanItem.AddProperty(ERoomProperties.HistoryProperty);
            psPlanItem.AddProperty(ERoomProperties.IdProperty);
            psPlanItem.AddProperty(ERoomProperties.LatestReportProperty);
            psPlanItem.AddProperty(ERoomProperties.OmitFromSummaries);
            psPlanItem.AddProperty(ERoomProperties.ItemPath);
            psPlanItem.AddProperty(ERoomProperties.ParentFolderName);
            psPlanItem.AddProperty(ERoomProperties.DoneProperty);
            psPlanItem.AddProperty(ERoomProperties.TaskIdProperty);
            _projectPlanPropertySets.Add(item.ID, psPlanItem);

            return psPlanItem;
        }

        /// <summary>
        /// Only choice fields fill choices, one string per entry, and every other type leaves it
        /// null. Currency and number map to FloatingPoint. Text fields become MultipleChoice or
        /// Choice depending on AllowMultipleChoices, but with no choices listed. Types not listed
        /// in the switch map to DateOnly.
        /// </summary>
        private PropertyType GetCustomFieldPropertyType(IERUCustomFieldDef customField, out string[] choices)
        {
            choices = null;
            PropertyType dataType;
            switch (customField.DataType)
            {
                case ERUCustomFieldDataType.ERUCUSTOMFIELD_BOOLEAN:
                    dataType = PropertyType.Boolean;
                    break;
                case ERUCustomFieldDataType.ERUCUSTOMFIELD_CHOICE:
                    dataType = PropertyType.Choice;
                    choices = new String[((ICollection)customField.Choices).Count];
                    var index = 0;

                    foreach (Object choice in (IEnumerable)customField.Choices)
                    {
                        choices[index++] = choice.ToString();
                    }
                    break;
                case ERUCustomFieldDataType.ERUCUSTOMFIELD_CURRENCY:
                    dataType = PropertyType.FloatingPoint;
                    break;
                case ERUCustomFieldDataType.ERUCUSTOMFIELD_DATE:
                    dataType = PropertyType.DateOnly;
                    break;
                case ERUCustomFieldDataType.ERUCUSTOMFIELD_NUMBER:
                    dataType = PropertyType.FloatingPoint;
                    break;
                case ERUCustomFieldDataType.ERUCUSTOMFIELD_TEXT:
                    dataType = customField.AllowMultipleChoices ? PropertyType.MultipleChoice : PropertyType.Choice;
                    break;
                default:
                    dataType = PropertyType.DateOnly;
                    break;
            }
            return dataType;
        }
    }
}

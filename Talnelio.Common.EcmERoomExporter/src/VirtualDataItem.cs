/*
 * Represents one eRoom database row as an exported data item whose properties are read from the
 * live row only when they are written out. The constructors chain down to the last one, which
 * passes parent, name, href, property set, uid and parent item id to the base class and keeps the
 * row, exporter, parent item and property set. WritePropertiesXml walks the row's cells and maps
 * each cell's column to a property of the set through ERoomExporter.GetPropertyId. It converts the
 * content by column type, writes it, then adds creator, modifier, dates, item type, id, URLs and
 * path. A failure on one cell is logged and the loop continues with the next.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using eRoom.eRoomAPI;
using Talnelio.Common;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.EcmERoomExporter
{
    using Talnelio.Common.EcmExporter;


    /// <summary>
    /// Besides the cells, the row also serves as the item whose room, creator, dates and URL are
    /// exported, so the object passed as row must implement IERUItem as well as IERUDBRow.
    /// </summary>
    public class VirtualDataItem : DataItem
    {
        #region Ctor

        #region ERoom CTORs
        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualDataItem"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="name">The name.</param>
        /// <param name="href">The href.</param>
        /// <param name="propertySet">The property set.</param>
        /// <param name="uid">The uid.</param>
        /// <param name="parentItemId">The parent item id.</param>
        /// <param name="row">The row.</param>
        /// <param name="exporter">The exporter.</param>
        /// <param name="parentItem">The parent item.</param>
        public VirtualDataItem(Folder parent, string name, string href, PropertySet propertySet, string uid, string parentItemId,
            IERUDBRow row, ERoomExporter exporter, IERUItem parentItem)
            : this(parent, name, href, propertySet, uid, parentItemId, null, false, row, exporter, parentItem)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualDataItem"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="name">The name.</param>
        /// <param name="href">The href.</param>
        /// <param name="propertySet">The property set.</param>
        /// <param name="uid">The uid.</param>
        /// <param name="parentItemId">The parent item id.</param>
        /// <param name="acl">The acl.</param>
        /// <param name="supportRecurring">if set to <c>true</c> [is recurring].</param>
        /// <param name="row">The row.</param>
        /// <param name="exporter">The exporter.</param>
        /// <param name="parentItem">The parent item.</param>
        public VirtualDataItem(Folder parent, string name, string href, PropertySet propertySet, string uid, string parentItemId, AccessControlList acl,
                            bool supportRecurring, IERUDBRow row, ERoomExporter exporter, IERUItem parentItem)
            : this(parent, name, string.Empty, string.Empty, href, propertySet, uid, parentItemId, acl, supportRecurring, row, exporter, parentItem)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualDataItem"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="name">The name.</param>
        /// <param name="versions">The versions.</param>
        /// <param name="versionComments">The version comments.</param>
        /// <param name="href">The href.</param>
        /// <param name="propertySet">The property set.</param>
        /// <param name="uid">The uid.</param>
        /// <param name="parentItemId">The parent item id.</param>
        /// <param name="acl">The acl.</param>
        /// <param name="supportRecurring">if set to <c>true</c> [is recurring].</param>
        /// <param name="row">The row.</param>
        /// <param name="exporter">The exporter.</param>
        /// <param name="parentItem">The parent item.</param>
        public VirtualDataItem(Folder parent, string name, string versions, string versionComments, string href, PropertySet propertySet, string uid,
                                 string parentItemId, AccessControlList acl, bool supportRecurring,
                                IERUDBRow row, ERoomExporter exporter, IERUItem parentItem) : base(parent, name, href, propertySet, uid, parentItemId)
        {
            // The base constructor already gives a null uid a generated id; this only updates the
            // local parameter.
            if (uid == null)
            {
                uid = Guid.NewGuid().ToString();
            }

            // These four fields are read only by WritePropertiesXml.
            _row = row;
            _exporter = exporter;
            _parentItem = parentItem;
            _propertySet = propertySet;
        }
        #endregion
        #endregion

        #region Overrides

        /// <summary>
        /// Adds the property value.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <param name="value">The value.</param>
        public override void AddPropertyValue(Property property, object value)
        {
                base.AddPropertyValue(property, value);
        }

        /// <summary>
        /// Properties to XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="report">The report.</param>
        public override void WritePropertiesXml(XmlTextWriter writer, IExecutionReport report)
        {
            // The properties element opened here is closed, and the writer flushed, only at the
            // end of the method after all cells and item-level properties.
            writer.WriteStartElement("properties");

            // The same row object is used as an item; a row that is not an IERUItem throws here,
            // after the properties start tag has already been written.
            IERURoom room = ((IERUItem)_row).Room;
            IERUItem item = (IERUItem)_row;

            // The community name and room URL name become prefixes of the entity ids written for
            // person and group cells.
            string communityName = _exporter.GetCommunityName(room);
            string roomName = SecurityUtils.GetRoomURLName(room);

            // These are reassigned for each cell; primaryFileUrl keeps the first non-empty value
            // set by a rich-text or hyperlink cell.
            string propertyId = string.Empty;
            EcmExporter.Property property = null;
            string primaryFileUrl = string.Empty;

            foreach (IERUDBCell cell in (IERUCollection)_row.Cells)
            {
                // Declared outside the try so the finally block can hand it to NAR; it stays null
                // if reading cell.Column throws.
                IERUDBColumn column = null;
                try
                {
                    column = cell.Column;

                    propertyId = ERoomExporter.GetPropertyId(_parentItem, column);
                    property = _propertySet.GetPropertyById(propertyId);
                    ERUColumnType columnType = column.DataType;

                    // A cell is skipped without a log entry when its column has no property in the
                    // set or its content is null.
                    if ((property != null) && (cell.Content != null))
                    {
                        if ((columnType == ERUColumnType.eructGroup) || (columnType == ERUColumnType.eructPerson))
                        {
                            // Content of a person or group cell is a member set. Each member is
                            // turned into an entity id using the community and room prefixes,
                            // empty ids are dropped, and the rest are written together as one
                            // multi-valued property. A cell whose members all map to empty ids
                            // writes nothing.
                            var entityRefs = new System.Collections.Generic.List<string>();
                            string entityId = string.Empty;
                            
                            foreach (IERUMember member in (IERUCollection)((IERUMemberSet)cell.Content).Members)
                            {
                                string entityRef = _exporter.GetEcmEntityId(member, communityName, roomName);

                                if (!string.IsNullOrEmpty(entityRef))
                                {   
                                    entityRefs.Add(entityRef);
                                    entityId += entityRef + ", ";
                                }

                                ERoomExporter.NAR(member);

                            }

                            if(entityRefs.Count > 0)
                            {
                                this.WritePropertyXml(writer, report, property.Id, entityRefs.ToArray());
                            }
                        }
                        else if (columnType == ERUColumnType.eructKeyword)
                        {
                            // A single-choice keyword column, or content that is already a string,
                            // is written as that text.
                            if (!column.KeywordAllowMultiple || cell.Content is string)
                            {
                                this.WritePropertyXml(writer, report, property.Id, cell.Content.ToString());
                            }
                            else
                            {
                                var values = new System.Collections.Generic.List<string>();
                                var keywordArray = ((Array)cell.Content);
                                // Indices run from 1 to Length inclusive, so the array is expected
                                // to have a lower bound of 1; three keywords are read at 1, 2 and
                                // 3. Null entries are skipped, the rest are trimmed, and nothing
                                // is written when none remain.
                                for (int i = 1; i <= keywordArray.Length; i++)
                                {
                                    var value = keywordArray.GetValue(i);
                                    if (value != null)
                                    {
                                        values.Add(value.ToString().Trim());
                                    }
                                }
                                if (values.Count > 0)
                                {
                                    this.WritePropertyXml(writer, report, property.Id, values.ToArray());
                                }
                            }
                        }
                        else if (columnType == ERUColumnType.eructTrafficLight)
                        {
                            string retVal;
                            // The colour becomes text according to the column's style. Custom-text
                            // columns use their own red, yellow and green texts, the X style gives
                            // Cross, Dash and Check, and the up-down style gives Down, Up/Down and
                            // Up. Any other style gives the colour names. A colour outside the
                            // three cases maps to an empty string, which is still written.
                            ERUTrafficLightColor color = (ERUTrafficLightColor)cell.Content;

                            switch (column.TrafficLightStyle)
                            {
                                case ERUTrafficLightStyle.erutlsCustomText:
                                    switch (color)
                                    {
                                        case ERUTrafficLightColor.erutlcRed:
                                            retVal = column.TrafficRedText;
                                            break;
                                        case ERUTrafficLightColor.erutlcYellow:
                                            retVal = column.TrafficYellowText;
                                            break;
                                        case ERUTrafficLightColor.erutlcGreen:
                                            retVal = column.TrafficGreenText;
                                            break;
                                        default:
                                            retVal = string.Empty;
                                            break;
                                    }
                                    break;

                                case ERUTrafficLightStyle.erutlsX:
                                    switch (color)
                                    {
                                        case ERUTrafficLightColor.erutlcRed:
                                            retVal = "Cross";
                                            break;
                                        case ERUTrafficLightColor.erutlcYellow:
                                            retVal = "Dash";
                                            break;
                                        case ERUTrafficLightColor.erutlcGreen:
                                            retVal = "Check";
                                            break;
                                        default:
                                            retVal = string.Empty;
                                            break;
                                    }
                                    break;

                                case ERUTrafficLightStyle.erutlsUpDown:
                                    switch (color)
                                    {
                                        case ERUTrafficLightColor.erutlcRed:
                                            retVal = "Down";
                                            break;
                                        case ERUTrafficLightColor.erutlcYellow:
                                            retVal = "Up/Down";
                                            break;
                                        case ERUTrafficLightColor.erutlcGreen:
                                            retVal = "Up";
                                            break;
                                        default:
                                            retVal = string.Empty;
                                            break;
                                    }
                                    break;

                                default:
                                    switch (color)
                                    {
                                        case ERUTrafficLightColor.erutlcRed:
                                            retVal = "Red";
                                            break;
                                        case ERUTrafficLightColor.erutlcYellow:
                                            retVal = "Yellow";
                                            break;
                                        case ERUTrafficLightColor.erutlcGreen:
                                            retVal = "Green";
                                            break;
                                        default:
                                            retVal = string.Empty;
                                            break;
                                    }
                                    break;
                            }

                            this.WritePropertyXml(writer, report, property.Id, retVal);
                        }
                        else if (columnType == ERUColumnType.erctComments)
                        {
                            // Content that is not a topic writes nothing for this column. Each
                            // poll among the topic items gets its own link property before the
                            // comments HTML is written.
                            IERUTopic topic = cell.Content as IERUTopic;
                            if (topic != null)
                            {
                                int pollCounter = 0;
                                
                                string parentHref = Parent.Href;

                                foreach (IERUItem topicItem in (IERUCollection)topic.TopicItems)
                                {
                                    if (topicItem is IERUPoll)
                                    {
                                        pollCounter++;
                                        string pollName = string.Empty;
                                        // The first poll is named "<item name>_<item id> Poll" and
                                        // later ones add a counter starting at 1. Item "Task" with
                                        // ID "7" and three polls gives "Task_7 Poll", "Task_7_1
                                        // Poll" and "Task_7_2 Poll", and the link property names
                                        // get the same suffixes on "<parent id>_polllink".
                                        if (pollCounter > 1)
                                        {
                                            pollName = string.Format("{0}_{1}_{2} Poll", item.Name, item.ID, pollCounter - 1);
                                        }
                                        else
                                        {
                                            pollName = string.Format("{0}_{1} Poll", item.Name, item.ID);
                                        }

                                        string pollHref = Parent.Href + "/" + pollName;
                                        pollHref = pollHref.Contains(parentHref) ? pollHref : parentHref + "/" + pollHref;

                                        string polllinkPropName;
                                        // The link property id uses the database's parent item ID,
                                        // while the poll name uses this row's own name and ID.
                                        string polllink = _parentItem.ID + "_polllink";
                                        if (pollCounter > 1)
                                        {
                                            polllinkPropName = string.Format("{0}_{1}", polllink, pollCounter - 1);
                                        }
                                        else
                                        {
                                            polllinkPropName = polllink;
                                        }

                                        this.WritePropertyXml(writer, report, polllinkPropName, pollHref);
                                    }
                                }
                                {
                                    // Written once per topic, after all poll links, under the
                                    // column's own property id.
                                    string commentsHtml = eRoomCommentsUtils.GetTopicCommentsHtml(topic);
                                    this.WritePropertyXml(writer, report, property.Id, commentsHtml);
                                }

                            }
                        }
                        else if (columnType == ERUColumnType.erctAttachments)
                        {
                            // HasAttachments is written as true for any attachments cell with a
                            // mapped property and non-null content, without inspecting that
                            // content. The folder link is added only when the set defines that
                            // property and this item already holds a value for it.
                            this.WritePropertyXml(writer, report, ERoomProperties.HasAttachmentsProperty.Id, true);
                            Property attachmentsFolderProp = _propertySet.GetPropertyById(ERoomProperties.AttachementsFolderLinkProperty.Id);
                            if (attachmentsFolderProp != null)
                            {
                                object val = this.GetPropertyValue(attachmentsFolderProp);
                                if (val != null)
                                {
                                    this.WritePropertyXml(writer, report, ERoomProperties.AttachementsFolderLinkProperty.Id, val);
                                }
                            }
                        }
                        else if (columnType == ERUColumnType.erctRichEditor)
                        {
                            // The cast expects rich-text cells to hold an IERURichText, and Html
                            // must be non-null for the checks below.
                            IERURichText richText = (IERURichText)cell.Content;
                            string resultHtml = richText.Html;
                            string resultText = richText.Text;

                            // One outer <div class="user"> wrapper is removed only when it both
                            // opens and closes the HTML, and the result is then wrapped in TABLE
                            // tags: <div class="user"><b>x</b></div> becomes
                            // <TABLE><b>x</b></TABLE>.
                            if (resultHtml.StartsWith(@"<div class=""user"">") && resultHtml.EndsWith("</div>"))
                            {
                                resultHtml = resultHtml.Remove(0, @"<div class=""user"">".Length);
                                resultHtml = resultHtml.Remove(resultHtml.Length - "</div>".Length, "</div>".Length);
                            }

                            resultHtml = "<TABLE>" + resultHtml + "</TABLE>";
                            this.WritePropertyXml(writer, report, property.Id, resultHtml);
                            // The plain text of the rich-text cell becomes primaryFileUrl unless
                            // an earlier cell already set it.
                            if (string.IsNullOrEmpty(primaryFileUrl))
                            {
                                primaryFileUrl = resultText;
                            }
                            
                        }
                        else if (columnType == ERUColumnType.erctHyperlink)
                        {
                            string linkUrl, linkText;
                            // The raw URL is normalised by RetrieveUrlValue and then made absolute
                            // against the URL derived from the parent's href; that URL feeds only
                            // primaryFileUrl below.
                            ERoomExporter.GetDbCellValue(cell, columnType, out linkUrl, out linkText);
                            string itemUrl = ERoomExporter.GetItemUrl(Parent.Href);
                            linkUrl = ERoomExporter.RetrieveUrlValue(linkUrl);
                            linkUrl = ERoomExporter.ConvertRelativeUrl(linkUrl, itemUrl);
                            // For a LongText property the value already stored on this item is
                            // written as valid HTML; otherwise the link's text is written. For
                            // LongText, GetPropertyValue must return non-null, since ToString is
                            // called on it.
                            this.WritePropertyXml(writer, report, property.Id, property.PropertyType == PropertyType.LongText
                                                                                   ? XmlUtils.GetValidHTMLString(GetPropertyValue(property).ToString())
                                                                                   : linkText);
                            // A companion property whose id ends in "_Original" is written only
                            // when the set defines it, using the same LongText-or-text rule.
                            Property origLinkUrlProperty = _propertySet.GetPropertyById(propertyId + "_Original");
                            if (origLinkUrlProperty != null)
                            {
                                this.WritePropertyXml(writer, report, property.Id + "_Original",
                                                      origLinkUrlProperty.PropertyType == PropertyType.LongText
                                                          ? XmlUtils.GetValidHTMLString(GetPropertyValue(origLinkUrlProperty).ToString())
                                                                                   : linkText);
                            }
                            // When the URL holds comma-separated parts, the first part is appended
                            // to the principal item's URL with its relative part removed, that is,
                            // the server base plus that component. This happens only if no earlier
                            // cell set primaryFileUrl.
                            if ((!string.IsNullOrEmpty(linkUrl)) && (linkUrl.Split(',').Length > 1))
                            {
                                string[] primaryUrlComponents = linkUrl.Split(',');
                                if (string.IsNullOrEmpty(primaryFileUrl))
                                {
                                    primaryFileUrl = string.Format("{0}{1}", item.PrincipalItem.URL.Replace(item.PrincipalItem.RelativeURL, string.Empty), 
                                        primaryUrlComponents[0]);
                                }
                            }

                            // Otherwise the hyperlink's normalised URL itself is kept, again only
                            // if nothing set it earlier.
                            if (string.IsNullOrEmpty(primaryFileUrl))
                            {
                                primaryFileUrl = linkUrl;
                            }
                        }
                        else if (columnType == ERUColumnType.erctDate
                            || columnType == ERUColumnType.erctDateAndTime)
                        {
                            // Date values are converted to UTC before writing; a value of
                            // Unspecified kind is treated as local time by ToUniversalTime.
                            this.WritePropertyXml(writer, report, property.Id, ((DateTime)cell.Content).ToUniversalTime());
                        }
                        else
                        {
                            // Every other column type passes its content unchanged to
                            // WritePropertyXml.
                            this.WritePropertyXml(writer, report, property.Id, cell.Content);
                        }
                    }
                }
                catch (Exception e)
                {
                    // -1 marks a non-external exception; COM failures surface as
                    // ExternalException, whose ErrorCode is then included in the warning text.
                    int errorCode = -1;

                    ExternalException externEx = e as ExternalException;
                    if (externEx != null)
                    {
                        errorCode = externEx.ErrorCode;
                    }


                    Log.WriteLine(LogLevel.Warning, this, "Failed handling DB row's cell{0}: {1}", errorCode != -1
                                                                                                        ? " (Error Code: " + errorCode + ")"
                                                                                                        : "", cell.Name, e);
                }
                finally
                {
                    // Runs for every cell, including skipped and failed ones; column may still be
                    // null here.
                    ERoomExporter.NAR(column);
                    ERoomExporter.NAR(cell);
                }
            }

            // GetUser may return null, and then the created-by property is left out; otherwise the
            // entity's Id is written. The modifier below follows the same rule.
            SecurityEntity creator = _exporter.GetUser(item.Creator, room);
            if (creator != null)
            {
                this.WritePropertyXml(writer, report, ERoomProperties.CreatedByProperty.Id, creator.Id);
            }

            SecurityEntity modifier = _exporter.GetUser(item.Modifier, room);
            if (modifier != null)
            {
                this.WritePropertyXml(writer, report, ERoomProperties.ModifiedByProperty.Id, modifier.Id);
            }

            // The item's own dates are written as the API returns them, without the UTC conversion
            // applied to date cells.
            this.WritePropertyXml(writer, report, ERoomProperties.CreatedProperty.Id, item.CreateDate);
            this.WritePropertyXml(writer, report, ERoomProperties.ModifiedProperty.Id, item.ModifyDate);
            this.WritePropertyXml(writer, report, ERoomProperties.ItemTypeProperty.Id, "DB Entry");
            this.WritePropertyXml(writer, report, ERoomProperties.IdProperty.Id, item.ID);
            // TargetUrl and Url read PrincipalItem.URL inside the try, so a failure is logged
            // and the remaining properties are still written.
            try
            {
                this.WritePropertyXml(writer, report, ERoomProperties.TargetUrlProperty.Id, item.PrincipalItem.URL);
                this.WritePropertyXml(writer, report, ERoomProperties.UrlProperty.Id, item.PrincipalItem.URL);
            }
            catch (Exception e)
            {
                int errorCode = -1;

                ExternalException externEx = e as ExternalException;
                if (externEx != null)
                {
                    errorCode = externEx.ErrorCode;
                }


                Log.WriteLine(LogLevel.Warning, this, "Failed finding valid url for item {0}: {1}", errorCode != -1
                                                                                                    ? " (Error Code: " + errorCode + ")"
                                                                                                    : "", item.Name, e);
            }
            // The path is written outside the URL try block, so it is emitted even when the URL
            // lookup failed.
            this.WritePropertyXml(writer, report, ERoomProperties.ItemPath.Id, ERoomExporter.GetItemPath(item));
            writer.WriteEndElement();
            // Flushing pushes the closed properties element through to the underlying output
            // before returning.
            writer.Flush();
        }
        #endregion

        #region Private members

        /// <summary>
        /// The COM row read at write time; WritePropertiesXml also casts it to IERUItem.
        /// </summary>
        private IERUDBRow _row;

        /// <summary>
        /// exporter
        /// </summary>
        private ERoomExporter _exporter = null;

        /// <summary>
        /// The item that owns the database, used for the column property ids and the poll link
        /// property names.
        /// </summary>
        private IERUItem _parentItem;

        /// <summary>
        /// _propertySet
        /// </summary>
        private PropertySet _propertySet;

       #endregion
    }
}

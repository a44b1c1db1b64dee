/*
 * Applies remote list changes to SharePoint lists and reads list items back as XML. Deletion and
 * creation both read their instructions from an XML node: the object type picks between the list's
 * folder collection and its item collection, and creation may then push extra field values through
 * UpdateItemProperties. QueryListItemsXml builds one SPQuery from explicit arguments, falling back
 * to the chosen view and then to SPQuery defaults. When a minimum date is given, it merges changed
 * items and, if needed, a deleted-items query into one root element stamped with a watermark. The
 * query path disposes the web it uses in every case, including a web passed in by the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService
    {
        /// <summary>
        /// Deletes one list entry named by an XML node and returns an empty string. The object-type
        /// node must be present and hold an SPFileSystemObjectType name. If it is missing, fsType
        /// stays empty and Enum.Parse throws before anything is deleted. If the id node is missing,
        /// id stays -1 and that value is passed to DeleteItemById.
        /// </summary>
        private static string DeleteListEntry(SPList list, XmlNode root)
        {
            LogHelper.LogInfo(StringTable.zm(58289), new object[0]);

            string fsType = string.Empty;
            XmlNode fsTypeNode = root.SelectSingleNode(StringTable.zm(58009));
            if (fsTypeNode != null)
            {
                LogHelper.LogInfo(StringTable.zm(58255), new object[0]);
                fsType = fsTypeNode.InnerText;
                LogHelper.LogInfo(StringTable.zm(58340), new object[] { fsType });
            }

            int id = -1;
            XmlNode idNode = root.SelectSingleNode(StringTable.zm(58084));
            if (idNode != null)
            {
                LogHelper.LogInfo(StringTable.zm(58330), new object[0]);
                id = int.Parse(idNode.InnerText);
                LogHelper.LogInfo(StringTable.zm(58173), new object[] { id });
            }
            LogHelper.LogInfo(StringTable.zm(58129), new object[] { id });

            // Folders live in list.Folders and everything else in list.Items, so the collection
            // chosen here must match the one that holds the id. The counts logged before and after
            // the call show whether the delete took effect.
            if ((SPFileSystemObjectType) Enum.Parse(typeof (SPFileSystemObjectType), fsType) ==
                SPFileSystemObjectType.Folder)
            {
                LogHelper.LogInfo(StringTable.zm(58186), new object[] { list.Folders.Count });
                list.Folders.DeleteItemById(id);
                LogHelper.LogInfo(StringTable.zm(57520), new object[] { list.Folders.Count });
            }
            else
            {
                LogHelper.LogInfo(StringTable.zm(57573), new object[] { list.Items.Count });
                list.Items.DeleteItemById(id);
                LogHelper.LogInfo(StringTable.zm(57559), new object[] { list.Items.Count });
            }

            LogHelper.LogInfo(StringTable.zm(57368), new object[0]);

            return string.Empty;
        }

        /// <summary>
        /// Creates a folder or item from an XML description and returns the stored item's XML. The
        /// name may carry a path, and its folder part is moved into the target folder URL. After
        /// the item is added and saved, extra property nodes are applied separately. If that step
        /// fails, the new item is deleted and the original exception is rethrown.
        /// </summary>
        private string CreateOrUpdateListItem(SPList list, XmlNode root)
        {
            LogHelper.LogInfo(StringTable.zm(57445), new object[0]);

            string fsType = string.Empty;
            SPListItem newItem;

            XmlNode fsTypeNode = root.SelectSingleNode(StringTable.zm(58009));
            if (fsTypeNode != null)
            {
                LogHelper.LogInfo(StringTable.zm(57463), new object[0]);
                fsType = fsTypeNode.InnerText;
                LogHelper.LogInfo(StringTable.zm(57760), new object[] { fsType });
            }
            else
            {
                LogHelper.LogInfo(StringTable.zm(57754), new object[0]);
            }

            // When the name node is absent, the name stays empty, so the item is added under the
            // list root with an empty leaf name.
            string name = string.Empty;
            XmlNode nameNode = root.SelectSingleNode(StringTable.zm(57804));
            if (nameNode != null)
            {
                LogHelper.LogInfo(StringTable.zm(57814), new object[0]);
                name = nameNode.InnerText;
                LogHelper.LogInfo(StringTable.zm(57615), new object[] { name });
            }
            else
            {
                LogHelper.LogInfo(StringTable.zm(57721), new object[0]);
            }

            // The folder URL starts at the list root folder's URL, combined with the parent web's
            // URL, and gains the name's directory part below.
            string folderUrl = CombineWebUrl(list.ParentWeb, list.RootFolder.Url);
            // Splits at the last separator. For "a/b/c.txt", containingFolder is "a/b" and gains
            // the prefix string if it lacks it; that folder is appended to folderUrl and name
            // becomes "c.txt". A name without a separator is used as is, under the list root.
            int containingFolderPos = name.LastIndexOf('/');
            if (containingFolderPos != -1)
            {
                int pos = containingFolderPos;
                string containingFolder = name.Substring(0, pos);

                if (!containingFolder.StartsWith(StringTable.zm(10127)))
                {
                    containingFolder = StringTable.zm(10127) + containingFolder;
                }

                folderUrl += containingFolder;
                name = name.Substring(pos + 1);
            }

            // Enum.Parse throws on an empty or unknown type string, so a missing type node stops
            // creation here, before anything is added.
            SPFileSystemObjectType fsObjType =
                (SPFileSystemObjectType) Enum.Parse(typeof (SPFileSystemObjectType), fsType);

            LogHelper.LogInfo(StringTable.zm(59051), new object[] { folderUrl, fsObjType, name });

            if (fsObjType ==
                SPFileSystemObjectType.Folder)
            {
                LogHelper.LogInfo(StringTable.zm(59134), new object[] { list.Folders.Count });
                // Update() is needed after Add so that the item exists in the list and has an ID
                // before the property step uses newItem.ID.
                newItem = list.Folders.Add(folderUrl, fsObjType, name);
                newItem.Update();
                LogHelper.LogInfo(StringTable.zm(58918), new object[] { list.Folders.Count });
            }
            else
            {
                LogHelper.LogInfo(StringTable.zm(58989), new object[] { list.Items.Count });
                newItem = list.Items.Add(folderUrl, fsObjType, name);
                newItem.Update();
                LogHelper.LogInfo(StringTable.zm(58963), new object[] { list.Items.Count });
            }

            // The property update runs only when there are more property nodes than the type's
            // baseline: more than 5 for a folder, more than 4 for a file. A file described by
            // exactly 4 nodes keeps only what Add set. Other object types never enter this branch.
            XmlNodeList properties = root.SelectNodes(StringTable.zm(57976));
            if (fsObjType == SPFileSystemObjectType.Folder && properties.Count > 5 || fsObjType == SPFileSystemObjectType.File && properties.Count > 4)
            {
                // ReadPropertyMap drops the fields that IsIncludedField matches. The key list
                // built below is only used in the log line.
                Dictionary<string, object> values = ReadPropertyMap(root);
                StringBuilder newItemLog = new StringBuilder();
                foreach (string key in values.Keys)
                {
                    newItemLog.Append(key + StringTable.zm(19022));
                }
                string idStr = newItemLog.ToString();
                try
                {
                    LogHelper.LogInfo(StringTable.zm(57968), new object[] { values.Count, idStr });
                    // Values are written through the web URL and the list and item ids, not
                    // through newItem, so the write does not depend on this object's state.
                    UpdateItemProperties(list.ParentWeb.Url, list.ID, newItem.ID, values);
                }
                catch (Exception exc)
                {
                    LogHelper.LogInfo(StringTable.zm(59288), new object[] { newItem.Name, list.RootFolder.ServerRelativeUrl, exc });
                    LogHelper.LogInfo(StringTable.zm(59343), new object[0]);

                    // A failure while deleting is logged and swallowed, so the rethrow below still
                    // reports the property-update error rather than the cleanup error.
                    try
                    {
                        newItem.Delete();
                    }
                    catch (Exception exc2)
                    {
                        LogHelper.LogInfo(StringTable.zm(59193), new object[] { exc2 });
                    }

                    throw;    // rethrow, since we just delete incomplete item
                }
            }

            LogHelper.LogInfo(StringTable.zm(59155), new object[0]);

            // The item is re-read by its unique id, so the returned XML comes from a fresh fetch
            // rather than from the object created before the property update.
            Guid id = newItem.UniqueId;
            newItem = list.GetItemByUniqueId(id);

            return newItem.Xml;
        }

        /// <summary>
        /// Maps each property node's name attribute to its inner text, skipping names that
        /// IsIncludedField matches. When a name repeats, the later node's text wins, because the
        /// indexer overwrites. A node without the name attribute throws a NullReferenceException.
        /// </summary>
        private static Dictionary<string, object> ReadPropertyMap(XmlNode parent)
        {
            Dictionary<string, object> meta = new Dictionary<string, object>();

            foreach (XmlNode prop in parent.SelectNodes(StringTable.zm(57976)))
            {
                if (!IsIncludedField(prop))
                    meta[prop.Attributes[StringTable.zm(9187)].Value] = prop.InnerText;
            }

            return meta;
        }

        /// <summary>
        /// Returns true when the node's name attribute matches one of five fixed names, ignoring
        /// case. ReadPropertyMap uses a true result to leave the field out. A missing name
        /// attribute throws.
        /// </summary>
        private static bool IsIncludedField(XmlNode node)
        {
            string name = node.Attributes[StringTable.zm(9187)].Value;

            if (string.Compare(StringTable.zm(12427), name, true) == 0
                || string.Compare(StringTable.zm(59250), name, true) == 0
                || string.Compare(StringTable.zm(4760), name, true) == 0
                || string.Compare(StringTable.zm(59212), name, true) == 0)
            {
                return true;
            }

            return string.Compare(StringTable.zm(19234), name, true) == 0;
        }

        /// <summary>
        /// Returns the view with the given GUID, or the list's default view when id is null or
        /// empty. A null list throws ArgumentNullException. An ArgumentException from the lookup is
        /// reported as the ViewGone SOAP error. A malformed GUID string makes the Guid constructor
        /// throw a FormatException, which is not converted.
        /// </summary>
        private static SPView GetViewOrDefault(SPList list, string id)
        {

            if (list != null )
            {
                try
                {
                    SPViewCollection views = list.Views;
                    if (!string.IsNullOrEmpty(id))
                    {
                        return views[new Guid(id)];
                    }
                    return list.DefaultView;
                }
                catch (ArgumentException)
                {
                    throw SoapErrors.MakeCOMException(SoapErrors.SoapErrorsEnum.ViewGone);
                }

            }
            throw new ArgumentNullException();
        }

        /// <summary>
        /// Runs a list query and returns its items as XML. Each query part comes from the explicit
        /// argument first, then from the chosen view, then from a new SPQuery's default. The
        /// optional dataXml can override paging, folder, schema and flags. With minDate set, the
        /// output is rebuilt under a single root element that carries a watermark and may include
        /// deleted entries.
        /// </summary>
        private static string QueryListItemsXml(string webUrl, string inFolderId, string listGuid, string view,
            string queryXml, string viewFieldsXml, string rowLimitText, string minDate, string dataXml,
            string deletedFilter, SPWeb web)
        {
            DateTime time = default(DateTime);
            DateTime minDateUtc = default(DateTime);
            SPQuery oQuery = null;
            uint strRowLimit;
            string strViewFields;
            string strQuery;
            bool distinctFlag;
            bool recurrenceOrderBy;
            bool expandUserField;
            bool dateInUtc;
            bool individualPropertiesFlag;
            bool includePermissions;
            bool includeAttachmentUrls;
            bool includeAttachmentVersion;
            int meetingInstanceId;
            SPListItemCollectionPosition listItemCollectionPosition;
            string streamSchemaString;

            // These defaults apply whenever dataXml is null. When dataXml is present, every one of
            // them except individualPropertiesFlag is replaced by a value read from that document.
            try
            {
                distinctFlag = true;
                recurrenceOrderBy = false;
                expandUserField = false;
                dateInUtc = true;
                individualPropertiesFlag = false;
                includePermissions = false;
                includeAttachmentUrls = false;
                includeAttachmentVersion = false;
                meetingInstanceId = -2;
                listItemCollectionPosition = null;
                streamSchemaString = null;

                // A null web is opened from webUrl. Either way the finally block disposes it, so a
                // caller that passes its own web must not use it after this call.
                if (web == null)
                    web = SharePointHelper.OpenWeb(webUrl);

                SPList spList = web.Lists.GetList(new Guid(listGuid), true);
                SPView spView = GetViewOrDefault(spList, view);

                oQuery = new SPQuery();

                if (RemoteServiceXmlUtils.AssertNotEmpty(rowLimitText))
                {
                    strRowLimit = System.Convert.ToUInt32(rowLimitText);
                }
                else if (spView == null)
                {
                    strRowLimit = oQuery.RowLimit;
                }
                else
                {
                    strRowLimit = spView.RowLimit;
                }

                if (RemoteServiceXmlUtils.AssertNotEmpty(viewFieldsXml))
                {
                    strViewFields = SerializeListFields(viewFieldsXml, spList);

                    // Only a matching attribute on the supplied view-fields XML turns on
                    // IndividualProperties. Falling back to the view's fields leaves it false.
                    if (RemoteServiceXmlUtils.GetElementAttrXml(viewFieldsXml, StringTable.zm(45157), StringTable.zm(59205)) != null)
                    {
                        individualPropertiesFlag = true;
                    }
                }
                else if (spView == null)
                {
                    strViewFields = oQuery.ViewFields;
                }
                else
                {
                    strViewFields = spView.ViewFields.SchemaXml;
                }

                if (RemoteServiceXmlUtils.AssertNotEmpty(queryXml))
                {
                    // If the extracted query is empty, the view's query is used instead. If there
                    // is no view, the empty extracted value is kept.
                    strQuery = RemoteServiceXmlUtils.um(queryXml, StringTable.zm(59216));
                    if (!RemoteServiceXmlUtils.AssertNotEmpty(strQuery))
                    {
                        if (spView != null)
                        {
                            strQuery = spView.Query;
                        }
                    }
                }
                else if (spView == null)
                {
                    strQuery = oQuery.Query;
                }
                else
                {
                    strQuery = spView.Query;
                }

                string externalWatermark = "";
                // The watermark is the server's current time minus 1 minute 30 seconds. For
                // example, a server time of 12:00:00 gives 11:58:30. This overlap lets the next
                // incremental call pick up changes made near the boundary.
                if (minDate != null)
                {
                    TimeSpan offset = new TimeSpan(0, 1, 30);
                    time = SPUtility.GetServerNow(web);
                    externalWatermark = SPUtility.CreateISO8601DateTimeFromSystemDateTime(time.Subtract(offset));
                }
                if (dataXml != null)
                {
                    XmlDocument document = new XmlDocument();
                    document.LoadXml(dataXml);

                    string strListItemCollectionPosition = ReadNestedAttributeValue(document);
                    if (strListItemCollectionPosition != null)
                    {
                        listItemCollectionPosition = new SPListItemCollectionPosition(strListItemCollectionPosition);
                    }
                    // An explicit inFolderId argument takes precedence over the folder read from
                    // dataXml.
                    if (inFolderId == null)
                    {
                        inFolderId = SelectInnerText(document);
                    }
                    streamSchemaString = SelectOuterXml(document);
                    distinctFlag = ReadBoolSettingI(document);
                    expandUserField = ReadBoolSettingH(document);
                    dateInUtc = ReadBoolSettingG(document);
                    meetingInstanceId = ReadIntValue(document);
                    recurrenceOrderBy = ReadBoolSettingC(document);
                    includePermissions = ReadBoolSettingD(document);
                    includeAttachmentUrls = ReadBoolSettingE(document);
                    includeAttachmentVersion = ReadBoolSettingF(document);
                }

                oQuery.ViewFields = strViewFields;
                oQuery.Query = strQuery;
                oQuery.RowLimit = strRowLimit;
                oQuery.ListItemCollectionPosition = listItemCollectionPosition;
                oQuery.MeetingInstanceId = meetingInstanceId;
                oQuery.RecurrenceOrderBy = recurrenceOrderBy;
                oQuery.ExpandUserField = expandUserField;
                oQuery.DatesInUtc = dateInUtc;
                oQuery.IndividualProperties = individualPropertiesFlag;
                oQuery.IncludePermissions = includePermissions;

                // Requesting permissions also turns on IncludeAllUserPermissions; without the
                // request, that flag is left at its default.
                if (includePermissions)
                {
                    oQuery.IncludeAllUserPermissions = true;
                }
                oQuery.IncludeAttachmentUrls = includeAttachmentUrls;
                oQuery.IncludeAttachmentVersion = includeAttachmentVersion;
                // View attributes come from the start tag of the schema element in dataXml, or
                // from the view's schema when dataXml has none. They are set only if the copy
                // helper reports success.
                if (streamSchemaString == null)
                {
                    if (spView != null)
                    {
                        streamSchemaString = spView.SchemaXml;
                    }
                }
                if (streamSchemaString != null)
                {
                    StringBuilder viewAttributesString = new StringBuilder();
                    if (RemoteServiceXmlUtils.CopyXmlElementStartTag2Writer(new XmlTextWriter(new System.IO.StringWriter(viewAttributesString)), streamSchemaString, false))
                    {
                        oQuery.ViewAttributes = viewAttributesString.ToString();
                    }
                }
                oQuery.IncludeMandatoryColumns = distinctFlag;
                if (inFolderId != null)
                {
                    oQuery.Folder = web.GetFolder(inFolderId);
                }
                string itemsXml = spList.GetItems(oQuery).Xml;

                // Without minDate, the item XML is post-processed and returned directly, with no
                // watermark and no deleted-items section.
                if (minDate == null)
                {
                    itemsXml = RemoveXmlElement(itemsXml, StringTable.zm(59222));
                    itemsXml = BuildTrimmedPath(itemsXml);
                    itemsXml = ResolveContentTypeNames(spList, itemsXml);
                    return itemsXml;
                }

                StringBuilder builder1 = new StringBuilder();
                using (StringReader reader = new StringReader(BuildTrimmedPath(itemsXml)))
                {
                    using (XmlTextReader reader2 = new XmlTextReader(reader))
                    {
                        using (XmlTextWriter writer = new XmlTextWriter(new StringWriter(builder1)))
                        {
                            reader2.WhitespaceHandling = WhitespaceHandling.Significant;
                            reader2.MoveToContent();
                            // The root start tag is re-created with its original attributes plus
                            // the watermark, so the result stays one element that contains both
                            // item sets. If the content is not a start element, nothing is written
                            // and an empty string is returned.
                            if ((reader2.NodeType == XmlNodeType.Element) && reader2.IsStartElement())
                            {
                                writer.WriteStartElement(reader2.Name);
                                writer.WriteAttributes(reader2, true);
                                writer.WriteAttributeString(StringTable.zm(58529), externalWatermark);
                                CopyNodesExceptPrefix(reader2, writer, StringTable.zm(58543));
                                // The deleted-items query runs only when the list records a
                                // deletion newer than minDate in UTC, so unchanged lists skip the
                                // second round trip.
                                time = DateTime.Parse(minDate);
                                minDateUtc = time.ToUniversalTime();

                                if (spList.LastItemDeletedDate > minDateUtc)
                                {
                                    SPQuery @object = new SPQuery
                                    {
                                        ViewFields = StringTable.zm(58555)
                                    };

                                    if (deletedFilter != null)
                                    {
                                        @object.Query = StringTable.zm(58498) + deletedFilter + StringTable.zm(58522);
                                    }
                                    else
                                    {
                                        @object.Query = StringTable.zm(7613);
                                    }

                                    // RowLimit 0 and a null position request the deleted entries
                                    // without paging, and they reuse the main query's view
                                    // attributes. Their child nodes are appended inside the same
                                    // root element before it is closed.
                                    @object.RowLimit = 0;
                                    @object.DatesInUtc = minDate != null;
                                    @object.ListItemCollectionPosition = null;
                                    @object.ViewAttributes = oQuery.ViewAttributes;

                                    using (
                                        StringReader source = new StringReader(
                                            BuildTrimmedPath(
                                                ResolveList(web,
                                                    listGuid, true, false)
                                                    .GetItems
                                                    (@object).
                                                    Xml)))
                                    {
                                        using (System.Xml.XmlTextReader reader4 = new XmlTextReader(source))
                                        {
                                            reader4.WhitespaceHandling = WhitespaceHandling.Significant;
                                            reader4.MoveToContent();
                                            if ((reader4.NodeType == XmlNodeType.Element) && reader4.IsStartElement())
                                            {
                                                CopyNodesExceptPrefix
                                                    (reader4, writer,
                                                        StringTable.zm(58543));
                                            }
                                        }
                                    }
                                }

                                writer.WriteEndElement();
                            }
                        }
                    }
                }

                return builder1.ToString();
            }
            catch (Exception exception)
            {
                // The log shows the query text, or a placeholder if the SPQuery was never created.
                // The exception is then rethrown unchanged.
                string failedQuery = StringTable.zm(58572);
                if (oQuery != null)
                {
                    failedQuery = oQuery.Query;
                }
                LogHelper.LogInfo(StringTable.zm(58564), new object[] { failedQuery, exception });
                throw;
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Returns the outer XML of the matched node, or null when root is null or nothing matches.
        /// The query uses it as the stream schema.
        /// </summary>
        private static string SelectOuterXml(XmlNode root)
        {
            if (root != null)
            {
                XmlNode node = root.SelectSingleNode(StringTable.zm(58400));
                if (node != null)
                {
                    return node.OuterXml;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the inner text of the matched node, or null when root is null or nothing
        /// matches. The query uses it as the folder when no inFolderId is given.
        /// </summary>
        private static string SelectInnerText(XmlNode root)
        {
            if (root != null)
            {
                XmlNode node = root.SelectSingleNode(StringTable.zm(58417));
                if (node != null)
                {
                    return node.InnerText;
                }
            }

            return null;
        }
    }
}

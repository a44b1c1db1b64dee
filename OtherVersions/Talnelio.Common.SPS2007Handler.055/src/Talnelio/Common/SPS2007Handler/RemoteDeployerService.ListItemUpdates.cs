/*
 * Creates, deletes and queries entries in a SharePoint list from XML sent by a remote caller.
 * Deletion and creation read an item descriptor node, whose type element decides whether
 * list.Folders or list.Items is used. After a new entry is created, its non-reserved properties
 * are collected and written through UpdateItemProperties, and the entry is deleted again if that
 * write fails. QueryListItems builds an SPQuery from the view, the caller's fields, query, batch
 * size and an XML continuation token, runs it, and returns either the post-processed result or an
 * incremental result stamped with a Changed time. The web it uses is disposed in every case,
 * including one passed in by the caller.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Text;
using System.Xml;
using System.IO;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.Office.DocumentManagement.DocumentSets;
using Microsoft.Office.DocumentManagement;
using Microsoft.Office.DocumentManagement.MetadataNavigation;
using Microsoft.SharePoint.Publishing;
using System.Linq;
using Talnelio.Common;


namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Returns an empty string after the delete. If the type element is missing, type stays
        /// empty and Enum.Parse throws before anything is deleted. If the id element is missing, id
        /// stays -1 and that value is passed to DeleteItemById.
        /// </summary>
        private static string DeleteListEntry(SPList list, XmlNode changes)
        {
            LogHelper.WriteInfoLog(@"RemoteDeployerService::UpdateList() Start\r\n");
            string type = string.Empty;
            XmlNode typeNode = changes.SelectSingleNode(StringResolver.GetString(60694));
            if (null != typeNode)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(61952));
                type = typeNode.InnerText;
                LogHelper.WriteInfoLog(@"UpdateList() type = {0}\r\n", type);
            }

            int id = -1;
            XmlNode idNode = changes.SelectSingleNode(StringResolver.GetString(60779));
            if (null != idNode)
            {
                LogHelper.WriteInfoLog(@"UpdateList() id=0\r\n");
                // int.Parse throws FormatException on non-numeric text, so a bad id also aborts
                // before any delete.
                id = int.Parse(idNode.InnerText);
                LogHelper.WriteInfoLog(@"UpdateList() id={0}\r\n", id);
            }

            LogHelper.WriteInfoLog(@"UpdateList() id={0}\r\n", id);

            // Only Folder goes to list.Folders; every other parsed value, such as File, goes to
            // list.Items. Enum.Parse here is case-sensitive and also accepts a numeric string.
            switch ((SPFileSystemObjectType)Enum.Parse(typeof(SPFileSystemObjectType), type))
            {
                case SPFileSystemObjectType.Folder:
                    {
                        LogHelper.WriteInfoLog(@"UpdateList() folders count before delete={0}\r\n", list.Folders.Count);
                        list.Folders.DeleteItemById(id);
                        LogHelper.WriteInfoLog(@"UpdateList() folders count after delete={0}\r\n", list.Folders.Count);
                        break;
                    }
                default:
                    {
                        LogHelper.WriteInfoLog(@"UpdateList() Items count before delete={0}\r\n", list.Items.Count);
                        list.Items.DeleteItemById(id);
                        LogHelper.WriteInfoLog(@"UpdateList() Items count after delete={0}\r\n", list.Items.Count);
                        break;
                    }
            }

            LogHelper.WriteInfoLog(@"RemoteDeployerService::UpdateList() End\r\n");
            return string.Empty;
        }

        /// <summary>
        /// Always adds a new folder or item; nothing here looks for an existing one. Returns the
        /// Xml of the created entry, read back after its properties have been written.
        /// </summary>
        private string UpsertListItem(SPList list, XmlNode item)
        {
            LogHelper.WriteInfoLog(@"RemoteDeployerService::AddNewToList() Start\r\n");
            string type = string.Empty;
            XmlNode typeNode = item.SelectSingleNode(StringResolver.GetString(60694));
            if (null != typeNode)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(62456));
                type = typeNode.InnerText;
                LogHelper.WriteInfoLog(@"AddNewToList() type = {0}\r\n", type);
            }
            else
                LogHelper.WriteInfoLog(@"AddNewToList() type = is null\r\n");

            string folder = string.Empty;
            XmlNode folderNode = item.SelectSingleNode(StringResolver.GetString(61507));
            if (null != folderNode)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(61529));
                folder = folderNode.InnerText;
                LogHelper.WriteInfoLog(@"AddNewToList() relative folder=""{0}""\r\n", folder);
            }
            else
                LogHelper.WriteInfoLog(@"AddNewToList() relative folder = is null\r\n");
            // The descriptor path is split into parent path and leaf name. For "Docs/2010/Report",
            // ofs is 9, subfolder becomes "/Docs/2010" and is appended to the root folder URL, and
            // folder becomes "Report". A path without '/' is created directly under the root
            // folder.
            string folderInWeb = BuildAbsoluteUrl(list.ParentWeb, list.RootFolder.Url);
            int ofs = folder.LastIndexOf('/');
            if (-1 != ofs)
            {
                int nFolderLen = ofs;
                string subfolder = folder.Substring(0, nFolderLen);
                if (!subfolder.StartsWith("/"))
                    subfolder = "/" + subfolder;
                folderInWeb += subfolder;
                folder = folder.Substring(ofs + 1);
            }

            SPListItem li;
            // Throws ArgumentException when the type element was absent, because type is still
            // empty.
            SPFileSystemObjectType target = (SPFileSystemObjectType)Enum.Parse(typeof(SPFileSystemObjectType), type);

            LogHelper.WriteInfoLog(@"AddNewToList() folderInWeb={0} target={1} folder={2}\r\n", folderInWeb, target, folder);
            #region add file or folder
            switch (target)
            {
                case SPFileSystemObjectType.Folder:
                    {
                        LogHelper.WriteInfoLog(@"AddNewToList() folders count before add={0}\r\n", list.Folders.Count);
                        li = list.Folders.Add(folderInWeb, target, folder);
                        // Update commits the new entry so that li.ID and li.UniqueId are available
                        // to the property write and to the re-fetch below.
                        li.Update();
                        LogHelper.WriteInfoLog(StringResolver.GetString(61865), list.Folders.Count);
                        break;
                    }
                default:
                    {
                        LogHelper.WriteInfoLog(@"AddNewToList() Items count before add={0}\r\n", list.Items.Count);
                        li = list.Items.Add(folderInWeb, target, folder);
                        li.Update();
                        LogHelper.WriteInfoLog(@"AddNewToList() folders count before add={0}\r\n", list.Items.Count);
                        break;
                    }
            }
            #endregion

            XmlNodeList properties = item.SelectNodes(StringResolver.GetString(60919));
            // Properties are pushed only above a per-type count: a folder needs at least 6
            // property nodes and a file at least 5. Other types never get properties written.
            if ((target == SPFileSystemObjectType.Folder && properties.Count > 5) || (target == SPFileSystemObjectType.File && properties.Count > 4))
            {
                // Reserved names are dropped here, so the dictionary can be smaller than the count
                // tested above and may even be empty.
                Dictionary<string, object> honKeys = ReadPropertyBag(item);

                //Build string of all names of properties
                StringBuilder sb = new StringBuilder();
                // The joined names are used only in the log line below.
                foreach (string key in honKeys.Keys)
                {
                    sb.Append(key + "; Count=");
                }
                string propsToAdd = sb.ToString();

                try
                {
                    LogHelper.WriteInfoLog(@"AddNewToList() Found proprties to deploy ({0})\r\n{1}\r\n", honKeys.Count, propsToAdd);
                    // The update is addressed by web URL, list ID and item ID rather than through
                    // li.
                    UpdateItemProperties(list.ParentWeb.Url, list.ID, li.ID, honKeys);
                }
                catch (Exception e)
                {
                    LogHelper.WriteInfoLog(@"AddNewToList() error updating item '{0}' in list '{1}': '{2}'\r\n", li.Name, list.RootFolder.ServerRelativeUrl, e);
                    LogHelper.WriteInfoLog(@"AddNewToList() rolling back\r\n");
                    // Rolls back the new entry so a failed property write leaves no half-created
                    // item. A failure in the delete is only logged, so that the original exception
                    // is the one rethrown.
                    try
                    {
                        li.Delete();
                    }
                    catch (Exception exInDelete)
                    {
                        LogHelper.WriteInfoLog(@"AddNewToList() exception while deleting: {0}\r\n", exInDelete);
                    }
                    // A bare throw keeps the original stack trace for the caller.
                    throw;
                }
            }

            LogHelper.WriteInfoLog(@"RemoteDeployerService::AddNewToList() End\r\n");
            // The item is read again by UniqueId so the returned Xml comes from a fresh instance
            // taken after UpdateItemProperties wrote through ids, not from the li that was updated
            // earlier.
            li = list.GetItemByUniqueId(li.UniqueId);
            return li.Xml;
        }

        /// <summary>
        /// Maps each property node's name attribute to its inner text as a string. A later node
        /// with the same name overwrites an earlier one. A node without a name attribute makes
        /// IsReservedProperty throw NullReferenceException.
        /// </summary>
        private static Dictionary<string, object> ReadPropertyBag(XmlNode item)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();

            foreach (XmlNode properyNode in item.SelectNodes(StringResolver.GetString(60919)))
            {
                if (!IsReservedProperty(properyNode))
                    properties[properyNode.Attributes["name"].Value] = properyNode.InnerText;
            }
            return properties;
        }

        /// <summary>
        /// The five names are matched case-insensitively (the third argument to Compare is true),
        /// so "created by" or "TEMPLATEURL" also count as reserved.
        /// </summary>
        private static bool IsReservedProperty(XmlNode xmlNode)
        {
            string sPropertyName = xmlNode.Attributes["name"].Value;
            string sPropertyNameUpper = sPropertyName;

            if (0 == string.Compare("Created By", sPropertyNameUpper, true))
            {
                return true;
            }
            if (0 == string.Compare("Modified By", sPropertyNameUpper, true))
            {
                return true;
            }

            if (0 == string.Compare("ContentTypeId", sPropertyNameUpper, true))
            {
                return true;
            }
            if (0 == string.Compare("Created", sPropertyNameUpper, true))
            {
                return true;
            }

            return 0 == string.Compare("TemplateUrl", sPropertyNameUpper, true);
        }

        /// <summary>
        /// A null or empty viewGuid returns the list's default view. A missing view raises
        /// ArgumentException from the indexer, which is turned into the ViewGone SOAP error. A
        /// malformed GUID raises FormatException, which is not caught here.
        /// </summary>
        private static SPView FindView(SPList list, string viewGuid)
        {
            if (list != null)
            {
                try
                {
                    SPViewCollection viewCol = list.Views;
                    if (!string.IsNullOrEmpty(viewGuid))
                        return viewCol[new Guid(viewGuid)];
                    else
                        return list.DefaultView;
                }
                catch (System.ArgumentException)
                {
                    throw SoapErrors.MakeCOMException(SoapErrors.SoapErrorsEnum.ViewGone);
                }
            }
            else
                throw new ArgumentNullException();
        }

        /// <summary>
        /// Every setting follows the same precedence: an explicit argument first, then the chunk
        /// token, then the view, then SPQuery defaults. If strLastChange is null the full result is
        /// returned; otherwise an incremental result is returned.
        /// </summary>
        private static string QueryListItems(String strUrl,
                                            String strFolder,
                                            String strListId,
                                            String strViewName,
                                            String strQuery,
                                            String strFields,
                                            String lBatch,
                                            String strLastChange,
                                            string strChunkToken,
                                            string strItemIds,
                                            SPWeb web)
        {
            DateTime serverTime = default(DateTime);
            DateTime utcNow = default(DateTime);
            SPQuery query = null;
            uint iRowLimit;

            try
            {
                bool restrictedSchema = true;
                bool includePermission = false;
                bool includeAttachmentUrls = false;
                bool datesIntUTC = true;
                bool expandUserField = false;
                bool includeExtermalId = false;
                bool folderPermissions = false;
                bool oRecurrenceOrderBy = false;
                int iMeetingInstanceID = -2;
                SPListItemCollectionPosition changeToken = null;
                string strRequestSchema = null;
                if (null == web)
                    web = SharePointUtils.OpenWeb(strUrl);

                // FindView falls back to the default view, so view is null below only if the list
                // has no default view.
                SPList list = web.Lists.GetList(new Guid(strListId), true);
                SPView view = FindView(list, strViewName);
                query = new SPQuery();
                string strViewFieldsXml = null;
                // The row limit comes from lBatch when it is non-empty ("100" gives 100).
                // Convert.ToUInt32 throws on negative or non-numeric text.
                if (RemoteServiceXmlUtils.AssertNotEmpty(lBatch))
                {
                    iRowLimit = Convert.ToUInt32(lBatch);
                }
                else if (null == view)
                    iRowLimit = query.RowLimit;
                else
                    iRowLimit = view.RowLimit;

                if (RemoteServiceXmlUtils.AssertNotEmpty(strFields))
                {
                    strViewFieldsXml = BuildFieldsXml(strFields, list);
                    // When the fields XML carries the element and attribute looked up here,
                    // IndividualProperties is turned on further down.
                    if (RemoteServiceXmlUtils.GetElementAttrXml(strFields, StringResolver.GetString(41882), StringResolver.GetString(63178)) != null)
                        folderPermissions = true;
                }
                else if (null == view)
                    strViewFieldsXml = query.ViewFields;
                else
                    strViewFieldsXml = view.ViewFields.SchemaXml;

                string strRowXml;
                // The row query comes from an inner element of strQuery. If that is empty, the
                // view's query is used; when there is also no view, strRowXml keeps the empty
                // result.
                if (RemoteServiceXmlUtils.AssertNotEmpty(strQuery))
                {
                    strRowXml = RemoteServiceXmlUtils.FindElementInnerXml(strQuery, StringResolver.GetString(63199));
                    if (!RemoteServiceXmlUtils.AssertNotEmpty(strRowXml))
                    {
                        if (null != view)
                            strRowXml = view.Query;
                    }
                }
                else if (null == view)
                    strRowXml = query.Query;
                else
                    strRowXml = view.Query;

                string sTimeStamp = "";

                // The Changed stamp is the server clock minus 90 seconds. A server time of
                // 12:00:00 gives 11:58:30 in ISO 8601 form.
                if (null != strLastChange)
                {
                    TimeSpan fromNow = new TimeSpan(0, 1, 30);
                    serverTime = SPUtility.GetServerNow(web);
                    sTimeStamp = SPUtility.CreateISO8601DateTimeFromSystemDateTime(serverTime.Subtract(fromNow));
                }

                // LoadXml throws on a malformed token, which is logged and rethrown below. Paging
                // info, folder and schema fill only values the arguments left null;
                // strRequestSchema is always null here, so the token's schema wins. The flag
                // parsers overwrite the defaults set above.
                if (strChunkToken != null)
                {
                    XmlDocument oToken = new XmlDocument();
                    oToken.LoadXml(strChunkToken);
                    string PagingInfo = GetNodeAttributeValue(oToken);
                    if (PagingInfo != null)
                    {
                        changeToken = new SPListItemCollectionPosition(PagingInfo);
                    }

                    if (strFolder == null)
                    {
                        strFolder = SelectInnerText(oToken);
                    }
                    if (strRequestSchema == null)
                    {
                        strRequestSchema = SelectOuterXml(oToken);
                    }
                    restrictedSchema = ParseDefaultTrueSwitch(oToken);
                    expandUserField = ParseOptionalEnabled(oToken);
                    datesIntUTC = ParseDefaultTrueFlag(oToken);
                    iMeetingInstanceID = GetChildIntValue(oToken);
                    oRecurrenceOrderBy = ParseOptionalBool(oToken);
                    includePermission = ParseOptionalFlag(oToken);
                    includeAttachmentUrls = ParseOptionalSwitch(oToken);
                    includeExtermalId = ParseOptionalToggle(oToken);
                }

                query.ViewFields = strViewFieldsXml;
                query.Query = strRowXml;
                query.RowLimit = iRowLimit;
                query.ListItemCollectionPosition = changeToken;
                query.MeetingInstanceId = iMeetingInstanceID;
                query.RecurrenceOrderBy = oRecurrenceOrderBy;
                query.ExpandUserField = expandUserField;
                query.DatesInUtc = datesIntUTC;
                query.IndividualProperties = folderPermissions;
                query.IncludePermissions = includePermission;

                // All-user permissions are requested only together with item permissions.
                if (includePermission)
                    query.IncludeAllUserPermissions = true;

                query.IncludeAttachmentUrls = includeAttachmentUrls;
                query.IncludeAttachmentVersion = includeExtermalId;
                // The view's schema is used only when neither the arguments nor the token supplied
                // one. Its result is assigned to ViewAttributes only when the copy helper reports
                // success.
                if (null == strRequestSchema && null != view)
                    strRequestSchema = view.SchemaXml;
                if (null != strRequestSchema)
                {
                    StringBuilder sbViewAttributes = new StringBuilder();
                    XmlTextWriter writer0 = new XmlTextWriter(new StringWriter(sbViewAttributes));
                    if (RemoteServiceXmlUtils.CopyXmlElementStartTag2Writer(writer0, strRequestSchema, false))
                        query.ViewAttributes = sbViewAttributes.ToString();
                }
                query.IncludeMandatoryColumns = restrictedSchema;

                // Restricts the query to the named folder; the value may come from the token.
                if (strFolder != null)
                    query.Folder = web.GetFolder(strFolder);

                string strRes = list.GetItems(query).Xml;

                // Full path: one element is removed, paths are rewritten to server-relative form,
                // and content type names are resolved before returning.
                if (null == strLastChange)
                {
                    strRes = RemoveXmlElement(strRes, StringResolver.GetString(63193));
                    strRes = BuildServerRelativePath(strRes);
                    strRes = ResolveContentTypeNames(list, strRes);
                    return strRes;
                }
                #region Incremential update

                // Incremental path: the root element and its attributes are copied, a Changed
                // attribute is added, and child nodes are copied while those filtered by the given
                // prefix are skipped. A second query's rows are appended inside the same root when
                // needed.
                StringBuilder sbRes = new StringBuilder();
                using (StringReader srdr1 = new StringReader(BuildServerRelativePath(strRes)))
                using (XmlTextReader xdr11 = new XmlTextReader(srdr1))
                using (XmlTextWriter xwrtr11 = new XmlTextWriter(new StringWriter(sbRes)))
                {
                    xdr11.WhitespaceHandling = WhitespaceHandling.Significant;
                    xdr11.MoveToContent();

                    if (XmlNodeType.Element == xdr11.NodeType && xdr11.IsStartElement())
                    {
                        xwrtr11.WriteStartElement(xdr11.Name);
                        xwrtr11.WriteAttributes(xdr11, true);
                        xwrtr11.WriteAttributeString("Changed", sTimeStamp);
                        CopyNodesExcludingPrefix(xdr11, xwrtr11, StringResolver.GetString(63286));
                        // DateTime.Parse uses the current culture and throws on unparseable input.
                        // ToUniversalTime treats a value without an offset as local time.
                        serverTime = DateTime.Parse(strLastChange);
                        utcNow = serverTime.ToUniversalTime();
                        // The second query runs only when the list recorded a deletion later than
                        // the caller's last-change time. Otherwise the root element holds just the
                        // first query's rows.
                        if (list.LastItemDeletedDate > utcNow)
                        {
                            SPQuery deletedQuery = new SPQuery
                            {
                                ViewFields = "<FieldRef Name='Title'/>"
                            };
                            // strItemIds is inserted verbatim between two resolved fragments to
                            // form the CAML query.
                            if (strItemIds != null)
                                deletedQuery.Query = StringResolver.GetString(63245) + strItemIds + StringResolver.GetString(63253);
                            else
                                deletedQuery.Query = StringResolver.GetString(16339);
                            deletedQuery.RowLimit = 0;
                            deletedQuery.DatesInUtc = true;
                            // The paging position is cleared so the second query starts from the
                            // first row, whatever token the caller sent.
                            deletedQuery.ListItemCollectionPosition = null;
                            deletedQuery.ViewAttributes = query.ViewAttributes;
                            // The list is resolved again from the web and list id for this query,
                            // and its result is also rewritten to server-relative paths before
                            // copying.
                            using (StringReader srdr12 = new StringReader(BuildServerRelativePath(ResolveWebList(web, strListId, true, false).GetItems(deletedQuery).Xml)))
                            using (XmlTextReader xdr12 = new XmlTextReader(srdr12))
                            {
                                xdr12.WhitespaceHandling = WhitespaceHandling.Significant;
                                xdr12.MoveToContent();
                                if (XmlNodeType.Element == xdr12.NodeType && xdr12.IsStartElement())
                                {
                                    CopyNodesExcludingPrefix(xdr12, xwrtr11, StringResolver.GetString(63286));
                                }
                            }
                        }
                        xwrtr11.WriteEndElement();
                    }
                }

                string strUpdatedInc = sbRes.ToString();

                // Return the updated XML
                return strUpdatedInc;
                #endregion
            }
            catch (Exception ex)
            {
                // The logged query text falls back to a resolved placeholder when the failure came
                // before the SPQuery was created.
                string strFailedQuery = StringResolver.GetString(63299);
                if (null != query)
                    strFailedQuery = query.Query;
                LogHelper.WriteInfoLog(@"Exception thrown from GetHelper(query='{0}') : {1}\r\n", strFailedQuery, ex);
                throw;
            }
            finally
            {
                // Runs on success and failure alike. A web passed in by the caller is disposed
                // too, so the caller must not use it after this call.
                SharePointUtils.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Returns null for a null node or when no match is found; used to read the schema from the
        /// chunk token.
        /// </summary>
        private static string SelectOuterXml(XmlNode node)
        {
            if (null == node)
                return null;
            XmlNode found = node.SelectSingleNode(StringResolver.GetString(63407));
            if (null != found)
                return found.OuterXml;
            return null;
        }

        /// <summary>
        /// Returns null for a null node or when no match is found; used to read the folder path
        /// from the chunk token.
        /// </summary>
        private static string SelectInnerText(XmlNode node)
        {
            if (null == node)
                return null;
            XmlNode found = node.SelectSingleNode(StringResolver.GetString(63422));
            if (null != found)
                return found.InnerText;
            return null;
        }
    }
}

/*
 * Handles list-item requests arriving as XML for the remote deployer, all against SharePoint
 * lists. Delete and create requests carry their data as attributes of an XmlNode: @ObjectType
 * picks folder or item handling, @ID names what to delete, and @FileDirRef gives the parent path
 * and leaf name of what to create. Non-reserved attributes of a create request become field values
 * written after the item exists; if that write fails, the new item is removed again. The query
 * path turns the caller's view, field, query and option XML into one SPQuery and returns the rows
 * as XML, adding change-tracking output when a change time is supplied.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.DirectoryServices;
using System.Security.Cryptography;

using System.Xml;

using System.Web;
using System.Web.SessionState;
using System.Web.Security;

using System.ServiceModel;
using Talnelio.Common;
using Microsoft.SharePoint;
using Microsoft.Office.DocumentManagement.DocumentSets;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.StsAdmin;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Publishing.Navigation;
using Microsoft.SharePoint.Taxonomy;
using Talnelio.Common.SPS2007RH.SDC;


namespace Talnelio.Common.SPS2007Handler
{
    #region class RemoteDeployerService -- implementation of RemoteDeployerService WS
    /// <summary>
    /// Service that implements RemoteDeployerService WebService.
    /// It is attached by WCF Endpoint to Remote Deployer to route all calls of RemoteDeployerService proxy.
    /// </summary>
    public partial class RemoteDeployerService : IRemoteDeployer
    {
        #region DeleteItemOrFolder methods GROUP

        private static string DeleteItemOrFolder(SPList spl, XmlNode node)
        {
            LogHelper.LogInfo("  ##### DeleteItemOrFolder ==> Start");
            string objectType = string.Empty;
            {
                XmlNode objectTypeNode = node.SelectSingleNode("@ObjectType");
                if (null != objectTypeNode)
                {
                    LogHelper.LogInfo("  @ObjectType found");
                    LogHelper.LogInfo("  @ObjectType = [{0}]", objectTypeNode.InnerText);
                    objectType = objectTypeNode.InnerText;
                }
            }
            int id = -1;
            {
                XmlNode idNode = node.SelectSingleNode("@ID");
                if (null != idNode)
                {
                    LogHelper.LogInfo("  ##### @ID found");
                    // int.Parse throws FormatException on a non-numeric @ID, so malformed requests
                    // fail before any delete.
                    id = int.Parse(idNode.InnerText);
                    LogHelper.LogInfo("  ##### @ID = [{0}]", id);
                }
            }
            LogHelper.LogInfo("  ##### ==> Delete (ID={0})", id);
            // Any value other than Folder (for example File) goes through the Items collection
            // instead.
            if ((SPFileSystemObjectType)Enum.Parse(typeof(SPFileSystemObjectType), objectType) ==
                       SPFileSystemObjectType.Folder)
            {
                LogHelper.LogInfo("  ### M=[Phase2: BeforeDel#Folders], #Folders={0}", spl.Folders.Count);
                spl.Folders.DeleteItemById(id);
                LogHelper.LogInfo("  ### M=[Phase2: AfterDel #Folders], #Folders={0}", spl.Folders.Count);
            }
            else
            {
                LogHelper.LogInfo("  ### M=[Phase2: BeforeDel #Items], #Items={0}", spl.Items.Count);
                spl.Items.DeleteItemById(id);
                LogHelper.LogInfo("  ### M=[Phase2: AfterDel  #Items], #Items={0}", spl.Items.Count);
            }
            LogHelper.LogInfo("  ##### Item was deleted");
            return string.Empty;
        }
        #endregion

        #region CreateFolderOrItem methods GROUP

        /// <summary>
        /// Creates the object, writes extra field values through UpdateItemProperties, then returns
        /// the item's Xml from a fresh lookup. A failure while writing fields deletes the new
        /// object and rethrows, so the caller sees the original error.
        /// </summary>
        private string CreateFolderOrItem(SPList spl, XmlNode node)
        {
            SPListItem spli = null;
            LogHelper.LogInfo("  ##### CreateFolderOrItem ==> Start");
            string objectType = string.Empty;
            {
                XmlNode objectTypeNode = node.SelectSingleNode("@ObjectType");
                if (null != objectTypeNode)
                {
                    LogHelper.LogInfo("  @ObjectType found");
                    LogHelper.LogInfo("  @ObjectType = [{0}]", objectTypeNode.InnerText);
                    objectType = objectTypeNode.InnerText;
                }
                else
                    LogHelper.LogInfo("  TODO objectType=[CorruptedItem]");
            }
            string fileDirRef = string.Empty;
            {
                XmlNode fileDirRefNode = node.SelectSingleNode("@FileDirRef");
                if (null != fileDirRefNode)
                {
                    LogHelper.LogInfo("  @FileDirRef found");
                    LogHelper.LogInfo("  @FileDirRef = [{0}]", fileDirRefNode.InnerText);
                    fileDirRef = fileDirRefNode.InnerText;
                }
                else
                    LogHelper.LogInfo("  TODO FileDirRef=[null]");
            }

            // With no '/' in FileDirRef the whole value is the leaf name and the target stays the
            // list root URL.
            string leafName = fileDirRef;

            string targetRootFolderUrl = BuildFileUrl(spl.ParentWeb, spl.RootFolder.Url);
            // Example: FileDirRef "Docs/Sub/Report" gives path "Docs/Sub", made "/Docs/Sub" and
            // appended to the root URL, and leaf name "Report".
            int lastIndexDirSep = fileDirRef.LastIndexOf('/');
            if (lastIndexDirSep != -1)
            {
                string fileDirRefPath = fileDirRef.Substring(0, lastIndexDirSep);
                if (!fileDirRefPath.StartsWith("/"))
                    fileDirRefPath = "/" + fileDirRefPath;
                targetRootFolderUrl += fileDirRefPath;

                leafName = fileDirRef.Substring(lastIndexDirSep + 1);
            }
            // Parsed after the URL is built; an empty or unknown ObjectType throws here, before
            // anything is added to the list.
            SPFileSystemObjectType soClientFormat =
                (SPFileSystemObjectType)Enum.Parse(typeof(SPFileSystemObjectType), objectType);

            LogHelper.LogInfo("  ##### targetRootFolderUrl={0}, OT={1}, name={2}", targetRootFolderUrl, soClientFormat, leafName);
            if (soClientFormat == SPFileSystemObjectType.Folder)
            {
                LogHelper.LogInfo("  ### M=[BeforeAdd #Folders], #Folders={0}", spl.Folders.Count);
                spli = spl.Folders.Add(targetRootFolderUrl, soClientFormat, leafName);
                // Update is called before field values are written, because UpdateItemProperties
                // is given the item's ID, which is only known once the item is saved.
                spli.Update();
                LogHelper.LogInfo("  ### M=[AfterAdd  #Folders], #Folders={0}", spl.Folders.Count);
            }
            else
            {
                LogHelper.LogInfo("  ### M=[BeforeAdd #Items], #Items={0}", spl.Items.Count);
                spli = spl.Items.Add(targetRootFolderUrl, soClientFormat, leafName);
                spli.Update();
                LogHelper.LogInfo("  ### M=[AfterAdd  #Items], #Items={0}", spl.Items.Count);
            }

            XmlNodeList nodeList = node.SelectNodes("@*");
            // Only requests with more attributes than this count (above 5 for Folder, above 4 for
            // File) have their field values written; other object types never reach the field
            // update.
            if ((SPFileSystemObjectType.Folder == soClientFormat && nodeList.Count > 5)
               || (SPFileSystemObjectType.File == soClientFormat && nodeList.Count > 4))
            {
                Dictionary<string, object> fieldAttributes = ReadFieldValues(node);
                StringBuilder sb = new StringBuilder();
                foreach (string key in fieldAttributes.Keys)
                    sb.Append(key + ", ");
                string fieldAttributesStr = sb.ToString();

                try
                {
                    LogHelper.LogInfo("  ##### Update Properties#={0}, Keys=[{1}]", fieldAttributes.Count, fieldAttributesStr);
                    // Works from the web URL and the list and item IDs rather than the spli object
                    // held here.
                    UpdateItemProperties(spl.ParentWeb.Url, spl.ID, spli.ID, fieldAttributes);
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo("  ##### Can't update properties (name={0}, url={1}, ex={2})",
                        spli.Name, spl.RootFolder.ServerRelativeUrl, ex);
                    LogHelper.LogInfo("  ##### Delete Just added item...");
                    try
                    {
                        // Removes the half-created object; if that delete also fails it is only
                        // logged, so the caller gets the first exception.
                        spli.Delete();
                    }
                    catch (Exception ex2)
                    {
                        LogHelper.LogInfo("  ##### Delete Failed with ex={0}", ex2);
                    }
                    // A bare throw keeps the original exception and stack trace.
                    throw;
                }

            }
            LogHelper.LogInfo("  ##### No Properties to update");

            Guid uniqueId = spli.UniqueId;
            // Looked up again by UniqueId so the returned Xml comes from a new read instead of the
            // spli object created above.
            spli = spl.GetItemByUniqueId(uniqueId);
            return spli.Xml;
        }

        private static Dictionary<string, object> ReadFieldValues(XmlNode node)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (XmlNode attrNode in node.SelectNodes("@*"))
                if (!IsReservedField(attrNode))
                    result[attrNode.Name] = attrNode.InnerText;
            return result;
        }

        /// <summary>
        /// Matching is case-insensitive, so "fileleafref" is reserved as well.
        /// </summary>
        private static bool IsReservedField(XmlNode node)
        {
            string attrName = node.Name;
            if (string.Compare("FSObjType", attrName, true) == 0)
                return true;
            if (string.Compare("UniqueId", attrName, true) == 0)
                return true;
            if (string.Compare("FileDirRef", attrName, true) == 0)
                return true;
            if (string.Compare("FileLeafRef", attrName, true) == 0)
                return true;
            return string.Compare("Path", attrName, true) == 0;
        }

        #endregion

        #region QueryListItemsXml methods GROUP

        // take care of null.
        private static SPView GetViewOrDefault(SPList spl, string viewGuidStr)
        {
            // A null list is rejected before Views is touched. An empty or null GUID string falls
            // back to DefaultView.
            if (null == spl)
                throw new ArgumentNullException();

            try
            {
                // Read before the GUID test, so both branches run under the ArgumentException
                // handler below.
                SPViewCollection allViews = spl.Views;

                return string.IsNullOrEmpty(viewGuidStr)
                    ? spl.DefaultView
                    : allViews[new Guid(viewGuidStr)];
            }
            catch (ArgumentException)
            {
                // An ArgumentException from the view lookup becomes the ViewGone SOAP error; a
                // malformed GUID string raises FormatException, which passes through unchanged.
                throw
                    SoapErrors.MakeCOMException(
                        SoapErrors.SoapErrorsEnum.ViewGone);
            }

        }

        /// <summary>
        /// Builds one SPQuery from the view defaults, the explicit arguments and the QueryOptions
        /// XML, in that priority from lowest to highest. listUrl must hold a list GUID. With
        /// aChangeIdString null the rows are post-processed and returned; otherwise the root
        /// element is rewritten with a TimeStamp and, after deletions, an ID-only listing is
        /// appended. The web passed in, or opened here, is always disposed in the finally block, so
        /// callers must not use it afterwards.
        /// </summary>
        private static string QueryListItemsXml(
            string webUrl,
            string aFolderName,
            string listUrl,
            string viewGuid,
            string queryXml,
            string viewFieldsXml,
            string aRowLimit,
            string aChangeIdString,
            string aQueryOptionsXml,
            string aSearch,
            SPWeb web)
        {
            SPQuery query = null;

            try
            {
                // Defaults used when aQueryOptionsXml is null; the option readers below replace
                // each of them otherwise.
                bool bIncludeMandatoryColumns = true;
                uint nRowLimit;
                bool bIndividual = false;
                string sViewFields;
                string sQuery;
                bool bDatesInUtc = true;
                bool bExpandUserField = false;
                int nMeetingInstanceID = -2;
                bool bRecurrenceOrderBy = false;
                bool bIncludePermissions = false;
                bool bIncludeAttachmentUrls = false;
                bool bIncludeAttachmentVersion = false;
                string sViewAttributes = null;
                SPListItemCollectionPosition aSpCurPos = null;

                if (null == web)
                    web = SharePointUtils.OpenWebByUrl(webUrl);

                // The true argument makes GetList throw when the list is missing rather than
                // return null.
                SPList spl = web.Lists.GetList(new Guid(listUrl), true);

                SPView spv = GetViewOrDefault(spl, viewGuid);
                query = new SPQuery();

                // An explicit row limit wins; otherwise the view's limit is used. Convert.ToUInt32
                // throws on negative or non-numeric text.
                if (RemoteServiceXmlUtils.AssertNotEmpty(aRowLimit))
                    nRowLimit = Convert.ToUInt32(aRowLimit);
                else
                    nRowLimit = spv == null ? query.RowLimit : spv.RowLimit;

                if (RemoteServiceXmlUtils.AssertNotEmpty(viewFieldsXml))
                {
                    sViewFields = BuildFieldsXml(viewFieldsXml, spl);
                    // Lookahead="TRUE" on the field XML switches the query to
                    // IndividualProperties.
                    if (RemoteServiceXmlUtils.GetElementAttrXml(viewFieldsXml, "Lookahead", "TRUE") != null)
                        bIndividual = true;
                }
                else
                    sViewFields = spv == null
                        ? query.ViewFields
                        : spv.ViewFields.SchemaXml;

                if (RemoteServiceXmlUtils.AssertNotEmpty(queryXml))
                {
                    sQuery = RemoteServiceXmlUtils.um(queryXml, "Folder");
                    // When the processed query text comes back empty, the view's own query is used
                    // instead.
                    if (!RemoteServiceXmlUtils.AssertNotEmpty(sQuery) && null != spv)
                        sQuery = spv.Query;
                }
                else
                    sQuery = spv == null ? query.Query : spv.Query;

                string sChangeTime = "";
                if (aChangeIdString != null)
                {
                    // The span is one minute thirty seconds. Example: server time 10:00:00 gives a
                    // TimeStamp of 09:58:30, so the next change request starts 90 seconds earlier
                    // than this one finished.
                    TimeSpan timeBeforeOneMinute = new TimeSpan(0, 1, 30);
                    DateTime now = SPUtility.GetServerNow(web);
                    DateTime nowMinusSeconds = now.Subtract(timeBeforeOneMinute);
                    sChangeTime = SPUtility.CreateISO8601DateTimeFromSystemDateTime(nowMinusSeconds);
                }

                if (aQueryOptionsXml != null)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // A null resolver stops the loader from fetching any external DTD or entity
                    // while parsing the options.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(aQueryOptionsXml);
                    string sServerPosition = ReadAttributeValue(xmlDoc);
                    // A paging position is only set when ReadAttributeValue finds one; otherwise
                    // the query starts from the first page.
                    if (sServerPosition != null)
                        aSpCurPos = new SPListItemCollectionPosition(sServerPosition);

                    // An explicit aFolderName wins; the ViewAttrs text in the options is used only
                    // when none was passed.
                    if (null == aFolderName)
                        aFolderName = SelectNodeInnerText(xmlDoc);

                    // Takes the Search element's outer XML as the view attributes; this is null
                    // when no Search element is present.
                    sViewAttributes = SelectNodeOuterXml(xmlDoc);

                    bIncludeMandatoryColumns = ReadBoolSettingI(xmlDoc);
                    bExpandUserField = ReadBoolSettingH(xmlDoc);
                    bDatesInUtc = ReadBoolSettingG(xmlDoc);
                    nMeetingInstanceID = ReadIntChildValue(xmlDoc);
                    bRecurrenceOrderBy = ReadBoolSettingC(xmlDoc);
                    bIncludePermissions = ReadBoolSettingD(xmlDoc);
                    bIncludeAttachmentUrls = ReadBoolSettingE(xmlDoc);
                    bIncludeAttachmentVersion = ReadBoolSettingF(xmlDoc);
                }
                query.ViewFields = sViewFields;
                query.Query = sQuery;
                query.RowLimit = nRowLimit;
                query.ListItemCollectionPosition = aSpCurPos;
                query.MeetingInstanceId = nMeetingInstanceID;
                query.RecurrenceOrderBy = bRecurrenceOrderBy;
                query.ExpandUserField = bExpandUserField;
                query.DatesInUtc = bDatesInUtc;
                query.IndividualProperties = bIndividual;
                query.IncludePermissions = bIncludePermissions;

                // Asking for permissions also turns on permissions for all users.
                if (bIncludePermissions)
                    query.IncludeAllUserPermissions = true;

                query.IncludeAttachmentUrls = bIncludeAttachmentUrls;
                query.IncludeAttachmentVersion = bIncludeAttachmentVersion;

                // Without view attributes from the options, the chosen view's full schema XML is
                // used.
                if (null == sViewAttributes)
                {
                    if (null != spv)
                        sViewAttributes = spv.SchemaXml;
                }

                if (null != sViewAttributes)
                {
                    StringBuilder aWriter = new StringBuilder();
                    // ViewAttributes is set only when the helper reports success; otherwise the
                    // SPQuery keeps its default.
                    if (RemoteServiceXmlUtils.CopyXmlElementStartTag2Writer(new XmlTextWriter(new StringWriter(aWriter)), sViewAttributes, false))
                        query.ViewAttributes = aWriter.ToString();
                }

                query.IncludeMandatoryColumns = bIncludeMandatoryColumns;

                if (aFolderName != null)
                    query.Folder = web.GetFolder(aFolderName);
                string items = spl.GetItems(query).Xml;

                if (aChangeIdString == null)
                {
                    // Plain queries have the Row enclosing element removed, resource paths built
                    // and content type XML rewritten; the change branch only builds resource
                    // paths.
                    items = RemoveEnclosingElement(items, "Row");
                    items = BuildResourcePath(items);
                    items = RewriteContentTypeXml(spl, items);
                }
                else
                {
                    StringBuilder eWriter = new StringBuilder();
                    StringReader sr = new StringReader(BuildResourcePath(items));
                    XmlTextReader xtr = new XmlTextReader(sr);
                    XmlTextWriter xtw = new XmlTextWriter(new StringWriter(eWriter));
                    try
                    {
                        xtr.WhitespaceHandling = WhitespaceHandling.Significant;
                        xtr.MoveToContent();
                        if (xtr.NodeType == XmlNodeType.Element && xtr.IsStartElement())
                        {
                            // Recreates the root element with all its attributes and adds
                            // TimeStamp, the server time computed above.
                            xtw.WriteStartElement(xtr.Name);
                            xtw.WriteAttributes(xtr, true);
                            xtw.WriteAttributeString("TimeStamp", sChangeTime);
                            CopyNodesExceptPrefix(xtr, xtw, "row");

                            // The caller's change time is parsed and taken to UTC, to match
                            // LastItemDeletedDate. A value without a zone is treated as local time
                            // by ToUniversalTime.
                            DateTime changeTime = DateTime.Parse(aChangeIdString);
                            DateTime changeTimeUtc = changeTime.ToUniversalTime();

                            // Only when something was deleted after the caller's change time is
                            // the full ID list appended.
                            if (spl.LastItemDeletedDate > changeTimeUtc)
                            {
                                SPQuery anotherQuery = new SPQuery();
                                // Asks only for ID, with RowLimit 0, over all items; aSearch is
                                // placed inside a Contains element to narrow the set.
                                anotherQuery.ViewFields = "<FieldRef Name='ID'/>";
                                if (aSearch != null)
                                    anotherQuery.Query = "<Where><Contains>" + aSearch + "</Contains></Where>";
                                else
                                    anotherQuery.Query = "<Where></Where>";
                                anotherQuery.RowLimit = 0u;
                                // Always true here, since this branch runs only when
                                // aChangeIdString is set.
                                anotherQuery.DatesInUtc = aChangeIdString != null;
                                anotherQuery.ListItemCollectionPosition = null;
                                anotherQuery.ViewAttributes = query.ViewAttributes;

                                StringReader sr2 = new StringReader(BuildResourcePath(ResolveList(web, listUrl, true, false).GetItems(anotherQuery).Xml));
                                XmlTextReader xtr2 = new XmlTextReader(sr2);
                                try
                                {
                                    xtr2.WhitespaceHandling = WhitespaceHandling.Significant;
                                    xtr2.MoveToContent();
                                    if (xtr2.NodeType == XmlNodeType.Element && xtr2.IsStartElement())
                                        CopyNodesExceptPrefix(xtr2, xtw, "row");
                                }
                                finally
                                {
                                    if (xtr2 != null)
                                        xtr2.Dispose();
                                    if (sr2 != null)
                                        sr2.Dispose();
                                }
                            }
                            // Closes the root element only after both row sets are written.
                            xtw.WriteEndElement();
                        }
                    }
                    finally
                    {
                        // Disposes writer, reader and string reader in turn; eWriter keeps its
                        // text, so it is read after disposal.
                        if (xtw != null)
                            xtw.Dispose();
                        if (xtr != null)
                            xtr.Dispose();
                        if (sr != null)
                            sr.Dispose();
                    }

                    items = eWriter.ToString();
                }

                return items;

            }
            catch (Exception ex)
            {
                // Logs the SPQuery text if the query was already built, or an empty Where
                // otherwise, and rethrows the original exception.
                string query1 = "<Where></Where>";
                if(null != query)
                    query1 = query.Query;

                LogHelper.LogInfo("  GetFSObjInfo ==> params=[{0}], ex=[{1}]", query1, ex);
                throw;
            }
            finally
            {
                // Runs on success and on failure, including for a web supplied by the caller.
                SharePointUtils.DisposeWebAndSite(web);
            }

        }

        /// <summary>
        /// Returns the outer XML of a child element named Search; for the XmlDocument passed in by
        /// QueryListItemsXml that means a root element of that name. Null input or no match gives
        /// null.
        /// </summary>
        private static string SelectNodeOuterXml(XmlNode node)
        {
            if (null == node)
                return null;
            XmlNode searchNode = node.SelectSingleNode("Search");
            if (null != searchNode)
                return searchNode.OuterXml;
            return null;
        }

        /// <summary>
        /// Returns the inner text of a child element named ViewAttrs, which QueryListItemsXml uses
        /// as the folder name. Null input or no match gives null.
        /// </summary>
        private static string SelectNodeInnerText(XmlNode node)
        {
            if (null == node)
                return null;
            XmlNode viewAttrsNode = node.SelectSingleNode("ViewAttrs");
            if (null != viewAttrsNode)
                return viewAttrsNode.InnerText;
            return null;
        }

        #endregion

    }
    #endregion

  }

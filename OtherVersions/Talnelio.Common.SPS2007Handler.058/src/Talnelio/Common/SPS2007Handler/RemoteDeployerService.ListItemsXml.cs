/*
 * Handles SharePoint list work for a remote deployer: deleting a folder or item by id, creating a
 * folder or item from an XML parameter node and optionally setting more properties on it, and
 * running a list query whose result XML is reshaped before it is returned. Parameters arrive as
 * XML nodes whose child and attribute names are looked up through ResourceStrings.zm.
 * AddOrUpdateListItem uses ReadItemProperties and ShouldIncludeProperty to pick the extra
 * properties. QueryListItemsXml uses GetViewOrDefault, FindChildInnerText and FindChildOuterXml to
 * combine its arguments, the list's view and the query options into one SPQuery. The web it uses,
 * whether passed in or opened inside it, is handed to DeployerHelpers.DisposeWeb when it finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Talnelio.Common;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService
    {
        /// <summary>
        /// Reads the object type text and item id from parms and deletes from Folders when the type
        /// parses to Folder, otherwise from Items. The result is always an empty string; failures
        /// surface as exceptions.
        /// </summary>
        private static string DeleteFolderOrItem(SPList destList, XmlNode parms)
        {
            LogHelper.LogInfo(ResourceStrings.zm(58826), new object[0]);

            string ctype = string.Empty;
            XmlNode ctypeNode = parms.SelectSingleNode(ResourceStrings.zm(58530));

            if (ctypeNode != null)
            {
                LogHelper.LogInfo(ResourceStrings.zm(58804), new object[0]);
                ctype = ctypeNode.InnerText;
                LogHelper.LogInfo(ResourceStrings.zm(58777), new object[] { ctype });
            }

            // Stays -1 when parms has no id node, and that -1 is then passed to DeleteItemById.
            int SPItemId = -1;
            XmlNode spItemIdNode = parms.SelectSingleNode(ResourceStrings.zm(58521));

            if (spItemIdNode != null)
            {
                LogHelper.LogInfo(ResourceStrings.zm(58723), new object[0]);
                // int.Parse throws FormatException on non-numeric text, so nothing is deleted in
                // that case.
                SPItemId = int.Parse(spItemIdNode.InnerText);
                LogHelper.LogInfo(ResourceStrings.zm(58694), new object[] { SPItemId });
            }

            LogHelper.LogInfo(ResourceStrings.zm(58666), new object[] { SPItemId });

            // Enum.Parse is case-sensitive, and when the type node is missing ctype is empty, so
            // it throws ArgumentException before any delete happens.
            if (SPFileSystemObjectType.Folder == (SPFileSystemObjectType)Enum.Parse(typeof(SPFileSystemObjectType), ctype))
            {
                // The collection count is logged before and after the delete so the log shows
                // whether anything was removed.
                LogHelper.LogInfo(ResourceStrings.zm(59123), new object[] { destList.Folders.Count });
                destList.Folders.DeleteItemById(SPItemId);
                LogHelper.LogInfo(ResourceStrings.zm(59077), new object[] { destList.Folders.Count });
            }
            else
            {
                LogHelper.LogInfo(ResourceStrings.zm(59038), new object[] { destList.Items.Count });
                destList.Items.DeleteItemById(SPItemId);
                LogHelper.LogInfo(ResourceStrings.zm(58988), new object[] { destList.Items.Count });
            }

            LogHelper.LogInfo(ResourceStrings.zm(58941), new object[0]);

            return string.Empty;
        }


        /// <summary>
        /// Each call creates a new folder or item through Folders.Add or Items.Add; no existing
        /// item is looked up. It then optionally sets extra properties, and returns the XML of the
        /// item re-read by its UniqueId.
        /// </summary>
        private string AddOrUpdateListItem(SPList destList, XmlNode parms) {
            SPListItem newListItem = null;
            LogHelper.LogInfo(ResourceStrings.zm(58910), new object[0]);

            string ctype = string.Empty;
            XmlNode ctypeNode = parms.SelectSingleNode(ResourceStrings.zm(58530));

            if (ctypeNode != null) {
                LogHelper.LogInfo(ResourceStrings.zm(58892), new object[0]);
                ctype = ctypeNode.InnerText;
                LogHelper.LogInfo(ResourceStrings.zm(59349), new object[] { ctype });
            }
            else {
                LogHelper.LogInfo(ResourceStrings.zm(59299), new object[0]);
            }

            string @bosUrl = string.Empty;
            XmlNode spFileURLNode = parms.SelectSingleNode(ResourceStrings.zm(59249));

            if (spFileURLNode != null) {
                LogHelper.LogInfo(ResourceStrings.zm(59247), new object[0]);
                bosUrl = spFileURLNode.InnerText;
                LogHelper.LogInfo(ResourceStrings.zm(59188), new object[] { bosUrl });
            }
            else {
                LogHelper.LogInfo(ResourceStrings.zm(59138), new object[0]);
            }

            string folderUrl = GetFullUrl(destList.ParentWeb, destList.RootFolder.Url);
            // Splits a path-style name into folder and leaf. Example: "A/B/doc" gives lastSlash 3,
            // subFolderUrl "A/B" (given the zm(8628) prefix unless it already starts with it),
            // which is appended to the root folder URL, and bosUrl becomes "doc". A name with no
            // slash is created directly under the list root.
            int lastSlash = bosUrl.LastIndexOf('/');

            if (lastSlash != -1) {
                string subFolderUrl = bosUrl.Substring(0, lastSlash);

                if (!subFolderUrl.StartsWith(ResourceStrings.zm(8628))) {
                    subFolderUrl = ResourceStrings.zm(8628) + subFolderUrl;
                }

                folderUrl += subFolderUrl;
                bosUrl = bosUrl.Substring(lastSlash + 1);
            }

            // A missing type node leaves ctype empty and this parse throws ArgumentException
            // before anything is created.
            var fsObjType = (SPFileSystemObjectType)Enum.Parse(typeof(SPFileSystemObjectType), ctype);
            LogHelper.LogInfo(ResourceStrings.zm(57512), new object[] { folderUrl, fsObjType, bosUrl });

            if (fsObjType == SPFileSystemObjectType.Folder) {
                LogHelper.LogInfo(ResourceStrings.zm(57552), new object[] { destList.Folders.Count });
                newListItem = destList.Folders.Add(folderUrl, fsObjType, bosUrl);
                // The new item is saved here, before any extra properties are applied, so it
                // already exists if the property step fails.
                newListItem.Update();
                LogHelper.LogInfo(ResourceStrings.zm(57439), new object[] { destList.Folders.Count });
            }
            else {
                LogHelper.LogInfo(ResourceStrings.zm(57366), new object[] { destList.Items.Count });
                newListItem = destList.Items.Add(folderUrl, fsObjType, bosUrl);
                newListItem.Update();
                LogHelper.LogInfo(ResourceStrings.zm(57832), new object[] { destList.Items.Count });
            }

            // Extra properties are applied only when the node count exceeds 5 for a Folder or 4
            // for a File; items of any other object type skip this step.
            XmlNodeList nodeList = parms.SelectNodes(ResourceStrings.zm(58397));

            if (
                (fsObjType == SPFileSystemObjectType.Folder && nodeList.Count > 5) ||
                (fsObjType == SPFileSystemObjectType.File && nodeList.Count > 4))
            {
                // Holds only the names for which ShouldIncludeProperty returned false.
                var props = ReadItemProperties(parms);

                StringBuilder sb = new StringBuilder();
                // Each key is followed by the zm(19479) separator; the joined string is used only
                // in the log line.
                foreach (string key in props.Keys)
                {
                    sb.Append(key + ResourceStrings.zm(19479));
                }

                string propsList = sb.ToString();

                try
                {
                    LogHelper.LogInfo(ResourceStrings.zm(58373), new object[] { props.Count, propsList });
                    // Updates the item through the web URL, list ID and item ID rather than
                    // through the newListItem instance.
                    UpdateItemProperties(destList.ParentWeb.Url, destList.ID, newListItem.ID, props);
                }
                catch (Exception e)
                {
                    // When the property update fails, the freshly created item is deleted so no
                    // half-configured item remains. A failure of that delete is only logged, so
                    // the original exception is the one rethrown.
                    LogHelper.LogInfo(ResourceStrings.zm(57789),
                      new object[] { newListItem.Name, destList.RootFolder.ServerRelativeUrl, e });

                    LogHelper.LogInfo(ResourceStrings.zm(57716), new object[0]);
                    try
                    {
                        newListItem.Delete();
                    }
                    catch (Exception e2)
                    {
                        LogHelper.LogInfo(ResourceStrings.zm(57666), new object[] { e2 });
                    }

                    // A bare throw keeps the original exception and its stack trace.
                    throw;
                }
            }

            LogHelper.LogInfo(ResourceStrings.zm(57640), new object[0]);

            Guid spID = newListItem.UniqueId;

            // Re-reads the item by UniqueId so the returned XML comes from a fresh fetch rather
            // than the instance created above, which UpdateItemProperties did not go through.
            newListItem = destList.GetItemByUniqueId(spID);

            return newListItem.Xml;
        }


        /// <summary>
        /// Maps each selected node's zm(9624) attribute to its inner text as a string. A repeated
        /// name overwrites the earlier value, and a node without that attribute throws
        /// NullReferenceException.
        /// </summary>
        private static Dictionary<string, object> ReadItemProperties(XmlNode parms)
        {
            var props = new Dictionary<string, object>();
            foreach (XmlNode nodes in parms.SelectNodes(ResourceStrings.zm(58397)))
            {
                // The flag is true when ShouldIncludeProperty returns false, so the five names
                // that method matches are left out of the dictionary.
                bool notIgnoredProperty = !ShouldIncludeProperty(nodes);

                if (notIgnoredProperty)
                {
                    props[nodes.Attributes[ResourceStrings.zm(9624)].Value] = nodes.InnerText;
                }
            }

            return props;
        }


        /// <summary>
        /// Returns true when the node's name matches any of five fixed names, compared
        /// case-insensitively with string.Compare's ignoreCase flag; ReadItemProperties uses a true
        /// result to skip the node.
        /// </summary>
        private static bool ShouldIncludeProperty(XmlNode nodes)
        {
            string name = nodes.Attributes[ResourceStrings.zm(9624)].Value;

            if (
              string.Compare(ResourceStrings.zm(14000), name, true) == 0 ||
              string.Compare(ResourceStrings.zm(57611), name, true) == 0 ||
              string.Compare(ResourceStrings.zm(5309), name, true) == 0 ||
              string.Compare(ResourceStrings.zm(58097), name, true) == 0
            )
            {
                return true;
            }
            return string.Compare(ResourceStrings.zm(19803), name, true) == 0;
        }


        /// <summary>
        /// Returns the view whose Guid is given, or the list's default view when viewId is null or
        /// empty. An ArgumentException from the lookup is reported as the ViewGone SOAP error. A
        /// malformed id makes new Guid throw FormatException, which is not an ArgumentException and
        /// passes through unchanged.
        /// </summary>
        private static SPView GetViewOrDefault(SPList list, string viewId)
        {
            if (list == null)
                throw new ArgumentNullException();

            try
            {

                SPViewCollection views = list.Views;
                if (!string.IsNullOrEmpty(viewId))
                    return views[new Guid(viewId)];
                return list.DefaultView;

            }
            catch (ArgumentException)
            {
                throw SoapErrors.MakeCOMException(
                  SoapErrors.SoapErrorsEnum.ViewGone, Collection.EmptyArray<object>.Instance);
            }
        }


        /// <summary>
        /// Builds an SPQuery and returns the list items as XML. Row limit, view fields and CAML
        /// query each come from the explicit argument if non-empty, else from the chosen view, else
        /// from a new SPQuery's defaults. queryOptions can then override paging, folder, view XML
        /// and the flags below. A non-null change token switches the output to a rebuilt root
        /// element that may also carry a second result set.
        /// </summary>
        private static string QueryListItemsXml(
          string webUri, string folderUrl, string srcListSPGuid,
          string viewId, string query, string viewFields, string rowLimit,
          string getChangesSinceLocalToken, string queryOptions, string whereClause,
          SPWeb web)
        {
            SPQuery queryObj = null;

            try
            {
                bool includeMandatoryColumns = true;
                bool recurrenceOrderBy = false;
                bool expandUserField = false;
                bool datesInUtc = true;
                bool individualProperties = false;
                bool includePermissions = false;
                bool includeAttachmentUrls = false;
                bool includeAttachmentVersion = false;
                int meetingInstanceId = -2;
                SPListItemCollectionPosition position = null;
                string viewXml = null;

                if (web == null)
                {
                    // A web is opened only when the caller passed none, but the finally block
                    // disposes it in both cases.
                    web = DeployerHelpers.OpenWebByUrl(webUri);
                }

                SPList srcList = web.Lists.GetList(new Guid(srcListSPGuid), true);
                SPView spView = GetViewOrDefault(srcList, viewId);

                queryObj = new SPQuery();
                uint @limit;
                if (RemoteServiceXmlUtils.AssertNotEmpty(rowLimit))
                {
                    // Convert.ToUInt32 throws on negative or non-numeric text.
                    @limit = Convert.ToUInt32(rowLimit);
                }
                else if (spView != null)
                {
                    @limit = spView.RowLimit;
                }
                else
                {
                    @limit = queryObj.RowLimit;
                }

                string fieldsXml;
                if (RemoteServiceXmlUtils.AssertNotEmpty(viewFields))
                {
                    fieldsXml = BuildFieldsXml(viewFields, srcList);

                    // individualProperties is switched on only when viewFields carries the
                    // attribute this helper looks for.
                    if (null != RemoteServiceXmlUtils.GetElementAttrXml(viewFields, ResourceStrings.zm(46622), ResourceStrings.zm(58110)))
                    {
                        individualProperties = true;
                    }
                }
                else if (spView != null)
                {
                    fieldsXml = spView.ViewFields.SchemaXml;
                }
                else
                {
                    fieldsXml = queryObj.ViewFields;
                }

                string camlQueryStr;
                if (RemoteServiceXmlUtils.AssertNotEmpty(query))
                {
                    camlQueryStr =
                        RemoteServiceXmlUtils.GetNamedElementInnerXml(query, ResourceStrings.zm(58085));
                    // When query has no usable inner element, the view's query is used; with no
                    // view, the empty extracted value stays.
                    if (!RemoteServiceXmlUtils.AssertNotEmpty(camlQueryStr) && spView != null)
                    {
                        camlQueryStr = spView.Query;
                    }
                }
                else if (spView != null)
                {
                    camlQueryStr = spView.Query;
                }
                else
                {
                    camlQueryStr = queryObj.Query;
                }


                string modifiedStr = "";
                if (getChangesSinceLocalToken != null)
                {
                    // The stamp written later is server time minus 1 minute 30 seconds, for
                    // example 12:00:00 gives 11:58:30, in ISO 8601 form.
                    TimeSpan protectFromNow = new TimeSpan(0, 1, 30);
                    DateTime serverNow = SPUtility.GetServerNow(web);
                    modifiedStr = SPUtility.CreateISO8601DateTimeFromSystemDateTime(
                      serverNow.Subtract(protectFromNow));
                }


                if (queryOptions != null)
                {
                    var document = new XmlDocument();
                    document.LoadXml(queryOptions);

                    string nextPageToken = GetNodeAttributeValue(document);
                    if (nextPageToken != null)
                    {
                        position = new SPListItemCollectionPosition(nextPageToken);
                    }
                    // The folder from queryOptions is used only when no folderUrl argument was
                    // given.
                    if (folderUrl == null)
                    {
                        folderUrl = FindChildInnerText(document);
                    }

                    viewXml = FindChildOuterXml(document);

                    // Whatever these helpers return replaces the defaults set at the top, even for
                    // options absent from the document.
                    includeMandatoryColumns = ReadBoolChildSeven(document);

                    expandUserField = ReadBoolChildSix(document);

                    datesInUtc = ReadBoolChildFive(document);

                    meetingInstanceId = ReadIntChildValue(document);

                    recurrenceOrderBy = ReadBoolChildOne(document);

                    includePermissions = ReadBoolChildTwo(document);

                    includeAttachmentUrls = ReadBoolChildThree(document);

                    includeAttachmentVersion = ReadBoolChildFour(document);
                }

                queryObj.ViewFields = fieldsXml;
                queryObj.Query = camlQueryStr;
                queryObj.RowLimit = @limit;
                queryObj.ListItemCollectionPosition = position;
                queryObj.MeetingInstanceId = meetingInstanceId;
                queryObj.RecurrenceOrderBy = recurrenceOrderBy;
                queryObj.ExpandUserField = expandUserField;
                queryObj.DatesInUtc = datesInUtc;
                queryObj.IndividualProperties = individualProperties;
                queryObj.IncludePermissions = includePermissions;

                // Setting IncludePermissions also turns on IncludeAllUserPermissions; it is never
                // switched off here.
                if (includePermissions)
                {
                    queryObj.IncludeAllUserPermissions = true;
                }

                queryObj.IncludeAttachmentUrls = includeAttachmentUrls;
                queryObj.IncludeAttachmentVersion = includeAttachmentVersion;

                // View XML from queryOptions takes precedence over the chosen view's schema.
                if (viewXml == null)
                {
                    if (spView != null)
                    {
                        viewXml = spView.SchemaXml;
                    }
                }

                if (viewXml != null)
                {
                    StringBuilder vaSb = new StringBuilder();
                    // ViewAttributes is set from the copied start tag only when the copy helper
                    // reports success.
                    if (RemoteServiceXmlUtils.CopyXmlElementStartTag2Writer(
                      new XmlTextWriter(new StringWriter(vaSb)), viewXml, false))
                    {
                        queryObj.ViewAttributes = vaSb.ToString();
                    }
                }

                queryObj.IncludeMandatoryColumns = includeMandatoryColumns;

                if (folderUrl != null)
                {
                    queryObj.Folder = web.GetFolder(folderUrl);
                }

                string resultsStr = srcList.GetItems(queryObj).Xml;

                // Without a change token the result is reshaped by three helpers in turn and
                // returned directly.
                if (getChangesSinceLocalToken == null)
                {
                    resultsStr = RemoveEnclosingElement(resultsStr, ResourceStrings.zm(58095));
                    resultsStr = BuildTrimmedPath(resultsStr);
                    resultsStr = ResolveContentTypeNames(srcList, resultsStr);
                    return resultsStr;
                }

                // With a change token the output keeps the result's root element and attributes
                // and adds the zm(58068) attribute holding the adjusted server time. The prefixed
                // child nodes are copied next, and rows from a second query may be appended before
                // the root is closed.
                StringBuilder outputWriter = new StringBuilder();
                using (StringReader inputStrReader = new StringReader(BuildTrimmedPath(resultsStr)))
                {
                    using (XmlTextReader reader = new XmlTextReader(inputStrReader))
                    {
                        using (XmlTextWriter writer = new XmlTextWriter(new StringWriter(outputWriter)))
                        {
                            reader.WhitespaceHandling = WhitespaceHandling.Significant;
                            reader.MoveToContent();

                            if (reader.NodeType == XmlNodeType.Element && reader.IsStartElement())
                            {
                                writer.WriteStartElement(reader.Name);

                                writer.WriteAttributes(reader, true);
                                writer.WriteAttributeString(ResourceStrings.zm(58068), modifiedStr);
                                CopyNodesWithPrefix(reader, writer, ResourceStrings.zm(58050));

                                // DateTime.Parse uses the current culture; a token without an
                                // offset has an unspecified kind, so ToUniversalTime treats it as
                                // local time.
                                var changeTime = DateTime.Parse(getChangesSinceLocalToken);
                                DateTime changeTimeUTC = changeTime.ToUniversalTime();

                                // The second query runs only when the list reports a deletion
                                // later than the token time.
                                if (srcList.LastItemDeletedDate > changeTimeUTC)
                                {
                                    SPQuery deletedQuery = new SPQuery {
                                        ViewFields = ResourceStrings.zm(58048),
                                    };
                                    if (whereClause != null) {
                                        // The caller's whereClause is wrapped in two fixed
                                        // fragments; without it a fixed query is used.
                                        deletedQuery.Query = ResourceStrings.zm(58043) + whereClause + ResourceStrings.zm(58019);
                                    }
                                    else {
                                        deletedQuery.Query = ResourceStrings.zm(7110);
                                    }

                                    deletedQuery.RowLimit = 0;
                                    // Always true here, because this branch is only reached with a
                                    // non-null token.
                                    deletedQuery.DatesInUtc = getChangesSinceLocalToken != null;
                                    deletedQuery.ListItemCollectionPosition = null;
                                    // Reuses the main query's ViewAttributes so both result sets
                                    // come from the same view scope.
                                    deletedQuery.ViewAttributes = queryObj.ViewAttributes;
                                    using (StringReader deletedReader = new StringReader(
                                        BuildTrimmedPath(
                                          ResolveList(web, srcListSPGuid, true, false).GetItems(deletedQuery).Xml))
                                    )
                                    {
                                        using (var reader2 = new XmlTextReader(deletedReader))
                                        {
                                            reader2.WhitespaceHandling = WhitespaceHandling.Significant;
                                            reader2.MoveToContent();
                                            if (reader2.NodeType == XmlNodeType.Element && reader2.IsStartElement())
                                            {
                                                CopyNodesWithPrefix(reader2, writer, ResourceStrings.zm(58050));
                                            }
                                        }
                                    }
                                }
                                // Closes the single root, so both result sets share one element.
                                writer.WriteEndElement();
                            }
                        }
                    }
                }
                string xmlstring = outputWriter.ToString();
                return xmlstring;
            }
            catch (Exception exception)
            {
                // Falls back to a fixed text when the query object was not yet built, so the log
                // line always has a value.
                string qString = ResourceStrings.zm(57969);
                if (queryObj != null)
                {
                    qString = queryObj.Query;
                }

                LogHelper.LogInfo(ResourceStrings.zm(57977), new object[] { qString, exception });
                throw;
            }
            finally
            {
                // Runs on success and on failure alike, so the web must not be used after this
                // method returns.
                DeployerHelpers.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Returns the outer XML of the first node matching the zm(57941) path under the given
        /// node, or null when either is missing; the result serves as view XML.
        /// </summary>
        private static string FindChildOuterXml(XmlNode nodes)
        {
            if (nodes == null)
            {
                return null;
            }

            XmlNode nodeWeb = nodes.SelectSingleNode(ResourceStrings.zm(57941));
            if (nodeWeb != null)
            {
                return nodeWeb.OuterXml;
            }

            return null;
        }

        /// <summary>
        /// Same pattern as FindChildOuterXml but returns the inner text of the zm(57930) match,
        /// which serves as the folder URL.
        /// </summary>
        private static string FindChildInnerText(XmlNode nodes)
        {
            if (nodes == null)
            {
                return null;
            }

            XmlNode nodeWeb = nodes.SelectSingleNode(ResourceStrings.zm(57930));
            if (nodeWeb != null)
            {
                return nodeWeb.InnerText;
            }

            return null;
        }

    }

}

/*
 * Moves SharePoint list content through the client object model. One path streams a chosen version
 * of a document back to the caller. The other rebuilds an item on a target list one version at a
 * time. AddListItemVersions checks attachments against the first web application's size and
 * extension limits, creates the item from the first version's metadata, and replays each later
 * version through UpdateListItemProperties. That method writes the field values and then calls
 * UpdateSystemProps to restore author, editor, dates and, for documents, approval status. A static
 * helper separately rewrites managed metadata and people fields on an existing item, and it
 * reports failure by returning false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using HtmlAgilityPack;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using Microsoft.Practices.EnterpriseLibrary.Caching.Expirations;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Publishing;
using Microsoft.SharePoint.Client.Taxonomy;
using Talnelio.Common.Branding;
using Talnelio.Common.PnPCoreHandler;
using Talnelio.Common.SPHandlerBase;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.O365.SandboxedContracts;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;
using Talnelio.SP2013Online.Utils;
using ListItem = Talnelio.Common.SPS2003Handler.ListItem;

namespace Talnelio.Common.SP2013OnlineHandler
{
    public partial class SP2013RemoteContentsManager : SPSContentsManager, ISPRemoteContentsManager
    {
        /// <summary>
        /// This method downloads a specific version of a document from specified SPSite
        /// </summary>
        /// <param name="downloadRequest">The DownloadDocumentRequest that has downloads information about the document to be downloaded</param>
        /// <returns>DownloadDocumentResponse</returns>
        public DownloadDocumentResponse DownloadDocumentVersion(DownloadDocumentRequest downloadRequest)
        {
            var downloadResponse = new DownloadDocumentResponse();
            try
            {
                // The list and item are only addressed by the request's ids here, so a wrong id
                // surfaces as an exception from the query below.
                var clientContext = Admin.GetAuthenticatedClientContext(downloadRequest.WebUrl);
                var spList = clientContext.Web.Lists.GetById(downloadRequest.ListId);
                var listItem = spList.GetItemById(downloadRequest.ItemId);

                clientContext.Load(listItem, i => i.File, i => i.File.ServerRelativeUrl, i => i.File.UIVersion,
                    i => i.File.Versions);
                clientContext.ExecuteQueryWithIncrementalRetry();

                string fileVersionUrl = string.Empty;

                // The Versions collection holds the file's earlier versions. The first entry whose
                // ID equals the requested VersionId wins.
                foreach (FileVersion version in listItem.File.Versions)
                {
                    if (version.ID == downloadRequest.VersionId)
                    {
                        fileVersionUrl = downloadRequest.WebUrl.TrimEnd(StringSplits.Slash) + "/" + version.Url;
                        break;
                    }
                }

                // When no earlier version matched, the request may name the current version. Its
                // UIVersion is compared with the same VersionId, and on a match the live file's
                // URL is used instead of a history URL.
                if (string.IsNullOrEmpty(fileVersionUrl) && listItem.File.UIVersion == downloadRequest.VersionId)
                {
                    var webUrl = new Uri(downloadRequest.WebUrl);
                    string rootUrl = webUrl.GetLeftPart(UriPartial.Authority);
                    fileVersionUrl = rootUrl + listItem.File.ServerRelativeUrl;
                }

                if (string.IsNullOrEmpty(fileVersionUrl))
                {
                    throw new SPRemoteHandlerException(
                        "Failed getting version {0} of item Id {1} in list (ID:{2}) from the site '{3}'",
                        downloadRequest.VersionId, downloadRequest.ItemId, downloadRequest.ListId,
                        downloadRequest.WebUrl);
                }

                // The open stream is handed to the caller inside the response, and its Length is
                // read from it directly.
                Stream remoteFileStream = O365WebUtils.DownloadData(fileVersionUrl);

                downloadResponse.Length = remoteFileStream.Length;
                downloadResponse.RemoteFileStream = remoteFileStream;
            }
            catch (Exception ex)
            {
                // Every failure, including an unmatched version, is logged under the
                // SPRemoteHandler category and rethrown, so no partly filled response is returned.
                Log.WriteLine(
                    "SPRemoteHandler", "Failed in DownloadDocumentVersion.", ex);
                throw ex;
            }
            return downloadResponse;
        }
        /// <summary>
        /// This method adds new list item to a list into SharePoint with all its version
        /// </summary>
        /// <param name="newItemRequest">The AddListItemsRequest</param>
        /// <returns>AddListItemResponse</returns>
        public AddListItemResponse AddListItemVersions(AddListItemsRequest newItemRequest)
        {
            AddListItemResponse response = new AddListItemResponse();
            try
            {
                // The license check runs before any SharePoint work. Its completion is recorded at
                // the end only when every version has been written, and an exception anywhere in
                // between skips that record.
                CheckIfActionCanBePerformed(newItemRequest.LicenseActionDetails);
                Microsoft.SharePoint.Client.ListItem currentItem = null;
                string latestItemUrl = null;
                // The request's numeric object type is cast directly onto the client
                // FileSystemObjectType enumeration, so both must use the same values.
                Microsoft.SharePoint.Client.FileSystemObjectType ObjectType = (Microsoft.SharePoint.Client.FileSystemObjectType)newItemRequest.ObjectType;
                MSOList spList = SharePointApiHandler.ReadList(newItemRequest.SiteUrl, newItemRequest.ListId.ToString());

                var virtualServer = GetVirtualServers().FirstOrDefault();
                // MaxFilePostSize is in megabytes and is converted to bytes with long arithmetic.
                // A limit of 250 gives 262,144,000 bytes, and the L suffixes keep large limits
                // from overflowing int. Only the first virtual server returned is consulted.
                long maxFilePostSize = virtualServer.Value.MaxFilePostSize * 1024L * 1024L;
                var blockedFileExtensions = virtualServer.Value.BlockedFileExtensions;

                foreach (var attachment in newItemRequest.AttachmentCollection)
                {
                    // When IgnoreProblematicAttachments is set, neither check runs, and the flag
                    // is passed on to AddSPListItem with the attachments.
                    if (!newItemRequest.IgnoreProblematicAttachments)
                    {
                        var fileSize = attachment.BinaryData.Length;
                        if (fileSize > maxFilePostSize)
                        {
                            throw new SPRemoteHandlerException(
                                "File size ({0}b) exceeded the maximum size ({1}b) set in the Web Application",
                                fileSize, maxFilePostSize);
                        }

                        // Path.GetExtension keeps the leading dot, so "report.EXE" yields ".EXE".
                        // It matches a blocked entry, ignoring case, only if that entry also
                        // carries the dot.
                        string extension = Path.GetExtension(attachment.Name);
                        if (blockedFileExtensions != null)
                        {
                            foreach (string blockedExtension in blockedFileExtensions)
                            {
                                if (string.Compare(blockedExtension, extension, true) == 0)
                                {
                                    throw new SPRemoteHandlerException("Blocked Extension attachment found");
                                }
                            }
                        }
                    }
                }

                // This check comes after the attachment loop, so oversize or blocked attachments
                // are reported even when the list cannot be read.
                if (spList == null)
                {
                    throw new SPRemoteHandlerException("Failed to read the list (ID:{0}) from the site '{1}'",
                        newItemRequest.ListId, newItemRequest.SiteUrl);
                }

                var mdVersions = newItemRequest.VersionsMetadata;
                // Without versioning on the target list, only the last metadata entry is kept.
                // With three versions supplied, index 2 alone is written, producing one
                // ItemMetadata.
                if (!spList.EnableVersioning && mdVersions.Count > 1)
                {
                    mdVersions = new List<ItemMetadata>(1) { newItemRequest.VersionsMetadata[newItemRequest.VersionsMetadata.Count - 1] };
                }

                response.ItemVersionsMetadata = new List<ItemMetadata>(mdVersions.Count);
                bool reCommitProperties = false;

                for (int idx = 0; idx < mdVersions.Count; idx++)
                {
                    var mdVersion = mdVersions[idx];
                    ItemMetadata itemMetadata = null;
                    // With DontUpdateExistingItem, a new item is created even when ItemId is
                    // positive. Otherwise a positive ItemId sends the first version down the
                    // update path below.
                    if (idx == 0)
                    {
                        if (mdVersion.ItemId <= 0 ||
                            Options.OptionHandleExistingItem == HandleExistingItem.DontUpdateExistingItem)
                        {
                            currentItem = AddSPListItem(spList, newItemRequest.ParentFolderUrl,
                                newItemRequest.ParentId, newItemRequest.ItemName,
                                ObjectType, mdVersion.Properties, newItemRequest.AttachmentCollection,
                                newItemRequest.IgnoreProblematicAttachments, 
                                Options.OptionUseLinkResolverService, out reCommitProperties);

                            latestItemUrl = currentItem["FileRef"] as string;

                            Uri clientSiteUri = new Uri(newItemRequest.SiteUrl);
                            if (latestItemUrl != null)
                            {
                                latestItemUrl = new Uri(new Uri(clientSiteUri.GetLeftPart(UriPartial.Authority)),
                                    latestItemUrl).ToString();
                            }

                            string uiVersionString = currentItem["_UIVersionString"] as string;
                            // The created item's field values become the dictionary returned to
                            // the caller. EncodedAbsUrl is added from latestItemUrl only when the
                            // conversion did not produce it.
                            Dictionary<string, object> itemVersionProperties =
                                DERemoteUtilityInternal.ConvertSPFieldValuesForDeployer(currentItem, spList, this.SPType);
                            if (!itemVersionProperties.ContainsKey("EncodedAbsUrl"))
                            {
                                itemVersionProperties.Add("EncodedAbsUrl", latestItemUrl);
                            }

                            itemMetadata = new ItemMetadata(currentItem.Id, latestItemUrl,
                                uiVersionString, 0, itemVersionProperties);
                            response.ReCommitProperties = reCommitProperties;
                            response.ItemVersionsMetadata.Add(itemMetadata);
                            // Skips the update path and the append at the end of the loop, so the
                            // created version is added exactly once.
                            continue;
                        }
                    }

                    try
                    {
                        // Reached for the first version when an existing item is reused. The item
                        // is fetched by that version's ItemId and then kept in currentItem for all
                        // later versions.
                        if (currentItem == null)
                        {
                            var clientContext = Admin.GetAuthenticatedClientContext(spList.ParentSiteUrl);
                            var _list = clientContext.Web.Lists.GetById(spList.ID);
                            var _item = _list.GetItemById(mdVersion.ItemId);
                            // Load errors here are swallowed, so this step does not stop the loop
                            // when the list or item cannot be found.
                            try
                            {
                                clientContext.Load(_list);
                                clientContext.ExecuteQueryWithIncrementalRetry();
                                clientContext.Load(_item);
                                clientContext.Load(_item, x => x.Id, x => x.File.ListItemAllFields);
                                clientContext.ExecuteQueryWithIncrementalRetry();
                            }
                            catch
                            {

                            }
                            currentItem = _item;
                        }

                        // Later versions are applied to the same item with no source item and
                        // overWrite false. This means UpdateSystemProps receives no document URL
                        // and skips its approval-status step.
                        var item = UpdateListItemProperties(spList, null, currentItem, ObjectType, mdVersion.Properties, Options.OptionUseLinkResolverService, 
                            overWrite: false);
                        var uiVersionString = item["_UIVersionString"] as string;
                        var itemVersionProperties = DERemoteUtilityInternal.ConvertSPFieldValuesForDeployer(item, spList, this.SPType);

                        // This is only filled when no item was created in this call. Unlike the
                        // created case, it holds the server-relative FileRef, not an absolute URL.
                        if (string.IsNullOrEmpty(latestItemUrl))
                        {
                            latestItemUrl = item["FileRef"] as string;
                        }
                        if (!itemVersionProperties.ContainsKey("EncodedAbsUrl"))
                        {
                            itemVersionProperties.Add("EncodedAbsUrl", latestItemUrl);
                        }

                        itemMetadata = new ItemMetadata(item.Id, latestItemUrl,
                            uiVersionString, 0, itemVersionProperties);
                    }
                    catch
                    {
                        throw;
                    }
                    // The single response flag is reassigned on each pass. It holds the value
                    // captured at creation, or false when the item was only updated.
                    response.ReCommitProperties = reCommitProperties;
                    response.ItemVersionsMetadata.Add(itemMetadata);
                }

                UpdateLicenseActionWasComplete(newItemRequest.LicenseActionDetails);
            }
            catch (Exception ex)
            {
                LogWriteLine("Failed to add ListItem.", ex);
                throw ex;
            }
            return response;
        }
        /// <summary>
        /// Parses "_ModerationStatus" by name or number into TSPModerationStatusType. A missing key
        /// returns -1, which callers treat as not supplied. A value that fails to parse yields the
        /// enum's zero value, 0, because Enum.TryParse leaves the default.
        /// </summary>
        private int GetModerationStatus(Dictionary<string, object> properties)
        {
            object value;
            if (properties.TryGetValue("_ModerationStatus", out value))
            {
                TSPModerationStatusType moderationStatus;
                Enum.TryParse(value.ToString(), out moderationStatus);
                return (int)moderationStatus;
            }
            return -1;
        }
        /// <summary>
        /// Rewrites managed metadata and people fields on listItem from destItem's properties. Any
        /// exception, including a SpsId that int.Parse rejects or a failed query, is swallowed and
        /// reported as false.
        /// </summary>
        private static bool UpdateUserPropertyValues(ClientContext clientContext, ListItem destItem, Microsoft.SharePoint.Client.ListItem listItem, Dictionary<string, object> properties, MSOSPUserCollection users)
        {
            try
            {
                PropertyCollection propsCopy = new PropertyCollection(destItem.Properties.Select(t => (Property)t.Clone()));
                // The first dictionary is keyed by DisplayName plus "_0" and feeds matching Note
                // fields. The second is keyed by OrigName and holds the strings finally written.
                // In both, the first property with a given key wins.
                Dictionary<string, object> managedMetadataPropertyLookup = new Dictionary<string, object>();
                Dictionary<string, string> multiFieldProperyLookup = new Dictionary<string, string>();
                bool userPropertyFound = false;

                foreach (Property prop in propsCopy)
                {
                    object propValue = prop.Value;

                    if (prop.IsManagedMetadata)
                    {
                        if (prop.Type == Talnelio.Common.SPS2003Handler.PropertyType.Lookup)
                        {
                            // A term is accepted only when '|' appears after the first character,
                            // as in "label|id". ";*" separators become ";#", and a bare term gets
                            // a "-1;#" prefix, so "Finance|1a" becomes "-1;#Finance|1a".
                            if (!propValue.ToString().Equals(String.Empty) && propValue.ToString().IndexOf('|') > 0)
                            {
                                if (propValue.ToString().IndexOf(";*") >= 0)
                                {
                                    propValue = propValue.ToString().Replace(";*", ";#");
                                }

                                else if (propValue.ToString().IndexOf(";#") < 0)
                                {
                                    propValue = "-1;#" + propValue;
                                }

                                if (!managedMetadataPropertyLookup.ContainsKey(prop.DisplayName + "_0"))
                                {
                                    managedMetadataPropertyLookup.Add(prop.DisplayName + "_0", propValue);
                                }
                                if (!multiFieldProperyLookup.ContainsKey(prop.OrigName))
                                {
                                    multiFieldProperyLookup.Add(prop.OrigName, propValue.ToString());
                                }
                            }
                            else if (prop.DefaultValue.ToString().IndexOf('|') > 0)
                            {
                                // Without a usable value, the field's default is taken if it has
                                // the same "label|id" form. Otherwise nothing is recorded for this
                                // property.
                                propValue = prop.DefaultValue;
                                if (!managedMetadataPropertyLookup.ContainsKey(prop.DisplayName + "_0"))
                                {
                                    managedMetadataPropertyLookup.Add(prop.DisplayName + "_0", propValue);
                                }
                                if (!multiFieldProperyLookup.ContainsKey(prop.OrigName))
                                {
                                    multiFieldProperyLookup.Add(prop.OrigName, propValue.ToString());
                                }
                            }
                        }
                        else if (prop.Type == Talnelio.Common.SPS2003Handler.PropertyType.LookupMulti)
                        {
                            // Terms are each prefixed with "-1;#" and joined with ";#", so ["A|1",
                            // "B|2"] gives "-1;#A|1;#-1;#B|2". Entries lacking '|' fall back to
                            // the default value, appended unchanged.
                            StringBuilder builder = new StringBuilder();
                            if (propValue.ToString() != null && !propValue.ToString().Equals(String.Empty))
                            {
                                if (propValue is string[])
                                {
                                    foreach (string lookupEntry in (propValue as string[]))
                                    {
                                        if (!lookupEntry.Equals(String.Empty) && lookupEntry.IndexOf('|') > 0)
                                        {
                                            builder.Append("-1;#" + lookupEntry);
                                            builder.Append(";#");
                                        }
                                        else if (prop.DefaultValue.ToString().IndexOf('|') > 0)
                                        {
                                            builder.Append(prop.DefaultValue);
                                            builder.Append(";#");
                                        }
                                    }
                                }
                                else if (!String.IsNullOrEmpty(propValue.ToString()) && propValue.ToString().IndexOf('|') > 0)
                                {
                                    builder.Append("-1;#" + propValue);
                                    builder.Append(";#");
                                }
                                else if (prop.DefaultValue.ToString().IndexOf('|') > 0)
                                {
                                    builder.Append(prop.DefaultValue);
                                    builder.Append(";#");
                                }
                                // TrimEnd strips every trailing ';' and '#'. When no entry
                                // qualified, the empty result is still recorded.
                                propValue = builder.ToString().TrimEnd(';', '#');

                                if (!managedMetadataPropertyLookup.ContainsKey(prop.DisplayName + "_0"))
                                {
                                    managedMetadataPropertyLookup.Add(prop.DisplayName + "_0", propValue);
                                }
                                if (!multiFieldProperyLookup.ContainsKey(prop.OrigName))
                                {
                                    multiFieldProperyLookup.Add(prop.OrigName, propValue.ToString());
                                }
                            }
                        }
                    }
                    else if (prop.Type == Talnelio.Common.SPS2003Handler.PropertyType.Note && managedMetadataPropertyLookup.ContainsKey(prop.DisplayName))
                    {
                        // Matches only when a Note property's DisplayName equals another managed
                        // metadata property's DisplayName followed by "_0". That property must
                        // appear earlier in the collection.
                        propValue = managedMetadataPropertyLookup[prop.DisplayName];
                        if (!multiFieldProperyLookup.ContainsKey(prop.OrigName))
                        {
                            multiFieldProperyLookup.Add(prop.OrigName, propValue.ToString());
                        }
                    }

                    //People and group placeholders
                    if (prop.Type == Talnelio.Common.SPS2003Handler.PropertyType.User && prop.Value is String)
                    {
                        // User values are matched by login name. The user's SpsId must parse as an
                        // integer and becomes the lookup id, and unmatched names leave the field
                        // untouched.
                        MSOSPUser matchingUser = users.FindSPUserByLoginName(prop.Value as string);
                        if (matchingUser != null)
                        {
                            var userValue = new FieldUserValue() { LookupId = int.Parse(matchingUser.SpsId) };
                            listItem[prop.OrigName] = userValue;
                            userPropertyFound = true;
                        }
                    }
                }

                // Nothing is written unless at least one user field matched. Without such a match,
                // the managed metadata values collected above are discarded too.
                if (userPropertyFound)
                {
                    if (multiFieldProperyLookup.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> kvp in multiFieldProperyLookup)
                        {
                            listItem[kvp.Key] = kvp.Value;
                        }
                    }

                    // The change is sent by the query below, which also reloads listItem.
                    ClientContextHandler.UpdateItem(listItem, false);

                    clientContext.Load(listItem);
                    clientContext.ExecuteQueryWithIncrementalRetry();
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Restores author, editor, created and modified values and, for moderated documents, the
        /// approval status of one item. defaultModerationStatus applies when properties carry none.
        /// It returns the CSOM update's result, and modifiedDate receives the converted modified
        /// time string.
        /// </summary>
        private bool UpdateSystemProps(string webUrl, MSOList spList, int docId, string docUrl,
            Dictionary<string, object> properties, bool incrementVersion, int defaultModerationStatus, bool overWrite, out string modifiedDate)
        {
            Microsoft.SharePoint.Client.ContentType contentType = null;
            var moderationStatus = -1;
            string defaultContentType = string.Empty;
            MSOSPUser authorUser = null;
            MSOSPUser editorUser = null;
            DateTime? oTimeCreated = null;
            DateTime? oTimeLastModified = null;
            Dictionary<string, string> userFieldValues = new Dictionary<string, string>();
            // The ref arguments start from the defaults above, -1 and empty or null, and
            // SearchSystemFields fills them from properties and spList.
            DERemoteUtilityInternal.SearchSystemFields(spList, properties, ref contentType, ref moderationStatus,
                ref defaultContentType, ref authorUser, ref editorUser, ref oTimeLastModified, ref oTimeCreated, ref userFieldValues);
            if (moderationStatus == -1)
            {
                moderationStatus = defaultModerationStatus;
            }

            var clientContext = Admin.GetAuthenticatedClientContext(webUrl);
            var list = clientContext.Web.Lists.GetById(spList.ID);
            // list.Update is only queued here and reaches the server with the query that loads the
            // list flags below.
            if (Options.OptionHandleExistingItem == HandleExistingItem.MakeANewVersionOfAnExistingPage)
            {
                list.EnableVersioning = true;
                list.EnableMinorVersions = true;
                list.Update();
            }
            
            Microsoft.SharePoint.Client.ListItem listItem = null;
            bool isItem = false;
            // A non-empty docUrl marks a document whose File is loaded. Otherwise the plain item
            // is loaded and isItem is passed on as true.
            if (!string.IsNullOrEmpty(docUrl))
            {
                listItem = list.GetItemById(docId);
                clientContext.Load(listItem.File);
            }
            else
            {
                listItem = list.GetItemById(docId);
                clientContext.Load(listItem);
                isItem = true;
            }

            clientContext.Load(list, l => l.EnableMinorVersions, l => l.EnableModeration);
            clientContext.ExecuteQueryWithIncrementalRetry();

            Guid webid = Guid.Empty;
            string siteUrl = null;
            O365WebUtils.GetWebIdSiteCollectionSiteUrl(webUrl, out webid, out siteUrl);

            string oModifiedByLoginName = string.Empty;
            string oCreatedByLoginName = string.Empty;

            // Users are named by login name when IsOnPremiseAsOnline is set, otherwise by SID,
            // with "S-1-0-0" replaced by the system account. A missing author leaves the name
            // empty, while a missing editor falls back to the system account.
            if (authorUser != null)
            {
                if (this.IsOnPremiseAsOnline)
                {
                    oCreatedByLoginName = authorUser.LoginName;
                }
                else
                {
                    oCreatedByLoginName = authorUser.Sid;
                    if (string.Compare(oCreatedByLoginName, "S-1-0-0", true) == 0)
                    {
                        oCreatedByLoginName = "Sharepoint\\system";
                    }
                }
            }
            if (editorUser != null)
            {
                if (this.IsOnPremiseAsOnline)
                {
                    oModifiedByLoginName = editorUser.LoginName;
                }
                else
                {
                    oModifiedByLoginName = editorUser.Sid;
                    if (string.Compare(oModifiedByLoginName, "S-1-0-0", true) == 0)
                    {
                        oModifiedByLoginName = "Sharepoint\\system";
                    }
                }
            }
            else
            {
                oModifiedByLoginName = "Sharepoint\\system";
            }
            if (!string.IsNullOrEmpty(docUrl))
            {
                LogWriteLine(LogLevel.DebugAdvanced, "Content type property is not associate with this document: {0}", docUrl);
            }

            // If the time-zone query below throws, both strings stay empty and the failure is only
            // logged.
            modifiedDate = string.Empty;
            string timeCreated = string.Empty;

            try
            {
                var webSite = clientContext.Web;
                clientContext.Load(webSite, w => w.Title);

                clientContext.Load(webSite, b => b.RegionalSettings.TimeZone);
                clientContext.ExecuteQueryWithIncrementalRetry();

                // -1 ticks marks a missing time. Stored ticks are rebuilt as UTC and converted by
                // ToSpDateTime to a string in the web's regional time zone.
                var sourceTimeCreated = oTimeCreated.HasValue ? oTimeCreated.Value.Ticks : -1;
                var sourceTimeModified = oTimeLastModified.HasValue ? oTimeLastModified.Value.Ticks : -1;

                if (sourceTimeCreated != -1)
                {
                    var targetTimeCreated = DateTime.SpecifyKind(new DateTime(sourceTimeCreated), DateTimeKind.Utc).ToSpDateTime(webSite.RegionalSettings.TimeZone);
                  
                    clientContext.ExecuteQueryWithIncrementalRetry();
                    timeCreated = targetTimeCreated;
                }
                else
                {
                    // A missing created time becomes null. A missing modified time falls back to
                    // this process's local clock, formatted with the current culture.
                    timeCreated = null;
                }
                if (sourceTimeModified != -1)
                {
                    var targetTimeModified = DateTime.SpecifyKind(new DateTime(sourceTimeModified), DateTimeKind.Utc).ToSpDateTime(webSite.RegionalSettings.TimeZone);
                  
                    clientContext.ExecuteQueryWithIncrementalRetry();
                    modifiedDate = targetTimeModified;
                }
                else
                {
                    LogWriteLine(LogLevel.DebugAdvanced, "Setting modified date to current system date");
                    modifiedDate = DateTime.Now.ToString();
                }
            }
            catch (Exception ex)
            {
                LogWriteLine("Failed to get regional setting of target server", ex);
            }


            var updated = false;

            if (!string.IsNullOrEmpty(docUrl))
            {
                // Documents are updated through the file's ListItemAllFields with the file's
                // checkout state, while plain items pass CheckOutType.None.
                UpdateSystemPropertyCSOM(clientContext,listItem.File.ListItemAllFields, oCreatedByLoginName, oModifiedByLoginName, timeCreated,
                    modifiedDate, isItem, overWrite, list.EnableMinorVersions, moderationStatus, defaultContentType,
                    listItem.File.CheckOutType, out updated);
            }
            else
            {
                UpdateSystemPropertyCSOM(clientContext, listItem, oCreatedByLoginName, oModifiedByLoginName, timeCreated,
                    modifiedDate, isItem, overWrite, list.EnableMinorVersions, moderationStatus, defaultContentType,
                    CheckOutType.None, out updated);
            }

            // A failed update is only logged. The approval step still runs, and false is returned.
            if (!updated)
            {
                LogWriteLine(LogLevel.DebugAdvanced, "Failed to update the document properties using CSOM");
            }

            List<ListItemFormUpdateValue> fieldValues = new List<ListItemFormUpdateValue>();
            // This block runs only for documents in a list that the cached spList reports as
            // moderated, and only with OptionPreserveApprovalStatus set.
            if (spList.EnableModeration && !string.IsNullOrEmpty(docUrl) && Options.OptionPreserveApprovalStatus)
            {
                if (list.EnableMinorVersions)
                {
                    // With minor versions enabled, the file is published first, with
                    // defaultContentType as the publish comment.
                    listItem.File.Publish(defaultContentType);
                    clientContext.ExecuteQueryWithIncrementalRetry();
                }
                
                ListItemFormUpdateValue modByFormUpdateValue = new ListItemFormUpdateValue();
                Microsoft.SharePoint.Client.User modifiedByUser = null;
                try
                {
                    //try setting modifiedBy independently
                    try
                    {
                        // If EnsureUser fails, the error is logged, Editor is not set, and
                        // fieldValues stays empty, so only the modified date is sent.
                        modifiedByUser = clientContext.Web.EnsureUser(oModifiedByLoginName);
                        clientContext.Load(modifiedByUser);
                        clientContext.ExecuteQueryWithIncrementalRetry();

                        listItem["Editor"] = modifiedByUser.Id;
                        if (modifiedByUser != null)
                        {
                            modByFormUpdateValue = new ListItemFormUpdateValue()
                            {
                                FieldName = "Modified_x0020_By",
                                FieldValue = modifiedByUser.Id.ToString(),
                            };
                        }
                        fieldValues = new List<ListItemFormUpdateValue>() { modByFormUpdateValue };
                    }
                    catch (Exception ex)
                    {
                        LogWriteLine("Failed to set modified by property while setting moderataion status", ex);
                    }

                    if (!string.IsNullOrEmpty(modifiedDate))
                    {
                        // Convert.ToDateTime parses with the current culture, so modifiedDate must
                        // be in a format it accepts. The value is sent in round-trip "O" format.
                        var convertedModifiedDate = Convert.ToDateTime(modifiedDate);
                        listItem["Modified"] = convertedModifiedDate;
                        var listModifiedByFormUpdateValue = new ListItemFormUpdateValue()
                        {
                            FieldName = "Last_x0020_Modified",
                            FieldValue = convertedModifiedDate.ToString("O")
                        };
                        fieldValues.Add(listModifiedByFormUpdateValue);
                    }

                    // Editor and modified date are committed in one validated update. The
                    // moderation status follows as a second, separate update.
                    ClientContextHandler.ValidateUpdateListItem(listItem, fieldValues, true, string.Empty);

                    clientContext.ExecuteQueryWithIncrementalRetry();

                    // -1 means neither properties nor defaultModerationStatus supplied a status,
                    // so the item keeps its current one. Otherwise the number is sent as text, so
                    // 2 becomes "2".
                    if (moderationStatus != -1)
                    {
                        LogWriteLine("Setting ModerationStatus of item");

                        var moderationStatusUpdateValue = new ListItemFormUpdateValue()
                        {
                            FieldName = "_ModerationStatus",
                            FieldValue = moderationStatus.ToString()
                        };

                        fieldValues = new List<ListItemFormUpdateValue>() { moderationStatusUpdateValue };
                        ClientContextHandler.ValidateUpdateListItem(listItem, fieldValues, true, string.Empty);
                        clientContext.ExecuteQueryWithIncrementalRetry();
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the editor step, failures here are rethrown and abort the caller.
                    LogWriteLine("Failed to update the moderation status.", ex);
                    throw;
                }
            }
            return updated;
        }

        /// <summary>
        /// This method will update item properties
        /// </summary>
        /// <param name="spList">ListObject of associated list</param>
        /// <param name="sourceItem">Source item the properties come from, or null</param>
        /// <param name="spItem">SPListItem to update properties</param>
        /// <param name="itemType">FileSystemObjectType of item to update</param>
        /// <param name="properties">Property values of item to update</param>
        /// <param name="uselinkresolverservice">Whether the link resolver service is used</param>
        /// <param name="overWrite">Whether existing values are overwritten</param>
        /// <returns>The updated list item</returns>

        internal Microsoft.SharePoint.Client.ListItem UpdateListItemProperties(MSOList spList, Item sourceItem, Microsoft.SharePoint.Client.ListItem spItem, Microsoft.SharePoint.Client.FileSystemObjectType itemType, Dictionary<string, object> properties, bool uselinkresolverservice, bool overWrite)
        {
            // Discussion boards take a separate path that receives neither the source item nor the
            // link resolver setting.
            if (DERemoteUtilityInternal.IsDiscussionBoardList(spList))
            {
                return UpdateDiscussionItemProperties(spList, spItem, itemType, properties, overWrite, false, true);
            }

            ClientRuntimeContext clientContext = spItem.Context;
            string metaInfo = null;
            // MetaInfo comes only from a source item. A value that fails conversion leaves
            // metaInfo null.
            if (sourceItem != null && sourceItem.Properties.GetPropertyByName("MetaInfo") != null)
            {
                try
                {
                    metaInfo = Convert.ToString(sourceItem.Properties.GetPropertyByName("MetaInfo").Value);
                }
                catch (Exception ex)
                {
                }
            }

            // For files from a source item, PromotionDemotion runs on the target list once per
            // source list. Setting ParserDisabled true stops later items of that list from
            // repeating it.
            if (sourceItem != null && itemType == Microsoft.SharePoint.Client.FileSystemObjectType.File)
            {
                if (!sourceItem.List.ParserDisabled.HasValue || sourceItem.List.ParserDisabled == false)
                {

                    ClientContextHandler.PromotionDemotion(clientContext, spItem.ParentList, true);
                    sourceItem.List.ParserDisabled = true;
                }
            }

            string webUrl = spList.ParentSiteUrl;
            string defaultContentType = string.Empty;
            // The item, its Id and its ParentList are fetched in one round trip, since Id and
            // ParentList.BaseType are read below.
            clientContext.Load(spItem);
            clientContext.Load(spItem, item => item.Id);
            clientContext.Load(spItem, it => it.ParentList);
            clientContext.ExecuteQueryWithIncrementalRetry();
            
            bool isRetryCommitItem;
            // The source item's retry flag goes in, and the result is stored back on it for later
            // calls. Without a source item, the flag starts false and the result is dropped.
            UpdateItemProperties(spList, spItem, clientContext, properties, webUrl, itemType, metaInfo, true, overWrite, out isRetryCommitItem, sourceItem != null ? sourceItem.IsRetryCommitItem : false);
            if (sourceItem != null)
            {
                sourceItem.IsRetryCommitItem = isRetryCommitItem;
            }

            string sourceDocUrl = string.Empty;
            // A document URL is passed only for source files in a document library. Every other
            // case, including all calls from AddListItemVersions, takes UpdateSystemProps' item
            // path.
            if (sourceItem != null && itemType == Microsoft.SharePoint.Client.FileSystemObjectType.File && spItem.ParentList.BaseType == BaseType.DocumentLibrary)
            {
                sourceDocUrl = sourceItem.Url;
            }
            
            // UpdateSystemProps always receives false for overWrite here. The modified-date string
            // it returns lands in defaultContentType, and a false result is logged rather than
            // thrown.
            if (!UpdateSystemProps(webUrl, spList, spItem.Id, sourceDocUrl, properties, false, GetModerationStatus(properties), false, out defaultContentType))
            {
                LogWriteLine("Failed to update System Properties of '{0}'", spItem.DisplayName);
            }

            // The same spItem object is returned, and callers read _UIVersionString and FileRef
            // from it.
            return spItem;
        }
    }
}

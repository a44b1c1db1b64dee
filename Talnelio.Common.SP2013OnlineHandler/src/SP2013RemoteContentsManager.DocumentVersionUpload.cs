/*
 * Uploads one document version from an upload request into a SharePoint list through a CSOM client
 * context and reports what landed on the server. The request is validated, the existing target is
 * deleted or checked out, and the stream is written to a temporary file that can be edited before
 * it is sent. Pages that match the page rules are created or reused as list items; every other
 * file goes through ClientContextHandler.UploadDocUsingClientContext followed by
 * UpdateItemProperties. System properties, welcome page, navigation, title and enterprise keywords
 * are then updated on the item, and the item is reloaded to build the response. The temporary file
 * and the forceCommit flag are shared across these steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Web;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.MSOHandler;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007LicenseService;
using Microsoft.SharePoint.Client;
using Talnelio.SP2013Online.Utils;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client.Publishing;
using Microsoft.SharePoint.Client.Taxonomy;

namespace Talnelio.Common.SP2013OnlineHandler
{
    public partial class SP2013RemoteContentsManager : SPSContentsManager, ISPRemoteContentsManager
    {
        /// <summary>
        /// Returns the new item's id, absolute file URL, UI version label, size and converted field
        /// values; any exception is logged, the temporary file is removed and the exception is
        /// rethrown.
        /// </summary>
        public AddListItemResponse UploadDocumentVersion(SPList destinationList, UploadDocumentRequest uploadMessage)
        {
            // Set through the out parameter of UpdatePageProperties or UpdateItemProperties,
            // whichever branch runs, and returned as ReCommitProperties; it stays false when
            // neither sets it.
            bool forceCommit = false;
            // Kept outside the try block so the catch handler can remove the temporary file; while
            // it is still empty, File.Exists returns false and nothing is deleted.
            string filePath = String.Empty;
            try
            {
                // Called first, before any validation or remote call, so a license check happens
                // ahead of any change on the server.
                CheckIfActionCanBePerformed(uploadMessage.LicenseActionDetails);

                LogWriteLine("Starting the Upload process of File with URL '{0}'", uploadMessage.Metadata.ItemUrl);

                if (string.IsNullOrEmpty(uploadMessage.WebUrl) || !uploadMessage.WebUrl.StartsWith("HTTP", true, System.Globalization.CultureInfo.InvariantCulture))
                {
                    throw new SPRemoteHandlerException("Invalid web url '{0}'", uploadMessage.WebUrl ?? "<NULL>");
                }

                if (uploadMessage.ListId == Guid.Empty)
                {
                    throw new SPRemoteHandlerException("Invalid list ID - ID must not be empty");
                }

                // The list metadata read here drives the later decisions: ForceCheckout,
                // ServerTemplate, the multi-value field list and the property conversions.
                MSOList originalMsoList = SharePointApiHandler.ReadList(uploadMessage.WebUrl, uploadMessage.ListId.ToString());

                string fileUrl = uploadMessage.Metadata.ItemUrl;

                // These default network credentials are only used for the checkout below; every
                // other call goes through the authenticated client context.
                WebUtils wUtils = new WebUtils(CredentialCache.DefaultNetworkCredentials, null);

                ClientContext clientContext = Admin.GetAuthenticatedClientContext(uploadMessage.WebUrl);

                // With Overwrite, the existing file is deleted instead of checked out. Any
                // failure, such as a missing file, is only logged so the upload can still go
                // ahead.
                if (uploadMessage.Overwrite)
                {
                    LogWriteLine("Overwrite = TRUE - Trying to Delete the Item before uploading.");
                    try
                    {
                        var uri = new Uri(fileUrl);
                        var serverRelativeUrl = fileUrl.Split(new string[] { "//" + uri.Authority }, StringSplitOptions.None)[1];

                        var web = clientContext.Web;
                        clientContext.Load(web);
                        clientContext.ExecuteQueryWithIncrementalRetry();
                        var existingFile = web.GetFileByServerRelativeUrl(serverRelativeUrl);
                        clientContext.Load(existingFile);
                        existingFile.DeleteObject();
                        clientContext.ExecuteQueryWithIncrementalRetry();
                        LogWriteLine("Item removed successfully.");
                    }
                    catch (Exception ex)
                    {
                        LogWriteLine(ex.Message);
                    }
                }
                else
                {
                    // When the list requires checkout, the file is checked out before the new
                    // version is sent; a failed checkout, for example because the file does not
                    // exist yet, is only logged.
                    if (originalMsoList.ForceCheckout)
                    {
                        try
                        {
                            wUtils.CheckoutDocument(fileUrl);
                        }
                        catch (Exception ex)
                        {
                            LogWriteLine("Error on attempt to check out the file", ex);
                        }
                    }
                }

                // GetTempFileName creates an empty file to reserve a unique name; that file is
                // deleted so SaveStreamToFile writes a new file at the same path.
                filePath = Path.GetTempFileName();
                if (System.IO.File.Exists(filePath))
                {
                    System.IO.File.Delete(filePath);
                }

                Utils.SaveStreamToFile(uploadMessage.BinaryStream, filePath);

                // Office 2007 files can carry document properties for multi-user or multi-lookup
                // fields. When the list has such fields and TzDso2007.IsOK accepts the file, those
                // properties are removed from the temporary copy before upload.
                var multiUserFields = DERemoteUtilityInternal.GetListofMultiUserAndMultiLookupFields(originalMsoList);
                if ((multiUserFields.Count > 0) && TzDso2007.IsOK(filePath))
                {
                    Log.WriteLine("Office2007UpdateMetadata", "Updating metadata properties of file {0}: Target url: {1}", uploadMessage.Metadata.ItemUrl, fileUrl);


                    TzDso2007.RemoveOffice2007ConflictingProps(filePath, multiUserFields);
                }

                // For XML form libraries the file is parsed as XML; a parse failure is logged and
                // the upload continues with the unchanged file.
                if (originalMsoList.ServerTemplate == MSOHandler.SPListTemplateType.XMLForm)
                {
                    try
                    {
                        var doc = new System.Xml.XmlDocument();
                        doc.Load(filePath);
                        
                        object ctObj;
                        if (uploadMessage.Metadata.Properties.TryGetValue("ContentType", out ctObj))
                        {
                            string contentType = ctObj.ToString();
                            Log.WriteLine(SPSRemoteUtils.MANAGERLOG, "Failed to fix the InfoPath form template reference for the item '{0}' of Content Type '{1}'", fileUrl, contentType);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(SPSRemoteUtils.MANAGERLOG, "The XMLForm document is not in XML format", ex);
                    }
                }

                // Int32.MinValue marks "no item yet" until one of the two upload branches sets it
                // through an out parameter or from the loaded item.
                int uploadedStartListItemID = Int32.MinValue;
                long itemSize = 0;

                bool isPublishingPage = false;
                bool isWikiPage = false;
                bool isCanvasPage = false;
                bool isAspxFile = fileUrl.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase);

                string sourceEcmType = string.Empty;
                Microsoft.SharePoint.Client.File file = null;

                // Runs only while the SPList's ParserDisabled flag is null or false. It calls
                // PromotionDemotion with true for the destination list, then sets the flag so
                // later uploads through the same SPList object skip this round-trip.
                if (destinationList.ParserDisabled == null || destinationList.ParserDisabled == false)
                {
                    Web tmpWeb = clientContext.Web;
                    List destinationClientList = tmpWeb.Lists.GetById(uploadMessage.ListId);
                    ClientContextHandler.PromotionDemotion(clientContext, destinationClientList, true);
                    destinationList.ParserDisabled = true;
                }

                // Page kinds are only detected for .aspx files. A non-null PublishingPageLayout
                // marks a publishing page, and a non-empty wiki field marks a wiki page.
                if (fileUrl.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase))
                {
                    if (uploadMessage.Metadata.Properties.TryGetValue("PublishingPageLayout", out object val) && val != null)
                        isPublishingPage = true;

                    if (uploadMessage.Metadata.Properties.TryGetValue(Talnelio.Common.SPS2007Handler.Constants.WikiField, out object wikival) && wikival != null && wikival.ToString() != String.Empty)
                        isWikiPage = true;

                    // Important ->  Set Content Type from "Client Side Page" to "Site Page" 
                    if (uploadMessage.Metadata.Properties.TryGetValue(Talnelio.Common.SPS2007Handler.Constants.CanvasContent, out object canvasval) && canvasval != null && canvasval.ToString() != String.Empty)
                    {
                        isCanvasPage = true;

                        // This writes into the request's own property dictionary, so every later
                        // step, including UpdatePageProperties, sees "Site Page" as the content
                        // type.
                        uploadMessage.Metadata.Properties["ContentType"] = "Site Page";
                    }
                }

                // currently handling this only for aspx files
                if (isAspxFile && uploadMessage.Metadata.Properties.TryGetValue("{DFC8691F-2432-4741-B780-3CAE3235A612}", out object ecmval))
                {
                    // The value of the GUID-keyed property is turned into a source ECM type name,
                    // which the third condition below compares with "SPS2003".
                    sourceEcmType = DERemoteUtilityInternal.GetSourceEcmType(Convert.ToString(ecmval));
                }

                // The page path is taken when any of these hold: a non-publishing .aspx file in a
                // web page library; a wiki, canvas or publishing page (publishing only when
                // OptionIsTargetOnPremiseAsOnline is off) in a list whose server template is 850;
                // or an .aspx file from an SPS2003 source outside a home page library.
                if ((!isPublishingPage && isAspxFile && originalMsoList.ServerTemplate == MSOHandler.SPListTemplateType.WebPageLibrary) ||
                    ((isWikiPage || isCanvasPage || (isPublishingPage && !Options.OptionIsTargetOnPremiseAsOnline)) && Int32.TryParse(originalMsoList.ServerTemplate.ToString(), out int serverTemplateInt) && serverTemplateInt == 850) ||
                    (originalMsoList.ServerTemplate != MSOHandler.SPListTemplateType.HomePageLibrary && isAspxFile && (string.Compare(sourceEcmType, "SPS2003", true) == 0)))
                {
                    List destinationClientList = clientContext.Web.Lists.GetById(uploadMessage.ListId);
                    var serverRelativeUrl = new Uri(fileUrl).AbsolutePath;
                    // AbsolutePath keeps percent escapes, so "/sites/a/My%20Page.aspx" becomes
                    // "/sites/a/My Page.aspx" before the file lookup.
                    serverRelativeUrl = Uri.UnescapeDataString(serverRelativeUrl);

                    file = clientContext.Web.GetFileByServerRelativeUrl(serverRelativeUrl);
                    clientContext.Load(file, f => f.Exists);
                    clientContext.ExecuteQueryWithIncrementalRetry();

                    Microsoft.SharePoint.Client.ListItem lItem = null;

                    bool isCreatedNewFile = false;
                    // A missing file is created as an empty page; the uploaded stream is not sent
                    // on this path. Page content comes from the properties applied by
                    // UpdatePageProperties.
                    if (!file.Exists)
                    {
                        if (isPublishingPage)
                        {
                            Microsoft.SharePoint.Client.Site spSiteObj = clientContext.Site;
                            clientContext.Load(spSiteObj, s => s.ServerRelativeUrl);
                            clientContext.ExecuteQuery();
                            String serverRelativeSiteUrl = spSiteObj.ServerRelativeUrl;
                            // Publishing pages always use the EnterpriseWiki.aspx layout from the
                            // master page catalog under the site collection's server-relative URL;
                            // TrimEnd avoids a double slash when that URL is "/".
                            Microsoft.SharePoint.Client.File fp = clientContext.Site.RootWeb.GetFileByServerRelativeUrl(serverRelativeSiteUrl.TrimEnd('/') + "/_catalogs/masterpage/EnterpriseWiki.aspx");
                            Microsoft.SharePoint.Client.ListItem fpItem = fp.ListItemAllFields;

                            // The page name is the last path segment, e.g. "Home.aspx" from
                            // "/sites/a/Pages/Home.aspx".
                            lItem = PublishingWeb.GetPublishingWeb(clientContext, clientContext.Web).AddPublishingPage(
                                new PublishingPageInformation
                                {
                                    Name = serverRelativeUrl.Substring(serverRelativeUrl.LastIndexOf('/') + 1),
                                    PageLayoutListItem = fpItem
                                }).ListItem;

                            lItem.Update();
                        }
                        else
                        {
                            // The template is chosen in order: a source item titled exactly "Basic
                            // Page" gives a standard page, a canvas page gives a client-side page,
                            // and anything else gives a wiki page.
                            if (uploadMessage.SourceItemTitle != null && (uploadMessage.SourceItemTitle.Equals("Basic Page")))
                                file = destinationClientList.RootFolder.Files.AddTemplateFile(serverRelativeUrl, TemplateFileType.StandardPage);
                            else if (isCanvasPage)
                                file = destinationClientList.RootFolder.Files.AddTemplateFile(serverRelativeUrl, TemplateFileType.ClientSidePage);
                            else
                                file = destinationClientList.RootFolder.Files.AddTemplateFile(serverRelativeUrl, TemplateFileType.WikiPage);

                            // Only this branch sets isCreatedNewFile; newly added publishing pages
                            // leave it false.
                            isCreatedNewFile = true;
                            lItem = file.ListItemAllFields;
                        }
                    }
                    else
                    {
                        lItem = file.ListItemAllFields;
                    }

                    // The item, its Id and its parent list are loaded in one round-trip so the Id
                    // is available for the system property update and the final reload.
                    clientContext.Load(lItem);
                    clientContext.Load(lItem, li => li.Id);
                    clientContext.Load(lItem.ParentList);
                    clientContext.ExecuteQueryWithIncrementalRetry();

                    uploadedStartListItemID = lItem.Id;

                    uploadMessage.Metadata.Properties.TryGetValue("{DFC8691F-2432-4741-B780-3CAE3235A612}", out object val);

                    // UpdatePageProperties gets the raw GUID-keyed value and the new-file and
                    // canvas flags, and it decides forceCommit for this path.
                    UpdatePageProperties(val, uploadMessage.Metadata.Properties, lItem, clientContext, originalMsoList, isCreatedNewFile, isCanvasPage, out forceCommit);
                }
                else
                {
                    //Build the SPListItem
                    Talnelio.Common.SPS2003Handler.ListItem listItem = new Talnelio.Common.SPS2003Handler.ListItem(uploadMessage.Metadata.ItemId.ToString(), uploadMessage.Metadata.ItemUrl, uploadMessage.Metadata.ItemId.ToString(), originalMsoList, PropertyCollectionFromItemMetaData.CreateFromItemMetaData(uploadMessage.Metadata, originalMsoList));  // ID column is not used anymore, so use the item id instead
                    // The check-in comment and version number from the metadata travel with the
                    // list item into the CSOM upload.
                    listItem.VersionComments = uploadMessage.Metadata.CheckInComment;
                    listItem.Version = uploadMessage.Metadata.VersionNumber;


                    // On this path the source ECM type is read again for any file type, not only
                    // for .aspx files as above.
                    if (uploadMessage.Metadata.Properties.TryGetValue("{DFC8691F-2432-4741-B780-3CAE3235A612}", out object val))
                    {
                        sourceEcmType = DERemoteUtilityInternal.GetSourceEcmType(Convert.ToString(val));
                    }

                    //  Log the start time
                    Stopwatch sw = new Stopwatch();
                    sw.Start();

                    LogWriteLine("File Upload using CSOM started for file: " + fileUrl);
                    // The file name is the last URL segment; "Link to a Document" items get ".url"
                    // appended, so ".../Spec.docx" becomes "Spec.docx.url".
                    string originalFileName = listItem.Url.Substring(listItem.Url.LastIndexOf('/') + 1) + (((uploadMessage.Metadata.Properties.ContainsKey("ContentType") && uploadMessage.Metadata.Properties["ContentType"].ToString() == "Link to a Document") ? ".url" : string.Empty));
                    // Performs the actual upload of the temporary file and returns the created
                    // item, setting uploadedStartListItemID and itemSize through out parameters.
                    Microsoft.SharePoint.Client.ListItem newListItem = ClientContextHandler.UploadDocUsingClientContext(filePath, clientContext, originalMsoList, uploadMessage, sourceEcmType, listItem, out uploadedStartListItemID, out itemSize, originalFileName);

                    //  Log the end time
                    sw.Stop();
                    LogWriteLine("File Upload completed for file: " + fileUrl + " Time Elapsed: " + sw.Elapsed.ToString());

                    // Delete the Temp File
                    try
                    {
                        // Once the upload has returned, the temporary copy is no longer needed; a
                        // failed delete is only written to the debug log.
                        if (!string.IsNullOrEmpty(filePath) && System.IO.File.Exists(filePath))
                        {
                            System.IO.File.Delete(filePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.DebugWrite("SPRemoteContentsManager.Streaming", ex, "Failed to delete temporary file: {0}", filePath);
                    }

                    // Properties are only applied when the upload returned an item, and
                    // PropertiesUpdatedCount counts only those cases.
                    if (newListItem != null)
                    {
                        //  Log the start time
                        sw.Reset();
                        sw.Start();
                        LogWriteLine("Updating properties of file: " + fileUrl);
                        // ToDictionary throws if two properties share a name; the outer catch
                        // would then report it as an upload failure.
                        UpdateItemProperties(originalMsoList, newListItem, clientContext, listItem.Properties.ToDictionary(s => s.Name, d => d.Value), originalMsoList.ParentSiteUrl, FileSystemObjectType.File, null, true, true, out forceCommit);

                        //  Log the end time
                        sw.Stop();
                        LogWriteLine("Updating properties completed for file: " + fileUrl + ". Time Elapsed: " + sw.Elapsed.ToString());
                        Options.PropertiesUpdatedCount++;
                    }
                }

                string sourceItemModifiedDT = string.Empty;
                // Update System props
                if (!UpdateSystemProps(uploadMessage.WebUrl, originalMsoList, uploadedStartListItemID, fileUrl,
                                        uploadMessage.Metadata.Properties, false, GetModerationStatus(uploadMessage.Metadata.Properties), false, out sourceItemModifiedDT))
                {
                    LogWriteLine("Failed to update System Properties. Ignoring this error for now.");
                }

                if (uploadMessage.Metadata.IsWelcomePage)
                {
                    string[] segments = new Uri(fileUrl).Segments;
                    string fileNameWithPath = (segments[segments.Length - 2] + segments[segments.Length - 1]).TrimStart('/');

                    // Make this page as default page
                    try
                    {
                        // Failure to set the welcome page is logged and does not stop the
                        // navigation update or the upload.
                        Microsoft.SharePoint.Client.Folder rootFolder = clientContext.Web.RootFolder;
                        clientContext.Load(rootFolder);
                        rootFolder.WelcomePage = fileNameWithPath;
                        rootFolder.Update();
                        clientContext.ExecuteQueryWithIncrementalRetry();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Error,
                                      "SPRemoteContentManager.Streaming",
                                      "Failed to set home page {0}",
                                      new Uri(fileUrl).AbsolutePath.TrimStart('/'),
                                      ex);
                    }

                    // Update TopNavBar Link
                    try
                    {
                        NavigationNodeCollection navBarNodes = clientContext.Web.Navigation.TopNavigationBar;
                        clientContext.Load(navBarNodes);
                        clientContext.ExecuteQueryWithIncrementalRetry();

                        // Only the first "Home" node (case-insensitive) is deleted, and a new
                        // "Home" node pointing to the welcome page is added; both changes are sent
                        // in a single ExecuteQuery.
                        if (navBarNodes.Any(x => string.Compare(x.Title, "Home", true) == 0))
                        {
                            navBarNodes.Where(x => string.Compare(x.Title, "Home", true) == 0).First().DeleteObject();
                            NavigationNodeCreationInformation navBarNode = new NavigationNodeCreationInformation();
                            navBarNode.Title = "Home";
                            navBarNode.Url = fileNameWithPath;
                            navBarNodes.Add(navBarNode);
                            clientContext.ExecuteQueryWithIncrementalRetry();
                        }
                        else
                        {
                            Log.WriteLine(LogLevel.Error,
                                      "SPRemoteContentManager.Streaming",
                                      "The Top Navigation of site {0} doesn't contain Navigation Link to 'Home'.",
                                      new Uri(fileUrl).AbsolutePath.TrimStart('/'));
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Error,
                                      "SPRemoteContentManager.Streaming",
                                      "Failed updating top navigation (Home) '{0}'",
                                      new Uri(fileUrl).AbsolutePath.TrimStart('/'),
                                      ex);
                    }
                }

                // The item is reloaded after the earlier updates so FieldValues reflects the
                // server state, including a Title that the upload may have taken from the document
                // itself.
                Microsoft.SharePoint.Client.ListItem item = clientContext.Web.Lists.GetById(uploadMessage.ListId).GetItemById(uploadedStartListItemID);
                clientContext.Load(item);
                clientContext.Load(item.ParentList.Fields);
                clientContext.Load(item.ParentList.ContentTypes);
                clientContext.ExecuteQueryWithIncrementalRetry();

                // Fixed the Title
                object itemTitle = null;
                object propertyTitle = null;
                try
                {
                    // Lists can expose the title as "Title0" rather than "Title"; both sides fall
                    // back the same way, and Convert.ToString turns a missing value into an empty
                    // string so the comparisons below do not see null.
                    if (item.FieldValues.ContainsKey("Title"))
                    {
                        itemTitle = item.FieldValues["Title"];
                    }
                    else if (item.FieldValues.ContainsKey("Title0"))
                    {
                        itemTitle = item.FieldValues["Title0"];
                    }
                    if (uploadMessage.Metadata.Properties.ContainsKey("Title"))
                    {
                        uploadMessage.Metadata.Properties.TryGetValue("Title", out propertyTitle);
                    }
                    else if (uploadMessage.Metadata.Properties.ContainsKey("Title0"))
                    {
                        uploadMessage.Metadata.Properties.TryGetValue("Title0", out propertyTitle);
                    }

                    itemTitle = Convert.ToString(itemTitle);
                    propertyTitle = Convert.ToString(propertyTitle);
                    var updateTaxKeywordsFlag = false;
                    var extensionName = Path.GetExtension(fileUrl);
                    // Only extensions listed in SP2013Constants.MicrosoftOfficeFileExtensions are
                    // handled, compared without case, so ".DOCX" matches ".docx".
                    bool isMicrosoftOfficeDocument = SP2013Constants.MicrosoftOfficeFileExtensions.Any(ext => ext.Equals(extensionName, StringComparison.InvariantCultureIgnoreCase));
                    uploadMessage.Metadata.Properties.TryGetValue("Editor", out object editor);


                    //Fixed the TaxKeyword for Office document.
                    if (isMicrosoftOfficeDocument && (uploadMessage.Metadata.Properties.ContainsKey("TaxKeyword")))
                    {
                        LogWriteLine("Updating TaxKeyword for Office Document");
                        uploadMessage.Metadata.Properties.TryGetValue("TaxKeyword", out object taxKeywordPropertyValue);

                        if (taxKeywordPropertyValue != null)
                        {
                            List list = clientContext.Web.Lists.GetById(uploadMessage.ListId);
                            Microsoft.SharePoint.Client.ListItem listItem = list.GetItemById(uploadedStartListItemID);
                            clientContext.Load(listItem);
                            clientContext.ExecuteQueryWithIncrementalRetry();

                            // Only string array keyword values are applied. Any other type leaves
                            // updateTaxKeywordsFlag false, and the title-only update below runs
                            // instead.
                            if (taxKeywordPropertyValue is string[])
                            {
                                string[] taxKeyword = taxKeywordPropertyValue as string[];
                                // The keyword timestamp uses the source modified time returned by
                                // UpdateSystemProps, else Created_x0020_Date when it is a
                                // DateTime, else the current time.
                                DateTime keywordsModifiedDT = !string.IsNullOrEmpty(sourceItemModifiedDT) ? Convert.ToDateTime(sourceItemModifiedDT) : (uploadMessage.Metadata.Properties.TryGetValue("Created_x0020_Date", out object createdDT) && createdDT is DateTime) ? (DateTime)createdDT : DateTime.Now;
                                // When the server title differs from the source title (ignoring
                                // case), the source title is written together with the keywords;
                                // otherwise an empty title is passed.
                                if (isMicrosoftOfficeDocument && String.Compare(itemTitle.ToString(), propertyTitle.ToString(), true) != 0)
                                {
                                    // update title in metadata when title is modified in office document
                                    UpdateItemEnterpriseKeywordsField(clientContext, list, "TaxKeyword", taxKeyword.ToArray(), listItem, editor.ToString(), propertyTitle.ToString(), keywordsModifiedDT);
                                }
                                else
                                {
                                    UpdateItemEnterpriseKeywordsField(clientContext, list, "TaxKeyword", taxKeyword.ToArray(), listItem, editor.ToString(), string.Empty, keywordsModifiedDT);
                                }
                                updateTaxKeywordsFlag = true;
                            }
                        }
                    }

                    // Runs when keywords were not written. If the titles differ, the same helper
                    // is called with an empty keyword array so that only the title is set, with
                    // the same editor and timestamp rules.
                    if (!updateTaxKeywordsFlag)
                    {
                        if (isMicrosoftOfficeDocument && String.Compare(itemTitle.ToString(), propertyTitle.ToString(), true) != 0)
                        {
                            // update Title field
                            LogWriteLine("Updating Title Only for Office Document");
                            List list = clientContext.Web.Lists.GetById(originalMsoList.ID);
                            Microsoft.SharePoint.Client.ListItem listItem = list.GetItemById(uploadedStartListItemID);
                            clientContext.Load(listItem);
                            clientContext.ExecuteQueryWithIncrementalRetry();

                            DateTime modifiedDateTime = DateTime.Now;
                            if (!string.IsNullOrEmpty(sourceItemModifiedDT))
                            {
                                modifiedDateTime = Convert.ToDateTime(sourceItemModifiedDT);
                            }
                            else
                            {
                                object sourceItemCreatedDateTime = null;
                                uploadMessage.Metadata.Properties.TryGetValue("Created_x0020_Date", out sourceItemCreatedDateTime);
                                modifiedDateTime = (DateTime)sourceItemCreatedDateTime;
                            }
                            UpdateItemEnterpriseKeywordsField(clientContext, list, "TaxKeyword", new string[] { }, listItem, editor.ToString(), propertyTitle.ToString(), modifiedDateTime);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Title and keyword failures are logged and swallowed, so the response is
                    // still built from whatever the item holds.
                    LogWriteLine("Failed to update taxword or title", ex);
                }

                // A second reload picks up the title and keyword changes before FileRef, the
                // version label and the field values are read.
                item = clientContext.Web.Lists.GetById(uploadMessage.ListId).GetItemById(uploadedStartListItemID);
                clientContext.Load(item);
                clientContext.Load(item.ParentList.Fields);
                clientContext.ExecuteQueryWithIncrementalRetry();

                string uploadFileServerRelURL = item["FileRef"] as string;

                Uri webUri = new Uri(uploadMessage.WebUrl);

                if (null != uploadFileServerRelURL)
                {
                    uploadFileServerRelURL = new Uri(new Uri(webUri.GetLeftPart(UriPartial.Authority)), uploadFileServerRelURL).ToString();
                }
                // "0" stands in when the item has no UI version string.
                string uploadFileVersion = item["_UIVersionString"] as string ?? "0";


                Dictionary<string, object> uploadedProps = DERemoteUtilityInternal.ConvertSPFieldValuesForDeployer(item, originalMsoList, base.SPType);

                // The response carries exactly one ItemMetadata entry, built from the same id,
                // URL, version and size as the response itself.
                AddListItemResponse response = new AddListItemResponse(uploadedStartListItemID, uploadFileServerRelURL, uploadFileVersion, itemSize);

                response.ItemVersionsMetadata = new List<ItemMetadata>() { new ItemMetadata(uploadedStartListItemID, uploadFileServerRelURL, uploadFileVersion, itemSize, uploadedProps) };
                response.ReCommitProperties = forceCommit;

                // Reached only when every step above succeeded; an exception skips it and goes to
                // the catch handler.
                UpdateLicenseActionWasComplete(uploadMessage.LicenseActionDetails);

                return response;
            }
            catch (Exception ex)
            {
                LogWriteLine("Failed to upload document", ex);

                // Removes the temporary file on failure, including on the page path, which does
                // not delete it on success; the exception is then rethrown to the caller.
                if (System.IO.File.Exists(filePath))
                {
                    System.IO.File.Delete(filePath);
                }

                throw ex;
            }
        }

    }
}

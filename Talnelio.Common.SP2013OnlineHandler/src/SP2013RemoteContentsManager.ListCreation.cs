/*
 * Creates lists on a remote SharePoint site and supports item, property and language handling for
 * that site. CreateList runs its steps in a fixed order: it creates or finds the list, reads the
 * list XML back by GUID, copies server values onto the SPList, then handles content types, fields,
 * views and advanced settings. Each finished step sets a bit in the caller's ErrorInfo.ErrorCode,
 * and the list GUID is stored in ErrorXmlData, so calling again with the same ErrorInfo skips
 * steps that already ran. The other members fetch files, work out languages from the custom
 * template XML, commit item versions in batches under one license check, read item permissions in
 * parallel, and build list-field XML.
 */
using System;
using System.Runtime.CompilerServices;
using Talnelio.Common.SPS2003Handler;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.ServiceModel;
using System.Web;
using System.Data;

using System.Security.Principal;
using System.Security.Cryptography;

using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007LicenseService;
using Talnelio.Common.PnPCoreHandler;
using Item = Talnelio.Common.SPS2003Handler.Item;
using JetBrains.Annotations;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Site = Talnelio.Common.SPS2003Handler.Site;
using Talnelio.SP2013Online.Utils;
using static Talnelio.Common.ExecutionReport.ExecutionReport;

namespace Talnelio.Common.SP2013OnlineHandler
{
    public partial class SP2013RemoteContentsManager : SPSContentsManager, ISPRemoteContentsManager
    {
        #region Public Functions

        /// <summary>
        /// Implements the GetRemoteFile method of the ISPRemoteContentsManagerClass interface.
        /// </summary>
        public override byte[] GetRemoteFile([NotNull] string remoteFileName)
        {
            try
            {
                return GetCompressedFile(remoteFileName);
            }
            catch (Exception ex)
            {
                // The file name is logged, or "<NULL>" in its place, before the same exception is
                // thrown again to the caller.
                Log.WriteLine(LogLevel.Error, "Failed to get remote File '{0}'", remoteFileName ?? "<NULL>", ex);
                throw ex;
            }
        }

        #endregion

        #region Protected Overridden Functions

        protected override string GetAndUpdateServerDomainDetails(string ip)
        {
            // This and CheckConnectivityToAd always throw NotImplementedException, so any
            // base-class path that calls them fails at once.
            throw new NotImplementedException("GetAndUpdateServerDomainDetails not implemented");
        }

        protected override bool CheckConnectivityToAd(string spsServerDomainName, System.Net.NetworkCredential credential)
        {
            throw new NotImplementedException("CheckConnectivityToAd not implemented");
        }

        protected override SPList CreateList(SPList listToCreate, bool retrieveExisting,
            ErrorInfo priorErrorInfo, Dictionary<string, string> mappedCTsName, List<SPContentTypeData> sourceListCTs, List<SPContentTypeData> mappedCTObject)
        {
            // Only the last URL segment is kept. For example, "/sites/a/Lists/Tasks" gives
            // "Tasks". If the URL has no slash, LastIndexOf returns -1, the start index becomes 0
            // and the whole URL is kept.
            string listUrl;
            GetListContentTypesRequest cTsRequest = null;

            //Make sure errorInfo is not null
            if (priorErrorInfo == null)
                priorErrorInfo = new ErrorInfo();

            try
            {
                LogER("Creating new List '{0}'", listToCreate.Url);

                // The creation block runs only when no progress bits are set. A positive code
                // means an earlier call already created the list, so the block is skipped and the
                // GUID is taken from ErrorXmlData further down.
                if (priorErrorInfo.ErrorCode <= 0)
                {
                    XmlNode listXml = null;

                    listUrl = listToCreate.Url.Substring(listToCreate.Url.LastIndexOf('/') + 1);

                    bool listExist = false;

                    //Checking if the list is exist and creating the list

                    if (retrieveExisting)
                        try
                        {
                            // The check by name runs only when retrieveExisting is set. Any
                            // exception, whether logged here or caught by the outer catch, counts
                            // as "not found", so creation is attempted.
                            try
                            {
                                listExist = SharePointApiHandler.IsListExist(listToCreate.ParentSite.Url, listToCreate.Name);
                            }
                            catch (Exception ex)
                            {
                                SPSContentsManager.LogWriteLine(LogLevel.Warn, "Failed to find list with Url '{0}'.",
                                    listToCreate.Url, ex);
                                listExist = false;
                            }
                        }
                        catch
                        {
                            listExist = false;
                        }
                    if (!listExist)
                    {
                        // A list with no match by name can still clash by URL segment. Throwing
                        // here happens before the CreatedListInSharePoint bit is set, so the outer
                        // catch does not delete anything.
                        if (ClientContextHandler.IsListExist(listToCreate.ParentSite.Url, listUrl))
                            throw new Exception($" A list with url '{listToCreate.Url}' already exists in this site. Try reloading the site if the list is not loaded in deployer.");
                        #region try create list

                        //Create List
                        try
                        {
                            // These four template numbers go straight to the feature-based call,
                            // with the FeatureId. Every other template goes through
                            // ConcreteAddList, which also takes the license details and the
                            // description.
                            if (listToCreate.ServerTemplate == 433 ||
                                listToCreate.ServerTemplate == 2100 ||
                                listToCreate.ServerTemplate == 851 ||
                                listToCreate.ServerTemplate == 432
                                )
                            {
                                listXml = ConcreteAddListFromFeatrure(listToCreate.ParentSite.Url, listUrl, listToCreate.FeatureId, listToCreate.ServerTemplate, listToCreate.EnableQuickLaunch);
                            }
                            else
                            {
                                listXml = ConcreteAddList(LicenseActionDetails, listToCreate.ParentSite.Url, listUrl, listToCreate.Description,
                                    listToCreate.ServerTemplate, listToCreate.EnableQuickLaunch);
                            }
                        }
                        catch (Exception ex)
                        {
                            // If either creation call throws, the feature-based call is tried once
                            // more. A second failure goes to the outer catch, where the progress
                            // bit is still unset, so nothing is deleted.
                            SPSContentsManagerBase.LogWriteLine("Failed to create list with 'AddList' method, Re-Trying with AddListFromFeature",
                                ex);
                            //we have to be sure that all is well  and retry
                            listXml = ConcreteAddListFromFeatrure(listToCreate.ParentSite.Url, listUrl,
                                listToCreate.FeatureId, listToCreate.ServerTemplate, listToCreate.EnableQuickLaunch);
                            SPSContentsManagerBase.LogWriteLine("Succeeded with AddListFromFeature method.");
                        }
                        #endregion try create list
                    }
                    else
                    {
                        // When the list already exists, its XML is read by name so the server
                        // template can be compared.
                        listXml = GetListXml(listToCreate.ParentSite.Url, listToCreate.Name);
                        // The comparison is done as strings. A request for template 100 against an
                        // existing list reporting "101" throws, and only an exact textual match
                        // reuses the existing list.
                        if (listToCreate.ServerTemplate.ToString() != listXml.Attributes["ServerTemplate"].Value)
                            throw new Exception($" A list with name '{listToCreate.Name}' already exists in this site. Try reloading the site if the list is not loaded in deployer.");
                    }

                    // The ID is looked for first as an attribute reached through the XPath, then
                    // as an attribute of the returned node. A missing node or an empty GUID both
                    // throw, and a value that is not a GUID makes the Guid constructor throw
                    // FormatException.
                    XmlNode tmpNd = listXml.SelectSingleNode("/@ID") ?? listXml.Attributes["ID"];
                    if (tmpNd == null)
                        throw new SPS2003HandlerException("AddList function returned an invalid XML");
                    Guid documentId = new Guid(tmpNd.InnerText);
                    if (documentId == Guid.Empty)
                        throw new SPS2003HandlerException("AddList function returned an invalid XML");

                    // The list is read again by its GUID, whichever path produced listXml, so the
                    // template, base type and root folder below always come from the same server
                    // view of the list.
                    listXml = GetListXml(listToCreate.ParentSite.Url, documentId.ToString());

                    // Int32.Parse throws if the attribute is not numeric. Any such exception lands
                    // in the outer catch; by then the list exists but the progress bit is not set
                    // yet.
                    int serverTemplate = Int32.Parse(listXml.Attributes["ServerTemplate"].Value);
                    int baseType = Int32.Parse(listXml.Attributes["BaseType"].Value);

                    // RootFolder is looked for in three places in turn: document-level XPath,
                    // XPath under a List element, and the node's own attributes.
                    XmlNode tmpRootFolderUrlNd = listXml.SelectSingleNode("/@RootFolder") ?? listXml.SelectSingleNode("/List/@RootFolder");
                    if (tmpRootFolderUrlNd == null)
                        tmpRootFolderUrlNd = listXml.Attributes["RootFolder"];
                    if (tmpRootFolderUrlNd == null)
                        throw new SPS2003HandlerException("GetList function returned an invalid XML");


                    // A leading slash is added when missing. For example, " Lists/Tasks " becomes
                    // "/Lists/Tasks" after Trim, so GetListUrl always receives a path rooted at
                    // "/".
                    string rootFolder = tmpRootFolderUrlNd.InnerText.Trim();
                    if (!rootFolder.StartsWith("/"))
                        rootFolder = "/" + rootFolder;
                    listToCreate.Guid = documentId;
                    listToCreate.ServerTemplate = serverTemplate;
                    listToCreate.BaseType = (SPBaseType)baseType;



                    // Locale is changed only when RegionalSettings/Locale exists. If the text is
                    // not numeric, Locale becomes -1; if the element is absent, the existing
                    // Locale value is kept.
                    XmlNode ndRegionSetting = listXml["RegionalSettings"];
                    if (ndRegionSetting != null)
                    {
                        XmlNode ndLocale = ndRegionSetting["Locale"];
                        if (ndLocale != null)
                        {
                            int locale;
                            if (!int.TryParse(ndLocale.InnerText, out locale))
                                locale = -1;
                            listToCreate.Locale = locale;
                        }
                    }

                    // The URL is rebuilt from the server's root folder, so the later view,
                    // property and field calls use the real server path and not the requested one.
                    listToCreate.Url = GetListUrl(listToCreate, rootFolder);

                    // FixBaseType
                    SharePointApiHandler.FixListBaseType(listToCreate);

                    // RootFolderId is optional; an empty or missing attribute leaves the existing
                    // value on the SPList unchanged.
                    string rootFolderId = SPSUtils.GetNodeAttr(listXml, "RootFolderId");
                    if (!String.IsNullOrEmpty(rootFolderId))
                    {
                        listToCreate.RootFolderId = new Guid(rootFolderId);
                    }

                    // This bit does two jobs. It lets the catch block know it must delete the
                    // list, and together with the GUID saved in ErrorXmlData it lets a later call
                    // resume without creating the list again.
                    priorErrorInfo.ErrorCode |= (int)ListDeployStates.CreatedListInSharePoint;
                    priorErrorInfo.ErrorXmlData = listToCreate.Guid.ToString();

                    WriteItemSourceToPropertyBag(listToCreate);
                }

                // On a resumed call the creation block was skipped, so the GUID is rebuilt from
                // ErrorXmlData. A value that is not a GUID throws and goes to the catch.
                if (listToCreate.Guid.Equals(Guid.Empty))
                {
                    listToCreate.Guid = new Guid(priorErrorInfo.ErrorXmlData);
                }

                // This is a bit test. If the UpdateListProperties bit is already in ErrorCode, for
                // example from a call that failed later on, SetListProperties is not run a second
                // time.
                if ((priorErrorInfo.ErrorCode & (int)ListDeployStates.UpdateListProperties) != (int)ListDeployStates.UpdateListProperties)
                {
                    SetListProperties(listToCreate);
                    priorErrorInfo.ErrorCode |= (int)ListDeployStates.UpdateListProperties;
                }

                // The properties are captured by Name before UpdatePropertySet runs, and a later
                // duplicate name overwrites an earlier one. This snapshot is what the view update
                // uses to map old field names to new ones.
                Dictionary<string, Property> defaultCtProperitiesDict = new Dictionary<string, Property>();
                Dictionary<string, string> updatedDefaultPropertyName = new Dictionary<string, string>();

                foreach (Property defaultProperty in listToCreate.Properties)
                {
                    defaultCtProperitiesDict[defaultProperty.Name] = defaultProperty;
                }

                // The request is also reused after the try block. That code runs only when the try
                // succeeds, so by then the request has been assigned.
                cTsRequest = new GetListContentTypesRequest()
                {
                    ListId = listToCreate.Guid,
                    Url = listToCreate.ParentSite.Url
                };

                var listDefaultCts = GetAllListContentTypes(cTsRequest);
                GetContentTypesResponse contentTypesResponse = listDefaultCts;

                // When auto-created properties are kept, read-only content types other than
                // "folder" are unlocked (read-only and sealed both set to false) so later steps
                // can change them. The loop near the end of the try block puts the server's
                // original flags back.
                if (Options.OptionDeleteAutoCreatedProperties == false)
                {
                    foreach (SPContentTypeData currectCt in contentTypesResponse.ContentTypes)
                    {
                        if (currectCt.ReadOnly && !currectCt.Name.Equals("folder", StringComparison.InvariantCultureIgnoreCase))
                            UpdateReadOnlyAndSealedPropertyOfListContentType(listToCreate.ParentSite.Url, listToCreate.Guid, currectCt.Name, false, false);
                    }
                }

                // The merge happens only when there is no SourceXml. GetRange copies the server
                // list, so the response object is not changed. Server types come first, then the
                // requested types whose names are not already present, compared case-sensitively.
                // For example, server [Item, Folder] and requested [Item, Task] give [Item,
                // Folder, Task].
                if (listDefaultCts.ContentTypes != null && listDefaultCts.ContentTypes.Count > 0 && listToCreate.SourceXml == null)
                {
                    List<SPContentTypeData> listCts = listDefaultCts.ContentTypes.GetRange(0, listDefaultCts.ContentTypes.Count);
                    foreach (SPContentTypeData contentType in listToCreate.ContentTypes)
                    {
                        if (!listCts.Any(defaultCt => contentType.Name.Equals(defaultCt.Name)))
                            listCts.Add(contentType);
                    }

                    //updated listToCreate cts with default cts creating by design
                    listToCreate.ContentTypes = listCts;

                    // The order is rebuilt only when there are more content types than order
                    // entries. For example, with 3 types and 2 names, the order becomes all 3
                    // names in the merged sequence; otherwise the existing order is kept.
                    if (listToCreate.ContentTypes.Count > listToCreate.ContentTypeOrder.Count)
                    {
                        listToCreate.ContentTypeOrder.Clear();
                        foreach (var currentCT in listToCreate.ContentTypes)
                        {
                            listToCreate.ContentTypeOrder.Add(currentCT.Name);
                        }
                    }
                }

                // updatedDefaultPropertyName is filled only inside this step. On a resumed call
                // where this bit is already set, it stays empty, so the content-type field mapping
                // further down finds nothing to do.
                if ((priorErrorInfo.ErrorCode & (int)ListDeployStates.UpdateProperties) != (int)ListDeployStates.UpdateProperties)
                {
                    UpdatePropertySet(listToCreate, listToCreate.Properties, false);
                    updatedDefaultPropertyName = GetUpdatedPropertyName(listToCreate.Url);
                    priorErrorInfo.ErrorCode |= (int)ListDeployStates.UpdateProperties;
                }

                // Content types are attached only when all of these hold: the list is not a
                // GenericList, "Event" is in the order, the list supports content types, and it
                // has at least one.
                if (listToCreate.ServerTemplate != (int)SPListTemplateType.GenericList && listToCreate.ContentTypeOrder.Contains("Event") &&
                     listToCreate.SupportContentType && listToCreate.ContentTypes != null && listToCreate.ContentTypes.Count > 0)
                {
                    //if there is no default content type in this list or every default ct didn't attach in this list then attach missing ct.
                    bool isAttachEventCT = false;
                    foreach (SPContentTypeData ct in listToCreate.ContentTypes)
                    {
                        // The flag is set when any requested content type name is missing from the
                        // server response. For example, a requested "Task" absent on the server
                        // triggers AddContentTypeToList; if all names are present, nothing is
                        // attached.
                        if (contentTypesResponse == null || contentTypesResponse.ContentTypes.Where(n => n.Name == ct.Name).ToList().Count == 0)
                        {
                            isAttachEventCT = true;
                            break;
                        }
                    }
                    if (isAttachEventCT)
                        AddContentTypeToList(listToCreate, true, updatedDefaultPropertyName, contentTypesResponse, mappedCTsName, mappedCTObject);
                }

                //Updating Views
                GetListViews(listToCreate);

                // The views have just been read, so field references in them can be renamed by
                // using the properties captured before UpdatePropertySet changed them.
                UpdateListViewsWithNewPropertyNames(listToCreate, defaultCtProperitiesDict);

                UpdateAdvancedListProperties(listToCreate);


                // For discussion boards, the mapped content types are added to the source list by
                // name. When sourceListCTs is null, it becomes the same list object as
                // mappedCTObject.
                if (listToCreate.BaseType == SPBaseType.DiscussionBoard)
                {//For Discussion might have more ct inside sourcefile
                    if (sourceListCTs == null)
                    {
                        sourceListCTs = mappedCTObject;
                    }
                    else
                    {
                        foreach (SPContentTypeData cntType in mappedCTObject)
                        {
                            if (!sourceListCTs.Any(s => s.Name == cntType.Name))
                                sourceListCTs.Add(cntType);
                        }
                    }
                }

                // GetPropertyMappedWithCT links each source content type to the new field names it
                // contains. Extra fields are removed from the default content type (empty name),
                // and also from "Message" on discussion boards. Then each mapped pair adds the
                // source type's fields to the target type named by the pair's value.
                if (mappedCTsName != null && mappedCTsName.Count > 0 && sourceListCTs != null && sourceListCTs.Count > 0)
                {
                    List<string> contentTypeColumnFields = new List<string>();

                    Dictionary<string, List<string>> ctPropeties =
                        GetPropertyMappedWithCT(updatedDefaultPropertyName, sourceListCTs);

                    if (ctPropeties != null && ctPropeties.Count > 0)
                    {
                        contentTypeColumnFields = updatedDefaultPropertyName.Keys.ToList();
                        DeleteExtraFieldsFromDefaultCT(listToCreate.ParentSite.Url, listToCreate.Guid.ToString(), string.Empty,
                            contentTypeColumnFields);

                        if (listToCreate.BaseType == SPBaseType.DiscussionBoard)
                        {
                            DeleteExtraFieldsFromDefaultCT(listToCreate.ParentSite.Url, listToCreate.Guid.ToString(), "Message", contentTypeColumnFields);
                        }

                        foreach (KeyValuePair<string, string> ct in mappedCTsName)
                        {
                            if (ctPropeties.TryGetValue(ct.Key, out List<string> propertes))
                            {
                                string contentTypeName = ct.Value;
                                AddMissingPropertiesFieldToMappedCT(listToCreate.ParentSite.Url, listToCreate.Guid.ToString(), contentTypeName, propertes);
                            }
                        }
                    }
                }
                // This restores the read-only and sealed flags of every read-only, non-folder
                // content type to the values the server reported before the changes above.
                if (contentTypesResponse != null)
                {
                    foreach (SPContentTypeData currectCt in contentTypesResponse.ContentTypes)
                    {
                        if (currectCt.ReadOnly && !currectCt.Name.Equals("folder", StringComparison.InvariantCultureIgnoreCase))
                            UpdateReadOnlyAndSealedPropertyOfListContentType(listToCreate.ParentSite.Url, listToCreate.Guid, currectCt.Name, currectCt.ReadOnly, currectCt.Sealed);
                    }
                }
            }
            catch (Exception ex)
            {
                // If the list was created in this attempt, it is deleted and ErrorCode is reset to
                // 0, so the next attempt starts from scratch. Otherwise the progress bits stay in
                // priorErrorInfo. In both cases the GUID is cleared, and the error is wrapped
                // together with priorErrorInfo.
                if ((priorErrorInfo.ErrorCode & (int)ListDeployStates.CreatedListInSharePoint) == (int)ListDeployStates.CreatedListInSharePoint)
                {
                    DeleteList(listToCreate);
                    listToCreate.Guid = Guid.Empty;
                    priorErrorInfo.ErrorCode = 0;
                }

                listToCreate.Guid = Guid.Empty;
                throw TalnelioException.CreateAndLog(ExecutionReport, "SPRemoteHandler", ex, priorErrorInfo,
                    "Failed to create List: '{0}' ", listToCreate.Url);
            }

            LogER("New List was created with Url '{0}'", listToCreate.Url);

            // After success, the content types and their order are replaced by a fresh read from
            // the server, so the caller sees the list as it now is and not the merged request.
            var ctAfterAddImages = GetAllListContentTypes(cTsRequest);
            listToCreate.ContentTypeOrder = ctAfterAddImages.ContentTypeOrder;
            listToCreate.ContentTypes = ctAfterAddImages.ContentTypes;

            return listToCreate;
        }

        /// <summary>
        /// get all ctType with their property name
        /// </summary>
        /// <returns>[ctypeName,[fieldsInternalName]]</returns>
        private Dictionary<string, List<string>> GetPropertyMappedWithCT(Dictionary<string, string> addedProperty, List<SPContentTypeData> sourceListCTs)
        {
            // For each added internal name, every field of every source content type is checked
            // with a case-sensitive match. For example, added {"Status"} with "Task" fields
            // [Title, Status] gives {"Task": ["Status"]}. A type holding the same internal name
            // twice gets it listed twice, and null or empty input returns an empty dictionary.
            Dictionary<string, List<string>> ctProperties = new Dictionary<string, List<string>>();
            if (addedProperty == null || addedProperty.Count <= 0) return ctProperties;

            foreach (string property in addedProperty.Keys)
            {
                foreach (SPContentTypeData ct in sourceListCTs)
                {
                    for (int i = 0; i < ct.Fields.Count; i++)
                    {
                        if (ct.Fields[i].InternalName.Equals(property))
                        {
                            if (!ctProperties.ContainsKey(ct.Name))
                                ctProperties.Add(ct.Name, new List<string>());
                            ctProperties[ct.Name].Add(property);
                        }
                    }
                }
            }
            return ctProperties;

        }

        public override void FixListBaseType(SPList listToCreate)
        {
            // Only the discussion-board template changes the base type; the base type of every
            // other template is left as it is.
            if ((listToCreate.ServerTemplate == (int)SPListTemplateType.DiscussionBoard))
            {
                listToCreate.BaseType = SPBaseType.DiscussionBoard;//fix to savays be 3 in origin sp site.
            }
        }

        protected List<ListItemCollection> PutListItemVersionsInBatch(List<ListItemCollection> destItems)
        {
            try
            {
                // One request is built per collection. The license check uses the first request's
                // LicenseActionDetails object, with its size set to the sum of all requests, so
                // that object is changed in place.
                List<ListItemCollection> listResult = new List<ListItemCollection>();

                List<AddListItemsRequest> addListItemsRequests = destItems.Select(d => CreateListItemRequest(d)).ToList();
                //Creat the laicense check for the List of Item all togather
                LicenseActionDetails licenseActionDetails = addListItemsRequests.First().LicenseActionDetails;
                licenseActionDetails.actionSize = addListItemsRequests.Sum(d => d.LicenseActionDetails.actionSize);

                List<AddListItemResponse> results;

                try
                {
                    CheckIfActionCanBePerformed(licenseActionDetails);
                }
                catch (Exception ex)
                {
                    //license not sufficient.
                    if (ExecutionReport != null)
                    {
                        ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "License not enough for Batch Operation. Will be carried out with individual item", ex);
                    }
                    // Returning null, after the warning, tells the caller the batch was not
                    // attempted and the items have to be committed one by one.
                    return null;

                }

                results = PnPCoreBatchUtils.BatchCommitListItem(ExecutionReport, addListItemsRequests, Options.OptionUseLinkResolverService);

                // Only items whose first version result has a URL are counted. For example, sizes
                // 3, 5 and 2 where the second result has no URL report 5. Results are matched to
                // destItems by index, which depends on the batch returning them in the same order.
                licenseActionDetails.actionSize = 0;
                for (int i = 0; i < destItems.Count; i++)
                {
                    if (!string.IsNullOrEmpty(results[i].ItemVersionsMetadata.First().ItemUrl))
                        licenseActionDetails.actionSize += addListItemsRequests[i].LicenseActionDetails.actionSize;
                    listResult.Add(CreateResultItemFromResponse(destItems[i], results[i]));
                }

                UpdateLicenseActionWasComplete(licenseActionDetails);

                return listResult;


            }
            catch (Exception)
            {
                throw;
            }
        }

        protected override ListItemCollection UploadOrAddListItemVersions(ListItemCollection destItems, ErrorInfo priorErrorInfo, bool overwrite, int maximumUploadTime)
        {
            // Null or empty input throws, because the first item's list is needed to choose the
            // path.
            if (destItems == null || destItems.Count == 0)
                throw new SPS2003HandlerException("Invalid parameter destItems in UploadVersionsThreadMethod");

            ListItemCollection returnedItems;

            // The first item's list base type decides the path for the whole collection. Document
            // libraries upload into a new collection that UploadDocumentVersions fills; other
            // lists go through AddListItemVersions.
            if (destItems[0].List.BaseType == SPBaseType.DocumentLibrary)
            {
                returnedItems = new ListItemCollection();
                UploadDocumentVersions(destItems, returnedItems, overwrite, maximumUploadTime);
            }
            else
            {
                returnedItems = AddListItemVersions(destItems);
            }

            return returnedItems;
        }

        protected void GetItemsPermissions([NotNull] Dictionary<string, Item> items)
        {
            // Only values that implement ISPSecurityElement are processed, in parallel through
            // PLINQ. If reading permissions fails for an item, the failure is logged and that item
            // keeps its previous Permissions while the rest continue.
            items.Values.OfType<ISPSecurityElement>()
                .AsParallel()
                .ForAll((item) =>
                {
                    try
                    {
                        item.Permissions = GetPermissionCollection(item);
                    }
                    catch (Exception ex)
                    {
                        SPSContentsManagerBase.LogWriteLine("Failed to read Permission Collection for Item '{0}'", ((Item)item).Url, ex);
                    }
                });
        }
        protected override SPLanguage[] GetLanguages(string adminWebSiteUrl)
        {
            // Returns null when the file is missing or has no root element, so callers must handle
            // a null array.
            if (!File.Exists(_customTemplateXml))
            {
                LogER("Could not find CustomTemplateXml file at path '{0}'", _customTemplateXml);
                return null;
            }

            Dictionary<uint, SPLanguage> langs = new Dictionary<uint, SPLanguage>();

            XmlDocument custXml = new XmlDocument();
            custXml.Load(_customTemplateXml);
            if (custXml.DocumentElement == null)
            {
                LogER("Invalid XML in CustomTemplateXml file at '{0}'", _customTemplateXml);
                return null;
            }

            XmlNode templateLocation;
            // SP2013 and SP2016 read the second Templates node; every other SharePoint type reads
            // the first one.
            if (NetworkConfiguration.SharePointType == SharePointType.SP2013 || NetworkConfiguration.SharePointType == SharePointType.SP2016)
            {
                templateLocation = custXml.DocumentElement.SelectNodes("/CustomTemlate/Templates").Item(1);
            }
            else
            {
                templateLocation = custXml.DocumentElement.SelectNodes("/CustomTemlate/Templates").Item(0);
            }
            XmlNodeList nlist = templateLocation.SelectNodes("Template");
            if (nlist == null)
            {
                LogER("Invalid XML (missing /Templates/Template) in CustomTemplateXml file at '{0}'", _customTemplateXml);
                return null;
            }

            List<uint> langFilterIds = new List<uint>();
            try
            {
                // The filter is a comma-separated list in which only the text before the first
                // semicolon of each entry counts. For example, "1033;x,1031" gives ids 1033 and
                // 1031. Entries that are not numbers are skipped, and an empty filter keeps every
                // language.
                string langFilter = Options.OptionLanguageFilter;
                if (!string.IsNullOrEmpty(langFilter))
                {
                    foreach (string langEntry in langFilter.Split(StringSplits.Comma))
                    {
                        uint filterLangId;
                        if (uint.TryParse(langEntry.Split(StringSplits.SemiColon)[0], out filterLangId))
                        {
                            langFilterIds.Add(filterLangId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriteLine("Did not manage to parse language filter.", ex);
            }

            foreach (XmlNode node in nlist)
            {
                string langAll = node.GetNodeAttrStr("lcid");
                string name = node.GetNodeAttrStr("name");
                // The lcid attribute must have exactly two comma-separated parts, the second being
                // numeric. For example, "a,1033" gives id 1033, with "a" stored in the SPLanguage.
                // Any other shape is logged and skipped.
                string[] lngs = langAll.Split(StringSplits.Comma);
                uint langId;

                if (lngs.Length != 2 || !uint.TryParse(lngs[1], out langId))
                {
                    LogERError("Incorrect value for parameter 'lcid' in custom xml file '{0}' for template '{1}'.", _customTemplateXml, name);
                    continue;
                }
                if (langFilterIds.Count > 0)
                {
                    if (!langFilterIds.Contains(langId))
                        continue;
                }
                // When several templates share an id, the first one wins.
                if (langs.ContainsKey(langId))
                {
                    continue;
                }
                langs[langId] = new SPLanguage(langId, lngs[0]);
            }
            return langs.Values.ToArray();
        }

        protected override bool CanPropertyBeModified(Property property)
        {
            // Managed metadata properties are never modifiable here; every other property is
            // decided by the shared 2007 rule.
            return (!property.IsManagedMetadataProperty) && SPSUtils.Can2007PropertyBeModified(property);
        }

        protected override Item SetItemProperty(Item item, bool updateDb, bool usePropertySetCache)
        {
            LogER("Updating Properties of List Item '{0}'", item.Url);

            CheckForBadItemId(item.List);

            try
            {
                Log.WriteLine(LogLevel.Trace, "SPRemoteHandler", "Setting properties of item '{0}'", item.Url);
                Log.WriteStatLine("GetProperties");


                // When the property-set cache is not used, the list's properties are reloaded from
                // the server before the item's values are built.
                if (!usePropertySetCache)
                    item.List.Properties = GetProperties(item.List, false);

                Dictionary<string, object> itemProperties = SPSUtils.BuildPropertiesDictionary(item);


                int id;
                // Item ids must be integers; "12" is accepted and "abc" or null throws before any
                // update is made.
                if (!Int32.TryParse(item.Id, out id))
                    throw new SPS2003HandlerException("Invalid Item Id '{0}'", item.Id ?? "<NULL>");

                ListItem listItem = item as ListItem;
                // The && binds tighter than ||, so this reads as (ReCommitProperties and
                // versioning) or Updateoverwrite. Both flags are cleared only after
                // UpdateItemProperties returns without throwing.
                if (listItem != null && (listItem.ReCommitProperties && listItem.List.EnableVersioning || listItem.Updateoverwrite))
                {
                    UpdateItemProperties(item.List.ParentSite.Url, item, id, itemProperties, Options.OptionUseLinkResolverService, true);
                    listItem.ReCommitProperties = (false);
                    listItem.Updateoverwrite = false;
                }
                else
                {
                    // In the normal path the last argument is the opposite of the list's
                    // versioning setting: true when versioning is off, false when it is on.
                    UpdateItemProperties(item.List.ParentSite.Url, item, id, itemProperties, Options.OptionUseLinkResolverService, !item.List.EnableVersioning);
                }

                // The item is read back from the server, so the caller gets the stored values and
                // not the input object.
                return GetListItem(item);
            }
            catch (Exception ex)
            {
                Log.WriteLine("SPRemoteHandler", "FAILED to set properties of item '{0}'", item.Url, ex);
                throw;
            }
        }

        protected bool IgnorePropertyAttribute(XmlAttribute att)
        {
            // The match ignores case, so "id" and "ID" are both ignored; only these five attribute
            // names return true.
            if (String.Compare(att.Name, "ID", true) == 0 ||
                String.Compare(att.Name, "SourceID", true) == 0 ||
                String.Compare(att.Name, "WorkflowStatusURL", true) == 0 ||
                String.Compare(att.Name, "xmlns", true) == 0 ||
                String.Compare(att.Name, "ColName", true) == 0)
            {
                return true;
            }

            return false;
        }

        protected override string UpdateList(SPList list, XmlElement ndFields, bool create, string listVersion)
        {
            string docXml = String.Empty;
            try
            {
                // The same element is sent either as new fields (create) or as changed fields,
                // never both.
                XmlElement ndAddFields = create ? ndFields : null;
                XmlElement ndUpdateFields = create ? null : ndFields;

                docXml = SharePointApiHandler.UpdateList(list.ParentSite.Url, list.Guid.ToString(), null,
                    ndAddFields, ndUpdateFields, null, listVersion);

            }
            catch (Exception ex)
            {
                // Failures are only logged as warnings, and the method then returns an empty
                // string, so callers must treat "" as a failed update.
                Log.WriteLine(LogLevel.Warn, "SPRemoteHandler", "Failed Updating list with remote service.", ex);
            }
            return docXml;
        }

        protected void HandlePropertyUserAttributes(Property prop, XmlElement ndField)
        {
            // These two attributes are always set. The defaults below are added only when the
            // property's ExtraAttributes XML does not already define them.
            SetNodeAttr(ndField, "UserSelectionMode", prop.UserSelectionMode.ToString());
            SetNodeAttr(ndField, "Mult", prop.AllowMultipleValues);

            try
            {
                XmlDocument custAtts = new XmlDocument();
                custAtts.LoadXml(prop.ExtraAttributes);

                if (custAtts.DocumentElement != null)
                {
                    if (!custAtts.DocumentElement.HasAttribute("List"))
                        SetNodeAttr(ndField, "List", "UserInfo");

                    if (!custAtts.DocumentElement.HasAttribute("ShowField"))
                        SetNodeAttr(ndField, "ShowField", "ImnName");
                }
            }
            catch
            {
                // If ExtraAttributes cannot be parsed, the error is logged and neither the List
                // nor the ShowField default is added.
                Log.WriteLine("SPRemoteHandler",
                    "Failed setting the user field attributes of property '{0}'", prop.Name);
            }
            return;
        }
        #endregion
    }
}

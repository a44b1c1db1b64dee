/*
 * Declares the operations a WCF service offers for working on a SharePoint farm. IRemoteDeployer
 * is a session-bound contract for reading and changing sites, lists, items, permissions, groups,
 * content types, views, web parts, navigation, templates, directory accounts and server files.
 * IRemoteDeployerStreaming is a sessionless contract for moving document versions, attachments and
 * template files. IUtilities carries no WCF attributes, so it is a plain interface rather than a
 * service contract, and LogEntryType lists four severities. In both service contracts, every
 * operation name, parameter name and namespace is part of the wire format that clients and the
 * host share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml;
using System.IO;

using System.Runtime.Serialization;

using Talnelio.Common.SPS2003Handler;

using Talnelio.Common.SPS2007LinkResolverService;
using CalneNia;

using Talnelio.Common.SPS2007LicenseService;

using Talnelio.Common.SPOMigration.ServiceAndDataContract;

using System.Web.UI.WebControls.WebParts;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// SessionMode.Required makes WCF reject any binding that cannot carry a session, and all calls
    /// made through one client channel share that session. This is what lets operations such as
    /// GetNextChunk depend on earlier calls. The namespace goes into every action and message name,
    /// so changing it or renaming an operation breaks clients built against the current contract.
    /// </summary>
    [ServiceContract(Namespace = "http://Talnelio.Common.SPS2007Handler", SessionMode = SessionMode.Required )]
    public interface IRemoteDeployer
    {
        #region Sites

        /// <summary>
        /// Role assignments travel as strings in both directions. Each Get returns a string, and
        /// the matching Set takes one as newRoleAssigmentXml and reports the outcome as a bool. The
        /// site, list and item pairs below have the same shape and differ only in the listId and
        /// itemId that locate the target.
        /// </summary>
        [OperationContract]
        string GetSiteRoleAssignments(string siteUrl);

        [OperationContract]
        bool SetSiteRoleAssignments(string siteUrl, string newRoleAssigmentXml);
        #endregion

        #region Lists

        [OperationContract]
        string GetListRoleAssignments(string siteUrl, Guid listId);

        [OperationContract]
        bool SetListRoleAssignments(string siteUrl, Guid listId, string newRoleAssigmentXml);
        #endregion

        #region ListItems

        [OperationContract]
        string GetListItemRoleAssignments(string siteUrl, Guid listId, int itemId);

        [OperationContract]
        bool SetListItemRoleAssignments(string siteUrl, Guid listId, int itemId, string newRoleAssigmentXml);
        #endregion

        #region Role Definitions

        [OperationContract]
        string GetRoleDefinitions(string siteUrl);
        #endregion

        [OperationContract]
        bool SetSiteTitleAndDescription(string siteUrl, string title, string description, bool inheritNavigation);

        /// <summary>
        /// Author and editor are passed as int user ids rather than logins. GetUserId below returns
        /// such an int for a login on a given siteUrl.
        /// </summary>
        [OperationContract]
        bool SiteListItemSystemProperties(string siteUrl, Guid listId, int itemId, DateTime createdDate,
            DateTime lastModified, DateTime discussionLastUpdated, int authorUserId, int editorUserId);

        /// <summary>
        /// Name pins the wire operation name to GetUserId, so renaming the C# method would not
        /// change the message. WCF requires operation names to be unique within a contract, so any
        /// overload added to this interface needs its own Name. Parameter names become message
        /// element names as well, so logeinName has to keep its exact spelling for existing
        /// clients.
        /// </summary>
        [OperationContract(Name = "GetUserId")]
        int GetUserId(string siteUrl, string logeinName);

        [OperationContract]
        string[] GetAdminWebSites();

        [OperationContract]
        List<RSFeature> GetFeatures(uint lcid);

        [OperationContract]
        RSListTemplate GetFeatureListTemplate(Guid featureId, string listTemplateName, int serverTemplate, uint lcid);

        [OperationContract]
        VirtualServer[] GetVirtualServers();

        [OperationContract]
        RootSite[] GetRootSitesLite(Guid virtualServerId);

        /// <summary>
        /// Break and Reset pairs exist at item, list and site scope, and only the Break side takes
        /// copyRoleAssignments. BreakInheritance, further down, selects the scope with an itemType
        /// string instead of having a separate operation for each scope.
        /// </summary>
        [OperationContract]
        bool BreakListItemRoleInheritance(string siteUrl, Guid listId, int itemId, bool copyRoleAssignments);

        [OperationContract]
        bool ResetListItemRoleInheritance(string siteUrl, Guid listId, int itemId);


        [OperationContract]
        bool BreakListRoleInheritance(string siteUrl, Guid listId, bool copyRoleAssignments);

        [OperationContract]
        bool ResetListRoleInheritance(string siteUrl, Guid listId);

        [OperationContract]
        bool BreakSiteRoleInheritance(string siteUrl, bool copyRoleAssignments);

        [OperationContract]
        bool ResetSiteRoleInheritance(string siteUrl);

        [OperationContract]
        string GetWebServerExtensionLocation();

        [OperationContract]
        CheckPermissionResult CheckPermissions();

        [OperationContract]
        List<TSPLanguage> GetLanguages();

        /// <summary>
        /// Each parameter becomes a named element of the request body, so renaming one changes the
        /// message that clients must send. The same LicenseActionDetails type is also the first
        /// argument of AddList and AddListFromFeature.
        /// </summary>
        [OperationContract]
        string CreateSiteCollection(LicenseActionDetails actionDetails, string url, string title, string description, 
            int lcid, 
            SourceSiteCustomMetaData regionalSettings,
            string webTemplate, string baseTemplateName, string webTemplateFeatureId, string ownerLogin, string ownerName, string ownerEmail,
            string portalUrl,
            string portalName,
            Dictionary<string, string> propertyBag,
            bool isPublishingInfrastructureActivated,
            bool isPublishingActivated,
            bool includeSubSitesInNavigation,
            bool includePagesInNavigation);



        /// <summary>
        /// CreateWeb and GetWeb each take a single request object and return a single response
        /// object. Data members can therefore be added to those types without changing the
        /// operation signature.
        /// </summary>
        [OperationContract]
        CreateWebResponse CreateWeb(CreateWebRequest request);

        [OperationContract]
        bool DeleteSiteCollection(string url);

        [OperationContract]
        bool DeleteSite(string url);

        [OperationContract]
        Guid CreateListFromListTemplate(string siteUrl, string title, string templateName);

        [OperationContract]
        bool UpdateListProperties(string xml);

        /// <summary>
        /// A void operation is still request-reply unless IsOneWay is set, and no operation in this
        /// document sets it. The caller therefore waits for the call to finish and receives any
        /// fault the service raises.
        /// </summary>
        [OperationContract]
        void SetSiteGroupAssociation(string siteUrl, int groupId, int groupAssociation);

        [OperationContract]
        void SetSiteGroupCreation(string siteUrl, int groupId);

        [OperationContract]
        string ModerateItem(string webUrl, Guid listId, int itemId, bool publish, TSPModerationStatusType moderationStatus, string moderationComments);

        [OperationContract]
        SPStringResource GetStringResources();

        /// <summary>
        /// ServiceKnownType registers string[] with the serializer for this operation only. This
        /// allows a string[] to travel where the response declares a looser type such as object.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(string[]))] ItemVersionsResponse GetItemVersions(ListItemRequest itemRequest);

        [OperationContract]
        void UpdateGroupData(string siteUrl, int groupId, string newName, string newDesciption, int newOwnerId);

        [OperationContract]
        SPPersistedCustomWebTemplateData[] GetCustomGlobalTemplateInformation();

        [OperationContract]
        SPServerData[] GetServers();


        [OperationContract]
        Guid[] GetActivatedFeatures(string siteUrl, TSFeatureScope featureScope);

        /// <summary>
        /// The values in properties are declared as object, so only types the serializer knows can
        /// be sent. The attribute adds string[] to the primitives that are already accepted;
        /// without it, a multi-valued entry held as string[] would fail to serialize.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(string[]))]
        void UpdateItemProperties(string siteUrl, Guid listId, int itemId, Dictionary<string, object> properties);

        [OperationContract]
        void SetSiteRoles(string siteUrl, string newRolesXml);

        /// <summary>
        /// Both the list and each log file arrive as whole buffered messages. A file larger than
        /// the binding's maximum received message size therefore fails to arrive, whereas the
        /// Stream returns in the streaming contract avoid buffering the whole reply.
        /// </summary>
        [OperationContract]
        string[] GetRemoteServiceLogsList(DateTime startDate, DateTime endDate);

        [OperationContract]
        byte[] GetRemoteServiceLog(string logFileName);

        [OperationContract]
        void DeleteListItemById(string webUrl, Guid listId, int itemId, bool isWelcomePage);

        [OperationContract]
        DomainControllerInfo GetDomainControllerInfoOfLocalComputer();

        [OperationContract]
        List<ADEntity> GetUsersAndGroupsOfLocalComputer();

        [OperationContract]
        GetWebResponse GetWeb(GetWebRequest request);


        /// <summary>
        /// The directory members are returned as a GetADEntitiesResponse. GetNextChunk returns the
        /// same type and is the only other operation that does.
        /// </summary>
        [OperationContract]
        GetADEntitiesResponse GetActiveDirectoryMemberFromRemote(GetADEntitiesRequest request);

        /// <summary>
        /// Takes no arguments, so its result can only come from state the service keeps. Under the
        /// session this contract requires, that state can belong to the caller's session, which
        /// ties it to earlier calls such as GetActiveDirectoryMemberFromRemote on the same channel.
        /// </summary>
        [OperationContract]
        GetADEntitiesResponse GetNextChunk();

        /// <summary>
        /// The username and password are ordinary string parameters, so they travel inside the
        /// message body. They are covered only by whatever message or transport security the
        /// binding applies; the same holds for GetTrustedDomainsList and GetValidNameForDomain.
        /// </summary>
        [OperationContract]
        bool IsAdReachable(string username, string password, string srcDomain);

        [OperationContract]
        List<string> GetTrustedDomainsList(string username, string password, string srcDomain);

        [OperationContract]
        string[] GetCachedDomainsList(string[] domainList);

        [OperationContract]
        string GetValidNameForDomain(string inDomainName, string username, string password);

        /// <summary>
        /// Returns a System.Version, whose parts compare numerically. For example, a server
        /// reporting 14.0 compares as greater than 12.0 without any string parsing.
        /// </summary>
        [OperationContract]
        Version GetSharePointServerVersion();

        [OperationContract]
        void ProvisionDocumentSet(string siteUrl, Guid listGuid, string listItemId);

        /// <summary>
        /// value is a SourceXmlGenerator object rather than a string, so that type must be
        /// serializable by WCF for the call to go through. AddValueToWebPropertyBag takes the same
        /// type, while AppendToExistingKeyInWebPropertyBag and AddValueToListItemPropertyBag take
        /// plain strings.
        /// </summary>
        [OperationContract]
        void ReplaceSubkeyInWebPropertyBag(string webUrl, string keyToRemove, string keyToAdd, Guid subKey, SourceXmlGenerator value);

        [OperationContract]
        void AppendToExistingKeyInWebPropertyBag(string webUrl, string key, string value);

        [OperationContract]
        void DumpPropertyBagToLog(string webUrl);

        [OperationContract]
        void AddValueToWebPropertyBag(string webUrl, string majorKey, Guid listUid, SourceXmlGenerator value);

        [OperationContract]
        void RemoveValueFromWebPropertyBag(string webUrl, string key);

        [OperationContract]
        void RemoveValueFromWebListsPropertyBag(string webUrl, Guid listId);

        [OperationContract]
        void AddValueToListItemPropertyBag(string webUrl, Guid listUid, int itemId, string key, string value);

        [OperationContract]
        string GetMatchingTargetList(string webUrl, string sourceListGuid);

        [OperationContract]
        string GetMatchingTargetListPropertyBag(string webUrl, string requiredSourceListGuid);

        [OperationContract]
        string GetExistingTargetListPropertyBag(string webUrl, string requiredTargetListGuid);

        [OperationContract]
        void ClearAllListSourceInfoFromWebPropertyBag(string webUrl);

        [OperationContract]
        void DebugGcCollect();

        [OperationContract]
        SPHandlerViewCollection GetViews(string siteUrl, Guid listId);

        [OperationContract]
        bool UpdateListViews(string siteUrl, Guid listId, SPHandlerViewCollection sPHandlerViewCollection, ListHandleViews listHandleViews);

        [OperationContract]
        bool AddPropertiesToDefaultView(string siteUrl, Guid listId, List<string> propsOrigName, SPHandlerViewCollection spHandlerViewCollection);

        [OperationContract]
        string GetAllSubWebCollection(string siteUrl);

        [OperationContract]
        string GetWebCollection(string siteUrl);

        [OperationContract]
        string Webs_GetWeb(string siteUrl, string webUrl);

        [OperationContract]
        List<RSTemplate> GetSiteTemplates(string siteUrl, uint lcid);

        /// <summary>
        /// Returns a UInt32 and hands back seven more values through out parameters, which WCF
        /// places in the reply next to the return value. MessageParameter renames siteUrl to url on
        /// the wire, and SiteData_GetList does the same. readNavigation is an input even though it
        /// comes after the out parameters.
        /// </summary>
        [OperationContract]
        UInt32 SiteData_GetWeb(
            [MessageParameter(Name = "url")][System.ComponentModel.DefaultValueAttribute("")] string siteUrl
            , out RS_sWebMetadata sWebMetadata
            , out RS_sWebWithTime[] vWebs
            , out RS_sListWithTime[] vLists
            , out RS_sFPUrl[] vFPUrls
            , out string strRoles
            , out string[] vRolesUsers
            , out string[] vRolesGroups
            , bool readNavigation);

        [OperationContract]
        UInt32 SiteData_GetList(
              [MessageParameter(Name = "url")][System.ComponentModel.DefaultValueAttribute("")] string siteUrl
              , string strListName
              , out RS_sListMetadata sListMetadata
              , out RS_sProperty[] vProperties);

        /// <summary>
        /// strSite and strWeb come back as out strings in the same reply as the UInt32 result.
        /// </summary>
        [OperationContract]
        UInt32 GetSiteAndWeb(
            string strUrl, out string strSite, out string strWeb);

        /// <summary>
        /// The id is returned as a string through strItemId, separately from the bool result, and
        /// both arrive in one reply.
        /// </summary>
        [OperationContract]
        bool GetItemId(string siteUrl, string itemUrl, out string strItemId);

        [OperationContract]
        string AddList(LicenseActionDetails actionDetails, string siteUrl, string listUrl, string listDescription, int listTemplateId, bool enableQuickLaunch);

        [OperationContract]
        Dictionary<string, string> GetListContentTypesReferences(string siteUrl, string listName);

        [OperationContract]
        List<string> GetPageLayouts(string publishingSiteUrl);

        [OperationContract]
        string AddListFromFeature(LicenseActionDetails actionDetails, string siteUrl, string strListName, Guid featureId, int templateId, bool enableQuickLaunch);

        [OperationContract]
        string AddAttachment(string siteUrl, string listName, string listItemId, string fileName, byte[] attachment);

        /// <summary>
        /// checkoutToLocal and lastmodified are strings rather than bool and DateTime, so their
        /// accepted format is whatever the service parses. CheckInFile likewise takes checkinType
        /// as a string.
        /// </summary>
        [OperationContract]
        bool CheckOutFile(string siteUrl, string pageUrl, string checkoutToLocal, string lastmodified);

        [OperationContract]
        bool CheckInFile(string siteUrl, string pageUrl, string comment, string checkinType);

        [OperationContract]
        string GetListItems(string siteUrl, string strListName, string strViewName, string strQuery, string strViewFields, string strRowLimit, string strQueryOptions, string strWebId);

        [OperationContract]
        string GetVersionCollection(string siteUrl, string strListId, string strListItemId, string strFieldName);

        [OperationContract]
        string GetAttachmentCollection(string siteUrl, string listName, string listItemId);

        [OperationContract]
        void DeleteList(string siteUrl, string strListName);

        [OperationContract]
        string GetListCollection(string siteUrl);

        [OperationContract]
        string Lists_GetList(string siteUrl, string strListName);

        [OperationContract]
        string UpdateList(string siteUrl, string strListName, string strListPropXml, string strNewFieldsXml, string strUpdateFieldsXml, string strDeleteFieldsXml, string listVersion);

        [OperationContract]
        List<String> UpdateTermStore(string listUrl, List<string> terms, string listName, string propName);

        [OperationContract]
        List<String> GetTermsOfTermSet(string siteUrl, string sspId, string termSetId, string anchorId);

        [OperationContract]
        string UpdateListItems(string siteUrl, string strListName, string strXmlData);

        [OperationContract]
        string GetVersions(string siteUrl, string fileName);

        [OperationContract]
        void UpdateRoleInfo(string siteUrl, string strOldRoleName, string strRoleName, string strDescription, int permissionMask);

        [OperationContract]
        void UpdateUserInfo(string siteUrl, string strUserLoginName, string strUserName, string strUserEmail, string strUserNotes);

        /// <summary>
        /// propsToSet has the same Dictionary&lt;string, object&gt; type that UpdateItemProperties
        /// takes. This operation registers no extra known type, so its values are limited to types
        /// the serializer already knows.
        /// </summary>
        [OperationContract]
        bool RenameFileOrFolder(TSPFileSystemObjectType typeFileOrFolder, string itemUrl, string newItemUrl, Dictionary<string, object> propsToSet);

        [OperationContract]
        void RemoveGroup(string siteUrl, string strGroupName, string groupUid);

        [OperationContract]
        void AddGroup(string siteUrl, string strGroupName, string strOwnerIdentifier, string strOwnerType, string strDefaultUserLoginName, string strDescription);

        [OperationContract]
        void RemoveRole(string siteUrl, string strRoleName);

        [OperationContract]
        void AddRole(string siteUrl, string strRoleName, string strDescription, int permissionMask);

        [OperationContract]
        void AddUserToRole(string siteUrl, string strRoleName, string strUserName, string strUserLoginName, string strUserEmail, string strUserNotes);

        [OperationContract]
        string GetRolesAndPermissionsForSite(string siteUrl);

        [OperationContract]
        string GetUserCollectionFromSite(string siteUrl);

        [OperationContract]
        string GetUserInfo(string siteUrl, string strUserLoginName);

        [OperationContract]
        string GetRoleInfo(string siteUrl, string strRoleName);

        [OperationContract]
        string GetUserCollectionFromRole(string siteUrl, string strRoleName);

        [OperationContract]
        string GetGroupCollectionFromRole(string siteUrl, string strRoleName);

        [OperationContract]
        string GetGroupInfo(string siteUrl, string strGroupName);

        [OperationContract]
        string GetUserCollectionFromGroup(string siteUrl, string strGroupName);

        [OperationContract]
        string GetRoleCollectionFromWeb(string siteUrl);

        [OperationContract]
        string GetGroupCollectionFromSite(string siteUrl);

        [OperationContract]
        string GetGroupCollectionFromWeb(string siteUrl);

        [OperationContract]
        void AddUserCollectionToRole(string siteUrl, string roleName, string usersInfoXml);

        [OperationContract]
        void RemoveUserCollectionFromRole(string siteUrl, string roleName, string userLoginNamesXml);

        [OperationContract]
        void AddGroupToRole(string siteUrl, string roleName, string groupName);

        [OperationContract]
        void RemoveGroupFromRole(string siteUrl, string roleName, string groupName);

        [OperationContract]
        void AddUserCollectionToGroup(string siteUrl, string groupName, string usersInfoXml);

        [OperationContract]
        void RemoveUserCollectionFromGroup(string siteUrl, string groupName, string usersInfoXml);

        /// <summary>
        /// This pair takes permissionMask as ulong, while UpdateRoleInfo and AddRole take an int.
        /// An int holds only 32 bits and turns negative when bit 31 is set, whereas a ulong can
        /// also carry bits 32 through 63.
        /// </summary>
        [OperationContract]
        void UpdateRoleDefInfo(string siteUrl, string strOldRoleName, string strRoleName, string strDescription, ulong permissionMask);

        [OperationContract]
        void AddRoleDef(string siteUrl, string strRoleName, string strDescription, ulong permissionMask);

        [OperationContract]
        void BreakInheritance(string siteUrl, Guid listId, string itemType);

        /// <summary>
        /// Takes an array of keys and returns an array of RSPrincipalInfo, so several principals
        /// are handled in one round trip.
        /// </summary>
        [OperationContract]
        RSPrincipalInfo[] ResolvePrincipals(string siteUrl, string[] principalKeys, string principalType, bool addToUserInfoList);

        [OperationContract]
        byte[] GetGlobalTemplateContentTypes();

        [OperationContract]
        byte[] GetGlobalTemplateContentTypesFields();

        [OperationContract]
        string[] GetTemplateFileList(uint lcid);

        [OperationContract]
        byte[] GetTemplateFile(uint lcid, string fileName);

        [OperationContract]
        bool IsSpecialTemplate(string templateName, string setupPath);

        [OperationContract]
        byte[] GetTemplateData(string templatePrefix, string setupPath);

        [OperationContract]
        byte[] GetFeatureTemplateData(String templatePrefix, String setupPath);

        /// <summary>
        /// Returns the schema bytes and also a string through the out parameter result, both in one
        /// buffered reply.
        /// </summary>
        [OperationContract]
        byte[] GetTemplateListSchema(string templatePrefix, string setupPath, string listDir, string derivedListName, out string result);

        [OperationContract]
        byte[] GetTemplateBaseXml(uint lcid);

        [OperationContract]
        string[] GetRemoteDirectoryFiles(string remoteDirectory, string searchPattern);

        [OperationContract]
        string[] GetRemoteDirectoryDirectories(string remoteDirectory);

        [OperationContract]
        bool GetRemoteDirectoryExists(string remoteDirectory);

        [OperationContract]
        bool GetRemoteFileExists(string remoteFileName);

        [OperationContract]
        byte[] GetRemoteFile(string remoteFileName);

        [OperationContract]
        bool UrlExists(string url);

        /// <summary>
        /// An IEnumerable return is serialized as a complete collection before the reply is sent,
        /// and the client receives it already filled. It is never read lazily across the wire; the
        /// same applies to GetDeploymentItems.
        /// </summary>
        [OperationContract]
        IEnumerable<MembershipProvider> GetMembershipProviders();

        [OperationContract]
        List<ADEntity> GetMembershipProviderUsers(string providerName);

        [OperationContract]
        ReadDomainListResponse GetTrustedDomainListFromRemote(ReadDomainListRequest readDomainRequest);

        [OperationContract]
        ContentTypes.SPFieldData[] GetSiteColumns(string siteUrl);
        [OperationContract]
        ContentTypes.GetContentTypesResponse GetSiteContentTypes(ContentTypes.GetSiteContentTypesRequest request);
        [OperationContract]
        ContentTypes.GetContentTypesResponse GetAllSiteContentTypes(ContentTypes.GetSiteContentTypesRequest request);
        [OperationContract]
        ContentTypes.GetContentTypesResponse GetAllListContentTypes(ContentTypes.GetListContentTypesRequest request);
        [OperationContract]
        ContentTypes.SPContentTypeData AddContentTypesToList(string parentContentTypeId, string listParentUrl, Guid listId, string contentTypeFoundUrl);
        [OperationContract]
        ContentTypes.CreateContentTypesResponse AddContentTypesToSite(ContentTypes.CreateContentTypesRequest request);
        [OperationContract]
        bool RemoveContentTypeFromList(string parentContentTypeId, string siteUrl, Guid listId);
        [OperationContract]
        ContentTypes.SPFieldData[] CreateSiteColumns(string siteUrl, ContentTypes.SPFieldData[] siteColumnsToAdd);
        /// <summary>
        /// Takes no arguments, so the renamed columns it reports can only come from state the
        /// service holds. Under this session-bound contract, that state may depend on earlier calls
        /// on the same channel.
        /// </summary>
        [OperationContract]
        RenamedSiteCol[] GetRenamedColumnsInfo();

        [OperationContract]
        ContentTypes.SPFieldData[] GetSiteColumnsToAdd(string siteUrl, ContentTypes.SPFieldData[] siteColumns);

        [OperationContract]
        ContentTypes.SPContentTypeData CreateContentTypesInList(string contentTypeName, string listParentUrl, Guid listId, string spContentTypeId);

        [OperationContract]
        ContentTypeWebReference GetContentTypeIdFromParentSites(string listParentUrl, ContentTypes.SPContentTypeData spContentTypeData);

        [OperationContract]
        void DeleteExtraFieldsFromDefaultCT(string siteUrl, string strListName, string contentTypeName, List<string> fieldsToBeRemoved);

        [OperationContract]
        void AddMissingPropertiesFieldToMappedCT(string siteUrl, string strListName, string contentTypeName, List<string> fieldsToBeAdded, string folderId);

        [OperationContract]
        string AddRemoveContentTypeFields(string siteUrl, string strListName, string contentTypeName,
            List<string> deleteFieldListName,
            List<string> addFieldListName,
            List<ContentTypes.SPFieldData> listFields, bool isDefaultContentType);

        [OperationContract]
        bool CheckIfContentTypeExistsInSite(string siteUrl, string contentTypeId);

        [OperationContract]
        void ArrangeContentTypeOrder(string siteUrl, Guid listId, List<string> contentType, Dictionary<string, string> renamedCT);

        [OperationContract]
        void DeleteContentType(string siteUrl, Guid listGuid, List<string> extraContentTypesAddedOnNewlyCreatedList);

        [OperationContract]
        void UpdateReadOnlyAndSealedPropertyOfListContentType(string siteUrl, Guid listGuid, string contentTypeName, bool isReadOnly, bool isSealed);

        [OperationContract]
        bool UpdateLookupSiteColumns(string siteUrl, Dictionary<string, string> lookupSiteColumns);

        [OperationContract]
        string GetLookupSourceFieldType(string siteUrl, Guid listId, string lookupField);

        [OperationContract]
        RssSettings.SPRssSettings GetListRssSettings(string siteUrl, Guid listId);

        [OperationContract]
        void AddListRssSettings(string siteUrl, Guid listId, RssSettings.SPRssSettings rssSettings);

        [OperationContract]
        List<MetaDataDefaults> GetListFoldersDefaultValues(string siteUrl, Guid listId, string folderName);

        [OperationContract]
        List<MetaDataDefaults> GetListMetaDataDefaults(string siteUrl, Guid listId);

        /// <summary>
        /// Besides the returned collection, errors and failedWebParts come back as out arrays. One
        /// reply can therefore report problem web parts alongside the ones that were returned.
        /// </summary>
        [OperationContract]
        TzSPWebPartCollection GetPageWebPartCollection(string siteUrl, string pageUrl, out string[] errors, out TzWebPartInfo[] failedWebParts);

        [OperationContract]
        string[] GetZoneInfoProgId(string siteUrl, string pageUrl);

        /// <summary>
        /// newWebParts and warning are returned through out parameters alongside the bool result.
        /// AddWebPartsToWikiPage follows the same pattern and adds the wiki and replace flags.
        /// </summary>
        [OperationContract]
        bool AddWebPartsToPage(string siteUrl, string pageUrl, TzSPWebPartCollection webParts, out TzSPWebPartCollection newWebParts, out string warning);

        [OperationContract]
        bool AddWebPartsToWikiPage(string siteUrl, string pageUrl, TzSPWebPartCollection webParts, bool isEnterpriseWikiSite, bool replaceExistingPageContent, out TzSPWebPartCollection newWebParts, out string warning);

        [OperationContract]
        bool RemoveExistingWebParts(string siteUrl, string pageUrl);

        /// <summary>
        /// excludedCurrentNavUrlsWithGuid is a non-generic Hashtable, so both its keys and values
        /// are typed object and must be types the serializer knows. The same holds for
        /// excludedUrlsWithGuid in UpdateSiteTopNavigationBar.
        /// </summary>
        [OperationContract]
        void UpdateSiteQuickLaunch(string siteUrl, string quickLaunch, bool inheritCurrentNavigation, bool includeSubSiteNavigation, bool includePageNavigation, Hashtable excludedCurrentNavUrlsWithGuid);

        [OperationContract]
        List<string> UpdateSiteTopNavigationBar(string siteUrl, string topNavigationBar, bool includeSubSiteNavigation, bool includePageNavigation, bool onTopNavigationBar, bool inheritParentNavigationBar, bool isParentDeploySourceNull, Hashtable excludedUrlsWithGuid);

        [OperationContract]
        IEnumerable<DeploymentListItem> GetDeploymentItems(string siteURL, string listId, DeployerOptionsValues options);
    }

    /// <summary>
    /// SessionMode.NotAllowed means no session is kept, so each call must carry everything it needs
    /// in its own request. Keeping these operations in a separate contract allows them to have
    /// their own endpoint and binding, such as one using streamed transfer, while IRemoteDeployer
    /// keeps a session-capable binding.
    /// </summary>
    [ServiceContract(Namespace = "http://Talnelio.Common.SPS2007Handler", SessionMode = SessionMode.NotAllowed)]
    public interface IRemoteDeployerStreaming
    {

        /// <summary>
        /// The four operations below each take one request object and return one response object.
        /// The attribute adds string[] to the types the serializer accepts for members declared
        /// more loosely.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(string[]))] AddListItemResponse UploadDocumentVersion(UploadDocumentRequest uploadMessage);

        [OperationContract]
        [ServiceKnownType(typeof(string[]))] DownloadDocumentResponse DownloadDocumentVersion(DownloadDocumentRequest req);

        [OperationContract]
        [ServiceKnownType(typeof(string[]))] DownloadItemAttachmentResponse DownloadItemAttachment(DownloadItemAttachmentRequest req);
        
        [OperationContract]
        [ServiceKnownType(typeof(string[]))] AddListItemResponse AddListItemVersions(AddListItemsRequest newItemRequest);

        /// <summary>
        /// With a Stream return, the reply body is the stream itself. Under streamed transfer mode
        /// it can be sent in pieces instead of being held whole in memory, and no out parameter can
        /// be added next to it.
        /// </summary>
        [OperationContract]
        Stream GetCustomGlobalTemplateFile(string templateName);

        [OperationContract]
        Stream GetCustomTemplateFile(string templateUrl);

        [OperationContract]
        UploadInfoPathTemplateResponse UploadInfoPathTemplate(UploadInfoPathTemplateRequest uploadRequest);


    }

    /// <summary>
    /// Because there is no ServiceContract attribute, these members are ordinary .NET calls rather
    /// than wire operations. Parameters typed Object let callers pass object model instances
    /// without this contracts assembly declaring their types, so each implementation must cast them
    /// back.
    /// </summary>
    public interface IUtilities
    {
        XmlDocument RetrieveFeatureListTemplateSchemaXml(Guid featureId, string listName, uint lcid);
        bool HandleListDataValidationException(Exception errException, out string validationMessage);
        List<Guid> SpecialFieldsToBeModified { get; }
        string GetCurrentQualifiedAssemblyName(string fullyQualifiedAssemblyName);
        bool HandleDefaultViewConflict(int listTemplateType);
        void UpdateManagedMetadataField(XmlNode fieldNode, Object field);
        /// <summary>
        /// UpdateTermStore, GetTermsOfTermSet, GetListFoldersDefaultValues and
        /// GetListMetaDataDefaults have the same signatures as in IRemoteDeployer. A class
        /// implementing both interfaces can satisfy each pair with one public method.
        /// </summary>
        List<string> UpdateTermStore(String listUrl, List<string> terms, String listName, String propName);
        List<String> GetTermsOfTermSet(string siteUrl, string sspId, string termSetId, string anchorId);
        Object GetTaxonomyFieldValuesForDeployer(Object spItem, Object spField);
        /// <summary>
        /// These two overloads differ only by siteUrl. Overloading by name is allowed here because
        /// this is not a service contract; in IRemoteDeployer, each overload would need a distinct
        /// Name.
        /// </summary>
        Int32 GetWssIdByTermId(Object rootWeb, Guid termId);
        Int32 GetWssIdByTermId(Object rootWeb, Guid termId, string siteUrl);
        void SetTaxonomyFieldValue(Object spItem, Dictionary<object, List<string>> taxonomyFields);
        void SetBusinessDataValue(Object spItem, Object spField, string value);
        bool ModifyViewFlags(string siteUrl, System.Guid listGuid, string viewUrl, bool orderedView);
        Dictionary<string, bool> GetNavigationFlags(string siteUrl);
        void UpdateNavigationFlags(string siteUrl, bool includeSubSiteNavigation, bool includePageNavigation, bool isGlobal);
        Dictionary<string, string> FieldsWithDiffInternalAndStaticName(string siteUrl, System.Guid listGuid, Dictionary<string, string> sourceTargetFields);
        string ListNameFromWebPart(TzSPWebPart srcWebPart, WebPart targetWebPart);
        string TargetViewId(TzSPWebPart srcWebPart, WebPart targetWebPart);
        List<MetaDataDefaults> GetListFoldersDefaultValues(string siteUrl, Guid listId, string folderName);
        List<MetaDataDefaults> GetListMetaDataDefaults(string siteUrl, Guid listId);
        bool SharepointIsWSSVersion { get; }
        bool FeatureIsCompatible(Object featureDefinition);
        int GetSPMajorVersion();
        /// <summary>
        /// Unlike the IRemoteDeployer operation of the same name, this one takes the list as an
        /// Object instead of siteUrl and a Guid. One method therefore cannot satisfy both.
        /// </summary>
        void ProvisionDocumentSet(Object objList, string listItemId);
        void AddtoQuickLaunch(Object spweb, Object node);
        void FixRecurrenceOnCalenderView(Object currentView);
        void OrderQuickLaunch(string[] title, string url);
    }

    /// <summary>
    /// Values follow declaration order: Fatal is 0, Error 1, Warning 2 and Info 3. Inserting a
    /// member in the middle shifts the numbers of every member after it, and EnumMember marks each
    /// name for the data contract serializer.
    /// </summary>
    public enum LogEntryType
    {
        [EnumMember]
        Fatal,
        [EnumMember]
        Error,
        [EnumMember]
        Warning,
        [EnumMember]
        Info
    }
}

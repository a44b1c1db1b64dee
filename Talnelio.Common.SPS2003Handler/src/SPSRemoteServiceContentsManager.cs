using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.Xml;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPS2007LicenseService;
using Talnelio.Common.SPS2007LinkResolverService;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// The part SPS2007ContentsManager and 048's SPRemoteContentsManager share: both reach SharePoint
    /// through the remote deployer service (IRemoteDeployer, endpoint named by
    /// RSEndPointConfigurationName), and the members below are the same call on it for both.
    /// </summary>
    public abstract class SPSRemoteServiceContentsManager : SPSContentsManager
    {
        private ChannelFactory<IRemoteDeployer> _remoteFactory;
        private IRemoteDeployer _remoteService;

        protected SPSRemoteServiceContentsManager(SPS2003NetworkConfiguration netConfig, ADSecurityEntityCollection globalADUserList)
            : base(netConfig, globalADUserList)
        {
        }

        public LicenseActionDetails LicenseActionDetails { get; set; }

        public Dictionary<string, string> AddedMissingProperties { get; set; }

        public override bool GetRemoteDirectoryExists(string remoteDirectory) {
            return RemoteService.GetRemoteDirectoryExists(remoteDirectory);
        }

        public override string[] GetRemoteDirectoryFiles(string remoteDirectory, string searchPattern) {
            return RemoteService.GetRemoteDirectoryFiles(remoteDirectory, searchPattern);
        }

        public override byte[] GetRemoteFile(string remoteFileName) {
            return RemoteService.GetRemoteFile(remoteFileName);
        }

        public override XmlNode GetListCollection(Site site) {
            return ToXmlNode(RemoteService.GetListCollection(site.Url));
        }

        public override XmlNode GetListItems(Site site, string listName, string viewName, XmlNode ndQuery, XmlNode ndViewFields, string rowLimit, XmlNode ndQueryOptions, string strWebId) {
            return ToXmlNode(RemoteService.GetListItems(site.Url, listName, viewName, ndQuery?.OuterXml, ndViewFields?.OuterXml, rowLimit,
                ndQueryOptions?.OuterXml, strWebId));
        }

        public override List<MetaDataDefaults> GetMetaDataDefaults(SPList list, string folderName) {
            return RemoteService.GetListFoldersDefaultValues(list.ParentSite.Url, list.Guid, folderName);
        }

        public override bool CheckPermissions(string sharepointBuildVersion, bool lite) {
            CheckPermissionResult result = RemoteService.CheckPermissions();
            this.LogER("Remote service permission check: {0}", result.Success ? "succeeded" : "failed");
            return result.Success;
        }

        public override bool UpdateLookupSiteColumns(string targetUrl, Dictionary<string, string> lookupSiteColumns) {
            return RemoteService.UpdateLookupSiteColumns(targetUrl, lookupSiteColumns);
        }

        public override string GetLookupSourceFieldType(string siteUrl, Guid listId, string lookupField) {
            return RemoteService.GetLookupSourceFieldType(siteUrl, listId, lookupField);
        }

        public override void CreateRssSettingsInList(SPList list) {
            if (list.RssSettings != null)
                RemoteService.AddListRssSettings(list.ParentSite.Url, list.Guid, list.RssSettings);
        }

        public override SPList CreateListFromListTemplate(Site parentSite, string title, string templateName) {
            Guid listId = RemoteService.CreateListFromListTemplate(parentSite.Url, title, templateName);
            return new SPList(title, null, parentSite, listId);
        }

        protected override SPLanguage[] GetLanguages(string adminWebSiteUrl) {
            return GetLanguages();
        }

        public override List<string> UpdateTermStore(string listUrl, List<string> terms, string listName, string propName) {
            return RemoteService.UpdateTermStore(listUrl, terms, listName, propName);
        }

        public override List<string> GetTermsOfTermSet(string siteUrl, string sspId, string termSetId, string anchorId) {
            return RemoteService.GetTermsOfTermSet(siteUrl, sspId, termSetId, anchorId);
        }

        protected override bool CanPropertyBeModified(Property property) {
            return SPSUtils.Can2007PropertyBeModified(property);
        }

        protected override IList<string> GetAllSubWebCollection(string siteUrl) {
            XmlNode webs = ToXmlNode(RemoteService.GetAllSubWebCollection(siteUrl));
            var urls = new List<string>();
            if (webs != null)
                foreach (XmlNode web in webs.SelectNodes("Web"))
                    urls.Add(SPSUtils.GetNodeAttr(web, "URL"));
            return urls;
        }

        public override bool DeleteList(SPList list) {
            RemoteService.DeleteList(list.ParentSite.Url, list.Guid.ToString());
            return true;
        }

        public override bool DeleteDocument(Item item, string siteurl, string listurl) {
            return DeleteListItemById(item, listurl, siteurl);
        }

        protected override bool DeleteListItemById(SPList list, Item item) {
            RemoteService.DeleteListItemById(list.ParentSite.Url, list.Guid, item.IdAsInt, (item as ListItem)?.IsWelcomePage ?? false);
            return true;
        }

        protected override bool DeleteListItemById(Item item, string listGUID, string parentSite) {
            RemoteService.DeleteListItemById(parentSite, new Guid(listGUID), item.IdAsInt, (item as ListItem)?.IsWelcomePage ?? false);
            return true;
        }

        public override bool DeleteSite(string url) {
            return RemoteService.DeleteSite(url);
        }

        protected override XmlNode GetVersions(Item item, string fullItemUrl) {
            return ToXmlNode(RemoteService.GetVersions(item.List.ParentSite.Url, fullItemUrl));
        }

        protected override void SetSiteTitleAndDesc(string siteUrl, uint lcid, string title, string description, bool inheritNavigation) {
            RemoteService.SetSiteTitleAndDescription(siteUrl, title, description, inheritNavigation);
        }

        protected override string ConcreteAddAttachments(Item item, string filename, byte[] data) {
            return RemoteService.AddAttachment(item.List.ParentSite.Url, item.List.Guid.ToString(), item.IdAsInt.ToString(), filename, data);
        }

        protected override void AddRole(Site site, SPRole role, int permissionMask) {
            RemoteService.AddRole(site.Url, role.Name, role.Description, permissionMask);
        }

        protected override void RemoveRole(Site site, string roleName) {
            RemoteService.RemoveRole(site.Url, roleName);
        }

        protected override void AddGroupToRole(Site site, SPGroup group, string roleName) {
            RemoteService.AddGroupToRole(site.Url, roleName, group.Name);
        }

        protected override void RemoveGroupFromRole(Site site, SPGroup group, string roleName) {
            RemoteService.RemoveGroupFromRole(site.Url, roleName, group.Name);
        }

        protected override void UpdateRoleInfo(Site site, string strOldRoleName, string strRoleName, string strDescription, int permissionMask) {
            RemoteService.UpdateRoleInfo(site.Url, strOldRoleName, strRoleName, strDescription, permissionMask);
        }

        public override void RemoveCrossSiteGroup(Site site, string groupName, string groupUid) {
            RemoteService.RemoveGroup(site.Url, groupName, groupUid);
        }

        protected override void SetSiteSecurityInheritance(Site site, bool inherit) {
            if (inherit)
                RemoteService.ResetSiteRoleInheritance(site.Url);
            else
                RemoteService.BreakSiteRoleInheritance(site.Url, true);
        }

        protected override void ResetListInheritPermission(SPList list) {
            RemoteService.ResetListRoleInheritance(list.ParentSite.Url, list.Guid);
        }

        protected override void BreakListInheritance(ISPSecurityElement listOrSite) {
            if (listOrSite is SPList list)
                RemoteService.BreakListRoleInheritance(list.ParentSite.Url, list.Guid, true);
            else if (listOrSite is Site site)
                RemoteService.BreakSiteRoleInheritance(site.Url, true);
        }

        public override void SetSecurityInheritance(ISPSecurityElement listOrSite, bool inherit) {
            if (listOrSite is Site site)
                SetSiteSecurityInheritance(site, inherit);
            else if (inherit)
                ResetListInheritPermission((SPList)listOrSite);
            else
                BreakListInheritance(listOrSite);
        }

        public override SiteCollection GetRootSitesLite(VirtualServer virtualServer) {
            var sites = new SiteCollection();
            foreach (RootSite rootSite in RemoteService.GetRootSitesLite(virtualServer.Id))
                sites.Add(new Site(rootSite.Id, rootSite.Title, rootSite.Url, rootSite.SiteDbName, null, rootSite.RootSiteId, rootSite.VirtualServerID));
            return sites;
        }

        protected override XmlNode GetWeb(string siteUrl, string webUrl) {
            return ToXmlNode(RemoteService.Webs_GetWeb(siteUrl, webUrl));
        }

        protected override XmlNode GetListXml(string siteUrl, string listName) {
            return ToXmlNode(RemoteService.Lists_GetList(siteUrl, listName));
        }

        public override SPHandlerViewCollection GetViews(SPList partialList) {
            return RemoteService.GetViews(partialList.ParentSite.Url, partialList.Guid);
        }

        public override XmlNode GetIssuesItems(SPList list, string listName, string query, uint rowLimit) {
            return ToXmlNode(RemoteService.GetListItems(list.ParentSite.Url, listName, null, query, null, rowLimit.ToString(), null, null));
        }

        protected override XmlNode ConcreteGetAttachmentCollection(ListItem item) {
            return ToXmlNode(RemoteService.GetAttachmentCollection(item.List.ParentSite.Url, item.List.Guid.ToString(), item.IdAsInt.ToString()));
        }

        protected override XmlNode GetUserCollectionXmlFromGroup(Site site, string groupName) {
            return ToXmlNode(RemoteService.GetUserCollectionFromGroup(site.Url, groupName));
        }

        protected override List<string> GetAdminWebSites(IPAddress ip) {
            return new List<string>(RemoteService.GetAdminWebSites());
        }

        protected override VirtualServer GetVirtualServerById(string url, Guid virtualServerId) {
            VirtualServer virtualServer;
            return GetVirtualServers(true).TryGetValue(virtualServerId.ToString(), out virtualServer) ? virtualServer : null;
        }

        protected override XmlNode GetRoleInfo(Site site, string roleName) {
            return ToXmlNode(RemoteService.GetRoleInfo(site.Url, roleName));
        }

        protected override XmlNode GetUserCollectionFromRole(Site site, SPRole role) {
            return GetUserCollectionFromRole(site, role.Name);
        }

        protected override XmlNode GetUserCollectionFromRole(Site site, string roleName) {
            return ToXmlNode(RemoteService.GetUserCollectionFromRole(site.Url, roleName));
        }

        protected override XmlNode GetGroupCollectionFromRole(Site site, string roleName) {
            return ToXmlNode(RemoteService.GetGroupCollectionFromRole(site.Url, roleName));
        }

        protected override XmlNode GetRoleCollectionFromWeb(Site site) {
            return ToXmlNode(RemoteService.GetRoleCollectionFromWeb(site.Url));
        }

        protected override XmlNode GetGroupCollectionFromWeb(Site site) {
            return ToXmlNode(RemoteService.GetGroupCollectionFromWeb(site.Url));
        }

        protected override uint GetSiteAndWeb(string url, out string siteUrl, out string webUrl) {
            return RemoteService.GetSiteAndWeb(url, out siteUrl, out webUrl);
        }

        protected override bool UrlExists(string url) {
            return RemoteService.UrlExists(url);
        }

        public override List<string> GetTrustedDomainList(NetworkCredential networkCredential) {
            return RemoteService.GetTrustedDomainsList(networkCredential.UserName, networkCredential.Password, networkCredential.Domain);
        }

        public override TzSPWebPartCollection GetPageWebParts(string siteUrl, string pageUrl, string listGuid, string webRelativeUrl, string owner, out string[] errors) {
            TzWebPartInfo[] failedWebParts;
            return RemoteService.GetPageWebPartCollection(siteUrl, pageUrl, out errors, out failedWebParts);
        }

        public override string[] GetZoneInfoProgId(string siteUrl, string pageUrl) {
            return RemoteService.GetZoneInfoProgId(siteUrl, pageUrl);
        }

        public override bool AddWebPartsToPage(string siteUrl, string pageUrl, TzSPWebPartCollection webParts, out TzSPWebPartCollection newWebParts, out string warning) {
            return RemoteService.AddWebPartsToPage(siteUrl, pageUrl, webParts, out newWebParts, out warning);
        }

        public override bool AddWebPartsToWikiPage(string siteUrl, string pageUrl, TzSPWebPartCollection webParts, bool isEnterpriseWikiSite, bool replaceExistingPageContent, out TzSPWebPartCollection newWebParts, out string warning) {
            return RemoteService.AddWebPartsToWikiPage(siteUrl, pageUrl, webParts, isEnterpriseWikiSite, replaceExistingPageContent, out newWebParts, out warning);
        }

        public override bool RemoveExistingWebParts(string siteUrl, string pageUrl) {
            return RemoteService.RemoveExistingWebParts(siteUrl, pageUrl);
        }

        public override void UpdateQuickLaunch(Site commitSite, string quickLaunch, bool inheritCurrentNavigation, bool includeSubSiteNavigation, bool includePageNavigation, Hashtable excludedCurrentNavUrlsWithGuid) {
            RemoteService.UpdateSiteQuickLaunch(commitSite.Url, quickLaunch, inheritCurrentNavigation, includeSubSiteNavigation, includePageNavigation, excludedCurrentNavUrlsWithGuid);
        }

        public override List<string> UpdateTopNavigationBar(Site commitSite, string topNavigationBar, bool includeSubSiteNavigation, bool includePageNavigation, bool onTopNavigationBar, bool inheritParentNavigationBar, bool isParentDeploySourceNull, Hashtable excludedUrlsWithGuid) {
            return RemoteService.UpdateSiteTopNavigationBar(commitSite.Url, topNavigationBar, includeSubSiteNavigation, includePageNavigation, onTopNavigationBar,
                inheritParentNavigationBar, isParentDeploySourceNull, excludedUrlsWithGuid);
        }

        public override bool RegisterItem(RegisterUrlRequest[] itemUrlPairs, string sourceUrl) {
            return LinkResolverServiceClient.RegisterItem(itemUrlPairs, sourceUrl, true);
        }

        public override bool UnRegisterItem(RegisterUrlRequest[] itemUrls, string sourceUrl) {
            return LinkResolverServiceClient.UnRegisterItem(itemUrls, sourceUrl, true);
        }

        public override void UpdateGroupData(string siteUrl, int groupId, string newName, string newDesciption, int newOwnerId, string newOwnerName, string ownerType) {
            RemoteService.UpdateGroupData(siteUrl, groupId, newName, newDesciption, newOwnerId);
        }

        public override void AddUserCollectionToGroup(string siteUrl, string groupName, string usersInfoXml) {
            RemoteService.AddUserCollectionToGroup(siteUrl, groupName, usersInfoXml);
        }

        public override void RemoveUserCollectionFromGroup(string siteUrl, string groupName, string usersInfoXml) {
            RemoteService.RemoveUserCollectionFromGroup(siteUrl, groupName, usersInfoXml);
        }

        public override void SetSiteGroupAssociation(Site site, SPGroup group, int groupAssociation) {
            RemoteService.SetSiteGroupAssociation(site.Url, group.Id, groupAssociation);
        }

        public override void SetSiteGroupCreation(Site site, SPGroup group) {
            RemoteService.SetSiteGroupCreation(site.Url, group.Id);
        }

        protected override string GetAndUpdateServerDomainDetails(string ip) {
            DomainControllerInfo info = RemoteService.GetDomainControllerInfoOfLocalComputer();
            NetworkConfig.SPSServerDomainName = info.DomainName;
            return info.DomainControllerAddress;
        }

        protected override bool CheckConnectivityToAd(string spsServerDomainName, NetworkCredential credential) {
            return RemoteService.IsAdReachable(credential.UserName, credential.Password, spsServerDomainName);
        }

        public override void GetUsersOfMembershipProvidersAsync(ADSecurityEntityCollectionSync globalUsers) {
            MembershipProvidersServices.GetUsersOfMembershipProvidersAsync(this, NetworkConfig.MembershipProvidersToRead ?? new string[0], globalUsers);
        }

        public override bool CheckOut(string documentUrl) {
            return RemoteService.CheckOutFile(documentUrl, documentUrl, "false", null);
        }

        public override bool CheckIn(string documentUrl, string comment) {
            return RemoteService.CheckInFile(documentUrl, documentUrl, comment, "1");
        }

        public override void LoadDefaultResources() {
            Resources = RemoteService.GetStringResources();
        }

        public override SPLanguage[] GetLanguages() {
            return RemoteService.GetLanguages().ConvertAll(language => new SPLanguage(language.LCID, language.DisplayName)).ToArray();
        }

        public override string[] GetServerNames() {
            return Array.ConvertAll(RemoteService.GetServers(), server => server.Name);
        }

        /// <summary>
        /// The channel to the remote deployer service. The contract needs a session, so one channel is
        /// kept; a faulted or closed channel is replaced on the next use.
        /// </summary>
        public IRemoteDeployer RemoteService
        {
            get
            {
                var channel = _remoteService as ICommunicationObject;
                if (channel == null || channel.State == CommunicationState.Faulted || channel.State == CommunicationState.Closed)
                {
                    if (channel != null)
                        channel.Abort();
                    if (_remoteFactory == null)
                        _remoteFactory = new ChannelFactory<IRemoteDeployer>(NetworkConfig.RSEndPointConfigurationName);
                    _remoteService = _remoteFactory.CreateChannel();
                }
                return _remoteService;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                var channel = _remoteService as ICommunicationObject;
                if (channel != null)
                    channel.Abort();
                if (_remoteFactory != null)
                    _remoteFactory.Abort();
                _remoteService = null;
                _remoteFactory = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The trusted domains of the farm's domain, as the remote service reads them. Null when the
        /// call fails.
        /// </summary>
        public ReadDomainListResponse GetDomainList()
        {
            try
            {
                LogWriteLine("Trying to retrieve list of trusted domain using Remote Service");
                return RemoteService.GetTrustedDomainListFromRemote(new ReadDomainListRequest { DomainName = NetworkConfig.SpsServerCredentials.Domain });
            }
            catch (Exception ex)
            {
                LogERWarning("Failed to retrieve list of Trusted Domain on SharePoint", ex);
            }
            return null;
        }

        public bool TestConnectivity()
        {
            return LinkResolverServiceClient.TestConnectivity(true);
        }

        /// <summary>
        /// The service returns SharePoint's XML answers as text; null or empty text gives null.
        /// </summary>
        protected static XmlNode ToXmlNode(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return null;
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        /// <summary>
        /// The name a web application the service sends takes.
        /// </summary>
        protected virtual string RemoteVirtualServerName(SPS2007Handler.VirtualServer remote) {
            return remote.Name;
        }

        protected override Dictionary<string, VirtualServer> GetVirtualServers() {
            var virtualServers = new Dictionary<string, VirtualServer>();
            // ClearCache leaves the cache null.
            if (VirtualServersCache == null)
                VirtualServersCache = new Dictionary<Guid, VirtualServer>();
            foreach (SPS2007Handler.VirtualServer remote in RemoteService.GetVirtualServers())
            {
                var virtualServer = new VirtualServer(remote.Id, remote.Url, RemoteVirtualServerName(remote))
                {
                    AlternateUrls = remote.AlternateUrls,
                    SiteCount = remote.SiteCount,
                    Enabled = remote.Enabled,
                    IsBroken = remote.IsBroken,
                    IsBasic = remote.IsBasic,
                    MaxFilePostSize = remote.MaxFilePostSize,
                    BlockedFileExtensions = new List<string>(remote.BlockedFileExtensions ?? new string[0]),
                    IncludedPaths = remote.IncludedPaths == null ? null : Array.ConvertAll(remote.IncludedPaths,
                        p => new Prefix { Name = p.Name, PrefixType = (PrefixType)(int)p.PrefixType })
                };
                virtualServers[remote.Id.ToString()] = virtualServer;
                VirtualServersCache[remote.Id] = virtualServer;
            }
            return virtualServers;
        }

        /// <summary>
        /// Sends the site's role definitions to the remote service in one &lt;Roles/&gt; document; the
        /// service adds, updates and removes the site's roles to match it.
        /// </summary>
        public virtual void UpdateRoleDefinitionsInSite(Site site)
        {
            var xmlFullRoleDefinitions = new XmlDocument();
            xmlFullRoleDefinitions.LoadXml("<Roles/>");
            foreach (var roleDef in site.RoleDefinitions)
            {
                var roleXml = new XmlDocument();
                roleXml.LoadXml(roleDef.Xml);
                xmlFullRoleDefinitions.DocumentElement.AppendChild(xmlFullRoleDefinitions.ImportNode(roleXml.DocumentElement, true));
            }
            RemoteService.SetSiteRoles(site.Url, xmlFullRoleDefinitions.OuterXml);
        }

        public override SPSTemplateManager TemplateManager {
            get { return _templateManager ?? (_templateManager = new SPS2007TemplateManager(this)); }
        }

        public override SPSFeatureManager FeatureManager {
            get { return _featureManager ?? (_featureManager = new SPS2007FeatureManager(this)); }
        }

        public override bool RenameList(Site parentSite, SPList list, string newName) {
            throw NotInFirstCommit();
        }

        public override void CreateContentTypeInList(SPList list, bool isNewlyCreatedList, Dictionary<string, string> addedProperty) {
            throw NotInFirstCommit();
        }

        protected override SPList CreateList(SPList listToCreate, bool retrieveExisting, ErrorInfo priorErrorInfo, Dictionary<string, string> mappedCTsName, List<SPContentTypeData> sourceListCTs, List<SPContentTypeData> mappedCTObject) {
            throw NotInFirstCommit();
        }

        public override Folder CreateFolder(Folder folder) {
            throw NotInFirstCommit();
        }

        protected override ListItemCollection UploadOrAddListItemVersions(ListItemCollection destItems, ErrorInfo priorErrorInfo, bool overwrite, int maximumUploadTime) {
            throw NotInFirstCommit();
        }

        public override bool SetListProperties(SPList list) {
            throw NotInFirstCommit();
        }

        public override bool DeleteProperty(SPList list, Property prop) {
            throw NotInFirstCommit();
        }

        protected override Item SetItemProperty(Item item, bool updateDb, bool usePropertySetCache) {
            throw NotInFirstCommit();
        }

        protected override bool CreateTaxonomyField(SPList list, Property prop) {
            throw NotInFirstCommit();
        }

        protected override string UpdateList(SPList list, XmlElement ndFields, bool create, string listVersion) {
            throw NotInFirstCommit();
        }

        protected override void HandlePropertyValues(SPList list, Property sourceProp, bool bCreate, XmlDocument xmlDoc, XmlElement ndField, out bool propertyNeedUpdate) {
            throw NotInFirstCommit();
        }

        protected override bool SetListItemSystemProperties(ListItem item, DateTime? createdDateVal, DateTime? lastModifiedVal, object author, object editor, DateTime discussionLastUpdated, string title) {
            throw NotInFirstCommit();
        }

        protected override string GetDocumentParams(string fileUrl, PropertyCollection adjustedProperties) {
            throw NotInFirstCommit();
        }

        protected override SPUser AddSiteUser(Site site, string userName, string roleName) {
            throw NotInFirstCommit();
        }

        protected override string CreateRootSite(Site site, SPWebTemplate webTemplate, string portalUrl, string portalName) {
            throw NotInFirstCommit();
        }

        protected override void SettingRootSitePermissions(Site site) {
            throw NotInFirstCommit();
        }

        protected override Site CreateSubSite(Site site, SPWebTemplate webTemplate, ErrorInfo errorInfo, Site portalSite, string customWebFeatureId) {
            throw NotInFirstCommit();
        }

        public override void UpdateACL(ISPSecurityElement listOrSite) {
            throw NotInFirstCommit();
        }

        public override SPGroup CreateCrossSiteGroup(Site site, SPGroup csGroup) {
            throw NotInFirstCommit();
        }

        public override void AddUserToSite(Site site, SPUser user) {
            throw NotInFirstCommit();
        }

        protected override uint GetWebProperties(Site site, SPWeb web, out string permissions, out string strRoles, out string[] vRolesUsers, out string[] vRolesGroups, bool readNavigation) {
            throw NotInFirstCommit();
        }

        protected override void GetRolesAndRoleDefinitions(Site site, SPWeb web) {
            throw NotInFirstCommit();
        }

        protected override void GetWebSecurity(Site site, SPWeb web, string permissionsStr, string strRoles, string[] vRolesUsers, string[] vRolesGroups, SPPermissionCollection permissions, SPRoleCollection roles) {
            throw NotInFirstCommit();
        }

        protected override Site GetRootSiteByToken(VirtualServer virtualServer, string siteUrlPath) {
            throw NotInFirstCommit();
        }

        public override SiteCollection GetSubSites(Site site, bool lite, string specificItemUrl, bool readNavigation) {
            throw NotInFirstCommit();
        }

        protected override void GetListPermissions(SPList newList) {
            throw NotInFirstCommit();
        }

        protected override string GetListVersion(SPList list) {
            throw NotInFirstCommit();
        }

        protected override Guid GetDefaultView(SPList list) {
            throw NotInFirstCommit();
        }

        protected override string GetSPSDocId(SPList list, string itemUrl) {
            throw NotInFirstCommit();
        }

        protected override void BuildDiscussionItemsHierarchy(Dictionary<string, DiscussionItem> discussionItems, SPList list, bool readVersions) {
            throw NotInFirstCommit();
        }

        protected override bool HandleItemVersions(SPList list, Dictionary<string, Item> items, Item newItem, Dictionary<string, DiscussionItem> discussionItems, bool dontAddDirectlyToItems, bool readAllVersions) {
            throw NotInFirstCommit();
        }

        protected override XmlElement CreateQueryNode(XmlDocument xmlDoc, SPList list, string queryOrderBy, bool readOnlyFolders) {
            throw NotInFirstCommit();
        }

        public override SPPermissionCollection GetPermissionCollection(ISPSecurityElement listOrSite) {
            throw NotInFirstCommit();
        }

        protected override bool ReadListsFolders(SPList list) {
            throw NotInFirstCommit();
        }

        public override bool UpdateTargetItemPropertiesIncremental(InfoItem sourceItem, string parentWeb, string parentListId, ListItem convertedItem, bool requireVersionNumberOnly, ref int itemVersionNumber) {
            throw NotInFirstCommit();
        }

        public override bool ItemExistsOffline(string parentWeb, string parentList, string parentListId, string uniqueProperty) {
            throw NotInFirstCommit();
        }

        public override bool FetchAndFillTargetListItems(string parentWeb, string parentList, string parentListId, string uniqueProperty) {
            throw NotInFirstCommit();
        }

        public override void UpdateCrossSiteGroup(Site site, SPGroup group, bool getExistingGroupById) {
            throw NotInFirstCommit();
        }
    }
}

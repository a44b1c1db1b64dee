using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Xml;
using Talnelio.Common.Db;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPS2007LinkResolverService;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// SPS2003ContentsManager's versions of the SPSContentsManager abstract members that its other
    /// files do not hold: through the SharePoint 2003 web service wrappers where they serve. The members
    /// that throw NotSupportedException are not in the first commit.
    /// </summary>
    public partial class SPS2003ContentsManager
    {
        public override SPSTemplateManager TemplateManager {
            get { throw new NotSupportedException("SPS2003ContentsManager.TemplateManager: not in the first commit"); }
        }

        public override SPSFeatureManager FeatureManager {
            get { throw new NotSupportedException("SPS2003ContentsManager.FeatureManager: not in the first commit"); }
        }

        public override bool GetRemoteDirectoryExists(string remoteDirectory) {
            throw new NotSupportedException("SPS2003ContentsManager.GetRemoteDirectoryExists: not in the first commit");
        }

        public override string[] GetRemoteDirectoryFiles(string remoteDirectory, string searchPattern) {
            throw new NotSupportedException("SPS2003ContentsManager.GetRemoteDirectoryFiles: not in the first commit");
        }

        public override byte[] GetRemoteFile(string remoteFileName) {
            throw new NotSupportedException("SPS2003ContentsManager.GetRemoteFile: not in the first commit");
        }

        public override XmlNode GetListCollection(Site site) {
            throw new NotSupportedException("SPS2003ContentsManager.GetListCollection: not in the first commit");
        }

        public override XmlNode GetListItems(Site site, string listName, string viewName, XmlNode ndQuery, XmlNode ndViewFields, string rowLimit, XmlNode ndQueryOptions, string strWebId) {
            throw new NotSupportedException("SPS2003ContentsManager.GetListItems: not in the first commit");
        }

        public override List<MetaDataDefaults> GetMetaDataDefaults(SPList list, string folderName) {
            throw new NotSupportedException("SPS2003ContentsManager.GetMetaDataDefaults: not in the first commit");
        }

        public override bool RenameList(Site parentSite, SPList list, string newName) {
            throw new NotSupportedException("SPS2003ContentsManager.RenameList: not in the first commit");
        }

        public override bool RenameFolder(Item item, string newName) {
            throw new NotSupportedException("SPS2003ContentsManager.RenameFolder: not in the first commit");
        }

        public override bool RenameFile(ListItem item, string newName) {
            throw new NotSupportedException("SPS2003ContentsManager.RenameFile: not in the first commit");
        }

        public override void CreateContentTypeInList(SPList list, bool isNewlyCreatedList, Dictionary<string, string> addedProperty) {
            throw new NotSupportedException("SPS2003ContentsManager.CreateContentTypeInList: not in the first commit");
        }

        public override bool UpdateLookupSiteColumns(string targetUrl, Dictionary<string, string> lookupSiteColumns) {
            throw new NotSupportedException("SPS2003ContentsManager.UpdateLookupSiteColumns: not in the first commit");
        }

        public override string GetLookupSourceFieldType(string siteUrl, Guid listId, string lookupField) {
            throw new NotSupportedException("SPS2003ContentsManager.GetLookupSourceFieldType: not in the first commit");
        }

        public override void CreateRssSettingsInList(SPList list) {
            throw new NotSupportedException("SPS2003ContentsManager.CreateRssSettingsInList: not in the first commit");
        }

        protected override SPList CreateList(SPList listToCreate, bool retrieveExisting, ErrorInfo priorErrorInfo, Dictionary<string, string> mappedCTsName, List<SPContentTypeData> sourceListCTs, List<SPContentTypeData> mappedCTObject) {
            throw new NotSupportedException("SPS2003ContentsManager.CreateList: not in the first commit");
        }

        public override SPList CreateListFromListTemplate(Site parentSite, string title, string templateName) {
            throw new NotSupportedException("SPS2003ContentsManager.CreateListFromListTemplate: not in the first commit");
        }

        protected override ListItemCollection UploadOrAddListItemVersions(ListItemCollection destItems, ErrorInfo priorErrorInfo, bool overwrite, int maximumUploadTime) {
            throw new NotSupportedException("SPS2003ContentsManager.UploadOrAddListItemVersions: not in the first commit");
        }

        public override bool SetListProperties(SPList list) {
            throw new NotSupportedException("SPS2003ContentsManager.SetListProperties: not in the first commit");
        }

        protected override SPLanguage[] GetLanguages(string adminWebSiteUrl) {
            throw new NotSupportedException("SPS2003ContentsManager.GetLanguages: not in the first commit");
        }

        public override bool DeleteProperty(SPList list, Property prop) {
            throw new NotSupportedException("SPS2003ContentsManager.DeleteProperty: not in the first commit");
        }

        public override List<string> UpdateTermStore(string listUrl, List<string> terms, string listName, string propName) {
            throw new NotSupportedException("SPS2003ContentsManager.UpdateTermStore: not in the first commit");
        }

        public override List<string> GetTermsOfTermSet(string siteUrl, string sspId, string termSetId, string anchorId) {
            throw new NotSupportedException("SPS2003ContentsManager.GetTermsOfTermSet: not in the first commit");
        }

        protected override bool CanPropertyBeModified(Property property) {
            return SPSUtils.Can2003PropertyBeModified(property);
        }

        protected override Item SetItemProperty(Item item, bool updateDb, bool usePropertySetCache) {
            throw new NotSupportedException("SPS2003ContentsManager.SetItemProperty: not in the first commit");
        }

        protected override string UpdateList(SPList list, XmlElement ndFields, bool create, string listVersion) {
            throw new NotSupportedException("SPS2003ContentsManager.UpdateList: not in the first commit");
        }

        protected override void HandlePropertyValues(SPList list, Property sourceProp, bool bCreate, XmlDocument xmlDoc, XmlElement ndField, out bool propertyNeedUpdate) {
            throw new NotSupportedException("SPS2003ContentsManager.HandlePropertyValues: not in the first commit");
        }

        protected override IList<string> GetAllSubWebCollection(string siteUrl) {
            XmlNode webs = _websWs.GetAllSubWebCollection(siteUrl);
            var urls = new List<string>();
            if (webs != null)
                foreach (XmlNode web in webs.ChildNodes)
                    if (web.NodeType == XmlNodeType.Element)
                        urls.Add(SPSUtils.GetNodeAttr(web, "Url"));
            return urls;
        }

        public override bool DeleteList(SPList list) {
            throw new NotSupportedException("SPS2003ContentsManager.DeleteList: not in the first commit");
        }

        public override bool DeleteDocument(Item item) {
            throw new NotSupportedException("SPS2003ContentsManager.DeleteDocument: not in the first commit");
        }

        public override bool DeleteDocument(Item item, string siteurl, string listurl) {
            throw new NotSupportedException("SPS2003ContentsManager.DeleteDocument: not in the first commit");
        }

        protected override bool DeleteListItemById(SPList list, Item item) {
            throw new NotSupportedException("SPS2003ContentsManager.DeleteListItemById: not in the first commit");
        }

        protected override bool DeleteListItemById(Item item, string listGUID, string parentSite) {
            throw new NotSupportedException("SPS2003ContentsManager.DeleteListItemById: not in the first commit");
        }

        public override bool DeleteSite(string url) {
            throw new NotSupportedException("SPS2003ContentsManager.DeleteSite: not in the first commit");
        }

        protected override XmlNode GetVersions(Item item, string fullItemUrl) {
            return _versionsWs.GetVersions(item.List.ParentSite.Url, fullItemUrl);
        }

        protected override string GetDocumentParams(string fileUrl, PropertyCollection adjustedProperties) {
            throw new NotSupportedException("SPS2003ContentsManager.GetDocumentParams: not in the first commit");
        }

        protected override void SetSiteTitleAndDesc(string siteUrl, uint lcid, string title, string description, bool inheritNavigation) {
            throw new NotSupportedException("SPS2003ContentsManager.SetSiteTitleAndDesc: not in the first commit");
        }

        protected override string CreateRootSite(Site site, SPWebTemplate webTemplate, string portalUrl, string portalName) {
            throw new NotSupportedException("SPS2003ContentsManager.CreateRootSite: not in the first commit");
        }

        protected override void SettingRootSitePermissions(Site site) {
            throw new NotSupportedException("SPS2003ContentsManager.SettingRootSitePermissions: not in the first commit");
        }

        protected override Site CreateSubSite(Site site, SPWebTemplate webTemplate, ErrorInfo errorInfo, Site portalSite, string customWebFeatureId) {
            throw new NotSupportedException("SPS2003ContentsManager.CreateSubSite: not in the first commit");
        }

        protected override string ConcreteAddAttachments(Item item, string filename, byte[] data) {
            throw new NotSupportedException("SPS2003ContentsManager.ConcreteAddAttachments: not in the first commit");
        }

        public override void UpdateACL(ISPSecurityElement listOrSite) {
            throw new NotSupportedException("SPS2003ContentsManager.UpdateACL: not in the first commit");
        }

        protected override void AddRole(Site site, SPRole role, int permissionMask) {
            _userGroupWs.AddRole(site.Url, role.Name, role.Description, permissionMask);
        }

        protected override void RemoveRole(Site site, string roleName) {
            _userGroupWs.RemoveRole(site.Url, roleName);
        }

        protected override void AddUserCollectionToRole(Site site, Dictionary<string, SPUser> usersToAdd, string roleName) {
            throw new NotSupportedException("SPS2003ContentsManager.AddUserCollectionToRole: not in the first commit");
        }

        protected override void RemoveUserCollectionFromRole(Site site, Dictionary<string, SPUser> usersToDelete, string roleName) {
            throw new NotSupportedException("SPS2003ContentsManager.RemoveUserCollectionFromRole: not in the first commit");
        }

        protected override void AddGroupToRole(Site site, SPGroup group, string roleName) {
            _userGroupWs.AddGroupToRole(site.Url, roleName, group.Name);
        }

        protected override void RemoveGroupFromRole(Site site, SPGroup group, string roleName) {
            _userGroupWs.RemoveGroupFromRole(site.Url, roleName, group.Name);
        }

        protected override void UpdateRoleInfo(Site site, string strOldRoleName, string strRoleName, string strDescription, int permissionMask) {
            _userGroupWs.UpdateRoleInfo(site.Url, strOldRoleName, strRoleName, strDescription, permissionMask);
        }

        public override SPGroup CreateCrossSiteGroup(Site site, SPGroup csGroup) {
            throw new NotSupportedException("SPS2003ContentsManager.CreateCrossSiteGroup: not in the first commit");
        }

        public override void RemoveCrossSiteGroup(Site site, string groupName, string groupUid) {
            _userGroupWs.RemoveGroup(site.Url, groupName);
        }

        protected override void SetSiteSecurityInheritance(Site site, bool inherit) {
            throw new NotSupportedException("SPS2003ContentsManager.SetSiteSecurityInheritance: not in the first commit");
        }

        protected override void ResetListInheritPermission(SPList list) {
            throw new NotSupportedException("SPS2003ContentsManager.ResetListInheritPermission: not in the first commit");
        }

        protected override void BreakListInheritance(ISPSecurityElement listOrSite) {
            throw new NotSupportedException("SPS2003ContentsManager.BreakListInheritance: not in the first commit");
        }

        public override void SetSecurityInheritance(ISPSecurityElement listOrSite, bool inherit) {
            throw new NotSupportedException("SPS2003ContentsManager.SetSecurityInheritance: not in the first commit");
        }

        public override SiteCollection GetRootSitesLite(VirtualServer virtualServer) {
            throw new NotSupportedException("SPS2003ContentsManager.GetRootSitesLite: not in the first commit");
        }

        protected override uint GetWebProperties(Site site, SPWeb web, out string permissions, out string strRoles, out string[] vRolesUsers, out string[] vRolesGroups, bool readNavigation) {
            throw new NotSupportedException("SPS2003ContentsManager.GetWebProperties: not in the first commit");
        }

        protected override XmlNode GetWeb(string siteUrl, string webUrl) {
            return _websWs.GetWeb(siteUrl, webUrl);
        }

        protected override void GetRolesAndRoleDefinitions(Site site, SPWeb web) {
            throw new NotSupportedException("SPS2003ContentsManager.GetRolesAndRoleDefinitions: not in the first commit");
        }

        protected override void GetWebSecurity(Site site, SPWeb web, string permissionsStr, string strRoles, string[] vRolesUsers, string[] vRolesGroups, SPPermissionCollection permissions, SPRoleCollection roles) {
            throw new NotSupportedException("SPS2003ContentsManager.GetWebSecurity: not in the first commit");
        }

        protected override Site GetRootSiteByToken(VirtualServer virtualServer, string siteUrlPath) {
            throw new NotSupportedException("SPS2003ContentsManager.GetRootSiteByToken: not in the first commit");
        }

        public override SiteCollection GetSubSites(Site site, bool lite, string specificItemUrl, bool readNavigation) {
            throw new NotSupportedException("SPS2003ContentsManager.GetSubSites: not in the first commit");
        }

        protected override XmlNode GetListXml(string siteUrl, string listName) {
            throw new NotSupportedException("SPS2003ContentsManager.GetListXml: not in the first commit");
        }

        protected override void GetListPermissions(SPList newList) {
            throw new NotSupportedException("SPS2003ContentsManager.GetListPermissions: not in the first commit");
        }

        public override SPHandlerViewCollection GetViews(SPList partialList) {
            throw new NotSupportedException("SPS2003ContentsManager.GetViews: not in the first commit");
        }

        protected override string GetListVersion(SPList list) {
            throw new NotSupportedException("SPS2003ContentsManager.GetListVersion: not in the first commit");
        }

        protected override Guid GetDefaultView(SPList list) {
            throw new NotSupportedException("SPS2003ContentsManager.GetDefaultView: not in the first commit");
        }

        protected override string GetSPSDocId(SPList list, string itemUrl) {
            throw new NotSupportedException("SPS2003ContentsManager.GetSPSDocId: not in the first commit");
        }

        public override XmlNode GetIssuesItems(SPList list, string listName, string query, uint rowLimit) {
            throw new NotSupportedException("SPS2003ContentsManager.GetIssuesItems: not in the first commit");
        }

        protected override void BuildDiscussionItemsHierarchy(Dictionary<string, DiscussionItem> discussionItems, SPList list, bool readVersions) {
            throw new NotSupportedException("SPS2003ContentsManager.BuildDiscussionItemsHierarchy: not in the first commit");
        }

        protected override bool HandleItemVersions(SPList list, Dictionary<string, Item> items, Item newItem, Dictionary<string, DiscussionItem> discussionItems, bool dontAddDirectlyToItems, bool readAllVersions) {
            throw new NotSupportedException("SPS2003ContentsManager.HandleItemVersions: not in the first commit");
        }

        protected override XmlElement CreateQueryNode(XmlDocument xmlDoc, SPList list, string queryOrderBy, bool readOnlyFolders) {
            throw new NotSupportedException("SPS2003ContentsManager.CreateQueryNode: not in the first commit");
        }

        protected override XmlNode ConcreteGetAttachmentCollection(ListItem item) {
            throw new NotSupportedException("SPS2003ContentsManager.ConcreteGetAttachmentCollection: not in the first commit");
        }

        protected override XmlNode GetUserCollectionXmlFromGroup(Site site, string groupName) {
            return _userGroupWs.GetUserCollectionFromGroup(site.Url, groupName);
        }

        public override SPUserCollection GetUserCollectionFromGroup(Site site, string groupName) {
            return UsersFromXml(GetUserCollectionXmlFromGroup(site, groupName));
        }

        protected override SPUserCollection ConcreteGetUserCollectionFromSite(Site site) {
            return UsersFromXml(_userGroupWs.GetUserCollectionFromSite(site.Url));
        }

        protected override SPUser GetUserByLoginName(string siteUrl, string userLoginName) {
            XmlNode answer = _userGroupWs.GetUserInfo(siteUrl, userLoginName);
            return answer == null || answer.FirstChild == null ? null : SPUser.BuildSPUserFormXml(answer.FirstChild, GlobalADUserList);
        }

        protected override VirtualServer GetVirtualServerById(string url, Guid virtualServerId) {
            VirtualServer virtualServer;
            return GetVirtualServers(true).TryGetValue(virtualServerId.ToString(), out virtualServer) ? virtualServer : null;
        }

        protected override XmlNode GetRoleInfo(Site site, string roleName) {
            return _userGroupWs.GetRoleInfo(site.Url, roleName);
        }

        protected override XmlNode GetUserCollectionFromRole(Site site, SPRole role) {
            return GetUserCollectionFromRole(site, role.Name);
        }

        protected override XmlNode GetUserCollectionFromRole(Site site, string roleName) {
            return _userGroupWs.GetUserCollectionFromRole(site.Url, roleName);
        }

        protected override XmlNode GetGroupCollectionFromRole(Site site, string roleName) {
            return _userGroupWs.GetGroupCollectionFromRole(site.Url, roleName);
        }

        protected override SPGroup GetGroupInfo(Site site, string groupName) {
            throw new NotSupportedException("SPS2003ContentsManager.GetGroupInfo: not in the first commit");
        }

        protected override XmlNode GetRoleCollectionFromWeb(Site site) {
            return _userGroupWs.GetRoleCollectionFromWeb(site.Url);
        }

        protected override SPGroupCollection GetGroupCollectionFromSite(Site site, bool isPartial) {
            throw new NotSupportedException("SPS2003ContentsManager.GetGroupCollectionFromSite: not in the first commit");
        }

        protected override XmlNode GetGroupCollectionFromWeb(Site site) {
            return _userGroupWs.GetGroupCollectionFromWeb(site.Url);
        }

        public override SPPermissionCollection GetPermissionCollection(ISPSecurityElement listOrSite) {
            throw new NotSupportedException("SPS2003ContentsManager.GetPermissionCollection: not in the first commit");
        }

        protected override uint GetSiteAndWeb(string url, out string siteUrl, out string webUrl) {
            return _siteDataWs.GetSiteAndWeb(url, url, out siteUrl, out webUrl);
        }

        protected override bool UrlExists(string url) {
            throw new NotSupportedException("SPS2003ContentsManager.UrlExists: not in the first commit");
        }

        public override List<string> GetTrustedDomainList(NetworkCredential networkCredential) {
            throw new NotSupportedException("SPS2003ContentsManager.GetTrustedDomainList: not in the first commit");
        }

        protected override bool ReadListsFolders(SPList list) {
            throw new NotSupportedException("SPS2003ContentsManager.ReadListsFolders: not in the first commit");
        }

        public override bool RegisterItem(RegisterUrlRequest[] itemUrlPairs, string sourceUrl) {
            return LinkResolverServiceClient.RegisterItem(itemUrlPairs, sourceUrl, true);
        }

        public override bool UnRegisterItem(RegisterUrlRequest[] itemUrls, string sourceUrl) {
            return LinkResolverServiceClient.UnRegisterItem(itemUrls, sourceUrl, true);
        }

        public override void UpdateGroupData(string siteUrl, int groupId, string newName, string newDesciption, int newOwnerId, string newOwnerName, string ownerType) {
            throw new NotSupportedException("SPS2003ContentsManager.UpdateGroupData: not in the first commit");
        }

        public override void AddUserCollectionToGroup(string siteUrl, string groupName, string usersInfoXml) {
            var users = new XmlDocument();
            users.LoadXml(usersInfoXml);
            _userGroupWs.AddUserCollectionToGroup(siteUrl, groupName, users.DocumentElement);
        }

        public override void RemoveUserCollectionFromGroup(string siteUrl, string groupName, string usersInfoXml) {
            var users = new XmlDocument();
            users.LoadXml(usersInfoXml);
            _userGroupWs.RemoveUserCollectionFromGroup(siteUrl, groupName, users.DocumentElement);
        }

        public override void SetSiteGroupAssociation(Site site, SPGroup group, int groupAssociation) {
            throw new NotSupportedException("SPS2003ContentsManager.SetSiteGroupAssociation: not in the first commit");
        }

        public override void SetSiteGroupCreation(Site site, SPGroup group) {
            throw new NotSupportedException("SPS2003ContentsManager.SetSiteGroupCreation: not in the first commit");
        }

        protected override bool CheckConnectivityToAd(string spsServerDomainName, NetworkCredential credential) {
            throw new NotSupportedException("SPS2003ContentsManager.CheckConnectivityToAd: not in the first commit");
        }

        public override void GetUsersOfMembershipProvidersAsync(ADSecurityEntityCollectionSync globalUsers) {
            throw new NotSupportedException("SPS2003ContentsManager.GetUsersOfMembershipProvidersAsync: not in the first commit");
        }

        public override bool CheckOut(string documentUrl) {
            throw new NotSupportedException("SPS2003ContentsManager.CheckOut: not in the first commit");
        }

        public override bool CheckIn(string documentUrl, string comment) {
            throw new NotSupportedException("SPS2003ContentsManager.CheckIn: not in the first commit");
        }

        public override void LoadDefaultResources() {
            throw new NotSupportedException("SPS2003ContentsManager.LoadDefaultResources: not in the first commit");
        }

        public override SPLanguage[] GetLanguages() {
            return GetLanguages(NetworkConfig.CentralAdminWebSite);
        }

        public override bool DeleteFolder(Item item) {
            throw new NotSupportedException("SPS2003ContentsManager.DeleteFolder: not in the first commit");
        }

        public override VirtualServer FindCurrentVirtualServer(string relevantUrl) {
            foreach (VirtualServer virtualServer in GetVirtualServers(true).Values)
            {
                var urls = new List<string> { virtualServer.Url };
                if (virtualServer.AlternateUrls != null) urls.AddRange(virtualServer.AlternateUrls);
                if (urls.Exists(url => !String.IsNullOrEmpty(url) && SPSUtils.IsUrlUnder(relevantUrl, url)))
                    return virtualServer;
            }
            return null;
        }

        public override void SetSiteTitleAndDesc(string siteUrl, int lcid, string title, string description, bool inheritNavigation) {
            SetSiteTitleAndDesc(siteUrl, (uint)lcid, title, description, inheritNavigation);
        }

        public override string[] GetServerNames() {
            throw new NotSupportedException("SPS2003ContentsManager.GetServerNames: not in the first commit");
        }

        public override bool IsValidUrl(string url) {
            throw new NotSupportedException("SPS2003ContentsManager.IsValidUrl: not in the first commit");
        }
        #region Helpers the other files call

        private void AddUserToRole(string siteUrl, string roleName, string userName, string userLoginName, string userEmail) {
            _userGroupWs.AddUserToRole(siteUrl, roleName, userName, userLoginName, userEmail);
        }

        /// <summary>
        /// The number of site collections of the virtual server, from the configuration database.
        /// </summary>
        private int GetSiteCountInVirtualServer(VirtualServer virtualServer) {
            SqlDbBoundary sdb = SQLDbUtils.GetConfigDbBoundary(IISServerIP);
            var dbCmd = new System.Data.SqlClient.SqlCommand("SELECT COUNT(*) FROM Sites WHERE VirtualServerId = @VirtualServerId");
            dbCmd.Parameters.AddWithValue("@VirtualServerId", virtualServer.Id);
            return Convert.ToInt32(sdb.Query(ref dbCmd).Tables[0].Rows[0][0]);
        }

        /// <summary>
        /// A property set with one text property per member of the listing, holding its value.
        /// </summary>
        private static PropertyCollection CreateListingPropertySet(Talnelio.Common.SPWebServicesHelper.SPS2003AreaServiceWs.AreaListingData listing) {
            var properties = new PropertyCollection();
            foreach (System.Reflection.FieldInfo field in listing.GetType().GetFields())
                properties.Add(new Property(field.Name, field.Name, PropertyType.Text, field.GetValue(listing)));
            foreach (System.Reflection.PropertyInfo property in listing.GetType().GetProperties())
                properties.Add(new Property(property.Name, property.Name, PropertyType.Text, property.GetValue(listing, null)));
            return properties;
        }

        #endregion

        #region ISPS2003ContentsManager (the portal area service)

        public Area CreateArea(Area parentArea, string areaName, string description, string author, SPWebTemplate areaTemplate) {
            throw new NotSupportedException("SPS2003ContentsManager.CreateArea: not in the first commit");
        }

        public bool DeleteArea(Area area) {
            throw new NotSupportedException("SPS2003ContentsManager.DeleteArea: not in the first commit");
        }

        public ListItem CreateAreaListing(Item listing) {
            throw new NotSupportedException("SPS2003ContentsManager.CreateAreaListing: not in the first commit");
        }

        public void DeleteAreaListing(Item listing) {
            throw new NotSupportedException("SPS2003ContentsManager.DeleteAreaListing: not in the first commit");
        }

        public Item UpdateAreaListing(Item listing) {
            throw new NotSupportedException("SPS2003ContentsManager.UpdateAreaListing: not in the first commit");
        }

        public Item GetAreaListing(Site area, Guid listingGuid) {
            throw new NotSupportedException("SPS2003ContentsManager.GetAreaListing: not in the first commit");
        }

        public ItemCollection GetAreaListings(SPList list) {
            throw new NotSupportedException("SPS2003ContentsManager.GetAreaListings: not in the first commit");
        }

        public AreaCollection GetSubAreas(Area parentArea) {
            return GetSubAreas(parentArea, false);
        }

        public AreaCollection GetSubAreas(Area parentArea, bool lite) {
            throw new NotSupportedException("SPS2003ContentsManager.GetSubAreas: not in the first commit");
        }

        public string GetAreaUrl(string serverName, Guid guid) {
            throw new NotSupportedException("SPS2003ContentsManager.GetAreaUrl: not in the first commit");
        }

        public bool RenameArea(Area area, string newName) {
            throw new NotSupportedException("SPS2003ContentsManager.RenameArea: not in the first commit");
        }

        public bool UpdateAreaProperties(Area area, string title, string description) {
            throw new NotSupportedException("SPS2003ContentsManager.UpdateAreaProperties: not in the first commit");
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Xml;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// SPS2007ContentsManager's versions of SPSContentsManager's abstract members: each asks the remote
    /// deployer service (RemoteService) on the SharePoint server. The members that throw
    /// NotSupportedException are not in the first commit.
    /// </summary>
    public partial class SPS2007ContentsManager
    {
        public override SPSTemplateManager TemplateManager {
            get { throw NotInFirstCommit(); }
        }

        public override SPSFeatureManager FeatureManager {
            get { throw NotInFirstCommit(); }
        }

        public override bool RenameList(Site parentSite, SPList list, string newName) {
            throw NotInFirstCommit();
        }

        public override bool RenameFolder(Item item, string newName) {
            return RenameFileOrFolder(TSPFileSystemObjectType.Folder, item, newName);
        }

        public override bool RenameFile(ListItem item, string newName) {
            return RenameFileOrFolder(TSPFileSystemObjectType.File, item, newName);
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

        public override bool DeleteDocument(Item item) {
            return DeleteListItemById(item.List, item);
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

        protected override void AddUserCollectionToRole(Site site, Dictionary<string, SPUser> usersToAdd, string roleName) {
            throw NotInFirstCommit();
        }

        protected override void RemoveUserCollectionFromRole(Site site, Dictionary<string, SPUser> usersToDelete, string roleName) {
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

        public override SPUserCollection GetUserCollectionFromGroup(Site site, string groupName) {
            return UsersFromXml(GetUserCollectionXmlFromGroup(site, groupName));
        }

        protected override SPUserCollection ConcreteGetUserCollectionFromSite(Site site) {
            return UsersFromXml(ToXmlNode(RemoteService.GetUserCollectionFromSite(site.Url)));
        }

        protected override SPUser GetUserByLoginName(string siteUrl, string userLoginName) {
            XmlNode answer = ToXmlNode(RemoteService.GetUserInfo(siteUrl, userLoginName));
            return answer == null || answer.FirstChild == null ? null : SPUser.BuildSPUserFormXml(answer.FirstChild, GlobalADUserList);
        }

        protected override Dictionary<string, VirtualServer> GetVirtualServers() {
            var virtualServers = new Dictionary<string, VirtualServer>();
            if (VirtualServersCache == null)
                VirtualServersCache = new Dictionary<Guid, VirtualServer>();
            foreach (SPS2007Handler.VirtualServer remote in RemoteService.GetVirtualServers())
            {
                var virtualServer = new VirtualServer(remote.Id, remote.Url, String.IsNullOrEmpty(remote.Name) ? remote.FullName : remote.Name)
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

        protected override SPGroup GetGroupInfo(Site site, string groupName) {
            throw NotInFirstCommit();
        }

        protected override SPGroupCollection GetGroupCollectionFromSite(Site site, bool isPartial) {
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

        public override bool DeleteFolder(Item item) {
            return DeleteListItemById(item.List, item);
        }

        public override VirtualServer FindCurrentVirtualServer(string relevantUrl) {
            // The service names a web application without its URLs: its site collections' URLs tell it.
            foreach (VirtualServer virtualServer in GetVirtualServers(true).Values)
            {
                var urls = new List<string> { virtualServer.Url };
                if (virtualServer.AlternateUrls != null) urls.AddRange(virtualServer.AlternateUrls);
                urls.AddRange(GetRootSitesLite(virtualServer).ConvertAll(site => site.Url));
                if (urls.Exists(url => !String.IsNullOrEmpty(url) && SPSUtils.IsUrlUnder(relevantUrl, url)))
                    return virtualServer;
            }
            return null;
        }

        public override void UpdateCrossSiteGroup(Site site, SPGroup group, bool getExistingGroupById) {
            throw NotInFirstCommit();
        }

        /// <summary>
        /// Renames a file or folder in place: the service moves it to the same folder under the new name.
        /// </summary>
        private bool RenameFileOrFolder(TSPFileSystemObjectType type, Item item, string newName)
        {
            string newUrl = item.Url.Substring(0, item.Url.LastIndexOf('/') + 1) + newName;
            return RemoteService.RenameFileOrFolder(type, item.Url, newUrl, null);
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using Talnelio.Common.Security;
using Talnelio.Common.SPHandlerBase;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPS2007LinkResolverService;
using Talnelio.DE2.BusinessLogic;
using SPUserCollection = Talnelio.Common.SPS2003Handler.Security.SPUserCollection;
using VirtualServer = Talnelio.Common.SPS2003Handler.VirtualServer;
using Prefix = Talnelio.Common.SPS2003Handler.Prefix;
using PrefixType = Talnelio.Common.SPS2003Handler.PrefixType;

namespace Talnelio.Common.SPRemoteHandler
{
    /// <summary>
    /// SPSContentsManager's abstract members, each one call (or a few) on the remote deployer service.
    /// A member whose operation the service's contract does not offer throws NotSupportedException.
    /// </summary>
    public partial class SPRemoteContentsManager
    {
        public override SPSTemplateManager TemplateManager
        {
            get { throw new NotSupportedException("SPRemoteContentsManager.TemplateManager: not in the first commit"); }
        }

        public override SPSFeatureManager FeatureManager
        {
            get { throw new NotSupportedException("SPRemoteContentsManager.FeatureManager: not in the first commit"); }
        }

        public override bool RenameList(Site parentSite, SPList list, string newName)
        {
            throw new NotSupportedException("SPRemoteContentsManager.RenameList: not in the first commit");
        }

        public override bool RenameFolder(Item item, string newName)
        {
            return RenameFileOrFolder(TSPFileSystemObjectType.Folder, item, newName);
        }

        public override bool RenameFile(ListItem item, string newName)
        {
            return RenameFileOrFolder(TSPFileSystemObjectType.File, item, newName);
        }

        public override void CreateContentTypeInList(SPList list, bool isNewlyCreatedList, Dictionary<string, string> addedProperty)
        {
            throw new NotSupportedException("SPRemoteContentsManager.CreateContentTypeInList: not in the first commit");
        }

        protected override SPList CreateList(SPList listToCreate, bool retrieveExisting, ErrorInfo priorErrorInfo, Dictionary<string, string> mappedCTsName, List<SPContentTypeData> sourceListCTs, List<SPContentTypeData> mappedCTObject)
        {
            throw new NotSupportedException("SPRemoteContentsManager.CreateList: not in the first commit");
        }

        public override Folder CreateFolder(Folder folder)
        {
            throw new NotSupportedException("SPRemoteContentsManager.CreateFolder: not in the first commit");
        }

        protected override ListItemCollection UploadOrAddListItemVersions(ListItemCollection destItems, ErrorInfo priorErrorInfo, bool overwrite, int maximumUploadTime)
        {
            throw new NotSupportedException("SPRemoteContentsManager.UploadOrAddListItemVersions: not in the first commit");
        }

        public override bool SetListProperties(SPList list)
        {
            throw new NotSupportedException("SPRemoteContentsManager.SetListProperties: not in the first commit");
        }

        public override bool DeleteProperty(SPList list, Property prop)
        {
            throw new NotSupportedException("SPRemoteContentsManager.DeleteProperty: not in the first commit");
        }

        protected override Item SetItemProperty(Item item, bool updateDb, bool usePropertySetCache)
        {
            throw new NotSupportedException("SPRemoteContentsManager.SetItemProperty: not in the first commit");
        }

        protected override bool CreateTaxonomyField(SPList list, Property prop)
        {
            throw new NotSupportedException("SPRemoteContentsManager.CreateTaxonomyField: not in the first commit");
        }

        protected override string UpdateList(SPList list, XmlElement ndFields, bool create, string listVersion)
        {
            throw new NotSupportedException("SPRemoteContentsManager.UpdateList: not in the first commit");
        }

        protected override void HandlePropertyValues(SPList list, Property sourceProp, bool bCreate, XmlDocument xmlDoc, XmlElement ndField, out bool propertyNeedUpdate)
        {
            throw new NotSupportedException("SPRemoteContentsManager.HandlePropertyValues: not in the first commit");
        }

        public override bool DeleteDocument(Item item)
        {
            if (!string.IsNullOrEmpty(item.Id) && item.Id != "0")
                return DeleteListItemById(item.List, item);
            // An item read without its id is found by its url.
            string itemId;
            if (!RemoteService.GetItemId(item.List.ParentSite.Url, item.Url, out itemId))
                return false;
            RemoteService.DeleteListItemById(item.List.ParentSite.Url, item.List.Guid, int.Parse(itemId), (item as ListItem)?.IsWelcomePage ?? false);
            return true;
        }

        protected override bool SetListItemSystemProperties(ListItem item, DateTime? createdDateVal, DateTime? lastModifiedVal, object author, object editor, DateTime discussionLastUpdated, string title)
        {
            throw new NotSupportedException("SPRemoteContentsManager.SetListItemSystemProperties: not in the first commit");
        }

        protected override string GetDocumentParams(string fileUrl, PropertyCollection adjustedProperties)
        {
            throw new NotSupportedException("SPRemoteContentsManager.GetDocumentParams: not in the first commit");
        }

        protected override SPUser AddSiteUser(Site site, string userName, string roleName)
        {
            throw new NotSupportedException("SPRemoteContentsManager.AddSiteUser: not in the first commit");
        }

        protected override string CreateRootSite(Site site, SPWebTemplate webTemplate, string portalUrl, string portalName)
        {
            throw new NotSupportedException("SPRemoteContentsManager.CreateRootSite: not in the first commit");
        }

        protected override void SettingRootSitePermissions(Site site)
        {
            throw new NotSupportedException("SPRemoteContentsManager.SettingRootSitePermissions: not in the first commit");
        }

        protected override Site CreateSubSite(Site site, SPWebTemplate webTemplate, ErrorInfo errorInfo, Site portalSite, string customWebFeatureId)
        {
            throw new NotSupportedException("SPRemoteContentsManager.CreateSubSite: not in the first commit");
        }

        public override void UpdateACL(ISPSecurityElement listOrSite)
        {
            throw new NotSupportedException("SPRemoteContentsManager.UpdateACL: not in the first commit");
        }

        protected override void AddUserCollectionToRole(Site site, Dictionary<string, SPUser> usersToAdd, string roleName)
        {
            RemoteService.AddUserCollectionToRole(site.Url, roleName, CachedUsersXml(usersToAdd.Values));
        }

        protected override void RemoveUserCollectionFromRole(Site site, Dictionary<string, SPUser> usersToDelete, string roleName)
        {
            RemoteService.RemoveUserCollectionFromRole(site.Url, roleName, CachedUsersXml(usersToDelete.Values));
        }

        public override SPGroup CreateCrossSiteGroup(Site site, SPGroup csGroup)
        {
            throw new NotSupportedException("SPRemoteContentsManager.CreateCrossSiteGroup: not in the first commit");
        }

        public override void AddUserToSite(Site site, SPUser user)
        {
            throw new NotSupportedException("SPRemoteContentsManager.AddUserToSite: not in the first commit");
        }

        protected override uint GetWebProperties(Site site, SPWeb web, out string permissions, out string strRoles, out string[] vRolesUsers, out string[] vRolesGroups, bool readNavigation)
        {
            throw new NotSupportedException("SPRemoteContentsManager.GetWebProperties: not in the first commit");
        }

        protected override void GetRolesAndRoleDefinitions(Site site, SPWeb web)
        {
            throw new NotSupportedException("SPRemoteContentsManager.GetRolesAndRoleDefinitions: not in the first commit");
        }

        protected override void GetWebSecurity(Site site, SPWeb web, string permissionsStr, string strRoles, string[] vRolesUsers, string[] vRolesGroups, SPPermissionCollection permissions, SPRoleCollection roles)
        {
            throw new NotSupportedException("SPRemoteContentsManager.GetWebSecurity: not in the first commit");
        }

        protected override Site GetRootSiteByToken(VirtualServer virtualServer, string siteUrlPath)
        {
            throw new NotSupportedException("SPRemoteContentsManager.GetRootSiteByToken: not in the first commit");
        }

        public override SiteCollection GetSubSites(Site site, bool lite, string specificItemUrl, bool readNavigation)
        {
            throw new NotSupportedException("SPRemoteContentsManager.GetSubSites: not in the first commit");
        }

        protected override void GetListPermissions(SPList newList)
        {
            throw new NotSupportedException("SPRemoteContentsManager.GetListPermissions: not in the first commit");
        }

        protected override string GetListVersion(SPList list)
        {
            throw new NotSupportedException("SPRemoteContentsManager.GetListVersion: not in the first commit");
        }

        protected override Guid GetDefaultView(SPList list)
        {
            throw new NotSupportedException("SPRemoteContentsManager.GetDefaultView: not in the first commit");
        }

        protected override string GetSPSDocId(SPList list, string itemUrl)
        {
            throw new NotSupportedException("SPRemoteContentsManager.GetSPSDocId: not in the first commit");
        }

        protected override void BuildDiscussionItemsHierarchy(Dictionary<string, DiscussionItem> discussionItems, SPList list, bool readVersions)
        {
            throw new NotSupportedException("SPRemoteContentsManager.BuildDiscussionItemsHierarchy: not in the first commit");
        }

        protected override bool HandleItemVersions(SPList list, Dictionary<string, Item> items, Item newItem, Dictionary<string, DiscussionItem> discussionItems, bool dontAddDirectlyToItems, bool readAllVersions)
        {
            throw new NotSupportedException("SPRemoteContentsManager.HandleItemVersions: not in the first commit");
        }

        protected override XmlElement CreateQueryNode(XmlDocument xmlDoc, SPList list, string queryOrderBy, bool readOnlyFolders)
        {
            throw new NotSupportedException("SPRemoteContentsManager.CreateQueryNode: not in the first commit");
        }

        public override SPUserCollection GetUserCollectionFromGroup(Site site, string groupName)
        {
            return ReadUsers(GetUserCollectionXmlFromGroup(site, groupName));
        }

        protected override SPUserCollection ConcreteGetUserCollectionFromSite(Site site)
        {
            return ReadUsers(ToXmlNode(RemoteService.GetUserCollectionFromSite(site.Url)));
        }

        protected override SPUser GetUserByLoginName(string siteUrl, string userLoginName)
        {
            return ReadUsers(ToXmlNode(RemoteService.GetUserInfo(siteUrl, userLoginName))).FirstOrDefault();
        }

        protected override Dictionary<string, VirtualServer> GetVirtualServers()
        {
            var virtualServers = new Dictionary<string, VirtualServer>();
            // ClearCache leaves the cache null.
            if (VirtualServersCache == null)
                VirtualServersCache = new Dictionary<Guid, VirtualServer>();
            foreach (SPS2007Handler.VirtualServer remote in RemoteService.GetVirtualServers())
            {
                var virtualServer = new VirtualServer(remote.Id, remote.Url, remote.Name)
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

        protected override SPGroup GetGroupInfo(Site site, string groupName)
        {
            XmlNode groupXml = ToXmlNode(RemoteService.GetGroupInfo(site.Url, groupName));
            XmlElement group = groupXml == null ? null : (XmlElement)groupXml.SelectSingleNode("descendant-or-self::Group[@ID]");
            return group == null ? null : GroupFromXml(group, site);
        }

        protected override SPGroupCollection GetGroupCollectionFromSite(Site site, bool isPartial)
        {
            var groups = new SPGroupCollection();
            XmlNode groupsXml = ToXmlNode(RemoteService.GetGroupCollectionFromSite(site.Url));
            if (groupsXml != null)
                foreach (XmlElement group in groupsXml.SelectNodes("descendant-or-self::Group[@ID]"))
                    groups.Add(isPartial ? new SPGroup(group.GetAttribute("Name"), group.GetAttribute("Description"), group.GetAttribute("ID")) : GroupFromXml(group, site));
            return groups;
        }

        public override SPPermissionCollection GetPermissionCollection(ISPSecurityElement listOrSite)
        {
            throw new NotSupportedException("SPRemoteContentsManager.GetPermissionCollection: not in the first commit");
        }

        protected override bool ReadListsFolders(SPList list)
        {
            throw new NotSupportedException("SPRemoteContentsManager.ReadListsFolders: not in the first commit");
        }

        public override bool UpdateTargetItemPropertiesIncremental(InfoItem sourceItem, string parentWeb, string parentListId, ListItem convertedItem, bool requireVersionNumberOnly, ref int itemVersionNumber)
        {
            throw new NotSupportedException("SPRemoteContentsManager.UpdateTargetItemPropertiesIncremental: not in the first commit");
        }

        public override bool ItemExistsOffline(string parentWeb, string parentList, string parentListId, string uniqueProperty)
        {
            throw new NotSupportedException("SPRemoteContentsManager.ItemExistsOffline: not in the first commit");
        }

        public override bool FetchAndFillTargetListItems(string parentWeb, string parentList, string parentListId, string uniqueProperty)
        {
            throw new NotSupportedException("SPRemoteContentsManager.FetchAndFillTargetListItems: not in the first commit");
        }

        public override bool DeleteFolder(Item item)
        {
            return DeleteDocument(item);
        }

        public override VirtualServer FindCurrentVirtualServer(string relevantUrl)
        {
            foreach (VirtualServer virtualServer in GetVirtualServers(true).Values)
            {
                var urls = new List<string> { virtualServer.Url };
                if (virtualServer.AlternateUrls != null) urls.AddRange(virtualServer.AlternateUrls);
                if (urls.Exists(url => !String.IsNullOrEmpty(url) && relevantUrl.StartsWith(url.TrimEnd('/'), StringComparison.OrdinalIgnoreCase)))
                    return virtualServer;
            }
            return null;
        }

        public override void RemoveSiteGroup(Site site, string roleName)
        {
            RemoteService.RemoveRole(site.Url, roleName);
        }

        public override void UpdateCrossSiteGroup(Site site, SPGroup group, bool getExistingGroupById)
        {
            throw new NotSupportedException("SPRemoteContentsManager.UpdateCrossSiteGroup: not in the first commit");
        }

        public override SPUserCollection FindUsers(Site site, string keyword)
        {
            throw new NotSupportedException("SPRemoteContentsManager.FindUsers: not in the first commit");
        }

        public override SPUserCollection GetUserCollectionFromSite(Site site, bool useCache)
        {
            SPUserCollection users;
            if (useCache && SiteUsersCache.TryGetValue(site.Url, out users))
                return users;
            users = ConcreteGetUserCollectionFromSite(site);
            SiteUsersCache[site.Url] = users;
            return users;
        }

        public override SPGroup GetCrossSiteGroup(Site site, string groupName)
        {
            return GetGroupInfo(site, groupName);
        }

        public override SPGroupCollection GetCrossSiteGroupsFromSite(Site site)
        {
            return GetGroupCollectionFromSite(site, false);
        }

        public override SPGroupCollection GetPartialGroupsFromSite(Site site)
        {
            return GetGroupCollectionFromSite(site, true);
        }

    }
}

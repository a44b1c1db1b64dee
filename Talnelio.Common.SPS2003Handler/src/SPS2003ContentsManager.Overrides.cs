using System;
using System.Collections.Generic;
using System.Linq;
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
            get { throw NotInFirstCommit(); }
        }

        public override SPSFeatureManager FeatureManager {
            get { throw NotInFirstCommit(); }
        }

        public override bool GetRemoteDirectoryExists(string remoteDirectory) {
            throw NotInFirstCommit();
        }

        public override string[] GetRemoteDirectoryFiles(string remoteDirectory, string searchPattern) {
            throw NotInFirstCommit();
        }

        public override byte[] GetRemoteFile(string remoteFileName) {
            throw NotInFirstCommit();
        }

        public override XmlNode GetListCollection(Site site) {
            throw NotInFirstCommit();
        }

        public override XmlNode GetListItems(Site site, string listName, string viewName, XmlNode ndQuery, XmlNode ndViewFields, string rowLimit, XmlNode ndQueryOptions, string strWebId) {
            throw NotInFirstCommit();
        }

        public override bool RenameFolder(Item item, string newName) {
            return MoveDocument(item, newName);
        }

        public override bool RenameFile(ListItem item, string newName) {
            return MoveDocument(item, newName);
        }

        public override void CreateContentTypeInList(SPList list, bool isNewlyCreatedList, Dictionary<string, string> addedProperty) {
            // SharePoint 2003 lists have no content types.
        }

        public override bool UpdateLookupSiteColumns(string targetUrl, Dictionary<string, string> lookupSiteColumns) {
            // SharePoint 2003 has no site columns: there is none to update.
            return true;
        }

        public override string GetLookupSourceFieldType(string siteUrl, Guid listId, string lookupField) {
            XmlElement field = GetListXml(siteUrl, listId.ToString("B")).SelectNodes("descendant::*[local-name()='Field']").OfType<XmlElement>()
                .FirstOrDefault(f => f.GetAttribute("Name") == lookupField || f.GetAttribute("DisplayName") == lookupField);
            return field == null ? null : field.GetAttribute("Type");
        }

        public override void CreateRssSettingsInList(SPList list) {
            // SharePoint 2003 lists have no RSS settings.
        }

        protected override SPList CreateList(SPList listToCreate, bool retrieveExisting, ErrorInfo priorErrorInfo, Dictionary<string, string> mappedCTsName, List<SPContentTypeData> sourceListCTs, List<SPContentTypeData> mappedCTObject) {
            return AddListWithProperties(listToCreate);
        }

        public override SPList CreateListFromListTemplate(Site parentSite, string title, string templateName) {
            return AddListFromTemplate(parentSite, title, templateName);
        }

        public override bool DeleteProperty(SPList list, Property prop) {
            CheckForBadItemId(list);
            var xmlDoc = new XmlDocument();
            XmlElement deleteFields = xmlDoc.CreateElement("Fields");
            XmlElement method = (XmlElement)deleteFields.AppendChild(xmlDoc.CreateElement("Method"));
            method.SetAttribute("ID", "1");
            ((XmlElement)method.AppendChild(xmlDoc.CreateElement("Field"))).SetAttribute("Name", prop.Name);
            XmlNode result = _listsWs.UpdateList(list.ParentSite.Url, list.Guid.ToString("B"), null, null, null, deleteFields, null);
            if (!SPSUtils.CheckMethodResults(result))
                throw new SPS2003HandlerUserException(SPSUtils.GetErrorMessageFromMethodResult(result));
            if (list.Properties != null && list.Properties.GetPropertyByName(prop.Name) != null)
                list.Properties.Remove(list.Properties.GetPropertyByName(prop.Name));
            return true;
        }

        public override List<string> UpdateTermStore(string listUrl, List<string> terms, string listName, string propName) {
            // SharePoint 2003 has no term store: the values stay as they are.
            return terms;
        }

        public override List<string> GetTermsOfTermSet(string siteUrl, string sspId, string termSetId, string anchorId) {
            return new List<string>();
        }

        protected override bool CanPropertyBeModified(Property property) {
            return SPSUtils.Can2003PropertyBeModified(property);
        }

        protected override Item SetItemProperty(Item item, bool updateDb, bool usePropertySetCache) {
            return SetItemProperty(item);
        }

        protected override string UpdateList(SPList list, XmlElement ndFields, bool create, string listVersion) {
            CheckForBadItemId(list);
            XmlNode result = _listsWs.UpdateList(list.ParentSite.Url, list.Guid.ToString("B"), null, create ? ndFields : null, create ? null : ndFields, null, listVersion);
            if (!SPSUtils.CheckMethodResults(result))
                throw new SPS2003HandlerUserException(SPSUtils.GetErrorMessageFromMethodResult(result));
            return SPSUtils.GetNodeAttr(result.SelectSingleNode("descendant::*[local-name()='ListProperties']"), "Version");
        }

        protected override void HandlePropertyValues(SPList list, Property sourceProp, bool bCreate, XmlDocument xmlDoc, XmlElement ndField, out bool propertyNeedUpdate) {
            // The property's choices and default value as the field's CHOICES and Default.
            propertyNeedUpdate = false;
            if (sourceProp.Choices != null && sourceProp.Choices.Length > 0)
            {
                XmlElement choices = ndField["CHOICES"] ?? (XmlElement)ndField.AppendChild(xmlDoc.CreateElement("CHOICES"));
                string[] existing = choices.ChildNodes.Cast<XmlNode>().Select(choice => choice.InnerText).ToArray();
                foreach (string value in sourceProp.Choices.Where(value => !existing.Contains(value)))
                {
                    choices.AppendChild(xmlDoc.CreateElement("CHOICE")).InnerText = value;
                    propertyNeedUpdate = true;
                }
            }
            if (bCreate && sourceProp.DefaultValue != null && ndField["Default"] == null)
            {
                ndField.AppendChild(xmlDoc.CreateElement("Default")).InnerText = sourceProp.DefaultValue.ToString();
                propertyNeedUpdate = true;
            }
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

        public override bool DeleteSite(string url) {
            return RemoveWeb(url);
        }

        protected override XmlNode GetVersions(Item item, string fullItemUrl) {
            return _versionsWs.GetVersions(item.List.ParentSite.Url, fullItemUrl);
        }

        protected override string GetDocumentParams(string fileUrl, PropertyCollection adjustedProperties) {
            throw NotInFirstCommit();
        }

        protected override void SetSiteTitleAndDesc(string siteUrl, uint lcid, string title, string description, bool inheritNavigation) {
            SetWebMetaInfo(siteUrl, "vti_title", "SW", title, "vti_description", "SW", description);
        }

        protected override string CreateRootSite(Site site, SPWebTemplate webTemplate, string portalUrl, string portalName) {
            SPUser owner = site.Owner;
            return _adminWs.CreateSite(NetworkConfig.CentralAdminWebSite, site.Url, site.Title, site.Description ?? string.Empty, (int)site.LCID, webTemplate.Name,
                owner == null ? string.Empty : owner.LoginName, owner == null ? string.Empty : owner.Name, owner == null ? string.Empty : owner.Email, portalUrl, portalName);
        }

        protected override void SettingRootSitePermissions(Site site) {
            throw NotInFirstCommit();
        }

        protected override Site CreateSubSite(Site site, SPWebTemplate webTemplate, ErrorInfo errorInfo, Site portalSite, string customWebFeatureId) {
            return CreateWeb(site, webTemplate);
        }

        protected override string ConcreteAddAttachments(Item item, string filename, byte[] data) {
            return _listsWs.AddAttachment(item.List.ParentSite.Url, item.List.Guid.ToString("B"), item.Id, filename, data);
        }

        public override void UpdateACL(ISPSecurityElement listOrSite) {
            WritePermissions(listOrSite);
        }

        protected override void AddRole(Site site, SPRole role, int permissionMask) {
            _userGroupWs.AddRole(site.Url, role.Name, role.Description, permissionMask);
        }

        protected override void RemoveRole(Site site, string roleName) {
            _userGroupWs.RemoveRole(site.Url, roleName);
        }

        protected override void AddUserCollectionToRole(Site site, Dictionary<string, SPUser> usersToAdd, string roleName) {
            _userGroupWs.AddUserCollectionToRole(site.Url, roleName, UsersXml(usersToAdd.Values, true));
        }

        protected override void RemoveUserCollectionFromRole(Site site, Dictionary<string, SPUser> usersToDelete, string roleName) {
            _userGroupWs.RemoveUserCollectionFromRole(site.Url, roleName, UsersXml(usersToDelete.Values, false));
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
            return AddCrossSiteGroup(site, csGroup);
        }

        public override void RemoveCrossSiteGroup(Site site, string groupName, string groupUid) {
            _userGroupWs.RemoveGroup(site.Url, groupName);
        }

        protected override void SetSiteSecurityInheritance(Site site, bool inherit) {
            WriteInheritance(site, inherit);
        }

        protected override void ResetListInheritPermission(SPList list) {
            WriteInheritance(list, true);
        }

        protected override void BreakListInheritance(ISPSecurityElement listOrSite) {
            WriteInheritance(listOrSite, false);
        }

        public override void SetSecurityInheritance(ISPSecurityElement listOrSite, bool inherit) {
            WriteInheritance(listOrSite, inherit);
        }

        protected override uint GetWebProperties(Site site, SPWeb web, out string permissions, out string strRoles, out string[] vRolesUsers, out string[] vRolesGroups, bool readNavigation) {
            Talnelio.Common.SPWebServicesHelper.SPS2003SiteDataWs._sWebMetadata metadata;
            Talnelio.Common.SPWebServicesHelper.SPS2003SiteDataWs._sWebWithTime[] webs;
            Talnelio.Common.SPWebServicesHelper.SPS2003SiteDataWs._sListWithTime[] lists;
            Talnelio.Common.SPWebServicesHelper.SPS2003SiteDataWs._sFPUrl[] urls;
            uint result = _siteDataWs.GetWeb(site.Url, out metadata, out webs, out lists, out urls, out strRoles, out vRolesUsers, out vRolesGroups);
            permissions = metadata.Permissions;
            web.InheritedSecurity = metadata.InheritedSecurity;
            return result;
        }

        protected override XmlNode GetWeb(string siteUrl, string webUrl) {
            return _websWs.GetWeb(siteUrl, webUrl);
        }

        protected override void GetRolesAndRoleDefinitions(Site site, SPWeb web) {
            // SharePoint 2003 has site groups and no role definitions.
            web.Roles = GetSiteGroupsFromSite(site);
            web.RoleDefinitions = new List<SPRoleDefinition>();
        }

        protected override void GetWebSecurity(Site site, SPWeb web, string permissionsStr, string strRoles, string[] vRolesUsers, string[] vRolesGroups, SPPermissionCollection permissions, SPRoleCollection roles) {
            web.Roles = RolesFromXml(site, strRoles, vRolesUsers, vRolesGroups, roles);
            foreach (AccessControlListEntry entry in SPPermissionCollection.FromXml(permissionsStr, site))
                permissions.Add(entry.Entity, (uint)entry.AllowMask[0]);
            web.Permissions = permissions;
        }

        protected override Site GetRootSiteByToken(VirtualServer virtualServer, string siteUrlPath) {
            throw NotInFirstCommit();
        }

        protected override void GetListPermissions(SPList newList) {
            ReadListPermissions(newList);
        }

        public override SPHandlerViewCollection GetViews(SPList partialList) {
            return ReadViews(partialList);
        }

        protected override string GetListVersion(SPList list) {
            return SPSUtils.GetNodeAttr(GetListXml(list.ParentSite.Url, list.Guid.ToString("B")), "Version");
        }

        protected override Guid GetDefaultView(SPList list) {
            return ReadViews(list).Where(view => view.DefaultView).Select(view => view.Id).FirstOrDefault();
        }

        public override XmlNode GetIssuesItems(SPList list, string listName, string query, uint rowLimit) {
            throw NotInFirstCommit();
        }

        protected override void BuildDiscussionItemsHierarchy(Dictionary<string, DiscussionItem> discussionItems, SPList list, bool readVersions) {
            throw NotInFirstCommit();
        }

        protected override XmlNode ConcreteGetAttachmentCollection(ListItem item) {
            return _listsWs.GetAttachmentCollection(item.List.ParentSite.Url, item.List.Guid.ToString("B"), item.Id);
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
            var group = (XmlElement)_userGroupWs.GetGroupInfo(site.Url, groupName).SelectSingleNode("descendant-or-self::*[local-name()='Group']");
            var userIds = new List<string>();
            foreach (SPUser user in GetUserCollectionFromGroup(site, groupName))
                userIds.Add(user.SpsId);
            return SPGroup.BuildSPGroupFromParameter(group.GetAttribute("ID"), group.GetAttribute("Name"), group.GetAttribute("Description"),
                SPSUtils.GetNodeAttrBool(group, "OwnerIsUser"), group.GetAttribute("OwnerID"), userIds, site);
        }

        protected override XmlNode GetRoleCollectionFromWeb(Site site) {
            return _userGroupWs.GetRoleCollectionFromWeb(site.Url);
        }

        protected override SPGroupCollection GetGroupCollectionFromSite(Site site, bool isPartial) {
            return GetCrossSiteGroupsFromSite(site);
        }

        protected override XmlNode GetGroupCollectionFromWeb(Site site) {
            return _userGroupWs.GetGroupCollectionFromWeb(site.Url);
        }

        public override SPPermissionCollection GetPermissionCollection(ISPSecurityElement listOrSite) {
            return ReadPermissions(listOrSite);
        }

        protected override uint GetSiteAndWeb(string url, out string siteUrl, out string webUrl) {
            return _siteDataWs.GetSiteAndWeb(url, url, out siteUrl, out webUrl);
        }

        protected override bool UrlExists(string url) {
            throw NotInFirstCommit();
        }

        public override List<string> GetTrustedDomainList(NetworkCredential networkCredential) {
            throw NotInFirstCommit();
        }

        protected override bool ReadListsFolders(SPList list) {
            throw NotInFirstCommit();
        }

        public override bool RegisterItem(RegisterUrlRequest[] itemUrlPairs, string sourceUrl) {
            return LinkResolverServiceClient.RegisterItem(itemUrlPairs, sourceUrl, true);
        }

        public override bool UnRegisterItem(RegisterUrlRequest[] itemUrls, string sourceUrl) {
            return LinkResolverServiceClient.UnRegisterItem(itemUrls, sourceUrl, true);
        }

        public override void UpdateGroupData(string siteUrl, int groupId, string newName, string newDesciption, int newOwnerId, string newOwnerName, string ownerType) {
            throw NotInFirstCommit();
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
            throw NotInFirstCommit();
        }

        public override void SetSiteGroupCreation(Site site, SPGroup group) {
            throw NotInFirstCommit();
        }

        protected override bool CheckConnectivityToAd(string spsServerDomainName, NetworkCredential credential) {
            return ADServices.CheckPermissions(spsServerDomainName, credential);
        }

        public override bool CheckOut(string documentUrl) {
            return DocumentRpc(documentUrl, "checkout document", new FPSEParam("force", "0"), new FPSEParam("timeout", "0"));
        }

        public override bool CheckIn(string documentUrl, string comment) {
            return DocumentRpc(documentUrl, "checkin document", new FPSEParam("comment", comment), new FPSEParam("keep_checked_out", "false"));
        }

        public override void LoadDefaultResources() {
            throw NotInFirstCommit();
        }

        public override SPLanguage[] GetLanguages() {
            return GetLanguages(NetworkConfig.CentralAdminWebSite);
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

        public override string[] GetServerNames() {
            throw NotInFirstCommit();
        }

        public override bool IsValidUrl(string url) {
            throw NotInFirstCommit();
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
            LogER("Creating area '{0}' in '{1}'", areaName, parentArea.Url);
            string portal = PortalUrl(parentArea.Url);
            Guid id = _areasWs.CreateArea(portal, parentArea.Guid, areaName, areaTemplate == null ? "SPSTOPIC#0" : areaTemplate.Name);
            Area area = AreaFromData(parentArea, _areasWs.GetAreaData(portal, id));
            if (!string.IsNullOrEmpty(description))
                WriteAreaData(area, area.Title, description);
            area.Author = author;
            return area;
        }

        public bool DeleteArea(Area area) {
            LogER("Deleting area '{0}'", area.Url);
            _areasWs.DeleteArea(PortalUrl(area.Url), area.Guid);
            return true;
        }

        public ListItem CreateAreaListing(Item listing) {
            throw NotInFirstCommit();
        }

        public void DeleteAreaListing(Item listing) {
            throw NotInFirstCommit();
        }

        public Item UpdateAreaListing(Item listing) {
            throw NotInFirstCommit();
        }

        public Item GetAreaListing(Site area, Guid listingGuid) {
            throw NotInFirstCommit();
        }

        public ItemCollection GetAreaListings(SPList list) {
            throw NotInFirstCommit();
        }

        public AreaCollection GetSubAreas(Area parentArea) {
            return GetSubAreas(parentArea, false);
        }

        public AreaCollection GetSubAreas(Area parentArea, bool lite) {
            var areas = new AreaCollection();
            foreach (Guid id in _areasWs.GetSubAreas(PortalUrl(parentArea.Url), parentArea.Guid))
                areas.Add((Area)GetSite(AreaFromData(parentArea, _areasWs.GetAreaData(PortalUrl(parentArea.Url), id)), lite, false));
            return areas;
        }

        public string GetAreaUrl(string serverName, Guid guid) {
            return AreaUrl(serverName, guid);
        }

        public bool RenameArea(Area area, string newName) {
            return WriteAreaData(area, newName, area.Description);
        }

        public bool UpdateAreaProperties(Area area, string title, string description) {
            return WriteAreaData(area, title, description);
        }

        #endregion
    }
}

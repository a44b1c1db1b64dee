using System;
using System.Collections.Generic;
using System.Net;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.Security;

namespace Talnelio.Common.SPS2003Handler {
    /// <summary>
    /// The ISPSContentsManager members that each SharePoint version implements (SPS2003ContentsManager,
    /// SPS2007ContentsManager, SPS2010ContentsManager, SPRemoteContentsManager, SP2013RemoteContentsManager):
    /// declared here abstract, as the members in SPSContentsManager.cs are. Where the 2003 and 2007 managers
    /// do the same (most are in no file of the first commit and throw NotSupportedException), that one body
    /// stands here and the other managers override it.
    /// </summary>
    public abstract partial class SPSContentsManager {
        public abstract void GetUsersOfMembershipProvidersAsync(ADSecurityEntityCollectionSync globalUsers);
        public virtual SPList CreateList(SPList listToCreate, bool retrieveExisting, Dictionary<string, string> mappedCTsName, List<SPContentTypeData> sourceListCTs, List<SPContentTypeData> mappedCTObject) { throw NotInFirstCommit(); }
        public virtual SPList CreateList(SPList listToCreate, ErrorInfo priorErrorInfo, Dictionary<string, string> mappedCTsName, List<SPContentTypeData> sourceListCTs, List<SPContentTypeData> mappedCTObject) { throw NotInFirstCommit(); }
        public virtual void AddViewsToList(SPList listToCreate) { throw NotInFirstCommit(); }
        public virtual List<ListItemCollection> PutVersionsInBatch(List<ListItemCollection> destItems) { throw NotInFirstCommit(); }
        public virtual ListItemCollection PutVersions(ListItemCollection destItems, ErrorInfo priorErrorInfo, bool overwrite, int maximumUploadTime) { throw NotInFirstCommit(); }
        public virtual Item SetFolderProperties(Folder folder) { throw NotInFirstCommit(); }
        public abstract bool CheckOut(string documentUrl);
        public abstract bool CheckIn(string documentUrl, string comment);
        public virtual Dictionary<string, string[]> GetBlockedFileExtensions() { throw NotInFirstCommit(); }
        public virtual SPWebTemplateCollection GetWebTemplates(uint lcid) { throw NotInFirstCommit(); }
        public abstract void LoadDefaultResources();
        public abstract SPLanguage[] GetLanguages();
        public virtual Site CreateSubSite(Site site, int lcid, string siteTemplateName, ErrorInfo errorInfo, Site portalSite, string customWebFeatureId) { throw NotInFirstCommit(); }
        public virtual bool CreateProperty(SPList list, Property prop) { throw NotInFirstCommit(); }
        public virtual bool UpdateProperty(SPList list, Property prop) { throw NotInFirstCommit(); }
        public virtual Dictionary<string, string> GetUpdatedPropertyName(string listUrl) { throw NotInFirstCommit(); }
        public virtual bool UpdatePropertySet(SPList list, PropertyCollection newPropSet, bool isRemoveUnusedProperty) { throw NotInFirstCommit(); }
        public virtual Item SetItemProperty(Item item) { throw NotInFirstCommit(); }
        public abstract bool DeleteFolder(Item item);
        public abstract VirtualServer FindCurrentVirtualServer(string relevantUrl);
        public virtual void SetSiteTitleAndDesc(string siteUrl, int lcid, string title, string description, bool inheritNavigation) { SetSiteTitleAndDesc(siteUrl, (uint)lcid, title, description, inheritNavigation); }
        public virtual Site CreateRootSite(Site site, SPWebTemplate webTemplate, Site portalSite, ErrorInfo priorError) { throw NotInFirstCommit(); }
        public virtual string AddAttachment(Item item, string attachmentUrl, string filename, NetworkCredential attachmentCredentials) { throw NotInFirstCommit(); }
        public virtual byte[] GetAttachmentBinaryData(ListItem item, string attachmentUrl, NetworkCredential attachmentCredentials) { throw NotInFirstCommit(); }
        public virtual SPRole CreateSiteGroup(Site site, SPRole role) { throw NotInFirstCommit(); }
        public virtual void RemoveSiteGroup(Site site, string roleName) { RemoveRole(site, roleName); }
        public virtual void UpdateSiteGroup(Site site, SPRole role) { throw NotInFirstCommit(); }
        public virtual void UpdateSiteGroup(Site site, SPRole role, string newRoleName) { throw NotInFirstCommit(); }
        public abstract void UpdateCrossSiteGroup(Site site, SPGroup group, bool getExistingGroupById);
        public virtual void UpdateCrossSiteGroup(Site site, SPGroup group) { throw NotInFirstCommit(); }
        public virtual bool CheckIfSiteQuotaAvailable(Site site, ulong docSize) { throw NotInFirstCommit(); }
        public virtual Site GetSite(Site partialSite, bool lite, bool readNavigation) { throw NotInFirstCommit(); }
        public virtual SiteCollection GetRootSites(VirtualServer virtualServer) { throw NotInFirstCommit(); }
        public virtual void UpdatePropSetCache(SPList list) { throw NotInFirstCommit(); }
        public virtual SPList GetList(Site parentSite, Guid guid) { throw NotInFirstCommit(); }
        public virtual SPList GetList(SPList partialList, int[] listTemplateIds) { throw NotInFirstCommit(); }
        public virtual SPListCollection GetLists(Site site, bool showHiddenLists, string itemUrl, bool updatelrsdb) { throw NotInFirstCommit(); }
        public virtual SPListCollection GetLists(Site site, bool lite, bool showHiddenLists, string itemUrl, int[] listTemplateIds, bool updatelrsdb) { throw NotInFirstCommit(); }
        public virtual Dictionary<string, string> GetMetaData(Site site) { throw NotInFirstCommit(); }
        public virtual ItemCollection GetItemsAndProperties(SPList list, Folder folder) { throw NotInFirstCommit(); }
        public virtual ItemCollection GetItemsAndProperties(SPList list, Folder folder, bool readVersions) { throw NotInFirstCommit(); }
        public virtual ItemCollection GetItemsAndProperties(SPList list, Folder folder, PropertyCollection props) { throw NotInFirstCommit(); }
        public virtual ItemCollection GetItemsAndProperties(SPList list, Folder folder, PropertyCollection props, bool readVersions, bool readOnlyFolders) { throw NotInFirstCommit(); }
        public virtual ItemCollection GetItemsAndProperties(SPList list, Folder folder, PropertyCollection props, bool readVersions, bool readOnlyFolders, string specificItemUrl, bool updateLrsDB) { throw NotInFirstCommit(); }
        public virtual ItemCollection GetItemsAndProperties(SPList list, Folder folder, PropertyCollection props, bool readVersions, bool readOnlyFolders, bool readSecurity, bool readDiscussionWithItems) { throw NotInFirstCommit(); }
        public virtual Item GetListItem(Item item) { throw NotInFirstCommit(); }
        public virtual ListItemCollection GetDocumentVersions(Item document) { throw NotInFirstCommit(); }
        public virtual FileDetailsCollection GetAttachmentCollection(ListItem item) { throw NotInFirstCommit(); }
        public virtual SPUserCollection FindUsers(Site site, string keyword) { return FindUsersByKeyword(site, keyword); }
        public virtual SPUserCollection GetUserCollectionFromSite(Site site, bool useCache) { return GetCachedUserCollectionFromSite(site, useCache); }
        public abstract string[] GetServerNames();
        /// <summary>
        /// The virtual servers, from the network configuration's cache when asked for and filled.
        /// </summary>
        public virtual IDictionary<string, VirtualServer> GetVirtualServers(bool useNetConfigCache) {
            if (useNetConfigCache && VirtualServersCache != null && VirtualServersCache.Count > 0)
            {
                var cached = new Dictionary<string, VirtualServer>();
                foreach (KeyValuePair<Guid, VirtualServer> entry in VirtualServersCache)
                    cached[entry.Key.ToString()] = entry.Value;
                return cached;
            }
            return GetVirtualServers();
        }
        public virtual SPRole GetSiteGroup(Site site, string roleName) { throw NotInFirstCommit(); }
        public virtual SPGroup GetCrossSiteGroup(Site site, string groupName) { throw NotInFirstCommit(); }
        public virtual SPRoleCollection GetSiteGroupsFromSite(Site site) { throw NotInFirstCommit(); }
        public virtual SPGroupCollection GetCrossSiteGroupsFromSite(Site site) { throw NotInFirstCommit(); }
        public virtual SPGroupCollection GetPartialGroupsFromSite(Site site) { throw NotInFirstCommit(); }
        public virtual void WriteItemSourceToPropertyBag(ISPSecurityElement item) { throw NotInFirstCommit(); }
        public virtual bool EntryForListExists(string parentWeb, string list, string listId) { throw NotInFirstCommit(); }
        public virtual bool IsValidUrl(string url) { return UrlExists(url); }
    }
}

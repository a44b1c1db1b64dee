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
    /// declared here abstract, as the members in SPSContentsManager.cs are.
    /// </summary>
    public abstract partial class SPSContentsManager {
        public abstract void GetUsersOfMembershipProvidersAsync(ADSecurityEntityCollectionSync globalUsers);
        public abstract SPList CreateList(SPList listToCreate, bool retrieveExisting, Dictionary<string, string> mappedCTsName, List<SPContentTypeData> sourceListCTs, List<SPContentTypeData> mappedCTObject);
        public abstract SPList CreateList(SPList listToCreate, ErrorInfo priorErrorInfo, Dictionary<string, string> mappedCTsName, List<SPContentTypeData> sourceListCTs, List<SPContentTypeData> mappedCTObject);
        public abstract void AddViewsToList(SPList listToCreate);
        public abstract List<ListItemCollection> PutVersionsInBatch(List<ListItemCollection> destItems);
        public abstract ListItemCollection PutVersions(ListItemCollection destItems, ErrorInfo priorErrorInfo, bool overwrite, int maximumUploadTime);
        public abstract Item SetFolderProperties(Folder folder);
        public abstract bool CheckOut(string documentUrl);
        public abstract bool CheckIn(string documentUrl, string comment);
        public abstract Dictionary<string, string[]> GetBlockedFileExtensions();
        public abstract SPWebTemplateCollection GetWebTemplates(uint lcid);
        public abstract void LoadDefaultResources();
        public abstract SPLanguage[] GetLanguages();
        public abstract Site CreateSubSite(Site site, int lcid, string siteTemplateName, ErrorInfo errorInfo, Site portalSite, string customWebFeatureId);
        public abstract bool CreateProperty(SPList list, Property prop);
        public abstract bool UpdateProperty(SPList list, Property prop);
        public abstract Dictionary<string, string> GetUpdatedPropertyName(string listUrl);
        public abstract bool UpdatePropertySet(SPList list, PropertyCollection newPropSet, bool isRemoveUnusedProperty);
        public abstract Item SetItemProperty(Item item);
        public abstract bool DeleteFolder(Item item);
        public abstract VirtualServer FindCurrentVirtualServer(string relevantUrl);
        public abstract void SetSiteTitleAndDesc(string siteUrl, int lcid, string title, string description, bool inheritNavigation);
        public abstract Site CreateRootSite(Site site, SPWebTemplate webTemplate, Site portalSite, ErrorInfo priorError);
        public abstract string AddAttachment(Item item, string attachmentUrl, string filename, NetworkCredential attachmentCredentials);
        public abstract byte[] GetAttachmentBinaryData(ListItem item, string attachmentUrl, NetworkCredential attachmentCredentials);
        public abstract SPRole CreateSiteGroup(Site site, SPRole role);
        public abstract void RemoveSiteGroup(Site site, string roleName);
        public abstract void UpdateSiteGroup(Site site, SPRole role);
        public abstract void UpdateSiteGroup(Site site, SPRole role, string newRoleName);
        public abstract void UpdateCrossSiteGroup(Site site, SPGroup group, bool getExistingGroupById);
        public abstract void UpdateCrossSiteGroup(Site site, SPGroup group);
        public abstract bool CheckIfSiteQuotaAvailable(Site site, ulong docSize);
        public abstract Site GetSite(Site partialSite, bool lite, bool readNavigation);
        public abstract SiteCollection GetRootSites(VirtualServer virtualServer);
        public abstract void UpdatePropSetCache(SPList list);
        public abstract SPList GetList(Site parentSite, Guid guid);
        public abstract SPList GetList(SPList partialList, int[] listTemplateIds);
        public abstract SPListCollection GetLists(Site site, bool showHiddenLists, string itemUrl, bool updatelrsdb);
        public abstract SPListCollection GetLists(Site site, bool lite, bool showHiddenLists, string itemUrl, int[] listTemplateIds, bool updatelrsdb);
        public abstract Dictionary<string, string> GetMetaData(Site site);
        public abstract ItemCollection GetItemsAndProperties(SPList list, Folder folder);
        public abstract ItemCollection GetItemsAndProperties(SPList list, Folder folder, bool readVersions);
        public abstract ItemCollection GetItemsAndProperties(SPList list, Folder folder, PropertyCollection props);
        public abstract ItemCollection GetItemsAndProperties(SPList list, Folder folder, PropertyCollection props, bool readVersions, bool readOnlyFolders);
        public abstract ItemCollection GetItemsAndProperties(SPList list, Folder folder, PropertyCollection props, bool readVersions, bool readOnlyFolders, string specificItemUrl, bool updateLrsDB);
        public abstract ItemCollection GetItemsAndProperties(SPList list, Folder folder, PropertyCollection props, bool readVersions, bool readOnlyFolders, bool readSecurity, bool readDiscussionWithItems);
        public abstract Item GetListItem(Item item);
        public abstract ListItemCollection GetDocumentVersions(Item document);
        public abstract FileDetailsCollection GetAttachmentCollection(ListItem item);
        public abstract SPUserCollection FindUsers(Site site, string keyword);
        public abstract SPUserCollection GetUserCollectionFromSite(Site site, bool useCache);
        public abstract string[] GetServerNames();
        public abstract IDictionary<string, VirtualServer> GetVirtualServers(bool useNetConfigCache);
        public abstract SPRole GetSiteGroup(Site site, string roleName);
        public abstract SPGroup GetCrossSiteGroup(Site site, string groupName);
        public abstract SPRoleCollection GetSiteGroupsFromSite(Site site);
        public abstract SPGroupCollection GetCrossSiteGroupsFromSite(Site site);
        public abstract SPGroupCollection GetPartialGroupsFromSite(Site site);
        public abstract void WriteItemSourceToPropertyBag(ISPSecurityElement item);
        public abstract bool EntryForListExists(string parentWeb, string list, string listId);
        public abstract bool IsValidUrl(string url);
    }
}

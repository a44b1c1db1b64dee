using System;
using System.Collections.Generic;
using System.Net;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler.ContentTypes;

namespace Talnelio.Common.SP2013OnlineHandler
{
    public partial class SP2013RemoteContentsManager
    {
        public override void GetUsersOfMembershipProvidersAsync(ADSecurityEntityCollectionSync globalUsers)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.GetUsersOfMembershipProvidersAsync: not in the first commit");
        }

        public override SPList CreateList(SPList listToCreate, bool retrieveExisting, Dictionary<string, string> mappedCTsName, List<SPContentTypeData> sourceListCTs, List<SPContentTypeData> mappedCTObject)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.CreateList: not in the first commit");
        }

        public override SPList CreateList(SPList listToCreate, ErrorInfo priorErrorInfo, Dictionary<string, string> mappedCTsName, List<SPContentTypeData> sourceListCTs, List<SPContentTypeData> mappedCTObject)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.CreateList: not in the first commit");
        }

        public override List<ListItemCollection> PutVersionsInBatch(List<ListItemCollection> destItems)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.PutVersionsInBatch: not in the first commit");
        }

        public override ListItemCollection PutVersions(ListItemCollection destItems, ErrorInfo priorErrorInfo, bool overwrite, int maximumUploadTime)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.PutVersions: not in the first commit");
        }

        public override Item SetFolderProperties(Folder folder)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.SetFolderProperties: not in the first commit");
        }

        public override bool CheckOut(string documentUrl)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.CheckOut: not in the first commit");
        }

        public override bool CheckIn(string documentUrl, string comment)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.CheckIn: not in the first commit");
        }

        public override Dictionary<string, string[]> GetBlockedFileExtensions()
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.GetBlockedFileExtensions: not in the first commit");
        }

        public override SPWebTemplateCollection GetWebTemplates(uint lcid)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.GetWebTemplates: not in the first commit");
        }

        public override SPLanguage[] GetLanguages()
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.GetLanguages: not in the first commit");
        }

        public override Site CreateSubSite(Site site, int lcid, string siteTemplateName, ErrorInfo errorInfo, Site portalSite, string customWebFeatureId)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.CreateSubSite: not in the first commit");
        }

        public override bool CreateProperty(SPList list, Property prop)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.CreateProperty: not in the first commit");
        }

        public override bool UpdateProperty(SPList list, Property prop)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.UpdateProperty: not in the first commit");
        }

        public override Dictionary<string, string> GetUpdatedPropertyName(string listUrl)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.GetUpdatedPropertyName: not in the first commit");
        }

        public override bool UpdatePropertySet(SPList list, PropertyCollection newPropSet, bool isRemoveUnusedProperty)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.UpdatePropertySet: not in the first commit");
        }

        public override Item SetItemProperty(Item item)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.SetItemProperty: not in the first commit");
        }

        public override bool DeleteFolder(Item item)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.DeleteFolder: not in the first commit");
        }

        public override VirtualServer FindCurrentVirtualServer(string relevantUrl)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.FindCurrentVirtualServer: not in the first commit");
        }

        public override void SetSiteTitleAndDesc(string siteUrl, int lcid, string title, string description, bool inheritNavigation)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.SetSiteTitleAndDesc: not in the first commit");
        }

        public override string AddAttachment(Item item, string attachmentUrl, string filename, NetworkCredential attachmentCredentials)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.AddAttachment: not in the first commit");
        }

        public override byte[] GetAttachmentBinaryData(ListItem item, string attachmentUrl, NetworkCredential attachmentCredentials)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.GetAttachmentBinaryData: not in the first commit");
        }

        public override SPRole CreateSiteGroup(Site site, SPRole role)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.CreateSiteGroup: not in the first commit");
        }

        public override void RemoveSiteGroup(Site site, string roleName)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.RemoveSiteGroup: not in the first commit");
        }

        public override void UpdateSiteGroup(Site site, SPRole role)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.UpdateSiteGroup: not in the first commit");
        }

        public override void UpdateSiteGroup(Site site, SPRole role, string newRoleName)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.UpdateSiteGroup: not in the first commit");
        }

        public override void UpdateCrossSiteGroup(Site site, SPGroup group)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.UpdateCrossSiteGroup: not in the first commit");
        }

        public override bool CheckIfSiteQuotaAvailable(Site site, ulong docSize)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.CheckIfSiteQuotaAvailable: not in the first commit");
        }

        public override SiteCollection GetRootSites(VirtualServer virtualServer)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.GetRootSites: not in the first commit");
        }

        public override void UpdatePropSetCache(SPList list)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.UpdatePropSetCache: not in the first commit");
        }

        public override SPList GetList(Site parentSite, Guid guid)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.GetList: not in the first commit");
        }

        public override SPListCollection GetLists(Site site, bool lite, bool showHiddenLists, string itemUrl, int[] listTemplateIds, bool updatelrsdb)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.GetLists: not in the first commit");
        }

        public override ItemCollection GetItemsAndProperties(SPList list, Folder folder)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.GetItemsAndProperties: not in the first commit");
        }

        public override ItemCollection GetItemsAndProperties(SPList list, Folder folder, bool readVersions)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.GetItemsAndProperties: not in the first commit");
        }

        public override ItemCollection GetItemsAndProperties(SPList list, Folder folder, PropertyCollection props)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.GetItemsAndProperties: not in the first commit");
        }

        public override ItemCollection GetItemsAndProperties(SPList list, Folder folder, PropertyCollection props, bool readVersions, bool readOnlyFolders)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.GetItemsAndProperties: not in the first commit");
        }

        public override ItemCollection GetItemsAndProperties(SPList list, Folder folder, PropertyCollection props, bool readVersions, bool readOnlyFolders, string specificItemUrl, bool updateLrsDB)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.GetItemsAndProperties: not in the first commit");
        }

        public override ItemCollection GetItemsAndProperties(SPList list, Folder folder, PropertyCollection props, bool readVersions, bool readOnlyFolders, bool readSecurity, bool readDiscussionWithItems)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.GetItemsAndProperties: not in the first commit");
        }

        public override SPUserCollection GetUserCollectionFromSite(Site site, bool useCache)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.GetUserCollectionFromSite: not in the first commit");
        }

        public override SPGroup GetCrossSiteGroup(Site site, string groupName)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.GetCrossSiteGroup: not in the first commit");
        }

        public override bool EntryForListExists(string parentWeb, string list, string listId)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.EntryForListExists: not in the first commit");
        }

        public override bool IsValidUrl(string url)
        {
            throw new NotSupportedException("SP2013RemoteContentsManager.IsValidUrl: not in the first commit");
        }
    }
}

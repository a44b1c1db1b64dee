using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Talnelio.Common.OnlineCommonUtils;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler.ContentTypes;

namespace Talnelio.Common.SP2013OnlineHandler
{
    public partial class SP2013RemoteContentsManager
    {
        /// <summary>Reads the membership providers the configuration names (none unless set), as the remote-service managers do.</summary>
        public override void GetUsersOfMembershipProvidersAsync(ADSecurityEntityCollectionSync globalUsers)
        {
            MembershipProvidersServices.GetUsersOfMembershipProvidersAsync(this, NetworkConfig.MembershipProvidersToRead ?? new string[0], globalUsers);
        }

        public override SPList CreateList(SPList listToCreate, bool retrieveExisting, Dictionary<string, string> mappedCTsName, List<SPContentTypeData> sourceListCTs, List<SPContentTypeData> mappedCTObject)
        {
            return CreateList(listToCreate, retrieveExisting, new ErrorInfo(), mappedCTsName, sourceListCTs, mappedCTObject);
        }

        public override SPList CreateList(SPList listToCreate, ErrorInfo priorErrorInfo, Dictionary<string, string> mappedCTsName, List<SPContentTypeData> sourceListCTs, List<SPContentTypeData> mappedCTObject)
        {
            // A retried list carries in its error info the steps already done.
            return CreateList(listToCreate, false, priorErrorInfo ?? new ErrorInfo(), mappedCTsName, sourceListCTs, mappedCTObject);
        }

        public override List<ListItemCollection> PutVersionsInBatch(List<ListItemCollection> destItems)
        {
            return PutListItemVersionsInBatch(destItems);
        }

        public override ListItemCollection PutVersions(ListItemCollection destItems, ErrorInfo priorErrorInfo, bool overwrite, int maximumUploadTime)
        {
            return UploadOrAddListItemVersions(destItems, priorErrorInfo ?? new ErrorInfo(), overwrite, maximumUploadTime);
        }

        public override Item SetFolderProperties(Folder folder)
        {
            return SetItemProperty(folder, true, true);
        }

        public override bool CheckOut(string documentUrl)
        {
            throw NotInFirstCommit();
        }

        public override bool CheckIn(string documentUrl, string comment)
        {
            throw NotInFirstCommit();
        }

        public override SPLanguage[] GetLanguages()
        {
            return GetLanguages(NetworkConfig.SPSServerDomainName);
        }

        /// <summary>
        /// The lists a new web of a site template (by its id) is made with, which the client object model doesn't tell: the team
        /// site's (STS, 1) document library, Documents at Shared Documents.
        /// </summary>
        private static readonly Dictionary<int, string> TemplateLibraries = new Dictionary<int, string> { { 1, "Shared Documents" } };

        /// <summary>
        /// The site template of the tenant's site the store connects to, in the site's language, with the list templates
        /// its web offers and the lists a new web of it has (its list configurations): the tenant tells no site definitions of its own.
        /// </summary>
        public override SPWebTemplateCollection GetWebTemplates(uint lcid)
        {
            SPWeb web = GetWeb(new Site(Guid.Empty, null, NetworkConfig.SPSServerDomainName), true, false);
            if (web.LanguageId != lcid)
                return new SPWebTemplateCollection(0);
            web.Template.ListTemplates = web.ListTemplates;
            string library;
            ListTemplate libraryTemplate = web.ListTemplates.FirstOrDefault(t => t.ServerTemplate == (int)SPListTemplateType.DocumentLibrary);
            web.Template.ListConfigurations = TemplateLibraries.TryGetValue(web.TemplateId, out library) && libraryTemplate != null
                ? new[] { new TemplateListConfiguration(libraryTemplate, library, "Documents", false) } : new TemplateListConfiguration[0];
            return new SPWebTemplateCollection(web.Template);
        }

        public override Site CreateSubSite(Site site, int lcid, string siteTemplateName, ErrorInfo errorInfo, Site portalSite, string customWebFeatureId)
        {
            int templateId;
            SharePointTemplates.WebTemplates.TryGetValue(siteTemplateName ?? string.Empty, out templateId);
            return CreateSubSite(site, new SPWebTemplate(siteTemplateName, templateId), errorInfo, portalSite, customWebFeatureId);
        }

        public override Item SetItemProperty(Item item)
        {
            return SetItemProperty(item, true, true);
        }

        public override bool DeleteFolder(Item item)
        {
            return DeleteDocument(item);
        }

        public override VirtualServer FindCurrentVirtualServer(string relevantUrl)
        {
            return GetVirtualServers(true).Values.FirstOrDefault(
                virtualServer => !string.IsNullOrEmpty(virtualServer.Url) && relevantUrl.StartsWith(virtualServer.Url, StringComparison.OrdinalIgnoreCase));
        }

        public override byte[] GetAttachmentBinaryData(ListItem item, string attachmentUrl, NetworkCredential attachmentCredentials)
        {
            // The attachment is read from the source server with the source item's credentials.
            using (var client = new WebClient { Credentials = attachmentCredentials })
            {
                return client.DownloadData(attachmentUrl);
            }
        }

        public override void RemoveSiteGroup(Site site, string roleName)
        {
            RemoveRole(site, roleName);
        }

        public override void UpdateCrossSiteGroup(Site site, SPGroup group)
        {
            UpdateCrossSiteGroup(site, group, false);
        }

        public override SPList GetList(Site parentSite, Guid guid)
        {
            var partialList = GetListsLite(parentSite, true, null).FirstOrDefault(l => l.Guid == guid);
            if (partialList == null)
                throw new SPS2003HandlerException("List '{0}' was not found in site '{1}'", guid, parentSite.Url);
            return GetList(partialList, null);
        }

        public override SPListCollection GetLists(Site site, bool lite, bool showHiddenLists, string itemUrl, int[] listTemplateIds, bool updatelrsdb)
        {
            // Lite lists carry no properties, views or permissions; otherwise each list is read in full.
            var result = new SPListCollection();
            foreach (var list in GetListsLite(site, showHiddenLists, itemUrl))
            {
                if (listTemplateIds != null && !listTemplateIds.Contains(list.ServerTemplate))
                    continue;
                result.Add(lite ? list : GetList(list, listTemplateIds));
            }
            return result;
        }

        public override ItemCollection GetItemsAndProperties(SPList list, Folder folder)
        {
            return GetItemsAndProperties(list, folder, list.Properties, false, false, false, false);
        }

        public override ItemCollection GetItemsAndProperties(SPList list, Folder folder, bool readVersions)
        {
            return GetItemsAndProperties(list, folder, list.Properties, readVersions, false, false, false);
        }

        public override ItemCollection GetItemsAndProperties(SPList list, Folder folder, PropertyCollection props)
        {
            return GetItemsAndProperties(list, folder, props, false, false, false, false);
        }

        public override ItemCollection GetItemsAndProperties(SPList list, Folder folder, PropertyCollection props, bool readVersions, bool readOnlyFolders)
        {
            return GetItemsAndProperties(list, folder, props, readVersions, readOnlyFolders, false, false);
        }

        public override ItemCollection GetItemsAndProperties(SPList list, Folder folder, PropertyCollection props, bool readVersions, bool readOnlyFolders, string specificItemUrl, bool updateLrsDB)
        {
            // With an item URL only that item is returned; the items' security is read as the options ask ("Read Security").
            var items = GetItemsAndProperties(list, folder, props, readVersions, readOnlyFolders, Options.OptionReadSecurity, false);
            if (string.IsNullOrEmpty(specificItemUrl))
                return items;
            var result = new ItemCollection();
            result.AddRange(items.Where(item => string.Equals(item.Url, specificItemUrl, StringComparison.OrdinalIgnoreCase)));
            return result;
        }

        public override ItemCollection GetItemsAndProperties(SPList list, Folder folder, PropertyCollection props, bool readVersions, bool readOnlyFolders, bool readSecurity, bool readDiscussionWithItems)
        {
            string folderUrl = folder == null ? list.Url : folder.Url;
            string folderServerRelativeUrl = new Uri(folderUrl).AbsolutePath;
            var result = new ItemCollection();
            // The core reads one kind of a library's items a call (FSObjType): its folders, then its files.
            if (list.BaseType == SPBaseType.DocumentLibrary && !readOnlyFolders)
                result.AddRange(GetItemsAndPropertiesCore(list, folder, props, readVersions, readOnlyFolders, readSecurity,
                    folderUrl, folderServerRelativeUrl, true, readDiscussionWithItems).Values);
            result.AddRange(GetItemsAndPropertiesCore(list, folder, props, readVersions, readOnlyFolders, readSecurity,
                folderUrl, folderServerRelativeUrl, readOnlyFolders, readDiscussionWithItems).Values);
            return result;
        }

        public override SPUserCollection GetUserCollectionFromSite(Site site, bool useCache)
        {
            if (useCache && site.SiteUsers != null && site.SiteUsers.Count > 0)
                return site.SiteUsers;
            return ConcreteGetUserCollectionFromSite(site);
        }

        public override SPGroup GetCrossSiteGroup(Site site, string groupName)
        {
            return SharePointApiHandler.GetGroupInfo(site, groupName);
        }

        /// <summary>
        /// The site with its web read from the target; a full read also marks it as fully read and
        /// takes its security (users, groups, role definitions, permissions) and its property bag as
        /// metadata, which the reader assigns to the site.
        /// </summary>
        private Site ReadSite(Site partialSite, bool lite, bool readNavigation)
        {
            var web = GetWeb(partialSite, lite, readNavigation);
            web.Url = partialSite.Url;
            partialSite.Web = web;
            partialSite.IsFullyReaded = !lite;
            if (!lite)
            {
                partialSite.MetaData = web.PropertyBag ?? new Dictionary<string, string>();
                partialSite.SiteUsers = GetUserCollectionFromSite(partialSite, false);
                partialSite.CrossSiteGroups = GetCrossSiteGroupsFromSite(partialSite);
                partialSite.RoleDefinitions = SharePointApiHandler.GetRoleDefinitionsForSite(partialSite);
                partialSite.Permissions = GetPermissionCollection(partialSite);
            }
            return partialSite;
        }
    }
}

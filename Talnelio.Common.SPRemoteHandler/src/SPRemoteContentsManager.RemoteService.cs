using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;

namespace Talnelio.Common.SPRemoteHandler
{
    /// <summary>
    /// The contents manager of a SharePoint reached through the remote deployer service (the handler
    /// that runs inside the farm, IRemoteDeployer): each SharePoint operation is one call on the
    /// service's session channel, whose endpoint the application configuration names
    /// (SPS2003NetworkConfiguration.RSEndPointConfigurationName).
    /// </summary>
    public partial class SPRemoteContentsManager : SPSRemoteServiceContentsManager, ISPRemoteContentsManager
    {
        private Dictionary<string, string> _renamedCT;

        public SPRemoteContentsManager(SPS2003NetworkConfiguration netConfig, ADSecurityEntityCollection globalADUserList)
            : base(netConfig, globalADUserList)
        {
            IsMOSS = true;
            IsSPRemote = true;
        }

        #region ISPS2007ContentsManager / ISPRemoteContentsManager

        public bool IsDeactivated { get; set; }

        public IEnumerable<MembershipProvider> GetMembershipProviders()
        {
            try
            {
                LogWriteLine("Trying to retrieve list of Membership Providers on SharePoint");
                return RemoteService.GetMembershipProviders();
            }
            catch (Exception ex)
            {
                LogERWarning("Failed to retrieve list of Membership Providers", ex);
            }
            return Talnelio.Common.Collection.EmptyArray<MembershipProvider>.Instance;
        }

        public bool IsAdReachable(string username, string password, string srcDomain)
        {
            return RemoteService.IsAdReachable(username, password, srcDomain);
        }

        public string[] GetCachedDomainsList(string[] domainList)
        {
            return RemoteService.GetCachedDomainsList(domainList);
        }

        public string GetValidNameForDomain(string inDomainName, string username, string password)
        {
            return RemoteService.GetValidNameForDomain(inDomainName, username, password);
        }

        /// <summary>
        /// The site's role definitions sent as the base class sends them; a failure is logged, not thrown.
        /// </summary>
        public override void UpdateRoleDefinitionsInSite(Site site)
        {
            try
            {
                base.UpdateRoleDefinitionsInSite(site);
            }
            catch (Exception ex)
            {
                LogWriteLine("Failed to update role definitions in site: {0}", site.Url, ex);
            }
        }

        #endregion

        /// <summary>
        /// The users of one of the service's user lists (a site's, a group's, a single user's answer):
        /// each User element that carries an id (ID, or Id in the group lists).
        /// </summary>
        private SPUserCollection ReadUsers(XmlNode usersXml)
        {
            var users = new SPUserCollection();
            if (usersXml == null)
                return users;
            foreach (XmlElement user in usersXml.SelectNodes("descendant-or-self::User[@ID or @Id]"))
            {
                if (!user.HasAttribute("ID"))
                    user.SetAttribute("ID", user.GetAttribute("Id"));
                users.Add(SPUser.BuildSPUserFormXml(user, GlobalADUserList));
            }
            return users;
        }

        /// <summary>
        /// Renames a file or folder in place: the service moves it to the same folder under the new name.
        /// </summary>
        private bool RenameFileOrFolder(TSPFileSystemObjectType type, Item item, string newName)
        {
            LogER("Renaming '{0}' to '{1}'", item.Url, newName);
            string newUrl = item.Url.Substring(0, item.Url.LastIndexOf('/') + 1) + newName;
            return RemoteService.RenameFileOrFolder(type, item.Url, newUrl, null);
        }

        /// <summary>
        /// A cross-site group from the service's Group element (ID, Name, Description, and OwnerID /
        /// OwnerIsUser where SharePoint reports an owner), with the members the service lists for it.
        /// </summary>
        private SPGroup GroupFromXml(XmlElement group, Site site)
        {
            string name = group.GetAttribute("Name");
            bool ownerIsUser;
            bool.TryParse(group.GetAttribute("OwnerIsUser"), out ownerIsUser);
            List<string> memberIds = ReadUsers(ToXmlNode(RemoteService.GetUserCollectionFromGroup(site.Url, name))).Select(user => user.SpsId).ToList();
            return SPGroup.BuildSPGroupFromParameter(group.GetAttribute("ID"), name, group.GetAttribute("Description"), ownerIsUser,
                group.GetAttribute("OwnerID"), memberIds, site);
        }

        /// <summary>
        /// The users a role gains or loses, as the service reads them: CachedUsers elements under one
        /// root, each with the user's Name, LoginName, Email and Notes.
        /// </summary>
        private static string CachedUsersXml(IEnumerable<SPUser> users)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<Root/>");
            foreach (SPUser user in users)
            {
                XmlElement node = doc.CreateElement("CachedUsers");
                node.SetAttribute("Name", user.DisplayName);
                node.SetAttribute("LoginName", user.LoginName);
                node.SetAttribute("Email", user.Email ?? string.Empty);
                node.SetAttribute("Notes", user.Note ?? string.Empty);
                doc.DocumentElement.AppendChild(node);
            }
            return doc.OuterXml;
        }

        #region Remote content type operations

        private GetContentTypesResponse GetAllSiteContentTypes(GetSiteContentTypesRequest request)
        {
            return RemoteService.GetAllSiteContentTypes(request);
        }

        private GetContentTypesResponse GetAllListContentTypes(GetListContentTypesRequest request)
        {
            return RemoteService.GetAllListContentTypes(request);
        }

        private CreateContentTypesResponse AddContentTypesToSite(CreateContentTypesRequest request)
        {
            return RemoteService.AddContentTypesToSite(request);
        }

        private void AddPropertiesToDefaultView(string siteUrl, Guid listId, List<string> propsOrigName, SPHandlerViewCollection views)
        {
            RemoteService.AddPropertiesToDefaultView(siteUrl, listId, propsOrigName, views);
        }

        private void DeleteExtraFieldsFromDefaultCT(string siteUrl, string strListName, string contentTypeName, List<string> fieldsToBeRemoved)
        {
            RemoteService.DeleteExtraFieldsFromDefaultCT(siteUrl, strListName, contentTypeName, fieldsToBeRemoved);
        }

        private void AddMissingPropertiesFieldToMappedCT(string siteUrl, string strListName, string contentTypeName, List<string> fieldsToBeAdded)
        {
            RemoteService.AddMissingPropertiesFieldToMappedCT(siteUrl, strListName, contentTypeName, fieldsToBeAdded, null);
        }

        private string AddRemoveContentTypeFields(string siteUrl, string strListName, string contentTypeName, List<string> deleteFieldListName,
            List<string> addFieldListName, List<SPFieldData> listFields, bool isDefaultContentType)
        {
            return RemoteService.AddRemoveContentTypeFields(siteUrl, strListName, contentTypeName, deleteFieldListName, addFieldListName, listFields, isDefaultContentType);
        }

        private void UpdateReadOnlyAndSealedPropertyOfListContentType(string siteUrl, Guid listGuid, string contentTypeName, bool isReadOnly, bool isSealed)
        {
            RemoteService.UpdateReadOnlyAndSealedPropertyOfListContentType(siteUrl, listGuid, contentTypeName, isReadOnly, isSealed);
        }

        private void DeleteContentType(SPList listToCreate, List<string> extraContentTypesAddedOnNewlyCreatedList)
        {
            RemoteService.DeleteContentType(listToCreate.ParentSite.Url, listToCreate.Guid, extraContentTypesAddedOnNewlyCreatedList);
        }

        private void ArrangeContentTypeOrdering(SPList listToCreate)
        {
            if (listToCreate.ContentTypeOrder != null && listToCreate.ContentTypeOrder.Count > 0)
            {
                // _renamedCT is passed so renamed types can still be placed in the source order.
                RemoteService.ArrangeContentTypeOrder(listToCreate.ParentSite.Url, listToCreate.Guid, listToCreate.ContentTypeOrder, _renamedCT);
            }
        }

        #endregion
    }
}

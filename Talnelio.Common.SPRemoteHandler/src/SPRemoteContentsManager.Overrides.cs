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
        /// <summary>
        /// The SharePoint 2010 template manager (this part's SPRemoteTemplateManager, a copy of 043's,
        /// reads through 043's API handler and is out of the build).
        /// </summary>
        public override SPSTemplateManager TemplateManager
        {
            get { return _templateManager ?? (_templateManager = new SPS2010TemplateManager(this)); }
        }

        public override bool RenameFolder(Item item, string newName)
        {
            return RenameFileOrFolder(TSPFileSystemObjectType.Folder, item, newName);
        }

        public override bool RenameFile(ListItem item, string newName)
        {
            return RenameFileOrFolder(TSPFileSystemObjectType.File, item, newName);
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

        protected override void AddUserCollectionToRole(Site site, Dictionary<string, SPUser> usersToAdd, string roleName)
        {
            RemoteService.AddUserCollectionToRole(site.Url, roleName, CachedUsersXml(usersToAdd.Values));
        }

        protected override void RemoveUserCollectionFromRole(Site site, Dictionary<string, SPUser> usersToDelete, string roleName)
        {
            RemoteService.RemoveUserCollectionFromRole(site.Url, roleName, CachedUsersXml(usersToDelete.Values));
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

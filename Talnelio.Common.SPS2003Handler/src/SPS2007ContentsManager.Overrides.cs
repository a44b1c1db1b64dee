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
        public override bool RenameFolder(Item item, string newName) {
            return RenameFileOrFolder(TSPFileSystemObjectType.Folder, item, newName);
        }

        public override bool RenameFile(ListItem item, string newName) {
            return RenameFileOrFolder(TSPFileSystemObjectType.File, item, newName);
        }

        public override bool DeleteDocument(Item item) {
            return DeleteListItemById(item.List, item);
        }

        protected override void AddUserCollectionToRole(Site site, Dictionary<string, SPUser> usersToAdd, string roleName) {
            throw NotInFirstCommit();
        }

        protected override void RemoveUserCollectionFromRole(Site site, Dictionary<string, SPUser> usersToDelete, string roleName) {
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

        /// <summary>
        /// A web application the service sends without a name is named by its full name.
        /// </summary>
        protected override string RemoteVirtualServerName(SPS2007Handler.VirtualServer remote) {
            return String.IsNullOrEmpty(remote.Name) ? remote.FullName : remote.Name;
        }

        protected override SPGroup GetGroupInfo(Site site, string groupName) {
            throw NotInFirstCommit();
        }

        protected override SPGroupCollection GetGroupCollectionFromSite(Site site, bool isPartial) {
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

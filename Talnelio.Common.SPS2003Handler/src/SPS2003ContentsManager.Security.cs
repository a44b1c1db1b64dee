using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPWebServicesHelper.SPS2003SiteDataWs;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// The 2003 manager's security: a web's or list's permissions (Permissions; the web's site groups,
    /// their members and its permissions from SiteData's GetWeb, a list's from SiteData's GetList), site
    /// groups and cross-site groups and their users (UserGroup). SharePoint 2003 breaks a web's or list's
    /// inheritance when it is given permissions of its own, and one (not a site collection's top web)
    /// that has none left inherits again: SetSecurityInheritance does that.
    /// </summary>
    public partial class SPS2003ContentsManager
    {
        #region Permissions

        /// <summary>The site url, object name and type (Web or List) the Permissions service takes for the web or list.</summary>
        private static void SecuredObject(ISPSecurityElement listOrSite, out Site site, out string objectName, out string objectType)
        {
            var list = listOrSite as SPList;
            if (list == null && !(listOrSite is Site))
                throw new SPS2003HandlerUserException("SharePoint 2003 keeps permissions of sites and lists only, not of folders and documents.");
            site = list != null ? list.ParentSite : (Site)listOrSite;
            objectName = list != null ? list.Guid.ToString("B") : site.Title;
            objectType = list != null ? "List" : "Web";
        }

        /// <summary>
        /// Gives the element's permissions their masks on the web or list, then takes away the ones it had
        /// that its permissions no longer hold.
        /// </summary>
        private void WritePermissions(ISPSecurityElement listOrSite)
        {
            Site site;
            string name, type;
            SecuredObject(listOrSite, out site, out name, out type);
            LogER("Updating the permissions of {0} '{1}'", type, name);
            XmlNode before = _permissionsWs.GetPermissionCollection(site.Url, name, type);
            _permissionsWs.AddPermissionCollection(site.Url, name, type, listOrSite.Permissions.XmlNode);
            var kept = new HashSet<string>(listOrSite.Permissions.Select(entry => PrincipalKey(entry.Entity is SPUser, entry.Entity is SPGroup, entry.Entity.Name)), StringComparer.OrdinalIgnoreCase);
            RemovePermissions(site.Url, name, type, before, permission => !kept.Contains(PrincipalKey(SPSUtils.GetNodeAttrBool(permission, "MemberIsUser"),
                SPSUtils.GetNodeAttrBool(permission, "MemberGlobal"), SPSUtils.GetNodeAttr(permission, "UserLogin") + SPSUtils.GetNodeAttr(permission, "GroupName") + SPSUtils.GetNodeAttr(permission, "RoleName"))));
        }

        private static string PrincipalKey(bool isUser, bool isGroup, string name)
        {
            return (isUser ? "user:" : isGroup ? "group:" : "role:") + name;
        }

        /// <summary>Takes the permissions that the predicate picks, from the collection the service gave, from the web or list.</summary>
        private void RemovePermissions(string siteUrl, string name, string type, XmlNode collection, System.Func<XmlElement, bool> remove)
        {
            var xmlDoc = new XmlDocument();
            XmlElement members = xmlDoc.CreateElement("Members");
            foreach (XmlElement permission in collection.SelectNodes("descendant::*[local-name()='Permission']").Cast<XmlElement>().Where(remove))
                ((XmlElement)members.AppendChild(xmlDoc.CreateElement("Member"))).SetAttribute("ID", permission.GetAttribute("MemberID"));
            if (members.HasChildNodes)
                _permissionsWs.RemovePermissionCollection(siteUrl, name, type, members);
        }

        /// <summary>
        /// Breaking: the web or list is given the permissions it inherits as its own. Restoring: its own
        /// permissions are taken away.
        /// </summary>
        private void WriteInheritance(ISPSecurityElement listOrSite, bool inherit)
        {
            Site site;
            string name, type;
            SecuredObject(listOrSite, out site, out name, out type);
            LogER("{0} the permissions of {1} '{2}'", inherit ? "Inheriting" : "Breaking the inheritance of", type, name);
            XmlNode current = _permissionsWs.GetPermissionCollection(site.Url, name, type);
            if (inherit)
            {
                RemovePermissions(site.Url, name, type, current, permission => true);
                return;
            }
            var xmlDoc = new XmlDocument();
            XmlElement info = xmlDoc.CreateElement("Permissions");
            foreach (XmlElement permission in current.SelectNodes("descendant::*[local-name()='Permission']"))
            {
                bool isUser = SPSUtils.GetNodeAttrBool(permission, "MemberIsUser"), isGroup = SPSUtils.GetNodeAttrBool(permission, "MemberGlobal");
                string kind = isUser ? "User" : isGroup ? "Group" : "Role";
                XmlElement parent = info[kind + "s"] ?? (XmlElement)info.AppendChild(xmlDoc.CreateElement(kind + "s"));
                XmlElement entry = (XmlElement)parent.AppendChild(xmlDoc.CreateElement(kind));
                entry.SetAttribute(isUser ? "LoginName" : kind + "Name", permission.GetAttribute(isUser ? "UserLogin" : kind + "Name"));
                entry.SetAttribute("PermissionMask", permission.GetAttribute("Mask"));
            }
            _permissionsWs.AddPermissionCollection(site.Url, name, type, info);
        }

        /// <summary>The web's or list's permissions (Permissions), their members found in the site's users, cross-site groups and site groups.</summary>
        private SPPermissionCollection ReadPermissions(ISPSecurityElement listOrSite)
        {
            Site site;
            string name, type;
            SecuredObject(listOrSite, out site, out name, out type);
            ReadSecurityEntities(site);
            XmlNode answer = _permissionsWs.GetPermissionCollection(site.Url, name, type);
            return SPPermissionCollection.FromXml(answer.SelectSingleNode("descendant-or-self::*[local-name()='Permissions']").OuterXml, site);
        }

        /// <summary>The list's permissions and whether it inherits them (SiteData's GetList).</summary>
        private void ReadListPermissions(SPList list)
        {
            _sListMetadata metadata;
            _sProperty[] properties;
            _siteDataWs.GetList(list.ParentSite.Url, list.Guid.ToString("B"), out metadata, out properties);
            list.InheritedSecurity = metadata.InheritedSecurity;
            list.Permissions = SPPermissionCollection.FromXml(metadata.Permissions, list.ParentSite);
        }

        /// <summary>The web's site groups with their members, and its permissions (SiteData's GetWeb).</summary>
        private void ReadWebSecurity(Site site, bool readNavigation)
        {
            string permissions, roles;
            string[] roleUsers, roleGroups;
            GetWebProperties(site, site.Web, out permissions, out roles, out roleUsers, out roleGroups, readNavigation);
            GetWebSecurity(site, site.Web, permissions, roles, roleUsers, roleGroups, new SPPermissionCollection(), new SPRoleCollection());
        }

        /// <summary>The site groups from a Roles element, each with the users and cross-site groups of the same place in roleUsers and roleGroups.</summary>
        private static SPRoleCollection RolesFromXml(Site site, string roles, string[] roleUsers, string[] roleGroups, SPRoleCollection result)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(roles);
            int i = 0;
            foreach (XmlElement role in xmlDoc.DocumentElement.SelectNodes("*"))
            {
                result.Add(SPRole.BuildRoleFormXml(role, XmlElementOf(roleUsers, i), XmlElementOf(roleGroups, i), site));
                i++;
            }
            return result;
        }

        private static XmlNode XmlElementOf(string[] values, int index)
        {
            if (values == null || index >= values.Length || string.IsNullOrEmpty(values[index]))
                return null;
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(values[index]);
            return xmlDoc.DocumentElement;
        }

        /// <summary>Reads the site's users, cross-site groups and site groups when it has none yet: the permissions' and groups' members are found among them.</summary>
        private void ReadSecurityEntities(Site site)
        {
            if (site.SiteUsers == null)
                site.SiteUsers = GetUserCollectionFromSite(site, false);
            if (site.CrossSiteGroups == null)
                site.CrossSiteGroups = GetCrossSiteGroupsFromSite(site);
            if (site.Roles == null)
                site.Roles = ReadSiteGroups(site);
        }

        #endregion

        #region Site groups and cross-site groups

        /// <summary>The site's site groups (UserGroup), each with its users and cross-site groups.</summary>
        private SPRoleCollection ReadSiteGroups(Site site)
        {
            var roles = new SPRoleCollection();
            foreach (XmlElement role in GetRoleCollectionFromWeb(site).SelectNodes("descendant::*[local-name()='Role']"))
            {
                string name = role.GetAttribute("Name");
                roles.Add(SPRole.BuildRoleFormXml(role, GetUserCollectionFromRole(site, name).SelectSingleNode("descendant-or-self::*[local-name()='Users']"),
                    GetGroupCollectionFromRole(site, name).SelectSingleNode("descendant-or-self::*[local-name()='Groups']"), site));
            }
            return roles;
        }

        /// <summary>
        /// Gives the site group the users and cross-site groups it holds and takes away the others (UserGroup);
        /// with a new name, renames it, keeping its rights.
        /// </summary>
        private void WriteSiteGroup(Site site, SPRole role, string newRoleName)
        {
            LogER("Updating site group '{0}' in Site '{1}'", role.Name, site.Url);
            var users = role.OfType<SPUser>().ToList();
            var groups = role.OfType<SPGroup>().ToList();
            var current = UsersFromXml(GetUserCollectionFromRole(site, role.Name)).Cast<SPUser>().ToList();
            var toAdd = users.Where(user => !current.Any(c => string.Equals(c.LoginName, user.LoginName, StringComparison.OrdinalIgnoreCase))).ToDictionary(user => user.LoginName, StringComparer.OrdinalIgnoreCase);
            var toRemove = current.Where(c => !users.Any(user => string.Equals(c.LoginName, user.LoginName, StringComparison.OrdinalIgnoreCase))).ToDictionary(user => user.LoginName, StringComparer.OrdinalIgnoreCase);
            if (toAdd.Count > 0)
                AddUserCollectionToRole(site, toAdd, role.Name);
            if (toRemove.Count > 0)
                RemoveUserCollectionFromRole(site, toRemove, role.Name);
            var currentGroups = GetGroupCollectionFromRole(site, role.Name).SelectNodes("descendant::*[local-name()='Group']").Cast<XmlElement>().Select(g => g.GetAttribute("Name")).ToList();
            foreach (SPGroup group in groups.Where(g => !currentGroups.Contains(g.Name, StringComparer.OrdinalIgnoreCase)))
                AddGroupToRole(site, group, role.Name);
            foreach (string name in currentGroups.Where(name => !groups.Any(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase))))
                RemoveGroupFromRole(site, new SPGroup(name, null, null), role.Name);
            if (!string.IsNullOrEmpty(newRoleName))
                UpdateRoleInfo(site, role.Name, newRoleName, role.Description ?? string.Empty, RoleMask(site, role));
        }

        /// <summary>The site group's rights on the site: from the site's permissions, else from the web's as the server gives them.</summary>
        private int RoleMask(Site site, SPRole role)
        {
            AccessControlListEntry entry = site.Permissions == null ? null : site.Permissions.FirstOrDefault(e => e.Entity is SPRole && e.Entity.Name == role.Name);
            if (entry != null)
                return (int)entry.AllowMask[0];
            XmlElement permission = _permissionsWs.GetPermissionCollection(site.Url, site.Title, "Web").SelectNodes("descendant::*[local-name()='Permission']").Cast<XmlElement>()
                .FirstOrDefault(p => SPSUtils.GetNodeAttr(p, "RoleName") == role.Name);
            return permission == null ? 0 : SPSUtils.GetNodeAttrInt(permission, "Mask", 0);
        }

        /// <summary>A Users element with a User (its name, login, e-mail and notes) for each user, as UserGroup takes them.</summary>
        private static XmlNode UsersXml(IEnumerable<SPUser> users, bool brief)
        {
            var xml = new StringBuilder("<Users>");
            foreach (SPUser user in users)
                xml.Append(brief ? user.XmlBrief : "<User LoginName=\"" + System.Security.SecurityElement.Escape(user.LoginName) + "\" />");
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml + "</Users>");
            return xmlDoc.DocumentElement;
        }

        /// <summary>
        /// A new cross-site group (UserGroup's AddGroup) with its owner and description, then given its
        /// users as an update does it; it takes its id on the site.
        /// </summary>
        private SPGroup AddCrossSiteGroup(Site site, SPGroup csGroup)
        {
            if (csGroup.Owner == null)
                throw new SPS2003HandlerException("Invalid Owner of SPGroup");
            LogER("Creating cross-site group '{0}' in Site '{1}'", csGroup.Name, site.Url);
            _userGroupWs.AddGroup(site.Url, csGroup.Name, csGroup.Owner.Name, csGroup.Owner is SPGroup ? "group" : "user", string.Empty, csGroup.Description ?? string.Empty);
            UpdateCrossSiteGroup(site, csGroup, false);
            return csGroup;
        }

        #endregion

        #region Members of SPSContentsManager.Interface.cs

        /// <summary>A new site group with its rights on the site (from the site's permissions) and its members; it takes its id on the site.</summary>
        public override SPRole CreateSiteGroup(Site site, SPRole role)
        {
            LogER("Creating site group '{0}' in Site '{1}'", role.Name, site.Url);
            AddRole(site, role, RoleMask(site, role));
            WriteSiteGroup(site, role, null);
            role.SpsId = SPSUtils.GetNodeAttr(GetRoleInfo(site, role.Name).SelectSingleNode("descendant-or-self::*[local-name()='Role']"), "ID");
            return role;
        }

        public override void UpdateSiteGroup(Site site, SPRole role)
        {
            WriteSiteGroup(site, role, null);
        }

        public override void UpdateSiteGroup(Site site, SPRole role, string newRoleName)
        {
            WriteSiteGroup(site, role, newRoleName);
        }

        /// <summary>Updates the cross-site group the site has of the group's id (it may have been renamed).</summary>
        public override void UpdateCrossSiteGroup(Site site, SPGroup group)
        {
            UpdateCrossSiteGroup(site, group, true);
        }

        public override SPRole GetSiteGroup(Site site, string roleName)
        {
            return GetSiteGroupsFromSite(site).FirstOrDefault(role => string.Equals(role.Name, roleName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The site's cross-site group of that name; null when it has none.</summary>
        public override SPGroup GetCrossSiteGroup(Site site, string groupName)
        {
            return GetGroupCollectionFromSite(site, false).FirstOrDefault(group => string.Equals(group.Name, groupName, StringComparison.OrdinalIgnoreCase));
        }

        public override SPRoleCollection GetSiteGroupsFromSite(Site site)
        {
            if (site.SiteUsers == null)
                site.SiteUsers = GetUserCollectionFromSite(site, false);
            if (site.CrossSiteGroups == null)
                site.CrossSiteGroups = GetCrossSiteGroupsFromSite(site);
            return ReadSiteGroups(site);
        }

        public override SPGroupCollection GetPartialGroupsFromSite(Site site)
        {
            return GetGroupCollectionFromSite(site, true);
        }

        #endregion
    }
}

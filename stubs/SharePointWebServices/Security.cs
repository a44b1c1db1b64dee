// Stand-in for a SharePoint 2003 server's web services: its security, kept in _site.xml with the webs.
//   _vti_bin/UserGroup.asmx   site groups (roles): GetRoleCollectionFromWeb, GetRoleInfo, AddRole, UpdateRoleInfo,
//                             RemoveRole, GetUserCollectionFromRole, GetGroupCollectionFromRole,
//                             AddUserCollectionToRole, RemoveUserCollectionFromRole, AddGroupToRole,
//                             RemoveGroupFromRole; cross-site groups: AddGroup, UpdateGroupInfo, RemoveGroup,
//                             GetGroupInfo, AddUserCollectionToGroup, RemoveUserCollectionFromGroup; GetUserInfo
//   _vti_bin/Permissions.asmx GetPermissionCollection, AddPermissionCollection, RemovePermissionCollection of a
//                             web ("Web") or a list ("List")
//   _vti_bin/SiteData.asmx    GetList (a list's metadata with its permissions and whether it inherits them)
// A site collection (its top web) holds its users, cross-site groups (Group, their users as User copies) and
// site groups (Role, their members as Member UserID/GroupID); a new one gets the site groups Administrator (the
// stand-in's user), Web Designer, Contributor, Reader and Guest. Users, groups and site groups share one series
// of ids. A web or list with permissions of its own keeps them in a Permissions element (Permission MemberID,
// Kind User/Group/Role, Mask); one without inherits its parent web's. Adding permissions to an inheriting web or
// list first gives it a copy of its parent's; a web (not the top one) or list left with none inherits again.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;

namespace SharePointWebServices
{
    public partial class SharePointSoapServer
    {
        const int FirstRoleId = 1073741825;

        string RespondSecurityAreasOrColumns(string serviceName, XmlElement call, XmlElement web)
        {
            XmlElement site = SiteCollection(web);
            string name = Arg(call, "roleName");
            switch (serviceName + "/" + call.LocalName)
            {
                case "_vti_bin/usergroup.asmx/GetRoleCollectionFromWeb":
                    return DirectoryAnswer(call, "<Roles>" + string.Concat(site.SelectNodes("Role").Cast<XmlElement>().Select(RoleElement)) + "</Roles>");
                case "_vti_bin/usergroup.asmx/GetRoleInfo":
                    return DirectoryAnswer(call, RoleElement(FindRole(site, name)));
                case "_vti_bin/usergroup.asmx/GetUserCollectionFromRole":
                    return DirectoryAnswer(call, "<Users>" + string.Concat(Members(site, FindRole(site, name), "UserID").Select(u => u.OuterXml)) + "</Users>");
                case "_vti_bin/usergroup.asmx/GetGroupCollectionFromRole":
                    return DirectoryAnswer(call, "<Groups>" + string.Concat(Members(site, FindRole(site, name), "GroupID").Select(g => g.CloneNode(false).OuterXml)) + "</Groups>");
                case "_vti_bin/usergroup.asmx/AddRole":
                    if (site.SelectNodes("Role").Cast<XmlElement>().Any(r => r.GetAttribute("Name") == name))
                        throw new InvalidOperationException("The site group " + name + " already exists.");
                    XmlElement role = NewRole(site, name, Arg(call, "description"), "None");
                    SetPermission(OwnPermissions(site), role.GetAttribute("ID"), "Role", Arg(call, "permissionMask"));
                    return Saved(call);
                case "_vti_bin/usergroup.asmx/UpdateRoleInfo":
                    XmlElement updated = FindRole(site, Arg(call, "oldRoleName"));
                    updated.SetAttribute("Name", name);
                    updated.SetAttribute("Description", Arg(call, "description"));
                    SetPermission(OwnPermissions(site), updated.GetAttribute("ID"), "Role", Arg(call, "permissionMask"));
                    return Saved(call);
                case "_vti_bin/usergroup.asmx/RemoveRole":
                    RemovePrincipal(site, FindRole(site, name));
                    return Saved(call);
                case "_vti_bin/usergroup.asmx/AddUserCollectionToRole":
                    foreach (XmlElement user in call.SelectNodes("*[local-name()='usersInfoXml']//*[local-name()='User']"))
                        AddMember(FindRole(site, name), "UserID", SiteUser(site, user, true).GetAttribute("ID"));
                    return Saved(call);
                case "_vti_bin/usergroup.asmx/RemoveUserCollectionFromRole":
                    foreach (XmlElement user in call.SelectNodes("*[local-name()='userLoginNamesXml']//*[local-name()='User']"))
                        RemoveMember(FindRole(site, name), "UserID", SiteUser(site, user, false).GetAttribute("ID"));
                    return Saved(call);
                case "_vti_bin/usergroup.asmx/AddGroupToRole":
                    AddMember(FindRole(site, name), "GroupID", FindGroup(site, Arg(call, "groupName")).GetAttribute("ID"));
                    return Saved(call);
                case "_vti_bin/usergroup.asmx/RemoveGroupFromRole":
                    RemoveMember(FindRole(site, name), "GroupID", FindGroup(site, Arg(call, "groupName")).GetAttribute("ID"));
                    return Saved(call);
                case "_vti_bin/usergroup.asmx/AddGroup":
                    string groupName = Arg(call, "groupName");
                    if (groupName.Length == 0 || site.SelectNodes("Group").Cast<XmlElement>().Any(g => g.GetAttribute("Name") == groupName))
                        throw new InvalidOperationException("The group " + groupName + " already exists or has no name.");
                    string groupId = NextPrincipalId(site);
                    XmlElement group = Child(site, "Group");
                    group.SetAttribute("ID", groupId);
                    group.SetAttribute("Name", groupName);
                    SetGroupInfo(site, group, call);
                    if (Arg(call, "defaultUserLoginName").Length > 0)
                        group.AppendChild(SiteUser(site, LoginElement(Arg(call, "defaultUserLoginName")), true).CloneNode(false));
                    return Saved(call);
                case "_vti_bin/usergroup.asmx/UpdateGroupInfo":
                    XmlElement renamed = FindGroup(site, Arg(call, "oldGroupName"));
                    renamed.SetAttribute("Name", Arg(call, "groupName"));
                    SetGroupInfo(site, renamed, call);
                    return Saved(call);
                case "_vti_bin/usergroup.asmx/RemoveGroup":
                    RemovePrincipal(site, FindGroup(site, Arg(call, "groupName")));
                    return Saved(call);
                case "_vti_bin/usergroup.asmx/GetGroupInfo":
                    return DirectoryAnswer(call, FindGroup(site, Arg(call, "groupName")).CloneNode(false).OuterXml);
                case "_vti_bin/usergroup.asmx/AddUserCollectionToGroup":
                    XmlElement joined = FindGroup(site, Arg(call, "groupName"));
                    foreach (XmlElement user in call.SelectNodes("*[local-name()='usersInfoXml']//*[local-name()='User']"))
                    {
                        XmlElement siteUser = SiteUser(site, user, true);
                        if (joined.SelectNodes("User").Cast<XmlElement>().All(u => u.GetAttribute("ID") != siteUser.GetAttribute("ID")))
                            joined.AppendChild(siteUser.CloneNode(false));
                    }
                    return Saved(call);
                case "_vti_bin/usergroup.asmx/RemoveUserCollectionFromGroup":
                    XmlElement left = FindGroup(site, Arg(call, "groupName"));
                    foreach (XmlElement user in call.SelectNodes("*[local-name()='userLoginNamesXml']//*[local-name()='User']"))
                    {
                        string id = SiteUser(site, user, false).GetAttribute("ID");
                        foreach (XmlElement member in left.SelectNodes("User").Cast<XmlElement>().Where(u => u.GetAttribute("ID") == id).ToList())
                            left.RemoveChild(member);
                    }
                    return Saved(call);
                case "_vti_bin/usergroup.asmx/GetUserInfo":
                    return DirectoryAnswer(call, SiteUser(site, LoginElement(Arg(call, "userLoginName")), false).OuterXml);
                case "_vti_bin/permissions.asmx/GetPermissionCollection":
                    return Wrap(call, "<GetPermissionCollection xmlns=\"" + DirectoryNs + "\"><Permissions>" +
                        string.Concat(EffectivePermissions(SecuredObject(web, call)).SelectNodes("Permission").Cast<XmlElement>().Select(p => PermissionElement(site, p))) + "</Permissions></GetPermissionCollection>");
                case "_vti_bin/permissions.asmx/AddPermissionCollection":
                    XmlElement own = OwnPermissions(SecuredObject(web, call));
                    foreach (XmlElement entry in call.SelectNodes("*[local-name()='permissionsInfoXml']//*[@PermissionMask]"))
                    {
                        XmlElement principal = entry.LocalName == "User" ? SiteUser(site, entry, true)
                            : entry.LocalName == "Group" ? FindGroup(site, entry.GetAttribute("GroupName")) : FindRole(site, entry.GetAttribute("RoleName"));
                        SetPermission(own, principal.GetAttribute("ID"), principal.LocalName, entry.GetAttribute("PermissionMask"));
                    }
                    return Saved(call);
                case "_vti_bin/permissions.asmx/RemovePermissionCollection":
                    XmlElement secured = SecuredObject(web, call);
                    XmlElement permissions = OwnPermissions(secured);
                    foreach (XmlElement member in call.SelectNodes("*[local-name()='memberIdsXml']//*[local-name()='Member']"))
                        foreach (XmlElement permission in permissions.SelectNodes("Permission").Cast<XmlElement>().Where(p => p.GetAttribute("MemberID") == member.GetAttribute("ID")).ToList())
                            permissions.RemoveChild(permission);
                    if (permissions.SelectSingleNode("Permission") == null && secured != site)
                        secured.RemoveChild(permissions);
                    return Saved(call);
                case "_vti_bin/sitedata.asmx/GetList":
                    XmlElement list = FindList(web, Arg(call, "strListName"));
                    return "<GetListResponse xmlns=\"" + SharePointSoapNs + "\"><GetListResult>0</GetListResult><sListMetadata><Title>" + SecurityElement.Escape(list.GetAttribute("Title")) +
                        "</Title><Description>" + SecurityElement.Escape(list.GetAttribute("Description")) + "</Description><BaseType>" + list.GetAttribute("BaseType") + "</BaseType><BaseTemplate>" +
                        list.GetAttribute("ServerTemplate") + "</BaseTemplate><LastModified>" + XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc) + "</LastModified><LastModifiedForceRecrawl>" +
                        XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc) + "</LastModifiedForceRecrawl><ValidSecurityInfo>true</ValidSecurityInfo><InheritedSecurity>" +
                        (list["Permissions"] == null ? "true" : "false") + "</InheritedSecurity><AllowAnonymousAccess>false</AllowAnonymousAccess><AnonymousViewListItems>false</AnonymousViewListItems><ReadSecurity>1</ReadSecurity><Permissions>" +
                        SecurityElement.Escape(PermissionsXml(site, list)) + "</Permissions></sListMetadata><vProperties /></GetListResponse>";
                default:
                    return RespondAreas(serviceName, call, web);
            }
        }

        /// <summary>The site groups a new site collection has, with their rights on its top web; the stand-in's user administers it.</summary>
        void AddDefaultRoles(XmlElement site)
        {
            const int reader = 0x1 | 0x10000 | 0x20000 | 0x4000000 | 0x8000000;
            const int contributor = reader | 0x2 | 0x4 | 0x8 | 0x200 | 0x10000000 | 0x20000000 | 0x400000 | 0x1000000;
            const int designer = contributor | 0x100 | 0x800 | 0x40000 | 0x80000 | 0x100000;
            XmlElement permissions = Child(site, "Permissions");
            foreach (var role in new[] { Tuple.Create("Administrator", -1), Tuple.Create("Web Designer", designer), Tuple.Create("Contributor", contributor), Tuple.Create("Reader", reader), Tuple.Create("Guest", 0) })
                SetPermission(permissions, NewRole(site, role.Item1, "", role.Item1.Replace(" ", "")).GetAttribute("ID"), "Role", role.Item2.ToString(CultureInfo.InvariantCulture));
            AddMember(FindRole(site, "Administrator"), "UserID", "1");
        }

        string DirectoryAnswer(XmlElement call, string result)
        {
            return Wrap(call, "<" + call.LocalName + " xmlns=\"" + DirectoryNs + "\">" + result + "</" + call.LocalName + ">");
        }

        string Saved(XmlElement call)
        {
            Save();
            return "<" + call.LocalName + "Response xmlns=\"" + call.NamespaceURI + "\" />";
        }

        string NextPrincipalId(XmlElement site)
        {
            int next = site.HasAttribute("NextPrincipalId") ? int.Parse(site.GetAttribute("NextPrincipalId"), CultureInfo.InvariantCulture)
                : site.SelectNodes("User|Group").Cast<XmlElement>().Select(e => int.Parse(e.GetAttribute("ID"), CultureInfo.InvariantCulture)).DefaultIfEmpty(0).Max() + 1;
            site.SetAttribute("NextPrincipalId", (next + 1).ToString(CultureInfo.InvariantCulture));
            return next.ToString(CultureInfo.InvariantCulture);
        }

        XmlElement NewRole(XmlElement site, string name, string description, string type)
        {
            XmlElement role = Child(site, "Role");
            role.SetAttribute("ID", (FirstRoleId + site.SelectNodes("Role").Count - 1).ToString(CultureInfo.InvariantCulture));
            role.SetAttribute("Name", name);
            role.SetAttribute("Description", description);
            role.SetAttribute("Type", type);
            return role;
        }

        static string RoleElement(XmlElement role)
        {
            return "<Role ID=\"" + role.GetAttribute("ID") + "\" Name=\"" + SecurityElement.Escape(role.GetAttribute("Name")) + "\" Description=\"" +
                SecurityElement.Escape(role.GetAttribute("Description")) + "\" Type=\"" + role.GetAttribute("Type") + "\" />";
        }

        static XmlElement FindRole(XmlElement site, string name)
        {
            XmlElement role = site.SelectNodes("Role").Cast<XmlElement>().FirstOrDefault(r => string.Equals(r.GetAttribute("Name"), name, StringComparison.OrdinalIgnoreCase));
            if (role == null)
                throw new InvalidOperationException("The site group " + name + " does not exist.");
            return role;
        }

        static XmlElement FindGroup(XmlElement site, string name)
        {
            XmlElement group = site.SelectNodes("Group").Cast<XmlElement>().FirstOrDefault(g => string.Equals(g.GetAttribute("Name"), name, StringComparison.OrdinalIgnoreCase));
            if (group == null)
                throw new InvalidOperationException("The group " + name + " does not exist.");
            return group;
        }

        /// <summary>The site's users or cross-site groups (kind UserID or GroupID) that are members of the role.</summary>
        static IEnumerable<XmlElement> Members(XmlElement site, XmlElement role, string kind)
        {
            var ids = new HashSet<string>(role.SelectNodes("Member[@" + kind + "]").Cast<XmlElement>().Select(m => m.GetAttribute(kind)));
            return site.SelectNodes(kind == "UserID" ? "User" : "Group").Cast<XmlElement>().Where(e => ids.Contains(e.GetAttribute("ID")));
        }

        void AddMember(XmlElement role, string kind, string id)
        {
            if (role.SelectNodes("Member").Cast<XmlElement>().All(m => m.GetAttribute(kind) != id))
                Child(role, "Member").SetAttribute(kind, id);
        }

        static void RemoveMember(XmlElement role, string kind, string id)
        {
            foreach (XmlElement member in role.SelectNodes("Member").Cast<XmlElement>().Where(m => m.GetAttribute(kind) == id).ToList())
                role.RemoveChild(member);
        }

        /// <summary>Removes a site group or cross-site group, its memberships and its permissions everywhere in the site collection.</summary>
        void RemovePrincipal(XmlElement site, XmlElement principal)
        {
            string id = principal.GetAttribute("ID");
            foreach (XmlElement reference in _content.SelectNodes("//Member[@GroupID='" + id + "'] | //Permission[@MemberID='" + id + "']").Cast<XmlElement>().ToList())
                reference.ParentNode.RemoveChild(reference);
            site.RemoveChild(principal);
        }

        /// <summary>The group's owner (a site user's login, or a cross-site group's name) and description from an AddGroup or UpdateGroupInfo call.</summary>
        void SetGroupInfo(XmlElement site, XmlElement group, XmlElement call)
        {
            bool ownerIsUser = !string.Equals(Arg(call, "ownerType"), "group", StringComparison.OrdinalIgnoreCase);
            string owner = Arg(call, "ownerIdentifier");
            group.SetAttribute("Description", Arg(call, "description"));
            group.SetAttribute("OwnerID", (ownerIsUser ? SiteUser(site, LoginElement(owner), true) : FindGroup(site, owner)).GetAttribute("ID"));
            group.SetAttribute("OwnerIsUser", ownerIsUser ? "True" : "False");
        }

        XmlElement LoginElement(string login)
        {
            XmlElement user = _content.CreateElement("User");
            user.SetAttribute("LoginName", login);
            return user;
        }

        /// <summary>The site user of the sent User's login; with add, one not there yet becomes a site user (with the sent name and e-mail).</summary>
        XmlElement SiteUser(XmlElement site, XmlElement sent, bool add)
        {
            string login = sent.GetAttribute("LoginName");
            XmlElement user = site.SelectNodes("User").Cast<XmlElement>().FirstOrDefault(u => string.Equals(u.GetAttribute("LoginName"), login, StringComparison.OrdinalIgnoreCase));
            if (user != null)
                return user;
            if (!add || login.Length == 0)
                throw new InvalidOperationException("The user " + login + " does not exist.");
            string id = NextPrincipalId(site);
            user = Child(site, "User");
            user.SetAttribute("ID", id);
            user.SetAttribute("Name", sent.GetAttribute("Name").Length > 0 ? sent.GetAttribute("Name") : login);
            user.SetAttribute("LoginName", login);
            user.SetAttribute("Email", sent.GetAttribute("Email"));
            user.SetAttribute("IsSiteAdmin", "False");
            user.SetAttribute("IsDomainGroup", "False");
            return user;
        }

        /// <summary>The web ("Web") or the list of the web (objectName, "List") a Permissions call names.</summary>
        XmlElement SecuredObject(XmlElement web, XmlElement call)
        {
            return string.Equals(Arg(call, "objectType"), "List", StringComparison.OrdinalIgnoreCase) ? FindList(web, Arg(call, "objectName")) : web;
        }

        /// <summary>The Permissions of the web or list, or of the web it inherits them from.</summary>
        XmlElement EffectivePermissions(XmlElement secured)
        {
            while (secured != null && secured["Permissions"] == null)
                secured = secured.LocalName == "List" ? (XmlElement)secured.ParentNode : secured.GetAttribute("Url").Length == 0 ? null : FindWeb(ParentPath(secured.GetAttribute("Url")));
            return secured == null ? _content.CreateElement("Permissions") : secured["Permissions"];
        }

        /// <summary>The web's or list's own Permissions; one that inherits gets a copy of its parent's first.</summary>
        XmlElement OwnPermissions(XmlElement secured)
        {
            if (secured["Permissions"] == null)
                secured.AppendChild(EffectivePermissions(secured).CloneNode(true));
            return secured["Permissions"];
        }

        void SetPermission(XmlElement permissions, string memberId, string kind, string mask)
        {
            XmlElement permission = permissions.SelectNodes("Permission").Cast<XmlElement>().FirstOrDefault(p => p.GetAttribute("MemberID") == memberId) ?? Child(permissions, "Permission");
            permission.SetAttribute("MemberID", memberId);
            permission.SetAttribute("Kind", kind);
            permission.SetAttribute("Mask", mask);
        }

        string PermissionsXml(XmlElement site, XmlElement secured)
        {
            return "<Permissions>" + string.Concat(EffectivePermissions(secured).SelectNodes("Permission").Cast<XmlElement>().Select(p => PermissionElement(site, p))) + "</Permissions>";
        }

        /// <summary>A Permission as the Permissions service gives it: its member's id, kind and name, and its rights.</summary>
        static string PermissionElement(XmlElement site, XmlElement permission)
        {
            string kind = permission.GetAttribute("Kind");
            var member = (XmlElement)site.SelectSingleNode(kind + "[@ID='" + permission.GetAttribute("MemberID") + "']");
            string name = member == null ? "" : SecurityElement.Escape(member.GetAttribute(kind == "User" ? "LoginName" : "Name"));
            return "<Permission MemberID=\"" + permission.GetAttribute("MemberID") + "\" Mask=\"" + permission.GetAttribute("Mask") + "\" MemberIsUser=\"" + (kind == "User" ? "True" : "False") +
                "\" MemberGlobal=\"" + (kind == "Group" ? "True" : "False") + "\" " + (kind == "User" ? "UserLogin" : kind == "Group" ? "GroupName" : "RoleName") + "=\"" + name + "\" />";
        }

        /// <summary>The site groups of the site collection and, per site group, its users and cross-site groups (as SiteData's GetWeb gives them).</summary>
        string WebRoles(XmlElement web)
        {
            XmlElement site = SiteCollection(web);
            var roles = site.SelectNodes("Role").Cast<XmlElement>().ToList();
            return "<strRoles>" + SecurityElement.Escape("<Roles>" + string.Concat(roles.Select(RoleElement)) + "</Roles>") + "</strRoles><vRolesUsers>" +
                string.Concat(roles.Select(r => "<string>" + SecurityElement.Escape("<Users>" + string.Concat(Members(site, r, "UserID").Select(u => u.OuterXml)) + "</Users>") + "</string>")) + "</vRolesUsers><vRolesGroups>" +
                string.Concat(roles.Select(r => "<string>" + SecurityElement.Escape("<Groups>" + string.Concat(Members(site, r, "GroupID").Select(g => g.CloneNode(false).OuterXml)) + "</Groups>") + "</string>")) + "</vRolesGroups>";
        }
    }
}

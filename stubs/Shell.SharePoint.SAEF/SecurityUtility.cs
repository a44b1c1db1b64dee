// Stand-in for Shell.SharePoint.SAEF.Util.SecurityUtility: site groups, their permission level and
// membership, on the SharePoint stand-in's webs.
using System;
using System.Linq;
using Microsoft.SharePoint;

namespace Shell.SharePoint.SAEF.Util
{
    public static class SecurityUtility
    {
        /// <summary>Creates the site group (when missing) and grants it the named permission level on the web.</summary>
        public static void AddGroupToWeb(string groupName, string description, string roleDefinitionName, SPWeb web)
        {
            SPGroup group = web.SiteGroups.GetByName(groupName);
            if (group == null)
            {
                web.SiteGroups.Add(groupName, web.CurrentUser, null, description);
                group = web.SiteGroups.GetByName(groupName);
            }
            var assignment = new SPRoleAssignment(group);
            assignment.RoleDefinitionBindings.Add(web.RoleDefinitions[roleDefinitionName]);
            web.RoleAssignments.Add(assignment);
        }

        /// <summary>Makes the group the web's owner group.</summary>
        public static void SetAssociatedOwnerGroupOnWeb(string groupName, SPWeb web)
        {
            SPGroup group = web.SiteGroups.GetByName(groupName);
            if (group == null)
                throw new SPException("The group " + groupName + " does not exist.");
            web.AssociatedOwnerGroup = group;
            if (!web.AssociatedGroups.Contains(group))
                web.AssociatedGroups.Add(group);
            web.Update();
        }

        /// <summary>Adds the user (made known to the web first) to the group.</summary>
        public static void AddUserToGroup(string loginName, string groupName, SPWeb web)
        {
            SPGroup group = web.SiteGroups.GetByName(groupName);
            if (group == null)
                throw new SPException("The group " + groupName + " does not exist.");
            group.AddUser(web.EnsureUser(loginName));
            group.Update();
        }

        /// <summary>Takes the user out of the site: out of every group and out of the site's users.</summary>
        public static void RemoveUserFromWeb(string loginName, SPWeb web)
        {
            SPUser user = web.SiteUsers.Cast<SPUser>().FirstOrDefault(u => u.LoginName.Equals(loginName, StringComparison.OrdinalIgnoreCase));
            if (user == null)
                return;
            foreach (SPGroup group in web.SiteGroups)
            {
                if (group.Users.Cast<SPUser>().Any(u => u.LoginName.Equals(loginName, StringComparison.OrdinalIgnoreCase)))
                    group.RemoveUser(user);
            }
            web.SiteUsers.Remove(loginName);
        }

        /// <summary>Whether the user of the current request is a member of the web's group.</summary>
        public static bool IsCurrentUserMemberOfGroup(string groupName, SPWeb web)
        {
            SPGroup group = web.SiteGroups.GetByName(groupName);
            if (group == null || SPContext.Current == null)
                return false;
            string login = SPContext.Current.Web.CurrentUser.LoginName;
            return group.Users.Cast<SPUser>().Any(u => u.LoginName.Equals(login, StringComparison.OrdinalIgnoreCase));
        }
    }
}

namespace Shell.SharePoint.SAEF.HealthCheck
{
    /// <summary>The traffic-light outcome of a health check rule.</summary>
    public enum Status
    {
        Green,
        Amber,
        Red
    }
}

using System;
using System.Collections.Generic;
using Talnelio.Common.SPS2003Handler.Security;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// A SharePoint (WSS) site or sub-site, as opposed to a portal Area.
    /// </summary>
    [Serializable]
    public class WSS : Site
    {
        public WSS() : base()
        {
        }

        public WSS(Guid id, string title, string url)
            : base(id, title, url)
        {
        }

        /// <summary>
        /// A sub-site shares the database name, users, root and virtual server IDs of its parent.
        /// </summary>
        public WSS(Site parentSite, Guid id, string title, string url, string description, SPUser owner, string author)
            : base(id, title, url, parentSite.SiteDbName, parentSite.SiteUsers, parentSite.RootSiteId, parentSite.VirtualServerId, description, owner, author)
        {
        }

        public WSS(Guid id, string title, string url, string dbName, SPUserCollection siteUsers, Guid rootSiteId, Guid virtualServerId, string description, SPUser owner, string author)
            : base(id, title, url, dbName, siteUsers, rootSiteId, virtualServerId, description, owner, author)
        {
        }

        /// <summary>
        /// A new site as SharePoint creates it, with its default security: for 2003 the five site
        /// roles and their rights; for 2007 and later the default role definitions and, where the
        /// site has its own permissions (a top site or uniquePermissions), the default groups with
        /// their levels (unless the security is deployed separately).
        /// </summary>
        public static WSS DefaultSite(bool is2007Plus, string title, string url, SPUser owner, int languageId, bool isSubsite,
            Guid[] associatedSiteFeatures, bool uniquePermissions, bool securityDeployed = false)
        {
            var site = new WSS(Guid.Empty, title, url, string.Empty, null, Guid.Empty, Guid.Empty, string.Empty, owner, string.Empty);
            site.Permissions = new SPPermissionCollection(site);
            if (!is2007Plus)
            {
                site.Roles = new SPRoleCollection();
                foreach (SPRole role in SPS2003WSSPermissionRepository.DefaultSiteRoles(owner))
                {
                    site.Roles.Add(role);
                    site.Permissions.Add(role, SPS2003WSSPermissionRepository.DefaultRights(role));
                }
                return site;
            }

            site.RoleDefinitions = SPS2007PermissionRepository.DefaultRoleDefinitions(languageId, true, associatedSiteFeatures);
            if (!isSubsite || uniquePermissions)
            {
                site.Groups = SPS2007PermissionRepository.DefaultSiteGroups(title, url, owner, languageId, isSubsite, associatedSiteFeatures);
                if (!securityDeployed)
                    SetAutoCreatedGroupsPermissions(site, false);
            }
            return site;
        }

        /// <summary>
        /// Gives the site's default groups (owners, members, visitors, viewers) their level among the
        /// site's role definitions; replaceExisting first drops the entries those groups have.
        /// </summary>
        public static void SetAutoCreatedGroupsPermissions(WSS site, bool replaceExisting)
        {
            if (site == null || site.Groups == null || site.RoleDefinitions == null) return;
            if (site.Permissions == null) site.Permissions = new SPPermissionCollection(site);
            foreach (SPGroup group in site.Groups)
            {
                int? roleId = SPS2007PermissionRepository.DefaultRoleIdOf(group);
                if (roleId == null) continue;
                SPRoleDefinition role = site.RoleDefinitions.Find(r => r.SpsId == roleId.Value);
                if (role == null) continue;
                if (replaceExisting)
                    site.Permissions.RemoveEntry(group);
                site.Permissions.Add(group, role);
            }
        }

        public bool OnTopNavigationBar
        {
            get { return OnTopLinkBar; }
            set { OnTopLinkBar = value; }
        }

        public bool OnQuickLaunch
        {
            get { return OnQuicklaunchNav; }
            set { OnQuicklaunchNav = value; }
        }
    }

    [Serializable]
    public class WSSCollection : List<WSS>
    {
        public WSSCollection(IEnumerable<WSS> sites)
            : base(sites)
        {
        }

        public WSSCollection()
        {
        }
    }
}

using System;
using System.Collections.Generic;
using Talnelio.Common.Security;

namespace Talnelio.Common.SPS2003Handler.Security
{
    /// <summary>
    /// The SharePoint 2007 permissions (one SPPermission for each SPBasePermissions flag), the
    /// default role definitions and the groups a new site gets.
    /// </summary>
    public static class SPS2007PermissionRepository
    {
        private const SPBasePermissions LimitedAccessMask = SPBasePermissions.ViewFormPages | SPBasePermissions.Open
            | SPBasePermissions.BrowseUserInfo | SPBasePermissions.UseClientIntegration | SPBasePermissions.UseRemoteAPIs;
        private const SPBasePermissions ReadMask = LimitedAccessMask | SPBasePermissions.ViewListItems | SPBasePermissions.OpenItems
            | SPBasePermissions.ViewVersions | SPBasePermissions.CreateAlerts | SPBasePermissions.ViewPages | SPBasePermissions.CreateSSCSite;
        private const SPBasePermissions ContributeMask = ReadMask | SPBasePermissions.AddListItems | SPBasePermissions.EditListItems
            | SPBasePermissions.DeleteListItems | SPBasePermissions.DeleteVersions | SPBasePermissions.BrowseDirectories
            | SPBasePermissions.EditMyUserInfo | SPBasePermissions.ManagePersonalViews | SPBasePermissions.AddDelPrivateWebParts
            | SPBasePermissions.UpdatePersonalWebParts;
        private const SPBasePermissions DesignMask = ContributeMask | SPBasePermissions.ManageLists | SPBasePermissions.CancelCheckout
            | SPBasePermissions.ApproveItems | SPBasePermissions.AddAndCustomizePages | SPBasePermissions.ApplyThemeAndBorder
            | SPBasePermissions.ApplyStyleSheets;

        public const int FullControlId = 1073741829;
        public const int DesignId = 1073741828;
        public const int ContributeId = 1073741827;
        public const int ReadId = 1073741826;
        public const int LimitedAccessId = 1073741825;

        /// <summary>
        /// The hidden role SharePoint gives a user who has rights only below the site.
        /// </summary>
        public static readonly SPRoleDefinition LimitedAccess = new SPRoleDefinition(LimitedAccessId, "Limited Access",
            "Can view specific lists, document libraries, list items, folders, or documents when given permissions.", 0, true, SPRoleType.Guest, LimitedAccessMask);

        // The default levels as site roles (the dummy groups the security mapping shows).
        public static readonly SPRole SiteFullControl = new SPRole(FullControlId.ToString(), "Full Control", "Has full control.", SPRoleType.Administrator);
        public static readonly SPRole SiteWebDesign = new SPRole(DesignId.ToString(), "Design", "Can view, add, update, delete, approve, and customize.", SPRoleType.WebDesigner);
        public static readonly SPRole SiteContribute = new SPRole(ContributeId.ToString(), "Contribute", "Can view, add, update, and delete.", SPRoleType.Contributor);
        public static readonly SPRole SiteRead = new SPRole(ReadId.ToString(), "Read", "Can view only.", SPRoleType.Reader);
        public static readonly SPRole SiteLimitedAccess = new SPRole(LimitedAccessId.ToString(), "Limited Access", LimitedAccess.Description, SPRoleType.Guest);

        // The groups a new site gets; a site's own copies carry the same Uid.
        public static readonly SPGroup SiteMembers = NewGroup("Members", "Use this group to give people contribute permissions to the site.", "-11", GroupType.Members);
        public static readonly SPGroup SiteOwners = NewGroup("Owners", "Use this group to give people full control permissions to the site.", "-12", GroupType.Owners);
        public static readonly SPGroup SiteVisitors = NewGroup("Visitors", "Use this group to give people read permissions to the site.", "-13", GroupType.Visitors);
        public static readonly SPGroup SiteViewers = NewGroup("Viewers", "Members of this group can view pages, list items, and documents.", "-14", GroupType.Viewers);

        private static SPGroup NewGroup(string name, string description, string uid, GroupType type)
        {
            return new SPGroup(name, description, uid) { Type = type };
        }

        /// <summary>
        /// One permission for each single SharePoint 2007 right.
        /// </summary>
        public static SecurityPermissionCollection PermissionCollection
        {
            get { return new SecurityPermissionCollection(GetSPPermissionCollectionFromMask(SPBasePermissions.FullMask)); }
        }

        /// <summary>
        /// The permissions whose flags are set in the mask, in the enum's order.
        /// </summary>
        public static List<SPPermission> GetSPPermissionCollectionFromMask(SPBasePermissions mask)
        {
            var result = new List<SPPermission>();
            foreach (SPBasePermissions flag in Enum.GetValues(typeof(SPBasePermissions)))
            {
                ulong bits = (ulong)flag;
                // Single flags only: EmptyMask and FullMask are sums, not permissions.
                if (bits == 0 || (bits & (bits - 1)) != 0)
                    continue;
                if (((ulong)mask & bits) == bits)
                    result.Add(new SPPermission(flag.ToString(), flag.ToString(), flag, flag.ToString(), true));
            }
            return result;
        }

        /// <summary>
        /// The default permission levels, highest first; Limited Access only for a site (a virtual
        /// server's policy has none). The language and the site features name no further level here.
        /// </summary>
        public static List<SPRoleDefinition> DefaultRoleDefinitions(int languageId, bool isSite, Guid[] associatedSiteFeatures)
        {
            var result = new List<SPRoleDefinition>
            {
                new SPRoleDefinition(FullControlId, SiteFullControl.Name, SiteFullControl.Description, 1, false, SPRoleType.Administrator, SPBasePermissions.FullMask),
                new SPRoleDefinition(DesignId, SiteWebDesign.Name, SiteWebDesign.Description, 2, false, SPRoleType.WebDesigner, DesignMask),
                new SPRoleDefinition(ContributeId, SiteContribute.Name, SiteContribute.Description, 3, false, SPRoleType.Contributor, ContributeMask),
                new SPRoleDefinition(ReadId, SiteRead.Name, SiteRead.Description, 4, false, SPRoleType.Reader, ReadMask)
            };
            if (isSite)
                result.Add(new SPRoleDefinition(LimitedAccessId, LimitedAccess.Name, LimitedAccess.Description, 5, true, SPRoleType.Guest, LimitedAccessMask));
            foreach (var def in result)
                def.BuiltIn = true;
            return result;
        }

        /// <summary>
        /// The members, owners and visitors groups of a new site ("title Members", ...), owned by
        /// the owner, who is a member of the owners group.
        /// </summary>
        public static SPGroupCollection DefaultSiteGroups(string siteTitle, string siteUrl, SPUser owner, int lcid, bool isSubsite, Guid[] associatedFeatures)
        {
            var result = new SPGroupCollection();
            foreach (SPGroup template in new[] { SiteMembers, SiteOwners, SiteVisitors })
            {
                var group = new SPGroup(siteTitle + " " + template.Name, template.Description, template.Uid) { Type = template.Type };
                if (owner != null && template == SiteOwners)
                    group.AddEntity(owner);
                result.Add(group);
            }
            return result;
        }

        /// <summary>
        /// The role definition a default group gets on its site (owners: Full Control, members:
        /// Contribute, visitors and viewers: Read), or null.
        /// </summary>
        public static int? DefaultRoleIdOf(SPGroup group)
        {
            if (group == null || group.Uid == null) return null;
            if (group.Uid == SiteOwners.Uid) return FullControlId;
            if (group.Uid == SiteMembers.Uid) return ContributeId;
            if (group.Uid == SiteVisitors.Uid || group.Uid == SiteViewers.Uid) return ReadId;
            return null;
        }
    }
}

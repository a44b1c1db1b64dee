using System;
using System.Collections.Generic;
using Talnelio.Common.Security;

namespace Talnelio.Common.SPS2003Handler.Security
{
    /// <summary>
    /// The WSS (2003) permissions the permission lists use, and the five site roles every new
    /// WSS site starts with.
    /// </summary>
    public static class SPS2003WSSPermissionRepository
    {
        /// <summary>
        /// The permission with an empty mask: no rights.
        /// </summary>
        public static readonly SPPermission EmptyMask = new SPPermission("EmptyMask", "No permissions", 0L, "Has no permissions", true);

        private const SPRights ReaderRights = SPRights.ViewListItems | SPRights.OpenWeb | SPRights.ViewPages | SPRights.BrowseUserInfo | SPRights.CreateSSCSite;
        private const SPRights ContributorRights = ReaderRights | SPRights.AddListItems | SPRights.EditListItems | SPRights.DeleteListItems
            | SPRights.ManagePersonalViews | SPRights.AddDelPrivateWebParts | SPRights.UpdatePersonalWebParts;
        private const SPRights WebDesignerRights = ContributorRights | SPRights.CancelCheckout | SPRights.ManageLists | SPRights.AddAndCustomizePages
            | SPRights.ApplyThemeAndBorder | SPRights.ApplyStyleSheets | SPRights.BrowseDirectories;

        public static readonly SPRole SiteGuest = new SPRole("1073741825", "Guest", "Can view specific lists or document libraries when given permissions.", SPRoleType.Guest);
        public static readonly SPRole SiteReader = new SPRole("1073741826", "Reader", "Has read-only access to the Website.", SPRoleType.Reader);
        public static readonly SPRole SiteContributor = new SPRole("1073741827", "Contributor", "Can add content to existing document libraries and lists.", SPRoleType.Contributor);
        public static readonly SPRole SiteWebDesigner = new SPRole("1073741828", "Web Designer", "Can create lists and document libraries and customize pages in the Website.", SPRoleType.WebDesigner);
        public static readonly SPRole SiteAdministrator = new SPRole("1073741829", "Administrator", "Has full control of the Website.", SPRoleType.Administrator);

        /// <summary>
        /// One permission for each single WSS right.
        /// </summary>
        public static SecurityPermissionCollection PermissionCollection
        {
            get
            {
                var result = new SecurityPermissionCollection();
                foreach (SPRights right in Enum.GetValues(typeof(SPRights)))
                {
                    uint bits = (uint)right;
                    if (bits != 0 && (bits & (bits - 1)) == 0)
                        result.Add(new SPPermission(right.ToString(), right.ToString(), right, right.ToString()));
                }
                return result;
            }
        }

        /// <summary>
        /// The rights a default site gives the role (matched by its SPS id); none for other roles.
        /// </summary>
        public static SPRights DefaultRights(SPRole role)
        {
            if (role == null) return SPRights.EmptyMask;
            if (role.SpsId == SiteAdministrator.SpsId) return SPRights.FullMask;
            if (role.SpsId == SiteWebDesigner.SpsId) return WebDesignerRights;
            if (role.SpsId == SiteContributor.SpsId) return ContributorRights;
            if (role.SpsId == SiteReader.SpsId) return ReaderRights;
            return SPRights.EmptyMask;
        }

        /// <summary>
        /// Copies of the five default site roles; the owner, when given, is a member of the
        /// Administrator role.
        /// </summary>
        public static GroupCollection DefaultSiteRoles(SPUser owner)
        {
            var result = new GroupCollection(5);
            foreach (SPRole role in new[] { SiteAdministrator, SiteWebDesigner, SiteContributor, SiteReader, SiteGuest })
            {
                var copy = (SPRole)role.Clone();
                if (owner != null && role == SiteAdministrator)
                    copy.AddEntity(owner);
                result.Add(copy);
            }
            return result;
        }
    }
}

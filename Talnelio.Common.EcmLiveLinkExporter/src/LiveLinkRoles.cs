/*
 * Builds the fixed set of roles as static fields, each with a lowercase key, two identical labels
 * and a permission list. Each role's list repeats the previous role's permissions and adds more,
 * from viewer up to administrator. InitializeRoles must run before any field is read, because
 * every field stays null until then. Calling it again replaces every field with new instances.
 */
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmLiveLinkExporter
{
    static class LiveLinkRoles
    {
        //Roles are defined at task level and not specific to a container/workspace/item. so these are defined in plugin

        internal static Role ViewerRole;
        internal static Role ReaderRole;
        internal static Role ContributorRole;
        internal static Role WebDesignerRole;
        internal static Role AdministratorRole;

        /// <summary>
        /// Holds the five roles in order from fewest to most permissions, and is assigned only
        /// after every single role exists.
        /// </summary>
        internal static Role[] AllRoles;

        internal static void InitializeRoles()
        {
            // Every role starts with PermissionNone and PermissionSee, so the weakest role can
            // still see items.
            ViewerRole = new Role("viewer", "Viewer", "Viewer", new Permission[] { LiveLinkPermissions.PermissionNone, LiveLinkPermissions.PermissionSee });
            ReaderRole = new Role("reader", "Reader", "Reader", new Permission[] { LiveLinkPermissions.PermissionNone, LiveLinkPermissions.PermissionSee, LiveLinkPermissions.PermissionSeeContents });
            ContributorRole = new Role("contributor", "Contributor", "Contributor", new Permission[] { LiveLinkPermissions.PermissionNone, LiveLinkPermissions.PermissionSee, LiveLinkPermissions.PermissionSeeContents, LiveLinkPermissions.PermissionModify, LiveLinkPermissions.PermissionEditAttributes, LiveLinkPermissions.PermissionAddItems });
            WebDesignerRole = new Role("webdesigner", "Web Designer", "Web Designer", new Permission[] { LiveLinkPermissions.PermissionNone, LiveLinkPermissions.PermissionSee, LiveLinkPermissions.PermissionSeeContents, LiveLinkPermissions.PermissionModify, LiveLinkPermissions.PermissionEditAttributes, LiveLinkPermissions.PermissionAddItems, LiveLinkPermissions.PermissionDeleteVersions, LiveLinkPermissions.PermissionDelete, LiveLinkPermissions.PermissionReserve });
            // Administrator is the only role that is given PermissionEditPermissions.
            AdministratorRole = new Role("administrator", "Administrator", "Administrator", new Permission[] { LiveLinkPermissions.PermissionNone, LiveLinkPermissions.PermissionSee, LiveLinkPermissions.PermissionSeeContents, LiveLinkPermissions.PermissionModify, LiveLinkPermissions.PermissionEditAttributes, LiveLinkPermissions.PermissionAddItems, LiveLinkPermissions.PermissionDeleteVersions, LiveLinkPermissions.PermissionDelete, LiveLinkPermissions.PermissionReserve, LiveLinkPermissions.PermissionEditPermissions});
            AllRoles = new Role[] { ViewerRole, ReaderRole, ContributorRole, WebDesignerRole, AdministratorRole };
        }
    }
}

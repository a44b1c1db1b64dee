/*
 * Defines the four Confluence roles as a ladder, in which each role holds every permission of the
 * role below it plus one more. They are collected in AllRoles, ordered from least to most access.
 */
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmConfluenceExporter
{
    internal static class ConfluenceRoles
    {
        internal static Role NoneRole;
        internal static Role ViewerRole;
        internal static Role ContributorRole;
        internal static Role AdminRole;
        internal static Role[] AllRoles;
        /// <summary>
        /// Initialize Roles
        /// </summary>
        internal static void InitializeRoles()
        {
            // The permission arrays read ConfluencePermissions at the moment this runs. The role
            // fields and AllRoles stay null until InitializeRoles is called.
            NoneRole = new Role("none", "None", "None",
                new Permission[] { ConfluencePermissions.PermissionNone });
            ViewerRole = new Role("viewer", "Viewer", "View permissions",
                new Permission[] { ConfluencePermissions.PermissionNone, ConfluencePermissions.PermissionViewer });
            ContributorRole = new Role("contributerRole", "ContributerRole", "Edit and Add new page, comment and blog",
                new Permission[] { ConfluencePermissions.PermissionNone, ConfluencePermissions.PermissionViewer, ConfluencePermissions.PermissionContributor });
            AdminRole = new Role("admin", "Admin", "Admin allows are role",
                new Permission[] { ConfluencePermissions.PermissionNone, ConfluencePermissions.PermissionViewer, ConfluencePermissions.PermissionContributor, ConfluencePermissions.PermissionAdmin });
            AllRoles = new Role[] { NoneRole, ViewerRole, ContributorRole, AdminRole };
        }
    }
}

/*
 * Holds the Confluence permission levels as shared static Permission instances, plus an array
 * listing all of them. Every field stays null until InitializePermissions runs, so it must be
 * called before any field is read. Calling it again replaces each instance with a new object. The
 * numeric levels assigned are 0, 1, 2 and 4.
 */
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmConfluenceExporter
{
    /// <summary>
    /// Represents the permissions available for Confluence
    /// See http://confluence.atlassian.com/display/CONF30/Space+Permissions+Overview
    /// </summary>
    internal static class ConfluencePermissions
    {
        /// <summary>
        /// Filled only by InitializePermissions, in order none, viewer, contributor, admin, which
        /// is lowest to highest level.
        /// </summary>
        internal static Permission[] AllPermissions;
		internal static Permission PermissionNone;
        internal static Permission PermissionContributor;
        internal static Permission PermissionAdmin;
        internal static Permission PermissionViewer;

        /// <summary>
        /// Assigns the single fields first so that the array built at the end refers to these same
        /// instances.
        /// </summary>
        internal static void InitializePermissions()
        {
            PermissionNone = new Permission("none", "None", "No permissions", 0);
            PermissionViewer = new Permission("viewer", "Viewer", "Viewer allows the user to read comment, page, blog and label.", 1);
            PermissionContributor = new Permission("contributor", "Contributor", "Contributor allows the user  View, Page (Add), Blog (Add), Comment (Add), Attachment (Add)." , 2);
            PermissionAdmin = new Permission("admin", "Admin", "Admin allows the user to change access permissions and owner of pages", 4);

            AllPermissions = new[] { PermissionNone, PermissionViewer, PermissionContributor, PermissionAdmin };
        }
    }
}

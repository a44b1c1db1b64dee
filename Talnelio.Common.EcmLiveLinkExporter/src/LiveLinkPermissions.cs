/*
 * Creates a fixed set of permission definitions, each with a key, a display name, a description
 * and a numeric value, and gathers them into AllPermissions. Every field is null until
 * InitializePermissions runs, and a second call replaces all of them with new instances.
 */
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmLiveLinkExporter
{
    internal static class LiveLinkPermissions
    {
        internal static Permission PermissionNone;
        internal static Permission PermissionSee;
        internal static Permission PermissionSeeContents;
        internal static Permission PermissionModify;
        internal static Permission PermissionEditAttributes;
        internal static Permission PermissionAddItems;
        internal static Permission PermissionDeleteVersions;
        internal static Permission PermissionDelete;
        internal static Permission PermissionReserve;
        internal static Permission PermissionEditPermissions;
        internal static Permission[] AllPermissions;

        /// <summary>
        /// Assigns each named permission before building AllPermissions. The array copies the
        /// current references, so any later reassignment of a single field would not update the
        /// array.
        /// </summary>
        internal static void InitializePermissions()
        {
            PermissionNone = new Permission("none", "None", "No permissions", 128);
            PermissionSee = new Permission("see", "See", "See items", 2);
            PermissionSeeContents = new Permission("seeContent", "See Content", "See content", 36865);
            PermissionModify = new Permission("modify", "Modify", "Modify items", 65536);
            PermissionEditAttributes = new Permission("editAtts", "Edit Attributes", "Edit attributes", 131072);
            PermissionDeleteVersions = new Permission("deleteVers", "Delete Versions", "Delete versions", 16384);
            PermissionAddItems = new Permission("addItems", "Add Items", "Add Items", 4U);
            PermissionDelete = new Permission("delete", "Delete", "Delete items", 8U);
            PermissionReserve = new Permission("reserve", "Reserve", "Reserve", 8192U);
            PermissionEditPermissions = new Permission("editPerms", "Edit Permissions", "Edit permissions", 16U);

            // The array order differs from the assignment order above: AddItems comes before
            // DeleteVersions here. Consumers iterating AllPermissions see this order.
            AllPermissions = new[]
                                 {PermissionNone, PermissionSee, PermissionSeeContents, PermissionModify,
                                  PermissionEditAttributes, PermissionAddItems, PermissionDeleteVersions,
                                  PermissionDelete, PermissionReserve, PermissionEditPermissions};
        }
    }
}

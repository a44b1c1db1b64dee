/*
 * Holds the four calendar access permissions, from none to owner, as shared statics. They stay
 * null until InitializePermissions runs, which must happen before GoogleRoles.InitializeRoles
 * reads them.
 */
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmGoogleExporter
{
    internal static class GooglePermissions
    {
        internal static Permission[] AllPermissions;

        internal static Permission PermissionNone;

        internal static Permission PermissionWriter;

        internal static Permission PermissionOwner;

        internal static Permission PermissionReader;

        internal static void InitializePermissions()
        {
            // The numeric values 1, 2 and 4 each occupy their own bit, and none is zero.
            PermissionNone = new Permission("none", "None", "No permissions", (ulong)0);
            PermissionReader = new Permission("reader", "Reader", "Reader provides read access to the calendar. Private events will appear to users with reader access, but event details will be hidden", (ulong)1);
            PermissionWriter = new Permission("writer", "Writer", "Writer provides read and write access to the calendar. Private events will appear to users with writer access, and event details will be visible", (ulong)2);
            PermissionOwner = new Permission("owner", "Owner", "Owner provides ownership of the calendar. This role has all of the permissions of the writer role with the additional ability to see and manipulate ACLs", (ulong)4);
            // AllPermissions lists the four in rising order of access.
            AllPermissions = new Permission[] { PermissionNone, PermissionReader, PermissionWriter, PermissionOwner };
        }
    }
}

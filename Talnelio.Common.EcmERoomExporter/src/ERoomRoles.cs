/*
 * Defines four roles, each pairing an identifier, a display name, a description and a fixed array
 * of ERoomPermissions values. InitializeRoles reads those permission fields when it runs and
 * overwrites all four role fields on every call. Permissions nest: observer (read) is contained in
 * open participant (adds create), which is contained in edit participant (adds delete and edit),
 * which is contained in coordinator (adds ACL change and eRoom deletion).
 */
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmERoomExporter
{
    static class ERoomRoles
    {
        internal static Role RoleCoordinator;
        internal static Role RoleObserver;
        internal static Role RoleOpenParticipant;
        internal static Role RoleEditParticipant;

        internal static void InitializeRoles()
        {
            // Coordinator is the only role holding PermissionChangeACL and PermissionDeleteERoom,
            // six permissions in all.
            RoleCoordinator = new Role("coordinators",
                "Coordinators",
                "Has full access to all content in the eRoom and keeps it running smoothly by managing its settings and membership, and controlling access to the items it contains.",
                new Permission[]{ERoomPermissions.PermissionReadItem,ERoomPermissions.PermissionCreateItem,
                    ERoomPermissions.PermissionDeleteItem,ERoomPermissions.PermissionEditItem,
                    ERoomPermissions.PermissionChangeACL, ERoomPermissions.PermissionDeleteERoom});
            // Observer gets a one-element array containing only read.
            RoleObserver = new Role("observer",
                "Observer",
                "Can monitor activity in the eRoom, but cannot participate.",
                new Permission[] { ERoomPermissions.PermissionReadItem});
            RoleOpenParticipant = new Role("openParticipant",
                "Open Participant (for Containers)",
                "Can create new items, and read other members' items as allowed by the access control settings for any particular item.",
                new Permission[]{ERoomPermissions.PermissionReadItem,ERoomPermissions.PermissionCreateItem});
            RoleEditParticipant = new Role("editParticipant",
                "Edit Participant",
                "Can create new items, and read and edit other members' items as allowed by the access control settings for any particular item.",
                new Permission[]{ERoomPermissions.PermissionReadItem,ERoomPermissions.PermissionCreateItem,
                    ERoomPermissions.PermissionDeleteItem, ERoomPermissions.PermissionEditItem});
        }
    }
}

/*
 * Builds the four roles that bundle permissions from GooglePermissions; each role holds every
 * permission of the roles below it plus its own. InitializeRoles must run after
 * GooglePermissions.InitializePermissions, because earlier those static fields are unset and the
 * arrays would contain nulls.
 */
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmGoogleExporter
{
    internal static class GoogleRoles
    {
        internal static Role NoneRole;

        internal static Role ReadRole;

        internal static Role WriteRole;

        internal static Role OwnerRole;

        internal static Role[] AllRoles;

        internal static void InitializeRoles()
        {
            NoneRole = new Role("none", "None", "None", new[] {GooglePermissions.PermissionNone});

            ReadRole = new Role("reader", "Reader", "Read permissions",
                new[] {GooglePermissions.PermissionNone, GooglePermissions.PermissionReader});

            WriteRole = new Role("writer", "Writer", "",
                new[] {GooglePermissions.PermissionNone, GooglePermissions.PermissionReader, GooglePermissions.PermissionWriter});

            OwnerRole = new Role("owner", "Owner", "Owner allows are role",
                new[] {GooglePermissions.PermissionNone, GooglePermissions.PermissionReader, GooglePermissions.PermissionWriter, GooglePermissions.PermissionOwner});

            // AllRoles runs from least to most access, in the same order as AllPermissions.
            AllRoles = new[] { NoneRole, ReadRole, WriteRole, OwnerRole };
        }
        
    }
}

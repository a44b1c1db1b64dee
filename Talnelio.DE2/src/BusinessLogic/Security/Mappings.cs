using System;
using System.Diagnostics;
using System.Linq;
using Talnelio.Common.Security;

namespace Talnelio.DE2.BusinessLogic.Security
{
    /// <summary>
    /// Maps source role to target group
    /// </summary>
    public class RoleToGroupEntry : PermissionMappingEntry
    {
        public RoleToGroupEntry(string sourceItemUrl, SecurityRole sourceRole, Group group, Type type)
            : base(sourceItemUrl, sourceRole, group, type)
        {
        }

        public Group Group
        {
            // Throws InvalidCastException if Target is not a Group. Target is set only through the
            // constructor and is not replaced in this type.
            get { return (Group)Target; }
        }
    }

    /// <summary>
    /// Maps source role to target permissions
    /// </summary>
    public class RoleToPermissionsEntry : PermissionMappingEntry
    {
        public RoleToPermissionsEntry(string sourceItemUrl, SecurityRole sourceRole, SecurityPermissionCollection targetPermissions, Type type)
            : base(sourceItemUrl, sourceRole, targetPermissions, type)
        {
            // The base constructor has already stored the collection before these checks run, so a
            // failure here still throws out of the constructor.
            if (targetPermissions == null)
            {
                throw new NullReferenceException("targetPermissions");
            }

            if (targetPermissions.Count == 0)
            {
                throw new ArgumentException("Target permissions collection is empty", "targetPermissions");
            }

            // Adding or removing a permission in the shared collection raises Modified with this
            // entry. Clones share the collection, and for them the event carries the original
            // entry.
            targetPermissions.PermissionRemoved += OnTargetPermissionsModified;
            targetPermissions.PermissionAdded += OnTargetPermissionsModified;
        }

        public SecurityPermissionCollection TargetPermissions
        {
            get
            {
                return (SecurityPermissionCollection)Target;
            }
        }

        void OnTargetPermissionsModified(object sender, SecurityPermissionCollectionEventArgs e)
        {
            RaisePermissionMappingEntryModified(this);            
        }
    }

    /// <summary>
    /// Maps role to new Sp Roles
    /// </summary>
    public abstract class RoleToSPRolesEntryBase : PermissionMappingEntry
    {
        public abstract void ReplaceRolesInEntry(SecurityRoleCollection targetRoles);

        protected RoleToSPRolesEntryBase(string sourceItemUrl, SecurityRole sourceRole, SecurityRoleCollection targetRoles, Type type)
            : base(sourceItemUrl, sourceRole, targetRoles, type)
        { }

        public SecurityRoleCollection TargetRoles
        {
            get
            {
                return (SecurityRoleCollection)Target;
            }
        }
    }

    /// <summary>
    /// Maps source role to target collection of target roles
    /// </summary>
    [DebuggerDisplay("Source={_sourceRole.Name} Target={TargetRoles.Count} Roles")]
    public class RoleToSPRolesEntry : RoleToSPRolesEntryBase
    {
        public RoleToSPRolesEntry(string sourceItemUrl, SecurityRole sourceRole, SecurityRoleCollection targetRoles, Type type)
            : base(sourceItemUrl, sourceRole, targetRoles, type)
        {
            if (targetRoles == null)
            {
                throw new NullReferenceException("targetRoles");
            }

            if (targetRoles.Count == 0)
            {
                throw new ArgumentException("Target roles collection is empty", "targetRoles");
            }

            // The handlers are attached to the current Target. ReplaceRolesInEntry moves them to
            // the new collection it swaps in.
            targetRoles.RoleRemoved += OnTargetRolesModified;
            targetRoles.RoleAdded += OnTargetRolesModified;
        }

        void OnTargetRolesModified(object sender, SecurityRoleCollectionEventArgs e)
        {
            RaisePermissionMappingEntryModified(this);            
        }

        /// <summary>
        /// Replaces src roles in target collection with corresponding
        /// roles from map. Roles without a match are dropped.
        /// </summary>
        /// <param name="targetRoles">new role collection</param>
        public override void ReplaceRolesInEntry(SecurityRoleCollection targetRoles)
        {
            // Builds a new collection so the old Target is left untouched. An empty result is
            // possible even though the constructor rejects an empty collection.
            var remap = new SecurityRoleCollection();

            foreach (var role in TargetRoles)
            {
                var match = targetRoles.GetMatchingRole(role);
                if (match != null) remap.Add(match);                
            }
            TargetRoles.RoleRemoved -= OnTargetRolesModified;
            TargetRoles.RoleAdded -= OnTargetRolesModified;
            remap.RoleRemoved += OnTargetRolesModified;
            remap.RoleAdded += OnTargetRolesModified;
            Target = remap;
        }
    }

    /// <summary>
    /// Maps source role to new Sp Role
    /// </summary>
    [DebuggerDisplay("Source={_sourceRole.Name} CREATE NEW")]
    public class RoleToNewSPRolesEntry : RoleToSPRolesEntryBase
    {
        /// <summary>
        /// A shared marker role. The target starts as a one-item collection holding only this
        /// instance, and nothing here checks for a new role by any other means.
        /// </summary>
        public static SecurityRole CreateNewRole = new SecurityRole("!<Create New>!");

        public RoleToNewSPRolesEntry(string sourceItemUrl, SecurityRole sourceRole, Type type)
            : base(sourceItemUrl, sourceRole, new SecurityRoleCollection(new[] { CreateNewRole }), type)
        { }

        /// <summary>
        /// Replaces the target with the given role collection.
        /// </summary>
        /// <param name="targetRoles">target role collection</param>
        public override void ReplaceRolesInEntry(SecurityRoleCollection targetRoles)
        {
            // The given collection is stored as it is, with no copy, no null or empty check, and
            // no event subscription.
            Target = targetRoles;
        }
    }
}

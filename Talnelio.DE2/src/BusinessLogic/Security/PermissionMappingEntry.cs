using System;
using Talnelio.Common;
using Talnelio.Common.Security;

namespace Talnelio.DE2.BusinessLogic.Security
{
    /// <summary>
    /// Pairs a source role on one item URL with a target: a group, a permission collection or a
    /// role collection. Clone returns a detached copy.
    /// </summary>
    public abstract class PermissionMappingEntry : ICloneable
    {
        protected PermissionMappingEntry(string sourceItemUrl, SecurityRole sourceRole, object target, Type type)
        {
            SourceRole = sourceRole;
            Target = target;
            Type = type;
            SourceItemUrl = sourceItemUrl;
            // New entries default to being applied during deployment.
            UseInDeployProcess = true;
        }

        /// <summary>
        /// Role to be replaced in a target
        /// </summary>
        public SecurityRole SourceRole { get; private set; }

        /// <summary>
        /// Target: group, SPpermisionCollection or role collection
        /// </summary>
        public object Target { get; protected set; }

        /// <summary>
        /// Needed for memento
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Reference to parent Mapping
        /// </summary>
        public PermissionMapping Mapping { get; set; }

        /// <summary>
        /// InfoItem type to which this mapping applies
        /// </summary>
        public Type Type { get; private set; }

        /// <summary>
        /// If this mapping entry should be applied on source
        /// InfoItems before deploying them
        /// </summary>
        public bool UseInDeployProcess { get; set; }

        /// <summary>
        /// Url of item to which this mapping applies
        /// </summary>
        public string SourceItemUrl { get; private set; }

        /// <summary>
        /// Event that will be raised if this entry was modified
        /// </summary>
        public event EventHandler<PermissionMappingEntryEventArgs> Modified;

        /// <summary>
        /// Method to raise Modified event
        /// </summary>
        /// <param name="sender">Event sender</param>
        protected void RaisePermissionMappingEntryModified(object sender)
        {
            // Does nothing when there are no subscribers. The event arguments carry this entry and
            // its parent Mapping, even when the sender is another object.
            if (Modified != null)
            {
                Modified.Invoke(sender, new PermissionMappingEntryEventArgs(this, Mapping));
            }
        }

        public override bool Equals(object obj)
        {
            var item = obj as PermissionMappingEntry;
            if (item == null) return false;
            
            // Role and Target are compared by reference with the != operator, not by Equals,
            // unless those types overload the operator. Type is not compared at all.
            if (SourceRole != item.SourceRole) return false;

            if (Target != item.Target) return false;

            return SourceItemUrl == item.SourceItemUrl;
        }

        /// <summary>
        /// Hashes Type, which Equals ignores. Two entries that differ only in Type are unequal but
        /// hash differently, which stays consistent. Equal entries always have the same Type only
        /// if callers keep it so.
        /// </summary>
        public override int GetHashCode()
        {
            // Each non-null field adds its hash, then the total is multiplied by 251, wrapping on
            // overflow. With SourceRole hash 1 and nothing else set: (0+1)*251 = 251.
            var hash = 0;

            if (SourceRole != null)
            {
                hash += SourceRole.GetHashCode();
                hash = hash * 251;
            }

            if (SourceItemUrl != null)
            {
                hash += SourceItemUrl.GetHashCode();
                hash = hash*251;
            }

            if (Target != null)
            {
                hash += Target.GetHashCode();
                hash = hash * 251;
            }
            if (Type != null)
            {
                hash += Type.GetHashCode();
                hash = hash * 251;
            }
            return hash;
        }

        public object Clone()
        {
            // The copy shares Target with the original. Id and Mapping are reset, so the clone
            // needs a new Id and a new parent before use.
            PermissionMappingEntry entry = (PermissionMappingEntry)MemberwiseClone();
            entry.Id = 0;
            entry.Mapping = null;
            entry.Modified = null;
            return entry;
        }
    }

    /// <summary>
    /// Maps source access control entry to specific target (eg group, SPRoles, permissions collection)
    /// </summary>
    public class RoleMapping
    {
        /// <summary>
        /// Role in source access control entry
        /// </summary>
        public PermissionMappingEntry Entry;        

        /// <summary>
        /// Role that will replace source role in targets
        /// </summary>
        public SecurityRole Role;

        /// <summary>
        /// Target type
        /// </summary>
        public ModificationType Type;

        /// <summary>
        /// Target permissions in case of role to permissions mapping
        /// </summary>
        public SecurityPermissionCollection TargetPermissions;

        /// <summary>
        /// Target group in case of role to group mapping
        /// </summary>
        public Group TargetGroup;

        /// <summary>
        /// Target roles in case of SP role to SP roles mapping
        /// </summary>
        public SecurityRoleCollection TargetRoles;

        /// <summary>
        /// Permission and role targets are copied into new collections. A group target stays
        /// shared. For any other entry type, all three targets stay null.
        /// </summary>
        public RoleMapping(PermissionMappingEntry entry, ModificationType type)
        {
            Entry = entry;
            Role = entry.SourceRole;
            Type = type;
            if (entry is RoleToGroupEntry)
                TargetGroup = ((RoleToGroupEntry)entry).Group;
            else if (entry is RoleToPermissionsEntry)
                TargetPermissions = new SecurityPermissionCollection(((RoleToPermissionsEntry)entry).TargetPermissions);
            else if (entry is RoleToSPRolesEntry)
                TargetRoles = new SecurityRoleCollection(((RoleToSPRolesEntry)entry).TargetRoles);
        }
    }



    /// <summary>
    /// Class representing role, its new name if modified, modification type and corresponding mask
    /// </summary>
    public class RolePermissions
    {
        /// <summary>
        /// Role name corresponding to this permission
        /// </summary>
        public string NewName;

        /// <summary>
        /// Modificated role reference
        /// </summary>
        public SecurityRole Role;

        /// <summary>
        /// Modification type: New, Modified, Deleted or Unchanged
        /// </summary>
        public ModificationType Type;

        /// <summary>
        /// Mask corresponding to current permissions. Length is channel dependent.
        /// </summary>
        public ulong[] Mask;

        /// <summary>
        /// Determines what type of permissions can be changed.
        /// </summary>
        public Type ContextType;

        /// <summary>
        /// The mask length matches the full permissions mask, but only element 0 is OR-ed. With
        /// permission values 0x1 and 0x4, Mask[0] becomes 0x5 and the other elements stay 0.
        /// </summary>
        public RolePermissions(SecurityRole role, ModificationType type, Type contextType)
        {
            Role = role;
            NewName = role.DisplayName;
            Type = type;            
            ContextType = contextType;
            Mask = new ulong[role.Permissions.GetPermissionsMask().Length];
            foreach (SecurityPermission permissions in Role.Permissions)
            {
                Mask[0] |= permissions.Value[0];
            }
        }
    }
}

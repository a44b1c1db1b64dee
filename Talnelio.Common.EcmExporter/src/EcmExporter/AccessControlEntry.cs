/*
 * Holds one permission grant: a 64-bit mask given to a user or group id. Equality is by value on
 * mask and id, so collections can spot repeats. Both constructors end in the three-argument one,
 * which rejects a null id.
 */
using System;

namespace Talnelio.Common.EcmExporter
{
    public class AccessControlEntry
    {
        private ulong _permissionMask;
        private string _entityId;
        private bool _isGroup;

        /// <summary>
        /// The group flag is true only when the entity's runtime type is Group or derives from it.
        /// </summary>
        public AccessControlEntry(ulong permissionMask, SecurityEntity entity)
            : this(permissionMask, entity.Id, (entity is Group)) { }

        public AccessControlEntry(ulong permissionMask, string entityId, bool isGroup)
        {
            if(entityId == null)
            {
                throw new ArgumentNullException("entityId");
            }

            PermissionMask = permissionMask;
            IsGroup = isGroup;
            EntityId = entityId;
        }

        /// <summary>
        /// Two entries count as equal when their masks and ids match. IsGroup plays no part.
        /// </summary>
        public override bool Equals(object obj)
        {
            AccessControlEntry other = obj as AccessControlEntry;
            return ((other != null) && (other.PermissionMask == PermissionMask) && string.Equals(other.EntityId, EntityId, StringComparison.Ordinal));
        }
        public override int GetHashCode()
        {
            // Equal entries give equal strings, so the hash agrees with Equals. For example, mask
            // 5 and id "u1" hash the string "5u1".
            return string.Format("{0}{1}", PermissionMask, EntityId).GetHashCode();
        }

        public ulong PermissionMask
        {
            get { return _permissionMask; }
            set { _permissionMask = value; }
        }

        public string EntityId
        {
            get { return _entityId; }
            private set { _entityId = value; }
        }

        public bool IsGroup
        {
            get { return _isGroup; }
            private set { _isGroup = value; }
        }
    }
}

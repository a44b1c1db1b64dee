using System;
using System.Security.Principal;

namespace Talnelio.Common.Security
{
    /// <summary>
    /// One access control entry: a security entity paired with either allow and deny bitmask arrays
    /// or a single role. Changing a mask or the role raises Modified.
    /// </summary>
    public class AccessControlListEntry : ICloneable
    {
        public AccessControlListEntry(SecurityEntity entity, ulong[] allowMask)
            : this(entity, allowMask, new ulong[1])
        {
        }

        public AccessControlListEntry(SecurityEntity entity, SecurityRole allowRole)
            : this(entity, allowRole.Value)
        {
            _allowRole = allowRole;
        }

        public AccessControlListEntry(SecurityEntity entity, ulong[] allowMask, ulong[] denyMask)
        {
            if (entity == null) throw new ArgumentNullException("entity");
            _entity = entity;
            _allowMask = allowMask;
            _denyMask = denyMask;
        }

        public event EventHandler<AccessControlListEntryEventArgs> Modified;

        private void OnModified(object sender, AccessControlListEntryEventArgs e)
        {
            if (Modified != null)
                Modified(sender, e);
        }

        private int _id;

        private ulong[] _denyMask;
        private ulong[] _allowMask;
        private SecurityRole _allowRole;
        private AccessControlList _parent;
        private readonly SecurityEntity _entity;

        public SecurityEntity Entity
        {
            get { return _entity; }
        }

        /// <summary>
        /// Gets the allowed and denied permissions for this access control list entry, according to the specified security
        /// permissions.
        /// The specified list of permissions contains all available permissions. Based on that list the return lists will
        /// only contain the applicable permissions.
        /// </summary>
        /// <param name="allPermissions">All security permissions.</param>
        /// <param name="allowPermissions">A collection of all allowed permissions.</param>
        /// <param name="denyPermissions">A collection of all denied permissions.</param>
        public void GetPermissions(SecurityPermissionCollection allPermissions,
                                   out SecurityPermissionCollection allowPermissions,
                                   out SecurityPermissionCollection denyPermissions)
        {
            allowPermissions = GetAllowedPermissions(allPermissions);
            denyPermissions = GetDeniedPermissions(allPermissions);
        }

        /// <summary>
        /// Gets a collections of all allowed permissions, according to the specified security permissions.
        /// The specified list of permissions contains all available permissions. Based on that list the return lists will
        /// only contain the applicable permissions.
        /// </summary>
        /// <param name="allPermissions">All security permissions.</param>
        /// <returns>A collection of all allowed permissions.</returns>
        public SecurityPermissionCollection GetAllowedPermissions(SecurityPermissionCollection allPermissions)
        {
            return allPermissions.GetPermissionsByMask(_allowMask);
        }

        /// <summary>
        /// Gets a collections of all denied permissions, according to the specified security permissions.
        /// The specified list of permissions contains all available permissions. Based on that list the return lists will
        /// only contain the applicable permissions.
        /// </summary>
        /// <param name="allPermissions">All security permissions.</param>
        /// <returns>A collection of all denied permissions.</returns>
        public SecurityPermissionCollection GetDeniedPermissions(SecurityPermissionCollection allPermissions)
        {
            return allPermissions.GetPermissionsByMask(_denyMask);
        }

        /// <summary>
        /// Gets a value that specifies the access control list this instance belongs to.
        /// </summary>
        /// <value>The access control list this instance belongs to.</value>
        public AccessControlList Parent
        {
            get { return _parent; }
        }

        internal void SetParent(AccessControlList access)
        {
            // A non-null parent may only be assigned while that list is adding or removing an
            // entry. Passing null, which detaches the entry, is always accepted.
            if (access != null && !access.IsAddingEntry && !access.IsRemovingEntry)
                throw new NotSupportedException();
            _parent = access;
        }

        /// <summary>
        /// Determines whether this instance is equals to another instance of the <see cref="AccessControlListEntry"/> type.
        /// </summary>
        /// <param name="obj">The object to compare this instance with.</param>
        /// <returns><c>true</c> if the current instance and the specified object are equal; otherwise, <c>false</c>.</returns>
        public override Boolean Equals(Object obj)
        {
            var entry = obj as AccessControlListEntry;

            if (entry != null)
            {
                // A role-based entry never equals a mask-based entry, even when their masks match.
                if ((IsRoleBasedEntry == false && entry.IsRoleBasedEntry) ||
                    (entry.IsRoleBasedEntry == false && IsRoleBasedEntry))
                {
                    return false;
                }
                if (IsRoleBasedEntry)
                {
                    // Role-based entries compare only role and entity. Their masks are ignored.
                    return Role == entry.Role && Entity == entry.Entity;
                }
                // Both length checks must pass before the loop. The loop runs to the longer of the
                // allow and deny lengths and reads each array only within its own length.
                if (_allowMask.Length == entry._allowMask.Length && _denyMask.Length == entry._denyMask.Length &&
                    _entity == entry._entity)
                {
                    var n = Math.Max(AllowMask.Length, _denyMask.Length);
                    for (var i = 0; i < n; i++)
                    {
                        // Masks compare element by element, so separate arrays with the same words
                        // are equal.
                        if ((i < _denyMask.Length && _denyMask[i] != entry._denyMask[i]) ||
                            (i < _allowMask.Length && _allowMask[i] != entry._allowMask[i]))
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A hash code for the current <see cref="T:System.Object"/>.</returns>
        public override Int32 GetHashCode()
        {
            var hash = _entity.GetHashCode();
            if (!IsRoleBasedEntry)
            {
                foreach (var word in _allowMask) hash = hash * 31 + word.GetHashCode();
                foreach (var word in _denyMask) hash = hash * 31 + word.GetHashCode();
            }
            return hash;
        }

        /// <summary>
        /// Gets or sets the id of this ACE. This Property is used when serializing the user AccessControlList
        /// </summary>
        public int Id { get { return _id; } set { _id = value; } }

        /// <summary>
        /// Gets or sets the allowed permissions.
        /// </summary>
        /// <value>The allowed permissions.</value>
        public ulong[] AllowMask
        {
            get
            {
                return _allowMask;
            }
            set
            {
                // This compares array references. Changing an element of the current array in
                // place raises no Modified event. To be notified, assign a new array.
                if (_allowMask != value)
                {
                    _allowMask = value;
                    // The event args carry the current parent, which is null for an entry that
                    // belongs to no list.
                    OnModified(this, new AccessControlListEntryEventArgs(this, _parent));
                }
            }
        }

        /// <summary>
        /// Gets or sets the denied permissions.
        /// </summary>
        /// <value>The denied permissions.</value>
        public ulong[] DenyMask
        {
            get
            {
                return _denyMask;
            }
            set
            {
                if (_denyMask != value)
                {
                    _denyMask = value;
                    OnModified(this, new AccessControlListEntryEventArgs(this, _parent));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance defines role based access control.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance defines role based access control; otherwise, <c>false</c>.
        /// </value>
        public bool IsRoleBasedEntry => _allowRole != null;

        /// <summary>
        /// Gets the <see cref="SecurityRole"/>for the Entity.
        /// </summary>
        /// <value>The <see cref="SecurityRole"/>.</value>
        public SecurityRole Role
        {
            get
            {
                return _allowRole;
            }
            set
            {
                if (_allowRole != value)
                {
                    _allowRole = value;
                    OnModified(this, new AccessControlListEntryEventArgs(this, _parent));
                }
            }
        }

        public bool EqualsOrMore(SecurityRole permission)
        {
            if (IsRoleBasedEntry)
            {
                var role = Role;
                // Roles match by name, not by reference, so a separately created role with the
                // same name also counts.
                if (role != null && Role.Name == permission.Name)
                    return true;
            }
            else
            {
                // Only the first 64-bit word of each mask is tested, so bits of the permission
                // beyond index 0 are ignored. A bit set in either the allow mask or the deny mask
                // counts as a match, which means a denied permission also returns true. An empty
                // mask array throws here.
                if ((AllowMask[0] & permission.Value[0]) > 0 || (DenyMask[0] & permission.Value[0]) > 0)
                    return true;
            }

            return false;
        }

        public object Clone()
        {
            var ret = (AccessControlListEntry)MemberwiseClone();
            // This must be cleared before the mask setters below run. Otherwise the clone would
            // raise the original's Modified subscribers, because MemberwiseClone copies the
            // delegate.
            ret.Modified = null;
            // The masks are copied so that the clone and the original do not share arrays. The
            // role reference is still shared.
            ret.AllowMask = AllowMask.Clone() as ulong[];
            ret.DenyMask = DenyMask.Clone() as ulong[];
            // The clone belongs to no list and has Id 0, so it is treated as a new, unsaved entry.
            ret._parent = null;
            ret._id = 0;
            return ret;
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Talnelio.Common.Security
{
    public class SecurityPermissionCollectionEventArgs : EventArgs
    {
        public readonly SecurityPermissionCollection Permissions;
        public SecurityPermissionCollectionEventArgs(SecurityPermissionCollection permissions)
        {
            if (permissions == null) throw new ArgumentNullException("permissions");
            Permissions = permissions;
        }
    }

    [Serializable()]
    public class SecurityPermissionCollection : ICollection<SecurityPermission>
    {
        public event EventHandler<SecurityPermissionCollectionEventArgs> PermissionAdded;
        public event EventHandler<SecurityPermissionCollectionEventArgs> PermissionRemoved;

        /// <summary>
        /// Keyed on the first value element, so two permissions with equal first elements cannot
        /// both be held, whatever their names.
        /// </summary>
        protected Dictionary<ulong, SecurityPermission> _maskToPermission = new Dictionary<ulong, SecurityPermission>();
        
        public SecurityPermissionCollection() { }

        /// <summary>
        /// Initializes an instance of <see cref="SecurityPermissionCollection"/> class.
        /// </summary>
        /// <param name="permissions">Collection of <see cref="SecurityPermission"/>s to copy to new collection.</param>
        public SecurityPermissionCollection(IEnumerable permissions)
        {
            foreach (var permission in permissions)
            {
                var p = permission as SecurityPermission;
                if (p == null) throw new ArgumentException("Cannot add object of a different type than SecurityPermission.", "permissions");
                // Dictionary.Add throws on a duplicate key, so a source with repeated values fails
                // partway; no change events are raised here.
                _maskToPermission.Add(p.Value[0], p);
            }
        }

        /// <summary>
        /// Initializes an instance of <see cref="SecurityPermissionCollection"/> class.
        /// </summary>
        /// <param name="permissions">Collection of <see cref="SecurityPermission"/>s to copy to new collection.</param>
        public SecurityPermissionCollection(IEnumerable<SecurityPermission> permissions)
        {
            foreach (SecurityPermission permission in permissions)
            {                                
                _maskToPermission.Add(permission.Value[0], permission);
            }
        }

        void OnPermissionAdded(Object sender)
        {
            var handler = PermissionAdded;
            if (handler != null)
                handler(sender, new SecurityPermissionCollectionEventArgs(this));
        }

        void OnPermissionRemoved(Object sender)
        {
            var handler = PermissionRemoved;
            if (handler != null)
                handler(sender, new SecurityPermissionCollectionEventArgs(this));
        }

        public SecurityPermission[] ToArray()
        {
            return new List<SecurityPermission>(_maskToPermission.Values).ToArray();
        }

        /// <summary>
        /// Adds a <see cref="SecurityPermission"/> to collection.
        /// </summary>
        /// <param name="permission"><see cref="SecurityPermission"/> to add.</param>
        public void Add(SecurityPermission permission)
        {
            // Throws on a duplicate value before the cached mask is cleared or the event raised,
            // so a failed add leaves the state unchanged.
            _maskToPermission.Add(permission.Value[0], permission);
            // Clears the cached mask so the next GetPermissionsMask call recomputes it.
            _mask = null;
            OnPermissionAdded(this);
        }

        public void AddRange(IEnumerable<SecurityPermission> permissions)
        {
            if (permissions == null) throw new ArgumentNullException("permissions");
            foreach (SecurityPermission permission in permissions)
            {
                // Each item raises its own PermissionAdded event; a duplicate stops the loop and
                // keeps the items added before it.
                Add(permission);
            }
        }

        /// <summary>
        /// Removes a <see cref="SecurityPermission"/> from collection.
        /// </summary>
        /// <param name="permission"><see cref="SecurityPermission"/> to remove.</param>
        /// <returns>Returns true if item found in collection and false otherwise.</returns>
        public bool Remove(SecurityPermission permission)
        {
            // Removes by value alone, so a different instance with the same first element also
            // removes the stored one.
            bool result = _maskToPermission.Remove(permission.Value[0]);
            if (result)
            {
                _mask = null;
                OnPermissionRemoved(this);
            }
            return (result);
        }

        /// <summary>
        /// Clears the collection.
        /// </summary>
        public void Clear()
        {
            _maskToPermission.Clear();
            _mask = null;
            // Raises PermissionRemoved even when the collection was already empty.
            OnPermissionRemoved(this);
        }

        /// <summary>
        /// Determines whether the collection contains a specific SecurityPermission.
        /// </summary>
        /// <param name="permission">The SecurityPermission to locate in the collection.</param>
        /// <returns>true if permission is found in the collection; otherwise, false.</returns>
        public bool Contains(SecurityPermission permission)
        {
            // Matches by value, not by instance or name.
            return (_maskToPermission.ContainsKey(permission.Value[0]));
        }

        /// <summary>
        /// Searches the collection for a specified <see cref="SecurityPermission"/> by name and returns the object if found.        
        /// </summary>
        /// <param name="permissionName">Permission name to search.</param>
        /// <returns>Returns <see cref="SecurityPermission"/> instance if found, othewise returns null.</returns>
        public SecurityPermission this[string permissionName]
        {
            get
            {
                // Case-insensitive linear search; with duplicate names, whichever the dictionary
                // yields first is returned.
                foreach (SecurityPermission permission in _maskToPermission.Values)
                    if (String.Compare(permission.Name, permissionName, true) == 0)
                        return (permission);
                return (null);
            }
        }

        public SecurityPermission this[ulong[] value]
        {
            // Throws KeyNotFoundException for an unknown value instead of returning null, unlike
            // the name indexer.
            get { return _maskToPermission[value[0]]; }
        }
        
        public SecurityPermissionCollection GetPermissionsByMask(ulong[] mask)
        {
            var permColl = new SecurityPermissionCollection();

            foreach (SecurityPermission p in this)
            {
                // Keeps a permission only if all its bits are set in the mask; for example, with
                // mask 0b0110, value 0b0010 is kept and 0b0011 is not.
                if ((p.Value[0] & mask[0]) == p.Value[0])
                    permColl.Add(p);
            }
            return (permColl);
        }

        private ulong? _mask;

        public ulong[] GetPermissionsMask()
        {
            // Returns a new array each time, so changes a caller makes to it never alter the
            // cache.
            if (_mask != null) return (new [] { _mask.Value });

            ulong bitMask = 0;
            // ORs the first elements together; for example, values 1, 4 and 8 give 13, and an
            // empty collection gives 0.
            foreach (SecurityPermission permission in this)
                bitMask |= permission.Value[0];

            _mask = bitMask;
            return (new [] { bitMask });
        }

        public bool IsEqual(SecurityPermissionCollection otherPermissions)
        {
            // Both the count and the mask must agree: with values 1, 2, 3 and 1, 2, 4, the masks
            // are both 7 but the counts differ. Overlapping bits can still make two different sets
            // of the same size look equal.
            if (Count != otherPermissions.Count) return (false);
            var thisMask = GetPermissionsMask();
            var otherMask = otherPermissions.GetPermissionsMask();
            return (thisMask[0] == otherMask[0]);
        }

        /// <summary>
        /// Gets the number of elements contained in the SecurityPermissionCollection.
        /// </summary>
        public int Count
        {
            get { return _maskToPermission.Count; }
        }

        /// <summary>
        /// Copies the elements of the collection to an array, starting at a particular index.
        /// </summary>
        /// <param name="array">The destination array.</param>
        /// <param name="index">The zero-based index in <paramref name="array"/> at which copying begins.</param>
        public void CopyTo(SecurityPermission[] array, Int32 index)
        {
            _maskToPermission.Values.CopyTo(array, index);
        }

        public object this[int index]
        {
            // Copies all values to a list on each call, so indexing in a loop costs linear time
            // per access; the order is whatever the dictionary yields.
            get { return new List<SecurityPermission>(this._maskToPermission.Values)[index]; }
        }
        
        #region IEnumerable<SecurityPermission> Members

        /// <summary>
        /// Returns an enumerator that iterates through the SecurityPermissionCollection.
        /// </summary>
        /// <returns>An enumerator that iterates through the SecurityPermissionCollection.</returns>
        public IEnumerator<SecurityPermission> GetEnumerator()
        {
            return (_maskToPermission.Values.GetEnumerator());
        }

        #endregion

        public bool IsReadOnly
        {
            // Reports false even for a collection held by a read-only permission; nothing here
            // prevents changes.
            get { return (false); }
        }

        #region IEnumerable Members

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return (_maskToPermission.Values.GetEnumerator());
        }

        #endregion
    }
}

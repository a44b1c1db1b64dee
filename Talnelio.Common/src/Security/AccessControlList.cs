/*
 * Keeps an ordered list of access control entries plus a per-entity index of the same entries, and
 * raises events as entries come and go. Every addition path funnels into
 * AddEntry(AccessControlListEntry), which fixes whether the list is role-based and rejects entries
 * that already have a parent; removals end in RemoveEntry(AccessControlListEntry). Both paths
 * update the list and the index under a lock on the instance, so the two stay in step. Lookups by
 * entity use either the index or a scan of the list, and permission checks compare only element 0
 * of each bit mask.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Talnelio.Common.Security
{
    /// <summary>
    /// Represents the <see cref="AccessControlListEntry"/> collection.
    /// </summary>
    [Serializable]
    public class AccessControlList : IEnumerable<AccessControlListEntry>, ICloneable
    {
        /// <summary>
        /// Chains to the owner constructor with a null owner and then to the full constructor with
        /// no initial entries.
        /// </summary>
        public AccessControlList()
            : this((object)null)
        { }

        public AccessControlList(object owner)
            : this(null, owner)
        { }

        /// <summary>
        /// Field initializers have already created both collections before this body runs, so
        /// AddEntry can use them. Seed entries go through AddEntry one by one, so they get the same
        /// role-based and parent checks as later additions. No handler can be attached yet, so the
        /// events have no listeners here.
        /// </summary>
        public AccessControlList(IEnumerable<AccessControlListEntry> list, object owner)
        {
            _owner = owner;
            if (list == null)
                return;
            foreach (AccessControlListEntry entry in list)
            {
                this.AddEntry(entry);
            }
        }

        /// <summary>
        /// Holds entries in insertion order; enumeration, Count and the index-based scans all read
        /// this list.
        /// </summary>
        private List<AccessControlListEntry> _entries = new List<AccessControlListEntry>();
        /// <summary>
        /// Maps each entity to its own entries. A key is kept only while its list is non-empty,
        /// because removal drops the key when the last entry goes.
        /// </summary>
        private IDictionary<SecurityEntity, List<AccessControlListEntry>> _entriesDictionary 
            = new Dictionary<SecurityEntity, List<AccessControlListEntry>>();

        /// <summary>
        /// Occures when <see cref="AccessControlList"/> is modified.
        /// </summary>
        public event EventHandler<AccessControlListEventArgs> Modified;
        /// <summary>
        /// Occure when <see cref="AccessControlListEntry"/> is added.
        /// </summary>
        public event EventHandler<AccessControlListEntryEventArgs> AclEntryAdded;
        /// <summary>
        /// Occur when <see cref="AccessControlListEntry"/> is removed.
        /// </summary>
        public event EventHandler<AccessControlListEntryEventArgs> AclEntryRemoved;
        /// <summary>
        /// Occurs when <see cref="AccessControlListEntry"/> is removed and is the last permission for
        /// current security entity.
        /// </summary>
        public event EventHandler<AccessControlListEntryEventArgs> AclLastEntityEntryRemoved;
        /// <summary>
        /// Occurs when first (only) <see cref="AccessControlListEntry"/> for current security entity is added.
        /// </summary>
        public event EventHandler<AccessControlListEntryEventArgs> AclFirstEntityEntryAdded;

        #region Events helpers
        private void OnModified(object sender)
        {
            if (Modified != null)
                Modified(sender, new AccessControlListEventArgs(this));
        }
        /// <summary>
        /// Raises <see cref="AclEntryAdded"/> event.
        /// </summary>
        private void OnAclEntryAdded(object sender, AccessControlListEntry entry)
        {
            if (AclEntryAdded != null)
                AclEntryAdded(sender, new AccessControlListEntryEventArgs(entry, this));
        }
        /// <summary>
        /// Raises <see cref="AclEntryRemoved"/> event.
        /// </summary>
        private void OnAclEntryRemoved(object sender, AccessControlListEntry entry)
        {
            if (AclEntryRemoved != null)
                AclEntryRemoved(sender, new AccessControlListEntryEventArgs(entry, this));
        }
        /// <summary>
        /// Raises <see cref="AclLastEntityEntryRemoved"/> event.
        /// </summary>
        private void OnAclLastEntityEntryRemoved(object sender, AccessControlListEntry entry)
        {
            if (AclLastEntityEntryRemoved != null)
                AclLastEntityEntryRemoved(sender, new AccessControlListEntryEventArgs(entry, this));
        }
        /// <summary>
        /// Raises <see cref="AclFirstEntityEntryAdded"/> event.
        /// </summary>
        private void OnAclFirstEntityEntryAdded(object sender, AccessControlListEntry entry)
        {
            if (AclFirstEntityEntryAdded != null)
                AclFirstEntityEntryAdded(sender, new AccessControlListEntryEventArgs(entry, this));
        }
        #endregion

        #region ICloneable Members
        /// <summary>
        /// MemberwiseClone copies owner, id, the inherit flag and the role-based flag. Both
        /// collections are rebuilt so the copy can be changed without touching this list. The entry
        /// objects themselves are still shared. Event fields are cleared so the copy does not
        /// notify this list's subscribers.
        /// </summary>
        public object Clone()
        {
            AccessControlList rv = (AccessControlList)MemberwiseClone();
            // Now copy current list.
            rv._entriesDictionary = new Dictionary<SecurityEntity, List<AccessControlListEntry>>(_entriesDictionary.Count);
            rv._entries = new List<AccessControlListEntry>(_entries);
            foreach (KeyValuePair<SecurityEntity, List<AccessControlListEntry>> pair in _entriesDictionary)
            {
                List<AccessControlListEntry> entries = new List<AccessControlListEntry>(pair.Value);
                rv._entriesDictionary.Add(pair.Key, entries);
            }
            rv.AclEntryAdded = null;
            rv.AclEntryRemoved = null;
            rv.AclFirstEntityEntryAdded = null;
            rv.AclLastEntityEntryRemoved = null;
            rv.Modified = null;
            return rv;
        }
        #endregion

        private bool _inherit;
        public bool InheritFromParent
        {
            get { return _inherit; }
            set { SetInheritFromParent(value); }
        }

        /// <summary>
        /// Raises Modified only when the value actually changes; setting the same value twice
        /// notifies once. In this class, only this method raises Modified.
        /// </summary>
        protected void SetInheritFromParent(bool inherit)
        {
            if (inherit == _inherit)
                return;
            _inherit = inherit;
            OnModified(this);
        }

        /// <summary>
        /// Adds a clone rather than the passed entry, so the caller's entry is not attached to this
        /// list. The clone still has to pass the parent and role-based checks in AddEntry.
        /// </summary>
        public AccessControlListEntry AddCloneOfEntry(AccessControlListEntry entry)
        {
            AccessControlListEntry copyofentry = (AccessControlListEntry)entry.Clone();
            AddEntry(copyofentry);

            return copyofentry;
        }

        /// <summary>
        /// Add allow user right to <see cref="AccessControlListEntry"/>.
        /// </summary>
        public AccessControlListEntry AddEntry(SecurityEntity entity, ulong allowMask)
        {
            // The deny mask is a one-element array holding zero, so this entry denies nothing.
            return AddEntry(entity, new ulong[] { allowMask}, new ulong[1]);
        }

        public AccessControlListEntry AddEntry(SecurityEntity entity, ulong allowMask, ulong denyMask)
        {
            return AddEntry(entity, new ulong[] {allowMask}, new ulong[] {denyMask});
        }

        public AccessControlListEntry AddEntry(SecurityEntity entity, ulong[] allowMask)
        {
            return AddEntry(entity, allowMask, new ulong[1]);
        }

        /// <summary>
        /// Add new entry to security ACL by assigning a supplied role to a user.
        /// </summary>
        public AccessControlListEntry AddEntry(SecurityEntity entity, SecurityRole role)
        {
            if (entity == null)
                throw new ArgumentNullException(Resources.Exceptions.EntityParamNull);
            if (role == null)
                throw new ArgumentNullException(Resources.Exceptions.RoleParamNull);

            AccessControlListEntry rv = new AccessControlListEntry(entity, role);
            AddEntry(rv);
            return rv;
        }

        /// <summary>
        /// A null mask becomes a one-element zero array, which keeps the index-0 reads in the
        /// permission checks from failing.
        /// </summary>
        public AccessControlListEntry AddEntry(SecurityEntity entity, ulong[] allowMask, ulong[] denyMask)
        {
            if (denyMask == null)
                denyMask = new ulong[1];
            if (allowMask == null)
                allowMask = new ulong[1];

            AccessControlListEntry rv = new AccessControlListEntry(entity, allowMask, denyMask);
            AddEntry(rv);
            return rv;
        }

        /// <summary>
        /// A null entry is ignored silently. An entry that already has a parent throws, so one
        /// entry object cannot belong to two lists.
        /// </summary>
        public void AddEntry(AccessControlListEntry entry)
        {
            if (entry == null)
                return;

            if ((entry.Parent != null))
                throw new ArgumentException(Resources.Exceptions.AclEntryParentNotNull);

            int count = _entries.Count;

            // The first entry decides whether the list holds role-based or mask-based entries, and
            // later entries must match. For example, if a role entry goes into an empty list, a
            // later mask entry throws AclWrongEntryRoleStandard. Once the list becomes empty
            // again, the next entry sets the kind anew.
            if (count == 0)
            {
                _roleBased = entry.IsRoleBasedEntry;
            }
            else
            {
                if (entry.IsRoleBasedEntry)
                    if (_roleBased == false)
                        throw new ArgumentException(Resources.Exceptions.AclWrongEntryRoleBased);
                if (entry.IsRoleBasedEntry == false)
                    if (_roleBased == true)
                        throw new ArgumentException(Resources.Exceptions.AclWrongEntryRoleStandard);
            }

            // Stays true while handlers of the events raised below run, so they can read
            // IsAddingEntry.
            _isAddingEntry = true;

            
            lock (this)
            {
                // Checked before the entry is stored, so AclFirstEntityEntryAdded handlers run
                // inside the lock and see the list without the new entry.
                if (HasEntitiyAny(entry.Entity) == false)
                    OnAclFirstEntityEntryAdded(this, entry);
                _entries.Add(entry);
                List<AccessControlListEntry> entries;
                if (!_entriesDictionary.TryGetValue(entry.Entity, out entries))
                {
                    entries = new List<AccessControlListEntry>(1);
                    _entriesDictionary.Add(entry.Entity, entries);
                }
                entries.Add(entry);
            }
            // The parent is set, and AclEntryAdded is raised, only after both collections hold the
            // entry.
            entry.SetParent(this);

            OnAclEntryAdded(this, entry);

            _isAddingEntry = false;
        }

        /// <summary>
        /// Reads the index, so lookup uses the entity's Equals and GetHashCode rather than
        /// reference identity.
        /// </summary>
        private bool HasEntitiyAny(SecurityEntity entity)
        {
            List<AccessControlListEntry> entries;
            if (_entriesDictionary.TryGetValue(entity, out entries) == false)
                return false;
            return entries.Count > 0;
        }

        /// <summary>
        /// Removes entry if exists.
        /// </summary>
        public void RemoveEntry(string securityEntityUid)
        {
            SecurityEntity entity = null;
            // Scans in insertion order and takes the first entity whose Uid equals the given
            // string. Only that entity's first entry is then removed.
            foreach (AccessControlListEntry entry in this)
            {
                if (entry.Entity.Uid.Equals(securityEntityUid))
                {
                    entity = entry.Entity;
                    break;
                }
            }
            if (entity != null)
            {
                RemoveEntry(entity);
            }
        }

        /// <summary>
        /// Removes just the first entry stored for the entity, not all of them. An unknown entity
        /// is a no-op.
        /// </summary>
        public void RemoveEntry(SecurityEntity entity)
        {
            List<AccessControlListEntry> entries;
            bool result = _entriesDictionary.TryGetValue(entity, out entries);
            if (!result)
                return;
            if (entries.Count <= 0)
                return;
            RemoveEntry(entries[0]);
        }

        /// <summary>
        /// Entries not in the list are ignored. The flag and the events fire only when something is
        /// actually removed.
        /// </summary>
        public void RemoveEntry(AccessControlListEntry entry)
        {
            if (_entries.Contains(entry))
            {
                _isRemovingEntry = true;
                lock (this)
                {
                    _entries.Remove(entry);
                    List<AccessControlListEntry> entries = _entriesDictionary[entry.Entity];
                    entries.Remove(entry);
                    // When the last entry for an entity goes, its index key is dropped inside the
                    // lock and AclLastEntityEntryRemoved is raised. The detached entry's parent is
                    // cleared, and AclEntryRemoved is raised after the lock is released.
                    if (entries.Count == 0)
                    {
                        _entriesDictionary.Remove(entry.Entity);
                        OnAclLastEntityEntryRemoved(this, entry);
                    }
                }
                entry.SetParent(null);

                OnAclEntryRemoved(this, entry);

                _isRemovingEntry = false;
            }
        }

        /// <summary>
        /// Walks each entity's entries from the last index down, so removing an item does not shift
        /// the positions still to be visited. If an entity has no list or an empty one, the whole
        /// method returns rather than moving on to the next entity.
        /// </summary>
        public void RemoveAllEntry()
        {
            foreach (SecurityEntity secureEntity in SecurityEntities)
            {
                List<AccessControlListEntry> list;
                bool result = _entriesDictionary.TryGetValue(secureEntity, out list);
                if (!result)
                    return;
                if (list.Count <= 0)
                    return;
                for (int index = list.Count - 1; index >= 0; index--)
                {
                    RemoveEntry(list[index]);
                }
            }
        }

        /// <summary>
        /// Virtual so derived lists can supply their own "no permissions" value.
        /// </summary>
        public virtual SecurityPermission PermissionNoPermissions
        {
            get { return SecurityPermission.NoPermissions; }
        }
               
        #region IEnumerable<AccessControlListEntry> Members

        public IEnumerator<AccessControlListEntry> GetEnumerator()
        {
            return _entries.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Adds supplied entry to the list.
        /// </summary>
        public void Add(AccessControlListEntry ace)
        {
            this.AddEntry(ace);
        }

        /// <summary>
        /// Returns entries that allow or deny supplied permission.
        /// </summary>
        public static IEnumerable<AccessControlListEntry> GetPermissionEntries(IEnumerable<AccessControlListEntry> entries, SecurityPermission permission)
        {
            // Runs lazily, yielding an entry when either mask shares a bit with element 0 of the
            // permission. For example, an allow mask of 5 and a permission of 4 give 5 & 4 = 4, so
            // the entry is yielded. Changing the source list while a caller is still enumerating
            // makes the List enumerator throw.
            foreach (AccessControlListEntry entry in entries)
            {
                if ((entry.AllowMask[0] & permission.Value[0]) > 0)
                    yield return entry;
                else if ((entry.DenyMask[0] & permission.Value[0]) > 0)
                    yield return entry;
            }
        }

        /// <summary>
        /// Returns entries that allow or deny supplied permission.
        /// </summary>
        public IEnumerable<AccessControlListEntry> GetPermissionEntries(SecurityPermission permission)
        {
            return GetPermissionEntries(_entries, permission);
        }

        /// <summary>
        /// Gets entry via entity uid reference.
        /// </summary>
        public IEnumerable<AccessControlListEntry> this[SecurityEntity entity]
        {
            // Returns the stored list itself when the entity is known; otherwise it returns a
            // shared empty instance, never null.
            get
            {
                List<AccessControlListEntry> list;
                if (_entriesDictionary.TryGetValue(entity, out list) == false)
                    return Talnelio.Common.Collection.EmptyArray<AccessControlListEntry>.Instance;
                return list;
            }
        }

        /// <summary>
        /// For role entries, a match requires the role name to equal the permission name. For mask
        /// entries, any shared bit in either the allow or the deny mask returns true, so this
        /// reports that a matching entry exists, not that access is granted. No match returns
        /// false.
        /// </summary>
        public bool ContainsPermission(SecurityEntity entity, SecurityPermission permission)
        {
            foreach (AccessControlListEntry entry in GetAccessControlEntries(entity))
            {
                if (entry.IsRoleBasedEntry)
                {
                    SecurityRole role = entry.Role;
                    if (role == null)
                        continue;
                    if (role.Name != permission.Name)
                        continue;
                    return true;
                }
                if ((entry.AllowMask[0] & permission.Value[0]) > 0)
                {
                    return true;
                }
                if ((entry.DenyMask[0] & permission.Value[0]) > 0)
                    return true;
            }

            // Default action is to deny. Even if base security entity is null.
            return false;
        }

        public bool Contains(SecurityEntity entity)
        {
            return HasEntitiyAny(entity);
        }

        #region Search
        /// <summary>
        /// Returns the first entry whose entity is the same reference, or null.
        /// </summary>
        [Obsolete]
        public AccessControlListEntry GetAccessControlEntry(SecurityEntity entity)
        {
            foreach (AccessControlListEntry entry in this)
            {
                if (entry.Entity == entity)
                    return entry;
            }
            return null;
        }

        /// <summary>
        /// Scans the public Entries list and compares by reference. The result is a new list, so
        /// callers may modify it freely.
        /// </summary>
        public IEnumerable<AccessControlListEntry> GetAccessControlEntries(SecurityEntity entity)
        {
            List<AccessControlListEntry> rv = new List<AccessControlListEntry>();

            int count = Entries.Count;

            int idx = 0;

            while (idx < count)
            {
                if (Entries[idx].Entity == entity)
                    rv.Add(Entries[idx]);
                idx++;
            }

            return rv;
        }
        #endregion

        /// <summary>
        /// Checks if there is entry for the supplied entity in the list.
        /// </summary>
        public bool ContainsSimilar(SecurityEntity entity)
        {
            // Compares entities by Name only. A null entity throws as soon as the list has at
            // least one entry.
            foreach (AccessControlListEntry entry in this)
            {
                if (entry.Entity.Name == entity.Name)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Looks for entry with equal bit mask and entity its name like <paramref name="entry"/>.
        /// </summary>
        public bool ContainsSimilar(AccessControlListEntry entry)
        {
            foreach (AccessControlListEntry compare in this)
            {
                // Relies on the entry's Equals to decide similarity.
                if (compare.Equals(entry))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true if both collections are similar.
        /// </summary>
        public bool IsSimilar(AccessControlList acl)
        {
            // Checks that the counts match, then checks both directions. Every entry on each side
            // must have an Equals match on the other side.
            if (acl == null)
                return false;
            if (acl.Count != this.Count)
                return false;
            foreach (AccessControlListEntry entry in this)
            {
                if (acl.ContainsSimilar(entry) == false)
                    return false;
            }
            foreach (AccessControlListEntry entry in acl)
            {
                if (this.ContainsSimilar(entry) == false)
                    return false;
            }
            return true;            
        }

        #region Obsolete
        /// <summary>
        /// Looks for the <see cref="SecurityEntity"/> entry that represents supplied <see cref="SecurityRole"/> for the supplied
        /// <see cref="SecurityEntity"/>.
        /// </summary>
        /// <param name="entity">The <see cref="SecurityEntity"/> that was assigned this <paramref name="role"/></param>
        /// <param name="role">The <see cref="SecurityRole"/> that is to be returned via <see cref="RoleBasedAccessControlListEntry"/></param>
        /// <returns>The <see cref="RoleBasedAccessControlListEntry"/> found entry or null if it was not found.</returns>
        public AccessControlListEntry GetAccessControlEntry(SecurityEntity entity, SecurityRole role)
        {
            // Returns null for any mask-based list. Otherwise it returns the first entry whose
            // role and entity are both the same references as the arguments.
            if (_roleBased == false)
                return null;
            foreach (AccessControlListEntry entry in this)
            {
                if(entry.Role != role)
                    continue;
                if (entry.Entity != entity)
                    continue;
                return entry;
            }
            return null;
        }
        #endregion

        #region Properties
        public SecurityEntityCollection SecurityEntities
        {
            // Builds a new collection from the index keys on every call, so each entity appears
            // once whatever its entry count.
            get { return new SecurityEntityCollection(_entriesDictionary.Keys); }
        }

        public object Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }
        private object _owner;

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }
        private int _id;
        
        public int Count
        {
            get { return _entries.Count; }
        }

        /// <summary>
        /// Exposes the internal list itself. Changes made through it bypass the index, the parent
        /// checks and the events.
        /// </summary>
        public IList<AccessControlListEntry> Entries
        {
            get { return _entries; }
        }

        public bool IsAddingEntry
        {
            get { return _isAddingEntry; }
        }
        private bool _isAddingEntry;

        public bool IsRemovingEntry
        {
            get { return _isRemovingEntry; }
        }
        private bool _isRemovingEntry;
        
        /// <summary>
        /// Set only while the list is empty; AddEntry compares each later entry against it.
        /// </summary>
        private bool _roleBased;
        #endregion

        #region Implementation of IEnumerable
        /// <summary>
        /// Forwards to the generic enumerator, so non-generic enumeration yields entries in the
        /// same insertion order.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

    }
}

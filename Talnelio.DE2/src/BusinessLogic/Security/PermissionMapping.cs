/*
 * Keeps the list of permission mapping entries between a source and a target InfoStoreSecurity and
 * raises events when entries are added or removed or when the mapping's flags change. Add and
 * Remove enforce single ownership by setting and clearing each entry's Mapping. After Register,
 * removals reported by the security objects prune the matching entries, and Dispose detaches those
 * handlers. Query helpers filter entries by source role, item URL, group or entry subclass.
 * GetItemRoleEntries chooses which entries apply to one item. Clone builds a detached copy whose
 * entries are all cloned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.Security;
namespace Talnelio.DE2.BusinessLogic.Security
{
    #region PermissionMappingEventArgs

    public class PermissionMappingEventArgs : EventArgs
    {
        public readonly PermissionMapping Mapping;

        public PermissionMappingEventArgs(PermissionMapping mapping)
        {
            Mapping = mapping;
        }
    }

    #endregion
	
    #region PermissionMappingEntryEventArgs

    public class PermissionMappingEntryEventArgs : EventArgs
    {
        public readonly PermissionMapping Mapping;
        public readonly PermissionMappingEntry Entry;

        /// <summary>
        /// The constructor takes the entry first and the parent mapping second, which is the
        /// reverse of the field order.
        /// </summary>
        public PermissionMappingEntryEventArgs(PermissionMappingEntry entry, PermissionMapping parentMapping)
        {
            Entry = entry;
            Mapping = parentMapping;
        }
    }

    #endregion

    #region PermissionMapping

    public class PermissionMapping : IEnumerable<PermissionMappingEntry>, ICloneable, IDisposable
    {
        private readonly InfoStoreSecurity _sourceSecurity;
        private readonly InfoStoreSecurity _targetSecurity;

        private readonly List<PermissionMappingEntry> _entries = new List<PermissionMappingEntry>();

        private bool _isStrict;
        private bool _breakInheritance = true;

        /// <summary>
        /// Both securities are required. Handlers are attached later by Register, not here.
        /// </summary>
        public PermissionMapping(InfoStoreSecurity sourceSecurity, InfoStoreSecurity targetSecurity)
        {
            if (sourceSecurity == null)
                throw new NullReferenceException("sourceSecurity");
            if (targetSecurity == null)
                throw new NullReferenceException("targetSecurity");

            _sourceSecurity = sourceSecurity;
            _targetSecurity = targetSecurity;
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Detaching a handler that was never attached has no effect in C#, so Dispose can run even
        /// if Register was not called.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if(disposing)
            {
                _sourceSecurity.SecurityRoleRemoved -= OnSourceSecurityRoleRemoved;
                _targetSecurity.SecurityPermissionRemoved -= OnTargetSecurityPermissionRemoved;
                _targetSecurity.EntityRemoved -= OnTargetSecurityEntityRemoved;
            }
        }

        #endregion

        #region ExternalController

        /// <summary>
        /// Subscribes to removals on both securities so that stale entries are dropped
        /// automatically. Pair each call with Dispose, since every call attaches the handlers
        /// again.
        /// </summary>
        internal void Register()
        {
            _sourceSecurity.SecurityRoleRemoved += OnSourceSecurityRoleRemoved;
            _targetSecurity.SecurityPermissionRemoved += OnTargetSecurityPermissionRemoved;
            _targetSecurity.EntityRemoved += OnTargetSecurityEntityRemoved;
        }

        #endregion

        #region Properties

        public event EventHandler<PermissionMappingEventArgs> MappingModified;

        public event EventHandler<PermissionMappingEntryEventArgs> EntryAdded;
        public event EventHandler<PermissionMappingEntryEventArgs> EntryRemoved;

        public int Count
        {
            get { return _entries.Count; }
        }

        public InfoStoreSecurity SourceSecurity
        {
            get { return _sourceSecurity; }
        }

        public InfoStoreSecurity TargetSecurity
        {
            get { return _targetSecurity; }
        }

        /// <summary>
        /// Gets or sets the key in the parent collection.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// MappingModified is raised only when the value actually changes, so setting the current
        /// value again is silent.
        /// </summary>
        public bool IsStrict
        {
            get { return _isStrict; }
            set
            {
                if (_isStrict != value)
                {
                    _isStrict = value;
                    RaisePermissionMappingModified(this);
                }
            }
        }

        /// <summary>
        /// Defaults to true. As with IsStrict, the event is raised only on a real change.
        /// </summary>
        public bool BreakInheritance
        {
            get { return _breakInheritance; }
            set
            {
                if (_breakInheritance != value)
                {
                    _breakInheritance = value;
                    RaisePermissionMappingModified(this);
                }
            }
        }

        #endregion

        #region Event Raising

        /// <summary>
        /// Every caller passes this as the sender. The null check skips raising when there are no
        /// subscribers.
        /// </summary>
        private void RaisePermissionMappingModified(object sender)
        {
            if (MappingModified != null)
                MappingModified(sender, new PermissionMappingEventArgs(this));
        }

        private void RaisePermissionMappingEntryAdded(object sender, PermissionMappingEntry entry)
        {
            if (EntryAdded != null)
                EntryAdded(sender, new PermissionMappingEntryEventArgs(entry, this));
        }

        private void RaisePermissionMappingEntryRemoved(object sender, PermissionMappingEntry entry)
        {
            if (EntryRemoved != null)
                EntryRemoved(sender, new PermissionMappingEntryEventArgs(entry, this));
        }

        #endregion

        #region ICollection Members

        /// <summary>
        /// An entry that the list already contains is ignored, and no event is raised for it. An
        /// entry owned by a different mapping throws, while one with no owner or owned by this
        /// mapping is adopted.
        /// </summary>
        public void Add(PermissionMappingEntry entry)
        {
            if (_entries.Contains(entry))
                return;
            if (entry.Mapping != null)
            {
                if (entry.Mapping != this)
                    throw new ArgumentException(
                        "Cannot add or insert the Permissions pair in more than one place. You must first remove it from its current location or clone it.");
            }
            entry.Mapping = this;
            _entries.Add(entry);
            RaisePermissionMappingEntryAdded(this, entry);
        }

        /// <summary>
        /// The entry leaves the list before EntryRemoved is raised, but its Mapping is cleared only
        /// afterwards. Handlers therefore still see the entry pointing at this mapping.
        /// </summary>
        public void Remove(PermissionMappingEntry entry)
        {
            if (!_entries.Contains(entry))
                return;
            _entries.Remove(entry);
            RaisePermissionMappingEntryRemoved(this, entry);
            entry.Mapping = null;
        }

        /// <summary>
        /// Each entry goes through Add, so the duplicate and ownership rules and the per-entry
        /// event all apply.
        /// </summary>
        public void AddRange(IEnumerable<PermissionMappingEntry> c)
        {
            foreach (var entry in c)
            {
                Add(entry);
            }
        }

        public void RemoveRange(IEnumerable<PermissionMappingEntry> c)
        {
            foreach (var entry in c)
            {
                Remove(entry);
            }
        }

        public bool ContainsEntriesForItem(InfoItem item)
        {
            if (item == null)
                throw new NullReferenceException("item");
            return ContainsEntriesForItem(item.Url);
        }

        /// <summary>
        /// The source URL comparison ignores case, so "A/B" matches "a/b". An empty mapping returns
        /// false without starting the parallel query.
        /// </summary>
        public bool ContainsEntriesForItem(string itemUrl)
        {
            if (_entries.Count == 0)
                return false;
            return this.AsParallel().Any(e => String.Compare(e.SourceItemUrl, itemUrl, true) == 0);
        }

        public bool Contains(PermissionMappingEntry entry)
        {
            return _entries.Contains(entry);
        }

        /// <summary>
        /// In deploy process the entries are cloned, thus, using comparer or 'Contains' will "fail" the evaluation.
        /// Returns whether this collection contains a similar entry as the one provided.
        /// Similarity logic is on per entry class basis.
        /// </summary>
        public bool ContainsSimilar(PermissionMappingEntry entry)
        {
            if (Contains(entry))
                return true;
            // The exact Contains check comes first, so a stored instance short-circuits the
            // parallel scan.
            return this.AsParallel().Any(e => e.Equals(entry));
        }

        #endregion

        #region Accessors

        public IEnumerable<PermissionMappingEntry> this[SecurityRole sourceRole]
        {
            get { return GetRoleEntries(sourceRole); }
        }

        public IEnumerable<PermissionMappingEntry> GetRoleToGroupEntries(Group group)
        {
            // The filter is deferred: it reads _entries when it is enumerated, not when this
            // method is called.
            return from entry in _entries.OfType<RoleToGroupEntry>()
                   where entry.Group == @group
                   select entry;
        }

        public IEnumerable<PermissionMappingEntry> GetRoleToSPRoleEntries()
        {
            return _entries.OfType<RoleToSPRolesEntryBase>();
        }

        public IEnumerable<PermissionMappingEntry> GetRoleToSPRoleEntries(SecurityRole sourceRole)
        {
            return GetRoleEntries(sourceRole).OfType<RoleToSPRolesEntryBase>();
        }

        /// <summary>
        /// The result is lazy and reflects later changes to the list. Adding or removing entries
        /// while it is being enumerated throws from the List enumerator.
        /// </summary>
        public IEnumerable<PermissionMappingEntry> GetRoleEntries(SecurityRole sourceRole)
        {
            return _entries.Where(entry => entry.SourceRole == sourceRole);
        }
        
        /// <summary>
        /// In the first pass, permission and SP-role entries for the role and the item's kind are
        /// always kept, while a group entry is kept only if the target finds an entity with that
        /// group's Name on the item. For example, a permissions entry plus groups G1 and G2, with
        /// only G1 present on the item, returns the permissions entry and G1. Only if no group
        /// entry matched does the second pass add the group entries whose group is a dummy group
        /// for this kind.
        /// </summary>
        public IEnumerable<PermissionMappingEntry> GetItemRoleEntries(InfoItem item, SecurityRole sourceRole)
        {
            // The kind of the item in the target security. Entries of any other Type are ignored
            // by both passes.
            var itemKind = _targetSecurity.GetPermissionsItemType(item);

            var result = new List<PermissionMappingEntry>();
            var groupEntriesExist = false;
            foreach (var entry in _entries)
            {
                if (entry.SourceRole != null && entry.Type == itemKind && entry.SourceRole == sourceRole)
                {
                    // Inheritance
                    if (entry is RoleToPermissionsEntry || entry is RoleToSPRolesEntryBase)
                        result.Add(entry);
                    // Group
                    else if (entry is RoleToGroupEntry &&
                             _targetSecurity.GetItemSecurityEntityByName(item, ((RoleToGroupEntry)entry).Group.Name) != null)
                    {
                        result.Add(entry);
                        groupEntriesExist = true;
                    }
                }
            }
            // Dummy groups act only as a fallback and are never mixed with group entries that were
            // actually found on the item.
            if (!groupEntriesExist)
            {
                foreach (var entry in _entries)
                {
                    if (entry.Type == itemKind && entry.SourceRole == sourceRole && !(entry is RoleToPermissionsEntry) &&
                        !(entry is RoleToSPRolesEntryBase))
                    {
                        if (entry is RoleToGroupEntry && _targetSecurity.IsDummyGroup(((RoleToGroupEntry) entry).Group, itemKind))
                        {
                            result.Add(entry);
                            continue;
                        }
                    }
                }
            }
            return result;
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// The target security fills this mapping. The options object is passed through unchanged.
        /// </summary>
        public void GenerateSuggestion(InfoItem targetItem, InfoItemCollection sourceItems, object deployOptions)
        {
            _targetSecurity.GeneratePermissionMappingSuggestion(this, sourceItems, targetItem, deployOptions);
        }

        public bool HasPermissionEntries(SecurityRole sourceRole)
        {
            return this[sourceRole].OfType<RoleToPermissionsEntry>().Any();
        }

        public bool HasGroupEntries(SecurityRole sourceRole)
        {
            return this[sourceRole].OfType<RoleToGroupEntry>().Any();
        }

        public bool HasSPRolesEntries(SecurityRole sourceRole)
        {
            return this[sourceRole].OfType<RoleToSPRolesEntryBase>().Any();
        }
        #endregion    

        #region IEnumerable Members

        /// <summary>
        /// The generic enumerator is explicit, so foreach over the mapping binds to the public
        /// non-generic one and yields object. That is why the loops below state the entry type,
        /// while LINQ queries use this generic interface.
        /// </summary>
        IEnumerator<PermissionMappingEntry> IEnumerable<PermissionMappingEntry>.GetEnumerator()
        {
            return _entries.GetEnumerator();
        }

        public IEnumerator GetEnumerator()
        {
            return _entries.GetEnumerator();
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// The clone copies both flags but not Id, and it is not registered with the securities, so
        /// it ignores removals until Register is called on it.
        /// </summary>
        public object Clone()
        {
            var clone = new PermissionMapping(_sourceSecurity, _targetSecurity);
            
            clone.ClearEvents();  // Don't want clone to post any events.
            clone._isStrict = _isStrict;
            clone._breakInheritance = _breakInheritance;
            foreach (PermissionMappingEntry entry in this)
            {
                clone.Add((PermissionMappingEntry) entry.Clone());
            }

            return clone;
        }

        #endregion

        #region Private Functions

        private void ClearEvents()
        {
            EntryAdded = null;
            EntryRemoved = null;
            MappingModified = null;
        }

        void OnSourceSecurityRoleRemoved(object sender, SecurityPermissionEventArgs e)
        {
            // The matches are collected with ToList before removal, because removing from _entries
            // while it is being enumerated would throw.
            var list = (from entry in this where entry.SourceRole == e.Permission select entry).ToList();
            RemoveRange(list);
        }

        void OnTargetSecurityPermissionRemoved(object sender, SecurityPermissionEventArgs e)
        {
            RemoveInvalidEntries(e.Permission);
        }

        void OnTargetSecurityEntityRemoved(object sender, SecurityEntityEventArgs e)
        {
            RemoveInvalidEntries(e.Entity);
        }

        /// <summary>
        /// Target is compared by reference because both sides are typed as object. An SP-role entry
        /// loses only the removed role, and the whole entry is dropped only when that empties
        /// TargetRoles. For example, roles {A, B} minus A leave {B}, and removing B afterwards
        /// removes the entry.
        /// </summary>
        void RemoveInvalidEntries(object target)
        {
            var list = new List<PermissionMappingEntry>();
            foreach (PermissionMappingEntry entry in this)
            {
                if (entry.Target == target)
                {
                    list.Add(entry);
                }
                else if (target is SecurityRole && entry is RoleToSPRolesEntryBase && ((RoleToSPRolesEntryBase)entry).TargetRoles.Contains((SecurityRole)target))
                {
                    ((RoleToSPRolesEntryBase)entry).TargetRoles.Remove((SecurityRole)target);
                    if(((RoleToSPRolesEntryBase)entry).TargetRoles.Count == 0)
                        list.Add(entry);
                }
            }
            // Removal is deferred until after the loop, so the list is not changed while it is
            // being enumerated.
            RemoveRange(list);
        }

        /// <summary>
        /// Removes every entry whose source URL matches, ignoring case, and raises EntryRemoved for
        /// each one.
        /// </summary>
        public void Clear(String sourceItemUrl)
        {
            var list = (from entry in this where String.Compare(sourceItemUrl, entry.SourceItemUrl, true) == 0 select entry).ToList();
            RemoveRange(list);
        }

        #endregion

        public void InitializeAllEntries(bool useInDeployment)
        {
            foreach (PermissionMappingEntry entry in this)
            {
                entry.UseInDeployProcess = useInDeployment;
            }
        }

        /// <summary>
        /// A null or empty URL applies the flag to all entries. Otherwise only entries whose URL
        /// matches, ignoring case, are changed.
        /// </summary>
        public void InitializeAllEntries(string sourceUrl, bool useInDeployment)
        {
            foreach (PermissionMappingEntry entry in this)
            {
                if(String.IsNullOrEmpty(sourceUrl) || String.Compare(entry.SourceItemUrl, sourceUrl, true) == 0)
                    entry.UseInDeployProcess = useInDeployment;
            }
        }
    }

    #endregion
}

/*
 * Keeps roles in insertion order and rejects duplicates using a matching rule looser than plain
 * equality. Under this rule, two roles match when they are equal, when both carry the same unique
 * id other than -1, or when both their first mask word and their display name are the same. Add,
 * AddRange and the copying constructor all go through that check. Adding raises RoleAdded, and
 * Remove and Clear raise RoleRemoved; the event args carry the collection, not the affected role.
 * Lookups find roles by name, by mask or by the same matching rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace Talnelio.Common.Security
{
    [Serializable]
    public class SecurityRoleCollection : ICollection<SecurityRole>
    {
        // collection of roles
        private readonly List<SecurityRole> _roles = new List<SecurityRole>();

        #region Events

        /// <summary>
        /// Raised once for each role actually stored, not for skipped duplicates.
        /// </summary>
        private EventHandler<SecurityRoleCollectionEventArgs> SecurityRoleAddedEvent;
        public event EventHandler<SecurityRoleCollectionEventArgs> RoleAdded
        {
            add { SecurityRoleAddedEvent += value; }
            remove { SecurityRoleAddedEvent -= value; }
        }

        private EventHandler<SecurityRoleCollectionEventArgs> SecurityRoleRemovedEvent;
        public event EventHandler<SecurityRoleCollectionEventArgs> RoleRemoved
        {
            add { SecurityRoleRemovedEvent += value; }
            remove { SecurityRoleRemovedEvent -= value; }
        }

        #endregion

        #region Constructors

        public SecurityRoleCollection()
        {

        }

        /// <summary>
        /// Duplicates within the input collapse: two roles with mask 5 and display name "Admins"
        /// leave Count at 1.
        /// </summary>
        public SecurityRoleCollection(IEnumerable<SecurityRole> roles)
        {
            foreach (var r in roles)
            {
                Add(r);
            }
        }

        #endregion

        #region Raise events
        private void RaiseSecurityRoleAddedEvent(object sender)
        {
            if (SecurityRoleAddedEvent != null)
            {
                // Handlers receive the whole collection and must inspect it to learn which role
                // changed.
                SecurityRoleAddedEvent(sender, new SecurityRoleCollectionEventArgs(this));
            }
        }

        private void RaiseSecurityRoleRemovedEvent(object sender)
        {
            if (SecurityRoleRemovedEvent != null)
            {
                SecurityRoleRemovedEvent(sender, new SecurityRoleCollectionEventArgs(this));
            }
        }

        #endregion

        #region Public Methods


        /// <summary>
        /// returns an array of the roles in the collection.
        /// </summary>
        public SecurityRole[] ToArray()
        {
            return _roles.ToArray();
        }

        public void Add(SecurityRole role)
        {
            // Duplicates are skipped silently and raise no event. Contains also treats a role as
            // already present when its unique id matches, or when its mask and display name both
            // match. A null role (no best match found) is only checked by reference.
            bool tryMatch = role == null ? _roles.Contains(role) : Contains(role);
            if (tryMatch)
            {
                return;
            }
            // Reached only after the duplicate check fails, so each stored role raises exactly one
            // RoleAdded.
            _roles.Add(role);
            RaiseSecurityRoleAddedEvent(this);
        }

        public void AddRange(IEnumerable<SecurityRole> roles)
        {
            // A null sequence throws before anything is added; each element then raises its own
            // RoleAdded.
            if (roles == null) throw new ArgumentNullException("roles");

            foreach (var role in roles)
            {
                Add(role);
            }
        }

        public bool Remove(SecurityRole item)
        {
            // Uses the list's default equality rather than the id or mask matching of Contains, so
            // a separate instance that Contains reports as present can return false here.
            var retVal = _roles.Remove(item);
            if (retVal)
            {
                RaiseSecurityRoleRemovedEvent(this);
            }
            return retVal;
        }

        public void Clear()
        {
            // RoleRemoved fires once here, even when the list was already empty.
            _roles.Clear();
            RaiseSecurityRoleRemovedEvent(this);
        }

        public bool Contains(SecurityRole role)
        {
            // check the straight out and out contains
            if (_roles.Contains(role))
            {
                return true;
            }
            // go through and see if there are any matches on 
            //   a) exact mask matches
            //   b) Roles that match except one has a unique id (happens when a saved role that does not have a unique id goes up then comes back down with one) 
            ulong mask = role.Value[0];
            bool retVal = false;
            foreach (var r in _roles)
            {
                if (r.UniqueID == role.UniqueID && r.UniqueID != -1)
                {
                    retVal = true;
                    break;
                }
                if (r.Value[0] == mask && r.DisplayName == role.DisplayName)
                {
                    retVal = true;
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Applies the same two tests as Contains, without the plain equality step, and returns the
        /// first match in list order, or null.
        /// </summary>
        public SecurityRole GetMatchingRole(SecurityRole role)
        {
            SecurityRole retVal = null;

            ulong mask = role.Value[0];
            foreach (var r in _roles)
            {
                if (r.UniqueID == role.UniqueID && r.UniqueID != -1)
                {
                    retVal = r;
                    break;
                }
                if (r.Value[0] == mask && r.DisplayName == role.DisplayName)
                {
                    retVal = r;
                    break;
                }
            }
            return retVal;
        }

        public SecurityRole this[string roleName]
        {
            get
            {
                foreach (var role in _roles)
                {
                    // Compares Name, not DisplayName, ignoring case; the first match wins, and
                    // null means no role has that name.
                    if (string.Compare(role.Name, roleName, true) == 0)
                    {
                        return role;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Compares only the first word of each mask and ignores names; the first role in insertion
        /// order whose first word matches is returned, or null.
        /// </summary>
        public SecurityRole GetRoleByMask(ulong[] mask)
        {
            ulong matchMask = 0;
            SecurityRole retRole = null;

            foreach (var role in this)
            {
                matchMask = role.Value[0];
                if (mask[0] == matchMask)
                {
                    retRole = role;
                    break;
                }

            }
            return retRole;
        }

        public bool IsEqual(SecurityRoleCollection otherRoles)
        {
            if (Count != otherRoles.Count)
            {
                return false;
            }

            // This loop uses the other collection's looser Contains, but the next uses plain list
            // equality. So a role held here only as a matching copy, such as another instance with
            // the same id, passes the first loop and fails the second.
            foreach (var role in _roles)
            {
                if (!otherRoles.Contains(role))
                {
                    return false;
                }
            }

            foreach (var role in otherRoles)
            {
                if (!_roles.Contains(role))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region Public Properties

        public int Count
        {
            get { return _roles.Count; }
        }

        #endregion

        #region IEnumerable<SecurityRole> Members

        public IEnumerator<SecurityRole> GetEnumerator()
        {
            return _roles.GetEnumerator();
        }

        #endregion

        #region ICollection<SecurityRole> Members


        public void CopyTo(SecurityRole[] array, int arrayIndex)
        {
            _roles.CopyTo(array, arrayIndex);
        }

        public bool IsReadOnly
        {
            // Always false, so callers may add and remove freely.
            get { return false; }
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}

/*
 * Lists the members of a named local machine group through System.DirectoryServices and checks
 * whether a given user belongs to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;

namespace Talnelio.Common
{
    public class UserManager
    {
        /// <summary>
        /// The iterator runs lazily, so both directory entries stay open until enumeration finishes
        /// or the enumerator is disposed.
        /// </summary>
        public IEnumerable<string> ListUsersInGroup(string groupName)
        {
            using (DirectoryEntry machine = new DirectoryEntry(StringTable.zm(16021) + Environment.MachineName + StringTable.zm(16110)))
            {
                using (DirectoryEntry group = machine.Children.Find(groupName, StringTable.zm(16112)))
                {
                    object members = group.Invoke(StringTable.zm(16120), null);
                    foreach (object member in (IEnumerable)members)
                    {
                        var entry = new DirectoryEntry(member);
                        // Each member is reported as its parent's name, then a separator string,
                        // then its own name.
                        yield return entry.Parent.Name + StringTable.zm(16118) + entry.Name;
                    }
                }
            }
        }
        public bool FindUserInGroup(string userName, string groupName)
        {
            try
            {
                // Any exception during enumeration is swallowed, so a missing group returns false
                // just like a non-member.
                foreach (string user in ListUsersInGroup(groupName))
                {
                    // The comparison ignores case.
                    if (String.Compare(user, userName, true) == 0)
                    {
                        return true;
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return false;
        }
    }
}

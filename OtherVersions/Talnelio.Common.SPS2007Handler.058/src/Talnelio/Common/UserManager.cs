/*
 * Reads the members of a local Windows group through the WinNT directory provider and checks
 * whether an account belongs to it. ListUsersInGroup yields entries lazily as "parent\name"
 * strings, and FindUserInGroup scans those strings, treating any exception as not found.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace Talnelio.Common
{
    public class UserManager
    {
        /// <summary>
        /// This is an iterator, so no directory lookup happens until enumeration begins, and lookup
        /// errors surface then.
        /// </summary>
        public IEnumerable<String> ListUsersInGroup(String groupName)
        {
            using (DirectoryEntry root = new DirectoryEntry("WinNT://" + System.Environment.MachineName + ",computer"))
            {
                using (DirectoryEntry group = root.Children.Find(groupName, "group"))
                {
                    foreach (Object member in (System.Collections.IEnumerable)group.Invoke("members", null))
                    {
                        DirectoryEntry child = new DirectoryEntry(member);
                        // Callers of FindUserInGroup must pass the user in this same "parent\name"
                        // form.
                        yield return child.Parent.Name + @"\" + child.Name;
                    }
                }
            }
        }

        public bool FindUserInGroup(string userName, string groupName)
        {
            try
            {
                foreach (var user in ListUsersInGroup(groupName))
                {
                    // The comparison ignores case.
                    if (string.Compare(user, userName, true) == 0)
                        return true;
                }
            }
            catch (Exception)
            {}
            return false;
        }
    }
}

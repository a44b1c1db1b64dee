/*
 * Reads the members of a local machine group through the WinNT directory provider and checks
 * whether a given account is among them. ListUsersInGroup yields names lazily, so the directory
 * lookups and any errors happen while FindUserInGroup iterates.
 */
using Microsoft.SharePoint;
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;

namespace Talnelio.Common
{
    public class UserManager
    {
        public IEnumerable<string> ListUsersInGroup(string groupName)
        {
            using (var groupEntry = new System.DirectoryServices.DirectoryEntry("WinNT://" + Environment.MachineName + ",computer"))
            {
                using (var group = groupEntry.Children.Find(groupName, "group"))
                {
                    foreach (object usr in (IEnumerable)group.Invoke("members", null))
                    {
                        DirectoryEntry thisUser = new DirectoryEntry(usr);
                        // Each name is qualified by its parent container, giving the form
                        // "PARENT\name".
                        yield return thisUser.Parent.Name + "\\" + thisUser.Name;
                    }
                }
            }
        }
        public bool FindUserInGroup(string userName, string groupName)
        {
            try
            {

                foreach (var usr in ListUsersInGroup(groupName))
                {
                    // Compares ignoring case; any exception raised during the lookup ends in
                    // false.
                    if (string.Compare(usr, userName, true) == 0) return true;

                }
            }
            catch (Exception)
            {
            }
            return false;
        }

    }
}

/*
 * Checks whether an account belongs to a local Windows group on this machine by reading the group
 * through the WinNT directory provider. ListUsersInGroup lazily yields each member as
 * "container\name", and FindUserInGroup walks that sequence, comparing names without regard to
 * case.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace Talnelio.Common
{
    public class UserManager
    {
        public bool FindUserInGroup(string userName, string groupName)
        {
            // ListUsersInGroup is an iterator, so directory errors are raised during this loop
            // rather than at the call, and the empty catch turns any such error into a false
            // result.
            try
            {
                foreach (String userAccountName in ListUsersInGroup(groupName))
                    if (String.Compare(userAccountName, userName,true) == 0)
                        return true;
            }
            catch (System.Exception) { }
            return false;
        }
    

        public IEnumerable<string> ListUsersInGroup(string groupName)
        {

            // Nothing here runs until enumeration starts, and both entries are disposed when
            // enumeration ends or is abandoned.
            using (DirectoryEntry machineEntry =
     new DirectoryEntry("WinNT://" + Environment.MachineName + ",Computer"))
            {
                using (DirectoryEntry groupEntry = machineEntry.Children.Find(groupName, "Group"))
                    foreach (object objectMember in (System.Collections.IEnumerable)
                        groupEntry.Invoke("Members", null))
                    {
                        DirectoryEntry memberEntry = new DirectoryEntry(objectMember);
                        yield return memberEntry.Parent.Name + "\\" + memberEntry.Name;
                    }
            }
        }
    }
}

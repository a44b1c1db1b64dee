using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using SharePoint = Microsoft.SharePoint;

namespace Talnelio.Common
{
    /// <summary>
    /// This class encapsulates and abstracts 'User' management functionality
    /// within the Active Directory.
    /// </summary>
    public class UserManager
    {
        #region // Public Methods //

        /// <summary>
        /// List users that are members of a domain user group specified. 
        /// Return collection of string (Qualified Username)
        /// </summary>
        /// <param name="groupName">Name of the group, as defined in AD</param>
        public IEnumerable<string> ListUsersInGroup(string groupName)
        {
            using (DirectoryEntry entry = new DirectoryEntry(@"WinNT://" + Environment.MachineName + @",computer"))
            using (DirectoryEntry memberGroup = entry.Children.Find(groupName, "group"))
            {
                // Members comes back as a native collection; each item is wrapped in a
                // DirectoryEntry below.
                object members = memberGroup.Invoke("Members", null);

                foreach (object member in (System.Collections.IEnumerable)members)
                {
                    DirectoryEntry memberEntry = new DirectoryEntry(member);
                    // userName must use this same container\name form to match.
                    string memberUpn = memberEntry.Parent.Name + @"\" + memberEntry.Name;

                    yield return memberUpn;
                }
            }
        }

        public bool FindUserInGroup(string userName, string groupName)
        {
            try
            {
                // ListUsersInGroup is an iterator, so the directory bind and group lookup only run
                // when enumeration starts here, inside the try; their failures therefore become
                // false.
                foreach(string member in ListUsersInGroup(groupName))
                {
                    // The match ignores case and stops enumeration at the first hit.
                    if (String.Compare(member, userName, true) == 0)
                        return true;
                }
            }
            catch (Exception)
            {
            }

            // Reached on no match, an empty group, or any lookup failure.
            return false;
        }

        #endregion
    }
}

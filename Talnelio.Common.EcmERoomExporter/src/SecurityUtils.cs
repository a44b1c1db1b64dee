/*
 * Derives the id and display strings that represent eRoom rooms, users, groups and custom roles.
 * Ids are built by plain concatenation with a community name, and for groups also a room URL name,
 * with no separator. The same member or group name therefore yields different ids in different
 * communities or rooms. For members held in an external directory, the directory's unique id is
 * preferred, then its member id, then the login or group name. Exceptions thrown while reading
 * those directory properties are swallowed and simply move on to the next choice.
 */
namespace Talnelio.Common.EcmERoomExporter
{
    using System;
    using System.Collections.Generic;
    using eRoom.eRoomAPI;
    
    internal static class SecurityUtils
    {
        /// <summary>
        /// A room without a display name is shown by its URL name instead.
        /// </summary>
        internal static string GetRoomDisplayName(IERURoom room)
        {
            string displayName = room.DisplayName;
            if (string.IsNullOrEmpty(displayName))
            {
                displayName = room.URLName;
            }

            return displayName;
        }

        /// <summary>
        /// Returns the URL name with trailing whitespace removed and "_" appended, so "sales "
        /// becomes "sales_". A null or empty name is returned unchanged, with no underscore.
        /// </summary>
        internal static string GetRoomURLName(IERURoom room)
        {
            string retVal = room.URLName;
            if (!string.IsNullOrEmpty(retVal))
            {
                retVal = retVal.TrimEnd() + "_";
            }

            return retVal;
        }

        internal static string GetUserId(IERUUser user, string communityName)
        {
            string retVal = null;
            // Directory ids are tried only when the user is both external and present in the
            // external directory; every other user is identified by login name.
            if (user.IsExternal && user.IsInExternalDirectory)
            {
                try
                {
                    retVal = user.DirectoryMemberUniqueID;
                }
                catch { }

                try
                {
                    if (string.IsNullOrEmpty(retVal))
                    {
                        retVal = user.DirectoryMemberID;
                    }
                }
                catch { }
            }

            if (string.IsNullOrEmpty(retVal))
            {
                retVal = user.LoginName;
            }

            // No separator is inserted: community "corp" and login "jdoe" give "corpjdoe", and a
            // null community name adds nothing.
            retVal = communityName + retVal;

            return retVal;
        }

        internal static string GetGroupId(IERUGroup group, string communityName, string roomName)
        {
            string retVal = null;
            if (group.IsExternal && group.IsInExternalDirectory)
            {
                try
                {
                    retVal = group.DirectoryMemberUniqueID;
                }
                catch { }
            
                try
                {
                    if (string.IsNullOrEmpty(retVal))
                    {
                        retVal = group.DirectoryMemberID;
                    }
                }
                catch { }
            }

            if (string.IsNullOrEmpty(retVal))
            {
                retVal = group.Name;
            }

            // Room prefix, community and trimmed name are joined, so "sales_", "corp" and " Team "
            // give "sales_corpTeam"; the final Trim also strips whitespace left at the outer ends.
            // The fallback group.Name must not be null, since Trim is called on the result.
            retVal = roomName + communityName + retVal.Trim();

            return retVal.Trim();
        }

        internal static string GetRoleId(IERUCustomRole role, string communityName)
        {
            // Role ids carry only the community prefix, not a room prefix, and role.Name must be
            // non-null.
            string retVal = role.Name.Trim();
            retVal = communityName + retVal;
            
            return retVal.Trim();
        }

        internal static bool HandleGroup(IERUGroup group)
        {
            // Built-in groups are excluded; every other group is handled.
            return !group.IsBuiltIn;
        }

        internal static string GetGroupDisplayName(IERUGroup group)
        {
            // The name is trimmed before the built-in check, so Name must be non-null even for
            // built-in groups. Built-in groups get fixed English labels by type, and a built-in
            // type without a case keeps its trimmed name.
            string displayName = group.Name;
            displayName = displayName.Trim();
            if (group.IsBuiltIn)
            {
                switch (group.BuiltInGroupType)
                {
                    case eRoom.eRoomAPI.ERUBuiltInGroup.erubigAdministrators:
                        displayName = "Administrators";
                        break;
                    case eRoom.eRoomAPI.ERUBuiltInGroup.erubigAll:
                        displayName = "All";
                        break;
                    case eRoom.eRoomAPI.ERUBuiltInGroup.erubigDirConnections:
                        displayName = "Dir Connections";
                        break;
                    case eRoom.eRoomAPI.ERUBuiltInGroup.erubigGroupCreators:
                        displayName = "Group Creators";
                        break;
                    case eRoom.eRoomAPI.ERUBuiltInGroup.erubigGuests:
                        displayName = "Guests";
                        break;
                    case eRoom.eRoomAPI.ERUBuiltInGroup.erubigLicensed:
                        displayName = "Licensed";
                        break;
                    case eRoom.eRoomAPI.ERUBuiltInGroup.erubigLocalMembers:
                        displayName = "Local Members";
                        break;
                    case eRoom.eRoomAPI.ERUBuiltInGroup.erubigMemberListModifiers:
                        displayName = "Member List Modifiers";
                        break;
                    case eRoom.eRoomAPI.ERUBuiltInGroup.erubigMemberListReaders:
                        displayName = "Member List Readers";
                        break;
                    case eRoom.eRoomAPI.ERUBuiltInGroup.erubigNativeMember:
                        displayName = "Native Members";
                        break;
                    case eRoom.eRoomAPI.ERUBuiltInGroup.erubigPasswordModifiers:
                        displayName = "Password Modifiers";
                        break;
                    case eRoom.eRoomAPI.ERUBuiltInGroup.erubigRoomCreators:
                        displayName = "Room Creators";
                        break;
                    case eRoom.eRoomAPI.ERUBuiltInGroup.erubigRoot:
                        displayName = "Root";
                        break;
                    case eRoom.eRoomAPI.ERUBuiltInGroup.erubigSecurIDUser:
                        displayName = "SecurIDUsers";
                        break;
                }
            }

            return displayName;
        }
    }
}

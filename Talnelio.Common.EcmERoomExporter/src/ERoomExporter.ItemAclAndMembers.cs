/*
 * Turns eRoom access settings into ECM access control lists and security entities for the
 * exporter. GeteRoomItemACL finds the eRoom object behind an exported item through
 * _folderToContainer or _itemToERoomItem, reads its add and read access scopes, and builds a map
 * from entity id to permission mask. Members found on access lists are resolved by GetEcmEntity,
 * which dispatches to GetUser, GetGroup or GetRole. Those three build each entity once and keep it
 * in Cache under _lockCacheUsage, and groups and roles resolve their own members through
 * GetEcmEntity again. Community names are cached per room in _roomCommunities, and eRoom member
 * objects and lists are passed to NAR once read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using eRoom.eRoomAPI;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.EcmERoomExporter
{
    /// <summary>
    /// The alias members share the underlying values of ExportVisible and ExportSummarizedItem, so
    /// a setting read as AsSnapshot compares equal to ExportVisible, and AsEntityFile compares
    /// equal to ExportSummarizedItem.
    /// </summary>
    public enum ExportDashboardBehavior
    {
        DontExport,
        ExportVisible,
        ExportSummarizedItem,
        // The names the options parser reads the saved setting into.
        AsSnapshot = ExportVisible,
        AsEntityFile = ExportSummarizedItem
    }

    internal enum ItemType
    {
        Folder,
        File,
        Note,
        Link,
        Calendar,
        Topic
    }

    public partial class ERoomExporter : PauseAndResume, IEcmXmlStoreExporter
    {
        /// <summary>
        /// Returns null when security export is off, when the item has no mapped eRoom object, or
        /// when that object has no access control. Otherwise the add scope seeds the entity masks,
        /// the read scope then raises or rewrites them, and the non-zero masks left at the end
        /// become the list entries.
        /// </summary>
        internal AccessControlList GeteRoomItemACL(Item item)
        {
            if (!_customOptions.ExportSecurity) return null;

            IERUItem eItem;

            // Folders are looked up in the container map and everything else in the item map; a
            // folder missing from the container map falls through to the item map.
            if (item is Folder && _folderToContainer.ContainsKey(item))
            {
                eItem = _folderToContainer[item] as IERUItem;

                // When the container is a poll under a database row, the row's access settings are
                // used instead of the poll's.
                if (eItem is IERUPoll && eItem.Parent is IERUDBRow)
                {
                    // See if this DB link item
                    eItem = eItem.Parent;
                }
            }
            else
            {
                if (_itemToERoomItem.ContainsKey(item))
                    eItem = _itemToERoomItem[item] as IERUItem;
                else
                    return null;
            }

            var eResource = eItem as IERUAccessControl;

            if (eResource == null) return null;

            var room = eItem.Room;

            string communityName = GetCommunityName(room);
            string roomName = SecurityUtils.GetRoomURLName(room);

            Group roomOwnersGroup, roomCoordsGroup, roomObserversGroup;

            // The owners group is used as a dictionary key in the private and custom branches, so
            // it must exist before scopes are read.
            GetOrCreateRoomGroups(room, out roomOwnersGroup, out roomCoordsGroup, out roomObserversGroup);

            ERUAccessScope addAccessScope = eResource.GetAccessScope(ERUAccessMode.eERUAM_ADD);
            ERUAccessScope readAccessScope = eResource.GetAccessScope(ERUAccessMode.eERUAM_READ);

            // Keys are ECM entity ids. isGroup is kept in step with entities so that the final
            // entries know which ids are groups.
            var entities = new Dictionary<string, ulong>();
            var isGroup = new Dictionary<string, bool>();

            // Private add access gives an entry only to the room owners group, as coordinator.
            if (addAccessScope == ERUAccessScope.AS_PRIVATE)
            {
                entities[roomOwnersGroup.Id] = ERoomRoles.RoleCoordinator.Mask;
                isGroup[roomOwnersGroup.Id] = true;
            }
            else if (addAccessScope == ERUAccessScope.AS_PUBLIC)
            {
                // Public add access copies the ACL of the nearest ancestor folder that has its own
                // ACL. The walk climbs while a folder inherits or has no ACL yet.
                Folder tmp = item.Parent;
                while (tmp != null && (tmp.InheritSecurity || (tmp.ACL == null)))
                {
                    // Change made to speed up export.
                    if (!exportFromRoomlevel)
                    {
                        // When exportFromRoomlevel is false, the ancestor with non-public scopes
                        // is looked up directly and its ACL is stored on tmp. The loop then ends,
                        // so tmp's entries are copied below. If no such ancestor is found, the
                        // walk carries on upward.
                        Folder p = GetParentFolderwithActualACL(tmp);
                        if (p != null)
                        {
                            AccessControlList td = GetFolderACL(p);
                            tmp.ACL = td;
                            break;
                        }
                    }
                    tmp = tmp.Parent;
                }
                // If the walk passes the top folder, tmp is null and no inherited entries are
                // added.
                if (tmp != null)
                {
                    foreach (var entry in tmp.ACL.Entries)
                    {
                        // Coordinator entries are kept as they are, and every other mask is capped
                        // at the open participant mask by Math.Min. A numerically larger mask that
                        // is not the coordinator mask becomes the open participant mask, and a
                        // smaller one is kept.
                        if (entry.PermissionMask == ERoomRoles.RoleCoordinator.Mask)
                            entities[entry.EntityId] = entry.PermissionMask;
                        else
                            entities[entry.EntityId] = Math.Min(entry.PermissionMask, ERoomRoles.RoleOpenParticipant.Mask);

                        isGroup[entry.EntityId] = entry.IsGroup;
                    }
                }
            }
            else if (addAccessScope == ERUAccessScope.AS_CUSTOM)
            {
                // Custom add access gives the owners group coordinator rights, then gives each
                // member on the add list a mask based on its effective room role.
                entities[roomOwnersGroup.Id] = ERoomRoles.RoleCoordinator.Mask;
                isGroup[roomOwnersGroup.Id] = true;

                var addMembers = eResource.GetAccessList(38, ERUAccessMode.eERUAM_ADD);

                foreach (IERUMember member in addMembers)
                {
                    try
                    {
                        var ecmEntity = GetEcmEntity(member, communityName, roomName);
                        if (ecmEntity == null) continue;

                        // eERURole_UNK, returned for other member types or on failure, matches
                        // none of the branches below. No mask is stored for such a member, though
                        // its isGroup flag is still set.
                        var role = GetEffectiveRole(member, room);

                        if (role == ERUMemberRole.eERURole_NONE)
                        {
                            entities[ecmEntity.Id] = ERoomRoles.RoleObserver.Mask;
                        }
                        else if (role == ERUMemberRole.eERURole_READER)
                        {
                            // A reader on the add list becomes an observer when the resource is
                            // read-only, and an open participant otherwise.
                            if (eResource.IsReadOnly)
                                entities[ecmEntity.Id] = ERoomRoles.RoleObserver.Mask;
                            else
                                entities[ecmEntity.Id] = ERoomRoles.RoleOpenParticipant.Mask;
                        }
                        else if (role == ERUMemberRole.eERURole_COORD)
                        {
                            entities[ecmEntity.Id] = ERoomRoles.RoleCoordinator.Mask;
                        }

                        isGroup[ecmEntity.Id] = ecmEntity is Group;
                    }

                    finally
                    {
                        // Runs in finally, so the member is passed to NAR even when it is skipped
                        // by continue or when the lookup throws.
                        NAR(member);
                    }
                }
                NAR(addMembers);
            }

            // Private read access ensures the owners group has coordinator rights, ORed into any
            // mask it got at the add stage.
            if (readAccessScope == ERUAccessScope.AS_PRIVATE)
            {
                if (entities.ContainsKey(roomOwnersGroup.Id))
                    entities[roomOwnersGroup.Id] |= ERoomRoles.RoleCoordinator.Mask;
                else entities[roomOwnersGroup.Id] = ERoomRoles.RoleCoordinator.Mask;

                isGroup[roomOwnersGroup.Id] = true;
            }
            else if (readAccessScope == ERUAccessScope.AS_PUBLIC)
            {
                // iterate over the other entities and make sure they are with RoleReader or RoleEditParticipant
                foreach (var entityId in new Dictionary<string, ulong>(entities))
                {
                    // The loop runs over a copy because entities is changed inside it, and
                    // changing a Dictionary while enumerating it throws. Only masks exactly equal
                    // to the open participant mask are rewritten; observer and coordinator entries
                    // stay as they are.
                    if (entityId.Value == ERoomRoles.RoleOpenParticipant.Mask)
                    {
                        // Changing role will keep the UI of eRoom consistent
                        // making the folder look publicly accessible.
                        if (eResource.IsReadOnly)
                        {
                            entities[entityId.Key] = ERoomRoles.RoleObserver.Mask;
                        }
                        else
                        {
                            entities[entityId.Key] = entityId.Value | ERoomRoles.RoleEditParticipant.Mask;
                        }
                    }
                }
            }
            else if (readAccessScope == ERUAccessScope.AS_CUSTOM)
            {
                // Custom read access gives the owners group coordinator rights. Each member on the
                // read list then has rights added to whatever mask the add stage gave it.
                if (entities.ContainsKey(roomOwnersGroup.Id))
                    entities[roomOwnersGroup.Id] |= ERoomRoles.RoleCoordinator.Mask;
                else entities[roomOwnersGroup.Id] = ERoomRoles.RoleCoordinator.Mask;

                isGroup[roomOwnersGroup.Id] = true;

                var readMembers = eResource.GetAccessList(38, ERUAccessMode.eERUAM_READ);

                foreach (IERUMember member in readMembers)
                {
                    try
                    {
                        var ecmEntity = GetEcmEntity(member, communityName, roomName);
                        if (ecmEntity == null) continue;

                        ulong mask;

                        // TryGetValue leaves mask at 0 when the entity had no add entry, so a
                        // reader that is new at this stage starts with no rights.
                        entities.TryGetValue(ecmEntity.Id, out mask);

                        var role = GetEffectiveRole(member, room);

                        // For a reader on a read-only resource, the mask is replaced by the
                        // observer mask, which drops any add rights. Otherwise the edit
                        // participant bit is ORed in. Any other role leaves mask unchanged, so a
                        // member with no add entry and role NONE or UNK is stored as 0 and dropped
                        // below.
                        if (role == ERUMemberRole.eERURole_READER)
                        {
                            if (eResource.IsReadOnly)
                                mask = ERoomRoles.RoleObserver.Mask;
                            else
                                mask |= ERoomRoles.RoleEditParticipant.Mask;
                        }
                        else if (role == ERUMemberRole.eERURole_COORD)
                        {
                            mask |= ERoomRoles.RoleCoordinator.Mask;
                        }

                        entities[ecmEntity.Id] = mask;
                        isGroup[ecmEntity.Id] = ecmEntity is Group;
                    }
                    finally
                    {
                        NAR(member);
                    }
                }
                NAR(readMembers);
            }

            var acl = new AccessControlList();

            foreach (var entityId in entities)
            {
                // Zero masks come from read-list members who gained no rights, and they produce no
                // entry.
                if (entityId.Value == 0) continue;

                bool group;
                // An id with no isGroup record gets false from TryGetValue, so it is added as a
                // non-group entry.
                isGroup.TryGetValue(entityId.Key, out group);
                acl.AddEntry(new AccessControlEntry(entityId.Value, entityId.Key, group));
            }

            return acl;
        }

        /// <summary>
        /// Returns the first folder, starting at the given one and going up through its ancestors,
        /// whose container is not public for both add and read. Returns null if a folder has no
        /// mapped container or no access control. The room check always looks up the starting
        /// folder, so a room container stops the walk on the first pass.
        /// </summary>
        internal Folder GetParentFolderwithActualACL(Folder folder)
        {
            Folder tmp = folder;
            while (tmp != null)
            {
                var value = _folderToContainer.ContainsKey(folder) ? _folderToContainer[folder] as IERURoom : null;
                if (value != null)
                {
                    break;
                }

                IERUItem eItem;

                if (tmp !=null && _folderToContainer.ContainsKey(tmp))
                    eItem = _folderToContainer[tmp] as IERUItem;
                else
                    return null;

                var room = eItem.Room;

                IERUAccessControl eResource = eItem as IERUAccessControl;

                if (eResource == null) return null;

                ERUAccessScope addAccessScope = eResource.GetAccessScope(ERUAccessMode.eERUAM_ADD);
                ERUAccessScope readAccessScope = eResource.GetAccessScope(ERUAccessMode.eERUAM_READ);

                // Any other scope combination, including private or custom in only one of the two
                // modes, ends the search with tmp as the answer.
                if (addAccessScope == ERUAccessScope.AS_PUBLIC && readAccessScope == ERUAccessScope.AS_PUBLIC)
                {
                    tmp = tmp.Parent;
                    // The recursive call continues the search from the parent, and its result is
                    // returned.
                    tmp = GetParentFolderwithActualACL(tmp);
                    break;
                }
                else
                {
                    break;
                }
            }
            return tmp;
        }

        /// <summary>
        /// Returns the member's role in the room: users and groups ask the room for their effective
        /// role, and custom roles report their own role. eERURole_UNK is returned for any other
        /// member type, and also when the lookup throws, after a warning and a log entry.
        /// </summary>
        private ERUMemberRole GetEffectiveRole(IERUMember member, IERURoom room)
        {
            ERUMemberRole role = ERUMemberRole.eERURole_UNK;

            try
            {
                if (member.Type == ERUMemberType.eERUMember_USER || member.Type == ERUMemberType.eERUMember_GROUP)
                {
                    // role of a user or group
                    role = room.GetEffectiveRole(member);
                }
                else if (member.Type == ERUMemberType.eERUMember_ROLE)
                {
                    // role of a role
                    role = ((IERUCustomRole) member).Role; // role of the user assigned with this role. 
                }
            }
            catch (Exception e)
            {
                this.ExecutionReport.AddEntry(ExecutionReportEntryType.Warning,
                    "Custom role of could not be retrieved. The role seems to have been deleted. See log for details.");
                Log.WriteLine(LogLevel.Error, this, "Custom role could not be retrieved. The role seems to have been deleted.", e);
            }

            return role;
        }

        private string GetEcmEntityId(IERUMember member, IERURoom room)
        {
            // Derives the community prefix and room URL name from the room, then resolves the
            // member through the string overload.
            string communityName = GetCommunityName(room);
            string roomName = SecurityUtils.GetRoomURLName(room);

            return GetEcmEntityId(member, communityName, roomName);
        }

        /// <summary>
        /// Returns the entity's Id, or an empty string when the member could not be resolved;
        /// GetOwners filters out empty strings.
        /// </summary>
        public string GetEcmEntityId(IERUMember member, string communityName, string roomName)
        {
            var entity = GetEcmEntity(member, communityName, roomName);
            if (entity != null) return entity.Id;
            return String.Empty;
        }

        /// <summary>
        /// Community names are cached per room ID with a trailing backslash, so community "Sales"
        /// is stored as "Sales\". That prefix is later put in front of login names and group
        /// display names. On failure the error is logged and reported, null is returned and nothing
        /// is cached, so the next call for that room tries again.
        /// </summary>
        public string GetCommunityName(IERURoom room)
        {
            string communityName;

            if (!_roomCommunities.TryGetValue(room.ID, out communityName))
            {
                try
                {
                    var facility = room.Facility;
                    communityName = facility.Community.Name + "\\";
                    _roomCommunities[room.ID] = communityName;
                    NAR(facility);
                }
                catch (Exception exc)
                {
                    int hr = -1;
                    // The error code is added to the message only when the exception is an
                    // ExternalException. Otherwise hr stays -1 and the code is left out.
                    if (exc is ExternalException)
                        hr = ((ExternalException) exc).ErrorCode;

                    Log.WriteLine(LogLevel.Error, this, "Failed retrieving community's name{0}: {1}", hr != -1 ? " (Error Code: " + hr + ")" : "", room.DisplayName, exc);
                    this.ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Failed retrieving Community's name. See logs for details.");
                }
            }

            return communityName;
        }

        public User GetUser(IERUMember member, IERURoom room)
        {
            return GetUser(member, GetCommunityName(room));
        }

        /// <summary>
        /// Returns null for members that are not users, or when creating the user fails. Otherwise
        /// returns the cached user, or creates, caches and returns a new one.
        /// </summary>
        public User GetUser(IERUMember member, string communityName)
        {
            var user = member as IERUUser;

            if (user == null)
                return null;

            if (user.IsDeactivated)
            {
                Log.WriteLine(LogLevel.Verbose, this, "Ignoring user: User is deactivated: {0}", user.DisplayName);
                // Deactivated users are still created, or else groups won't get their user and group members
            }

            string userId = SecurityUtils.GetUserId(user, communityName);

            // The cache check and the insert share one lock, so two threads cannot both create the
            // same user.
            lock (_lockCacheUsage)
            {
                var ecmUser = Cache.GetUserFromCache(userId);
                if (ecmUser != null) return ecmUser;

                Log.WriteLine(LogLevel.Verbose, this, "Creating user '{0}'", user.LoginName);
                try
                {
                    // Joins the non-blank first, middle and last names with spaces. With first
                    // name "X", a blank middle name and last name "Y", this gives "X Y". The Trim
                    // below drops the trailing space that is left when the last name is blank.
                    var displayName = (user.FirstName == null || user.FirstName.Trim().Length == 0 ? "" : user.FirstName + " ") +
                                      (user.MiddleName == null || user.MiddleName.Trim().Length == 0 ? "" : user.MiddleName + " ") +
                                      (user.LastName == null || user.LastName.Trim().Length == 0 ? "" : user.LastName);

                    displayName = displayName.Trim();

                    // Deactivated users are marked in their display name
                    if (user.IsDeactivated)
                    {
                        displayName += " (Deactivated)";
                    }

                    var loginName = communityName + user.LoginName; 
                    ecmUser = new User(userId, loginName, displayName, user.Email);
                    Cache.AddUserToCache(ecmUser);
                }
                catch (Exception e)
                {
                    Log.WriteLine(LogLevel.Error, this, "Failed creating user '{0}' (ID: {1})", user.LoginName, userId, e);
                    return null;
                }

                // Only newly created users reach this point, because cached users return early, so
                // each user is added to the all-users group once per cache entry. The group is
                // created on first use.
                if (_allUsersGroup == null)
                    _allUsersGroup = new Group("allUsers", "All Users", "Group of all users");

                _allUsersGroup.AddUser(ecmUser);

                return ecmUser;
            }
        }

        /// <summary>
        /// Returns null for non-groups, for groups that SecurityUtils.HandleGroup rejects, and for
        /// groups whose display name failed before. Otherwise returns the cached group, or a newly
        /// built one with its members.
        /// </summary>
        private Group GetGroup(IERUMember member, string communityName, string roomName)
        {
            var eGroup = member as IERUGroup;

            if (eGroup == null) return null;

            if (SecurityUtils.HandleGroup(eGroup) == false) return null;

            string groupId = SecurityUtils.GetGroupId(eGroup, communityName, roomName);

            lock (_lockCacheUsage)
            {
                var group = Cache.GetGroupFromCache(groupId);
                if (group != null) return group;

                // Ids whose display name could not be built are remembered in _problematicGroups,
                // so later lookups return null at once without retrying.
                if (_problematicGroups.Contains(groupId)) return null;

                Log.WriteLine(LogLevel.Verbose, this, "Creating group '{0}'", eGroup.Name);
                string groupDisplayName;
                try
                {
                    groupDisplayName = roomName + communityName + SecurityUtils.GetGroupDisplayName(eGroup);
                }
                catch
                {
                    _problematicGroups.Add(groupId);
                    return null;
                }

                group = new Group(groupId, groupDisplayName, "");

                var eMembers = new List<IERUMember>() as IEnumerable;
                // A null member list from eRoom is treated as empty.
                var oMembers = eGroup.GetMembers(110);

                if (oMembers != null)
                    eMembers = oMembers;

                // A member that resolves to an id already added is skipped, so each user or
                // subgroup appears once in the group.
                var processedMembers = new Dictionary<string, bool>();
                foreach (IERUMember memberOfGroup in eMembers)
                {
                    try
                    {
                        // Nested groups are resolved recursively through GetEcmEntity. C# locks
                        // can be re-entered by the same thread, so this call does not block on
                        // _lockCacheUsage.
                        var ecmEntity = GetEcmEntity(memberOfGroup, communityName, roomName);
                        if (ecmEntity == null) continue;

                        if (processedMembers.ContainsKey(ecmEntity.Id)) continue;

                        processedMembers[ecmEntity.Id] = true;

                        if (ecmEntity is User)
                        {
                            group.AddUser(ecmEntity as User);
                        }
                        else if (ecmEntity is Group)
                        {
                            group.AddGroup(ecmEntity as Group);
                        }
                    }
                    finally
                    {
                        NAR(memberOfGroup);
                    }
                }

                NAR(eMembers);

                // The group enters the cache only after all its members have been added.
                Cache.AddGroupToCache(group);

                return group;
            }
        }

        /// <summary>
        /// Builds a custom role as an ECM group. The id comes from the role and the community name,
        /// and the display name puts the room name and community name in front of the trimmed role
        /// name.
        /// </summary>
        private Group GetRole(IERUMember member, string communityName, string roomName)
        {
            var eRole = member as IERUCustomRole;

            if (eRole == null) return null;

            string groupId = SecurityUtils.GetRoleId(eRole, communityName);
            lock (_lockCacheUsage)
            {
                var group = Cache.GetGroupFromCache(groupId);
                if (group != null) return group;

                Log.WriteLine(LogLevel.Verbose, this, "Creating role '{0}' with ID '{1}'", eRole.Name, groupId);

                string groupDisplayName = roomName + communityName + eRole.Name.Trim();
                group = new Group(groupId, groupDisplayName, "");

                var eMembers = new List<IERUMember>() as IEnumerable;
                IEnumerable oMembers = null;

                // If the role's members cannot be read, a warning is reported and the role is
                // still cached, with no members.
                try
                {
                    oMembers = eRole.GetMembers(46);
                }
                catch (Exception e)
                {
                    this.ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Members of role '{0}' could not be retrieved. The role seems to have been deleted. See log for details.", eRole.Name);
                    Log.WriteLine(LogLevel.Error, this, "Members of role '{0}' could not be retrieved. The role seems to have been deleted.", eRole.Name, e);
                }

                if (oMembers != null)
                    eMembers = oMembers;

                if (eMembers != null)
                {
                    foreach (IERUMember memberOfGroup in eMembers)
                    {
                        try
                        {
                            // Role members are not checked for duplicates, unlike group members.
                            // An unresolved member gives null and fails both type checks, so it is
                            // skipped.
                            var ecmEntity = GetEcmEntity(memberOfGroup, communityName, roomName);
                            if (ecmEntity is User)
                                group.AddUser(ecmEntity as User);
                            else if (ecmEntity is Group)
                                group.AddGroup(ecmEntity as Group);
                        }
                        finally
                        {
                            NAR(memberOfGroup);
                        }
                    }
                }
                NAR(eMembers);

                Cache.AddGroupToCache(group);

                return group;
            }
        }

        /// <summary>
        /// Returns ids of entities with read access. A custom read scope gives each resolvable
        /// member on the read list; a private scope gives the user and group ids of the room owners
        /// group; other scopes give an empty array. Null is returned when the item has no access
        /// control.
        /// </summary>
        private string[] GetOwners(IERUItem eItem)
        {
            var owners = new List<string>();

            var eResource = eItem as IERUAccessControl;
            if (eResource == null) return null;

            ERUAccessScope al = eResource.GetAccessScope(ERUAccessMode.eERUAM_READ); // for roles, items, folders, calendar

            // what's the "right" ClearanceList?
            int clearanceList = 0;
            clearanceList = 38;

            if (al == ERUAccessScope.AS_CUSTOM)
            {
                var el = eResource.GetAccessList(clearanceList, ERUAccessMode.eERUAM_READ);

                var room = eItem.Room;

                var communityName = GetCommunityName(room);
                var roomName = SecurityUtils.GetRoomURLName(room);

                foreach (IERUMember el2 in el as IEnumerable)
                {
                    var ecmEntityId = GetEcmEntityId(el2, communityName, roomName);
                    if (!string.IsNullOrEmpty(ecmEntityId))
                        owners.Add(ecmEntityId);
                    // Each member is released right after use, and the room and the list are
                    // released after the loop.
                    NAR(el2);
                }
                NAR(room);
                NAR(el);
            }
            else if (al == ERUAccessScope.AS_PRIVATE)
            {
                // owners group
                var room = eItem.Room;

                try
                {
                    Group roomOwnersGroup, roomCoordsGroup, roomObserversGroup;
                    GetOrCreateRoomGroups(room, out roomOwnersGroup, out roomCoordsGroup, out roomObserversGroup);

                    if (roomOwnersGroup != null)
                    {
                        foreach (var user in roomOwnersGroup.Users)
                        {
                            owners.Add(user);
                        }
                        foreach (var group in roomOwnersGroup.Groups)
                        {
                            owners.Add(group);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure while getting the owners group is logged, and owners stays empty
                    // for this item.
                    Log.WriteLine(LogLevel.Error, this, "Failed getting owner", e);
                }
                finally
                {
                    NAR(room);
                }
            }

            return owners.ToArray();
        }

        /// <summary>
        /// Dispatches on the member type to GetUser, GetGroup or GetRole. Unknown types are logged,
        /// exceptions are logged and reported, and in both cases null is returned so that callers
        /// skip the member.
        /// </summary>
        public SecurityEntity GetEcmEntity(IERUMember member, string communityName, string roomName)
        {
            SecurityEntity ecmEntity = null;

            try
            {
                if (member.Type == ERUMemberType.eERUMember_USER)
                {
                    ecmEntity = GetUser(member, communityName);
                }
                else if (member.Type == ERUMemberType.eERUMember_GROUP)
                {
                    ecmEntity = GetGroup(member, communityName, roomName);
                }
                else if (member.Type == ERUMemberType.eERUMember_ROLE)
                {
                    ecmEntity = GetRole(member, communityName, roomName);
                }
                else
                {
                    Log.WriteLine(LogLevel.Error, this, "Entity Id {0} is of an unknown type", member.ID);
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Error, this, "Failed retrieving entity: {0}", member, e);
                this.ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Failed retrieving entity: {0}. See logs for details.", member);
            }

            return ecmEntity;
        }

        /// <summary>
        /// Sets all six counts of the report to -1 without reading the folder.
        /// </summary>
        public void GetFoldersize(Folder folder, AnalysisReport analysisReport)
        {
            analysisReport.FolderCount = -1;
            analysisReport.ItemCountWithoutVersion = -1;
            analysisReport.ItemCountWithVersion = -1;
            analysisReport.SizeWithOutVersion = -1;
            analysisReport.SizeWithVersion = -1;
            analysisReport.DataItemCount = -1;
        }
        /// <summary>
        /// Filtered analysis always throws NotSupportedException, and SupportOrFilteringCondition
        /// reports false.
        /// </summary>
        public void GetAnalysisReportWithFilter(Folder folder, AnalysisReport analysisReport, PropertyValuePair[] filters, bool userOrCondition)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Orders items by creation date, oldest first, and places nulls after every non-null item:
        /// Compare(null, y) gives 1, so the null sorts later.
        /// </summary>
        private class SortItemsByCreationDate : IComparer<IERUItem>
        {
            #region IComparer<IERUItem> Members

            public int Compare(IERUItem x, IERUItem y)
            {
                if (x == null) return 1;
                if (y == null) return -1;
                return DateTime.Compare(x.CreateDate, y.CreateDate);
            }

            #endregion IComparer<IERUItem> Members
        }

        public Dictionary<string, List<string>> SkippedGroupsWithTheirSubGroupCount { get; set; }

        public Dictionary<string, int> GroupWithMaximumUsers { get; set; }

        #region PauseAndResume
        public event PauseAndResumeDelegate pauseAndResumeEvent;

        public bool SupportOrFilteringCondition
        {
            get
            {
                return false;
            }
        }

        public bool SupportsPauseResume
        {
            get
            {
                return true;
            }
        }

        public bool SuportsPartialMigration
        {
            get
            {
                return false;
            }
        }

        public string[] FoldersToExport { get; set; }
        public string PreviousRePortLoacation { get; set; }
        public bool IsPartialMigration { get; set; }

        /// <summary>
        /// Ignores its argument and sets _analyzerShowHideStatus to false.
        /// </summary>
        public void IsAnalyzableFolder(Folder[] folder)
        {
            _analyzerShowHideStatus = false;
        }

        /// <summary>
        /// The pause signal is set under the lock on _psi before PauseAll is called; Resume follows
        /// the same order with the resume signal.
        /// </summary>
        public void Pause()
        {
            lock (_psi)
            {
                _psi.SignalPause();
            }
            PauseAll();
        }

        public void Resume()
        {
            lock (_psi)
            {
                _psi.SignalResume();
            }
            ResumeAll();
        }

        /// <summary>
        /// Raises pauseAndResumeEvent only when it has subscribers.
        /// </summary>
        public void PauseAndResumeDelegate()
        {
            if (pauseAndResumeEvent != null)
            {
                pauseAndResumeEvent();
            }
        }

        #endregion PauseAndResume

        #region IEcmXmlStoreExporter.SetMRE

        /// <summary>
        /// The explicit interface member forwards the event to the base PauseAndResume
        /// implementation.
        /// </summary>
        void IEcmXmlStoreExporter.SetMRE(ManualResetEvent mre)
        {
            base.SetMRE(mre);
        }

        #endregion IEcmXmlStoreExporter.SetMRE
    }
}

/*
 * Reads LiveLink object rights into AccessControlLists, resolves the user and group ids in them
 * into cached User and Group objects, and downloads documents, versions and attachments to disk.
 * GetACL walks the rights returned by the impersonated session and turns owner and group-owner
 * pseudo-entries into real ids. It passes each id to GetSecurityEntity, which checks UserCache
 * first and otherwise builds the entity from the server; groups load their members through
 * AssignGroupMembers, which calls back into GetSecurityEntity. The download methods read nodeId
 * and vernum from an item or attachment URI and hand them to FetchVersion, except rendition
 * documents when a DB downloader is set. The security and download methods handle
 * StopExportException alike: with IsPauseFromError set they call PauseWhileError and then retry or
 * give up, otherwise they rethrow; UserCache is the shared state, and additions to it happen under
 * _lockCacheUsage.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using com.opentext.api;
using Talnelio.Common.Branding;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.OpenTextLiveLink;
using File = System.IO.File;
using Path = Pri.LongPath.Path;

namespace Talnelio.Common.EcmLiveLinkExporter
{
    public partial class LiveLinkAPIExporter : PauseAndResume, IEcmXmlStoreExporter, IFolderByIdResolver, ISecurityExporter
    {
        /// <summary>
        /// Returns null when the rights call fails or an export stop interrupts the loop, an empty
        /// list when the item has no rights value, and otherwise one entry per resolved entity.
        /// ownerId and groupId replace the -3 and -4 pseudo-entries; -1 in either means there is no
        /// owner to substitute.
        /// </summary>
        private AccessControlList GetACL(Item item, int ownerId, int groupId, int itemId, int itemVolId)
        {
            // The subtype drives the project-only mask rewriting below and the group naming in
            // GetSecurityEntityFromServer.
            var itemSubType = (LiveLinkType)item.GetPropertyValue(LiveLinkProperties.ItemTypeProperty);
            Log.WriteLine(LogLevel.Verbose, LogName, "Getting Rights of item Name: '{0}' (Id: {1} Href: {2})", item.Name, itemId, item.Href);
            LLValue rights = new LLValue();
            // list the rights on that item
            if (_llsessionImpers.GetObjectRights(itemVolId, itemId, rights) != LLAPIExp.LAPI_SUCCESS)
            {
                // When a pause is signalled, the base WaitOne is called before anything is written
                // to the execution report.
                if (_psi.PausedSignaled)
                    base.WaitOne();

                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed retrieving ACL for item '{0}'. See log for details.", item.Name);
                Log.WriteLine(LogLevel.Verbose, LogName, "Failed getting rights of item Name: '{0}' (Id: {1} Href: {2})", item.Name, itemId, item.Href);
                return null;
            }
            // A rights value that is not defined gives an empty list rather than null, so callers
            // can tell "no rights" apart from a failed lookup.
            if (!rights.isDefined())
                return new AccessControlList();
			// create an empty ACL for importing
            var resultingAcl = new AccessControlList();
            LLValueEnumeration enumeration = rights.enumerateValues();
            // Maps each resolved entity to the entry already created for it, so several rows for
            // the same entity merge into one entry. For example, an explicit row plus the owner
            // row after -3 is replaced.
            var accountsMap = new Dictionary<SecurityEntity, AccessControlEntry>();
            while (enumeration.hasMoreElements())
            {
                LLValue currRightsBlock = enumeration.nextValue();
				try{
                // get the rights mask from the query and store it for our list
                int entityId = currRightsBlock.toInteger("RightID");
                // Starts as the raw id and becomes the owner or group-owner id for pseudo-entries,
                // or 0 when none exists; it only selects the error or warning message when
                // resolution fails.
                int currAceUserId = entityId;
                Log.WriteLine(LogLevel.Debug, LogName, "Getting information for entity Id {0}", entityId);
                ulong mask = (ulong)currRightsBlock.toInteger("Permissions");

                // For project items the masks 258183 and 258191 are both stored as 258191, so
                // either value yields the same entry.
                if (itemSubType == LiveLinkType.Project)
                {
                    if (mask == 258191 || mask == 258183)
                    {
                        mask = 258191;
                    }
                }

                Log.WriteLine(LogLevel.Debug, LogName, "Got permission {1} for entity Id {0}", entityId, mask);

                SecurityEntity tmpEntity;
                // did we get "special pseudo-accounts"?
                if (entityId == -3)
                {
                    // this one is owner access. replace with actual owner
                    if (itemSubType == LiveLinkType.Project)
                    {
                        mask = 16777215;//Owner rights
                    }
                    // An ownerId of -1 leaves the entity null with id 0, which the null check
                    // below reports as a warning rather than an error before skipping the row.
                    if (ownerId != -1)
                    {
                        Log.WriteLine(LogLevel.Debug, LogName, "Handling ACE for owner Id {0}", ownerId);
                        tmpEntity = GetSecurityEntity(ownerId, itemSubType, item.Name);
                        currAceUserId = ownerId;
                    }
                    else
                    {
                        tmpEntity = null;
                        currAceUserId = 0;
                    }
                }
                else if (entityId == -4)
                {
                    // this one is group owner access. replace with actual group owner
                    if (groupId != -1)
                    {
                        Log.WriteLine(LogLevel.Debug, LogName, "Handling ACE for group owner Id {0}", groupId);
                        tmpEntity = GetSecurityEntity(groupId, itemSubType, item.Name);
                        currAceUserId = groupId;
                    }
                    else
                    {
                        tmpEntity = null;
                        currAceUserId = 0;
                    }
                }
                else
                {
                    // Any other id, including -1 and -2, goes to GetSecurityEntity, which maps
                    // those two to WorldAccessUser and SystemAccessUser.
                    tmpEntity = GetSecurityEntity(entityId, itemSubType, item.Name);
                }
                // Rows whose entity could not be resolved are dropped. A non-zero id is reported
                // as an error, while id 0 (a missing owner or group owner) only adds a warning.
                if (tmpEntity == null)
                {
                    if (currAceUserId != 0)
                    {
                        if (_psi.PausedSignaled)
                            base.WaitOne();

                        _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed retrieving ACE for item '{0}'. See log for details.", item.Name);
                        Log.WriteLine(LogLevel.Verbose, LogName, "Failed getting entity Id: {0} for item {1} (Id: {2} Href {3})", currAceUserId, item.Name, itemId, item.Href);
                    }
                    else { 
                        _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Retrieving specific ACE for item '{0}' failed. See log for details.(entity ID is 0, this entity is not exported)", item.Name);
                        Log.WriteLine(LogLevel.Verbose, LogName, "Failed getting entity Id: {0}, in item {1} (ID: {2} Href: {3})", currAceUserId, item.Name, itemId, item.Href);
                    }
                    continue;
                }
                AccessControlEntry existingEntry;
                if (accountsMap.TryGetValue(tmpEntity, out existingEntry))
                {
                    // merge the ACEs
                    Log.WriteLine(LogLevel.Verbose, LogName, "Entity Id {0} already has an ACE. Merging ACEs", entityId);
                    if (existingEntry == null)
                        throw new NullReferenceException("Old ACE is null"); 
                    // The entry in the map is the same object already added to resultingAcl, so
                    // OR-ing updates the list in place. For example, masks 0b0101 and 0b0011 merge
                    // to 0b0111.
                    existingEntry.PermissionMask |= mask;
                    // when the inherited flag is on, it switches all rights off if a call rights is missing, we can skip it
                    if (existingEntry.PermissionMask == LiveLinkPermissions.PermissionNone.Mask)
                    {
                        // Once removed from the map, a later row for this entity starts a new
                        // entry instead of merging.
                        accountsMap.Remove(tmpEntity);
                    }
                    continue;
                }
                // A first row whose mask equals PermissionNone is neither added nor recorded in
                // the map, so a later row for the same entity is also treated as a first row.
                if (mask == LiveLinkPermissions.PermissionNone.Mask)
                {
                    // skip it, no need for it
                    continue;
                }
                var acEntry = new AccessControlEntry(mask, tmpEntity);
                accountsMap[tmpEntity] = acEntry;
                resultingAcl.AddEntry(acEntry);
				}
                catch (StopExportException)
                {
                    // A stop raised while processing any row abandons the whole ACL. After
                    // PauseWhileError the method returns null rather than a partial list.
                    if (IsPauseFromError)
                    {
                        Log.WriteLine(LogLevel.Debug, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
                        PauseWhileError();
                    }
                    else
                    {
                        throw;
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    // Any other failure is logged, reported and rethrown, ending the loop for this
                    // item.
                    if (_psi.PausedSignaled)
                        WaitOne();

                    Log.WriteLine(LogLevel.Debug, LogName, "Failed processing ACE for item '{0}'(Id: {1} Href {2}).", item.Name, itemId, item.Href, ex);
                    _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed processing ACE for item '{0}'. See log for details.", item.Name);
                    throw;
                }
            }
            Log.WriteLine(LogLevel.Debug, LogName, "Finished getting ACL for item '{0}'", item.Name);
            return resultingAcl;
        }

        /// <summary>
        /// Resolves an id to a SecurityEntity: -1 and -2 map to fixed entities, -3 to NoOwner with
        /// a warning, and any other id comes from UserCache or, on a miss, from the server.
        /// llEntity, when given, is a member record from a group listing and spares the server
        /// lookup. Returns null when the server lookup fails or yields nothing, and after a paused
        /// export stop.
        /// </summary>
        private SecurityEntity GetSecurityEntity(int id, LiveLinkType itemSubType, string itemName, LLValue llEntity = null)
        {
            if(id == -1)
                return WorldAccessUser;
            if (id == -2)
                return SystemAccessUser;
            if (id == -3)
            {
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Invalid security entity encountered.", id);
                Log.WriteLine(LogLevel.Warning, LogName, "Invalid security entity encountered.", id);
                return NoOwner;
            }
            try
            {
                // The cache is keyed by the id as a decimal string (1001 becomes "1001"), matching
                // the keys GetSecurityEntityFromServer adds.
                var accessControlEntity = UserCache.GetSecurityEntity(id.ToString());
                if (accessControlEntity != null)
                {
                    return accessControlEntity;
                }
                Log.WriteLine(LogLevel.Verbose, LogName, "Couldn't not found security entity from cache using entity id: {0}. Trying to get from livelink server.", id);
                accessControlEntity = GetSecurityEntityFromServer(id, itemSubType, itemName, llEntity);
                return accessControlEntity;
            }
            catch (StopExportException)
            {
                if (IsPauseFromError)
                {
                    Log.WriteLine(LogLevel.Debug, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
                    PauseWhileError();
                }
                else
                {
                    throw;
                }
                return null;
            }
            catch (Exception ex)
            {
                // Other errors end here and give null, including one rethrown by
                // AssignGroupMembers, so GetACL and AssignGroupMembers skip the entity.
                Log.WriteLine(LogLevel.Warning, LogName, "Failed getting security entity of Id: '{0}' of Item type: '{1}' for item: '{2}'", id, itemSubType, itemName, ex);
                return null;
            }

        }

        /// <summary>
        /// Builds a User or Group from the server record for id and adds it to UserCache. The
        /// record's Type field decides the outcome: 0 is a user, 5 yields null, and any other value
        /// is a group whose members are loaded right away.
        /// </summary>
        private SecurityEntity GetSecurityEntityFromServer(int id, LiveLinkType itemSubType, string itemName, LLValue llEntity)
        {
            SecurityEntity securityEntity = null;
            // Member rows from ListMembers already carry the record, so only a direct lookup calls
            // GetUserGroupOrDomainByID.
            if (llEntity == null)
            {
                try
                {
                    llEntity = new LLValue();
                    int entityRetValue = _llsessionImpers.GetUserGroupOrDomainByID(id, llEntity);
                    if (entityRetValue != LLAPIExp.LAPI_SUCCESS)
                    {
                        Log.WriteLine(LogLevel.Debug, LogName, "Failed getting user, group or domain by ID (Id = {0}): {1}", id,
                        GetErrorMessage(entityRetValue));
                        return null;
                    }
                }
                catch (StopExportException)
                {
                    if (IsPauseFromError)
                    {
                        Log.WriteLine(LogLevel.Debug, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
                        PauseWhileError();
                    }
                    else
                    {
                        throw;
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed retrieving entity info. Entity ID: {0}", id);
                    Log.WriteLine(LogLevel.Debug, LogName, "Failed retrieving entity info. Entity ID: {0}", id, ex);
                    return null;
                }
            }

            // is it a user?
            int currAceUserId = llEntity.toInteger("Type");
            if (currAceUserId == 0)
            {
                // this is a user and not a group
                Log.WriteLine(LogLevel.Verbose, LogName, "Entity Id {0} is a user", id);
                string firstName = LLValueUtil.GetValue(llEntity, "FirstName");
                        string lastName = LLValueUtil.GetValue(llEntity, "LastName");
                        string mailAddress = LLValueUtil.GetValue(llEntity, "MailAddress");
                        // Fields read as "?" count as empty. For example, FirstName "?" and
                        // LastName "Doe" format to " Doe", which is trimmed to "Doe".
                        string friendlyName = string.Format("{0} {1}", firstName == "?" ? "" : firstName, lastName == "?" ? "" : lastName).Trim();
                        // The cache is checked again under the lock, so two threads resolving the
                        // same id add only one entity and the second one returns the cached
                        // entity.
                        lock (_lockCacheUsage)
                        {
                            securityEntity = UserCache.GetSecurityEntity(id.ToString());
                            if (securityEntity == null)
                            {
                                securityEntity = new User(id.ToString(), LLValueUtil.GetValue(llEntity, "Name"), friendlyName,
                                                          mailAddress == "?" ? "" : mailAddress);
                                Log.WriteLine(LogLevel.Verbose, LogName, "Got entity object from LL for entity Id: {0}", id);
                                UserCache.AddSecurityEntity(securityEntity, false);
                            }
                        }
            }
            else if (currAceUserId == 5)
            {
                // securityEntity stays null, so callers skip entities of this type.
                Log.WriteLine(LogLevel.Verbose, LogName, "Entity Id {0} is of an unknown type", id);
            }
            else
            {
                Log.WriteLine(LogLevel.Verbose, LogName, "Entity Id {0} is a group", id);
                string groupName = LLValueUtil.GetValue(llEntity, "Name");
                string friendlyName = groupName;
                // Inside a project item, groups whose type is not 1 get the item name in front;
                // item "Alpha" and group "Members" give "Alpha Members". ListMembers is still
                // asked for the unprefixed name.
                if (currAceUserId != 1 && itemSubType == LiveLinkType.Project)
                {
                    friendlyName = itemName + " " + friendlyName;
                }
                lock (_lockCacheUsage)
                {
                    securityEntity = UserCache.GetSecurityEntity(id.ToString());
                    if (securityEntity == null)
                    {
                        securityEntity = new Group(id.ToString(), friendlyName, "");
                        // The group is cached before its members are read, so a member list that
                        // leads back to this group finds it in the cache instead of recursing
                        // again. The nested calls re-enter _lockCacheUsage on the same thread,
                        // which lock allows.
                        UserCache.AddSecurityEntity(securityEntity, true);
                        AssignGroupMembers(id, itemSubType, itemName, securityEntity, groupName, currAceUserId);
                    }
                }
            }
            return securityEntity;
        }
        /// <summary>
        /// Lists a group's members by its unprefixed name and type and resolves each one through
        /// GetSecurityEntity, passing the member record so no second server call is made. Users are
        /// always added; groups only when _exportNestedGroups is set. Each added link is also
        /// recorded in UserCache.
        /// </summary>
        private void AssignGroupMembers(int id, LiveLinkType itemSubType, string itemName, SecurityEntity groupEntity, string originalGroupName, int entityType)
        {
            LLValue members = new LLValue();
            int retVal;
            try
            {
                retVal = _llsessionImpers.ListMembers(entityType, originalGroupName, members);
            }
            catch (StopExportException)
            {
                if (IsPauseFromError)
                {
                    Log.WriteLine(LogLevel.Debug, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
                    PauseWhileError();
                }
                else
                {
                    throw;
                }
                return;
            }
            catch (Exception ex)
            {
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed retrieving group members. Group ID: '{0}' Group Name: '{1}'", id, originalGroupName);
                Log.WriteLine(LogLevel.Debug, LogName, "Failed retrieving group members. Group ID: '{0}' Group Name: '{1}'", id, originalGroupName, ex);
                // By this point the group is already in the cache. The rethrown exception ends in
                // GetSecurityEntity's general catch, which returns null.
                throw;
            }
            // A failed listing is only logged, and the group keeps no members.
            if (retVal != LLAPIExp.LAPI_SUCCESS)
            {
                Log.WriteLine(LogLevel.Debug, LogName, "Failed listing members of group '{0}': {1}", originalGroupName,
                              GetErrorMessage(retVal));
                return;
            }
            LLValueEnumeration enumeration = members.enumerateValues();
            while (enumeration.hasMoreElements())
            {
                LLValue curMember = enumeration.nextValue();
                var member = GetSecurityEntity(curMember.toInteger("Id"), itemSubType, itemName, curMember);
                // Members that cannot be resolved, or whose type yields null, are skipped.
                if (member == null)
                    continue;
                // is it a user, or a group?
                if (member is User)
                {
                    Log.WriteLine(LogLevel.Verbose, LogName, "Adding user id {0} to group Id {1}", member.Id, id);
                    ((Group)groupEntity).AddUser((User)member);
                    UserCache.AddGroupMembers(groupEntity.Id, member.Id);
                }
                else if (_exportNestedGroups && member is Group)
                {
                    Log.WriteLine(LogLevel.Verbose, LogName, "Adding group id {0} to group Id {1}", member.Id, id);
                    ((Group)groupEntity).AddGroup((Group)member);
                    UserCache.AddGroupMembers(groupEntity.Id, member.Id);
                }
            }
        }

        /// <summary>
        /// Parses a decimal id and resolves it. TextDocument is passed so the project-only group
        /// renaming does not apply. A non-numeric id makes Int32.Parse throw, and the bare catch
        /// turns that into null; after a paused export stop the method calls itself again.
        /// </summary>
        public SecurityEntity GetEntityDetails(string id)
        {
            try
            {
                return GetSecurityEntity(Int32.Parse(id), LiveLinkType.TextDocument, string.Empty); //item type for 'unknown'
            }
            catch (StopExportException)
            {
                if (IsPauseFromError)
                {
                    Log.WriteLine(LogLevel.Debug, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
                    PauseWhileError();
                }
                else
                {
                    throw;
                }
                // needs reattempt
                return GetEntityDetails(id);
            }
            catch
            {
                return null;
            }
        }

        public AccessControlList GetFolderACL(Folder folder)
        {
            // The hrefs "-7", the email volume root id and "DirectRoots" get an empty list without
            // a rights lookup.
            if (folder.Href == (-7).ToString() || (folder.Href == EmailVolumeRootId.ToString() || folder.Href == "DirectRoots"))
            {
                return new AccessControlList();
            }
            return GetItemACL(folder);
        }


        public Permission[] GetPermissions()
        {
            return LiveLinkPermissions.AllPermissions;
        }

        public Role[] GetRoles()
        {
            return LiveLinkRoles.AllRoles;
        }

        /// <summary>
        /// Returns the Name field of the server record for entityId, or an empty string when the
        /// call reports failure. A general exception gets one more attempt, and if that also throws
        /// the result is an empty string. After a paused export stop the method calls itself again.
        /// </summary>
        private string GetSecurityEntityName(int entityId)
        {
            LLValue entity = new LLValue();
            try
            {
                var retVal = _llsessionImpers.GetUserGroupOrDomainByID(entityId, entity);
                if (retVal != LLAPIExp.LAPI_SUCCESS)
                {
                    return string.Empty;
                }
                return LLValueUtil.GetValue(entity, "Name");
            }
            catch (StopExportException)
            {
                if (IsPauseFromError)
                {
                    Log.WriteLine(LogLevel.Debug, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
                    PauseWhileError();
                }
                else
                {
                    throw;
                }
                return GetSecurityEntityName(entityId);
            }
            catch (Exception ex)
            {
                if (_psi.PausedSignaled)
                    WaitOne();

                // The first failure is reported as "retrying" before the single second attempt
                // below.
                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed getting security entity name, entityId '{0}'. retrying.", entityId.ToString());
                Log.WriteLine(LogLevel.Debug, LogName, "Failed getting security entity name, entityId '{0}'. retrying.", entityId.ToString(), ex);
                try
                {
                    var retVal = _llsessionImpers.GetUserGroupOrDomainByID(entityId, entity);
                    if (retVal != LLAPIExp.LAPI_SUCCESS)
                    {
                        Log.WriteLine(LogLevel.Debug, LogName, "Failed getting user, group or domain by id {0}: {1}", entityId, GetErrorMessage(retVal));
                        return string.Empty;
                    }
                    return LLValueUtil.GetValue(entity, "Name");
                }
                catch (StopExportException)
                {
                    if (IsPauseFromError)
                    {
                        Log.WriteLine(LogLevel.Debug, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
                        PauseWhileError();
                    }
                    else
                    {
                        throw;
                    }
                    return GetSecurityEntityName(entityId);
                }
                catch (Exception retryEx)
                {
                    if (_psi.PausedSignaled)
                        WaitOne();

                    _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed getting security entity name, entityId '{0}'.", entityId.ToString());
                    Log.WriteLine(LogLevel.Debug, LogName, "Failed getting security entity name, entityId '{0}'. Returning string.Empty", entityId.ToString(), retryEx);
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Constant capability answers; none depends on connection state or settings.
        /// </summary>
        public bool SupportFullExport { get { return true; } }
        public bool SupportsRemoteAccess { get { return false; } }
        public bool RequiresAuthentication { get { return false; } }
        public bool RequiresOpenAuthentication { get { return false; } }
        public bool RequiresStaThreadModelExport { get { return false; } }
        public bool SupplyFilters { get { return true; } }
        public bool SupportLiteExport { get { return true; } }
        public bool SupportOrFilteringCondition { get { return true; } }
        public bool SupportsFiltering { get { return false; } }
        public string Name { get { return "LiveLink"; } }
        public string Version { get { return "2.1 API"; } }
        public bool SupportsCounting { get { return false; } }
        public bool SupportsThreads { get { return true; } }
        public bool HasUniqueVersionComments { get { return true; } }
        /// <summary>
        /// attachmentId is an absolute URI whose nodeId and vernum query values select the version.
        /// For example, "...?nodeId=42&amp;vernum=3" fetches version 3 of node 42 into
        /// destinationPath/filename. Returns true once FetchVersion returns without throwing, and
        /// false after any error other than an export stop.
        /// </summary>
        public bool DownloadAttachment(string itemId, string attachmentId, string destinationPath, string filename)
        {
            try
            {
                Log.WriteLine(LogLevel.Debug, LogName, "Trying to download attachment '{0}' for item '{1}' (Id: {2})", attachmentId, filename, itemId);
                var path = Path.Combine(destinationPath, filename);
                var uriVars = GetUriQueryVars(attachmentId);
                uriVars.TryGetValue("nodeId", out var nodeIdStr);
                uriVars.TryGetValue("vernum", out var versionStr);
                // A missing value leaves the string null, and Convert.ToInt32 turns null into 0.
                var nodeId = Convert.ToInt32(nodeIdStr);
                var versionNum = Convert.ToInt32(versionStr);
                FetchVersion(null, 0, nodeId, versionNum, path);
            }
            catch (StopExportException)
            {
                Log.WriteLine(LogLevel.Debug, LogName, "Exporter Stopped while trying to download attachment '{0}' for item '{1}' (Id: {2})", attachmentId, filename, itemId);
                if (IsPauseFromError)
                {
                    Log.WriteLine(LogLevel.Debug, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
                    PauseWhileError();
                }
                else
                {
                    throw;
                }
                // After the pause the whole download is retried through a new call.
                return DownloadAttachment(itemId, attachmentId, destinationPath, filename);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Debug, LogName, "Failed to download attachment '{0}' for item '{1}' (Id: {2})", attachmentId, filename, itemId, ex);
                if (_psi.PausedSignaled)
                    base.WaitOne();

                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed to download attachment '{0}' for item '{1}'. See log for details.", attachmentId, filename);

                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves each attachment under a fresh GUID file name in
        /// destinationBasePath/destinationFolder and stores the path relative to
        /// destinationBasePath in PhysicalPath. A failing attachment is reported and the loop moves
        /// on. The method returns false only when something outside the per-attachment handling
        /// throws.
        /// </summary>
        public bool DownloadAttachments(Item item, string destinationBasePath, string destinationFolder, bool useRealNames)
        {
            try
            {
                foreach (var att in item.Attachments)
                {
                    try
                    {
                        var newName = Guid.NewGuid().ToString();
                        var path = Path.Combine(destinationBasePath, destinationFolder);
                        path = Path.Combine(path, newName);
                        var uriVars = GetUriQueryVars(att.Id);
                        uriVars.TryGetValue("nodeId", out var nodeIdStr);
                        uriVars.TryGetValue("vernum", out var versionStr);
                        var nodeId = Convert.ToInt32(nodeIdStr);
                        var versionNum = Convert.ToInt32(versionStr);
                        FetchVersion(null, 0, nodeId, versionNum, path);
                        // PhysicalPath is set only after FetchVersion returns, so a failed
                        // attachment keeps its previous value.
                        att.PhysicalPath = Path.Combine(destinationFolder, newName);
                    }
                    catch (StopExportException)
                    {
                        if (IsPauseFromError)
                        {
                            Log.WriteLine(LogLevel.Debug, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
                            PauseWhileError();
                        }
                        else
                        {
                            throw;
                        }
                        // The retry uses a new GUID name and sets PhysicalPath only if
                        // DownloadAttachment reports success.
                        var retryName = Guid.NewGuid().ToString();
                        if (DownloadAttachment(Convert.ToString(item.GetPropertyValue(LiveLinkProperties.IdProperty)), att.Id, Path.Combine(destinationBasePath, destinationFolder), retryName))
                            att.PhysicalPath = Path.Combine(destinationFolder, retryName);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Debug, LogName, "Failed to download attachment '{0}' for item '{1}' (Id: {2})", att.Title, item.Name, item.GetPropertyValue(LiveLinkProperties.IdProperty), ex);
                        if (_psi.PausedSignaled)
                            base.WaitOne();

                        _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed to download attachment '{0}' for item '{1}'. See log for details.", att.Title, item.Name);
                    }
                }
            }
            catch (StopExportException)
            {
                // A paused stop at this level falls through to return true.
                if (IsPauseFromError)
                {
                    Log.WriteLine(LogLevel.Debug, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
                    PauseWhileError();
                }
                else
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Debug, LogName, "Failed to download attachments for item '{0}' (Id: {1})", item.Name, item.GetPropertyValue(LiveLinkProperties.IdProperty), ex);
                if (_psi.PausedSignaled)
                    base.WaitOne();

                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed to download attachments for item '{0}' (Id: {1}). See log for details.", item.Name, item.GetPropertyValue(LiveLinkProperties.IdProperty));
                return false;
            }
            return true;
        }

        /// <summary>
        /// uniqueId is an absolute URI. objId is used when nodeId is missing or empty, and a
        /// missing vernum becomes version 0.
        /// </summary>
        public bool DownloadItem(string uniqueId, string destinationPath, string filename)
        {
            try
            {
                var path = Path.Combine(destinationPath, filename);
                var uriVars = GetUriQueryVars(uniqueId);
                uriVars.TryGetValue("nodeId", out var nodeIdStr);
                uriVars.TryGetValue("vernum", out var vernumStr);
                if (string.IsNullOrEmpty(nodeIdStr))
                    uriVars.TryGetValue("objId", out nodeIdStr);

                var nodeId = Convert.ToInt32(nodeIdStr);
                var versionNum = Convert.ToInt32(vernumStr);
                FetchVersion(null, 0, nodeId, versionNum, path);
            }
            catch (StopExportException)
            {
                if (IsPauseFromError)
                {
                    Log.WriteLine(LogLevel.Debug, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
                    PauseWhileError();
                }
                else
                {
                    throw;
                }
                return DownloadItem(uniqueId, destinationPath, filename);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Debug, LogName, "Failed to download Item '{0}' with Name:'{1}'", uniqueId, filename, ex);
                if (_psi.PausedSignaled)
                    base.WaitOne();

                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed to download Item '{0}' with Name:'{1}'. See log for details.", uniqueId, filename);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Downloads one version of an item. Rendition documents go through _dBDownloader by
        /// provider id when one is set; all other items go to FetchVersion with the item's object
        /// and volume ids, and that last call is the only one that fills errorMessage. A missing id
        /// property returns false.
        /// </summary>
        public bool DownloadItem(Folder parent, Item item, string destinationPath, string filename, out string errorMessage)
        {
            errorMessage = String.Empty;
            try
            {
                if (_psi.PausedSignaled)
                    WaitOne();

                var path = Path.Combine(destinationPath, filename);

                var objectIdProp = item.GetPropertyValue(LiveLinkProperties.IdProperty);
                if (objectIdProp == null)
                {
                    var path2 = item.GetPropertyValue(LiveLinkProperties.IdProperty);
                    Log.WriteLine(LogLevel.Debug, LogName, "Failed downloading item due to unknown item Id. Path: '{0}' ParentId: '{1}", item.Path, path2 ?? "<Unknown>");
                    return false;
                }

                var volumeIdProp = item.GetPropertyValue(LiveLinkProperties.VolIdProperty);
                // A missing volume id is passed on as 0.
                var volumeId = 0;
                var objectId = (int)objectIdProp;
                if (volumeIdProp != null)
                {
                    volumeId = (int)volumeIdProp;
                }
                var nodeIdStr = string.Empty;
                // Stays -1 when no version string is found or it cannot be converted.
                var versionNum = -1;
                // Documents take the version from their version-number property; other items take
                // the vernum value from their Href URI.
                if (item is Document)
                {
                    nodeIdStr = item.GetPropertyValue(LiveLinkProperties.VersionNumberProperty).ToString();
                }
                else
                {
                    GetUriQueryVars(item.Href).TryGetValue("vernum", out nodeIdStr);
                }

                try
                {
                    if (!string.IsNullOrEmpty(nodeIdStr))
                        versionNum = Convert.ToInt32(nodeIdStr);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Debug, LogName, "Failed converting document version to number. Value: {0}", nodeIdStr, ex);
                }
                // string.Equals compares ordinally, so the type text must match
                // "RenditionDocument" exactly, case included.
                var isEmailRendition = string.Equals((string)item.GetPropertyValue(LiveLinkProperties.ItemTypeTextProperty), "RenditionDocument");
                if (_dBDownloader != null && isEmailRendition)
                {
                    // The key joins object id and version, with ":r" appended for renditions;
                    // object 123 version 2 gives "123:2:r".
                    var itemVersionKey = isEmailRendition
                        ? objectId.ToString() + ":" + versionNum.ToString() + ":r"
                        : objectId.ToString() + ":" + versionNum.ToString();
                    int providerId;
                    // For a rendition, a missing provider id or a DB download error returns false
                    // without trying FetchVersion.
                    if (_itemVersionToProviderId.TryGetValue(itemVersionKey, out providerId))
                    { 
                        try
                        {
                            _dBDownloader.DownloadItem(providerId, path);
                            return true;
                        }
                        catch (Exception dbDownloadException)
                        {//may occur when Renditions exports are enabled
                            if (isEmailRendition)
                            {
                                Log.WriteLine(LogLevel.Debug, LogName,
                                "#Diagnostic: Failed downloading rendition item {0} version {1} using DB access.", objectId, versionNum, dbDownloadException);
                                return false;
                            }

                            Log.WriteLine(LogLevel.Debug, LogName,
                            "Failed downloading item {0} version {1} using DB access. Trying using LAPI", objectId, versionNum, dbDownloadException);
                            //fallback incase of DBAccess failure
                            return FetchVersion(item, volumeId, objectId, versionNum, path);
                        }
                    }
                    else
                    {
                        if (isEmailRendition)
                        {
                            Log.WriteLine(LogLevel.Debug, LogName,
                            "ProviderId was not found to rendition item {0} version {1}.", objectId, versionNum);
                            return false;
                        }

                        Log.WriteLine(LogLevel.Debug, LogName,
                        "ProviderId was not found to item {0} version {1}.Using LAPI", objectId, versionNum);
                        return FetchVersion(item, volumeId, objectId, versionNum, path);
                    }
                }
                return FetchVersion(item, volumeId, objectId, versionNum, path, out errorMessage);
            }
            catch (StopExportException)
            {
                if (IsPauseFromError)
                {
                    Log.WriteLine(LogLevel.Debug, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
                    PauseWhileError();
                }
                else
                {
                    throw;
                }
                // After the pause the download is retried through a new call with the same
                // arguments.
                return DownloadItem(parent, item, destinationPath, filename, out errorMessage);
            }
            catch (Exception ex)
            {
                var id = item.GetPropertyValue(LiveLinkProperties.IdProperty);
                Log.WriteLine(LogLevel.Debug, LogName, "Failed to download Item '{0}' with Name:'{1}'", id, filename, ex);
                if (_psi.PausedSignaled)
                    base.WaitOne();

                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed to download Item '{0}' with Name:'{1}'. See log for details.", id, filename);
                return false;
            }
            return true;
        }
        private static Dictionary<string, string> GetUriQueryVars(string uri)
        {
            // get query variables from uri (assuming no & are escaped)
            var kvpStrings = new Uri(uri).Query.Split(new[] { '&' });
            var queryVars = new Dictionary<string, string>();
            foreach (var kvpString in kvpStrings)
            {
                // trim the ? at the beginning
                var chunk = kvpString;
                if (chunk.StartsWith("?"))
                    chunk = chunk.Substring(1);
                var splitPair = chunk.Split(new[] { '=' });
                // A part with no '=' makes splitPair[1] throw. Only the text between the first and
                // second '=' is kept as the value.
                queryVars[splitPair[0]] = splitPair[1];
            }
            return queryVars;
        }

        /// <summary>
        /// Overload that discards the error message.
        /// </summary>
        public bool FetchVersion(Item item, int volumeId, int objectId, int versionId, string filePath) => FetchVersion(item, volumeId, objectId, versionId, filePath, out _);
    }

}

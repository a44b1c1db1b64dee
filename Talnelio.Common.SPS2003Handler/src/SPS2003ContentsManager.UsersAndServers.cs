/*
 * Synchronises group membership, adds users to sites and discovers server and virtual-server
 * endpoints, for older site-server deployments. UpdateCrossSiteGroup reads a group's current
 * members through the user/group web service and compares them with the source group. It adds
 * missing users and removes extra ones in batches of 90, updates the group's name, owner and
 * description, then copies server IDs back onto the added users. AddUserToSite and AddSiteUser
 * register users through role membership; AddSiteUser reads the shared GlobalADUserList between
 * SyncIn and SyncOut. GetAdminWebSites and GetVirtualServers read the configuration database, and
 * GetVirtualServers joins its rows with IIS bindings to build access URLs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Web.Services;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.Db;
using Talnelio.Common.Db.SqlOM;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Security;
using Talnelio.Common.SPHandlerBase.WSWrappers;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPWebServicesHelper;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.Common.SPS2003Handler
{
    public partial class SPS2003ContentsManager : SPSContentsManager, ISPS2003ContentsManager
    {
        #region Cross Site Group
        /// <summary>
        /// Makes the site's cross-site group hold exactly the SPUser members of group. With
        /// getExistingGroupById the site group is found by SpsId, so a group renamed at the source
        /// is still found under its old site name. Every web service call below addresses the group
        /// by existingGroup.Name; UpdateGroupInfo then renames it to group.Name.
        /// </summary>
        public override void UpdateCrossSiteGroup(Site site, SPGroup group, bool getExistingGroupById)
        {
            // Starts as every current member keyed by Sid and is pruned until it holds only the
            // members to remove.
            var currentUsersInSite = new Dictionary<string, SPUser>();
            // Starts as every SPUser in the source group keyed by Uid and is pruned until it holds
            // only the users to add.
            var usersToAdd = new Dictionary<string, SPUser>();
            var usersOriginal = new Dictionary<string, SPUser>();
            // Holds the XML of the last web service exchange. It is reset to null once a step
            // succeeds, so the finally block logs a dump only when a step failed.
            string dump = null;
            try
            {
                // These checks throw inside the try, so the catch below wraps them with the group
                // and site names like any other failure.
                if (site == null || group == null)
                {
                    throw new SPS2003HandlerException("Invalid site or group was specified");
                }
                if (site is Area)
                {
                    throw new SPS2003HandlerUserException("Updating Cross Site Group in a Portal Area is not applicable.");
                }
                if (group.Owner == null)
                {
                    throw new SPS2003HandlerException("Invalid Owner of SPGroup");
                }
                LogER("Updating cross-site group '{0}' in Site '{1}'...", group.Name, site.Url);
                SPGroup existingGroup = null;
                if (getExistingGroupById)
                {
                    // Looks the group up by its server ID; when no match is found, the fallback
                    // below uses the caller's group and its name.
                    SPGroupCollection xssGroupCollection = GetCrossSiteGroupsFromSite(site);
                    existingGroup = xssGroupCollection.FindSPGroupBySPId(group.SpsId);
                }
                if (existingGroup == null)
                {
                    existingGroup = group;
                }
                LogWriteLine(LogLevel.Debug, "Reading current user collection");
                LogWriteLine(LogLevel.Debug, "Calling GetUserCollectionFromGroup WebService");
                XmlNode userCollectionXmlNode = _userGroupWs.GetUserCollectionFromGroup(site.Url, existingGroup.Name);
                dump = userCollectionXmlNode.OuterXml;
                var usersDocument = new SPUserCollection();
                // The response's first child is the user container, and each of its children
                // describes one member.
                foreach (XmlNode userNode in userCollectionXmlNode.FirstChild.ChildNodes)
                {
                    var user = SPUser.BuildSPUserFormXml(userNode, GlobalADUserList);
                    usersDocument.Add(user);
                    currentUsersInSite[user.Sid] = user;
                }
                // Null entries are skipped, and entities that are not SPUser are only logged as
                // warnings, so they are neither added nor kept.
                foreach (SecurityEntity securityEntity in group)
                {
                    if (securityEntity != null)
                    {
                        if (securityEntity is SPUser)
                        {
                            usersToAdd[securityEntity.Uid] = securityEntity as SPUser;
                            usersOriginal[securityEntity.Uid] = securityEntity as SPUser;
                        }
                        else
                        {
                            LogERWarning("SecurityEntity type '{0}' is invalid in Cross-Site Group context", securityEntity.GetType().ToString());
                        }
                    }
                }
                //not to add again the existing ones
                foreach (SPUser spUser in usersDocument)
                {
                    // Example: site members {A, B} and source {B, C} leave usersToAdd = {C} here.
                    usersToAdd.Remove(spUser.Sid);
                }
                //not to remove the users from peer group that are still in the source cross site group
                foreach (SecurityEntity user in group)
                {
                    if (user is SPUser || user is ADUser)
                    {
                        // Continuing the example, removing source members leaves
                        // currentUsersInSite = {A}, the only user to remove.
                        currentUsersInSite.Remove(user.Uid);
                    }
                }
                // One document is reused for every batch; each LoadXml replaces its previous
                // content.
                var usersDoc = new XmlDocument();
                StringBuilder sbUsers = new StringBuilder();
                // One-based counter that decides when a batch of 90 is full.
                int i = 1;
                foreach (SPUser userToAdd in usersToAdd.Values)
                {
                    // A user without an SpsId is not yet known to the site, so it is registered
                    // first. If registration fails, the user is left out of the batch but still
                    // counts toward i, so the batch is still sent when i is reached.
                    if (string.IsNullOrEmpty(userToAdd.SpsId))
                    {
                        try
                        {
                            AddUserToSite(site, userToAdd);
                            sbUsers.Append(userToAdd.XmlBrief);
                        }
                        catch (Exception ex)
                        {
                            LogERWarning("Principal '{0}' could not be resolved. Ignoring adding to the Group.", userToAdd.LoginName, ex);
                        }
                    }
                    else
                    {
                        sbUsers.Append(userToAdd.XmlBrief);
                    }
                    // Sends a batch every 90 users and after the last one. Example: 200 users
                    // flush at 90, 180 and 200. The opening tag is prepended at load because the
                    // builder only holds the user entries.
                    if (i % 90 == 0 || i == usersToAdd.Count)
                    {
                        sbUsers.Append("</Users>");
                        usersDoc.LoadXml("<Users>" + sbUsers);
                        XmlNode usersToAddXmlNode = usersDoc.DocumentElement;
                        Log.WriteLine(LogLevel.Debug, "SPS2003Handler", "Adding UserCollection '{0}' to Role '{1}'", usersToAddXmlNode.InnerXml, group.Name);
                        dump = usersToAddXmlNode.OuterXml;
                        LogWriteLine(LogLevel.Debug, "Calling AddUserCollectionToGroupAddUserCollectionToGroup WebService");
                        _userGroupWs.AddUserCollectionToGroup(site.Url, existingGroup.Name, usersToAddXmlNode);
                        LogER("{0}/{1} Users were added to the Group", i, usersToAdd.Count);
                        sbUsers = new StringBuilder();
                    }
                    i++;
                }
                // Removal uses the same batching with a fresh counter and builder; each entry
                // comes from the site's own member XML.
                i = 1;
                sbUsers = new StringBuilder();
                foreach (SPUser userToRemove in currentUsersInSite.Values)
                {
                    sbUsers.Append(userToRemove.XmlBrief);
                    if (i % 90 == 0 || i == currentUsersInSite.Count)
                    {
                        sbUsers.Append("</Users>");
                        usersDoc.LoadXml("<Users>" + sbUsers);
                        XmlNode users = usersDoc.DocumentElement;
                        Log.WriteLine(LogLevel.Debug, "SPS2003Handler", "Removing UserCollection '{0}' from Role '{1}'", users.InnerXml, group.Name);
                        dump = users.OuterXml;
                        LogWriteLine(LogLevel.Debug, "Calling AddUserCollectionToGroupAddUserCollectionToGroup WebService");
                        _userGroupWs.RemoveUserCollectionFromGroup(site.Url, existingGroup.Name, users);
                        sbUsers = new StringBuilder();
                    }
                    i++;
                }

                // The owner kind sent with the update is "group" only when the owner is an
                // SPGroup, otherwise "user".
                string ownerKind = "user";
                if (group.Owner is SPGroup)
                {
                    ownerKind = "group";
                }
                // The caller's group object is changed so that an empty description is sent rather
                // than null.
                if (group.Description == null)
                {
                    group.Description = "";
                }

                // Cleared so that a failure from here on does not dump the last batch XML, which
                // no longer relates to the failing call.
                dump = null;
                LogWriteLine(LogLevel.Debug, "Updating Cross-site Group Info. Name: '{0}', Owner (type {2}): '{1}', Description: {3}", existingGroup.Name, group.Owner.Name, ownerKind, group.Description);
                // Re-reads the site group by its current name and copies its server ID onto the
                // caller's group object.
                var existingXSG = GetCrossSiteGroup(site, existingGroup.Name);
                if (existingXSG != null)
                {
                    group.SpsId = existingXSG.SpsId;
                }
                _userGroupWs.UpdateGroupInfo(site.Url, existingGroup.Name, group.Name, group.Owner.Name, ownerKind, group.Description);
                Log.WriteLine(LogLevel.Debug, "SPS2003Handler", "Updating SpsID for newly created Users by adding to an SPGroup");

                // Backfills SpsId on users that had none before registration. A single user is
                // looked up directly by login name. Several users are matched by Sid against one
                // full read of the site users.
                if (usersToAdd.Count == 1)
                {
                    var usersToAddEnum = usersToAdd.Values.GetEnumerator();
                    usersToAddEnum.MoveNext();
                    var iterUser = usersToAddEnum.Current;

                    if (iterUser != null && string.IsNullOrEmpty(iterUser.SpsId))
                    {
                        var newUser = GetUserByLoginName(site.Url, iterUser.LoginName);
                        iterUser.SpsId = newUser.SpsId;
                    }
                }
                else if (usersToAdd.Count > 0)
                {
                    // The dictionary is only read inside the parallel loop; each match writes only
                    // to that user object's SpsId.
                    Parallel.ForEach(GetUserCollectionFromSite(site, false), delegate (SPUser user)
                    {
                        SPUser userToAdd;
                        if (usersToAdd.TryGetValue(user.Sid, out userToAdd))
                            if (string.IsNullOrEmpty(userToAdd.SpsId))
                                userToAdd.SpsId = user.SpsId;
                    });
                }
                dump = null;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a logged exception naming the group and site, with
                // "<null>" when either was missing.
                throw TalnelioException.CreateAndLog(ExecutionReport, "SPS2003Handler", ex, "Error occurred while updating group '{0}' in site '{1}'",
                                                    group == null ? "<null>" : group.Name, site == null ? "<null>" : site.Url, ex);
            }
            finally
            {
                if (dump != null)
                {
                    Log.WriteLine(LogLevel.Debug, "SPS2003Handler", "Error Dump\r\n{0}", dump);
                }
            }
        }
        #endregion

        #region Users

        /// <summary>
        /// Only WSS sites are handled; for any other site kind the method returns without doing
        /// anything. The user becomes known to the site by being added to a role and then removed
        /// again, leaving a site user entry with no role membership.
        /// </summary>
        public override void AddUserToSite(Site site, SPUser user)
        {
            if (site is WSS)
            {
                SPRole firstRef = null;
                SPRole memberRef = null;
                // Prefers the first Reader role and otherwise the first non-Guest role. Example:
                // roles [Guest, Contributor, Reader] set firstRef to Contributor, then stop at
                // Reader, which is used.
                foreach (SPRole role in site.Roles)
                {
                    if (role.Type != SPRoleType.Guest && firstRef == null)
                        firstRef = role;
                    if (role.Type == SPRoleType.Reader)
                    {
                        memberRef = role;
                        break;
                    }
                }

                firstRef = (memberRef ?? firstRef);

                if (firstRef == null)
                {
                    throw new SPS2003HandlerException("Couldn't find a suitable Role to add the user to");
                }

                // A user already in the chosen role is already known to the site, so nothing is
                // sent.
                if (firstRef.Contains(user))
                {
                    return;
                }

                try
                {
                    // Each UpdateSiteGroup sends the role's current membership: first with the
                    // user, which creates the site user, then without, which takes the role
                    // membership away.
                    firstRef.AddEntity(user);
                    UpdateSiteGroup(site, firstRef, null);
                    firstRef.RemoveEntity(user);
                    UpdateSiteGroup(site, firstRef, null);
                }
                catch
                {
                    // Takes the user back out of the in-memory role before rethrowing, so the role
                    // object does not keep the user after a failure.
                    firstRef.RemoveEntity(user);
                    throw;
                }
            }
        }

        /// <summary>
        /// Resolves userName to a directory entity, adds it to roleName on the site, re-reads the
        /// site users and returns the matching SPUser.
        /// </summary>
        protected override SPUser AddSiteUser(Site site, string userName, string roleName)
        {
            try
            {
                IADSecurityEntity newUser;
                Log.WriteLine(LogLevel.Info, "SPS2003Handler", "Adding User '{0}' as '{1}' to Site '{2}'", userName, roleName, site.Url);
                Log.WriteLine(LogLevel.Info, "SPS2003Handler-SafeLog", "Adding User to Site");
                // Fills the shared directory list once, only when it exists, is still empty,
                // directory reading is enabled and at least one domain is configured.
                if (GlobalADUserList != null && GlobalADUserList.Count == 0 && NetworkConfig.ReadADUsersAndGroups && NetworkConfig.DomainsToRead.Count > 0)
                {
                    //fill ADUserList
                    var domainList = new List<string>(NetworkConfig.DomainsToRead.Count);
                    domainList.AddRange(NetworkConfig.DomainsToRead.Select(tdi => tdi.DomainName));
                    GlobalADUserList.AddRange(ADServices.GetUsersOfDomains(
                                                NetworkConfig.SPS2003ClusterAddress, domainList.ToArray(), NetworkConfig.ActiveDirectoryCredential));
                }
                // Maps each entity by lower-cased display name and account name, so userName can
                // match either one. Later entities overwrite earlier ones with the same key.
                Dictionary<string, IADSecurityEntity> usersByNameForNotCached = new Dictionary<string, IADSecurityEntity>(StringComparer.OrdinalIgnoreCase);
                if (GlobalADUserList != null)
                {
                    try
                    {
                        // SyncIn and SyncOut bracket the enumeration of the shared list; finally
                        // makes SyncOut run even if an entry cast throws.
                        GlobalADUserList.SyncIn();

                        foreach (DictionaryEntry entry in GlobalADUserList)
                        {
                            IADSecurityEntity secEnt = (IADSecurityEntity)entry.Value;
                            usersByNameForNotCached[secEnt.DisplayName.ToLower()] = secEnt;
                            usersByNameForNotCached[secEnt.Name.ToLower()] = secEnt;
                        }
                    }
                    finally
                    {
                        GlobalADUserList.SyncOut();
                    }
                }
                // When no entity matches, or the match is not an ADUser (for example a group), a
                // bare ADUser is built from userName with empty third and fourth arguments, so the
                // role add uses the raw login name.
                if (!usersByNameForNotCached.TryGetValue(userName, out newUser) || !(newUser is ADUser))
                {
                    Log.WriteLine("SPS2003Handler-SafeLog", "No domain user with specified name was found to add to Site Users\r\nPossible problem was getting UserList form the Domain Controller");
                    Log.WriteLine("SPS2003Handler", "No domain user with Name: '{0}' was found to add to Site Users\r\nPossible problem was getting user list form the Domain Controllers", userName);
                    Log.WriteLine("SPS2003Handler", "Trying to add the user just with his LoginName");
                    newUser = new ADUser(userName, userName, "", "");
                }
                if (string.IsNullOrEmpty(newUser.Name))
                {
                    throw new SPS2003HandlerException("Invalid User Name");
                }
                // The display name falls back to the account name when it is empty.
                var displayName = newUser.DisplayName;
                if (string.IsNullOrEmpty(displayName))
                {
                    displayName = newUser.Name;
                }
                AddUserToRole(site.Url, roleName, displayName, newUser.Name, newUser.Email);
                Log.WriteLine(LogLevel.Info, "SPS2003Handler-SafeLog", "Succeeded to add User to Site Users");
                Log.WriteLine(LogLevel.Info, "SPS2003Handler", "Succeeded to add User '{0}' as '{1}' to Site '{2}'", userName, roleName, site.Url);
                // Drops this site's cached user list before re-reading it, so the newly added user
                // is included.
                SiteUsersCache.Remove(site.Url);
                site.SiteUsers = GetUserCollectionFromSite(site, false);
                // When the entity has a Sid, the result comes only from the Sid match and may be
                // null. The login-name match and the not-found exception apply only when the Sid
                // is empty.
                if (!string.IsNullOrEmpty(newUser.Sid))
                {
                    return site.SiteUsers.AsParallel().FirstOrDefault(siteUser => String.Compare(siteUser.Sid, newUser.Sid, true) == 0);
                }
                SPUser finalUser = site.SiteUsers.AsParallel().FirstOrDefault(siteUser => String.Compare(siteUser.LoginName, newUser.Name, true) == 0);
                if (finalUser != null)
                    return finalUser;
                throw new SPS2003HandlerException("After adding User '{0}' to site '{1}' still was not found", newUser.Name, site.Url);

            }
            catch (Exception ex)
            {
                Log.WriteLine("SPS2003Handler-SafeLog", "FAILED to add User to Site Users list");
                // Any failure is wrapped with the user, role and site in the message.
                throw TalnelioException.CreateAndLog("SPS2003Handler", ex, "FAILED to add User '{0}' as '{1}' to Site '{2}'\r\n{3}", userName, roleName, site.Url, ex);
            }

        }

        #endregion

        #region Protected Methods
        #region Admin Web Sites

        /// <summary>
        /// Returns the configured central admin URLs when the list is non-empty and its first entry
        /// is a valid URL; only that first entry is checked. Otherwise reads the server rows of the
        /// configuration database reached through ip.
        /// </summary>
        protected override List<string> GetAdminWebSites(IPAddress ip)
        {
            LogWriteLine("Try to get Admin WebSites for '{0}'", ip.ToString());
            LogWriteLine(LogLevel.Debug, "Current cached Admin sites in netConfig: '{0}'", NetworkConfig.CentralAdminWebSites.Count);
            if (NetworkConfig.CentralAdminWebSites.Count > 0 && NetworkValidation.IsValidUrl(NetworkConfig.CentralAdminWebSites[0]))
            {
                return NetworkConfig.CentralAdminWebSites;
            }
            Log.WriteLine(LogLevel.Info, "SPS2003Handler", "Trying to get Admin WebSite form {0}", ip.ToString());
            SqlDbBoundary sdb = SQLDbUtils.GetConfigDbBoundary(ip);
            LogWriteLine(LogLevel.Debug, "Calling 'getServers' stored procedure");
            var dbCmd = new System.Data.SqlClient.SqlCommand("proc_getServers");
            dbCmd.CommandType = CommandType.StoredProcedure;
            DataTable dtServers = sdb.Query(ref dbCmd).Tables[0];
            var returnValue = new List<string>();
            if (dtServers != null && dtServers.Rows.Count > 0)
            {
                LogWriteLine(LogLevel.Debug, "Found '{0}' Servers", dtServers.Rows.Count);
                foreach (DataRow dataRow1 in dtServers.Rows)
                {
                    string serverName = dataRow1["Name"].ToString();
                    string serverProperties = dataRow1["Properties"].ToString();
                    var doc = new XmlDocument();
                    try
                    {
                        // Properties of five characters or fewer are skipped without parsing.
                        if (serverProperties.Length > 5)
                        {
                            doc.LoadXml(serverProperties);
                            XmlNode adminPortNode = doc.SelectSingleNode("/properties/miscellaneous/property[@name = 'adminport']/@value");
                            // Servers without an admin port property are skipped.
                            if (adminPortNode == null)
                            {
                                continue;
                            }
                            string adminPort = adminPortNode.Value;
                            int adminPortInt = 0;
                            // A non-numeric port skips the server, while an empty value leaves the
                            // port at 0.
                            if (!string.IsNullOrEmpty(adminPort) && !int.TryParse(adminPort, out adminPortInt))
                            {
                                continue;
                            }
                            XmlNode adminPortUsesSslNode = doc.SelectSingleNode("/properties/miscellaneous/property[@name = 'adminportusesssl']/@value");
                            string scheme = Uri.UriSchemeHttp;
                            if (adminPortUsesSslNode != null)
                            {
                                string adminPortUsesSsl = adminPortUsesSslNode.Value;
                                // The scheme becomes https only when the SSL property converts to
                                // true.
                                if (!string.IsNullOrEmpty(adminPortUsesSsl) && (bool)Utils.Convert(adminPortUsesSsl, typeof(bool)))
                                {
                                    scheme = Uri.UriSchemeHttps;
                                }
                            }
                            // Example: server SRV1 with admin port 1234 and no SSL property gives
                            // an http URL for host SRV1 on port 1234.
                            var adminWebSite = new UriBuilder(scheme, serverName, adminPortInt);
                            string adminWebSiteUrl = adminWebSite.ToString();
                            Log.WriteLine(LogLevel.Info, "SPS2003Handler", "Admin WebSite URL is: {0}", adminWebSiteUrl);
                            // Every server found overwrites this cache entry for the IP, so the
                            // last one found stays.
                            IP2AdminWebSiteCache[ip.ToString()] = adminWebSiteUrl;
                            // URLs are de-duplicated case-insensitively.
                            if (!returnValue.Exists(ws => String.Compare(ws, adminWebSiteUrl, true) == 0))
                            {
                                returnValue.Add(adminWebSiteUrl);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failing row is logged at debug level and scanning continues with the
                        // next row.
                        Log.WriteLine(LogLevel.Debug, "SPS2003Handler", "Exception in scanning for Central Admin WebSite", e);
                    }
                }
            }
            // Finding no usable server is reported as a user-facing error.
            if (returnValue.Count <= 0)
            {
                throw new SPS2003HandlerUserException("FAILED to get URL of Central Administration WebSite from '{0}'", ip.ToString());
            }
            return returnValue;
        }

        #endregion
        #region VirtualServer

        /// <summary>
        /// Builds a map from lower-cased access URL to VirtualServer for each configured virtual
        /// server found in IIS, and records each one in VirtualServersCache by ID.
        /// </summary>
        protected override Dictionary<string, VirtualServer> GetVirtualServers()
        {
            // An empty cluster host throws below, and the outer catch wraps it like any other
            // failure.
            string clusterAddress = WebUtils.GetHostNameFormFullPath(NetworkConfig.SPS2003ClusterAddress);
            var ip = IISServerIP;
            LogER("Reading the list of Virtual Server from '{0}'", clusterAddress);
            try
            {
                var virtualServers = new Dictionary<string, VirtualServer>();
                if (string.IsNullOrEmpty(clusterAddress))
                {
                    throw new NullReferenceException("SPS2003ClusterAddress");
                }
                // IIS web servers are keyed by metabase path, which the lookup below builds as "/"
                // plus the location. The second map lists IIS locations per virtual server ID.
                var webServers = WebUtils.GetIIsWebServers(ip);
                var vsToIisLoc = WebUtils.GetVirtualServerLocationInIIS(ip);
                Log.WriteLine(LogLevel.Debug, "SPS2003Handler", "VirtualServer ID to IIS Location Map\r\n{0}", Utils.ShowHash(vsToIisLoc));
                SqlDbBoundary sdb = SQLDbUtils.GetConfigDbBoundary(ip);
                var blockedFileExts = new List<string>();
                try
                {
                    // Blocked extensions come from the first Globals row only and are lower-cased.
                    // Any failure here aborts the whole method through both catch blocks.
                    DbSchemaTable tableGlobals = sdb.DbSchema["Globals"];
                    DbSchemaColumn propertiesColumn = tableGlobals["Properties"];
                    var selStat = new SqlSelectStatement(propertiesColumn, tableGlobals);
                    DataTable dtGlobal = sdb.Query(selStat).Tables[0];
                    if (dtGlobal == null)
                    {
                        throw new NullReferenceException("table");
                    }
                    if (dtGlobal.Rows.Count <= 0)
                    {
                        throw new SPS2003HandlerException("Globals table is Empty");
                    }
                    if (dtGlobal.Rows.Count > 1)
                    {
                        Log.WriteLine(LogLevel.Info, "SPS2003Handler", "!!!Found more Global Setting in DB. Reading just the first");
                        if (ExecutionReport != null)
                            ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "!!!Found more Global Setting in DB. Reading just the first");
                    }
                    string globalSerProperties = dtGlobal.Rows[0][propertiesColumn.ColumnName].ToString();
                    var globalDoc = new XmlDocument();
                    globalDoc.LoadXml(globalSerProperties);
                    XmlNodeList nodeList = globalDoc.SelectNodes("/properties/blockedFileTypes/blockedFileType");
                    if (nodeList != null)
                        blockedFileExts.AddRange(nodeList.OfType<XmlNode>().Select(n => n.InnerText.ToLower()));
                }
                catch (Exception e)
                {
                    throw TalnelioException.CreateAndLog(ExecutionReport, "SPS2003Handler", e, "Failed to get Blocked File Extensions");
                }
                LogWriteLine(LogLevel.Debug, "Calling 'getVirtualServers' stored procedure");
                var dbCmd = new System.Data.SqlClient.SqlCommand("proc_getVirtualServers");
                dbCmd.CommandType = CommandType.StoredProcedure;
                DataTable dtVirtualServers
                    = sdb.Query(ref dbCmd).Tables[0];
                if (dtVirtualServers != null && dtVirtualServers.Rows.Count > 0)
                {
                    // The cache is created on first use and never cleared here; entries are
                    // overwritten by ID.
                    if (VirtualServersCache == null)
                        VirtualServersCache = new Dictionary<Guid, VirtualServer>();
                    LogWriteLine(LogLevel.Info, "Found {0} Virtual Server(s) in Server '{1}'", dtVirtualServers.Rows.Count, clusterAddress);
                    foreach (DataRow databaseRow in dtVirtualServers.Rows)
                    {
                        string virtualServerId = databaseRow["VirtualServerId"].ToString();
                        string virtualServerName = databaseRow["Name"].ToString();
                        string virtualServerProperties = databaseRow["Properties"].ToString();
                        try
                        {
                            List<string> iisLocations;
                            // An ID with no IIS mapping leaves iisLocations null, and the row is
                            // then reported as not found in IIS.
                            vsToIisLoc.TryGetValue(virtualServerId, out iisLocations);
                            IIsWebServer foundWebSrv = null;
                            if (iisLocations != null && iisLocations.Count > 0)
                            {
                                // The first mapped location present among the IIS web servers
                                // wins.
                                foreach (string iisLoc in iisLocations)
                                {
                                    if (webServers.TryGetValue("/" + iisLoc, out foundWebSrv))
                                        break;
                                }
                            }
                            if (foundWebSrv != null)
                            {
                                // A virtual server with no binding reachable for the cluster
                                // address and SSL setting is skipped without a warning.
                                var binding = foundWebSrv.GetFirstAccessibleBinding(clusterAddress, NetworkConfig.UseSSL);
                                if (binding == null) { continue; }
                                // The host is the binding's host header if set, else the
                                // reverse-DNS name of its IP. The cluster address is used when it
                                // is among that IP's aliases, and the raw IP when DNS fails. With
                                // neither header nor IP the cluster address stays.
                                string testAccessHostName = clusterAddress;
                                if (binding.HostHeaderName.Length > 0)
                                {
                                    testAccessHostName = binding.HostHeaderName;
                                }
                                else if (binding.IPAddress.Length > 0)
                                {
                                    try
                                    {
                                        LogWriteLine(LogLevel.Debug, "Trying to resolve IP address '{0}' to host name", binding.IPAddress);
                                        IPHostEntry ipHostEntry = Dns.GetHostEntry(binding.IPAddress);
                                        //if ipHostEntry is null exception occurs
                                        testAccessHostName = ipHostEntry.HostName.Length > 0 ? ipHostEntry.HostName : binding.IPAddress;
                                        if (ipHostEntry.Aliases.Any(alias => string.Compare(alias, clusterAddress, StringComparison.InvariantCultureIgnoreCase) == 0))
                                        {
                                            testAccessHostName = clusterAddress;
                                        }
                                        LogWriteLine(LogLevel.Debug, "Host Name is: '{0}' ", testAccessHostName);
                                    }
                                    catch
                                    {
                                        testAccessHostName = binding.IPAddress;
                                    }
                                }
                                string hostPort = String.Format(":{0}", binding.TCPPort);
                                if (binding.Secure && binding.TCPPort == "443") hostPort = "";
                                if (!binding.Secure && binding.TCPPort == "80") hostPort = "";
                                var fullTestAccessUrl = string.Format(binding.Secure ? "https://{0}{1}" : "http://{0}{1}", testAccessHostName, hostPort);
                                Log.WriteLine(LogLevel.Debug, "SPS2003Handler", "Virtual Server - ServerId:'{0}' - Url:'{1}' - Name:'{2}'", virtualServerId, fullTestAccessUrl, virtualServerName);
                                // An ID that is not a valid GUID throws here and is caught per row
                                // at the end of the loop.
                                var virtualServer = new VirtualServer(new Guid(virtualServerId), fullTestAccessUrl, foundWebSrv.ServerComment);

                                // The same list instance is assigned to every virtual server.
                                virtualServer.BlockedFileExtensions = blockedFileExts;

                                var doc = new XmlDocument();
                                try
                                {
                                    doc.LoadXml(virtualServerProperties);
                                    XmlNodeList inclusionNodes = doc.SelectNodes("/properties/filter/inclusions/inclusion");
                                    virtualServer.IncludedPaths = new Prefix[inclusionNodes.Count];
                                    int inclusionIndex = 0;
                                    foreach (XmlNode inclusionNode in inclusionNodes)
                                    {
                                        string prefixName;
                                        if (inclusionNode.InnerText.Contains("/*") || inclusionNode.InnerText.Contains("."))
                                        {
                                            prefixName = inclusionNode.InnerText.Replace("/*", "");
                                            virtualServer.IncludedPaths[inclusionIndex] = new Prefix { Name = prefixName, PrefixType = PrefixType.WildcardInclusion };
                                        }
                                        else
                                        {
                                            prefixName = inclusionNode.InnerText;
                                            virtualServer.IncludedPaths[inclusionIndex] = new Prefix { Name = prefixName, PrefixType = PrefixType.ExplicitInclusion };
                                        }
                                        inclusionIndex++;
                                    }
                                    // Runs inside the same try, so a failure here or in the size
                                    // parse is only a warning; the virtual server is still added
                                    // without the later values.
                                    virtualServer.SiteCount = GetSiteCountInVirtualServer(virtualServer);
                                    XmlNode maxFilePostSizeNode = doc.SelectSingleNode("/properties/miscellaneous/property[@name='max-file-post-size']/@value");
                                    if (maxFilePostSizeNode != null && !string.IsNullOrEmpty(maxFilePostSizeNode.InnerText))
                                    {
                                        // The setting is in megabytes: 50 becomes 52,428,800
                                        // bytes.
                                        virtualServer.MaxFilePostSize = long.Parse(maxFilePostSizeNode.InnerText) * 1024L * 1024L;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogERWarning("Error occurred on reading some properties of Virtual Server '{0} ({1})'", virtualServer.Name, virtualServer.Url, ex);
                                }
                                //Check authentication modes
                                virtualServer.IsBasic = foundWebSrv.IsOnlyBasic();
                                // A server with only Basic authentication and no configured user
                                // name is flagged broken but still returned.
                                if (foundWebSrv.IsOnlyBasic() && NetworkConfig.SpsServerCredentials.UserName == "")
                                {
                                    virtualServer.IsBroken = true;
                                    LogERWarning("The virtual server '{0}' has only Basic Authentication enabled on it, to connect to it press Back and specify a valid username and password", foundWebSrv.ServerComment);
                                }
                                // Virtual servers resolving to the same lower-cased URL overwrite
                                // each other in the result.
                                virtualServers[fullTestAccessUrl.ToLower()] = virtualServer;
                                VirtualServersCache[virtualServer.Id] = virtualServer;
                            }
                            else
                            {
                                LogERWarning("Virtual Server with Name: '{0}' could not be found in IIS WebServer list", virtualServerName);
                            }
                        }
                        catch (Exception e)
                        {
                            // A failing row is logged as a warning and skipped, and the remaining
                            // rows are still read.
                            LogERWarning("Error occurred during reading of Virtual Server with Name: '{0}'", virtualServerName, e);
                        }
                    }
                }
                return virtualServers;
            }
            catch (Exception e)
            {
                // Any other failure is wrapped with the cluster host name.
                throw TalnelioException.CreateAndLog("SPS2003Handler", e, "Error Getting VirtualServer from computer '{0}'", clusterAddress);
            }
        }

        #endregion

        #endregion
    }
}

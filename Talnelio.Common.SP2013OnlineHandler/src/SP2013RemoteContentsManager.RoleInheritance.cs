/*
 * Breaks permission inheritance on SharePoint sites, lists and items through the client object
 * model. It also rewrites a site's role definitions from an XML description, reconciles a site's
 * cross-site groups with a desired set, and updates one group's title, description and owner. Each
 * public method opens its own authenticated client context for the site URL, queues changes and
 * sends them with ExecuteQueryWithIncrementalRetry. The break methods skip scopes that already
 * have unique assignments and record every scope they do break in the shared _inheritanceBroken
 * collection as a pipe-separated key. The two private helpers batch EnsureUser calls in groups of
 * 100 so large user sets resolve in few round trips.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Publishing;
using Microsoft.SharePoint.Client.Taxonomy;
using Microsoft.SharePoint.Client.Utilities;
using Talnelio.Common;
using Talnelio.Common.LinkResolver;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.SP2013Online.Utils;
using System.Configuration;
using ListItem = Microsoft.SharePoint.Client.ListItem;

namespace Talnelio.Common.SP2013OnlineHandler
{
    public partial class SP2013RemoteContentsManager : SPSContentsManager
    {
        /// <summary>
        /// Breaks inheritance on one list item only when it still inherits; false as the second
        /// BreakRoleInheritance argument means unique assignments below the item are not cleared.
        /// Returns true whether it broke inheritance or found it already broken, and any failure is
        /// logged and rethrown.
        /// </summary>
        public bool BreakListItemRoleInheritance(string siteUrl, Guid listId, int itemId, bool copyRoleAssignments)
        {
            try
            {
                ClientContext spClientContext = Admin.GetAuthenticatedClientContext(siteUrl);
                ListItem item = spClientContext.Web.Lists.GetById(listId).GetItemById(itemId);
                // Only the two properties read below are fetched, in one round trip, before
                // deciding whether to break.
                spClientContext.Load(item, li => li.HasUniqueRoleAssignments, li => li.DisplayName);
                spClientContext.ExecuteQueryWithIncrementalRetry();
                if (item == null)
                {
                    throw new System.NullReferenceException(
                        string.Format("Item '{0}' in List '{1}' in Web '{2}'", itemId, listId, siteUrl));
                }
                if (!item.HasUniqueRoleAssignments)
                {
                    item.BreakRoleInheritance(copyRoleAssignments, false);
                    spClientContext.ExecuteQueryWithIncrementalRetry();
                    // The key format is site|list|item; the list and site methods use site|list|
                    // and site||, so the scope level shows in which parts are empty.
                    _inheritanceBroken.Add(siteUrl + "|" + listId + "|" + itemId);
                }
                else
                {
                   LogWriteLine("Not breaking inheritance for item {0}. Already broken.", item.DisplayName);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWriteLine("Failed to break Role Inheritance for Item '{0}' in List '{1}' in Site '{2}'", itemId, listId, siteUrl, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the Id of the list item behind the file that ClientContextHandler.GetFile finds.
        /// Unlike the other methods this uses plain ExecuteQuery, so a throttled request is not
        /// retried here.
        /// </summary>
        public int GetFileItemId(string siteUrl, string url)
        {
            ClientContext clientContext = Admin.GetAuthenticatedClientContext(siteUrl);
            Web web = clientContext.Web;
            Microsoft.SharePoint.Client.File file = ClientContextHandler.GetFile(siteUrl, url, web);

            //Load List Item in File
            clientContext.Load(file, f => f.ListItemAllFields);
            clientContext.ExecuteQuery();

            return file.ListItemAllFields.Id;
        }

        /// <summary>
        /// Follows the same check-then-break pattern as the list and item methods, but the break is
        /// delegated to DERemoteUtilityInternal.BreakSiteInheritance with copyRoleAssignments
        /// passed through. The recorded key is the site URL followed by two pipes.
        /// </summary>
        public bool BreakSiteRoleInheritance(string siteUrl, bool copyRoleAssignments)
        {
            try
            {
                LogWriteLine("START BreakSiteRoleInheritance\r\nSite URL: {0}", siteUrl);
                ClientContext spClientContext = Admin.GetAuthenticatedClientContext(siteUrl);
                Web spWeb = spClientContext.Web;
                spClientContext.Load(spWeb, web => web.HasUniqueRoleAssignments);
                spClientContext.ExecuteQueryWithIncrementalRetry();

                if (!spWeb.HasUniqueRoleAssignments)
                {
                     DERemoteUtilityInternal.BreakSiteInheritance(siteUrl, true, copyRoleAssignments);
                     _inheritanceBroken.Add(siteUrl + "||");
                }
                else
                {
                   LogWriteLine("Not breaking inheritance for site {0}. Already broken.", siteUrl);
                }
                LogWriteLine("END BreakSiteRoleInheritance\r\nSite URL: {0}", siteUrl);
                return true;
            }
            catch (Exception ex)
            {
                LogWriteLine("Failed to break Role Inheritance for Site '{0}'", siteUrl, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Resolves each id in newRoleUserId to a login name through userListWs and queues
        /// EnsureUser for it; ids with no mapping or an empty one are skipped. Each EnsureUser sits
        /// in its own ExceptionHandlingScope with an empty catch, so a user the server cannot
        /// resolve does not fail the whole batch. Principals are added to the result before the
        /// query runs, so they are only loaded after the next execute.
        /// </summary>
        private static List<Principal> GetSIteUserWs(Web spWeb, ClientRuntimeContext context, Dictionary<string, string> userListWs, IEnumerable<string> newRoleUserId)
        {
            var rolesPrincipals = new List<Principal>();
            var count = 0;
            foreach (var item in newRoleUserId)
            {
                var scopewsRoles = new ExceptionHandlingScope(context);

                try
                {
                    string wsUserId;
                    userListWs.TryGetValue(item, out wsUserId);
                    if (!string.IsNullOrEmpty(wsUserId))
                    {

                        using (scopewsRoles.StartScope())
                        {
                            using (scopewsRoles.StartTry())
                            {
                                var wsUser = spWeb.EnsureUser(wsUserId);
                                context.Load(wsUser);
                                rolesPrincipals.Add(wsUser);
                                ++count;

                            }

                            using (scopewsRoles.StartCatch())
                            {
                            }
                        }
                    }
                }
                catch
                {
                    // Only exceptions raised on the client while queuing land here. Server-side
                    // EnsureUser failures are absorbed by the scope's catch when the batch
                    // executes.
                    LogWriteLine("Cannot find user in the site with id{0}", item);
                }

                // Sends the batch once 100 ensures are queued. Example: 250 mapped ids execute at
                // the 100th and the 200th, and the last 50 are sent after the loop. This execute
                // is outside the try, so a failed batch propagates to the caller.
                if (count == 100)
                {
                    context.ExecuteQueryWithIncrementalRetry();
                    count = 0;
                }

            }
            // Flushes the remainder; it is skipped when the last batch ran at exactly 100 and left
            // count at zero.
            if (rolesPrincipals.Count > 0 && count != 0)
            {
                context.ExecuteQueryWithIncrementalRetry();
            }

            return rolesPrincipals;
        }

        /// <summary>
        /// Builds principals from site user list items. An item with a SipAddress is ensured by
        /// that address; otherwise its Id is looked up in newRoleUserId and resolved through
        /// userListWs as in GetSIteUserWs. Uses the same per-user exception scopes and batches of
        /// 100.
        /// </summary>
        private static List<Principal> GetSiteUsersAndGroups(Web spWeb, ClientRuntimeContext context, IEnumerable<ListItem> userListItems, Dictionary<string, string> userListWs, List<string> newRoleUserId)
        {
            var count = 0;
            var newRolesUsers = new List<Principal>();
            foreach (var item in userListItems)
            {
                var scopenewRoles = new ExceptionHandlingScope(context);

                string sipAddress = item["SipAddress"] as string;
                // The item Id as text is the key for both newRoleUserId and userListWs.
                var id = item.Id.ToString();
                // New users and ADD Roles
                if (!string.IsNullOrEmpty(sipAddress))
                {
                    // With OptionFixInvalidACLEntries on, a user whose SipAddress differs from
                    // EMail (compared ignoring case) is left out entirely instead of being ensured
                    // by the SIP address.
                    if (Options.OptionFixInvalidACLEntries && string.Compare(sipAddress, item["EMail"] as string, true) != 0)
                    {
                        continue;
                    }

                    using (scopenewRoles.StartScope())
                    {
                        using (scopenewRoles.StartTry())
                        {
                            var user = spWeb.EnsureUser(sipAddress);
                            context.Load(user);
                            newRolesUsers.Add(user);
                            count++;
                        }
                        using (scopenewRoles.StartCatch())
                        {
                           
                        }
                    }
                }
                else
                {
                    // New users from WsUserList and ADD Roles
                    // 2013OL User in WsUserList shouldnt have SipAddress property
                    if (newRoleUserId.Contains(id))
                    {
                        // Only ids listed in newRoleUserId reach here. Contains on the List is a
                        // linear scan for every item, so the cost grows with both collections.
                        try
                        {
                            string wsUserId;
                            userListWs.TryGetValue(id, out wsUserId);
                            if (!string.IsNullOrEmpty(wsUserId))
                            {

                                using (scopenewRoles.StartScope())
                                {
                                    using (scopenewRoles.StartTry())
                                    {   //try to Ensure WsUser
                                        var wsUser = spWeb.EnsureUser(wsUserId);
                                        context.Load(wsUser);
                                        newRolesUsers.Add(wsUser);
                                        count++;

                                    }

                                    using (scopenewRoles.StartCatch())
                                    {
                                    }
                                }
                            }
                        }
                        catch
                        {
                            LogWriteLine("Cannot find user in the site with id {0}", id);
                        }
                    }
                }


                // Uses the same 100-ensure batching as GetSIteUserWs; skipped items and items
                // without a mapping do not advance count.
                if (count == 100)
                {
                    context.ExecuteQueryWithIncrementalRetry();
                    count = 0;
                }
            }
            if (newRolesUsers.Count > 0 && count != 0)
            {
                context.ExecuteQueryWithIncrementalRetry();
            }
            return newRolesUsers;
        }

      

        /// <summary>
        /// Breaks a list's inheritance only if it still inherits, leaving unique assignments on its
        /// items in place, and records site|list| in _inheritanceBroken.
        /// </summary>
        public bool BreakListRoleInheritance(string siteUrl, Guid listId, bool copyRoleAssignments)
        {
            
            try
            {
                LogWriteLine("START BreakListRoleInheritance\r\nSite URL: {0}\r\nlistID: {1}", siteUrl, listId);
                ClientContext spClientContext = Admin.GetAuthenticatedClientContext(siteUrl);
                List spList = spClientContext.Web.Lists.GetById(listId);
                spClientContext.Load(spList, list => list.HasUniqueRoleAssignments, list => list.Title);
                spClientContext.ExecuteQueryWithIncrementalRetry();

                if (spList == null)
                {
                    throw new System.NullReferenceException(
                        string.Format("List '{0}' in Web '{1}'", listId, siteUrl));
                }

                if (!spList.HasUniqueRoleAssignments)
                {
                    spList.BreakRoleInheritance(copyRoleAssignments, false);
                    spClientContext.ExecuteQueryWithIncrementalRetry();
                    _inheritanceBroken.Add(siteUrl + "|" + listId + "|");
                }
                else
                {
                   LogWriteLine("Not breaking inheritance for list {0}. Already broken.", spList.Title);
                }
                LogWriteLine("END BreakListRoleInheritance\r\nSite URL {0}\r\nlistID: {1}", siteUrl, listId);
                return true;
            }
            catch (Exception ex)
            {
                LogWriteLine("Failed to break Role Inheritance for in List '{0}' in Site '{1}'", listId, siteUrl, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Makes the web's role definitions match newRolesXml. Definitions whose Id is absent from
        /// the XML are deleted, matching ones get a new name, description and permissions, and
        /// leftover XML entries are created. Each phase is committed in its own round trip, in the
        /// order delete, update, add, and a phase with nothing to do sends no request.
        /// </summary>
        public void SetSiteRoles(string siteUrl, string newRolesXml, bool isRootSite)
        {

            try
            {
                ClientContext spClientContext = Admin.GetAuthenticatedClientContext(siteUrl);
                Microsoft.SharePoint.Client.Web spWeb = spClientContext.Web;

                // RoleDefinitions are loaded here so the comparison loop can enumerate them
                // without another query.
                spClientContext.Load(spWeb,
                                web => web.HasUniqueRoleAssignments, web => web.RoleDefinitions);

                spClientContext.ExecuteQueryWithIncrementalRetry();

                XmlDocument rolesDom = new XmlDocument();
                rolesDom.LoadXml(newRolesXml);
                Dictionary<int, XmlNode> newRoles = new Dictionary<int, XmlNode>();
                List<XmlNode> addRoles = new List<XmlNode>();
                // Every child node needs an integer ID attribute; otherwise parsing throws before
                // anything on the site changes. The first node with a given positive ID becomes an
                // update target, and repeats or IDs of zero or below are created as new
                // definitions. Example: IDs 3, 5, 5, 0 give update targets 3 and 5 plus two
                // additions, the second 5 and the 0.
                foreach (XmlNode node in (rolesDom.DocumentElement.ChildNodes))
                {
                    int id = int.Parse(node.Attributes["ID"].Value);
                    if (!newRoles.ContainsKey(id) && id > 0)
                        newRoles.Add(id, node);
                    else
                        addRoles.Add(node);
                }

                // BreakSiteInheritance is called only when the web still inherits its assignments
                // and is not the root site.
                if (!spWeb.HasUniqueRoleAssignments && !isRootSite)
                {
                     // Passes true in the position that BreakSiteRoleInheritance fills from
                     // copyRoleAssignments, so current assignments are copied when the web gets
                     // its own scope.
                     DERemoteUtilityInternal.BreakSiteInheritance(siteUrl, true, true);
                }

                List<RoleDefinition> removeRoles = new List<RoleDefinition>();
                List<RoleDefinition> existingRoles = new List<RoleDefinition>();

                LogWriteLine("reviewing existing role definitions");
                foreach (
                    RoleDefinition roleDefinitionObject in
                        spWeb.RoleDefinitions)
                {
                    // Anything on the site without a matching XML ID is scheduled for deletion;
                    // the rest are updated below.
                    if (!newRoles.ContainsKey(roleDefinitionObject.Id))
                        removeRoles.Add(roleDefinitionObject);
                    else
                        existingRoles.Add(roleDefinitionObject);
                }

                LogWriteLine("Committing removal of role definitions");
                foreach (RoleDefinition removeRole in removeRoles)
                {
                    removeRole.DeleteObject();
                }
                if (removeRoles.Count > 0)
                    spClientContext.ExecuteQueryWithIncrementalRetry();

                LogWriteLine("Committing update of role definitions");
                foreach (RoleDefinition updateRole in existingRoles)
                {
                    var roleXML = newRoles[updateRole.Id];
                    string description = roleXML.Attributes["Description"].Value;
                    string name = roleXML.Attributes["Name"].Value;
                    string permissionValue = roleXML.Attributes["BasePermissions"].Value;
                    List<PermissionKind> pkList = new List<PermissionKind>();
                    ulong permissionNumValue;
                    // A BasePermissions value that is not an unsigned 64-bit decimal number leaves
                    // pkList empty, so the definition is saved with no permissions set.
                    if (ulong.TryParse(permissionValue, out permissionNumValue))
                    {
                        pkList = DERemoteUtilityInternal.GetPermissionsFromMask(permissionNumValue);
                    }
                    BasePermissions bp = new BasePermissions();
                    pkList.ForEach(p => bp.Set(p));

                    updateRole.Description = description;
                    updateRole.Name = name;
                    updateRole.BasePermissions = bp;
                    updateRole.Update();
                }
                if (existingRoles.Count > 0)
                    spClientContext.ExecuteQueryWithIncrementalRetry();

                LogWriteLine("Committing addition of role definitions");
                // New definitions get their mask from ConvertPermissionMaskToBasePermissions on
                // the raw string, unlike the update path, which parses the string here first.
                foreach (XmlNode addRole in addRoles)
                {
                    string description = addRole.Attributes["Description"].Value;
                    string name = addRole.Attributes["Name"].Value;
                    BasePermissions bp = DERemoteUtilityInternal.ConvertPermissionMaskToBasePermissions(
                        addRole.Attributes["BasePermissions"].Value);

                    RoleDefinitionCreationInformation roleDefinitionInformation = new RoleDefinitionCreationInformation();
                    roleDefinitionInformation.Description = description;
                    roleDefinitionInformation.Name = name;
                    roleDefinitionInformation.BasePermissions = bp;
                    spWeb.RoleDefinitions.Add(roleDefinitionInformation);
                }
                
                if (addRoles.Count > 0)
                    spClientContext.ExecuteQueryWithIncrementalRetry();
            }
            catch (Exception ex)
            {
                LogWriteLine("Failed to set site permission levels - {0}.", siteUrl, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reconciles the site's cross-site groups with site.CrossSiteGroups. Desired groups are
        /// matched to existing ones by Uid, or by name when their Uid is null or a GUID. Unmatched
        /// desired groups are created, matched ones are updated, and existing groups that no
        /// desired group refers to are removed, in that order: remove, create, update.
        /// </summary>
        internal void SetCrossSiteGroupCollectionInSite(Talnelio.Common.SPS2003Handler.Site site)
        {

            Dictionary<string, SPGroup> oldUidGroups = new Dictionary<string, SPGroup>();
            List<SPGroup> newGroups = new List<SPGroup>();
            Dictionary<string, SPGroup> existingUidGroups = new Dictionary<string, SPGroup>();
            Dictionary<string, SPGroup> siteGroupsByName = new Dictionary<string, SPGroup>();
           

            LogER("Setting and updating SiteGroup Collection for site '{0}'", site.Url);
            try
            {
                LogWriteLine(LogLevel.Warn, "Retrieving current Groups form site: {0}", site.Url);
                SPGroupCollection siteGroups = GetCrossSiteGroupsFromSite(site);
                foreach (SPGroup group in siteGroups)
                {
                    // Add throws on a repeated name, so two site groups sharing a name abort the
                    // whole reconciliation.
                    siteGroupsByName.Add(group.Name, group);
                }
                LogWriteLine(LogLevel.Warn, "Found {0} groups in site.", siteGroups.Count);
                foreach (SPGroup group in site.CrossSiteGroups)
                {
                    SPGroup curGroup;
                    // A null or GUID Uid marks a group not yet tied to a site group, so it is
                    // matched by name instead.
                    if (group.Uid == null || Utils.IsGuid(group.Uid))
                    {

                        if (!siteGroupsByName.TryGetValue(group.Name, out curGroup))
                        {

                            newGroups.Add(group);
                            continue;
                        }
                        // Copying the site group's Uid onto the desired group matters later: the
                        // deletion pass compares Uids, so this keeps the matched site group from
                        // being removed.
                        group.Uid = curGroup.Uid;
                        existingUidGroups.Add(group.Uid, group);
                    }
                    else
                    {
                        // A non-GUID Uid is taken as an existing site group id; duplicate Uids
                        // among desired groups make Add throw.
                        existingUidGroups.Add(group.Uid, group);
                    }
                }

                // Collect current site groups by their Uid
                foreach (SPGroup group in siteGroups)
                {
                    oldUidGroups.Add(group.Uid, group);
                }
                // Calc current site groups which need to be deleted
                foreach (SPGroup group in site.CrossSiteGroups)
                {
                    if (group.Uid == null)
                        continue;
                    // Example: the site has Readers (Uid 7) and Old (Uid 9); the desired set has
                    // Readers with a GUID Uid and Editors, which is not on the site. Readers takes
                    // Uid 7 and is updated, Editors is created, and Old stays in this dictionary
                    // and is removed.
                    if (oldUidGroups.ContainsKey(group.Uid))
                        oldUidGroups.Remove(group.Uid);
                }

                // Sort new group by its owner: 1) User, 2) Group.
                newGroups.Sort(new GroupComaprer());

                //Delete old groups
                LogWriteLine(LogLevel.Warn, "Removing Cross-Site Groups form site");
                // A failure in any of the three passes is logged and rethrown, and changes from
                // earlier passes stay applied.
                foreach (SPGroup oldGroup in oldUidGroups.Values)
                {
                    RemoveCrossSiteGroup(site, oldGroup.Name, oldGroup.Uid);
                }

                //Create new groups 
                LogWriteLine(LogLevel.Warn, "Creating new Cross-Site Groups in site");
                foreach (SPGroup group in newGroups)
                {
                    CreateCrossSiteGroup(site, group);
                }

                //Update Existing groups
                LogWriteLine(LogLevel.Warn, "Updating (old) Cross-Site Groups in site");
                foreach (SPGroup group in existingUidGroups.Values)
                {
                    UpdateCrossSiteGroup(site, group);
                }
            }
            catch (Exception ex)
            {
                LogERError("Failed to set Cross-Site Group Collection in Site '{0}'", site.Url, ex);
                throw;
            }
        }

   

        /// <summary>
        /// Removes anything shaped like a tag: a &lt; with an optional /, then a letter, up to the
        /// next &gt;. Example: '&lt;b&gt;Team&lt;/b&gt; site' becomes 'Team site', while 'a &lt; b'
        /// is kept because no letter follows the &lt;.
        /// </summary>
        private static string StripHtmlTags(string html)
        {
            System.Text.RegularExpressions.Regex objRegEx = new System.Text.RegularExpressions.Regex("</?[a-zA-Z][a-z0A-Z-9]*[^<>]*>", System.Text.RegularExpressions.RegexOptions.Multiline);
            return objRegEx.Replace(html, string.Empty);
        }
        /// <summary>
        /// Updates a site group's title, description and owner from the request. When a description
        /// is given, it is also copied unstripped into the Notes field of the user information list
        /// item whose Id equals the group id. Any failure is logged with the group id and rethrown.
        /// </summary>
        public void UpdateGroupData(UpdateGroupDataRequest req)
        {
            string siteUrl = req.SiteUrl;
            int groupId = req.GroupId;
            string newName = req.NewName;
            string newDesciption = req.NewDesciption;
            string ownerType = req.OwnerType;
            int newOwnerId = req.NewOwnerId;
            string newOwnerLoginName = req.NewOwnerLoginName;

            try
            {
                LogWriteLine("Updating group data. Site: '{0} - GroupId: '{1}' ", siteUrl, groupId);
                ClientContext spClientContext = Admin.GetAuthenticatedClientContext(siteUrl);
                Web spWeb = spClientContext.Web;

                Group spGroup = spWeb.SiteGroups.GetById(groupId);

                // The group, the site's group collection and the user information list are loaded
                // in one round trip.
                spClientContext.Load(spWeb, webSite => webSite.SiteGroups, webSite => webSite.SiteUserInfoList);
                spClientContext.Load(spGroup);
                spClientContext.ExecuteQueryWithIncrementalRetry();

                GroupCollection siteGroups = spWeb.SiteGroups;

                if (spGroup == null)
                {
                    throw new SPS2003HandlerException("Group with id {0} was not found", groupId);
                }
                LogWriteLine("Found group: {0}", spGroup.Title);

                spGroup.Title = newName;
                // The group's own description gets the text with tags stripped; a null
                // newDesciption makes the regex throw before any change is sent.
                spGroup.Description = StripHtmlTags(newDesciption);

                // The owner type is matched ignoring case, and any value other than user or group
                // leaves the current owner unchanged.
                if (string.Compare(ownerType, "user", true, CultureInfo.InvariantCulture) == 0)
                {
                    // EnsureUser is only queued here; it resolves in the same execute that saves
                    // the group.
                    User spUser = spWeb.EnsureUser(newOwnerLoginName);
                    spGroup.Owner = spUser;
                }
                else if (string.Compare(ownerType, "group", true, CultureInfo.InvariantCulture) == 0)
                {
                    Group spNewOwner = siteGroups.GetById(newOwnerId);
                    spGroup.Owner = spNewOwner;
                }

                spGroup.Update();

                // One round trip commits the title, description, owner and any ensured user
                // together.
                spClientContext.ExecuteQueryWithIncrementalRetry();

                if (!string.IsNullOrEmpty(newDesciption))
                {
                    ListItem item = spWeb.SiteUserInfoList.GetItemById(groupId);
                    if (item == null)
                    {
                        LogWriteLine("Did not find group list item in user information list.");
                    }
                    else
                    {
                        // Notes receives the original text with any markup, unlike the group's
                        // Description above.
                        item["Notes"] = newDesciption;
                        item.Update();
                        spClientContext.ExecuteQueryWithIncrementalRetry();
                    }
                }



            }
            catch (Exception ex)
            {
                LogWriteLine("Failed to update group information. Group id: {0}", groupId, ex);
                throw ex;
            }
        }

    }
}

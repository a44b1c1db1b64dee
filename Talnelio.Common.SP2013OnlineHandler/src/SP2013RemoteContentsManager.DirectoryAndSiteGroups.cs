/*
 * Reads directory users and groups into a shared synchronized collection, and applies
 * authorization settings to SharePoint sites through the client object model. There are two
 * reading paths: a chunked read from directory domains and a single read from the Office 365
 * directory service. Each runs on an unawaited task, and the collection's SetActiveDirectory is
 * called in a finally block once a path ends. The authorization part merges role definitions into
 * a site and keeps the web's associated-group properties in step. It also records a group in the
 * created-groups property, and the group calls run on a ThreadHelper worker whose exception is
 * rethrown wrapped in SPRemoteHandlerException.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.Threading;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;
using Talnelio.SP2013Online.Utils;
using ADGroup = Talnelio.Common.Security.ADGroup;
using ADUser = Talnelio.Common.Security.ADUser;
using Exception = System.Exception;
using SecurityEntity = Talnelio.O365ActiveDirectory.ServiceAndDataContract.SecurityEntity;
using Site = Talnelio.Common.SPS2003Handler.Site;
using SiteGroup = Talnelio.Common.SPS2003Handler.Security.SPGroup;
using SSC = Microsoft.SharePoint.Client;
using Utils = Talnelio.Common.Utils;

namespace Talnelio.Common.SP2013OnlineHandler
{
    public partial class SP2013RemoteContentsManager : SPSContentsManager, ISPRemoteContentsManager
    {
        #region Methods used for Talnelio.Deploy.Server

        /// <summary>
        /// Export ActiveDirectory users and groups using SharePoint Web Services
        /// </summary>
        /// <param name="globalUsers">List of objects, which define users and groups in AD and in site collections</param>
        protected void GetActiveDirectoryDomainMemberOnSharePoint(ADSecurityEntityCollectionSync globalUsers)
        {
            // The read runs on a task nobody waits for, so this method returns at once; whether it
            // succeeded is seen only through the log, the execution report and the finally call
            // below.
            Task.Factory.StartNew(() =>
            {
                // Domains to read, whether disabled users are skipped and the cache expiry all
                // come from NetworkConfig.
                var request = new GetADEntitiesRequest
                {
                    DomainsToRead = NetworkConfig.DomainsToRead,
                    DisregardDisabledUsers = NetworkConfig.DoNotReadDisabledUsers,
                    CacheExpiryTime = NetworkConfig.CacheExpiryTime
                };
                try
                {
                    LogER("Reading users and groups of selected target domains...");
                    var allEntries = new List<ADEntity>();
                    // The first call starts the read; when FetchCompleted is false the remaining
                    // entries are pulled with GetNextChunk until it turns true.
                    var res = this.GetActiveDirectoryMember(request);

                    var entries = res.ADEntities;
                    // An empty but unfinished first reply waits five seconds before polling
                    // starts, while empty later chunks wait only 50 ms.
                    if (entries != null && entries.Count > 0)
                        allEntries.AddRange(entries);
                    else if (res.FetchCompleted == false)
                        System.Threading.Thread.Sleep(5000);
                    // Status messages of the first reply are passed on even when empty; inside the
                    // loop they are passed only when there are some.
                    UpdateADReadStatus(res.ADStatusMessages);
                    while (res.FetchCompleted == false)
                    {
                        res = GetNextChunk();
                        entries = res.ADEntities;
                        if (entries != null && entries.Count > 0)
                            allEntries.AddRange(entries);
                        else if (res.FetchCompleted == false)
                        {
                            // Skipping to the next poll here also skips the status update for this
                            // empty chunk.
                            System.Threading.Thread.Sleep(50);
                            continue;
                        }

                        // A last chunk with no entries but FetchCompleted true still reaches this
                        // point, so its status messages are reported.
                        if (res.ADStatusMessages != null && res.ADStatusMessages.Count > 0)
                            UpdateADReadStatus(res.ADStatusMessages);
                    }

                    Log.WriteLine(LogLevel.Info, "ADServices", "Successfully read '{0}' users from target domain(s).", allEntries.Count);
                    int count = 0;
                    // The PLINQ query is lazy: the conversion and the counting happen only when
                    // AddRange enumerates it, on several threads, hence Interlocked; the resulting
                    // order is not that of allEntries.
                    var seqGeneratedUsers = allEntries.AsParallel().Select(ent =>
                    {
                        Interlocked.Increment(ref count);
                        IADSecurityEntity iAdEntity;
                        if (ent.IsGroup)
                        {
                            // Display name is passed before login name here; the other reading
                            // path below passes login name first and adds a trailing true.
                            iAdEntity = new ADGroup(ent.DisplayName, ent.LoginName, ent.Description, ent.Sid, ent.Email);
                        }
                        else
                        {
                            iAdEntity = new ADUser(ent.DisplayName, ent.LoginName, ent.Sid, ent.Email);
                        }
                        return iAdEntity;
                    });

                    // Enumerating the query happens here, so count holds its final value only
                    // after this line.
                    globalUsers.AddRange(seqGeneratedUsers, true);
                    LogER("Total read ActiveDirectory users and groups is {0}", count);
                }
                catch (Exception ex)
                {
                    // Errors are logged and reported, not rethrown, and the finally block still
                    // runs.
                    Log.WriteLine("SPRemoteHandler", ex.Message, ex);
                    if (this.ExecutionReport != null)
                        this.ExecutionReport.AddEntry(ExecutionReportEntryType.Error, ex.Message);
                }
                finally
                {
                    // Runs whether the read succeeded or failed, so the collection is marked in
                    // every outcome of this path.
                    globalUsers.SetActiveDirectory();
                }
            });
        }

        #endregion Methods used for Talnelio.Deploy.Server

        #region Methods used for Deploy.Cmd

        /// <summary>
        /// Export ActiveDirectory users and groups using SharePoint Web Services.
        /// Implemented for SharePoint Server only.
        /// </summary>
        /// <param name="globalUsers">List of objects, which define users and groups in AD and in site collections</param>
        protected override void GetActiveDirectoryDomainMember(ADSecurityEntityCollectionSync globalUsers)
        {
            // With reading switched off nothing is started and SetActiveDirectory is not called by
            // this method.
            if (Options.OptionReadFromAD == ReadADSecurityEnum.None)
            {
                return;
            }

            Task.Factory.StartNew(() =>
            {
                // A separator containing "//" selects the chunked domain read; any other separator
                // goes to the Office 365 service read.
                if (NetworkConfig.DomainNameSeparator.Contains(@"//"))
                {
                    // SPSServerIsADDomainMember is compared with true, so a null value counts as
                    // not a member; at least one domain must be configured.
                    if (NetworkConfig.ReadADUsersAndGroups && NetworkConfig.SPSServerIsADDomainMember == true &&
                        NetworkConfig.DomainsToRead != null && NetworkConfig.DomainsToRead.Count > 0)
                    {
                        // That method starts its own task and marks the collection itself, so
                        // returning here avoids a second SetActiveDirectory call.
                        GetActiveDirectoryDomainMemberOnSharePoint(globalUsers);
                        return;
                    }

                    // When the domain read can't run, the collection is still marked, with nothing
                    // added.
                    globalUsers.SetActiveDirectory();
                    return;
                }

                // Runs synchronously inside this task, which is what keeps it off the caller's
                // thread.
                this.GetADusersAndExport(globalUsers);
            });
        }

        /// <summary>
        /// Reads the Office 365 directory entities in one service call, converts them to ADGroup or
        /// ADUser objects and adds them to the collection. Failures are logged and reported rather
        /// than thrown, and the collection is marked in the finally block.
        /// </summary>
        protected override void GetADusersAndExport(ADSecurityEntityCollectionSync globalUsers)
        {
            List<string> filesToDelete = new List<string>();
            try
            {
                bool exportCompleted = false;

                // Only the first virtual server's URL is used; an empty VirtualServers list throws
                // here and ends in the catch below with the collection still marked.
                var request = new GetActiveDirectoryMemberRequest
                {
                    Username = NetworkConfig.SpsServerCredentials.UserName,
                    Password = NetworkConfig.SpsServerCredentials.Password,
                    SrcDomain = NetworkConfig.SpsServerCredentials.Domain,
                    SiteUrl = NetworkConfig.VirtualServers[0].Url,
                    DisregardDisabledUsers = Options.OptionDisregardDisabledUsers
                };

                LogER("Reading users and groups of target SharePoint server/domain.");
                List<ADEntity> adEntities = new List<ADEntity>();
                // The body sets exportCompleted, so one service call is made per run.
                while (!exportCompleted)
                {
                    adEntities.AddRange(this.GetActiveDirectoryMemberFromRemoteService(request));
                    exportCompleted = true;
                    LogER("Successfully read '{0}' users and groups of target SharePoint server/domain.", adEntities.Count);
                }
                Log.WriteLine(LogLevel.Info, "ADServices", "Successfully read '{0}' users from target domain.", adEntities.Count);
                if (this.ExecutionReport != null && filesToDelete != null)
                {
                    foreach (var deleteFile in filesToDelete)
                    {
                        this.ExecutionReport.AddEntry(ExecutionReportEntryType.Error, deleteFile);
                    }
                }

                // ConvertAll is eager and sequential, unlike the PLINQ conversion in the domain
                // read; for groups the login name comes first here.
                var seqGeneratedUsers = adEntities.ConvertAll(ent =>
                {
                    IADSecurityEntity iAdEntity;
                    if (ent.IsGroup)
                    {
                        iAdEntity = new ADGroup(ent.LoginName, ent.DisplayName, ent.Description, ent.Sid, ent.Email, true);
                    }
                    else
                    {
                        iAdEntity = new ADUser(ent.DisplayName, ent.LoginName, ent.Sid, ent.Email, true);
                    }
                    return iAdEntity;
                });

                globalUsers.AddRange(seqGeneratedUsers.ToArray(), true);
                LogER("Total read users and groups of target SharePoint server/domain is '{0}' .", seqGeneratedUsers.Count);
            }
            catch (Exception ex)
            {
                Log.WriteLine("SPRemoteHandler", ex.Message, ex);
                if (this.ExecutionReport != null)
                    this.ExecutionReport.AddEntry(ExecutionReportEntryType.Error, ex.Message);
            }
            finally
            {
                globalUsers.SetActiveDirectory();
            }
        }

        /// <summary>
        /// Asks the Office 365 directory service for the entities of the site's domain and maps
        /// each SecurityEntity to an ADEntity. An empty reply gives a warning and an empty list.
        /// Any exception is logged and rethrown as SPRemoteHandlerException with the original as
        /// inner exception.
        /// </summary>
        private List<ADEntity> GetActiveDirectoryMemberFromRemoteService(GetActiveDirectoryMemberRequest request)
        {
            List<ADEntity> result = new List<ADEntity>();

            try
            {
                // The domain URL is derived from the site URL the caller put in the request.
                var domainUrl = Utils.GetDomainUrl(request.SiteUrl);

                List<SecurityEntity> securityEntities = Talnelio.Common.ServiceClientManager.O365ADServiceClient.ReadFromService(x => x.GetEntities(domainUrl), true).ToList();

                if (securityEntities == null || securityEntities.Count == 0)
                {
                    LogERWarning("Failed to read users from Office 365. Please make sure that Microsoft Online Services Module tool installed correctly.");
                }
                else
                {

                    // ADEntity takes Sid, Email, Name, DisplayName, Description and IsGroup in
                    // that order; Name is the service's login name field.
                    var adEntities = securityEntities.Select(item => new ADEntity(item.Sid, item.Email, item.Name, item.DisplayName, item.Description, item.IsGroup));
                    result.AddRange(adEntities);
                }

            }
            catch (Exception ex)
            {
                SPSContentsManagerBase.LogWriteLine("Failed to retrieve the list of User Accounts from AD '.\r\nPlease verify that the service is running.", ex);
                // Callers such as GetADusersAndExport catch this and turn it into a report entry.
                throw new SPRemoteHandlerException(ex, ex.Message);
            }

            return result;
        }

        #endregion Methods used for Deploy.Cmd

        #region Methods to set authorization settings

        /// <summary>
        /// Applies the source site's role definitions to the target in two phases. First the whole
        /// set is sent as XML through SetSiteRoles, and a failure there is only logged. Then
        /// definitions are reconciled one by one by SpsId: target-only ones are removed, new ones
        /// added, matching ones renamed or updated. A failure in the second phase outside the
        /// per-definition updates is logged and rethrown.
        /// </summary>
        public void UpdateRoleDefinitionsInSite(Site site)
        {
            // Updating root web RoleDefinitions
            try
            {
                var xmlFullRoleDefinitions = new XmlDocument();
                // Each definition's XML becomes a child of one Roles root; ImportNode is needed
                // because a node created by another XmlDocument can't be appended directly.
                xmlFullRoleDefinitions.LoadXml("<Roles/>");
                bool isSiteRoot = site.IsRootSite;
                foreach (var roleDef in site.RoleDefinitions)
                {
                    var roleXml = new XmlDocument();
                    roleXml.LoadXml(roleDef.Xml);
                    xmlFullRoleDefinitions.DocumentElement.AppendChild(xmlFullRoleDefinitions.ImportNode(roleXml.DocumentElement, true));
                }
                // Whether the site is the root site is passed along with the XML.
                SetSiteRoles(site.Url, xmlFullRoleDefinitions.OuterXml, isSiteRoot);
            }
            catch (Exception ex)
            {
                SPSContentsManagerBase.LogWriteLine("Failed to update role definitions in site: {0}", site.Url, ex);
            }

            // Updating subwebs RoleDefinitions
            try
            {
                // SpsId zero or below marks a definition not yet on the target; positive ids point
                // at existing target definitions, and a repeated positive id makes Dictionary.Add
                // throw and ends this phase.
                List<Talnelio.Common.SPS2003Handler.Security.SPRoleDefinition> newDefs = new List<Talnelio.Common.SPS2003Handler.Security.SPRoleDefinition>();
                Dictionary<int, Talnelio.Common.SPS2003Handler.Security.SPRoleDefinition> existingDefs = new Dictionary<int, Talnelio.Common.SPS2003Handler.Security.SPRoleDefinition>();
                LogER("Setting and updating SiteGroup Collection for site '{0}'", site.Url);
                SPSContentsManagerBase.LogWriteLine(LogLevel.Debug, "Retrieving current Roles form site");
                var targetSiteRoleDefinitions = this.SharePointApiHandler.GetRoleDefinitionsForSite(site);

                foreach (var roleDef in site.RoleDefinitions)
                {
                    if (roleDef.SpsId <= 0)
                        newDefs.Add(roleDef);
                    else
                        existingDefs.Add(roleDef.SpsId, roleDef);
                }

                // Keyed by SpsId, so two target definitions with the same id would throw here.
                var targetSiteRoleDefinitionsDictionary = targetSiteRoleDefinitions.ToDictionary(roleDef => roleDef.SpsId);

                // After removing every id the source knows, only target definitions with no source
                // counterpart remain. For example, target ids {1,2,3} against source ids {1,2,0}
                // leave {3}, and the id-0 definition is created below.
                foreach (var roleDef in site.RoleDefinitions)
                {
                    if (roleDef.SpsId > 0)
                    {
                        targetSiteRoleDefinitionsDictionary.Remove(roleDef.SpsId);
                    }
                }

                SPSContentsManagerBase.LogWriteLine(LogLevel.Debug, "Removing RoleDefinitions from site");
                foreach (var roleDef in targetSiteRoleDefinitionsDictionary.Values)
                {
                    // Editor, Guest and read-only definitions are kept even when the source lacks
                    // them; the others are removed by name.
                    if (roleDef.Type != SPRoleType.Editor &&
                        roleDef.Type != SPRoleType.Guest && roleDef.Readonly == false)
                        this.SharePointApiHandler.RemoveRoleDefinition(site, roleDef.Name);
                }

                SPSContentsManagerBase.LogWriteLine(LogLevel.Debug, "Creating new RoleDefinitions in site");
                foreach (var newDef in newDefs)
                {
                    // Names are cut to their first 64 characters; the source object itself is
                    // changed, so later readers of site.RoleDefinitions see the short name.
                    if (newDef.Name.Length > 64)
                        newDef.Name = newDef.Name.Substring(0, 64);
                    this.SharePointApiHandler.AddRoleDef(site, newDef);
                }

                SPSContentsManagerBase.LogWriteLine(LogLevel.Debug, "Updating (old) Roles in site");
                // Guest definitions are not updated; for the others the matching target definition
                // is found by a linear scan, and the last match wins.
                foreach (var existingDef in existingDefs.Values)
                {
                    if (existingDef.Type != SPRoleType.Guest)
                    {
                        Talnelio.Common.SPS2003Handler.Security.SPRoleDefinition storedDef = null;
                        foreach (var targetSiteRoleDefinition in targetSiteRoleDefinitions)
                        {
                            if (targetSiteRoleDefinition.SpsId == existingDef.SpsId)
                                storedDef = targetSiteRoleDefinition;
                        }

                        try
                        {
                            if (storedDef != null)
                            {
                                // The definition is given the name it currently has on the target,
                                // and the source name travels separately as targetTitle; after
                                // this call the source object holds the target's name.
                                string targetTitle = existingDef.Name;
                                existingDef.Name = storedDef.Name;
                                this.SharePointApiHandler.UpdateRoleDefinition(site, existingDef, targetTitle);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed update only warns, so the remaining definitions are still
                            // processed.
                            LogERWarning("Failed to update role definition '{0}'", existingDef.Name, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SPSContentsManagerBase.LogWriteLine("Failed to update RoleDefinition collection in the Site '{0}'", site.Url, ex);
                // Rethrown after logging, so callers see the original exception with its stack.
                throw;
            }
        }

        /// <summary>
        /// Creates the list through the URL-based overload, which signals failure with Guid.Empty,
        /// then reads the list back; errors while reading it back are wrapped in
        /// SPS2003HandlerException.
        /// </summary>
        public override SPList CreateListFromListTemplate(Site parentSite, string title, string templateName)
        {
            var listId = CreateListFromListTemplate(parentSite.Url, title, templateName);
            if (listId == Guid.Empty)
                throw new SPS2003HandlerException("Failed to create list from list template.");
            try
            {
                return GetList(parentSite, listId);
            }
            catch (Exception ex)
            {
                throw new SPS2003HandlerException(ex, "Failed get list back from SharePoint");
            }
        }

        /// <summary>
        /// Set currently installed group as the associate group
        /// </summary>
        /// <param name="site">The site in which to set the association</param>
        /// <exception cref="SPRemoteHandlerException"></exception>
        public override void SetSiteGroupAssociation(Site site, SiteGroup group, int groupAssociation)
        {
            try
            {
                // SpsId is a string parsed to int here, so a non-numeric id throws
                // FormatException, which the catch below wraps; the delegate is handed the site
                // URL, group id and association type.
                ThreadHelper worker = new ThreadHelper(new SetSiteGroupAssociationDelegate(ConcreteSetSiteGroupAssociation), site.Url, int.Parse(group.SpsId), groupAssociation);
                worker.Start();
                worker.WaitForThread();
                worker.ThrowException();
            }
            catch (Exception ex)
            {
                SPSContentsManagerBase.LogWriteLine("Failed to set group '{0}' as '{1}' in site '{2}'", group.SpsId, groupAssociation, site.Url, ex);
                throw new SPRemoteHandlerException(ex, ex.Message);
            }
        }

        /// <summary>
        /// Makes the group the web's associated member, owner or visitor group, then keeps
        /// vti_associategroups in step. The id of the group that held the role before is read
        /// first. That id is removed from the list when it differs from the new group, and the new
        /// group's id is added if missing. The list is written back only when its text changed.
        /// </summary>
        private static void ConcreteSetSiteGroupAssociation(string siteUrl, int groupId, int groupAssociation)
        {
            ClientContext ctx = Admin.GetAuthenticatedClientContext(siteUrl);
            SSC.Web web = ctx.Web;
            // The web's groups and properties are loaded in the same batch as the group, so one
            // round trip fetches everything used below.
            ctx.Load(web, webSite => webSite.SiteGroups, webSite => webSite.AllProperties);

            var group = web.SiteGroups.GetById(groupId);
            ctx.Load(group);
            ctx.ExecuteQueryWithIncrementalRetry();

            SPSContentsManagerBase.LogWriteLine(LogLevel.Debug, "Getting group with id '{0}'", groupId);
            if (group == null)
            {
                SPSContentsManagerBase.LogWriteLine(LogLevel.Debug, "Group id '{0}' returned NULL", groupId);
                throw new SPS2003HandlerException("Group id '{0}' returned NULL", groupId);
            }
            SPSContentsManagerBase.LogWriteLine(LogLevel.Debug, "Succeed to get group '{0}' with id '{1}'", group.Title, group.Id);

            PropertyValues vals = web.AllProperties;
            bool bSetPropertyVals = false;
            // Stays 0 when the association type matches none of the three branches or when the
            // stored property is missing or not a number.
            int iAssociatedGroupId = 0;

            if (groupAssociation == SPWebGroupType.Member)
            {
                // Read before the association changes, so this holds the id of the group that had
                // the role until now.
                if (vals.FieldValues.TryGetValue("vti_associatemembergroup", out object objAssociatedGroupId) && objAssociatedGroupId != null)
                {
                    int.TryParse(objAssociatedGroupId.ToString(), out iAssociatedGroupId);
                }

                // The assignment and group update are only queued; they are sent together with
                // web.Update below.
                web.AssociatedMemberGroup = group;
                web.AssociatedMemberGroup.Update();
                bSetPropertyVals = true;
            }
            else if (groupAssociation == SPWebGroupType.Owner)
            {
                if (vals.FieldValues.TryGetValue("vti_associateownergroup", out object objAssociatedGroupId) && objAssociatedGroupId != null)
                {
                    int.TryParse(objAssociatedGroupId.ToString(), out iAssociatedGroupId);
                }

                web.AssociatedOwnerGroup = group;
                web.AssociatedOwnerGroup.Update();
                bSetPropertyVals = true;
            }
            else if (groupAssociation == SPWebGroupType.Visitor)
            {
                if (vals.FieldValues.TryGetValue("vti_associatevisitorgroup", out object objAssociatedGroupId) && objAssociatedGroupId != null)
                {
                    int.TryParse(objAssociatedGroupId.ToString(), out iAssociatedGroupId);
                }

                web.AssociatedVisitorGroup = group;
                web.AssociatedVisitorGroup.Update();
                bSetPropertyVals = true;
            }

            if (bSetPropertyVals)
            {
                web.Update();
                if (vals.FieldValues.Keys.Contains("vti_associatemembergroup"))
                    ctx.Load(vals);

                ctx.ExecuteQueryWithIncrementalRetry();
            }

            // A missing key is seeded with an empty string so the indexer read below works and
            // yields an empty list.
            if (vals.FieldValues.ContainsKey("vti_associategroups") == false)
                vals.FieldValues.Add("vti_associategroups", string.Empty);

            object objAssociatedGroups = vals["vti_associategroups"];
            string strAssociateGrps = objAssociatedGroups == null ? String.Empty : objAssociatedGroups.ToString();

            var assocGrps = new List<int>();
            // Pieces that are not whole numbers, such as the empty pieces from "3;;5;", are
            // skipped, so that text gives [3, 5].
            foreach (string strId in strAssociateGrps.Split(StringSplits.SemiColon))
            {
                int id;
                if (int.TryParse(strId, out id))
                    assocGrps.Add(id);
            }

            // The previous holder is removed only when it is a different group; if it is the same
            // group, the next step finds it already present.
            if (iAssociatedGroupId != group.Id && assocGrps.Contains(iAssociatedGroupId))
            {
                SPSContentsManagerBase.LogWriteLine(LogLevel.Debug, "Removing '{0}' to associated groups list", group.Title);
                assocGrps.Remove(iAssociatedGroupId);
            }

            SPSContentsManagerBase.LogWriteLine(LogLevel.Debug, "Checking membership in associated groups list", groupId);
            // Prevents the same id from appearing twice in the list.
            if (!assocGrps.Contains(group.Id))
            {
                SPSContentsManagerBase.LogWriteLine(LogLevel.Debug, "Adding '{0}' to associated groups list", group.Title);
                assocGrps.Add(group.Id);
            }

            if (assocGrps.Count > 0)
            {
                string strAssociateGrpsUpdated = string.Empty;
                // Ids are joined with a leading semicolon and then trimmed. For example, old text
                // "3;5", previous owner 5 and new group 9 give [3, 9], then ";3;9", then "3;9".
                assocGrps.ForEach((id) => { strAssociateGrpsUpdated = string.Format("{0};{1}", strAssociateGrpsUpdated, id); });
                strAssociateGrpsUpdated = strAssociateGrpsUpdated.TrimStart(StringSplits.SemiColon);

                // The compare ignores case, and nothing is written when the rebuilt text equals
                // what was stored.
                if (String.Compare(strAssociateGrps, strAssociateGrpsUpdated, true) != 0)
                {
                    try
                    {
                        web.AllProperties["vti_associategroups"] = strAssociateGrpsUpdated;

                        web.Update();
                        ctx.ExecuteQueryWithIncrementalRetry();
                    }
                    catch
                    {
                        // When writing through the indexer fails, the value is replaced directly
                        // in FieldValues and sent again; a failure of this second attempt
                        // propagates to the caller.
                        vals.FieldValues.Remove("vti_associategroups");
                        vals.FieldValues.Add("vti_associategroups", strAssociateGrpsUpdated);
                        web.Update();
                        ctx.ExecuteQueryWithIncrementalRetry();
                    }
                }
            }
        }

        /// <summary>
        /// Marks a given Security Group as to be created on the site by the deployment process
        /// </summary>
        /// <param name="site">The Site from which to retrieve the Group</param>
        /// <param name="group">The Security Group information</param>
        /// <exception cref="SPRemoteHandlerException"></exception>
        public override void SetSiteGroupCreation(Site site, SiteGroup group)
        {
            try
            {
                // Same worker pattern as SetSiteGroupAssociation: the group id is parsed from its
                // string form, and a parse error ends in the catch below.
                ThreadHelper worker = new ThreadHelper(new SetSiteGroupCreationDelegate(ConcreteSetSiteGroupCreation), site.Url, int.Parse(group.SpsId));
                worker.Start();
                worker.WaitForThread();
                worker.ThrowException();
            }
            catch (Exception ex)
            {
                SPSContentsManagerBase.LogWriteLine("Failed to mark group '{0}' as created in site '{1}'", group.SpsId, site.Url, ex);
                throw new SPRemoteHandlerException(ex, ex.Message);
            }
        }

        /// <summary>
        /// Adds the group's id to the web's vti_createdassociategroups semicolon list when it isn't
        /// there yet, and saves the web only in that case. Any exception is logged and rethrown as
        /// a FaultException carrying an ExceptionDetail.
        /// </summary>
        private static void ConcreteSetSiteGroupCreation(string siteUrl, int groupId)
        {
            try
            {
                ClientContext ctx = Admin.GetAuthenticatedClientContext(siteUrl);
                SPSContentsManagerBase.LogWriteLine("Set Site Group Creation. Site: '{0}' - GroupId: '{1}'", siteUrl, groupId);

                SSC.Web webSite = ctx.Web;
                ctx.Load(webSite, webSite2 => webSite2.Title, webSite2 => webSite2.AllProperties, webSite2 => webSite2.SiteGroups);
                SSC.Group group = webSite.SiteGroups.GetById(groupId);
                // Only the group's Title and Id are loaded, which is all that is used below.
                ctx.Load(group, grp => grp.Title, grp => grp.Id);
                ctx.ExecuteQueryWithIncrementalRetry();
                SPSContentsManagerBase.LogWriteLine(LogLevel.Debug, "Succeed to open Web '{0}'", webSite.Title);

                SPSContentsManagerBase.LogWriteLine(LogLevel.Debug, "Getting group with id '{0}'", groupId);
                if (group == null)
                {
                    SPSContentsManagerBase.LogWriteLine(LogLevel.Debug, "Group id '{0}' returned NULL", groupId);
                    throw new SPS2003HandlerException("Group id '{0}' returned NULL", groupId);
                }
                SPSContentsManagerBase.LogWriteLine(LogLevel.Debug, "Succeed to get group '{0}' with id '{1}'", group.Title, group.Id);

                PropertyValues vals = webSite.AllProperties;
                string strCreatedAssociateGroups = string.Empty;

                // A missing or null property is treated as an empty list.
                if (vals.FieldValues.ContainsKey("vti_createdassociategroups"))
                {
                    object objCreatedAssociatedGroups = vals["vti_createdassociategroups"];
                    strCreatedAssociateGroups = objCreatedAssociatedGroups == null ? String.Empty : objCreatedAssociatedGroups.ToString();
                }
                SPSContentsManagerBase.LogWriteLine(LogLevel.Debug, "Current CreatedAssociateGroups: {0}", strCreatedAssociateGroups);

                // check if the group is present in the collection
                bool found = false;
                // Ids are compared as integers, so empty pieces are skipped and a stored "07"
                // counts as 7.
                foreach (string strId in strCreatedAssociateGroups.Split(StringSplits.SemiColon))
                {
                    int id;
                    if (int.TryParse(strId, out id) && id == group.Id)
                    {
                        SPSContentsManagerBase.LogWriteLine(LogLevel.Debug, "Group '{0}' (Id: {1}) found in CreatedAssociateGroups", group.Title, group.Id);
                        found = true;
                        break;
                    }
                }

                // Add it if it's not there
                if (!found)
                {
                    SPSContentsManagerBase.LogWriteLine(LogLevel.Debug, "Updating CreatedAssociateGroups");
                    // Trimming both ends before and after the append keeps the list free of stray
                    // separators. For example, "" becomes "12", and "4;" becomes "4;12".
                    strCreatedAssociateGroups = strCreatedAssociateGroups.Trim(StringSplits.SemiColon);
                    strCreatedAssociateGroups += ";" + group.Id;
                    strCreatedAssociateGroups = strCreatedAssociateGroups.Trim(StringSplits.SemiColon);

                    webSite.AllProperties["vti_createdassociategroups"] = strCreatedAssociateGroups;
                    SPSContentsManagerBase.LogWriteLine(LogLevel.Debug, "New CreatedAssociateGroups: {0}", strCreatedAssociateGroups);
                    // The web is saved only when the id was added, so a group already listed
                    // causes no write.
                    webSite.Update();
                    ctx.ExecuteQueryWithIncrementalRetry();
                }
            }
            catch (Exception ex)
            {
                SPSContentsManagerBase.LogWriteLine("Failed to set site group creation '{0}' as created in site '{1}'", groupId, siteUrl, ex);
                // The original exception is kept inside the ExceptionDetail, and its message
                // becomes the fault's reason.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        #endregion Methods to set authorization settings
    }
}

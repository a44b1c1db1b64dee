/*
 * Runs a per-session WCF service that reads and writes SharePoint permission data for sites and
 * lists. The constructor reads two appSettings values: FlushLimit, kept in an instance field, and
 * Domains, whose name pairs are loaded into the static DeployerHelpers.UrlMappings, so each new
 * session instance may replace the mappings for all of them. The Get operations open a web by URL
 * and return serialized role assignments when the object has unique ones, or the
 * INHERIT_ROLE_ASSIGNMENTS marker otherwise. SetSiteRoleAssignments hands the XML to
 * ApplyRoleAssignmentsXml, which reconciles the existing assignments against it, and then updates
 * the web. Public operations log any failure, rethrow it as FaultException<ExceptionDetail> and
 * pass the web to DeployerHelpers.DisposeWeb in finally.
 */
namespace Talnelio.Common.SPS2007Handler
{
    using Microsoft.Office.DocumentManagement;
    using Microsoft.Office.DocumentManagement.DocumentSets;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Administration.Claims;
    using Microsoft.SharePoint.Deployment;
    using Microsoft.SharePoint.Navigation;
    using Talnelio.Common;
    using Microsoft.SharePoint.Taxonomy;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.Workflow;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.DirectoryServices;
    using System.ServiceModel;
    using System.Web;
    using System.Xml;
    using System.Xml.Serialization;
    using Talnelio.Common.SPS2003Handler;
    using Talnelio.Common.SPS2007Handler.DSTools;
    using Talnelio.Common.SPS2007Handler.Exconv;
    using Talnelio.Common.SPS2007Handler.Helpers;
    using Talnelio.Common.SPS2007Handler.LicenseManager;
    using Talnelio.Common.SPS2007Handler.MasterStarter;
    using Talnelio.Common.SPS2007Handler.XmlExplorer;
    using Talnelio.Common.SPS2007LicenseService.ServiceAndDataContract;
    using Talnelio.Common.SPS2007RH.SDC;
    using Talnelio.Common.SPOMigration.ServiceAndDataContract;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        private List<RenamedSiteCol> renamedSiteCollections;
        private Dictionary<string, int> fieldIdByName;
        /// <summary>
        /// Taken from the FlushLimit setting. It stays 0 when the setting is absent or empty and
        /// becomes -1 when the setting is not an integer. It is readonly, so only the constructor
        /// sets it.
        /// </summary>
        private readonly int pauseMilliseconds;
        private IADReadManager adReadManager;
        private Dictionary<string, long> domainEntryCounts;
        private bool isConfigured;
        private bool isDiagnosticsEnabled;
        
        public RemoteDeployerService()
        {
            // Any failure while reading FlushLimit is swallowed, so construction goes on with
            // whatever value pauseMilliseconds already holds.
            try
            {
                var strFlushLimit = ConfigurationManager.AppSettings["FlushLimit"];
                if (!string.IsNullOrEmpty(strFlushLimit))
                {
                    // TryParse writes 0 to the field on failure, so the explicit -1 below is what
                    // separates a bad value from a missing one.
                    if (!int.TryParse(strFlushLimit, out pauseMilliseconds))
                    {
                        pauseMilliseconds = -1;
                    }
                }
            }
            catch
            {
            }

            try
            {
                // The expected shape is comma-separated NAME:VALUE pairs, as in the sample below.
                // Keys are matched case-insensitively.
                string domains = ConfigurationManager.AppSettings["Domains"];
                if (!string.IsNullOrEmpty(domains))
                {
                    LogHelper.LogInfo("Declared domains {0}", new object[] { domains });

                    //"SHAREPOINT:FABRIKAM,DEV:LOCAL"
                    string[] pairsArr = domains.Split(StringSplits.Comma);
                    // With two or more comma-separated entries, the mappings are replaced by a
                    // fresh dictionary even when none of the entries turns out to be a valid pair.
                    if (pairsArr.Length > 1)
                    {
                        DeployerHelpers.UrlMappings = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                        foreach (var pair in pairsArr)
                        {
                            //Pair: SHAREPONT ,FABRIKAM
                            string[] pairs = pair.Split(StringSplits.Colon);
                            // Entries that do not split into exactly two colon parts are skipped
                            // without logging. For "A:B:C,D:E" only D mapped to E is kept.
                            if (pairs.Length == 2)
                            {
                                // A key repeated in the list makes Add throw. The outer catch logs
                                // the error, and the mappings added before that point stay in
                                // place.
                                DeployerHelpers.UrlMappings.Add(pairs[0].Trim(), pairs[1].Trim());
                                LogHelper.LogInfo("Mapped domain {0} to {1}", new object[] { pairs[0], pairs[1] });
                            }
                        }
                    }
                    else
                    {
                        // A single entry replaces the mappings only when it is a valid pair.
                        // Otherwise the existing static dictionary is left untouched.
                        string[] pairs = domains.Split(StringSplits.Colon);
                        if (pairs.Length == 2)
                        {
                            DeployerHelpers.UrlMappings = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                            DeployerHelpers.UrlMappings.Add(pairs[0].Trim(), pairs[1].Trim());
                            LogHelper.LogInfo("Mapped domain {0} to {1}", new object[] { pairs[0], pairs[1] });
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                LogHelper.LogInfo("Failed reading domains in RemoteDeployerService {0}", new object[] { ex });
            }
        }

        #region IRemoteDeployer Members

        /// <summary>
        /// Gets the role assignments of the given site
        /// </summary>
        /// <param name="siteUrl">The URL of the site</param>
        /// <returns>Returns an XML represents the roles</returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetSiteRoleAssignments(string siteUrl)
        {
            SPWeb web = null;
            try
            {
                web = DeployerHelpers.OpenWebByUrl(siteUrl);

                // A web that inherits its permissions returns the marker string instead of XML, so
                // callers can tell inheritance apart from an empty unique set.
                if (web.HasUniqueRoleAssignments)
                {
                    return SerializeRoleAssignments(web.RoleAssignments);
                }
                else
                {
                    return SecurityExport.INHERIT_ROLE_ASSIGNMENTS;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GetSiteRoleAssignments failed {0}", new object[] { ex });
                // The original exception is logged in full, while the client receives it wrapped
                // as ExceptionDetail with its message.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally 
            {
                DeployerHelpers.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Updates the role assignments of the given site
        /// </summary>
        /// <param name="siteUrl">The URL of the site</param>
        /// <param name="newRoleAssignmentXml">The new states of the role assignments</param>
        /// <returns>Returns true if operation ended properly</returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool SetSiteRoleAssignments(string siteUrl, string newRoleAssignmentXml)
        {
            // The return statement is only reached after retVal is set to true, because every
            // failure is rethrown as a fault. A caller therefore never sees false.
            bool retVal = false;
            SPWeb web = null;

            try
            {
                LogHelper.LogInfo("Setting Role Assignments on Web {0}", new object[] { siteUrl });
                LogHelper.LogInfo("New Role Assignment- {0}", new object[] { newRoleAssignmentXml });

                web = DeployerHelpers.OpenWebByUrl(siteUrl);
                // ApplyRoleAssignmentsXml changes the assignments in place. The web.Update call
                // that follows is what saves the web after they have been applied.
                ApplyRoleAssignmentsXml(web.RoleAssignments, newRoleAssignmentXml);

                LogHelper.LogInfo("Role Assignments were set on Web {0}", new object[] { siteUrl });
                web.Update();
                retVal = true;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("SetSiteRoleAssignments failed {0}", new object[] { ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
            return retVal;
        }

        /// <summary>
        /// Reconciles an existing role assignment collection with an XML list of
        /// principal-ID/role-ID pairs in three passes. Assignments whose principal is absent from
        /// the XML are passed in batches to a reflected member. Principals present in both have
        /// their bindings rebuilt from the XML. Principals found only in the XML get new
        /// assignments. Any exception is logged and rethrown.
        /// </summary>
        private static void ApplyRoleAssignmentsXml(SPRoleAssignmentCollection oldRoleAssignments, string newRoleAssignmentXml)
        {
            SPRoleDefinitionCollection roleDefinitionCollection = null;
            SPWeb webParent = null;

            try
            {
                // The owning web is found from the collection's parent, whether that is a list
                // item, a list or a web. It supplies both the site principals and the role
                // definitions used to resolve the IDs in the XML.
                SPListItem parentListItem = oldRoleAssignments.Parent as SPListItem;

                if (parentListItem != null)
                {
                    webParent = parentListItem.Web;
                    roleDefinitionCollection = parentListItem.Web.RoleDefinitions;
                }
                else
                {
                    if (oldRoleAssignments.Parent is SPList)
                    {
                        webParent = ((SPList)oldRoleAssignments.Parent).ParentWeb;
                        roleDefinitionCollection = ((SPList)oldRoleAssignments.Parent).ParentWeb.RoleDefinitions;
                    }
                    else if (oldRoleAssignments.Parent is SPWeb)
                    {
                        webParent = (SPWeb)oldRoleAssignments.Parent;
                        roleDefinitionCollection = ((SPWeb)oldRoleAssignments.Parent).RoleDefinitions;
                    }
                }

                if (webParent == null)
                {
                    throw new NullReferenceException(Strings.e3);
                }

                // Indexes every site user and site group by ID for the creation pass. If a user
                // and a group share an ID, Add throws and the whole import fails.
                Dictionary<int, SPPrincipal> principalsById = new Dictionary<int, SPPrincipal>();
                foreach (SPPrincipal user in webParent.SiteUsers)
                {
                    principalsById.Add(user.ID, user);
                }

                foreach (SPPrincipal group in webParent.SiteGroups)
                {
                    principalsById.Add(group.ID, group);
                }

                Dictionary<string, List<string>> nUserToRoles = new Dictionary<string, List<string>>();
                Dictionary<string, List<string>> nGroupToRoles = new Dictionary<string, List<string>>();

                XmlDocument doc = new XmlDocument();
                // With no resolver, loading the XML cannot fetch external DTDs or entities.
                doc.XmlResolver = null;
                doc.LoadXml(newRoleAssignmentXml);

                XmlNodeList elementsByTagName = doc.DocumentElement.ChildNodes;

                // Each child of the root must carry both attributes; a missing one throws here.
                // The attribute named by Strings.s9 is later compared with Member.ID and the one
                // named by Strings.s10 is parsed as a role definition ID. Repeated entries for the
                // same principal add up into one role list.
                foreach (XmlNode xmlNode in elementsByTagName)
                {
                    string value = xmlNode.Attributes[Strings.s9].Value;
                    string value2 = xmlNode.Attributes[Strings.s10].Value;
                    if (!nUserToRoles.ContainsKey(value))
                    {
                        nUserToRoles.Add(value, new List<string>());
                    }
                    nUserToRoles[value].Add(value2);
                }

                // hasItemToRemove collects assignments whose principal is absent from the XML.
                // doRemoveItem collects the ones present in both, whose bindings are rebuilt
                // later.
                List<SPRoleAssignment> hasItemToRemove = new List<SPRoleAssignment>();
                List<SPRoleAssignment> doRemoveItem = new List<SPRoleAssignment>();

                LogHelper.LogInfo("Checking for role assignments that are not covered by current import xml on the site:", new object[0]);
                foreach (SPRoleAssignment oldRoleAssignment in oldRoleAssignments)
                {           
                    List<string> nGroup;

                    if (!nUserToRoles.TryGetValue(oldRoleAssignment.Member.ID.ToString(), out nGroup))
                    {
                        hasItemToRemove.Add(oldRoleAssignment);
                        continue;
                    }
                    
                    // nGroupToRoles keeps the XML role list for each existing assignment being
                    // rebuilt. It would throw if the same member ID were listed twice in the
                    // collection.
                    nGroupToRoles.Add(oldRoleAssignment.Member.ID.ToString(), nGroup);
                    doRemoveItem.Add(oldRoleAssignment);
                    
                }

                // Removing matched principals leaves nUserToRoles with only the principals that
                // have no assignment yet. Example: XML holds 5 and 9 while the site holds 5 and 7,
                // so 7 is batched below, 5 is rebuilt and 9 is created.
                foreach (var item in doRemoveItem)
                {
                    nUserToRoles.Remove(item.Member.ID.ToString());
                }

                LogHelper.LogInfo("Done with checking for role assignments that are not covered by current import xml on the site:", new object[0]);

                // The dictionary keys remove repeated member IDs before batching.
                Dictionary<int, bool> groupToUpdate = new Dictionary<int, bool>();

                foreach (SPRoleAssignment remove in hasItemToRemove)
                {
                    groupToUpdate[remove.Member.ID] = true;
                }

                List<int> nGroupsToUpdateList = new List<int>();
                Dictionary<int, bool>.KeyCollection.Enumerator enumerator3 = groupToUpdate.Keys.GetEnumerator();
                try
                {
                    while (enumerator3.MoveNext())
                    {
                        int current3 = enumerator3.Current;
                        nGroupsToUpdateList.Add(current3);
                        // IDs are sent in groups of at most 100, each with -1 as the second
                        // argument. With 250 IDs this sends 100 and 100 inside the loop, and the
                        // remaining 50 go in the call after the loop.
                        if (nGroupsToUpdateList.Count >= 100)
                        {
                            LogHelper.LogInfo("Updating tmp groups list: {0}", new object[] { nGroupsToUpdateList.Count });
                            DeployerHelpers.InvokeReflected(oldRoleAssignments, Strings.s11, new object[] { nGroupsToUpdateList.ToArray(), -1 });
                            nGroupsToUpdateList.Clear();
                        }
                    }
                }
                finally
                {
                    enumerator3.Dispose();
                }

                if (nGroupsToUpdateList.Count > 0)
                {
                    LogHelper.LogInfo("Updating tmp groups list second part: {0}", new object[] { nGroupsToUpdateList.Count });
                    DeployerHelpers.InvokeReflected(oldRoleAssignments, Strings.s11, new object[] { nGroupsToUpdateList.ToArray(), -1 });
                }

                LogHelper.LogInfo("Done updating tmp groups", new object[0]);

                foreach (SPRoleAssignment updateAssigment in doRemoveItem)
                {
                    // Each rebuilt assignment starts from an empty binding set, so only the roles
                    // listed in the XML are applied to it.
                    SPRoleDefinitionBindingCollection rdUpdateBindings = new SPRoleDefinitionBindingCollection();
                    List<string>.Enumerator enumerator2 = nGroupToRoles[updateAssigment.Member.ID.ToString()].GetEnumerator();
                    try
                    {
                        while (enumerator2.MoveNext())
                        {
                            string current2 = enumerator2.Current;
                            // int.Parse and GetById are not guarded in this pass. A bad role ID
                            // aborts the whole import through the outer catch.
                            Microsoft.SharePoint.SPRoleDefinition roleDef = roleDefinitionCollection.GetById(int.Parse(current2));
                            if (roleDef.Type == Microsoft.SharePoint.SPRoleType.Guest)
                            {
                                // A Guest role is honored only when it is the principal's single
                                // XML role. rdUpdateBindings then points to the assignment's own
                                // bindings, and every non-Guest binding is removed from them.
                                if (nGroupToRoles[updateAssigment.Member.ID.ToString()].Count == 1)
                                {
                                    rdUpdateBindings = updateAssigment.RoleDefinitionBindings;
                                    int num2 = 0;
                                    // The index only moves forward past Guest bindings. A removal
                                    // shifts the next binding into the current slot, so the same
                                    // index is checked again.
                                    while (num2 < rdUpdateBindings.Count)
                                    {
                                        Microsoft.SharePoint.SPRoleDefinition bindingToRemove = rdUpdateBindings[num2];
                                        if (bindingToRemove.Type == Microsoft.SharePoint.SPRoleType.Guest)
                                        {
                                            num2++;
                                            continue;
                                        }
                                        LogHelper.LogInfo("Removing role: {0} of entity: {1}", new object[] { bindingToRemove.Name, updateAssigment.Member.Name });
                                        rdUpdateBindings.Remove(bindingToRemove);
                                    }
                                }
                                else
                                {
                                    LogHelper.LogInfo("guest users can only have one role- {0} already has more than 1 roles so we ignore this guest role assignment", new object[] { updateAssigment.Member.Name });
                                }
                            }
                            else if (!rdUpdateBindings.Contains(roleDef))
                            {
                                LogHelper.LogInfo("Adding permission {0} to entity {1} ", new object[] { updateAssigment.Member.Name, roleDef.Name });
                                rdUpdateBindings.Add(roleDef);
                            }
                        }
                    }
                    finally
                    {
                        enumerator2.Dispose();
                    }
                    LogHelper.LogInfo("Importing (updating) permission {0} ", new object[] { updateAssigment.Member.Name });

                    // An empty binding set is not imported. This happens, for example, when the
                    // Guest case removed every existing binding because none of them was a Guest
                    // binding. Update below still runs in every case.
                    if (rdUpdateBindings.Count <= 0)
                    {
                        LogHelper.LogInfo("don't update user with no permissions! (the user is not deleted) , ", new object[0]);
                    }
                    else
                    {
                        updateAssigment.ImportRoleDefinitionBindings(rdUpdateBindings);
                    }

                    updateAssigment.Update();
                }
                
                LogHelper.LogInfo("done removing duplicate roles...", new object[0]);

                //Create new role infos
                foreach (KeyValuePair<string, List<string>> pair in nUserToRoles)
                {
                    string groupId = pair.Key;
                    SPPrincipal principal = null;
                    LogHelper.LogInfo("Getting principal for id {0}", new object[] { groupId });
                    try
                    {
                        // A non-numeric key throws on int.Parse. The catch logs every known
                        // principal, principal stays null, and the entry is skipped below.
                        principalsById.TryGetValue(int.Parse(groupId), out principal);
                    }
                    catch (Exception ex1)
                    {
                        LogHelper.LogInfo("Exception on getting principal while doing import of role assignment for id: {0}. exception message: {1}", new object[] { groupId, ex1 });
                        LogHelper.LogInfo("Avaliable principals are:", new object[0]);

                        foreach (SPPrincipal sp in principalsById.Values)
                        {
                            LogHelper.LogInfo("{0} , {1}", new object[] { sp.ID, sp.Name });
                        }
                    }

                    if (principal == null)
                    {
                        LogHelper.LogInfo("Principal for id {0} was not found", new object[] { groupId });
                        continue;
                    }

                    SPRoleAssignment existingRole = null;
                    try
                    {
                        // An exception from this lookup is logged and treated as no assignment, so
                        // a new one is created.
                        existingRole = oldRoleAssignments.GetAssignmentByPrincipal(principal);
                    }
                    catch (Exception ex3)
                    {
                        LogHelper.LogInfo("Exception on getting assignment for principal {0}. exception is: {1}", new object[] { principal.Name, ex3 });
                    }

                    if (existingRole == null)
                    {
                        LogHelper.LogInfo("Creating new assignment for principal {0}", new object[] { principal.Name });
                        SPRoleAssignment newRole = new SPRoleAssignment(principal);

                        foreach (string perm in pair.Value)
                        {
                            SPRoleDefinition roleDef;
                            try
                            {
                                // An unknown or non-numeric role ID is logged along with all
                                // available roles, and only that role is skipped. This is unlike
                                // the rebuild pass, where the same error aborts the import.
                                roleDef = roleDefinitionCollection.GetById(int.Parse(perm));
                            }
                            catch (Exception ex2)
                            {
                                LogHelper.LogInfo("Exception on getting role: {0}. exception is: {1}", new object[] { perm, ex2 });
                                LogHelper.LogInfo("Avaliable roles are:", new object[0]);
                                foreach (SPRoleDefinition current5 in roleDefinitionCollection)
                                {
                                    LogHelper.LogInfo("{0} , {1}", new object[] { current5.Name, current5.Id });
                                }
                                continue;
                            }

                            // New assignments never receive a Guest binding, whatever the number
                            // of roles listed for the principal.
                            if (roleDef.Type == SPRoleType.Guest)
                            {
                                LogHelper.LogInfo("guest users can only have one role- {0} already has more than 1 roles so we ignore this guest role assignment", new object[] { principal.Name });
                            }
                            else if (!newRole.RoleDefinitionBindings.Contains(roleDef))
                            {
                                LogHelper.LogInfo("Adding permission {0} to entity {1} ", new object[] { principal.Name, roleDef.Name });
                                newRole.RoleDefinitionBindings.Add(roleDef);
                            }
                        }

                        LogHelper.LogInfo("done creating new assignment for principal {0}", new object[] { principal.Name });

                        // An assignment with no valid roles is not added, so a principal whose XML
                        // roles all failed or were Guest gets nothing.
                        if (newRole.RoleDefinitionBindings.Count <= 0)
                        {
                            LogHelper.LogInfo("don't update user with no permissions! (the user is not deleted) , ", new object[0]);
                        }
                        else
                        {
                            oldRoleAssignments.Add(newRole);
                        }
                    }
                    else
                    {
                        // This branch is reached when the lookup above finds an assignment for the
                        // principal. Its bindings are left unchanged.
                        LogHelper.LogInfo("Assignment for Principal {0} already exists- no need to create", new object[] { principal.Name });
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("IterateAndFixPrincipleByXml failed {0}", new object[] { ex });
                // A bare throw keeps the original stack. The public caller logs the exception
                // again and converts it into a fault.
                throw;
            }
        }

        /// <summary>
        /// Gets the role definitions of the given list
        /// </summary>
        /// <param name="siteUrl">The URL of the site</param>
        /// <param name="listId">The GUID of the list</param>
        /// <returns>Returns an XML represents the roles</returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetListRoleAssignments(string siteUrl, Guid listId)
        {
            SPWeb web = null;

            try
            {
                web = DeployerHelpers.OpenWebByUrl(siteUrl);
                // A missing list is turned into a NullReferenceException with a message naming the
                // list ID and site URL. Like any other error, it reaches the client as a fault.
                SPList list = web.Lists[listId];

                if (list == null)
                {
                    throw new NullReferenceException(String.Format(Strings.e2, listId, siteUrl));
                }
                
                // As with sites, a list that inherits its permissions returns the marker string
                // rather than serialized assignments.
                if (list.HasUniqueRoleAssignments)
                {
                    return SerializeRoleAssignments(list.RoleAssignments);
                }
                else
                {
                    return SecurityExport.INHERIT_ROLE_ASSIGNMENTS;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("GetListRoleAssignments failed {0}", new object[] { ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }

        }
        #endregion
    }
}

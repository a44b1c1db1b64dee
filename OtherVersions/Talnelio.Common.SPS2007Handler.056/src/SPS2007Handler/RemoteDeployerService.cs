/*
 * A WCF service (one instance per session, calls on it may run concurrently) reads and writes the
 * role assignments of SharePoint webs and lists, exchanging them as XML strings. The constructor
 * reads two app settings: a pause value kept in a field, and a comma list of colon pairs loaded
 * into the shared SharePointHelper.urlMappings. The read operations open a web and serialize its
 * or a list's role assignments only when they are unique, otherwise returning a fixed string-table
 * value. The write path runs SetSiteRoleAssignments, then SyncRoleAssignments, which removes,
 * rewrites and adds assignments before the web is saved. Each public operation logs failures,
 * rethrows them as FaultException<ExceptionDetail>, and hands the web to DisposeWebAndSite in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.Xml;
using System.ServiceModel.Activation;
using System.Xml.XPath;
using System.Xml.Serialization;

using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Taxonomy;

using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler
{
    [ServiceBehavior(
       InstanceContextMode = InstanceContextMode.PerSession,
       ConcurrencyMode = ConcurrencyMode.Multiple,
       UseSynchronizationContext = false)]
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        private List<RenamedSiteCol> renamedColumns;
        private Dictionary<String, int> attributeCodes;
        /// <summary>
        /// Set only in the constructor: 0 when its setting is absent or empty, -1 when the setting
        /// is not a number, otherwise the parsed value.
        /// </summary>
        private readonly int pauseMilliseconds;
        private IADReadManager adReadManager;
        private Dictionary<String, long> domainEntityCounts;
        private bool isDisposed;
        private bool isInitialized;

        /// <summary>
        /// The two settings are read in separate try blocks so one failing does not stop the other;
        /// the first block swallows any exception silently, the second logs it.
        /// </summary>
        public RemoteDeployerService()
        {
            try
            {
                String sourceSiteOfUserAsStr = ConfigurationManager.AppSettings[global::StringTable.zm(30840)];
                if (false == string.IsNullOrEmpty(sourceSiteOfUserAsStr))
                {
                    // TryParse writes 0 on failure, so the -1 below is what marks a bad setting;
                    // for example "abc" gives -1 while "250" gives 250.
                    if (false == Int32.TryParse(sourceSiteOfUserAsStr, out pauseMilliseconds))
                    {
                        pauseMilliseconds = -1;
                    }
                }
            }
            catch
            { }
            try
            {
                // Expected shape is pairs such as "a:b,c:d", split first on commas and then on
                // colons.
                String csvLoginMapper = ConfigurationManager.AppSettings[global::StringTable.zm(30836)];
                if (false == string.IsNullOrEmpty(csvLoginMapper))
                {
                    global::LogHelper.LogInfo(global::StringTable.zm(30808), new object[] { csvLoginMapper });//will trace here cause - login mapping enabled

                    String[] pairs = csvLoginMapper.Split(StringSplits.Comma);
                    // More than one comma piece is read as a list; a value with no comma falls to
                    // the else branch and is read as a single pair.
                    if (pairs.Length > 1)
                    {
                        // The mapping is shared static state, replaced each time an instance is
                        // built with a list setting; keys compare ignoring case, so "Old:New, x:y"
                        // gives Old→New and x→y after trimming.
                        global::SharePointHelper.urlMappings = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                        foreach (String line in pairs)
                        {
                            var nextLoginPair = line.Split(StringSplits.Colon);
                            // A piece that does not split into exactly two parts, such as one
                            // whose value contains another colon, is skipped without a log entry.
                            if (nextLoginPair.Length == 2)
                            {
                                // Add throws on a key repeated ignoring case; the outer catch logs
                                // it, and the mapping keeps only the pairs added before that key.
                                global::SharePointHelper.urlMappings.Add(nextLoginPair[0].Trim(), nextLoginPair[1].Trim());
                                global::LogHelper.LogInfo(global::StringTable.zm(31156), new object[] { nextLoginPair[0], nextLoginPair[1] });
                            }
                        }
                    }
                    else
                    {
                        String[] oldNewPair = csvLoginMapper.Split(StringSplits.Colon);
                        if (oldNewPair.Length == 2)
                        {
                            global::SharePointHelper.urlMappings = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                            global::SharePointHelper.urlMappings.Add(oldNewPair[0].Trim(), oldNewPair[1].Trim());
                            global::LogHelper.LogInfo(global::StringTable.zm(31156), new object[] { oldNewPair[0], oldNewPair[1] });
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                global::LogHelper.LogInfo(global::StringTable.zm(31131), new object[] { ex });
            }
        }
        #region mapping users
        /// <summary>
        /// Returns serialized assignments only when the web breaks permission inheritance; an
        /// inheriting web yields a fixed string-table value instead.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetSiteRoleAssignments(string siteUrl)
        {
            SPWeb web = null;
            try
            {
                web = global::SharePointHelper.OpenWeb(siteUrl);
                if (web.HasUniqueRoleAssignments)
                {
                    return SerializeRoleAssignments(web.RoleAssignments); 
                }
                return global::StringTable.zm(31169);

            }
            catch (Exception ex)
            {
                global::LogHelper.LogInfo(global::StringTable.zm(31026), new object[] { ex });
                // Any failure, including one from OpenWeb, is logged and rethrown as a fault
                // carrying the exception detail and message to the client.
                throw new FaultException<ExceptionDetail>(
                     new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // Runs on success and on failure; web is still null here if OpenWeb threw.
                global::SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Applies the XML to the web's own role assignments and then saves the web. It returns
        /// true once every step finishes; any failure becomes a fault, so false does not reach the
        /// caller.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool SetSiteRoleAssignments(string siteUrl, string newRoleAssignmentXml)
        {

            bool result = false;
            SPWeb web = null;
            try
            {
                global::LogHelper.LogInfo(global::StringTable.zm(30997), new object[] { siteUrl });
                global::LogHelper.LogInfo(global::StringTable.zm(32443), new object[] { newRoleAssignmentXml });

                web = global::SharePointHelper.OpenWeb(siteUrl);

                // Sync must finish before Update; if it throws, Update is skipped, but changes it
                // already made to the collection are not undone here.
                SyncRoleAssignments(web.RoleAssignments, newRoleAssignmentXml);

                global::LogHelper.LogInfo(global::StringTable.zm(31041), new object[] { siteUrl });
                web.Update();
                result = true;
                return result;
            }
            catch (Exception ex)
            {
                global::LogHelper.LogInfo(global::StringTable.zm(32388), new object[] { ex });
                throw new FaultException<ExceptionDetail>(
                     new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                global::SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Makes the collection match the XML. Assignments whose principal is absent from the XML
        /// are removed, listed principals that already have one get the listed definitions, and
        /// listed principals without one get a new assignment. Children repeating a principal ID
        /// accumulate their definition IDs.
        /// </summary>
        private static void SyncRoleAssignments(SPRoleAssignmentCollection parentRoleAssignments, String roleAssignmentXml)
        {
            SPRoleDefinitionCollection roleDefinitions = null;
            SPWeb roleDefinitionOwnerSite = null;
            try
            {
                // Principals and role definitions are looked up on the web that owns the securable
                // object: the item's web, the list's parent web, or the web itself.
                SPListItem parentListItem = parentRoleAssignments.Parent as SPListItem;
                if (null != parentListItem)
                {
                    roleDefinitionOwnerSite = parentListItem.Web;
                    roleDefinitions = parentListItem.Web.RoleDefinitions;
                }
                else if (parentRoleAssignments.Parent is SPList)
                {
                    roleDefinitionOwnerSite = ((SPList)parentRoleAssignments.Parent).ParentWeb;
                    roleDefinitions = ((SPList)parentRoleAssignments.Parent).ParentWeb.RoleDefinitions;
                }
                else if (parentRoleAssignments.Parent is SPWeb)
                {
                    roleDefinitionOwnerSite = (SPWeb)parentRoleAssignments.Parent;
                    roleDefinitions = ((SPWeb)parentRoleAssignments.Parent).RoleDefinitions;
                }

                // Any other parent type leaves both values null, so the sync stops here before any
                // change.
                if (null == roleDefinitionOwnerSite)
                {
                    throw new NullReferenceException(global::StringTable.zm(32485));
                }

                #region load principals
                // Users and groups share one dictionary keyed by ID; Add throws if an ID repeats,
                // which ends the sync through the outer catch.
                Dictionary<int, SPPrincipal> allSiteUsersAndGroups = new Dictionary<int, SPPrincipal>();
                foreach (SPPrincipal principal in roleDefinitionOwnerSite.SiteUsers)
                {
                    allSiteUsersAndGroups.Add(principal.ID, principal);
                }
                foreach (SPPrincipal principal in roleDefinitionOwnerSite.SiteGroups)
                {
                    allSiteUsersAndGroups.Add(principal.ID, principal);
                }
                #endregion load principals

                #region group desired role assignments by Principal.ID
                Dictionary<String, List<String>> pIdToRoleDefIds = new Dictionary<string, List<string>>();
                // This second map will hold the desired definitions only for principals that
                // already have an assignment, while the first map is later trimmed to those that
                // do not.
                Dictionary<String, List<String>> pIdToRoleDefIds1 = new Dictionary<string, List<string>>();

                XmlDocument sourceAssignments = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities referenced by
                // the input.
                sourceAssignments.XmlResolver = null;

                sourceAssignments.LoadXml(roleAssignmentXml);
                // Every child node must carry both attributes; a missing one makes the Value
                // lookup throw and aborts the sync before anything is changed.
                foreach (XmlNode node in sourceAssignments.DocumentElement.ChildNodes)
                {
                    String roleAssignedPrincipalID = node.Attributes[global::StringTable.zm(32499)].Value;
                    String RoleDefinitionId = node.Attributes[global::StringTable.zm(32460)].Value;

                    if (false == pIdToRoleDefIds.ContainsKey(roleAssignedPrincipalID))
                    {
                        pIdToRoleDefIds.Add(roleAssignedPrincipalID, new List<String>());

                    }
                    pIdToRoleDefIds[roleAssignedPrincipalID].Add(RoleDefinitionId);
                }
                #endregion group desired role assignments by Principal.ID

                #region remove permissions turned OFF for skie-principals
                List<SPRoleAssignment> roleAssignmentsToRemove = new List<SPRoleAssignment>();
                List<SPRoleAssignment> roleAssignmentsToUpdate = new List<SPRoleAssignment>();
                global::LogHelper.LogInfo(global::StringTable.zm(32477), new object[0]);
                // Assignments are only sorted here; removing them while enumerating would modify
                // the collection being iterated.
                foreach (SPRoleAssignment spRoleAssignment in parentRoleAssignments)
                {
                    List<String> roleDefIds;
                    if (false == pIdToRoleDefIds.TryGetValue(spRoleAssignment.Member.ID.ToString(), out roleDefIds))
                    {
                        roleAssignmentsToRemove.Add(spRoleAssignment);
                    }
                    else
                    {
                        // Keyed by the member ID as a string so it matches the attribute values
                        // read from the XML.
                        pIdToRoleDefIds1.Add(spRoleAssignment.Member.ID.ToString(), roleDefIds);
                        roleAssignmentsToUpdate.Add(spRoleAssignment);
                    }

                }
                // After this loop the first map holds only principals with no existing assignment,
                // which the last region adds.
                foreach (SPRoleAssignment spRoleAssignment in roleAssignmentsToUpdate)
                {
                    pIdToRoleDefIds.Remove(spRoleAssignment.Member.ID.ToString());
                }

                global::LogHelper.LogInfo(global::StringTable.zm(32305), new object[0]);

                // Keying by member ID drops duplicates before removal.
                Dictionary<int, Boolean> roleToRemove = new Dictionary<int, bool>();
                foreach (SPRoleAssignment spRoleAssignment in roleAssignmentsToRemove)
                {
                    roleToRemove[spRoleAssignment.Member.ID] = true;
                }

                List<int> roleToRemoveIndices = new List<int>();
                foreach (int roleAssignedMemberId in roleToRemove.Keys)
                {
                    roleToRemoveIndices.Add(roleAssignedMemberId);
                    // Removal runs in batches of 100 member IDs through a method invoked by name
                    // with the ID array and -1; 250 IDs give calls of 100 and 100 here, then 50
                    // after the loop.
                    if (100 <= roleToRemoveIndices.Count)
                    {
                        global::LogHelper.LogInfo(global::StringTable.zm(32258), new object[] { roleToRemoveIndices.Count });
                        global::SharePointHelper.InvokeMethod(parentRoleAssignments, global::StringTable.zm(32357), new object[] { roleToRemoveIndices.ToArray(), -1 });
                        roleToRemoveIndices.Clear();
                    }
                }
                // Sends the remainder under 100; nothing is sent when the count was an exact
                // multiple of 100.
                if ((0 < roleToRemoveIndices.Count))
                {
                    global::LogHelper.LogInfo(global::StringTable.zm(32371), new object[] { roleToRemoveIndices.Count });
                    global::SharePointHelper.InvokeMethod(parentRoleAssignments, global::StringTable.zm(32357), new object[] { roleToRemoveIndices.ToArray(), -1 });
                }

                global::LogHelper.LogInfo(global::StringTable.zm(32672), new object[0]);
                #endregion remove permissions turned OFF for skie-principals

                #region set desired role definitions for all skie-principals

                foreach (SPRoleAssignment spRoleAssignment in roleAssignmentsToUpdate)
                {
                    // Starts empty, so the assignment ends with exactly the listed non-Guest
                    // definitions rather than a merge with its current ones.
                    SPRoleDefinitionBindingCollection newRoleDefinitionBindings = new SPRoleDefinitionBindingCollection();
                    foreach (String roleDefId in pIdToRoleDefIds1[spRoleAssignment.Member.ID.ToString()])
                    {
                        // Unlike the add region, a bad ID here is not caught locally, so an
                        // Int32.Parse or GetById failure aborts the whole sync.
                        SPRoleDefinition roleDef = roleDefinitions.GetById(Int32.Parse(roleDefId));
                        if (roleDef.Type == SPRoleType.Guest)
                        {
                            // Guest is honoured only as the sole listed definition: the current
                            // bindings are reused with every non-Guest entry removed. Listed
                            // [Guest] with current {Read, Guest} leaves {Guest}; listed [Guest,
                            // Contribute] only logs Guest and binds Contribute.
                            if (1 == pIdToRoleDefIds1[spRoleAssignment.Member.ID.ToString()].Count)
                            {
                                newRoleDefinitionBindings = spRoleAssignment.RoleDefinitionBindings;
                                // i advances only when an entry is kept, because Remove shifts the
                                // later entries down by one.
                                for (int i = 0; i < newRoleDefinitionBindings.Count; )
                                {
                                    SPRoleDefinition rd = newRoleDefinitionBindings[i];
                                    if (rd.Type == SPRoleType.Guest)
                                    {
                                        i++;
                                    }
                                    else
                                    {
                                        global::LogHelper.LogInfo(global::StringTable.zm(32712), new object[] { rd.Name, spRoleAssignment.Member.Name });
                                        newRoleDefinitionBindings.Remove(rd);
                                    }
                                }

                            }
                            else
                            {
                                global::LogHelper.LogInfo(global::StringTable.zm(32559), new object[] { spRoleAssignment.Member.Name });
                            }
                        }
                        else
                        {
                            if (false == newRoleDefinitionBindings.Contains(roleDef))
                            {
                                global::LogHelper.LogInfo(global::StringTable.zm(32616), new object[] { spRoleAssignment.Member.Name, roleDef.Name });
                                newRoleDefinitionBindings.Add(roleDef);
                            }
                        }
                    }
                    global::LogHelper.LogInfo(global::StringTable.zm(32577), new object[] { spRoleAssignment.Member.Name });
                    // An empty set is not imported and only a log entry is written.
                    if (newRoleDefinitionBindings.Count > 0)
                    {
                        spRoleAssignment.ImportRoleDefinitionBindings(newRoleDefinitionBindings);
                    }
                    else
                    {
                        global::LogHelper.LogInfo(global::StringTable.zm(31922), new object[0]);
                    }
                    // Each kept assignment is saved whether or not bindings were imported.
                    spRoleAssignment.Update();
                }

                global::LogHelper.LogInfo(global::StringTable.zm(31979), new object[0]);
                #endregion set desired role definitions for all skie-principals

                #region add permitted but new skie-principals

                // Only principals listed in the XML with no current assignment reach this loop.
                foreach (var pair in pIdToRoleDefIds)
                {
                    String roleAssignedOldPrincipalID = pair.Key;
                    SPPrincipal skieAssignedPrincipal = null;
                    global::LogHelper.LogInfo(global::StringTable.zm(31999), new object[] { roleAssignedOldPrincipalID });

                    try
                    {
                        // A non-numeric ID throws in Int32.Parse; the catch logs it with every
                        // known principal, the principal stays null, and the entry is skipped
                        // below.
                        allSiteUsersAndGroups.TryGetValue(Int32.Parse(roleAssignedOldPrincipalID), out skieAssignedPrincipal);
                    }
                    catch (Exception exc)
                    {
                        global::LogHelper.LogInfo(global::StringTable.zm(31790), new object[] { roleAssignedOldPrincipalID, exc });
                        global::LogHelper.LogInfo(global::StringTable.zm(31748), new object[0]);
                        foreach (SPPrincipal u in allSiteUsersAndGroups.Values)
                        {
                            global::LogHelper.LogInfo(global::StringTable.zm(31848), new object[] { u.ID, u.Name });
                        }
                    }


                    if (null == skieAssignedPrincipal)
                    {
                        global::LogHelper.LogInfo(global::StringTable.zm(31865), new object[] { roleAssignedOldPrincipalID });
                        continue;
                    }

                    SPRoleAssignment roleAssignment = null;
                    try
                    {
                        // A principal that already has an assignment is left untouched; a lookup
                        // that throws is logged and treated as having none.
                        roleAssignment = parentRoleAssignments.GetAssignmentByPrincipal(skieAssignedPrincipal);
                    }
                    catch (Exception exc)
                    {
                        global::LogHelper.LogInfo(global::StringTable.zm(31830), new object[] { skieAssignedPrincipal.Name, exc });
                    }

                    if (null != roleAssignment)
                    {
                        global::LogHelper.LogInfo(global::StringTable.zm(32113), new object[] { skieAssignedPrincipal.Name });
                        continue;
                    }
                    global::LogHelper.LogInfo(global::StringTable.zm(32135), new object[] { skieAssignedPrincipal.Name });

                    // Built detached from the collection; it takes effect only through the Add at
                    // the end of this iteration.
                    roleAssignment = new SPRoleAssignment(skieAssignedPrincipal);
                    foreach (String srcRoleDefinitionID in pair.Value)
                    {
                        SPRoleDefinition roleDef = null;
                        try
                        {
                            // A bad definition ID is logged with every definition on the web and
                            // skipped, without stopping the remaining IDs for this principal.
                            roleDef = roleDefinitions.GetById(Int32.Parse(srcRoleDefinitionID));
                        }
                        catch (Exception exc)
                        {
                            global::LogHelper.LogInfo(global::StringTable.zm(32201), new object[] { srcRoleDefinitionID, exc });
                            global::LogHelper.LogInfo(global::StringTable.zm(32033), new object[0]);
                            foreach (SPRoleDefinition trace in roleDefinitions)
                            {
                                global::LogHelper.LogInfo(global::StringTable.zm(32011), new object[] { trace.Name, trace.Id });
                            }
                            continue;
                        }
                        // Guest definitions are never bound to a new assignment.
                        if (roleDef.Type == SPRoleType.Guest)
                        {
                            global::LogHelper.LogInfo(global::StringTable.zm(32559), new object[] { skieAssignedPrincipal.Name });
                            continue;
                        }
                        if (false == roleAssignment.RoleDefinitionBindings.Contains(roleDef))
                        {
                            global::LogHelper.LogInfo(global::StringTable.zm(32616), new object[] { skieAssignedPrincipal.Name, roleDef.Name });
                            roleAssignment.RoleDefinitionBindings.Add(roleDef);
                        }
                    }
                    global::LogHelper.LogInfo(global::StringTable.zm(32030), new object[] { skieAssignedPrincipal.Name });
                    // The assignment is added only when at least one definition was bound;
                    // otherwise the principal gets no access here.
                    if (roleAssignment.RoleDefinitionBindings.Count > 0)
                    {
                        parentRoleAssignments.Add(roleAssignment);
                    }
                    else
                    {
                        global::LogHelper.LogInfo(global::StringTable.zm(31922), new object[0]);
                    }
                }
                #endregion add permitted but new skie-principals
            }
            catch (Exception exc)
            {
                // The bare throw keeps the original stack; the public caller logs it again and
                // turns it into a fault.
                global::LogHelper.LogInfo(global::StringTable.zm(29348), new object[] { exc });
                throw;
            }
        }

        #endregion mapping users

        #region RedirectorServiceProxy implementation
        /// <summary>
        /// Same pattern as GetSiteRoleAssignments, applied to the list with the given ID on the web
        /// at siteUrl.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetListRoleAssignments(string siteUrl, Guid listId)
        {
            SPWeb web = null;
            try
            {
                web = global::SharePointHelper.OpenWeb(siteUrl);

                SPList list = web.Lists[listId];
                if (null == list)
                {
                    // The message names both listId and siteUrl so the missing list can be traced
                    // from the log or fault.
                    throw new NullReferenceException(string.Format(global::StringTable.zm(29327), listId, siteUrl));
                }
                if (list.HasUniqueRoleAssignments)
                {
                    return SerializeRoleAssignments(list.RoleAssignments);
                }
                return global::StringTable.zm(31169);
                
            }
            catch (Exception ex)
            {
                global::LogHelper.LogInfo(global::StringTable.zm(29335), new object[] { ex });
                throw new FaultException<ExceptionDetail>(
                     new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                global::SharePointHelper.DisposeWebAndSite(web);
            }
        }
        #endregion RedirectorServiceProxy implementation
    }
}

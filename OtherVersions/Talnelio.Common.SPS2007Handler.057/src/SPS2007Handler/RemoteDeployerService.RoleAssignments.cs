/*
 * Exposes service operations that read and change SharePoint permissions: a site's role
 * definitions, list and list item role assignments, role inheritance on lists and items, and the
 * page layouts of a publishing site. Every public operation allows caller impersonation and opens
 * its own SPWeb from the URL through SharePointUtils. It works inside a try block, logs any
 * exception and rethrows it as a FaultException carrying ExceptionDetail, and hands the web to
 * SharePointUtils.DisposeWebAndSite in finally. Assignment writes go through
 * ApplyRoleAssignmentsXml, and item assignments are read back through the private
 * ToRoleAssignmentsXml helper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Microsoft.SharePoint;
using System.Xml;
using System.IO;
using System.Globalization;
using System.ServiceModel;
using System.ComponentModel.Design;
using System.Linq;
using Microsoft.SharePoint.WebControls;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer
    {
        #region RoleDefinitions

        /// <summary>
        /// Makes the web's own role definitions match newRolesXml, whose root children each carry
        /// ID, Name, Description and BasePermissions attributes. Existing definitions whose Id is
        /// absent from the XML are deleted, and those whose Id is present are overwritten. The
        /// remaining nodes are created, or merged into a definition that already has the same name.
        /// Inheritance of definitions is broken first, so the changes apply to this web's own set.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void SetSiteRoles(string siteUrl, string newRolesXml)
        {
            SPWeb web = null;
            try
            {                
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                Dictionary<int, XmlNode> idRoleDefinitionDictionary = new Dictionary<int, XmlNode>();
                System.Collections.Generic.List<XmlNode> xmlNodesToBeAdded = new System.Collections.Generic.List<XmlNode>();
                XmlDocument xmlRoleDefinition = new XmlDocument();
                // With XmlResolver set to null, LoadXml does not resolve external DTDs or entities
                // referenced by the incoming text.
                xmlRoleDefinition.XmlResolver = null;
                xmlRoleDefinition.LoadXml(newRolesXml);

                foreach (XmlNode xmlNode in xmlRoleDefinition.DocumentElement.ChildNodes)
                {
                    // Every child node needs a numeric ID attribute. A missing attribute throws
                    // NullReferenceException and a non-numeric one throws FormatException, and
                    // both end in the FaultException below.
                    int id = Int32.Parse((xmlNode.Attributes["ID"].Value));

                    // Only the first node with a given positive ID is matched against existing
                    // roles. A repeated ID, or an ID of zero or below, sends the node to the
                    // create list instead: IDs 5, 5 and 0 put one node in the dictionary and two
                    // in xmlNodesToBeAdded.
                    if (!idRoleDefinitionDictionary.ContainsKey(id) && id > 0)
                    {
                        idRoleDefinitionDictionary.Add(id, xmlNode);
                    }
                    else
                    {
                        xmlNodesToBeAdded.Add(xmlNode);
                    }
                }

                // BreakInheritance(true, true) copies the inherited definitions and keeps existing
                // assignments, so a web that shared its parent's set now has its own copies for
                // the loop below to compare, delete and update.
                if (!web.HasUniqueRoleDefinitions)
                {
                    web.RoleDefinitions.BreakInheritance(true, true);
                }

                LogHelper.LogInfo("RemoteDeployerService.SetSiteRoles creating list of current roles that are not included in new xml definition. These roles will be removed ", new object[0]);
                // Existing definitions are sorted into two lists before anything is deleted, so
                // web.RoleDefinitions is not modified while it is being enumerated.
                System.Collections.Generic.List<SPRoleDefinition> currentRolesToBeDeleted = new System.Collections.Generic.List<SPRoleDefinition>();
                System.Collections.Generic.List<SPRoleDefinition> currentRolesToBeUpdated = new System.Collections.Generic.List<SPRoleDefinition>();

                foreach (SPRoleDefinition roleDefinition in web.RoleDefinitions)
                {
                    if (!idRoleDefinitionDictionary.ContainsKey(roleDefinition.Id))
                    {
                        currentRolesToBeDeleted.Add(roleDefinition);
                    }
                    else
                    {
                        currentRolesToBeUpdated.Add(roleDefinition);
                    }

                }
                // A known id that no definition on the site has is created as a new role.
                foreach (KeyValuePair<int, XmlNode> pair in idRoleDefinitionDictionary)
                {
                    if (!currentRolesToBeUpdated.Exists(role => role.Id == pair.Key))
                    {
                        xmlNodesToBeAdded.Add(pair.Value);
                    }
                }

                LogHelper.LogInfo("RemoteDeployerService.SetSiteRoles removing roles that are not exists in new sets of roles definition ", new object[0]);
                foreach (SPRoleDefinition currentRoleToBeDeleted in currentRolesToBeDeleted)
                {
                    // Deletion goes by the Id captured above; any definition whose Id is not among
                    // the XML's accepted IDs is removed from this web.
                    web.RoleDefinitions.DeleteById(currentRoleToBeDeleted.Id);
                }

                LogHelper.LogInfo("RemoteDeployerService.SetSiteRoles updating RoleDefinitions that exist in current web.RoleDefinitions collection", new object[0]);
                foreach (var currentRoleToBeUpdated in currentRolesToBeUpdated)
                {
                    // This lookup always finds a node, because only definitions whose Id is a
                    // dictionary key were put in currentRolesToBeUpdated.
                    var node = idRoleDefinitionDictionary[currentRoleToBeUpdated.Id];
                    var description = node.Attributes["Description"].Value;
                    var name = node.Attributes["Name"].Value;
                    var basePermission = node.Attributes["BasePermissions"].Value;
                    SPBasePermissions basePermissions;
                    ulong num;
                    // BasePermissions may be a decimal mask or flag names. "3" parses as 3 and is
                    // cast directly, while "ViewListItems, OpenItems" falls through to Enum.Parse,
                    // which ignores case and combines comma-separated names.
                    if (UInt64.TryParse(basePermission, out num))
                    {
                        basePermissions = (SPBasePermissions)num;
                    }
                    else
                    {
                        // An unknown name makes Enum.Parse throw ArgumentException. The call then
                        // ends in a fault, and deletions and updates already stored stay in place.
                        basePermissions = (SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), (string)basePermission, true);
                    }
                    currentRoleToBeUpdated.Description = description;
                    currentRoleToBeUpdated.Name = name;
                    currentRoleToBeUpdated.BasePermissions = basePermissions;
                    // Update stores each definition as soon as its fields are set, before the next
                    // one is handled.
                    currentRoleToBeUpdated.Update();

                }

                LogHelper.LogInfo("RemoteDeployerService.SetSiteRoles adding new roles that does not exist in current web.RoleDefinitions collection", new object[0]);
                foreach (XmlNode xmlNodeToBeAdded in xmlNodesToBeAdded)
                {
                    SPRoleDefinition roleDefToAdd = new SPRoleDefinition();
                    var description = xmlNodeToBeAdded.Attributes["Description"].Value;
                    var name = xmlNodeToBeAdded.Attributes["Name"].Value;
                    var basePermission = xmlNodeToBeAdded.Attributes["BasePermissions"].Value;
                    SPBasePermissions basePermissions;
                    ulong num;
                    if (UInt64.TryParse(basePermission, out num))
                    {
                        basePermissions = (SPBasePermissions)num;
                    }
                    else
                    {
                        basePermissions = (SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), (string)basePermission, true);
                    }
                    
                    // A name that already exists on the web updates that definition's description
                    // and permissions instead of adding a second definition with the same name.
                    // This includes names just given by the update loop above.
                    if (SharePointUtils.RoleDefinitionExists(web,name))
                    {
                        var roleDefinition = web.RoleDefinitions[name];
                        roleDefinition.Description = description;
                        roleDefinition.BasePermissions = basePermissions;
                        roleDefinition.Update();
                        continue;
                    }
                    
                        roleDefToAdd.Description = description;
                        roleDefToAdd.Name = name;
                        roleDefToAdd.BasePermissions = basePermissions;
                    // The new definition gets an Id from SharePoint; the ID attribute of its XML
                    // node is not applied to it.
                    web.RoleDefinitions.Add(roleDefToAdd);
                }

                web.Update();
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("RemoteDeployerService.SetSiteRoles web url = {0} an Exception occured. Exception message: {1}", new object[] { siteUrl, ex });
                // ExceptionDetail carries the original exception's type, message and stack trace
                // to the WCF client, and the message is repeated as the fault reason.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // Runs on success and on failure; web is still null if OpenWebByUrl threw.
                SharePointUtils.DisposeWebAndSite(web);
            }
        }

        #endregion RoleDefinitions

        #region RoleAssignments

        /// <summary>
        /// Applies newRoleAssignmentXml to the list's role assignments through
        /// ApplyRoleAssignmentsXml and then saves the list. Every failure is raised as a fault, so
        /// the method returns true whenever it returns at all.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool SetListRoleAssignments(string siteUrl, System.Guid listId, string newRoleAssignmentXml)
        {
            bool isSetListRA = true;
            
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                SPList list = web.Lists[listId];

                ApplyRoleAssignmentsXml(list.RoleAssignments, newRoleAssignmentXml);
                list.Update();
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("RemoteDeployerService.SetListRoleAssignments Exception occured. Exception message: {0}", new object[] { ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
            return isSetListRA;
        }

        /// <summary>
        /// Returns the item's own assignments as XML. An item that still inherits permissions
        /// yields an empty RoleAssignment element, so inherited permissions are never listed.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetListItemRoleAssignments(string siteUrl, Guid listId, int itemId)
        {
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                SPList list = web.Lists[listId];
                // A missing list or item is raised as NullReferenceException with the IDs and URL
                // in its message, and the catch turns it into a fault carrying that text.
                if (list == null)
                {
                    throw new NullReferenceException(string.Format("List with id:{0},url:{1} was not found", listId, siteUrl));
                }

                SPListItem item =  SharePointUtils.GetItemElevated(list, itemId);
                if (item == null)
                {
                    throw new NullReferenceException(string.Format("ListItem with id:{0}, listId:{1} url:{2} was not found",itemId, listId, siteUrl));
                }

                if (item.HasUniqueRoleAssignments)
                    return ToRoleAssignmentsXml(item.RoleAssignments);
                else return @"<RoleAssignment />";
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("RemoteDeployerService.GetListItemRoleAssignments an Exception occured. Exception message: {0}", new object[] { ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Applies newRoleAssignmentXml to a list item read through a web opened with a site
        /// administrator. A draft item is taken offline, and an approved item in a moderated list
        /// is set to draft; afterwards the item is approved again with the saved comment, modified
        /// date and editor. Failures in the two guarded moderation blocks are logged and swallowed,
        /// and any other failure becomes a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool SetListItemRoleAssignments(string siteUrl, Guid listId, Int32 itemId, string newRoleAssignmentXml)
        {
            // Set to true when this method takes the item offline or moves it out of the approved
            // state; a true value triggers re-approval at the end.
            bool isSetListItemRA = false;
            string comment = string.Empty;
            DateTime? modified = null;
            SPUser modifiedByUser = null;

            SPWeb web = null;
            SPWeb webWithListItemsAdmin = null;
            try
            {
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                // SiteAdministrators[0] needs at least one site administrator. The list and item
                // are read through webWithListItemsAdmin, while web only supplies that
                // administrator.
                webWithListItemsAdmin = SharePointUtils.OpenWebElevated(siteUrl, web.SiteAdministrators[0]);

                SPList list = webWithListItemsAdmin.Lists[listId];
                if (list == null)
                {
                    throw new NullReferenceException(string.Format("List with id:{0},url:{1} was not found", listId, siteUrl));
                }
                SPListItem item = SharePointUtils.GetItemElevated(list, itemId);
                if (item == null)
                {
                    throw new NullReferenceException(string.Format("ListItem with id:{0}, listId:{1} url:{2} was not found",itemId, listId, siteUrl));
                }
                LogHelper.LogInfo("RemoteDeployerService.SetListItemRoleAssignments list item = {0}", new object[] { item.Url });

                if (SharePointUtils.IsDraftItem(item))
                {
                    try
                    {
                        LogHelper.LogInfo("RemoteDeployerService.SetListItemRoleAssignments getting data from moderation comment field before removing item from moderation. These values will be restored after enabling modreation again", new object[0]);
                        isSetListItemRA = false;
                        // Comment, Modified and Editor are captured before TakeOffline so they can
                        // be passed back to UpdateItemWithModeration. An empty Modified value
                        // makes the DateTime cast throw, which lands in the catch below.
                        comment = item.ModerationInformation == null ? string.Empty : item.ModerationInformation.Comment;
                        modified = new DateTime?(((DateTime)item["Modified"]));
                        modifiedByUser = SharePointUtils.ResolveUserFromValue(webWithListItemsAdmin, (object)item["Editor"]);
                        item.File.TakeOffline();
                        // The item is read again through its file, so later steps see its state
                        // after TakeOffline rather than the earlier object.
                        item = item.File.Item;

                        isSetListItemRA = true;
                    }
                    catch (Exception ex)
                    {
                        // The failure only leaves isSetListItemRA false; the status check and the
                        // assignment write below still run.
                        LogHelper.LogInfo("RemoteDeployerService.SetListItemRoleAssignments Warning. Exception while putting moderated item to offline. Exception: {0}", new object[] { ex });
                        isSetListItemRA = false;
                    }
                }


                // The status is compared as text with "0", the Approved value of
                // SPModerationStatusType. An approved item in a moderated list is set to 3 (Draft)
                // through SystemUpdate, which keeps Modified and Editor and adds no version. A
                // null status field throws here and becomes a fault.
                string moderationStatus = ((object)item["_ModerationStatus"]).ToString();
                int status = 0;
                if (string.Compare(moderationStatus, status.ToString(), true, CultureInfo.InvariantCulture) == 0)
                {
                    if (list.EnableModeration)
                    {
                        item["_ModerationStatus"] = 3;
                        item.SystemUpdate();
                        isSetListItemRA = true;
                    }
                }

                // The assignments are written to the item object left by the steps above, which
                // may be the one read again through its file.
                ApplyRoleAssignmentsXml(item.RoleAssignments, newRoleAssignmentXml);

                // Re-approval also runs for items that SharePointUtils.IsPublished accepts, even
                // if no moderation state was changed above.
                if (isSetListItemRA || SharePointUtils.IsPublished(item))
                {
                    try
                    {
                        // The item is fetched again by ID from the elevated list before approval.
                        // comment, modified and modifiedByUser keep their initial empty or null
                        // values when the draft branch did not capture them.
                        item = SharePointUtils.GetItemElevated(list, item.ID);
                        UpdateItemWithModeration(item, true, TSPModerationStatusType.Approved, comment, modified, modifiedByUser);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogInfo("RemoteDeployerService.SetListItemRoleAssignments Warning. Exception while putting moderated item to OnLine and restoring moderation fields {0}", new object[] { ex });
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("RemoteDeployerService.SetListItemRoleAssignments Exception occured. Exception message: {0}", new object[] { ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // The elevated web is released first, then the web it was opened from.
                SharePointUtils.DisposeWebAndSite(webWithListItemsAdmin);
                SharePointUtils.DisposeWebAndSite(web);
            }
            // The result is true whenever no fault was raised; isSetListItemRA only decides
            // whether re-approval runs.
            return true;
        }

        #region Role assignments HELPERS
        /// <summary>
        /// Writes one RoleAssignment root with a fixed id of "1", and one Assignment child for
        /// every role definition bound to every assignment. For example, a member with ID 7 bound
        /// to definitions 2 and 3 yields two Assignment elements with member="7". No XML
        /// declaration is written, because WriteStartDocument is never called.
        /// </summary>
        private static string ToRoleAssignmentsXml(SPRoleAssignmentCollection rolesAssignments)
        {
            StringBuilder roleAssignmentXmlBuilder = new StringBuilder();
            using (StringWriter writer = new StringWriter(roleAssignmentXmlBuilder, CultureInfo.InvariantCulture))
            {
                using (XmlTextWriter xmlWriter = new XmlTextWriter(writer))
                {
                    xmlWriter.WriteStartElement("RoleAssignment");
                    xmlWriter.WriteAttributeString("id", "1");

                    foreach (SPRoleAssignment roleAssignment in rolesAssignments)
                    {
                        foreach (SPRoleDefinition roleDef in roleAssignment.RoleDefinitionBindings)
                        {
                            xmlWriter.WriteStartElement("Assignment");
                            xmlWriter.WriteAttributeString("member", roleAssignment.Member.ID.ToString());
                            xmlWriter.WriteAttributeString("roleDefinitionId", roleDef.Id.ToString());
                            xmlWriter.WriteEndElement();
                        }
                    }
                    xmlWriter.WriteEndElement();
                    // Closing flushes the XmlTextWriter into the StringBuilder, so the builder
                    // holds the whole document when ToString is read.
                    xmlWriter.Close();
                }
            }
            return roleAssignmentXmlBuilder.ToString();
        }
        #endregion Role assignments HELPERS

        #endregion RoleAssignments

        #region Permissions

        /// <summary>
        /// Returns the web's role definitions as serialized by the collection's Xml property. The
        /// string is produced before finally releases the web.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetRoleDefinitions(string siteUrl)
        {
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                return web.RoleDefinitions.Xml;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("RemoteDeployerService.GetRoleDefinitions Exception occured. Exception message: {0}", new object[] { ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }

        }

        /// <summary>
        /// Returns page layout names for a publishing site, or an empty list when
        /// IsPublishingSiteSafe rejects the site collection or IsPublishingWeb rejects the web at
        /// the URL. The site collection is released by the using block and the separately opened
        /// web by the inner finally. The names come from GetPageLayoutNames on the site collection.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<string> GetPageLayouts(string publishingSiteUrl)
        {            
            try
            {
                LogHelper.LogInfo("RemoteDeployerService.GetPageLayouts for web {0}", new object[] { publishingSiteUrl });
                List<string> pageLayouts = new List<string>();

                using (SPSite spSite = SharePointUtils.OpenSite(publishingSiteUrl))
                {
                    if (!IsPublishingSiteSafe(spSite))
                    {
                        LogHelper.LogInfo("RemoteDeployerService.GetPageLayouts Warning!!! PublishingWeb was not found and web has no custom page layouts. Nothing more to do for web {0}", new object[] { publishingSiteUrl });
                        return pageLayouts;
                    }
                    SPWeb web = null;
                    try
                    {
                         web = SharePointUtils.OpenWebByUrl(publishingSiteUrl);
                        
                        if (!IsPublishingWeb(web))
                        {
                            LogHelper.LogInfo("RemoteDeployerService.GetPageLayouts PublishingWeb was not found for web {0}", new object[] { publishingSiteUrl });
                             return pageLayouts;
                        }
                       pageLayouts = GetPageLayoutNames(spSite);
                        LogHelper.LogInfo("RemoteDeployerService.GetPageLayouts collected {0} pageLayouts for web {1}", new object[] { pageLayouts.Count, publishingSiteUrl });
                    }
                    finally
                    {
                        SharePointUtils.DisposeWebAndSite(web);
                    }
                }
                return pageLayouts;
            }
            catch (Exception ex)
            {
                // Here only the exception message is logged, and the fault is raised without an
                // explicit reason text.
                LogHelper.LogInfo("RemoteDeployerService.GetPageLayouts Exception occured. Exception message: {0}", new object[] { ex.Message });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex));
            }
        }

        #endregion Permissions


        /// <summary>
        /// Gives the item its own permissions, copying the inherited assignments when
        /// copyRoleAssignments is true. An item that already has unique assignments is only logged,
        /// and true is returned in both cases.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool BreakListItemRoleInheritance(string siteUrl, Guid listId, int itemId, bool copyRoleAssignments)
        {
            SPWeb web = null;
            
            try
            {
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                SPList list = web.Lists[listId];
                if (list == null)
                {
                    throw new NullReferenceException(string.Format("List with id:{0},url:{1} was not found", listId, siteUrl));
                }
                SPListItem item = SharePointUtils.GetItemElevated(list, itemId);
                if (item == null)
                {
                    throw new NullReferenceException(string.Format("ListItem with id:{0}, listId:{1} url:{2} was not found", itemId, listId, siteUrl));
                }
                if (!item.HasUniqueRoleAssignments)
                {
                    item.BreakRoleInheritance(copyRoleAssignments);
                }
                else
                {
                    LogHelper.LogInfo("RemoteDeployerService.BreakListItemRoleInheritance List item found but it already has unique role assignment :{0}", new object[] { item.Name });
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("BreakListItemRoleInheritance could not BreakListItemRoleInheritance;  ****  itemId: [{0}];  listId: [{1}]; siteUrl: [{2}]; {3}", new object[] { itemId, listId, siteUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }


        /// <summary>
        /// Makes the item inherit permissions again. ResetRoleInheritance is called whether or not
        /// the item currently has unique assignments.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool ResetListItemRoleInheritance(string siteUrl, Guid listId, int itemId)
        {
            SPWeb web = null;
            
            try
            {
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                SPList list = web.Lists[listId];
                if (list == null)
                {
                    throw new NullReferenceException(string.Format("List with id:{0},url:{1} was not found", listId, siteUrl));
                }
                SPListItem item = SharePointUtils.GetItemElevated(list, itemId);
                if (item == null)
                {
                    throw new NullReferenceException(string.Format("ListItem with id:{0}, listId:{1} url:{2} was not found", itemId, listId, siteUrl));
                }
                item.ResetRoleInheritance();
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("ResetListItemRoleInheritance could not ResetListItemRoleInheritance;  ****  itemId: [{0}];  listId: [{1}]; siteUrl: [{2}]; {3}", new object[] { itemId, listId, siteUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }



        /// <summary>
        /// Breaks inheritance at list level, copying inherited assignments when copyRoleAssignments
        /// is true. A list that is already unique is only logged, and entry and completion are
        /// logged around the change.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool BreakListRoleInheritance(string siteUrl, Guid listId, bool copyRoleAssignments)
        {
            SPList list = null;
            SPWeb web = null;
            try
            {
                LogHelper.LogInfo("RemoteDeployerService.BreakListRoleInheritance web url = {0} list Id = {1}", new object[] { siteUrl, listId });
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                list = web.Lists[listId];
                if (list == null)
                {
                    throw new NullReferenceException(string.Format("List with id:{0},url:{1} was not found", listId, siteUrl));
                }
                if (!list.HasUniqueRoleAssignments)
                {
                    list.BreakRoleInheritance(copyRoleAssignments);
                    list.ParentWeb.Dispose();
                }
                else
                {
                    LogHelper.LogInfo("RemoteDeployerService.BreakListRoleInheritance List found but it already has unique role assignment :{0}", new object[] { list.Title });
                }
                LogHelper.LogInfo("RemoteDeployerService.BreakListRoleInheritance List BreakRoleInheritance OC web url = {0} list Id = {1}", new object[] { siteUrl, listId });
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("BreakListRoleInheritance could not BreakListRoleInheritance;  ****  listId: [{0}]; siteUrl: [{1}]; {2}", new object[] { listId, siteUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Makes the list inherit its parent's permissions again, whatever its current state, and
        /// returns true unless a fault is raised.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool ResetListRoleInheritance(string siteUrl, Guid listId)
        {
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                SPList list = web.Lists[listId];
                if (list == null)
                {
                    throw new NullReferenceException(string.Format("List with id:{0},url:{1} was not found", listId, siteUrl));
                }
                list.ResetRoleInheritance();
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("ResetListRoleInheritance could not ResetListRoleInheritance;  ****  listId: [{0}]; siteUrl: [{1}]; {2}", new object[] { listId, siteUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }
    }
}

/*
 * Reads and rewrites the permission setup of SharePoint sites, lists and list items through WCF
 * operations, and lists the page layouts of publishing sites. Most operations open an SPWeb with
 * SharePointHelper, work on it, and dispose it in a finally block, so the web is released whether
 * the work succeeds or fails. Every public operation logs any exception and rethrows it as a
 * FaultException<ExceptionDetail>, so callers see failures as faults and never as a false return.
 * Role assignments are written through the shared ApplyRoleAssignmentsXml helper and read back as
 * XML by BuildRoleAssignmentsXml. Writing item assignments also moves a moderated item out of its
 * approved or pending state first and re-approves it afterwards.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Microsoft.SharePoint;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Text;
using System.Web;
using Talnelio.Common;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Service to Deploy Data to SharePoint 2007 from CLR4.5 environment
    /// </summary>
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Makes the site's role definitions match the XML. A site definition whose ID appears in
        /// the XML is updated in place, and a site definition whose ID is absent is deleted. Every
        /// remaining XML node is added, or it is updated by name if a role with that name already
        /// exists. Example: the site has IDs 10 and 11 and the XML lists 11 and 0. Then 10 is
        /// deleted, 11 is updated, and the node with ID 0 is added as a new role.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void SetSiteRoles(string siteUrl, string newRolesXml)
        {
            SPWeb web = null;

            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);

                Dictionary<int, XmlNode> rolesByDefinitionIdFromXml = new Dictionary<int, XmlNode>();
                List<XmlNode> rolesWithNewIdFromXml = new List<XmlNode>();

                XmlDocument roleDefinitionsXml = new XmlDocument();
                // With no resolver, external DTD or entity references in the incoming XML are not
                // fetched while loading.
                roleDefinitionsXml.XmlResolver = null;
                roleDefinitionsXml.LoadXml(newRolesXml);

                // Grouping into known and unknown roles.

                foreach (XmlNode node in roleDefinitionsXml.DocumentElement.ChildNodes)
                {
                    // A missing or non-numeric ID attribute throws here, before the site is
                    // touched, and the outer catch turns it into a fault.
                    int definitionId = int.Parse(node.Attributes["ID"].Value);

                    // Only the first node with a given positive ID counts as known. Later
                    // duplicates and IDs of zero or less become new roles, so two nodes with ID 5
                    // give one update and one add.
                    if (!rolesByDefinitionIdFromXml.ContainsKey(definitionId) && definitionId > 0)
                    {
                        rolesByDefinitionIdFromXml.Add(definitionId, node);
                    }
                    else
                    {
                        rolesWithNewIdFromXml.Add(node);
                    }
                }

                // Definitions can only be changed on a web that holds its own collection.
                // BreakInheritance(true, true) copies the inherited definitions and keeps role
                // assignments. This runs before the sort below, so the sort sees the web's own
                // collection.
                if (!web.HasUniqueRoleDefinitions)
                {
                    // Breaking inheritance
                    web.RoleDefinitions.BreakInheritance(true, true);
                }

                // Definitions are sorted into these lists first, so the deletes and updates below
                // do not change web.RoleDefinitions while it is being enumerated.
                List<SPRoleDefinition> rolesToDelete = new List<SPRoleDefinition>();
                List<SPRoleDefinition> rolesToUpdate = new List<SPRoleDefinition>();

                LogHelper.LogMessage("Sorting existing site roles", new object[0]);
                foreach (SPRoleDefinition definition in web.RoleDefinitions)
                {
                    if (rolesByDefinitionIdFromXml.ContainsKey(definition.Id))
                    {
                        rolesToUpdate.Add(definition);
                    }
                    else
                    {
                        rolesToDelete.Add(definition);
                    }
                }
                // A known id that no definition on the site has is created as a new role.
                foreach (KeyValuePair<int, XmlNode> pair in rolesByDefinitionIdFromXml)
                {
                    // Example: XML ID 12 with no site definition of ID 12 is not in rolesToUpdate,
                    // so its node joins the new roles and is added below.
                    if (!rolesToUpdate.Exists(role => role.Id == pair.Key))
                    {
                        rolesWithNewIdFromXml.Add(pair.Value);
                    }
                }

                LogHelper.LogMessage("Site Roles for Deletion", new object[0]);
                // Deletes run before adds, so a new role may reuse the name of a definition
                // removed here without matching the name check below.
                foreach (SPRoleDefinition role in rolesToDelete)
                {
                    // Deleting role
                    web.RoleDefinitions.DeleteById(role.Id);
                }


                LogHelper.LogMessage("Update Role Exist Roles", new object[0]);
                foreach (SPRoleDefinition role in rolesToUpdate)
                {
                    // The key is always present, because rolesToUpdate holds only definitions
                    // whose ID was found in this dictionary.
                    var roleXml = rolesByDefinitionIdFromXml[role.Id];

                    string roleDescription = roleXml.Attributes["Description"].Value;
                    string roleName = roleXml.Attributes["Name"].Value;

                    string basePermissionsStringrepresentation = roleXml.Attributes["BasePermissions"].Value;

                    ulong parsedBasePermission;
                    SPBasePermissions permissions;

                    // A numeric value such as 7926850 is cast straight to the flags enum. A list
                    // of names such as "EditListItems, ApproveItems" fails TryParse, and
                    // Enum.Parse combines the flags case-insensitively. An unknown name throws,
                    // and the fault ends the call after the deletes above have already run.
                    if (ulong.TryParse(basePermissionsStringrepresentation, out parsedBasePermission))
                    {
                        // For situation when Permissions = 7926850
                        permissions = (SPBasePermissions)parsedBasePermission;
                    }
                    else
                    {
                        // For situation when Permissions = 'EditListItems, ApproveItems'
                        permissions = (SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), basePermissionsStringrepresentation, true);
                    }

                    role.Description = roleDescription;
                    role.Name = roleName;

                    role.BasePermissions = permissions;
                    // Each changed definition is saved on its own; web.Update at the end runs only
                    // if every step succeeds.
                    role.Update();
                }

                LogHelper.LogMessage("Adding not exist roles", new object[0]);
                foreach (XmlNode roleXml in rolesWithNewIdFromXml)
                {
                    SPRoleDefinition newRole = new SPRoleDefinition();

                    string roleDescription = roleXml.Attributes["Description"].Value;
                    string roleName = roleXml.Attributes["Name"].Value;

                    string basePermissionsStringrepresentation = roleXml.Attributes["BasePermissions"].Value;

                    ulong parsedBasePermission;
                    SPBasePermissions permissions;

                    if (ulong.TryParse(basePermissionsStringrepresentation, out parsedBasePermission))
                    {
                        // For situation when Permissions = 7926850
                        permissions = (SPBasePermissions)parsedBasePermission;
                    }
                    else
                    {
                        // For situation when Permissions = 'EditListItems, ApproveItems'
                        permissions = (SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), basePermissionsStringrepresentation, true);
                    }

                    // When a definition with this name already exists, for example one copied when
                    // inheritance was broken, only its Description and BasePermissions are
                    // overwritten. Its name and ID stay as they are.
                    if (SharePointHelper.RoleDefinitionExists(web, roleName))
                    {
                        // Getting from web existing role and update direct link role-object
                        SPRoleDefinition existingRole = web.RoleDefinitions[roleName];

                        existingRole.Description = roleDescription;
                        existingRole.BasePermissions = permissions;

                        existingRole.Update();
                    }
                    else
                    {
                        newRole.Description = roleDescription;
                        newRole.BasePermissions = permissions;

                        newRole.Name = roleName;

                        web.RoleDefinitions.Add(newRole);
                    }
                }

                // Saves the web after all deletes, updates and adds.
                web.Update();
            }
            catch (Exception exc)
            {
                LogHelper.LogMessage("Error in SetSiteRoles", new object[] { siteUrl, exc });
                // The fault carries the original exception's detail and message back to the WCF
                // client; the other operations follow the same pattern.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            finally
            {
                // Runs on success and on failure, so the web opened above is released either way.
                SharePointHelper.DisposeWebAndSite(web);
            }
        }


        /// <summary>
        /// Replaces the list's role assignments with those in the XML and saves the list. The
        /// method returns true only when no exception occurs; any failure reaches the caller as a
        /// fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool SetListRoleAssignments(string siteUrl, Guid listId, string newRoleAssignmentXml)
        {
            bool retVal = false;
            SPWeb web = null;

            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);

                SPList list = web.Lists[listId];

                ApplyRoleAssignmentsXml(list.RoleAssignments, newRoleAssignmentXml);
                list.Update();

                retVal = true;
            }
            catch (Exception exc)
            {
                LogHelper.LogMessage("Error in SetListRoleAssignments", new object[] { exc });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }

            return retVal;
        }

        /// <summary>
        /// Returns null when the item inherits its permissions, and otherwise the XML built from
        /// its own assignments. An item with unique but empty assignments gives a root element
        /// holding only the Version attribute, so callers can tell the two cases apart.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetListItemRoleAssignments(string siteUrl, Guid listId, int itemId)
        {
            SPWeb web = null;

            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);

                SPList list = web.Lists[listId];

                // A missing list or item is raised with its IDs and the web URL in the message,
                // which then becomes the fault text.
                if (list == null)
                {
                    throw new NullReferenceException(String.Format("Cannot find SPList with Id: {0}. Web url: {1}", listId, siteUrl));
                }

                SPListItem item = SharePointHelper.GetListItemElevated(list, itemId);

                if (item == null)
                {
                    throw new NullReferenceException(String.Format("Cannot find SPListItem with Id: {0} from list Id: {1}. Web url: {2}", itemId, listId, siteUrl));
                }

                return item.HasUniqueRoleAssignments ? BuildRoleAssignmentsXml(item.RoleAssignments) : null;
            }
            catch (Exception exc)
            {
                LogHelper.LogMessage("Error in .GetListItemRoleAssignments()", new object[] { exc });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Applies role assignments to an item in moderated lists as well. A pending item is taken
        /// offline, and an approved item in a moderated list is set back to draft. Then the
        /// assignments are applied, and the item is re-approved with the reason, date and editor it
        /// had before.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool SetListItemRoleAssignments(string siteUrl, Guid listId, int itemId, string newRoleAssignmentXml)
        {
            bool retVal = false;
            string reason = string.Empty;
            // These hold the moderation state captured before taking the item offline. They stay
            // empty or null when the item was not pending, and are passed unchanged to
            // SetItemModeration on re-approval.
            DateTime? moderatedDate = null;
            SPUser moderatedBy = null;

            SPWeb rootWeb = null;
            SPWeb web = null;

            try
            {
                rootWeb = SharePointHelper.OpenWeb(siteUrl);
                // rootWeb is used only to find the first site administrator, and every list and
                // item operation below runs through the web opened as that user.
                web = SharePointHelper.OpenWebAsUser(siteUrl, rootWeb.SiteAdministrators[0]);

                SPList list = web.Lists[listId];

                if (list == null)
                {
                    throw new NullReferenceException(String.Format("Cannot find SPList with Id: {0}. Web url: {1}", listId, siteUrl));
                }

                SPListItem item = SharePointHelper.GetListItemElevated(list, itemId);

                if (item == null)
                {
                    throw new NullReferenceException(String.Format("Cannot find SPListItem with Id: {0} from list Id: {1}. Web url: {2}", itemId, listId, siteUrl));
                }

                LogHelper.LogMessage("Applying Role Assignments via ListItem TakeOffline Dance with Item Url: {0}", new object[] { item.Url });


                // ============================================================
                // TAKING A FILE OFFLINE
                // ============================================================
                // Required if the item is pending moderation.
                if (SharePointHelper.IsPendingModeration(item))
                {
                    try
                    {
                        LogHelper.LogMessage("Item changed", new object[0]);

                        // Modified, Editor and the moderation comment are read before TakeOffline,
                        // so the re-approval step can write them back. A failed cast or lookup is
                        // caught by the inner handler below.
                        moderatedDate = (DateTime)item["Modified"];
                        moderatedBy = SharePointHelper.GetUserFromIdString(web, item["Editor"]);

                        if (item.ModerationInformation != null)
                        {
                            reason = item.ModerationInformation.Comment;
                        }

                        item.File.TakeOffline();
                        // The item is re-read through its file so that later steps work on the
                        // state after TakeOffline. Any failure in this block is only logged and
                        // clears retVal, and the method carries on with the item as it was.
                        item = item.File.Item;

                        retVal = true;
                    }
                    catch (Exception exc)
                    {
                        LogHelper.LogMessage("Failed to take File offline", new object[] { exc });
                        retVal = false;
                    }
                }


                // ============================================================
                // Moving an approved ListItem back to draft
                // ============================================================
                string level = ((item[SPBuiltInFieldId.WorkflowStatus]).ToString());
                // The field value is compared as text with the integer value of Approved, ignoring
                // case. If the field is null, ToString throws and the call ends as a fault.
                if (String.Compare(level, ((int)SPModerationStatusType.Approved).ToString(), true, CultureInfo.InvariantCulture) == 0)
                {
                    if (list.EnableModeration)
                    {
                        // Setting the field to Draft is saved with SystemUpdate, which does not
                        // change the item's Modified and Editor values. retVal then marks the item
                        // for re-approval below.
                        item[SPBuiltInFieldId.WorkflowStatus] = ((int)SPModerationStatusType.Draft);
                        item.SystemUpdate();

                        retVal = true;
                    }
                }

                // Assignments are applied while the item is offline or in draft, between the two
                // moderation steps.
                ApplyRoleAssignmentsXml(item.RoleAssignments, newRoleAssignmentXml);


                // ============================================================
                // RE-APPROVING A FILE
                // ============================================================
                if (retVal || SharePointHelper.CanSubmitForApproval(item))
                {
                    try
                    {
                        // Refreshing item
                        item = SharePointHelper.GetListItemElevated(list, item.ID);
                        SetItemModeration(item, true, TSPModerationStatusType.Approved, reason, moderatedDate, moderatedBy);
                    }
                    catch (Exception exc)
                    {
                        LogHelper.LogMessage("Failed to re-approve File", new object[] { exc });
                    }
                }
            }
            catch (Exception exc)
            {
                LogHelper.LogMessage("Error in SetListItemRoleAssignments", new object[] { exc });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            finally
            {
                // The administrator web is disposed before rootWeb, the reverse of the order in
                // which they were opened.
                SharePointHelper.DisposeWebAndSite(web);
                SharePointHelper.DisposeWebAndSite(rootWeb);
            }

            // retVal only controls re-approval; the method returns true on every path that does
            // not throw.
            return true;
        }

        /// <summary>
        /// Flattens the assignments into one element per member and role definition pair. Example:
        /// member 7 bound to definitions 1073741826 and 1073741827 gives two elements, each
        /// carrying member ID 7 and one definition ID. The attribute names come from
        /// AssignmentsXmlConst.
        /// </summary>
        private static String BuildRoleAssignmentsXml(SPRoleAssignmentCollection assignments)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // The StringBuilder collects everything the XmlTextWriter writes through the
            // StringWriter. It is read only after the writer is closed, so all output has been
            // flushed.
            using (StringWriter stringWriter = new StringWriter(stringBuilder, CultureInfo.InvariantCulture))
            {
                using (XmlTextWriter writer = new XmlTextWriter(stringWriter))
                {
                    writer.WriteStartElement(AssignmentsXmlConst.RoleAssignmentsMarker);
                    writer.WriteAttributeString("Version", "1");
                    foreach (SPRoleAssignment assign in assignments)
                    {
                        foreach (SPRoleDefinition definition in assign.RoleDefinitionBindings)
                        {
                            writer.WriteStartElement(AssignmentsXmlConst.RoleDefinitionBindingsMarker);
                            writer.WriteAttributeString(AssignmentsXmlConst.MemberAtribute, assign.Member.ID.ToString());
                            writer.WriteAttributeString(AssignmentsXmlConst.RoleDefinitionIdAtribute, definition.Id.ToString());
                            writer.WriteEndElement();
                        }
                    }
                    writer.WriteEndElement();
                    writer.Close();
                }
            }
            
            return stringBuilder.ToString();
        }


        /// <summary>
        /// Returns SharePoint's own XML form of the web's role definitions. The string is produced
        /// before the finally block disposes the web.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetRoleDefinitions(string siteUrl)
        {
            SPWeb web = null;

            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);

                return web.RoleDefinitions.Xml;
            }
            catch (Exception exc)
            {
                LogHelper.LogMessage("Error in GetRoleDefinitions", new object[] { exc });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Returns the page layout names of a publishing site. The result is an empty list when
        /// either the site or the web at the URL is not a publishing one. Failures become a fault
        /// that carries the exception detail.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<string> GetPageLayouts(string publishingSiteUrl)
        {
            List<string> retVal;

            try
            {
                LogHelper.LogMessage("Receiving Page Layouts from Server", new object[] { publishingSiteUrl });

                List<string> layouts = new List<string>();

                using (SPSite site = SharePointHelper.OpenSite(publishingSiteUrl))
                {
                    // A non-publishing site yields an empty list rather than a fault; the return
                    // inside the using block still disposes the site.
                    if (!IsPublishingSiteSafe(site))
                    {
                        LogHelper.LogMessage("Web is not Publishing Web, requesting 'Master Page and Page Layouts' list directly", new object[] { publishingSiteUrl });

                        return layouts;
                    }

                    SPWeb web = null;

                    try
                    {
                        // The web is opened only to check that the URL points to a publishing web;
                        // the layout names are read from the site.
                        web = SharePointHelper.OpenWeb(publishingSiteUrl);

                        if (!IsPublishingWeb(web))
                        {
                            LogHelper.LogMessage("Web URL does not point to PublishingWeb object", new object[] { publishingSiteUrl });

                            return layouts;
                        }

                        layouts = GetPageLayoutNames(site);
                        LogHelper.LogMessage("Successfully receiving {0} Page Layouts", new object[] { layouts.Count, publishingSiteUrl });
                    }
                    finally
                    {
                        SharePointHelper.DisposeWebAndSite(web);
                    }
                }

                retVal = layouts;

            }
            catch (Exception exc)
            {
                LogHelper.LogMessage("An exception occured at GetPageLayouts", new object[] { exc.Message });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc));
            }

            return retVal;
        }

        #region ROLE INHERITANCE MANIPULATION

        /// <summary>
        /// Breaks inheritance only when the item still inherits. copyRoleAssignments chooses
        /// between copying the parent's assignments and starting with none. An item that is already
        /// unique is left as it is and only logged, and true is returned either way.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool BreakListItemRoleInheritance(string siteUrl, Guid listId, int itemId, bool copyRoleAssignments)
        {
            SPWeb web = null;

            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);

                SPList list = web.Lists[listId];

                if (list == null)
                {
                    throw new NullReferenceException(String.Format("Cannot find SPList with Id: {0}. Web url: {1}", listId, siteUrl));
                }

                SPListItem item = SharePointHelper.GetListItemElevated(list, itemId);

                if (item == null)
                {
                    throw new NullReferenceException(String.Format("Cannot find SPListItem with Id: {0} from list Id: {1}. Web url: {2}", itemId, listId, siteUrl));
                }

                if (!item.HasUniqueRoleAssignments)
                {
                    item.BreakRoleInheritance(copyRoleAssignments);
                }
                else
                {
                    LogHelper.LogMessage("Item already has Unique Role Assignments. Item Id = {0}", new object[] { item.Name });
                }

                return true;
            }
            catch (Exception exc)
            {
                LogHelper.LogMessage("Exception at /Service.BreakListItemRoleInheritance", new object[] { itemId, listId, siteUrl, exc });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Makes the item inherit its permissions from its parent again, dropping any unique
        /// assignments it holds. This runs whether or not the item is currently unique.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool ResetListItemRoleInheritance(string siteUrl, Guid listId, int itemId)
        {
            // ResetRoleInheritance
            SPWeb web = null;

            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);

                SPList list = web.Lists[listId];
                if (list == null)
                {
                    throw new NullReferenceException(String.Format("Cannot find SPList with Id: {0}. Web url: {1}", listId, siteUrl));
                }

                SPListItem item = SharePointHelper.GetListItemElevated(list, itemId);

                if (item == null)
                {
                    throw new NullReferenceException(String.Format("Cannot find SPListItem with Id: {0} from list Id: {1}. Web url: {2}", itemId, listId, siteUrl));
                }

                item.ResetRoleInheritance();
                return true;
            }
            catch (Exception exc)
            {
                LogHelper.LogMessage("Exception at /Service.ResetListItemRoleInheritance", new object[] { itemId, listId, siteUrl, exc });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }


        /// <summary>
        /// Breaks the list's permission inheritance only when the list still inherits, copying the
        /// parent's assignments if copyRoleAssignments is true. An already unique list is logged
        /// and left unchanged, and true is returned on every path that does not throw.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool BreakListRoleInheritance(string siteUrl, Guid listId, bool copyRoleAssignments)
        {
            SPList list = null;
            SPWeb web = null;

            try
            {
                LogHelper.LogMessage("Trying to break list role inheritance", new object[] { siteUrl, listId });

                web = SharePointHelper.OpenWeb(siteUrl);
                
                list = web.Lists[listId];

                if (list == null)
                {
                    throw new NullReferenceException(String.Format("Cannot find SPList with Id: {0}. Web url: {1}", listId, siteUrl));
                }


                if (!list.HasUniqueRoleAssignments)
                {
                    list.BreakRoleInheritance(copyRoleAssignments);
                    list.ParentWeb.Dispose();
                }
                else
                {
                    LogHelper.LogMessage("List already has Unique Role Assignments. List title = {0}", new object[] { list.Title });
                }

                LogHelper.LogMessage("List role inheritance break successfully", new object[] { siteUrl, listId });

                return true;
            }
            catch (Exception exc)
            {
                LogHelper.LogMessage("Exception at /Service.BreakListRoleInheritance", new object[] { listId, siteUrl, exc });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }
        
        /// <summary>
        /// Makes the list inherit its permissions from its web again, dropping any unique
        /// assignments. A missing list ends the call as a fault carrying the list ID and the web
        /// URL.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool ResetListRoleInheritance(string siteUrl, Guid listId)
        {
            // ResetListRoleInheritance
            SPWeb web = null;

            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);

                SPList list = web.Lists[listId];
                if (list == null)
                {
                    throw new NullReferenceException(String.Format("Cannot find SPList with Id: {0}. Web url: {1}", listId, siteUrl));
                }

                list.ResetRoleInheritance();
                return true;
            }
            catch (Exception exc)
            {
                LogHelper.LogMessage("Exception at /Service.ResetListRoleInheritance", new object[] { listId, siteUrl, exc });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        #endregion
    }
}

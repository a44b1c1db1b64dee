/*
 * Service operations that read and change SharePoint permission settings on a site, list or list
 * item, and report a site's role definitions and page layouts. Each operation opens an SPWeb from
 * the URL it is given, does its work, and disposes that web in a finally block. Any exception is
 * logged and rethrown as FaultException<ExceptionDetail>, so the WCF caller receives the details
 * instead of a false or empty result. SetSiteRoles reconciles the web's role definitions with an
 * XML description. SetListItemRoleAssignments moves an item out of approval around the permission
 * change and approves it again afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Xml;
using Microsoft.SharePoint;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService
    {
        #region Permissions
        /// <summary>
        /// Makes the web's role definitions match the XML: definitions whose ids are absent from
        /// the XML are deleted, matching ids are updated in place, and the rest are created.
        /// Example: XML ids {5, 9} and web ids {5, 7} delete 7, update 5 and create 9.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void SetSiteRoles(string siteUrl, string newRolesXml)
        {
            XmlDocument config = new XmlDocument();

            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWeb(siteUrl);

                config.LoadXml(newRolesXml);

                List<XmlNode> newRoles = new List<XmlNode>();
                Dictionary<int, XmlNode> newRoleIdMapping = new Dictionary<int, XmlNode>();
                // Each child of the root is one role. A positive id seen for the first time goes
                // into the id map. An id of zero or less, or a repeated id, sends the node to
                // newRoles. Example: ids 5, 5, 0 put the first 5 in the map and the second 5 and
                // the 0 into newRoles. A missing or non-numeric id makes int.Parse throw, which
                // ends up as a fault.
                foreach (XmlNode role in config.DocumentElement.ChildNodes)
                {
                    int roleId = int.Parse(role.Attributes[StringResolver.GetString(9326)].Value);
                    if (!newRoleIdMapping.ContainsKey(roleId) && roleId > 0)
                        newRoleIdMapping.Add(roleId, role);
                    else
                        newRoles.Add(role);
                }

                // The web must have its own role definition collection before it can be edited.
                // Both flags true copy the inherited definitions and keep the existing role
                // assignments.
                if (!web.HasUniqueRoleDefinitions)
                    web.RoleDefinitions.BreakInheritance(true, true);

                List<SPRoleDefinition> deleteRoles = new List<SPRoleDefinition>();
                List<SPRoleDefinition> updateRoles = new List<SPRoleDefinition>();
                LogHelper.WriteInfoLog(StringResolver.GetString(7523));
                // Existing definitions are only sorted into lists here. Deleting while enumerating
                // web.RoleDefinitions would change the collection mid-loop.
                foreach (SPRoleDefinition role in web.RoleDefinitions)
                {
                    if (!newRoleIdMapping.ContainsKey(role.Id))
                        deleteRoles.Add(role);
                    else
                        updateRoles.Add(role);
                } // foreach

                // A map entry with no existing definition of that id is queued for creation
                // instead. Without this, an XML id unknown to the web would be silently dropped.
                // The inner loop is a plain linear scan of updateRoles.
                foreach (KeyValuePair<int, XmlNode> pair in newRoleIdMapping)
                {
                    bool exists = false;
                    foreach (SPRoleDefinition existingRole in updateRoles)
                        if (existingRole.Id == pair.Key)
                            exists = true;
                    if (!exists)
                        newRoles.Add(pair.Value);
                }

                LogHelper.WriteInfoLog(StringResolver.GetString(7503));

                #region Delete outdated roles
                // Deletions run before creations. A name freed by a deleted definition is
                // therefore not found by the name check below, and a new definition is added under
                // it.
                foreach (SPRoleDefinition role in deleteRoles)
                    web.RoleDefinitions.DeleteById(role.Id);
                #endregion

                LogHelper.WriteInfoLog(StringResolver.GetString(7592));

                #region Update existing role definitions
                foreach (SPRoleDefinition role in updateRoles)
                {
                    XmlNode roleNode = newRoleIdMapping[role.Id];
                    string description = roleNode.Attributes[StringResolver.GetString(7570)].Value;
                    string name = roleNode.Attributes[StringResolver.GetString(12805)].Value;
                    // The permission attribute may be a numeric mask or flag names. TryParse
                    // handles a mask such as "4611686018427387903". Otherwise Enum.Parse, ignoring
                    // case, accepts one name or comma-separated names such as "ViewListItems,
                    // Open", OR-ed together. An unknown name throws.
                    string strPermission = roleNode.Attributes[StringResolver.GetString(7654)].Value;
                    SPBasePermissions permission;
                    ulong permissionFlag;
                    if (ulong.TryParse(strPermission, out permissionFlag))
                        permission = (SPBasePermissions)permissionFlag;
                    else
                        permission = (SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), strPermission, true);

                    role.Description = description;
                    role.Name = name;
                    role.BasePermissions = permission;
                    role.Update();
                }
                #endregion

                LogHelper.WriteInfoLog(StringResolver.GetString(7670));

                #region Create new definitions
                // These are nodes with no usable id match, so matching falls back to the
                // definition name.
                foreach (XmlNode roleNode in newRoles)
                {
                    SPRoleDefinition role = new SPRoleDefinition();
                    string description = roleNode.Attributes[StringResolver.GetString(7570)].Value;
                    string name = roleNode.Attributes[StringResolver.GetString(12805)].Value;
                    string strPermission = roleNode.Attributes[StringResolver.GetString(7654)].Value;
                    SPBasePermissions permission;
                    ulong permissionFlag;
                    if (ulong.TryParse(strPermission, out permissionFlag))
                        permission = (SPBasePermissions)permissionFlag;
                    else
                        permission = (SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), strPermission, true);

                    // If a definition with this name already exists, its description and
                    // permissions are updated by name instead of adding a second definition with
                    // the same name. The freshly constructed role is then left unused.
                    if (SharePointUtils.RoleDefinitionExists(web, name))
                    {
                        SPRoleDefinition roleDef = web.RoleDefinitions[name];
                        roleDef.Description = description;
                        roleDef.BasePermissions = permission;
                        roleDef.Update();
                    }
                    else
                    {
                        role.Description = description;
                        role.Name = name;
                        role.BasePermissions = permission;
                        web.RoleDefinitions.Add(role);
                    }
                }
                #endregion

                // Saves the web after all deletions, updates and additions have been made.
                web.Update();
            }
            catch (Exception ex)
            {
                // The web is disposed in finally whether the reconciliation succeeded or not.
                // Changes made before the failure are not rolled back here.
                LogHelper.WriteInfoLog("Error on updating role definitions on Start web '{0}'. ", siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Applies the XML to the list's role assignments through ApplyRoleAssignments, then saves
        /// the list. A failure surfaces as a fault, so a returned value is true.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool SetListRoleAssignments(string siteUrl, Guid listId, string newRoleAssignmentXml)
        {
            bool result = false;
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWeb(siteUrl);
                SPList list = web.Lists[listId];
                ApplyRoleAssignments(list.RoleAssignments, newRoleAssignmentXml);
                list.Update();
                result = true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Error on updating list roles. ", ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }

            return result;
        }

        /// <summary>
        /// Returns the item's assignments as XML only when the item has unique permissions. An
        /// inheriting item yields the "&lt;RessetRoleInheritance/&gt;" marker element, which the
        /// caller can tell apart from a serialized collection.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetListItemRoleAssignments(string siteUrl, Guid listId, int itemId)
        {
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWeb(siteUrl);
                SPList list = web.Lists[listId];

                if (list == null)
                    throw new NullReferenceException(string.Format("Error on getting item's assignments. List '{0}' not found in site {1}", listId, siteUrl));

                // The item is read through GetItemElevated, not straight from the list. Both null
                // results are turned into exceptions with the ids, so the fault message names what
                // was missing.
                SPListItem item = SharePointUtils.GetItemElevated(list, itemId);
                if (item == null)
                    throw new NullReferenceException(string.Format("Error on getting item's assignments. Item '{0}' not found in list '{1}' in site {2}", itemId, listId, siteUrl));
                if (item.HasUniqueRoleAssignments)
                    return SerializeRoleAssignments(item.RoleAssignments);
                return "<RessetRoleInheritance/>";
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Error on getting item roles. ", ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Replaces an item's role assignments while keeping its approval state. If the item is
        /// pending approval it is taken offline first, and the captured approval details are
        /// reapplied after the change.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool SetListItemRoleAssignments(string siteUrl, Guid listId, int itemId, string newRoleAssignmentXml)
        {
            bool wasUpdated = false;
            SPUser moderatorUser = null;
            string comment = string.Empty;
            // These start empty so that ApplyModerationStatus gets a null date and moderator and
            // an empty comment when nothing was captured.
            DateTime? approveStatus = new DateTime?();

            SPWeb web = null;
            SPWeb parentWeb = null;

            SPList list;
            SPListItem item;
            bool result;
            try
            {
                web = SharePointUtils.OpenWeb(siteUrl);
                // A second web is opened as the first site administrator. The list and item are
                // taken from it, not from the caller's web. A site with no administrators makes
                // the index throw and the call fault.
                parentWeb = SharePointUtils.OpenWebElevated(siteUrl, web.SiteAdministrators[0]);

                list = parentWeb.Lists[listId];

                if (list == null)
                    throw new NullReferenceException(string.Format("Error on updating item's assignments. List '{0}' not found in site {1}", listId, siteUrl));

                item = SharePointUtils.GetItemElevated(list, itemId);
                if (item == null)
                    throw new NullReferenceException(string.Format("Error on updating item's assignments. Item '{0}' not found in list '{1}' in site {2}", itemId, listId, siteUrl));

                LogHelper.WriteInfoLog("setting list item assignments for item {0}", item.Url);

                // Approval details are captured before TakeOffline. The item is then re-read from
                // its file, so later steps act on the offline version. A failure here is only
                // logged and clears wasUpdated, so the later approval runs only if another
                // condition asks for it.
                if (SharePointUtils.NeedsModerationApproval(item))
                {
                    try
                    {
                        LogHelper.WriteInfoLog("pulling item out of approval");

                        // Unboxing a null field value to DateTime throws. That case lands in the
                        // inner catch and does not abort the operation.
                        approveStatus = (DateTime)item[StringResolver.GetString(15050)];
                        moderatorUser = SharePointUtils.GetUserFromLookupValue(parentWeb, item[StringResolver.GetString(15005)]);

                        if (item.ModerationInformation != null)
                        {
                            comment = item.ModerationInformation.Comment;
                        }

                        item.File.TakeOffline();
                        item = item.File.Item;
                        wasUpdated = true;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteInfoLog("exception checking pulling out of moderation.", ex);
                        wasUpdated = false;
                    }
                }

                // The field value is compared as text with "0", case-insensitively and
                // culture-invariant. On a moderated list it is set to 3. SystemUpdate saves this
                // without changing Modified or Editor, and wasUpdated is set so the item is
                // approved again below. A null field value throws into the outer catch.
                if (string.Compare(item[StringResolver.GetString(15656)].ToString(), 0.ToString(),
                            true, CultureInfo.InvariantCulture) == 0)
                {
                    if (list.EnableModeration)
                    {
                        item[StringResolver.GetString(15656)] = 3;
                        item.SystemUpdate();
                        wasUpdated = true;
                    }
                }

                ApplyRoleAssignments(item.RoleAssignments, newRoleAssignmentXml);

                // The item is fetched again by ID so the approval acts on the state saved after
                // the new role assignments. An approval failure is logged but does not fail the
                // call.
                if (wasUpdated || SharePointUtils.IsEditableByModeration(item))
                {
                    try
                    {
                        item = SharePointUtils.GetItemElevated(list, item.ID);
                        ApplyModerationStatus(item, true,
                            TSPModerationStatusType.Approved,
                            comment, approveStatus, moderatorUser);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteInfoLog("item moderation version update.", ex);
                    }
                }

                result = true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(25547), ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // The elevated web is disposed before the caller's web.
                SharePointUtils.DisposeWeb(parentWeb);
                SharePointUtils.DisposeWeb(web);
            }

            return result;
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Writes a root element with one fixed attribute. Inside it goes one child per pair of
        /// assignment and bound definition, carrying the member ID and the definition Id. A member
        /// bound to two definitions yields two children with the same member ID. An empty
        /// collection yields the root alone.
        /// </summary>
        private static string SerializeRoleAssignments(SPRoleAssignmentCollection roleAssignments)
        {
            StringBuilder sb = new StringBuilder();

            // The StringWriter uses the invariant culture. Close flushes the XML writer, so sb
            // holds the whole document before it is read.
            using (StringWriter writer = new StringWriter(sb, CultureInfo.InvariantCulture))
            using (XmlTextWriter xmlWriter = new XmlTextWriter(writer))
            {
                xmlWriter.WriteStartElement(StringResolver.GetString(24630));
                xmlWriter.WriteAttributeString(StringResolver.GetString(24634), StringResolver.GetString(1099));

                foreach (SPRoleAssignment role in roleAssignments)
                {
                    foreach (SPRoleDefinition binding in role.RoleDefinitionBindings)
                    {
                        xmlWriter.WriteStartElement(StringResolver.GetString(24593));
                        xmlWriter.WriteAttributeString(StringResolver.GetString(6424), role.Member.ID.ToString());
                        xmlWriter.WriteAttributeString(StringResolver.GetString(6511), binding.Id.ToString());
                        xmlWriter.WriteEndElement();
                    }
                }

                xmlWriter.WriteEndElement();
                xmlWriter.Close();
            }
            return sb.ToString();
        }
        #endregion

        /// <summary>
        /// Returns the role definition collection's own XML string without reshaping it.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetRoleDefinitions(string siteUrl)
        {
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWeb(siteUrl);
                return web.RoleDefinitions.Xml;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(24678), ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Returns the site's page layout names. If the site or web check fails, it logs and
        /// returns an empty list rather than a fault. The SPSite is disposed by using, and the
        /// nested web by its own finally.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<string> GetPageLayouts(string publishingSiteUrl)
        {
            try
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(24697), publishingSiteUrl);
                List<string> layouts = new List<string>();
                using (SPSite site = SharePointUtils.OpenSite(publishingSiteUrl))
                {
                    if (!IsPublishingSiteSafe(site))
                    {
                        LogHelper.WriteInfoLog(StringResolver.GetString(24755), publishingSiteUrl);
                        return layouts;
                    }

                    SPWeb web = null;
                    try
                    {
                        web = SharePointUtils.OpenWeb(publishingSiteUrl);
                        if (!IsPublishingWeb(web))
                        {
                            LogHelper.WriteInfoLog(StringResolver.GetString(24894), publishingSiteUrl);
                            return layouts;
                        }

                        layouts = GetPageLayoutNames(site);
                        LogHelper.WriteInfoLog(StringResolver.GetString(25011), layouts.Count, publishingSiteUrl);
                    }
                    finally
                    {
                        SharePointUtils.DisposeWeb(web);
                    }
                }
                return layouts;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(24988), ex.Message);
                // This fault carries only the exception detail. ex.Message is not passed as the
                // reason, unlike the other operations.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex));
            }
        }

        /// <summary>
        /// Breaks the item's permission inheritance only while it still inherits. An item that
        /// already has unique assignments is just logged, and true is still returned, so repeating
        /// the call has no further effect. copyRoleAssignments decides whether the inherited
        /// assignments are copied onto the item.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool BreakListItemRoleInheritance(string siteUrl, Guid listId, int itemId, bool copyRoleAssignments)
        {
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWeb(siteUrl);
                SPList list = web.Lists[listId];

                if (list == null)
                    throw new NullReferenceException(string.Format(StringResolver.GetString(7468), listId, siteUrl));

                SPListItem item = SharePointUtils.GetItemElevated(list, itemId);
                if (item == null)
                    throw new NullReferenceException(string.Format(StringResolver.GetString(25185), itemId, listId, siteUrl));

                if (!item.HasUniqueRoleAssignments)
                    item.BreakRoleInheritance(copyRoleAssignments);
                else
                    LogHelper.WriteInfoLog(StringResolver.GetString(25033), item.Name);

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(26114), itemId, listId, siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Resets inheritance every time, without checking first whether the item already inherits.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool ResetListItemRoleInheritance(string siteUrl, Guid listId, int itemId)
        {
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWeb(siteUrl);
                SPList list = web.Lists[listId];

                if (list == null)
                    throw new NullReferenceException(string.Format(StringResolver.GetString(7468), listId, siteUrl));

                SPListItem item = SharePointUtils.GetItemElevated(list, itemId);
                if (item == null)
                    throw new NullReferenceException(string.Format(StringResolver.GetString(25185), itemId, listId, siteUrl));

                item.ResetRoleInheritance();
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(26198), itemId, listId, siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Uses the same pattern as the item version. The list's inheritance is broken only while
        /// it still inherits. Otherwise the call is logged and true is returned.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool BreakListRoleInheritance(string siteUrl, Guid listId, bool copyRoleAssignments)
        {
            SPWeb web = null;
            try
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(26266), siteUrl, listId);

                web = SharePointUtils.OpenWeb(siteUrl);
                SPList list = web.Lists[listId];

                if (list == null)
                    throw new NullReferenceException(string.Format(StringResolver.GetString(7468), listId, siteUrl));

                // copyRoleAssignments is passed straight to BreakRoleInheritance.
                if (!list.HasUniqueRoleAssignments)
                {
                    list.BreakRoleInheritance(copyRoleAssignments);
                    list.ParentWeb.Dispose();
                }
                else
                {
                    LogHelper.WriteInfoLog(StringResolver.GetString(26335), list.Title);
                }

                LogHelper.WriteInfoLog(StringResolver.GetString(26376), siteUrl, listId);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(26432), listId, siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }
    }
}

/*
 * Exposes WCF operations, with impersonation allowed, that read and change SharePoint permissions:
 * a web's role definitions, list and list-item role assignments, role inheritance, and the page
 * layouts of a publishing site. Each operation opens its web through SharePointHelper and does its
 * work in a try block. Any exception is logged and rethrown to the caller as a FaultException
 * carrying ExceptionDetail, and the opened web is passed to DisposeWebAndSite in finally. Writing
 * role assignments is delegated to SyncRoleAssignments, which gets a role assignment collection
 * and an XML string. The item-level write moves a published or approved item out of that state
 * first and re-approves it afterwards through ApplyItemModeration.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.ServiceModel;
using System.Text;
using System.Xml;
using Microsoft.SharePoint;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService
    {
        /// <summary>
        /// Makes the web's role definitions match the XML, whose root children each carry an
        /// integer id plus description, name and permissions attributes. A definition whose Id
        /// matches a positive XML id is updated in place. A definition with no match is deleted.
        /// Every remaining XML node is either added as a new definition or merged into an existing
        /// definition with the same name.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void SetSiteRoles(string siteUrl, string newRolesXml)
        {
            // Declared outside the try so finally can reach it; it stays null if OpenWeb throws.
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);

                // existingRoles holds the first node for each positive id, and newRoles gets every
                // other node. For example, ids 5, 0, 5 put the first 5 in existingRoles, while 0
                // and the second 5 go to newRoles and are treated as new definitions.
                var existingRoles = new Dictionary<int, XmlNode>();
                var newRoles = new List<XmlNode>();
                var rolesDocument = new XmlDocument();
                rolesDocument.LoadXml(newRolesXml);
                foreach (XmlNode node in rolesDocument.DocumentElement.ChildNodes)
                {
                    // A missing or non-numeric id fails here, before the web is touched, and comes
                    // back to the caller as a fault.
                    var id = int.Parse(node.Attributes[StringTable.zm(12427)].Value);
                    if (!existingRoles.ContainsKey(id) && id > 0) existingRoles.Add(id, node);
                    else newRoles.Add(node);
                }

                // Definitions can only be edited on a web that owns them. BreakInheritance(true,
                // true) copies the inherited definitions and keeps the existing role assignments.
                if (!web.HasUniqueRoleDefinitions) web.RoleDefinitions.BreakInheritance(true, true);

                var deleteDefinitions = new List<SPRoleDefinition>();
                var updateDefinitions = new List<SPRoleDefinition>();
                LogHelper.LogInfo(StringTable.zm(29384), new object[0]);

                // Definitions are sorted into lists first and changed afterwards, so
                // web.RoleDefinitions is not modified while it is being enumerated.
                foreach (SPRoleDefinition definition in web.RoleDefinitions)
                {
                    if (existingRoles.ContainsKey(definition.Id)) updateDefinitions.Add(definition);
                    else deleteDefinitions.Add(definition);
                }
                // XML ids with no matching definition on the web are moved to newRoles, so they
                // are created (or matched by name) instead of being dropped. Example: XML ids 5
                // and 9 against a web that only has 5 make 9 a new role.
                foreach (var pair in existingRoles)
                    if (!updateDefinitions.Exists(d => d.Id == pair.Key)) newRoles.Add(pair.Value);
                LogHelper.LogInfo(StringTable.zm(29228), new object[0]);
                // Deletions run before the renames and additions, so names held by deleted
                // definitions are already gone when RoleDefinitionExists checks for them.
                foreach (SPRoleDefinition definition in deleteDefinitions)
                {
                    web.RoleDefinitions.DeleteById(definition.Id);
                }
                LogHelper.LogInfo(StringTable.zm(29187), new object[0]);
                foreach (SPRoleDefinition definition in updateDefinitions)
                {
                    // This lookup cannot miss, because updateDefinitions only holds definitions
                    // whose Id is a key of existingRoles.
                    var node = existingRoles[definition.Id];
                    var roleDescription = node.Attributes[StringTable.zm(10702)].Value;
                    var roleName = node.Attributes[StringTable.zm(9187)].Value;
                    var permissions = node.Attributes[StringTable.zm(29305)].Value;
                    ulong parseUlong;
                    // Permissions may be a numeric mask, cast directly, or enum names parsed
                    // case-insensitively, where Enum.Parse also accepts a comma-separated list
                    // such as "ViewListItems, OpenItems". Text that is neither throws, and this
                    // surfaces as a fault.
                    SPBasePermissions parsedPermissions = ulong.TryParse(permissions, out parseUlong)
                                                 ? (SPBasePermissions)parseUlong
                                                 : (SPBasePermissions)Enum.Parse(typeof(SPBasePermissions),
                                                                                 permissions, true);
                    definition.Description = roleDescription;
                    definition.Name = roleName;
                    definition.BasePermissions = parsedPermissions;
                    definition.Update();
                }

                LogHelper.LogInfo(StringTable.zm(29257), new object[0]);
                foreach (XmlNode node in newRoles)
                {
                    // The new definition is only used in the else branch, when no definition with
                    // this name exists.
                    var definition = new SPRoleDefinition();

                    var roleDescription = node.Attributes[StringTable.zm(10702)].Value;
                    var roleName = node.Attributes[StringTable.zm(9187)].Value;
                    var permissions = node.Attributes[StringTable.zm(29305)].Value;
                    ulong parseUlong;
                    SPBasePermissions parsedPermissions = ulong.TryParse(permissions, out parseUlong)
                                                 ? (SPBasePermissions)parseUlong
                                                 : (SPBasePermissions)Enum.Parse(typeof(SPBasePermissions),
                                                                                 permissions, true);

                    // A name match wins over creating a definition, so a duplicate name overwrites
                    // the existing definition's description and permissions and keeps that
                    // definition's own name.
                    if (SharePointHelper.RoleDefinitionExists(web, roleName))
                    {
                        SPRoleDefinition def = web.RoleDefinitions[roleName];
                        def.Description = roleDescription;
                        def.BasePermissions = parsedPermissions;
                        def.Update();
                    }
                    else
                    {
                        definition.Description = roleDescription;
                        definition.Name = roleName;
                        definition.BasePermissions = parsedPermissions;
                        web.RoleDefinitions.Add(definition);
                    }


                }
                // Saves the web once, after all definition changes.
                web.Update();
            }
            catch (Exception exc)
            {
                LogHelper.LogInfo(StringTable.zm(29601), new object[] { siteUrl, exc });
                // Wraps the exception so the WCF client receives its message and detail as a typed
                // fault.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Replaces the list's role assignments from the XML and saves the list. Returns true on
        /// success; any failure reaches the caller as a fault instead.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool SetListRoleAssignments(string siteUrl, Guid listId, string newRoleAssignmentXml)
        {
            var retVal = false;
            SPWeb site = null;
            try
            {
                site = SharePointHelper.OpenWeb(siteUrl);
                var list = site.Lists[listId];
                SyncRoleAssignments(list.RoleAssignments, newRoleAssignmentXml);
                list.Update();
                retVal = true;
            }
            catch (Exception exc)
            {
                LogHelper.LogInfo(StringTable.zm(29597), new object[] { exc });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(site);
            }
            return retVal;
        }

        /// <summary>
        /// Returns the item's role assignments as XML only when the item has unique assignments; an
        /// inheriting item yields a fixed StringTable string instead.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public String GetListItemRoleAssignments(string siteUrl, Guid listId, int itemId)
        {
            SPWeb site = null;
            try
            {
                site = SharePointHelper.OpenWeb(siteUrl);
                var list = site.Lists[listId];
                // The formatted message carries the list id and URL; the catch below turns it into
                // a fault.
                if (list == null) throw new NullReferenceException(string.Format(StringTable.zm(29327), listId, siteUrl));
                var item = SharePointHelper.GetItemElevated(list, itemId);
                // A missing item is reported the same way, with the item id added.
                if (item == null) throw new NullReferenceException(string.Format(StringTable.zm(29694), itemId, listId, siteUrl));
                return item.HasUniqueRoleAssignments ? SerializeRoleAssignments(item.RoleAssignments) : StringTable.zm(31169);
            }
            catch (Exception exc)
            {
                LogHelper.LogInfo(StringTable.zm(29652), new object[] { exc });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(site);
            }
        }

        /// <summary>
        /// Rewrites one item's role assignments while managing its publishing state. It opens the
        /// web a second time as the first site administrator and works on the list from that web.
        /// If the item needs a version publish, its creation date, author and moderation comment
        /// are saved and its file is taken offline. An approved item in a moderated list is set to
        /// draft. After the sync, the item is reloaded and re-approved with the saved values
        /// whenever either step ran or the item is a draft.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool SetListItemRoleAssignments(string siteUrl, Guid listId, int itemId, string newRoleAssignmentXml)
        {
            bool retVal = false;
            // These values are captured before the item changes so that ApplyItemModeration can
            // restore them; they stay empty or null when no version publish is required.
            var actualComment = string.Empty;
            DateTime? created = null;
            SPUser createdBy = null;
            SPWeb site = null;
            SPWeb siteAsAdmin = null;
            try
            {
                site = SharePointHelper.OpenWeb(siteUrl);
                siteAsAdmin = SharePointHelper.OpenWebAs(siteUrl, site.SiteAdministrators[0]);
                var list = siteAsAdmin.Lists[listId];
                if (list == null) throw new NullReferenceException(string.Format(StringTable.zm(29327), listId, siteUrl));
                var item = SharePointHelper.GetItemElevated(list, itemId);
                if (item == null) throw new NullReferenceException(string.Format(StringTable.zm(29694), itemId, listId, siteUrl));
                LogHelper.LogInfo(StringTable.zm(29449), new object[] { item.Url });
                if (SharePointHelper.RequiresVersionPublish(item))
                {
                    try
                    {
                        LogHelper.LogInfo(StringTable.zm(29541), new object[0]);
                        // If the creation field is null this cast throws; the inner catch logs it,
                        // clears retVal and processing continues.
                        created = new DateTime?((DateTime)item[StringTable.zm(6310)]);
                        createdBy = SharePointHelper.GetUserByLookupValue(siteAsAdmin, item[StringTable.zm(7027)]);
                        if (item.ModerationInformation != null)
                        {
                            actualComment = item.ModerationInformation.Comment;
                        }
                        item.File.TakeOffline();
                        // Re-reads the item from its file so later reads and writes see the state
                        // after TakeOffline.
                        item = item.File.Item;
                        // retVal here only means that re-approval is needed later.
                        retVal = true;
                    }
                    catch (Exception exc)
                    {
                        LogHelper.LogInfo(StringTable.zm(28821), new object[] { exc });
                        retVal = false;
                    }
                }
                // Compares the moderation status field's text with the numeric value of Approved,
                // which is "0" because the enum value is cast to int first.
                if (string.Compare(item[StringTable.zm(4760)].ToString(), ((int)SPModerationStatusType.Approved).ToString(CultureInfo.InvariantCulture), true, CultureInfo.InvariantCulture) == 0)
                {
                    if (list.EnableModeration)
                    {
                        // SystemUpdate saves the draft status without creating a new version or
                        // changing the modified fields.
                        item[StringTable.zm(4760)] = (int)SPModerationStatusType.Draft;
                        item.SystemUpdate();
                        retVal = true;
                    }
                }

                // The assignments are written after the item has left its published or approved
                // state.
                SyncRoleAssignments(item.RoleAssignments, newRoleAssignmentXml);

                if (retVal || SharePointHelper.IsDraftVersion(item))
                {
                    try
                    {
                        // Reloading by ID gives ApplyItemModeration the item as it stands after
                        // SyncRoleAssignments.
                        item = SharePointHelper.GetItemElevated(list, item.ID);
                        ApplyItemModeration(item, true, TSPModerationStatusType.Approved, actualComment,
                                                                        created, createdBy);
                    }
                    catch (Exception exc)
                    {
                        // Re-approval failures are only logged, so the new role assignments remain
                        // even when the item is not re-approved.
                        LogHelper.LogInfo(StringTable.zm(28701), new object[] { exc });
                    }

                }
            }
            catch (Exception exc)
            {
                LogHelper.LogInfo(StringTable.zm(28756), new object[] { exc });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            finally
            {
                // The administrator web is disposed before the web it was opened from.
                SharePointHelper.DisposeWebAndSite(siteAsAdmin);
                SharePointHelper.DisposeWebAndSite(site);
            }
            // The caller always gets true on success; retVal only decides whether re-approval
            // runs.
            return true;
        }

        /// <summary>
        /// Writes a root element with one attribute, then one child element per role definition
        /// binding, holding the member ID and the definition Id. Example: member 12 bound to
        /// definitions 3 and 4 produces two child elements, one per pair.
        /// </summary>
        private static string SerializeRoleAssignments(SPRoleAssignmentCollection rolesAssignments)
        {
            var sb = new StringBuilder();
            using (var writer = new System.IO.StringWriter(sb, CultureInfo.InvariantCulture))
            {
                using (var writer2 = new XmlTextWriter(writer))
                {
                    writer2.WriteStartElement(StringTable.zm(29065));
                    writer2.WriteAttributeString(StringTable.zm(29061), StringTable.zm(5413));
                    foreach (SPRoleAssignment asignment in rolesAssignments)
                    {
                        foreach (SPRoleDefinition definition in asignment.RoleDefinitionBindings)
                        {
                            writer2.WriteStartElement(StringTable.zm(29166));
                            writer2.WriteAttributeString(StringTable.zm(32499), asignment.Member.ID.ToString());
                            writer2.WriteAttributeString(StringTable.zm(32460), definition.Id.ToString());
                            writer2.WriteEndElement();
                        }
                    }
                    writer2.WriteEndElement();
                    // Closing flushes the XML into sb before the StringBuilder is read.
                    writer2.Close();
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the web's role definitions in the collection's own XML form, unchanged.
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
                LogHelper.LogInfo(StringTable.zm(29177), new object[] { exc });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Lists page layout names for a publishing site. It returns an empty list, after logging,
        /// when the site or the web at the URL is not publishing-enabled. Failures here become a
        /// fault without a separate message argument.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<String> GetPageLayouts(string publishingSiteUrl)
        {
            var retVal = new List<String>();
            try
            {
                LogHelper.LogInfo(StringTable.zm(29126), new object[] { publishingSiteUrl });
                // The site is disposed by using; the web opened below is separate and is disposed
                // in its own finally.
                using (var site = SharePointHelper.OpenSite(publishingSiteUrl))
                {
                    if (IsPublishingSiteSafe(site) == false)
                    {
                        LogHelper.LogInfo(StringTable.zm(28940), new object[] { publishingSiteUrl });
                        return retVal;
                    }
                    SPWeb web = null;
                    try
                    {
                        web = SharePointHelper.OpenWeb(publishingSiteUrl);
                        if (IsPublishingWeb(web) == false)
                        {
                            LogHelper.LogInfo(StringTable.zm(30337), new object[] { publishingSiteUrl });
                            return retVal;

                        }
                        retVal = GetPageLayoutNames(site);
                        LogHelper.LogInfo(StringTable.zm(30220), new object[] { retVal.Count, publishingSiteUrl });
                        return retVal;
                    }
                    finally
                    {
                        SharePointHelper.DisposeWebAndSite(web);
                    }
                }
            }
            catch (Exception exc)
            {
                LogHelper.LogInfo(StringTable.zm(30307), new object[] { exc.Message });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc));
            }
        }

        /// <summary>
        /// Breaks the item's inheritance only while it still inherits, copying the parent's
        /// assignments when copyRoleAssignments is true. An item that already has unique
        /// assignments is logged and left unchanged, and true is still returned.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool BreakListItemRoleInheritance(string siteUrl, Guid listId, int itemId, bool copyRoleAssignments)
        {
            SPWeb site = null;
            try
            {
                site = SharePointHelper.OpenWeb(siteUrl);
                var list = site.Lists[listId];
                if (list == null) throw new NullReferenceException(string.Format(StringTable.zm(29327), listId, siteUrl));
                var item = SharePointHelper.GetItemElevated(list, itemId);
                if (item == null) throw new NullReferenceException(string.Format(StringTable.zm(29694), itemId, listId, siteUrl));
                if (item.HasUniqueRoleAssignments == false)
                {
                    item.BreakRoleInheritance(copyRoleAssignments);
                }
                else
                {
                    LogHelper.LogInfo(StringTable.zm(30294), new object[] { item.Name });
                }
                return true;
            }
            catch (Exception exc)
            {
                LogHelper.LogInfo(StringTable.zm(30621), new object[] { itemId, listId, siteUrl, exc });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(site);
            }
        }

        /// <summary>
        /// Discards the item's unique assignments so it inherits from its parent again. The current
        /// state is not checked first.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool ResetListItemRoleInheritance(string siteUrl, Guid listId, int itemId)
        {
            SPWeb site = null;
            try
            {
                site = SharePointHelper.OpenWeb(siteUrl);
                var list = site.Lists[listId];
                if (list == null) throw new NullReferenceException(string.Format(StringTable.zm(29327), listId, siteUrl));
                var item = SharePointHelper.GetItemElevated(list, itemId);
                if (item == null) throw new NullReferenceException(string.Format(StringTable.zm(29694), itemId, listId, siteUrl));
                item.ResetRoleInheritance();
                return true;
            }
            catch (Exception exc)
            {
                LogHelper.LogInfo(StringTable.zm(30505), new object[] { itemId, listId, siteUrl, exc });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(site);
            }
        }

        /// <summary>
        /// List-level version of the item break: only an inheriting list is changed, and a list
        /// with unique assignments is logged by title.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool BreakListRoleInheritance(string siteUrl, Guid listId, bool copyRoleAssignments)
        {
            SPWeb site = null;
            try
            {
                LogHelper.LogInfo(StringTable.zm(30565), new object[] { siteUrl, listId });
                site = SharePointHelper.OpenWeb(siteUrl);
                var list = site.Lists[listId];
                if (list == null) throw new NullReferenceException(string.Format(StringTable.zm(29327), listId, siteUrl));
                if (list.HasUniqueRoleAssignments == false)
                {
                    list.BreakRoleInheritance(copyRoleAssignments);
                    list.ParentWeb.Dispose();
                }
                else
                {
                    LogHelper.LogInfo(StringTable.zm(29856), new object[] { list.Title });
                }
                LogHelper.LogInfo(StringTable.zm(29847), new object[] { siteUrl, listId });
                return true;
            }
            catch (Exception exc)
            {
                LogHelper.LogInfo(StringTable.zm(29919), new object[] { listId, siteUrl, exc });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(site);
            }
        }

        /// <summary>
        /// Makes the list inherit its role assignments from its parent again, with no check of the
        /// current state.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool ResetListRoleInheritance(string siteUrl, Guid listId)
        {
            SPWeb site = null;
            try
            {
                site = SharePointHelper.OpenWeb(siteUrl);
                var list = site.Lists[listId];
                if (list == null) throw new NullReferenceException(string.Format(StringTable.zm(29327), listId, siteUrl));
                list.ResetRoleInheritance();
                return true;
            }
            catch (Exception exc)
            {
                LogHelper.LogInfo(StringTable.zm(29712), new object[] { listId, siteUrl, exc });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(site);
            }
        }
    }
}

/*
 * Exposes SharePoint security data and operations through a WCF service: reading the users, groups
 * and roles of a web, changing role and group membership, and breaking permission inheritance.
 * Every operation follows the same pattern. It opens the web from the URL, works on it, and
 * returns either an XML string or nothing. Any failure is logged and rethrown as a
 * FaultException<ExceptionDetail>, so a WCF client receives a typed fault carrying the original
 * message. A finally block hands the web to SharePointHelper.DisposeWebAndSite, which also runs
 * when the open itself failed and site is still null. Batch operations take an XML list of user
 * elements and apply a per-user helper to each one.
 */
using System;
using System.Text;
using System.IO;
using System.ServiceModel;
using System.Xml;
using Microsoft.SharePoint;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Impersonation is Allowed rather than Required, so the operation runs as the caller only
        /// when the client and binding allow impersonation. Otherwise it runs under the service
        /// identity. The same holds for every operation below.
        /// </summary>
        [OperationBehaviorAttribute(Impersonation = ImpersonationOption.Allowed)]
        public string GetUserCollectionFromRole(string siteUrl, string strRoleName)
        {
            // Declared before the try so the finally block can see it. It stays null if OpenWeb
            // throws.
            SPWeb site = null;

            try
            {
                site = SharePointHelper.OpenWeb(siteUrl);

                StringBuilder stringBuilder = new StringBuilder();
                // The XmlTextWriter writes into the StringBuilder through the StringWriter, so the
                // text returned below is whatever the writer has emitted into the builder.
                using (StringWriter writer = new StringWriter(stringBuilder))
                using (XmlTextWriter xmlTextWriter = new XmlTextWriter(writer))
                {
                    // Output shape: <members><users><user ID=".." Sid=".." Name=".."
                    // .../>...</users></members>. Callers parse this nesting, so the element names
                    // and order must stay as they are.
                    xmlTextWriter.WriteStartElement("members");
                    xmlTextWriter.WriteStartElement("users");
                    // The role is looked up by name on each call. If the lookup fails, the method
                    // ends in the catch and returns a fault instead of an empty list.
                    foreach (SPUser user in site.Roles[strRoleName].Users)
                    {
                        xmlTextWriter.WriteStartElement("user");
                        xmlTextWriter.WriteAttributeString("ID", user.ID.ToString());
                        // Users with no SID carry their login name in the Sid attribute instead,
                        // so the attribute always has an identifying value. For example, an empty
                        // Sid with LoginName "dom\a" gives Sid="dom\a".
                        xmlTextWriter.WriteAttributeString("Sid", string.IsNullOrEmpty(user.Sid) ? user.LoginName : user.Sid);
                        xmlTextWriter.WriteAttributeString("Name", user.Name);
                        xmlTextWriter.WriteAttributeString("LoginName", user.LoginName);
                        xmlTextWriter.WriteAttributeString("Email", user.Email);
                        xmlTextWriter.WriteAttributeString("Notes", user.Notes);
                        // Booleans are written with bool.ToString, so the attribute values are
                        // "True" or "False" with a capital first letter.
                        xmlTextWriter.WriteAttributeString("IsSiteAdmin", user.IsSiteAdmin.ToString());
                        xmlTextWriter.WriteAttributeString("IsDomainGroup", user.IsDomainGroup.ToString());
                        xmlTextWriter.WriteEndElement();
                    }
                    xmlTextWriter.WriteEndElement();
                    xmlTextWriter.WriteEndElement();

                    // Returns from inside the using blocks. Disposal of the writers happens after
                    // the string has already been taken from the builder.
                    return stringBuilder.ToString();
                }
            }
            catch (Exception e)
            {
                // The exception object is the third format argument, so the log entry contains its
                // full text, including the stack trace.
                LogHelper.LogInfo("Site Url =  {0}, RoleName = {1} - Failed to GetUserCollectionFromRole : {2}", new object[] { siteUrl, strRoleName, e });
                // Wrapping the exception in ExceptionDetail keeps the inner type and message
                // visible to the WCF client. e.Message becomes the fault reason.
                throw new FaultException<ExceptionDetail>(
                    new ExceptionDetail(e), e.Message);
            }
            finally { SharePointHelper.DisposeWebAndSite(site); }
        }

        [OperationBehaviorAttribute(Impersonation = ImpersonationOption.Allowed)]
        public string GetGroupCollectionFromRole(string siteUrl, string strRoleName)
        {
            SPWeb site = null;

            try
            {
                site = SharePointHelper.OpenWeb(siteUrl);

                // Uses SharePoint's own XML for the role's group collection, wrapped in a
                // <members> root. The result has a different shape from the user list built above.
                return "<members>" + site.Roles[strRoleName].Groups.Xml + "</members>";
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Site Url =  {0}, RoleName = {1} - Failed to GetGroupCollectionFromRole : {2}", new object[] { siteUrl, strRoleName, e });
                throw new FaultException<ExceptionDetail>(
                    new ExceptionDetail(e), e.Message);
            }
            finally { SharePointHelper.DisposeWebAndSite(site); }
        }

        [OperationBehaviorAttribute(Impersonation = ImpersonationOption.Allowed)]
        public string GetGroupInfo(string siteUrl, string strGroupName)
        {
            SPWeb site = null;
            try
            {
                site = SharePointHelper.OpenWeb(siteUrl);
                // Group names resolve against all groups of the site collection, not only those
                // with permissions on this web.
                SPGroup group = site.SiteGroups[strGroupName];
                // The user information list holds one item per principal, keyed by the same ID as
                // the group. Reading it through GetItemElevated lets the Notes field be read even
                // when the caller could not see that item directly.
                SPListItem item = SharePointHelper.GetItemElevated(site.SiteUserInfoList, group.ID);
                if (item != null)
                {
                    // When the item exists and its Notes field is set, the note text replaces
                    // group.Description in memory before group.Xml is read. The returned XML
                    // therefore carries the note as the description.
                    var notes = item[SPBuiltInFieldId.Notes];
                    if (notes != null)
                    {
                        group.Description = notes.ToString();
                    }
                }
                // Returns the group wrapped in a <groups> root, matching the root used by the
                // collection methods below.
                return "<groups>" + group.Xml + @"</groups>";
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Site Url =  {0}, GroupName = {1} - Failed to GetGroupInfo : {2}", new object[] { siteUrl, strGroupName, e });
                throw new FaultException<ExceptionDetail>(
                    new ExceptionDetail(e), e.Message);
            }
            finally { SharePointHelper.DisposeWebAndSite(site); }
        }

        [OperationBehaviorAttribute(Impersonation = ImpersonationOption.Allowed)]
        public string GetUserCollectionFromGroup(string siteUrl, string strGroupName)
        {
            StringBuilder stringBuilder;
            // Logged before the web is opened, so a call is recorded even if OpenWeb fails.
            LogHelper.LogInfo("Getting users from Group '{0}'", new object[] { strGroupName });
            SPWeb site = null;
            try
            {
                site = SharePointHelper.OpenWeb(siteUrl);
                // GetCollection with a one-name array is used as an existence test. A missing
                // group yields a count of 0 and the method returns string.Empty instead of a
                // fault. Callers must therefore treat an empty string as "no such group", which
                // differs from an empty <members><users/></members>.
                if (site.SiteGroups.GetCollection(new string[] { strGroupName }).Count > 0)
                {
                    stringBuilder = new StringBuilder();
                    using (StringWriter writer = new StringWriter(stringBuilder))
                    using (XmlTextWriter xmlTextWriter = new XmlTextWriter(writer))
                    {
                        xmlTextWriter.WriteStartElement("members");
                        xmlTextWriter.WriteStartElement("users");
                        // Writes the same element and attribute layout as
                        // GetUserCollectionFromRole, so both results can be parsed the same way.
                        foreach (SPUser user in site.SiteGroups[strGroupName].Users)
                        {
                            xmlTextWriter.WriteStartElement("user");
                            xmlTextWriter.WriteAttributeString("ID", user.ID.ToString());
                            xmlTextWriter.WriteAttributeString("Sid", string.IsNullOrEmpty(user.Sid) ? user.LoginName : user.Sid);
                            xmlTextWriter.WriteAttributeString("Name", user.Name);
                            xmlTextWriter.WriteAttributeString("LoginName", user.LoginName);
                            xmlTextWriter.WriteAttributeString("Email", user.Email);
                            xmlTextWriter.WriteAttributeString("Notes", user.Notes);
                            xmlTextWriter.WriteAttributeString("IsSiteAdmin", user.IsSiteAdmin.ToString());
                            xmlTextWriter.WriteAttributeString("IsDomainGroup", user.IsDomainGroup.ToString());
                            xmlTextWriter.WriteEndElement();
                        }
                        xmlTextWriter.WriteEndElement();
                        xmlTextWriter.WriteEndElement();
                        // Re-reads the group's user collection only to log its count at Debug
                        // level.
                        LogHelper.LogWithLevel(LogLevel.Debug, "GetUserCollectionFromGroup found {0} users in group {1}", new object[] { site.SiteGroups[strGroupName].Users.Count, strGroupName });
                        string result = stringBuilder.ToString();
                        return result;
                    }
                }

                // Reached only when the existence check finds no group.
                return string.Empty;
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Site Url =  {0}, GroupName = {1} - Failed to GetUserCollectionFromGroup : {2}", new object[] { siteUrl, strGroupName, e });
                throw new FaultException<ExceptionDetail>(
                    new ExceptionDetail(e), e.Message);
            }
            finally { SharePointHelper.DisposeWebAndSite(site); }
        }
        /// <summary>
        /// Gets roles from a site.
        /// </summary>
        /// <param name="siteUrl">Absolute URL of site to get roles from.</param>
        [OperationBehaviorAttribute(Impersonation = ImpersonationOption.Allowed)]
        public string GetRoleCollectionFromWeb(string siteUrl)
        {
            SPWeb site = null;
            try
            {
                site = SharePointHelper.OpenWeb(siteUrl);

                // Role definitions of the web as SharePoint XML, wrapped in a <myroles> root
                // element.
                return "<myroles>" + site.Roles.Xml + "</myroles>";
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("fail sPWeb.Roles {1}, Site Url =  {0} - Failed to GetRoleCollectionFromWeb", new object[] { siteUrl, e });
                throw new FaultException<ExceptionDetail>(
                    new ExceptionDetail(e), e.Message);
            }
            finally { SharePointHelper.DisposeWebAndSite(site); }
        }
        /// <summary>
        /// Gets site groups from a site collection.
        /// </summary>
        /// <param name="siteUrl">Absolute URL of site to get groups from.</param>
        [OperationBehaviorAttribute(Impersonation = ImpersonationOption.Allowed)]
        public string GetGroupCollectionFromSite(string siteUrl)
        {
            SPWeb site = null;
            try
            {
                site = SharePointHelper.OpenWeb(siteUrl);

                // SiteGroups holds every group in the site collection, whether or not it has
                // permissions on this web.
                return "<groups>" + site.SiteGroups.Xml + "</groups>";
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Site Url =  {0}, - Failed to GetGroupCollectionFromSite : {1}", new object[] { siteUrl, e });
                throw new FaultException<ExceptionDetail>(
                    new ExceptionDetail(e), e.Message);
            }
            finally { SharePointHelper.DisposeWebAndSite(site); }
        }
        /// <summary>
        /// Gets groups from a web.
        /// </summary>
        /// <param name="siteUrl">Absolute URL of site to get groups from.</param>
        [OperationBehaviorAttribute(Impersonation = ImpersonationOption.Allowed)]
        public string GetGroupCollectionFromWeb(string siteUrl)
        {
            SPWeb site = null;
            try
            {
                site = SharePointHelper.OpenWeb(siteUrl);
                // SPWeb.Groups holds only the groups that have permissions on this web, so it is
                // usually a subset of the list from GetGroupCollectionFromSite.
                return "<groups>" + site.Groups.Xml + "</groups>";
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("SiteUrl {0} Failed to GetGroupCollectionFromWeb : {1}", new object[] { siteUrl, e });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally { SharePointHelper.DisposeWebAndSite(site); }
        }
        /// <summary>
        /// add users to a role
        /// </summary>
        [OperationBehaviorAttribute(Impersonation = ImpersonationOption.Allowed)]
        public void AddUserCollectionToRole(string siteUrl, string roleName, string usersInfoXml)
        {
            // No web is opened here. Each user is passed to AddUserToRole together with siteUrl,
            // so this method has nothing to dispose.
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(usersInfoXml);

                // SelectNodes("user") matches only direct children of the root. The input must
                // therefore be a flat list such as <users><user Name=".." LoginName=".."
                // Email=".." Notes=".."/></users>.
                foreach (XmlNode nodeUser in xmlDoc.DocumentElement.SelectNodes("user"))
                {
                    // A user element missing any of the four attributes throws on .Value. That
                    // ends the whole batch in the fault path, and users added before it stay in
                    // the role.
                    string strUserName = nodeUser.Attributes["Name"].Value;
                    string strLoginName = nodeUser.Attributes["LoginName"].Value;
                    string strEmail = nodeUser.Attributes["Email"].Value;
                    string strNotes = nodeUser.Attributes["Notes"].Value;

                    // Users are added one at a time with no per-user catch, so the first failure
                    // stops the remaining users.
                    AddUserToRole(siteUrl, roleName, strUserName, strLoginName, strEmail, strNotes);
                }
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("RoleName {0} Failed to AddUserCollectionToRole : {1}", new object[] { roleName, e });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
        }

        /// <summary>
        /// remove users from a role
        /// </summary>
        [OperationBehaviorAttribute(Impersonation = ImpersonationOption.Allowed)]
        public void RemoveUserCollectionFromRole(string siteUrl, string roleName, string userLoginNamesXml)
        {
            SPWeb site = null;
            try
            {
                // The web is opened once and shared by every RemoveUserFromRole call in the loop.
                site = SharePointHelper.OpenWeb(siteUrl);

                string strUserLoginName;
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(userLoginNamesXml);
                foreach (XmlNode nodeUser in xmlDoc.DocumentElement.SelectNodes("user"))
                {
                    // Only the LoginName attribute is read. Other attributes on the element are
                    // ignored.
                    strUserLoginName = nodeUser.Attributes["LoginName"].Value;
                    RemoveUserFromRole(site, roleName, strUserLoginName);
                }
                return;
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("RoleName {0} Failed to RemoveUserCollectionFromRole : {1}", new object[] { roleName, e });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally { SharePointHelper.DisposeWebAndSite(site); }
        }

        /// <summary>
        /// add group to role
        /// </summary>
        [OperationBehaviorAttribute(Impersonation = ImpersonationOption.Allowed)]
        public void AddGroupToRole(string siteUrl, string roleName, string groupName)
        {
            SPWeb site = null;
            try
            {
                site = SharePointHelper.OpenWeb(siteUrl);

                SPGroup group = site.SiteGroups[groupName];
                // Guards the case where the lookup yields null, raising an exception whose message
                // names the group. That message then reaches the client as the fault reason.
                if (group == null)
                {
                    throw new NullReferenceException(string.Format("Cant find the group '{0}'", groupName));
                }
                // AddGroup changes the role's membership, and Update saves the change.
                site.Roles[roleName].AddGroup(group);
                site.Roles[roleName].Update();
                return;
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Group {0} Role {1} Failed to AddGroupToRole : {2}", new object[] { groupName, roleName, e });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally { SharePointHelper.DisposeWebAndSite(site); }
        }

        /// <summary>
        /// remove group from role
        /// </summary>
        [OperationBehaviorAttribute(Impersonation = ImpersonationOption.Allowed)]
        public void RemoveGroupFromRole(string siteUrl, string roleName, string groupName)
        {
            SPWeb site = null;

            try
            {
                site = SharePointHelper.OpenWeb(siteUrl);
                // Same null guard as AddGroupToRole. RemoveGroup followed by Update saves the
                // removal.
                SPGroup group = site.SiteGroups[groupName];
                if (group == null)
                {
                    throw new NullReferenceException(string.Format("Cant find the group '{0}'", groupName));
                }
                site.Roles[roleName].RemoveGroup(group);
                site.Roles[roleName].Update();
                return;
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Group '{0}' Role '{1}' Failed to RemoveGroupFromRole : {2}", new object[] { groupName, roleName, e });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally { SharePointHelper.DisposeWebAndSite(site); }
        }
        /// <summary>
        /// add users to a group
        /// </summary>
        [OperationBehaviorAttribute(Impersonation = ImpersonationOption.Allowed)]
        public void AddUserCollectionToGroup(string siteUrl, string groupName, string usersInfoXml)
        {
            SPWeb site = null;
            // Logged before the web is opened, so the attempt is recorded even if opening fails.
            LogHelper.LogInfo("Adding users to Group '{0}' on site '{1}'", new object[] { groupName, siteUrl });
            try
            {
                site = SharePointHelper.OpenWeb(siteUrl);

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(usersInfoXml);

                // Expects the same flat <user> list with Name, LoginName, Email and Notes as
                // AddUserCollectionToRole. A missing attribute is read outside the inner try, so
                // it aborts the whole batch.
                foreach (XmlNode nodeUser in xmlDoc.DocumentElement.SelectNodes("user"))
                {
                    string strUserName = nodeUser.Attributes["Name"].Value;
                    string strLoginName = nodeUser.Attributes["LoginName"].Value;
                    string strEmail = nodeUser.Attributes["Email"].Value;
                    string strNotes = nodeUser.Attributes["Notes"].Value;

                    // The login name goes through ResolveAliasPath before it is logged and used.
                    // The log therefore shows the resolved form that is actually passed to
                    // AddUserToGroup.
                    strLoginName = SharePointHelper.ResolveAliasPath(strLoginName);

                    LogHelper.LogInfo("Adding user to Group userName='{0}', strLoginName='{1}', strEmail='{2}', groupName='{3}'", new object[] { strUserName, strLoginName, strEmail, groupName });

                    // The per-user try lets one failing user, for example an existing member, be
                    // logged and skipped while the rest of the list is still processed. The method
                    // then still returns success.
                    try
                    {
                        AddUserToGroup(site, groupName, strUserName, strLoginName, strEmail, strNotes);
                    }
                    catch (Exception e)
                    {
                        LogHelper.LogInfo("Trouble user '{0}'! Failed to add to group '{1}' : {2}. Maybe the user already exists in the group", new object[] { strUserName, groupName, e });
                    }
                }
                // Runs once after the loop, on the same web that every AddUserToGroup call
                // received.
                site.Update();
                // Re-reads the group by name to log its final member count. A failure here lands
                // in the outer catch even though the additions are already done.
                LogHelper.LogInfo("AddUserCollectionToGroup to Group '{0}' Done. Group now has {1} users", new object[] { groupName, site.SiteGroups[groupName].Users.Count });
                return;
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Group {0} Failed to AddUserCollectionToGroup : {1}", new object[] { groupName, e });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally { SharePointHelper.DisposeWebAndSite(site); }
        }
        /// <summary>
        /// remove users from a group
        /// </summary>
        [OperationBehaviorAttribute(Impersonation = ImpersonationOption.Allowed)]
        public void RemoveUserCollectionFromGroup(string siteUrl, string groupName, string usersInfoXml)
        {
            SPWeb site = null;
            try
            {
                site = SharePointHelper.OpenWeb(siteUrl);
                // This Debug log looks up the group by name before any removal. If that lookup
                // fails, the method faults before touching any user.
                LogHelper.LogWithLevel(LogLevel.Debug, "RemoveUserCollectionFromGroup from Group '{0}'. Group has {1} users in the beginning", new object[] { groupName, site.SiteGroups[groupName].Users.Count });

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(usersInfoXml);

                foreach (XmlNode nodeUser in xmlDoc.DocumentElement.SelectNodes("user"))
                {
                    string strUserLoginName = nodeUser.Attributes["LoginName"].Value;
                    try
                    {
                        // As in the add batch, each removal failure is logged and skipped, so
                        // absent members do not stop the rest of the list.
                        RemoveUserFromGroup(site, groupName, strUserLoginName);
                    }
                    catch (Exception e)
                    {
                        LogHelper.LogInfo("Failed to RemoveUserCollectionFromGroup '{0}' from group '{1}' : {2}. Maybe the principal doesn't exists in the group", new object[] { strUserLoginName, groupName, e });
                    }
                }
                // Logs the count after all removals so it can be compared with the starting count
                // above.
                LogHelper.LogWithLevel(LogLevel.Debug, "RemoveUserCollectionFromGroup done. Group has {0} users at the end", new object[] { site.SiteGroups[groupName].Users.Count });
                return;
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Group {0} Failed to RemoveUserCollectionFromGroup : {1}", new object[] { groupName, e });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally { SharePointHelper.DisposeWebAndSite(site); }
        }
        /// <summary>
        /// break role inheritance for a list or a site
        /// </summary>
        [OperationBehaviorAttribute(Impersonation = ImpersonationOption.Allowed)]
        public void BreakInheritance(string siteUrl, Guid listId, string itemType)
        {
            try
            {
                // itemType is compared case-insensitively, so "List" and "LIST" also match. listId
                // is used only on this branch.
                if (string.Compare(itemType, "list", true) == 0)
                {
                    BreakListRoleInheritance(siteUrl, listId, true);
                }
                else if (string.Compare(itemType, "site", true) == 0)
                {
                    // For "site", listId is ignored. Any itemType other than "list" or "site"
                    // matches neither branch, so the method returns without doing anything and
                    // without an error.
                    BreakSiteRoleInheritance(siteUrl, true);
                }
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("SiteUrl {0} Failed to BreakInheritance : {1}", new object[] { siteUrl, e });
                throw new FaultException<ExceptionDetail>(
                    new ExceptionDetail(e), e.Message);
            }
        }
    }
}

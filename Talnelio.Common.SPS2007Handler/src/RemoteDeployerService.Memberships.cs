/*
 * Exposes SharePoint memberships as WCF operations. The read operations return role, group and
 * user data as XML strings. Some build that XML with an XmlTextWriter; others wrap the
 * collection's own Xml property in a root element. The write operations parse caller-supplied XML
 * and add or remove users and groups in roles and site groups, one node at a time, through
 * AddUserToRole, RemoveUserFromRole, AddUserToSiteGroup and RemoveUserFromSiteGroup. Most
 * operations open an SPWeb with SharePointHelper.OpenWeb and hand it to
 * SharePointHelper.DisposeWebAndSite in a finally block. Failures are logged and rethrown as
 * FaultException<ExceptionDetail>.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Web;
using System.Net.Security;
using System.Xml.XPath;
using System.Text.RegularExpressions;

using System.Security.Cryptography.X509Certificates;


using Microsoft.SharePoint;

using Microsoft.SharePoint.Administration;

using System.ServiceModel;
using System.Security.Principal;

using Talnelio.Common;


namespace Talnelio.Common.SPS2007Handler
{
    #region Remote Deployer Surrogate
    public partial class RemoteDeployerService
    {
        #region Users In Role

        /// <summary>
        /// Builds a root element holding one user-collection element, with one self-closing user
        /// element per member of the named role; all element and attribute names come from the
        /// Constants tag and field classes. An unknown role name makes the Roles indexer fail, and
        /// the catch block below reports it as a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetUserCollectionFromRole(string siteUrl, string strRoleName)
        {
            // Declared outside the try so the finally block can reach it; it stays null if OpenWeb
            // throws, and that null is what gets passed to DisposeWebAndSite.
            SPWeb spWeb = null;
            try
            {
                spWeb = SharePointHelper.OpenWeb(siteUrl);

                StringBuilder xmlString = new StringBuilder();
                using (StringWriter stringWriter = new StringWriter(xmlString))
                {
                    using (XmlTextWriter rolesWriter = new XmlTextWriter(stringWriter))
                    {
                        // Both start elements opened here are closed by the two WriteEndElement
                        // calls after the loop. The string is read while the writer is still open,
                        // so those closes must run before ToString.
                        rolesWriter.WriteStartElement(Constants.CS_XmlSchemaTags.RootTag);
                        rolesWriter.WriteStartElement(Constants.CS_XmlSchemaTags.UserCollectionTag);

                        foreach (SPUser user in spWeb.Roles[strRoleName].Users)
                        {
                            rolesWriter.WriteStartElement(Constants.CS_XmlSchemaTags.UserTag);
                            rolesWriter.WriteAttributeString(Constants.CS_XmlSchemaFields.Id,
                                user.ID.ToString());
                            // Falls back to the login name when Sid is null or empty, so the
                            // attribute is never left blank for a user that has a login name.
                            rolesWriter.WriteAttributeString(Constants.CS_XmlSchemaFields.Sid,
                                !string.IsNullOrEmpty(user.Sid) ? user.Sid : user.LoginName);
                            rolesWriter.WriteAttributeString(Constants.CS_XmlSchemaFields.Name,
                                user.Name);
                            rolesWriter.WriteAttributeString(Constants.CS_XmlSchemaFields.LoginName,
                                user.LoginName);
                            rolesWriter.WriteAttributeString(Constants.CS_XmlSchemaFields.Email,
                                user.Email);
                            rolesWriter.WriteAttributeString(Constants.CS_XmlSchemaFields.Notes,
                                user.Notes);
                            // bool.ToString writes "True" or "False", so readers of this XML must
                            // compare with that casing.
                            rolesWriter.WriteAttributeString(Constants.CS_XmlSchemaFields.IsSiteAdmin,
                                user.IsSiteAdmin.ToString());
                            rolesWriter.WriteAttributeString(Constants.CS_XmlSchemaFields.IsDomainGroup,
                                user.IsDomainGroup.ToString());

                            rolesWriter.WriteEndElement();
                        }

                        rolesWriter.WriteEndElement();
                        rolesWriter.WriteEndElement();
                        
                        return xmlString.ToString();
                    }
                }
            }
            catch (Exception x)
            {
                // Logs the site URL, role name and exception, then wraps the exception in
                // ExceptionDetail so the WCF client receives a typed fault carrying the original
                // message.
                LogHelper.LogMessage(Constants.Sps2.CNT_REMOTE_DEPLOYER_ERROR_MESSAGE, new object[] { siteUrl, strRoleName, x });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(x), x.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(spWeb);
            }
        }

        #endregion

        #region Groups In Role

        /// <summary>
        /// Returns SharePoint's own XML for the role's groups inside the root tag. With a root tag
        /// "R" and group XML "&lt;X/&gt;", the format string yields
        /// "&lt;R&gt;&lt;X/&gt;&lt;/R&gt;", because {1} fills both tag slots and {0} fills the
        /// content.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetGroupCollectionFromRole(string siteUrl, string strRoleName)
        {
            SPWeb spWeb = null;
            try
            {
                spWeb = SharePointHelper.OpenWeb(siteUrl);

                return String.Format("<{1}>{0}</{1}>",
                    spWeb.Roles[strRoleName].Groups.Xml,
                    Constants.CS_XmlSchemaTags.RootTag);
            }
            catch (Exception x)
            {
                LogHelper.LogMessage(Constants.Sps2.CNT_REMOTE_DEPLOYER_ERROR_MESSAGE, new object[] { siteUrl, strRoleName, x });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(x), x.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(spWeb);
            }
        }

        /// <summary>
        /// Looks up a site-collection group by name and returns its XML inside the root tag. The
        /// group's Notes value is taken from its row in the site user info list, found by the
        /// group's ID through an elevated read. That value is assigned to the group's Description
        /// on the in-memory object just before Xml is read, so the returned XML carries it.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetGroupInfo(string siteUrl, string strGroupName)
        {
            SPWeb spWeb = null;
            try
            {
                spWeb = SharePointHelper.OpenWeb(siteUrl);

                SPGroup spGroup = spWeb.SiteGroups[strGroupName];

                SPListItem spGroupProps = SharePointHelper.GetListItemElevated(spWeb.SiteUserInfoList, spGroup.ID);
                // No matching list item, or a null Notes value, leaves the group's existing
                // description in the output.
                if (spGroupProps != null)
                {
                    object groupNotesObj = spGroupProps[SPBuiltInFieldId.Notes];
                    if (groupNotesObj != null)
                    {
                        spGroup.Description = groupNotesObj.ToString();
                    }
                }

                return String.Format("<{1}>{0}</{1}>",
                    spGroup.Xml,
                    Constants.CS_XmlSchemaTags.RootTag);
            }
            catch (Exception x)
            {
                LogHelper.LogMessage(Constants.Sps2.CNT_REMOTE_DEPLOYER_ERROR_MESSAGE, new object[] { siteUrl, strGroupName, x });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(x), x.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(spWeb);
            }
        }

        #endregion

        #region Users In Group

        /// <summary>
        /// Unlike the role variant, this checks first that the group exists and returns an empty
        /// string, not a fault, when it does not. Callers must therefore accept "" as well as an
        /// XML document.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetUserCollectionFromGroup(string siteUrl, string strGroupName)
        {
            LogHelper.LogMessage(Constants.Sps2.CNT_GETTING_USERS_FROM_GROUEP, new object[] { strGroupName });

            SPWeb spWeb = null;
            try
            {
                spWeb = SharePointHelper.OpenWeb(siteUrl);
                // GetCollection with a one-name array yields the matching groups, so a count of
                // zero means no group has that name. The finally block still disposes the web on
                // this early return.
                if (spWeb.SiteGroups.GetCollection(new string[] { strGroupName }).Count <= 0)
                {
                    return string.Empty;
                }

                StringBuilder xmlString = new StringBuilder();
                using (StringWriter stringWriter = new StringWriter(xmlString))
                {
                    using (XmlTextWriter groupsWriter = new XmlTextWriter(stringWriter))
                    {
                        groupsWriter.WriteStartElement(Constants.CS_XmlSchemaTags.RootTag);
                        groupsWriter.WriteStartElement(Constants.CS_XmlSchemaTags.UserCollectionTag);

                        foreach (SPUser user in spWeb.SiteGroups[strGroupName].Users)
                        {
                            groupsWriter.WriteStartElement(Constants.CS_XmlSchemaTags.UserTag);
                            groupsWriter.WriteAttributeString(Constants.CS_XmlSchemaFields.Id,
                                user.ID.ToString());
                            groupsWriter.WriteAttributeString(Constants.CS_XmlSchemaFields.Sid,
                                !string.IsNullOrEmpty(user.Sid) ? user.Sid : user.LoginName);
                            groupsWriter.WriteAttributeString(Constants.CS_XmlSchemaFields.Name,
                                user.Name);
                            groupsWriter.WriteAttributeString(Constants.CS_XmlSchemaFields.LoginName,
                                user.LoginName);
                            groupsWriter.WriteAttributeString(Constants.CS_XmlSchemaFields.Email,
                                user.Email);
                            groupsWriter.WriteAttributeString(Constants.CS_XmlSchemaFields.Notes,
                                user.Notes);
                            groupsWriter.WriteAttributeString(Constants.CS_XmlSchemaFields.IsSiteAdmin,
                                user.IsSiteAdmin.ToString());
                            groupsWriter.WriteAttributeString(Constants.CS_XmlSchemaFields.IsDomainGroup,
                                user.IsDomainGroup.ToString());

                            groupsWriter.WriteEndElement();
                        }

                        groupsWriter.WriteEndElement();
                        groupsWriter.WriteEndElement();

                        // Reads the group's user collection a second time to log how many users
                        // were written, at the High log level.
                        LogHelper.LogLevelMessage(LogLevel.High, Constants.Sps2.CNT_FOUND_X_USERS_FROM_GROUEP, new object[] { spWeb.SiteGroups[strGroupName].Users.Count, strGroupName });

                        return xmlString.ToString();
                    }
                }
            }
            catch (Exception x)
            {
                LogHelper.LogMessage(Constants.Sps2.CNT_REMOTE_DEPLOYER_ERROR_MESSAGE, new object[] { siteUrl, strGroupName, x });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(x), x.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(spWeb);
            }
        }

        #endregion

        #region Roles In Web

        /// <summary>
        /// Wraps the web's role XML in two levels, a role-collection element inside the root
        /// element. With root "R", collection "C" and role XML "&lt;X/&gt;", the result is
        /// "&lt;R&gt;&lt;C&gt;&lt;X/&gt;&lt;/C&gt;&lt;/R&gt;".
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetRoleCollectionFromWeb(string siteUrl)
        {
            SPWeb spWeb = null;
            try
            {
                spWeb = SharePointHelper.OpenWeb(siteUrl);

                return String.Format("<{1}><{2}>{0}</{2}></{1}>",
                    spWeb.Roles.Xml,
                    Constants.CS_XmlSchemaTags.RootTag,
                    Constants.CS_XmlSchemaTags.RoleCollectionTag);
            }
            catch (Exception x)
            {
                // This log call passes only the site URL and exception to the same message format
                // that other operations give three values.
                LogHelper.LogMessage(Constants.Sps2.CNT_REMOTE_DEPLOYER_ERROR_MESSAGE, new object[] { siteUrl, x });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(x), x.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(spWeb);
            }
        }

        #endregion

        #region Groups In Site

        /// <summary>
        /// SiteGroups covers every group in the site collection, whereas GetGroupCollectionFromWeb
        /// below reads Groups, which covers the groups holding permissions on this web.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetGroupCollectionFromSite(string siteUrl)
        {
            SPWeb spWeb = null;
            try
            {
                spWeb = SharePointHelper.OpenWeb(siteUrl);

                return String.Format("<{1}>{0}</{1}>",
                    spWeb.SiteGroups.Xml,
                    Constants.CS_XmlSchemaTags.RootTag);
            }
            catch (Exception x)
            {
                LogHelper.LogMessage(Constants.Sps2.CNT_REMOTE_DEPLOYER_ERROR_MESSAGE, new object[] { siteUrl, x });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(x), x.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(spWeb);
            }
        }

        #endregion

        #region Groups In Web

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetGroupCollectionFromWeb(string siteUrl)
        {
            SPWeb spWeb = null ;
            try
            {
                spWeb = SharePointHelper.OpenWeb(siteUrl);

                return String.Format("<{1}>{0}</{1}>",
                    spWeb.Groups.Xml,
                    Constants.CS_XmlSchemaTags.RootTag);
            }
            catch (Exception x)
            {
                LogHelper.LogMessage(Constants.Sps2.CNT_REMOTE_DEPLOYER_ERROR_MESSAGE, new object[] { siteUrl, x });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(x), x.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(spWeb);
            }
        }
        #endregion

        #region User In Role

        /// <summary>
        /// Opens no web itself; the site URL is passed to AddUserToRole for each user node. There
        /// is no per-user try, so the first bad node faults the whole call, and users handled
        /// before it stay added.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddUserCollectionToRole(string siteUrl, string roleName, string usersInfoXml)
        {
            try
            {
                XmlDocument usersInfoCollection = new XmlDocument();
                // Clearing the resolver stops the parser from fetching external DTDs or entities
                // referenced by the caller's XML.
                usersInfoCollection.XmlResolver = null;
                usersInfoCollection.LoadXml(usersInfoXml);
                // The tag constant is used as a relative XPath, so only matching children of the
                // document element are selected; a document with none simply adds nobody.
                foreach (XmlNode node in usersInfoCollection.DocumentElement.SelectNodes(Constants.CS_XmlSchemaTags.CachedUsersTag))
                {
                    // Each attribute is read with .Value, so a node missing Name, LoginName, Email
                    // or Notes throws a NullReferenceException and ends the loop.
                    string displayName = node.Attributes[Constants.CS_XmlSchemaFields.Name].Value;
                    string loginName = node.Attributes[Constants.CS_XmlSchemaFields.LoginName].Value;
                    string mail = node.Attributes[Constants.CS_XmlSchemaFields.Email].Value;
                    string description = node.Attributes[Constants.CS_XmlSchemaFields.Notes].Value;

                    AddUserToRole(siteUrl, roleName, displayName, loginName, mail, description);
                }
            }
            catch (Exception x)
            {
                LogHelper.LogMessage(Constants.Sps2.CNT_REMOTE_ADDING_USER_COLLECTION_TO_ROLE_FAILED, new object[] { roleName, x });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(x), x.Message);
            }
        }

        /// <summary>
        /// Opens one web and shares it across every RemoveUserFromRole call. Only the LoginName
        /// attribute of each node is needed, and the first failure aborts the remaining removals.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RemoveUserCollectionFromRole(string siteUrl, string roleName, string userLoginNamesXml)
        {
            SPWeb spWeb = null;
            try
            {
                spWeb = SharePointHelper.OpenWeb(siteUrl);

                XmlDocument usersInfoCollection = new XmlDocument();
                usersInfoCollection.XmlResolver = null;
                usersInfoCollection.LoadXml(userLoginNamesXml);
                foreach (XmlNode node in usersInfoCollection.DocumentElement.SelectNodes(Constants.CS_XmlSchemaTags.CachedUsersTag))
                {
                    RemoveUserFromRole(spWeb, roleName, node.Attributes[Constants.CS_XmlSchemaFields.LoginName].Value);
                }
            }
            catch (Exception x)
            {
                LogHelper.LogMessage(Constants.Sps2.CNT_REMOTE_REMOVING_USER_COLLECTION_FROM_ROLE_FAILED, new object[] { roleName, x });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(x), x.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(spWeb);
            }
        }

        #endregion 

        #region Groups In Role

        /// <summary>
        /// Gives a site-collection group a role on the web and commits the change with the role's
        /// Update.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddGroupToRole(string siteUrl, string roleName, string groupName)
        {
            SPWeb spWeb = null;
            try
            {
                spWeb = SharePointHelper.OpenWeb(siteUrl);
                SPGroup spGroup = spWeb.SiteGroups[groupName];

                // A null lookup is turned into a NullReferenceException with a formatted message.
                // The same method's catch block then logs it and converts it to a fault.
                if (spGroup == null)
                {
                    throw new NullReferenceException(string.Format(Constants.Sps2.CNT_GROUP_OBJECT_NOT_FOUND, groupName));
                }
                else
                {
                    spWeb.Roles[roleName].AddGroup(spGroup);
                    spWeb.Roles[roleName].Update();
                }
            }
            catch (Exception x)
            {
                LogHelper.LogMessage(Constants.Sps2.CNT_REMOTE_ADDING_GROUP_TO_ROLE_FAILED, new object[] { groupName, roleName, x });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(x), x.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(spWeb);
            }
        }

        /// <summary>
        /// Mirrors AddGroupToRole: same null handling, but RemoveGroup is used before the role is
        /// updated.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RemoveGroupFromRole(string siteUrl, string roleName, string groupName)
        {
            SPWeb spWeb = null;
            try
            {
                spWeb = SharePointHelper.OpenWeb(siteUrl);
                SPGroup spGroup = spWeb.SiteGroups[groupName];

                if (spGroup == null)
                {
                    throw new NullReferenceException(string.Format(Constants.Sps2.CNT_GROUP_OBJECT_NOT_FOUND, groupName));
                }
                else
                {
                    spWeb.Roles[roleName].RemoveGroup(spGroup);
                    spWeb.Roles[roleName].Update();
                }
            }
            catch (Exception x)
            {
                LogHelper.LogMessage(Constants.Sps2.CNT_REMOTE_REMOVING_GROUP_FROM_ROLE_FAILED, new object[] { groupName, roleName, x });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(x), x.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(spWeb);
            }
        }

        #endregion 

        #region Users in Group

        /// <summary>
        /// Adds each user node to a site group. Each user runs in its own try, so a failing user is
        /// logged and skipped while the rest continue. Only opening the web, parsing the XML, the
        /// final Update or the closing count can fault the whole call.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddUserCollectionToGroup(string siteUrl, string groupName, string usersInfoXml)
        {
            LogHelper.LogMessage(Constants.Sps2.CNT_ADDING_USERS_TO_GROUEP, new object[] { groupName, siteUrl });
            SPWeb spWeb = null;
            try
            {
                spWeb = SharePointHelper.OpenWeb(siteUrl);

                XmlDocument userCollection = new XmlDocument();
                userCollection.XmlResolver = null;
                userCollection.LoadXml(usersInfoXml);

                foreach (XmlNode node in userCollection.DocumentElement.SelectNodes(Constants.CS_XmlSchemaTags.CachedUsersTag))
                {
                    string displayName = node.Attributes[Constants.CS_XmlSchemaFields.Name].Value;
                    string loginName = node.Attributes[Constants.CS_XmlSchemaFields.LoginName].Value;
                    string mail = node.Attributes[Constants.CS_XmlSchemaFields.Email].Value;
                    string description = node.Attributes[Constants.CS_XmlSchemaFields.Notes].Value;

                    // The login name from the XML is replaced by the result of
                    // SharePointHelper.ResolveMappedUrl. That replaced value is what gets logged
                    // and used, not the value the caller sent.
                    loginName = SharePointHelper.ResolveMappedUrl(loginName);

                    LogHelper.LogMessage(Constants.Sps2.CNT_ADDING_USER_TO_GROUPE, new object[] { displayName, loginName, mail, groupName });

                    try
                    {
                        AddUserToSiteGroup(spWeb, groupName, displayName, loginName, mail, description);
                    }
                    catch (Exception x)
                    {
                        LogHelper.LogMessage(Constants.Sps2.CNT_ADDING_USERS_TO_GROUEP_FAILED,
                                              new object[] { displayName,
                                              groupName,
                                              x });
                    }
                }

                // Runs once after the loop, even when every user failed and was only logged.
                spWeb.Update();
                // Reads the group again to log its size after the additions; an unknown group name
                // fails here and is reported through the outer catch.
                LogHelper.LogMessage(Constants.Sps2.CNT_GROUEP_X_HAS_Y_USERS, new object[] { groupName, spWeb.SiteGroups[groupName].Users.Count });
            }
            catch (Exception x)
            {
                LogHelper.LogMessage(Constants.Sps2.CNT_ADDING_USER_COLLECTION_TO_GROUP_FAILED, new object[] { groupName, x });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(x), x.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(spWeb);
            }
        }

        /// <summary>
        /// Removes each user node from a site group and logs the group's size before and after at
        /// High level. Per-user failures are logged and skipped, as in AddUserCollectionToGroup.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RemoveUserCollectionFromGroup(string siteUrl, string groupName, string usersInfoXml)
        {
            SPWeb spWeb = null;
            try
            {
                spWeb = SharePointHelper.OpenWeb(siteUrl);
                // Reading the group here means an unknown group name fails the call before the XML
                // is even parsed.
                LogHelper.LogLevelMessage(LogLevel.High, Constants.Sps2.CNT_GROUP_X_HAS_Y_USERS, new object[] { groupName, spWeb.SiteGroups[groupName].Users.Count });

                XmlDocument userCollection = new XmlDocument();
                userCollection.XmlResolver = null;
                userCollection.LoadXml(usersInfoXml);

                foreach (XmlNode node in userCollection.DocumentElement.SelectNodes(Constants.CS_XmlSchemaTags.CachedUsersTag))
                {
                    // Only the login name is read for removal, and it is used as given, without
                    // the ResolveMappedUrl step that AddUserCollectionToGroup applies.
                    string loginName = node.Attributes[Constants.CS_XmlSchemaFields.LoginName].Value;
                    try
                    {
                        RemoveUserFromSiteGroup(spWeb, groupName, loginName);
                    }
                    catch (Exception x)
                    {
                        LogHelper.LogMessage(Constants.Sps2.CNT_REMOVING_USERS_FROM_GROUEP_FAILED,
                                              new object[] { loginName,
                                              groupName,
                                              x });
                    }
                }

                LogHelper.LogLevelMessage(LogLevel.High, Constants.Sps2.CNT_GROUP_USERS_COUNT, new object[] { spWeb.SiteGroups[groupName].Users.Count });
            }
            catch (Exception x)
            {
                LogHelper.LogMessage(Constants.Sps2.CNT_REMOVING_USER_COLLECTION_FROM_GROUP_FAILED, new object[] { groupName, x });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(x), x.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(spWeb);
            }
        }

        #endregion

        #region Permissions

        /// <summary>
        /// Dispatches on itemType, compared without regard to case because the third argument to
        /// String.Compare is true. For example, "spweb" takes the first branch, which calls
        /// BreakListRoleInheritance with the list ID. "SPSite" calls BreakSiteRoleInheritance. Any
        /// other value, including null, does nothing and returns without a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void BreakInheritance(string siteUrl, Guid listId, string itemType)
        {
            try
            {
                if (String.Compare(itemType, "SPWeb", true) == 0)
                {
                    BreakListRoleInheritance(siteUrl, listId, true);
                }

                else if (String.Compare(itemType, "SPSite", true) == 0)
                {
                    BreakSiteRoleInheritance(siteUrl, true);
                }
            }
            catch (Exception x)
            {
                LogHelper.LogMessage(Constants.Sps2.CNT_REMOTE_BREAKING_PERMISSIONS_INHERITANCE_FAILED, new object[] { siteUrl, x });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(x), x.Message);
            }
        }
        #endregion
    }
    #endregion
}

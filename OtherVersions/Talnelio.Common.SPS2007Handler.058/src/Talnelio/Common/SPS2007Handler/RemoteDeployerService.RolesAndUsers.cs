/*
 * Exposes SharePoint group, role-definition, role-assignment and user operations as WCF service
 * calls on the RemoteDeployerService partial class. Each method opens an SPWeb through
 * DeployerHelpers.OpenWebByUrl, works on that web's site groups, role definitions, role
 * assignments or site users, and disposes the web in a finally block through
 * DeployerHelpers.DisposeWeb. Any exception is logged through LogHelper.LogInfo and rethrown as a
 * FaultException<ExceptionDetail> built from it, so callers receive a service fault carrying the
 * original message. The read methods build XML text with an XmlTextWriter over a StringBuilder and
 * return it as a string. AddRole only converts its mask and delegates to AddRoleDef; no method
 * keeps state between calls beyond the web it opens itself.
 */
using System;
using System.Globalization;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Xml;
using Microsoft.SharePoint;
using Talnelio.Common.SPS2007RH;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region AddGroup

        /// <summary>
        /// Adds the group to the Share Point Site Collection
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="strGroupName">Name of the group.</param>
        /// <param name="strOwnerIdentifier">The ownerIdenfier.</param>
        /// <param name="strOwnerType">The ownerType.</param>
        /// <param name="strDefaultUserLoginName">The default user login name.</param>
        /// <param name="strDescription">The description.</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddGroup(string siteUrl, string strGroupName, string strOwnerIdentifier,
            string strOwnerType, string strDefaultUserLoginName, string strDescription)
        {
            // Declared outside the try so the finally block can reach it; if OpenWebByUrl throws,
            // it is still null when DisposeWeb runs.
            SPWeb spWeb = null;

            try
            {
                LogHelper.LogInfo("Adding group <{0}> on site <{1}>. OwnerIdentifier = <{2}>, OwnerType = <{3}>, DefaultUserLoginName = <{4}>, Description = <{5}>.", new object[] { strGroupName, siteUrl, strOwnerIdentifier, strOwnerType, strDefaultUserLoginName, strDescription });

                spWeb = DeployerHelpers.OpenWebByUrl(siteUrl);

                // An existing group makes the call a silent no-op: no fault, and neither the owner
                // nor the description of the existing group is changed. The finally block still
                // disposes the web.
                if (DeployerHelpers.SiteGroupExists(spWeb, strGroupName))
                {
                    LogHelper.LogInfo("Group <{0}> already exists on site <{1}>, will not add group.", new object[] { strGroupName, siteUrl });

                    return;
                }

                SPMember owner;

                // With no owner identifier the calling user becomes owner and strOwnerType is not
                // read at all.
                if (string.IsNullOrEmpty(strOwnerIdentifier))
                    owner = spWeb.CurrentUser;
                else
                {
                    // When an identifier is given, strOwnerType must be non-null or ToLower
                    // throws, which reaches the caller as a fault. Lowering with the invariant
                    // culture lets "User", "USER" and "user" all match.
                    string strLowOwnerType = strOwnerType.ToLower(CultureInfo.InvariantCulture);

                    if (strLowOwnerType == "user")
                        owner = spWeb.SiteUsers[strOwnerIdentifier];
                    else if (strLowOwnerType == "group")
                        owner = spWeb.SiteGroups[strOwnerIdentifier];
                    else
                        throw new SPException(SPResource.GetString("ParameterValueIsNotValid", new object[] { "strOwnerType" }));
                }

                // Stays null when no default login is given, and is passed to SiteGroups.Add as
                // null.
                SPUser defaultUser = null;
                if (!string.IsNullOrEmpty(strDefaultUserLoginName))
                {
                    // The owner object is reused when the owner is a user with the same login; the
                    // type is compared case-insensitively with the invariant culture and the login
                    // with the web's locale. For example type "USER", identifier "DOMAIN\svc" and
                    // default login "domain\SVC" match, so no second lookup is made.
                    if (string.Compare(strOwnerType, "User", true, CultureInfo.InvariantCulture) == 0 && string.Compare(strOwnerIdentifier, strDefaultUserLoginName, true, spWeb.Locale) == 0)
                    {
                        // The cast holds because the type check above matched "User", so owner
                        // came from SiteUsers.
                        defaultUser = (SPUser)owner;
                    }
                    else
                    {
                        defaultUser = spWeb.SiteUsers[strDefaultUserLoginName];
                    }
                }

                // Only the copy stored as the group description has HTML tags removed; the raw
                // text is written to the Notes field further down.
                string strNoTagsDescription = TextUtils.StripHtmlTags(strDescription);

                spWeb.SiteGroups.Add(strGroupName, owner, defaultUser, strNoTagsDescription);

                // Inner try: the group already exists at this point, so failure to write its Notes
                // field is only logged and does not fail the call.
                SPGroup group = null;
                try
                {
                    group = spWeb.SiteGroups[strGroupName];

                    if (group != null)
                    {
                        // The group's row in the site user info list is found by the group's ID
                        // and read through GetItemElevated.
                        SPListItem userInfo = DeployerHelpers.GetItemElevated(spWeb.SiteUserInfoList, group.ID);
                        if (userInfo == null)
                        {
                            LogHelper.LogInfo("Could not get SPListItem from SiteUserInfo site using owner ID.", new object[0]);
                        }
                        else
                        {
                            // Notes receives the original description, with any HTML kept.
                            userInfo[SPBuiltInFieldId.Notes] = strDescription;
                            userInfo.Update();
                        }
                    }
                }
                catch (Exception eexx)
                {
                    // The group ID is logged when the lookup succeeded, otherwise null.
                    LogHelper.LogInfo("Exception when trying to get group {0} {1} {2}", new object[] { strGroupName, (group != null) ? (object)group.ID : null, eexx });
                }
                LogHelper.LogInfo("Execution of AddGroup method of DeploymentService web service finished successfully. GroupName = {0}.", new object[] { strGroupName });

                // Reached after a new group was added, whether or not the Notes update succeeded.
                spWeb.Update();
                // Blocks the service thread for five seconds after each new group; this pause is
                // skipped on the early return for an existing group and on failure.
                Thread.Sleep(5000);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Failed to execute AddGroup in DeploymentService web service: siteUrl = <{0}>, groupName = <{1}>, exception = {2}.", new object[] { siteUrl, strGroupName, ex });
                // Every failure, including the invalid owner type above, reaches the caller as a
                // fault whose reason is the exception message.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(spWeb);
            }
        }

        #endregion

        #region AddRoleDef
        /// <summary>
        /// Deletes a role definition by name with no existence check first; whatever Delete throws
        /// for an unknown name is logged and returned as a fault. No spWeb.Update call follows.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RemoveRole(string siteUrl, string strRoleName)
        {
            SPWeb spWeb = null;
            try
            {
                LogHelper.LogInfo("Trying to remove role <{0}> on site <{1}>.", new object[] { strRoleName, siteUrl });

                spWeb = DeployerHelpers.OpenWebByUrl(siteUrl);
                spWeb.RoleDefinitions.Delete(strRoleName);
                LogHelper.LogInfo("Execution method RemoveRoleDef is successfully finished. Role <{0}> removed.", new object[] { strRoleName });
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Failed to execute RemoveRoleDef in DeploymentService web service: siteUrl = <{0}>, roleName = <{1}>, exception = {2}.", new object[] { siteUrl, strRoleName, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(spWeb);
            }
        }
        /// <summary>
        /// Widens the int mask to ulong. A non-negative int reaches only bits 0 to 30; a negative
        /// one is sign-extended, so -1 becomes 0xFFFFFFFFFFFFFFFF and -2147483648 becomes
        /// 0xFFFFFFFF80000000, setting all upper 32 bits.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddRole(string siteUrl, string strRoleName,
            string strDescription, int permissionMask)
        {
            AddRoleDef(siteUrl, strRoleName, strDescription, (ulong)permissionMask);
        }

        /// <summary>
        /// Creates role definition at the specified site web an d adds it to the specified Share Point Site
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="strRoleName">Name of the role.</param>
        /// <param name="strDescription">The description.</param>
        /// <param name="permissionMask">The permissionMask.</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddRoleDef(string siteUrl, string strRoleName,
            string strDescription, ulong permissionMask)
        {
            SPWeb spWeb = null;
            try
            {
                spWeb = DeployerHelpers.OpenWebByUrl(siteUrl);

                // An existing role is updated in place rather than rejected, so repeated calls
                // with the same name act as create-or-update.
                if (DeployerHelpers.RoleDefinitionExists(spWeb, strRoleName))
                {
                    LogHelper.LogInfo("Role <{0}> already exists on site <{1}>, will not add the role, will modify existing instead.", new object[] { strRoleName, siteUrl });

                    SPRoleDefinition roleDef = spWeb.RoleDefinitions[strRoleName];
                    roleDef.Description = strDescription;
                    // The mask bits map straight onto SPBasePermissions flags; bits with no named
                    // flag are kept as they are.
                    roleDef.BasePermissions = (SPBasePermissions)permissionMask;
                    roleDef.Update();

                    LogHelper.LogInfo("Execution of AddRoleDef method of DeploymentService web service aborted. Role Name = <{0}>.", new object[] { strRoleName });
                    return;
                }

                LogHelper.LogInfo("Adding role definition <{0}> on site <{1}>...", new object[] { strRoleName, siteUrl });

                // A new definition is built with name, description and permissions, then added to
                // the web's RoleDefinitions collection.
                SPRoleDefinition spRoleDefinition = new SPRoleDefinition
                {
                    Name = strRoleName,
                    Description = strDescription,
                    BasePermissions = (SPBasePermissions)permissionMask
                };
                spWeb.RoleDefinitions.Add(spRoleDefinition);
                LogHelper.LogInfo("Execution of AddRoleDef in DeploymentService web service finished successfully. Added RoleName <{0}>.", new object[] { strRoleName });
                // spWeb.Update runs only on the create path; the update path above relies on
                // roleDef.Update alone.
                spWeb.Update();
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Failed to execute AddRoleDef in DeploymentService web service: roleName = <{0}>, siteUrl = <{1}>, exception = {2}.", new object[] { strRoleName, siteUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(spWeb);
            }
        }
        #endregion

        #region AddUserToRole

        /// <summary>
        /// Adds the user to the specified Role
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="strRoleName">Name of the role.</param>
        /// <param name="strUserName">Name of the user.</param>
        /// <param name="strUserLoginName">Login name of the user.</param>
        /// <param name="strUserEmail">The user email.</param>
        /// <param name="strUserNotes">The user notes.</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddUserToRole(string siteUrl, string strRoleName,
            string strUserName,
            string strUserLoginName, string strUserEmail, string strUserNotes)
        {
            // Creates a role assignment for the given login, email, display name and notes, binds
            // it to the named role definition and adds it to the web's role assignments. The role
            // definition must already exist.
            SPRoleAssignment spRoleAssignment = null;
            SPRoleDefinition spRoleDefinition = null;

            SPWeb spWeb = null;
            try
            {
                spWeb = DeployerHelpers.OpenWebByUrl(siteUrl);

                // Looked up before the assignment is built, so an unknown role name fails before
                // any assignment is created.
                spRoleDefinition = spWeb.RoleDefinitions[strRoleName];
                spRoleAssignment = new SPRoleAssignment(strUserLoginName, strUserEmail, strUserName, strUserNotes);
                spRoleAssignment.RoleDefinitionBindings.Add(spRoleDefinition);
                // No spWeb.Update call and no success log follow; on failure the error is logged
                // and faulted like the other methods.
                spWeb.RoleAssignments.Add(spRoleAssignment);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Failed to execute AddUserToRole in DeploymentService web service: siteUrl = <{0}>, roleName = <{1}>, userName = <{2}>, exception = {3}.", new object[] { siteUrl, strRoleName, strUserName, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(spWeb);
            }
        }

        #endregion

        #region GetRolesAndPermissionsForSite

        /// <summary>
        /// Returns the list of all the roles available for the specified site
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <returns></returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetRolesAndPermissionsForSite(string siteUrl)
        {
            SPWeb spWeb = null;
            try
            {
                spWeb = DeployerHelpers.OpenWebByUrl(siteUrl);
                // The builder is seeded with the opening root tag because the writer itself writes
                // only sibling RoleDefinition elements and no root; no XML declaration is emitted
                // since WriteStartDocument is never called.
                StringBuilder builder = new StringBuilder("<RoleDefinitions>");

                using (StringWriter textWriter = new StringWriter(builder, CultureInfo.InvariantCulture))
                {
                    using (XmlTextWriter xmlTextWriter = new XmlTextWriter(textWriter))
                    {
                        // Every attribute re-reads spWeb.RoleDefinitions[i] by index; the loop
                        // covers all definitions in collection order.
                        for (int i = 0; i < spWeb.RoleDefinitions.Count; i++)
                        {
                            xmlTextWriter.WriteStartElement("RoleDefinition");
                            xmlTextWriter.WriteAttributeString("ID", spWeb.RoleDefinitions[i].Id.ToString(CultureInfo.InvariantCulture));
                            xmlTextWriter.WriteAttributeString("Name", spWeb.RoleDefinitions[i].Name);
                            xmlTextWriter.WriteAttributeString("Description", spWeb.RoleDefinitions[i].Description);
                            xmlTextWriter.WriteAttributeString("Hidden", spWeb.RoleDefinitions[i].Hidden.ToString());
                            xmlTextWriter.WriteAttributeString("Type", spWeb.RoleDefinitions[i].Type.ToString());
                            // BasePermissions is cast to decimal to print the full 64-bit mask as
                            // a plain invariant decimal number, for example a mask of 3 becomes
                            // "3".
                            xmlTextWriter.WriteAttributeString("Permissions", ((decimal)spWeb.RoleDefinitions[i].BasePermissions).ToString(CultureInfo.InvariantCulture));
                            xmlTextWriter.WriteEndElement();
                        }
                        // Closing before the root tag is appended keeps the element text ahead of
                        // the closing tag in the builder.
                        xmlTextWriter.Close(); //This ensures all data is flushed to underlying StringBuilder.
                    }
                }
                // The result has the shape <RoleDefinitions><RoleDefinition ID=".." Name=".." ...
                // /></RoleDefinitions>; with no definitions it is just the two root tags.
                builder.Append("</RoleDefinitions>");
                string res = builder.ToString();
                return res;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Failed to execute GetRolesAndPermissionsForSite in DeploymentService web service: siteUrl = <{0}>, exception = {1}.", new object[] { siteUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(spWeb);
            }
        }

        #endregion

        #region GetUserCollectionFromSite

        /// <summary>
        /// Returns the information about all the users available for the specified site
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <returns></returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetUserCollectionFromSite(string siteUrl)
        {
            SPWeb spWeb = null;
            try
            {
                string strResult;

                spWeb = DeployerHelpers.OpenWebByUrl(siteUrl);
                StringBuilder builder = new StringBuilder();

                using (StringWriter textWriter = new StringWriter(builder))
                {
                    using (XmlTextWriter xmlTextWriter = new XmlTextWriter(textWriter))
                    {
                        // The output nests one User element inside ArrayOfUser and puts one Item
                        // per site user inside User, so an empty user collection yields
                        // <ArrayOfUser><User /></ArrayOfUser>.
                        xmlTextWriter.WriteStartElement("ArrayOfUser");

                        xmlTextWriter.WriteStartElement("User");

                        foreach (SPUser spUser in spWeb.SiteUsers)
                        {
                            xmlTextWriter.WriteStartElement("Item");
                            xmlTextWriter.WriteAttributeString("ID", spUser.ID.ToString());
                            // SID falls back to the login name when the user's Sid is null or
                            // empty, so the attribute is always filled with one of the two.
                            xmlTextWriter.WriteAttributeString("SID", string.IsNullOrEmpty(spUser.Sid) ? spUser.LoginName : spUser.Sid);
                            xmlTextWriter.WriteAttributeString("Name", spUser.Name);
                            xmlTextWriter.WriteAttributeString("LoginName", spUser.LoginName);
                            xmlTextWriter.WriteAttributeString("Email", spUser.Email);
                            xmlTextWriter.WriteAttributeString("Notes", spUser.Notes);
                            xmlTextWriter.WriteAttributeString("IsSiteAdmin", spUser.IsSiteAdmin.ToString());
                            xmlTextWriter.WriteAttributeString("IsDomainGroup", spUser.IsDomainGroup.ToString());
                            xmlTextWriter.WriteEndElement();
                        }

                        xmlTextWriter.WriteEndElement();

                        xmlTextWriter.WriteEndElement();

                        // Read inside the using blocks, after the root element has been closed
                        // with WriteEndElement.
                        strResult = builder.ToString();
                    }
                }
                return strResult;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Failed to execute GetUserCollectionFromSite in DeploymentService web service: siteUrl = <{0}>, exception = {1}.", new object[] { siteUrl, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(spWeb);
            }
        }

        #endregion

        #region GetUserInfo

        /// <summary>
        /// Gets the user info using the specified login name.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="strUserLoginName">Name of the USER login.</param>
        /// <returns></returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetUserInfo(string siteUrl, string strUserLoginName)
        {
            // Stays null only if an exception occurs, in which case the catch throws instead of
            // returning it.
            string strResult = null;
            SPWeb spWeb = null;
            try
            {
                spWeb = DeployerHelpers.OpenWebByUrl(siteUrl);

                // The user is looked up by login name among the site users of the opened web.
                SPUser spUser = spWeb.SiteUsers[strUserLoginName];
                StringBuilder builder2 = new StringBuilder();

                using (StringWriter textWriter = new StringWriter(builder2))
                {
                    using (XmlTextWriter xmlTextWriter = new XmlTextWriter(textWriter))
                    {
                        // Unlike GetUserCollectionFromSite, there is no User wrapper: the single
                        // Item sits directly under ArrayOfUser, with the same attributes and the
                        // same SID fallback.
                        xmlTextWriter.WriteStartElement("ArrayOfUser");
                        xmlTextWriter.WriteStartElement("Item");

                        xmlTextWriter.WriteAttributeString("ID", spUser.ID.ToString());
                        xmlTextWriter.WriteAttributeString("SID", string.IsNullOrEmpty(spUser.Sid) ? spUser.LoginName : spUser.Sid);
                        xmlTextWriter.WriteAttributeString("Name", spUser.Name);
                        xmlTextWriter.WriteAttributeString("LoginName", spUser.LoginName);
                        xmlTextWriter.WriteAttributeString("Email", spUser.Email);
                        xmlTextWriter.WriteAttributeString("Notes", spUser.Notes);
                        xmlTextWriter.WriteAttributeString("IsSiteAdmin", spUser.IsSiteAdmin.ToString());
                        xmlTextWriter.WriteAttributeString("IsDomainGroup", spUser.IsDomainGroup.ToString());
                        xmlTextWriter.WriteEndElement();
                        xmlTextWriter.WriteEndElement();

                        strResult = builder2.ToString();
                    }
                }
                return strResult;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Failed to execute GetUserInfo in DeploymentService web service: siteUrl = <{0}>, userLoginName = <{1}>, exception = {2}.", new object[] { siteUrl, strUserLoginName, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(spWeb);
            }
        }

        #endregion

        #region GetRoleInfo

        /// <summary>
        /// Returns the xml representation of role defined by <paramref name="strRoleName"/> at site <paramref name="siteUrl"/>
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="strRoleName">Name of the role.</param>
        /// <returns></returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetRoleInfo(string siteUrl, string strRoleName)
        {
            SPWeb spWeb = null;
            try
            {
                spWeb = DeployerHelpers.OpenWebByUrl(siteUrl);

                // Reads the role through spWeb.Roles rather than RoleDefinitions and splices its
                // Xml string, unescaped, inside an ArrayOfRoleDefinition root carrying the XML
                // schema and data-contract namespace declarations. An unknown role name throws
                // from the indexer and is returned as a fault.
                string resultString = @"<ArrayOfRoleDefinition xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns=""http://schemas.datacontract.org/2004/07/Microsoft.SharePoint.DataService"">" + spWeb.Roles[strRoleName].Xml + @"</ArrayOfRoleDefinition>";
                return resultString;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Failed to execute GetRoleInfo in DeploymentService web service: siteUrl = <{0}>, roleName = <{1}>, exception = {2}.", new object[] { siteUrl, strRoleName, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(spWeb);
            }
        }

        #endregion
    }
}

/*
 * Exposes service operations that manage and read SharePoint security for the web at a given URL.
 * They create site groups; create, update and delete role definitions; bind a user to a role; and
 * return roles, users or a single role as XML strings. Each operation that touches SharePoint
 * opens its own SPWeb through SharePointUtils.OpenWeb and passes it to SharePointUtils.DisposeWeb
 * in a finally block, so no web is shared between calls. Failures are logged and rethrown as
 * FaultException<ExceptionDetail>, and AddRole forwards to AddRoleDef, the one place where these
 * operations call each other.
 */
namespace Talnelio.Common.SPS2007Handler {
    using System;
    using System.ServiceModel;

    using Talnelio.Common;

    using Microsoft.SharePoint;

    using System.Globalization;
    using System.IO;

    using Microsoft.SharePoint.Publishing;

    using System.Xml;
    using System.Text;

    /// <summary>
    /// Remote deployer service
    /// </summary>
    public partial class RemoteDeployerService: IRemoteDeployer, IRedirectorServiceProxy, IDisposable {

        #region IRemoteDeployer Members

        #region Groups

        /// <summary>
        /// Adds the group.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="strGroupName">Name of the group.</param>
        /// <param name="strOwnerIdentifier">The owner identifier.</param>
        /// <param name="strOwnerType">Type of the owner.</param>
        /// <param name="strDefaultUserLoginName">Default name of the user login.</param>
        /// <param name="strDescription">The description.</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddGroup(string siteUrl, string strGroupName, 
                        string strOwnerIdentifier, string strOwnerType, 
                        string strDefaultUserLoginName, string strDescription) {
            // The web starts as null so the finally block has a defined value to pass to
            // DisposeWeb even when OpenWeb throws.
            SPWeb web = null;
            try {
                LogHelper.WriteInfoLog("AddGroup strGroupName = {0}, siteUrl = {1}, strOwnerIdentifier = {2}, strOwnerType = {3}, strDefaultUserLoginName = {4}" + 
                    "strDescription = {5}", strGroupName, siteUrl, strOwnerIdentifier, strOwnerType, strDefaultUserLoginName, strDescription);

                web = SharePointUtils.OpenWeb(siteUrl);
                // An existing group of the same name ends the call with a log entry instead of an
                // error, so repeated calls with the same name return without changes.
                if (SharePointUtils.GroupExists(web, strGroupName)) {
                    LogHelper.WriteInfoLog("Site already has a group called '{0}' in site '{1}'.", strGroupName, siteUrl);
                    return;
                }

                SPMember newOwner;
                // With no identifier, the caller's current user becomes the owner. Otherwise the
                // owner type is lowered with the invariant culture, so its case does not matter,
                // and it selects a lookup by identifier in either SiteUsers or SiteGroups. Any
                // other type throws an SPException with a resource message, and a null type with a
                // non-empty identifier throws from ToLower; both end in the fault below.
                if (string.IsNullOrEmpty(strOwnerIdentifier)) {
                    newOwner = web.CurrentUser;
                } else {
                    switch (strOwnerType.ToLower(CultureInfo.InvariantCulture)) {
                        case GlobalValues.OwnerTypeUser:
                            newOwner = web.SiteUsers[strOwnerIdentifier];
                            break;
                    
                        case GlobalValues.OwnerTypeGroupOrCurrentUser:
                            newOwner = web.SiteGroups[strOwnerIdentifier];
                            break;

                        default:
                            throw new SPException(SPResource.GetString(Talnelio.Common.GlobalValues.ErrUpToDateInvalidOwnerType, CurrentSOClass));
                    }
                }

                SPUser defaultUser = null;
                if (!string.IsNullOrEmpty(strDefaultUserLoginName)) {
                    // The owner object is reused as the default user only when the owner type is
                    // the user type, ignoring case, and the owner identifier equals the default
                    // login name, ignoring case under the web's locale. For example, owner
                    // "DOMAIN\ann" of type user with default "domain\ann" reuses newOwner, and the
                    // cast holds because that owner came from SiteUsers. Otherwise the default
                    // user is looked up by login name, and an empty login name leaves it null.
                    if ((string.Compare(strOwnerType, GlobalValues.OwnerTypeUser, true, CultureInfo.InvariantCulture) == 0) &&
                        (string.Compare(strOwnerIdentifier, strDefaultUserLoginName, true, web.Locale) == 0)) {
                        defaultUser = (SPUser)newOwner;
                    } else {
                        defaultUser = web.SiteUsers[strDefaultUserLoginName];
                    }
                }

                // Group creation receives the description with HTML tags stripped, while the
                // unstripped strDescription is written separately to the Notes field below.
                string description = TextUtils.StripHtmlTags(strDescription);
                web.SiteGroups.Add(strGroupName, newOwner, defaultUser, description);

                // The group's row in the site user information list, found by the group's ID,
                // carries the Notes field. Writing it is best-effort: this inner catch logs any
                // failure and lets the group creation still count as successful.
                SPGroup newGroup = null;
                try {
                    newGroup = web.SiteGroups[strGroupName];

                    if (newGroup != null) {
                        SPListItem newMemberRow = SharePointUtils.GetItemElevated(web.SiteUserInfoList, newGroup.ID);
                        if (newMemberRow == null) {
                            LogHelper.WriteInfoLog("Group is created but it is not possible to update the description");
                        } else {
                            newMemberRow[SPBuiltInFieldId.Notes] = strDescription;
                            newMemberRow.Update();
                        }
                    }
                } catch (Exception ex) {
                    // The ID is boxed to object so the conditional can yield null when the group
                    // lookup itself failed.
                    LogHelper.WriteInfoLog("Failed to update the group '{0}' with ID '{1}'. This error is ignored: '{2}'.",
                        strGroupName, (newGroup != null) ? (object)newGroup.ID : null, ex);
                }

                LogHelper.WriteInfoLog("Created the group '{0}'", strGroupName);
                // After the web is updated, the thread blocks for 5000 ms before the web is
                // disposed, so every successful creation takes at least five seconds.
                web.Update();
                System.Threading.Thread.Sleep(5000);

            } catch (Exception ex) {
                LogHelper.WriteInfoLog("Failed to create group in web: '{0}' with group '{1}': {2}.", siteUrl, strGroupName, ex);
                // FaultException<ExceptionDetail> carries the original exception's detail and
                // message back to the service client as a fault, and every operation here ends its
                // catch this way.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            } finally {
                SharePointUtils.DisposeWeb(web);
            }
        }  

        #endregion

        #region Roles

        #region Role Definition

        /// <summary>
        /// Removes the role.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="strRoleName">Name of the role.</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RemoveRole(string siteUrl, string strRoleName) {
            SPWeb web = null;
            try {
                LogHelper.WriteInfoLog("Remove role '{0}' from site '{1}'.", strRoleName, siteUrl);
                web = SharePointUtils.OpenWeb(siteUrl);
                // The definition is deleted by name straight through the collection, and this
                // method makes no separate web.Update call.
                web.RoleDefinitions.Delete(strRoleName);
                LogHelper.WriteInfoLog("Removing role: {0}", strRoleName);

            } catch (Exception ex) {
                LogHelper.WriteInfoLog("Failed to remove the permission level. Web: '{0}', Name '{1}' : {2}.", siteUrl, strRoleName, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            } finally {
                SharePointUtils.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Adds a web role.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="strRoleName">Name of the web role.</param>
        /// <param name="strDescription">The description.</param>
        /// <param name="permissionMask">The permission mask.</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddRole(string siteUrl, string strRoleName, string strDescription, int permissionMask) {
            // The signed mask is converted to ulong before forwarding. In an unchecked context a
            // negative int sign-extends, so -1 becomes 0xFFFFFFFFFFFFFFFF, while non-negative
            // values such as 0x21 pass through unchanged.
            AddRoleDef(siteUrl, strRoleName, strDescription, (ulong)permissionMask);
        }

        /// <summary>
        /// Adds the web role definition.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="strRoleName">Name of the web role.</param>
        /// <param name="strDescription">The description.</param>
        /// <param name="permissionMask">The permission mask.</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddRoleDef(string siteUrl, string strRoleName, string strDescription, ulong permissionMask) {
            SPRoleDefinition newRoleDef = null;
            SPWeb web = null;
            try {

                web = SharePointUtils.OpenWeb(siteUrl);

                // An existing definition with this name has its description and base permissions
                // replaced in place. The method then returns after roleDef.Update without calling
                // web.Update, so only the creation path updates the web, and repeated calls act as
                // an upsert keyed by role name.
                if (SharePointUtils.RoleDefinitionExists(web, strRoleName)) {
                    LogHelper.WriteInfoLog("Updating role: '{0}' in site '{1}'", strRoleName, siteUrl);

                    SPRoleDefinition roleDef = web.RoleDefinitions[strRoleName];
                    roleDef.Description = strDescription;
                    // The ulong is cast directly to the SPBasePermissions flags enum, so each set
                    // bit grants the matching permission and the bit pattern is kept as given.
                    roleDef.BasePermissions = (SPBasePermissions)permissionMask;
                    roleDef.Update();
                    LogHelper.WriteInfoLog("Updating SPRoleDEfinition {0}", strRoleName);
                    return;
                }

                LogHelper.WriteInfoLog("Creating new role: '{0}' in site '{1}", strRoleName, siteUrl);
                // The new definition is built detached and becomes part of the web only when it is
                // added to RoleDefinitions.
                newRoleDef = new SPRoleDefinition {
                    Name = strRoleName,
                    Description = strDescription,
                    BasePermissions = (SPBasePermissions)permissionMask
                };
                web.RoleDefinitions.Add(newRoleDef);
                LogHelper.WriteInfoLog("New Role created with base permissions: {0}", strRoleName);
                web.Update();

            } catch (Exception ex) {
                LogHelper.WriteInfoLog("Failed to update the web role definition for '{0}', in '{1}': {2}.", strRoleName, siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            } finally {
                SharePointUtils.DisposeWeb(web);
            }
        }

        #endregion

        /// <summary>
        /// Adds a user to role binging.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="strRoleName">Name of the role.</param>
        /// <param name="strUserName">Name of the user.</param>
        /// <param name="strUserLoginName">Login name of the user.</param>
        /// <param name="strUserEmail">Users email.</param>
        /// <param name="strUserNotes">The user notes.</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddUserToRole(string siteUrl, string strRoleName, 
                                    string strUserName, string strUserLoginName, 
                                    string strUserEmail, string strUserNotes) {
            SPRoleDefinition roleDef = null;
            SPRoleAssignment roleAssg = null;
            SPWeb web = null;
            try {
                web = SharePointUtils.OpenWeb(siteUrl);

                // The role is looked up by name before the assignment is built, so an unknown role
                // name fails before anything is added to the web.
                roleDef = web.RoleDefinitions[strRoleName];
                // The assignment is created from the login name, email, display name and notes,
                // not from an existing SPUser object.
                roleAssg = new SPRoleAssignment(strUserLoginName, strUserEmail, strUserName, strUserNotes);
                // The binding is attached before the assignment is added, so the assignment
                // reaches the web carrying the role; no web.Update call follows.
                roleAssg.RoleDefinitionBindings.Add(roleDef);
                web.RoleAssignments.Add(roleAssg);

            } catch (Exception ex) {
                LogHelper.WriteInfoLog("Failed while adding user to role mapping: '{0}', role: '{1}', user: '{2}': {3}.", siteUrl, strRoleName, strUserName, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            } finally {
                SharePointUtils.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Gets the roles and permissions for the web.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetRolesAndPermissionsForSite(string siteUrl) {
            SPWeb web = null;
            // xmlResult is assigned only on the success path, and every failure leaves through the
            // throw, so the return below always has a value.
            string xmlResult;
            try {
                web = SharePointUtils.OpenWeb(siteUrl);

                // The builder is seeded with "<Roles>", and the XmlTextWriter appends Role
                // elements after it, so the writer never writes a root element itself. With no
                // role definitions, the result is just "<Roles></Roles>".
                StringBuilder stringBuilder = new StringBuilder("<Roles>");
                using (StringWriter stringWriter = new StringWriter(stringBuilder, CultureInfo.InvariantCulture)) {
                    using (XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter)) {
                        // Definitions are read by index, and each Role element gets its attributes
                        // in a fixed order: Id, Name, Description, Hidden, Type, BasePermissions.
                        for (int i = 0; i < web.RoleDefinitions.Count; i++) {
                            xmlWriter.WriteStartElement("Role");
                            xmlWriter.WriteAttributeString("Id", web.RoleDefinitions[i].Id.ToString(CultureInfo.InvariantCulture));
                            xmlWriter.WriteAttributeString("Name", web.RoleDefinitions[i].Name);
                            xmlWriter.WriteAttributeString("Description", web.RoleDefinitions[i].Description);
                            // Hidden and Type use their default ToString, giving "True" or "False"
                            // and the role type's enum member name.
                            xmlWriter.WriteAttributeString("Hidden", web.RoleDefinitions[i].Hidden.ToString());
                            xmlWriter.WriteAttributeString("Type", web.RoleDefinitions[i].Type.ToString());
                            // BasePermissions is a 64-bit flags value. Casting it to decimal and
                            // formatting with the invariant culture writes it as a plain unsigned
                            // number, so a mask of 0x21 becomes "33".
                            xmlWriter.WriteAttributeString("BasePermissions", ((decimal)web.RoleDefinitions[i].BasePermissions).ToString(CultureInfo.InvariantCulture));
                            xmlWriter.WriteEndElement();
                        }
                        // Close finishes the writer's output into the builder before "</Roles>" is
                        // appended after it.
                        xmlWriter.Close();
                    }
                }
                stringBuilder.Append("</Roles>");
                xmlResult = stringBuilder.ToString();

            } catch (Exception ex) {
                LogHelper.WriteInfoLog("Failed while reading web roles and permissions from: '{0}': {1}.", siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            } finally {
                SharePointUtils.DisposeWeb(web);
            }

            return xmlResult;
        }

        #endregion  


        /// <summary>
        /// Gets the web user collection.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetUserCollectionFromSite(string siteUrl) {
            SPWeb web = null;
            string xmlData;
            try {
                web = SharePointUtils.OpenWeb(siteUrl);
                // Unlike the roles listing, the XmlTextWriter writes the root elements itself
                // here. Roots wraps UserCollectionFromSite, which holds one User element per entry
                // in web.SiteUsers.
                StringBuilder stringBuilder = new StringBuilder();
                using (StringWriter stringWriter = new StringWriter(stringBuilder)) {
                    using (XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter)) {

                        xmlWriter.WriteStartElement("Roots");    //root
                        xmlWriter.WriteStartElement("UserCollectionFromSite");
                        foreach (SPUser user in web.SiteUsers) {
                            xmlWriter.WriteStartElement("User");
                            xmlWriter.WriteAttributeString("Id", user.ID.ToString());
                            // When Sid is null or empty, the login name is written in its place,
                            // so accounts without a security identifier still get a Sid value.
                            xmlWriter.WriteAttributeString("Sid", string.IsNullOrEmpty(user.Sid) ? user.LoginName : user.Sid);
                            xmlWriter.WriteAttributeString("Name", user.Name);
                            xmlWriter.WriteAttributeString("LoginName", user.LoginName);
                            xmlWriter.WriteAttributeString("Email", user.Email);
                            xmlWriter.WriteAttributeString("Notes", user.Notes);
                            xmlWriter.WriteAttributeString("IsSiteAdmin", user.IsSiteAdmin.ToString());
                            xmlWriter.WriteAttributeString("IsDomainGroup", user.IsDomainGroup.ToString());
                            xmlWriter.WriteEndElement();
                        }
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndElement();    //root
                        // The string is taken from the builder only after both end elements have
                        // been written, so the returned XML includes the closing tags of
                        // UserCollectionFromSite and Roots.
                        xmlData = stringBuilder.ToString();
                    }
                }
            } catch (Exception ex) {
                LogHelper.WriteInfoLog("Failed while accessing the web collections elements: '{0}': {1}.", siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            } finally {
                SharePointUtils.DisposeWeb(web);
            }
            return xmlData;
        }   


        /// <summary>
        /// Gets the web user properties.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="strUserLoginName">Name of the user login.</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetUserInfo(string siteUrl, string strUserLoginName) {
            SPUser currentUser = null;
            StringBuilder stringBuilder = null;
            string xmlData = null;
            SPWeb web = null;
            try {
                web = SharePointUtils.OpenWeb(siteUrl);

                // The user is found in SiteUsers by login name. The output has the same User
                // attributes as GetUserCollectionFromSite, but User sits directly under Roots, as
                // in <Roots><User Id="..." ... /></Roots>.
                currentUser = web.SiteUsers[strUserLoginName];
                stringBuilder = new StringBuilder();
                using (StringWriter stringWriter = new StringWriter(stringBuilder)) {
                    using (XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter)) {
                        xmlWriter.WriteStartElement("Roots"); //root
                        xmlWriter.WriteStartElement("User");
                        xmlWriter.WriteAttributeString("Id", currentUser.ID.ToString());
                        // The same Sid fallback applies here: an empty Sid is replaced by the
                        // login name.
                        xmlWriter.WriteAttributeString("Sid", string.IsNullOrEmpty(currentUser.Sid) ? currentUser.LoginName : currentUser.Sid);
                        xmlWriter.WriteAttributeString("Name", currentUser.Name);
                        xmlWriter.WriteAttributeString("LoginName", currentUser.LoginName);
                        xmlWriter.WriteAttributeString("Email", currentUser.Email);
                        xmlWriter.WriteAttributeString("Notes", currentUser.Notes);
                        xmlWriter.WriteAttributeString("IsSiteAdmin", currentUser.IsSiteAdmin.ToString());
                        xmlWriter.WriteAttributeString("IsDomainGroup", currentUser.IsDomainGroup.ToString());
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndElement();    //root
                        xmlData = stringBuilder.ToString();
                    }
                }

            } catch (Exception ex) {
                LogHelper.WriteInfoLog("Failed while accessing the web user element: site: '{0}', user login name: {1}. {2}.", siteUrl, strUserLoginName, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            } finally {
                SharePointUtils.DisposeWeb(web);
            }

            return xmlData;
        }

        /// <summary>
        /// Gets the permission level info.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="strRoleName">Name of the role.</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetRoleInfo(string siteUrl, string strRoleName) {
            SPWeb web = null;
            string myRole;
            try {
                web = SharePointUtils.OpenWeb(siteUrl);
                // This reads the web's Roles collection rather than RoleDefinitions. It returns
                // that role's Xml wrapped between TalnelioStrings.OpenRoles and
                // TalnelioStrings.CloseRoles, with no XmlWriter involved.
                myRole = TalnelioStrings.OpenRoles + web.Roles[strRoleName].Xml 
                                + TalnelioStrings.CloseRoles;

            } catch (Exception ex) {
                LogHelper.WriteInfoLog("Failed query a permission level in: '{0}', name '{1}': {2}.", siteUrl, strRoleName, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            } finally {
                SharePointUtils.DisposeWeb(web);
            }

            return myRole;
        }
        #endregion
        
    }
}

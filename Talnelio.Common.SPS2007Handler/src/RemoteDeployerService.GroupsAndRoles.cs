/*
 * Exposes WCF operations that create SharePoint site groups, create, update and delete role
 * definitions, bind users to roles, and return role and user data as XML strings. Every operation
 * follows the same pattern: it opens the web with SharePointHelper.OpenWeb, works on it inside a
 * try block, logs and rethrows any error as FaultException<ExceptionDetail>, and hands the web to
 * SharePointHelper.DisposeWebAndSite in a finally block. The operations keep no state between
 * calls; each one opens and releases its own web. AddRole forwards to AddRoleDef, and AddRoleDef
 * both creates and updates role definitions.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using File = System.IO.File;
using System.Web.ApplicationServices;
using Microsoft.SharePoint.WebPartPages;

namespace Talnelio.Common.SPS2007Handler
{
	/// <summary>
	/// Remote WCF service
	/// </summary>
	public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
	{

        #region Security

        #region Groups

        /// <summary>
        /// Add new groups to SharePoint group collection
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddGroup(string siteUrl, string strGroupName, string strOwnerIdentifier, string strOwnerType, string strDefaultUserLoginName, string strDescription)
        {
            // Declared outside the try block so the finally block can dispose it, even when the
            // failure happens before or during OpenWeb.
            SPWeb web = null;

            try
            {
                LogHelper.LogMessage(Resources.AddingGroup, strGroupName, siteUrl, strOwnerIdentifier, strOwnerType, strDefaultUserLoginName, strDescription);

                web = SharePointHelper.OpenWeb(siteUrl);
                // An existing group with this name ends the call quietly, so no exception is
                // raised and nothing is changed, and calling it again with the same name adds no
                // second group.
                if (SharePointHelper.SiteGroupExists(web, strGroupName))
                {
                    LogHelper.LogMessage(Resources.GroupExists, strGroupName, siteUrl);
                    return;
                }

                /*------------------------------------------------------------------

                    DEFAULT OWNER
                    Ensure the existence of a valid value for the default owner 
                    of the group that you are creating.  If nothing is provided,
                    use the current logged in user.

                    ------------------------------------------------------------------*/
                SPMember groupOwner;
                // With no owner identifier, the owner type is never read, so strOwnerType may then
                // be null.
                if (string.IsNullOrEmpty(strOwnerIdentifier))
                    groupOwner = web.CurrentUser;
                else
                {
                    // The type is compared after invariant lower-casing, so "User", "USER" and
                    // "user" all match the first case.
                    switch (strOwnerType.ToLower(CultureInfo.InvariantCulture))
                    {
                        case "user":
                            groupOwner = web.SiteUsers[strOwnerIdentifier];
                            break;

                        // Both accepted types resolve the owner the same way, by looking up
                        // strOwnerIdentifier in the web's SiteUsers collection.
                        case "domainuser":
                            groupOwner = web.SiteUsers[strOwnerIdentifier];
                            break;

                        // Any other owner type stops group creation before anything is written,
                        // and the outer catch turns this into a fault.
                        default:
                            throw new SPException(SPResource.GetString(Resources.UnexpectedGroupOwnerType, new object[] { "strOwnerType"}));

                    }
                }
                /*------------------------------------------------------------------

                    DEFAULT USER
                    Ensure the existence of a valid value for the default member of
                    the group that you are creating.  If nothing is provided, set 
                    the default user and the group owner to be the same.

                    // ------------------------------------------------------------------*/
                SPUser defaultUser = null;

                // Without a default login name, defaultUser stays null and is passed to
                // SiteGroups.Add as null.
                if (!string.IsNullOrEmpty(strDefaultUserLoginName))
                    // WSS 3.0 does not support adding a Domain Group as the 
                    // default user. Therefore if we are trying to set a domain
                    // group as the default user, we need to use the current logged
                    // in user account to set this property (if they are the same).
                    if (String.Compare(strOwnerType, Resources.DomainUserType, true, CultureInfo.InvariantCulture) == 0
                    && String.Compare(strOwnerIdentifier, strDefaultUserLoginName, true, web.Locale) == 0)
                        defaultUser = (SPUser)groupOwner;
                    else
                        defaultUser = web.SiteUsers[strDefaultUserLoginName];

                // SiteGroups.Add receives the description with HTML tags stripped, while the Notes
                // field below receives the unstripped strDescription.
                var description = TextUtils.StripHtmlTags(strDescription);
                web.SiteGroups.Add(strGroupName, groupOwner, defaultUser, description);
                // Declared outside the inner try so the catch block can report the group ID when
                // the lookup succeeded.
                SPGroup newGroup = null;
                // Failures while storing the description are only logged here, so the group still
                // counts as created and the method goes on to web.Update and its normal return.
                try
                {
                    // The group is read back by name because SiteGroups.Add returns nothing usable
                    // here, and its ID is needed to find the group's row in the site user
                    // information list.
                    newGroup = web.SiteGroups[strGroupName];
                    if (newGroup != null)
                    {
                        // The group's row is read through GetListItemElevated, and its Notes field
                        // gets the raw description.
                        SPListItem groupListItem = SharePointHelper.GetListItemElevated(web.SiteUserInfoList, newGroup.ID);
                        if (groupListItem == null)
                        {
                            LogHelper.LogMessage("Cannot set Group description, cannot open corresponding listitem");
                        }
                        else
                        {
                            // For example, a description of "<b>Editors</b>" gives the group
                            // "Editors" through Add, while "<b>Editors</b>" is written to this
                            // Notes field as it was passed in.
                            groupListItem[SPBuiltInFieldId.Notes] = strDescription;
                            groupListItem.Update();
                        }
                    }
                }
                catch (Exception exception)
                {
                    LogHelper.LogMessage("Cannot set group description. GId: {0}. GName: {1}. Exception: {2}", strGroupName, (newGroup != null) ? (object)newGroup.ID : null, exception);
                }

                LogHelper.LogMessage(Resources.AddedGroup, strGroupName);
                web.Update();
                // Blocks the calling thread for five seconds after web.Update before the operation
                // returns to the client.
                Thread.Sleep(5000);
            }
            catch (Exception ex)
            {
                // Every catch block in this file follows this pattern: it logs the site, the names
                // and the exception, then wraps the exception in ExceptionDetail so the WCF client
                // gets a typed fault carrying the original message.
                LogHelper.LogMessage(Resources.AddGroupFailed, siteUrl, strGroupName, ex);

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }
        #endregion

        #region Roles
        /// <summary>
        /// Deletes a role definition from the web by name.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RemoveRole(string siteUrl, string strRoleName)
        {
            SPWeb web = null;

            try
            {
                LogHelper.LogMessage(Resources.RemoveRole, strRoleName, siteUrl);

                web = SharePointHelper.OpenWeb(siteUrl);

                // eliminate all permissions of this role definition
                web.RoleDefinitions.Delete(strRoleName);

                LogHelper.LogMessage(Resources.RemovedRole, strRoleName);
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage(Resources.RemovedRoleFailed, siteUrl, strRoleName, ex);

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Casting a negative int to ulong sign-extends it: for example -1 becomes
        /// 0xFFFFFFFFFFFFFFFF, so every permission bit is set, while 0x21 stays 0x21.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddRole(string siteUrl, string strRoleName, string strDescription, int permissionMask)
        {
            AddRoleDef(siteUrl, strRoleName, strDescription, (ulong)permissionMask);
        }

        /// <summary>
        /// Creates the role definition when the name is not yet on the web, or otherwise overwrites
        /// the description and permission mask of the existing one; the name itself is never
        /// changed.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddRoleDef(string siteUrl, string strRoleName, string strDescription, ulong permissionMask)
        {
            SPRoleDefinition roleDef = null;
            SPWeb web = null;

            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);

                if (!SharePointHelper.RoleDefinitionExists(web, strRoleName))
                {
                    LogHelper.LogMessage(Resources.AddingRole, strRoleName, siteUrl);

                    roleDef = new SPRoleDefinition();
                    roleDef.Name = strRoleName;
                    roleDef.Description = strDescription;
                    // The 64-bit mask is cast straight to SPBasePermissions, so each bit in
                    // permissionMask maps to one base permission flag.
                    roleDef.BasePermissions = (SPBasePermissions)permissionMask;

                    web.RoleDefinitions.Add(roleDef);

                    LogHelper.LogMessage(Resources.AddedRole, strRoleName);
                    // A new definition is saved by adding it and then calling web.Update.
                    web.Update();
                }
                else
                {
                    LogHelper.LogMessage(Resources.UpdatingRole, strRoleName, siteUrl);

                    // An existing definition is saved by its own Update call, with no web.Update.
                    roleDef = web.RoleDefinitions[strRoleName];
                    roleDef.Description = strDescription;
                    roleDef.BasePermissions = (SPBasePermissions)permissionMask;
                    roleDef.Update();

                    LogHelper.LogMessage(Resources.UpdatedRole, strRoleName);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage(Resources.AddRoleFailed, strRoleName, siteUrl, ex);

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Builds a role assignment for a principal given by login name, email, display name and
        /// notes, and binds it to the named role definition on the web.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddUserToRole(string siteUrl, string strRoleName, string strUserName, string strUserLoginName, string strUserEmail, string strUserNotes)
        {
            SPWeb web = null;

            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);

                // The role definition is looked up before the assignment is built, so an error
                // from this lookup leaves the web unchanged and returns a fault.
                SPRoleDefinition roletype = web.RoleDefinitions[strRoleName];

                SPRoleAssignment roleAssignment = new SPRoleAssignment(strUserLoginName, strUserEmail, strUserName, strUserNotes);

                // The binding has to be added before the assignment goes into web.RoleAssignments,
                // so the assignment is stored together with its role.
                roleAssignment.RoleDefinitionBindings.Add(roletype);

                web.RoleAssignments.Add(roleAssignment);
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage(Resources.AddUserToRoleFailed, siteUrl, strRoleName, strUserName, ex);

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Returns every role definition on the web as one XML string: the opening text from
        /// Resources.XmlTagRoles, one element per definition, then Resources.XmlTagEndRoles.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetRolesAndPermissionsForSite(string siteUrl)
        {
            SPWeb web = null;

            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);

                // The builder is seeded with the opening tag, and the XmlTextWriter then appends
                // the role elements to that same builder through the StringWriter.
                StringBuilder ret = new StringBuilder(Resources.XmlTagRoles);

                StringWriter stringWriter = new StringWriter(ret, CultureInfo.InvariantCulture);
                // Disposing the writer flushes all role elements into the builder; only after that
                // is the closing tag appended.
                using (XmlTextWriter xml = new XmlTextWriter(stringWriter))
                {
                    for (int i = 0; i < web.RoleDefinitions.Count; i++)
                    {
                        xml.WriteStartElement(Resources.XmlTagRole);
                        xml.WriteAttributeString(Resources.XmlAttrId, web.RoleDefinitions[i].Id.ToString(CultureInfo.InvariantCulture));
                        xml.WriteAttributeString(Resources.XmlAttrName, web.RoleDefinitions[i].Name);
                        xml.WriteAttributeString(Resources.XmlAttrDescription, web.RoleDefinitions[i].Description);
                        // Boolean.ToString gives "True" or "False", and the Type enum value is
                        // written by name.
                        xml.WriteAttributeString(Resources.XmlAttrHidden, web.RoleDefinitions[i].Hidden.ToString());
                        xml.WriteAttributeString(Resources.XmlAttrType, web.RoleDefinitions[i].Type.ToString());
                        // The mask is converted through Decimal so the full unsigned 64-bit value
                        // is written in base ten with the invariant culture; for example a mask of
                        // 0x21 is written as "33".
                        xml.WriteAttributeString(Resources.XmlAttrPermissions, new Decimal((ulong)web.RoleDefinitions[i].BasePermissions).ToString(CultureInfo.InvariantCulture));
                        xml.WriteEndElement();
                    }
                };

                ret.Append(Resources.XmlTagEndRoles);

                return ret.ToString();
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage(Resources.GetRolesAndPermissionsFailed, siteUrl, ex);

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Serialises every user in the web's SiteUsers collection as XML, with each user written
        /// as its own element that holds its fields as attributes.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetUserCollectionFromSite(string siteUrl)
        {
            SPWeb web = null;

            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);

                StringBuilder Merger = new StringBuilder();
                StringWriter stringWriter = new StringWriter(Merger);

                using (XmlTextWriter xml = new XmlTextWriter(stringWriter))
                {
                    // The user elements are nested one level below an outer Users element and a
                    // wrapping User element, so the result reads Users, then User, then one User
                    // per site user.
                    xml.WriteStartElement(Resources.XmlTrag2Users); // <Users>
                    xml.WriteStartElement(Resources.XmlTag2User); // <User>

                    foreach (SPUser user in web.SiteUsers)
                    {
                        xml.WriteStartElement(Resources.XmlTag2User); //<User
                        xml.WriteAttributeString(Resources.XmlAttr2Id, user.ID.ToString());
                        // When a user has no Sid, or an empty one, the login name is written in
                        // the sid attribute, so that attribute is always filled.
                        xml.WriteAttributeString(Resources.XmlAttr2Sid, string.IsNullOrEmpty(user.Sid) ? user.LoginName : user.Sid);
                        xml.WriteAttributeString(Resources.XmlAttr2Name, user.Name);
                        xml.WriteAttributeString(Resources.XmlAttr2LoginName, user.LoginName);
                        xml.WriteAttributeString(Resources.XmlAttr2Email, user.Email);
                        xml.WriteAttributeString(Resources.XmlAttr2Notes, user.Notes); //  notes=""
                        // These flags come from Boolean.ToString, so the written values are "True"
                        // or "False".
                        xml.WriteAttributeString(Resources.XmlAttr2SiteAdmin, user.IsSiteAdmin.ToString()); //  siteAdmin="false"
                        xml.WriteAttributeString(Resources.XmlAttr2DGroup, user.IsDomainGroup.ToString()); //  dgroup="false"
                        xml.WriteEndElement(); // </User>
                    }

                    // The two end calls close the wrapping User element and then the outer Users
                    // element, in the reverse order of the two start calls above.
                    xml.WriteEndElement(); // </User>
                    xml.WriteEndElement(); // </Users>
                }
                return Merger.ToString();
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage(Resources.GetUserCollectionFailed, siteUrl, ex);

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Returns the same attribute set as GetUserCollectionFromSite for one user, looked up by
        /// login name and wrapped in an outer User element.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetUserInfo(string siteUrl, string strUserLoginName)
        {
            SPWeb web = null;

            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);

                // If this lookup throws, the error is logged together with the login name and
                // returned to the client as a fault.
                SPUser user = web.SiteUsers[strUserLoginName];

                StringBuilder Merger = new StringBuilder();

                StringWriter stringWriter = new StringWriter(Merger);
                using (XmlTextWriter xml = new XmlTextWriter(stringWriter))
                {
                    xml.WriteStartElement(Resources.XmlTag3User); // <User>
                    // The second start call opens the inner User element that carries the
                    // attributes, and the two end calls below close it and then the outer element.
                    xml.WriteStartElement(Resources.XmlTag3User); //<User
                    xml.WriteAttributeString(Resources.XmlAttr3Id, user.ID.ToString());
                    xml.WriteAttributeString(Resources.XmlAttr3Sid, string.IsNullOrEmpty(user.Sid) ? user.LoginName : user.Sid);
                    xml.WriteAttributeString(Resources.XmlAttr3Name, user.Name);
                    xml.WriteAttributeString(Resources.XmlAttr3LoginName, user.LoginName);
                    xml.WriteAttributeString(Resources.XmlAttr3Email, user.Email);
                    xml.WriteAttributeString(Resources.XmlAttr3Notes, user.Notes); //  notes=""
                    xml.WriteAttributeString(Resources.XmlAttr3SiteAdmin, user.IsSiteAdmin.ToString()); //  siteAdmin="false"
                    xml.WriteAttributeString(Resources.XmlAttr3DGroup, user.IsDomainGroup.ToString()); //  dgroup="false"
                    xml.WriteEndElement(); // </User>
                    xml.WriteEndElement(); // </User>
                }

                return Merger.ToString();
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage(Resources.GetUserInfoFailed, siteUrl, strUserLoginName, ex);

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Returns the Xml of the named entry in web.Roles, placed between the
        /// Resources.XmlTagRoles and Resources.XmlTag4EndRoles strings.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetRoleInfo(string siteUrl, string strRoleName)
        {
            SPWeb web = null;

            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);

                // The result is built by plain string concatenation with no XmlTextWriter, so the
                // role's Xml text goes into the result unchanged.
                return Resources.XmlTagRoles + web.Roles[strRoleName].Xml + Resources.XmlTag4EndRoles;
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage(Resources.GetRoleInfoFailed, siteUrl, strRoleName, ex);

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }
        #endregion
        #endregion
    }
}

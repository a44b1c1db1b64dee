/*
 * Creates SharePoint site groups and role definitions, assigns users to roles, and returns XML
 * descriptions of a site's roles and users. Every operation follows the same pattern: it opens an
 * SPWeb from the given URL through SharePointHelper.OpenWeb and logs what it does. Any exception
 * is turned into a FaultException<ExceptionDetail> for the WCF caller, and the web and its site
 * are disposed in a finally block. No state is kept between calls. AddRole only widens its Int32
 * mask and forwards to AddRoleDef.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Security;
using System.Globalization;
using System.ServiceModel;
using Talnelio.Common;
using Talnelio.Common.SPS2007Handler;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {

        /// <summary>
        /// With ImpersonationOption.Allowed, WCF runs the method as the caller only when the
        /// service's authorization behavior impersonates for all operations; otherwise it runs
        /// under the service identity. Every operation in this class carries the same setting.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddGroup(String siteUrl, String strGroupName, String strOwnerIdentifier, String strOwnerType, String strDefaultUserLoginName, String strDescription)
        {
            // Declared outside the try so the finally block can dispose whatever OpenWeb returned,
            // including after the early return when the group already exists.
            SPWeb web = null;
            try
            {
                LogHelper.LogInfo("AddGroup ({0}) to ({1}) ownerid ({2}) ownertype ({3}) defaultuid ({4}) desc ({5})", strGroupName, siteUrl, strOwnerIdentifier, strOwnerType, strDefaultUserLoginName, strDescription);
                web = SharePointHelper.OpenWeb(siteUrl);
                // An existing group is left untouched, owner and description included, so
                // repeating the call with the same name changes nothing.
                if (SharePointHelper.SiteGroupExists(web, strGroupName))
                {
                    LogHelper.LogInfo("Group ({0}) is already defined in destination ({1})", strGroupName, siteUrl);
                    return;
                }
                SPMember owner;
                // With no owner identifier, the user the web was opened as becomes the owner and
                // strOwnerType is not consulted.
                if (String.IsNullOrEmpty(strOwnerIdentifier))
                {
                    owner = web.CurrentUser;
                }
                else
                {
                    // Lowercasing with the invariant culture makes the match case-insensitive, so
                    // "SPS2007TypeSiteUser" selects the user branch. If strOwnerType is null while
                    // an identifier is given, ToLower throws, and the outer handler returns that
                    // failure as a fault, just as it does for the SPException thrown on an unknown
                    // type.
                    switch (strOwnerType.ToLower(CultureInfo.InvariantCulture))
                    {
                        case "sps2007typesitesgroup":
                            owner = web.SiteGroups[strOwnerIdentifier];
                            break;
                        case "sps2007typesiteuser":
                            owner = web.SiteUsers[strOwnerIdentifier];
                            break;
                        default:
                            throw new SPException(SPResource.GetString("InvalidArgumentValue", "strOwnerType"));
                    }
                }

                SPUser defaultUser = null;
                if (!String.IsNullOrEmpty(strDefaultUserLoginName))
                {
                    if ((String.Compare(strOwnerType, "sps2007typesiteuser", true, CultureInfo.InvariantCulture) == 0) && (String.Compare(strOwnerIdentifier, strDefaultUserLoginName, true, web.Locale) == 0))
                    {
                        // The cast holds because this branch only runs when the owner type named a
                        // site user, whose owner came from SiteUsers.
                        defaultUser = (SPUser)owner;
                    }
                    else
                    {
                        // An empty default login leaves defaultUser null, so the group is created
                        // without a default member.
                        defaultUser = web.SiteUsers[strDefaultUserLoginName];
                    }
                }

                // The group's own description gets the text with HTML tags removed; the unstripped
                // original is written to the Notes field below.
                string strGroupDesc = TextUtils.StripHtmlTags(strDescription);
                SPGroup spgroup;
                web.SiteGroups.Add(strGroupName, owner, defaultUser, strGroupDesc);

                spgroup = null;
                // A separate try keeps a failure while writing the notes from undoing the group
                // creation; such a failure is only logged.
                try
                {
                    spgroup = web.SiteGroups[strGroupName];
                    if (spgroup != null)
                    {
                        // The group's ID is used as the item ID in the site user info list, and
                        // the item is read through the elevated helper.
                        SPListItem oItem = SharePointHelper.GetItemElevated(web.SiteUserInfoList, spgroup.ID);
                        if (oItem != null)
                        {
                            oItem[SPBuiltInFieldId.Notes] = strDescription;
                            oItem.Update();
                        }
                        else
                        {
                            LogHelper.LogInfo("item is null");
                        }
                    }
                }
                catch (Exception xe)
                {
                    // spgroup is still null here if the name lookup itself threw, so the log shows
                    // an empty ID.
                    LogHelper.LogInfo("Adding description for group {0} (ID {1}) to SPUsers list failed {2}", strGroupName, (spgroup != null) ? (object)spgroup.ID : null, xe);
                }

                LogHelper.LogInfo("Group created: {0}", strGroupName);
                // After the web is updated, the method pauses the calling thread for five seconds
                // before returning.
                web.Update();
                Thread.Sleep(5000);
                return;
            }
            catch (Exception e)
            {
                // A failure at any step is logged and rethrown as a FaultException carrying the
                // exception detail and message, so the WCF client sees the original error text.
                LogHelper.LogInfo("Could not create group ({0}) in ({1}): {2}", siteUrl, strGroupName, e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RemoveRole(String siteUrl, String strRoleName)
        {
            SPWeb web = null;
            try
            {
                LogHelper.LogInfo("RemoveRole({0}) from ({1}) ", strRoleName, siteUrl);
                web = SharePointHelper.OpenWeb(siteUrl);
                // The definition is removed by name, and any error from the collection reaches the
                // caller as a fault.
                web.RoleDefinitions.Delete(strRoleName);
                LogHelper.LogInfo("Role ({0}) removed", strRoleName);
                return;
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Could not remove Role ({0}) from ({1}): {2}", siteUrl, strRoleName, e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }


        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddRole(String siteUrl, String strRoleName, String strDescription, Int32 permissionMask)
        {
            // The cast sign-extends in an unchecked context, so a negative mask sets the high
            // bits: -1 becomes 18446744073709551615, with all 64 permission bits set.
            this.AddRoleDef(siteUrl, strRoleName, strDescription, (UInt64)permissionMask);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddRoleDef(String siteUrl, String strRoleName, String strDescription, UInt64 permissionMask)
        {
            SPRoleDefinition roleDefinition = null;
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                // This works as an upsert by name: an existing definition has its description and
                // permissions overwritten, while a missing one is created.
                if (SharePointHelper.RoleDefinitionExists(web, strRoleName))
                {
                    LogHelper.LogInfo("Role ({0}) is already defined in destination ({1})", strRoleName, siteUrl);

                    SPRoleDefinition spRoleDef = web.RoleDefinitions[strRoleName];
                    spRoleDef.Description = strDescription;
                    spRoleDef.BasePermissions = (SPBasePermissions)permissionMask;
                    // Only the definition itself is updated in this branch; the web is not
                    // updated.
                    spRoleDef.Update();

                    LogHelper.LogInfo("Updating role ({0}) completed", strRoleName);
                    return;
                }

                LogHelper.LogInfo("RoleDefinition ({0}) of site ({1}) ", strRoleName, siteUrl);
                // The new definition is filled in completely before it is added, and the web is
                // then updated to store it.
                roleDefinition = new SPRoleDefinition();
                roleDefinition.Name = strRoleName;
                roleDefinition.Description = strDescription;
                roleDefinition.BasePermissions = (SPBasePermissions)permissionMask;
                web.RoleDefinitions.Add(roleDefinition);
                LogHelper.LogInfo("Role ({0}) created", strRoleName);
                web.Update();
                return;
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Could not add role ({0}) to {1}: {2}", strRoleName, siteUrl, e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddUserToRole(String siteUrl, String strRoleName, String strUserName, String strUserLoginName, String strUserEmail, String strUserNotes)
        {
            SPRoleDefinition roleDef;
            SPRoleAssignment assignment;
            SPWeb web = null;

            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                roleDef = web.RoleDefinitions[strRoleName];
                // The assignment is built from the login, email, display name and notes passed in,
                // bound to the named role definition, and added to the web's role assignments.
                assignment = new SPRoleAssignment(strUserLoginName, strUserEmail, strUserName, strUserNotes);
                assignment.RoleDefinitionBindings.Add(roleDef);
                web.RoleAssignments.Add(assignment);
                return;
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Could not add user ({0}) to role ({1}) of site ({2}): {3}", siteUrl, strRoleName, strUserName, e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public String GetRolesAndPermissionsForSite(String siteUrl)
        {
            string rv;
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                // The XML has the shape <Roles><role id name description hidden type
                // basePermissions/>…</Roles>, with one element per role definition in collection
                // order.
                StringBuilder sb = new StringBuilder("");
                using (StringWriter sw = new StringWriter(sb, CultureInfo.InvariantCulture))
                using (XmlTextWriter xw = new XmlTextWriter(sw))
                {
                    xw.WriteStartElement("Roles");
                    for (int i = 0; i < web.RoleDefinitions.Count; i++)
                    {
                        xw.WriteStartElement("role");
                        xw.WriteAttributeString("id", web.RoleDefinitions[i].Id.ToString(CultureInfo.InvariantCulture));
                        xw.WriteAttributeString("name", web.RoleDefinitions[i].Name);
                        xw.WriteAttributeString("description", web.RoleDefinitions[i].Description);
                        // Booleans are written as "True" or "False" and the type as its enum name.
                        xw.WriteAttributeString("hidden", web.RoleDefinitions[i].Hidden.ToString());
                        xw.WriteAttributeString("type", web.RoleDefinitions[i].Type.ToString());
                        // The mask goes through decimal to an invariant string, so the full
                        // unsigned 64-bit value is written as digits; a mask with every bit set
                        // becomes 18446744073709551615.
                        xw.WriteAttributeString("basePermissions", Convert.ToDecimal((UInt64)web.RoleDefinitions[i].BasePermissions).ToString(CultureInfo.InvariantCulture));
                        xw.WriteEndElement();
                    }
                    xw.WriteEndElement();
                    // The writer is closed before the builder is read, so all end tags are in the
                    // text that is returned.
                    xw.Close();
                }
                rv = sb.ToString();
                return rv;
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Could not getRolesAndPermissions for ({0}): {1}", siteUrl, e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public String GetUserCollectionFromSite(String siteUrl)
        {
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                StringBuilder sb = new StringBuilder();
                using (StringWriter sw = new StringWriter(sb))
                using (XmlTextWriter writer = new XmlTextWriter(sw))
                {
                    // The output has the shape <Users><Collection><user …/>…</Collection></Users>,
                    // with one user element per site user.
                    writer.WriteStartElement("Users");
                    writer.WriteStartElement("Collection");
                    foreach (SPUser user in web.SiteUsers)
                    {
                        writer.WriteStartElement("user");
                        writer.WriteAttributeString("id", user.ID.ToString());
                        // When a user has no SID, the login name fills the sid attribute, so the
                        // attribute is never empty for a user that has a login.
                        writer.WriteAttributeString("sid", String.IsNullOrEmpty(user.Sid) ? user.LoginName : user.Sid);
                        writer.WriteAttributeString("name", user.Name);
                        writer.WriteAttributeString("loginName", user.LoginName);
                        writer.WriteAttributeString("email", user.Email);
                        writer.WriteAttributeString("notes", user.Notes);
                        writer.WriteAttributeString("isSiteAdmin", user.IsSiteAdmin.ToString());
                        writer.WriteAttributeString("isDomainGroup", user.IsDomainGroup.ToString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    return sb.ToString();
                }
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Could not get user collection for ({0}): {1}", siteUrl, e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public String GetUserInfo(String siteUrl, String strUserLoginName)
        {
            SPUser user;
            string xml;
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                // The user is looked up by login name, and a failed lookup goes to the catch block
                // and reaches the caller as a fault.
                user = web.SiteUsers[strUserLoginName];
                StringBuilder sb = new StringBuilder();
                using (StringWriter sw = new StringWriter(sb))
                using (XmlTextWriter writer = new XmlTextWriter(sw))
                {
                    // The attributes are the same as in GetUserCollectionFromSite, but the single
                    // user element is wrapped in <UserInfo> instead.
                    writer.WriteStartElement("UserInfo");
                    writer.WriteStartElement("user");
                    writer.WriteAttributeString("id", user.ID.ToString());
                    writer.WriteAttributeString("sid", String.IsNullOrEmpty(user.Sid) ? user.LoginName : user.Sid);
                    writer.WriteAttributeString("name", user.Name);
                    writer.WriteAttributeString("loginName", user.LoginName);
                    writer.WriteAttributeString("email", user.Email);
                    writer.WriteAttributeString("notes", user.Notes);
                    writer.WriteAttributeString("isSiteAdmin", user.IsSiteAdmin.ToString());
                    writer.WriteAttributeString("isDomainGroup", user.IsDomainGroup.ToString());
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    xml = sb.ToString();
                    return xml;
                }
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Could not get properties of user {1} in ({0}): {2}", siteUrl, strUserLoginName, e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public String GetRoleInfo(String siteUrl, String strRoleName)
        {
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                // This reads the web's Roles collection rather than RoleDefinitions and wraps the
                // role's own XML in a <RoleCollection> element.
                return "<RoleCollection>" + web.Roles[strRoleName].Xml + "</RoleCollection>";
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Could not get properties of role {1} in ({0}): {2}", siteUrl, strRoleName, e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }
    }
}

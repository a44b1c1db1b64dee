/*
 * Exposes WCF operations that create, change and read SharePoint groups, role definitions, role
 * assignments and users for the site at a given URL. Each operation opens an SPWeb through
 * SharePointUtils.OpenWebByUrl, does its work, and logs through LogHelper. Any exception is
 * rethrown as a FaultException<ExceptionDetail> carrying the original message, and the web and its
 * site are disposed in a finally block. The read operations build XML strings with an
 * XmlTextWriter over a StringBuilder. AddRole forwards to AddRoleDef, which rewrites a role
 * definition that already has the same name instead of failing. Calls share no state beyond the
 * web each one opens for itself.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Microsoft.SharePoint;
using System.ServiceModel;
using Microsoft.SharePoint.Utilities;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region IRemoteDeployer Members
		/// <summary>
		/// Adds a group.
		/// </summary>
		/// <param name="siteUrl">Site URL.</param>
		/// <param name="strGroupName">Name of the group.</param>
		/// <param name="strOwnerIdentifier">An identifier by which the group's owner is known. This 
		/// can be the login name of a user or a group name.</param>
		/// <param name="strOwnerType">
		/// <see langword="&quot;User&quot;" /> if <paramref name="strOwnerIdentifier" /> is a 
		/// valid user login name or <see langword="&quot;Group&quot;" /> if it is a group name.
		/// </param>
		/// <param name="strDefaultUserLoginName">Login name of the default user.</param>
		/// <param name="strDescription">Group description.</param>
		/// <exception cref="FaultException&lt;ExceptionDetail&gt;">SharePoint's exceptions are wrapped 
		/// by this <see cref="FaultException&lt;ExceptionDetail&gt;" /> and re-thrown.</exception>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddGroup(string siteUrl, string strGroupName, string strOwnerIdentifier,
                string strOwnerType, string strDefaultUserLoginName, string strDescription)
        {
            // Declared outside the try so the finally block can pass it to DisposeWebAndSite even
            // when a later step throws; if OpenWebByUrl itself throws, null is passed.
            SPWeb web = null;
            try
            {
                LogHelper.LogInfo("AddGroup called with strGroupName='{0}', siteUrl='{1}', strOwnerIdentifier='{2}', strOwnerType='{3}', strDefaultUserLoginName='{4}', strDescription='{5}'", new object[] { strGroupName, siteUrl, strOwnerIdentifier, strOwnerType, strDefaultUserLoginName, strDescription });
                web = SharePointUtils.OpenWebByUrl(siteUrl);

                // Get out if the group already exists.
                if (SharePointUtils.SiteGroupExists(web, strGroupName))
                {
                    LogHelper.LogInfo("Did not add the user because it already exists. Name {0} in site {1}", new object[] { strGroupName, siteUrl });
                    // An existing group is left exactly as it is, with its owner, default user and
                    // description unchanged, and the caller receives no fault; the finally block
                    // still disposes the web.
                    return;
                }

                // Get the owner
                SPMember owner;
                // A null or empty owner identifier makes the calling user the owner, and
                // strOwnerType is then ignored.
                if (string.IsNullOrEmpty(strOwnerIdentifier))
                {
                    // Use the current user as the owner.
                    owner = web.CurrentUser;
                }
                else
                {
                    // Lowercasing with the invariant culture lets "User", "USER" and "user" all
                    // match. With a non-empty identifier, a null strOwnerType throws here, and the
                    // outer catch turns that into a fault.
                    switch (strOwnerType.ToLower(CultureInfo.InvariantCulture))
                    {
                        case "user":
                            owner = web.SiteUsers[strOwnerIdentifier];
                            break;
                        case "group":
                            owner = web.SiteGroups[strOwnerIdentifier];
                            break;
                        default:
                            // Any other owner type raises an SPException with a localized
                            // SharePoint resource message, which the outer catch wraps as a fault
                            // like every other failure.
                            throw new SPException(SPResource.GetString("ValidOwnerTypeParam", new object[] { "strOwnerIdentifier" }));
                    }
                }

                // Get the default user
                SPUser defaultUser = null;
                // A null or empty default login leaves defaultUser null, and it is handed to
                // SiteGroups.Add as null.
                if (!string.IsNullOrEmpty(strDefaultUserLoginName))
                {
                    // Reuses the owner object instead of looking the user up a second time when
                    // the default user is the same login as a "user" owner. Both comparisons
                    // ignore case; the type uses the invariant culture and the logins use the
                    // web's locale. Example: type "User", owner "DOMAIN\a", default "domain\A"
                    // gives defaultUser = owner.
                    if (string.Compare(strOwnerType, "user", true, CultureInfo.InvariantCulture) == 0 &&
                        string.Compare(strOwnerIdentifier, strDefaultUserLoginName, true, web.Locale) == 0)
                    {
                        defaultUser = (SPUser)owner;
                    }
                    else
                    {
                        // just get the default user
                        defaultUser = web.SiteUsers[strDefaultUserLoginName];
                    }
                }

                // strip all html tags
                string strCleanDescription = TextUtils.StripHtmlTags(strDescription);

                // Create the group
                web.SiteGroups.Add(strGroupName, owner, defaultUser, strCleanDescription);

                // Failures from here on are only logged. The group already exists at this point,
                // so it is kept and the call still succeeds without the Notes value.
                SPGroup group = null;
                try
                {
                    // Now we know the group was generated, we ought to attach a notes field, for the description
                    group = web.SiteGroups[strGroupName];
                    if (group != null)
                    {
                        // Reads, through GetItemElevated, the row of the site's user information
                        // list whose item ID equals the new group's ID. The raw description is
                        // written to that row's Notes field.
                        SPListItem grouplistitem = SharePointUtils.GetItemElevated(web.SiteUserInfoList, group.ID);
                        if (grouplistitem != null)
                        {
                            grouplistitem[SPBuiltInFieldId.Notes] = strDescription;       // use unclean description, whch is stored in XML
                            grouplistitem.Update();
                        }
                        else
                            LogHelper.LogInfo("Group doesn't exist anyway", new object[0]);
                    }
                }
                catch (Exception exn)
                {
                    // group is null in the log arguments if the failure happened before the group
                    // lookup returned.
                    LogHelper.LogInfo("Failed in trying to update the Group description of the group {0}, ID {1} with '{2}'", new object[] { strGroupName, (group != null) ? (object)group.ID : null, exn });
                }

                LogHelper.LogInfo("Added the Group {0}", new object[] { strGroupName });
                // After the web is updated, the thread pauses for a fixed five seconds. Every
                // successful AddGroup call therefore blocks its caller for at least that long.
                web.Update();
                System.Threading.Thread.Sleep(5000);
            }
            catch (Exception exc)
            {
                LogHelper.LogInfo("Failure in Adding Group siteUrl='{0}' strGroupName='{1}' : {2}", new object[] { siteUrl, strGroupName, exc });
                // ExceptionDetail carries the exception's type, message, stack trace and inner
                // exceptions, so the client receives a typed fault rather than a generic one.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
            }
            finally
            {
                // Runs on success, on the early return for an existing group, and on failure
                // alike.
                SharePointUtils.DisposeWebAndSite(web);
            }
        }


		/// <summary>
		/// Delete the role specified
		/// </summary>
		/// <param name="siteUrl">Site URL.</param>
		/// <param name="strRoleName">Name of the role.</param>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void RemoveRole(string siteUrl, string strRoleName)
		{
			SPWeb spweb = null;
			try
			{
				// The format indices are swapped to match the array order, so siteUrl fills {1}
				// and the role name fills {0}.
				LogHelper.LogInfo("removeRole called with strSiteURL={1}, strRoleName={0}", new object[] { strRoleName, siteUrl });
				spweb = SharePointUtils.OpenWebByUrl(siteUrl);

				spweb.RoleDefinitions.Delete(strRoleName);
				// Written only after Delete returns, so this entry shows the deletion did not
				// throw.
				LogHelper.LogInfo("Terminating the role {0}", new object[] { strRoleName });
			}
			catch (Exception exc)
			{
				LogHelper.LogInfo("Fault [siteUrl={0}, userLoginName={1}] {2}", new object[] { siteUrl, strRoleName, exc });

				throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
			}
			finally
			{
				SharePointUtils.DisposeWebAndSite(spweb);
			}
		}

		/// <summary>
		/// Adds a role.
		/// </summary>
		/// <param name="siteUrl">Site URL.</param>
		/// <param name="strRoleName">Name of the role.</param>
		/// <param name="strDescription">Role description.</param>
		/// <param name="permissionMask">Permission mask.</param>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void AddRole(string siteUrl, string strRoleName, string strDescription, int permissionMask)
		{
			// Casting an int to UInt64 in an unchecked context sign-extends it. For example, -1
			// becomes 18446744073709551615 with all 64 bits set, while non-negative values pass
			// through unchanged. Through this overload, bits 31 to 63 can only be set together, by
			// a negative value.
			this.AddRoleDef(siteUrl, strRoleName, strDescription, (UInt64)permissionMask);
		}

		/// <summary>
		/// Adds a role.
		/// </summary>
		/// <param name="siteUrl">Site URL.</param>
		/// <param name="strRoleName">Name of the role.</param>
		/// <param name="strDescription">Role description.</param>
		/// <param name="permissionMask">Permission mask.</param>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void AddRoleDef(string siteUrl, string strRoleName, string strDescription, UInt64 permissionMask)
		{
			SPRoleDefinition newRole = null;
			SPWeb oweb = null;
			try
			{
				oweb = SharePointUtils.OpenWebByUrl(siteUrl);

				// Acts as an upsert. A role definition with this name gets its description and
				// permissions overwritten and is saved with its own Update. Otherwise a new
				// definition is added and the web is updated. Repeating a call with the same
				// arguments only rewrites the same values.
				if (SharePointUtils.RoleDefinitionExists(oweb, strRoleName))
				{
					LogHelper.LogInfo("Role exists [siteUrl={1}, strRoleName={0}]", new object[] { strRoleName, siteUrl });
					SPRoleDefinition existingRole = oweb.RoleDefinitions[strRoleName];
					existingRole.Description = strDescription;
					// The 64-bit mask is reinterpreted directly as SPBasePermissions flags; the
					// method sets its bits exactly as given and checks none of them.
					existingRole.BasePermissions = (SPBasePermissions)permissionMask;
					existingRole.Update();
					LogHelper.LogInfo("Updated role {0}", new object[] { strRoleName });
				}
				else
				{
					LogHelper.LogInfo("Adding role: [strRoleName={0}, siteUrl={1}]", new object[] { strRoleName, siteUrl });
					newRole = new SPRoleDefinition();
					newRole.Name = strRoleName;
					newRole.Description = strDescription;
					newRole.BasePermissions = (SPBasePermissions)permissionMask;
					oweb.RoleDefinitions.Add(newRole);
					LogHelper.LogInfo("Added role {0}", new object[] { strRoleName });
					oweb.Update();
				}
			}
			catch (Exception exc)
			{
				LogHelper.LogInfo("Fault [siteUrl={1}, strRoleName={0}] {2}", new object[] { strRoleName, siteUrl, exc });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
			}
			finally
			{
				SharePointUtils.DisposeWebAndSite(oweb);
			}
		}

		/// <summary>
		/// Adds a user to role.
		/// </summary>
		/// <param name="siteUrl">Site URL.</param>
		/// <param name="strRoleName">Name of the role.</param>
		/// <param name="strUserName">Name of the user.</param>
		/// <param name="strUserLoginName">Login name of the user.</param>
		/// <param name="strUserEmail">User's email address.</param>
		/// <param name="strUserNotes">User notes.</param>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void AddUserToRole(string siteUrl, string strRoleName, string strUserName, string strUserLoginName, string strUserEmail, string strUserNotes)
		{
			SPRoleDefinition spRole = null;

			SPRoleAssignment spRoleAssignment = null;
			SPWeb oweb = null;
			try
			{
				oweb = SharePointUtils.OpenWebByUrl(siteUrl);

				// The role definition must already exist on this web. It is looked up by name, and
				// the assignment is built from the login, email, display name and notes strings
				// rather than from an SPUser object.
				spRole = oweb.RoleDefinitions[strRoleName];
				spRoleAssignment = new SPRoleAssignment(strUserLoginName, strUserEmail, strUserName, strUserNotes);

				spRoleAssignment.RoleDefinitionBindings.Add(spRole);
				// Adding the assignment to the web's RoleAssignments is the last step; no
				// web.Update call follows.
				oweb.RoleAssignments.Add(spRoleAssignment);
			}
			catch (Exception exc)
			{
				LogHelper.LogInfo("Fault [siteUrl={0}, strRoleName={1}, strUserName={2}] {3}", new object[] { siteUrl, strRoleName, strUserName, exc });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
			}
			finally
			{
				SharePointUtils.DisposeWebAndSite(oweb);
			}
		}

        /// <summary>
		/// Gets the roles and permissions for site.
		/// </summary>
		/// <param name="siteUrl">Site URL.</param>
		/// <returns>An XML string containing role permissions</returns>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public string GetRolesAndPermissionsForSite(string siteUrl)
		{
			SPWeb oweb = null;
			try
			{
				oweb = SharePointUtils.OpenWebByUrl(siteUrl);
				SPRoleDefinitionCollection coll = oweb.RoleDefinitions;
				// The StringBuilder starts with the opening root tag. The writer appends one
				// RoleDefinition element per definition after it, and the closing tag is appended
				// by hand after the writer is closed. With no definitions the result is
				// "<RoleDefinitionCollection></RoleDefinitionCollection>".
				StringBuilder stringBuilder = new StringBuilder("<RoleDefinitionCollection>");
				using (StringWriter stringWriter = new StringWriter(stringBuilder, CultureInfo.InvariantCulture))
				using (XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter))
				{
					for (int count = 0; count < coll.Count; count++)
					{
						xmlTextWriter.WriteStartElement("RoleDefinition");
						xmlTextWriter.WriteAttributeString("ID", coll[count].Id.ToString(CultureInfo.InvariantCulture));
						xmlTextWriter.WriteAttributeString("Name", coll[count].Name);
						xmlTextWriter.WriteAttributeString("Description", coll[count].Description);
						xmlTextWriter.WriteAttributeString("Hidden", coll[count].Hidden.ToString());
						xmlTextWriter.WriteAttributeString("Type", coll[count].Type.ToString());
						
						// The flags are converted to UInt64 and then Decimal and printed with the
						// invariant culture, so the mask is an unsigned decimal string. A mask
						// with every bit set prints as 18446744073709551615, never as a negative
						// number.
						xmlTextWriter.WriteAttributeString("PermissionMask", ((Decimal)((UInt64)coll[count].BasePermissions)).ToString(CultureInfo.InvariantCulture));

						xmlTextWriter.WriteEndElement();
					}
					// Closing flushes everything written so far into stringBuilder before the
					// closing root tag is appended after the using block.
					xmlTextWriter.Close();
				}

				stringBuilder.Append("</RoleDefinitionCollection>");
				return stringBuilder.ToString();
			}
			catch (Exception exc)
			{
				LogHelper.LogInfo("Fault [siteUrl={0}] {1}", new object[] { siteUrl, exc });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
			}
			finally
			{
				SharePointUtils.DisposeWebAndSite(oweb);
			}
		}

		/// <summary>
		/// Gets the user collection.
		/// </summary>
		/// <returns>User collection.</returns>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public string GetUserCollectionFromSite(string siteUrl)
		{
			SPWeb spWeb = null;
			try
			{
				spWeb = SharePointUtils.OpenWebByUrl(siteUrl);

				StringBuilder stringBuilder = new StringBuilder();
				using (StringWriter stringWriter = new StringWriter(stringBuilder))
				using (XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter))
				{
					// Unlike the role export, both wrapper elements here are written by the
					// XmlTextWriter itself, and the StringBuilder starts empty.
					xmlTextWriter.WriteStartElement("SPRefreshExportObjectCollection");
					xmlTextWriter.WriteStartElement("SPUserCollection");
					
					// Walks the users with an explicit enumerator and disposes it in a finally
					// block if it implements IDisposable, the same cleanup a foreach loop would
					// perform.
					IEnumerator enumerator = spWeb.SiteUsers.GetEnumerator();
					try
					{
						while (enumerator.MoveNext())
						{
							SPUser spUser = (SPUser)enumerator.Current;
							xmlTextWriter.WriteStartElement("SPUser");
							xmlTextWriter.WriteAttributeString("ID", spUser.ID.ToString());
							// A user with a null or empty Sid gets the login name in this
							// attribute, so from the Sid attribute alone a consumer cannot tell
							// which of the two it holds.
							xmlTextWriter.WriteAttributeString("Sid", (string.IsNullOrEmpty(spUser.Sid)) ? spUser.LoginName : spUser.Sid);
							xmlTextWriter.WriteAttributeString("Name", spUser.Name);
							xmlTextWriter.WriteAttributeString("LoginName", spUser.LoginName);
							xmlTextWriter.WriteAttributeString("Email", spUser.Email);
							xmlTextWriter.WriteAttributeString("Notes", spUser.Notes);
							xmlTextWriter.WriteAttributeString("IsSiteAdmin", spUser.IsSiteAdmin.ToString());
							xmlTextWriter.WriteAttributeString("IsDomainGroup", spUser.IsDomainGroup.ToString());
							xmlTextWriter.WriteEndElement();
						}
					}
					finally
					{
						IDisposable disposableEnumerator = enumerator as IDisposable;
						if (disposableEnumerator != null)
						{
							disposableEnumerator.Dispose();
						}
					}
					// Both end elements are written by hand because the string is taken inside the
					// using block, before the writer is disposed.
					xmlTextWriter.WriteEndElement();
					xmlTextWriter.WriteEndElement();

					return stringBuilder.ToString();
				}
			}
			catch (Exception exc)
			{
				LogHelper.LogInfo("Fault [siteUrl={0}] {1}", new object[] { siteUrl, exc });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
			}
			finally
			{
				SharePointUtils.DisposeWebAndSite(spWeb);
			}
		}

		/// <summary>
		/// Retrieve XML information about the user
		/// </summary>
		/// <param name="siteUrl">Site URL.</param>
		/// <param name="strUserLoginName">Login name of the user.</param>
		/// <returns></returns>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public string GetUserInfo(string siteUrl, string strUserLoginName)
		{
			SPUser user = null;
			StringBuilder stringBuilder = null;
			string result = null;
			SPWeb spWeb = null;
			try
			{
				spWeb = SharePointUtils.OpenWebByUrl(siteUrl);
				// The user is looked up by login name among the site users; the XML below has the
				// same attributes as one SPUser element from GetUserCollectionFromSite.
				user = spWeb.SiteUsers[strUserLoginName];
				stringBuilder = new StringBuilder();
				using (StringWriter stringWriter = new StringWriter(stringBuilder))
				using (XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter))
				{
					xmlTextWriter.WriteStartElement("SPRefreshExportObjectCollection");
					xmlTextWriter.WriteStartElement("SPUser");
					xmlTextWriter.WriteAttributeString("ID", user.ID.ToString());
					xmlTextWriter.WriteAttributeString("Sid", (string.IsNullOrEmpty(user.Sid)) ? user.LoginName : user.Sid);
					xmlTextWriter.WriteAttributeString("Name", user.Name);
					xmlTextWriter.WriteAttributeString("LoginName", user.LoginName);
					xmlTextWriter.WriteAttributeString("Email", user.Email);
					xmlTextWriter.WriteAttributeString("Notes", user.Notes);
					xmlTextWriter.WriteAttributeString("IsSiteAdmin", user.IsSiteAdmin.ToString());
					xmlTextWriter.WriteAttributeString("IsDomainGroup", user.IsDomainGroup.ToString());
					xmlTextWriter.WriteEndElement();
					xmlTextWriter.WriteEndElement();
					// Stored in result and returned after the finally block, so the web is already
					// disposed when the string reaches the caller.
					result = stringBuilder.ToString();
				}
			}
			catch (Exception exc)
			{
				LogHelper.LogInfo("Fault [siteUrl={0},strUserLoginName={1}]" , new object[] { siteUrl, strUserLoginName, exc});
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
			}
			finally
			{
				SharePointUtils.DisposeWebAndSite(spWeb);
			}
			return result;
		}

		/// <summary>
		/// Retrieve XML information about the role
		/// </summary>
		/// <param name="siteUrl">Site URL.</param>
		/// <param name="strRoleName">Name of the role.</param>
		/// <returns></returns>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public string GetRoleInfo(string siteUrl, string strRoleName)
		{
			SPWeb spWeb = null;
			try
			{
				spWeb = SharePointUtils.OpenWebByUrl(siteUrl);
				// Reads the web's Roles collection, not RoleDefinitions like the other role
				// methods. It wraps that role's own Xml in the same
				// SPRefreshExportObjectCollection root used by the user exports.
				return "<SPRefreshExportObjectCollection>" + spWeb.Roles[strRoleName].Xml + "</SPRefreshExportObjectCollection>";
			}
			catch (Exception exc)
			{
				LogHelper.LogInfo("Fault [siteUrl={0},strUserLoginName={1}] {2}", new object[] { siteUrl, strRoleName, exc });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(exc), exc.Message);
			}
			finally
			{
				SharePointUtils.DisposeWebAndSite(spWeb);
			}
		}
        #endregion

    }
}

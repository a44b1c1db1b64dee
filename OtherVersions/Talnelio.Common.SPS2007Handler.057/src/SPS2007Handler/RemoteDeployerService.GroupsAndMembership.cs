/*
 * Exposes SharePoint role and group membership as WCF operations on a partial service class. Most
 * methods open an SPWeb from a URL with SharePointUtils.OpenWebByUrl, read or change roles or
 * groups on it, and release it in a finally block. Read operations return XML strings, either
 * built attribute by attribute with an XmlTextWriter or taken from a SharePoint collection's own
 * Xml property and placed between two fixed StringTable strings. Write operations parse an XML
 * document of user nodes and hand each user to per-user helpers such as AddUserToRole or
 * AddUserToSiteGroup. Every method logs a failure and rethrows it as a
 * FaultException<ExceptionDetail> carrying the original message.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Caching;
using System.Web.Configuration;
using System.Web.Security;
using System.Xml;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.Office.DocumentManagement.DocumentSets;
using System.ServiceModel;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, Talnelio.Common.IRedirectorServiceProxy, System.IDisposable
    {
        #region Role utils functions

        /// <summary>
        /// Builds an XML list of the users in one role on the web. Impersonation is allowed for
        /// this operation but not required by it.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetUserCollectionFromRole(string siteUrl, string strRoleName)
        {
            // Declared before the try so the finally block can reach it; it is still null if
            // opening the web threw.
            SPWeb myWeb = null;
            try
            {
                myWeb = SharePointUtils.OpenWebByUrl(siteUrl);

                // The StringWriter writes into this builder, so strXML holds the text the
                // XmlTextWriter has produced.
                StringBuilder strXML = new StringBuilder();

                using (StringWriter stringWriter = new StringWriter(strXML))
                {
                    using (XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter as TextWriter))
                    {
                        // Two nested elements wrap the user entries; the two WriteEndElement calls
                        // after the loop close them in reverse order.
                        xmlWriter.WriteStartElement(StringTable.GetString(53763));
                        xmlWriter.WriteStartElement(StringTable.GetString(26561));
                        // The role is looked up by name, and each of its users becomes one child
                        // element carrying eight attributes.
                        foreach (SPUser spUser in myWeb.Roles[strRoleName].Users)
                        {
                            xmlWriter.WriteStartElement(StringTable.GetString(54021));
                            xmlWriter.WriteAttributeString(StringTable.GetString(31153), spUser.ID.ToString());
                            // When Sid is null or empty, LoginName is written in its place, so
                            // this attribute still identifies the user.
                            xmlWriter.WriteAttributeString(StringTable.GetString(54016), String.IsNullOrEmpty(spUser.Sid) ? spUser.LoginName : spUser.Sid);
                            xmlWriter.WriteAttributeString(StringTable.GetString(27289), spUser.Name);
                            xmlWriter.WriteAttributeString(StringTable.GetString(54102), spUser.LoginName);
                            xmlWriter.WriteAttributeString(StringTable.GetString(54028), spUser.Email);
                            xmlWriter.WriteAttributeString(StringTable.GetString(54124), spUser.Notes);
                            // Booleans are written with Boolean.ToString, giving "True" or
                            // "False".
                            xmlWriter.WriteAttributeString(StringTable.GetString(54136), spUser.IsSiteAdmin.ToString());
                            xmlWriter.WriteAttributeString(StringTable.GetString(54134), spUser.IsDomainGroup.ToString());
                            xmlWriter.WriteEndElement();
                        }
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndElement();

                        string xml = strXML.ToString();

                        return xml;
                    }
                }
            }
            catch (Exception ex)
            {
                // The log entry records the site and role, and the exception is wrapped so the WCF
                // caller gets a typed fault with the original message.
                LogHelper.LogInfo(StringTable.GetString(53881), siteUrl, strRoleName, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // Runs on success and on failure, releasing the web and its site after each call.
                SharePointUtils.DisposeWebAndSite(myWeb);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetGroupCollectionFromRole(string siteUrl, string strRoleName)
        {
            SPWeb myWeb = null;
            try
            {
                myWeb = SharePointUtils.OpenWebByUrl(siteUrl);
                // Returns the role's group collection Xml as SharePoint produces it, with no
                // parsing, between two fixed strings.
                return StringTable.GetString(53664) + myWeb.Roles[strRoleName].Groups.Xml + StringTable.GetString(53635);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.GetString(53733), siteUrl, strRoleName, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(myWeb);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetGroupInfo(string siteUrl, string strGroupName)
        {
            SPWeb myWeb = null;
            try
            {
                myWeb = SharePointUtils.OpenWebByUrl(siteUrl);
                // Looks up the group by name among the site collection's groups.
                SPGroup group = myWeb.SiteGroups[strGroupName];

                if (group != null)
                {
                    // Reads the group's entry in the site user information list by group ID
                    // through an elevated read. Its Notes value is copied into the group's
                    // Description only on this in-memory object; no Update is called, so nothing
                    // is saved back.
                    SPListItem groupUserInfo = SharePointUtils.GetItemElevated(myWeb.SiteUserInfoList, group.ID);
                    if (groupUserInfo != null)
                    {
                        // When the Notes field is null, the Description keeps whatever SharePoint
                        // returned.
                        var element = groupUserInfo[SPBuiltInFieldId.Notes];
                        if (element != null)
                        {
                            group.Description = element.ToString();
                        }
                    }
                }
                return StringTable.GetString(53547) + group.Xml + StringTable.GetString(53532);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.GetString(53516), siteUrl, strGroupName, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(myWeb);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetUserCollectionFromGroup(string siteUrl, string strGroupName)
        {
            // Logs the group name before the web is opened, so the request is recorded even if
            // opening fails.
            LogHelper.LogInfo(StringTable.GetString(53569), strGroupName);

            SPWeb myWeb = null;
            try
            {
                myWeb = SharePointUtils.OpenWebByUrl(siteUrl);

                // Stays empty and is returned as is when no group of that name exists.
                string usernames = String.Empty;
                // The one-name array makes GetCollection serve as an existence test; a count of
                // zero skips all XML building.
                if (myWeb.SiteGroups.GetCollection(new string[1] { strGroupName }).Count > 0)
                {
                    StringBuilder strXML = new StringBuilder();

                    using (StringWriter stringWriter = new StringWriter(strXML))
                    {
                        using (XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter as TextWriter))
                        {
                            // Same layout and attribute names as GetUserCollectionFromRole, except
                            // for the outer element name.
                            xmlWriter.WriteStartElement(StringTable.GetString(53416));
                            xmlWriter.WriteStartElement(StringTable.GetString(26561));
                            foreach (SPUser spUser in myWeb.SiteGroups[strGroupName].Users)
                            {
                                xmlWriter.WriteStartElement(StringTable.GetString(54021));
                                xmlWriter.WriteAttributeString(StringTable.GetString(31153), spUser.ID.ToString());
                                xmlWriter.WriteAttributeString(StringTable.GetString(54016), String.IsNullOrEmpty(spUser.Sid) ? spUser.LoginName : spUser.Sid);
                                xmlWriter.WriteAttributeString(StringTable.GetString(27289), spUser.Name);
                                xmlWriter.WriteAttributeString(StringTable.GetString(54102), spUser.LoginName);
                                xmlWriter.WriteAttributeString(StringTable.GetString(54028), spUser.Email);
                                xmlWriter.WriteAttributeString(StringTable.GetString(54124), spUser.Notes);
                                xmlWriter.WriteAttributeString(StringTable.GetString(54136), spUser.IsSiteAdmin.ToString());
                                xmlWriter.WriteAttributeString(StringTable.GetString(54134), spUser.IsDomainGroup.ToString());
                                xmlWriter.WriteEndElement();
                            }
                            xmlWriter.WriteEndElement();
                            xmlWriter.WriteEndElement();
                            // Logs the number of users written, at warning level, together with
                            // the group name.
                            LogHelper.LogAtLevel(LogLevel.Warning, StringTable.GetString(53389), myWeb.SiteGroups[strGroupName].Users.Count, strGroupName);
                            usernames = strXML.ToString();
                        }
                    }
                }

                return usernames;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.GetString(53484), siteUrl, strGroupName, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(myWeb);
            }
        }

        #endregion

        #region Group utils functions

        /// <summary>
        /// Returns the web's role collection Xml between two fixed strings.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetRoleCollectionFromWeb(string siteUrl)
        {
            SPWeb myWeb = null;
            try
            {
                myWeb = SharePointUtils.OpenWebByUrl(siteUrl);

                return StringTable.GetString(53265) + myWeb.Roles.Xml + StringTable.GetString(53366);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.GetString(53354), siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(myWeb);
            }
        }

        /// <summary>
        /// Reads SiteGroups, which spans the whole site collection.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetGroupCollectionFromSite(string siteUrl)
        {
            SPWeb myWeb = null;
            try
            {
                myWeb = SharePointUtils.OpenWebByUrl(siteUrl);

                return StringTable.GetString(55203) + myWeb.SiteGroups.Xml + StringTable.GetString(55174);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.GetString(55288), siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(myWeb);
            }
        }

        /// <summary>
        /// Differs from GetGroupCollectionFromSite only in reading myWeb.Groups instead of
        /// SiteGroups and in its wrapper strings.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetGroupCollectionFromWeb(string siteUrl)
        {
            SPWeb myWeb = null;
            try
            {
                myWeb = SharePointUtils.OpenWebByUrl(siteUrl);

                return StringTable.GetString(55240) + myWeb.Groups.Xml + StringTable.GetString(55084);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.GetString(55055), siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(myWeb);
            }
        }

        #endregion

        #region SPWeb role utils

        /// <summary>
        /// Opens no web itself. It passes siteUrl with each user to AddUserToRole, which works from
        /// the URL.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddUserCollectionToRole(string siteUrl, string roleName, string usersInfoXml)
        {
            try
            {
                XmlDocument xd = new XmlDocument();
                // With no resolver, the parser does not fetch external DTDs or entities named in
                // the input.
                xd.XmlResolver = null;
                xd.LoadXml(usersInfoXml);

                // Each selected node must carry the four attributes read below. A missing one
                // makes Attributes[...] null and .Value throws, which ends the loop with a fault;
                // users handled before it are not rolled back here.
                foreach (XmlNode user in xd.DocumentElement.SelectNodes(StringTable.GetString(55120)))
                {
                    string userDisplayName = user.Attributes[StringTable.GetString(27289)].Value;
                    string userLoginName = user.Attributes[StringTable.GetString(54102)].Value;
                    string email = user.Attributes[StringTable.GetString(54028)].Value;
                    string userNotes = user.Attributes[StringTable.GetString(54124)].Value;

                    // Reads the same attribute names that GetUserCollectionFromRole writes for
                    // display name, login, email and notes, so that output can be fed back here.
                    AddUserToRole(siteUrl, roleName, userDisplayName, userLoginName, email, userNotes);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.GetString(55129), roleName, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Opens the web once and shares it with RemoveUserFromRole for every listed user; only the
        /// login attribute is read.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RemoveUserCollectionFromRole(string siteUrl, string roleName, string userLoginNamesXml)
        {
            SPWeb myWeb = null;
            try
            {
                myWeb = SharePointUtils.OpenWebByUrl(siteUrl);

                XmlDocument xd = new XmlDocument();
                xd.XmlResolver = null;
                xd.LoadXml(userLoginNamesXml);

                foreach (XmlNode user in xd.DocumentElement.SelectNodes(StringTable.GetString(55120)))
                {
                    string userLoginName = user.Attributes[StringTable.GetString(54102)].Value;
                    // No per-user catch here, so the first failure stops the remaining removals
                    // and becomes a fault.
                    RemoveUserFromRole(myWeb, roleName, userLoginName);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.GetString(54956), roleName, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(myWeb);
            }
        }

        /// <summary>
        /// Grants a role on the web to an existing site collection group.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddGroupToRole(string siteUrl, string roleName, string groupName)
        {
            SPWeb myWeb = null;
            try
            {
                myWeb = SharePointUtils.OpenWebByUrl(siteUrl);

                SPGroup usersGroup = myWeb.SiteGroups[groupName];

                // Gives an explicit message naming the group when no group of that name exists,
                // before the role is touched.
                if (usersGroup == null)
                {
                    throw new NullReferenceException(String.Format(StringTable.GetString(55037), groupName));
                }

                // AddGroup is followed by Update on the role named roleName, which is looked up
                // again by name for each call.
                myWeb.Roles[roleName].AddGroup(usersGroup);
                myWeb.Roles[roleName].Update();
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.GetString(54980), groupName, roleName, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(myWeb);
            }
        }

        /// <summary>
        /// Mirrors AddGroupToRole, reusing the same not-found message and calling RemoveGroup
        /// before Update.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RemoveGroupFromRole(string siteUrl, string roleName, string groupName)
        {
            SPWeb myWeb = null;
            try
            {
                myWeb = SharePointUtils.OpenWebByUrl(siteUrl);
                SPGroup usersGroup = myWeb.SiteGroups[groupName];

                if (usersGroup == null)
                {
                    throw new NullReferenceException(String.Format(StringTable.GetString(55037), groupName));
                }

                myWeb.Roles[roleName].RemoveGroup(usersGroup);
                myWeb.Roles[roleName].Update();
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.GetString(54828), groupName, roleName, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(myWeb);
            }
        }

        #endregion

        #region SPWeb group utils

        /// <summary>
        /// Adds each listed user to a site collection group through one shared web, then updates
        /// the web once.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddUserCollectionToGroup(string siteUrl, string groupName, string usersInfoXml)
        {
            SPWeb myWeb = null;
            // Logged before the try, so the request is recorded even when opening the web fails.
            LogHelper.LogInfo(StringTable.GetString(54911), groupName, siteUrl);
            try
            {
                myWeb = SharePointUtils.OpenWebByUrl(siteUrl);

                XmlDocument xd = new XmlDocument();
                xd.XmlResolver = null;
                xd.LoadXml(usersInfoXml);

                foreach (XmlNode user in xd.DocumentElement.SelectNodes(StringTable.GetString(55120)))
                {
                    string userDisplayName = user.Attributes[StringTable.GetString(27289)].Value;
                    string userLoginName = user.Attributes[StringTable.GetString(54102)].Value;
                    string email = user.Attributes[StringTable.GetString(54028)].Value;
                    string userNotes = user.Attributes[StringTable.GetString(54124)].Value;

                    // The login name goes through ResolveLookupPath before logging and adding;
                    // AddUserCollectionToRole does not do this.
                    userLoginName = SharePointUtils.ResolveLookupPath(userLoginName);
                    LogHelper.LogInfo(StringTable.GetString(54861), userDisplayName, userLoginName, email, groupName);

                    // A failure for one user is logged and the loop moves on to the next user. A
                    // missing attribute on the lines above is outside this try and still ends the
                    // whole call.
                    try
                    {
                        AddUserToSiteGroup(myWeb, groupName, userDisplayName, userLoginName, email, userNotes);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogInfo(StringTable.GetString(54774), userDisplayName, groupName, ex);
                    }
                }

                // Called once after all users rather than once per user.
                myWeb.Update();
                // Reads the group again to log its member count after the additions.
                LogHelper.LogInfo(StringTable.GetString(54750), groupName, myWeb.SiteGroups[groupName].Users.Count);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.GetString(54568), groupName, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(myWeb);
            }
        }

        /// <summary>
        /// Removes each listed user from a site collection group, using the login attribute only,
        /// so input written for AddUserCollectionToGroup also works here.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RemoveUserCollectionFromGroup(string siteUrl, string groupName, string usersInfoXml)
        {
            SPWeb myWeb = null;
            try
            {
                myWeb = SharePointUtils.OpenWebByUrl(siteUrl);
                // This count and the one logged after the loop give a before and after record. For
                // example, 12 then 9 when three listed users were members and were removed.
                LogHelper.LogAtLevel(LogLevel.Warning, StringTable.GetString(54650), groupName, myWeb.SiteGroups[groupName].Users.Count);

                XmlDocument xd = new XmlDocument();
                xd.XmlResolver = null;
                xd.LoadXml(usersInfoXml);

                foreach (XmlNode user in xd.DocumentElement.SelectNodes(StringTable.GetString(55120)))
                {
                    string userLoginName = user.Attributes[StringTable.GetString(54102)].Value;
                    // A failed removal is logged and skipped, so the rest of the list is still
                    // processed.
                    try
                    {
                        RemoveUserFromSiteGroup(myWeb, groupName, userLoginName);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogInfo(StringTable.GetString(54445), userLoginName, groupName, ex);
                    }
                }

                // The after count is logged whether or not any removals failed.
                LogHelper.LogAtLevel(LogLevel.Warning, StringTable.GetString(54512), myWeb.SiteGroups[groupName].Users.Count);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.GetString(54469), groupName, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(myWeb);
            }
        }

        #endregion

        #region SPList Operations

        /// <summary>
        /// Compares itemType without regard to case against two StringTable values. The first value
        /// breaks inheritance on the list given by listId, and the second on the web, where listId
        /// is not used. Both pass true as the last argument. Any other itemType does nothing and
        /// returns normally.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void BreakInheritance(string siteUrl, Guid listId, string itemType)
        {
            try
            {
                if (String.Compare(itemType, StringTable.GetString(54290), true) == 0)
                {
                    BreakListRoleInheritance(siteUrl, listId, true);
                }
                else if (String.Compare(itemType, StringTable.GetString(54301), true) == 0)
                {
                    BreakSiteRoleInheritance(siteUrl, true);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.GetString(54297), siteUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        #endregion
    }
}

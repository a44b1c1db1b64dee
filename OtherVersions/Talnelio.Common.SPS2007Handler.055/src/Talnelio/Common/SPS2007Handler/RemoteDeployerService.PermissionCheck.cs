/*
 * Runs a read-only diagnostic of the Windows identity the service thread runs under and of the
 * local SharePoint farm, and gathers the findings into one CheckPermissionResult. The stages run
 * in a fixed order: local group membership, the administration web application's version and
 * database, the groups of the root web of its first site collection, its application pool, the
 * configuration database, and each content web application's user policy for that identity. Each
 * stage has its own try/catch, so a failure in one still lets the later stages run. Some catches
 * clear Success while others only record a message. Two SetListItemProperties overloads forward to
 * fuller overloads with fixed flag values.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml;
using System.Xml.Serialization;
using System.ServiceModel.Channels;
using System.Security.Principal;
using System.Reflection;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Administration.Claims;
using Talnelio.Common;
using System.ServiceModel.Description;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {

        /// <summary>
        /// Reports problems in the returned result instead of throwing: any exception raised inside
        /// the main try ends up as an entry. Impersonation is allowed, not required, so the
        /// identity checked is whatever the thread runs as when the call arrives.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public CheckPermissionResult CheckPermissions()
        {
            CheckPermissionResult crr;

            CheckPermissionResult result = new CheckPermissionResult();
            // Success starts true; each failed check below clears it.
            result.Success = true;

            // crr and result refer to the same object; everything below writes through crr, and
            // both return statements hand back this instance.
            crr = result;

            try
            {
                LogHelper.LogPermissionResult(crr, "Effective user info in web service:", new object[0]);


                // This name is used twice: as the user in the group lookups, and as the value
                // compared with each web application policy's UserName further down.
                string identity = WindowsIdentity.GetCurrent().Name;

                LogHelper.LogPermissionResult(crr, "  User = {0}", new object[] { identity });

                try
                {
                    UserManager userManagerObj = new UserManager();
                    // Only a missing Administrators membership is worded as a WARNING; missing
                    // Users or Performance Log Users membership is only INFORMATION. None of the
                    // three outcomes changes Success.
                    if (userManagerObj.FindUserInGroup(identity, "Administrators") == true)
                    {
                        LogHelper.LogPermissionResult(crr, "  {0} belongs to the Administrators group — OK", new object[] { identity });
                    }
                    else
                    {
                        LogHelper.LogPermissionResult(crr, "  {0} does not belong to the Administrators group — WARNING. You might experience 0x80070005 errors.", new object[] { identity });
                    }
                    if (userManagerObj.FindUserInGroup(identity, @"Users") == true)
                    {
                        LogHelper.LogPermissionResult(crr, "  {0} belongs to the Users group — OK", new object[] { identity });
                    }
                    else
                    {
                        LogHelper.LogPermissionResult(crr, "  {0} does not belong to the Users group — INFORMATION", new object[] { identity });
                    }
                    if (userManagerObj.FindUserInGroup(identity, @"Performance Log Users") == true)
                    {
                        LogHelper.LogPermissionResult(crr, "  {0} belongs to the Performance Log Users group — OK", new object[] { identity });

                    }
                    else
                    {
                        LogHelper.LogPermissionResult(crr, "  {0} does not belong to the Performance Log Users group — INFORMATION", new object[] { identity });
                    }

                }
                catch (Exception ex)
                {
                    // A failure in the group lookups is only logged; Success keeps its value and
                    // the farm checks below still run.
                    LogHelper.LogPermissionResult(crr, "  Error checking groups for user. Exception: {0}", new object[] { ex });
                }

                // Read outside the inner try blocks, so an exception here goes straight to the
                // outermost catch, which ends the method early with Success false.
                SPAdministrationWebApplication localWebApp = SPAdministrationWebApplication.Local;

                try
                {
                    if (localWebApp == null)
                    {
                        // Throwing turns a null administration web application into the catch
                        // below, which sets Success false and adds an Error entry; the site and
                        // group checks are skipped.
                        throw new NullReferenceException("SharePoint administration web application was null.");
                    }

                    //We show some information about the local farm
                    LogHelper.LogPermissionResult(crr, "SharePoint products version: {0}", new object[] { localWebApp.Version });
                    try
                    {
                        string methodName;
                        // Major build 14, 15 or 16 selects the Sp14 field name; every other value,
                        // lower or higher, falls to the Sp12 name. The variable holds a field
                        // name, not a method name.
                        switch (SPFarm.Local.BuildVersion.Major)
                        {
                            case 14:
                            case 15:
                            case 16:
                                methodName = "Sp14DatabaseFieldName";
                                break;

                            default:
                                methodName = "Sp12DatabaseFieldName";
                                break;
                        }

                        // Reads a non-public instance field declared two base types above the
                        // runtime type of ApplicationPools and casts it to SPDatabase. If the
                        // field is missing, GetField returns null and GetValue throws; the catch
                        // below absorbs that. A value that isn't an SPDatabase becomes null and
                        // nothing is logged.
                        SPDatabase db = localWebApp.WebService.ApplicationPools.GetType().BaseType.BaseType.GetField(methodName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(localWebApp.WebService.ApplicationPools) as SPDatabase;

                        if (db != null)
                        {
                            LogHelper.LogPermissionResult(crr, "SharePoint database:\n {0}", new object[] { db.DatabaseConnectionString });
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only logged: a failure to read the database leaves Success unchanged and
                        // the site check still runs.
                        LogHelper.LogPermissionResult(crr, "Exception in CheckPermissions.  Information was: {0}", new object[] { ex });
                    }

                    // Takes only the first site collection of the administration web application.
                    // Both using blocks dispose the SPSite and its root SPWeb when the check ends.
                    using (SPSite site = localWebApp.Sites[0])
                    {
                        LogHelper.LogPermissionResult(crr, "Checking site {0}", new object[] { site.Url });
                        LogHelper.LogPermissionResult(crr, "  Checking rango groups for that site.", new object[0]);
                        using (SPWeb rootWebObj = site.RootWeb)
                        {
                            try
                            {
                                foreach (SPGroup groupObj in rootWebObj.Groups)
                                {
                                    LogHelper.LogPermissionResult(crr, "    Group {0}", new object[] { groupObj.Name });
                                    // The users' XML is passed as the message itself with no
                                    // arguments.
                                    LogHelper.LogPermissionResult(crr, groupObj.Users.Xml, new object[0]);
                                }
                            }
                            catch (Exception ex)
                            {
                                // The full exception goes only to the info log, while the result
                                // gets a shorter Warning that points there. Success is not cleared
                                // for this failure.
                                LogHelper.WriteInfoLog("CheckPermissions: Error getting groups for site {0}. Exception: {1}", new object[] { site.Url, ex });
                                crr.AddEntry(LogEntryType.Warning, "  WARNING: error getting groups for site {0}. See logs for details.", new object[] { site.Url });
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Reached by a null administration web application, by a failure to open the
                    // first site or its root web, or by any other error in this block that the
                    // inner catches don't handle.
                    crr.Success = false;
                    crr.AddEntry(LogEntryType.Error, "Could not get root web for site at. Exception:{0}.", new object[] { ex });
                }

                //We show some information about the local farm
                try
                {
                    // Needed because the earlier null throw was caught. Here a null web
                    // application skips the block without adding any entry.
                    if (localWebApp != null)
                    {

                        SPApplicationPool appPool = localWebApp.ApplicationPool;


                        string appPoolVersion = "Web Web Services\nApplication Pool\n";

                        // Each property is appended directly after the previous one with no
                        // separator; only the header carries line breaks. The finished text is
                        // logged as a single entry.
                        appPoolVersion = appPoolVersion + String.Format(@"Name: {0}", appPool.Name);
                        appPoolVersion = appPoolVersion + String.Format(@"Security Id: {0}", appPool.CurrentIdentityType);
                        appPoolVersion = appPoolVersion + String.Format(@"Configurable Identity {0}", appPool.Username);

                        //Using the Credential Deployment
                        appPoolVersion = appPoolVersion + String.Format(@"Using the Credential Deployment: {0}", appPool.IsCredentialDeploymentEnabled);
                        appPoolVersion = appPoolVersion + String.Format("Using the Credential Update: {0}", appPool.IsCredentialUpdateEnabled);

                        //SP Version
                        appPoolVersion = appPoolVersion + String.Format(@"Version: {0}", appPool.Version);


                        LogHelper.LogPermissionResult(crr, appPoolVersion, new object[0]);

                    }

                }
                catch (Exception ex)
                {
                    // Any failure reading the application pool, including a null ApplicationPool,
                    // clears Success but is recorded at Warning level.
                    crr.Success = false;
                    crr.AddEntry(LogEntryType.Warning, "Error Configurable identity. Exception:{0}.", new object[] { ex });
                }

                try
                {
                    // The using block disposes the SPGlobalAdmin after the configuration database
                    // properties have been read.
                    using (SPGlobalAdmin spGlobalAdminObj = new SPGlobalAdmin())
                    {

                        SPConfigDatabase configDatabaseObj = spGlobalAdminObj.ConfigDatabase;

                        String configDatabasestr = "";

                        configDatabasestr = configDatabasestr + String.Format(@"Name: {0}", configDatabaseObj.Name);
                        configDatabasestr = configDatabasestr + String.Format(@"Server: {0}", configDatabaseObj.Server);
                        configDatabasestr = configDatabasestr + String.Format(@"Security Proprterties: User Name:  {0}", configDatabaseObj.UserName);
                        configDatabasestr = configDatabasestr + String.Format(@"WindowsAuthentication: {0}", configDatabaseObj.WindowsAuthentication);

                        //SP Version
                        configDatabasestr = configDatabasestr + String.Format(@"Version: {0}", configDatabaseObj.Version);
                        LogHelper.LogPermissionResult(crr, configDatabasestr, new object[0]);

                    }
                }
                catch (Exception ex)
                {
                    crr.Success = false;
                    // Unlike the other failing stages, this one records the error through
                    // LogPermissionResult rather than AddEntry, yet it still clears Success.
                    LogHelper.LogPermissionResult(crr, "Error reading Config Database Info.  Exception:{0}.", new object[] { ex });
                }


                //We show some information about the local farm
                try
                {
                    SPWebApplicationCollection contentWCollection = SPWebService.ContentService.WebApplications;

                    if (contentWCollection == null)
                    {
                        // Adds an Error entry and then throws. The catch below adds a second,
                        // Warning entry and clears Success, so a null collection yields two
                        // entries and no policy checks.
                        crr.AddEntry(LogEntryType.Error, "SharePoint content service was null. Could not obtain WebApplications.", new object[0]); throw new NullReferenceException("SharePoint content service was null. Could not obtain WebApplications");
                    }

                    LogHelper.LogPermissionResult(crr, "Web applications collection OK", new object[0]);

                    // An empty collection is only reported; the loop then runs zero times and
                    // Success is unchanged.
                    if (contentWCollection.Count <= 0)
                    {
                        LogHelper.LogPermissionResult(crr, "No web applications exist in the localfarm", new object[0]);
                    }

                    foreach (SPWebApplication webAppObj in contentWCollection)
                    {
                        SPPolicy.SPPolicyRoleBindingCollection roleBindingCol = null;
                        bool adminAuthorizer = false;
                        bool readAuthorizer = false;

                        string userRights = string.Empty;

                        foreach (SPPolicy policyObj in webAppObj.Policies)
                        {
                            // Collects one line for every policy, whatever its user, so the log
                            // shows all users' bindings for this web application.
                            userRights += string.Format("User:{0} , Policies:{1} \n", policyObj.UserName, policyObj.PolicyRoleBindings);

                            // Case-insensitive comparison. If several policies match the identity,
                            // the bindings of the last match are the ones checked.
                            if (string.Compare(identity, policyObj.UserName, true) == 0)
                            {
                                roleBindingCol = policyObj.PolicyRoleBindings;
                            }
                        }

                        LogHelper.LogPermissionResult(crr, "Rights {0} -  {1}", new object[] { webAppObj.DisplayName, userRights });

                        // No matching policy only logs guidance. continue skips the role checks
                        // for this web application and leaves Success as it is.
                        if (roleBindingCol == null)
                        {
                            LogHelper.LogPermissionResult(crr, "POLICY: Property Policy Settings not set for current user - {0}", new object[] { identity });
                            LogHelper.LogPermissionResult(crr, "  Check in SharePoint Central Administration the User Policy for the Web Application {1}. Make sure user {0} is assigned rights: Full Control and Full Read.", new object[] { identity, webAppObj.DisplayName });
                            continue;
                        }


                        // FullControl sets readAuthorizer and FullRead sets adminAuthorizer. The
                        // four checks below cover every combination of the two flags, and exactly
                        // one of them applies.
                        foreach (SPPolicyRole roleObj in roleBindingCol)
                        {
                            if (roleObj.Type == SPPolicyRoleType.FullControl)
                            {
                                readAuthorizer = true;
                            }
                            if (roleObj.Type == SPPolicyRoleType.FullRead)
                            {
                                adminAuthorizer = true;
                            }
                        }

                        // Example: bindings containing both FullControl and FullRead produce the
                        // Information entry, while FullControl alone produces the first warning.
                        if (readAuthorizer && adminAuthorizer)
                        {
                            crr.AddEntry(LogEntryType.Information, "  User authorization policy at driver's web app: {0} - {1} is Full Control and Full Permissions.", new object[] { identity, webAppObj.DisplayName });
                        }

                        if (readAuthorizer && adminAuthorizer == false)
                        {
                            crr.AddEntry(LogEntryType.Warning, "  User authorization policy at {0} web app: {1} is not Full Permissions. Needed only for known SP technical issues.", new object[] { identity, webAppObj.DisplayName });
                        }

                        if (readAuthorizer == false && adminAuthorizer)
                        {
                            crr.AddEntry(LogEntryType.Warning, "  User authorization policy at {0} web app: {1} is not Full Control. Needed only for known SP technical issues.", new object[] { identity, webAppObj.DisplayName });

                        }

                        if (readAuthorizer == false && adminAuthorizer == false)
                        {
                            LogHelper.LogPermissionResult(crr, "  Check in SharePoint Central Administration the User Policy for the Web Application {1}. Make sure user {0} is assigned rights: Full Control and Full Read.", new object[] { identity, webAppObj.DisplayName });
                        }

                    } //foreach
                }
                catch (Exception ex)
                {
                    // Any failure while walking web applications or their policies clears Success
                    // and is recorded as a Warning; web applications not yet reached are not
                    // checked.
                    crr.Success = false;
                    crr.AddEntry(LogEntryType.Warning, "Error checking web application policies. Exception:{0}.", new object[] { ex });
                }

            }
            catch (Exception ex)
            {
                // Covers failures outside the inner try blocks, such as reading the current
                // Windows identity or the administration web application.
                crr.AddEntry(LogEntryType.Error, "Error checking permissions. Exception:{0}.", new object[] { ex });
                crr.Success = false;
                return crr;
            }

            return crr;
        }



        /// <summary>
        /// Sets the list item properties (via SPItem ie not Lookup, dates, users)
        /// </summary>
        /// <param name="spItem">item to set the properties for</param>
        /// <param name="createdDate">creation date to set for the item</param>
        /// <param name="lastModified">last modified date to set for the item</param>
        /// <param name="authorUserLoginName">user login name to set for authorship of the item</param>
        /// <param name="editorUserLoginName">user login name to set for editor of the item</param>
        /// <param name="properties">properties for the item</param>
        public void SetListItemProperties
            (SPListItem spItem, DateTime? createdDate, DateTime? lastModified, String authorUserLoginName, String editorUserLoginName, Dictionary<String, Object> properties)
        {
            // Passes false for optionUseLinkResolverService, so this overload never uses the link
            // resolver service.
            SetListItemProperties(spItem, createdDate, lastModified, authorUserLoginName, editorUserLoginName, properties, false);
        }

        /// <summary>
        /// Sets the list item properties (via SPItem ie not Lookup, dates, users) optionally use the Link Resolver Service to resolve links
        /// that were not yet created.
        /// </summary>
        /// <param name="spItem">item to set the properties for</param>
        /// <param name="createdDate">creation date to set for the item</param>
        /// <param name="lastModified">last modified date to set for the item</param>
        /// <param name="authorUserLoginName">user login name to set for authorship of the item</param>
        /// <param name="editorUserLoginName">user login name to set for editor of the item</param>
        /// <param name="properties">properties for the item</param>
        /// <param name="optionUseLinkResolverService">if set to <c>true</c> use the link resolver service to resolve links that were not yet created.</param>
        public void SetListItemProperties
            (SPListItem spItem, DateTime? createdDate, DateTime? lastModified, String authorUserLoginName, String editorUserLoginName, Dictionary<String, Object> properties, bool optionUseLinkResolverService)
        {
            // Forwards to the eight-argument overload, inserting a fixed false before the
            // optionUseLinkResolverService flag, which is passed through unchanged.
            SetListItemProperties(spItem, createdDate, lastModified, authorUserLoginName, editorUserLoginName, properties, false, optionUseLinkResolverService);
        }
    }
}

/*
 * Runs a diagnostic of the SharePoint farm as seen by the current Windows identity and returns a
 * CheckPermissionResult holding log entries and an overall Success flag. The checks run in a fixed
 * order: local group membership, the admin web application with its content database and root-site
 * groups, its application pool, the configuration database, and then the policies of every content
 * web application. Each stage has its own try/catch, so one failing stage records an entry and the
 * next stage still runs. A private helper masks the password in any connection string before it is
 * logged. Two overloads of SetListItemProperties only forward their arguments with defaults filled
 * in.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Security.Principal;
using System.Reflection;
using System.Data;
using Newtonsoft.Json;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Talnelio.Deployer.Common;
using Talnelio.Common;
using Talnelio.Common.ContainingReferences;
using Talnelio.Common.RemoteDeployer;
using Talnelio.Common.Logger;
using Microsoft.SharePoint.Taxonomy;
using LMService = Talnelio.Common.SPS2007LicenseService.ServiceAndDataContract;
using System.Data.SqlClient;
using sys = System;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region Permissions checking
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public CheckPermissionResult CheckPermissions()
        {
            string OutputLog = "", ConfigurationDatabaseLog = string.Empty;
            // Success starts true and is only cleared by the catch blocks that set it to false. A
            // failure in the group checks or in reading the content database field leaves it
            // untouched.
            CheckPermissionResult ret = new CheckPermissionResult() { Success = true };
            try
            {
                LogHelper.LogPermissionEntry(ret, "Checking permissions...");
                // This name is the identity the thread runs as. It is the value matched against
                // each web application's policy user names further down.
                string userLoginName = WindowsIdentity.GetCurrent().Name;
                LogHelper.LogPermissionEntry(ret, "The identity of the calling user: {0}.", userLoginName);
                // These group lookups only write log entries. Whatever they find, Success does not
                // change, and any exception from UserManager is logged at 52 and ignored.
                try{
                    UserManager um = new UserManager();
                    if (!um.FindUserInGroup(userLoginName, "Administrators"))
                        LogHelper.LogPermissionEntry(ret, "User '{0}' is not in Administrators group", userLoginName);
                    else
                        LogHelper.LogPermissionEntry(ret, "User '{0}' is in Administrators group", userLoginName);
                    if (!um.FindUserInGroup(userLoginName, "WSS_ADMIN_WPG"))
                        LogHelper.LogPermissionEntry(ret, "User '{0}' is not in WSS_ADMIN_WPG group", userLoginName);
                    else
                        LogHelper.LogPermissionEntry(ret, "User '{0}' is in WSS_ADMIN_WPG group", userLoginName);
                    if (!um.FindUserInGroup("WSS_ADMIN_WPG", "WSS_ADMIN_WPG"))
                        LogHelper.LogPermissionEntry(ret, "User '{0}' is not WSS_ADMIN_WPG local group member", userLoginName);
                    else
                        LogHelper.LogPermissionEntry(ret, "User '{0}' is WSS_ADMIN_WPG local group member", userLoginName);
                }catch(Exception ex){
                    LogHelper.LogPermissionEntry(ret, "Could not evaluate user's rights : {0}", ex);
                }

                // The admin web application can be null. The catch at 102 handles the null case
                // raised at 59. WebApp stays in scope so the application pool stage can test it
                // again.
                SPWebApplication WebApp = SPAdministrationWebApplication.Local;

                try{
                    if (WebApp == null)
                        throw new NullReferenceException("SPAdministrationWebApplication.Local is not available");
                    LogHelper.LogPermissionEntry(ret, "Created SPWebApplication for admin web application version: {0}.", WebApp.Version);

                    //To see if the admin account has DB rights:(the web app is accessible)
                    try
                    {
                        // The private field that holds the database differs by farm major version.
                        // Builds 14, 15 and 16 use "m_database", and any other build, for example
                        // 12, falls back to "applicationPoolsDatabase".
                        int VersionNum = SPFarm.Local.BuildVersion.Major;
                        string fieldName;
                        switch (VersionNum)
                        {
                            case 14:
                            case 15:
                            case 16: fieldName = "m_database"; break;
                            default: fieldName = "applicationPoolsDatabase"; break;
                        }
                        // The field is read through reflection two base types above the
                        // ApplicationPools collection's runtime type. If that field does not
                        // exist, GetField returns null and GetValue throws, and the catch below
                        // logs the error without touching Success.
                        SPDatabase DBC = WebApp.WebService.ApplicationPools.GetType().BaseType.BaseType.GetField(fieldName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(WebApp.WebService.ApplicationPools) as SPDatabase;
                        if (DBC != null)
                            LogHelper.LogPermissionEntry(ret, "Content database connection string: {0}.", MaskConnectionStringPassword(DBC.DatabaseConnectionString));
                    }
                    catch (Exception ex) { LogHelper.LogPermissionEntry(ret, "Failed to get Content database credentials: {0}.", ex); }

                    // Sites[0] is the first site collection of the admin web application. If there
                    // is none, the indexer throws, and the outer catch reports a FatalError and
                    // clears Success.
                    using (SPSite rootSite = WebApp.Sites[0])
                    {
                        LogHelper.LogPermissionEntry(ret, "Opened site {0}", rootSite.Url);
                        LogHelper.LogPermissionEntry(ret, "Trying to open root web, listing its groups..");
                        using (SPWeb rootWeb = rootSite.RootWeb)
                        {
                            try
                            {
                                // For each group, the log gets its name and the raw XML of its
                                // user list.
                                foreach (SPGroup item in rootWeb.Groups)
                                {
                                    LogHelper.LogPermissionEntry(ret, "Found \"{0}\" in groups", item.Name);
                                    LogHelper.LogPermissionEntry(ret, item.Users.Xml);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Missing rights on the root web only produce a Warning entry,
                                // with the exception also written to the info log. Success is left
                                // as it was.
                                LogHelper.LogInfo("[{0}] has no permissions to root web or its groups. [>WSS2007miss-perm{0}]", rootSite.Url, ex);
                                ret.AddEntry(LogEntryType.Warning, "[{0}] has no permissions to root web or its groups. [>WSS2007miss-perm{0}]", rootSite.Url);
                            }
                        }
                    }
                }
                catch (Exception ex){
                    ret.Success = false;
                    ret.AddEntry(LogEntryType.FatalError, "Failed to find content databases and SharePoint sites of current web application. [>WSS2007miss-siteinfo]", ex);
                }

                try
                {
                    // WebApp can still be null here, because the exception raised at 59 was
                    // caught. In that case this stage is skipped silently.
                    if (WebApp != null)
                    {
                        // The pool properties are built into a single space-separated string and
                        // logged as one entry.
                        SPApplicationPool pool = WebApp.ApplicationPool;
                        OutputLog = "App pool:";
                        OutputLog += string.Format(" Name: {0}", pool.Name);
                        OutputLog += string.Format(" CurrentIdentityType: {0}", pool.CurrentIdentityType);
                        OutputLog += string.Format(" Username: {0}", pool.Username);
                        OutputLog += string.Format(" CredentialDeploymentEnabled: {0}", pool.IsCredentialDeploymentEnabled);
                        OutputLog += string.Format(" CredentialUpdateEnabled: {0}", pool.IsCredentialUpdateEnabled);
                        OutputLog += string.Format(" Version: {0}", pool.Version);
                        LogHelper.LogPermissionEntry(ret, OutputLog);
                    }
                }
                catch (Exception ex){
                    // Any failure here clears Success, even though the entry is only a Warning.
                    ret.Success = false;
                    ret.AddEntry(LogEntryType.Warning, "Failed to get application pool or its password for the web app. [>WSS2007misspool{0}]", ex);
                }

                try
                {
                    // The using block disposes SPGlobalAdmin once the configuration database
                    // details have been read.
                    using (SPGlobalAdmin GlobalAdmin = new SPGlobalAdmin())
                    {
                        SPConfigDatabase DBC = GlobalAdmin.ConfigDatabase;
                        ConfigurationDatabaseLog = "Configuration database:";
                        ConfigurationDatabaseLog += string.Format(" Name: {0}", DBC.Name);
                        ConfigurationDatabaseLog += string.Format("\n\t\t db server name: {0}", DBC.Server);
                        ConfigurationDatabaseLog += string.Format("\n\t\t db user: {0}", DBC.UserName);
                        ConfigurationDatabaseLog += string.Format("\n\t\t db WinAuthentication: {0}", DBC.WindowsAuthentication);
                        ConfigurationDatabaseLog += string.Format(" Version: {0}", DBC.Version);
                        LogHelper.LogPermissionEntry(ret, ConfigurationDatabaseLog);
                    }
                }
                catch (Exception ex) { ret.Success = false;  LogHelper.LogPermissionEntry(ret, "Failed to read configuration database: {0}.", ex); }

                try
                {
                    // This stage covers every content web application, not only the admin
                    // application checked above.
                    SPWebApplicationCollection SPWebAppColl = SPWebService.ContentService.WebApplications;

                    // A null collection adds a FatalError and then throws. The catch at 210 clears
                    // Success and adds a second, Warning entry.
                    if (SPWebAppColl == null)
                    {
                        ret.AddEntry(LogEntryType.FatalError, "Could not get web application");
                        throw new NullReferenceException("Could not get web application");
                    }
                    else
                        LogHelper.LogPermissionEntry(ret, "Successfully get the collection of web applications");

                    // An empty collection is only logged as a warning line. The loop that follows
                    // then runs zero times.
                    if (SPWebAppColl.Count <= 0)
                        LogHelper.LogPermissionEntry(ret, "WARNING!! No web applications in the collection....");

                    foreach (SPWebApplication WebAplcn in SPWebAppColl)
                    {
                        // The per-application state is reset on each pass, so flags from one web
                        // application never carry over to the next.
                        Microsoft.SharePoint.Administration.SPPolicy.SPPolicyRoleBindingCollection Collection = null;
                        bool isAdmin = false;
                        bool isReader = false;
                        string polyticsLogInfo = string.Empty;
                        // Every policy is appended to the log text. Only a policy whose user name
                        // matches the caller, compared case-insensitively, is kept in Collection.
                        // If several match, the last one wins.
                        foreach (Microsoft.SharePoint.Administration.SPPolicy Policy in WebAplcn.Policies)
                        {
                            polyticsLogInfo += string.Format("\n\t\t\t Policy username: {0} , roles: {1}", Policy.UserName, Policy.PolicyRoleBindings);
                            if (0 == string.Compare(userLoginName, Policy.UserName, true))
                            {
                                Collection = Policy.PolicyRoleBindings;
                            }
                        }
                        // The full policy list is logged for every web application, whether or not
                        // the caller appears in it.
                        LogHelper.LogPermissionEntry(ret, "Web app \"{0}\" has the policies listed below: {1}", WebAplcn.DisplayName, polyticsLogInfo);
                        // A null Collection means no policy named the caller, so the caller has no
                        // policy-level access on this application.
                        if (Collection == null)
                        {
                            LogHelper.LogPermissionEntry(ret, "User '{0}' has no permission on website '{1}'", userLoginName, WebAplcn.DisplayName);
                            LogHelper.LogPermissionEntry(ret, "===============xxx={0},{1}", userLoginName, WebAplcn.DisplayName);
                        }
                        else
                        {
                            // Each role binding of the matched policy is scanned, setting isAdmin
                            // for FullControl and isReader for FullRead.
                            foreach (Microsoft.SharePoint.Administration.SPPolicyRole role in Collection)
                            {
                                if (role.Type == Microsoft.SharePoint.Administration.SPPolicyRoleType.FullControl)
                                    isAdmin = true;
                                // A FullRead binding sets the flag that the messages below report
                                // as READ permission.
                                if (role.Type == Microsoft.SharePoint.Administration.SPPolicyRoleType.FullRead)
                                    isReader = true;
                            }
                            // Neither flag set means the policy exists but grants no FullControl
                            // or FullRead role.
                            if (!isAdmin && !isReader)
                            {
                                LogHelper.LogPermissionEntry(ret, "===============xxx={0},{1}", userLoginName, WebAplcn.DisplayName);
                            }
                            // Reader without admin and admin without reader each add a Warning.
                            // Holding both adds an Information entry.
                            if (isReader && !isAdmin)
                            {
                                ret.AddEntry(LogEntryType.Warning, "User '{0}' has only READ permission on website '{1}' [>WSS2007looklimit{0}{1}]", userLoginName, WebAplcn.DisplayName);
                            }
                            if (!isReader && isAdmin)
                            {
                                ret.AddEntry(LogEntryType.Warning, "User '{0}' has only FULLCONTROL permission on website '{1}' [>WSS2007admlimit{0}{1}]", userLoginName, WebAplcn.DisplayName);
                            }
                            if (isReader && isAdmin)
                            {
                                ret.AddEntry(LogEntryType.Information, "User '{0}' has FULLCONTROL and READ permission on website '{1}'", userLoginName, WebAplcn.DisplayName);
                            }
                        }
                    }
                }
                catch (Exception ex) { ret.Success = false;  ret.AddEntry(LogEntryType.Warning, "Failed to get web application properties of current WSS instance. [>WSS2007miss-webapp{0}]", ex); }
            }
            catch (Exception ex){
                // Only an exception escaping the stage handlers, such as a failure while reading
                // the identity name, reaches here. The result comes back with a FatalError and
                // Success false.
                ret.AddEntry(LogEntryType.FatalError, "Failed to check source databases and content databases. [>WSS2007siteerr{0}]", ex);
                ret.Success = false;
                return ret;
            }
            return ret;
        }

        /// <summary>
        /// The method parses the string with SqlConnectionStringBuilder and swaps any non-empty
        /// Password for asterisks. For example, "Data Source=s;User ID=u;Password=p" comes back
        /// with Password=*****. Null or empty input is returned unchanged. A string the builder
        /// cannot parse yields an empty string, so the original text is never logged.
        /// </summary>
        private static string MaskConnectionStringPassword(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                return connectionString;
            try
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
                if (!string.IsNullOrEmpty(builder.Password))
                    builder.Password = "*****";
                // The returned text is rebuilt by the builder, so key names and order may differ
                // from the input.
                return builder.ConnectionString;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        #endregion

        #region Helpers

        public void SetListItemProperties(SPListItem spItem, DateTime? createdDate, DateTime? lastModified, string authorUserLoginName, string editorUserLoginName, Dictionary<string, object> properties)
        {
            // This overload forwards with optionUseLinkResolverService set to false.
            SetListItemProperties(spItem, createdDate, lastModified, authorUserLoginName, editorUserLoginName, properties, false);
        }

        public void SetListItemProperties(SPListItem spItem, DateTime? createdDate, DateTime? lastModified, string authorUserLoginName, string editorUserLoginName, Dictionary<string, object> properties, bool optionUseLinkResolverService)
        {
            // This overload forwards to the eight-argument overload, inserting false before the
            // caller's optionUseLinkResolverService flag.
            SetListItemProperties(spItem, createdDate, lastModified, authorUserLoginName, editorUserLoginName, properties, false, optionUseLinkResolverService);
        }

        #endregion
    }
}

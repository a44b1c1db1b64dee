/*
 * Runs a permissions diagnostic against the local SharePoint farm and returns the collected log
 * entries with an overall Success flag. CheckPermissions works through fixed stages in order: the
 * current identity's group membership, the Central Administration site and its configuration
 * database, the admin application pool, the configuration database via SPGlobalAdmin, and finally
 * each content web application's user policies. Each stage has its own try/catch, so one failure
 * is recorded and the next stage still runs; most of those catches also clear Success. The two
 * SetListItemProperties overloads only forward to a longer overload, passing false for the options
 * they omit.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.ServiceModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Talnelio.Common;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public CheckPermissionResult CheckPermissions()
        {
            // Success starts true; each failed check below sets it false.
            CheckPermissionResult result = new CheckPermissionResult {Success = true};
            // These strings hold the multi-line text blocks built for the application pool and
            // configuration database stages.
            string data = "";
            string data2 = "";

            // This outer try catches anything the stage handlers do not, such as a failure in
            // WindowsIdentity.GetCurrent or SPAdministrationWebApplication.Local. It then marks
            // the result failed and returns whatever entries were collected so far.
            try
            {
                LogHelper.LogPermissionEntry(result, "Opening Local Administration Web Application");
                string user = WindowsIdentity.GetCurrent().Name;
                LogHelper.LogPermissionEntry(result, "Checking user {0}", user);
                try
                {
                    UserManager um = new UserManager();
                    if (um.FindUserInGroup(user, "Administrators"))
                        LogHelper.LogPermissionEntry(result, "User {0} exists in Administrators group", user);
                    else
                        LogHelper.LogPermissionEntry(result, "User {0} is NOT exists in Administrators group", user);
                    if (um.FindUserInGroup(user, "WSS_ADMIN_WPG"))
                        LogHelper.LogPermissionEntry(result, "User {0} exists in WSS_ADMIN_WPG group", user);
                    else
                        LogHelper.LogPermissionEntry(result, "User {0} is NOT exists in WSS_ADMIN_WPG group", user);
                    if (um.FindUserInGroup(@"NT AUTHORITY\Authenticated Users", "WSS_ADMIN_WPG"))
                        LogHelper.LogPermissionEntry(result, "User {0} exists in WSS_ADMIN_WPG group", user);
                    else
                        LogHelper.LogPermissionEntry(result, "User {0} is NOT exists in WSS_ADMIN_WPG group", user);
                }
                catch (Exception ex)
                {
                    LogHelper.LogPermissionEntry(result, "Could not get groups for {0}: {1}", user, ex);
                }
                SPAdministrationWebApplication admin = SPAdministrationWebApplication.Local;
                try
                {
                    if (admin == null)
                        throw new NullReferenceException("Could not access Central Admin Site");
                    LogHelper.LogPermissionEntry(result, "CA Version = {0}", admin.Version);

                    try
                    {
                        int major = SPFarm.Local.BuildVersion.Major;
                        var prop = major >= 14 && major <= 16
                                       ? "m_Database"
                                       : "m_InnerSPDatabase";
                        var cfgDB = admin.WebService.ApplicationPools.GetType().BaseType.BaseType
                            .GetField(prop, System.Reflection.BindingFlags.NonPublic |
                                System.Reflection.BindingFlags.Instance)
                            .GetValue(admin.WebService.ApplicationPools) as SPDatabase;
                        if (cfgDB != null)
                            LogHelper.LogPermissionEntry(result, "Config DB = {0}", cfgDB.DatabaseConnectionString);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogPermissionEntry(result, " Error getting SharePoint databse name: {0}", ex);
                    }
                    SPSite testSite = admin.Sites[0];
                    try
                    {
                        LogHelper.LogPermissionEntry(result, "{0}", testSite.Url);
                        LogHelper.LogPermissionEntry(result, "Iterating database users....");
                        using (var root = testSite.RootWeb)
                        {
                            try
                            {
                                foreach (SPGroup grp in root.Groups)
                                {
                                    LogHelper.LogPermissionEntry(result, "Group: {0} ", grp.Name);
                                    LogHelper.LogPermissionEntry(result, grp.Users.Xml);
                                }
                            }
                            catch (Exception error)
                            {
                                LogHelper.LogMessage("Could not access Test site {0}: {1}", testSite.Url, error);
                                result.AddEntry(LogEntryType.Warning, "Could not access Test site {0}: {1}", testSite.Url, error);
                            }
                        }
                    }
                    finally
                    {
                        if (testSite != null)
                            testSite.Dispose();
                    }
                }
                catch (Exception error)
                {
                    result.Success = false;
                    result.AddEntry(LogEntryType.Error, "Unable to access test site: Error : {0}", error);
                }

                try
                {

                    // When admin is null this stage is skipped, since that failure was already
                    // recorded by the previous stage.
                    if (admin != null)
                    {
                        SPApplicationPool pool = admin.ApplicationPool;
                        data = "Application Pool Information\n";
                        data += String.Format("App Pool Name = {0}\n", pool.Name);
                        data += String.Format("Current Identity {0}\n", pool.CurrentIdentityType);
                        data += String.Format("App Identity {0}\n", pool.Username);
                        data += String.Format("Credential depoyment {0}\n", pool.IsCredentialDeploymentEnabled);
                        data += String.Format("App Updated enabled {0}\n", pool.IsCredentialUpdateEnabled);
                        data += String.Format("App Pool Version = {0}\n", pool.Version);
                        LogHelper.LogPermissionEntry(result, data);
                    }
                }
                catch (Exception error)
                {
                    result.Success = false;
                    result.AddEntry(LogEntryType.Warning, "Unable to read Application Pool information : {0}", error);
                }

                SPGlobalAdmin globalAdmin = null;
                try
                {
                    // The finally block disposes SPGlobalAdmin even when reading ConfigDatabase or
                    // its properties throws.
                    globalAdmin = new SPGlobalAdmin();
                    SPConfigDatabase config = globalAdmin.ConfigDatabase;
                    data2 = "Configuration Database Information\n";
                    data2 += String.Format("Config Database Name = {0}\n", config.Name);
                    data2 += String.Format("Config Database Server = {0}\n", config.Server);
                    data2 += String.Format("Config Database Username = {0}\n", config.UserName);
                    data2 += String.Format("Config Database Integrated Auth = {0}\n",
                                           config.WindowsAuthentication);
                    data2 += String.Format("Config Database DB version = {0}\n", config.Version);
                    LogHelper.LogPermissionEntry(result, data2);
                }
                catch (Exception error)
                {
                    result.Success = false;
                    // Unlike the other stages, this failure is written through LogPermissionEntry
                    // rather than as a typed AddEntry.
                    LogHelper.LogPermissionEntry(result, "Unable to collect SharePoint Configuration Database info : {0}", error);
                }
                finally
                {
                    if (globalAdmin != null)
                        globalAdmin.Dispose();
                }
                try
                {
                    SPWebApplicationCollection waColl = SPWebService.ContentService.WebApplications;

                    if (waColl == null)
                    {
                        result.AddEntry(LogEntryType.Error, "Could not access SharePoint Content Service");
                        throw new NullReferenceException("Could not get WebApplication collection");
                    }
                    LogHelper.LogPermissionEntry(result, "Checking out available WebApplications...");
                    if (waColl.Count <= 0)
                        LogHelper.LogPermissionEntry(result, "There are no WebApplications");

                    foreach (SPWebApplication wa in waColl)
                    {
                        // The role bindings and both flags are reset for each web application, so
                        // results never carry over between applications.
                        SPPolicyRoleBindingCollection SPPolRoleCol = null;
                        bool fullRead = false;
                        bool fullControl = false;
                        string wData = string.Empty;
                        // Every policy is appended to wData for logging. Only a policy whose
                        // UserName matches the current identity, compared case-insensitively,
                        // supplies role bindings; if several match, the last one is kept.
                        foreach (SPPolicy policy in wa.Policies)
                        {
                            wData += String.Format("Policy User Name = {0}\n\t Roles for policy = {1}\n", policy.UserName, policy.PolicyRoleBindings);
                            //There is policy user that has the same name as the process identity user
                            if (!(String.Compare(user, policy.UserName, true) == 0))
                                continue;
                            SPPolRoleCol = policy.PolicyRoleBindings;

                        }
                        LogHelper.LogPermissionEntry(result, "{0} Policies {1}", wa.DisplayName, wData);
                        // With no matching policy there are no roles to evaluate, so the loop
                        // moves on to the next web application.
                        if (SPPolRoleCol == null)
                        {
                            LogHelper.LogPermissionEntry(result, "There is no cached PolicyRoleBines for user {0}", user);
                            LogHelper.LogPermissionEntry(result, "The user {0} has no policys on WebApplication {1}", user, wa.DisplayName);
                            continue;
                        }
                        foreach (SPPolicyRole polRole in SPPolRoleCol)
                        {
                            if (polRole.Type == SPPolicyRoleType.FullControl)
                                fullControl = true;
                            if (polRole.Type == SPPolicyRoleType.FullRead)
                                fullRead = true;

                        }
                        if (fullControl && fullRead)
                            result.AddEntry(LogEntryType.Info, "The user {0} has Read and Full Control Policy on {1}", user,
                                            wa.DisplayName);
                        if (fullControl)
                        {
                            if (!fullRead)
                                result.AddEntry(LogEntryType.Warning, "The user {0} has FullControl Read policy on {1}", user,
                                                wa.DisplayName);

                        }
                        if (!fullControl)
                        {
                            if (fullRead)
                                result.AddEntry(LogEntryType.Warning, "The user {0} has NO FullControl but has FullRead policy on {1}",
                                                user, wa.DisplayName);

                        }
                        if (!fullControl && !fullRead)
                        {
                            LogHelper.LogPermissionEntry(result, "The user {0} has no policys on WebApplication {1}", user, wa.DisplayName);
                        }

                    }

                }
                catch (Exception error)
                {
                    result.Success = false;
                    result.AddEntry(LogEntryType.Warning, "Unable to collect Policy information : {0}", error);
                }


            }
            catch (Exception error)
            {
                // Only exceptions that escape the per-stage handlers reach here; they are recorded
                // as a critical Error.
                result.AddEntry(LogEntryType.Error, "Critical: unexpected exception CheckPermissions:{0}.", error);
                result.Success = false;
                return result;
            }

            return result;
        }

        public void SetListItemProperties(SPListItem spItem, DateTime? createdDate, DateTime? lastModified, string authorUserLoginName, string editorUserLoginName, Dictionary<string, object> properties)
        {
            // This overload turns off the link resolver option by passing false for
            // optionUseLinkResolverService.
            SetListItemProperties(spItem, createdDate, lastModified, authorUserLoginName, editorUserLoginName, properties, false);
        }

        public void SetListItemProperties(SPListItem spItem, DateTime? createdDate, DateTime? lastModified, string authorUserLoginName, string editorUserLoginName, Dictionary<string, object> properties, bool optionUseLinkResolverService)
        {
            // This forwards to the eight-argument overload, adding false for the extra boolean
            // that comes before optionUseLinkResolverService.
            SetListItemProperties(spItem, createdDate, lastModified, authorUserLoginName, editorUserLoginName, properties, false, optionUseLinkResolverService);
        }
    }
}

/*
 * Part of the partial class RemoteDeployerService. CheckPermissions gathers diagnostics about the
 * running Windows account and the SharePoint farm into one CheckPermissionResult: group
 * membership, the Central Administration web application and its site groups, the application
 * pool, the configuration database, and each content web application's policies. Each section has
 * its own try/catch, so a failure in one still lets the later sections run. Only some failures
 * clear Success; the others only log or add a Warning. The two SetListItemProperties overloads
 * supply default false flags and forward to fuller overloads.
 */
namespace Talnelio.Common.SPS2007Handler
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Security.Principal;
    using System.ServiceModel;

    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Administration.Claims;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebPartPages;

    using Talnelio.Common.Net3;
    using Talnelio.Common.SPS2007RH;

    #endregion

    public partial class RemoteDeployerService
    {
        #region Public Methods and Operators

        /// <summary>
        /// Impersonation is Allowed, so the identity read below is the caller's only when
        /// impersonation is actually in effect for the call; otherwise it is the service process
        /// account.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Reviewed. Suppression is OK here.")]
        public CheckPermissionResult CheckPermissions()
        {
            // The result starts out successful; each failed check below sets it false.
            var checkPermissions = new CheckPermissionResult { Success = true };
            try
            {
                LogHelper.LogPermissionResult(checkPermissions, Resources.CheckingAdministratorGroupMembership);
                // This account name is compared against group members here and against web
                // application policy user names further down.
                string user = WindowsIdentity.GetCurrent().Name;
                LogHelper.LogPermissionResult(checkPermissions, "[CheckPermissions] Checking permissions of windows user: {0} :", user);
                try
                {
                    // These three group lookups only produce log lines: neither a false result nor
                    // an exception changes Success.
                    var userManager = new UserManager();
                    if (userManager.FindUserInGroup(user, "Administrators"))
                    {
                        LogHelper.LogPermissionResult(checkPermissions, "[CheckPermissions] Windows user: {0} is a member of ADMINISTRATORS", user);
                    }
                    else
                    {
                        LogHelper.LogPermissionResult(checkPermissions, "[CheckPermissions] Windows user: {0} is not a member of ADMINISTRATORS", user);
                    }
                    if (userManager.FindUserInGroup(user, "STS_ADM_WebService"))
                    {
                        LogHelper.LogPermissionResult(checkPermissions, "[CheckPermissions] Windows user: {0} is a member of STS_ADM_WebService", user);
                    }
                    else
                    {
                        LogHelper.LogPermissionResult(checkPermissions, "[CheckPermissions] Windows user: {0} is not a member of STS_ADM_WebService", user);
                    }
                    // The first argument here is the literal string, not the user variable, while
                    // the logged text still names the user.
                    if (userManager.FindUserInGroup("SharePoint_Shell_Access", "STS_ADM_WebService"))
                    {
                        LogHelper.LogPermissionResult(checkPermissions, "[CheckPermissions] Windows user: {0} is a member of SHAREPOINT_SHELL_ACCESS", user);
                    }
                    else
                    {
                        LogHelper.LogPermissionResult(checkPermissions, "[CheckPermissions] Windows user: {0} is not a member of SHAREPOINT_SHELL_ACCESS", user);
                    }
                }
                catch (Exception x)
                {
                    // Catching here keeps a directory lookup failure from skipping the farm checks
                    // that follow.
                    LogHelper.LogPermissionResult(checkPermissions, "[CheckPermissions] Error occured during checking windows permissions {0}", x);
                }
                SPAdministrationWebApplication spAdministrationWebApplication = SPAdministrationWebApplication.Local;
                try
                {
                    // A missing Central Administration application is turned into an exception so
                    // the catch below clears Success and records an Error entry. The application
                    // pool section later tests for null again and then silently skips itself.
                    if (spAdministrationWebApplication == null)
                    {
                        throw new NullReferenceException(Resources.CanNotAccessFarmAdministrationWebSite);
                    }

                    LogHelper.LogPermissionResult(checkPermissions, "[CheckPermissions] Farm Version: {0}", spAdministrationWebApplication.Version);

                    try
                    {
                        // The build's major version chooses which private field name to read by
                        // reflection. Majors 14, 15 and 16 use "processIdentity"; any other major,
                        // for example 12, uses "m_processIdentity".
                        var majorVersion = SPFarm.Local.BuildVersion.Major;
                        string fieldName;
                        if (majorVersion == 14 || majorVersion == 15 || majorVersion == 16)
                        {
                            fieldName = "processIdentity";
                        }
                        else
                        {
                            fieldName = "m_processIdentity";
                        }

                        // The field is looked up on the grandparent type of the ApplicationPools
                        // collection. If the field is absent, GetField returns null and GetValue
                        // throws, which lands in the catch below without touching Success. If the
                        // value is not an SPDatabase, the "as" cast yields null and nothing is
                        // logged.
                        var databaseServer = spAdministrationWebApplication.WebService.ApplicationPools
                            .GetType()
                            .BaseType.BaseType.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(spAdministrationWebApplication.WebService.ApplicationPools) as SPDatabase;

                        if (databaseServer != null)
                        {
                            LogHelper.LogPermissionResult(checkPermissions, "[CheckPermissions] Farm Database Server: {0}", databaseServer.NormalizedDataSource);
                        }
                    }
                    catch (Exception x)
                    {
                        LogHelper.LogPermissionResult(checkPermissions, "[CheckPermissions] Error occured during getting farm database server property: {0}", x);
                    }

                    // Sites[0] is the first site collection of the Central Administration
                    // application. Both it and its RootWeb are disposed by the using blocks.
                    using (SPSite farmSite = spAdministrationWebApplication.Sites[0])
                    {
                        LogHelper.LogPermissionResult(checkPermissions, "[CheckPermissions] Central Administration site URL: {0}", farmSite.Url);
                        LogHelper.LogPermissionResult(checkPermissions, "[CheckPermissions] Central Administration site users:");
                        using (SPWeb web = farmSite.RootWeb)
                        {
                            try
                            {
                                // Each group's name is logged, followed by its member list as XML.
                                foreach (SPGroup grp in web.Groups)
                                {
                                    LogHelper.LogPermissionResult(checkPermissions, "[CheckPermissions] User Group: {0}", grp.Name);
                                    LogHelper.LogPermissionResult(checkPermissions, grp.Users.Xml);
                                }
                            }
                            catch (Exception x)
                            {
                                // Failure to enumerate groups is read as missing site collection
                                // administrator access. It adds a Warning but leaves Success
                                // unchanged.
                                LogHelper.LogInfo("Migration is impossible because current user has no access to SharePoint '{0}' website as Site Collection Administrator", farmSite.Url, x);
                                checkPermissions.AddEntry(LogEntryType.Warning, "Migration is impossible because current user has no access to SharePoint '{0}' website as Site Collection Administrator", farmSite.Url);
                            }
                        }
                    }
                }
                catch (Exception x)
                {
                    // This catch also receives the null Central Administration exception thrown
                    // above.
                    checkPermissions.Success = false;
                    checkPermissions.AddEntry(LogEntryType.Error, "[CheckPermissions] Error occured during getting farm SPLocal info.", x);
                }

                try
                {
                    if (spAdministrationWebApplication != null)
                    {
                        // Each property is appended as "Label value, " so the log holds a single
                        // line; Version ends it without a trailing comma.
                        SPApplicationPool pool = spAdministrationWebApplication.ApplicationPool;
                        string traceText = "[CheckPermissions] Farm Application Pool ";
                        traceText += string.Format("Name: {0}, ", pool.Name);
                        traceText += string.Format("Configured identity {0}, ", pool.CurrentIdentityType);
                        traceText += string.Format("with username {0}, ", pool.Username);
                        traceText += string.Format("IsCredentialDeploymentEnabled {0}, ", pool.IsCredentialDeploymentEnabled);
                        traceText += string.Format("IsCredentialUpdateEnabled {0}, ", pool.IsCredentialUpdateEnabled);
                        traceText += string.Format("Version {0}", pool.Version);

                        LogHelper.LogPermissionResult(checkPermissions, traceText);
                    }
                }
                catch (Exception x)
                {
                    checkPermissions.Success = false;
                    checkPermissions.AddEntry(LogEntryType.Warning, "[CheckPermissions] Error occured during getting farm application pool info.", x);
                }

                try
                {
                    // SPGlobalAdmin is disposable, and the using block releases it even when
                    // reading the configuration database throws.
                    using (var admin = new SPGlobalAdmin())
                    {
                        var db = admin.ConfigDatabase;
                        string traceText = "[CheckPermissions] Farm Configuration Database ";
                        traceText += string.Format("Name: {0}, ", db.Name);
                        traceText += string.Format("Server {0}, ", db.Server);
                        traceText += string.Format("UserName {0}, ", db.UserName);
                        traceText += string.Format("WindowsAuthentication {0}, ", db.WindowsAuthentication);
                        traceText += string.Format("Version {0}", db.Version);
                        LogHelper.LogPermissionResult(checkPermissions, traceText);
                    }
                }
                catch (Exception x)
                {
                    checkPermissions.Success = false;
                    // Unlike the neighbouring sections, this failure clears Success but goes
                    // through LogPermissionResult rather than AddEntry.
                    LogHelper.LogPermissionResult(checkPermissions, "[CheckPermissions] Error occured during getting farm configuration database name: {0}", x);
                }
                try
                {
                    SPWebApplicationCollection spWebApplicationCollection = SPWebService.ContentService.WebApplications;
                    // A null collection records an Error entry and then throws. The catch below
                    // then clears Success and adds a second, Warning entry.
                    if (spWebApplicationCollection == null)
                    {
                        checkPermissions.AddEntry(LogEntryType.Error, Resources.CannotGetContentWebServiceInformation);
                        throw new NullReferenceException(Resources.CannotGetContentWebServiceInformation);
                    }

                    LogHelper.LogPermissionResult(checkPermissions, Resources.WebApplicationCollection);
                    // An empty collection is only logged; the loop below then runs zero times.
                    if (spWebApplicationCollection.Count <= 0)
                    {
                        LogHelper.LogPermissionResult(checkPermissions, "Farm Web Application Collection is empty");
                    }

                    foreach (SPWebApplication webApp in spWebApplicationCollection)
                    {
                        // This stays null unless some policy's user name equals the current
                        // account. The comparison ignores case, and if several policies match, the
                        // last one wins.
                        SPPolicy.SPPolicyRoleBindingCollection webAppPolicyRole = null;
                        
                        var foundGAAV = false;
                        var foundGREV = false;
                        var webAppPolicyList = string.Empty;

                        foreach (SPPolicy policy in webApp.Policies)
                        {
                            // Entries are concatenated with no separator between one policy and
                            // the next.
                            webAppPolicyList += string.Format("Web Application Policy User: {0}, PolicyRoleBinding {1}", policy.UserName, policy.PolicyRoleBindings);
                            
                            if (string.Compare(user, policy.UserName, true) == 0)
                            {
                                webAppPolicyRole = policy.PolicyRoleBindings;
                            }
                        }

                        LogHelper.LogPermissionResult(checkPermissions, "[CheckPermissions] Path: {0} Web Application policies: {1}", webApp.DisplayName, webAppPolicyList);
                        
                        // With a matching policy, the bindings' role types decide the entry.
                        // DenyAll plus DenyWrite gives Information; DenyAll alone gives a Warning;
                        // DenyWrite alone gives a different Warning; neither is only logged.
                        // Exactly one of these four branches applies.
                        if (webAppPolicyRole != null)
                        {
                            foreach (SPPolicyRole policyRole in webAppPolicyRole)
                            {
                                if (policyRole.Type == SPPolicyRoleType.DenyAll)
                                {
                                    foundGAAV = true;
                                }

                                if (policyRole.Type == SPPolicyRoleType.DenyWrite)
                                {
                                    foundGREV = true;
                                }
                            }

                            // For example, bindings holding both DenyAll and DenyWrite set both
                            // flags, so only this Information entry is added; the later branches
                            // each require at least one flag to be false.
                            if (foundGAAV && foundGREV)
                            {
                                checkPermissions.AddEntry(LogEntryType.Information, Resources.AccountHasLimitedPermissionsOnWebApp, user, webApp.DisplayName);
                            }
                            
                            if (foundGAAV)
                            {
                                if (!foundGREV)
                                {
                                    checkPermissions.AddEntry(LogEntryType.Warning, Resources.AccountHasNoPermissionsOnWebApp, user, webApp.DisplayName);
                                }
                            }

                            if (!foundGAAV && foundGREV)
                            {
                                checkPermissions.AddEntry(LogEntryType.Warning, Resources.AccountHasOnlyReadOnWebApp, user, webApp.DisplayName);
                            }

                            if (!foundGAAV && !foundGREV)
                            {
                                LogHelper.LogPermissionResult(checkPermissions, Resources.AccountHasCountRoleOnWebApp, user, webApp.DisplayName);
                            }

                            // Skipping ahead here keeps the no-rights messages below from also
                            // being logged for an account that has a matching policy.
                            continue;
                        }

                        // Reached only when no policy names the current account.
                        LogHelper.LogPermissionResult(checkPermissions, Resources.AccountHasNoRightsOnWebApp, user);
                        LogHelper.LogPermissionResult(checkPermissions, Resources.AccountHasCountRoleOnWebApp, user, webApp.DisplayName);
                    }
                }
                catch (Exception x)
                {
                    checkPermissions.Success = false;
                    checkPermissions.AddEntry(LogEntryType.Warning, "[CheckPermissions] Error occured during getting content service info.", x);
                }
            }
            catch (Exception x)
            {
                // Failures outside the inner try blocks, such as reading the current Windows
                // identity, end the method early with an Error entry and Success false. The same
                // result object is returned either way.
                checkPermissions.AddEntry(LogEntryType.Error, "[CheckPermissions] Error occured during checking rights", x);
                checkPermissions.Success = false;
                return checkPermissions;
            }

            return checkPermissions;
        }

        /// <summary>
        /// Forwards to the seven-argument overload with optionUseLinkResolverService set to false.
        /// </summary>
        public void SetListItemProperties(SPListItem spItem, DateTime? createdDate, DateTime? lastModified, String authorUserLoginName, String editorUserLoginName, Dictionary<String, Object> properties)
        {
            this.SetListItemProperties(
                spItem,
                createdDate,
                lastModified,
                authorUserLoginName,
                editorUserLoginName,
                properties,
                false);
        }

        /// <summary>
        /// Forwards to an eight-argument overload, passing false as its seventh argument and the
        /// caller's link-resolver option as its eighth.
        /// </summary>
        public void SetListItemProperties(SPListItem spItem, DateTime? createdDate, DateTime? lastModified, String authorUserLoginName, String editorUserLoginName, Dictionary<String, Object> properties, Boolean optionUseLinkResolverService)
        {
            this.SetListItemProperties(
                spItem,
                createdDate,
                lastModified,
                authorUserLoginName,
                editorUserLoginName,
                properties,
                false,
                optionUseLinkResolverService);
        }
        #endregion
    }
}

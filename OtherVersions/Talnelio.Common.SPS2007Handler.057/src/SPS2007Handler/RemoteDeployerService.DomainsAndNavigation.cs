/*
 * Exposes WCF operations that list SharePoint membership providers, resolve and list Active
 * Directory domains, read a membership provider's users, and rebuild a site's quick launch and top
 * navigation. Every public service operation here is marked to allow caller impersonation. The
 * domain operations use System.DirectoryServices.ActiveDirectory and fall back to the local
 * computer's domain-controller information when a name is empty or cannot be opened. The
 * navigation operations open an SPWeb by URL, set navigation flags through an IOC-resolved
 * utilities service, hand node building to a navigation migrator, then call Update. They dispose
 * the web in a finally block and rethrow failures as FaultException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Taxonomy;
using Talnelio.Common.SPS2007Handler.Navigation;
using Talnelio.Common.SPS2007Handler;

namespace Talnelio.Common.SPS2007Handler
{
	public partial class RemoteDeployerService: IRemoteDeployer, IRedirectorServiceProxy , IDisposable
	{
        #region IRemoteDeployer members

        // Description: Reads the membership providers available for use on this environment.
        // Input:       N/A
        // Output:      Returns a collection of MembershipProviders that are and can be used.
        [System.ServiceModel.OperationBehavior(Impersonation = ImpersonationOption.Allowed)]	
        public IEnumerable<MembershipProvider> GetMembershipProviders()
        {
            LogHelper.LogInfo("Getting all membership providers", new object[0]);

            // Providers are collected across all web applications. Deduplication is per web
            // application only, so a provider name used by two web applications gives two entries,
            // each tagged with its own web application name and id.
            var membershipProviders = new List<MembershipProvider>();

            foreach (SPWebApplication webApp in SPWebService.ContentService.WebApplications)
            {
                // This is reset for each web application, so a provider that several zones of one
                // application share, for example Default and Internet both using "p", is added
                // once.
                var existingProviders = new Dictionary<string, bool>();
                Dictionary<SPUrlZone, SPIisSettings> iisSettings = webApp.IisSettings;

                // The loop walks every SPUrlZone value and probes with TryGetValue, which skips
                // zones that have no IIS settings in this web application.
                foreach (SPUrlZone zone in Enum.GetValues(typeof(SPUrlZone)))
                {
                    SPIisSettings settings;
                    if (iisSettings.TryGetValue(zone, out settings))
                    {
                        var providerName = settings.MembershipProvider;
                        // Zones without a membership provider have an empty or null name and are
                        // skipped.
                        if (!String.IsNullOrEmpty(providerName) && !existingProviders.ContainsKey(providerName))
                        {
                            LogHelper.LogInfo("Found membership provider '{0}'", new object[] { providerName });
                            var provider = new MembershipProvider { Name = providerName, WebApplication = webApp.DisplayName, WebApplicationId = webApp.Id };
                            membershipProviders.Add(provider);
                            existingProviders[providerName] = true;
                        }
                    }
                }
            }

            return membershipProviders;
        }

		/// <summary>
        /// Gets the trusted domain list from remote
        /// </summary>
        /// <param name="readDomainRequest">The read domain request.</param>
        /// <returns></returns>
        [System.ServiceModel.OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ReadDomainListResponse GetTrustedDomainListFromRemote(ReadDomainListRequest readDomainRequest)
        {

            // The requested name is first normalized by ResolveDomainName, which falls back to the
            // local computer's domain when the name is empty or cannot be opened.
            Dictionary<string, TrustedDomain> trustedDomains =
                ADReadManager.GetTrustedDomains(ResolveDomainName(readDomainRequest.DomainName));
            // A null result gives an empty response rather than a fault, so DomainList stays
            // unset.
            if (trustedDomains == null)
            {
                return new ReadDomainListResponse();
            }

            // Each trusted domain and its trust type is written to the log before the values are
            // returned.
            var outbuilder = new StringBuilder();
            foreach (KeyValuePair<string, TrustedDomain> td in trustedDomains)
            {
                outbuilder.AppendLine("Trusted domain >> " + td.Key + ", TrustType: " + td.Value.TrustType);
            }
            LogHelper.LogInfo("GetTrustedDomainListFromRemote\r\n--->Trusted Domain List:\r\n{0}", new object[] { outbuilder.ToString() });
            return new ReadDomainListResponse { DomainList = trustedDomains.Values };
        }

        /// <summary>
        /// retrieves a valid name of the parameter domain
        /// </summary>
        /// <param name="indomainName"></param>
        /// <returns></returns>
        private string ResolveDomainName(string indomainName)
        {
            // An empty name skips both lookups and goes straight to the local computer's domain.
            if (!string.IsNullOrEmpty(indomainName))
            {
                // A case-insensitive match against any domain of the current forest returns the
                // caller's own spelling unchanged, not the forest's spelling.
                DomainCollection allDomains = Forest.GetCurrentForest().Domains;

                foreach (Domain domain in allDomains)
                    if (string.Equals(domain.Name, indomainName, StringComparison.CurrentCultureIgnoreCase))
                        return indomainName; // local domain name can be returned directly

                // local server is in a different domain
                try
                {
                    // For a name outside the forest, opening the domain through a DirectoryContext
                    // yields the name Active Directory reports. Any failure is swallowed so the
                    // local-domain fallback runs.
                    var ctx = new DirectoryContext(DirectoryContextType.Domain, indomainName);
                    var cur = Domain.GetDomain(ctx);
                    return cur.Name;
                }
                catch
                {
                }
            }
            // search in ANY domain of the computer domain
            return GetDomainControllerInfoOfLocalComputer().DomainName;
        }


        /// <summary>
        /// This method validates the username + password in the given domain
        /// </summary>
        /// <param name="inDomainName">The in domain name.</param> 
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns>returns valid domain name will remove any anonymous domain names from the given name</returns>
        [System.ServiceModel.OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetValidNameForDomain(string inDomainName, string username, string password)
        {
            // Any failure, including a failed logon or an unreachable domain, is swallowed and
            // reported as an empty string, so callers must treat an empty result as "not valid".
            try
            {
                // The impersonation object is disposed when the using block ends, after the domain
                // name has been read under the impersonated identity.
                using (var userImp = new UserImpersonation())
                {
                    // Credentials are used only when both are non-empty; otherwise the lookup runs
                    // under the current identity.
                    if (!String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(password))
                    {
                        userImp.ImpersonateUser(inDomainName, username, password);
                    }

                    // The domain is opened by its given name, and Domain.Name is returned in place
                    // of the input.
                    var ctx = new DirectoryContext(DirectoryContextType.Domain, inDomainName);
                    var cur = Domain.GetDomain(ctx);

                    return cur.Name;
                }
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the names of the local computer's domain (or, when it cannot be opened, the source domain) and of the domains it has an outbound trust to.
        /// </summary>
        private IEnumerable<string> GetTrustedDomainNames(string username, string password, string srcDomain)
        {
            // The first attempt uses the local computer's domain; username and password are not
            // used anywhere in this method.
            DomainControllerInfo dcInfo = GetDomainControllerInfoOfLocalComputer();
            string domainName = dcInfo.DomainName;
            Domain domain;

            try
            {
                // The inner try allows one retry with srcDomain. If that also fails, the outer
                // catch returns an empty list.
                try
                {
                    domain = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, domainName));
                }
                catch
                {
                    LogHelper.LogInfo("Could not open domain '{0}', retrying", new object[] { domainName });
                    domainName = srcDomain;
                    domain = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, domainName));
                }

                // The opened domain is appended after the domains it trusts outbound, so
                // it is always the last entry.
                List<string> domainNames = ADServices.GetDomainsNamesWithOutboundTrust(domain);
                domainNames.Add(domain.Name);
                return domainNames;
            }
            catch (Exception)
            {
                // Failure returns an empty list, never null, so GetTrustedDomainsList reports a
                // count of 0.
                return new List<string>(0);
            }
        }

        // Description: Gets a list of all domain names we have an outbound trust too
        /// <summary>
        /// Gets the trusted domains list.
        /// </summary>
        /// <param name="username">The username.</param> 
        /// <param name="password">The password.</param> 
        /// <param name="srcDomain">The src domain name</param>
        /// <returns></returns> 
        [System.ServiceModel.OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<string> GetTrustedDomainsList(string username, string password, string srcDomain)
        {
            LogHelper.LogInfo("Getting the list of trusted domains", new object[0]);
            // The names are copied into a new List so the caller gets a List whatever enumerable
            // GetTrustedDomainNames returns.
            List<string> trustedDomains = new List<string>(GetTrustedDomainNames(username, password, srcDomain));
            LogHelper.LogInfo("Found {0} trusted domains", new object[] { trustedDomains.Count });
            return trustedDomains;
        }


        // Description: Retrieves the group providers users.
        [System.ServiceModel.OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<ADEntity> GetMembershipProviderUsers(string providerName)
        {
            LogHelper.LogInfo("Getting all membership provider users", new object[0]);

            // The method returns on the first zone, in any web application, whose membership
            // provider equals providerName under string.Compare. That comparison is
            // culture-sensitive and case-sensitive. Later matches are never read.
            foreach (SPWebApplication webApp in SPWebService.ContentService.WebApplications)
            {
                Dictionary<SPUrlZone, SPIisSettings> iisSettings = webApp.IisSettings;

                foreach (SPUrlZone zone in Enum.GetValues(typeof(SPUrlZone)))
                {
                    if (iisSettings.ContainsKey(zone))
                    {
                        if (string.Compare(iisSettings[zone].MembershipProvider, providerName) == 0)
                        {
                        // The web.config of the IIS site named by the zone's ServerComment is
                        // opened only to get its file path, which becomes the configuration file
                        // of the isolated AppDomain.
                        System.Configuration.Configuration conf = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration("/", iisSettings[zone].ServerComment, null);

                        LogHelper.LogInfo("Found config file '{0}'", new object[] { conf.FilePath });

                        return ReadProviderUsersIsolated(conf.FilePath, providerName);
                        }
                    }
                }
            }

            // When no zone uses the provider, an empty list is returned.
            return new List<ADEntity>(0);
        }

        /// <summary>
        /// Users are read in a separate AppDomain whose configuration file is the web application's
        /// web.config, so the reader sees that file's provider definitions. The application base is
        /// this assembly's folder so that MembershipUserReader can load there.
        /// </summary>
        private static List<ADEntity> ReadProviderUsersIsolated(string config, string providerName)
        {          
            var setup = new AppDomainSetup
            {
                ApplicationBase = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                DisallowBindingRedirects = false,
                DisallowCodeDownload = true,
                ConfigurationFile = config,

            };

            LogHelper.LogInfo("Creating " + typeof(MembershipUserReader).FullName, new object[0]);
            // The new domain is unloaded after the call whether or not the reader succeeded,
            // because exceptions are caught before Unload runs.
            AppDomain domain = AppDomain.CreateDomain("InDomain", null, setup);

            var userList = new List<ADEntity>(0);
            try
            {
                // The reader is created inside the new domain and unwrapped to a proxy.
                // GetMatchingUsers runs in that domain, and its result is marshaled back.
                userList = ((MembershipUserReader)domain.CreateInstanceFrom(Assembly.GetExecutingAssembly().Location, typeof(MembershipUserReader).FullName).Unwrap()).GetMatchingUsers(providerName);
            }
            catch(Exception ex)
            {
                // On failure the error is only logged, and the empty list is returned.
                LogHelper.LogInfo("Failed to create domain instance of {0}: {1}", new object[] { typeof(MembershipUserReader).FullName, ex });
            }
            
            AppDomain.Unload(domain);

            return userList;
        }

        [System.ServiceModel.OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UpdateSiteQuickLaunch(string siteUrl, string quickLaunch, bool inheritCurrentNavigation, bool includeSubSiteNavigation,
                                          bool includePageNavigation, Hashtable excludedCurrentNavUrlsWithGuid)
        {
           // The site is declared outside the try so the finally block can dispose it even if a
           // later step throws.
           SPWeb site = null;

            try
            {
                site = SharePointUtils.OpenWebByUrl(siteUrl);
                LogHelper.LogInfo("Updating site quick launch -> Site Title: {0}", new object[] { site.Title });

                SafeSetInheritNavigation(site, inheritCurrentNavigation);
                // A failure to update the subsite and page navigation flags is only logged, and
                // the quick launch is still built.
                try
                {
                    DataUtils.GetIOC<IUtilities>().UpdateNavigationFlags(siteUrl, includeSubSiteNavigation, includePageNavigation, false);
                    LogHelper.LogAtLevel(LogLevel.Debug, "Succeccfull Update QuickLaunch for site {0}", new object[] { site.Title });
                }
                catch (Exception ex)
                {
                    LogHelper.LogAtLevel(LogLevel.Debug, "UpdateNavigationFlags  ----> {0}", new object[] { ex });
                }

                /* Create the left navigation */
                var navigationMigrator = DataUtils.GetIOC<INavigationMigrator>();
                // OverrideExisting is true, so the nodes described by quickLaunch replace the
                // site's existing quick launch.
                navigationMigrator.CreateQuickLaunch(site, quickLaunch, new NavigationMigratorSettings {OverrideExisting = true});

                // Exclusion runs only for a non-empty table; the table must not be null, since
                // Count is read directly.
                if (excludedCurrentNavUrlsWithGuid.Count > 0)
                {
                    navigationMigrator.ExcludeHiddenCurrentNavigationNode(site, excludedCurrentNavUrlsWithGuid);
                    LogHelper.LogAtLevel(LogLevel.Debug, "Excluding deactivated urls from current site navigation.", new object[0]);
                }
                else
                {
                    LogHelper.LogAtLevel(LogLevel.Debug, "Skip exclude deactivated urls from current site navigation: {0}", new object[] { site.Title });
                }

                // Update persists the navigation changes on the web before the node-order step,
                // which works from the URL rather than from this SPWeb object.
                site.Update();
                LogHelper.LogInfo("Site quick launch updated", new object[0]);

                // fixing need nodes sorting
                if (SPFarm.Local.BuildVersion.Major == 15)
                {
                    // This step runs only on farms whose build major version is 15. It requires
                    // the resolved migrator to be a NavigationMigrator, and its boolean result is
                    // only logged.
                    LogHelper.LogInfo("Fixing navigation nodes order", new object[0]);
                    if (!(navigationMigrator as NavigationMigrator).Fix2013NodeOrders(siteUrl, quickLaunch))
                        LogHelper.LogInfo("Fixing nodes was failed", new object[0]);
                    else 
                        LogHelper.LogInfo("Fixing nodes was completed", new object[0]);   
                }
            }
            catch (Exception ex)
            {
                // The error is logged, with the URL when one was given, and rethrown as a
                // FaultException carrying ExceptionDetail so that WCF clients receive the message.
                if (!String.IsNullOrEmpty(siteUrl))
                    LogHelper.LogAtLevel(LogLevel.Debug, "RemoteDeployer.UpdateSiteQuickLaunch failed. Site_Url='{0}'. {1}", new object[] { siteUrl, ex });
                else
                    LogHelper.LogAtLevel(LogLevel.Debug, "RemoteDeployer.UpdateSiteQuickLaunch failed. {0}", new object[] { ex });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                if (site != null)
                    site.Dispose();
            }
        }

        /// <summary>
        /// The update site top navigation bar.
        /// </summary>
        /// <param name="siteUrl">The site url.</param>
        /// <param name="topNavigationBar">The top navigation bar.</param>
        /// <param name="includeSubSiteNavigation">The include sub site navigation.</param>
        /// <param name="includePageNavigation">The include page navigation.</param>
        /// <param name="onTopNavigationBar">The on top navigation bar.</param>
        /// <param name="inheritParentNavigationBar">The inherit parent navigation bar.</param>
        /// <param name="isParentDeploySourceNull">The is parent deploy source null.</param>
        /// <param name="excludedUrlsWithGuid">The excluded urls with guid.</param>
        /// <returns>Error Urls</returns>
        [System.ServiceModel.OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<string> UpdateSiteTopNavigationBar(string siteUrl, string topNavigationBar,
                                              bool includeSubSiteNavigation, bool includePageNavigation,
                                              bool onTopNavigationBar, bool inheritParentNavigationBar,
                                              bool isParentDeploySourceNull,Hashtable excludedUrlsWithGuid)
        {
            // The list starts empty, so a run without reported errors returns an empty list rather
            // than null.
            var errorUrls = new List<string>();
            SPWeb site = null;

            try
            {
                site = SharePointUtils.OpenWebByUrl(siteUrl);
                LogHelper.LogInfo("Updating site Global Navigation -> Site Title: {0}", new object[] { site.Title });

                // Create the Top Navigation Bar on the site with the given Navigation nodes XML definition
                LogHelper.LogAtLevel(LogLevel.Debug, "Creating TopNavigationBar for site: {0}", new object[] { site.Title });
                try
                {
                    // The final true argument selects global navigation, where the quick launch
                    // path passes false.
                    DataUtils.GetIOC<IUtilities>().UpdateNavigationFlags(siteUrl, includeSubSiteNavigation, includePageNavigation, true);
                    LogHelper.LogAtLevel(LogLevel.Debug, "Succeccfull Update GlobalNavigationEx flag for site {0}", new object[] { site.Title });
                }
                catch (Exception ex)
                {
                    LogHelper.LogAtLevel(LogLevel.Debug, "UpdateNavigationFlags  ----> {0}", new object[] { ex });
                }

                var navigationMigrator = DataUtils.GetIOC<INavigationMigrator>();
                LogHelper.LogInfo("Building top navigation bar for site: {0}", new object[] { site.Title });
                // onTopNavigationBar, inheritParentNavigationBar and isParentDeploySourceNull are
                // passed to the migrator unchanged.
                navigationMigrator.CreateTopNavigationBar(site, topNavigationBar, 
                    new NavigationMigratorSettings { OverrideExisting = true }, 
                    onTopNavigationBar, 
                    inheritParentNavigationBar, 
                    isParentDeploySourceNull);

                // URLs the migrator reports as failed are returned to the caller instead of
                // raising a fault.
                if (navigationMigrator.ErrorUrl != null)
                {
                    errorUrls = navigationMigrator.ErrorUrl;
                }

                // As in the quick launch path, exclusion runs only for a non-empty, non-null
                // table.
                if (excludedUrlsWithGuid.Count > 0)
                {
                    LogHelper.LogAtLevel(LogLevel.Debug, "Excluding deactivated urls from global navigation for site: {0}", new object[] { site.Title });
                    navigationMigrator.ExcludeHiddenGlobalNavigationNode(site, excludedUrlsWithGuid);
                    LogHelper.LogAtLevel(LogLevel.Debug, "Deactivated urls were excluded from global navigation.", new object[0]);
                }
                else
                {
                    LogHelper.LogAtLevel(LogLevel.Debug, "Skip exclude deactivated urls from global navigation for site: {0}", new object[] { site.Title });
                }
                
                site.Update();
                LogHelper.LogInfo("Scucessfuly update for site {0}", new object[] { site.Title });
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown as a FaultException, so any error URLs
                // collected so far are not returned.
                if (!string.IsNullOrEmpty(siteUrl))
                    LogHelper.LogAtLevel(LogLevel.Debug, "RemoteDeployer.UpdateSiteTopNavigationBar failed. Site_Url='{0}'. {1}", new object[] { siteUrl, ex });
                else
                    LogHelper.LogAtLevel(LogLevel.Debug, "RemoteDeployer.UpdateSiteTopNavigationBar failed. {0}", new object[] { ex });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                if (site != null)
                    site.Dispose();
            }
            // This return is reached only when no exception escaped the try block.
            return errorUrls;
        }
        
        #endregion

        #region IDisposable Members

        /// <summary>
        /// The class holds no resources of its own here; Dispose only suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}

/*
 * Exposes service operations on a SharePoint farm in three groups: finding the membership
 * providers set on web application zones and listing one provider's users, resolving Active
 * Directory domain names and trusts, and rebuilding a site's quick launch or top navigation bar.
 * Listing users goes from GetMembershipProviderUsers, which finds the web.config of the first
 * matching zone, to GetProviderUsersInAppDomain, which reads users in a separate AppDomain
 * configured by that file. GetTrustedDomainsList delegates to GetOutboundTrustDomainNames, and
 * GetTrustedDomainListFromRemote passes its input through ResolveDomainName first. Both navigation
 * methods open an SPWeb, change it through an IOC-resolved navigation migrator, call Update, and
 * dispose the web in a finally block. Failures in the navigation methods are logged and rethrown
 * to callers as FaultException<ExceptionDetail>.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;
using System.Security.Principal;
using System.Security.Authentication;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Talnelio.Common.SPS2007Handler;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region Remote Service Methods
        /// <summary>
        /// Walks every web application in the content service and every SPUrlZone value, collecting
        /// one entry per distinct provider name within each web application. For example, a web
        /// application whose Default and Internet zones both use provider "P" yields one entry, and
        /// a second web application also using "P" yields a second entry carrying that
        /// application's name and Id.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        /// <summary>
        /// Gets the membership providers.
        /// </summary>
        /// <returns>Returns a list of membership porovider names</returns>
        public IEnumerable<MembershipProvider> GetMembershipProviders()
        {
            LogHelper.LogMessage(Resources.RemoteDeployerServiceGetMembershipProviderUsers);

            List<MembershipProvider> membershipProviders = new List<MembershipProvider>();

            foreach (var spWebApp in SPWebService.ContentService.WebApplications)
            {
                Dictionary<SPUrlZone, SPIisSettings> dIISSettings = spWebApp.IisSettings;

                // Created inside the web application loop, so duplicates are collapsed only within
                // one web application, not across the farm.
                Dictionary<string, bool> ProviderNames = new Dictionary<string, bool>();

                MembershipProvider objMembershipProvider;

                foreach (SPUrlZone objZone in Enum.GetValues(typeof(SPUrlZone)))
                {
                    if (dIISSettings.ContainsKey(objZone))
                    {
                        SPIisSettings objIisSettings;

                        if (dIISSettings.TryGetValue(objZone, out objIisSettings))
                        {
                            string sProviderName = objIisSettings.MembershipProvider;

                            
                            // Zones with no membership provider have a null or empty name and add
                            // nothing.
                            if (!string.IsNullOrEmpty(sProviderName))
                            {
                                if (!ProviderNames.ContainsKey(sProviderName))
                                {
                                    LogHelper.LogMessage(Resources.RemoteDeployerServiceAddingMembershipProvider, sProviderName);

                                    objMembershipProvider = new MembershipProvider
                                    {
                                        Name = sProviderName,
                                        WebApplication = spWebApp.DisplayName,
                                        WebApplicationId = spWebApp.Id
                                    };


                                    membershipProviders.Add(objMembershipProvider);

                                    // Records the name so later zones of the same web application
                                    // using it are skipped.
                                    ProviderNames[sProviderName] = true;
                                }
                            }
                        }
                    }
                }
            }
            return membershipProviders;
        }
        /// <summary>
        /// Resolves the requested domain name, reads its trusts through ADReadManager, logs each
        /// trust with its type, and returns the trust objects. When the lookup returns null, the
        /// response is built with DomainList left at its default.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ReadDomainListResponse GetTrustedDomainListFromRemote(ReadDomainListRequest readDomainRequest)
        {
            var existingTrustedDomains = ActiveDirectory.ADReadManager.GetTrustedDomains(ResolveDomainName(readDomainRequest.DomainName));

            if (existingTrustedDomains != null)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                foreach (KeyValuePair<string, TrustedDomain> item in existingTrustedDomains)
                {
                    sb.AppendLine("Existing trusted domain: " + item.Key + " trust type: " + item.Value.TrustType);
                }
                
                LogHelper.LogMessage(Resources.RemoteDeployerServiceGetTrustedDomainListFromRemote, sb.ToString());
                
                return new ReadDomainListResponse()
                {
                    DomainList = existingTrustedDomains.Values
                };
            }

            return new ReadDomainListResponse();
        }

        /// <summary>
        /// Resolution order: a case-insensitive match against the current forest's domains returns
        /// the input unchanged; otherwise Active Directory is asked to locate the domain and its
        /// reported Name is returned, which may differ from the input. A null or empty input, or a
        /// failed lookup, falls back to the local computer's domain.
        /// </summary>
        private string ResolveDomainName(string domainName)
        {
            if(!String.IsNullOrEmpty(domainName))
            {
                foreach (System.DirectoryServices.ActiveDirectory.Domain farmForestDomain in System.DirectoryServices.ActiveDirectory.Forest.GetCurrentForest().Domains)
                {
                    // The caller's spelling is returned, not farmForestDomain.Name, so casing from
                    // the input is kept.
                    if (String.Equals(farmForestDomain.Name, domainName, StringComparison.CurrentCultureIgnoreCase))
                        return domainName;
                }

                // Any failure locating the domain is swallowed so that the local-domain fallback
                // below is reached.
                try
                {
                    return System.DirectoryServices.ActiveDirectory.Domain.GetDomain(
                                new System.DirectoryServices.ActiveDirectory.DirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, domainName)).Name;
                }
                catch
                {
                }
            }

            // Reached for empty input, for a name outside the forest that could not be located,
            // and after a swallowed lookup failure.
            return GetDomainControllerInfoOfLocalComputer().DomainName;
        }

        /// <summary>
        /// Impersonates only when both username and password are non-empty; otherwise the lookup
        /// runs under the current identity. Returns the Name Active Directory reports for the
        /// domain, or an empty string when any step throws. The UserImpersonation object is
        /// disposed when the using block exits, including by the return.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetValidNameForDomain(string inDomainName, string username, string password)
        {
            try
            {
                using (UserImpersonation user = new UserImpersonation())
                {
                    if (!(string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password)))
                            user.ImpersonateUser(inDomainName, username, password);

                    return System.DirectoryServices.ActiveDirectory.Domain.GetDomain(
                                new System.DirectoryServices.ActiveDirectory.DirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, inDomainName)).Name;
                }
            }
            catch (Exception ex)
            {
            }
            return string.Empty; ;
        }


        /// <summary>
        /// Lists the domains the local computer's domain trusts outbound, plus that domain itself.
        /// When the local domain cannot be opened, the source domain is used instead. The username
        /// and password are accepted but not read here.
        /// </summary>
        IEnumerable<string> GetOutboundTrustDomainNames(string username, string password, string srcDomain)
        {
            // The local computer's domain is tried first; srcDomain is only the fallback.
            var thisDomainInfo = GetDomainControllerInfoOfLocalComputer();
            string domainName = thisDomainInfo.DomainName;

            try
            {
                System.DirectoryServices.ActiveDirectory.Domain myDomain;

                try
                {
                    myDomain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(new System.DirectoryServices.ActiveDirectory.DirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain,
                                                                                          domainName));
                }
                catch
                {
                    // The retry uses the source domain; a second failure falls through to the
                    // outer catch.
                    LogHelper.LogMessage(Resources.RemoteDeployerServiceDidNotFindTrustedDomain, domainName);
                    domainName = srcDomain;
                    myDomain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(new System.DirectoryServices.ActiveDirectory.DirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain,
                                                                                          domainName));

                }

                // Own domain's name is appended after its outbound trusts, so it is always the
                // last element of a non-empty result.
                var trustedDomainNames = ADServices.GetDomainsNamesWithOutboundTrust(myDomain);

                trustedDomainNames.Add(myDomain.Name);

                return trustedDomainNames;
            }
            catch (Exception)
            {
                // Any failure, including a failed retry with srcDomain, gives an empty list
                // instead of an exception.
                return new List<string>(0);
            }
        }

        /// <summary>
        /// Copies the names into a new list so the count can be logged and a concrete List
        /// returned.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<string> GetTrustedDomainsList(string username, string password, string srcDomain)
        {
            LogHelper.LogMessage(Resources.RemoteDeployerServiceGetTrustedDomainsList);

            List<string> trustedDomainNames = new List<string>(GetOutboundTrustDomainNames(username, password, srcDomain));

            LogHelper.LogMessage(Resources.RemoteDeployerServiceGetTrustedDomainsListCount, trustedDomainNames.Count);

            return trustedDomainNames;
        }

        /// <summary>
        /// Scans web applications in collection order and zones in enum order, and uses only the
        /// first zone whose provider name equals providerName under string.Compare, which is
        /// case-sensitive. No match in any zone returns an empty list.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<ADEntity> GetMembershipProviderUsers(string providerName)
        {
            LogHelper.LogMessage(Resources.RemoteDeployerServiceGetMembershipProviderUsers);

            foreach (var spWebApp in SPWebService.ContentService.WebApplications)
            {
                Dictionary<SPUrlZone, SPIisSettings> dIISSettings = spWebApp.IisSettings;

                foreach (SPUrlZone objZone in Enum.GetValues(typeof(SPUrlZone)))
                {
                    if (dIISSettings.ContainsKey(objZone))
                    {
                        if (string.Compare(dIISSettings[objZone].MembershipProvider, providerName) == 0)
                        {
                            // Opens the web.config of the IIS site named by the zone's
                            // ServerComment; its file path is what configures the separate
                            // AppDomain.
                            System.Configuration.Configuration config = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration("~/web.config", dIISSettings[objZone].ServerComment, null);

                            LogHelper.LogMessage(Resources.RemoteDeployerServiceGetMembershipProviderUsers3, config.FilePath);

                            // Returning here means later web applications using the same provider
                            // are not read.
                            return GetProviderUsersInAppDomain(config.FilePath, providerName);
                        }

                    }
                }
            }
            return new List<ADEntity>(0);
        }

        /// <summary>
        /// Gets the users from membership provider.
        /// </summary>
        /// <param name="configFilePath">The config file path.</param>
        /// <param name="providerName">Name of the provider.</param>
        private static List<ADEntity> GetProviderUsersInAppDomain(string configFilePath, string providerName)
        {
            // The new AppDomain uses the web application's web.config as its configuration file,
            // so provider settings read inside it come from that file. ApplicationBase is the
            // folder of this assembly, which lets the domain load MembershipUserLister from the
            // same file.
            var setup = new AppDomainSetup
            {
                ApplicationBase = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                DisallowBindingRedirects = false,
                DisallowCodeDownload = true,
                ConfigurationFile = configFilePath
            };

            LogHelper.LogMessage(Resources.RemoteDeployerServiceGetMembershipProviderUsers2);

            // Creating the domain sits outside the try, so a failure here propagates to the caller
            // without an Unload.
            AppDomain ad = AppDomain.CreateDomain("CurrentMembershipProviderDomain",
                                                  null,
                                                  setup);

            var result = new List<ADEntity>(0);

            try
            {
                // Creates the lister inside the new domain from this assembly's path and calls
                // ListMembershipUsers there with providerName.
                result = ((MembershipUserLister)ad.CreateInstanceFrom(
                   System.Reflection.Assembly.GetExecutingAssembly().Location,
                   typeof(MembershipUserLister).FullName).
                   Unwrap()).ListMembershipUsers(providerName);
            }
            catch (Exception ex)
            {
                // A failure is logged with the lister's type name and the empty list is returned
                // instead.
                LogHelper.LogMessage(Resources.RemoteDeployerServiceGetMembershipProviderUsersFromAnotherDomain, typeof(MembershipUserLister).FullName, ex);
            }

            // Runs after both success and a caught failure, because the catch doesn't rethrow.
            AppDomain.Unload(ad);

            return result;
        }

        #endregion

        #region Navigation Service Methods
        /// <summary>
        /// Steps run in order: open the web, set navigation inheritance, update navigation flags,
        /// rebuild the quick launch overriding existing nodes, hide excluded nodes, call Update,
        /// then on farms whose major build version is 15 run an extra node reorder. A null
        /// excludedCurrentNavUrlsWithGuid throws at its Count check, which the catch turns into a
        /// fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UpdateSiteQuickLaunch(string siteUrl,
                                             string quickLaunch,
                                             bool inheritCurrentNavigation,
                                             bool includeSubSiteNavigation,
                                             bool includePageNavigation,
                                             Hashtable excludedCurrentNavUrlsWithGuid)
        {
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);

                LogHelper.LogMessage(Resources.RemoteDeployerServiceUpdateSiteQuickLaunch, web.Title);
                TrySetInheritNavigation(web, inheritCurrentNavigation);

                try
                {
                    // Flag update failures are only logged, so the quick launch is still rebuilt.
                    // The last argument is false here, while the top navigation method passes
                    // true.
                    DataUtils.GetIOC<IUtilities>().UpdateNavigationFlags(siteUrl, includeSubSiteNavigation, includePageNavigation, false);

                    LogHelper.LogLevelMessage(LogLevel.Low, Resources.RemoteDeployerServiceUpdateSiteQuickLaunch1, web.Title);
                }
                catch (Exception ex)
                {
                    LogHelper.LogLevelMessage(LogLevel.Low, Resources.RemoteDeployerServiceUpdateSiteQuickLaunch2, ex);
                }

                var mig = DataUtils.GetIOC<Navigation.INavigationMigrator>();

                mig.CreateQuickLaunch(web, quickLaunch, new Navigation.NavigationMigratorSettings() { OverrideExisting = true });

                // An empty table skips exclusion and only logs that nothing was hidden.
                if (excludedCurrentNavUrlsWithGuid.Count > 0)
                {
                    mig.ExcludeHiddenCurrentNavigationNode(web, excludedCurrentNavUrlsWithGuid);

                    LogHelper.LogLevelMessage(LogLevel.Low, Resources.RemoteDeployerServiceUpdateSiteQuickLaunch3);
                }
                else
                    LogHelper.LogLevelMessage(LogLevel.Low, Resources.RemoteDeployerServiceUpdateSiteQuickLaunch9, web.Title);

                // Persists the web's changes before the version-specific reorder, which is given
                // the URL rather than this SPWeb.
                web.Update();

                LogHelper.LogMessage(Resources.RemoteDeployerServiceUpdateSiteQuickLaunch4);

                if (SPFarm.Local.BuildVersion.Major == 15)
                {
                    LogHelper.LogMessage(Resources.RemoteDeployerServiceUpdateSiteQuickLaunch10);

                    // The resolved migrator must be a Navigation.NavigationMigrator here; any
                    // other type makes the cast null and the call throw, which the catch turns
                    // into a fault. A false result is only logged.
                    if ((mig as Navigation.NavigationMigrator).Fix2013NodeOrders(siteUrl, quickLaunch))
                        LogHelper.LogMessage(Resources.RemoteDeployerServiceUpdateSiteQuickLaunch5);
                    else
                        LogHelper.LogMessage(Resources.RemoteDeployerServiceUpdateSiteQuickLaunch6);
                }

                return;
            }
            catch (Exception ex)
            {
                // The log message chosen depends on whether a site URL was supplied.
                if (!string.IsNullOrEmpty(siteUrl))
                {
                    LogHelper.LogLevelMessage(LogLevel.Low, Resources.RemoteDeployerServiceUpdateSiteQuickLaunch7, siteUrl, ex);
                }
                else
                {
                    LogHelper.LogLevelMessage(LogLevel.Low, Resources.RemoteDeployerServiceUpdateSiteQuickLaunch8, ex);
                }

                // Wraps the exception so service clients receive its detail and message as a typed
                // fault.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // Web is null when OpenWeb itself failed, so only a web that was opened is
                // disposed.
                if (web != null)
                    web.Dispose();
            }
        }

        /// <summary>
        /// Same sequence as UpdateSiteQuickLaunch but for global navigation: flags are updated with
        /// true as the last argument, the top bar is rebuilt with the placement and inheritance
        /// flags, and excluded nodes are hidden. Returns the URLs the migrator reported as errors,
        /// or an empty list when it reported none.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<string> UpdateSiteTopNavigationBar(string siteUrl,
                                             string topNavigationBar,
                                             bool includeSubSiteNavigation,
                                             bool includePageNavigation,
                                             bool onTopNavigationBar,
                                             bool inheritParentNavigationBar,
                                             bool isParentDeploySourceNull,
                                             Hashtable excludedUrlsWithGuid)
        {
            List<string> glErrorUrls = new List<string>();
            SPWeb web = null;

            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                LogHelper.LogMessage(Resources.RemoteDeployerServiceUpdateSiteTopNavigationBar, web.Title );
                LogHelper.LogLevelMessage(LogLevel.Low, Resources.RemoteDeployerServiceUpdateSiteTopNavigationBar1, web.Title);

                try
                {
                    // A failure here is logged with the quick launch message resource and does not
                    // stop the rebuild.
                    DataUtils.GetIOC<IUtilities>().UpdateNavigationFlags(siteUrl, includeSubSiteNavigation, includePageNavigation, true);
                    
                    LogHelper.LogLevelMessage(LogLevel.Low, Resources.RemoteDeployerServiceUpdateSiteTopNavigationBar2, web.Title);
                }
                catch (Exception ex)
                {
                    LogHelper.LogLevelMessage(LogLevel.Low, Resources.RemoteDeployerServiceUpdateSiteQuickLaunch2, ex);
                }

                var mig = DataUtils.GetIOC<Navigation.INavigationMigrator>();

                LogHelper.LogMessage(Resources.RemoteDeployerServiceUpdateSiteTopNavigationBar6, web.Title);

                mig.CreateTopNavigationBar(web, topNavigationBar, new Navigation.NavigationMigratorSettings() { OverrideExisting = true }, onTopNavigationBar, inheritParentNavigationBar, isParentDeploySourceNull);

                // Read right after CreateTopNavigationBar, so it holds errors from building the
                // bar and not from the later exclusion step.
                if (mig.ErrorUrl != null)
                    glErrorUrls = mig.ErrorUrl;

                // A null excludedUrlsWithGuid throws here and is returned to the caller as a
                // fault.
                if (excludedUrlsWithGuid.Count > 0)
                {
                    LogHelper.LogLevelMessage(LogLevel.Low, Resources.RemoteDeployerServiceUpdateSiteTopNavigationBar3, web.Title);

                    mig.ExcludeHiddenGlobalNavigationNode(web, excludedUrlsWithGuid);

                    LogHelper.LogLevelMessage(LogLevel.Low, Resources.RemoteDeployerServiceUpdateSiteTopNavigationBar7);
                }
                else
                    LogHelper.LogLevelMessage(LogLevel.Low, Resources.RemoteDeployerServiceUpdateSiteTopNavigationBar4, web.Title);

                // Changes are saved only after both the rebuild and the exclusion step succeed.
                web.Update();

                LogHelper.LogMessage(Resources.RemoteDeployerServiceUpdateSiteTopNavigationBar5, web.Title);

                return glErrorUrls;
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(siteUrl))
                {
                    LogHelper.LogLevelMessage(LogLevel.Low, Resources.RemoteDeployerServiceUpdateSiteTopNavigationBar8, siteUrl, ex);
                }
                else
                {
                    LogHelper.LogLevelMessage(LogLevel.Low, Resources.RemoteDeployerServiceUpdateSiteTopNavigationBar9, ex);
                }

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                if (web != null)
                    web.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// Releases no resources; it only stops the finalizer from running for this instance.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}

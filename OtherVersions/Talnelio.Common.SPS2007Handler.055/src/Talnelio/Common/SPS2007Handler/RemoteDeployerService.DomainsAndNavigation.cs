/*
 * Exposes remote operations for inspecting a SharePoint farm and Active Directory, and for
 * rebuilding a site's navigation. The provider methods walk every web application and each of its
 * IIS zones. User lookup loads a matching zone's web.config into a separate AppDomain and runs the
 * collector there. Domain methods resolve names against the current forest or the local computer's
 * domain and return empty results instead of throwing. The two navigation methods open an SPWeb,
 * apply flags and the migrator, call Update, dispose the web in finally and turn any failure into
 * a FaultException<ExceptionDetail> for the remote caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.ServiceModel;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Talnelio.Common;
using Talnelio.Common.ActiveDirectory;
using Talnelio.Common.SPS2007Handler.Navigation;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public IEnumerable<MembershipProvider> GetMembershipProviders()
        {
            Dictionary<string, bool> processedProviders = null;
            Dictionary<SPUrlZone, SPIisSettings> zones = null;
            MembershipProvider membershipProvider = null;

            List<MembershipProvider> uniqueProviders = new List<MembershipProvider>();

            LogHelper.WriteInfoLog(StringResolver.GetString(57769), new object[0]);

            foreach (SPWebApplication webApplication in SPWebService.ContentService.WebApplications)
            {
                zones = webApplication.IisSettings;

                // A fresh set for each web application, so a name is tracked only across the zones
                // of the current one.
                processedProviders = new Dictionary<string, bool>();

                // Every SPUrlZone value is tried, and zones that have no IIS settings on this web
                // application are skipped by TryGetValue.
                foreach (SPUrlZone zone in Enum.GetValues(typeof(SPUrlZone)))
                {
                    SPIisSettings iisSettings;
                    if (zones.TryGetValue(zone, out iisSettings))
                    {
                        string providerName = iisSettings.MembershipProvider;

                        if (string.IsNullOrEmpty(providerName) == false)
                        {
                            if (processedProviders.ContainsKey(providerName) == false)
                            {
                                LogHelper.WriteInfoLog(StringResolver.GetString(57841), new object[] { providerName });

                                // Tags the entry with the first web application and zone, in enum
                                // order, where the provider name was found.
                                membershipProvider = new MembershipProvider()
                                {
                                    Name = providerName,
                                    WebApplication = webApplication.DisplayName,
                                    WebApplicationId = webApplication.Id
                                };

                                uniqueProviders.Add(membershipProvider);

                                processedProviders[providerName] = true;
                            }
                        }
                    }
                }
            }

            return uniqueProviders;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ReadDomainListResponse GetTrustedDomainListFromRemote(ReadDomainListRequest readDomainRequest)
        {
            // The requested name is resolved first, so an empty or unknown name falls back to the
            // local computer's domain.
            Dictionary<string, TrustedDomain> trustedDomains = ADReadManager.GetTrustedDomains(this.ResolveDomainName(readDomainRequest.DomainName));

            // A null result from the AD read gives a response whose DomainList is left unset, not
            // an error.
            if (trustedDomains == null)
            {
                return new ReadDomainListResponse();
            }

            StringBuilder sb = new StringBuilder();
            // Builds one log line per trusted domain with its name and trust type, written in a
            // single log entry.
            foreach (var trustedDomain in trustedDomains)
            {
                sb.AppendLine(StringResolver.GetString(58919) + trustedDomain.Key + StringResolver.GetString(58926) + trustedDomain.Value.TrustType);
            }

            LogHelper.WriteInfoLog(StringResolver.GetString(58928), new object[] { sb.ToString() });

            return new ReadDomainListResponse()
            {
                DomainList = trustedDomains.Values
            };
        }

        /// <summary>
        /// An empty name, or one that cannot be reached, resolves to the local computer's domain. A
        /// match in the current forest returns the input exactly as given, with its casing kept. A
        /// domain outside the forest that can be reached returns the name reported by the
        /// directory.
        /// </summary>
        private string ResolveDomainName(string domainName)
        {
            if (string.IsNullOrEmpty(domainName) == false)
            {
                foreach (Domain domain in Forest.GetCurrentForest().Domains)
                {
                    if (string.Equals(domain.Name, domainName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return domainName;
                    }
                }

                // Failures of this lookup are swallowed so the method can fall through to the
                // local domain.
                try
                {
                    Domain toReturn = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, domainName));
                    return toReturn.Name;
                }
                catch
                {
                }
            }

            return this.GetDomainControllerInfoOfLocalComputer().DomainName;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetValidNameForDomain(string inDomainName, string username, string password)
        {
            try
            {
                using (UserImpersonation impersonationLogic = new UserImpersonation())
                {
                    if (string.IsNullOrEmpty(username) == false && string.IsNullOrEmpty(password) == false)
                    {
                        impersonationLogic.ImpersonateUser(inDomainName, username, password);
                    }

                    // The value is returned from inside the using block, so the impersonation is
                    // disposed after the name is read.
                    return Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, inDomainName)).Name;
                }
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// The username and password are not used here; trusts are read from the local computer's
        /// own domain. The fallback retries with the source domain, and a second failure reaches
        /// the outer catch and yields an empty list.
        /// </summary>
        private IEnumerable<string> GetOutboundTrustedDomains(string username, string password, string srcDomain)
        {
            Domain rootDomain = null;

            // This call sits outside the try, so a failure here is not turned into an empty list.
            DomainControllerInfo dci = GetDomainControllerInfoOfLocalComputer();

            string currentDomainName = dci.DomainName; //destination domain name

            try
            {
                try
                {
                    rootDomain = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, currentDomainName));
                }
                catch
                {
                    LogHelper.WriteInfoLog(StringResolver.GetString(58991), new object[] { currentDomainName });

                    currentDomainName = srcDomain;

                    rootDomain = Domain.GetDomain(
                        new DirectoryContext(DirectoryContextType.Domain, currentDomainName));
                }

                List<string> result = ADServices.GetDomainsNamesWithOutboundTrust(rootDomain);

                // The domain actually used, local or source, is added last, so a successful call
                // always returns at least that one name.
                result.Add(rootDomain.Name);

                return result;
            }
            catch (Exception)
            {
                return new List<string>(0);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<string> GetTrustedDomainsList(string username, string password, string srcDomain)
        {
            LogHelper.WriteInfoLog(StringResolver.GetString(59029), new object[0]);

            List<string> domains = new List<string>(this.GetOutboundTrustedDomains(username, password, srcDomain));

            LogHelper.WriteInfoLog(StringResolver.GetString(59112), new object[] { domains.Count });

            return domains;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<ADEntity> GetMembershipProviderUsers(string providerName)
        {
            List<ADEntity> users;

            LogHelper.WriteInfoLog(StringResolver.GetString(57769), new object[0]);

            foreach (SPWebApplication webApplication in SPWebService.ContentService.WebApplications)
            {
                Dictionary<SPUrlZone, SPIisSettings> zones = webApplication.IisSettings;

                foreach (SPUrlZone zone in Enum.GetValues(typeof(SPUrlZone)))
                {
                    if (zones.ContainsKey(zone) == false)
                    {
                        continue;
                    }

                    // The comparison is case-sensitive, so the name must match the configured
                    // value exactly in case.
                    if (string.Compare(zones[zone].MembershipProvider, providerName) != 0)
                    {
                        continue;
                    }

                    // The zone's ServerComment identifies the IIS site whose web.config is opened.
                    // The provider's settings are read from that file.
                    System.Configuration.Configuration config = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration(StringResolver.GetString(12761), zones[zone].ServerComment, null);

                    LogHelper.WriteInfoLog(StringResolver.GetString(59193), new object[] { config.FilePath });

                    users = QueryMembershipUsersInIsolatedDomain(config.FilePath, providerName);

                    return users;
                }
            }

            return new List<ADEntity>(0);
        }

        private static List<ADEntity> QueryMembershipUsersInIsolatedDomain(string webConfigPath, string providerName)
        {
            // Starts empty, so a failure inside the isolated domain returns no users rather than
            // throwing.
            List<ADEntity> users = new List<ADEntity>(0);

            // The new domain uses the web application's web.config as its configuration file, so
            // the provider's settings from that file are visible there. The base is set to this
            // assembly's folder so the collector type can be loaded.
            AppDomainSetup domainInfo = new AppDomainSetup()
            {
                ApplicationBase = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                DisallowBindingRedirects = false,
                DisallowCodeDownload = true,
                ConfigurationFile = webConfigPath
            };

            LogHelper.WriteInfoLog(StringResolver.GetString(59254), new object[0]);

            AppDomain ad = AppDomain.CreateDomain(StringResolver.GetString(59309), null, domainInfo);

            try
            {
                // Creates the collector inside the new domain from this same assembly and calls it
                // through the unwrapped object. The collected list is passed back to this domain.
                users = ((MembershipUserCollector)ad.CreateInstanceFrom(System.Reflection.Assembly.GetExecutingAssembly().Location, typeof(MembershipUserCollector).FullName).Unwrap()).CollectMembershipUsers(providerName);
            }
            catch (Exception originalException)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(59319), new object[] { typeof(MembershipUserCollector).FullName, originalException });
            }

            // Runs after the try/catch on both success and a caught failure, so the temporary
            // domain and the web.config it loaded are released.
            AppDomain.Unload(ad);

            return users;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UpdateSiteQuickLaunch(string siteUrl, string quickLaunch,
            bool inheritCurrentNavigation, bool includeSubSiteNavigation, bool includePageNavigation, Hashtable excludedCurrentNavUrlsWithGuid)
        {
            SPWeb site = null;

            try
            {
                site = SharePointUtils.OpenWeb(siteUrl);

                LogHelper.WriteInfoLog(StringResolver.GetString(59285), new object[] { site.Title });

                // Enables\Disables QuickLaunch Neviagation inheritance
                this.TrySetInheritNavigation(site, inheritCurrentNavigation);

                try
                {
                    // The last argument is false here and true in UpdateSiteTopNavigationBar. A
                    // failure in this step is only logged, and the rebuild goes on.
                    DataUtils.GetIOC<IUtilities>().UpdateNavigationFlags(siteUrl, includeSubSiteNavigation, includePageNavigation, false);
                    LogHelper.WriteLevelLog(LogLevel.INFO, StringResolver.GetString(59377), new object[] { site.Title });
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLevelLog(LogLevel.INFO, StringResolver.GetString(58402), new object[] { ex });
                }

                INavigationMigrator retnav = DataUtils.GetIOC<INavigationMigrator>();

                // OverrideExisting makes the quick launch get rebuilt from the quickLaunch value
                // instead of being merged into the existing nodes.
                retnav.CreateQuickLaunch(site, quickLaunch, new NavigationMigratorSettings() { OverrideExisting = true });

                // A non-empty table triggers exclusion of those nodes. An empty table only logs; a
                // null table throws and ends in the fault below.
                if (excludedCurrentNavUrlsWithGuid.Count > 0)
                {
                    retnav.ExcludeHiddenCurrentNavigationNode(site, excludedCurrentNavUrlsWithGuid);
                    LogHelper.WriteLevelLog(LogLevel.INFO, StringResolver.GetString(58397), new object[0]);
                }
                else
                {
                    LogHelper.WriteLevelLog(LogLevel.INFO, StringResolver.GetString(58535), new object[] { site.Title });
                }

                // Persists the navigation changes made above to the site.
                site.Update();

                LogHelper.WriteInfoLog(StringResolver.GetString(58523), new object[0]);

                if (SPFarm.Local.BuildVersion.Major == 15)
                {
                    LogHelper.WriteInfoLog(StringResolver.GetString(58560), new object[0]);

                    // This step works only when the migrator resolved from the container is a
                    // NavigationMigrator. It is given the URL and the quickLaunch value, not the
                    // open SPWeb.
                    if ((retnav as NavigationMigrator).Fix2013NodeOrders(siteUrl, quickLaunch))
                    {
                        LogHelper.WriteInfoLog(StringResolver.GetString(58674), new object[0]);
                    }
                    else
                    {
                        LogHelper.WriteInfoLog(StringResolver.GetString(58737), new object[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                if (string.IsNullOrEmpty(siteUrl) == false)
                {
                    LogHelper.WriteLevelLog(LogLevel.INFO, StringResolver.GetString(58706), new object[] { siteUrl, ex });
                }
                else
                {
                    LogHelper.WriteLevelLog(LogLevel.INFO, StringResolver.GetString(58766), new object[] { ex });
                }

                // Wraps the error so the remote caller receives its details as a WCF fault rather
                // than a generic one.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                if (site != null)
                {
                    // The SPWeb opened above is always disposed here, whether the update succeeded
                    // or failed.
                    site.Dispose();
                }
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<string> UpdateSiteTopNavigationBar(string siteUrl, string topNavigationBar,
            bool includeSubSiteNavigation, bool includePageNavigation, bool onTopNavigationBar, bool inheritParentNavigationBar, bool isParentDeploySourceNull, Hashtable excludedUrlsWithGuid)
        {
            List<string> errorMsgs = new List<string>();

            SPWeb site = null;

            try
            {
                site = SharePointUtils.OpenWeb(siteUrl);

                LogHelper.WriteInfoLog(StringResolver.GetString(58870), new object[] { site.Title });
                LogHelper.WriteLevelLog(LogLevel.INFO, StringResolver.GetString(10831), new object[] { site.Title });

                try
                {
                    DataUtils.GetIOC<IUtilities>().UpdateNavigationFlags(siteUrl, includeSubSiteNavigation, includePageNavigation, true);
                    LogHelper.WriteLevelLog(LogLevel.INFO, StringResolver.GetString(58840), new object[] { site.Title });
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLevelLog(LogLevel.INFO, StringResolver.GetString(58402), new object[] { ex });
                }

                INavigationMigrator retnav = DataUtils.GetIOC<INavigationMigrator>();

                LogHelper.WriteInfoLog(StringResolver.GetString(59914), new object[] { site.Title });

                retnav.CreateTopNavigationBar(site, topNavigationBar,
                    settings: new NavigationMigratorSettings() { OverrideExisting = true },
                    onTopNavigationBar: onTopNavigationBar, inheritParentNavigationBar: inheritParentNavigationBar, isParentDeploySourceNull: isParentDeploySourceNull);

                // The returned list becomes the migrator's own ErrorUrl list, not a copy of it.
                if (retnav.ErrorUrl != null)
                {
                    errorMsgs = retnav.ErrorUrl;
                }

                // Hidden global navigation nodes are excluded only when the table has entries. An
                // empty table just logs and skips the step.
                if (excludedUrlsWithGuid.Count > 0)
                {
                    LogHelper.WriteLevelLog(LogLevel.INFO, StringResolver.GetString(60018), new object[] { site.Title });

                    retnav.ExcludeHiddenGlobalNavigationNode(site, excludedUrlsWithGuid);
                    LogHelper.WriteLevelLog(LogLevel.INFO, StringResolver.GetString(60074), new object[0]);
                }
                else
                {
                    LogHelper.WriteLevelLog(LogLevel.INFO, StringResolver.GetString(60149), new object[] { site.Title });
                }

                site.Update();

                LogHelper.WriteInfoLog(StringResolver.GetString(60164), new object[] { site.Title });
            }
            catch (Exception ex)
            {
                if (string.IsNullOrEmpty(siteUrl) == false)
                {
                    LogHelper.WriteLevelLog(LogLevel.INFO, StringResolver.GetString(60269), new object[] { siteUrl, ex });
                }
                else
                {
                    LogHelper.WriteLevelLog(LogLevel.INFO, StringResolver.GetString(60324), new object[] { ex });
                }

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                if (site != null)
                {
                    site.Dispose();
                }
            }

            return errorMsgs;
        }
        /// <summary>
        /// Only suppresses finalization. This method releases no resources of its own.
        /// </summary>
        public void Dispose() { GC.SuppressFinalize(this); }
    }
}

/*
 * Exposes service operations that read identity data from the SharePoint farm and Active
 * Directory, and that rebuild a site's navigation. The membership provider operations walk each
 * web application's IIS settings zone by zone. User lookup loads the matching web.config into a
 * separate AppDomain so that the provider is configured from that file. Domain operations check
 * names against the current forest or query Active Directory directly, and fall back to the local
 * computer's domain. The navigation operations open the web, set flags through an IUtilities
 * service, hand the build to an INavigationMigrator, then call web.Update, log and rethrow any
 * failure as a FaultException<ExceptionDetail>, and dispose the web in finally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Text;
using Microsoft.SharePoint.Administration;
using Talnelio.Common;
using System.ServiceModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing;
using NSR = Talnelio.Common.SPS2007Handler.Navigation;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable 
    {
        #region IRemoteDeployer Members
        /// <summary>
        /// Retrive membership providers from IIS settings
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public IEnumerable<MembershipProvider> GetMembershipProviders()
        {
			LogHelper.LogInfo("GetMembershipProviders..");

            Dictionary<string, bool> membershipProviderNames = null; 

            List<MembershipProvider> result = new List<MembershipProvider>(); 
            
            foreach (SPWebApplication webApp in SPWebService.ContentService.WebApplications)
            {
                // The name set is recreated for each web application. A provider used by two web
                // applications therefore yields two entries, one per application, while several
                // zones of one application sharing a provider yield a single entry.
                membershipProviderNames = new Dictionary<string, bool>();
                
                Dictionary<SPUrlZone, SPIisSettings> iisSettingsCollection = webApp.IisSettings;

                foreach (SPUrlZone zone in Enum.GetValues(typeof(SPUrlZone)))
                {
                    SPIisSettings spIisSettings;

                    // Zones the web application is not extended to have no IIS settings entry and
                    // are skipped.
                    if (iisSettingsCollection.TryGetValue(zone, out spIisSettings))	
                    {
                        string memberPrivider = spIisSettings.MembershipProvider;

                        if (!String.IsNullOrEmpty(memberPrivider))	
                        {
                            if (!membershipProviderNames.ContainsKey(memberPrivider))
                            {
								
                                LogHelper.LogInfo("Member privider copied to target: {0}", memberPrivider);

                                MembershipProvider mpNew = new MembershipProvider()
                                {
                                    Name = memberPrivider,
                                    WebApplication = webApp.DisplayName,
                                    WebApplicationId = webApp.Id
                                };
                                result.Add(mpNew);

                                
                                // Only the key is ever checked, so the dictionary works as a set
                                // of names already added for this web application.
                                membershipProviderNames[memberPrivider] = true;
                            }
                        }
                    }
                }
            }
			
            return result;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ReadDomainListResponse GetTrustedDomainListFromRemote(ReadDomainListRequest readDomainRequest)
        {
            // When ADReadManager returns null, the response is empty and its DomainList is left
            // unset.
            Dictionary<string, TrustedDomain> domainCollection = ADReadManager.GetTrustedDomains(ResolveDomainName(readDomainRequest.DomainName));
            if (domainCollection == null)
            {
                return new ReadDomainListResponse();
            }

            StringBuilder domains = new StringBuilder();
            // This loop only builds the log text, one line per key with its trust type.
            foreach (KeyValuePair<string, TrustedDomain> item in domainCollection)
            {
                domains.AppendLine("key: " + item.Key + " value: " + item.Value.TrustType);
            }

            LogHelper.LogInfo("Domain Trust List  :\r\n{0}", domains.ToString());
            
            // Only the dictionary values are returned; the keys appear in the log alone.
            return new ReadDomainListResponse() { DomainList = domainCollection.Values };
        }

        /// <summary>
        /// A name that matches a domain of the current forest (culture-aware, ignoring case) is
        /// returned exactly as passed in. Otherwise Active Directory is asked for the domain and
        /// its own Name is returned. A null or empty input, or any failure, yields the local
        /// computer's domain.
        /// </summary>
        private string ResolveDomainName(string domain)
        {
            if (!String.IsNullOrEmpty(domain))
            {
                foreach (Domain item in Forest.GetCurrentForest().Domains)
                {
                    if (String.Equals(item.Name, domain, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return domain;
                    }
                }

                // Any exception from the lookup is swallowed, so control falls through to the
                // local domain.
                try
                {
                    DirectoryContext directoryContext = new DirectoryContext(DirectoryContextType.Domain, domain);
                    return Domain.GetDomain(directoryContext).Name;
                }
                catch
                {
                    // domain may has two way trust or domain being moved 
                }
            }

            // return local domain.
            return GetDomainControllerInfoOfLocalComputer().DomainName;
        }

        /// <summary>
        /// Returns the name Active Directory reports for the domain, or an empty string on any
        /// failure. Impersonation happens only when both username and password are non-empty;
        /// otherwise the lookup runs under the current identity. The using block ends the
        /// impersonator's scope before the result reaches the caller.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetValidNameForDomain(string inDomainName, string username, string password)
        {
            try
            {
                using (UserImpersonation impersonator = new UserImpersonation())
                {
                    if (!String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(password))
                    {
                        impersonator.ImpersonateUser(inDomainName, username, password);
                    }

                    DirectoryContext directoryContext = new DirectoryContext(DirectoryContextType.Domain, inDomainName);
                    return Domain.GetDomain(directoryContext).Name;
                }
            }
            catch (Exception)
            { 
            
            }

            return string.Empty;
        }

        private IEnumerable<string> ListTrustedDomainNames(string username, string password, string srcDomain)
        {
            
            Domain currentDomain;

            // The search starts from the local computer's domain.
            DomainControllerInfo domainContrlInfo = GetDomainControllerInfoOfLocalComputer();
            
            string domainName = domainContrlInfo.DomainName;
            try
            {
                // If the local domain cannot be bound, srcDomain is tried instead. A failure there
                // reaches the outer catch and yields an empty list.
                try
                {
                    currentDomain = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, domainName));
                }
                catch
                {
                    LogHelper.LogInfo(@"Current domain - ""{0}"" is not security principal so using domain passed - """, domainName);
                    domainName = srcDomain;
                    currentDomain = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, domainName));
                }

                List<string> domainList = ADServices.GetDomainsNamesWithOutboundTrust(currentDomain);
                // The starting domain is appended after its outbound-trust domains, so a
                // successful call returns at least one name.
                domainList.Add(currentDomain.Name);
                return domainList;
            }
            catch (Exception)
            {
                return new List<string>(0);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<string> GetTrustedDomainsList(string username, string password, string srcDomain)
        {
			LogHelper.LogInfo("RemoteDeployerService. GetTrustedDomainsList");

            // The names are copied into a List to match the return type.
            List<string> domainNamesList = new List<string>(ListTrustedDomainNames(username, password, srcDomain));

            LogHelper.LogInfo("Retrieved {0} domains", domainNamesList.Count);

            return domainNamesList;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<ADEntity> GetMembershipProviderUsers(string providerName)
        {
            LogHelper.LogInfo("GetMembershipProviders..");

            foreach (SPWebApplication webApp in SPWebService.ContentService.WebApplications)
            {
                Dictionary<SPUrlZone, SPIisSettings> iisSettingsCollection = webApp.IisSettings;

                // Only the first web application and zone whose provider name equals providerName
                // (String.Compare, case-sensitive) is used. If nothing matches, an empty list is
                // returned.
                foreach (SPUrlZone zone in Enum.GetValues(typeof(SPUrlZone)))
                {
                    if (iisSettingsCollection.ContainsKey(zone))
                    {
                        if (String.Compare(iisSettingsCollection[zone].MembershipProvider, providerName) == 0)
                        {
                            // Opens the root "/" configuration of the IIS site named by
                            // ServerComment. Its FilePath is the web.config that configures the
                            // child AppDomain.
                            Configuration config = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration("/", iisSettingsCollection[zone].ServerComment, null);

                            LogHelper.LogInfo("Web.config file{0} configuration detected", config.FilePath);

                            return ReadUsersInAppDomain(config.FilePath, providerName);
                        }
                    }
                }
            }
            return new List<ADEntity>(0);
        }

        /// <summary>
        /// Get membership provider users in a new created sub appdomain with web config subsituting hostdomain config
        /// </summary>
        private static List<ADEntity> ReadUsersInAppDomain(string filePath, string providerName)
        {
            List<ADEntity> userCollection = null;

            // ApplicationBase is this assembly's folder, so the finder type can load in the new
            // domain. ConfigurationFile makes that domain read its configuration, including the
            // membership provider, from the site's web.config.
            AppDomainSetup psi = new AppDomainSetup();
            psi.ApplicationBase = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            psi.DisallowBindingRedirects = false;
            psi.DisallowCodeDownload = true;
            psi.ConfigurationFile = filePath;

            LogHelper.LogInfo("MemberShipProviderSupportObject Object is Loaded in newAppdomain");

            AppDomain ad = AppDomain.CreateDomain("MemberShipProvider", null, psi);

            // This empty list is the result whenever creating or calling the finder throws.
            userCollection = new List<ADEntity>(0);
            try
            {
                // The finder is created from this assembly's file inside the new domain and
                // unwrapped here. FindUsersByName is then called with the provider name.
                userCollection = ((MembershipUserFinder)ad.CreateInstanceFrom(System.Reflection.Assembly.GetExecutingAssembly().Location, typeof(MembershipUserFinder).FullName).Unwrap()).FindUsersByName(providerName);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Type:{0} invoke failed in new AppDomain, {1} ", typeof(MembershipUserFinder).FullName, ex);
            }

            // The domain is unloaded after both success and a caught failure, so the loaded
            // web.config does not stay in this process.
            AppDomain.Unload(ad);

            return userCollection;
        }


		#endregion
		#region Sites Sync

		
		/// <summary>
		/// Steps run in order: open the web, set navigation inheritance, and update the flags (a
		/// failure here is only logged). Then build the quick launch over any existing one, exclude
		/// hidden nodes, and save with web.Update. On SharePoint 2013, node order is fixed
		/// afterwards. Any other exception is logged and rethrown as a fault.
		/// </summary>
		[OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public void UpdateSiteQuickLaunch(string siteUrl, string quickLaunch, bool inheritCurrentNavigation,
											bool includeSubSiteNavigation, bool includePageNavigation,
											Hashtable excludedCurrentNavUrlsWithGuid)
		{
			SPWeb web = null;
			try
			{
				web = SharePointHelper.OpenWeb(siteUrl);

			    LogHelper.LogInfo("Syncing Quick Launch navigation on the web {0}", web.Title);

			    TrySetInheritNavigation(web, inheritCurrentNavigation);

			    try
				{
                    // The last argument is false here, while the top navigation sync passes true.
                    DataUtils.GetIOC<IUtilities>().UpdateNavigationFlags(siteUrl, includeSubSiteNavigation, includePageNavigation, false);

					LogHelper.LogWithLevel(LogLevel.Finish, "Navigation flags syncing done on the web - {0}", web.Title);

				}
				catch (Exception exception)
				{
					LogHelper.LogWithLevel(LogLevel.Finish, "Exception: {0}", exception);
				}

				NSR.INavigationMigrator navigationMigrator = DataUtils.GetIOC<NSR.INavigationMigrator>(); 
                // OverrideExisting = true replaces the web's current quick launch instead of
                // merging into it.
                navigationMigrator.CreateQuickLaunch(web, quickLaunch, new NSR.NavigationMigratorSettings() { OverrideExisting = true});

                // A null hashtable throws here, and the outer catch turns that into a fault.
                if (excludedCurrentNavUrlsWithGuid.Count > 0)
                {
                    navigationMigrator.ExcludeHiddenCurrentNavigationNode(web, excludedCurrentNavUrlsWithGuid);
                    LogHelper.LogWithLevel(LogLevel.Finish, "Hidden current navigation nodes excluded.");
                }
                else
                {
                    LogHelper.LogWithLevel(LogLevel.Finish, "Exclude tracker is empty for the web - {0}.", web.Title);
                }

                // Saves the web after both the quick launch build and the exclusions are done.
                web.Update();

                LogHelper.LogInfo("Quick Launch navigation updated.");
                
				// A build version major of 15 selects SharePoint 2013. Other versions skip the
				// renumbering step.
				if (SPFarm.Local.BuildVersion.Major == 15) //SharePoint 2013
				{
                    LogHelper.LogInfo("Checking for Excluded items...");
                    // Fix2013NodeOrders is declared on the concrete NavigationMigrator, so the
                    // resolved interface is cast to that type. The call works from siteUrl, not
                    // from the web opened above.
                    if ((navigationMigrator as NSR.NavigationMigrator).Fix2013NodeOrders(siteUrl, quickLaunch))
                    {
                        LogHelper.LogInfo("Renumbered 2013 quicklaunch nodes.");
                    }
                    else
                    {
                        LogHelper.LogInfo("FAILED to renumber 2013 quicklaunch nodes. Mandatory excluded sort orders are used");
                    }
                }
			}
			catch (Exception ex)
			{
			    if (!String.IsNullOrEmpty(siteUrl))
			    {
			        LogHelper.LogWithLevel(Talnelio.Common.LogLevel.Finish, "SiteUrl - {0} Message:{1}", siteUrl, ex);
			    }
			    else
			    {
                    LogHelper.LogWithLevel(Talnelio.Common.LogLevel.Finish, "Message:{0}", ex);    
			    }
				

				// Wrapping the exception in ExceptionDetail sends the exception details to the WCF
				// client as a typed fault, with the original message as the fault reason.
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);

			}
			finally
			{
				// web stays null when OpenWeb throws, so only a web that was actually opened is
				// disposed, on both success and failure.
				if (web != null)
				{
					web.Dispose();
				}

			}
		}

        /// <summary>
        /// Syncs the top navigation bar of the site and returns the URLs reported as failed.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
		public List<string> UpdateSiteTopNavigationBar(string siteUrl, string topNavigationBar,
														bool includeSubSiteNavigation, bool includePageNavigation,
														bool onTopNavigationBar, bool inheritParentNavigationBar,
														bool isParentDeploySourceNull,
														Hashtable excludedUrlsWithGuid)
		{
			// Follows the same order as the quick launch sync, with flags passed as true. It
			// returns the migrator's ErrorUrl list, or an empty list when ErrorUrl is null.
			SPWeb web = null;

		    List<string> urlList = new List<string>();
            
			try
			{
				web = SharePointHelper.OpenWeb(siteUrl);

				LogHelper.LogInfo("Syncing Global navigation on the web {0}", web.Title);
				LogHelper.LogWithLevel(LogLevel.Finish, "UpdateSiteTopNavigationBar - web: {0}", web.Title);
				try
				{
				    DataUtils.GetIOC<IUtilities>().UpdateNavigationFlags(siteUrl, includeSubSiteNavigation, includePageNavigation, true);
					LogHelper.LogWithLevel(LogLevel.Finish, "Navigation flags syncing done on the web - {0}", web.Title);
				}
				catch (Exception ex)
				{
					LogHelper.LogWithLevel(LogLevel.Finish, "Exception: {0}", ex);
				}
				
				NSR.INavigationMigrator navigationMigrator = DataUtils.GetIOC<NSR.INavigationMigrator>(); 
                LogHelper.LogInfo("Creating top navigation bar on the web {0}.", web.Title);
                navigationMigrator.CreateTopNavigationBar(web, topNavigationBar,
                         new NSR.NavigationMigratorSettings() { OverrideExisting = true }, onTopNavigationBar, inheritParentNavigationBar, isParentDeploySourceNull);

                // ErrorUrl is read right after CreateTopNavigationBar, before the exclusion step,
                // and that list object is returned as is.
                if (navigationMigrator.ErrorUrl != null)
                {
                    urlList = navigationMigrator.ErrorUrl;    
                }
                

				// A null hashtable throws here and reaches the outer catch as a fault.
				if (excludedUrlsWithGuid.Count > 0)
				{
					LogHelper.LogWithLevel(LogLevel.Finish, "Found hidden items while parsing on the web - {0}.", web.Title);
					
                    navigationMigrator.ExcludeHiddenGlobalNavigationNode(web, excludedUrlsWithGuid);
                    LogHelper.LogWithLevel(LogLevel.Finish, "Hidden global navigation nodes excluded.");
				}
				else
				{
					LogHelper.LogWithLevel(LogLevel.Finish, "Exclude tracker is empty for the web - {0}.", web.Title);
				}

				// The save happens after the exclusions. A failure in the save throws before the
				// URL list is returned.
				web.Update();                
                LogHelper.LogInfo("Done top navigation migration for the web : {0}.", web.Title);

			}
			catch (Exception ex)
			{
			    if (!String.IsNullOrEmpty(siteUrl))
			    {
			        LogHelper.LogWithLevel(Talnelio.Common.LogLevel.Finish, "SiteUrl - {0} Message:{1}", siteUrl, ex);
			    }
			    else
			    {
                    LogHelper.LogWithLevel(Talnelio.Common.LogLevel.Finish, "Message:{0}", ex);        
			    }
				

				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);

			}
			finally
			{
				if (web != null)
				{
					web.Dispose();
				}

			}

            // This line is reached only on success, since every failure above is rethrown as a
            // fault.
            return urlList;
		}
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Dispose only suppresses finalization. The SPWeb objects are disposed per call in the
        /// finally blocks above.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}

/*
 * Implements the deployer service's domain, membership and navigation operations. Membership
 * lookups walk every web application in the farm and each URL zone it has, reading the provider
 * name from that zone's IIS settings. User lookup then loads the matching zone's configuration
 * into a separate AppDomain and queries a worker object created there. Domain lookups resolve
 * names against the current Active Directory forest, falling back between the given domain and the
 * local computer's domain. Both navigation updates open a web, set navigation flags, rebuild nodes
 * through an injected migrator, drop excluded nodes, save the web and always dispose it.
 */
#region using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Security.Policy;
using System.ServiceModel;
using System.Text;
using System.Web.Configuration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Publishing.Navigation;
using Talnelio.Common;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.Navigation;
using DirectoryContext = System.DirectoryServices.ActiveDirectory.DirectoryContext;
using DirectoryContextType = System.DirectoryServices.ActiveDirectory.DirectoryContextType;
#endregion


namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
	{
		#region IRemoteDeployer Members

		/// <summary>
		/// Returns one entry per distinct provider name within each web application. The set is
		/// rebuilt per application, so a provider used on two zones of one application appears
		/// once, but a provider shared by two applications appears twice.
		/// </summary>
		[OperationBehavior(Impersonation =
							   System.ServiceModel.ImpersonationOption.Allowed)]
		public IEnumerable<MembershipProvider> GetMembershipProviders()
		{
			LogHelper.LogInfo("Getting membership providers");
			var providers = new List<MembershipProvider>();
			foreach (SPWebApplication webApp in
						 SPWebService.ContentService.WebApplications)
			{
				var providersSet = new Dictionary<string, bool>();
				Dictionary<SPUrlZone, SPIisSettings> isSettings = webApp.IisSettings;
				// Every zone value is tried with TryGetValue, because a web application need not
				// have IIS settings for each zone.
				foreach (SPUrlZone zone in Enum.GetValues(typeof(SPUrlZone)))
				{
					SPIisSettings setting;
					if (!isSettings.TryGetValue(zone, out setting))
						continue;
					string msProvider = setting.MembershipProvider;
					if (string.IsNullOrEmpty(msProvider))
						continue;

					// Skips a provider already recorded for this application, for example one set
					// on both the Default and Internet zones.
					if (providersSet.ContainsKey(msProvider))
						continue;

					LogHelper.LogInfo("Found membership provider: {0}", msProvider);
					var provider = new MembershipProvider
									   {
										   Name = msProvider,
										   WebApplication = webApp.DisplayName,
										   WebApplicationId = webApp.Id,
									   };
					providers.Add(provider);
					providersSet[msProvider] = true;
				}
			}
			return providers;
		}

		/// <summary>
		/// Resolves the requested name, asks ADReadManager for that domain's trusts keyed by domain
		/// name, and returns the trust values. A null result gives a response whose DomainList is
		/// left at its default.
		/// </summary>
		[OperationBehavior(Impersonation =
							   System.ServiceModel.ImpersonationOption.Allowed)]
		public ReadDomainListResponse GetTrustedDomainListFromRemote(
			ReadDomainListRequest readDomainRequest)
		{
			Dictionary<string, TrustedDomain> dic =
				ADReadManager.GetTrustedDomains(
					ResolveDomainName(readDomainRequest.DomainName));
			if (dic == null)
				return new ReadDomainListResponse();
			// The key and trust-type lines are built only for the log message below.
			var strBuilder = new StringBuilder();
			foreach (KeyValuePair<string, TrustedDomain> pair in dic)
			{
				strBuilder.AppendLine("Domain: " + pair.Key + " Type: " + pair.Value.TrustType);
			}
			LogHelper.LogInfo("Service trying to read trusted domains - List of Domains : {0}", strBuilder.ToString());
			var response = new ReadDomainListResponse
			{
				DomainList = dic.Values
			};
			return response;
		}

		/// <summary>
		/// Returns the input unchanged when it matches a forest domain, ignoring case. Otherwise it
		/// returns the Name of the domain AD locates for it. An empty input, or a lookup that
		/// throws, falls through to the local computer's domain.
		/// </summary>
		private string ResolveDomainName(string domainName)
		{
			if (!string.IsNullOrEmpty(domainName))
			{
				foreach (Domain domain in Forest.GetCurrentForest().Domains)
				{
					if (string.Equals(domain.Name, domainName,
									  StringComparison.CurrentCultureIgnoreCase))
						return domainName;
				}
				// Any failure here is swallowed so that the local-domain fallback below applies.
				try
				{
					return
						System.DirectoryServices.ActiveDirectory.Domain.GetDomain(new DirectoryContext(
																  DirectoryContextType.Domain, domainName))
							.Name;
				}
				catch
				{ }
			}
			return GetDomainControllerInfoOfLocalComputer().DomainName;
		}

		/// <summary>
		/// Returns AD's name for inDomainName, or an empty string on any failure. Impersonation is
		/// attempted only when both username and password are non-empty; otherwise the lookup runs
		/// under the current identity. userSec is disposed on both success and failure.
		/// </summary>
		[OperationBehavior(Impersonation =
							   System.ServiceModel.ImpersonationOption.Allowed)]
		public string GetValidNameForDomain(
			string inDomainName,
			string username,
			string password)
		{
			try
			{
				using (var userSec = new UserImpersonation())
				{
					if (!string.IsNullOrEmpty(username)
						&& !string.IsNullOrEmpty(password))
						userSec.ImpersonateUser(inDomainName, username, password);
					return
						System.DirectoryServices.ActiveDirectory.Domain.GetDomain(new DirectoryContext(
																  DirectoryContextType.Domain, inDomainName))
							.Name;
				}
			}
			catch (Exception)
			{
			}
			return string.Empty;
		}


		/// <summary>
		/// Binds the local computer's domain first and retries with srcDomain if that bind throws.
		/// The result lists the domains with outbound trust, plus the bound domain's own name. If
		/// both binds fail, or the trust query fails, the result is an empty list.
		/// </summary>
		IEnumerable<string> GetOutboundTrustedDomains(
			string username, 
			string password, 
			string srcDomain)
		{
			DomainControllerInfo localInfo = GetDomainControllerInfoOfLocalComputer();
			string domainName = localInfo.DomainName;
			try
			{
				Domain domain;
				try
				{
					domain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(
						new DirectoryContext(
							DirectoryContextType.Domain,
							domainName));
				}
				catch
				{
					LogHelper.LogInfo("Failed to use forest domain, trying authenticated domain: {0}", domainName);
					domainName = srcDomain;
					domain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(
						new DirectoryContext(
							DirectoryContextType.Domain,
							domainName));
				}
				var domains = ADServices.GetDomainsNamesWithOutboundTrust(domain);
				// Appends the starting domain so callers get it alongside the domains it trusts.
				domains.Add(domain.Name);
				return domains;
			}
			catch (Exception)
			{ }
			return new List<string>(0);
		}

		/// <summary>
		/// Copies the enumeration into a List so the count can be logged and the list returned over
		/// the contract.
		/// </summary>
		[OperationBehavior(Impersonation = 
							  System.ServiceModel.ImpersonationOption.Allowed)]
		public List<string> GetTrustedDomainsList(
			string username, 
			string password,
			string srcDomain)
		{
			LogHelper.LogInfo("GetTrustedDomainsList");
			var allDomainList = new List<string>(
				GetOutboundTrustedDomains(username, password, srcDomain));
			LogHelper.LogInfo("End : GetTrustedDomains with: {0} domains", allDomainList.Count);
			return allDomainList;
		}

		/// <summary>
		/// Stops at the first web application and zone whose provider name equals providerName
		/// under a case-sensitive string.Compare. It then opens that site's root configuration by
		/// its IIS site name and reads users from that file. With no match, the result is an empty
		/// list.
		/// </summary>
		[OperationBehavior(Impersonation = 
							  System.ServiceModel.ImpersonationOption.Allowed)]
		public List<ADEntity> GetMembershipProviderUsers(string providerName)
		{
			LogHelper.LogInfo("GetMembershipProviderUsers");
			foreach (SPWebApplication webApp in
						 SPWebService.ContentService.WebApplications)
			{
				Dictionary<SPUrlZone, SPIisSettings> isSettings = webApp.IisSettings;
				
				foreach (SPUrlZone zone in Enum.GetValues(typeof(SPUrlZone)))
				{
					if (!isSettings.ContainsKey(zone))
						continue;

					if (string.Compare(isSettings[zone].MembershipProvider,
									  providerName) != 0)
						continue;

					System.Configuration.Configuration config = WebConfigurationManager.OpenWebConfiguration(
						null, isSettings[zone].ServerComment);
					LogHelper.LogInfo("Try getting users for membership provider: {0}", config.FilePath);
					
					// Returns from inside both loops, so later applications that use the same
					// provider are not queried.
					return GetAdEntitiesInAppDomain(config.FilePath, providerName);
				}
			}
			return new List<ADEntity>(0);
		}

		/// <summary>
		/// A provider's settings come from a configuration file, and an AppDomain's configuration
		/// file is fixed when the domain is created. So a new domain gets this web.config as its
		/// ConfigurationFile, with this assembly's folder as its base, so that DomainQueryWorker
		/// can load there. The worker is created inside that domain and called through the
		/// unwrapped proxy.
		/// </summary>
		static List<ADEntity> GetAdEntitiesInAppDomain(string path, string providerName)
		{
			var setup = new AppDomainSetup
			{
				ApplicationBase =
					Path.GetDirectoryName
					(Assembly.GetExecutingAssembly().Location),
				DisallowBindingRedirects = false,
				DisallowCodeDownload = true,
				ConfigurationFile = path, // Set configuration file location
			};

			LogHelper.LogInfo("Creating AppDomain for ConfigFile");
			AppDomain domain = AppDomain.CreateDomain("RDServiceAppDomain",
											null, setup);
			// Stays empty if creating or calling the worker throws; that error is logged, not
			// rethrown.
			List<ADEntity> adEntities = new List<ADEntity>(0);
			try
			{
				var loader = (DomainQueryWorker)domain.CreateInstanceFrom
					(Assembly.GetExecutingAssembly().Location,
					 typeof(DomainQueryWorker).FullName)
					.Unwrap();
				
				adEntities = loader.FindMembershipUsers(providerName);
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("Failed to create AppDomain for: {0}, {1}", 
					typeof(DomainQueryWorker).FullName,
					ex);
			}
			// Runs after both success and a logged failure, because the catch above does not
			// rethrow.
			AppDomain.Unload(domain);
			return adEntities;
		}

		/// <summary>
		/// Steps run in this order: inheritance and flags are set, then the migrator rebuilds the
		/// quick launch with OverrideExisting, then excluded nodes are removed from the rebuilt
		/// tree, and only then is the web saved. A failed flag update is logged and the rebuild
		/// still runs. Any other exception is logged and rethrown as a FaultException carrying its
		/// detail, so the service client receives it.
		/// </summary>
		[OperationBehavior(Impersonation =
							   System.ServiceModel.ImpersonationOption.Allowed)]
		public void UpdateSiteQuickLaunch(
			string siteUrl,
			string quickLaunch,
			bool inheritCurrentNavigation,
			bool includeSubSiteNavigation, 
			bool includePageNavigation,
			Hashtable excludedCurrentNavUrlsWithGuid)
		{
			SPWeb spWeb = null;
			try
			{
				spWeb = DeployerHelpers.OpenWebByUrl(siteUrl);
				LogHelper.LogInfo("Update QuickLaunch for WebUrl: {0}", spWeb.Title);
				TrySetInheritNavigation(spWeb, inheritCurrentNavigation);
					
				try
				{
					DataUtils.GetIOC<IUtilities>()
						.UpdateNavigationFlags(siteUrl, includeSubSiteNavigation, includePageNavigation, false);
					LogHelper.LogWithLevel(LogLevel.Info, "Updated navigation Flags to {0}", spWeb.Title);
				}
				catch(Exception ex)
				{
					LogHelper.LogWithLevel(LogLevel.Info, "UpdateNotAllowedDisplayPages failed: {0}", ex);
				}
				INavigationMigrator navigationMigrator = DataUtils.GetIOC<INavigationMigrator>();
				
				navigationMigrator.CreateQuickLaunch(spWeb, quickLaunch,
					new NavigationMigratorSettings { OverrideExisting = true });
				// A null table throws here and surfaces as the fault below; an empty table skips
				// removal.
				if (excludedCurrentNavUrlsWithGuid.Count > 0)
				{
					navigationMigrator.ExcludeHiddenCurrentNavigationNode(
						spWeb, excludedCurrentNavUrlsWithGuid);
					LogHelper.LogWithLevel(LogLevel.Info, "Removed hidden QuickLaunchs for publishing site");
				}
				else
				{
					LogHelper.LogWithLevel(LogLevel.Info, "No hidden QuickLaunchs to remove for site: {0}", spWeb.Title);
				}
				spWeb.Update();
				LogHelper.LogInfo("QuickLaunch updated");
				// Only on farms whose build major version is 15, a node-order pass runs after the
				// save. It casts the migrator with as, so it needs the container to return a
				// NavigationMigrator.
				if (SPFarm.Local.BuildVersion.Major == 15)
				{
					LogHelper.LogInfo("Fixing Nodes for 2013 Quicklaunch");
					if ((navigationMigrator as NavigationMigrator).Fix2013NodeOrders(siteUrl, quickLaunch))
					{
						LogHelper.LogInfo("Fixed Nodes for 2013 Quicklaunch");
					}
					else
					{
						LogHelper.LogInfo("Not Fixing Nodes for 2013 Quicklaunch");
					}
				}
			}
			catch (Exception ex)
			{
				if (!string.IsNullOrEmpty(siteUrl))
				{
					LogHelper.LogWithLevel(LogLevel.Info, "UpdateSiteQuickLaunch('{0}') failed: {1}",
								 siteUrl, ex);
				}
				else
				{
					LogHelper.LogWithLevel(LogLevel.Info, "UpdateSiteQuickLaunch failed: {0}",
								 ex);
				}
				throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(
					new System.ServiceModel.ExceptionDetail(ex),
					ex.Message);
			}
			finally
			{
				// The web opened above is disposed on every path, including rethrown faults.
				spWeb?.Dispose();
			}
		}

		/// <summary>
		/// Follows the quick-launch sequence for global navigation: the last flag passed is true,
		/// the top bar is rebuilt, and hidden global nodes are removed before the save. It returns
		/// the migrator's ErrorUrl list, or an empty list when that is null. Unlike the
		/// quick-launch update, it sets no inheritance directly and has no version-specific pass.
		/// </summary>
		[OperationBehavior(Impersonation =
							   System.ServiceModel.ImpersonationOption.Allowed)]
		public List<string> UpdateSiteTopNavigationBar(
			string siteUrl,
			string topNavigationBar,
			bool includeSubSiteNavigation,
			bool includePageNavigation,
			bool onTopNavigationBar, 
			bool inheritParentNavigationBar,
			bool isParentDeploySourceNull,
			Hashtable excludedUrlsWithGuid)
		{
			var errorUrl = new List<string>();
			SPWeb spWeb = null;
			try
			{
				spWeb = DeployerHelpers.OpenWebByUrl(siteUrl);
				LogHelper.LogInfo("Update TopNavigationBar for WebUrl: {0}", spWeb.Title);
				LogHelper.LogWithLevel(LogLevel.Info, "Setting inheritParentNavigationBar to {0}", spWeb.Title);
				
				
				try
				{
					DataUtils.GetIOC<IUtilities>()
						.UpdateNavigationFlags(siteUrl, includeSubSiteNavigation, includePageNavigation, true);
					LogHelper.LogWithLevel(LogLevel.Info, "Updated navigation Flags for Global to {0}", spWeb.Title);
				}
				catch(Exception ex)
				{
					LogHelper.LogWithLevel(LogLevel.Info, "UpdateNotAllowedDisplayPages failed: {0}", ex);
				}
				INavigationMigrator navigationMigrator = DataUtils.GetIOC<INavigationMigrator>();
				LogHelper.LogInfo("Creating TopNavigationBar for WebUrl: {0}", spWeb.Title);
				navigationMigrator.CreateTopNavigationBar(
					spWeb, topNavigationBar,
					new NavigationMigratorSettings { OverrideExisting = true },
					onTopNavigationBar, inheritParentNavigationBar, isParentDeploySourceNull);
				// ErrorUrl is read straight after CreateTopNavigationBar, so it holds the URLs
				// from that call.
				if (navigationMigrator.ErrorUrl != null)
					errorUrl = navigationMigrator.ErrorUrl;
				if (excludedUrlsWithGuid.Count > 0)
				{
					LogHelper.LogWithLevel(LogLevel.Info, "Remove hidden TopLinkNodes for publishing site: {0}",
						spWeb.Title);
					navigationMigrator.ExcludeHiddenGlobalNavigationNode(
						spWeb, excludedUrlsWithGuid);
					LogHelper.LogWithLevel(LogLevel.Info, "Hidden TopLinkNodes removed");
				}
				else
				{
					LogHelper.LogWithLevel(LogLevel.Info, "No hidden TopLinkNodes to remove for site: {0}", spWeb.Title);
				}
				spWeb.Update();
				LogHelper.LogInfo("TopNavigationBar updated for WebUrl: {0}", spWeb.Title);
			}
			catch (Exception ex)
			{
				if (!string.IsNullOrEmpty(siteUrl))
				{
					LogHelper.LogWithLevel(LogLevel.Info, "UpdateSiteTopNavigationBar('{0}') failed: {1}",
								 siteUrl, ex);
				}
				else
				{
					LogHelper.LogWithLevel(LogLevel.Info, "UpdateSiteTopNavigationBar failed: {0}",
								 ex);
				}
				throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(
					new System.ServiceModel.ExceptionDetail(ex),
					ex.Message);
			}
			finally
			{
				spWeb?.Dispose();
			}
			// Reached only without an exception, because the catch always throws.
			return errorUrl;
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Releases nothing here; it only tells the garbage collector to skip finalization for this
		/// instance.
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}

/*
 * Builds PnP Core contexts for a site URL, with tokens from AzureAppAuthentication. The first
 * CreatePnPContext call starts a generic host and registers PnP Core on it. That host's context
 * factory is kept in a static field for all later calls. GetPnPCoreClientContext wraps creation
 * with one retry for cancelled tasks, or one retry after a forced token refresh. A separate helper
 * reads a cached user name per host authority.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using PnP.Core.Auth;
using PnP.Core.QueryModel;
using PnP.Core.Services;
using PnP.Core.Services.Builder.Configuration;
using System;
using System.Threading.Tasks;
using Talnelio.Common.OnlineCommonUtils;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using PnP.Core.Model.SharePoint;
using System.Linq.Expressions;
using System.Linq;
using PnP.Core.Model;

namespace Talnelio.Common.PnPCoreHandler
{
    public class PnPCoreAuthentication
    {
        /// <summary>
        /// Null until StartPnPService runs; shared by every context created in the process.
        /// </summary>
        private static IPnPContextFactory PnPContextFactory;
        /// <summary>
        /// Prefers Graph, allowing but not forcing its beta endpoint. Graph and SharePoint REST
        /// calls retry up to 10 times, honouring Retry-After, from a 3-second delay that grows.
        /// </summary>
        static async Task StartPnPService()
        {
            var pnpHost = Host.CreateDefaultBuilder()
            .UseConsoleLifetime()
            .ConfigureServices((hostingContext, services) =>
            {
                services.AddPnPCore(options =>
                {
					options.PnPContext.GraphFirst = true;
					options.PnPContext.GraphCanUseBeta = true;
					options.PnPContext.GraphAlwaysUseBeta = false;
					options.HttpRequests.UserAgent = "ISV|TalnelioInc|TalnelioDeployerforOffice365/V3.4";
                    options.HttpRequests.MicrosoftGraph = new PnPCoreHttpRequestsGraphOptions
                    {
                        UseRetryAfterHeader = true,
                        MaxRetries = 10,
                        DelayInSeconds = 3,
                        UseIncrementalDelay = true,
                    };

                    options.HttpRequests.SharePointRest = new PnPCoreHttpRequestsSharePointRestOptions
                    {
                        UseRetryAfterHeader = true,
                        MaxRetries = 10,
                        DelayInSeconds = 3,
                        UseIncrementalDelay = true,
                    };

                    // Every token request goes through GetAccessToken, which uses only the
                    // resource URI and ignores the requested scopes.
                    options.DefaultAuthenticationProvider = new ExternalAuthenticationProvider(
                      (Uri uri, string[] scopes) =>
                      {
                          return GetAccessToken(uri, scopes);
                      });
                });
            }).Build();

            await pnpHost.StartAsync();
            // The factory is resolved inside a scope that is then disposed. The field keeps the
            // instance for the life of the process.
            using (var scope = pnpHost.Services.CreateScope())
            {
                PnPContextFactory = scope.ServiceProvider.GetRequiredService<IPnPContextFactory>();
            }
        }

        private static string GetAccessToken(Uri resource, string[] scopes)
        {
            // Passes false for the renewal flag. The recovery paths below call with true, and
            // their returned token is discarded.
            return AzureAppAuthentication.GetAccessToken(resource.ToString(), false);
        }


        /// <summary>
        /// Returns null rather than throwing when creation still fails after recovery. A "A task
        /// was canceled." failure is retried once with retry off. Any other failure forces a token
        /// renewal and tries once more.
        /// </summary>
        public static async Task<PnPContext> GetPnPCoreClientContext(string targetUrl, bool retry = true, bool forceRenewToken = false)
        {
            try
            {
                if (forceRenewToken)
                {
                    AzureAppAuthentication.GetAccessToken(targetUrl, true);
                }
                return await CreatePnPContext(targetUrl);
            }
            catch (Exception ex)
            {
                // Matches the exception message text exactly. Any other wording, or a second
                // cancellation, goes to the token-renewal branch.
                if (retry && ex.Message == "A task was canceled.")
                {
                    return await GetPnPCoreClientContext(targetUrl, false, false);
                }
                else
                {
                    Log.WriteLine(LogLevel.Verbose, "PnPCoreAuthentication", "Failed to create PnP Context using Azure App authentication, Retrying with silently refreshing the token ");
                    try
                    {
                        AzureAppAuthentication.GetAccessToken(targetUrl, true);
                        return await CreatePnPContext(targetUrl);
                    }
                    catch (Exception ex2)
                    {
                        Log.WriteLine(LogLevel.Error, "PnPCoreAuthentication", "Failed to create PnP Context using Azure App authentication ", ex2);
                        return null;
                    }
                }
            }
        }

        private static async Task<PnPContext> CreatePnPContext(string targetUrl)
        {
            // Starts the host lazily on first use.
            if (PnPContextFactory == null)
            {
                await StartPnPService();
            }
            return PnPContextFactory.Create(new Uri(targetUrl));
        }


        public static string GetUserNameFromCache(string url)
        {
            ICacheManager manager = CacheFactory.GetCacheManager();

            Uri TargetUri = new Uri(url);
            var cookieKey = string.Format("CredentialCache-{0}", TargetUri.Authority);
            if (manager.Contains(cookieKey))
            {
                CredentialCacheData data = manager.GetData(cookieKey) as CredentialCacheData;
                if (data != null)
                {
                    return data.UserName;
                }
            }
            return null;
        }
    }
}

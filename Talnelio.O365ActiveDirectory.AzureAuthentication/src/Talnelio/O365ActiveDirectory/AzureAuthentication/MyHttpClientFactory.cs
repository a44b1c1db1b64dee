/*
 * Gives MSAL an HttpClient that sends its requests through the proxy named in the shared settings
 * file. The constructor reads the proxy and timeout keys through AppSettingHelper and builds the
 * proxy and handler. It also sets process-wide ServicePointManager options and stores the client
 * in a static field, which GetHttpClient returns. Because that field is static, constructing
 * another instance replaces the client that every instance hands out.
 */
using System;
using System.Net.Http;
using Microsoft.Identity.Client;
using System.Net;
using System.Configuration;

namespace Talnelio.O365ActiveDirectory.AzureAuthentication
{
    public class MyHttpClientFactory : IMsalHttpClientFactory
    {
        #region Constractor

        public MyHttpClientFactory()
        {
            string proxyServer = null,
                proxyUserName = null,
                proxyUserPassword = null;
            WebProxy webProxy = null;
            var appSettings = AppSettingHelper.AppSettingsSection();
            #region Proxy
            // All three proxy keys must be present: for a missing key the indexer returns null and
            // reading Value throws, so construction fails.
            proxyServer = appSettings.Settings["ProxyServer"].Value;
            proxyUserName = appSettings.Settings["ProxyUserName"].Value;
            proxyUserPassword = appSettings.Settings["ProxyUserPassword"].Value;
            // The true argument makes requests to local addresses bypass the proxy.
            webProxy = new WebProxy(proxyServer, true);
            // Explicit credentials are used only when both name and password are non-empty; the
            // stored password is decrypted first. Otherwise the process's default credentials are
            // sent to the proxy.
            if (!string.IsNullOrEmpty(proxyUserName) && !string.IsNullOrEmpty(proxyUserPassword))
                webProxy.Credentials = new NetworkCredential(proxyUserName, Utils.DecryptString(proxyUserPassword));
            else
                webProxy.UseDefaultCredentials = true;
            // These ServicePointManager settings apply to the whole process, not just this client.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            _httpClient = new HttpClient(new HttpClientHandler() { Proxy = webProxy });
            #endregion
            // Timeout is in seconds. A missing key, a non-numeric value or an overflow all land in
            // the catch and give 3, so "abc" gives 3 s and "30" gives 30 s.
            int timeout = 3;
            try
            {
                timeout = Convert.ToInt32(appSettings.Settings["Timeout"].Value.ToString());
            }
            catch 
            {
                timeout = 3;
            }
            _httpClient.Timeout = new TimeSpan(0, 0, timeout);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Shared by all instances and replaced by every constructor call.
        /// </summary>
        private static HttpClient _httpClient;

        #endregion

        #region Public Interface

        public HttpClient GetHttpClient()
        {
            return _httpClient;
        }
        #endregion
    }
}

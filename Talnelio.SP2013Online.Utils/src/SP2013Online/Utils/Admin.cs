using System;
using System.Collections.Generic;
using System.Net;
using Microsoft.SharePoint.Client;
using Talnelio.Common;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.OnlineCommonUtils;

namespace Talnelio.SP2013Online.Utils
{
    /// <summary>
    /// Keeps the sign-in state per SharePoint host (credentials and authentication cookies) and
    /// hands out client contexts that carry it.
    /// </summary>
    public static class Admin
    {
        private static readonly Dictionary<string, ICredentials> Credentials = new Dictionary<string, ICredentials>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, CookieContainer> Cookies = new Dictionary<string, CookieContainer>(StringComparer.OrdinalIgnoreCase);

        private static string HostKey(string url)
        {
            var uri = new Uri(url);
            return uri.Scheme + "://" + uri.Authority;
        }

        /// <summary>A client context for the URL with the credentials stored for its host; each request it sends carries the host's cookies (or bearer token).</summary>
        public static ClientContext GetAuthenticatedClientContext(string url)
        {
            var context = new ClientContext(url);
            lock (Credentials)
            {
                ICredentials credentials;
                if (Credentials.TryGetValue(HostKey(url), out credentials))
                    context.Credentials = credentials;
            }
            context.ExecutingWebRequest += (sender, e) => PushO365FedAuthCookie(e.WebRequestExecutor.WebRequest);
            return context;
        }

        /// <summary>Adds the host's authentication cookies, or the Azure app's bearer token when Azure authentication is on, to a request.</summary>
        public static void PushO365FedAuthCookie(HttpWebRequest request)
        {
            if (request == null) return;
            var host = HostKey(request.RequestUri.AbsoluteUri);
            if (Options.OptionUseAzureAuthentication)
            {
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + getAccessToken(host);
                return;
            }
            request.CookieContainer = GetAuthenticationCookieContainder(host);
            lock (Credentials)
            {
                ICredentials credentials;
                if (Credentials.TryGetValue(host, out credentials))
                    request.Credentials = credentials;
            }
        }

        public static CookieContainer GetAuthenticationCookieContainder(string url)
        {
            lock (Cookies)
            {
                CookieContainer container;
                var key = HostKey(url);
                if (!Cookies.TryGetValue(key, out container))
                    Cookies[key] = container = new CookieContainer();
                return container;
            }
        }

        public static string getAccessToken(string url)
        {
            return AzureAppAuthentication.GetAccessToken(url);
        }

        public static void AddNTLMCredentialsToCache(string url, string userName, string password, string domain)
        {
            lock (Credentials)
                Credentials[HostKey(url)] = new NetworkCredential(userName, password, domain);
        }

        /// <summary>
        /// Keeps the account for the host as above, whatever the sign-in mode (the client object model
        /// sends it the same way), and tells whether it is an administrator of the URL's site collection.
        /// </summary>
        public static void AddNTLMCredentialsToCache(string url, string userName, string password, string domain,
            Talnelio.Common.OnlineCommonUtils.AuthenticationWs.SPAuthenticationMode mode, out bool isAdmin)
        {
            AddNTLMCredentialsToCache(url, userName, password, domain);
            using (var context = GetAuthenticatedClientContext(url))
            {
                var user = context.Web.CurrentUser;
                context.Load(user);
                context.ExecuteQuery();
                isAdmin = user.IsSiteAdmin;
            }
        }

        /// <summary>Keeps the account for the host; the client object model sends it with each request.</summary>
        public static void FedAuthLogin(string url, string userName, string password)
        {
            if (string.IsNullOrEmpty(userName)) throw new ArgumentNullException("userName");
            Logging.LogWriteLine("Using account '{0}' for '{1}'", userName, url);
            lock (Credentials)
                Credentials[HostKey(url)] = new NetworkCredential(userName, password);
        }

        /// <summary>Forms-based sign-in: the account is kept for the host like a claims sign-in.</summary>
        public static void FedFBAuthLogin(string url, string userName, string password)
        {
            FedAuthLogin(url, userName, password);
        }

        /// <summary>Sign-in through a web browser window gives the account that signed in; no browser sign-in service is available to this build.</summary>
        public static string FedClaimWebAuthLogin(string url, string userName, string password, IExecutionReport report)
        {
            if (report != null) report.ERError("No web browser sign-in is available for '{0}'.", url);
            throw new InvalidOperationException(string.Format("No web browser sign-in is available for '{0}'.", url));
        }
    }
}

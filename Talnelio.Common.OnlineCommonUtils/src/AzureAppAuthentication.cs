/*
 * Gets OAuth access tokens for a site URL through MSAL, in one of two modes chosen by the loaded
 * configuration: a public client that signs in a user silently or through a browser, or a
 * confidential client that authenticates with a certificate. GetAzureConfigurationFromService must
 * run first, because every other member reads the static AzureConfigurations it fills, and reading
 * a member of the still-null field throws NullReferenceException. GetAccessToken derives a tenant
 * from the URL and overwrites TenantId, which also picks the per-tenant files. It then returns the
 * in-memory token, the token file, or a freshly acquired token. The user token cache is kept
 * encrypted with machine-scope DPAPI, both in memory and in a per-tenant file.
 */
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.IoC;
using Talnelio.Common.ServiceClientManager;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;

namespace Talnelio.Common.OnlineCommonUtils
{
    /// <summary>
    /// All state is static, so every caller in the process shares one configuration, one last
    /// result and one cached token.
    /// </summary>
    public static class AzureAppAuthentication
    {
        /// <summary>
        /// Holds the last result from either acquisition path; it is overwritten on each attempt
        /// and set to null on failure.
        /// </summary>
        private static AuthenticationResult AuthResult;
        /// <summary>
        /// An empty string means no token is held; the value is returned only while
        /// CacheTokenTenant equals the current TenantId.
        /// </summary>
        private static string CacheToken = string.Empty;
        private static string CacheTokenTenant = string.Empty;
        /// <summary>
        /// TenantId on this object is rewritten by GetAccessToken and
        /// SaveTokenAndGetLoginUserForService, so file paths follow the last URL passed in.
        /// </summary>
        private static AzureConfigurations AzureConfigurations;

        /// <summary>
        /// Gets the Azure App Configuration from AD Web Service
        /// </summary>
        public static AzureConfigurations GetAzureConfigurationFromService()
        {
            try
            {
                AzureConfigurations = O365ADServiceClient.ReadFromService<AzureConfigurations>(x => x.GetAzureConfiguration(), true);
                // A certificate is loaded only in app-only mode; delegated mode signs in a user
                // and needs none.
                if (!AzureConfigurations.IsDelegatedApp)
                {
                    if (!AzureConfigurations.UseThumbprint)
                    {
                        AzureConfigurations.Certificate = new X509Certificate2(AzureConfigurations.CertificateStream, AzureConfigurations.CertificatePassword);
                    }
                    else
                    {
                        // GetCertByThumbprint returns null when no certificate matches, which
                        // leaves Certificate null for the confidential client.
                        AzureConfigurations.Certificate = GetCertByThumbprint(StoreLocation.LocalMachine);
                    }
                }
                return AzureConfigurations;
            }
            catch (Exception ex)
            {
                // Any failure, including a certificate that fails to load, reaches callers as a
                // plain Exception whose message ends with the original message.
                throw new Exception("Unable to get Azure Configuration from AD Service. " + ex.Message);
            }
        }
        /// <summary>
        /// Persists the MSAL user token cache, encrypted with DPAPI at machine scope, so any
        /// process on this machine can decrypt it.
        /// </summary>
        private static class TokenCacheHelper
        {
            private static readonly object FileLock = new object();
            public static string GetCachePath()
            {
                // The name uses the current TenantId, so switching tenants switches files.
                return Path.Combine(TalnelioCacheFolder, $@"{AzureConfigurations.TenantId}_.msalcache.bin3");
            }

            /// <summary>
            /// Protected bytes of the last serialized cache; once non-null, reads come from here
            /// and the file is no longer read.
            /// </summary>
            public static byte[] Cachedata = null;

            /// <summary>
            /// MSAL calls this before it reads the cache, so the stored state is loaded first.
            /// </summary>
            private static void BeforeAccessNotification(TokenCacheNotificationArgs args)
            {
                string CacheFilePath = GetCachePath();
                if (Cachedata != null)
                {
                    args.TokenCache.DeserializeMsalV3(ProtectedData.Unprotect(Cachedata, null,
                        DataProtectionScope.LocalMachine));
                }
                else
                {
                    lock (FileLock)
                    {
                        // A missing file passes null, and false keeps any entries already in
                        // memory rather than clearing them.
                        args.TokenCache.DeserializeMsalV3(File.Exists(CacheFilePath)
                            ? ProtectedData.Unprotect(File.ReadAllBytes(CacheFilePath),
                                null,
                                DataProtectionScope.LocalMachine)
                            : null,false);
                    }
                }
            }

            private static void AfterAccessNotification(TokenCacheNotificationArgs args)
            {
                // Nothing is written unless MSAL reports that the cache changed.
                if (args.HasStateChanged)
                {
                    string CacheFilePath = GetCachePath();
                    Cachedata = ProtectedData.Protect(args.TokenCache.SerializeMsalV3(), null,
                                DataProtectionScope.LocalMachine);
                    if (Cachedata != null)
                    {
                        // Reflect changes in the persistent store
                        lock (FileLock)
                        {
                            try
                            {
                                // Write failures are ignored; the in-memory Cachedata still serves
                                // later reads in this process.
                                File.WriteAllBytes(CacheFilePath,
                                                ProtectedData.Protect(args.TokenCache.SerializeMsalV3(),
                                                                null,
                                                                DataProtectionScope.LocalMachine));

                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Must be applied to each new application's cache, because GetPublicClientApp builds a
            /// new application on every call.
            /// </summary>
            internal static void EnableSerialization(ITokenCache tokenCache)
            {
                tokenCache.SetBeforeAccess(BeforeAccessNotification);
                tokenCache.SetAfterAccess(AfterAccessNotification);
            }
        }
        private static string[] GetScopes(string tenantUrl)
        {
            if (AzureConfigurations.IsDelegatedApp)
            {
                // tenantUrl is prefixed directly, so it must have no trailing slash;
                // GetAuthenticationResultForDelegate passes only scheme and host.
                return new string[] { "User.Read.All", tenantUrl + "/AllSites.FullControl", tenantUrl + "/TermStore.ReadWrite.All" };
            }
            else
            {
                var targetUri = new Uri(tenantUrl);
                return new string[] { $"{targetUri.Scheme}://{targetUri.Authority}/.default" };
            }
        }

        /// <summary>
        /// Gets the Client Application
        /// </summary>
        /// <returns></returns>
        public static IClientApplicationBase GetClientApp()
        {
            try
            {
                if (AzureConfigurations.IsDelegatedApp)
                {
                    return GetPublicClientApp();
                }
                else
                {
                    return GetConfidentialClientApp();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        private static IPublicClientApplication GetPublicClientApp()
        {
            try
            {
                // The common authority lets a user from any tenant sign in, which is why TenantId
                // is not used here.
                IPublicClientApplication publicClientApplication = PublicClientApplicationBuilder.Create(AzureConfigurations.ClientId)
                                                        .WithAuthority("https://login.microsoftonline.com/common", true)
                                                        .WithDefaultRedirectUri()
                                                        .Build();
                // Only this user cache gets the file hooks. The confidential client gets none, so
                // its tokens live only in its own new instance.
                TokenCacheHelper.EnableSerialization(publicClientApplication.UserTokenCache);
                return publicClientApplication;
            }
            catch (Exception)
            {
                throw;
            }
        }
        private static IConfidentialClientApplication GetConfidentialClientApp()
        {
            try
            {
                // The certificate is the client credential. TenantId here is the name form that
                // GetAccessToken derived, for example name.onmicrosoft.com.
                IConfidentialClientApplication ClientApp = ConfidentialClientApplicationBuilder.Create(AzureConfigurations.ClientId)
                                                        .WithCertificate(AzureConfigurations.Certificate)
                                                        .WithTenantId(AzureConfigurations.TenantId)
                                                        .WithAuthority("https://login.microsoftonline.com/" + AzureConfigurations.TenantId, true)
                                                        .Build();
                return ClientApp;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets the X509 Certifcate from Store using thumbprint
        /// </summary>
        /// <param name="storeLoc">Store Location</param>
        /// <returns>X509Certificate2</returns>
        private static X509Certificate2 GetCertByThumbprint(StoreLocation storeLoc)
        {
            try
            {

                X509Store store = new X509Store(storeLoc);
                X509Certificate2 objX509Certificate2 = null;
                store.Open(OpenFlags.ReadOnly);
                // Passing false for validOnly also matches expired or untrusted certificates; the
                // first match is used.
                X509Certificate2Collection matchingCertificates = store.Certificates.Find(X509FindType.FindByThumbprint, AzureConfigurations.CertificateThumbprint, false);
                if (matchingCertificates.Count > 0)
                    objX509Certificate2 = matchingCertificates[0];
                store.Close();
                return objX509Certificate2;
            }
            catch (Exception)
            {
                throw;
            }
        }
        private static string GetTenantNameFromTargetUrl(string targetUrl)
        {
            var tenantName = new Uri(targetUrl).Authority;
            // The host tenant.sharepoint.com becomes tenant.onmicrosoft.com. A host without that
            // suffix passes through unchanged, and a non-default port stays part of Authority.
            tenantName = tenantName.Replace(".sharepoint.com", ".onmicrosoft.com");
            return tenantName;
        }

        /// <summary>
        /// Gets the Authenticated result
        /// </summary>
        /// <returns></returns>
        public async static Task<AuthenticationResult> GetAuthenticationResult(string targetUrl)
        {
            if (AzureConfigurations.IsDelegatedApp)
            {
                return await GetAuthenticationResultForDelegate(targetUrl);
            }
            else
            {
                return await GetAuthenticationResultForApplication(targetUrl);
            }
        }
        private async static Task<AuthenticationResult> GetAuthenticationResultForDelegate(string targetUrl)
        {
            // Keeps only the host and forces https, so a site path or query is discarded before
            // scopes are built.
            var tenantUrl = "https://" + new Uri(targetUrl).Authority;
            var clientApp = (IPublicClientApplication)GetClientApp();
            var accounts = await clientApp.GetAccountsAsync();
            // With no cached account this is null, and AcquireTokenSilent then throws
            // MsalUiRequiredException, which leads to the browser sign-in.
            var currentUserAccount = accounts.FirstOrDefault();
            try
            {
                AuthResult = await clientApp.AcquireTokenSilent(GetScopes(tenantUrl), currentUserAccount).ExecuteAsync();
            }
            catch (MsalUiRequiredException)
            {
                //A MsalUiRequiredException happened on AcquireTokenSilent. 
                //This indicates you need to call AcquireTokenInteractive to acquire a token
                try
                {
                    // Logging is best-effort; a failure to resolve the report is ignored so
                    // sign-in still proceeds.
                    var report = Container.Current.Resolve<IExecutionReport>();
                    report?.ERDebug("Opening web browser for Azure App Authentication..");
                }
                catch (Exception)
                {
                }
                try
                {
                    // Shows the account picker, preselecting the cached account when there is one.
                    AuthResult = await clientApp.AcquireTokenInteractive(GetScopes(tenantUrl))
                                                .WithAccount(currentUserAccount)
                                                .WithPrompt(Prompt.SelectAccount)
                                                .ExecuteAsync();
                }
                catch (MsalException)
                {
                    AuthResult = null;
                }
            }
            catch (Exception)
            {
                // Every failure ends as null, which GetAccessToken turns into an empty string.
                AuthResult = null;
            }
            return AuthResult;
        }
        private async static Task<AuthenticationResult> GetAuthenticationResultForApplication(string targetUrl)
        {
            try
            {
                var confidentialClientApp = (IConfidentialClientApplication)GetClientApp();
                try
                {
                    // AcquireTokenForClient returns a cached app token from this instance when one
                    // is valid; since the instance is new, a request is normally made.
                    AuthResult = await confidentialClientApp.AcquireTokenForClient(GetScopes(targetUrl)).ExecuteAsync();
                }
                catch (MsalUiRequiredException)
                {
                    try
                    {
                        // Repeats the same request once; a second MSAL failure yields null.
                        AuthResult = await confidentialClientApp.AcquireTokenForClient(GetScopes(targetUrl)).ExecuteAsync();
                    }
                    catch (MsalException)
                    {
                        AuthResult = null;
                    }
                }
                catch (Exception)
                {
                    AuthResult = null;
                }
                return AuthResult;
            }
            catch (Exception)
            {
                throw;
            }
        }
        public static string GetAccessToken(string targetUrl, bool refreshToken = false)
        {
            // TenantId must be set before the checks below, because GetTokenPath and GetCachePath
            // read it.
            AzureConfigurations.TenantId = GetTenantNameFromTargetUrl(targetUrl);
            // Fast path: this reuses the memory token only for the same tenant and only when no
            // refresh is asked.
            if (!string.IsNullOrEmpty(CacheToken) && !refreshToken && CacheTokenTenant == AzureConfigurations.TenantId) return CacheToken;
            // The non-short-circuit | evaluates both operands; a fresh token is fetched when
            // refreshToken is set or when this tenant has no token file.
            if (!File.Exists(GetTokenPath()) | refreshToken)
            {
                // Blocks the calling thread until the async acquisition finishes.
                var authResult = GetAuthenticationResult(targetUrl).Result;
                if (authResult != null)
                {
                    // Overwrites the per-tenant token file so later calls and other processes can
                    // reuse the token.
                    using (var outputFile = File.CreateText(GetTokenPath()))
                    {
                        outputFile.Write(authResult.AccessToken);
                    }
                    CacheToken = authResult.AccessToken;
                    CacheTokenTenant = AzureConfigurations.TenantId;
                    return authResult.AccessToken;
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                // The file's token is returned as it is, with no expiry check; a caller gets a new
                // one only by passing refreshToken = true.
                CacheToken = File.ReadAllText(GetTokenPath());
                CacheTokenTenant = AzureConfigurations.TenantId;
                return CacheToken;
            }
        }
        /// <summary>
        /// Always acquires a token and writes the token file, but leaves CacheToken unchanged;
        /// returns the signed-in user name, or a fixed label in certificate mode.
        /// </summary>
        public static string SaveTokenAndGetLoginUserForService(string targetUrl)
        {
            AzureConfigurations.TenantId = GetTenantNameFromTargetUrl(targetUrl);
            var authResult = GetAuthenticationResult(targetUrl).Result;
            if (authResult != null)
            {
                using (var outputFile = File.CreateText(GetTokenPath()))
                {
                    outputFile.Write(authResult.AccessToken);
                }

                if (AzureConfigurations.IsDelegatedApp)
                {
                    return authResult.Account.Username;
                }
                else
                {
                    return "Certificate Based Authentication";
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Signout from current logged in User Account
        /// </summary>
        public async static void ClearAuthenticatedClientContext()
        {
            try
            {
                IClientApplicationBase clientApp = GetClientApp();
                IEnumerable<IAccount> accounts = await clientApp.GetAccountsAsync();
                foreach (var account in accounts)
                {
                    await clientApp.RemoveAsync(account);
                }
            }
            catch (Exception)
            {

            }
        }

        #region Local Cache
        public static string GetTokenPath()
        {
            // One plain token file per tenant, next to the MSAL cache file in the same folder.
            return Path.Combine(TalnelioCacheFolder, $@"{AzureConfigurations.TenantId}_.accesstoken.dat");
        }
        /// <summary>
        /// Gets the %CommonApplicationData%\Talnelio\UsersCache\ folder path that store temporary metadata files.
        /// </summary>
        private static string TalnelioCacheFolder
        {
            get
            {
                // Under the machine-wide application data folder shared by all users; the folder
                // is recreated on each access if it is missing.
                var cachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Talnelio", "UsersCache");
                EnsureCacheFolderCreated(cachePath);
                return cachePath;
            }
        }
        private static void EnsureCacheFolderCreated(string path)
        {
            if (!Directory.Exists(path))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(path);
            }
        }
        #endregion
    }
}

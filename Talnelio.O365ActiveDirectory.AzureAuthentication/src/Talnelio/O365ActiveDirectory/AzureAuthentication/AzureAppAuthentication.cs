/*
 * Gets Microsoft identity platform access tokens for SharePoint or Microsoft Graph, either as a
 * signed-in user through a public client or as the application through a certificate-backed
 * confidential client. The static constructor reads AppSettings once to choose the client ID,
 * tenant and certificate source, then loads the certificate into shared static state. Callers go
 * through GetAuthenticationResult, which picks the delegated or application path by
 * IsDelegatedApp. Each path builds a fresh MSAL client through GetClientApp and asks for scopes
 * from GetScopes, so the configuration is fixed at the class's first use.
 */
using Microsoft.SharePoint.Client;
using Microsoft.Identity.Client;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Configuration;
using Serilog;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.IO;

namespace Talnelio.O365ActiveDirectory.AzureAuthentication
{
    /// <summary>
    /// All state is static and set up once by the static constructor; the readonly fields can still
    /// be assigned there because C# allows static readonly fields to be written inside the static
    /// constructor.
    /// </summary>
    public static class AzureAppAuthentication
    {
        #region Fields

        /// <summary>
        /// true when the built-in app registration and its embedded certificate are used,
        /// false when the certificate is read from a file
        /// </summary>
        public static readonly bool UseTalnelioApp = true;

        /// <summary>
        /// true when signing in as a user,
        /// false when signing in as the application with a certificate
        /// </summary>
        public static readonly bool IsDelegatedApp = true;

        /// <summary>
        /// Read through AppSettingHelper when the type initializes, and read again in the
        /// constructor only for a custom registration.
        /// </summary>
        public static string AppName = AppSettingHelper.Key("AppName");

        /// <summary>
        /// Assigned only in the static constructor, from the built-in IDs or the configured
        /// ClientId; every MSAL builder in this class is created with it.
        /// </summary>
        public static readonly string ClientId;

        private static readonly string delegatedClientId = "<delegated-client-id>";

        private static readonly string applicationClientId = "<application-client-id>";

        /// <summary>
        /// Used only by the confidential client, for WithTenantId and its tenant-specific
        /// authority; stays null when TenantID is not configured.
        /// </summary>
        private static string tenantID;

        /// <summary>
        /// Holds the last app-only result, including null after a failed request.
        /// </summary>
        private static AuthenticationResult authenticationResult;

        /// <summary>
        /// Selects a certificate store lookup by thumbprint instead of a file or embedded resource;
        /// it is read from settings only for a custom registration.
        /// </summary>
        public static readonly bool UseThumbprint = false;

        public static readonly string CertificatePassword = "<certificate-password>";

        /// <summary>
        /// Default resource or file name: the calling assembly's name plus ".pfx", for example
        /// "MyTool.pfx".
        /// </summary>
        private static string CertificateName = Assembly.GetCallingAssembly().GetName().Name + ".pfx";

        public static string CertificateThumbprint = AppSettingHelper.Key("CertificateThumbprint");

        /// <summary>
        /// Loaded once by InitCertificate and passed to every confidential client; stays null if
        /// loading failed or found nothing.
        /// </summary>
        private static X509Certificate2 certificate;

        /// <summary>
        /// Raw bytes of the last certificate read by LoadCertificateFromFile.
        /// </summary>
        public static byte[] CertificateStream = null;



        #endregion


        #region Constructor

        /// <summary>
        /// Runs once, after the field initializers, before any member is first used. Failures are
        /// only logged, so a bad value such as a non-boolean UseTalnelioApp makes Convert.ToBoolean
        /// throw, skips the remaining reads and leaves the defaults in place instead of failing the
        /// type.
        /// </summary>
        static AzureAppAuthentication()
        {
            try
            {
                Serilog.Log.Information("Initializing Azure App connection.");
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["UseTalnelioApp"]))
                {
                    UseTalnelioApp = Convert.ToBoolean(ConfigurationManager.AppSettings["UseTalnelioApp"]);
                }
                else
                {
                    Log.Information("No UseTalnelioApp Settings from AppSettings. Assuming True by default.");
                }

                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["IsDelegatedApp"]))
                {
                    IsDelegatedApp = Convert.ToBoolean(ConfigurationManager.AppSettings["IsDelegatedApp"]);
                }
                else
                {
                    Log.Information("No IsDelegatedApp Settings from AppSettings. Assuming True by default.");
                }

                // Only a custom registration reads ClientId and certificate settings; with the
                // built-in app, UseThumbprint stays false and the certificate later comes from the
                // embedded resource named by the default CertificateName.
                if (!UseTalnelioApp)
                {
                    AppName = AppSettingHelper.Key("AppName");

                    string clientId = ConfigurationManager.AppSettings["ClientId"];
                    if (!String.IsNullOrEmpty(clientId))
                    {
                        if (IsDelegatedApp)
                        {
                            delegatedClientId = clientId;
                        }
                        else
                        {
                            // For a custom app-only registration the built-in certificate defaults
                            // are cleared first, so only the CertificateName, CertificatePassword
                            // or CertificateThumbprint values read below fill them again.
                            CertificateName = "";
                            CertificatePassword = "";
                            CertificateThumbprint = "";
                            applicationClientId = clientId;
                        }
                        // When no custom ClientId is configured, ClientId is left null for the
                        // MSAL builders.
                        ClientId = clientId;
                    }
                    else
                    {
                        Log.Information("No Azure Client App ID from AppSettings");
                    }

                    if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["UseThumbprint"]))
                    {
                        UseThumbprint = Convert.ToBoolean(ConfigurationManager.AppSettings["UseThumbprint"]);
                    }
                    else
                    {
                        Log.Information("No UseThumbprint Settings from AppSettings. Assuming False by default.");
                    }

                    // UseThumbprint false reads a certificate file name and password. True reads a
                    // thumbprint. InitCertificate chooses between LoadLocalCertificate and
                    // LoadCertificateFromFile using the same flag.
                    if (!UseThumbprint)
                    {
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["CertificateName"]))
                        {
                            CertificateName = ConfigurationManager.AppSettings["CertificateName"];
                        }
                        else
                        {
                            Log.Information("No certification name found in AppSettings, assuming certficate name and the package name MUST match");
                        }

                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["CertificatePassword"]))
                        {
                            // The configured password is stored encrypted and decrypted through
                            // Utils.DecryptString before use.
                            CertificatePassword = Utils.DecryptString(ConfigurationManager.AppSettings["CertificatePassword"]);
                        }
                        else
                        {
                            Log.Information("No CertificatePassword found in AppSettings, Going to assume certification file has no password");
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["CertificateThumbprint"]))
                        {
                            CertificateThumbprint = ConfigurationManager.AppSettings["CertificateThumbprint"];
                        }
                    }

                }
                else
                {
                    if (IsDelegatedApp)
                    {
                        ClientId = delegatedClientId;
                    }
                    else
                    {
                        ClientId = applicationClientId;
                    }
                }

                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["TenantID"]))
                {
                    tenantID = ConfigurationManager.AppSettings["TenantID"];
                }
                else
                {
                    Log.Information("No Azure Tenant ID from AppSettings");
                }

                // A certificate failure is logged and leaves certificate null; the delegated path
                // never uses it and keeps working.
                try
                {
                    InitCertificate();
                }
                catch (Exception ex)
                {
                    Log.Information(ex, "Unable to init cert file.");
                }
                Log.Information("Azure AD Setting for Authentication -> " + Environment.NewLine
                    + "UseTalnelioApp: " + UseTalnelioApp.ToString() + Environment.NewLine
                    + "IsDelegatedApp: " + IsDelegatedApp.ToString() + Environment.NewLine
                    + "CertificationName: " + ClientId + Environment.NewLine
                    + "CertificateKey: " + UseThumbprint.ToString() + Environment.NewLine
                    + "CertificateName: " + CertificateName + Environment.NewLine
                    + "CertificateThumbprint: " + CertificateThumbprint + Environment.NewLine
                    + "TenantUrl: " + tenantID + Environment.NewLine
                );
            }
            catch (Exception ex)
            {
                Log.Information(ex, "Unable to initalize Azure AD settings for authentication");
            }
        }
        #endregion

        #region Get Logic

        /// <summary>
        /// Assigned Azure Permissions Requred to the connected Azure Application
        /// </summary>
        public static string[] GetScopes(string tenantUrl = "")
        {
            if (!string.IsNullOrEmpty(tenantUrl))
            {
                Uri uri = new Uri(tenantUrl);
                var baseUri = uri.Scheme + "://" + uri.Authority;
                if (IsDelegatedApp)
                {
                    return new[] { "openid", baseUri + "/AllSites.Write", baseUri + "/AllSites.Manage" };
                }
                else
                {
                    return new[] { baseUri + "/.default" };
                }
            }
            else
            {
                // With no tenant URL the request targets Microsoft Graph: basic user scopes when
                // delegated, or the Graph ".default" scope for app-only.
                if (IsDelegatedApp)
                {
                    return new[] { "openid", "profile", "mail.read" };
                }
                else
                {
                    return new[] { "https://graph.microsoft.com/.default" };
                }
            }
            
        }

        /// <summary>
        /// Returns a new client on every call; callers cast it to the public or confidential
        /// interface that matches IsDelegatedApp.
        /// </summary>
        public static IClientApplicationBase GetClientApp()
        {
            try
            {
                if (IsDelegatedApp)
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
        #endregion

        #region App Instancing
        private static IPublicClientApplication GetPublicClientApp()
        {
            try
            {
                // A missing BrokerDeveloperMode key makes Settings[...] null and is treated as
                // not set. Only the exact string "true" selects
                // the custom HTTP client factory.
                if (AppSettingHelper.AppSettingsSection().Settings["BrokerDeveloperMode"]?.Value == "true")
                {
                    // The "organizations" authority accepts work or school accounts from any
                    // tenant. Registering the cache callbacks on every new client is what lets
                    // GetAccountsAsync and AcquireTokenSilent see accounts beyond this one
                    // instance.
                    IPublicClientApplication PublicClientApp = PublicClientApplicationBuilder.Create(ClientId)
                            .WithAuthority("https://login.microsoftonline.com/organizations", true)
                            .WithDefaultRedirectUri()
                            .WithHttpClientFactory(new MyHttpClientFactory())
                            .Build();
                    TokenCacheHelper.RegisterCallbacks(PublicClientApp.UserTokenCache);
                    return PublicClientApp;
                }
                else
                {
                    IPublicClientApplication PublicClientApp = PublicClientApplicationBuilder.Create(ClientId)
                              .WithAuthority("https://login.microsoftonline.com/organizations", true)
                              .WithDefaultRedirectUri()
                              .Build();
                    TokenCacheHelper.RegisterCallbacks(PublicClientApp.UserTokenCache);
                    return PublicClientApp;
                }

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
                // Unlike the public client, this authority is tenant-specific and is built from
                // tenantID.
                return ConfidentialClientApplicationBuilder.Create(ClientId)
                                .WithCertificate(certificate)
                                .WithTenantId(tenantID)
                                .WithAuthority("https://login.microsoftonline.com/" + tenantID, true)
                                .Build();

            }
            catch (Exception)
            {
                throw;
            }
        }

        private static void InitCertificate()
        {
            try
            {
                // The same UseThumbprint flag that the constructor used to choose which settings
                // to read.
                if (UseThumbprint)
                {
                    certificate = LoadLocalCertificate(StoreLocation.LocalMachine);
                }
                else
                {
                    certificate = LoadCertificateFromFile();
                }

            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Loads the certificate with a given thumbprint from the the local certificate store
        /// </summary>
        /// <param name="certStoreLocation">The location of the certificate store</param>
        private static X509Certificate2 LoadLocalCertificate(StoreLocation certStoreLocation)
        {
            try
            {
                // X509Store constructed with only a location opens the personal ("My") store at
                // that location.
                var cert = new X509Store(certStoreLocation);
                //try to open the store with read-only permission
                X509Certificate2 certResult = null;
                cert.Open(OpenFlags.ReadOnly);
                // validOnly is false, so expired or untrusted certificates with a matching
                // thumbprint are still returned.
                var certCollection = cert.Certificates.Find(X509FindType.FindByThumbprint, CertificateThumbprint, false);
                // The first match is used; with no match the method returns null.
                if (certCollection.Count > 0)
                {
                    certResult = certCollection[0];
                }
                cert.Close();
                return certResult;

            }
            catch (Exception)
            {
                throw;
            }
        }

        private static X509Certificate2 LoadCertificateFromFile()
        {
            X509Certificate2 certificate = null;

            try
            {
                // The built-in app reads an embedded resource whose name must match
                // CertificateName exactly, and GetManifestResourceStream gives null when none
                // matches. Otherwise CertificateName is a file path resolved against the current
                // directory, and Open throws if it is missing.
                var certStream = (UseTalnelioApp) ? Assembly.GetExecutingAssembly().GetManifestResourceStream(CertificateName)
                    : new FileInfo(CertificateName).Open(FileMode.Open, FileAccess.Read, FileShare.Read);

                // A using block accepts a null stream, so the null check can sit inside it.
                using (certStream)
                {
                    if (certStream == null)
                    {
                        return null;
                    }

                    byte[] certData = new byte[certStream.Length];

                    certStream.Read(certData, 0, certData.Length);
                    // The bytes are published before the certificate is constructed, so
                    // CertificateStream is set even if the constructor throws, for example on a
                    // wrong password.
                    CertificateStream = certData;
                    certificate = new X509Certificate2(certData, CertificatePassword);


                }
            }
            catch (Exception)
            {
                throw;
            }

            return certificate;
        }

        #endregion

        #region Access Logic
        /// <summary>
        /// Chooses the user or app-only token path from IsDelegatedApp and passes tenantUrl through
        /// to GetScopes.
        /// </summary>
        public static async Task<AuthenticationResult> GetAuthenticationResult(string tenantUrl = "")
        {
            try
            {
                if (IsDelegatedApp)
                {
                    return await GetAuthenticationResultForDelegatedAsync(tenantUrl);
                }
                else
                {
                    return await GetAuthenticationResultForApplicationAsync(tenantUrl);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static async Task<AuthenticationResult> GetAuthenticationResultForApplicationAsync(string tenantUrl = "")
        {
            try
            {
                // The cast holds because GetClientApp returns a confidential client whenever
                // IsDelegatedApp is false.
                IConfidentialClientApplication confidentialClient = (IConfidentialClientApplication) GetClientApp();

                try
                {
                    authenticationResult = await confidentialClient
                           .AcquireTokenForClient(GetScopes(tenantUrl))
                           .ExecuteAsync();
                }
                catch (MsalUiRequiredException ex)
                {
                    try
                    {
                        // The identical request is retried once. If it fails again with an
                        // MsalException, the result is null and the logged message comes from the
                        // first exception.
                        authenticationResult = await confidentialClient
                           .AcquireTokenForClient(GetScopes(tenantUrl))
                           .ExecuteAsync();
                    }
                    catch (MsalException)
                    {
                        authenticationResult = null;
                        Log.Error("Error Getting Access Token - " + ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    // Any other token failure also returns null rather than throwing, so callers
                    // must check the result.
                    authenticationResult = null;
                    Log.Error("Error Getting Access Token for application -> " + ex.Message);
                }

                return authenticationResult;
            }
            catch (Exception ex)
            {
                // Only failures outside the token request, such as building or casting the client,
                // are logged and rethrown.
                Log.Error("Error Getting Access Token for application -> " + ex.Message);
                throw;
            }
        }


        private static async Task<AuthenticationResult> GetAuthenticationResultForDelegatedAsync(string tenantUrl = "")
        {

            try
            {
                AuthenticationResult result = null;
                IPublicClientApplication clientApp = (IPublicClientApplication)GetClientApp();
                Serilog.Log.Information("Trying to Acquire Token Silent");
                IEnumerable<IAccount> accounts = await clientApp.GetAccountsAsync();
                // With an empty cache the account is null, and the silent call then raises
                // MsalUiRequiredException, which leads to the interactive prompt.
                IAccount firstAccount = accounts.FirstOrDefault();
                try
                {
                    result = await clientApp.AcquireTokenSilent(GetScopes(tenantUrl), firstAccount)
                        .ExecuteAsync();
                }
                catch (MsalUiRequiredException ex)
                {
                    Serilog.Log.Error("Error Getting Access Token - " + ex.Message);
                    try
                    {
                        // Shows the account picker, preselecting the cached account if there is
                        // one; a failure here is logged and rethrown to the caller.
                        result = await clientApp.AcquireTokenInteractive(GetScopes(tenantUrl))
                            .WithAccount(firstAccount)
                            .WithPrompt(Prompt.SelectAccount)
                            .ExecuteAsync();
                    }
                    catch (MsalException msalEx)
                    {
                        Serilog.Log.Information("Unable to Acquire Token - " + msalEx.Message);
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    // Other errors from the silent call are logged and the method returns null
                    // without trying the interactive path.
                    Serilog.Log.Information(ex, "Unable to acquire token via silent method, try to do it the interactive way");


                }
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion
    }
}

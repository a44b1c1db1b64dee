// Stand-in for the sign-in to Azure AD: writes the O365 Active Directory service's token cache
// (ProgramData\Talnelio\Deployer\.msalcache.bin3, MSAL's cache format, protected for the machine as
// the service protects it) as if the user had signed in, so the service's silent sign-in finds an
// account and a token for the Graph scopes and for the SharePoint scopes of the tenant's host. The
// token is the one GraphStandInServer accepts.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GraphStandIn
{
    public static class SignIn
    {
        public static readonly string CacheFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Talnelio", "Deployer", ".msalcache.bin3");

        /// <summary>
        /// Signs userName of tenant tenantId in to the application clientId for the delegated
        /// Graph scopes, and for the SharePoint scopes of each given host (https://host), with a
        /// token valid for the given time; returns the token.
        /// </summary>
        public static string WriteTokenCache(string clientId, string tenantId, string userName, TimeSpan lifetime, params string[] sharePointHosts)
        {
            const string environment = "login.microsoftonline.com";
            string token = Guid.NewGuid().ToString("N");
            string userId = Guid.NewGuid().ToString();
            string homeAccountId = userId + "." + tenantId;
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var targets = new[] { "mail.read openid profile" }
                .Concat(sharePointHosts.Select(host => host + "/AllSites.Write " + host + "/AllSites.Manage openid profile"));

            var cache = new JObject
            {
                ["Account"] = new JObject
                {
                    [homeAccountId + "-" + environment + "-" + tenantId] = new JObject
                    {
                        ["home_account_id"] = homeAccountId,
                        ["environment"] = environment,
                        ["realm"] = tenantId,
                        ["local_account_id"] = userId,
                        ["username"] = userName,
                        ["authority_type"] = "MSSTS"
                    }
                },
                ["AccessToken"] = new JObject(targets.Select(target => new JProperty(
                    homeAccountId + "-" + environment + "-accesstoken-" + clientId + "-" + tenantId + "-" + target,
                    new JObject
                    {
                        ["home_account_id"] = homeAccountId,
                        ["environment"] = environment,
                        ["client_id"] = clientId,
                        ["secret"] = token,
                        ["credential_type"] = "AccessToken",
                        ["realm"] = tenantId,
                        ["target"] = target,
                        ["cached_at"] = now.ToString(),
                        ["expires_on"] = (now + (long)lifetime.TotalSeconds).ToString(),
                        ["extended_expires_on"] = (now + (long)lifetime.TotalSeconds).ToString(),
                        ["token_type"] = "Bearer"
                    }))),
                ["RefreshToken"] = new JObject
                {
                    [homeAccountId + "-" + environment + "-refreshtoken-" + clientId + "--"] = new JObject
                    {
                        ["home_account_id"] = homeAccountId,
                        ["environment"] = environment,
                        ["client_id"] = clientId,
                        ["secret"] = Guid.NewGuid().ToString("N"),
                        ["credential_type"] = "RefreshToken"
                    }
                }
            };

            Directory.CreateDirectory(Path.GetDirectoryName(CacheFilePath));
            byte[] data = Encoding.UTF8.GetBytes(cache.ToString());
            File.WriteAllBytes(CacheFilePath, ProtectedData.Protect(data, null, DataProtectionScope.LocalMachine));
            return token;
        }
    }
}

/*
 * Serializable record of one credential: the target Uri, user name, password, domain and the
 * SPAuthenticationMode to use with them.
 */
using System;
using Talnelio.Common.OnlineCommonUtils.AuthenticationWs;

namespace Talnelio.Common.OnlineCommonUtils
{
    [Serializable]
    public class CredentialCacheData
    {
        public Uri Uri { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public SPAuthenticationMode AuthMode { get; set; }
    }
}

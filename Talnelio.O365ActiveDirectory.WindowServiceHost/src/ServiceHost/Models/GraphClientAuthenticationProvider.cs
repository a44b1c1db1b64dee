/*
 * Attaches a bearer token to each Graph request, reusing the cached authentication result until
 * its expiry time passes and only then requesting a new one.
 */
using Microsoft.Graph;
using Microsoft.Identity.Client;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Talnelio.O365ActiveDirectory.AzureAuthentication;

namespace Talnelio.O365ActiveDirectory.ServiceHost.Models
{
    public class GraphClientAuthenticationProvider : IAuthenticationProvider
    {
        private AuthenticationResult _authResult;
        public async Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            if (_authResult == null || DateTime.Now > _authResult.ExpiresOn)
            {
                // Blocks on the token request until it completes, then keeps the result for later
                // calls.
                _authResult = AzureAppAuthentication.GetAuthenticationResult("").Result;
            }

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _authResult.AccessToken);
        }
    }
}

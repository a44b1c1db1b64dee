/*
 * Static client for the Confluence REST API. Initialize stores the base URL and credentials, and
 * every Connect and ConnectPost call builds a new RestSharp client from that shared state.
 * Requests use basic authentication, and anything other than HTTP 200 is logged and turned into an
 * empty string instead of an exception. The generic overloads deserialize that string with
 * Json.NET. Small helpers build authentication headers and query strings and compare version
 * numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Text;
using RestSharp;
using Newtonsoft.Json;
using System.Net;
using RestSharp.Authenticators;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;
using System.Web;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.Models;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.Extensions;
using System.Net.Http;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.RestApi
{
    public static class ApiHelper
    {
        public static string _logName = "ApiHelper";
        public static string _baseUrl;
        public static string _userName;
        public static string _password;
        private static Uri _baseAddress;
        private static TimeSpan _timeout;

        /// <summary>
        /// Stores the settings before parsing the URL, so an invalid URL still leaves url, username
        /// and password set. It then returns false with the exception message.
        /// </summary>
        public static bool Initialize(string url, string username, string password, out string errorMessage)
        {
            try
            {
                _baseUrl = url;
                _userName = username;
                _password = password;

                _baseAddress = new Uri(url);
                if (url.StartsWith("https:", StringComparison.OrdinalIgnoreCase))
                {
                    // Enables TLS 1.0 to 1.2 process-wide, which affects every connection the
                    // process makes, not just these requests.
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                }
                Log.WriteLine(LogLevel.Error, _logName, $"ApiHelper initialized with BaseUrl: '{_baseUrl}'");
                errorMessage = string.Empty;
                return true;
            }
            catch(Exception ex)
            {
                errorMessage = $"ApiHelper initialization failed with BaseUrl: '{_baseUrl}'\n {ex.Message}";
                Log.WriteLine(LogLevel.Error, _logName, errorMessage, ex);
                return false;
            }
        }

        /// <summary>
        /// Clears only the base address. Until Initialize runs again, Connect throws inside its try
        /// block, logs the error and returns an empty string.
        /// </summary>
        public static void ResetCredential()
        {
            _baseAddress = null;
        }

        public static string Connect(string requestEndpoint, bool requiresAuthentication = true)
        {

            try
            {
                var client = new RestClient(_baseAddress);
                // Absolute URLs, such as full next links, have the base address removed so that
                // they resolve against the client's base address.
                if (requestEndpoint.Contains(_baseAddress.ToString()))
                {
                    requestEndpoint = requestEndpoint.Replace(_baseAddress.ToString(), "");
                }
                var request = new RestRequest(requestEndpoint);
                if (requiresAuthentication)
                {
                    client.Authenticator = new HttpBasicAuthenticator(_userName, _password);
                }
                else
                {
                    // The 30-second timeout applies only to unauthenticated requests;
                    // authenticated ones keep the library default.
                    request.Timeout = 30 * 1000;
                }
                request.AddHeader("Content-Type", "application/json");
                var response = client.Execute(request);
                if (response.StatusCode.Equals(System.Net.HttpStatusCode.OK))
                {
                    return response.Content;
                }
                // Thrown only to reach the catch below, which logs it; callers never see it and
                // get an empty string.
                throw new Exception($"Api request returned {response.StatusCode}");
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, _logName, $"Error occured while executing a api request against '{requestEndpoint}'.", ex);
            }
            return string.Empty;
        }

        public static T Connect<T>(string requestEndpoint, bool requiresAuthentication = true)
        {
            var content = Connect(requestEndpoint, requiresAuthentication);
            // On a failed request it is the empty string that gets deserialized, so callers must
            // handle a default result.
            return JsonConvert.DeserializeObject<T>(content);
        }

        public static T Connect<T>(string requestEndpoint, string jsonContent, bool requiresAuthentication = true)
        {
            var content = ConnectPost(requestEndpoint, jsonContent, requiresAuthentication);
            return JsonConvert.DeserializeObject<T>(content);
        }
        /// <summary>
        /// Unlike Connect, it does not strip the base address from the endpoint and sets no
        /// timeout.
        /// </summary>
        public static string ConnectPost(string requestEndpoint, string jsonContent, bool requiresAuthentication = true)
        {

            try
            {
                var client = new RestClient(_baseAddress);
                if (requiresAuthentication)
                {
                    client.Authenticator = new HttpBasicAuthenticator(_userName, _password);
                }
                var request = new RestRequest(requestEndpoint, Method.POST);
                request.AddParameter("application/json; charset=utf-8", jsonContent, ParameterType.RequestBody);
                request.AddHeader("Content-Type", "application/json");
                var response = client.Execute(request);
                if (response.StatusCode.Equals(System.Net.HttpStatusCode.OK))
                {
                    return response.Content;
                }
                throw new Exception($"Api request returned {response.StatusCode}");
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, _logName, $"Error occured while executing a api request against '{requestEndpoint}'.", ex);
            }
            return string.Empty;
        }

        public static AuthenticationHeaderValue ToAuthHeaderValue(string username, string password)
        {
            // Encodes "username:password" as ASCII and then Base64 under the Basic scheme, for
            // example "u:p" giving "Basic dTpw".
            return new AuthenticationHeaderValue(
              "Basic", Convert.ToBase64String(
                   System.Text.Encoding.ASCII.GetBytes($"{username}:{password}")));
        }

        /// <summary>
        /// Joins the pairs with '&amp;' without URL encoding, for example {a:1, b:2} giving
        /// "a=1&amp;b=2".
        /// </summary>
        public static string ToParams(this IDictionary<string, string> dict)
        {
            var kvps = dict.Select(item => $"{item.Key}={item.Value}");
            return string.Join("&", kvps);
        }

        public static string ToParams(this IDictionary<string, IEnumerable<string>> dict)
        {
            // Values for one key are comma-joined, for example expand: [x, y] giving "expand=x,y".
            var kvps = dict.Select(item => $"{item.Key}={string.Join(",", item.Value)}");
            return string.Join("&", kvps);
        }

        /// <summary>
        /// True for any major above 5, or major 5 with minor above 4. For example 5.5 gives true,
        /// while 5.4 and 4.9 give false.
        /// </summary>
        public static bool IsRestSupported(int major, int minor)
        {
            if(major > 5)
            {
                return true;
            }
            if(major == 5 && minor > 4)
            {
                return true;
            }
            return false;
        }

    }
}

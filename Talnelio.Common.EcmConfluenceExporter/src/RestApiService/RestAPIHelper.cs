/*
 * Fetches a content item by id with its ancestors expanded, using basic authentication from the
 * given service, and returns the ancestor ids as strings. Any non-OK status or any exception,
 * including failed deserialization, produces an empty array instead, so callers cannot tell a page
 * with no ancestors from a failed request.
 */
using System;
using System.Linq;
using System.Net;
using System.Web;
using RestSharp;
using RestSharp.Authenticators;
using Newtonsoft.Json;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService
{
    public class RestAPIHelper
    {
        public static string[] getAnsistors(long id,ConfluenceService _service)
        {
            try
            {
                var client = new RestClient(_service.BaseUrl);
                client.Authenticator = new HttpBasicAuthenticator(_service.UserName, _service.Password);

                var request = new RestRequest("/rest/api/content/" + id.ToString(), Method.GET);
                request.AddHeader("Content-Type", "application/json");
                request.AddQueryParameter("expand", "ancestors");
                IRestResponse response = client.Execute(request);

                if (response.StatusCode.Equals(HttpStatusCode.OK))
                {
                    var content = JsonConvert.DeserializeObject<R_RemotePageSummary>(response.Content);
                    // Ancestor ids keep the order in which they were deserialized from the
                    // response.
                    return content.ancestors.Select(x => x.id.ToString()).ToArray();
                }
            }
            catch (Exception)
            {
                
            }

            return new string[0];
        }

    }
}

/*
 * Replaces each contributors macro element in the page with the contributors block the server
 * renders through its macro preview REST endpoint, before the base handler's processing runs. One
 * client with basic authentication is built per page, and one preview request is posted for each
 * macro, carrying the page id and the macro's ac-parameter values. From each OK response, the
 * first div with class plugin-contributors is taken, its links are prefixed with the server URL,
 * and it replaces the macro node. Errors for one macro are logged and the next macro is tried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using RestSharp;
using System.Net;
using System.Web;
using RestSharp.Authenticators;


namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{

    public class ContributorsMacroHandler : HandlerBase
    {

        private readonly string _serverUrl;
        private readonly string _userName;
        private readonly string _password;
        /// <summary>
        /// Chooses ac-structured-macro (true) or ac-macro (false) as the element name in the XPath.
        /// </summary>
        private readonly bool _serverVersion53OrAbove;

        private const string LogName = "Contributers Macro Handler";

     
        //If the server is v5.3 or above, macros will be in ac-structured-macro tags
        //If running on an older version, macros will be in ac-macro tags
        public ContributorsMacroHandler(string serverUrl, string userName, string password, bool serverVersion53OrAbove)
        {
            _serverUrl = serverUrl;
            _userName = userName;
            _password = password;
            _serverVersion53OrAbove = serverVersion53OrAbove;
           
        }

        public override void ProcessContent()
        {
            // Runs before the base so that the base processing sees the rendered markup.
            RenderContributersMacroUsingPreview();
            base.ProcessContent();
        }

        //See: https://developer.atlassian.com/confdev/confluence-server-rest-api/confluence-rest-api-examples/macros-and-body-content#Macrosandbodycontent-macro_preview_api
        private void RenderContributersMacroUsingPreview()
        {
            //Check for the Contributors macro
            var contributersXpath = string.Format("//{0}[@{1}=\"contributors\"]", _serverVersion53OrAbove ? "ac-structured-macro" : "ac-macro", "ac-name");
            var pageId = Item.GetPropertyValue(ConfluenceProperties.IdProperty).ToString();
            var pageTitle = Item.GetPropertyValue(ConfluenceProperties.TitleProperty).ToString();
            try
            {
                // When nothing matches, SelectNodes returns null, so no client is created and no
                // request is sent.
                var contributersNodes = Document.DocumentNode.SelectNodes(contributersXpath);
                if (contributersNodes == null) return;

                // Trailing slashes are trimmed from the base URL because the request path below
                // starts with a slash.
                var client = new RestClient(_serverUrl.TrimEnd('/'));

                // The credentials are set once and sent with every preview request for this page;
                // no separate login call is made.
                client.Authenticator = new HttpBasicAuthenticator(_userName, _password);

                foreach (var node in contributersNodes)
                {

                    var requestBody = new JsonObject
                    {
                        {"contentId", pageId},
                        {
                            "macro",
                            new JsonObject
                            {
                                {"name", "contributors"},
                                {"body", string.Empty},
                            }
                        }
                    };

                    var paramNodes = node.SelectNodes("ac-parameter");
                    if (paramNodes != null)
                    {

                        // If a parameter name repeats, its last value wins.
                        var tempDict = new Dictionary<string, string>();

                        foreach (var param in paramNodes)
                        {
                            var paramName = param.GetAttributeValue("ac-name", string.Empty);
                            // Here the name must match exactly in case. Every child node is
                            // inspected and only those with a non-empty ri-space-key are kept, so
                            // text nodes between them are dropped; e.g. ri-space children with
                            // keys DEV and OPS give "DEV,OPS". A spaces parameter with no children
                            // falls to the branch below and sends its inner text.
                            if (paramName == "spaces" && param.HasChildNodes)
                            {
                                var tempList = new List<string>();
                                foreach (var item in param.ChildNodes.ToList())
                                {
                                    var itemSpaceKey = item.GetAttributeValue("ri-space-key", string.Empty);
                                    if (!string.IsNullOrEmpty(itemSpaceKey))
                                    {
                                        tempList.Add(itemSpaceKey);
                                    }

                                }
                                tempDict[paramName] = string.Join(",", tempList);
                            }
                            else
                            {
                                tempDict[paramName] = param.InnerText;
                            }
                        }

                        var paramsObj = new JsonObject();
                        foreach (var item in tempDict)
                        {
                            // Values are sent as found, without HTML decoding.
                            paramsObj.Add(item.Key, item.Value);
                        }

                        ((JsonObject)requestBody["macro"]).Add("params", paramsObj);

                    }


                    var request = new RestRequest("/rest/tinymce/1/macro/preview", Method.POST);

                    request.AddHeader("Accept", "text/html, */*");
                    request.AddParameter("application/json; charset=utf-8", requestBody, ParameterType.RequestBody);
                    try
                    {
                        var response = client.Execute(request);

                        if (!response.StatusCode.Equals(HttpStatusCode.OK))
                        {
                            Log.WriteLine(LogLevel.Warning, LogName, "Diagnostic: PageTitle: '{0}' Unable to render preview Contributers Macro. ResponseStatus: {1} StatusDescription: {2}", pageTitle, response.ResponseStatus, response.StatusDescription);
                            // On a non-OK status this macro element stays unchanged.
                            continue;
                        }

                        var previewDoc = new HtmlDocument();

                        previewDoc.LoadHtml(response.Content);

                        // Only the first plugin-contributors div is used; if there is none, the
                        // macro node stays in place and nothing is logged.
                        var contributerNode = previewDoc.DocumentNode.SelectSingleNode(".//div[contains(@class,'plugin-contributors')]");
                        if (contributerNode != null)
                        {
                           
                            var linkNodes = contributerNode.SelectNodes(".//a");
                            if (linkNodes != null)
                            {
                                foreach (var aNode in linkNodes)
                                {
                                    var href = aNode.GetAttributeValue("href", string.Empty);
                                    // Each href is prefixed with the trimmed server URL, so a
                                    // relative href starting with / joins with a single slash; an
                                    // anchor without an href gets the bare server URL.
                                    aNode.SetAttributeValue("href", _serverUrl.TrimEnd('/') + href);
                                }
                            }
                            // The links are rewritten before the move, so the node placed in the
                            // page already carries the prefixed hrefs.
                            node.ParentNode.ReplaceChild(contributerNode, node);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Warning, LogName, "Diagnostic: PageTitle: '{0}' Error occured in rendering Contributers Macro", pageTitle, ex);
                    }
                }


            }
            catch (Exception ex)
            {
                // Errors outside the per-macro block stop processing of the remaining macros on
                // this page.
                Log.WriteLine(LogLevel.Warning, LogName, "Diagnostic: PageTitle: '{0}' Error occured while trying to process Contributers Macro", pageTitle, ex);
            }


        }

    }
}

/*
 * Replaces each content-by-label macro element in the page document with the list the server
 * renders for it through its macro preview REST endpoint, then lets the base handler continue.
 * ProcessContent does the rendering before calling the base implementation, so the base sees the
 * replaced markup. For each macro, the page id and the macro's ac-parameter values are packed into
 * a JSON body and posted with basic authentication. The first ul or div with class
 * content-by-label in the response replaces the macro node, and its links that contain /display/
 * are turned into wiki links. Errors for one macro are logged and that macro is skipped; errors
 * outside the loop end processing for the page.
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
    /// <summary>
    /// Keeps the server connection settings given at construction; Item and Document are inherited
    /// and read only when ProcessContent runs.
    /// </summary>
    public class ContentByLabelMacro : HandlerBase
    {

        private readonly string _serverUrl;
        private readonly string _userName;
        private readonly string _password;
        /// <summary>
        /// Chooses the element name in the macro XPath: ac-structured-macro when true, ac-macro
        /// when false.
        /// </summary>
        private readonly bool _serverVersion53OrAbove;
        private readonly string _hostname;

        private const string LogName = "Content By Label Macro Handler";

        public APIService.ConfluenceService Service;

        //If the server is v5.3 or above, macros will be in ac-structured-macro tags
        //If running on an older version, macros will be in ac-macro tags
        public ContentByLabelMacro(string serverUrl, string userName, string password, bool serverVersion53OrAbove, string hostName)
        {
            _serverUrl = serverUrl;
            _userName = userName;
            _password = password;
            _serverVersion53OrAbove = serverVersion53OrAbove;
            _hostname = hostName;
        }

        public override void ProcessContent()
        {
            // Runs first so that the base processing works on the document with the macros already
            // replaced.
            RenderContentByLabelUsingPreview();
            base.ProcessContent();
        }

        //See: https://developer.atlassian.com/confdev/confluence-server-rest-api/confluence-rest-api-examples/macros-and-body-content#Macrosandbodycontent-macro_preview_api
        private void RenderContentByLabelUsingPreview()
        {
            //Check for the ContentByLabel macro
            var contentByLabelXpath = string.Format("//{0}[@{1}=\"contentbylabel\"]", _serverVersion53OrAbove ? "ac-structured-macro" : "ac-macro", "ac-name");
            // The id becomes the contentId of every preview request, and the title is used only in
            // log messages.
            var pageId = Item.GetPropertyValue(ConfluenceProperties.IdProperty).ToString();
            var pageTitle = Item.GetPropertyValue(ConfluenceProperties.TitleProperty).ToString();
            try
            {
                // The XPath matches elements whose ac-name is contentbylabel, e.g.
                // //ac-structured-macro[@ac-name="contentbylabel"] when the flag is true;
                // SelectNodes gives null rather than an empty list when nothing matches, so the
                // page is left untouched and no request is sent.
                var contentByLabelNodes = Document.DocumentNode.SelectNodes(contentByLabelXpath);

                if (contentByLabelNodes == null) return;

                var client = new RestClient(_serverUrl) { CookieContainer = new CookieContainer() };
                
                // The login is attempted once per page and only when at least one macro exists; a
                // non-OK status logs a warning and returns before any macro is replaced.
                var loginResponse = ConfluenceUtils.GetLoginResponse(_serverUrl, _userName, _password);

                if (!loginResponse.StatusCode.Equals(HttpStatusCode.OK))
                {
                    Log.WriteLine(LogLevel.Warning, LogName, "Diagnostic: PageTitle: '{0}' Unable to login using GET method for Children Display Macro. Response: {1} ResponseDesciption: {2}", pageTitle, loginResponse.ResponseStatus, loginResponse.StatusDescription);
                    return;
                }

                foreach (var node in contentByLabelNodes)
                {

                    // The body names the page and the macro with an empty body; a params key is
                    // added below only when the element has ac-parameter children.
                    var requestBody = new JsonObject
                    {
                        {"contentId", pageId},
                        {
                            "macro",
                            new JsonObject
                            {
                                {"name", "contentbylabel"},
                                {"body", string.Empty},
                            }
                        }
                    };

                    // The relative path selects only direct ac-parameter children of this macro
                    // element.
                    var paramNodes = node.SelectNodes("ac-parameter");
                    if (paramNodes != null)
                    {

                        // Keyed by parameter name, so a repeated name keeps only its last value.
                        var tempDict = new Dictionary<string, string>();

                        foreach (var param in paramNodes)
                        {
                            var paramName = param.GetAttributeValue("ac-name", string.Empty);
                            // The spaces parameter, matched in any case, holds ri-space elements
                            // rather than text: their ri-space-key attributes are joined with
                            // commas, e.g. keys DEV and OPS give "DEV,OPS", and a child without
                            // the attribute adds an empty entry.
                            if (paramName.Equals("spaces", StringComparison.OrdinalIgnoreCase))
                            {
                                var riSpace = param.ChildNodes.Where(x => x.Name == "ri-space").ToList();
                                var tempList = new List<string>();
                                foreach (var item in riSpace)
                                {
                                    var itemSpaceKey = item.GetAttributeValue("ri-space-key", string.Empty);
                                    tempList.Add(itemSpaceKey);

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
                            // Values are HTML-decoded here, so an entity such as &amp; in the
                            // inner text reaches the server as &.
                            paramsObj.Add(item.Key, HttpUtility.HtmlDecode(item.Value));
                        }

                        ((JsonObject)requestBody["macro"]).Add("params", paramsObj);

                    }

                    // The path has no leading slash and is resolved against the base URL given to
                    // the client.
                    var request = new RestRequest("rest/tinymce/1/macro/preview", Method.POST);

                    // The basic-auth credentials are attached to each preview request, in addition
                    // to the login made above.
                    client.Authenticator = new HttpBasicAuthenticator(_userName, _password);
                    request.AddHeader("Accept", "text/html, */*");
                    // In RestSharp a RequestBody parameter uses its name as the content type, so
                    // the JSON object is sent as the raw body labelled application/json.
                    request.AddParameter("application/json; charset=utf-8", requestBody, ParameterType.RequestBody);
                    // Errors for one macro are caught here so the remaining macros are still
                    // processed.
                    try
                    {
                        var response = client.Execute(request);

                        if (!response.StatusCode.Equals(HttpStatusCode.OK))
                        {
                            Log.WriteLine(LogLevel.Warning, LogName, "Diagnostic: PageTitle: '{0}' Unable to render preview TOC. ResponseStatus: {1} StatusDescription: {2}", pageTitle, response.ResponseStatus, response.StatusDescription);
                            // A non-OK preview leaves this macro element unchanged and moves on to
                            // the next.
                            continue;
                        }

                        var previewDoc = new HtmlDocument();
                        previewDoc.LoadHtml(response.Content);

                        //These macros are not inline, they create a list on the page which needs to be replaced

                        var contentByLabelTable = previewDoc.DocumentNode.SelectSingleNode("//ul[contains(@class,'content-by-label')]");

                        // The rendered list is looked for first as a ul, then as a div, with the
                        // content-by-label class; only the first match is used.
                        if (contentByLabelTable == null)
                        {
                            contentByLabelTable = previewDoc.DocumentNode.SelectSingleNode("//div[contains(@class,'content-by-label')]");
                        }
                        if (contentByLabelTable != null)
                        {
                            // The node from the preview document is moved into the page in place
                            // of the macro, so the link rewriting below changes the page itself.
                            node.ParentNode.ReplaceChild(contentByLabelTable, node);

                            var aNodes = contentByLabelTable.SelectNodes(".//a");
                            if (aNodes != null)
                            {
                                foreach (var aNode in aNodes)
                                {
                                    var href = aNode.Attributes["href"]?.Value;

                                    if (string.IsNullOrEmpty(href)) continue;

                                    try
                                    {
                                        // Only links containing /display/ are converted, and the
                                        // others keep the server's href; a conversion error is
                                        // logged and the loop goes on with the next link.
                                        if (href.Contains("/display/"))
                                        {
                                            aNode.SetAttributeValue("href", ConfluenceUtils.ConvertConfluenceLinkToWikiLink(href));
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLine(LogLevel.Warning, LogName, "Diagnostic: PageTitle: '{0}' Content By Label Macro Error: Failed to add id attribute to the heading tag", pageTitle, ex);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no matching list in the response, the macro element stays in
                            // the page.
                            Log.WriteLine(LogLevel.Warning, LogName, "PageTitle: '{0}' Content By Label Macro node not found in page response.", pageTitle);
                        }



                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Warning, LogName, "Diagnostic: PageTitle: '{0}' Error occured in rendering TOC", pageTitle, ex);
                    }
                }


            }
            catch (Exception ex)
            {
                // Reached for errors outside the per-macro block, such as during login or node
                // selection; the remaining macros on the page are not processed.
                Log.WriteLine(LogLevel.Warning, LogName, "Diagnostic: PageTitle: '{0}' Error occured while trying to process Children Display Macro", pageTitle, ex);
            }


        }

    }
}

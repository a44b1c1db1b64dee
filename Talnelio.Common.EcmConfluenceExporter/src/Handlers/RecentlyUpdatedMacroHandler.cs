/*
 * Replaces each Confluence recently-updated macro in the page with the list that Confluence itself
 * renders for it. ProcessContent runs RenderRecentlyUpdatedMacroUsingPreview before
 * base.ProcessContent, so later processing sees the rendered list instead of the macro markup. For
 * each macro element found, a JSON request naming the page id and the macro parameters is posted,
 * with basic authentication, to the server's TinyMCE macro preview endpoint. The returned HTML is
 * parsed, its results list is pulled out, the list's links are rewritten to absolute or exported
 * locations, and the list takes the macro element's place. A failed request or an unexpected
 * response leaves that macro element unchanged and is logged as a warning.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using HtmlAgilityPack;
using RestSharp;
using RestSharp.Authenticators;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public class RecentlyUpdatedMacroHandler:HandlerBase
    {
        /// <summary>
        /// Matches a viewpage.action link and captures the numeric pageId query value in the named
        /// group PageId; for '/pages/viewpage.action?pageId=42&amp;x=1' the group holds '42'.
        /// </summary>
        private static readonly Regex RegexPageIdFromViewPageActionLink =
            new Regex(@"/pages/viewpage\.action\?pageId=(?<PageId>\d+).*",
                      RegexOptions.Multiline | RegexOptions.Compiled);
        private readonly string _serverUrl;
        private readonly string _userName;
        private readonly string _password;
        /// <summary>
        /// Chooses the element name the macro lookup uses: ac-structured-macro when true, ac-macro
        /// otherwise.
        /// </summary>
        private readonly bool _serverVersion53OrAbove;
        private readonly ConfluenceService _service;
        private const string LogName = " Recently Updated Macro Handler";

        public RecentlyUpdatedMacroHandler(string serverUrl, string userName, string password, bool serverVersion53OrAbove, ConfluenceService service)
        {
            _serverUrl = serverUrl;
            _userName = userName;
            _password = password;
            _serverVersion53OrAbove = serverVersion53OrAbove;
            _service = service;
        }

        public override void ProcessContent()
        {
            RenderRecentlyUpdatedMacroUsingPreview();
            base.ProcessContent();
        }
        private void RenderRecentlyUpdatedMacroUsingPreview()
        {
            // With the flag set the query is //ac-structured-macro[@ac-name="recently-updated"];
            // otherwise it is //ac-macro[@ac-name="recently-updated"].
            var xpath = string.Format("//{0}[@{1}=\"recently-updated\"]",
                                      _serverVersion53OrAbove ? "ac-structured-macro" : "ac-macro",
                                      "ac-name");
            // The page id goes into every request body so the server renders the macro in this
            // page's context; the title only labels log messages. Both reads sit outside the try,
            // so an exception from them leaves ProcessContent before base.ProcessContent runs.
            var contentId = Item.GetPropertyValue(ConfluenceProperties.IdProperty).ToString();
            var pageTitle = Item.GetPropertyValue(ConfluenceProperties.TitleProperty).ToString();
            try
            {
                var nodes = Document.DocumentNode.SelectNodes(xpath);
                // No matching macro means nothing to render, and no HTTP client is created.
                if (nodes == null) return;

                // One client with basic credentials serves every macro on the page.
                var client = new RestClient(_serverUrl);//Url of Confluence server
                client.Authenticator = new HttpBasicAuthenticator(_userName, _password);

                foreach (var node in nodes)
                {
                    // build request body from macro
                    var requestBody = new JsonObject
                    {
                        { "contentId", contentId },
                        {
                            "macro", new JsonObject
                                     {
                                         { "name", "recently-updated" },
                                         { "body", string.Empty }
                                     }
                        },
                    };

                    // Without ac-parameter children, the macro object is sent with no params key
                    // at all.
                    var parameterNodes = node.SelectNodes(".//ac-parameter");
                    if (parameterNodes != null)
                    {
                        // Parameters are collected in a dictionary, so a repeated parameter name
                        // keeps only its last value, and a parameter without ac-name is stored
                        // under the empty key.
                        var parameters = new Dictionary<string, string>();
                        foreach (var parameterNode in parameterNodes)
                        {
                            var name = parameterNode.GetAttributeValue("ac-name", string.Empty);
                            if (string.Equals(name, "theme"))
                            {
                                // overriding due to some not supported themes might be used (eg default theme 'photo')
                                // and fail to render as a result
                                parameters[name] = "concise";
                            }
                            else
                            {
                                parameters[name] = parameterNode.InnerText;
                            }
                        }
                        // The dictionary is copied into a nested JsonObject and attached as
                        // macro.params; a macro whose only parameter is theme sends
                        // {"theme":"concise"}.
                        var macroParameters = new JsonObject();
                        foreach (var item in parameters)
                            macroParameters.Add(item.Key, item.Value);

                        ((JsonObject)requestBody["macro"]).Add("params", macroParameters);
                    }

                    var request = new RestRequest("/rest/tinymce/1/macro/preview", Method.POST);//Name of Macro preview
                    request.AddHeader("Content-Type", "application/json; charset=utf-8");
                    request.AddHeader("Accept", "text/html, */*; q=0.01");
                    // RestSharp serializes the JsonObject as the raw JSON request body.
                    request.AddParameter("application/json; charset=utf-8", requestBody, ParameterType.RequestBody);

                    try
                    {
                        var renderResult = client.Execute(request);
                        // Any status other than 200 is logged with an exception carrying the
                        // status code. The loop then moves to the next macro and leaves this one
                        // in the document.
                        if (!renderResult.StatusCode.Equals(HttpStatusCode.OK))
                        {
                            Exception ex = new Exception( string.Format( "Failed to render macro preview. ResponseStatus: {0}", renderResult.StatusCode));
                            Log.WriteLine(LogLevel.Warn, LogName, "Diagnostic: PageTitle: '{0}' Unable to render preview Recently Updated Macro. ResponseStatus: {1} StatusDescription: {2}",
                                          pageTitle,renderResult.ResponseStatus, renderResult.StatusDescription,ex);
                            continue;
                        }
                        var outputDoc = new HtmlDocument();
                        outputDoc.LoadHtml(renderResult.Content);
                        // Expects the preview to contain a div whose class includes
                        // recently-updated, holding a div whose class is exactly
                        // results-container, holding a ul. If that shape is absent, nothing is
                        // replaced.
                        var root = outputDoc.DocumentNode.SelectSingleNode(".//div[contains(@class,'recently-updated')]/div[@class=\"results-container\"]/ul");//Collect list of updated recent content
                        if (root != null)
                        {
                            // Each li is one updated item; its main link, and further down its
                            // meta links, are rewritten before the list is moved into the page.
                            var anchors = root.SelectNodes(".//li");//Collecting anchor tag of updated recent contents from list
                            if (anchors != null)
                            {
                                foreach (var a in anchors)
                                {
                                    //To convert Link based on Page/Blog
                                    var anchor = a.SelectSingleNode(".//div[contains(@class,\"update-item-content\")]/a");
                                    if (anchor != null)
                                    {
                                        // The href is URL-decoded first, so the ?preview=/ test
                                        // and the later display-link conversions work on plain
                                        // text.
                                        var link = HttpUtility.UrlDecode(anchor.GetAttributeValue("href", string.Empty));
                                        try
                                        {
                                            var attachmentId = "?preview=/";
                                            if (link.Contains(attachmentId))
                                            {
                                                // Attachment preview links carry a page id, a second
                                                // segment and a file name after ?preview=/. For
                                                // '…?preview=/123/456/a.pdf', parts is
                                                // ['123','456','a.pdf']: page 123 is fetched for its
                                                // space and title, and the href becomes
                                                // _serverUrl/space/Wiki Pages Attachments/, then the
                                                // title made a valid file name by
                                                // GetValidSPSFileName, then /a.pdf. A non-numeric id
                                                // or fewer than three segments throws and falls to
                                                // the catch below.
                                                var part = link.Substring(link.IndexOf(attachmentId) + attachmentId.Length);
                                                var parts = part.Split('/');
                                                var attachmentPageId = int.Parse(parts[0]);
                                                var page = _service.GetPage(attachmentPageId);
                                                anchor.SetAttributeValue("href",
                                                                         _serverUrl + "/" + page.space + "/Wiki Pages Attachments/" +
                                                                         ConfluenceUtils.GetValidSPSFileName(page.title) + "/" +
                                                                         parts[2]);
                                            }
                                            else
                                            {
                                                var contentType = "Wiki Pages";
                                                // An item marked with a content-type-blogpost span
                                                // is treated as a blog post; every other item is
                                                // treated as a wiki page.
                                                if (a.SelectSingleNode(".//span[contains(@class,'content-type-blogpost')]") != null)
                                                    contentType = "Blog Pages";
                                                // Only /display/ links are converted; other links
                                                // keep the value returned by the preview.
                                                if (link.Contains("/display/"))
                                                {
                                                    if (contentType.Equals("Wiki Pages"))
                                                        anchor.SetAttributeValue("href", ConfluenceUtils.ConvertConfluenceLinkToWikiLink(link));
                                                    else
                                                        anchor.SetAttributeValue("href", ConfluenceUtils.ConvertConfluenceLinkToBlogLink(link));
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.WriteLine(LogLevel.Warn, LogName, "Diagnostic: Recently Updated Macro: Error in modiying link: '{0}' for page: '{1}'",link, pageTitle, ex);
                                            // When conversion throws, the decoded link is made
                                            // absolute by prefixing the server URL with any
                                            // trailing slash removed, so '/x' is joined with a
                                            // single slash.
                                            anchor.SetAttributeValue("href", _serverUrl.TrimEnd('/') + link);
                                        }
                                    }
                                }
                            }

                            // Links in each item's meta block are made absolute the same way, but
                            // without decoding.
                            var imageAnchors = root.SelectNodes(".//div[contains(@class,\"update-item-meta\")]/a");
                            if (imageAnchors != null)
                            {
                                foreach (var imageAnchor in imageAnchors)
                                {
                                    var imageLink = imageAnchor.GetAttributeValue("href", string.Empty);
                                    imageAnchor.SetAttributeValue("href", _serverUrl.TrimEnd('/') + imageLink);
                                }
                            }
                            // The rewritten ul from the preview document takes the macro element's
                            // place; the surrounding preview markup is dropped.
                            node.ParentNode.ReplaceChild(root, node);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure for one macro is logged, and the loop continues with the next
                        // macro.
                        Log.WriteLine(LogLevel.Warn, LogName, "Diagnostic: PageTitle: '{0}' Error occured in rendering Recently Updated Macro",pageTitle, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-macro handling, such as the initial XPath
                // selection, so base.ProcessContent still runs.
                Log.WriteLine(LogLevel.Warn, LogName, "Diagnostic: PageTitle: '{0}' Error occured while trying to process Recently Updated Macro",pageTitle, ex);
            }
        }
    }
}

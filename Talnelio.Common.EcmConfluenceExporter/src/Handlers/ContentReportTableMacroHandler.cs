/*
 * Replaces each content-report-table macro in a page's storage markup with the HTML the Confluence
 * server renders for it. For every macro, its ac-parameter children become the params of a JSON
 * body. That body is posted, with the page id and basic authentication, to the macro preview REST
 * endpoint. A 200 response has its tables widened to full width and is parsed. FixUrlLinks then
 * makes its links absolute and cuts its time stamps to a date, and its body element replaces the
 * macro's children. A non-200 response leaves that macro's original content in place, and the next
 * macro is tried.
 */
using System;
using System.Collections.Generic;
using HtmlAgilityPack;
using RestSharp;
using RestSharp.Authenticators;
using System.Net;
using Talnelio.Common.EcmConfluenceExporter.APIService;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public class ContentReportTableMacroHandler : HandlerBase
    {
        /// <summary>
        /// Server root and credentials for the preview requests; _serverUrl is also the base for
        /// resolving relative links in the rendered HTML.
        /// </summary>
        private readonly string _serverUrl;
        private readonly string _userName;
        private readonly string _password;
        private const string LogName = "Content Report Table Macro Handler";

        public ConfluenceService Service { get; set; }
        /// <summary>
        /// Sent as contentId so the server renders each macro in the context of this page.
        /// </summary>
        public string uniquepageId = string.Empty;

        public ContentReportTableMacroHandler(string serverUrl, string userName, string password)
        {
            _serverUrl = serverUrl;
            _userName = userName;
            _password = password;
        }

        public override void ProcessContent()
        {
            uniquepageId = Item.GetPropertyValue(ConfluenceProperties.IdProperty).ToString();
            var version = Item.GetPropertyValue(ConfluenceProperties.VersionProperty).ToString();

            SetContentReportMacroHandlerToHtml(version);
            
            base.ProcessContent();
        }

        private void SetContentReportMacroHandlerToHtml(string version)
        {
            try
            {
                var xpCRT = string.Format("//{0}[@{1}=\"content-report-table\"]",
                    "ac-structured-macro", "ac-name");

                var macroNodes = Document.DocumentNode.SelectNodes(xpCRT);

                var pageTitle = Item.GetPropertyValue(ConfluenceProperties.TitleProperty).ToString();

                // A single dictionary is reused for all macros on the page and is cleared before
                // each macro is read.
                var parameters = new Dictionary<string, string>();

                // One client is made per page and reused for every macro request.
                var client = new RestClient(_serverUrl);

                if (null != macroNodes)
                {
                    foreach (var macroNode in macroNodes)
                    {
                        parameters.Clear();

                        // The body always carries contentId and the macro name with an empty macro
                        // body; params is added only when the macro has ac-parameter children.
                        var body = new JsonObject
                            {
                                {"contentId", uniquepageId},
                                {"macro", new JsonObject {
                                        {"name", "content-report-table"},
                                        {"body", string.Empty}}
                                }
                            };

                        // Only direct ac-parameter children are read, so parameters of nested
                        // macros are not mixed in.
                        var paramNodes = macroNode.SelectNodes("ac-parameter");
                        if (null != paramNodes)
                        {
                            foreach (var paramNode in paramNodes)
                            {
                                var key = paramNode.GetAttributeValue("ac-name", string.Empty);

                                // A spaces parameter given as ri-space elements has no text, so
                                // their ri-space-key values are joined with commas, e.g. spaces
                                // DOC and ENG give "DOC,ENG"; a spaces value with text is sent as
                                // that text.
                                if (key == "spaces" && paramNode.InnerText == "")
                                {
                                    var riSpaceNodes = paramNode.SelectNodes("ri-space");
                                    List<string> spacesnameslist = new List<string>();
                                    foreach (var riSpaceNode in riSpaceNodes)
                                    {
                                        spacesnameslist.Add(riSpaceNode.GetAttributeValue("ri-space-key", string.Empty));
                                    }
                                    var value = string.Join(",", spacesnameslist);
                                    parameters[key] = value;
                                }
                                else
                                {
                                    // A repeated ac-name keeps the last value, and a parameter
                                    // without ac-name is stored under the empty key.
                                    parameters[key] = paramNode.InnerText;
                                }
                            }

                            var result = new JsonObject();

                            foreach (var param in parameters)
                            {
                                result.Add(param.Key, param.Value);
                            }

                            ((JsonObject) body["macro"]).Add("params", result);
                        }

                        var request = new RestRequest("rest/tinymce/1/macro/preview", Method.POST);

                        client.Authenticator =
                            new HttpBasicAuthenticator(_userName, _password);

                        request.AddHeader("Accept", "text/html, */*");

                        // The JsonObject is sent as the raw request body with a JSON content type.
                        request.AddParameter("application/json; charset=utf-8", body, ParameterType.RequestBody);

                        try
                        {
                            IRestResponse response = client.Execute(request);

                            // The macro is skipped before its children are removed, so its storage
                            // markup stays as it was.
                            if (!response.StatusCode.Equals(HttpStatusCode.OK))
                            {
                                Log.WriteLine(LogLevel.Error, LogName, "Diagnostic: PageTitle: '{0}' Unable to render preview content report table. ResponseStatus: {1} StatusDescription: {2}", pageTitle, response.ResponseStatus, response.StatusDescription);
                                continue;
                            }

                            var contentDoc = new HtmlDocument();

                            // A plain text replacement before parsing: every "<table" in the
                            // response gets an inline full-width style.
                            var formattedContent = response.Content.Replace("<table", "<table style=\"width: 100%;\"");

                            contentDoc.LoadHtml(formattedContent);

                            // The body element itself, with the rendered report inside, is what
                            // gets appended to the macro node.
                            var nodes = contentDoc.DocumentNode.SelectNodes("//body");

                            foreach (var node in nodes)
                            {
                                macroNode.RemoveAllChildren();

                                var afterNode = FixUrlLinks(node, _serverUrl);

                                macroNode.AppendChild(afterNode);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Error, LogName, "Diagnostic: PageTitle: '{0}' Error occured in rendering content report table", pageTitle, ex);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed to set content Report table Macro Handler  to html", exception);
            }
        }

        /// <summary>
        /// Both queries start with "//", which in HtmlAgilityPack searches the whole document that
        /// owns the node, not just its subtree; here that is the parsed response.
        /// </summary>
        public HtmlNode FixUrlLinks(HtmlNode item, string baseUrl)
        {
            var linkNodes = item.SelectNodes("//a[@href]");
            if(linkNodes != null)
            {
                foreach (HtmlNode link in linkNodes)
                {
                    string href = link.GetAttributeValue("href", "");
                    // An href that is not a well-formed absolute URI is resolved against baseUrl
                    // by standard URI rules: "/x" replaces the base's path, while "x" replaces
                    // only its last segment.
                    if(!Uri.IsWellFormedUriString(href, UriKind.Absolute))
                    {
                        href = new Uri(new Uri(baseUrl), href).AbsoluteUri;
                        link.SetAttributeValue("href", href);
                    }
                }
            }

            var timeNodes = item.SelectNodes("//time");
            if(timeNodes != null)
            {
                foreach (HtmlNode time in timeNodes)
                {
                    string datetime = time.GetAttributeValue("datetime", "");
                    if(!String.IsNullOrEmpty(datetime))
                    {
                        // Parsed with the current culture and written back in yyyy-MM-dd form to
                        // both the attribute and the visible text, dropping the time of day; an
                        // unparsable value throws into the caller's per-macro catch, leaving that
                        // macro emptied.
                        string newDateTime = DateTime.Parse(datetime).ToString("yyyy-MM-dd");

                        time.SetAttributeValue("datetime", newDateTime);

                        time.InnerHtml = newDateTime;
                    }
                }
            }

            return item;
        }
    }
}

/*
 * Replaces each tasks-report-macro in a page's storage markup with the HTML the Confluence server
 * renders for it through the macro preview REST endpoint. The macro's direct ac-parameter children
 * become the params of a JSON body, with any pageSize value replaced by "100". That body is posted
 * with basic authentication and the page id. A 200 response has its tables set to full width and
 * is parsed. FixUrlLinks makes its links absolute and cuts its time stamps to a date, and then its
 * body element becomes the macro's only child. Each macro has its own error handling, so one
 * failure does not stop the rest.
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
    public class TasksReportMacroHandler : HandlerBase
    {
        /// <summary>
        /// Server root and credentials for the preview requests; _serverUrl is also the base for
        /// resolving relative links in the rendered HTML.
        /// </summary>
        private readonly string _serverUrl;
        private readonly string _userName;
        private readonly string _password;
        private const string LogName = "Tasks Report Macro Handler";

        public ConfluenceService Service { get; set; }
        /// <summary>
        /// Sent as contentId so the server renders each report in the context of this page.
        /// </summary>
        public string uniquepageId = string.Empty;

        public TasksReportMacroHandler(string serverUrl, string userName, string password)
        {
            _serverUrl = serverUrl;
            _userName = userName;
            _password = password;
        }

        public override void ProcessContent()
        {
            uniquepageId = Item.GetPropertyValue(ConfluenceProperties.IdProperty).ToString();
            var version = Item.GetPropertyValue(ConfluenceProperties.VersionProperty).ToString();

            SetTasksReportMacroHandlerToHtml(version);

            base.ProcessContent();
        }

        private void SetTasksReportMacroHandlerToHtml(string version)
        {
            try
            {
                var xpCRT = string.Format("//{0}[@{1}=\"tasks-report-macro\"]",
                    "ac-structured-macro", "ac-name");

                var macroNodes = Document.DocumentNode.SelectNodes(xpCRT);

                var pageTitle = Item.GetPropertyValue(ConfluenceProperties.TitleProperty).ToString();

                // Shared across all macros on the page and cleared before each one, so parameters
                // from an earlier macro do not carry over to later ones.
                var parameters = new Dictionary<string, string>();

                // One client per page, reused for every macro request on it.
                var client = new RestClient(_serverUrl);

                if (null != macroNodes)
                {
                    foreach (var macroNode in macroNodes)
                    {
                        parameters.Clear();

                        // contentId and the macro name with an empty macro body are always sent;
                        // params is added only when the macro has ac-parameter children.
                        var body = new JsonObject
                            {
                                {"contentId", uniquepageId},
                                {"macro", new JsonObject {
                                        {"name", "tasks-report-macro"},
                                        {"body", string.Empty}}
                                }
                            };

                        var paramNodes = macroNode.SelectNodes("ac-parameter");
                        if (null != paramNodes)
                        {
                            foreach (var paramNode in paramNodes)
                            {
                                var key = paramNode.GetAttributeValue("ac-name", string.Empty);
                           
                                // pageSize is forced to "100" whatever the macro holds; a macro
                                // without a pageSize parameter sends none.
                                if (key == "pageSize")
                                {                
                                    parameters[key] = "100";
                                }
                                else
                                {
                                    // Other parameters are sent as their text; a repeated ac-name
                                    // keeps the last value.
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

                        // Reassigned on the shared client before each request, always with the
                        // same credentials.
                        client.Authenticator =
                            new HttpBasicAuthenticator(_userName, _password);

                        request.AddHeader("Accept", "text/html, */*");

                        request.AddParameter("application/json; charset=utf-8", body, ParameterType.RequestBody);

                        try
                        {
                            IRestResponse response = client.Execute(request);

                            // The macro is skipped before its children are removed, so its storage
                            // markup stays as it was.
                            if (!response.StatusCode.Equals(HttpStatusCode.OK))
                            {
                                Log.WriteLine(LogLevel.Error, LogName, "Diagnostic: PageTitle: '{0}' Unable to render preview tasks report macro. ResponseStatus: {1} StatusDescription: {2}", pageTitle, response.ResponseStatus, response.StatusDescription);
                                continue;
                            }

                            var contentDoc = new HtmlDocument();

                            // Plain text replacement before parsing: every "<table" in the
                            // response gets an inline full-width style.
                            var formattedContent = response.Content.Replace("<table", "<table style=\"width: 100%;\"");

                            contentDoc.LoadHtml(formattedContent);

                            var nodes = contentDoc.DocumentNode.SelectNodes("//body");

                            // The body element itself is appended, so the macro node ends up
                            // holding a body element with the rendered report inside.
                            foreach (var node in nodes)
                            {
                                macroNode.RemoveAllChildren();

                                var afterNode = FixUrlLinks(node, _serverUrl);

                                macroNode.AppendChild(afterNode);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Error, LogName, "Diagnostic: PageTitle: '{0}' Error occured in rendering Tasks Report Macro", pageTitle, ex);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed to set content Tasks Report Macro Handler to html", exception);
            }
        }

        /// <summary>
        /// Both queries start with "//", which in HtmlAgilityPack searches the whole document that
        /// owns the node, here the parsed response, not only the node's subtree.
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
                    // by standard URI rules: "/x" replaces the base's path, "x" only its last
                    // segment.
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
                        // Parsed with the current culture and written back as yyyy-MM-dd to both
                        // the attribute and the visible text, dropping the time of day; an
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

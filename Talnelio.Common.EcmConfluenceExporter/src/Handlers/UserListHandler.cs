/*
 * Replaces Confluence userlister macros with the user table that Confluence renders for them.
 * ProcessContent reads the page title, then posts each macro's groups and online parameters, with
 * the page id, to the TinyMCE macro preview endpoint using basic authentication. It strips images
 * from the result, makes cell links absolute, sets border:none styles and puts the rendered main
 * div in the macro's place. Exceptions are logged as warnings, and base.ProcessContent runs in
 * every case. The preview uses _serverUrl, _userName and _password, which only the three-argument
 * constructor sets; the one-argument constructor sets only Service.
 */
using System;
using System.Net;
using HtmlAgilityPack;
using RestSharp;
using RestSharp.Authenticators;
using Talnelio.Common.EcmConfluenceExporter.APIService;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    internal class UserListHandler : HandlerBase
    {
        private const string LogName = "User List Handler";

        private readonly string _serverUrl;
        private readonly string _userName;
        private readonly string _password;

        public ConfluenceService Service { get; set; }
        private string PageTitle { get; set; }

        public UserListHandler(ConfluenceService service)
        {
            Service = service;
        }

        public UserListHandler(string serverUrl, string userName, string password)
        {
            _serverUrl = serverUrl;
            _userName = userName;
            _password = password;
        }

        public override void ProcessContent()
        {
            try
            {
                // The title is kept in PageTitle only for log messages.
                PageTitle = Item.GetPropertyValue(ConfluenceProperties.TitleProperty).ToString();
                ProcessUserListMacroToHtmlUsingPreview();
            }
            catch (Exception)
            {
                // Logged without the exception object.
                Log.WriteLine(LogLevel.Warn, LogName, "Failed to handle user list");
            }
            base.ProcessContent();
        }

        private void ProcessUserListMacroToHtmlUsingPreview()
        {
            var contentId = Item.GetPropertyValue(ConfluenceProperties.IdProperty).ToString();
            var xpath = string.Format("//{0}[@{1}=\"userlister\"]", "ac-macro", "ac-name");
            var xpath1 = string.Format("//{0}[@{1}=\"userlister\"]", "ac-structured-macro", "ac-name");
            // Structured macros are searched only when no ac-macro userlister exists, so a page
            // using both forms renders only the ac-macro ones.
            var nodes = Document.DocumentNode.SelectNodes(xpath) ?? Document.DocumentNode.SelectNodes(xpath1);
            if (nodes == null) return;
            try
            {
                var client = new RestClient(_serverUrl);//Url of Confluence server
                if (client == null) return;
                foreach (var node in nodes)
                {
                    // groups defaults to '*' when the macro has none, and online is sent only when
                    // present and non-empty. A macro with neither parameter therefore sends params
                    // {"groups":"*"}.
                    var groups = "*";
                    var online = "";
                    var groupsNode = node.SelectSingleNode(".//ac-parameter[@ac-name='groups']");
                    if (groupsNode != null)
                        groups = groupsNode.InnerText;

                    var onlineNode = node.SelectSingleNode(".//ac-parameter[@ac-name='online']");
                    if (onlineNode != null)
                        online = onlineNode.InnerText;

                    var macroParam = new JsonObject { { "groups", groups } };
                    if(online!="")
                        macroParam.Add("online",online);
                    // build request body from macro
                    var requestBody = new JsonObject
                                      {
                                          { "contentId", contentId },
                                          {
                                              "macro", new JsonObject
                                                       {
                                                           { "name", "userlister" },
                                                           { "body", string.Empty },
                                                           {"params", macroParam}
                                                       }
                                          }
                                      };

                    // The relative path has no leading slash and is resolved against the client's
                    // base URL. The authenticator is reassigned with the same credentials on every
                    // iteration.
                    var request = new RestRequest("rest/tinymce/1/macro/preview", Method.POST);
                    client.Authenticator = new HttpBasicAuthenticator(_userName, _password);//UserName and password of Confluence server

                    // Only Accept is set here; the JSON content type comes with the body
                    // parameter.
                    request.AddHeader("Accept", "text/html, */*");
                    request.AddParameter("application/json; charset=utf-8", requestBody, ParameterType.RequestBody);
                    try
                    {
                        var renderResult = client.Execute(request);
                        // A non-200 reply is logged with its response status and description, and
                        // the macro stays in the page.
                        if (!renderResult.StatusCode.Equals(HttpStatusCode.OK))
                        {
                            Log.WriteLine(LogLevel.Warn, LogName, "PageTitle: '{0}' Unable to render preview userlister. ResponseStatus: {1} StatusDescription: {2}", PageTitle, renderResult.ResponseStatus, renderResult.StatusDescription);
                            continue;
                        }
                        var outputDoc = new HtmlDocument();
                        outputDoc.LoadHtml(renderResult.Content);
                        // Images inside cells are removed from the rendered output.
                        var images = outputDoc.DocumentNode.SelectNodes(".//td/img");
                        if (images != null)
                            foreach (var image in images)
                                image.Remove();
                        // Relative hrefs in cells are prefixed with the server URL minus any
                        // trailing slash, so '/x' becomes the server URL followed by '/x'.
                        var tableAnchors = outputDoc.DocumentNode.SelectNodes(".//td/a");
                        if (tableAnchors != null)
                        {
                            foreach (var tableAnchor in tableAnchors)
                            {
                                var tableLink = tableAnchor.GetAttributeValue("href", string.Empty);
                                tableAnchor.SetAttributeValue("href", _serverUrl.TrimEnd('/') + tableLink);
                            }
                        }

                        // SetAttributeValue replaces any style the preview produced, so table, th,
                        // tr and td carry only these border rules; none of this runs when the
                        // output has no table.
                        var tables = outputDoc.DocumentNode.SelectNodes(".//table");
                        if (tables != null)
                        {
                            foreach (var table in tables)
                            {
                                table.SetAttributeValue("style", "border:none;");
                            }
                            var thtags = outputDoc.DocumentNode.SelectNodes(".//th");
                            if(thtags != null)
                                foreach (var th in thtags)
                                {
                                    th.SetAttributeValue("style", "border:none;background:#f0f0f0;");
                                }
                            var trags = outputDoc.DocumentNode.SelectNodes(".//tr");
                            if (trags != null)
                                foreach (var tr in trags)
                                {
                                    tr.SetAttributeValue("style", "border:none;");
                                }
                            var tds = outputDoc.DocumentNode.SelectNodes(".//td");
                            if (tds != null)
                                foreach (var td in tds)
                                {
                                    td.SetAttributeValue("style", "border:none;");
                                }
                        }
                            // The first div whose id contains 'main', searched across the whole
                            // preview document, replaces the macro element.
                            var root = outputDoc.DocumentNode.SelectSingleNode("//div[contains(@id,'main')]");
                        node.ParentNode.ReplaceChild(root, node);
                    }
                    catch (Exception ex)
                    {
                        // A failure for one macro is logged, and the loop goes on to the next.
                        Log.WriteLine(LogLevel.Warn, LogName, "PageTitle: '{0}' User List Error", PageTitle, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches errors around the loop as a whole.
                Log.WriteLine(LogLevel.Warn, LogName, "PageTitle: '{0}' Error occured while trying to process userlister", PageTitle, ex);
            }
        }
    }
}

/*
 * Finds attachments macros in the page markup and asks the Confluence server to render a preview
 * of each one through a REST call with basic authentication. From the returned HTML it reads each
 * attachment's file name and modified cell. It rebuilds them as a styled two-column table whose
 * links point under a "Wiki Pages Attachments" folder for the space and page, and the new table
 * replaces the macro node in place. Errors while sending or reading one preview are logged and the
 * loop moves on to the next macro. Errors anywhere else stop the page's remaining macros and are
 * logged once, and base.ProcessContent runs in both cases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using HtmlAgilityPack;
using RestSharp;
using RestSharp.Authenticators;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using RestSharpMethod = RestSharp.Method;
using Talnelio.Common.EcmConfluenceExporter.Handlers;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    /// <summary>
    /// Handles attachment macros.
    /// </summary>
    public class AttachmentMacroHandler : HandlerBase
    {
        /// <summary>
        /// Passed as the source name on every log line written by this handler.
        /// </summary>
        private const string LogName = "AttachmentMacroHandler";
        private readonly TaskMacroCollection _collection = new TaskMacroCollection();
        /// <summary>
        /// Supplies BaseUrl, UserName and Password; it must be set before ProcessContent runs on a
        /// page that has an attachments macro, because a null value throws inside the outer try and
        /// only the page-level error gets logged.
        /// </summary>
        public ConfluenceService Service;

        public override void ProcessContent()
        {
            var pageTitle = Item.GetPropertyValue(ConfluenceProperties.TitleProperty).ToString();
            // Structured-macro form of the attachments macro; the next line holds the older server
            // macro form.
            var xpath = $"//{ConfluenceConstants.StructuredMacroTagName}[@{ConfluenceConstants.MacroNameAttribute}=\"attachments\"]";
            var serverMacroXPath = $"//{ConfluenceConstants.MacroTagName}[@{ConfluenceConstants.MacroNameAttribute}=\"attachments\"]";

            try
            {
                // The server form is searched only when no structured macros match, so a page
                // holding both forms has only its structured macros converted.
                HtmlNodeCollection nodes = null;
                nodes = Document.DocumentNode.SelectNodes(xpath);
                if (nodes == null)
                {
                    nodes = Document.DocumentNode.SelectNodes(serverMacroXPath);
                }

                if (nodes != null)
                {
                    // One client serves every macro on the page; only the request changes per
                    // macro.
                    var serviceClient = new RestClient(Service.BaseUrl);

                    foreach (HtmlNode macroNode in nodes)
                    {
                        // Space key and page title are reset for each macro, so a page parameter
                        // read from one macro does not carry over to the next.
                        var spaceKey = Item.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty).ToString();
                        var tempPageTitle = pageTitle;
                        var contentId = Item.GetPropertyValue(ConfluenceProperties.IdProperty).ToString();
                        // Request body: the page's content id plus the macro name with an empty
                        // body; a "params" object is added below only when the macro has
                        // parameters.
                        var body = new JsonObject
                        {
                            {"contentId", contentId},
                            {
                                "macro", new JsonObject
                                {
                                    {"name", "attachments"},
                                    {"body", string.Empty}
                                }
                            }
                        };

                        var parameterNodes = macroNode.SelectNodes(ConfluenceConstants.ParameterTagName);
                        if (parameterNodes != null)
                        {
                            var paramDictionary = new Dictionary<string, string>();

                            foreach (HtmlNode parameterNode in parameterNodes)
                            {
                                // The parameter's name attribute, which becomes the key in the
                                // params object; a missing attribute gives an empty key.
                                var macroParamName = parameterNode.GetAttributeValue(ConfluenceConstants.MacroNameAttribute, string.Empty);
                                if (parameterNode.ChildNodes.Any(x => x.Name.Equals("a")) && macroParamName.Equals("page", StringComparison.OrdinalIgnoreCase))
                                {
                                    var replaceable = parameterNode.ChildNodes.FirstOrDefault(x => x.Name.Equals("a")).Attributes["href"].Value.Remove(0, Service.BaseUrl.Length).TrimStart('/');
                                    spaceKey = replaceable.Substring(0, replaceable.IndexOf('/'));
                                    tempPageTitle = parameterNode.InnerText;
                                    paramDictionary[macroParamName] = spaceKey + ":" + tempPageTitle;
                                }
                                else
                                {
                                    // Parameters with the same name overwrite one another, so only
                                    // the last value is sent.
                                    paramDictionary[macroParamName] = parameterNode.InnerText;
                                }
                            }

                            var macroParam = new JsonObject();
                            foreach (var parameter in paramDictionary)
                            {
                                macroParam.Add(parameter.Key, parameter.Value);
                            }
                            ((JsonObject)body["macro"]).Add("params", macroParam);
                        }

                        // The preview endpoint returns the macro rendered as HTML, which is where
                        // the attachment list is read from.
                        var request = new RestRequest("rest/tinymce/1/macro/preview", RestSharpMethod.POST);

                        // The same credentials are set on the shared client before each request.
                        serviceClient.Authenticator = new HttpBasicAuthenticator(Service.UserName, Service.Password);
                        request.AddHeader("Accept", "text/html, */*");
                        // Sends the JsonObject as the JSON request body.
                        request.AddParameter("application/json; charset=utf-8", body, ParameterType.RequestBody);

                        try
                        {
                            var restResult = serviceClient.Execute(request);
                            // Any status other than 200 is logged, and the macro node is left
                            // unchanged in the page.
                            if (!restResult.StatusCode.Equals(HttpStatusCode.OK))
                            {
                                Log.WriteLine(LogLevel.Error, LogName, "Diagnostic: PageTitle: '{0}' Unable to render preview TOC. ResponseStatus: {1} StatusDescription: {2}", pageTitle, restResult.ResponseStatus, restResult.StatusDescription);
                                continue;
                            }

                            var renderedMarkup = new HtmlDocument();
                            renderedMarkup.LoadHtml(restResult.Content);

                            var table = renderedMarkup.DocumentNode.SelectSingleNode("//table[contains(@class,attachments)]");
                            if (table != null)
                            {
                                // Accumulates one styled table row for each attachment link found
                                // in the preview.
                                var tableBody = string.Empty;
                                var rows = table?.SelectNodes("//a[@class='filename']");
                                if (rows != null)
                                {
                                    foreach (var row in rows)
                                    {
                                        // Looks two levels above the file-name link for a td with
                                        // the modified-column classes; when none is found, the
                                        // Modified cell is left empty.
                                        HtmlNode modifiedColumn = row.ParentNode.ParentNode.SelectSingleNode("./td[@class='attachment-created modified-column']");
                                        var title = row.InnerText.Trim();

                                        var attachmentUrl = new Uri(Service.BaseUrl.TrimEnd('/') + "/" + spaceKey + "/Wiki Pages Attachments/" + ConfluenceUtils.GetValidSPSFileName(tempPageTitle) + "/" + ConfluenceUtils.GetValidSPSFileName(title));

                                        tableBody += $"<tr style=\"border: 1px solid #dddddd;text-align:left;\"><td style=\"border: 1px solid #dddddd;text-align:left;\"><a href=\"{attachmentUrl}\">{title}</a></td><td style=\"border: 1px solid #dddddd;text-align:left;\">{(modifiedColumn != null ? modifiedColumn.InnerHtml : string.Empty)}</td></tr>";
                                    }

                                    // Wraps the rows under a File and Modified header inside the
                                    // wiki-content, canvasRteResponsiveTable and tableWrapper
                                    // divs.
                                    var newNode = HtmlNode.CreateNode($"<div class=\"wiki-content\"><div class=\"canvasRteResponsiveTable\"><div class=\"tableWrapper\"><table style=\"border-collapse;\" title=\"Table\" cellpadding=\"7px;\"><tbody><tr style=\"border: 1px solid #dddddd;text-align:left;\"><th style=\"border: 1px solid #dddddd;text-align:left;\">File</th><th style=\"border: 1px solid #dddddd;text-align:left;\">Modified</th></tr>{tableBody}</tbody></table></div></div></div >");
                                    table.SelectSingleNode(".//table[contains(@class,attachments)]");
                                    table = newNode;
                                    // The whole macro node is swapped for the new table. This
                                    // happens only when the preview yields at least one file-name
                                    // link; otherwise the macro stays as it was.
                                    macroNode.ParentNode.ReplaceChild(table, macroNode);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The macro's full markup is logged so the failing node can be
                            // identified.
                            Log.WriteLine(LogLevel.Error, LogName, "Diagnostic: PageTitle: '{0}' Attachment Macro Error: Failed to process attachment macro on node: '{1}'", pageTitle, macroNode.OuterHtml, ex);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Page-level failure; any macros already replaced before the error keep their new
                // tables.
                Log.WriteLine(LogLevel.Error, LogName, " Attachment Macro: Error in creating attachment link on page: '{0}'", pageTitle);
            }
            // Runs whether or not the attachment conversion succeeded.
            base.ProcessContent();
        }
    }
}

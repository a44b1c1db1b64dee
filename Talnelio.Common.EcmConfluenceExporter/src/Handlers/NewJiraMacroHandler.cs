/*
 * Replaces each jira macro in the page HTML with either a single issue link or a table of issues
 * from a Jira search. ProcessContent finds the macro nodes, flags the item, and passes each node
 * to ProcessJiraNode. ProcessJiraNode reads the macro parameters, posts a JQL search to
 * /rest/api/2/search on the service's host with basic authentication, and swaps the node for the
 * new markup. Issues rendered into tables are also kept in Collection, which the caller reads once
 * the handler chain has finished.
 */
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.Extensions;
using Talnelio.Common.EcmConfluenceExporter.Responses;
using RestSharp;
using RestSharp.Authenticators;
using System.Collections;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    /// <summary>
    /// Class to convert the "jira" macro to a link
    /// </summary>
    public class NewJiraMacroHandler : HandlerBase
    {
        /// <summary>
        /// Supplies BaseUrl, UserName and Password for both the search request and the links that
        /// are built.
        /// </summary>
        private readonly ConfluenceService _service;
        /// <summary>
        /// Filled only by the table branch, with one item per returned issue; a key-only macro adds
        /// nothing here. Items build up across every jira node on the page.
        /// </summary>
        public IList<IssueMacroItem> Collection { get; } = new List<IssueMacroItem>();
        public NewJiraMacroHandler(ConfluenceService service)
        {
            _service = service;
        }

        /// <summary>
        /// base.ProcessContent sits in the finally block, so it still runs when the page has no
        /// jira macro or when the lookup throws.
        /// </summary>
        public override void ProcessContent()
        {
            try
            {
                var xpathForJiraMacro = XPathConstants.GetXPath("jira");
                var nodeCollection = Document.DocumentNode.SelectNodes(xpathForJiraMacro);

                // SelectNodes returns null rather than an empty collection when nothing matches;
                // returning here leaves HasJiraMacro unset.
                if (nodeCollection == null)
                {
                    return;
                }

                // Set once per page, before any node is processed, so it stays set even if every
                // node later fails.
                Item.AddPropertyValue(ConfluenceProperties.HasJiraMacro, true);

                foreach (HtmlNode htmlNode in nodeCollection)
                {
                    ProcessJiraNode(htmlNode);
                }
            }
            finally
            {
                base.ProcessContent();
            }
        }

        /// <summary>
        /// Any exception is written to the debug log and swallowed. The failing node keeps its
        /// original markup and the loop in ProcessContent moves on to the next node.
        /// </summary>
        private void ProcessJiraNode(HtmlNode node)
        {
            try
            {
                var key = node.SelectSingleNode(XPathConstants.GetXPathForParameter("key"))?.InnerText;
                var server = node.SelectSingleNode(XPathConstants.GetXPathForParameter("server"))?.InnerText;
                // A macro with no columns parameter shows the macro's default columns.
                var columns = (node.SelectSingleNode(XPathConstants.GetXPathForParameter("columns"))?.InnerText ?? "type,key,summary,assignee,reporter,priority,status,resolution,created,updated,due").Split(',');
                var maximumIssues = node.SelectSingleNode(XPathConstants.GetXPathForParameter("maximumIssues"))?.InnerText;
                // Encoded quotes in the parameter text become real quotes so that JQL string
                // literals reach Jira intact.
                var jqlQuery = node.SelectSingleNode(XPathConstants.GetXPathForParameter("jqlQuery"))?.InnerText.Replace("&quot;", "\"");
                var serverId = node.SelectSingleNode(XPathConstants.GetXPathForParameter("serverId"))?.InnerText;
                var request = new RestRequest("/rest/api/2/search");
                // maximumIssues is sent as text, or as null when the parameter is missing. A
                // missing jqlQuery becomes an empty jql string through the interpolation.
                var searchBody = new { jql = $"{jqlQuery}", startAt = 0, maxResults = maximumIssues, fields = new List<string> { "*all" } };
                request.AddJsonBody(searchBody);
                // A new client is built for every node. The search runs even when only a key is
                // given, because it supplies the issue's Self URL.
                var response = GetClient().Post<JiraResponse>(request);

                // A non-200 reply, or a body without an issue list, leaves the macro node
                // unchanged.
                if (response.StatusCode != HttpStatusCode.OK || response.Data?.Issues == null)
                {
                    return;
                }

                // A key makes a single link built from the base host's /browse path. The issue's
                // Self URL is kept in sourceitemurl when the search returned the issue.
                if (!string.IsNullOrEmpty(key))
                {
                    // Null when the search did not return an issue with this key; sourceitemurl is
                    // then written as an empty attribute.
                    var issue = response.Data.Issues.Where(x => x.Key == key).FirstOrDefault();
                    var uri = new Uri(_service.BaseUrl);
                    var encodedKey = WebUtility.HtmlEncode(key);
                    var newHtmlNode = HtmlNode.CreateNode("<a href=\"" + uri.Scheme + "://" + uri.Host + "/browse/" + encodedKey + "\" sourceitemurl=\"" + WebUtility.HtmlEncode(issue?.Self) + "\">" + encodedKey + "</a>");
                    node.ParentNode.ReplaceChild(newHtmlNode, node);
                    return;
                }

                // The table is built in a separate HtmlDocument and then moved into the page by
                // ReplaceChild at the end.
                var htmlDocument = new HtmlDocument();
                var htmlTable = htmlDocument.CreateElement("table");
                htmlDocument.DocumentNode.AppendChild(htmlTable);

                if (columns.Length > 0)
                {
                    var tableRow = htmlDocument.CreateElement("tr");
                    htmlTable.AppendChild(tableRow);
                    var collection = new HtmlNodeCollection(tableRow);

                    // Header cells come from GetColumnKeys for the requested column list and are
                    // set as InnerHtml, not as escaped text.
                    foreach (var header in IssueMacroItem.GetColumnKeys(columns))
                    {
                        var tableHeader = htmlDocument.CreateElement("th");
                        tableHeader.InnerHtml = header;
                        collection.Append(tableHeader);
                    }

                    tableRow.AppendChildren(collection);
                }

                var baseUrl = GetBaseUrl();

                foreach (var issue in response.Data.Issues)
                {
                    var issueMacro = new IssueMacroItem().Populate(issue, baseUrl);
                    Collection.Add(issueMacro);
                    var tableRow = htmlDocument.CreateElement("tr");
                    htmlTable.AppendChild(tableRow);
                    var tableDataCollection = new HtmlNodeCollection(tableRow);

                    // Each row has one cell per requested column; null or empty values produce an
                    // empty td.
                    foreach (var value in issueMacro.GetColumnValues(columns, issue))
                    {
                        var tableData = htmlDocument.CreateElement("td");

                        if (!string.IsNullOrEmpty(value))
                        {
                            // Column values can contain a {host} placeholder, which is replaced
                            // here with the scheme-and-authority base URL.
                            tableData.InnerHtml = value.Replace("{host}", baseUrl);
                        }

                        tableDataCollection.Append(tableData);
                    }

                    tableRow.AppendChildren(tableDataCollection);
                }

                // The whole table takes the macro node's place, including the header row.
                node.ParentNode.ReplaceChild(htmlTable, node);
            }
            catch (Exception ex)
            {
                Log.DebugWrite(nameof(NewJiraMacroHandler), ex, "Failed to process Jira macro");
            }
        }

        private string GetBaseUrl()
        {
            var uri = new Uri(_service.BaseUrl);
            return uri.GetLeftPart(UriPartial.Authority).Trim('/');
        }
        private IRestClient GetClient()
        {
            // The client's base is the server authority, so request paths such as
            // /rest/api/2/search resolve from the host root.
            var client = new RestClient(GetBaseUrl())
            {
                Authenticator = new HttpBasicAuthenticator(_service.UserName, _service.Password)
            };

            return client;
        }
    }
}

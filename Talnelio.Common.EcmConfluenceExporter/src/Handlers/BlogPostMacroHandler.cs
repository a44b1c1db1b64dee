/*
 * Replaces each blog-posts macro in a page's parsed HTML with a plain list of links. For each
 * macro node it gathers the node's parameters and posts them to the Confluence server's macro
 * preview REST endpoint. It then parses the returned HTML and rebuilds the listed blog titles as a
 * ul of anchors, which takes the place of the macro node. The title and id come from the page
 * Item, the markup from the shared Document, and the base URL and credentials from the
 * ConfluenceService. A failure on one macro is logged and leaves that node as it was, and the base
 * class processing runs at the end in every case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using HtmlAgilityPack;
using RestSharp;
using RestSharp.Authenticators;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public class BlogPostMacroHandler : CrossSpaceContentHandlerBase
    {
        private const string LogName = "BlogPostMacroHandler";
        public ConfluenceService _service;

        public BlogPostMacroHandler(ConfluenceService service)
        {
            _service = service;
        }

        public override void ProcessContent()
        {
            string itemname = Item.GetPropertyValue(ConfluenceProperties.TitleProperty).ToString();
            // Two XPath forms are built because the macro can appear as ac-structured-macro or as
            // ac-macro; both match only elements whose ac-name attribute is exactly blog-posts.
            string xpathstructuredmacro = string.Format("//{0}[@{1}=\"blog-posts\"]", "ac-structured-macro", "ac-name");
            string xpathimacro = string.Format("//{0}[@{1}=\"blog-posts\"]", "ac-macro", "ac-name");
            try
            {
                HtmlNodeCollection macro = null;
                macro = Document.DocumentNode.SelectNodes(xpathstructuredmacro);
                // The ac-macro form is tried only when no ac-structured-macro matched at all, so
                // on a page holding both forms only the structured macros are converted.
                if (macro == null)
                {
                    macro = Document.DocumentNode.SelectNodes(xpathimacro);
                }
                if (macro != null)
                {
                    // One client serves every macro node on the page; request paths below are
                    // relative to the service's BaseUrl.
                    RestClient rclient = new RestClient(_service.BaseUrl);
                    foreach (var node in macro)
                    {
                        string spacekey = (Item.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty)).ToString();
                        string id = (Item.GetPropertyValue(ConfluenceProperties.IdProperty)).ToString();
                        // Request body for the preview endpoint: contentId is the page's
                        // IdProperty value and the macro has an empty body. The params object is
                        // added only when the node has ac-parameter children, so a macro without
                        // parameters is previewed with name and body alone.
                        var jsonBuilder = new JsonObject
                        {
                            {"contentId", id},
                            {
                                "macro", new JsonObject
                                {
                                    {"name", "blog-posts"},
                                    {"body", string.Empty}
                                }
                            }
                        };
                        HtmlNodeCollection paramNodes = node.SelectNodes("ac-parameter");
                        if (paramNodes != null)
                        {
                            // Keys are the ac-name values as written, compared case-sensitively; a
                            // repeated parameter name overwrites the earlier value, and a
                            // parameter without ac-name is stored under the empty string.
                            Dictionary<string, string> macroparams = new Dictionary<string, string>();
                            foreach (var paramNode in paramNodes)
                            {
                                string paramname = paramNode.GetAttributeValue("ac-name", string.Empty);
                                if (paramname.Equals("content", StringComparison.OrdinalIgnoreCase))
                                {
                                    // Whatever value the content parameter carries, it is sent as
                                    // titles.
                                    macroparams[paramname] = "titles";
                                }
                                else if (paramname.Equals("spaces", StringComparison.OrdinalIgnoreCase))
                                {
                                    // Only direct ri-space children count. Two of them with
                                    // ri-space-key A and B give "A,B", and a child lacking the
                                    // attribute adds an empty entry, as in ",B". With no such
                                    // children the parameter's plain text is sent instead.
                                    List<HtmlNode> nodes = paramNode.ChildNodes.Where(x => x.Name == "ri-space").ToList();
                                    if (nodes.Count > 0)
                                    {
                                        List<string> spaceList = new List<string>();
                                        foreach (var spaceNode in nodes)
                                        {
                                            string space = spaceNode.GetAttributeValue("ri-space-key", string.Empty);
                                            spaceList.Add(space);
                                        }
                                        macroparams[paramname] = string.Join(",", spaceList);
                                    }
                                    else
                                    {
                                        macroparams[paramname] = paramNode.InnerText;
                                    }
                                }
                                else
                                {
                                    macroparams[paramname] = paramNode.InnerText;
                                }

                            }
                            JsonObject paramList = new JsonObject();
                            foreach (var keyval in macroparams)
                            {
                                paramList.Add(keyval.Key, keyval.Value);
                            }
                            (jsonBuilder["macro"] as JsonObject).Add("params", paramList);
                        }

                        RestRequest request = new RestRequest("rest/tinymce/1/macro/preview", Method.POST);
                        // Basic authentication with the service's user name and password is set on
                        // the shared client before each request.
                        rclient.Authenticator = new HttpBasicAuthenticator(_service.UserName, _service.Password);
                        request.AddHeader("Accept", "text/html, */*");
                        request.AddParameter("application/json; charset=utf-8", jsonBuilder, ParameterType.RequestBody);
                        // Errors from one macro are caught here, so the loop moves on to the next
                        // macro node and this node stays unchanged.
                        try
                        {
                            IRestResponse response = rclient.Execute(request);
                            // Any status other than 200 is logged, and the macro node is left in
                            // place.
                            if (!(response.StatusCode.Equals(HttpStatusCode.OK)))
                            {
                                Log.WriteLine(LogLevel.Err, LogName, "Diagnostic: PageTitle: '{0}' Unable to render preview TOC. ResponseStatus: {1} StatusDescription: {2}", itemname, response.ResponseStatus, response.StatusDescription);
                            }
                            else
                            {
                                HtmlDocument doc = new HtmlDocument();
                                doc.LoadHtml(response.Content);
                                // contains() is a substring test, so any element whose class
                                // attribute includes blog-post-list matches; only the first one is
                                // used. If none matches, the macro node is kept.
                                HtmlNode blogposts = doc.DocumentNode.SelectSingleNode("//*[contains(@class,'blog-post-list')]");
                                if (blogposts != null)
                                {
                                    HtmlNodeCollection children = blogposts.SelectNodes("//*[contains(@class,'blog-title')]/a");
                                    // Replacement wrapper: each title link becomes an li inside
                                    // this ul, in the order the preview returned them.
                                    HtmlNode divnode = HtmlNode.CreateNode("<div><ul></ul></div>");
                                    if (children != null)
                                    {
                                        foreach (var child in children)
                                        {
                                            // The href comes from
                                            // ConfluenceUtils.GetPageUrlforTarget applied to the
                                            // preview's anchor, and the anchor's InnerText becomes
                                            // the link text.
                                            HtmlNode listItem = HtmlNode.CreateNode("<li><a href=\"" + ConfluenceUtils.GetPageUrlforTarget(child, string.Empty, true) + "\">" + child.InnerText + "</a></li>");
                                            divnode.SelectSingleNode("ul").AppendChild(listItem);
                                        }
                                        // The macro is swapped for the list only when at least one
                                        // title link was found; otherwise the original macro node
                                        // remains.
                                        node.ParentNode.ReplaceChild(divnode, node);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Err, LogName, "BlogPost Macro Error: Failed to process attachment macro on node: '{1}'", itemname, node.OuterHtml, ex);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Log.WriteLine(LogLevel.Err, LogName, " BlogPost Macro: Error in creating attachment link on page: '{0}'", itemname);
            }
            finally
            {
                // Runs after success and failure alike, so an error in this handler never skips
                // the base class processing.
                base.ProcessContent();
            }
        }

        /// <summary>
        /// Removes the atlassian-macro-output-type parameter, searched among all descendants, from
        /// the first node matching the given XPath. It does nothing when either node is absent and
        /// swallows any exception.
        /// </summary>
        private void RemoveUnNecessaryTextsOnPage(string ExcerptMacroSearchXPath)
        {
            try
            {
                var excerpt_macro = Document.DocumentNode.SelectSingleNode(ExcerptMacroSearchXPath);
                if (excerpt_macro != null)
                {
                    var macroparams = excerpt_macro.SelectSingleNode(string.Format(".//{0}[@{1}=\"atlassian-macro-output-type\"]", "ac-parameter", "ac-name"));
                    if (macroparams != null)
                    {
                        macroparams.ParentNode.RemoveChild(macroparams);
                    }
                }
            }
            catch
            {
            }
        }
    }
}

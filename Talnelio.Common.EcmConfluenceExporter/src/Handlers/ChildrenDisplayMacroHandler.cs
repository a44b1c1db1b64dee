/*
 * Replaces each children-display macro in the page's parsed HTML with a rendered list of child
 * pages. For every macro node it collects the macro's parameters, resolving a linked parent page
 * to a space and title through Service, and posts them with the page id to the server's macro
 * preview endpoint using basic authentication. If the preview contains a child navigation section,
 * the tree is rebuilt from Service's child listings and written out as nested lists; it honors
 * first, depth, all, sort and reverse. Otherwise the preview's own links are rewritten to wiki
 * links. Failures are logged per macro, so the remaining macros are still processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using HtmlAgilityPack;
using RestSharp;
using RestSharp.Authenticators;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    /// <summary>
    /// Reads the current page's identity from Item and its markup from Document, and rewrites that
    /// markup in place.
    /// </summary>
    public class ChildrenDisplayMacroHandler:HandlerBase
    {
        /// <summary>
        /// Base address for the REST client; the preview request path is relative to it.
        /// </summary>
        private readonly string _serverUrl;
        private readonly string _userName;
        private readonly string _password;
        private readonly bool _serverVersion53OrAbove;
        private readonly string _hostname;
        /// <summary>
        /// Assigned by the caller rather than the constructor; every page lookup and child listing
        /// in this handler goes through it.
        /// </summary>
        public ConfluenceService Service;
        private const string LogName = "Children Display Macro Handler";
        
        public ChildrenDisplayMacroHandler(string serverUrl, string userName, string password,bool serverVersion53OrAbove,string hostname)
        {
            _serverUrl = serverUrl;
            _userName = userName;
            _password = password;
            _serverVersion53OrAbove = serverVersion53OrAbove;
            _hostname = hostname;
        }

        /// <summary>
        /// The children macros in Document are replaced first, so the base processing that follows
        /// sees the rendered lists instead of the macro markup.
        /// </summary>
        public override void ProcessContent()
        {
            RenderChildrenDisplayUsingPreview();
            base.ProcessContent();
        }

        /// <summary>
        /// The space key, id and title properties are read before the outer try, so a missing
        /// property throws out of this method instead of being logged.
        /// </summary>
        private void RenderChildrenDisplayUsingPreview()
        {
            var xpath = XPathConstants.GetXPath("children");
            var spaceKey = Item.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty).ToString();
            var pageId = Item.GetPropertyValue(ConfluenceProperties.IdProperty).ToString();
            var pageTitle= Item.GetPropertyValue(ConfluenceProperties.TitleProperty).ToString();
            // Reused for each children macro on the page and cleared before each macro is read.
            var parametersdictionary=new Dictionary<string,string>();
            try
            {
                // HtmlAgilityPack returns null rather than an empty collection when nothing
                // matches, so a page without the macro returns before any client is created.
                var nodeChildren= Document.DocumentNode.SelectNodes(xpath);
                if (nodeChildren == null)
                {
                    return;
                }
                // One client serves every macro on the page.
                var client = new RestClient(_serverUrl);

                foreach (var node in nodeChildren)
                {
                    parametersdictionary.Clear();

                    // The request body sent to the preview endpoint; a params object is added only
                    // when the macro has parameter nodes, so a macro with none is posted without
                    // it.
                    var body = new JsonObject
                    {
                        {"contentId", pageId}, {"macro", new JsonObject {{"name", "children"}, {"body", string.Empty}}}
                    };
                    
                    var paramNodes = node.SelectNodes("ac-parameter");
                    if (paramNodes != null)
                    {
                        foreach (var paramNode in paramNodes)
                        {

                            var name = paramNode.GetAttributeValue("ac-name", string.Empty);
                            
                            // The page parameter names the parent whose children are listed. If
                            // its first child links to viewpage.action?pageId=123/, the text after
                            // the first '=' is trimmed of slashes and parsed to 123, and that
                            // page's space and title are fetched from Service.
                            if (name.Equals("page", StringComparison.Ordinal))
                            {
                                var spaceName = string.Empty;
                                var title = paramNode.InnerText;
                                // Any failure while resolving, such as no first child, an
                                // unparsable id or a lookup error, is swallowed, and the finally
                                // block keeps the raw text.
                                try
                                {
                                    var pageNode = paramNode.FirstChild.Attributes["href"];
                                    if (pageNode != null && pageNode.Value.Contains("viewpage.action?pageId="))
                                    {
                                        var pos = pageNode.Value.IndexOf("=");
                                        var id = pageNode.Value.Substring(pos + 1);
                                        var pageValue = Service.GetPage(Convert.ToInt64(id.TrimEnd('/')));
                                        if (pageValue == null)
                                        {
                                            Log.WriteLine(LogLevel.ERROR, LogName,
                                                "Unable to Process param Node of Children Macro '{0}' on page title '{1}'",
                                                paramNode.OuterHtml, pageTitle);
                                            // Moves on to the next parameter; the finally block
                                            // runs first and stores the raw text, because
                                            // spaceName is still empty.
                                            continue;
                                        }
                                        // For a page in another space, the stored value becomes
                                        // SPACE:Title. For example, space DOC and title Home give
                                        // DOC:Home, which the child-listing step later splits on
                                        // ':'.
                                        spaceName = pageValue.space;
                                        title = pageValue.title;
                                    }
                                }
                                catch
                                {
                                }
                                finally
                                {
                                    // An unresolved page (empty spaceName) or one in the current
                                    // space is stored as its raw text and looked up in the
                                    // current space.
                                    parametersdictionary[name] = string.IsNullOrEmpty(spaceName) || spaceKey.Equals(spaceName)
                                        ? paramNode.InnerText
                                        : spaceName + ":" + title;
                                }
                                continue;
                            }
                            
                            // Other parameters are stored by name as their text; a repeated name
                            // keeps the last value.
                            parametersdictionary[name] = paramNode.InnerText;
                            continue;
                            
                        }
                        // Built from the parameters of the current macro.
                        var bodyParameter = new JsonObject();
                        foreach (var temp in parametersdictionary)
                        {
                            bodyParameter.Add(temp.Key, temp.Value);
                        }
                        ((JsonObject)body["macro"]).Add("params",bodyParameter);
                    }
                   
                    // A separate request is posted for every macro; the Accept header asks for
                    // HTML, which is then searched for its wiki-content div.
                    var request = new RestRequest("rest/tinymce/1/macro/preview", Method.POST);
                    client.Authenticator = new HttpBasicAuthenticator(_userName,_password);
                    request.AddHeader("Accept", "text/html, */*");
                    request.AddParameter("application/json; charset=utf-8", body, ParameterType.RequestBody);
                    try
                    {
                        var response = client.Execute(request);
                        // Any status other than 200 skips this macro and leaves its markup in
                        // place.
                        if (!response.StatusCode.Equals(HttpStatusCode.OK))
                        {
                            Log.WriteLine(LogLevel.ERROR, LogName,
                                "Diagnostic: PageTitle: '{0}' Unable to render preview Children Display. ResponseStatus: {1} StatusDescription: {2}",
                                pageTitle, response.ResponseStatus, response.StatusDescription);
                            continue;
                        }
                        
                        var childreDoc = new HtmlDocument();
                        childreDoc.LoadHtml(response.Content);
                        var resultNode =
                            childreDoc.DocumentNode.SelectSingleNode(".//div[contains(@class,'wiki-content')]");

                        // Without a wiki-content div, the macro node is not replaced.
                        if (resultNode != null)
                        {
                            // A child navigation section in the preview means the list is built
                            // here from Service data instead of being taken from the preview HTML.
                            if (resultNode.SelectSingleNode(".//div[contains(@class,'childreninclude-nav-section')]")!=null)
                            {
                                // If the page parameter is present, it gives the parent: DOC:Home
                                // looks up Home in DOC, and a plain title is looked up in the
                                // current space. Without the parameter, the current page's own id
                                // is used.
                                var parentId = (long)0;
                                if (parametersdictionary.ContainsKey("page"))
                                {
                                    var pagevalues = parametersdictionary["page"];
                                    var temp=pagevalues.Split(':');
                                    if (temp.Length>1)
                                    {
                                        parentId = Service.GetPage(temp[0], temp[1]).id;
                                    }
                                    else
                                    {
                                        parentId = Service.GetPage(spaceKey, pagevalues).id;
                                    }
                                }
                                else
                                {
                                    parentId = Convert.ToInt64(pageId);
                                }
                                var childList=new List<RemotePageSummary>();
                                //Get first level of children pages
                                var childs = Service.GetChildren(parentId);

                                // first limits only the top-level children. It is applied before
                                // they are added to childList or queued, so limited-out pages
                                // contribute no descendants either.
                                if (parametersdictionary.ContainsKey("first"))
                                {
                                    var limit = Convert.ToInt32(parametersdictionary["first"]);
                                    childs = childs.Take(limit).ToArray();
                                }
                                childList.AddRange(childs);
                                
                                //Creating Queue of remote page summary for all children and second order children
                                var child = new Queue<RemotePageSummary>(childs);
                                var depth = 0;
                                // With depth 3, two passes of GetChildrenWithDepth add
                                // grandchildren and great-grandchildren; a value of 0 or less
                                // makes the loop run no times.
                                if (parametersdictionary.ContainsKey("depth"))
                                {
                                    if (parametersdictionary.ContainsKey("depth"))
                                    {
                                        depth = Convert.ToInt32(parametersdictionary["depth"]);
                                        // Top-level children are already in the list, so only
                                        // depth - 1 further levels are added; 1 adds nothing more.
                                        GetChildrenWithDepth(childList, child, depth - 1);
                                    }
                                }
                                else if (parametersdictionary.ContainsKey("all"))
                                {
                                    if (depth > 0)
                                    {
                                        GetChildrenWithDepth(childList, child, depth);
                                    }
                                    else
                                    {
                                        // Reached whenever all is set without depth, since depth
                                        // is still 0 on this branch; every descendant level is
                                        // fetched.
                                        GetChildrenToUndefinedDepth(childList, child);
                                    }
                                }
                                // Only the exact value title triggers sorting; any other value
                                // keeps the order returned by GetChildren.
                                if (parametersdictionary.ContainsKey("sort") && parametersdictionary["sort"] == "title")
                                {
                                    // Sorting reorders both the top level and the flat list used
                                    // for nested levels.
                                    childs = childs.OrderBy(x => x.title).ToArray();
                                    childList = childList.OrderBy(x => x.title).ToList();
                                }
                                if (parametersdictionary.ContainsKey("reverse")&&parametersdictionary["reverse"].Equals("true",StringComparison.OrdinalIgnoreCase))
                                {
                                    // Reverse applies to the top level and to nested levels.
                                    childs = Enumerable.Reverse(childs).ToArray();
                                    childList.Reverse();
                                }
                                // The nested lists are wrapped in one div so that
                                // HtmlNode.CreateNode yields a single node to replace the macro.
                                var sb = new StringBuilder();
                                sb.Append("<div>");
                                ProcessChildrenAndGetHml(childList, childs,sb);
                                sb.Append("</div>");
                                resultNode = HtmlNode.CreateNode(sb.ToString());
                            }
                            else
                            {
                                // Preview links containing /display/ are rewritten to wiki links;
                                // a link whose conversion throws is logged and left unchanged.
                                var linkNodes = resultNode.SelectNodes(".//a");
                                if (linkNodes != null)
                                {
                                    foreach (var linkNode in linkNodes)
                                    {
                                        var linkValue = linkNode.GetAttributeValue("href", string.Empty);
                                        //Try to handle links
                                        try
                                        {
                                            if (linkValue.Contains("/display/"))
                                            {
                                                linkNode.SetAttributeValue("href",
                                                    ConfluenceUtils.ConvertConfluenceLinkToWikiLink(linkValue));
                                            }
                                        }
                                        catch (Exception exception)
                                        {
                                            Log.WriteLine(LogLevel.ERROR, LogName, "Diagnostic: Children Display Macro: Error in modiying link: '{0}' for page: '{1}'",linkValue,pageTitle,exception);
                                        }
                                    }
                                }
                            }
                            // Swaps the macro element for the rendered result in the page
                            // document.
                            node.ParentNode.ReplaceChild(resultNode,node);
                        }
                    }
                    catch(Exception exception)
                    {
                        Log.WriteLine(LogLevel.ERROR, LogName, "Diagnostic: PageTitle: '{0}' Error occured in rendering Children Display Macro", pageTitle, exception);
                    }
                }
            }
            catch (Exception exception)
            {
                Log.WriteLine(LogLevel.ERROR, LogName,
                    "Diagnostic: PageTitle: '{0}' Error occured while trying to process Children Display Macro" , pageTitle, exception);
            }
        }

        /// <summary>
        /// Writes one ul for childs. After each item, it recurses into the childList entries whose
        /// parentId matches that item's id. With childs A(11) and B(12), and childList holding A, B
        /// and C (parent 11), the output is
        /// &lt;ul&gt;&lt;li&gt;A&lt;/li&gt;&lt;ul&gt;&lt;li&gt;C&lt;/li&gt;&lt;/ul&gt;&lt;li&gt;B&lt;/li&gt;&lt;/ul&gt;.
        /// Both href and sourceItemUrl point to the page id under Service.BaseUrl, and titles are
        /// HTML-encoded. The top level follows the order of childs, and nested levels follow the
        /// order of childList.
        /// </summary>
        private void ProcessChildrenAndGetHml(List<RemotePageSummary> childList,RemotePageSummary[] childs,StringBuilder sb)
        {
            sb.Append("<ul>");
            foreach (var child in childs)
            {
                sb.Append(string.Format("<li><a href=\"{0}/pages/viewpage.action?pageId={1}\" sourceItemUrl=\"{2}/pages/viewpage.action?pageId={3}\"> {4} </a></li>", Service.BaseUrl, child.id, Service.BaseUrl, child.id, WebUtility.HtmlEncode(child.title)));
                var remotePageSummaries = childList.Where(x => x.parentId == child.id);
                if (remotePageSummaries.Count() > 0)
                {
                    ProcessChildrenAndGetHml(childList, remotePageSummaries.ToArray(),sb);
                }

            }
            sb.Append("</ul>");
        }

        /// <summary>
        /// The first pass moves the queued pages' children into tempqueue. After that, childQueue
        /// and tempqueue are the same queue, so the inner loop keeps dequeuing while GetChildPages
        /// enqueues. It runs until every descendant has been listed and the queue is empty, which
        /// also ends the outer loop.
        /// </summary>
        private void GetChildrenToUndefinedDepth(List<RemotePageSummary> childList, Queue<RemotePageSummary> childQueue)
        {
            var tempqueue = new Queue<RemotePageSummary>();
            do
            {
                while (childQueue.Count > 0)
                {
                    var child = childQueue.Dequeue();
                    GetChildPages(childList, child, tempqueue);
                }
                childQueue = tempqueue;
            } while (tempqueue.Count>0);
        }
         
        
        //Calculating children pages till depth
        private void GetChildrenWithDepth(List<RemotePageSummary> childList,Queue<RemotePageSummary> childQueue,int limit)
        {
            // Each pass lists one more level by draining the current queue into a fresh queue
            // holding the next level's pages; the loop stops early once a level has no children.
            for (var i = 0; i < limit; i++)
            {
                var tempqueue = new Queue<RemotePageSummary>();
                while (childQueue.Count > 0)
                {
                    var child = childQueue.Dequeue();
                    GetChildPages(childList, child, tempqueue);
                }
                if (tempqueue.Count <= 0)
                {
                    break;
                }
                childQueue = tempqueue;
            }
        }

        /// <summary>
        /// Appends the page's own children to childList and queues them for the next level; a page
        /// with no children changes neither.
        /// </summary>
        private void GetChildPages(List<RemotePageSummary> childList, RemotePageSummary child, Queue<RemotePageSummary> childOfChild)
        {
            var second = Service.GetChildren(child.id);
            if (second.Length != 0)
            {
                childList.AddRange(second);
                foreach (var remotePageSummary in second)
                {
                    childOfChild.Enqueue(remotePageSummary);
                }
            }
        }
    }
}

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    using System.Web;
    using HtmlAgilityPack;
    using APIService;
    using ConfluenceAPIWebsServiceVersion2;
    using ParserVersionHandler;
    using RestSharp;
    using RestSharp.Authenticators;

    public class LinkMacroHandler : HandlerBase
    {
		/// <summary>
		/// These three are filled only by ProcessContent; calling SetLinkMacroToHtml on its own
		/// leaves them null.
		/// </summary>
		private string _spacekey;
		private string _itemType;
		private string _pageTitle;
		private readonly List<CrossSpaceItem> _attachments = new List<CrossSpaceItem>();
        private const string LogName = "Link Macro Handler";

        /// <summary>
        /// This must be set before processing, because it provides the base URL, the page lookups
        /// and the credentials for the REST calls.
        /// </summary>
        public ConfluenceService Service;
        public override void ProcessContent()
        {
            _spacekey = Item.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty).ToString();
            _itemType = Item.GetPropertyValue(ConfluenceProperties.ItemTypeProperty).ToString();
            _pageTitle = Item.GetPropertyValue(ConfluenceProperties.TitleProperty).ToString();

            // An exception from any pass is logged and skips all passes still to run, but base
            // processing still happens.
            try
            {
                SetLinkMacroToHtml();
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed to process link macro to html", ex);
            }

            base.ProcessContent();
        }

        public void SetLinkMacroToHtml()
        {
            ResolveAmateurLinksFormat(Document);

            var content = Item.Name;

            // Blog-post links must go first: FixLinkMacro has no blog-post branch and returns null
            // for such macros, which would leave them untouched.
            SetPostMacroToHtmlLink();
            SetPageMacroToHtmlLink();
        }

        private void SetPageMacroToHtmlLink()
        {
            var subNode = string.Format("//{0}", "ac-link");
	        var linkMacros = Document.DocumentNode.SelectNodes(subNode);
            if (linkMacros != null)
            {
                foreach (var lml in linkMacros)
                {
                    // FixLinkMacro returns null for anchor macros and for macros with neither
                    // ri-page nor ri-attachment, and those stay in place.
                    var htmlNode = FixLinkMacro(lml);
                    // FixCData accepts null, so it can run before the check.
                    FixCData(htmlNode);
                    if (htmlNode != null)
                    {
                        lml.ParentNode.ReplaceChild(htmlNode, lml);
                    }
                }
            }
        }

        private void SetPostMacroToHtmlLink()
        {
        	// The selection matches the ri-blog-post element itself, so each match's parent is the
        	// ac-link that gets replaced.
        	var subNode = string.Format("//{0}/{1}", "ac-link", "ri-blog-post");
	        var linkMacros = Document.DocumentNode.SelectNodes(subNode);
            if (linkMacros != null)
            {
                foreach (var lml in linkMacros)
                {
                    var htmlNode = FixPostMacro(lml.ParentNode);
                    FixCData(htmlNode);
                    if (htmlNode != null)
                    {
                        lml.ParentNode.ParentNode.ReplaceChild(htmlNode, lml.ParentNode);
                    }
                    linkMacros = Document.DocumentNode.SelectNodes(subNode);
                }
            }
        }

        /// <summary>
        /// Unwraps CDATA sections in the node's content, so "&lt;![CDATA[Intro]]&gt;" becomes
        /// "Intro". A section whose text contains ']' does not match and is left as it is.
        /// </summary>
        private void FixCData(HtmlNode node)
        {
            if (node == null) { return; }
            node.InnerHtml = Regex.Replace(node.InnerHtml, "<!\\[CDATA\\[([^\\]]*)]]>", "$1");
        }

        /// <summary>
        /// Builds the anchor for a blog-post link macro. The href is the base URL, /display/, the
        /// post's own space key if given (else the current one), the posting day as yyyy/MM/dd in
        /// the invariant culture, and the raw title. The text is the ac-link-body, else the
        /// ac-plain-text-body, else the title. A missing title or posting day, or a day that does
        /// not parse, returns the original macro node instead.
        /// </summary>
        private HtmlNode FixPostMacro(HtmlNode linkNode)
        {
            var spacekey = _spacekey;
            var node = HtmlNode.CreateNode("<a></a>");
            try
            {
                var page = linkNode.SelectSingleNode("ri-blog-post");

                if (page != null)
                {
                    var title = page.Attributes["ri-content-title"].Value;
                    var postingDay = page.Attributes["ri-posting-day"].Value;
                    if (page.Attributes["ri-space-key"] != null)
                    {
                        spacekey = page.Attributes["ri-space-key"].Value;
                    }
                    string linkBody = string.Empty;
                    if (linkNode.SelectNodes("ac-link-body") != null)
                    {
                        linkBody = linkNode.SelectSingleNode("ac-link-body").InnerHtml;
                    }
                    else if (string.IsNullOrEmpty(linkBody) && linkNode.SelectNodes("ac-plain-text-body") != null)
                    {
                        linkBody = linkNode.SelectSingleNode("ac-plain-text-body").InnerHtml;
                    }
                    else
                    {
                        linkBody = title;
                    }
                    node.Attributes.Add("href", string.Format("{0}/display/{1}/{2}/{3}", Service.BaseUrl, spacekey, Convert.ToDateTime(postingDay).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture), title));
                    node.InnerHtml = linkBody;
                }
            }
            catch (Exception ex)
            {
                return linkNode;
            }

            return node;
        }

        /// <summary>
        /// Builds the anchor for one ac-link macro, or returns null when the macro should stay. An
        /// empty macro links to the current item, using its title as text. Errors after the anchor
        /// is created are logged, and the anchor built so far is returned.
        /// </summary>
        private HtmlNode FixLinkMacro(HtmlNode acLinkNode)
        {
            var isCrossSpace = false;

            var spacekey = _spacekey;
            if (acLinkNode.Attributes["ac-anchor"] != null)
            {
                return null;
            }

            var node = HtmlNode.CreateNode("<a href=\"\"></a>");
            if (string.IsNullOrEmpty(acLinkNode.InnerHtml))
            {
				AddSourceUrlToNode(node, Service.BaseUrl, spacekey, Item.Title(), PageExtension.GetItemTypeForPath(_itemType));
                node.InnerHtml = Item.Title();
                return node;
            }

            try
            {
                //page
                var page = acLinkNode.Element("ri-page");
                if (page != null)
                {
                    var originalItem = page.GetAttributeValue("ri-content-title", string.Empty);
                    // A page link without a title leaves the anchor with an empty href and no
                    // text.
                    if (!string.IsNullOrEmpty(originalItem))
                    {
                        originalItem = HttpUtility.HtmlDecode(originalItem);
                        var key = page.Attributes["ri-space-key"];
                        if (key != null)
                        {
                            // The macro's own space key overrides the current one, for this link
                            // only.
                            spacekey = key.Value;
                        }

                        AddSourceUrlToNode(node, Service.BaseUrl, spacekey, originalItem, "Wiki Pages");

                        var acLinkBody = acLinkNode.Element("ac-link-body");
                        if (acLinkBody != null)
                        {
                            node.InnerHtml = acLinkBody.InnerHtml;
                        }

                        //text in anchor
                        string xpath = "./ac-plain-text-body";
                        var plainText = acLinkNode.SelectSingleNode(xpath);
                        // A plain-text body replaces the link body only when it is wrapped in
                        // CDATA. One without CDATA also skips the title fallback below, so the
                        // text stays as the link body or empty.
                        if (plainText != null)
                        {
                            var linkInnerHtml = plainText.InnerHtml;
                            if (linkInnerHtml.StartsWith("<![CDATA["))
                                node.InnerHtml = RegexPatterns.CDataRegex.Replace(linkInnerHtml, "$1");
                        }
                        else if (string.IsNullOrEmpty(node.InnerHtml))
                        {
                            node.InnerHtml = originalItem;
                        }
                    }
                }
                else
                {
                    //attachment
                    page = acLinkNode.Element("ri-attachment");

                    if (page == null)
                    {
                        return null;
                    }
                    var filename = page.GetAttributeValue("ri-filename", string.Empty);
                    if (!string.IsNullOrEmpty(filename))
                    {
                        filename = HttpUtility.HtmlDecode(filename);
                    }
                   
                    string originalItemTitle = null;
                    string remoteSpacekey = null;
                    string linkExtention = null;
                    HtmlNode linkNodePage = null;
                    // The owner node decides the attachments folder: Wiki Pages, Blog Pages, or,
                    // for a file of the current item, its own type path.
                    if (page.SelectSingleNode("ri-page") != null)
                    {
                        linkNodePage = page.SelectSingleNode("ri-page");
                        linkExtention = "Wiki Pages";
                    }
                    else if (page.SelectSingleNode("ri-blog-post") != null)
                    {
                        linkNodePage = page.SelectSingleNode("ri-blog-post");
                        linkExtention = "Blog Pages";
                    }
                    else
                    {
                        linkExtention = PageExtension.GetItemTypeForPath(_itemType);
                    }

                    if (linkNodePage != null)
                    {
                        originalItemTitle = linkNodePage.Attributes["ri-content-title"].Value;
                        if (linkNodePage.Attributes["ri-space-key"] != null)
                        {
                            remoteSpacekey = linkNodePage.Attributes["ri-space-key"].Value;
                            // Unlike the image handler, a space key equal to the current one does
                            // not count as cross space.
                            if (_spacekey != remoteSpacekey)
                            {
                                isCrossSpace = true;
                            }
                        }
                    }

                    // An empty file name leaves the anchor with an empty href and no text, though
                    // a cross-space entry is still recorded below.
                    if (!string.IsNullOrEmpty(filename))
                    {
                        string attachmentTitle;
                        // A same-space file with a named owner links under that owner's title.
                        // Cross-space files, and files of the current item, link under the current
                        // item's title in the current space. Here spacekey still equals _spacekey,
                        // since only the ri-page branch changes it.
                        if (!isCrossSpace && originalItemTitle != null)
                        {
                            attachmentTitle = originalItemTitle;
                            AddAttachmentUrlToNode(node, Service.BaseUrl, spacekey, attachmentTitle, filename, linkExtention);
                        }
                        else
                        {
                            attachmentTitle = ConfluenceUtils.GetValidSPSFileName(Item.Title());
                            AddAttachmentUrlToNode(node, Service.BaseUrl, _spacekey, attachmentTitle, filename, linkExtention);
                        }

                        //text in anchor tag
                        var body = acLinkNode.Element("ac-link-body");
                        if (body != null)
                        {
                            node.InnerHtml = body.InnerHtml;
                        }
                        else
                        {
                            body = acLinkNode.Element("ac-plain-text-body");
                            if (body != null)
                            {
                                node.InnerHtml = body.InnerHtml;
                            }
                        }
                        if (string.IsNullOrEmpty(node.InnerHtml))
                        {
                            node.InnerHtml = filename;
                        }
                    }

                    //Cross space attachment has a source site 
                    if (isCrossSpace && linkExtention == "Wiki Pages")
                    {
                        CrossSpaceAttachments.Add(new CrossSpacePageAttachment(remoteSpacekey, originalItemTitle, filename));
                    }
                    else if (isCrossSpace)
                    {
                        CrossSpaceAttachments.Add(new CrossSpaceBlogAttachment(remoteSpacekey, originalItemTitle, filename, linkNodePage.Attributes["ri-posting-day"].Value));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "LinkMacroHandler", "Failed to handle the LinkMacroHandler Handler {0}", acLinkNode.OuterHtml, ex);
            }

            return node;
        }

        /// <summary>
        /// Both href and sourceItemUrl get the link that ConvertTitleToWikiLink builds from the
        /// space key and title.
        /// </summary>
        public void AddSourceUrlToNode(HtmlNode node, string baseUrl, string spaceKey, string title, string additionPath)
        {
            if (node == null)
            {
                return;
            }

            string url = ConfluenceUtils.ConvertTitleToWikiLink(spaceKey, title);
            node.SetAttributeValue("href", url);
            node.SetAttributeValue("sourceItemUrl", url);
        }

        /// <summary>
        /// Sets href to base URL / space key / "&lt;additionPath&gt; Attachments" / title / file
        /// name, with title and file name passed through GetValidSPSFileName. For example, space
        /// DOC, Wiki Pages, title Home and file a.png give ".../DOC/Wiki Pages
        /// Attachments/Home/a.png" when those names need no change.
        /// </summary>
        public void AddAttachmentUrlToNode(HtmlNode node, string baseUrl, string spaceKey, string title, string filename, string additionPath)
        {
            if (node == null)
            {
                return;
            }

            node.SetAttributeValue("href", string.Format("{0}/{1}/{2} Attachments/{3}/{4}",
				baseUrl, 
				spaceKey,
				additionPath,
				ConfluenceUtils.GetValidSPSFileName(title),
				ConfluenceUtils.GetValidSPSFileName(filename)));
        }

        public List<CrossSpaceItem> CrossSpaceAttachments
        {
            get { return _attachments; }
        }

        public static string CreatePageLinkMacro(string pageTitle, string spaceKey)
        {
            // The title is attribute-encoded, so a single quote in it cannot end the attribute.
            return "<ac-link><ri-page ri-content-title='" + HttpUtility.HtmlAttributeEncode(pageTitle) + "' ri-space-key='" + spaceKey + "'/></ac-link>";
        }

        /// <summary>
        /// Rewrites plain anchors that download attachments directly. The part after the
        /// download/attachments prefix is split into page id and file name, so
        /// "&lt;prefix&gt;12345/report.pdf?version=1" gives page 12345 and report.pdf. The new
        /// anchor points at the current page's Wiki Pages attachments, while the owning page
        /// fetched by id is recorded as a cross-space page attachment.
        /// </summary>
        private void ResolveAmateurLinksFormat(HtmlDocument content)
        {
            var xpath = string.Format("{0}/download/attachments/", Service.BaseUrl);
            var findLinksXpth = string.Format("//a[starts-with(@href,'{0}')]", xpath);
            var links = content.DocumentNode.SelectNodes(findLinksXpth);

            if (links != null)
            {
                foreach (var link in links)
                {
                    var href = HttpUtility.UrlDecode(link.Attributes["href"].Value);

                    var queryStart = href.IndexOf('?');
                    if (queryStart < 0)
                    {
                        queryStart = href.Length;
                    }
                    var filename = href.Substring(href.LastIndexOf('/') + 1, queryStart - href.LastIndexOf('/') - 1);
                    // An extra path segment leaves a slash in the id, so the conversion below
                    // throws and, through ProcessContent's catch, ends all remaining passes.
                    var pageId = href.Substring(xpath.Length, href.LastIndexOf('/') - xpath.Length);
                    var page = Service.GetPage(Convert.ToInt64(pageId));

                    const string itemType = "Wiki Pages";

                    var attachment = HtmlNode.CreateNode("<a></a>");
                    
                    AddAttachmentUrlToNode(attachment, Service.BaseUrl, _spacekey, _pageTitle, filename, itemType);
                    
                    CrossSpaceAttachments.Add(new CrossSpacePageAttachment(page.space, page.title, filename));
                    
                    // Existing link text is kept; an empty link shows the file name.
                    if (!string.IsNullOrEmpty(link.InnerText))
                    {
                        attachment.InnerHtml = link.InnerHtml;
                    }
                    else
                    {
                        attachment.InnerHtml = filename;
                    }
                    link.ParentNode.ReplaceChild(attachment, link);
                }
            }

            // These run after the download links, inside the same error handling.
            ResolveTinyLinks(content);
            ResolveViewNodeLinks(content);
        }

        /// <summary>
        /// Resolves tiny links (base URL, /x/, identifier) by requesting tinyurl.action with basic
        /// authentication and reading the URI the response came from. When its last three segments
        /// are display, space key and title, the anchor becomes a page link macro for the later
        /// ac-link pass. For example, segments ending "display/", "DOC/", "My+Page" give space DOC
        /// and title "My Page".
        /// </summary>
        private void ResolveTinyLinks(HtmlDocument content)
        {
            var xpath = string.Format("{0}/x/", Service.BaseUrl);
            var findLinksXpth = string.Format("//a[starts-with(@href,'{0}')]", xpath);
            var links = content.DocumentNode.SelectNodes(findLinksXpth);

            if (links != null)
            {
                foreach (var link in links)
                {
                    var href = link.Attributes["href"].Value;
                    var encodedId = href.Substring(xpath.Length);

                    // A new client is made for each link, and each link costs one separate
                    // request.
                    var client = new RestClient(Service.BaseUrl);
                    var request = new RestRequest("/pages/tinyurl.action?urlIdentifier=" + encodedId);
                    client.Authenticator = new HttpBasicAuthenticator(Service.UserName, Service.Password);

                    try
                    {
                        var response = client.Execute(request);
                        if (response.StatusCode.Equals(HttpStatusCode.OK))
                        {
                            var uri = response.ResponseUri.ToString();
                            var uriParts = response.ResponseUri.Segments;
                            // Fewer than three segments throw here; the catch logs it and moves on
                            // to the next link.
                            if (string.Equals(uriParts[uriParts.Length - 3].Trim('/'), "display", StringComparison.OrdinalIgnoreCase))
                            {
                                var spacekey = uriParts[uriParts.Length - 2].Trim('/');
                                var pageTitle = HttpUtility.UrlDecode(uriParts[uriParts.Length - 1].Trim('/'));
                                // Anything after a ';' in the title is dropped.
                                if(pageTitle.Contains(';'))
                                {
                                    pageTitle = pageTitle.Split(';')[0];
                                }

                                string linkTitle = pageTitle;
                                // Link text that starts with http is taken as a bare URL and
                                // replaced by the page title.
                                if (!link.InnerText.StartsWith("http")) linkTitle = link.InnerText;
                                link.ParentNode.ReplaceChild(CreatePageLinkMacroWithLinkTitle(linkTitle, pageTitle, spacekey), link);
                            }
                            else
                            {
                                Log.WriteLine(LogLevel.Error, LogName, "Could not resolve tiny link: {0}, Url not in expected format", href);
                            }
                        }
                        else
                        {
                            Log.WriteLine(LogLevel.Error, LogName, "Could not resolve tiny link: {0}, Invalid response from server", href);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Error, LogName, "Could not resolve tiny links", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves worddav links in the same way: the same path is requested, and the fileName
        /// query value of the final URI names the attachment. The attachment is then linked under
        /// the current page's Wiki Pages attachments, keeping the old link text.
        /// </summary>
        private void ResolveViewNodeLinks(HtmlDocument content)
        {
            var xpath = string.Format("{0}/pages/worddav/", Service.BaseUrl);
            var findLinksXpth = string.Format("//a[starts-with(@href,'{0}')]", xpath);
            var links = content.DocumentNode.SelectNodes(findLinksXpth);

            if (links != null)
            {
                foreach (var link in links)
                {
                    var href = link.Attributes["href"].Value;
                    var encodedId = HttpUtility.HtmlDecode(href.Substring(xpath.Length));

                    var client = new RestClient(Service.BaseUrl);
                    var request = new RestRequest("/pages/worddav/" + encodedId);
                    client.Authenticator = new HttpBasicAuthenticator(Service.UserName, Service.Password);

                    try
                    {
                        var response = client.Execute(request);
                        if (response.StatusCode.Equals(HttpStatusCode.OK))
                        {
                            var queryString = HttpUtility.ParseQueryString(response.ResponseUri.Query);
                            // A final URI without fileName gives null here and throws into the
                            // catch, so only this link is skipped.
                            var fileName = queryString["fileName"].Replace("+", " ");

                            var attachmentLinkNode = CreateLinkNode(Service.BaseUrl, _spacekey, _pageTitle, fileName, link.InnerText);
                            link.ParentNode.ReplaceChild(attachmentLinkNode, link);
                        }
                        else
                        {
                            Log.WriteLine(LogLevel.Error, LogName, "Could not resolve view node link: {0}, Invalid response from server", href);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Error, LogName, "Could not resolve view node links", ex);
                    }
                }
            }
        }

        private HtmlNode CreateLinkNode(string baseUrl, string spaceKey, string pageTitle, string fileName, string linkText)
        {
            var node = new HtmlDocument().CreateElement("a");
            // The page title and file name go into the path with the same name validation the other
            // attachment links use.
            var url = string.Format("{0}/{1}/Wiki Pages Attachments/{2}/{3}", baseUrl, spaceKey, ConfluenceUtils.GetValidSPSFileName(pageTitle), ConfluenceUtils.GetValidSPSFileName(fileName));
            node.Attributes.Add("href",url);
            // The text is HTML-encoded, so any markup in the old link text shows as literal
            // characters.
            node.InnerHtml = HtmlDocument.HtmlEncode(linkText);
            return node;
        }

        private string[] GetPageTitleAndSpaceKeyFromUrl(string url)
        {
            var lowerUrl = url.ToLower();
            if (lowerUrl.Contains("pageid="))
            {
                var remoteId = lowerUrl.Substring(lowerUrl.IndexOf("pageid=") + 7);
                if(remoteId.Contains('#'))
                {
                    remoteId = remoteId.Substring(0, remoteId.IndexOf('#'));
                }
                else if( remoteId.Contains('&'))
                {
                    remoteId = remoteId.Substring(0, remoteId.IndexOf('&'));
                }
                var page = Service.GetPage(Convert.ToInt64(remoteId));
                return new [] {page.title, page.space};
            }
            if (lowerUrl.Contains("title=") && lowerUrl.Contains("spacekey="))
            {
                var skeyStart = lowerUrl.IndexOf("spacekey=");
                var spaceKey = url.Substring(skeyStart + 9);
                if (spaceKey.Contains('&'))
                {
                    spaceKey = spaceKey.Substring(0, spaceKey.IndexOf('&'));
                }
                var pageStart = lowerUrl.IndexOf("title=");
                var pageTitle = url.Substring(pageStart + 6);
                if (pageTitle.Contains('&'))
                {
                    pageTitle = pageTitle.Substring(0, pageTitle.IndexOf('&'));
                }
                return new [] { pageTitle, spaceKey };
            }
            return null;
        }

        /// <summary>
        /// Builds an ac-link macro for a page, leaving out ri-space-key when the target is in the
        /// current space, so FixLinkMacro keeps the current key. The link text goes in a CDATA
        /// plain-text body, which FixLinkMacro later unwraps; empty text falls back to the page
        /// title.
        /// </summary>
        private HtmlNode CreatePageLinkMacroWithLinkTitle(string LinkTitle, string pageTitle, string spaceKey)
        {
            if (string.IsNullOrEmpty(LinkTitle))
            {
                LinkTitle = pageTitle;
            }

            var linkMacro = string.Empty;
            if (_spacekey == spaceKey)
            {
                linkMacro = string.Format("<ac-link><ri-page ri-content-title='{0}'/><ac-plain-text-body><![CDATA[{1}]]></ac-plain-text-body></ac-link>", HttpUtility.HtmlAttributeEncode(pageTitle), LinkTitle);
            }
            else
            {
                linkMacro = string.Format("<ac-link><ri-page ri-content-title='{0}' ri-space-key='{1}'/><ac-plain-text-body><![CDATA[{2}]]></ac-plain-text-body></ac-link>", HttpUtility.HtmlAttributeEncode(pageTitle), spaceKey, LinkTitle);
            }
            return HtmlNode.CreateNode(linkMacro);
        }
    }
}

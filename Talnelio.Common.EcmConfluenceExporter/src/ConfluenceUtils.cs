using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using HtmlAgilityPack;
using RestSharp;
using RestSharp.Authenticators;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;

namespace Talnelio.Common.EcmConfluenceExporter
{
    /// <summary>
    /// Helpers that turn Confluence page markup (stored and rendered) into the HTML the target
    /// pages hold: tag names, links to pages, attachments and images, macro left-overs, and
    /// SharePoint-safe names. Links to pages and attachments start with the server's address:
    /// BaseUrl/SPACE/WikiPage/Title.aspx, BaseUrl/SPACE/Wiki Pages Attachments/Page/file.
    /// </summary>
    public static class ConfluenceUtils
    {
        private static readonly char[] InvalidSpsChars = { '~', '"', '#', '%', '&', '*', ':', '<', '>', '?', '/', '\\', '{', '|', '}' };
        private static readonly Regex PrefixedTag = new Regex(@"(</?|\s)(ac|ri|at):", RegexOptions.Compiled);
        private static readonly Regex PageIdLink = new Regex(@"pageId=(?<id>\d+)", RegexOptions.Compiled);
        private static readonly Regex DisplayLink = new Regex(@"/display/(?<space>[^/""'?#]+)/(?<title>[^""'?#]+)", RegexOptions.Compiled);
        private static readonly Regex AttachmentLink = new Regex(@"/download/attachments/(?<id>\d+)/(?<name>[^""'?#]+)", RegexOptions.Compiled);
        private static readonly Dictionary<Uri, Guid> WordDocImageGuids = new Dictionary<Uri, Guid>();

        public static bool ExportCrossSpaceAttachments { get; set; }

        /// <summary>
        /// The server's address, that links of the exported pages start with (the import puts the
        /// target site in its place); the parser's placeholder while no server is connected.
        /// </summary>
        private static string SiteUrl => Service?.BaseUrl ?? "{#SITE:URL}";

        public static ConfluenceService Service { get; set; }

        /// <summary>
        /// Emoticon names used by the notification macros and the icon each one shows.
        /// </summary>
        public static readonly Dictionary<string, string> IconNameToRealName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "info", "information" }, { "tip", "tick" }, { "note", "warning" }, { "warning", "error" }
        };

        #region Names and links

        /// <summary>
        /// A name SharePoint accepts for a file or folder: no reserved characters, no leading or
        /// trailing dots or spaces, at most 128 characters.
        /// </summary>
        public static string GetValidSPSFileName(this string name)
        {
            string sanitizeParameters;
            return GetValidSPSFileName(name, 128, out sanitizeParameters, new char[0]);
        }

        /// <summary>
        /// As above with the length and further characters to replace; sanitizeParameters tells
        /// which characters were replaced.
        /// </summary>
        public static string GetValidSPSFileName(string name, int maxLength, out string sanitizeParameters, char[] extraInvalidChars = null)
        {
            var replaced = new StringBuilder();
            var builder = new StringBuilder();
            foreach (var c in name ?? string.Empty)
            {
                if (InvalidSpsChars.Contains(c) || (extraInvalidChars != null && extraInvalidChars.Contains(c)) || char.IsControl(c))
                {
                    replaced.Append(c);
                    builder.Append('_');
                }
                else
                {
                    builder.Append(c);
                }
            }

            var result = Regex.Replace(builder.ToString(), @"\.{2,}", ".").Trim(' ', '.');
            if (result.Length > maxLength)
            {
                result = result.Substring(0, maxLength).Trim(' ', '.');
            }

            sanitizeParameters = replaced.ToString();
            return result.Length == 0 ? "_" : result;
        }

        public static string ConvertTitleToWikiLink(string spaceKey, string title)
        {
            return SiteUrl + "/" + spaceKey + "/WikiPage/" + HttpUtility.UrlEncode(SharepointOnlineNameValidator.GetValidTargetName(title)) + ".aspx";
        }

        /// <summary>
        /// A /display/SPACE/Title link (or a link holding a pageId) as a link to the wiki page.
        /// </summary>
        public static string ConvertConfluenceLinkToWikiLink(string link)
        {
            return ConvertLink(link, "WikiPage");
        }

        public static string ConvertConfluenceLinkToBlogLink(string link)
        {
            return ConvertLink(link, "BlogPage");
        }

        private static string ConvertLink(string link, string library)
        {
            if (string.IsNullOrEmpty(link))
            {
                return link;
            }

            var match = DisplayLink.Match(link);
            if (match.Success)
            {
                var title = HttpUtility.UrlDecode(match.Groups["title"].Value.Split('/').Last()).Replace('+', ' ');
                return SiteUrl + "/" + match.Groups["space"].Value + "/" + library + "/" + HttpUtility.UrlEncode(SharepointOnlineNameValidator.GetValidTargetName(title)) + ".aspx";
            }

            var pageId = PageIdLink.Match(link);
            if (pageId.Success && Service != null)
            {
                var page = Service.GetPage(long.Parse(pageId.Groups["id"].Value));
                if (page != null)
                {
                    return SiteUrl + "/" + page.space + "/" + library + "/" + HttpUtility.UrlEncode(SharepointOnlineNameValidator.GetValidTargetName(page.title)) + ".aspx";
                }
            }

            return link;
        }

        /// <summary>
        /// The target link of an anchor of a page or blog list.
        /// </summary>
        public static string GetPageUrlforTarget(HtmlNode anchor, string spaceKey, bool isBlog)
        {
            var href = anchor.GetAttributeValue("href", string.Empty);
            return isBlog ? ConvertConfluenceLinkToBlogLink(href) : ConvertConfluenceLinkToWikiLink(href);
        }

        public static string GetAbsoluteUrlFromRelativeUrl(string relativeUrl)
        {
            if (string.IsNullOrEmpty(relativeUrl) || Uri.IsWellFormedUriString(relativeUrl, UriKind.Absolute) || Service == null)
            {
                return relativeUrl;
            }

            return Service.BaseUrl.TrimEnd('/') + "/" + relativeUrl.TrimStart('/');
        }

        /// <summary>
        /// The version named in an attachment link (version=N); 1 when it names none.
        /// </summary>
        public static int GetVersionCountFromUrl(string url)
        {
            var match = Regex.Match(url ?? string.Empty, @"[?&]version=(?<v>\d+)");
            return match.Success ? int.Parse(match.Groups["v"].Value) : 1;
        }

        /// <summary>
        /// A bookmark's body holds its link and description: the first link is the url, the
        /// remaining text the description.
        /// </summary>
        public static void GetValidUrlAndDescription(string content, out string url, out string description)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(content ?? string.Empty);
            var anchor = doc.DocumentNode.SelectSingleNode("//a[@href]");
            url = anchor?.GetAttributeValue("href", string.Empty) ?? string.Empty;
            anchor?.Remove();
            description = HttpUtility.HtmlDecode(doc.DocumentNode.InnerText).Trim();
        }

        public static IRestResponse GetLoginResponse(string serverUrl, string userName, string password)
        {
            var client = new RestClient(serverUrl) { Authenticator = new HttpBasicAuthenticator(userName, password) };
            return client.Execute(new RestRequest("rest/api/user/current", Method.GET));
        }

        #endregion

        #region Stored content

        /// <summary>
        /// Prefixed tag and attribute names (ac:image, ri:filename) become names an HTML parser
        /// keeps (ac-image, ri-filename).
        /// </summary>
        public static string FixTagNames(string content)
        {
            return string.IsNullOrEmpty(content) ? content ?? string.Empty : PrefixedTag.Replace(content, "$1$2-");
        }

        public static void GetDecodedHtmlBodyAndFixTagNames(string html, StringBuilder builder)
        {
            builder.Append(FixTagNames(html));
        }

        /// <summary>
        /// Code macros become pre blocks holding their encoded text.
        /// </summary>
        public static string GetCodeBlockMacro(string content)
        {
            return Regex.Replace(content ?? string.Empty,
                @"<ac-structured-macro[^>]*ac-name=""code""[^>]*>.*?<ac-plain-text-body>\s*(<!\[CDATA\[)?(?<code>.*?)(\]\]>)?\s*</ac-plain-text-body>\s*</ac-structured-macro>",
                match => "<pre class=\"code\">" + HttpUtility.HtmlEncode(match.Groups["code"].Value) + "</pre>",
                RegexOptions.Singleline | RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Column macros outside a section are put in a one-row table of their own.
        /// </summary>
        public static string FormatColumnThatIsOutsideSection(string content, int majorVersion, int minorVersion)
        {
            var doc = Load(content);
            var columns = doc.DocumentNode.SelectNodes("//ac-structured-macro[@ac-name='column'][not(ancestor::ac-structured-macro[@ac-name='section'])]");
            foreach (var column in columns ?? Enumerable.Empty<HtmlNode>())
            {
                var body = column.SelectSingleNode(".//ac-rich-text-body");
                column.ParentNode.ReplaceChild(HtmlNode.CreateNode("<table><tbody><tr><td>" + (body?.InnerHtml ?? string.Empty) + "</td></tr></tbody></table>"), column);
            }

            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Version 3 wiki markup is sent for rendering with its line breaks kept.
        /// </summary>
        public static string Confluence3FormatContentForRendering(string content)
        {
            return (content ?? string.Empty).Replace("\r\n", "\n");
        }

        /// <summary>
        /// A table-of-contents macro is replaced by a list of links to the headings of the body.
        /// </summary>
        public static string ExtractTableOfContentsMacro(string title, string content)
        {
            var doc = Load(content);
            var tocs = doc.DocumentNode.SelectNodes("//ac-structured-macro[@ac-name='toc']");
            if (tocs == null)
            {
                return content;
            }

            var list = new StringBuilder("<ul>");
            foreach (var heading in doc.DocumentNode.SelectNodes("//h1|//h2|//h3|//h4|//h5|//h6") ?? Enumerable.Empty<HtmlNode>())
            {
                var anchor = (title + "-" + heading.InnerText).Replace(" ", string.Empty);
                list.AppendFormat("<li><a href=\"#{0}\">{1}</a></li>", HttpUtility.HtmlAttributeEncode(anchor), heading.InnerHtml);
            }

            list.Append("</ul>");
            foreach (var toc in tocs)
            {
                toc.ParentNode.ReplaceChild(HtmlNode.CreateNode(list.ToString()), toc);
            }

            return doc.DocumentNode.OuterHtml;
        }

        #endregion

        #region Rendered content

        public static void ExtractGalleryMacro(StringBuilder builder)
        {
            Rewrite(builder, doc =>
            {
                foreach (var gallery in doc.DocumentNode.SelectNodes("//table[contains(@class,'gallery')]") ?? Enumerable.Empty<HtmlNode>())
                {
                    var images = gallery.SelectNodes(".//img");
                    var div = HtmlNode.CreateNode("<div class=\"gallery\"></div>");
                    foreach (var image in images ?? Enumerable.Empty<HtmlNode>())
                    {
                        div.AppendChild(image.CloneNode(true));
                    }

                    gallery.ParentNode.ReplaceChild(div, gallery);
                }
            });
        }

        /// <summary>
        /// Section and column layouts become tables with one cell per column.
        /// </summary>
        public static void ExtractionSectionMacro(StringBuilder builder, int majorVersion, int minorVersion)
        {
            Rewrite(builder, doc =>
            {
                foreach (var section in doc.DocumentNode.SelectNodes("//div[contains(@class,'sectionMacro')]") ?? Enumerable.Empty<HtmlNode>())
                {
                    var cells = (section.SelectNodes(".//div[contains(@class,'columnMacro')]") ?? Enumerable.Empty<HtmlNode>())
                        .Select(column => "<td style=\"vertical-align:top\">" + column.InnerHtml + "</td>");
                    section.ParentNode.ReplaceChild(HtmlNode.CreateNode("<table><tbody><tr>" + string.Concat(cells) + "</tr></tbody></table>"), section);
                }
            });
        }

        /// <summary>
        /// Links to anchors of the same page keep only their fragment.
        /// </summary>
        public static void ResolveInternalBookmark(StringBuilder builder)
        {
            Rewrite(builder, doc =>
            {
                foreach (var anchor in doc.DocumentNode.SelectNodes("//a[contains(@href,'#')]") ?? Enumerable.Empty<HtmlNode>())
                {
                    var href = anchor.GetAttributeValue("href", string.Empty);
                    if (!href.StartsWith("#") && !href.Contains("://"))
                    {
                        anchor.SetAttributeValue("href", href.Substring(href.IndexOf('#')));
                    }
                }
            });
        }

        public static void RemoveTextDecorationSpan(StringBuilder builder)
        {
            var text = Regex.Replace(builder.ToString(), @"<span style=""text-decoration:\s*none;?"">(?<text>.*?)</span>", "${text}", RegexOptions.Singleline);
            builder.Clear().Append(text);
        }

        /// <summary>
        /// Version 3 rendering leaves macro wrappers (div class="...-macro") around plain content;
        /// the wrappers go, the content stays.
        /// </summary>
        public static void ExtractMacroVersionThreeAndBelow(StringBuilder builder)
        {
            Rewrite(builder, doc =>
            {
                foreach (var wrapper in doc.DocumentNode.SelectNodes("//div[contains(@class,'-macro')]") ?? Enumerable.Empty<HtmlNode>())
                {
                    Unwrap(wrapper);
                }
            });
        }

        /// <summary>
        /// Tab controls (deck/card) are laid out one card after the other, each under its title.
        /// </summary>
        public static void FormatingTabControl(StringBuilder builder)
        {
            Rewrite(builder, doc =>
            {
                foreach (var card in doc.DocumentNode.SelectNodes("//div[contains(@class,'deck-card')]") ?? Enumerable.Empty<HtmlNode>())
                {
                    var title = card.GetAttributeValue("title", string.Empty);
                    if (!string.IsNullOrEmpty(title))
                    {
                        card.PrependChild(HtmlNode.CreateNode("<h3>" + HttpUtility.HtmlEncode(title) + "</h3>"));
                    }
                }
            });
        }

        /// <summary>
        /// Tables get visible borders, as Confluence shows them.
        /// </summary>
        public static void FormatTableStyle(StringBuilder builder)
        {
            Rewrite(builder, doc =>
            {
                foreach (var cell in doc.DocumentNode.SelectNodes("//table[contains(@class,'confluenceTable')]//td | //table[contains(@class,'confluenceTable')]//th") ?? Enumerable.Empty<HtmlNode>())
                {
                    cell.SetAttributeValue("style", "border:1px solid #ccc;padding:4px;" + cell.GetAttributeValue("style", string.Empty));
                }
            });
        }

        /// <summary>
        /// Drops what the renderer leaves for macros it does not know ("Unknown macro: ...").
        /// </summary>
        public static void RemoveUnknownText(StringBuilder builder)
        {
            Rewrite(builder, doc =>
            {
                foreach (var node in doc.DocumentNode.SelectNodes("//*[contains(@class,'unknown-macro')] | //div[contains(@class,'error')][starts-with(normalize-space(.),'Unknown macro')]") ?? Enumerable.Empty<HtmlNode>())
                {
                    node.Remove();
                }
            });
        }

        /// <summary>
        /// Macro placeholder images point at the exported image of that macro in the given folder.
        /// </summary>
        public static void GetMacroImage(StringBuilder builder, string folderName)
        {
            var names = new List<string>();
            GetMacroImageForVersionFourAndAbove(builder, folderName, names);
        }

        public static void GetMacroImageForVersionFourAndAbove(StringBuilder builder, string folderName, List<string> macroImageNames)
        {
            Rewrite(builder, doc =>
            {
                foreach (var image in doc.DocumentNode.SelectNodes("//img[contains(@src,'placeholder/macro')]") ?? Enumerable.Empty<HtmlNode>())
                {
                    var name = "macro" + (macroImageNames.Count + 1) + ".png";
                    macroImageNames.Add(image.GetAttributeValue("src", string.Empty));
                    image.SetAttributeValue("src", folderName + "/" + name);
                }
            });
        }

        /// <summary>
        /// Images of formatting macros (inline macro images) are collected like other macro images.
        /// </summary>
        public static void ExtractFormattingMacro(StringBuilder builder, string folderName, int majorVersion, int minorVersion, List<string> macroImageNames)
        {
            Rewrite(builder, doc =>
            {
                foreach (var image in doc.DocumentNode.SelectNodes("//img[contains(@class,'editor-inline-macro')]") ?? Enumerable.Empty<HtmlNode>())
                {
                    var name = "macro" + (macroImageNames.Count + 1) + ".png";
                    macroImageNames.Add(image.GetAttributeValue("src", string.Empty));
                    image.SetAttributeValue("src", folderName + "/" + name);
                }
            });
        }

        /// <summary>
        /// Images of embedded office documents: their addresses are collected (each with an id
        /// that keeps equal file names apart) and the page points at the exported copies.
        /// </summary>
        public static void GetWordDocImage(StringBuilder builder, string baseUrl, List<Uri> wordDocumentList, string title)
        {
            Rewrite(builder, doc =>
            {
                foreach (var image in doc.DocumentNode.SelectNodes("//img[contains(@src,'officeconnector') or contains(@class,'confluence-embedded-office')]") ?? Enumerable.Empty<HtmlNode>())
                {
                    var uri = new Uri(new Uri(baseUrl.TrimEnd('/') + "/"), image.GetAttributeValue("src", string.Empty).TrimStart('/'));
                    lock (WordDocImageGuids)
                    {
                        if (!WordDocImageGuids.ContainsKey(uri))
                        {
                            WordDocImageGuids.Add(uri, Guid.NewGuid());
                        }
                    }

                    wordDocumentList.Add(uri);
                }
            });
        }

        public static Dictionary<Uri, Guid> GetWordDocImageGuid()
        {
            return WordDocImageGuids;
        }

        /// <summary>
        /// Images stored as attachments point at the attachment folder of the page. An image of
        /// another page goes into crossSpaceItems when cross-space attachments are exported.
        /// </summary>
        public static void ResolveImageForVersionFourOrMore(StringBuilder builder, string title, bool isWikiPage, string spaceKey, List<string> crossSpaceItems)
        {
            ResolveAttachmentReferences(builder, "//img[@src]", "src", title, isWikiPage, spaceKey, crossSpaceItems);
        }

        /// <summary>
        /// Links to attachments (attachment macros, file links) point at the attachment folder of
        /// the page.
        /// </summary>
        public static void ResolveAttachmentMacros(StringBuilder builder, string title, bool isWikiPage, string spaceKey, List<string> crossSpaceItems)
        {
            ResolveAttachmentReferences(builder, "//a[@href]", "href", title, isWikiPage, spaceKey, crossSpaceItems);
        }

        private static void ResolveAttachmentReferences(StringBuilder builder, string xpath, string attribute, string title, bool isWikiPage, string spaceKey, List<string> crossSpaceItems)
        {
            Rewrite(builder, doc =>
            {
                foreach (var node in doc.DocumentNode.SelectNodes(xpath) ?? Enumerable.Empty<HtmlNode>())
                {
                    var value = node.GetAttributeValue(attribute, string.Empty);
                    var match = AttachmentLink.Match(value);
                    if (!match.Success)
                    {
                        continue;
                    }

                    var name = HttpUtility.UrlDecode(match.Groups["name"].Value);
                    var owner = Service?.GetPage(long.Parse(match.Groups["id"].Value));
                    if (owner != null && !string.Equals(owner.title, title, StringComparison.Ordinal))
                    {
                        if (!ExportCrossSpaceAttachments)
                        {
                            continue;
                        }

                        crossSpaceItems?.Add(value);
                    }

                    var library = isWikiPage ? "Wiki Pages Attachments" : "Blog Pages Attachments";
                    node.SetAttributeValue(attribute, SiteUrl + "/" + (owner?.space ?? spaceKey) + "/" + library + "/" +
                        HttpUtility.UrlPathEncode(GetValidSPSFileName(owner?.title ?? title)) + "/" + HttpUtility.UrlPathEncode(GetValidSPSFileName(name)));
                }
            });
        }

        /// <summary>
        /// Links to pages of the server point at the exported pages.
        /// </summary>
        public static void LinkResolverForInternal(StringBuilder builder, bool isWikiPage, string title)
        {
            Rewrite(builder, doc =>
            {
                foreach (var anchor in doc.DocumentNode.SelectNodes("//a[@href]") ?? Enumerable.Empty<HtmlNode>())
                {
                    var href = anchor.GetAttributeValue("href", string.Empty);
                    if (DisplayLink.IsMatch(href) || (href.Contains("viewpage.action") && PageIdLink.IsMatch(href)))
                    {
                        anchor.SetAttributeValue("href", isWikiPage ? ConvertConfluenceLinkToWikiLink(href) : ConvertConfluenceLinkToBlogLink(href));
                    }
                }
            });
        }

        /// <summary>
        /// Ids of the pages the content links to (viewpage.action?pageId=N).
        /// </summary>
        public static List<long> ResolveLinkUrl(string parentName, StringBuilder content, string spaceKey)
        {
            return PageIdLink.Matches(content.ToString()).Cast<Match>().Select(match => long.Parse(match.Groups["id"].Value)).Distinct().ToList();
        }

        /// <summary>
        /// As above; the attachment links of the content are added to attachmentUrls.
        /// </summary>
        public static List<long> ResolveLinkUrl(string parentName, StringBuilder content, string spaceKey, ref List<string> attachmentUrls, string title, string baseUrl)
        {
            foreach (Match match in AttachmentLink.Matches(content.ToString()))
            {
                var url = baseUrl.TrimEnd('/') + match.Value;
                if (!attachmentUrls.Contains(url))
                {
                    attachmentUrls.Add(url);
                }
            }

            return ResolveLinkUrl(parentName, content, spaceKey);
        }

        /// <summary>
        /// The text of an HTML body, entities decoded.
        /// </summary>
        public static string RetriveBodyText(StringBuilder html)
        {
            return HttpUtility.HtmlDecode(Load(html.ToString()).DocumentNode.InnerText).Trim();
        }

        /// <summary>
        /// A modern page's canvas: the page body in one text web part; the attachment count is
        /// noted so the page can list its files.
        /// </summary>
        public static StringBuilder HandleImagesFileViewerForModernPage(RemotePage page, string html, int attachmentCount, bool isTargetOnPremise)
        {
            var canvas = new StringBuilder("<div>");
            canvas.Append("<div data-sp-canvascontrol=\"\" data-sp-canvasdataversion=\"1.0\" data-sp-controldata=\"{&quot;controlType&quot;:4,&quot;position&quot;:{&quot;zoneIndex&quot;:1,&quot;sectionIndex&quot;:1,&quot;controlIndex&quot;:1}}\">");
            canvas.Append("<div data-sp-rte=\"\">").Append(html).Append("</div></div>");
            if (attachmentCount > 0)
            {
                canvas.AppendFormat("<p data-attachments=\"{0}\"></p>", attachmentCount);
            }

            return canvas.Append("</div>");
        }

        #endregion

        private static HtmlDocument Load(string html)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(html ?? string.Empty);
            return doc;
        }

        private static void Rewrite(StringBuilder builder, Action<HtmlDocument> change)
        {
            var doc = Load(builder.ToString());
            change(doc);
            builder.Clear().Append(doc.DocumentNode.OuterHtml);
        }

        private static void Unwrap(HtmlNode node)
        {
            foreach (var child in node.ChildNodes.ToList())
            {
                node.ParentNode.InsertBefore(child, node);
            }

            node.Remove();
        }
    }

    /// <summary>
    /// Names valid for SharePoint Online pages and folders.
    /// </summary>
    public static class SharepointOnlineNameValidator
    {
        public static string GetValidTargetName(string name)
        {
            return ConfluenceUtils.GetValidSPSFileName(name);
        }
    }
}

/*
 * Extension methods on LegacyConfluenceParser rewrite the Confluence storage markup held in
 * parser.Document, an HtmlAgilityPack document, into plain HTML. Image, link, status, panel,
 * section, column, lozenge, anchor and table-of-contents macros become img, a, span, div and table
 * elements. Each method selects its nodes by XPath, renames or rebuilds them in place, and returns
 * the same parser so calls can be chained. Generated URLs keep literal brace tokens such as
 * {#SITE:URL}, {#SpaceName} and {#PageTitle}. The table of contents is rendered by posting to
 * rest/tinymce/1/macro/preview under parser.Service.BaseUrl. Steps that read ri-attachment or
 * ac-parameter nodes have to run before PostCleanup, which renames or removes those nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using HtmlAgilityPack;
using RestSharp;
using RestSharp.Authenticators;
using Talnelio.Common.EcmConfluenceExporter.Handlers;
using Talnelio.Common.EcmConfluenceExporter.Parsers;
using Talnelio.Common.EcmExporter;
using System.Text.RegularExpressions;
using System.Net;

namespace Talnelio.Common.EcmConfluenceExporter.Extensions
{
    /// <summary>
    /// Keeps no fields: all state lives in the parser passed in, so the order of calls is the only
    /// coupling between steps.
    /// </summary>
    public static class ParserExtensions
    {
        /// <summary>
        /// Parse all images macro and replace it by html image tag.
        /// It handle scenario where image attachment doesn't available on current page.
        /// </summary>
        /// <param name="parser">Parser instance.</param>
        /// <returns>For chaining purpose.</returns>
        public static LegacyConfluenceParser ParseImageMacro(this LegacyConfluenceParser parser)
        {
            // HtmlAgilityPack returns null rather than an empty collection when nothing matches,
            // hence the null check. The list is built before the loop, so renaming nodes inside
            // the loop does not change which nodes are visited.
            var images = parser.Document.DocumentNode.SelectNodes("//ac-image");
            if (images == null || images.Count == 0) return parser;

            foreach (var image in images)
            {
                // Only images backed by an attachment with a ri-filename are converted; any other
                // ac-image is left as it is. If PostCleanup has already renamed ri-attachment to
                // div, this lookup finds nothing.
                var attachment = image.SelectSingleNode(".//ri-attachment");
                if (attachment != null && attachment.Attributes.Contains("ri-filename"))
                {
                    var imageName = attachment.GetAttributeValue("ri-filename", "unknown.jpg");
                    var page = image.SelectSingleNode(".//ri-page");
                    // With no ri-page child the attachment belongs to the current page, so space
                    // and title stay as tokens. The doubled braces in the interpolated string
                    // produce single literal braces, e.g. {#SITE:URL}/{#SpaceName}/Wiki Pages
                    // Attachments/{#PageTitle}/logo.png.
                    if (page == null)
                    {
                        var src = $"{{#SITE:URL}}/{{#SpaceName}}/Wiki Pages Attachments/{{#PageTitle}}/{imageName}";
                        image.SetAttributeValue("src", src);
                    }
                    else
                    {
                        // An attachment on another page uses that page's space key and title; a
                        // missing attribute falls back to the same token the current-page branch
                        // uses.
                        var spaceKey = page.GetAttributeValue("ri-space-key", "{#SpaceName}");
                        var pageTitle = page.GetAttributeValue("ri-content-title", "{#PageTitle}");
                        var src = $"{{#SITE:URL}}/{spaceKey}/Wiki Pages Attachments/{pageTitle}/{imageName}";
                        image.SetAttributeValue("src", src);
                    }
                    // Renaming keeps the node's existing attributes, so only src is added.
                    // Clearing InnerHtml drops the ri-* children that would otherwise stay inside
                    // an img.
                    image.Name = "img";
                    image.InnerHtml = "";
                }
            }

            return parser;
        }

        /// <summary>
        /// Scan for html document for all "link" tag and parse it.
        /// </summary>
        /// <param name="parser">Parser instance.</param>
        /// <returns>For chaining purpose.</returns>
        public static LegacyConfluenceParser ParseLinkMacro(this LegacyConfluenceParser parser)
        {
            // Each ac-link goes through exactly one of three branches, tried in order: anchor
            // link, attachment link, page link. A link matching none keeps its ac-link name and
            // content.
            var links = parser.Document.DocumentNode.SelectNodes("//ac-link");
            if (links == null || links.Count == 0) return parser;

            foreach (var link in links)
            {
                // Handle anchor link.
                var anchor = link.GetAttributeValue("ac-anchor", "");
                // Spaces are stripped before slugging, so the anchor "Step One" gives "#stepone".
                // Without a ri-page the href is a fragment on the current page and the label is
                // the raw anchor name.
                if (!string.IsNullOrEmpty(anchor))
                {
                    var anchorNode = parser.Document.CreateElement("a");
                    var anchorLink = GenerateSharePointAnchorLink(anchor.Replace(" ", ""));
                    var label = anchor;
                    var page = link.SelectSingleNode(".//ri-page");
                    // A ri-page turns the fragment into a full page URL with the URL-encoded
                    // title. For example, space DOC, title "Setup Guide" and anchor "install" give
                    // {#SITE:URL}/DOC/WikiPage/Setup+Guide.aspx#install, labelled "Setup
                    // Guide#install".
                    if (page != null)
                    {
                        var pageTitle = page.GetAttributeValue("ri-content-title", "{#PageTitle}");
                        var space = page.GetAttributeValue("ri-space-key", "{#SpaceName}");
                        label = pageTitle + anchorLink;
                        anchorLink = "{#SITE:URL}/" + space + "/WikiPage/" + HttpUtility.UrlEncode(pageTitle) + ".aspx" + anchorLink;
                    }
                    var text = link.SelectSingleNode(".//ac-plain-text-link-body");
                    // Explicit link text takes priority over both labels; the regex unwraps CDATA
                    // sections, so <![CDATA[Read more]]> yields "Read more".
                    if (text != null)
                    {
                        label = Regex.Replace(text.InnerHtml, @"<!\[CDATA\[(.*?)\]\]>", "$1");
                    }
                    // Here the ac-link itself becomes a div wrapping the new a element. The other
                    // branches instead rename the ac-link to a. The continue keeps an anchor link
                    // from also being handled as an attachment or page link.
                    anchorNode.InnerHtml = ToHtmlText(label);
                    anchorNode.SetAttributeValue("href", anchorLink);
                    link.RemoveAllChildren();
                    link.AppendChild(anchorNode);
                    link.Name = "div";
                    continue;
                }
                // Builds an attachment URL of the same shape as ParseImageMacro, sets it as href,
                // and shows the file name as text.
                var attachment = link.SelectSingleNode(".//ri-attachment");
                if (attachment != null && attachment.Attributes.Contains("ri-filename"))
                {
                    var imageName = attachment.GetAttributeValue("ri-filename", "unknown.jpg");
                    var page = link.SelectSingleNode(".//ri-page");
                    if (page == null)
                    {
                        var src = $"{{#SITE:URL}}/{{#SpaceName}}/Wiki Pages Attachments/{{#PageTitle}}/{imageName}";
                        link.SetAttributeValue("href", src);
                    }
                    else
                    {
                        var spaceKey = page.GetAttributeValue("ri-space-key", "{#SpaceName}");
                        var pageTitle = page.GetAttributeValue("ri-content-title", "{#PageTitle}");
                        var src = $"{{#SITE:URL}}/{spaceKey}/Wiki Pages Attachments/{pageTitle}/{imageName}";
                        link.SetAttributeValue("href", src);
                    }
                    link.Name = "a";
                    // Replacing InnerHtml discards any link body, so attachment links always show
                    // the file name.
                    link.InnerHtml = ToHtmlText(imageName);
                }
                else
                {
                    // For a page link, the text comes from the plain-text body's InnerText when
                    // present, otherwise from the page title.
                    var page = link.SelectSingleNode(".//ri-page");
                    if (page != null)
                    {
                        var pageTitle = page.GetAttributeValue("ri-content-title", "{#PageTitle}");
                        var space = page.GetAttributeValue("ri-space-key", "{#SpaceName}");
                        var src = $"{{#SITE:URL}}/{space}/WikiPage/{pageTitle}.aspx";
                        link.SetAttributeValue("href", src);
                        link.Name = "a";
                        var content = link.SelectSingleNode(".//ac-plain-text-link-body");
                        if (content != null)
                            pageTitle = content.InnerText;
                        link.InnerHtml = ToHtmlText(pageTitle);
                    }
                }
            }
            return parser;
        }

        /// <summary>
        /// Perform final cleanup of ac and ri tags by replacing with html tag equivalent.
        /// </summary>
        /// <param name="parser">Parser instance.</param>
        /// <returns>For chaining purpose.</returns>
        public static LegacyConfluenceParser PostCleanup(this LegacyConfluenceParser parser)
        {
            // Parameter nodes are removed together with their text. Any macro step that reads
            // parameters, including RenderContent's ac-parameter lookup, therefore has to run
            // before this method.
            var parameters = parser.Document.DocumentNode.SelectNodes("//ac-parameter");
            if (parameters != null && parameters.Count > 0)
            {
                foreach (var parameter in parameters)
                {
                    parameter.Remove();
                }
            }

            // The union selects both element names in one pass. Renaming keeps their children, so
            // rich-text bodies not already converted by the panel, section or column steps still
            // render as plain divs.
            var nodes = parser.Document.DocumentNode.SelectNodes("//ac-rich-text-body | //ri-attachment");
            if (nodes != null && nodes.Count > 0)
            {
                foreach (var node in nodes)
                {
                    node.Name = "div";
                }
            }

            return parser;
        }

        /// <summary>
        /// Add attachment link at the end of current page.
        /// </summary>
        /// <param name="parser">Parser instance.</param>
        /// <param name="folder">Current folder.</param>
        /// <param name="count">Attachment count.</param>
        /// <returns>For chaining purpose.</returns>
        public static LegacyConfluenceParser AddAttachmentLink(this LegacyConfluenceParser parser, Folder folder, int count)
        {
            // Nothing is added when count is zero or negative. For count 3 the page ends with an
            // h2 holding a link reading "Attachments (3)".
            if (count > 0)
            {
                var header = parser.Document.CreateElement("h2");
                var link = parser.Document.CreateElement("a");
                // The null-conditional yields null when the property is missing, and concatenation
                // treats null as empty, giving the href "/{#PageTitle}".
                var url = folder.GetPropertyValue(ConfluenceProperties.ItemUrlProperty)?.ToString();
                link.Attributes.Add("href", url + "/{#PageTitle}");
                link.InnerHtml = string.Format("Attachments ({0})", count);
                header.AppendChild(link);
                // The header is appended to the document root, so it lands after all existing
                // content.
                parser.Document.DocumentNode.AppendChild(header);
            }

            return parser;
        }

        /// <summary>
        /// Handle confluence status macro.
        /// </summary>
        /// <param name="parser">Parser instance.</param>
        /// <returns>For chaining purpose.</returns>
        public static LegacyConfluenceParser ParseStatusMacro(this LegacyConfluenceParser parser)
        {
            var statusNodes = parser.Document.DocumentNode.SelectNodes(XPathConstants.GetXPath("status"));
            if (statusNodes == null || statusNodes.Count == 0) return parser;

            // Keys compare case-insensitively, so a colour of "red" or "RED" picks the Red style.
            // Every entry shares the same badge layout and differs only in background and border
            // colours.
            Dictionary<string, string> colorMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "Red", "background: #ffe7e7; border: 2px solid #df9898; color: black; font-weight: bold; padding: 4px 12px; -moz-border-radius:3px; -webkit-border-radius: 3px; display: inline-block; text-align:center; min-width:60px;" },
                { "Grey", "background: #f0f0f0; border: 2px solid #bbb; color: black; font-weight: bold; padding: 4px 12px; -moz-border-radius:3px; -webkit-border-radius: 3px; display: inline-block; text-align:center; min-width:60px;" },
                { "Yellow", "background: #ffd; border: 2px solid #f7df92; color: black; font-weight: bold; padding: 4px 12px; -moz-border-radius:3px; -webkit-border-radius: 3px; display: inline-block; text-align:center; min-width:60px;" },
                { "Green", "background: #ddfade; border: 2px solid #93c49f; color: black; font-weight: bold; padding: 4px 12px; -moz-border-radius:3px; -webkit-border-radius: 3px; display: inline-block; text-align:center; min-width:60px;" }
            };

            foreach (var statusNode in statusNodes)
            {
                // A missing colour parameter defaults to Grey, and a missing or empty title falls
                // back to the colour name, so a bare status macro renders as a grey badge reading
                // "Grey". A colour parameter that is present but empty gives an empty string,
                // which matches no key.
                var colour = statusNode.SelectSingleNode(XPathConstants.GetXPathForParameter("colour"))?.InnerText ?? "Grey";
                var title = statusNode.SelectSingleNode(XPathConstants.GetXPathForParameter("title"))?.InnerText;

                if (string.IsNullOrEmpty(title))
                    title = colour;

                statusNode.Name = "span";
                // A colour outside the map, e.g. "Blue", still becomes a span showing the title,
                // but gets no style.
                if (colorMap.ContainsKey(colour))
                {
                    statusNode.SetAttributeValue("style", colorMap[colour]);
                }
                // Setting InnerHtml replaces the parameter children, so only the encoded title is
                // left inside the span.
                statusNode.InnerHtml = ToHtmlText(title);

            }
            return parser;
        }

        /// <summary>
        /// Handle confluence table of content macro.
        /// </summary>
        /// <param name="parser">Parser instance.</param>
        /// <returns>For chaining purpose.</returns>
        public static LegacyConfluenceParser ParseTableOfContentMacro(this LegacyConfluenceParser parser)
        {
            var tocNodes = parser.Document.DocumentNode.SelectNodes(XPathConstants.GetXPath("toc"));
            if (tocNodes == null || tocNodes.Count == 0) return parser;

            foreach (var tocNode in tocNodes)
            {
                try
                {
                    // Request body for the preview call: the current page id as contentId and a
                    // toc macro with an empty body. RenderContent adds the macro's parameters
                    // under macro.params.
                    JsonObject jsonObject = new JsonObject()
                {
                    { "contentId", parser.Page.id },
                    {
                        "macro", new JsonObject()
                        {
                            { "name", "toc" },
                            { "body", string.Empty }
                        }
                    }
                };
                    // If the response has no wiki-content div, RenderContent returns null and the
                    // next line throws. The catch below logs that, and the toc node keeps its
                    // original markup.
                    var newToc = RenderContent(parser, tocNode, jsonObject);
                    newToc.Name = "div";
                    // Only the rendered children are copied, so the toc node keeps its own element
                    // name and attributes.
                    tocNode.InnerHtml = newToc.InnerHtml; // Update old node with new toc content.                
                }
                catch (Exception ex)
                {
                    // Any failure, network or parsing, is logged and swallowed so that one table
                    // of contents cannot stop the remaining nodes or the rest of the chain.
                    Log.DebugWrite("ParserExtensions", ex, "Failed to render content"); // supress errors.
                }
            }
            return parser;
        }

        /// <summary>
        /// Posts a macro to the preview endpoint and returns the first rendered wiki-content div,
        /// or null when there is none. jsonObject must already hold a JsonObject under "macro",
        /// because the parameters are added there through a cast.
        /// </summary>
        public static HtmlNode RenderContent(LegacyConfluenceParser parser, HtmlNode parent, JsonObject jsonObject)
        {
            // Parameters are gathered into a dictionary keyed by ac-name. A repeated name keeps
            // the last value, and a parameter without ac-name is keyed by the empty string. When
            // the parent has no ac-parameter descendants, no params entry is added.
            var parameters = parent.SelectNodes(".//ac-parameter");
            if (parameters != null)
            {
                var tempDict = new Dictionary<string, string>();
                foreach (var parameter in parameters)
                {
                    tempDict[parameter.GetAttributeValue("ac-name", string.Empty)] = parameter.InnerText;
                }
                var jsonParam = new JsonObject();
                foreach (var pair in tempDict)
                {
                    jsonParam.Add(pair.Key, pair.Value);
                }
                ((JsonObject)jsonObject["macro"]).Add("params", jsonParam);
            }
            // A new client with an empty cookie container and basic authentication from
            // parser.Service is created per call, so no cookies carry over between
            // table-of-contents nodes.
            var request = new RestRequest(@"rest/tinymce/1/macro/preview", Method.POST);
            var clients = new RestClient(parser.Service.BaseUrl);
            clients.CookieContainer = new CookieContainer();
            clients.Authenticator = new HttpBasicAuthenticator(parser.Service.UserName, parser.Service.Password);
            request.AddHeader("Accept", "text/html, */*");
            // The JSON object is sent as the raw request body with a JSON content type, while the
            // Accept header asks for HTML, which is parsed below.
            request.AddParameter("application/json; charset=utf-8", jsonObject, ParameterType.RequestBody);
            var response = clients.Execute(request);
            var doc = new HtmlDocument();
            doc.LoadHtml(response.Content);
            // Only the first div whose class contains wiki-content is kept; the rest of the
            // returned markup is dropped.
            var node = doc.DocumentNode.SelectSingleNode("//div[contains(@class,'wiki-content')]");
            //Sometimes Anchor link will not work, need to generate using text
            var aNodes = node?.SelectNodes(".//a");
            if (aNodes != null)
            {
                foreach (var aNode in aNodes)
                {
                    var aText = aNode.InnerText;
                    // A missing href defaults to "#", so such links are treated as in-page and get
                    // a fragment built from their text, e.g. "Getting Started" becomes
                    // "#getting-started".
                    if (aNode.GetAttributeValue("href", "#").StartsWith("#"))
                    {
                        var anchorLink = GenerateSharePointAnchorLink(aText);
                        aNode.SetAttributeValue("href", anchorLink);
                    }
                }
            }
            return node;
        }

        private static string ToHtmlText(string text)
        {
            // Entities are decoded before encoding so already-encoded text is not encoded twice:
            // "a &amp; b" becomes "a & b" and then "a &amp; b" again.
            return HttpUtility.HtmlEncode(HtmlEntity.DeEntitize(text));
        }

        /// <summary>
        /// Builds a fragment starting with '#'. Four common entities are decoded first, then each
        /// listed character becomes '-', and the result is lower-cased and trimmed of '-'. Runs of
        /// '-' then collapse to one, and '$' and ',' are percent-encoded. Example: "My Section@2,
        /// $5" becomes "my-section-2,-$5" and then "#my-section-2%2C-%245". Empty text yields "#".
        /// </summary>
        private static string GenerateSharePointAnchorLink(string text)
        {
            var anchorLink = new StringBuilder("#");
            char lastChar = '\0';
            char[] unsupported = { ' ', '@', '#', '%', '^', '<', '>', '?', '/', '`', '~', '&' };
            var slug = new string(text.Replace("&nbsp;", " ")
                .Replace("&amp;", "&")
                .Replace("&lt;", "<")
                .Replace("&gt;", ">")
                .Select(x => unsupported.Contains(x) ? '-' : x).ToArray()).ToLowerInvariant().Trim('-');
            for (int i = 0; i < slug.Length; i++)
            {
                var curChr = slug[i];
                // lastChar holds the previous slug character, so "a--b" (from "a  b") emits a
                // single dash. Only dashes collapse; other repeated characters are kept.
                if (curChr == lastChar && curChr == '-') continue;
                switch (curChr)
                {
                    case '$':
                        anchorLink.Append("%24");
                        break;
                    case ',':
                        anchorLink.Append("%2C");
                        break;
                    default:
                        anchorLink.Append(curChr);
                        break;
                }
                lastChar = curChr;
            }
            return anchorLink.ToString();
        }

        /// <summary>
        /// Parse panel macro.
        /// </summary>
        /// <param name="parser">Parser instance.</param>
        /// <returns>For chaining purpose.</returns>
        public static LegacyConfluenceParser ParsePanelMacro(this LegacyConfluenceParser parser)
        {
            var panelNodes = parser.Document.DocumentNode.SelectNodes(XPathConstants.GetXPath("panel"));
            if (panelNodes == null || panelNodes.Count == 0) return parser;

            // Each panel becomes a div.panel with a prepended div.panelHeader, and its rich-text
            // body becomes div.panelContent. Each recognised parameter is turned into inline CSS
            // and then removed from the panel.
            foreach (var panelNode in panelNodes)
            {
                var bgColor = panelNode.SelectSingleNode(XPathConstants.GetXPathForParameter("bgColor"));
                var titleBGColor = panelNode.SelectSingleNode(XPathConstants.GetXPathForParameter("titleBGColor"));
                var title = panelNode.SelectSingleNode(XPathConstants.GetXPathForParameter("title"));
                var borderStyle = panelNode.SelectSingleNode(XPathConstants.GetXPathForParameter("borderStyle"));
                var borderColor = panelNode.SelectSingleNode(XPathConstants.GetXPathForParameter("borderColor"));
                var borderWidth = panelNode.SelectSingleNode(XPathConstants.GetXPathForParameter("borderWidth"));
                var titleColor = panelNode.SelectSingleNode(XPathConstants.GetXPathForParameter("titleColor"));

                panelNode.Name = "div";
                panelNode.AddClass("panel");

                var panelHeader = parser.Document.CreateElement("div");
                panelHeader.AddClass("panelHeader");

                var panelNodeStyleBuilder = new StringBuilder();
                // The header always gets centred text and line height, and the content always gets
                // padding, even when no parameter is set. The panel's own style attribute may end
                // up empty.
                var panelHeaderStyleBuilder = new StringBuilder("text-align: center;line-height: 2;");
                var panelContentStyleBuilder = new StringBuilder("padding: 10px 12px;");

                if (bgColor != null)
                {
                    // Background colour goes on both the panel and its content area. Example:
                    // bgColor #eee and borderWidth 2 give the panel "background-color:
                    // #eee;border-width: 2px;".
                    panelNodeStyleBuilder.AppendFormat("background-color: {0};", bgColor.InnerText);
                    panelContentStyleBuilder.AppendFormat("background-color: {0};", bgColor.InnerText);
                    panelNode.RemoveChild(bgColor);
                }
                if (titleBGColor != null)
                {
                    panelHeaderStyleBuilder.AppendFormat("background-color: {0};", titleBGColor.InnerText);
                    panelNode.RemoveChild(titleBGColor);
                }
                if (title != null)
                {
                    // The title is decoded and re-encoded so it shows as bold text. A panel
                    // without a title still gets an empty header.
                    var titleNode = parser.Document.CreateElement("b");
                    titleNode.InnerHtml = ToHtmlText(title.InnerHtml);
                    panelHeader.AppendChild(titleNode);
                    panelNode.RemoveChild(title);
                }
                if (borderStyle != null)
                {
                    panelNodeStyleBuilder.AppendFormat("border-style: {0};", borderStyle.InnerText);
                    // Border settings are mirrored on the header's bottom edge, so the title strip
                    // is divided from the content by a line of the same style.
                    panelHeaderStyleBuilder.AppendFormat("border-bottom-style: {0};", borderStyle?.InnerText);
                    panelNode.RemoveChild(borderStyle);
                }
                if (borderColor != null)
                {
                    panelNodeStyleBuilder.AppendFormat("border-color: {0};", borderColor.InnerText);
                    panelHeaderStyleBuilder.AppendFormat("border-bottom-color: {0};", borderColor.InnerText);
                    panelNode.RemoveChild(borderColor);
                }
                if (borderWidth != null)
                {
                    // A px suffix is appended, so a value of 2 becomes 2px, while a value already
                    // carrying a unit would get px added after it.
                    panelNodeStyleBuilder.AppendFormat("border-width: {0}px;", borderWidth.InnerText);
                    panelHeaderStyleBuilder.AppendFormat("border-bottom-width: {0}px;", borderWidth.InnerText);
                    panelNode.RemoveChild(borderWidth);
                }
                if (titleColor != null)
                {
                    panelHeaderStyleBuilder.AppendFormat("color: {0};", titleColor.InnerText);
                    panelNode.RemoveChild(titleColor);
                }
                panelHeader.SetAttributeValue("style", panelHeaderStyleBuilder.ToString());
                // Prepending puts the header before all remaining children, including the
                // rich-text body.
                panelNode.PrependChild(panelHeader);

                // Adjust content
                var panelContent = panelNode.SelectSingleNode(".//ac-rich-text-body");
                // The first rich-text body found under the panel gets the padding and background
                // collected in panelContentStyleBuilder.
                if (panelContent != null)
                {
                    panelContent.Name = "div";
                    panelContent.AddClass("panelContent");
                    panelContent.SetAttributeValue("style", panelContentStyleBuilder.ToString());
                }

                panelNode.SetAttributeValue("style", panelNodeStyleBuilder.ToString());

            }
            return parser;
        }

        /// <summary>
        /// Parse section macro.
        /// </summary>
        /// <param name="parser">Parser instance.</param>
        /// <returns>For chaining purpose.</returns>
        public static LegacyConfluenceParser ParseSectionMacro(this LegacyConfluenceParser parser)
        {
            var sectionNodes = parser.Document.DocumentNode.SelectNodes(XPathConstants.GetXPath("section"));
            if (sectionNodes == null || sectionNodes.Count == 0) return parser;

            foreach (var sectionNode in sectionNodes)
            {
                // Each section becomes a div.wiki-content whose rich-text body is rebuilt as a
                // single full-width table row; a section without a body is only renamed.
                sectionNode.Name = "div";
                sectionNode.AddClass("wiki-content");

                var content = sectionNode.SelectSingleNode(".//ac-rich-text-body");
                if (content != null)
                {
                    var border = sectionNode.SelectSingleNode(XPathConstants.GetXPathForParameter("border"));
                    if (border != null)
                    {
                        // Only the text "true", in any letter case, adds the border class. The
                        // border parameter is removed either way.
                        if (border?.InnerText.Equals("true", StringComparison.OrdinalIgnoreCase) == true)
                        {
                            content.AddClass("sectionMacroWithBorder");
                        }
                        sectionNode.RemoveChild(border);
                    }

                    // The body's markup is copied as a string into a tr, so its children are
                    // re-created as new nodes. Columns inside end up as td cells of that row once
                    // ParseColumnMacro has converted them.
                    var docHtml = content.InnerHtml;
                    var table = parser.Document.CreateElement("table");
                    table.SetAttributeValue("border", "0");
                    table.SetAttributeValue("cellpadding", "5");
                    table.SetAttributeValue("cellspacing", "0");
                    table.SetAttributeValue("width", "100%");

                    var tbody = parser.Document.CreateElement("tbody");
                    var tr = parser.Document.CreateElement("tr");
                    tr.InnerHtml = docHtml;
                    tbody.AppendChild(tr);
                    // Clearing the children drops the original body and any parameters still left
                    // before the table is inserted.
                    sectionNode.ChildNodes.Clear();
                    sectionNode.AppendChild(table);
                    table.AppendChild(tbody);
                }
            }
            return parser;
        }

        /// <summary>
        /// Parse column macro.
        /// </summary>
        /// <param name="parser">Parser instance.</param>
        /// <returns>For chaining purpose.</returns>
        public static LegacyConfluenceParser ParseColumnMacro(this LegacyConfluenceParser parser)
        {
            var columnNodes = parser.Document.DocumentNode.SelectNodes(XPathConstants.GetXPath("column"));
            if (columnNodes == null || columnNodes.Count == 0) return parser;

            foreach (var columnNode in columnNodes)
            {
                // Columns become top-aligned table cells, fitting the tr that ParseSectionMacro
                // builds around them.
                columnNode.Name = "td";
                columnNode.SetAttributeValue("valign", "top");
                var widthNode = columnNode.SelectSingleNode(XPathConstants.GetXPathForParameter("width"));
                if (widthNode != null)
                {
                    // The width parameter text is copied verbatim into the width attribute, e.g.
                    // "30%" stays "30%".
                    columnNode.SetAttributeValue("width", widthNode.InnerText);
                    columnNode.RemoveChild(widthNode);
                }
                var contentNode = columnNode.SelectSingleNode(".//ac-rich-text-body");
                if (contentNode != null)
                {
                    // The rich-text wrapper is dropped, and its children are appended directly to
                    // the cell after any remaining children.
                    columnNode.RemoveChild(contentNode);
                    columnNode.AppendChildren(contentNode.ChildNodes);
                }
            }
            return parser;
        }

        public static LegacyConfluenceParser ParseLogzengeMacro(this LegacyConfluenceParser parser)
        {
            // Each lozenge is rebuilt as a wrapper div holding a coloured left part (icon,
            // optional arrow) and a right part (title link, optional body).
            var columnNodes = parser.Document.DocumentNode.SelectNodes(XPathConstants.GetXPath("lozenge"));
            if (columnNodes == null || columnNodes.Count == 0) return parser;

            // The flag is set only when at least one lozenge was found; it is never reset here.
            parser.HasLozengeMacro = true;
            foreach (var columnNode in columnNodes)
            {
                string href = columnNode.SelectSingleNode(XPathConstants.GetXPathForParameter("link"))?.InnerHtml;
                // Links starting with http are kept as they are. Otherwise a single part names a
                // page in the current space and SPACE:Page names another space. "Install Guide"
                // gives {#SITE:URL}/{#SpaceName}/WikiPage/Install+Guide.aspx, and "DOC:Install
                // Guide" gives {#SITE:URL}/DOC/WikiPage/Install+Guide.aspx. More than one colon
                // leaves the link unchanged.
                if (!string.IsNullOrEmpty(href) && !href.StartsWith("http"))
                {
                    var splitHref = href.Split(new[] { ':' });
                    if (splitHref.Length == 1)
                    {
                        href = "{#SITE:URL}/{#SpaceName}/WikiPage/" + HttpUtility.UrlEncode(splitHref[0]) + ".aspx";
                    }
                    else if (splitHref.Length == 2)
                    {
                        href = "{#SITE:URL}/" + splitHref[0] + "/WikiPage/" + HttpUtility.UrlEncode(splitHref[1]) + ".aspx";
                    }
                }

                string icon = columnNode.SelectSingleNode(XPathConstants.GetXPathForParameter("icon"))?.InnerHtml;
                // An icon in !...! form names an attachment. "!logo.png!" points at the current
                // page's attachments, and "!Home^logo.png!" at those of page Home in the current
                // space. Other values, or more than one '^', are used as they stand.
                if (!string.IsNullOrEmpty(icon) && icon.StartsWith("!") && icon.EndsWith("!"))
                {
                    var splitIcon = icon.Trim('!').Split('^');
                    if (splitIcon.Length == 1)
                    {
                        icon = "{#SITE:URL}/{#SpaceName}/Wiki Pages Attachments/{#PageTitle}/" + splitIcon[0];
                    }
                    else if (splitIcon.Length == 2)
                    {
                        icon = "{#SITE:URL}/{#SpaceName}/Wiki Pages Attachments/" + splitIcon[0] + "/" + splitIcon[1];
                    }
                }

                var title = columnNode.SelectSingleNode(XPathConstants.GetXPathForParameter("title"))?.InnerHtml;
                // The colour defaults to silver and is used as a CSS class name. The arrow
                // defaults to blue only when a link is present, so a lozenge with neither link nor
                // arrow gets no arrow part.
                var color = columnNode.SelectSingleNode(XPathConstants.GetXPathForParameter("color"))?.InnerHtml ?? "silver";
                var arrow = columnNode.SelectSingleNode(XPathConstants.GetXPathForParameter("arrow"))?.InnerHtml;
                if (string.IsNullOrEmpty(arrow) && !string.IsNullOrEmpty(href))
                    arrow = "blue";
                var width = columnNode.SelectSingleNode(XPathConstants.GetXPathForParameter("width"))?.InnerHtml;

                var body = columnNode.SelectSingleNode(".//ac-rich-text-body");

                //Build html
                var content = parser.Document.CreateElement("div");
                content.SetAttributeValue("class", "lozenge-wrap clickable conf-macro output-block");
                content.SetAttributeValue("href", href);
                // A width, when given, is copied verbatim into an inline width style on the
                // wrapper.
                if (!string.IsNullOrEmpty(width))
                {
                    content.SetAttributeValue("style", "width:" + width);
                }

                var leftDiv = parser.Document.CreateElement("div");
                leftDiv.SetAttributeValue("class", "lozenge-left " + color);
                content.AppendChild(leftDiv);

                // A present icon is wrapped in a link to the same href and placed inside the
                // coloured left part.
                if (!string.IsNullOrEmpty(icon))
                {
                    var iconDiv = parser.Document.CreateElement("div");
                    iconDiv.SetAttributeValue("class", "lozenge-icon");
                    leftDiv.AppendChild(iconDiv);

                    var iconHerf = parser.Document.CreateElement("a");
                    iconHerf.SetAttributeValue("href", href);
                    iconHerf.SetAttributeValue("title", "View " + title);
                    iconHerf.SetAttributeValue("class", "external-link");
                    iconHerf.SetAttributeValue("rel", "nofollow");
                    iconDiv.AppendChild(iconHerf);

                    var imageWrap = parser.Document.CreateElement("span");
                    imageWrap.SetAttributeValue("class", "image-wrap");
                    iconHerf.AppendChild(imageWrap);

                    var image = parser.Document.CreateElement("img");
                    image.SetAttributeValue("src", icon);
                    image.SetAttributeValue("alt", "View " + title);
                    image.SetAttributeValue("style", "border: 0px solid black");
                    imageWrap.AppendChild(image);
                }

                if (!string.IsNullOrEmpty(arrow))
                {
                    var arrowDiv = parser.Document.CreateElement("div");
                    arrowDiv.SetAttributeValue("class", "lozenge-left arrow " + color);
                    content.AppendChild(arrowDiv);

                    var arrowSpan = parser.Document.CreateElement("span");
                    arrowSpan.SetAttributeValue("class", "aui-icon aui-icon-small aui-iconfont-devtools-arrow-right " + arrow);
                    arrowDiv.AppendChild(arrowSpan);
                }

                var bodyDiv = parser.Document.CreateElement("div");
                bodyDiv.SetAttributeValue("class", "lozenge-right body");
                bodyDiv.SetAttributeValue("style", "width:auto");
                content.AppendChild(bodyDiv);

                var titleDiv = parser.Document.CreateElement("div");
                titleDiv.SetAttributeValue("class", "lozenge-heading");
                bodyDiv.AppendChild(titleDiv);

                var titleHref = parser.Document.CreateElement("a");
                titleHref.SetAttributeValue("href", href);
                titleHref.SetAttributeValue("title", "View " + title);
                titleHref.SetAttributeValue("class", "external-link");
                titleHref.SetAttributeValue("rel", "nofollow");
                // The heading link shows the title as encoded text; "View " plus the title also
                // fills its title attribute.
                titleHref.InnerHtml = ToHtmlText(title);
                titleDiv.AppendChild(titleHref);

                // The original rich-text body node is re-parented under the right part instead of
                // being copied.
                if (body != null)
                {
                    body.Name = "div";
                    body.SetAttributeValue("class", "lozenge-body");
                    bodyDiv.AppendChild(body);
                }

                // The macro node itself becomes a div.wiki-content, and its children are replaced
                // by the new structure.
                columnNode.Name = "div";
                columnNode.SetAttributeValue("class", "wiki-content");
                columnNode.ChildNodes.Clear();
                columnNode.AppendChild(content);
            }

            return parser;
        }

        /// <summary>
        /// Parse raw url which are available in ac:tag.
        /// </summary>
        /// <param name="parser">Parser instance.</param>
        /// <returns>For chaining purpose.</returns>
        public static LegacyConfluenceParser ParseRawConfluenceUrl(this LegacyConfluenceParser parser)
        {
            // Every link or table carrying an href is rewritten, including ones produced by
            // earlier steps. Those that already start with {#SITE:URL} or "#" and contain no
            // /display/ pass through unchanged.
            const string xpath = "//a[@href] | //table[@href]";
            var links = parser.Document.DocumentNode.SelectNodes(xpath);
            if (links == null || links.Count == 0) return parser;

            foreach (var link in links)
            {
                var url = link.GetAttributeValue("href", "#");
                // Root-relative paths get the site token, and display paths map to wiki page URLs:
                // "/display/DOC/Install+Guide" becomes
                // "{#SITE:URL}/DOC/WikiPage/Install+Guide.aspx". The lazy group stops at the first
                // slash after /display/, so everything after it, further slashes included, becomes
                // the page part.
                if (url.StartsWith("/"))
                {
                    url = "{#SITE:URL}" + url;
                }
                if (url.Contains("/display/"))
                {
                    url = Regex.Replace(url, @"/display/(.*?)/(.*)", "/$1/WikiPage/$2.aspx");
                }
                link.SetAttributeValue("href", url);
            }

            return parser;
        }

        public static LegacyConfluenceParser AddChildPageLinks(this LegacyConfluenceParser parser)
        {
            // Child pages come from parser.Service for the current page id; with none, nothing is
            // appended.
            var childern = parser.Service.GetChildren(parser.Page.id);
            if (childern == null || childern.Length == 0) return parser;

            var div = parser.Document.CreateElement("div");
            var header = parser.Document.CreateElement("h2");
            // With two children the header reads "Child Pages(2)". Each child gets a list item
            // linking to its URL-encoded title in its own space, with the title HTML-encoded as
            // text.
            header.InnerHtml = string.Format("Child Pages({0})", childern.Length);
            div.AppendChild(header);
            var ul = parser.Document.CreateElement("ul");
            div.AppendChild(ul);

            foreach (var page in childern)
            {
                var li = parser.Document.CreateElement("li");
                ul.AppendChild(li);
                var link = parser.Document.CreateElement("a");
                var url = "{#SITE:URL}/" + page.space + "/WikiPage/" + HttpUtility.UrlEncode(page.title) + ".aspx";
                link.SetAttributeValue("href", url);
                link.InnerHtml = HttpUtility.HtmlEncode(page.title);
                li.AppendChild(link);
            }
            // The list is appended to the document root, so when this runs after AddAttachmentLink
            // it follows the attachments header.
            parser.Document.DocumentNode.AppendChild(div);

            return parser;
        }

        /// <summary>
        /// Parse anchor macro.
        /// </summary>
        /// <param name="parser">Parser instance.</param>
        /// <returns>For chaining purpose.</returns>
        public static LegacyConfluenceParser ParseAnchorMacro(this LegacyConfluenceParser parser)
        {
            var anchors = parser.Document.DocumentNode.SelectNodes(XPathConstants.GetXPath("anchor"));
            if (anchors == null || anchors.Count == 0) return parser;

            foreach (var anchorNode in anchors)
            {
                // The name is the first child's markup with spaces removed; a macro with no
                // children yields a null name.
                var anchorName = anchorNode.FirstChild?.InnerHtml.Replace(" ", "");
                anchorNode.Name = "span";
                anchorNode.Attributes.RemoveAll();
                anchorNode.SetAttributeValue("class", "confluence-anchor-link");
                // Leading and trailing '#' are trimmed, so "#My Anchor" gives the id "MyAnchor".
                // All original attributes and children are removed, leaving an empty span that
                // only marks the position.
                anchorNode.SetAttributeValue("id", anchorName?.Trim(new[] { '#' }));
                anchorNode.ChildNodes.Clear();
            }

            return parser;
        }
    }
}

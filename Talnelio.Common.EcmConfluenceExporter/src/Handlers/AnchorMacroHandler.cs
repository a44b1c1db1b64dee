/*
 * Converts Confluence anchor macros and anchor links in the item's HTML into plain HTML: each
 * anchor macro becomes a paragraph holding a span whose id is built from the page title and anchor
 * name, and each anchor link becomes an <a> whose href points at that same id form. ProcessContent
 * reads the space key, runs both conversions in order, then hands over to the base handler. Anchor
 * links to another page need Service for the page lookup and base URL. A failure in either
 * conversion is logged and ends that conversion only.
 */
using System;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;
using Talnelio.Common.EcmConfluenceExporter.ParserVersionHandler;
using HtmlAgilityPack;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public class AnchorMacroHandler : HandlerBase
    {
        /// <summary>
        /// Space key of the current item, set at the start of ProcessContent and used when building
        /// links to pages other than the current one.
        /// </summary>
        private string _spacekey;
        private string _itemType;
        private const string LogName = "Anchor Macro Handler";
        /// <summary>
        /// Must be assigned before ProcessContent when links target other pages; FixAnchorText uses
        /// it for the page lookup and BaseUrl.
        /// </summary>
        public ConfluenceService Service { get; set; }

        public override void ProcessContent()
        {
            _spacekey = Item.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty).ToString();
            _itemType = Item.GetPropertyValue(ConfluenceProperties.ItemTypeProperty).ToString();


            // Anchors are converted before base.ProcessContent runs, so later handling sees plain
            // spans and links rather than macros.
            SetAnchorMacroToHtml();

            base.ProcessContent();
        }

        private void SetAnchorMacroToHtml()
        {
            try
            {
                var anchorMacroXpath = string.Format("//{0}[@{1}=\"anchor\"]", "ac-macro", ConfluenceFormat.AC_NAME);
                var anchorStructuredMacroXpath = string.Format("//{0}[@{1}=\"anchor\"]", "ac-structured-macro", ConfluenceFormat.AC_NAME);
                // The ac-macro form takes precedence; ac-structured-macro nodes are only searched
                // when no ac-macro match exists.
                var anchorMacroNodes = Document.DocumentNode.SelectNodes(anchorMacroXpath) ?? Document.DocumentNode.SelectNodes(anchorStructuredMacroXpath);

                if (anchorMacroNodes != null)
                {
                    var index = 0;
                    // Each pass replaces one node and then queries again, so the node list changes
                    // on every pass; the count taken here caps the loop at Count + 1 passes, which
                    // stops it when FixAnchorMacro returns null and the same node keeps matching.
                    var maxLength = anchorMacroNodes.Count;

                    while (anchorMacroNodes != null)
                    {
                        if (index > maxLength)
                        {
                            break;
                        }

                        // The first remaining match is fetched fresh because the previous
                        // ReplaceChild changed the document.
                        var anchorMacroNode = Document.DocumentNode.SelectSingleNode(anchorMacroXpath) ?? Document.DocumentNode.SelectSingleNode(anchorStructuredMacroXpath);
                        var newNode = FixAnchorMacro(anchorMacroNode);

                        if (newNode != null)
                        {
                            anchorMacroNode.ParentNode.ReplaceChild(newNode, anchorMacroNode);
                        }

                        anchorMacroNodes = Document.DocumentNode.SelectNodes(anchorMacroXpath) ?? Document.DocumentNode.SelectNodes(anchorStructuredMacroXpath);
                        index++;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Critical, LogName, "Failed to set anchor macro to html", ex);
            }

            try
            {
                var anchorLinkXpath = string.Format("//{0}/@{1}", "ac-link", "ac-anchor");
                // FixAnchorText reads the ac-anchor attribute, ri-page children and body children
                // from each match, so each match is used as the ac-link element itself.
                var anchorLinkNodes = Document.DocumentNode.SelectNodes(anchorLinkXpath);

                if (anchorLinkNodes != null)
                {
                    var index = 0;
                    var maxLength = anchorLinkNodes.Count;

                    while (anchorLinkNodes != null)
                    {
                        if (index > maxLength)
                        {
                            break;
                        }

                        var anchorLinkNode = Document.DocumentNode.SelectSingleNode(anchorLinkXpath);
                        var newNode = FixAnchorText(anchorLinkNode);
                        // FixCData returns at once on null, so it can run before the null check
                        // below.
                        FixCData(newNode);

                        if (newNode != null)
                        {
                            anchorLinkNode.ParentNode.ReplaceChild(newNode, anchorLinkNode);
                        }

                        anchorLinkNodes = Document.DocumentNode.SelectNodes(anchorLinkXpath);
                        index++;
                    }
                }
            }

            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Critical, LogName, "Failed to set anchor link macro to html", ex);
            }
        }

        private HtmlNode FixAnchorMacro(HtmlNode anchorMacroNode)
        {
            var name = anchorMacroNode.InnerText;
            // Title form shared with the link hrefs: "My Page " becomes "my+page".
            var title = ItemExtension.Title(Item).ToLower().Trim().Replace(' ', '+');

            HtmlNode newHtmlNode = null;

            try
            {
                newHtmlNode = HtmlNode.CreateNode("<p></p>");
                // With title "My Page" and macro text "Intro" the span id is "my+page-Intro"; the
                // text is decoded first so an already encoded value is not encoded twice.
                newHtmlNode.InnerHtml = string.Format("<span class=\"confluence-anchor-link\" id=\"{0}-{1}\"></span>",
                    HttpUtility.HtmlAttributeEncode(title), HttpUtility.HtmlAttributeEncode(HttpUtility.HtmlDecode(name)));
            }

            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Critical, LogName, "Failed to convert anchor macro to html", ex);
            }

            return newHtmlNode;
        }

        private HtmlNode FixAnchorText(HtmlNode anchorMacroNode)
        {
            HtmlNode newHtmlNode = null;

            try
            {
                var currentPage = false;
                string targetPageTitle;

                // A ri-page child with a title means the link targets another page; without one
                // the link targets the current item.
                var targetPageNode = anchorMacroNode.ChildNodes.Where(x => x.Name == "ri-page" && x.Attributes["ri-content-title"] != null).
                        FirstOrDefault();

                if (targetPageNode != null)
                {
                    targetPageTitle = HttpUtility.HtmlDecode(targetPageNode.Attributes["ri-content-title"].Value);
                }

                else
                {
                    targetPageTitle = ItemExtension.Title(Item);
                    currentPage = true;
                }

                var name = string.Empty;

                var anchorLinkBodyNodes = anchorMacroNode.ChildNodes.Where(x => x.Name == "ac-link-body" || x.Name == "ac-plain-text-body");

                if (anchorLinkBodyNodes.Any())
                {
                    // The first link body or plain-text body becomes the link text; it stays empty
                    // when neither child exists.
                    name = anchorLinkBodyNodes.FirstOrDefault().InnerHtml;
                }

                var anchor = anchorMacroNode.Attributes["ac-anchor"]?.Value;

                newHtmlNode = HtmlNode.CreateNode("<a>");
                newHtmlNode.Attributes.Add("title","anchor_link_node");

                if (currentPage)
                {
                    // For anchor "Intro" on page "My Page" the href is "#my+page-Intro", matching
                    // the span id made by FixAnchorMacro.
                    newHtmlNode.Attributes.Add("href", string.Format("#{0}-{1}", targetPageTitle.ToLower().Trim().Replace(' ', '+'), anchor));

                    if (!string.IsNullOrEmpty(name))
                    {
                        newHtmlNode.InnerHtml = name;
                    }

                    else
                    {
                        newHtmlNode.InnerHtml = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(anchor));
                    }
                }

                else
                {

                    var pageLink = string.Empty;

                    // When the lookup returns null, a /display/ URL built from the space key and
                    // raw title is used instead of a pageId URL.
                    var remotePage = Service.GetPageBySpacekeyAndPageTitle(_spacekey, targetPageTitle);

                    if (remotePage != null)
                    {
                        pageLink = string.Format("{0}/pages/viewpage.action?pageId={1}", Service.BaseUrl, remotePage.id);
                    }
                    else
                    {
                        pageLink = Service.BaseUrl + "/display/" + _spacekey + "/" + targetPageTitle;
                    }

                    newHtmlNode.Attributes.Add("href", string.Format("{0}#{1}-{2}", pageLink, targetPageTitle.ToLower().Trim().Replace(' ', '+'), anchor));
                    // Without a link body the text shows the target and anchor, such as "Other
                    // Page#Intro".
                    newHtmlNode.InnerHtml = string.IsNullOrEmpty(name) ? HttpUtility.HtmlEncode(targetPageTitle + "#" + HttpUtility.HtmlDecode(anchor)) : name;
                }
            }

            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Critical, LogName, "Failed to convert anchor link macro to html", ex);
            }

            return newHtmlNode;
        }

        private void FixCData(HtmlNode node)
        {
            if (node == null)
            {
                return;
            }
            // Strips CDATA wrappers and keeps their content, so "<![CDATA[Go]]>" becomes "Go"; a
            // section whose content holds "]" does not match and stays as it is.
            node.InnerHtml = Regex.Replace(node.InnerHtml, @"<!\[CDATA\[([^\]]*)]]>", "$1");
        }
    }
}

/*
 * Replaces favpages macro elements, in both ac-macro and ac-structured-macro form, with an HTML
 * table listing the user's favourite pages fetched through ConfluenceService, then runs the base
 * processing. The table is built when the first match is processed, and that same node object is
 * passed to ReplaceChild for every later match of either form. Building it asks the service for
 * the favourites list and then for each page and its space, so the number of service calls grows
 * with the number of favourites.
 */
using System;
using System.Linq;
using HtmlAgilityPack;
using System.Text;
using Talnelio.Common.EcmConfluenceExporter.APIService;


namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public class FavoritePageHandler : HandlerBase
    {
        private const string LogName = "Favorite Page Handler";
        public ConfluenceService Service { get; set; }

        public FavoritePageHandler(ConfluenceService service)
        {
            Service = service;
        }

        public override void ProcessContent()
        {
            ProcessMyFavouritePagesMacroToHtml();
            base.ProcessContent();
        }

        private void ProcessMyFavouritePagesMacroToHtml()
        {
            try
            {
                // The ac-macro form is searched first, then the ac-structured-macro form; no
                // server-version flag is consulted.
                var confluenceAc_macroXpath = string.Format("//{0}[@{1}=\"favpages\"]", "ac-macro", "ac-name");
                var confluenceAc_structured_macroXpath = string.Format("//{0}[@{1}=\"favpages\"]", "ac-structured-macro", "ac-name");
                HtmlNode result = null;

                var nodes = Document.DocumentNode.SelectNodes(confluenceAc_macroXpath);
                if (nodes != null)
                {
                    foreach (var node in nodes)
                    {
                        // The ?? operator calls the builder only while result is still null, so
                        // later matches reuse the node built for an earlier one.
                        result = result ?? FixFavouritePagesMacro(node);
                        node.ParentNode.ReplaceChild(result, node);
                    }
                }

                nodes = Document.DocumentNode.SelectNodes(confluenceAc_structured_macroXpath);
                if (nodes != null)
                {
                    foreach (var node in nodes)
                    {
                        result = result ?? FixFavouritePagesMacro(node);
                        node.ParentNode.ReplaceChild(result, node);
                    }
                }
            }
            catch (Exception ex)
            {
                // An error on any node stops the replacement of the remaining nodes.
                Log.WriteLine(LogLevel.Warning, LogName, "Failed to process Favorite Page Handler to html", ex);
            }
        }
        private HtmlNode FixFavouritePagesMacro(HtmlNode node)
        {
            try
            {
                var searchResults = Service.GetMyFavoritePages();
                //Build Favourite page list
                var sb = new StringBuilder("<div><h2>Favourite Pages</h2>");
                sb.Append("<table style='border:none;'><tbody><tr style='border:none;'><td style='border:none;' colspan='2'> Displaying pages recently added to your favourites list.</td></tr>");
                foreach (var pageItem in searchResults)
                {
                    // There are two service calls per favourite: one for the page, to learn its
                    // space, and one for the space, to get the key and name for the row.
                    var page = Service.GetPage(pageItem.id);
                    var space = Service.GetSpace(page.space);
                    // The space name is inserted without HTML encoding, so markup characters in
                    // it become part of the generated HTML.
                    sb.Append("<tr style='border:none;'><td style='border:none;'>" + LinkMacroHandler.CreatePageLinkMacro(pageItem.title, space.key) + " (" + space.name + ")</td><td style='border:none;'></td></tr>");
                }
                sb.Append("</tbody></table></div>");

                // CreateNode parses the markup into a single node, the outer div.
                return HtmlNode.CreateNode(sb.ToString());
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, LogName, "Failed to handle the Favourite Page Macro", ex);
            }
            // On failure, null is returned and result stays null, so the next match calls the
            // service again.
            return null;
        }

    }
}

/*
 * Finds widget macros in the page's HTML document and replaces each one in place with a div
 * showing the widget URL. It is a link only for http or https URLs and plain text otherwise. The
 * constructor flag chooses which macro tag is searched. Macros with no URL node or an empty URL
 * are left alone and logged as warnings. Base processing runs after the replacement.
 */
using System;
using System.Web;
using HtmlAgilityPack;
using Talnelio.Common.EcmConfluenceExporter.ParserVersionHandler;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    /// <summary>
    /// Replaces widget macros with a link to the widget's URL
    /// </summary>
    public class WidgetMacroHandler : HandlerBase
    {
        private readonly bool _serverVersion53OrAbove;

        public WidgetMacroHandler(bool serverVersion51OrAbove)
        {
            _serverVersion53OrAbove = serverVersion51OrAbove;
        }

        private const string LogName = "Widget Macro Handler"; 

        public override void ProcessContent()
        {
            RenderLoremIpsumMacroUsingPreview();
            base.ProcessContent();
        }

        private void RenderLoremIpsumMacroUsingPreview()
        {
            // The flag chooses between the structured macro tag and the older macro tag; only one
            // form is searched per run.
            var addXpath = XPathConstants.GetXPath(_serverVersion53OrAbove? ConfluenceConstants.AcStructuredMacroTag : ConfluenceConstants.AcMacroTag, "widget");
            // The page title is read before the try block and is used only in log messages.
            var title = Item.GetPropertyValue(ConfluenceProperties.TitleProperty).ToString();
            try
            {
                var parNodes = Document.DocumentNode.SelectNodes(addXpath);
                if (parNodes == null) return;
                foreach (var p in parNodes)
                {
                    // The inner catch rethrows, so the first failing macro stops the loop; the
                    // outer catch logs it and the remaining macros stay unchanged.
                    try
                    {
                        var macroName = string.Empty;
                        HtmlNode n;
                        var userHtmlNodes = p.SelectSingleNode(".//ri-url");
                        if (userHtmlNodes != null)
                        {
                            macroName = userHtmlNodes.GetAttributeValue(ConfluenceConstants.RiValue, macroName);
                            if (!string.IsNullOrEmpty(macroName))
                            {
                                // The raw value is de-entitized once, then encoded separately for
                                // the link text and for the href attribute.
                                var url = HtmlEntity.DeEntitize(macroName);
                                var urlText = HttpUtility.HtmlEncode(url);
                                n = HtmlNode.CreateNode(IsWebUrl(url)
                                    ? "<div>Widget Url: <a href=\"" + HttpUtility.HtmlAttributeEncode(url) + "\">" + urlText + "</a></div>"
                                    : "<div>Widget Url: " + urlText + "</div>");
                                // Replacing the macro node with its own parent keeps the new div
                                // in the same position.
                                p.ParentNode.ReplaceChild(n, p);
                            }
                            else
                            {
                                Log.WriteLine(LogLevel.Warning, LogName,"PageTitle: '{0}' Couldnot process widget macro, Url value is null or empty", title);    
                            }
                        }
                        else
                        {
                            Log.WriteLine(LogLevel.Warning, LogName, "PageTitle: '{0}' Couldnot process widget macro, Url Node not found", title);    
                        }
                    }
                    catch(Exception ex)
                    {
                        throw ex;
                    }
                }
            }
            catch(Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, LogName, "Diagnostic: PageTitle: '{0}' Error occured while trying to process Contributers Macro", title, ex);
            }
        }

        /// <summary>
        /// Leading and trailing spaces are trimmed first; relative paths and any scheme other than
        /// http or https return false.
        /// </summary>
        private static bool IsWebUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri)
                   && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
        

    }
}

/*
 * Replaces each draw.io macro in a page's storage markup with an img tag pointing at the diagram's
 * file in the page's attachment folder. It fetches the rendered page through Service and takes its
 * img tags marked with data-macro-name "drawio". The i-th rendered image is paired with the i-th
 * macro node, so both must appear in the same order. The new img keeps the file name from the
 * rendered src. Width and height are copied when present and not "0".
 */
using System;
using System.Collections.Generic;
using System.IO;
using HtmlAgilityPack;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.ParserVersionHandler;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public class DrawIOMacroHandler : HandlerBase
    {
        private const string LogName = "Draw IO Macro Handler";

        /// <summary>
        /// Used for BaseUrl and for fetching the rendered page; it must be set before
        /// ProcessContent runs on a page with drawio macros.
        /// </summary>
        public ConfluenceService Service { get; set; }

        public List<string> ChartImages = new List<string>();

        public string uniquepageId = string.Empty;

      
        public override void ProcessContent()
        {
            uniquepageId = Item.GetPropertyValue(ConfluenceProperties.IdProperty).ToString();
            var version = Item.GetPropertyValue(ConfluenceProperties.VersionProperty).ToString();
            SetDrawIOMacroToHtml(version);
            base.ProcessContent();
        }

     
        private void SetDrawIOMacroToHtml(string version)
        {
            try
            {
                var xpchart = string.Format("//{0}[@{1}=\"drawio\"]",
                    "ac-structured-macro", "ac-name");

                var diCnodes = Document.DocumentNode.SelectNodes(xpchart);
                if (null != diCnodes)
                {
                    // Fetched only when the page has at least one drawio macro.
                    var htmlSourcePage = Service.GetPageSource(uniquepageId);

                    var sourcePageDoc = new HtmlDocument();

                    sourcePageDoc.LoadHtml(htmlSourcePage);

                    var dinodes =
                        sourcePageDoc.DocumentNode.SelectNodes("//img[@data-macro-name=\"drawio\"]");

                    int chartCounter = 0;
                    // Runs once per rendered image and indexes the macro list with the same
                    // counter.
                    foreach (var chartMacroNode in dinodes)
                    {
                        var macroNode = diCnodes[chartCounter];

                        macroNode.RemoveAllChildren();

                        var imageNode = FixDrawIOMacroAndReturnImageNode(dinodes[chartCounter],version);

                        macroNode.AppendChild(imageNode);

                        chartCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed to set Draw IO  macro to html", ex);
            }
        }

        private HtmlNode FixDrawIOMacroAndReturnImageNode(HtmlNode node,string version)
        {
            // Made before the try so that a failing node still yields an img, then without src.
            var imageNode = HtmlNode.CreateNode("<img />");
            try
            {
             // A missing src attribute throws here and ends in the catch below.
             var source     = node.Attributes["src"].Value.ToString();

                // A src without an http or https scheme is taken as server-relative and prefixed
                // with BaseUrl.
                if (!IsUrlValid(source) )
                {
                    source = Service.BaseUrl + node.Attributes["src"].Value.ToString();
                }
                
                // "&amp;" is unescaped before the URI is parsed so the URI holds the real query.
                var uri        = new Uri(source.Replace("&amp;", "&")); // Remove amp; text if present  
                var width      = node.Attributes["width"]?.Value.ToString();
                var height     = node.Attributes["height"]?.Value.ToString();
                // Only the last path segment is kept, and LocalPath excludes the query, so a src
                // ending in "/diagram.png?version=3" gives "diagram.png".
                var fileName   = Path.GetFileName(uri.LocalPath);
                // The title gets the same file-name cleanup as the page's attachment folder. The
                // path lacks the "/display" segment that chart images use.
                var finalPath  = $"{Service.BaseUrl}/{Item.Spacekey()}/Wiki Pages Attachments/{ConfluenceUtils.GetValidSPSFileName(Item.Title())}/{fileName}";

                imageNode.SetAttributeValue("src", finalPath);

                // A missing width or height, or one of "0", is left off the new img.
                if (width != "0" && width!=null)
                {
                    imageNode.SetAttributeValue("width", width);
                }
                if (height != "0" && height != null)
                {
                    imageNode.SetAttributeValue("height", height);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed to create node for images on Draw IO macro Handler", ex);
            }

            return imageNode;
        }

        public bool IsUrlValid(string source)
        {
            if (string.IsNullOrWhiteSpace(source))
                return false;
            var sourceLower = source.ToLower();
            return sourceLower.StartsWith("http://") || sourceLower.StartsWith("https://");
        }
    }
}

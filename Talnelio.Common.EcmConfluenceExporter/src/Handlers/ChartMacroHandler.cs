/*
 * Replaces Lucidchart macros in a page's storage markup with plain img tags that point at an
 * exported PNG in the page's attachment folder, and turns relative anchor hrefs into absolute
 * ones. ProcessContent reads the page title, id and version from Item, runs the macro replacement,
 * then the link fix, and then hands on to the base handler. The replacement fetches the rendered
 * page through Service and pairs each rendered chart image with a macro node by position. It
 * builds the new img from that image's src, its size and the chart id, and gathers the trimmed
 * source URLs in ChartImages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using System.Web;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.ParserVersionHandler;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public class ChartMacroHandler : HandlerBase
    {
        private const string LogName = "Chart Macro Handler";

        /// <summary>
        /// Supplies BaseUrl and the rendered page source; it must be set before ProcessContent runs
        /// on a page that has chart macros.
        /// </summary>
        public ConfluenceService Service { get; set; }

        /// <summary>
        /// Collects chart image URLs, each cut at "&amp;baseName" or "&amp;version"; nothing in
        /// this class clears it, so it keeps growing across pages.
        /// </summary>
        public List<string> ChartImages = new List<string>();
        
        /// <summary>
        /// Page id from the last ProcessContent call; it is null when the item has no id property,
        /// because of the null-conditional read.
        /// </summary>
        public string uniquepageId = string.Empty;

        private string _pageTitle;

        public override void ProcessContent()
        {

            _pageTitle = Item.Title();

            uniquepageId = Item.GetPropertyValue(ConfluenceProperties.IdProperty)?.ToString();

            var version = Item.GetPropertyValue(ConfluenceProperties.VersionProperty).ToString();

            // Macro replacement runs first, and the img src values it writes are absolute; the
            // link pass that follows only rewrites a elements.
            SetChartPictureMacroToHtml(version);

            FixRelativeLinksOnContent();

            base.ProcessContent();
        }

        private void FixRelativeLinksOnContent()
        {
            try
            {
                // Matches anchors with a non-empty href that is not http(s), an in-page fragment
                // or mailto; the starts-with "http" test covers both http and https.
                var attributesToSearch = "//a[@href != '' and not(starts-with(@href, 'http')) and not(starts-with(@href, '#')) and not(starts-with(@href, 'mailto'))]";

                var items = Document.DocumentNode.SelectNodes(attributesToSearch);

                if (null != items)
                {
                    foreach (var item in items)
                    {
                        var relativeUrl = item.Attributes["href"].Value;

                        item.Attributes["href"].Value = ConfluenceUtils.GetAbsoluteUrlFromRelativeUrl(relativeUrl);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so processing of the page continues, and
                // links rewritten before the failure stay rewritten.
                Log.WriteLine(LogLevel.Error, LogName, @"Error occured while fixing relative urls on page '" + _pageTitle + "'", ex);
            }
        }

        private void SetChartPictureMacroToHtml(string version)
        {
            try
            {
                // Each XPath matches both macro element forms, ac-structured-macro and ac-macro,
                // by their ac-name attribute.
                var xpchart = string.Format("//{0}[@{1}=\"lucidchart\"]|//{2}[@{1}=\"lucidchart\"]",
                    "ac-structured-macro", "ac-name", "ac-macro");

                var xpchartonprem = string.Format("//{0}[@{1}=\"lucidchart-onprem\"]|//{2}[@{1}=\"lucidchart-onprem\"]",
                "ac-structured-macro", "ac-name", "ac-macro");

                // The on-prem name is searched only when no cloud-named macro exists, so a page
                // mixing both names gets only its cloud macros replaced.
                var macroNodes = Document.DocumentNode.SelectNodes(xpchart) ?? Document.DocumentNode.SelectNodes(xpchartonprem);

                if (null != macroNodes)
                {
                    // The storage markup holds no image URL, so the rendered page is fetched once
                    // and its img tags with a matching data-macro-name supply src, height and
                    // width.
                    var htmlSourcePage = Service.GetPageSource(uniquepageId);

                    var sourcePageDoc = new HtmlDocument();

                    sourcePageDoc.LoadHtml(htmlSourcePage);

                    var lcnodes = sourcePageDoc.DocumentNode.SelectNodes("//img[@data-macro-name=\"lucidchart\"]");
   
                    if (lcnodes == null)
                    {
                        lcnodes = sourcePageDoc.DocumentNode.SelectNodes("//img[@data-macro-name=\"lucidchart-onprem\"]");
                    }

                    // The i-th rendered image goes into the i-th macro node, which relies on both
                    // lists having the same document order; the number of rendered images sets the
                    // loop count.
                    int chartCounter = 0;
                    foreach (var chartMacroNode in lcnodes)
                    {
                        var macroNode = macroNodes[chartCounter];

                        macroNode.RemoveAllChildren();

                        var imageNode = FixChartMacroAndReturnImageNode(lcnodes[chartCounter], version);

                        macroNode.AppendChild(imageNode);

                        chartCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, @"Failed to set Lucid Chart macro to html on page '" + _pageTitle + "'", ex);
            }
        }

        private HtmlNode FixChartMacroAndReturnImageNode(HtmlNode chartDetails, string version)
        {
            // Created before the try so that on any failure an img is still returned, possibly
            // without src, into a macro node already emptied.
            var imageNode = HtmlNode.CreateNode("<img />");
            
            try
            {
                var chartimgsrc = chartDetails.GetAttributeValue("src", "");
                // A src without a scheme is taken as server-relative and prefixed with BaseUrl.
                if (!chartimgsrc.Contains("https://") && !chartimgsrc.Contains("http://"))
                {
                    chartimgsrc = Service.BaseUrl + chartimgsrc;
                }
                var chartheight = chartDetails.GetAttributeValue("height", "");
                var chartwidth  = chartDetails.GetAttributeValue("width", "");

                // The rendered HTML can carry "&amp;" between query parameters. Without this
                // replacement the query parser would read keys such as "amp;lcId".
                var imgUrl = chartimgsrc.Replace("&amp;", "&"); // Remove amp; text if present  
                var imgUri = new Uri(imgUrl);

                // lcId names the chart; without it attachmentId is used, and if both are missing
                // the name becomes "lucid__" plus the version.
                var chartid = HttpUtility.ParseQueryString(imgUri.Query).Get("lcId");

                if (chartid == null)
                {
                    chartid = HttpUtility.ParseQueryString(imgUri.Query).Get("attachmentId");
                }

                // Example: lcId "abc" and version "7" give "lucid_abc_7", so each page version
                // gets its own PNG name.
                var chartpngid = "lucid_" + chartid + "_" + version;

                if (!ChartImages.Contains(imgUrl))
                {
                    // Cut at the first "&baseName", or failing that the first "&version":
                    // "...?lcId=abc&baseName=x&version=2" is stored as "...?lcId=abc"; a URL with
                    // neither is stored whole.
                    var ind = imgUrl.ToString().IndexOf("&baseName");
                    if (ind == -1)
                        ind = imgUrl.ToString().IndexOf("&version");

                    if (ind >= 0)
                    {
                        imgUrl = imgUrl.ToString().Substring(0, ind);
                    }

                    ChartImages.Add(imgUrl);
                }
                string name = ConfluenceUtils.GetValidSPSFileName(Item.Title());
                // Points into the space's "Wiki Pages Attachments" folder under the cleaned page
                // title, with "/display/" before the space key.
                imageNode.SetAttributeValue("src", Service.BaseUrl + "/display/" + Item.Spacekey() + "/Wiki Pages Attachments/" + name + "/" + chartpngid + ".png");
                if (chartheight != "")
                {
                    imageNode.SetAttributeValue("height", chartheight);
                }
                if (chartwidth != "")
                {
                    imageNode.SetAttributeValue("width", chartwidth);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, @"Failed to create node for images on Lucid Chart macro Handler on Node: '" + chartDetails.OuterHtml + "' of page '" + _pageTitle + "'", ex);
            }

            return imageNode;
        }
    }
}

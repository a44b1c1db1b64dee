/*
 * Turns each html macro into real markup. The plain-text body is run through
 * RegexPatterns.CDataRegex if it starts with a CDATA opener, HTML-decoded, and parsed into a
 * single p that replaces the macro's children. A macro without a body ends up holding an empty p.
 */
using System;
using System.Linq;
using System.Web;
using HtmlAgilityPack;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    /// <summary>
    /// Handles the html macro
    /// </summary>
    public class HtmlMacroHandler : HandlerBase
    {
        private const string LogName = @"HtmlMacroHandler";

        public override void ProcessContent()
        {
            try
            {
                var htmlNodes = Document.DocumentNode.SelectNodes(XPathConstants.GetXPath(@"html"));

                foreach (var node in htmlNodes ?? Enumerable.Empty<HtmlNode>())
                {
                    var htmlText = node.SelectSingleNode(string.Format(@"{0}", @"ac-plain-text-body"))?.InnerHtml ?? string.Empty;
                    if (htmlText.StartsWith(@"<![CDATA["))
                    {
                        htmlText = RegexPatterns.CDataRegex.Replace(htmlText, @"$1");
                    }
                    node.RemoveAllChildren();
                    var pNode = HtmlNode.CreateNode(@"<p />");

                    // Decoding undoes the &lt; and &gt; escaping that ContentFormatHandler applied
                    // inside CDATA, so the text parses as elements rather than literal text.
                    pNode.InnerHtml = HttpUtility.HtmlDecode(htmlText);

                    node.AppendChild(pNode);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed to handle html macro.\r\n{0}", ex);
            }

            base.ProcessContent();
        }
    }
}

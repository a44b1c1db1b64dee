/*
 * Turns each html-include macro into a div that holds one link for every http or https URL found
 * in the macro's markup, each passed through ConfluenceUtils.ConvertConfluenceLinkToWikiLink.
 * Errors are logged, and base.ProcessContent still runs afterwards.
 */
using System;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Talnelio.Common.EcmConfluenceExporter.Handlers;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public class HtmlIncludeMacroHandler : HandlerBase
    {
        private const string LogName = "HtmlIncludeMacroHandler";

        public override void ProcessContent()
        {
            var xpath = XPathConstants.GetXPath("html-include");
            try
            {
                var nodes = Document.DocumentNode.SelectNodes(xpath);

                foreach (var node in nodes.EmptyIfNull())
                {
                    node.Name = "div";
                    var links = Regex.Matches(node.InnerHtml, "http(s)?://[^\"<]*");
                    node.RemoveAllChildren();
                    foreach (Match link in links)
                    {
                        var convertedLink = ConfluenceUtils.ConvertConfluenceLinkToWikiLink(link.Value);
                        // The converted URL is used both as the href and as the visible text.
                        var anchorNode = HtmlNode.CreateNode($"<a href=\"{convertedLink}\">{convertedLink}</a>");
                        node.AppendChild(anchorNode);
                    }
                }
            }
            catch (Exception exception)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed to handle html-include macro.\r\n{0}", exception);
            }
            base.ProcessContent();
        }
    }
}

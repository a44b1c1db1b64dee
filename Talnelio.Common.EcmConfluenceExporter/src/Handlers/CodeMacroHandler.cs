/*
 * Rewrites each code macro in the shared document into plain HTML. The macro element becomes a
 * div, and its plain-text body becomes a pre block with word wrapping. If that body starts with a
 * CDATA opener, its text is run through RegexPatterns.CDataRegex. The whole loop sits in one try,
 * so an exception stops the remaining code nodes and is logged, and the successor handler still
 * runs.
 */
using System;
using System.Linq;
using HtmlAgilityPack;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    /// <summary>
    /// Handles the Code macro
    /// </summary>
    public class CodeMacroHandler : HandlerBase
    {
        private const string LogName = @"CodeMacroHandler";

        public override void ProcessContent()
        {
            try
            {
                // A null result from SelectNodes means there are no code macros; the empty
                // sequence below turns that into a no-op.
                var codeNodes = Document.DocumentNode.SelectNodes(XPathConstants.GetXPath(@"code"));
                foreach (var node in codeNodes ?? Enumerable.Empty<HtmlNode>())
                {
                    node.Name = @"div"; // change the name from `ac:macro` to `div`
                    var childNode = node.SelectSingleNode(string.Format(@"{0}", @"ac-plain-text-body"));
                    if (childNode != null)
                    {
                        childNode.Name = @"pre";
                        childNode.Attributes.Add(@"style", @"word-wrap:break-word;");

                        // The check reads the raw inner HTML, so only bodies that begin exactly
                        // with the CDATA opener are rewritten.
                        if (childNode.InnerHtml.StartsWith(@"<![CDATA["))
                        {
                            childNode.InnerHtml = RegexPatterns.CDataRegex.Replace(childNode.InnerHtml, @"$1");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, "SetCodeBlockMacroToHtml: Error in processing code block macro.\n\r{0}", ex);
            }
            base.ProcessContent();
        }
    }
}

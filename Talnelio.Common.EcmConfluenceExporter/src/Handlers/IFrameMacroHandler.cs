/*
 * Turns iframe macros, and then plain iframe tags, into anchors. The macro pass runs first, then
 * base.ProcessContent, then the plain pass, and each pass has its own catch so a failure in one
 * does not stop the other. For a macro, the first child of the src parameter gives the link: an
 * ri-url element supplies its ri-value attribute, and any other child supplies its inner HTML. A
 * plain iframe keeps its attributes, its src is renamed to href, and its text becomes the URL.
 */
using System;
using HtmlAgilityPack;
using Talnelio.Common.EcmConfluenceExporter.Handlers;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    /// <summary>
    /// Converts an iframe macro, or a iframe tag to an anchor tag
    /// </summary>
    public class IFrameMacroHandler : HandlerBase
    {
        public override void ProcessContent()
        {
            try
            {
                HandleIFrameMacro();
            }
            catch(Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "IFrameMacroHandler", "Failed to handle the iframe macro",ex);
            }
            base.ProcessContent();
            try
            {
                HandlePlainIFrame();
            }
            catch(Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "IFrameMacroHandler", "Failed to handle the plain iframe", ex);
            }
        }

        /// <summary>
        /// Handles plain iframes that look the following:
        /// &lt;iframe class="confluence-embedded-file" src="..." .... &gt;
        /// </summary>
        private void HandlePlainIFrame()
        {
            var xpath = "//iframe";
            var nodes = Document.DocumentNode.SelectNodes(xpath);
            foreach (var node in nodes.EmptyIfNull())
            {                
                UpdatePlainIframeNode(node);
            }
        }

        /// <summary>
        /// Handles iframes that looks the following:
        /// &lt;ac:structured-macro ac:name="iframe" ac:schema-version="1" ac:local-id="..." ac:macro-id="..."&gt;&lt;ac:parameter ac:name=""&gt;&lt;ac:link&gt;&lt;ri:url ri:value="..." /&gt;&lt;/ac:link&gt;&lt;/ac:parameter&gt;&lt;/ac:structured-macro&gt;
        /// </summary>
        private void HandleIFrameMacro()
        {
            var xpath = XPathConstants.GetXPath("iframe");
            var nodes = Document.DocumentNode.SelectNodes(xpath);
            foreach (var node in nodes.EmptyIfNull())
            {
                UpdateIFrameNode(node);
            }
        }

        private void UpdatePlainIframeNode(HtmlNode node)
        {
            if (node == null)
                return;

            // The node becomes an anchor even without a src attribute; it then has no href and
            // keeps its original children.
            node.Name = "a";
            var srcAttr = node.Attributes["src"];
            if (srcAttr != null)
            {
                srcAttr.Name = "href";                
                node.InnerHtml = srcAttr.Value;
            }
        }

        private void UpdateIFrameNode(HtmlNode node)
        {
            if (node == null)
                return;

            // The node is renamed even when it has no src parameter; in that case it keeps its
            // parameter children and gets no href.
            node.Name = "a";

            var paramNode = node.SelectSingleNode("ac-parameter[@ac-name=\"src\"]");
            if (paramNode != null)
            {
                var value = GetLinkFromNode(paramNode.FirstChild);

                // Only href is added; the macro's own attributes stay on the anchor.
                node.Attributes.Add("href", value);
                // Replacing the inner HTML removes the parameter children, leaving the URL as the
                // link text.
                node.InnerHtml = value;
            }
        }

        private string GetLinkFromNode(HtmlNode linkNode)
        {
            if (linkNode == null)
                return string.Empty;
            if (linkNode.Name == "ri-url")
            {
                // An ri-url element without ri-value yields null here.
                return linkNode.Attributes["ri-value"]?.Value;
            }

            return linkNode.InnerHtml;
        }
    }
}

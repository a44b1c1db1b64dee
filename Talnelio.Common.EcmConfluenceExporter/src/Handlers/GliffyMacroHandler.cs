/*
 * Replaces each gliffy structured macro in the page's HTML with an image thumbnail pointing at a
 * PNG attachment named after the diagram. The macro's border and size parameters become the
 * image's ac-border and ac-height, and its parent element is given horizontal scrolling. If the
 * macro carries a ri-page attribute, the attachment is tied to that page title and, when present,
 * its space key. Otherwise the attachment is referenced by file name alone. A failure on one macro
 * is logged, and the remaining macros are still converted.
 */
using System;
using HtmlAgilityPack;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public class GliffyMacroHandler : HandlerBase
    {
        private const string LogName = "Gliffy Macro Handler";

        /// <summary>
        /// The diagrams in Document are replaced before the base processing runs.
        /// </summary>
        public override void ProcessContent()
        {
            HandleGliffyMacro();
            base.ProcessContent();
        }

        private void HandleGliffyMacro()
        {
            var spaceName = Item.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty).ToString();
            var pageTitle = Item.GetPropertyValue(ConfluenceProperties.TitleProperty).ToString();
            try
            {

                // SelectNodes returns null, not an empty collection, when the page has no gliffy
                // macro.
                var diagramNodes = Document.DocumentNode.SelectNodes(".//ac-structured-macro[@ac-name=\"gliffy\"]");

                if (diagramNodes == null)
                {
                    return;
                }
                Log.WriteLine(LogLevel.ERROR, LogName, "Diagnostic: GliffyMacro: Processing gliffy macros for Page: '{0}' of Space: {1}", pageTitle, spaceName);
                foreach (var node in diagramNodes)
                {
                    var diagramName = string.Empty;
                    try
                    {
                        var border = string.Empty;
                        var size = string.Empty;
                        if (node.ParentNode != null)
                        {
                            // Lets a wide diagram image scroll sideways inside its container.
                            node.ParentNode.SetAttributeValue("style","overflow-x:auto;");
                        }
                        var childNode = node.SelectSingleNode(".//ac-parameter[@ac-name=\"border\"]");
                        if (childNode != null)
                        {
                            border = childNode.InnerText;
                        }
                        childNode = node.SelectSingleNode(".//ac-parameter[@ac-name=\"size\"]");
                        if (childNode != null)
                        {
                            size = childNode.InnerText;
                        }
                        childNode = node.SelectSingleNode(".//ac-parameter[@ac-name=\"name\"]");
                        if (childNode != null)
                        {
                            diagramName = childNode.InnerText;
                        }
                        // The thumbnail gets only the attributes whose parameters had text;
                        // missing or empty ones are left off.
                        var imageNode=HtmlNode.CreateNode("<ac-image ac-thumbnail=\"true\" />");
                        if (!string.IsNullOrEmpty(border))
                        {
                            imageNode.SetAttributeValue("ac-border", border);
                        }
                        if (!string.IsNullOrEmpty(size))
                        {
                            imageNode.SetAttributeValue("ac-height", size);
                        }
                        // For example, name flow, ri-page Home and ri-space-key DOC produce
                        // <ri-attachment ri-filename="flow.png"><ri-page ri-content-title="Home"
                        // ri-space-key="DOC" /></ri-attachment>.
                        var pageCheck = node.Attributes["ri-page"];
                        if (pageCheck != null)
                        {
                            var spaceKey = string.Empty;
                            var keyCheck = node.Attributes["ri-space-key"];
                            if (keyCheck != null)
                            {
                                spaceKey = string.Format(" ri-space-key=\"{0}\"", keyCheck.Value);
                            }
                            var riAttach = HtmlNode.CreateNode(string.Format("<ri-attachment ri-filename=\"{0}.png\"><ri-page ri-content-title=\"{1}\"{2} /></ri-attachment>", diagramName, pageCheck.Value, spaceKey));
                            imageNode.AppendChild(riAttach);
                        }
                        else
                        {
                            imageNode.AppendChild(HtmlNode.CreateNode(string.Format("<ri-attachment  ri-filename=\"{0}.png\" />", diagramName)));
                        }
                        // A macro without a parent throws here; the catch below logs it, and the
                        // macro is left unchanged.
                        node.ParentNode.ReplaceChild(imageNode, node);
                    }
                    catch(Exception exception)
                    {
                        Log.WriteLine(LogLevel.ERROR, LogName, "Diagnostic: GliffyMacro: Error processing gliffy named: '{0}' for Page: '{1}' of Space: {2}",diagramName,pageTitle,spaceName, exception);
                    }
                }
            }
            catch(Exception exception)
            {
                Log.WriteLine(LogLevel.ERROR, LogName, "Diagnostic: GliffyMacro: Error processing for Page: '{0}' of Space: {1}",pageTitle,spaceName, exception);
            }
        }
    }
}

/*
 * Replaces each emoticon element in the shared document with an img pointing at an image under the
 * MarkupImages path of the item's space on the Confluence server. Confluence emoticon names are
 * mapped to image file names, and each distinct file name is recorded in MacroImages. Service must
 * be set before ProcessContent runs, because the image URL is built from its base URL and major
 * version.
 */
using System;
using System.Collections.Generic;
using HtmlAgilityPack;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.ParserVersionHandler;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public class EmoticonMacroHandler : HandlerBase
    {
        /// <summary>
        /// Distinct image file names used by the converted emoticons, in first-seen order. Nothing
        /// here clears the list, so it accumulates across calls on the same instance.
        /// </summary>
        public List<string> MacroImages = new List<string>();
        public ConfluenceService Service { get; set; }

        public override void ProcessContent()
        {
            SetEmoticonMacroToHtml();
            base.ProcessContent();
        }

        public void SetEmoticonMacroToHtml()
        {
            var xpath = string.Format(@"//{0}", @"ac-emoticon");

            var nodes = Document.DocumentNode.SelectNodes(xpath);

            if (nodes == null)
                return;

            // Each pass re-queries and converts the first remaining emoticon. The counter caps the
            // work at one pass more than the starting count, so the loop still ends if a
            // replacement does not remove a node. Example: three emoticons take three passes,
            // after which the query returns null and the loop exits.
            int loopCounter = 0;

            var nodeCount = nodes.Count;
            while (nodes != null)
            {
                if (loopCounter > nodeCount)
                {
                    break;
                }
                var node = Document.DocumentNode.SelectSingleNode(xpath);
                var newNode = FixEmoticonMacro(node);

                if (newNode != null)
                    node.ParentNode.ReplaceChild(newNode, node);
                nodes = Document.DocumentNode.SelectNodes(xpath);
                loopCounter++;
            }
        }

        /// <summary>
        /// Always returns an img node, because it is created before the try. A failure such as a
        /// missing ac-name attribute is therefore logged, and the element is still replaced by an
        /// img with no src.
        /// </summary>
        private HtmlNode FixEmoticonMacro(HtmlNode node)
        {
            var prgNode = HtmlNode.CreateNode("<img>");
            try
            {
                string target = @"MarkupImages";

                var templateNode = node.Attributes[@"ac-name"].Value;
                // Names not listed pass through unchanged and are used as the file name. Several
                // names share a file; tick and tip both map to check.
                switch (templateNode)
                {
                    case "tick":
                        templateNode = "check";
                        break;
                    case "plus":
                        templateNode = "add";
                        break;
                    case "thumbs-up":
                        templateNode = "thumbs_up";
                        break;
                    case "thumbs-down":
                        templateNode = "thumbs_down";
                        break;
                    case "red-star":
                        templateNode = "star_red";
                        break;
                    case "info":
                        templateNode = "information";
                        break;
                    case "blue-star":
                        templateNode = "star_blue";
                        break;
                    case "yellow-star":
                        templateNode = "star_yellow";
                        break;
                    case "cheeky":
                        templateNode = "tongue";
                        break;
                    case "light-on":
                        templateNode = "lightbulb_on";
                        break;
                    case "light-off":
                        templateNode = "lightbulb";
                        break;
                    case "green-star":
                        templateNode = "star_green";
                        break;
                    case "wink":
                        templateNode = "wink";
                        break;
                    case "laugh":
                        templateNode = "biggrin";
                        break;
                    case "warning":
                        templateNode = "warning";
                        break;
                    case "minus":
                        templateNode = "forbidden";
                        break;
                    case "question":
                        templateNode = "help_16";
                        break;
                    case "cross":
                        templateNode = "error";
                        break;
                    case "smile":
                        templateNode = "smile";
                        break;
                    case "sad":
                        templateNode = "sad";
                        break;
                    case "tip":
                        templateNode = "check";
                        break;
                    case "note":
                        templateNode = "warning";
                        break;
                }

                if (!MacroImages.Contains(templateNode))
                {
                    MacroImages.Add(templateNode);
                }

                // Major versions of 1000 and above use the /spaces/ path, and lower ones use
                // /display/. For tick below 1000, the src ends in /display/, the space key, then
                // /MarkupImages/check.png.
                if (Service.MajorVersion >= 1000)
                {
                    prgNode.SetAttributeValue("src",
                    Service.BaseUrl + "/spaces/" + Item.Spacekey() + "/" + target + "/" + templateNode + ".png");
                }
                else
                {
                    prgNode.SetAttributeValue("src",
                    Service.BaseUrl + "/display/" + Item.Spacekey() + "/" + target + "/" + templateNode + ".png");
                }



            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "EmoticonMacroHandler", "Failed to handle the LinkMacroHandler Handler", ex);
            }

            return prgNode;
        }
    }
}

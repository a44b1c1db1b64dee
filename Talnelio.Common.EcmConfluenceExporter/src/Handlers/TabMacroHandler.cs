/*
 * Rewrites Confluence tab macros in the page's HTML document so each tab's label stays visible as
 * bold text. Two container/item pairs are handled in turn. When any container is found, the item
 * is flagged as having a tab macro and every matching tab node gets its label and title parameters
 * converted. The base handler's processing always runs afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public class TabMacroHandler: HandlerBase
    {
        public const string LogName = "TabMacroHandler";
        /// <summary>
        /// The finally block makes base.ProcessContent run even if the tab rewriting throws.
        /// </summary>
        public override void ProcessContent()
        {
            try
            {
                ProcessTabMacro("auitabs", "auitabspage");
                ProcessTabMacro("deck", "card");   
            }
            finally
            {
                base.ProcessContent();    
            }
        }

        private void ProcessTabMacro(string container, string item)
        {
            var containerXPath = XPathConstants.GetXPath(container);
            IEnumerable<HtmlNode> nodes = Document.DocumentNode.SelectNodes(containerXPath);
            
            
            // HtmlAgilityPack's SelectNodes returns null when nothing matches, so null is treated
            // as an empty result.
            if((nodes ?? Enumerable.Empty<HtmlNode>()).Count() < 1) 
                return;

            Item.AddPropertyValue(ConfluenceProperties.HasTabMacro, true);

            var itemXpath = XPathConstants.GetXPath(item);
            // Tab nodes are searched across the whole document, not only inside the containers
            // that were found.
            nodes = Document.DocumentNode.SelectNodes(itemXpath);

            foreach (var auitabspageNode in nodes ?? Enumerable.Empty<HtmlNode>())
            {
                UpdateParameters(auitabspageNode);
            }
        }

        private void UpdateParameters(HtmlNode node)
        {
            if (node == null)
                return;

            const string labelParamXPath = "ac-parameter[@ac-name=\"label\"]";
            const string titleParamXPath = "ac-parameter[@ac-name=\"title\"]";

            // These XPaths have no leading ".//", so only direct child parameters are matched, and
            // only the first of each is used.
            var label = ((IEnumerable<HtmlNode>)node.SelectNodes(labelParamXPath) ?? Enumerable.Empty<HtmlNode>()).FirstOrDefault();
            var title = ((IEnumerable<HtmlNode>)node.SelectNodes(titleParamXPath) ?? Enumerable.Empty<HtmlNode>()).FirstOrDefault();

            // With both parameters present, the label becomes bold and the title text moves into
            // its title attribute. With only a title, the title itself becomes bold.
            if (label != null)
            {
                label.Name = "strong";
                if (title != null)
                {
                    label.Attributes.Add("title", title.InnerText);
                    title.Remove();
                }
            }
            else if (title != null)
            {
                title.Name = "strong";
            }


        }
    }
}

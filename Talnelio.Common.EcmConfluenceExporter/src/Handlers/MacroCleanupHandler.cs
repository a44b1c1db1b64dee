/*
 * Cleans up exported page HTML in two phases around the base handler's processing. Before the base
 * call it replaces @self titles on included-page references and drops every node matched by the
 * XPaths configured under RemoveMacros. After it, it turns title parameters into bold text,
 * optionally strips all parameters and CDATA, and wraps tables in responsive divs. Finally it
 * rewrites every ac-prefixed tag into a div with class and id attributes. Each phase has its own
 * catch, so a failure in the first still lets the base call and the second phase run.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text.RegularExpressions;
using HtmlAgilityPack;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public class MacroCleanupHandler : HandlerBase
    {
        private const string LogName = "MacroCleanupHandler";

        public override void ProcessContent()
        {
            try
            {
                var pageTitle = Item.GetPropertyValue(ConfluenceProperties.TitleProperty).ToString();
                FixSelfAttributeValue(pageTitle);

                var xPaths = GenericMacroHandler.GetMacroXPathFromConfig("RemoveMacros");
                foreach (var xPath in xPaths)
                {
                    RemoveNodes(xPath);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Critical, LogName, "Failed to remove listed macros.\n\r{0}", ex.Message);
            }

            // Runs between the two phases, so the base logic sees resolved @self titles and no
            // configured macros, but the ac- tags are still in place.
            base.ProcessContent();

            try
            {
                const string titleXpath = "//ac-parameter[@ac-name=\"title\"]";
                IEnumerable<HtmlNode> titleNodes = Document.DocumentNode.SelectNodes(titleXpath);
                foreach (var titleNode in titleNodes ?? Enumerable.Empty<HtmlNode>())
                {
                    titleNode.Name = "strong";
                }

                bool cleanMacros;
                // A missing or unparsable CleanUpHtml setting leaves this cleanup off.
                if (!bool.TryParse(ConfigurationManager.AppSettings["CleanUpHtml"], out cleanMacros))
                {
                    cleanMacros = false;
                }
                if (cleanMacros)
                {
                    const string xPath = "//ac-parameter";
                    RemoveNodes(xPath);

                    // The CDATA regex works on the serialized HTML, so the document is reparsed to
                    // pick up the change.
                    Document.LoadHtml(RegexPatterns.CDataRegex.Replace(Document.DocumentNode.OuterHtml, string.Empty));
                }

                const string tableXpath = "//table";
                IEnumerable<HtmlNode> tableNodes = Document.DocumentNode.SelectNodes(tableXpath);
                foreach (var tableNode in tableNodes ?? Enumerable.Empty<HtmlNode>())
                {
                    var parent = tableNode.ParentNode ?? Document.DocumentNode;
                    // The exact match on tableWrapper skips tables that are already wrapped, so
                    // running the cleanup again does not nest wrappers.
                    if (parent.Attributes["class"] == null || !parent.Attributes["class"].Value.Equals("tableWrapper"))
                    {
                        var responsiveWrapDiv = HtmlNode.CreateNode("<div class=\"canvasRteResponsiveTable\"/>");
                        var tableWrapper = HtmlNode.CreateNode("<div class=\"tableWrapper\"/>");
                        tableWrapper.AppendChild(tableNode);
                        responsiveWrapDiv.AppendChild(tableWrapper);
                        parent.ReplaceChild(responsiveWrapDiv, tableNode);

                        if (parent.Name.Equals("p"))
                        {
                            // A table may not sit inside a paragraph, so the enclosing p is
                            // removed while its children, including the new wrapper, stay in its
                            // place.
                            parent.ParentNode.RemoveChild(parent, true);
                        }
                    }
                }

                //Catching all ac:.. macros to convert them to divs with class "ac-.." - this will simplify searching for filters, 
                //and removing applications

                var newContent = Regex.Replace(Regex.Replace(Regex.Replace(Regex.Replace(Document.DocumentNode.OuterHtml,
                                                                              "(<\\/?)(ac-[^\\s>]*)", "$1div"),
                                                             ConfluenceFormat.AC_NAME, "class"),
                                               ConfluenceFormat.AC_MACRO_ID, "id"), "<p class=\"auto-cursor-target\"><br></p>",
                                               string.Empty);

                // The nested replaces run innermost first. Opening and closing ac-* tag names
                // become div, so </ac-parameter> becomes </div>. Then AC_NAME attribute names
                // become class and AC_MACRO_ID ones become id, and empty auto-cursor-target
                // paragraphs are dropped before the reparse.
                Document.LoadHtml(newContent);
            }

            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Critical, LogName, "Failed to perform cleanup.\n\r{0}", ex.Message);
            }
        }

        private void RemoveNodes(string xPath)
        {
            // Blank XPaths, such as an empty config entry, are skipped rather than passed to
            // SelectNodes.
            if (string.IsNullOrWhiteSpace(xPath))
            {
                return;
            }
            IEnumerable<HtmlNode> nodes = Document.DocumentNode.SelectNodes(xPath);
            // SelectNodes gives null when nothing matches; each removal has its own catch, so one
            // failure does not stop the rest.
            foreach (var node in nodes ?? Enumerable.Empty<HtmlNode>())
            {
                try
                {
                    node.Remove();
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogName, ex);
                }
            }
        }

        private void FixSelfAttributeValue(string includedPageTitle)
        {
            var nodes = Document.DocumentNode.SelectNodes("//ri-page[@ri-content-title ='@self']");

            if (nodes != null)
            {
                foreach (var node in nodes)
                {
                    node.SetAttributeValue("ri-content-title", includedPageTitle);
                }
            }
        }
    }
}

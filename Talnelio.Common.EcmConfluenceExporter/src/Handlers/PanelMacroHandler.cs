/*
 * Replaces each Confluence panel macro in the item's HTML with a one-cell, full-width table
 * holding the panel's body, title, background and border colours. SetPanelMacroToHtml finds the
 * remaining macros one at a time and swaps each for the node that FixPanelMacro builds from its
 * ac-parameter values and rich-text body. GetParameterFormat supplies the XPath for a named
 * parameter.
 */
using System;
using HtmlAgilityPack;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public class PanelMacroHandler : HandlerBase
    {
        private const string LogName = "Panel Macro Handler";

        /// <summary>
        /// SetPanelMacroToHtml catches and logs its own exceptions, so base.ProcessContent always
        /// runs.
        /// </summary>
        public override void ProcessContent()
        {
            SetPanelMacroToHtml();
            base.ProcessContent();
        }
        private void SetPanelMacroToHtml()
        {
            try
            {
                var firstNodePath = string.Format("//{0}[@{1}=\"panel\"]", "ac-macro", "ac-name");
                var secondNodePath = string.Format("//{0}[@{1}=\"panel\"]", "ac-structured-macro", "ac-name");

                // Plain ac-macro panels are used first; the structured form is considered only
                // when no plain panel remains.
                var sections = Document.DocumentNode.SelectNodes(firstNodePath) ??
                               Document.DocumentNode.SelectNodes(secondNodePath);
                if (sections != null)
                {
                    int i = 0;
                    int max = sections.Count;
                    // Every pass re-queries the document and converts the first remaining panel.
                    // When no replacement is produced, the node stays in place and is found again
                    // on the next pass. In that case only the i > max check, which caps the loop
                    // at Count + 1 passes, ends it.
                    while (sections != null)
                    {
                        if (i > max)
                            break;
                        var sectionNode = Document.DocumentNode.SelectSingleNode(firstNodePath) ??
                                          Document.DocumentNode.SelectSingleNode(secondNodePath);
                        var sectionReplacement = FixPanelMacro(sectionNode);
                        if (sectionReplacement != null)
                        {
                            var ps = sectionNode.ParentNode.ReplaceChild(sectionReplacement, sectionNode);
                        }
                        sections = Document.DocumentNode.SelectNodes(firstNodePath) ??
                                   Document.DocumentNode.SelectNodes(secondNodePath);
                        i++;
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed to set Panel macro to html", e);
            }
        }

        private HtmlNode FixPanelMacro(HtmlNode panelMacroNode)
        {
            string panelContent = null;
            try
            {
                string panelBgColor = null, titleBgColor = null, borderColor = null, panelTitle = null;

                // Parameter values are read as inner HTML and placed unescaped into the markup and
                // style attributes.
                var titleNode = panelMacroNode.SelectSingleNode(GetParameterFormat("title"));
                if (titleNode != null)
                {
                    panelTitle = titleNode.InnerHtml;
                }

                // The colour lookups have their own try, so a failure there is logged and the
                // panel is still built from whatever values were already read.
                try
                {
                    var bgColorNode = panelMacroNode.SelectSingleNode(GetParameterFormat("bgColor"));
                    if (bgColorNode != null)
                    {
                        panelBgColor = bgColorNode.InnerHtml;
                    }
                    var titleBgColorNode = panelMacroNode.SelectSingleNode(GetParameterFormat("titleBGColor"));
                    if (titleBgColorNode != null)
                    {
                        titleBgColor = titleBgColorNode.InnerHtml;
                    }
                    if (panelMacroNode.SelectSingleNode(GetParameterFormat("borderStyle")) != null)
                    {
                        var borderStyle = panelMacroNode.SelectSingleNode(GetParameterFormat("borderStyle")).InnerHtml;
                    }
                    if (panelMacroNode.SelectSingleNode(GetParameterFormat("borderColor")) != null)
                    {
                        borderColor = panelMacroNode.SelectSingleNode(GetParameterFormat("borderColor")).InnerHtml;
                    }
                }
                catch (Exception)
                {
                    Log.WriteLine(LogLevel.Error, LogName, "No styles found for panel with title {0}", panelTitle);
                }

                // Only the first rich-text body found at any depth becomes the cell content,
                // copied as raw HTML.
                var contentNode = panelMacroNode.SelectSingleNode(string.Format(".//{0}", "ac-rich-text-body"));
                string panelHtml = null;
                if (contentNode != null)
                {
                    panelHtml = contentNode.InnerHtml;
                }

                string panelTitleHtml = string.Empty;
                if (!string.IsNullOrEmpty(panelTitle))
                {
                    panelTitleHtml = string.Format("<thead><tr style='border: 1px solid {2};vertical-align:top;text-align:left;'><th style='background-color:{1};font-weight:1000;border:1px solid {2} !important;vertical-align:top;text-align:left;'>{0}</th></tr></thead>", panelTitle, titleBgColor, borderColor);
                }

                // panelTitleHtml is joined into the format string itself, so any brace in the
                // title is read as a format item. Null colours format as empty text, giving for
                // example background-color:;, and a missing body gives an empty cell.
                panelContent = string.Format("<div class='canvasRteResponsiveTable Panel'><div class='tableWrapper'><table style='width:100%'>" + panelTitleHtml + "<tbody><tr style='border:1px solid {2} !important;vertical-align:top;text-align:left;'><td style='background-color:{1}; border:1px solid {2} !important;vertical-align:top;text-align:left;'>{0}</td></tr></tbody></table></div></div>", panelHtml, panelBgColor, borderColor);
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed to convert Panel macro to html", e);
            }
            return HtmlNode.CreateNode(panelContent);
        }

        private string GetParameterFormat(string attributeName)
        {
            // Matches the parameter at any depth below the macro by its ac-name, so "title" gives
            // .//ac-parameter[@ac-name="title"].
            return string.Format(".//ac-parameter[@ac-name=\"{0}\"]", attributeName);
        }
        
    }
}

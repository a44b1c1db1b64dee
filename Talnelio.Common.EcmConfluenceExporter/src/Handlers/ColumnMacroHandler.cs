/*
 * Replaces every column macro with a responsive table wrapper that holds one cell of the macro's
 * body, and copies the macro's parameters onto the table as attributes. A body is copied into the
 * new cell as an HTML string, so nested column macros reappear as new node objects.
 * HandleColumnMacro therefore keeps re-querying and converting until none remain. Failures inside
 * one node are logged there, anything escaping HandleColumnMacro is logged in ProcessContent, and
 * the successor runs either way.
 */
using System;
using System.Linq;
using HtmlAgilityPack;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    /// <summary>
    /// Handles the Column macro
    /// </summary>
    public class ColumnMacroHandler : HandlerBase
    {
        public override void ProcessContent()
        {
            try
            {
                HandleColumnMacro();
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "ColumnMacroHandler", "Failed to handle the tip macro", ex);
            }

            base.ProcessContent();
        }

        private void HandleColumnMacro()
        {
            var columnsXPath = XPathConstants.GetXPath("column");
            var columns = Document.DocumentNode.SelectNodes(columnsXPath) ?? Enumerable.Empty<HtmlNode>();
            // previous holds the nodes seen in the last pass. The loop ends when no column is
            // left, or when a fresh query returns only node objects from that pass, meaning
            // nothing was replaced. Example: an outer column holding one inner column takes two
            // passes, and the third query finds none.
            HtmlNode[] previous;
            do
            {
                previous = columns.ToArray();
                foreach (var node in columns)
                {
                    UpdateColumnNode(node);
                }
                columns = Document.DocumentNode.SelectNodes(columnsXPath) ?? Enumerable.Empty<HtmlNode>();
            } while (columns.Count() > 0 && !columns.All(c => previous.Contains(c)));
        }

        private void UpdateColumnNode(HtmlNode node)
        {
            if (node == null)
                return;

            try
            {
                var tableNode = HtmlNode.CreateNode(@"<div class=""canvasRteResponsiveTable Column""><div class=""tableWrapper""><table width=""100%"" cellpadding=""5"" cellspacing=""0""></table></div></div>");

                var table = tableNode.SelectSingleNode(@"//table");
                var parameters = node.SelectNodes(@"ac-parameter");
                foreach (var p in parameters ?? Enumerable.Empty<HtmlNode>())
                {
                    var name = p.Attributes[@"ac-name"]?.Value;
                    var value = p.InnerHtml;

                    if (!string.IsNullOrEmpty(name) &&
                        !string.IsNullOrEmpty(value))
                    {
                        // Each named, non-empty parameter becomes an attribute; a parameter named
                        // border with text 1 becomes border="1" on the table.
                        table.Attributes.Add(name, value);
                    }
                }

                var imgNode = node.SelectSingleNode(@"ac-plain-text-body|ac-rich-text-body");
                if (imgNode != null)
                {
                    // A body of exactly <p><br></p> counts as empty and leaves the table without
                    // rows; any other body goes into a single row and cell.
                    if (imgNode.InnerHtml.Equals(@"<p><br></p>"))
                    {
                        if (table.Attributes[@"width"] == null)
                        {
                            table.Attributes.Add(@"width", @"0px");
                        }
                    }
                    else
                    {
                        table.InnerHtml = @"<tr><td>" + imgNode.InnerHtml + "</td></tr>";
                    }
                }

                node.ParentNode.ReplaceChild(tableNode, node);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "ColumnMacroHandler", "Failed to handle the ColumnMacro. stacktrace {0} message {1} innerException {2} ", ex.StackTrace, ex.Message, ex.InnerException, ex);
            }
        }
    }
}

/*
 * Rewrites every table in the page with inline styles and wraps each one in two divs.
 * ProcessContent reads the space key and item type from Item. It then runs SetTableWithInLineCSS
 * inside a catch that logs any exception as a warning, and calls base.ProcessContent afterwards.
 * For each table, the pass first sets cell widths from data-layout and the colgroup. It then adds
 * padding, borders and highlight background colors, or, for tables with id layoutTable, tags their
 * cells with that id. Finally it moves the table into div.canvasRteResponsiveTable >
 * div.tableWrapper. Because all tables are collected before the loop, nested tables get their own
 * pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using HtmlAgilityPack;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public class TableFormatHandler : HandlerBase
    {
        private string _spacekey;
        private string _itemType;
        private const string LogName = "Table Format Handler";

        public override void ProcessContent()
        {
            _spacekey = Item.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty).ToString();
            _itemType = Item.GetPropertyValue(ConfluenceProperties.ItemTypeProperty).ToString();
            SetTableFormatWithInlineCss();

            base.ProcessContent();
        }
        
        private void SetTableFormatWithInlineCss()
        {
            try
            {
                SetTableWithInLineCSS();
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warn, LogName, "Failed to set table format with inline css", ex);
            }
        }
        public void SetTableWithInLineCSS()
        {
            var nodes = Document.DocumentNode.SelectNodes("//table");
            if (nodes != null)
            {
                foreach (var node in nodes)
                {
                    int tdwidth = 0;
                    var trodes = node.SelectNodes("./tbody/tr");
                    if (trodes != null)
                    {
                        // Width handling applies only when the table has a data-layout attribute;
                        // 'noinformation' stands for a missing one.
                        var defaultlayout = node.GetAttributeValue("data-layout", "noinformation");
                        if (defaultlayout != "noinformation")
                        {
                            // 'wide' gives a default cell width of 230px, and any other layout
                            // value gives 170px.
                            if (defaultlayout == "wide")
                                tdwidth = 230;
                            else tdwidth = 170;

                            var colcount = 0;
                            List<string> coolumnwidth = new List<string>();

                            var colgrpnode = node.SelectSingleNode("./colgroup");
                            if (colgrpnode != null)
                            {
                                var colnodes = colgrpnode.SelectNodes("./col");
                                if (colnodes != null)
                                {
                                    colcount = colnodes.Count();
                                    foreach (var col in colnodes)
                                    {
                                        // Each col's style is kept as it is, and a col without one
                                        // gets the default, e.g. 'width:170px;'. The list index
                                        // matches the column position.
                                        coolumnwidth.Add(col.GetAttributeValue("style", "width:" + tdwidth.ToString() + "px;"));
                                    }
                                }
                            }

                            Parallel.ForEach(trodes, trnode =>
                            {
                                var tdnodes = trnode.SelectNodes("./td |./th");
                                if (tdnodes != null)
                                {
                                    colcount = coolumnwidth.Count();
                                    // With no colgroup widths, every cell's style is replaced by
                                    // the default width.
                                    if (colcount == 0)
                                    {
                                        foreach (var tcnode in tdnodes)
                                        {
                                            tcnode.SetAttributeValue("style", "width:" + tdwidth.ToString() + "px;");
                                        }
                                    }
                                    else if (tdnodes.Count() <= colcount)
                                    {
                                        // Rows with no more cells than columns append the matching
                                        // col style to each cell's existing style by position;
                                        // with three cols, a two-cell row takes the first two col
                                        // styles. Rows with more cells than columns are left
                                        // unchanged.
                                        int idx = 0;
                                        foreach (var tcnode in tdnodes)
                                        {
                                            tcnode.SetAttributeValue("style", tcnode.GetAttributeValue("style", "") + coolumnwidth.ToArray()[idx]);
                                            idx++;
                                        }
                                    }
                                }
                            });
                        }
                    }

                    // The paths are relative, so they match only rows and cells under this table.
                    var cellNodes = node.SelectNodes(".//th | .//tr | .//td");
                    if (cellNodes != null)
                    {
                        // Every table with rows or cells gets cellpadding, whether or not it is a
                        // layout table.
                        node.Attributes.Add("cellpadding", "7px;");
                        // Tables other than layout tables get collapsed borders and per-cell color
                        // styling; layout tables instead pass their id down to their own rows and
                        // cells.
                        if (!node.GetAttributeValue("id", string.Empty).Equals("layoutTable"))
                        {
                            node.Attributes.Add("style", "BorderColor : solid #ddd; border-collapse : collapse;");
                            foreach (var cellNode in cellNodes)
                            {
                                // A cell is styled only by the pass for its nearest enclosing
                                // table, so nested tables keep their own colors.
                                if (cellNode.Ancestors("table").FirstOrDefault() != node) continue;
                                HtmlAttributeCollection cellAttributes = cellNode.Attributes;
                                // Header cells without a class get a grey background and bold
                                // text. After this their class is gone and a style exists, so none
                                // of the branches below applies to them again.
                                if (cellNode.Name.Equals("th") && !cellAttributes.Contains("class"))
                                {
                                    SetColorStyleAndRemoveClass(cellNode, "F0F0F0");
                                }
                                string colorClass = string.Empty;
                                string data_highlight_color = string.Empty;
                                // The class must equal the highlight name exactly; a cell with
                                // several classes matches none of the highlight branches.
                                foreach (var att in cellAttributes)
                                {
                                    if (att.Name.Equals("class"))
                                        colorClass = att.Value;
                                    if (att.Name.Equals("data-highlight-colour"))
                                        data_highlight_color = att.Value;
                                }

                                // Cells with no attributes, or with the plain confluenceTd class,
                                // get borders without a background.
                                if (!cellNode.HasAttributes || colorClass.Equals("confluenceTd"))
                                {
                                    SetColorStyleAndRemoveClass(cellNode, null);
                                }
                                else if (colorClass.Equals("highlight-red") && data_highlight_color.Equals("red"))
                                {
                                    // A highlight color applies only when the class and
                                    // data-highlight-colour agree; for example, highlight-red with
                                    // red gives #FFE7E7.
                                    SetColorStyleAndRemoveClass(cellNode, "FFE7E7");
                                }
                                else if (colorClass.Equals("highlight-green") && data_highlight_color.Equals("green"))
                                {
                                    SetColorStyleAndRemoveClass(cellNode, "DDFADE");
                                }
                                else if (colorClass.Equals("highlight-blue") && data_highlight_color.Equals("blue"))
                                {
                                    SetColorStyleAndRemoveClass(cellNode, "E0F0FF");
                                }
                                else if (colorClass.Equals("highlight-yellow") && data_highlight_color.Equals("yellow"))
                                {
                                    SetColorStyleAndRemoveClass(cellNode, "FFFFDD");
                                }
                                else if (colorClass.Equals("confluenceTh") || (colorClass.Equals("highlight-grey") && data_highlight_color.Equals("grey")))
                                {
                                    // confluenceTh cells and grey highlights share the header
                                    // grey. Cells that match no branch keep their class and get no
                                    // inline border.
                                    SetColorStyleAndRemoveClass(cellNode, "F0F0F0");
                                }
                            }
                        }
                        else
                        {
                            foreach (var cellNode in cellNodes)
                            {
                                // Tags a row or cell when its XPath extends the table's XPath with
                                // no further /table step. For table /html[1]/body[1]/table[1], the
                                // cell …/table[1]/tbody[1]/tr[1]/td[2] is tagged, while a cell
                                // under …/td[1]/table[1]/… is skipped.
                                if (cellNode.XPath.StartsWith(node.XPath) && !cellNode.XPath.Substring(node.XPath.Length).Contains("/table"))
                                {
                                    cellNode.Attributes.Add("id", "layoutTable");
                                }
                            }
                        }
                    }

                    //OOTB SP 2010 has issues with large tables so new div has been
                    //added 
                    HtmlNode parent = node.ParentNode;
                    // The table itself is moved into the wrapper, so node references taken earlier
                    // stay in the document.
                    var outerTable = node;
                    // The table is detached by ReplaceChild before being appended into tableWrap,
                    // giving parent > div.canvasRteResponsiveTable > div.tableWrapper > table.
                    // Every table is wrapped, including ones with no rows or cells.
                    var tableWrap = Document.CreateElement("div");
                    tableWrap.SetAttributeValue("class", "tableWrapper");
                    var contDiv = Document.CreateElement("div");
                    contDiv.SetAttributeValue("class", "canvasRteResponsiveTable");
                    contDiv.AppendChild(tableWrap);
                    parent.ReplaceChild(contDiv, node);
                    tableWrap.AppendChild(outerTable);
                }
            }
        }

        /// <summary>
        /// Drops class and data-highlight-colour, then appends to the existing style. For a td with
        /// style 'a;' and color FFE7E7, the result is 'a;background-color:#FFE7E7; border: 1px
        /// solid #ddd; vertical-align: top; text-align: left;'. A null or empty color adds no
        /// background, and th cells also get font-weight 1000.
        /// </summary>
        private void SetColorStyleAndRemoveClass(HtmlNode item, string color)
        {
            string tag = item.Name;
            string defaultColorClass = string.Empty;
            string fontWeight= string.Empty;
            if (!string.IsNullOrEmpty(color))
            {
                defaultColorClass = "background-color:#" + color + ";";
            }
            if (tag.Equals("th"))
            {
                fontWeight = "font-weight: 1000;";
            }
            item.Attributes.Remove("class");
            item.Attributes.Remove("data-highlight-colour");
            item.SetAttributeValue("style", item.GetAttributeValue("style", string.Empty) + defaultColorClass + fontWeight + " border: 1px solid #ddd; vertical-align: top; text-align: left;");
        }
    }
}

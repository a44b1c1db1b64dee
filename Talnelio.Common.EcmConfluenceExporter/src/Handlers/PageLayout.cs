/*
 * Converts Confluence page layouts in an HTML document into plain tables, handling two markup
 * forms in turn. In the first, each ac-layout-section gets a TableLayout from
 * CreateTableFromLayoutType by its ac-type, is filled by FillTableWithContent and swapped in,
 * while all sections also collect into one div that replaces the top-level ac-layout element. In
 * the second, a contentLayout div carries its layout as HTML-encoded JSON.
 * GetTableLayoutFromConfluencePageLayout maps that JSON to columns, header and footer,
 * GetTableDocumentFromLayout builds an empty table, and SetContent copies the inner cells into the
 * table and replaces the whole document with it.
 */
using System;
using System.Linq;
using System.Text;
using HtmlAgilityPack;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    using Talnelio.Common.EcmExporter;

    public class PageLayout
    {
        private const string LogName = "PageLayout";
        public void SetContentToTable(HtmlDocument content)
        {
            // 5.3 page
            try
            {
                var Nodes = content.DocumentNode.SelectNodes(".//ac-layout-section");
                if (Nodes != null)
                {

                    // cellCount bounds the loop. A section whose ac-type has no table is never
                    // replaced, so the re-query keeps finding it; the check on i stops the loop
                    // after cellCount + 1 passes, so three sections give at most four passes.
                    int cellCount = Nodes.Count;
                    int i = 0;

                    StringBuilder htmlToInsert = new StringBuilder();

                    // This opening div and the closing one appended after the loop wrap every
                    // section's table; the whole string replaces the ac-layout element at the end.
                    htmlToInsert.Append("<div width=100%>");
                    while (Nodes != null)
                    {
                        if (i > cellCount) break;
                        try
                        {
                            // FirstOrDefault gives the first section still in the document, in
                            // document order, since each section that got a table has been swapped
                            // out by then.
                            var item = Nodes.FirstOrDefault();
                            // Every section appends into one shared builder; each replaced
                            // section takes only the part it appended.
                            int sectionStart = htmlToInsert.Length;
                            htmlToInsert.Append("<table class=\"layoutTable\" width=100%>");
                            if (item != null)
                            {
                                var layoutType = item.Attributes["ac-type"].Value;
                                var table = CreateTableFromLayoutType(layoutType);
                                if (table != null)
                                {
                                    htmlToInsert.Append(FillTableWithContent(item, table));
                                }
                                else
                                {
                                    Log.WriteLine(LogLevel.Error, "Failed to retrieve table layout for node type ", layoutType);
                                }
                                // The table tag is closed even when no layout matched, so the
                                // shared builder keeps an empty table for that section.
                                htmlToInsert.Append("</table>");

                                if (table != null)
                                {
                                    item.ParentNode.ReplaceChild(HtmlNode.CreateNode(htmlToInsert.ToString(sectionStart, htmlToInsert.Length - sectionStart)), item);
                                }

                            }
                            // The sections are queried again because ReplaceChild altered the
                            // tree; once no section is left, SelectNodes returns null and the
                            // while condition ends the loop.
                            Nodes = content.DocumentNode.SelectNodes(".//ac-layout-section");
                            i++;

                        }
                        catch (Exception e)
                        {
                            Log.WriteLine(LogLevel.Error, LogName, "Failed to process the layout section ", e);
                            i++;

                        }

                    }
                    htmlToInsert.Append("</div>");
                    // The path is relative to the document node, so only an ac-layout element at
                    // the top level is found. Any failure in this block goes to the empty catch,
                    // and the section replacements already made stay in place.
                    HtmlNode lay = content.DocumentNode.SelectSingleNode("ac-layout");
                    content.DocumentNode.ReplaceChild(HtmlNode.CreateNode(htmlToInsert.ToString()), lay);


                }
                
                
            }
            catch (Exception)
            {

            }
            

            
            // 5x Page    
            HtmlNode divNode = content.DocumentNode.SelectSingleNode("//div[@class= 'contentLayout']");
            if (divNode != null)
            {

                // The data-atlassian-layout attribute holds HTML-encoded JSON, so it is decoded
                // before Newtonsoft.Json maps it onto ConfluencePageLayout. This branch has no try
                // block, so a missing attribute or malformed JSON throws to the caller.
                ConfluencePageLayout layout = (ConfluencePageLayout)Newtonsoft.Json.JsonConvert.DeserializeObject(System.Web.HttpUtility.HtmlDecode(divNode.Attributes["data-atlassian-layout"].Value), typeof(ConfluencePageLayout));

                //Generate table with header and footer that fits the number of columns in the original confluence page layout
                var tableLayout = GetTableLayoutFromConfluencePageLayout(layout);
                var table = GetTableDocumentFromLayout(tableLayout);

                SetContent(content, table, layout);

            }

        }
        private string FillTableWithContent(HtmlNode content, TableLayout table5X)
        {
            StringBuilder htmlToInsert = new StringBuilder();
            htmlToInsert.Append("<tr>");
            int i = 0;
            // The leading // makes the search start at the document root, not at content, so index
            // i counts ac-layout-cell elements across the whole document in document order.
            var layoutCell = content.SelectNodes("//ac-layout-cell");
            while (layoutCell != null)
            {
                try
                {
                    // The column count, not the cell count, ends the loop. With three columns and
                    // only two cells, ElementAt(2) throws, the catch raises i to 3, and this check
                    // then breaks.
                    if (i >= table5X.Columns.Length) break;
                    var item = layoutCell.ElementAt(i);
                    Column column = table5X.Columns[i];
                    htmlToInsert.Append(string.Format("<td width=\"{0}\">{1}</td>",
                        column.Width, item.InnerHtml));
                    layoutCell = content.SelectNodes("//ac-layout-cell");
                    i++;

                }
                catch (Exception)
                {
                    i++;
                    layoutCell = content.SelectNodes("//ac-layout-cell");


                }
            }
            return htmlToInsert.ToString();
        }

        private TableLayout CreateTableFromLayoutType(string nodeType5x)
        {
            // Header and Footer stay null in these layouts, which suits FillTableWithContent
            // because it reads only Columns; unknown types return null and the caller logs them.
            TableLayout tableLayout = new TableLayout();
            switch (nodeType5x)
            {
                case "single":
                case "fixed-width":
                    Column singleCol = new Column() { Name = "2half", Width = "100%" };

                   
                    tableLayout.Columns = new Column[] { singleCol };
                    return tableLayout;
                
                case "two_equal":
                    Column col = new Column() { Name = "2half", Width = "50%" };
                    tableLayout.Columns = new Column[] { col,col};
                    return tableLayout;
                case "two_left_sidebar":
                    Column col1 = new Column() { Name = "", Width = "30%" };
                    Column col2 = new Column() { Name = "2half", Width = "70%" };
                    tableLayout.Columns = new Column[] { col1,col2 };
                    return tableLayout;
                case "two_right_sidebar":
                    Column col3 = new Column() { Name = "", Width = "30%" };
                    Column col4 = new Column() { Name = "2half", Width = "70%" };
                    // The right sidebar keeps the same 70/30 split as the left one but puts the
                    // wide column first.
                    tableLayout.Columns = new Column[] { col4, col3 };
                    return tableLayout;

                case "three_equal":
                    Column equal = new Column() { Name = "three_equal", Width = "33%" };
                    tableLayout.Columns = new Column[] { equal, equal, equal };
                    return tableLayout;

                case "three_with_sidebars":
                    Column column1 = new Column() { Name = "", Width = "25%" };
                    Column column2 = new Column() { Name = "2half", Width = "50%" };
                    tableLayout.Columns = new Column[] { column1, column2, column1 };
                    return tableLayout;

                default: break;
            }
            return null;
        }
        private void SetContent(HtmlDocument content, HtmlNode table, ConfluencePageLayout confluencePageLayout)
        {
            // The // path spans the whole table document built by GetTableDocumentFromLayout, so
            // the tds come in row order: header cell, column cells, footer cell.
            HtmlNodeCollection tableRows = table.SelectNodes("//td");
            HtmlNodeCollection cellToInsert =
                content.DocumentNode.SelectNodes("/div[@class='contentLayout']//div[@class ='innerCell']");
            int columnIndex = 0;
            try
            {
                bool headerInserted = false;
                // With no inner cells, cellToInsert is null and foreach throws; with more cells
                // than tds, the indexer throws. In both cases the empty catch leaves the document
                // untouched, because it is cleared only after the loop.
                foreach (HtmlNode node in cellToInsert)
                {
                    if (confluencePageLayout.Header && !headerInserted)
                    {
                        tableRows[columnIndex].InnerHtml = node.InnerHtml;
                        columnIndex++;
                        headerInserted = true;
                        continue;
                    }
                    // Example: with a header, a footer and two columns, the tds are header,
                    // column, column, footer. Four inner cells land at indexes 0, 1, 2 and 3. The
                    // third takes the footer branch because columnIndex 2 is no longer below
                    // Columns.Length 2, yet it still fills the second column cell.
                    if (columnIndex < confluencePageLayout.Columns.Length)
                    {
                        tableRows[columnIndex].InnerHtml = node.InnerHtml;
                        columnIndex++;
                       

                    }
                    else if (confluencePageLayout.Footer)
                    {
                        tableRows[columnIndex].InnerHtml = node.InnerHtml;
                        columnIndex++;
                       
                    }

                }
                // The page content becomes the table alone, and the original markup is discarded.
                content.DocumentNode.RemoveAll();
                content.LoadHtml(table.OuterHtml);


            }
            catch (Exception)
            {
                
            }
        }

        private TableLayout GetTableLayoutFromConfluencePageLayout(ConfluencePageLayout confluencePageLayout)
        {
            // Header and Footer are assigned only when the page has both; otherwise they stay
            // null.
            TableLayout tableLayout = new TableLayout();
           
            //if we have header and footer
            if(confluencePageLayout.Header && confluencePageLayout.Footer)
            {
                Header header = new Header(){HasHeader = true, Width = "100%"};
                tableLayout.Header = header;

                // Within the header-and-footer case, the Name picks the widths. Two-column names
                // need exactly two Columns entries, while three-column names are tested only when
                // the count is not two. An unmatched Name leaves Columns null.
                if (confluencePageLayout.Columns.Length == 2)
                {
                    if (confluencePageLayout.Name == "pagelayout-two")
                    {

                        Column nolines = new Column() { Name = "2half", Width = "50%" };

                        tableLayout.Columns = new Column[] { nolines, nolines };
                    }
                    else if (confluencePageLayout.Name == "pagelayout-two-left")
                    {

                        Column col1 = new Column() { Name = "side", Width = "30%" };
                        Column col2 = new Column() { Name = "large", Width = "70%" };

                        tableLayout.Columns = new Column[] { col1, col2 };
                    }
                    else if (confluencePageLayout.Name == "pagelayout-two-right")
                    {

                        Column col2 = new Column() { Name = "large", Width = "70%" };
                        Column col1 = new Column() { Name = "side", Width = "30%" };

                        tableLayout.Columns = new Column[] { col2, col1 };
                    }
                }
                else if (confluencePageLayout.Name == "pagelayout-three")
                {

                    Column nolines = new Column() { Name = "3half", Width = "33%" };

                    tableLayout.Columns = new Column[] { nolines, nolines, nolines };
                }
                else if (confluencePageLayout.Name == "pagelayout-three-sidebars")
                {

                    Column col1 = new Column() { Name = "side", Width = "15%" };
                    Column col2 = new Column() { Name = "large", Width = "60%" };

                    tableLayout.Columns = new Column[] { col1, col2, col1 };
                }
                // The footer width is a fixed 100px, while the header spans 100%.
                Footer footer = new Footer(){HasFooter = true, Width = "100px"};
                tableLayout.Footer = footer;
            }
            else
            {
                if (confluencePageLayout.Columns.Length == 2)
                {
                    if (confluencePageLayout.Name == "pagelayout-two-simple")
                    {

                        Column nolines = new Column() { Name = "2half", Width = "70%" };

                        tableLayout.Columns = new Column[] { nolines, nolines };
                    }
                    else if (confluencePageLayout.Name == "pagelayout-two-simple-right")
                    {

                        Column col2 = new Column() { Name = "large", Width = "70%" };
                        Column col1 = new Column() { Name = "side", Width = "30%" };

                        tableLayout.Columns = new Column[] { col2, col1 };
                    }
                    else if (confluencePageLayout.Name == "pagelayout-two-simple-left")
                    {

                        Column col1 = new Column() { Name = "side", Width = "15%" };
                        Column col2 = new Column() { Name = "large", Width = "60%" };

                        tableLayout.Columns = new Column[] { col1, col2 };
                    }
                }
                else if (confluencePageLayout.Name == "pagelayout-three-simple")
                {

                    Column nolines = new Column() { Name = "3half", Width = "70%" };

                    tableLayout.Columns = new Column[] { nolines, nolines, nolines };
                }
            }
            return tableLayout;
        }

        private HtmlNode GetTableDocumentFromLayout(TableLayout confluencelayout)
        {
            var table = new HtmlDocument();
            table.LoadHtml(@"<table class=""layoutTable"" width=""100%""></table>");
            // Header and Footer are both dereferenced below, so the layout passed in needs both
            // set. GetTableLayoutFromConfluencePageLayout sets both only for pages that have a
            // header and a footer.
            var tablenode = table.DocumentNode.SelectSingleNode("table");
            

            //add header if exists
            if (confluencelayout.Header.HasHeader)
            {
                var tr = table.CreateElement("tr");
                var td = table.CreateElement("td");
                td.Attributes.Add("class", "header");
                // The header cell spans every column, giving colspan 3 for a three-column layout,
                // so it runs across the row below.
                td.Attributes.Add("colspan", confluencelayout.Columns.Length.ToString());
                td.Attributes.Add("width", confluencelayout.Header.Width);
                tr.AppendChild(td);
                tablenode.AppendChild(tr);
            }

            //Add columns
            HtmlNode columnsRow = table.CreateElement("tr");
            foreach (var column in confluencelayout.Columns)
            {
                HtmlNode tdColumn = table.CreateElement("td");
                // Each column cell carries its Name as the class, plus its Width, which gives one
                // row of empty cells for SetContent to fill.
                tdColumn.Attributes.Add("class", column.Name);
                tdColumn.Attributes.Add("width", column.Width);
                columnsRow.AppendChild(tdColumn);

            }
            tablenode.AppendChild(columnsRow);


            //Add footer if exists
            if (confluencelayout.Footer.HasFooter)
            {
                var tr = table.CreateElement("tr");
                var td = table.CreateElement("td");
                td.Attributes.Add("class", "footer");
                td.Attributes.Add("colspan", confluencelayout.Columns.Length.ToString());
                td.Attributes.Add("width", confluencelayout.Footer.Width);
                tr.AppendChild(td);

                tablenode.AppendChild(tr);
            }

            // The document node, not the table element, is returned, so SetContent's //td query
            // and OuterHtml cover the whole small document.
            return table.DocumentNode;
        }
    }
}

/*
 * Writes exporter reports into a Reports folder, opens them, and copies or extends report files.
 * CreateReport builds three file paths that share one timestamp, passes them to
 * ExporterReport.SaveReport and returns the path of the summary page, which ShowReport can then
 * open. ReplaceFile and ModifyXSLFile act only on the file paths the caller gives them.
 * ModifyXSLFile appends extra columns to a table in an XSL file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.UI;
using HtmlAgilityPack;
using Talnelio.Common.EcmExporter.Reports;

namespace Talnelio.Common.EcmExporter.Report
{
    internal class ReportManager
    {
        public string CreateReport(string path, ExporterReport exporterReport)
        {            
            try
            {
                var info = new DirectoryInfo(path);
                // The report name comes from the parent folder of path. A path with no parent
                // throws, and the catch turns that into an empty string.
                var drName = info.Parent.Name;

                
                // If the folder does not exist, the method returns an empty string and creates
                // nothing.
                if (!Directory.Exists(path))
                {
                    return string.Empty;
                }
                // Unless path already ends in "Reports" (in any case), a Reports subfolder is
                // created and used; for example, C:\Out becomes C:\Out\Reports.
                if (!path.EndsWith("Reports", StringComparison.CurrentCultureIgnoreCase))
                {
                    Directory.CreateDirectory(path + @"\Reports");
                    path = path + @"\Reports";
                }

                // The " 1" before the extension in the detail and CSV names is the page number.
                // ExporterReport parses it and increments it when a file passes its size cap. The
                // summary name has no page number.
                var dateTime = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss");
                var fileName = string.Format("Exporter_Report_" + drName + "_{0} 1.html", dateTime);
                var fileNameForSummary = string.Format("Exporter_Report_Summary_" + drName + "_{0}.html", dateTime);
                var fileNameForCSV = string.Format("Exporter_Report_CSV_" + drName + "_{0} 1.csv", dateTime);
                var ecmReportFullPathForHtml = Path.Combine(path, fileName);
                var summaryReportFullPathForHtml = Path.Combine(path, fileNameForSummary);
                var csvReportFullPath = Path.Combine(path, fileNameForCSV);
                exporterReport.SaveReport(ecmReportFullPathForHtml, summaryReportFullPathForHtml, csvReportFullPath);



                // Only the summary path is returned. Any failure returns an empty string instead
                // of throwing.
                return summaryReportFullPathForHtml;

            }
            catch (Exception)
            {
                return string.Empty;
            }
        }


        public void ShowReport(string reportFilename)
        {
            // A null name is ignored, and any error while opening the file is swallowed.
            if (reportFilename == null) return;
            try
            {
                Utils.ExecuteFile(reportFilename, true);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Deletes an existing target and copies source over it. The read-only flag is cleared
        /// first so the delete can succeed, and cleared again so the copy stays writable.
        /// </summary>
        public void ReplaceFile(string source, string target)
        {
            if (File.Exists(target))
            {
                if ((File.GetAttributes(target) & (FileAttributes.ReadOnly)) != 0)
                {
                    // The target takes the source's attributes, minus read-only.
                    File.SetAttributes(target, (File.GetAttributes(source) & ~(FileAttributes.ReadOnly)));
                }
                File.Delete(target);
            }
            File.Copy(source, target);
            if ((File.GetAttributes(target) & (FileAttributes.ReadOnly)) != 0)
            {
                File.SetAttributes(target, (File.GetAttributes(source) & ~(FileAttributes.ReadOnly)));
            }
        }

        /// <summary>
        /// For each value in attributes, appends one header cell and one xsl:value-of cell to the
        /// third table of an XSL file. The file is saved in the encoding it was loaded with. If the
        /// input is empty or the document has an unexpected shape, the file is left untouched.
        /// </summary>
        public void ModifyXSLFile(Dictionary<string, string> attributes, string xslPath)
        {
            if (attributes == null || attributes.Count == 0)
                return;
            var document = new HtmlDocument();
            // Empty elements are written in closed form when the document is saved.
            document.OptionWriteEmptyNodes = true;
            document.Load(xslPath, true);
            var sysEncoding = document.Encoding;

            var tables = document.DocumentNode.SelectNodes("//table");
            if (tables == null || tables.Count != 3)
                return;
            var tableNode = tables[2];

            var tdHeader = "<td nowrap=\"1\" class=\"header\">\r\n {0} </td>\r\n";
            var tdValue = "<td valign=\"top\">\r\n<xsl:value-of select=\"@{0}\"></xsl:value-of>\r\n</td>\r\n";
            var headers = string.Empty;
            var values = string.Empty;
            foreach (var attribute in attributes.Values)
            {
                headers += string.Format(tdHeader, attribute);
                values += string.Format(tdValue, attribute);
            }

            // These child counts include text nodes, so index 1 and index 3 are the second and
            // fourth child nodes. Headers go into child 1; value cells go into child 3 of child 3.
            if (tableNode.ChildNodes.Count != 5)
                return;

            if (tableNode.ChildNodes[3].ChildNodes.Count != 5)
                return;

            //Add headers
            tableNode.ChildNodes[1].InnerHtml =
                tableNode.ChildNodes[1].InnerHtml.Insert(tableNode.ChildNodes[1].InnerHtml.Length, headers);

            //Add values
            tableNode.ChildNodes[3].ChildNodes[3].InnerHtml =
                tableNode.ChildNodes[3].ChildNodes[3].InnerHtml.Insert(
                    tableNode.ChildNodes[3].ChildNodes[3].InnerHtml.Length, values);

            document.Save(xslPath, sysEncoding);
        }

    }
}

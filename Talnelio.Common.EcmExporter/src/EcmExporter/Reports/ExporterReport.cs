/*
 * Collects per-item export results and writes them as paged HTML detail reports, an optional CSV
 * file and a summary page. The constructor reads configuration for CSV output and for extra
 * property columns. AddItemVersion is called once per exported version, possibly from several
 * threads, and merges the versions of one item into a single ReportItem under locks. CloseReport
 * records the end time and the FileStore size. SaveReport then writes detail pages capped at
 * 5242880 bytes (5 × 1024 × 1024), builds per-type counts and writes the summary from them. The
 * Total properties stay zero until SaveReport has run.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Web.UI;
using HtmlAgilityPack;
using Pri.LongPath;
using Directory = Pri.LongPath.Directory;
using FileInfo = Pri.LongPath.FileInfo;
using Path = System.IO.Path;

namespace Talnelio.Common.EcmExporter.Reports
{
    internal class ExporterReport
    {
        /// <summary>
        /// One row of the detail report. All versions of the same item are merged into it and
        /// counted by level.
        /// </summary>
        private class ReportItem
        {
            public string DisplayName;
            public string Path;
            public string Url;
            public string Type;
            public string Id;
            public string Message;
            public int ErrorVersions;
            public int WarningVersions;
            public int InfoVersions;
            public Dictionary<string, object> AdditionalProperties = new Dictionary<string, object>();

        }

        /// <summary>
        /// Per-type totals for the summary table, filled during DataItemDetailsToReport.
        /// </summary>
        private class VersionsCounter
        {
            public string Type;
            public int TotalNumberOfVersion;
            public int MaximumNumberOfVersion;
            public int TotalNumberOfItems;
        }

        /// <summary>
        /// Run-wide counts read through the Total properties. They are filled only while SaveReport
        /// processes the items.
        /// </summary>
        private class TotalCounter
        {
            public int TotalNumberOfVersions;
            public int TotalNumberOfWarnings;
            public int TotalNumberOfErrors;
        }

        public enum ExportErrorLevel
        {
            Information,
            Warning,
            Error
        }

        private readonly string _typePropertyName;

        private readonly TotalCounter _totalCounter = new TotalCounter();

        private readonly Dictionary<string, VersionsCounter> _itemTypes = new Dictionary<string, VersionsCounter>();

        /// <summary>
        /// The key is the parent path, then "|#;", then the item name. Items with the same name in
        /// different folders therefore stay separate.
        /// </summary>
        private readonly Dictionary<string, ReportItem> _items = new Dictionary<string, ReportItem>();

        /// <summary>
        /// File names of every detail page written, in order. The list is passed to the summary.
        /// </summary>
        private readonly List<string> _reportsName = new List<string>();

        private readonly List<ReportItem> _checkedOutItems = new List<ReportItem>();

        /// <summary>
        /// Maps each configured property name to its label. Names are used to read item properties;
        /// labels become CSV headers.
        /// </summary>
        private readonly Dictionary<string, string> _additionalPropertiesAttributeName =
            new Dictionary<string, string>();

        /// <summary>
        /// Counts each distinct warning or error message text across all items.
        /// </summary>
        private readonly Dictionary<string, int> _warningMessage = new Dictionary<string, int>();
        private readonly Dictionary<string, int> _errorMessage = new Dictionary<string, int>();
  
        private DateTime _startTime;
        private DateTime _endTime;
        private string _exportedFileSize;

        private IEcmXmlStoreExporter _exporter;
        private const long MaxFileSize = 5242880;

        private string _reportFileName;
        private string _reportSummaryFileName;
        private string _csvFileName;
        /// <summary>
        /// True only when the SeparateCSVReport app setting parses as true.
        /// </summary>
        private bool _csvReport;

        public ExporterReport(IEcmXmlStoreExporter exporter)
        {
            _exporter = exporter;
            _typePropertyName = exporter.TypePropertyName;
            _startTime = DateTime.Now;

            try
            {
                string csvReport = ConfigurationManager.AppSettings["SeparateCSVReport"];
                _csvReport = false;
                // TryParse leaves the flag false when the setting is missing or cannot be parsed.
                bool.TryParse(csvReport, out _csvReport);
            }
            catch (Exception e)
            {

            }

            var section = ConfigurationManager.GetSection("report") as Config.ReportConfigurationSection;
            if (section != null)
            {
                foreach (Config.ReportPropertiesConfigurationElement additionalProperty in section.AdditionalProperties)
                {
                    // Entries whose Attribute matches a built-in ReportItem field name, and
                    // entries with an empty Name, are skipped. If a Name repeats, the last
                    // Attribute is kept.
                    if (additionalProperty.Attribute != "DisplayName" &&
                        additionalProperty.Attribute != "Path" &&
                        additionalProperty.Attribute != "Id" &&
                        additionalProperty.Attribute != "Url" &&
                        additionalProperty.Attribute != "Type" &&
                        additionalProperty.Attribute != "Message" &&
                        additionalProperty.Attribute != "ErrorVersions" &&
                        additionalProperty.Attribute != "WarningVersions" &&
                        additionalProperty.Attribute != "InfoVersions" &&
                        !string.IsNullOrEmpty(additionalProperty.Name))
                    {
                        _additionalPropertiesAttributeName[additionalProperty.Name] = additionalProperty.Attribute;
                    }
                }
            }
        }

        /// <summary>
        /// Records one exported version of item. The first call for an item creates its ReportItem.
        /// Later calls overwrite its fields with the current values and add one to the counter for
        /// the given level.
        /// </summary>
        public void AddItemVersion(Item item, string message, ExportErrorLevel level)
        {
            var itemKey = string.Empty;
            if (item.Parent != null)
            {
                itemKey = item.Parent.Path + "|#;";
            }
            itemKey += item.Name;

            ReportItem reportItem;
            // Lookup and insert happen under one lock, so two threads cannot create two
            // ReportItems for the same key. A checked-out document is recorded once, when first
            // seen. A failure reading that status is only logged.
            lock (_items)
            {
                if (!_items.TryGetValue(itemKey, out reportItem))
                {
                    reportItem = new ReportItem();
                    _items[itemKey] = reportItem;
                    try
                    {
                        if (item is Document && ((Document) item).IsCheckedOut)
                        {
                            _checkedOutItems.Add(reportItem);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine(LogLevel.Low, this, "Failed to check checkedout status.", e);
                    }

                }
            }
            // Field updates and counters are guarded per item, so different items can be updated
            // in parallel.
            lock (reportItem)
            {
                var type = GetItemType(item);
                reportItem.Type = type;

                if (item.PropertySet.DisplayNameProperty != null)
                {
                    var displayName = item.GetPropertyValue(item.PropertySet.DisplayNameProperty);
                    if (displayName != null)
                    {
                        reportItem.DisplayName = displayName.ToString();
                    }
                    else
                    {
                        reportItem.DisplayName = item.Name;
                    }
                }
                else
                {
                    reportItem.DisplayName = item.Name;
                }

                reportItem.Url = item.SourceItemURL;
                reportItem.Path = item.Path;

                var IdPropertyName = "Id";
                // The Id property name depends on the exporter's name, compared
                // case-insensitively; other exporters use "Id". If no pair is found, Id keeps its
                // earlier value.
                if (_exporter.Name.Equals("LiveLink", StringComparison.OrdinalIgnoreCase))
                {
                    IdPropertyName = "liveLinkId";
                }

                if (_exporter.Name.Equals("Content Server", StringComparison.OrdinalIgnoreCase))
                {
                    IdPropertyName = "itemId";
                }

                var idPair = item.GetPropertyValuePair(IdPropertyName);
                if (idPair != null)
                {
                    reportItem.Id = idPair.Value.ToString();
                }

                foreach (var attributeName in _additionalPropertiesAttributeName.Keys)
                {
                    // A missing value is stored as an empty string. A non-blank value of a
                    // User-type property is replaced by whatever the exporter's GetEntityDetails
                    // returns. Other values are stored as they are.
                    var value = item.GetPropertyValue(attributeName);
                    if (value == null)
                    {
                        reportItem.AdditionalProperties[attributeName] = string.Empty;
                        continue;
                    }

                    var property = item.PropertySet.GetPropertyById(attributeName);
                    if (property != null && !string.IsNullOrEmpty(value.ToString().Trim()) &&
                        property.PropertyType == PropertyType.User)
                    {
                        var entity = _exporter.GetEntityDetails(value.ToString());

                        reportItem.AdditionalProperties[attributeName] = entity;
                    }
                    else
                    {
                        reportItem.AdditionalProperties[attributeName] = value;
                    }
                }

                // Only warnings and errors set Message, so the last such message wins. Information
                // versions keep any earlier message.
                if (level != ExportErrorLevel.Information)
                {
                    reportItem.Message = message;
                }

                switch (level)
                {
                    case ExportErrorLevel.Information:
                        reportItem.InfoVersions++;
                        break;
                    case ExportErrorLevel.Warning:
                        if (!string.IsNullOrEmpty(message))
                        {
                            // A warning or error whose text is "Exported Successfully" (in any
                            // case) returns before counting, although Message is already set. An
                            // empty message counts nothing. Example: two items each reporting a
                            // "Timeout" warning get WarningVersions 1 each, and
                            // _warningMessage["Timeout"] becomes 2.
                            if (string.Compare(message, "Exported Successfully", true) == 0) return;
                            reportItem.WarningVersions++;
                            lock (_warningMessage)
                            {
                                int counter;
                                if (!_warningMessage.TryGetValue(message, out counter))
                                {
                                    counter = 0;
                                }
                                _warningMessage[message] = ++counter;
                            }

                        }
                        break;
                    case ExportErrorLevel.Error:
                        if (!string.IsNullOrEmpty(message))
                        {
                            if (string.Compare(message, "Exported Successfully", true) == 0) return;
                            reportItem.ErrorVersions++;
                            lock (_errorMessage)
                            {
                                int counter;
                                if (!_errorMessage.TryGetValue(message, out counter))
                                {
                                    counter = 0;
                                }
                                _errorMessage[message] = ++counter;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the type label. With no configured type property, or when the item has no value
        /// for it, the label is Folder or Item. An array value is concatenated without separators:
        /// {"Doc","Memo"} gives "DocMemo", and null elements add nothing.
        /// </summary>
        private string GetItemType(Item item)
        {
            var type = "";
            if (string.IsNullOrEmpty(_typePropertyName))
            {
                if (item is Folder) type = "Folder";
                else type = "Item";
            }
            else
            {
                var typeObj = item.GetPropertyValue(_typePropertyName);
                if (typeObj == null)
                {
                    if (item is Folder) type = "Folder";
                    else type = "Item";
                }
                else if (typeObj is Array)
                {
                    foreach (var objType in (Array)typeObj)
                    {
                        type += objType?.ToString();
                    }

                }
                else
                {
                    type = typeObj.ToString();
                }
            }
            return type;
        }

        /// <summary>
        /// Must run before SaveReport, which reads the end time and size set here; otherwise they
        /// keep their defaults. The size is the sum of all files under destFolder\FileStore.
        /// </summary>
        public void CloseReport(string destFolder)
        {
            var fileSize = GetExportSizeByPhysicalPath(destFolder + @"\FileStore");
            _endTime = DateTime.Now;
            _exportedFileSize = ExportedFileSize(fileSize);
        }

        /// <summary>
        /// The order matters. The first detail page is written as an empty skeleton so
        /// DataItemDetailsToReport can load it and append rows. The CSV header is written before
        /// any row. The summary comes last because the per-type table and counters are filled while
        /// the items are written.
        /// </summary>
        public void SaveReport(string exporterReportFullHtmlFileName, string summaryReportFullHtmlFileName, string csvFileName)
        {
            _reportFileName = exporterReportFullHtmlFileName;
            _reportSummaryFileName = summaryReportFullHtmlFileName;
            InitializeExportReportHtml();

            if (_csvReport)
            {
                InitializeCSVReport(csvFileName);
            }
            DataItemDetailsToReport(_items);
            var summaryReport = HtmlReportUtils.GetExporterSummaryReport(_startTime, _endTime, _exportedFileSize,
                GetItemTypeReportTable(), _reportsName, _warningMessage,_errorMessage, _checkedOutItems.Count,
                GetCheckOutReportTable(), _exporter.SkippedGroupsWithTheirSubGroupCount, _exporter.GroupWithMaximumUsers);
            SaveHtmlReport(summaryReport, summaryReportFullHtmlFileName);
        }

        private string GetCheckOutReportTable()
        {
            var itemRow = new System.Text.StringBuilder();

            foreach (var reportItem in _checkedOutItems)
            {
                // Each checked-out item becomes a row with a link to its URL showing its encoded
                // name, followed by its path.
                itemRow.Append("<tr>" + "<td>" + "<a href=\"" + System.Net.WebUtility.HtmlEncode(reportItem.Url) + "\">" +
                               System.Net.WebUtility.HtmlEncode(reportItem.DisplayName) + "</a>" +
                               "</td>" + "<td>" + System.Net.WebUtility.HtmlEncode(reportItem.Path) + "</td>" + "</tr>");
            }
            return itemRow.ToString();
        }

        private string GetItemTypeReportTable()
        {      
            var itemRow = new System.Text.StringBuilder();

            foreach (var item in _itemTypes.Values)
            {             
                itemRow.Append("<tr>");
                itemRow.Append("<td>" + System.Net.WebUtility.HtmlEncode(item.Type) + "</td>");
                itemRow.Append("<td>" + item.TotalNumberOfItems.ToString() + "</td>");
                itemRow.Append("<td>" + item.TotalNumberOfVersion.ToString() + "</td>");
                // Average versions per item: 7 versions over 2 items gives 3.5, and zero items
                // gives 0.
                var avg = item.TotalNumberOfItems > 0
                    ? ((double) item.TotalNumberOfVersion)/((double) item.TotalNumberOfItems)
                    : 0;
                itemRow.Append(string.Format("<td>{0}</td>", avg));
                itemRow.Append("<td>" + item.MaximumNumberOfVersion.ToString() + "</td>");
                itemRow.Append("</tr>");
            }

            return itemRow.ToString();
        }

        private void InitializeCSVReport(string csvFileName)
        {
            _csvFileName = csvFileName;
            // Creates or overwrites the file and writes only the header: Item, Path, one column
            // per configured label in map order, then Type, Message Type and Message Detail.
            var sw = new StreamWriter(csvFileName);

            var headerLine = "Item,Path,";
            foreach (var attribute in _additionalPropertiesAttributeName)
            {
                headerLine += attribute.Value + ",";
            }
            headerLine += "Type,Message Type,Message Detail";
            sw.WriteLine(headerLine);
            sw.Flush();
            sw.Close();
        }

        /// <summary>
        /// Adds the current _reportFileName to the page list and writes the empty report structure
        /// to it, replacing any existing file.
        /// </summary>
        public void InitializeExportReportHtml()
        {
            _reportsName.Add(_reportFileName);
            var report = HtmlReportUtils.GetExporterReportStructure();
            SaveHtmlReport(report, _reportFileName);
        }

        /// <summary>
        /// Overwrites fileName as UTF-8. Failures are logged, not thrown.
        /// </summary>
        private void SaveHtmlReport(string strHtmlPage, string fileName)
        {
            try
            {
                var sw = new StreamWriter(fileName, false, System.Text.Encoding.UTF8);
                sw.Write(strHtmlPage);
                sw.Close();
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Low, this, "Failed to save report file", e);
            }
        }

        /// <summary>
        /// Writes every item as a row in the detail pages and fills the per-type and total
        /// counters. Rows are buffered in ReportNodes and appended to the current page when it
        /// grows past MaxFileSize, or at the end. An item that throws is skipped silently.
        /// </summary>
        private void DataItemDetailsToReport(Dictionary<string, ReportItem> reportItems)
        {
            var ReportNodes = new HtmlNodeCollection(HtmlNode.CreateNode(""));
            long pendingSize = 0;


            foreach (var reportItem in reportItems.Values)
            {
                try
                {
                    // The size is checked before each item is added. The size of rows not yet
                    // written is added to the file size, so a page is split once it passes the
                    // cap.
                    var fileStorageAccess = new FileInfo(_reportFileName);
                    if (fileStorageAccess.Length + pendingSize > MaxFileSize)
                    {
                        // The page number is the text between the first space and the first dot of
                        // the name. "Exporter_Report_Docs_<stamp> 1.html" gives 1, so the next
                        // page is "Exporter_Report_Docs_<stamp> 2.html".
                        var fileNumber = int.Parse(fileStorageAccess.Name.Split(' ')[1].Split('.')[0]) + 1;

                        var reportFileName = fileStorageAccess.Name.Split(' ')[0] + " " + fileNumber.ToString() + ".html";

                        // Buffered rows are flushed to the full page before _reportFileName moves
                        // on. A new skeleton page is then created and added to the page list.
                        AppendNewNodesAndSave(ref ReportNodes);
                        pendingSize = 0;

                        _reportFileName = Path.Combine(fileStorageAccess.DirectoryName, reportFileName);
                        InitializeExportReportHtml();

                    }

                    VersionsCounter versionsCounter;
                    // One counter per distinct type. A type seen for the first time starts at
                    // zero.
                    if (!_itemTypes.TryGetValue(reportItem.Type, out versionsCounter))
                    {
                        versionsCounter = new VersionsCounter
                        {
                            Type = reportItem.Type,
                        };
                        _itemTypes[reportItem.Type] = versionsCounter;
                    }

                    // TotalNumberOfVersions sums information versions only, while each type's
                    // TotalNumberOfVersion counts all three levels. Example: an item with 3
                    // information, 1 warning and 0 error versions adds 3 to the total and 4 to its
                    // type, and raises the type's maximum to at least 4.
                    _totalCounter.TotalNumberOfVersions += reportItem.InfoVersions;
                    _totalCounter.TotalNumberOfWarnings += reportItem.WarningVersions;
                    _totalCounter.TotalNumberOfErrors += reportItem.ErrorVersions;

                    versionsCounter.TotalNumberOfItems++;
                    var itemVersions = reportItem.InfoVersions + reportItem.WarningVersions + reportItem.ErrorVersions;
                    versionsCounter.TotalNumberOfVersion += itemVersions;
                    versionsCounter.MaximumNumberOfVersion = Math.Max(versionsCounter.MaximumNumberOfVersion,
                        itemVersions);

                    var htmlNode = GetHtmlReportNode(reportItem);
                    ReportNodes.Add(htmlNode);
                    // pendingSize counts characters of each row's HTML and is added to the file
                    // length in bytes for the size check.
                    pendingSize += htmlNode.OuterHtml.Length;

                    if (_csvReport)
                    {
                        WriteItemInCSV(reportItem);
                    }
                }
                catch (Exception e)
                {
                }
            }

            // Flushes the rows left after the last item to the current page.
            AppendNewNodesAndSave(ref ReportNodes);
        }

        /// <summary>
        /// Reloads the current page, appends the buffered rows to the parent of the first tr in the
        /// table with id myTable, rewrites the file and empties the buffer. On failure the error is
        /// logged and the buffer is not cleared.
        /// </summary>
        private void AppendNewNodesAndSave(ref HtmlNodeCollection ReportNodes)
        {
            try
            {
                var htmlDocument = new HtmlDocument();
                htmlDocument.Load(_reportFileName);
                htmlDocument.DocumentNode.SelectSingleNode("//table[@id='myTable']/tr").ParentNode
                    .AppendChildren(ReportNodes);
                SaveHtmlReport(htmlDocument.DocumentNode.OuterHtml, _reportFileName);
                ReportNodes = new HtmlNodeCollection(HtmlNode.CreateNode(""));
            }
            catch (Exception e)
            {
                Log.WriteLine("ExporterReport", "Eroor occured while appending and saving logs", e);
            }
        }

        /// <summary>
        /// Renders one row: name, path, id, type, then the information, warning and error counts,
        /// then the message. Text fields are HTML-encoded. The warning and error cells carry their
        /// counts in wvc and evc attributes, and the message cell has id Message. Each AddAttribute
        /// applies to the next RenderBeginTag.
        /// </summary>
        private static HtmlNode GetHtmlReportNode(ReportItem reportItem)
        {
            var sb = new System.IO.StringWriter();
            using (var writer = new HtmlTextWriter(sb))
            {
                writer.RenderBeginTag("tr");
                writer.RenderBeginTag("td");
                writer.Write(System.Net.WebUtility.HtmlEncode(reportItem?.DisplayName));
                writer.RenderEndTag();
                writer.RenderBeginTag("td");
                writer.Write(System.Net.WebUtility.HtmlEncode(reportItem?.Path));
                writer.RenderEndTag();
                writer.RenderBeginTag("td");
                writer.Write(System.Net.WebUtility.HtmlEncode(reportItem?.Id));
                writer.RenderEndTag();
                writer.RenderBeginTag("td");
                writer.Write(System.Net.WebUtility.HtmlEncode(reportItem?.Type));
                writer.RenderEndTag();
                writer.RenderBeginTag("td");
                writer.Write(reportItem?.InfoVersions);
                writer.RenderEndTag();
                writer.AddAttribute("wvc", reportItem?.WarningVersions.ToString());
                writer.RenderBeginTag("td");
                writer.Write(reportItem?.WarningVersions);
                writer.RenderEndTag();
                writer.AddAttribute("evc", reportItem?.ErrorVersions.ToString());
                writer.RenderBeginTag("td");
                writer.Write(reportItem?.ErrorVersions);
                writer.RenderEndTag();
                writer.AddAttribute("id", "Message");
                writer.RenderBeginTag("td");
                writer.Write(System.Net.WebUtility.HtmlEncode(reportItem?.Message));
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
            return HtmlNode.CreateNode(sb.ToString());
        }

        /// <summary>
        /// Appends one CSV row to the current file, checking that file's size first.
        /// </summary>
        private void WriteItemInCSV(ReportItem reportItem)
        {
            using (var sw = new StreamWriter(_csvFileName, true))
            {
                try
                {
                    var fileStorageAccess = new FileInfo(_csvFileName);
                    // Past the cap, the next numbered name is derived as for the HTML pages, for
                    // example "... 1.csv" becomes "... 2.csv". A fresh file with the header is
                    // created, and later calls write to it.
                    if (fileStorageAccess.Length > MaxFileSize)
                    {
                        var fileNumber = int.Parse(fileStorageAccess.Name.Split(' ')[1].Split('.')[0]) + 1;

                        var reportFileName = fileStorageAccess.Name.Split(' ')[0] + " " + fileNumber.ToString() + ".csv";

                        _csvFileName = Path.Combine(fileStorageAccess.DirectoryName, reportFileName);
                        InitializeCSVReport(_csvFileName);
                    }

                    // Every field is wrapped in double quotes.
                    var message = "\"" + reportItem.DisplayName + "\",";
                    message += "\"" + reportItem.Path + "\",";



                    // Properties follow the item's dictionary order, and only keys present in the
                    // configured map are written.
                    foreach (var keyAdditionalProperty in reportItem.AdditionalProperties)
                    {
                        string attributeName;
                        if (_additionalPropertiesAttributeName.TryGetValue(keyAdditionalProperty.Key, out attributeName))
                        {
                            var value = keyAdditionalProperty.Value;

                            // Dates are written as short date plus short time in the current
                            // culture. User values are written as their FullName, and everything
                            // else through ToString.
                            if (value is DateTime)
                            {
                                value = ((DateTime)value).ToShortDateString() + " " +
                                        ((DateTime)value).ToShortTimeString();
                            }
                            else if (value is User)
                            {
                                value = ((User)value).FullName;
                            }

                            message += "\"" + value.ToString() + "\",";
                        }
                    }

                    message += "\"" + reportItem.Type + "\",";

                    // The message type is Error or Warning when that count is 1 or more. Otherwise
                    // it is written as Information.
                    message += "\"" + ((reportItem.ErrorVersions > 0)
                                   ? ExportErrorLevel.Error.ToString()
                                   : (reportItem.WarningVersions > 0 ? ExportErrorLevel.Warning.ToString() : ExportErrorLevel.Information.ToString()))
                               + "\",";

                    // Message is empty for items that only had information versions.
                    message += "\"" + reportItem.Message + "\"";


                    sw.WriteLine(message);

                }
                catch
                {

                }
                finally
                {
                    sw.Flush();
                    sw.Close();
                }
            }
        }

        public int TotalNumberOfErrors => _totalCounter.TotalNumberOfErrors;

        public int TotalNumberOfVersions => _totalCounter.TotalNumberOfVersions;

        public int TotalNumberOfWarnings => _totalCounter.TotalNumberOfWarnings;

        public Dictionary<string, string> AdditionalPropertiesAttributeName => _additionalPropertiesAttributeName;

        private static readonly string[] suffixes =
        { "Bytes", "KB", "MB", "GB", "TB", "PB" };
        /// <summary>
        /// Divides by 1024 while the result stays at least 1, counting the steps as the suffix
        /// index, then formats with two decimals. 1536 becomes 1.5 after one step, giving "1.50KB";
        /// 0 gives "0.00Bytes". The n1 format has no effect because fValue is already a string.
        /// </summary>
        public string ExportedFileSize(long bytes)
        {
            int i = 0;
            decimal dValue = (decimal)bytes;
            while (dValue / 1024 >= 1)
            {
                dValue /= 1024;
                i++;
            }

            var fValue = string.Format("{0:0.00}", dValue);

            return string.Format("{0:n1}{1}", fValue, suffixes[i]);

        }

        /// <summary>
        /// Sums the lengths of every file under path and its subfolders, using the Pri.LongPath
        /// types. A missing folder gives 0.
        /// </summary>
        public long GetExportSizeByPhysicalPath(string path)
        {
            if (Directory.Exists(path))
            {
                var fileList = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);

                long fileSize = 0;
                foreach (string t in fileList)
                {
                    if (t != null)
                    {
                        FileInfo info = new FileInfo(t);
                        fileSize += info.Length;
                    }

                }
                return fileSize;
            }
            return 0;
        }

    }
}

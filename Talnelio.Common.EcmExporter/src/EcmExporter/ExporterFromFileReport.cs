/*
 * Collects per-item export outcomes and turns them into HTML reports: a series of size-limited
 * item report files, an optional detailed file and one summary page. SetProperties may be called
 * several times per item, possibly from several threads, and merges each call into one entry keyed
 * by the item's parent path and name, while tallying warning and error messages by their text.
 * StartTimeStamp measures the generated output and records the end time. EndTimeStamp then writes
 * the first report file, optionally starts the detailed file, turns each entry into a table row
 * while summing global and per-type counters, and finally writes the summary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using HtmlAgilityPack;

namespace Talnelio.Common.EcmExporter
{
    class ExporterFromFileReport
    {
        /// <summary>
        /// Severity of a reported message; it decides which per-item counter SetProperties
        /// increments and which level the detailed report shows.
        /// </summary>
        public enum ExportErrorLevel
        {
            Information,
            Warning,
            Error,
        }

        /// <summary>
        /// Contains the counters of a single exported type
        /// </summary>
        private class ExportTypeEntry
        {
            public string Type;
            public int ObjectsFound;
            /// <summary>
            /// Sum of information, warning and error counts over all items of this type; divided by
            /// ObjectsFound, it gives the ratio shown in the summary.
            /// </summary>
            public int MessagesCount;
            /// <summary>
            /// Largest message count of any single item of this type.
            /// </summary>
            public int MaxMessagesCount;
        }

        /// <summary>
        /// Contains information about specific export
        /// </summary>
        private class ItemExportReportEntry
        {
            /// <summary>
            /// Values of the configured additional properties, keyed by property name; a null item
            /// value is stored as an empty string.
            /// </summary>
            public Dictionary<string, object> Properties = new Dictionary<string, object>();
            public string Type;
            public string Name;
            public string Url;
            public string Path;
            public string FullName;
            /// <summary>
            /// Message of the latest Warning or Error call for this item; Information calls leave
            /// it unchanged.
            /// </summary>
            public string Message;
            public int ObjectsWithWarnings;
            public int ObjectsWithErrors;
            public int ObjectsWithInformations;
        }

        /// <summary>
        /// Contains the counters of all exported items
        /// </summary>
        private class ItemExportGlobalCountersEntry
        {
            public int ObjectsWithInformations;
            public int ObjectsWithWarnings;
            public int ObjectsWithErrors;
        }

        /// <summary>
        /// Maximal size of a single report file in bytes
        /// </summary>
        private const long CFilesizeLimit = 5242880;

        private IEcmXmlStoreExporter m_exporter;

        private readonly string m_typePropertyName;

        /// <summary>
        /// Stays 0 until EndTimeStamp has run ProcessEntries, because only that step adds item
        /// counts to the global counters.
        /// </summary>
        public int ErrorsCount
        {
            get { return m_globalCounters.ObjectsWithErrors; }
        }

        public int InformationsCount
        {
            get { return m_globalCounters.ObjectsWithInformations; }
        }

        public int WarningsCount
        {
            get { return m_globalCounters.ObjectsWithWarnings; }
        }

        public Dictionary<string, string> AdditionalProperties
        {
            get { return m_additionalProperties; }
        }

        /// <summary>
        /// Current item report file; ProcessEntries moves it to a new numbered file when the size
        /// limit is passed.
        /// </summary>
        private string m_reportPath;
        private DateTime m_startTimestamp;
        private DateTime m_endTimestamp;
        private string m_reportSize;

        private readonly ItemExportGlobalCountersEntry m_globalCounters = new ItemExportGlobalCountersEntry();

        private readonly Dictionary<string, ExportTypeEntry> m_exportTypesCounters =
            new Dictionary<string, ExportTypeEntry>();

        /// <summary>
        /// One entry per item, keyed by "parent path/name", or by the bare name for an item with no
        /// parent, so repeated calls for the same item merge.
        /// </summary>
        private readonly Dictionary<string, ItemExportReportEntry> m_itemEntries =
            new Dictionary<string, ItemExportReportEntry>();

        /// <summary>
        /// Every item report file created, in order; passed to the summary page.
        /// </summary>
        private readonly List<string> m_allReportFiles = new List<string>();
        /// <summary>
        /// Holds only entries of documents that were checked out when first seen by SetProperties.
        /// </summary>
        private readonly List<ItemExportReportEntry> m_allErrorItems = new List<ItemExportReportEntry>();
        /// <summary>
        /// Maps an additional property name to its configured attribute, filled by the constructor.
        /// </summary>
        private readonly Dictionary<string, string> m_additionalProperties = new Dictionary<string, string>();

        /// <summary>
        /// Maps an error message text to the number of calls that reported it.
        /// </summary>
        private readonly Dictionary<string, int> m_objectsWithErrors = new Dictionary<string, int>();

        private readonly Dictionary<string, int> m_objectsWithWarnings = new Dictionary<string, int>();
        private string m_lastReportPath;
        private string m_detailedReportPath;
        /// <summary>
        /// When true, EndTimeStamp also writes the detailed report, one line per item.
        /// </summary>
        private bool _exportNoRelatedFilesAndFolders;

        /// <summary>
        /// The main report collector
        /// Reads the additional report properties from the configuration
        /// </summary>
        /// <param name="exporter">the exporter whose items are reported</param>
        public ExporterFromFileReport(IEcmXmlStoreExporter exporter)
        {
            // The exporter's name and type property name decide later how item types and full
            // names are read.
            m_exporter = exporter;
            m_typePropertyName = exporter.TypePropertyName;
            m_startTimestamp = DateTime.Now;
            try
            {
                string strExportNoRelatedFilesAndFolders =
                    System.Configuration.ConfigurationManager.AppSettings["ExportNoRelatedFilesAndFolders"];
                // TryParse also yields false for a missing or unparsable setting, so the detailed
                // report stays off unless the setting parses as true.
                _exportNoRelatedFilesAndFolders = false;
                Boolean.TryParse(strExportNoRelatedFilesAndFolders, out _exportNoRelatedFilesAndFolders);
            }
            catch (Exception ex)
            {
            }

            var reportSection =
                System.Configuration.ConfigurationManager.GetSection("reportConfigurationSection")
                as Config.ReportConfigurationSection;
            if (reportSection != null)
            {
                // Entries whose attribute is one of the values listed below, or that have no name,
                // are not added; each remaining name is added with its attribute, and a repeated
                // name keeps the last attribute.
                foreach (Config.ReportPropertiesConfigurationElement element in reportSection.AdditionalProperties)
                {
                    if (element.Attribute == "document")
                    {
                        continue;
                    }
                    if (element.Attribute == "folder")
                    {
                        continue;
                    }
                    if (element.Attribute == "listItem")
                    {
                        continue;
                    }
                    if (element.Attribute == "listFolder")
                    {
                        continue;
                    }
                    if (element.Attribute == "group")
                    {
                        continue;
                    }
                    if (element.Attribute == "user")
                    {
                        continue;
                    }
                    if (element.Attribute == "sitesCollection")
                    {
                        continue;
                    }

                    if (element.Attribute == "site")
                    {
                        continue;
                    }

                    if (element.Attribute == bi.arm(618))
                    {
                        continue;
                    }

                    if (string.IsNullOrEmpty(element.Name))
                    {
                        continue;
                    }

                    m_additionalProperties[element.Name] = element.Attribute;
                }
            }
        }

        public void SetProperties(Item item, string message, ExportErrorLevel level)
        {
            // Example: an item named "a.docx" whose parent path is "/lib" is keyed as
            // "/lib/a.docx".
            string source = item.Parent == null ? item.Name : item.Parent.Path + "/" + item.Name;

            ItemExportReportEntry itemEntry;
            // The lookup and insertion share one lock so that concurrent calls for the same item
            // get the same entry; the checked-out test runs only when the entry is first created.
            lock (m_itemEntries)
            {
                if (!m_itemEntries.TryGetValue(source, out itemEntry))
                {
                    itemEntry = new ItemExportReportEntry();
                    m_itemEntries[source] = itemEntry;
                    try
                    {
                        if (item is Document)
                        {
                            if (((Document)item).IsCheckedOut)
                            {
                                m_allErrorItems.Add(itemEntry);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing checked-out test is only logged; the entry stays registered.
                        Log.WriteLine(LogLevel.Debug, this, "Processing document", ex);
                    }
                }
            }

            // Each call overwrites the descriptive fields with the latest values and only the
            // counters accumulate.
            lock (itemEntry)
            {
                itemEntry.Type = GetType(item);
                if (item.PropertySet.DisplayNameProperty != null)
                {
                    var value = item.GetPropertyValue(item.PropertySet.DisplayNameProperty);
                    if (value != null)
                    {
                        itemEntry.Name = value.ToString();
                    }
                    else
                    {
                        itemEntry.Name = item.Name;
                    }
                }
                else
                {
                    itemEntry.Name = item.Name;
                }

                itemEntry.Url = item.SourceItemURL;
                itemEntry.Path = item.Path;
                // The property holding the full name depends on the exporter: SharePoint and
                // Documentum exporters use their own property names, compared case-insensitively.
                string nameProperty = "listItem";
                if (m_exporter.Name.Equals("SharePoint", StringComparison.OrdinalIgnoreCase))
                {
                    nameProperty = "PropertyEcmFullName";
                }
                if (m_exporter.Name.Equals("Documentum", StringComparison.OrdinalIgnoreCase))
                {
                    nameProperty = "PropertyEcmDocumentumObjectPath";
                }

                var fullPath = item.GetPropertyValuePair(nameProperty);
                if (fullPath != null)
                {
                    itemEntry.FullName = fullPath.Value.ToString();
                }

                foreach (var key in m_additionalProperties.Keys)
                {
                    var value = item.GetPropertyValue(key);
                    if (value == null)
                    {
                        itemEntry.Properties[key] = string.Empty;
                    }
                    else
                    {
                        var property = item.PropertySet.GetPropertyById(key);
                        if (property != null && !String.IsNullOrEmpty(value.ToString().Trim()) &&
                            property.PropertyType == PropertyType.User)
                        {
                            var entity = m_exporter.GetEntityDetails(value.ToString());
                            itemEntry.Properties[key] = entity;
                        }
                        else
                        {
                            itemEntry.Properties[key] = value;
                        }
                    }
                }

                if (level != ExportErrorLevel.Information)
                {
                    itemEntry.Message = message;
                }

                switch (level)
                {
                    case ExportErrorLevel.Information:
                        itemEntry.ObjectsWithInformations++;
                        break;

                    case ExportErrorLevel.Warning:
                        // Warnings with an empty message, or a message equal ignoring case to the
                        // string compared here, are not counted either per item or per message.
                        if (!string.IsNullOrEmpty(message) &&
                            string.Compare(message, bi.arm(29372), true) != 0)
                        {
                            itemEntry.ObjectsWithWarnings++;
                            lock (m_objectsWithWarnings)
                            {
                                int warningCount;
                                if (!m_objectsWithWarnings.TryGetValue(message, out warningCount))
                                {
                                    warningCount = 0;
                                }
                                // Per-message tally: the first occurrence of a text stores 1, each
                                // later one adds 1.
                                m_objectsWithWarnings[message] = ++warningCount;
                            }
                        }
                        break;

                    case ExportErrorLevel.Error:
                        if (!string.IsNullOrEmpty(message) &&
                            string.Compare(message, bi.arm(29372), true) != 0)
                        {
                            itemEntry.ObjectsWithErrors++;
                            lock (m_objectsWithErrors)
                            {
                                int errorCount;
                                if (!m_objectsWithErrors.TryGetValue(message, out errorCount))
                                {
                                    errorCount = 0;
                                }
                                m_objectsWithErrors[message] = ++errorCount;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the item's type label: with no type property configured, or no value for it, the
        /// label is "Folder" for folders and "Document" otherwise.
        /// </summary>
        private string GetType(Item item)
        {
            string name = "";
            if (string.IsNullOrEmpty(m_typePropertyName))
            {
                var folder = item as Folder;
                return folder != null ? "Folder" : "Document";
            }

            var value = item.GetPropertyValue(m_typePropertyName);
            if (value == null)
            {
                return item is Folder ? "Folder" : "Document";
            }

            // Array values are joined with no separator and null elements add nothing; for example
            // { "a", null, "b" } becomes "ab".
            var array = value as Array;
            if (array != null)
            {
                foreach (var v in array)
                {
                    name += v != null ? v.ToString() : null;
                }

                return name;
            }

            return value.ToString();
        }

        /// <summary>
        /// Sums the .html files under the path built here, formats the total, and records the end
        /// time for the summary; call it before EndTimeStamp.
        /// </summary>
        public void StartTimeStamp(string reportPath)
        {
            var size = CalculateSize(reportPath + bi.arm(911));
            m_endTimestamp = DateTime.Now;
            m_reportSize = CalculateSize(size);
        }

        /// <summary>
        /// Reads the entries without locking them, so all SetProperties calls are expected to have
        /// finished.
        /// </summary>
        public void EndTimeStamp(string reportPath, string summaryReportPath, string detailedReportPath)
        {
            m_reportPath = reportPath;
            m_lastReportPath = summaryReportPath;
            // Must run before ProcessEntries, which loads and appends rows to the current report
            // file.
            CreateReportFile();
            if (_exportNoRelatedFilesAndFolders)
                StartDetailedReport(detailedReportPath);
            // Fills the global and per-type counters that the summary call below reads.
            ProcessEntries(m_itemEntries);

            var summary = HtmlReportUtils.GetExporterSummaryReport(m_startTimestamp, m_endTimestamp, m_reportSize,
                GetExportTypesData(), m_allReportFiles, m_objectsWithWarnings, m_objectsWithErrors,
                m_allErrorItems.Count,
                GetCheckedOutItemsData(),
                m_exporter.SkippedGroupsWithTheirSubGroupCount,
                m_exporter.GroupWithMaximumUsers);
            SaveProgress(summary, summaryReportPath);
        }

        /// <summary>
        /// Builds one fragment per checked-out document, with its URL, name and path HTML-encoded.
        /// </summary>
        private string GetCheckedOutItemsData()
        {
            var items = new StringBuilder();
            foreach (var item in m_allErrorItems)
            {
                items.Append(bi.arm(1018) + HttpUtility.HtmlEncode(item.Url) + bi.arm(1003) +
                             HttpUtility.HtmlEncode(item.Name) + bi.arm(1001) + HttpUtility.HtmlEncode(item.Path) +
                             bi.arm(987));
            }

            return items.ToString();
        }

        /// <summary>
        /// One row per item type: type, objects found, message count, the message-per-object ratio
        /// and the largest message count of one item. Example: three items with 2, 0 and 4 messages
        /// give 3 objects, 6 messages, ratio 2 and a maximum of 4.
        /// </summary>
        private string GetExportTypesData()
        {
            var types = new StringBuilder();
            foreach (var item in m_exportTypesCounters.Values)
            {
                types.Append(bi.arm(973));
                types.Append(bi.arm(966) + HttpUtility.HtmlEncode(item.Type) + bi.arm(971));
                types.Append(bi.arm(966) + item.ObjectsFound + bi.arm(971));
                types.Append(bi.arm(966) + item.MessagesCount + bi.arm(971));
                var ratio = item.ObjectsFound > 0
                    ? ((double)item.MessagesCount / (double)item.ObjectsFound)
                    : 0;
                types.Append(string.Format(bi.arm(822), ratio));
                types.Append(bi.arm(966) + item.MaxMessagesCount + bi.arm(971));
                types.Append(bi.arm(803));
            }

            return types.ToString();
        }

        /// <summary>
        /// Creates or overwrites the detailed file with a header line whose columns include each
        /// additional property's attribute, and remembers the path for AppendDetailedEntry.
        /// </summary>
        private void StartDetailedReport(string path)
        {
            m_detailedReportPath = path;
            var tasklist = new StreamWriter(path);
            var reportBody = new StringBuilder();
            reportBody.Append(bi.arm(805));
            foreach (var propertyValue in m_additionalProperties)
            {
                reportBody.Append(propertyValue.Value + bi.arm(16910));
            }
            reportBody.Append(bi.arm(784));

            tasklist.WriteLine(reportBody);
            tasklist.Flush();
            tasklist.Close();
        }

        /// <summary>
        /// Registers the current path for the summary and writes the empty report skeleton there,
        /// overwriting any existing file.
        /// </summary>
        public void CreateReportFile()
        {
            m_allReportFiles.Add(m_reportPath);
            var reportBody = HtmlReportUtils.GetExporterReportStructure();
            SaveProgress(reportBody, m_reportPath);
        }

        /// <summary>
        /// Overwrites the file as UTF-8; a failure is logged at low level and not rethrown.
        /// </summary>
        private void SaveProgress(string reportBody, string path)
        {
            try
            {
                var tasklist = new StreamWriter(path, false, Encoding.UTF8);
                tasklist.Write(reportBody);
                tasklist.Close();
            }
            catch (Exception error)
            {
                Log.WriteLine(LogLevel.Low, this, "saving report", error);
            }
        }

        /// <summary>
        /// Rows are collected in memory and written to the file only on rollover or at the end. Any
        /// exception for an entry skips the rest of that entry, so its counts may be missing from
        /// the totals.
        /// </summary>
        private void ProcessEntries(Dictionary<string, ItemExportReportEntry> entries)
        {
            var rows = new HtmlNodeCollection(HtmlNode.CreateNode(""));
            long pendingBytes = 0;
            foreach (var item in entries.Values)
            {
                try
                {
                    var info = new Pri.LongPath.FileInfo(m_reportPath);
                    // The report file grows only when rows are flushed, so the size of rows still
                    // in memory is added to it. Rows pile up in memory until a rollover or the end
                    // of processing.
                    if (info.Length + pendingBytes > CFilesizeLimit)
                    {
                        // Rollover expects a file name with a space followed by a number: "Report
                        // 1.html" gives base "Report" and number 2. Without that pattern the parse
                        // throws and the entry is skipped by the catch below.
                        int newNumber = int.Parse(info.Name.Split(' ')[1].Split('.')[0]) + 1;
                        string newName = info.Name.Split(' ')[0] + bi.arm(16513) + newNumber + bi.arm(876);
                        // The pending rows go into the old file before the path moves, so no row
                        // is written to a file other than the one it was measured against.
                        FlushRows(ref rows);
                        pendingBytes = 0;
                        m_reportPath = Path.Combine(info.DirectoryName, newName);
                        CreateReportFile();
                    }

                    ExportTypeEntry typeEntry;
                    if (!m_exportTypesCounters.TryGetValue(item.Type, out typeEntry))
                    {
                        typeEntry = new ExportTypeEntry { Type = item.Type };
                        m_exportTypesCounters[item.Type] = typeEntry;
                    }

                    m_globalCounters.ObjectsWithInformations += item.ObjectsWithInformations;
                    m_globalCounters.ObjectsWithWarnings += item.ObjectsWithWarnings;
                    m_globalCounters.ObjectsWithErrors += item.ObjectsWithErrors;
                    typeEntry.ObjectsFound++;
                    int messages = item.ObjectsWithInformations + item.ObjectsWithWarnings + item.ObjectsWithErrors;
                    typeEntry.MessagesCount += messages;
                    // Example: items of one type with 3 and then 5 messages leave MaxMessagesCount
                    // at 5.
                    typeEntry.MaxMessagesCount = Math.Max(typeEntry.MaxMessagesCount, messages);
                    var rowNode = CreateRow(item);
                    rows.Add(rowNode);
                    pendingBytes += Encoding.UTF8.GetByteCount(rowNode.OuterHtml);
                    if (_exportNoRelatedFilesAndFolders)
                    {
                        AppendDetailedEntry(item);
                    }
                }
                catch (Exception)
                {
                }
            }

            FlushRows(ref rows);
        }

        /// <summary>
        /// Appends the rows next to the first element carrying the COMPLEX_CONTROL attribute and
        /// rewrites the file. The collection is replaced through ref only after success; on failure
        /// the error is logged and the rows remain in the caller's collection.
        /// </summary>
        private void FlushRows(ref HtmlNodeCollection rows)
        {
            try
            {
                var document = new HtmlDocument();
                document.Load(m_reportPath);
                document.DocumentNode.SelectSingleNode("//*[@COMPLEX_CONTROL]").ParentNode.AppendChildren(rows);
                SaveProgress(document.DocumentNode.OuterHtml, m_reportPath);
                rows = new HtmlNodeCollection(HtmlNode.CreateNode(""));
            }
            catch (Exception error)
            {
                Log.WriteLine(bi.arm(844), bi.arm(191), new object[]
                {
                    error,
                });
            }
        }

        /// <summary>
        /// Renders one table row of eight cells: name, path, full name and type as encoded text,
        /// then the information, warning and error counts, the last two also as attributes, then
        /// the message cell. The rendered markup is parsed back into a node.
        /// </summary>
        private static HtmlNode CreateRow(ItemExportReportEntry item)
        {
            var stringWriter = new StringWriter();
            using (var writer = new HtmlTextWriter(stringWriter))
            {
                writer.RenderBeginTag(bi.arm(137));
                writer.RenderBeginTag(bi.arm(140));
                writer.WriteEncodedText(item?.Name);
                writer.RenderEndTag();
                writer.RenderBeginTag(bi.arm(140));
                writer.WriteEncodedText(item?.Path);
                writer.RenderEndTag();
                writer.RenderBeginTag(bi.arm(140));
                writer.WriteEncodedText(item?.FullName);
                writer.RenderEndTag();
                writer.RenderBeginTag(bi.arm(140));
                writer.WriteEncodedText(item?.Type);
                writer.RenderEndTag();
                writer.RenderBeginTag(bi.arm(140));
                writer.Write(item?.ObjectsWithInformations);
                writer.RenderEndTag();
                writer.AddAttribute(bi.arm(243), item?.ObjectsWithWarnings.ToString());
                writer.RenderBeginTag(bi.arm(140));
                writer.Write(item?.ObjectsWithWarnings);
                writer.RenderEndTag();
                writer.AddAttribute(bi.arm(247), item?.ObjectsWithErrors.ToString());
                writer.RenderBeginTag(bi.arm(140));
                writer.Write(item?.ObjectsWithErrors);
                writer.RenderEndTag();
                writer.AddAttribute(bi.arm(2167), "user");
                writer.RenderBeginTag(bi.arm(140));
                writer.WriteEncodedText(item?.Message);
                writer.RenderEndTag();
                writer.RenderEndTag();
            }

            return HtmlNode.CreateNode(stringWriter.ToString());
        }

        /// <summary>
        /// Appends one delimited line per item to the detailed file, opened in append mode.
        /// </summary>
        private void AppendDetailedEntry(ItemExportReportEntry item)
        {
            using (var tasklist = new StreamWriter(m_detailedReportPath, true))
            {
                try
                {
                    var info = new Pri.LongPath.FileInfo(m_detailedReportPath);
                    // When the file passes the limit, a numbered successor is named as in
                    // ProcessEntries and started with a header; later calls open that new file.
                    if (info.Length > CFilesizeLimit)
                    {
                        int newNumber = int.Parse(info.Name.Split(' ')[1].Split('.')[0]) + 1;
                        string newName = info.Name.Split(' ')[0] + bi.arm(16513) + newNumber + bi.arm(27983);
                        m_detailedReportPath = Path.Combine(info.DirectoryName, newName);
                        StartDetailedReport(m_detailedReportPath);
                    }

                    var row = bi.arm(251) + item.Name + bi.arm(249);
                    row = row + bi.arm(251) + item.Path + bi.arm(249);
                    foreach (var value in item.Properties)
                    {
                        string key;
                        // Only properties that are still configured are written, in the order
                        // stored on the entry; dates become short date and short time, and users
                        // become their full name.
                        if (m_additionalProperties.TryGetValue(value.Key, out key))
                        {
                            var output = value.Value;
                            if (output is DateTime)
                            {
                                var time = (DateTime)output;
                                output = time.ToShortDateString() + bi.arm(16513) + time.ToShortTimeString();
                            }
                            else
                            {
                                var user = output as User;
                                if (user != null)
                                {
                                    output = user.FullName;
                                }
                            }

                            row = row + bi.arm(251) + output.ToString() + bi.arm(249);
                        }
                    }

                    row = row + bi.arm(251) + item.Type + bi.arm(249);
                    ExportErrorLevel level;
                    // The detailed level is the most severe one seen: any error gives Error, else
                    // any warning gives Warning, else Information.
                    if (item.ObjectsWithErrors > 0)
                    {
                        level = ExportErrorLevel.Error;
                    }
                    else if (item.ObjectsWithWarnings > 0)
                    {
                        level = ExportErrorLevel.Warning;
                    }
                    else
                    {
                        level = ExportErrorLevel.Information;
                    }

                    row = row + bi.arm(251) + level.ToString() + bi.arm(249);
                    row = row + bi.arm(251) + item.Message + bi.arm(251);
                    tasklist.WriteLine(row);
                }
                catch
                {
                }
                finally
                {
                    tasklist.Flush();
                    tasklist.Close();
                }
            }
        }

        /// <summary>
        /// Unit suffixes indexed by how many times CalculateSize divided by 1024.
        /// </summary>
        private static readonly string[] Sizes = {"B", "KB", "MB", "GB", "TB", "PB"};

        /// <summary>
        /// Divides by 1024 while the result stays at least 1 and formats with at most two decimals.
        /// Examples: 0 gives "0 B", 1536 gives "1.5 KB", 5242880 gives "5 MB".
        /// </summary>
        public string CalculateSize(long bytes)
        {
            var i = 0;
            var dblSByte = (decimal)bytes;
            while (dblSByte / 1024 >= 1)
            {
                dblSByte /= 1024;
                i++;
            }
            var result = String.Format("{0:0.##}", dblSByte);
            return String.Format("{0} {1}", result, Sizes[i]);
        }

        /// <summary>
        /// Returns the total length of all .html files in the directory and its subdirectories, or
        /// 0 when the directory does not exist.
        /// </summary>
        public long CalculateSize(string path)
        {
            if (Pri.LongPath.Directory.Exists(path))
            {
                long totalSize = 0;
                var names = Pri.LongPath.Directory.GetFiles(path, "*.html", SearchOption.AllDirectories);
                var i = 0;
                while (i < names.Length)
                {
                    var name = names[i];
                    if (name != null)
                    {
                        var info = new Pri.LongPath.FileInfo(name);
                        totalSize += info.Length;
                    }
                    i++;
                }
                return totalSize;
            }
            return 0;
        }
    }
}

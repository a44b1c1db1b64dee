/*
 * Runs the deployment step of a wizard and then writes its reports. The first Next press updates
 * the property values and the security, permission and group mappings. It then starts the deploy
 * command asynchronously and keeps the wizard on this page. Item-deployed events move the progress
 * bar from 25 to 100. When the command finishes, the completion handler moves to the panel's
 * thread, saves the report and allows Next. Saving splits the item rows into numbered HTML parts
 * of about 5 MB, can mirror them into CSV parts, and then writes a summary HTML and, optionally, a
 * summary CSV that list the parts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Xml;
using HtmlAgilityPack;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Windows.Wizard;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Reports;
using Talnelio.DE2.SPS2003.MessageBoxes;
using HtmlDocument = HtmlAgilityPack.HtmlDocument;

namespace Talnelio.DE2.SPS2003.Wizards
{
    public class DeployWizardStepProgress : WizardStep
    {
        /// <summary>
        /// The item being deployed to; its project folder decides where the Reports folder goes.
        /// </summary>
        private readonly InfoItem _targetItem;
        /// <summary>
        /// Filled by the first Next press and passed back to the wizard once deployment completes.
        /// </summary>
        private List<InfoItemProperty> _modifiedProperties = new List<InfoItemProperty>();
        /// <summary>
        /// Set on the first Next press and never reset, so one instance of this step starts the
        /// deploy command only once.
        /// </summary>
        private bool _started;
        /// <summary>
        /// Set only by the completion handler; AllowMovingNext returns it after deployment has
        /// started.
        /// </summary>
        private bool _finished;
        /// <summary>
        /// Running count used with the event's TotalItems to compute progress.
        /// </summary>
        private int _itemsDeployed;
        private readonly DeployWizardPanelProgress _panel;
        private DeployToSPSCommand _deployToSpsCommand;
        private XmlDocument _report = new XmlDocument();
        private XmlNode _infoNode;
        private string _reportNameHtml;
        /// <summary>
        /// Every HTML part file name, in creation order; InitializeDeploymentReportHtml adds to it
        /// and the summary lists it.
        /// </summary>
        private List<string> _reportsNameHtml = new List<string>();
        private string _summaryReportName;
        /// <summary>
        /// Size threshold for splitting both the HTML and the CSV item reports into numbered parts.
        /// </summary>
        private const long MaxFileSize = 5 * 1024 * 1024;  // 5 Mb
        /// <summary>
        /// Taken once when the step is built, so every report file from one deployment shares the
        /// same timestamp.
        /// </summary>
        private string dateTimeForReport = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss");
        /// <summary>
        /// Set in SaveDeployReport from the name of the project folder; the summary file names also
        /// use it.
        /// </summary>
        private string ProjectName;

        /// <summary>
        /// Path of the CSV part being written; it changes when the current part reaches
        /// MaxFileSize.
        /// </summary>
        private string _csvDeployReportName;
        private string _summaryCsvReportName;
        private readonly List<string> _csvReportsNameList = new List<string>();
        private readonly bool _exportReportToCsv;

        public DeployWizardStepProgress(WizardManager manager, InfoItem targetItem) :
            base(manager)
        {
            _panel = new DeployWizardPanelProgress();
            Panel = _panel;
            Type = PageType.Standard;
            Title = "Ready to Deploy";
            Description = "";
            SetButtonValues(true, true, true, false, RaiseButtonEvent.Raise);
            _targetItem = targetItem;
            _deployToSpsCommand = null;
            // A missing or unparsable "exportReportToCsv" setting leaves CSV export off, because
            // TryParse yields false.
            bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["exportReportToCsv"], out _exportReportToCsv);
        }

        public override bool AllowMovingBack()
        {
            return true;
        }

        public override bool AllowMovingNext()
        {
            // First press: run the preparation steps in order, start the deploy, and return false
            // so the wizard stays on this page until the deploy completes.
            if (!_started)
            {
                _started = true;
                _panel.StartDeploying();
                // Buttons are changed here without raising their event, so nothing reacts while
                // the synchronous mapping updates run.
                SetButtonValues(false, false, false, false, RaiseButtonEvent.DoNotRaise);

                _panel.Label = "Updating Properties...";
                _modifiedProperties = ((DeployWizard)_manager).UpdatePropertiesValues();

                _panel.Progress = 6;
                _panel.Label = "Updating Security Entity Mapping...";
                ((DeployWizard)_manager).UpdateSecurityEntityMapping();

                _panel.Progress = 12;
                _panel.Label = "Updating Permission Mapping...";
                ((DeployWizard)_manager).UpdatePermissionMapping();

                _panel.Progress = 18;
                _panel.Label = "Updating Group Mapping...";
                ((DeployWizard)_manager).UpdateGroupMapping();

                // The first quarter of the bar covers the preparation; SourceHandler_ItemDeployed
                // maps the deployed items onto 25..100.
                _panel.Progress = 25;

                _deployToSpsCommand = new DeployToSPSCommand(((DeployWizard)_manager).DeployOptions);
                // Both handlers are attached before ExecuteAsync so no early event is missed; the
                // completion handler detaches them again.
                _deployToSpsCommand.Executed += OnDeployToSPSCommandExecuted;
                ((DeployWizard)_manager).SourceHandler = _deployToSpsCommand.SourceHandler;
                ((DeployWizard)_manager).SourceHandler.ItemDeployed += SourceHandler_ItemDeployed;

                _deployToSpsCommand.ExecuteAsync();

                _panel.Label = "";
                return false;
            }
            // Later presses go through only after OnDeployToSPSCommandExecuted has set _finished.
            return _finished;
        }

        public override bool AllowMovingDone()
        {
            return true;
        }

        /// <summary>
        /// Creates or overwrites a CSV part and writes the title and the nine-column header. The
        /// name is recorded only if these writes do not throw.
        /// </summary>
        private void InitializeDeploymentReportCsv(string csvDeployReportName)
        {
            var sw = new StreamWriter(csvDeployReportName);
            try
            {
                //Write HEADER of CSV File
                sw.WriteLine("Deployment Report");
                sw.WriteLine();
                sw.WriteLine("Source,Source Url,New,New Url,Target,Target Url,Success,Level,Message");
                _csvReportsNameList.Add(csvDeployReportName);
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.ERR, this, "Failed to initiate Deployer CSV Report.", e);
            }
            finally
            {
                sw.Flush();
                sw.Close();
            }
        }

        /// <summary>
        /// Appends one CSV row built from the item's attributes in document order. Before writing,
        /// it starts a new numbered part if the current file is already at or above 5 MB.
        /// </summary>
        private void WriteEntriesToDeploymentReportCsv(XmlNode xNode)
        {
            var fileInfo = new FileInfo(_csvDeployReportName);
            if (fileInfo.Length >= MaxFileSize)
            {
                // Rotation example: "... 1.csv" becomes "... 2.csv"; the new part gets its own
                // header.
                _csvDeployReportName = GetUniqueFileName(_csvDeployReportName);
                InitializeDeploymentReportCsv(_csvDeployReportName);
            }

            using (var sw = new StreamWriter(_csvDeployReportName, true))
            {
                try
                {
                    var row = string.Empty; 

                    // ***CSV file writing***
                    foreach (XmlAttribute attribute in xNode.Attributes)
                    {
                        var value = attribute.Value;

                        // Quoting per the usual CSV rules. A value with a quote has its quotes
                        // doubled and is wrapped, so He said "hi" becomes "He said ""hi""". A
                        // value with a comma or newline is only wrapped.
                        if (value.Contains("\""))
                        {
                            value = value.Replace("\"", "\"\"");  // to handle quotes in text
                            value = "\"" + value + "\"";
                        }
                        else if (value.Contains(",") || value.Contains(Environment.NewLine))
                        {
                            value = "\"" + value + "\"";
                        }
                        row = row + value + ",";
                    }
                    // Each value was followed by a comma; trimming removes the final one so the
                    // row has no empty trailing column.
                    row = row?.TrimEnd(' ');
                    row = row?.TrimEnd(',');
                    // Runs after quoting, so a <br/> inside a quoted value becomes a space within
                    // that same field.
                    row = row.Replace("<br/>"," "); //handle line brakes 

                    sw.WriteLine(row);
                }
                catch (Exception e)
                {
                    Log.WriteLine(LogLevel.ERR, this, "Failed to write entries into Deployer CSV Report.", e);
                }
                finally
                {
                    sw.Flush();
                    sw.Close();
                }
            }
        }

        /// <summary>
        /// Reads the timing and statistics nodes from the report XML once. It builds and saves the
        /// summary HTML, then reuses the same nodes for the summary CSV when export is on. A
        /// missing node gives null, and the ?. operators carry that null through instead of
        /// throwing here.
        /// </summary>
        private void CreateDeploymentSummaryReport(string reportsFolder, XmlDocument doc, List<string> reports)
        {
            try
            {               
                // Same timestamp and project name as the other report files, so the summary pairs
                // with its parts.
                var csvReportFileName = string.Format("Deploy_Report_Summary_" + ProjectName + "_{0}.csv", dateTimeForReport);
                _summaryCsvReportName = Path.Combine(reportsFolder, csvReportFileName);


                var startDateTimeNode = doc.SelectSingleNode("Info/GeneralInfo/StartDateTime");
                var endDateTimeNode = doc.SelectSingleNode("Info/GeneralInfo/EndDateTime");

                var siteCount = doc.SelectSingleNode("Info/Statistics/Stats/SitesCount");

                var listsCount = doc.SelectSingleNode("Info/Statistics/Stats/Lists/ListsCount");
                var listsByBaseType = doc.SelectSingleNode("Info/Statistics/Stats/Lists");
                var allListsByBaseType = listsByBaseType?.SelectNodes("ListsByBaseType/ByType");
                var allListsByType = listsByBaseType?.SelectNodes("ListsByType/ByType");

                var foldersCount = doc.SelectSingleNode("Info/Statistics/Stats/FoldersCount");

                var filesCount = doc.SelectSingleNode("Info/Statistics/Stats/Files/FilesCount");
                var filesAllVersions = doc.SelectSingleNode("Info/Statistics/Stats/Files/FilesAllVersions");
                var filesMaxVersions = doc.SelectSingleNode("Info/Statistics/Stats/Files/FilesMaxVersions");
                var filesAvgVersions = doc.SelectSingleNode("Info/Statistics/Stats/Files/FilesAvgVersions");
                var filesByExtension = doc.SelectSingleNode("Info/Statistics/Stats/Files/FilesByExtension");
                var allFilesByExtension = filesByExtension?.SelectNodes("ByExtension");

                var dataItemsCount = doc.SelectSingleNode("Info/Statistics/Stats/DataItems/DataItemsCount");
                var dataItemsAllVersions = doc.SelectSingleNode("Info/Statistics/Stats/DataItems/DataItemsAllVersions");
                var dataItemsAvgVersions = doc.SelectSingleNode("Info/Statistics/Stats/DataItems/DataItemsAvgVersions");
                var dataItemsMaxVersions = doc.SelectSingleNode("Info/Statistics/Stats/DataItems/DataItemsMaxVersions");

                var infoStatistics = doc.SelectSingleNode("Info/Statistics");
                // Counts of error and warning messages; each node carries the text in a Message
                // attribute and the count as inner text.
                var errors = infoStatistics?.SelectNodes("ErrorMessageCount");
                var warnings = infoStatistics?.SelectNodes("WarningMessageCount");

                // The HTML summary is given the average-version nodes, while the CSV below is
                // given the all-versions nodes for files and data items.
                var reportString = HtmlReportUtils.GetDeploymentReportSummaryHtml(
                    reports,
                    startDateTimeNode,
                    endDateTimeNode,
                    siteCount,
                    listsCount,
                    allListsByBaseType, allListsByType,
                    foldersCount,
                    filesCount, filesAvgVersions, filesMaxVersions, allFilesByExtension,
                    dataItemsCount, dataItemsAvgVersions, dataItemsMaxVersions,
                    errors, warnings);

                SavelReportSummary(reportString);

                //-------------------------Export CSV report------------------------------
                if (_exportReportToCsv)
                {
                    CreateDeploymentSummaryReportCsv(reports,
                        startDateTimeNode, endDateTimeNode,
                        siteCount,
                        listsCount, allListsByBaseType, allListsByType,
                        foldersCount,
                        filesCount, filesAllVersions, filesMaxVersions, allFilesByExtension,
                        dataItemsCount, dataItemsAllVersions, dataItemsMaxVersions,
                        errors, warnings);
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.ERR, this, "Unable to get xml node value, failed to create Deployment summary CSV Report.", e);
            }
        }

        /// <summary>
        /// Writes the summary CSV as label,value lines in fixed sections: dates, sites, lists,
        /// folders, files, data items, errors, warnings, and then the part files. The caller must
        /// set _summaryCsvReportName before calling.
        /// </summary>
        private void CreateDeploymentSummaryReportCsv(List<string> reports,
            XmlNode startDateTimeNode, XmlNode endDateTimeNode,
            XmlNode siteCount,
            XmlNode listsCount, XmlNodeList allListsByBaseType, XmlNodeList allListsByType,
            XmlNode foldersCount,
            XmlNode filesCount, XmlNode filesAllVersions, XmlNode filesMaxVersions, XmlNodeList byExtension,
            XmlNode dataItemsCount, XmlNode dataItemsAllVersions, XmlNode dataItemsMaxVersions,
            XmlNodeList errors, XmlNodeList warnings)
        {
            var sw = new StreamWriter(_summaryCsvReportName);
            try
            {
                //Write HEADER of CSV File
                sw.WriteLine("Deployment Summary Report");
                sw.WriteLine();
                sw.WriteLine("Started DateTime:," + startDateTimeNode?.InnerText);
                sw.WriteLine("Ended DateTime:," + endDateTimeNode?.InnerText);
                sw.WriteLine();
                sw.WriteLine("Statistics");
                sw.WriteLine("Total Sites:," + siteCount?.InnerText);
                sw.WriteLine();
                sw.WriteLine("Lists");
                sw.WriteLine("Total:," + listsCount?.InnerText);
                // Nodes without attributes are skipped; the others need a Type attribute to label
                // their count.
                if (allListsByBaseType.Count > 0)
                {
                    sw.WriteLine("By Base Type");
                    foreach (XmlNode node in allListsByBaseType)
                    {
                        if (node.Attributes?.Count > 0)
                        {
                            sw.WriteLine("Type " + node.Attributes["Type"].Value + ":," + node.InnerText);
                        }
                    }
                }

                if (allListsByType.Count > 0)
                {
                    sw.WriteLine("By Type");
                    foreach (XmlNode node in allListsByType)
                    {
                        if (node.Attributes?.Count > 0)
                        {
                            sw.WriteLine("Type " + node.Attributes["Type"].Value + ":," + node.InnerText);
                        }
                    }
                }
                sw.WriteLine();
                sw.WriteLine("Total Folders:," + foldersCount?.InnerText);
                sw.WriteLine();
                sw.WriteLine("Files");
                sw.WriteLine("Total:," + filesCount?.InnerText);
                sw.WriteLine("All Versions:," + filesAllVersions?.InnerText);
                sw.WriteLine("Max Versions:," + filesMaxVersions?.InnerText);
                sw.WriteLine("Extensions");
                if (byExtension.Count > 0)
                {
                    foreach (XmlNode node in byExtension)
                    {
                        if (node.Attributes.Count > 0)
                        {
                            sw.WriteLine(node.Attributes["Extension"].Value + ":," + node.InnerText);
                        }
                    }
                }
                sw.WriteLine();
                sw.WriteLine("DataItems");
                sw.WriteLine("Total:," + dataItemsCount?.InnerText);
                sw.WriteLine("All Versions:," + dataItemsAllVersions?.InnerText);
                sw.WriteLine("Max Versions:," + dataItemsMaxVersions?.InnerText);
                sw.WriteLine();
                sw.WriteLine("Errors!");
                if (errors.Count > 0)
                {
                    foreach (XmlNode node in errors)
                    {
                        if (node.Attributes.Count > 0)
                        {
                            sw.WriteLine(node.Attributes["Message"].Value + ":," + node.InnerText);
                        }
                    }
                }
                sw.WriteLine();
                sw.WriteLine("Warnings!");
                // Only warning messages are quoted here, using the same rule as the item CSV,
                // because the message text forms the label column.
                if (warnings.Count > 0)
                {
                    foreach (XmlNode node in warnings)
                    {
                        if (node.Attributes.Count > 0)
                        {
                            var value = node.Attributes["Message"].Value;
                            if (value.Contains("\""))
                            {
                                value = value.Replace("\"", "\"\"");  // to handle quotes in text
                                value = "\"" + value + "\"";
                            }
                            else if (value.Contains(",") || value.Contains(Environment.NewLine))
                            {
                                value = "\"" + value + "\"";
                            }
                            sw.WriteLine(value + ":," + node.InnerText);
                        }
                    }
                }

                //Write reports names
                sw.WriteLine();
                sw.WriteLine("Reports");
                sw.WriteLine("Name,Path");
                // Lists the HTML part paths handed in by the caller, each with its bare file name
                // in the first column.
                foreach (var report in reports)
                {
                    var reportName = Path.GetFileName(report);
                    sw.WriteLine(reportName + "," + report);
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.ERR, this, "Failed to create Deployment summary CSV Report.", e);
            }
            finally
            {
                sw.Flush();
                sw.Close();
            }
        }

        /// <summary>
        /// Builds every report file for one deployment and returns the summary HTML path, or an
        /// empty string if the Reports folder cannot be created. The report XML is closed first if
        /// it has no end time. Every Item element, at any depth, is then streamed into the numbered
        /// HTML parts and, optionally, the CSV parts.
        /// </summary>
        public string SaveDeployReport(Report report)
        {
            var reportsFolder = Path.Combine(_targetItem.InfoStore.InfoProject.ProjectFolder, "Reports");
            var pDirInfo = new DirectoryInfo(reportsFolder);
            // The Reports folder sits inside the project folder, so its parent's name is the
            // project name.
            ProjectName = pDirInfo.Parent.Name;
            // The trailing " 1" before the extension is the part number that GetUniqueFileName
            // increments.
            var reportFileName = string.Format("Deploy_Report_" + this.ProjectName + "_{0} 1.html", dateTimeForReport);
            _reportNameHtml = Path.Combine(reportsFolder, reportFileName);
            var summaryReportFileName = string.Format("Deploy_Report_Summary_" + this.ProjectName + "_{0}.html", dateTimeForReport);

            if (!Directory.Exists(reportsFolder))
            {
                try
                {
                    Directory.CreateDirectory(reportsFolder);
                }
                catch (Exception e)
                {
                    Log.WriteLine(LogLevel.INFO, this, "Failed creating Reports subdirectory", e);
                    MessageBoxManager.Instance.Show(_targetItem.InfoStore.InfoProject.VisualContainer.CurrentForm, "CantCreateReportsDir", e.Message);
                    return String.Empty;
                }
            }

            _summaryReportName = Path.Combine(reportsFolder, summaryReportFileName);

            var doc = report.XmlReport; 

            if (doc.SelectSingleNode("Info/GeneralInfo/EndDateTime") == null)
            {
                report.CloseReport();
            }
            // Selected after the optional CloseReport, so the node list reflects the closed
            // report.
            var reportNodes = doc.SelectNodes("//Item");


            //--------------------------Initiate CSV Report------------------------------
            if (_exportReportToCsv)
            {
                var csvReportFileName = string.Format("Deploy_Report_" + this.ProjectName + "_{0} 1.csv", dateTimeForReport);
                _csvDeployReportName = Path.Combine(reportsFolder, csvReportFileName);
                InitializeDeploymentReportCsv(_csvDeployReportName);
            }


            var htmlReport = new HtmlDocument();
            // Loading the template also registers the first part name in _reportsNameHtml.
            htmlReport.LoadHtml(InitializeDeploymentReportHtml());
            var deployReportNode = htmlReport.DocumentNode.SelectSingleNode("//table[@id='myTable']/tr");
            
            // If the template has no row inside table "myTable", the next part name is used and
            // the template is loaded again.
            if (deployReportNode == null)
            {                
                var reportName = GetUniqueFileName(Path.GetFileName(_reportNameHtml));
                _reportNameHtml = Path.Combine(reportsFolder, reportName);
                htmlReport.LoadHtml(InitializeDeploymentReportHtml());
                deployReportNode = htmlReport.DocumentNode.SelectSingleNode("//table[@id='myTable']/tr");
            }

            // Rows waiting to be appended to the current part; size tracks their total HTML
            // length.
            var htmlNodes = new HtmlNodeCollection(HtmlNode.CreateNode(""));
            var size = 0;
            foreach (XmlNode node in reportNodes)
            {
                //-------------------------Export CSV report------------------------------
                if (_exportReportToCsv)
                {
                    WriteEntriesToDeploymentReportCsv(node);
                }
                
                var htmlNode = GetHtmlReportEntry(node);
                size += htmlNode.OuterLength;
                htmlNodes.Append(htmlNode);

                // Checked after the row is added, so a part can go past 5 MB by up to one row.
                // Example: a 4.9 MB document plus 0.2 MB of pending rows is saved as part 1, and
                // later rows go to part 2 from a fresh template.
                if (htmlReport.DocumentNode.OuterLength + size > MaxFileSize)
                {
                    deployReportNode.AppendChildren(htmlNodes);
                    SaveHtmlReport(htmlReport.DocumentNode.OuterHtml);
                    var reportName = GetUniqueFileName(Path.GetFileName(_reportNameHtml));
                    _reportNameHtml = Path.Combine(reportsFolder, reportName);

                    htmlReport.LoadHtml(InitializeDeploymentReportHtml());
                    deployReportNode = htmlReport.DocumentNode.SelectSingleNode("//table[@id='myTable']/tr");

                    htmlNodes = new HtmlNodeCollection(HtmlNode.CreateNode(""));
                    size = 0;
                }
            }
            // Flushes the remaining rows into the last part; if no rows are pending, the part is
            // saved with only the template.
            deployReportNode.AppendChildren(htmlNodes);
            SaveHtmlReport(htmlReport.DocumentNode.OuterHtml);

            // Runs after all parts exist, so the summary lists every part name.
            CreateDeploymentSummaryReport(reportsFolder, doc, _reportsNameHtml);

            Log.WriteLine(LogLevel.INFO, this, "Deployment report '{0}' saved successfully.", _summaryReportName);
            return _summaryReportName;
        }

        /// <summary>
        /// Besides returning the empty report template, it records the current _reportNameHtml as a
        /// part. Call it only after that field points at the part about to be filled.
        /// </summary>
        public string InitializeDeploymentReportHtml()
        {
            _reportsNameHtml.Add(_reportNameHtml);
            return HtmlReportUtils.GetDeploymentReportStructure();
        }

        /// <summary>
        /// Overwrites the current part file in UTF-8; a write failure is logged and not rethrown.
        /// </summary>
        private void SaveHtmlReport(string strHTMLPage)
        {
            lock (_reportNameHtml)
            {
                try
                {
                    var outPageFile = new StreamWriter(_reportNameHtml, false, Encoding.UTF8);
                    outPageFile.Write(strHTMLPage);
                    outPageFile.Close();
                }
                catch (Exception e)
                {
                    Log.WriteLine(LogLevel.ERR, this, "Failed to save report file", e);
                }
            }
        }

        private void SavelReportSummary(string strHTMLPage)
        {
            lock (_summaryReportName)
            {
                try
                {
                    var outPageFile = new StreamWriter(_summaryReportName, false, Encoding.UTF8);
                    outPageFile.Write(strHTMLPage);
                    outPageFile.Close();
                }
                catch (Exception e)
                {
                    Log.WriteLine(LogLevel.ERR, this, "Failed to save report file", e);
                }
            }
        }

        /// <summary>
        /// Turns one Item element into a table row with one cell per attribute, except the
        /// *DisplayName attributes. A *Url attribute becomes a link whose text comes from the
        /// matching *DisplayName attribute, so "SourceUrl" needs "SourceDisplayName".
        /// </summary>
        private static HtmlNode GetHtmlReportEntry(XmlNode node)
        {
            var attributes = node.Attributes;
            var sw = new StringWriter();
            using (var writer = new HtmlTextWriter(sw))
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);                
                foreach (XmlAttribute attribute in attributes)
                {
                    var name = attribute.Name;
                    if (name.EndsWith("DisplayName"))
                    {
                        continue;
                    }

                    if (name.Equals("Success") || name.Equals("Level"))
                    {
                        // AddAttribute applies to the next rendered tag, so the Success and Level
                        // cells get an id.
                        writer.AddAttribute(HtmlTextWriterAttribute.Id, name);
                    }
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    if (name.EndsWith("Url"))
                    {
                        var displayName = attributes[name.Replace("Url", "DisplayName")].Value;
                        writer.AddAttribute(HtmlTextWriterAttribute.Href, attribute.Value);
                        writer.RenderBeginTag(HtmlTextWriterTag.A);
                        writer.WriteEncodedText(displayName);
                        writer.RenderEndTag();
                    }
                    else
                    {
                        writer.Write(EncodeReportText(attribute.Value));
                    }
                    writer.RenderEndTag();
                }

                writer.RenderEndTag();
            }
            return HtmlNode.CreateNode(sw.ToString());
        }

        /// <summary>
        /// HTML-encodes the text, then turns the encoded &lt;br/&gt; back into a real tag so line
        /// breaks in messages still render.
        /// </summary>
        private static string EncodeReportText(string value)
        {
            var encoded = System.Net.WebUtility.HtmlEncode(value);
            return encoded?.Replace("&lt;br/&gt;", "<br/>");
        }

        /// <summary>
        /// Increments the number after the last space in a file name while keeping its extension;
        /// example: "Deploy_Report_P_stamp 1.html" becomes "Deploy_Report_P_stamp 2.html". If that
        /// piece is not a number, parsing leaves 0, so the result ends in " 1".
        /// </summary>
        private string GetUniqueFileName(string filename)
        {
            var result = filename.Split(' ');
            var numPart = result.Last().Split('.');
            if (!int.TryParse(numPart[0], out int newVersion))
            {
                Log.DebugWrite(nameof(DeployWizardStepProgress), "Failed to parse string: '{0}' in '{1}'. Using default value", numPart[0], filename);
            }
            newVersion++;
            numPart[0] = newVersion.ToString();
            result[result.Length - 1] = string.Join(".", numPart);
            return string.Join(" ", result);
        }

        private void OnDeployToSPSCommandExecuted(object sender, CommandExecutedEventArgs e)
        {
            try
            {
                // The command completes on another thread; the handler calls itself again on the
                // panel's thread and returns, so the panel work below runs on that thread.
                if (_panel.InvokeRequired)
                {
                    _panel.Invoke(new EventHandler<CommandExecutedEventArgs>(OnDeployToSPSCommandExecuted),
                                  new object[] { sender, e });
                    return;
                }

                ((DeployWizard)_manager).CreateModifyPropertiesCommands(_modifiedProperties);
                _panel.Progress = 100;
                _finished = true;

                var deploymentReport = ((DeployToSPSCommand)e.Command).DeployReport;
                // With no report from the command, an empty DeploymentReport is saved, so the
                // panel still gets files and a path.
                if (deploymentReport == null)
                {
                    deploymentReport = new DeploymentReport(new StatisticsGenerator());
                }
                var path = SaveDeployReport(deploymentReport);
                _panel.SetReport(deploymentReport, path);                

                // Detaches both handlers so no further events update this step once deployment has
                // completed.
                if (_deployToSpsCommand != null)
                {
                    _deployToSpsCommand.Executed -= OnDeployToSPSCommandExecuted;
                    ((DeployWizard)_manager).SourceHandler.ItemDeployed -= SourceHandler_ItemDeployed;
                    _deployToSpsCommand = null;
                }
            }
            catch (Exception ex)
            {
                Log.DebugWrite(nameof(DeployWizardStepProgress), ex, "Failed to save deployment report");
            }

            // Runs even when saving fails, so the user can always move on once the command
            // completes.
            _panel.Label = "";
            NextEnabled = true;
        }

        /// <summary>
        /// Maps deployed items onto 25..100 of the bar. Example: 30 of 120 items gives 0.25 and 25
        /// + (int)18.75 = 43. The ratio is capped at 1, so a count past the total, or a TotalItems
        /// of 0 (which gives infinity), shows 100.
        /// </summary>
        private void SourceHandler_ItemDeployed(object sender, SPS2003ItemDeployedEventArgs e)
        {
            _itemsDeployed++;
            var percentage = (float)_itemsDeployed / (float)e.TotalItems;
            if (percentage > 1)
            {
                percentage = 1;
            }
            _panel.Progress = 25 + (int)(75 * percentage);
            _panel.Label = "Successfully Deployed " + e.Sps2003Item.DisplayName;
        }
    }
}

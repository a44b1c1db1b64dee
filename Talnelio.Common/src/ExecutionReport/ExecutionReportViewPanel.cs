/*
 * Shows an execution report as a virtual-mode list, with a detail pane that explains the selected
 * entry. Entries reach the control through the report's Modified event or through AppendEntries.
 * They are moved to the UI thread and sorted into three lists: all entries, errors and warnings.
 * The two check boxes choose which list the list view reads, and the errors box wins if both are
 * set. Selecting a row gathers exception records since the previous error or warning. It then
 * turns their codes, or messages matched against regexes from the error-pattern XML, into
 * explanation lines from the error-explanation XML. ReCreateListView rebuilds the list view
 * whenever the filter changes, and AdjustSplitter lays it out inside the top split panel.
 */
namespace Talnelio.Common.ExecutionReport
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using System.Xml;
    using Talnelio.Common.MessageBoxes;
    using Talnelio.Common.Windows;
    using Utils = Talnelio.Common.Utils;

    public partial class ExecutionReportViewPanel : UserControl
    {
        private ImageList imageListView;
        private ColumnHeader columnHeaderMessage;
        private ColumnHeader columnHeaderErrorCode;
        private global::System.ComponentModel.IContainer components;
        private CheckBox checkBoxRemoveDetail;
        private Button buttonSave;
        /// <summary>
        /// The report being shown. Only the Report setter, which also moves the Modified
        /// subscription, changes it.
        /// </summary>
        private IExecutionReport executionReport;
        private ListViewVirtualModeFiltered listViewReport;
        private ColumnHeader columnHeaderTixml;
        private ColumnHeader columnHeaderMsg;
        private TabControl tabControlView;
        private TabPage tabPageView;
        private Label labelType;
        private Label labelTimestamp;
        private Label labelDescription;
        private Panel panelDetail;
        private TabPage tabPageDetail;
        private Label labelDetails;
        private TextBox textBoxDetail;
        private SplitContainer splitContainerReport;
        private Label labelTimestampValue;
        private Label labelTypeValue;
        private Label labelDetailsValue;
        private Label labelDescriptionValue;
        private TextBox textBoxExceptionTimestamp;
        private TextBox textBoxType;
        private TextBox textBoxErrorDetails;
        private TextBox textBoxDescription;
        private bool autoFitColumns;
        /// <summary>
        /// Maps an error code to its explanation lines, loaded by InjectFromXmlFile. Once loaded,
        /// even as empty, it is not reloaded lazily.
        /// </summary>
        private Dictionary<int, string[]> _parsed_xml_by_code_dic;
        private CheckBox checkBoxWarnings;
        /// <summary>
        /// Maps a compiled message pattern to its error code. Regex keys compare by reference, so
        /// two children with identical text both keep their own entry.
        /// </summary>
        private Dictionary<Regex, int> _compiled_regex_to_code_dic;
        private const string USERNAME_TIXML = @"\$USERNAME\$";
        private const string URL_TIXML = @"\$URLPATTERN\$";
        private const string IP_TIXML = @"\$IPPATTERN\$";
        private const string TIME_TIXML = @"\$TIMEPATTERN\$";
        private const string NAME_TIXML = @"\$NAME\$";
        private const string SITE_URL_TIXML = @"\$SITEURL\$";
        private const string PROPERTY_URL_TIXML = @"\$PROPERTYNAME\$";
        private const string NT_USER_REGEX = @"[\w\._-]+\\[\w\._-]+";
        private const string URL_REGEX_2 = @"([A-Za-z][A-Za-z0-9+.-]{1,120}:[A-Za-z0-9/](([A-Za-z0-9$_.+!*,;/?:@&~=-])|%[A-Fa-f0-9]{2}){1,333}(#([a-zA-Z0-9][a-zA-Z0-9$_.+!*,;/?:@&~=%-]{0,1000}))?)";
        private const string IP_REGEX = @"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\:([0-9]*)\b";
        private const string TIME_REGEX = @"\b([0-9]{2})\:([0-9]{2})\:([0-9]{2})(\.([0-9]*))?\b";
        private const string ANY_REGEX = ".*?";
        private const string URL_REGEX = @"([A-Za-z]*)://([A-Za-z0-9/]+)([0-9/:]*)";
        /// <summary>
        /// Every entry received, in arrival order. Index i of the list view is index i of whichever
        /// of these three lists the check boxes select.
        /// </summary>
        private List<IExecutionReportEntry> _listViewData = new List<IExecutionReportEntry>();
        /// <summary>
        /// Entries whose type is not Warning, Info, Pause, Resume or Success, such as Error and
        /// Fatal.
        /// </summary>
        private List<IExecutionReportEntry> _listViewDataErrors = new List<IExecutionReportEntry>();
        private List<IExecutionReportEntry> _listViewDataWarnings = new List<IExecutionReportEntry>();

        public ExecutionReportViewPanel()
        {
            try
            {
                // An ApplicationException thrown while building the controls is swallowed, so the
                // panel is still created, but possibly only partly laid out.
                this.InitializeComponent();
            }
            catch (ApplicationException)
            {
            }
        }

        public ExecutionReportViewPanel(IExecutionReport report) : this()
        {
            if (report != null)
            {
                // A null report leaves the panel empty; the explanation tables below are loaded
                // either way.
                this.Report = report;
            }

            // Both tables are loaded at construction so that selecting a row does not have to
            // parse the XML. The lookup methods reload only if a table is still null.
            this.InjectFromXmlFile(Utils.GetErrorExplanations());
            this.InjectCompiledRegexFromXmlFile(Utils.GetErrorPatterns());
        }
        
        public IExecutionReport Report
        {
            get
            {
                return this.executionReport;
            }
            set
            {
                // Assigning the same report again does nothing, so existing rows are not cleared
                // and rebuilt.
                if (this.executionReport == value)
                {
                    return;
                }
                // The lists are replaced before the new report is hooked, so entries from the old
                // report never mix with the new ones.
                this._listViewData = new List<IExecutionReportEntry>();
                this._listViewDataErrors = new List<IExecutionReportEntry>();
                this._listViewDataWarnings = new List<IExecutionReportEntry>();
                if (this.executionReport != null)
                {
                    // The handler is removed from the old report first, so a later change to that
                    // report cannot add rows to this panel.
                    this.executionReport.Modified -= new EventHandler<ExecutionReportEventArgs>(this.Report_Modified);
                }
                this.executionReport = value;
                if (this.executionReport != null)
                {
                    this.executionReport.Modified += new EventHandler<ExecutionReportEventArgs>(this.Report_Modified);
                }
                this.AppendEntries();
            }
        }

        public bool AutoFitColumns
        {
            get
            {
                return this.autoFitColumns;
            }
            set
            {
                this.autoFitColumns = value;
                this.ResizeColumns();
            }
        }

        private void AppendEntries()
        {
            // Re-posts itself to the UI thread when called from another thread, because it changes
            // check boxes and list view state.
            if (this.InvokeRequired)
            {
                base.BeginInvoke(new MethodInvoker(this.AppendEntries));
                return;
            }
            if ((this.executionReport != null) && (this.executionReport.Entries.Count > 0))
            {
                // Setting this to false clears the errors-only filter, and through its
                // CheckedChanged handler rebuilds the list view when the value actually changes.
                this.ShowErrorsOnly = false;
                // Existing entries are loaded only when nothing has been collected yet, so entries
                // the Modified event already delivered are not added twice.
                if (this._listViewData.Count == 0)
                {
                    // Passes a copy of the report's entries through the same path as a live
                    // Modified event, so the bucketing rules stay in one place.
                    this.Report_Modified(this, new ExecutionReportEventArgs(new List<IExecutionReportEntry>(this.executionReport.Entries)));
                }
            }
        }

        private void Report_Modified(object sender, ExecutionReportEventArgs e)
        {
            // A notification without entries is ignored before any thread switch.
            if (e.Entries == null)
            {
                return;
            }
            // Events can be raised on a worker thread. The call is re-posted to the control's
            // thread, and also to the list view's own thread if that differs, before any list is
            // touched.
            if (this.InvokeRequired)
            {
                base.BeginInvoke(new EventHandler<ExecutionReportEventArgs>(this.Report_Modified), new object[] { sender, e });
                return;
            }
            if (this.listViewReport.InvokeRequired)
            {
                this.listViewReport.BeginInvoke(new EventHandler<ExecutionReportEventArgs>(this.Report_Modified), new object[] { sender, e });
                return;
            }
            // Every entry goes into the full list. Warnings also go into the warnings list, and
            // every other type except Info, Pause, Resume and Success goes into the errors list.
            // For example, a batch of Info, Warning and Fatal adds 3, 1 and 1 entries to the three
            // lists.
            foreach (ExecutionReportEntry entry in e.Entries)
            {
                this._listViewData.Add(entry);
                if (entry.EntryType == ExecutionReportEntryType.Warning)
                {
                    this._listViewDataWarnings.Add(entry);
                }
                else if ((entry.EntryType != ExecutionReportEntryType.Info) && (entry.EntryType != ExecutionReportEntryType.Pause) && (entry.EntryType != ExecutionReportEntryType.Resume) && (entry.EntryType != ExecutionReportEntryType.Success))
                {
                    this._listViewDataErrors.Add(entry);
                }
            }
            // Only the virtual size is updated; rows are fetched on demand through
            // listViewReport_RetrieveVirtualItem. The errors filter is checked first, as in
            // databind and RetrieveVirtualItem, so all three read the same list.
            if (this.checkBoxRemoveDetail.Checked)
            {
                this.listViewReport.VirtualListSize = this._listViewDataErrors.Count;
            }
            else if (this.checkBoxWarnings.Checked)
            {
                this.listViewReport.VirtualListSize = this._listViewDataWarnings.Count;
            }
            else
            {
                this.listViewReport.VirtualListSize = this._listViewData.Count;
            }
        }

        /// <summary>
        /// Unhooks the panel from its report without disposing anything, so a report that outlives
        /// the panel no longer calls back into it.
        /// </summary>
        public void Close()
        {
            if (this.executionReport != null)
            {
                this.executionReport.Modified -= new EventHandler<ExecutionReportEventArgs>(this.Report_Modified);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The handler is removed here as well, because the report may live longer than
                // this control.
                IExecutionReport report = this.executionReport;
                if (report != null)
                {
                    this.executionReport.Modified -= new EventHandler<ExecutionReportEventArgs>(this.Report_Modified);
                }
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void listViewReport_SelectedIndexChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // ItemIndex is a position in the currently filtered list, not in the report.
            this.databind(e.ItemIndex);
        }

        /// <summary>
        /// Fills the detail pane for row itemIndex of the active list. It takes the type,
        /// description and timestamp from the entry, then builds the explanation text from
        /// exception data. Explanations from explicit codes come first, then explanations found by
        /// matching descriptions, then the raw description as a last fallback.
        /// </summary>
        private void databind(int itemIndex)
        {
            IExecutionReportEntry entry;
            if (this.checkBoxRemoveDetail.Checked)
            {
                entry = this._listViewDataErrors[itemIndex];
            }
            else if (this.checkBoxWarnings.Checked)
            {
                entry = this._listViewDataWarnings[itemIndex];
            }
            else
            {
                entry = this._listViewData[itemIndex];
            }
            if (entry == null)
            {
                return;
            }

            DateTime timeStamp = entry.TimeStamp;
            this.textBoxType.Text = entry.EntryType.ToString();
            this.textBoxDescription.Text = entry.Description;
            this.textBoxExceptionTimestamp.Text = timeStamp.ToString();

            XmlNode exceptionsNode = null;
            // Info entries get no exception lookup, so exceptionsNode stays null and the pane
            // falls through to the description fallback.
            if (entry.EntryType != ExecutionReportEntryType.Info)
            {
                DateTime previousTimeStamp = DateTime.MinValue;
                IExecutionReportEntry previous;
                // The previous entry sets the start of the time span. The error list is searched
                // when errors-only is set, and the warnings list in every other case, including
                // the unfiltered view.
                if (this.checkBoxRemoveDetail.Checked)
                {
                    previous = this.GetPreviousErrorEntry(entry);
                }
                else
                {
                    previous = this.GetPreviousWarningEntry(entry);
                }
                // With no previous entry, DateTime.MinValue is used, so the span covers everything
                // up to this entry's time.
                if (previous != null)
                {
                    previousTimeStamp = previous.TimeStamp;
                }
                exceptionsNode = Utils.GetAllExceptionsFromTimeSpan(previousTimeStamp, timeStamp);
                // When the time-span lookup finds no records, the exceptions attached to the entry
                // itself are used instead.
                if (exceptionsNode.ChildNodes.Count == 0)
                {
                    exceptionsNode = this.CreateExceptionsNode(entry);
                }
            }

            List<int> codes = new List<int>();
            // Fills codes with every Code attribute found. It also writes the formatted exception
            // lines into textBoxDetail as a side effect.
            List<string> descriptions = this.ParseExceptionParameters(exceptionsNode, codes, entry);
            string[] descriptionDetails = this.GetDescription(descriptions);
            string[] codeDetails = this.GetDetails(codes);
            if ((codeDetails != null) && (codeDetails.Length != 0))
            {
                this.textBoxErrorDetails.Lines = codeDetails;
                return;
            }
            if ((descriptionDetails != null) && (descriptionDetails.Length != 0))
            {
                this.textBoxErrorDetails.Lines = descriptionDetails;
                return;
            }
            List<string> fallback = new List<string>();
            // The same type-separator-message key shape as ParseExceptionParameters builds, here
            // with an empty type, so GetErrorGroupKey can still match patterns whose ExceptionType
            // is empty.
            fallback.Add(@"\$  " + entry.Description);
            this.textBoxErrorDetails.Lines = this.GetDescription(fallback);
        }

        /// <summary>
        /// Builds a detached element in the same shape that ParseExceptionParameters reads. Each
        /// child carries Message, TimeStamp and ExceptionType attributes and the stack trace as
        /// text. No Code attribute is written, so these records contribute no codes. With no
        /// related exceptions the element has no children.
        /// </summary>
        private XmlNode CreateExceptionsNode(IExecutionReportEntry data)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode parent = doc.CreateElement("tempNode");
            if (data.RelatedExceptions.Count > 0)
            {
                foreach (Exception exception in data.RelatedExceptions)
                {
                    XmlNode node = doc.CreateElement("ErrorMessage");
                    // Every child gets the entry's timestamp, not a time of its own, because
                    // Exception carries no time.
                    DateTime time = data.TimeStamp;
                    string timeText = time.ToString();
                    string message = exception.Message;
                    string exceptionType = exception.GetType().ToString();
                    XmlAttribute messageAttribute = doc.CreateAttribute("Message");
                    messageAttribute.Value = message;
                    node.Attributes.Append(messageAttribute);
                    XmlAttribute timeAttribute = doc.CreateAttribute("TimeStamp");
                    timeAttribute.Value = timeText;
                    node.Attributes.Append(timeAttribute);
                    XmlAttribute typeAttribute = doc.CreateAttribute("ExceptionType");
                    typeAttribute.Value = exceptionType;
                    node.Attributes.Append(typeAttribute);
                    node.InnerText = exception.StackTrace;
                    parent.AppendChild(node);
                }
            }
            return parent;
        }

        /// <summary>
        /// Same as GetDetailsFromDescriptions, but an empty result becomes null, so callers only
        /// need a single null-or-empty check.
        /// </summary>
        private string[] GetDescription(List<string> descriptionList)
        {
            string[] strArray = this.GetDetailsFromDescriptions(descriptionList);
            if ((strArray != null) && (strArray.Length > 0))
            {
                return strArray;
            }
            return null;
        }

        /// <summary>
        /// Collects the explanation lines for the given codes in code order. Codes missing from the
        /// table, empty lines and repeated lines are skipped. For example, codes 7 and 7 give code
        /// 7's lines once. Returns an empty array when no code is known, and null only for an empty
        /// input.
        /// </summary>
        private string[] GetDetails(List<int> vec)
        {
            if (vec.Count <= 0)
            {
                return null;
            }
            // Lazy load in case the table was never built, for example when only the parameterless
            // constructor ran.
            if (this._parsed_xml_by_code_dic == null)
            {
                this.InjectFromXmlFile(Utils.GetErrorExplanations());
            }
            List<string> source = new List<string>();
            foreach (int code in vec)
            {
                if (!this._parsed_xml_by_code_dic.ContainsKey(code))
                {
                    continue;
                }
                for (int i = 0; i < this._parsed_xml_by_code_dic[code].Length; i++)
                {
                    if (!string.IsNullOrEmpty(this._parsed_xml_by_code_dic[code][i]) && !source.Contains(this._parsed_xml_by_code_dic[code][i]))
                    {
                        source.Add(this._parsed_xml_by_code_dic[code][i]);
                    }
                }
            }
            return source.ToArray();
        }

        /// <summary>
        /// Maps each description to a code through GetErrorGroupKey, then gathers that code's lines
        /// with the same skipping of empty and repeated lines as GetDetails. An unmatched
        /// description yields -1, which is looked up like any other code.
        /// </summary>
        private string[] GetDetailsFromDescriptions(List<string> descriptionList)
        {
            if (descriptionList.Count <= 0)
            {
                return null;
            }
            if (this._parsed_xml_by_code_dic == null)
            {
                this.InjectFromXmlFile(Utils.GetErrorExplanations());
            }
            List<string> list = new List<string>();
            foreach (string description in descriptionList)
            {
                int code = this.GetErrorGroupKey(description);
                if (!this._parsed_xml_by_code_dic.ContainsKey(code))
                {
                    continue;
                }
                for (int j = 0; j < this._parsed_xml_by_code_dic[code].Length; j++)
                {
                    if (!string.IsNullOrEmpty(this._parsed_xml_by_code_dic[code][j]) && !list.Contains(this._parsed_xml_by_code_dic[code][j]))
                    {
                        list.Add(this._parsed_xml_by_code_dic[code][j]);
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Returns the code of the first regex, in the dictionary's enumeration order, that matches
        /// the trimmed message, or -1 when none matches.
        /// </summary>
        private int GetErrorGroupKey(string errorMessage)
        {
            if (this._compiled_regex_to_code_dic == null)
            {
                this.InjectCompiledRegexFromXmlFile(Utils.GetErrorPatterns());
            }
            foreach (KeyValuePair<Regex, int> pair in this._compiled_regex_to_code_dic)
            {
                if (!pair.Key.IsMatch(errorMessage.Trim()))
                {
                    continue;
                }
                return pair.Value;
            }
            return -1;
        }

        private void InjectFromXmlFile(XmlNode node)
        {
            // The table is replaced before the null checks, so an empty or missing XML leaves an
            // empty table rather than null, and the lazy reloads do not run again.
            this._parsed_xml_by_code_dic = new Dictionary<int, string[]>();
            if (node == null)
            {
                return;
            }
            if ((node.ChildNodes == null) || (node.ChildNodes.Count <= 0))
            {
                return;
            }
            foreach (XmlNode childNode in node.ChildNodes)
            {
                string[] explanationLines;
                int result = -1;
                // Each child needs a Code attribute and at least one child node. A Code that does
                // not parse still has its text processed, but the entry is dropped at the end.
                bool success = int.TryParse(childNode.Attributes["Code"].Value, out result);
                string text = childNode.ChildNodes[0].InnerText;
                // These are verbatim strings, so what is removed is the two-character text
                // backslash-r or backslash-n, not real line breaks.
                while (text.Contains(@"\r"))
                {
                    text = text.Replace(@"\r", string.Empty);
                }
                while (text.Contains(@"\n"))
                {
                    text = text.Replace(@"\n", string.Empty);
                }
                text = text.Trim();
                // Text holding the two-character marker backslash-bar is split with
                // StringSplits.NewLine into separately trimmed lines; other text becomes a single
                // line.
                if (text.Contains(@"\|"))
                {
                    string[] parts = text.Split(StringSplits.NewLine);
                    explanationLines = new string[parts.Length];
                    for (int j = 0; j < parts.Length; j++)
                    {
                        explanationLines[j] = parts[j].Trim();
                    }
                }
                else
                {
                    explanationLines = new string[] { text };
                }
                if (success)
                {
                    // A code that appears twice keeps the lines of its last occurrence.
                    this._parsed_xml_by_code_dic[result] = explanationLines;
                }
            }
        }

        private void InjectCompiledRegexFromXmlFile(XmlNode node)
        {
            // Builds one regex per child: the ExceptionType attribute, the separator and the
            // trimmed text, to match keys shaped like those in ParseExceptionParameters.
            this._compiled_regex_to_code_dic = new Dictionary<Regex, int>();
            foreach (XmlNode childNode in node.ChildNodes)
            {
                int errorCode = -1;
                string parameterName = childNode.Attributes["ExceptionType"].Value;
                string inputText = childNode.ChildNodes[0].InnerText;
                // Regex.Escape turns each $ into \$, so a placeholder such as $USERNAME$ in the
                // text appears as \$USERNAME\$ in the escaped pattern. The Replace calls below
                // search for that escaped form and swap in real subpatterns.
                string pattern = Regex.Escape(parameterName + @"\$  " + inputText.Trim());
                // A timestamp placeholder becomes a lazy match of any text.
                pattern = pattern.Replace(@"\$TIMESTAMP\$", ".*?");
                // The user placeholder becomes a domain-backslash-user form made of word
                // characters, dots, underscores and hyphens.
                pattern = pattern.Replace(@"\$USERNAME\$", @"[\w\._-]+\\[\w\._-]+");
                pattern = pattern.Replace(@"\$URLPATTERN\$", @"([A-Za-z][A-Za-z0-9+.-]{1,120}:[A-Za-z0-9/](([A-Za-z0-9$_.+!*,;/?:@&~=-])|%[A-Fa-f0-9]{2}){1,333}(#([a-zA-Z0-9][a-zA-Z0-9$_.+!*,;/?:@&~=%-]{0,1000}))?)");
                // The IP placeholder becomes a dotted IPv4 address with each octet limited to
                // 0–255, followed by a colon and optional port digits.
                pattern = pattern.Replace(@"\$IPPATTERN\$", @"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\:([0-9]*)\b");
                // The time placeholder becomes hh:mm:ss with an optional fractional part.
                pattern = pattern.Replace(@"\$TIMEPATTERN\$", @"\b([0-9]{2})\:([0-9]{2})\:([0-9]{2})(\.([0-9]*))?\b");
                pattern = pattern.Replace(SITE_URL_TIXML, URL_REGEX);
                pattern = pattern.Replace(PROPERTY_URL_TIXML, ANY_REGEX);
                // Puts the translated pattern between fixed lookahead prefix and suffix parts
                // before compiling. GetErrorGroupKey then matches the result against trimmed
                // description keys.
                pattern = @"(\S*([@\s])(?=(\$NAME\$))"">" + pattern + @"(?=(\$)))" + @"(\S(?=\<))";
                Regex regex = new Regex(pattern, RegexOptions.Multiline | RegexOptions.Compiled);
                
                // A child whose Code does not parse has its regex built but not stored.
                if (int.TryParse(childNode.Attributes["Code"].Value, out errorCode))
                {
                    this._compiled_regex_to_code_dic[regex] = errorCode;
                }
            }
        }

        /// <summary>
        /// Turns exception records into deduplicated type-separator-message keys for pattern
        /// matching, collects their Code attributes into codes, and shows one formatted line per
        /// distinct key in textBoxDetail. Returns an empty list for a null node and clears the
        /// detail box first in every case.
        /// </summary>
        private List<string> ParseExceptionParameters(XmlNode node, List<int> codes, IExecutionReportEntry entry)
        {
            this.textBoxDetail.Text = string.Empty;
            List<string> source = new List<string>();
            if (node == null)
            {
                return source;
            }
            if (node.ChildNodes == null)
            {
                return source;
            }
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            foreach (XmlNode child in node.ChildNodes)
            {
                string exceptionType = child.Attributes["ExceptionType"].Value;
                string message = child.Attributes["Message"].Value;
                // Code is optional, but when present it must be an integer; a non-numeric value
                // makes int.Parse throw.
                string code = (child.Attributes["Code"] != null) ? child.Attributes["Code"].Value : string.Empty;
                if (!string.IsNullOrEmpty(code))
                {
                    codes.Add(int.Parse(code));
                }
                // TimeStamp is parsed with Convert.ToDateTime, so it must be in a form the current
                // culture accepts.
                DateTime time = Convert.ToDateTime(child.Attributes["TimeStamp"].Value);
                string line = string.Format(@"\${0}\$   {1} {2}", time.ToString("dd-MM-yyyy;HH:mm"), exceptionType, message);
                string item = exceptionType + @"\$  " + message;
                // Only the first record for a key is kept. For example, two records with the same
                // type and message at different times show only the earlier line.
                if (!source.Contains(item))
                {
                    parameters[item] = line;
                    source.Add(item);
                }
            }
            // With no records at all, a Warning or Error still gets a key made from its
            // description with an empty type. This key goes to pattern matching only, not to the
            // detail box.
            if ((node.ChildNodes.Count == 0) && ((entry.EntryType == ExecutionReportEntryType.Warning) || (entry.EntryType == ExecutionReportEntryType.Error)))
            {
                string item = @"\$  " + entry.Description;
                if (!source.Contains(item))
                {
                    source.Add(item);
                }
            }
            // Each shown line is followed by a blank line. For example, 2 distinct records fill 4
            // slots: line, "", line, "". When only the description key was added, the array has 2
            // slots and shows nothing.
            string[] strArray = new string[source.Count * 2];
            int index = 0;
            foreach (KeyValuePair<string, string> pair in parameters)
            {
                strArray[index] = pair.Value;
                strArray[++index] = string.Empty;
                index++;
            }
            this.textBoxDetail.Lines = strArray;
            return source;
        }

        /// <summary>
        /// Finds the warning before current in the warnings list by reference. If current is first,
        /// the first entry of the whole report is used instead, so the time span starts at the
        /// report's start. If current is not in the list, the last warning is returned. For
        /// example, with warnings W1, W2 and W3, W3 gives W2.
        /// </summary>
        private IExecutionReportEntry GetPreviousWarningEntry(IExecutionReportEntry current)
        {
            IExecutionReportEntry previous = null;
            bool first = true;
            for (int i = 0; i < this._listViewDataWarnings.Count; i++)
            {
                IExecutionReportEntry entry = this._listViewDataWarnings[i];
                if (entry == null)
                {
                    continue;
                }
                // The first non-null entry is the starting candidate, so a match at index 0 always
                // has a value before the override below.
                if (first)
                {
                    previous = entry;
                    first = false;
                }
                if (entry == current)
                {
                    if ((i == 0) && (this._listViewData != null) && (this._listViewData.Count > 0))
                    {
                        // The as cast gives null for an entry that is not an ExecutionReportEntry,
                        // and databind then falls back to DateTime.MinValue.
                        previous = this._listViewData[0] as ExecutionReportEntry;
                    }
                    return previous;
                }
                if (entry.EntryType != ExecutionReportEntryType.Info)
                {
                    previous = entry;
                }
            }
            return previous;
        }

        /// <summary>
        /// Same search as GetPreviousWarningEntry, over the errors list. For errors E1 and E2, E2
        /// gives E1, and E1 gives the report's first entry.
        /// </summary>
        private IExecutionReportEntry GetPreviousErrorEntry(IExecutionReportEntry current)
        {
            IExecutionReportEntry previous = null;
            bool first = true;
            for (int i = 0; i < this._listViewDataErrors.Count; i++)
            {
                IExecutionReportEntry entry = this._listViewDataErrors[i];
                if (entry == null)
                {
                    continue;
                }
                if (first)
                {
                    previous = entry;
                    first = false;
                }
                if (entry == current)
                {
                    if ((i == 0) && (this._listViewData != null) && (this._listViewData.Count > 0))
                    {
                        previous = this._listViewData[0] as ExecutionReportEntry;
                    }
                    return previous;
                }
                if (entry.EntryType != ExecutionReportEntryType.Info)
                {
                    previous = entry;
                }
            }
            return previous;
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            try
            {
                saveFileDialog.Filter = "Log files (*.log)|*.log";
                if (saveFileDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                // Writes every entry of the report, not the filtered list. Only the errors-only
                // box changes the output: it drops Info entries but keeps warnings, successes,
                // pauses and resumes.
                bool includeInfo = !this.checkBoxRemoveDetail.Checked;
                try
                {
                    // The file is overwritten, not appended to. An I/O error is reported in a
                    // message box instead of being raised to the caller.
                    using (StreamWriter writer = new StreamWriter(saveFileDialog.FileName, false))
                    {
                        if ((this.executionReport != null) && (this.executionReport.Count > 0))
                        {
                            foreach (IExecutionReportEntry entry in this.executionReport.Entries)
                            {
                                if ((entry.EntryType != ExecutionReportEntryType.Info) || includeInfo)
                                {
                                    // One tab-separated line per entry: timestamp, type,
                                    // description.
                                    writer.WriteLine("{0}\t{1}\t{2}", entry.TimeStamp, entry.EntryType, entry.Description);
                                }
                            }
                        }
                        writer.Flush();
                    }
                }
                catch (Exception exception)
                {
                    MessageBoxManager.Instance.Show(this, "ErrorHasOccured", new object[] { exception.Message });
                }
            }
            finally
            {
                // The dialog is disposed whether the user cancels, the write fails or the write
                // succeeds.
                if (saveFileDialog != null)
                {
                    saveFileDialog.Dispose();
                }
            }
        }

        private void ExecutionReportViewPanel_Resize(object sender, EventArgs e)
        {
            this.ResizeColumns();
            this.AdjustSplitter();
        }

        private void ResizeColumns()
        {
        }

        public bool ShowErrorsOnly
        {
            get
            {
                // Reads the errors-only box directly, so it agrees with whatever the user last
                // clicked.
                return this.checkBoxRemoveDetail.Checked;
            }
            set
            {
                // Setting a different value raises CheckedChanged, which rebuilds the list view;
                // setting the same value does not.
                this.checkBoxRemoveDetail.Checked = value;
            }
        }

        private void checkBoxRemoveDetail_CheckedChanged(object sender, EventArgs e)
        {
            if (this.checkBoxRemoveDetail.Checked)
            {
                // The two filters exclude each other. Clearing the other box raises its own
                // handler, so switching directly from one filter to the other rebuilds the list
                // view twice.
                this.checkBoxWarnings.Checked = false;
            }
            this.ReCreateListView();
        }

        private void checkBoxWarnings_CheckedChanged(object sender, EventArgs e)
        {
            if (this.checkBoxWarnings.Checked)
            {
                this.checkBoxRemoveDetail.Checked = false;
            }
            this.ReCreateListView();
        }

        /// <summary>
        /// Replaces the list view with a fresh virtual-mode instance that uses the shared column
        /// headers and image list. It reattaches the handlers and sizes it to the active list. It
        /// runs at the end of InitializeComponent and after every filter change, so the
        /// designer-built instance never stays on screen.
        /// </summary>
        public void ReCreateListView()
        {
            // Handlers are detached before disposal, so the old instance cannot call back into the
            // panel.
            this.listViewReport.RetrieveVirtualItem -= new RetrieveVirtualItemEventHandler(this.listViewReport_RetrieveVirtualItem);
            this.listViewReport.ItemSelectionChanged -= new ListViewItemSelectionChangedEventHandler(this.listViewReport_SelectedIndexChanged);
            this.splitContainerReport.SuspendLayout();
            this.splitContainerReport.Panel1.Controls.Remove(this.listViewReport);
            this.listViewReport.Dispose();
            this.listViewReport = new ListViewVirtualModeFiltered();
            this.listViewReport.Location = new Point(15, 8);
            this.columnHeaderTixml.Text = "Type";
            this.columnHeaderMsg.Text = "Description";
            this.listViewReport.Columns.AddRange(new ColumnHeader[] { this.columnHeaderTixml, this.columnHeaderMsg });
            this.listViewReport.FullRowSelect = true;
            this.listViewReport.MultiSelect = false;
            this.listViewReport.Name = "listViewReport";
            this.listViewReport.TabIndex = 6;
            this.listViewReport.UseCompatibleStateImageBehavior = false;
            this.listViewReport.View = System.Windows.Forms.View.Details;
            this.listViewReport.SmallImageList = this.imageListView;
            this.listViewReport.VirtualMode = true;
            this.listViewReport.RetrieveVirtualItem += new RetrieveVirtualItemEventHandler(this.listViewReport_RetrieveVirtualItem);
            this.listViewReport.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(this.listViewReport_SelectedIndexChanged);
            this.splitContainerReport.Panel1.Controls.Add(this.listViewReport);
            this.listViewReport.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            this.splitContainerReport.ResumeLayout(true);
            // The null checks cover a call from InitializeComponent before field initializers
            // could have run; the errors box takes precedence here as elsewhere.
            if (this.checkBoxRemoveDetail.Checked)
            {
                this.listViewReport.VirtualListSize = (this._listViewDataErrors == null) ? 0 : this._listViewDataErrors.Count;
            }
            else if (this.checkBoxWarnings.Checked)
            {
                this.listViewReport.VirtualListSize = (this._listViewDataWarnings == null) ? 0 : this._listViewDataWarnings.Count;
            }
            else
            {
                this.listViewReport.VirtualListSize = (this._listViewData == null) ? 0 : this._listViewData.Count;
            }
            this.AdjustSplitter();
        }

        /// <summary>
        /// Fits the list view into the top split panel with 15 px side margins and room below for
        /// the check box and button. For example, a 460 x 381 panel with a 23 px button gives a 430
        /// x 334 list. The check box then sits at 350, the button at 346, and the button's left
        /// edge at 357, so its right edge lines up with the list's at 445.
        /// </summary>
        private void AdjustSplitter()
        {
            this.splitContainerReport.Size = this.Size;
            this.splitContainerReport.Dock = DockStyle.Fill;
            this.listViewReport.Size = new System.Drawing.Size(this.splitContainerReport.Panel1.Width - 30, this.splitContainerReport.Panel1.Height - this.buttonSave.Height - 24);
            this.listViewReport.Location = new System.Drawing.Point(15, 8);
            this.columnHeaderTixml.Width = 77;
            // The message column takes the list width less 100, leaving room for the 77 px type
            // column and the scroll bar.
            this.columnHeaderMsg.Width = this.listViewReport.Width - 100;
            this.listViewReport.Margin = new System.Windows.Forms.Padding(15, 8, 15, 12);
            this.checkBoxRemoveDetail.Top = this.listViewReport.Height + this.listViewReport.Top + 8;
            this.buttonSave.Top = this.checkBoxRemoveDetail.Top - 4;
            this.buttonSave.Left = this.listViewReport.Width + this.listViewReport.Left - this.buttonSave.Width;
        }

        /// <summary>
        /// Supplies row e.ItemIndex from the active list, with the type name and image index. An
        /// unknown type returns without setting e.Item. Any exception, such as an index past a list
        /// that has just been replaced, gives a blank row with image 1 instead of failing the
        /// paint.
        /// </summary>
        private void listViewReport_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            try
            {
                IExecutionReportEntry entry;
                if (this.checkBoxRemoveDetail.Checked)
                {
                    entry = this._listViewDataErrors[e.ItemIndex];
                }
                else if (this.checkBoxWarnings.Checked)
                {
                    entry = this._listViewDataWarnings[e.ItemIndex];
                }
                else
                {
                    entry = this._listViewData[e.ItemIndex];
                }

                string typeText;
                int imageIndex;
                // imageIndex indexes imageListView. Image 0 is not used for any entry type here.
                switch (entry.EntryType)
                {
                    case ExecutionReportEntryType.Info:
                        typeText = "Info";
                        imageIndex = 1;
                        break;

                    case ExecutionReportEntryType.Warning:
                        typeText = "Warning";
                        imageIndex = 2;
                        break;

                    case ExecutionReportEntryType.Error:
                        typeText = "Error";
                        imageIndex = 3;
                        break;

                    case ExecutionReportEntryType.Fatal:
                        typeText = "Fatal";
                        imageIndex = 4;
                        break;

                    case ExecutionReportEntryType.Success:
                        typeText = "Success";
                        imageIndex = 5;
                        break;

                    case ExecutionReportEntryType.Pause:
                        typeText = "Pause";
                        imageIndex = 6;
                        break;

                    case ExecutionReportEntryType.Resume:
                        typeText = "Resume";
                        imageIndex = 7;
                        break;

                    default:
                        return;
                }
                e.Item = new ListViewItem(new string[] { typeText, entry.Description }, imageIndex);
            }
            catch
            {
                e.Item = new ListViewItem(new string[] { "", "" }, 1);
            }
        }
    }
}

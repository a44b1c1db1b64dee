/*
 * Checks that the items listed in CSV verification files reached their SharePoint lists, and
 * writes one CSV report per list. Verify usually runs on a background task started by
 * StartVerification. For each file it reads the first row for the target site and list, the second
 * row for column names, and then queues data rows into batches. Each full batch becomes one
 * OR-combined CAML query, and ItemPropertyVerification compares every source row with its matching
 * target row by ACL and field values. Results go out through events and report rows, and the
 * VerificationType decides which files, lines and report files are used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Threading;
using Talnelio.Common;
using Talnelio.Common.Security;
using System.Net;
using Talnelio.Common.PnPCoreHandler;
using Talnelio.Common.OnlineCommonUtils;
using System.Threading.Tasks;

namespace Talnelio.PostMigration.Verification
{
    public class PostMigrationVerification
    {
        /// <summary>
        /// Every event is raised synchronously on the thread running Verify, which after
        /// StartVerification is a thread-pool task rather than the caller's thread.
        /// </summary>
        public event EventHandler<VerificationEventArgs> Completed;
        public event EventHandler<VerificationEventArgs> Started;
        public event EventHandler<VerificationEventArgs> Progressed;
        public event EventHandler<VerificationEventArgs> PermissionFailed;
        public event EventHandler<VerificationEventArgs> TaskFailed;
        public event EventHandler<VerificationEventArgs> PartiallyFailed;
        public event EventHandler<VerificationEventArgs> AClFailed;
        public event EventHandler<VerificationEventArgs> MetadataFailed;
        public event EventHandler<VerificationEventArgs> Succeed;
        /// <summary>
        /// StartVerification creates it and PauseVerification cancels it, so PauseVerification
        /// throws on the null field unless StartVerification ran first.
        /// </summary>
        private CancellationTokenSource _tc;
        private string[] _verificationFiles; // Files for verification which are dependent on VerificationType
        private string _reportDirectory;
        private int _workId;
        private VerificationExtraData _extraData;
        private VerificationType _type;


        /// <summary>
        /// Target list field that holds each item's source URL. It is used both as the CAML filter
        /// field and as the key for matching returned rows back to source rows.
        /// </summary>
        private string _itemSearchProperty = "_tzSourceUrl";
        private Dictionary<string, string> CharacterToEscape = new Dictionary<string, string>
        {
            {"&","&amp;"},
        };

        /// <summary>
        /// Maps characters in a column name to their _xHHHH_ internal-name form, e.g. "Due Date"
        /// becomes "Due_x0020_Date". The replacements contain only letters, digits and underscores,
        /// none of which are keys, so the order in which entries are applied does not change the
        /// result.
        /// </summary>
        private Dictionary<string, string> InvalidPropertyNameMapper = new Dictionary<string, string>
        {
            {" ","_x0020_"},
            {":","_x003a_" },
            {"-","_x002d_"},
            {"{","_x007b_"},
            {"}","_x007d_"},
            {"@","_x0040_"},
            {"#","_x0023_"},
            {"$","_x0024_"},
            {"%","_x0025_"},
            {"^","_x005e_"},
            {"&","_x0026_"},
            {"*","_x002a_"},
            {"(","_x0028_"},
            {")","_x0029_"},
            {@"\","_x005c_"},
            {";","_x003b_"},
            {"\"","_x0022_"},
            {"'","_x0027_"},
            {"<","_x003c_"},
            {">","_x003e_"},
            {",","_x002c_"},
            {".","_x002e_"},
            {"?","_x003f_"},
            {"/","_x002f_"},
            {"+","_x002b_"}
        };

        /// <summary>
        /// Holds one writer per target list name, shared by every file that names the same list.
        /// The writers stay open across files and are closed after the last file or on
        /// cancellation.
        /// </summary>
        private Dictionary<string, StreamWriter> _reportWriters = new Dictionary<string, StreamWriter>();
        /// <summary>
        /// Data-row count per file, filled by GetTotalItemsCount. Verify uses it as a countdown to
        /// detect the last row of a file.
        /// </summary>
        private Dictionary<string, int> _verificationFilesToLines = new Dictionary<string, int>();

        public PostMigrationVerification(string[] verificationFiles, string reportDirectory, int workId, VerificationType type, VerificationExtraData extraData)
        {
            _verificationFiles = verificationFiles;
            _reportDirectory = reportDirectory;
            _workId = workId;
            _extraData = extraData;
            _type = type;
        }

        /// <summary>
        /// Returns at once while Verify runs on a thread-pool task. The token given to StartNew
        /// only stops the task from starting if cancellation came first; once running, Verify polls
        /// the token itself.
        /// </summary>
        public void StartVerification()
        {
            _tc = new CancellationTokenSource();
            var ct = _tc.Token;
            Task.Factory.StartNew(() => { Verify(ct); }, ct);
        }
        /// <summary>
        /// Verify checks the token only after a batch has been verified, so the current batch is
        /// finished and reported before the writers close; Completed is not raised on a pause.
        /// </summary>
        public void PauseVerification()
        {
            _tc.Cancel();
        }

        /// <summary>
        /// Can also be called directly to run synchronously on the caller's thread.
        /// </summary>
        public void Verify(CancellationToken ct)
        {
            // Raise count event.
            int total = GetTotalItemsCount();
            // When no file has any data rows, neither Started nor Completed is raised.
            if (total > 0)
            {
                RaiseStarted(total);
                // prepare files for resume and retry functionality
                PrepareValidFiles();

                foreach (var _verificationFile in _verificationFiles)
                {
                    // 1-based data-row number, with the connection and header rows not counted. It
                    // is the line stored in UpdateItem and matched against ResumeLine and
                    // RetryFilesAndLines.
                    int currentLine = 0;
                    // Counts down once per data row; reaching zero marks the file's last row,
                    // which forces the pending batch to be sent.
                    int totalLine = _verificationFilesToLines[_verificationFile];

                    // Set from _reportWriters once the connection row names the list; every later
                    // report row of this file goes to it.
                    StreamWriter reportWriter = null;
                    try
                    {
                        // Splits on commas followed by an even number of quotes up to the end of
                        // the line, i.e. commas outside quoted fields: "a,b",c gives "a,b" and c.
                        // Fields keep their surrounding quotes, so every reader trims them.
                        var splitRegex = new Regex(",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))");
                        // Maps column name to column index, built from this file's header row and
                        // shared by every PropertyVerificationItem of the file.
                        var propertyIndexes = new Dictionary<string, int>();

                        // srcProps and filters grow together, one entry per accepted row, and both
                        // are emptied after each batch.
                        List<PropertyVerificationItem> srcProps = new List<PropertyVerificationItem>();
                        List<Dictionary<string, object>> tgtProps = new List<Dictionary<string, object>>();
                        using (var reader = new StreamReader(_verificationFile))
                        {
                            string line;
                            // True means the header row has already been read, so the line is a
                            // data row.
                            bool isHeaderRow = false;
                            string connectionUrl = string.Empty;
                            string connectionListName = string.Empty;
                            List<CAMLFilterParamter> filters = new List<CAMLFilterParamter>();
                            while ((line = reader.ReadLine()) != null)
                            {
                                try
                                {
                                    if (!isHeaderRow)
                                    {
                                        var row = splitRegex.Split(line);
                                        // Both values are empty only before anything has been
                                        // read, so this branch handles the file's first line: site
                                        // URL in column 0, list name in column 1.
                                        if (String.IsNullOrEmpty(connectionUrl) && String.IsNullOrEmpty(connectionListName))
                                        {
                                            connectionUrl = row[0].Trim('"');
                                            connectionListName = row[1].Trim('"');

                                            if (!CheckPermison(connectionUrl))
                                            {
                                                RaisePermissionFailed($"Permission failed for Site '{connectionUrl}'");
                                                LogWriteLine($"Permission failed for Site '{connectionUrl}'");
                                                // A site without permission ends the whole run:
                                                // later files are not read and Completed is not
                                                // raised.
                                                return;
                                            }
                                            if (String.IsNullOrEmpty(connectionUrl) && String.IsNullOrEmpty(connectionListName))
                                            {
                                                return;
                                            }

                                            if (!_reportWriters.ContainsKey(connectionListName))
                                            {
                                                string Header = @"Name,Source URL,Target URL,Item Path(Container),Item Type,Status,Unmatched Source and Target Values,Deployed ACL(In case of unmatched),Target ACL ( in case of unmatched) ";
                                                var reportFile = GetReportFileName(connectionListName);
                                                // When the report file already exists, as when a
                                                // Resume run appends to ResumeReportFile, rows are
                                                // appended without a second header.
                                                if (File.Exists(reportFile))
                                                {
                                                    Header = string.Empty;
                                                }

                                                reportWriter = new StreamWriter(reportFile, append: true);

                                                if (!String.IsNullOrEmpty(Header))
                                                {
                                                    reportWriter.WriteLine(Header);

                                                }

                                                _reportWriters.Add(connectionListName, reportWriter);

                                            }
                                            reportWriter = _reportWriters[connectionListName];
                                            // The connection row is not a data row and does not
                                            // advance currentLine.
                                            continue;
                                        }

                                        for (int i = 0; i < row.Count(); i++)
                                        {
                                            // These header names are the keys that
                                            // PropertyVerificationItem and
                                            // ItemPropertyVerification look up, such as Name,
                                            // Source URL and ACL.
                                            propertyIndexes.Add(row[i].Trim('"'), i);
                                        }

                                        isHeaderRow = true;
                                    }
                                    else
                                    {
                                        currentLine++;
                                        totalLine--;

                                        // Skip lines if verification type is Resume or Retry; a skipped
                                        // last line still sends the batch that is pending.
                                        if (CheckValidLines(_verificationFile, currentLine))
                                        {
                                            var row = splitRegex.Split(line);
                                            // The item keeps the shared index and the raw split
                                            // fields; quotes are trimmed only when values are
                                            // read.
                                            PropertyVerificationItem item = new PropertyVerificationItem(propertyIndexes, row, currentLine);

                                            srcProps.Add(item);

                                            // Cover the scenario when Item Url has special characters, which need to encode && cover the scenario where Item URL has encoded already, so need to decode before add it again.
                                            string _itemValidUrl = GetValidUrlValueForQuery(item.ItemUrl);
                                            filters.Add(new CAMLFilterParamter
                                            {
                                                Condition = Condition.Eq,
                                                Name = _itemSearchProperty,
                                                Type = FieldDataType.Text,
                                                Value = _itemValidUrl
                                            });
                                        }

                                        // && binds tighter than ||, so the batch waits while no
                                        // row is queued, or while fewer than
                                        // NoOfItemsToRequestInBatch rows are queued and lines
                                        // remain. With a batch size of 3 and 7 data rows, queries
                                        // go out after rows 3, 6 and 7.
                                        if (filters.Count == 0 || filters.Count < _extraData.NoOfItemsToRequestInBatch && totalLine > 0)
                                        {
                                            continue;
                                        }
                                        try
                                        {
                                            try
                                            {
                                                // Sends one query for the whole batch with its
                                                // filters joined by OR, so the result holds every
                                                // target item whose source-URL field equals any
                                                // queued URL.
                                                tgtProps = GetItemProperties(connectionUrl, connectionListName, filters);
                                            }
                                            catch (WebException webex)
                                            {
                                                var httpResponse = webex.Response as HttpWebResponse;
                                                if (httpResponse != null)
                                                {
                                                    // 429 is Too Many Requests; it and 503 are reported
                                                    // as throttling, and the rows are marked Retryable
                                                    // so a Retry run can pick them up by file and line.
                                                    if (httpResponse.StatusCode == (HttpStatusCode)429 || httpResponse.StatusCode == HttpStatusCode.ServiceUnavailable)
                                                    {
                                                        var errorMessage = "Error getting item from Sharepoint due to throttling issue";
                                                        UpdateProgressAndFailedStatus(_verificationFile, reportWriter, srcProps, FailedType.Retryable, "Error", errorMessage);
                                                        LogWriteLine(errorMessage, webex);
                                                        // A continue inside the try still runs the finally
                                                        // block, so the filters are cleared;
                                                        // UpdateProgressAndFailedStatus has already cleared
                                                        // srcProps.
                                                        continue;
                                                    }
                                                }
                                                // Any other web error, or one without a response,
                                                // reports the batch as Retryable too, rather than
                                                // verifying it against the previous batch's rows.
                                                var webError = "Error getting item from Sharepoint";
                                                UpdateProgressAndFailedStatus(_verificationFile, reportWriter, srcProps, FailedType.Retryable, "Error", webError);
                                                LogWriteLine(webError, webex);
                                                continue;
                                            }
                                            catch (NullReferenceException nullex)
                                            {
                                                var errorMessage = "Item not found in SharePoint";
                                                // A NullReferenceException during the fetch is
                                                // reported as a missing item, so the batch is marked
                                                // Failed with FailedType.Normal rather than
                                                // Retryable.
                                                UpdateProgressAndFailedStatus(_verificationFile, reportWriter, srcProps, FailedType.Normal, "Failed", errorMessage);
                                                LogWriteLine(errorMessage, nullex);
                                                continue;
                                            }
                                            catch (Exception)
                                            {
                                                try
                                                {
                                                    // Retry One More Time for Unexpected Exceptions
                                                    tgtProps = GetItemProperties(connectionUrl, connectionListName, filters);
                                                }
                                                catch (Exception reex)
                                                {
                                                    var expex = "Error getting item from Sharepoint";
                                                    UpdateProgressAndFailedStatus(_verificationFile, reportWriter, srcProps, FailedType.Retryable, "Error", expex);
                                                    LogWriteLine(expex, reex);
                                                    continue;
                                                }
                                                
                                            }
                                        }
                                        finally
                                        {

                                            // Runs on every path out of the fetch, including each
                                            // continue, so the next batch starts with no filters.
                                            filters.Clear();
                                        }
                                       

                                        // Reached only after the first or the retried fetch
                                        // succeeded, so tgtProps holds this batch's target rows.
                                        ItemPropertyVerification(_verificationFile, reportWriter, srcProps, tgtProps);

                                        srcProps.Clear();
                                        // Cancellation is checked only here, after a batch has
                                        // been verified and reported, so a pause never leaves a
                                        // batch half-written.
                                        if (ct.IsCancellationRequested)
                                        {
                                            foreach (var writer in _reportWriters.Values)
                                            {
                                                // Close the streamWriter
                                                writer.Close();
                                            }
                                            reader.Close();
                                            return;
                                        }
                                    }

                                }
                                catch (Exception ex)
                                {

                                    // A failure on one line is logged and reading continues with
                                    // the next line.
                                    LogWriteLine("Fail to verify items", ex);

                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A file that cannot be opened or read is logged and the next file is
                        // tried.
                        LogWriteLine("Fail to read and process file '" + _verificationFile + "'", ex);
                    }
                }
                // Writers are closed only after every file, since a later file may reuse the same
                // list's writer.
                foreach (var writer in _reportWriters.Values)
                {
                    // Close the streamWriter
                    writer.Close();
                }
                RaiseCompleted();
            }
        }

        /// <summary>
        /// For Resume, IndexOf returns -1 when ResumeFile is not in the list, and Skip(-1) keeps
        /// every file. For Retry, the original file order is kept and files with no retry lines are
        /// dropped.
        /// </summary>
        private void PrepareValidFiles()
        {
            if (_type == VerificationType.Normal)
            {
                return;
            }

            if (_type == VerificationType.Resume)
            {
                var selectedIndex = Array.IndexOf(_verificationFiles, _extraData.ResumeFile);

                _verificationFiles = _verificationFiles.Skip(selectedIndex).ToArray();
                return;
            }

            if (_type == VerificationType.Retry)
            {
                _verificationFiles = _verificationFiles.Where(x => _extraData.RetryFilesAndLines.Keys.Contains(x)).ToArray();

            }
        }

        /// <summary>
        /// Lines are currentLine values. For Resume with ResumeFile "b.csv" and ResumeLine 40, rows
        /// 1 to 40 of b.csv are skipped, while row 41 onward and every row of later files pass. For
        /// Retry, only the lines listed for the file pass, and any other type passes nothing.
        /// </summary>
        private bool CheckValidLines(string verificationFile, int line)
        {
            if (_type == VerificationType.Normal)
            {
                return true;
            }

            if (_type == VerificationType.Resume)
            {
                if (verificationFile == _extraData.ResumeFile && line <= _extraData.ResumeLine)
                {
                    return false;
                }
                return true;
            }

            if (_type == VerificationType.Retry)
            {
                if (_extraData.RetryFilesAndLines.ContainsKey(verificationFile))
                {
                    if (_extraData.RetryFilesAndLines[verificationFile].Contains(line))
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }

            return false;
        }

        /// <summary>
        /// Normal and Retry runs create a new timestamped file per list in the report directory.
        /// Resume returns ResumeReportFile for every list, so all lists of a resumed run append to
        /// that one file.
        /// </summary>
        private string GetReportFileName(string listName)
        {
            if (_type == VerificationType.Normal)
            {
                return Path.Combine(_reportDirectory, $"{listName}_Verification_{DateTime.Now.ToString("yyyy-MM-dd-HHmmss")}_Report.csv");
            }

            if (_type == VerificationType.Resume)
            {
                return _extraData.ResumeReportFile;
            }

            if (_type == VerificationType.Retry)
            {
                return Path.Combine(_reportDirectory, $"{listName}_Retry_Verification_{DateTime.Now.ToString("yyyy-MM-dd-HHmmss")}_Report.csv");
            }
            return "";
        }
        /// <summary>
        /// Reads the target rows of the list named in the file that match any of the batch's
        /// filters, with every field the list holds.
        /// </summary>
        private static List<Dictionary<string, object>> GetItemProperties(string siteUrl, string listName, List<CAMLFilterParamter> filters)
        {
            Guid listId;
            // The context only resolves the list's Id from its title and is disposed before the
            // query. .Result blocks until authentication finishes.
            using (var context = PnPCoreAuthentication.GetPnPCoreClientContext(siteUrl).Result)
            {
                listId = context.Web.Lists.GetByTitle(listName).Id;
            }
            return PnPCoreCommonUtils.GetListItemsProperties(siteUrl, listId, null, filters, Condition.Or, null);
        }

        private bool CheckPermison(string targetUrl)
        {
            return PnPCoreCommonUtils.CheckPermission(targetUrl);
        }

        /// <summary>
        /// Drops "Limited Access" entries and sorts by identity, then by role, so two ACLs with the
        /// same grants in a different order produce the same string. A null acl throws here, and
        /// the caller's ACL catch counts that as an ACL failure.
        /// </summary>
        private string GetACLString(SecurityExportModel acl)
        {
            var userClonedAclNoLimited = new SecurityExportModel();
            userClonedAclNoLimited.AddRange(acl.Where(x => x.Role != "Limited Access").OrderBy(x => x.Identity).ThenBy(x => x.Role).ToList());
            return userClonedAclNoLimited.ToString();
        }

        /// <summary>
        /// Wraps each field in double quotes and joins the fields with commas, in the same column
        /// order as the report header.
        /// </summary>
        private string GetReportRowLine(string name, string itemUrl, string targetUrl, string parentUrl, string type, string status, string comment, string aclsource, string acltarget)
        {
            return @"""" + name + @""",""" + itemUrl + @""",""" + targetUrl + @""",""" + parentUrl + @""",""" + type + @""",""" + status + @""",""" + comment + @""",""" + aclsource + @""",""" + acltarget + @"""";
        }

        /// <summary>
        /// Each file's first row names the site and list and its second row is the header, so data
        /// rows are the total line count minus 2; a 102-line file counts 100 items.
        /// </summary>
        private int GetTotalItemsCount()
        {
            int total = 0;
            foreach (var file in _verificationFiles)
            {
                var lines = File.ReadLines(file).Count() - 2;
                _verificationFilesToLines.Add(file, lines);
                total += lines;
            }

            return total;
        }

        /// <summary>
        /// Applies every mapping to a column name to get the target field's internal name, e.g.
        /// "Cost (USD)" becomes "Cost_x0020__x0028_USD_x0029_".
        /// </summary>
        private string GetValidPropertyName(string propName)
        {
            foreach (var mapper in InvalidPropertyNameMapper)
            {
                propName = propName.Replace(mapper.Key, mapper.Value);
            }
            return propName;
        }

        /// <summary>
        /// Decoding first keeps an already URL-encoded CSV value from being encoded twice.
        /// XML-encoding then lets the value sit inside the CAML query's XML.
        /// </summary>
        private string GetValidUrlValueForQuery(string value)
        {
            value = Utils.UrlDecode(value);
            return XmlUtils.GetXmlEncodedString(value);
        }

        /// <summary>
        /// Only decoded, not XML-encoded, because the result is compared in memory with the field
        /// values the query returned. When decoding throws, the raw value is used.
        /// </summary>
        private string GetValidUrlValueForSearch(string value)
        {
            try
            {
                return Utils.UrlDecode(value);
            }
            catch (Exception)
            {

            }

            return value;
        }

        /// <summary>
        /// Handles a batch whose fetch failed. Each source row gets a report row with the given
        /// status and no target URL or ACL columns. It also gets an UpdateItem holding the failure
        /// type, file, line and full report path, which Resume and Retry runs rely on. TaskFailed
        /// receives all of these, Progressed then receives the highest-line item with BatchCount
        /// set to the batch size, and the list is cleared for the next batch.
        /// </summary>
        private void UpdateProgressAndFailedStatus(string _verificationFile, StreamWriter reportWriter, List<PropertyVerificationItem> sourceVerificationItems, FailedType type, string messagetype, string message)
        {
            List<UpdateItem> taskFailedItems = new List<UpdateItem> { };// tasks which are failed.
            var reportFile = (reportWriter.BaseStream as FileStream).Name;
            foreach (var sourceVerificationItem in sourceVerificationItems)
            {
                string reportRowLine = GetReportRowLine(sourceVerificationItem.Name,
                            sourceVerificationItem.ItemUrl, string.Empty, sourceVerificationItem.ParentUrl,
                            sourceVerificationItem.ItemType, messagetype, message, string.Empty, string.Empty);
                var taskFailedItem = new UpdateItem(type.ToString(), _workId, message, sourceVerificationItem.Name, sourceVerificationItem.ItemUrl, string.Empty, _verificationFile, sourceVerificationItem.Line, reportFile);
                taskFailedItems.Add(taskFailedItem);
                reportWriter.WriteLine(reportRowLine);
            }
            RaiseTaskFailed(taskFailedItems);
            // The highest line number marks how far through the file processing has reached.
            var taskProgressCompletedItem = taskFailedItems.OrderByDescending(x => x.CurrentLine).FirstOrDefault();
            taskProgressCompletedItem.BatchCount = sourceVerificationItems.Count;
            RaiseProgress(taskProgressCompletedItem);
            sourceVerificationItems.Clear();
        }

        /// <summary>
        /// For each source row, finds the target row whose source-URL field equals the decoded
        /// source URL. It then compares every header column except Name, Source URL, Target Parent
        /// URL and SP Item Type. An item failing both metadata and ACL goes to MetadataFailed,
        /// AClFailed and PartiallyFailed. Events fire in the order TaskFailed, AClFailed, Succeed,
        /// MetadataFailed, PartiallyFailed, then one Progressed for the batch.
        /// </summary>
        private void ItemPropertyVerification(string _verificationFile, StreamWriter reportWriter, List<PropertyVerificationItem> sourceVerificationItems, List<Dictionary<string, object>> targetitemPropertiesList)
        {

            List<UpdateItem> progressItems = new List<UpdateItem> { }; // progress bar items.
            List<UpdateItem> succedItems = new List<UpdateItem> { };// completed successfully items.
            List<UpdateItem> taskFailedItems = new List<UpdateItem> { };// tasks which are failed.
            List<UpdateItem> moveToAllFailed = new List<UpdateItem> { }; // Partially verified and move to All Failed tab tasks
            List<UpdateItem> moveToACLTab = new List<UpdateItem> { };// tasks which are failed due to ACL failures.
            List<UpdateItem> moveToMetadataTab = new List<UpdateItem> { };// tasks which are failed due to Metadata failures.

            var reportFile = (reportWriter.BaseStream as FileStream).Name;
            foreach (var sourceVerificationItem in sourceVerificationItems)
            {
                var UpdateItem = new UpdateItem(FailedType.Normal.ToString(), _workId,
                    string.Empty, sourceVerificationItem.Name, sourceVerificationItem.ItemUrl, string.Empty,
                        _verificationFile, sourceVerificationItem.Line, reportFile);
                string itemSearchUrl = GetValidUrlValueForSearch(sourceVerificationItem.ItemUrl);
                // Exact, case-sensitive match; when several rows share the URL, the first one is
                // used.
                var tgtRow = targetitemPropertiesList.FirstOrDefault(x => x[_itemSearchProperty].ToString() == itemSearchUrl);
                string reportRowLine = string.Empty;


                bool isSuccessStatus = true;
                bool isMetaDataSuccessStatus = true;
                bool isACLSuccessStatus = true;


                // With no matching row, or an empty one, the item is reported as Failed with "Item
                // not found in SharePoint".
                if (tgtRow != null && tgtRow.Count > 0)
                {
                    var reportResultString = string.Empty;
                    var reportAclsource = string.Empty;
                    var reportAcltarget = string.Empty;

                    foreach (var propertyNameToIndex in sourceVerificationItem.PropertyNameToIndex)
                    {
                        try
                        {
                            // Skipping the properties which are not need for company verification requirement
                            if (propertyNameToIndex.Key == "Name" || propertyNameToIndex.Key == "Source URL" ||
                                    propertyNameToIndex.Key == "Target Parent URL" || propertyNameToIndex.Key == "SP Item Type")
                            {
                                continue;
                            }

                            if (propertyNameToIndex.Key == "ACL")
                            {
                                #region ACL Check

                                try
                                {
                                    // The ACL column holds a SecurityExportModel serialized as
                                    // XML. A parse failure, or a target value that is not a
                                    // SecurityExportModel, ends in the catch below and counts as
                                    // an ACL failure with no message added.
                                    string aclSourceString = sourceVerificationItem.ACL;
                                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(SecurityExportModel));

                                    using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(aclSourceString)))
                                    {

                                        var sourceACL = (SecurityExportModel)xmlSerializer.Deserialize(stream);
                                        var sourceStrACL = GetACLString(sourceACL);

                                        var targetStrACL = GetACLString(tgtRow[propertyNameToIndex.Key] as SecurityExportModel);

                                        // Compared case-insensitively; on a mismatch, both
                                        // normalized strings go into the report's ACL columns.
                                        if (targetStrACL?.ToLower() != sourceStrACL?.ToLower())
                                        {
                                            reportResultString += "ACL of an Item not matched." + "\r\n";
                                            isACLSuccessStatus = false;
                                            reportAclsource = sourceStrACL;
                                            reportAcltarget = targetStrACL;

                                        }
                                    }

                                    continue;
                                }
                                catch (Exception)
                                {
                                    isACLSuccessStatus = false;
                                    continue;
                                }
                                #endregion
                            }


                            var srcPropValue = sourceVerificationItem.GetProrpertyValue(propertyNameToIndex.Value);
                            string _tgtPropName = GetValidPropertyName(propertyNameToIndex.Key);
                            if (!tgtRow.ContainsKey(_tgtPropName))
                            {
                                // If the encoded name is still absent, the first character is
                                // encoded too: "1Status" becomes "_x0031_Status".
                                _tgtPropName = "_x00" + ((int)_tgtPropName.First()).ToString("X2") + "_" + _tgtPropName.Substring(1);
                            }
                            if (tgtRow.ContainsKey(_tgtPropName))
                            {
                                string _tgtPropValue = string.Empty;
                                object _tgtObject = tgtRow[_tgtPropName];
                                if (_tgtObject != null)
                                {
                                    // Below if condition is added since dates need to be handled seperately.
                                    if (_tgtObject is DateTime)
                                    {
                                        // Dates use this fixed format, with 12-hour hh and no
                                        // AM/PM marker, and are not lowercased; every other value
                                        // is lowercased.
                                        _tgtPropValue = ((DateTime)_tgtObject).ToString("MM/dd/yyyy hh:mm:ss");
                                    }
                                    else
                                    {
                                        _tgtPropValue = _tgtObject.ToString().ToLower();
                                    }
                                }

                                // A string array's ToString gives "System.String[]", lowercased
                                // here, so multi-value fields are treated as empty.
                                if (_tgtPropValue == null || _tgtPropValue == "system.string[]")
                                {
                                    _tgtPropValue = string.Empty;
                                }

                                // Rule for an empty source value: an empty target, "0" or a bool
                                // false passes. Any other non-empty target goes on to the
                                // comparison and fails it, e.g. source "" with target true is
                                // reported as SV '' TV 'true'.
                                if (string.IsNullOrEmpty(srcPropValue))
                                {
                                    if (string.IsNullOrEmpty(_tgtPropValue) || _tgtPropValue == "0")
                                    {
                                        continue;
                                    }
                                    if (!string.IsNullOrEmpty(_tgtPropValue) && (!(_tgtObject is bool) || (bool)_tgtObject))
                                    {
                                        // Do nothing, written for readability.
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                // Source cells holding "System.String[]" are not compared.
                                if (srcPropValue == "System.String[]")
                                {
                                    continue;
                                }
                                // Only the target value is stripped of line breaks and double
                                // quotes before the case-insensitive comparison.
                                _tgtPropValue = _tgtPropValue.Replace(Environment.NewLine, string.Empty);
                                _tgtPropValue = _tgtPropValue.Replace("\n", string.Empty);
                                _tgtPropValue = _tgtPropValue.Replace("\r", string.Empty);
                                _tgtPropValue = _tgtPropValue.Replace(@""""+"",string.Empty);  // In some cases the " are added in verification result. Removing this to avoid unnecessary failure.
                                if (_tgtPropValue?.ToLower() != srcPropValue?.ToLower())
                                {
                                    reportResultString += $"Property : '{propertyNameToIndex.Key}' SV : '{srcPropValue}' TV : '{_tgtPropValue}'" + "\r\n";
                                    isMetaDataSuccessStatus = false;

                                }
                            }
                            else
                            {
                                // The column has no target field under either form of its name.
                                reportResultString += $"Property : '{propertyNameToIndex.Key}' not found in Target." + "\r\n";
                                isMetaDataSuccessStatus = false;
                            }
                        }
                        catch (Exception)
                        {
                            // Any exception while checking one column marks the item Retryable and
                            // adds it to the metadata list at once; the loop goes on with the next
                            // column.
                            reportResultString += $"Property : '{propertyNameToIndex.Key}' could not verified.Something went wrong." + "\r\n";
                            UpdateItem.FailedType = FailedType.Retryable.ToString();
                            UpdateItem.TargetURL = tgtRow["EncodedAbsUrl"].ToString();
                            UpdateItem.Message = reportResultString;
                            moveToMetadataTab.Add(UpdateItem);
                            isMetaDataSuccessStatus = false;
                        }
                    }

                    // The report's target URL prefers EncodedAbsUrl, falls back to FileRef, and is
                    // empty when the row has neither.
                    string tgt_EncodedAbsUrl = string.Empty;
                    if(tgtRow.ContainsKey("EncodedAbsUrl"))
                    {
                        tgt_EncodedAbsUrl = tgtRow["EncodedAbsUrl"].ToString();
                    }
                    else if(tgtRow.ContainsKey("FileRef"))
                    {
                        tgt_EncodedAbsUrl = tgtRow["FileRef"].ToString();
                    }

                    
                    // The status is Success only when metadata and ACL both matched, otherwise
                    // Partially Failed, with each mismatch on its own line in the comment column.
                    reportRowLine = GetReportRowLine(sourceVerificationItem.Name,
                        sourceVerificationItem.ItemUrl, tgt_EncodedAbsUrl.ToString(), sourceVerificationItem.ParentUrl,
                        sourceVerificationItem.ItemType,
                       isMetaDataSuccessStatus && isACLSuccessStatus ? "Success" : "Partially Failed", reportResultString, reportAclsource, reportAcltarget);

                    if (!isMetaDataSuccessStatus)
                    {
                        UpdateItem.Message = reportResultString;
                        UpdateItem.TargetURL = tgt_EncodedAbsUrl.ToString();
                        moveToMetadataTab.Add(UpdateItem);
                    }
                    if (!isACLSuccessStatus)
                    {
                        UpdateItem.Message = reportResultString;
                        UpdateItem.TargetURL = tgt_EncodedAbsUrl.ToString();
                        moveToACLTab.Add(UpdateItem);
                    }

                    if (!(isMetaDataSuccessStatus && isACLSuccessStatus))
                    {
                        UpdateItem.TargetURL = tgt_EncodedAbsUrl.ToString();
                        moveToAllFailed.Add(UpdateItem);
                    }

                }
                else
                {
                    isSuccessStatus = false;
                    var reportResultString = "Item not found in SharePoint";
                    UpdateItem.Message = reportResultString;
                    taskFailedItems.Add(UpdateItem);

                    reportRowLine = GetReportRowLine(sourceVerificationItem.Name,
                      sourceVerificationItem.ItemUrl, string.Empty, sourceVerificationItem.ParentUrl,
                      sourceVerificationItem.ItemType, "Failed", reportResultString, string.Empty, string.Empty);
                }


                // isSuccessStatus is false only for a missing item, so Succeed receives only found
                // items whose ACL and every compared column matched.
                if (isSuccessStatus && isMetaDataSuccessStatus && isACLSuccessStatus)
                {
                    succedItems.Add(UpdateItem);

                }
                // Every source row goes into progress and gets exactly one report row, whatever
                // its outcome.
                progressItems.Add(UpdateItem);
                reportWriter.WriteLine(reportRowLine);

            }

            if (taskFailedItems.Count > 0)
            {
                RaiseTaskFailed(taskFailedItems);
            }

            if (moveToACLTab.Count > 0)
            {
                RaiseACLFailed(moveToACLTab);
            }

            if (succedItems.Count > 0)
            {
                RaiseSucceed(succedItems);
            }

            if (moveToMetadataTab.Count > 0)
            {
                RaiseMetadataFailed(moveToMetadataTab);
            }

            if (moveToAllFailed.Count > 0)
            {
                RaisePartaillyFailed(moveToAllFailed);
            }

            // Progressed carries the row with the highest line number plus the batch size, the
            // same shape UpdateProgressAndFailedStatus sends after a failed fetch.
            var taskProgressCompletedItem = progressItems.OrderByDescending(x => x.CurrentLine).FirstOrDefault();
            taskProgressCompletedItem.BatchCount = sourceVerificationItems.Count;
            RaiseProgress(taskProgressCompletedItem);
        }


        /// <summary>
        /// Carries the total data-row count, taken from every given file before Resume or Retry
        /// narrows the list.
        /// </summary>
        protected void RaiseStarted(int totalItem)
        {
            if (Started != null)
                Started(this, new VerificationEventArgs(new UpdateItem(_workId, totalItem)));
        }

        protected void RaiseCompleted()
        {
            if (Completed != null)
                Completed(this, new VerificationEventArgs(new UpdateItem(_workId)));
        }

        /// <summary>
        /// Carries only the message; Verify returns right after raising it.
        /// </summary>
        protected void RaisePermissionFailed(string message)
        {
            if (PermissionFailed != null)
                PermissionFailed(this, new VerificationEventArgs(new UpdateItem(_workId, message)));
        }
        protected void RaiseProgress(UpdateItem item)
        {
            if (Progressed != null)
                Progressed(this, new VerificationEventArgs(item));
        }

        protected void RaiseTaskFailed(List<UpdateItem> items)
        {
            if (TaskFailed != null)
                TaskFailed(this, new VerificationEventArgs(items));
        }

        protected void RaiseACLFailed(List<UpdateItem> items)
        {
            if (AClFailed != null)
                AClFailed(this, new VerificationEventArgs(items));
        }

        protected void RaiseMetadataFailed(List<UpdateItem> items)
        {
            if (MetadataFailed != null)
                MetadataFailed(this, new VerificationEventArgs(items));
        }

        protected void RaisePartaillyFailed(List<UpdateItem> items)
        {
            if (PartiallyFailed != null)
                PartiallyFailed(this, new VerificationEventArgs(items));
        }

        protected void RaiseSucceed(List<UpdateItem> items)
        {
            if (Succeed != null)
                Succeed(this, new VerificationEventArgs(items));
        }



        /// <summary>
        /// Tags every entry with "PMVS"; callers pass the exception as a format argument.
        /// </summary>
        private static void LogWriteLine(string messageFormat, params object[] args)
        {
            Log.WriteLine("PMVS", messageFormat, args);
        }

        #region Properties
        /// <summary>
        /// Returns the report directory given to the constructor.
        /// </summary>
        public string ProjectPath
        {
            get { return _reportDirectory; }
        }
        #endregion
    }
}

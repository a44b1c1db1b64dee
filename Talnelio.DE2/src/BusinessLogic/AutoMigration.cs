/*
 * Keeps process-wide static state for automated migration and turns CSV plan files into validated
 * plan items. The shared state is a thread-safe queue of untyped deploy-commit commands, a
 * de-duplicated collection of source items waiting for deployment, and a list of root
 * source/target URL pairs. GetMigrationPlanFromFile reads a twelve-column plan. It checks each row
 * against plans already held by the migration service and against earlier rows, and returns null
 * if any row fails. GetDeltaMigrationPlanFromFile applies the same header, comment-line and
 * schedule rules to a two-column plan. Both methods report problems through the ref errorMsg and
 * the "AutoMigration" log file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.Common.SPS2007SPOMigrationApiService;

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// All members are static, so every caller in the process shares one queue, one source-item
    /// collection and one root-info list.
    /// </summary>
    public static class AutoMigration
    {
        #region Fields

        /// <summary>
        /// Holds command objects as plain object, so a reader must cast what it dequeues.
        /// ConcurrentQueue lets producers and consumers on different threads use it without a lock.
        /// </summary>
        private static ConcurrentQueue<Object> _autoMigrationQueue = new ConcurrentQueue<object>();
        private const string LogName = "AutoMigration";
        /// <summary>
        /// Despite its name this is a collection, not a queue. Items stay until
        /// ClearSourceItemForDeploy is called, and AddSourceItemForDeploy keeps them unique.
        /// </summary>
        private static InfoItemCollection SourceItemForDeployQueue = new InfoItemCollection();
        /// <summary>
        /// Replaced as a whole by AddRootDeploySourceTargetInfo rather than appended to.
        /// </summary>
        private static List<RootDeploySourceTargetInfo> RootDeploySourceTargetInfo = new List<RootDeploySourceTargetInfo>();
        #endregion
        public static MigrationErrorType? ErrorType { get; set; }
        /// <summary>
        /// Enqueue failures are logged and swallowed, so the caller gets no signal that the command
        /// was lost.
        /// </summary>
        public static void AddDeployCommitCommandQueue(Object queuecommand)
        {
            try
            {
                _autoMigrationQueue.Enqueue(queuecommand);
            }
            catch (Exception exp)
            {
                Log.WriteLine(LogLevel.Error, "Failed adding Delta Deployment command into the queue", exp);
            }
        }

        /// <summary>
        /// Returns null when the queue is empty, because TryDequeue leaves the out value at its
        /// default. Callers must treat null as "nothing to do".
        /// </summary>
        public static Object GetDeployCommitCommandFromQueue()
        {
            try
            {
                Object deployCommitCommand;
                _autoMigrationQueue.TryDequeue(out deployCommitCommand);
                return deployCommitCommand;
            }
            catch (Exception exp)
            {
                Log.WriteLine(LogLevel.Error, "Failed Geting Delta Deployment command from the queue", exp);
                return null;
            }
        }

        /// <summary>
        /// Adds the item only if the collection's Contains does not already find it, so repeated
        /// calls for the same item leave one entry. Errors are logged, not thrown.
        /// </summary>
        public static void AddSourceItemForDeploy(InfoItem item)
        {
            try
            {
                if (!SourceItemForDeployQueue.Contains(item))
                {
                    SourceItemForDeployQueue.Add(item);
                }
            }
            catch (Exception exp)
            {
                Log.WriteLine(LogLevel.Error, "Failed adding source item into list", exp);
            }
        }

        /// <summary>
        /// Returns the live shared collection, not a copy. Whatever a caller adds or removes, and
        /// any later ClearSourceItemForDeploy, is seen by every holder of the reference.
        /// </summary>
        public static InfoItemCollection GetSourceItemForDeploy()
        {
            return SourceItemForDeployQueue;
        }

        public static void ClearSourceItemForDeploy()
        {
            SourceItemForDeployQueue.Clear();
        }

        /// <summary>
        /// Stores the caller's list reference as is. Later changes the caller makes to that list
        /// show through GetRootDeploySourceTargetInfo.
        /// </summary>
        public static void AddRootDeploySourceTargetInfo(List<RootDeploySourceTargetInfo> info)
        {
            RootDeploySourceTargetInfo = info;
        }

        public static List<RootDeploySourceTargetInfo> GetRootDeploySourceTargetInfo()
        {
            return RootDeploySourceTargetInfo;
        }

        /// <summary>
        /// There are three outcomes. An empty list, with errorMsg set, means the header is missing
        /// or there are no data rows. Null, with errorMsg set, means the file could not be read or
        /// at least one row was invalid. Otherwise the list holds every row, all validated. On
        /// success errorMsg is left as the caller passed it. Rows are checked in this order, and
        /// the first failing check skips the row: project path, parent-folder uniqueness, schedule,
        /// source fields, template, export location, site collection URL, target URL.
        /// </summary>
        public static List<MigrationPlanItem> GetMigrationPlanFromFile(string migrationPlanCsvFilePath, ref string errorMsg)
        {
            // Starts empty so that, if the service call fails, the database duplicate checks below
            // find nothing and only rows within the file are compared.
            IEnumerable<MigrationPlanItem> migrationPlanFromDB = new List<MigrationPlanItem>();

            try
            {
                migrationPlanFromDB = Talnelio.Common.AutoMigrationServiceClient.Fetch(x => x.GetAllMigrationPlan(), true);
            }
            catch (Exception exp)
            {
                Talnelio.Common.Log.WriteLineToLogFile(LogName, "Failed to get Database migration plans", exp);
            }

            // Splits on commas that are followed by an even number of double quotes, so commas
            // inside a quoted field are kept. For example, a,"b,c",d yields a, "b,c" and d. The
            // quotes stay in the field text.
            Regex rx = new Regex(",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))");
            var waithingList = new List<MigrationPlanItem>();
            try
            {
                string[] lines = File.ReadAllLines(migrationPlanCsvFilePath);
                // The header may sit on any line, and only needs to be contained in it, for the
                // file to be accepted.
                bool fileContainsheaderstop = lines.Any(line => line.Contains("ProjectPath,ECM System,Using Migration API,Is Already Exported,Source Path,Source ID,Specification Template Path,Export Location,SiteCollection Url,Target Url,Verification,Schedule"));
                if (!fileContainsheaderstop)
                {
                    errorMsg = "Migration plan template file is not in valid format. Please verify the file form Deployer installation directory.";
                    Talnelio.Common.Log.WriteLineToLogFile(LogName, errorMsg);
                    return waithingList;
                }
                // Drops lines that start with the header and lines that start with "//". Blank
                // lines are not dropped: one splits into a single field, throws when fields are
                // indexed, and makes the whole file return null.
                var entryList = lines.Where(line => !line.StartsWith("ProjectPath,ECM System,Using Migration API,Is Already Exported,Source Path,Source ID,Specification Template Path,Export Location,SiteCollection Url,Target Url,Verification,Schedule") && !line.StartsWith("//"));
                // Count() runs the lazy Where once here, and the foreach below runs it again.
                if (entryList.Count() == 0)
                {
                    errorMsg = "The is no migration plan item for schedule. Please verify the migration plan file once.";
                    Talnelio.Common.Log.WriteLineToLogFile(LogName, errorMsg);
                    return waithingList;
                }
                // Maps each project's parent directory to the row that first claimed it, so a
                // later row in the same folder can name the earlier row.
                var ParentFolderMap = new Dictionary<string, int>();
                var isAnyInvalidScheduleItem = false;
                try
                {

                    // Counts from 1 and is incremented after a row's fields are read, so the first
                    // data row is logged as row 2. A row that throws before the increment is
                    // logged with the previous number.
                    var row = 1;
                    foreach (string entry in entryList)
                    {
                        try
                        {
                            var migrationplan = new MigrationPlanItem();
                            // A row with fewer than 12 fields throws on indexing and is caught
                            // below, where it is logged and sets isAnyInvalidScheduleItem.
                            string[] entries = rx.Split(entry);
                            migrationplan.ProjectPath = entries[0];
                            migrationplan.ECM = entries[1];
                            migrationplan.UsingMigrationAPI = entries[2];
                            migrationplan.IsAlreadyExported = entries[3];
                            migrationplan.SourcePath = entries[4];
                            migrationplan.SourceID = entries[5];
                            string specifiationTemplateFile = entries[6];
                            // The template path is resolved against the CSV file's folder.
                            // Path.Combine returns the second part unchanged when it is rooted, so
                            // an absolute template path also works. A missing file leaves
                            // SpecificationTemplate unset, and the row is rejected further down.
                            var specificationTemplatePath = Path.Combine(Path.GetDirectoryName(migrationPlanCsvFilePath), specifiationTemplateFile);
                            if (File.Exists(specificationTemplatePath))
                            {
                                var specificationTemplateXmlDoc = new XmlDocument();
                                // A file that is not well-formed XML throws here. The per-row
                                // catch then records it as an invalid row.
                                specificationTemplateXmlDoc.Load(specificationTemplatePath);
                                migrationplan.SpecificationTemplate = specificationTemplateXmlDoc.OuterXml;
                            }

                            migrationplan.ExportLocation = entries[7];
                            migrationplan.SiteCollectionUrl = entries[8];
                            migrationplan.TargetUrl = entries[9];
                            migrationplan.Verification = entries[10];
                            string Schedule = entries[11];

                            row++; // For checking header and a initi setting for the valiation.

                            if (String.IsNullOrEmpty(migrationplan.ProjectPath))
                            {
                                isAnyInvalidScheduleItem = true;
                                Talnelio.Common.Log.WriteLineToLogFile(LogName, "Empty Project path in row - '{0}' so skipping this row for auto migration schedule", row);
                                continue;
                            }

                            try
                            {
                                // A malformed path can make GetDirectoryName throw. A root path
                                // yields a null directory, and ContainsKey(null) then throws.
                                // Either case lands in the catch below.
                                var parentDirectory = Path.GetDirectoryName(migrationplan.ProjectPath);

                                // Compares parent folders by exact string. For example,
                                // C:\Plans\A\p1.x and C:\Plans\A\p2.x share C:\Plans\A, so a file
                                // row conflicts with a database plan stored in that folder.
                                if (migrationPlanFromDB.Any(x => Path.GetDirectoryName(x.ProjectPath) == parentDirectory))
                                {
                                    isAnyInvalidScheduleItem = true;
                                    Talnelio.Common.Log.WriteLineToLogFile(LogName, "Project parent folder '{0}' in row '{1}' is same as of already added migration plan from database so skipping this row for auto migration schedule", parentDirectory, row);
                                    continue;
                                }

                                if (ParentFolderMap.ContainsKey(parentDirectory))
                                {
                                    isAnyInvalidScheduleItem = true;
                                    Talnelio.Common.Log.WriteLineToLogFile(LogName, "Project parent folder '{0}' in row '{1}' is same as in row - '{2}' so skipping this row for auto migration schedule", parentDirectory, row, ParentFolderMap[parentDirectory]);
                                    continue;
                                }
                                ParentFolderMap.Add(parentDirectory, row);
                            }
                            catch (Exception)
                            {
                                isAnyInvalidScheduleItem = true;
                                Talnelio.Common.Log.WriteLineToLogFile(LogName, "Invalid Project path -'{0}' in row - '{1}' so skipping this row for auto migration schedule", migrationplan.ProjectPath, row);
                                continue;
                            }


                            // "now" in any letter case schedules at the current time and skips the
                            // past-time check. Any other text is parsed with DateTime.TryParse
                            // under the current culture.
                            if (Schedule.ToLower() == "now")
                            {
                                migrationplan.Schedule = DateTime.Now;
                            }
                            else
                            {
                                DateTime scheduletime;
                                if (DateTime.TryParse(Schedule, out scheduletime))
                                {
                                    migrationplan.Schedule = scheduletime;
                                }
                                else
                                {
                                    isAnyInvalidScheduleItem = true;
                                    Talnelio.Common.Log.WriteLineToLogFile(LogName, "Invalid Schedule time -'{0}' in row - '{1}' so skipping this row for auto migration schedule", Schedule, row);
                                    continue;
                                }

                                // A parsed time earlier than the moment of the check is rejected,
                                // even if it lies only seconds in the past.
                                if (scheduletime < DateTime.Now)
                                {
                                    isAnyInvalidScheduleItem = true;
                                    Talnelio.Common.Log.WriteLineToLogFile(LogName, "Schedule time -'{0}' is below than current time in row - '{1}' so skipping this row for auto migration schedule", migrationplan.Schedule, row);
                                    continue;
                                }
                            }

                            // SourceID and SourcePath must both be non-empty.
                            if (String.IsNullOrEmpty(migrationplan.SourceID) || String.IsNullOrEmpty(migrationplan.SourcePath))
                            {
                                isAnyInvalidScheduleItem = true;
                                Talnelio.Common.Log.WriteLineToLogFile(LogName, "Either SourcePath or SourceID is empty in row - '{0}' so skipping this row for auto migration schedule", row);
                                continue;
                            }

                            // Empty here means the template file did not exist, since a loaded
                            // document gives non-empty OuterXml.
                            if (String.IsNullOrEmpty(migrationplan.SpecificationTemplate))
                            {
                                isAnyInvalidScheduleItem = true;
                                Talnelio.Common.Log.WriteLineToLogFile(LogName, "Specification Template Path is invalid or empty in row - '{0}' so skipping this row for auto migration schedule", row);
                                continue;
                            }

                            // ExportLocation must be unique across both the service's plans and
                            // the rows already accepted from this file. Comparison is exact and
                            // case-sensitive.
                            if (String.IsNullOrEmpty(migrationplan.ExportLocation))
                            {
                                isAnyInvalidScheduleItem = true;
                                Talnelio.Common.Log.WriteLineToLogFile(LogName, "ExportLocation is empty in row - '{0}' so skipping this row for auto migration schedule", row);
                                continue;
                            }
                            else
                            {
                                //If not available (of product's DB)
                                if (migrationPlanFromDB.Any(x => x.ExportLocation == migrationplan.ExportLocation))
                                {
                                    isAnyInvalidScheduleItem = true;
                                    Talnelio.Common.Log.WriteLineToLogFile(LogName, "ExportLocation is duplicate in row - '{0}' from already added migration plan from database so skipping this row for auto migration schedule", row);
                                    continue;
                                }

                                //If not available in the waitinglist
                                if (waithingList.Any(x => x.ExportLocation == migrationplan.ExportLocation))
                                {
                                    isAnyInvalidScheduleItem = true;
                                    Talnelio.Common.Log.WriteLineToLogFile(LogName, "ExportLocation is duplicate in row - '{0}' so skipping this row for auto migration schedule", row);
                                    continue;
                                }

                                try
                                {
                                    // Probes a folder that does not exist yet by creating it and
                                    // deleting it at once. A path that cannot be created, through
                                    // bad syntax or missing rights, rejects the row. An existing
                                    // folder is accepted as is. Delete removes only the final
                                    // folder, so parent folders created on the way remain.
                                    if (!Directory.Exists(migrationplan.ExportLocation))
                                    {
                                        Directory.CreateDirectory(migrationplan.ExportLocation).Delete();
                                    }
                                }
                                catch
                                {
                                    isAnyInvalidScheduleItem = true;
                                    Talnelio.Common.Log.WriteLineToLogFile(LogName, "ExportLocation is not valid in row - '{0}' so skipping this row for auto migration schedule", row);
                                    continue;
                                }
                            }

                            if (String.IsNullOrEmpty(migrationplan.SiteCollectionUrl))
                            {
                                isAnyInvalidScheduleItem = true;
                                Talnelio.Common.Log.WriteLineToLogFile(LogName, "SiteCollection Url empty in row - '{0}' so skipping this row for auto migration schedule", row);
                                continue;
                            }
                            else
                            {
                                string decodedUrl = Utils.UrlDecode(migrationplan.SiteCollectionUrl);
                                Uri result;
                                bool isValidUrl = Uri.TryCreate(decodedUrl, UriKind.Absolute, out result)
                                    && (result.Scheme == Uri.UriSchemeHttp || result.Scheme == Uri.UriSchemeHttps);

                                if (!isValidUrl)
                                {
                                    isAnyInvalidScheduleItem = true;
                                    Talnelio.Common.Log.WriteLineToLogFile(LogName, "SiteCollection Url -'{0}' is not valid url in row - '{1}' so skipping this row for auto migration schedule", migrationplan.SiteCollectionUrl, row);
                                    continue;
                                }

                                migrationplan.SiteCollectionUrl = decodedUrl;
                            }

                            if (String.IsNullOrEmpty(migrationplan.TargetUrl))
                            {
                                isAnyInvalidScheduleItem = true;
                                Log.WriteLineToLogFile(LogName, "Target Url empty in row - '{0}' so skipping this row for auto migration schedule", row);
                                continue;
                            }
                            else
                            {
                                // Same rule as for the site collection URL: decode, require an
                                // absolute http or https URI, then store the decoded form.
                                string decodedUrl = Utils.UrlDecode(migrationplan.TargetUrl);
                                Uri result;
                                bool isValidUrl = Uri.TryCreate(decodedUrl, UriKind.Absolute, out result)
                                    && (result.Scheme == Uri.UriSchemeHttp || result.Scheme == Uri.UriSchemeHttps);

                                if (!isValidUrl)
                                {
                                    isAnyInvalidScheduleItem = true;
                                    Log.WriteLineToLogFile(LogName, "Target Url -'{0}' is not valid url in row - '{1}' so skipping this row for auto migration schedule", migrationplan.TargetUrl, row);
                                    continue;
                                }

                                migrationplan.TargetUrl = decodedUrl;
                            }

                            // Each stage status and the overall status start as the Pending name,
                            // and CreatedDate is set to the current time.
                            migrationplan.Export = MigrationPlanStatus.Pending.ToString();
                            migrationplan.Reading = MigrationPlanStatus.Pending.ToString();
                            migrationplan.Deployment = MigrationPlanStatus.Pending.ToString();
                            migrationplan.Migration = MigrationPlanStatus.Pending.ToString();
                            migrationplan.Status = MigrationPlanStatus.Pending.ToString();
                            migrationplan.CreatedDate = DateTime.Now;
                            // waithingList also serves as the reference for the export-location
                            // duplicate check on later rows.
                            waithingList.Add(migrationplan);
                        }
                        catch (Exception exp)
                        {
                            isAnyInvalidScheduleItem = true;
                            Log.WriteLineToLogFile(LogName, "Fail to create auto migration item for row - '{0}'", row, exp);
                        }
                    }
                }
                catch (Exception exp)
                {
                    errorMsg = "Fail to prepare for auto migration";
                    Log.WriteLineToLogFile(LogName, errorMsg, exp);
                }
                // One invalid row discards the whole file. Null is returned even when other rows
                // parsed cleanly.
                if (isAnyInvalidScheduleItem)
                {
                    errorMsg = "Data invalid or missing in Migration Plan File. Please verify the Migration Plan or See logs for more details";
                    return null;
                }
                return waithingList;
            }
            catch (Exception exp)
            {
                errorMsg = "Fail to read migration plan file";
                Log.WriteLineToLogFile(LogName, errorMsg, exp);
                return null;
            }
        }

        /// <summary>
        /// Expects "ProjectPath,Schedule" rows. It uses the same header, comment-line, schedule and
        /// null-on-any-invalid-row rules as GetMigrationPlanFromFile. Unlike that method, it does
        /// not query the service or check for duplicates, but it does require the project file to
        /// exist.
        /// </summary>
        public static List<DeltaPlanItem> GetDeltaMigrationPlanFromFile(string deltaMigrationPlanCsvFilePath, ref string errorMsg)
        {
            Regex rx = new Regex(",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))");
            var waithingList = new List<DeltaPlanItem>();
            try
            {
                string[] lines = File.ReadAllLines(deltaMigrationPlanCsvFilePath);
                bool fileContainsheaderstop = lines.Any(line => line.Contains("ProjectPath,Schedule"));
                if (!fileContainsheaderstop)
                {
                    errorMsg = "Delta Migration plan template file is not in valid format. Please verify the file form Deployer installation directory.";
                    Log.WriteLineToLogFile(LogName, errorMsg);
                    return waithingList;
                }
                // As in the full plan, blank lines are not filtered. A blank line splits into a
                // single field and throws at the schedule column.
                var entryList = lines.Where(line => !line.StartsWith("ProjectPath,Schedule") && !line.StartsWith("//"));
                if (entryList.Count() == 0)
                {
                    errorMsg = "The is no delta migration plan item for schedule. Please verify the migration plan file once.";
                    Log.WriteLineToLogFile(LogName, errorMsg);
                    return waithingList;
                }
                var isAnyInvalidScheduleItem = false;
                try
                {

                    // As in the full plan, the first data row is logged as row 2.
                    var row = 1;
                    foreach (string entry in entryList)
                    {
                        try
                        {
                            var migrationplan = new DeltaPlanItem();

                            {
                                string[] entries = rx.Split(entry);
                                migrationplan.ProjectPath = entries[0];
                                string Schedule = entries[1];

                                row++; // For checking header at index 0

                                if (String.IsNullOrEmpty(migrationplan.ProjectPath))
                                {
                                    isAnyInvalidScheduleItem = true;
                                    Log.WriteLineToLogFile(LogName, "Empty Project path in row - '{0}' so skipping this row for delta migration schedule", row);
                                    continue;
                                }

                                // Surrounding double quotes are trimmed only for the existence
                                // check. ProjectPath keeps the text as written, so "C:\p\x.proj"
                                // is checked as C:\p\x.proj but stored with its quotes.
                                if (!File.Exists(migrationplan.ProjectPath.Trim(new char[] { '\"' })))
                                {
                                    isAnyInvalidScheduleItem = true;
                                    Log.WriteLineToLogFile(LogName, "Project Path in row - '{0}' does not exist so skipping this row for delta migration schedule", row);
                                    continue;
                                }

                                // "now" in any case means the current time. Other text must parse
                                // and must not lie in the past.
                                if (Schedule.ToLower() == "now")
                                {
                                    migrationplan.Schedule = DateTime.Now;
                                }
                                else
                                {
                                    DateTime scheduletime;
                                    if (DateTime.TryParse(Schedule, out scheduletime))
                                    {
                                        migrationplan.Schedule = scheduletime;
                                    }
                                    else
                                    {
                                        isAnyInvalidScheduleItem = true;
                                        Log.WriteLineToLogFile(LogName, "Invalid Schedule time -'{0}' in row - '{1}' so skipping this row for delta migration schedule", Schedule, row);
                                        continue;
                                    }

                                    if (scheduletime < DateTime.Now)
                                    {
                                        isAnyInvalidScheduleItem = true;
                                        Log.WriteLineToLogFile(LogName, "Schedule time -'{0}' is below than current time in row - '{1}' so skipping this row for delta migration schedule", migrationplan.Schedule, row);
                                        continue;
                                    }
                                }

                                migrationplan.Status = MigrationPlanStatus.Pending.ToString();
                                migrationplan.CreatedDate = DateTime.Now;
                                waithingList.Add(migrationplan);
                            }

                        }
                        catch (Exception exp)
                        {
                            isAnyInvalidScheduleItem = true;
                            Log.WriteLineToLogFile(LogName, "Fail to create delta migration item for row - '{0}'", row, exp);
                        }
                    }
                }
                catch (Exception exp)
                {
                    errorMsg = "Fail to prepare for delta migration";
                    Log.WriteLineToLogFile(LogName, errorMsg, exp);
                }
                // Any rejected row makes the whole delta plan return null.
                if (isAnyInvalidScheduleItem)
                {
                    errorMsg = "Data invalid or missing in Delta Migration Plan File. Please verify the Migration Plan or See logs for more details";
                    return null;
                }
                return waithingList;
            }
            catch (Exception exp)
            {
                errorMsg = "Fail to read delta migration plan file";
                Log.WriteLineToLogFile(LogName, errorMsg, exp);
                return null;
            }
        }
    }

    /// <summary>
    /// Pairs a source URL with a target URL and the target's parent URL. Lists of these are held by
    /// AutoMigration and by MigrationPlan.RootOfDeployment.
    /// </summary>
    public class RootDeploySourceTargetInfo
    {
        public string SourceUrl { get; set; }
        public string TargetUrl { get; set; }

        public string TargetParentUrl { get; set; }
    }

    /// <summary>
    /// Holds typed values (int, bool) where MigrationPlanItem takes the CSV strings as read.
    /// </summary>
    public class MigrationPlan
    {
        public int Id { get; set; }
        public String EcmType { get; set; }
        public Boolean IsAlreadyExported { get; set; }
        public string TdxLocation { get; set; }
        public string ExportSpecification { get; set; }
        public string SiteCollectionUrl { get; set; }
        public bool UsingMigrationAPI { get; set; }
        public bool Verification { get; set; }

        public List<RootDeploySourceTargetInfo> RootOfDeployment { get; set; }
    }

    /// <summary>
    /// Carries an InfoStoreVisualManager and an item collection through Manager and Item. Its
    /// execution reports success without further action, so the payload matters to whoever receives
    /// the command.
    /// </summary>
    public class AutoDeployCommitItemSupplyCommand : Talnelio.Common.Commands.Command
    {

        private readonly InfoStoreVisualManager _manager;
        private readonly InfoItemCollection _item;


        public AutoDeployCommitItemSupplyCommand(InfoStoreVisualManager manager, InfoItemCollection item)
        {
            _manager = manager;
            _item = item;
        }

        public InfoStoreVisualManager Manager
        {
            get { return _manager; }
        }

        public InfoItemCollection Item
        {
            get { return _item; }
        }

        protected override bool ConcreteExecute()
        {
            return true;
        }

        /// <summary>
        /// A settable flag. Nothing in this class reads or sets it.
        /// </summary>
        public bool IsAllCommandExecuted { get; set; }


    }
}

/*
 * Exports a record store reached through the SDK's workgroup connection to the export framework,
 * and builds the tree it shows. The tree has a server node, an optional DirectRoots node of
 * configured roots, an optional node of top-level documents, and an optional Location node split
 * by location type. Folder listings come from container records. Item listings turn each record
 * and, if enabled, each of its revisions into Document or DataItem objects, with typed property
 * values and user-defined fields. Every operation opens its own database through
 * GetDatabaseInstance and disposes it afterwards. GetRootFolders sets the UTC offset and fills the
 * record-type map that later filter strings and date conversions read, and _customOptions must be
 * set before any of these calls.
 */
using System.Windows.Forms;
using System.Text;
using System.Linq;
using System;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Drawing;
using System.Configuration;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Talnelio.Common.Branding;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Config;
using Talnelio.Common.EcmExporter.Config.CustomFilter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.EcmExporterWizard;
using Talnelio.Common.ExecutionReport;
using HPE = Talnelio.Common.EcmHPEContentExporter;
using Group = Talnelio.Common.EcmExporter.Group;

namespace Talnelio.Common.EcmHPEContentExporter
{
    /// <summary>
    /// Combines the pause/resume base class with the exporter, folder-by-id and security
    /// interfaces. Caches (users, groups, root folders, property sets, custom fields) live for the
    /// instance's lifetime and fill up as the tree is walked. Long loops check the pause signal
    /// between records, so a pause takes effect at the next record, location or revision rather
    /// than mid-call.
    /// </summary>
    public class HPEContentExporter : PauseAndResume, IEcmXmlStoreExporter,  IFolderByIdResolver, ISecurityExporter
    {
        #region private variables

        /// <summary>
        /// Holds the RetryInterval app setting, re-read on each GetDatabaseInstance and
        /// DownloadItem call. The wait after a failure is this value plus a fifth of it, in
        /// milliseconds with integer division: 1000 gives 1200 and 7 gives 8.
        /// </summary>
        private int _threadSleep;
        /// <summary>
        /// Executable name that RunningApps looks for among the running processes; HCPProcessName
        /// is the label reported when it is found.
        /// </summary>
        private const string HCPProcess = "hpecontent.exe";
        private const string HCPProcessName = "HPEContent Exporter";
        /// <summary>
        /// Serves both as the log source and, through Init, as the name of this exporter's separate
        /// log file.
        /// </summary>
        internal const string LogName = "HPEContentExporter";
        /// <summary>
        /// Set only by Connect and read by IsConnected and TestConnection. It records the outcome
        /// of the last Connect call; no session stays open behind it.
        /// </summary>
        private bool _isConnected;
        protected ImageList _foldersIconsImageList;
        /// <summary>
        /// The initializer's value is replaced in the constructor by the RetryCount app setting.
        /// int.Parse throws when that key is missing or not numeric, so construction fails without
        /// it. The value is used both for connection attempts and for download attempts.
        /// </summary>
        private readonly int _retryAttempts = 3;
        /// <summary>
        /// The single report instance handed out by ExecutionReport and by Stop, so entries added
        /// on stop appear in the report callers already hold.
        /// </summary>
        private readonly IExecutionReport _report = new EcmExecutionReport();
        /// <summary>
        /// Shared pause/stop signal polled by every long loop. Pause, Resume and Stop change it
        /// under a lock on the object itself.
        /// </summary>
        private readonly ProgressStatusIndicator _psi = new ProgressStatusIndicator();
        /// <summary>
        /// Cache of users keyed by FullName, written by AddSecurityEntity and read by
        /// GetEntityDetails. Each access locks the dictionary itself because ACL reads may run on
        /// several threads.
        /// </summary>
        private Dictionary<string, User> _users = new Dictionary<string, User>();
        /// <summary>
        /// Cache of groups keyed by DisplayName. Entries appear only when an ACL walk meets a
        /// group-type location.
        /// </summary>
        private readonly Dictionary<string, Group> _groups = new Dictionary<string, Group>();
        /// <summary>
        /// Returned unchanged by Version; nothing in this class assigns it.
        /// </summary>
        private string ServerVersion = "9.2";

        /// <summary>
        /// Maps each record behaviour to the names of all record types whose usual behaviour it is.
        /// GetAllRecordTypeAndIsCustomProperty fills it once, and GetHPECFilterString reads it to
        /// list the types in a search filter.
        /// </summary>
        private readonly Dictionary<HP.HPTRIM.SDK.RecordBehaviour, List<String>> BaseToCustomRecordType = new Dictionary<HP.HPTRIM.SDK.RecordBehaviour, List<String>>();
        /// <summary>
        /// Record-type name to that type's user-defined field properties. CreatePropertySet fills
        /// it when ExportCustomProperties is on, and GetItemProperties reads it to fetch those
        /// field values for each record of the type.
        /// </summary>
        private readonly Dictionary<string, List<Property>> RecordTypeToCustomProperties = new Dictionary<string, List<Property>>();
        /// <summary>
        /// Base UTC offset of the configured time zone, assigned in GetRootFolders and subtracted
        /// from record dates. With an offset of +02:00, a created date of 10:00 is stored as 08:00.
        /// It stays zero until GetRootFolders runs.
        /// </summary>
        private TimeSpan _serverUtcOffset;
        /// <summary>
        /// Configured direct roots keyed by record number. GetFolderById returns the cached folder
        /// for these ids, and GetSubFoldersLite skips any child container whose number is a key, so
        /// a root does not also appear under its normal parent.
        /// </summary>
        private readonly Dictionary<string, Folder> _rootFolders = new Dictionary<string, Folder>();

        /// <summary>
        /// The ten location-related item types. GetItemACL returns an empty list for items of these
        /// types, and GetSubFoldersLite does not search records beneath them.
        /// </summary>
        private ItemType[] LocationsCollection = new ItemType[] {
            ItemType.Location,
            ItemType.Organization,
            ItemType.Group,
            ItemType.Position,
            ItemType.Person,
            ItemType.ProjectTeam,
            ItemType.Committee,
            ItemType.Venue,
            ItemType.WorkGroup,
            ItemType.StorageProvider,
        };

        #endregion private variables

        #region constructor

        /// <summary>
        /// Order matters here. The SDK's binaries load path is set to the local directory of this
        /// assembly (CodeBase turned into a local path through Uri) before
        /// TrimApplicationBase.Initialize is called. The static property, permission, role and
        /// property-set tables are built before any folder or item can refer to them, and
        /// RetryCount is read last.
        /// </summary>
        public HPEContentExporter()
        {
            HP.HPTRIM.SDK.TrimApplicationBase.TrimBinariesLoadPath = Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            HPEContentProperties.InitializeProperties();
            HPEContentPermissions.InitializePermissions();
            HPEContentRoles.InitializeRoles();
            HPEContentPropertySets.InitializePropertySets();
            // Builds the icon list before the SDK is initialized; a failure there is only logged
            // and does not stop construction.
            InitImageList();
            HP.HPTRIM.SDK.TrimApplicationBase.Initialize();
            _retryAttempts = int.Parse(ConfigurationManager.AppSettings["RetryCount"]);
        }

        #endregion constructor

        #region Internal classes/ Enums
        /// <summary>
        /// Pairs a user or group with the highest role mask collected for it while an ACL is built.
        /// Mask has a public setter so UpdateUserGroupPermission can raise it in place; the entity
        /// is fixed at construction.
        /// </summary>
        public class UserGroupPermission
        {
            public UserGroupPermission(SecurityEntity userGroup, ulong mask)
            {
                UserOrGroup = userGroup;
                Mask = mask;
            }

            public SecurityEntity UserOrGroup { get; private set; }
            public ulong Mask { get; set; }

        }

        public enum HPECPermission : int
        {
            PermissionNone = 0,
            PermissionViewDocument = 1,
            PermissionViewMetadata = 2,
            PermissionUpdateDocument = 3,
            PermissionUpdateMetadata = 4,
            PermissionModifyRecordAccess = 5,
            PermissionDestroyRecord = 6,
            PermissionContributeContents = 7
        }


        #endregion Internal classes/ Enums

        #region Basic Exporter Properties

        public string Name
        {
            get { return "HPE Content"; }
        }

        public string Version
        {
            get { return ServerVersion; }
        }


        public bool IsDBConnected
        {
            get { return true; }
        }

        /// <summary>
        /// Does the exporter support Analyzer/Analysis feature
        /// </summary>
        public bool IsFolderAnalyzable
        {
            get { return true; }
        }

        /// <summary>
        /// Reflects only the outcome of the most recent Connect call. Every other operation opens
        /// its own database and does not consult this flag.
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
        }

        public bool RequiresAuthentication
        {
            get { return false; }
        }

        public bool RequiresStaThreadModelExport
        {
            get { return false; }
        }

        public bool RequiresOpenAuthentication
        {
            get { return false; }
        }

        public bool SupportsRemoteAccess
        {
            get { return false; }
        }

        public bool SupportLiteExport
        {
            get { return false; }
        }

        public bool SupportFullExport
        {
            get { return true; }
        }

        public bool SupportOrFilteringCondition
        {
            get { return true; }
        }

        public bool SupportsFiltering
        {
            get { return false; }
        }

        public bool SupplyFilters
        {
            get { return true; }
        }

        public bool SupportsCounting
        {
            get { return false; }
        }

        public bool SupportsThreads
        {
            get { return true; }
        }

        public IExecutionReport ExecutionReport
        {
            get { return _report; }
        }

        public bool AppsRunning
        {
            get { return false; }
        }

        /// <summary>
        /// Builds a fresh array on each read: it holds one display name when a process with the
        /// exporter's executable name is running, and is empty otherwise.
        /// </summary>
        public string[] RunningApps
        {
            get
            {
                List<string> apps = new List<string>();
                if (Talnelio.Common.Sys.Process.CheckProcesses(HCPProcess))
                {
                    apps.Add(HCPProcessName);
                }
                return apps.ToArray();
            }
        }

        public bool SupportsCustomOptions
        {
            get { return true; }
        }

        public bool HasUniqueVersionComments
        {
            get { return false; }
        }

        /// <summary>
        /// The getter serializes the options to XML, encodes the text as UTF-8 and returns it as
        /// Base64. The setter reverses those steps. A null value is ignored, and bad Base64,
        /// unreadable XML or a document of another type is swallowed, leaving the previous options
        /// in place.
        /// </summary>
        public string CustomOptionsData
        {
            get
            {
                string xml = Utils.SerializeToXml(_customOptions);
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(xml));
            }
            set
            {
                if (value == null) return;
                try
                {
                    byte[] base64Bytes = Convert.FromBase64String(value);
                    String xml = Encoding.UTF8.GetString(base64Bytes);
                    _customOptions = (CustomOptions)Utils.DeserializeFromXml(xml, typeof(CustomOptions));
                }
                catch
                { }
            }
        }

        public string ExportSpecData { get; set; }

        private CustomOptions _customOptions;
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> SkippedGroupsWithTheirSubGroupCount { get; set; }
        public System.Collections.Generic.Dictionary<string, int> GroupWithMaximumUsers { get; set; }

        /// <summary>
        /// The setter accepts only a CustomOptions instance. A null value also fails the type test
        /// and raises ArgumentException, unlike CustomOptionsData, which ignores null.
        /// </summary>
        public object CustomOptions
        {
            get { return _customOptions; }
            set
            {
                if (!(value is CustomOptions))
                    throw new ArgumentException("Value is not of type CustomOptions", "value");
                _customOptions = (CustomOptions)value;
            }
        }

        public string TypePropertyName
        {
            get { return "object_type"; }
        }

        #endregion Basic Exporter Properties

        #region Miscellaneous
        public void Close()
        {
            Log.WriteLine(LogLevel.Info, LogName, "Close(): Exporter Close called");
        }

        /// <summary>
        /// Wraps the options in the single wizard panel this exporter provides. The explicit cast
        /// throws InvalidCastException for any object that is not CustomOptions, while null passes
        /// through as null.
        /// </summary>
        public CustomOptionsWizardPanel[] GetCustomOptionsPanels(object options)
        {
            return new CustomOptionsWizardPanel[] { new WizardPanelCustomOptions(this, (CustomOptions)options)};
        }

        /// <summary>
        /// Sends this exporter's log lines to a separate log file named after LogName and always
        /// reports success.
        /// </summary>
        public bool Init()
        {
            Log.SetSeparateLogFile(LogName, LogName);
            return true;
        }

        /// <summary>
        /// A paused run is resumed before the stop is signalled, so the stop is not raised while
        /// the run is still held at a pause point. The stop signal is set under the same lock that
        /// Pause and Resume use, then an info entry is added and the shared report is returned.
        /// </summary>
        public IExecutionReport Stop()
        {
            if (_psi.PausedSignaled)
            {
                Resume();
            }
            lock (_psi)
            {
                _psi.SignalStop();
            }
            _report.AddEntry(ExecutionReportEntryType.Info, "Execution stopped by user");
            return _report;
        }
        #endregion Miscellaneous

        #region interface implementation.

        public ImageList IconsImageList
        {
            get
            {
                return _foldersIconsImageList;
            }
        }

        public bool SupportsPauseResume
        {
            get { return true; }
        }

        public bool SuportsPartialMigration
        {
            get { return false; }
        }

        public string[] FoldersToExport
        {
            get;
            set;
        }

        public string PreviousRePortLoacation
        {
            get;
            set;
        }

        public bool IsPartialMigration
        {
            get;
            set;
        }


        /// <summary>
        /// Icons are appended in a fixed order: server, folder, then the ten location kinds, then
        /// root documents. GetImageListIconIndex uses the numeric ItemType value directly as the
        /// index, so this order is what ties an item type to its icon. Fuchsia is passed as the
        /// transparent mask colour.
        /// </summary>
        protected void InitImageList()
        {
            try
            {
                _foldersIconsImageList = new ImageList
                {
                    ColorDepth = ColorDepth.Depth16Bit
                };
                Image serverImage = EmbeddedResourcesManager.GetBitmap(typeof(HPEContentExporter), "server");
                Image folderImage = EmbeddedResourcesManager.GetBitmap(typeof(HPEContentExporter), "folder");
                Image locationImage = EmbeddedResourcesManager.GetBitmap(typeof(HPEContentExporter), "location");
                Image organizationImage = EmbeddedResourcesManager.GetBitmap(typeof(HPEContentExporter), "organization");
                Image groupsImage = EmbeddedResourcesManager.GetBitmap(typeof(HPEContentExporter), "groups");
                Image positionImage = EmbeddedResourcesManager.GetBitmap(typeof(HPEContentExporter), "position");
                Image personImage = EmbeddedResourcesManager.GetBitmap(typeof(HPEContentExporter), "person");
                Image projectTeamImage = EmbeddedResourcesManager.GetBitmap(typeof(HPEContentExporter), "projectteam");
                Image committeeImage = EmbeddedResourcesManager.GetBitmap(typeof(HPEContentExporter), "committee");
                Image venueImage = EmbeddedResourcesManager.GetBitmap(typeof(HPEContentExporter), "venue");
                Image workgroupImage = EmbeddedResourcesManager.GetBitmap(typeof(HPEContentExporter), "workgroup");
                Image storageProviderImage = EmbeddedResourcesManager.GetBitmap(typeof(HPEContentExporter), "storageprovider");
                Image rootDocumentsImage = EmbeddedResourcesManager.GetBitmap(typeof(HPEContentExporter), "rootdocuments");
                _foldersIconsImageList.Images.Add(serverImage, Color.Fuchsia);
                _foldersIconsImageList.Images.Add(folderImage, Color.Fuchsia);
                _foldersIconsImageList.Images.Add(locationImage, Color.Fuchsia);
                _foldersIconsImageList.Images.Add(organizationImage, Color.Fuchsia);
                _foldersIconsImageList.Images.Add(groupsImage, Color.Fuchsia);
                _foldersIconsImageList.Images.Add(positionImage, Color.Fuchsia);
                _foldersIconsImageList.Images.Add(personImage, Color.Fuchsia);
                _foldersIconsImageList.Images.Add(projectTeamImage, Color.Fuchsia);
                _foldersIconsImageList.Images.Add(committeeImage, Color.Fuchsia);
                _foldersIconsImageList.Images.Add(venueImage, Color.Fuchsia);
                _foldersIconsImageList.Images.Add(workgroupImage, Color.Fuchsia);
                _foldersIconsImageList.Images.Add(storageProviderImage, Color.Fuchsia);
                _foldersIconsImageList.Images.Add(rootDocumentsImage, Color.Fuchsia);
            }
            catch (Exception ex)
            {
                // A missing resource or any other failure is only logged. The list keeps whatever
                // icons were added before the failure, so later indexes may point past its end.
                Log.WriteLine(LogLevel.Warning, LogName, "Failed to load icon image list", ex);
            }
        }

        /// <summary>
        /// Unboxes the item's ItemType property and uses its numeric value as the icon index. An
        /// item without that property makes the unboxing throw.
        /// </summary>
        public int GetImageListIconIndex(Item item)
        {
            return (int)(ItemType)item.GetPropertyValue(HPEContentProperties.ItemType);
        }

        /// <summary>
        /// Gives index 0, the server icon, for every type number.
        /// </summary>
        public int GetImageListIconIndex(int itemType)
        {
            return 0;
        }

        /// <summary>
        /// Explicit interface member that hands the reset event to the base class's SetMRE.
        /// </summary>
        void IEcmXmlStoreExporter.SetMRE(ManualResetEvent mre)
        {
            base.SetMRE(mre);
        }

        /// <summary>
        /// The server, dataset, port and credentials come from the custom options inside
        /// GetDatabaseInstance. The result is whether that database reports itself connected, and
        /// the database is disposed straight afterwards, so the flag records reachability rather
        /// than keeping a session open for later calls.
        /// </summary>
        public bool Connect(string connection, string username, string password, bool runAsCommandLine)
        {
            HP.HPTRIM.SDK.Database database = null;
            try
            {
                database = GetDatabaseInstance();
             
                _isConnected = database.IsConnected;
                return _isConnected;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, LogName, "Failed to connect HPEContent Server.", ex);
                _isConnected = false;
                return _isConnected;
            }
            finally
            {
                if (database != null)
                {
                    database.Dispose();
                }
            }
        }

        /// <summary>
        /// Answers from the flag that Connect left and does not contact the server; before any
        /// Connect call it reports failure.
        /// </summary>
        public bool TestConnection(out string errorMessage)
        {
            errorMessage = string.Empty;
            if (_isConnected)
            {
                return true;
            }
            errorMessage = "Fail to connect the Server";
            return false;
        }

        /// <summary>
        /// Sets the connection properties and calls Connect up to _retryAttempts times, stopping at
        /// the first success. With RetryCount 3 and RetryInterval 1000 there are at most three
        /// tries with a 1200 ms wait after each failure, including the last. The instance is
        /// returned whether or not it connected, and the caller owns it and must dispose it.
        /// </summary>
        private HP.HPTRIM.SDK.Database GetDatabaseInstance()
        {
            HP.HPTRIM.SDK.Database database = new HP.HPTRIM.SDK.Database();
            _threadSleep = int.Parse(ConfigurationManager.AppSettings["RetryInterval"]);
            for (int i = 1; i <= _retryAttempts; i++)
            {
                try
                {
                    // All properties are reassigned on every attempt. A non-numeric Port makes
                    // Convert.ToInt32 throw inside the try, so it counts as a failed attempt
                    // rather than escaping.
                    database.Id = _customOptions.DatasetID;
                    database.WorkgroupServerName = _customOptions.ServerName;
                    database.AuthenticationMethod = HP.HPTRIM.SDK.ClientAuthenticationMechanism.Workgroup;
                    database.WorkgroupServerPort = Convert.ToInt32(_customOptions.Port);
                    database.SetAuthenticationCredentials(_customOptions.Username, _customOptions.Password);
                    database.Connect();
                    
                    break;
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Warning, this, "Error in connection, tried attempt: " + i.ToString(), ex);
                     Thread.Sleep(_threadSleep + (_threadSleep / 5));
                }
            }
                       
            return database;
        }

        #endregion interface implementation.

        #region Document Methods

        /// <summary>
        /// Retries the whole download up to _retryAttempts times, opening a fresh database each
        /// time, and that database open has its own retries. Version items are resolved through
        /// their parent record and revision index; other items are fetched by record number. An
        /// attempt that writes nothing, such as a non-electronic record or a missing revision,
        /// leaves result false and is retried and waited on like a failure.
        /// </summary>
        public bool DownloadItem(Folder parent, Item item, string destinationPath, string filename, out string errorMessage)
        {
            bool result = false;
            errorMessage = string.Empty;
            HP.HPTRIM.SDK.Database database = null;
            _threadSleep = int.Parse(ConfigurationManager.AppSettings["RetryInterval"]);
            for(int i = 1; i <= _retryAttempts; i++)
            {
                try
                {
                    // A pause is honoured at the start of each attempt, before any server work.
                    if (_psi.PausedSignaled)
                    {
                        WaitOne();
                    }
                    database = GetDatabaseInstance();
                    // For version items, ParentDocId holds the record number and ID holds the
                    // revision index, both as CreateDocument stored them.
                    if ((bool)item.GetPropertyValue(HPEContentProperties.IsVersionDocument))
                    {
                        HP.HPTRIM.SDK.Record record = new HP.HPTRIM.SDK.Record(database, (string)item.GetPropertyValue(HPEContentProperties.ParentDocId));
                        if (record.IsElectronic)
                        {
                            HP.HPTRIM.SDK.RecordRevisions childRevisions = record.ChildRevisions;
                            uint revisionNumber = 0;
                            // If the ID does not parse, revisionNumber stays 0 and that value is
                            // passed to getItem.
                            uint.TryParse((string)item.GetPropertyValue(HPEContentProperties.ID), out revisionNumber);
                            HP.HPTRIM.SDK.RecordRevision recordRevision = childRevisions.getItem(revisionNumber);
                            if (recordRevision != null)
                            {
                                try
                                {
                                    // Extract may write to a path other than the one requested.
                                    // When it does, the file is moved to the expected name so
                                    // callers find it under filename. File.Move throws if the
                                    // target already exists, and the outer catch then treats the
                                    // attempt as failed.
                                    string revisionPath = recordRevision.Extract(destinationPath + "\\" + filename, false);
                                    if (revisionPath != destinationPath + "\\" + filename)
                                    {
                                        if (File.Exists(revisionPath))
                                            File.Move(revisionPath, destinationPath + "\\" + filename);
                                    }
                                    result = true;
                                }
                                catch (HP.HPTRIM.SDK.TrimException trimEx)
                                {
                                    // A TrimException is treated as a problem with the target
                                    // name: the revision is extracted under a GUID name and then
                                    // renamed. result becomes true only if that extracted file
                                    // exists.
                                    Log.WriteLine(LogLevel.Debug, this, "Error downloading revison due to invalid character. Downloading with alternative name and renaming to original", trimEx);
                                    string alternativeName = Guid.NewGuid().ToString();
                                    string revisionPath = recordRevision.Extract(destinationPath + "\\" + alternativeName, false);
                                    
                                    if (File.Exists(revisionPath))
                                    {
                                        File.Move(revisionPath, destinationPath + "\\" + filename);
                                        result = true;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Non-version items carry the record number in ID, which identifies the
                        // record directly.
                        HP.HPTRIM.SDK.Record record = new HP.HPTRIM.SDK.Record(database, (string)item.GetPropertyValue(HPEContentProperties.ID));
                        if (record.IsElectronic)
                        {
                            try
                            {
                                record.GetDocument(destinationPath + "\\" + filename, false, "", "");
                                result = true;
                            }
                            catch (HP.HPTRIM.SDK.TrimException trimEx)
                            {
                                // Same fallback as for revisions: write under a GUID name, then
                                // move the file to the requested filename.
                                Log.WriteLine(LogLevel.Debug, this, "Error downloading Item due to invalid character. Downloading with alternative name and renaming to original", trimEx);
                                string alternativeName = Guid.NewGuid().ToString();
                                string revisionPath = record.GetDocument(destinationPath + "\\" + alternativeName, false, "", "");

                                if (File.Exists(revisionPath))
                                {
                                    File.Move(revisionPath, destinationPath + "\\" + filename);
                                    result = true;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception text is kept in errorMessage so a caller that sees false can
                    // report why the last failing attempt failed.
                    Log.WriteLine(LogLevel.Warning, this, "Error downloading Item, tried attempt: " + i.ToString(), ex);
                    errorMessage = ex.ToString();
                }
                finally
                {
                    // Each attempt disposes its own database, so no connection is carried over
                    // between retries.
                    if (database != null)
                    {
                        database.Dispose();
                    }
                }
                // Leave on success; otherwise wait the same interval plus a fifth as for
                // connections, even after the final attempt.
                if (result) break;
                Thread.Sleep(_threadSleep + (_threadSleep / 5));
            }
                       
            return result;
        }

        /// <summary>
        /// Returns true without contacting the server or writing anything.
        /// </summary>
        public bool DownloadItem(string uniqueId, string destinationPath, string filename)
        {
            return true;
        }

        /// <summary>
        /// Records carry no attachments of their own, so there is nothing to download.
        /// </summary>
        public bool DownloadAttachments(Item item, string destinationBasePath, string destinationFolder, bool useRealNames)
        {
            return true;
        }

        /// <summary>
        /// Attachments cannot be fetched one at a time here; any call throws.
        /// </summary>
        public bool DownloadAttachment(string itemId, string attachmentId, string destinationPath, string filename)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Counts by building the full item listing, so with ExportVersions on, a record with two
        /// revisions counts as three. A null listing, which GetFolderItems returns on failure,
        /// counts as zero.
        /// </summary>
        public int GetItemCount(Folder parent)
        {
            Item[] items = GetFolderItems(parent, null, false, 0);
            return items == null ? 0 : items.Length;
        }

        #endregion Document Methods

        #region Permission
        /// <summary>
        /// Looks up the user and group caches first. On a miss a User is created whose names all
        /// equal the id, and it is added to the cache.
        /// </summary>
        public SecurityEntity GetEntityDetails(string id)
        {
            User user;
            lock (_users)
            {
                // The lookup uses the id as key, and the user cache is keyed by FullName, so a hit
                // depends on the two matching.
                if (_users.TryGetValue(id, out user))
                {
                    return user;
                }
            }
            // Groups are present only when an earlier ACL walk met a group-type location.
            Group group;
            lock (_groups)
            {
                if (_groups.TryGetValue(id, out group))
                {
                    return group;
                }
            }
            // A miss builds a new User from the id and caches it, so an unknown id never yields a
            // group.
            user = GetSecurityEntity(id, true) as User;
            if (user != null)
            {
                return user;
            }
            return null;
        }

        /// <summary>
        /// With security export off, every folder gets an empty list. Only real folder nodes are
        /// read from the server; server, DirectRoots and virtual nodes also get an empty list. A
        /// null can come back when the server read fails.
        /// </summary>
        public AccessControlList GetFolderACL(Folder folder)
        {
            if (!_customOptions.ExportSecurity)
            {
                return new AccessControlList();
            }

            Log.WriteLine(LogLevel.Debug, LogName, "GetFolderACL(): Name: '{0}'", folder.Name);

            if ((ItemType)folder.GetPropertyValue(HPEContentProperties.ItemType) == ItemType.Folder)
            {
                return GetTrimItemACL(folder.Id);
            }
            return new AccessControlList();
        }

        /// <summary>
        /// Location entries and version items get an empty list; only the main record item,
        /// identified by its ID, has its access control read. As with folders, a failed read yields
        /// null.
        /// </summary>
        public AccessControlList GetItemACL(Item item)
        {
            if (!_customOptions.ExportSecurity)
            {
                return new AccessControlList();
            }

            Log.WriteLine(LogLevel.Debug, LogName, "GetItemACL(): Name: '{0}'", item.Name);
           
            ItemType itemType = (ItemType)item.GetPropertyValue(HPEContentProperties.ItemType);
            if (LocationsCollection.Contains(itemType))
            {
                return new AccessControlList();
            }
            if ((bool)item.GetPropertyValue(HPEContentProperties.IsVersionDocument))
            {
                return new AccessControlList();
            }
            return GetTrimItemACL((string)item.GetPropertyValue(HPEContentProperties.ID));
        }

        /// <summary>
        /// Reads up to seven kinds of access control from one record and merges them into a single
        /// list with one entry per location name, holding the highest role mask that location
        /// received. A null or empty id gives an empty list without opening a database. Any failure
        /// is logged and returns null, and the database is disposed before the list is assembled.
        /// </summary>
        private AccessControlList GetTrimItemACL(string trimitemid)
        {
            Dictionary<string, UserGroupPermission> nameToRoleMask = new Dictionary<string, UserGroupPermission>();
            HP.HPTRIM.SDK.Database database = null;
            if(string.IsNullOrEmpty(trimitemid))
            {
                return new AccessControlList();
            }
            try
            {
                database = GetDatabaseInstance();
                HP.HPTRIM.SDK.Record item = new HP.HPTRIM.SDK.Record(database, trimitemid);               

                // acltype runs from 1 to 7. Each value is cast to the SDK's AccessControlType, and
                // a value that matches no case is ignored.
                for (int acltype = 1; acltype < 8; ++acltype)
                {
                    if (_psi.PausedSignaled)
                    {
                        WaitOne();
                    }
                    HP.HPTRIM.SDK.LocationList locationList = item.AccessControlList.GetAccessLocations(acltype);
                    if (locationList != null && locationList.Count > 0)
                    {
                        
                        // Each access kind adds one role's mask. The merge keeps the larger mask
                        // per location, so the order of this loop does not change the result.
                        switch ((HP.HPTRIM.SDK.AccessControlType)acltype)
                        {

                            case HP.HPTRIM.SDK.AccessControlType.CanSee:
                                UpdateUserGroupPermission(nameToRoleMask, locationList,  HPEContentRoles.ViewDocument.Mask);
                                break;
                            case HP.HPTRIM.SDK.AccessControlType.CanView:
                                UpdateUserGroupPermission(nameToRoleMask, locationList, HPEContentRoles.ViewMetadata.Mask);
                                break;
                            case HP.HPTRIM.SDK.AccessControlType.CanModify:
                                UpdateUserGroupPermission(nameToRoleMask, locationList, HPEContentRoles.UpdateDocument.Mask);
                                break;
                            case HP.HPTRIM.SDK.AccessControlType.CanAdmin:
                                UpdateUserGroupPermission(nameToRoleMask, locationList, HPEContentRoles.UpdateMetadata.Mask);
                                break;
                            case HP.HPTRIM.SDK.AccessControlType.CanGrant:
                                UpdateUserGroupPermission(nameToRoleMask, locationList, HPEContentRoles.ModifyRecordAccess.Mask);
                                break;
                            case HP.HPTRIM.SDK.AccessControlType.CanDestroy:
                                UpdateUserGroupPermission(nameToRoleMask, locationList, HPEContentRoles.DestroyRecord.Mask);
                                break;
                            case HP.HPTRIM.SDK.AccessControlType.CanExempt:
                                UpdateUserGroupPermission(nameToRoleMask, locationList, HPEContentRoles.ContributeContents.Mask);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed Getting ACL for Trim Item Id: {0}", trimitemid, ex);
                return null;
            }
            finally
            {
                if (database != null)
                {
                    database.Dispose();
                }
            }

            // Builds the returned list from the merged dictionary, one entry per distinct location
            // name with its highest mask.
            var dctAcl = new AccessControlList();
            foreach (var usergroup in nameToRoleMask)
            {
                dctAcl.AddEntry(new AccessControlEntry(usergroup.Value.Mask, usergroup.Value.UserOrGroup));
            }
            return dctAcl;
        }

        /// <summary>
        /// Merges one access kind into the per-location map. A location already present keeps
        /// whichever mask is numerically larger, not a combination of the two. A new location
        /// becomes a Group when its type is Group and a User otherwise, and it is added to the
        /// shared security caches through GetSecurityEntity.
        /// </summary>
        private void UpdateUserGroupPermission(Dictionary<string, UserGroupPermission> nameToRoleMask, HP.HPTRIM.SDK.LocationList acls, ulong roleMask)
        {
            foreach (HP.HPTRIM.SDK.Location acl in acls)
            {
                if (_psi.PausedSignaled)
                {
                    WaitOne();
                }
                if (nameToRoleMask.ContainsKey(acl.Name))
                {
                    var userGroupPerms = nameToRoleMask[acl.Name];
                    // Only a strictly larger mask replaces the stored one, so an equal mask leaves
                    // the first entry untouched.
                    if (roleMask > userGroupPerms.Mask)
                    {
                        userGroupPerms.Mask = roleMask;
                        nameToRoleMask[acl.Name] = userGroupPerms;
                    }
                }
                else
                {
                    SecurityEntity user;
                    if (acl.TypeOfLocation == HP.HPTRIM.SDK.LocationType.Group)
                    {
                        user = GetSecurityEntity(acl.Name, false);
                    }
                    else
                    {
                        user = GetSecurityEntity(acl.Name, true);
                    }

                    nameToRoleMask[acl.Name] = new UserGroupPermission(user, roleMask);
                }
            }
        }

        /// <summary>
        /// Builds a User or Group whose identifying names are all set to the given id, then offers
        /// it to the caches. The new instance is returned even when the cache already held an
        /// entity under the same key, so callers may get an object different from the cached one.
        /// </summary>
        private SecurityEntity GetSecurityEntity(string entityId, bool isUser)
        {
            SecurityEntity entity;
            if (isUser)
            {
                entity = new User(entityId, entityId, entityId, null);
            }
            else
            {
                entity = new Group(entityId, entityId, entityId);
            }
            AddSecurityEntity(entity);

            return entity;
        }

        /// <summary>
        /// First one wins: an entity whose key (FullName for users, DisplayName for groups) is
        /// already cached is not added again. Each dictionary is locked separately while it is
        /// checked and updated.
        /// </summary>
        private void AddSecurityEntity(SecurityEntity entity)
        {
            if (entity is User)
            {
                var user = entity as User;
                lock (_users)
                {
                    if (!_users.ContainsKey(user.FullName))
                    {
                        _users.Add(user.FullName, user);
                    }
                }
            }
            else
            {
                var group = entity as Group;
                lock (_groups)
                {
                    if (!_groups.ContainsKey(group.DisplayName))
                    {
                        _groups.Add(group.DisplayName, group);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the shared static permission table, not a copy.
        /// </summary>
        public Permission[] GetPermissions()
        {
            return HPEContentPermissions.AllPermissions;
        }

        /// <summary>
        /// Returns the shared static role table; GetAllRoles hands out the same array.
        /// </summary>
        public Role[] GetRoles()
        {
            return HPEContentRoles.AllRoles;
        }

        #endregion Permission         

        #region folder methods
        /// <summary>
        /// Sets the UTC offset first, then builds the top nodes in a fixed order: server,
        /// DirectRoots when roots are configured, Root documents when that option is on, and
        /// Location when at least one location exists. It finishes by filling the record-type map
        /// that GetHPECFilterString needs once ExportCustomRecords is on. Only the server node's
        /// property additions are guarded; failures in the location search or the record-type load
        /// propagate to the caller.
        /// </summary>
        public Folder[] GetRootFolders()
        {
            _serverUtcOffset = GetServerUtcOffset();
            Log.WriteLine(LogLevel.Info, LogName, "Getting root folders.");
            string serverName = _customOptions.ServerName;
            List<Folder> folders = new List<Folder>();

            // The server node uses the server name as name, href, ID and title. Its Server item
            // type makes GetSubFoldersLite search every container.
            Folder serverFolder = new Folder(null, serverName, serverName, HPEContentPropertySets.ServerPropertySet);
            try
            {
                serverFolder.AddPropertyValue(HPEContentProperties.ID, serverName);
                serverFolder.AddPropertyValue(HPEContentProperties.Name, serverName);
                serverFolder.AddPropertyValue(HPEContentProperties.RecordTitle, serverName);
                serverFolder.AddPropertyValue(HPEContentProperties.ItemType, ItemType.Server);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed adding property to folder {0}.", serverName, ex);
            }

            folders.Add(serverFolder);

            //Have additional root.
            if (GetDirectRoots().Count > 0)
            {
                // The Href "DirectRoots" is what GetSubFoldersLite checks to send this node to
                // GetRootCabinet. It also carries the Server item type and property set.
                // GetDirectRoots counts entries after trimming, so a list with one blank entry
                // still creates the node.
                Folder directRootFolder = new Folder(null, "DirectRoots", "DirectRoots", HPEContentPropertySets.ServerPropertySet);
                directRootFolder.AddPropertyValue(HPEContentProperties.ID, "DirectRoots");
                directRootFolder.AddPropertyValue(HPEContentProperties.Name, "DirectRoots");
                directRootFolder.AddPropertyValue(HPEContentProperties.RecordTitle, "DirectRoots");
                directRootFolder.AddPropertyValue(HPEContentProperties.ItemType, ItemType.Server);
                folders.Add(directRootFolder);
            }

            // The option name is used as it stands. The node is virtual, and GetFolderItems fills
            // it with top-level working-document records.
            if (_customOptions.ExportOrpanRootDocument)
            {
                Folder rootDocFolder = CreateFolder(null, "Root documents", "Root documents", HPEContentPropertySets.VirtualFolderPropertySet);
                rootDocFolder.AddPropertyValue(HPEContentProperties.ItemType, ItemType.RootDocumentsFolder);
                rootDocFolder.AddPropertyValue(HPEContentProperties.RecordTitle, "Root documents");
                folders.Add(rootDocFolder);
            }
            if (_customOptions.ExportLocation)
            {
                // The using block disposes this connection once the existence check is done; the
                // search is only used for its count.
                using (HP.HPTRIM.SDK.Database database = GetDatabaseInstance())
                {
                    HP.HPTRIM.SDK.TrimMainObjectSearch tmoLocationSearch = new HP.HPTRIM.SDK.TrimMainObjectSearch(database, HP.HPTRIM.SDK.BaseObjectTypes.Location);
                    tmoLocationSearch.SelectAll();
                    if (tmoLocationSearch.Count > 0)
                    {
                        Folder locationFolder = CreateFolder(null, "Location", "Locations", HPEContentPropertySets.VirtualFolderPropertySet);
                        locationFolder.AddPropertyValue(HPEContentProperties.ItemType, ItemType.Location);
                        locationFolder.AddPropertyValue(HPEContentProperties.RecordTitle, "Location");
                        folders.Add(locationFolder);
                    }
                }
            }

            // Get all record type and udf
            GetAllRecordTypeAndIsCustomProperty();
            return folders.ToArray();
        }
 
        /// <summary>
        /// Returns the configured root numbers trimmed, with duplicates dropped and the first order
        /// kept. For " 12/3", "12/3 " and "7" the result is "12/3" and "7". A null setting gives an
        /// empty list, and a blank entry is kept as an empty string, which GetRootCabinet later
        /// skips.
        /// </summary>
        private List<string> GetDirectRoots()
        {
            List<string> directChildRoots = new List<string>();
            if (_customOptions.AdditionalRootFolders != null)
            {
                foreach (string rootFolder in _customOptions.AdditionalRootFolders)
                {
                    if (!directChildRoots.Contains(rootFolder.Trim()))
                    {
                        directChildRoots.Add(rootFolder.Trim());
                    }
                }
            }
            return directChildRoots;
        }

        /// <summary>
        /// Opens the record by number and returns null when its record type's usual behaviour is
        /// not Container. A cached direct root is returned as is. Otherwise a new parentless folder
        /// is built with the same naming, href and properties that GetSubFoldersLite uses. Any
        /// failure, including an unknown number, is logged and returns null.
        /// </summary>
        public Folder GetFolderById(string folderId, string folderPath, List<Folder> possibleParentFolders)
        {
            HP.HPTRIM.SDK.Database database = null;
            try
            {
                database = GetDatabaseInstance();

                HP.HPTRIM.SDK.Record record = new HP.HPTRIM.SDK.Record(database, folderId);
                Folder folder;
                if(record.RecordType.UsualBehaviour != HP.HPTRIM.SDK.RecordBehaviour.Container)
                {
                    return null;
                }
                if (!this._rootFolders.TryGetValue(folderId, out folder))
                {
                    // The name is made unique from the title and record name, the href points at
                    // the record number, and the container property set is used.
                    folder = new Folder(null, GenerateUniqueRecordName(record), GetItemHref(record), GetPropertiesSet(record.RecordType, true))
                    {
                        Id = record.Number
                    };
                    folder.AddPropertyValue(HPEContentProperties.ID, record.Number);
                    folder.AddPropertyValue(HPEContentProperties.ItemType, ItemType.Folder);
                    GetItemProperties(record, folder);
                }
                return folder;
            }            
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed to get folder by id", ex);
                return null;
            }
            finally
            {
                if (database != null)
                {
                    database.Dispose();
                }
            }
        }

        /// <summary>
        /// Listing child folders always goes through the lite path.
        /// </summary>
        public Folder[] GetSubFolders(Folder parent)
        {
            return GetSubFoldersLite(parent);
        }

        /// <summary>
        /// Resolves each configured root by record number and marks it for export under the
        /// DirectRoots node. It also adds each root to parent.ChildFolders, so the next listing
        /// comes from that cache, and to the root cache, so the server's listing leaves it out.
        /// </summary>
        private Folder[] GetRootCabinet(Folder parent)
        {
            List<Folder> result = new List<Folder>();
            List<Folder> folder = new List<Folder>();
            List<string> directRootFolderNames = GetDirectRoots();
            if (directRootFolderNames != null && directRootFolderNames.Count > 0)
            {
                foreach (string rootFolderName in directRootFolderNames)
                {
                    if (!string.IsNullOrEmpty(rootFolderName))
                    {
                        try
                        {
                            if (_psi.PausedSignaled)
                            {
                                WaitOne();
                            }
                            Log.WriteLine(LogLevel.Error, this, "Processing direct root folder {0}", rootFolderName);
                            Folder hpecFolder;
                            // A root resolved once keeps its Parent and CheckedToExport setting,
                            // because later calls reuse the cached folder instead of resolving it
                            // again.
                            if (!this._rootFolders.TryGetValue(rootFolderName, out hpecFolder))
                            {
                                folder.Add(parent);
                                hpecFolder = GetFolderById(rootFolderName, null, folder);
                                if (hpecFolder != null)
                                {
                                    hpecFolder.Parent = parent;
                                    hpecFolder.CheckedToExport = true;
                                    this._rootFolders.Add(rootFolderName, hpecFolder);
                                }
                            }
                            if (hpecFolder != null)
                            {
                                result.Add(hpecFolder);
                                parent.ChildFolders.Add(hpecFolder);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Error, this, "Failed creating custom direct root folder {0}", rootFolderName, ex);
                        }
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns cached children first and sends the DirectRoots node to GetRootCabinet.
        /// Otherwise the parent's type decides: Server searches every container, Folder searches
        /// containers inside that record, and Location yields one virtual folder per location type
        /// that has at least one location. Location-type nodes and the root-documents node have no
        /// subfolders. Errors are logged and whatever was collected before them is returned.
        /// </summary>
        public Folder[] GetSubFoldersLite(Folder parent)
        {
            if (parent.HasChildFolders)
            {
                return parent.ChildFolders.ToArray();
            }

            if (parent.Href == "DirectRoots")
            {
                return GetRootCabinet(parent);
            }

            List<Folder> subfolders = new List<Folder>();
            HP.HPTRIM.SDK.Database database = null;
            try
            {
                database = GetDatabaseInstance();
                HP.HPTRIM.SDK.TrimMainObjectSearch tmoContainerSearch = new HP.HPTRIM.SDK.TrimMainObjectSearch(database, HP.HPTRIM.SDK.BaseObjectTypes.Record);
                // The container filter is set before the scope is chosen. It names the container
                // record types, or just the behaviour itself when the record-type map is empty or
                // custom records are off.
                tmoContainerSearch.SetFilterString(GetHPECFilterString(HP.HPTRIM.SDK.RecordBehaviour.Container));
                ItemType itemTypeCategory = (ItemType)parent.GetPropertyValue(HPEContentProperties.ItemType);
                if (itemTypeCategory == ItemType.Server)
                {
                    tmoContainerSearch.SelectAll();
                }
                else if (itemTypeCategory == ItemType.Folder)
                {
                    HP.HPTRIM.SDK.Record parentContainerRecord = new HP.HPTRIM.SDK.Record(database, parent.Id);
                    if (parentContainerRecord != null)
                    {
                        tmoContainerSearch.SelectThoseWithin(parentContainerRecord);
                    }
                }

                // Each location type runs its own full search only to test whether it has any
                // location. The categories are always added in the same order, and the Location
                // node itself never lists records.
                if (itemTypeCategory == ItemType.Location)
                {
                    HP.HPTRIM.SDK.TrimMainObjectSearch tmoLocationSearchOrganization = new HP.HPTRIM.SDK.TrimMainObjectSearch(database, HP.HPTRIM.SDK.BaseObjectTypes.Location);
                    tmoLocationSearchOrganization.SetFilterString("type:Organization");
                    tmoLocationSearchOrganization.SelectAll();
                    if (tmoLocationSearchOrganization.Count > 0)
                    {
                        Folder organizationFolder = CreateFolder(parent, "Organization", "Organization", HPEContentPropertySets.VirtualFolderPropertySet);
                        organizationFolder.AddPropertyValue(HPEContentProperties.ItemType, ItemType.Organization);
                        subfolders.Add(organizationFolder);
                    }

                    HP.HPTRIM.SDK.TrimMainObjectSearch tmoLocationSearchGroup = new HP.HPTRIM.SDK.TrimMainObjectSearch(database, HP.HPTRIM.SDK.BaseObjectTypes.Location);
                    tmoLocationSearchGroup.SetFilterString("type:Group");
                    tmoLocationSearchGroup.SelectAll();
                    if (tmoLocationSearchGroup.Count > 0)
                    {
                        Folder groupFolder = CreateFolder(parent, "Group", "Group", HPEContentPropertySets.VirtualFolderPropertySet);
                        groupFolder.AddPropertyValue(HPEContentProperties.ItemType, ItemType.Group);
                        subfolders.Add(groupFolder);
                    }

                    HP.HPTRIM.SDK.TrimMainObjectSearch tmoLocationSearchPosition = new HP.HPTRIM.SDK.TrimMainObjectSearch(database, HP.HPTRIM.SDK.BaseObjectTypes.Location);
                    tmoLocationSearchPosition.SetFilterString("type:Position");
                    tmoLocationSearchPosition.SelectAll();
                    if (tmoLocationSearchPosition.Count > 0)
                    {
                        Folder positionFolder = CreateFolder(parent, "Position", "Position", HPEContentPropertySets.VirtualFolderPropertySet);
                        positionFolder.AddPropertyValue(HPEContentProperties.ItemType, ItemType.Position);
                        subfolders.Add(positionFolder);
                    }

                    HP.HPTRIM.SDK.TrimMainObjectSearch tmoLocationSearchPerson = new HP.HPTRIM.SDK.TrimMainObjectSearch(database, HP.HPTRIM.SDK.BaseObjectTypes.Location);
                    tmoLocationSearchPerson.SetFilterString("type:Person");
                    tmoLocationSearchPerson.SelectAll();
                    if (tmoLocationSearchPerson.Count > 0)
                    {
                        Folder personFolder = CreateFolder(parent, "Person", "Person", HPEContentPropertySets.VirtualFolderPropertySet);
                        personFolder.AddPropertyValue(HPEContentProperties.ItemType, ItemType.Person);
                        subfolders.Add(personFolder);
                    }

                    HP.HPTRIM.SDK.TrimMainObjectSearch tmoLocationSearchProjectTeam = new HP.HPTRIM.SDK.TrimMainObjectSearch(database, HP.HPTRIM.SDK.BaseObjectTypes.Location);
                    tmoLocationSearchProjectTeam.SetFilterString("type:ProjectTeam");
                    tmoLocationSearchProjectTeam.SelectAll();
                    if (tmoLocationSearchProjectTeam.Count > 0)
                    {
                        Folder projectTeamFolder = CreateFolder(parent, "ProjectTeam", "ProjectTeam", HPEContentPropertySets.VirtualFolderPropertySet);
                        projectTeamFolder.AddPropertyValue(HPEContentProperties.ItemType, ItemType.ProjectTeam);
                        subfolders.Add(projectTeamFolder);
                    }

                    HP.HPTRIM.SDK.TrimMainObjectSearch tmoLocationSearchCommittee = new HP.HPTRIM.SDK.TrimMainObjectSearch(database, HP.HPTRIM.SDK.BaseObjectTypes.Location);
                    tmoLocationSearchCommittee.SetFilterString("type:Committee");
                    tmoLocationSearchCommittee.SelectAll();
                    if (tmoLocationSearchCommittee.Count > 0)
                    {
                        Folder committeeFolder = CreateFolder(parent, "Committee", "Committee", HPEContentPropertySets.VirtualFolderPropertySet);
                        committeeFolder.AddPropertyValue(HPEContentProperties.ItemType, ItemType.Committee);
                        subfolders.Add(committeeFolder);
                    }

                    HP.HPTRIM.SDK.TrimMainObjectSearch tmoLocationSearchVenue = new HP.HPTRIM.SDK.TrimMainObjectSearch(database, HP.HPTRIM.SDK.BaseObjectTypes.Location);
                    tmoLocationSearchVenue.SetFilterString("type:Venue");
                    tmoLocationSearchVenue.SelectAll();
                    if (tmoLocationSearchVenue.Count > 0)
                    {
                        Folder venueFolder = CreateFolder(parent, "Venue", "Venue", HPEContentPropertySets.VirtualFolderPropertySet);
                        venueFolder.AddPropertyValue(HPEContentProperties.ItemType, ItemType.Venue);
                        subfolders.Add(venueFolder);
                    }

                    HP.HPTRIM.SDK.TrimMainObjectSearch tmoLocationSearchWorkgroup = new HP.HPTRIM.SDK.TrimMainObjectSearch(database, HP.HPTRIM.SDK.BaseObjectTypes.Location);
                    tmoLocationSearchWorkgroup.SetFilterString("type:Workgroup");
                    tmoLocationSearchWorkgroup.SelectAll();
                    if (tmoLocationSearchWorkgroup.Count > 0)
                    {
                        Folder workgroupFolder = CreateFolder(parent, "Workgroup", "Workgroup", HPEContentPropertySets.VirtualFolderPropertySet);
                        workgroupFolder.AddPropertyValue(HPEContentProperties.ItemType, ItemType.WorkGroup);
                        subfolders.Add(workgroupFolder);
                    }

                    HP.HPTRIM.SDK.TrimMainObjectSearch tmoLocationSearchStorageProvider = new HP.HPTRIM.SDK.TrimMainObjectSearch(database, HP.HPTRIM.SDK.BaseObjectTypes.Location);
                    tmoLocationSearchStorageProvider.SetFilterString("type:StorageProvider");
                    tmoLocationSearchStorageProvider.SelectAll();
                    if (tmoLocationSearchStorageProvider.Count > 0)
                    {
                        Folder providerFolder = CreateFolder(parent, "StorageProvider", "StorageProvider", HPEContentPropertySets.VirtualFolderPropertySet);
                        providerFolder.AddPropertyValue(HPEContentProperties.ItemType, ItemType.StorageProvider);
                        subfolders.Add(providerFolder);
                    }
                    // Returning here still runs the finally block, so the database opened for the
                    // location searches is disposed.
                    return subfolders.ToArray();
                }

                else if(!LocationsCollection.Contains(itemTypeCategory) && itemTypeCategory != ItemType.RootDocumentsFolder)
                {
                    // Builds one folder per child container. Containers already used as direct
                    // roots are skipped and only logged, so each root appears once, under
                    // DirectRoots.
                    foreach (HP.HPTRIM.SDK.Record objChildItem in tmoContainerSearch)
                    {
                        if (_psi.PausedSignaled)
                        {
                            WaitOne();
                        }
                        if (_rootFolders.ContainsKey(objChildItem.Number))
                        {
                            Log.WriteLine(LogLevel.Info, LogName, "Ignoring folder '{0}' - it was handled as a root", objChildItem.Number);
                        }
                        else
                        {
                            // The display name is the unique generated name, while the Name
                            // property keeps the record's own base name. Id and ID both hold the
                            // record number that later lookups use.
                            Folder folder = CreateFolder(parent, GenerateUniqueRecordName(objChildItem), GetItemHref(objChildItem), GetPropertiesSet(objChildItem.RecordType, true));
                            folder.Id = objChildItem.Number;
                            folder.AddPropertyValue(HPEContentProperties.Name, (objChildItem as HP.HPTRIM.SDK.TrimMainObject).Name);
                            folder.AddPropertyValue(HPEContentProperties.ID, objChildItem.Number);
                            folder.AddPropertyValue(HPEContentProperties.ItemType, ItemType.Folder);
                            GetItemProperties(objChildItem, folder);
                            subfolders.Add(folder);
                        }

                    }
                }

               

            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieveing children of folder {0}.", parent.Name, ex);
            }
            finally
            {
                if (database != null)
                {
                    database.Dispose();
                }
            }
            return subfolders.ToArray();
        }

        /// <summary>
        /// Only the parent's type selects what is listed. Folder nodes list the non-container
        /// records inside them, each expanded into a record item plus version items. The
        /// root-documents node lists top-level working documents. A location category yields one
        /// data item per location of that type, and any other type gives an empty array. One
        /// record's failure is logged and skipped, while a failure of the whole listing returns
        /// null.
        /// </summary>
        public Item[] GetFolderItems(Folder parent, PropertyValuePair[] filters, bool useORcondtion, int numberOfItems)
        {
            Log.WriteLine(LogLevel.Info, LogName, "Extracting items of folder {0} ", parent.Name);
            List<Item> items = new List<Item>();

            HP.HPTRIM.SDK.Database database = null;
            try
            {
                database = GetDatabaseInstance();
                object itemType = parent.GetPropertyValue(HPEContentProperties.ItemType);
                // The stored ItemType is compared through its enum name here and parsed back from
                // the same name below; a missing property throws and ends in the null result.
                if (itemType.ToString() == "Folder")
                {
                    HP.HPTRIM.SDK.Record folder = new HP.HPTRIM.SDK.Record(database, parent.Id);
                    HP.HPTRIM.SDK.TrimMainObjectSearch tmoDocumentsSearch = new HP.HPTRIM.SDK.TrimMainObjectSearch(database, HP.HPTRIM.SDK.BaseObjectTypes.Record);
                    tmoDocumentsSearch.SelectThoseWithin(folder);
                    foreach (HP.HPTRIM.SDK.Record objChildItem in tmoDocumentsSearch)
                    {
                        try
                        {
                            if (_psi.PausedSignaled)
                            {
                                WaitOne();
                            }
                            // Containers inside the folder are left out here; they are listed
                            // through GetSubFoldersLite.
                            if (!objChildItem.IsContainer)
                            {
                                var docs = CreateDocument(objChildItem, parent, _customOptions.ExportVersions);
                                for (int i = 0; i < docs.Length; i++)
                                {
                                    Item item = docs[i];
                                    items.Add(item);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Info, LogName, "Failed creating document for item '{0}' ", objChildItem.Name, ex);
                        }
                    }
                }
                else
                {
                    ItemType itemTypeCategory;
                    if (Enum.TryParse<ItemType>(itemType.ToString(), out itemTypeCategory))
                    {
                        if (itemTypeCategory == ItemType.RootDocumentsFolder)
                        {
                            HP.HPTRIM.SDK.TrimMainObjectSearch tmoDocumentsSearch = new HP.HPTRIM.SDK.TrimMainObjectSearch(database, HP.HPTRIM.SDK.BaseObjectTypes.Record);
                            tmoDocumentsSearch.SetFilterString(GetHPECFilterString(HP.HPTRIM.SDK.RecordBehaviour.WorkingDocument));
                            // SelectTopLevels keeps only records at the top of the hierarchy that
                            // also match the working-document filter, so documents inside a
                            // container are not repeated here.
                            tmoDocumentsSearch.SelectTopLevels();
                            foreach (HP.HPTRIM.SDK.Record objChildItem in tmoDocumentsSearch)
                            {
                                try
                                {
                                    if (_psi.PausedSignaled)
                                    {
                                        WaitOne();
                                    }
                                    var docs = CreateDocument(objChildItem, parent, _customOptions.ExportVersions);
                                    for (int i = 0; i < docs.Length; i++)
                                    {
                                        Item item = docs[i];
                                        items.Add(item);
                                    }

                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLine(LogLevel.Info, LogName, "Failed creating documnt for item '{0}' ", objChildItem.Name, ex);
                                }
                            }
                        }
                        else
                        {
                            string filterString;
                            // The filter text comes from a switch rather than the enum name
                            // because the two can differ: WorkGroup is searched as
                            // "type:Workgroup". Any other type, including Location itself, ends
                            // the listing with an empty result.
                            switch (itemTypeCategory)
                            {
                                case ItemType.Organization:
                                    {
                                        filterString = "type:Organization";
                                        break;
                                    }
                                case ItemType.Group:
                                    {
                                        filterString = "type:Group";
                                        break;
                                    }
                                case ItemType.Position:
                                    {
                                        filterString = "type:Position";
                                        break;
                                    }
                                case ItemType.Person:
                                    {
                                        filterString = "type:Person";
                                        break;
                                    }
                                case ItemType.ProjectTeam:
                                    {
                                        filterString = "type:ProjectTeam";
                                        break;
                                    }
                                case ItemType.Committee:
                                    {
                                        filterString = "type:Committee";
                                        break;
                                    }
                                case ItemType.Venue:
                                    {
                                        filterString = "type:Venue";
                                        break;
                                    }
                                case ItemType.WorkGroup:
                                    {
                                        filterString = "type:Workgroup";
                                        break;
                                    }
                                case ItemType.StorageProvider:
                                    {
                                        filterString = "type:StorageProvider";
                                        break;
                                    }
                                default:
                                    {
                                        return items.ToArray();
                                    }
                            }

                            HP.HPTRIM.SDK.TrimMainObjectSearch tmoLocaionSearch = new HP.HPTRIM.SDK.TrimMainObjectSearch(database, HP.HPTRIM.SDK.BaseObjectTypes.Location);
                            tmoLocaionSearch.SetFilterString(filterString);
                            tmoLocaionSearch.SelectAll();
                            if (tmoLocaionSearch.Count > 0)
                            {
                                foreach (HP.HPTRIM.SDK.Location location in tmoLocaionSearch)
                                {
                                    if (_psi.PausedSignaled)
                                    {
                                        WaitOne();
                                    }
                                    // The location URI string serves as both href and unique id,
                                    // while the ID and Name properties hold the location's name
                                    // string.
                                    DataItem dataItem = new DataItem(parent, location.Name, location.Uri.UriAsString, HPEContentPropertySets.LocationPropertySet, location.Uri.UriAsString, parent.Id);
                                    dataItem.AddPropertyValue(HPEContentProperties.ID, location.NameString);
                                    dataItem.AddPropertyValue(HPEContentProperties.Name, location.NameString);
                                    dataItem.AddPropertyValue(HPEContentProperties.ItemType, itemTypeCategory);
                                    items.Add(dataItem);
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Returning null here differs from the empty array given for types with no items;
                // GetItemCount turns either into zero.
                Log.WriteLine(LogLevel.Info, LogName, "Failed Extracting items from folder of {0} ", parent.Name, ex);
                return null;
            }
            finally
            {
                if (database != null)
                {
                    database.Dispose();
                }
            }
            return items.ToArray();
        }

              
        /// <summary>
        /// Always yields the record's own item first, then, when extractVersions is true, one item
        /// per child revision sharing the record's file name. With versions off the record gets
        /// version 1; with them on it takes the record's RevisionNumber and each revision takes its
        /// own number. A failure in one revision drops only that revision.
        /// </summary>
        private Item[] CreateDocument(HP.HPTRIM.SDK.Record objChildItem, Folder parent, bool extractVersions)
        {
        
            List<Item> items = new List<Item>();
            string name = GetElectronicDocumentName(objChildItem);
            HP.HPTRIM.SDK.RecordType itemType = objChildItem.RecordType;
            int versionNum;
            if (extractVersions)
            {
                versionNum = objChildItem.RevisionNumber;
            }
            else
            {
                versionNum = 1;
            }
            // The record's History text is passed as the version comment, and IsElectronic decides
            // in CreateItem between a Document and a DataItem.
            Item recordItem = CreateItem(objChildItem.Number, name, GetItemHref(objChildItem), itemType, parent, objChildItem.History, versionNum.ToString(), objChildItem.IsElectronic);
            recordItem.AddPropertyValue(HPEContentProperties.ID, objChildItem.Number);
            recordItem.AddPropertyValue(HPEContentProperties.Name, (objChildItem as HP.HPTRIM.SDK.TrimMainObject).Name);
            recordItem.AddPropertyValue(HPEContentProperties.ParentDocId, objChildItem.Number);
            recordItem.AddPropertyValue(HPEContentProperties.IsVersionDocument, false);
            // The related-records text is stored twice: converted to HTML links here, and as a
            // reference below.
            recordItem.AddPropertyValue(HPEContentProperties.RecordRelatedRecsHTML, GetRelatedItemsHtml(objChildItem.RelatedRecs));

            // RecordRelatedTo holds the record's Uri when there are related records, and 0 when
            // there are none or when storing the Uri throws.
            if(!String.IsNullOrEmpty(objChildItem.RelatedRecs))
            {
                try
                {
                    recordItem.AddPropertyValue(HPEContentProperties.RecordRelatedTo, objChildItem.Uri);
                }
                catch(Exception)
                {
                    recordItem.AddPropertyValue(HPEContentProperties.RecordRelatedTo, 0);
                }
            }
            else
            {
                recordItem.AddPropertyValue(HPEContentProperties.RecordRelatedTo, 0);
            }
          
            GetItemProperties(objChildItem, recordItem);
            items.Add(recordItem);

            if (extractVersions)
            {
                HP.HPTRIM.SDK.RecordRevisions recordRevisions = objChildItem.ChildRevisions;
                Log.WriteLine(LogLevel.Info, LogName, "Extracting versions of Item {0} ", recordItem.Name);
                foreach (HP.HPTRIM.SDK.RecordRevision recordRevision in recordRevisions)
                {
                    try
                    {
                        if (_psi.PausedSignaled)
                        {
                            WaitOne();
                        }
                        if (extractVersions)
                        {
                            versionNum = recordRevision.RevisionNumber;
                        }
                        else
                        {
                            versionNum = versionNum + 1;
                        }

                        // The revision's NameString is its unique id and its URN the href, and the
                        // parent record's generated file name is reused so all versions stack
                        // under one name.
                        Item versionItem = CreateItem(recordRevision.NameString, name, recordRevision.URN, itemType, parent, "", versionNum.ToString(), objChildItem.IsElectronic);
                        // The revision index stored as ID is what DownloadItem parses back and
                        // passes to getItem to find this revision.
                        versionItem.AddPropertyValue(HPEContentProperties.ID, recordRevision.Idx.ToString());
                        // The title defaults to the record's NameStringExtra. When the revision
                        // name holds a backslash after its first character, the text after the
                        // last backslash is used instead: "AB\Rev 2" gives "Rev 2", while "\Rev"
                        // keeps the default.
                        string revisionComment = objChildItem.NameStringExtra;
                        int indexOfSpace = recordRevision.NameString.LastIndexOf("\\");
                        if (indexOfSpace > 0)
                        {
                            revisionComment = recordRevision.NameString.Substring(indexOfSpace + 1);
                        }
                        versionItem.AddPropertyValue(HPEContentProperties.RecordTitle, revisionComment);
                        versionItem.AddPropertyValue(HPEContentProperties.IsVersionDocument, true);
                        versionItem.AddPropertyValue(HPEContentProperties.ParentDocId, objChildItem.Number);
                        // Property failures are logged but the version item is still added with
                        // the properties set so far; only a failure outside this block drops the
                        // version.
                        try
                        {
                            // The created date comes from the parent record and the modified date
                            // from the revision, and both are shifted by the server UTC offset
                            // like the other dates.
                            versionItem.AddPropertyValue(HPEContentProperties.RecordDateCreated, objChildItem.DateCreated - _serverUtcOffset);
                            versionItem.AddPropertyValue(HPEContentProperties.RecordDateModified, recordRevision.DateModified - _serverUtcOffset);
                            if (recordRevision.CheckedInBy != null)
                            {
                                versionItem.AddPropertyValue(HPEContentProperties.RecordCheckedInBy, recordRevision.CheckedInBy.Name);
                            }
                            versionItem.AddPropertyValue(HPEContentProperties.RecordDocumentType, recordRevision.DocumentType);
                            versionItem.AddPropertyValue(HPEContentProperties.RecordDocumentSize, recordRevision.GetPropertyAsString(HP.HPTRIM.SDK.PropertyIds.Bytes, HP.HPTRIM.SDK.StringDisplayType.TypeSpecific, false));
                            versionItem.AddPropertyValue(HPEContentProperties.RecordMimeType, objChildItem.MimeType);
                            versionItem.AddPropertyValue(HPEContentProperties.RecordExtension, recordRevision.Extension);
                            if (objChildItem.OwnerLocation != null)
                            {
                                versionItem.AddPropertyValue(HPEContentProperties.RecordOwnerLocation, objChildItem.OwnerLocation.Name);
                            }
                        }
                        catch (Exception extractVersionEx)
                        {
                            Log.WriteLine(LogLevel.Info, LogName, "Fail to extracting versions properties of Item {0} for version {1} ", recordItem.Name, versionNum, extractVersionEx);
                        }
                        items.Add(versionItem);
                    }
                    catch(Exception ex)
                    {
                        Log.WriteLine(LogLevel.Info, LogName, "Error extracting versions of Item {0} for version {1} ", recordItem.Name, versionNum, ex);
                    }
                }
            }

            return items.ToArray();
        }

        /// <summary>
        /// Electronic records become Documents carrying the version number and comment, with an
        /// empty unique id. Others become DataItems keyed by record number under the parent's Id.
        /// Both are tagged with the Document item type, and the property set comes from the record
        /// type as a non-container.
        /// </summary>
        private Item CreateItem(string recordNumber, string name, string href, HP.HPTRIM.SDK.RecordType recordtype, Folder parent, string versionComment, string versionNum, bool isElectornic)
        {
            Item item;
            if (isElectornic)
            {
                item = new Document(parent, name, href, GetPropertiesSet(recordtype), string.Empty, versionNum, versionComment, false, false);
            }
            else
            {
                item = new DataItem(parent, name, href, GetPropertiesSet(recordtype), recordNumber, parent.Id);
            }

            item.AddPropertyValue(HPEContentProperties.ItemType, ItemType.Document);
            return item;
        }

        /// <summary>
        /// Fills the item's values in two passes. First, every property whose Id parses as an SDK
        /// PropertyIds name is read with its declared type, and FileSizeProperty is mapped to
        /// FileSize. Second, the user-defined fields registered for the record type are read. A
        /// failure on any one property is swallowed so the rest still load, and properties matching
        /// neither rule stay empty.
        /// </summary>
        private void GetItemProperties(HP.HPTRIM.SDK.Record @record, Item item)
        {
            foreach (var property in item.PropertySet.Properties)
            {
                try
                {
                    if (_psi.PausedSignaled)
                    {
                        WaitOne();
                    }

                    HP.HPTRIM.SDK.PropertyIds propId;
                    if (Enum.TryParse<HP.HPTRIM.SDK.PropertyIds>(property.Id, out propId))
                    {
                        item.AddPropertyValue(property, GetItemPropertyValue(@record, property, propId));
                    }
                    else if (property == HPEContentProperties.FileSizeProperty)
                    {
                        item.AddPropertyValue(property, GetItemPropertyValue(@record, property, HP.HPTRIM.SDK.PropertyIds.FileSize));
                    }
                }
                catch (Exception)
                {
                }
            }

            // Custom fields appear only when CreatePropertySet registered them for this type name,
            // which happens only with ExportCustomProperties on.
            if (RecordTypeToCustomProperties.ContainsKey(@record.RecordType.Name))
            {
                foreach (Property userDefinedProperty in RecordTypeToCustomProperties[@record.RecordType.Name])
                {
                    try
                    {
                        if (_psi.PausedSignaled)
                        {
                            WaitOne();
                        }
                        // CreatePropertySet renames a user field called "id" to DominoId, so the
                        // value is read back from the field named "ID".
                        if (userDefinedProperty.Id == "DominoId")
                        {
                            item.AddPropertyValue(userDefinedProperty, GetItemUserFieldValue(@record, new Property("ID", "ID", userDefinedProperty.PropertyType)));
                        }
                        else
                        {
                            item.AddPropertyValue(userDefinedProperty, GetItemUserFieldValue(@record, userDefinedProperty));
                        }
                        
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Reads one built-in property according to its declared PropertyType. Dates become system
        /// dates shifted by the server offset, and the minimum date means "no value" and returns
        /// null. Floating-point, decimal and long-text properties come back as type-specific
        /// strings, Double as decimal, Integer as long, and Choice as the referenced object's name
        /// or null. Anything else uses the string form with the last argument true.
        /// </summary>
        private object GetItemPropertyValue(HP.HPTRIM.SDK.Record objChildItem, Property prop, HP.HPTRIM.SDK.PropertyIds propId)
        {
            switch (prop.PropertyType)
            {
                case PropertyType.Boolean:
                    {
                        return objChildItem.GetPropertyBool(propId);
                    }
                case PropertyType.DateOnly:
                case PropertyType.DateTime:
                    {
                        DateTime dt = HPEContentUtils.AsSystemDateTime(objChildItem.GetPropertyDate(propId));
                        if (dt == DateTime.MinValue)
                        {
                            return null;
                        }
                        // With an offset of +05:00, a 14:00 stamp is returned as 09:00.
                        return dt - _serverUtcOffset;
                    }
                case PropertyType.FloatingPoint:
                case PropertyType.Decimal:
                case PropertyType.LongText:
                    {
                        return objChildItem.GetPropertyAsString(propId, HP.HPTRIM.SDK.StringDisplayType.TypeSpecific, false);
                    }

                case PropertyType.Double:
                    {
                        return HPEContentUtils.AsSystemDecimal(objChildItem.GetPropertyDecimal(propId));
                    }

                case PropertyType.Integer:
                    {
                        return objChildItem.GetPropertyLong(propId);
                    }
                case PropertyType.Choice:
                    {

                        // A Choice with no referenced object gives null rather than throwing.
                        return objChildItem.GetPropertyTrimObject(propId)?.Name;
                    }
                default:
                    {
                        return objChildItem.GetPropertyAsString(propId, HP.HPTRIM.SDK.StringDisplayType.TypeSpecific, true);
                    }
            }
        }

        /// <summary>
        /// Reads a user-defined field by name, building a FieldDefinition on each read. The
        /// text-like types return the currency form as a string when the field holds currency, and
        /// the Double type returns a decimal when the field holds one and a double otherwise. Dates
        /// are returned as the SDK gives them, without the server offset applied to built-in dates.
        /// </summary>
        private object GetItemUserFieldValue(HP.HPTRIM.SDK.Record objChildItem, Property prop)
        {
            switch (prop.PropertyType)
            {
                case PropertyType.Boolean:
                    {
                        return objChildItem.GetFieldValue(new HP.HPTRIM.SDK.FieldDefinition(objChildItem.Database, prop.Id)).AsBool();
                    }
                case PropertyType.DateOnly:
                case PropertyType.DateTime:
                    {
                        return objChildItem.GetFieldValue(new HP.HPTRIM.SDK.FieldDefinition(objChildItem.Database, prop.Id)).AsDate();
                    }
                case PropertyType.FloatingPoint:
                case PropertyType.Decimal:
                case PropertyType.LongText:
                    {
                        if (objChildItem.GetFieldValue(new HP.HPTRIM.SDK.FieldDefinition(objChildItem.Database, prop.Id)).IsCurrency())
                        {
                            return objChildItem.GetFieldValue(new HP.HPTRIM.SDK.FieldDefinition(objChildItem.Database, prop.Id)).AsCurrency().ToString();
                        }
                        else
                        {

                            return objChildItem.GetFieldValue(new HP.HPTRIM.SDK.FieldDefinition(objChildItem.Database, prop.Id)).AsString();
                        }

                    }

                case PropertyType.Double:
                    {
                        if (objChildItem.GetFieldValue(new HP.HPTRIM.SDK.FieldDefinition(objChildItem.Database, prop.Id)).IsDecimal())
                        {
                            return objChildItem.GetFieldValue(new HP.HPTRIM.SDK.FieldDefinition(objChildItem.Database, prop.Id)).AsDecimal();
                        }
                        else
                        {
                            return objChildItem.GetFieldValue(new HP.HPTRIM.SDK.FieldDefinition(objChildItem.Database, prop.Id)).AsDouble();
                        }
                    }
                case PropertyType.Integer:
                    {
                        return objChildItem.GetFieldValue(new HP.HPTRIM.SDK.FieldDefinition(objChildItem.Database, prop.Id)).AsInt();
                    }
                   
                default:
                    {
                        return objChildItem.GetFieldValue(new HP.HPTRIM.SDK.FieldDefinition(objChildItem.Database, prop.Id)).AsString();
                    }
            }
        }

        /// <summary>
        /// Thin wrapper that gives virtual and real folders one construction point.
        /// </summary>
        private static Folder CreateFolder(Folder parent, string name, string href, PropertySet propSet)
        {
            return new Folder(parent, name, href, propSet);
        }

        public void GetFolder(Folder folder)
        {
        }

        /// <summary>
        /// No views are offered; callers receive null rather than an empty array.
        /// </summary>
        public EcmView[] GetViews()
        {
            return null;
        }

        /// <summary>
        /// Returns a snapshot of the shared registry. Sets that CreatePropertySet adds for record
        /// types appear only after those types have been met while walking the tree.
        /// </summary>
        public PropertySet[] GetPropertiesSets()
        {
            return (new List<PropertySet>(HPEContentPropertySets.AllPropertySets.Values)).ToArray();
        }

        /// <summary>
        /// Starts from a fixed list of record properties and adds entries from the
        /// customFilterPropertySection config section. A missing section leaves only the fixed
        /// list, and a config read failure is logged with the fixed list still returned.
        /// </summary>
        public PropertySet GetFilterFields()
        {
            PropertySet filterSet = new PropertySet("filter", "Filter", false);
            filterSet.AddProperty(HPEContentProperties.ID);
            filterSet.AddProperty(HPEContentProperties.Name);
            filterSet.AddProperty(HPEContentProperties.RecordAuthor);
            filterSet.AddProperty(HPEContentProperties.RecordDateCreated);
            filterSet.AddProperty(HPEContentProperties.RecordLastActionDate);
            filterSet.AddProperty(HPEContentProperties.RecordEditor);
            filterSet.AddProperty(HPEContentProperties.RecordAssignee);
            filterSet.AddProperty(HPEContentProperties.RecordContainerTitle);
            filterSet.AddProperty(HPEContentProperties.RecordRecordType);
            filterSet.AddProperty(HPEContentProperties.RecordCreator);
            filterSet.AddProperty(HPEContentProperties.RecordClassOfRecord);         

            try
            {
                CustomFilterSection cps = ConfigurationManager.GetSection("customFilterPropertySection") as CustomFilterSection;
                if (cps != null)
                {
                    foreach (FilterPropertyElement filterProperty in cps.FilterProperties)
                    {
                        if (_psi.PausedSignaled)
                        {
                            WaitOne();
                        }
                        Property property = CreateCustomFilterProperty(filterProperty);
                        if (property != null)
                        {
                            filterSet.AddProperty(property);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Info, LogName, "Failed to load the custom filter in Exporter.", ex);
            }
            return filterSet;
        }

        /// <summary>
        /// Type must match a PropertyType name exactly, because the parse is case-sensitive:
        /// "Integer" works and "integer" does not. Any failure is logged and returns null, which
        /// the caller skips. Choice elements, when present, become the property's list of allowed
        /// values.
        /// </summary>
        private Property CreateCustomFilterProperty(FilterPropertyElement element)
        {
            try
            {
                PropertyType propType = (PropertyType)Enum.Parse(typeof(PropertyType), element.Type, false);
                if (element.Choices.Count > 0)
                {
                    var propChoice = new List<Object>();
                    foreach (ChoiceElement choiceElement in element.Choices)
                    {
                        propChoice.Add(choiceElement.choice);
                    }
                    return new Property(element.Id, element.Name, propType, propChoice.ToArray());
                }
                return new Property(element.Id, element.Name, propType);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Info, LogName, "Failed to create Custom Property {0} for the filter.", element.Name, ex);
            }
            return null;
        }

        /// <summary>
        /// Items carry no filter XML; an empty string is returned for every item.
        /// </summary>
        public string GetFilterXmlForItem(Item item)
        {
            return string.Empty;
        }

        #endregion folder methods

        #region Propertyset methods
        /// <summary>
        /// The registry is keyed by record-type name. The first request for a name creates and
        /// registers the set, and later requests return it whatever isContainer they pass, so that
        /// flag matters only on the first request.
        /// </summary>
        public PropertySet GetPropertiesSet(HP.HPTRIM.SDK.RecordType itemType, bool isContainer = false)
        {
            PropertySet propSet;
            HPEContentPropertySets.AllPropertySets.TryGetValue(itemType.Name, out propSet);

            if (propSet == null)
            {
                return CreatePropertySet(itemType, isContainer);
            }

            return propSet;
        }

        /// <summary>
        /// Starts from the common record properties. Non-container sets also get the version flag
        /// and parent document id that version items fill. With ExportCustomProperties on, one
        /// property per user field is appended and kept in RecordTypeToCustomProperties for
        /// GetItemProperties, and a field named "id" in any case becomes DominoId. The set then
        /// replaces any registry entry for the type name.
        /// </summary>
        public PropertySet CreatePropertySet(HP.HPTRIM.SDK.RecordType itemType, bool isContainer)
        {
            PropertySet propSet;
            if (isContainer)
            {
                propSet = new PropertySet(itemType.Name + " Properties", "Properties of a " + itemType.Name, isContainer);
                propSet.AddProperties(HPEContentPropertySets.RecordPropertySet.Properties);
            }
            else
            {
                propSet = new PropertySet(itemType.Name + " Properties", "Properties of a " + itemType.Name, isContainer);
                propSet.AddProperties(HPEContentPropertySets.RecordPropertySet.Properties);
                propSet.AddProperty(HPEContentProperties.IsVersionDocument);
                propSet.AddProperty(HPEContentProperties.ParentDocId);
            }

            if (_customOptions.ExportCustomProperties && propSet != null)
            {
                if (!RecordTypeToCustomProperties.ContainsKey(itemType.Name))
                {
                    RecordTypeToCustomProperties[itemType.Name] = new List<Property>();
                }
                List<Property> userDefProp = RecordTypeToCustomProperties[itemType.Name];
                foreach (HP.HPTRIM.SDK.FieldDefinition userField in itemType.UserFields)
                {
                    if (_psi.PausedSignaled)
                    {
                        WaitOne();
                    }
                    PropertyType propType = GetPropertyTypeFromUserField(userField.Format);
                    if(userField.Name.ToLower() == "id")
                    {
                        Property prop = new Property("DominoId", "Domino Id", propType);
                        userDefProp.Add(prop);
                    }
                    else
                    {
                        Property prop = new Property(userField.Name, userField.Name, propType);
                        userDefProp.Add(prop);
                    }
                }

                propSet.AddProperties(userDefProp.ToArray());
            }
            // Registering here is what lets GetPropertiesSet and GetPropertiesSets find this set
            // later.
            HPEContentPropertySets.AllPropertySets[itemType.Name] = propSet;
            return propSet;
        }

        /// <summary>
        /// The PropertyType chosen here mainly decides which read path GetItemUserFieldValue takes.
        /// FloatingPoint, Decimal and LongText are read as text (with a currency check), Double as
        /// decimal-or-double, Integer as int, Boolean and the two date types as such. Unlisted
        /// formats fall back to FloatingPoint and are therefore read as text.
        /// </summary>
        private PropertyType GetPropertyTypeFromUserField(HP.HPTRIM.SDK.UserFieldFormats format)
        {
            switch (format)
            {
                case HP.HPTRIM.SDK.UserFieldFormats.ObjectPickList:
                    {
                        return PropertyType.FloatingPoint;
                    }
                case HP.HPTRIM.SDK.UserFieldFormats.Number:
                    {
                        return PropertyType.Integer;
                    }
                case HP.HPTRIM.SDK.UserFieldFormats.Checkbox:
                    {
                        return PropertyType.Boolean;
                    }
                case HP.HPTRIM.SDK.UserFieldFormats.HPRMDateTime:
                    {
                        return PropertyType.DateOnly;
                    }
                case HP.HPTRIM.SDK.UserFieldFormats.SystemDateTime:
                    {
                        return PropertyType.DateTime;
                    }
                case HP.HPTRIM.SDK.UserFieldFormats.Decimal:
                case HP.HPTRIM.SDK.UserFieldFormats.Currency:
                    {
                        return PropertyType.Double;
                    }
                case HP.HPTRIM.SDK.UserFieldFormats.AlphaNumeric:
                    {
                        return PropertyType.Decimal;
                    }
                case HP.HPTRIM.SDK.UserFieldFormats.Binary:
                case HP.HPTRIM.SDK.UserFieldFormats.Multiline:
                case HP.HPTRIM.SDK.UserFieldFormats.FloatZ:
                    {
                        return PropertyType.LongText;
                    }
               
                default:
                    {
                        return PropertyType.FloatingPoint;
                    }
            }
        }

        #endregion Propertyset methods

        #region record methods.

        /// <summary>
        /// Adds the extension in lower case to the unique name: with the unique name
        /// "Budgetplan_AB_12_3" and extension "DOCX" the result is "Budgetplan_AB_12_3.docx".
        /// </summary>
        private string GetElectronicDocumentName(HP.HPTRIM.SDK.Record record)
        {
            return GenerateUniqueRecordName(record.NameStringExtra, record) + "." + record.Extension.ToLower();
        }

        private string GenerateUniqueRecordName(HP.HPTRIM.SDK.Record item)
        {
            return GenerateUniqueRecordName(item.NameStringExtra, item);
        }

        /// <summary>
        /// Removes line feeds, carriage returns and tabs from the first part without inserting
        /// spaces. The record's base name is then appended after an underscore, with slashes,
        /// backslashes and hyphens turned into underscores. For "Budget\r\nplan" and "AB/12-3" the
        /// result is "Budgetplan_AB_12_3".
        /// </summary>
        private string GenerateUniqueRecordName(string initialName, HP.HPTRIM.SDK.Record item)
        {
           return initialName.Replace("\n", "").Replace("\r", "").Replace("\t", "") + "_" + (item as HP.HPTRIM.SDK.TrimMainObject).Name.Replace('/', '_').Replace('\\', '_').Replace('-', '_');
        }

        #endregion record methods

        #region Helper methods

        /// <summary>
        /// Builds a record-type search filter. With ExportCustomRecords on and the behaviour
        /// mapped, it lists every type name with that usual behaviour, quoting names that contain
        /// spaces: "Folder" and "Case File" give type:[Folder,"Case File"]. When the option is off,
        /// or the behaviour is not in the map yet, the result is the behaviour's own name in
        /// brackets.
        /// </summary>
        private string GetHPECFilterString(HP.HPTRIM.SDK.RecordBehaviour behaviour)
        {
            if (_customOptions.ExportCustomRecords)
            {
                string format = "type:[{0}]";
                string customTypeString = string.Empty;
                if (BaseToCustomRecordType.ContainsKey(behaviour))
                {
                    foreach (string customType in BaseToCustomRecordType[behaviour])
                    {
                        string actType = customType;
                        if (customType.Contains(" "))
                        {
                            actType = "\"" + customType + "\"";
                        }
                        customTypeString += actType + ",";
                    }
                    customTypeString = customTypeString.TrimEnd(new char[] { ',' });
                    format = string.Format(format, customTypeString);
                }
                else
                {
                    format = string.Format(format, behaviour);
                }
                return format;
            }
            return "type:[" + behaviour.ToString() + "]";
        }

        /// <summary>
        /// Loads all record types once and groups their names by usual behaviour without
        /// duplicates. The Count check makes later calls no-ops, but an empty dataset leaves the
        /// map empty, so the search runs again on the next call.
        /// </summary>
        private void GetAllRecordTypeAndIsCustomProperty()
        {
            if (BaseToCustomRecordType.Count == 0)
            {
                HP.HPTRIM.SDK.TrimMainObjectSearch recordTypeSearch = new HP.HPTRIM.SDK.TrimMainObjectSearch(GetDatabaseInstance(), HP.HPTRIM.SDK.BaseObjectTypes.RecordType);
                recordTypeSearch.SelectAll();
                foreach (HP.HPTRIM.SDK.RecordType @recordType in recordTypeSearch)
                {
                    if (_psi.PausedSignaled)
                    {
                        WaitOne();
                    }
                    if (!BaseToCustomRecordType.ContainsKey(@recordType.UsualBehaviour))
                    {
                        BaseToCustomRecordType[@recordType.UsualBehaviour] = new List<string> { @recordType.NameString };
                    }
                    else if (!BaseToCustomRecordType[@recordType.UsualBehaviour].Contains(@recordType.NameString))
                    {
                        BaseToCustomRecordType[@recordType.UsualBehaviour].Add(@recordType.NameString);
                    }
                }
            }
        }

        /// <summary>
        /// Href for folders and items, built from a fixed prefix, the dataset id and the record
        /// number. GetRelatedItemsHtml builds its links in the same shape, so the two must stay in
        /// step.
        /// </summary>
        private string GetItemHref(HP.HPTRIM.SDK.Record objChildItem)
        {
            return "http://hpec/contentmanager/ds/" + _customOptions.DatasetID + "/rn/" + objChildItem.Number;
        }

        /// <summary>
        /// Matches "relation: number: name". The relation starts with a non-space character and has
        /// no colon, the number has no colon, and the name runs to the end of the line because '.'
        /// does not match a newline.
        /// </summary>
        private static readonly Regex relatedItemRegex = new Regex(@"(?<relation>\S[^:]+): (?<recordNumber>[^:]+): (?<recordName>.+)" ,  RegexOptions.Compiled);
        /// <summary>
        /// Puts a newline before each known relation label so every entry sits on its own line and
        /// the name part stops at it. Each match is then replaced by the relation text followed by
        /// a link to that record number that shows "number: name". For "Related to: 12/3: Minutes"
        /// the output is a newline, "Related to: ", and a link labelled "12/3: Minutes". Null or
        /// empty input gives an empty string.
        /// </summary>
        private string GetRelatedItemsHtml(string relatedRecs)
        {
            if (string.IsNullOrEmpty(relatedRecs))
            {
                return string.Empty;
            }
            relatedRecs = relatedRecs.Replace("Related to:", "\nRelated to:").Replace("Has Attachment:", "\nHas Attachment:").Replace("Parent to:", "\nParent to:");
            System.Text.RegularExpressions.MatchCollection relatedRecsCollection = relatedItemRegex.Matches(relatedRecs);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(relatedRecs);
            foreach (System.Text.RegularExpressions.Match relatedRecUri in relatedRecsCollection)
            {
                if (_psi.PausedSignaled)
                {
                    WaitOne();
                }
                // StringBuilder.Replace swaps every occurrence of the matched text, so identical
                // entries are all converted on the first pass.
                sb.Replace(relatedRecUri.Value, string.Format("{3}: <a href=\"http://hpec/contentmanager/ds/{0}/rn/{1}\">{1}: {2}</a>", _customOptions.DatasetID, relatedRecUri.Groups["recordNumber"].Value.Trim(), relatedRecUri.Groups["recordName"].Value.Trim(), relatedRecUri.Groups["relation"].Value.Trim()));
            }
            return sb.ToString();
        }
        #endregion Helper methods        

        #region Additional methods

        /// <summary>
        /// Recursion is chosen by the cache state: a folder whose children have not been listed yet
        /// is analysed recursively, and one with cached children is analysed one level only.
        /// </summary>
        public void GetFoldersize(Folder folder, AnalysisReport analysisReport)
        {            
            GetCount(folder, analysisReport, !folder.HasChildFolders);
        }

        /// <summary>
        /// Adds counts and sizes to the report according to the parent's type. A recursive server
        /// count walks every container matching the container filter, counting and analysing each.
        /// A non-recursive server count analyses the server's own Id as if it were a folder. A
        /// folder is analysed directly, and other types add nothing. Errors are logged and not
        /// passed on.
        /// </summary>
        public void GetCount(Folder parent, AnalysisReport analysisReport, bool iterateRecursively = true)
        {
            HP.HPTRIM.SDK.Database database = null;
            try
            {
                database = GetDatabaseInstance();
                        
                HP.HPTRIM.SDK.TrimMainObjectSearch tmoContainerSearch = new HP.HPTRIM.SDK.TrimMainObjectSearch(database, HP.HPTRIM.SDK.BaseObjectTypes.Record);
                tmoContainerSearch.SetFilterString(GetHPECFilterString(HP.HPTRIM.SDK.RecordBehaviour.Container));

                ItemType itemTypeCategory = (ItemType)parent.GetPropertyValue(HPEContentProperties.ItemType);
                if (itemTypeCategory == ItemType.Server)
                {
                    HP.HPTRIM.SDK.TrimMainObjectSearch folderSearch = new HP.HPTRIM.SDK.TrimMainObjectSearch(database, HP.HPTRIM.SDK.BaseObjectTypes.Record);
                    folderSearch.SetFilterString(GetHPECFilterString(HP.HPTRIM.SDK.RecordBehaviour.Container));
                    if (iterateRecursively)
                    {
                        foreach (HP.HPTRIM.SDK.Record container in folderSearch)
                        {
                            if (_psi.PausedSignaled)
                            {
                                WaitOne();
                            }
                            string id = container.NameString;
                            AnalyzeFolder(id, analysisReport, ItemType.Folder, iterateRecursively);
                            analysisReport.FolderCount++;
                        }
                    }
                    else
                    {
                        string id = parent.Id;
                        AnalyzeFolder(id, analysisReport, ItemType.Folder, iterateRecursively);
                    }
                }
                else if (itemTypeCategory == ItemType.Folder)
                {
                    AnalyzeFolder(parent.Id, analysisReport, (ItemType)parent.GetPropertyValue(HPEContentProperties.ItemType), iterateRecursively);
                }

                return;
            }            
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, this, "Warning: Error while using the analyzer feature", ex);
                return;
            }
            finally
            {
                if (database != null)
                {
                    database.Dispose();
                }
            }
        }

        /// <summary>
        /// Adds counts and sizes for one folder. In recursive mode it first counts and descends
        /// into each child container, then tallies the documents. For an electronic record of 1000
        /// bytes with revisions of 300 and 400, the counts without and with versions rise by 1 and
        /// 3, and the sizes by 1000 and 1700. Non-electronic records only raise DataItemCount. Each
        /// level of recursion holds its own open database until its children finish.
        /// </summary>
        private void AnalyzeFolder(string folderId, AnalysisReport analysisReport, ItemType itemType, bool iterateRecursively = true)
        {
            HP.HPTRIM.SDK.Database database = null;
            try
            {
                database = GetDatabaseInstance();
                if (iterateRecursively)
                {
                    if (itemType.ToString() == "Folder")
                    {
                        HP.HPTRIM.SDK.Record folder = new HP.HPTRIM.SDK.Record(database, folderId);
                        HP.HPTRIM.SDK.TrimMainObjectSearch tmoContainerSearch = new HP.HPTRIM.SDK.TrimMainObjectSearch(database, HP.HPTRIM.SDK.BaseObjectTypes.Record);
                        tmoContainerSearch.SelectThoseWithin(folder);
                        tmoContainerSearch.SetFilterString(GetHPECFilterString(HP.HPTRIM.SDK.RecordBehaviour.Container));
                        foreach (HP.HPTRIM.SDK.Record container in tmoContainerSearch)
                        {
                            if (_psi.PausedSignaled)
                            {
                                WaitOne();
                            }
                            analysisReport.FolderCount++;
                            string id = container.NameString;
                            AnalyzeFolder(id, analysisReport, ItemType.Folder, true);
                        }

                        HP.HPTRIM.SDK.Record objFolderItem = new HP.HPTRIM.SDK.Record(database, folderId);
                        HP.HPTRIM.SDK.TrimMainObjectSearch tmoDocumentsSearch = new HP.HPTRIM.SDK.TrimMainObjectSearch(database, HP.HPTRIM.SDK.BaseObjectTypes.Record);
                        tmoDocumentsSearch.SelectThoseWithin(objFolderItem);
                        tmoDocumentsSearch.SetFilterString(GetHPECFilterString(HP.HPTRIM.SDK.RecordBehaviour.WorkingDocument));
                        foreach (HP.HPTRIM.SDK.Record record in tmoDocumentsSearch)
                        {
                            if (_psi.PausedSignaled)
                            {
                                WaitOne();
                            }
                            // The record's own size counts in both totals, while revision sizes
                            // count only in the with-versions total.
                            if (record.IsElectronic)
                            {
                                analysisReport.ItemCountWithoutVersion++;
                                analysisReport.ItemCountWithVersion++;
                                analysisReport.SizeWithOutVersion += record.DocumentSize;
                                analysisReport.SizeWithVersion += record.DocumentSize;
                                if (record.ChildRevisions.Count > 0)
                                {
                                    foreach (HP.HPTRIM.SDK.RecordRevision recordRevision in record.ChildRevisions)
                                    {
                                        if (_psi.PausedSignaled)
                                        {
                                            WaitOne();
                                        }
                                        analysisReport.SizeWithVersion += recordRevision.Bytes;
                                    }
                                    analysisReport.ItemCountWithVersion += record.ChildRevisions.Count;
                                }
                            }
                            else
                            {
                                analysisReport.DataItemCount++;
                            }
                        }
                    }
                }
                else if (itemType.ToString() == "Folder")
                {
                    HP.HPTRIM.SDK.Record folder = new HP.HPTRIM.SDK.Record(database, folderId);
                    HP.HPTRIM.SDK.TrimMainObjectSearch tmoDocumentsSearch = new HP.HPTRIM.SDK.TrimMainObjectSearch(database, HP.HPTRIM.SDK.BaseObjectTypes.Record);
                    tmoDocumentsSearch.SelectThoseWithin(folder);
                    tmoDocumentsSearch.SetFilterString(GetHPECFilterString(HP.HPTRIM.SDK.RecordBehaviour.WorkingDocument));
                    foreach (HP.HPTRIM.SDK.Record record in tmoDocumentsSearch)
                    {
                        if (_psi.PausedSignaled)
                        {
                            WaitOne();
                        }
                        if (record.IsElectronic)
                        {
                            analysisReport.ItemCountWithoutVersion++;
                            analysisReport.ItemCountWithVersion++;
                            analysisReport.SizeWithOutVersion += record.DocumentSize;
                            analysisReport.SizeWithVersion += record.DocumentSize;
                            if (record.ChildRevisions.Count > 0)
                            {
                                foreach (HP.HPTRIM.SDK.RecordRevision recordRevision in record.ChildRevisions)
                                {
                                    if (_psi.PausedSignaled)
                                    {
                                        WaitOne();
                                    }
                                    analysisReport.SizeWithVersion += recordRevision.Bytes;
                                }
                                analysisReport.ItemCountWithVersion += record.ChildRevisions.Count;
                            }
                        }
                        else
                        {
                            analysisReport.DataItemCount++;
                        }
                    }
                }

                return;
            }            
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, this, "Warning: Error while analyzing the folder count", ex);
                return;
            }
            finally
            {
                if (database != null)
                {
                    database.Dispose();
                }
            }
        }

        /// <summary>
        /// Sets the status flag to false whatever folders are passed.
        /// </summary>
        public void IsAnalyzableFolder(Folder[] folder)
        {
            _analyzerShowHideStatus = false;
        }
        public bool _analyzerShowHideStatus;

        #endregion Additional methods

        #region ISecurityExporter

        /// <summary>
        /// Writes the global security XML: a root carrying the export spec, an element naming the
        /// system and application version, then all roles and all security entities. The file is
        /// created or overwritten, written as UTF-16, and left readable and writable by others
        /// meanwhile. Entities are enumerated lazily, so the database behind them stays open while
        /// they are written.
        /// </summary>
        public void ExportGlobalAcl(string filename)
        {
            using (var fs = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                var xmlWriter = new XmlTextWriter(fs, Encoding.Unicode);
                xmlWriter.Formatting = Formatting.Indented;
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement("exportData");
                xmlWriter.WriteAttributeString("exportSpec", ExportSpecData);

                //ecm element
                xmlWriter.WriteStartElement("ecm");
                xmlWriter.WriteAttributeString("type", Name);
                xmlWriter.WriteAttributeString("version", Application.ProductVersion);
                xmlWriter.WriteEndElement();

                //roles
                xmlWriter.WriteStartElement("roles");
                foreach (var role in GetAllRoles())
                {
                    role.WriteXml(xmlWriter);
                }
                xmlWriter.WriteEndElement();

                //entities
                xmlWriter.WriteStartElement("entities");
                foreach (var entity in GetAllSecurityEntities())
                {
                    entity.WriteXml(xmlWriter);
                }
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
                xmlWriter.Close();
            }
        }

        /// <summary>
        /// An iterator body, so nothing runs until enumeration begins; the database is opened at
        /// the first MoveNext. Every location, whatever its type, becomes a User whose username,
        /// first and last name are the location name, with the location's email. The finally block
        /// disposes the database when enumeration ends or the enumerator is disposed early, as
        /// foreach does.
        /// </summary>
        public IEnumerable<SecurityEntity> GetAllSecurityEntities()
        {
            HP.HPTRIM.SDK.Database database = null;
            HP.HPTRIM.SDK.TrimMainObjectSearch locationSearch;

            database = GetDatabaseInstance();
            try
            {
                locationSearch = new HP.HPTRIM.SDK.TrimMainObjectSearch(database, HP.HPTRIM.SDK.BaseObjectTypes.Location);
                locationSearch.SelectAll();

                foreach (HP.HPTRIM.SDK.Location location in locationSearch)
                {
                    var username = location.Name;
                    var firstname = location.Name;
                    var lastname = location.Name;
                    var email = location.EmailAddress;
                    yield return new User(username, firstname, lastname, email);
                }
            }
            finally
            {
                if (database != null)
                {
                    database.Dispose();
                }
            }

            yield break;
        }
               
        /// <summary>
        /// Same shared role table that GetRoles returns.
        /// </summary>
        public IEnumerable<Role> GetAllRoles()
        {
            return HPEContentRoles.AllRoles;
        }
        #endregion

        /// <summary>
        /// Raised by PauseAndResumeDelegate when it has subscribers.
        /// </summary>
        public event PauseAndResumeDelegate pauseAndResumeEvent;

        /// <summary>
        /// Uses the configured time zone's base offset. BaseUtcOffset excludes daylight saving, so
        /// one offset applies to every date: a zone with a +10:00 base subtracts ten hours all
        /// year. An unknown or missing id is logged and yields zero, leaving dates unshifted.
        /// </summary>
        public TimeSpan GetServerUtcOffset()
        {
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(_customOptions.TimeZoneInfoId).BaseUtcOffset;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving Server Info", ex);
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// The pause flag is set under the same lock Stop and Resume use, and only then are the
        /// base class's waits paused, so loops polling PausedSignaled see the pause.
        /// </summary>
        public void Pause()
        {
            lock (_psi)
            {
                _psi.SignalPause();
            }
            PauseAll();
        }

        /// <summary>
        /// Clears the pause under the lock first, then releases the base class's waits; Stop relies
        /// on this before signalling a stop.
        /// </summary>
        public void Resume()
        {
            lock (_psi)
            {
                _psi.SignalResume();
            }
            ResumeAll();
        }

        /// <summary>
        /// Raises pauseAndResumeEvent when it has subscribers and does nothing otherwise.
        /// </summary>
        public void PauseAndResumeDelegate()
        {
            if (pauseAndResumeEvent != null)
                pauseAndResumeEvent();
        }
    }
}

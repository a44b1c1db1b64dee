/*
 * Exports content from a LiveLink server through LAPI, with an optional direct database path for
 * downloads. The static constructor builds fixed SubType filter strings and three sentinel users.
 * The instance constructor loads the native J# runtime, fills the property, permission and role
 * tables and reads app settings into readonly flags. CustomOptions must be set before
 * Connect(connection, username, password, runAsCommandLine), which may create the DB downloader
 * and then calls Connect() to open the LAPI session, check direct roots and parse the server
 * version. GetItemACL needs that session; it reads an item's owner user and group through it, and
 * on server errors PauseWhileError counts failures and pauses the export.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Windows.Forms;
using com.opentext.api;
using Newtonsoft.Json;
using Pri.LongPath;
using Talnelio.Common;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.EcmExporterWizard;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Windows.Wizard;
using File = Pri.LongPath.File;
using Directory = Pri.LongPath.Directory;
using Path = Pri.LongPath.Path;

namespace Talnelio.Common.EcmLiveLinkExporter
{
    public partial class LiveLinkAPIExporter : PauseAndResume, IEcmXmlStoreExporter, IFolderByIdResolver, ISecurityExporter
    {
        /// <summary>
        /// Called only from the instance constructor. A load failure comes back as IntPtr.Zero, and
        /// the last Win32 error is kept because SetLastError is true.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// Whether the folder analysis is available
        /// </summary>
        public bool _analyzerShowStatus;

        /// <summary>
        /// Whether the database connection succeeded
        /// </summary>
        public bool _analyzerShowHideStatus;

        /// <summary>
        /// Created on first read of UserCache. Its type is chosen by _useSecurityEntitiesCache.
        /// </summary>
        private IEntitiesCache _userCache;

        /// <summary>
        /// Counts StopExportException failures since the last pause. PauseWhileError resets it to 0
        /// once it reaches ErrorRetryCount.
        /// </summary>
        private int NetwordDownErrorCount;

        /// <summary>
        /// Runs once per process, before the first use of the type. Every static query string and
        /// sentinel user is therefore ready before any instance exists.
        /// </summary>
        static LiveLinkAPIExporter()
        {
            // The ids are negative numbers as strings ("-1", "-2", "-3"), so they stay apart from
            // server ids that parse as non-negative.
            WorldAccessUser = new User((-1).ToString("d"), "WorldAccessUser", "World Access", "");
            SystemAccessUser = new User((-2).ToString("d"), "SystemAccessUser", "System Access", "");
            NoOwner = new User((-3).ToString("d"), "NoOwner", "No Owner", "");

            // Each builder joins "SubType = n" clauses with OR. ToString("d") writes each
            // LiveLinkType as its numeric value, not its name. The result is a filter such as
            // "SubType = a OR SubType = b ...", with one clause per type listed.
            var queryBuilder = new StringBuilder();
            queryBuilder.AppendFormat("SubType = {0}", LiveLinkType.Document.ToString("d"));
            queryBuilder.AppendFormat(" OR SubType = {0}", LiveLinkType.TextDocument.ToString("d"));
            queryBuilder.AppendFormat(" OR SubType = {0}", LiveLinkType.Link.ToString("d"));
            queryBuilder.AppendFormat(" OR SubType = {0}", LiveLinkType.Alias.ToString("d"));
            queryBuilder.AppendFormat(" OR SubType = {0}", LiveLinkType.XMLDTD.ToString("d"));
            queryBuilder.AppendFormat(" OR SubType = {0}", LiveLinkType.EmailContainer.ToString("d"));
            queryBuilder.AppendFormat(" OR SubType ={0}", LiveLinkType.Generation.ToString("d"));
            queryBuilder.AppendFormat(" OR SubType = {0}", LiveLinkType.Mail.ToString("d"));
            queryBuilder.AppendFormat(" OR SubType = {0}", LiveLinkType.Email.ToString("d"));
            queryBuilder.AppendFormat(" OR SubType = {0}", LiveLinkType.ContractDocument.ToString("d"));
            _getItemsQuery = queryBuilder.ToString();

            // Channel filter: documents, text documents, news, aliases and query files.
            var channelQueryBuilder = new StringBuilder();
            channelQueryBuilder.AppendFormat("SubType = {0}", LiveLinkType.Document.ToString("d"));
            channelQueryBuilder.AppendFormat(" OR SubType = {0}", LiveLinkType.TextDocument.ToString("d"));
            channelQueryBuilder.AppendFormat(" OR SubType = {0}", LiveLinkType.News.ToString("d"));
            channelQueryBuilder.AppendFormat(" OR SubType = {0}", LiveLinkType.Alias.ToString("d"));
            channelQueryBuilder.AppendFormat(" OR SubType = {0}", LiveLinkType.QueryFile.ToString("d"));
            _getChannelsQuery = channelQueryBuilder.ToString();

            // Discussion filter: documents, text documents, topics, replies and forum topics.
            var forumQueryBuilder = new StringBuilder();
            forumQueryBuilder.AppendFormat("SubType = {0}", LiveLinkType.Document.ToString("d"));
            forumQueryBuilder.AppendFormat(" OR SubType = {0}", LiveLinkType.TextDocument.ToString("d"));
            forumQueryBuilder.AppendFormat(" OR SubType = {0}", LiveLinkType.Topic.ToString("d"));
            forumQueryBuilder.AppendFormat(" OR SubType = {0}", LiveLinkType.Reply.ToString("d"));
            forumQueryBuilder.AppendFormat(" OR SubType = {0}", LiveLinkType.ForumTopic.ToString("d"));
            _getDiscussionQuery = forumQueryBuilder.ToString();

            // Task filter: documents, text documents, tasks, milestones and aliases.
            var taskQueryBuilder = new StringBuilder();
            taskQueryBuilder.AppendFormat("SubType = {0}", LiveLinkType.Document.ToString("d"));
            taskQueryBuilder.AppendFormat(" OR SubType = {0}", LiveLinkType.TextDocument.ToString("d"));
            taskQueryBuilder.AppendFormat(" OR SubType = {0}", LiveLinkType.Task.ToString("d"));
            taskQueryBuilder.AppendFormat(" OR SubType = {0}", LiveLinkType.TaskMilestone.ToString("d"));
            taskQueryBuilder.AppendFormat(" OR SubType = {0}", LiveLinkType.Alias.ToString("d"));
            _getTasksQuery = taskQueryBuilder.ToString();
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public LiveLinkAPIExporter()
        {
            // On CLR 4 or later, vjsnativ.dll is loaded from the v2.0.50727 framework folder next
            // to the system folder, before any LAPI type is touched. The returned handle is
            // ignored, so a missing file gives no error here. A later failure then surfaces in
            // Connect as a TypeInitializationException. The J# runtime is a Windows one, so elsewhere
            // (Mono) there is nothing to load.
            if (Environment.Version.Major >= 4 && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // GetFullPath resolves the "..". A system folder of C:\Windows\System32 gives
                // C:\Windows\Microsoft.NET\Framework\v2.0.50727\vjsnativ.dll.
                string dllpath = Path.Combine(Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"..\Microsoft.NET\Framework\v2.0.50727")), @"vjsnativ.dll");
                LoadLibrary(dllpath);
            }

            // The separate log file is set up first, so every message written later in this
            // constructor, including the configuration warnings, goes to it.
            Log.SetSeparateLogFile(LogName, LogName);
            Log.WriteLine(LogName, "Initializing LiveLink");
            LiveLinkProperties.InitializeProperties();
            LiveLinkPropertySets.InitializePropertySets();
            LiveLinkPermissions.InitializePermissions();
            LiveLinkRoles.InitializeRoles();
            LiveLinkImages.InitializeImageList();

            // A missing or empty LiveLinkRenditionFolderName falls back to "Renditions".
            _renditionFolderName = ConfigurationManager.AppSettings["LiveLinkRenditionFolderName"];
            if(string.IsNullOrEmpty(_renditionFolderName))
            {
                _renditionFolderName = "Renditions";
            }

            try
            {
                // bool.TryParse sets the out value to false when the text is null or not
                // "true"/"false" (case-insensitive). The explicit false before it is only a
                // default.
                var tmp = ConfigurationManager.AppSettings["LiveLinkFetchVersion4RemoteCache"];
                _useRCFetch = false;
                bool.TryParse(tmp, out _useRCFetch);
                Log.WriteLine(LogName, @"UseRCFetch: {0}", _useRCFetch.ToString());
            }
            catch (Exception e)
            {
                Log.WriteLine(LogName, @"Warning: Error reading configuration parameter 'LiveLinkFetchVersion4RemoteCache'", e);
            }

            try
            {
                // Any text other than a boolean leaves _useDB false. Only then are the DB property
                // list and the DB wizard controls used.
                if (!bool.TryParse(ConfigurationSettings.AppSettings["LiveLinkUseDB"], out _useDB))
                {
                    _useDB = false;
                }

                // If reading the XML list throws, PropertiesToBeExtractedFromDB keeps the empty
                // list from its field initializer, and the property sets may be left without the
                // DB properties.
                if (_useDB)
                {
                    Log.WriteLine(LogLevel.Debug, LogName, "Reading PropertyQueryList.xml file.");
                    PropertiesToBeExtractedFromDB = LiveLinkPropertySets.GetPropertyListToBeExtractedFromDB(LogName);
                    LiveLinkPropertySets.AddDBPropertiesToPropertySets(PropertiesToBeExtractedFromDB);
                    Log.WriteLine(LogLevel.Debug, LogName, "Finished reading PropertyQueryList.xml file.");
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Warning, LogName, "Warning: Error reading properties list from xml file.", e);
            }

            try
            {
                if (!bool.TryParse(ConfigurationSettings.AppSettings["LiveLinkExportCompoundEmailContainer"], out _exportCompoundEmailContainer))
                {
                    _exportCompoundEmailContainer = false;
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Warning, LogName, "Warning: Error reading configuration parameter 'LiveLinkExportCompoundEmailContainer'", e);
            }

            try
            {
                // Example: "12; 34;abc;;007" keeps "12", "34" and "7". int.TryParse accepts
                // surrounding spaces, drops non-numbers and empty parts, and ToString removes
                // leading zeros. If the setting is absent, _directRoots stays null. Any exception
                // here is swallowed.
                var tmp = ConfigurationSettings.AppSettings["LiveLinkDirectRoots"];
                if (tmp != null)
                {
                    var roots = tmp.Split(';');
                    _directRoots = new List<string>(roots.Length);
                    foreach (var root in roots)
                    {
                        int rootId;
                        var success = int.TryParse(root, out rootId);
                        if (success)
                        {
                            _directRoots.Add(rootId.ToString());
                        }
                    }
                }
            }
            catch { }

            try
            {
                // The cache flag is logged only when the setting exists. A missing setting leaves
                // it false without a log line.
                var tmp = ConfigurationManager.AppSettings["LiveLinkUseSecurityEntitiesCached"];
                if (tmp != null)
                {
                    if (!bool.TryParse(tmp, out _useSecurityEntitiesCache))
                    {
                        _useSecurityEntitiesCache = false;
                    }
                    Log.WriteLine(LogLevel.Warning, LogName, "Use security entity cache: {0}", _useSecurityEntitiesCache);
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Warning, LogName, "Warning: Error reading configuration parameter 'LiveLinkUseSecurityEntitiesCached'", e);
                _useSecurityEntitiesCache = false;
            }

            try
            {
                // bool.Parse throws on a missing (null) or non-boolean setting. The catch then
                // falls back to exporting nested groups (true), unlike the other flags, which fall
                // back to false.
                _exportNestedGroups = bool.Parse(ConfigurationManager.AppSettings["LiveLinkExportNestedGroups"]);
                Log.WriteLine(LogName, "LiveLinkExportNestedGroups: {0}", _exportNestedGroups);
            }
            catch (Exception e)
            {
                Log.WriteLine(LogName, "Warning: Error reading configuration parameter 'LiveLinkExportNestedGroups'. Default value of 'true' will be used.", e);
                _exportNestedGroups = true;
            }
        }

        /// <summary>
        /// constructor that handles exporting in case clustering environment
        /// </summary>
        /// <param name="serverName"></param>
        public LiveLinkAPIExporter(string serverName)
            : this()
        {
            // The base constructor runs first, so all settings are read before the server name is
            // stored. Connect(connection, username, password, runAsCommandLine) later overwrites
            // _server from the custom options.
            _server = serverName;
        }

        /// <summary>
        /// Defaults to 2099 and is overwritten from WebPort by Connect(connection, username,
        /// password, runAsCommandLine). Here it is used only in connection log and report lines.
        /// </summary>
        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }

        /// <summary>
        /// Example: http://someserver/llisapi.dll
        /// </summary>
        private string _basicUrl;

        /// <summary>
        /// use http tunneling or not
        /// </summary>
        private bool _useHttpTunneling;

        /// <summary>
        /// Gets or sets use http tunneling.
        /// </summary>
        /// <value>Use http tunneling.</value>
        public bool UseHttpTunneling
        {
            get { return _useHttpTunneling; }
            set { _useHttpTunneling = value; }
        }

        /// <summary>
        /// Dictionary Representing the roots of a dirext root ,
        /// The Value is a list of Subfolders to which will be exported (direct)
        /// of that specific root
        /// </summary>
        private Dictionary<string, List<SubFolder>> dictDirectRoots = new Dictionary<string, List<SubFolder>>();

        /// <summary>
        /// Convert treats a missing (null) setting as the default value, so an absent key gives
        /// false or 0 here rather than an exception.
        /// </summary>
        private bool IsPauseFromError = Convert.ToBoolean(ConfigurationManager.AppSettings["IsPauseFromError"]);
        private int ErrorRetryCount = Convert.ToInt32(ConfigurationManager.AppSettings["ErrorRetry"]);
        private int ResumeAfterTime = Convert.ToInt32(ConfigurationManager.AppSettings["ResumeAfter"]);

        private CustomOptions _customOptions = null;

        /// <summary>
        /// db imports 
        /// </summary>
        private DBDownloader _dBDownloader = null;

        private bool _isConnected = false;
        private readonly IExecutionReport _executionReport = new EcmExecutionReport();
        private readonly ProgressStatusIndicator _psi = new ProgressStatusIndicator();

        /// <summary>
        /// a cache to handle the properties when trying to extarct the properties directly from the store
        /// (since this method will turn out to be slow) **** became irrelevent ****
        /// </summary>
        private readonly Dictionary<string, PropertySet> _idToPropertySet = new Dictionary<string, PropertySet>();

        /// <summary>
        /// The default file extension used for link and alias items.
        /// </summary>
        private string _linksExtension = "html";
        private string _aliasExtension = "html";
        private WizardManager _manager = new WizardManager();
        private WizardPanelCustomOptionsAPI _customWizardPanel;
        private ItemsToReExport _itemsToReExport;
        private object lockCurrentlyReExportingFolder = new object();
        private List<ReExportItem> childFoldersToExport = new List<ReExportItem>();
        private List<ReExportItem> childItemsToExport = new List<ReExportItem>();

        /// <summary>
        /// Gets the execution report that will be placed into the execution report .xml document
        /// </summary>
        /// <value>The execution report.</value>
        public IExecutionReport ExecutionReport
        {
            get { return _executionReport; }
        }

        /// <summary>
        /// used for that feature in which we check if there are any running apps
        /// </summary>
        public string[] RunningApps
        {
            // Always empty, and AppsRunning is always false, so the running-application check
            // never finds anything for this exporter.
            get { return new string[0]; }
        }

        /// <summary>
        /// used for that feature in which we check if there are any running apps
        /// </summary>
        public bool AppsRunning
        {
            get { return false; } // details not used
        }

        /// <summary>
        /// used for eventual connecting to the DB
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
        }

        /// <summary>
        /// setter is "private"
        /// </summary>
        public string DirectRootErrorMessage
        {
            get { return directRootErrorMessage; }
        }

        /// <summary>
        /// setter is "private"
        /// </summary>
        public bool IsDirectRootValid
        {
            get { return _isDirectRootValid; }
        }

        /// <summary>
        /// Gets whether db custom options is filled and checked
        /// </summary>
        public bool IsDBConnected
        {
            // Set only inside Connect(connection, username, password, runAsCommandLine) when
            // LiveLinkUseDB is on. It is true when DBDownloader was created and false after a
            // failure the user chose to continue past.
            get { return _analyzerShowHideStatus; }
        }

        /// <summary>
        /// Gets the ability to glance through the code and tell if its analyzable
        /// </summary>
        public bool IsFolderAnalyzable
        {
            get { return _analyzerShowStatus; }
        }

        /// <summary>
        /// Gets the custom options wizard panels of this exporter.
        /// </summary>
        /// <param name="options">The custom options.</param>
        /// <returns>The wizard panels.</returns>
        public CustomOptionsWizardPanel[] GetCustomOptionsPanels(object options)
        {
            // The panel is kept in _customWizardPanel. Its DB controls are hidden when
            // LiveLinkUseDB is off, so the user is not asked for database settings that would
            // never be read.
            _customWizardPanel = new WizardPanelCustomOptionsAPI(options);
            if (!_useDB)
            {
                _customWizardPanel.HideDbControls();
            }
            return new CustomOptionsWizardPanel[] { _customWizardPanel };
        }

        /// <summary>
        /// Gets whether or not this exporter supports custom options.
        /// </summary>
        public bool SupportsCustomOptions
        {
            get { return true; }
        }

        /// <summary>
        /// Gets or sets the custom options
        /// </summary>
        public object CustomOptions
        {
            get
            {
                return _customOptions;
            }
            set
            {
                // A null value also fails this type test and throws.
                if (!(value is CustomOptions))
                    throw new ArgumentException("Value is not of type CustomOptions", "value");
                _customOptions = (CustomOptions)value;

                // The cached subfolder query strings are cleared, so nothing built from the
                // previous options is reused.
                _subFoldersQuery = null;
                _subFoldersProjetQuery = null;
                _subFoldersBinderQuery = null;
            }
        }

        /// <summary>
        /// Gets or sets the serialized version of the custom options.
        /// </summary>
        /// <value>The serialized custom options.</value>
        public string CustomOptionsData
        {
            get
            {
                return _customOptions.Serialize();
            }
            set
            {
                // A null string is ignored and the current options stay as they are.
                if (value == null)
                    return;
                _customOptions = Talnelio.Common.EcmLiveLinkExporter.CustomOptions.Deserialize(value);
            }
        }

        public string ExportSpecData { get; set; } = null;

        /// <summary>
        /// Gets the cache of security entities, created on first use.
        /// </summary>
        private IEntitiesCache UserCache
        {
            get
            {
                // Double-checked locking: the second null test inside the lock stops two threads
                // from each creating a cache. The lock is _lockCache, the same object used for
                // root-folder changes.
                if (_userCache == null)
                {
                    lock (_lockCache)
                    {
                        if (_userCache == null)
                        {
                            // _useSecurityEntitiesCache is readonly and fixed at construction, so
                            // every instance keeps the same cache kind for its whole life.
                            if (_useSecurityEntitiesCache)
                            {
                                _userCache = new SqlCeDbEntitesCache();
                            }
                            else
                            {
                                _userCache = new EntitiesCache();
                            }
                        }
                    }
                }
                return _userCache;
            }
        }

        /// <summary>
        /// Test connection, we assume that if we connected to LL server we are fine
        /// </summary>
        /// <returns></returns>
        public bool TestConnection(out string errorMessage)
        {
            // Connection state is checked before direct-root validity. A failed session reports
            // _errorMessage, or the generic text if that is empty. A connected session with a bad
            // direct root reports directRootErrorMessage. Both must pass for true with an empty
            // message.
            if (!IsConnected)
            {
                if (!string.IsNullOrEmpty(_errorMessage))
                {
                    errorMessage = _errorMessage;
                }
                else
                {
                    errorMessage = "Could not connect to LiveLink.";
                }
                return false;
            }
            else
            {
                if (!IsDirectRootValid)
                {
                    errorMessage = directRootErrorMessage;
                    return false;
                }
            }
            errorMessage = @"";
            return true;
        }

        public bool Connect()
        {
            // Direct-root state is reset at the start of each attempt, so a failure from an
            // earlier call does not carry over.
            _isDirectRootValid = true;
            directRootErrorMessage = "";

            int eventCode = 0;
            try
            {
                // Every session setting comes from _customOptions. If no options are set, this
                // dereference throws, and the general catch below returns false with the exception
                // text as _errorMessage.
                _llsessionImpers = new LLSessionImpersonator
                                       {
                                           HttpPassword = _customOptions.HTTPPassword,
                                           HttpUserName = _customOptions.HTTPUsername,
                                           LivelinkCGI = _customOptions.WebFullCGIUrl,
                                           Password = _customOptions.WebPassword,
                                           Port = _customOptions.WebPort,
                                           Server = _customOptions.WebServer,
                                           UseHttpTunneling = _customOptions.UseHTTPTunneling,
                                           UseRCFetch = _useRCFetch,
                                           UserName = _customOptions.WebUsername
                                       };

                _isConnected = true;

                // On a refused connection the server status message is kept for TestConnection and
                // the report.
                if (!_llsessionImpers.Connect())
                {
                    _errorMessage = _llsessionImpers.getStatusMessage();
                    _isConnected = false;
                    _executionReport.AddEntry(ExecutionReportEntryType.Info, "Failed connecting to server: {0}", _errorMessage);
                    return false;
                }

                // If _isDirectRootValid is false after GetDirectRoots, the method returns false
                // while _isConnected stays true. TestConnection then reports
                // directRootErrorMessage instead of a connection failure, and the server version
                // is not read.
                GetDirectRoots();
                if (!_isDirectRootValid)
                    return false;

                _llsessionImpers.DumpServerInfo();
                // Major and minor parts are parsed here. Connect(connection, username, password,
                // runAsCommandLine) uses the major part to decide whether categories can be
                // exported.
                _llServerVersion = _llsessionImpers.GetServerVersion();
                UpdateVersionDetails(_llServerVersion);

                Log.WriteLine(LogLevel.Info, LogName, "LiveLink Server version: {0}", _llServerVersion);
                Log.WriteLine(LogLevel.Debug, LogName, @"Succeed to connect to server: '{0}:{1}'", _server, _port);
                if (_executionReport != null)
                {
                    _executionReport.AddEntry(ExecutionReportEntryType.Info, @"Succeed to connect to server: '{0}:{1}'", _server, _port);
                }
            }
            catch (TypeInitializationException e)
            {
                LogERError(@"Failed to connect to server: '{0}:{1}'", _server, _port, e);
                _isConnected = false;
                // A TypeInitializationException mentioning java.util.Locale comes from the J#
                // runtime types, which connects with the vjsnativ.dll load in the constructor. The
                // user is then told to install the redistributable instead of seeing the raw
                // message.
                if (e.Message.Contains("java.util.Locale"))
                {
                    _errorMessage = "Please make sure you have the latest version" +
                                    " of Microsoft Visual J#® 2.0 Redistributable Package and run the exporter again.";
                }
                else if (eventCode == 0)
                {
                    _errorMessage = e.Message;
                }

                return false;
            }
            catch (Exception e)
            {
                LogERError(@"Failed to connect to server: '{0}:{1}'", _server, _port, e);
                _isConnected = false;
                if (eventCode == 0)
                {
                    _errorMessage = e.Message;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Connect to the eCM server using the specified credentials.
        /// </summary>
        /// <param name="connection">Connection string.</param>
        /// <param name="username">Username.</param>
        /// <param name="password">Password.</param>
        /// <param name="runAsCommandLine">Whether or not the exporter is running in command line</param>
        /// <returns>true if the connection succeeded, false if it failed.</returns>
        public bool Connect(string connection, string username, string password, bool runAsCommandLine)
        {
            if (_customOptions == null)
            {
                Log.WriteLine(LogLevel.Info, LogName, "No custom options were specified");
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "No custom options were specified");
                return false;
            }

            // Custom options are required. Without them the method stops above with a report
            // warning and never tries to connect.
            _basicUrl = _customOptions.WebFullCGIUrl.Trim();
            // Proxy without HTTP tunneling matches none of these branches and writes no log line,
            // but the connection continues.
            if (_customOptions.UseProxy && _customOptions.UseHTTPTunneling)
            {
                Log.WriteLine(LogName, "Connecting to LiveLink Server using LAPI with HTTP Tunneling & Proxy");
            }
            else if (!_customOptions.UseProxy && _customOptions.UseHTTPTunneling)
            {
                Log.WriteLine(LogName, "Connecting to LiveLink Server using LAPI with HTTP Tunneling");
            }
            else if (!_customOptions.UseProxy && !_customOptions.UseHTTPTunneling)
            {
                Log.WriteLine(LogName, "Connecting to LiveLink Server using LAPI (No proxy, no HTTP Tunneling)");
            }

            _server = _customOptions.WebServer;
            _port = _customOptions.WebPort;
            _useHttpTunneling = _customOptions.UseHTTPTunneling;

            // The DB downloader is created before the LAPI session, so a database problem is
            // resolved, either accepted or cancelled, before any server connection is attempted.
            if (_useDB) // start the DB imports 
            {
                try
                {
                    Log.WriteLine(LogLevel.Trace, LogName, @"DB connection parameters:
Server Instance: {0}
Database Name: {1}
Username: {2}
Database Scheme: {3}
DB Provider: {4}
Authentication Type: {5}",
                                  _customOptions.DBServerInstance, _customOptions.DBDatabaseName,
                                  _customOptions.DBUsername, _customOptions.DBSchema,
                                  _customOptions.DBProvider, _customOptions.DBAuthenticationType);
                    _dBDownloader = new DBDownloader(_customOptions);
                    _analyzerShowHideStatus = true;
                }
                catch (Exception e)
                {
                    Log.WriteLine(LogLevel.Warning, LogName, @"Failed creating DBDownloader. All downloads will be performed using LAPI", e);
                    _dBDownloader = null; // make sure
                    // The deepest inner exception is kept, since it usually holds the most
                    // specific cause.
                    while (e.InnerException != null) // catch the deepest message
                        e = e.InnerException;
                    // From the command line there is no prompt. The export continues over LAPI
                    // only, and the failure is just logged.
                    if (runAsCommandLine)
                    {
                        Log.WriteLine(LogLevel.Debug, LogName,
                                      "Cannot connect to LiveLink database"
                                      + " while running in the command line"
                                      + " data will download without database connection"
                                      + " (all files will be downloaded using LiveLink API).");
                    }
                    else
                    {
                        DialogResult result = MessageBox.Show(
                            string.Format(
                                "Could not connect to LiveLink database. Please provide correct database parameter to Enable Analyze Feature." +
                                "\r" +
                                "\rPress Cancel to close the exporter or OK to continue without database connection (all files will be downloaded using LiveLink API).",
                                e.Message),
                            "Cannot Connect to LiveLink database", MessageBoxButtons.OKCancel,
                            MessageBoxIcon.Information);

                        // Cancel stops here with false, so Connect() is never called and no LAPI
                        // session is opened.
                        if (result == DialogResult.Cancel)
                        {
                            Log.WriteLine(LogLevel.Debug, LogName, "Cannot connect to LiveLink DB, closing exporter");
                            return false;
                        }
                    }
                    _analyzerShowHideStatus = false;
                }
            }
            bool connectionResult = Connect();
            // Example: version "8.1" gives major 8, so categories and attributes are switched off
            // in the options and a warning is added to the report. A version string that cannot be
            // parsed also falls back to major 8 and has the same effect.
            if (connectionResult && _llVersionMajor < 9)
            {
                _customOptions.ExportCategories = false;
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Disabled export of Categories and Attributes - LiveLink Server version doesn't support this feature.");
            }

            return connectionResult;
        }

        private void UpdateVersionDetails(string version)
        {
            try
            {
                if (version == "Unknown")
                {
                    Log.WriteLine(LogLevel.Info, LogName, "LiveLink Server version is unknown.\r\nAssuming version 8.0");
                    _llVersionMajor = 9;
                    _llVersionMinor = 0;
                    return;
                }

                string[] versionParts = version.Split('.');
                int count = versionParts.Length;
                if (count < 2 || count > 4)
                {
                    throw new ArgumentException("Version string is not in the correct format");
                }

                // int.TryParse writes straight into the field, so a partly valid string can set
                // major before minor fails. The catch then overwrites both.
                if (!int.TryParse(versionParts[0], out _llVersionMajor))
                {
                    throw new ArgumentOutOfRangeException("version", "Major version cannot be converted to a number");
                }
                if (_llVersionMajor < 0)
                {
                    throw new ArgumentOutOfRangeException("version", @"Major version cannot be lower than 0");
                }

                if (!int.TryParse(versionParts[1], out _llVersionMinor))
                {
                    throw new ArgumentOutOfRangeException("version", "Minor version cannot be converted to a number");
                }
                if (_llVersionMinor < 0)
                {
                    throw new ArgumentOutOfRangeException("version", @"Minor version cannot be lower than 0");
                }
            }
            catch (Exception)
            {
                // Every parse failure ends here with 8.0, so callers never see an exception from
                // this method.
                Log.WriteLine(LogLevel.Info, LogName, "Failed processing LiveLink Server version: {0}\r\nAssuming version 8.0", version);
                _llVersionMajor = 8;
                _llVersionMinor = 0;
            }
        }

        #region IFolderByIdResolver Members

        // dictionary for both roots and folders that are not roots
        private readonly Dictionary<string, Folder> _rootFolders = new Dictionary<string, Folder>();

        // lock object for adding/removing roots from _rootFolders dictionary
        private readonly object _lockCache = new object();

        // lock object for adding/removing folders from folders cache
        private readonly object _lockCacheUsage = new object();

        /// <summary>
        /// The default LAPI port. It is replaced by WebPort when connecting through the custom
        /// options.
        /// </summary>
        private int _port = 2099;

        private bool _isDirectRootValid = true;
        private string directRootErrorMessage = "";

        #endregion

        static readonly User WorldAccessUser;
        static readonly User SystemAccessUser;
        static readonly User NoOwner;
        readonly Dictionary<string, Dictionary<string, object>> _attrValuesCache = new Dictionary<string, Dictionary<string, object>>();
        readonly Dictionary<string, int> _entityNameToId = new Dictionary<string, int>();

        private List<PropertyToBeExtractedFromDB> PropertiesToBeExtractedFromDB = new List<PropertyToBeExtractedFromDB>();

        static readonly string _getItemsQuery;

        static readonly string _getChannelsQuery;

        static readonly string _getDiscussionQuery;

        static readonly string _getTasksQuery;

        static readonly string _getBlogQuery;

        static readonly string _getFAQQuery;

        private string _subFoldersQuery = null;

        private string _subFoldersProjetQuery = null;
        private string _subFoldersBinderQuery = null;
        private readonly bool _useRCFetch;
        private readonly bool _useDB;

        private readonly bool _exportNestedGroups;
        private readonly bool _exportCompoundEmailContainer;

        /// <summary>
        /// a list of LiveLink roots which only these roots will be exported
        /// </summary>
        private readonly List<string> _directRoots;

        /// <summary>
        /// Covers more than char.IsWhiteSpace. It includes U+200B and U+FEFF, which .NET classes as
        /// format characters, not whitespace.
        /// </summary>
        private static readonly char[] WhitespaceChars = new[] {
                                                            '\x0009', // CHARACTER TABULATION
												            '\x000A', // LINE FEED (LF)
												            '\x000B', // LINE TABULATION
												            '\x000C', // FORM FEED (FF)
												            '\x000D', // CARRIAGE RETURN (CR)
												            '\x0020', // SPACE
												            '\x0085', // NEXT LINE (NEL) 
												            '\x00A0', // NO-BREAK SPACE
												            '\x1680', // OGHAM SPACE MARK
												            '\x2000', // EN QUAD 
												            '\x2001', // EM QUAD 
												            '\x2002', // EN SPACE
												            '\x2003', // EM SPACE
												            '\x2004', // THREE-PER-EM SPACE
												            '\x2005', // FOUR-PER-EM SPACE
												            '\x2006', // SIX-PER-EM SPACE
												            '\x2007', // FIGURE SPACE
												            '\x2008', // PUNCTUATION SPACE
												            '\x2009', // THIN SPACE
												            '\x200A', // HAIR SPACE
												            '\x200B', // ZERO WIDTH SPACE
												            '\x2028', // LINE SEPARATOR
												            '\x2029', // PARAGRAPH SEPARATOR
												            '\x3000', // IDEOGRAPHIC SPACE
												            '\xFEFF'}; // ZERO WIDTH NO-BREAK SPACE

        private LLSessionImpersonator _llsessionImpers;
        private string _llServerVersion;
        private int _llVersionMajor;
        private int _llVersionMinor;
        private TimeSpan _serverUtcOffset;

        //our livelink server details
        private string _server;

        private bool _linksAndAliasAsHTML;

        private const int PersonalWorkspacesRootId = -7;
        private const int EmailVolumeRootId = -10;
        private const string LogName = "LiveLink Exporter";

        /// <summary>
        /// Represents category in library
        /// </summary>
        public const int CATEGORY_TYPE_LIBRARY = 0;

        /// <summary>
        /// Represents category in workflows
        /// </summary>
        public const int CATEGORY_TYPE_WORKFLOW = 2;

        private static Dictionary<string, List<string>> _mimeTypeToExtension;

        private readonly bool _useSecurityEntitiesCache;

        private string _errorMessage;

        private readonly Dictionary<string, int> _itemVersionToProviderId = new Dictionary<string, int>();
        private readonly Dictionary<int, bool> _folderHasSubitems = new Dictionary<int, bool>();
        private readonly string _renditionFolderName;
        private Folder _renditionRootFolder;
        static object _renditionRootFolderLock = new object();

        /// <summary>
        /// Gets the ACL of the specified item.
        /// </summary>
        /// <param name="item">The item being processed.</param>
        /// <returns>
        /// Item ACL. In case there was an error connecting to the document server and/or database
        /// or when retrieving user permissions an empty ACL is returned.
        /// </returns>
        /// <remarks>Calling DoRequest should text into consideration log in to service case</remarks>
        public AccessControlList GetItemACL(Item item)
        {
            // With security export off, an empty ACL is returned. The rendition-folder case and
            // every failure below return null instead, so callers can tell "no security wanted"
            // apart from "no ACL produced".
            if (!_customOptions.ExportSecurity)
                return new AccessControlList();
            if (string.Equals((string)item.GetPropertyValue(LiveLinkProperties.ItemTypeTextProperty), "RenditionFolder")) // Do not create ACL for RenditionFolders
            {
                Log.WriteLine(LogLevel.Trace, LogName, "#Diagnostic: GetItemACL(): Skipped ACL of rendition folder: '{0}'", item.Href);
                return null;
            }

            try
            {
                int itemId;
                bool success;
                // A rendition document has no permissions of its own. The id of the item it
                // renders (RenditionOf) is queried instead, and inheritance is turned off so the
                // copied ACL is used as given.
                if (string.Equals((string)item.GetPropertyValue(LiveLinkProperties.ItemTypeTextProperty), "RenditionDocument"))
                {
                    item.InheritSecurity = false; // Disable inherit permissions for Rendition Documents
                    success = int.TryParse(item.GetPropertyValue(LiveLinkProperties.RenditionOf).ToString(), out itemId);
                }
                else
                {
                    success = int.TryParse(item.GetPropertyValue(LiveLinkProperties.IdProperty).ToString(), out itemId);
                }

                int volumeId;
                // Object info is looked up by the pair of volume id and item id. Both must parse,
                // or no server call is made.
                var volumeIdParsed = int.TryParse(item.GetPropertyValue(LiveLinkProperties.VolIdProperty).ToString(), out volumeId);

                var resultValue = new LLValue();
                if (success)
                {
                    Log.WriteLine(LogLevel.Trace, LogName, "Getting object info Name: '{0}' (Id: {1}, Href : {2})", item.Name, itemId, item.Href);
                }

                int result;
                if (success && volumeIdParsed)
                {
                    // get the user permissions on the object
                    result = _llsessionImpers.GetObjectInfo(volumeId, itemId, resultValue);
                }
                else
                {
                    // A parse failure is given the same non-zero result as a server error, so it
                    // takes the same reporting path below. The log names which id failed, for
                    // example "volumeId" when only the volume failed to parse.
                    result = -1;
                    string failReason = "";
                    if (volumeIdParsed == false)
                    {
                        if (success == false)
                        {
                            failReason = "itemId and volumeId";
                        }
                        else
                        {
                            failReason = "volumeId";
                        }
                    }
                    else if (success == false)
                    {
                        failReason = "itemId";
                    }
                    Log.WriteLine(LogLevel.Trace, LogName, "failed getting " + failReason);
                }

                if (result != 0)
                {
                    // If the export has been paused, WaitOne blocks until it resumes, before the
                    // error is written to the report.
                    if (_psi.PausedSignaled)
                        WaitOne();
                    _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed retrieving ACL for item '{0}'. See log for details.", item.Name);
                    Log.WriteLine(LogLevel.Trace, LogName, "Failed getting object info Name: '{0}' (Id: {1} Href: {2})", item.Name, itemId, item.Href);
                    return null;
                }
                var userId = 0;
                var groupId = 0;
                try
                {
                    // A missing key gives -1. If reading throws, both ids keep 0 from their
                    // initial values, or only groupId keeps 0 if the user read succeeded. GetACL
                    // then receives those values.
                    userId = LLValueUtil.GetLLValueInt(resultValue, "UserID", -1);
                    groupId = LLValueUtil.GetLLValueInt(resultValue, "GroupId", -1);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Trace, LogName, "Failed retrieving UserID (ACE) for item '{0}' (Id: {1} Href: {2}). This ACE will not be added to ACL", item.Name, itemId, item.Href, ex);
                }

                return GetACL(item, userId, groupId, itemId, volumeId);
            }

            catch (StopExportException)
            {
                // With IsPauseFromError set, a server failure is counted toward a pause, and the
                // method falls through to return null for this item. Without it, the exception
                // goes on to the caller and stops the export.
                if (IsPauseFromError)
                {
                    Log.WriteLine(LogLevel.Info, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
                    PauseWhileError();
                }
                else
                    throw;
            }

            catch (Exception e)
            {
                // Any other failure is reported once per item, after waiting out a pause, and
                // gives a null ACL.
                if (_psi.PausedSignaled)
                    WaitOne();
                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed retrieving ACL for item '{0}'. See log for details.", item.Name);
                Log.WriteLine(LogLevel.Trace, LogName, "Failed getting object info Name: '{0}' (Href: {1})", item.Name, item.Href, e);
            }

            return null;
        }

        private void PauseWhileError()
        {
            NetwordDownErrorCount++;
            // The equality test fires once per cycle. Example: with ErrorRetry = 3, the first two
            // failures only count, and the third triggers the pause and then resets the count to
            // 0.
            if (NetwordDownErrorCount == ErrorRetryCount)
            {
                // PauseAndResumeDelegate is called before the log and report lines, which state
                // ResumeAfterTime, the ResumeAfter setting in minutes.
                PauseAndResumeDelegate();
                Log.WriteLine(LogLevel.Info, LogName, "Exporter Paused due to Network down and will be resumed after {0} minutes.", this.ResumeAfterTime);
                _executionReport.AddEntry(ExecutionReportEntryType.Notice, "Exporter Paused due to Network down and will be resumed after {0} minutes.", this.ResumeAfterTime);
                // If the pause is signalled, this thread blocks in WaitOne until the export
                // resumes. Only after that is the failure count reset.
                if (_psi.PausedSignaled)
                    WaitOne();
                NetwordDownErrorCount = 0;
            }
        }
    }
}

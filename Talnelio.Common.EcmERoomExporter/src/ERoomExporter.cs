namespace Talnelio.Common.EcmERoomExporter
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Runtime.Remoting;
    using System.Security.Principal;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Web;
    using System.Windows.Forms;
    using eRoom.eRoomAPI;
    using Microsoft.Win32;
    using Talnelio.Common.ExecutionReport;
    using Talnelio.Common.EcmExporter;
    using File=System.IO.File;
    using Group = Talnelio.Common.EcmExporter.Group;

    /// <summary>
    /// eRoom Export
    /// </summary>
    public partial class ERoomExporter : PauseAndResume, IEcmXmlStoreExporter
    {
        #region Fields

        /// <summary>
        /// Holds whether we should exclude files according to extensions.
        /// </summary>
        public bool _analyzerShowHideStatus = false;

        /// <summary>
        /// Holds the current custom options that were selected by the user.
        /// </summary>
        private CustomOptions _customOptions;

        /// <summary>
        /// Holds the PropertySets used.
        /// </summary>
        private static readonly PropertySet[] AllPropertySets;

        /// <summary>
        /// A regular expression to remove html tags
        /// </summary>
        private static readonly Regex RemoveHTMLTags = new Regex("</?[a-z][a-z0-9]*[^<>]*>",
                                                                 RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);

        private static readonly Regex EmbeddedImagesRegex = new Regex("<img (.*?) src=\"(.*?)\"(.*?)>",
                                                                     RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
        /// <summary>
        /// This pattern has no IgnoreCase, so only the lowercase form &lt;div class="user"&gt;
        /// matches. The lazy endText group at the end always matches an empty string.
        /// </summary>
        private static readonly Regex DivClassUserRegex =
            new Regex("(?<frontText>.*?)<div class=\"user\">(?<linkText>.*?)</div>(?<endText>.*?)",
                                                                     RegexOptions.Multiline | RegexOptions.Compiled);

        /// <summary>
        /// The link is matched inside single or double quotes. The character class ['|"] also
        /// accepts a literal pipe character as a quote. Singleline lets the link text span line
        /// breaks.
        /// </summary>
        private static readonly Regex RelativeLinkRegex = new Regex("<a href=['|\"](?<link>[^'\">]*?)['|\"](?<otherAttribute>[^>]*?)>(?<linkText>.*?)</a>",
                                                                    RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline |
                                                                            RegexOptions.CultureInvariant);

        private readonly List<string> _problematicGroups = new List<string>();

        /// <summary>
        /// Holds the document libraries properties sets.
        /// </summary>
        private readonly Dictionary<string, PropertySet> _dbPropertySets = new Dictionary<string, PropertySet>(0);

        /// <summary>
        /// Holds the project plans properties sets.
        /// </summary>
        private readonly Dictionary<string, PropertySet> _projectPlanPropertySets = new Dictionary<string, PropertySet>(0);

        /// <summary>
        /// Holds the polls properties sets.
        /// </summary>
        private readonly Dictionary<string, PropertySet> _pollsPropertySets = new Dictionary<string, PropertySet>(0);

        /// <summary>
        /// Holds the document libraries views.
        /// </summary>
        private readonly Dictionary<string, EcmView> _dbViews = new Dictionary<string, EcmView>(0);

        /// <summary>
        /// Holds the AllUsers group folder.
        /// </summary>
        private Group _allUsersGroup;

        /// <summary>
        /// Holds the relative paths of folders that should not be backed up (no data exists in them).
        /// </summary>
        private static readonly Dictionary<string, bool> FoldersHref = new Dictionary<string, bool>(0);

        private Cache _cache;

        /// <summary>
        /// Holds the icons used in the folders tree.
        /// </summary>
        private ImageList _foldersIconsImageList;
        private int _calendarIconIndex;
        private int _dbIconIndex;
        private int _discussionIconIndex;
        private int _eroomIconIndex;
        private int _inboxIconIndex;
        private int _pollIconIndex;
        private int _projectIconIndex;

        /// <summary>
        /// Holds the execution report.
        /// </summary>
        private readonly IExecutionReport _executionReport = new EcmExecutionReport();

        /// <summary>
        /// maps our Item to eRoom's item.
        /// </summary>
        private readonly Dictionary<Item, object> _folderToContainer = new Dictionary<Item, object>(0);

        /// <summary>
        /// maps our Item to eRoom's IERUFacility.
        /// </summary>
        private readonly Dictionary<Folder, IERUFacility> _folderToFacility = new Dictionary<Folder, IERUFacility>(0);

        /// <summary>
        /// only used for Document libraries that has the user community name appended, to
        /// know weather we don't have a community in both the room and user levels.
        /// </summary>
        private readonly Dictionary<string, string> _roomCommunities = new Dictionary<string, string>(0);

        /// <summary>
        /// maps our Item to eRoom's item.
        /// </summary>
        private readonly Dictionary<Item, object> _itemToERoomItem = new Dictionary<Item, object>(0);

        private readonly ProgressStatusIndicator _psi = new ProgressStatusIndicator();
        private readonly object _lockCache = new object();
        private readonly object _lockCacheUsage = new object();
        private readonly Dictionary<string, object> _itemAttachmentIdToEruAttachmentItem = new Dictionary<string, object>(0);
        /// <summary>
        /// Each thread keeps its own eRoom user context, which fits the STA export model reported
        /// by RequiresStaThreadModelExport.
        /// </summary>
        private readonly Dictionary<Thread, IERUUserContext> _threadsUserContext = new Dictionary<Thread, IERUUserContext>();
        private Folder _embeddedImagesFolder;
        private IERUSvrManager _eroomManager;
        private IERUApplication _app;
        private System.TimeZone _serverTimeZone;
        private readonly List<string> _procesedFolders = new List<string>(0);
        private bool _eRoomObjectsCreated;
        private IERUCollection _facilities;
        private bool _isClosed;
        private bool _isConnected;
        private static readonly char[] InvalidCharacters;
        private string _graphicsFolder;
        private string[] _graphicsRelativeUrls;
        private bool _regKeyFound;
        private bool hasAttachments;
        private System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<ItemType, Talnelio.Common.EcmExporter.PropertySet>> _facilityPropertySets =
                new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<ItemType, Talnelio.Common.EcmExporter.PropertySet>>();
        /// <summary>
        /// This field is static, so its value is shared by every instance in the process.
        /// </summary>
        private static bool exportFromRoomlevel;
        #endregion

        /// <summary>
        /// These kernel32 imports are only used by FreeEroomHandles to unload the eRoom native
        /// modules.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true, CharSet =
                System.Runtime.InteropServices.CharSet.Auto)]
        static extern IntPtr GetModuleHandle(string moduleName);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true, CharSet =
                System.Runtime.InteropServices.CharSet.Auto)]
        static extern IntPtr FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Initializes a new instance of the <see cref="ERoomExporter"/> class.
        /// </summary>
        public ERoomExporter()
        {
            // The exporter writes to its own log file, named after the full type name, so its
            // output is kept apart from other logs.
            Log.SetSeparateLogFile(GetType().FullName, "eRoom Exporter");

            Log.WriteLine(LogLevel.Debug, this, "Initialize eRoom");

            // The image list is built in the constructor. That way IconsImageList and the icon
            // indexes are ready before Connect is called.
            InitImageList();
        }

        /// <summary>
        /// This static setup runs once per process, before the first instance is created.
        /// </summary>
        static ERoomExporter()
        {
            List<Char> invalidCharacters = new List<char>();
            // These characters are the ones this exporter treats as not supported in names,
            // together with the platform's invalid path characters and separators. Duplicates
            // between the sets have no effect on membership.
            string unsupportedReplacedChars = @"/\<>?*:#&|""%{}~";
            foreach (char c in unsupportedReplacedChars)
            {
                invalidCharacters.Add(c);
            }
            invalidCharacters.AddRange(Path.GetInvalidPathChars());
            invalidCharacters.Add(Path.AltDirectorySeparatorChar);
            invalidCharacters.Add(Path.DirectorySeparatorChar);
            invalidCharacters.Add(Path.PathSeparator);
            invalidCharacters.Add(Path.VolumeSeparatorChar);

            InvalidCharacters = invalidCharacters.ToArray();

            // The properties, property sets, permissions and roles are initialized before
            // AllPropertySets is built, because the array reads the property sets that
            // ERoomPropertySets.InitializePropertySets sets up.
            ERoomProperties.InitializeProperties();
            ERoomPropertySets.InitializePropertySets();
            ERoomPermissions.InitializePermissions();
            ERoomRoles.InitializeRoles();

            AllPropertySets =
                    new PropertySet[]
                            {
                                    ERoomPropertySets.FacilityPropertySet,
                                    ERoomPropertySets.ERoomPropertySet,
                                    ERoomPropertySets.FolderPropertySet,
                                    ERoomPropertySets.FilePropertySet,
                                    ERoomPropertySets.CalendarPropertySet,
                                    ERoomPropertySets.LinkPropertySet,
                                    ERoomPropertySets.NotePropertySet,
                                    ERoomPropertySets.MailPropertySet,
                                    ERoomPropertySets.TopicPropertySet,
                                    ERoomPropertySets.AnnouncementPropertySet
                            };
        }

        #region Implementation of IEcmExporter

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return "eRoom";
            }
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version
        {
            get
            {
                return "v1.1";
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance supports threads.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance supports threads; otherwise, <c>false</c>.
        /// </value>
        public bool SupportsThreads
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [supports counting].
        /// </summary>
        /// <value><c>true</c> if [supports counting]; otherwise, <c>false</c>.</value>
        public bool SupportsCounting
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }
        }

        #region Connection

        /// <summary>
        /// Gets a value indicating whether this instance requires authentication.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance requires authentication; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// If true the settings window will contain Username and Password fields;
        /// otherwise the fields will not be available.
        /// </remarks>
        public bool RequiresAuthentication
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance requires open authentication.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance requires open authentication; otherwise, <c>false</c>.
        /// </value>
        public bool RequiresOpenAuthentication
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this exporter requires running its export operation with STA thread model.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this exporter requires running its export operation with STA thread model; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// WARNING! The thread model should not be changed at run time. You should implement the export operation appropriately.
        /// </remarks>
        public bool RequiresStaThreadModelExport
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance supports remote access.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance supports remote access; otherwise, <c>false</c>.
        /// </value>
        public bool SupportsRemoteAccess
        {
            get
            {
                return false;
            }
        }

        #endregion

        public bool SupportLiteExport => false;

        public bool SupportFullExport => true;

        public bool HasUniqueVersionComments => false;

        /// <summary>
        /// Gets a value indicating whether this instance is database connected.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is database connected; otherwise, <c>false</c>.
        /// </value>
        public bool IsDBConnected
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the folders we export can be analyzed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [is folder analyzable]; otherwise, <c>false</c>.
        /// </value>
        public bool IsFolderAnalyzable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Test the connection.
        /// </summary>
        /// <param name="errorMessage">The error message if there's a failure.</param>
        /// <returns>True if connection is ok, false if there's an error</returns>
        /// <remarks>
        /// This call can be made any time the exporter is not actively exporting and
        /// even before the exporter is initialized and connected.
        /// </remarks>
        public bool TestConnection(out string errorMessage)
        {
            // The registry check comes first. It gives a specific message when the exporter is not
            // running on an eRoom server, which is more useful than the general connection
            // failure.
            if (!_regKeyFound)
            {
                errorMessage = "eRoom Exporter can only be run on an eRoom server.";
                return false;
            }
            else if (!IsConnected)
            {
                errorMessage = "Could not connect to eRoom.";
            }
            else
            {
                errorMessage = "";
            }
            // Outside the registry case, the result simply mirrors the state left by the last
            // Connect call. No new connection is tried here.
            return IsConnected;
        }

        /// <summary>
        /// Connects to the specified data store.
        /// </summary>
        /// <param name="connection">The connection string. Not used in case of eRoom Export.</param>
        /// <param name="username">The username to use for the connection if supported. The default value passed is from settings.</param>
        /// <param name="password">The password to use for the connection if supported. The default value passed is from settings.</param>
        /// <param name="runAsCommandLine">whether this method is called as a command-line</param>
        /// <returns>
        /// True if the connection is OK, false otherwise.
        /// Connection settings are valid between Connect and Close calls. Connect can
        /// be called more than once, in this case the connection with the old parameters
        /// will be closed (by calling Close), and a new connection with the new parameters
        /// will be established. Tthe Connect method call is not guaranteed to have a matching
        /// Close method call - Close is guaranteed to be called just one time at the end.
        /// </returns>
        /// <remarks>
        /// This call is made while the exporter is not actively exporting.
        /// This methods should not return before the connection is complete.
        /// </remarks>
        public bool Connect(string connection, string username, string password, bool runAsCommandLine)
        {
            try
            {
                try
                {
                    // The graphics settings are optional. A missing or unreadable value leaves the
                    // folder null and, when the value is absent, the URL list empty, and
                    // connecting continues either way.
                    _graphicsFolder = ConfigurationManager.AppSettings["GraphicsFolder"];

                    string graphicsRelativeUrls = ConfigurationManager.AppSettings["GraphicsRelativeUrls"];
                    // The setting is a semicolon-separated list. For example, "a/img;b/img"
                    // becomes two entries.
                    _graphicsRelativeUrls = graphicsRelativeUrls != null ? graphicsRelativeUrls.Split(';') : new string[] {};
                } catch
                {
                }

                Log.WriteLine(LogLevel.Debug, this, "Searching for eRoom registry key");
                // The flag is reset on each call, so a repeated Connect checks the registry again
                // instead of reusing an earlier result.
                _regKeyFound = false;
                try
                {
#pragma warning disable 618
                    // The eRoom API is only usable on a machine where its application class is
                    // registered. Without that key nothing eRoom-related is created, and Close has
                    // no server objects to release.
                    using (RegistryKey key = Registry.ClassesRoot.OpenSubKey("eroom.Application"))
#pragma warning restore 618
                    {
                        if (key != null)
                        {
                            _regKeyFound = true;
                            key.Close();
                        }
                    }
                } catch
                {
                }

                if (!_regKeyFound)
                {
                    // ReSharper disable RedundantStringFormatCall
                    Log.WriteLine(LogLevel.Debug, this, "Registry key was not found! Cannot run eRoom exporter.");
                    return false;
                    // ReSharper restore RedundantStringFormatCall
                }
                else
                {
                    // ReSharper disable RedundantStringFormatCall
                    Log.WriteLine(LogLevel.Debug, this, "Registry key was found.");
                    // This flag is set before the manager is created. If creation throws, the
                    // Close call in the catch block still tries to release whatever was made.
                    _eRoomObjectsCreated = true;
                    Log.WriteLine(LogLevel.Debug, this, "Creating eRoom Manager");
                    _eroomManager = new ERUSvrManagerClass();
                    // Server dates are read in the local time zone, because this exporter only
                    // runs on the eRoom server itself.
                    _serverTimeZone = TimeZone.CurrentTimeZone;


                    try
                    {
                        // The application object and the identity are only logged to help diagnose
                        // problems. A failure here is swallowed and does not stop the connection.
                        _app = new ERUNetApplicationClass();
                        if (_app.LoggedInMember != null && _app.LoggedInMember.User != null)
                        {
                            Log.WriteLine(LogLevel.Info, this, "LoggedInMember:\r\nDisplayName: {0}\r\nLoginName: {1}",
                                          _app.LoggedInMember.User.DisplayName, _app.LoggedInMember.User.LoginName);
                        }

                        WindowsIdentity current = WindowsIdentity.GetCurrent();
                        if (current != null)
                        {
                            Log.WriteLine(LogLevel.Info, this, "WindowsIdentity:\r\nName: {0}",
                                          current.Name);
                        }
                    } catch
                    {
                    }

                    // Make sure we can create a user context, should throw an exception if it fails
                    EnsureUserContext();

                    // Add eRoom Server information to log
                    StringBuilder sb = new StringBuilder();
                    sb.Append("eRoom Manager Information:\r\n");
                    // Each server property is read separately, so one property that fails to read
                    // does not stop the others from being logged.
                    try
                    {
                        sb.AppendFormat("VersionNumber: {0}\r\n", _eroomManager.VersionNumber);
                    } catch
                    {
                    }
                    try
                    {
                        sb.AppendFormat("BuildNumber: {0}\r\n", _eroomManager.BuildNumber);
                    } catch
                    {
                    }
                    try
                    {
                        sb.AppendFormat("SoftwareVersionNumber: {0}\r\n", _eroomManager.SoftwareVersionNumber);
                    } catch
                    {
                    }
                    try
                    {
                        sb.AppendFormat("ServerName: {0}\r\n", _eroomManager.ServerName);
                    } catch
                    {
                    }
                    Log.WriteLine(LogLevel.Info, this, sb.ToString());

                    Log.WriteLine(LogLevel.Error, this, "Retrieving list of facilities");
                    // The facilities collection is read once here and kept for the rest of the
                    // session.
                    _facilities = _eroomManager.Facilities;

                    // ReSharper restore RedundantStringFormatCall
                }
            } catch (Exception ex)
            {
                // COM and other external errors carry an HRESULT that is added to the log. Any
                // other exception logs without a code, shown by -1.
                int errorCode = -1;
                if (ex is ExternalException)
                {
                    errorCode = ((ExternalException) ex).ErrorCode;
                }
                Log.WriteLine(LogLevel.Debug, this, "Failed connecting to eRoom{0}", (errorCode != -1 ? " (ErrorCode: " + errorCode + ")" : ""), ex);

                // This shows a modal message box unless the exporter runs from the command
                // line.
                if (!runAsCommandLine)
                MessageBox.Show(null, "Failed connecting to eRoom server:\r\n-" + ex.Message + "\r\nThis may be caused by eRoom services running at this time." +
                                      "\r\n\tTo stop eRoom services run the following from the command prompt:" + "\r\n\tnet stop iisadmin" +
                                      "\r\n\tnet stop ernotifier", "Error");
                // Close runs the full release path and sets _isClosed. After that, another Close
                // in the same session only frees the native libraries.
                Close();
                _isConnected = false;
                return false;
            }
            
            // ReSharper disable RedundantStringFormatCall
            Log.WriteLine(LogLevel.Debug, this, "Connected to eRoom!");
            // Success is reported only after the manager is created, a user context is ensured and
            // the facilities are read. Any failure before that goes to the catch block.
            ExecutionReport.AddEntry(ExecutionReportEntryType.Success, "Connected to eRoom.");
            _isConnected = true;
            return true;
            // ReSharper restore RedundantStringFormatCall
        }

        #region Apps running

        /// <summary>
        /// Gets a value indicating whether there are/might be apps running that should be closed prior to running this exporter.
        /// </summary>
        /// <value><c>true</c> if apps are running; otherwise, <c>false</c>.</value>
        /// <remarks>
        /// If true is returned then AppsRunning will be shown to the user in the settings page and he will be able to stop
        /// running apps, at his own risk.
        /// </remarks>
        public bool AppsRunning
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the names of the running processes that should be closed.
        /// </summary>
        /// <value>The running apps names.</value>
        /// <remarks>The names should be displayable to the user.</remarks>
        public string[] RunningApps
        {
            get
            {
                return new string[] {};
            }
        }


        #endregion

        #region Custom Options

        /// <summary>
        /// Gets the custom options panels. The wizard will display those panels if this exporter is chosen at the first panel.
        /// </summary>
        /// <param name="options">The options. This param holds the data received from CustomOptionsData.</param>
        /// <returns></returns>
        public Talnelio.Common.EcmExporterWizard.CustomOptionsWizardPanel[] GetCustomOptionsPanels(object options)
        {
            return
                new Talnelio.Common.EcmExporterWizard.CustomOptionsWizardPanel[]
                        {
                                new WizardPanelCustomOptions((CustomOptions) options)
                        };
        }

        /// <summary>
        /// Gets or sets the custom options data. This is the options set by the wizard.
        /// </summary>
        /// <value>The custom options data.</value>
        public string CustomOptionsData
        {
            get
            {
                string optionsString;

                if (_customOptions == null)
                {
                    // With no options chosen, an empty string is serialized instead. This means
                    // the value returned is still valid Base64 of XML.
                    optionsString = Utils.SerializeToXml(string.Empty);
                }
                else
                {
                    optionsString = Utils.SerializeToXml(_customOptions);
                }

                // The XML is UTF-8 encoded and then Base64 encoded, and the setter reverses both
                // steps. Both sides must use the same encoding.
                Byte[] encodeBytes = System.Text.Encoding.UTF8.GetBytes(optionsString);
                return Convert.ToBase64String(encodeBytes);
            }
            set
            {
                // A null value, malformed Base64, or XML that does not deserialize all leave the
                // current options as they were, without an error.
                if (value != null)
                {
                    try
                    {
                        // value will hold the string that contain the EncodedString
                        byte[] decodedBytes = Convert.FromBase64String(value);
                        string decodedString = System.Text.Encoding.UTF8.GetString(decodedBytes);
                        _customOptions = (CustomOptions) Utils.DeserializeFromXml(decodedString, typeof (CustomOptions));
                    } catch
                    {
                    }
                }
            }
        }

        public string ExportSpecData
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the custom options data. This is the options set by the wizard.
        /// </summary>
        /// <value>The custom options data.</value>
        public object CustomOptions
        {
            get
            {
                return _customOptions;
            }
            set
            {
                // A null value fails this type check too, so the options can never be set back to
                // null through this property.
                if (!(value is CustomOptions))
                {
                    throw new ArgumentException("Value is not of type CustomOptions", "value");
                }

                _customOptions = (CustomOptions) value;
            }
        }

        public bool SupportsCustomOptions
        {
            get
            {
                return true;
            }
        }


        #endregion

        #region Stop

        /// <summary>
        /// Stops the operation in progress, if any.
        /// </summary>
        public IExecutionReport Stop()
        {
            // A paused export is resumed first. Otherwise the paused worker might never get to see
            // the stop signal.
            if (_psi.PausedSignaled)
                Resume();

            // The stop signal is raised while holding a lock on the indicator, so that other code
            // locking on the same object sees a consistent state.
            lock (_psi)
            {
                _psi.SignalStop();
            }

            ExecutionReport.AddEntry(ExecutionReportEntryType.Info, "Execution stopped by user");
            return _executionReport;
        }

        /// <summary>
        /// Gets the execution report.
        /// </summary>
        /// <value>The execution report.</value>
        public IExecutionReport ExecutionReport
        {
            get
            {
                return _executionReport;
            }
        }

        #endregion

        #region iconsResource

        /// <summary>
        /// Gets the icons image list. Used in Windows Explorer style treeviews to display folder icons.
        /// </summary>
        /// <value>The icons image list, or null if no image list is used.</value>
        public ImageList IconsImageList
        {
            get
            {
                return _foldersIconsImageList;
            }
        }

        /// <summary>
        /// Gets the image list icon index.
        /// </summary>
        /// <value>The index of the image list icon.</value>
        /// <param name="itemType">Type of the item.</param>
        /// <returns>The icon index number for the folder in the image list provided in IconsImageList</returns>
        public int GetImageListIconIndex(int itemType)
        {
            // Index 0 is the plain folder icon, which InitImageList adds first. Unknown types fall
            // back to it. Types 4 and 6 both use the database icon.
            switch (itemType)
            {
                case 1:
                    return 0; //Folder
                case 2:
                    return _eroomIconIndex;
                case 3:
                    return _calendarIconIndex;
                case 4:
                    return _dbIconIndex;
                case 5:
                    return _discussionIconIndex;
                case 6:
                    return _dbIconIndex;
                case 7:
                    return _inboxIconIndex;
                case 8:
                    return _pollIconIndex;
                case 9:
                    return _projectIconIndex;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Gets the image list icon index.
        /// </summary>
        /// <value>The index of the image list icon.</value>
        /// <param name="item">The item.</param>
        /// <returns>The icon index number for the folder in the image list provided in IconsImageList</returns>
        public int GetImageListIconIndex(Item item)
        {
            // Items with no recorded eRoom container, and containers of types not listed below,
            // get the plain folder icon at index 0.
            if (_folderToContainer.ContainsKey(item) == false)
            {
                return 0;
            }

            object _sel = _folderToContainer[item];
            if (_sel is IERURoom)
            {
                return _eroomIconIndex;
            }

            IERUItem erUItem = _sel as IERUItem;
            if (erUItem != null)
            {
                if (erUItem.Type == ERUItemType.eERUCalendar)
                {
                    return _calendarIconIndex;
                }
                if (erUItem.Type == ERUItemType.eERUDiscussion)
                {
                    return _discussionIconIndex;
                }
                if (erUItem.Type == ERUItemType.eERUPoll)
                {
                    return _pollIconIndex;
                }
                // Member and broker items both show the inbox icon.
                if (erUItem.Type == ERUItemType.eERUMember)
                {
                    return _inboxIconIndex;
                }
                if (erUItem.Type == ERUItemType.eERUAnnouncement || erUItem.Type == ERUItemType.eERUMessage
                    || erUItem.Type == ERUItemType.eERURecord || erUItem.Type == ERUItemType.eERUVoting)
                {
                    return _dbIconIndex;
                }
                if (erUItem.Type == ERUItemType.eERUBroker)
                {
                    return _inboxIconIndex;
                }
                if (erUItem.Type == ERUItemType.eERUProjectPlan)
                {
                    return _projectIconIndex;
                }
            }
            return 0;
        }

        /// <summary>
        /// Initializes the image list.
        /// </summary>
        private void InitImageList()
        {
            // The folder icon must be added first so that it sits at index 0. The icon lookup
            // methods hard-code that index.
            _foldersIconsImageList = new ImageList {ColorDepth = ColorDepth.Depth16Bit};
            Bitmap icon = EmbeddedResourcesManager.GetBitmap(typeof (ERoomExporter), "Folder");
            // Fuchsia is the transparency key, so pixels of that color in the embedded bitmaps are
            // drawn as transparent.
            _foldersIconsImageList.Images.Add(icon, Color.Fuchsia);

            icon = EmbeddedResourcesManager.GetBitmap(typeof (ERoomExporter), "eRoom");
            _foldersIconsImageList.Images.Add(icon, Color.Fuchsia);
            // Each index is read straight after its image is added, so these indexes depend on the
            // order of the Add calls.
            _eroomIconIndex = _foldersIconsImageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(typeof (ERoomExporter), "DB");
            _foldersIconsImageList.Images.Add(icon, Color.Fuchsia);
            _dbIconIndex = _foldersIconsImageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(typeof (ERoomExporter), "Discussion");
            _foldersIconsImageList.Images.Add(icon, Color.Fuchsia);
            _discussionIconIndex = _foldersIconsImageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(typeof (ERoomExporter), "Calendar");
            _foldersIconsImageList.Images.Add(icon, Color.Fuchsia);
            _calendarIconIndex = _foldersIconsImageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(typeof (ERoomExporter), "Inbox");
            _foldersIconsImageList.Images.Add(icon, Color.Fuchsia);
            _inboxIconIndex = _foldersIconsImageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(typeof (ERoomExporter), "Project");
            _foldersIconsImageList.Images.Add(icon, Color.Fuchsia);
            _projectIconIndex = _foldersIconsImageList.Images.Count - 1;

            icon = EmbeddedResourcesManager.GetBitmap(typeof (ERoomExporter), "Poll");
            _foldersIconsImageList.Images.Add(icon, Color.Fuchsia);
            _pollIconIndex = _foldersIconsImageList.Images.Count - 1;
        }

        #endregion

        #region Type property

        public string TypePropertyName
        {
            get
            {
                return "itemType";
            }
        }

        #endregion

        /// <summary>
        /// Does the needed inits.
        /// </summary>
        /// <returns>True</returns>
        public bool Init()
        {
            return true;
        }


        /// <summary>
        /// Closes the connection to the data store.
        /// </summary>
        /// <remarks>
        /// This methods should not return before the connection is complete.
        /// </remarks>
        public void Close()
        {
            // Close is guaranteed to run once at the end of the session, but it can also be
            // reached from the failure path of Connect. After the first full pass, later calls
            // skip the release work and only try to unload the native libraries. Releasing the
            // same API objects twice can hang, so that work must stay behind this flag.
            if (_isClosed) // call this method only once to avoid freezes
            {
                FreeEroomHandles();
                return;
            }
            // A nonzero progress value means an export is still running. It is told to stop before
            // the API objects it may be using are released below.
            if (_psi.Progress != 0)
            {
                _psi.SignalStop();
            }

            // This should free all objects
            try
            {
                // Each cache of API objects is released in its own try block. A failure while
                // releasing one cache then leaves the others to be released. Each dictionary is
                // cleared after its objects are released, so no released object stays reachable
                // through it.
                foreach (object o in _folderToContainer.Values)
                {
                    NAR(o);
                }
                _folderToContainer.Clear();
            } catch
            {
            }

            try
            {
                foreach (object o in _itemToERoomItem.Values)
                {
                    NAR(o);
                }
                _itemToERoomItem.Clear();
            } catch
            {
            }

            try
            {
                foreach (IERUFacility o in _folderToFacility.Values)
                {
                    NAR(o);
                }
                _folderToFacility.Clear();
            } catch
            {
            }

            try
            {
                foreach (object o in _itemAttachmentIdToEruAttachmentItem.Values)
                {
                    NAR(o);
                }
                _itemAttachmentIdToEruAttachmentItem.Clear();
            } catch
            {
            }

            _dbPropertySets.Clear();
            _pollsPropertySets.Clear();
            _projectPlanPropertySets.Clear();
            _roomCommunities.Clear();
            // FoldersHref is static and shared by every instance. Clearing it here also empties it
            // for any other exporter instance in the same process.
            FoldersHref.Clear();
            _dbViews.Clear();
            _allUsersGroup = null;

            // The cache is disposed and set to null, so a later pass through Close does not
            // dispose it again.
            if (_cache != null)
            {
                _cache.Dispose();
                _cache = null;
            }

            try
            {
                // The manager and application objects are released only if Connect got far enough
                // to create them. The flag is cleared afterwards so they are never released twice.
                if (_eRoomObjectsCreated)
                {
                    CloseeRoomObjects();
                    _eRoomObjectsCreated = false;
                }
            } catch
            {
            }
            finally
            {
                // This is in a finally block, so the instance counts as closed even when releasing
                // the server objects throws. A later Close call then goes straight to freeing the
                // native libraries.
                _isClosed = true;
            }
        }
        #endregion

        /// <summary>
        /// This unloads the eRoom native modules that are still mapped into the process, so their
        /// files and handles are let go. A module that is not loaded has a zero handle and is
        /// skipped. FreeLibrary lowers the module's reference count by one per call, so a module
        /// loaded several times may stay mapped after this.
        /// </summary>
        private void FreeEroomHandles()
        {
            List<String> LibsTocheck = new List<string>();
            LibsTocheck.Add("eRoom.eRoomAPI.dll");
            LibsTocheck.Add("eRoomAPI.dll");
            LibsTocheck.Add("ERSvrStorage.dll");
            LibsTocheck.Add("EREventMsgs.dll");
            foreach (var lib in LibsTocheck)
            {
                // GetModuleHandle does not add a reference. This means the FreeLibrary call below
                // releases a reference taken by an earlier load.
                IntPtr handle = GetModuleHandle(lib);
                if (handle != IntPtr.Zero)
                {
                    try
                    {
                        FreeLibrary(handle);
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}

/*
 * Exports a DM document library into the migration model through the DM COM client libraries.
 * Connect logs in twice (first DOCSObjects, then PCDLogin, whose DST token every later PCDSQL and
 * PCDSearch call uses) and preloads lookup tables. GetRootFolders and GetSubFolders then build the
 * folder tree from BC collections, registry rows and records-management searches, while
 * GetFolderItems turns each document profile into one item per exported version. Property
 * definitions and property sets are built lazily in shared caches as profiles are met, so
 * GetPropertiesSets returns a fuller list after a crawl than before it. ACLs come from trustee
 * collections or security tables, DownloadItem copies a version's file, and Close clears the
 * caches and releases the COM sessions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using DECoreLib;
using DOCSObjects;
using PCDCLIENTLib;
using Talnelio.Common.EcmDM5Exporter.Records;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Config.CustomFilter;
using Talnelio.Common.EcmExporterWizard;
using Talnelio.Common.ExecutionReport;
using File = System.IO.File;
using Group = Talnelio.Common.EcmExporter.Group;
using Permission = Talnelio.Common.EcmExporter.Permission;
using User = Talnelio.Common.EcmExporter.User;

namespace Talnelio.Common.EcmDM5Exporter
{
    /// <summary>
    /// Worker loops poll _psi and call WaitOne from the PauseAndResume base while a pause is
    /// signalled, and SetMRE hands the host's reset event to that base. Stop, Pause and Resume
    /// change the flags under a lock on _psi.
    /// </summary>
    public class DM5Exporter : PauseAndResume, IEcmXmlStoreExporter
    {
        /// <summary>
        /// Collects warnings and errors from every method. The same instance is returned by the
        /// ExecutionReport property and by Stop.
        /// </summary>
        private readonly IExecutionReport _executionReport = new EcmExecutionReport();
        /// <summary>
        /// Shared stop and pause flags. Long loops test StopSignaled to end early with partial
        /// results, and test PausedSignaled to block in WaitOne until Resume is called.
        /// </summary>
        private readonly ProgressStatusIndicator _psi = new ProgressStatusIndicator();
        /// <summary>
        /// Guards the look-up-then-add on _dm5PropertySets in GetPropertySetForProfile, so two
        /// callers meeting a new form cannot both build a set for it.
        /// </summary>
        private readonly object _dm5PropertySetsLock = new object();
        private const string LogName = "DM5 Exporter";
        /// <summary>
        /// Bit mask tested against BCProperty.Flags when GetSubFolders creates a property for a
        /// project folder field.
        /// </summary>
        private const int RequiredPropertyFlag = 8;
        /// <summary>
        /// Vendor code compared with PCDSQL.GetDBVendor in GetDMLibraryItems. It chooses between
        /// the NVL query with link filtering done in code and the ISNULL query that joins the
        /// registry table.
        /// </summary>
        private const int OracleDbVendor = 5;
        /// <summary>
        /// Set by IsAnalyzableFolder and read by IsFolderAnalyzable. It stays false until
        /// IsAnalyzableFolder has run once.
        /// </summary>
        private bool _analyzerShowHideStatus;
        /// <summary>
        /// Login token passed to SetDST on every PCDSQL and PCDSearch object. Connect overwrites
        /// the DOCSObjects token with the PCDLogin token before any query runs.
        /// </summary>
        private string _dmDst;
        /// <summary>
        /// Column SQL names that GetPropertySetForProfile does not turn into new properties. The
        /// check is an exact, case-sensitive match, and it is reached only for columns missing from
        /// _dm5Properties. Names such as STATUS that Connect maps in advance are therefore still
        /// exported.
        /// </summary>
        private static readonly string[] SkipPropertiesSqlName =
            {
                "DOCUMENTTYPE.STORAGE_TYPE;DOCSADM.DOCUMENTTYPES.SYSTEM_ID",
                "DOCUMENTTYPE.RETENTION_DAYS;DOCSADM.DOCUMENTTYPES.SYSTEM_ID",
                "DOCUMENTTYPE.FULL_TEXT;DOCSADM.DOCUMENTTYPES.SYSTEM_ID",
                "STATUS",
                "LAST_EDIT_DATE",
                "LAST_EDIT_TIME",
                "APPLICATION.APPLICATION;DOCSADM.APPS.SYSTEM_ID",
                "PD_FILE_PART.PD_POPEN_DATE;DOCSADM.PD_FILE_PART.SYSTEM_ID",
                "DEFAULT_RIGHTS",
                "THREAD_NUM",
                "MSG_ITEM",
                "AUTHOR.USER_ID;DOCSADM.PEOPLE.SYSTEM_ID",
                "LAST_EDITED_BY.FULL_NAME;DOCSADM.PEOPLE.SYSTEM_ID",
                "TYPIST.FULL_NAME;DOCSADM.PEOPLE.SYSTEM_ID"
            };

        /// <summary>
        /// Static, yet reassigned by every constructor. GetSubFolders uses it to keep profile
        /// values from overwriting the basic folder values it reads straight from the profile
        /// table.
        /// </summary>
        private static List<Property> BasicFolderProperties;

        /// <summary>
        /// Security entities keyed by user id or group id. It starts with the Everyone group and
        /// grows as ACLs and document versions are read, and GetEntityDetails answers only from it.
        /// </summary>
        private readonly Dictionary<string, SecurityEntity> _dm5SecurityEntities = new Dictionary<string, SecurityEntity>();
        /// <summary>
        /// Maps BC content property ids, collected from project folders in GetSubFolders, to
        /// migration properties. GetPropertyByName matches profile column names against these keys.
        /// </summary>
        private readonly Dictionary<string, Property> _propertiesIdToProperty = new Dictionary<string, Property>();
        /// <summary>
        /// Every folder Href handed out in this session, used to give repeated BC ids unique Hrefs.
        /// Connect replaces it with an empty map.
        /// </summary>
        private Dictionary<string, bool> _usedFolderHrefs = new Dictionary<string, bool>();
        /// <summary>
        /// Shared query object. Each SQL helper replaces it with a fresh PCDSQL before executing,
        /// so it holds the result rows of whichever helper ran last. A loop must therefore read its
        /// rows before calling another helper that queries.
        /// </summary>
        private PCDSQL _colTypeSql;
        private bool _isConnected;
        private string _connectionError;
        /// <summary>
        /// Read once from the DumpItemInfo app setting. When true, GetItems and GetPropertySet log
        /// their progress and GetFolderItems dumps the details of items that fail.
        /// </summary>
        private readonly bool _dumpItemInfo;
        /// <summary>
        /// Holds the library name, credentials, time zone, security, version and duplicate options.
        /// It must be set through CustomOptions or CustomOptionsData before Connect.
        /// </summary>
        private CustomOptions _customOptions;
        /// <summary>
        /// BC session used to enumerate collections and to resolve objects by id. Its SID is passed
        /// to every BuildFromBCObject call.
        /// </summary>
        private IBCSession _coreSession;
        /// <summary>
        /// DOCSObjects application session. After login it supplies the current library user name,
        /// which is used for the mismatch check and for the DM Library folders.
        /// </summary>
        private IApplication2 _applicationSession;
        /// <summary>
        /// Maps a column SQL name to a migration property. Connect seeds it and
        /// GetPropertySetForProfile adds each new column it can describe. Readers lock the
        /// dictionary itself, because additions can happen while another profile is being read.
        /// </summary>
        private Dictionary<string, Property> _dm5Properties;
        /// <summary>
        /// Property sets keyed by form name, by folder profile name or by NullProfile. Connect
        /// creates it and Close sets it to null.
        /// </summary>
        private Dictionary<string, PropertySet> _dm5PropertySets;
        /// <summary>
        /// Display titles for columns whose properties are built from DOCSCOLUMN, looked up by
        /// column name in GetUserFriendlyName.
        /// </summary>
        private Dictionary<string, string> _dm5DisplayName;
        /// <summary>
        /// Records-management lookup tables from id to name or code. They are loaded at Connect by
        /// GetTwoColValues and used by GetFilePartsFolders to resolve a file part's link ids.
        /// </summary>
        private Dictionary<int, string> _sectionIdName;
        private Dictionary<int, string> _authorityIdName;
        private Dictionary<int, string> _actionIdName;
        private Dictionary<int, string> _scheduleIdName;
        private Dictionary<int, string> _rolloversIdName;
        /// <summary>
        /// Maps a column SQL name to a map from stored value to display title, filled by
        /// GetOptionsValueFromObjectItems. When a column has an entry, GetItems and GetPropertySet
        /// export the title instead of the raw value.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> _rootformatDictionary = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Doc numbers already turned into items in this crawl. GetFolderItems skips these only
        /// when ExportDuplicateItemsOneTime is set, and both GetRootFolders and Close clear it.
        /// </summary>
        private Dictionary<int, bool> _alreadyCrawlDocuments;
        /// <summary>
        /// Built-in group that receives full rights when a trustee collection is null.
        /// </summary>
        private Group _everyoneGroup;
        /// <summary>
        /// Closes matching DM dialog windows while connected. It is created in Connect and stopped
        /// in Close.
        /// </summary>
        private PopupBlocker _popupBlocker;
        /// <summary>
        /// System id of the FOLDER application, which both GetDMLibraryItems queries exclude.
        /// </summary>
        private int _folderAppId;
        /// <summary>
        /// Maps a people system id to a user id. GetUserFromSystemId fills it, so repeated author,
        /// typist and editor lookups skip the query.
        /// </summary>
        private Dictionary<int, string> _userIdCache = new Dictionary<int, string>();
        public Dictionary<string, List<string>> SkippedGroupsWithTheirSubGroupCount { get; set; }
        public Dictionary<string, int> GroupWithMaximumUsers { get; set; }

        /// <summary>
        /// Sets up logging and the static DM5 tables. No COM object is created here; that happens
        /// in Connect.
        /// </summary>
        public DM5Exporter()
        {
            Log.SetSeparateLogFile(LogName, LogName);
            Log.WriteLine(LogName, "Initialize DM5 Exporter");

            // A missing or unreadable DumpItemInfo setting leaves item dumping off.
            if (!bool.TryParse(ConfigurationManager.AppSettings["DumpItemInfo"], out _dumpItemInfo))
            {
                _dumpItemInfo = false;
            }

            // The static property, property set, permission, role and image tables are initialized
            // again on each construction. This happens before BasicFolderProperties is filled from
            // DM5Properties below.
            DM5Properties.InitializeProperties();
            DM5PropertySets.InitializePropertySets();
            DM5Permissions.InitializePermissions();
            DM5Roles.InitializeRoles();
            DM5ImageList.InitializeImageList();

            // Values in this list are set on project folders from direct profile table queries, so
            // GetSubFolders skips them when copying the profile's own values.
            BasicFolderProperties = new List<Property>
                                        {
                                            DM5Properties.CreatedProperty,
                                            DM5Properties.CreatedByProperty,
                                            DM5Properties.ModifiedProperty,
                                            DM5Properties.ModifiedByProperty,
                                            DM5Properties.Author,
                                            DM5Properties.Typist,
                                            DM5Properties.DocNumberProperty
                                        };
        }

        /// <summary>
        /// Identifier and capability flags reported to the host. Of the flags in this group, full
        /// export, supplied filters, custom options and unique version comments return true.
        /// </summary>
        public string Name
        {
            get { return "HummingbirdDM"; }
        }

        public string Version
        {
            get { return "1.0"; }
        }

        public bool RequiresAuthentication
        {
            get { return false; }
        }

        public bool RequiresOpenAuthentication
        {
            get { return false; }
        }

        public bool RequiresStaThreadModelExport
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
            get { return false; }
        }

        public bool SupportsCustomOptions
        {
            get { return true; }
        }

        public string TypePropertyName
        {
            get { return "documentType"; }
        }

        public bool HasUniqueVersionComments
        {
            get { return true; }
        }


        /// <summary>
        /// Returns true without consulting the session. IsConnected reflects the outcome of
        /// Connect.
        /// </summary>
        public bool IsDBConnected
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Result of the last IsAnalyzableFolder call. It is false until that method has run.
        /// </summary>
        public bool IsFolderAnalyzable
        {
            get
            {
                return _analyzerShowHideStatus;
            }
        }

        public bool IsConnected
        {
            get { return _isConnected; }
        }

        /// <summary>
        /// Makes no new connection attempt. It reports whether the last Connect succeeded and, if
        /// not, returns the message Connect stored in _connectionError.
        /// </summary>
        public bool TestConnection(out string errorMessage)
        {
            errorMessage = string.Empty;
            if (_isConnected)
            {
                return true;
            }
            errorMessage = _connectionError;
            return false;
        }

        /// <summary>
        /// Logs in, starts the dialog blocker and loads the lookup data that the export methods
        /// rely on. The parameters are not read: library, credentials and time zone all come from
        /// _customOptions. Returns false on any failure and keeps the reason for TestConnection.
        /// </summary>
        public bool Connect(string connection, string username, string password, bool runAsCommandLine)
        {
            // Without options there is nothing to log in with, so the call fails before any COM
            // object is created.
            if (_customOptions == null)
            {
                Log.WriteLine(LogLevel.Info, LogName, "No custom options were specified");
                _executionReport.AddEntry(ExecutionReportEntryType.Error, "No custom options were specified");
                return false;
            }

            try
            {
                // A failure to create either COM object lands in the general catch below, where
                // the COM error checks choose the server-only message.
                _coreSession = new BCSessionClass();
                _applicationSession = (IApplication2)new ApplicationClass();

                Log.WriteLine(LogLevel.Info, this, "Started connecting to DM5.");
                // First login by DOCSObjects and get DST, then login by PCDLogin and take its DST
                _applicationSession.Login(_customOptions.LibraryName, _customOptions.Username, _customOptions.Password, "");
                // The error state of the DOCSObjects login is read first. If it is non-zero, the
                // PCDLogin step is skipped and this error is thrown below.
                int errCode = _applicationSession.ErrCode;
                string errText = _applicationSession.ErrText;
                // On success this token is replaced by the PCDLogin token below. On failure the
                // connection is abandoned, so this first token never reaches a query.
                _dmDst = _applicationSession.DST;

                if (errCode == 0)
                {
                    IPCDLogin oLogin = new PCDLoginClass();
                    oLogin.AddLogin(0, _customOptions.LibraryName, _customOptions.Username, _customOptions.Password);
                    oLogin.Execute();
                    // From here on every PCDSQL and PCDSearch call uses this DST, so the PCDLogin
                    // token replaces the one from the DOCSObjects login.
                    _dmDst = oLogin.GetDST();
                    // The PCDLogin result replaces the first error, so the throw below reports
                    // whichever login step ran last.
                    errCode = oLogin.ErrNumber;
                    errText = oLogin.ErrDescription;
                }
                //Note: do not comment or remove this code 
                //Even if above two logins pass still might fail, login by WinCOM can return success.
                //so check _applicationSession.CurrentLibrary.UserName.ToLower() != _customOptions.Username.ToLower() condition
                if (errCode != 0)
                {
                    Log.WriteLine(LogLevel.Debug, LogName , "Failed to login. Error Code: {0}. Error Text: {1}", errCode, errText);
                    // Thrown errors are caught below and turned into _connectionError. The message
                    // text itself is only logged.
                    throw new Exception(errText);
                }

                //check is new login username matched with previous login
                if (_applicationSession.CurrentLibrary.UserName.ToLower() != _customOptions.Username.ToLower())
                {
                    string error = "Failed to login";
                    Log.WriteLine(LogLevel.Debug, LogName, error);
                    // A separate exception type lets the catch below give a message about matching
                    // user names instead of the credential message.
                    throw new LoginMismatchException(error);
                }

                // The keys are Win32 window class names, and each list holds the titles to match
                // under that class. The dictionary ignores case when it compares class names.
                var titlesToKill = new Dictionary<string, List<string>>(StringComparer.InvariantCultureIgnoreCase)
                {
                    //parent form DOCSSearch.  This window contains "Filters" and the "Advanced" options.
                    {"#32760", new List<string>{"Hummingbird DM", "eDOCS DM"} },
                    //secondary window, from clicking Advanced in the #32768 window.  Just close it.
                    {"#32768", new List<string>{"Hummingbird DM", "eDOCS DM"} },
                    //for the name changes
                    {"#32769", new List<string>{"Hummingbird DM", "eDOCS DM"} },
                    //failed login attempts, pops up even for successful login. May not be just for login.
                    //has two buttons: "Retry" and "Cancel Request".  Clicking Cancel Request closes the window and throws an exception to the app
                    {"#32770", new List<string>{"Hummingbird DM", "Cancel Request", "eDOCS DM"} }
                };
                // The blocker runs for the whole connected session and is stopped only in Close,
                // so DM dialogs shown during a crawl cannot block the export.
                _popupBlocker = new PopupBlocker(titlesToKill);
                // Started only after both logins and the user check pass, so a failed Connect
                // leaves no blocker running.
                _popupBlocker.Start();
                Log.WriteLine(LogLevel.Info, LogName, "Connected to DM5 Library {0}", _customOptions.LibraryName);
                // Set last inside the try, so any exception above leaves the exporter
                // disconnected.
                _isConnected = true;
            }
            catch (LoginMismatchException logMismatch)
            {
                // This path logs the mismatch but adds no report entry, unlike the general failure
                // path below.
                _connectionError = string.Format("Failed to login. Please enter same username as Login on the DM Extension");
                Log.WriteLine(LogLevel.Info, LogName, "Failed connecting to DM5.", logMismatch);
            }
            catch (Exception generalException)
            {                
                // The two checks match a COM failure on class creation: the message text or the
                // COM error code of the exception. Either one means the DM client objects cannot
                // be created on this machine, so a server-only message is shown instead of the
                // credential message.
                if (string.Compare(generalException.Message, "800401fb") == 0 || generalException is ExternalException && ((ExternalException)generalException).ErrorCode == -2147221164)
                {
                    _connectionError =
                        "HummingBird DM Exporter can only be run on a HummingBird DM Server.";
                    Log.WriteLine(LogLevel.Info, LogName, "Failed connecting to DM5: '{0}'", _connectionError, generalException);
                }
                else
                {
                    _connectionError = string.Format("Failed to login. Please check the username and password");
                    Log.WriteLine(LogLevel.Info, LogName, "Failed connecting to DM5", generalException);
                }

                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed connecting to DM5: " + _connectionError);
                _isConnected = false;
            }

            // The setup below runs only after a successful login. On failure the caches keep
            // whatever they held before.
            if (_isConnected)
            {
                // This must be set before any date is read, because every date below goes through
                // TimeZoneConverter.ConvertToUtc.
                TimeZoneConverter.SelectedStandardTimeZone = _customOptions.ServerStandardTimeZone;

                // InitApplicationProperty reads the APPS table, so it needs the DST set above and
                // must run after a successful login.
                InitApplicationProperty();

                // A fresh set cache for each connection, so sets built under an earlier connection
                // are not reused.
                _dm5PropertySets = new Dictionary<string, PropertySet>();

                // The keys are column SQL names from profile.Columns. Only columns found here are
                // exported, and GetPropertySetForProfile adds more entries to this map as it meets
                // new forms.
                _dm5Properties = new Dictionary<string, Property>
                                     {
                                         {
                                             "CREATION_DATE",
                                             DM5Properties.CreatedProperty
                                             },
                                         {
                                             "STATUS",
                                             DM5Properties.StatusProperty
                                             },
                                         {
                                             "DOCUMENTTYPE.STORAGE_TYPE;DOCSADM.DOCUMENTTYPES.SYSTEM_ID",
                                             DM5Properties.StorageTypeProperty
                                             },
                                         {
                                             "STORAGETYPE",
                                             DM5Properties.StorageTypeProperty
                                             },
                                         {
                                             "DOCUMENTTYPE.TYPE_ID;DOCSADM.DOCUMENTTYPES.SYSTEM_ID",
                                             DM5Properties.DocumentTypeProperty
                                             },
                                         {
                                             "ABSTRACT",
                                             DM5Properties.DescriptionProperty
                                             },
                                         {
                                             "APPLICATION.APPLICATION;DOCSADM.APPS.SYSTEM_ID",
                                             DM5Properties.ApplicationProperty
                                             },
                                         {
                                             DM5Properties.DocNumberProperty.Id,
                                             DM5Properties.DocNumberProperty
                                             }
                                     };

                // These map column names to display titles for properties created from DOCSCOLUMN.
                // Any name not listed keeps its column name as the title.
                _dm5DisplayName = new Dictionary<string, string>
                                      {
                                          {
                                              "PD_ADDRESSEE",
                                              "Addressee"
                                              },
                                          {
                                              "PD_LOCATION_CODE",
                                              " Location Code"
                                              },
                                          {
                                              "PD_FILE_NAME",
                                              "File"
                                              },
                                          {
                                              "PD_SUSPEND",
                                              "Frozen"
                                              },
                                          {
                                              "PD_VITAL",
                                              "Vital Record"
                                              },
                                          {
                                              "PD_TITLE",
                                              "Category"
                                              },
                                          {
                                              "PD_ORIGINATOR",
                                              "Originator"
                                              },
                                          {
                                              "AUTHOR_ID",
                                              "Author"
                                              },
                                          {
                                              "PD_VREVIEW_DATE",
                                              "Review Date"
                                              },
                                          {
                                              "PD_FILEPT_NO",
                                              "Code"
                                              },
                                          {
                                              "DOCNAME",
                                              "Subject"
                                              },
                                          {
                                              "PD_FILE_DATE",
                                              "Date Filed"
                                              },
                                          {
                                              "LAST_ACCESS_DATE",
                                              "Last Access Date"
                                              },
                                          {
                                              "READONLY_DATE",
                                              "Read Only Date"
                                              },
                                          {
                                              "Document Type",
                                              "Type"
                                              },
                                          {
                                              "PD_BARCODE",
                                              "Barcode"
                                              },
                                          {
                                              "PD_ACTIVE_STATUS",
                                              "Open Status"
                                              },
                                          {
                                              "Doc#",
                                              "Document#"
                                              },
                                          {
                                              "PD_ORGANIZATION",
                                              "Originating Org"
                                              },

                                          {
                                              "PD_PCLOSE_DATE",
                                              "Close Date"
                                              }
                                      };



                // Trustee collections that come back null are mapped to full rights for this
                // group, so it has to be registered before any ACL is read.
                _everyoneGroup = new Group("everyoneBuiltInGroup", "Everyone", "Everyone");
                _dm5SecurityEntities[_everyoneGroup.Id] = _everyoneGroup;
                // The crawl and href maps start empty for the new session. GetRootFolders clears
                // only the crawl map.
                _alreadyCrawlDocuments = new Dictionary<int, bool>();
                _usedFolderHrefs = new Dictionary<string, bool>();

                // Each lookup table runs one query against the library. All of them finish before
                // Connect returns, so they are ready before any file part folder needs them.
                InitActionIdAndName();
                InitAuthorityIdAndName();
                InitScheduleIdAndName();
                InitRolloversIdAndName();
                InitSectionIdAndName();
                // This system id is excluded from the DM Library queries, so documents whose
                // application is FOLDER are not listed as loose documents.
                _folderAppId = GetApplicationTypeID("FOLDER");
            }

            return _isConnected;
        }

        /// <summary>
        /// Returns true without doing any work. Setup happens in Connect.
        /// </summary>
        public bool Init()
        {
            return true;
        }

        /// <summary>
        /// Clears every cache and logs off. A later Connect builds the dictionaries again, except
        /// _dm5PropertySets and _dm5Properties, which are set to null here and only created again
        /// inside Connect.
        /// </summary>
        public void Close()
        {
            if (_dm5Properties != null)
            {
                // Locks the same object that GetItems and GetPropertySetForProfile lock, so a
                // reader holding the lock finishes before the map is cleared.
                lock (_dm5Properties)
                {
                    _dm5Properties.Clear();
                    _dm5Properties = null;
                }
            }

            if (_dm5PropertySets != null)
            {
                _dm5PropertySets.Clear();
                _dm5PropertySets = null;
            }

            if (_dm5SecurityEntities != null)
            {
                _dm5SecurityEntities.Clear();
            }

            if (_alreadyCrawlDocuments != null)
            {
                _alreadyCrawlDocuments.Clear();
            }

            if (_propertiesIdToProperty != null)
            {
                _propertiesIdToProperty.Clear();
            }

            // Stopping the blocker here ends the window closing that Connect started.
            if (_popupBlocker != null)
            {
                _popupBlocker.Stop();
                _popupBlocker = null;
            }
            if (_rolloversIdName != null)
            {
                _rolloversIdName.Clear();
            }
            if (_actionIdName != null)
            {
                _actionIdName.Clear();
            }
            if (_authorityIdName != null)
            {
                _authorityIdName.Clear();
            }
            if (_sectionIdName != null)
            {
                _sectionIdName.Clear();
            }
            if (_scheduleIdName != null)
            {
                _scheduleIdName.Clear();
            }

            if (_userIdCache != null)
            {
                _userIdCache.Clear();
            }

            try
            {
                // Only IBCSession2 exposes Logoff. Any failure is ignored so that the COM objects
                // below are still released.
                if (_coreSession is IBCSession2)
                {
                    ((IBCSession2)_coreSession).Logoff();
                }
            }
            catch
            {
            }

            // The sessions are released after logoff, so a later Connect creates new COM objects.
            NAR(_coreSession); //BCSession should be released
            _coreSession = null;

            NAR(_applicationSession); //ApplicationSession should be released
            _applicationSession = null;
        }

        /// <summary>
        /// Clearing the crawl set lets a new crawl export documents again even though they were
        /// seen in an earlier run.
        /// </summary>
        public Folder[] GetRootFolders()
        {
            if (_alreadyCrawlDocuments != null)
            {
                _alreadyCrawlDocuments.Clear();
            }

            // Root folders are returned in the order Personal Workspaces, Workspaces, Library.
            // Each one is included only when its step succeeds.
            List<Folder> folders = new List<Folder>();

            //enumerate root BC-ids

            try
            {
                // This enumeration only feeds the log. A failure here does not stop the root
                // folders below.
                StringBuilder log = new StringBuilder("Enumerating RootClasses:\r\n");
                foreach (string id in EnumRootFolderBCID())
                {
                    log.AppendLine(id);
                }

                Log.WriteLine(LogLevel.Info, LogName, log.ToString());
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogLevel.Info, LogName, "Failed enumerating RootClasses", exc);
            }

            try
            {
                // Personal Workspaces is a virtual root with no BC object behind it, so its Href
                // is its name. GetSubFolders recognises it by that name.
                Folder pw = new Folder(null, "Personal Workspaces", "Personal Workspaces", DM5PropertySets.FolderPropertySet);

                // Icon values are indexes into DM5ImageList. GetImageListIconIndex returns this
                // stored value for folders.
                SetItemPropertyValue(pw, DM5Properties.IconProperty, 1);
                SetItemPropertyValue(pw, DM5Properties.TypeProperty, "Personal Workspaces");
                folders.Add(pw);
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogLevel.Info, LogName, "Failed reading Personal Workspaces", exc);
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading Personal Workspaces. Error source: {0} Descriptions: {1}", exc.Source, exc.Message);
            }

            try
            {
                string id = string.Empty;
                // An empty id means the class was not found. In that case the other root class
                // name is tried before the folder is left out.
                id = GetRootFolderBCID("DOCSOPEN.Workspaces");
                if (string.IsNullOrEmpty(id))
                {
                    id = GetRootFolderBCID("DOCSOPEN.MyWorkspaces");//some DM5 installations use DOCSOPEN.MyWorkspaces instead of DOCSOPEN.Workspaces
                }

                if (!string.IsNullOrEmpty(id))
                {
                    // The BC object id becomes the Href, which GetSubFolders, GetFolderItems and
                    // GetFolderACL pass back to ObjectByID.
                    Folder ws = new Folder(null, "Workspaces", id, DM5PropertySets.FolderPropertySet);

                    SetItemPropertyValue(ws, DM5Properties.IconProperty, 1);
                    SetItemPropertyValue(ws, DM5Properties.TypeProperty, "Workspaces");
                    folders.Add(ws);
                }
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogLevel.Info, LogName, "Failed reading root Workspaces", exc);
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading root Workspaces. Error source: {0} Descriptions: {1}", exc.Source, exc.Message);
            }

            try
            {
                string id = GetRootFolderBCID("DOCSOPEN.Library");
                if (!string.IsNullOrEmpty(id))
                {
                    // GetSubFolders recognises this folder by the name Library and adds the
                    // records-management file plan under it when one is found.
                    Folder ws = new Folder(null, "Library", id, DM5PropertySets.FolderPropertySet);

                    SetItemPropertyValue(ws, DM5Properties.IconProperty, 3);
                    SetItemPropertyValue(ws, DM5Properties.TypeProperty, "Library");
                    folders.Add(ws);
                }
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogLevel.Info, LogName, "Failed reading root Library", exc);
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading root Library. Error source: {0} Descriptions: {1}", exc.Source, exc.Message);
            }


            return folders.ToArray();
        }

        /// <summary>
        /// For example PD_VITAL gives Vital Record. A name not in _dm5DisplayName, such as
        /// MY_FIELD, is returned unchanged.
        /// </summary>
        private string GetUserFriendlyName(string PropName)
        {
            string value;
            return _dm5DisplayName.TryGetValue(PropName, out value) ? value : PropName;
        }

        /// <summary>
        /// find root folder of specified class
        /// </summary>
        /// <param name="rootClass">root class; e.g. 'DOCSOPEN.Workspaces', 'DOCSOPEN.Library'</param>
        /// <returns></returns>
        private string GetRootFolderBCID(string rootClass)
        {
            IBCEnumObjects children = null;

            try
            {
                children = EnumContentsObjects(null);

                IBCObject child;  // BC object and corresponding DM3 object (if applicable) of child
                // Next fetches one child at a time and gives null after the last one, which ends
                // the loop.
                children.Next(1, out child);

                while (child != null)
                {
                    if (_psi.StopSignaled)
                    {
                        break;
                    }

                    //convert child to DM3 object
                    DM5Object childDM3Object = DM5Object.BuildFromBCObject(_coreSession.SID, child);

                    //release child
                    NAR(child);
                    child = null;

                    // The child COM object has already been released at this point. Only the
                    // managed DM5Object copy is used after the release.
                    if (childDM3Object.Class == rootClass)
                    {
                        // Returning from inside the try still runs the finally block, so the
                        // enumerator is released on the found path too.
                        return childDM3Object.ID;
                    }

                    children.Next(1, out child);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                //release corresponding objects
                NAR(children);
                children = null;
            }

            Log.WriteLine(LogLevel.Info, LogName, "Root class '{0}' was not found", rootClass);

            return string.Empty;
        }

        /// <summary>
        /// Lists the distinct root classes, but only for the log. Child objects are not released
        /// inside this loop.
        /// </summary>
        private IEnumerable<string> EnumRootFolderBCID()
        {
            List<string> classes = new List<string>();

            IBCEnumObjects children = null;
            try
            {
                // A null argument enumerates the session's home collection, the same source
                // GetRootFolderBCID scans.
                children = EnumContentsObjects(null);

                IBCObject child;
                children.Next(1, out child);

                while (child != null)
                {
                    if (_psi.StopSignaled)
                    {
                        break;
                    }

                    // The class is read from the UIContext property group. A repeated class is
                    // listed only once.
                    string currentClass = child.GetProperty(_coreSession.SID, "UIContext", "Class") as string;
                    if (!classes.Contains(currentClass))
                    {
                        classes.Add(currentClass);
                    }

                    children.Next(1, out child);
                }
            }
            finally
            {
                //release corresponding objects
                NAR(children);
                children = null;
            }

            // Exceptions are not caught here; they reach GetRootFolders, which logs them.
            return classes;
        }

        /// <summary>
        /// Creates user with the specified login name, if such user was not already created.
        /// </summary>
        private void CreateDummyUserIfNeeded(string userName)
        {
            //create dummy user
            if (_dm5SecurityEntities.ContainsKey(userName))
            {
                return;
            }

            // The full name comes from the people table. An unknown login still gets an entry,
            // with an empty full name.
            string userFullName = GetUserFullName(userName);
            _dm5SecurityEntities.Add(userName, new User(userName, userFullName, userFullName, ""));
        }

        #region IEcmXmlStoreExporter Members

        public void GetFolder(Folder folder)
        {
            
        }

        /// <summary>
        /// Lite export is not supported, so the lite call returns the full result.
        /// </summary>
        public Folder[] GetSubFoldersLite(Folder parent)
        {
            return GetSubFolders(parent);
        }

        /// <summary>
        /// Cached child folders are returned first, so a folder that has already been expanded is
        /// not read from DM again.
        /// </summary>
        public Folder[] GetSubFolders(Folder parent)
        {
            Log.WriteLine(LogLevel.Verbose, LogName, "Retrieving sub folders of folder '{0}' Href: {1}",
                          parent.Name, parent.Href);

            if (parent.HasChildFolders)
            {
                return parent.ChildFolders.ToArray();
            }

            List<Folder> subFolders = new List<Folder>();
            IBCObject parentFolder = null;
            IBCEnumObjects children = null;
            IBCObject child = null;
            try
            {
                // Folders are routed by type. DM5Folder children come from BC enumeration and
                // RMFolder children from records-management searches. The remaining root and
                // virtual folders are routed by name, type property or Href.
                if (parent is DM5Folder)
                {
                    if (parent is DMLibraryFolder)
                    {
                        // DM Library folder has no child folders
                        return subFolders.ToArray();
                    }
                    // DM5Folder hrefs may carry a "|n" suffix to keep them unique, so the object
                    // is looked up by its real ID instead.
                    parentFolder = _coreSession.ObjectByID(((DM5Folder)parent).ID);
                }
                else if (parent is RMFolder)
                {
                    // RM folders form a fixed hierarchy: FilePlan holds Terms, a Term holds Terms
                    // and Boxes, and a Box holds FileParts. Any other RM type has no child
                    // folders.
                    string rmType = parent.GetPropertyValue(DM5Properties.TypeProperty).ToString();
                    switch (rmType)
                    {
                        case "FilePlan":
                            {
                                // A file plan's children are the terms found under its own Href.
                                return GetTermFolders(parent);
                            }
                        case "Term":
                            {
                                // Sub-terms come first in the result, followed by the boxes of
                                // this term.
                                List<Folder> folders = new List<Folder>();
                                Folder[] termFolders = GetTermFolders(parent);
                                IEnumerable<Folder> boxFolders = GetBoxFolders(parent);
                                folders.AddRange(termFolders);
                                folders.AddRange(boxFolders);
                                return folders.ToArray();
                            }
                        case "Box":
                            {
                                // Boxes hold only file parts. GetFilePartsFolders yields them
                                // lazily, so the search actually runs when AddRange enumerates it
                                // here.
                                List<Folder> folders = new List<Folder>();
                                IEnumerable<Folder> fileParts = GetFilePartsFolders(parent);
                                folders.AddRange(fileParts);
                                return folders.ToArray();
                            }
                        default:
                            // Other RM types, such as FilePart, hold documents but have no child
                            // folders.
                            return subFolders.ToArray();                            
                    }                    
                }
                else
                {
                    // Read for root folders and per-user workspace folders, to tell them apart
                    // below.
                    object objectType = parent.GetPropertyValue(DM5Properties.TypeProperty);

                    if (string.Compare(parent.Name, "Personal Workspaces", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        // Personal Workspace folders of all users
                        return GetUserLoginWorkSpaces(parent);
                    }
                    // A folder that reaches this point with type Personal Workspaces is one of the
                    // per-user folders. Its Href is passed as the user id for the registry query.
                    if (objectType != null && string.Compare(objectType.ToString(), "Personal Workspaces", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return GetPersonalWorkspaces(parent, parent.Href);
                    }
                    // Only the Library root looks for a file plan. The folder's BC children are
                    // still read after it, so the plan comes first in the list.
                    if (string.Compare(parent.Name, "Library", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        try
                        {
                            // Check if RM component is available
                            Folder filePlanFolder = GetFilePlan(parent);
                            if (filePlanFolder != null)
                            {
                                // Adding File Plan folder
                                subFolders.Add(filePlanFolder);
                            }
                            else
                            {
                                Log.WriteLine(LogLevel.Debug, this, "RM component is not found in DM server");
                            }
                        }
                        catch (Exception exc)
                        {
                            Log.WriteLine(LogLevel.Info, LogName, "Failed reading File Plan", exc);
                            _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading File Plan. Error source: {0} Descriptions: {1}", exc.Source, exc.Message);
                        }
                    }
                    // Root folders with no DM5Folder wrapper use their Href as the BC object id.
                    parentFolder = _coreSession.ObjectByID(parent.Href);
                }

                // Both DM5Folder and root folders continue here with their resolved BC object.
                children = EnumContentsObjects(parentFolder);

                children.Next(1, out child);

                while (child != null)
                {
                    // Stopping leaves the loop with the folders found so far, and they are still
                    // returned.
                    if (_psi.StopSignaled)
                    {
                        break;
                    }

                    if (_psi.PausedSignaled)
                    {
                        base.WaitOne();
                    }

                    #region HandleDM3Object

                    {
                        // A managed copy of the child's class, id, name and doc number is taken
                        // before the COM object is released at the end of the pass.
                        DM5Object dm5Object = DM5Object.BuildFromBCObject(_coreSession.SID, child);

                        if (dm5Object.Class == "DOCSOPEN.Profile")
                        {
                            //ignore documents, they are handled in GetFolderItems()
                        }
                        else
                        {
                            DM5Folder subFolder = null;
                            // These container classes become folders without reading a profile.
                            // All of them use the plain folder property set.
                            if (dm5Object.Class == "DOCSOPEN.Workspace"
                                || dm5Object.Class == "DOCSOPEN.Quick Searches"
                                || dm5Object.Class == "DOCSOPEN.Search"
                                || dm5Object.Class == "DOCSOPEN.Public Folders"
                                || dm5Object.Class == "DOCSOPEN.Desktop Folders"
                                || dm5Object.Class == "DOCSOPEN.All Folders"
                                )
                            {
                                // An existing DM5Folder with the same id is reused, which keeps a
                                // repeated crawl of this parent from creating duplicates.
                                subFolder = GetSubfolderByHrefAndId(parent, dm5Object.ID, dm5Object.ID);
                                if (subFolder == null)
                                {
                                    string baseHref = dm5Object.ID;
                                    string href = baseHref;
                                    int counter = 0;

                                    // Hrefs must be unique for the whole session, not only under
                                    // one parent. For example, a second copy of id "X" becomes
                                    // "X|0" and a third becomes "X|1".
                                    while (_usedFolderHrefs.ContainsKey(href))
                                    {
                                        href = baseHref + "|" + counter;
                                        counter++;
                                    }

                                    // GetUnusedName is given the display name and a numbered
                                    // pattern built from it, so two children with the same display
                                    // name end up with distinct names under this parent.
                                    string name = parent.GetUnusedName(dm5Object.DisplayName,
                                                                       dm5Object.DisplayName + " {0}",
                                                                       true);

                                    subFolder = new DM5Folder(parent, name, dm5Object, href, DM5PropertySets.FolderPropertySet);


                                    // Recording the Href here makes the next copy of the same id
                                    // take the next suffix.
                                    _usedFolderHrefs.Add(href, true);
                                }

                                // Type and icon are set even when an existing folder was reused,
                                // so a repeated crawl still labels it.
                                switch (dm5Object.Class)
                                {
                                    case "DOCSOPEN.Workspace":
                                        SetItemPropertyValue(subFolder, DM5Properties.TypeProperty, "Workspace");
                                        SetItemPropertyValue(subFolder, DM5Properties.IconProperty, 2);
                                        break;

                                    case "DOCSOPEN.Quick Searches":
                                        SetItemPropertyValue(subFolder, DM5Properties.TypeProperty, "Quick Searches");
                                        SetItemPropertyValue(subFolder, DM5Properties.IconProperty, 4);
                                        break;

                                    case "DOCSOPEN.Search":
                                        SetItemPropertyValue(subFolder, DM5Properties.TypeProperty, "Search");
                                        SetItemPropertyValue(subFolder, DM5Properties.IconProperty, 5);
                                        break;

                                    case "DOCSOPEN.Public Folders":
                                    case "DOCSOPEN.Desktop Folders":
                                    case "DOCSOPEN.All Folders":
                                        SetItemPropertyValue(subFolder, DM5Properties.TypeProperty, "Public Folders");
                                        SetItemPropertyValue(subFolder, DM5Properties.IconProperty, 6);
                                        break;
                                }
                            }
                            else if (dm5Object.Class == "DOCSOPEN.Project")
                            {
                                Dictionary<Property, object> folderPropertyValues;

                                // The property set is read before the duplicate check, so the
                                // profile is opened even for folders that are then skipped.
                                var propertySet = GetPropertySet(dm5Object.DocNumber, true, out folderPropertyValues, "CUSTOM_FOLDER_PROFILE");

                                subFolder = GetSubfolderByHrefAndId(parent, dm5Object.ID, dm5Object.ID);
                                // Getting the folder instance from sub folder collection with same Id as Href is same in case of DM5Folder
                                // But this name might differ when we have copies of the subfolders under same parent folder

                                if (subFolder != null && _customOptions.ExportDuplicateItemsOneTime)
                                {
                                    NAR(child);
                                    children.Next(1, out child);
                                    continue;
                                }
                                // Without that option a second folder is created for the same id,
                                // and the loop below gives it a suffixed Href.
                                string baseHref = dm5Object.ID;
                                string href = baseHref;
                                int counter = 0;

                                while (_usedFolderHrefs.ContainsKey(href))
                                {
                                    href = baseHref + "|" + counter;
                                    counter++;
                                }
                                string name = parent.GetUnusedName(dm5Object.DisplayName,
                                                                        dm5Object.DisplayName + " {0}",
                                                                        true);

                                subFolder = new DM5Folder(parent, name, dm5Object,
                                                    href,
                                                    propertySet);

                                _usedFolderHrefs.Add(href, true);
 
                                // Icon index 0 marks profiled folders; box folders use the same
                                // index.
                                SetItemPropertyValue(subFolder, DM5Properties.TypeProperty, "Folder");
                                SetItemPropertyValue(subFolder, DM5Properties.IconProperty, 0);

                                // The UIContext property group lists the folder's profile fields.
                                // Here they only define properties; their values come from
                                // folderPropertyValues.
                                var properties = child.EnumContentProperties(_coreSession.SID, "UIContext");
                                if (properties != null)
                                {
                                    foreach (BCProperty property in properties)
                                    {
                                        if (_psi.PausedSignaled)
                                        {
                                            base.WaitOne();
                                        }

                                        // Each property id is mapped only once per session, and
                                        // the first folder to supply an id decides its type and
                                        // required flag.
                                        if (!string.IsNullOrEmpty(property.ID) && !string.IsNullOrEmpty(property.DisplayName) && !_propertiesIdToProperty.ContainsKey(property.ID))
                                        {
                                            Property migrationProperty;

                                            // Well-known ids map to the predefined properties. The
                                            // match ignores case, so status and STATUS give the
                                            // same property.
                                            if (string.Compare(property.ID, "status", StringComparison.InvariantCultureIgnoreCase) == 0)
                                            {
                                                migrationProperty = DM5Properties.StatusProperty;
                                            }
                                            else if (string.Compare(property.ID, "storage", StringComparison.InvariantCultureIgnoreCase) == 0)
                                            {
                                                migrationProperty = DM5Properties.StorageTypeProperty;
                                            }
                                            else if (string.Compare(property.ID, "type_id", StringComparison.InvariantCultureIgnoreCase) == 0)
                                            {
                                                migrationProperty = DM5Properties.DocumentTypeProperty;
                                            }
                                            else if (string.Compare(property.ID, "docnum", StringComparison.InvariantCultureIgnoreCase) == 0 || string.Compare(property.ID, "docnumber", StringComparison.InvariantCultureIgnoreCase) == 0)
                                            {
                                                migrationProperty = DM5Properties.DocNumberProperty;
                                            }
                                            else if (string.Compare(property.ID, "App_ID", StringComparison.InvariantCultureIgnoreCase) == 0)
                                            {
                                                migrationProperty = DM5Properties.ApplicationProperty;
                                            }
                                            else
                                            {
                                                Log.WriteLine(LogLevel.Debug, this, "Generating property for folder '{0}'. DisplayName: {1}, ID: {2}", name, property.DisplayName, property.ID);
                                                // Bit value 8 in the BC property flags marks a
                                                // required field. For example, flags 12 give true
                                                // and flags 4 give false.
                                                bool isRequired = (property.Flags & RequiredPropertyFlag) == RequiredPropertyFlag;
                                                migrationProperty = new Property(property.ID, property.DisplayName,
                                                                                    GetPropType(property.Type), isRequired);
                                            }

                                            // Predefined mappings are recorded as well, so later
                                            // folders skip every id already seen.
                                            _propertiesIdToProperty.Add(property.ID, migrationProperty);
                                        }
                                    }

                                    // The property enumeration is released once all ids are
                                    // recorded.
                                    NAR(properties);
                                    properties = null;
                                }

                                // If reading values fails, the folder keeps the values already set
                                // and only a log line is written.
                                try
                                {
                                    var docNumber = -1;
                                    // A DocNumber of -1 marks a folder object with no doc number.
                                    if (subFolder.DocNumber != -1)
                                    {
                                        docNumber = subFolder.DocNumber;
                                    }
                                    else
                                    {
                                        // When there is no doc number, the number is taken from
                                        // the text after the last backslash of the Href. If that
                                        // text does not parse, docNumber becomes 0.
                                        var lastIndex = subFolder.Href.LastIndexOf("\\") + 1;
                                        var length = subFolder.Href.Length - lastIndex;
                                        int.TryParse(subFolder.Href.Substring(lastIndex, length), out docNumber);
                                    }

                                    SetItemPropertyValue(subFolder, DM5Properties.DocNumberProperty, docNumber);

                                    // The typist is used both as the creator and as the typist.
                                    // Each Get call runs its own query by doc number.
                                    var createdUser = GetCreatedUser(docNumber);
                                    SetItemPropertyValue(subFolder, DM5Properties.CreatedProperty, GetCreatedDate(docNumber));
                                    SetItemPropertyValue(subFolder, DM5Properties.CreatedByProperty, createdUser);
                                    SetItemPropertyValue(subFolder, DM5Properties.ModifiedProperty, GetModifiedDate(docNumber));
                                    SetItemPropertyValue(subFolder, DM5Properties.ModifiedByProperty, GetLastModifiedbyUser(docNumber));
                                    SetItemPropertyValue(subFolder, DM5Properties.Typist, createdUser);
                                    SetItemPropertyValue(subFolder, DM5Properties.Author, GetAuthorUser(docNumber));
                                    // The profile's remaining values are copied after the basic
                                    // ones.
                                    foreach (var propertyValue in folderPropertyValues)
                                    {
                                        if (_psi.PausedSignaled)
                                        {
                                            base.WaitOne();
                                        }

                                        // These basic values were just read straight from the
                                        // profile table, so the profile copies must not overwrite
                                        // them.
                                        if (BasicFolderProperties.Contains(propertyValue.Key))
                                        {
                                            continue;
                                        }
                                        SetItemPropertyValue(subFolder, propertyValue.Key, propertyValue.Value);
                                    }
                                }
                                catch (Exception exc)
                                {
                                    Log.WriteLine(LogLevel.Info, LogName, "Exception occured while setting properties of folder. Folder Href : '{0}'", subFolder.Href, exc);
                                }

                            }
                            else
                            {
                                Log.WriteLine(LogLevel.Info, LogName, "Skip handling object: Unknown class '{0}'",
                                              dm5Object.Class);
                            }

                            if (subFolder != null)
                            {
                                // The workspace name is inherited from the parent. Only a
                                // top-level folder, whose parent has none, uses its own name.
                                object folderName = subFolder.Parent.GetPropertyValue(DM5Properties.WorkspaceNameProperty);
                                if (folderName == null || string.IsNullOrEmpty(folderName.ToString()))
                                    SetItemPropertyValue(subFolder, DM5Properties.WorkspaceNameProperty, subFolder.Name);
                                else
                                    SetItemPropertyValue(subFolder, DM5Properties.WorkspaceNameProperty, folderName);
                            }

                            // Unknown classes leave subFolder null, so they are not listed.
                            if (subFolder != null)
                            {
                                subFolders.Add(subFolder);
                            }
                        }
                    }

                    #endregion HandleDM3Object

                    // Each child is released before the next one is fetched, so COM references do
                    // not build up over large collections.
                    NAR(child);
                    child = null;

                    children.Next(1, out child);
                }

                // Add the DM Library folder of the currently logged in user under the Workspaces folder.
                try
                {
                    // The current user's own DM Library is added only under the real Workspaces
                    // root, which is recognised by both its name and its type.
                    if (parent.Name == "Workspaces")
                    {
                        object parentType = parent.GetPropertyValue(DM5Properties.TypeProperty);
                        if (parentType != null && string.Compare(parentType.ToString(), "Workspaces", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            // Adding Library folder
                            DMLibraryFolder library = new DMLibraryFolder(parent, "DM Library",
                                                                          GetUserSystemID(
                                                                              _applicationSession.CurrentLibrary.UserName.ToUpper())
                                                                              .ToString(),
                                                                          DM5PropertySets.FolderPropertySet);
                            SetItemPropertyValue(library, DM5Properties.TypeProperty, "DMLibrary");
                            SetItemPropertyValue(library, DM5Properties.IconProperty, 12);

                            subFolders.Add(library);
                        }
                    }
                }
                catch (Exception exc)
                {
                    Log.WriteLine(LogLevel.Info, LogName, "Failed reading DM Library for currently login user", exc);
                    _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading DM Library for currently login user. Error source: {0} Descriptions: {1}", exc.Source, exc.Message);
                }
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogLevel.Info, LogName, "Failed reading subfolder of {0}", parent.Href, exc);
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading subfolder of {0}. Error source: {1}. Descriptions: {2}.", parent.Href, exc.Source, exc.Message);
            }
            finally
            {
                // NAR ignores null, so objects that were never created are skipped.
                NAR(parentFolder);
                parentFolder = null;
                NAR(children);
                children = null;
                NAR(child);
                child = null;
            }

            return subFolders.ToArray();
        }

        /// <summary>
        /// Maps BC property type codes to migration types. Any code that is not listed falls back
        /// to String.
        /// </summary>
        private static PropertyType GetPropType(int propType)
        {
            switch (propType)
            {
                case 2:
                    return PropertyType.FloatingPoint;

                case 3:
                    return PropertyType.FloatingPoint;

                case 4:
                    return PropertyType.FloatingPoint;

                case 5:
                    return PropertyType.FloatingPoint;

                case 6:
                    return PropertyType.FloatingPoint;

                case 7:
                    return PropertyType.DateTime;

                case 8:
                    return PropertyType.ShortText;

                case 11:
                    return PropertyType.Boolean;

                default:
                    return PropertyType.ShortText;
            }
        }

        #region Unused methods

        /// <summary>
        /// Counting is reported as unsupported, so this call throws.
        /// </summary>
        public int GetItemCount(Folder parent)
        {
            throw new NotSupportedException("The method or operation is not supported.");
        }
        #endregion Unused methods

        /// <summary>
        /// Returns newName if it is unused. Otherwise an index from 1 is appended: with no
        /// separator, "Doc" becomes "Doc(1)", and with "_" it becomes "Doc_1". Only the keys of the
        /// dictionary are checked, and nothing is added to it.
        /// </summary>
        private static string CreateUniqueName(IDictionary<string, string> existingNames, string newName,
                                               string separator)
        {
            string baseName = newName;
            if (!existingNames.ContainsKey(baseName))
            {
                return baseName;
            }

            int index = 1;
            // The loop stops at the first free index. Nothing is added to the map, so two calls in
            // a row with the same arguments return the same name.
            while (true)
            {
                baseName = string.IsNullOrEmpty(separator) ? string.Format("{0}({1})", newName, index) : string.Format("{0}{1}{2}", newName, separator, index);
                if (!existingNames.ContainsKey(baseName))
                {
                    return baseName;
                }
                index++;
            }
        }

        /// <summary>
        /// Lists the documents of one folder as items, one per exported version, and routes by
        /// folder type. DM Library folders go to GetDMLibraryItems, file parts to a PD_FILEPT_NO
        /// search, and per-user workspace folders return nothing. Other folders enumerate their BC
        /// children, and numberOfItems of -1 means no limit.
        /// </summary>
        public Item[] GetFolderItems(Folder parent, PropertyValuePair[] filters,
                                     bool useORcondtion,
                                     int numberOfItems)
        {
            List<Item> items = new List<Item>();
            // This map is shared by every document in the folder and ignores case, so "a.doc" and
            // "A.doc" are treated as the same name.
            Dictionary<string, string> usedFolderNames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            string folderId;
            if (parent is DM5Folder)
            {
                if (parent is DMLibraryFolder)
                {
                    //manage personal workspace library
                    return GetDMLibraryItems(parent);
                }

                folderId = ((DM5Folder)parent).ID;
            }
            else if (parent is RMFolder)
            {
                // Only FileParts contain documents. They are found by a PD_FILEPT_NO search rather
                // than by enumerating BC children, and other RM folders return no items.
                if (parent.GetPropertyValue(DM5Properties.TypeProperty).ToString() == "FilePart")
                {
                    folderId = parent.Id;
                    // The file part Href is its PD_FILEPT_NO number, set by GetFilePartsFolders,
                    // so it serves directly as the search value.
                    Dictionary<int, string> documents = SearchContent(parent.Href);
                    // A failed search returns null, which is read as an empty set.
                    foreach (KeyValuePair<int, string> row in documents ?? new Dictionary<int, string>())
                    {
                        if (_psi.PausedSignaled)
                        {
                            base.WaitOne();
                        }

                        // No DM object is passed, so GetItems builds RMDocument items from the doc
                        // number.
                        IEnumerable<Item> documentItems = GetItems(parent, row.Key, usedFolderNames, null, row.Value, folderId);
                        items.AddRange(documentItems);
                    }
                }

                return items.ToArray();
            }
            else if (parent is DMUserWorkspaceFolder)
            {
                return items.ToArray();
            }
            else
            {
                // Root folders store the BC object id in their Href.
                folderId = parent.Href;
            }

            Log.WriteLine(LogLevel.Debug, LogName, "Retrieving items of folder '{0}'", folderId);
            _executionReport.AddEntry(ExecutionReportEntryType.Info, "Retrieving items of folder {0} ", folderId);
            IBCObject dm5Folder = null;
            IBCEnumObjects children = null;
            IBCObject child = null;
            DM5Object dmObject = null;
            try
            {
                // Failures while resolving or enumerating the folder go to the outer catch, and
                // the items gathered so far are returned.
                dm5Folder = _coreSession.ObjectByID(folderId);
                children = EnumContentsObjects(dm5Folder);

                children.Next(1, out child);

                while (child != null)
                {
                    try
                    {
                        if (_psi.StopSignaled)
                        {
                            break;
                        }

                        if (_psi.PausedSignaled)
                        {
                            base.WaitOne();
                        }

                        // A numberOfItems of -1 means no limit. The limit counts version items, so
                        // one document can push the total past it.
                        if (numberOfItems != -1 && items.Count >= numberOfItems)
                        {
                            break;
                        }

                        dmObject = DM5Object.BuildFromBCObject(_coreSession.SID, child);
                        // A continue here still reaches the finally block, which releases the
                        // child and fetches the next one.
                        if (dmObject == null)
                        {
                            Log.WriteLine(LogLevel.Info, LogName, "dmObject is null, skipping");

                            continue;
                        }
                        if (_customOptions.ExportDuplicateItemsOneTime && dmObject.Class == "DOCSOPEN.Profile" && _alreadyCrawlDocuments != null && _alreadyCrawlDocuments.ContainsKey(dmObject.DocNumber))
                        {
                            // The finally block releases the child and moves to the next one, so
                            // this continue still advances the loop.
                            continue;                            
                        }
                        // Only profiles become items. Other child classes are folders, which
                        // GetSubFolders handles.
                        if (dmObject.Class == "DOCSOPEN.Profile")
                        {
                            IEnumerable<Item> docItems = GetItems(parent, dmObject.DocNumber, usedFolderNames, dmObject, dmObject.DocName, folderId); 
                            items.AddRange(docItems);
                        }
                    }
                    catch (Exception exc)
                    {
                        _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading item in folder '{0}'. See log for details.", parent.Href);
                        Log.WriteLine(LogLevel.Info, LogName, string.Format("Failed reading item '{0}' (ID = '{1}') in folder '{2}'. See log for details.",
                                                             dmObject != null
                                                                ? dmObject.DisplayName
                                                                : "Unknown name",
                                                             dmObject != null
                                                                ? dmObject.ID
                                                                : "Unknown id",
                                                             parent.Href),
                                      exc);

                        if (_dumpItemInfo)
                        {
                            DumpItemInfo(dmObject);
                        }
                    }
                    finally
                    {
                        //release object
                        NAR(child);
                        // Next runs in the finally block, so every path, continue included, moves
                        // on to the next child. After a break, the child fetched here is released
                        // by the outer finally.
                        children.Next(1, out child);
                    }
                }
            }
            catch (Exception exc)
            {
                _executionReport.AddEntry(ExecutionReportEntryType.Warning,
                                          "Failed reading items of folder '{0}'. See log for details.",
                                          parent.Href);
                Log.WriteLine(LogLevel.Info, LogName, "Failed reading items of folder '{0}'. See log for details.",
                              parent.Href, exc);
            }
            finally
            {
                //release object
                NAR(dm5Folder);
                dm5Folder = null;

                NAR(children);
                children = null;

                NAR(child);
                child = null;
            }

            Log.WriteLine(LogLevel.Debug, LogName, "Retrieved {0} items from folder '{1}'", items.Count, folderId);

            return items.ToArray();
        }

        /// <summary>
        /// Builds one Document for each exported version of a profile. Only the last version is
        /// included unless ExportVersions is set, and every version shares one name.
        /// </summary>
        private IEnumerable<Item> GetItems(Folder parent, int docNumber, Dictionary<string, string> usedFolderNames, DM5Object dmObject, string docName, string parentFolderId)
        {
            List<Item> items = new List<Item>();

            IProfile profile = null;
            try
            {
                // A fresh Profile object is bound to the document by library name and number. It
                // is released in the finally block.
                profile = (IProfile)new ProfileClass();
                profile.SetDocument(_customOptions.LibraryName, docNumber);

                // The set is looked up by form name. The first profile of a form builds the set
                // and registers its new columns in _dm5Properties before the loop below reads
                // them.
                PropertySet propertySet = GetPropertySetForProfile(profile);

                if (_dumpItemInfo)
                {
                    Log.WriteLine(LogLevel.Info, LogName, "Got property set for profile");
                }

                // Becomes true when the STATUS column shows the document as checked out.
                bool isLiveDoc = false;
                //property values of the profile
                Dictionary<Property, object> propertyValues = new Dictionary<Property, object>();
                if (_dumpItemInfo)
                {
                    Log.WriteLine(LogLevel.Info, LogName, "Getting properties for profile");
                }

                // Columns are mapped through _dm5Properties, and a column with no mapping is not
                // exported.
                foreach (Column column in profile.Columns)
                {
                    if (_psi.StopSignaled)
                    {
                        break;
                    }

                    if (_psi.PausedSignaled)
                    {
                        base.WaitOne();
                    }

                    Property migrationProperty;
                    // The lock is needed because GetPropertySetForProfile adds entries to this
                    // map.
                    lock (_dm5Properties)
                    {
                        if (!_dm5Properties.TryGetValue(column.SQLName, out migrationProperty))
                        {
                            continue;
                        }
                    }
                    object value = column.Value;
                    if (value != null && string.Compare(column.SQLName, "STATUS", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        int status;
                        if (int.TryParse(value.ToString(), out status))
                        {
                            // A checked-out status marks the current version as live. The status
                            // number is then replaced by its text.
                            var profileStatus = (ProfileStatus)status;
                            if (profileStatus == ProfileStatus.psCHECKEDOUT)
                            {
                                isLiveDoc = true; // checked-out document is a live document
                            }
                            value = GetProfileStatusText(profileStatus);
                        }
                    }
                    else if (value != null && (string.Compare(column.SQLName, "TYPIST.FULL_NAME;DOCSADM.PEOPLE.SYSTEM_ID", StringComparison.InvariantCultureIgnoreCase) == 0
                               || string.Compare(column.SQLName, "LAST_EDITED_BY.FULL_NAME;DOCSADM.PEOPLE.SYSTEM_ID", StringComparison.InvariantCultureIgnoreCase) == 0))
                    {
                        // Typist and last-edited-by columns hold full names, and these are turned
                        // into user ids through the people table.
                        value = GetUserId(column.Value.ToString());
                    }
                    else if (value != null && (string.Compare(column.SQLName, "STORAGETYPE", StringComparison.InvariantCultureIgnoreCase) == 0
                                || string.Compare(column.SQLName, "DOCUMENTTYPE.STORAGE_TYPE;DOCSADM.DOCUMENTTYPES.SYSTEM_ID", StringComparison.InvariantCultureIgnoreCase) == 0))
                    {
                        // For example K becomes Keep. Letters not listed are passed on unchanged.
                        string stringValue = value.ToString();
                        switch (stringValue)
                        {
                            case "A":
                                value = "Archive";
                                break;

                            case "D":
                                value = "Delete";
                                break;

                            case "K":
                                value = "Keep";
                                break;

                            case "O":
                                value = "Optical";
                                break;

                            case "T":
                                value = "Template";
                                break;

                            case "P":
                                value = "Paper";
                                break;
                        }
                    }
                    else if (value != null && migrationProperty == DM5Properties.DocumentTypeProperty && string.Compare(column.SQLName, "DOCUMENTTYPE.TYPE_ID;DOCSADM.DOCUMENTTYPES.SYSTEM_ID", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        #region Handle document type

                        string documentType = value.ToString();
                        // Document type values are collected as choices as they are met, so the
                        // list grows across documents.
                        if (migrationProperty.Choices == null)
                        {
                            migrationProperty.Choices = new ArrayList(1);
                        }
                        if (!migrationProperty.Choices.Contains(documentType))
                        {
                            migrationProperty.Choices.Add(documentType);
                        }

                        #endregion Handle document type
                    }
                    else if (value != null && migrationProperty.PropertyType == PropertyType.DateTime)
                    {
                        DateTime dateTime;
                        // AdjustToUniversal treats the parsed value as local time, and the server
                        // time zone conversion is then applied to it.
                        if (DateTime.TryParse(value.ToString(), null, DateTimeStyles.AdjustToUniversal, out dateTime))
                        {
                            value = TimeZoneConverter.ConvertToUtc(dateTime);
                        }
                    }
                    else if (value != null && string.Compare(column.SQLName, "APPLICATION.APPLICATION;DOCSADM.APPS.SYSTEM_ID", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        // Application values are not added to the choices here, so the list stays
                        // as InitApplicationProperty read it.
                        if (migrationProperty.Choices == null)
                        {
                            migrationProperty.Choices = new ArrayList(1);
                        }
                    }
                    else
                    {
                        // This assumes Choices is not null for lookup properties that reach this
                        // point. A value that holds ';' is treated as a multi-select, and each
                        // part is added separately.
                        if (column.HasLookup && column.Value != null && !migrationProperty.Choices.Contains(column.Value.ToString()))
                        {
                            #region Handle lookup
                            var selectedOptions = column.Value.ToString().Split(';');
                            // For example, a value A;B sets the type to MultipleChoice and adds A
                            // and B as choices. A single value leaves the type unchanged.
                            if (selectedOptions.Length > 1)
                                migrationProperty.PropertyType = PropertyType.MultipleChoice;

                            foreach (var listOption in selectedOptions)
                            {
                                if (_psi.PausedSignaled)
                                {
                                    base.WaitOne();
                                }

                                if (!migrationProperty.Choices.Contains(listOption))
                                {
                                    migrationProperty.Choices.Add(listOption);
                                }
                            }
                            #endregion Handle lookup
                        }
                    }

                    // The first column that maps to a property supplies its value. STORAGETYPE and
                    // DOCUMENTTYPE.STORAGE_TYPE share one property, so whichever comes first in
                    // profile.Columns is exported.
                    if (!propertyValues.ContainsKey(migrationProperty))
                    {
                        Dictionary<string, string> optionsMap;
                        // A column with a format map exports only the mapped title. A value with
                        // no mapping is dropped rather than exported raw.
                        if (_rootformatDictionary.TryGetValue(column.SQLName, out optionsMap))
                        {
                            string option;
                            if (value != null && optionsMap.TryGetValue(value.ToString(), out option))
                            {
                                propertyValues.Add(migrationProperty, option);
                            }
                        }
                        else
                        {
                            propertyValues.Add(migrationProperty, value);
                        }
                    }
                }

                // Every set used here gains the related-items, parent folder name and folder path
                // properties, whether or not the form has those columns.
                if (!propertySet.Contains(DM5Properties.RelatedItems))
                {
                    propertySet.AddProperty(DM5Properties.RelatedItems);
                }

                // The workspace name is added only for documents under BC folders. It is inherited
                // from the folder, or taken from the folder's name.
                if (parent is DM5Folder)
                {
                    if (!propertySet.Contains(DM5Properties.WorkspaceNameProperty))
                    {
                        propertySet.AddProperty(DM5Properties.WorkspaceNameProperty);
                    }
                    if (!propertyValues.ContainsKey(DM5Properties.WorkspaceNameProperty))
                    {

                        object folderName = parent.GetPropertyValue(DM5Properties.WorkspaceNameProperty);
                        if (folderName == null || string.IsNullOrEmpty(folderName.ToString()))
                            propertyValues.Add(DM5Properties.WorkspaceNameProperty, parent.Name);
                        else
                            propertyValues.Add(DM5Properties.WorkspaceNameProperty, folderName);
                    }
                }

                if (!propertySet.Contains(DM5Properties.ParentFolderNameProperty))
                {
                    propertySet.AddProperty(DM5Properties.ParentFolderNameProperty);
                }
                if (!propertyValues.ContainsKey(DM5Properties.ParentFolderNameProperty))
                {
                    propertyValues.Add(DM5Properties.ParentFolderNameProperty, parent.Name);
                }

                if (!propertySet.Contains(DM5Properties.FolderPathProperty))
                {
                    propertySet.AddProperty(DM5Properties.FolderPathProperty);
                }
                if (!propertyValues.ContainsKey(DM5Properties.FolderPathProperty))
                {
                    propertyValues.Add(DM5Properties.FolderPathProperty, parent.Path);
                }

                if (_dumpItemInfo)
                {
                    Log.WriteLine(LogLevel.Info, LogName, "Finished getting properties for profile");
                }

                //get items
                string name = null;
                bool writePropertySetAndName = true;

                if (_dumpItemInfo)
                {
                    Log.WriteLine(LogLevel.Info, LogName, "Getting versions for profile");
                }

                // With no versions the profile yields no items, and the document is not marked as
                // crawled.
                if (profile.Versions != null)
                {  
                    string fileExt = "";
                    // folderName is the name plus extension used in report and log text. The
                    // item's own name is set further down.
                    string folderName = name;
                    foreach (IVersion4 version in profile.Versions)
                    {
                        if (_psi.PausedSignaled)
                        {
                            base.WaitOne();
                        }

                        if (_psi.StopSignaled)
                        {
                            break;
                        }
                        // Without ExportVersions, only the version whose id matches LastVersion is
                        // exported.
                        if (_customOptions.ExportVersions || profile.LastVersion.VersionID == version.VersionID)
                        {
                            // Only versions whose label starts with a digit are exported, so
                            // labels that start with a letter are skipped.
                            if (Char.IsDigit(version.VersionLabel[0]))
                            {
                                // The name and extension are fixed from the first exported
                                // version, so later versions reuse the same name.
                                if (writePropertySetAndName)
                                {
                                    // For example, docName Report becomes Report(1) when Report is
                                    // already used in this folder.
                                    name = CreateUniqueName(usedFolderNames, docName, null);
                                    // The extension is the text after the last dot of the
                                    // version's FilePath, or null when there is no dot.
                                    fileExt = GetFileExtension(version.FilePath);
                                    if (fileExt != null)
                                    {
                                        folderName = string.Format("{0}.{1}", name, fileExt);
                                    }
                                }

                                _executionReport.AddEntry(ExecutionReportEntryType.Info, "Retrieving document {0} ", folderName);

                                // Only the current version of a checked-out document is marked
                                // live, not every version of it.
                                bool isLiveDocVersion = isLiveDoc && version.VersionID == profile.CurrentVersion.VersionID;

                                Document item;
                                // Items from BC enumeration and from GetDMLibraryItems have a DM
                                // object and become DM5Document. File part documents arrive
                                // without one and become RMDocument.
                                if (dmObject != null)
                                {
                                    item = new DM5Document(parent, name, dmObject, propertySet,
                                                                version.VersionLabel, version.Comment, isLiveDocVersion);
                                }
                                else
                                {
                                    // RM documents add the Term property to the shared set, so
                                    // this call runs again for every version.
                                    propertySet.AddProperty(DM5Properties.TermProperty);
                                    item = new RMDocument(parent, name, docNumber, propertySet, version.VersionLabel, version.Comment, isLiveDocVersion);
                                    SetItemPropertyValue(item, DM5Properties.TermProperty, parent.GetPropertyValue(DM5Properties.TermProperty));

                                }
                                // Profile values are copied to every version item, then the
                                // per-version dates and users below are added.
                                foreach (var propertyValue in propertyValues)
                                {
                                    SetItemPropertyValue(item, propertyValue.Key, propertyValue.Value);
                                }
                                // Creation time comes from the profile table and modification time
                                // from the version itself, so each version has its own modified
                                // date.
                                SetItemPropertyValue(item, DM5Properties.CreatedProperty, GetCreatedDate(docNumber));
                                SetItemPropertyValue(item, DM5Properties.ModifiedProperty, TimeZoneConverter.ConvertToUtc(version.LastEditDate));
                                SetItemPropertyValue(item, DM5Properties.TypeProperty, "Document");

                                // The typist and author are registered as security entities, so
                                // GetEntityDetails can answer for them later.
                                CreateDummyUserIfNeeded(version.Typist);
                                var createdUser = GetCreatedUser(docNumber);
                                SetItemPropertyValue(item, DM5Properties.CreatedByProperty, createdUser);

                                CreateDummyUserIfNeeded(version.Author);
                                // Only the last version takes its modifier from the profile. Older
                                // versions use their own typist.
                                if (version.Profile.LastVersion.VersionID == version.VersionID)
                                {
                                    SetItemPropertyValue(item, DM5Properties.ModifiedByProperty, GetLastModifiedbyUser(docNumber));
                                }
                                else // older versions take the typist of the version as modified by user
                                {
                                    SetItemPropertyValue(item, DM5Properties.ModifiedByProperty, version.Typist);
                                }
                                SetItemPropertyValue(item, DM5Properties.Typist, version.Typist);
                                SetItemPropertyValue(item, DM5Properties.Author, version.Author);
                                // The raw version status number is cast to the VersionStatus enum.
                                SetItemPropertyValue(item, DM5Properties.VersionStatus, (VersionStatus)version.VersionStatus);

                                if (writePropertySetAndName)
                                {
                                    // The configured name replaces the default name, and it is
                                    // recorded only here, so the default from CreateUniqueName is
                                    // never reserved.
                                    name = GetDocNameFromCombinationOfPropsGivenInConfig(usedFolderNames, name, item);
                                    // Both the default name and the configured name come from
                                    // CreateUniqueName over this same map, so this Add does not
                                    // meet a duplicate.
                                    usedFolderNames.Add(name, name);
                                    if (!string.IsNullOrEmpty(fileExt))
                                    {
                                        // The map holds names without their extension. For
                                        // example, a reserved Report becomes Report.docx on the
                                        // item, and a later Report document in the folder is named
                                        // Report(1).
                                        name = string.Format("{0}.{1}", name, fileExt);
                                    }

                                    // Later versions reuse this name, because
                                    // writePropertySetAndName is now false.
                                    item.Name = name;
                                    writePropertySetAndName = false;
                                }

                                items.Add(item);
                                Log.WriteLine(LogLevel.Debug, LogName, "Got item '{0}' (renamed to '{1}') from folder '{2}'", folderName, item.Name, parentFolderId);
                            }
                        }


                    }
                    if (_dumpItemInfo)
                    {
                        Log.WriteLine(LogLevel.Info, LogName, "Finished getting versions for profile");
                    }
                    // Records the document as crawled for ExportDuplicateItemsOneTime. This runs
                    // only when the profile has versions.
                    lock (_alreadyCrawlDocuments)
                    {
                        if (_alreadyCrawlDocuments != null && !_alreadyCrawlDocuments.ContainsKey(profile.DocNumber))
                        {
                            _alreadyCrawlDocuments.Add(profile.DocNumber, true);
                        }
                    }                    
                }
            }
            finally
            {
                NAR(profile);
                profile = null;
            }

            return items;
        }

        /// <summary>
        /// Builds a unique name from the values of the properties listed in the configuration file
        /// </summary>
        /// <param name="usedFolderNames">names already in use</param>
        /// <param name="name">default name</param>
        /// <param name="doc">item to read the property values from</param>
        /// <returns></returns>
        private static string GetDocNameFromCombinationOfPropsGivenInConfig(Dictionary<string, string> usedFolderNames, string name, Item doc)
        {
            try
            {
                // With no PropertiesUsedForName setting, the default name is returned unchanged.
                var propertyIds = ConfigurationManager.AppSettings["PropertiesUsedForName"];
                if (!string.IsNullOrEmpty(propertyIds))
                {
                    var ids = propertyIds.Split(';');
                    // Split always returns at least one element, so this test is always true once
                    // the setting is non-empty.
                    if (ids.Length >= 1)
                    {
                        var separater = ConfigurationManager.AppSettings["SeparaterUsedForMappingPropertiesToName"];
                        var listOfValues = new List<string>();
                        foreach (var id in ids)
                        {
                            // Ids are looked up on the item as strings. A missing or null value is
                            // logged and left out, so the name may use fewer parts than
                            // configured.
                            var val = doc.GetPropertyValue(id);
                            if (val == null)
                            {
                                Log.WriteLine(LogLevel.Info, LogName, string.Format("Property with id '{0}' given in configuration file is not available or the value is empty.", id));
                            }
                            else
                            {
                                listOfValues.Add(val.ToString());
                            }
                        }
                        if (listOfValues.Count > 0)
                        {
                            // Values are joined with the configured separator, or "_" if none is
                            // set. For example, ids "A;B" with values x and y give "x_y", and a
                            // clash then gives "x_y(1)" when no separator is configured.
                            name = CreateUniqueName(usedFolderNames, string.Join(separater ?? "_", listOfValues.ToArray()), separater);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure keeps the default name.
                Log.WriteLine(LogLevel.Info, LogName, string.Format("Error occured while computing file name from given properties given in configuration file.", exc));
            }

            return name;
        }

        /// <summary>
        /// Reads one profile's values and registers each exported column in its property set.
        /// Unlike GetItems, this fills the set rather than only reading it.
        /// </summary>
        private PropertySet GetPropertySet(int docNumber, bool forFolder, out Dictionary<Property, object> propertiesValues,
            string folderBasedProfile)
        {
            PropertySet propertySet;

            IProfile profile = null;
            // The out map is created before the try, so callers always receive one, even when
            // reading the profile throws.
            propertiesValues = new Dictionary<Property, object>();
            try
            {
                profile = (IProfile)new ProfileClass();
                profile.SetDocument(_customOptions.LibraryName, docNumber);
                // An empty folder profile name is passed as null, which keys the set by form name.
                // GetFilePartsFolders passes null, and project folders pass CUSTOM_FOLDER_PROFILE.
                propertySet = GetPropertySetForProfile(profile, forFolder, !string.IsNullOrEmpty(folderBasedProfile) ? folderBasedProfile : null);

                if (_dumpItemInfo)
                {
                    Log.WriteLine(LogLevel.Info, LogName, "Got property set for profile");
                }

                if (_dumpItemInfo)
                {
                    Log.WriteLine(LogLevel.Info, LogName, "Getting properties for profile");
                }

                foreach (Column column in profile.Columns)
                {
                    if (_psi.StopSignaled)
                    {
                        break;
                    }

                    Property migrationProperty;
                    if (_dm5Properties.TryGetValue(column.SQLName, out migrationProperty))
                    {
                        object value = column.Value;
                        // Status is turned into its text as in GetItems, but without live-document
                        // tracking.
                        if (value != null && string.Compare(column.SQLName, "STATUS", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            int status;
                            if (int.TryParse(value.ToString(), out status))
                            {
                                value = GetProfileStatusText((ProfileStatus)status);
                            }
                        }
                        else
                        {
                            if (value != null && (string.Compare(column.SQLName, "STORAGETYPE", StringComparison.InvariantCultureIgnoreCase) == 0
                                    || string.Compare(column.SQLName, "DOCUMENTTYPE.STORAGE_TYPE;DOCSADM.DOCUMENTTYPES.SYSTEM_ID", StringComparison.InvariantCultureIgnoreCase) == 0))
                            {
                                string stringValue = value.ToString();
                                switch (stringValue)
                                {
                                    case "A":
                                        value = "Archive";
                                        break;

                                    case "D":
                                        value = "Delete";
                                        break;

                                    case "K":
                                        value = "Keep";
                                        break;

                                    case "O":
                                        value = "Optical";
                                        break;

                                    case "T":
                                        value = "Template";
                                        break;

                                    case "P":
                                        value = "Paper";
                                        break;
                                }
                            }
                            else if (value != null && migrationProperty == DM5Properties.DocumentTypeProperty && string.Compare(column.SQLName, "DOCUMENTTYPE.TYPE_ID;DOCSADM.DOCUMENTTYPES.SYSTEM_ID", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                #region Handle document type

                                string documentType = value.ToString();
                                if (migrationProperty.Choices == null)
                                {
                                    migrationProperty.Choices = new ArrayList(1);
                                }
                                if (!migrationProperty.Choices.Contains(documentType))
                                {
                                    migrationProperty.Choices.Add(documentType);
                                }

                                #endregion Handle document type
                            }
                            else if (value != null && migrationProperty.PropertyType == PropertyType.DateTime)
                            {
                                DateTime dateTime;
                                if (DateTime.TryParse(value.ToString(), null, DateTimeStyles.AdjustToUniversal, out dateTime))
                                {
                                    value = TimeZoneConverter.ConvertToUtc(dateTime);
                                }
                            }
                            else if (value != null && string.Compare(column.SQLName, "APPLICATION.APPLICATION;DOCSADM.APPS.SYSTEM_ID", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                {
                                    if (migrationProperty.Choices == null)
                                    {
                                        migrationProperty.Choices = new ArrayList(1);
                                    }
                                }
                            }
                            else
                            {
                                // This assumes Choices is already set for lookup columns. The
                                // whole value is added as one choice, without splitting on ';'.
                                if (column.HasLookup && !migrationProperty.Choices.Contains(column.Value.ToString()))
                                {
                                    #region Handle lookup

                                    migrationProperty.Choices.Add(column.Value.ToString());

                                    #endregion Handle lookup
                                }
                            }
                        }

                        if (!propertiesValues.ContainsKey(migrationProperty))
                        {
                            // Checking if there are custom options available with a set of formats.
                            Dictionary<string, string> optionsMap;
                            // A column with a format map exports only mapped titles. With no
                            // mapping, neither the value nor the property is added to the set.
                            if (_rootformatDictionary.TryGetValue(column.SQLName, out optionsMap))
                            {
                                string option;
                                if (value != null && optionsMap.TryGetValue(value.ToString(), out option))
                                {
                                    propertiesValues.Add(migrationProperty, option);
                                    if (!propertySet.Contains(migrationProperty))
                                    {
                                        propertySet.AddProperty(migrationProperty);
                                    }
                                }
                            }
                            else
                            {
                                // The property joins the set only when this profile supplies its
                                // value, so the set grows with the profiles read.
                                propertiesValues.Add(migrationProperty, value);
                                if (!propertySet.Contains(migrationProperty))
                                {
                                    propertySet.AddProperty(migrationProperty);
                                }
                            }

                            // A RELATED column also needs the related-items property in the set,
                            // because SetItemPropertyValue writes there.
                            if (migrationProperty.Id.Equals("RELATED") && !propertySet.Contains(DM5Properties.RelatedItems))
                            {
                                propertySet.AddProperty(DM5Properties.RelatedItems);
                            }
                        }
                    }
                }
            }
            finally
            {
                NAR(profile);
                profile = null;
            }

            return propertySet;
        }

        /// <summary>
        /// Normalizes a value before storing it on the item. Null is ignored, a string containing
        /// ';' becomes a string array, and other strings are trimmed and dropped when empty. String
        /// arrays are trimmed and dropped when empty, and failures are logged and reported but
        /// never thrown.
        /// </summary>
        private void SetItemPropertyValue(Item item, Property property, object value)
        {
            try
            {
                if (value == null)
                {
                    return;
                }
                // A RELATED value of "y" (any case) is expanded into the related document numbers.
                // The flag itself is then stored as well.
                if (property.Id == "RELATED")
                {
                    string related = string.Empty;
                    if (string.Compare(value.ToString(), "y", true) == 0)
                    {
                        // ITEMNUM is read from the item itself. If it is absent the call throws,
                        // and the catch below reports it, so neither the related items nor the
                        // flag are stored.
                        related = GetRelatedItems(item.GetPropertyValue("ITEMNUM").ToString());
                    }
                    // When the flag is not y, an empty string is stored for the related items,
                    // without going through the empty-string check below.
                    item.AddPropertyValue(DM5Properties.RelatedItems,
                                             related);
                }
                if(value is string)
                {
                    // A single string value containing the delimiter is considered as multiple string values.
                    // ex: Westlaw#BASEDON#Label#Sub Label
                    if (value.ToString().Contains(";"))
                    {
                        // For example, a;b; gives a, b and an empty last element. The parts are
                        // not trimmed in this branch.
                        var splitedString = value.ToString().Split(';');
                        var stringList = new List<string>(splitedString.Length);
                        foreach (string s in splitedString)
                        {
                            stringList.Add(s);
                        }
                        value = stringList.ToArray();
                    }
                    else
                    {
                        // If there is only one string we need to check for empty and continue
                        value = ((string)value).Trim();
                        if (string.IsNullOrEmpty(value.ToString()))
                        {
                            return; //we don't want to set an empty string
                        }
                    }
                }else if (value is string[])
                {
                    // Elements are trimmed in place, so the caller's array is changed as well.
                    var stringArrayValue = value as string[];
                    if (stringArrayValue.Length == 0)
                    {
                        return; //we don't want to set an empty string array
                    }
                    // trim white spaces
                    for (int ind = 0; ind < stringArrayValue.Length; ind++)
                    {
                        if (stringArrayValue[ind] != null)
                        {
                            stringArrayValue[ind] = stringArrayValue[ind].Trim();
                        }
                    }
                    value = stringArrayValue;
                }
                

                item.AddPropertyValue(property, value);
            }
            catch(Exception exc)
            {
                Log.WriteLine(LogLevel.Warn, LogName, string.Format("An error occurred at item {0} when setting property {1} to {2}",
                    item.Href, property.Title, value ?? "(null)"), exc);
                // ExecutionReport returns _executionReport, so this writes to the same report used
                // elsewhere.
                ExecutionReport.AddEntry(ExecutionReportEntryType.Warning,
                                          "An error occurred at item {0} when setting property {1} to {2}. See logs for details.",
                                          item.Href, property.Title, value ?? "(null)");
            }

        }

        /// <summary>
        /// Writes DM3 objects details to log.
        /// </summary>
        /// <param name="dmObject"></param>
        private void DumpItemInfo(DM5Object dmObject)
        {
            // If dmObject is null, the first access throws and only the failure line is logged.
            try
            {
                Log.WriteLine(LogLevel.Verbose, LogName, "Dumping item info. DBobject Properties:");
                Log.WriteLine(LogLevel.Verbose, LogName, string.Format("DB object class: {0}",
                                                                     dmObject.Class != null
                                                                         ? dmObject.Class
                                                                         : "Class is null"));
                Log.WriteLine(LogLevel.Verbose, LogName, string.Format("DB object display name: {0}",
                                                                     dmObject.DisplayName != null
                                                                         ? dmObject.DisplayName
                                                                         : "Display name is null"));
                Log.WriteLine(LogLevel.Verbose, LogName, string.Format("DB object doc num: {0}",
                                                                     !string.IsNullOrEmpty(
                                                                         dmObject.DocNumber.ToString())
                                                                         ? dmObject.DocNumber.ToString()
                                                                         : "Doc number is null"));
                Log.WriteLine(LogLevel.Verbose, LogName,
                              string.Format("DB object id: {0}", dmObject.ID != null ? dmObject.ID : "ID is null"));
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Verbose, LogName, "Failed Dumping item info", e);
            }
        }

        /// <summary>
        /// Values outside the listed members give Unknown. GetItems reads the checked-out state
        /// before calling this, because the text replaces the number.
        /// </summary>
        private static string GetProfileStatusText(ProfileStatus profileStatus)
        {
            switch (profileStatus)
            {
                case ProfileStatus.psARCHIVED:
                    return "Archived";

                case ProfileStatus.psAVAILABLE:
                    return "Available";

                case ProfileStatus.psBEINGARCHIVED:
                    return "Being Archived";

                case ProfileStatus.psCHECKEDOUT:
                    return "Checkout";

                case ProfileStatus.psDELETED:
                    return "Deleted";

                case ProfileStatus.psDOCEDITED:
                    return "Document Edited";

                case ProfileStatus.psINDEXED:
                    return "Indexed";

                case ProfileStatus.psNOTAVAIL:
                    return "Not Available";

                case ProfileStatus.psPROFEDITED:
                    return "Profile Edited";

                case ProfileStatus.psREADONLY:
                    return "Read Only";

                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// For example, a FilePath ending in report.docx gives docx. A name ending with a dot gives
        /// an empty string, and a name with no dot or an empty path gives null.
        /// </summary>
        private static string GetFileExtension(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            fileName = fileName.Trim();

            int indexOfDot = fileName.LastIndexOf(".");
            if (indexOfDot < 0)
            {
                return null;
            }

            return fileName.Substring(indexOfDot + 1);
        }

        /// <summary>
        /// Uses an exact ordinal comparison, so a name that differs only in case is not skipped.
        /// </summary>
        private static bool ShouldSkipProperty(string propSqlName)
        {
            foreach (string name in SkipPropertiesSqlName)
            {
                if (propSqlName == name)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; for example,
        /// it's becomes it''s. Null stays null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Gets Related docs from documemt id
        /// </summary>
        /// <param name="itemId">
        /// item that has a relation
        /// </param>
        /// <returns>
        /// string containing Docnums of related items
        /// </returns>
        private string GetRelatedItems(string itemId)
        {
            // ITEM1 holds the document id and ITEM2 each related document. The id is quoted after
            // escaping.
            string sql = "SELECT ITEM2 from docsadm.related where ITEM1= '" + EscapeSqlValue(itemId) + "'";
            string relatedItems = string.Empty;
            GetColValue(sql);
            // A fresh PCDSQL object is created for each query, and the GetColColValue call above
            // it runs the same query separately.
            _colTypeSql = new PCDSQLClass(); // A new SQL object must be instantiated
            _colTypeSql.SetLibrary(_customOptions.LibraryName);
            _colTypeSql.SetDST(_dmDst);
            _colTypeSql.Execute(sql);
            // GetColumnValue reads the current row, so NextRow has to run on every pass. The
            // result ends with ';', for example "12;15;".
            for (int i = 0; i < _colTypeSql.GetRowCount(); i++)
            {
                object objectValue = _colTypeSql.GetColumnValue(1);
                if (objectValue != null && !string.IsNullOrEmpty(objectValue.ToString()))
                    relatedItems = relatedItems + objectValue + ";";
                _colTypeSql.NextRow();
            }
            return relatedItems;
        }

        /// <summary>
        /// Looks up a profile column name among the BC property ids collected from project folders.
        /// Null or empty names and unknown ids give null.
        /// </summary>
        private Property GetPropertyByName(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return null;
            }

            Property property;
            if (_propertiesIdToProperty.TryGetValue(propertyName, out property))
            {
                return property;
            }

            return null;
        }

        /// <summary>
        /// Used for documents. With no folder profile name, the set is keyed by form name and gets
        /// the file size property.
        /// </summary>
        private PropertySet GetPropertySetForProfile(IProfile profile)
        {
            return GetPropertySetForProfile(profile, false,null);
        }

        /// <summary>
        /// Property sets are cached by form name, or by the folder profile name when one is given
        /// and the form is known. The first profile seen with a name decides which columns the set
        /// contains.
        /// </summary>
        private PropertySet GetPropertySetForProfile(IProfile profile, bool forFolder, string folderBasedProfile)
        {
            PropertySet propertySet;
            string profileFormName = profile.FormName;

            if (profileFormName == null)
            {
                Log.WriteLine(LogLevel.Debug, LogName, "GetPropertySetForProfile(): profile.FormName  is null. So NullProfile is set.");
                profileFormName = "NullProfile";
            }

            // The variable is true when no folder profile is given, which means the set is for
            // documents. It controls whether file size or the folder fields are added.
            var id = string.IsNullOrEmpty(folderBasedProfile);
            // For example, form DEF_PROF with folder profile CUSTOM_FOLDER_PROFILE is cached under
            // CUSTOM_FOLDER_PROFILE. A profile with no form stays under NullProfile for folders
            // and documents alike.
            if (!id && profileFormName != "NullProfile")
            {
                profileFormName = folderBasedProfile;
            }
            lock (_dm5PropertySetsLock)
            {
                // A cached set is returned as built, so later columns of this form are not added
                // by this method.
                if (_dm5PropertySets.TryGetValue(profileFormName, out propertySet))
                {
                    return propertySet;
                }

                propertySet = new PropertySet(profileFormName, profileFormName, forFolder);

                //append some default fields first
                propertySet.AddProperty(DM5Properties.ModifiedProperty);
                propertySet.AddProperty(DM5Properties.CreatedByProperty);
                propertySet.AddProperty(DM5Properties.ModifiedByProperty);
                propertySet.AddProperty(DM5Properties.StorageTypeProperty);
                propertySet.AddProperty(DM5Properties.StatusProperty);
                propertySet.AddProperty(DM5Properties.TypeProperty);
                propertySet.AddProperty(DM5Properties.DocumentTypeProperty);
                propertySet.AddProperty(DM5Properties.DescriptionProperty);
                propertySet.AddProperty(DM5Properties.ApplicationProperty);
                propertySet.AddProperty(DM5Properties.Author);
                propertySet.AddProperty(DM5Properties.Typist);
                propertySet.AddProperty(DM5Properties.VersionStatus);

                // Sets for folder profiles get doc number, icon and workspace name, and so does a
                // NullProfile set first built for a folder. Document sets get file size instead.
                if (!id)
                {
                    propertySet.AddProperty(DM5Properties.DocNumberProperty);
                    propertySet.AddProperty(DM5Properties.IconProperty);
                    propertySet.AddProperty(DM5Properties.WorkspaceNameProperty);
                }
                else
                {
                    propertySet.AddProperty(DM5Properties.FileSize);
                }
                // The set goes into the cache before its columns are filled, and the lock keeps
                // other callers from seeing it half built.
                _dm5PropertySets.Add(profileFormName, propertySet);

                // Columns already in _dm5Properties are only added to this set. Unknown columns
                // are described from DOCSCOLUMN and registered for all later profiles.
                foreach (Column column in profile.Columns)
                {
                    Property prop;
                    lock (_dm5Properties)
                    {
                        if (!_dm5Properties.TryGetValue(column.SQLName, out prop))
                        {
                            #region Handle some special cases

                            if (string.Compare(column.SQLName, "DOCNUMBER", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                if (!propertySet.Contains(DM5Properties.DocNumberProperty))
                                {
                                    propertySet.AddProperty(DM5Properties.DocNumberProperty);
                                    if (!_dm5Properties.ContainsKey(column.SQLName))
                                    {
                                        _dm5Properties.Add(column.SQLName, DM5Properties.DocNumberProperty);
                                    }
                                }
                                // The doc number is mapped once to the predefined property, and
                                // the continue skips the DOCSCOLUMN lookup.
                                continue;
                            }

                            if (ShouldSkipProperty(column.SQLName))
                            {
                                continue;
                            }

                            #endregion Handle some special cases

                            // Here prop is null, so the property comes from the ids collected from
                            // project folder content properties, matched by the column's Name.
                            Property migrationProperty = prop ?? GetPropertyByName(column.Name);
                            if (migrationProperty == null)
                            {
                                //in case the the DM3 property id was not supplied, try to create the migration property from column name

                                _colTypeSql = new PCDSQLClass(); // A new SQL object must be instantiated
                                _colTypeSql.SetLibrary(_customOptions.LibraryName);
                                _colTypeSql.SetDST(_dmDst);
                                // DOCSCOLUMN describes how the column is edited: OBJECTTYPE,
                                // FORMAT, and the list items. These decide the property type and
                                // its choices.
                                _colTypeSql.Execute("SELECT docsadm.DOCSCOLUMN.OBJECTTYPE, DOCSADM.DOCSCOLUMN.FORMAT, DOCSADM.DOCSCOLUMN.OBJECTITEMS FROM docsadm.DOCSCOLUMN WHERE DOCSADM.DOCSCOLUMN.COLNAME = '" + EscapeSqlValue(column.SQLName) + "'");
                                // Only the first result row is read.
                                var objectType = _colTypeSql.GetColumnValue(1);
                                var format = _colTypeSql.GetColumnValue(2); // Format
                                var objectItems = _colTypeSql.GetColumnValue(3); // OITEMS

                                // Properties are keyed by SQL name; the column's Name is used only
                                // when the SQL name is empty.
                                var colName = column.SQLName;
                                if (string.IsNullOrEmpty(colName))
                                {
                                    colName = column.Name;
                                }

                                string[] optionsValues = null;
                                bool isRadio = string.Compare((string) objectType, "RADIOGROUP", StringComparison.InvariantCultureIgnoreCase) == 0;
                                bool isCheckBox = string.Compare((string) objectType, "CHECKBOX", StringComparison.InvariantCultureIgnoreCase) == 0;
                                bool isCombo = string.Compare((string) objectType, "COMBOBOX", StringComparison.InvariantCultureIgnoreCase) == 0;

                                // Radio groups and combo boxes need object items to become Choice
                                // properties. Without items no property is created.
                                if (isRadio)
                                {
                                    if (!string.IsNullOrEmpty((string) objectItems))
                                    {
                                        optionsValues = GetOptionsValueFromObjectItems((string) objectItems, (string) format,
                                            column.SQLName);
                                    }
                                    // A radio group with no items creates no property, so its
                                    // column is skipped.
                                    if (optionsValues != null)
                                        migrationProperty = new Property(colName, GetUserFriendlyName(column.Name),
                                            PropertyType.Choice, optionsValues);
                                }
                                else if (isCheckBox)
                                {
                                    // Check boxes always become Boolean properties with no
                                    // choices.
                                    migrationProperty = new Property(colName, GetUserFriendlyName(column.Name),
                                        PropertyType.Boolean);
                                }
                                else if (isCombo && string.Compare((string) objectType, "STORAGETYPE", StringComparison.InvariantCultureIgnoreCase) != 0)
                                {
                                    if (!string.IsNullOrEmpty((string)objectItems))
                                    {
                                        optionsValues = GetOptionsValueFromObjectItems((string)objectItems, (string)format,
                                                                                       column.SQLName);
                                    }
                                    if (optionsValues != null)
                                        migrationProperty = new Property(colName, GetUserFriendlyName(column.Name),
                                                                             PropertyType.Choice, optionsValues);
                                }else if (column.HasLookup)
                                {
                                    migrationProperty = new Property(colName, GetUserFriendlyName(column.Name),
                                        PropertyType.Choice, (object[])null);
                                }
                                else
                                {
                                    // Other columns take their type from the column type. Choice
                                    // types also read object items when there are any.
                                    PropertyType type = DM5Properties.DMPropType2DEPropType((ColumnTypes) column.Type);
                                    if (type == PropertyType.MultipleChoice || type == PropertyType.Choice)
                                    {
                                        if (!string.IsNullOrEmpty((string) objectItems))
                                        {
                                            optionsValues = GetOptionsValueFromObjectItems((string) objectItems, (string) format,
                                                column.SQLName);
                                        }
                                    }

                                    if (optionsValues != null)
                                        migrationProperty = new Property(colName, GetUserFriendlyName(column.Name), type, optionsValues);
                                    else
                                    {
                                        migrationProperty = new Property(colName, GetUserFriendlyName(column.Name), type);
                                    }
                                }
                                if (migrationProperty != null)
                                {
                                    // Properties built from DOCSCOLUMN are restricted to their
                                    // given choices.
                                    migrationProperty.Restricted = true;
                                }
                                else
                                {
                                    Log.WriteLine(LogLevel.Info, LogName, "Did not create property for column '{0}'\r\nObjectType: {1}\r\nFormat: {2}\r\nItems: {3}",
                                        column.SQLName, objectType, format, objectItems);
                                }
                            }

                            if (migrationProperty != null)
                            {
                                lock (_dm5Properties)
                                {

                                    // Adding to the map under the lock makes the column known to
                                    // every later profile. Add throws if the name is already
                                    // there.
                                    _dm5Properties.Add(column.SQLName, migrationProperty);
                                    propertySet.AddProperty(migrationProperty);

                                    continue;

                                }
                            }
                        }
                        else if (!propertySet.Contains(prop))
                        {
                            propertySet.AddProperty(prop); // predefined properties
                        }
                    }
                }

                // Created is added last if no column supplied it, so every set built here has it.
                if (!propertySet.Contains(DM5Properties.CreatedProperty))
                {
                    propertySet.AddProperty(DM5Properties.CreatedProperty);
                }

            }

            return propertySet;
        }

        /// <summary>
        /// Reads the distinct non-empty application names from the APPS table into the choices of
        /// the application property, then adds that property to the document set. Failures while
        /// reading rows are reported, and the property is still created, possibly with no choices.
        /// </summary>
        private void InitApplicationProperty()
        {
            var applications = new List<string>(0);
            _colTypeSql = new PCDSQLClass();
            _executionReport.AddEntry(ExecutionReportEntryType.Info, "Reading Applications values.");
            _colTypeSql.SetLibrary(_customOptions.LibraryName);
            _colTypeSql.SetDST(_dmDst);
            _colTypeSql.Execute("SELECT docsadm.APPS.APPLICATION FROM docsadm.APPS ");
            try
            {
                int rowCount = _colTypeSql.GetRowCount();
                // Rows are read by moving the cursor with NextRow. A repeated name is kept only
                // once.
                for (int i = 0; i < rowCount; i++)
                {
                    object objectValue = _colTypeSql.GetColumnValue(1);
                    if (objectValue != null && !string.IsNullOrEmpty(objectValue.ToString()) &&
                        !applications.Contains(objectValue.ToString()))
                        applications.Add(objectValue.ToString());
                    _colTypeSql.NextRow();
                }
            }
            catch (Exception exc)
            {
                _executionReport.AddEntry(ExecutionReportEntryType.Warning,
                                          "Failed reading application values. See log for details.");
                Log.WriteLine(LogLevel.Info, LogName, "Failed reading application values.", exc);
            }
            
            // The application property is created only once per process, so a later connection
            // keeps the first library's choices.
            if (DM5Properties.ApplicationProperty == null)
            {
                DM5Properties.ApplicationProperty = new Property("application", "Application", PropertyType.Choice,
                                                                 applications.ToArray()) { Restricted = true };
            }
            if (!DM5PropertySets.DocumentPropertySet.Contains(DM5Properties.ApplicationProperty))
            {
                DM5PropertySets.DocumentPropertySet.AddProperty(DM5Properties.ApplicationProperty);
            }
        }

        /// <summary>
        /// Returns the sets built so far plus the static folder, term and document sets, so calling
        /// it after the crawl gives the complete list. After Close, only the three static sets
        /// remain.
        /// </summary>
        public PropertySet[] GetPropertiesSets()
        {
            List<PropertySet> propertySets = new List<PropertySet>();
            if (_dm5PropertySets != null && _dm5PropertySets.Count > 0)
            {
                propertySets.AddRange(_dm5PropertySets.Values);
            }

            if (!propertySets.Contains(DM5PropertySets.FolderPropertySet))
            {
                propertySets.Add(DM5PropertySets.FolderPropertySet);
            }
            if (!propertySets.Contains(DM5PropertySets.TermPropertySet))
            {
                propertySets.Add(DM5PropertySets.TermPropertySet);
            }
            if (!propertySets.Contains(DM5PropertySets.DocumentPropertySet))
            {
                propertySets.Add(DM5PropertySets.DocumentPropertySet);
            }
            return propertySets.ToArray();
        }

        public EcmView[] GetViews()
        {
            return null;
        }

        /// <summary>
        /// Returns the doc number and name of each document in a file part. It returns null when
        /// the search fails, and GetFolderItems then reads no items from it.
        /// </summary>
        private Dictionary<int, string> SearchContent(string filePartNo)
        {
            IPCDSearch oObj = null;
            try
            {
                oObj = new PCDSearchClass();

                Dictionary<int, string> documents = new Dictionary<int, string>();

                oObj.SetDST(_dmDst);
                oObj.AddSearchLib(_customOptions.LibraryName);
                // The PD_SEARCH object is searched by file part number and returns each document's
                // number and name.
                oObj.SetSearchObject("PD_SEARCH");
                oObj.AddSearchCriteria("PD_FILEPT_NO", filePartNo);
                oObj.AddReturnProperty("DOCNUM");
                oObj.AddReturnProperty("DOCNAME");
                oObj.Execute();
                if (oObj.GetRowsFound() > 0)
                {
                    // NextRow returns 0 when there are no more rows.
                    while (oObj.NextRow() != 0)
                    {
                        // rows containing values of 'DOCNUM' and 'DOCNAME'
                        object number = oObj.GetPropertyValue("DOCNUM");
                        object title = oObj.GetPropertyValue("DOCNAME");
                        int docNumber;
                        if (number != null && title != null && int.TryParse(number.ToString(), out docNumber))
                        {
                            // A doc number seen twice keeps the last name.
                            documents[docNumber] = title.ToString();
                        }
                        else
                        {
                            Log.WriteLine(LogLevel.Debug, LogName, "Found content of file part '{0}' which doesn't match expected pattern:\r\nDocNum: {1}\r\nDocName:{2}",
                                filePartNo, number, title);
                            continue;
                        }
                    }
                }

                return documents;
            }
            catch (Exception exception)
            {
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed retrieving content of file part '{0}'. See logs for details", filePartNo);
                Log.WriteLine(LogLevel.Debug, LogName, "Failed retrieving content of file part '{0}'", filePartNo, exception);
            }
            finally
            {
                if (oObj != null)
                {
                    oObj.ReleaseResults();
                }
                NAR(oObj);
                oObj = null;
            }
            return null;
        }

        private Folder GetFilePlan(Folder parent)
        {
            // The file plan is found as the children of term "0", and the first one is taken as
            // the plan root.
            string name = "0";
            string derivedDescription = "File Plan";
            List<Term> terms = SearchTerms(name, derivedDescription);
            if (terms.Count > 0)
            {
                // The plan's Href is the term system id, which GetTermFolders uses as the parent
                // id for the next level.
                RMFolder filePlanFolder = new RMFolder(parent, terms[0].PD_TERM, terms[0].SYSTEM_ID,
                                                            DM5PropertySets.FolderPropertySet);
                SetItemPropertyValue(filePlanFolder, DM5Properties.TypeProperty, "FilePlan");
                SetItemPropertyValue(filePlanFolder, DM5Properties.IconProperty, 8);

                return filePlanFolder;
            }
            return null;
        }

        /// <summary>
        /// Lists the terms under the parent's Href as term folders, named by PD_TERM with the term
        /// system id as Href. A failed search gives an empty array.
        /// </summary>
        private Folder[] GetTermFolders(Folder parent)
        {
            List<Folder> folders = new List<Folder>();
            // The parent name is used only in failure messages.
            List<Term> terms = SearchTerms(parent.Href,
                                           parent.Name);
            foreach (Term term in terms)
            {
                if (_psi.PausedSignaled)
                {
                    base.WaitOne();
                }

                RMFolder termFolder = new RMFolder(parent, term.PD_TERM, term.SYSTEM_ID,
                                                   DM5PropertySets.TermPropertySet);
                SetItemPropertyValue(termFolder, DM5Properties.TypeProperty, "Term");
                SetItemPropertyValue(termFolder, DM5Properties.IconProperty, 10);
                folders.Add(termFolder);
            }
            return folders.ToArray();
        }

        /// <summary>
        /// Runs lazily: the SQL query executes when the caller enumerates the result. Each box
        /// becomes a term-set folder whose Href is the box's pd_unique and whose Term value is the
        /// parent term's name.
        /// </summary>
        private IEnumerable<Folder> GetBoxFolders(Folder parent)
        {
            IEnumerable<Box> boxes = SearchBoxes(parent.Href,
                                                 parent.Name);
            using (IEnumerator<Box> enumerator = boxes.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Box box = enumerator.Current;
                    if (_psi.PausedSignaled)
                    {
                        WaitOne();
                    }
                    // Make the folder names unique in case of duplicate names as it was done for workspaces
                    string name = parent.GetNameUnusedAtAll(box.PD_TERM);
                    if (name != box.PD_TERM)
                    {
                        Log.WriteLine(LogLevel.Info, LogName, "Duplicate Box '{0}' name exists so renamed to '{1}'.", box.PD_TERM, name);
                        _executionReport.AddEntry(ExecutionReportEntryType.Notice, "Duplicate Box '{0}' name exists so renamed to '{1}'.", box.PD_TERM, name);
                    }

                    RMFolder boxFolder = new RMFolder(parent, name, box.SYSTEM_ID, DM5PropertySets.TermPropertySet);
                    SetItemPropertyValue(boxFolder, DM5Properties.TypeProperty, "Box");
                    SetItemPropertyValue(boxFolder, DM5Properties.IconProperty, 0);
                    SetItemPropertyValue(boxFolder, DM5Properties.TermProperty, parent.Name);
                    yield return boxFolder;
                }
            }
        }

        /// <summary>
        /// Runs lazily, like GetBoxFolders. Each file part gets the property set of its own profile
        /// form, extended with the records-management fields. Its link ids are then resolved
        /// through the lookup tables and the profile's values are copied in.
        /// </summary>
        private IEnumerable<Folder> GetFilePartsFolders(Folder parent)
        {
            IEnumerable<FilePart> fileParts = SearchFileParts(parent.Href);
            using (IEnumerator<FilePart> enumerator = fileParts.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    FilePart filePart = enumerator.Current;
                    if (_psi.PausedSignaled)
                    {
                        WaitOne();
                    }
                    Dictionary<Property, object> fileMetadata;
                    // File parts that share a form share one cached set, so the fields below are
                    // added to that shared set on each pass.
                    PropertySet fileFilePartPropertySet = GetPropertySet(filePart.DOCNUMBER, true, out fileMetadata, null);

                    fileFilePartPropertySet.AddProperty(DM5Properties.VitalRecord);
                    fileFilePartPropertySet.AddProperty(DM5Properties.ProfileProperty);
                    fileFilePartPropertySet.AddProperty(DM5Properties.IconProperty);
                    fileFilePartPropertySet.AddProperty(DM5Properties.TermProperty);
                    fileFilePartPropertySet.AddProperty(DM5Properties.SCHEDULE_NAMEProperty);
                    fileFilePartPropertySet.AddProperty(DM5Properties.ACTION_NAMEProperty);
                    fileFilePartPropertySet.AddProperty(DM5Properties.ROLLOVER_NAMEProperty);
                    fileFilePartPropertySet.AddProperty(DM5Properties.AUTHORITY_NAMEProperty);
                    fileFilePartPropertySet.AddProperty(DM5Properties.Open_dateProperty);
                    fileFilePartPropertySet.AddProperty(DM5Properties.Event_descProperty);
                    fileFilePartPropertySet.AddProperty(DM5Properties.Generic_eventProperty);
                    fileFilePartPropertySet.AddProperty(DM5Properties.Storage_notesProperty);
                    fileFilePartPropertySet.AddProperty(DM5Properties.SectionProperty);



                    // The file part number is both the folder name and its Href, which
                    // GetFolderItems passes to SearchContent.
                    RMFolder folder = new RMFolder(parent, filePart.PD_TERM, filePart.SYSTEM_ID, fileFilePartPropertySet);
                    SetItemPropertyValue(folder, DM5Properties.TypeProperty, "FilePart");
                    // "O" marks an open file part, and any other status uses the closed icon.
                    if (filePart.PD_ACTIVE_STATUS == "O")
                    {
                        SetItemPropertyValue(folder, DM5Properties.IconProperty, 7); // open
                    }
                    else
                    {
                        SetItemPropertyValue(folder, DM5Properties.IconProperty, 11); // closed
                    }
                    string sectionName;
                    // The link ids are resolved through the lookup tables loaded in Connect. An id
                    // with no match leaves the property unset.
                    if (filePart.PD_PTTOSEC_LINK != null && _sectionIdName.TryGetValue((int)filePart.PD_PTTOSEC_LINK, out sectionName)) //Complementary field
                    {
                        SetItemPropertyValue(folder, DM5Properties.SectionProperty, sectionName);
                    }

                    sectionName = null;
                    if (filePart.PD_PTTOSCHED_LINK != null && _scheduleIdName.TryGetValue((int)filePart.PD_PTTOSCHED_LINK, out sectionName))
                    {
                        SetItemPropertyValue(folder, DM5Properties.SCHEDULE_NAMEProperty, sectionName);
                    }
                    sectionName = null;

                    if (filePart.PD_PTTO_ACTION != null && _actionIdName.TryGetValue((int)filePart.PD_PTTO_ACTION, out sectionName))
                    {
                        SetItemPropertyValue(folder, DM5Properties.ACTION_NAMEProperty, sectionName);
                    }
                    sectionName = null;

                    if (filePart.PD_PTTO_AUTHORITY != null && _authorityIdName.TryGetValue((int)filePart.PD_PTTO_AUTHORITY, out sectionName))
                    {
                        SetItemPropertyValue(folder, DM5Properties.AUTHORITY_NAMEProperty, sectionName);
                    }
                    sectionName = null;

                    if (filePart.PD_PTTOROLLOVER != null && _rolloversIdName.TryGetValue((int)filePart.PD_PTTOROLLOVER, out sectionName))
                    {
                        SetItemPropertyValue(folder, DM5Properties.ROLLOVER_NAMEProperty, sectionName);
                    }

                    SetItemPropertyValue(folder, DM5Properties.Storage_notesProperty, filePart.PD_STORAGE_NOTES);
                    SetItemPropertyValue(folder, DM5Properties.Event_descProperty, filePart.PD_EVENT_DESC);
                    SetItemPropertyValue(folder, DM5Properties.Generic_eventProperty, filePart.PD_GENERIC_EVENT);
                    // Parse throws when the date is null or cannot be read. The failure is only
                    // logged, so that one bad date does not lose the whole file part.
                    try
                    {
                        SetItemPropertyValue(folder, DM5Properties.Open_dateProperty, TimeZoneConverter.ConvertToUtc(DateTime.Parse(filePart.PD_POPEN_DATE)));
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine(LogLevel.Debug, "Open date has null value", e);
                    }

                    try
                    {
                        SetItemPropertyValue(folder, DM5Properties.CreatedProperty, TimeZoneConverter.ConvertToUtc(DateTime.Parse(filePart.PD_FCREATE_DATE)));
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine(LogLevel.Debug, "Created date has null value", e);
                    }


                    SetItemPropertyValue(folder, DM5Properties.VitalRecord, filePart.PD_VITAL);
                    SetItemPropertyValue(folder, DM5Properties.ProfileProperty, filePart.PD_PROFILE);
                    // The grandparent is the term above the box and is used as the Term value.
                    if (parent.Parent != null)
                    {
                        SetItemPropertyValue(folder, DM5Properties.TermProperty, parent.Parent.Name);
                    }

                    // The profile's own values are applied after the records-management fields.
                    foreach (KeyValuePair<Property, object> propertyValue in fileMetadata)
                    {
                        SetItemPropertyValue(folder, propertyValue.Key, propertyValue.Value);
                    }
                    yield return folder;
                }
            }

        }

        /// <summary>
        /// Runs an RMSEARCH for the terms below termSystemId, sorted by term code. A row with a
        /// missing value throws on ToString and is reported and skipped. A failure of the whole
        /// search returns the terms read so far.
        /// </summary>
        private List<Term> SearchTerms(string termSystemId, string name)
        {
            IPCDSearch oObj = null;
            var terms = new List<Term>();
            try
            {
                oObj = new PCDSearchClass();
                oObj.SetSearchObject("RMSEARCH");
                oObj.SetDST(_dmDst);
                oObj.AddSearchLib(_customOptions.LibraryName);
                oObj.AddSearchCriteria("%EXPLORER_TERMS", termSystemId);
                oObj.AddReturnProperty("T.SYSTEM_ID");
                oObj.AddReturnProperty("T.PD_TERM");
                oObj.AddReturnProperty("T.PD_TERM_CODE");
                oObj.AddReturnProperty("T.PD_SCOPE_NOTES");
                oObj.AddOrderByProperty("T.PD_TERM_CODE", 1);
                oObj.Execute();
                if (oObj.GetRowsFound() > 0)
                {
                    while (oObj.NextRow() != 0)
                    {
                        try
                        {
                            if (_psi.PausedSignaled)
                            {
                                WaitOne();
                            }

                            var term = new Term();
                            term.SYSTEM_ID = oObj.GetPropertyValue("T.SYSTEM_ID").ToString();
                            term.PD_TERM = oObj.GetPropertyValue("T.PD_TERM").ToString();
                            term.PD_TERM_CODE = oObj.GetPropertyValue("T.PD_TERM_CODE").ToString();
                            term.PD_SCOPE_NOTES = oObj.GetPropertyValue("T.PD_SCOPE_NOTES").ToString();
                            terms.Add(term);
                        }
                        catch(Exception exc)
                        {
                        _executionReport.AddEntry(ExecutionReportEntryType.Warning,
                                                  "Failed reading term. See log for details.");
                        Log.WriteLine(LogLevel.Info, LogName, "Failed reading term values.", exc);
                        }
                    }
                }

                return terms;
            }
            catch (Exception exception)
            {
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed retrieving sub terms term '{0}'. See logs for details", name);
                Log.WriteLine(LogLevel.Debug, LogName,
                              "Failed retrieving fileparts of box '{0}' (Term System Id: {1})", name,
                              termSystemId, exception);
            }
            finally
            {
                if (oObj != null)
                {
                    oObj.ReleaseResults();
                }
                NAR(oObj);
                oObj = null;
            }
            return terms;
        }

        /// <summary>
        /// Reads the boxes filed under a term by joining the tree relation table with file parts.
        /// An exception stops reading, and the boxes gathered so far are returned.
        /// </summary>
        private IEnumerable<Box> SearchBoxes(string termSystemId, string name)
        {
            var resultList = new List<Box>();
            var ids = new Hashtable();
            // Rows are joined through the tree relation, so one box can appear several times. Only
            // the first row for each pd_unique is kept.
            string sql = "SELECT DISTINCT a.pd_unique,b.pd_file_no,b.pd_file_name FROM docsadm.pd_tree_related a, docsadm.pd_file_part b WHERE a.pd_rel2file_link = b.system_id AND b.pd_pttoterm_link = '" + EscapeSqlValue(termSystemId) + "'";
            _colTypeSql = new PCDSQLClass();
            _colTypeSql.SetLibrary(_customOptions.LibraryName);
            _colTypeSql.SetDST(_dmDst);
            _colTypeSql.Execute(sql);
            try
            {
                int rowCount = _colTypeSql.GetRowCount();
                for (int i = 0; i < rowCount; i++)
                {
                    if (_psi.PausedSignaled)
                    {
                        WaitOne();
                    }
                    var sysid = _colTypeSql.GetColumnValue(1).ToString();
                    var fileNo = _colTypeSql.GetColumnValue(2).ToString();
                    var fileName = _colTypeSql.GetColumnValue(3).ToString();
                    
                    if (!ids.ContainsKey(sysid))
                        ids.Add(sysid, fileNo);
                    else
                    {
                        Log.WriteLine(LogLevel.Debug, LogName, "Box with this id has already been added. File number '{0}' has been escaped because it does not belong to its parent box '{1}'", fileNo, fileName);
                        // The cursor is advanced before continue, because continue skips the
                        // NextRow at the end of the loop.
                        _colTypeSql.NextRow();
                        continue;
                    }
                    var box = new Box
                    {
                        SYSTEM_ID = sysid.ToString(),
                        PD_TERM = fileNo + "-" + fileName,
                        PD_FILE_NO = fileNo.ToString()
                    };

                    resultList.Add(box);
                    _colTypeSql.NextRow();
                }
            }
            catch (Exception exception)
            {
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed retrieving boxes of term '{0}'. See logs for details", name);
                Log.WriteLine(LogLevel.Debug, LogName, "Failed retrieving boxes of term '{0}' (Term System Id: {1})", name, termSystemId, exception);
            }
            return resultList;
        }

        /// <summary>
        /// Runs an RMSEARCH for the file parts of a box and copies each row into a FilePart. A row
        /// with a missing name, number, status or part name throws on ToString and is reported and
        /// skipped. Optional values stay unset when null.
        /// </summary>
        private IEnumerable<FilePart> SearchFileParts(string box)
        {
            IPCDSearch oObj = null;
            var resultList = new List<FilePart>();
            try
            {
                oObj = new PCDSearchClass();
                oObj.SetSearchObject("RMSEARCH");
                oObj.SetDST(_dmDst);
                oObj.AddSearchLib(_customOptions.LibraryName);
                oObj.AddSearchCriteria("%EXPLORER_PARTS", box);
                // Closed file parts are included along with open ones.
                oObj.AddSearchCriteria("%CLOSED_FILES", "Y");
                oObj.AddReturnProperty("PD_FILE_NAME");
                oObj.AddReturnProperty("PD_FILE_NO");
                oObj.AddReturnProperty("PD_FILEPT_NO");
                oObj.AddReturnProperty("PD_PART_NO");
                oObj.AddReturnProperty("PD_PART_NAME");
                oObj.AddReturnProperty("DOCNUMBER");
                oObj.AddReturnProperty("PD_ACTIVE_STATUS");
                oObj.AddReturnProperty("PD_STORAGE_NOTES");
                oObj.AddReturnProperty("PD_EVENT_DESC");
                oObj.AddReturnProperty("PD_GENERIC_EVENT");               
                oObj.AddReturnProperty("PD_POPEN_DATE");
                oObj.AddReturnProperty("PD_FCREATE_DATE");          
                oObj.AddReturnProperty("PD_PTTOSEC_LINK");
                oObj.AddReturnProperty("PD_PTTOSCHED_LINK");
                oObj.AddReturnProperty("PD_PTTO_AUTHORITY");
                oObj.AddReturnProperty("PD_PTTO_ACTION");
                oObj.AddReturnProperty("PD_PTTOROLLOVER");
                oObj.AddReturnProperty("PD_VITAL");
                oObj.AddReturnProperty("PD_PROFILE");                
                oObj.Execute();
                if (oObj.GetRowsFound() > 0)
                {
                    while (oObj.NextRow() != 0)
                    {
                        try
                        {
                            if (_psi.PausedSignaled)
                            {
                                WaitOne();
                            }

                            var profileObj = oObj.GetPropertyValue("PD_PROFILE");
                            var fileNoObj = oObj.GetPropertyValue("PD_FILE_NO");
                            var fileptObj = oObj.GetPropertyValue("PD_FILEPT_NO");
                            var partNameObj = oObj.GetPropertyValue("PD_PART_NAME");
                            var docNumberObj = oObj.GetPropertyValue("DOCNUMBER");
                            var activeObj = oObj.GetPropertyValue("PD_ACTIVE_STATUS");
                            var vitalObj = oObj.GetPropertyValue("PD_VITAL");
                            // The file part number serves as both the id and the name, and
                            // SearchContent later searches by this same number.
                            var fileName = new FilePart
                            {
                                SYSTEM_ID = fileptObj.ToString(),
                                PD_TERM = fileptObj.ToString(),
                                PD_FILE_NO = fileNoObj.ToString(),
                                PD_PART_NAME = partNameObj.ToString(),
                                PD_ACTIVE_STATUS = activeObj.ToString(),
                                PD_VITAL = IsVitalRecord(vitalObj)
                            };

                            // Profile and doc number keep their defaults when the value is missing
                            // or not numeric.
                            int intData;
                            if (profileObj != null && int.TryParse(profileObj.ToString(), out intData))
                            {
                                fileName.PD_PROFILE = intData;
                            }
                            if (docNumberObj != null && int.TryParse(docNumberObj.ToString(), out intData))
                            {
                                fileName.DOCNUMBER = intData;
                            }
                            object partValue = oObj.GetPropertyValue("PD_STORAGE_NOTES");
                            if (partValue != null)
                            {
                                fileName.PD_STORAGE_NOTES = partValue.ToString();
                            }
                            partValue = oObj.GetPropertyValue("PD_EVENT_DESC");
                            if (partValue != null)
                            {
                                fileName.PD_EVENT_DESC = partValue.ToString();
                            }
                            partValue = oObj.GetPropertyValue("PD_GENERIC_EVENT");
                            if (partValue != null)
                            {
                                fileName.PD_GENERIC_EVENT = partValue.ToString();
                            }
                           
                            partValue = oObj.GetPropertyValue("PD_POPEN_DATE");
                            if (partValue != null)
                            {
                                fileName.PD_POPEN_DATE = partValue.ToString();
                            }
                            partValue = oObj.GetPropertyValue("PD_FCREATE_DATE");
                            if (partValue != null)
                            {
                                fileName.PD_FCREATE_DATE = partValue.ToString();
                            }

                            // Link ids that are null or not numeric stay null, and
                            // GetFilePartsFolders then leaves the matching property unset.
                            fileName.PD_PTTOSEC_LINK = ParseIntValue(oObj.GetPropertyValue("PD_PTTOSEC_LINK"));
                            fileName.PD_PTTOSCHED_LINK = ParseIntValue(oObj.GetPropertyValue("PD_PTTOSCHED_LINK"));
                            fileName.PD_PTTO_AUTHORITY = ParseIntValue(oObj.GetPropertyValue("PD_PTTO_AUTHORITY"));
                            fileName.PD_PTTO_ACTION = ParseIntValue(oObj.GetPropertyValue("PD_PTTO_ACTION"));
                            fileName.PD_PTTOROLLOVER = ParseIntValue(oObj.GetPropertyValue("PD_PTTOROLLOVER"));

                            resultList.Add(fileName);
                        }
                        catch(Exception exc)
                        {
                            _executionReport.AddEntry(ExecutionReportEntryType.Warning,
                                                  "Failed reading file part. See log for details.");
                            Log.WriteLine(LogLevel.Info, LogName, "Failed reading file part values.", exc);
                        }
                    }
                }

                return resultList;
            }
            catch (Exception exception)
            {
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed retrieving fileparts of box '{0}'. See logs for details", box);
                Log.WriteLine(LogLevel.Debug, LogName, "Failed retrieving fileparts of box '{0}'", box, exception);
            }
            finally
            {
                if (oObj != null)
                {
                    oObj.ReleaseResults();
                }
                NAR(oObj);
                oObj = null;
            }
            return resultList;
        }

        /// <summary>
        /// For example, the number 42 and the text 42 both give 42, while null, empty text or abc
        /// give null.
        /// </summary>
        private int? ParseIntValue(object val)
        {
            int intVal;
            if (val != null && int.TryParse(val.ToString(), out intVal))
            {
                return intVal;
            }
            return null;
        }

        /// <summary>
        /// Only exactly Y counts as vital; y, Yes or null give false.
        /// </summary>
        private bool IsVitalRecord(object val)
        {
            return val != null && val.ToString() == "Y";
        }
        
        private void InitSectionIdAndName()
        {
            // Sections are keyed by system id and named by their section code rather than a name.
            _sectionIdName = new Dictionary<int, string>();
            GetTwoColValues("select docsadm.PD_SECTION.system_id,docsadm.PD_SECTION.pd_section_code from docsadm.PD_SECTION", ref _sectionIdName);
        }

        private void InitScheduleIdAndName()
        {
            // Maps each schedule's system id to its schedule name. The authority, action and
            // rollover tables below are loaded the same way.
            _scheduleIdName = new Dictionary<int, string>();
            GetTwoColValues("select docsadm.PD_SCHEDULE.system_id,docsadm.PD_SCHEDULE.PD_SCHEDULE_NAME from docsadm.PD_SCHEDULE", ref _scheduleIdName);
        }

        private void InitAuthorityIdAndName()
        {
            _authorityIdName = new Dictionary<int, string>();
            GetTwoColValues("select docsadm.PD_AUTHORITY.system_id,docsadm.PD_AUTHORITY.PD_AUTHORITY_NAME from docsadm.PD_AUTHORITY", ref _authorityIdName);
        }

        private void InitActionIdAndName()
        {
            _actionIdName = new Dictionary<int, string>();
            GetTwoColValues("select docsadm.PD_ACTION.system_id,docsadm.PD_ACTION.PD_ACTION_NAME from docsadm.PD_ACTION", ref _actionIdName);
        }

        private void InitRolloversIdAndName()
        {
            _rolloversIdName = new Dictionary<int, string>();
            GetTwoColValues("select docsadm.PD_FILE_ROLLOVERS.system_id,docsadm.PD_FILE_ROLLOVERS.PD_ROLLOVER_NAME from docsadm.PD_FILE_ROLLOVERS", ref _rolloversIdName);
        }  

        /// <summary>
        /// Builds one folder for each user-scope registry row belonging to any user other than the
        /// current one. A failure reports a warning and returns the folders built so far.
        /// </summary>
        private Folder[] GetUserLoginWorkSpaces(Folder parent)
        {
            var userWorkspaces = new List<Folder>();
            string currentUserName = string.Empty;
             try
            {
                currentUserName = _applicationSession.CurrentLibrary.UserName;
                Log.WriteLine(LogLevel.Info, LogName, "Login Username of current ApplicationSession of the DM5 is: '{0}'", currentUserName);
                int systemId;
                if (currentUserName == null)
                {
                    systemId = 0;
                    Log.WriteLine(LogLevel.Info, LogName,
                                  "Found null value in the Username of current ApplicationSession. Set systemId = 0. So, that all Users Personal Workspaces will be retrieved.");
                }
                else
                {
                    // The current user's people system id, or 0 when the user name is null.
                    systemId = GetUserSystemID(currentUserName);
                    Log.WriteLine(LogLevel.Info, LogName, "SystemId of the current user is: '{0}' ", systemId);
                }

                // Lists the workspace registry entries of every user other than the current one.
                // The current user's workspaces are reached through the Workspaces root instead.
                string sql = "SELECT system_id,data,entityid FROM docsadm.registry WHERE entityscope='USER' AND ENTITYID IN (SELECT system_id  FROM docsadm.people where system_id!=" + systemId + ")";
                _colTypeSql = new PCDSQLClass(); // A new SQL object must be instantiated
                _colTypeSql.SetLibrary(_customOptions.LibraryName);
                _colTypeSql.SetDST(_dmDst);
                _colTypeSql.Execute(sql);

                // Loop through all rows in results
                for (int i = 0; i < _colTypeSql.GetRowCount(); i++)
                {
                    if (_psi.PausedSignaled)
                    {
                        base.WaitOne();
                    }
                    // for each property value from database
                    object name = _colTypeSql.GetColumnValue(1);
                    object username = _colTypeSql.GetColumnValue(2);
                    object entityId = _colTypeSql.GetColumnValue(3);
                    // The folder is named as user data followed by the registry id in brackets,
                    // and the user's entity id becomes the Href used below.
                    var personalWorkspaceFolder = new DMUserWorkspaceFolder(parent, username + "(" + name + ")", name.ToString(), entityId.ToString(), DM5PropertySets.FolderPropertySet);
                    // AddPropertyValue is called directly, without the trimming and empty checks
                    // of SetItemPropertyValue.
                    personalWorkspaceFolder.AddPropertyValue(DM5Properties.TypeProperty, "Personal Workspaces");
                    personalWorkspaceFolder.AddPropertyValue(DM5Properties.IconProperty, 12);
                    userWorkspaces.Add(personalWorkspaceFolder);
                    // Advance the current row
                    _colTypeSql.NextRow();
                }
                Log.WriteLine(LogLevel.Info, LogName, string.Format("Found '{0}' number of Users Personal Workspaces.", userWorkspaces.Count));
            }
            catch (Exception exc)
            {
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed getting Users Personal Workspaces. Please see logs for details");
                Log.WriteLine(LogLevel.Info, LogName, string.Format("Failed getting Users Personal Workspaces" , exc));
            }

            return userWorkspaces.ToArray();
        }

        /// <summary>
        /// Builds a folder for each workspace in a user's registry entries. Rows are read in groups
        /// of three per workspace. In the first row, the data is the name and the entity id is the
        /// workspace registry id; the second row's data is the description and the third's is the
        /// date.
        /// </summary>
        private Folder[] GetPersonalWorkspaces(Folder parent, string userId)
        {
            var subFolders = new List<DM5Folder>();
            //Getting name, date and description of each workspace owned by the user.
            string sql = "SELECT data,entityid FROM docsadm.registry WHERE name in ('NAME','DESCRIPTION','DATE') AND entityid in " +
                         "  (SELECT system_id FROM docsadm.registry WHERE   entityid = " + userId + " ) ORDER BY entityid,system_id";
            _colTypeSql = new PCDSQLClass();
            _colTypeSql.SetLibrary(_customOptions.LibraryName);
            _colTypeSql.SetDST(_dmDst);
            _colTypeSql.Execute(sql);

            // Read the Workspaces of user
            for (int i = 0; i < _colTypeSql.GetRowCount(); i = i + 3)
            {
                if (_psi.PausedSignaled)
                {
                    base.WaitOne();
                }
                // Loop through all rows in results. Each workspace has three properties
                object id = _colTypeSql.GetColumnValue(1);
                var resultsitr = _colTypeSql.GetColumnValue(2);
                _colTypeSql.NextRow();
                var descitr = _colTypeSql.GetColumnValue(1);
                _colTypeSql.NextRow();
                var dateitr = _colTypeSql.GetColumnValue(1);

                string strNameOfFolder = id.ToString();

                string name = parent.GetUnusedName(strNameOfFolder, strNameOfFolder + " {0}", true);
                // For example, library LIB and registry id 101 give DOCSOPEN!Ws\LIB\101, which is
                // both the BC id opened below and the folder's Href.
                string hrefstring = string.Format("DOCSOPEN!Ws\\{0}\\{1}", _customOptions.LibraryName, resultsitr);
                IBCObject dm5Folder = _coreSession.ObjectByID(hrefstring);
                DM5Object item = DM5Object.BuildFromBCObject(_coreSession.SID, dm5Folder);

                var dm5subFolder = new DM5Folder(parent, name, item, hrefstring, DM5PropertySets.FolderPropertySet);
                var dateCreated = DateTime.MinValue;
                try
                {
                    // Dates are stored as MM/dd/yyyy. If that fails, the current culture is tried,
                    // and DateTime.MinValue is used when both fail.
                    dateCreated = DateTime.ParseExact(dateitr.ToString(), "MM/dd/yyyy", CultureInfo.InvariantCulture);
                }
                catch
                {
                    DateTime.TryParse(dateitr.ToString(), out dateCreated);
                }
                // If both parses fail, DateTime.MinValue is converted and stored.
                dm5subFolder.AddPropertyValue(DM5Properties.CreatedProperty, TimeZoneConverter.ConvertToUtc(dateCreated));
                dm5subFolder.AddPropertyValue(DM5Properties.DescriptionProperty, descitr);
                SetItemPropertyValue(dm5subFolder, DM5Properties.TypeProperty, "Workspace");
                SetItemPropertyValue(dm5subFolder, DM5Properties.IconProperty, 2);

                subFolders.Add(dm5subFolder);
                // Advance the current row
                _colTypeSql.NextRow();
            }
            //DM library subfolder in workspaces folder
            if (parent is DMUserWorkspaceFolder)
            {
                var library = new DMLibraryFolder(parent, "DM Library", ((DMUserWorkspaceFolder)parent).UserId,
                                                      DM5PropertySets.FolderPropertySet);
                SetItemPropertyValue(library, DM5Properties.TypeProperty, "DMLibrary");
                SetItemPropertyValue(library, DM5Properties.IconProperty, 12);
                subFolders.Add(library);
            }

            return subFolders.ToArray();
        }
        
        /// <summary>
        /// Reads the first people row for the login. Convert.ToInt32 gives 0 for a null value.
        /// </summary>
        private int GetUserSystemID(string username)
        {
            string sql = "SELECT system_id  FROM docsadm.people where user_id = '" + EscapeSqlValue(username) + "'";
            _colTypeSql = new PCDSQLClass();
            _colTypeSql.SetLibrary(_customOptions.LibraryName);
            _colTypeSql.SetDST(_dmDst);
            _colTypeSql.Execute(sql);

            return Convert.ToInt32(_colTypeSql.GetColumnValue(1));
        }

        /// <summary>
        /// Returns the system id of the named application, or 0 when the value is null.
        /// </summary>
        private int GetApplicationTypeID(string applicationType)
        {
            string sql = "SELECT SYSTEM_ID FROM docsadm.apps WHERE application='" + EscapeSqlValue(applicationType) + "'";
            _colTypeSql = new PCDSQLClass();
            _colTypeSql.SetLibrary(_customOptions.LibraryName);
            _colTypeSql.SetDST(_dmDst);
            _colTypeSql.Execute(sql);

            return Convert.ToInt32(_colTypeSql.GetColumnValue(1));           
        }

        /// <summary>
        /// Gets Things that are in the library 
        /// </summary>
        /// <returns>
        /// Collection of items in the library
        /// </returns>
        private Item[] GetDMLibraryItems(Folder parent)
        {
            // The Href is the user's people system id and is used as the typist in the queries
            // below.
            string id = parent.Href;
            Log.WriteLine(LogLevel.Info, LogName, "Starting to fetch documents in Library '{0}' for the user '{1}'.", parent.Name, id);
            string sql = string.Empty;
            _colTypeSql = new PCDSQLClass();
            _colTypeSql.SetLibrary(_customOptions.LibraryName);
            _colTypeSql.SetDST(_dmDst);
            var usedFolderNames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            var linkDocNums = new List<string>();

            int rowCount;
            // GetDBVendor returns 5 for Oracle. That path does not use the registry join and
            // filters linked documents in code instead.
            if (_colTypeSql.GetDBVendor() == OracleDbVendor)
            {
                Log.WriteLine(LogLevel.Info, LogName, "Going to query the Oracle database to extract orphan document");
                // Getting list of linked documents
                string linkSql = "Select data from docsadm.registry where name='LINKID'";
                // On this vendor the link ids are read first, so the rows below can be filtered in
                // code.
                _colTypeSql.Execute(linkSql);
                for (int indexOfRow = 0; indexOfRow < _colTypeSql.GetRowCount(); indexOfRow++)
                {
                    try
                    {
                        if (_psi.PausedSignaled)
                        {
                            base.WaitOne();
                        }
                        linkDocNums.Add(_colTypeSql.GetColumnValue(1).ToString());
                        _colTypeSql.NextRow();
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine(LogLevel.Info, LogName, "Could not add data to the list", e);
                    }
                }

                // The query selects documents typed by this user that are neither folders nor
                // filed in a file part. A profile without a file part is treated as 0 for the
                // join.
                sql = "SELECT p.docnumber,p.docname,p.system_id,p.typist FROM docsadm.profile p LEFT OUTER JOIN " 
                    + "(SELECT system_id,pd_part_no FROM docsadm.pd_file_part) pfp on pfp.system_id = NVL(p.pd_file_part,0) "
                    + string.Format("WHERE p.typist={0} and p.application!={1} and p.pd_obj_type=0 ", id, _folderAppId) // exclude legacy folders
                    + "and pfp.pd_part_no is null ";
            }
            else
            {
                sql = "SELECT p.docnumber,p.docname,p.system_id,p.typist FROM docsadm.profile p LEFT OUTER JOIN "
                    + "(SELECT data FROM docsadm.registry WHERE name='LINKID') r on cast(data as nvarchar(50))=cast(p.docnumber as nvarchar(50)) " // linked documents are excluded by joining the registry table
                    + "LEFT OUTER JOIN (SELECT system_id,pd_part_no FROM docsadm.pd_file_part) pfp on pfp.system_id = ISNULL(p.pd_file_part,0) "
                    + string.Format("WHERE p.typist={0} and p.application!={1} and p.pd_obj_type=0 ", id, _folderAppId) // exclude legacy folders
                    + "and r.data is null and pfp.pd_part_no is null ";
            }

            _colTypeSql.Execute(sql);
            // A query error is only logged, and the rows below are then whatever the object
            // reports.
            if (_colTypeSql.ErrDescription != string.Empty)
            {
                Log.WriteLine(LogLevel.Info, LogName, " SQL query could not return required result,Error Message '{0}' Error Number:'{1}'",
                    _colTypeSql.ErrDescription, _colTypeSql.ErrNumber);
            }

            // Rows are copied into lists before any profile is opened. GetItems runs helpers that
            // replace _colTypeSql, which would lose this cursor.
            rowCount = _colTypeSql.GetRowCount();
            var docNumberVar = new List<string>();
            var sysIdvar = new List<int>();
            var docNamevar = new List<string>();

            for (int i = 0; i < rowCount; i++)
            {
                object docnum = null;
                try
                {
                    if (_psi.PausedSignaled)
                    {
                        base.WaitOne();
                    }
                    // for each property value from database
                    docnum = _colTypeSql.GetColumnValue(1);

                    // Linked document numbers are removed here, which on Oracle replaces the join
                    // the SQL Server query uses.
                    if (docnum == null || string.IsNullOrEmpty(docnum.ToString()) || linkDocNums.Contains(docnum.ToString()))//exclude NULLs and linked documents
                    {
                        _colTypeSql.NextRow();
                        continue;
                    }
                    docNumberVar.Add(docnum.ToString());
                    docNamevar.Add(_colTypeSql.GetColumnValue(2).ToString());
                    // A system id that is not a number throws; the row is reported, and the cursor
                    // still advances below.
                    sysIdvar.Add(int.Parse(_colTypeSql.GetColumnValue(3).ToString()));
                }
                catch (Exception erm)
                {
                    _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed getting document information from the Library '{0}'. DocNum = '{1}'. Please see logs for details",
                        parent.Name, docnum);
                    Log.WriteLine(LogLevel.Info, LogName, "Failed getting document information from the Library'{0}'. DocNum = '{1}'", parent.Name, docnum, erm);
                }

                _colTypeSql.NextRow();
            }
            Log.WriteLine(LogLevel.Info, LogName, "Found '{0}' number of document in Library '{1}' of the user '{2}'.", docNumberVar.Count, parent.Name, id);
            Log.WriteLine(LogLevel.Info, LogName, "Retrieving documents from the Library '{0}' of the user '{1}'.", parent.Name, id);
            var items = new List<Item>();
            for (int indexOfDocs = 0; indexOfDocs < docNumberVar.Count; indexOfDocs++)
            {
                try
                {
                    if (_psi.PausedSignaled)
                    {
                        base.WaitOne();
                    }
                    // The DM object is built from the copied row, so GetItems creates DM5Document
                    // items, as it does for BC-enumerated folders.
                    DM5Object item = DM5Object.BuildFrom(sysIdvar[indexOfDocs], docNumberVar[indexOfDocs], docNamevar[indexOfDocs]);
                    // One name map serves the whole library, so same-named documents get (1) and
                    // (2) suffixes.
                    IEnumerable<Item> docItems = GetItems(parent, int.Parse(docNumberVar[indexOfDocs].ToString()), usedFolderNames, item, docNamevar[indexOfDocs].ToString(), parent.Href);
                    items.AddRange(docItems);

                }
                catch (Exception erm)
                {
                    _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed getting document of Library '{0}'. DocNum = '{1}'. Please see logs for details",
                        parent.Name, docNumberVar[indexOfDocs]);
                    Log.WriteLine(LogLevel.Info, LogName, "Failed getting document of Library '{0}'. DocNum = '{1}'", parent.Name, docNumberVar[indexOfDocs], erm);
                }
            }

            Log.WriteLine(LogLevel.Info, LogName, "Finished retrieving documents from the Library '{0}' for the user '{1}'.", parent.Name, id);
            return items.ToArray();
        }        
        #endregion IEcmXmlStoreExporter Members

        /// <summary>
        /// A null bcObject enumerates the session's home collection. The caller must release the
        /// enumerator it gets back.
        /// </summary>
        private IBCEnumObjects EnumContentsObjects(IBCObject bcObject)
        {
            // bcObject = null:   returns subfolders of home folder
            // a valid bcObject:  returns subcollections/docucuments of this collection

            BCCoreCtx context = null;
            try
            {
                context = new BCCoreCtxClass();
                // Setting the UIContext parameter to contents selects the collection's contents
                // for the enumeration.
                context.RegisterVariantParam("UIContext", "contents");
                if (bcObject != null)
                {
                    return bcObject.EnumChildObjects(context);
                }

                // With no session, a null enumerator is returned.
                return _coreSession == null ? null : _coreSession.EnumChildObjects(context);
            }
            finally
            {
                // The context is released in the finally block, after EnumChildObjects has
                // returned the enumerator.
                NAR(context);
                context = null;
            }
        }

        /// <summary>
        /// Returns a fixed set of standard fields plus any custom filter properties from the
        /// customFilterPropertySection config section. An entry that cannot be built is skipped,
        /// and a failed section read leaves only the standard fields.
        /// </summary>
        public PropertySet GetFilterFields()
        {
            PropertySet propertySet = new PropertySet("filter", "Filter", false);

            propertySet.AddProperty(DM5Properties.ModifiedProperty);
            propertySet.AddProperty(DM5Properties.CreatedByProperty);
            propertySet.AddProperty(DM5Properties.ModifiedByProperty);
            propertySet.AddProperty(DM5Properties.StorageTypeProperty);
            propertySet.AddProperty(DM5Properties.StatusProperty);
            propertySet.AddProperty(DM5Properties.ApplicationProperty);
            propertySet.AddProperty(DM5Properties.DocNumberProperty);
            propertySet.AddProperty(DM5Properties.Typist);
            propertySet.AddProperty(DM5Properties.Author);

            try
            {
                // Here we add the filter fields which are available in the app.config

                var customFilterProperties = ConfigurationManager.GetSection("customFilterPropertySection") as CustomFilterSection;

                if (customFilterProperties != null)
                {
                    foreach (FilterPropertyElement filterPropertyElement in customFilterProperties.FilterProperties)
                    {
                        Property migrationProperty = CreateCustomFilterProperty(filterPropertyElement);

                        if (migrationProperty != null)
                        {
                            propertySet.AddProperty(migrationProperty);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogLevel.Debug, LogName, "Failed to load the custom filter in Exporter.", exc);
            }

            return propertySet;
        }

        public string GetFilterXmlForItem(Item item)
        {
            return string.Empty;
        }

        /// <summary>
        /// The Type attribute must name a PropertyType member with exact case, for example Boolean.
        /// Any other text throws, which is logged and gives null. Listed choices make a choice
        /// list; with none, a plain property is created.
        /// </summary>
        private Property CreateCustomFilterProperty(FilterPropertyElement element)
        {
            try
            {
                PropertyType type = (PropertyType)Enum.Parse(typeof(PropertyType), element.Type, false);

                if (element.Choices.Count > 0)
                {
                    List<object> choices = new List<object>();
                    foreach (ChoiceElement choiceElement in element.Choices)
                    {
                        choices.Add(choiceElement.choice);
                    }

                    return new Property(element.Id, element.Name,
                                               type, choices.ToArray());
                }

                return new Property(element.Id, element.Name, type);
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogLevel.Debug, LogName, "Failed to create Custom Property {0} for the filter.",
                    element.Name, exc);
            }

            return null;
        }

        /// <summary>
        /// Downloads one version of a document through its profile and copies the file to
        /// destinationPath combined with filename. Returns false on a download error code or on any
        /// exception; errorMessage is set only for exceptions.
        /// </summary>
        public bool DownloadItem(Folder parent, Item item, string destinationPath, string filename,
                                 out string errorMessage)
        {
            // A pause blocks here before any work starts.
            if (_psi.PausedSignaled)
            {
                base.WaitOne();
            }

            errorMessage = string.Empty;

            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (destinationPath == null)
            {
                throw new ArgumentNullException("destinationPath");
            }

            if (filename == null)
            {
                throw new ArgumentNullException("filename");
            }

            // Only items created by GetItems can be downloaded, because the doc number and version
            // label are read from them.
            if (!(item is DM5Document || item is RMDocument))
            {
                throw new ArgumentException("item");
            }
            int docNumber;
            string name;
            string version;
            DM5Document dm5Version = item as DM5Document;
            if(dm5Version != null)
            {
                docNumber = dm5Version.DocNumber;
                name = dm5Version.Name;
                // DM5Version is the label given when the item was built, and it selects the
                // version below.
                version = dm5Version.DM5Version;
            }
            else
            {
                RMDocument rmDoc = item as RMDocument;
                docNumber = rmDoc.DocNumber;
                name = rmDoc.Name;
                version = rmDoc.DM5Version;
            }

            IVersion cVersion = null;
            IProfile profile = null;

            try
            {
                string fileName = Path.Combine(destinationPath, filename);

                _executionReport.AddEntry(ExecutionReportEntryType.Info, "Downloading item {0} to {1} ", item.Href,
                                          item.Name);
                Log.WriteLine(LogLevel.Debug, LogName, "Retrieving item '{0}' from '{1}'", item.Name, item.Href);

                profile = (IProfile)new ProfileClass();
                profile.SetDocument(_customOptions.LibraryName, docNumber);

                // The version is looked up by its label, which is the same label stored on the
                // document when it was built.
                cVersion = profile.Versions[version];
                // A non-zero result means the download failed, and the item is reported as not
                // downloaded without an error message.
                if (cVersion.DownloadFile(null) != 0)
                {
                    return false;
                }


                // The file size is recorded on the item before the copy, so it is set even if the
                // copy then fails.
                if (File.Exists(cVersion.FilePath))
                {
                    FileInfo info = new FileInfo(cVersion.FilePath);
                    var fileSize = info.Length;
                    SetItemPropertyValue(item, DM5Properties.FileSize, fileSize);
                }
                // File.Copy throws when the target already exists. The catch below then reports
                // failure and returns false.
                File.Copy(cVersion.FilePath, fileName);

                Log.WriteLine(LogLevel.Debug, LogName, "Successfully downloaded item '{0}' at '{1}' as '{2}'", name,
                              destinationPath, filename);
            }
            catch (Exception exc)
            {
                errorMessage = "Failed to download";
                ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed downloading item '{0}'", item.Name);
                Log.WriteLine(LogLevel.Info, this, "Failed downloading item '{0}' from '{1}'. Item might be corrupted.", item.Name, item.Href, exc);
                return false;
            }
            finally
            {
                NAR(cVersion);
                cVersion = null;
                NAR(profile);
                profile = null;
            }

            return true;
        }
        public bool DownloadAttachments(Item item, string destinationBasePath, string destinationFolder,
                                        bool useRealNames)
        {
            return true;
        }

        public bool DownloadItem(string uniqueId, string destinationPath, string filename)
        {
            throw new NotSupportedException("The method or operation is not supported.");
        }

        public bool DownloadAttachment(string itemId, string attachmentId, string destinationPath, string filename)
        {
            throw new NotSupportedException("The method or operation is not supported.");
        }

        public ExecutionReport.IExecutionReport ExecutionReport
        {
            get { return _executionReport; }
        }

        /// <summary>
        /// A paused worker is resumed first, so it can wake up and see the stop signal.
        /// </summary>
        public ExecutionReport.IExecutionReport Stop()
        {
            if (_psi.PausedSignaled)
            {
                Resume();
            }
            // The flag is set under the same lock that Pause and Resume use.
            lock (_psi)
            {
                _psi.SignalStop();
            }
            _executionReport.AddEntry(ExecutionReportEntryType.Error, "Execution stopped by user");
            return _executionReport;
        }

        public ImageList IconsImageList
        {
            get { return DM5ImageList.ImageList; }
        }

        /// <summary>
        /// Documents and null items use index 0. Folders use their stored icon value, or 0 when
        /// none was set.
        /// </summary>
        public int GetImageListIconIndex(Item item)
        {
            if (item == null)
            {
                return 0;
            }

            if (item is Folder)
            {
                object icon = item.GetPropertyValue(DM5Properties.IconProperty);

                if (icon == null)
                {
                    return 0;    // Default icon
                }

                // The icon value is always stored as an int by this class, so the cast relies on
                // that.
                int imageListIndex = (int)icon;

                return imageListIndex;
            }

            return 0;
        }

        /// <summary>
        /// The type number is used directly as the image index.
        /// </summary>
        public int GetImageListIconIndex(int itemType)
        {
            return itemType;
        }

        /// <summary>
        /// Returns an empty list when security export is off, and null for a null folder or on
        /// failure. BC folder classes other than Search and Project give null, while DM Library
        /// folders and unresolved RM folders get an empty list.
        /// </summary>
        public AccessControlList GetFolderACL(Folder folder)
        {
            if (_customOptions.ExportSecurity == false)
            {
                return new AccessControlList();
            }
           
            if (folder == null)
            {
                return null;
            }

            IBCObject parentFolder = null;
            AccessControlList aclList = null;

            // folder
            Log.WriteLine(LogLevel.Verbose, LogName, "Retrieving ACL of folder: {0}", folder.Href);

            try
            {
                if (folder is DM5Folder)
                {
                    if (folder is DMLibraryFolder)
                    {
                        return new AccessControlList();
                    }
                    parentFolder = _coreSession.ObjectByID(((DM5Folder)folder).ID);
                }
                else if (folder is RMFolder)
                {
                    RMFolder parentRmFolder = folder as RMFolder;
                    object objectType = folder.GetPropertyValue(DM5Properties.TypeProperty);
                    // Term and Box rights come from the thesaurus security table. A Box uses its
                    // parent Term's rights, read through the box mask mapping.
                    if (string.Compare(objectType.ToString(), "Term") == 0)
                    {
                        // A non-numeric Href throws here, and the catch below returns null.
                        return GetTermAcl(int.Parse(folder.Href));
                    }
                    if (string.Compare(objectType.ToString(), "Box") == 0)
                    {
                        if (folder.Parent != null)
                        {
                            // A box with no parent falls through to the empty list below.
                            return GetBoxAcl(int.Parse(folder.Parent.Href));
                        }
                    }
                    else if (string.Compare(objectType.ToString(), "FilePart") == 0)
                    {
                        // File part rights are keyed by the profile number stored on the folder. A
                        // missing or non-numeric value gives an empty list.
                        object profile = parentRmFolder.GetPropertyValue(DM5Properties.ProfileProperty);
                        int ptrProfile;
                        if (profile != null && int.TryParse(profile.ToString(), out ptrProfile))
                        {
                            return GetFilePartAcl(ptrProfile);
                        }
                    }                    
                    return new AccessControlList();
                }
                else
                {
                    parentFolder = _coreSession.ObjectByID(folder.Href);
                }

                if (parentFolder != null)
                {
                    DM5Object item = DM5Object.BuildFromBCObject(_coreSession.SID, parentFolder);

                    Log.WriteLine(LogLevel.Info, this, "Retrieving ACL of folder (Class: {0}): {1}", item.Class, folder.Href);
                    // These folder classes have no trustee list, so their ACL stays null.
                    if (item.Class == "DOCSOPEN.All Folders" || item.Class == "DOCSOPEN.Desktop Folders" || item.Class == "DOCSOPEN.Public Folders") 
                    {
                    }
                    else if (item.Class == "DOCSOPEN.Search")
                    {
                        // The as cast queries the COM object for the search interface. A null
                        // result leaves the ACL null.
                        ISearch search = parentFolder as ISearch;
                        if (search != null)
                        {
                            TrusteeCollection trustees = search.Trustees;
                            aclList = GetAclFromTrusteeCollection(trustees);
                        }
                    }
                    else if (item.Class == "DOCSOPEN.Project")
                    {
                        IProject2 project = parentFolder as IProject2;
                        if (project != null)
                        {
                            TrusteeCollection trustees = project.Trustees;
                            aclList = GetAclFromTrusteeCollection(trustees);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogLevel.Info, LogName, "Failed retrieving ACL of folder: {0}", folder.Href, exc);
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed retrieving ACL of folder: {0}. See logs for details.", folder.Href);
                return null;
            }
            finally
            {
                NAR(parentFolder);
                parentFolder = null;
            }

            return aclList;
        }

        /// <summary>
        /// Document rights come from the profile's trustees. Any other item type throws, which is
        /// logged and gives null.
        /// </summary>
        public AccessControlList GetItemACL(Item item)
        {
            if (_customOptions.ExportSecurity == false)
            {
                return new AccessControlList();
            }
            if (item == null)
            {
                return null;
            }
            AccessControlList aclList;
            try
            {
                Log.WriteLine(LogLevel.Verbose, LogName, "Retrieving ACL of item: {0}", item.Href);

                if (item is DM5Document)
                {
                    DM5Document document = item as DM5Document;
                    aclList = GetDMObjectAclByDocNumber(document.DocNumber);
                }
                else if (item is RMDocument)
                {
                    RMDocument rmDocument = item as RMDocument;
                    aclList = GetDMObjectAclByDocNumber(rmDocument.DocNumber);
                }
                else
                {
                    throw new ArgumentException("Unhandled item type (GetItemACL): " + item.GetType());
                }
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogLevel.Info, LogName, "Failed retrieving ACL of item {0}", item.Href, exc);
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed retrieving ACL of item {0}. Error source: {1}. Descriptions: {2}.", item.Href, exc.Source, exc.Message);
                return null;
            }

            return aclList;
        }
        /// <summary>
        /// Unlike the folder path, a failure here is reported and gives an empty list rather than
        /// null.
        /// </summary>
        private AccessControlList GetDMObjectAclByDocNumber(int docNumber)
        {
            IProfile profile = null;
            var aclList = new AccessControlList();
            try
            {
                profile = (IProfile)new ProfileClass();
                profile.SetDocument(_customOptions.LibraryName, docNumber);
                TrusteeCollection trustees = profile.Trustees;
                // Returning inside the try still releases the profile in the finally block.
                return GetAclFromTrusteeCollection(trustees);
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogLevel.Info, this, "Failed retrieving ACL of DMObject {0}", docNumber, exc);
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed retrieving ACL of DMObject {0}", docNumber, exc.Source, exc.Message);
            }
            finally
            {
                if (profile != null)
                {
                    NAR(profile);
                    profile = null;
                }
            }
            return aclList;
        }

        /// <summary>
        /// Reads the user rows first, then the group rows, and converts each with the term mask
        /// mapping. Failures are rethrown, so GetFolderACL reports them and returns null.
        /// </summary>
        private AccessControlList GetTermAcl(int termId)
        {
            var aclList = new AccessControlList();
            try
            {
                foreach (var user in GetTermUserAcl(termId))
                {
                    SecurityEntity userEntity = GetSecurityEntityByName(user.Key, false);
                    ulong permissionMask = DM5Permissions.GetPermissionMaskforTerm(user.Value);
                    aclList.AddEntry(new AccessControlEntry(permissionMask, userEntity));
                }
                foreach (var user in GetTermGroupAcl(termId))
                {
                    SecurityEntity group = GetSecurityEntityByName(user.Key, true);
                    ulong permissionMask = DM5Permissions.GetPermissionMaskforTerm(user.Value);
                    aclList.AddEntry(new AccessControlEntry(permissionMask, group));
                }

            }
            catch (Exception exc)
            {
                Log.WriteLine(LogLevel.Info, this, "Failed retrieving Term ACL of term id = '{0}'", termId, exc);
                throw;
            }

            return aclList;
        }
        /// <summary>
        /// Same shape as GetTermAcl, but reads the general security table for the file part's
        /// profile and uses the file part mask mapping.
        /// </summary>
        private AccessControlList GetFilePartAcl(int filePartId)
        {
            var aclList = new AccessControlList();
            try
            {
                foreach (var user in GetFilePartUserAcl(filePartId))
                {
                    SecurityEntity userEntity = GetSecurityEntityByName(user.Key, false);
                    ulong permissionMask = DM5Permissions.GetPermissionMaskforFilePart(user.Value);
                    aclList.AddEntry(new AccessControlEntry(permissionMask, userEntity));
                }
                foreach (var user in GetFilePartGroupAcl(filePartId))
                {
                    SecurityEntity group = GetSecurityEntityByName(user.Key, true);
                    ulong permissionMask = DM5Permissions.GetPermissionMaskforFilePart(user.Value);
                    aclList.AddEntry(new AccessControlEntry(permissionMask, group));
                }

            }
            catch (Exception exc)
            {
                Log.WriteLine(LogLevel.Info, this, "Failed retrieving Term ACL of term id = '{0}'", filePartId, exc);
                throw;
            }
            return aclList;
        }
        /// <summary>
        /// Reads the term security rows of the box's parent term and converts them with the box
        /// mask mapping.
        /// </summary>
        private AccessControlList GetBoxAcl(int boxId)
        {
            var aclList = new AccessControlList();
            try
            {
                    foreach (var user in GetTermUserAcl(boxId))
                    {
                    SecurityEntity userEntity = GetSecurityEntityByName(user.Key, false);
                    ulong permissionMask = DM5Permissions.GetPermissionMaskforBox(user.Value);
                    aclList.AddEntry(new AccessControlEntry(permissionMask, userEntity));
                }
                foreach (var user in GetTermGroupAcl(boxId))
                {
                    SecurityEntity group = GetSecurityEntityByName(user.Key, true);
                    ulong permissionMask = DM5Permissions.GetPermissionMaskforBox(user.Value);
                    aclList.AddEntry(new AccessControlEntry(permissionMask, group));
                }

            }
            catch (Exception exc)
            {
                Log.WriteLine(LogLevel.Info, this,
                              "Failed retrieving Box ACL from its parent term id = '{0}'", boxId, exc);
                throw;
            }
            return aclList;
        }

        /// <summary>
        /// Converts each profile, project or search trustee into an entry. The name and group flag
        /// resolve the entity, and DM5Permissions turns the trustee's rights into a mask.
        /// </summary>
        private AccessControlList GetAclFromTrusteeCollection(ITrusteeCollection trustees)
        {
            var aclList = new AccessControlList();
            try
            {
                // A null trustee list is treated as full rights for Everyone.
                if (trustees == null)
                {
                    aclList.AddEntry(new AccessControlEntry(DM5Permissions.GetFullPermissionMask(), _everyoneGroup));
                    return aclList;
                }

                foreach (object trustee in trustees)
                {
                    SecurityEntity entity = null;
                    ulong permissions = 0;
                    if (trustee is IProfileTrustee)
                    {
                        entity = GetSecurityEntityByName((IProfileTrustee)trustee);
                        permissions = DM5Permissions.GetPermissionMask((IProfileTrustee)trustee);
                    }
                    else if (trustee is IProjectTrustee)
                    {
                        entity = GetSecurityEntityByName((IProjectTrustee)trustee);
                        permissions = DM5Permissions.GetPermissionMask((IProjectTrustee)trustee);
                    }
                    else if (trustee is ISearchTrustee)
                    {
                        entity = GetSecurityEntityByName((ISearchTrustee)trustee);
                        permissions = DM5Permissions.GetPermissionMask((ISearchTrustee)trustee);
                    }
                    aclList.AddEntry(new AccessControlEntry(permissions, entity));
                }
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogLevel.Info, this, "Failed retrieving ACL", exc);
                throw;
            }

            return aclList;
        }

        private Dictionary<string, ulong> GetFilePartUserAcl(int profile)
        {
            // Users with rights on the file part profile: s.thing is the profile and
            // s.personorgroup is the person's system id. The user id is returned with the raw
            // rights.
            string sql = "SELECT p.user_id, accessrights FROM docsadm.security s, docsadm.pd_file_part f, docsadm.people p WHERE " +
                "s.thing=f.pd_profile AND f.pd_profile=" + profile + " AND s.personorgroup = p.system_id";
            return GetTermAcl(sql, profile);
        }
        private Dictionary<string, ulong> GetFilePartGroupAcl(int profile)
        {
            // The same join against the groups table, returning group ids instead.
            string sql = "SELECT p.group_id, accessrights FROM docsadm.security s, docsadm.pd_file_part f, docsadm.groups p WHERE " +
            "s.thing=f.pd_profile AND f.pd_profile=" + profile + " AND s.personorgroup = p.system_id";
            return GetTermAcl(sql, profile);
        }
        private Dictionary<string, ulong> GetTermGroupAcl(int termId)
        {
            // Groups with thesaurus rights on the term, linked by pd_thing_link to the group's
            // system id.
            string sql = "select p.group_id, s.pd_sec_value FROM docsadm.pd_thes_security s, docsadm.groups p WHERE " +
            "s.pd_thes2term_link=" + termId + " AND s.pd_thing_link = p.system_id";
            return GetTermAcl(sql, termId);
        }
        private Dictionary<string, ulong> GetTermUserAcl(int termId)
        {
            // Users with thesaurus rights on the term, returned with their pd_sec_value.
            string sql = "SELECT p.user_id, s.pd_sec_value from docsadm.pd_thes_security s, docsadm.people p WHERE " +
                         "s.pd_thes2term_link=" + termId + " AND s.pd_thing_link = p.system_id";
            return GetTermAcl(sql, termId);
        }

        /// <summary>
        /// Reads name and rights mask pairs from any two-column query. Rows whose rights are not an
        /// unsigned number are skipped, and a later duplicate name overwrites an earlier one.
        /// </summary>
        private Dictionary<string, ulong> GetTermAcl(string query, int termId)
        {
            var userPermissions = new Dictionary<string, ulong>();
            _colTypeSql = new PCDSQLClass();
            _colTypeSql.SetLibrary(_customOptions.LibraryName);
            _colTypeSql.SetDST(_dmDst);
            _colTypeSql.Execute(query);
            for (int i = 0; i < _colTypeSql.GetRowCount(); i++)
            {
                object objectValue = _colTypeSql.GetColumnValue(1);
                if (objectValue != null && !string.IsNullOrEmpty(objectValue.ToString()))
                {
                    object userName = _colTypeSql.GetColumnValue(1);
                    ulong permissionMask;
                    if (userName != null &&
                        ulong.TryParse(_colTypeSql.GetColumnValue(2).ToString(), out permissionMask))
                    {
                        // For example, rows USER1 with 255 and then USER1 with 63 leave USER1
                        // mapped to 63.
                        userPermissions[userName.ToString()] = permissionMask;
                    }
                }
                _colTypeSql.NextRow();
            }
            return userPermissions;
        }

        /// <summary>
        /// Returns the group's display name, or an empty string when the value is null.
        /// </summary>
        private string GetGroupFullName(string groupId)
        {
            string sql = "SELECT Group_Name FROM docsadm.groups WHERE group_id = '" + EscapeSqlValue(groupId) + "'";
            _colTypeSql = new PCDSQLClass(); // A new SQL object must be instantiated
            _colTypeSql.SetLibrary(_customOptions.LibraryName);
            _colTypeSql.SetDST(_dmDst);
            _colTypeSql.Execute(sql);

            return _colTypeSql.GetColumnValue(1) == null ? string.Empty : _colTypeSql.GetColumnValue(1).ToString();
        }

        /// <summary>
        /// Returns the person's full name, or an empty string when the value is null.
        /// </summary>
        private string GetUserFullName(string userId)
        {
            string sql = "SELECT Full_Name FROM docsadm.people WHERE user_id = '" + EscapeSqlValue(userId) + "'";
            _colTypeSql = new PCDSQLClass(); // A new SQL object must be instantiated
            _colTypeSql.SetLibrary(_customOptions.LibraryName);
            _colTypeSql.SetDST(_dmDst);
            _colTypeSql.Execute(sql);

            return _colTypeSql.GetColumnValue(1) == null ? string.Empty : _colTypeSql.GetColumnValue(1).ToString();
        }

        /// <summary>
        /// Runs any query and returns column 1 of the first row as text, or an empty string when
        /// that value is null.
        /// </summary>
        private string GetColValue(string query)
        {
            _colTypeSql = new PCDSQLClass(); // A new SQL object must be instantiated
            _colTypeSql.SetLibrary(_customOptions.LibraryName);
            _colTypeSql.SetDST(_dmDst);
            _colTypeSql.Execute(query);

            return _colTypeSql.GetColumnValue(1) == null ? string.Empty : _colTypeSql.GetColumnValue(1).ToString();
        }

        /// <summary>
        /// Fills idToName from a two-column query. Column 1 must parse as an integer id, and column
        /// 2 becomes the name, with null giving an empty string. Rows with an empty or non-numeric
        /// id are skipped, and a repeated id keeps the last name.
        /// </summary>
        private void GetTwoColValues(string query, ref Dictionary<int, string> idToName)
        {
            _colTypeSql = new PCDSQLClass(); // A new SQL object must be instantiated
            _colTypeSql.SetLibrary(_customOptions.LibraryName);
            _colTypeSql.SetDST(_dmDst);
            _colTypeSql.Execute(query);
            for (int i = 0; i < _colTypeSql.GetRowCount(); i++)
            {
                object objectValue = _colTypeSql.GetColumnValue(1);
                if (objectValue != null && !string.IsNullOrEmpty(objectValue.ToString()))
                {
                    string id = _colTypeSql.GetColumnValue(1).ToString();
                    int fileIdInInt;
                    if (id != null && int.TryParse(id, out fileIdInInt))
                    {
                        string val = _colTypeSql.GetColumnValue(2) == null ? string.Empty : _colTypeSql.GetColumnValue(2).ToString();
                        idToName[fileIdInInt] = val;
                    }
                }
                _colTypeSql.NextRow();
            }
        }

        /// <summary>
        /// Maps a full name to a user id through the first matching people row, or returns an empty
        /// string when the value is null.
        /// </summary>
        private string GetUserId(string userFullName)
        {
            string sql = "SELECT User_ID FROM docsadm.people ";
            sql += "WHERE FULL_NAME='" + EscapeSqlValue(userFullName) + "'";

            _colTypeSql = new PCDSQLClass(); // A new SQL object must be instantiated
            _colTypeSql.SetLibrary(_customOptions.LibraryName);
            _colTypeSql.SetDST(_dmDst);
            _colTypeSql.Execute(sql);

            return _colTypeSql.GetColumnValue(1) == null ? string.Empty : _colTypeSql.GetColumnValue(1).ToString();
        }

        /// <summary>
        /// Returns the group's system id as text, which GetGroupMembers matches against
        /// peoplegroups.
        /// </summary>
        private string GetGroupId(string groupName)
        {
            string sql = "SELECT System_ID FROM docsadm.groups WHERE group_id = '" + EscapeSqlValue(groupName) + "'";

            _colTypeSql = new PCDSQLClass(); // A new SQL object must be instantiated
            _colTypeSql.SetLibrary(_customOptions.LibraryName);
            _colTypeSql.SetDST(_dmDst);
            _colTypeSql.Execute(sql);

            return _colTypeSql.GetColumnValue(1) == null ? string.Empty : _colTypeSql.GetColumnValue(1).ToString();
        }

        /// <summary>
        /// Lists each person linked to the group's system id through peoplegroups as a user, with
        /// the user id as login. A read failure is reported, and the members read so far are
        /// returned.
        /// </summary>
        private IEnumerable<User> GetGroupMembers(string groupId)
        {
            Log.WriteLine(LogLevel.Info, LogName, "Reading members of group " + groupId);
            var users = new List<User>();

            string sql = "SELECT docsadm.people.user_Id, docsadm.people.full_name FROM docsadm.peoplegroups, docsadm.people WHERE " +
                         "docsadm.people.System_ID = docsadm.peoplegroups.People_System_Id AND docsadm.peoplegroups.Groups_System_ID = '" + EscapeSqlValue(groupId) + "'";

            _colTypeSql = new PCDSQLClass(); // A new SQL object must be instantiated
            _colTypeSql.SetLibrary(_customOptions.LibraryName);
            _colTypeSql.SetDST(_dmDst);
            _colTypeSql.Execute(sql);
            try
            {
                int rowCount = _colTypeSql.GetRowCount();
                for (int i = 0; i < rowCount; i++)
                {
                    if (_psi.PausedSignaled)
                    {
                        base.WaitOne();
                    }
                    // for each member in group from database
                    object objectValue = _colTypeSql.GetColumnValue(1);
                    if (objectValue != null && !string.IsNullOrEmpty(objectValue.ToString()))
                    {
                        string userId = _colTypeSql.GetColumnValue(1).ToString();
                        // A null full name throws here and ends the read through the catch below.
                        string fullName = _colTypeSql.GetColumnValue(2).ToString();
                        users.Add(new User(userId, fullName, userId, ""));
                        // add the user even if its already added, multiple user additions might be needed to create deep nested hierarchy of entities
                    }
                    _colTypeSql.NextRow();
                }
            }
            catch (Exception exc)
            {
                _executionReport.AddEntry(ExecutionReportEntryType.Warning,
                                         "Failed reading members of group.See log for details.");
                Log.WriteLine(LogLevel.Info, LogName, "Failed reading members of group.", exc);
            }
            return users;
        }

        /// <summary>
        /// Each trustee kind exposes Name and IsGroup, and these three overloads pass them on.
        /// </summary>
        private SecurityEntity GetSecurityEntityByName(IProfileTrustee trustee)
        {
            return GetSecurityEntityByName(trustee.Name, trustee.IsGroup);
        }

        private SecurityEntity GetSecurityEntityByName(IProjectTrustee trustee)
        {
            return GetSecurityEntityByName(trustee.Name, trustee.IsGroup);
        }

        private SecurityEntity GetSecurityEntityByName(ISearchTrustee trustee)
        {
            return GetSecurityEntityByName(trustee.Name, trustee.IsGroup);
        }

        /// <summary>
        /// Entities are cached by name, and a group's members are added to the cache as users when
        /// the group is first resolved.
        /// </summary>
        private SecurityEntity GetSecurityEntityByName(string name, bool isGroup)
        {
            SecurityEntity entity;
            if (!_dm5SecurityEntities.TryGetValue(name, out entity))
            {
                //name not in cache
                if (isGroup)
                {
                    // A group name is resolved to its system id, and then to its members.
                    IEnumerable<User> subs = GetGroupMembers(GetGroupId(name));
                    foreach (User user in subs)
                    {
                        if (!_dm5SecurityEntities.ContainsKey(user.Id))
                        {
                            // Members are cached as users by id, with the id also used as the
                            // display name, unless an entry already exists.
                            entity = new User(user.Id, user.Id, user.LoginName, "");
                            _dm5SecurityEntities.Add(user.Id, entity);
                        }
                    }
                    string programName = GetGroupFullName(name);

                    // The group keeps the full member list, including members that were already
                    // cached.
                    entity = new Group(name, programName, programName, subs, null);
                }
                else
                {    //handle normal user
                    entity = new User(name, name, GetUserFullName(name), "");
                }
                // The guard covers a group name equal to one of its members' ids, which the loop
                // above may already have added.
                if (!_dm5SecurityEntities.ContainsKey(name)) _dm5SecurityEntities.Add(name, entity);
            }
            return entity;
        }

        /// <summary>
        /// Static tables built in the constructor.
        /// </summary>
        public Permission[] GetPermissions()
        {
            return DM5Permissions.Permissions;
        }

        public Role[] GetRoles()
        {
            return DM5Roles.Roles;
        }

        /// <summary>
        /// Answers only from the cache, so an entity appears here only after the ACLs or document
        /// versions that mention it have been read.
        /// </summary>
        public SecurityEntity GetEntityDetails(string id)
        {
            SecurityEntity entity;
            if (_dm5SecurityEntities.TryGetValue(id, out entity))
            {
                return entity;
            }

            return null;
        }
        public bool AppsRunning
        {
            get
            {
                return false;
            }
        }

        public string[] RunningApps
        {
            get
            {
                return new string[0];
            }
        }

        /// <summary>
        /// The cast throws if options is not a CustomOptions instance.
        /// </summary>
        public CustomOptionsWizardPanel[] GetCustomOptionsPanels(object options)
        {
            return new CustomOptionsWizardPanel[]
                       {
                           new WizardPanelCustomOptions(this, (CustomOptions)options)
                       };
        }

        public object CustomOptions
        {
            get
            {
                return _customOptions;
            }
            set
            {
                // A null value is rejected too, since null is not a CustomOptions.
                if (!(value is CustomOptions))
                {
                    throw new ArgumentException("Value is not of type CustomOptions", "CustomOptions");
                }
                _customOptions = (CustomOptions)value;
            }
        }

        /// <summary>
        /// Options pass as XML encoded with UTF-8 and then Base64. A value that cannot be decoded
        /// is ignored, and the options already set stay in place.
        /// </summary>
        public string CustomOptionsData
        {
            // Serialized to XML, encoded as UTF-8 bytes and then as Base64; the setter reverses
            // these steps.
            get
            {
                //convert to back xml to be compatible with v4.3.x
                string xml = Utils.SerializeToXml(_customOptions);

                //Convert xml from Unicode to UTF-8
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(xml));
            }
            set
            {
                // A null value keeps the current options.
                if (value == null)
                {
                    return;
                }

                try
                {
                    byte[] data = Convert.FromBase64String(value);
                    string xml = Encoding.UTF8.GetString(data);

                    _customOptions = (CustomOptions)Utils.DeserializeFromXml(xml, typeof(CustomOptions));
                }
                catch
                {
                }
            }
        }

        public string ExportSpecData
        {
            get;
            set;
        }

        /// <summary>
        /// Releases every COM reference count, so other references to the same object become
        /// unusable afterwards. Errors are ignored.
        /// </summary>
        internal static void NAR(object o)
        {
            try
            {
                // ReleaseComObject returns the remaining count, so the loop runs until it reaches
                // zero.
                if (o != null)
                {
                    while (Marshal.ReleaseComObject(o) > 0) ;
                }
                return;
            }
            catch
            {
                return;
            }
            finally
            {
                o = null;
            }

        }

        /// <summary>
        /// Builds the list of choices of a property from the object items taken from the database.
        /// Items can be separated by new lines or '|' and may hold value;title pairs.
        /// </summary>
        /// <param name="oitems">object items of the column</param>
        /// <param name="format">format of the column</param>
        /// <param name="colname">column name</param>
        /// <returns></returns>
        private string[] GetOptionsValueFromObjectItems(string oitems, string format, string colname)
        {
            if (oitems == null)
            {
                return null;
            }
            Log.WriteLine(LogLevel.Debug, LogName, "Trying to generate list of choices for column '{0}' from value:\r\n{1}",
                colname, oitems);
            var values = new List<string>(0);
            var titles = new List<string>(0);

            //option values can be separated by \r\n, \\\\r\\\\n or |
            var valueFormat = new Dictionary<string, string>(0);
            var optionsList = new string[0];
            // Items are split by a real newline, then by a literal "\r\n" escape, then by '|'.
            // Text with none of these gives no options.
            if (oitems.Contains(Environment.NewLine))
            {
                // Empty lines are dropped for newline separators, but a '|' split keeps empty
                // parts.
                optionsList = oitems.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            }
            else if (oitems.Contains("\\r\\n"))
            {
                optionsList = oitems.Split(new[] {"\\r\\n"}, StringSplitOptions.RemoveEmptyEntries);
            }
            else if (oitems.Contains("|"))
            {
                optionsList = oitems.Split('|');
            }
            // Items of the form value;title fill the value map. A pair with more than two parts is
            // dropped.
            if (oitems.Contains(";"))
            {
                // For example, A;Alpha|B;Beta gives the values A and B, mapped to Alpha and Beta.
                foreach (string relativePair in optionsList)
                {
                    if (_psi.PausedSignaled)
                    {
                        base.WaitOne();
                    }

                    string[] pair = relativePair.Split(';');
                    if (pair.Length == 2)
                    {
                        valueFormat.Add(pair[0], pair[1]);
                        values.Add(pair[0]);
                    }
                }
            }
            else
            {
                foreach (string oi in optionsList)
                {
                    values.Add(oi);
                }
            }

            // handle option formating as follows
            // "format":"x=[=yes];y=[=no];z=[=maybe]".
            // For exame option items are x,y,z formating options are yes, no, maybe
            // values dictionary will contain x=yes, y=no, z=maybe
            // if any item on option-item is not defined.set it to empty(ex proerties will be list of columns) 

            if (!string.IsNullOrEmpty(format))
            {
                var fmts = format.Split(';');
                foreach (var fmt in fmts)
                {
                    // x=[=yes]
                    var regex = new Regex(@"\[=.*\]", RegexOptions.IgnoreCase);
                    var match = regex.Match(fmt);
                    if (match.Success)
                    {
                        var v = match.Groups[0].Value;
                        // For example, the part "[=yes]" gives the option name "yes". The rest of
                        // the format text is kept as the title unless that name is already mapped.
                        var optionName = v.Substring("[=".Length,v.Length - "[=".Length - 1);
                        
                        // For example, [=1]Open maps 1 to Open. The title is the entry with its
                        // first v.Length characters removed, so the bracket part must lead the
                        // entry.
                        if (!valueFormat.ContainsKey(optionName))
                            valueFormat.Add(optionName, fmt.Remove(0, v.Length));
                    }
                }
            }
            // Titles keep the order of the values. An entry from the format part that matches no
            // value adds no title.
            for (int idx = 0; idx < values.Count; idx++)
            {
                string v;
                // A value with no format uses itself as the title and is mapped to itself.
                if (!valueFormat.TryGetValue(values[idx], out v))
                {
                    v = values[idx];
                    valueFormat[v] = v;
                }


                titles.Add(v);
            }

            var fullOList = titles.ToArray();

            Log.WriteLine(LogLevel.Debug, LogName, "Generated list of choices:\r\n{0}", string.Join("\r\n", fullOList));

            // Add throws for a column that was seen before, and GetItems then uses this map to
            // convert values to titles.
            _rootformatDictionary.Add(colname, valueFormat);
            return fullOList;
        }

        /// <summary>
        /// Finds an existing DM5Folder child, first by exact Href. When an id is given, it then
        /// looks for a child whose Href starts with href and whose ID matches ignoring case, which
        /// catches suffixed copies such as X|0. Errors are logged and give null.
        /// </summary>
        private static DM5Folder GetSubfolderByHrefAndId(Folder parent, string href, string id)
        {
            try
            {
                var dm5Folder = parent.GetSubfolderByHref(href) as DM5Folder;

                if (dm5Folder != null || string.IsNullOrEmpty(id))
                {
                    return dm5Folder;
                }

                if (!parent.HasChildFolders)
                {
                    return null;
                }

                foreach (var folder in parent.ChildFolders)
                {
                    var dm5Child = folder as DM5Folder;
                    if (dm5Child != null && folder.Href.StartsWith(href) && string.Compare(dm5Child.ID, id, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return dm5Child;
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Info, LogName, "Failed reading subFolder of Folder {0}: Href {1} and ID {2}", parent.Href, href, id, e);
                return null;
            }

            return null;
        }

        /// <summary>
        /// Joins the separate creation date and time columns of the profile row into one value
        /// converted to UTC. Returns null when either column is null or the joined text does not
        /// parse.
        /// </summary>
        private DateTime? GetCreatedDate(int docNo)
        {
            string sql = "SELECT creation_date,creation_time from docsadm.profile WHERE docnumber = " + docNo;
            _colTypeSql = new PCDSQLClass(); // A new SQL object must be instantiated
            _colTypeSql.SetLibrary(_customOptions.LibraryName);
            _colTypeSql.SetDST(_dmDst);
            _colTypeSql.Execute(sql);
            var date = _colTypeSql.GetColumnValue(1);
            var time = _colTypeSql.GetColumnValue(2);
            if (date != null && time != null)
            {
                // The date part is kept up to and including its first space, and the time part is
                // taken from its first space onward. For example, "05/01/2010 00:00:00" and
                // "01/01/1900 14:30:00" join to "05/01/2010  14:30:00".
                var actualDate = date.ToString().Substring(0,date.ToString().IndexOf(" ") + 1);
                var actualTime = time.ToString().Substring(time.ToString().IndexOf(" "));

                DateTime createdDate;
                if (DateTime.TryParse(actualDate + actualTime, null, DateTimeStyles.AdjustToUniversal, out createdDate))
                {
                    return TimeZoneConverter.ConvertToUtc(createdDate);
                }
            }
            return null;
        }

        /// <summary>
        /// Joins date and time in the same way as GetCreatedDate, using the last-edit columns.
        /// </summary>
        private DateTime? GetModifiedDate(int docNo)
        {
            string sql = "SELECT last_edit_date,last_edit_time from docsadm.profile WHERE docnumber = " + docNo;
            _colTypeSql = new PCDSQLClass(); // A new SQL object must be instantiated
            _colTypeSql.SetLibrary(_customOptions.LibraryName);
            _colTypeSql.SetDST(_dmDst);
            _colTypeSql.Execute(sql);
            var date = _colTypeSql.GetColumnValue(1);
            var time = _colTypeSql.GetColumnValue(2);
            if (date != null && time != null)
            {
                var actualDate = date.ToString().Substring(0, date.ToString().IndexOf(" ") + 1);
                var actualTime = time.ToString().Substring(time.ToString().IndexOf(" "));

                DateTime modifiedDate;
                if (DateTime.TryParse(actualDate + actualTime, null, DateTimeStyles.AdjustToUniversal, out modifiedDate))
                {
                    return TimeZoneConverter.ConvertToUtc(modifiedDate);
                }
            }
            return null;
        }

        /// <summary>
        /// The AUTHOR column holds a people system id, which GetUser turns into a user id.
        /// </summary>
        private string GetAuthorUser(int docNumber)
        {
            var sql = string.Format("SELECT AUTHOR FROM docsadm.profile WHERE DOCNUMBER={0}", docNumber);
            return GetUser(sql);
        }

        /// <summary>
        /// Uses its own PCDSQL object rather than _colTypeSql and releases it in the finally block.
        /// A null or non-numeric first value gives an empty string; otherwise the user id comes
        /// from the cache or from GetUserFromSystemId.
        /// </summary>
        private string GetUser(string query)
        {
            PCDSQL sqlObj = new PCDSQLClass();
            string user = string.Empty;
            try
            {
                sqlObj.SetLibrary(_customOptions.LibraryName);
                sqlObj.SetDST(_dmDst);
                sqlObj.Execute(query);
                int userSystemId;
                if (sqlObj.GetColumnValue(1) != null && int.TryParse(sqlObj.GetColumnValue(1).ToString(), out userSystemId))
                {
                    string userId;
                    if (_userIdCache.TryGetValue(userSystemId, out userId))
                    {
                        user = userId;
                    }
                    else
                    {
                        // GetUserFromSystemId adds the id to the cache, so later lookups skip the
                        // query.
                        user = GetUserFromSystemId(userSystemId);
                    }

                }
            }
            finally
            {
                if (sqlObj != null)
                {
                    NAR(sqlObj);
                }
            }

            return user;
        }

        /// <summary>
        /// Only non-empty user ids are cached, so an unknown id is queried again on the next call.
        /// </summary>
        private string GetUserFromSystemId(int systemId)
        {
            var sql = string.Format("SELECT User_ID FROM docsadm.people WHERE SYSTEM_ID = {0}", systemId);
            string userId;

            PCDSQL sqlObj = new PCDSQLClass();
            try
            {
                sqlObj.SetLibrary(_customOptions.LibraryName);
                sqlObj.SetDST(_dmDst);
                sqlObj.Execute(sql);
                userId = sqlObj.GetColumnValue(1) == null ? string.Empty : sqlObj.GetColumnValue(1).ToString();
                if (!string.IsNullOrEmpty(userId) && !_userIdCache.ContainsKey(systemId))
                {
                    _userIdCache.Add(systemId, userId);
                }
            }
            finally
            {
                if (sqlObj != null)
                {
                    NAR(sqlObj);
                }
            }

            return userId;
        }

        /// <summary>
        /// TYPIST is the creator recorded on the profile, resolved the same way as the author.
        /// </summary>
        private string GetCreatedUser(int docNumber)
        {
            var sql = string.Format("SELECT TYPIST FROM docsadm.profile WHERE DOCNUMBER={0}", docNumber);
            return GetUser(sql);
        }

        private string GetLastModifiedbyUser(int docNumber)
        {
            var sql = string.Format("SELECT LAST_EDITED_BY FROM docsadm.profile WHERE DOCNUMBER={0}", docNumber);
            return GetUser(sql);
        }

        /// <summary>
        /// Adds the folder's counts and sizes to the report rather than replacing them, except
        /// DataItemCount, which is set to 0. A folder with no doc number throws on ToString here,
        /// and IsAnalyzableFolder reports false for such folders.
        /// </summary>
        public void GetFoldersize(Folder folder, AnalysisReport analysisReport)
        {
            analysisReport.DataItemCount = 0;
            
            int folderCount = 0;
            int fileCount = 0;
            var docNumbers = new List<string>();
            // The doc number of the root folder starts the count, and recursion into subfolders
            // happens only when the folder has no cached child folders.
            GetChildernItemsCount(folder.GetPropertyValue(DM5Properties.DocNumberProperty).ToString(), ref folderCount, ref fileCount, docNumbers, !folder.HasChildFolders);
                                  
            analysisReport.FolderCount += folderCount;
            analysisReport.ItemCountWithoutVersion += fileCount;
            // The version count and the size both use the document numbers gathered by the walk.
            analysisReport.ItemCountWithVersion += GetVersionsCount(docNumbers);
            // Versions are not sized apart, so the size with versions is set equal to the size
            // without versions.
            analysisReport.SizeWithVersion = analysisReport.SizeWithOutVersion = analysisReport.SizeWithOutVersion + GetChildernSize(docNumbers);
        }

        public void GetAnalysisReportWithFilter(Folder folder, AnalysisReport analysisReport, PropertyValuePair[] filters, bool userOrCondition)
        {
            throw new NotSupportedException();
        }

        private int GetVersionsCount(List<string> docnums)
        {
            // An empty list produces "IN ()", which fails to run. The catch below then gives 0.
            string sql = "SELECT count(version_id) from docsadm.versions where docnumber IN (" + String.Join(",", docnums.ToArray()) + ")";
            
            PCDSQL colTypeSql ;
            colTypeSql = new PCDSQLClass();
            colTypeSql.SetLibrary(_customOptions.LibraryName);
            colTypeSql.SetDST(_dmDst);
            colTypeSql.Execute(sql);
            try
            {
                // The count arrives in the first column. A null or non-numeric result gives 0.
                return int.Parse(colTypeSql.GetColumnValue(1).ToString());
            }
            catch { }

            return 0;
        }
        /// <summary>
        /// Sums the on-disk size in bytes of the components of documents that are not in a file
        /// part and have a path. A path that cannot be read adds nothing.
        /// </summary>
        private long GetChildernSize(List<string> docnums)
        {
            PCDSQL colTypeSql;

            string sql = "SELECT a.docserver_loc,a.path,t.path FROM docsadm.profile a,docsadm.components t WHERE " +
                        "(a.pd_file_part IS NULL OR a.pd_file_part='0') AND a.path IS NOT NULL" +
                        " AND a.docnumber = t.docnumber AND a.DOCNUMBER IN (" + String.Join(",", docnums.ToArray()) + ")";

            colTypeSql = new PCDSQLClass();
            colTypeSql.SetLibrary(_customOptions.LibraryName);
            colTypeSql.SetDST(_dmDst);
            
            colTypeSql.Execute(sql);
            long size = 0;
            System.IO.FileInfo fno;
            int childcount = colTypeSql.GetRowCount();
            if (childcount > 0)
            {
                // loop through all rows in results          
                    for (int x = 0; x < childcount; x++)
                    {
                        // The file path is built by joining the server location, the profile path
                        // and the component path with no separator.
                        string fname = colTypeSql.GetColumnValue(1).ToString() + colTypeSql.GetColumnValue(2).ToString() + colTypeSql.GetColumnValue(3).ToString();
                        try
                        {
                            fno = new FileInfo(fname);
                            size += fno.Length;
                            fno = null;
                        }
                        catch (Exception ) { }
                        colTypeSql.NextRow();
                    }                
            }
            return size;
        }

        /// <summary>
        /// Adds the subfolders and documents of a folder from folder_item, where node_type F marks
        /// folders and D marks documents. Document numbers are collected for the version count and
        /// size.
        /// </summary>
        private void GetChildernItemsCount(string docnum, ref int folderCount, ref int fileCount, List<string> docnums, bool iterateRecursively = true)
        {
            try
            {
                if (!string.IsNullOrEmpty(docnum))
                {
                    if (iterateRecursively)
                    {
                        string sql = "SELECT docnumber from docsadm.folder_item where parent = " + docnum + " and node_type='F'";
                        PCDSQL colTypeSql = new PCDSQLClass();
                        colTypeSql.SetLibrary(_customOptions.LibraryName);
                        colTypeSql.SetDST(_dmDst);
                        colTypeSql.Execute(sql);
                        int itemcount = colTypeSql.GetRowCount();
                        // Each level adds its direct subfolder count before recursing. For
                        // example, a folder with one document of its own and two subfolders of
                        // three documents each gives folderCount 2 and fileCount 7.
                        folderCount = folderCount + itemcount;
                        if (itemcount > 0)
                        {
                            for (int x = 0; x < itemcount; x++)
                            {
                                try
                                {
                                    string nDocNum = colTypeSql.GetColumnValue(1).ToString();
                                    // NextRow runs before the recursive call. The recursion uses
                                    // its own PCDSQL objects, so this cursor is unaffected.
                                    colTypeSql.NextRow();
                                    GetChildernItemsCount(nDocNum, ref folderCount, ref fileCount, docnums, iterateRecursively);
                                }
                                catch (Exception ) { }
                            }
                        }
                    }
                    string documentSql = "SELECT docnumber from docsadm.folder_item where parent = " + docnum + " and node_type='D'";
                    PCDSQL documentQuery ;
                    documentQuery = new PCDSQLClass();
                    documentQuery.SetLibrary(_customOptions.LibraryName);
                    documentQuery.SetDST(_dmDst);
                    documentQuery.Execute(documentSql);
                    int documentCount = documentQuery.GetRowCount();
                    // fileCount counts every row, even one whose doc number read fails below.
                    fileCount = fileCount + documentCount;

                    if (documentCount > 0)
                    {
                        for (int x = 0; x < documentCount; x++)
                        {
                            try
                            {
                                string nDocnum = documentQuery.GetColumnValue(1).ToString();
                                documentQuery.NextRow();
                                docnums.Add(nDocnum);
                            }
                            catch (Exception ) { }
                        }
                    }
                }
            }
            catch (Exception ) { }
        }

        /// <summary>
        /// The analyzer is shown only when every folder has a doc number, since the size analysis
        /// starts from that number.
        /// </summary>
        public void IsAnalyzableFolder(Folder[] folder)
        {
            foreach (Folder f in folder)
            {
                try
                {
                    if (f.GetPropertyValue(DM5Properties.DocNumberProperty) == null)
                    {
                        _analyzerShowHideStatus = false;
                        return;
                    }
                }
                catch
                {
                    _analyzerShowHideStatus = false;
                    return;
                }
            }
            // An empty array also sets the flag to true.
            _analyzerShowHideStatus = true;
        }

        #region Pause and Resume methods
        /// <summary>
        /// The flag is set under the _psi lock, and then PauseAll of the base class is called.
        /// </summary>
        public void Pause()
        {
            lock (_psi)
            {
                _psi.SignalPause();
            }

            base.PauseAll();
        }

        /// <summary>
        /// The resume flag is set under the same lock before ResumeAll of the base class is called.
        /// </summary>
        public void Resume()
        {
            lock (_psi)
            {
                _psi.SignalResume();
            }

            base.ResumeAll();
        }


        /// <summary>
        /// Raises pauseAndResumeEvent when a handler is attached; otherwise nothing happens.
        /// </summary>
        public void PauseAndResumeDelegate()
        {
            if (pauseAndResumeEvent != null)
            {
                pauseAndResumeEvent();
            }
        }
        #endregion
        public event EcmExporter.PauseAndResumeDelegate pauseAndResumeEvent;
        public bool SupportOrFilteringCondition { get { return false; } }
        public bool SupportsPauseResume { get { return true; } }
        public bool SuportsPartialMigration { get { return false; } }
        public string[] FoldersToExport { get; set; }
        public string PreviousRePortLoacation { get; set; }
        public bool IsPartialMigration { get; set; }
        /// <summary>
        /// Passes the host's reset event to the PauseAndResume base.
        /// </summary>
        void IEcmXmlStoreExporter.SetMRE(ManualResetEvent mre)
        {
            base.SetMRE(mre);
        }
    }
}

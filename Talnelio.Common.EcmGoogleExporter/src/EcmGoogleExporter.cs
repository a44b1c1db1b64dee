using System;
using System.Threading;
using System.Collections.Generic;
using System.Drawing;
using System.Dynamic;
using System.IO;
using System.Runtime.Caching;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Drive.v2;
using Google.Apis.People.v1;
using Google.Apis.Services;
using Google.Apis.Tasks.v1;
using Google.Apis.Util.Store;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporterWizard;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.EcmGoogleExporter.CustomOptions;
using Talnelio.Common.EcmGoogleExporter.Handlers;
using Talnelio.Common.EcmGoogleExporter.Model;
using User = Talnelio.Common.EcmExporter.User;

namespace Talnelio.Common.EcmGoogleExporter
{
    /// <summary>
    /// This is the main class of the Google Exporter. 
    /// This class implements the IEcmXmlStoreExporter interface and serves as the starting point of the exporting process.
    /// </summary>
    public class EcmGoogleExporter : IEcmXmlStoreExporter
    {

        #region Private fields

        /// <summary>
        /// The field is filled by GetRootFolders, so GetPropertiesSets depends on GetRootFolders
        /// having run first. Otherwise the List constructor receives null and throws.
        /// </summary>
        private List<PropertySet> _allPropertySets;
        private ImageList _iconsImageList;
        private string _username;
        private string _password;
        private bool _isConnected;
        /// <summary>
        /// Warnings from every download, ACL and listing step are collected here. Stop returns this
        /// same instance.
        /// </summary>
        private readonly IExecutionReport _executionReport = new EcmExecutionReport();
        private readonly IProgressStatusIndicator _psi = new ProgressStatusIndicator();
        private string _lastConnectionError;
        /// <summary>
        /// The field is static, so every instance shares the last certificate path that any
        /// constructor set.
        /// </summary>
        public static string Certificate;
        private CustomOptions.CustomOptions _customOptions;
        /// <summary>
        /// The cache is keyed by the user's FullName. GetSecurityEntity fills it with the raw id in
        /// every name field, so the key equals the id that was looked up.
        /// </summary>
        private Dictionary<string, User> _users = new Dictionary<string, User>();
        /// <summary>
        /// The cache is keyed by DisplayName, which GetSecurityEntity sets to the raw id.
        /// </summary>
        private Dictionary<string, Group> _groups = new Dictionary<string, Group>();
        private ItemHandler _itemHandler;
        /// <summary>
        /// This collection is only cleared, in Close.
        /// </summary>
        private readonly IDictionary<string, string> _autenticationCodes = new Dictionary<string, string>();

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="EcmGoogleExporter"/> class.
        /// </summary>
        public EcmGoogleExporter()
        {
            InitializeImageList();
            // The static permission and role tables are filled here, before GetPermissions,
            // GetRoles or any ACL mapping reads them.
            GooglePermissions.InitializePermissions();
            GoogleRoles.InitializeRoles();
            // The certificate file is resolved next to the host executable, not next to this
            // assembly.
            Certificate = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath),
                "Migration-855a04f6d4b5.p12");
        }

        
        #endregion

        #region GoogleServer constants

        /// <summary>
        /// Google name constant
        /// </summary>
        public const string GoogleServer = "Google";

        /// <summary>
        /// Google Drive name constant
        /// </summary>
        public const string GoogleDrive = "Google Drive";

        /// <summary>
        /// Google calendars name constant
        /// </summary>
        public const string GoogleCalendars = "Google Calendars";

        /// <summary>
        /// Google tasks name constant
        /// </summary>
        public const string GoogleTasks = "Google Tasks";

        /// <summary>
        /// Google contacts name constant
        /// </summary>
        public const string GoogleContacts = "Google Contacts";

        #endregion

        
        #region IEcmXmlStoreExporter Members
    
        #region Initializations

        /// <summary>
        /// Initializes the exporter.
        /// </summary>
        /// <returns>
        /// True - if the initialization succeeded, False - otherwise
        /// </returns>
        public bool Init()
        {
            Log.SetSeparateLogFile("GoogleExporter", "GoogleExporter");
            Log.WriteLine("GoogleExporter", "Initializing Google");

            return true;
        }


        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close()
        {
            // Close releases the item handler only when Connect created one. Calling Close before
            // Connect skips that step.
            _autenticationCodes.Clear();
            if (_itemHandler!=null)
            {
                _itemHandler.Close();
            }
            // This disposes the process-wide default cache. Any later use of MemoryCache.Default
            // in the same process will find it disposed.
            MemoryCache.Default.Dispose();
        }
        #endregion

        #region Connection operations

        /// <summary>
        /// Connects to the specified location.
        /// </summary>
        /// <param name="connection">The location.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <returns>
        /// True - when the connection was successfully established, False - otherwise.
        /// </returns>
        public bool Connect(string connection, string username, string password, bool runAsCommandLine = false)
        {
            // The custom options must be set, through CustomOptions or CustomOptionsData, before
            // Connect. The property sets and the choice between domain and user scopes both depend
            // on them.
            if (_customOptions == null)
            {
                Log.WriteLine(LogLevel.Error, "GoogleExporter", "No custom options were specified");
                _executionReport.AddEntry(ExecutionReportEntryType.Error, "No custom options were specified");
                return false;
            }

            
            if (string.IsNullOrEmpty(username))
            {
                Log.WriteLine(LogLevel.Error, "GoogleExporter", "Username was not provided");
                return false;
            }
            _username = username;
            _password = password;
            // The username is stored in a static Utils field, so every part of the code that reads
            // it sees the last connected user.
            Utils.Username = _username;
            // The property sets are built from the current options before the item handler is
            // created.
            InitializeGooglePropertySets();
            Log.WriteLine(LogLevel.Info, "GoogleExporter", "Connecting to Google.");
            if (_customOptions.DomainLevelExport)
            {
                // Domain-level export asks for the same scopes as a single-user export, plus
                // read-only access to the directory's users. That extra scope is what lets the
                // Server folder list every account in the domain.
                _itemHandler = new ItemHandler(_username, _customOptions, ExecutionReport,
                    new[]
                    {
                        CalendarService.Scope.Calendar, DriveService.Scope.Drive, DriveService.Scope.DriveFile,
                        DriveService.Scope.DrivePhotosReadonly, TasksService.Scope.Tasks,
                        PeopleService.Scope.ContactsReadonly, "https://www.googleapis.com/auth/userinfo.email",
                        DirectoryService.Scope.AdminDirectoryUserReadonly
                    });
            }
            else
            {
                _itemHandler = new ItemHandler(_username, _customOptions, ExecutionReport,
                    new[]
                    {
                        CalendarService.Scope.Calendar, DriveService.Scope.Drive, DriveService.Scope.DriveFile,
                        DriveService.Scope.DrivePhotosReadonly, TasksService.Scope.Tasks,
                        PeopleService.Scope.ContactsReadonly, "https://www.googleapis.com/auth/userinfo.email"
                    });
            }

            // A handler with no sub-handlers counts as a failed connection, and _isConnected stays
            // false.
            if (_itemHandler.Handlers.Count == 0)
                return false;
            if (!_itemHandler.Connect(_username, _password))
            {
                Log.WriteLine(LogLevel.Error, "GoogleExporter", "No valid credentials were provided");
                return false;
            }
            // _isConnected is set only after every check has passed. A failed Connect leaves the
            // previous value in place.
            _lastConnectionError = string.Empty;

            _isConnected = true;

            return true;
        }

        /// <summary>
        /// Connection Status.
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
        }

      
        /// <summary>
        /// Tests the connection.
        /// </summary>
        /// <param name="errorMessage">In case the the connection was not successfully established,
        /// this parameter will contain some explanation.</param>
        /// <returns>
        /// True - if the connection specified on the last Connect call was successfully established; Otherwise return False.
        /// </returns>
        public bool TestConnection(out string errorMessage)
        {
            errorMessage = string.Empty;
            // This reports only the result of the last Connect. It makes no new call to Google.
            if (_isConnected)
            {
                return true;
            }

            errorMessage = "Failed connecting to Google";
            return false;
        }

        #endregion
        
        #region Custom Options

        /// <summary>
        /// Gets or sets the custom options object.
        /// </summary>
        /// <value>
        /// The custom options object.
        /// </value>
        /// <exception cref="System.ArgumentException">Value is not of type CustomOptions</exception>
        public object CustomOptions
        {
            get { return _customOptions; }
            set
            {
                // Any other type, including null, throws, so the stored options are never replaced
                // with a wrong type.
                if (!(value is CustomOptions.CustomOptions))
                {
                    throw new ArgumentException("Value is not of type CustomOptions", "value");
                }

                _customOptions = (CustomOptions.CustomOptions) value;
            }
        }

        /// <summary>
        /// Gets or sets serialized custom options.
        /// </summary>
        /// <value>
        /// Serialized custom options.
        /// </value>
        public string CustomOptionsData
        {
            get
            {
                try
                {
                    // The options are serialized to XML and then Base64-encoded, which gives a
                    // single opaque string. Any failure is logged and returns an empty string
                    // instead of throwing.
                    string data = Talnelio.Common.Utils.SerializeToXml(_customOptions);
                    var plainTextBytes = Encoding.UTF8.GetBytes(data);
                    return (Convert.ToBase64String(plainTextBytes));
                }
                catch (Exception ex)
                {
                    Log.WriteLine("GoogleExporter", "Failure on getting custom options", ex);
                    return "";
                }
            }
            set
            {
                // A null value keeps the current options. A malformed value is logged and also
                // keeps them, so a bad string never clears options that were already set.
                if (value == null)
                {
                    return;
                }

                try
                {
                    var base64EncodedBytes = Convert.FromBase64String(value);
                    string data = Encoding.UTF8.GetString(base64EncodedBytes);

                    _customOptions =
                        (CustomOptions.CustomOptions)Talnelio.Common.Utils.DeserializeFromXml(data, typeof (CustomOptions.CustomOptions));
                }
                catch (Exception ex)
                {
                    Log.WriteLine("GoogleExporter", "Failure in setting custom options", ex);
                }
            }
        }

        /// <summary>
        /// Indicates whether the exporter supports custom options or not.
        /// </summary>
        /// <value>
        /// A boolean indicating whether the exporter supports custom options or not.
        /// </value>
        public bool SupportsCustomOptions
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the custom options wizard panels to be rendered in the wizard.
        /// </summary>
        /// <param name="options">The options.</param>
        /// <returns>
        /// Custom options panels
        /// </returns>
        public CustomOptionsWizardPanel[] GetCustomOptionsPanels(object options)
        {
            // The panel is created with null, so the options argument is not passed to it.
            return new CustomOptionsWizardPanel[] {new WizardPanelCustomOptions(null)};
        }

        #endregion

        #region Export operations

        /// <summary>
        /// Downloads an attachment.
        /// </summary>
        /// <param name="itemId">The attachment's parent id.</param>
        /// <param name="attachmentId">The attachment's item id.</param>
        /// <param name="destinationPath">The destination path.</param>
        /// <param name="filename">The item name.</param>
        /// <returns>
        /// True is file is correctly downloaded otherwise False.
        /// </returns>
        /// <exception cref="System.NotImplementedException"></exception>
        public bool DownloadAttachment(string itemId, string attachmentId, string destinationPath, string filename)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Downloads the attachments.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="destinationBasePath">The destination base path.</param>
        /// <param name="destinationFolder">The destination folder.</param>
        /// <param name="useRealNames">The use real names.</param>
        /// <returns>
        /// True is attachment files are downloaded else False otherwise.
        /// </returns>
        public bool DownloadAttachments(Item item, string destinationBasePath, string destinationFolder, bool useRealNames)
        {

            Log.WriteLine(LogLevel.Info,"GoogleExporter","Downloading attachment of item {0}",item.Name);

            var driveHanlder = _itemHandler.Handlers["Drive"] as DocumentHandler;
            // The Drive session is opened for the user stored on the item, so each attachment is
            // read with that account's access. The item must carry UserContextProperty, or
            // ToString throws.
            var service = driveHanlder.GetDriveServiceSession(item.GetPropertyValue(GoogleProperties.UserContextProperty).ToString() );

            // Only events have downloadable attachments here. Every other item type returns true
            // without doing anything.
            if((ItemType)item.GetPropertyValue(GoogleProperties.ItemTypeProperty)==ItemType.Event)
            {
                foreach (var googleAttachment in item.Attachments)
                {
                    // The file is written under base path plus folder. PhysicalPath stores only
                    // the relative folder and file name.
                    string myDestination = Path.Combine(destinationBasePath, destinationFolder);
                    try
                    {
                        string filename;
                        
                        driveHanlder.DownloadGoogleAttachmentFile(service, googleAttachment.Id, myDestination, out filename);
                        // The title is replaced by the name the download actually produced, so
                        // PhysicalPath points at the real file on disk.
                        googleAttachment.Title = filename;
                        googleAttachment.PhysicalPath = Path.Combine(destinationFolder, googleAttachment.Title);
                    }
                    catch (Exception ex)
                    {
                        // A failed attachment becomes a warning, and the loop goes on with the
                        // next one. The method still returns true, so a single missing attachment
                        // never fails the item.
                        ExecutionReport.AddEntry(ExecutionReportEntryType.Warning,
                        "Error downloading attachment {0} of item {1}. See logs for details", googleAttachment.Title,
                        item.Name);
                        // The message is matched by text to tell a deleted or unshared file apart
                        // from other failures. Only the wording of the log entry changes.
                        if (ex.Message.Contains("File not found"))
                        {
                            Log.WriteLine(LogLevel.Warn, this,
                            "Error downloading attachment {0} of item {1} . File doesn't exist on the drive. File has been deleted or user does not have access to the attached file. Please make sure the attached file is shared, if it resides in another drive.",
                        googleAttachment.Title,item.Name, ex);


                        }
                        else
                        {
                            Log.WriteLine(LogLevel.Warn, this,
                           "Error downloading attachment {0} of item {1}", googleAttachment.Title, item.Name, ex);

                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Downloads the item.
        /// </summary>
        /// <param name="uniqueId">The unique identifier.</param>
        /// <param name="destinationPath">The destination path.</param>
        /// <param name="filename">The filename.</param>
        /// <returns>
        /// True is items are downloaded successfully
        /// </returns>
        public bool DownloadItem(string uniqueId, string destinationPath, string filename)
        {
            return true;
        }

        /// <summary>
        /// Downloads the item.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="item">The item.</param>
        /// <param name="destinationPath">The destination path.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns>Returns true on success and otherwise.</returns>
        public bool DownloadItem(Folder parent, Item item, string destinationPath, string filename,
                                        out string errorMessage)
        {
          
            Log.WriteLine(LogLevel.Info,"GoogleExporter","Downloading item {0}", filename);
            var filePath = Path.Combine(destinationPath, filename);

            // The item is cast with "as", so a non-Document item reaches the handler as null.
            // Success is reported no matter what the handler does.
            _itemHandler.DownloadItem(item as Document, filePath);
            errorMessage = string.Empty;
            return true;
        }
        #endregion

        #region Execution control

        /// <summary>
        /// Gets the execution report.
        /// </summary>
        /// <value>The execution report.</value>
        public IExecutionReport ExecutionReport
        {
            get { return _executionReport; }
        }

       
        /// <summary>
        /// Stops the current execution
        /// </summary>
        public IExecutionReport Stop()
        {
            _psi.SignalStop();
            _executionReport.AddEntry(ExecutionReportEntryType.Info,
                                      "Execution stopped by user");
            return _executionReport;
        }

        #endregion

        #region Filtering and Searching

        /// <summary>
        /// Returns a propertyset object of properties from which the user can filter the export.
        /// </summary>
        /// <returns>
        /// A propertyset containing those properties.
        /// </returns>
        public PropertySet GetFilterFields()
        {

            var filterPropertySet = new PropertySet(
                "filter", "Filter", false);
            filterPropertySet.AddProperty(GoogleProperties.TitleProperty);
            filterPropertySet.AddProperty(GoogleProperties.UpdatedProperty);
            filterPropertySet.AddProperty(GoogleProperties.OwnerProperty);
            filterPropertySet.AddProperty(GoogleProperties.PublishedProperty);
            filterPropertySet.AddProperty(GoogleProperties.ModifiedByProperty);

            return filterPropertySet;
        }


        /// <summary>
        /// Gets a flag which determines whether the download process should call Get Filter Fields function.
        /// </summary>
        /// <value>
        /// True - if the download process should call Get Filter Fields function; otherwise, False.
        /// </value>
        public bool SupplyFilters
        {
            get { return true; }
        }


        /// <summary>
        /// Gets a value indicating whether [supports filtering].
        /// </summary>
        /// <value>
        /// <c>true</c> if [supports filtering]; otherwise, <c>false</c>.
        /// </value>
        public bool SupportsFiltering
        {
            get { return false; }
        }


        #endregion

        #region Security

        /// <summary>
        /// Given an Id of a user or a group, this method returns the details of the entity.
        /// </summary>
        /// <param name="id">The entity Id.</param>
        /// <returns>A SecurityEntity object holding the details of the entity</returns>
        public SecurityEntity GetEntityDetails(string id)
        {
            User user;
            Group group;
            // The two caches are checked first, each under its own lock, so the same id found
            // again returns the same object.
            lock (_users)
            {
                if (_users.TryGetValue(id, out user))
                {
                    return user;
                }
            }
            lock (_groups)
            {
                if (_groups.TryGetValue(id, out group))
                {
                    return group;
                }
            }
            // On a cache miss, the id is always treated as a user. GetSecurityEntity never returns
            // null, so the group branch below and the final null are never reached.
            user = GetSecurityEntity(id, true) as User;
            if (user != null)
            {
                return user;
            }
            
            group = GetSecurityEntity(id, false) as Group;
            if (group != null)
            {
                return group;
            }
           
            

            return null;
        }


        /// <summary>
        /// Extracts the Access Control List object for the specified item.
        /// </summary>
        /// <param name="item">The provided item</param>
        /// <returns></returns>
        public AccessControlList GetItemACL(Item item)
        {
            Log.WriteLine(LogLevel.Info,"GoogleExporter","Extracting Security of item {0}",item.Name);
            // When security export is turned off, no item gets an ACL at all.
            if (!_customOptions.ExportSecurity)
            {
                return null;
            }

            var type =
                (ItemType)item.GetPropertyValue(GoogleProperties.ItemTypeProperty);
            switch (type)
            {
                    
                case ItemType.Server:
                case ItemType.Event:
                case ItemType.Tasks:
                case ItemType.TaskItem:
                    {
                        
                        // Servers, events, tasks and task items have no ACL of their own. They
                        // take their security from their parent.
                        item.InheritSecurity = true;
                        return null;
                    }
            }

            string itemtype;
            // Documents and Drive folders share the "Drive" handler. Every other type looks up a
            // handler by its enum name, as for example "Calendar".
            if (type == ItemType.GoogleDocumentFolder || type ==ItemType.Document)
            {
                itemtype = "Drive";
            }
            else
            {
                itemtype = type.ToString();
            }
           
            

            IItemHandler itemHandler;
            if (_itemHandler.Handlers.TryGetValue(itemtype, out itemHandler))
            {
                // Only calendars and Drive content produce an ACL. Any other type that has a
                // handler still returns null.
                if (type==ItemType.Calendar)
                {
                    return GetCalendarAcl(item, itemHandler);
                }
                else if(type == ItemType.Document || type==ItemType.GoogleDocumentFolder)
                {
                    return GetDocumentAcl(item, itemHandler);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the ACL for the given documents.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="itemHandler">The item handler.</param>
        /// <returns>Returns acl list if element is of the type Document else nul</returns>
        private AccessControlList GetDocumentAcl(Item item, IItemHandler itemHandler)
        {
            var permissionList = itemHandler.GetDocumentAcl(item);
            if (permissionList == null)
            {
                return null;
            }
            var acl = new AccessControlList();
            foreach (var permission in permissionList)
            {
                Role aceRole = GoogleRoles.NoneRole;
                // Roles are matched by substring and checked in order owner, writer, reader. The
                // first match wins, and any role not matched maps to None.
                if (permission.Role.Contains("owner"))
                {
                    aceRole = GoogleRoles.OwnerRole; 
                }
                else if (permission.Role.Contains("writer"))
                {
                    aceRole = GoogleRoles.WriteRole;
                }
                else if (permission.Role.Contains("reader"))
                {
                    aceRole = GoogleRoles.ReadRole;
                }

                string entityName;
                // The entity name falls back from display name, to email, to permission id. That
                // way every entry gets a non-empty key, as long as the id is set.
                if (!string.IsNullOrEmpty(permission.Name))
                {
                    entityName = permission.Name;
                }
                else if (!string.IsNullOrEmpty(permission.EmailAddress))
                {
                    entityName = permission.EmailAddress;
                }
                else
                {
                    entityName = permission.Id;
                }
                // Only the "user" type becomes a User. Groups, domains and "anyone" are all mapped
                // to Group.
                var isUser = permission.Type.Equals("user");
                acl.AddEntry(new AccessControlEntry(aceRole.Mask,
                    GetSecurityEntity(entityName, isUser))
                    );
            }
            return acl;
        }

        /// <summary>
        /// Returns the SecurityEntity.
        /// </summary>
        /// <param name="entityId">The entity's id.</param>
        /// <param name="isUser">The is user.</param>
        /// <returns>Returns a group or user base on the specified parameters.</returns>
        private SecurityEntity GetSecurityEntity(string entityId,bool isUser)
        {
            SecurityEntity securityEntity;
            
            if (isUser)
            {
                // All three name fields get the same id. This keeps the cache key, the FullName,
                // equal to the id that GetEntityDetails looks up.
                securityEntity = new User(entityId,
                            entityId, entityId, null);
                AddUser(securityEntity as User);
            }
            else
            {
                securityEntity = new Group(entityId,
                                entityId, entityId);
                AddGroup(securityEntity as Group);
            }

            return securityEntity;
        }

        /// <summary>
        /// Adds the user.
        /// </summary>
        /// <param name="user">The user.</param>
        private void AddUser(User user)
        {
            lock (_users)
            {
                // A duplicate id keeps the first instance. The new object is still returned to the
                // caller and is not cached.
                if (!_users.ContainsKey(user.FullName))
                {
                    _users.Add(user.FullName, user  );
                }
            }
        }
        /// <summary>
        /// Adds the group.
        /// </summary>
        /// <param name="googleGroup">The google group.</param>
        private void AddGroup(Group googleGroup)
        {
            lock (_groups)
            {
                if (!_groups.ContainsKey(googleGroup.DisplayName))
                {
                    _groups.Add(googleGroup.DisplayName, googleGroup );
                }
            }
            
        }

        /// <summary>
        /// Gets the acl of calendar.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="itemHandler">The item handler.</param>
        /// <returns></returns>
        private AccessControlList GetCalendarAcl(Item item, IItemHandler itemHandler)
        {
            var userAcls = itemHandler.GetCalendarAcl(item);
            var acl = new AccessControlList();
            // The result is enumerated without a null check, so the handler must return a list,
            // even an empty one, never null.
            foreach (AclRule userAcl in userAcls)
            {
                Role aceRole = GoogleRoles.NoneRole;
                if (userAcl.Role.Contains("owner"))
                {
                    aceRole = GoogleRoles.OwnerRole;
                }
                else if (userAcl.Role.Contains("writer"))
                {
                    aceRole = GoogleRoles.WriteRole;
                }
                else if (userAcl.Role.Contains("reader") || userAcl.Role.Contains("freeBusyReader"))
                {
                    aceRole = GoogleRoles.ReadRole;
                }
                // Only the "user" scope type becomes a User. A group, domain or default scope is
                // mapped to Group, using the scope value as its id, or the scope type when there is no value.
                var isUser = userAcl.Scope.Type.Equals("user");
                
                acl.AddEntry(new AccessControlEntry(aceRole.Mask,
                                                    GetSecurityEntity(userAcl.Scope.Value ?? userAcl.Scope.Type, isUser)));
            }
            return acl;
        }

       
        /// <summary>
        /// Gets the ACL for the given folder.
        /// </summary>
        /// <param name="folder">The folder for which security should be extracted.</param>
        /// <returns>
        /// A list of security entities.
        /// </returns>
        public AccessControlList GetFolderACL(Folder folder)
        {
            return GetItemACL(folder);
        }

        /// <summary>
        /// Gets the permissions.
        /// </summary>
        /// <returns>
        /// A list of permissions supported by the exporter
        /// </returns>
        public Permission[] GetPermissions()
        {
            
            return GooglePermissions.AllPermissions;
        }

        /// <summary>
        /// Gets the roles.
        /// </summary>
        /// <returns>
        /// A list of roles supported by the exporter.
        /// </returns>
        public Role[] GetRoles()
        {
            return GoogleRoles.AllRoles;
        }


        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns>
        /// Returns the count of the items.
        /// </returns>
        /// <exception cref="System.NotImplementedException"></exception>
        public int GetItemCount(Folder parent)
        {
            throw new NotImplementedException();
        }
        
        /// <summary>
        /// Indicates whether the exporter supports items counting
        /// </summary>
        /// <value>
        /// True when the exporter supports item counting; False - otherwise.
        /// </value>
        public bool SupportsCounting
        {
            get { return false; }
        }

        #endregion

        #region Filesystem Structure

        /// <summary>
        /// Returns a list of propertysets of the filesystem.
        /// </summary>
        /// <returns></returns>
        public PropertySet[] GetPropertiesSets()
        {
            // The base sets come first, and handler sets are added after them only when missing,
            // so each set appears once.
            var propertyList = new List<PropertySet>(_allPropertySets);
            foreach (var handler in _itemHandler.PropertySets)
            {
                if (!propertyList.Contains(handler))
                {
                    propertyList.Add(handler);
                }
            }
            return propertyList.ToArray () ;
        }

        /// <summary>
        /// Gets a list of  views designed with the exporter.
        /// </summary>
        /// <returns>
        /// A list of views
        /// </returns>
        public EcmView[] GetViews()
        {
            return null;
        }


        /// <summary>
        /// Returns the root folders.
        /// </summary>
        /// <returns>Returns root folders.</returns>
        public Folder[] GetRootFolders()
        {
            
            Log.WriteLine(LogLevel.Info,"GoogleExporter","Getting root folders.");
            
            // The list is rebuilt on every call, so any sets added earlier are dropped.
            _allPropertySets = new List<PropertySet>();
            _allPropertySets.Add(GooglePropertySets.FolderPropertySet);
            _allPropertySets.Add(GooglePropertySets.DocumentPropertySet);
            var folders = new List<Folder>();
            // The root folder has the fixed id "-1". GetSubFolders recognises it by
            // ItemType.Server, not by this id.
            var googleRoot = new Folder(null, GoogleServer, "-1", GooglePropertySets.FolderPropertySet);
            SetItemPropertyValue(googleRoot, GoogleProperties.IdProperty, "-1");
            SetItemPropertyValue(googleRoot, GoogleProperties.ItemTypeProperty, ItemType.Server);
            // ItemTypeIdProperty takes the same number as the ItemType position. The root server
            // gets 0, matching the first icon in the image list.
            SetItemPropertyValue(googleRoot, GoogleProperties.ItemTypeIdProperty, 0);
            SetItemPropertyValue(googleRoot, GoogleProperties.TitleProperty, GoogleServer);
            folders.Add(googleRoot);
            return folders.ToArray();
        }


        /// <summary>
        /// Returns the sub folders.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns>
        /// Returns the child folders of the parant..
        /// </returns>
        public Folder[] GetSubFolders(Folder parent)
        {
            Log.WriteLine(LogLevel.Info,"GoogleExporter","Extracting Subfolders.");
            // Children already attached to the folder are returned as they are, and Google is not
            // queried again.
            if (parent.HasChildFolders)
            {
                return parent.ChildFolders.ToArray();
            }
            var folders = new List<Folder>();
            var parentItemType =
                (ItemType)parent.GetPropertyValue(GoogleProperties.ItemTypeProperty);
            switch (parentItemType)
            {
                case ItemType.Server:
                    // The root lists accounts through the directory service. Each returned user
                    // folder must carry UserContextProperty, because the User case below reads it.
                    folders.AddRange(ItemHandler.DirectoryService.GetUsers(parent));
                    break;
                case ItemType.User:
                    // Each user gets fixed virtual folders whose ids use the user's context. Each
                    // folder also copies that context, so that later handler calls act as that
                    // user.
                    var drive = new GoogleFolder(parent, GoogleDrive, parent.GetPropertyValue(GoogleProperties.UserContextProperty).ToString() + "(" + GoogleDrive + ")", GooglePropertySets.FolderPropertySet);
                    SetItemPropertyValue(drive, GoogleProperties.IdProperty, parent.GetPropertyValue(GoogleProperties.UserContextProperty).ToString());
                    SetItemPropertyValue(drive, GoogleProperties.ItemTypeProperty, ItemType.GoogleDrive);
                    // The value 1 matches the GoogleDrive icon position in the image list.
                    SetItemPropertyValue(drive, GoogleProperties.ItemTypeIdProperty, 1);
                    SetItemPropertyValue(drive, GoogleProperties.TitleProperty, GoogleDrive);
                    SetItemPropertyValue(drive,GoogleProperties.UserContextProperty, parent.GetPropertyValue(GoogleProperties.UserContextProperty));
                
                    folders.Add(drive);
                    var calendar = new Folder(parent, GoogleCalendars, parent.GetPropertyValue(GoogleProperties.UserContextProperty).ToString() + "(" + GoogleCalendars + ")", GooglePropertySets.FolderPropertySet);
                    SetItemPropertyValue(calendar, GoogleProperties.IdProperty, parent.GetPropertyValue(GoogleProperties.UserContextProperty));
                    SetItemPropertyValue(calendar, GoogleProperties.ItemTypeProperty, ItemType.Calendars);
                    // The value 6 matches the Calendars icon position in the image list.
                    SetItemPropertyValue(calendar, GoogleProperties.ItemTypeIdProperty, 6);
                    SetItemPropertyValue(calendar, GoogleProperties.TitleProperty, GoogleCalendars);
                    SetItemPropertyValue(calendar, GoogleProperties.UserContextProperty, parent.GetPropertyValue(GoogleProperties.UserContextProperty));
                    folders.Add(calendar);

                    // The Tasks and Contacts folders exist only when their options are turned on.
                    // Drive and Calendars are always added.
                    if (_customOptions.ExportCalendarTask)
                    {
                        var task = new Folder(parent, GoogleTasks, parent.GetPropertyValue(GoogleProperties.UserContextProperty).ToString() + "(" + GoogleTasks + ")", GooglePropertySets.FolderPropertySet);
                        SetItemPropertyValue(task, GoogleProperties.IdProperty, parent.GetPropertyValue(GoogleProperties.UserContextProperty).ToString());
                        SetItemPropertyValue(task, GoogleProperties.ItemTypeProperty, ItemType.TaskLists);
                        // The value 13 is set here for task lists.
                        SetItemPropertyValue(task, GoogleProperties.ItemTypeIdProperty, 13);
                        SetItemPropertyValue(task, GoogleProperties.TitleProperty, GoogleTasks);
                        SetItemPropertyValue(task, GoogleProperties.UserContextProperty, parent.GetPropertyValue(GoogleProperties.UserContextProperty));
                        folders.Add(task);
                    }
                    if(_customOptions.ExportGoogleContacts)
                    {
                        var contacts = new Folder(parent, GoogleContacts, parent.GetPropertyValue(GoogleProperties.UserContextProperty).ToString() + "(" + GoogleContacts + ")", GooglePropertySets.FolderPropertySet);
                        SetItemPropertyValue(contacts, GoogleProperties.IdProperty, parent.GetPropertyValue(GoogleProperties.UserContextProperty).ToString());
                        SetItemPropertyValue(contacts, GoogleProperties.ItemTypeProperty, ItemType.Contacts);
                        // The value 4 matches the Contacts icon position in the image list.
                        SetItemPropertyValue(contacts, GoogleProperties.ItemTypeIdProperty, 4);
                        SetItemPropertyValue(contacts, GoogleProperties.TitleProperty, GoogleContacts);
                        SetItemPropertyValue(contacts, GoogleProperties.UserContextProperty, parent.GetPropertyValue(GoogleProperties.UserContextProperty));
                        folders.Add(contacts);
                    }
                    break;
                default:
                {
                    // Calendars, task lists and contact folders have no subfolders. Their contents
                    // come through GetFolderItems.
                    if (!IsParentOfTypeCalendarOrTask(parent))
                    {
                        try
                        {
                            var items = _itemHandler.GetFolders(parent);
                            if (items != null)
                            {
                                folders.AddRange(items);
                            }
                        }
                        catch (Exception exception)
                        {
                            // A failure in listing is logged and reported as a warning, and an
                            // empty list is returned, so one folder never stops the whole tree.
                            Log.WriteLine(LogLevel.Error, this, string.Format("Failed retrieving list of {0}.", parent.Name),
                                         exception);
                            _executionReport.AddEntry(ExecutionReportEntryType.Warning,
                                                      string.Format("Failed retrieving list of {0}. See logs for details.",
                                                                    parent.Name));
                        }
                    }
                }
                    break;
            }
            return folders.ToArray();
        }
        
        /// <summary>
        /// Determines whether this instance is parent of type calendar task.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns></returns>
        private bool IsParentOfTypeCalendarOrTask( Folder parent)
        {
            var parentItemType =
                       (ItemType)parent.GetPropertyValue(GoogleProperties.ItemTypeProperty);
            switch (parentItemType)
            {
                case ItemType.Calendar:
                case ItemType.Tasks:
                case ItemType.Contacts:
                    return true;
                default:
                    return false;
            }
            
        }

        /// <summary>
        /// Returns the sub folders lite.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns>
        /// Returns the child folders of the given parent.
        /// </returns>
        public Folder[] GetSubFoldersLite(Folder parent)
        {
            return GetSubFolders(parent);
        }


        /// <summary>
        /// Gets the folder.
        /// </summary>
        /// <param name="folder">The folder.</param>
        public void GetFolder(Folder folder)
        {
        }


        /// <summary>
        /// Gets the folder items.
        /// </summary>
        /// <param name="parent">The folder.</param>
        /// <param name="filters">Specifies the filter used to select items.</param>
        /// <param name="useORcondtion">Indicates whether to use an AND condition when applying the filter.</param>
        /// <param name="numberOfItems">The number of items to return.</param>
        /// <returns>
        /// An array of details of all items contained in the folder.
        /// </returns>
        public Item[] GetFolderItems(Folder parent, PropertyValuePair[] filters, bool useORcondtion,
                                            int numberOfItems)
        {
            Log.WriteLine(LogLevel.Info,"GoogleExporter","Extracting items of folder {0} ",parent.Name);
            var items = new List<Item>();
            
            var parentItemType = (ItemType)parent.GetPropertyValue(GoogleProperties.ItemTypeProperty);

            switch (parentItemType)
            {
                // The server and user nodes hold only folders, never items.
                case ItemType.Server:
                case ItemType.User:
                    return items.ToArray();
                default:
                {
                    try
                    {
                        // A failure here is reported as a warning and gives an empty array, so the
                        // export continues with the next folder.
                        var result = _itemHandler.GetItems(parent);
                        if (result != null)
                        {
                            items.AddRange(result);
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.WriteLine(LogLevel.Error, this, "Failed reading items of '{0}'", parent.Name, exception);
                        _executionReport.AddEntry(ExecutionReportEntryType.Warning,
                                                  "Failed reading items of '{0}'. See logs for details.", parent.Name);
                    }
                }break;
            }

            return items.ToArray();
        }


        #endregion

        #region Utilities


        /// <summary>
        /// Intializes the google propertysets.
        /// </summary>
        private void InitializeGooglePropertySets()
        {
            GoogleProperties.InitializeProperties(_customOptions);
            GooglePropertySets.InitializePropertySets(_customOptions);
        }

        /// <summary>
        /// Gets the icons image list.
        /// </summary>
        /// <value>
        /// The icons image list.
        /// </value>
        public ImageList IconsImageList
        {
            get { return _iconsImageList; }
        }

        /// <summary>
        /// Initializes the image list and adds the corresponding icons.
        /// </summary>
        private void InitializeImageList()
        {
            _iconsImageList = new ImageList();
            _iconsImageList.ColorDepth = ColorDepth.Depth24Bit;
            //ItemType.Server
            var bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmGoogleExporter), GoogleServer);
            // Each Add appends at the next index, and that index must equal the numeric value of
            // the ItemType named in the comment above it. The Server icon is added first, so it
            // sits at index 0. Fuchsia pixels in the bitmap become transparent.
            _iconsImageList.Images.Add(bitmap, Color.Fuchsia);

            //ItemType.GoogleDrive
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmGoogleExporter), "Drive");
            _iconsImageList.Images.Add(bitmap, Color.Fuchsia);
            //ItemType.Folder
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmGoogleExporter), "folder");
            _iconsImageList.Images.Add(bitmap, Color.Fuchsia);
            //ItemType.Document
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmGoogleExporter), "Drive");
            _iconsImageList.Images.Add(bitmap, Color.Fuchsia);
            //ItemType.Contacts
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmGoogleExporter), "Contacts");
            _iconsImageList.Images.Add(bitmap, Color.Fuchsia);
            //ItemType.Contact
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmGoogleExporter), "Contact");
            _iconsImageList.Images.Add(bitmap, Color.Fuchsia);
            //ItemType.Calendars
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmGoogleExporter), "Calendars");
            _iconsImageList.Images.Add(bitmap, Color.Fuchsia);
            //ItemType.Calendar
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmGoogleExporter), "folder");
            _iconsImageList.Images.Add(bitmap, Color.Fuchsia);
            //ItemType.Event
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmGoogleExporter), "Calendars");
            _iconsImageList.Images.Add(bitmap, Color.Fuchsia);

            //ItemType.Albums
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmGoogleExporter), "Albums");
            _iconsImageList.Images.Add(bitmap, Color.Fuchsia);
            //ItemType.Album
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmGoogleExporter), "Albums");
            _iconsImageList.Images.Add(bitmap, Color.Fuchsia);
            //ItemType.Picture
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmGoogleExporter), "Albums");
            _iconsImageList.Images.Add(bitmap, Color.Fuchsia);
            //ItemType.Group
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmGoogleExporter), "Group");
            _iconsImageList.Images.Add(bitmap, Color.Fuchsia);

            //ItemType.Tasks
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmGoogleExporter), "task");
            _iconsImageList.Images.Add(bitmap, Color.Fuchsia);
            //ItemType.TaskFolder
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmGoogleExporter), "folder");
            _iconsImageList.Images.Add(bitmap, Color.Fuchsia);
            //ItemType.TaskLists
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmGoogleExporter), "folder");
            _iconsImageList.Images.Add(bitmap, Color.Fuchsia);
            //ItemType.TaskItem
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmGoogleExporter), "user");
            _iconsImageList.Images.Add(bitmap, Color.Fuchsia);
        }

        /// <summary>
        /// Gets the index of the image list icon.
        /// </summary>
        /// <param name="itemType">Type of the item.</param>
        /// <returns> Returns the index of the image list icon.
        /// </returns>
        public int GetImageListIconIndex(int itemType)
        {
            // The icon index equals the item type's numeric value, so the images added in
            // InitializeImageList must stay in the same order as the ItemType values. Adding or
            // reordering an ItemType without adding its icon at the matching position shows the
            // wrong icon for every later type.
            return itemType;
        }

        /// <summary>
        /// Gets the index of the image list icon.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>Returns the index of the image list icon.
        /// </returns>
        public int GetImageListIconIndex(Item item)
        {
            // The enum value is used directly as the icon index. For example, an item typed as the
            // ninth member of ItemType gets the ninth image added in InitializeImageList.
            var itemType = (ItemType) item.GetPropertyValue(GoogleProperties.ItemTypeProperty);
            return (int) itemType;
        }

        /// <summary>
        /// Gets the exporter's name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get { return GoogleServer; }
        }

        /// <summary>
        /// Gets the exporter's version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public string Version
        {
            get { return "0.3"; }
        }

        /// <summary>
        /// Does exporter require client to provide authentication.
        /// </summary>
        /// <value>
        /// True if exporter requires authentication not be provided by client; otherwise - false.
        /// </value>
        public bool RequiresAuthentication
        {
            get { return true; }
        }
        /// <summary>
        /// Gets a value indicating whether [requires open authentication].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [requires open authentication]; otherwise, <c>false</c>.
        /// </value>
        public bool RequiresOpenAuthentication
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether [requires STA thread model export].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [requires STA thread model export]; otherwise, <c>false</c>.
        /// </value>
        public bool RequiresStaThreadModelExport
        {
            get { return false; }
        }

        /// <summary>
        /// Do exporter support export to a full migration format
        /// </summary>
        /// <value>
        /// True - when exporter supports export to a full migration format; otherwise - false.
        /// </value>
        public bool SupportFullExport
        {
            get { return true; }
        }

        /// <summary>
        /// Do exporter support export to a lite migration format
        /// </summary>
        /// <value>
        /// True - when exporter supports export to a lite migration format; otherwise - false.
        /// </value>
        public bool SupportLiteExport
        {
            get { return true; }
        }

        /// <summary>
        /// Do exporter supports remote access (when exporter export documents is possible to specify on which machine the export will take place)
        /// </summary>
        /// <value>
        /// True - if exporter support remote access; otherwise - false
        /// </value>
        public bool SupportsRemoteAccess
        {
            get { return false; }
        }

        /// <summary>
        /// Does exporter supports export with two threads (one for reading one for writing)
        /// </summary>
        /// <value>
        /// True - of exporter can run export with 2 threads; otherwise - false
        /// </value>
        public bool SupportsThreads
        {
            get { return true; }
        }

        /// <summary>
        /// Hidden type property name
        /// </summary>
        public string TypePropertyName
        {
            get { return ""; }
        }
        /// <summary>
        /// Exporter sends for documents a unique set of version comments for each version,
        /// Otherwize it will repeat the last comment on all versions.
        /// </summary>
        public bool HasUniqueVersionComments
        {
            get { return true; }
        }

        /// <summary>
        /// Basic exporter doesn't have any external apps running, thus always return false. 
        /// </summary>
        public bool AppsRunning
        {
            get { return false; }
        }

        /// <summary>
        /// Basic exporter doesn't have any external apps running, thus return an empty array. 
        /// </summary>
        public string[] RunningApps
        {
            get { return new string[0]; }
        }

        /// <summary>
        /// Sets the item property value. Catch exceptions: log and add an entry to the execution report.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="property">The property.</param>
        /// <param name="value">The value.</param>
        private void SetItemPropertyValue(Item item, Property property, object value)
        {
            try
            {
                // A failure in setting a property is logged and reported, but not thrown. The item
                // is still returned without that value.
                item.AddPropertyValue(property, value);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "GoogleExporter",
                             "An error occurred at item {0} when setting property {1} to {2}", item.Href, property.Title,
                             value == null ? "(null)" : value, ex);
                _executionReport.AddEntry(ExecutionReportEntryType.Warning,
                                "An error occurred at item {0} when setting property {1} to {2}. See logs for details.",
                                item.Href, property.Title, value == null ? "(null)" : value);
            }
        }

        /// <summary>
        /// Supports the orcondition for Filtering.
        /// </summary>
        public bool SupportOrFilteringCondition
        {
            get { return false; }
        }

        // Members of the exporter interface this exporter has no use for: no pause/resume, no partial
        // migration, no folder analysis, no filter XML.
        public event PauseAndResumeDelegate pauseAndResumeEvent;
        public void PauseAndResumeDelegate() { if (pauseAndResumeEvent != null) pauseAndResumeEvent(); }
        public bool SupportsPauseResume { get { return false; } }
        public void Pause() { }
        public void Resume() { }
        public void SetMRE(ManualResetEvent mre) { }
        public bool SuportsPartialMigration { get { return false; } }
        public bool IsPartialMigration { get; set; }
        public string[] FoldersToExport { get; set; }
        public string PreviousRePortLoacation { get; set; }
        public bool IsDBConnected { get { return false; } }
        public bool IsFolderAnalyzable { get { return false; } }
        public void GetFoldersize(Folder folder, AnalysisReport analysisReport) { }
        public void IsAnalyzableFolder(Folder[] folder) { }
        public string GetFilterXmlForItem(Item item) { return string.Empty; }
        public string ExportSpecData { get; set; }
        public Dictionary<string, List<string>> SkippedGroupsWithTheirSubGroupCount { get; set; }
        public Dictionary<string, int> GroupWithMaximumUsers { get; set; }

        #endregion
    }
    #endregion
}

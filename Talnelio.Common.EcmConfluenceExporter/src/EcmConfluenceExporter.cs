/*
 * Adapts a Confluence server to the exporter framework as one part of a partial class. The caller
 * first sets the custom options, then calls Init to build the per-run lookup tables, then Connect,
 * which signs in through the REST helper and then through the SOAP-style ConfluenceService.
 * GetRootFolders and GetSubFolders then build the folder tree lazily: server, then spaces, then
 * fixed category folders. In a partial migration, the tree is instead seeded from the failed rows
 * of earlier HTML export reports. Close logs out, empties the tables and nulls them, so Init must
 * run again before another export.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.Helpers;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.RestApi;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;
using Group = Talnelio.Common.EcmExporter.Group;
using ImageFormat = System.Drawing.Imaging.ImageFormat;
using ImageList = System.Windows.Forms.ImageList;
using RemoteAttachment = Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2.RemoteAttachment;
using User = Talnelio.Common.EcmExporter.User;


namespace Talnelio.Common.EcmConfluenceExporter
{
	public partial class EcmConfluenceExporter : PauseAndResume, IEcmXmlStoreExporter, ISecurityExporter
	{
		#region Public Fields

		/// <summary>
		/// Static, so every exporter instance in the process shares this map; each constructor call
		/// replaces it with an empty one.
		/// </summary>
		public static ConcurrentDictionary<string, string> AttachmentToValidName;
		private static List<string> _addedSpaceKeys;
		/// <summary>
		/// Static and recreated by Init, then cleared and set to null by Close, so it is only
		/// usable between those two calls.
		/// </summary>
		public static Dictionary<long, ConfluencePageItem> ItemIdToPageItem;
		#endregion

		#region Private Fields

		private readonly List<int> _directRoots;
		private readonly Dictionary<string, List<long>> _spaceKeyToBlogIds;
		/// <summary>
		/// Service timeout in milliseconds, shared by all instances; Connect sets it from the
		/// ConfluenceServiceTimeOut app setting or falls back to 300000.
		/// </summary>
		public static int _timeout;
		#endregion

		#region Constructor

		/// <summary>
		/// Only the image list and the attachment-name and space-key collections are built here;
		/// the per-run tables are left null until Init runs.
		/// </summary>
		public EcmConfluenceExporter()
		{
			InitImageList();
			AttachmentToValidName = new ConcurrentDictionary<string, string>();
			_addedSpaceKeys = new List<string>(0);
			_spaceKeyToBlogIds = new Dictionary<string, List<long>>();
		}

		#endregion

		#region Private Properties

		private string _hostName;
		private string _baseUrl;
		private string ConnectionString { get; set; }

		private string AttachmentFolderPath { get; set; }

		#endregion

		#region Implementation of IEcmXmlStoreExporter

		public string Name
		{
			get { return "Confluence"; }
		}

		public string Version
		{
			get
			{
				// Before Connect has read a version from the server there is nothing to format.
				if (_confluenceVersion == null)
				{
					return "NA";
				}

				// Joins the major, minor and patch parts with dots, for example 7, 4 and 1 give
				// "7.4.1".
				return string.Format("{0}.{1}.{2}", _confluenceVersion.MajorVersion, _confluenceVersion.MinorVersion,
					_confluenceVersion.PatchLevel);
			}
		}

		public bool IsConnected { get; private set; }

		/// <summary>
		/// Does not contact the server; it reports the outcome of the last Connect, succeeding only
		/// when a service exists and IsConnected is set, and otherwise returning the error text
		/// Connect stored.
		/// </summary>
		public bool TestConnection(out string errorMessage)
		{
			try
			{
				if (_service != null && IsConnected)
				{
					errorMessage = string.Empty;
					_connectionErrorMessage = string.Empty;
					return true;
				}

				errorMessage = _connectionErrorMessage;
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
			}

			return false;
		}

		public bool RequiresAuthentication
		{
			get { return true; }
		}

		public bool RequiresOpenAuthentication
		{
			// Confluence signs in with a user name and a password (TestConnection refuses an empty one),
			// so the wizard's connection page shows the password box.
			get { return true; }
		}

		public bool RequiresStaThreadModelExport
		{
			get { return false; }
		}

		public bool SupportsRemoteAccess
		{
			get { return true; }
		}

		private string _connectionErrorMessage;

		/// <summary>
		/// Signs in in two stages: ApiHelper's REST login and version lookup first, then a
		/// ConfluenceService built from the same credentials. It returns false for bad input or an
		/// authorization failure with a message left for TestConnection. Other failures surface as
		/// an exception carrying URL, version and the inner error.
		/// </summary>
		public bool Connect(string connection, string username, string password, bool runAsCommandLine)
		{
			// The cross-space attachment setting is copied into the shared ConfluenceUtils here,
			// so custom options have to be assigned before Connect for it to take effect.
			if (_customOptions == null)
			{
				Log.WriteLine(LogLevel.WrnMsg, LogName, "No custom options were specified");
				_executionReport.AddEntry(ExecutionReportEntryType.Warning, "No custom options were specified");
			}
			else
			{
				ConfluenceUtils.ExportCrossSpaceAttachments = _customOptions.ExportCrossSpaceAttachments;
			}

			// The configured value is read as milliseconds and logged in minutes, for example
			// 600000 is logged as 10; a missing or non-numeric value gives the 300000 ms (5
			// minute) default.
			if (int.TryParse(ConfigurationManager.AppSettings["ConfluenceServiceTimeOut"], out _timeout))
			{
				Log.WriteLine(LogLevel.InfoMsg, "Setting timeout to '{0}' minutes as defined in configuration file",
					_timeout / 60000);
			}
			else
			{
				Log.WriteLine(LogLevel.InfoMsg, "Manually setting timeout for 5 minutes");
				_timeout = 300000;
			}

			bool isWebLoginSuccess;
			// Cleared before validation so that a failed attempt never leaves a service from an
			// earlier connection looking usable.
			_service = null;
			IsConnected = false;
			if (!IsValidCredential(connection, username, password, out _connectionErrorMessage))
			{
				Log.WriteLine(LogLevel.InfoMsg, LogName, _connectionErrorMessage);
				return false;
			}
			try
			{
				try
				{

					string errorMessage = string.Empty;
					isWebLoginSuccess = ApiHelper.Initialize(connection, username, password, out errorMessage);

					if (!isWebLoginSuccess)
					{
						_connectionErrorMessage = errorMessage;
						return isWebLoginSuccess;
					}

					// Clears the helper maps before the new server's data is read, so entries from
					// a previous connection are not mixed in.
					SoapHelperExtensions.ClearMaps();
					_confluenceVersion = ApiHelper.Connect<RestApiService.Models.ConfluenceServerManifest>("rest/applinks/1.0/manifest.json", false);
					// When the server version supports the REST API, the user name is replaced by
					// the one the server returns for the signed-in account, and that name is
					// passed to the ConfluenceService below.
					if (CheckIfServerSupportRestApi(_confluenceVersion.MajorVersion, _confluenceVersion.MinorVersion))
					{
						var confluenceUser = ApiHelper.Connect<RestApiService.Models.ConfluenceUser>("rest/api/user/current",
							true);
						username = confluenceUser.username;
					}
				}
				catch (Exception ex)
				{
					// The three checks below compare the REST error text with "unauthorized" and
					// use the major-version threshold of 1000 to choose between a cloud hint, an
					// email hint and a generic credentials message.
					var isUnAunthorized = ex.Message.Equals("unauthorized", StringComparison.OrdinalIgnoreCase);
					var isUserNameContainingEmail = username.Contains("@");
					if (isUnAunthorized && isUserNameContainingEmail && _confluenceVersion.MajorVersion < 1000)
					{
						_connectionErrorMessage = "Email is supported as username for only cloud version";
						Log.WriteLine(LogName, ex);
						return false;
					}

					if (isUnAunthorized && _confluenceVersion.MajorVersion > 999 && !isUserNameContainingEmail)
					{
						_connectionErrorMessage = "Authentication failed. Try using email instead of username to login.";
						Log.WriteLine(LogName, ex);
						return false;
					}

					if (isUnAunthorized)
					{
						_connectionErrorMessage = string.Format("Error connecting to Confluence server url '{0}'." +
						                                        "\nPlease check ServerAddress, Username and Password.",
							connection);
						Log.WriteLine(LogName, ex);
						return false;
					}

					// Any other failure is rethrown so the outer catch turns it into the detailed
					// connection error.
					Log.DebugWrite(LogName, "Error occured while initializing rest api.", ex);
					throw new Exception(_connectionErrorMessage);
				}

				_service = new ConfluenceService(new Authentication.Authentication(username, password, connection));
				ConfluenceUtils.Service = _service;
				// If the REST call produced no version object, the ConfluenceService itself
				// supplies the version values.
				if (_confluenceVersion == null)
				{
					Log.DebugWrite(LogName, "Using SOAP method of getting version.");
					_confluenceVersion = _service;
				}

				if (_service == null)
				{
					return false;
				}

				// IsConnected is set before Login runs, so it stays true even when Login returns
				// false.
				IsConnected = true;
				return _service.Login();
			}
			catch (Exception exception)
			{
				// The detailed text, which includes the full exception, goes to the thrown
				// exception; the shorter message stored for TestConnection only names the URL.
				var errorDetails = string.Format("Error Connecting to confluence server.\n URL: {0}\nVersion: {1}.{2}\nException: {3}",
					_confluenceVersion?.HostName ?? connection, _confluenceVersion?.MajorVersion, _confluenceVersion?.MinorVersion, exception);
				_connectionErrorMessage = string.Format("Error connecting to Confluence server url '{0}'." +
				                                        "\nPlease check ServerAddress, Username and Password.",
					connection);
				throw new Exception(errorDetails);
			}
		}

		/// <summary>
		/// Rejects an empty URL, user name or password, in that order, and returns the first
		/// matching message.
		/// </summary>
		private bool IsValidCredential(string connection, string username, string password, out string errorMessage)
		{
			errorMessage = string.Empty;

			if (string.IsNullOrEmpty(connection))
			{
				errorMessage = "Connection url must not be empty";
				return false;
			}

			if (!connection.StartsWith("http://") && !connection.StartsWith("https://"))
			{
				connection = "http://" + connection;
			}

			connection = connection.TrimEnd('/');
			if (string.IsNullOrEmpty(username))
			{
				errorMessage = "Username must not be empty";
				return false;
			}

			if (string.IsNullOrEmpty(password))
			{
				errorMessage = "Password must not be empty";
				return false;
			}

			return true;
		}

		/// <summary>
		/// Creates empty per-run tables that the export code fills; it must run before an export
		/// and again after Close, which nulls them.
		/// </summary>
		public bool Init()
		{
			Log.SetSeparateLogFile(LogName, LogName);
			Log.WriteLine(LogName, "Initializing Confluence");
			_users = new Dictionary<string, User>();
			_groups = new Dictionary<string, Group>();
			_itemIdToItemTitle = new Dictionary<long, string>();
			_macroFolderToItems = new Dictionary<Folder, List<Item>>();
			_WordDocFolderToItems = new Dictionary<Folder, List<Item>>();
			_taskFolderToItems = new Dictionary<Folder, List<Item>>();
			_chartFolderToItems = new Dictionary<Folder, List<Item>>();
			ItemIdToPageItem = new Dictionary<long, ConfluencePageItem>(0);
			_itemIdToCrossAttachments = new ConcurrentDictionary<long, List<string>>();

			return true; // always return true
		}


		public void Close()
		{
			// Logout is attempted only when a token and a service exist; a failure is logged at
			// info level and never stops the cleanup below.
			if (_token != null && !string.IsNullOrEmpty(_token.ToString()) && _service != null)
			{
				try
				{
					ApiHelper.ResetCredential();
					_service.Logout();
				}
				catch (Exception ex)
				{
					Log.WriteLine(LogLevel.InfoMsg, this, "Failed to close Confluence service", ex);
				}
			}

			IsConnected = false;
			if (_users != null)
			{
				_users.Clear();
				_users = null;
			}

			if (_groups != null)
			{
				_groups.Clear();
				_groups = null;
			}

			if (_itemIdToItemTitle != null)
			{
				_itemIdToItemTitle.Clear();
				_itemIdToItemTitle = null;
			}

			if (_taskFolderToItems != null)
			{
				_taskFolderToItems.Clear();
				_taskFolderToItems = null;
			}

			if (ItemIdToPageItem != null)
			{
				ItemIdToPageItem.Clear();
				ItemIdToPageItem = null;
			}

			if (_itemIdToCrossAttachments != null)
			{
				_itemIdToCrossAttachments.Clear();
				_itemIdToItemTitle = null;
			}
		}

		/// <summary>
		/// With a full migration it returns a single server folder plus any spaces named in
		/// AdditionalRootFolders. With a partial migration it rebuilds the list of items to
		/// re-export from earlier reports and returns only the spaces found there. Errors in the
		/// full path are logged and reported, and whatever was collected is returned.
		/// </summary>
		public Folder[] GetRootFolders()
		{
			var rootFolders = new List<Folder>();

			if (IsPartialMigration == false)
			{
				try
				{
					Folder rootSite;

					rootSite = new Folder(null, "Confluence Server", _service.BaseUrl, ConfluencePropertySets.ServerPropertySet);
					rootSite.AddPropertyValue(ConfluenceProperties.TitleProperty, "Confluence");
					rootSite.AddPropertyValue(ConfluenceProperties.SourceItemUrlProperty, _service.BaseUrl);
					rootSite.AddPropertyValue(ConfluenceProperties.VersionProperty,
						_service.MajorVersion + "." + _service.MinorVersion);
					// The build id is written as 0; only the major and minor versions are taken
					// from the service.
					rootSite.AddPropertyValue(ConfluenceProperties.ServerBuildIdProperty, 0);
					rootSite.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, ItemType.Confluence);
					rootSite.AddPropertyValue(ConfluenceProperties.FolderPathProperty, rootSite.Path);
					rootFolders.Add(rootSite);

					if (_customOptions.AdditionalRootFolders.Count > 0)
					{
						// Entries may be a bare space key or a "Name(KEY)" folder name; the helper
						// accepts both forms.
						IfFoundAddGivenSpaceToRootFolder(_customOptions.AdditionalRootFolders, rootFolders);
					}
				}
				catch (Exception exception)
				{
					Log.WriteLine(LogLevel.ErrMsg, LogName, "Failed reading root site", exception);
					_executionReport.AddEntry(ExecutionReportEntryType.Error,
						"Failed reading root site. Error source: {0} Descriptions: {1}", exception.Source, exception.Message);
				}
			}
			else
			{
				// Each earlier per-folder report under PreviousRePortLoacation is scanned; the
				// summary report matches the same file pattern and is filtered out.
				var diskFolders = Directory.GetFiles(PreviousRePortLoacation, "Exporter_Report_*.html").Where(x => !x.Contains("Exporter_Report_Summary_"));

				_itemsToReExport = new ItemsToReExport();
				foreach (var file in diskFolders)
				{
					var report = new HtmlAgilityPack.HtmlDocument();
					report.Load(file);
					// Selects the cells whose evc attribute is greater than 0; the row of each
					// such cell is a failed item, with name in column 0, path in column 1 and type
					// in column 3.
					var failedCells = report.DocumentNode.SelectNodes("//td[(@evc > '0')]");
					if (failedCells == null)
						continue;

					foreach (var tr in failedCells)
					{
						var tds = tr.ParentNode.SelectNodes(".//td");
						var type = tds[3].InnerText;
						var name = tds[0].InnerText;
						var path = tds[1].InnerText;
						var temp = path.Split('/');
						// Joins the first two segments so temp[0] is the space folder, for example
						// "Confluence Server/Docs(DOC)/Wiki Pages Attachments/Page1/a.png" gives
						// temp[0] "Confluence Server/Docs(DOC)", temp[1] "Wiki Pages Attachments"
						// and temp[2] "Page1".
						if (temp.Length > 1 && temp[0].Equals("Confluence Server"))
						{
							temp = path.Replace("Confluence Server/", "").Split('/');
							temp[0] = "Confluence Server/" + temp[0];
						}

						// A failed folder is re-exported whole, together with its matching pages
						// or attachments folder. A folder inside an attachments tree also brings
						// in its space's page folder, which is marked not whole, so it is only
						// traversed to reach the failed items.
						if (type.Equals("Folder", StringComparison.OrdinalIgnoreCase))
						{
							_itemsToReExport.FoldersToRexport.Add(new ReExportItem { Name = name, Id = path, Path = path, ExportWhole = true });
							if (name.Equals("Wiki Pages"))
							{
								_itemsToReExport.FoldersToRexport.Add(new ReExportItem { Name = "Wiki Pages Attachments", Path = path, ExportWhole = true });
							}
							else if (name.Equals("Blog Pages"))
							{
								_itemsToReExport.FoldersToRexport.Add(new ReExportItem { Name = "Blog Pages Attachments", Path = path, ExportWhole = true });
							}
							else if (path.EndsWith("Wiki Pages Attachments"))
							{
								_itemsToReExport.FoldersToRexport.Add(new ReExportItem { Name = name, Path = path, ExportWhole = true });
							}
							else if (path.EndsWith("Wiki Pages Attachments"))
							{
								_itemsToReExport.FoldersToRexport.Add(new ReExportItem { Name = "Wiki Pages", Path = path.Replace("Wiki Pages Attachments", "Wiki Pages"), ExportWhole = true });
							}
							else if (path.EndsWith("Blog Pages Attachments"))
							{
								_itemsToReExport.FoldersToRexport.Add(new ReExportItem { Name = "Blog Pages", Path = path.Replace("Blog Pages Attachments", "Blog Pages"), ExportWhole = true });
							}
							else if (path.Contains("Wiki Pages Attachments"))
							{
								_itemsToReExport.FoldersToRexport.Add(new ReExportItem { Name = "Wiki Pages", Path = temp[0] + "/Wiki Pages", ExportWhole = false });
								_itemsToReExport.FoldersToRexport.Add(new ReExportItem { Name = "Wiki Pages Attachments", Path = temp[0] + "/" + temp[1], ExportWhole = true });
							}
							else if (path.Contains("Blog Pages Attachments"))
							{
								_itemsToReExport.FoldersToRexport.Add(new ReExportItem { Name = "Blog Pages", Path = temp[0] + "/Blog Pages", ExportWhole = false });
								_itemsToReExport.FoldersToRexport.Add(new ReExportItem { Name = "Blog Pages Attachments", Path = temp[0] + "/" + temp[1], ExportWhole = true });
							}
						}
						else
						{
							// A failed file is re-exported by its path. The folders above it are
							// added with ExportWhole false so the walk can reach the file without
							// exporting their other content.
							_itemsToReExport.FilesToReExport.Add(new ReExportItem { Name = name, Id = path, ExportWhole = true, Path = path });
							_itemsToReExport.FoldersToRexport.Add(new ReExportItem { Name = "Wiki Pages", Path = temp[0] + "/Wiki Pages", ExportWhole = false });

							// For an attachment, the owning page's attachment folder (temp[2]) is
							// re-exported whole as well.
							if (path.Contains("/Wiki Pages Attachments/"))
							{
								_itemsToReExport.FoldersToRexport.Add(new ReExportItem { Name = "Wiki Pages", Path = temp[0] + "/Wiki Pages", ExportWhole = false });
								_itemsToReExport.FoldersToRexport.Add(new ReExportItem { Name = "Wiki Pages Attachments", Path = temp[0] + "/" + temp[1], ExportWhole = true });
								_itemsToReExport.FoldersToRexport.Add(new ReExportItem { Name = temp[2], Path = temp[0] + "/" + temp[1] + "/" + temp[2], ExportWhole = true });
							}

							if (path.Contains("/Blog Pages Attachments/"))
							{
								_itemsToReExport.FoldersToRexport.Add(new ReExportItem { Name = "Blog Pages", Path = temp[0] + "/Blog Pages", ExportWhole = false });
								_itemsToReExport.FoldersToRexport.Add(new ReExportItem { Name = "Blog Pages Attachments", Path = temp[0] + "/" + temp[1], ExportWhole = true });
								_itemsToReExport.FoldersToRexport.Add(new ReExportItem { Name = temp[2], Path = temp[0] + "/" + temp[1] + "/" + temp[2], ExportWhole = true });
							}
						}
					}
				}

				// Every space taken from the reports is resolved and added as a root folder in the
				// same way as additional root folders.
				IfFoundAddGivenSpaceToRootFolder(FoldersToExport.ToList(), rootFolders);
			}
			return rootFolders.ToArray();
		}

		/// <summary>
		/// For "Name(KEY)" the key is cut out between the brackets, for example "Docs(DOC)": the
		/// start is IndexOf("(")+1 = 5 and the length is 8 - 5 = 3, giving "DOC". Keys for which
		/// GetSpace returns null are skipped silently.
		/// </summary>
		private void IfFoundAddGivenSpaceToRootFolder(List<string> givenSpaceKeys, List<Folder> rootFolders)
		{
			foreach (var spaceKey in givenSpaceKeys)
			{
				var key = spaceKey;
				if (key.Contains("("))
				{
					var openBracketPosition = spaceKey.IndexOf("(")+1;
					key = key.Substring(openBracketPosition, spaceKey.IndexOf(")")-openBracketPosition);
				}
				var space = GetSpace(key);
				if (space == null)
					continue;

				var folder = new Folder(null, string.Format(space.name + "({0})", space.key), space.url, ConfluencePropertySets.SpacePropertySet);
				folder.AddPropertyValue(ConfluenceProperties.TitleProperty, space.name);
				folder.AddPropertyValue(ConfluenceProperties.SourceItemUrlProperty, space.url);
				folder.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, ItemType.Space);
				folder.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, space.key);
				folder.AddPropertyValue(ConfluenceProperties.FolderPathProperty, "\\" + space.name);
				rootFolders.Add(folder);

			}
		}

		public Folder[] GetSubFolders(Folder parent)
		{
			Log.WriteLine(LogLevel.DebugMsg, LogName, "Retrieving sub folders of folder '{0}' Handle: {1}", parent.Name, parent.Href);

			// Children already attached to the folder are returned as they are, so each level is
			// built only once.
			if (parent.HasChildFolders)
			{
				return parent.ChildFolders.ToArray();
			}

			var subFolders = new List<Folder>();

			// Which children are created depends only on the parent's item type; any type other
			// than server or space gets an empty array.
			var type = (ItemType)parent.GetPropertyValue(ConfluenceProperties.ItemTypeProperty);
			if (type == ItemType.Confluence)
			{
				Folder personalSpaceFolder = null;
				if (_customOptions.ExportPersonalSpaces)
				{
					personalSpaceFolder = new Folder(parent, "Personal Spaces", _service.BaseUrl + "Personal Spaces", ConfluencePropertySets.FolderPropertySet);
					personalSpaceFolder.AddPropertyValue(ConfluenceProperties.TitleProperty, "Personal Spaces");
					personalSpaceFolder.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, ItemType.PersonalSpacesFolder);
					subFolders.Add(personalSpaceFolder);
				}

				var spaces = GetSpaces();
				if (spaces == null || spaces.Length < 1)
				{
					Log.WriteLine(LogLevel.InfoMsg, LogName, "No spaces found!");
					return subFolders.ToArray();
				}

				foreach (var space in spaces)
				{
					var spaceParentFolarderInCaseOfPersonal = parent;
					// Personal spaces are placed under the "Personal Spaces" folder, and are
					// skipped when that folder was not created.
					if (space.type == "personal")
					{
						if (_customOptions.ExportPersonalSpaces == false || personalSpaceFolder == null)
							continue;

						spaceParentFolarderInCaseOfPersonal = personalSpaceFolder;
					}
					var rootfolderpath = GetRootFolders();
					var folder = new Folder(spaceParentFolarderInCaseOfPersonal, space.name + "(" + space.key + ")", space.url, ConfluencePropertySets.SpacePropertySet);
					folder.AddPropertyValue(ConfluenceProperties.TitleProperty, space.name);
					folder.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, ItemType.Space);
					folder.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, space.key);
					folder.AddPropertyValue(ConfluenceProperties.FolderPathProperty, "/" + rootfolderpath[0].Path);
					subFolders.Add(folder);
				}
			}
			else if (type == ItemType.Space)
			{
				if (_customOptions.ExportPage)
				{
					var wikiPages = CreateFolder(parent, "Wiki Pages", ItemType.WikiPagesFolder);
					subFolders.Add(wikiPages);
				}

				if (_customOptions.ExportEmails)
				{
					var mailFolder = CreateFolder(parent, "Emails", ItemType.MailFolder);
					subFolders.Add(mailFolder);
				}

				if (_customOptions.ExportBlog)
				{
					var blogPages = CreateFolder(parent, "Blog Pages", ItemType.BlogPagesFolder);
					subFolders.Add(blogPages);
				}

				// Bookmark folders are offered only when the server's major version is below 4.
				if (_customOptions.ExportBookMarks && _service.MajorVersion < 4)
				{
					var bookmarks = CreateFolder(parent, "Bookmarks", ItemType.BookMarksFolder);
					subFolders.Add(bookmarks);
				}
			}

			return subFolders.ToArray();
		}

		public Folder[] GetSubFoldersLite(Folder parent)
		{
			return GetSubFolders(parent);
		}

		public void GetFolder(Folder folder)
		{
			throw new NotImplementedException("GetFolder() Not Implemted!");
		}


		/// <summary>
		/// Defines the fields a user can filter items on: title, dates, creator, modifier, id and
		/// keywords.
		/// </summary>
		public PropertySet GetFilterFields()
		{
			var propertySet = new PropertySet("filter", "Filter", false);
			propertySet.AddProperty(ConfluenceProperties.TitleProperty);
			propertySet.AddProperty(ConfluenceProperties.ModifiedProperty);
			propertySet.AddProperty(ConfluenceProperties.CreatedProperty);
			propertySet.AddProperty(ConfluenceProperties.CreatorProperty);
			propertySet.AddProperty(ConfluenceProperties.ModifierProperty);
			propertySet.AddProperty(ConfluenceProperties.IdProperty);
			propertySet.AddProperty(ConfluenceProperties.KeywordsProperty);
			return propertySet;
		}

		public string GetFilterXmlForItem(Item item)
		{
			return string.Empty;
		}

		public int GetItemCount(Folder parent)
		{
			return 0;
		}


		#endregion

		#region ExporterStatics
		private readonly IExecutionReport _executionReport = new EcmExecutionReport();
		#endregion

		#region Confluence Service API

		#region Private Fields

		private static Token _token;
		private ConfluenceService _service;
		private IConfluenceVersion _confluenceVersion;
		private CustomOptions _customOptions;
		protected const string LogName = "Confluence Exporter";

		#endregion

		private ImageList _imageList;
		private Dictionary<string, User> _users;
		private Dictionary<string, Group> _groups;
		private Dictionary<string, string> _pageIDType;

		public static Dictionary<long, List<RemoteAttachment>> _pageAttachments =
			new Dictionary<long, List<RemoteAttachment>>();

		private Dictionary<long, string> _itemIdToItemTitle;

		private Dictionary<Folder, List<Item>> _WordDocFolderToItems;
		private Dictionary<Folder, List<Item>> _taskFolderToItems;
		private static object _threadLockForChart;


		#endregion

		#region static variables



		/// <summary>
		/// Runs once before the first use of the class, so the static property, property-set,
		/// permission and role tables exist before any Folder is built with ConfluencePropertySets.
		/// </summary>
		static EcmConfluenceExporter()
		{
			_threadLockForChart = new object();
			ConfluenceProperties.InitializeProperties();
			ConfluencePropertySets.InitializePropertySets();
			ConfluencePermissions.InitializePermissions();
			ConfluenceRoles.InitializeRoles();
		}
		#endregion

		#region Task List Values 
		private object _threadLock = new object();

		private object _threadLockForItemIdToItemTitle = new object();
		private object _threadLockForMacro = new object();
		private object _threadLockForTask = new object();
		private static RegexOptions OPTIONS = RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline;
		/// <summary>
		/// Matches wiki-markup task lists from "{tasklist" to the closing "{tasklist}"; Singleline
		/// lets the lazy match run across line breaks, and it stops at the first closing tag.
		/// </summary>
		private static readonly Regex taskItemVersion3OrLess = new Regex(@"{tasklist.*?{tasklist}", RegexOptions.Compiled | RegexOptions.Singleline);
		/// <summary>
		/// Matches either the tasklist macro or an ac-task-list element; because the match is lazy,
		/// each match ends at the nearest closing tag, so neighbouring lists stay separate.
		/// </summary>
		private static readonly Regex taskList = new Regex("<ac-macro ac-name=\\\"tasklist\\\">.*?</ac-macro>|<ac-task-list>.*?</ac-task-list>", OPTIONS);
		private static readonly Regex taskRow = new Regex(@"<tr.*?</tr>", OPTIONS);
		private static readonly Regex taskCol = new Regex(@"<p>(?<targetlink>.*?)</p>", OPTIONS);
		private static readonly Regex taskItems = new Regex(@"<ac-task>.*?</ac-task>", OPTIONS);
		/// <summary>
		/// Captures the attribute kind after "ri-" as userIdType and its value as id, from an empty
		/// ri-user element.
		/// </summary>
		private static readonly Regex RegexForRiUserMatching = new Regex("<ri-user ri-(?<userIdType>\\S+)=\"(?<id>\\S+)\"></ri-user>",
			RegexOptions.Compiled);
		private static readonly Regex RegexForDateTimeMatching = new Regex("<time datetime=\"(?<dateTime>\\S+)\"></time>",
			RegexOptions.Compiled);

		/// <summary>
		/// Matches a code macro or a pre block, lazily and across lines, up to the nearest closing
		/// tag.
		/// </summary>
		private static readonly Regex codeMacro = new Regex(@"<ac-macro ac-name=""code"">.*?</ac-macro>|<pre>.*?</pre>", RegexOptions.Compiled | RegexOptions.Singleline);
		#endregion

		#region Public Field

		public bool _analyzerShowHideStatus = false;
		#endregion

		#region ReExport Code

		/// <summary>
		/// Static like ItemIdToPageItem; Init creates it and Close clears it.
		/// </summary>
		private static ConcurrentDictionary<long, List<string>> _itemIdToCrossAttachments;

		private ItemsToReExport _itemsToReExport;


		private Dictionary<string, string> spaceIds = new Dictionary<string, string>();

		private List<ExporterContext> _exporterContext = new List<ExporterContext>();
		#endregion

		#region chart
		private ProgressStatusIndicator _psi = new ProgressStatusIndicator();
		private const string MarkupImageFolderName = "MarkupImage";
		#endregion

		#region Get All Versions

		private object lockCurrentlyReExportingFolder = new object();
		private List<ReExportItem> childFoldersToExport = new List<ReExportItem>();
		#endregion
	}
}

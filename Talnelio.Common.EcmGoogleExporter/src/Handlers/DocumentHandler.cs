using System;
using System.Linq;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Runtime.Caching;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Google;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Http;
using Google.Apis.Services;
using Google.Apis.Requests;
using Google.Apis.Util;
using Rest = Google.Apis.Drive.v2.Data;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmGoogleExporter.CustomOptions;
using Talnelio.Common.EcmGoogleExporter.Model;
using Talnelio.Common.ExecutionReport;
using Microsoft.Win32;

namespace Talnelio.Common.EcmGoogleExporter.Handlers
{
    using IO = System.IO;

    /// <summary>
    /// Drive entries pass through the base class as IDirectResponseSchema, so folders, files and
    /// revisions are cast back to File or Revision wherever their fields are needed.
    /// </summary>
    class DocumentHandler : ItemHandlerBase<IDirectResponseSchema>
    {
        /// <summary>
        /// Export settings read by the other methods: the revision count cap, whether revisions are
        /// exported at all, and the target format for each native Google type.
        /// </summary>
        private readonly CustomOptions.CustomOptions _customOptions;
        // Driver Timeouts are set to 300 secs or the settings value.
        private double _googleDriveTimeout;
        // The logged in user's OAuth cedentials Instance.
        private readonly  UserCredential _credential;

        /// <summary>
        /// Registers the document property set for export and reads the GoogleDriveTimeout app
        /// setting. Every DriveService built later by GetDriveServiceSession in this instance takes
        /// its HttpClient timeout from that setting.
        /// </summary>
        public DocumentHandler(UserCredential credential, CustomOptions.CustomOptions customOptions, IExecutionReport executionReport)
            : base(executionReport)
        {
            // Assign default credential. Other user sevice session will be created with Impersonate credential.
            _credential = credential;
            _customOptions = customOptions;
            
            //All the properties to be exported
            AllPropertySets.Add(GooglePropertySets.DocumentPropertySet);

            // set up the driver timeout for the exporter's needs.
            if (!Double.TryParse(ConfigurationManager.AppSettings["GoogleDriveTimeout"], out _googleDriveTimeout))
            {
                // The value is read as milliseconds when the HttpClient timeout is set, so an app
                // setting of 60000 gives a 60-second timeout. A missing or non-numeric setting
                // falls back to this value.
                _googleDriveTimeout = 300000; //set it to 300 seconds default.
            }
        }

        /// <summary>
        /// Get the Google Drive session for the user specified in the userName context
        /// </summary>
        /// <param name="userName">The details of the user that service living for</param>
        internal DriveService GetDriveServiceSession(string userName)
        {
            // Stays null, and is returned as null, when the cache holds something other than a
            // DriveService under the session key, because a new service is only built when the key
            // is absent.
            DriveService driveService = null;

            // Session Data manager
            MemoryCache cache = MemoryCache.Default;
            // create a new session name
            string sessionName = String.Format("{0}-{1}", userName, "Google Drive");
            // get the cache item by session name
            CacheItem cacheSessionItem = cache.GetCacheItem(sessionName, null);

            // does the cache item exists in the cache and if so is it an existing session name item
            if (cacheSessionItem != null)
            {
                // For user "u1" the key is "u1-Google Drive", so each user name gets its own
                // cached service, credential and handler chain.
                driveService = cacheSessionItem.Value as DriveService;

                // Setting the entry again with a new policy restarts the ten-minute sliding
                // window. Without this, a service used often could still expire in the middle of a
                // long export.
                if (driveService != null)
                {
                    //Replenish the cache expiry window.
                    cache.Set(cacheSessionItem, new CacheItemPolicy { SlidingExpiration = TimeSpan.FromMinutes(10d) });
                }

            }
            else
            {
                // Picks the HTTP initializer that adds authorization to every request this service
                // sends.
                IConfigurableHttpClientInitializer credentialInitializer = null;

                // if the authenticated user is the same as the user to impersonate the user to impersonate 
                // then use the to _credential classes existing oauth2 token to access the drive service.
                if (_credential.UserId.Equals(userName))
                {
                    // The comparison is an exact, case-sensitive string match, so only an
                    // identical user name reuses the logged-in user's own OAuth token.
                    credentialInitializer = _credential;
                }
                // otherwise use the impersonation method using the jwt token to impersonate the user to access the drive service.
                else
                {
                    // Any other user name goes through the impersonation helper, which asks for
                    // the full Drive scope so that listing, revisions, permissions, comments and
                    // downloads can all use the same session.
                    credentialInitializer = Utils.ImpersonateUser(userName, new[] {DriveService.Scope.Drive});
                }

                // The built-in back-off retries on exceptions and on 503 responses. The handler
                // added below covers 403 rate-limit replies, which this policy does not include.
                driveService = new DriveService(new Google.Apis.Services.BaseClientService.Initializer
                {
                    ApplicationName = "TalnelioExporter",
                    HttpClientInitializer = credentialInitializer,
                    DefaultExponentialBackOffPolicy = ExponentialBackOffPolicy.Exception | ExponentialBackOffPolicy.UnsuccessfulResponse503,
                    HttpClientFactory = new Google.Apis.Http.HttpClientFactory()
                });
                // Exponential back-off with a one-second delta and at most five retries. The
                // library grows the wait on each attempt.
                var backOffHandler = new BackOffHandler(new BackOffHandler.Initializer(
                                new ExponentialBackOff(TimeSpan.FromMilliseconds(1000), 5))
                {
                    // If BackOffHandler didn't understood error code return false, so
                    // default handler for response will handle an error.
                    HandleUnsuccessfulResponseFunc = (response) =>
                    {
                        // The callback decides whether a failed response should be retried.
                        // Returning false leaves the response to normal error handling.
                        try
                        {
                            // Blocks on the async error parse. The lambda captures driveService,
                            // which has been assigned by the time any request can run.
                            var content = driveService.DeserializeError(response).Result;
                            // Only a 403 whose first error reason names a per-project or per-user
                            // rate limit is retried. Other 403s, such as access denied, fail at
                            // once.
                            return
                                response.StatusCode == HttpStatusCode.Forbidden && (content.Errors[0].Reason == "rateLimitExceeded" || content.Errors[0].Reason == "userRateLimitExceeded");
                        }
                        catch (Exception)
                        {
                            // A body that cannot be parsed, or an empty or missing Errors list,
                            // means no retry instead of an exception thrown from inside the HTTP
                            // pipeline.
                            return false;
                        }
                    }
                });
                // The handler has to be attached to this service's own HttpClient. The session
                // builds its own HttpClientFactory, so every cached service carries its own copy.
                driveService.HttpClient.MessageHandler.UnsuccessfulResponseHandlers.Add(backOffHandler);
                //set the default time out for the HttpClient explicitly
                driveService.HttpClient.Timeout = TimeSpan.FromMilliseconds(_googleDriveTimeout);
                // MemoryCache.Add does not replace an existing key. If two threads build a service
                // for the same user at the same time, the second one is still returned but only
                // the first stays cached.
                cache.Add(sessionName, driveService, new CacheItemPolicy { SlidingExpiration = TimeSpan.FromMinutes(10d) });
            }

            // Callers treat this as the single way to reach Drive for a user, so timeout, retry
            // and credential choice live only here.
            return driveService;
        }

        /// <summary>
        /// The password is not used. Connecting only means a Drive service could be built or found
        /// in the cache for the user name.
        /// </summary>
        public override bool Connect(string userName, string password)
        {
            try
            {
                // we need to have an active Google Docs session service we authenticate a user.
                GetDriveServiceSession(userName);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure while building the session, including one from impersonation, lands
                // here and is reported through LastConnectionError.
                IsConnected = false;
                LastConnectionError = "Failed connecting to Google Task service: " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returning all folders as talnelio forlders and saving the original folder item
        /// </summary>
        /// <param name="parent">The parent folder</param>
        /// <returns></returns>
        public override IEnumerable<Folder> GetFolders(Folder parent)
        {
            // The parent's user context property names whose Drive is listed. CreateFolder copies
            // it onto each child so that recursion stays in the same user's session.
            DriveService driveService = GetDriveServiceSession(parent.GetPropertyValue(GoogleProperties.UserContextProperty).ToString());

            FilesResource.ListRequest request = driveService.Files.List();
            // The top-level Drive item has no Drive folder id, so the query uses the 'root' alias.
            // Deeper folders use parent.Id, which CreateFolder set to the Drive folder id.
            if ((ItemType)parent.GetPropertyValue(GoogleProperties.ItemTypeProperty) == ItemType.GoogleDrive)
                request.Q = "mimeType='application/vnd.google-apps.folder' and trashed=false and 'root' in parents ";
            else
                request.Q = "mimeType='application/vnd.google-apps.folder' and trashed=false and '"+ parent.Id + "' in parents ";
            // Because this method and GetFiles both use yield, no Drive request is sent until the
            // caller starts enumerating.
            foreach (Google.Apis.Drive.v2.Data.File folder in GetFiles(request))
            {
                Folder folderItem = CreateFolder(parent, folder);
                // CreateFolder returns null for entries that are not Drive files, and those are
                // skipped here.
                if (folderItem != null)
                    yield return folderItem;
            }
        }

        /// <summary>
        /// Creating new Talnelio folder item based on folder named item
        /// </summary>
        /// <param name="parent">The parent folder</param>
        /// <param name="item">Original folder item</param>
        /// <returns>TalnelioFolerItem</returns>
        public override Folder CreateFolder(Folder parent, IDirectResponseSchema item)
        {
            // Non-file entries give null, which GetFolders filters out.
            var folder = item as Google.Apis.Drive.v2.Data.File;
            if (folder == null)
            {
                return null;
            }

            // The name returned by the helper becomes both the item name and the stored title, so
            // the exported title can differ from the Drive title.
            string titleUnique = Utils.GetUniqueName(parent, folder.Title, true);

            // The Drive folder id is passed to the constructor and set as Id. That Id is what
            // GetFolders and GetGoogleItems put in their "in parents" query when this folder's
            // children are listed.
            var folderItem = new GoogleFolder(parent, titleUnique, folder.Id, GooglePropertySets.FolderPropertySet)
            {
                Id = folder.Id,
            };

            //Document properties
            SetItemPropertyValue(folderItem, GoogleProperties.IdProperty, folder.Id);
            // The enum and its integer form are both stored. The enum is what GetFolders,
            // GetGoogleItems and GetDocumentAcl compare against ItemType.GoogleDrive.
            SetItemPropertyValue(folderItem, GoogleProperties.ItemTypeProperty, ItemType.GoogleDocumentFolder);
            SetItemPropertyValue(folderItem, GoogleProperties.ItemTypeIdProperty, (int)ItemType.GoogleDocumentFolder);
            SetItemPropertyValue(folderItem, GoogleProperties.TitleProperty, titleUnique);
            SetItemPropertyValue(folderItem, GoogleProperties.DescriptionProperty, folder.Description);
            // Drive has to return created and modified dates here; Value on a missing date throws.
            // Both dates are stored as UTC.
            SetItemPropertyValue(folderItem, GoogleProperties.PublishedProperty, folder.CreatedDate.Value.ToUniversalTime());
            SetItemPropertyValue(folderItem, GoogleProperties.UpdatedProperty, folder.ModifiedDate.Value.ToUniversalTime());
            // The first listed owner name is recorded. The result is null when the list is empty.
            SetItemPropertyValue(folderItem, GoogleProperties.CreatedByProperty, folder.OwnerNames.FirstOrDefault());
            SetItemPropertyValue(folderItem, GoogleProperties.ModifiedByProperty, folder.LastModifyingUserName);
            // Passes the user context down so that child listings and later downloads and ACL
            // calls run in the same user's session.
            SetItemPropertyValue(folderItem, GoogleProperties.UserContextProperty, parent.GetPropertyValue(GoogleProperties.UserContextProperty));

            return folderItem;
        }

        /// <summary>
        /// Lists the non-folder entries directly under the parent. Folders, Google Forms and Google
        /// My Maps entries are excluded by the query, and trashed items are left out.
        /// </summary>
        protected override IEnumerable<IDirectResponseSchema> GetGoogleItems(Folder parent)
        {
            var googleService = GetDriveServiceSession(parent.GetPropertyValue(GoogleProperties.UserContextProperty).ToString());

            FilesResource.ListRequest request = googleService.Files.List();
            // Chooses the 'root' alias or the parent's Drive id in the same way as GetFolders.
            if ((ItemType)parent.GetPropertyValue(GoogleProperties.ItemTypeProperty) == ItemType.GoogleDrive)
                request.Q =
                    "trashed=false and mimeType != 'application/vnd.google-apps.folder' and mimeType != '" +
                    "application/vnd.google-apps.form' and mimeType != 'application/vnd.google-apps.map" +
                    "' and " +
                    "'root' in parents";
            else
                request.Q =
                    "trashed=false and mimeType != 'application/vnd.google-apps.folder' and mimeType != 'application/vnd.google-apps.form' and mimeType != '" +
                                "application/vnd.google-apps.map' and " +
                                "'" + parent.Id + "' in parents";
            // Each Drive file is yielded as IDirectResponseSchema, the type CreateItem accepts.
            foreach (Google.Apis.Drive.v2.Data.File document in GetFiles(request))
            {
                yield return document;
            }
        }

        /// <summary>
        /// Pages through a list request: it asks for up to 1000 entries per call and follows
        /// NextPageToken until Drive returns none or sends a page with no Items. If the server
        /// fills each page, 2500 files take three calls returning 1000, 1000 and 500. The method
        /// changes the request's MaxResults and PageToken, so a request object passed in here
        /// cannot be reused for a fresh listing.
        /// </summary>
        private IEnumerable<Google.Apis.Drive.v2.Data.File> GetFiles(FilesResource.ListRequest request)
        {
            request.MaxResults = 1000;
            FileList fileResult = request.Execute();
            while (fileResult.Items != null)
            {
                // Yields a copy of the current page. The next Execute only runs after the caller
                // has consumed every entry of this one.
                foreach (Google.Apis.Drive.v2.Data.File file in fileResult.Items.ToList())
                {
                    yield return file;
                }

                if (fileResult.NextPageToken == null)
                    break;

                request.PageToken = fileResult.NextPageToken;
                fileResult = request.Execute();
            }
        }

        /// <summary>
        /// Adds the export extension only when Drive reports no FileExtension, which is the case
        /// for native Google types. With the CSV option, a spreadsheet titled "Budget" becomes
        /// "Budget.csv", while an upload titled "report.pdf" with FileExtension "pdf" is left as it
        /// is.
        /// </summary>
        private string GetDocumentWithValidExtension(Google.Apis.Drive.v2.Data.File document, string extension)
        {
            if (document != null && string.IsNullOrWhiteSpace(document.FileExtension))
            {
                return document.Title + extension;
            }
            else
            {
                return document.Title;
            }
        }

        /// <summary>
        /// Builds the exporter items for one Drive file. The result is one item per selected
        /// revision when version export is on and the revision list loads, and otherwise a single
        /// item for the current file. Callers always get a list, even when it holds one item.
        /// </summary>
        public override IEnumerable<Item> CreateItem(Folder parent, IDirectResponseSchema item)
        {
            List<Item> returnValue = new List<Item>();

            var driveFile = item as Google.Apis.Drive.v2.Data.File;
            // The session is fetched before the type check because the revision list and the
            // comment fetch below both need it.
            DriveService driveService = GetDriveServiceSession(parent.GetPropertyValue(GoogleProperties.UserContextProperty).ToString());
            if (driveFile == null)
            {
                throw new ArgumentException("Item is not of type File", "entry");
            }

            string id = driveFile.Id;
            string documentTitleWithExtension = driveFile.Title;
            // The extension is used three times: in the item name, in the DocumentTypeProperty,
            // and later, through GetMimeType, to choose the export link.
            string extension = GetExtension(driveFile);

            documentTitleWithExtension = GetDocumentWithValidExtension(driveFile, extension);

            // For "Budget.csv" the preferred name is "Budget.csv" and the fallback pattern is
            // "Budget {0}.csv". Splitting at the last dot keeps the extension at the end of any
            // renamed copy.
            string titleUnique = parent.GetUnusedName(documentTitleWithExtension, GetDocumentNameWithoutExtension(documentTitleWithExtension) + " {0}" + extension, false);
            // Incremented before each item is built, so version strings start at "1" and run in
            // the order items are produced.
            int documentVersion = 0;
            int maxVersionCount;

            // An empty option exports only one revision. A non-numeric value leaves TryParse's
            // result at 0, and zero or a negative count means no cap at all in the check below.
            if (string.IsNullOrEmpty(_customOptions.MaxVersions))
            {
                maxVersionCount = 1;
            }
            else
            {
                Int32.TryParse(_customOptions.MaxVersions, out maxVersionCount);
            }

            bool isExportVersion = _customOptions.ExportVersion;
            bool supportsRevisions = true;
            List<Google.Apis.Drive.v2.Data.Revision> versions = null;

            // The revision list is fetched once per file, in a single request.
            if (isExportVersion)
            {
                try
                {
                    versions = driveService.Revisions.List(driveFile.Id).Execute().Items.ToList();
                }
                catch (GoogleApiException gae)
                {
                    // Only this message marks the file as having no revisions and adds a warning
                    // to the report. Any other API error is just logged. In both cases versions
                    // stays null, so the single latest-item branch runs.
                    if (gae.Message.Contains("File does not support revisions"))
                    {
                        supportsRevisions = false;
                        ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "File does not support revisions " + driveFile.Title);
                    }
                    Log.WriteLine(LogLevel.Warn, this, "Could not extract the versions of document '{0}' ", driveFile.Title, gae);
                }
               
            }

            // Revision items are produced only when the list actually loaded. An empty list yields
            // no items at all.
            if ((isExportVersion) && (supportsRevisions) && versions != null)
            {
                // The API's order is reversed and the first maxVersionCount entries are kept. With
                // revisions r1 to r5 in API order and a cap of 2, r5 becomes version "1" and r4
                // becomes version "2".
                if (maxVersionCount > 0)
                {
                    versions.Reverse();
                    versions = versions.Take(maxVersionCount).ToList();
                }
                //Document properties
                foreach (Revision revision in versions)
                {
                    // Storing the Revision as DriveFile is what sends DownloadItem down the
                    // revision path later. Every revision item shares the same unique name and is
                    // told apart by its version string.
                    GoogleDocument documentItem = new GoogleDocument(parent, titleUnique, revision.Id, GooglePropertySets.DocumentPropertySet, versionString: Convert.ToString(++documentVersion)) { DriveFile = revision, VersionDownloadUrl = revision.DownloadUrl };
                    // Native Google types can have revisions with no original file name, so the
                    // Drive file title is used instead.
                    string originalFileName = string.IsNullOrEmpty(revision.OriginalFilename) ? driveFile.Title : revision.OriginalFilename;
                    SetItemPropertyValue(documentItem, GoogleProperties.TitleProperty, titleUnique);
                    SetItemPropertyValue(documentItem, GoogleProperties.OriginalFileNameProperty, originalFileName);
                    SetItemPropertyValue(documentItem, GoogleProperties.IdProperty, revision.Id);
                    // Revision ids are not file ids. GetDocumentAcl reads this property to ask
                    // Drive for the permissions of the file itself.
                    SetItemPropertyValue(documentItem, GoogleProperties.ParentDocumentIdProperty, driveFile.Id);
                    SetItemPropertyValue(documentItem, GoogleProperties.ItemTypeProperty, ItemType.Document);
                    SetItemPropertyValue(documentItem, GoogleProperties.ItemTypeIdProperty, (int)ItemType.Document);
                    // This is the current file's size. DownloadVersionFile replaces it with the
                    // revision's reported size or the measured size of the export.
                    SetItemPropertyValue(documentItem, GoogleProperties.SizeProperty, driveFile.FileSize);
                    SetItemPropertyValue(documentItem, GoogleProperties.UserContextProperty, parent.GetPropertyValue(GoogleProperties.UserContextProperty));
                    SetItemPropertyValue(documentItem, GoogleProperties.KindProperty, driveFile.Kind);
                    SetItemPropertyValue(documentItem, GoogleProperties.UpdatedProperty, revision.ModifiedDate.Value.ToUniversalTime());
                    SetItemPropertyValue(documentItem, GoogleProperties.PublishedProperty, driveFile.CreatedDate.Value.ToUniversalTime());
                    SetItemPropertyValue(documentItem, GoogleProperties.OwnerProperty, driveFile.OwnerNames.FirstOrDefault());
                    SetItemPropertyValue(documentItem, GoogleProperties.ModifiedByProperty, driveFile.LastModifyingUserName);
                    SetItemPropertyValue(documentItem, GoogleProperties.DocumentTypeProperty, extension);
                    // Comments belong to the file, not to a revision, so each drawing revision
                    // item fetches and stores the same full comment list again.
                    if (driveFile.MimeType == "application/vnd.google-apps.drawing")
                    {
                        SetItemPropertyValue(documentItem, GoogleProperties.DocumentCommentProperty, GetComments(driveFile.Id, driveService));
                    }
                    returnValue.Add(documentItem);
                }
            }
            else
            {

                // A single item for the current content. Storing the File as DriveFile makes
                // DownloadItem use the latest-version path, and the item gets version "1" and
                // DocumentType.Latest.
                GoogleDocument documentItem = new GoogleDocument(parent, titleUnique, id, GooglePropertySets.DocumentPropertySet, string.Empty, Convert.ToString(++documentVersion), string.Empty, false, false, DocumentType.Latest) { DriveFile = driveFile };
                // Unlike the revision branch, this title is the Drive title with its extension,
                // not the de-duplicated item name.
                SetItemPropertyValue(documentItem, GoogleProperties.TitleProperty, documentTitleWithExtension);
                SetItemPropertyValue(documentItem, GoogleProperties.IdProperty, id);
                SetItemPropertyValue(documentItem, GoogleProperties.ItemTypeProperty, ItemType.Document);
                SetItemPropertyValue(documentItem, GoogleProperties.ItemTypeIdProperty, (int)ItemType.Document);
                SetItemPropertyValue(documentItem, GoogleProperties.SizeProperty, driveFile.FileSize);
                SetItemPropertyValue(documentItem, GoogleProperties.UserContextProperty, parent.GetPropertyValue(GoogleProperties.UserContextProperty));
                // Only the latest-version item records the Drive web link.
                SetItemPropertyValue(documentItem, GoogleProperties.AlternateLinkProperty, driveFile.AlternateLink);
                SetItemPropertyValue(documentItem, GoogleProperties.KindProperty, driveFile.Kind);
                SetItemPropertyValue(documentItem, GoogleProperties.UpdatedProperty, driveFile.ModifiedDate.Value.ToUniversalTime());
                SetItemPropertyValue(documentItem, GoogleProperties.PublishedProperty, driveFile.CreatedDate.Value.ToUniversalTime());
                SetItemPropertyValue(documentItem, GoogleProperties.OwnerProperty, driveFile.OwnerNames.FirstOrDefault());
                SetItemPropertyValue(documentItem, GoogleProperties.ModifiedByProperty, driveFile.LastModifyingUserName);
                SetItemPropertyValue(documentItem, GoogleProperties.DocumentTypeProperty, extension);
                if (driveFile.MimeType == "application/vnd.google-apps.drawing")
                {
                    SetItemPropertyValue(documentItem, GoogleProperties.DocumentCommentProperty, GetComments(driveFile.Id, driveService));
                }
                returnValue.Add(documentItem);
            }

            return returnValue;
        }

        /// <summary>
        /// Returns a dotted extension. A FileExtension reported by Drive wins and is given a
        /// leading dot if it lacks one, so "xlsx" becomes ".xlsx". Native presentations, drawings
        /// and spreadsheets map through their own format option. Any other type uses the documents
        /// format, and an option value with no case here gives ".dat".
        /// </summary>
        private string GetExtension(Google.Apis.Drive.v2.Data.File document)
        {
            if (!string.IsNullOrWhiteSpace(document.FileExtension))
            {
                if (!document.FileExtension.StartsWith("."))
                    return "." + document.FileExtension;
                return document.FileExtension;
            }

            // This is reached only for files without an extension, which are mostly native Google
            // types that can only be exported.
            switch (document.MimeType)
            {
                //SlidesType
                case "application/vnd.google-apps.presentation":
                    switch (_customOptions.PresentationsFormat)
                    {
                        case PresentationsFormat.PDF: return ".pdf";
                        case PresentationsFormat.PPT: return ".pptx";
                        case PresentationsFormat.Txt: return ".txt";
                    }
                    // The presentation format option has no mapping for its value.
                    return ".dat";
                //Drawing
                case "application/vnd.google-apps.drawing":
                    switch (_customOptions.DrawingsFormat)
                    {
                        case DrawingsFormat.JPEG: return ".jpeg";
                        case DrawingsFormat.PDF: return ".pdf";
                        case DrawingsFormat.PNG: return ".png";
                        case DrawingsFormat.SVG: return ".svg";
                    }
                    return ".dat";
                //Sheet
                case "application/vnd.google-apps.spreadsheet":
                    switch (_customOptions.SpreadsheetsFormat)
                    {
                        case SpreadsheetsFormat.PDF: return ".pdf";
                        case SpreadsheetsFormat.OpenOffice: return ".ods";
                        case SpreadsheetsFormat.CSV: return ".csv";
                        case SpreadsheetsFormat.XLS: return ".xlsx";
                        case SpreadsheetsFormat.ZIP: return ".zip";
                    }
                    return ".dat";
                // Every other MIME type, Google Docs included, falls through to the documents
                // format below.
                default:
                    break;
            }

            //Default case
            switch (_customOptions.DocumentsFormat)
            {
                case DocumentsFormat.PDF:
                    return ".pdf";
                case DocumentsFormat.ZippedHTML:
                    return ".zip";
                case DocumentsFormat.Txt:
                    return ".txt";
                case DocumentsFormat.OpenDocument:
                    return ".odt";
                case DocumentsFormat.RTF:
                    return ".rtf";
                case DocumentsFormat.DOC:
                    return ".docx";
            }
            return ".dat";
        }

        /// <summary>
        /// Writes one item's content to filename. A stored File takes the current-file path;
        /// anything else is treated as a revision. Non-Google document items are ignored.
        /// </summary>
        public override void DownloadItem(Document document, string filename)
        {
            var documentContent = document as GoogleDocument;
            if (documentContent == null)
                return;

            var driveFile = documentContent.DriveFile as Google.Apis.Drive.v2.Data.File;

            // we are dealing with the latest version of the document so retain the current code
           if (driveFile != null)
            {
                // Progress is reported to the execution report before the session is fetched, so a
                // session failure here is not caught by this method.
                ExecutionReport.AddEntry(ExecutionReportEntryType.Info, "Downloading document : " + driveFile.Title);
                var driveService = GetDriveServiceSession(document.GetPropertyValue(GoogleProperties.UserContextProperty).ToString());
                // Binary uploads carry a direct DownloadUrl. Native Google files have none and
                // offer only ExportLinks keyed by MIME type.
                if (!String.IsNullOrWhiteSpace(driveFile.DownloadUrl))
                {
                    try
                    {
                        DownloadAndSaveFile(driveService, driveFile.DownloadUrl, filename);
                        // A direct download records the size Drive reports, while the export
                        // branch records the number of bytes actually written.
                        SetItemPropertyValue(document, GoogleProperties.SizeProperty, driveFile.FileSize);
                    }
                    catch (Exception ex)
                    {
                        ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Error when downloading document : " + driveFile.Title);
                        Log.WriteLine(LogLevel.Error, this, "Error when downloading document '{0}'", driveFile.Title, ex);                        
                    }

                }
                else if (driveFile.ExportLinks != null && driveFile.ExportLinks.Any())
                {
                    // The MIME type is worked back from the target file's extension, which came
                    // from GetExtension. For example, "Budget.csv" yields the CSV type, and that
                    // selects the matching export link. If there is no link for it, nothing is
                    // written and no error is reported.
                    var mimeType = GetMimeType(filename);
                    var uri = string.Empty;
                    if (driveFile.ExportLinks.TryGetValue(mimeType, out uri))
                    {
                        try
                        {
                            // Exports have no size in the file metadata, so the written length is
                            // used instead.
                            long filesize = DownloadAndSaveFile(driveService, uri, filename);
                            SetItemPropertyValue(document, GoogleProperties.SizeProperty, filesize);
                        }
                        catch (Exception ex)
                        {
                            ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Error when downloading document : " + driveFile.Title);
                            Log.WriteLine(LogLevel.Error, this, "Error when downloading document '{0}'", driveFile.Title, ex);
                        }
                    }
                }
                // This entry is added whether the download succeeded, failed or was skipped.
                // Failures show up only as the Error entry above.
                ExecutionReport.AddEntry(ExecutionReportEntryType.Info, "Completed downloading document : " + driveFile.Title);
            }
            else
            {
                // A null here, from an item with neither a File nor a Revision, makes
                // DownloadVersionFile return without doing anything.
                var driveRevisionFile = documentContent.DriveFile as Revision;
                DownloadVersionFile(document, driveRevisionFile, filename);
            }
        }

        /// <summary>
        /// Does the same as the latest-file path, but for a Revision: it uses the direct URL when
        /// there is one, and otherwise the export link that matches the file name's MIME type.
        /// </summary>
        private void DownloadVersionFile(Document document, Revision versionFile, string filename)
        {
            if (versionFile == null)
                return;

            var driveService = GetDriveServiceSession(document.GetPropertyValue(GoogleProperties.UserContextProperty).ToString());

            if (!string.IsNullOrWhiteSpace(versionFile.DownloadUrl))
            {
                try
                { 
                  // Native types often leave OriginalFilename empty, which is why the export
                  // branch below reports document.Name instead.
                  ExecutionReport.AddEntry(ExecutionReportEntryType.Info, "Downloading version " + document.Version + " of document : " + versionFile.OriginalFilename);
                  DownloadAndSaveFile(driveService, versionFile.DownloadUrl, filename);
                  SetItemPropertyValue(document, GoogleProperties.SizeProperty, versionFile.FileSize);
                }
                catch (Exception ex)
                {
                    ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Error when downloading version document : " + versionFile.OriginalFilename);
                    Log.WriteLine(LogLevel.Error, this, "Error when downloading document '{0}'", document.Name, ex);                    
                }
                }
            else if (versionFile.ExportLinks != null && versionFile.ExportLinks.Any())
            {
                // Uses the export link for the MIME type implied by the target file's extension.
                ExecutionReport.AddEntry(ExecutionReportEntryType.Info, "Downloading version " + document.Version + " of document : " + document.Name);
                var mimeType = GetMimeType(filename);
                string uri;
                if (versionFile.ExportLinks.TryGetValue(mimeType, out uri))
                {
                    try
                    { 
                        long filesize = DownloadAndSaveFile(driveService, uri, filename);
                        SetItemPropertyValue(document, GoogleProperties.SizeProperty, filesize);
                    }
                    catch (Exception ex)
                    {
                        ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Error when downloading document : " + document.Name);
                        Log.WriteLine(LogLevel.Error, this, "Error when downloading document '{0}'", document.Name, ex);                        
                    }
                }
                    
            }
            // Added even when the revision had neither a URL nor export links and nothing was
            // written.
            ExecutionReport.AddEntry(ExecutionReportEntryType.Info, "Completed downloading document : " + document.Name);
        }
        /// <summary>
        /// Downloads the google attachment from drive.
        /// </summary>
        /// <param name="service">The drive service.</param>
        /// <param name="fileId">The file id.</param>
        /// <param name="destinationPath">The destination path.</param>
        /// <param name="fileName">Name of the file thats being downloaded.</param>
        /// <exception cref="System.Exception">Download error</exception>
        public void DownloadGoogleAttachmentFile(DriveService service, string fileId, string destinationPath,   out string fileName)
        {
            // Stays empty when the file has neither a download URL nor export links. In the export
            // branch it is set before the link lookup, so a name can be returned even though no
            // file was written.
            fileName = string.Empty;
             
            //lookup the file name
            try
            {
                // One metadata request resolves the title and which download route is open.
                var file = service.Files.Get(fileId).Execute();
                if (!string.IsNullOrEmpty(file.DownloadUrl))
                {
                    // The title is turned into a valid file system name and used as-is, without
                    // the extension logic applied to native files.
                    fileName = FileUtil.GetValidFileSystemName(file.Title);
                    DownloadAndSaveFile(service, file.DownloadUrl, IO.Path.Combine(destinationPath, fileName));
                }
                else if (file.ExportLinks != null && file.ExportLinks.Any())
                {
                    string extension = GetExtension(file);
                    // Native files are named with the configured export extension. That name then
                    // picks the export link through GetMimeType.
                    fileName = FileUtil.GetValidFileSystemName(GetDocumentWithValidExtension(file, extension));

                    string downloadUrl;
                    if (file.ExportLinks.TryGetValue(GetMimeType(fileName), out downloadUrl))
                    {
                        DownloadAndSaveFile(service, downloadUrl, IO.Path.Combine(destinationPath, fileName));
                    }
                }

            }
            catch (Exception e)
            {
                // Errors from the lookup or the download are passed on to the caller instead of
                // being recorded in the execution report.
                throw e;
            }
        }

        /// <summary>
        /// Streams a URL to a file through the service's authenticated HttpClient and returns the
        /// number of bytes written, trying up to three times. Three HttpRequestExceptions in a row
        /// sleep 3 s, 6 s and 12 s before the last one is rethrown. Other failures are retried with
        /// no wait.
        /// </summary>
        private long DownloadAndSaveFile(DriveService service, string downloadUrl, string fileSavingpath)
        {
            var retry = 3;
            long fileSize = 0;
            var delay = 3 * 1000;   // retry delay: 3 seconds
            while (retry > 0)
            {
                try
                {
                    // Using the service's HttpClient means the credential, the rate-limit back-off
                    // and the configured timeout all apply. File.Create truncates any partial file
                    // left by an earlier attempt.
                    using (var dataStream = service.HttpClient.GetStreamAsync(downloadUrl).Result)
                    using (var fileStream = IO.File.Create(fileSavingpath))
                    {
                        dataStream.CopyTo(fileStream);
                        // Read after the copy, the stream length is the number of bytes written to
                        // disk.
                        fileSize = fileStream.Length;
                        // Leaving the loop from inside the using blocks still closes both streams
                        // before the size is returned.
                        break;
                    }
                }
                catch (AggregateException ex)
                {
                    retry--;

                    // The blocking .Result wraps failures in an AggregateException;
                    // GetBaseException gets the underlying cause.
                    var innerEx = ex.GetBaseException();
                    if (innerEx is HttpRequestException)
                    {
                        // Only HTTP request failures wait before the next attempt, and each wait
                        // doubles the previous one.
                        Thread.Sleep(delay);
                        delay = delay * 2;
                    }

                    if (retry <= 0)
                    {
                        if (innerEx is TaskCanceledException)
                        {
                            // A cancellation whose token reports no cancellation request is
                            // rethrown as a TaskCanceledException whose message names the URL as
                            // timed out. Any other cancellation is rethrown unchanged.
                            if(!  (innerEx as TaskCanceledException).CancellationToken.IsCancellationRequested)
                            { 
                                throw new TaskCanceledException("The download operation has timed out for '" + downloadUrl +"'.");
                            }
                            else
                            {
                                throw innerEx;
                            }
                        }
                        else
                        {
                          throw innerEx;
                        }
                    }
                   
                }
                catch (Exception)
                {
                    // Failures outside the async call, such as creating or writing the local file,
                    // are retried at once and rethrown after the third attempt.
                    retry--;
                    if (retry <= 0)
                        throw;
                }
            }
            // The loop ends only through a successful break or a throw, so this returns the
            // written length.
            return fileSize;
        }
        
        /// <summary>
        /// Maps a file name's extension to a MIME type. The extension is lowercased, so
        /// "Report.DOCX" looks up ".docx". The built-in table is checked first, then the Windows
        /// registry's Content Type value for that extension. The result is an empty string when
        /// neither source knows it, and no export link will match an empty type.
        /// </summary>
        private static string GetMimeType(string fileName)
        {
            string mimeType = String.Empty;
            
            string extension = IO.Path.GetExtension(fileName);
            if (extension != null)
            {
                string ext = extension.ToLower();
                Consts.ExtensionMimeMapper.TryGetValue(ext, out mimeType);
                
                if (String.IsNullOrWhiteSpace(mimeType))
                {
                    // The registry fallback only covers extensions the local machine has
                    // registered, so results can differ between hosts.
                    RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(ext);
                    if (regKey != null && regKey.GetValue("Content Type") != null)
                    {
                        mimeType = regKey.GetValue("Content Type").ToString();
                    }
                }
            }
                
            return mimeType;
        }

        /// <summary>
        /// Returns the Drive permissions of a document or folder. A revision item resolves to its
        /// parent file's id, and the top-level Drive item returns null. Any failure, including
        /// missing properties or an API error, is reported and also gives null.
        /// </summary>
        public override IList<Rest.Permission> GetDocumentAcl(Item item)
        {
            try
            {
                string fileId = null;
                var docItem = item as GoogleDocument;
                if (docItem != null && docItem.DriveFile is Revision)
                {
                    fileId = item.GetPropertyValue(GoogleProperties.ParentDocumentIdProperty).ToString();
                }
                else
                {
                    fileId = item.GetPropertyValue(GoogleProperties.IdProperty).ToString();
                }
                
                if ((ItemType)item.GetPropertyValue(GoogleProperties.ItemTypeProperty) == ItemType.GoogleDrive)
                {
                    return null;
                }

                string userContext = item.GetPropertyValue(GoogleProperties.UserContextProperty).ToString();
                var service = GetDriveServiceSession(userContext);
                // Permissions are read in a single request, using the session of the user named on
                // the item.
                var permissions = service.Permissions.List(fileId).Execute();

                return permissions.Items;
            }
            catch (Exception ex)
            {
                ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Failed extracting Acl for : " + item.Name);
                Log.WriteLine(LogLevel.Error, this, "Failed extracting Acl for '{0}'", item.Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Gathers every comment on a file by following NextPageToken until it is empty, and
        /// renders them as HTML. A file with no comments gives an empty string instead of an empty
        /// wrapper.
        /// </summary>
        private string GetComments(string fileId, DriveService service)
        {
            var request = service.Comments.List(fileId);
            var allComments = new List<Comment>();
            var commentsResult = request.Execute();
            while (true)
            {
                // A page can come back without Items, and paging still continues while a token is
                // present.
                if (commentsResult.Items != null)
                    allComments.AddRange(commentsResult.Items);
                if (string.IsNullOrEmpty(commentsResult.NextPageToken))
                    break;
                request.PageToken = commentsResult.NextPageToken;
                commentsResult = request.Execute();
            }
            if (allComments.Count > 0)
                return GetCommentHtml(allComments);
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Renders each comment as a div holding author, created date, modified date and content,
        /// followed by a separate replies block when it has replies, all inside one outer div. The
        /// content is inserted as Drive returns it, so it stays HTML markup inside the paragraph.
        /// </summary>
        private string GetCommentHtml(IList<Comment> comments)
        {
            var htmlBuilder = new StringBuilder();
            htmlBuilder.AppendLine("<div>");
            foreach (var comment in comments)
            {
                htmlBuilder.AppendLine("<div>");
                htmlBuilder.AppendFormat("<p>Author: {0}</p><p>Created Date: {1}</p><p>Modified Date: {2}</p><p>Content: {3}</p>", comment.Author.DisplayName, comment.CreatedDate, comment.ModifiedDate, comment.HtmlContent);
                htmlBuilder.AppendLine("</div>");
                //replies
                var replies = comment.Replies;
                if (replies != null && replies.Count > 0)
                {
                    // The replies block is placed after the comment's own div, not nested inside
                    // it.
                    htmlBuilder.AppendLine(GetReplyHtml(replies));
                }
            }
            htmlBuilder.AppendLine("</div>");
            return htmlBuilder.ToString();
        }

        /// <summary>
        /// Uses the same four-field layout as comments, under a "Replies" heading, inside one
        /// wrapping div.
        /// </summary>
        private string GetReplyHtml(IList<CommentReply> replies)
        {
            var htmlBuilder = new StringBuilder();
            htmlBuilder.AppendLine("<div>");
            htmlBuilder.AppendLine("<p>Replies</p>");
            foreach (var reply in replies)
            {
                htmlBuilder.AppendLine("<div>");
                htmlBuilder.AppendFormat("<p>Author: {0}</p><p>Created Date: {1}</p><p>Modified Date: {2}</p><p>Content: {3}</p>", reply.Author.DisplayName, reply.CreatedDate, reply.ModifiedDate, reply.HtmlContent);
                htmlBuilder.AppendLine("</div>");
            }
            htmlBuilder.AppendLine("</div>");
            return htmlBuilder.ToString();
        }

        /// <summary>
        /// Cuts at the last dot only: "Q3.report.pdf" gives "Q3.report", a name without a dot comes
        /// back unchanged, and ".env" gives an empty string.
        /// </summary>
        private string GetDocumentNameWithoutExtension(string documentName)
        {
            if (!string.IsNullOrEmpty(documentName) && documentName.Contains("."))
            {
                return documentName.Substring(0, documentName.LastIndexOf("."));
            }
            return documentName;
        }

        public override IList<AclRule> GetCalendarAcl(Item item)
        {
            throw new NotImplementedException();
        }
    }
}

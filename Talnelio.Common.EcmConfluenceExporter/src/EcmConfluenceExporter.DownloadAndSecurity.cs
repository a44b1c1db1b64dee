/*
 * Downloads Confluence content for export and works out its access control lists. DownloadItem
 * writes a page template, an attachment or a macro image into the destination folder, checking
 * each target path with IsInsideFolder first. For ordinary attachments it falls back from the
 * attachment-data call to a direct web download. DownloadAttachments stores page attachments under
 * the nearest FileStore ancestor with GUID names. GetFolderACL and GetItemACL turn space and page
 * permissions into AccessControlList objects, resolving each user or group id through
 * GetEntityDetails, which caches results in _users and _groups under _threadLock. The rest
 * supplies tree icons whose indexes follow the order InitImageList adds bitmaps, custom-option
 * serialisation, pause/stop signalling on _psi, and folder creation.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Windows.Forms;
using System.Xml.Serialization;
using HtmlAgilityPack;
using RestSharp;
using Talnelio.Common.Branding;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;
using Talnelio.Common.EcmConfluenceExporter.CustomOption;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.Extensions;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.EcmExporterWizard;
using Talnelio.Common.ExecutionReport;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter
{
    public partial class EcmConfluenceExporter : PauseAndResume, IEcmXmlStoreExporter,
        ISecurityExporter
    {
        #region IEcmExporter and IEcmExporterMappable Members

        /// <summary>
        /// Dispatches on the document's ItemType property. Wiki pages get the page template text,
        /// attachments are fetched by one of three download paths, and macro items are downloaded
        /// from their source URL. Anything that is not a Document returns false at once.
        /// </summary>
        public bool DownloadItem(Folder parent, Item item, string destinationPath, string filename, out string errorMessage)
        {
            errorMessage = String.Empty;

            var document = item as Document;
            if (document is null)
                return false;
            
            if ((ItemType) document.GetPropertyValue(ConfluenceProperties.ItemTypeProperty) == ItemType.WikiPage) 
            {
                # region render wiki page
                // The wiki page file holds the template chosen by the configured library type
                // rather than page content fetched here.
                string contentWikiPage = GetPageTemplate();
                try
                {
                    string itemPath = destinationPath + "/" + filename;
                    // Rejects file names that resolve outside destinationPath, for example a name
                    // of "../x.html", before anything is written.
                    if (!IsInsideFolder(destinationPath, itemPath))
                        throw new IOException($"The file name '{filename}' points outside the destination folder.");
                    File.WriteAllText(itemPath, contentWikiPage);
                    // PhysicalPath is set only after the write succeeds, so a failed page keeps
                    // its previous path.
                    document.PhysicalPath =itemPath;
                }
                catch (Exception e)
                {
                    Log.WriteLine(LogLevel.ERROR, LogName, "Failed downloading item {0}", filename, e);
                    _executionReport.AddEntry(ExecutionReportEntryType.ERROR, "Failed downloading item {0}. Error source: {1} Descriptions: {2}", filename, e.Source, e.Message);
                    return false;
                }
                # endregion
            }
            else if ((ItemType)document.GetPropertyValue(ConfluenceProperties.ItemTypeProperty) == ItemType.Attachment)
            {
                // The attachment path is checked once up front because all three download routes
                // below write to this same itemPath.
                string itemPath = destinationPath + "/" + filename;
                if (!IsInsideFolder(destinationPath, itemPath))
                {
                    Log.WriteLine(LogLevel.ERROR, LogName, "Failed downloading attachment: '{0}'. The file name points outside the destination folder", filename);
                    _executionReport.AddEntry(ExecutionReportEntryType.ERROR, "Failed downloading attachment '{0}'. The file name points outside the destination folder.", filename);
                    return false;
                }
                var sourceItemUrl = document.GetPropertyValue(ConfluenceProperties.SourceItemUrlProperty);
                var filenameTitle = document.GetPropertyValue(ConfluenceProperties.FileNameProperty).ToString();

                # region  Downloading  Plantuml images
                // Attachments whose source URL points at this servlet are fetched directly over
                // HTTP and never reach GetAttachmentData.
                if (sourceItemUrl.ToString().Contains("plugins/servlet/benryanconversion?pageId"))
                {
                    try
                    {
                        Log.WriteLine(LogLevel.INFO, LogName, "Failed to downloading using getAttachmentData() method. Now, try downloading attachment:'{0}' using Web Client method ", filename);

                        // Uri.EscapeDataString keeps a user name or password containing '&', '='
                        // or '%' from breaking the query string appended to the source URL.
                        var urlPlantuml = new Uri($"{sourceItemUrl}&os_username={Uri.EscapeDataString(_service.UserName)}&os_password={Uri.EscapeDataString(_service.Password)}");

                        // DownloadWebClient is built with the exporter's _timeout.
                        DownloadWebClient client = new DownloadWebClient(_timeout);
                        client.DownloadFile(urlPlantuml, itemPath);

                        Log.WriteLine(LogLevel.INFO, LogName, "Downloaded attachment:'{0}' successfully using Web Client method", filename);
                        _executionReport.AddEntry(ExecutionReportEntryType.INFORMATION, "Downloaded attachment {0} successfully.", filenameTitle);
                        return true;
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine(LogLevel.ERROR, LogName, "Failed downloading attachment: '{0}' using Web Client method", filename, e);
                        _executionReport.AddEntry(ExecutionReportEntryType.ERROR, "Failed downloading attachment '{0}' using Web Client method. Error source: '{1}' Descriptions: '{2}'", filename, e.Source, e.Message);
                        return false;
                    }
                }
                # endregion

                # region  Downloading LucidChart images
                // LucidChart and attachment-thumbnail servlet URLs are also downloaded directly,
                // but with a plain WebClient.
                if (sourceItemUrl.ToString().Contains("plugins/servlet/lucidchart") || sourceItemUrl.ToString().Contains("plugins/servlet/attachmentThumb"))
                {
                    try
                    {
                        // The stored URL can carry HTML-escaped separators, so "&amp;" is turned
                        // back into "&" and any %xx sequences are URL-decoded before the escaped
                        // credentials are appended; for example "p?a=1&amp;b=2" becomes
                        // "p?a=1&b=2&os_username=...".
                        var urlLucidChart = new Uri(HttpUtility.UrlDecode($"{sourceItemUrl}".Replace("&amp;", "&")) + $"&os_username={Uri.EscapeDataString(_service.UserName)}&os_password={Uri.EscapeDataString(_service.Password)}");
                        using (WebClient client = new WebClient())
                        {
                            client.DownloadFile(urlLucidChart, itemPath);
                        }
                            

                        Log.WriteLine(LogLevel.INFO, LogName, "Downloaded attachment:'{0}' successfully using Web Client method", filename);
                        _executionReport.AddEntry(ExecutionReportEntryType.INFORMATION, "Downloaded attachment {0} successfully.", filename);
                        return true;
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine(LogLevel.ERROR, LogName, "Failed downloading attachment: '{0}' using Web Client method", filename, e);
                        _executionReport.AddEntry(ExecutionReportEntryType.ERROR, "Failed downloading attachment '{0}' using Web Client method. Error source: '{1}' Descriptions: '{2}'", filename, e.Source, e.Message);
                        return false;
                    }

                }
                # endregion


                # region Downloading  image
                    // These parses run outside the try below, so a missing or non-numeric parent
                    // page id or version throws to the caller instead of being reported here.
                    long id = long.Parse(document.GetPropertyValue(ConfluenceProperties.ParentPageIdProperty).ToString());
                    int version = int.Parse(document.GetPropertyValue(ConfluenceProperties.VersionProperty).ToString());

                    try
                    {
                        string dataString = sourceItemUrl?.ToString();
                        // A source value that does not start with "http" is treated as the
                        // attachment's content itself and written as text, and its size on disk is
                        // recorded as the file size.
                        if (!string.IsNullOrWhiteSpace(itemPath) && !dataString.StartsWith("http"))
                        {
                            File.WriteAllText(itemPath, dataString);
                            var len = new FileInfo(itemPath).Length;
                            document.AddPropertyValue(ConfluenceProperties.FileSizeProperty, len);
                        }
                        else
                        {
                            // Otherwise the bytes come from GetAttachmentData, keyed by parent
                            // page id, file name title and version.
                            var data = GetAttachmentData(id, filenameTitle, version);
                            File.WriteAllBytes(itemPath, data);
                        }
                      
                    document.PhysicalPath = itemPath;
                    }
                    catch (Exception e)
                    {
                    try
                    {
                        Log.WriteLine(LogLevel.INFO, LogName, "Failed to downloading using getAttachmentData() method. Now, try downloading attachment:'{0}' using Web Client method ", filename);
                        // Fallback route that builds the standard
                        // /download/attachments/{pageId}/{title} URL from the service base URL
                        // with escaped credentials, used when writing the content or calling
                        // GetAttachmentData throws.
                        var url = new Uri($"{_service.BaseUrl}/download/attachments/{id}/{filenameTitle}?&os_username={Uri.EscapeDataString(_service.UserName)}&os_password={Uri.EscapeDataString(_service.Password)}");
                        DownloadWebClient client = new DownloadWebClient(_timeout);
                        client.DownloadFile(url, itemPath);

                        Log.WriteLine(LogLevel.INFO, LogName, "Downloaded attachment:'{0}' successfully using Web Client method", filename);
                        _executionReport.AddEntry(ExecutionReportEntryType.INFORMATION, "Downloaded attachment {0} successfully.", filenameTitle);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.ERROR, LogName, "Failed downloading attachment: '{0}' using Web Client method", filename, e);
                        _executionReport.AddEntry(ExecutionReportEntryType.ERROR, "Failed downloading attachment '{0}' using Web Client method. Error source: '{1}' Descriptions: '{2}'", filename, ex.Source, ex.Message);
                        return false;
                    }
                }
                # endregion
            }


            else if ((ItemType)document.GetPropertyValue(ConfluenceProperties.ItemTypeProperty) == ItemType.MacroItem)
            {
                // Macro items are downloaded straight from their source URL, and the downloaded
                // file's length is stored as the file size property.
                var sourceItemUrl = document.GetPropertyValue(ConfluenceProperties.SourceItemUrlProperty);
                string itemPath = destinationPath + "/" + filename;
                try
                {
                    if (!IsInsideFolder(destinationPath, itemPath))
                        throw new IOException($"The file name '{filename}' points outside the destination folder.");
                    WebClient client = new WebClient();
                    client.DownloadFile(document.GetPropertyValue(ConfluenceProperties.SourceItemUrlProperty).ToString(), itemPath);
                    var fileInfo = new FileInfo(itemPath);
                    document.AddPropertyValue(ConfluenceProperties.FileSizeProperty, fileInfo.Length);
                }
                catch (Exception e)
                {
                    // A failed macro download is logged and reported here, and control then falls
                    // through to the final return.
                    Log.WriteLine(LogLevel.ERROR, LogName, "Failed downloading macro image: {0}", filename, e);
                    _executionReport.AddEntry(ExecutionReportEntryType.ERROR, "Failed downloading macro image '{0}'. Error source: '{1}' Descriptions: '{2}'", filename, e.Source, e.Message);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true only when path resolves strictly below folder. Appending "/" to folder
        /// before GetFullPath makes the prefix end in a separator, so "C:\out" matches
        /// "C:\out\a.txt" but not "C:\outer\a.txt". The length check rejects the folder itself,
        /// such as an empty file name giving "C:\out\". "C:\out/../x.txt" resolves to "C:\x.txt"
        /// and fails the prefix test.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            try
            {
                var basePath = Path.GetFullPath(folder + "/");
                var fullPath = Path.GetFullPath(path);
                return fullPath.Length > basePath.Length &&
                       fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Paths that GetFullPath cannot resolve, for example ones with invalid characters,
                // count as outside.
                return false;
            }
        }

        /// <summary>
        /// Writes each attachment of item into the FileStore folder found above the destination and
        /// rewrites the attachment's Title and PhysicalPath to match. The first failure returns
        /// false, and the remaining attachments are not processed.
        /// </summary>
        public bool DownloadAttachments(Item item, string destinationBasePath, string destinationFolder, bool useRealNames)
        {
            if (item.Attachments == null || item.Attachments.Count == 0)
                return true;

            foreach (Attachment attachment in item.Attachments)
            {
                try
                {
                    DirectoryInfo fileStoreDirectory = new DirectoryInfo(Path.Combine(destinationBasePath.Trim(), destinationFolder.Trim()));

                    // Walks up from the combined destination until a directory named exactly
                    // "FileStore" is found. If none exists the loop ends with null, and the
                    // File.WriteAllBytes call below then throws into the catch, returning false.
                    while (fileStoreDirectory != null && fileStoreDirectory.Name != "FileStore")
                    {
                        fileStoreDirectory = fileStoreDirectory.Parent;
                    }
                    
                    // On entry PhysicalPath holds the attachment version number as text; when it
                    // does not parse, version 0 is used.
                    if (!int.TryParse(attachment.PhysicalPath, out var version))
                    {
                        version = 0;
                    }

                    var attachmentRawData = GetAttachmentData(long.Parse($"{item.GetPropertyValue(ConfluenceProperties.IdProperty)}"), attachment.Title, version);

                    // A fresh GUID is the stored file name, so two attachments with the same title
                    // cannot overwrite each other.
                    var fileName = Guid.NewGuid().ToString();

                    File.WriteAllBytes(Path.Combine(fileStoreDirectory.FullName, fileName), attachmentRawData);
                    // For versions above zero the version number is spliced into the title before
                    // the extension: "report.pdf" at version 3 becomes "report3.pdf", and "README"
                    // at version 2 becomes "README2".
                    if (version > 0)
                    {
                        var extension = Path.GetExtension(attachment.Title);
                        if (string.IsNullOrEmpty(extension))
                        {
                            attachment.Title += version.ToString();
                        }
                        else
                        {
                            var index = attachment.Title.LastIndexOf(".");
                            attachment.Title = attachment.Title.Substring(0, index) + version + extension;
                        }
                    }
                    // PhysicalPath is stored relative to the FileStore's parent, such as
                    // "FileStore\<guid>", not as an absolute path.
                    attachment.PhysicalPath = Path.Combine("FileStore", fileName);

                }
                catch (Exception e)
                {
                    var msg = $"Failed downloading attachment '{attachment.Id}' for item '{item.Name}' to:\r\n" +
                              $"BasePath: '{destinationBasePath}'\r\n" +
                              $"Folder: '{destinationFolder}'\r\n" +
                              $"Title : '{attachment.Title}'";
                    Log.WriteLine(LogLevel.INFO, this, msg, e);
                    ExecutionReport.AddEntry(ExecutionReportEntryType.ERROR, msg + ". See logs for details.");
                    return false;
                }
            }

            return true;
        }

        public bool SupportLiteExport => false;

        public bool SupportFullExport => true;


        public bool DownloadItem(string uniqueId, string destinationPath, string filename)
        {
            throw new NotImplementedException("DownloadItem() Not Implemted!");

        }
        public bool DownloadAttachment(string itemId, string attachmentId, string destinationPath, string filename)
        {
            throw new NotImplementedException("DownloadAttachment() Not Implemted!");
        }

        public bool SupportsFiltering => false;

        public bool SupplyFilters => true;

        public bool SupportsCounting => false;

        public bool SupportsThreads => true;
        public IExecutionReport ExecutionReport => _executionReport;

        /// <summary>
        /// When paused, the exporter is resumed before the stop is signalled, then the stop is
        /// raised on _psi under its lock and recorded in the execution report, which is returned.
        /// </summary>
        public IExecutionReport Stop()
        {
            if (_psi.PausedSignaled)
                Resume();
            lock (_psi)
            {
                _psi.SignalStop();
            }
            _executionReport.AddEntry(ExecutionReportEntryType.NONE, "Execution stopped by user");
            return _executionReport;
        }



        /// <summary>
        /// The pause flag is set on _psi under its lock before PauseAll is called; Resume below
        /// clears it in the same order with ResumeAll.
        /// </summary>
        public void Pause()
        {
            lock (_psi)
            {
                _psi.SignalPause();
            }
            PauseAll();
        }

        public void Resume()
        {
            lock (_psi)
            {
                _psi.SignalResume();
            }

            ResumeAll();
        }




        public ImageList IconsImageList => _imageList;

        /// <summary>
        /// Icon lookup for the tree. Null maps through type 14, which hits the default case and
        /// gives index 7, and any non-folder item gets 7 too. Only folders use their ItemType.
        /// </summary>
        public int GetImageListIconIndex(Item item)
        {
            if (item == null)
                return GetImageListIconIndex(14);
            int imageIndex;

            if (item is Folder)
            {
                try
                {
                    // The unboxing cast throws if the property is missing or not an int-backed
                    // value; the catch then falls back to the default folder icon, index 7.
                    int iconIndex = (int)item.GetPropertyValue(ConfluenceProperties.ItemTypeProperty);
                    imageIndex = GetImageListIconIndex(iconIndex);
                }
                catch (Exception exception)
                {
                    Log.WriteLine(LogLevel.WARN, LogName, "Image icon of {0} is not loaded", item.GetPropertyValue(ConfluenceProperties.ItemTypeProperty), exception);
                    imageIndex = 7;
                }
            }
            else
            {
                return 7;
            }

            return imageIndex;
        }

        /// <summary>
        /// The returned numbers are positions in _imageList, so they must follow the order
        /// InitImageList adds bitmaps. Several types share an icon: all three comment and macro
        /// folder types give 6.
        /// </summary>
        public int GetImageListIconIndex(int itemType)
        {
            switch (itemType)
            {
                case 0: //Confluence
                    return 0;
                case 1: //Space
                    return 1;
                case 2: //WikiPage Folder
                    return 2;
                case 3: //BlogPage Folder
                    return 3;
                case 4: //BookmarksFolder
                    return 4;
                case 10: //Attachment Folder
                    return 5;
                case 11: //WikiPageCommentFolder
                case 12: //BlogPageCommentFolder
                case 19: //MacroItemFolder
                    return 6;
                case 20: //EmailsFolder
                    return 8;
                default: //Not found
                    return 7;
            }
        }

        /// <summary>
        /// Bitmaps are added in a fixed order that gives their indexes: Confluence 0, Space 1, wiki
        /// pages 2, blog pages 3, bookmarks 4, attachments 5, comments 6, default folder 7 and
        /// emails 8. Magenta pixels are treated as transparent.
        /// </summary>
        private void InitImageList()
        {
            _imageList = new ImageList { ColorDepth = ColorDepth.Depth24Bit};

            var bitmap = EmbeddedResourcesManager.GetBitmap(typeof (EcmConfluenceExporter), "Confluence");
            _imageList.Images.Add(bitmap, Color.Magenta);

            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmConfluenceExporter), "Space");
            _imageList.Images.Add(bitmap, Color.Magenta);

            //wiki
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmConfluenceExporter), "WikiPagesFolder");
            _imageList.Images.Add(bitmap, Color.Magenta);

            //blog
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmConfluenceExporter), "BlogPagesFolder");
            _imageList.Images.Add(bitmap, Color.Magenta);

            //bookmarks
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmConfluenceExporter), "BookmarksFolder");
            _imageList.Images.Add(bitmap, Color.Magenta);
            
            //attachment
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmConfluenceExporter), "Attachfile");
            _imageList.Images.Add(bitmap, Color.Magenta);

            //comments
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmConfluenceExporter), "Comment");
            _imageList.Images.Add(bitmap, Color.Magenta);

            //default
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmConfluenceExporter), "Folder");
            _imageList.Images.Add(bitmap, Color.Magenta);

            //Emails
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmConfluenceExporter), "EmailsFolder");
            _imageList.Images.Add(bitmap, Color.Magenta);
        }

        /// <summary>
        /// Picks the embedded template by the configured page library type; any library type other
        /// than team or modern pages uses the enterprise wiki template. On failure it logs, reports
        /// and returns null.
        /// </summary>
        private string GetPageTemplate()
        {
            try
            {
                Stream stream;
                if (_customOptions.ExportedWikiPageLibraryList == LibraryType.TeamPageLibrary)
                {
                    stream= EmbeddedResourcesManager.GetStream(typeof(EcmConfluenceExporter), "WikiPageTemplate.txt");
                }
                else if (_customOptions.ExportedWikiPageLibraryList == LibraryType.ModernPageLibrary)
                {
                    stream = EmbeddedResourcesManager.GetStream(typeof(EcmConfluenceExporter), "ModernPageTemplate.txt");
                }
                else
                {
                    stream = EmbeddedResourcesManager.GetStream(typeof(EcmConfluenceExporter), "EnterpriseWiki.txt");
                }
                // The stream is rewound before reading so the whole template is returned even if
                // the stream's position is not at the start.
                stream.Position = 0;
                return new StreamReader(stream).ReadToEnd();
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.ERROR, LogName, "Failed to load page Template {0}", ex);
                _executionReport.AddEntry(ExecutionReportEntryType.ERROR, "The wiki page template is not loaded ");
            }
            return null;
        }

        #endregion

        #region IEcmSecurityExporter Members

        private bool IsAllUserAndGroupLoaded { get; set; }

        /// <summary>
        /// Checks run in this order. Security export off, the root and the personal-spaces folder
        /// all give an empty list. Attachment folders take their parent page's ACL. Other non-space
        /// folders whose parent already has an ACL inherit, and so do comment folders. Spaces load
        /// their space permissions. Any other case gets an empty list.
        /// </summary>
        public AccessControlList GetFolderACL(Folder folder)
        {
            if (!_customOptions.ExportSecurity)
                return new AccessControlList();

            if (folder == null)
                throw new ArgumentNullException("folder");

            var type = (ItemType)folder.GetPropertyValue(ConfluenceProperties.ItemTypeProperty);
            if (type == ItemType.Confluence || type == ItemType.PersonalSpacesFolder)
                return new AccessControlList();

            if (type == ItemType.AttachmentFolder)
            {
                try
                {
                    // The direct cast to long throws if the stored parent page id is of another
                    // type, and that is caught below as a null result.
                    long pageId = (long)folder.GetPropertyValue(ConfluenceProperties.ParentPageIdProperty);
                    var itemAcl = GetItemACL(pageId);
                    // A null page ACL means reading it failed, so the folder is marked to inherit
                    // and an empty list is returned instead.
                    if (itemAcl == null)
                    {
                        folder.InheritSecurity = true;
                        return new AccessControlList();
                    }
                    return itemAcl;

                }
                catch
                {
                    return null;
                }

            }

            // Spaces are excluded here so a space always gets its own permissions read, even when
            // its parent has an ACL.
            if ((type != ItemType.Space) &&
                (folder.Parent != null) &&
                !ReferenceEquals(folder.Parent.ACL, null))
            {
                folder.InheritSecurity = true;
                return new AccessControlList();

            }

            if (type == ItemType.BlogPageCommentFolder ||
                type == ItemType.WikiPageCommentFolder)
            {
                folder.InheritSecurity = true;
                return new AccessControlList();
            }
            
            if (type == ItemType.Space)
            {
                try
                {
                    var key = folder.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty) as string;
                    ExecutionReport.AddEntry(ExecutionReportEntryType.INFORMATION, $"Retrieving ACL of space: {key}");
                    // Each permission's entity id is resolved through GetEntityDetails. An id that
                    // resolves to null is reported as a warning and skipped, and the last argument
                    // labels the source as "space=<key>".
                    return _service.GetSpacePermissions(key)
                        .ToACL(entityId =>
                        {
                            _executionReport.AddEntry(ExecutionReportEntryType.INFORMATION, $"Adding ACL: {entityId}");
                            var entity = GetEntityDetails(entityId);
                            if (entity == null)
                                ExecutionReport.AddEntry(ExecutionReportEntryType.WARNING,
                                    "Could not find User/Group: {0} so it will be skipped. It may have been disabled or deleted", entityId);
                            return entity;
                        }, $"space={key}");
                }
                catch (Exception e)
                {
                    Log.WriteLine(LogLevel.ERROR, LogName, "Failed reading ACL of folder {0}", folder.Href, e);
                    ExecutionReport.AddEntry(ExecutionReportEntryType.ERROR,
                        "Failed reading ACL of folder {0}. Error source: {1}. Descriptions: {2}.", folder.Href, e.Source,
                        e.Message);
                    return null;
                }
            }


            return new AccessControlList();
        }

        /// <summary>
        /// Only wiki and blog pages carry their own permissions; every other item type is marked to
        /// inherit and gets an empty list.
        /// </summary>
        public AccessControlList GetItemACL(Item item)
        {
            if (!_customOptions.ExportSecurity)
                return new AccessControlList();

            if (item == null)
                throw new ArgumentNullException("item");

            var itemType = (ItemType)item.GetPropertyValue(ConfluenceProperties.ItemTypeProperty);
            if (itemType == ItemType.WikiPage || itemType == ItemType.BlogPage)
            {
                long pageId;
                // The TryParse result is ignored, so an id that does not parse is looked up as
                // page 0.
                long.TryParse(item.GetPropertyValue(ConfluenceProperties.IdProperty).ToString(), out pageId);
                var itemAcl = GetItemACL(pageId);

                if (itemAcl == null)
                {
                    item.InheritSecurity = true;
                    return new AccessControlList();
                }

                return itemAcl;
            }

            item.InheritSecurity = true;
            return new AccessControlList();
        }

        /// <summary>
        /// Builds a page ACL from its content permission sets. The result is empty when the page
        /// has no sets, and null on any error so callers switch the item to inherit.
        /// </summary>
        private AccessControlList GetItemACL(long pageId)
        {
            try
            {
                var permissionDetails = GetContentPermissionSets(pageId);

                if (permissionDetails.Count() < 1)
                    return new AccessControlList();

                var permissions =
                    permissionDetails.SelectMany(item => item.contentPermissions)
                        .ToACL(id => GetEntityDetails(id), $"page={pageId}");

                // If none of the sets is of type "view" (compared case-insensitively), viewing is
                // not restricted, so the synthetic "everyone" group is granted the viewer role
                // mask.
                if (!permissionDetails.Any(item => item.type.ToLower().Equals("view")))
                {
                    var group = GetEntityDetails("everyone") as Group;
                    permissions.AddEntry(new AccessControlEntry(ConfluenceRoles.ViewerRole.Mask, group));
                }

                return permissions;
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.ERROR, LogName, "Failed reading ACL of Item with Id {0}", pageId, e);
                _executionReport.AddEntry(ExecutionReportEntryType.ERROR, "Failed reading ACL of Item {0}. Error source: {1}. Descriptions: {2}.", pageId, e.Source, e.Message);
                return null;
            }
        }

        public Permission[] GetPermissions()
        {
            return ConfluencePermissions.AllPermissions;
        }

        public Role[] GetRoles()
        {
            return ConfluenceRoles.AllRoles;
        }


        #endregion

        #region IEcmSecurityEntityResolver Members

        /// <summary>
        /// Resolves an id to a User or Group under _threadLock, so concurrent export threads share
        /// one lookup at a time. Users are checked before the special "everyone" id, which is
        /// checked before groups. Null is returned when nothing matches.
        /// </summary>
        public SecurityEntity GetEntityDetails(string id)
        {
            lock (_threadLock)
            {
                // The caches are consulted and filled only when _users and _groups are not both
                // null.
                var skip = _users == null && _groups == null;

                if (!skip)
                {
                    // Check the cache if the entity already searched
                    if (_users.ContainsKey(id))
                        return _users[id];
                    if (_groups.ContainsKey(id))
                        return _groups[id];
                }

                if (HasUser(id))
                {
                    User user;
                    // Newer Confluence versions read the user through the REST lookup; older ones
                    // use GetUser. Both fill the same name, full name and email fields.
                    if (_confluenceVersion.IsRestSupported())
                    {
                        var xmlstring = GetUserByName(id);
                        user = new User(id, xmlstring.name, xmlstring.fullname, xmlstring.email);
                    }
                    else
                    {
                        var userInfo = GetUser(id);
                        user = new User(id, userInfo.name, userInfo.fullname, userInfo.email);
                    }

                    if (!skip)
                        _users.Add(id, user);

                    return user;
                }
                if (id.Equals("everyone"))
                {
                    // "everyone" is built as a synthetic group holding every user returned by
                    // GetActiveUsers(true), each looked up the same way as a single user, and the
                    // group is cached under "everyone".
                    Group group = new Group("everyone", "Everyone", "");

                    foreach (string userName in GetActiveUsers(true))
                    {
                        if (_users.ContainsKey(id))
                            return _users[id];
                        User user;
                        if (_confluenceVersion.IsRestSupported())
                        {
                            var xmlstring = GetUserByName(userName);
                            user = new User(userName, xmlstring.name, xmlstring.fullname, xmlstring.email);
                        }
                        else
                        {
                            var userInfo = GetUser(userName);
                            user = new User(userName, userInfo.name, userInfo.fullname, userInfo.email);
                        }

                        group.AddUser(user);
                    }

                    _groups.Add(id, group);
                    return group;
                }
                if (HasGroup(id))
                {
                    // For a real group the id serves as both id and display name, and
                    // PopulateUsers fills the membership before it is cached.
                    Group group = new Group(id, id, "");
                    group.PopulateUsers();
                    _groups.Add(id, group);
                    return group;
                }
            }

            return null;
        }
        #endregion

        #region IEcmExporter Members

        public bool AppsRunning => false;

        public string[] RunningApps => new string[] { };


        #endregion

        #region Custom Options

        public bool SupportsCustomOptions => true;

        public bool HasUniqueVersionComments => true;

        public CustomOptionsWizardPanel[] GetCustomOptionsPanels(object options)
        {
            return new[]
            {
                new CustomOption.WizardPanelCustomOptions((CustomOptions) options)
            };
        }

        /// <summary>
        /// The setter takes only a CustomOptions instance, throwing ArgumentException otherwise,
        /// and always clears its Type to an empty string.
        /// </summary>
        public object CustomOptions
        {
            get
            {
                return _customOptions;
            }
            set
            {
                if (!(value is CustomOptions _))
                {
                    throw new ArgumentException("Value is not of type CustomOptions", "CustomOptions");
                }
                _customOptions = (CustomOptions)value;
                _customOptions.Type = string.Empty;
            }
        }

        /// <summary>
        /// Round-trips the options as Base64 of their UTF-8 XML serialisation. The setter ignores
        /// null and any input that fails to decode or deserialise, so the previous options stay in
        /// place.
        /// </summary>
        public string CustomOptionsData
        {
            get
            {
                string xml = Utils.SerializeToXml(_customOptions);

                return System.Convert.ToBase64String(Encoding.UTF8.GetBytes(xml));

            }
            set
            {
                if (value == null)
                    return;

                try
                {
                    var bytes = System.Convert.FromBase64String(value);
                    var xml = Encoding.UTF8.GetString(bytes);

                    _customOptions = (CustomOptions)Utils.DeserializeFromXml(xml, typeof(CustomOptions));
                }
                catch
                {
                }
            }
        }

        public string ExportSpecData { get; set; }
        public string TypePropertyName { get { return "type"; } }
        public string[] FoldersToExport { get; set; }
        public string PreviousRePortLoacation { get; set; }
        public bool IsPartialMigration { get; set; }
        public Dictionary<string, List<string>> SkippedGroupsWithTheirSubGroupCount { get; set; }
        public Dictionary<string, int> GroupWithMaximumUsers { get; set; }
        
        #endregion
        /// <summary>
        /// Maps folders to their items; the chart map below is static, so one instance of it is
        /// shared by every exporter in the process.
        /// </summary>
        private Dictionary<Folder, List<Item>> _macroFolderToItems { get; set; }
        private static Dictionary<Folder, List<Item>> _chartFolderToItems { get; set; }

        /// <summary>
        /// Creates a folder node with title and item type set. A MacroItemFolder becomes a
        /// DelayedFolder, and every other type a plain Folder.
        /// </summary>
        private Folder CreateFolder(Folder parent, string folderName, ItemType itemType)
        {
            // Colons are replaced, so "Space: Docs" becomes "Space_ Docs", and the replaced name
            // is used for both the title and href.
            folderName = folderName.Replace(":", "_");
            // A child's href is its parent's href plus "/" and the name. A root folder instead
            // gets "name(<guid>)" so two roots with the same name still get distinct hrefs.
            string href = parent != null ? parent.Href + "/" + folderName : folderName + "(" + Guid.NewGuid() + ")";
            Folder folder;
            if (itemType == ItemType.MacroItemFolder)
            {
                folder = new DelayedFolder(parent, folderName, href, ConfluencePropertySets.FolderPropertySet);
            }

            else
            {
                folder = new Folder(parent, folderName, href, ConfluencePropertySets.FolderPropertySet);
            }

            folder.AddPropertyValue(ConfluenceProperties.TitleProperty, folderName);
            folder.AddPropertyValue(ConfluenceProperties.ItemTypeProperty, itemType);

            if (parent != null)
            {
                // Child folders copy the parent's "spaceKey" value and record the parent's path
                // with a leading "/"; root folders get neither property.
                folder.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, parent.GetPropertyValue("spaceKey"));
                folder.AddPropertyValue(ConfluenceProperties.FolderPathProperty, "/" + parent.Path);
            }
            return folder;
        }
    }
}

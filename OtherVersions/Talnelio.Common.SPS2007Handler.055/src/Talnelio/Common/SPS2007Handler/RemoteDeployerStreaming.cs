/*
 * Serves SharePoint operations over WCF, one instance per session with concurrent calls allowed:
 * uploading documents whole or in chunks gathered in a part file beside the assembly, creating
 * list items with attachments and replaying their versions, downloading file versions and
 * attachments, returning template files, and installing InfoPath templates as content types. Most
 * operations open the web with SharePointUtils.OpenWeb, do the work, dispose the web in finally,
 * and rethrow failures wrapped in a fault or TalnelioException. UploadDocumentVersion and
 * AddListItemVersions check the license first and perform the license action only after success.
 * AddListItemVersions builds on AddListItem, UpdateItemVersion and ParseLookupColumn.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Meetings;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Utilities;
using Talnelio.Common;
using Talnelio.Common.Threading;
using Talnelio.Common.ServiceClientManager;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007LicenseService;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;

namespace Talnelio.Common.SPS2007Handler
{
	[ServiceBehavior(
	  InstanceContextMode = InstanceContextMode.PerSession,
	  ConcurrencyMode = ConcurrencyMode.Multiple,
	  UseSynchronizationContext = false)]
    public partial class RemoteDeployerStreaming : IRemoteDeployerStreaming
    {
        /// <summary>
        /// Milliseconds to sleep after a document's content is written in UploadDocumentVersion;
        /// only values above zero cause a pause, so a missing setting (0) or an unparsable one (-1)
        /// turns the pause off.
        /// </summary>
        private readonly int _threadSleepMsecAfterStreamWrite;
        /// <summary>
        /// Milliseconds to sleep after a list item update in a document library when the SharePoint
        /// major version is 15, before the item is read back; as with the other delay, zero or
        /// negative means no pause.
        /// </summary>
        private readonly int _threadSleepMsecAfterSPFileWrite;

        /// <summary>
        /// Reads both delays once from appSettings; the instance is per session and may serve
        /// concurrent calls, and these readonly values are the instance state this code reads, set
        /// only here.
        /// </summary>
        public RemoteDeployerStreaming()
        {
            try
            {
                string val = ConfigurationSettings.AppSettings[Constants.ThreadSleepMsecAfterStreamWriteKey];
                string val2 = ConfigurationSettings.AppSettings[Constants.ThreadSleepMsecAfterSPFileWriteKey];
                // A blank or absent key leaves the field at its default 0; int.TryParse writes 0
                // to the field on failure, so the explicit -1 marks a present but unreadable
                // value, e.g. "abc" gives -1 and "250" gives 250.
                if (!string.IsNullOrEmpty(val))
                {
                    if (!int.TryParse(val, out _threadSleepMsecAfterStreamWrite))
                    {
                        _threadSleepMsecAfterStreamWrite = -1;
                    }
                }
                if (!string.IsNullOrEmpty(val2))
                {
                    if (!int.TryParse(val2, out _threadSleepMsecAfterSPFileWrite))
                    {
                        _threadSleepMsecAfterSPFileWrite = -1;
                    }
                }
            }
            catch
            {
            }
        }

        #region 2007

        /// <summary>
        /// Writes one document into a list and returns its new id, URL, version label, length and
        /// field values. Chunked requests are appended to a part file and only the last chunk
        /// triggers the upload. The target list and URL then choose one of four ways to create the
        /// file: a wiki page, a meeting workspace page, a publishing page, or a plain file add.
        /// Metadata is applied afterwards through RemoteDeployerService, and the finally block
        /// disposes streams, deletes temporary files and removes stale part files.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public AddListItemResponse UploadDocumentVersion(UploadDocumentRequest uploadMessage)
        {
            AddListItemResponse retVal = null;
            string tempfile = null;
            string tempChunkedFile = null;
            bool isFinalChunk = true;
            LengthOverrideStream uploadStream = null;
            FileStream fileStream = null;
            SPWeb currentWebMayBeRoot = null;
            // Part files for chunked uploads live in the folder of the executing assembly, so all
            // sessions share one folder and are told apart only by the request's UniqueId.
            DirectoryInfo directoryInfo = new DirectoryInfo(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

            try
            {
                // License validation comes before any SharePoint access; a refusal surfaces as
                // LicenseValidationException and is wrapped by the catch below like any other
                // failure.
                ValidateLicense(uploadMessage.LicenseActionDetails);

                if (uploadMessage.Metadata == null)
                    throw new NullReferenceException("meta data may not be null");

                LogHelper.WriteInfoLog("UploadDocumentVersion({0}" + (uploadMessage.IsChunkedStream ? ", and is a Part" : "") + ")", uploadMessage.Metadata.ItemUrl);

                if (String.IsNullOrEmpty(uploadMessage.WebUrl) || !uploadMessage.WebUrl.StartsWith("http://", true, CultureInfo.InvariantCulture))
                {
                    throw new FormattedException(Resources.Common.STR_EXCPT_INVALID_WEB_URL_FORMAT_SPECIFIED_WAS_0,
                        uploadMessage.WebUrl ?? "(empty)");
                }
                if (uploadMessage.ListId == Guid.Empty)
                {
                    throw new FormattedException(Resources.Common.STR_EXCPT_UPLOAD_DOCUMENT_LIST_ID_EMPTY);
                }

                currentWebMayBeRoot = SharePointUtils.OpenWeb(uploadMessage.WebUrl);

                // MaximumFileSize is held in megabytes, so 50 becomes 50 * 1024 * 1024 = 52428800
                // bytes; the long multipliers keep the product from overflowing int. The check
                // uses the length the client declared, not bytes actually read.
                long maxFileSize = currentWebMayBeRoot.Site.WebApplication.MaximumFileSize * 1024L * 1024L;
                if (maxFileSize < uploadMessage.BinaryStreamLength)
                {
                    throw new FormattedException(
                            Resources.Common.STR_EXCPT_FILE_IS_LARGER_THAT_THE_MAXIMUM_ALLOWED_FOR_THIS_WEB_APP__0__1,
                            uploadMessage.BinaryStreamLength,
                            maxFileSize);
                }

                // Every chunk of one upload carries the same UniqueId; chunks must arrive in
                // order, the first flagged IsFirstChunkedStream and the last IsLastChunkedStream,
                // because each one is appended to the end of the part file.
                if (uploadMessage.IsChunkedStream)
                {
                    #region chunked

                    // The UniqueId is put into a file name, and EnsurePathInsideFolder throws
                    // before any file access if the resulting path leaves the assembly folder, for
                    // example through directory separators or ".." segments in the id.
                    string chunkedFilePath = directoryInfo.FullName + @"\" + uploadMessage.UniqueId + ".TzUploadDocumentPart";
                    EnsurePathInsideFolder(directoryInfo.FullName, chunkedFilePath);
                    tempChunkedFile = chunkedFilePath;

                    // A first chunk discards any part file left from an earlier attempt with the
                    // same UniqueId so that old bytes are not prepended.
                    if (uploadMessage.IsFirstChunkedStream)
                    {
                        if (File.Exists(tempChunkedFile))
                            File.Delete(tempChunkedFile);
                    }

                    Utils.AppendStreamToFile(uploadMessage.BinaryStream, tempChunkedFile);

                    // Intermediate chunks end here with an empty response; the finally block still
                    // runs, but with isFinalChunk false it keeps the part file for the next chunk.
                    if (!uploadMessage.IsLastChunkedStream)
                    {
                        isFinalChunk = false; // so it won't delete tempTextFile in finally
                        retVal = new AddListItemResponse();
                        return retVal;
                    }

                    // On the last chunk the assembled part file becomes the input stream, so
                    // everything below treats a chunked upload like a single stream. fileStream is
                    // disposed in the finally block or reopened further down.
                    isFinalChunk = true;
                    fileStream = File.OpenRead(tempChunkedFile);
                    uploadMessage.BinaryStream = fileStream;

                    #endregion
                }

                SPList currentList = currentWebMayBeRoot.Lists[uploadMessage.ListId];

                // default the UploadFileUrl to its full path
                string uploadFileUrl = uploadMessage.Metadata.ItemUrl;
                SPListItem existingDocument = null;

                // With Overwrite set, an existing item is only looked up here; the actual
                // replacement happens when the file is added with overwrite later on.
                if (uploadMessage.Overwrite)
                {
                    LogHelper.WriteInfoLog("Document exists on disk but will can their file or ignore. Checking to see if the file exists....");

                    // GetListItem throws when nothing exists at the URL, so an exception is taken
                    // to mean "no existing document" and existingDocument stays null.
                    try
                    {
                        existingDocument = currentWebMayBeRoot.GetListItem(uploadFileUrl);
                    }
                    catch (Exception)
                    {
                        LogHelper.WriteInfoLog("Document does not exist in destination.");
                    }

                    if (existingDocument != null)
                    {
                        // Check to see if this is the welcome page for a folder.  If so, we need to delete this
                        // document and allow it to be created anew so that the PageFileUrl propery of the folder
                        // gets updated.
                        if (uploadMessage.Metadata.IsWelcomePage)
                        {
                            existingDocument.Delete();
                        }
                    }
                }
                else
                {
                    // Without Overwrite, a list that forces checkout gets the existing file
                    // checked out first so the later write can succeed; any failure here,
                    // including a missing file, is only logged and the upload continues.
                    if (currentList.ForceCheckout)
                    {
                        try
                        {
                            LogHelper.WriteInfoLog("Checkin out file {0} forcibly because list requires it.", uploadMessage.Metadata.ItemId);
                            SPListItem desiredFile = null;
                            // A positive ItemId selects the item by id; zero, -1 or any negative
                            // value falls back to looking it up by ItemUrl.
                            desiredFile = (uploadMessage.Metadata.ItemId != -1 && uploadMessage.Metadata.ItemId > 0) ?
                                currentList.GetItemById(uploadMessage.Metadata.ItemId) : currentWebMayBeRoot.GetListItem(uploadMessage.Metadata.ItemUrl);

                            if (desiredFile.File.CheckOutStatus == SPFile.SPCheckOutStatus.None)
                            {
                                desiredFile.File.CheckOut();
                            }
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteInfoLog("Checkin failed. Error - {0}", e);
                        }
                    }
                }
                // The list's lower-cased field names; whenever there are any, the upload is staged
                // in a temp file so conflicting Office document properties can be removed before
                // the file reaches the list.
                List<string> errorTexts = SharePointUtils.GetLowerFieldNames(currentList);

                #region convert to office 2007

                if (errorTexts.Count > 0)
                {
                    // GetTempFileName creates an empty file on disk; it is removed before the
                    // stream is saved under that name. Once tempfile is set, the plain upload path
                    // reads from it instead of the already consumed request stream.
                    tempfile = System.IO.Path.GetTempFileName();
                    if (File.Exists(tempfile))
                    {
                        File.Delete(tempfile);
                    }

                    Utils.SaveStreamToFile(uploadMessage.BinaryStream, tempfile);

                    // Only files that TzDso2007.IsOK accepts are edited;
                    // RemoveOffice2007ConflictingProps changes the temp file in place, using the
                    // list's field names to decide what to strip.
                    if (TzDso2007.IsOK(tempfile))
                    {
                        Log.WriteLine("Found file with TzCRC and TzMoss properties:", "{0} -> {1}", new object[] { uploadMessage.Metadata.ItemUrl, uploadFileUrl });
                        TzDso2007.RemoveOffice2007ConflictingProps(tempfile, errorTexts);
                    }
                }
                #endregion

                // For form libraries the content is parsed as XML so the list schema can follow
                // the form's content type; the temp file is reused when one was already written
                // above, otherwise the stream is saved now.
                if (currentList.BaseTemplate == SPListTemplateType.XMLForm)
                {
                    if (string.IsNullOrEmpty(tempfile))
                    {
                        tempfile = System.IO.Path.GetTempFileName();
                        Utils.SaveStreamToFile(uploadMessage.BinaryStream, tempfile);
                    }

                    try
                    {
                        //load the xml file
                        var xmlDoc = new XmlDocument();
                        // With XmlResolver set to null, external entities and DTDs referenced by
                        // the uploaded XML are not fetched while loading.
                        xmlDoc.XmlResolver = null;
                        xmlDoc.Load(tempfile);
                        if (uploadMessage.Metadata.Properties != null && uploadMessage.Metadata.Properties.ContainsKey(Constants.FieldContentType))
                        {
                            //parse it
                            string val = uploadMessage.Metadata.Properties[Constants.FieldContentType].ToString();
                            try
                            {
                                if (!val.Equals(String.Empty))
                                {
                                    // UpdateListSchema reports whether it changed the document;
                                    // only then is the XML written back to the temp file, which
                                    // the plain upload path below then sends instead of the
                                    // original bytes.
                                    if (FormTemplateHelper.UpdateListSchema(currentList, xmlDoc, val, uploadFileUrl))
                                    {
                                        //save the xml with the new parmeters
                                        xmlDoc.Save(tempfile);
                                    }
                                }
                            }
                            catch (Exception param)
                            {
                                Log.WriteLine(String.Format(Resources.Common.STR_EXCPT_READ_PARAMETERS_ON_FILE, uploadFileUrl, val), param);
                            }
                        }
                    }
                    catch
                    {
                        //wasn't xml - so don't handle it at all.
                    }
                }

                // These three flags, worked out only for .aspx URLs, decide together with the list
                // template which of the four creation paths below handles the page.
                bool metaContained = false;
                bool wikiPageContained = false;
                bool isInfoPath = false;

                if (uploadFileUrl.EndsWith(Constants.StringAspx, StringComparison.OrdinalIgnoreCase))
                {
                    // A DocumentSet property that is present and non-null marks the page for the
                    // publishing path; this also keeps it out of the first wiki rule below.
                    if (uploadMessage.Metadata.Properties.ContainsKey(Constants.FieldDocumentSet))
                    {
                        if (uploadMessage.Metadata.Properties[Constants.FieldDocumentSet] != null)
                        {
                            wikiPageContained = true;
                        }
                    }

                    // A non-empty WikiField marks wiki content. Otherwise a non-empty PageZones
                    // value stores the site pages feature id as PageLayoutFeatureId in the
                    // request's properties, which are written to the item with the other metadata
                    // at the end.
                    if (uploadMessage.Metadata.Properties.ContainsKey(Constants.FieldWikiField) &&
                        uploadMessage.Metadata.Properties[Constants.FieldWikiField] != null &&
                        uploadMessage.Metadata.Properties[Constants.FieldWikiField].ToString() != String.Empty)
                    {
                        metaContained = true;
                    }
                    else if (uploadMessage.Metadata.Properties.ContainsKey(Constants.FieldPageZones))
                    {
                        if (uploadMessage.Metadata.Properties[Constants.FieldPageZones] != null)
                        {
                            if (uploadMessage.Metadata.Properties[Constants.FieldPageZones].ToString() != String.Empty)
                            {
                                uploadMessage.Metadata.Properties[Constants.FieldPageLayoutFeatureId] = Constants.SitePagesFeatureId;
                            }
                        }
                    }

                    if (uploadMessage.Metadata.Properties.ContainsKey(Constants.FieldContentType))
                    {
                        // A content type equal to NameEntryForm, ignoring case, sends the page
                        // down the publishing path even without a DocumentSet value.
                        if (String.Compare(uploadMessage.Metadata.Properties[Constants.FieldContentType].ToString(), Constants.NameEntryForm,
                                            StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            isInfoPath = true;
                        }
                    }
                }

                // Recomputed for every URL, because the flags above were only evaluated for .aspx
                // files and the branches below test this separately.
                bool isHtmlPage = uploadFileUrl.EndsWith(Constants.StringAspx, StringComparison.OrdinalIgnoreCase);

                string SiteName = String.Empty;

                // The inner text of the XML stored in the migration trigger property; compared
                // case-insensitively with "wftm" further down, and empty when the property is
                // absent or the URL is not .aspx.
                if (isHtmlPage && uploadMessage.Metadata.Properties.ContainsKey(Constants.PropertyMigTriggerField))
                {
                    SiteName = SharePointUtils.ExtractXmlInnerText(Convert.ToString(uploadMessage.Metadata.Properties[Constants.PropertyMigTriggerField]));
                }

                int templateID;
                bool loadIntoWiki = false;
                // Wiki loading applies only to .aspx pages with no DocumentSet value: a web page
                // library always qualifies, and another list qualifies when the page had wiki
                // content and the template number is 850.
                if (!wikiPageContained && isHtmlPage)
                {
                    // Enum.ToString returns a member name for defined values and digits only for
                    // undefined ones, so int.TryParse succeeds only when the template has no named
                    // member; a defined template such as WebPageLibrary yields its name and the
                    // test fails.
                    if (currentList.BaseTemplate == SPListTemplateType.WebPageLibrary)
                    {
                        loadIntoWiki = true;
                    }
                    else if (metaContained && int.TryParse(currentList.BaseTemplate.ToString(), out templateID) && templateID == 850)
                    {
                        loadIntoWiki = true;
                    }
                }

                // A second wiki rule: an .aspx page whose SiteName is "wftm" in any case goes to
                // the wiki path unless the list is a home page library, and here a DocumentSet
                // value does not prevent it.
                if (!loadIntoWiki && currentList.BaseTemplate != SPListTemplateType.HomePageLibrary && isHtmlPage &&
                    string.Compare(SiteName, "wftm", true) == 0)
                {
                    loadIntoWiki = true;
                }

                // The branch order matters: the wiki rules win first, then meeting workspace
                // pages, then publishing pages, and every other file is added directly with its
                // content.
                SPFile doc;
                if (loadIntoWiki)
                {
                    // An existing page is reused as it is; only when neither the library folder
                    // nor the web has the file is a new page created from a template.
                    doc = LoadDocumentIntoWkiLibraryOrArchive(currentList, uploadFileUrl, currentWebMayBeRoot);
                    if (doc == null)
                    {
                        string urlCon = new Uri(uploadFileUrl).AbsolutePath;

                        // A MetadataEdit source title creates a standard page; the other two
                        // branches create a page from a setup file or a plain wiki page.
                        if (uploadMessage.SourceItemTitle != null && uploadMessage.SourceItemTitle.Equals(Constants.StringMetadataEdit))
                        {
                            doc = currentList.RootFolder.Files.Add(urlCon, SPTemplateFileType.StandardPage);
                        }
                        else if (uploadMessage.SourceItemTitle != null && uploadMessage.SourceItemTitle.Equals(Constants.StringNewForm) || string.Compare(uploadMessage.ProgId, Constants.StringNewPage, true) == 0)
                        {
                            // Because && binds tighter than ||, a ProgId equal to StringNewPage in
                            // any case selects this branch whatever the source title is.
                            // PageZones, when given, replaces the default setup file name.
                            var fileFormName = Constants.StringNewFormHex;

                            if (!string.IsNullOrEmpty(uploadMessage.PageZones))
                            {
                                fileFormName = uploadMessage.PageZones;
                            }

                            // The setup file is read from the features folder of the SharePoint
                            // install; EnsurePathInsideFolder throws if a PageZones value would
                            // lead outside that folder.
                            string featuresFolder = SPUtility.GetGenericSetupPath(Constants.TemplateFeaturesPath);
                            EnsurePathInsideFolder(featuresFolder, featuresFolder + fileFormName);

                            using (var sr = new FileStream(featuresFolder + fileFormName, FileMode.Open))
                            {
                                doc = currentList.RootFolder.Files.Add(urlCon, sr);
                            }
                        }
                        else
                        {
                            doc = currentList.RootFolder.Files.Add(urlCon, SPTemplateFileType.WikiPage);
                        }
                    }
                    else
                    {
                        // An existing wiki page is not overwritten; updating its item just lets
                        // the metadata step below apply the new properties.
                        doc.Item.Update();
                    }
                }
                else if ((isHtmlPage && currentList.BaseTemplate == SPListTemplateType.HomePageLibrary) ||
                         (int.TryParse(currentList.BaseTemplate.ToString(), out templateID) && templateID == 212))
                {
                    // Meeting workspace pages cannot be added as files; instead a page is added to
                    // the current meeting instance and its file is looked up by the id that
                    // AddPage returns.
                    SPMeeting meeting = SPMeeting.GetMeetingInformation(currentWebMayBeRoot);
                    string meetingFileName = string.Empty;

                    // The page name comes from the Title property unless SiteName is "wftm", in
                    // which case the URL's file name is always used.
                    if (string.Compare(SiteName, "wftm", true) != 0)
                    {
                        if (uploadMessage.Metadata.Properties.ContainsKey(Constants.FieldTitle))
                        {
                            meetingFileName = Convert.ToString(uploadMessage.Metadata.Properties[Constants.FieldTitle]);
                        }
                    }

                    if (string.IsNullOrEmpty(meetingFileName))
                    {
                        var indexOfSlash = uploadFileUrl.LastIndexOf('/');
                        meetingFileName = uploadFileUrl.Substring(indexOfSlash + 1, uploadFileUrl.Length - indexOfSlash - 1);
                    }

                    // The .aspx suffix is cut off at its last occurrence, so Agenda.aspx becomes
                    // Agenda before it is used as the meeting page name.
                    if (meetingFileName.EndsWith(Constants.StringAspx, StringComparison.OrdinalIgnoreCase))
                    {
                        meetingFileName = meetingFileName.Remove(meetingFileName.LastIndexOf(Constants.StringAspx));
                    }

                    string pageId;
                    meeting.AddPage(meetingFileName, meeting.InstanceId, out pageId);

                    // Get the resulting SPFile
                    doc = currentWebMayBeRoot.GetFile(pageId);
                }
                else if (isHtmlPage && (wikiPageContained || isInfoPath))
                {
                    // Publishing path: an existing page is checked out if needed and updated; a
                    // missing one is created as a publishing page with a matching layout, and then
                    // looked up again.
                    doc = LoadDocumentIntoWkiLibraryOrArchive(currentList, uploadFileUrl, currentWebMayBeRoot);

                    if (doc == null)
                    {
                        PublishingWeb pubWeb = null;
                        try
                        {
                            pubWeb = PublishingWeb.GetPublishingWeb(currentWebMayBeRoot);

                            var pageFileName = uploadFileUrl.Substring(
                                uploadFileUrl.IndexOf(@"/" + currentList.Title + @"/") + 1);

                            int count = 0;

                            var pageLayouts = pubWeb.GetAvailablePageLayouts();

                            // The second available layout is the default; the loop replaces it
                            // with the first layout whose Name equals the DocumentSet property.
                            // Fewer than two layouts throws here and ends in the catch below.
                            PageLayout selectedLayout = pageLayouts[1];

                            while (count < pageLayouts.Length)
                            {
                                PageLayout p = pageLayouts[count];

                                if (p.Name == Convert.ToString(uploadMessage.Metadata.Properties[Constants.FieldDocumentSet]))
                                {
                                    selectedLayout = p;
                                    break;
                                }
                                count ++;
                            }
                            // After the page and its list item are saved, the file is fetched
                            // again so doc refers to the stored page for the metadata step.
                            PublishingPage newPage = pubWeb.GetPublishingPages().Add(pageFileName, selectedLayout);

                            newPage.ListItem.Update();
                            newPage.Update();
                            doc = LoadDocumentIntoWkiLibraryOrArchive(currentList, uploadFileUrl, currentWebMayBeRoot);
                        }
                        catch (Exception)
                        {
                            // Any failure in creating the publishing page, layout selection
                            // included, is logged and replaced by a plain wiki page at the URL's
                            // path.
                            LogHelper.WriteInfoLog(Resources.Common.STR_TRACE_SPPUBLISHINF_PAGE_LAYOUT_NOT_SET, uploadFileUrl);
                            string urlCon = new Uri(uploadFileUrl).AbsolutePath;

                            doc = currentList.RootFolder.Files.Add(urlCon, SPTemplateFileType.WikiPage);
                        }
                        finally
                        {
                            // The PublishingWeb is closed on every path, including the fallback,
                            // once the page has been created or abandoned.
                            if (pubWeb != null)
                            {
                                pubWeb.Close();
                            }
                        }
                    }
                    else
                    {
                        #region Force Checkin
                        try
                        {
                            // Checks out the existing page by id or URL in the same way as the
                            // forced checkout near the top; a failure is only logged, and the item
                            // is updated afterwards either way.
                            LogHelper.WriteInfoLog("Checkin out file {0} forcibly because list requires it.", uploadMessage.Metadata.ItemId);
                            SPListItem desiredPage = null;
                            desiredPage = (uploadMessage.Metadata.ItemId != -1 && uploadMessage.Metadata.ItemId > 0) ?
                                currentList.GetItemById(uploadMessage.Metadata.ItemId) : currentWebMayBeRoot.GetListItem(uploadMessage.Metadata.ItemUrl);

                            if (desiredPage.File.CheckOutStatus == SPFile.SPCheckOutStatus.None)
                            {
                                desiredPage.File.CheckOut();
                            }
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteInfoLog("Checkin failed. Error - {0}", e);
                        }
                        #endregion

                        doc.Item.Update();
                    }
                }
                else
                {
                    #region Must read from stream again

                    // The stream may have been read above, so when a temp file exists the upload reads from it.
                    if (string.IsNullOrEmpty(tempfile)
                        && string.IsNullOrEmpty(tempChunkedFile))
                    {
                        // With no temp or part file the request stream has not been read yet and
                        // is wrapped with the declared length; this is the only path that reads
                        // the incoming stream directly.
                        uploadStream = new LengthOverrideStream(uploadMessage.BinaryStream, uploadMessage.BinaryStreamLength);
                    }
                    else
                    {
                        // The temp file wins over the part file because it holds the processed
                        // copy of the same content; the part file handle opened earlier is closed
                        // first so that only one handle is open.
                        string sourceFile = tempfile ?? tempChunkedFile;
                        if (fileStream != null)
                        {
                            fileStream.Dispose();
                        }
                        fileStream = File.OpenRead(sourceFile);

                        LogHelper.WriteInfoLog("Uploading from " + sourceFile
                            + "\r\nFrom temp file " + tempfile
                            + "\r\nFrom temp chunked file " + tempChunkedFile
                            + "\r\nOf length " + fileStream.Length.ToString());

                        uploadStream = new LengthOverrideStream(fileStream, fileStream.Length);
                    }

                    #endregion

                    // Adds the file at its full URL with overwrite on and the check-in comment, or
                    // an empty comment when none was sent; this is the only path that writes the
                    // uploaded bytes themselves.
                    doc = currentWebMayBeRoot.Files.Add(uploadFileUrl, uploadStream, true,
                        (uploadMessage.Metadata.CheckInComment ?? ""), false);
                }

                // Runs after every creation path, not only after the stream write, and only when
                // the configured delay is above zero.
                if (_threadSleepMsecAfterStreamWrite > 0)
                {
                    Thread.Sleep(_threadSleepMsecAfterStreamWrite);
                }

                SPListItem item = doc.Item;
                // For a welcome page the web's root folder points at the new file, so the web's
                // start page follows the uploaded document.
                if (uploadMessage.Metadata.IsWelcomePage)
                {
                    var doclib = currentWebMayBeRoot.RootFolder;
                    doclib.WelcomePage = doc.Url;
                    doclib.Update();
                }

                // update the item properties
                using (var remoteDeployer = new RemoteDeployerService())
                {
                    // The request's metadata is written to the item through RemoteDeployerService,
                    // which is disposed right after; the last two arguments pass true and the
                    // request's link resolver option.
                    remoteDeployer.SetListItemProperties(item, null, null, null, null, uploadMessage.Metadata.Properties, true, uploadMessage.UseLinkResolverService);
                } // remoteDeployer

                // The item is read again through its file so the response shows the values stored
                // after the property update, not the ones held before it.
                item = item.File.Item;

                // The response carries the item id, its FileRef path, the file's UI version label
                // and its length in bytes.
                AddListItemResponse response = new AddListItemResponse(item.ID, item[Constants.FieldFileRef].ToString(),
                    item.File.UIVersionLabel, item.File.Length);

                // set the new item metadata
                var newMetaData = new Dictionary<SPField, object>();

                // Every readable field except page separators is copied; a field whose value
                // cannot be read is logged and left out, so the returned metadata may hold fewer
                // fields than the list has.
                foreach (SPField field in item.Fields)
                {
                    try
                    {
                        if (field.Type != SPFieldType.PageSeparator)
                        {
                            newMetaData.Add(field, item[field.InternalName]);
                        }
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteInfoLog(Resources.Common.STR_ERROR_READING_FIELD__0__WITH_INTERNAL_NAME__1__IN_ITEM__2__AT__3___4,
                                                            field.Title, field.InternalName, item.ID, item.ParentList.RootFolder.ServerRelativeUrl, e);
                    }
                }

                response.NewItemMetadata.Properties = SharePointUtils.ConvertMetadataDictionary(newMetaData, false, false);
                response.NewItemMetadata.IsWelcomePage = uploadMessage.Metadata.IsWelcomePage;
                // The license action is performed only after the document and its metadata are in
                // place, so failed uploads are not counted.
                PerformLicenseAction(uploadMessage.LicenseActionDetails);
                LogHelper.WriteInfoLog(Resources.Common.STR_DOCUMENT__0__UPLOADED, uploadMessage.Metadata.ItemUrl);
                retVal = response;
            }
            catch (Exception e)
            {
                // ThrowValidationFault gets the list id, item URL and exception first; whatever it
                // does not turn into its own fault is logged and wrapped in
                // FaultException<ExceptionDetail>.
                SharePointUtils.ThrowValidationFault(uploadMessage.ListId, uploadMessage.Metadata.ItemUrl, e);
                string msg = Resources.Common.STR_AN_ERROR_OCCURED_WHEN_UPLOADING__0__THE_METHOD_THAT_FAILED_IS__1__THE_ERROR_DETAILS_ARE__2__;
                // Any failure, even one during an intermediate chunk, marks the upload as finished
                // so the finally block removes the part file.
                isFinalChunk = true;
                LogHelper.WriteInfoLog(msg, e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                // Each cleanup step has its own try so that one failing disposal or deletion does
                // not stop the others; errors are only logged.
                try
                {
                    if (fileStream != null)
                    {
                        fileStream.Dispose();
                    }
                }
                catch (Exception e)
                {
                    LogHelper.WriteInfoLog(Resources.Common.STR_ERROR_DISPOSING_FILESTREAM__0_, e);
                }

                try
                {
                    if (uploadStream != null)
                    {
                        uploadStream.Dispose();
                    }
                }
                catch (Exception e)
                {
                    LogHelper.WriteInfoLog(Resources.Common.STR_ERROR_DISPOSING__0_, e);
                }

                try
                {
                    if (tempfile != null && File.Exists(tempfile))
                    {
                        File.Delete(tempfile);
                    }
                }
                catch (Exception e)
                {
                    LogHelper.WriteInfoLog(Resources.Common.STR_ERROR_DELETING__0_, e);
                }

                try
                {
                    // The part file is deleted only after the last chunk or after an error;
                    // intermediate chunks keep it for the next call.
                    if ((null != tempChunkedFile) && File.Exists(tempChunkedFile) && isFinalChunk)
                    {
                        File.Delete(tempChunkedFile);
                    }
                }
                catch (Exception e)
                {
                    LogHelper.WriteInfoLog(Resources.Common.STR_ERROR_DELETING_CHUNKED_FILE__0_, e);
                }

                // Delete stream files that are older than 10 hours
                var logFiles = directoryInfo.GetFiles("*.TzUploadDocumentPart");
                // The sweep runs on every call and looks only at part files; e.g. a part file last
                // written at 01:00 is removed by a call at 11:01 whatever upload it belongs to.
                for (int i = 0; i < logFiles.Length; i++)
                {
                    var file = logFiles[i];
                    if (DateTime.Now - File.GetLastWriteTime(file.FullName) > new TimeSpan(10, 0, 0))
                    {
                        try
                        {
                            File.Delete(file.FullName);
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteInfoLog(Resources.Common.STR_COULD_NOT_DELETE_FILE__0, e);
                        }
                    }
                }
                SharePointUtils.DisposeWeb(currentWebMayBeRoot);
            }

            // Reached after success and after an intermediate chunk; failures leave through the
            // catch block and never get here.
            return retVal;
        }
        
        /// <summary>
        /// Throws ArgumentException unless path resolves to a location inside folder. A separator
        /// is appended to the folder first, so for folder C:\app, C:\app\x.part passes while
        /// C:\app2\x.part fails even though it shares the prefix.
        /// </summary>
        private static void EnsurePathInsideFolder(string folder, string path)
        {
            string folderPath = System.IO.Path.GetFullPath(folder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                + System.IO.Path.DirectorySeparatorChar;
            string fullPath = System.IO.Path.GetFullPath(path);
            if (!fullPath.StartsWith(folderPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("The file path does not lie inside the expected folder.", "path");
            }
        }

        /// <summary>
        /// Looks for an existing file first in the list's root folder and then anywhere in the web;
        /// null means neither has it and tells the caller to create a new page.
        /// </summary>
        private static SPFile LoadDocumentIntoWkiLibraryOrArchive(SPList currentList, string uploadFileUrl, SPWeb currentWebMayBeRoot)
        {
            SPFile doc = null;
            try
            {
                doc = currentList.RootFolder.Files[uploadFileUrl];

            }
            catch // In case the file is not in the library folder (wiki library)
            {
                try
                {
                    // ...then the file may exist as archive page
                    doc = currentWebMayBeRoot.GetFile(uploadFileUrl);

                    // If the file does not exist, then consider this to be in a new Wiki page
                    if (!doc.Exists)
                    {
                        doc = null;
                    }
                }
                catch // The file does not exist, so return null, will construct new page
                {
                }
            }

            return doc;
        }          

        /// <summary>
        /// Returns the whole content of one version of a list item's file, buffered in memory,
        /// along with its length. The current content is returned when versioning keeps no history
        /// or the requested id is the current UI version; otherwise the matching version is
        /// searched, and a missing version is an error.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public DownloadDocumentResponse DownloadDocumentVersion(DownloadDocumentRequest downloadRequest)
        {
            SPFile file;
            SPFileVersionCollection versions;
            SPWeb webMayBeRoot = null;
            try
            {
                string siteUrl = downloadRequest.WebUrl;
                if (string.IsNullOrEmpty(siteUrl) || !siteUrl.StartsWith("http://", true, CultureInfo.InvariantCulture))
                {
                    throw new FormattedException(Resources.Common.STR_EXCPT_INVALID_SITE_URL_FORMAT_SPECIFIED, siteUrl);
                }


                // The version id -1 and an empty list id are rejected; the item id itself is not
                // checked here, and a missing item fails when it is looked up.
                if (downloadRequest.ListId == Guid.Empty || downloadRequest.VersionId == -1)
                    throw new FormattedException(Resources.Common.STR_EXCPT_EITHER_ID_0_OR_ListID_1_ARE_EMPTY, downloadRequest.ItemId, downloadRequest.VersionId);

                LogHelper.WriteInfoLog("Requesting to receive file version {0} of item id {1} on list with id {2}",
                    downloadRequest.VersionId, downloadRequest.ItemId, downloadRequest.ListId);

                webMayBeRoot = SharePointUtils.OpenWeb(siteUrl);

                SPList list = webMayBeRoot.Lists[downloadRequest.ListId];
                file = list.GetItemById(downloadRequest.ItemId).File;
                versions = file.Versions;

                Stream fileStream;
                // With no stored versions, or when the request names the current UI version, the
                // live file content is returned instead of a history entry.
                if (versions.Count == 0 || file.UIVersion == downloadRequest.VersionId)
                {
                    // probably a document with versioning disabled
                    fileStream = new MemoryStream(file.OpenBinary());
                }
                else
                {
                    // GetVersionFromID is tried first; if it yields null, the versions are scanned
                    // for a matching ID before giving up with a formatted error.
                    SPFileVersion desiredVersion = versions.GetVersionFromID(downloadRequest.VersionId);

                    if (desiredVersion == null)
                    {
                        foreach (SPFileVersion version in versions)
                        {
                            if (version.ID == downloadRequest.VersionId)
                            {
                                desiredVersion = version;
                                break;
                            }
                        }
                    }

                    if (desiredVersion == null)
                    {
                        throw new FormattedException(Resources.Common.STR_EXCPT_UNABLE_TO_RETRIEVE_VERSION_0_OF_ITEM_1,
                            downloadRequest.VersionId, downloadRequest.ItemId);
                    }

                    fileStream = new MemoryStream(desiredVersion.OpenBinary());
                }

                // The full content is already in memory, so Length is the exact byte count and the
                // stream starts at position 0.
                var response = new DownloadDocumentResponse()
                {
                    RemoteFileStream = fileStream,
                    Length = fileStream.Length
                };

                return response;
            }
            catch (Exception e)
            {
                string msg = Resources.Common.STR_UNABLE_TO_UPLOAD_DOCUMENT_VERSION__0__ERROR_ON_1__;
                LogHelper.WriteInfoLog(msg, downloadRequest.ItemId, e);
                // The rethrown TalnelioException carries the caught exception's message and inner
                // exception.
                throw new TalnelioException(e.Message, e.InnerException);
            }
            finally
            {
                SharePointUtils.DisposeWeb(webMayBeRoot);
            }
        }

        /// <summary>
        /// Returns one attachment of a list item, buffered in memory, found by comparing
        /// server-relative URLs in the item's attachment folder. If no file matches, the response
        /// holds a null stream rather than an error.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public DownloadItemAttachmentResponse DownloadItemAttachment(DownloadItemAttachmentRequest req)
        {
            SPWeb webMayBeRoot = null;
            try
            {
                string siteUrl = req.WebUrl;
                if (string.IsNullOrEmpty(siteUrl) || !siteUrl.StartsWith("http://", true, CultureInfo.InvariantCulture))
                {
                    throw new FormattedException(
                        Resources.Common.STR_EXCPT_INVALID_SITE_URL_FORMAT_SPECIFIED, siteUrl);
                }

                if (req.ListId == Guid.Empty)
                {
                    throw new FormattedException(Resources.Common.STR_EXCPT_EITHER_IS_0_OR_IS_1_ARE_EMPTY, req.ItemId);
                }

                LogHelper.WriteInfoLog("Requesting to receive attachment {0} of item id {1} on list with id {2}",
                    req.AttachmentUrl, req.ItemId, req.ListId);

                webMayBeRoot = SharePointUtils.OpenWeb(siteUrl);

                SPList list = webMayBeRoot.Lists[req.ListId];
                SPFolder attachmentFolder;
                // Lists with template 1301 keep their attachments under the list folder at the web
                // root; all others use Lists/<list folder>/Attachments/<item id>, e.g.
                // Lists/Tasks/Attachments/7 for item 7 of a list whose root folder is Tasks.
                if ((int)list.BaseTemplate == 1301)
                {
                    attachmentFolder = webMayBeRoot.Folders[list.RootFolder.Name].SubFolders["Attachments"].
                        SubFolders[req.ItemId.ToString()];
                }
                else
                {
                    attachmentFolder = webMayBeRoot.Folders["Lists"].SubFolders[list.RootFolder.Name].
                        SubFolders["Attachments"].SubFolders[req.ItemId.ToString()];
                }

                var serverRelativeUrl = SharePointUtils.ExtractWebRelativePath(req.AttachmentUrl);
                Stream attachmentStream = null;

                // The comparison ignores case, and the first file that matches is used.
                foreach (SPFile file in attachmentFolder.Files)
                {
                    if (string.Compare(file.ServerRelativeUrl, serverRelativeUrl, true) == 0)
                    {
                        attachmentStream = new MemoryStream(file.OpenBinary());
                        break;
                    }
                }

                var response = new DownloadItemAttachmentResponse()
                {
                    RemoteFileStream = attachmentStream
                };
                return response;
            }
            catch (Exception e)
            {
                string msg = Resources.Common.STR_UNABLE_TO_UPLOAD_ITEM_ATTACHMENT__0__ON_ITEM_1__ERROR_ON_2__;
                LogHelper.WriteInfoLog(msg, req.AttachmentUrl, req.ItemId, e);
                throw new TalnelioException(e.Message, e.InnerException);
            }
            finally
            {
                SharePointUtils.DisposeWeb(webMayBeRoot);
            }
        }

        /// <summary>
        /// Returns a global template's content loaded with elevated privileges. TemplateStream is
        /// set to null before the elevated call, so when LoadTemplate sets nothing the caller
        /// receives null.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public Stream GetCustomGlobalTemplateFile(string templateName)
        {
            GlobalTemplateRequest request = new GlobalTemplateRequest();
            request.TemplateName = templateName;
            try
            {
                request.TemplateStream = null;
                SPSecurity.RunWithElevatedPrivileges(request.LoadTemplate);
                return request.TemplateStream;
            }
            catch (Exception e)
            {
                string msg = Resources.Common.STR_UNABLE_TO_GET_GLOBAL_TEMPLATE__0_;
                LogHelper.WriteInfoLog(msg, e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
        }
        /// <summary>
        /// Returns the content of the template file at templateUrl, opening the site and web from
        /// that same URL; a file that cannot be reached fails the call with a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public Stream GetCustomTemplateFile(string templateUrl)
        {
            MemoryStream retVal = null;

            try
            {
                // Read as the calling user, not elevated, so that only a template file the caller
                // may open is sent, as the client's own download with its credentials does.
                using (SPSite tmplSite = new SPSite(templateUrl))
                {
                    using (SPWeb tmplWeb = tmplSite.OpenWeb())
                    {
                        SPFile file = tmplWeb.GetFile(templateUrl);

                        // The bytes are copied into a MemoryStream so the returned stream stays
                        // usable after the site and web are disposed by the using blocks.
                        retVal = new MemoryStream(file.OpenBinary());
                    }
                }
                return retVal;
            }
            catch (Exception e)
            {
                string msg = Resources.Common.STR_UNABLE_TO_GET_CUSTOM_TEMPLATE__0_;
                LogHelper.WriteInfoLog(msg, e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
        }

        /// <summary>
        /// Creates one list item, folder or discussion entry with its attachments, authors, dates
        /// and metadata and returns it read again with elevated rights. Discussion lists go through
        /// SharePoint's discussion helpers, with a manual fallback that builds the thread fields
        /// itself. In a meeting workspace an existing item with the same name can be returned
        /// instead, and then nothing else is applied to it.
        /// </summary>
        internal SPListItem AddListItem(SPList listToUploadTo, string folderUrl, int parentId, string itemName,
                                                            SPFileSystemObjectType objectType,
                                                            Dictionary<string, object> metadata, IList<ItemAttachment> attachments,
                                                            bool ignoreProblematicAttachements, string contentTypeId, string contentTypeName, bool useLinkResolver)
        {
            DateTime? modifiedDate = null;
            DateTime? createdDate = null;
            SPPrincipal author = null;
            SPPrincipal editor = null;
            SPContentType itemContentType = null;
            SPModerationStatusType moderationStatus = SPModerationStatusType.Approved;
            string moderationComment = null;

            SPWeb parentWeb = listToUploadTo.ParentWeb;
            // An empty folder URL means the list root, turned into an absolute URL through the
            // site.
            if (string.IsNullOrEmpty(folderUrl))
            {
                folderUrl = parentWeb.Site.MakeFullUrl(listToUploadTo.RootFolder.ServerRelativeUrl);
            }

            SPListItem newItem;
            // Kept in kilobytes to match the attachment sizes below; 50 MB becomes 51200.
            long maxFileSize = parentWeb.Site.WebApplication.MaximumFileSize * 1024;
            Collection<string> blockedFileExtensions = parentWeb.Site.WebApplication.BlockedFileExtensions;
            bool isDocumentLibrary = SharePointUtils.IsDocumentSetOrLibrary(listToUploadTo);
            bool isMeetingWorkspace = SPMeeting.IsMeetingWorkspaceWeb(listToUploadTo.ParentWeb);
            bool isSkippedUrl = false;
            if (isDocumentLibrary)
            {
                isSkippedUrl = SharePointUtils.IsSkippedUrl(contentTypeId, parentWeb, listToUploadTo);
            }

            // Discussion handling applies to document libraries whose content type id IsSkippedUrl
            // flags, and to any list when the content type id is empty and the name is the
            // discussion content type.
            if (isSkippedUrl || (contentTypeId.Equals(string.Empty) && contentTypeName.Equals(Constants.StringDiscussionContentType)))
            {
                if (objectType == SPFileSystemObjectType.Folder)
                {
                    LogHelper.WriteInfoLog(Resources.Common.STR_ADDING_ITEM_TO__0__DISCUSSION_LIST_TITLE___1_, itemName);

                    try
                    {
                        // A new thread is a folder; if CreateNewDiscussion fails, the folder is
                        // built by hand with the content type, thread index and message id that a
                        // discussion needs.
                        newItem = SPUtility.CreateNewDiscussion(listToUploadTo.Items, itemName);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteInfoLog(Resources.Common.STR_CREATING_NEW_0__ERROR__1_, e);
                        SPContentType parentContentType = GetListContentTypeByName(contentTypeName, listToUploadTo);
                        if (parentContentType == null)
                        {
                            LogHelper.WriteInfoLog(Resources.Common.STR_PARENT_CONTENT_TYPE_0_WASNT_FOUND, contentTypeName);
                            throw new NullReferenceException(Resources.Common.STR_PARENT_CONTENT_TYPE_WASNT_FOUND);
                        }
                        object mValue;
                        // A non-empty Title in the metadata replaces itemName as the name of the
                        // hand-built discussion folder.
                        metadata.TryGetValue(Constants.FieldTitle, out mValue);
                        if (mValue != null)
                        {
                            if (!string.IsNullOrEmpty(mValue.ToString()))
                            {
                                itemName = mValue.ToString();
                            }
                        }
                        newItem = listToUploadTo.Folders.Add(folderUrl, SPFileSystemObjectType.Folder, itemName);

                        newItem[Constants.FieldContentType] = parentContentType;
                        // A new thread index is derived from no parent and the creation date of
                        // the list's web; replies below extend the parent's index instead.
                        newItem[Constants.FieldThreadIndex] = SPUtility.CreateThreadIndex(null, GetListCreationDate(listToUploadTo));
                        newItem[Constants.FieldInternetMessageID] = GetMessageID();
                        InitializeDiscussion(newItem);

                        // Every non-default view that is not read-only is switched to the
                        // discussion content type, so the hand-built threads appear in those
                        // views.
                        int viewCount = newItem.ParentList.Views.Count;
                        for (int i = 0; i < viewCount; i++)
                        {
                            SPView listView = newItem.ParentList.Views[i];
                            if (!listView.DefaultView)
                            {
                                if (!listView.ReadOnlyView)
                                {
                                    listView.ContentTypeId = parentContentType.Id;
                                    listView.Update();
                                }
                            }
                        }
                    }
                }
                else
                {
                    LogHelper.WriteInfoLog(Resources.Common.STR_ADDING_ITEM__0__TO_DISCUSSION_ITEMID___1_, parentId);

                    SPListItem parentItem = null;
                    try
                    {
                        // A reply is created under the item with parentId; when
                        // CreateNewDiscussionReply fails it is built by hand from the parent's
                        // thread index and folder.
                        parentItem = listToUploadTo.GetItemById(parentId);
                        newItem = SPUtility.CreateNewDiscussionReply(parentItem);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteInfoLog(Resources.Common.STR_ADDING_DISCUSSION_REPLY_ERROR___0_, e);
                        SPContentType parentContentType = GetListContentTypeByName(contentTypeName, listToUploadTo);
                        if (parentContentType == null)
                        {
                            LogHelper.WriteInfoLog(Resources.Common.STR_PARENT_CONTENT_TYPE__0__WASNT_FOUND, contentTypeName);
                            throw new NullReferenceException(Resources.Common.STR_PARENT_REPLY_CONTENT_TYPE_WASNT_FOUND);
                        }

                        // The hand-built reply extends its parent's thread index, so a parent
                        // without one stops the reply with ArgumentException.
                        string origianlThreadIndex = (string)parentItem[Constants.FieldThreadIndex];
                        if (string.IsNullOrEmpty(origianlThreadIndex))
                        {
                            throw new ArgumentException();
                        }
                        bool parentIsFolder = parentItem.FileSystemObjectType == SPFileSystemObjectType.Folder;
                        string parentName = parentItem[Constants.FieldFileLeafRef].ToString();

                        // A folder parent means a reply to the thread itself, placed inside that
                        // folder; a reply to a reply goes into the directory of the parent's file
                        // and inherits the parent's ParentFolderId.
                        if (parentIsFolder)
                        {
                            newItem = parentItem.ListItems.Add(parentName, SPFileSystemObjectType.File);
                            newItem[Constants.FieldParentFolderId] = parentItem.ID;
                        }
                        else
                        {
                            newItem = parentItem.ListItems.Add(@"/" + SPUtility.GetUrlDirectory(parentName),
                                                               SPFileSystemObjectType.File);
                            newItem[Constants.FieldParentFolderId] = parentItem[Constants.FieldParentFolderId];
                        }

                        newItem[Constants.FieldContentType] = parentContentType.Name;
                        newItem[Constants.FieldThreadIndex] = SPUtility.CreateThreadIndex(origianlThreadIndex, GetListCreationDate(listToUploadTo));
                        newItem[Constants.FieldInternetMessageID] = GetMessageID();
                        InitializeDiscussionReply(newItem);
                    }
                }
            }
            else if (objectType == SPFileSystemObjectType.Folder)
            {
                // At the root of a meeting workspace list, a folder with the same name is returned
                // as it is, without any metadata, attachments or dates being applied.
                if (folderUrl.EndsWith(listToUploadTo.RootFolder.ServerRelativeUrl, true, CultureInfo.InvariantCulture) &&
                    isMeetingWorkspace)
                {
                    SPListItem existingFolderItem = ListItemOperations.FindItemByName(listToUploadTo, itemName);
                    if (existingFolderItem != null)
                    {
                        return existingFolderItem;
                    }
                }
                newItem = listToUploadTo.Folders.Add(folderUrl, objectType, itemName);
                if (!contentTypeName.Equals(String.Empty))
                {
                    newItem[Constants.FieldContentType] = contentTypeName;
                }
            }
            else
            {
                // Items other than folders are added at folderUrl with the given type; a content
                // type name, when given, is set before the item is saved.
                newItem = listToUploadTo.Items.Add(folderUrl, objectType, itemName);

                if (!contentTypeName.Equals(String.Empty))
                {
                    newItem[Constants.FieldContentType] = contentTypeName;
                }
            }

            // The item returned here is passed to UpdateRelatedItems once the new item has been
            // saved.
            SPListItem settingsItem = ListItemOperations.SyncListItemFromSettings(listToUploadTo, metadata);

            if (attachments != null && attachments.Count > 0)
            {
                var attachmentNames = new List<string>();
                foreach (ItemAttachment attachment in attachments)
                {
                    // Only with ignoreProblematicAttachements set are oversized, empty or blocked
                    // attachments skipped with a log entry; without it they are added unchecked
                    // here, and AddListItemVersions has checked them earlier.
                    if (ignoreProblematicAttachements)
                    {
                        bool isBlocked = false;
                        // Sizes are in kilobytes: a 60 MB attachment of 62914560 bytes gives
                        // 61440, which exceeds a limit of 51200 and is skipped.
                        float actualSize = attachment.BinaryData.Length / 1024f;
                        if (actualSize > maxFileSize)
                        {
                            LogHelper.WriteInfoLog(Resources.Common.STR_ATTACHMENT__0__SIZE__1__TOO_LARGE_FOR__2_, attachment.Name, actualSize, newItem.Url);
                            continue;
                        }
                        if (actualSize <= 0f)
                        {
                            LogHelper.WriteInfoLog(Resources.Common.STR_ATTACHMENT__0__SIZE__1__EMPTY_FOR__2_, attachment.Name, actualSize, newItem.Url);
                            continue;
                        }
                        foreach (string blockedFileExtension in blockedFileExtensions)
                        {
                            string fileExtension = System.IO.Path.GetExtension(attachment.Name).TrimStart(StringSplits.Period);
                            if (string.Compare(blockedFileExtension, fileExtension, true) == 0)
                            {
                                LogHelper.WriteInfoLog(Resources.Common.STR_ATTACHMENT__0__SIZE__1__BLOCKED_FOR__2_, attachment.Name, actualSize, newItem.Url);
                                isBlocked = true;
                                break;
                            }
                        }
                        if (isBlocked)
                        {
                            continue;
                        }
                    }

                    string attachmentName = attachment.Name;
                    string nameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(attachmentName);
                    string extension = System.IO.Path.GetExtension(attachmentName);
                    // Names are compared in lower case; a second a.txt is renamed with
                    // Constants.StringAttachmentNameFormat using base a, counter 1 and extension
                    // .txt, and the counter rises until the name is unused.
                    int index = 1;
                    while (attachmentNames.Contains(attachmentName.ToLower()))
                    {
                        attachmentName = string.Format(Constants.StringAttachmentNameFormat, nameWithoutExtension, index++, extension);
                    }
                    attachmentNames.Add(attachmentName.ToLower());
                    newItem.Attachments.Add(attachmentName, attachment.BinaryData);
                }
            }

            itemContentType = newItem.ContentType;
            // Fills the content type, moderation status and comment, author, editor and dates from
            // the metadata while writing the item's properties; the values are applied to the item
            // below.
            SharePointUtils.ExtractItemProperties(newItem, true, metadata, ref itemContentType, ref moderationStatus, ref moderationComment,
                ref author, ref editor, ref modifiedDate, ref createdDate, useLinkResolver);

            // For template 2100, a folder left without a content type receives the list's copy of
            // the built-in folder content type, found by name, with both its id and the type
            // itself set.
            if ((int)listToUploadTo.BaseTemplate == 2100 && objectType == SPFileSystemObjectType.Folder && itemContentType == null)
            {
                SPContentType folderContentType = listToUploadTo.ParentWeb.AvailableContentTypes[SPBuiltInContentTypeId.Folder];
                if (folderContentType != null)
                {
                    folderContentType = listToUploadTo.ContentTypes[folderContentType.Name];
                    if (folderContentType != null)
                    {
                        newItem[Constants.FieldContentTypeId] = folderContentType.Id;
                        newItem[Constants.FieldContentType] = folderContentType;
                    }
                }
            }

            // For template 171 the item name is stored in an OriginalTitle field, created when
            // missing, so that later items can find their parent by that name.
            if (listToUploadTo.BaseType == SPBaseType.GenericList && (int)listToUploadTo.BaseTemplate == 171)
            {
                if (!newItem.Fields.ContainsField(Constants.FieldOriginalTitle))
                {
                    listToUploadTo.Fields.AddFieldAsXml(Constants.FieldOriginalTitleSchemaXml, false, SPAddFieldOptions.Default);
                }
                newItem[Constants.FieldOriginalTitle] = itemName;
                SPListItemCollection allItems = listToUploadTo.GetItems(new SPQuery());
                if (allItems.Count > 1)
                {
                    if (newItem.Fields.ContainsField(Constants.FieldParentTaskId))
                    {
                        object parentValue = newItem[Constants.FieldParentTaskId];
                        int parsedParentId;
                        // The parent value is normalised through int where possible, so "012"
                        // becomes 12 and matches an item whose OriginalTitle is "12".
                        if (int.TryParse(parentValue.ToString(), out parsedParentId))
                        {
                            parentValue = parsedParentId;
                        }
                        foreach (SPListItem candidate in allItems)
                        {
                            if (candidate.Fields.ContainsField(Constants.FieldOriginalTitle))
                            {
                                object originalTitle = candidate[Constants.FieldOriginalTitle];
                                // Every item with a matching OriginalTitle overwrites the lookup,
                                // so with duplicates the last match in the query order wins; e.g.
                                // a match with ID 40 sets ParentId in both the item and the
                                // metadata.
                                if (originalTitle != null && originalTitle.ToString() == parentValue.ToString())
                                {
                                    newItem[Constants.FieldParentId] = string.Format(Constants.StringLookupValueFormat, candidate.ID);
                                    metadata[Constants.FieldParentId] = candidate.ID;
                                }
                            }
                        }
                    }
                }
            }

            string authorLogin = string.Empty;
            string editorLogin = string.Empty;
            // Users are stored by login name and groups by their name; the same text fills the
            // plain created-by and modified-by fields when the list has them.
            if (author != null)
            {
                if (author is SPUser)
                {
                    authorLogin = ((SPUser)author).LoginName;
                }
                else if (author is SPGroup)
                {
                    authorLogin = author.Name;
                }
            }
            if (editor != null)
            {
                if (editor is SPUser)
                {
                    editorLogin = ((SPUser)editor).LoginName;
                }
                else if (editor is SPGroup)
                {
                    editorLogin = editor.Name;
                }
            }
            // Author and editor become user values tied to the item's web; they are only set when
            // metadata supplied them, otherwise SharePoint's defaults stay.
            if (author != null)
            {
                newItem[Constants.FieldAuthor] = new SPFieldUserValue(newItem.Web, author.ID, authorLogin);
                if (newItem.Fields.ContainsField(Constants.FieldCreatedByName))
                {
                    newItem[Constants.FieldCreatedByName] = authorLogin;
                }
            }
            if (editor != null)
            {
                newItem[Constants.FieldEditor] = new SPFieldUserValue(newItem.Web, editor.ID, editorLogin);
                if (newItem.Fields.ContainsField(Constants.FieldModifiedByName))
                {
                    newItem[Constants.FieldModifiedByName] = editorLogin;
                }
            }
            if (createdDate.HasValue)
            {
                newItem[Constants.FieldCreated] = createdDate;
            }
            if (modifiedDate.HasValue)
            {
                newItem[Constants.FieldModified] = modifiedDate;
            }

            try
            {
                // On version 15 document libraries the item is read again after the optional
                // delay, so later steps work on the stored item rather than the local copy.
                newItem.Update();
                if (isDocumentLibrary && DataUtils.GetIOC<IUtilities>().GetSPMajorVersion() == 15)
                {
                    if (_threadSleepMsecAfterSPFileWrite > 0)
                    {
                        Thread.Sleep(_threadSleepMsecAfterSPFileWrite);
                    }
                    newItem = SharePointUtils.GetItemElevated(listToUploadTo, newItem.ID);
                }
            }
            catch (SPException)
            {
                // In a meeting workspace a failed save falls back to an existing item of the same
                // name; everywhere else the SPException is rethrown unchanged.
                if (isMeetingWorkspace)
                {
                    SPListItem existingItem = ListItemOperations.FindItemByName(listToUploadTo, itemName);
                    if (existingItem != null)
                    {
                        return existingItem;
                    }
                }
                throw;
            }

            // Related items are updated from the metadata and the settings item read before the
            // attachments were added.
            ListItemOperations.UpdateRelatedItems(newItem, metadata, settingsItem);
            using (var remoteDeployer = new RemoteDeployerService())
            {
                try
                {
                    // A URL field that points at a display form is rewritten to the new item's
                    // display form; an error while rewriting is only logged and the rest of the
                    // metadata is still applied.
                    if (metadata.ContainsKey(Constants.FieldItemUrl))
                    {
                        object urlValue = metadata[Constants.FieldItemUrl];
                        if (urlValue != null && urlValue.ToString() != null &&
                            urlValue.ToString().IndexOf(Constants.StringDispForm, StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            string[] urlParts = urlValue.ToString().Split(new char[] { ',' });
                            string newUrl = newItem.ParentList.ParentWeb.Url + "/" + newItem.ParentList.RootFolder.Url +
                                            Constants.StringDispFormQuery + newItem.ID.ToString();
                            if (urlParts.Length > 1)
                            {
                                string newUrlWithDescription = newUrl + Constants.StringUrlDescriptionSeparator + urlParts[1];
                                metadata[Constants.FieldItemUrl] = newUrlWithDescription;
                                LogHelper.WriteInfoLog(Resources.Common.STR_URL_FIELD__0__WITH_DESCRIPTION_CHANGED_TO__1__FOR__2_, urlValue, newUrlWithDescription, itemName);
                            }
                            else
                            {
                                metadata[Constants.FieldItemUrl] = newUrl;
                                LogHelper.WriteInfoLog(Resources.Common.STR_URL_FIELD__0__CHANGED_TO__1__FOR__2_, urlValue, newUrl, itemName);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LogHelper.WriteInfoLog(Resources.Common.STR_ERROR_UPDATING_URL_FIELD_OF__0___1_, itemName, e);
                }
                // The possibly rewritten metadata is written to the saved item; the result is read
                // again elevated so callers get the stored values.
                remoteDeployer.SetListItemProperties(newItem, null, null, null, null, metadata, useLinkResolver);
            }
            return SharePointUtils.GetItemElevated(listToUploadTo, newItem.ID);
        }

        /// <summary>
        /// Calls the item member named by MethodNameInitializeDiscussionReply through
        /// SharePointUtils.InvokeMethodUnwrapped with no arguments, to finish a hand-built reply.
        /// </summary>
        private static void InitializeDiscussionReply(SPListItem item)
        {
            SharePointUtils.InvokeMethodUnwrapped(item, Constants.MethodNameInitializeDiscussionReply, new object[0]);
        }

        /// <summary>
        /// Same as the reply variant, using MethodNameInitializeDiscussion for a hand-built thread
        /// folder.
        /// </summary>
        private static void InitializeDiscussion(SPListItem item)
        {
            SharePointUtils.InvokeMethodUnwrapped(item, Constants.MethodNameInitializeDiscussion, new object[0]);
        }

        /// <summary>
        /// The date comes from the list's parent web through the member named by
        /// MethodNameGetCreationDate, not from the list itself.
        /// </summary>
        private static DateTime GetListCreationDate(SPList list)
        {
            return (DateTime)SharePointUtils.InvokeMethodUnwrapped(list.ParentWeb, Constants.MethodNameGetCreationDate, new object[0]);
        }

        /// <summary>
        /// Builds a value of the form &lt;32 hex digits@domain&gt;; the capacity 35 counts the 32
        /// digits of the "N" format plus the three characters &lt;, @ and &gt;.
        /// </summary>
        private static string GetMessageID()
        {
            var retVal = new StringBuilder(35 + Abbreviations.NoUpgradeDomain.Length);
            retVal.Append('<');
            retVal.Append(Guid.NewGuid().ToString("N"));
            retVal.Append('@');
            retVal.Append(Abbreviations.NoUpgradeDomain);
            retVal.Append('>');

            return retVal.ToString();
        }
        /// <summary>
        /// Returns the first list content type whose name matches ignoring case, or null for a null
        /// list, a list with no content types, or no match.
        /// </summary>
        private static SPContentType GetListContentTypeByName(string contentTypeName, SPList list)
        {
            if (list == null || list.ContentTypes == null || list.ContentTypes.Count == 0)
            {
                return null;
            }
            foreach (SPContentType spContentType in list.ContentTypes)
            {
                if (string.Compare(spContentType.Name, contentTypeName, true) == 0)
                    return spContentType;
            }
            return null;
        }

        #endregion 2007

        /// <summary>
        /// Creates a list item and replays its versions in order, returning metadata for each
        /// version written. Attachments are checked up front unless problems may be ignored. The
        /// first entry creates the item when it has no id; every later entry updates that same
        /// item. On failure the error goes through ThrowValidationFault and is otherwise wrapped in
        /// a fault; the license action runs only after success.
        /// </summary>
        public AddListItemResponse AddListItemVersions(AddListItemsRequest newItemRequest)
        {
            SPList currentList = null;
            SPFileSystemObjectType objectType = SPFileSystemObjectType.InvalidObject;
            SPListItem listItem = null;
            string itemUrl = null;
            long maxFileSize = 0;
            Collection<string> blockedFileExtensionsCollection = null;
            AddListItemResponse retVal = new AddListItemResponse();
            SPWeb webMayBeRoot = null;
            try
            {
                ValidateLicense(newItemRequest.LicenseActionDetails);
                string siteUrl = newItemRequest.SiteUrl;

                webMayBeRoot = SharePointUtils.OpenWeb(siteUrl);

                currentList = webMayBeRoot.Lists[newItemRequest.ListId];

                objectType = newItemRequest.ObjectType;

                maxFileSize = webMayBeRoot.Site.WebApplication.MaximumFileSize * 1024;
                blockedFileExtensionsCollection = webMayBeRoot.Site.WebApplication.BlockedFileExtensions;

                // When IgnoreProblematicAttachments is set every attachment is skipped here and
                // AddListItem filters them later; otherwise one oversized or blocked attachment
                // fails the whole request before anything is written.
                foreach (ItemAttachment attachment in newItemRequest.AttachmentCollection)
                {
                    if (newItemRequest.IgnoreProblematicAttachments)
                        continue;

                    float actualSize = attachment.BinaryData.Length / 1024f;
                    if (actualSize > maxFileSize)
                    {
                        throw new FormattedException(Resources.Common.STR_ITEM_ATTACHEMENT__0__HAS_FILE_SIZE_THAT_IS_MORE_THEN_BLOCKED_FILE_SIZE__1__VER__2_,
                            actualSize, maxFileSize);
                    }

                    var fileExtension = System.IO.Path.GetExtension(attachment.Name).TrimStart(StringSplits.Period);

                    // check for blocked file extentions
                    foreach (string blockedFileExtension in blockedFileExtensionsCollection)
                    {
                        if (string.Compare(blockedFileExtension, fileExtension, true) == 0)
                        {
                            throw new FormattedException(Resources.Common.STR_ITEM_ATTACHEMENT_HAS_BLOCKED_EXTENTION);
                        }
                    }
                }

                var versionToUploadMetadata = newItemRequest.VersionsMetadata;
                if (!currentList.EnableVersioning && versionToUploadMetadata.Count > 1)
                {
                    // latest version overwrites all older versions
                    versionToUploadMetadata = new List<ItemMetadata>(1) { newItemRequest.VersionsMetadata[newItemRequest.VersionsMetadata.Count - 1] };
                }

                retVal.ItemVersionsMetadata = new List<ItemMetadata>(versionToUploadMetadata.Count);
                // For a new item with three versions, entry 0 creates item 57 and entries 1 and 2
                // update item 57, each adding one result to the response.
                for (int versionsCount = 0; versionsCount < versionToUploadMetadata.Count; versionsCount++)
                {
                    var metaData = versionToUploadMetadata[versionsCount];
                    ItemMetadata resultMetaData;
                    // The properties are cast to Dictionary<string, object>, so any other
                    // dictionary type fails here with InvalidCastException.
                    if (versionsCount == 0 && metaData.ItemId <= 0)
                    {
                        try
                        {
                            listItem = this.AddListItem(currentList, newItemRequest.ParentFolderUrl, newItemRequest.ParentId,
                            newItemRequest.ItemName, objectType, (Dictionary<string, object>)metaData.Properties, newItemRequest.AttachmentCollection, newItemRequest.IgnoreProblematicAttachments,
                            newItemRequest.ContentTypeId, newItemRequest.ContentTypeName, newItemRequest.OptionUseLinkResolverService);
                            ParseLookupColumn(currentList, metaData, listItem);
                        }
                        catch (SPException e)
                        {
                            // An existing folder with UseExisting set is reused from
                            // ParentFolderUrl/ItemName; every other SPException is rethrown.
                            if (e.ErrorCode == -2130245363 && objectType == SPFileSystemObjectType.Folder) // File/Folder already exists
                            {
                                if (newItemRequest.UseExisting)
                                {
                                    listItem = webMayBeRoot.GetFolder(newItemRequest.ParentFolderUrl + @"/" + newItemRequest.ItemName).Item;
                                }
                                else
                                {
                                    throw;
                                }
                            }
                            else
                            {
                                throw;
                            }
                        }

                        // The FileRef path must be present; it becomes the URL returned for every
                        // version.
                        itemUrl = listItem[Constants.FieldFileRef] as string;

                        if (itemUrl == null)
                        {
                            throw new NullReferenceException("Unexpected error - itemUrl == null");
                        }

                        var editor = listItem[SPBuiltInFieldId.Editor] as string;

                        resultMetaData = new ItemMetadata(listItem.ID, itemUrl, editor, 0L, SharePointUtils.GetItemFieldValues(listItem));
                    }
                    else
                    {
                        // Once an item exists from an earlier entry its id overrides the
                        // metadata's id, so all versions land on one item.
                        int itemId = metaData.ItemId;
                        if (listItem != null)
                        {
                            itemId = listItem.ID;
                        }
                        listItem = SharePointUtils.GetItemElevated(currentList, itemId);
                        //update versions
                        SPListItem newItem = UpdateItemVersion(listItem, (Dictionary<string, object>)metaData.Properties);
                        itemUrl = listItem[Constants.FieldFileRef] as string;
                        var editor = newItem[SPBuiltInFieldId.Editor] as string;
                        ParseLookupColumn(currentList, metaData, newItem);
                        resultMetaData = new ItemMetadata(newItem.ID, itemUrl, editor, 0L, SharePointUtils.GetItemFieldValues(newItem));
                    }

                    retVal.ItemVersionsMetadata.Add(resultMetaData);
                }
                // A mismatch between stored versions and written entries is logged only for newly
                // created items and does not fail the call.
                if (currentList.EnableVersioning)
                {
                    listItem = currentList.GetItemById(listItem.ID);
                    if (listItem.Versions.Count != retVal.ItemVersionsMetadata.Count && versionToUploadMetadata[0].ItemId <= 0)
                    {
                        LogHelper.WriteInfoLog(String.Format(Resources.Common.STR_VERSIONS_COUNT__0__EXPECTED_VERSIONS_COUNT_1,
                                                               listItem.Versions.Count, retVal.ItemVersionsMetadata.Count));
                    }
                }
                PerformLicenseAction(newItemRequest.LicenseActionDetails);
                return retVal;

            }
            catch (Exception e)
            {
                SharePointUtils.ThrowValidationFault(newItemRequest.ListId, newItemRequest.ItemName, e);
                string msg = Resources.Common.STR_ERROR_ADDING_ITEM_TO_LIST__0__ERROR_ON_1__;
                LogHelper.WriteInfoLog(msg, e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(webMayBeRoot);
            }
        }

        /// <summary>
        /// Maps "Column + separator + SortField", taken from the XML in each item's migration
        /// property, to that item's id; items without the property are skipped and a later
        /// duplicate key replaces an earlier one.
        /// </summary>
        private static Dictionary<string, int> CacheListItems(SPList inputList)
        {
            object triggerValue = null;
            XmlNode columnNode = null;
            XmlNode sortFieldNode = null;
            var dictionary = new Dictionary<string, int>();
            foreach (SPListItem currentItem in inputList.Items)
            {
                if (!currentItem.Properties.ContainsKey(Constants.PropertyMigTriggerField))
                    continue;
                triggerValue = currentItem.Properties[Constants.PropertyMigTriggerField];

                // for each item in the list, parse the XML in the migration property and store the related list and filter names
                var xd = new XmlDocument();
                xd.XmlResolver = null;
                // Malformed XML in any item's property throws here and stops the whole lookup.
                xd.LoadXml(triggerValue.ToString());
                columnNode = xd.DocumentElement.SelectSingleNode("Column");
                sortFieldNode = xd.DocumentElement.SelectSingleNode("SortField");
                if ((columnNode != null) && (sortFieldNode != null))
                {
                    // For Column 12 and SortField Prio the key is "12", the separator and "Prio",
                    // mapped to the item's id.
                    dictionary[columnNode.InnerText + Abbreviations.FieldSeparator + sortFieldNode.InnerText]= currentItem.ID;
                }

            }
            return dictionary;
        }

        /// <summary>
        /// For issue lists, adds this item to the related-items field of each item it names, so
        /// links point back to it. It runs only when the migration property's related node says
        /// "wftm" and RelatedItems is a string array. Names are resolved either from a direct
        /// lookup value or, through CacheListItems, from a source id mapped to the migrated item.
        /// </summary>
        private static void ParseLookupColumn(SPList inputList, ItemMetadata metaData, SPItem listItem)
        {
            if (inputList.BaseType != SPBaseType.Issue)
            {
                return;
            }

            bool cachedLookupTableContainsKey = metaData.Properties.ContainsKey(Constants.PropertyMigTriggerField);
            if (!cachedLookupTableContainsKey)
            {
                return;
            }

            string migrationConstraint = metaData.Properties[Constants.PropertyMigTriggerField].ToString();
            if (!IsRelatedItemsEnabled(migrationConstraint))
            {
                return;
            }

            if (!metaData.Properties.ContainsKey(Constants.FieldRelatedItems))
            {
                return;
            }
            // RelatedItems must arrive as a string array; any other type or null ends the method
            // without changes.
            string[] relatedItems = metaData.Properties[Constants.FieldRelatedItems] as string[];
            if (relatedItems == null)
            {
                return;
            }

            // The field is found by its display name first, then by internal name; if neither
            // exists the field schema is logged and the method throws.
            SPFieldLookup lookupField;
            if (listItem.Fields.ContainsField(Constants.FieldRelatedItemsDisplayName))
            {
                lookupField = listItem.Fields[Constants.FieldRelatedItemsDisplayName] as SPFieldLookup;
            }
            else if (listItem.Fields.ContainsField(Constants.FieldRelatedItems))
            {
                lookupField = listItem.Fields.GetField(Constants.FieldRelatedItems) as SPFieldLookup;
            }
            else
            {
                LogHelper.WriteInfoLog(Resources.Common.STR_RELATED_ITEMS_FIELD_NOT_FOUND_IN__0_, listItem.Fields.SchemaXml);
                throw new Exception(Resources.Common.STR_EXCPT_RELATED_ITEMS_FIELD_NOT_FOUND);
            }

            object lookupFieldValue = listItem[lookupField.LookupField];
            // The back-reference uses this item's id and the value of the field the lookup
            // targets, in SPFieldLookupValue's text form.
            string ownLookupValue = new SPFieldLookupValue(listItem.ID, lookupFieldValue.ToString()).ToString();

            var xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.LoadXml(migrationConstraint);
            XmlNode sortFieldNode = xd.DocumentElement.SelectSingleNode("SortField");
            // A missing SortField gives an empty string, which becomes part of the cache key.
            string sortField = sortFieldNode != null ? sortFieldNode.InnerText : string.Empty;

            Dictionary<string, int> cachedListItems = null;
            using (var remoteDeployer = new RemoteDeployerService())
            {
                foreach (string str in relatedItems)
                {
                    // Entries that split into two parts on the deployer splitter are skipped
                    // entirely.
                    if (str.Split(StringSplits.LookupDeployerSplitter, StringSplitOptions.RemoveEmptyEntries).Length == 2)
                        continue;

                    int lookupID;
                    // A value that splits into two parts on the lookup splitter names the target
                    // id directly; any other value is a source id mapped through the cache, and
                    // unknown ids are skipped.
                    if (str.Split(StringSplits.LookupSplitter, StringSplitOptions.RemoveEmptyEntries).Length == 2)
                    {
                        lookupID = new SPFieldLookupValue(str).LookupId;
                    }
                    else
                    {
                        // The cache is built at most once per call and only when a mapped value is
                        // met.
                        if (cachedListItems == null)
                        {
                            cachedListItems = CacheListItems(inputList);
                        }
                        int sourceLookupId = new SPFieldLookupValue(str).LookupId;
                        if (!cachedListItems.TryGetValue(sourceLookupId.ToString() + Abbreviations.FieldSeparator + sortField, out lookupID))
                        {
                            continue;
                        }
                    }

                    // Existing related values are kept and this item's value is appended, then
                    // written through RemoteDeployerService and saved.
                    SPListItem relatedItem = inputList.GetItemById(lookupID);
                    var existingValues = relatedItem[Constants.FieldRelatedItems] as SPFieldLookupValueCollection;
                    var lookupValues = new List<string>();
                    if (existingValues != null)
                    {
                        foreach (SPFieldLookupValue value in existingValues)
                        {
                            lookupValues.Add(value.ToString());
                        }
                    }
                    lookupValues.Add(ownLookupValue);

                    var relatedProperties = new Dictionary<string, object>();
                    relatedProperties[Constants.FieldRelatedItems] = lookupValues.ToArray();
                    remoteDeployer.SetListItemProperties(relatedItem, null, null, null, null, relatedProperties);
                    relatedItem.Update();
                }
            }
        }

        /// <summary>
        /// True only when the constraint XML has the related-items node and its inner text is
        /// exactly "wftm"; unlike the SiteName checks, case matters here. Malformed XML throws.
        /// </summary>
        private static bool IsRelatedItemsEnabled(string migrationConstraint)
        {
            var xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.LoadXml(migrationConstraint);
            XmlNode relatedNode = xd.DocumentElement.SelectSingleNode(Constants.StringRelatedItemsNode);
            if (relatedNode == null)
            {
                return false;
            }
            return relatedNode.InnerText == "wftm";
        }

        /// <summary>
        /// Applies one later version to an item: sets the editor and modified date from the
        /// properties, saves, then writes the remaining properties and returns the item read again
        /// elevated. A draft that is neither pending nor approved is first saved once as pending
        /// under its current editor and date.
        /// </summary>
        private SPListItem UpdateItemVersion(SPListItem item, Dictionary<string, object> properties)
        {
            SPWeb web = item.Web;
            SPList list = item.ParentList;
            SPUser editor;
            DateTime? modifiedDate;

            SharePointUtils.ExtractEditorAndDate(web, properties, out editor, out modifiedDate);

            // For a draft in status Denied or Draft, the current editor and date are rewritten to
            // themselves and the status set to Pending before a versioned save.
            if (item.Level == SPFileLevel.Draft && item.ModerationInformation != null &&
                item.ModerationInformation.Status != SPModerationStatusType.Pending &&
                item.ModerationInformation.Status != SPModerationStatusType.Approved)
            {
                item[Constants.FieldEditor] = SharePointUtils.GetUserFromLookupValue(web, item[Constants.FieldEditor]);
                item[Constants.FieldModified] = item[Constants.FieldModified];
                item.ModerationInformation.Status = SPModerationStatusType.Pending;
                SharePointUtils.UpdateItemWithVersioning(item, true);
            }

            // modifiedDate must have a value and editor must be non-null, or these lines throw;
            // the date is passed with the web's regional time zone to ConvertToSPDateTime.
            item[Constants.FieldModified] = SPDateTimeUtils.ConvertToSPDateTime(modifiedDate.Value, web.RegionalSettings.TimeZone);
            item[Constants.FieldEditor] = editor;
            if (item.Fields.ContainsField(Constants.FieldModifiedByName))
            {
                item[Constants.FieldModifiedByName] = editor.LoginName;
            }

            // Saves the editor and date through SharePointUtils.UpdateInternal with the given
            // flags before the full property set is written.
            SharePointUtils.UpdateInternal(item, false, false, Guid.Empty, true, false, true, false, false, false, false);

            if (SharePointUtils.IsDocumentSetOrLibrary(list) && DataUtils.GetIOC<IUtilities>().GetSPMajorVersion() == 15 &&
                _threadSleepMsecAfterSPFileWrite > 0)
            {
                Thread.Sleep(_threadSleepMsecAfterSPFileWrite);
            }

            // Reads the item again before and after writing the properties, so the caller gets the
            // final stored state; the link resolver flag comes from Options, not from the request.
            item = SharePointUtils.GetItemElevated(list, item.ID);
            using (var remoteDeployer = new RemoteDeployerService())
            {
                remoteDeployer.SetListItemProperties(item, null, null, null, null, properties, Options.OptionUseLinkResolverService);
            }
            item = SharePointUtils.GetItemElevated(list, item.ID);
            return item;
        }

        /// <summary>
        /// Runs UploadInfoPathTemplateCore through a ThreadHelper, blocks until it ends, rethrows
        /// its captured exception and returns its output; any failure is logged and wrapped in a
        /// fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public UploadInfoPathTemplateResponse UploadInfoPathTemplate(UploadInfoPathTemplateRequest uploadRequest)
        {
            try
            {
                var threadHelper = new ThreadHelper(new UploadInfoPathTemplateHandler(UploadInfoPathTemplateCore), new object[] { uploadRequest });
                threadHelper.Start();
                threadHelper.WaitForThread();
                threadHelper.ThrowException();
                return threadHelper.Output as UploadInfoPathTemplateResponse;
            }
            catch (Exception e)
            {
                LogHelper.WriteInfoLog(Resources.Common.STR_UNABLE_TO_UPLOAD_INFOPATH_TEMPLATE__0__EXCEPTION__1_, e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
        }

        /// <summary>
        /// Publishes an InfoPath template: finds or creates the template library, prepares the
        /// content type, uploads the repackaged template, binds the content type to it and adds the
        /// content type to the target list. A content type failure removes the uploaded template
        /// again. Webs and the repackaged temp file are cleaned up in finally.
        /// </summary>
        private static UploadInfoPathTemplateResponse UploadInfoPathTemplateCore(UploadInfoPathTemplateRequest uploadRequest)
        {
            SPList templateLibrary = null;
            SPWeb web = null;
            SPWeb targetWeb = null;
            string contentTypeName = uploadRequest.InfoPathTemplate.Title;
            string originalFileName = System.IO.Path.GetFileName(uploadRequest.InfoPathTemplate.PhysicalPath);
            string repackagedFile = string.Empty;
            try
            {
                web = SharePointUtils.OpenWeb(uploadRequest.WebUrl);
                // The template library and content type live either in the request's web or in the
                // site's root web, depending on TemplateHandlingOption.
                targetWeb = uploadRequest.TemplateHandlingOption == InfoPathTemplateHandling.CurrentWeb ? web : web.Site.RootWeb;
                contentTypeName = SharePointUtils.SanitizeContentTypeName(targetWeb, contentTypeName, false);
                SPListCollection lists = targetWeb.Lists;
                lists.IncludeRootFolder = true;
                try
                {
                    // A missing library makes the indexer throw; the catch then creates the
                    // library with versioning enabled.
                    templateLibrary = lists[Constants.InfoPathTemplatesLibraryName];
                    Log.WriteLine(LogLevel.Info, Resources.Common.STR_TEMPLATE_LIBRARY__0__FOUND, Constants.InfoPathTemplatesLibraryName, new object[0]);
                }
                catch
                {
                    Log.WriteLine(LogLevel.Info, Resources.Common.STR_TEMPLATE_LIBRARY__0__NOT_FOUND_CREATING, Constants.InfoPathTemplatesLibraryName, new object[0]);
                    Guid libraryId = lists.Add(Constants.InfoPathTemplatesLibraryName, Constants.InfoPathTemplatesLibraryDescription, SPListTemplateType.DocumentLibrary);
                    templateLibrary = lists[libraryId];
                    templateLibrary.EnableVersioning = true;
                    templateLibrary.Update();
                }

                string invalidCharacters;
                // Invalid characters are removed from the file name and, when any were found, the
                // rename is logged.
                string fileName = SharePointUtils.SanitizeFileName(originalFileName, out invalidCharacters, new char[0]);
                if (!string.IsNullOrEmpty(invalidCharacters))
                {
                    Log.WriteLine(LogLevel.Info, Resources.Common.STR_TEMPLATE_FILE__0__RENAMED_TO__1__FOR__2__INVALID__3_, originalFileName,
                        new object[] { fileName, uploadRequest.InfoPathTemplate.Title, invalidCharacters });
                }

                // A content type mapped to the template id is reused and its old template item
                // deleted; otherwise a new one is derived from the built-in XML document type
                // under a sanitized name.
                SPContentType contentType = FormTemplateHelper.FindMappedContentType(targetWeb, contentTypeName, uploadRequest.InfoPathTemplate.Id);
                if (contentType == null)
                {
                    SPContentTypeCollection contentTypes = targetWeb.ContentTypes;
                    contentTypeName = SharePointUtils.SanitizeContentTypeName(targetWeb, contentTypeName, true);
                    contentType = new SPContentType(contentTypes[SPBuiltInContentTypeId.XMLDocument], contentTypes, contentTypeName);
                    contentTypes.Add(contentType);
                }
                else
                {
                    contentTypeName = contentType.Name;
                    LogHelper.WriteLevelLog(LogLevel.Info, Resources.Common.STR_CONTENT_TYPE__0__EXISTS_WITH_TEMPLATE__1__NAME__2_,
                        contentTypeName, contentType.DocumentTemplate, contentType.Name);
                    try
                    {
                        LogHelper.WriteLevelLog(LogLevel.Info, Resources.Common.STR_DELETING_OLD_TEMPLATE__0_, contentType.DocumentTemplate);
                        // A failed deletion of the old template is only logged, so an outdated
                        // file can remain in the library.
                        targetWeb.GetListItem(contentType.DocumentTemplate).Delete();
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteInfoLog(Resources.Common.STR_ERROR_DELETING_OLD_TEMPLATE__0___1_, contentType.DocumentTemplate, e);
                    }
                }

                // The template URL is built from the library's root folder and the sanitized file
                // name.
                string templateUrl = web.Site.MakeFullUrl(templateLibrary.RootFolder.ServerRelativeUrl + "/" + fileName);
                // When RepackageCab writes a new package, its bytes replace the uploaded data; the
                // temp file is deleted in finally.
                if (FormTemplateHelper.RepackageCab(uploadRequest.BinaryData, targetWeb.Url, templateUrl, contentTypeName,
                        uploadRequest.InfoPathTemplate.Description, out repackagedFile))
                {
                    uploadRequest.BinaryData = File.ReadAllBytes(repackagedFile);
                }

                string browserEnableError;
                SPListItem templateItem;
                try
                {
                    // Any error enabling browser forms comes back through browserEnableError and
                    // is returned to the caller instead of failing the upload.
                    SPFile file = targetWeb.Files.Add(templateUrl, uploadRequest.BinaryData, false);
                    FormTemplateHelper.TryEnableFormBrowser(file, out browserEnableError);
                    templateItem = file.Item;
                    templateItem[Constants.FieldTitle] = contentTypeName;
                    // The title is saved without creating a new file version.
                    templateItem.UpdateOverwriteVersion();
                }
                catch (Exception e)
                {
                    Log.WriteLine(LogLevel.Info, Resources.Common.STR_ERROR_ADDING_TEMPLATE__0__TO__1___2_, contentTypeName,
                        new object[] { templateLibrary.Title, e });
                    throw;
                }

                try
                {
                    // The content type points at the new template and stores the template id, item
                    // id and URL; Update(true) pushes the changes to types derived from it.
                    contentType.Description = uploadRequest.InfoPathTemplate.Description;
                    contentType.Group = Constants.InfoPathContentTypeGroup;
                    contentType.DocumentTemplate = templateUrl;
                    var keyValues = new Dictionary<string, string>();
                    keyValues.Add(Constants.KeyTemplateId, uploadRequest.InfoPathTemplate.Id);
                    keyValues.Add(Constants.KeyTemplateItemId, templateItem.ID.ToString());
                    keyValues.Add(Constants.KeyTemplateUrl, templateUrl);
                    FormTemplateHelper.StoreKeyValues(contentType, keyValues);
                    contentType.Update(true);
                    FormTemplateHelper.SaveContentTypeMapping(targetWeb, contentType, uploadRequest.InfoPathTemplate.Id);
                }
                catch (Exception e)
                {
                    Log.WriteLine(LogLevel.Info, Resources.Common.STR_ERROR_UPDATING_CONTENT_TYPE__0__IN__1___2_, contentTypeName,
                        new object[] { targetWeb.Url, e });
                    Log.WriteLine(LogLevel.Info, Resources.Common.STR_DELETING_TEMPLATE__0_, templateUrl, new object[0]);
                    // On failure the just uploaded template is deleted where possible, with errors
                    // ignored, and the original exception is rethrown.
                    try
                    {
                        SPListItem uploadedItem = targetWeb.GetListItem(templateUrl);
                        if (uploadedItem != null)
                        {
                            uploadedItem.Delete();
                        }
                    }
                    catch
                    {
                    }
                    throw;
                }

                // The target list is taken from the request's web, even when the content type was
                // placed in the root web.
                SPList targetList = web.Lists[uploadRequest.ListId];
                try
                {
                    targetList.ContentTypesEnabled = true;
                    SPContentType listContentType = targetList.ContentTypes[contentType.Name];
                    if (listContentType == null)
                    {
                        listContentType = targetList.ContentTypes.Add(contentType);
                        targetList.Update();
                    }
                    // The response reports the list's copy of the content type, its template
                    // location and the names of all list content types.
                    UploadInfoPathTemplateResponse response = new UploadInfoPathTemplateResponse()
                    {
                        InfoPathTemplateName = listContentType.Name,
                        ContentTypeID = listContentType.Id.ToString(),
                        ListContentTypeXml = targetList.Fields[SPBuiltInFieldId.ContentType].SchemaXml,
                        TemplateLocation = listContentType.DocumentTemplate
                    };
                    var listContentTypeNames = new List<string>(targetList.ContentTypes.Count);
                    foreach (SPContentType ct in targetList.ContentTypes)
                    {
                        listContentTypeNames.Add(ct.Name);
                    }
                    response.ListContentTypes = listContentTypeNames;
                    if (!string.IsNullOrEmpty(browserEnableError))
                    {
                        response.BrowserEnableErrorMessage = browserEnableError;
                    }
                    return response;
                }
                catch (Exception e)
                {
                    Log.WriteLine(LogLevel.Info, Resources.Common.STR_ERROR_ADDING_CONTENT_TYPE__0__TO_LIST__1___2_, contentType.Name,
                        new object[] { targetList.DefaultViewUrl, e });
                    throw;
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Info, Resources.Common.STR_ERROR_UPLOADING_INFOPATH_TEMPLATE__0__TO__1___2_, uploadRequest.InfoPathTemplate.Title,
                    new object[] { uploadRequest.WebUrl, e });
                throw;
            }
            finally
            {
                // The request's web and its site are disposed, and the target web is disposed
                // separately as well.
                if (web != null)
                {
                    if (web.Site != null)
                    {
                        web.Site.Dispose();
                    }
                    web.Dispose();
                }
                if (targetWeb != null)
                {
                    targetWeb.Dispose();
                }
                // Deleting the repackaged file is attempted only when it exists, and any error is
                // ignored.
                if (!string.IsNullOrEmpty(repackagedFile))
                {
                    if (File.Exists(repackagedFile))
                    {
                        try
                        {
                            File.Delete(repackagedFile);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        #region Validation of license service based requests

        /// <summary>
        /// An action size of zero skips the license service call.
        /// </summary>
        private static void PerformLicenseAction(LicenseActionDetails licenseActionDetails)
        {
            if (licenseActionDetails.actionSize == 0)
            {
                return;
            }
            LicenseServiceClient.PerformAction(licenseActionDetails);
        }

        /// <summary>
        /// Any failure, including a refusal, becomes LicenseValidationException carrying the action
        /// and the underlying message.
        /// </summary>
        private static void ValidateLicense(LicenseActionDetails licenseActionDetails)
        {
            try
            {
                LogHelper.WriteInfoLog(Resources.Common.STR_VALIDATING_LICENSE, licenseActionDetails.action);
                if (!LicenseServiceClient.CanPerformAction(licenseActionDetails))
                {
                    throw new InvalidOperationException(string.Format(Resources.Common.STR_LICENSE_VALIDATION_FAILED, licenseActionDetails.action));
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteInfoLog(Resources.Common.STR_PROBLEM_VALIDATING_ACTION__0__IN_LICENSE_SERVICE, licenseActionDetails.action, e);
                throw new LicenseValidationException(string.Format(Resources.Common.STR_LICENSE_VALIDATION_FAILED_2, licenseActionDetails.action, e.Message), e);
            }
        }
        #endregion

        private sealed partial class GlobalTemplateRequest
        {
            /// <summary>
            /// Holds the requested template name and the stream that the elevated load fills.
            /// </summary>
            public string TemplateName;
            public MemoryStream TemplateStream;
        }

        /// <summary>
        /// Matches UploadInfoPathTemplateCore, so ThreadHelper can call it with the request as its
        /// single argument.
        /// </summary>
        private delegate UploadInfoPathTemplateResponse UploadInfoPathTemplateHandler(UploadInfoPathTemplateRequest uploadRequest);
    }
}

/*
 * Uploads the item prepared by a CreateSPS2003FileCommand, with its whole version chain, through
 * an ISPSContentsManager, then writes the server's results back onto the local items. Discussion
 * replies first get threading values or a FileRef under their topic, and source content is
 * downloaded locally when the source store calls for it. Each version becomes a ListItem, and all
 * of them are sent oldest first in one PutVersions call. Results are matched back to versions by
 * position, differing properties are copied, URLs are adjusted and topic reply counts are
 * refreshed. Failures are reported through the create command's FailureMessage and a false result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common;
using System.IO;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// Runs after a CreateSPS2003FileCommand has built NewFile. It reads NewFile, SourceFile,
    /// CreatedItem and TargetFolder from that command and writes FailureMessage and ErrorInfo back
    /// to it.
    /// </summary>
    public class UploadSPS2003FileCommand : Talnelio.Common.Commands.Command
    {
        readonly CreateSPS2003FileCommand _createSPS2003FileCommand;
        readonly Talnelio.Common.SPS2003Handler.ISPSContentsManager _contentsManager;
        readonly InfoStore _infoStore;

        public UploadSPS2003FileCommand(CreateSPS2003FileCommand cmd, Talnelio.Common.SPS2003Handler.ISPSContentsManager contentsManager, InfoStore infoStore)
        {
            // All three dependencies are required; a null argument throws at construction rather
            // than part way through an upload.
            if (cmd == null)
                throw new NullReferenceException("cmd");
            if (contentsManager == null)
                throw new NullReferenceException("contentsManager");
            if (infoStore == null)
                throw new NullReferenceException("infoStore");

            _createSPS2003FileCommand = cmd;
            _contentsManager = contentsManager;
            _infoStore = infoStore;
        }

        /// <summary>
        /// The command is always enabled and reports that it can run asynchronously.
        /// </summary>
        protected override bool ConcreteEnabled
        {
            get { return true; }
        }

        public override bool CanExecuteAsync
        {
            get { return true; }
        }

        /// <summary>
        /// Returns true once PutVersions returned a collection and the local items were updated.
        /// Returns false, with FailureMessage set, when a reply cannot be tied to its topic, when a
        /// download fails or when the upload fails.
        /// </summary>
        protected override bool ConcreteExecute()
        {
            Talnelio.Common.SPS2003Handler.ListItemCollection uploadedColl = null;

            SPS2003File currentFile = _createSPS2003FileCommand.NewFile;

            // Discussion-board items need threading data before upload. On SPO a reply inherits
            // ThreadID and Ordering from its parent; in other stores a reply gets an explicit
            // FileRef under its topic.
            if (currentFile.GetParentList().ServerTemplate == (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.DiscussionBoard)
            {
                if (_infoStore.InfoStoreType == Talnelio.DE2.BusinessLogic.InfoStoreType.SPO)
                {
                    // Only replies (items with a ParentItem) in lists that define an Ordering
                    // property are changed; topics keep their own values.
                    if (currentFile.ParentItem != null && currentFile.PropertySet["Ordering"] != null)
                    {
                        var parentId = currentFile.ParentItem.Properties["ThreadID"];
                        if (parentId != null)
                        {
                            // ThreadID is copied only when the parent has one, but Ordering is
                            // always copied, even when the parent's value is null or not a string.
                            currentFile.SetPropertyValue(currentFile.PropertySet["ThreadID"], parentId.ToString(), true, false);
                        }
                        string parentOrdering = currentFile.ParentItem.Properties["Ordering"] as string;
                        currentFile.SetPropertyValue(currentFile.PropertySet["Ordering"], parentOrdering, true, false);
                    }
                }
                else
                {
                    if (currentFile.ParentItem != null && currentFile.PropertySet["ThreadIndex"] != null)
                    {
                        // Walks up from the new file to the topic; the walk stops at an item that
                        // has no parent or is its own parent.
                        SPS2003File first = _createSPS2003FileCommand.NewFile;
                        while (first.ParentItem != null && first.ParentItem != first)
                            first = first.ParentItem as SPS2003File;

                        // When the new file is itself the topic, there is nothing to attach to, so
                        // no FileRef is set.
                        if (first != currentFile)
                        {
                            // Without the topic's EncodedAbsUrl the reply's location cannot be
                            // built, so the command fails before any upload.
                            if (first.Properties["EncodedAbsUrl"] == null)
                            {
                                _createSPS2003FileCommand.FailureMessage = "Could not connect reply to topic item - properties were missing";
                                return false;
                            }
                            // A fresh GUID gives each reply a unique leaf name under the topic
                            // URL.
                            string uid = Guid.NewGuid().ToString();

                            string parentUrl = Utils.UrlDecode(first.Properties["EncodedAbsUrl"].ToString());
                            // The decoded topic URL plus a separator and a leaf must stay within
                            // the limit named in the failure message, so a parent URL of 259
                            // characters or more is rejected outright.
                            if (parentUrl.Length >= 259)
                            {
                                Log.WriteLine(LogLevel.Warning, this, "Cannot add item {0} since its parent url is too long", currentFile.Name);
                                _createSPS2003FileCommand.FailureMessage = string.Format("Cannot add item since its parent url is too long (exceeds 260 characters), parent URL is {0} chars long", parentUrl.Length);
                                return false;
                            }

                            if (uid.Length >= 128)
                                uid = uid.Substring(0, 127);
                            string url = parentUrl + "/" + uid.TrimEnd('.');
                            // A longer result is cut to 259 characters, which keeps the whole
                            // topic path and as much of the GUID leaf as fits.
                            if (url.Length > 259)
                                url = url.Substring(0, 259);

                            Log.WriteLine(LogLevel.Verbose, this, "Decoded url for discussion item: {0}", url);
                            // FileRef places the reply inside the topic, and FSObjType "0" marks
                            // it as an item rather than a folder.
                            currentFile.SetPropertyValue(currentFile.PropertySet["FileRef"], url, true, false);
                            currentFile.SetPropertyValue(currentFile.PropertySet["FSObjType"], "0", true, false);
                        }
                    }
                }
            }

            // Versions in the order they are walked, newest first; later used to pair each
            // uploaded result with its local version.
            List<SPS2003File> completedFiles = new List<SPS2003File>();

            // Holds locally downloaded copies of the source content when a download was needed;
            // after the upload attempt those files are deleted from disk.
            LiteExportItemInfo fileCollection = null;
            try
            {
                Log.WriteLine("Commands", "{0}\tUpload: {1}\tSourceFile: {2}", this.GetType().Name, _createSPS2003FileCommand.NewFile.Url, _createSPS2003FileCommand.SourceFileUrl);


                Talnelio.Common.SPS2003Handler.ListItemCollection filesToUpload = new Talnelio.Common.SPS2003Handler.ListItemCollection();

                string username = null;
                string password = null;
                bool isModernpage = false;
                // Exported sources supply credentials from their root item, and their content is
                // downloaded here unless the root's FullDownload flag is set.
                if (_createSPS2003FileCommand.SourceFile is Talnelio.DE2.BusinessLogic.IInfoItemExported)
                {
                    InfoItem sourceItem2003File = _createSPS2003FileCommand.SourceFile;
                    Talnelio.DE2.BusinessLogic.IInfoItemExportingDetails root = sourceItem2003File.RootItem as Talnelio.DE2.BusinessLogic.IInfoItemExportingDetails;
                    if (root != null)
                    {
                        username = root.Username;
                        password = root.Password;
                        if (!root.FullDownload)
                        {
                            try
                            {
                                // The downloader is the handler that the target project holds for
                                // the source store; a handler without download support leaves
                                // fileCollection null.
                                Talnelio.DE2.BusinessLogic.IInfoStoreSourceHandlerDownloader downloader = currentFile.InfoStore.InfoProject.GetStoreHandler(sourceItem2003File.InfoStore) as Talnelio.DE2.BusinessLogic.IInfoStoreSourceHandlerDownloader;
                                if (downloader != null)
                                    fileCollection = downloader.DownloadItem(sourceItem2003File);
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLine(LogLevel.Error, this, "UploadSPS2003FileCommand: DownloadItem() failed.", ex);
                                _createSPS2003FileCommand.FailureMessage = string.Format("Failed downloading item from {0}: {1}", sourceItem2003File.InfoStore.Title, ex.Message);
                                return false;
                            }
                        }
                    }
                }
                // Avoid a null exception when the output location is SP2013Online
                else if (_createSPS2003FileCommand.SourceFile is SPS2003File)
                {
                    // SharePoint sources are downloaded only when they sit in SP2013Online or SPO
                    // stores; other SharePoint sources are uploaded without a local copy.
                    Talnelio.DE2.BusinessLogic.InfoStoreType inoType = _createSPS2003FileCommand.SourceFile.InfoStore.InfoStoreType;
                    if (inoType == InfoStoreType.SP2013Online || inoType == InfoStoreType.SPO)
                    {
                        InfoItem sourceItem2003FileOutputToSPO = _createSPS2003FileCommand.SourceFile;

                        try
                        {
                            Talnelio.DE2.BusinessLogic.IInfoStoreSourceHandlerDownloader downloader = currentFile.InfoStore.InfoProject.GetStoreHandler(sourceItem2003FileOutputToSPO.InfoStore) as Talnelio.DE2.BusinessLogic.IInfoStoreSourceHandlerDownloader;
                            if (downloader != null)
                                fileCollection = downloader.DownloadItem(sourceItem2003FileOutputToSPO);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Error, this, "UploadSPS2003FileCommand: DownloadItem() failed.", ex);
                            _createSPS2003FileCommand.FailureMessage = string.Format("Failed downloading item from {0}: {1}", sourceItem2003FileOutputToSPO.InfoStore.Title, ex.Message);
                            return false;
                        }
                    }
                }

                // Starts at the newest version and follows PrevVersion back to the first, building
                // one ListItem per version.
                SPS2003File file = (SPS2003File)_createSPS2003FileCommand.NewFile.LastVersion;
                bool firstVersion = true;
                // A server ID found on a newer version is carried to every older one walked
                // afterwards, unless an older version has its own ID. For example, IDs 0, 17, 0
                // from newest to oldest become 0, 17, 17.
                int existingItemId = 0;
                while (file != null)
                {
                    Talnelio.Common.SPS2003Handler.ListItem managerFile = SPS2003Converter.GetFileManager(file, true);
                    if (file.ExistingItemID > 0)
                        existingItemId = file.ExistingItemID;
                    managerFile.ExistingItemID = existingItemId;
                    managerFile.IsExisting = currentFile.IsExistingItem;
                    if (fileCollection != null)
                    {
                        // Points the ListItem's source at the downloaded main file. For SharePoint
                        // sources it also passes the ProgId and page zones.
                        Talnelio.Common.FileDetails mainFile = fileCollection.GetMainFile(file.DeploySource);

                        if (mainFile != null)
                        {
                            managerFile.SourceItem = new Talnelio.Common.SPS2003Handler.ListItem(mainFile.Title, mainFile.Href, mainFile.Id);
                            if (file.DeploySource is SPS2003File)
                            {
                                (managerFile.SourceItem as Talnelio.Common.SPS2003Handler.ListItem).ProgId = (file.DeploySource as SPS2003File).ProgId;
                                (managerFile.SourceItem as Talnelio.Common.SPS2003Handler.ListItem).PageZones = (file.DeploySource as SPS2003File).PageZones;
                            }
                        }
                        // The impersonation credential is attached only when both a username and a
                        // password were found on the exported root.
                        if (username != null && password != null)
                            managerFile.SourceItem.Credential = UserImpersonation.CreateCredential(username, password);

                        Talnelio.Common.FileDetailsCollection attachments = fileCollection.GetAttachments(file.DeploySource);
                        if (attachments != null && attachments.Count > 0)
                        {
                            managerFile.Attachments = attachments;
                        }
                    }
                    // For older .aspx versions, the source URL is replaced by the newest version's
                    // source URL. filesToUpload[0] still holds the newest version, because the
                    // list is reversed only after the loop.
                    if (file.DeploySource is SPS2003File && managerFile.SourceItem != null && managerFile.SourceItem.Url.EndsWith(".aspx") && !firstVersion)
                    {
                        managerFile.SourceItem.Url = filesToUpload[0].SourceItem.Url;
                    }
                    try
                    {
                        var sourcepage = _createSPS2003FileCommand.SourceFile;
                       

                        // A non-empty CanvasContent1 marks a modern page. Its comments are taken
                        // from the WikiPageComments list under the created item's grandparent,
                        // keeping entries whose parentId equals the source page's Id. Any
                        // exception here is swallowed, so the version is still uploaded, only
                        // without comment data.
                        if(file.Properties.GetPropertyValueByName("CanvasContent1")!= null && file.Properties.GetPropertyValueByName("CanvasContent1").ToString()!= string.Empty)
                        { 
                           int sourcepageId = Convert.ToInt32(sourcepage.Properties.GetPropertyValueByName("Id"));
                           
                            isModernpage = true;

                            SPS2003List pageComments = (SPS2003List)_createSPS2003FileCommand.CreatedItem.Parent.Parent.Children.Find(s => s.Name == "WikiPageComments");


                            if (pageComments != null)
                            {
                                List<InfoItem> sourcelistcomments = pageComments.Children.Where(p => Convert.ToInt32(p.Properties.GetPropertyValueByName("parentId")) == sourcepageId).ToList();
                                managerFile._pagecomment = sourcelistcomments;
                            }
                            else
                                managerFile._pagecomment = new List<InfoItem>();


                            managerFile._ismodernpage = isModernpage;
                            managerFile._parentUrl = _createSPS2003FileCommand.TargetFolder.Parent.Url;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    managerFile.SourceXml = file.SourceXml;
                    managerFile.IsLastVersion = file.IsLastVersion;
                    managerFile.IsPage = file.IsPage;
                    managerFile.VersionComments = file.VersionComments;
                    // filesToUpload and completedFiles receive the same version at the same
                    // position, which the result matching below depends on.
                    filesToUpload.Add(managerFile);
                    completedFiles.Add(file);

                    file = file.PrevVersion as SPS2003File;
                    firstVersion = false;
                }

                // PutVersions receives versions oldest first. For example, a chain v3, v2, v1 is
                // walked as [v3, v2, v1] and sent as [v1, v2, v3], while completedFiles stays [v3,
                // v2, v1].
                filesToUpload.Reverse();

                // The root URL is stored on the Options type rather than on this command, so it
                // holds the value of the upload that set it most recently.
                Talnelio.Common.Options.ItemRootUrl = currentFile.RootItem.Url;
                // The third argument is true unless the existing-item option is Overwrite or
                // IncrementalMigrationAddVersion, and OptionMaximumUploadTime bounds the call. A
                // null result, or an exception before assignment, makes the command return false
                // below.
                uploadedColl = _contentsManager.PutVersions(filesToUpload, _createSPS2003FileCommand.ErrorInfo, Talnelio.Common.Options.OptionHandleExistingItem != HandleExistingItem.Overwrite && Talnelio.Common.Options.OptionHandleExistingItem != HandleExistingItem.IncrementalMigrationAddVersion, Talnelio.Common.Options.OptionMaximumUploadTime);
            }
            catch (Exception ex)
            {
                // A TalnelioException supplies both the message and ErrorInfo. A thread abort,
                // direct or as the inner exception, is reported as a timeout and replaces any
                // earlier message. Any other failure sets a message only when none exists yet.
                if (ex is TalnelioException)
                {
                    _createSPS2003FileCommand.FailureMessage = Utils.GetExceptionStackMessages(ex);
                    _createSPS2003FileCommand.ErrorInfo = (ex as TalnelioException).ErrorInfo;
                }
                if (ex is System.Threading.ThreadAbortException || ex.InnerException is System.Threading.ThreadAbortException)
                {
                    _createSPS2003FileCommand.FailureMessage = "Command time out exceeded";
                }
                Log.WriteLine(LogLevel.Error, this, "UploadSPS2003FileCommand: upload failed.", ex);
                if (_createSPS2003FileCommand.FailureMessage == null)
                    _createSPS2003FileCommand.FailureMessage = Utils.GetExceptionStackMessages(ex);             
            }
            finally
            {
                // The list manager cache is cleared whether the upload succeeded, threw or
                // returned early after a failed download.
                SPS2003Converter.ClearListManagerCache();
            }

            if (fileCollection != null)
            {
                Talnelio.Common.FileDetails[] toDelete = fileCollection.GetAllFiles();
                Log.WriteLine(LogLevel.Verbose, this, "UploadSPS2003FileCommand: Deleting {0} locally downloaded files", toDelete.Length);
                foreach (Talnelio.Common.FileDetails file in toDelete)
                {
                    // Each downloaded file gets up to three delete attempts, and a failed attempt
                    // is logged and retried. The read-only flag is cleared first, because
                    // File.Delete throws on read-only files.
                    for (int i = 0; i < 3; i++)
                    {
                        try
                        {
                            if (file != null && System.IO.File.Exists(file.Href))
                            {
                                File.SetAttributes(file.Href, File.GetAttributes(file.Href) & ~(FileAttributes.ReadOnly)); //Removing 'Read-Only' attribute of the file

                                File.Delete(file.Href);

                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Verbose, this, "UploadSPS2003FileCommand: Could not delete file: {0}", file != null ? file.Href : "[UNKNOWN]", ex);
                        }
                    }
                }
            }

            if (uploadedColl == null)
                return false;

            List<SPS2003File> repliesTopicFolders = new List<SPS2003File>();

            // Results come back oldest first while completedFiles is newest first, so the index
            // counts down; with three versions, result 0 maps to completedFiles[2]. This holds
            // only if PutVersions returns one entry per sent version, in the same order. A null
            // entry is skipped but still uses up its index through the finally block.
            int index = uploadedColl.Count - 1;

            foreach (Talnelio.Common.SPS2003Handler.ListItem resFile in uploadedColl)
            {
                try
                {
                    if (resFile == null)
                        continue;

                    SPS2003File file = completedFiles[index];
                    file.GetParentList().ParserDisabled = resFile.List.ParserDisabled;
                    file.SpsId = resFile.Id;
                    file.Name = resFile.Name;
                    file.Version = resFile.Version;
                    file.VersionComments = resFile.VersionComments;

                    foreach (Talnelio.Common.SPS2003Handler.Property sourceProperty in resFile.Properties)
                    {
                        try
                        {
                            // FileLeafRef is never copied back, so the local name comes only from
                            // resFile.Name.
                            if (sourceProperty.Name == "FileLeafRef")
                                continue;
                            var ip = file.PropertySet[sourceProperty.Name];
                            if (ip == null)
                                continue;
                            var targetVal = file.Properties[ip];
                            bool isEqual = false;
                            // A missing local value counts as equal to a null or empty-string
                            // server value. Otherwise values are compared as case-insensitive
                            // strings, so "Yes" and "yes" match.
                            if (targetVal == null)
                            {
                                if (sourceProperty.DirectValue != null && (!(sourceProperty.DirectValue is string) || (string)sourceProperty.DirectValue != ""))
                                    isEqual = false;
                                else
                                    isEqual = true;
                            }
                            if (targetVal != null && sourceProperty.DirectValue != null)
                                isEqual = string.Compare(sourceProperty.DirectValue.ToString(), targetVal.ToString(), true) == 0;
                            if (!isEqual && targetVal != null && sourceProperty.DirectValue != null)
                            {
                                // For user properties, the local value is mapped through
                                // ResolveDnstoNetBiosMapping and compared again. The cast needs
                                // the contents manager to be an SPSContentsManager; with any other
                                // type it throws, and the property catch logs that as a warning.
                                if (sourceProperty.Type == Talnelio.Common.SPS2003Handler.PropertyType.User || sourceProperty.Type == Talnelio.Common.SPS2003Handler.PropertyType.User)
                                {

                                    string reVal = ((Talnelio.Common.SPS2003Handler.SPSContentsManager)this._contentsManager).ResolveDnstoNetBiosMapping(targetVal.ToString());
                                    Log.WriteLine(LogLevel.Error, this, "Resolve managerProperty.DirectValue = {0} , reVal = {1} ", sourceProperty.DirectValue, reVal);
                                    isEqual = string.Compare(sourceProperty.DirectValue.ToString(), reVal, true) == 0;
                                }

                            }
                            // Only differing values are written, and both flags are false here,
                            // unlike the true first flag used for values set before the upload.
                            if (!isEqual)
                                file.SetPropertyValue(ip, sourceProperty.DirectValue, false, false);
                        }
                        catch (Exception exPropeties)
                        {
                            Log.WriteLine(LogLevel.Warning, this, "Error while reading value of property '{0}' of uploaded file", sourceProperty.DisplayName, exPropeties);
                        }
                    }
                    file.RaiseModified();

                    // When the server result asks for it, properties are sent again through a
                    // separate UpdateSPS2003FilePropertiesCommand marked as a retry.
                    if (resFile.ReCommitProperties)
                    {
                        Talnelio.Common.Commands.Command cmd = new UpdateSPS2003FilePropertiesCommand(file);
                        cmd.IsRetryCommand = true;
                        cmd.Execute();
                    }

                    if (file.PropertySet["ID"] != null)
                        file.SetPropertyValue(_createSPS2003FileCommand.NewFile.PropertySet["ID"], resFile.Id, true, false);

                    if (file.Url != resFile.Url)
                        file.Url = resFile.Url;
                    // A result flagged as the welcome page makes this file's URL the parent site's
                    // WelcomePageUrl.
                    if (resFile.IsWelcomePage)
                        file.GetParentList().GetParentSite().WelcomePageUrl = file.Url;

                    // Older versions get a URL for their historic copy based on _UIVersion. Pages
                    // append ?pageversion to the server URL, while other files insert
                    // _vti_history/version after the site URL. For example, site /sites/a, file
                    // /sites/a/Docs/x.docx and version 512 give
                    // /sites/a/_vti_history/512/Docs/x.docx.
                    if (!file.IsLastVersion)
                    {
                        var version = file.Properties["_UIVersion"];
                        if (version != null)
                        {
                            string siteUrl = file.GetParentList().GetParentSite().Url;
                            // Spaces become %20 before the Replace, which only acts where that
                            // encoded site text occurs in the file URL.
                            siteUrl = siteUrl.Replace(" ", "%20");
                            string url = string.Empty;
                            if (file.IsPage)  // Two different way.
                                url = resFile.Url + "?pageversion=" + (version == null ? null : version.ToString());
                            else
                                url = file.Url.Replace(siteUrl, siteUrl + "/_vti_history/" + (version == null ? null : version.ToString()));

                            file.Url = url;
                        }
                    }
                       
                    try
                    {
                        // ItemChildCount keeps only the number after the last '#': "4;#2" becomes
                        // 2, and a plain number also parses. Each reply's topic, found by walking
                        // ParentItem to the top, is queued once for a count refresh. Errors in
                        // this block are ignored.
                        if (file.GetParentList().BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DiscussionBoard)
                        {
                            if (file.Properties["ItemChildCount"] != null)
                            {
                                string[] itemChildparts = file.Properties["ItemChildCount"].ToString().Split('#');
                                int childCount;
                                if (int.TryParse(itemChildparts[itemChildparts.Length - 1], out childCount))
                                    file.Properties["ItemChildCount"] = childCount;
                            }
                            if (file.ParentItem != null)
                            {
                                SPS2003File oParent = file.ParentItem as SPS2003File;
                                while (oParent != null && oParent.ParentItem != null && oParent.ParentItem != oParent)
                                    oParent = oParent.ParentItem as SPS2003File;
                                if (oParent != null && oParent.ParentItem != oParent && !repliesTopicFolders.Contains(oParent))
                                    repliesTopicFolders.Add(oParent);
                            }
                        }

                    }
                    catch { }


                }
                finally
                {
                    index--;
                }
            }

            // Reply counts of the queued topics are read back from the server after all results
            // are processed. A failure is logged for that topic and does not change the command's
            // result.
            foreach (SPS2003File file in repliesTopicFolders)
            {
                try
                { 
                    Talnelio.Common.SPS2003Handler.Property p = _contentsManager.GetListItem(SPS2003Converter.GetFileManager(file)).GetProperty("ItemChildCount");
                    int childCount;
                    if (p != null && int.TryParse(p.DirectValue.ToString(), out childCount))
                        file.Properties["ItemChildCount"] = childCount;
                }
                catch(Exception ex)
                {
                    Log.WriteLine(LogLevel.Error, this, "Failed updating the Replies (ItemChildCount) property of topic of reply '{0}'", file.Url, ex);
                } 
            }

            // Errors in single properties, discussion bookkeeping and reply-count refreshes do not
            // affect this result.
            return true;
        }

    }
}

/*
 * Exports LiveLink content for the ECM exporter framework. FetchVersion writes one document
 * version to a local file in one of two ways. Usually it streams the binary content from the
 * impersonated session. For links, aliases and generations, when the options ask for it, it
 * instead writes a small redirect page that points at the target's URL. GetRootFolders builds the
 * top-level folders an export starts from and keeps most of them in _rootFolders by URL or fixed
 * key, so later calls reuse the same Folder instances; in re-export mode it instead derives the
 * folders and files to redo from earlier HTML reports. Both methods block while _psi signals a
 * pause, and when IsPauseFromError is set a StopExportException makes them wait in PauseWhileError
 * instead of propagating. Close clears the caches these methods fill, and Stop resumes any pause
 * before signalling the stop.
 */
namespace Talnelio.Common.EcmLiveLinkExporter
{
    using HtmlAgilityPack;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using Folder = Talnelio.Common.EcmExporter.Folder;
    using IEcmXmlStoreExporter = Talnelio.Common.EcmExporter.IEcmXmlStoreExporter;
    using IEntitiesCache = Talnelio.Common.EcmExporter.IEntitiesCache;
    using IExecutionReport = Talnelio.Common.ExecutionReport.IExecutionReport;
    using IFolderByIdResolver = Talnelio.Common.EcmExporter.IFolderByIdResolver;
    using Interfaces = Talnelio.Common.EcmExporter.Interfaces;
    using Item = Talnelio.Common.EcmExporter.Item;
    using ItemsToReExport = Talnelio.Common.EcmExporter.ItemsToReExport;
    using PropertySet = Talnelio.Common.EcmExporter.PropertySet;
    using ReExportItem = Talnelio.Common.EcmExporter.ReExportItem;
    using com.opentext.api;

    /// <summary>
    /// Custom OpenText LiveLink API exporter.
    /// </summary>
    public partial class LiveLinkAPIExporter : Talnelio.Common.EcmExporter.PauseAndResume,
        IEcmXmlStoreExporter, IFolderByIdResolver, EcmExporter.Interfaces.ISecurityExporter
    {
        #region Exporter implementation

        #region Implementation of IEcmXmlStoreExporter

        /// <summary>
        /// Fetches the version.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="volumeId">The volume id.</param>
        /// <param name="objectId">The object id.</param>
        /// <param name="versionId">The version number.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns>True if file was fetched, False otherwise.</returns>
        public bool FetchVersion(Item item, int volumeId, int objectId, int versionId,
            string filePath, out string errorMessage)
        {
            // Blocks while a pause is signalled, so no server call starts during a pause;
            // GetRootFolders opens with the same check.
            if (_psi.PausedSignaled)
            {
                WaitOne();
            }
            // status stays 0 until a server call sets it. The catch blocks only read the session's
            // error text when it is non-zero, so an exception thrown before any call yields no
            // server message.
            int status = 0;
            errorMessage = string.Empty;
            try
            {
                LiveLinkType subtype;
                LLValue objectInfo = null;

                // get the item's sub type
                if (item != null)
                {
                    // With an item, the subtype comes from its stored ItemTypeProperty and no
                    // server call is made here; objectInfo stays null and is fetched later only if
                    // the redirect branch needs it.
                    subtype = (LiveLinkType)item.GetPropertyValue(
                        LiveLinkProperties.ItemTypeProperty);
                }
                else
                {
                    // if item is not available, get the subtype from the server
                    // (this code path is used when exporting the department user's document due to a
                    // security group).
                    objectInfo = new LLValue();
                    // The status of this lookup is not checked on its own; it is overwritten by
                    // whichever call comes next.
                    status = this._llsessionImpers.GetObjectInfo(volumeId, objectId, objectInfo);
                    subtype = (LiveLinkType)objectInfo.toInteger("SubType");
                }
                // if we need to export a link as a file, export the link & exit
                // similarly, if we need to export a page generation as a file, export the HTML & exit
                if (this._customOptions.ExportLinksAndAliasesAsFiles ||
                    this._customOptions.ExportGenerationAsFiles)
                {
                    // With either option on, all three of these subtypes take the redirect-page
                    // path; every other subtype, including all documents, falls through to the
                    // binary fetch below.
                    if (subtype == LiveLinkType.Alias ||
                        subtype == LiveLinkType.Link ||
                        subtype == LiveLinkType.Generation)
                    {
                        // objectInfo is already filled when the item was null; otherwise it is
                        // fetched now because the URL fields below are read from it.
                        if (objectInfo == null)
                        {
                            objectInfo = new LLValue();
                            status = this._llsessionImpers.GetObjectInfo(volumeId, objectId, objectInfo);
                        }
                        // admonishHtml holds the target URL written into the page and stays empty
                        // if no branch below assigns it.
                        string admonishHtml = string.Empty;
                        // default to ASPX
                        LinksType linksType = LinksType.ASPX;
                        if (subtype == LiveLinkType.Link)
                        {
                            // For a plain link the target URL is read straight from the ExAtt1
                            // field of the link object itself, with no second lookup.
                            admonishHtml = LLValueUtil.GetValue(objectInfo, "ExAtt1");
                            linksType = _customOptions.LinksAsFilesType;
                        }
                        else if (subtype == LiveLinkType.Alias)
                        {
                            linksType = _customOptions.LinksAsFilesType;
                            // An alias points at another node through OriginalID. That node is
                            // looked up first in the alias's own volume, then in volume 0 if the
                            // first lookup returns a non-zero status.
                            int origId = objectInfo.toInteger("OriginalID");
                            LLValue origObjectInfo = new LLValue();
                            bool getUrl = false;
                            int retrievalStatus = this._llsessionImpers.GetObjectInfo(volumeId, origId, origObjectInfo);
                            if (retrievalStatus != 0)
                            {
                                // try also root volume
                                retrievalStatus = this._llsessionImpers.GetObjectInfo(0, origId, origObjectInfo);
                            }

                            // A non-zero status from both lookups, or an undefined result, means
                            // the original cannot be read; getUrl is set so the URL-building block
                            // is skipped, and the page is written with an empty target.
                            if (retrievalStatus != 0 || !origObjectInfo.isDefined())
                            {
                                string symLinkName = LLValueUtil.GetValue(objectInfo, "NAME");
                                Log.WriteLine(LogLevel.WARN, LogName, "Could not retrieve original object Id: {0} for Alias '{1}' (Id '{2}') in Folder: {3}",
                                    origId, symLinkName, objectId, item.Parent.Path);
                                getUrl = true; // resort to getting url from aliased object
                            }

                            if (!getUrl)
                            {
                                LiveLinkType origSubtype = (LiveLinkType)origObjectInfo.toInteger("Subtype");
                                // Document-like targets link straight to a fetch of their current
                                // version; any other target takes its URL from GetObjectUrl. For
                                // example a target named Plan.docx with id 2045 at version 3 gives
                                // _basicUrl + "/Plan.docx?func=doc.fetch&nodeId=2045&vernum=3",
                                // assuming the name needs no encoding.
                                if (origSubtype == LiveLinkType.Document
                                    || origSubtype == LiveLinkType.TextDocument
                                    || origSubtype == LiveLinkType.XMLDTD)
                                {
                                    string name = LLValueUtil.GetValue(origObjectInfo, "Name");
                                    int version = origObjectInfo.toInteger("VERSIONNUM");
                                    admonishHtml = this._basicUrl + "/" + Utils.UrlEncode(name) + "?func=doc.fetch&nodeId=" + origId + "&vernum=" + version;
                                }
                                else
                                {
                                    admonishHtml = GetObjectUrl(origObjectInfo);
                                }
                            }
                        }
                        else if (subtype == LiveLinkType.Generation)
                        {
                            // A generation uses its own page-type option and the same two-volume
                            // lookup of OriginalID as an alias, but here a missing original ends
                            // the call instead of writing an empty link.
                            linksType = _customOptions.GenerationAsFilesType;
                            int origId = objectInfo.toInteger("OriginalID");
                            LLValue origObjectInfo = new LLValue();
                            int retrievalStatus = this._llsessionImpers.GetObjectInfo(volumeId, origId, origObjectInfo);
                            if (retrievalStatus != 0)
                            {
                                // try also root volume
                                retrievalStatus = this._llsessionImpers.GetObjectInfo(0, origId, origObjectInfo);
                            }
                            // On failure the problem is both logged and added to the execution
                            // report, errorMessage is set, and false is returned before any file
                            // is created.
                            if (retrievalStatus != 0 || !origObjectInfo.isDefined())
                            {
                                string generationName = LLValueUtil.GetValue(objectInfo, "NAME");
                                Log.WriteLine(LogLevel.WARN, LogName, "Failed retrieving original object Id: {0} for Generation '{1}' (Id '{2}') in Folder: {3}",
                                    origId, generationName, objectId, item.Parent.Path);
                                this._executionReport.AddEntry(Talnelio.Common.ExecutionReport.ExecutionReportEntryType.Error,
                                    "Failed retrieving original item of '{0}' generation, object Id: {1}", generationName, origId);
                                errorMessage = "Failed retrieving original object for Generation";
                                return false;
                            }
                            LiveLinkType origSubtype = (LiveLinkType)origObjectInfo.toInteger("Subtype");
                            if (origSubtype == LiveLinkType.Document
                                        || origSubtype == LiveLinkType.TextDocument
                                        || origSubtype == LiveLinkType.XMLDTD)
                            {
                                // Same URL shape as for an alias: name, original id and the
                                // original's current version number.
                                string name = LLValueUtil.GetValue(origObjectInfo, "Name");
                                int version = origObjectInfo.toInteger("VERSIONNUM");
                                admonishHtml = this._basicUrl + "/" + Utils.UrlEncode(name) + "?func=doc.fetch&nodeId=" + origId + "&vernum=" + version;
                            }
                            else
                            {
                                admonishHtml = GetObjectUrl(origObjectInfo);
                            }
                        }
                        // File.Create overwrites any existing file at filePath, unlike the binary
                        // path below, which opens with CreateNew.
                        using (var fd = Pri.LongPath.File.Create(filePath))
                        {
                            using (var sw = new StreamWriter(fd))
                            {
                                // When the configured page type equals the enum's default value, a
                                // plain HTML page is written that redirects after 3 seconds and
                                // also shows the link; any other value produces an ASP.NET page
                                // whose UrlRedirector control and mso:URL property carry the
                                // target.
                                if (linksType == default(LinksType))
                                {
                                    sw.WriteLine("<HTML>");
                                    sw.WriteLine("\t<HEAD>");
                                    // The URL is HTML-encoded in both the meta refresh and the
                                    // anchor, so characters such as & in the query string stay
                                    // valid markup.
                                    sw.WriteLine("\t\t<meta http-equiv=\"refresh\" content=\"3;url={0}\">", System.Net.WebUtility.HtmlEncode(admonishHtml));
                                    sw.WriteLine("\t</HEAD>");
                                    sw.WriteLine("\t<BODY>");
                                    sw.WriteLine("\t\t<A HREF='{0}'>{0}</A>", System.Net.WebUtility.HtmlEncode(admonishHtml));
                                    sw.WriteLine("\t</BODY>");
                                    sw.WriteLine("</HTML>");
                                }
                                else
                                {
                                    sw.WriteLine("<%@ Assembly Name='Microsoft.SharePoint, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c' %>");
                                    sw.WriteLine("<%@ Register TagPrefix='SharePoint' Namespace='Microsoft.SharePoint.WebControls' Assembly='Microsoft.SharePoint' %>");
                                    sw.WriteLine("<%@ Import Namespace='System.IO' %>");
                                    sw.WriteLine("<%@ Import Namespace='Microsoft.SharePoint' %>");
                                    sw.WriteLine("<%@ Import Namespace='Microsoft.SharePoint.Utilities' %>");
                                    sw.WriteLine("<%@ Import Namespace='Microsoft.SharePoint.WebControls' %>");
                                    sw.WriteLine("<html xmlns:mso=\"urn:schemas-microsoft-com:office:office\" xmlns:msdt=\"uuid:C2F41010-65B3-11d1-A29F-00AA00C14882\">");
                                    sw.WriteLine("<head> <META Name='progid' Content='SharePoint.Link'>");
                                    sw.WriteLine("<!--[if gte mso 9]><xml><mso:CustomDocumentProperties>");
                                    sw.WriteLine("<mso:ContentType msdt:dt=\"string\">Link to a Document</mso:ContentType>");
                                    sw.WriteLine("<mso:URL msdt:dt=\"string\">{0}</mso:URL>", admonishHtml);
                                    sw.WriteLine("</mso:CustomDocumentProperties></xml><![endif]-->");
                                    sw.WriteLine("</head><body>");
                                    sw.WriteLine("<form id='Form1' runat='server'>");
                                    sw.WriteLine("<SharePoint:UrlRedirector id='Redirector1' runat='server' />");
                                    sw.WriteLine("</form>");
                                    sw.WriteLine("</body>");
                                    sw.WriteLine("</html>");
                                }

                                sw.Flush();
                                sw.Close();
                            }
                            fd.Close();
                        }
                        // Returning here skips the binary fetch entirely; for these subtypes the
                        // redirect page is the whole exported content.
                        return true;
                    }

                }
                try
                {
                    // FileMode.CreateNew throws if filePath already exists. The retry path in the
                    // StopExportException handler deletes any partial file before calling
                    // FetchVersion again, so that this open does not fail.
                    using (var stream = new Pri.LongPath.FileInfo(filePath).Open(FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None))
                    {
                        using (var writer = new BinaryWriter(stream))
                        {
                            // The status is not checked here; it is checked after the try,
                            // together with any status a fallback returns.
                            status = _llsessionImpers.FetchVersion(volumeId, objectId, versionId, writer);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only LLUnknownFieldException leads to the fallbacks; any other exception is
                    // logged and rethrown to the outer catch blocks.
                    if (ex is LLUnknownFieldException)
                    {
                        try
                        {

                            // First fallback: the session writes the file from the path instead of
                            // the stream. A non-zero status is not logged here and falls through
                            // to the status check after the try.
                            status = this._llsessionImpers.FetchVersion(volumeId, objectId, versionId, filePath);
                            if (status == 0)
                            {
                                Log.WriteLine(
                                   LogLevel.ERROR,
                                   LogName,
                                   "Succeded retrieving Fetch Version using a first fallback method : filepath; VolumeID : {0}, NodeID : {1}, VersionID : {2}",
                                   volumeId,
                                   objectId,
                                   versionId);

                                return true;

                            }

                        }
                        catch (LLUnknownFieldException)
                        {
                            // Reached only if the first fallback throws LLUnknownFieldException
                            // again. A throw from this call is not caught locally and goes to the
                            // outer LLUnknownFieldException handler.
                            status = this._llsessionImpers.FetchVersion(0, objectId, versionId, filePath); //trying volume Id 0 if other volumeId is wrong
                            if (status == 0)
                            {
                                Log.WriteLine(
                                   LogLevel.ERROR,
                                   LogName,
                                   "Succeded retrieving Fetch Version using a second fallback method : VolumeID 0; VolumeID : {0}, NodeID : {1}, VersionID : {2}",
                                   volumeId,
                                   objectId,
                                   versionId);

                                return true;

                            }

                        }

                    }
                    else
                    {
                        Log.WriteLine(
                            LogLevel.ERROR,
                            LogName,
                            "Failed retrieving Fetch Version using a fallback method; VolumeID : {0}, NodeID : {1}, VersionID : {2}",
                            volumeId,
                            objectId,
                            versionId,
                            ex);
                        throw;
                    }
                }



                // Reached after a stream fetch or after a fallback that returned a non-zero
                // status; errorMessage is filled from the session before CheckStatusResult handles
                // the status.
                if (status != 0)
                {
                    errorMessage = _llsessionImpers.getErrMsg();
                }

                CheckStatusResult(status);
                // If CheckStatusResult returns normally, true is returned even when errorMessage
                // holds the session's text for a non-zero status.
                return true;
            }
            catch (Talnelio.Common.EcmExporter.StopExportException)
            {

                // A stop raised by a server error pauses the export in PauseWhileError instead of
                // ending it; a stop with any other cause is rethrown unchanged.
                if (IsPauseFromError)
                {
                    Log.WriteLine(
                        LogLevel.ERROR,
                        LogName,
                        "Download has failed due to a server issue. It will be retried once the export process is completed.");

                    PauseWhileError();
                }
                else
                {
                    throw;
                }
                // The partial file is removed so the CreateNew open in the retried call succeeds.
                // The whole method then runs again recursively, so each further server error adds
                // another pause and another level of recursion.
                if (Pri.LongPath.File.Exists(filePath))
                {
                    Pri.LongPath.File.Delete(filePath);
                }
                return FetchVersion(item, volumeId, objectId, versionId, filePath, out errorMessage);
            }
            catch (LLUnknownFieldException exception)
            {
                LogERError(
                    "Error in Fetch Version of item '{0}', version '{1}'",
                    objectId,
                    versionId,
                    exception);

                // The server can return LLUnknownFieldException if the file is not available.
                if (string.Compare(exception.getMessage(), "LLValue unknown field name: FileAttributes", true) == 0)
                {
                    // The full message is matched case-insensitively; any other wording falls to
                    // the status branch instead.
                    errorMessage = "File not available";
                }
                else if (status != 0)
                {

                    // The session's own error text is added only when an earlier call left a
                    // non-zero status; otherwise errorMessage keeps its earlier value.
                    LogERError(GetErrorMessage(status));
                    errorMessage = _llsessionImpers.getErrMsg();
                }
                // The exception is always rethrown; errorMessage only gives the caller extra
                // detail.
                throw;
            }
            catch (Exception exception)
            {
                LogERError(
                    "Error in Fetch Version of item '{0}', version '{1}'",
                    objectId,
                    versionId,
                    exception);
                // Same rule as above: the session's error text is used only for a non-zero status,
                // and the exception is always rethrown.
                if (status != 0)
                {

                    LogERError(GetErrorMessage(status));
                    errorMessage = _llsessionImpers.getErrMsg();
                }
                throw;
            }


        }

        /// <summary>
        /// Determines wheter or not an object is a message file.
        /// </summary>
        /// <param name="catalog">The value of 'Catalog'</param>
        /// <param name="ordering">The value of 'Ordering'</param>
        /// <returns> Boolean</returns>
        private bool IsMessageFile(int catalog, int ordering)
        {
            // Each of the three branches sets true, so the result equals catalog == 1 || ordering
            // == 1. For example (1, 0), (0, 1) and (1, 1) give true, while (0, 0) and (2, 2) give
            // false.
            bool result = false;

            if (ordering == 1 && catalog == 1)
            {
                result = true;
            }
            else if (catalog == 1)
            {
                result = true;
            }
            else if (ordering == 1)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Gets the name of the type property.
        /// </summary>
        /// <value>
        /// The name of the type property.
        /// </value>
        public string TypePropertyName
        {
            get
            {
                // Returns the same fixed name for every instance, independent of session or item.
                return "itemTypeText";
            }
        }


        /// <summary>
        /// Gets the item count.
        /// </summary>
        /// <param name="parent">The parent folder.</param>
        /// <returns>0 (Item count not supported).</returns>
        public int GetItemCount(Folder parent)
        {
            // Always 0, whatever folder is passed, so callers get no item count from this
            // exporter.
            return 0;
        }

        /// <summary>
        /// Gets the filter fields.
        /// </summary>
        /// <returns>Filter filter PropertySet.</returns>
        public PropertySet GetFilterFields()
        {
            PropertySet filterFields =
                LiveLinkPropertySets.FilterPropertySet.Clone() as PropertySet;

            // System properties are always added; RM properties are added only when
            // ExportRMAttributes is on.
            filterFields.AddProperties(LiveLinkProperties.SystemProperties.ToArray());
            if (this._customOptions.ExportRMAttributes)
            {
                filterFields.AddProperties(RMAttribute.RMProperties);
                // Any exception from CreateRMPropertyChoices is ignored, so the RM properties stay
                // in the set even when their choices could not be built.
                try
                {
                    this.CreateRMPropertyChoices();
                }
                catch (Exception exception)
                {
                }
            }
            // A document property is added when at least one PropertiesToBeExtractedFromDB entry
            // has AddOnFilter set and an EquivalentProperty with the same Id. The break stops at
            // the first match, so each document property is added at most once.
            foreach (var docProp in LiveLinkPropertySets.DocumentPropertySet.Properties)
            {
                foreach (var ppp in PropertiesToBeExtractedFromDB)
                {
                    if ((ppp.AddOnFilter) && (ppp.EquivalentProperty.Id == docProp.Id))
                    {
                        filterFields.AddProperty(docProp);
                        break;
                    }
                }
            }
            return filterFields;
        }

        /// <summary>
        /// Gets the filter XML for item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>Filter XML for item.</returns>
        public string GetFilterXmlForItem(Item item)
        {
            // Always an empty string, for every item including null.
            return string.Empty;
        }       

        /// <summary>
        /// Gets the main viewing property set.
        /// </summary>
        /// <returns></returns>
        public PropertySet[] GetPropertiesSets()
        {
            // A new list and then a new array are built on each call, so callers can change the
            // result without touching CustomizedLiveLinkPropertySets.
            List<PropertySet> propertySets = new List<PropertySet>(LiveLinkPropertySets.CustomizedLiveLinkPropertySets);

            return propertySets.ToArray();
        }

        /// <summary>
        /// Gets the available views.
        /// </summary>
        /// <returns>Null, as no views are supported.</returns>
        public Talnelio.Common.EcmExporter.EcmView[] GetViews()
        {
            // Returns null rather than an empty array, so callers must handle null.
            return null;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <returns>True, for a successfull initialization.</returns>
        public bool Init()
        {
            // Nothing is prepared here; the setup the export needs, such as property sets and the
            // server UTC offset, happens inside GetRootFolders.
            return true;
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close()
        {
            // Clearing _rootFolders means a later GetRootFolders call builds new Folder instances
            // instead of returning cached ones.
            _idToPropertySet.Clear();
            // _attrValuesCache is the only cache here cleared while holding a lock on it.
            lock (_attrValuesCache)
            {
                _attrValuesCache.Clear();
            }
            _entityNameToId.Clear();
            _itemVersionToProviderId.Clear();
            _folderHasSubitems.Clear();
            _rootFolders.Clear();
            // The downloader may be null; GetRootFolders makes the same check before adding the
            // email volume root.
            if (_dBDownloader != null)
            {
                _dBDownloader.Close();
            }
            // The user cache database is backed up before the reference to the cache is dropped.
            UserCache.BackupUserCacheDB();
            _userCache = null;
        }

        /// <summary>
        /// Stop exporting items.
        /// </summary>
        /// <returns>The execution report.</returns>
        public IExecutionReport Stop()
        {
            // A paused export is resumed first, and the stop is then signalled while holding a
            // lock on _psi.
            if (_psi.PausedSignaled)
            {
                Resume();
            }
            lock (_psi)
            {

                _psi.SignalStop();
            }
            // The entry is added to the same report instance that is returned.
            _executionReport.AddEntry(Talnelio.Common.ExecutionReport.ExecutionReportEntryType.Information,
                "Execution stopped by user");

            return _executionReport;
        }




        /// <summary>
        /// Gets the root folders.
        /// </summary>
        /// <returns>LiveLink root Folders.</returns>
        public Folder[] GetRootFolders()
        {
            if (_psi.PausedSignaled)
            {
                WaitOne();
            }
            Log.WriteLine(LogLevel.DEBUG, LogName, "Creating local copy for basic property sets.");
            // Property sets and extra node attributes are prepared first because every root Folder
            // below is built with CustomizedFolderPropertySet. The server UTC offset is read once
            // and stamped onto each new root folder.
            LiveLinkPropertySets.InitializeCustomPropertySets();
            AddAdditionalNodeAttributes();
            _serverUtcOffset = _llsessionImpers.GetServerUtcOffset();

            List<Folder> rootFolders = new List<Folder>();
            // enterpriseVolumeID stays 0 if the enterprise lookup fails or is not made.
            int enterpriseVolumeID = 0;

            //if we are doing partial export we will not export the default
            if (!IsPartialMigration)
            {

                // Each of the three default roots is built in its own try, so a failure in one is
                // logged and the next is still attempted.
                try
                {
                    LLValue enterpriseInfo = new LLValue();
                    int status = _llsessionImpers.AccessEnterpriseWS(enterpriseInfo);
                    if (status == 0)
                    {
                        // The display name is made valid for the file system, while the URL from
                        // GetObjectUrl serves as the cache key.
                        string Name = FileUtil.GetValidFileSystemName(
                        LLValueUtil.GetValue(enterpriseInfo, "Name"));
                        int subType = enterpriseInfo.toInteger("SubType");
                        int id = enterpriseInfo.toInteger("ID");
                        enterpriseVolumeID = enterpriseInfo.toInteger("VolumeID");
                        string enterpriseUrl = GetObjectUrl(enterpriseInfo);
                        Folder enterpriseFolder;
                        // Roots are cached by URL, so on a repeated call the same Folder is reused
                        // and its properties are not set again.
                        if (_rootFolders.TryGetValue(enterpriseUrl, out enterpriseFolder) == false)
                        {
                            enterpriseFolder = new Folder(null, Name,
                                enterpriseUrl,
                                LiveLinkPropertySets.CustomizedFolderPropertySet);
                            _rootFolders[enterpriseUrl] = enterpriseFolder;
                            enterpriseFolder.UtcOffset = _serverUtcOffset;
                            enterpriseFolder.Id = id.ToString();

                            SetItemPropertyValue(enterpriseFolder, LiveLinkProperties.TitleProperty, Name);
                            SetItemPropertyValue(enterpriseFolder, LiveLinkProperties.IdProperty, id);
                            SetItemPropertyValue(enterpriseFolder, LiveLinkProperties.VolIdProperty, enterpriseVolumeID);
                            SetItemPropertyValue(enterpriseFolder, LiveLinkProperties.ItemTypeProperty, subType);
                            SetItemPropertyValue(enterpriseFolder, LiveLinkProperties.ItemTypeTextProperty, LLUtils.GetSubtypeText(subType));
                            try
                            {
                                // Reading ChildCount can throw when the field is not available,
                                // and the catch then leaves _folderHasSubitems without an entry.
                                // Only an explicit 0 records that the folder has no subitems.
                                if (enterpriseInfo.toInteger("ChildCount") == 0)
                                {
                                    _folderHasSubitems[id] = false;
                                }
                            }
                            catch
                            {
                                //not support.
                            }
                        }

                        rootFolders.Add(enterpriseFolder);

                        // The DirectRoots placeholder is added only when GetDirectRoots returns
                        // entries. It reuses the enterprise subtype, takes the fixed value -18 for
                        // both Id and VolId, and is built anew on each call without entering
                        // _rootFolders.
                        if (GetDirectRoots().Count > 0)
                        {
                            Folder directRoot = new Folder(null, "DirectRoots", "DirectRoots",
                                LiveLinkPropertySets.CustomizedFolderPropertySet);
                            SetItemPropertyValue(directRoot, LiveLinkProperties.TitleProperty, "DirectRoots");
                            SetItemPropertyValue(directRoot, LiveLinkProperties.IdProperty, -18);
                            SetItemPropertyValue(directRoot, LiveLinkProperties.VolIdProperty, -18);
                            SetItemPropertyValue(directRoot, LiveLinkProperties.ItemTypeProperty, subType);
                            SetItemPropertyValue(directRoot, LiveLinkProperties.ItemTypeTextProperty, LLUtils.GetSubtypeText(subType));
                            rootFolders.Add(directRoot);
                        }
                    }
                    else if (status == 106302)
                    {

                        // For status 106302 the permission message is logged and the enterprise
                        // root is left out; any other non-zero status goes to CheckStatusResult.
                        LogERError("Failed to get Enterprise Workspace folder because user '{0}' doesn't have enough permission to access it.", _llsessionImpers.UserName);
                    }
                    else
                    {
                        CheckStatusResult(status);
                    }
                }
                catch (Talnelio.Common.EcmExporter.StopExportException)
                {
                    // After a pause caused by a server error, this root is not retried and the
                    // method moves on to the next section; stops with any other cause are
                    // rethrown.
                    if (IsPauseFromError)
                    {
                        Log.WriteLine(
                            LogLevel.ERROR,
                            LogName,
                            "Download has failed due to a server issue. It will be retried once the export process is completed.");

                        PauseWhileError();
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (Exception exception00)
                {
                    // Any other failure is logged and the enterprise root is left out of the
                    // result, while the remaining roots are still attempted.
                    LogERError("Failed to get Enterprise Workspace folder", exception00);
                }

                try
                {

                    if (_customOptions.ExportPersonalWorkspaces)
                    {
                        // The fixed string "-7" serves as URL, cache key and Id of this synthetic
                        // root; no server call is made to build it.
                        const string PersonalWorkspacesRootUrl = "-7";

                        Folder personalWorkspacesRoot;

                        if (_rootFolders.TryGetValue(PersonalWorkspacesRootUrl, out personalWorkspacesRoot) == false)
                        {

                            personalWorkspacesRoot = new Folder(null, "Personal Workspaces Collection",
                                                               PersonalWorkspacesRootUrl,
                                                               LiveLinkPropertySets.CustomizedFolderPropertySet);
                            _rootFolders[PersonalWorkspacesRootUrl] = personalWorkspacesRoot;
                            personalWorkspacesRoot.UtcOffset = _serverUtcOffset;
                            personalWorkspacesRoot.Id = PersonalWorkspacesRootUrl;


                            SetItemPropertyValue(personalWorkspacesRoot, LiveLinkProperties.TitleProperty, "Personal Workspaces Collection");
                            SetItemPropertyValue(personalWorkspacesRoot, LiveLinkProperties.IdProperty, -7);
                            SetItemPropertyValue(personalWorkspacesRoot, LiveLinkProperties.VolIdProperty, -7); //Use ID as volume ID. not use enterpriseVolumeID
                            SetItemPropertyValue(personalWorkspacesRoot, LiveLinkProperties.ItemTypeProperty, -1); // not define
                            SetItemPropertyValue(personalWorkspacesRoot, LiveLinkProperties.ItemTypeTextProperty, LLUtils.GetSubtypeText(-1));

                        }

                        rootFolders.Add(personalWorkspacesRoot);

                    }
                }
                catch (Talnelio.Common.EcmExporter.StopExportException)
                {
                    if (IsPauseFromError)
                    {
                        Log.WriteLine(
                            LogLevel.ERROR,
                            LogName,
                            "Download has failed due to a server issue. It will be retried once the export process is completed.");

                        PauseWhileError();
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (Exception exception01)
                {
                    LogERError("Failed to get Personal Workspaces folders", exception01);
                }
                //Email Volume Option
                try
                {
                    // The email volume root needs the option, a database downloader and
                    // UseDbToExportDocument, all three at once.
                    if (_customOptions.ExportEmailVolume && this._dBDownloader != null && this._customOptions.UseDbToExportDocument)
                    {
                        // The fixed string "-10" serves as URL, cache key and Id of this synthetic
                        // root, while its Id and VolId properties take EmailVolumeRootId.
                        const string emailVloumeRootUrl = "-10";
                        Folder emailVolumeRoot;
                        if (this._rootFolders.TryGetValue(emailVloumeRootUrl, out emailVolumeRoot) == false)
                        {
                            emailVolumeRoot = new Folder(null, "Email Volume",
                                emailVloumeRootUrl,
                                LiveLinkPropertySets.CustomizedFolderPropertySet);
                            this._rootFolders[emailVloumeRootUrl] = emailVolumeRoot;
                            emailVolumeRoot.UtcOffset = this._serverUtcOffset;
                            emailVolumeRoot.Id = emailVloumeRootUrl;

                            SetItemPropertyValue(emailVolumeRoot, LiveLinkProperties.TitleProperty, "Email Volume");
                            SetItemPropertyValue(emailVolumeRoot, LiveLinkProperties.IdProperty, EmailVolumeRootId);
                            SetItemPropertyValue(emailVolumeRoot, LiveLinkProperties.VolIdProperty, EmailVolumeRootId);
                            SetItemPropertyValue(emailVolumeRoot, LiveLinkProperties.ItemTypeProperty, -1); // not define
                            SetItemPropertyValue(emailVolumeRoot, LiveLinkProperties.ItemTypeTextProperty, LLUtils.GetSubtypeText(-1));
                        }
                        rootFolders.Add(emailVolumeRoot);
                    }
                }
                catch (Talnelio.Common.EcmExporter.StopExportException)
                {
                    if (IsPauseFromError)
                    {
                        Log.WriteLine(
                            LogLevel.ERROR,
                            LogName,
                            "Download has failed due to a server issue. It will be retried once the export process is completed.");

                        PauseWhileError();
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (Exception exception02)
                {
                    // A failure here is logged and only the email volume root is missing from the
                    // result.
                    LogERError("Failed to get Email Volume folders", exception02);
                }
            }
            else //this is a reExport
            {


                try {

                    // Reports from the earlier run are read from the top level of
                    // PreviousRePortLoacation. Summary reports match the same file pattern and are
                    // filtered out by name.
                    var previousReportFiles = Pri.LongPath.Directory.GetFiles(PreviousRePortLoacation, "Exporter_Report_*.html", SearchOption.TopDirectoryOnly).Where(x => !x.Contains("Exporter_Report_Summary_"));
                    // Each call replaces any earlier ItemsToReExport with a new one.
                    _itemsToReExport = new ItemsToReExport();
                    foreach (var fileName in previousReportFiles)
                    {
                        var previousReport = new HtmlAgilityPack.HtmlDocument();
                        previousReport.Load(fileName);
                        // XPath compares @evc > '0' as numbers, so only cells whose evc value is a
                        // number above 0 are selected. SelectNodes returns null when nothing
                        // matches, hence the empty fallback.
                        var missedOrMismatchedCells = previousReport.DocumentNode.SelectNodes("//td[(@evc > '0')]");
                        foreach (var missedOrMismatchedItem in missedOrMismatchedCells ?? Enumerable.Empty<HtmlAgilityPack.HtmlNode>())
                        {
                            // The row's cells give the name in column 0, the path in column 1 and
                            // the type in column 3.
                            var fields = missedOrMismatchedItem.ParentNode.SelectNodes(".//td");
                            string itemType = fields[3].InnerText;
                            string itemName = fields[0].InnerText;
                            string itemPath = fields[1].InnerText;
                            var pathItems = itemPath.Split('/');
                            if (pathItems.Length > 1)
                            {
                                // A path that starts with Enterprise keeps that prefix on its
                                // first segment. For example "Enterprise/Sales/2020/Plan.docx"
                                // becomes ["Enterprise/Sales", "2020", "Plan.docx"].
                                if (pathItems[0].Equals("Enterprise"))
                                {
                                    pathItems = itemPath.Replace("Enterprise/", "").Split('/');
                                    pathItems[0] = "Enterprise/" + pathItems[0];
                                }
                                else if (pathItems[0].Equals("Direct Roots/"))
                                {
                                    pathItems = itemPath.Replace("Direct Roots/", "").Split('/');
                                    pathItems[0] = "Direct Roots/" + pathItems[0];
                                }
                            }
                            // A folder row is queued whole, with its path as Id, and each of its
                            // ancestors is queued with ExportWhole false.
                            if (itemType.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                            {
                                //if complete folder is not sync, all child folders and files are not present... so will do a fill export of that folder....
                                _itemsToReExport.FoldersToRexport.Add(new ReExportItem()
                                {
                                    Name = itemName,
                                    Id = itemPath,
                                    Path = itemPath,
                                    ExportWhole = true
                                });
                                if (pathItems.Length > 1)
                                {
                                    // The loop stops before the last segment, which is the item
                                    // itself. For ["Enterprise/Sales", "2020", "Q1"] it adds the
                                    // path "Enterprise/Sales" named Sales and the path
                                    // "Enterprise/Sales/2020" named 2020.
                                    for (int i = 0; i < pathItems.Length - 1; i++)
                                    {
                                        var fullPath = string.Join("/", pathItems.Take(i + 1).ToArray());
                                        var Name = "";
                                        // Only the first segment carries a root prefix, which is
                                        // removed from the Name but kept in the Path.
                                        if (i == 0 && pathItems[i].Contains("Enterprise/"))
                                        {
                                            Name = pathItems[i].Replace("Enterprise/", "");
                                        }
                                        else if (i == 0 && pathItems[i].Contains("Direct Roots/"))
                                        {
                                            Name = pathItems[i].Replace("Direct Roots/", "");
                                        }
                                        else
                                        {
                                            Name = pathItems[i];
                                        }
                                        _itemsToReExport.FoldersToRexport.Add(new ReExportItem()
                                        {
                                            Name = Name,
                                            Path = fullPath,
                                            ExportWhole = false
                                        });
                                    }
                                }
                            }
                            else
                            {
                                //if file items...
                                _itemsToReExport.FilesToReExport.Add(new ReExportItem()
                                {
                                    Name = itemName,
                                    Id = itemPath,
                                    Path = itemPath,
                                    ExportWhole = true
                                });
                                // Files need no length guard, because a path with one segment
                                // makes this loop run zero times.
                                for (int i = 0; i < pathItems.Length - 1; i++)
                                {
                                    var fullPath = string.Join("/", pathItems.Take(i + 1).ToArray());
                                    var Name = "";
                                    if (i == 0 && pathItems[i].Contains("Enterprise/"))
                                    {
                                        Name = pathItems[i].Replace("Enterprise/", "");
                                    }
                                    else if (i == 0 && pathItems[i].Contains("Direct Roots/"))
                                    {
                                        Name = pathItems[i].Replace("Direct Roots/", "");
                                    }
                                    else
                                    {
                                        Name = pathItems[i];
                                    }
                                    _itemsToReExport.FoldersToRexport.Add(new ReExportItem()
                                    {
                                        Name = Name,
                                        Path = fullPath,
                                        ExportWhole = false
                                    });
                                }
                            }

                        }
                        // This call runs once per report file, inside the loop. The _rootFolders
                        // check in the called method keeps a folder from being added to
                        // rootFolders again on a later pass.
                        IfFoundAddGivenFolderToRootFolder(FoldersToExport.ToList(), rootFolders);
                    }
                            
                }
                catch (Exception ex)
                {
                                

                    // Any failure while reading reports is logged as fatal, and the roots gathered
                    // before the failure are still returned.
                    Log.WriteLine(
                       LogLevel.FATAL,
                       LogName,
                       "Failed to get root folder for re-export.",
                       ex);
                }

            }
            return rootFolders.ToArray();
        }

        /// <summary>
        /// Adds each given folder id as a root. It looks the id up on volume 0, skips it unless it
        /// is a supported container, and creates and caches a parentless Folder for it. A failure
        /// for one id is logged, and the loop goes on with the next.
        /// </summary>
        private void IfFoundAddGivenFolderToRootFolder(List<string> foldersToExport, List<Folder> rootFolders)
        {
            foreach (var givenRootFolderId in foldersToExport)
            {
                try
                {
                    LLValue containerInfo = new LLValue();
                    // Convert.ToInt32 throws for a non-numeric id, and the per-id catch logs that
                    // before moving on. The lookup always uses volume 0 and is tried a second time
                    // with the same arguments.
                    int status = this._llsessionImpers.GetObjectInfo(0, Convert.ToInt32(givenRootFolderId), containerInfo);
                    if (status != 0)
                    {
                        status = this._llsessionImpers.GetObjectInfo(0, Convert.ToInt32(givenRootFolderId), containerInfo);
                        if(status != 0)
                        {
                            // MessageBox.Show blocks the calling thread until the user closes the
                            // box; the id is then logged and skipped.
                            MessageBox.Show("Failed to load " + givenRootFolderId + ", please verify and retry");
                            Log.WriteLine(
                                    LogName,
                                    "Failed to load direct root folder '{0}': {1}",
                                    givenRootFolderId,
                                    GetErrorMessage(status));
                            continue;
                        }
                        
                    }
                    LiveLinkType subtype = (LiveLinkType)containerInfo.toInteger("SubType");
                    string displayName = FileUtil.GetValidFileSystemName(
                        LLValueUtil.GetValue(containerInfo, "Name"));
                    string url = this.GetObjectUrl(containerInfo);
                    int volumeID = containerInfo.toInteger("VolumeId");

                    // IsContainer is asked first; the switch below then lets only the listed
                    // subtypes through.
                    if (!this.IsContainer(System.Convert.ToInt32(givenRootFolderId), -1, volumeID, subtype))
                    {
                        Log.WriteLine(
                            LogName,
                            "Direct root folder '{0}' is not a container (subtype: {1})",
                            givenRootFolderId,
                            subtype);
                        continue;
                    }

                    switch (subtype)
                    {
                        case LiveLinkType.Folder:
                        case LiveLinkType.CompoundDocument:
                        case LiveLinkType.Discussion:
                        case LiveLinkType.TaskGroup:
                        case LiveLinkType.TaskList:
                        case LiveLinkType.Channel:
                        case LiveLinkType.Project:
                        case LiveLinkType.PersonalWorkspace:
                        case LiveLinkType.Binder:
                        case LiveLinkType.ContractFile:
                        case LiveLinkType.ContractFolder:
                        case LiveLinkType.ContractManagementRepository:
                            // supported container types are ok, pass through
                            break;
                        // The continue inside the switch continues the foreach, so this id is
                        // skipped.
                        default:
                            Log.WriteLine(
                                LogName,
                                "Direct root folder '{0}' is not a supported container (subtype: {1})",
                                givenRootFolderId,
                                subtype);
                            continue;
                    }

                    Folder DirectRootFolder;
                    // An id whose URL is already cached is neither rebuilt nor added to
                    // rootFolders again.
                    if (this._rootFolders.TryGetValue(url, out DirectRootFolder) == false)
                    {

                        // CreateFolder receives a null parent, which makes the result a top-level
                        // folder, and it reuses the info already fetched instead of querying the
                        // server again.
                        DirectRootFolder = this.CreateFolder(
                                volumeID,
                                System.Convert.ToInt32(givenRootFolderId),
                                null,
                                displayName,
                                url, (int)subtype, containerInfo, false);


                        DirectRootFolder.UtcOffset = this._serverUtcOffset;
                        this._rootFolders[url] = DirectRootFolder;
                        rootFolders.Add(DirectRootFolder);
                    }
                }

                catch (Exception e11)
                {
                    // Any failure for this id, including a failed number conversion, is logged
                    // with the id, and the loop moves on to the next one.
                    Log.WriteLine(
                        LogLevel.ERROR,
                        LogName,
                        "Failed creating custom direct root folder {0}",
                        givenRootFolderId,
                        e11);
                    continue;
                }
            }
        }

        #endregion Implementation of IFolderByIdResolver

        #endregion Exporter implementation
    }
}

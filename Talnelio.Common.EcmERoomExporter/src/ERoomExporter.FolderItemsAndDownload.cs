/*
 * Lists the items of exported eRoom folders, rewrites images embedded in rich-text HTML, and
 * writes file, link, database and attachment content to disk. GetFolderItems maps an exported
 * Folder to its eRoom container through _folderToContainer and builds child items through
 * CreateItem, CreateBallots and CreateAnnouncements, adding a sibling attachments folder when the
 * options call for one. While it stores description and comment HTML, SetItemPropertyValueRichText
 * points each embedded image at an EmbeddedImages folder tree and creates a Document whose
 * PhysicalPath is the image's source; DownloadItem later copies from that path. _procesedFolders
 * makes a folder's eRoom children load only once, and each attachment entry is removed after its
 * download attempt. Long loops check _psi to stop or pause.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Globalization;

using eRoom.eRoomAPI;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.ExecutionReport;

// ReSharper disable StringLiteralTypo

namespace Talnelio.Common.EcmERoomExporter
{
    public partial class ERoomExporter :
        PauseAndResume,
        IEcmXmlStoreExporter
    {
        /// <summary>
        /// Returns null for folders mapped to a facility and an empty array when no eRoom container
        /// is mapped. Embedded images folders return their in-memory children, and poll-like
        /// containers return ballots plus attachments. Every other folder returns child items,
        /// announcements and embedded image documents. A numberOfItems of -1 means no limit. Errors
        /// are logged and reported, and whatever was collected up to that point is still returned.
        /// </summary>
        public Item[] GetFolderItems(
            Folder parent,
            PropertyValuePair[] filters,
            bool useORcondtion,
            int numberOfItems)
        {
            EnsureUserContext();

            List<Item> items = new List<Item>();
            var pollItems = new List<Item>();

            // A null result, unlike an empty array, marks the folder as handled by facility logic
            // rather than by eRoom container listing.
            if (_folderToFacility.ContainsKey(parent))
            {
                return null;
            }

            object container;
            _folderToContainer.TryGetValue(parent, out container);

            if (container == null)
            {
                return new Item[0];
            }

            // The folder's item type property must already be set; it decides the embedded-images,
            // attachments-folder and poll branches below.
            string iType = parent.GetPropertyValue(ERoomProperties.ItemTypeProperty).ToString();
            // Embedded images folders exist only in memory, built by
            // GetOrCreateEmbeddedImagesForItemFolder, so their children are returned without
            // reading eRoom.
            if (iType == "Embedded Images Folder")
            {
                return parent.ChildItems.ToArray();
            }

            var childItemAttachmentsFolder = GetEroomChildFolders(container);

            // An attachments folder is synthesized only when GetEroomChildFolders returns null,
            // the option is on, and the container is a non-inbox, non-discussion, non-poll eRoom
            // container holding at least one item.
            if (childItemAttachmentsFolder == null &&
                _customOptions.ExportAttachmentsAsItems &&
                iType != "AttachmentsFolder" &&
                container is IERUItem &&
                container is IERUContainer &&
                (container as IERUItem).IsContainer &&
                (container as IERUItem).Container != null &&
                (container as IERUItem).Container.Items.Count > 0 &&
                !(container is IERUInboxPage) &&
                !(container is IERUDiscussionPage) &&
                !(container is IERUPoll) &&
                !(container is IERUPollPage)
                )
            {
                var parentFolder = parent.Parent;

                string attachmentsFolderName;

                if (parentFolder == null)
                {
                    // With no grandparent the name is simply the parent's name plus "
                    // Attachments", for example "Specs Attachments".
                    attachmentsFolderName = parent.Name + " Attachments";
                }
                else
                {
                    // If "Specs Attachments" is already taken in the grandparent, GetUnusedName is
                    // given the pattern "Specs {0} Attachments" to produce a different name.
                    attachmentsFolderName = parent.Parent.GetUnusedName(parent.Name + " Attachments", parent.Name + " {0} Attachments", true);
                }

                // The new folder's parent is the grandparent, so it sits beside the listed folder
                // even though it is returned in that folder's item list; its Href is derived from
                // the listed folder's Href and made unique.
                var attachmentsFolder = new Folder(parentFolder, GetValidName(attachmentsFolderName, parent, true), GetUniqueFolderHref(parent.Href + "/" + attachmentsFolderName), ERoomPropertySets.FolderPropertySet);
                attachmentsFolder.Exported = true;

                SetItemPropertyValue(attachmentsFolder, ERoomProperties.ItemTypeProperty, "AttachmentsFolder");

                items.Add(attachmentsFolder);

                // Mapping the new folder to the same container means that, when it is listed
                // later, the AttachmentsFolder branch reads the container's Items directly.
                _folderToContainer[attachmentsFolder] = container;
            }

            try
            {
                // read polls items (aka ballots) for poll container
                if (_customOptions != null && _customOptions.ExportPoll)
                {
                    // Poll pages, polls, topics and items of unknown room type are all treated as
                    // poll containers, but not the synthesized attachments folder built from them.
                    if (container is IERUPoll || container is IERUPollPage ||
                        (container is IERUItem && ((((IERUItem)container).Type == ERUItemType.eitTopic) || (((IERUItem)container).Type == ERUItemType.eitRoomUnknown))))
                    {
                        if (iType != "AttachmentsFolder")
                        {
                            Log.WriteLine(LogLevel.Debug, this, "Retrieving items of poll '{0}'", parent.Name);

                            Item[] ee = null;
                            // Only poll pages pass the caller's item limit; the other poll-like
                            // containers ask for every ballot with -1.
                            if (container is IERUPollPage)
                            {
                                ee = CreateBallots(container as IERUPoll, parent, numberOfItems);
                            }
                            else
                            {
                                ee = CreateBallots(container as IERUPoll, parent, -1);
                            }

                            List<Item> allItems = new List<Item>();

                            allItems.AddRange(ee);

                            if (_customOptions.ExportAttachmentsAsItems)
                            {
                                List<Item> attachmentsItems;
                                GetItemAttachments(parent, (IERUItem)container, out attachmentsItems);

                                if (attachmentsItems.Count > 0)
                                {
                                    allItems.AddRange(attachmentsItems);
                                }
                            }

                            // Poll folders return here, so the regular child listing, the
                            // announcements and the description HTML below are skipped for them.
                            return allItems.ToArray();
                        }
                    }
                }

                Log.WriteLine(LogLevel.Debug, this, "Retrieving items of folder '{0}'", parent.Name);

                System.Collections.IEnumerable children = null;

                // Children are read only on the first call for a given Href; later calls leave
                // children null, so the loop below creates no duplicate items.
                if (!_procesedFolders.Contains(parent.Href))
                {
                    if (iType != "AttachmentsFolder")
                    {
                        // Ordinary folders list their children through GetEroomChildItems, and
                        // attachments folders take the container's own Items.
                        children = GetEroomChildItems(container, parent);
                    }
                    else
                    {
                        if (container is IERUItem && container is IERUContainer && (container as IERUItem).IsContainer && (container as IERUItem).Container != null && (container as IERUItem).Container.Items.Count > 0)
                        {
                            children = (container as IERUItem).Container.Items;
                        }
                    }

                    _procesedFolders.Add(parent.Href);
                }


                // Announcements are added only for room containers. A failure here is logged and
                // reported but does not stop the child listing.
                if (_customOptions != null && _customOptions.ExportAnnouncements && (container is IERURoom))
                {
                    try
                    {
                        var announcements = CreateAnnouncements(container, parent, numberOfItems);
                        items.AddRange(announcements);
                    }
                    catch (Exception ex)
                    {
                        int errorCode = -1;
                        if (ex is ExternalException)
                        {
                            errorCode = ((ExternalException)ex).ErrorCode;
                        }
                        Log.WriteLine(LogLevel.Error, this, "Failed reading announcements in eRoom '{0}': {1}", errorCode != -1 ? " (Error Code: " + errorCode + ")" : "", ((IERURoom)container).DisplayName, ex);
                        this.ExecutionReport.AddEntry(
                            ExecutionReportEntryType.Error,
                            "Failed reading announcements in eRoom '{0}'. See logs for details.",
                            ((IERURoom)container).DisplayName
                        );
                    }
                }

                // The description HTML is stored on the folder item itself; embedded images found
                // in it are collected in pollItems and appended to the result at the end.
                if (string.Compare(iType, "AttachmentsFolder") != 0)
                {
                    IERUItem iContainer = (container as IERUItem);

                    string html = this.GetDescriptionHtml(iContainer);

                    SetItemPropertyValueRichText(iContainer, parent, ERoomProperties.DescriptionHtmlProperty, html, pollItems);

                    try
                    {
                        // Any failure while building topic comments HTML is swallowed, leaving the
                        // comments property unset.
                        if ((iContainer is IERUTopic)  && _customOptions.ExportCommentsAsHtml)
                        {
                            SetItemPropertyValueRichText(iContainer, parent, ERoomProperties.CommentsHtmlProperty,
                                eRoomCommentsUtils.GetTopicCommentsHtml(container as IERUTopic), pollItems);
                        }
                    }
                    catch (Exception) { }
                }

                if (children != null)
                {
                    bool first = true;

                    // Each child is cast to IERUItem by the foreach. A stop signal ends the loop
                    // and a pause signal blocks in WaitOne until resumed.
                    foreach (IERUItem child in children)
                    {
                        if (_psi.StopSignaled) break;

                        if (_psi.PausedSignaled)
                        {
                            this.WaitOne();
                        }

                        // The limit counts everything already in items, including an attachments
                        // folder and announcements, and is checked only before each child. If
                        // items holds 9 of a limit of 10 and CreateItem returns 3 items, the
                        // result holds 12.
                        if (numberOfItems != -1 && items.Count >= numberOfItems)
                        {
                            break;
                        }

                        try
                        {
                            // first is true only until a CreateItem call returns, so if the first
                            // child throws, the next child is still passed true.
                            var newItems = CreateItem(child, parent, first);
                            first = false;
                            if (newItems != null)
                            {
                                foreach (Item newItem in newItems)
                                {
                                    items.Add(newItem);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failing child is logged with its eRoom error code when it is an
                            // ExternalException, and listing continues with the next child.
                            int errorCode = -1;
                            if (ex is ExternalException)
                            {
                                errorCode = ((ExternalException)ex).ErrorCode;
                            }
                            Log.WriteLine(LogLevel.Error, this, "Failed reading item '{1}' in folder '{2}'{0}", errorCode != -1 ? " (Error Code: " + errorCode + ")" : "", child.Name, parent.Name, ex);
                            this.ExecutionReport.AddEntry(
                                ExecutionReportEntryType.Error,
                                "Failed reading item {0} in folder {1}. See logs for details.",
                                child.Name,
                                parent.Name
                            );
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch covers the poll, listing and description steps, so items gathered
                // before the failure are still returned.
                int errorCode = -1;
                if (ex is ExternalException)
                {
                    errorCode = ((ExternalException)ex).ErrorCode;
                }
                Log.WriteLine(LogLevel.Error, this, "Failed reading items of folder {0}: {1}", errorCode != -1 ? " (Error Code: " + errorCode + ")" : "", parent.Name, ex);
                this.ExecutionReport.AddEntry(
                    ExecutionReportEntryType.Error,
                    "Failed reading items of folder: {0}. See logs for details.",
                    parent.Name
                );
            }

            // Embedded image documents, and the EmbeddedImages root folder if it was created
            // during this call, go after the child items.
            if (pollItems.Count > 0)
            {
                items.AddRange(pollItems);
            }

            return items.ToArray();
        }

        /// <summary>
        /// Scans html with EmbeddedImagesRegex, whose groups 1, 2 and 3 are the img attributes
        /// before src, the src value and the attributes after it. Each img tag is rewritten to a
        /// macro-resolved EmbeddedImages URL, a Document is created for each distinct image, and
        /// the rewritten HTML is stored in property on item. Nothing is stored when html is empty,
        /// or when item has no Id property and is not an announcement.
        /// </summary>
        private void SetItemPropertyValueRichText(IERUItem eItem, Item item, Property property, string html, List<Item> items)
        {
            if (string.IsNullOrEmpty(html)) return;

            string richText = html;
            string itemId = string.Empty;

            if (!item.PropertySet.Contains(ERoomProperties.IdProperty))
            {
                // Announcements have no Id of their own, so their images are grouped under the
                // parent's Id.
                if (item.PropertySet == ERoomPropertySets.AnnouncementPropertySet)
                {
                    object id = item.Parent.GetPropertyValue(ERoomProperties.IdProperty);

                    if (id != null)
                    {
                        itemId = id.ToString();
                    }
                }
                else
                {
                    return;
                }
            }
            else
            {
                object id = item.GetPropertyValue(ERoomProperties.IdProperty);

                if (id != null)
                {
                    itemId = id.ToString();
                }
            }

            // A trailing slash is added so the id can be used as a path segment, for example "42"
            // becomes "42/"; an empty id stays empty.
            if (!string.IsNullOrEmpty(itemId))
            {
                itemId += "/";
            }

            int start = 0;
            // done remembers sources already turned into documents, so a repeated image yields one
            // Document.
            Dictionary<string, bool> done = new Dictionary<string, bool>();

            string roomName = eItem.Room.URLName;

            Match match;
            // Matching resumes one character past the previous match's start, inside the tag just
            // rewritten, so each pass moves on to later tags.
            while (start <= richText.Length
                && (match = EmbeddedImagesRegex.Match(richText, start)) != null
                && match.Success)
            {
                string imagePath = match.Groups[2].Value;
                start = match.Index + 1;

                if (!done.ContainsKey(imagePath))
                {
                    // The images folders are fetched or created only when at least one embedded
                    // image is found.
                    Folder imagesFolder = GetOrCreateEmbeddedImagesForItemFolder(eItem.Room.URL, item, itemId, items);

                    string imageName = Path.GetFileName(imagePath);
                    Log.WriteLine(LogLevel.Verbose, this, "Found embedded image with source '{0}'", imagePath);

                    if (!File.Exists(imagePath))
                    {
                        string imageRelativeUrlPath = itemId;
                        // A source that is not an existing local file gets "~Graphics/" inserted
                        // after the room name. With room "proj" and id "42/", "proj/42/pic.gif"
                        // becomes "proj/~Graphics/42/pic.gif".
                        imagePath = imagePath.Replace(roomName + "/" + imageRelativeUrlPath, roomName + "/~Graphics/" + imageRelativeUrlPath);
                        Uri uri = new Uri(imagePath, UriKind.RelativeOrAbsolute);
                        if (!uri.IsAbsoluteUri)
                        {
                            uri = new Uri(new Uri("http://" + _eroomManager.ServerName), uri);
                        }

                        // File URIs keep their URI string form. Otherwise a path under one of the
                        // graphics relative URLs is mapped into _graphicsFolder, and if several
                        // prefixes match, the last one wins.
                        if (uri.IsFile)
                        {
                            imagePath = uri.ToString();
                            imageName = Path.GetFileName(uri.LocalPath);
                        }
                        else if (!string.IsNullOrEmpty(_graphicsFolder))
                        {
                            // try to decide whether the graphics part of the path is the cDriveRoot parameter
                            foreach (string graphicsRelativeUrl in _graphicsRelativeUrls)
                            {
                                if (uri.LocalPath.StartsWith(graphicsRelativeUrl.TrimEnd('/') + "/"))
                                {
                                    imageName = Path.GetFileName(imagePath = uri.LocalPath.Replace(graphicsRelativeUrl, _graphicsFolder));
                                }
                            }
                        }
                    }

                    Log.WriteLine(LogLevel.Verbose, this, "Updated embedded image to absolute path '{0}' and filename '{1}'", imagePath, imageName);
                    // The file name is passed through GetValidName for the images folder before it
                    // is used in both the new URL and the Document.
                    imageName = GetValidName(imageName, imagesFolder, false);

                    string imageSourceUrl = MacrosResolver.ResolveMacros(
                        "{#SITE:URL}/EmbeddedImages/{#ECMITEM:ID}/" + imageName,
                        item);

                    // Replace rewrites every occurrence of this exact tag text at once, so
                    // identical tags later in the HTML are already handled when the scan reaches
                    // them.
                    richText = richText.Replace(
                        match.Value,
                        "<img " + match.Groups[1].Value + " src=\"" + imageSourceUrl + "\"" + match.Groups[3].Value + ">");

                    // The Document's physical path is the resolved source, a local path or a URL,
                    // which DownloadItem reads in its EmbeddedImage branch.
                    Document image = new Document(imagesFolder, imageName, imageName,
                        ERoomPropertySets.FilePropertySet,
                        imagePath, "", "", false, false);

                    // File size is recorded only when the source is a local file that exists;
                    // remote images get no size here.
                    if (File.Exists(imagePath))
                    {
                        this.SetItemPropertyValue(image, ERoomProperties.FileSizeProperty,
                            new FileInfo(imagePath).Length);
                    }
                    this.SetItemPropertyValue(image, ERoomProperties.TitleProperty, imageName);
                    this.SetItemPropertyValue(image, ERoomProperties.ItemTypeProperty, "EmbeddedImage");

                    // With a null items list the image Document is still created under the images
                    // folder but is not returned to the caller.
                    if (items != null)
                    {
                        items.Add(image);
                    }

                    // Both the resolved path and the new URL are marked as done; the check above
                    // looks up the raw src value from the HTML.
                    done[imagePath]
                        = done[imageSourceUrl]
                        = true;
                }
            }

            // The property is set even when no image matched, in which case it holds the original
            // HTML.
            this.SetItemPropertyValue(item, property, richText);
        }

        /// <summary>
        /// Returns the per-item subfolder of the shared EmbeddedImages folder, named after itemId
        /// without its trailing slash. An existing subfolder is found by Href and reused, and a new
        /// one is not added to items here.
        /// </summary>
        private Folder GetOrCreateEmbeddedImagesForItemFolder(string roomUrl, Item item, string itemId, List<Item> items)
        {
            Folder parentFolder = GetOrCreateEmbeddedImagesFolder(roomUrl, item, items);

            string subFolderName = itemId.TrimEnd('/');

            // For itemId "42/" the subfolder is named "42" and its Href is the root folder's Href
            // plus "/#42".
            Folder itemFolder = parentFolder.GetSubfolderByHref(parentFolder.Href + "/#" + subFolderName);
            if (itemFolder != null)
            {
                return itemFolder;
            }

            // The subfolder is a DelayedFolder marked for export of itself, its items and its
            // subfolders, like the root images folder.
            itemFolder = new DelayedFolder(parentFolder, subFolderName, parentFolder.Href + "/#" + subFolderName, ERoomPropertySets.FolderPropertySet);
            this.SetItemPropertyValue(itemFolder, ERoomProperties.TitleProperty, subFolderName);
            this.SetItemPropertyValue(itemFolder, ERoomProperties.ItemTypeProperty, "Embedded Images Folder");

            itemFolder.Exported = true;
            itemFolder.Recursive = true;
            itemFolder.ExportItems = true;

            return itemFolder;
        }

        /// <summary>
        /// Returns the EmbeddedImages folder, creating it under the nearest ancestor of item whose
        /// type is "Room"; if no ancestor has that type, the parent is null. Once created, the same
        /// folder is returned on every later call, whatever roomUrl or item is passed.
        /// </summary>
        private Folder GetOrCreateEmbeddedImagesFolder(string roomUrl, Item item, List<Item> items)
        {
            Folder parentFolder = item.Parent;

            while (parentFolder != null)
            {
                if (parentFolder.GetPropertyValue(ERoomProperties.ItemTypeProperty).ToString() == "Room")
                {
                    break;
                }

                parentFolder = parentFolder.Parent;
            }

            if (_embeddedImagesFolder != null)
            {
                return _embeddedImagesFolder;
            }

            // The folder is titled "EmbeddedImages", while its name goes through GetValidName
            // against the room folder, and its Href is made unique from the room URL plus
            // "/#EmbeddedImages".
            string imagesFolderName = "EmbeddedImages";

            _embeddedImagesFolder = new DelayedFolder(parentFolder,
                GetValidName(imagesFolderName, parentFolder, true),
                GetUniqueFolderHref(roomUrl + "/#EmbeddedImages"),
                ERoomPropertySets.FolderPropertySet);
            _embeddedImagesFolder.Exported = true;
            _embeddedImagesFolder.Recursive = true;
            _embeddedImagesFolder.ExportItems = true;

            this.SetItemPropertyValue(_embeddedImagesFolder, ERoomProperties.TitleProperty, "EmbeddedImages");
            this.SetItemPropertyValue(_embeddedImagesFolder, ERoomProperties.ItemTypeProperty, "Embedded Images Folder");

            // The root folder is added to items only when it is created, so only the call that
            // creates it returns it.
            if (items != null)
            {
                items.Add(_embeddedImagesFolder);
            }

            return _embeddedImagesFolder;
        }

        /// <summary>
        /// Gathers the fixed property sets plus those built for databases, polls, project plans and
        /// facilities. A failure adding any of the first three dictionaries is logged, reported as
        /// Info and rethrown, so the caller gets no partial list.
        /// </summary>
        public PropertySet[] GetPropertiesSets()
        {
            List<PropertySet> propertySets = new List<PropertySet>();
            propertySets.AddRange(AllPropertySets);

            try
            {
                propertySets.AddRange(_dbPropertySets.Values);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, this, "Failed adding DBs property sets", ex);
                this.ExecutionReport.AddEntry(
                    ExecutionReportEntryType.Info,
                    "Failed adding DBs property sets. See logs for details."
                );
                throw;
            }

            try
            {
                propertySets.AddRange(_pollsPropertySets.Values);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, this, "Failed adding Polls property sets", ex);
                this.ExecutionReport.AddEntry(
                    ExecutionReportEntryType.Info,
                    "Failed adding Polls property sets. See logs for details."
                );
                throw;
            }

            try
            {
                propertySets.AddRange(_projectPlanPropertySets.Values);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, this, "Failed adding Project Plan property sets", ex);
                this.ExecutionReport.AddEntry(
                    ExecutionReportEntryType.Info,
                    "Failed adding Project Plan property sets. See logs for details."
                );
                throw;
            }

            // Facility sets are kept per facility and per item type, and every set from every
            // facility is added; the pause check sits inside this loop.
            foreach (Dictionary<ItemType, PropertySet> propertySetByItemType in _facilityPropertySets.Values)
            {
                foreach (KeyValuePair<ItemType, PropertySet> entry in propertySetByItemType)
                {
                    if (_psi.PausedSignaled)
                    {
                        this.WaitOne();
                    }

                    propertySets.Add(entry.Value);
                }
            }

            return propertySets.ToArray();
        }

        /// <summary>
        /// The only views exported are database views.
        /// </summary>
        public EcmView[] GetViews()
        {
            return GetDBViews();
        }

        public EcmView[] GetDBViews()
        {
            // Copies the dictionary values into a new array on each call.
            List<EcmView> list = new List<EcmView>(_dbViews.Values.Count);
            list.AddRange(_dbViews.Values);
            return list.ToArray();
        }

        /// <summary>
        /// Downloading by id alone is not supported; only the Folder and Item overload below works.
        /// </summary>
        public bool DownloadItem(string uniqueId, string destinationPath, string filename)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Attachments are downloaded only through DownloadAttachments.
        /// </summary>
        public bool DownloadAttachment(string itemId, string attachmentId, string destinationPath, string filename)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Writes one item to destinationPath combined with filename, both trimmed. Embedded images
        /// are copied from their recorded source, eRoom files are fetched with Get, links become
        /// ASPX or HTML pages depending on ExportLinkAsAspxOrHtmlFile, and databases are exported.
        /// Any other item type writes nothing and still returns true. Exceptions are logged,
        /// reported and turned into false.
        /// </summary>
        public bool DownloadItem(Folder parent, Item item, string destinationPath, string filename, out string errorMessage)
        {
            errorMessage = string.Empty;
            EnsureUserContext();

            try
            {
                string fullPath = Path.Combine(destinationPath.Trim(), filename.Trim());
                object itemTypeObj = item.GetPropertyValue(ERoomProperties.ItemTypeProperty);

                if (itemTypeObj != null && itemTypeObj.ToString() == "EmbeddedImage" && item is Document)
                {
                    string path = ((Document)item).PhysicalPath;

                    // The constructor needs an absolute URI, so a relative PhysicalPath throws
                    // here and the method returns false.
                    Uri uri = new Uri(path);
                    if (uri.IsFile)
                    {
                        Log.WriteLine(LogLevel.Error, this, "EmbeddedImage path was provided from HTML as local file: {0}", path);
                        try
                        {
                            // File.Copy does not overwrite, so an existing target file fails the
                            // download through the outer catch.
                            System.IO.File.Copy(path, fullPath);
                        }
                        catch (ArgumentException ex)
                        {
                            // A file URI string such as one stored by SetItemPropertyValueRichText
                            // is rejected by File.Copy with an ArgumentException, so the copy is
                            // retried with the URI's plain local path.
                            Log.WriteLine(LogLevel.Error, this, "Unable to download EmbeddedImage from url: {0}\r\nTrying with {1}", path, uri.LocalPath, ex);
                            System.IO.File.Copy(uri.LocalPath, fullPath);
                        }
                    }
                    else
                    {
                        Log.WriteLine(LogLevel.Error, this, "EmbeddedImage path was provided from HTML as NON-local file: {0}", path);
                        if (!string.IsNullOrEmpty(_graphicsFolder))
                        {
                            // try to decide whether the graphics part of the path is the cDriveRoot parameter
                            foreach (string graphicsRelativeUrl in _graphicsRelativeUrls)
                            {
                                if (_psi.PausedSignaled)
                                {
                                    this.WaitOne();
                                }

                                // Each graphics prefix is tried in turn. The first candidate that
                                // exists and copies returns true, and a copy failure is logged and
                                // the next prefix is tried.
                                if (uri.LocalPath.StartsWith(graphicsRelativeUrl.TrimEnd('/') + "/"))
                                {
                                    string localPathCandidate = uri.LocalPath.Replace(graphicsRelativeUrl, _graphicsFolder);

                                    if (File.Exists(localPathCandidate))
                                    {
                                        try
                                        {
                                            File.Copy(localPathCandidate, fullPath);
                                            return true;
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.WriteLine(LogLevel.Error, this, "Failed to copy EmbeddedImage from fixed path: {0}", localPathCandidate, ex);
                                        }
                                    }
                                }
                            }

                        }

                        // Remote images that cannot be mapped to a local graphics file are not
                        // fetched over the network; the method returns false without a report
                        // entry.
                        Log.WriteLine(LogLevel.Error, this, "Unable to download EmbeddedImage: Failed fixing NON-local path: {0}", path);
                        return false;
                    }

                    return true;
                }

                // An item with no eRoom object in _itemToERoomItem throws KeyNotFoundException,
                // which the catch below turns into false.
                object realItem = _itemToERoomItem[item];

                if (realItem is IERUFile)
                {
                    ((IERUFile)realItem).Get(fullPath);
                }
                else if (string.Compare(_customOptions.ExportLinkAsAspxOrHtmlFile, "ASPX") == 0 && realItem is IERULink)
                {
                    // The link's target URL is read from the item's own property, not from the
                    // eRoom object.
                    string url = item.GetPropertyValue(ERoomProperties.TargetUrlProperty) as string;

                    using (FileStream fileStream = File.Create(fullPath))
                    {
                        using (StreamWriter sw = new StreamWriter(fileStream))
                        {
                            // Writes an ASPX page that declares the link content type, holds the
                            // target URL and uses a redirector control to send visitors to it.
                            sw.WriteLine("<%@ Assembly Name='Microsoft.SharePoint, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c' %>");
                            sw.WriteLine("<%@ Register TagPrefix='SharePoint' Namespace='Microsoft.SharePoint.WebControls' Assembly='Microsoft.SharePoint' %>");
                            sw.WriteLine("<%@ Import Namespace='System.IO' %>");
                            sw.WriteLine("<%@ Import Namespace='Microsoft.SharePoint' %>");
                            sw.WriteLine("<%@ Import Namespace='Microsoft.SharePoint.Utilities' %>");
                            sw.WriteLine("<%@ Import Namespace='Microsoft.SharePoint.WebControls' %>");
                            sw.WriteLine("<html xmlns:mso=\"urn:schemas-microsoft-com:office:office\" xmlns:msdt=\"uuid:C2F41010-65B3-11d1-A29F-00AA00C14882\">");
                            sw.WriteLine("<Head> <META Name='progid' Content='SharePoint.Link'>");
                            sw.WriteLine("<!--[if gte mso 9]><xml><mso:CustomDocumentProperties>");
                            sw.WriteLine("<mso:ContentType msdt:dt=\"string\">Link to a Document</mso:ContentType>");
                            // SecurityElement.Escape turns &, <, >, quotes and apostrophes in the
                            // URL into XML entities so they cannot break the markup.
                            sw.WriteLine("<mso:URL msdt:dt=\"string\">{0}</mso:URL>", SecurityElement.Escape(url));
                            sw.WriteLine("</mso:CustomDocumentProperties></xml><![endif]-->");
                            sw.WriteLine("</head><body>");
                            sw.WriteLine("<form id='Form1' runat='server'>");
                            sw.WriteLine("<SharePoint:UrlRedirector id='Redirector1' runat='server' />");
                            sw.WriteLine("</form>");
                            sw.WriteLine("</body>");
                            sw.WriteLine("</html>");
                            sw.Flush();
                            sw.Close();
                        }
                        fileStream.Close();
                    }

                    // The file size property is added only after the page is written, using the
                    // actual length on disk.
                    item.PropertySet.AddProperty(ERoomProperties.FileSizeProperty);
                    var fileInfo = new FileInfo(fullPath);
                    item.AddPropertyValue(ERoomProperties.FileSizeProperty, fileInfo.Length);
                }
                else if (string.Compare(_customOptions.ExportLinkAsAspxOrHtmlFile, "HTML") == 0 && realItem is IERULink)
                {
                    string url = item.GetPropertyValue(ERoomProperties.TargetUrlProperty) as string;

                    using (FileStream fileStream = File.Create(fullPath))
                    {
                        using (StreamWriter sw = new StreamWriter(fileStream))
                        {
                            // The HTML variant is a plain page with one anchor whose text and href
                            // are both the escaped URL.
                            sw.WriteLine("<html><title></title><head><head><body>");
                            sw.WriteLine("<a href='{0}'> {0}</a>", SecurityElement.Escape(url));
                            sw.WriteLine("</body>");
                            sw.WriteLine("</html>");
                            sw.Flush();
                            sw.Close();
                        }
                        fileStream.Close();
                    }

                    item.PropertySet.AddProperty(ERoomProperties.FileSizeProperty);
                    var fileInfo = new FileInfo(fullPath);
                    item.AddPropertyValue(ERoomProperties.FileSizeProperty, fileInfo.Length);
                }
                else if (realItem is IERUDatabase)
                {
                    ((IERUDatabase)realItem).Export(fullPath, ERUExportFlag.exfDefault);
                }
            }
            catch (Exception ex)
            {
                int errorCode = -1;
                if (ex is ExternalException)
                {
                    errorCode = ((ExternalException)ex).ErrorCode;
                }
                Log.WriteLine(LogLevel.Error, this, "Failed downloading file '{1}' to '{2}'{0}", errorCode != -1 ? " (Error Code: " + errorCode + ")" : "", item.Name, filename, ex);
                this.ExecutionReport.AddEntry(
                    ExecutionReportEntryType.Error,
                    "Failed downloading file {0} to {1}. See logs for details.",
                    item.Name,
                    filename
                );
                return false;
            }

            return true;
        }

        /// <summary>
        /// Downloads each attachment of item into the nearest ancestor directory named FileStore,
        /// under a new GUID name, and points the attachment's PhysicalPath at "FileStore" plus that
        /// name. It always returns true; individual failures are only logged and reported.
        /// </summary>
        public bool DownloadAttachments(Item item, string destinationBasePath, string destinationFolder, bool useRealNames)
        {
            if (item.Attachments == null || item.Attachments.Count == 0)
            {
                return true;
            }

            // An empty attachment map means no attachment is waiting to be downloaded.
            if (_itemAttachmentIdToEruAttachmentItem.Count == 0)
            {
                return true;
            }

            EnsureUserContext();

            foreach (Attachment attachment in item.Attachments)
            {
                // Attachments with no recorded eRoom object are logged and skipped, and no report
                // entry is made.
                if (!_itemAttachmentIdToEruAttachmentItem.ContainsKey(attachment.Id))
                {
                    if (_psi.PausedSignaled)
                    {
                        this.WaitOne();
                    }

                    string warningMessage = string.Format("Failed finding attachment {0} for {1}", attachment.Id, item.Name);
                    Log.WriteLine(LogLevel.Error, this, warningMessage);
                    continue;
                }

                var eattachment = _itemAttachmentIdToEruAttachmentItem[attachment.Id] as IERUFile;
                string filename = null;

                try
                {
                    // A GUID name avoids collisions between attachments that share a file name.
                    filename = Guid.NewGuid().ToString();

                    DirectoryInfo dir = new DirectoryInfo(Path.Combine(destinationBasePath.Trim(), destinationFolder.Trim()));

                    // The walk climbs from base path plus folder until it reaches a directory
                    // named FileStore. If none is found, dir becomes null and the failure is
                    // handled by the catch below.
                    while (dir != null && dir.Name != "FileStore")
                    {
                        dir = dir.Parent;
                    }

                    eattachment.Get(Path.Combine(dir.FullName, filename));
                    attachment.PhysicalPath = Path.Combine("FileStore", filename);
                }
                catch (Exception ex)
                {
                    int errorCode = -1;
                    if (ex is ExternalException)
                    {
                        errorCode = ((ExternalException)ex).ErrorCode;
                    }
                    string errorMessage = string.Format("Failed downloading attachment '{0}' for item '{1}' to:\r\nBasePath: '{2}'\r\nFolder: '{3}'\r\nFilename : '{4}'{5}",
                        attachment.Id,
                        item.Name,
                        destinationBasePath,
                        destinationFolder,
                        filename,
                        errorCode != -1 ? "\r\n(Error Code: " + errorCode + ")" : ""
                        );
                    Log.WriteLine(LogLevel.Error, this, errorMessage, ex);

                    this.ExecutionReport.AddEntry(
                        ExecutionReportEntryType.Error,
                        errorMessage + ". See logs for details."
                    );

                    continue;
                }
                finally
                {
                    // Runs even after continue, so each attachment's eRoom object goes to NAR and
                    // its map entry is removed whether or not the download succeeded; a second
                    // call does not retry it.
                    NAR(eattachment);
                    _itemAttachmentIdToEruAttachmentItem.Remove(attachment.Id);
                }
            }


            return true;
        }

        /// <summary>
        /// False means the exporter cannot apply filters itself.
        /// </summary>
        public bool SupportsFiltering
        {
            get { return false; }
        }

        /// <summary>
        /// True means the exporter still supplies filter fields, described by GetFilterFields.
        /// </summary>
        public bool SupplyFilters
        {
            get { return true; }
        }

        /// <summary>
        /// Builds the filter field set offered to callers. The two item type lists differ only in
        /// naming links "LinkFile" when ExportAsAspxOrHtml is set and "Link" otherwise.
        /// </summary>
        public PropertySet GetFilterFields()
        {
            PropertySet filters = new PropertySet("filter", "Filter", false);
            Property itemType;
            if (_customOptions.ExportAsAspxOrHtml)
                itemType = new Property("itemType", "eRoom Item Type", PropertyType.Choice, new string[] { "File", "LinkFile", "Mail", "Task", "Vote", "DB Entry",
                            "Note", "Topic", "Calendar Event", "Announcement"   });
            else
                itemType = new Property("itemType", "eRoom Item Type", PropertyType.Choice, new string[] { "File", "Link", "Mail", "Task", "Vote", "DB Entry",
                            "Note", "Topic", "Calendar Event", "Announcement"   });
            filters.AddProperty(itemType);
            filters.AddProperty(ERoomProperties.TitleProperty);
            filters.AddProperty(ERoomProperties.ModifiedProperty);
            filters.AddProperty(ERoomProperties.CreatedProperty);
            filters.AddProperty(ERoomProperties.CreatedByProperty);
            filters.AddProperty(ERoomProperties.ModifiedByProperty);
            filters.AddProperty(ERoomProperties.IdProperty);
            return filters;
        }

        /// <summary>
        /// No item has filter XML of its own here, so an empty string is returned.
        /// </summary>
        public string GetFilterXmlForItem(Item item)
        {
            return string.Empty;
        }

        /// <summary>
        /// Creates the Cache lazily with double-checked locking; the second null check under
        /// _lockCache stops two threads that both saw null from each creating a Cache.
        /// </summary>
        private Cache Cache
        {
            get
            {
                if (_cache == null)
                {
                    lock (_lockCache)
                    {
                        if (_cache == null)
                        {
                            _cache = new Cache();
                        }
                    }
                }

                return _cache;
            }
        }
    }
}

/*
 * Builds the exported folder tree from the eRoom API: facilities become root folders, rooms become
 * their subfolders, and eRoom items become deeper subfolders. GetRootFolders must run first,
 * because it fills _folderToFacility, which GetSubFolders and GetItemCount check to recognise
 * facility folders. GetSubFolders in turn fills _folderToContainer, so each level must be listed
 * before the level below it can be listed or counted. GetRootFolders also sets up the property
 * sets from _customOptions and from each facility's custom field definitions. A failure on one
 * entry is logged and reported, and the walk goes on with the next entry.
 */
namespace Talnelio.Common.EcmERoomExporter
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using eRoom.eRoomAPI;
    using Talnelio.Common;
    using EcmExporter;
    using Talnelio.Common.ExecutionReport;

    /// <summary>
    /// Exporter for the eRoom API
    /// </summary>
    public partial class ERoomExporter : PauseAndResume, IEcmXmlStoreExporter
    {
        /// <summary>
        /// Gets the root folders
        /// </summary>
        /// <returns>Array of root folders</returns>
        public Folder[] GetRootFolders()
        {
            EnsureUserContext(); // This fixes problem of interactive logon of a user if the schema is using cookies authentication.
            
            // Clears the closed flag before any eRoom reads start in this call.
            _isClosed = false;

            // The comment properties are set on every property set before any folder is created,
            // so the folders built below use the chosen layout. With no custom options the sets
            // are left unchanged.
            if (_customOptions != null)
            {
                foreach (var propertySet in AllPropertySets)
                {
                    // Pause process
                    if (_psi.PausedSignaled)
                        WaitOne();

                    if (_customOptions.ExportCommentsAsText)
                        propertySet.AddProperty(ERoomProperties.CommentsProperty);
                    else
                        propertySet.RemoveProperty(ERoomProperties.CommentsProperty);

                    if (_customOptions.ExportCommentsAsHtml)
                        propertySet.AddProperty(ERoomProperties.CommentsHtmlProperty);
                    else
                        propertySet.RemoveProperty(ERoomProperties.CommentsHtmlProperty);

                    // Exporting version comments as metadata needs the plain comments property, so
                    // it is added back after the branches above removed it. For example, text
                    // false, HTML false and version-comments true ends with CommentsProperty
                    // present and CommentsHtmlProperty absent.
                    if (_customOptions.ExportVersionsCommentsAsMetadata && 
                        !_customOptions.ExportCommentsAsText && !_customOptions.ExportCommentsAsHtml)
                        propertySet.AddProperty(ERoomProperties.CommentsProperty);
                }
            }

            List<Folder> folders = new List<Folder>();

            try
            {
                // Each facility is read in its own try block, so a failing facility is logged and
                // skipped while the rest still become root folders.
                foreach (IERUFacility facility in _facilities)
                {
                    // Declared outside the try so the catch can name the facility. It stays null
                    // if reading DisplayName fails, and the catch then falls back to
                    // facility.ToString().
                    string name = null;
                    try
                    {
                        // Pause process
                        if (_psi.PausedSignaled)
                            WaitOne();

                        // The trimmed display name is made valid for the file system and is the
                        // basis for both the folder name and its href.
                        name = FileUtil.GetValidFileSystemName(facility.DisplayName.Trim());
                        Log.WriteLine(LogLevel.FULL_LOGGING, this, @"Reading Facility: {0}", name);

                        // Root folders have no parent, so null is passed both as the parent and as
                        // the naming scope of GetValidName.
                        var folder = new Folder(null, GetValidName(name, null, true), GetUniqueFolderHref(name), ERoomPropertySets.FacilityPropertySet);

                        SetItemPropertyValue(folder, ERoomProperties.IdProperty, facility.ID);

                        folders.Add(folder);
                        // This mapping is how later calls recognise a facility folder.
                        // GetSubFolders and GetItemCount check it before they check
                        // _folderToContainer.
                        _folderToFacility[folder] = facility;
                    }
                    catch (Exception exception)
                    {
                        // -1 means no error code. Only an ExternalException supplies one, and the
                        // log text includes the code only when one was found.
                        var errorCode = -1;
                        if (exception is ExternalException)
                            errorCode = ((ExternalException)exception).ErrorCode;

                        Log.WriteLine(LogLevel.ERRORS, this, @"Failed reading Facility{0}: {1}",
                            (errorCode != -1 ? " (ErrorCode: " + errorCode + ")" : ""),
                            name ?? facility.ToString(), exception);

                        // The execution report gets an error entry naming the facility, while the
                        // log line above carries the exception itself.
                        ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Failed reading Facility: {0}. See logs for details.", name ?? facility.ToString());
                    }
                }

                // Gather all the custom properties of facilities and make their own propertyset
                var facilityCustomProps = new Dictionary<string, List<IERUCustomFieldDef>>();
                // Walks every entry in _folderToFacility, not just the folders made in this call.
                // It collects each facility's custom field definitions, keyed by the facility's
                // URLName.
                foreach (var facilityFolder in _folderToFacility)
                {
                    // Release the resource for the current CustomFieldDefManager
                    IERUCustomFieldDefManager customFieldDefManager = null;
                    // Release the resource for the current CustomFieldDefCollection
                    ERUCollection customFieldDefCollection = null;

                    try
                    {
                        // Pause process
                        if (_psi.PausedSignaled)
                            WaitOne();

                        customFieldDefManager = facilityFolder.Value.CustomFieldDefManager;
                        customFieldDefCollection = customFieldDefManager.CustomFieldDefs;

                        // If there are custom properties for the current facility
                        if (customFieldDefCollection.Count > 0)
                        {
                            // The definitions are copied into a list because the collection is
                            // passed to NAR in the finally block, while the definitions are still
                            // used later in the property set loop.
                            List<IERUCustomFieldDef> customFieldDefs = new List<IERUCustomFieldDef>();
                            foreach (IERUCustomFieldDef customFieldDef in customFieldDefCollection)
                            {
                                customFieldDefs.Add(customFieldDef);
                            }
                            // Only the first facility with a given URLName is kept, so a later
                            // facility with the same URLName contributes no fields. Facilities
                            // without custom fields never get an entry.
                            if (!facilityCustomProps.ContainsKey(facilityFolder.Value.URLName))
                                facilityCustomProps.Add(facilityFolder.Value.URLName, customFieldDefs);
                        }
                    }
                    catch (Exception exception)
                    {
                        var errorCode = -1;
                        if (exception is ExternalException)
                            errorCode = ((ExternalException)exception).ErrorCode;

                        Log.WriteLine(LogLevel.ERRORS, this, @"Failed reading custom properties of facility{0}",
                            (errorCode != -1 ? " (ErrorCode: " + errorCode + ")" : ""),
                            exception);
                    }
                    finally
                    {
                        // Release the resources for the current CustomFieldDefManager
                        NAR(customFieldDefManager);
                        // Release the resources for the current CustomFieldDefCollection
                        NAR(customFieldDefCollection);
                    }
                }
                // One PropertySet for each facility
                foreach (var facilityCustomProp in facilityCustomProps)
                {
                    // These stay null when only one facility has custom fields, because the fields
                    // then go straight into the shared sets.
                    PropertySet facilityFolderPropertySet = null;
                    PropertySet facilityFilePropertySet = null;
                    PropertySet facilityNotePropertySet = null;
                    PropertySet facilityLinkPropertySet = null;
                    PropertySet facilityCalendarPropertySet = null;
                    PropertySet facilityTopicPropertySet = null;

                    // No need to create propertyset if one facility in facilityFolders
                    if (facilityCustomProps.Count > 1)
                    {
                        facilityFolderPropertySet =
                            (PropertySet)ERoomPropertySets.FolderPropertySet.Clone(
                                string.Format("{0} Folder Properties", facilityCustomProp.Key));
                        facilityFilePropertySet =
                            (PropertySet)ERoomPropertySets.FilePropertySet.Clone(
                                string.Format("{0} File Properties", facilityCustomProp.Key));
                        facilityNotePropertySet =
                            (PropertySet)ERoomPropertySets.NotePropertySet.Clone(
                                string.Format("{0} Note Properties", facilityCustomProp.Key));
                        facilityLinkPropertySet =
                            (PropertySet)ERoomPropertySets.LinkPropertySet.Clone(
                                string.Format("{0} Link Properties", facilityCustomProp.Key));
                        facilityCalendarPropertySet =
                            (PropertySet)ERoomPropertySets.CalendarPropertySet.Clone(
                                string.Format("{0} Calendar Properties", facilityCustomProp.Key));
                        facilityTopicPropertySet =
                            (PropertySet)ERoomPropertySets.TopicPropertySet.Clone(
                                string.Format("{0} Topic Properties", facilityCustomProp.Key));
                    }
                    foreach (IERUCustomFieldDef customFieldDef in facilityCustomProp.Value)
                    {
                        try
                        {
                            // Pause process
                            if (_psi.PausedSignaled)
                                WaitOne();

                            string[] formatOptions;
                            // Returns the export type for the field definition and fills
                            // formatOptions, which is handed on to the Property constructor.
                            PropertyType propertyType = GetCustomFieldPropertyType(customFieldDef, out formatOptions);

                            // The property id joins URLName and field ID, so facility "A" with
                            // field ID 7 gives "A_7". This keeps equal field IDs from different
                            // facilities apart. The same Property instance goes into all six sets.
                            var value = new Property(string.Format("{0}_{1}", facilityCustomProp.Key, customFieldDef.ID), string.Format("{0}", customFieldDef.Name), propertyType, formatOptions);
                            if (facilityCustomProps.Count > 1)
                            {
                                facilityFolderPropertySet.AddProperty(value);
                                facilityFilePropertySet.AddProperty(value);
                                facilityNotePropertySet.AddProperty(value);
                                facilityLinkPropertySet.AddProperty(value);
                                facilityCalendarPropertySet.AddProperty(value);
                                facilityTopicPropertySet.AddProperty(value);
                            }
                            else
                            {
                                // With a single facility the fields are added to the shared sets,
                                // so they apply to everything built from those sets.
                                ERoomPropertySets.FolderPropertySet.AddProperty(value);
                                ERoomPropertySets.FilePropertySet.AddProperty(value);
                                ERoomPropertySets.NotePropertySet.AddProperty(value);
                                ERoomPropertySets.LinkPropertySet.AddProperty(value);
                                ERoomPropertySets.CalendarPropertySet.AddProperty(value);
                                ERoomPropertySets.TopicPropertySet.AddProperty(value);
                            }
                        }
                        catch (Exception exception)
                        {
                            var errorCode = -1;
                            if (exception is ExternalException)
                                errorCode = ((ExternalException)exception).ErrorCode;

                            Log.WriteLine(LogLevel.ERRORS, this, @"Failed adding custom properties in propertyset{0}",
                                (errorCode != -1 ? " (ErrorCode: " + errorCode + ")" : ""),
                                exception);
                        }
                        finally
                        {
                            // Release the resource for the current CustomFieldDef
                            NAR(customFieldDef);
                        }
                    }
                    // Per-facility sets are registered only in the multi-facility case.
                    // ContainsKey stops a repeated call from adding the same URLName twice, which
                    // Dictionary.Add would reject with an exception.
                    if (facilityCustomProps.Count > 1 && !_facilityPropertySets.ContainsKey(facilityCustomProp.Key))
                    {
                        _facilityPropertySets.Add(facilityCustomProp.Key,
                                                  new Dictionary<ItemType, PropertySet>
                                                      {
                                                          {ItemType.Folder, facilityFolderPropertySet},
                                                          {ItemType.File, facilityFilePropertySet},
                                                          {ItemType.Note, facilityNotePropertySet},
                                                          {ItemType.Link, facilityLinkPropertySet},
                                                          {ItemType.Calendar, facilityCalendarPropertySet},
                                                          {ItemType.Topic, facilityTopicPropertySet}
                                                      });
                    }
                }
            }
            catch (Exception exception)
            {
                // An error outside the per-entry blocks, such as one while enumerating
                // _facilities, ends the scan with a warning. The folders already built are still
                // returned.
                var errorCode = -1;
                if (exception is ExternalException)
                    errorCode = ((ExternalException)exception).ErrorCode;

                Log.WriteLine(LogLevel.ERRORS, this, @"Failed reading Facilities{0}",
                    (errorCode != -1 ? " (ErrorCode: " + errorCode + ")" : ""),
                    exception);
                ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading Facilities. See logs for details.");
            }

            // Root folders come back in facility enumeration order, without the facilities that
            // failed.
            return folders.ToArray();
        }

        /// <summary>
        /// Gets the details of this folder
        /// </summary>
        /// <param name="folder">Folder to get details of</param>
        public void GetFolder(Folder folder)
        {
            // No details available
        }

        /// <summary>
        /// Gets all subfolders of the specified parent folder
        /// </summary>
        /// <param name="parent">Parent folder to get subfolders of</param>
        /// <returns>Array of subfolders</returns>
        public Folder[] GetSubFoldersLite(Folder parent)
        {
            // The lite listing does the full work of GetSubFolders, including creating folders and
            // filling the lookup maps.
            return GetSubFolders(parent);
        }

        /// <summary>
        /// Gets all subfolders of the specified parent folder
        /// </summary>
        /// <param name="parent">Parent folder to get subfolders of</param>
        /// <returns>Array of subfolders</returns>
        public Folder[] GetSubFolders(Folder parent)
        {
            // A null parent gives an empty array rather than an error.
            if (parent == null)
                return new Folder[0];

            EnsureUserContext(); // This fixes problem of interactive logon of a user if the schema is using cookies authentication.

            List<Folder> folders = new List<Folder>();
            // A parent found in neither map, such as a folder whose level was never listed, skips
            // both branches and yields an empty array.
            if (_folderToFacility.ContainsKey(parent))
            {
                try
                {
                    // A failure while casting or enumerating the rooms ends the room listing with
                    // a single warning, and the rooms read so far are still returned.
                    foreach (IERURoom eroom in (IERUCollection)_folderToFacility[parent].Rooms)
                    {
                        string name = null;
                        try
                        {
                            // Pause process
                            if (_psi.PausedSignaled)
                                WaitOne();

                            // Template rooms are skipped and get no folder.
                            if (eroom.IsTemplate) continue;

                            // Room names go through RemoveInvalidCharacters, while the href below
                            // is built from the room URL, not the name.
                            name = RemoveInvalidCharacters(eroom.DisplayName);
                            Log.WriteLine(LogLevel.FULL_LOGGING, this, @"Reading Room: {0}", name);

                            
                            // A folder already made for this room URL is reused. Listing the same
                            // facility twice therefore does not build a second folder for the
                            // room.
                            var subFolder = parent.GetSubfolderBySourceItemUrl(eroom.URL);
                            if (subFolder != null)
                            {
                                folders.Add(subFolder);
                                continue;
                            }

                            var folder = new Folder(parent, GetValidName(name, parent, true), GetUniqueFolderHref(eroom.URL), ERoomPropertySets.ERoomPropertySet);
                            SetItemPropertyValue(folder, ERoomProperties.ItemTypeProperty, GetItemType(eroom));
                            SetItemPropertyValue(folder, ERoomProperties.TitleProperty, name);
                            SetItemPropertyValue(folder, ERoomProperties.DescriptionProperty, eroom.Description);
                            // The URL value goes through GetValidUrlValue together with the
                            // folder's final name.
                            SetItemPropertyValue(folder, ERoomProperties.UrlProperty, GetValidUrlValue(eroom.URL, folder.Name));
                            SetItemPropertyValue(folder, ERoomProperties.CreatedProperty, eroom.CreateDate);
                            SetItemPropertyValue(folder, ERoomProperties.IdProperty, eroom.ID);
                            SetItemPropertyValue(folder, ERoomProperties.ModifiedProperty, eroom.ModifyDate);

                            // Release the resources for the current creator
                            IERUMember creator = null;
                            // The creator is read inside try/finally so it is passed to NAR even
                            // when resolving its entity id throws. That exception then reaches the
                            // room's catch, and the room is not added.
                            try
                            {
                                creator = eroom.Creator;
                                SetItemPropertyValue(folder, ERoomProperties.CreatedByProperty,
                                                     GetEcmEntityId(creator, eroom));
                            }
                            finally
                            {
                                // Release the resource for the current creator
                                NAR(creator);
                            }

                            folders.Add(folder);
                            // Registering the room lets the next GetSubFolders or GetItemCount
                            // call on this folder take the container branch.
                            _folderToContainer[folder] = eroom;
                        }
                        catch (Exception exception)
                        {
                            var errorCode = -1;
                            if (exception is ExternalException)
                                errorCode = ((ExternalException)exception).ErrorCode;

                            Log.WriteLine(LogLevel.ERRORS, this, @"Failed reading Room{0}: {1}",
                                (errorCode != -1 ? " (Error Code: " + errorCode + ")" : ""),
                                name ?? eroom.ToString(), exception);
                            ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Failed reading Room {0}. See logs for details.", name ?? eroom.ToString());
                        }
                    }
                }
                catch (Exception exception)
                {
                    var errorCode = -1;
                    if (exception is ExternalException)
                        errorCode = ((ExternalException)exception).ErrorCode;

                    Log.WriteLine(LogLevel.ERRORS, this, @"Failed reading Rooms{0}",
                        (errorCode != -1 ? " (Error Code: " + errorCode + ")" : ""), exception);
                    ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading Rooms. See logs for details.");
                }
            }
            else if (_folderToContainer.ContainsKey(parent))
            {
                try
                {
                    // should not release this object because GetEroomChildFolders may return them
                    IEnumerable children = null;

                    // A room's children come from GetEroomChildFolders. For an item, the source
                    // depends on the ItemType property the parent folder was built with.
                    if (_folderToContainer[parent] is IERURoom)
                    {
                        var eroomRoom = (IERURoom)_folderToContainer[parent];
                        children = GetEroomChildFolders(eroomRoom);
                    }
                    else if (_folderToContainer[parent] is IERUItem)
                    {
                        var eroomItem = (IERUItem)_folderToContainer[parent];
                        var parentItemType = parent.GetPropertyValue(ERoomProperties.ItemTypeProperty).ToString();
                        // Embedded image folders are answered from the folder's own ChildFolders
                        // without asking eRoom. This early return also skips the filtering and
                        // creation steps below.
                        if (parentItemType == "Embedded Images Folder")
                        {
                            return parent.ChildFolders.ToArray();
                        }
                        // An attachments folder lists the items inside its item's container. If
                        // the item is not a container, children stays null and only the existing
                        // child folders are returned.
                        if (parentItemType == "AttachmentsFolder")
                        {
                            if (eroomItem is IERUContainer && eroomItem.IsContainer)
                            {
                                children = eroomItem.Container.Items;
                            }
                        }
                        else
                        {
                            children = GetEroomChildFolders(eroomItem);
                        }
                    }


                    // Children should have an initial value
                    if (parent.HasChildFolders)
                        folders.AddRange(parent.ChildFolders);

                    // When there are no children to read, the folders the parent already held are
                    // returned, which may be none.
                    if (children == null)
                    {
                        Log.WriteLine(LogLevel.ERRORS, this, @"Got null items. Skipping.");
                        return folders.ToArray();
                    }
                    // Each child is cast to IERUItem. A failed cast or enumeration ends the loop
                    // through the outer catch, and the folders gathered so far are kept.
                    foreach (IERUItem child in children)
                    {
                        ERUItemType childItemType;
                        // The type is read in its own try, so a child whose type cannot be read is
                        // reported and skipped without stopping its siblings.
                        try
                        {
                            // Pause process
                            if (_psi.PausedSignaled)
                                WaitOne();

                            childItemType = child.Type;
                        }
                        catch (Exception exception)
                        {
                            var errorCode = -1;
                            if (exception is ExternalException)
                                errorCode = ((ExternalException)exception).ErrorCode;

                            Log.WriteLine(LogLevel.ERRORS, this, @"Failed retrieving item's type{0}. Name: {1}",
                                (errorCode != -1 ? " (Error Code: " + errorCode + ")" : ""), child.Name, exception);
                            ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Failed retrieving item's type. Name: {0}. See logs for details.", child.Name);
                            continue;
                        }

                        try
                        {
                            // With no custom options nothing is filtered or created, so only
                            // folders the parent already held are returned.
                            if (_customOptions != null)
                            {
                                // Plain folders always pass. Any other type passes only when its
                                // export option is on, so a poll with ExportPoll false, or a
                                // calendar event with ExportCalender false, is skipped.
                                if (!((childItemType == ERUItemType.ERUPoll && _customOptions.ExportPoll) ||
                                      childItemType == ERUItemType.ERUFolder ||
                                      (childItemType == ERUItemType.ERUCalendarEvent && _customOptions.ExportCalender) ||
                                      (childItemType == ERUItemType.ERUDiscussion && _customOptions.ExportDiscussions) ||
                                      (childItemType == ERUItemType.ERUMailingList && _customOptions.ExportMails) ||
                                      ((childItemType == ERUItemType.ERUDatabase || childItemType == ERUItemType.ERUDatabaseEntry ||
                                        childItemType == ERUItemType.ERUTopic || childItemType == ERUItemType.ERUComposedDocument) && _customOptions.ExportDatabase) ||
                                      (childItemType == ERUItemType.ERUProjectPlan && _customOptions.ExportProjectPlan)))
                                    continue;
                                // Folder name is set to child.Name by default.
                                // Then if the child is a View and the PrincipalView is set, then folder name is set to the URL of PrincipalView
                                // to distinguish between two View-type items that one of them is coming from VALID URL and the other one is not.
                                var folderName = child.Name;
                                // Any exception from PrincipalItem is swallowed, leaving
                                // child.Name as the href to match.
                                try { folderName = child.PrincipalItem.URL; }
                                catch { }
                                // An existing subfolder with this href is reused. The Contains
                                // check keeps it from appearing twice when it was already added
                                // from ChildFolders.
                                var existingFolder = parent.GetSubfolderByHref(folderName);
                                if (existingFolder != null)
                                {
                                    if (!folders.Contains(existingFolder))
                                        folders.Add(existingFolder);
                                    continue;
                                }

                                // Results of CreateFolder that are not a Folder are ignored. Each
                                // Folder result is mapped to this eRoom item so it can be listed
                                // and counted later, and one child may map to several folders.
                                foreach (Item result in CreateFolder(child, parent))
                                {
                                    if (result is Folder)
                                    {
                                        // Pause process
                                        if (_psi.PausedSignaled)
                                            WaitOne();

                                        folders.Add(result as Folder);
                                        _folderToContainer[result] = child;
                                    }
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            var errorCode = -1;
                            if (exception is ExternalException)
                                errorCode = ((ExternalException)exception).ErrorCode;

                            Log.WriteLine(LogLevel.ERRORS, this, @"Failed reading sub-folder{0}: {1}",
                                (errorCode != -1 ? " (Error Code: " + errorCode + ")" : ""), child.Name, exception);
                            ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Failed reading sub-folder {0}. See logs for details.", child.Name);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // A failure outside the per-child blocks reports one warning for the whole
                    // parent, and the folders already collected are still returned.
                    var errorCode = -1;
                    if (exception is ExternalException)
                        errorCode = ((ExternalException)exception).ErrorCode;

                    Log.WriteLine(LogLevel.ERRORS, this, @"Failed reading sub-folders of '{1}'{0}",
                        (errorCode != -1 ? " (Error Code: " + errorCode + ")" : ""), parent.Name, exception);
                    ExecutionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading sub-folders of {0}. See logs for details.", parent.Name);
                }
            }

            return folders.ToArray();
        }

        /// <summary>
        /// Gets the count of the items in the specified parent folder
        /// </summary>
        /// <param name="parent">Parent folder to count items of</param>
        /// <returns>Count of the items in the specified parent folder</returns>
        public int GetItemCount(Folder parent)
        {
            // The count follows the same dispatch as GetSubFolders: facility folders count rooms,
            // room folders count home page items, and item folders weigh each child by its type.
            // Unknown folders and any failure give 0.
            try
            {
                if (_folderToFacility.ContainsKey(parent))
                {
                    Log.WriteLine(LogLevel.FULL_LOGGING, this,
                        @"Counting number of eRooms in facility '{0}'", parent.Name);
                    // Rooms.Count includes template rooms, which GetSubFolders skips, so this can
                    // exceed the number of room folders.
                    return _folderToFacility[parent].Rooms.Count;
                }

                if (_folderToContainer.ContainsKey(parent))
                {
                    if (_folderToContainer[parent] is IERURoom)
                    {
                        Log.WriteLine(LogLevel.FULL_LOGGING, this, @"Counting number of items in eRoom '{0}'",
                            parent.Name);
                        // Home page items are counted directly, without the option filters or
                        // per-type weights used for item folders.
                        return ((IERUCollection)(((IERURoom)_folderToContainer[parent]).HomePage.Container.Items)).Count;
                    }
                    if (_folderToContainer[parent] is IERUItem)
                    {
                        Log.WriteLine(LogLevel.FULL_LOGGING, this, @"Counting number of items in container '{0}'",
                            parent.Name);
                        var folder = (IERUItem)_folderToContainer[parent];
                        // GetEroomChildItems also receives the Folder, and a null result counts as
                        // 0.
                        IEnumerable children = GetEroomChildItems(folder, parent);
                        if (children == null) return 0;

                        var count = 0;
                        foreach (IERUItem child in children)
                        {
                            switch (child.Type)
                            {
                                // A versioned file counts its versions plus one when versions and
                                // files are both exported, so a file with 3 versions gives 4.
                                // Otherwise a file counts 1.
                                case ERUItemType.ERUFile:
                                    // in case of versions, the parent file is not exported and the IsCheckin can be fetched from the metadata of versions
                                    if (((IERUFile)child).TrackVersions && _customOptions != null &&
                                        _customOptions.ExportVersions && _customOptions.ExportFiles)
                                    {
                                        var versions = (IERUContainer)(((IERUFile)child).VersionPage);
                                        count += versions.Items.Count;
                                    }
                                    count++;
                                    break;
                                case ERUItemType.ERUNote:
                                case ERUItemType.ERUMeeting:
                                case ERUItemType.ERUMultipageNote:
                                case ERUItemType.ERUSideNote:
                                case ERUItemType.ERUSurvey:
                                    count++; //note
                                    // With ExportAttachmentsAsItems on, a note with 2 attachments
                                    // adds 2 plus 1 for the attachments folder, giving 3 in all. A
                                    // note without attachments stays at 1, and any exception while
                                    // reading attachments is ignored.
                                    if (_customOptions.ExportAttachmentsAsItems)
                                    {
                                        try
                                        {
                                            if (child.IsContainer && child is IERUContainer && child.Container != null && 
                                                child.Container.Items != null && child.Container.Items.Count > 0)
                                                count += child.Container.Items.Count + 1; // attachments folder
                                        }
                                        catch
                                        {
                                        }
                                    }
                                 break;
                                case ERUItemType.ERUPoll:
                                    // A poll counts its ballots instead of itself, so a poll with
                                    // 5 ballots adds 5, and one with no ballots adds 0.
                                    count += child.Poll.Ballots.Count;
                                    break;
                                default:
                                    // Every other type counts as one item.
                                    count++;
                                    break;
                            }
                            // Each child is passed to NAR after counting. An exception earlier in
                            // the loop skips this call and goes to the outer catch.
                            NAR(child);
                        }

                        Log.WriteLine(LogLevel.FULL_LOGGING, this, @"Items '{0}' has {1} items", parent.Name, count);

                        return count;
                    }
                }
            }
            catch (Exception exception)
            {
                var errorCode = -1;
                if (exception is ExternalException)
                    errorCode = ((ExternalException)exception).ErrorCode;

                Log.WriteLine(LogLevel.ERRORS, this, @"Failed counting items for '{1}'{0}",
                    (errorCode != -1 ? " (Error Code: " + errorCode + ")" : ""), parent.Name, exception);
                // Any failure, even one part way through the loop, discards the partial count, and
                // the method returns 0.
                ExecutionReport.AddEntry(ExecutionReportEntryType.Error, "Failed counting items. See logs for details.");
            }
            return 0;
        }
    }
}

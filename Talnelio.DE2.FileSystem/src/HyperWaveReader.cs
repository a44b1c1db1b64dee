/*
 * Reads a folder tree whose items may carry .hmi sidecar files into the info store as folders and
 * files. ReadFileSystem lists every subdirectory and file below the given path first. It then
 * builds folders one by one, recording each folder's path and node in a map. Afterwards it builds
 * files in parallel through ReadFile and CreateFile, which find their parent folder in that map. A
 * sidecar named after an item plus .hmi supplies a folder's title and properties, or a file's
 * properties, dates, version and description; sidecars themselves never become items. Property
 * sets are cached in the store's PropertyValueToPropertySet, keyed by the DocumentType value for
 * folders and by a File label for files, and item failures collect in _failedFiles instead of
 * stopping the read.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Talnelio.Common;
using Talnelio.Common.Win32Security;
using Talnelio.Common.Commands;
using System.IO;
using System.Windows.Forms;

using Talnelio.Common.LongPath;
using Talnelio.Common.MetadataProvider;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;
using Talnelio.DE2.FileSystem.MessageBoxes;
using Talnelio.DE2.FileSystem.Security;
using PropertyType = Talnelio.DE2.BusinessLogic.PropertyType;

namespace Talnelio.DE2.FileSystem
{    
    /// <summary>
    /// Reader for RootFolderType.HyperWave roots: ConcreteReadAll reads a new tree, while
    /// ReadFileSystem given an existing folder rescans it and creates only items that folder does
    /// not yet hold.
    /// </summary>
    class HyperWaveReader : BaseFileSystemReader
    {
        /// <summary>
        /// Passed to HmiFileHandler.GetFileAttributes for every sidecar this reader opens.
        /// </summary>
        private readonly bool _hideInternalProperties;
        /// <summary>
        /// Chooses where dates and descriptions come from: with HmiProperties, sidecar TimeCreated,
        /// TimeModified, Description and HW_Version fields replace file-system values; with
        /// FilePhysicalProperties, ReadFile filters files by their file-system times and the owner
        /// always comes from the file's security descriptor.
        /// </summary>
        private readonly HmiPropertiesType _propertyType;

        /// <summary>
        /// Only stores settings; nothing is read until ConcreteReadAll runs. A filter left at
        /// DateTime.MinValue counts as switched off in FileNeedsToBeFiltered.
        /// </summary>
        public HyperWaveReader(InfoStore infoStore, string url, string rootName, bool analyze, bool hideInternalProperties, HmiPropertiesType propertyType, DateTime modificationFilter, DateTime creationFilter, DateTime accessFilter)
            : base(infoStore)
        {
            _url = url;
            _rootName = rootName;
            _analyze = analyze;
            _hideInternalProperties = hideInternalProperties;
            _propertyType = propertyType;
            _modificationFilter = modificationFilter;
            _creationFilter = creationFilter;
            _accessFilter = accessFilter;

            // The enumerator type is set only for a HyperWave store, and the cast assumes such a
            // store is a FileSystemInfoStore.
            if(infoStore.InfoStoreType == InfoStoreType.HyperWave)
            {
                ((FileSystemInfoStore) infoStore).EnumType = GetHmiEnumeratorType();
            }
        }

        /// <summary>
        /// If the first call throws, the same call is made once more, and an exception from that
        /// second call reaches the constructor.
        /// </summary>
        private static Type GetHmiEnumeratorType()
        {
            try
            {
                return HmiFileHandler.GetHmiEnumeratorType();
            }
            catch (Exception)
            {
                return HmiFileHandler.GetHmiEnumeratorType();
            }
        }

        /// <summary>
        /// Reads the whole tree under _url as a new root and returns it as the only root, or
        /// returns null when the read stopped or could not start.
        /// </summary>
        protected override IRootCompositeInfoItem[] ConcreteReadAll()
        {
            // If the manager cannot be built, _filePropertiesManager stays null and CreateFile
            // skips provider analysis instead of failing the read.
            try
            {
                _filePropertiesManager = new FilePropertyProviderManager();
            }
            catch(Exception ex)
            {
                Log.WriteLine(LogLevel.Info, LogName, "Failed loading metadata providers manager", ex);
            }

            // A null existing folder makes ReadFileSystem build a new FileSystemRootFolder. Its
            // failure list lands in _failedFiles, and the new-item and delete lists are discarded
            // because everything read here is new.
            _root = (FileSystemRootFolder) ReadFileSystem(
                null, _url, out _failedFiles, out _, out _, _modificationFilter, _creationFilter, _accessFilter);
            if(_root == null)
            {
                // A null root while the store has no roots means nothing usable was read, so the
                // store's type is reset to unknown.
                if(InfoStore.Roots.Count == 0)
                {
                    InfoStore.InfoStoreType = InfoStoreType.UnknownFileSystemType;
                }
                Log.WriteLine(LogLevel.Info, "TransactionsLog", "FileSystem\tRead was stopped.");
                return null;
            }

            // The logged count is every item attempted, read or failed; for example, 95
            // descendants and 5 failures log 100.
            Log.WriteLine(LogLevel.Info, "TransactionsLog", "FileSystem\tRead root {0}\t{1}", _url, _root.NumDescendants + _failedFiles.Count);

            if(_failedFiles.Count > 0)
            {
                Log.WriteLine(LogLevel.Info, "TransactionsLog", "FileSystem\tFailures in read root {0}\t-{1}", _url, _failedFiles.Count);
            }

            return new[] {_root};
        }

        protected override FileSystemFolder ReadFileSystem(FileSystemFolder existingFolder, string url,
            out List<string> failedItems, out InfoItemCollection newItems, out InfoItemCollection itemsToDelete, DateTime modificationFilter, DateTime creationFilter, DateTime accessFilter)
        {
            // A null existingFolder means a first read; otherwise that folder is rescanned and
            // only items it lacks are created and put in newItems.
            bool readingNewRoot = (existingFolder == null);

            failedItems = new List<string>();
            // localNewItems is the same collection as newItems; the parallel lambda below needs
            // the local because C# lambdas cannot capture out parameters.
            var localNewItems = new InfoItemCollection();
            newItems = localNewItems;
            itemsToDelete = new InfoItemCollection();

            if(url == null)
            {
                throw new ArgumentNullException("url");
            }

            // A missing directory is an argument error when starting a new root, but during a
            // rescan it only yields null.
            if(!LongPathDirectory.Exists(url))
            {
                if(readingNewRoot)
                {
                    throw new ArgumentException("Invalid directory", "url");
                }
                return null;
            }

            Command currCmd = CommandManager.ThreadCommand;

            if(currCmd != null && currCmd.RequiresProgressStatusIndicator)
            {
                // Progress sits at 0 while the full listing is built; the per-item updates below
                // fill the range from 0.1 to 1.0.
                currCmd.CurrentSubIndicator.Update(0, "Counting files...");
            }

            string[] foldersFound, filesFound;
            var desc = "";

            try
            {
                // desc names the listing under way, so the error log below says whether the
                // directories or the files failed to list.
                desc = "directories";
                // The whole tree is listed before any item is built, so totalItems is known for
                // progress and all folders exist before files look for them. Trailing
                // StringSplits.BackSlash characters are trimmed and a single backslash is
                // appended.
                foldersFound = LongPathDirectory.EnumerateDirectoriesRecursive(url.TrimEnd(StringSplits.BackSlash) + "\\", "*.*", SearchOption.AllDirectories).ToArray();
                desc = "files";
                filesFound = LongPathDirectory.EnumerateFilesRecursive(url.TrimEnd(StringSplits.BackSlash) + "\\", "*.*", SearchOption.AllDirectories).ToArray();
            }
            catch(Exception ex)
            {
                if(ex is ThreadAbortException) return null;

                // Missing read permission is logged and also shown to the user through the
                // FileSystemPermissionDenied message box; any other listing error is only logged.
                // In both cases the read returns null.
                if (ex is System.UnauthorizedAccessException)
                {
                    Log.WriteLine(LogLevel.Error, this, string.Format( "Could not read path {0} due to insufficient permissions. Please check that the user has at least read permissions on the selected directory tree.", url ), ex);
                    MessageBoxManager.Instance.Show(null, "FileSystemPermissionDenied", null);
                    return null;
                }

                Log.WriteLine(LogLevel.Error, this, string.Format( "Unexpected error occur while processing. Path - {0}. Desc - {1}", url, desc), ex);
                return null;

            }

            // totalItems is the denominator for progress in both the folder loop and the file
            // loop, which share the itemsHandled counter.
            int totalItems = foldersFound.Length + filesFound.Length;

            // Maps each folder's full path, without a trailing backslash, to its node. The folder
            // loop fills the map and the file loop only reads it to find each file's parent.
            var urlsToFolders = new Dictionary<string, FileSystemFolder>(foldersFound.Length);

            FileSystemFolder root;

            if(readingNewRoot)
            {
                // A new root gets its security info at once, as each folder and file created below
                // also does.
                root = new FileSystemRootFolder(RootFolderType.HyperWave, _rootName, (FileSystemInfoStore) _infoStore, url);
                HyperWaveInfoStoreSecurity securityHandler = (HyperWaveInfoStoreSecurity)_infoStore.InfoStoreSecurity;
                securityHandler.SetSecurityInfo(root);
            }
            else
            {
                root = existingFolder;
            }

            // One trailing backslash is dropped so the key matches paths cut at their last
            // backslash; for example, url C:\Data\ gives key C:\Data, which is the parent key
            // computed for C:\Data\Sub.
            string normalizedUrl = url.EndsWith("\\")
                ? url.Substring(0, url.Length - 1)
                : url;
            urlsToFolders.Add(normalizedUrl, root);

            int itemsHandled = 0;
            // _failedFiles is renewed on each call and shared with ReadFile, which runs in
            // parallel and locks it; at the end it is returned through failedItems.
            _failedFiles = new List<string>();

            // Folders created during a rescan. ReadFile checks this set so that files inside such
            // folders are not added to newItems separately.
            var newFolders = new Dictionary<FileSystemFolder, FileSystemFolder>(foldersFound.Length);

            foreach(string folderInfo in foldersFound)
            {
                if (string.IsNullOrEmpty(folderInfo)) { continue; }

                try
                {
                    // Interlocked is used because the parallel file loop increments the same
                    // counter. Every 20th item checks for a stop request and updates progress; for
                    // example, item 40 of 200 gives 0.1 + 0.9*40/200 = 0.28.
                    if(Interlocked.Increment(ref itemsHandled)%20 == 0 && currCmd != null && currCmd.RequiresProgressStatusIndicator)
                    {
                        // Once every 20 items
                        if(currCmd.CurrentSubIndicator.StopSignaled)
                        {
                            // A stop request during the folder phase discards the partial tree by
                            // returning null.
                            return null;
                        }
                        currCmd.CurrentSubIndicator.Update(0.1 + 0.9*itemsHandled/totalItems, "Processing folder: " + folderInfo);
                    }

                    // The parent path is everything before the last backslash. A parent is in
                    // urlsToFolders only after its own entry was handled, so a child handled
                    // before its parent is logged as failed.
                    string parentPath = folderInfo.Substring(0, folderInfo.LastIndexOf('\\'));
                    FileSystemFolder parentFolder;

                    if(!urlsToFolders.TryGetValue(parentPath, out parentFolder) && !_failedFiles.Contains(folderInfo))
                    {
                        LogFailedFile(folderInfo, "Internal error - parent folder not processed");
                        continue;
                    }

                    FileSystemFolder newFolder;

                    // On a first read every folder is created; on a rescan only paths that the
                    // parent does not already hold as a FileSystemFolder are created.
                    if( readingNewRoot || !(parentFolder[folderInfo] is FileSystemFolder) )
                    {
                        // Try to parse hmi file
                        string overrideName = null;
                        IDictionary properties = null;
                        String rootTitle = String.Empty;

                        // A sidecar named after the folder plus .hmi, for example Reports.hmi
                        // beside Reports, supplies the folder's title and properties.
                        if (LongPathFile.Exists(folderInfo + ".hmi"))
                        {
                            properties = HmiFileHandler.GetFileAttributes(folderInfo + ".hmi", _hideInternalProperties, true);
                            string title = string.Empty;
                            if(properties.Contains("Title"))
                            {
                                title = properties["Title"].ToString();
                            }
                            // A missing or blank Title leaves overrideName null, so the folder
                            // keeps the name derived from its path.
                            overrideName = !string.IsNullOrEmpty(title) ? title.Trim() : null;
                            if(overrideName != null)
                            {
                                string overrideNameBackup = overrideName;
                                int counter = 1;
                                // A title is made unique within the parent by appending a counter:
                                // if Reports is taken, Reports 1 is tried, then Reports 2, and so
                                // on.
                                while (parentFolder[overrideName] != null)
                                {
                                    overrideName = string.Format("{0} {1}", overrideNameBackup, counter);
                                    counter++;
                                }
                            }
                        }

                        // Automatic name and URL calculation is off while a titled folder is built
                        // and is switched back on once its properties and security are set.
                        _infoStore.AutoCalcNameUrl = (overrideName == null);


                        //Creating the property set for this folder based on the InfoStore's folder property set as default 
                        //but enriching it with the properties from the HMI file

                        var newPropertiesList = new List<InfoItemProperty>();
                        // Starts from Clone() of each default folder property;
                        // existingPropertyNames lets the sidecar loop below skip names the
                        // defaults already define.
                        InfoItemPropertySet propertySetForHmi = _infoStore.DefaultCompositePropertySet;
                        var existingPropertyNames = new HashSet<string>();
                        foreach (var storedProp in propertySetForHmi)
                        {
                            newPropertiesList.Add(storedProp.Clone());

                            // These calculations are to speed up the properties creation process:
                            existingPropertyNames.Add(storedProp.Name);
                        }

                        if (properties != null)
                        {
                            foreach(DictionaryEntry propertyDictEntry in properties)
                            {
                                string propertyName = propertyDictEntry.Key.ToString().Trim();
                                // HW_ and HW-space prefixes are stripped, for example HW_Owner
                                // becomes Owner, matching the key under which the value is later
                                // written to the folder.
                                if(propertyName.StartsWith("HW ") || propertyName.StartsWith("HW_"))
                                {
                                    propertyName = propertyName.Substring(3);
                                }

                                // Do not allow for collisions
                                if (!existingPropertyNames.Contains(propertyName) && 
                                    string.Compare(propertyName, "Rights", StringComparison.OrdinalIgnoreCase) != 0)
                                {
                                    // Each new sidecar property is typed from its value: DateTime
                                    // if IsDate() holds, otherwise Text. Rights entries never
                                    // become properties.
                                    PropertyType t = propertyDictEntry.Value.IsDate() ? PropertyType.DateTime : PropertyType.Text;
                                    var newProperty = new InfoItemProperty(propertyName, string.Empty, t);
                                    newPropertiesList.Add(newProperty);
                                    existingPropertyNames.Add(newProperty.Name);
                                }
                            }
                        }

                        // Folders whose sidecars share a DocumentType value share one property
                        // set; folders without that value all fall under the key Folder.
                        object uniqueProperty = GetPropertyValueForUniqueProperty(properties) ?? "Folder";

                        InfoItemPropertySet newPropertySet;
                        //Utilize existing property set if exists
                        var fsInfoStore = (FileSystemInfoStore)_infoStore;
                        // A cached set is reused and given any properties this folder brings that
                        // it lacks; otherwise a new composite set is created and cached under the
                        // key.
                        if (fsInfoStore.PropertyValueToPropertySet.TryGetValue(uniqueProperty, out newPropertySet))
                        {
                            propertySetForHmi = newPropertySet;
                            AddAllMissingPropertiesToPropertySet(propertySetForHmi, newPropertiesList);
                        }
                        else
                        {
                            propertySetForHmi = _infoStore.CreatePropertySet(newPropertiesList.ToArray(), false, fsInfoStore.CreatePropertySetCompositeType(uniqueProperty));
                            fsInfoStore.PropertyValueToPropertySet[uniqueProperty] = propertySetForHmi;
                        }

                        _infoStore.AutoCalcNameUrl = (overrideName == null);
                        // The folder takes the unique sidecar title as its name when there is one;
                        // otherwise overrideName is null.
                        newFolder = new FileSystemFolder(fsInfoStore, parentFolder, folderInfo, overrideName, propertySetForHmi);

                        // Index 2 of GetCreationAccessAndModifiedDates goes to the modified
                        // property and index 0 to the created property, both in UTC. The local
                        // names run the other way, and the TimeCreated and TimeModified branches
                        // below reuse them.
                        DateTime origCreatedDate = LongPathDirectory.GetCreationAccessAndModifiedDates(folderInfo)[2].ToUniversalTime();
                        newFolder.Properties[FileSystemInfoStore.ModifiedProperty.Name] = origCreatedDate;
                        DateTime origModifiedDate = LongPathDirectory.GetCreationAccessAndModifiedDates(folderInfo)[0].ToUniversalTime();
                        newFolder.Properties[FileSystemInfoStore.CreatedProperty.Name] = origModifiedDate;

                        if (properties != null)
                        {
                            foreach(DictionaryEntry propertyDictEntry in properties)
                            {
                                // Values are stored as strings unless one of the date branches
                                // below replaces them.
                                object value = propertyDictEntry.Value.ToString();
                                string key = propertyDictEntry.Key.ToString();

                                // Rights is left out, matching the property list built above.
                                if (string.Compare(key, "Rights", StringComparison.OrdinalIgnoreCase) == 0)
                                    continue;

                                // Keys starting with HW lose their first three characters, for
                                // example HW_Author becomes Author.
                                if(key.StartsWith("HW") || key.StartsWith("HW_"))
                                {
                                    key = key.Substring(3);
                                }

                                // Only in HmiProperties mode do sidecar fields replace the
                                // folder's description and dates; in the other mode they are
                                // stored as plain properties.
                                if(_propertyType == HmiPropertiesType.HmiProperties)
                                {
                                    // Hashing hmi attributes to Talnelio properties
                                    if(string.Compare(propertyDictEntry.Key.ToString(),
                                        "Description", StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        if(propertyDictEntry.Value != null && !string.IsNullOrEmpty(propertyDictEntry.Value.ToString()))
                                        {
                                            newFolder.Description = propertyDictEntry.Value.ToString();
                                        }
                                    }
                                    else if(string.Compare(propertyDictEntry.Key.ToString(),
                                        "TimeCreated", StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        // An unparsable TimeCreated falls back to the directory's
                                        // own date, because a failed TryParse leaves
                                        // DateTime.MinValue in the out variable.
                                        if(!DateTime.TryParse(propertyDictEntry.Value.ToString(), out origModifiedDate))
                                        {
                                            origModifiedDate = LongPathDirectory.GetCreationAccessAndModifiedDates(folderInfo)[0].ToUniversalTime();
                                        }
                                        value = origModifiedDate;
                                        newFolder.Properties[FileSystemInfoStore.CreatedProperty.Name] = origModifiedDate;
                                    }
                                    else if(string.Compare(propertyDictEntry.Key.ToString(),
                                        "TimeModified", StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        if(!DateTime.TryParse( propertyDictEntry.Value.ToString(), out origCreatedDate))
                                        {
                                            origCreatedDate = LongPathDirectory.GetCreationAccessAndModifiedDates(folderInfo)[2].ToUniversalTime();
                                        }
                                        value = origCreatedDate;
                                        newFolder.Properties[FileSystemInfoStore.ModifiedProperty.Name] = origCreatedDate;
                                    }
                                }

                                if (value.ToString().StartsWith(rootTitle))
                                {
                                    value = value.ToString().Substring(rootTitle.Length);
                                }

                                // Each remaining entry is written under its stripped key; for
                                // example, an HW_Owner entry is stored as Owner.
                                newFolder.Properties[key] = value;
                            }
                        }

                        // Every created folder gets its security info from the store's HyperWave
                        // security handler, as the root did.
                        HyperWaveInfoStoreSecurity securityHandler = (HyperWaveInfoStoreSecurity)_infoStore.InfoStoreSecurity;
                        securityHandler.SetSecurityInfo(newFolder);

                        if(!_infoStore.AutoCalcNameUrl)
                        {
                            _infoStore.AutoCalcNameUrl = true;
                        }

                        // Only a rescan records new folders; on a first read the whole tree is
                        // returned through the root instead.
                        if(!readingNewRoot)
                        {
                            newItems.Add(newFolder);
                            newFolders.Add(newFolder, newFolder);
                        }
                    }
                    else
                    {
                        // During a rescan the existing folder is reused, so its subfolders and
                        // files can still find it through urlsToFolders.
                        newFolder = (FileSystemFolder) parentFolder[folderInfo];
                    }


                    // Registering the path here lets this folder's subfolders and files find their
                    // parent. Add throws on a path already present, and the catch below turns that
                    // into a failed entry.
                    urlsToFolders.Add(folderInfo, newFolder);

                }
                catch (Exception ex)
                {
                    // A failed folder is not registered, so each item beneath it is later logged
                    // as having an unprocessed parent.
                    Log.WriteLine(LogLevel.Info, LogName, "Error while creating folder " + folderInfo, ex);
                    _failedFiles.Add(folderInfo);
                }
            }

            // Any filter other than DateTime.MinValue switches filtering on; the filters apply
            // only to files, not to folders.
            bool filterActivated = (creationFilter != DateTime.MinValue ||  modificationFilter != DateTime.MinValue ||  accessFilter != DateTime.MinValue);

            // Create files

            Parallel.ForEach(filesFound, fileUrl =>
            {
                // This body runs concurrently for the files. itemsHandled continues from the
                // folder count, so progress carries on past the share used by folders.
                if(Interlocked.Increment(ref itemsHandled)%20 == 0 && currCmd != null && currCmd.RequiresProgressStatusIndicator)
                {
                    // Once every 20 items
                    if(currCmd.CurrentSubIndicator.StopSignaled)
                    {
                        // Returning ends only this file's iteration; the other iterations see the
                        // stop request inside ReadFile, and the check after the loop then returns
                        // null.
                        return;
                    }

                    currCmd.CurrentSubIndicator.Update(0.1 + 0.9*itemsHandled/totalItems, "Processing file: " + fileUrl);
                }

                // From here on, urlsToFolders is only read; ReadFile records failures under a lock
                // on _failedFiles.
                ReadFile(url, modificationFilter, creationFilter, accessFilter, newFolders, readingNewRoot, localNewItems, currCmd, fileUrl, filterActivated, urlsToFolders);
            });

            // A stop request during the file phase also discards the result.
            if(currCmd != null && currCmd.RequiresProgressStatusIndicator && currCmd.CurrentSubIndicator.StopSignaled)
            {
                return null;
            }

            // The returned list mixes bare paths recorded for exceptions with path-tab-reason
            // entries written by LogFailedFile.
            failedItems = _failedFiles;

            return root;
        }

        /// <summary>
        /// Builds one file item for the parallel loop and catches exceptions at three levels,
        /// recording them in _failedFiles instead of letting them reach Parallel.ForEach. A file is
        /// skipped without a record when a stop is requested or when it is filtered in
        /// FilePhysicalProperties mode.
        /// </summary>
        private void ReadFile(string url, DateTime modificationFilter, DateTime creationFilter, DateTime accessFilter, Dictionary<FileSystemFolder, FileSystemFolder> newFolders, bool readingNewRoot, InfoItemCollection localNewItems, Command currCmd, string fileUrl, bool filterActivated, Dictionary<string, FileSystemFolder> urlsToFolders)
        {
            try
            {
                if (string.IsNullOrEmpty(fileUrl))
                    return;

                var fileInfo = new FileInfo(fileUrl);
                // A file that vanished after the listing throws here and is recorded by the
                // outermost catch.
                if(!fileInfo.Exists)
                {
                    throw new ArgumentException(StringResourceManager.Instance.FormatStringWithArgs(StringResource.Strings.FileNotFound, fileUrl), "url");
                }

                try
                {
                    // In FilePhysicalProperties mode the file-system times decide filtering before
                    // any other work; in HmiProperties mode filtering happens in CreateFile using
                    // the sidecar dates.
                    if(_propertyType == HmiPropertiesType.FilePhysicalProperties &&
                        FileNeedsToBeFiltered(filterActivated, fileInfo.CreationTime, fileInfo.LastWriteTime, fileInfo.LastAccessTime, creationFilter, modificationFilter, accessFilter))
                    {
                        return;
                    }
                }
                catch
                {
                    LogFailedFile(fileUrl, "Internal error - trying to filter");
                    return;
                }

                if(currCmd != null && currCmd.RequiresProgressStatusIndicator && currCmd.CurrentSubIndicator.StopSignaled)
                {
                    return;
                }

                // The parent path must match a key added by the folder loop, so files under a
                // failed or skipped folder are logged here.
                string folderPath = fileUrl.Substring(0, fileUrl.LastIndexOf('\\'));
                FileSystemFolder folder;

                if(!urlsToFolders.TryGetValue(folderPath, out folder))
                {
                    LogFailedFile(fileUrl, "Internal error - folder not processed");
                    return;
                }

                try
                {
                    string failInfo = String.Empty;
                    FileSystemFile newFile = null;
                    bool handledFail = false;
                    try
                    {
                        // As with folders, a first read creates every file and a rescan creates
                        // only files the folder does not already hold as a FileSystemFile.
                        if( readingNewRoot || !( folder[fileUrl] is FileSystemFile ) )
                        {
                            try
                            {
                                Log.WriteLine(LogLevel.Debug, LogName, "Creating file " + fileUrl);
                                newFile = CreateFile(folder, fileUrl, filterActivated, modificationFilter, creationFilter, accessFilter, out failInfo);

                                // A new file is reported only during a rescan, and only when its
                                // folder already existed, since new folders already carry their
                                // files.
                                if (newFile != null && !readingNewRoot && !newFolders.ContainsKey(folder))
                                {
                                    localNewItems.Add(newFile);
                                }
                            }
                            catch(Exception ex)
                            {
                                Log.WriteLine(LogLevel.Info, LogName, "Error while creating file " + fileUrl, ex);
                                lock(_failedFiles) _failedFiles.Add(fileUrl);
                            }
                            
                            if (newFile != null)
                            {
                                HyperWaveInfoStoreSecurity securityHandler = (HyperWaveInfoStoreSecurity) _infoStore.InfoStoreSecurity;
                                securityHandler.SetSecurityInfo(newFile);
                            }
                            
                        }
                        else
                        {
                            newFile = (FileSystemFile) folder[fileUrl];
                        }
                    } 
                    catch(Exception ex)
                    {
                        LogFailedFile(fileUrl, ex.Message );
                        handledFail = true;
                    }

                    // Log file as failed
                    if(newFile == null && !handledFail && HmiFileHandler.GetHmiFileType(fileUrl) == HmiFileType.None)
                    {
                        // Do not report hmi files as failures when adding a folder on transfer
                        if (String.IsNullOrEmpty(failInfo) ) failInfo = "Skipped";
                        // failInfo holds CreateFile's reason, for example Filtered for a file
                        // outside the date filters, or Skipped when no reason was given; HMI
                        // sidecars also come back null but are excluded by the check above.
                        LogFailedFile(fileUrl, failInfo);
                    }
                }
                catch(Exception ex)
                {
                    Log.WriteLine(LogLevel.Info, LogName, "Error while reading file " + fileUrl, ex);
                    lock(_failedFiles) _failedFiles.Add(fileUrl);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Info, LogName, "Error while reading file " + fileUrl, ex);
                lock(_failedFiles) _failedFiles.Add(fileUrl);
            }
        }

        /// <summary>
        /// Returns the value of the first entry whose key text equals DocumentType exactly
        /// (case-sensitive), or null when the dictionary is null or has no such key; the folder
        /// loop uses it to choose a shared property set.
        /// </summary>
        protected static object GetPropertyValueForUniqueProperty(IDictionary properties)
        {
            if (properties == null)
            {

                return null;
            }

            foreach(DictionaryEntry property in  properties)
            {
                if (property.Key.ToString() == UNIQUEPROPERTYNAME)
                {
                    return property.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Locks _failedFiles because ReadFile calls this from the parallel loop; each entry is the
        /// path and the reason joined by a tab.
        /// </summary>
        private void LogFailedFile(string path, string reason)
        {
            lock(_failedFiles) _failedFiles.Add(path + "\t" + reason);
            Log.WriteLine(LogLevel.Info, LogName, "{0}" + "\t" + "Failed reading file" + "\t" + "{1}" + "\t" + "{2}", GetType().Name, path, reason);
        }

        /// <summary>
        /// Builds one file item, or returns null for sidecars and for files outside the date
        /// filters, in which case failInfo is Filtered. Attributes come from property providers and
        /// the sidecar; a shared property set is found or created under the store's writer lock and
        /// extended with missing properties, and only then are the values assigned to the new item.
        /// </summary>
        protected FileSystemFile CreateFile(FileSystemFolder folder, string url, bool filterActivated, DateTime modificationFilter, DateTime creationFilter, DateTime accessFilter, out String failInfo)
        {
            failInfo = String.Empty;

            var file = new FileInfo(url);
            if(!file.Exists)
            {
                throw new ArgumentException(StringResourceManager.Instance.FormatStringWithArgs(StringResource.Strings.FileNotFound, url), "url");
            }

            HmiFileType hmiFileType = HmiFileHandler.GetHmiFileType(url);
            // Any file HmiFileHandler recognises, and any name ending in .hmi in any letter case,
            // is treated as a sidecar and yields no item.
            if(hmiFileType != HmiFileType.None || (hmiFileType == HmiFileType.None && url.EndsWith(".hmi", StringComparison.InvariantCultureIgnoreCase)))
            {
                // This is an HMI file. HMI files are handled in the creation of the file, as they define directories
                return null;
            }

            string description = string.Empty;

            var fileSources = new HashSet<string>();
            // Keys are Property objects from providers and plain strings from the sidecar; later
            // steps handle the two kinds separately.
            var attributes = new Hashtable();

            // Provider analysis runs only when analysis was requested and the manager loaded. A
            // failing provider is logged and the rest still run; Hashtable.Add throws on a key
            // already present, which ends that provider's loop.
            if (_analyze && _filePropertiesManager != null)
            {
                try
                {
                    IList<IFilePropertyProvider> analyzers = _filePropertiesManager.GetProviders(url);

                    foreach(IFilePropertyProvider analyzer in analyzers) {
                        try
                        {
                            IDictionary<Property, object> analyzedProperties = analyzer.GetProperties(url);
                            foreach (var keyToValue in analyzedProperties)
                            {
                                attributes.Add(keyToValue.Key, keyToValue.Value);
                            }
                        }
                        catch(Exception ex)
                        {
                            Log.WriteLine( LogLevel.Warn, LogName, "Failed analyzing file '{0}' with provider '{1}'", url, analyzer.GetType(), ex );
                        }
                    }
                }
                catch(Exception ex)
                {
                    Log.WriteLine(LogLevel.Warn, LogName, "Failed analyzing file '{0}'", url, ex);
                }
            }
            // File-system times in UTC are the defaults that sidecar dates may replace.
            DateTime origCreatedDate = file.CreationTime.ToUniversalTime();
            DateTime origModifiedDate = file.LastWriteTime.ToUniversalTime();

            string version = string.Empty;
            string feedbackComments = string.Empty;
            // Check if there's a hmi file for the file to load the description
            if(LongPathFile.Exists(url + ".hmi"))
            {
                try
                {
                    // The third argument is true only in HmiProperties mode.
                    IDictionary hmiProperties = HmiFileHandler.GetFileAttributes(url + ".hmi", _hideInternalProperties, (_propertyType == HmiPropertiesType.HmiProperties));
                    if(_propertyType == HmiPropertiesType.HmiProperties)
                    {
                        if(hmiProperties.Contains("TimeCreated"))
                        {
                            object value = hmiProperties["TimeCreated"];
                            // Only string values are parsed. A parse failure resets the date to
                            // the file-system time, because TryParse leaves DateTime.MinValue in
                            // the out variable.
                            if(value != null && value is string && !DateTime.TryParse(value.ToString(), out origCreatedDate))
                            {
                                origCreatedDate = file.CreationTime.ToUniversalTime();
                            }
                        }
                        if(hmiProperties.Contains("TimeModified"))
                        {
                            object value = hmiProperties["TimeModified"];
                            if(value != null && value is string && !DateTime.TryParse( value.ToString(), out origModifiedDate))
                            {
                                origModifiedDate = file.LastWriteTime.ToUniversalTime();
                            }
                        }
                    }
                    if (_propertyType == HmiPropertiesType.HmiProperties)
                    {
                        // The version fields are removed from the dictionary so they become the
                        // item's Version and VersionComments rather than ordinary properties.
                        if (hmiProperties.Contains("HW_Version"))
                        {
                            version = hmiProperties["HW_Version"] as String;
                            hmiProperties.Remove("HW_Version");
                        }
                        if (hmiProperties.Contains("HW_VersionComment"))
                        {
                            feedbackComments = hmiProperties["HW_VersionComment"] as String;
                            hmiProperties.Remove("HW_VersionComment");
                        }
                    }

                    // Remaining sidecar entries join the attributes with HW_ and HW-space prefixes
                    // stripped; Rights is dropped.
                    foreach(DictionaryEntry propertyDictEntry in hmiProperties)
                    {
                        string propertyName = propertyDictEntry.Key.ToString();
                        string propertyValue = propertyDictEntry.Value.ToString();
                        
                        if (string.Compare(propertyName, "Rights", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            continue;
                        }

                        if(propertyName.StartsWith("HW ") || propertyName.StartsWith("HW_"))
                        {
                            propertyName = propertyName.Substring(3);
                        }
                        // A key already present makes Add throw, and the empty catch below then
                        // drops the remaining sidecar entries while keeping those already added.
                        attributes.Add(propertyName, propertyValue);
                    }

                    // The description is taken only in HmiProperties mode; otherwise it stays an
                    // ordinary property.
                    if ( (_propertyType == HmiPropertiesType.HmiProperties) && attributes.ContainsKey("Description") )
                    {
                        description = attributes["Description"].ToString();
                    }
                }
                catch {}
            }                 

            // Access time is passed as DateTime.MinValue, so the access condition always holds and
            // only creation and modification decide. For example, with only modificationFilter
            // set, a file whose modification time is at or before it is dropped.
            if(FileNeedsToBeFiltered(filterActivated, origCreatedDate, origModifiedDate, DateTime.MinValue, creationFilter, modificationFilter, accessFilter))
            {
                failInfo = "Filtered";
                return null;
            }

            FileSystemFile result = null;

            if(attributes != null)
            {
                var inheritedProperties = new List<InfoItemProperty>(attributes.Count);

                var valueToProperty = new Dictionary<InfoItemProperty, object>(attributes.Count);

                InfoItemPropertySet propertySetForFile;
                Dictionary<InfoItemProperty, string> missingToPropertySet = new Dictionary<InfoItemProperty, string>();
                // Property sets are shared by the parallel file loop, so the set is looked up,
                // created and extended under the store's writer lock; -1 waits without a timeout.
                _infoStore.PropertySetsRWLock.AcquireWriterLock(-1);
                try
                {
                    foreach(DictionaryEntry propertyDictEntry in attributes)
                    {
                        if(propertyDictEntry.Key is Property)
                        {
                            // Collects each distinct provider source among the Property keys.
                            if(!fileSources.Contains(((Property) propertyDictEntry.Key).Source))
                            {
                                fileSources.Add(((Property) propertyDictEntry.Key).Source);
                            }
                        }
                    }

                    // The set key lists the sources: File for sidecar-only attributes, or File (A,
                    // B) for providers with sources A and B in the HashSet's order. Files with the
                    // same mix of sources therefore share one set.
                    string propertySetValue = "File";
                    if(fileSources.Count > 0)
                    {
                        propertySetValue += " (";
                        foreach(string source in fileSources)
                        {
                            propertySetValue += source + ", ";
                        }
                        propertySetValue = propertySetValue.TrimEnd(',', ' ') + ")";
                    }

                    object uniqueProperty = propertySetValue;
                    //Utilize existing property set if exists
                    var customInfoStore = (FileSystemInfoStore)_infoStore;
                    var valueToPropertySetTable = customInfoStore.PropertyValueToPropertySet;
                    // The cache table is locked around the lookup and insert, so concurrent files
                    // with the same key create only one set.
                    lock(valueToPropertySetTable)
                    {
                        if(!customInfoStore.PropertyValueToPropertySet.TryGetValue(uniqueProperty, out propertySetForFile))
                        {
                            var defaultPropertiesCounter = 0;
                            // A new file set starts from Clone() of each default document
                            // property.
                            var propertiesForFile = new InfoItemProperty[_infoStore.DefaultDocumentPropertySet.Properties.Length];
                            foreach(InfoItemProperty p in _infoStore.DefaultDocumentPropertySet.Properties)
                            {
                                propertiesForFile[defaultPropertiesCounter] = p.Clone();
                                defaultPropertiesCounter++;
                            }
                            propertySetForFile = _infoStore.CreatePropertySet(propertiesForFile, false, customInfoStore.CreatePropertySetCompositeType(propertySetValue));
                            customInfoStore.PropertyValueToPropertySet[uniqueProperty] = propertySetForFile;
                        }
                    }

                    // Working copies of the set's properties, matched by name without regard to
                    // case and by display name exactly, so attributes can be checked against them
                    // and against each other.
                    var dictPropsByDisplayName = new Dictionary<string, InfoItemProperty>(propertySetForFile.Count);
                    var dictPropsByName = new Dictionary<string, InfoItemProperty>(propertySetForFile.Count, StringComparer.InvariantCultureIgnoreCase);

                    //Retrieve existing properties
                    foreach(var existingProp in propertySetForFile)
                    {
                        var clonedProp = existingProp.Clone();
                        dictPropsByDisplayName[existingProp.DisplayName] = clonedProp;
                        dictPropsByName.Add(existingProp.Name, clonedProp);
                    }

                    //Create new properties and add to the set
                    foreach(DictionaryEntry attribute in attributes)
                    {
                        var propType = PropertyType.Text;
                        string propName;
                        string propDispName;
                        Property prop = null;
                        // String keys come from the sidecar and use their name as the display
                        // name; Property keys come from providers, and any other key type is
                        // ignored.
                        if(attribute.Key is string) 
                        {
                            propName = (string)attribute.Key;
                            propDispName = propName;
                        }
                        else if(attribute.Key is Property)
                        {
                            prop = (Property)attribute.Key;
                            if(!fileSources.Contains(prop.Source))
                            {
                                fileSources.Add(prop.Source);
                            }
                            // Provider properties carry their source in the name, for example
                            // Author from source Office becomes Author (Office), so different
                            // providers do not clash.
                            propName = prop.Name + " (" + prop.Source + ")";
                            propDispName = prop.DisplayName + " (" + prop.Source + ")";
                        }
                        else
                        {
                            continue;
                        }

                        // A sidecar attribute named like Name, Url, Version or the open-command
                        // URL is typed as Text whatever its value looks like.
                        bool isFundamentalProperty = (string.Compare(propName, InfoItemProperty.NamePropertyDisplayName, StringComparison.InvariantCultureIgnoreCase) == 0
                                                        || string.Compare(propName, InfoItemProperty.UrlPropertyDisplayName, StringComparison.InvariantCultureIgnoreCase) == 0
                                                        || string.Compare(propName, InfoItemProperty.VersionPropertyDisplayName, StringComparison.InvariantCultureIgnoreCase) == 0
                                                        || string.Compare(propName, InfoItemProperty.UrlForOpenCommandPropertyDisplayName, StringComparison.InvariantCultureIgnoreCase) == 0);

                        if(attribute.Key is string)
                        {
                            if(isFundamentalProperty)
                            {
                                propType = PropertyType.Text;
                            }
                            else
                            {
                                propType = attribute.Value.IsDate() ? PropertyType.DateTime : PropertyType.Text;
                            }
                        }
                        else if(attribute.Key is Property)
                        {
                            propType = GetPropertyType(prop, attribute.Value);
                        }

                        // The name and url properties cannot have more than 1 version
                        if(propDispName == InfoItemProperty.NamePropertyDisplayName ||
                        propDispName == InfoItemProperty.UrlPropertyDisplayName ||
                        propDispName == InfoItemProperty.VersionPropertyDisplayName ||
                        propDispName == InfoItemProperty.UrlForOpenCommandPropertyDisplayName)
                        {
                            // Such a display name gets a suffix, for example Name becomes Name 1,
                            // so it does not clash with the built-in property's display name.
                            propDispName = propName + " 1";
                        }

                        int i = 1;
                        string realPropName = propName;
                        // If a property with the same name exists with another type and is not a
                        // built-in one, a counter is appended until the name is free or the types
                        // match; for example, a DateTime Created meeting a Text Created becomes
                        // Created1, then Created2.
                        while(dictPropsByName.ContainsKey(realPropName) &&
                        (dictPropsByName[realPropName].PropertyType != propType &&
                        dictPropsByName[realPropName].DisplayName != InfoItemProperty.NamePropertyDisplayName &&
                        dictPropsByName[realPropName].DisplayName != InfoItemProperty.UrlPropertyDisplayName &&
                        dictPropsByName[realPropName].DisplayName != InfoItemProperty.VersionPropertyDisplayName &&
                        dictPropsByName[realPropName].DisplayName != InfoItemProperty.UrlForOpenCommandPropertyDisplayName))
                        {
                            realPropName = propName + i++;
                        }
                        
                        InfoItemProperty newProperty;
                        if(dictPropsByName.TryGetValue(realPropName, out newProperty) || newProperty == null)
                        {
                            // The property is recorded in inheritedProperties for adding to the
                            // set, and in both lookup tables so later attributes see it.
                            newProperty = new InfoItemProperty(realPropName, propDispName, string.Empty, propType, true, true, true, false, null, false, true, false, false);
                            inheritedProperties.Add(newProperty);
                            dictPropsByDisplayName[newProperty.DisplayName] = newProperty;
                            dictPropsByName[newProperty.Name] = newProperty;
                        }

                        object newValue = attribute.Value;
                        // Only a value for the Name display name is rewritten; all other values
                        // pass through unchanged.
                        if(newProperty.DisplayName == InfoItemProperty.NamePropertyDisplayName)
                        {
                            //logic to fix invalid file names -> add unique correction so that file system transfer doesnt fail
                            newValue = _infoStore.GetLegalNameForItem(typeof(FileSystemFile), folder, newValue.ToString(), true, null);
                        }

                        //These properties have special behavior. Do not set them. They are being set somewhere else
                        if(newProperty.Name != InfoItemProperty.NamePropertyName &&
                        newProperty.Name != InfoItemProperty.UrlPropertyName &&
                        newProperty.Name != InfoItemProperty.VersionPropertyName &&
                        newProperty.Name != InfoItemProperty.UrlForOpenCommandPropertyName)
                        {
                            // Values are keyed by property, so a later attribute that maps to the
                            // same property replaces the earlier value.
                            valueToProperty[newProperty] = newValue;
                        }
                    }

                    //ensure they are in the propertyset
                    AddAllMissingPropertiesToPropertySet(propertySetForFile, inheritedProperties, missingToPropertySet);
                }
                finally
                {
                    // The writer lock is released even when building the properties throws.
                    _infoStore.PropertySetsRWLock.ReleaseWriterLock();
                }

                // Now that all properties are in the property set, assign the values
                InfoItemPropertySetCollection sets = folder.ChildrenPropertySets;
                // Files in the same folder run in parallel and share its child property sets, so
                // the check and the add happen under the collection's lock.
                lock(sets)
                {
                    if(!folder.ChildrenPropertySets.Contains(propertySetForFile))
                    {
                        folder.ChildrenPropertySets.Add(propertySetForFile);
                    }
                }
                // The item takes the dates after any sidecar replacement, the file-system length,
                // and the description and version fields read above.
                result = new FileSystemFile(folder, url, origCreatedDate, origModifiedDate, file.Length, propertySetForFile) { Description = description, VersionComments = feedbackComments, Version = version };

                foreach(KeyValuePair<InfoItemProperty, object> propertyValuePair in valueToProperty)
                {
                    InfoItemProperty currentProperty;
                    // Each held property is resolved to its instance in the final set: used
                    // directly if it already belongs there, through the name stored in
                    // missingToPropertySet if it was added, otherwise by its own name.
                    if(ReferenceEquals(propertyValuePair.Key.InfoItemPropertySet, propertySetForFile))
                    {
                        currentProperty = propertyValuePair.Key;
                    }
                    else if(missingToPropertySet.ContainsKey(propertyValuePair.Key))
                    {
                        currentProperty = propertySetForFile[missingToPropertySet[propertyValuePair.Key]];
                    }
                    else
                    {
                        currentProperty = propertySetForFile[propertyValuePair.Key.Name];
                    }

                    if(currentProperty.PropertyType == PropertyType.DateTime)
                    {
                        try
                        {
                            // DateTime values are stored in UTC; a value that is not a DateTime,
                            // such as a date still held as a sidecar string, makes the cast throw
                            // and is stored unchanged.
                            result.Properties[currentProperty] = ( (DateTime)propertyValuePair.Value ).ToUniversalTime();
                        }
                        catch
                        {
                            result.Properties[currentProperty] = propertyValuePair.Value;
                        }
                    }
                    else
                    {
                        result.Properties[currentProperty] = propertyValuePair.Value;
                    }
                }
            }
            SecurityDescriptor descriptor;
            //if current user doesn't have write pnp to update security, doesn't matter
            try
            {
                // Any failure while reading the owner, such as lacking rights to read the
                // descriptor, is ignored and leaves the owner unset.
                descriptor = SecurityDescriptor.GetFileSecurity(url, SECURITY_INFORMATION.OWNER_SECURITY_INFORMATION);
                // In FilePhysicalProperties mode the descriptor's owner replaces any value; in
                // HmiProperties mode it only fills an empty owner, and in both modes only if the
                // set has an owner property.
                if (_propertyType == HmiPropertiesType.FilePhysicalProperties || result.Properties[FileSystemInfoStore.OwnerProperty.Name] == null)
                {
                    if (result.PropertySet.ContainsKey(FileSystemInfoStore.OwnerProperty.Name))
                    {
                        result.SetPropertyValue(FileSystemInfoStore.OwnerProperty.Name, descriptor.Owner.CanonicalName);
                    }
                }
            }
            catch
            {                
            }
            return result;
        }

        /// <summary>
        /// Maps provider property types onto item property types, with Binary becoming File; any
        /// other type falls back to DateTime or Text by inspecting the value.
        /// </summary>
        private static PropertyType GetPropertyType(Property property, object value)
        {
            switch(property.Type)
            {
                case Talnelio.Common.MetadataProvider.PropertyType.Number:
                    return PropertyType.Number;
                case Talnelio.Common.MetadataProvider.PropertyType.Date:
                    return PropertyType.DateTime;
                case Talnelio.Common.MetadataProvider.PropertyType.Boolean:
                    return PropertyType.Boolean;
                case Talnelio.Common.MetadataProvider.PropertyType.Binary:
                    return PropertyType.File;
                case Talnelio.Common.MetadataProvider.PropertyType.String:
                    return PropertyType.Text;
                default:
                    return value.IsDate() ? PropertyType.DateTime : PropertyType.Text;
            }
        }

        /// <summary>
        /// Returns true, meaning the file is dropped, only when filtering is on and each filter
        /// that is set has the file's time at or before it; a filter at DateTime.MinValue counts as
        /// met. With creation and modification filters both set, a file created before the first
        /// but modified after the second is kept.
        /// </summary>
        private static bool FileNeedsToBeFiltered(bool filterActivated, DateTime fileCreationTime, DateTime fileModificationTime, DateTime fileAccessTime, DateTime creationFilter, DateTime modificationFilter, DateTime accessFilter)
        {
            if(filterActivated)
            {
                if(fileCreationTime <= creationFilter || creationFilter == DateTime.MinValue)
                {
                    if(fileModificationTime <= modificationFilter || modificationFilter == DateTime.MinValue)
                    {
                        if(fileAccessTime <= accessFilter || accessFilter == DateTime.MinValue)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        protected override void ConcreteRetryReadingItem(IEnumerable<CompositeInfoItem> composite)
        {
        }

        /// <summary>
        /// Returns a copy of the current failure list, mixing bare paths with path-tab-reason
        /// entries.
        /// </summary>
        public string[] FailedFiles
        {
            get
            {
                return _failedFiles.ToArray();
            }
        }

        /// <summary>
        /// Sidecar key whose value picks a folder's shared property set; it is matched
        /// case-sensitively.
        /// </summary>
        private const string UNIQUEPROPERTYNAME = "DocumentType";

        /// <summary>
        /// Null when construction failed in ConcreteReadAll; CreateFile then skips provider
        /// analysis.
        /// </summary>
        private FilePropertyProviderManager _filePropertiesManager;
    }
}

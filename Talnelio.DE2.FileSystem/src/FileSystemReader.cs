/*
 * Builds an in-memory tree of folders and files for a directory on disk, either as a new root or
 * by adding missing children to a folder that already exists. ConcreteReadAll starts a full read
 * through ReadFileSystem. ReadFileSystem lists every subdirectory and file first, creates the
 * folders one at a time so each can find its parent by path, and then creates the files in
 * parallel through ReadFile and CreateFile. CreateFile asks metadata providers for extra
 * properties and groups files that share a mix of provider sources into one property set, which is
 * cached in the store. Most per-item failures go into _failedFiles rather than being thrown, and
 * progress and cancellation go through the thread's current command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Win32Security;
using Talnelio.Common.Commands;
using Talnelio.Common.IO;
using Talnelio.Common.Interop.WinApi;
using Talnelio.Common.LongPath;
using Talnelio.Common.MetadataProvider;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.FileSystem.MessageBoxes;
using Talnelio.DE2.FileSystem.Security;
using Strings = Talnelio.DE2.Common.StringResource.Strings;
using PropertyType = Talnelio.DE2.BusinessLogic.PropertyType;

namespace Talnelio.DE2.FileSystem
{
    /// <summary>
    /// Reader for a local or long-path directory tree. The date filters and the analyze flag are
    /// fixed at construction and apply to every read made by this instance.
    /// </summary>
    public class FileSystemReader : BaseFileSystemReader
    {
        /// <summary>
        /// Stays null when its constructor throws in ConcreteReadAll; CreateFile then skips
        /// provider analysis for every file.
        /// </summary>
        private FilePropertyProviderManager _filePropertiesManager;

        /// <summary>
        /// Passes empty url and root name, no analysis and no date filters, so a path must be
        /// supplied some other way before reading.
        /// </summary>
        public FileSystemReader(InfoStore store) : this(store, string.Empty, string.Empty, false)
        { }

        /// <summary>
        /// Passes DateTime.MinValue for all three filters, which ReadFileSystem treats as "filter
        /// not set".
        /// </summary>
        public FileSystemReader(InfoStore store, string url, string rootName, bool analyze)
            : this(store, url, rootName, analyze, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue)
        {
        }

        /// <summary>
        /// Each filter left at DateTime.MinValue is inactive; with all three inactive, ReadFile
        /// reads every file without date checks.
        /// </summary>
        public FileSystemReader(InfoStore infoStore, string url, string rootName, bool analyze,
            DateTime modificationFilter, DateTime creationFilter, DateTime accessFilter)
            : base(infoStore)
        {
            _url = url;
            _rootName = rootName;
            _analyze = analyze;
            _modificationFilter = modificationFilter;
            _creationFilter = creationFilter;
            _accessFilter = accessFilter;

            // Only stores of the file-system type get their enumerator type; the cast would fail
            // on any other store type.
            if (infoStore.InfoStoreType == InfoStoreType.FileSystem)
                ((FileSystemInfoStore)infoStore).EnumType = HmiFileHandler.GetHmiEnumeratorType();
        }

        /// <summary>
        /// Performs a full read of _url as a brand-new root and returns it as a one-element array,
        /// or null when the read was stopped or came back empty.
        /// </summary>
        protected override IRootCompositeInfoItem[] ConcreteReadAll()
        {
            List<string> failedFilesLocal;
            InfoItemCollection newItemsLocal, itemsToDeleteLocal;
            // A failure here is only logged, so the read still goes ahead without provider
            // metadata.
            try
            {
                _filePropertiesManager = new FilePropertyProviderManager();
            }
            catch (Exception ex)
            {
                Talnelio.Common.Log.WriteLine(LogLevel.Warning, LogName, "Failed loading metadata providers manager", ex);
            }
            // A null existing folder tells ReadFileSystem to build a new root folder instead of
            // adding to an existing one.
            _root = (FileSystemRootFolder)ReadFileSystem(null, _url, out failedFilesLocal,
                out newItemsLocal, out itemsToDeleteLocal,
                _modificationFilter, _creationFilter, _accessFilter);

            _failedFiles = failedFilesLocal;

            // A null root comes from cancellation, denied access, thread abort or a stop signal
            // during the file pass, because other failures throw. If the store then has no roots
            // at all, its type is marked as unknown.
            if (_root == null)
            {
                if (InfoStore.Roots.Count == 0)
                {
                    InfoStore.InfoStoreType = InfoStoreType.UnknownFileSystemType;
                }

                Talnelio.Common.Log.WriteLine(LogLevel.Warning, "TransactionsLog",
                                             "FileSystem\tRead was stopped.");

                return null;
            }

            // The logged count covers both the items read and the failures. For example, 120
            // descendants and 3 failures are logged as 123.
            Talnelio.Common.Log.WriteLine(LogLevel.Warning, "TransactionsLog", "FileSystem\tRead root {0}\t{1}",
                                         _url, _root.NumDescendants + failedFilesLocal.Count);

            if (failedFilesLocal.Count > 0)
            {
                Talnelio.Common.Log.WriteLine(LogLevel.Warning, "TransactionsLog", "FileSystem\tFailures in read root {0}\t-{1}",
                                             _url, failedFilesLocal.Count);
            }

            return new[]{_root};
        }

        /// <summary>
        /// Shared worker for full reads and rescans. When existingFolder is null a new root is
        /// created and every entry counts as new. Otherwise existing children are reused, and only
        /// the items this call creates are reported through newItems. Returns null on cancellation,
        /// thread abort or denied access.
        /// </summary>
        protected override FileSystemFolder ReadFileSystem(FileSystemFolder existingFolder, string url, out List<string> failedItems,
            out InfoItemCollection newItems,
           out InfoItemCollection itemsToDelete, DateTime modificationFilter,
            DateTime creationFilter, DateTime accessFilter)
        {
            var readingNewRoot = existingFolder == null;
            failedItems = new List<string>();

            // Out parameters cannot be used inside the Parallel.ForEach lambda below, so this
            // local refers to the same collection and is the one the file workers add to.
            var localNewItems = new InfoItemCollection();
            newItems = localNewItems;
            itemsToDelete = new InfoItemCollection();

            if (url == null)
            {
                throw new ArgumentNullException("url");
            }

            // A missing directory is an error only when reading a new root; on a rescan the folder
            // may have been removed, so the caller just gets null.
            if (!LongPathDirectory.Exists(url))
            {
                if (readingNewRoot)
                {
                    throw new ArgumentException("Invalid directory", "url");
                }
                return null;
            }

            var currCmd = CommandManager.ThreadCommand;
            if (currCmd != null && currCmd.RequiresProgressStatusIndicator)
            {
                currCmd.CurrentSubIndicator.Update(0, "Counting files...");
            }

            string[] directories;
            string[] files;
            var callPoint = String.Empty;
            // callPoint records which of the two listings was running, so the log and the
            // exception can name it if one of them throws.
            try
            {
                callPoint = "directories";
                // Both listings are fully materialised up front so that their lengths give the
                // progress total. Only the directory listing is asked to ignore inaccessible
                // entries; the file listing is given no such option.
                directories = LongPathDirectory.EnumerateDirectoriesRecursive(url, "*.*", System.IO.SearchOption.AllDirectories, Talnelio.Common.LongPath.Errors.IgnoreInaccessible).ToArray();
                callPoint = "files";
                files = LongPathDirectory.EnumerateFilesRecursive(url, "*.*", System.IO.SearchOption.AllDirectories).ToArray();
            }
            catch (Exception ex)
            {
                // A thread abort is treated as a silent stop rather than an error.
                if (ex is ThreadAbortException)
                    return null;

                if (ex is UnauthorizedAccessException)
                {
                    Talnelio.Common.Log.WriteLine(LogLevel.Error, this,
                        string.Format("Could not read path {0} due to insufficient permissions. Please check that the user has at least read permissions on the selected directory tree.", url), ex);
                    // On denied access the user is shown a message and the read returns null
                    // instead of throwing.
                    MessageBoxManager.Instance.Show(null, "FileSystemPermissionDenied", null);
                    return null;
                }

                Talnelio.Common.Log.WriteLine(LogLevel.Error, this,
                    string.Format("Unexpected error occur while processing. Path - {0}. Desc - {1}", url, callPoint), ex);
                throw new ArgumentException(
                  "Failed getting a directory list for " + callPoint + " at " + url, "url");
            }

            // Denominator for the progress fraction. When it is zero, neither loop runs, so there
            // is no division.
            var totalItems = directories.Length + files.Length;

            // Maps a path without a trailing backslash to its folder object. It is filled during
            // the sequential directory pass and only read during the parallel file pass, which
            // lets the workers share it without a lock.
            var urlsToFolders = new Dictionary<string, FileSystemFolder>(directories.Length);

            FileSystemFolder retVal;
            if (readingNewRoot)
            {
                var dirInfo = new LongPathDirectoryInfo(url);

                retVal = new FileSystemRootFolder(RootFolderType.FileSystem, _rootName, (FileSystemInfoStore)_infoStore, url);
                // Modified
                var lwt = dirInfo.LastWriteTime;
                // The last write time becomes the Modified property. It is converted to UTC before
                // sub-second precision is dropped, so stored times compare at whole-second
                // precision.
                retVal.Properties[FileSystemInfoStore.ModifiedProperty.Name] = GetUTCDateTimeIgnoringMilliSecond(lwt.ToUniversalTime());

                // Creation
                var ct = dirInfo.CreationTime;
                retVal.Properties[FileSystemInfoStore.CreatedProperty.Name] = GetUTCDateTimeIgnoringMilliSecond(ct.ToUniversalTime());

                // Each attribute flag sits in its own try, so if one flag fails to read, only that
                // property is left unset; the others are still filled.
                try
                {
                    try
                    {
                        retVal.Properties[FileSystemInfoStore.IsHiddenProperty.Name] = (dirInfo.Attributes & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden;
                    }
                    catch
                    {
                    }

                    try
                    {
                        retVal.Properties[FileSystemInfoStore.IsCompressedProperty.Name] = (dirInfo.Attributes & System.IO.FileAttributes.Compressed) == System.IO.FileAttributes.Compressed;
                    }
                    catch
                    {
                    }

                    try
                    {
                        retVal.Properties[FileSystemInfoStore.IsArchivedProperty.Name] = (dirInfo.Attributes & System.IO.FileAttributes.Archive) == System.IO.FileAttributes.Archive;
                    }
                    catch
                    {
                    }
                }
                catch
                {
                }

                ((FileSystemInfoStoreSecurity)_infoStore.InfoStoreSecurity).SetSecurityInfo(retVal);
            }
            else
            {
                retVal = existingFolder;
            }

            // Strips one trailing backslash so the root key matches the parent path cut from child
            // paths. For example, "C:\data\" is stored as "C:\data", which is what "C:\data\sub"
            // yields below.
            var inPath = url.EndsWith("\\") ? url.Substring(0, url.Length - 1) : url;
            urlsToFolders.Add(inPath, retVal);

            var itemsHandled = 0;

            // Resets the shared failure list for this read. The list returned through failedItems
            // and exposed by FailedFiles is the one created here.
            _failedFiles = new List<string>(0);
            // Folders created by this rescan. Files inside them are not reported separately in
            // newItems, because their new parent folder is already reported.
            var newFolders = new Dictionary<FileSystemFolder, FileSystemFolder>(directories.Length);
            foreach (var directoryUrl in directories)
            {
                if (directoryUrl.Length == 0)
                    continue;

                try
                {
                    // Update interface
                    if (Interlocked.Increment(ref itemsHandled) % 20 == 0
                        && currCmd != null && currCmd.RequiresProgressStatusIndicator)
                    {
                        if (currCmd.CurrentSubIndicator.StopSignaled)
                            return null;

                        currCmd.CurrentSubIndicator.Update(0.1 + (0.9 * itemsHandled / totalItems),
                            "Processing folder: " + directoryUrl);
                    }

                    // The parent path is everything before the last backslash. For example,
                    // "C:\data\a\b" gives "C:\data\a".
                    var parentFolderUrl = directoryUrl.Substring(0, directoryUrl.LastIndexOf('\\'));

                    FileSystemFolder parent;
                    // A folder can only be attached if its parent was already registered, so this
                    // relies on parents coming before their children in the directory list. An
                    // orphan is logged and skipped, and so are all of its descendants.
                    if (!urlsToFolders.TryGetValue(parentFolderUrl, out parent))
                    {
                        if (!_failedFiles.Contains(directoryUrl))
                        {
                            LogFailedFile(directoryUrl, "Internal error - parent folder not processed");
                        }
                        continue;
                    }

                    FileSystemFolder thisFolder;
                    // On a rescan, a child already at this path that is a folder is reused as it
                    // is. Only missing folders, or paths held by something other than a folder,
                    // get a new object.
                    if (readingNewRoot || !(parent[directoryUrl] is FileSystemFolder))
                    {
                        var infoItemProperties = new List<InfoItemProperty>();
                        var folderPropertySet = _infoStore.DefaultCompositePropertySet;
                        var set = new HashSet<string>();
                        // Starts from clones of the store's default composite properties, so the
                        // shared definitions are not modified by this folder.
                        foreach (var currProp in folderPropertySet)
                        {
                            infoItemProperties.Add(currProp.Clone());
                            set.Add(currProp.Name);
                        }

                        var folderPropertiesCompositeTypeName = "FSFolder";
                        // All folders share a single "FSFolder" property set, cached in the
                        // store's map. The first folder creates it, and later folders only add any
                        // default properties it is still missing.
                        if (((FileSystemInfoStore)_infoStore).PropertyValueToPropertySet.ContainsKey(folderPropertiesCompositeTypeName))
                        {
                            folderPropertySet = ((FileSystemInfoStore)_infoStore).PropertyValueToPropertySet[folderPropertiesCompositeTypeName];

                            BaseFileSystemReader.AddAllMissingPropertiesToPropertySet(folderPropertySet, infoItemProperties);
                        }
                        else
                        {
                            folderPropertySet = _infoStore.CreatePropertySet(infoItemProperties,
                                false,
                                ((FileSystemInfoStore)_infoStore).CreatePropertySetCompositeType(folderPropertiesCompositeTypeName));

                            ((FileSystemInfoStore)_infoStore).PropertyValueToPropertySet[folderPropertiesCompositeTypeName] = folderPropertySet;
                        }

                        // Switched on before the folder is built, and checked again after the
                        // security step, so that it is on when this iteration ends.
                        _infoStore.AutoCalcNameUrl = true;

                        thisFolder = new FileSystemFolder((FileSystemInfoStore)_infoStore, parent, directoryUrl, null, folderPropertySet);

                        // Modified
                        var lwt = Talnelio.Common.LongPath.LongPathDirectory.GetCreationAccessAndModifiedDates(directoryUrl)[2];
                        // As for the root, the date is converted to UTC first and then
                        // truncated.
                        thisFolder.Properties[FileSystemInfoStore.ModifiedProperty.Name] = GetUTCDateTimeIgnoringMilliSecond(lwt.ToUniversalTime());

                        // Creation
                        var ct = Talnelio.Common.LongPath.LongPathDirectory.GetCreationAccessAndModifiedDates(directoryUrl)[0];
                        thisFolder.Properties[FileSystemInfoStore.CreatedProperty.Name] = GetUTCDateTimeIgnoringMilliSecond(ct.ToUniversalTime());

                        try
                        {
                            System.IO.FileAttributes attributes = LongPathDirectory.GetDirectoryAttributes(directoryUrl);

                            try
                            {
                                thisFolder.Properties[FileSystemInfoStore.IsHiddenProperty.Name] = (attributes & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden;
                            }
                            catch
                            {
                            }

                            try
                            {
                                thisFolder.Properties[FileSystemInfoStore.IsCompressedProperty.Name] = (attributes & System.IO.FileAttributes.Compressed) == System.IO.FileAttributes.Compressed;
                            }
                            catch
                            {
                            }

                            try
                            {
                                thisFolder.Properties[FileSystemInfoStore.IsArchivedProperty.Name] = (attributes & System.IO.FileAttributes.Archive) == System.IO.FileAttributes.Archive;
                            }
                            catch
                            {
                            }
                        }
                        catch
                        {
                        }

                        ((FileSystemInfoStoreSecurity)_infoStore.InfoStoreSecurity).SetSecurityInfo(thisFolder);

                        if (!_infoStore.AutoCalcNameUrl)
                        {
                            _infoStore.AutoCalcNameUrl = true;
                        }

                        // Only rescans report new folders; on a new root the whole tree is new
                        // anyway.
                        if (!readingNewRoot)
                        {
                            newItems.Add(thisFolder);
                            newFolders.Add(thisFolder, thisFolder);
                        }
                    }
                    else
                    {
                        thisFolder = parent[directoryUrl] as FileSystemFolder;
                    }

                    // Registers the folder so its children can find it. A duplicate path makes Add
                    // throw, and the catch below records it as a failed folder.
                    urlsToFolders.Add(directoryUrl, thisFolder);
                }
                catch (Exception ex)
                {
                    Talnelio.Common.Log.WriteLine(LogLevel.Warning, LogName, "Error while creating folder " + directoryUrl, (object)ex);
                    _failedFiles.Add(directoryUrl);
                }

            } // foreach (var directoryUrl in directories)

            // Any filter that differs from DateTime.MinValue turns on date filtering in ReadFile.
            var filterActivated = (creationFilter != DateTime.MinValue
                || modificationFilter != DateTime.MinValue
                || accessFilter != DateTime.MinValue);

            // Files are created concurrently. The shared state they touch is _failedFiles and
            // localNewItems, each guarded by a lock on itself, and urlsToFolders, which is only
            // read here. Returning on a stop request ends only the current item.
            Parallel.ForEach(files, fileUrl =>
            {
                // Update interface
                if (Interlocked.Increment(ref itemsHandled) % 20 == 0
                    && currCmd != null && currCmd.RequiresProgressStatusIndicator)
                {
                    if (currCmd.CurrentSubIndicator.StopSignaled)
                        return;

                    currCmd.CurrentSubIndicator.Update(0.1 + (0.9 * itemsHandled / totalItems),
                                                       "Processing file: " + fileUrl);
                }
                
                ReadFile(url, modificationFilter, creationFilter, accessFilter, newFolders, readingNewRoot, localNewItems,
                    currCmd, fileUrl, filterActivated, urlsToFolders);
            });

            // Turns any stop request seen during the parallel pass into a null result, so a partly
            // built tree is not returned.
            if (currCmd != null && currCmd.RequiresProgressStatusIndicator && currCmd.CurrentSubIndicator.StopSignaled)
                return null;

            failedItems = _failedFiles;

            return retVal;
        }

        /// <summary>
        /// Worker for one file, run concurrently. It applies the date filters, finds the parent
        /// folder by path, and either reuses an existing file item or creates a new one. Every
        /// exception is caught and recorded in _failedFiles, so no failure reaches
        /// Parallel.ForEach.
        /// </summary>
        private void ReadFile(string url, DateTime modificationFilter, DateTime creationFilter, DateTime accessFilter, 
            Dictionary<FileSystemFolder, FileSystemFolder> newFolders, 
            bool readingNewRoot, 
            InfoItemCollection localNewItems, 
            Command currCmd, 
            string fileUrl, 
            bool filterActivated, 
            Dictionary<string, FileSystemFolder> urlsToFolders)
        {
            try
            {
                if (fileUrl.Length == 0)
                    return;

                var fileInfo = new LongPathFileInfo(fileUrl);
                // A file that vanished after the listing throws here, and the outer catch records
                // it as a failed read.
                if (!LongPathFile.Exists(fileUrl))
                {
                    throw new ArgumentException(StringResourceManager.Instance.FormatStringWithArgs(Strings.INVALID_SOURCE_FILENAME, url), "url");
                }

                if (filterActivated)
                {
                    try
                    {
                        // A file is skipped when, for every active filter, its date is at or
                        // before that filter's value; inactive filters always pass. For example,
                        // with only a modification filter set to X, a file last written at or
                        // before X is skipped and one written after X is read.
                        if (fileInfo.CreationTime <= creationFilter ||
                            creationFilter == DateTime.MinValue)
                        {
                            if (fileInfo.LastWriteTime <= modificationFilter ||
                                modificationFilter == DateTime.MinValue)
                            {
                                if (fileInfo.LastAccessTime <= accessFilter || accessFilter == DateTime.MinValue)
                                {
                                    return;
                                }
                            }
                        }
                    }
                    catch
                    {
                        LogFailedFile(fileUrl, "Internal error - trying to filter");
                        return;
                    }
                }

                // Checked for every file, unlike the check in the progress block, which runs only
                // on every 20th item.
                if (currCmd != null && currCmd.RequiresProgressStatusIndicator && currCmd.CurrentSubIndicator.StopSignaled)
                    return;

                // Same parent-path rule as for folders. Every folder that could not be created, or
                // was skipped, makes all of its files fail here.
                var parentUrl = fileUrl.Substring(0, fileUrl.LastIndexOf('\\'));

                FileSystemFolder parentFolder;
                if (!urlsToFolders.TryGetValue(parentUrl, out parentFolder))
                {
                    LogFailedFile(fileUrl, "Internal error - folder not processed");
                    return;
                }
                try
                {
                    FileSystemFile thisFile = null;
                    bool failedAndLogged = false;
                    try
                    {
                        // On a rescan, a file item already present under this path is reused
                        // without re-reading its properties or security.
                        if (readingNewRoot || !(parentFolder[fileUrl] is FileSystemFile))
                        {
                            try
                            {
                                Talnelio.Common.Log.WriteLine(LogLevel.Verbose, LogName, "Creating file " + fileUrl);
                                thisFile = CreateFile(parentFolder, fileUrl, _analyze, currCmd);

                                // Added to the new-items list only on a rescan and only when its
                                // parent folder existed before. The lock is needed because other
                                // workers add to the same collection.
                                if (thisFile != null && !readingNewRoot &&
                                    !newFolders.ContainsKey(parentFolder))
                                {
                                    lock (localNewItems) localNewItems.Add(thisFile);
                                }
                            }
                            catch (Exception ex)
                            {
                                Talnelio.Common.Log.WriteLine(LogLevel.Warning, LogName, "Error while creating file " + fileUrl, (object)ex);
                                lock (_failedFiles) _failedFiles.Add(fileUrl);
                            }

                            // Security is applied only to files created in this call, never to
                            // reused ones.
                            if (thisFile != null)
                            {
                                Talnelio.Common.Log.WriteLine(LogLevel.Verbose, LogName, "Finished creating file " + fileUrl);
                                Talnelio.Common.Log.WriteLine(LogLevel.Verbose, LogName, "Setting file security for: " + fileUrl);
                                ((FileSystemInfoStoreSecurity)_infoStore.InfoStoreSecurity).SetSecurityInfo(thisFile); 
                                Talnelio.Common.Log.WriteLine(LogLevel.Verbose, LogName, "Finished setting file security for: " + fileUrl);
                            }
                        }
                        else
                        {
                            thisFile = parentFolder[fileUrl] as FileSystemFile;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogFailedFile(fileUrl, ex.Message);
                        failedAndLogged = true;
                    }
                    // A null result with no exception means CreateFile returned early after a stop
                    // request, or the reused child was not a file; either way it is logged as
                    // skipped.
                    if (thisFile == null && !failedAndLogged)
                    {
                        LogFailedFile(fileUrl, "Skipped");
                    }
                }
                catch (Exception ex)
                {
                    Talnelio.Common.Log.WriteLine(LogLevel.Warning, LogName, "Error while reading file " + fileUrl, (object)ex);
                    lock (_failedFiles) _failedFiles.Add(fileUrl);
                }
            }
            catch (Exception ex)
            {
                Talnelio.Common.Log.WriteLine(LogLevel.Warning, LogName, "Error while reading file " + fileUrl, ex);
                lock (_failedFiles) _failedFiles.Add(fileUrl);
            }
        }

        /// <summary>
        /// Unlike the plain path added by other catch blocks, this entry stores the path and the
        /// reason separated by a tab. The lock is needed because it is called from parallel
        /// workers.
        /// </summary>
        private void LogFailedFile(string path, string reason)
        {
            lock (_failedFiles) _failedFiles.Add(path + "\t" + reason);
            Talnelio.Common.Log.WriteLine(LogLevel.Warning, LogName, "{0}\tFailed reading file\t{1}\t{2}", this.GetType().Name, path, reason);
        }

        /// <summary>
        /// Creates one file item. Provider metadata is collected when requested, the matching
        /// shared property set is picked or created under the store's writer lock, and the values
        /// are then copied onto the new item. Returns null only when a stop request arrives during
        /// provider analysis.
        /// </summary>
        protected FileSystemFile CreateFile(FileSystemFolder folder, string url, bool analyze, Command currCmd)
        {
            if (!LongPathFile.Exists(url))
            {
                throw new ArgumentException(StringResourceManager.Instance.FormatStringWithArgs(Strings.INVALID_SOURCE_FILENAME, url), "url");
            }

            var treatedProvidersSource = new HashSet<string>();
            IDictionary<Property, object> analyzedProperties = new Dictionary<Property, object>();
            // Analyze the file with the property providers
            if (analyze && _filePropertiesManager != null)
            {
                try
                {
                    // Each provider is tried on its own, so one that throws is logged and the rest
                    // still run. A pair that repeats a key already collected makes Add throw,
                    // which drops the rest of that provider's pairs but keeps the ones it added
                    // earlier.
                    foreach (var provider in _filePropertiesManager.GetProviders(url))
                    {
                        try
                        {
                            // If we are processing a folder and this is canceled
                            if (currCmd != null &&
                                currCmd.RequiresProgressStatusIndicator &&
                                currCmd.CurrentSubIndicator != null &&
                                currCmd.CurrentSubIndicator.StopSignaled)
                            {
                                return null;
                            }

                            foreach (var propertiesPair in provider.GetProperties(url))
                            {
                                analyzedProperties.Add(propertiesPair);
                            }
                        }
                        catch (Exception ex)
                        {
                            Talnelio.Common.Log.WriteLine(LogLevel.Info, LogName,
                                                         "Failed analyzing file '{0}' with provider '{1}'", url,
                                                         provider.GetType(), ex);
                        }
                    }

                }
                catch (Exception ex)
                {
                    Talnelio.Common.Log.WriteLine(LogLevel.Info, LogName,
                                                 "Failed analyzing file '{0}'", url, ex);
                }
            }

            var newProperties = new List<InfoItemProperty>(analyzedProperties.Count);
            var propertyToValueMap = new Dictionary<InfoItemProperty, object>(analyzedProperties.Count);

            // An infinite timeout (-1) means a worker waits as long as it takes for the writer
            // lock; the finally block below always releases it.
            _infoStore.PropertySetsRWLock.AcquireWriterLock(-1);

            var copiedDefaultOnes = new Dictionary<InfoItemProperty, string>();
            InfoItemPropertySet propertySetToUse;
            try
            {
                // Collects the distinct provider sources that actually returned properties; they
                // decide which shared property set the file joins.
                foreach (var currAnalyzedProperty in analyzedProperties)
                {
                    if (!treatedProvidersSource.Contains(currAnalyzedProperty.Key.Source))
                    {
                        treatedProvidersSource.Add(currAnalyzedProperty.Key.Source);
                    }
                }

                // We lock the property sets map
                var ctn = "File";
                // The composite type name lists the sources. For example, sources A and B give
                // "File (A, B)", and no sources give just "File". TrimEnd removes the ", " left
                // after the last source.
                if (treatedProvidersSource.Count > 0)
                {
                    ctn += " (";
                    foreach (var provider in treatedProvidersSource)
                    {
                        ctn += provider + ", ";
                    }
                    ctn = ctn.TrimEnd(new [] { ',', ' ' });
                    ctn += ")";
                }

                var propertyValueToPropertySetMap = ((FileSystemInfoStore)_infoStore).PropertyValueToPropertySet;
                // Locked as well as the writer lock, so that two workers cannot both create a set
                // for the same name.
                lock (propertyValueToPropertySetMap)
                {
                    if (((FileSystemInfoStore)_infoStore).PropertyValueToPropertySet.ContainsKey(ctn))
                    {
                        propertySetToUse = ((FileSystemInfoStore)_infoStore).PropertyValueToPropertySet[ctn];
                    }
                    else
                    {
                        var defaultProperties = new InfoItemProperty[_infoStore.DefaultDocumentPropertySet.Properties.Length];
                        var counter = 0;
                        // A new set starts from clones of the store's default document properties,
                        // so the defaults themselves are not changed.
                        foreach (var defaultProperty in _infoStore.DefaultDocumentPropertySet.Properties)
                        {
                            defaultProperties[counter] = defaultProperty.Clone();
                            counter++;
                        }

                        // This is very unlikely to happen - that we have two threads needing to create a property set, but just to make sure:
                        propertySetToUse = _infoStore.CreatePropertySet(defaultProperties, 
                            false,
                            ((FileSystemInfoStore)_infoStore).CreatePropertySetCompositeType(ctn));

                        ((FileSystemInfoStore)_infoStore).PropertyValueToPropertySet[ctn] = propertySetToUse;
                    }
                }

                var nameToPropertyExistingMap = new Dictionary<string, InfoItemProperty>(propertySetToUse.Count);
                // The lookup by name ignores case, so names in the set must differ by more than
                // case. Otherwise Add throws, and ReadFile records the file as failed.
                var nameToPropertyToUseMap = new Dictionary<string, InfoItemProperty>(propertySetToUse.Count, StringComparer.InvariantCultureIgnoreCase);
                foreach (var currExistingProperty in propertySetToUse)
                {
                    var existingPropertyClone = currExistingProperty.Clone();
                    nameToPropertyExistingMap[currExistingProperty.DisplayName] = existingPropertyClone;
                    nameToPropertyToUseMap.Add(currExistingProperty.Name, existingPropertyClone);
                }

                foreach (var currAnalyzedProperty in analyzedProperties)
                {
                    if (!treatedProvidersSource.Contains(currAnalyzedProperty.Key.Source))
                    {
                        treatedProvidersSource.Add(currAnalyzedProperty.Key.Source);
                    }
                    // Provider properties are named after their source, such as "Author (A)", so
                    // different providers do not collide.
                    var friendlyName = currAnalyzedProperty.Key.Name + " (" + currAnalyzedProperty.Key.Source + ")";
                    var type = GetPropertyType(currAnalyzedProperty.Key, currAnalyzedProperty.Value);
                    var title = currAnalyzedProperty.Key.DisplayName + " (" + currAnalyzedProperty.Key.Source + ")";

                    // A title that equals one of the reserved display names gets " 1" appended.
                    if (title == InfoItemProperty.NamePropertyDisplayName ||
                        title == InfoItemProperty.UrlPropertyDisplayName || title == InfoItemProperty.VersionPropertyDisplayName ||
                        title == InfoItemProperty.UrlForOpenCommandPropertyDisplayName)
                    {
                        title += " 1";
                    }

                    var counter = 1;
                    var suffix = friendlyName;
                    // Looks for a name that is free, or already held by a property of the same
                    // type. For example, if "Author (A)" exists as a number and the new value is
                    // text, the loop tries "Author (A)1", then "Author (A)2", and so on. A match
                    // on a reserved display name ends the search and is reused.
                    while (nameToPropertyToUseMap.ContainsKey(suffix) &&
                           (nameToPropertyToUseMap[suffix].PropertyType != type &&
                            nameToPropertyToUseMap[suffix].DisplayName != InfoItemProperty.NamePropertyDisplayName
                            && nameToPropertyToUseMap[suffix].DisplayName != InfoItemProperty.UrlPropertyDisplayName
                            && nameToPropertyToUseMap[suffix].DisplayName != InfoItemProperty.VersionPropertyDisplayName
                            && nameToPropertyToUseMap[suffix].DisplayName != InfoItemProperty.UrlForOpenCommandPropertyDisplayName
                        ))
                    {
                        suffix = friendlyName + (counter++);
                    }

                    InfoItemProperty newProperty;
                    // A matching existing property is reused, so files from the same providers
                    // share columns instead of creating duplicates.
                    if (nameToPropertyToUseMap.ContainsKey(suffix))
                    {
                        // No need to add this one, it already exists in the property set...
                        newProperty = nameToPropertyToUseMap[suffix];
                    }
                    else
                    {
                        newProperty = new InfoItemProperty(suffix, title, string.Empty, type, true, true, true, false);
                        newProperties.Add(newProperty);
                        nameToPropertyExistingMap[newProperty.DisplayName] = newProperty;
                        nameToPropertyToUseMap[newProperty.Name] = newProperty;
                    }

                    var val = currAnalyzedProperty.Value;
                    if (newProperty.DisplayName == InfoItemProperty.NamePropertyDisplayName)
                    {
                        // A value going into the name property is first turned into a legal name
                        // for a file in this folder.
                        val = _infoStore.GetLegalNameForItem(typeof(FileSystemFile), folder, val.ToString(), true, null);
                    }

                    propertyToValueMap[newProperty] = val;
                }

                // Adds the newly defined properties to the shared set. copiedDefaultOnes is filled
                // here and used below to find the set's own copy of a property.
                BaseFileSystemReader.AddAllMissingPropertiesToPropertySet(propertySetToUse, newProperties, copiedDefaultOnes);
            }
            finally
            {
                _infoStore.PropertySetsRWLock.ReleaseWriterLock();
            }

            var currPropertySet = propertySetToUse;
            // Locked because parallel workers may register sets on the same folder. The set is
            // recorded once per folder, however many files use it.
            lock (folder.ChildrenPropertySets)
            {
                if (!folder.ChildrenPropertySets.Contains(currPropertySet))
                {
                    folder.ChildrenPropertySets.Add(currPropertySet);
                }
            }

            var fileInfo = new LongPathFileInfo(url);
            // Both dates are converted to UTC and cut to whole seconds, the same as folder dates.
            var createdDate = GetUTCDateTimeIgnoringMilliSecond(fileInfo.CreationTime.ToUniversalTime());
            var modifiedDate = GetUTCDateTimeIgnoringMilliSecond(fileInfo.LastWriteTime.ToUniversalTime());
            var file = new FileSystemFile(folder, url, createdDate,
                                          modifiedDate, fileInfo.Length,
                                          currPropertySet);

            foreach (var currPropertyToValue in propertyToValueMap)
            {
                // Get the actual property we're about to put the value into -
                // the existing one or the one we've created
                InfoItemProperty property;
                // Values are keyed by the property object built above. When that object does not
                // belong to the file's set, the set's own entry is found by its mapped copy name,
                // or else by plain name.
                if (currPropertyToValue.Key.InfoItemPropertySet == currPropertySet)
                {
                    property = currPropertyToValue.Key;
                }
                else
                {
                    if (copiedDefaultOnes.ContainsKey(currPropertyToValue.Key))
                    {
                        property = currPropertySet[copiedDefaultOnes[currPropertyToValue.Key]];
                    }
                    else
                    {
                        property = currPropertySet[currPropertyToValue.Key.Name];
                    }
                }

                if (property.PropertyType == PropertyType.DateTime)
                {
                    // The date we get from the providers is not UTC. We need to
                    // make it UTC for the Property value to be proper.
                    try
                    {
                        file.Properties[property] = GetUTCDateTimeIgnoringMilliSecond(((DateTime)currPropertyToValue.Value).ToUniversalTime());
                    }
                    catch
                    {
                        file.Properties[property] = currPropertyToValue.Value;
                    }
                }
                else
                {
                    file.Properties[property] = currPropertyToValue.Value;
                }
            }

            // The owner is filled only when the file's set has an owner property, and any failure
            // while reading it leaves the owner unset without failing the file.
            try
            {
                var secDesc = SecurityDescriptor.GetFileSecurity(url,
                    SECURITY_INFORMATION.OWNER_SECURITY_INFORMATION);
                if (file.PropertySet.ContainsKey(FileSystemInfoStore.OwnerProperty.Name))
                {
                    file.SetPropertyValue(FileSystemInfoStore.OwnerProperty.Name, secDesc.Owner.CanonicalName);
                }
            }
            catch { }

            return file;
        }

        /// <summary>
        /// Maps a provider's declared type to the store's type. An unknown type becomes DateTime
        /// when the value itself reads as a date, and Text otherwise.
        /// </summary>
        private static PropertyType GetPropertyType(Property property, object value)
        {
            switch (property.Type)
            {
                case Talnelio.Common.MetadataProvider.PropertyType.StringProperty:
                    return PropertyType.Text;
                case Talnelio.Common.MetadataProvider.PropertyType.DateProperty:
                    return PropertyType.DateTime;
                case Talnelio.Common.MetadataProvider.PropertyType.NumberProperty:
                    return PropertyType.Number;
                case Talnelio.Common.MetadataProvider.PropertyType.MoneyProperty:
                    return PropertyType.Currency;
                case Talnelio.Common.MetadataProvider.PropertyType.DoubleProperty:
                    return PropertyType.FloatingPoint;
                case Talnelio.Common.MetadataProvider.PropertyType.BooleanProperty:
                    return PropertyType.Boolean;
                default:
                    if (Talnelio.Common.Utils.IsDate(value, false))
                        return PropertyType.DateTime;
                    return PropertyType.Text;
            }
        }

        /// <summary>
        /// Drops sub-second precision and labels the result UTC without converting it, so callers
        /// convert to UTC first. For example, 10:15:30.789 becomes 10:15:30.000.
        /// </summary>
        private static DateTime GetUTCDateTimeIgnoringMilliSecond(DateTime date)
        {
            return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, DateTimeKind.Utc);
        }

        protected override void ConcreteRetryReadingItem(IEnumerable<CompositeInfoItem> composite)
        {
        }

        /// <summary>
        /// Returns a copy of the failure list from the most recent read. Entries are either a bare
        /// path or a path and a reason separated by a tab.
        /// </summary>
        public string[] FailedFiles
        {
            get { return _failedFiles.ToArray(); }
        }
    }
}

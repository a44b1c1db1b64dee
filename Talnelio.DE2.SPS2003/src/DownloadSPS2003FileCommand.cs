/*
 * Downloads every version of one item, running the versions in parallel through one reader of the
 * item's store. Document versions are saved as single files, and data versions have each
 * attachment saved as its own file. Each version and its local paths are recorded in FilesManager,
 * and the first failure sets the result to false and fills ErrorMessage.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
    public class DownloadSPS2003FileCommand : Command
    {
        #region Member(s)
        private readonly InfoItem _item;
        /// <summary>
        /// Created anew in each Download call and null before execution.
        /// </summary>
        private LiteExportItemInfo _filesManager;
        /// <summary>
        /// Holds the message of a failed version; it stays null while every download succeeds.
        /// </summary>
        private string _error;
        #endregion

        #region Constructor(s)
        public DownloadSPS2003FileCommand(InfoItem item)
        {
            _item = item;
        }
        #endregion

        #region Protected Methods
        protected override bool ConcreteEnabled
        {
            get { return true; }
        }

        public override bool CanExecuteAsync
        {
            get { return true; }
        }
        #endregion

        #region Protected

        protected override bool ConcreteExecute()
        {
            // Both checks throw, so a missing item or store fails the command instead of returning
            // false.
            if (_item == null)
                throw new NullReferenceException("Item");
            if (_item.InfoStore == null)
                throw new NullReferenceException("Item.InfoStore");
            return Download();
        }


        private bool Download()
        {
            var versions = _item.Versions.ToList();

            _filesManager = new LiteExportItemInfo();
            var result = true;
            // The one reader is shared by all parallel iterations and is disposed only after
            // Parallel.ForEach has finished.
            using (var reader = _item.InfoStore.CreateReader() as SPSReader)
            {
                Parallel.ForEach(versions, (Action<InfoItem>)(v =>
                {
                    // Once any version fails, iterations that start later return at once; those
                    // already running still finish.
                    if (!result) return;
                    if (!this.DownloadVersion(reader, v))
                    {
                        result = false;
                    }
                }));
            }
            return result;
        }

        private bool DownloadVersion(SPSReader reader, InfoItem version)
        {
            FileDetails verfile = null;
            // Only a version that is not a data item has a document of its own; data items go to
            // the attachment branch below.
            if (!version.IsDataItem)
            {
                // By default the file goes to the system temp folder under a random GUID name.
                var temppath = System.IO.Path.GetTempPath();
                var Uniquefilename = Guid.NewGuid();
                string target = Path.Combine(temppath, Uniquefilename.ToString());
                // With the Migration API option, the name is Version + UniqueId without dashes +
                // Name; for example, "2.0", "ab-cd" and "a.doc" give 2.0abcda.doc under the
                // project's Temporary Files folder.
                if (Options.OptionMigrationApi_IsUsing)
                {

                    var tempPath = Path.Combine(_item.InfoStore.InfoProject.ProjectFolder, "Temporary Files");
                    // A failure to create the folder is ignored here; the existence check after
                    // the download then reports the failure.
                    try
                    {
                        if (!Directory.Exists(tempPath))
                        {
                            Directory.CreateDirectory(tempPath);
                        }
                    }
                    catch
                    {
                    }
                    if (!String.IsNullOrEmpty(version.InfoItemUniqueId))
                    {
                        target = Path.Combine(tempPath, version.Version + version.InfoItemUniqueId.Replace("-", string.Empty) + version.Name);
                    }
                    else
                    {
                        target = Path.Combine(tempPath, version.Version + version.Name);
                    }
                    // A version name that resolves outside the temp folder, such as one containing
                    // ..\, is rejected before anything is written.
                    if (!IsInsideFolder(tempPath, target))
                    {
                        Log.WriteLine(this, "Invalid file name for item '{0}' (Id: '{1}')", version.DisplayName, _item.Id);
                        _error = string.Format("Invalid file name for version '{0}' of item (ItemId = '{1}') with Url '{2}'", version.Version, _item.Id, version.Url);
                        return false;
                    }
                }
         
                var success = reader.DownloadDocumentVersion(SPS2003Converter.GetFileManager(version as SPS2003File), target);
                if (!success || !File.Exists(target))
                {
                    Log.WriteLine(this, "Failed downloading item '{0}' (Id: '{1}')", version.DisplayName, _item.Id);

                    // For a page, a failed version download is retried with the item's last
                    // version into the same target path, which requires the item to be an
                    // SPS2003File.
                    if (((SPS2003File)_item).IsPage)
                    {
                        Log.WriteLine(LogLevel.Warn, "Failed to download the version of the page '{0}' using both remote and web method.", _item.Url);
                        Log.WriteLine(LogLevel.Warn, "Try to download the latest version instead.");
                        success = reader.DownloadDocumentVersion(SPS2003Converter.GetFileManager(_item.LastVersion as SPS2003File), target);
                    }
                    // Both the result and the file's existence are checked again after any fallback.
                    if (!success || !File.Exists(target))
                    {
                        _error = string.Format("Download failed for version '{0}' of item (ItemId = '{1}') with Url '{2}'", version.Version, _item.Id, version.Url);
                        return false;
                    }
                }
                // The recorded file keeps the version's name, its local path and the parent item's
                // id.
                verfile = new FileDetails(version.Name, target, _item.Id.ToString());
            }

            var attDetails = new FileDetailsCollection();
            // Attachments are fetched only for data items that have at least one.
            if (version.IsDataItem && version.Attachments != null &&
                version.Attachments.Length > 0)
            {
                foreach (FileDetails attachment in version.Attachments)
                {
                    var temppath = System.IO.Path.GetTempPath();
                    var Uniquefilename = Guid.NewGuid();
                    string target = Path.Combine(temppath, Uniquefilename.ToString());
                    if (Options.OptionMigrationApi_IsUsing)
                    {
                        var tempRoot = Path.Combine(_item.InfoStore.InfoProject.ProjectFolder, "Temporary Files");
                        // Each version gets its own subfolder, named after the item's trimmed display
                        // name and the version. Both the folder and the attachment path are checked
                        // to stay under the temp root.
                        var tempPath = Path.Combine(tempRoot, version.DisplayName.Trim(), version.Version ?? string.Empty);
                        // Each attachment is stored under its title inside the per-version folder.
                        target = Path.Combine(tempPath, attachment.Title);
                        if (!IsInsideFolder(tempRoot, tempPath) || !IsInsideFolder(tempPath, target))
                        {
                            Log.WriteLine(this, "Invalid file name for attachment '{0}' of item '{1}' (Id: '{2}')", attachment.Title, version.DisplayName, _item.Id);
                            _error = string.Format("Invalid file name for attachment '{0}' of item '{1}' (Id: '{2}')", attachment.Title, version.DisplayName, _item.Id);
                            return false;
                        }
                        try
                        {
                            if (!Directory.Exists(tempPath))
                            {
                                Directory.CreateDirectory(tempPath);
                            }
                        }
                        catch
                        {
                        }
                    }
                    // A single failed attachment fails the whole version, and the attachments
                    // before it stay recorded only in this local collection.
                    if (!reader.DownloadAttachment(SPS2003Converter.GetFileManager(version as SPS2003File), attachment, target) || !File.Exists(target))
                    {
                        Log.WriteLine(this, "Failed downloading attachment '{0}' of item '{1}' (Id: '{2}')", attachment.Title, version.DisplayName, _item.Id);
                        _error = string.Format("Failed downloading attachment '{0}' of item '{1}' (Id: '{2}')", attachment.Title, version.DisplayName, _item.Id);
                        return false;
                    }
                    attDetails.Add(new FileDetails(attachment.Title, target, attachment.Id));
                }
            }
            // For data items verfile is null, so only the attachments are recorded.
            _filesManager.AddItem(version, verfile, attDetails);
            return true;
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // The trailing separator keeps C:\Temp2\x from counting as inside C:\Temp. The path
            // equal to the folder itself is not inside, and the comparison ignores case.
            var root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
       

        public LiteExportItemInfo FilesManager
        {
            get { return _filesManager; }
        }

        public string ErrorMessage
        {
            get { return _error; }
        }
        #endregion

    }
}

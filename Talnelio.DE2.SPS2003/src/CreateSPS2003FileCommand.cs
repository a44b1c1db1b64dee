/*
 * Deploys one source item as a file in an SPS2003 folder and lets the command be saved and
 * restored. The constructor rejects composite items from source-side stores, picks the source URL
 * to record based on the store type, validates the target name and builds the target URL.
 * ConcreteExecute calls SPS2003File.CreateFile, sets the new file's unique id and existing item
 * id, and turns any exception into a false result stored in Exception. GetProperties writes
 * thirteen values, and SetProperties reads back indices 0 to 5 and 12 to find the created file
 * again by folder, name and version.
 */
using System;
using System.Collections;
using System.Linq;
using Talnelio.Common;
using Talnelio.Common.Interop.WinApi;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;
using Talnelio.DE2.DataAccess;

namespace Talnelio.DE2.SPS2003
{
    public class CreateSPS2003FileCommand : CommitItemCommand, ICreateSPS2003ObjectCommand, ISPOMigrationPackageCommand
    {
        /// <summary>
        /// May be any InfoItem; the constructor only throws for composite items when the store is a
        /// source store.
        /// </summary>
        private InfoItem _sourceFile;
        /// <summary>
        /// Filled by CreateFile through its out parameter during ConcreteExecute.
        /// </summary>
        private string _errorMessage="";
        private SPS2003Folder _targetFolder;
        private SPS2003File _newFile;
        private CompositeDeploymentOptions _deploymentOptions;

        private string _fileName = null;
        private string _fileUrl;
        private string _sourceFileUrl;
        private string _version;
        private bool _isIncremental;

        public CreateSPS2003FileCommand() { }

        /// <summary>
        /// Both shorter constructors take the version from sourceFile.Version and set isIncremental
        /// to false.
        /// </summary>
        public CreateSPS2003FileCommand(SPS2003Folder targetFolder, InfoItem sourceFile, string targetName)
            : this(targetFolder, sourceFile, targetName, null, sourceFile.Version)
        {
        }

        public CreateSPS2003FileCommand(SPS2003Folder targetFolder, InfoItem sourceFile, string targetName, CompositeDeploymentOptions deploymentOptions)
            : this(targetFolder, sourceFile, targetName, deploymentOptions, sourceFile.Version)
        {
        }

        public CreateSPS2003FileCommand(SPS2003Folder targetFolder, InfoItem sourceFile, string targetName, CompositeDeploymentOptions deploymentOptions, string version, bool isIncremental = false)
            : base(targetFolder)
        {
            if (sourceFile is CompositeInfoItem && sourceFile.InfoStore.Location == InfoStoreLocation.Source)
            {
                throw new DEUnexpectedException("sourceFile");
            }
            
            _sourceFile = sourceFile;
            _deploymentOptions = deploymentOptions;
            _isIncremental = isIncremental;

            // _sourceFileUrl is set only for non-composite items from file-system, NTFS-library or
            // migration stores; in every other case it stays null.
            var strGenType = InfoStoreUtility.GetInfoStoreGenericType(_sourceFile.InfoStore);
            if (!(sourceFile is CompositeInfoItem))
            {
                if (strGenType == InfoStoreGenericType.FileSystem || strGenType == InfoStoreGenericType.NTFS_LIBRARY)
                {
                    _sourceFileUrl = sourceFile.Url;
                }
                else if (strGenType == InfoStoreGenericType.MIGRATION)
                {
                    // For migration stores, data items use Url; other items prefer a non-empty
                    // UrlForOpenCommand and fall back to Url.
                    if (_sourceFile.IsDataItem)
                    {
                        _sourceFileUrl = sourceFile.Url;
                    }
                    else if(!string.IsNullOrEmpty(sourceFile.UrlForOpenCommand))
                    {
                        _sourceFileUrl = sourceFile.UrlForOpenCommand;
                    }
                    else
                    {
                        _sourceFileUrl = sourceFile.Url;
                    }
                }
            }

            this._targetFolder = targetFolder;

            // changing the file name in case it has one of the disallowed Sharepoint characters
            _fileName = _targetFolder.InfoStore.GetValidSPSFileName(targetName, SPSUtils.IsSitePage(targetFolder, typeof(SPS2003DocumentLibrary)));

            this._version = version;
            // The target URL is the folder URL, the store separator and the validated name, so it
            // may differ from targetName.
            _fileUrl = _targetFolder.Url + _targetFolder.InfoStore.UrlSeparator + _fileName;
            
        }

        #region ICreateSPS2003ObjectCommand Members

        /// <summary>
        /// Copies the created file's parent, name and URL back into the cached fields when any of
        /// them differ, and returns true only when a copy happens. _newFile must be set first.
        /// </summary>
        bool ICreateSPS2003ObjectCommand.Refresh()
        {
            if(_targetFolder != _newFile.Parent || _fileName != _newFile.Name ||
                _fileUrl != _newFile.Url) 
            {
                _targetFolder = (SPS2003Folder) _newFile.Parent;
                _fileName = _newFile.Name;
                _fileUrl = _newFile.Url;
                return true; 
            }
            return false;
        }

        #endregion

        public override string Description
        {
            get { return "Deploying file"; }
        }

        public override CommitCommandType CommandType
        {
            get { return CommitCommandType.CREATE_NEW_FILE; }
        }

        /// <summary>
        /// Don't make it static. ISPOMigrationPackageCommand requires instantiation, but many properties do not have default values.
        /// </summary>
        public override bool CanExecuteAsync { get { return false; } }

        /// <summary>
        /// Returns false instead of throwing. The caught exception is kept in Exception, and
        /// _newFile and _commitInfoItem keep their earlier values.
        /// </summary>
        protected override bool ConcreteExecute()
        {
            try
            {
                _newFile = SPS2003File.CreateFile(_targetFolder, _fileUrl, _fileName, _sourceFile, out _errorMessage, _deploymentOptions, _version);

                var sourceItemStoreType = _sourceFile.InfoStore.InfoStoreType;
                // Non-incremental deployments from WSSSOURCE, PLATFORM, Documentum or TEAMSITE
                // stores get a new GUID as the unique id. Incremental runs and all other store
                // types reuse the source item's unique id.
                if ((sourceItemStoreType == InfoStoreType.WSSSOURCE || sourceItemStoreType == InfoStoreType.PLATFORM || sourceItemStoreType == InfoStoreType.Documentum || sourceItemStoreType == InfoStoreType.TEAMSITE) &&
                    !_isIncremental)
                {
                    _newFile.InfoItemUniqueId = Guid.NewGuid().ToString();
                }
                else
                {
                    _newFile.InfoItemUniqueId = _sourceFile.InfoItemUniqueId;
                }
                
                _newFile.ExistingItemID = _sourceFile.ExistingItemID;
                _commitInfoItem = _newFile;
                return true;
            }
            catch (Exception e)
            {
                Exception = e;
                return false;
            }
        }

        /// <summary>
        /// Thirteen values: folder id and type, file name, version, source URL, package id, six
        /// values taken from Item, and the exit message. SetProperties reads indices 0 to 5 and 12.
        /// </summary>
        public override ArrayList GetProperties()
        {
            return new ArrayList(13)
                {
                    _targetFolder.Id.ToString(), _targetFolder.GetType().ToString(), _fileName, _version, _sourceFileUrl,
                    PackageId, Item.ExecuteDeleteBeforeCommit, Item.Name, Item.Url, Item.ExistingItemID, Item.ParentListGUID, Item.ParentSiteUrl, _exitMessage
                };
        }

        public override void SetProperties(ArrayList properties, IItemContainer container)
        {
            int folderId = int.Parse(properties[0].ToString());
            Type folderType = GetType().Assembly.GetType(properties[1].ToString());
            _targetFolder = (SPS2003Folder)container.GetInfoItemByDbId(folderId, folderType);
            _fileName = properties[2].ToString();
            _fileUrl = _targetFolder.Url + _targetFolder.InfoStore.UrlSeparator + _fileName;
            _version = (string)properties[3];
            _sourceFileUrl = (string)properties[4];

            // Looks up the file by name through the folder's indexer first, then picks the version
            // whose Version equals the stored one. Two null or empty versions also count as a
            // match.
            var file = _targetFolder[_fileName];
            if (file != null)
            {
                _newFile = file.Versions.FirstOrDefault(i => i.Version == _version || string.IsNullOrEmpty(i.Version) && string.IsNullOrEmpty(_version)) as SPS2003File;
            }

            if (_newFile == null)
            {
                // Fallback search: the first non-deleted SPS2003File child with the same name that
                // has a matching version. The method throws if neither search finds one.
                foreach (InfoItem item in _targetFolder)
                {
                    if (item is SPS2003File && item.Name.CompareTo(_fileName) == 0 && !item.IsDeleted)
                    {
                        _newFile = item.Versions.FirstOrDefault(i=> i.Version == _version || string.IsNullOrEmpty(i.Version) && string.IsNullOrEmpty(_version)) as SPS2003File;
                        if (_newFile != null)
                        {
                            break;
                        }
                    }
                }
            }

            if (_newFile == null)
            {
                throw new DEUnexpectedException("newFile");
            }

            _commitInfoItem = _newFile;
            base._infoItem = _newFile.Parent;
            // The source item is not stored in the properties; it is recovered from the restored
            // file's DeploySource.
            _sourceFile = _newFile.DeploySource;
            // Entry 5 must parse as a GUID, otherwise the Guid constructor throws.
            PackageId = new Guid(properties[5].ToString());

            // The exit message is restored only when a thirteenth entry exists and is not null, so
            // shorter property lists still load.
            if (properties.Count > 12 && properties[12] != null)
            {
                _exitMessage = properties[12].ToString();
            }
        }

        /// <summary>
        /// Reports a CHANGE action with a license-service check and no size, using the stores of
        /// the created file.
        /// </summary>
        public override Talnelio.Common.SPS2007LicenseService.LicenseActionDetails GenerateLicenseActionDetails()
        {
            Talnelio.Common.SPS2007LicenseService.LicenseActionDetails actionDetails =
                new Talnelio.Common.SPS2007LicenseService.LicenseActionDetails();
            actionDetails.action = Talnelio.Common.License.ELicenseActions.CHANGE;
            actionDetails.needToCheckLS = true;
            GetInfoStoresDetailsStr(actionDetails, _newFile as InfoItem);
            return actionDetails;
        }

        public SPS2003File NewFile
        {
            get { return _newFile; }
            set
            {
                SetNewFile(value);
            }
        }

        public InfoItem CreatedItem
        {
            get
            {
                return _newFile;
            }
        }

        /// <summary>
        /// Also resets the target folder, name, URL and commit item from the given file. The file's
        /// Parent must be an SPS2003Folder, or the cast throws.
        /// </summary>
        private void SetNewFile(SPS2003File file)
        {
            _newFile = file;
            _targetFolder = (SPS2003Folder)file.Parent;
            _fileName = file.Name;
            _fileUrl = file.Url;
            _commitInfoItem = _newFile;
        }

        /// <summary>
        /// Returns store type, store location and URL of the base item when one is set, then the
        /// source URL, file name and version. _sourceFile must be non-null.
        /// </summary>
        public override ArrayList GetParameters() {

            ArrayList param = new ArrayList();
            if (this._infoItem != null) {
                param.Add(this.FirstItem.InfoStore.GetType().ToString());
                param.Add(this.FirstItem.InfoStore.Location.ToString());
                param.Add(this._infoItem.Url);
            }
            param.Add(this._sourceFile.Url);
            param.Add(this._fileName);
            param.Add(this._version);
            return param;
        }

        public string SourceFileUrl
        {
            get { return _sourceFileUrl; }
        }

        public SPS2003Folder TargetFolder
        {
            get { return _targetFolder; }
        }

        public InfoItem SourceFile
        {
            get { return _sourceFile; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage;}
        }

        public CompositeDeploymentOptions DeploymentOptions
        {
            get { return _deploymentOptions; }
        }
        /// <summary>
        /// Saved at index 5 by GetProperties and restored by SetProperties.
        /// </summary>
        public Guid PackageId
        { get; set; }
    }
}

/*
 * Builds and submits a SharePoint Online migration package. Items are added with AddItem, and
 * their files and attachments are uploaded through AzureFileManager. Migrate then serializes the
 * package, uploads any serializer file streams and creates a job through JobManager, returning the
 * job's Guid. GetMigrationLog downloads the job's log later, using the storage manager's key and
 * IV. When the Azure target uses encryption or SPO-provided Azure, storage management is on, and
 * only then is the key passed to the job.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Talnelio.SPOMigrationPackage.Models;
using Talnelio.SPOMigrationPackage.Serializer;
using Talnelio.SPOMigrationPackage.Targets;

using FileInfo = Pri.LongPath.FileInfo;

namespace Talnelio.SPOMigrationPackage
{
    public class SpoMigrationPackage
    {
        // Fields
        private readonly string _name;
        private readonly string _packageTargetPath;
        private readonly SpTarget _spTarget;
        private readonly AzureTarget _azureTarget;
        private readonly PackageSerializer _serializer;

        /// <summary>
        /// True when the Azure target uses encryption or SPO-provided storage. It decides how
        /// Migrate creates the job.
        /// </summary>
        private readonly bool _isJobNeedingStorageManagement;

        /// <summary>
        /// Holds only the LatestVersion of each added item, not every version.
        /// </summary>
        private List<SpoItem> _items;

        private readonly AzureFileManager _azureFileManger;
        private readonly JobManager _jobManager;

        // Fields End
        // Properties
        public List<SpoItem> Items
        {
            get { return _items; }
        }

        public string FileContainerSasUrl => _azureFileManger.AccessStorageUrl;

        public string PackageContainerSasUrl => _azureFileManger.GeneralStorageUrl;

        public string ReportingQueueSasUrl => _azureFileManger.QueueUrl;

        public string IsSPOProvidedAzure => _azureFileManger.IsUsingSpoAzure.ToString();

        /// <summary>
        /// Empty when the storage manager has no key; otherwise the key as Base64.
        /// </summary>
        public string Key => _azureFileManger.Key == null ? string.Empty : Convert.ToBase64String(_azureFileManger.Key);

        public List<RoleAssignment> RoleAssignments { get; private set; }

        public int ItemsCount => _items.Count;

        public string Name => _name;

        public Dictionary<string, int> GroupSpsIdToPrincipalId { get; private set; }
        // Properties End
        // Constructors

        public SpoMigrationPackage(string name, SpTarget spTarget, AzureTarget azureTarget, PackageSerializer serializer, string packageTargetPath)
        {
            _name = name;
            _spTarget = spTarget;
            _azureTarget = azureTarget;
            _serializer = serializer;

            _isJobNeedingStorageManagement = azureTarget.Encryption || azureTarget.UseSpoProvidedAzure;

            _packageTargetPath = packageTargetPath;
            RoleAssignments = new List<RoleAssignment>();

            _items = new List<SpoItem>();

            _azureFileManger = new AzureFileManager(azureTarget, spTarget, 72d);

            GroupSpsIdToPrincipalId = new Dictionary<string, int>();

            _jobManager = new JobManager(spTarget, _isJobNeedingStorageManagement);
        }
        // Constructors End
        // Methods
        public void AddItem(SpoItem item)
        {
            // Every version of the new item is checked against the stored latest versions. For
            // example, adding item A stores A's latest version, and adding A again throws because
            // that version is among its versions.
            foreach (var version in item.Versions)
            {
                if (_items.Contains(version))
                    throw new Exception($"Item {version.Name} already exists in package ");
            }

            _items.Add(item.LatestVersion);
        }

        public void UploadFiles()
        {
            foreach (var item in _items)
            {
                // File versions are each uploaded. The first data version decides the rest of the
                // loop: it breaks at once without attachments, or uploads them and then breaks.
                // Other versions are skipped.
                foreach (var version in item.Versions)
                {
                    var spoFile = version as SpoFile;

                    if (spoFile != null)
                    {
                        var fileInfo = new FileInfo(spoFile.FilePath);

                        // A missing local file throws and stops the pass, and files uploaded
                        // before it stay uploaded.
                        if (!fileInfo.Exists)
                            throw new Exception($"Item {spoFile.FilePath} does not exist.");

                        _azureFileManger.UploadFile(fileInfo.FullName, spoFile.FileValue);
                        continue;
                    }

                    var spoItem = version as SpoDataItem;

                    if (spoItem == null)
                        continue;

                    if (!spoItem.HasAttachments)
                        break;

                    foreach (var attachment in spoItem.Attachments)
                    {
                        var fileInfo = new FileInfo(attachment.FilePath);

                        if (!fileInfo.Exists)
                            throw new Exception($"Item {attachment.FilePath} does not exist.");

                        _azureFileManger.UploadFile(fileInfo.FullName, attachment.FileValue);
                    }

                    break;
                }
            }
        }

        public Task UploadItemFileAsync(SpoFile spoFile)
        {

            // The path is made absolute against the current directory before uploading.
            return UploadItemFileAsync(new FileInfo(spoFile.FilePath).FullName, spoFile.FileValue);
        }

        public Task UploadItemFileAsync(string filePath, string fileValue)
        {

            return _azureFileManger.UploadFileAsync(new FileInfo(filePath).FullName, fileValue);
        }

        public Guid Migrate()
        {
            _serializer.CreatePackage(_spTarget, _items, RoleAssignments);

            // Only a PackageFileSerializer exposes package streams. Each one is uploaded and then
            // closed.
            if (_serializer is PackageFileSerializer serializer)
            {
                foreach (FileStream fileStream in serializer.PackageFileStreams)
                {
                    _azureFileManger.UploadReportFile(fileStream);
                    fileStream.Close();
                }
            }

            // Both branches call the same method. With storage management the flag is true and the
            // key is sent; without it the flag is false and no key is sent.
            if (_isJobNeedingStorageManagement)
                return _jobManager.CreateJobWithStorageManagement(
                    _azureFileManger.AccessStorageUrl,
                    _azureFileManger.GeneralStorageUrl,
                    _azureFileManger.QueueUrl,
                    true,
                    _azureFileManger.Key);
            else
                return _jobManager.CreateJobWithStorageManagement(
                    _azureFileManger.AccessStorageUrl,
                    _azureFileManger.GeneralStorageUrl,
                    _azureFileManger.QueueUrl,
                    false,
                    null);
        }

        public void DeleteAzureContainers(bool waitForCompletion = false)
        {
            _azureFileManger.DeleteContainers(waitForCompletion);
        }

        public void GetMigrationLog(string jobId)
        {
            // Passes the key and IV so the downloaded log can be decrypted, along with whether
            // SPO-provided Azure is in use.
            _jobManager.DownloadLog(_azureTarget.StorageConnectionString, _azureFileManger.GeneralStorageUrl, _azureFileManger.QueueUrl, jobId,
                                    _name, _packageTargetPath, _azureFileManger.Key, _azureFileManger.IV, _azureTarget.UseSpoProvidedAzure);
        }

        public int GetUserGroupXmlIndex(object entity)
        {
            return _serializer.GetUserGroupXmlIndex(entity);
        }
        // Methods End
    }
}

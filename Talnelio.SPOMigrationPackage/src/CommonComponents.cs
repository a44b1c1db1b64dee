/*
 * Moves migration packages through Azure storage and tracks the SharePoint Online migration jobs
 * that consume them. AzureFileManager gets a package container, a report container and a queue. It
 * either receives them from SharePoint as ready-made SAS URIs with SharePoint's key, or builds
 * them from a connection string and generates its own key. It uploads files, encrypting them with
 * one key and IV when encryption applies, and hands out SAS URLs for the containers and the queue.
 * JobManager creates a migration job, polls its state, and when the state is None reads queue
 * messages to find and download the package log files.
 */
using Microsoft.SharePoint.Client;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Queue;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Talnelio.SPOMigrationPackage.Targets;
using Directory = Pri.LongPath.Directory;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;

namespace Talnelio.SPOMigrationPackage
{
    class AzureFileManager
    {
        /// <summary>
        /// True when encryption was requested or SPO-provided storage is used, so SPO-provided
        /// storage always encrypts.
        /// </summary>
        private readonly bool IsEncrypted;
        /// <summary>
        /// Lifetime in hours of every SAS the URL properties build for self-managed storage.
        /// </summary>
        private readonly double SASValidHours;
        /// <summary>
        /// Null when self-managed storage is used without encryption.
        /// </summary>
        private readonly byte[] EncryptionKey;
        /// <summary>
        /// Created once per manager and reused for every upload, and written in Base64 into each
        /// uploaded blob's metadata.
        /// </summary>
        private readonly byte[] EncryptionIV;
        private readonly CloudQueue LogQueue;
        private readonly bool UsingSpoProvidedAzure;
        /// <summary>
        /// The three SAS strings are set only for SPO-provided storage and stay null otherwise.
        /// </summary>
        private readonly string logQueueSasUri;
        private readonly string logFolderSas;
        private readonly string errorFolderSas;
        private readonly CloudBlobContainer LogFolder;
        private readonly CloudBlobContainer ErrorFolder;

        /// <summary>
        /// TimeoutHours only sets SAS lifetime, so with the default of 72 a URL fetched now expires
        /// 72 hours later.
        /// </summary>
        public AzureFileManager(AzureTarget azureTarget, SpTarget spTarget, double TimeoutHours = 72)
        {
            SASValidHours = TimeoutHours;
            IsEncrypted = azureTarget.Encryption || azureTarget.UseSpoProvidedAzure;
            UsingSpoProvidedAzure = azureTarget.UseSpoProvidedAzure;
            // With SPO-provided storage, SharePoint provisions the containers and the queue and
            // returns them as ready-made SAS URIs along with its own key. Otherwise they are built
            // from the account's connection string and the key is generated here.
            if (UsingSpoProvidedAzure)
            {
                var containers = spTarget.Context.Site.ProvisionMigrationContainers();
                var queue = spTarget.Context.Site.ProvisionMigrationQueue();

                // A single round trip resolves both provisioning results, and their Value is read
                // only after it.
                spTarget.Context.ExecuteQuery();

                logQueueSasUri = queue.Value.JobQueueUri;
                LogQueue = new CloudQueue(new Uri(logQueueSasUri));
                // The data container becomes LogFolder, where UploadFile writes, and the metadata
                // container becomes ErrorFolder, where UploadReportFile writes.
                logFolderSas = containers.Value.DataContainerUri;
                LogFolder = new CloudBlobContainer(new Uri(logFolderSas));
                errorFolderSas = containers.Value.MetadataContainerUri;
                ErrorFolder = new CloudBlobContainer(new Uri(errorFolderSas));
                EncryptionKey = containers.Value.EncryptionKey;
            }
            else
            {
                CloudStorageAccount storageAccount = CloudStorageAccount.Parse(azureTarget.StorageConnectionString);
                CloudBlobClient blobStorageClient = storageAccount.CreateCloudBlobClient();
                CloudQueueClient queueStorageClient = storageAccount.CreateCloudQueueClient();
                LogQueue = queueStorageClient.GetQueueReference(azureTarget.AzureQueueName);
                LogQueue.CreateIfNotExists();
                // The names the migration API service deletes once the package is migrated.
                LogFolder = blobStorageClient.GetContainerReference(azureTarget.ContainerId);
                LogFolder.CreateIfNotExists();
                // The report container takes the package container's name plus a suffix, for
                // example "pkg1" becomes "pkg1logs".
                ErrorFolder = blobStorageClient.GetContainerReference(azureTarget.ContainerId + "logs");
                ErrorFolder.CreateIfNotExists();
                if (IsEncrypted)
                {
                    EncryptionKey = MigrationAPIEncryptionHelper.CreateKey();
                }
            }
            // The IV is generated here in both branches, so even SharePoint-provided storage uses
            // an IV made by this class.
            EncryptionIV = IsEncrypted ? MigrationAPIEncryptionHelper.CreateIV() : null;
        }

        /// <summary>
        /// Blocks until the upload finishes, and the file stream is closed when the method returns.
        /// </summary>
        public void UploadFile(string filePath, string blobName)
        {
            CloudBlockBlob blockBlob = LogFolder.GetBlockBlobReference(blobName);
            CloudBlockBlob snapshotBlob = blockBlob;
            using (FileStream fileStream = File.OpenRead(filePath))
            {
                if (IsEncrypted)
                {
                    Stream encryptedStream = MigrationAPIEncryptionHelper.GetEncryptedStream(fileStream, EncryptionKey, EncryptionIV);
                    // Metadata is set before the upload so it is sent together with the blob
                    // content.
                    blockBlob.Metadata[LogConstants.IVMetadataKeyName] = Convert.ToBase64String(EncryptionIV);
                    blockBlob.UploadFromStreamAsync(encryptedStream).Wait();
                }
                else
                {
                    blockBlob.UploadFromStreamAsync(fileStream).Wait();
                }
                // snapshotBlob refers to the same blob, so the snapshot is taken of the content
                // just uploaded.
                snapshotBlob.CreateSnapshotAsync();
            }
        }

        /// <summary>
        /// Only the snapshot is asynchronous; the upload itself completes before the task is
        /// returned.
        /// </summary>
        public System.Threading.Tasks.Task UploadFileAsync(string filePath, string blobName)
        {
            CloudBlockBlob blockBlob = LogFolder.GetBlockBlobReference(blobName);
            CloudBlockBlob snapshotBlob = blockBlob;
            using (FileStream fileStream = File.OpenRead(filePath))
            {
                if (IsEncrypted)
                {
                    Stream encryptedStream = MigrationAPIEncryptionHelper.GetEncryptedStream(fileStream, EncryptionKey, EncryptionIV);
                    blockBlob.Metadata[LogConstants.IVMetadataKeyName] = Convert.ToBase64String(EncryptionIV);
                    blockBlob.UploadFromStreamAsync(encryptedStream).Wait();
                }
                else
                {
                    blockBlob.UploadFromStreamAsync(fileStream).Wait();
                }
                return snapshotBlob.CreateSnapshotAsync();

            }
        }

        /// <summary>
        /// The caller owns the stream, and upload reads from its current position. The blob name is
        /// the file's bare name, for example "C:\out\run.log" gives "run.log".
        /// </summary>
        public void UploadReportFile(FileStream fileStream)
        {
            var blobName = System.IO.Path.GetFileName(fileStream.Name); // same name as log
            CloudBlockBlob blockBlob = ErrorFolder.GetBlockBlobReference(blobName);
            CloudBlockBlob snapshotBlob = blockBlob;
            if (IsEncrypted)
            {
                Stream encryptedStream = MigrationAPIEncryptionHelper.GetEncryptedStream(fileStream, EncryptionKey, EncryptionIV);
                blockBlob.Metadata[LogConstants.IVMetadataKeyName] = Convert.ToBase64String(EncryptionIV);
                blockBlob.UploadFromStreamAsync(encryptedStream).Wait();
            }
            else
            {
                blockBlob.UploadFromStreamAsync(fileStream).Wait();
            }
            snapshotBlob.CreateSnapshotAsync();

        }

        /// <summary>
        /// Both containers get the same treatment, so both end up present or both end up absent.
        /// </summary>
        public void DeleteContainers(bool deleteExisting)
        {
            CreateContainer(LogFolder, deleteExisting);
            CreateContainer(ErrorFolder, deleteExisting);
        }

        //helper method to recreate a container, retrying while it is still being deleted
        private void CreateContainer(CloudBlobContainer container, bool deleteExisting)
        {
            // The container is deleted in every case; only when deleteExisting is true is it
            // created again.
            container.DeleteIfExists();
            if (!deleteExisting)
            {
                return;
            }

            // A container name stays reserved while Azure finishes deleting it, so creation is
            // delayed and retried.
            Thread.Sleep(4000);
            while (true)
            {
                try
                {
                    container.CreateIfNotExists();
                    return;
                }
                catch (StorageException e)
                {
                    // Only 409 "ContainerBeingDeleted" is retried, every four seconds with no
                    // limit; any other storage error is rethrown.
                    if (e.RequestInformation.HttpStatusCode == 409 &&
                        e.RequestInformation.ExtendedErrorInformation.ErrorCode.Equals("ContainerBeingDeleted"))
                    {
                        Thread.Sleep(4000);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }
        /// <summary>
        /// For self-managed storage, a new read-and-list SAS for the package container is built on
        /// every get.
        /// </summary>
        public string AccessStorageUrl
        {
            get
            {
                if (!UsingSpoProvidedAzure)
                {
                    // The start time is moved ten minutes back so a server whose clock runs
                    // slightly behind still accepts the signature.
                    SharedAccessBlobPolicy accessPolicy = new SharedAccessBlobPolicy
                    {
                        SharedAccessStartTime = DateTime.UtcNow.AddMinutes(-10),
                        SharedAccessExpiryTime = DateTime.UtcNow.AddHours(SASValidHours),
                        Permissions = SharedAccessBlobPermissions.Read | SharedAccessBlobPermissions.List
                    };
                    return (LogFolder.Uri.AbsoluteUri + LogFolder.GetSharedAccessSignature(accessPolicy));
                }
                // With SPO-provided storage the provisioned URI is returned unchanged, so
                // SASValidHours has no effect.
                return logFolderSas;
            }
        }

        /// <summary>
        /// Same scheme as AccessStorageUrl, but for the report container and with Write added, so
        /// the holder can also write blobs there.
        /// </summary>
        public string GeneralStorageUrl
        {
            get
            {
                if (!UsingSpoProvidedAzure)
                {
                    SharedAccessBlobPolicy accessPolicy = new SharedAccessBlobPolicy
                    {
                        SharedAccessStartTime = DateTime.UtcNow.AddMinutes(-10),
                        SharedAccessExpiryTime = DateTime.UtcNow.AddHours(SASValidHours),
                        Permissions = SharedAccessBlobPermissions.Read | SharedAccessBlobPermissions.Write | SharedAccessBlobPermissions.List
                    };
                    return (ErrorFolder.Uri.AbsoluteUri + ErrorFolder.GetSharedAccessSignature(accessPolicy));
                }
                return errorFolderSas;
            }
        }

        /// <summary>
        /// Grants read, add and update on the queue, built fresh on each get for self-managed
        /// storage.
        /// </summary>
        public string QueueUrl
        {
            get
            {
                if (!UsingSpoProvidedAzure)
                {
                    SharedAccessQueuePolicy accessPolicy = new SharedAccessQueuePolicy
                    {
                        SharedAccessStartTime = DateTime.UtcNow.AddMinutes(-10),
                        SharedAccessExpiryTime = DateTime.UtcNow.AddHours(SASValidHours),
                        Permissions = SharedAccessQueuePermissions.Read | SharedAccessQueuePermissions.Add | SharedAccessQueuePermissions.Update
                    };
                    return LogQueue.Uri?.ToString() + LogQueue.GetSharedAccessSignature(accessPolicy);
                }
                return logQueueSasUri;
            }
        }

        /// <summary>
        /// Key and IV are null when no encryption applies.
        /// </summary>
        public byte[] Key => EncryptionKey;
        public byte[] IV => EncryptionIV;
        public bool IsUsingSpoAzure => UsingSpoProvidedAzure;

    }


    // class to contain methods interacting w SPO migration jobs
    class JobManager
    {

        private readonly SpTarget SPTarget;
        private readonly bool UseIntegratedStorage;

        /// <summary>
        /// useIntegratedStorage only decides whether downloaded logs are decrypted in DownloadLog.
        /// </summary>
        public JobManager(SpTarget target, bool useIntegratedStorage)
        {
            SPTarget = target;
            UseIntegratedStorage = useIntegratedStorage;
        }

        /// <summary>
        /// The web is loaded first so its Id is known, which takes two round trips in all. When
        /// isEncrypted is true, key is passed as the AES-256-CBC key. The job Guid is available
        /// only after the second ExecuteQuery.
        /// </summary>
        public Guid CreateJobWithStorageManagement(string sourceSite, string targetList, string targetSubFolder, bool isEncrypted, byte[] key = null)
        {

            ClientResult<Guid> result;
            SPTarget.Context.Load(SPTarget.Context.Web);
            SPTarget.Context.ExecuteQuery();
            var site = SPTarget.Context.Site;
            SPTarget.Context.Load(site);
            if (isEncrypted)
            {
                EncryptionOption opt = new EncryptionOption
                {
                    AES256CBCKey = key
                };
                result = site.CreateMigrationJobEncrypted(SPTarget.Context.Web.Id, sourceSite, targetList, targetSubFolder, opt);
            }
            else
            {
                result = site.CreateMigrationJob(SPTarget.Context.Web.Id, sourceSite, targetList, targetSubFolder);
            }
            SPTarget.Context.ExecuteQuery();
            return result.Value;
        }

        public MigrationJobState CheckJobStatus(string JobId)
        {
            Site site = SPTarget.Context.Site;
            SPTarget.Context.Load(site);
            // new Guid throws FormatException when JobId is not a valid Guid string.
            var stateRes = site.GetMigrationJobStatus(new Guid(JobId));
            SPTarget.Context.ExecuteQuery();
            
            return stateRes.Value;
        }

        /// <summary>
        /// Polls the job every five seconds until its state is None, then reads the queue messages.
        /// With SPO-provided storage they are read from errorFolder with an empty job id, otherwise
        /// from targetList with jobId. Messages whose type equals messageType and whose object type
        /// is the package value name the log blobs to download into logDir\Logs.
        /// </summary>
        public void DownloadLog(string targetList, string logContainer, string errorFolder, string messageType, string jobId, string logDir, byte[] encryptKey, byte[] encryptIV, bool UsingSPOAzure)
        {


            while (true)
            {
                MigrationJobState state = CheckJobStatus(jobId);
                if (state == MigrationJobState.None)
                {
                    // For example, a logDir of "D:\run" gives "D:\run\Logs", created if it does
                    // not exist.
                    var logFolderName = Path.Combine(logDir, "Logs");
                    if (!Directory.Exists(logFolderName))
                    {
                        Directory.CreateDirectory(logFolderName);
                    }

                    List<Dictionary<string, string>> deserializedItems;
                    if (UsingSPOAzure)
                    {
                        deserializedItems = Utils.GetDeserializedMessages(errorFolder, String.Empty, Convert.ToBase64String(encryptKey), 2).ToList();
                    }
                    else
                    {
                        deserializedItems = Utils.GetDeserializedMessages(targetList, jobId, Convert.ToBase64String(encryptKey), 2).ToList();
                    }

                    // Each matching message contributes its object value, which serves as a blob
                    // name in logContainer.
                    var logNames = deserializedItems.Where(x => x[LogConstants.MessageTypePropertyName].Equals(messageType)
                        && x[LogConstants.ObjectTypePropertyName].Equals(LogConstants.PackageObjectTypeValue)).Select(i => i[LogConstants.ObjectValuePropertyName]).ToList();
                    if (logNames.Any())
                    {
                        Utils.DownloadLogs(logContainer, logNames, logFolderName);
                        if (UseIntegratedStorage)
                        {
                            // Decrypts the downloaded files in place with the same key and IV used
                            // for the upload.
                            MigrationAPIEncryptionHelper.DecryptLogsAndErrors(logFolderName, encryptKey, encryptIV);
                        }
                        // Matching logs are downloaded before the loop exits.
                        break;
                    }
                    // The loop also ends when the state is None but no message matches, leaving
                    // the Logs folder without new files.
                    break;
                }
                // Any state other than None waits five seconds and checks again, with no upper
                // bound on the number of checks.
                Thread.Sleep(5000);
            }

        }
    }
}

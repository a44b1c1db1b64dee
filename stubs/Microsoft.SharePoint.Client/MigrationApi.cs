// Stand-in for SharePoint Online's migration API on Site (containers, queue and jobs of the
// import service): containers and queues get new names on this stand-in tenant, and each job is
// kept in memory with its state. Only the members the project calls (079's package writer).
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Microsoft.SharePoint.Client
{
    public enum MigrationJobState { None = 0, Queued = 2, Processing = 4 }

    public class EncryptionOption : ClientValueObject
    {
        public byte[] AES256CBCKey { get; set; }
    }

    public class ProvisionedMigrationContainersInfo : ClientValueObject
    {
        public string DataContainerUri { get; set; }
        public string MetadataContainerUri { get; set; }
        public byte[] EncryptionKey { get; set; }
    }

    public class ProvisionedMigrationQueueInfo : ClientValueObject
    {
        public string JobQueueUri { get; set; }
    }

    public static class SiteMigrationExtensions
    {
        internal static readonly Dictionary<Guid, MigrationJobState> Jobs = new Dictionary<Guid, MigrationJobState>();

        private static string StorageUri(Site site, string kind)
        {
            return string.Format("https://{0}.{1}.core.windows.net/{2}", site.Id.ToString("N").Substring(0, 16), kind, Guid.NewGuid().ToString("N"));
        }

        public static ClientResult<ProvisionedMigrationContainersInfo> ProvisionMigrationContainers(this Site site)
        {
            var key = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(key);
            return new ClientResult<ProvisionedMigrationContainersInfo>(new ProvisionedMigrationContainersInfo
            {
                DataContainerUri = StorageUri(site, "blob"),
                MetadataContainerUri = StorageUri(site, "blob"),
                EncryptionKey = key
            });
        }

        public static ClientResult<ProvisionedMigrationQueueInfo> ProvisionMigrationQueue(this Site site)
        {
            return new ClientResult<ProvisionedMigrationQueueInfo>(new ProvisionedMigrationQueueInfo { JobQueueUri = StorageUri(site, "queue") });
        }

        /// <summary>The job is queued; this stand-in has no import service to run it.</summary>
        public static ClientResult<Guid> CreateMigrationJob(this Site site, Guid gWebId, string azureContainerSourceUri, string azureContainerManifestUri, string azureQueueReportUri)
        {
            if (site.OpenWebById(gWebId) == null) throw new ServerException("The web was not found.", "System.ArgumentException");
            var id = Guid.NewGuid();
            lock (Jobs) Jobs[id] = MigrationJobState.Queued;
            return new ClientResult<Guid>(id);
        }

        public static ClientResult<Guid> CreateMigrationJobEncrypted(this Site site, Guid gWebId, string azureContainerSourceUri, string azureContainerManifestUri, string azureQueueReportUri, EncryptionOption options)
        {
            if (options == null || options.AES256CBCKey == null || options.AES256CBCKey.Length != 32)
                throw new ServerException("The encryption key must be 256 bits.", "System.ArgumentException");
            return CreateMigrationJob(site, gWebId, azureContainerSourceUri, azureContainerManifestUri, azureQueueReportUri);
        }

        /// <summary>None for a job this tenant does not know (as for a job that has ended).</summary>
        public static ClientResult<MigrationJobState> GetMigrationJobStatus(this Site site, Guid id)
        {
            MigrationJobState state;
            lock (Jobs)
                return new ClientResult<MigrationJobState>(Jobs.TryGetValue(id, out state) ? state : MigrationJobState.None);
        }
    }
}

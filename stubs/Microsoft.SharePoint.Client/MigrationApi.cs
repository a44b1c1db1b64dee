// Stand-in for SharePoint Online's migration API on Site (containers, queue and jobs of the
// import service). Each job is kept with its state. Where the setting AzureStorage.Endpoints
// (appSettings; else AZURE_STORAGE_ENDPOINTS) names the blob and queue endpoints of a local Azure
// Storage, such as Azurite's ("BlobEndpoint=http://127.0.0.1:10000/{0};QueueEndpoint=
// http://127.0.0.1:10001/{0}", {0} the account name), the site provisions its containers and queue
// there, in the storage's development account, and a job imports its package from the containers it
// names into this tenant (the manifest's folders, files and their properties; encrypted blobs with
// the job's key and the IV in their metadata; its URLs read decoded; an object that fails is logged as
// its own error, counted in TotalErrors, and the rest go on), writes its log, and its errors' log where
// objects failed, beside the manifest and reports on its queue: JobQueued, JobStart, Log (LogPath, for
// each log), JobEnd. Where the tenant is kept in a file (StandInTenant.cs),
// the job runs in its own process (stubs/SPOMigrationJobStandIn), so that it outlives the program that
// created it; else in this process. Without the storage setting the containers get names only.
// Only the members the project calls (079's package writer).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Queue;
using Newtonsoft.Json;

// The process a job runs in where the tenant is kept in a file.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SPOMigrationJobStandIn")]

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

        /// <summary>The local storage's development account at the endpoints the setting names; null without the setting.</summary>
        private static CloudStorageAccount Storage()
        {
            var endpoints = Endpoints();
            if (string.IsNullOrEmpty(endpoints)) return null;
            var credentials = CloudStorageAccount.DevelopmentStorageAccount.Credentials;
            return CloudStorageAccount.Parse("DefaultEndpointsProtocol=http;AccountName=" + credentials.AccountName + ";AccountKey=" +
                credentials.ExportBase64EncodedKey() + ";" + string.Format(endpoints, credentials.AccountName));
        }

        private static string Endpoints()
        {
            var endpoints = ConfigurationManager.AppSettings["AzureStorage.Endpoints"];
            return string.IsNullOrEmpty(endpoints) ? Environment.GetEnvironmentVariable("AZURE_STORAGE_ENDPOINTS") : endpoints;
        }

        private static string Container(CloudStorageAccount storage, Site site)
        {
            if (storage == null) return StorageUri(site, "blob");
            var container = storage.CreateCloudBlobClient().GetContainerReference("spo" + Guid.NewGuid().ToString("N"));
            container.CreateIfNotExists();
            return container.Uri + container.GetSharedAccessSignature(new SharedAccessBlobPolicy
            {
                SharedAccessExpiryTime = DateTime.UtcNow.AddDays(3),
                Permissions = SharedAccessBlobPermissions.Read | SharedAccessBlobPermissions.Write | SharedAccessBlobPermissions.List | SharedAccessBlobPermissions.Create | SharedAccessBlobPermissions.Delete
            });
        }

        public static ClientResult<ProvisionedMigrationContainersInfo> ProvisionMigrationContainers(this Site site)
        {
            var key = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(key);
            var storage = Storage();
            return new ClientResult<ProvisionedMigrationContainersInfo>(new ProvisionedMigrationContainersInfo
            {
                DataContainerUri = Container(storage, site),
                MetadataContainerUri = Container(storage, site),
                EncryptionKey = key
            });
        }

        public static ClientResult<ProvisionedMigrationQueueInfo> ProvisionMigrationQueue(this Site site)
        {
            var storage = Storage();
            if (storage == null)
                return new ClientResult<ProvisionedMigrationQueueInfo>(new ProvisionedMigrationQueueInfo { JobQueueUri = StorageUri(site, "queue") });
            var queue = storage.CreateCloudQueueClient().GetQueueReference("spo" + Guid.NewGuid().ToString("N"));
            queue.CreateIfNotExists();
            return new ClientResult<ProvisionedMigrationQueueInfo>(new ProvisionedMigrationQueueInfo
            {
                JobQueueUri = queue.Uri + queue.GetSharedAccessSignature(new SharedAccessQueuePolicy
                {
                    SharedAccessExpiryTime = DateTime.UtcNow.AddDays(3),
                    Permissions = SharedAccessQueuePermissions.Read | SharedAccessQueuePermissions.Add | SharedAccessQueuePermissions.Update | SharedAccessQueuePermissions.ProcessMessages
                })
            });
        }

        /// <summary>The job is queued and, with the storage setting, run in the background (in its own process where the tenant is kept in a file).</summary>
        public static ClientResult<Guid> CreateMigrationJob(this Site site, Guid gWebId, string azureContainerSourceUri, string azureContainerManifestUri, string azureQueueReportUri)
        {
            return CreateJob(site, gWebId, azureContainerSourceUri, azureContainerManifestUri, azureQueueReportUri, null);
        }

        public static ClientResult<Guid> CreateMigrationJobEncrypted(this Site site, Guid gWebId, string azureContainerSourceUri, string azureContainerManifestUri, string azureQueueReportUri, EncryptionOption options)
        {
            if (options == null || options.AES256CBCKey == null || options.AES256CBCKey.Length != 32)
                throw new ServerException("The encryption key must be 256 bits.", "System.ArgumentException");
            return CreateJob(site, gWebId, azureContainerSourceUri, azureContainerManifestUri, azureQueueReportUri, options.AES256CBCKey);
        }

        private static ClientResult<Guid> CreateJob(Site site, Guid webId, string source, string manifest, string queue, byte[] key)
        {
            if (site.OpenWebById(webId) == null) throw new ServerException("The web was not found.", "System.ArgumentException");
            var id = Guid.NewGuid();
            lock (Jobs) Jobs[id] = MigrationJobState.Queued;
            if (Storage() != null)
            {
                Report(queue, id, "JobQueued");
                var siteUrl = site.Url;
                var tenant = StandInTenant.TenantFile();
                if (tenant == null)
                    Task.Run(() => Import(siteUrl, webId, id, source, manifest, queue, key));
                else
                {
                    StandInTenant.Save();
                    var host = Path.Combine(Path.GetDirectoryName(typeof(SiteMigrationExtensions).Assembly.Location), "SPOMigrationJobStandIn.exe");
                    var arguments = string.Join(" ", new[] { siteUrl, webId.ToString(), id.ToString(), source, manifest, queue, key == null ? "-" : Convert.ToBase64String(key) }.Select(a => "\"" + a + "\""));
                    bool mono = Type.GetType("Mono.Runtime") != null;
                    var start = new ProcessStartInfo(mono ? "mono" : host, mono ? "\"" + host + "\" " + arguments : arguments) { UseShellExecute = false };
                    start.EnvironmentVariables[StandInTenant.TenantVariable] = tenant;
                    start.EnvironmentVariables["AZURE_STORAGE_ENDPOINTS"] = Endpoints();
                    Process.Start(start);
                }
            }
            return new ClientResult<Guid>(id);
        }

        /// <summary>Imports the package the job names, then writes its log and reports its end.</summary>
        internal static void Import(string siteUrl, Guid webId, Guid id, string source, string manifest, string queue, byte[] key)
        {
            StringBuilder log = new StringBuilder(), err = new StringBuilder();
            int objects = 0, errors = 0;
            var files = new CloudBlobContainer(new Uri(source));
            var metadata = new CloudBlobContainer(new Uri(manifest));
            try
            {
                lock (Jobs) Jobs[id] = MigrationJobState.Processing;
                Report(queue, id, "JobStart");
                var context = new ClientContext(siteUrl);
                var web = context.Site.OpenWebById(webId);
                XNamespace ns = "urn:deployment-manifest-schema";
                var package = XDocument.Load(new MemoryStream(Read(metadata, "manifest.xml", key)));
                foreach (var spObject in package.Root.Elements(ns + "SPObject"))
                {
                    // The manifest gives a file's URL percent-encoded: the host reads every URL decoded.
                    var url = (string)spObject.Attribute("Url");
                    if (url != null) url = Uri.UnescapeDataString(url);
                    // An object that fails is reported as its own error; the import goes on with the rest.
                    try
                    {
                        // A folder's list item names the folder's parent and its own name.
                        var listItem = spObject.Element(ns + "ListItem");
                        if (listItem != null && (string)listItem.Attribute("FileSystemObjectType") == "Folder")
                            url = url.TrimEnd('/') + "/" + (string)listItem.Attribute("Name");
                        var list = url == null ? null : web.Lists.FirstOrDefault(l => url.StartsWith(l.RootFolder.ServerRelativeUrl + "/", StringComparison.OrdinalIgnoreCase));
                        if (list == null) continue;
                        ListItem item;
                        switch ((string)spObject.Attribute("ObjectType"))
                        {
                            case "SPFolder":
                                list.RootFolder.Folders.Add(url);
                                log.AppendLine("Folder " + url);
                                break;
                            case "SPFile":
                                var file = spObject.Element(ns + "File");
                                var fileValue = (string)file.Attribute("FileValue") ?? file.Descendants(ns + "File").Select(v => (string)v.Attribute("FileValue")).Last();
                                var folder = list.RootFolder.Folders.Add(url.Substring(0, url.LastIndexOf('/')));
                                item = folder.Files.Add(new FileCreationInformation { Url = url, Content = Read(files, fileValue, key), Overwrite = true }).ListItemAllFields;
                                foreach (var time in new[] { "Created", "LastModified" })
                                    if (!string.IsNullOrEmpty((string)file.Attribute("Time" + time)))
                                        item[time.Replace("Last", "")] = DateTime.Parse((string)file.Attribute("Time" + time), System.Globalization.CultureInfo.InvariantCulture,
                                            System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal);
                                foreach (var property in file.Elements(ns + "Properties").Elements(ns + "Property"))
                                    item[(string)property.Attribute("Name")] = (string)property.Attribute("Value");
                                item.SystemUpdate();
                                log.AppendLine("File " + url);
                                break;
                            case "SPListItem":
                                var target = web.GetFileByServerRelativeUrl(url);
                                item = target.Exists ? target.ListItemAllFields : web.GetFolderByServerRelativeUrl(url).ListItemAllFields;
                                foreach (var value in listItem.Elements(ns + "FieldValues").Elements(ns + "FieldValue"))
                                {
                                    var field = list.Fields.FirstOrDefault(f => f.Id.ToString() == ((string)value.Attribute("FieldId")).Trim('{', '}'));
                                    item[field == null ? (string)value.Attribute("Name") : field.InternalName] = (string)value.Attribute("Value");
                                }
                                item.SystemUpdate();
                                break;
                            default:
                                continue;
                        }
                        objects++;
                    }
                    catch (Exception ex)
                    {
                        errors++;
                        log.AppendLine("Error " + url + ": " + ex.Message);
                        err.AppendLine("Error " + url + ": " + ex.Message);
                    }
                }
                context.ExecuteQuery();
            }
            catch (Exception ex)
            {
                errors++;
                log.AppendLine("Error " + ex.Message);
                err.AppendLine("Error " + ex.Message);
            }
            try
            {
                // The log and, where objects failed, their errors in a log of their own (.err) lie beside the manifest,
                // encrypted as the package is (with a zero IV).
                foreach (var extension in new[] { ".log", ".err" }.Take(errors == 0 ? 1 : 2))
                {
                    var logName = "Import-" + id + extension;
                    var content = Encoding.UTF8.GetBytes((extension == ".log" ? log : err).ToString());
                    if (key != null)
                        using (var aes = Aes.Create())
                        using (var encryptor = aes.CreateEncryptor(key, new byte[16]))
                            content = encryptor.TransformFinalBlock(content, 0, content.Length);
                    metadata.GetBlockBlobReference(logName).UploadFromByteArray(content, 0, content.Length);
                    Report(queue, id, "Log", "LogPath", logName);
                }
                Report(queue, id, "JobEnd", "ObjectsProcessed", objects.ToString(), "TotalErrors", errors.ToString());
            }
            finally
            {
                lock (Jobs) Jobs.Remove(id);
                StandInTenant.Save();
            }
        }

        /// <summary>A blob of the container, decrypted with the job's key and the IV in its metadata.</summary>
        private static byte[] Read(CloudBlobContainer container, string name, byte[] key)
        {
            var blob = container.GetBlockBlobReference(name);
            using (var stream = new MemoryStream())
            {
                blob.DownloadToStream(stream);
                var bytes = stream.ToArray();
                if (key == null) return bytes;
                using (var aes = Aes.Create())
                using (var decryptor = aes.CreateDecryptor(key, Convert.FromBase64String(blob.Metadata["IV"])))
                    return decryptor.TransformFinalBlock(bytes, 0, bytes.Length);
            }
        }

        /// <summary>A message on the job's queue: JSON of the job id, the message type and the values given.</summary>
        private static void Report(string queue, Guid id, string messageType, params string[] values)
        {
            var message = new Dictionary<string, string> { { "JobId", id.ToString() }, { "MessageType", messageType }, { "Time", DateTime.UtcNow.ToString("o") } };
            for (int i = 0; i < values.Length; i += 2) message[values[i]] = values[i + 1];
            new CloudQueue(new Uri(queue)).AddMessage(new CloudQueueMessage(JsonConvert.SerializeObject(message)));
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

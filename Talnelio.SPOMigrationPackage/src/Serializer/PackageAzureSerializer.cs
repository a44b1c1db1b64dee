/*
 * Writes each part of a migration package to its own block blob in an Azure storage container,
 * giving the PackageSerializer base class one writable stream per part. The constructor parses the
 * target's connection string, picks the container named by the target's ContainerId, and creates
 * that container if it is missing. This means the container exists before any Create...Stream
 * override runs. Each override opens a write stream to a fixed blob name.
 */
using System.IO;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Talnelio.SPOMigrationPackage.Targets;


namespace Talnelio.SPOMigrationPackage.Serializer {
  public class PackageAzureSerializer : PackageSerializer {
    private readonly AzureTarget azureTarget;
    private readonly CloudBlobContainer container;

    public PackageAzureSerializer(AzureTarget azureTarget)
    {
      this.azureTarget = azureTarget;

      CloudBlobClient blobClient = CloudStorageAccount.Parse(this.azureTarget.StorageConnectionString).CreateCloudBlobClient();
      // The container name is ContainerId with "-data" appended, so a ContainerId of "job1" gives
      // the container "job1-data".
      container = blobClient.GetContainerReference(this.azureTarget.ContainerId + @"-data");
      // This call reaches storage from inside the constructor, so the serializer is only built
      // once the container exists.
      container.CreateIfNotExists();
    }

    protected override Stream CreateExportSettingsStream() {
      // OpenWrite replaces any existing blob with this name, and the uploaded content is committed
      // only when the returned stream is closed.
      return container.GetBlockBlobReference("export-settings.xml").OpenWrite();
    }

    protected override Stream CreateLookupListMapStream() {
      return container.GetBlockBlobReference("lookup-list-map.xml").OpenWrite();
    }

    protected override Stream CreateRequirementsStream() {
      return container.GetBlockBlobReference("requirements.xml").OpenWrite();
    }

    protected override Stream CreateViewFormsListStream() {
      return container.GetBlockBlobReference("view-forms-list.xml").OpenWrite();
    }

    protected override Stream CreateRootObjectMapStream() {
      return container.GetBlockBlobReference("_ObjectIdentityMap.xml").OpenWrite();
    }

    protected override Stream CreateUserGroupStream() {
      return container.GetBlockBlobReference("members.txt").OpenWrite();
    }

    protected override Stream CreateManifestStream() {
      return container.GetBlockBlobReference("manifest.xml").OpenWrite();
    }

    protected override Stream CreateSystemDataStream() {
      return container.GetBlockBlobReference("system.xml").OpenWrite();
    }
  }
}

/*
 * Holds the settings for an Azure storage target: the connection string, the container, whether
 * Azure storage provided by SharePoint Online is used, and whether encryption is on. All are set
 * once in the constructor.
 */
namespace Talnelio.SPOMigrationPackage.Targets
{
    public class AzureTarget
    {
        public AzureTarget(string storageConnectionString, string containerId, bool useSPOProvidedAzure, bool encryption)
        {
            StorageConnectionString = storageConnectionString;
            ContainerId = containerId;
            UseSpoProvidedAzure = useSPOProvidedAzure;
            // The queue name is taken from the container id, so both always share one value.
            AzureQueueName = containerId;
            Encryption = encryption;
        }

        public string StorageConnectionString { get; private set; }
        public string AzureQueueName { get; private set; }
        public string ContainerId { get; private set; }
        public bool UseSpoProvidedAzure { get; private set; }
        public bool Encryption { get; private set; }
    }
}

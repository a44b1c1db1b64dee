/*
 * Write-side contract for migration packages: it registers packages, stores job details for a
 * package, updates status, deletes packages and adds sub-packages; every member except the delete
 * returns a bool.
 */
namespace Talnelio.Common.SPOMigration.DataStore.Writer
{
    public interface IDataWriter
    {
        bool RegisterMigrationPackage(MigrationPackage package);
        bool WriteJobDetails(string packageId, string jobId, string fileContainerSasUri,
            string packageContatinerSasUri, string reportingQueueSasUrl, string isSpoProvidedAzure, string encryptionKey,
            string status);

        bool UpdateMigrationPackageStatus(string packageId, string status);
        void DeleteMigrationPackage(string packageId);
        bool WriteMigrationSubPackage(MigrationSubPackage subPackage);
    }
}

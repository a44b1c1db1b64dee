/*
 * Shared types for the storage layer: a selector between credential and migration package data, a
 * helper that turns an id into a local private MSMQ queue path, and the migration package record.
 * That record's string properties are serialized into queue messages and filled by name from
 * database columns.
 */
using System.Messaging;

namespace Talnelio.Common.SPOMigration.DataStore
{
    public enum DataType
    {
        Credential,
        MigrationPackage
    }

    public static class Util
    {
        /// <summary>
        /// Builds the queue path for an id. For example, id "42" with MigrationPackage gives
        /// ".\private$\MigrationPackageQueue-42", while a null or empty id, or a type matching
        /// neither branch, yields an empty string.
        /// </summary>
        public static string GetQueueName(string id, DataType messageQueueType)
        {
            string queueName = string.Empty;

            if (string.IsNullOrEmpty(id))
            {
                return queueName;
            }

            if (DataType.Credential == messageQueueType)
            {
                queueName = $@"{@".\private$\MigrationCredentialQueue"}-{id}";
            }
            else if (DataType.MigrationPackage == messageQueueType)
            {
                queueName = $@"{@".\private$\MigrationPackageQueue"}-{id}";
            }

            return queueName;
        }
    }

    public class MigrationPackage
    {
        public string DateCreated { get; set; }
        public string DeployerId { get; set; }
        public string PackageId { get; set; }
        public string JobId { get; set; }
        public string FileContainerSasUrl { get; set; }
        public string PackageContainerSasUrl { get; set; }
        public string ReportingQueueSasUrl { get; set; }
        public string Status { get; set; }
        public string AzureStorageConnectionString { get; set; }
        public string ProjectLocation { get; set; }
        public string IsSPOProvidedAzure { get; set; }
        public string EncryptionKey { get; set; }
    }
}

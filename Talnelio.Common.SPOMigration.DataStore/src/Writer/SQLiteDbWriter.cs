/*
 * Writes migration package, sub-package and credential rows through the SQLite connection
 * inherited from SQLiteHandler. Each method runs one parameterised Dapper statement inside
 * lock(LockObject), then calls ReleaseLockedConnection in a finally block.
 * RegisterMigrationPackage inserts a package row, and WriteJobDetails and
 * UpdateMigrationPackageStatus later change it, both matching on PackageId. Boolean results come
 * from the affected-row count. The delete methods return nothing, so a missing row is not
 * reported, and any exception from Execute reaches the caller.
 */
using System;
using Dapper;

namespace Talnelio.Common.SPOMigration.DataStore.Writer
{
    /// <summary>
    /// Every write ends by clearing the shared connection lock flag, even when it fails, so a
    /// caller that called LockConnection is released.
    /// </summary>
    public class SQLiteDbWriter : SQLiteHandler, IDataWriter
    {
        /// <summary>
        /// Sets DateCreated as a UTC timestamp such as "2000-01-02 03:04:05" and overwrites any
        /// value the caller supplied. The job fields stay unset until WriteJobDetails.
        /// </summary>
        public bool RegisterMigrationPackage(MigrationPackage package)
        {
            package.DateCreated = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");

            // Stays -1 if Execute throws; the exception still propagates after the finally block.
            int recordsAffected = -1;
            try
            {
                // Only one caller holding LockObject can run a statement at a time. Dapper binds
                // each @ name to the property of the same name on package, so those properties
                // must be set before the call.
                lock (LockObject)
                    recordsAffected = SQLiteConnection.Execute("INSERT INTO MigrationPackage " +
                                                               "(DateCreated, DeployerId, PackageId, Status, AzureStorageConnectionString, ProjectLocation) " +
                                                               "VALUES (@DateCreated, @DeployerId, @PackageId, @Status, @AzureStorageConnectionString, @ProjectLocation)",
                                                               package);
            }
            finally
            {
                // This runs after the lock has been left, whether Execute returned or threw, so
                // the lock flag is cleared on both paths.
                ReleaseLockedConnection();
            }

            // True only when a row was inserted.
            return recordsAffected > 0;
        }

        /// <summary>
        /// Fills in the job columns and the status of a row that RegisterMigrationPackage created.
        /// It returns false when packageId matches no row.
        /// </summary>
        public bool WriteJobDetails(string packageId, string jobId, string fileContainerSasUri, string packageContatinerSasUri, string reportingQueueSasUrl,
                                                     string isSpoProvidedAzure, string encryptionKey, string status)
        {
            int recordsAffected = -1;
            try
            {
                // The anonymous object's member names must match the @ names in the SQL. Status is
                // named outright to match @Status, and the other members keep the parameter names.
                lock (LockObject)
                    recordsAffected = SQLiteConnection.Execute("UPDATE MigrationPackage SET " +
                                                                "JobId = @jobId, " +
                                                                "FileContainerSasUrl = @fileContainerSasUri, " +
                                                                "PackageContainerSasUrl = @packageContatinerSasUri, " +
                                                                "ReportingQueueSasUrl = @reportingQueueSasUrl, " +
                                                                "IsSPOProvidedAzure = @isSpoProvidedAzure, " +
                                                                "EncryptionKey = @encryptionKey, " +
                                                                "Status = @Status " +
                                                                "WHERE PackageId = @packageId",
                                                               new
                                                               {
                                                                   packageId,
                                                                   jobId,
                                                                   fileContainerSasUri,
                                                                   packageContatinerSasUri,
                                                                   reportingQueueSasUrl,
                                                                   isSpoProvidedAzure,
                                                                   encryptionKey,
                                                                   Status = status
                                                               });
            }
            finally
            {
                ReleaseLockedConnection();
            }

            // Each row with this PackageId is updated. For example, if two rows share it,
            // recordsAffected is 2 and the result is still true.
            return recordsAffected > 0;
        }

        /// <summary>
        /// Returns false when packageId matches no row.
        /// </summary>
        public bool UpdateMigrationPackageStatus(string packageId, string status)
        {
            int recordsAffected = -1;
            try
            {
                // Only the Status column changes; the job columns written by WriteJobDetails are
                // kept.
                lock (LockObject)
                    recordsAffected = SQLiteConnection.Execute("UPDATE MigrationPackage SET Status = @Status WHERE PackageId = @PackageId",
                                                               new { PackageId = packageId, Status = status });
            }
            finally
            {
                ReleaseLockedConnection();
            }

            return recordsAffected > 0;
        }

        /// <summary>
        /// Removes every Credential row for deployerId. A deployer with no rows affects nothing and
        /// raises no error.
        /// </summary>
        public void DeleteCredential(string deployerId)
        {
            try
            {
                lock (LockObject)
                    SQLiteConnection.Execute("DELETE FROM Credential WHERE DeployerId = @DeployerId", new { DeployerId = deployerId });
            }
            finally
            {
                ReleaseLockedConnection();
            }
        }

        public void DeleteMigrationPackage(string packageId)
        {
            try
            {
                // Only MigrationPackage rows are deleted here. MigrationSubPackage rows with the
                // same PackageId are not touched by this statement.
                lock (LockObject)
                    SQLiteConnection.Execute("DELETE FROM MigrationPackage WHERE PackageId = @PackageId", new { PackageId = packageId });
            }
            finally
            {
                ReleaseLockedConnection();
            }
        }

        /// <summary>
        /// Each call inserts a new row; duplicates depend on the table's constraints.
        /// </summary>
        public bool WriteMigrationSubPackage(MigrationSubPackage subPackage)
        {
            int recordsAffected = -1;
            try
            {
                // subPackage supplies PackageId and SubPackageId through properties of the same
                // names.
                lock (LockObject)
                    recordsAffected = SQLiteConnection.Execute("INSERT INTO MigrationSubPackage(PackageId, SubPackageId) " +
                                                               "VALUES (@PackageId,@SubPackageId)", subPackage);
            }
            finally
            {
                ReleaseLockedConnection();
            }

            // A failed insert throws before this line, so false is returned only when the
            // statement reports no inserted row.
            return recordsAffected > 0;
        }
    }
}

/*
 * Exposes a single-instance WCF service that forwards migration-package operations to a data-store
 * reader and writer, and keeps a short in-memory list of completed packages. Contract objects
 * coming in are copied field by field into data-store objects before reaching the writer. Rows
 * coming back from the reader are copied into contract objects, with the stored creation-date text
 * parsed and marked as UTC. Every database call except the lazily enumerated GetMigrationPackages
 * logs a failure through Log.LogError and rethrows it. The completed-package list is static and
 * guarded by locking on the list object itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.SPOMigration.DataStore;
using Talnelio.Common.SPOMigration.DataStore.Reader;
using Talnelio.Common.SPOMigration.DataStore.Writer;
using Talnelio.SPOMigration.Common.Logging;

namespace Talnelio.Common.SPS2007SPOMigrationApiService
{
    /// <summary>
    /// With one instance and single concurrency, WCF routes every call through this one object, one
    /// call at a time. As a result, _dataReader and _dataWriter are shared by all callers without
    /// any locking of their own.
    /// </summary>
    [System.ServiceModel.ServiceBehavior(InstanceContextMode = System.ServiceModel.InstanceContextMode.Single, ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Single)]
    public class SPOMigrationApiService : SQLiteDataAccess, ISPOMigrationApiService, IDeltaService, IAutoMigrationService, IDeltaMigrationService
    {
        private readonly IDataReader _dataReader;
        private readonly IDataWriter _dataWriter;

        /// <summary>
        /// The base class receives the shared TalnelioLogger singleton. The reader and writer are
        /// created once here and reused for the lifetime of the single service instance.
        /// </summary>
        public SPOMigrationApiService() : base(SPS2007SPOMigrationReportingService.TalnelioLogger.Instance)
        {
            _dataReader = new SQLiteDbReader();
            _dataWriter = new SQLiteDbWriter();
        }
        
        /// <summary>
        /// Impersonation Allowed lets the operation run as the caller only when the host turns
        /// caller impersonation on. The same setting appears on every other operation here except
        /// UpdateMigrationPackageStatus.
        /// </summary>
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public bool RegisterMigrationPackage(MigrationPackage package)
        {
            // Only these five fields are copied at registration. The job id, SAS URLs, queue URL,
            // SPO-provided flag and encryption key are stored through WriteJobDetails instead.
            var migrationPackage = new SPOMigration.DataStore.MigrationPackage
            {
                DeployerId = package.DeployerId,
                PackageId = package.PackageId,
                Status = package.Status,
                AzureStorageConnectionString = package.AzureStorageConnectionString,
                ProjectLocation = package.ProjectLocation
            };

            try
            {
                return _dataWriter.RegisterMigrationPackage(migrationPackage);
            }
            catch (Exception exc)
            {
                Log.LogError(exc, "Exception from RegisterMigrationPackage db call");
                // A bare throw rethrows the same exception with its original stack trace, so the
                // caller still receives the failure after it has been logged.
                throw;
            }
        }

        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public bool WriteJobDetails(string jobId, MigrationPackage migrationPackage)
        {
            try
            {
                // The writer takes its values by position. The order is the package id, then the
                // separately passed jobId, then the two container SAS URLs, the queue URL, the
                // SPO-provided flag, the key and the status.
                return _dataWriter.WriteJobDetails(migrationPackage.PackageId,
                    jobId,
                    migrationPackage.FileContainerSasUrl,
                    migrationPackage.PackageContainerSasUrl,
                    migrationPackage.ReportingQueueSasUrl,
                    migrationPackage.IsSPOProvidedAzure,
                    migrationPackage.EncryptionKey,
                    migrationPackage.Status);

            }
            catch (Exception exc)
            {
                Log.LogError(exc, "Exception from WriteJobDetails db call");
                throw;
            }
        }

        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public bool WriteMigrationSubPackage(MigrationSubPackage subPackage)
        {
            // Only the parent package id and the sub-package id are carried over to the data-store
            // object.
            var migrationSubPackage = new SPOMigration.DataStore.MigrationSubPackage
            {
                PackageId = subPackage.PackageId,
                SubPackageId = subPackage.SubPackageId
            };

            try
            {
                return _dataWriter.WriteMigrationSubPackage(migrationSubPackage);
            }
            catch (Exception exc)
            {
                Log.LogError(exc, "Exception from WriteMigrationSubPackageMethod db call");
                throw;
            }
        }

        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public void DeleteMigrationPackage(string packageId)
        {
            try
            {
                _dataWriter.DeleteMigrationPackage(packageId);
            }
            catch (Exception exc)
            {
                // The package id is passed as a structured log property, so a failed delete can be
                // traced to the package it was for.
                Log.LogError(exc, "Exception from DeleteMigrationPackage db call. PackageId:{PackageId}", packageId);
                throw;
            }
        }

        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public bool IsExist(string id, DataType dataType)
        {
            try
            {
                // The contract enum is cast to the data-store enum by numeric value, so both enums
                // must give each member the same underlying number.
                return _dataReader.IsExist(id, (SPOMigration.DataStore.DataType) dataType);
            }
            catch (Exception exc)
            {
                Log.LogError(exc, "Exception from IsExist {DataType} db call", dataType.ToString());
                throw;
            }
        }

        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public IEnumerable<MigrationPackage> GetMigrationPackagesByDeployerId(string deployerId)
        {
            var migrationPackages = new List<MigrationPackage>();

            try
            {
                // Every row is copied into the list inside the try. Any read or date-parse failure
                // is therefore logged before being rethrown, and the caller gets either the
                // complete list or an exception. When nothing matches, the caller gets an empty
                // list.
                foreach (var migrationPackage in _dataReader.GetMigrationPackagesByDeployerId(deployerId))
                {
                    // DateTime.Parse reads the stored text using the current culture and throws if
                    // it cannot read it. SpecifyKind only labels the result as UTC and does not
                    // shift the clock value. This mapping copies EncryptionKey but leaves
                    // ReportingQueueSasUrl and IsSPOProvidedAzure at their defaults.
                    var current = new MigrationPackage
                    {
                        DateCreated = DateTime.SpecifyKind(DateTime.Parse(migrationPackage.DateCreated), DateTimeKind.Utc),
                        DeployerId = migrationPackage.DeployerId,
                        JobId = migrationPackage.JobId,
                        PackageId = migrationPackage.PackageId,
                        FileContainerSasUrl = migrationPackage.FileContainerSasUrl,
                        PackageContainerSasUrl = migrationPackage.PackageContainerSasUrl,
                        Status = migrationPackage.Status,
                        AzureStorageConnectionString = migrationPackage.AzureStorageConnectionString,
                        ProjectLocation = migrationPackage.ProjectLocation,
                        EncryptionKey = migrationPackage.EncryptionKey
                    };

                    migrationPackages.Add(current);
                }
            }
            catch (Exception exc)
            {
                Log.LogError(exc, "Exception from GetMigrationPackage db call");
                throw;
            }

            return migrationPackages;
        }

        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public MigrationPackage GetMigrationPackageByPackageId(string packageId)
        {
            // This empty instance is never returned. Every path either returns null for a missing
            // package, returns the mapped copy, or throws.
            var migrationPackage = new MigrationPackage();
            
            try
            {
                var package = _dataReader.GetMigrationPackageByPackageId(packageId);
                // just in case to check if null obj
                if (package == null)
                {
                    return null;
                }
                // This copy leaves out EncryptionKey, ReportingQueueSasUrl and IsSPOProvidedAzure,
                // so callers receive those at their default values.
                migrationPackage = new MigrationPackage
                {
                    DateCreated = DateTime.SpecifyKind(DateTime.Parse(package.DateCreated), DateTimeKind.Utc),
                    DeployerId = package.DeployerId,
                    JobId = package.JobId,
                    PackageId = package.PackageId,
                    FileContainerSasUrl = package.FileContainerSasUrl,
                    PackageContainerSasUrl = package.PackageContainerSasUrl,
                    Status = package.Status,
                    AzureStorageConnectionString = package.AzureStorageConnectionString,
                    ProjectLocation = package.ProjectLocation
                };
            }
            catch (Exception exc)
            {
                Log.LogError(exc, "Exception from GetMigrationPackageByPackageId db call");
                throw;
            }

            return migrationPackage;
        }

        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public IEnumerable<MigrationPackage> GetMigrationPackages(string status)
        {
            // This is an iterator, so the reader is not called until the caller starts
            // enumerating. A yield return cannot sit inside a try block that has a catch clause,
            // so read or parse failures surface in the caller's loop and are not logged here.
            // Enumerating twice queries the reader twice.
            foreach (var migrationPackage in _dataReader.GetMigrationPackages(status))
            {
                // This is the only mapping that copies all twelve fields, including the queue URL
                // and the SPO-provided flag.
                var current = new MigrationPackage
                {
                    DateCreated = DateTime.SpecifyKind(DateTime.Parse(migrationPackage.DateCreated), DateTimeKind.Utc),
                    DeployerId = migrationPackage.DeployerId,
                    JobId = migrationPackage.JobId,
                    PackageId = migrationPackage.PackageId,
                    FileContainerSasUrl = migrationPackage.FileContainerSasUrl,
                    PackageContainerSasUrl = migrationPackage.PackageContainerSasUrl,
                    Status = migrationPackage.Status,
                    AzureStorageConnectionString = migrationPackage.AzureStorageConnectionString,
                    ReportingQueueSasUrl = migrationPackage.ReportingQueueSasUrl,
                    IsSPOProvidedAzure = migrationPackage.IsSPOProvidedAzure,
                    EncryptionKey = migrationPackage.EncryptionKey,
                    ProjectLocation = migrationPackage.ProjectLocation
                };
                yield return current;
            }
        }

        /// <summary>
        /// Because the list is static, it is shared across the whole process and held only in
        /// memory, so its contents are lost when the process ends. The newest package sits at the
        /// front and the oldest at the back.
        /// </summary>
        public static LinkedList<MigrationPackage> ComplaetedPackageList = new LinkedList<MigrationPackage>();

        /// <summary>
        /// Saves in memory the completed package 
        /// </summary>
        /// <param name="package"></param>
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public void SetCompletedMigrationPackage(MigrationPackage package)
        {
            lock (ComplaetedPackageList)
            {
                // Trimming happens before adding, and only when more than 10 entries are held. For
                // example, with 11 entries the oldest is removed and the new one is added, leaving
                // 11 again, so the list stops growing at 11.
                if (ComplaetedPackageList.Count > 10)
                {
                    ComplaetedPackageList.RemoveLast();
                }

                ComplaetedPackageList.AddFirst(package);
            }
        }
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public LinkedList<MigrationPackage> GetCompletedMigrationPackage()
        {
            lock (ComplaetedPackageList) 
            {
                // The shared list object itself is returned, not a snapshot. The lock is held only
                // until the return, so the caller works with the list outside it.
                return ComplaetedPackageList;
            }
        }
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public bool RemoveCompletedMigrationPackage(MigrationPackage package)
        {
            lock (ComplaetedPackageList)
            {
                try
                {
                    // Entries are matched by PackageId only. If no entry matches, First throws
                    // InvalidOperationException and the catch turns it into false. If several
                    // entries match, only the one nearest the front is removed. A null package
                    // also ends in false.
                    return (ComplaetedPackageList.Remove(ComplaetedPackageList.Where(x => x.PackageId == package.PackageId).First()));
                }
                catch
                {
                    return false;
                }
                
            }

        }

        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public MigrationPackage GetMigrationPackageByJobId(string jobId)
        {
            var migrationPackage = new MigrationPackage();

            try
            {
                // The reader returns null for an unknown job id, and that null is passed straight
                // back to the caller.
                var package = _dataReader.GetMigrationPackageByJobId(jobId);
                // just in case to check if null obj
                if (package == null)
                {
                    return null;
                }
                // EncryptionKey and the queue fields are not copied here, unlike in
                // GetMigrationPackages; DateCreated is.
                migrationPackage = new MigrationPackage
                {
                    DateCreated = DateTime.SpecifyKind(DateTime.Parse(package.DateCreated), DateTimeKind.Utc),
                    DeployerId = package.DeployerId,
                    JobId = package.JobId,
                    PackageId = package.PackageId,
                    FileContainerSasUrl = package.FileContainerSasUrl,
                    PackageContainerSasUrl = package.PackageContainerSasUrl,
                    Status = package.Status,
                    AzureStorageConnectionString = package.AzureStorageConnectionString,
                    ProjectLocation = package.ProjectLocation
                };
            }
            catch (Exception exc)
            {
                Log.LogError(exc, "Exception from GetMigrationPackageByJobId db call");
                throw;
            }

            return migrationPackage;
        }

        /// <summary>
        ///     Return true if the last job returned a result. If job didnt find any result return false
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public bool IsMigrationJobEndedByProject(string project)
        {
            try
            {
                // The reader alone decides the true or false meaning; this method adds only
                // logging around the call.
                return _dataReader.IsMigrationJobEndedByProject(project);
            }
            catch (Exception exc)
            {
                Log.LogError(exc, "Exception from IsMigrationJobEnded db call");
                throw;
            }
        }

        // method that updates the status
        public bool UpdateMigrationPackageStatus(string packageId, string status)
        {
            try
            {
                // The writer's result is returned unchanged. Unlike the other operations, this one
                // has no OperationBehavior attribute.
                return _dataWriter.UpdateMigrationPackageStatus(packageId, status);
            }
            catch (Exception exc)
            {
                Log.LogError(exc, "Exception from UpdateMigrationPackageStatus db call");
                throw;
            }
        }
    }
}

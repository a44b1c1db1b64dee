/*
 * Read-side contract for migration packages: existence checks by id and data type, lookups by
 * deployer, status, package id or job id, and whether a project's migration job has ended.
 */
using System.Collections.Generic;

namespace Talnelio.Common.SPOMigration.DataStore.Reader
{
    public interface IDataReader
    {
        bool IsExist(string id, DataType dataType);
        IEnumerable<MigrationPackage> GetMigrationPackagesByDeployerId(string deployerId);
        IEnumerable<MigrationPackage> GetMigrationPackages(string status);
        MigrationPackage GetMigrationPackageByPackageId(string packageId);
        MigrationPackage GetMigrationPackageByJobId(string jobId);
        bool IsMigrationJobEndedByProject(string project);
    }
}

/*
 * Answers package queries with Dapper over the single SQLite connection held by the base class,
 * mapping MigrationPackage rows by column name onto the record's properties. The queries are
 * buffered, so results are fully read before returning.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;

namespace Talnelio.Common.SPOMigration.DataStore.Reader
{
    public class SQLiteDbReader : SQLiteHandler, IDataReader
    {
        /// <summary>
        /// Only package ids are looked up; a credential id returns false here.
        /// </summary>
        public bool IsExist(string id, DataType dataType)
        {
            if (dataType == DataType.MigrationPackage)
                return GetMigrationPackageByPackageId(id) != null;

            return false;
        }

        public IEnumerable<MigrationPackage> GetMigrationPackages(string status)
        {
            string query = "SELECT * FROM MigrationPackage WHERE STATUS=@Status";
            // A null status is bound as an empty string rather than as NULL.
            return SQLiteConnection.Query<MigrationPackage>(query, new { Status = status ?? string.Empty }, buffered: true);
        }

        public IEnumerable<MigrationPackage> GetMigrationPackagesByDeployerId(string deployerId)
        {
            return SQLiteConnection.Query<MigrationPackage>("SELECT * FROM MigrationPackage WHERE DeployerId=@DeployerId", new { DeployerId = deployerId }, buffered: true);
        }

        public MigrationPackage GetMigrationPackageByPackageId(string packageId)
        {
            return SQLiteConnection.Query<MigrationPackage>("SELECT * FROM MigrationPackage WHERE PackageId=@PackageId",
                                                             new { PackageId = packageId },
                                                             buffered: true).FirstOrDefault();
        }

        public MigrationPackage GetMigrationPackageByJobId(string jobId)
        {
            return SQLiteConnection.Query<MigrationPackage>("SELECT * FROM MigrationPackage WHERE JobId=@JobId",
                                                             new { JobId = jobId },
                                                             buffered: true).FirstOrDefault();
        }

        public bool IsMigrationJobEndedByProject(string project)
        {
            // GROUP BY yields each distinct status once. The job counts as ended when the project
            // has no rows or when its only status is "JobEnd". For example, statuses {JobEnd} give
            // true, while {JobEnd, Queued} give two groups and false.
            List<string> status = SQLiteConnection.Query<string>("SELECT STATUS FROM MigrationPackage WHERE ProjectLocation =@Project GROUP BY STATUS",
                                                                  new { Project = project }).ToList();

            if (status.Count == 0 || (status.Count == 1 && status.First() == "JobEnd"))
                return true;

            return false;
        }
    }
}

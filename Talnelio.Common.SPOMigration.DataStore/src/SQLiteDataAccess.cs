/*
 * Supplies SQLite connections for the migration database and creates its schema. PrepareDatabase
 * must run first: it resolves the configured or default data source, creates the folder for the
 * file, stores a read-write and a read-only connection string, and runs the table scripts. After
 * that, each getter hands out a new, unopened connection built from one of those strings.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using Dapper;
using Talnelio.Common.SPOMigration.DataStore.Properties;

namespace Talnelio.Common.SPOMigration.DataStore
{
    public class SQLiteDataAccess : DatabaseAccess
    {
        /// <summary>
        /// Both strings are set only by PrepareDatabase and differ only in the ReadOnly flag.
        /// </summary>
        private string _connectionString;
        private string _readOnlyConnectionString;

        public SQLiteDataAccess(ITalnelioLogger logger) : base(logger)
        {
            _logger.Information("Using SQLite database");
        }

        /// <summary>
        /// Each call returns a new connection that the caller owns and must dispose.
        /// </summary>
        public override IDbConnection GetConnection()
        {
            return new SQLiteConnection(_connectionString);
        }

        public override IDbConnection GetReadOnlyConnection()
        {
            return new SQLiteConnection(_readOnlyConnectionString);
        }

        public override void PrepareDatabase()
        {
            _logger.Information("Preparing database");

            // Init SQLite ConnectionString & FilePath
            string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["SQLite"]?.ConnectionString ??
                                      @"Data source='%DefaultDir%\migration.db3'; Version=3";

            SQLiteConnectionStringBuilder conStringBuilder = new SQLiteConnectionStringBuilder(connectionString);
            var databaseFilePath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Talnelio"),
                                                "Talnelio SPO Migration");
            // The token expands to the common application data folder plus "Talnelio\Talnelio SPO
            // Migration". A data source without the token is used as written.
            conStringBuilder.DataSource = conStringBuilder.DataSource.Replace(@"%DefaultDir%", databaseFilePath);
            // GetFullPath resolves a relative data source against the current directory before its
            // folder is created.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(conStringBuilder.DataSource)));
            _connectionString = conStringBuilder.ConnectionString;
            _logger.Information($"Connection String : {_connectionString}");
            // The read-write string is captured before ReadOnly is set, so only the second string
            // carries the flag.
            conStringBuilder.ReadOnly = true;
            _readOnlyConnectionString = conStringBuilder.ConnectionString;

            // Dapper opens the closed connection for each Execute, and the using block disposes it
            // once the scripts are done.
            using (IDbConnection cnn = GetConnection())
            {
                _logger.Information("Creating table Urls");
                cnn.Execute(Resources.SQLiteCreateTableUrl);

                _logger.Information("Creating table DeploymentList");
                cnn.Execute(Resources.SQLiteCreateTableDeploymentList);

                _logger.Information("Creating table Incremental");
                cnn.Execute(Resources.SQLiteCreateTableIncremental);

                _logger.Information("Creating table ListInfo");
                cnn.Execute(Resources.SQLiteCreateTableListInfo);

                _logger.Information("Creating table MigrationPlan");
                cnn.Execute(Resources.SQLiteCreateTableMigrationPlan);

                _logger.Information("Creating table DeltaMigrationPlan");
                cnn.Execute(Resources.SQLiteCreateTableDeltaMigrationPlan);

                // Alter table for adding new columns
                try { cnn.Execute("ALTER TABLE migration_plan ADD COLUMN export text"); } catch { }
                // SQLite rejects adding a column that already exists, so on an already migrated
                // database each ALTER throws. The empty catch lets preparation continue, and each
                // ALTER has its own try so one failure does not skip the rest.
                try { cnn.Execute("ALTER TABLE migration_plan ADD COLUMN reading text"); } catch { }
                try { cnn.Execute("ALTER TABLE migration_plan ADD COLUMN deployment text"); } catch { }
                try { cnn.Execute("ALTER TABLE migration_plan ADD COLUMN migration text"); } catch { }
            }
        }
    }
}

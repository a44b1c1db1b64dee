/*
 * Sets up the local SQLite store and the tenant details held by the base handler. PrepareDatabase
 * must run before any connection is requested. It first builds the read-write and read-only
 * connection strings from the "Default" configuration entry. It then creates the folder, file and
 * both tables, and finally fills TenantId and AzureConfigurations from O365ADService.
 * GetConnection and GetConnectionReadOnly each return a new, unopened connection that the caller
 * opens and disposes.
 */
using Dapper;
using System;
using System.Configuration;
using System.Data;
using System.Data.SQLite;
using System.IO;
using Talnelio.O365ActiveDirectory.DatabaseHandler;
using Talnelio.O365ActiveDirectory.WindowServiceHost;
using Talnelio.O365ActiveDirectory.AzureAuthentication;
using Microsoft.Graph;
using Microsoft.Identity.Client;

using Talnelio.O365ActiveDirectory.ServiceHost.Models;
using Serilog;
using Talnelio.O365ActiveDirectory.ServiceHost.Properties;
using Newtonsoft.Json;
namespace Talnelio.O365ActiveDirectory.ServiceHost
{
    public class SQLiteDatabaseHandler : DatabaseHandlerBase
    {
        string _connectionString;
        string _connectionStringReadOnly;
        string _databasePath;


        public override void PrepareDatabase()
        {
            PrepareConnectionStrings();
            EnsureDatabaseCreated();
            EnsureTableCreated();

            TenantId = O365ADService.GetTenantIdAsync().GetAwaiter().GetResult();
            var domainName = O365ADService.GetHostAsync().GetAwaiter().GetResult();
            Log.Information("Using Tenant: {0}", TenantId);
            // The log above shows only the bare id; afterwards TenantId holds three
            // semicolon-separated parts, e.g. host "example.sharepoint.com" gives
            // "id;example.sharepoint.com;example.onmicrosoft.com". A host without the
            // ".sharepoint.com" text yields the same value in the second and third parts.
            TenantId = TenantId + ";" + domainName + ";" + domainName.Replace(".sharepoint.com", ".onmicrosoft.com");
            AzureConfigurations = O365ADService.GetAzureConfigurationsAsync().GetAwaiter().GetResult();
        }


        void EnsureTableCreated()
        {
            using (IDbConnection connection = GetConnection())
            {
                connection.Open();
                // Both CREATE statements share one transaction, so either both tables are created
                // or neither is. On failure the error is logged, the transaction is rolled back
                // and the exception is rethrown to PrepareDatabase's caller.
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        connection.Execute(SQLiteQueries.CreateTableEntities, null, transaction);
                        connection.Execute(SQLiteQueries.CreateTableInfo, null, transaction);
                       
                        transaction.Commit();
                    }
                    catch (Exception ex) {
                        Log.Error(ex, "Failed to prepare database");
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        void EnsureDatabaseCreated()
        {
            string databaseDirectory = Path.GetDirectoryName(_databasePath);
            if (!Directory.Exists(databaseDirectory))
            {
                Directory.CreateDirectory(databaseDirectory);
            }
            // The file is created only when missing, so an existing database and its rows are kept
            // across restarts.
            if (!File.Exists(_databasePath))
            {
                SQLiteConnection.CreateFile(_databasePath);
            }
        }

        void PrepareConnectionStrings()
        {
            //SQLite
            string connectionString = ConfigurationManager.ConnectionStrings["Default"].ConnectionString;
            if (connectionString.Contains("%ProgramData%"))
            {
                string progrmData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                connectionString = connectionString.Replace("%ProgramData%", progrmData);
            }

            if (connectionString.Contains("%domain%"))
            {
                string domain = O365ADService.GetDomainNameAsync().GetAwaiter().GetResult();
                // Dots become underscores before substitution, e.g. "example.com" becomes
                // "example_com" in the path.
                domain = domain.Replace('.', '_');
                connectionString = connectionString.Replace("%domain%", domain);
            }

            if (connectionString.Contains("%tenant_id%"))
            {
                string tenantId = O365ADService.GetTenantIdAsync().GetAwaiter().GetResult();
                connectionString = connectionString.Replace("%tenant_id%", tenantId);
            }

            var connectionStringBuilder = new SQLiteConnectionStringBuilder(connectionString);
            // DataSource is the fully expanded file path, which EnsureDatabaseCreated uses to
            // create the folder and file.
            _databasePath = connectionStringBuilder.DataSource;
            _connectionString = connectionStringBuilder.ConnectionString;

            // The read-write string was captured just above, so these two flags apply only to the
            // read-only variant.
            connectionStringBuilder.ReadOnly = true;
            connectionStringBuilder.Pooling = false;

            _connectionStringReadOnly = connectionStringBuilder.ConnectionString;
        }

        public override IDbConnection GetConnection()
        {
            return new SQLiteConnection(_connectionString);
        }

        public override IDbConnection GetConnectionReadOnly()
        {
            return new SQLiteConnection(_connectionStringReadOnly);
        }
    }

}

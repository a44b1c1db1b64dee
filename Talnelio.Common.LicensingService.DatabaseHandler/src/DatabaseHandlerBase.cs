/*
 * Stores, lists and clears pending cloud license actions through Dapper, over connections that
 * subclasses supply. Writes use the main connection and reads use the read-only one. Adding
 * rethrows errors, while clearing and listing turn any failure into -1 or an empty list.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Talnelio.Common.SPS2007LicenseService.CloudModels;

namespace Talnelio.Common.LicensingService.DatabaseHandler
{
    public abstract class DatabaseHandlerBase
    {
        public abstract IDbConnection GetConnection();
        public abstract IDbConnection GetConnectionReadOnly();

        public virtual void PrepareDatabase()
        {

        }
        public DatabaseHandlerBase()
        {
            // This process-wide Dapper flag lets columns such as user_id fill properties such as
            // UserId.
            DefaultTypeMap.MatchNamesWithUnderscores = true;
            // This runs before the derived constructor body.
            PrepareDatabase();
        }

        public int AddPendingActions(CloudLicenseActionDetails value)
        {
            using (var con = GetConnection())
            {
                // BeginTransaction needs an open connection.
                con.Open();
                using (var transaction = con.BeginTransaction())
                {
                    try
                    {
                        // The result is the affected row count. On failure the insert is rolled
                        // back and the error rethrown.
                        var result = con.Execute(CloudQueries.AddPendingUpdateToUser, value, transaction: transaction);
                        transaction.Commit();
                        return result;
                    }
                    catch (Exception)
                    {
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        public int DeleteAllPendingActions()
        {
            try
            {
                using (var con = GetConnection())
                {
                    // Dapper opens the closed connection itself. Any failure yields -1.
                    return con.Execute(CloudQueries.DeleteAllPendingUpdateToUser);
                };
            }
            catch
            {
                return -1;
            }
        }

        public List<CloudLicenseActionDetails> GetPendingActions()
        {
            try
            {
                using (var con = GetConnectionReadOnly())
                {
                    // A failure yields an empty list, the same as having no rows.
                    return con.Query<CloudLicenseActionDetails>(CloudQueries.GetPendingUpdateToUser).ToList();
                };
            }
            catch
            {
                return new List<CloudLicenseActionDetails>();
            }
        }
    }
}

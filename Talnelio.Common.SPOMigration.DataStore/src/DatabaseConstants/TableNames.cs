/*
 * Names of the database tables that the query texts in Queries address, exposed publicly as string
 * constants.
 */
namespace Talnelio.Common.SPOMigration.DataStore.DatabaseConstants
{
    public static class TableNames
    {
        public const string DeploymentList = "deployment_list";
        public const string Urls = "urls";
        public const string IncrementalList = "incremental";
        public const string ListInfo = "list_info"; 
        public const string MigrationPlan = "migration_plan";
        public const string DeltaMigrationPlan = "delta_migration_plan";
    }
}

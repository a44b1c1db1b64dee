namespace Talnelio.Common.LicensingService.DatabaseHandler
{
    /// <summary>
    /// SQL for the licence actions waiting to be sent to the cloud licensing server. Values come
    /// from CloudLicenseActionDetails as Dapper parameters.
    /// </summary>
    public static class CloudQueries
    {
        public const string CreatePendingUpdateToUser =
            "CREATE TABLE IF NOT EXISTS PendingUpdateToUser(license_id TEXT, action TEXT, action_size INTEGER, source_store TEXT, target_store TEXT)";

        public const string AddPendingUpdateToUser =
            "INSERT INTO PendingUpdateToUser(license_id, action, action_size, source_store, target_store) VALUES (@license_id, @action, @action_size, @source_store, @target_store)";

        public const string DeleteAllPendingUpdateToUser = "DELETE FROM PendingUpdateToUser";

        public const string GetPendingUpdateToUser =
            "SELECT license_id, action, action_size, source_store, target_store FROM PendingUpdateToUser";
    }
}

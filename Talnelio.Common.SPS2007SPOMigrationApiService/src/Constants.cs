namespace Talnelio.Common.SPS2007SPOMigrationApiService
{
    /// <summary>
    /// Folder names under the common application data folder and the migration package statuses
    /// the service reads and writes.
    /// </summary>
    public static class Constants
    {
        public const string DefaultTalnelioPath = "Talnelio";
        public const string ServiceFolderName = "Talnelio SPO Migration";
        public const string PackageFolderName = "SPOPackages";
        public const string LogFolderName = "Package Logs";

        public static class PackageStatuses
        {
            /// <summary>
            /// The package's files and manifest are uploaded and its job created: the status the Deployer writes
            /// with the job details (062 PackageCreator.UpdateMigrationApiService); the service waits for its job messages.
            /// </summary>
            public const string DriveUploadComplete = "Pending";

            /// <summary>The job's end message; also the status of a package whose logs are downloaded.</summary>
            public const string MigrationComplete = "JobEnd";

            public const string Completed = "Completed";
        }
    }
}

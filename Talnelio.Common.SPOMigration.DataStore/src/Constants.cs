/*
 * Holds the paths of two private message queues on the local machine, one for migration
 * credentials and one for migration packages.
 */
namespace Talnelio.Common.SPOMigration.DataStore
{
    public class Constants
    {
        /// <summary>
        /// The leading dot in each path refers to the local computer.
        /// </summary>
        public const string MigrationCredentialQueue = @".\private$\MigrationCredentialQueue";
        public const string MigrationPackageQueue = @".\private$\MigrationPackageQueue";
    }
}

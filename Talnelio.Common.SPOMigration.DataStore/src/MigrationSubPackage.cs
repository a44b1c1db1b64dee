/*
 * Pairs a sub-package id with the id of its parent package.
 */
namespace Talnelio.Common.SPOMigration.DataStore
{
    public class MigrationSubPackage
    {
        public string PackageId { get; set; }
        public string SubPackageId { get; set; }
    }
}

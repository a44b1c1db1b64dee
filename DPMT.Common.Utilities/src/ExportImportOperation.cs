/*
 * Export and import kinds. Utils removes the six-letter Export or Import prefix from each name to
 * build dialog titles.
 */
namespace DPMT.Common.Utilities
{
    public enum ExportImportOperation
    {
        ExportUsers,
        ExportUserMappings,
        ExportRoleDefinitions,
        ExportValueMappings,
        ExportEntityMappings,
        ImportUsers,
        ImportUserMappings,
        ImportRoleDefinitions,
        ImportEntityMappings,
        Unknown,
    }
}

/*
 * Builds the exporter's fixed set of Permission objects into static fields and gathers them into
 * one array. Nothing is set until InitializePermissions runs, so callers must call it before
 * reading any field.
 */
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmHPEContentExporter
{
    internal static class HPEContentPermissions
    {
        //hard coded all together
        internal static Permission PermissionNone, PermissionViewDocument, PermissionViewMetadata, PermissionModifyRecordAccess, PermissionContributeContents, PermissionUpdateDocument, PermissionUpdateMetadata, PermissionDestroyRecord;
        /// <summary>
        /// Ordered by ascending value with None first, and filled by the same call that creates the
        /// single fields.
        /// </summary>
        internal static Permission[] AllPermissions;
        /// <summary>
        /// Each call creates new instances and replaces any set by an earlier call.
        /// </summary>
        internal static void InitializePermissions()
        {
            // Zero stands for no rights. Every other permission takes its own single bit, so a
            // combination stays distinguishable; View Document and Update Metadata together give 1
            // | 8 = 9.
            PermissionNone = new Permission("none", "None", "No permissions", (ulong)0);
            PermissionViewDocument = new Permission("viewDocument", "View Document", "View Document", (ulong)1);
            PermissionViewMetadata = new Permission("viewMetadata", "View Metadata", "View Metadata", (ulong)2);
            PermissionUpdateDocument = new Permission("updateDocument", "Update Document", "Update Document", (ulong)4);
            PermissionUpdateMetadata = new Permission("updateMetadata", "Update Record Metadata", "Update Record Metadata", (ulong)8);
            PermissionModifyRecordAccess = new Permission("modifyRecordAccess", "Modify Record Access", "Modify Record Access", (ulong)16);
            PermissionDestroyRecord = new Permission("destroyRecord", "Destroy Record", "Destroy Record", (ulong)32);
            PermissionContributeContents = new Permission("contributeContents", "Contribute Contents", "Contribute Contents", (ulong)64);

            AllPermissions = new Permission[] { PermissionNone, PermissionViewDocument,
                PermissionViewMetadata, PermissionUpdateDocument, PermissionUpdateMetadata, PermissionModifyRecordAccess, PermissionDestroyRecord, PermissionContributeContents
            };
        }
    }
}

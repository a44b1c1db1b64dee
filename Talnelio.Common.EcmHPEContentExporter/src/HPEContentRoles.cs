/*
 * Defines eight access roles as a strictly growing chain of permissions: each role holds every
 * permission of the role before it plus one more. The chain runs from NoneRole, with only
 * PermissionNone, up to ContributeContents, with all eight. InitializeRoles builds the roles and
 * then AllRoles in that same ascending order; until it runs, every field here is null.
 */
#region Namespace Directives


#endregion

namespace Talnelio.Common.EcmHPEContentExporter
{
    using EcmExporter;

    /// <summary>
    /// Summary description for HPEContentRoles
    /// </summary>
    /// <remarks>
    /// The functions in this file should be used to return all of the roles that are associated with
    /// your repository. These functions and any Role's that you create should have a scope of
    /// private to your namespace or class. This ensures that there are no conflicts with other
    /// repositories.
    /// </remarks>
    static class HPEContentRoles
    {
        #region All Defined Roles

        /// <summary>
        /// The class has no access modifier, so it is internal to its assembly. Each field gets a
        /// new Role on every call to InitializeRoles, replacing any earlier instance.
        /// </summary>
        internal static Role NoneRole;
        internal static Role ViewDocument;
        internal static Role ViewMetadata;
        internal static Role UpdateDocument;
        internal static Role UpdateMetadata;
        internal static Role ModifyRecordAccess;
        internal static Role DestroyRecord;
        internal static Role ContributeContents;

       /// <summary>
       /// Ordered from least to most permission, matching the chain built below: index 0 is
       /// NoneRole and index 7 is ContributeContents.
       /// </summary>
       internal static Role[] AllRoles;

	   /// <summary>
	   /// Each Role gets three strings, a camel-case key followed by two identical labels, then its
	   /// permissions. Because every role repeats the whole list of the previous one, adding a
	   /// permission in the middle of the chain means adding it to every later role too.
	   /// </summary>
	   internal static void InitializeRoles()
	   {
	   NoneRole = new Role("none", "None", "None",
	               HPEContentPermissions.PermissionNone);
	   ViewDocument = new Role("viewDocument", "View Document", "View Document",
	               HPEContentPermissions.PermissionNone, HPEContentPermissions.PermissionViewDocument);
	   ViewMetadata = new Role("viewMetadata", "View Metadata", "View Metadata",
	               HPEContentPermissions.PermissionNone, HPEContentPermissions.PermissionViewDocument, HPEContentPermissions.PermissionViewMetadata);
	   UpdateDocument = new Role("updateDocument", "Update Document", "Update Document",
	               HPEContentPermissions.PermissionNone, HPEContentPermissions.PermissionViewDocument, HPEContentPermissions.PermissionViewMetadata,
	               HPEContentPermissions.PermissionUpdateDocument);
	   UpdateMetadata = new Role("updateMetadata", "Update Record Metadata", "Update Record Metadata",
	               HPEContentPermissions.PermissionNone, HPEContentPermissions.PermissionViewDocument, HPEContentPermissions.PermissionViewMetadata,
	               HPEContentPermissions.PermissionUpdateDocument, HPEContentPermissions.PermissionUpdateMetadata);
	   ModifyRecordAccess = new Role("modifyRecordAccess", "Modify Record Access", "Modify Record Access",
	               HPEContentPermissions.PermissionNone, HPEContentPermissions.PermissionViewDocument, HPEContentPermissions.PermissionViewMetadata,
	               HPEContentPermissions.PermissionUpdateDocument, HPEContentPermissions.PermissionUpdateMetadata, HPEContentPermissions.PermissionModifyRecordAccess);
	   DestroyRecord = new Role("destroyRecord", "Destroy Record", "Destroy Record",
	               HPEContentPermissions.PermissionNone, HPEContentPermissions.PermissionViewDocument, HPEContentPermissions.PermissionViewMetadata,
	               HPEContentPermissions.PermissionUpdateDocument, HPEContentPermissions.PermissionUpdateMetadata, HPEContentPermissions.PermissionModifyRecordAccess,
	               HPEContentPermissions.PermissionDestroyRecord);
	   // This is the last role in the chain and the only one holding PermissionContributeContents;
	   // it includes every permission used in this file.
	   ContributeContents = new Role("contributeContents", "Contribute Contents", "Contribute Contents",
	               HPEContentPermissions.PermissionNone, HPEContentPermissions.PermissionViewDocument, HPEContentPermissions.PermissionViewMetadata,
	               HPEContentPermissions.PermissionUpdateDocument, HPEContentPermissions.PermissionUpdateMetadata, HPEContentPermissions.PermissionModifyRecordAccess,
	               HPEContentPermissions.PermissionDestroyRecord, HPEContentPermissions.PermissionContributeContents);
    // all the roles
        AllRoles = new Role[]
        {
               NoneRole,
               ViewDocument,
               ViewMetadata,
               UpdateDocument,
               UpdateMetadata,
               ModifyRecordAccess,
               DestroyRecord,
               ContributeContents
      };
}

		#endregion

    }
}

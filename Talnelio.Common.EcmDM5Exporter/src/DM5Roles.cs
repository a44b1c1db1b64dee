/*
 * Builds the fixed set of DM5 roles, each a Role made from three strings and an array of
 * DM5Permissions values, and keeps them in static fields plus one array. Nothing is built at type
 * load: every field stays null until InitializeRoles runs, so callers must invoke it before
 * reading any role. Within each area the roles form a ladder where each higher role repeats the
 * permissions of the lower one and adds more.
 */
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmDM5Exporter
{
	internal static class DM5Roles
	{
		/// <summary>
		/// Null until InitializeRoles assigns it, like every field in this class.
		/// </summary>
		internal static Role FullAccessRoles;
		internal static Role ViewProfileRole;
		internal static Role RealOnlyRole;
		internal static Role NormalAccessRole;
		internal static Role ViewProjectRole;
		internal static Role EditProjectRole;
		internal static Role DeleteProjectRole;
		internal static Role ViewSearchRole;
		internal static Role EditSearchRole;
		internal static Role DeleteSearchRole;
		internal static Role ViewTermRole;
		internal static Role EditTermRole;
		internal static Role DeleteTermRole;
		internal static Role TermControlAccessRole;
		internal static Role CreateBoxRole;
		internal static Role EditBoxRole;
		internal static Role ViewFilePartRole;
		internal static Role AssignToFilePartRole;
		internal static Role EditFilePartRole;
		internal static Role DeleteFilePartRole;
		internal static Role ControlAccessFilePartRole;

		/// <summary>
		/// Holds the same 21 instances as the named fields, so a caller can walk every role without
		/// naming each one.
		/// </summary>
		internal static Role[] Roles;

		#region InitializeRoles
		/// <summary>
		/// Each call makes new Role and array instances and overwrites every field, so references
		/// taken before a second call keep pointing at the earlier objects. The DM5Permissions
		/// values are read at the moment of the call, so each role's array holds whatever those
		/// fields contain then.
		/// </summary>
		internal static void InitializeRoles()
		{
			// FullAccess holds the six permissions of NormalAccess plus CanDelete and
			// CanControlAccess, eight in total.
			FullAccessRoles		= new Role("FullAccess",			"Full Access",			"Full Access", new Permission[] { DM5Permissions.CanControlAccessPermission, DM5Permissions.CanCopyPermission,
																DM5Permissions.CanDeletePermission, DM5Permissions.CanEditDocumentPermission, DM5Permissions.CanEditProfilePermission, DM5Permissions.CanRetrievePermission,
																DM5Permissions.CanViewDocumentPermission, DM5Permissions.CanViewProfilePermission});
			ViewProfileRole		= new Role("ViewProfile",			"View Profile",			"View Profile", new Permission[] { DM5Permissions.CanViewProfilePermission });
			// ReadOnly keeps the view, retrieve and copy permissions but drops both edit
			// permissions that NormalAccess has.
			RealOnlyRole		= new Role("ReadOnly",				"Read Only",			"Read Only", new Permission[] { DM5Permissions.CanViewProfilePermission, DM5Permissions.CanViewDocumentPermission, DM5Permissions.CanRetrievePermission, DM5Permissions.CanCopyPermission });
			NormalAccessRole	= new Role("NormalAccess",			"Normal Access",		"Normal Access", new Permission[] { DM5Permissions.CanCopyPermission, DM5Permissions.CanEditDocumentPermission,
																DM5Permissions.CanEditProfilePermission, DM5Permissions.CanRetrievePermission, DM5Permissions.CanViewDocumentPermission, DM5Permissions.CanViewProfilePermission});

			// Project ladder: ViewProject has 1 permission, EditProject has 2 by adding edit, and
			// DeleteProject has 3 by adding delete.
			ViewProjectRole		= new Role("ViewProject",			"View Project",			"View Project", new Permission[] { DM5Permissions.CanViewProjectPermission });
			EditProjectRole		= new Role("EditProject",			"Edit Project",			"Edit Project", new Permission[] { DM5Permissions.CanViewProjectPermission, DM5Permissions.CanEditProjectPermission });
			DeleteProjectRole	= new Role("DeleteProject",			"Delete Project",		"Delete Project", new Permission[] { DM5Permissions.CanViewProjectPermission, DM5Permissions.CanEditProjectPermission, DM5Permissions.CanDeleteProjectPermission });

			// Search follows the same view, then edit, then delete ladder as projects.
			ViewSearchRole		= new Role("ViewSearch",			"View Search",			"View Search", new Permission[] { DM5Permissions.CanViewSearchPermission });
			EditSearchRole		= new Role("EditSearch",			"Edit Search",			"Edit Search", new Permission[] { DM5Permissions.CanViewSearchPermission, DM5Permissions.CanEditSearchPermission });
			DeleteSearchRole	= new Role("DeleteSearch",			"Delete Search",		"Delete Search", new Permission[] { DM5Permissions.CanViewSearchPermission, DM5Permissions.CanEditSearchPermission, DM5Permissions.CanDeleteSearchPermission });

			// TermControlAccess is DeleteTerm's five permissions plus CanControlAccessTerm.
			// EditTerm has only view and edit, so create-narrower and cut-and-paste first appear
			// at DeleteTerm.
			TermControlAccessRole = new Role("TermControlAccess",	"Term Control Access",	"Term Control Access", new Permission[] { DM5Permissions.CanViewTermPermission, DM5Permissions.CanCreateNarrowerTermPermission, DM5Permissions.CanEditTermPermission, DM5Permissions.CanCutAndPasteTermPermission, DM5Permissions.CanDeleteTermPermission, DM5Permissions.CanControlAccessTermPermission });
			ViewTermRole		= new Role("ViewTerm",				"View Term",			"View Term", new Permission[] { DM5Permissions.CanViewTermPermission});
			EditTermRole		= new Role("EditTerm",				"Edit Term",			"Edit Term", new Permission[] {DM5Permissions.CanViewTermPermission, DM5Permissions.CanEditTermPermission });
			DeleteTermRole		= new Role("DeleteTerm",			"Delete Term",			"Delete Term", new Permission[] { DM5Permissions.CanViewTermPermission, DM5Permissions.CanCreateNarrowerTermPermission, DM5Permissions.CanEditTermPermission, DM5Permissions.CanCutAndPasteTermPermission, DM5Permissions.CanDeleteTermPermission });

			// EditBox includes CanCreateBox, so it covers everything CreateBox allows.
			CreateBoxRole		= new Role("CreateBox",				"Create Box",			"Create Box", new Permission[] { DM5Permissions.CanCreateBoxPermission });
			EditBoxRole			= new Role("EditBox",				"Edit Box",				"Edit Box", new Permission[] {DM5Permissions.CanCreateBoxPermission, DM5Permissions.CanChangeBoxNamePermission, DM5Permissions.CanCutAndPasteBoxPermission });

			// FilePart ladder: View has 1 permission, AssignTo 2, Edit 3, Delete 4 and
			// ControlAccess 5, each adding one to the role below.
			ViewFilePartRole	= new Role("ViewFilePart",			"View FilePart",		"View FilePart", new Permission[] { DM5Permissions.CanViewFilePartPermission });
			AssignToFilePartRole= new Role("AssignToFilePart",		"Assign to FilePart",	"Assign to FilePart", new Permission[] { DM5Permissions.CanViewFilePartPermission, DM5Permissions.CanAssignToFilePartPermission });
			EditFilePartRole	= new Role("EditFilePart",			"Edit FilePart",		"Edit FilePart", new Permission[] { DM5Permissions.CanViewFilePartPermission, DM5Permissions.CanAssignToFilePartPermission, DM5Permissions.CanEditFilePartPermission });
			DeleteFilePartRole	= new Role("DeleteFilePart",		"Delete FilePart",		"Delete FilePart", new Permission[] { DM5Permissions.CanViewFilePartPermission, DM5Permissions.CanAssignToFilePartPermission, DM5Permissions.CanEditFilePartPermission, DM5Permissions.CanDeleteFilePartPermission });
			ControlAccessFilePartRole = new Role("FilePartControlAccess",	"FilePart Control Access",	"FilePart Control Access", new Permission[] { DM5Permissions.CanViewFilePartPermission, DM5Permissions.CanAssignToFilePartPermission, DM5Permissions.CanEditFilePartPermission, DM5Permissions.CanDeleteFilePartPermission, DM5Permissions.CanControlAccessFilePartPermission });

			// Lists all 21 roles; TermControlAccessRole comes before ViewTermRole here, unlike the
			// field order.
			Roles = new Role[] {FullAccessRoles, ViewProfileRole, RealOnlyRole, NormalAccessRole, ViewProjectRole, EditProjectRole, DeleteProjectRole, ViewSearchRole, EditSearchRole, DeleteSearchRole, TermControlAccessRole, ViewTermRole, EditTermRole, DeleteTermRole, CreateBoxRole, EditBoxRole, ViewFilePartRole, AssignToFilePartRole, EditFilePartRole, DeleteFilePartRole, ControlAccessFilePartRole};


		}
		#endregion
	}
}

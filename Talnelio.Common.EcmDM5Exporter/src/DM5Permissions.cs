/*
 * Defines the exporter's permission flags and turns the source's access rights into one combined
 * bit mask of them. InitializePermissions creates every flag with its own single bit, from 0x1 up
 * to 0x08000000, and collects them in Permissions; until it runs all fields are null and every
 * other method here throws NullReferenceException. Box, term and file part rights arrive as a raw
 * integer whose bits are tested one by one, while document profile, project and search rights come
 * from trustee objects with one boolean per right. The mapping methods share no state beyond the
 * flags and can be called in any order.
 */
using System.Diagnostics.CodeAnalysis;
using DOCSObjects;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmDM5Exporter
{
    internal static class DM5Permissions
    {
        #region Members

        /// <summary>
        /// Each field is one flag; the bits given in InitializePermissions are all distinct, which
        /// lets the mapping methods OR them together and still tell them apart.
        /// </summary>
        internal static Permission CanControlAccessPermission;
        internal static Permission CanCopyPermission;
        internal static Permission CanDeletePermission;
        internal static Permission CanEditDocumentPermission;
        internal static Permission CanEditProfilePermission;
        internal static Permission CanRetrievePermission;
        internal static Permission CanViewDocumentPermission;
        internal static Permission CanViewProfilePermission;

        internal static Permission CanDeleteProjectPermission;
        internal static Permission CanEditProjectPermission;
        internal static Permission CanViewProjectPermission;

        internal static Permission CanDeleteSearchPermission;
        internal static Permission CanEditSearchPermission;
        internal static Permission CanViewSearchPermission;

        internal static Permission CanViewTermPermission;
        internal static Permission CanCreateNarrowerTermPermission;
        
        internal static Permission CanEditTermPermission;
        internal static Permission CanCutAndPasteTermPermission;
        internal static Permission CanDeleteTermPermission;
        internal static Permission CanControlAccessTermPermission;

        internal static Permission CanCreateBoxPermission;
        internal static Permission CanChangeBoxNamePermission;
        internal static Permission CanCutAndPasteBoxPermission;
        
        internal static Permission CanViewFilePartPermission;
        internal static Permission CanAssignToFilePartPermission;
        internal static Permission CanEditFilePartPermission;
        internal static Permission CanDeleteFilePartPermission;
        internal static Permission CanControlAccessFilePartPermission;


        /// <summary>
        /// Lists every flag in ascending bit order; GetFullPermissionMask walks this array, so a
        /// flag left out of it is also left out of the full mask.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1805:DoNotInitializeUnnecessarily")]
        internal static Permission[] Permissions = null;

        #endregion // Members

        #region Methods

        internal static void InitializePermissions()
        {
            // The fourth argument is the flag's bit: the first eight take bits 0x1 to 0x80 for
            // document and profile rights, and each later group carries on from where the previous
            // one stopped.
            CanControlAccessPermission = new Permission("ControlAccess", "Control Access", "Control Access", 0x00000001);
            CanCopyPermission = new Permission("Copy", "Copy", "Copy", 0x00000002);
            CanDeletePermission = new Permission("Delete", "Delete", "Delete", 0x00000004);
            CanEditDocumentPermission = new Permission("EditContent", "Edit Content", "Edit Content", 0x00000008);
            CanEditProfilePermission = new Permission("EditProfile", "Edit Profile", "Edit Profile", 0x00000010);
            CanRetrievePermission = new Permission("RetrieveDocument", "Retrieve Document", "Retrieve Document", 0x00000020);
            CanViewDocumentPermission = new Permission("ViewDocument", "View Document", "View Document", 0x00000040);
            CanViewProfilePermission = new Permission("ViewProfile", "View Profile", "View Profile", 0x00000080);
     
            CanViewProjectPermission = new Permission("ViewProject", "View Project", "View Project", 0x00000100);
            CanEditProjectPermission = new Permission("EditProject", "Edit Project", "Edit Project", 0x00000200);
            CanDeleteProjectPermission = new Permission("DeleteProject", "Delete Project", "Delete Project", 0x00000400);

            CanViewSearchPermission = new Permission("ViewSearch", "View Search", "View Search", 0x00000800);
            CanEditSearchPermission = new Permission("EditSearch", "Edit Search", "Edit Search", 0x00001000);
            CanDeleteSearchPermission = new Permission("DeleteSearch", "Delete Search", "Delete Search", 0x00002000);

            CanViewTermPermission = new Permission("ViewTerm", "View Term", "View Term", 0x00004000);
            CanCreateNarrowerTermPermission = new Permission("CreateNarrowerTerm", "Create Narrower Term", "Create Narrower Term", 0x00008000);
            CanEditTermPermission = new Permission("EditTerm", "Edit Term", "Edit Term", 0x00010000);
            CanCutAndPasteTermPermission = new Permission("CutAndPasteTerm", "Cut And Paste Term", "Cut And Paste Term", 0x00020000);
            CanDeleteTermPermission = new Permission("Delete Term", "Delete  Term", "Delete Term", 0x00040000);
            CanControlAccessTermPermission = new Permission("ControlAccessTerm", "Control Access Term", "Control Access Term", 0x00080000);

            CanCreateBoxPermission = new Permission("CreateBox", "Create Box(File)", "Create Box(File)", 0x00100000);
            CanChangeBoxNamePermission = new Permission("ChangeBox", "Change Box(File) Name", "Change Box(File) Name", 0x00200000);
            CanCutAndPasteBoxPermission = new Permission("CutAndPasteBox", "Cut And Paste Box(File)", "Cut And Paste Box(File)", 0x00400000);

            CanViewFilePartPermission = new Permission("ViewFilePart", "View FilePart", "View FilePart", 0x00800000);
            CanAssignToFilePartPermission = new Permission("AssignToFilePart", "Assign To FilePart", "Assign To FilePart", 0x01000000);
            CanEditFilePartPermission = new Permission("EditFilePart", "Edit FilePart", "Edit FilePart", 0x02000000);
            CanDeleteFilePartPermission = new Permission("DeleteFilePart", "Delete FilePart", "Delete FilePart", 0x04000000);
            CanControlAccessFilePartPermission = new Permission("ControlAccessFilePart", "Control Access FilePart", "Control Access FilePart", 0x08000000);

            // Built only after every field above is set, because the array copies the references
            // at this moment; a field reassigned later would not be seen through the array.
            Permissions = new[] {
                CanControlAccessPermission,
                CanCopyPermission,
                CanDeletePermission,
                CanEditDocumentPermission,
                CanEditProfilePermission,
                CanRetrievePermission,
                CanViewDocumentPermission,
                CanViewProfilePermission,
                CanViewProjectPermission,
                CanEditProjectPermission,
                CanDeleteProjectPermission,
                CanViewSearchPermission,
                CanEditSearchPermission,
                CanDeleteSearchPermission,
                CanViewTermPermission,
                CanCreateNarrowerTermPermission,
                CanEditTermPermission,
                CanCutAndPasteTermPermission,
                CanDeleteTermPermission,
                CanControlAccessTermPermission,
                CanCreateBoxPermission,
                CanChangeBoxNamePermission,
                CanCutAndPasteBoxPermission,
                CanViewFilePartPermission,
                CanAssignToFilePartPermission,
                CanEditFilePartPermission,
                CanDeleteFilePartPermission,
                CanControlAccessFilePartPermission
            };
        }

        /// <summary>
        /// Only bits 32, 64 and 128 of rmMask matter and all others are dropped; for example rmMask
        /// 96 (32+64) yields CreateBox and ChangeBoxName but not CutAndPasteBox.
        /// </summary>
        internal static ulong GetPermissionMaskforBox(ulong rmMask)
        {
            ulong permMask = 0;
            if ((rmMask & 32UL) == 32UL)
            {
                permMask |= CanCreateBoxPermission.Mask;
            }

            if ((rmMask & 64UL) == 64UL)
            {
                permMask |= CanChangeBoxNamePermission.Mask;
            }

            if ((rmMask & 128UL) == 128UL)
            {
                permMask |= CanCutAndPasteBoxPermission.Mask;
            }

            return permMask;
        }

        /// <summary>
        /// Maps six rmMask bits, 1, 2, 4, 8, 16 and 8192, to the term flags; for example 8195
        /// (8192+2+1) yields ViewTerm, CreateNarrowerTerm and EditTerm. These bit meanings differ
        /// from the box and file part mappings, so the method must match the item kind.
        /// </summary>
        internal static ulong GetPermissionMaskforTerm(ulong rmMask)
        {
            ulong permMask = 0;
            if ((rmMask & 1UL) == 1UL)
            {
                permMask |= CanViewTermPermission.Mask;
            }

            if ((rmMask & 8192UL) == 8192UL)
            {
                permMask |= CanCreateNarrowerTermPermission.Mask;
            }

            if ((rmMask & 2UL) == 2UL)
            {
                permMask |= CanEditTermPermission.Mask;
            }

            if ((rmMask & 4UL) == 4UL)
            {
                permMask |= CanCutAndPasteTermPermission.Mask;
            }

            if ((rmMask & 8UL) == 8UL)
            {
                permMask |= CanDeleteTermPermission.Mask;
            }

            if ((rmMask & 16UL) == 16UL)
            {
                permMask |= CanControlAccessTermPermission.Mask;
            }

            return permMask;
        }

        /// <summary>
        /// Bits 2, 64 and 128 mean other rights here than in the box mapping; for example rmMask
        /// 322 (256+64+2) yields AssignToFilePart, DeleteFilePart and EditFilePart, but not
        /// ViewFilePart, because bit 1 is clear.
        /// </summary>
        internal static ulong GetPermissionMaskforFilePart(ulong rmMask)
        {
            ulong permMask = 0;

            // 45 is 1+4+8+32 and 61 is 1+4+8+16+32; each of the three tests needs bit 1, so an
            // rmMask of 44 grants no view.
            if (((rmMask & 1UL) == 1UL) ||
                ((rmMask & 45UL) == 45UL) ||
                ((rmMask & 61UL) == 61UL))
            {
                permMask |= CanViewFilePartPermission.Mask;
            }

            if ((rmMask & 256UL) == 256UL)
            {
                permMask |= CanAssignToFilePartPermission.Mask;
            }
            if ((rmMask & 2UL) == 2UL)
            {
                permMask |= CanEditFilePartPermission.Mask;
            }

            if ((rmMask & 64UL) == 64UL)
            {
                permMask |= CanDeleteFilePartPermission.Mask;
            }

            if ((rmMask & 128UL) == 128UL)
            {
                permMask |= CanControlAccessFilePartPermission.Mask;
            }

            return permMask;
        }

        /// <summary>
        /// Starts from one flag per true boolean on the trustee, then lets the published-only
        /// restriction below override some of them.
        /// </summary>
        internal static ulong GetPermissionMask(IProfileTrustee trustee)
        {
            ulong mask = 0;

            if (trustee.CanControlAccess)
            {
                mask |= CanControlAccessPermission.Mask;
            }

            if (trustee.CanDelete)
            {
                mask |= CanDeletePermission.Mask;
            }

            if (trustee.CanCopy)
            {
                mask |= CanCopyPermission.Mask;
            }

            if (trustee.CanViewDocument)
            {
                mask |= CanViewDocumentPermission.Mask;
            }

            if (trustee.CanViewProfile)
            {
                mask |= CanViewProfilePermission.Mask;
            }

            if (trustee.CanEditDocument)
            {
                mask |= CanEditDocumentPermission.Mask;
            }
            if (trustee.CanEditProfile)
            {
                mask |= CanEditProfilePermission.Mask;
            }

            if (trustee.CanRetrieve)
            {
                mask |= CanRetrievePermission.Mask;
            }

            // Only trustees that also implement IProfileTrustee2 can carry the published-only
            // setting; all others keep the mask built above unchanged.
            IProfileTrustee2 trustee2 = trustee as IProfileTrustee2;
            if (trustee2 != null)
            {
                // Runs after the ORs so that it wins: edit content, delete and control access are
                // removed and both view flags forced on, while copy, edit profile and retrieve are
                // kept. For example a trustee with CanEditDocument and CanCopy gives Copy,
                // ViewDocument and ViewProfile.
                if (trustee2.AccessViewPublishedOnly != 0)
                {
                    mask &= ~CanEditDocumentPermission.Mask;
                    mask &= ~CanDeletePermission.Mask;
                    mask &= ~CanControlAccessPermission.Mask;

                    mask |= CanViewProfilePermission.Mask;
                    mask |= CanViewDocumentPermission.Mask;
                }
            }
            return mask;
        }

        /// <summary>
        /// Sets only the project bits 0x100, 0x200 and 0x400; a trustee with none of the three
        /// rights gives 0.
        /// </summary>
        internal static ulong GetPermissionMask(IProjectTrustee trustee)
        {
            ulong mask = 0;

            if (trustee.CanDeleteProject) 
            { 
                mask |= CanDeleteProjectPermission.Mask;
            }

            if (trustee.CanEditProject) 
            {
                mask |= CanEditProjectPermission.Mask;
            }
            
            if (trustee.CanViewProject) 
            { 
                mask |= CanViewProjectPermission.Mask;
            }

            return mask;
        }

        /// <summary>
        /// Sets only the search bits 0x800, 0x1000 and 0x2000; a trustee with none of the three
        /// rights gives 0.
        /// </summary>
        internal static ulong GetPermissionMask(ISearchTrustee trustee)
        {
            ulong mask = 0;

            if (trustee.CanViewSearch) 
            { 
                mask |= CanViewSearchPermission.Mask;
            }

            if (trustee.CanEditSearch) 
            { 
                mask |= CanEditSearchPermission.Mask;
            }

            if (trustee.CanDeleteSearch) 
            { 
                mask |= CanDeleteSearchPermission.Mask;
            }

            return mask;
        }

        /// <summary>
        /// ORs the mask of every entry in Permissions; a foreach over the still-null array throws,
        /// so InitializePermissions must run first.
        /// </summary>
        internal static ulong GetFullPermissionMask()
        {
            ulong mask = 0;

            foreach (Permission p in Permissions)
            {
                mask |= p.Mask;
            }

            return mask;
        }
        #endregion // Methods

    }
}

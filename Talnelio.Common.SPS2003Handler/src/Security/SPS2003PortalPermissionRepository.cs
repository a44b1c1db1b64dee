using System;
using Talnelio.Common.Security;

namespace Talnelio.Common.SPS2003Handler.Security
{
    /// <summary>
    /// The SharePoint Portal Server 2003 area permissions and the seven area roles every portal
    /// area starts with.
    /// </summary>
    public static class SPS2003PortalPermissionRepository
    {
        public static readonly SPRole AreaAdministrator = new SPRole("1", "Administrator", "Has full control of the area.", SPRoleType.Administrator);
        public static readonly SPRole AreaContentManager = new SPRole("2", "Content Manager", "Can manage the area's content and structure.", SPRoleType.Editor);
        public static readonly SPRole AreaWebDesigner = new SPRole("3", "Web Designer", "Can customize pages and manage lists in the area.", SPRoleType.WebDesigner);
        public static readonly SPRole AreaContributor = new SPRole("4", "Contributor", "Can add content to the area's lists and libraries.", SPRoleType.Contributor);
        public static readonly SPRole AreaMember = new SPRole("5", "Member", "Can view the area and create a personal site.", SPRoleType.Reader);
        public static readonly SPRole AreaReader = new SPRole("6", "Reader", "Has read-only access to the area.", SPRoleType.Reader);
        public static readonly SPRole AreaGuest = new SPRole("7", "Guest", "Can view the area.", SPRoleType.Guest);

        /// <summary>
        /// One permission for each single portal right.
        /// </summary>
        public static SecurityPermissionCollection PermissionCollection
        {
            get
            {
                var result = new SecurityPermissionCollection();
                foreach (PortalRight right in Enum.GetValues(typeof(PortalRight)))
                {
                    uint bits = (uint)right;
                    if (bits != 0 && (bits & (bits - 1)) == 0)
                        result.Add(new SPPermission(right.ToString(), right.ToString(), right, right.ToString()));
                }
                return result;
            }
        }
    }
}

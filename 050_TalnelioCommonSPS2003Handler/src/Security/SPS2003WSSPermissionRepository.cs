namespace Talnelio.Common.SPS2003Handler.Security
{
    /// <summary>
    /// The WSS (2003) permissions the permission lists use.
    /// </summary>
    public static class SPS2003WSSPermissionRepository
    {
        /// <summary>
        /// The permission with an empty mask: no rights.
        /// </summary>
        public static readonly SPPermission EmptyMask = new SPPermission("EmptyMask", "No permissions", 0L, "Has no permissions", true);
    }
}

/*
 * Defines the fixed set of eRoom permissions as static Permission values, each with an id, a
 * display name, a description and a number.
 */
#region

using Talnelio.Common.EcmExporter;

#endregion

namespace Talnelio.Common.EcmERoomExporter
{
    static class ERoomPermissions
    {
        internal static Permission PermissionChangeACL;
        internal static Permission PermissionCreateItem;
        internal static Permission PermissionDeleteERoom;
        internal static Permission PermissionDeleteItem;
        internal static Permission PermissionEditItem;
        internal static Permission PermissionEditMetadata;
        internal static Permission PermissionReadItem;

        /// <summary>
        /// Must be called before the fields are read, since until then each one is null. The
        /// numbers 1, 2, 4, 8, 16, 32 and 64 are distinct single bits, so any set of them can be
        /// OR-ed into one mask without overlap.
        /// </summary>
        internal static void InitializePermissions()
        {
            PermissionChangeACL = new Permission("changeACL", "Change ACL", "Change Access Control Lists", 16);
            PermissionCreateItem = new Permission("createItem", "Create Item", "Create items", 2);
            PermissionDeleteERoom = new Permission("deleteERoom", "Delete eRoom", "Delete eRooms", 32);
            PermissionDeleteItem = new Permission("deleteItem", "Delete Item", "Delete items", 4);
            PermissionEditItem = new Permission("editItem", "Edit Item", "Edit items", 8);
            PermissionEditMetadata = new Permission("editMeta", "Edit Metadata", "Edit Metadata", 64);
            PermissionReadItem = new Permission("readItem", "Read Item", "Read items", 1);
        }
    }
}

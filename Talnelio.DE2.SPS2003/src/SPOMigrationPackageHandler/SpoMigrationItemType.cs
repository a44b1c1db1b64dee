/*
 * Bit flags: File is 1, Folder is 2, and All combines them as 3.
 */
using System;

namespace Talnelio.DE2.SPS2003.SPOMigrationPackageHandler
{
    [Flags]
    public enum SpoMigrationItemType
    {
        None = 0,
        File = 1,
        Folder = 1 << 1,
        All = File | Folder
    }
}

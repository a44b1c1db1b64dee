/*
 * Declares the enumerations for root folder kind, HMI property source, HMI meta-info file kind and
 * HMI access right bits.
 */
using System;

namespace Talnelio.DE2.FileSystem
{
    public enum RootFolderType
    {
        FileSystem = 0,
        HyperWave = 1
    }

    public enum HmiPropertiesType
    {
        FileSystem = 0,
        HmiProperties = 1,
        /// <summary>
        /// An alias that shares value 0 with FileSystem, so the two compare equal and cannot be
        /// told apart once stored.
        /// </summary>
        FilePhysicalProperties = FileSystem,
    }

    internal enum HmiFileType
    {
        FileMetaInfo = 0,
        DirectoryMetaInfo = 1,
        None = 2
    }

    /// <summary>
    /// The bits are distinct powers of two and combine with OR, e.g. read plus write is 1 | 2 = 3,
    /// and all six together are 63.
    /// </summary>
    [Flags]
    public enum HmiAccessType : uint
    {
        READ_ACCESS = 1,                                        /* READ_ACCESS(rlRead)             1   */
        WRITE_ACCESS = 2,                                       /* WRITE_ACCESS(rlChange)          2   */
        UNLINK_ACCESS = 4,                                      /* UNLINK_ACCESS(rlUnlink)         4   */
        ADMINISTRATE_ACCESS = 8,                                /* ADMINISTRATE_ACCESS(rlManage)   8   */
        TAKE_OWNERSHIP_ACCESS = 16,                             /* TAKE_OWNERSHIP_ACCESS(rlTakeOwnership)  16  */
        INHERITANCE_ACCESS_RIGHTS_TO_THE_OBJECT_CHILDREN = 32   /* INHERITANCE_ACCESS_RIGHTS_TO_THE_OBJECT_CHILDREN(rlInherited)  32 */
    }
}

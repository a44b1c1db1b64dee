/*
 * Bit flags for SharePoint rights held in a signed 32-bit int, combined with OR and tested with
 * AND.
 */
using System;

namespace Talnelio.Common.SPS2003Handler.Security
{
    /// <summary>
    /// Flags Enum of the SharePoint rights bit mask
    /// </summary>
    [Flags]
    public enum SPRights : int
    {
        ViewListItems = 0x00000001,//1
        AddListItems = 0x00000002,//2
        EditListItems = 0x00000004,//4
        DeleteListItems = 0x00000008,//8
        CancelCheckout = 0x00000100,//256
        ManagePersonalViews = 0x00000200,//512
        ManageListPermissions = 0x00000400,//1024
        ManageLists = 0x00000800,//2048
        OpenWeb = 0x00010000,//65536
        ViewPages = 0x00020000,//131072
        AddAndCustomizePages = 0x00040000,//262144
        ApplyThemeAndBorder = 0x00080000,//524288
        ApplyStyleSheets = 0x00100000,//1048576
        BrowseDirectories = 0x04000000,//67108864
        BrowseUserInfo = 0x08000000,//134217728
        AddDelPrivateWebParts= 0x10000000,//268435456
        UpdatePersonalWebParts = 0x20000000,//536870912

        CreateSSCSite = 0x00400000,//4194304
        ManageSubwebs = 0x00800000,//8388608
        CreatePersonalGroups = 0x01000000,//16777216
        ManageRoles = 0x02000000,//33554432

        /// <summary>
        /// At 0x40000000 (bit 30), ManageWeb is the highest single right; bit 31 is the sign bit
        /// and no single right uses it.
        /// </summary>
        ManageWeb = 0x40000000,//1073741824
        ViewUsageData = 0x00200000,//2097152


        /// <summary>
        /// -1 sets all 32 bits in two's complement, so (FullMask &amp; x) == x holds for every flag
        /// here.
        /// </summary>
        FullMask = -1,//-1
        EmptyMask = 0x00000000//0
    }
}

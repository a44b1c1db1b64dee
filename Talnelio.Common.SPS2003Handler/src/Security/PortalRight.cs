/*
 * Bit flags for portal rights, meant to be combined with OR and tested with AND.
 */
using System;

namespace Talnelio.Common.SPS2003Handler.Security
{
  /// <summary>
  /// Flags Enum simulating the Portal right bit mask
  /// </summary>
  [Flags]
  public enum PortalRight : uint
  {
    AddAndCustomizePages = 128,
    AddDelPrivateWebParts = 1024,
    AddListItems = 2,
    /// <summary>
    /// 32767 is 0x7FFF, bits 0 to 14, so it is the OR of every single right from ViewArea (1)
    /// through ManageCategorySecurity (16384).
    /// </summary>
    AllCategoryRights = 32767,
    /// <summary>
    /// 67043328 is 0x3FF0000, bits 16 to 25, so it is the OR of ManagePeople (65536) through
    /// BrowseUserInfo (33554432); bit 15 is unused.
    /// </summary>
    AllSiteRights = 67043328,
    ApplyStyleSheets = 256,
    BrowseDirectories = 512,
    BrowseUserInfo = 33554432,
    CancelCheckout = 16,
    CreateCategory = 4096,
    CreatePersonalSite = 524288,
    CreateSSCSite = 16777216,
    DeleteListItems = 8,
    EditListItems = 4,
    EmptyMask = 0,
    ManageAudiences = 262144,
    ManageCategory = 8192,
    ManageCategorySecurity = 16384,
    ManagePeople = 65536,
    ManagePersonalViews = 32,
    ManageSearchIndexing = 1048576,
    ManageSite = 8388608,
    ManageSubscriptions = 4194304,
    UpdatePersonalWebParts = 2048,
    UseSearch = 2097152,
    UseSubscriptions = 131072,
    ViewArea = 1,
    ViewPages = 64
  }
}

using System;

namespace Talnelio.Common.SPS2003Handler.Security
{
    /// <summary>
    /// The client-side representation of Microsoft.SharePoint.Client.PermissionKind changed to [Flags]
    /// </summary>
    [Flags]
    public enum SPBasePermissions : ulong
    {
        /// <summary>AddAndCustomizePages Role Rights</summary>
        AddAndCustomizePages          = 262144,     // Page Right
        /// <summary>AddDelPrivateWebParts Role Rights</summary>
        AddDelPrivateWebParts         = 268435456,  // Page Right
        /// <summary>AddListItems Role Rights</summary>
        AddListItems                  = 2,          // Item right
        /// <summary>ApplyStyleSheets Role Rights</summary>
        ApplyStyleSheets              = 1048576,    // Design right
        /// <summary>ApplyThemeAndBorder Role Rights</summary>
        ApplyThemeAndBorder           = 524288,     // Design right
        /// <summary>ApproveItems Role Rights</summary>
        ApproveItems                  = 16,         // Item right
        /// <summary>BrowseDirectories Role Rights</summary>
        BrowseDirectories             = 67108864,   // Permission
        /// <summary>BrowseUserInfo Role Rights</summary>
        BrowseUserInfo                = 134217728,  // Permission        
        /// <summary>CancelCheckout Role Rights</summary>
        CancelCheckout                = 256,        // Item right   
        /// <summary>CreateAlerts Role Rights</summary>
        CreateAlerts                  = 549755813888,   // General right    
        /// <summary>CreateGroups Role Rights</summary>
        CreateGroups                  = 16777216,   // Permission        
        /// <summary>CreateSSCSite Role Rights</summary>
        CreateSSCSite                 = 4194304,    // General right   
        /// <summary>DeleteListItems Role Rights</summary>
        DeleteListItems               = 8,          // Item right
        /// <summary>DeleteVersions Role Rights</summary>
        DeleteVersions                = 128,        // Item right
        /// <summary>EditListItems Role Rights</summary>
        EditListItems                 = 4,          // Item right
        /// <summary>EditMyUserInfo Role Rights</summary>
        EditMyUserInfo                = 1099511627776,  // Permission       
        /// <summary>EmptyMask Role Rights</summary>
        EmptyMask                     = 0,          
        /// <summary>EnumeratePermissions Role Rights</summary>
        EnumeratePermissions          = 4611686018427387904,  // Permission         
        /// <summary>FullMask Role Rights</summary>
        FullMask                      = 9223372036854775807,        
        /// <summary>ManageAlerts Role Rights</summary>
        ManageAlerts                  = 274877906944,   // General right
        /// <summary>ManageLists Role Rights</summary>
        ManageLists                   = 2048,       // Permission
        /// <summary>ManagePermissions Role Rights</summary>
        ManagePermissions             = 33554432,   // Permission
        /// <summary>ManagePersonalViews Role Rights</summary>
        ManagePersonalViews           = 512,        // Item right
        /// <summary>ManageSubwebs Role Rights</summary>
        ManageSubwebs                 = 8388608,    // Permission
        /// <summary>ManageWeb Role Rights</summary>
        ManageWeb                     = 1073741824, // Permission        
        /// <summary>Open Role Rights</summary>
        Open                          = 65536,      // General right
        /// <summary>OpenItems Role Rights</summary>
        OpenItems                     = 32,         // Item right
        /// <summary>UpdatePersonalWebParts Role Rights</summary>
        UpdatePersonalWebParts        = 536870912,  // Page Right
        /// <summary>UseClientIntegration Role Rights</summary>
        UseClientIntegration          = 68719476736,// Design right
        /// <summary>UseRemoteAPIs Role Rights</summary>
        UseRemoteAPIs                 = 137438953472,   // Permission
        /// <summary>ViewFormPages Role Rights</summary>
        ViewFormPages                 = 4096,       // Item right
        /// <summary>ViewListItems Role Rights</summary>
        ViewListItems                 = 1,          // Item right
        /// <summary>ViewPages Role Rights</summary>
        ViewPages                     = 131072,     // Page right
        /// <summary>ViewUsageData Role Rights</summary>
        ViewUsageData                 = 2097152,    // General right
        /// <summary>ViewVersions Role Rights</summary>
        ViewVersions                  = 64,         // Item right
        /// <summary>AnonymousSearchAccessList Role Rights</summary>
        AnonymousSearchAccessList     = 8192,
        /// <summary>AnonymousSearchAccessWebLists Role Rights</summary>
        AnonymousSearchAccessWebLists = 2147483648,
        /// <summary>ViewItemsRequiresOpen Role Rights</summary>
        ViewItemsRequiresOpen         = 281474976710656,
        /// <summary>ReviewListItems Role Rights</summary>
        ReviewListItems               = 16384 // Item right
    }
}

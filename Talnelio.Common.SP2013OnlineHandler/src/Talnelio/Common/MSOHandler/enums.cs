/*
 * Internal codes for errors, file-size notification, file-system object kind and site-creation
 * progress, plus the public LookupToChoice with values 1 and 3.
 */
namespace Talnelio.Common.MSOHandler
{
    internal enum ErrorCodeEnum
    {
        NoError = 0,
        /// <summary>
        /// Error codes group by their upper bits: 0x2xxxx for upload, with 0x20001 to 0x20003 as
        /// specific cases, then 0x3xxxx, 0x4xxxx and 0x5xxxx.
        /// </summary>
        UnknownEror = 0x10000,
        UploadGeneralError = 0x20000,
        UploadPutListItemError = 0x20001,
        UploadPutDocumentError = 0x20002,
        UploadSetDbPropError = 0x20003,
        SetItemPropGeneralError = 0x30000,
        SetListPropGeneralError = 0x40000,
        GetListItemGeneralError = 0x50000,
    }

    internal enum FileSizeNotificationMode
    {
        Silent,
        Loud,
        None
    }

    internal enum FSObjType
    {
        Folder = 1,
        File = 0,
        Other = -1
    }

    public enum LookupToChoice
    {
        LeaveAsIs = 1,
        Modify = 3
    }

    internal enum SiteCreationState
    {
        /// <summary>
        /// Steps are numbered in order, so stages can be compared by value.
        /// </summary>
        CreateSite = 0,
        RefreshUsers = 1,
        UpdatePermissions = 2,
        Done = 3,
    }

    internal enum SubSiteProgress
    {
        NotStarted = 0,
        DoneCreateSite = 1,
        DoneSetTemplate = 2,
        DoneSetSiteTitleAndDesc = 3,
        DonePortalLink = 4,
        DonePermissionInheritance = 5,
        DoneUpdateACL = 6
    }
}

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// 2003 SharePoint Remote Service Error Codes for UI.
    /// </summary>
    public enum ErrorCodeEnum
    {
        /// <summary>No error.</summary>
        NoError = 0,
        
        /// <summary>General initialization error.</summary>
        UnknownEror = 0x10000,
        
        /// <summary><see cref="ISPS2007ContentsManager.UploadItem"/> General Error.</summary>
        Upload_GeneralError = 0x20000,
        
        /// <summary><see cref="ISPS2007ContentsManager.UploadItem"/> calling PutListItem problem.</summary>
        Upload_PutListItemError = 0x20001,
        
        /// <summary><see cref="ISPS2007ContentsManager.UploadItem"/> calling PutDocument problem.</summary>
        Upload_PutDocumentError = 0x20002,
        
        /// <summary><see cref="ISPS2007ContentsManager.UploadItem"/> calling SetItemProperties problem.</summary>
        Upload_SetDBPropError = 0x20003,
        
        /// <summary>Error in setting item properties.</summary>
        SetItemProp_GeneralError = 0x30000,
        
        /// <summary>Error in setting list properties.</summary>
        SetListProp_GeneralError = 0x40000,
        
        /// <summary>Error in getting list items.</summary>
        GetListItem_GeneralError = 0x50000
    }
}

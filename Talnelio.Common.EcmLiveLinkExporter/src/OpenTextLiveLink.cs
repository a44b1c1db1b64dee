namespace Talnelio.Common.OpenTextLiveLink
{
    /// <summary>
    /// Return codes of the LiveLink API calls as the exporter compares them.
    /// </summary>
    public static class LLAPIExp
    {
        public const int LAPI_SUCCESS = 0;
    }
}

namespace Talnelio.Common.EcmLiveLinkExporter
{
    /// <summary>
    /// Status of a LiveLink API call: 0 is success, anything else a failure code.
    /// </summary>
    public enum LLStatus
    {
        Success = 0
    }
}

namespace Talnelio.Common.EcmLiveLinkExporter
{
    /// <summary>
    /// Error codes of the LiveLink API calls: LLE_OK is success.
    /// </summary>
    public static class LAPIERROR
    {
        public const int LLE_OK = 0;
    }

    /// <summary>
    /// Field names of a category's and an attribute's description (AttrGetInfo, ListAttributes).
    /// </summary>
    public static class LLAttrProperties
    {
        public const string ID = "ID";
        public const string VERSION = "Version";
        public const string TYPE = "Type";
        public const string DISPLAY_NAME = "DisplayName";
        public const string ATTR_NAME = "AttrName";
        public const string ATTR_TYPE = "AttrType";
        public const string DISP_NAME = "DisplayName";
        public const string DISP_TYPE = "DisplayType";
        public const string FIXED_ROWS = "FixedRows";
        public const string MAX_ROWS = "MaxRows";
        public const string REGION_NAME = "RegionName";
        public const string REQUIRED = "Required";
    }

    /// <summary>
    /// The file extension (with its dot) Windows registers for a MIME type; empty when none is registered.
    /// </summary>
    public static class MIMEHelper
    {
        public static string GetFileExtFromMimeType(string mimeType)
        {
            try
            {
                using (var key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"MIME\Database\Content Type\" + mimeType))
                {
                    return key?.GetValue("Extension") as string ?? string.Empty;
                }
            }
            catch (System.Exception)
            {
                return string.Empty;
            }
        }
    }
}

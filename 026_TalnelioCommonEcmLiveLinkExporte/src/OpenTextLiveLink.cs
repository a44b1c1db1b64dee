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

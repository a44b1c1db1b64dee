/*
 * Seven distinct entry severities, numbered 0 to 6 by order, followed by aliases that share those
 * values. For example, Critical, Failed and Fatal compare equal, and ToString may print any one of
 * them.
 */
namespace Talnelio.Common.ExecutionReport
{
    public enum ExecutionReportEntryType
    {
        Fatal,
        Error,
        Warning,
        Info,
        Success,
        Pause,
        Resume,
        // The names the parts use for the same entry types.
        Critical = Fatal,
        Failed = Fatal,
        Information = Info,
        Finish = Success,
        ERROR = Error,
        WARNING = Warning,
        INFORMATION = Info,
        Detail = Info,
        OkStatus = Success,
        NONE = Info,
        Advanced = Info,
        Notice = Info,
        Normal = Info,
        DEVWARNING = Warning
    }
}

namespace Talnelio.Common.ExecutionReport
{
    /// <summary>
    /// Implicit values run from Fatal = 0 to Resume = 6, so reordering changes comparisons and
    /// stored values.
    /// </summary>
    public enum ExecutionReportEntryType
    {
        Fatal,
        Error,
        Warning,
        Info,
        Success,
        Pause,
        Resume
    }
}

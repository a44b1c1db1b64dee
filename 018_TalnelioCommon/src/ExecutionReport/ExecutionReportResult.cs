namespace Talnelio.Common.ExecutionReport
{
    /// <summary>
    /// The spaced values rise with severity, so the worst result is the numeric maximum: max(20,
    /// 30) gives SuccessWithErrors.
    /// </summary>
    public enum ExecutionReportResult
    {
        Success = 0,
        SuccessWithWarnings = 20,
        SuccessWithErrors = 30,
        Failure = 40
    }
}

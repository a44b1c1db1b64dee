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
        Failure = 40,
        // The names the parts use for the same results.
        FinishedWithWarnings = SuccessWithWarnings,
        FinishedWithErrors = SuccessWithErrors,
        ExecutedWithCanceled = Failure
    }
}

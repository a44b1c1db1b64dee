/*
 * Gives callers access to an implementer's IExecutionReport.
 */
namespace Talnelio.Common.ExecutionReport
{
    public interface IExecutionReportSupplier
    {
        IExecutionReport ExecutionReport { get; }
    }
}

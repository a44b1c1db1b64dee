/*
 * Exposes an IExecutionReport, with the same shape as the ExecutionReport namespace's interface of
 * that name.
 */
namespace Talnelio.Common.EcmExporter
{
    using Talnelio.Common.ExecutionReport;

    public interface IExecutionReportSupplier
    {
        IExecutionReport ExecutionReport { get; }
    }
}

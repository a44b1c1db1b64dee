/*
 * Lets a component expose its IExecutionReport through a single read-only property.
 */
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.EcmExporter
{
	public interface IExecutionReportSupplier
	{
		IExecutionReport ExecutionReport { get;}
	}
}

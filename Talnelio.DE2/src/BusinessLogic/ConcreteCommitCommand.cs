/*
 * Abstract base for commit commands that report progress through a status indicator; each subclass
 * must supply an execution report and the file name for its commit report.
 */
using Microsoft.Win32;
using Talnelio.Common.Commands;
using Talnelio.Common.ExecutionReport;
using Talnelio.DE2.BusinessLogic.Reports;
using Talnelio.DE2.Common;

namespace Talnelio.DE2.BusinessLogic
{
	public abstract class ConcreteCommitCommand: 
							CommandWithProgressStatusIndicator,
							IExecutionReportSupplier,
							ICommitReportSupplier
	{
		#region Abstract properties.

		public abstract IExecutionReport ExecutionReport { get; }

		public abstract string CommitReportFilename { get; }
		#endregion
	}
}

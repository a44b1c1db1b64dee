/*
 * Base for exporters that turn a source into XML. Subclasses implement the export and naming, and
 * they share a report and a progress indicator that callers reach only through
 * ProgressStatusIndicator.ReadOnly.
 */
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.Exporter
{
	public abstract class XmlStoreExporter : IProgressStatusIndicatorSupplier
	{
		public abstract IExecutionReport Export(object sourceInformation, bool evalVer);
		public abstract string GetExportXmlTitle(object sourceInfo);
		public abstract string GetExportXmlFileName(object sourceInfo);

		protected IProgressStatusIndicator _progressStatusIndicator = new ProgressStatusIndicator();
		protected ExecutionReport.ExecutionReport _executionReport = new ExecutionReport.ExecutionReport();
		public IExecutionReport ExecutionReport
		{
			get { return this._executionReport; }
		}

		public IProgressStatusIndicator GetProgressStatusIndicator()
		{
			return ProgressStatusIndicator.ReadOnly(this._progressStatusIndicator);
		}

		/// <summary>
		/// The base class returns null, and overrides supply the source information.
		/// </summary>
		public virtual object GetSourceInformationWithGui()
		{
			return null;
		}
	}
}

/*
 * Runs an XmlStoreExporter as a command that can execute asynchronously, passing the constructor's
 * source information and evaluation flag through to Export. During the run, the exporter's own
 * progress indicator is attached under this command's indicator and detached afterwards. Any
 * exception from the export becomes a one-entry error report, so ExecutionReport holds a report
 * after every run. Execution counts as successful unless that report's result is Failure.
 */
using System;

using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Exporter;
using Talnelio.Common.ExecutionReport;
using Talnelio.DE2.GUI;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.XmlStore
{
    /// <summary>
    /// Command which starts export process.
    /// </summary>
    public class ExportXmlStoreCommand : CommandWithProgressStatusIndicator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExportXmlStoreCommand"/> class.
        /// </summary>
        /// <param name="exporter">The exporter.</param>
        public ExportXmlStoreCommand(XmlStoreExporter exporter, object sourceInformation, bool evalVer)
        {
            // Only the exporter is required; sourceInformation may be null and is handed to Export
            // unchanged.
            if (exporter == null)
            {
                throw new ArgumentNullException("exporter");
            }

            _exporter = exporter;
            _sourceInformation = sourceInformation;
            _evalVer = evalVer;
        }

        public override bool CanExecuteAsync
        {
            get
            {
                return true;
            }
        }

        protected override bool ConcreteExecute()
        {
            // The exporter supplies its own indicator, so the export's progress is shown nested
            // inside this command's progress display.
            IProgressStatusIndicator subStatusIndicator = _exporter.GetProgressStatusIndicator();
            _progressStatusIndicator.AttachSubIndicator(subStatusIndicator);

            try
            {
                _executionReport = _exporter.Export(_sourceInformation, _evalVer);
            }
            catch (Exception exception)
            {
                // The exception is turned into a report with a single Error entry, so callers
                // reading ExecutionReport see the failure instead of the exception escaping the
                // command.
                Log.WriteLine(LogLevel.Error, this, "Exception while running export: {0}", exception.Message, exception);
                _executionReport = new ExecutionReport();
                _executionReport.AddEntry(ExecutionReportEntryType.Error, exception.Message);
            }

            // Runs on both the success and the caught-exception path, so the sub-indicator is not
            // left attached after a failed export.
            _progressStatusIndicator.DetachSubIndicator();

            // A report whose result is neither Success nor Failure, for example one with warnings,
            // still counts as a successful execution.
            return _executionReport.ExecutionResult != ExecutionReportResult.Failure;
        }

        /// <summary>
        /// Null until ConcreteExecute has run; after that it holds either the exporter's report or
        /// the error report built from an exception.
        /// </summary>
        public virtual IExecutionReport ExecutionReport
        {
            get
            {
                return _executionReport;
            }
        }


        protected override bool ConcreteEnabled
        {
            get
            {
                return true;
            }
        }


        readonly object _sourceInformation;
        readonly XmlStoreExporter _exporter;
        readonly bool _evalVer;

        IExecutionReport _executionReport;
    }
}

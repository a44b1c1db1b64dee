using System;
using System.Collections;
using System.Collections.Generic;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.EcmExporter
{
    /// <summary>
    /// Represents an execution report for ECM migration
    /// </summary>
    public class EcmExecutionReport : IEnumerable, IExecutionReport
    {
        /// <summary>
        /// Constructs an execution report instance.
        /// </summary>
        public EcmExecutionReport()
        {
            _reportEntries = new List<IExecutionReportEntry>();
            _minimalEntryType = ExecutionReportEntryType.Success;
            _allEntries = Talnelio.Common.Collection.EmptyArray<EcmExecutionReportEntry>.Instance;
            _otherReports = new List<IExecutionReport>();
        }

        /// <summary>
        /// Adds an entry to the report.
        /// </summary>
        /// <param name="description">The entry description.</param>
        public void AddEntry(string description)
        {
            AddEntry(ExecutionReportEntryType.Info, description);
        }

        /// <summary>
        /// Adds an entry to the report.
        /// </summary>
        /// <param name="entryType">The entry type.</param>
        /// <param name="description">The entry description.</param>
        public void AddEntry(ExecutionReportEntryType entryType, string description)
        {
            AddEntry(new ExecutionReportEntry(entryType, description));
        }

        /// <summary>
        /// Adds an entry to the report based on the <see cref="String.Format"/> format.
        /// </summary>
        /// <param name="entryType">The entry type.</param>
        /// <param name="descriptionFormat">The entry description format.</param>
        /// <param name="args">The parameters to the format.</param>
        public void AddEntry(ExecutionReportEntryType entryType, string descriptionFormat, params object[] args)
        {
            AddEntry(new ExecutionReportEntry(entryType, String.Format(descriptionFormat, args)));
        }

        /// <summary>
        /// Adds an entry to the report based on the <see cref="string.Format"/> format and an exception.
        /// </summary>
        /// <param name="entryType">The entry type.</param>
        /// <param name="descriptionFormat">The entry description format.</param>
        /// <param name="ex">The exception that triggered this report entry.</param>
        /// <param name="args">The parameters to the format.</param>
        public void AddEntry(ExecutionReportEntryType entryType, string descriptionFormat, Exception ex, params object[] args)
        {
            AddEntry(new ExecutionReportEntry(entryType, (args == null || args.Length == 0) ? descriptionFormat : String.Format(descriptionFormat, args), ex));
        }

        /// <summary>
        /// Adds an entry to the report.
        /// </summary>
        /// <param name="entry">A report entry.</param>
        public void AddEntry(IExecutionReportEntry entry)
        {
            // The duplicate check runs outside the lock, so two threads adding the same entry at
            // once can both pass it. An entry is dropped only when it matches the immediately
            // preceding one in type, timestamp and description; equal entries separated by another
            // entry are both kept.
            var entryToCompare = _lastEntry;
            if (entryToCompare != null)
            {
                if (entryToCompare.EntryType == entry.EntryType
                        && entryToCompare.TimeStamp == entry.TimeStamp
                        && entryToCompare.Description == entry.Description)
                {
                    return;
                }
            }

            lock (_reportEntries)
            {
                _reportEntries.Add(entry);
                // The enum is ordered so that a lower value is more severe. Keeping the minimum
                // means _minimalEntryType always holds the most severe type seen so far, and
                // adding milder entries never lowers the outcome.
                _minimalEntryType = (ExecutionReportEntryType)Math.Min((int)_minimalEntryType, (int)entry.EntryType);
                _lastEntry = entry;
                // _version counts successful additions, so duplicates skipped above do not bump
                // it.
                _version++;
                // Modified is raised while the lock is held, so handlers run synchronously on the
                // adding thread. A linked report that relays the entry back does not loop, because
                // it matches _lastEntry and is dropped.
                RaiseModified(entry);
            }
        }

        /// <summary>
        /// Raises the <see cref="Modified"/> event with given log entry
        /// </summary>
        /// <param name="entry">The added/modified log entry</param>
        protected void RaiseModified(IExecutionReportEntry entry)
        {
            // The null check and the invoke read the event field twice, so a handler removed on
            // another thread in between can cause a NullReferenceException.
            if (Modified != null)
                Modified(this, new ExecutionReportEventArgs(new IExecutionReportEntry[] { entry }));
        }

        /// <summary>
        /// Raises the <see cref="Modified"/> event.
        /// </summary>
        /// <param name="entries">The added/modified log entries</param>
        protected void RaiseModified(IExecutionReportEntry[] entries)
        {
            if (Modified != null)
                Modified(this, new ExecutionReportEventArgs(entries));
        }

        #region IEnumerable Members

        /// <summary>
        /// Returns an enumerator that iterates through <see cref="_reportEntries"/>. 
        /// </summary>
        /// <returns>An enumerator for <see cref="_reportEntries"/>.</returns>
        public IEnumerator GetEnumerator()
        {
            // This enumerates the live list, not a snapshot, so adding an entry during enumeration
            // makes the enumerator throw.
            return _reportEntries.GetEnumerator();
        }

        /// <summary>
        /// Gets the number of entries in this report.
        /// </summary>
        /// <value>The number of entries.</value>
        public int Count
        {
            get { return _reportEntries.Count; }
        }

        /// <summary>
        /// Gets the execution result corresponds to the entry types existing in this execution report.
        /// </summary>
        /// <value>The execution result.</value>
        /// <seealso cref="ExecutionReportResult"/>
        public ExecutionReportResult ExecutionResult
        {
            get
            {
                // The outcome follows only the single most severe type seen. The report starts at
                // Success, and any type not listed falls through to Success here.
                switch (_minimalEntryType)
                {
                    case ExecutionReportEntryType.Fatal:
                        return ExecutionReportResult.Failure;
                    case ExecutionReportEntryType.Error:
                        return ExecutionReportResult.SuccessWithErrors;
                    case ExecutionReportEntryType.Warning:
                        return ExecutionReportResult.SuccessWithWarnings;
                    default:
                        return ExecutionReportResult.Success;
                }
            }
        }

        /// <summary>
        /// Raised when this report is modified (an entry is added or modified)
        /// </summary>
        public event EventHandler<ExecutionReportEventArgs> Modified;

        #endregion

        #region IExecutionReport Members

        /// <summary>
        /// Gets a readonly enumerator collection of all entries in this report.
        /// </summary>
        public IList<IExecutionReportEntry> Entries
        {
            // AsReadOnly wraps the live list, so later additions show through the returned view.
            get { return _reportEntries.AsReadOnly(); }
        }

        /// <summary>
        /// Gets a list of <see cref="IExecutionReportEntry"/> objects with <see cref="ExecutionReportEntryType"/>
        /// more severe than <see cref="ExecutionReportEntryType.Warning"/>.
        /// </summary>
        public IList<IExecutionReportEntry> ErrorEntries
        {
            get
            {
                var allErrors = new List<IExecutionReportEntry>();
                // This is filtered on each access into a new list, so callers get a snapshot they
                // may keep or change.
                foreach (var reportEntry in _reportEntries)
                    if (
                        (reportEntry.EntryType ==
                         ExecutionReportEntryType.Fatal
                         || reportEntry.EntryType == ExecutionReportEntryType.Error
                         || reportEntry.EntryType ==
                            ExecutionReportEntryType.Fatal
                            )
                        )
                    {
                        allErrors.Add(reportEntry);
                    }
                return allErrors;
            }
        }

        /// <summary>
        /// Registers this report to the given report so any added entries
        /// will also be added to the given report.
        /// </summary>
        /// <param name="otherReport">The execution report to link to</param>
        public void RegisterToReport(IExecutionReport otherReport)
        {
            // Registering to itself is rejected because this report would then relay its own
            // entries back into itself.
            if (otherReport == this)
                throw new ArgumentException("Can't register to same report");

            if (otherReport == null)
                throw new ArgumentNullException("Other report is null");

            // Detaching before attaching keeps exactly one subscription when the same report is
            // registered twice, so its entries are not relayed twice.
            otherReport.Modified -= otherReport_Modified;
            otherReport.Modified += otherReport_Modified;
            if (!_otherReports.Contains(otherReport))
                _otherReports.Add(otherReport);
        }

        /// <summary>
        /// Unregisters this report from the given report.
        /// </summary>
        /// <param name="otherReport">The execution report to unlink to (detach)</param>
        public void UnregisterFromReport(IExecutionReport otherReport)
        {
            if (otherReport == this)
                throw new ArgumentException("Can't unregister same report");

            if (otherReport == null)
                throw new ArgumentNullException("Other report is null");

            otherReport.Modified -= otherReport_Modified;
            if (_otherReports.Contains(otherReport))
                _otherReports.Remove(otherReport);
        }

        /// <summary>
        /// Unregisters this report from all other reports it's registered to (see <see cref="UnregisterFromReport"/>)
        /// </summary>
        public void UnregisterFromAllReports()
        {
            // Only reports registered through RegisterToReport are detached here; the list is
            // cleared afterwards, so a second call does nothing.
            foreach (var otherReport in _otherReports)
                otherReport.Modified -= otherReport_Modified;
            _otherReports.Clear();
        }

        private void otherReport_Modified(object sender, ExecutionReportEventArgs e)
        {
            if (e.Entries != null)
            {
                foreach (IExecutionReportEntry entry in e.Entries)
                {
                    AddEntry(entry);
                }
            }
        }

        /// <summary>
        /// Clears the current report.
        /// </summary>
        public void ClearReport()
        {
            // ClearReport resets the entries, _minimalEntryType and _lastEntry but not _version.
            _allEntries = Talnelio.Common.Collection.EmptyArray<ExecutionReportEntry>.Instance;
            lock (_reportEntries)
            {
                _reportEntries.Clear();
                _minimalEntryType = ExecutionReportEntryType.Success;
                _lastEntry = null;
            }
        }

        /// <summary>
        /// Adds an entry of type <see cref="ExecutionReportEntryType.Info"/> to the report.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="args">Optional arguments to the message.</param>
        public void ERDebug(string message, params object[] args)
        {
            AddEntry(ExecutionReportEntryType.Info, message, args);
            // The same format and args go both to the report entry and to the log, so a malformed
            // format throws in AddEntry before anything is logged.
            Log.WriteLine(LogLevel.Debug, "EcmReport", message, args);
        }

        /// <summary>
        /// Adds an entry of type <see cref="ExecutionReportEntryType.Info"/> to the report.
        /// </summary>
        /// <param name="ex">The exception.</param>
        /// <param name="message">The message.</param>
        public void ERDebug(Exception ex, string message)
        {
            AddEntry(ExecutionReportEntryType.Info, message);
            // The message is used as a format string with the exception as argument {0}, so braces
            // in the message must be escaped as {{ }}. The report entry itself stores the plain
            // message without the exception.
            Log.WriteLine(LogLevel.Debug, "EcmReport", message + Environment.NewLine + "{0}", ex);
        }

        /// <summary>
        /// Adds an entry of type <see cref="ExecutionReportEntryType.Warning"/> to the report.
        /// </summary>
        /// <param name="ex">The exception.</param>
        /// <param name="message">The message.</param>
        public void ERWarning(Exception ex, string message)
        {
            AddEntry(ExecutionReportEntryType.Warning, message);
            Log.WriteLine(LogLevel.Normal, "EcmReport", message + Environment.NewLine + "{0}", ex);
        }

        /// <summary>
        /// Adds an entry of type <see cref="ExecutionReportEntryType.Warning"/> to the report.
        /// </summary>
        /// <param name="ex">The exception.</param>
        /// <param name="message">The message.</param>
        /// <param name="param1"></param>
        public void ERWarning(Exception ex, string message, object param1)
        {
            AddEntry(ExecutionReportEntryType.Warning, string.Format(message, param1));
            // param1 fills {0} and the exception fills the appended {1}.
            Log.WriteLine(LogLevel.Normal, "EcmReport", message + Environment.NewLine + "{1}", param1, ex);
        }

        /// <summary>
        /// Adds an entry of type <see cref="ExecutionReportEntryType.Warning"/> to the report.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="args">Optional arguments to the message.</param>
        public void ERWarning(string message, params object[] args)
        {
            AddEntry(ExecutionReportEntryType.Warning, message, args);
            Log.WriteLine(LogLevel.Normal, "EcmReport", message, args);
        }

        /// <summary>
        /// Adds an entry of type <see cref="ExecutionReportEntryType.Error"/> to the report.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="args">Optional arguments to the message.</param>
        public void ERError(string message, params object[] args)
        {
            AddEntry(ExecutionReportEntryType.Error, message, args);
            Log.WriteLine(LogLevel.High, "EcmReport", message, args);
        }

        /// <summary>
        /// Adds an entry of type <see cref="ExecutionReportEntryType.Error"/> to the report.
        /// </summary>
        /// <param name="ex">The exception.</param>
        /// <param name="message">The message.</param>
        public void ERError(Exception ex, string message)
        {
            AddEntry(ExecutionReportEntryType.Error, message);
            Log.WriteLine(LogLevel.High, "EcmReport", message + Environment.NewLine + "{0}", ex);
        }

        #endregion

        protected List<IExecutionReportEntry> _reportEntries;
        private ExecutionReportEntryType _minimalEntryType;
        protected int _version;
        protected IExecutionReportEntry[] _allEntries;
        protected int _allEntriesVersion;

        protected IExecutionReportEntry _lastEntry;
        protected List<IExecutionReport> _otherReports;
    }
}

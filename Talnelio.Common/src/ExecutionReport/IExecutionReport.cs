/*
 * Contract for a report of entries. Several AddEntry overloads take a type, a plain description or
 * a format with arguments, and optionally an exception. Entries are read back in full, as an error
 * subset or by enumeration, alongside Count and an overall ExecutionResult. Reports can be
 * registered with, and unregistered from, other reports, and the ER helpers take message formats
 * at debug, warning and error levels.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Talnelio.Common.ExecutionReport
{
    public interface IExecutionReport
    {
        void AddEntry(ExecutionReportEntryType entryType, string descriptionFormat, Exception ex, params object[] args);

        void AddEntry(IExecutionReportEntry entry);

        void AddEntry(ExecutionReportEntryType entryType, string descriptionFormat, params object[] args);

        void AddEntry(string description);

        void AddEntry(ExecutionReportEntryType entryType, string description);

        void ClearReport();

        int Count { get; }

        IList<IExecutionReportEntry> Entries { get; }

        IList<IExecutionReportEntry> ErrorEntries { get; }

        ExecutionReportResult ExecutionResult { get; }

        IEnumerator GetEnumerator();

        event EventHandler<ExecutionReportEventArgs> Modified;

        void RegisterToReport(IExecutionReport otherReport);

        void UnregisterFromAllReports();

        void UnregisterFromReport(IExecutionReport otherReport);

        void ERDebug(string message, params object[] args);

        void ERDebug(Exception ex, string message);

        void ERWarning(Exception ex, string message);

        void ERWarning(Exception ex, string message, object param1);

        void ERWarning(string message, params object[] args);

        void ERError(string message, params object[] args);

        void ERError(Exception ex, string message);
    }
}

/*
 * Read-only view of one report entry: its text, type, related exceptions and time stamp; only
 * Resolution can be set.
 */
using System;
using System.Collections.Generic;

namespace Talnelio.Common.ExecutionReport
{
    public interface IExecutionReportEntry
    {
        string Description { get; }

        ExecutionReportEntryType EntryType { get; }

        IList<Exception> RelatedExceptions { get; }

        string Resolution { get; set; }

        DateTime TimeStamp { get; }
    }
}

/*
 * Passes a non-generic sequence of report entries to event handlers; only the constructor sets it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Talnelio.Common.ExecutionReport
{
    public class ExecutionReportEventArgs : EventArgs
    {
        public ExecutionReportEventArgs(IEnumerable entries)
        {
            Entries = entries;
        }

        public IEnumerable Entries { get; private set; }
    }
}

using System;
using System.Collections.Generic;

namespace Talnelio.Common.ExecutionReport
{
    /// <summary>
    ///   /// Implements a basic/default ExecutionReport class
    /// /// </summary>
    public class ExecutionReport  :  System.Collections.IEnumerable, IExecutionReport
    {
        /// <summary>
        /// Adds an entry that is flagged informational.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <param name="entry">The entry.</param>
        public static void AddEntry(IExecutionReport status, string entry)
        {
            AddEntry(status, ExecutionReportEntryType.Info, entry, null);
        }
        
        /// <summary>
        /// Adds an entry that is flagged informational, with exception detail.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <param name="entry">The entry.</param>
        /// <param name="ex">The exception.</param>
        public static void AddEntry(IExecutionReport status, string entry,  Exception ex)
        {
            AddEntry(status, ExecutionReportEntryType.Info, entry, ex);
        }

        /// <summary>
        /// Adds an entry of the specified type,  with exception detail.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <param name="entryType">Type of the entry.</param>
        /// <param name="entry">The entry.</param>
        /// <param name="ex">The exception.</param>
        public static void AddEntry(IExecutionReport status, ExecutionReportEntryType entryType, string entry, Exception ex)
        {
            // A null report is ignored, so callers may pass an optional report without checking it
            // first.
            if (status !=  null)
            {
                status.AddEntry(entryType, entry, ex);
            }
        }
   

        public void AddEntry(string description)
        {
            AddEntry(ExecutionReportEntryType.Info, description);
        }

        public void AddEntry(ExecutionReportEntryType entryType, string description)
        {
            // wrap
            AddEntry(new ExecutionReportEntry(entryType, description));
        }
 
        /// <summary>
        /// string.Format runs before the entry is built, so a malformed format throws here and no
        /// entry is added.
        /// </summary>
        public void AddEntry(ExecutionReportEntryType entryType, string descriptionFormat, params object[] args)
        {
            // delegate to description
            AddEntry(new ExecutionReportEntry(entryType, string.Format(descriptionFormat, args)));
        }
        
        /// <summary>
        /// The exception is kept on the entry, unlike the ERDebug, ERWarning and ERError overloads,
        /// which pass it only to the log.
        /// </summary>
        public void AddEntry(ExecutionReportEntryType entryType, string descriptionFormat,  Exception ex, params object[] args)
        {
            AddEntry(new ExecutionReportEntry(entryType, (args == null || args.Length == 0) ? descriptionFormat : string.Format(descriptionFormat, args), ex));
        }
        
        /// <summary>
        /// Skips an entry whose type and description both match the previous entry. A child
        /// report's entries are re-added here through Child_Modified, so repeats are dropped. The
        /// check runs before the lock, and only consecutive duplicates are dropped: A, B, A keeps
        /// all three.
        /// </summary>
        public void AddEntry(IExecutionReportEntry entry)
        {
            // does a last entry already exist?
            if (m_lastEntry != null)
            {
                // do nothing if same entry type and description as the last entry (since RegisterToReport uses would ramp up dupes)
                if ((m_lastEntry.EntryType == entry.EntryType) && (m_lastEntry.Description == entry.Description))
                    return;
                
            }

            // lock
            lock(m_entries)
            {
                try
                {
                    // add
                    m_entries.Add(entry);
                    
                    // was worse than existing?
                    if (entry.EntryType < m_entryTypeWorst)
                    {
                        // hold parallel reference
                        m_entryTypeWorst = entry.EntryType;
                    }
                    
                    // hold reference to last entry
                    m_lastEntry = entry;
                    
                    // raise modified for new entry
                    RaiseModified(entry);
                }
                finally
                {

                }
            }
        }
      
        public event EventHandler<ExecutionReportEventArgs> Modified;

        /// <summary>
        /// A single entry is wrapped in a one-element array, so listeners always receive an array.
        /// </summary>
        protected void RaiseModified(IExecutionReportEntry entry)
        {
            // raise event?
            if (Modified !=  null)
            {
                Modified(this, new ExecutionReportEventArgs(new IExecutionReportEntry[]  {entry}));
            }
        }
      
        protected void RaiseModified(IExecutionReportEntry[] entries)
        {
            // raise event?
            if (Modified != null)
            {
                Modified(this, new ExecutionReportEventArgs(entries));
            }
        }
        
        
        public System.Collections.IEnumerator GetEnumerator()
        {
            // Enumerates the live list without taking the lock.
            return m_entries.GetEnumerator();
        }
        
        public int Count
        {
            get 
            { 
                // Locked so the count is read consistently with concurrent AddEntry calls.
                lock(m_entries)
                {
                    try
                    {
                    return m_entries.Count;
                    }
                    finally
                    {
                    
                    }
                }
            }
        }

        public ExecutionReportResult ExecutionResult
        {
            get 
            {
                // convert entry iype to result
                switch (m_entryTypeWorst)
                {
                    // Fatal means the whole process aborted.
                    case ExecutionReportEntryType.Fatal: 
                                    // aborted process
                                    return ExecutionReportResult.Failure;

                    case ExecutionReportEntryType.Error: 
                                    // local abort of current task, continue with others, but no tasks fatal at this point
                                    return ExecutionReportResult.SuccessWithErrors;

                    case ExecutionReportEntryType.Warning: 
                                    // completed with non-critical warnings
                                    return ExecutionReportResult.SuccessWithWarnings;

                    // Covers Success, Info and any other type not listed above.
                    default:
                                    // completed with no warnings
                                    return ExecutionReportResult.Success;
                
                }
            }
        }
  
        public IList<IExecutionReportEntry> Entries
        {
            get
            {
                lock(m_entries)
                {
                    try
                    {
                        // The read-only wrapper still views the live list, so entries added later
                        // show through it.
                        return m_entries.AsReadOnly();
                    }
                    finally
                    {
                    
                    }
                }
            }
        }
  
        public IList<IExecutionReportEntry>  ErrorEntries
        {
            get
            {
                lock(m_entries)
                {
                    try
                    {
                        // hold temp variable for building list
                        List<IExecutionReportEntry> errEntries = new List<IExecutionReportEntry>();

                        // look thru all entries for explicit errors
                        foreach (IExecutionReportEntry entry in m_entries)
                        {
                            // Keeps only entries more severe than Warning under the lower-is-worse
                            // ordering. The list is a fresh copy, so later adds don't change it.
                            if (	entry.EntryType < ExecutionReportEntryType.Warning )
                            {
                                errEntries.Add(entry);
                            }
                        }

                        // return generic list
                        return errEntries;

                    }
                    finally
                    {
                    
                    }
                }
            }
        }


        public void RegisterToReport(IExecutionReport otherReport)
        {
            // can't self register
            if (otherReport == this)
            {
                throw new ArgumentException("Can not register to self" , "otherReport");
            };

            // valid other report?
            if (otherReport == null)
            {
                throw new ArgumentNullException("otherReport");
            }
            
            // avoid double subscription
            otherReport.Modified -= Child_Modified;

            // subscribe to other report
            otherReport.Modified += Child_Modified;

            // lock list
            lock(m_otherReports)
            {
                try
                {
                    // add if not already subscribed
                    if (!m_otherReports.Contains(otherReport))
                     m_otherReports.Add(otherReport);
                }
                finally
                {
                    
                }
            }
            
        }
      
        /// <summary>
        /// The handler is removed even if the report was never registered. Removing a handler that
        /// isn't attached has no effect.
        /// </summary>
        public void UnregisterFromReport(IExecutionReport otherReport)
        {
            // can't self register
            if (otherReport == this)
            {
                throw new ArgumentException("Can not unregister from self" , "otherReport");
            }

            // valid other report?
            if (otherReport == null)
            {
                throw new ArgumentNullException("otherReport");
            }
            
            // sub from other report
            otherReport.Modified -= Child_Modified;

            // lock list
            lock(m_otherReports)
            {
                try
                {
                    // remove if currenly subscribed
                    if (m_otherReports.Contains(otherReport))
                        m_otherReports.Remove(otherReport);
                }
                finally
                {
                    
                }
            }
        }
      
        /// <summary>
        /// Unsubscribes from every child before clearing the list, so no child keeps a handler into
        /// this report.
        /// </summary>
        public void UnregisterFromAllReports()
        {
            // lock list
            lock(m_otherReports)
            {
                try
                {
                    // de-register from al lreports
                    foreach (IExecutionReport report in  m_otherReports)
                    {
                        report.Modified -= Child_Modified;
                    }
                    
                    // now empty
                    m_otherReports.Clear();

                }
                finally
                {

                }
            }
        }

        /// <summary>
        /// Receives entries raised by registered child reports. A null entry array is ignored.
        /// </summary>
        private void Child_Modified(object sender, ExecutionReportEventArgs e)
        {
            // parse out of child report
            if (e.Entries != null)
            {
                // act on collection
                foreach (ExecutionReportEntry entry in e.Entries)
                {
                    // add new entry set as single entry to parent collection
                    AddEntry(entry);
                }
            }
        }

        /// <summary>
        /// The entry list, the worst type and the last entry are reset.
        /// </summary>
        public void ClearReport()
        {
            // lock
            lock(m_entries)
            {
                try
                {
                    m_entries.Clear();
                    m_entryTypeWorst = ExecutionReportEntryType.Success;
                    m_lastEntry = null;
                }
                finally
                {
                
                }
            }
        }
        
        #region IExecutionReport Members


        /// <summary>
        /// Logs entry, for push/pull reports (ie, data migration)
        /// </summary>
        public void ERDebug(string message, params object[] args)
        {
            // Recorded in the report as Info but written to the log at Debug level.
            AddEntry(ExecutionReportEntryType.Info, message, args);
            Log.WriteLine(LogLevel.Debug, "ExecutionReport.Debug", message, args);
        }

        /// <summary>
        /// Logs entry, for push/pull reports (ie, data migration)
        /// </summary>
        public void ERDebug(Exception ex, string message)
        {
            AddEntry(ExecutionReportEntryType.Info, message);
            // The exception appears only in the log, via the appended {0}. The report entry holds
            // just the message.
            Log.WriteLine(LogLevel.Debug, "ExecutionReport.Debug", message + System.Environment.NewLine + "{0}", ex);
        }

        /// <summary>
        /// Logs entry, for push/pull reports (ie, data migration)
        /// </summary>
        public void ERWarning(Exception ex, string message)
        {
            AddEntry(ExecutionReportEntryType.Warning, message);
            // The report gets a Warning with the message only. The log gets the message and the
            // exception at Normal level.
            Log.WriteLine(LogLevel.Normal, "ExecutionReport.Warning", message + System.Environment.NewLine + "{0}", ex);
        }

        /// <summary>
        /// Logs entry, for push/pull reports (ie, data migration)
        /// </summary>
        public void ERWarning(Exception ex, string message, object param1)
        {
            AddEntry(ExecutionReportEntryType.Warning, string.Format(message, param1));
            // The log format gets param1 as {0} and ex as {1}. The message's own placeholders use
            // {0}, so the exception is appended as {1}. For example, "Row {0} skipped" logs as
            // "Row 7 skipped", a newline, then the exception. The report entry gets only the
            // formatted message, without the exception.
            Log.WriteLine(LogLevel.Normal, "ExecutionReport.Warning", message + System.Environment.NewLine + "{1}", param1, ex);
        }
        
        /// <summary>
        /// Logs entry, for push/pull reports (ie, data migration)
        /// </summary>
        public void ERWarning(string message, params object[] args)
        {
            AddEntry(ExecutionReportEntryType.Warning, message, args);
            // The same format and arguments go both to the report entry and to the log.
            Log.WriteLine(LogLevel.Normal, "ExecutionReport.Warning", message, args);
        }
        
        /// <summary>
        /// Logs entry, for push/pull reports (ie, data migration)
        /// </summary>
        public void ERError(string message, params object[] args)
        {
            AddEntry(ExecutionReportEntryType.Error, message, args);
            // Marks the report at least SuccessWithErrors, and logs the message at High level.
            Log.WriteLine(LogLevel.High, "ExecutionReport.Error", message, args);
        }

        /// <summary>
        /// Logs entry, for push/pull reports (ie, data migration)
        /// </summary>
        public void ERError(Exception ex, string message)
        {
            AddEntry(ExecutionReportEntryType.Error, message);
            // The exception text goes to the log only, at High level. The report records an Error
            // without exception detail.
            Log.WriteLine(LogLevel.High, "ExecutionReport.Error", message + System.Environment.NewLine + "{0}", ex);
        }

        /// <summary>
        /// Holds the last entry added to report
        /// </summary>
        private IExecutionReportEntry m_lastEntry;

        /// <summary>
        /// Holds list of all entries added to report
        /// </summary>
        private readonly List<IExecutionReportEntry> m_entries = new List<IExecutionReportEntry>();

        /// <summary>
        /// Holds highest severity encountered for any entry added to report
        /// </summary>
        private ExecutionReportEntryType m_entryTypeWorst = ExecutionReportEntryType.Success;

        /// <summary>
        /// List of child reports this report is subscribed to
        /// </summary>
        private readonly List<IExecutionReport> m_otherReports = new List<IExecutionReport>();

        #endregion
    }
}

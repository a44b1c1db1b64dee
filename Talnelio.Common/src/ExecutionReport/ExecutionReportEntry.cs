/*
 * Holds one report item: its type, description, time stamp and the exception given at
 * construction, if any. The two shorter constructors stamp DateTime.Now and chain to the full one,
 * and nothing in this class changes the values afterward.
 */
using System;
using System.Collections.Generic;

namespace Talnelio.Common.ExecutionReport
{
    public class ExecutionReportEntry : IExecutionReportEntry
    {
        private readonly List<Exception> _relatedExceptions = new List<Exception>();
        public IList<Exception> RelatedExceptions
        {
            // AsReadOnly wraps the private list, so callers see its contents, but Add or Remove
            // through this view throws NotSupportedException.
            get { return _relatedExceptions.AsReadOnly(); }
        }

        /// <summary>
        /// The base class ignores assignments and always reads as empty, so a subclass has to
        /// override both accessors to keep a value.
        /// </summary>
        public virtual String Resolution
        {
            get { return String.Empty; }
            set { }
        }

        public ExecutionReportEntryType EntryType { get; private set; }
        public String Description { get; private set; }
        public DateTime TimeStamp { get; private set; }

        public ExecutionReportEntry(ExecutionReportEntryType entryType, String description)
            : this(DateTime.Now, entryType, description, null)
        { }

        public ExecutionReportEntry(ExecutionReportEntryType entryType, String description, Exception ex)
            : this(DateTime.Now, entryType, description, ex)
        { }

        public ExecutionReportEntry(DateTime timeStamp, ExecutionReportEntryType entryType, String description, Exception ex)
        {
            EntryType = entryType;
            Description = description;
            TimeStamp = timeStamp;
            // A null exception leaves the list empty, so the list holds 0 or 1 item.
            if (ex != null)
            {
                _relatedExceptions.Add(ex);
            }
        }
    }
}

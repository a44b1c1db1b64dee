using System;
using System.Collections;
using System.Collections.Generic;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.EcmExporter
{
    /// <summary>
    /// Represents an ECM execution report entry
    /// </summary>
    public class EcmExecutionReportEntry : IExecutionReportEntry
    {
        /// <summary>
        /// Constructs an instance of <see cref="EcmExecutionReportEntry"/>
        /// </summary>
        /// <param name="entryType">Type of the new entry</param>
        /// <param name="description">Description of the new entry</param>
        public EcmExecutionReportEntry(ExecutionReportEntryType entryType, string description)
            : this(DateTime.Now, entryType, description, null)
        {
        }

        /// <summary>
        /// Constructs an instance of <see cref="EcmExecutionReportEntry"/>
        /// </summary>
        /// <param name="entryType">Type of the new entry</param>
        /// <param name="description">Description of the new entry</param>
        /// <param name="ex">The exception (if any) related to this entry.</param>
        public EcmExecutionReportEntry(ExecutionReportEntryType entryType, string description, Exception ex)
            : this(DateTime.Now, entryType, description, ex)
        { }

        /// <summary>
        /// Constructs an instance of <see cref="EcmExecutionReportEntry"/>
        /// </summary>
        /// <param name="timeStamp">The timestamp of this entry (must be up to 100 nanosec precision)</param>
        /// <param name="entryType">The type of the new entry</param>
        /// <param name="description">The description of the new entry</param>
        /// <param name="ex">The exception (if any) related to this entry.</param>
        public EcmExecutionReportEntry(DateTime timeStamp, ExecutionReportEntryType entryType, string description, Exception ex)
        {
            // With the two shorter constructors, the timestamp is taken from DateTime.Now at
            // construction, so entries built in the same clock tick with the same type and text
            // compare equal in the report's duplicate check.
            _entryType = entryType;
            _description = description;
            _timeStamp = timeStamp;

            // Exceptions are kept in a private list and exposed only through a read-only wrapper,
            // so the constructor is the only place one can be added.
            if (ex != null)
                _relatedExceptions.Add(ex);
        }

        /// <summary>
        /// Gets a list of <see cref="Exception"/> related to this report entry
        /// </summary>
        /// <value>A collection over all exceptions related to this report entry</value>
        public IList<Exception> RelatedExceptions
        {
            get { return _relatedExceptions.AsReadOnly(); }
        }

        /// <summary>
        /// Gets or sets the resolution of this report entry
        /// </summary>
        /// <remarks>The Ecm report doesn't support resolution.</remarks>
        /// <value>the resolution of this report entry, always empty in this report entry.</value>
        public string Resolution
        {
            get
            {
                return string.Empty;
            }
            // Assigned values are discarded so that Resolution always reads back empty.
            set
            {
                // Empty
            }
        }

        #region IExecutionReportEntry Members

        /// <summary>
        /// Gets the type of the entry
        /// </summary>
        /// <value>The <see cref="EntryType"/> property.</value>
        public ExecutionReportEntryType EntryType
        {
            get { return _entryType; }
        }
        /// <summary>
        /// Gets the description of the entry
        /// </summary>
        /// <value>The description of this entry</value>
        public string Description
        {
            get { return _description; }
        }
        /// <summary>
        /// Gets the timestamp of this entry
        /// </summary>
        /// <value>The timestamp of this entry as instance of <see cref="DateTime"/></value>
        public System.DateTime TimeStamp
        {
            get { return _timeStamp; }
        }

        #endregion
        /// <summary>
        /// _description is protected and not readonly, so derived types may change it after
        /// construction, unlike the type and timestamp.
        /// </summary>
        protected string _description;

        private readonly ExecutionReportEntryType _entryType;
        private readonly DateTime _timeStamp;
        private readonly List<Exception> _relatedExceptions = new List<Exception>();
    }
}

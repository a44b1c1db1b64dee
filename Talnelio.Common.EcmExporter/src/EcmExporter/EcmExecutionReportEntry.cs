/*
 * Records one execution report entry: its type, description, timestamp and at most one related
 * exception. The two shorter constructors stamp the entry with DateTime.Now and chain into the
 * full constructor.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.EcmExporter
{
	public class EcmExecutionReportEntry : IExecutionReportEntry
	{
		readonly ExecutionReportEntryType _entryType;
		protected string _description;
		readonly DateTime _timeStamp;

		readonly List<Exception> _errorsList = new List<Exception>();
		/// <summary>
		/// Each read returns a new read-only wrapper, so callers cannot add exceptions; the list
		/// holds zero or one item.
		/// </summary>
		public IList<Exception> RelatedExceptions { get { return _errorsList.AsReadOnly(); } }

		#region IExecutionReportEntry Members

		/// <summary>
		/// Always reads as empty; any assigned value is discarded.
		/// </summary>
		public string Resolution
		{
			get
			{
				return string.Empty;
			}
			set
			{
			}
		}
		public ExecutionReportEntryType EntryType
		{
			get { return _entryType; }
		}

		public string Description
		{
			get { return _description; }
		}

		public DateTime TimeStamp
		{
			get { return _timeStamp; }
		}
		#endregion

		#region .ctor
		public EcmExecutionReportEntry(ExecutionReportEntryType entryType, string description)
			: this(DateTime.Now, entryType, description, null)
		{
		}
		public EcmExecutionReportEntry(ExecutionReportEntryType entryType, string description, Exception ex)
			: this(DateTime.Now, entryType, description, ex)
		{
		}
		/// <summary>
		/// A null ex leaves RelatedExceptions empty rather than holding a null item.
		/// </summary>
		public EcmExecutionReportEntry(DateTime timeStamp, ExecutionReportEntryType entryType, string description, Exception ex)
		{
			_entryType = entryType;
			_timeStamp = timeStamp;
			_description = description;
			// Build errors list.
			if (ex != null)
				_errorsList.Add(ex);
		}
		#endregion
	}
}

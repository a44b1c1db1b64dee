/*
 * Collects execution report entries in order, tells Modified subscribers about each added entry
 * and condenses the entry types seen into one overall result. Every AddEntry overload ends in the
 * IExecutionReportEntry overload. That overload drops an entry identical to the previous one, then
 * appends the entry under a lock on the entry list and raises Modified. Other reports can be
 * registered so that their Modified events feed entries into this report, which raises its own
 * Modified in turn, letting entries cascade up a chain of reports. ClearReport returns the
 * entries, the duplicate check and the severity to their starting state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common;

namespace Talnelio.Common.EcmExporter
{
	public class EcmExecutionReport : IExecutionReport
	{
		#region Execution Report members.
		protected List<IExecutionReportEntry> _reportEntries = new List<IExecutionReportEntry>();

		public void AddEntry(string description)
		{
			AddEntry(ExecutionReportEntryType.Information, description);
		}

		public void AddEntry(ExecutionReportEntryType entryType, string description)
		{
			AddEntry(new ExecutionReportEntry(entryType, description));
		}

		public void AddEntry(ExecutionReportEntryType entryType, string descriptionFormat, params object[] args)
		{
			AddEntry(new ExecutionReportEntry(entryType, string.Format(descriptionFormat, args)));
		}

		public void AddEntry(ExecutionReportEntryType entryType, string descriptionFormat, Exception ex, params object[] args)
		{
			AddEntry(new ExecutionReportEntry(entryType, string.Format(descriptionFormat, args), ex));
		}
		/// <summary>
		/// Holds the numerically smallest entry type added so far; it starts at Debug, and
		/// ClearReport sets it back to Debug.
		/// </summary>
		private ExecutionReportEntryType _maxEntryType = ExecutionReportEntryType.Debug;
		public void AddEntry(IExecutionReportEntry entry)
		{

			// Only the immediately preceding entry is compared, so an identical entry separated
			// from it by any other entry is still kept.
			if (_lastEntry != null && _lastEntry.EntryType == entry.EntryType && _lastEntry.TimeStamp.Equals(entry.TimeStamp) && _lastEntry.Description == entry.Description)
				return; // Swallow duplicate message to prevent message flooding.
			lock (_reportEntries)
			{
				_reportEntries.Add(entry);
				_version++;
				// Modified is raised while the lock is held, so handlers, including cascading
				// reports, run inside it.
				RaiseModified(entry);
				_lastEntry = entry;


				// Update Max Entry type.
				_maxEntryType = (ExecutionReportEntryType)Math.Min((int)_maxEntryType, (int)entry.EntryType);
			}
		}
		protected void RaiseModified(IExecutionReportEntry entry)
		{
			if (Modified != null)
				Modified(this, new ExecutionReportEventArgs(new IExecutionReportEntry[] { entry }));
		}

		protected void RaiseModified(IExecutionReportEntry[] entries)
		{
			if (Modified != null)
				Modified(this, new ExecutionReportEventArgs(entries));
		}

		public IEnumerator GetEnumerator()
		{
			return _reportEntries.GetEnumerator();
		}

		public int Count
		{
			get { return _reportEntries.Count; }
		}

		public ExecutionReportResult ExecutionResult
		{
			get
			{
				// The single smallest type seen decides the result; any other type, including the
				// initial Debug, yields NotExecuted.
				switch (_maxEntryType)
				{
					case ExecutionReportEntryType.Error: return ExecutionReportResult.Failure;
					case ExecutionReportEntryType.Warning: return ExecutionReportResult.SuccessWithWarnings;
					case ExecutionReportEntryType.Success: return ExecutionReportResult.Success;
					default: return ExecutionReportResult.NotExecuted;
				}
			}
		}

		public event EventHandler<ExecutionReportEventArgs> Modified;

		public IList<IExecutionReportEntry> Entries
		{
			// AsReadOnly wraps the live list rather than copying it, so entries added later show
			// up through the returned view.
			get { return _reportEntries.AsReadOnly(); }
		}

		public IList<IExecutionReportEntry> ErrorEntries
		{
			get
			{
				// A new list is built on each call, holding only entries whose type is numerically
				// below Information.
				List<IExecutionReportEntry> errors = new List<IExecutionReportEntry>();
				foreach (IExecutionReportEntry entry in _reportEntries)
					if (entry.EntryType < ExecutionReportEntryType.Information)
						errors.Add(entry);
				return errors;
			}
		}
		#endregion

		#region Cascade reporting
		protected List<IExecutionReport> _otherReports = new List<IExecutionReport>();
		public void RegisterToReport(IExecutionReport otherReport)
		{
			if (this == otherReport) throw new ArgumentException(global::u.uf(40759));
			if (otherReport == null) throw new ArgumentNullException(global::u.uf(40759));
			// Detaching before attaching keeps exactly one subscription even when the same report
			// is registered twice.
			otherReport.Modified -= new EventHandler<ExecutionReportEventArgs>(OnreportModified);
			otherReport.Modified += new EventHandler<ExecutionReportEventArgs>(OnreportModified);

			if (_otherReports.Contains(otherReport)) return;

			_otherReports.Add(otherReport);
		}
		public void UnregisterFromReport(IExecutionReport otherReport)
		{
			if (this == otherReport) throw new ArgumentException(global::u.uf(40759));
			if (otherReport == null) throw new ArgumentNullException(global::u.uf(40759));

			otherReport.Modified -= new EventHandler<ExecutionReportEventArgs>(OnreportModified);

			if (!_otherReports.Contains(otherReport)) return;
			_otherReports.Remove(otherReport);
		}
		public void UnregisterFromAllReports()
		{
			// Handlers are detached before the list is cleared, so reports no longer tracked stop
			// feeding this one.
			foreach (IExecutionReport innerReport in _otherReports)
				innerReport.Modified -= new EventHandler<ExecutionReportEventArgs>(OnreportModified);
			_otherReports.Clear();
		}

		private void OnreportModified(object sender, ExecutionReportEventArgs e)
		{
			// Each forwarded entry passes through AddEntry, so it is de-duplicated, counted
			// towards the severity and raised again on this report's Modified.
			if (e.Entries != null)
				foreach (IExecutionReportEntry entry in e.Entries)
					AddEntry(entry);
		}
		#endregion
		protected IExecutionReportEntry[] _allEntries = Collection.EmptyArray<EcmExecutionReportEntry>.Instance;

		protected IExecutionReportEntry _lastEntry;

		protected int _version = 0;
		protected int _allEntriesVersion = 0;

		#region IExecutionReport Members


		public void ClearReport()
		{
			lock (_reportEntries)
			{
				_allEntries = Collection.EmptyArray<ExecutionReportEntry>.Instance;
				_reportEntries.Clear();
				_lastEntry = null;
				_maxEntryType = ExecutionReportEntryType.Debug;
			}
		}

		#endregion
	}
}

/*
 * Holds a success flag and a list of timestamped log entries as a data contract. Every add method
 * ends in AddEntry(LogEntry), which rebuilds the list if it is null, for example after
 * deserialization, which does not run this constructor.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Talnelio.Common.SPS2007Handler
{
	[DataContractAttribute]
	public class CheckPermissionResult
	{

		public CheckPermissionResult ()
		{
			this.Entries = new List<LogEntry> ();
		}

		public void AddStatusMessage (string format, params object[] args)
		{
			this.AddEntry (new LogEntry (LogEntryType.Info, format, args));
		}

		public void AddEntry (LogEntry logEntry)
		{
			// Entries has a public setter and may be absent from serialized input, so it can be
			// null here even though the constructor sets it.
			if (this.Entries == null)
				this.Entries = new List<LogEntry> ();

			Entries.Add (logEntry);
		}

		public void AddEntry (LogEntryType entryType, string format, params object[] args)
		{
			this.AddEntry (new LogEntry (entryType, format, args));
		}
		[DataMember]
		public List<LogEntry> Entries {get; set;}
		[DataMember]
		public bool Success {get; set;}

	}
}

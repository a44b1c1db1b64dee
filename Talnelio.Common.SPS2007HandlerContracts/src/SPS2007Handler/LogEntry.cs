/*
 * Builds a log entry's type, UTC timestamp and text once, at creation. The public constructors
 * pass DateTime.UtcNow to the private one, which formats the message.
 */
using System;
using System.Runtime.Serialization;

namespace Talnelio.Common.SPS2007Handler
{
	[DataContractAttribute]
	public class LogEntry
	{
		/// <summary>
		/// The params array is empty on this path, so the message is stored as given, braces
		/// included.
		/// </summary>
		public LogEntry (string message) 
			: this (LogEntryType.Info, DateTime.UtcNow, message) { }

		public LogEntry (LogEntryType entryType, string messageFormat, params object[] args)
			: this (entryType, DateTime.UtcNow, messageFormat, args) { }

		private LogEntry (LogEntryType entryType, DateTime timeStamp, string messageFormat, params object[] args)
		{
			this.Type		= entryType;
			this.TimeStamp	= timeStamp;
			// string.Format runs only when there are arguments. So "use {0}" with no args is kept
			// verbatim instead of throwing FormatException.
			if (args != null && args.Length > 0)
				this.Message = string.Format (messageFormat, args);
			else
				this.Message = messageFormat;
		}

		[DataMember]
		public LogEntryType Type {get; set;}
		[DataMember]
		public string Message		{get; set;}
		[DataMember]
		public System.DateTime TimeStamp	{get; set;}
	}

   
}

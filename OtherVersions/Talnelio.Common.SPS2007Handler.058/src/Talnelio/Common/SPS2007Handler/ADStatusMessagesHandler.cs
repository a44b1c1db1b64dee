using System;
using System.Collections.Generic;
using System.Linq;

namespace Talnelio.Common.SPS2007Handler
{
	public class ADStatusMessagesHandler : IADStatusMessagesHandler
	{
		/// <summary>
		/// A queue of status messages that are displayed to administrators
		/// </summary>
		private readonly List<ADStatusMessage> _statusMessages = new List<ADStatusMessage>(0);

		/// <summary>
		/// Add a message to the queue
		/// </summary>
		/// <param name="type">The type of message</param>
		/// <param name="message">The message itself</param>
		public void Add(ADStatusMessageType type, string message)
		{
			lock (_statusMessages) 
				_statusMessages.Add(new ADStatusMessage(type, message));
		}

		/// <summary>
		/// Retrieves the queue of message for dispalyed to administrators
		/// </summary>
		/// <returns>A list of messages to display to administrators</returns>
		public List<ADStatusMessage> GetStatusMessages()
		{
			lock (_statusMessages) 
			{
				// Returns null rather than an empty list when nothing is queued, so callers must
				// check for null.
				if (0 == _statusMessages.Count) return null;

				// Copies then clears under the same lock, so each message is handed out once and
				// none added meanwhile is lost.
				var messages = new List<ADStatusMessage>(_statusMessages.Count);
				messages.AddRange(_statusMessages);
				_statusMessages.Clear();
				return messages;
			}
		}
	}
}

/*
 * Collects status messages from any thread under a lock on the list and drains them in batches, so
 * each message reaches at most one GetStatusMessages call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Talnelio.Common.SPS2007Handler;

namespace Talnelio.Common.ActiveDirectory
{
	public class ADStatusMessagesHandler : IADStatusMessagesHandler
	{
		readonly List<ADStatusMessage> _statusMessages = new List<ADStatusMessage>(0);

		public void Add(ADStatusMessageType type, string message)
		{
			lock (_statusMessages)
			{
				_statusMessages.Add(new ADStatusMessage(type, message));
			}
		}

		public List<ADStatusMessage> GetStatusMessages()
		{
			lock (_statusMessages)
			{
				if (_statusMessages.Count == 0)
				{
					// With nothing queued the result is null, not an empty list.
					return null;
				}
				var msgs = new List<ADStatusMessage>(_statusMessages.Count);
				msgs.AddRange(_statusMessages);
				_statusMessages.Clear();
				return msgs;
			}
		}
	}
}

/*
 * Collects typed status messages from any thread and hands them out in batches. Add appends under
 * a lock on the list, and GetStatusMessages drains everything gathered so far.
 */
using System.Collections.Generic;

namespace Talnelio.Common.SPS2007Handler
{
    public class ADStatusMessagesHandler : IADStatusMessagesHandler
    {
        #region Members

        private readonly List<ADStatusMessage> _messages = new List<ADStatusMessage>(0);

        #endregion Members

        #region IADStatusMessagesHandler Members

        public void Add(ADStatusMessageType type, string message)
        {
            lock (_messages)
            {
                _messages.Add(new ADStatusMessage(type,message));
            }
        }

        public List<ADStatusMessage> GetStatusMessages()
        {
            lock (_messages)
            {
                // An empty queue yields null rather than an empty list, so callers must check for
                // null.
                if (_messages.Count == 0)
                    return null;

                // Copying and clearing under one lock means each message is returned exactly once.
                // After three Adds, the first call returns all three and the next call returns
                // null.
                var messages = new List<ADStatusMessage>(_messages.Count);
                messages.AddRange(_messages);
                _messages.Clear();

                return messages;
            }
        }

        #endregion
    }
}

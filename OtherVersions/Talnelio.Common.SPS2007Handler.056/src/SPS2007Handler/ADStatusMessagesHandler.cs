/*
 * Buffers status messages from any thread and hands them out in batches: Add appends under a lock
 * on the list, and GetStatusMessages copies then clears it under that same lock, so each message
 * is returned once.
 */
using System;
using System.Collections.Generic;

namespace Talnelio.Common.SPS2007Handler
{
    public class ADStatusMessagesHandler : IADStatusMessagesHandler
    {
        private readonly List<ADStatusMessage> adMessages = new List<ADStatusMessage>(0);

        #region IADStatusMessageHandler impl.
        public  void Add(ADStatusMessageType type, string message)
	    {
            lock (adMessages)
                adMessages.Add(new ADStatusMessage(type,message));
	    }

        public  List<ADStatusMessage> GetStatusMessages()
        {
            lock (adMessages)
            {
                // Returns null rather than an empty list when nothing is pending, so callers must
                // check for null.
                if (adMessages.Count == 0)
                    return null;

                var toReturn = new List<ADStatusMessage>(adMessages.Count);
                toReturn.AddRange(adMessages);
                adMessages.Clear();
                return toReturn;
            }
        }
        #endregion
    }
}

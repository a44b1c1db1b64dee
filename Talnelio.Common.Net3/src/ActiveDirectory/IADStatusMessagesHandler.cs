/*
 * Collects status messages, each tagged with a type, and returns them as a list.
 */
using System.Collections.Generic;
using Talnelio.Common.SPS2007Handler;

namespace Talnelio.Common.ActiveDirectory
{
    public interface IADStatusMessagesHandler
    {
        void Add(ADStatusMessageType type, string message);
        List<ADStatusMessage> GetStatusMessages();
    }
}

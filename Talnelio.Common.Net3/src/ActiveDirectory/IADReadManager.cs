/*
 * Reading coordinator contract: start or reset reading, pull chunks one at a time, report an
 * overall read status, and collect typed status messages.
 */
using System.Collections.Generic;
using Talnelio.Common.SPS2007Handler;

namespace Talnelio.Common.ActiveDirectory
{
    public interface IADReadManager
    {
        IADChunk GetNextAvailableChunk();
        void StartReading();
        void Reset();
        List<ADStatusMessage> GetStatusMessages();
        GlobalReadStatus ReadStatus { get; }
        void AddStatusMessage(ADStatusMessageType type, string message);
    }
}

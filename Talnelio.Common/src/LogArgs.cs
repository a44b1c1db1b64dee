/*
 * Event data for one log entry: timestamp, device, text, arguments, source, level, stack path and
 * thread id, set as public fields.
 */
using System;
using System.Security;
using System.Windows.Forms;

namespace Talnelio.Common
{
    public class LogArgs : EventArgs
    {
        public DateTime TimeStamp;
        public LogDevice Device;
        public string Text;
        public object[] Args;
        public string Source;
        public LogLevel Level;
        public string StackPath;
        public string ThreadId;
    }
}

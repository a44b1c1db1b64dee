using System;

namespace Talnelio.Common.SPOMigration.DataStore
{
    /// <summary>
    /// Logger that discards every message and exception, for callers that need an ITalnelioLogger
    /// but want no output.
    /// </summary>
    public class SilentLogger : ITalnelioLogger
    {
        public void Error(string messageFormat, params object[] args)
        {
        }

        public void Error(Exception ex, string messageFormat, params object[] args)
        {
        }

        public void Information(string messageFormat, params object[] args)
        {
        }

        public void Information(Exception ex, string messageFormat, params object[] args)
        {
        }

        public void Warning(string messageFormat, params object[] args)
        {
        }

        public void Warning(Exception ex, string messageFormat, params object[] args)
        {
        }
    }
}

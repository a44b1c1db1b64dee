// Stand-in for Enterprise Library's log writer: appends each entry as one line to the file of
// every listener in the logging settings.
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public class LogEntry
    {
        public string Message { get; set; }
        public TraceEventType Severity { get; set; }
        public DateTime TimeStamp { get; set; }
    }

    public class LogWriter
    {
        private readonly LoggingSettings _settings;

        internal LogWriter(LoggingSettings settings)
        {
            _settings = settings;
        }

        public void Write(LogEntry log)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}: {2}{3}", log.TimeStamp, log.Severity, log.Message, Environment.NewLine);
            lock (this)
            {
                foreach (TraceListenerData listener in _settings.TraceListeners)
                {
                    if (string.IsNullOrEmpty(listener.FileName))
                        continue;
                    string folder = Path.GetDirectoryName(listener.FileName);
                    if (!string.IsNullOrEmpty(folder))
                        Directory.CreateDirectory(folder);
                    File.AppendAllText(listener.FileName, line);
                }
            }
        }
    }

    public class LogWriterFactory
    {
        private readonly IConfigurationSource _configurationSource;

        public LogWriterFactory(IConfigurationSource configurationSource)
        {
            _configurationSource = configurationSource;
        }

        public LogWriter Create()
        {
            return new LogWriter(LoggingSettings.GetLoggingSettings(_configurationSource) ?? new LoggingSettings());
        }
    }
}

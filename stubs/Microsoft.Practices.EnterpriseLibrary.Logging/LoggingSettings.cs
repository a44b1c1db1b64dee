// Stand-in for Enterprise Library's logging settings: the <loggingConfiguration> section's
// <listeners>, each one a file the log entries are written to.
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    public class TraceListenerData
    {
        public string Name { get; set; }
        public string FileName { get; set; }
    }

    public class FlatFileTraceListenerData : TraceListenerData { }

    public class RollingFlatFileTraceListenerData : TraceListenerData { }

    public class XmlTraceListenerData : TraceListenerData { }

    public class LoggingSettings
    {
        public const string SectionName = "loggingConfiguration";

        public List<TraceListenerData> TraceListeners { get; } = new List<TraceListenerData>();

        public static LoggingSettings GetLoggingSettings(IConfigurationSource configurationSource)
        {
            return (LoggingSettings)configurationSource.GetSection(SectionName, Parse);
        }

        private static object Parse(XElement section)
        {
            var settings = new LoggingSettings();
            XElement listeners = section.Element("listeners");
            if (listeners == null)
                return settings;
            foreach (XElement add in listeners.Elements("add"))
            {
                // The listener's kind is told by its type names, as in Enterprise Library's files.
                string type = ((string)add.Attribute("listenerDataType") ?? "") + ((string)add.Attribute("type") ?? "");
                TraceListenerData data;
                if (type.Contains("RollingFlatFile"))
                    data = new RollingFlatFileTraceListenerData();
                else if (type.Contains("FlatFile"))
                    data = new FlatFileTraceListenerData();
                else if (type.Contains("Xml"))
                    data = new XmlTraceListenerData();
                else
                    continue;
                data.Name = (string)add.Attribute("name");
                data.FileName = (string)add.Attribute("fileName");
                settings.TraceListeners.Add(data);
            }
            return settings;
        }
    }
}

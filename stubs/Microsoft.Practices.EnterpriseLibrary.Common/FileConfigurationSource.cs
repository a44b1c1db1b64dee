// Stand-in for Enterprise Library's file configuration source: reads the sections of an XML
// configuration file; each section is parsed once and the same object is handed out afterwards.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public interface IConfigurationSource
    {
        object GetSection(string sectionName, Func<XElement, object> parse);
    }

    public class FileConfigurationSource : IConfigurationSource
    {
        private readonly string _path;
        private readonly Dictionary<string, object> _sections = new Dictionary<string, object>();

        public FileConfigurationSource(string configurationFilepath)
        {
            // A relative path is taken from the application's folder.
            _path = Path.IsPathRooted(configurationFilepath)
                ? configurationFilepath
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configurationFilepath);
            if (!File.Exists(_path))
                throw new FileNotFoundException("The configuration file " + _path + " could not be found.", _path);
        }

        public object GetSection(string sectionName, Func<XElement, object> parse)
        {
            lock (_sections)
            {
                object section;
                if (!_sections.TryGetValue(sectionName, out section))
                {
                    XElement element = XDocument.Load(_path).Root.Element(sectionName);
                    section = element == null ? null : parse(element);
                    _sections[sectionName] = section;
                }
                return section;
            }
        }
    }
}

/*
 * Exposes Open XML metadata through IFilePropertyProvider: each call checks that the file exists,
 * runs an OpenXmlFile with the stored timeout and returns its properties, disposing the file so
 * the package is closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Talnelio.Common.MetadataProvider.OpenXmlPropertyProvider;

namespace Talnelio.Common.MetadataProvider.OpenXmlPropertyProvider
{
    internal class TzOpenXMLFileException : System.ApplicationException
    {
        public TzOpenXMLFileException( string msg ) : base(msg) {}
        public TzOpenXMLFileException( string msg, Exception innerException) : base(msg, innerException) {}
    }
}

namespace Talnelio.Common.MetadataProvider.OpenXmlPropertyProvider
{
    public class OpenXmlPropertyProvider : IFilePropertyProvider
    {
        /// <summary>
        /// Stays 0 until SetTimeout is called, and is passed unchanged to each OpenXmlFile.
        /// </summary>
        private int _timeout;

        public IDictionary<Property, object> GetProperties(string fileUrl)
        {
            IDictionary<Property, object> Props;
            
            if (!File.Exists(fileUrl))
                throw new FilePropertyProviderException(string.Format("File '{0}' does not exist.", fileUrl));

            using (OpenXmlFile file = new OpenXmlFile(fileUrl))
            {
                file.Timeout = _timeout;
                file.Process();
                
                // The dictionary is read before the using block disposes the file and closes the
                // package.
                Props = file.Properties;
            }

            return Props;
        }

        public void SetOptions(XmlNode options)
        {
            // no options to set
        }

        public void SetTimeout(int value)
        {
            _timeout = value;
        }
    }
}

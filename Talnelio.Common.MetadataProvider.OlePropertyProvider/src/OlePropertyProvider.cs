/*
 * Reads the OLE document properties of an existing file through OleFile and returns them as a new
 * dictionary, using the timeout last passed to SetTimeout, which is zero if it was never set.
 */
namespace Talnelio.Common.MetadataProvider.OlePropertyProvider
{
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// OLE property provider that relies on DSO library.
    /// </summary>
    public class OlePropertyProvider : IFilePropertyProvider
    {
        private int _timeout;

        public IDictionary<Property, object> GetProperties(string fileUrl)
        {
            if (File.Exists(fileUrl))
            {
                using (OleFile ole = new OleFile(fileUrl))
                {
                    ole.Timeout = _timeout;
                    ole.Open();
                    ole.Process();
                    // The copy is taken before the using block disposes the OleFile, whose Close
                    // clears its own property dictionary.
                    return new Dictionary<Property, object>(ole.Properties);
                }
            }
            else
            {
                throw new FilePropertyProviderException(string.Format("File '{0}' does not exist.", fileUrl));
            }
        }

        public void SetOptions(XmlNode options)
        {
            
        }

        public void SetTimeout(int value)
        {
            _timeout = value;
        }
    }
}

/*
 * Holds a service UID and a license history and converts the whole object to and from XML bytes
 * with XmlSerializer. GetBytes and FromBytes form a pair: bytes written by one are read back by
 * the other.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;

namespace Talnelio.Common.SPS2007LicenseService
{
    public class ServiceDetails
    {
        public string serviceUid;
        public List<string> LicenseHistory;

        public byte[] GetBytes()
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ServiceDetails));
            MemoryStream stream = new MemoryStream();
            xmlSerializer.Serialize(stream, this);           
            return stream.ToArray();
        }

        public static ServiceDetails FromBytes(byte[] buffer)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ServiceDetails));
            MemoryStream stream = new MemoryStream(buffer);
            // Deserialize throws InvalidOperationException when the buffer is not valid XML for
            // ServiceDetails.
            return (ServiceDetails)xmlSerializer.Deserialize(stream);
        }
    }
}

/*
 * Loads a list of SecurityEntity records from an XML file whose root is "Entities" and whose
 * children are "Entity" elements.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Talnelio.O365ActiveDirectory.ServiceAndDataContract
{
    [XmlRoot(ElementName = "Entities")]
    public class Entities
    {
        [XmlElement(ElementName = "Entity")]
        public SecurityEntity[] Entity { get; set; }
        
        public static Entities FromFile(string path)
        {
            var serializer = new XmlSerializer(typeof(Entities), new XmlRootAttribute("Entities"));
            // With DtdProcessing.Prohibit, any file that has a DOCTYPE makes reading throw an
            // XmlException. A null XmlResolver means no external resource is fetched.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            // Both readers are disposed when the method returns or throws. A missing file throws
            // from the StreamReader constructor.
            using (var readr = new StreamReader(path))
            using (var xmlReader = XmlReader.Create(readr, settings))
            {
                return (Entities)serializer.Deserialize(xmlReader);
            }
        }

    }
}

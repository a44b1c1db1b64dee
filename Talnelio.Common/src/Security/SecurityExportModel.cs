/*
 * Serializes a list of identity/role pairs to compact XML under an Acls root element. ToString
 * builds the XML in memory with no declaration, indentation or namespace prefixes. Each Acl item
 * contributes its public read-write Identity and Role properties, which the XmlSerializer picks
 * up.
 */
namespace Talnelio.Common.Security
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Serialization;
    using System.IO;

    [Serializable]
    [XmlRoot(ElementName = "Acls")]
    public class SecurityExportModel : List<Acl>
    {
        public override string ToString()
        {
            XmlWriterSettings settings = new XmlWriterSettings { Indent = false, OmitXmlDeclaration = true , NewLineHandling = NewLineHandling.None  };
            // An empty qualified name suppresses the default xsi and xsd namespace declarations on
            // the root element.
            var namespaces = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            using(var writer = new StringWriter())
            using (var xmlWriter = XmlWriter.Create(writer, settings))
            {
                // GetType() makes a subclass serialize as its own type, not as
                // SecurityExportModel.
                var serializer = new XmlSerializer(GetType());
                serializer.Serialize(xmlWriter, this,namespaces);
                return writer.ToString();
            }
        }    
    }
    public class Acl
    {
        private string _identity;
        private string _role;

        public string Identity
        {
            get
            {
                return _identity;
            }
            set
            {
                _identity = value;
            }
        }

        public string Role
        {
            get
            {
                return _role;
            }
            set
            {
                _role = value;
            }
        }
    }
}

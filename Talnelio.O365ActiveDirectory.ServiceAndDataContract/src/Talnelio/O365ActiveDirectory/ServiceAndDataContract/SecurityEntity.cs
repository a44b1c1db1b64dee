/*
 * One user or group, mapped both to XML attributes (Entities.FromFile reads these) and to a data
 * contract. For XML, IsGroup travels as a string; for data contracts, it travels as the bool
 * itself.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace Talnelio.O365ActiveDirectory.ServiceAndDataContract
{
    [XmlRoot(ElementName = "Entity")]
    [DataContract]
    public class SecurityEntity
    {
        [XmlAttribute(AttributeName = "Id")]
        [DataMember]
        public string Id { get; set; }
        [XmlAttribute(AttributeName = "DisplayName")]
        [DataMember]
        public string DisplayName { get; set; }
        [XmlAttribute(AttributeName = "Name")]
        [DataMember]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "Sid")]
        [DataMember]
        public string Sid { get; set; }
        [XmlAttribute(AttributeName = "Email")]
        [DataMember]
        public string Email { get; set; }
        [XmlAttribute(AttributeName = "Description")]
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Boolean.Parse accepts "true" or "false" in any case and throws FormatException on values
        /// such as "1" or "yes". Writing gives "True" or "False". If the attribute is absent, the
        /// setter never runs and IsGroup stays false.
        /// </summary>
        [XmlAttribute(AttributeName = "IsGroup")]
        public string IsGroupAttribute { get { return IsGroup.ToString(); } set { IsGroup = Boolean.Parse(value); } }

        [XmlIgnore]
        [DataMember]
        public bool IsGroup { get; set; }

    }
}

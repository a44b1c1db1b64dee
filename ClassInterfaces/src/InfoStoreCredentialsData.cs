/*
 * Holds the connection settings for one content store's server as separate string and enum values
 * with plain get and set accessors. Every field starts at string.Empty or FarmType.Unknown, so a
 * new instance returns no nulls unless a caller assigns one. Each property is marked for both
 * XmlSerializer and the data contract serializer, so the same values appear in saved XML and in
 * service messages. No property checks its value or depends on another.
 */
#region Namespaces

using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using DPMT.Common.Utilities;

#endregion

namespace ClassInterfaces
{
    /// <summary>
    /// Connection settings for a store's server, written as attributes of its Credentials element.
    /// </summary>
    [DataContract,
     Serializable]
    public class InfoStoreCredentialsData
    {
        /// <summary>
        /// Serialized as plain XML and data contract text exactly as stored.
        /// </summary>
        private string _password = string.Empty;
        private string _userName = string.Empty;
        private string _serverAddress = string.Empty;
        /// <summary>
        /// Unknown stays the default until a value is set. XmlSerializer writes the enum member
        /// name as the attribute text and, when reading, rejects text that names no FarmType
        /// member.
        /// </summary>
        private FarmType _farmType = FarmType.Unknown;
        private string _administrationSite = string.Empty;
        /// <summary>
        /// Kept as a string, so no numeric range is checked here.
        /// </summary>
        private string _port = string.Empty;
        private string _sqlServerInstance = string.Empty;
        /// <summary>
        /// Stored apart from ServerAddress; nothing here keeps the two consistent.
        /// </summary>
        private string _serverFQN = string.Empty;

        [XmlAttribute("Password")]
        [DataMember]
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        [XmlAttribute("UserName")]
        [DataMember]
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }
        [XmlAttribute("ServerAddress")]
        [DataMember]
        public string ServerAddress
        {
            get { return _serverAddress; }
            set { _serverAddress = value; }
        }
        [XmlAttribute("FarmType")]
        [DataMember]
        public FarmType FarmType
        {
            get { return _farmType; }
            set { _farmType = value; }
        }
        [XmlAttribute("AdministrationSite")]
        [DataMember]
        public string AdministrationSite
        {
            get { return _administrationSite; }
            set { _administrationSite = value; }
        }
        [XmlAttribute("Port")]
        [DataMember]
        public string Port
        {
            get { return _port; }
            set { _port = value; }
        }
        [XmlAttribute("SqlServerInstance")]
        [DataMember]
        public string SqlServerInstance
        {
            get { return _sqlServerInstance; }
            set { _sqlServerInstance = value; }
        }
        /// <summary>
        /// As with every property here, the XML attribute name is the same as the property name.
        /// </summary>
        [XmlAttribute("ServerFQN")]
        [DataMember]
        public string ServerFQN
        {
            get { return _serverFQN; }
            set { _serverFQN = value; }
        }
    }
}

/*
 * Serializable record of one info store: its type, location, name, list of roots, credentials
 * object and command counters. Every property is a plain get/set with no validation or change
 * notification, so the class only carries data through data contract, binary and XML
 * serialization. Type starts as Unknown and Location as Target. The root list and the credentials
 * start non-null, but their setters accept any reference, including null.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using DPMT.Common.Utilities;

#endregion

namespace ClassInterfaces
{
    [DataContract,
     Serializable]
    public class InfoStoreDataData
    {
        /// <summary>
        /// Type is the only field InfoStoreDataDataCollection.Contains compares, so two stores with
        /// equal Type count as the same entry there.
        /// </summary>
        private InfoStoreType _type = InfoStoreType.Unknown;
        private InfoStoreLocation _location = InfoStoreLocation.Target;
        private string _name = string.Empty;
        private List<InfoStoreRootData> _roots = new List<InfoStoreRootData>();
        private InfoStoreCredentialsData _credentials = new InfoStoreCredentialsData();
        /// <summary>
        /// Both counters start at zero, and nothing here keeps FailedCommands within
        /// NumberOfCommands.
        /// </summary>
        private int _numberOfCommands;
        private int _failedCommands;

        [XmlAttribute("Type")]
        [DataMember]
        public InfoStoreType Type
        {
            get { return _type; }
            set { _type = value; }
        }
        [XmlAttribute("Location")]
        [DataMember]
        public InfoStoreLocation Location
        {
            get { return _location; }
            set { _location = value; }
        }
        [XmlAttribute("Name")]
        [DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        [XmlArray("Roots"),
        XmlArrayItem("Root", typeof(InfoStoreRootData))]
        [DataMember]
        public List<InfoStoreRootData> Roots
        {
            get { return _roots; }
            set { _roots = value; }
        }
        /// <summary>
        /// Serialized as a nested Credentials element rather than an attribute, because it is an
        /// object.
        /// </summary>
        [XmlElement("Credentials")]
        [DataMember]
        public InfoStoreCredentialsData Credentials
        {
            get { return _credentials; }
            set { _credentials = value; }
        }
        [XmlAttribute("NumberOfCommands")]
        [DataMember]
        public int NumberOfCommands
        {
            get { return _numberOfCommands; }
            set { _numberOfCommands = value; }
        }
        [XmlAttribute("FailedCommands")]
        [DataMember]
        public int FailedCommands
        {
            get { return _failedCommands; }
            set { _failedCommands = value; }
        }

        /// <summary>
        /// The class declares no interfaces, and this method releases nothing.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

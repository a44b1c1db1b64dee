/*
 * Serializable name and URL pair for an info store root, both starting as empty strings and mapped
 * to XML attributes and data contract members. It has the same shape as IInfoStoreRoot but does
 * not declare that interface.
 */
#region Namespaces

using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using DPMT.Common.Utilities;

#endregion

namespace ClassInterfaces
{
    [DataContract,
     Serializable]
    public class InfoStoreRootData
    {
        private string _name = string.Empty;
        private string _url = string.Empty;

        [XmlAttribute("Url")]
        [DataMember]
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }
        [XmlAttribute("Name")]
        [DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}

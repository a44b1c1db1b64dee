/*
 * Serializable pair of a name and a PrefixType, both written as XML attributes rather than
 * elements by XmlSerializer.
 */
using System;
using System.Xml.Serialization;

namespace Talnelio.Common.SPS2003Handler
{
    [Serializable]
    public class Prefix
    {
        [XmlAttribute]
        public string Name
        {
            get;
            set;
        }

        [XmlAttribute]
        public PrefixType PrefixType
        {
            get;
            set;
        }
    }
}

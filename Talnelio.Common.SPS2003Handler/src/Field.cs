using System;
using System.Xml;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// A Field element of a schema or element manifest; attributes are read by name, any case.
    /// </summary>
    [Serializable]
    public class Field
    {
        public Field(XmlNode fieldNode)
        {
            Node = fieldNode;
        }

        public XmlNode Node { get; private set; }

        public string GetAttributeValue(string name)
        {
            if (Node == null || Node.Attributes == null) return null;
            foreach (XmlAttribute attribute in Node.Attributes)
            {
                if (string.Equals(attribute.Name, name, StringComparison.OrdinalIgnoreCase))
                    return attribute.Value;
            }
            return null;
        }
    }
}

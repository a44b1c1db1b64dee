using System;
using System.Xml;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// A ContentType element of a feature's element manifest.
    /// </summary>
    [Serializable]
    public class ContentType
    {
        public ContentType(XmlNode contentTypeNode)
        {
            Node = contentTypeNode;
        }

        public XmlNode Node { get; private set; }
    }
}

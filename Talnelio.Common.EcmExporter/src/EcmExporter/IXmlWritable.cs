using System.Xml;

namespace Talnelio.Common.EcmExporter
{
    /// <summary>
    /// implemented by exported fields that can persists their state by Xml.
    /// </summary>
    internal interface IXmlWritable
    {
        /// <summary>
        /// Caller owns the writer and its position; implementations only add their own elements.
        /// </summary>
        void WriteXml(XmlTextWriter writer);
    }
}

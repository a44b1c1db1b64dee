/*
 * Holds one source-to-target value mapping and writes a list of them as a ValueMapping root
 * holding Pair elements with Source and Target attributes. ValueMapping.ReadFromFile deserializes
 * that same layout.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Talnelio.Common.EcmExporter.Mapping
{
    public class ValuePair
    {
        public ValuePair(string source, string target, string targetItem)
        {
            SourceValue = source;
            TargetValue = target;
            Target = targetItem;
        }

        public string SourceValue { get; set; }
        public string TargetValue { get; set; }
        /// <summary>
        /// The target item string is kept in memory only; Save doesn't write it.
        /// </summary>
        public string Target { get; set; }

        public override string ToString()
        {
            return SourceValue + " -> " + TargetValue;
        }

        public static void Save(string fileName, List<ValuePair> mapping)
        {
            var settings = new XmlWriterSettings();

            settings.Indent = true;
            settings.OmitXmlDeclaration = true;
            settings.Encoding = System.Text.Encoding.UTF8;
            settings.CloseOutput = true;

            // Builds the XML in a StringWriter first, the same way PropertyPair.Save does; the
            // file is created before any XML is written.
            using (TextWriter tw = File.CreateText(fileName))
            using (StringWriter sw = new StringWriter())
            using (XmlWriter writer = XmlWriter.Create(sw, settings))
            {
                writer.WriteStartElement("ValueMapping");

                foreach (var val in mapping)
                {
                    writer.WriteStartElement("Pair");

                    writer.WriteAttributeString("Source", val.SourceValue);
                    writer.WriteAttributeString("Target", val.TargetValue);

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();

                // Flushing before sw.ToString() is needed so the closing ValueMapping tag is in
                // the copied text.
                writer.Flush();
                tw.Write(sw.ToString());
                tw.Flush();
                tw.Close();
            }
        }
    }
}

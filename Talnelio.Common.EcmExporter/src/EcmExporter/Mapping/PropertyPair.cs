/*
 * Pairs a source Property with a target SpProperty on an SpItem, converts source property types to
 * SpPropertyType values, and writes a list of pairs to an XML file. Save builds the whole XML
 * document in memory in a StringWriter and copies it to the file only at the end. The file is
 * created empty before any XML is produced.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;

namespace Talnelio.Common.EcmExporter.Mapping
{
    /// <summary>
    /// Carries one mapping entry: SourceProperty supplies the name, Id and type of the source
    /// property. TargetProperty supplies the display name, internal name and type of the target
    /// property.
    /// </summary>
    public class PropertyPair
    {
        private Property _source = null;
        private SpProperty _target = null;
        private bool _isNew = false;
        private SpItem _targetItem = null;

        public PropertyPair(Property source, SpProperty target, SpItem targetItem, bool isNew = false)
        {
            SourceProperty = source;
            TargetProperty = target;
            IsNew = isNew;
            Target = targetItem;
        }

        public Property SourceProperty
        {
            get => _source;
            set => _source = value;
        }

        public SpProperty TargetProperty
        {
            get => _target;
            set => _target = value;
        }

        public bool IsNew
        {
            get => _isNew;
            set => _isNew = value;
        }

        public SpItem Target
        {
            get => _targetItem;
            set => _targetItem = value;
        }

        /// <summary>
        /// Reads SourceProperty and TargetProperty without a check, so both must be set, or this
        /// throws.
        /// </summary>
        public override string ToString()
        {
            return SourceProperty.Title + " -> " + TargetProperty.DisplayName;
        }

        /// <summary>
        /// Several source types collapse onto one target type: DateOnly becomes DateTime, UserMulti
        /// becomes User, RecurrenceData becomes Recurrence, and ShortText and LongText both become
        /// Text. RichText maps to Note. Any type not listed here falls back to Text.
        /// </summary>
        public static SpPropertyType GetSpPropertyType(PropertyType type)
        {
            switch (type)
            {
                case PropertyType.Boolean:
                    return SpPropertyType.Boolean;
                case PropertyType.Integer:
                    return SpPropertyType.Integer;
                case PropertyType.FloatingPoint:
                    return SpPropertyType.Number;
                case PropertyType.DateTime:
                    return SpPropertyType.DateTime;
                case PropertyType.DateOnly:
                    return SpPropertyType.DateTime;
                case PropertyType.ShortText:
                case PropertyType.LongText:
                    return SpPropertyType.Text;
                case PropertyType.Choice:
                    return SpPropertyType.Choice;
                case PropertyType.MultipleChoice:
                    return SpPropertyType.MultiChoice;
                case PropertyType.User:
                    return SpPropertyType.User;
                case PropertyType.UserMulti:
                    return SpPropertyType.User;
                case PropertyType.Computed:
                    return SpPropertyType.Computed;
                case PropertyType.Recurrence:
                    return SpPropertyType.Recurrence;
                case PropertyType.RecurrenceData:
                    return SpPropertyType.Recurrence;
                case PropertyType.RichText:
                    return SpPropertyType.Note;
                case PropertyType.HyperLink:
                    return SpPropertyType.Url;
                default:
                    return SpPropertyType.Text;
            }
        }

        /// <summary>
        /// Writes a Mapping root whose BaseUrl is target.Url, with one Pair per entry holding a
        /// Source and a Target child, each with Name, Id and Type attributes.
        /// </summary>
        public static void Save(string fileName, SpItem target, List<PropertyPair> mapping)
        {
            var settings = new XmlWriterSettings();

            settings.Indent = true;
            settings.OmitXmlDeclaration = true;
            // The XmlWriter writes into a StringWriter, so this encoding never reaches the file;
            // File.CreateText writes UTF-8 on its own.
            settings.Encoding = System.Text.Encoding.UTF8;
            settings.CloseOutput = true;

            // Opening the file first means it is created or emptied even if writing the XML later
            // throws.
            using (TextWriter tw = File.CreateText(fileName))
            using (StringWriter sw = new StringWriter())
            using (XmlWriter writer = XmlWriter.Create(sw, settings))
            {
                writer.WriteStartElement("Mapping");

                writer.WriteAttributeString("Password", "");
                writer.WriteAttributeString("BaseUrl", target.Url);

                foreach (var prop in mapping)
                {
                    writer.WriteStartElement("Pair");

                    // Source
                    writer.WriteStartElement("Source");
                    writer.WriteAttributeString("Name", prop.SourceProperty.Title);
                    writer.WriteAttributeString("Id", prop.SourceProperty.Id);
                    // RichText is written as "Note", the same name GetSpPropertyType gives its
                    // target type. Every other source type is written as its enum name.
                    if (prop.SourceProperty.PropertyType != PropertyType.RichText)
                    {
                        writer.WriteAttributeString("Type", prop.SourceProperty.PropertyType.ToString());
                    }
                    else
                    {
                        writer.WriteAttributeString("Type", "Note");
                    }
                    writer.WriteEndElement();

                    // Target
                    writer.WriteStartElement("Target");
                    writer.WriteAttributeString("Name", prop.TargetProperty.DisplayName);
                    // The target's Name attribute holds its DisplayName, while Id holds its
                    // internal Name.
                    writer.WriteAttributeString("Id", prop.TargetProperty.Name);
                    writer.WriteAttributeString("Type", prop.TargetProperty.PropertyType.ToString());
                    writer.WriteEndElement();

                    writer.WriteEndElement(); // Pair
                }

                writer.WriteEndElement(); // Mapping
                // The XmlWriter buffers output, so it must be flushed before sw.ToString() reads
                // the text, or the tail of the document can be missing.
                writer.Flush();

                tw.Write(sw.ToString());
                tw.Flush();
                // The TextWriter is closed here, before the using blocks dispose the writers;
                // disposing an already closed writer does nothing more.
                tw.Close();
            }
        }
    }
}

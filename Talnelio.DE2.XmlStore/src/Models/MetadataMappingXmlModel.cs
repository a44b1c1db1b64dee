/*
 * Stores file mappings in an XML file and reads them back with XmlSerializer. The root holds File
 * entries. Each entry has a Location attribute, a Columns list of names, Rows of string values and
 * DefaultValues stored as Key/Value attribute pairs. Save writes the whole instance and Load
 * rebuilds it.
 */
using System.IO;
using System.Xml.Serialization;

namespace Talnelio.DE2.XmlStore.Models
{
    public class MetadataMappingXmlModel
    {
        /// <summary>
        /// IsNullable makes a null array entry be written as a nil File element, so it is not
        /// skipped.
        /// </summary>
        [XmlArrayItem(Type = typeof(FileModel), ElementName = "File", IsNullable = true)]
        [XmlArray]
        public FileModel[] Files { get; set; }

        /// <summary>
        /// StreamWriter creates the file or overwrites an existing one.
        /// </summary>
        public void Save(string filename)
        {
            using (StreamWriter sw = new StreamWriter(filename))
            {
                XmlSerializer ser = new XmlSerializer(typeof(MetadataMappingXmlModel));
                ser.Serialize(sw, this); sw.Close();
            }
        }
        /// <summary>
        /// Throws if the file is missing or its XML does not match this model's shape.
        /// </summary>
        public static MetadataMappingXmlModel Load(string filename)
        {
            using (StreamReader sw = new StreamReader(filename))
            {
                XmlSerializer ser = new XmlSerializer(typeof(MetadataMappingXmlModel));
                MetadataMappingXmlModel model = ser.Deserialize(sw) as MetadataMappingXmlModel; sw.Close();
                return model;
            }
        }
    }
    public class FileModel
    {
        [XmlAttribute]
        public string Location { get; set; }

        [XmlArrayItem(ElementName = "Column"),XmlArray(ElementName = "Columns")]
        public string[] Columns { get; set; }

        [XmlArrayItem(Type = typeof(Row), ElementName = "Row", IsNullable = true)]
        [XmlArray]
        public Row[] Rows { get; set; }

        [XmlArrayItem(Type = typeof(KeyPair), ElementName = "DefaultValue", IsNullable = true)]
        [XmlArray]
        public KeyPair[] DefaultValues { get; set; }
    }
    public class Row
    {
        [XmlArray,XmlArrayItem(ElementName = "Value")]
        public string[] Values { get; set; }
    }
    public class KeyPair
    {
        [XmlAttribute]
        public string Key { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }
}

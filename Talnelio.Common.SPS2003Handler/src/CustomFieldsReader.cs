using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// Custom field types read from the server's field-type definitions: field type name to the
    /// type it is built on. Cleared when a contents manager resets its caches.
    /// </summary>
    public static class CustomFieldsReader
    {
        public static readonly Dictionary<string, string> FieldNameToParentType = new Dictionary<string, string>();

        /// <summary>
        /// Reads the field type definitions (TEMPLATE\XML\fldtypes*.xml under the manager's Web Server
        /// Extensions location): each FieldType's TypeName to its ParentType, for the types that name one.
        /// </summary>
        public static void Init(SPSContentsManagerBase contentsManager)
        {
            string xmlDir = Path.Combine(Path.Combine(contentsManager.NetworkConfiguration.WebServerExtensionLocation, "TEMPLATE"), "XML");
            if (!Directory.Exists(xmlDir))
                return;
            foreach (string file in Directory.GetFiles(xmlDir, "fldtypes*.xml"))
            {
                var doc = new XmlDocument();
                doc.Load(file);
                foreach (XmlNode fieldType in doc.SelectNodes("//FieldType"))
                {
                    XmlNode typeName = fieldType.SelectSingleNode("Field[@Name='TypeName']");
                    XmlNode parentType = fieldType.SelectSingleNode("Field[@Name='ParentType']");
                    if (typeName != null && parentType != null && parentType.InnerText.Length > 0)
                        FieldNameToParentType[typeName.InnerText] = parentType.InnerText;
                }
            }
        }
    }
}

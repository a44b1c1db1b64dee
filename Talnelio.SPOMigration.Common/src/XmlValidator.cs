using System;//-V524
using System.IO;
using System.Xml;//-V524
using System.Xml.Schema;//-V1010

namespace Talnelio.SPOMigration.Common
{
    /// <summary>
    /// This class provides ability to perform the XML validation
    /// </summary>
    public class XmlValidator
    {
        /// <summary>
        /// Parses XML Schema from the string and creates <see cref="XmlSchema"/> object
        /// </summary>
        /// <param name="schema">The source of the schema.</param>
        public XmlValidator(string schema)
        {
            // The StringReader is owned and disposed here; only the schema text is kept, as the
            // parsed XmlSchema.
            using (StringReader sr = new StringReader(schema))
            {
                // XmlSchema.Read reports schema problems through OnSchemaValidation rather than
                // throwing for them, so IsSchemaValid is how callers learn that the schema text
                // was malformed.
                schemaDefinition = XmlSchema.Read(sr, OnSchemaValidation);
                sr.Close();
            }
            var schemaSet = new XmlSchemaSet();//-V1010
            schemaSet.ValidationEventHandler += OnSchemaValidation;
            schemaSet.Add(schemaDefinition);
        }
        /// <summary>
        /// Parses XML Schema from the stream and creates <see cref="XmlSchema"/> object
        /// </summary>
        /// <param name="stream">The source of the schema.</param>
        public XmlValidator(Stream stream)
        {
            // The stream is read but never closed here, so the caller keeps ownership of it.
            schemaDefinition = XmlSchema.Read(stream, OnSchemaValidation);
            var schemaSet = new XmlSchemaSet();//-V1010
            schemaSet.ValidationEventHandler += OnSchemaValidation;
            schemaSet.Add(schemaDefinition);
        }
        /// <summary>
        /// Performs the validation of the XML content in the string.
        /// </summary>
        /// <param name="xml">The XML in string format.</param>
        /// <returns><b>true</b> if the XML validation was successful; otherwise <b>false</b>.</returns>
        public bool ValidateXml(string xml)
        {
            return ValidateXml(XmlReader.Create(new StringReader(xml)));
        }

        /// <summary>
        /// Performs the validation of the XML content in the stream.
        /// </summary>
        /// <param name="stream">The stream with the XML content.</param>
        /// <returns><b>true</b> if the XML validation was successful; otherwise <b>false</b>.</returns>
        public bool ValidateXml(Stream stream)
        {
            // XmlResolver is set to null so that external resources referenced by the document are
            // not fetched while it is read.
            return ValidateXml(new XmlTextReader(stream) { XmlResolver = null });
        }
        /// <summary>
        /// Performs the validation of the XML content read by the reader.
        /// </summary>
        /// <param name="xmlReader">The xml reader.</param>
        /// <returns><b>true</b> if the XML validation was successful; otherwise <b>false</b>.</returns>
        public bool ValidateXml(XmlReader xmlReader)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            // Reset on every call so one instance can validate several documents; IsValid reflects
            // only the most recent call.
            isXmlValid = true;
            settings.ValidationType = ValidationType.Schema;
            settings.Schemas.Add(schemaDefinition);
            settings.ValidationEventHandler += OnXmlValidation;
            // Wrapping the given reader makes validation happen as the content is read; the empty
            // loop below only drives the reads to the end.
            using (XmlReader vr = XmlReader.Create(xmlReader, settings))
            {
                try
                {
                    while (vr.Read())
                    {
                    }
                }
                catch
                {
                    // Malformed XML throws rather than raising a validation event, so it is
                    // reported as invalid instead of reaching the caller.
                    isXmlValid = false;//-V3008
                }
                settings.ValidationEventHandler -= OnXmlValidation;
                vr.Close();
            }
            // Any validation error or warning reported during reading has already cleared the flag
            // through OnXmlValidation.
            return isXmlValid;
        }
        private void OnSchemaValidation(object sender, ValidationEventArgs e)//-V2009
        {
            isSchemaValid = false;//-V3008
        }
        private void OnXmlValidation(object sender, ValidationEventArgs e)//-V2009
        {
            isXmlValid = false;//-V3008
        }
        /// <summary>
        /// Gets the information about if the XmlSchema syntax is valid or invalid.
        /// </summary>
        /// <value>
        /// If <b>true</b> indicates that the XmlSchema syntax is valid,
        /// <b>false</b> in other case.
        /// </value>
        public bool IsSchemaValid { get { return isSchemaValid; } }
        /// <summary>
        /// Gets a value indicating whether validated XML is valid for specified XmlSchema.
        /// </summary>
        /// <value>
        /// If <b>true</b> indicates valid XML, <b>false</b> in all other cases.
        /// </value>
        public bool IsValid { get { return isXmlValid; } }
        private bool isSchemaValid = true;
        private bool isXmlValid = true;
        private readonly XmlSchema schemaDefinition;
    }
}

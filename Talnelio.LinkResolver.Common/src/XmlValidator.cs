/*
 * Checks XML against one XSD schema given as a string or a stream when the validator is created.
 * Problems found while reading the schema clear IsSchemaValid. Each ValidateXml call resets
 * IsValid and reads the whole input through a validating reader. Any validation event or exception
 * makes that call return false. The result also stays readable through IsValid until the next call
 * on the same instance.
 */
using System.Xml.Schema;
using System.IO;
using System.Xml;

namespace Talnelio.LinkResolver.Common
{
    public class XmlValidator
    {
        private readonly XmlSchema _schema;
        /// <summary>
        /// Starts true and is only ever cleared by SchemaValidationCallBack; nothing sets it back.
        /// </summary>
        private bool _isSchemaValid = true;
        private bool _isValid = true;

        public XmlValidator(string schema)
        {
            //creates schema from string representations
            using (StringReader schstr = new StringReader(schema))
            {
                // The callback receives schema read errors, so a faulty schema clears
                // IsSchemaValid here instead of throwing.
                this._schema = XmlSchema.Read(schstr, new ValidationEventHandler(this.SchemaValidationCallBack));
                schstr.Close();
            }

            XmlSchemaSet xmlschset = new XmlSchemaSet();
            xmlschset.ValidationEventHandler += new ValidationEventHandler(this.SchemaValidationCallBack);
            xmlschset.Add(this._schema);
        }

        public XmlValidator(Stream stream)
        {
            this._schema = XmlSchema.Read(stream, new ValidationEventHandler(this.SchemaValidationCallBack));
            XmlSchemaSet xmlschset = new XmlSchemaSet();
            xmlschset.ValidationEventHandler += new ValidationEventHandler(this.SchemaValidationCallBack);
            xmlschset.Add(this._schema);
        }

        public bool ValidateXml(string xml)
        {
            return this.ValidateXml(XmlReader.Create(new StringReader(xml)));
        }

        public bool ValidateXml(Stream stream)
        {
            // A null XmlResolver keeps the reader from fetching external resources that the
            // document refers to.
            return this.ValidateXml(new XmlTextReader(stream) { XmlResolver = null });
        }

        public bool ValidateXml(XmlReader xmlReader)
        {
            // Reset so the outcome reflects only this document.
            this._isValid = true;

            XmlReaderSettings rdSettings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            rdSettings.Schemas.Add(this._schema);
            // With a handler attached, schema violations go to ValidationCallBack instead of being
            // thrown, so reading carries on to the end.
            rdSettings.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);

            using (XmlReader vldReader = XmlReader.Create(xmlReader, rdSettings))
            {
                try
                {
                    // Reading to the end is what drives validation. The nodes themselves are not
                    // used.
                    while (vldReader.Read())
                        continue;
                }
                catch
                {
                    // Malformed XML raises an exception instead of a validation event, and it is
                    // reported as invalid too.
                    this._isValid = false;
                }


                rdSettings.ValidationEventHandler -= new ValidationEventHandler(ValidationCallBack);
                vldReader.Close();
            }

            return this._isValid;
        }

        private void SchemaValidationCallBack(object sender, ValidationEventArgs args)
        {
            this._isSchemaValid = false;
        }

        private void ValidationCallBack(object sender, ValidationEventArgs args)
        {
            this._isValid = false;
        }

        public bool IsSchemaValid
        {
            get { return this._isSchemaValid; }
        }

        public bool IsValid
        {
            get { return this._isValid; }
        }
    }
}

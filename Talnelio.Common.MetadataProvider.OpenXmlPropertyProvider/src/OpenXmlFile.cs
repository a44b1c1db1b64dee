/*
 * Reads metadata from Word, Excel and PowerPoint Open XML packages into the inherited property
 * list. RunProcess opens the package through GetProperties. It then loads each core, extended or
 * custom property part that exists as an XmlDocument and hands it to a Process method. These
 * methods look values up by XPath, or walk the custom property elements, and pass the text to
 * AddToPropList, which converts it to the declared type before storing it. The package stays open
 * in _document until Dispose closes it, because the parts are read after GetProperties returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;

namespace Talnelio.Common.MetadataProvider.OpenXmlPropertyProvider
{
    internal class OpenXmlFile : BaseFile, IDisposable
    {
        /// <summary>
        /// Pairs a Property with the XPath expression, kept in Key, that locates its value in a
        /// property part; the prefixes used in Key must be ones registered on the namespace manager
        /// RunProcess builds for that part.
        /// </summary>
        private class OpenXMLProperty : Property
        {
            private string _key;

            public OpenXMLProperty(string key, string name, string displayName, PropertyType type)
                : base(name, displayName, type, "OpenXML")
            {
                Key = key;
            }

            public string Key
            {
                get { return _key; }
                set { _key = value; }
            }
        }
        #region Protected
        protected override Exception GetTimeoutException()
        {
            return new TzOpenXMLFileException(
                string.Format("OpenXML was aborted on file '{0}'. Timeout expired.", _fileName));
        }
        /// <summary>
        /// Reads the three parts in a fixed order; the first failure is stored in _exception and
        /// the method returns, so a broken core part leaves the extended and custom properties
        /// unread, while values already added stay in the list.
        /// </summary>
        protected override void RunProcess()
        {
            CoreFilePropertiesPart coreProperties;
            ExtendedFilePropertiesPart extendedProperties;
            CustomFilePropertiesPart customProperties;

            try
            {
                // A part left null here (no extension, empty file, unmatched extension or part
                // absent from the package) is skipped below without error; a missing file makes
                // FileInfo.Length throw, which the catch turns into the reading error.
                GetProperties(out coreProperties, out extendedProperties, out customProperties);
            }
            catch (Exception ex)
            {
                _exception = new TzOpenXMLFileException(@"Error on reading properties", ex);
                return;
            }

            // read core properties
            if (coreProperties != null)
            {
                try
                {
                    // The prefixes registered here are the ones used in the keys of
                    // _summaryProperties; only the namespace URIs must match the file, not its own
                    // prefixes.
                    var nt = new NameTable();
                    var nsManager = new XmlNamespaceManager(nt);
                    nsManager.AddNamespace("cp", "http://schemas.openxmlformats.org/package/2006/metadata/core-properties");
                    nsManager.AddNamespace("dc", "http://purl.org/dc/elements/1.1/");
                    nsManager.AddNamespace("dcterms", "http://purl.org/dc/terms/");

                    XmlDocument xmlDoc = new XmlDocument(nt);
                    xmlDoc.Load(coreProperties.GetStream());

                    ProcessSummaryProperties(xmlDoc, nsManager);
                }
                catch (Exception ex)
                {
                    _exception = new TzOpenXMLFileException(@"Error on reading summary properties", ex);
                    return;
                }
            }

            // read extended properties
            if (extendedProperties != null)
            {
                try
                {
                    var nt = new NameTable();
                    var nsManager = new XmlNamespaceManager(nt);
                    // ns and vt match the prefixes in the keys of _extendedProperties; a key with
                    // an unregistered prefix would make SelectSingleNode throw into the catch
                    // below.
                    nsManager.AddNamespace("ns", "http://schemas.openxmlformats.org/officeDocument/2006/extended-properties");
                    nsManager.AddNamespace("vt", "http://schemas.openxmlformats.org/officeDocument/2006/docPropsVTypes");

                    XmlDocument xmlDoc = new XmlDocument(nt);
                    xmlDoc.Load(extendedProperties.GetStream());

                    ProcessExtendedProperties(xmlDoc, nsManager);
                }
                catch (Exception ex)
                {
                    _exception = new TzOpenXMLFileException(@"Error on reading extended properties", ex);
                    return;
                }
            }

            // read custom properties
            if (customProperties != null)
            {
                try
                {
                    var nt = new NameTable();
                    var nsManager = new XmlNamespaceManager(nt);
                    // nsCustom matches the path in ProcessCustomProperties; this part is read
                    // last, so its catch needs no return.
                    nsManager.AddNamespace("nsCustom", "http://schemas.openxmlformats.org/officeDocument/2006/custom-properties");
                    nsManager.AddNamespace("vt", "http://schemas.openxmlformats.org/officeDocument/2006/docPropsVTypes");

                    XmlDocument xmlDoc = new XmlDocument(nt);
                    xmlDoc.Load(customProperties.GetStream());

                    ProcessCustomProperties(xmlDoc, nsManager);
                }
                catch (Exception ex)
                {
                    _exception = new TzOpenXMLFileException(@"Error on reading custom properties", ex);
                }
            }
        }
        #endregion

        #region Private
        private readonly IList<OpenXMLProperty> _summaryProperties;
        private readonly IList<OpenXMLProperty> _extendedProperties;
        /// <summary>
        /// Kept open after GetProperties returns because RunProcess reads the part streams
        /// afterwards; released only by Dispose.
        /// </summary>
        private OpenXmlPackage _document;

        private void GetProperties(out CoreFilePropertiesPart coreProperties, out ExtendedFilePropertiesPart extendedProperties, out CustomFilePropertiesPart customProperties)
        {
            coreProperties = null;
            extendedProperties = null;
            customProperties = null;

            // An extension-less or zero-length file leaves all three parts null, so processing
            // ends with no properties and no exception.
            if (!Path.HasExtension(_fileName) || new FileInfo(_fileName).Length == 0)
                return;
            
            // Extensions are matched exactly as written, so ".DOCX" or any unlisted extension hits
            // no case and also leaves all parts null; each matched package is opened read-only.
            switch (Path.GetExtension(_fileName))
            {
                case ".docx":
                case ".dotx":
                    var wordDoc = WordprocessingDocument.Open(_fileName, false);
                    _document = wordDoc;

                    coreProperties = wordDoc.CoreFilePropertiesPart;

                    // extended property part (with statistics) needs to be explored if available
                    extendedProperties = wordDoc.ExtendedFilePropertiesPart;

                    // custom properties need to be explored if available
                    customProperties = wordDoc.CustomFilePropertiesPart;
                    break;
                case ".xlsx":
                case ".xltx":
                    var excelDoc = SpreadsheetDocument.Open(_fileName, false);
                    _document = excelDoc;

                    coreProperties = excelDoc.CoreFilePropertiesPart;

                    // extended property part (with statistics) needs to be explored if available
                    extendedProperties = excelDoc.ExtendedFilePropertiesPart;

                    // custom properties need to be explored if available
                    customProperties = excelDoc.CustomFilePropertiesPart;
                    break;
                case ".pptx":
                    var powerpointDoc = PresentationDocument.Open(_fileName, false);
                    _document = powerpointDoc;

                    coreProperties = powerpointDoc.CoreFilePropertiesPart;

                    // extended property part (with statistics) needs to be explored if available
                    extendedProperties = powerpointDoc.ExtendedFilePropertiesPart;

                    // custom properties need to be explored if available
                    customProperties = powerpointDoc.CustomFilePropertiesPart;
                    break;
            }
        }

        private void ProcessSummaryProperties(XmlNode xmlDoc, XmlNamespaceManager nsManager)
        {
            // Keys start with //, so each element is found wherever coreProperties sits; a missing
            // element adds nothing, and the empty InnerText of an empty element is dropped by
            // AddToPropList.
            var props = _summaryProperties;
            foreach (var prop in props)
            {
                //get properties
                var node = xmlDoc.SelectSingleNode(prop.Key, nsManager);
                if (node != null)
                {
                    string val = node.InnerText;
                    AddToPropList(prop, val);
                }
            }
        }

        private void ProcessExtendedProperties(XmlNode xmlDoc, XmlNamespaceManager nsManager)
        {
            // Keys are relative to the document node, so they match only under a root Properties
            // element; statistics a file lacks, such as Pages in a workbook, are skipped.
            foreach (var prop in _extendedProperties)
            {
                //get properties
                var node = xmlDoc.SelectSingleNode(prop.Key, nsManager);
                if (node != null)
                {
                    string val = node.InnerText;
                    AddToPropList(prop, val);
                }
            }
        }

        private void ProcessCustomProperties(XmlNode xmlDoc, XmlNamespaceManager nsManager)
        {
            // Each property element yields one entry whose name joins the name and pid attributes,
            // e.g. name "Client" and pid "2" give "Client (PID: 2)", while the display name is the
            // bare name. A missing name or pid attribute throws, which RunProcess turns into its
            // custom-properties error.
            var nodes = xmlDoc.SelectNodes("nsCustom:Properties/nsCustom:property", nsManager);

            if (nodes != null && nodes.Count > 0)
            {
                foreach (XmlNode aNode in nodes)
                {
                    PropertyType type; string sVal;
                    GetPropertyFromOpenXMLType(aNode, out type, out sVal);

                    AddToPropList(
                        aNode.Attributes["name"].Value + " (PID: " + aNode.Attributes["pid"].Value + ")",
                        aNode.Attributes["name"].Value,
                        type,
                        sVal,
                        "OpenXML");
                }
            }
        }

        private static void GetPropertyFromOpenXMLType(XmlNode aNode, out PropertyType propType, out string sValue)
        {
            // The type comes from the qualified name of the first child exactly as written, so a
            // match depends on the file using the vt prefix; any other prefix or variant type
            // yields String, and a property with no children throws here.
            switch (aNode.ChildNodes[0].Name)
            {
                case "vt:filetime":
                    propType = PropertyType.DateTime;
                    break;
                case "vt:i4":
                    propType = PropertyType.Integer;
                    break;
                case "vt:r8":
                    propType = PropertyType.Decimal;
                    break;
                case "vt:bool":
                    propType = PropertyType.Boolean;
                    break;
                default:
                    propType = PropertyType.String;
                    break;
            }
            // The raw text is returned unparsed; conversion to the chosen type happens in
            // AddToPropList.
            sValue = aNode.InnerText;
        }

        private void AddToPropList(string name, string displayName, PropertyType type, object val, string source)
        {
            // Only null is filtered here; ToString hands the text to the overload below, which
            // does the type conversion.
            if (val != null)
            {
                AddToPropList(new Property(name, displayName, type, source), val.ToString());
            }
        }

        private void AddToPropList(Property property, string val)
        {
            // Empty and null values are never stored, and a value that fails to parse for its type
            // leaves value null and is dropped too, so one bad field does not abort the whole
            // part.
            if (string.IsNullOrEmpty(val))
                return;

            object value = null;

            if (property.Type == PropertyType.Boolean)
            {
                bool boolVal;

                // bool.TryParse accepts only true or false in any letter case, so a value such as
                // 1 is dropped.
                if(bool.TryParse(val, out boolVal))
                    value = boolVal;
            }
            else if (property.Type == PropertyType.DateTime)
            {
                DateTime dtVal;
                // Only the exact form with whole seconds and a trailing Z parses; fractional
                // seconds or an offset fail and the value is dropped. With DateTimeStyles.None the
                // result has unspecified kind, which ToUniversalTime treats as local time.
                if (DateTime.TryParseExact(val, "yyyy-MM-ddTHH:mm:ssZ", null, System.Globalization.DateTimeStyles.None, out dtVal))
                    value = dtVal.ToUniversalTime();
            }
            else if (property.Type == PropertyType.Integer)
            {
                int intVal;

                // Parsed with the current culture; text such as 3.0 or a count beyond the int
                // range fails and is dropped.
                if(int.TryParse(val, out intVal))
                    value = intVal;
            }
            else if (property.Type == PropertyType.Decimal)
            {
                decimal decVal;

                // The invariant culture fixes the decimal point, so a revision of "4" gives 4 and
                // "1.5" gives 1.5 on any machine.
                if (decimal.TryParse(val, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decVal))
                    value = decVal;
            }
            else
            {
                // String, Person and any other type keep the raw text unchanged.
                value = val;
            }

            if (value != null)
                _properties.Add(property, value);
        }
        #endregion
        #region IDisposable Members
        #region Private members
        /// <summary>
        /// Set by the first Dispose call, so that later calls do nothing more.
        /// </summary>
        private bool disposed = false;
        #endregion
        #region Public methods
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        #endregion
        #region Protected methods
        /// <summary>
        /// Only an explicit Dispose closes the package; the finalizer passes false, so it leaves
        /// _document untouched.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            // Return if already disposed.
            if (!disposed)
            {
                // Free the managed objects.
                if (disposing && _document != null)
                {
                    _document.Dispose();
                    _document = null;
                }
            }

            // Flag this object as disposed.
            disposed = true;
        }
        #endregion
        #region Finalizer

        ~OpenXmlFile()
        {
            // Finalizer calls Dispose(false) to free resources.
            Dispose(false);
        }
        #endregion
        #endregion

        /// <summary>
        /// With an empty file name, GetProperties takes the no-extension path, so RunProcess adds
        /// no properties.
        /// </summary>
        public OpenXmlFile()
            : this(string.Empty)
        { }

        /// <summary>
        /// Builds the lookup tables for each instance. Each entry's key is an XPath over the
        /// namespaces registered in RunProcess, and its type decides how AddToPropList converts the
        /// text, e.g. revision as Decimal and created as DateTime.
        /// </summary>
        public OpenXmlFile(string sFileName)
            : base(sFileName)
        {
            //http://msdn.microsoft.com/en-us/library/documentformat.openxml.packaging.corefilepropertiespart_properties.aspx
            _summaryProperties = new List<OpenXMLProperty>()
            {
                //core properties
                new OpenXMLProperty("//cp:coreProperties/dc:title", "title", "Title", PropertyType.String),
                new OpenXMLProperty("//cp:coreProperties/dc:subject", "subject", "Subject", PropertyType.String),
                new OpenXMLProperty("//cp:coreProperties/dc:creator", "creator", "Author", PropertyType.Person),
                new OpenXMLProperty("//cp:coreProperties/cp:keywords", "keywords", "Keywords", PropertyType.String),
                new OpenXMLProperty("//cp:coreProperties/dc:description", "description", "Description", PropertyType.String),
                new OpenXMLProperty("//cp:coreProperties/cp:lastModifiedBy", "lastModifiedBy", "Last Modified By", PropertyType.Person),
                new OpenXMLProperty("//cp:coreProperties/cp:revision", "revision", "Revision", PropertyType.Decimal),
                new OpenXMLProperty("//cp:coreProperties/dcterms:created", "created", "Created", PropertyType.DateTime),
                new OpenXMLProperty("//cp:coreProperties/dcterms:modified", "modified", "Modified", PropertyType.DateTime),
                new OpenXMLProperty("//cp:coreProperties/cp:contentStatus", "contentStatus", "Status", PropertyType.String),
                new OpenXMLProperty("//cp:coreProperties/cp:category", "category", "Category", PropertyType.String),
            };

            //http://msdn.microsoft.com/en-us/library/documentformat.openxml.packaging.extendedfilepropertiespart_properties.aspx
            _extendedProperties = new List<OpenXMLProperty>()
            {
                //word
                new OpenXMLProperty("ns:Properties/ns:Pages", "pages", "Pages", PropertyType.Integer),
                new OpenXMLProperty("ns:Properties/ns:Words", "words", "Words", PropertyType.Integer),
                new OpenXMLProperty("ns:Properties/ns:Characters", "characters", "Characters", PropertyType.Integer),
                new OpenXMLProperty("ns:Properties/ns:Application", "application", "Application", PropertyType.String),
                new OpenXMLProperty("ns:Properties/ns:Lines", "lines", "Lines", PropertyType.Integer),
                new OpenXMLProperty("ns:Properties/ns:Paragraphs", "paragraphs", "Paragraphs", PropertyType.Integer),
                new OpenXMLProperty("ns:Properties/ns:Manager", "manager", "Manager", PropertyType.Person),
                new OpenXMLProperty("ns:Properties/ns:Company", "company", "Company", PropertyType.String),
            };
        }
    }
}

/*
 * Wraps an OLE document-properties object for a single file. Open creates and opens it, read-only
 * when the file can't be written. Close or Dispose releases it without saving, so Save must come
 * before Close for any edit to persist. GetProperties copies the summary fields and typed custom
 * properties into DsofProperty objects, and RemoveCustomProperties deletes custom properties by
 * name. Without a prior Open, Close, Save and IsOleFile do nothing or return false, while reading
 * or removing properties throws.
 */
using System;
using System.Collections;
using Talnelio.Common;

namespace Talnelio.Common.SPS2003Handler
{
    public partial class TzDSOFile : IDisposable
    {
        private bool _disposed;
        private readonly string _fileName;
        /// <summary>
        /// Null while closed; IsOpen and the guards in every member test it.
        /// </summary>
        private DSOFile._OleDocumentProperties _oDoc;

        #region ctor and Dispose

        public TzDSOFile(string fileName)
        {
            _fileName = fileName;
            _oDoc = null;
        }

        ~TzDSOFile()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both the explicit and the finalizer path end in Close, and the flag stops a later call
        /// from closing again.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                Close();
            }
            _disposed = true;
        }

        #endregion

        public void Open()
        {
            _oDoc = new DSOFile.OleDocumentProperties();
            // With this option a file without write access still opens, but IsReadOnly is then
            // true and RemoveCustomProperties will refuse it.
            _oDoc.Open(_fileName, false, DSOFile.dsoFileOpenOptions.dsoOptionOpenReadOnlyIfNoWriteAccess);
        }

        public void Close()
        {
            if (_oDoc == null)
                return;
            _oDoc.Close(false); //we assume we didn't modify the file, changes are not saved here
            // Clearing the field makes IsOpen false and turns later Close and Save calls into
            // no-ops.
            _oDoc = null;
        }

        public void Save()
        {
            if (_oDoc == null)
                return;
            _oDoc.Save();
        }

        public bool IsOpen
        {
            get { return _oDoc != null; }
        }

        public bool IsOleFile
        {
            get
            {
                if (!IsOpen)
                    return false;
                return _oDoc.IsOleFile;
            }
        }

        /// <summary>
        /// Skips null values, so a summary field that is unset simply doesn't appear in the result.
        /// </summary>
        private static void AddToPropList(IList props, string propName, DsofPropertyType type, object val)
        {
            if (val != null)
            {
                props.Add(new DsofProperty(propName, type, val));
            }
        }

        /// <summary>
        /// retrive clone of properties of the open file, if file supports them
        /// </summary>
        /// <returns></returns>
        public DsofProperty[] GetProperties()
        {
            if (_oDoc == null)
                throw new TalnelioException("Document '{0}' wasn't opened", _fileName);
            if (_oDoc.SummaryProperties == null)
                throw new TalnelioException("Invalid Summary Properties of document '{0}'", _fileName);

            ArrayList r = new ArrayList();
            DSOFile.SummaryProperties sumProps = _oDoc.SummaryProperties;

            // For example, a document with only Title and Author set yields just those two entries
            // before any custom properties.
            AddToPropList(r, "Title", DsofPropertyType.String, sumProps.Title);
            AddToPropList(r, "Author", DsofPropertyType.String, sumProps.Author);
            AddToPropList(r, "Keywords", DsofPropertyType.String, sumProps.Keywords);
            AddToPropList(r, "Subject", DsofPropertyType.String, sumProps.Subject);
            AddToPropList(r, "Company", DsofPropertyType.String, sumProps.Company);
            AddToPropList(r, "Comments", DsofPropertyType.String, sumProps.Comments);
            AddToPropList(r, "Category", DsofPropertyType.String, sumProps.Category);

            //other properties
            if (_oDoc.CustomProperties != null)
                foreach (DSOFile.CustomProperty oCustProp in _oDoc.CustomProperties)
                    if (oCustProp.Type != DSOFile.dsoFilePropertyType.dsoPropertyTypeUnknown)
                        r.Add(new DsofProperty(oCustProp.Name, (DsofPropertyType)oCustProp.Type, oCustProp.Value));

            return (DsofProperty[])r.ToArray(typeof(DsofProperty));
        }

        public void UpdateProperties(DsofProperty[] props)
        {
            // Delegates to the two-argument overload, passing false.
            UpdateProperties(props, false);
        }

        public void RemoveCustomProperties(DsofProperty[] props)
        {
            if (_oDoc == null)
                throw new TalnelioException("Document '{0}' needs to be opened before updating properties.", _fileName);
            if (_oDoc.IsReadOnly)
                throw new TalnelioException("Document '{0}' was opened in ReadOnly mode.", _fileName);
            // Indexes the existing custom properties by name. If two share a name, the later one
            // is kept, so only that one can be removed.
            Hashtable ht = new Hashtable();
            if (_oDoc.CustomProperties != null)
            {
                int propCount = _oDoc.CustomProperties.Count;
                for (int i = 0; i < propCount; i++)
                {
                    DSOFile.CustomProperty tmp = _oDoc.CustomProperties[i];
                    ht[tmp.Name] = tmp;
                }
            }
            // Names with no matching custom property are ignored rather than reported.
            foreach (DsofProperty prop in props)
            {
                DSOFile.CustomProperty custProp = (DSOFile.CustomProperty)ht[prop.Name];
                if (custProp != null)
                    custProp.Remove();
            }
        }
    }

    /// <summary>
    /// describes a custom property -property name, value and type
    /// </summary>
    public class DsofProperty
    {
        private readonly string _name;
        private object _value;
        private readonly DsofPropertyType _type;

        /// <summary>
        /// Yields an empty property with Unknown type and null name and value.
        /// </summary>
        public DsofProperty()
            : this(null, DsofPropertyType.Unknown, null)
        {
        }

        public DsofProperty(string name, DsofPropertyType type, object val)
        {
            _name = name;
            _type = type;
            _value = val;
        }

        /// <summary>
        /// the name of the property
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// type of value - shoud be equal to type of the value argument of the setter below
        /// </summary>
        public DsofPropertyType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// value of the property
        /// </summary>
        public object Value
        {
            get
            {
                // A null String value is reported as a carriage-return string instead of null.
                // This is why a String property built from a null summary field would still read
                // as non-null.
                if (_value == null && _type == DsofPropertyType.String)
                    return "\r";
                return _value;
            }
            set { _value = value; }
        }
    }
}

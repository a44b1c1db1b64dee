/*
 * A list of Property objects with lookups by name, column name and type, XML export, and a
 * managed-metadata check read from the XML field definition in ExtraAttributes. The Type attribute
 * found there is cached, and the cache is cleared whenever ExtraAttributes is set, so the check
 * re-reads the new definition.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Xml;
using Talnelio.Common.SPS2007Handler;

namespace Talnelio.Common.SPS2003Handler
{
    [Serializable]
    public class PropertyCollection : List<Property>
    {
        /// <summary>
        /// Cached Type attribute of ExtraAttributes; null or empty means it still has to be parsed.
        /// </summary>
        string _propertyTypeFromXML;

        /// <summary>
        /// The default definition has no Type attribute, so IsManagedMetadata reports false for it.
        /// </summary>
        string _extraAttributes = "<Field></Field>";

        public PropertyCollection(Property property)
        {
            // A null property gives an empty collection.
            if (property != null)
                this.Add(property);
        }

        public PropertyCollection(IEnumerable<Property> properties)
            : base(properties)
        {
        }

        public PropertyCollection(int capacity)
            : base(capacity)
        {
        }
        public PropertyCollection()
        {
        }

        public Property GetPropertyByName(string name)
        {
            return GetPropertyByName(name, false);
        }

        /// <summary>The value of the named property, null when there is none.</summary>
        public object GetPropertyValueByName(string name)
        {
            Property property = GetPropertyByName(name);
            return property == null ? null : property.Value;
        }

        /// <summary>
        /// Returns the first property whose Name equals name as given or after
        /// XmlConvert.DecodeName, e.g. "My_x0020_Field" also matches "My Field"; returns null when
        /// none matches.
        /// </summary>
        public Property GetPropertyByName(string name, bool ignoreCase)
        {
            foreach (Property p in this)
            {
                if (String.Compare(p.Name, name, ignoreCase) == 0)
                    return p;

                if (String.Compare(p.Name, XmlConvert.DecodeName(name), ignoreCase) == 0)
                    return p;
            }

            return null;
        }

        public Property GetPropertyByColName(string name)
        {
            return GetPropertyByColName(name, false);
        }

        /// <summary>
        /// Column names are compared as given, with no decoding.
        /// </summary>
        public Property GetPropertyByColName(string name, bool ignoreCase)
        {
            foreach (Property p in this)
            {
                if (String.Compare(p.ColName, name, ignoreCase) == 0)
                    return p;
            }

            return null;
        }

        /// <summary>
        /// Deferred: the collection is scanned only while the result is enumerated.
        /// </summary>
        public IEnumerable<Property> GetPropertiesByType(PropertyType type)
        {
            foreach (Property p in this)
                if (p.Type == type)
                    yield return p;
        }

        /// <summary>
        /// Any serialization failure yields an empty string rather than an exception.
        /// </summary>
        public string GetXml()
        {
            try
            {
                return Utils.SerializeToXml(this);
            }
            catch
            {
                return string.Empty;
            }
        }

        public bool IsManagedMetadata
        {
            get
            {
                // The cached type is compared ignoring case.
                if (!string.IsNullOrEmpty(_propertyTypeFromXML))
                {
                    if (string.Compare(_propertyTypeFromXML, "TaxonomyFieldType", true) == 0)
                        return true;

                    if (string.Compare(_propertyTypeFromXML, "TaxonomyFieldTypeMulti", true) == 0)
                        return true;
                    else
                        return false;
                }
                if (string.IsNullOrEmpty(ExtraAttributes))
                    return false;

                XmlDocument xmlDoc = new XmlDocument();
                // Text that isn't XML makes LoadXml throw out of this getter, since this call sits
                // outside the try.
                xmlDoc.LoadXml(ExtraAttributes);

                try
                {
                    XmlAttribute attr = xmlDoc.DocumentElement.Attributes["Type"];
                    _propertyTypeFromXML = attr.Value;
                    if (attr != null && attr.Value.Equals("TaxonomyFieldType") ||
                        attr.Value.Equals("TaxonomyFieldTypeMulti"))
                        return true;
                }
                catch
                {
                    return false;
                }


                return false;
            }
        }

        public string ExtraAttributes
        {
            get { return _extraAttributes; }
            set
            {
                try
                {
                    string aData = value;
                    XmlDocument xmlDoc = new XmlDocument();
                    // Valid XML is stored in its normalized OuterXml form; anything else is stored
                    // as given.
                    xmlDoc.LoadXml(aData);
                    _extraAttributes = xmlDoc.OuterXml;
                    _propertyTypeFromXML = null;
                }
                catch
                {
                    _extraAttributes = value;
                }
            }
        }
        public Dictionary<string, object> GetDictionaryValues()
        {
            Dictionary<string, object> dictValues = new Dictionary<string, object>();

            foreach (Property prop in this)
            {
                // Dictionary.Add throws ArgumentException when two properties share a Name.
                dictValues.Add(prop.Name, prop.Value);
            }
            return dictValues;
        }
    }
}

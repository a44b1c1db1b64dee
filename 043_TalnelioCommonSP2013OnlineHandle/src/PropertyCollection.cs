using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Xml;
using Talnelio.Common.SPS2007Handler;

namespace Talnelio.Common.SP2013OnlineHandler
{
    /// <summary>
    /// A list of Property that can look items up by internal or column name, serialize itself to
    /// XML, and build a target-side collection from source item metadata.
    /// </summary>
    [Serializable]
    public class PropertyCollection : List<Property>
    {
        string _propertyTypeFromXML;

        /// <summary>
        /// ExtraAttributes starts as an empty Field element, so IsManagedMetadata always has XML to
        /// parse.
        /// </summary>
        string _extraAttributes = "<Field></Field>";

        public PropertyCollection(Property property)
        {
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

        public Property GetPropertyByName(string name, bool ignoreCase)
        {
            foreach (Property p in this)
            {
                // Compares against the name as given first, then against its XmlConvert-decoded
                // form, so an encoded name such as one containing _x0020_ still matches a property
                // stored with the plain character.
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

        public Property GetPropertyByColName(string name, bool ignoreCase)
        {
            foreach (Property p in this)
            {
                if (String.Compare(p.ColName, name, ignoreCase) == 0)
                    return p;
            }

            return null;
        }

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
                // The type read from ExtraAttributes is cached here; setting ExtraAttributes
                // clears the cache so it is parsed again.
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

                // LoadXml sits outside the try below, so ExtraAttributes that is not well-formed
                // XML throws from this getter.
                XmlDocument xmlDoc = new XmlDocument();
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
                // The value is normalized to its parsed OuterXml when it is valid XML; otherwise
                // it is stored as given.
                try
                {
                    string aData = value;
                    XmlDocument xmlDoc = new XmlDocument();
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
        /// <summary>
        /// Dictionary.Add throws if two properties share a Name.
        /// </summary>
        public Dictionary<string, object> GetDictionaryValues()
        {
            Dictionary<string, object> dictValues = new Dictionary<string, object>();

            foreach (Property prop in this)
            {
                dictValues.Add(prop.Name, prop.Value);
            }
            return dictValues;
        }

        /// <summary>
        /// Builds a collection of the list's own properties, cloned and filled with the item's
        /// source values. Keys that match no list property, even after the _x005F_ replacement, are
        /// skipped.
        /// </summary>
        public static PropertyCollection CreateFromItemMetaData(SPS2007Handler.ItemMetadata metaData, MSOList list)
        {
            // The source ECM type is looked up at most once per item, on the first URL or
            // rich-text value that needs it, and reused after that.
            string remote_ecm_type = string.Empty;
            PropertyCollection pc = new PropertyCollection(metaData.Properties.Count);

            foreach (var key in metaData.Properties)
            {
                Property oldProp;

                //Since the key is {PropertyBag] and the list name is different it is missing so I will create it 
                if (key.Key == "{DFC8691F-2432-4741-B780-3CAE3235A612}")
                {
                    oldProp = new Property(key.Key, "PropertyBag", PropertyType.Note, key.Value);
                }
                else
                {
                    oldProp = list.Properties.GetPropertyByName(key.Key);
                }
                if (oldProp == null)
                {
                    // A second lookup replaces _x005F_ with _, so a key whose underscore was
                    // escaped once more can still match the list's field name.
                    string NewName = key.Key.Replace("_x005F_", "_");
                    oldProp = list.Properties.GetPropertyByName(NewName);
                    if (oldProp == null)
                    {
                        continue;
                    }
                }

                // The property is cloned so the list's own property definitions keep their values.
                Property prop = oldProp.Clone() as Property;
                switch (prop.Type)
                {
                    case PropertyType.URL:
                        {
                            object val = key.Value;
                            if (val != null)
                            {
                                string data = val.ToString();
                                if (!string.IsNullOrEmpty(data))
                                {
                                    object ecmType;
                                    if (remote_ecm_type == string.Empty && metaData.Properties.TryGetValue(
                                            "{DFC8691F-2432-4741-B780-3CAE3235A612}", out ecmType))
                                    {
                                        remote_ecm_type = DERemoteUtilityInternal.GetSourceEcmType(Convert.ToString(ecmType));
                                    }
                                    // A URL value may take the form "url, description". Only the
                                    // url part is resolved, and the ", description" tail is
                                    // appended unchanged.
                                    int commaPosition = data.IndexOf(',');
                                    string urlOnly = string.Empty;

                                    if (commaPosition != -1)
                                        urlOnly = data.Substring(0, commaPosition);

                                    // The description starts two characters after the comma, past
                                    // the comma and a space. When it equals the url, the whole
                                    // value is resolved as one link. For example, "a, a" goes to
                                    // the else path, while "a, Home" resolves a and keeps ",
                                    // Home".
                                    if (commaPosition > 0 && !(urlOnly.Equals(data.Substring(commaPosition + 2))))
                                    {
                                        // Commas in the resolved url are encoded as %2C so they
                                        // are not read as the url/description separator.
                                        prop.Value = Talnelio.Common.OnlineCommonUtils.LRSHelperForCommit.ResolveLinkPropertyValue(urlOnly, remote_ecm_type, "").ToString().Replace(",", "%2C") 
                                            + data.Substring(commaPosition);
                                        break;
                                    }
                                    prop.Value = Talnelio.Common.OnlineCommonUtils.LRSHelperForCommit.ResolveLinkPropertyValue(data, remote_ecm_type, "");
                                    break;
                                }
                            }
                            prop.Value = val;
                            break;
                        }

                    case PropertyType.Note:
                        {
                            // Only rich and enhanced rich text notes with a non-empty string value
                            // are rewritten for the target site. Other notes are copied as they
                            // are.
                            if (prop.NoteTextType == NoteTextTypeEnum.EnhancedRichText || prop.NoteTextType == NoteTextTypeEnum.RichText)
                            {
                                if (!string.IsNullOrEmpty(key.Value as string))
                                {
                                    object ecmType;
                                    string uidValue = string.Empty;

                                    if (remote_ecm_type == string.Empty && metaData.Properties.TryGetValue(
                                            "{DFC8691F-2432-4741-B780-3CAE3235A612}", out ecmType))
                                    {
                                        remote_ecm_type = DERemoteUtilityInternal.GetSourceEcmType(Convert.ToString(ecmType));
                                        uidValue = DERemoteUtilityInternal.GetUID(Convert.ToString(ecmType));
                                    }

                                    string txt;
                                    // The result of TryFixHtml is not checked, so the value
                                    // becomes whatever it writes to txt.
                                    DERemoteUtilityInternal.TryFixHtml(key.Value.ToString(),remote_ecm_type, uidValue, list.ParentSiteUrl, out txt);
                                    prop.Value = txt;
                                    break;

                                }
                            }
                            prop.Value = key.Value;
                            break;
                        }
                    default:
                        prop.Value = key.Value; break;
                }



                pc.Add(prop);
            }

            return pc;

        }
    }
}

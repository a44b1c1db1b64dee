/*
 * Captures a property's editing flags, its order and, for list-like types, its allowed values as
 * fields the XML serializer can write. The constructor copies these from an InfoItemProperty, and
 * the parameterless one serves deserialization. The string dictionary is skipped by XML and
 * travels instead as a binary blob through ExtraDataClonedData, whose setter also reads a
 * ListDictionary payload.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml.Serialization;

using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.DataAccess
{
    [Serializable]
    public class InfoItemPropertyExtraData
    {
        public bool CanBeDeleted;
        public bool CanBeModified;
        public bool CanChangeValue;
        public bool AllowMultipleValues;
        /// <summary>
        /// Set true only together with Choices; otherwise Choices stays null.
        /// </summary>
        public bool ChoicesSaved;
        public List<string> Choices;

        [XmlIgnore]
        public Dictionary<string, string> ExtraDataCloned;
        public string ParentID;
        public string Group;
        /// <summary>
        /// Stays -1 when the parameterless constructor builds the object and the input carries no
        /// Order.
        /// </summary>
        public int Order = -1;

        public InfoItemPropertyExtraData()
        {

        }

        public InfoItemPropertyExtraData(InfoItemProperty property)
        {
            CanBeDeleted = property.CanBeDeleted;
            CanBeModified = property.CanBeModified;
            CanChangeValue = property.CanChangeValue;
            ExtraDataCloned = property.ExtraDataCloned;
            Order = property.Order;
            AllowMultipleValues = property.AllowMultipleValues;

            // A user field's legal values (the site's users its list was read with) are kept too, where it has them.
            if (property.PropertyType == PropertyType.Choice || property.PropertyType == PropertyType.MultipleChoice ||
                property.PropertyType == PropertyType.Lookup || property.PropertyType == PropertyType.LookUpMulti ||
                property.PropertyType == PropertyType.ModStat || property.PropertyType == PropertyType.OutcomeChoice ||
                property.PropertyType == PropertyType.User && property.ListValues != null)
            {
                ChoicesSaved = true;
                // Because && binds tighter than ||, only non-User types can reach here with null
                // ListValues, and they get an empty list; a filled list is copied into a new one.
                Choices = property.ListValues == null ? new List<string>(0) : new List<string>(property.ListValues);
            }
        }

        public byte[] ExtraDataClonedData
        {
            get
            {
                return Utils.SerializeBinary(this.ExtraDataCloned);
            }
            set
            {
                try
                {
                    object o = Utils.DeserializeBinary(value);
                    if (o is Dictionary<string, string>)
                    {
                        this.ExtraDataCloned = (Dictionary<string, string>)o;
                    }
                    else
                    {
                        // Any payload that is not a Dictionary<string, string> is cast to
                        // ListDictionary, and its keys and values become strings through ToString,
                        // so a value of 5 is stored as "5".
                        ListDictionary listDictionary = (ListDictionary)o;
                        this.ExtraDataCloned = new Dictionary<string, string>(listDictionary.Count);
                        foreach (System.Collections.DictionaryEntry item in listDictionary)
                        {
                            this.ExtraDataCloned[item.Key.ToString()] = item.Value.ToString();
                        }
                    }
                }
                catch { }
            }
        }
    }
}

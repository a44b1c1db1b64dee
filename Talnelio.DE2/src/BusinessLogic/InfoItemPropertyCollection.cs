using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Talnelio.DE2.Common;
using Talnelio.Common;

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// The <c>InfoItemPropertyValueCollection</c> is a list of <c>InfoItemProperty</c> instances
    /// each associated with a specific value.
    /// </summary>
    public class InfoItemPropertyCollection : Dictionary<InfoItemProperty, object>
    {
        #region Private/protected InfoItemPropertyValueCollection members
        #region Members

        protected InfoItem _item;
        #endregion
        #endregion

        #region Constructors
        /// <summary>
        /// Associates an <c>InfoItemPropertyValueCollection</c> with an <c>InfoItem</c>
        /// </summary>
        /// <param name="item"> The item with which the property value collection is to be associated</param>
        public InfoItemPropertyCollection(InfoItem item)
        {
            _item = item;
        }
        #endregion
        private static string ReplaceIllegalXmlChars(string xmlStr, char replaceChar)
        {
            StringBuilder sb = new StringBuilder(xmlStr);

            for (int i = 0; i < sb.Length; i++)
            {
                if (!XmlConvert.IsXmlChar(sb[i]))
                {
                    sb[i] = replaceChar;
                }
            }
            return sb.ToString();
        }
        #region Private/protected/internal methods
        /// <summary>
        /// This internal method is used to set the value of a certain property in the collection.
        /// The access to this method is internal in order to avoid bypassing the InfoItem Modified mechanism.
        /// Multiple values are supported - in this method you can add a sperate string array of values.
        /// It will be in dependent of the given property.
        /// </summary>
        /// <param name="property">The property for which to set the value</param>
        /// <param name="value">The value to set</param>
        internal void Set(InfoItemProperty property, object value)
        {
            if (property == null)
                throw new ArgumentNullException("property");
            // Locking on this makes the remove-then-add sequence atomic with respect to the other
            // members that lock the same instance. Readers that do not take the lock can still see
            // the key briefly missing.
            lock (this)
            {
                //first remove
                base.Remove(property);
                // now restore the new value
                // ignore empty property value strings
                if (value != null)
                {
                    // A value is stored only if it is non-empty, if the column is a string column
                    // (an empty string is kept there), or if it is a non-empty string[]. An empty
                    // string for a number column, or a null value, leaves the property unset
                    // because the old value has already been removed.
                    if (value.ToString().Length > 0 || property.SystemType == typeof(string) ||
                        (property.SystemType == typeof(string[]) && ((string[])value).Length != 0))
                    {
                        // check to see that we are not replacing the values type.
                        if (value.GetType() != property.SystemType)
                        {
                            // then convert it.
                            value = Utils.Convert(value, property.SystemType);
                        }
                        // Utils.Convert may return null. A null result skips the text and choice
                        // cleanup and is still stored under the key by the Add below.
                        if (value != null)
                        {
                            // this is for limiting the text property types to the configured maximum length
                            if (property.PropertyType == PropertyType.Text || property.PropertyType == PropertyType.LongText || property.PropertyType == PropertyType.ShortText)
                            {
                                // The limit is read from the property's extra data on each call.
                                // When it is missing or empty, text is stored as given: no
                                // trimming and no illegal XML char replacement.
                                string entry = property.GetExtraData("PropertyMaxTextLengthEntry");
                                if (!string.IsNullOrEmpty(entry))
                                {
                                    // Any parse failure, such as a non-numeric or negative entry,
                                    // is swallowed. The value then keeps whatever state it had
                                    // reached.
                                    try
                                    {
                                        int max = int.Parse(entry);
                                        if (value.ToString().Length > max)
                                        {
                                            // The value is cut to the first max chars, e.g. max 5
                                            // turns "abcdefgh" into "abcde". The XML cleanup runs
                                            // after the cut and does not change the length.
                                            value = value.ToString().Substring(0, max);
                                        }
                                        value = ReplaceIllegalXmlChars(value.ToString(), '_');
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }

                        if (value != null && property.PropertyType == PropertyType.MultipleChoice)
                        {
                            if (value is string[])
                            {
                                var invalidChars = new List<string>();
                                foreach (string s in (string[])value)
                                {
                                    string replaced = ReplaceIllegalXmlChars(s, '_');
                                    if (!invalidChars.Contains(replaced))
                                    {
                                        invalidChars.Add(replaced);
                                    }
                                }
                                value = invalidChars.ToArray();
                            }
                        }
                        // The key was removed at the top of the method, so this Add cannot throw
                        // for a duplicate key.
                        base.Add(property, value);
                    }
                }
            }

        }
        /// <summary>
        /// The adds does not trigger the sort of properties
        /// </summary>
        /// <param name="property"></param>
        /// <param name="value"></param>
        internal void Add(InfoItemProperty property, object value)
        {
            if (property == null)
                throw new ArgumentNullException("property");
            
            // Add never overwrites an existing value and ignores null values. Set is the path that
            // replaces a value.
            if (ContainsKey(property))
                return;
            
            if (!ContainsKey(property) && value != null)
            {
                // add the new value; 
                base.Add(property, value);
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Removes a existing property from the collection. The method hides the
        /// Dictionary.Remove() method and provides some additional error checking.
        /// </summary>
        /// <param name="property">The property to remove</param>
        public void Remove(InfoItemProperty property)
        {
            // Unlike Dictionary.Remove, a missing property is an error here, not a false return.
            if (!ContainsKey(property))
                throw new DEUnexpectedException("Cannot remove property that is not part of the property collection.");
            base.Remove(property);
        }
        /// <summary>
        /// Checks whether a given property is part of the property collection.
        /// </summary>
        /// <param name="property">The property to check</param>
        public bool Contains(InfoItemProperty property)
        {
            return ContainsKey(property);
        }
        #endregion

        #region Indexers and property accessors
        /// <summary>
        /// Allows the access to the value of a given property by specifying the property name.
        /// If the item does not have a value for the given property, null is returned.
        /// </summary>
        /// <param name="propertyName">The name of the property for which to retrieve the value.</param>
        public object this[string propertyName]
        {
            get
            {
                if (propertyName == null)
                    throw new ArgumentNullException("propertyName");

                // The four built-in columns are read live from the owning item rather than from
                // the dictionary, so values stored under those keys are not returned here.
                if (propertyName == InfoItemProperty.NamePropertyName)
                {
                    return _item.Name;
                }
                if (propertyName == InfoItemProperty.UrlPropertyName)
                {
                    return _item.Url;
                }
                if (propertyName == InfoItemProperty.VersionPropertyName)
                {
                    return _item.Version;
                }
                if (propertyName == InfoItemProperty.UrlForOpenCommandPropertyName)
                {
                    return _item.UrlForOpenCommand;
                }

                // This is a linear search by Name under the lock. It returns the first match in
                // enumeration order.
                lock (this)
                {
                    foreach (KeyValuePair<InfoItemProperty, object> keyValPair in this)
                    {
                        if (keyValPair.Key.Name == propertyName)
                            return keyValPair.Value;
                    }
                }
                return null;
            }
            set
            {
                // Writes go through the item so that its modified tracking runs. Set on this
                // collection is reached from there.
                _item.SetPropertyValue(propertyName, value);
            }
        }
        /// <summary>
        /// Allows the access to the value of a given property by specifying the property name.
        /// If the item does not have a value for the given property, null is returned.
        /// </summary>
        /// <param name="property">The property for which to retrieve the value.</param>
        public object this[InfoItemProperty property]
        {
            get
            {
                if (property == null)
                    throw new ArgumentNullException("property");

                // Unlike the string indexer, the Name column is not redirected to the item here
                // and is read from the dictionary.
                if (property.Name == InfoItemProperty.UrlPropertyName)
                {
                    return _item.Url;
                }
                if (property.Name == InfoItemProperty.VersionPropertyName)
                {
                    return _item.Version;
                }
                if (property.Name == InfoItemProperty.UrlForOpenCommandPropertyName)
                {
                    return _item.UrlForOpenCommand;
                }

                object retVal;
                if (TryGetValue(property, out retVal))
                {
                    return retVal;
                }
                return null;
            }
            set
            {
                if (property == null)
                    throw new ArgumentNullException("property");

                // A single value for a multiple-choice column is wrapped in an object[] before it
                // is passed to the item, so callers may assign either a scalar or an array.
                if (value != null && property.PropertyType == PropertyType.MultipleChoice && !(value is Array))
                {
                    value = new object[] { value };
                }

                _item.SetPropertyValue(property, value,true,false);

            }
        }
        #endregion

        #region Misc. public methods

        /// <summary>
        /// A convenience method which returns an array of <c>InfoItemProperty</c>
        /// with the same content as the keys to the collection.
        /// </summary>
        /// <returns>
        /// An array of <c>InfoItemProperty</c>
        /// </returns>
        public InfoItemProperty[] GetProperties()
        {
            return Keys.ToArray();
        }
        /// <summary>
        /// Retrieves the property value for the given property display name. If it does not exists null is returned.
        /// </summary>
        /// <param name="displayName">The property display name</param>
        /// <returns>The property value</returns>
        public object GetPropertyValueByDisplayName(string displayName)
        {
            if (displayName == null)
                throw new ArgumentNullException("displayName");
            // Unlike the name indexer, this loop takes no lock.
            foreach (KeyValuePair<InfoItemProperty, object> keyValPair in this)
            {
                if (keyValPair.Key.DisplayName == displayName)
                    return keyValPair.Value;
            }
            return null;
        }
        /// <summary>
        /// Retrieves the property value for the given property name. If it does not exists null is returned.
        /// </summary>
        /// <param name="name">The property name</param>
        /// <returns>The property value</returns>
        public object GetPropertyValueByName(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            foreach (KeyValuePair<InfoItemProperty, object> keyValPair in this)
            {
                if (keyValPair.Key.Name == name)
                    return keyValPair.Value;
            }
            return null;
        }
        #endregion

        #region ToString and Clone methods
        /// <summary>
        /// ToString() generates a string that may be included inside an XML document.
        /// </summary>
        /// <returns>An XML serialized string</returns>
        public override string ToString()
        {
            // The opening tag has no closing '>' and each property element is left unclosed, so
            // the result is a fragment as built here. A null value makes Value.ToString() throw.
            StringBuilder sb = new StringBuilder("<properties ");
            foreach (KeyValuePair<InfoItemProperty, object> keyValPair in this)
            {
                sb.Append(string.Format("<property name='{0}' displayName='{1}' value='{2}'>\n"
                    , keyValPair.Key.Name, keyValPair.Key.DisplayName, 
                    XmlUtils.GetXmlEncodedString(keyValPair.Value.ToString())));
            }
            sb.Append("</properties>");
            return sb.ToString(); ;
        }
        /// <summary>
        /// This methods returns a deep clone of this object
        /// </summary>
        /// <returns>A deep clone of this object</returns>
        public object Clone()
        {
            InfoItemPropertyCollection retVal = new InfoItemPropertyCollection(_item);
            bool cloned = false;
            List<InfoItemProperty> keys = null;
            // Copying the keys can throw if another thread changes the dictionary during
            // enumeration. The loop retries until one copy succeeds.
            while (!cloned)
            {
                try
                {
                    keys = new List<InfoItemProperty>(this.Keys);
                    cloned = true;
                }
                catch
                {
                }
            }
            foreach (InfoItemProperty key in keys)
            {
                object value;
                // TryGetValue skips keys that were removed after the snapshot. Values are shared
                // with the source, not cloned, and null values are dropped by Add.
                if (key != null && TryGetValue(key, out value))
                    retVal.Add(key, value);

            }
            return retVal;
        }
        #endregion
    }
}

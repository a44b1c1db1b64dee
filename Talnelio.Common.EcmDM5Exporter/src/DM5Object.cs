/*
 * Holds one repository item as a string-keyed property bag and exposes a few of its values as
 * typed properties. It is built in one of two ways: from an IBCObject, reading each name in
 * DM5Const.DEC_HARDCODED_PROPS under the "UIContext" context, or from three raw values stored as
 * ID, DOCNUM and DOCNAME. Which path built the object decides which keys exist, so the getters
 * that index the dictionary directly throw KeyNotFoundException when their key was never stored.
 */
using System;
using System.Collections.Generic;
using DOCSObjects;
using System.Runtime.InteropServices;
using DECoreLib;

namespace Talnelio.Common.EcmDM5Exporter
{
    internal class DM5Object
    {      
        #region Private Members

        private readonly Dictionary<string, object> _properties;

        #endregion //Private Members
 
        #region Public Properties

        /// <summary>
        /// Reads through the indexer, so a missing "ID" key throws KeyNotFoundException; a stored
        /// value that is not a string yields null.
        /// </summary>
        public string ID
        {
            get { return _properties["ID"] as string; }
        }

        /// <summary>
        /// Objects from BuildFrom never store a "DisplayName" key, so reading this on them throws.
        /// </summary>
        public string DisplayName
        {
            get { return _properties["DisplayName"] as string; }
        }

        public string DocName
        {
            get
            {
                object value;
                // A stored DOCNAME wins even when its value is null, which BuildFrom can store;
                // DisplayName is read only when the key is missing.
                if (_properties.TryGetValue("DOCNAME", out value))
                {
                    return value as string;
                }

                return DisplayName;
            }
        }

        /// <summary>
        /// Get the class name (=TYPE) of the item. 
        /// This is in general a 3digit number, in the case of files its always "0" . 
        /// In Search results for example it may be 100 for folders, 300 for boxes or 0 for files.
        /// </summary>
        public string Class
        {
            get { return _properties["Class"] as string; }
        }

        /// <summary>
        /// Get the item number of the current item.
        /// On Files and Folders the item number equals to the DOCNUM.
        /// </summary>
        public int DocNumber
        {
            get
            {
                if (_properties.ContainsKey("DOCNUM"))
                {
                    // The value must be a numeric string: "1042" gives 1042, a value that is not a
                    // string becomes null and int.Parse throws ArgumentNullException, and text
                    // such as "10a" throws FormatException.
                    return int.Parse(_properties["DOCNUM"] as string);
                }
                else
                {
                    throw new Exception("Property DocNumber not found in item");
                }
            }
        }
        #endregion // Public Properties

        #region Private Methods

        private DM5Object(string SID, IBCObject bcObject)
        {
            _properties = new Dictionary<string, object>();
            // A failure reading one property is logged and the loop goes on without that key; null
            // values are also left out, so any of these keys may be missing afterwards.
            foreach (string prop in DM5Const.DEC_HARDCODED_PROPS)
            {
                try
                {
                    object value = bcObject.GetProperty(SID, "UIContext", prop);
                    if (value != null)
                    {
                        _properties.Add(prop, value);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.WARN, "DM5Exporter"
                        , string.Format("Failed to get property '{0}' value for item '{1}'"
                        , prop, bcObject.GetProperty(SID, "UIContext", "DECID"))
                        , ex);
                }
            }
        }

        private DM5Object(object id, object docNum, object docName)
        {
            _properties = new Dictionary<string, object>();
            // Values are stored as given, null included, so DocName on such an object may return
            // null.
            _properties.Add("ID", id);
            _properties.Add("DOCNUM", docNum);
            _properties.Add("DOCNAME", docName);
        }

        #endregion // #region Priavte Methods

        #region Public Methods

        public static DM5Object BuildFromBCObject(string SID, IBCObject bcObject)
        {
            return new DM5Object(SID, bcObject);
        }

        public static DM5Object BuildFrom(object id, object docNum, object docName)
        {
            return new DM5Object(id, docNum, docName);
        }

        #endregion // #region Public Methods
    }
}

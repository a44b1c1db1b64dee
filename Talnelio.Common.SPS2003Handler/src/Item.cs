/*
 * Abstract base for SharePoint entries that holds a name, URL, id, version and a property
 * collection. The collection is mirrored in a dictionary keyed by property name so that
 * GetProperty can find fields without scanning. The constructor and the Properties setter both
 * rebuild that dictionary, so a new collection must be assigned through the setter to stay
 * searchable. Clone makes a memberwise copy, then gives the copy cloned Property objects and
 * reindexes them. Version checks, folder paths and credentials are worked out from the stored
 * fields each time they are read.
 */
using System;
using System.Net;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Xml;

namespace Talnelio.Common.SPS2003Handler
{
    [XmlInclude(typeof(ListItem))]
    [XmlInclude(typeof(Folder))]
    public abstract class Item : ICloneable
    {
	    #region Members

        private PropertyCollection _properties;
        /// <summary>
        /// Holds the same Property objects as _properties; it is only rebuilt on assignment, so it
        /// does not track items added to the collection in place.
        /// </summary>
        private Dictionary<string, Property> _propertiesDict;
        /// <summary>
        /// Null means Credential falls back to the default credentials.
        /// </summary>
        private NetworkCredential _credential;
        /// <summary>
        /// Read through Version, which maps null to "0".
        /// </summary>
        private string _version = "0";
        #endregion //Members

        #region Constructors
        /// <summary>
        /// Chains through the six-argument constructor, which passes an empty version comment to
        /// the full one.
        /// </summary>
        protected Item()
            : this(null, null, null, null, null, null)
        {
        }

        protected Item(string name, string url, string id, SPList list, PropertyCollection properties)
            : this(name, url, id, list, properties, null) { }

        protected Item(string name, string url, string id, SPList list, PropertyCollection properties, NetworkCredential credential) : this (name, url, id, "", list, properties, credential) { }
        protected Item(string name, string url, string id, string versionComments, SPList list, PropertyCollection properties, NetworkCredential credential)
        {
            Name = name;
            Url = url;
            Id = id;
            _properties = properties;
            _propertiesDict = new Dictionary<string, Property>();
            if (properties != null)
            {
                foreach (Property p in properties)
                {
                    // Dictionary.Add throws ArgumentException on a duplicate name and
                    // ArgumentNullException on a null name, so a collection with repeated field
                    // names cannot be loaded.
                    _propertiesDict.Add(p.Name, p);
                }
            }
            List = list;
            _credential = credential;
            VersionComments = versionComments;
        }
        #endregion //Constructors

        #region Properties

        public PropertyCollection Properties
        {
            get { return _properties; }
            set
            {
                _properties = value;
                // A fresh dictionary is built on every assignment, so lookups never return
                // properties from an earlier collection; assigning null leaves it empty.
                _propertiesDict = new Dictionary<string, Property>();
                if (_properties != null) {
                    foreach (Property p in _properties)
                    {
                        _propertiesDict.Add(p.Name, p);
                    }
                }
            }
        }

        public SPList List { get; set; }

        public string UniqueID { get; set; }

        public int ExistingItemID { get; set; }

        public string PageZones { get; set; }

        public string ProgId { get; set; }

        public bool IsRetryCommitItem  { get; set; }

        [XmlAttribute]
        public string Url { get; set; }

        [XmlAttribute]
        public string Id { get; set; }

        public bool IsExisting { get; set; }

        public int IdAsInt
        {
            get
            {
                int result;
                // TryParse fails on a null or non-numeric id, so "12" gives 12 while "abc" gives
                // -1; GetItemsById(int) compares against this value.
                return int.TryParse(Id, out result) ? result : -1;
            }
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string VersionComments { get; set; }

        [XmlAttribute]
        public string Version
        {
            get
            {
                // Null maps to "0", the same as the field's initial value.
                if (_version == null)
                {
                    return "0";
                }
                return _version;
            }
            set { _version = value; }
        }
        
        public bool IsMajorVersion
        {
            get
            {
                bool result = false;
                // The value is split on StringSplits.Period: "2.0" gives true, "2.1" gives false,
                // "3" has one part and gives true, and "2." has an empty second part and gives
                // false.
                if (!string.IsNullOrEmpty(this.Version))
                {
                    string[] verSplit = this.Version.Split(StringSplits.Period);
                    if (verSplit.Length >= 2)
                    {
                        if (!string.IsNullOrEmpty(verSplit[1]))
                        {
                            if (verSplit[1] == "0")
                            {
                                result = true;
                            }
                        }
                    }
                    else
                    {
                        //No '.' character => Major Version
                        result = true;
                    }
                }

                return result;
            }
        }

        public virtual string FolderUrl
        {
            get
            {
                int index = Url.LastIndexOfAny(StringSplits.Slashes);
                return index > 0 ? Url.Substring(0, index) : string.Empty;
            }
        }

        public virtual string FolderRelativeToSite
        {
            get
            {
                var index = Url.LastIndexOfAny(StringSplits.Slashes);
                if (index > 0)
                {
                    if (List != null && List.ParentSite != null && List.ParentSite.Url != null)
                    {
                        // The site prefix is matched first in its raw form and then in its
                        // path-encoded form; if neither matches, start stays 0 and the whole
                        // prefix is kept.
                        int start = 0;
                        if (Url.StartsWith(List.ParentSite.Url))
                        {
                            start = List.ParentSite.Url.Length;
                        }
                        else if (Url.StartsWith(Utils.UrlPathEncode(List.ParentSite.Url)))
                        {
                            start = Utils.UrlPathEncode(List.ParentSite.Url).Length;
                        }

                        return Url.Substring(start, index - start).Trim(StringSplits.Slashes);
                    }
                    return Url.Substring(0, index - 1);
                }
                return string.Empty;
            }
        }

        [XmlIgnore]
        public NetworkCredential Credential
        {
            get
            {
                // Without an explicit credential this returns the process's default credentials
                // from CredentialCache; setting null brings that fallback back.
                return _credential ?? (NetworkCredential)CredentialCache.DefaultCredentials;
            }
            set { _credential = value; }
        }

        public CalneNia.SourceXmlGenerator SourceXml { get; set; }
        #endregion //Properties

        #region Methods

        protected virtual string GetSourceXml()
        {
            // Callers get an exception unless a derived type overrides this.
            throw new Exception("The method or operation is not implemented.");
        }

        public string GetXml()
        {
            try
            {
                // Any serialization failure is caught and returned as an empty string, so an error
                // looks the same as empty output.
                return Utils.SerializeToXml(this);
            }
            catch
            {
                return String.Empty;
            }
        }

        public Property GetProperty(string propertyName)
        {
            if (Properties == null)
            {
                return null;
            }

            Property result;
            // An exact-name lookup comes first, then the XML-decoded name, so an encoded name such
            // as "My_x0020_Field" finds a property stored as "My Field".
            if (_propertiesDict.TryGetValue(propertyName, out result))
            {
                return result;
            }

            string decoded = XmlConvert.DecodeName(propertyName);
            if (_propertiesDict.TryGetValue(decoded, out result))
            {
                return result;
            }

            // In Sql 2005 & 2007 Name not matching exactly with this function
            foreach (Property p in Properties)
            {
                // The scan also finds properties added to the collection after the dictionary was
                // built, which both lookups above miss.
                if (p.Name.Equals(propertyName))
                {
                    return p;
                }
            }

            return null;
        }

        /// <summary>
        /// Updates only the identity fields; Properties and its index are left unchanged.
        /// </summary>
        public void SetMainAttributes(string itemName, string itemUrl, string itemId)
        {
            Name = itemName;
            Url = itemUrl;
            Id = itemId;
        }

        public void SetMainAttributes(string itemName, string itemUrl, string itemId, PropertyCollection properties)
        {
            SetMainAttributes(itemName, itemUrl, itemId);
            // Assigning through the setter rebuilds the name index for the new collection.
            Properties = properties;
        }
        #endregion Methods

        #region ICloneable Members

        public virtual object Clone()
        {
            // MemberwiseClone copies references, so at this point the clone still shares the
            // property collection and dictionary with this item.
            var item = (Item)MemberwiseClone();
            
            // Assigning through the setter gives the clone its own collection and index; the loop
            // then swaps in cloned Property objects.
            item.Properties = new PropertyCollection(item.Properties);
            for (var i = 0; i < item.Properties.Count; i++)
            {
                item.Properties[i] = item.Properties[i].Clone() as Property;
            }
            // Re-running the setter points the index at the cloned properties instead of the
            // originals it was built from on the first assignment.
            item.Properties = item.Properties;

            return item;
        }

        #endregion //ICloneable Members
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using CalneNia;
using System.Xml;
using System.Net;
using System.Xml.Serialization;

namespace Talnelio.Common.SP2013OnlineHandler
{

    ///<summary>
    /// This class describes an item in the sps's content
    ///</summary>
    public abstract class Item:ICloneable
    {
        #region Members

        private string _url;
        private PropertyCollection _properties;
        private Dictionary<string, Property> _propertiesDict;
        private string _id = string.Empty;
        private string _version ="0";
        private NetworkCredential _credential;

        #endregion members

        #region Constructor
        /// <summary>
        /// Empty constructor for serialization support
        /// </summary>
        protected Item():this(null,null,null,null,null,null )
        {
            
        }
        /// <summary>
        /// Constructor that initializes the object's fields
        /// </summary>
        /// <param name="name">Item's Name</param>
        /// <param name="url">Item's url</param>
        /// <param name="id">Item's ID</param>
        /// <param name="properties">The Item's properties</param>
        /// <param name="list">List object to containg the item</param>
        protected Item(string name, string url, string id,MSOList list, PropertyCollection properties)
            : this(name, url, id, list, properties, null)
        {
          }
        protected Item(string name, string url, string id, MSOList list, PropertyCollection properties, NetworkCredential credential)
            : this(name, url, id, "", list, properties, credential)
        {
        }
        /// <summary>
        /// Constructor that initializes the object's fields
        /// </summary>
        /// <param name="name">Item's Name</param>
        /// <param name="url">Item's url</param>
        /// <param name="id">Item's ID</param>
        /// <param name="properties">The Item's properties</param>
        /// <param name="list">List object to containg the item</param>
        protected Item(string name, string url, string id, string versionComments, MSOList list, PropertyCollection properties, NetworkCredential credential)
        {
            Name = name;
            _url = url;
            _id = id;
            _properties = properties;
            // The lookup dictionary mirrors the collection. A duplicate property name throws
            // ArgumentException from Add, which aborts construction.
            _propertiesDict = new Dictionary<string, Property>();
            if (properties != null)
            {
                foreach (Property property in properties)
                {
                    _propertiesDict.Add(property.Name, property);
                }
            }

            List = list;
            _credential = credential;
            VersionComments = versionComments;
        }

        #endregion Constructor

        #region IItem Members

        /// <summary>
        /// Gets the item's properties.
        /// </summary>
        /// <value>The Properties collection.</value>
        public PropertyCollection Properties
        {
            get { return _properties; }
            // Setting the collection rebuilds the lookup dictionary. Changes made to the
            // collection afterwards are not reflected there, but GetProperty falls back to a
            // linear scan.
            set { _properties = value;
                _propertiesDict = new Dictionary<string, Property>();
                if (_properties != null)
                {
                    foreach (Property property in _properties)
                    {
                        _propertiesDict.Add(property.Name, property);
                    }
                }
            }
        }

        public MSOList List { get; set; }
        /// <summary>
        /// Gets/Sets the item's Url.
        /// </summary>
        /// <value>The item url.</value>
        [XmlAttribute]
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        /// <summary>
        /// Gets/Sets the item's ID
        /// </summary>
        /// <value>The ID.</value>
        [XmlAttribute]
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Returns -1 when Id is null, empty or not numeric, so -1 never matches a real positive
        /// ID.
        /// </summary>
        public int IdAsInt
        {
            get
            {
                int id;
                if (!int.TryParse(Id, out id))
                {
                    return -1;
                }
                return id;
            }
        }

        /// <summary>
        /// Gets/Sets the item's Name.
        /// </summary>
        /// <value>The item name.</value>
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string VersionComments { get; set; }

        [XmlAttribute]
        public string Version
        {
            get { return _version ?? "0"; }
            set { _version = value; }
        }

        /// <summary>
        /// A version is major when its second part is "0". For example, "2.0" and "1.0.0" are major
        /// and "2.3" is not. A version with no period is treated as major, and an empty one is not.
        /// </summary>
        public bool IsMajorVersion
        {
            get
            {
                bool isMajor = false;
                if (!string.IsNullOrEmpty(Version))
                {
                    string[] parts = Version.Split(StringSplits.Period);
                    if (parts.Length >= 2)
                    {
                        // when a item is checked out, the version can look like 1.0.0
                        if (!string.IsNullOrEmpty(parts[1]) && parts[1] == "0")
                        {
                            isMajor = true;
                        }
                    }
                    else
                    {
                        isMajor = true;
                    }
                }
                return isMajor;
            }
        }

        /// <summary>
        /// Gets the folder path of the containing folder, relative to server relative path.
        /// </summary>
        public virtual string FolderUrl
        {
            get
            {
                // Throws NullReferenceException when Url is null. A slash at index 0 yields an
                // empty string, because it must be past the start.
                int indexLastSlash = _url.LastIndexOfAny(StringSplits.Slashes);
                if (indexLastSlash > 0)
                {
                    return _url.Substring(0, indexLastSlash);
                }
                return string.Empty;
            }
        }

        public virtual string FolderRelativeToSite
        {
            get
            {
                int indexLastSlash = _url.LastIndexOfAny(StringSplits.Slashes);
                if (indexLastSlash > 0)
                {
                    // Strips the parent site URL in either raw or path-encoded form. For example,
                    // with site "/sites/a" and url "/sites/a/Lib/x.doc", the result is "Lib".
                    if (List != null && List.ParentSiteUrl != null && List.ParentSiteUrl != null)
                    {
                        int startIndex = 0;
                        if (_url.StartsWith(List.ParentSiteUrl))
                        {
                            startIndex = List.ParentSiteUrl.Length;
                        }
                        else if (_url.StartsWith(Utils.UrlPathEncode(List.ParentSiteUrl)))
                        {
                            startIndex = Utils.UrlPathEncode(List.ParentSiteUrl).Length;
                        }

                        return _url.Substring(startIndex, indexLastSlash - startIndex).Trim(StringSplits.Slashes);
                    }
                    // Without a list or site URL, this returns the path up to the last slash,
                    // like FolderUrl.
                    return _url.Substring(0, indexLastSlash);
                }
                return string.Empty;
            }
        }

        [XmlIgnore]
        public NetworkCredential Credential
        {
            // With no credential set, the process's default credentials are returned.
            get { return _credential ?? (NetworkCredential)CredentialCache.DefaultCredentials; }
            set { _credential = value; }
        }

        #endregion

        public SourceXmlGenerator SourceXml { get; set; }

        /// <summary>
        /// Get the Source xml that represents the item
        /// </summary>
        /// <returns></returns>
        protected virtual string GetSourceXml()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Gets combined property names+values of all the fields of all item properties in item(s)
        /// </summary>
        public string GetXml()
        {
            try
            {
                // Serialization failures are swallowed, and an empty string is returned instead.
                return Utils.SerializeToXml(this);
            }
            catch 
            {
                return string.Empty;
            }
        }

        public Property GetProperty(string propertyName)
        {
            // The exact name is tried first, then the XML-decoded form, for example "_x0020_" to a
            // space, then a linear scan of the collection.
            if (Properties == null)
            {
                return null;
            }
            Property property;
            if (_propertiesDict.TryGetValue(propertyName, out property))
            {
                return property;
            }
            else
            {
                string decoded = XmlConvert.DecodeName(propertyName);
                if (_propertiesDict.TryGetValue(decoded, out property))
                {
                    return property;
                }
            }
            foreach (Property p in Properties)
            {
                if (p.Name.Equals(propertyName))
                {
                    return p;
                }
            }
            return null;
        }

        public void SetMainAttributes(string itemName, string itemUrl, string itemId)
        {
            Name = itemName;
            Url = itemUrl;
            Id = itemId;
        }

        public void SetMainAttributes(string itemName, string itemUrl,
            string itemId, PropertyCollection properties)
        {
            SetMainAttributes(itemName, itemUrl, itemId);
            Properties = properties;
        }


        public virtual object Clone()
        {
            // The cast to ListItem means Clone throws InvalidCastException for any other Item
            // subclass. The property collection and each property are copied so the clone can be
            // edited apart from the original.
            ListItem clone = (ListItem)MemberwiseClone();
            // The setter also rebuilds the clone's lookup dictionary over the copied collection.
            clone.Properties = new PropertyCollection(clone.Properties);
            for (int i = 0; i < clone.Properties.Count; i++)
            {
                // The dictionary was filled before these per-property clones, so it is rebuilt
                // after the loop to point at the cloned Property objects.
                clone.Properties[i] = clone.Properties[i].Clone() as Property;
            }
            clone.Properties = clone.Properties;
            return clone;
        }
    }
}

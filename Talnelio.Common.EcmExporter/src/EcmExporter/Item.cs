/*
 * Models one exported node of a folder tree, holding values for properties from a fixed property
 * set, optional attachments and an access control list, and writes its properties to XML. The
 * constructor checks its arguments, builds a slash-joined path from the parent's path and
 * registers the item with its parent, so parents must exist before their children. Values are kept
 * one per Property; WritePropertiesXml walks them and hands each to WritePropertyXml, which logs
 * and reports a failure instead of throwing. Subclasses supply the full WriteXml, and the folder
 * path properties climb Parent links up to the root.
 */
namespace Talnelio.Common.EcmExporter
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using Talnelio.Common;
    using Talnelio.Common.ExecutionReport;

    public abstract class Item : IXmlWritable
    {
        private PropertySet propertySet;
        private bool isLite;
        private string path;
        /// <summary>
        /// Stays null until the first AddAttachment call; the Attachments getter substitutes a new
        /// empty list while it is null.
        /// </summary>
        protected List<Attachment> _attachments;
        private string name;
        private string href;
        private Folder parent;
        private AccessControlList acl;
        private bool inheritSecurity;
        private bool isCreatedDuringFolderCrawl;

        #region Constructors

        /// <summary>
        /// Chains to the main constructor with no access control list.
        /// </summary>
        protected Item(Folder parent, string name, string href, PropertySet propertySet)
            : this(parent, name, href, propertySet, null) { }

        /// <summary>
        /// An item starts as successfully exported with an empty message; only the public setters
        /// change these.
        /// </summary>
        bool isSucessFullyExported = true;
        string errorMessage = string.Empty;
        /// <summary>
        /// Holds one entry per Property, so adding a second value for the same property replaces
        /// the first.
        /// </summary>
        readonly Dictionary<Property, PropertyValuePair> _properties = new Dictionary<Property, PropertyValuePair>();

        protected Item(Folder parent, string name, string href, PropertySet propertySet, AccessControlList acl)
        {
            InheritSecurity = false;
            IsLite = false;
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (href == null)
            {
                throw new ArgumentNullException("href");
            }
            if (propertySet == null)
            {
                throw new ArgumentNullException("propertySet");
            }
            // A Folder must be given a property set marked for folders.
            if (!propertySet.ForFolder && this is Folder)
            {
                throw new ArgumentException(Resource.GlobalConst.ArgumentForFolder, "propertySet");
            }
            // Only a Folder may be a root; every other item needs a parent.
            if (parent == null && !(this is Folder))
            {
                throw new ArgumentNullException("parent");
            }
            
            Name = name;
            Href = href;
            this.PropertySet = propertySet;
            
            // A root folder "A" gets path "A" and a child "b" gets "A/b"; the root has no leading
            // slash, which WritePropertiesXml adds when writing Href.
            if (parent == null)
            {
                this.Path = name;
            }
            else
            {
                this.Path = parent.Path + "/" + name;
            }

            if (parent != null)
            {
                // The parent's Add runs before Parent is assigned, so during Add this item's
                // Parent is still null.
                parent.Add(this);
                this.Parent = parent;
            }
            // The list may be null, since the shorter constructor passes null.
            this.ACL = acl;

        }

        #endregion

        #region IXmlWritable Members

        public abstract void WriteXml(XmlTextWriter writer, IExecutionReport report);

        /// <summary>
        /// Passes a null report, so WritePropertyXml only logs its failures.
        /// </summary>
        public void WriteXml(XmlTextWriter writer)
        {
            WriteXml(writer, null);
        }

        public virtual void WritePropertiesXml(XmlTextWriter writer, IExecutionReport report)
        {
            // With no stored values nothing is written, not even the folder-only Href and
            // FolderPath values, which are written only inside this block.
            if (_properties.Count > 0)
            {
                //Start Element
                writer.WriteStartElement(TzTdxElement.Properties);

                //Add Properties
                foreach (PropertyValuePair propValuePair in _properties.Values)
                {
                    Property prop = propValuePair.Property;
                    object value = propValuePair.Value;
                    // Null values and values whose text is empty are omitted, except for the
                    // IsSecurityInherited property, which gets TzTdxFolderPathSource instead.
                    if (value != null && value.ToString().Length > 0)
                    {
                        WritePropertyXml(writer, report, prop.Id, value);
                    }
                    else if (prop.Id.Equals(TzTdxProperty.IsSecurityInherited))
                    {
                        WritePropertyXml(writer, report, prop.Id, TzTdxFolderPathSource);
                    }
                }

                //Folder Specific Props
                if (this is Folder)
                {
                    // For a folder with path "A/b" this writes "/A/b", while FolderPath is rebuilt
                    // from folder names by walking up the Parent links.
                    WritePropertyXml(writer, report, TzTdxProperty.Href, "/" + Path);
                    WritePropertyXml(writer, report, TzTdxProperty.FolderPath, TzTdxFolderPath);
                }

                //End Element
                writer.WriteEndElement();
                writer.Flush();
            }
        }

        public void WritePropertyXml(XmlTextWriter writer, IExecutionReport report, string propId, object value)
        {
            // Set only after the start element is written, so the finally block closes the element
            // only when it was opened.
            bool mustClose = false;
            try
            {
                writer.WriteStartElement("property");

                //Add Prop
                mustClose = true;
                writer.WriteAttributeString(TzTdxAttribute.PropId, propId);

                // A collection becomes one Val child per non-null entry; an empty collection
                // leaves the element with only its id attribute.
                if (value is System.Collections.ICollection)
                {
                    //loop Values
                    if (((System.Collections.ICollection)value).Count > 0)
                    {
                        foreach (Object loopValue in ((System.Collections.ICollection)value))
                        {
                            if (loopValue is System.DateTime)
                            {
                                // DateTime values, in collections or alone, are formatted with
                                // TzTdxDataFormat.DateTime rather than their default text.
                                writer.WriteElementString(TzTdxElement.Val, ((System.DateTime)loopValue).ToString(TzTdxDataFormat.DateTime));
                            }
                            else if (loopValue != null)
                            {
                                writer.WriteElementString(TzTdxElement.Val, loopValue.ToString());
                            }
                        }
                    }
                }
                else
                {
                    //single value
                    if (value is System.DateTime)
                    {
                        writer.WriteString(((System.DateTime)value).ToString(TzTdxDataFormat.DateTime));
                    }
                    else
                    {
                        // A null single value throws here, and the catch below handles it.
                        writer.WriteString(value.ToString());
                    }
                }

                // The finally block still runs after this return, closing and flushing the
                // element.
                return;
            }
            catch (Exception ex)
            {
                Property prop = PropertySet.GetPropertyById(propId);
                Log.WriteLine(LogLevel.Low, this, Talnelio.Common.EcmExporter.Properties.Resource.FolderExp_ErrorOnProp, this.Name, prop.Title, value, ex);
                if (report != null)
                {
                    report.AddEntry(ExecutionReportEntryType.Error, Talnelio.Common.EcmExporter.Properties.Resource.FolderExp_ErrorPropExp);
                }
            }
            finally
            {
                if (mustClose)
                {
                    writer.WriteEndElement();
                }
                writer.Flush();
            }
        }
        #endregion

        #region Properties
        public PropertySet PropertySet
        {
            get { return propertySet; }
            protected set { propertySet = value; }
        }

        public bool IsSucessFullyExported
        {
            get { return this.isSucessFullyExported; }
            set { this.isSucessFullyExported = value; }
        }

        public string ErrorMessage
        {
            get { return this.errorMessage; }
            set { this.errorMessage = value; }
        }

        public virtual void AddPropertyValue(Property property, object value)
        {
            this.AddPropertyValue(new PropertyValuePair(property, value));
        }

        /// <summary>
        /// Rejects properties that are not in the item's own PropertySet.
        /// </summary>
        public void AddPropertyValue(PropertyValuePair propertyValue)
        {
            if (propertyValue == null)
            {
                throw new ArgumentNullException("propertyValue");
            }
            if (!this.PropertySet.Contains(propertyValue.Property))
            {
                throw new ArgumentException(Resource.GlobalConst.PropertyNotFound, "propertyValue");
            }
            this._properties[propertyValue.Property] = propertyValue;
        }

        /// <summary>
        /// Returns null both for an id not in the set and for a property with no stored value, so a
        /// stored null value cannot be told apart.
        /// </summary>
        public object GetPropertyValue(string propertyId)
        {
            Property prop = this.PropertySet.GetPropertyById(propertyId);
            PropertyValuePair pair;
            if ((prop != null) && this._properties.TryGetValue(prop, out pair))
            {
                return pair.Value;
            }
            return null;
        }
        public PropertyValuePair GetPropertyValuePair(string propertyId)
        {
            Property prop = this.PropertySet.GetPropertyById(propertyId);
            PropertyValuePair pair;
            if ((prop != null) && this._properties.TryGetValue(prop, out pair))
            {
                return pair;
            }
            return null;
        }

        /// <summary>
        /// Unlike the string overload, this throws for a property outside the set; it looks the
        /// property up again by Id, so the set's own instance is used as the dictionary key.
        /// </summary>
        public object GetPropertyValue(Property property)
        {
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }
            Property prop = this.PropertySet.GetPropertyById(property.Id);
            if (prop == null)
            {
                throw new ArgumentException(Resource.GlobalConst.PropertyNotFound, "property");
            }
            PropertyValuePair pair;
            if (this._properties.TryGetValue(prop, out pair))
            {
                return pair.Value;
            }
            return null;
        }

        /// <summary>
        /// Exposes the dictionary's live value collection, in dictionary order, which is also the
        /// order WritePropertiesXml writes.
        /// </summary>
        public IEnumerable<PropertyValuePair> Properties
        {
            get
            {
                return this._properties.Values;
            }
        }


        public bool IsLite
        {
            get { return isLite; }
            set { isLite = value; }
        }

        public string Path
        {
            get { return path; }
            private set { path = value; }
        }

        /// <summary>
        /// Adding to the returned list while no attachment exists does not store anything; use
        /// AddAttachment instead.
        /// </summary>
        public List<Attachment> Attachments
        {
            get
            {
                List<Attachment> l = this._attachments;
                if (l == null)
                {
                    l = new List<Attachment>(0);
                }
                return l;
            }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Href
        {
            get { return href; }
            private set { href = value; }
        }

        public Folder Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public AccessControlList ACL
        {
            get { return acl; }
            set { acl = value; }
        }

        public bool InheritSecurity
        {
            get { return inheritSecurity; }
            set { inheritSecurity = value; }
        }

        /// <summary>
        /// The source Item Physical URL where the item comes from.
        /// </summary>
        public virtual string SourceItemURL
        {
            get
            {
                return Href;
            }
        }

        #endregion
        /// <summary>
        /// Title and id are required; physicalPath may be null.
        /// </summary>
        public Attachment AddAttachment(string title, string physicalPath, string id)
        {
            if (title == null)
            {
                throw new ArgumentNullException("title");
            }

            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            if (this._attachments == null)
            {
                // Created on first use with room for one attachment.
                this._attachments = new List<Attachment>(1);
            }

            Attachment attach = new Attachment(title, physicalPath, id);
            this._attachments.Add(attach);
            return attach;
        }

        /// <summary>
        ///  Provides the full folder path of the item, built from the folder names.
        /// </summary>
        public string TzTdxFolderPath
        {
            get
            {
                Folder currentFolder = this as Folder;
                string path = string.Empty;

                //Set current Folder - either current or parent.
                currentFolder = currentFolder != null ? this as Folder : Parent;

                while (currentFolder != null)
                {
                    // Each step prepends "/" and the folder name, so the root ends up first.
                    path = "/" + currentFolder.Name + path;
                    currentFolder = currentFolder.Parent;
                }
                return path;
            }
        }
        /// <summary>
        ///  Provides the full folder path of the item, built from the folder titles.
        /// </summary>
        public string TzTdxFolderPathSource
        {
            get
            {
                Folder currentFolder = this as Folder;
                string path = string.Empty;

                //Set current Folder - either current or parent.
                currentFolder = currentFolder != null ? this as Folder : Parent;

                while (currentFolder != null)
                {
                    // Same walk as TzTdxFolderPath but using each folder's "title" value; a folder
                    // without one adds just "/".
                    path = "/" + currentFolder.GetPropertyValue("title") + path;
                    currentFolder = currentFolder.Parent;
                }
                return path;
            }
        }
        
        public bool IsCreatedDuringFolderCrawl
        {
            get
            {
                return isCreatedDuringFolderCrawl;
            }
            set
            {
                isCreatedDuringFolderCrawl = value;
            }
        }
    }
}

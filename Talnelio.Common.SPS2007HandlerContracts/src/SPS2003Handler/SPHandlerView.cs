/*
 * Models a list view for data-contract transfer: a field-name list, XML text fragments (query,
 * view data, aggregations, view-field refs) and many flags and settings. ReplaceField and
 * RemoveField keep ViewFields and the Query, ViewData and aggregations fragments in step.
 * ReplaceField works by exact text substitution of FieldRef elements. RemoveField parses each
 * fragment through the static RemoveFieldFromXmlStringRepresentation.
 * DuplicatePropertyAppearencesInView adds underscore-suffixed copies of mapped fields, and Clone
 * gives the copy its own ViewFields list. These methods all dereference ViewFields, which only the
 * four-argument constructor or the setter fills; the parameterless constructor leaves it null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// DataContractSerializer reads and writes the [DataMember] properties, not the fields. It also
    /// creates instances without running a constructor or field initializers. So a deserialized
    /// object whose data omits Level or AggregationsStatus gets the type defaults, not Published or
    /// "2".
    /// </summary>
    [DataContract]
    public class SPHandlerView
    {
        private string _query;

        private string _viewData;

        private SPHandlerViewScope _scope;

        /// <summary>
        /// Holds XML text of FieldRef elements, which only GetExtraAttributesOfField reads.
        /// ReplaceField and RemoveField never touch it, so it can name fields no longer in
        /// ViewFields.
        /// </summary>
        private string _viewFieldsStr;

        private List<string> _viewFields;

        private string _baseViewId;

        private SPViewSource _source;

        private string _aggregations;

        private SPCalanderViewScope _calanderViewScope;

        private string _contentTypeId;

        private string _contentTypeName;

        private bool _defaultView;

        private bool _defaultViewForContentType;

        private bool _editorModified;

        private string _formats;

        private bool _hidden;

        private Guid _id;

        private string _imageUrl;

        private bool _includeRootFolder;

        /// <summary>
        /// Published is the default for objects built through a constructor.
        /// </summary>
        private SPHandlerFileLevel _level = SPHandlerFileLevel.Published;

        private bool _mobileDefaultView;

        private bool _mobileView;

        private string _moderationType;

        private string _openApplicationExtension;

        private bool _orderedView;

        private bool _paged;

        private bool _personalView;

        private string _propertiesXml;

        private bool _readOnlyView;

        private bool _recurrenceRowset;

        private bool _requiresClientIntegration;

        private uint _rowLimit;

        private string _rowLimitExceeded;

        private string _serverRelativeUrl;

        private string _styleId;

        private bool _threaded;

        private string _title;

        private string _toolbarTemplateName;

        private string _toolbarType;

        private string _type;

        private string _url;

        /// <summary>
        /// Defaults to "2" for objects built through a constructor; no code here reads or changes
        /// it otherwise.
        /// </summary>
        private string _aggregationsStatus = "2";

        public SPHandlerView()
        {
        }

        /// <summary>
        /// Throws NullReferenceException, not an argument exception, when id is Guid.Empty. The
        /// viewFields list is kept by reference, not copied, so the editing methods below also
        /// change the caller's list.
        /// </summary>
        public SPHandlerView(string displayName, Guid id, List<string> viewFields, string baseViewId)
        {
            if (id == Guid.Empty)
            {
                throw new NullReferenceException("ArgumentNullException: id");
            }
            Id = id;
            Title = displayName;
            ViewFields = viewFields;
            BaseViewID = baseViewId;
        }

        /// <summary>
        /// For each entry whose count n is at least 2 and whose key is in ViewFields, inserts n-1
        /// names after that field: the key plus one underscore, then two, and so on. Example:
        /// {"Title": 3} on [ID, Title, Body] gives [ID, Title, Title_, Title__, Body]. Calling it
        /// again inserts the copies again.
        /// </summary>
        public void DuplicatePropertyAppearencesInView(Dictionary<string, int> propertyNameToNumberOfPropertiesMappedTo)
        {
            foreach (KeyValuePair<string, int> kvp in propertyNameToNumberOfPropertiesMappedTo)
            {
                int indexOfKeyProp;
                List<string> appendedProperties;
                string appendedPropertyName;

                int numberOfPropertiesMappedToKey = kvp.Value;
                // Skips counts of 0, 1 or negative, so the do-while below always runs with at
                // least one copy to add.
                if (numberOfPropertiesMappedToKey < 2)
                {
                    continue;
                }
                string key = kvp.Key;

                if (!this.ViewFields.Contains(key))
                {
                    continue;
                }

                // Only the first occurrence of the key gets copies, placed right after it so the
                // original order is kept.
                indexOfKeyProp = this.ViewFields.IndexOf(key);
                appendedProperties = new List<string>(numberOfPropertiesMappedToKey - 1);
                int currentPrefix = 0;
                appendedPropertyName = "_";

                do
                {
                    appendedProperties.Add(key + appendedPropertyName);
                    appendedPropertyName += "_";
                    currentPrefix++;
                }
                while (currentPrefix < numberOfPropertiesMappedToKey - 1);
                this.ViewFields.InsertRange(indexOfKeyProp + 1, appendedProperties);
            }
        }

        public void ReplaceField(string originalField, string newField)
        {
            // Culture-sensitive, case-sensitive comparison. Identical names return at once, before
            // any list or string work.
            if (String.Compare(originalField, newField) == 0)
            {
                return;
            }

            bool viewContainsField = this.ViewFields.Contains(originalField);

            if (viewContainsField)
            {
                // IndexOf and Remove both act on the first occurrence, so the new name takes that
                // slot. Any later duplicates keep the old name.
                int index = this.ViewFields.IndexOf(originalField);
                this.ViewFields.Remove(originalField);
                this.ViewFields.Insert(index, newField);
            }

            // Only this exact spelling is replaced, with one space before the self-closing slash
            // and no other attributes. Other forms of the same reference are left alone.
            var originalStr = string.Format("<FieldRef Name=\"{0}\" />", originalField);
            var newStr = string.Format("<FieldRef Name=\"{0}\" />", newField);

            if (ViewData != null && ViewData.IndexOf(originalStr) != -1)
            {
                ViewData = ViewData.Replace(originalStr, newStr);
            }
            if (Query != null && Query.IndexOf(originalStr) != -1)
            {
                Query = Query.Replace(originalStr, newStr);
            }
            // Uses the backing field directly; this matches going through Aggregations, since that
            // property has no logic.
            if (_aggregations != null && _aggregations.IndexOf(originalStr) != -1)
            {
                _aggregations = _aggregations.Replace(originalStr, newStr);
            }
        }

        /// <summary>
        /// Removes the first occurrence from the list, then rewrites Query, aggregations and
        /// ViewData through the XML helper. Each fragment comes back unchanged when it does not
        /// mention the field. The Remove result is not used.
        /// </summary>
        public void RemoveField(string field)
        {
            if (ViewFields.Contains(field))
            {
                bool success = ViewFields.Remove(field);
            }

            Query = RemoveFieldFromXmlStringRepresentation(field, Query);
            _aggregations = RemoveFieldFromXmlStringRepresentation(field, _aggregations);
            ViewData = RemoveFieldFromXmlStringRepresentation(field, ViewData);
        }

        /// <summary>
        /// Returns the input unchanged when it is null, empty, or lacks the exact text FieldRef
        /// Name="x" with double quotes. Otherwise it parses the string as a whole document, which
        /// must have a single root element for LoadXml to accept it. It removes matching FieldRef
        /// elements and returns the re-serialized XML.
        /// </summary>
        public static string RemoveFieldFromXmlStringRepresentation(string fieldToRemove, string xmlStringRepresentation)
        {
            XmlNamespaceManager namespaceManager;
            XmlNodeList xmlNodeList;
            if (!string.IsNullOrEmpty(xmlStringRepresentation) && xmlStringRepresentation.Contains("FieldRef Name=\"" + fieldToRemove + "\""))
            {
                XmlDocument xmlDocument = new XmlDocument();
                namespaceManager = new XmlNamespaceManager(new NameTable());
                xmlDocument.LoadXml(xmlStringRepresentation);
                // The namespace URI "/" is bound to prefix asx. The first query therefore matches
                // only a FieldRef that is the root element and lies in that namespace.
                namespaceManager.AddNamespace("asx", "/");
                xmlNodeList = xmlDocument.SelectNodes("asx:FieldRef[@Name=\"" + fieldToRemove + "\"]", namespaceManager);
                // When that finds nothing, it falls back to FieldRef elements anywhere in the
                // document with no namespace. Any exception from the fallback is swallowed, which
                // leaves the empty first result.
                if (xmlNodeList != null && (xmlNodeList.Count == 0))
                {
                    try
                    {
                        xmlNodeList = xmlDocument.SelectNodes("//FieldRef[@Name=\"" + fieldToRemove + "\"]");
                    }
                    catch
                    {
                    }
                }
                if (xmlNodeList != null && xmlNodeList.Count > 0)
                {
                    foreach (object xmlNode in xmlNodeList)
                    {
                        XmlNode xmlNode1 = (XmlNode)xmlNode;
                        if (xmlNode1.ParentNode != null)
                        {
                            // A FieldRef that is its parent's only child takes the parent with it.
                            // For example, a sole FieldRef inside OrderBy removes the whole
                            // OrderBy. When the FieldRef is the root itself, its parent is the
                            // document and has no parent, so it stays.
                            if (xmlNode1.ParentNode.ParentNode != null && xmlNode1.ParentNode.ChildNodes.Count == 1)
                            {
                                xmlNode1.ParentNode.ParentNode.RemoveChild(xmlNode1.ParentNode);
                            }
                            else if (xmlNode1.ParentNode.ChildNodes.Count > 1)
                            {
                                xmlNode1.ParentNode.RemoveChild(xmlNode1);
                            }
                        }
                    }
                }
                // Re-serialization can change formatting and drop insignificant whitespace, even
                // when no node was removed.
                xmlStringRepresentation = xmlDocument.OuterXml;
            }
            return xmlStringRepresentation;
        }

        /// <summary>
        /// Returns every attribute except Name on the first FieldRef in ViewFieldsStr whose Name
        /// matches. For example, FieldRef Name="Title" Explicit="TRUE" yields [Explicit]. The list
        /// is empty when ViewFieldsStr is empty, the field is absent, or Name is its only
        /// attribute. The attributes still belong to a temporary document.
        /// </summary>
        public List<XmlAttribute> GetExtraAttributesOfField(string fieldName)
        {
            var attributesOfField = new List<XmlAttribute>();
            if (string.IsNullOrEmpty(ViewFieldsStr))
            {
                return attributesOfField;
            }

            XmlDocument xmlDocument = new XmlDocument();
            // Wrapping the text in a made-up element lets a string with several top-level FieldRef
            // elements parse as one fragment.
            XmlElement xmlElement = xmlDocument.CreateElement("TalnelioRoot");
            xmlElement.InnerXml = ViewFieldsStr;
            // fieldName is placed inside single quotes in the XPath, so only the first match is
            // examined.
            var fieldRef = xmlElement.SelectSingleNode(string.Format("FieldRef[@Name='{0}']", fieldName));

            // The break makes this loop run at most once; it acts as a null check.
            while (fieldRef != null)
            {
                if (fieldRef.Attributes != null && fieldRef.Attributes.Count > 1)
                {
                    foreach (XmlAttribute attribute in fieldRef.Attributes)
                    {
                        if (attribute.Name != "Name")
                        {
                            attributesOfField.Add(attribute);
                        }
                    }
                }
                break;
            }

            return attributesOfField;
        }

        public object Clone()
        {
            // Strings are immutable, so sharing them with the copy is harmless. The ViewFields
            // list is the one shared reference the code below replaces.
            SPHandlerView ret = (SPHandlerView)this.MemberwiseClone();

            // Recover original ViewFields because MemberwiseClone perform a shallow copy and thus uses the same
            // memory heap address the original used
            ret.ViewFields = new List<string>();

            foreach (string view in this.ViewFields)
            {
                ret.ViewFields.Add(view);
            }

            return ret;
        }

        #region Properties

        /// <summary>
        /// Serialized separately from ViewFields and not derived from it.
        /// </summary>
        [DataMember]
        public string ViewFieldsStr
        {
            get
            {
                return _viewFieldsStr;
            }
            set
            {
                _viewFieldsStr = value;
            }
        }

        [DataMember]
        public string Aggregations
        {
            get
            {
                return _aggregations;
            }
            set
            {
                _aggregations = value;
            }
        }

        [DataMember]
        public string AggregationsStatus
        {
            get
            {
                return _aggregationsStatus;
            }
            set
            {
                _aggregationsStatus = value;
            }
        }

        [DataMember]
        public string BaseViewID
        {
            get
            {
                return _baseViewId;
            }
            set
            {
                _baseViewId = value;
            }
        }

        [DataMember]
        public SPCalanderViewScope CalanderViewScope
        {
            get
            {
                return _calanderViewScope;
            }
            set
            {
                _calanderViewScope = value;
            }
        }

        [DataMember]
        public string ContentTypeId
        {
            get
            {
                return _contentTypeId;
            }
            set
            {
                _contentTypeId = value;
            }
        }

        [DataMember]
        public string ContentTypeName
        {
            get
            {
                return _contentTypeName;
            }
            set
            {
                _contentTypeName = value;
            }
        }

        [DataMember]
        public bool DefaultView
        {
            get
            {
                return _defaultView;
            }
            set
            {
                _defaultView = value;
            }
        }

        [DataMember]
        public bool DefaultViewForContentType
        {
            get
            {
                return _defaultViewForContentType;
            }
            set
            {
                _defaultViewForContentType = value;
            }
        }

        [DataMember]
        public bool EditorModified
        {
            get
            {
                return _editorModified;
            }
            set
            {
                _editorModified = value;
            }
        }

        [DataMember]
        public string Formats
        {
            get
            {
                return _formats;
            }
            set
            {
                _formats = value;
            }
        }

        [DataMember]
        public bool Hidden
        {
            get
            {
                return _hidden;
            }
            set
            {
                _hidden = value;
            }
        }

        /// <summary>
        /// Unlike the four-argument constructor, this setter accepts Guid.Empty.
        /// </summary>
        [DataMember]
        public Guid Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        [DataMember]
        public string ImageUrl
        {
            get
            {
                return _imageUrl;
            }
            set
            {
                _imageUrl = value;
            }
        }

        [DataMember]
        public bool IncludeRootFolder
        {
            get
            {
                return _includeRootFolder;
            }
            set
            {
                _includeRootFolder = value;
            }
        }

        [DataMember]
        public SPHandlerFileLevel Level
        {
            get
            {
                return _level;
            }
            set
            {
                _level = value;
            }
        }

        [DataMember]
        public bool MobileDefaultView
        {
            get
            {
                return _mobileDefaultView;
            }
            set
            {
                _mobileDefaultView = value;
            }
        }

        [DataMember]
        public bool MobileView
        {
            get
            {
                return _mobileView;
            }
            set
            {
                _mobileView = value;
            }
        }

        [DataMember]
        public string ModerationType
        {
            get
            {
                return _moderationType;
            }
            set
            {
                _moderationType = value;
            }
        }

        [DataMember]
        public string OpenApplicationExtension
        {
            get
            {
                return _openApplicationExtension;
            }
            set
            {
                _openApplicationExtension = value;
            }
        }

        [DataMember]
        public bool OrderedView
        {
            get
            {
                return _orderedView;
            }
            set
            {
                _orderedView = value;
            }
        }

        [DataMember]
        public bool Paged
        {
            get
            {
                return _paged;
            }
            set
            {
                _paged = value;
            }
        }

        [DataMember]
        public bool PersonalView
        {
            get
            {
                return _personalView;
            }
            set
            {
                _personalView = value;
            }
        }

        [DataMember]
        public string PropertiesXml
        {
            get
            {
                return _propertiesXml;
            }
            set
            {
                _propertiesXml = value;
            }
        }

        [DataMember]
        public string Query
        {
            get
            {
                return _query;
            }
            set
            {
                _query = value;
            }
        }

        [DataMember]
        public bool ReadOnlyView
        {
            get
            {
                return _readOnlyView;
            }
            set
            {
                _readOnlyView = value;
            }
        }

        [DataMember]
        public bool RecurrenceRowset
        {
            get
            {
                return _recurrenceRowset;
            }
            set
            {
                _recurrenceRowset = value;
            }
        }

        [DataMember]
        public bool RequiresClientIntegration
        {
            get
            {
                return _requiresClientIntegration;
            }
            set
            {
                _requiresClientIntegration = value;
            }
        }

        [DataMember]
        public uint RowLimit
        {
            get
            {
                return _rowLimit;
            }
            set
            {
                _rowLimit = value;
            }
        }

        [DataMember]
        public string RowLimitExceeded
        {
            get
            {
                return _rowLimitExceeded;
            }
            set
            {
                _rowLimitExceeded = value;
            }
        }

        [DataMember]
        public SPHandlerViewScope Scope
        {
            get
            {
                return _scope;
            }
            set
            {
                _scope = value;
            }
        }

        [DataMember]
        public string ServerRelativeUrl
        {
            get
            {
                return _serverRelativeUrl;
            }
            set
            {
                _serverRelativeUrl = value;
            }
        }

        [DataMember]
        public string StyleId
        {
            get
            {
                return _styleId;
            }
            set
            {
                _styleId = value;
            }
        }

        [DataMember]
        public bool Threaded
        {
            get
            {
                return _threaded;
            }
            set
            {
                _threaded = value;
            }
        }

        [DataMember]
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
            }
        }

        [DataMember]
        public string ToolbarTemplateName
        {
            get
            {
                return _toolbarTemplateName;
            }
            set
            {
                _toolbarTemplateName = value;
            }
        }

        [DataMember]
        public string ToolbarType
        {
            get
            {
                return _toolbarType;
            }
            set
            {
                _toolbarType = value;
            }
        }

        [DataMember]
        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        [DataMember]
        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
            }
        }

        [DataMember]
        public string ViewData
        {
            get
            {
                return _viewData;
            }
            set
            {
                _viewData = value;
            }
        }

        /// <summary>
        /// The setter stores the given list itself, and the editing methods mutate it in place.
        /// </summary>
        [DataMember]
        public List<string> ViewFields
        {
            get
            {
                return _viewFields;
            }
            set
            {
                _viewFields = value;
            }
        }

        [DataMember]
        public SPViewSource Source
        {
            get
            {
                return _source;
            }
            set
            {
                _source = value;
            }
        }
        #endregion
    }
}

// Stand-in for SharePoint Server's fields and content types (Microsoft.SharePoint SPField,
// SPFieldCollection, SPContentType): field definitions of a web or list kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security;

namespace Microsoft.SharePoint
{
    public enum SPFieldType
    {
        Invalid = 0,
        Integer = 1,
        Text = 2,
        Note = 3,
        DateTime = 4,
        Counter = 5,
        Choice = 6,
        Lookup = 7,
        Boolean = 8,
        Number = 9,
        Currency = 10,
        URL = 11,
        Computed = 12,
        Threading = 13,
        Guid = 14,
        MultiChoice = 15,
        GridChoice = 16,
        Calculated = 17,
        File = 18,
        Attachments = 19,
        User = 20,
        Recurrence = 21,
        CrossProjectLink = 22,
        ModStat = 23,
        Error = 24,
        ContentTypeId = 25,
        PageSeparator = 26,
        ThreadIndex = 27,
        WorkflowStatus = 28,
        AllDayEvent = 29,
        WorkflowEventType = 30
    }

    public partial class SPField
    {
        public SPField(SPFieldCollection fields, string fieldName)
            : this(fields, SPFieldType.Text.ToString(), fieldName)
        {
        }

        public SPField(SPFieldCollection fields, string typeName, string displayName)
        {
            ParentFields = fields;
            TypeAsString = typeName;
            Title = displayName;
            InternalName = displayName.Replace(" ", "_x0020_");
            StaticName = InternalName;
            Id = Guid.NewGuid();
        }

        internal SPFieldCollection ParentFields { get; set; }
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string InternalName { get; internal set; }
        public string StaticName { get; set; }
        public string TypeAsString { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public string DefaultValue { get; set; }
        public bool Hidden { get; set; }
        public bool ReadOnlyField { get; set; }
        public bool Required { get; set; }
        public bool Sealed { get; set; }
        public bool FromBaseType { get; set; }
        public bool CanBeDeleted { get { return !FromBaseType; } }
        public SPList ParentList { get { return ParentFields == null ? null : ParentFields.List; } }

        public SPFieldType Type
        {
            get
            {
                SPFieldType t;
                return Enum.TryParse(TypeAsString, out t) ? t : SPFieldType.Invalid;
            }
            set { TypeAsString = value.ToString(); }
        }

        private string _schemaXml;

        public virtual string SchemaXml
        {
            set { _schemaXml = value; }
            get
            {
                if (_schemaXml != null)
                    return _schemaXml;
                return string.Format("<Field ID=\"{{{0}}}\" Type=\"{1}\" Name=\"{2}\" StaticName=\"{3}\" DisplayName=\"{4}\" Hidden=\"{5}\" ReadOnly=\"{6}\" Required=\"{7}\" />",
                    Id.ToString().ToUpper(), SecurityElement.Escape(TypeAsString), SecurityElement.Escape(InternalName), SecurityElement.Escape(StaticName),
                    SecurityElement.Escape(Title), Hidden.ToString().ToUpper(), ReadOnlyField.ToString().ToUpper(), Required.ToString().ToUpper());
            }
        }

        public virtual object GetFieldValue(string value) { return value; }
        public virtual string GetFieldValueAsText(object value) { return Convert.ToString(value); }
        public virtual void Update() { }
        public virtual void Update(bool pushChangesToLists) { }
        public virtual void Delete() { if (ParentFields != null) ParentFields.Delete(InternalName); }
    }

    /// <summary>The fields of a web or of a list.</summary>
    public partial class SPFieldCollection : IEnumerable<SPField>
    {
        private readonly List<SPField> _fields = new List<SPField>();

        internal SPFieldCollection(SPList list, SPWeb web)
        {
            List = list;
            Web = web;
        }

        public SPList List { get; private set; }
        public SPWeb Web { get; private set; }
        public int Count { get { return _fields.Count; } }
        public SPField this[int index] { get { return _fields[index]; } }

        public SPField this[Guid id]
        {
            get
            {
                SPField field = _fields.FirstOrDefault(f => f.Id == id);
                if (field == null)
                    throw new ArgumentException("Value does not fall within the expected range.");
                return field;
            }
        }

        /// <summary>Finds a field by display name or internal name.</summary>
        public SPField this[string strDisplayName]
        {
            get
            {
                SPField field = FindByDisplayName(strDisplayName) ?? TryGetFieldByStaticName(strDisplayName);
                if (field == null)
                    throw new ArgumentException("Value does not fall within the expected range.");
                return field;
            }
        }

        internal SPField FindByDisplayName(string name)
        {
            return _fields.FirstOrDefault(f => string.Equals(f.Title, name, StringComparison.OrdinalIgnoreCase));
        }

        public SPField GetField(string strName) { return this[strName]; }

        public SPField GetFieldByInternalName(string strName)
        {
            SPField field = _fields.FirstOrDefault(f => string.Equals(f.InternalName, strName, StringComparison.OrdinalIgnoreCase));
            if (field == null)
                throw new ArgumentException("Value does not fall within the expected range.");
            return field;
        }

        public SPField TryGetFieldByStaticName(string staticName)
        {
            return _fields.FirstOrDefault(f => string.Equals(f.InternalName, staticName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(f.StaticName, staticName, StringComparison.OrdinalIgnoreCase));
        }

        public bool ContainsField(string fieldName)
        {
            return FindByDisplayName(fieldName) != null || TryGetFieldByStaticName(fieldName) != null;
        }

        public bool Contains(Guid id) { return _fields.Any(f => f.Id == id); }

        /// <summary>Adds a field and returns its internal name.</summary>
        public string Add(string strDisplayName, SPFieldType type, bool bRequired)
        {
            var field = new SPField(this, type.ToString(), strDisplayName) { Required = bRequired };
            return Add(field);
        }

        public string Add(SPField field)
        {
            if (TryGetFieldByStaticName(field.InternalName) != null)
                throw new SPException("A duplicate field name \"" + field.InternalName + "\" was found.");
            field.ParentFields = this;
            _fields.Add(field);
            return field.InternalName;
        }

        /// <summary>Adds a field from its schema XML (a Field element) and returns its internal name.</summary>
        public string AddFieldAsXml(string strXml)
        {
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml(strXml);
            var e = doc.DocumentElement;
            string name = e.GetAttribute("Name");
            string display = e.GetAttribute("DisplayName");
            var field = new SPField(this, e.GetAttribute("Type"), string.IsNullOrEmpty(display) ? name : display);
            if (!string.IsNullOrEmpty(name))
                field.InternalName = field.StaticName = name;
            Guid id;
            if (Guid.TryParse(e.GetAttribute("ID"), out id))
                field.Id = id;
            field.Hidden = string.Equals(e.GetAttribute("Hidden"), "TRUE", StringComparison.OrdinalIgnoreCase);
            field.Required = string.Equals(e.GetAttribute("Required"), "TRUE", StringComparison.OrdinalIgnoreCase);
            return Add(field);
        }

        public string AddFieldAsXml(string schemaXml, bool addToDefaultView, SPAddFieldOptions op)
        {
            return AddFieldAsXml(schemaXml);
        }

        internal void AddExisting(SPField field) { _fields.Add(field); }

        public void Delete(string strName)
        {
            _fields.RemoveAll(f => string.Equals(f.InternalName, strName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The fields every list starts with.</summary>
        internal void AddStandardFields()
        {
            AddBase("ID", "ID", SPFieldType.Counter, true);
            AddBase("Title", "Title", SPFieldType.Text, false);
            AddBase("Created", "Created", SPFieldType.DateTime, true);
            AddBase("Modified", "Modified", SPFieldType.DateTime, true);
            AddBase("Author", "Created By", SPFieldType.User, true);
            AddBase("Editor", "Modified By", SPFieldType.User, true);
            AddBase("FileLeafRef", "Name", SPFieldType.File, false);
            AddBase("FileRef", "URL Path", SPFieldType.Lookup, true);
            AddBase("FSObjType", "Item Type", SPFieldType.Lookup, true);
            AddBase("ContentType", "Content Type", SPFieldType.Computed, true);
            AddBase("Attachments", "Attachments", SPFieldType.Attachments, false);
            AddBase("ContentTypeId", "Content Type ID", SPFieldType.ContentTypeId, true);
            AddBase("MetaInfo", "Property Bag", SPFieldType.Lookup, true);
            AddBase("_ModerationStatus", "Approval Status", SPFieldType.ModStat, true);
        }

        private static readonly Dictionary<string, Guid> BuiltInIds = new Dictionary<string, Guid>
        {
            { "Author", SPBuiltInFieldId.Author },
            { "Modified", SPBuiltInFieldId.Modified },
            { "Created", SPBuiltInFieldId.Created },
            { "Editor", SPBuiltInFieldId.Editor },
            { "ContentTypeId", SPBuiltInFieldId.ContentTypeId },
            { "MetaInfo", SPBuiltInFieldId.MetaInfo },
            { "_ModerationStatus", SPBuiltInFieldId.WorkflowStatus }
        };

        private void AddBase(string internalName, string title, SPFieldType type, bool readOnly)
        {
            var field = new SPField(this, type.ToString(), title) { ReadOnlyField = readOnly, FromBaseType = true };
            Guid id;
            if (BuiltInIds.TryGetValue(internalName, out id))
                field.Id = id;
            field.InternalName = field.StaticName = internalName;
            _fields.Add(field);
        }

        public IEnumerator<SPField> GetEnumerator() { return _fields.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    [Flags]
    public enum SPAddFieldOptions
    {
        Default = 0,
        AddToDefaultContentType = 1,
        AddToNoContentType = 2,
        AddToAllContentTypes = 4,
        AddFieldInternalNameHint = 8,
        AddFieldToDefaultView = 16,
        AddFieldCheckDisplayName = 32
    }

    public struct SPContentTypeId
    {
        private readonly string _id;

        public SPContentTypeId(string id) { _id = id; }

        public static SPContentTypeId Empty { get { return new SPContentTypeId(""); } }
        public bool IsChildOf(SPContentTypeId id) { return _id != null && id._id != null && _id.StartsWith(id._id, StringComparison.OrdinalIgnoreCase); }
        public SPContentTypeId Parent { get { return new SPContentTypeId(_id.Length > 4 ? _id.Substring(0, _id.Length - 2) : _id); } }
        public override string ToString() { return _id ?? ""; }
        public override bool Equals(object obj) { return obj is SPContentTypeId && string.Equals(ToString(), obj.ToString(), StringComparison.OrdinalIgnoreCase); }
        public override int GetHashCode() { return ToString().ToUpperInvariant().GetHashCode(); }
        public static bool operator ==(SPContentTypeId a, SPContentTypeId b) { return a.Equals(b); }
        public static bool operator !=(SPContentTypeId a, SPContentTypeId b) { return !a.Equals(b); }
    }

    public partial class SPContentType
    {
        /// <summary>A new content type that inherits from parentContentType.</summary>
        public SPContentType(SPContentType parentContentType, SPContentTypeCollection collection, string name)
            : this(parentContentType.Id + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant(), name, collection.List ?? parentContentType.ParentList)
        {
            Parent = parentContentType;
            foreach (SPFieldLink link in parentContentType.FieldLinks)
                FieldLinks.Add(link);
        }

        public SPContentType(string id, string name, SPList list)
        {
            Id = new SPContentTypeId(id);
            Name = name;
            ParentList = list;
        }

        public SPContentTypeId Id { get; private set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public bool Hidden { get; set; }
        public bool ReadOnly { get; set; }
        public bool Sealed { get; set; }
        public SPList ParentList { get; private set; }
        /// <summary>The fields the content type links to, from its list or web.</summary>
        public SPFieldCollection Fields
        {
            get
            {
                var fields = new SPFieldCollection(ParentList, ParentList == null ? null : ParentList.ParentWeb);
                SPFieldCollection source = ParentList == null ? null : ParentList.Fields;
                if (source != null)
                    foreach (SPFieldLink link in FieldLinks)
                        if (source.Contains(link.Id))
                            fields.AddExisting(source[link.Id]);
                return fields;
            }
        }
        public void Update() { }
        public void Update(bool updateChildren) { }
    }

    public partial class SPContentTypeCollection : IEnumerable<SPContentType>
    {
        private readonly List<SPContentType> _types = new List<SPContentType>();

        /// <summary>The list whose content types these are; null for a web's.</summary>
        internal SPList List;

        public int Count { get { return _types.Count; } }
        public SPContentType this[int index] { get { return _types[index]; } }
        public SPContentType this[string name] { get { return _types.FirstOrDefault(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase)); } }
        public SPContentType this[SPContentTypeId id] { get { return _types.FirstOrDefault(t => t.Id == id); } }

        public SPContentType Add(SPContentType contentType)
        {
            // A list holds its own copy of a site content type, a child of it.
            if (List != null && contentType.ParentList != List)
                contentType = new SPContentType(contentType, this, contentType.Name);
            _types.Add(contentType);
            return contentType;
        }

        /// <summary>Deletes the content type; a list's leaves its folder's New menu order too.</summary>
        public void Delete(SPContentTypeId id)
        {
            _types.RemoveAll(t => t.Id == id);
            if (List != null)
                List.RootFolder.UniqueContentTypeOrder = List.RootFolder.UniqueContentTypeOrder.Where(t => t.Id != id).ToList();
        }

        public IEnumerator<SPContentType> GetEnumerator() { return _types.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

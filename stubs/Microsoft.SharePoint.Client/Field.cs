// Stand-in for SharePoint Online's client object model: fields, content types and views kept in
// memory. A field keeps its schema XML; its properties read and write that schema's attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>The state one field has, shared by every typed view of it (Field, TaxonomyField, ... through CastTo).</summary>
    [Serializable]
    internal class FieldCore
    {
        [NonSerialized] public XElement Schema;
        public Web Web;
        public List List;
        private string _schemaXml;

        /// <summary>The schema is kept in the shared tenant file as its XML text.</summary>
        [System.Runtime.Serialization.OnSerializing]
        private void KeepSchema(System.Runtime.Serialization.StreamingContext context) { _schemaXml = Schema.ToString(SaveOptions.DisableFormatting); }

        [System.Runtime.Serialization.OnDeserialized]
        private void ReadSchema(System.Runtime.Serialization.StreamingContext context) { Schema = XElement.Parse(_schemaXml); }
    }

    [Serializable]
    public class Field : ClientObject
    {
        internal FieldCore Core;

        internal Field() { }

        internal static Field Create(Web web, List list, XElement schema)
        {
            var type = (string)schema.Attribute("Type") ?? "Text";
            Field field;
            if (type.StartsWith("TaxonomyFieldType", StringComparison.Ordinal)) field = new Taxonomy.TaxonomyField();
            else if (type == "Lookup" || type == "LookupMulti") field = new FieldLookup();
            else if (type == "User" || type == "UserMulti") field = new FieldUser();
            else if (type == "Choice") field = new FieldChoice();
            else if (type == "MultiChoice") field = new FieldMultiChoice();
            else if (type == "Number") field = new FieldNumber();
            else if (type == "DateTime") field = new FieldDateTime();
            else if (type == "Calculated") field = new FieldCalculated();
            else if (type == "Note") field = new FieldMultiLineText();
            else if (type == "URL") field = new FieldUrl();
            else field = new Field();
            field.Core = new FieldCore { Schema = schema, Web = web, List = list };
            return field;
        }

        internal Field CopyTo(Web web, List list)
        {
            var field = Create(web, list, new XElement(Core.Schema));
            field.Core.Schema.SetAttributeValue("SourceID", list.Id.ToString("B"));
            return field;
        }

        internal T As<T>() where T : Field
        {
            var typed = (T)Activator.CreateInstance(typeof(T), true);
            typed.Core = Core;
            typed.Context = Context;
            return typed;
        }

        internal string Attr(string name) { return (string)Core.Schema.Attribute(name); }
        internal void SetAttr(string name, object value) { Core.Schema.SetAttributeValue(name, value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture)); }
        internal bool BoolAttr(string name) { return string.Equals(Attr(name), "TRUE", StringComparison.OrdinalIgnoreCase); }
        internal void SetBool(string name, bool value) { SetAttr(name, value ? "TRUE" : "FALSE"); }

        public Guid Id { get { var id = Attr("ID"); return string.IsNullOrEmpty(id) ? Guid.Empty : new Guid(id); } }
        public string InternalName { get { return Attr("Name"); } }
        public string StaticName { get { return Attr("StaticName") ?? InternalName; } set { SetAttr("StaticName", value); } }
        public string EntityPropertyName { get { return InternalName; } }
        public string Title { get { return Attr("DisplayName") ?? InternalName; } set { SetAttr("DisplayName", value); } }
        public string TypeAsString { get { return Attr("Type"); } set { Core.Schema.SetAttributeValue("Type", value); } }
        public string TypeShortDescription { get { return TypeAsString; } }
        public string Direction { get { return Attr("Direction") ?? "none"; } set { Core.Schema.SetAttributeValue("Direction", value); } }
        public string TypeDisplayName { get { return TypeAsString; } }
        public FieldType FieldTypeKind
        {
            get { FieldType kind; return Enum.TryParse(TypeAsString == "UserMulti" ? "User" : TypeAsString == "LookupMulti" ? "Lookup" : TypeAsString, out kind) ? kind : FieldType.Invalid; }
            set { SetAttr("Type", value.ToString()); }
        }
        public string Group { get { return Attr("Group"); } set { SetAttr("Group", value); } }
        public string Description { get { return Attr("Description"); } set { SetAttr("Description", value); } }
        public string DefaultValue
        {
            get { var d = Core.Schema.Element("Default"); return d == null ? null : d.Value; }
            set { Core.Schema.SetElementValue("Default", value); }
        }
        public bool Required { get { return BoolAttr("Required"); } set { SetBool("Required", value); } }
        public bool Hidden { get { return BoolAttr("Hidden"); } set { SetBool("Hidden", value); } }
        public bool ReadOnlyField { get { return BoolAttr("ReadOnly"); } set { SetBool("ReadOnly", value); } }
        public bool Sealed { get { return BoolAttr("Sealed"); } set { SetBool("Sealed", value); } }
        public bool Indexed { get { return BoolAttr("Indexed"); } set { SetBool("Indexed", value); } }
        public bool EnforceUniqueValues { get { return BoolAttr("EnforceUniqueValues"); } set { SetBool("EnforceUniqueValues", value); } }
        public bool CanBeDeleted { get { return !BoolAttr("Sealed") && !BoolAttr("FromBaseType"); } }
        public bool FromBaseType { get { return BoolAttr("FromBaseType"); } }
        public bool Sortable { get { return true; } }
        public bool Filterable { get { return true; } }
        public string Scope { get { return Core.List != null ? Core.List.RootFolder.ServerRelativeUrl : Core.Web.ServerRelativeUrl; } }
        public string ValidationFormula { get { return Attr("ValidationFormula"); } set { SetAttr("ValidationFormula", value); } }
        public string ValidationMessage { get { return Attr("ValidationMessage"); } set { SetAttr("ValidationMessage", value); } }
        public string SchemaXml { get { return Core.Schema.ToString(SaveOptions.DisableFormatting); } set { Core.Schema = XElement.Parse(value); } }
        public string SchemaXmlWithResourceTokens { get { return SchemaXml; } }

        public void Update() { }
        public void UpdateAndPushChanges(bool pushChangesToLists) { }

        public void DeleteObject()
        {
            if (Core.List != null) Core.List.Fields.Items.RemoveAll(f => f.Core == Core);
            else Core.Web.Fields.Items.RemoveAll(f => f.Core == Core);
        }

        public void SetShowInDisplayForm(bool value) { SetBool("ShowInDisplayForm", value); }
        public void SetShowInEditForm(bool value) { SetBool("ShowInEditForm", value); }
        public void SetShowInNewForm(bool value) { SetBool("ShowInNewForm", value); }
    }

    [Serializable]
    public class FieldLookup : Field
    {
        public string LookupList { get { return Attr("List"); } set { SetAttr("List", value); } }
        public string LookupField { get { return Attr("ShowField"); } set { SetAttr("ShowField", value); } }
        public Guid LookupWebId { get { var w = Attr("WebId"); return string.IsNullOrEmpty(w) ? Guid.Empty : new Guid(w); } set { SetAttr("WebId", value.ToString()); } }
        public bool AllowMultipleValues { get { return BoolAttr("Mult"); } set { SetBool("Mult", value); } }
        public bool IsRelationship { get { return true; } }
    }

    [Serializable]
    public class FieldUser : FieldLookup
    {
        public bool AllowDisplay { get { return true; } }
        public bool Presence { get { return BoolAttr("Presence"); } set { SetBool("Presence", value); } }
        public int SelectionGroup { get { int g; return int.TryParse(Attr("UserSelectionScope"), out g) ? g : 0; } set { SetAttr("UserSelectionScope", value); } }
        public FieldUserSelectionMode SelectionMode
        {
            get { return Attr("UserSelectionMode") == "PeopleAndGroups" ? FieldUserSelectionMode.PeopleAndGroups : FieldUserSelectionMode.PeopleOnly; }
            set { SetAttr("UserSelectionMode", value.ToString()); }
        }
    }

    public enum FieldUserSelectionMode { PeopleOnly = 0, PeopleAndGroups = 1 }

    [Serializable]
    public class FieldMultiChoice : Field
    {
        public string[] Choices
        {
            get { var c = Core.Schema.Element("CHOICES"); return c == null ? new string[0] : c.Elements("CHOICE").Select(e => e.Value).ToArray(); }
            set { Core.Schema.SetElementValue("CHOICES", null); Core.Schema.Add(new XElement("CHOICES", value.Select(v => new XElement("CHOICE", v)))); }
        }
        public bool FillInChoice { get { return BoolAttr("FillInChoice"); } set { SetBool("FillInChoice", value); } }
    }

    [Serializable]
    public class FieldChoice : FieldMultiChoice { }

    [Serializable]
    public class FieldNumber : Field
    {
        public double MinimumValue { get { double v; return double.TryParse(Attr("Min"), NumberStyles.Any, CultureInfo.InvariantCulture, out v) ? v : double.MinValue; } set { SetAttr("Min", value); } }
        public double MaximumValue { get { double v; return double.TryParse(Attr("Max"), NumberStyles.Any, CultureInfo.InvariantCulture, out v) ? v : double.MaxValue; } set { SetAttr("Max", value); } }
    }

    [Serializable]
    public class FieldDateTime : Field
    {
        public DateTimeFieldFormatType DisplayFormat
        {
            get { return Attr("Format") == "DateOnly" ? DateTimeFieldFormatType.DateOnly : DateTimeFieldFormatType.DateTime; }
            set { SetAttr("Format", value.ToString()); }
        }
    }

    public enum DateTimeFieldFormatType { DateOnly = 0, DateTime = 1 }

    [Serializable]
    public class FieldCalculated : Field
    {
        public string Formula { get { var f = Core.Schema.Element("Formula"); return f == null ? null : f.Value; } set { Core.Schema.SetElementValue("Formula", value); } }
        public FieldType OutputType { get { FieldType t; return Enum.TryParse(Attr("ResultType"), out t) ? t : FieldType.Text; } set { SetAttr("ResultType", value.ToString()); } }
    }

    [Serializable]
    public class FieldMultiLineText : Field
    {
        public bool RichText { get { return BoolAttr("RichText"); } set { SetBool("RichText", value); } }
        public int NumberOfLines { get { int n; return int.TryParse(Attr("NumLines"), out n) ? n : 6; } set { SetAttr("NumLines", value); } }
        public bool AppendOnly { get { return BoolAttr("AppendOnly"); } set { SetBool("AppendOnly", value); } }
    }

    [Serializable]
    public class FieldUrl : Field
    {
        public UrlFieldFormatType DisplayFormat { get { return Attr("Format") == "Image" ? UrlFieldFormatType.Image : UrlFieldFormatType.Hyperlink; } set { SetAttr("Format", value.ToString()); } }
    }

    public enum UrlFieldFormatType { Hyperlink = 0, Image = 1 }

    [Serializable]
    public class FieldLookupValue : ClientValueObject
    {
        public int LookupId { get; set; }
        public string LookupValue { get; set; }
    }

    [Serializable]
    public class FieldUserValue : FieldLookupValue
    {
        public string Email { get; set; }
        public static FieldUserValue FromUser(string userName) { return new FieldUserValue { LookupValue = userName }; }
    }

    [Serializable]
    public class FieldUrlValue : ClientValueObject
    {
        public string Url { get; set; }
        public string Description { get; set; }
    }

    [Serializable]
    public class FieldCollection : ClientObjectCollection<Field>
    {
        private readonly Web _web;
        private readonly List _list;

        internal FieldCollection(Web web, List list) { _web = web; _list = list; }

        /// <summary>Adds a field from its schema XML. The internal name comes from DisplayName (from Name with AddFieldInternalNameHint, as the host takes it), made unique with a number; a list field of the same ID as a site column takes the site column's schema.</summary>
        public Field AddFieldAsXml(string schemaXml, bool addToDefaultView, AddFieldOptions options)
        {
            var schema = XElement.Parse(schemaXml);
            var name = (string)schema.Attribute("Name") ?? (string)schema.Attribute("StaticName") ?? (string)schema.Attribute("DisplayName");
            if (string.IsNullOrEmpty(name)) throw new ServerException("The field has no name.", "System.ArgumentException");
            if ((options & AddFieldOptions.AddFieldInternalNameHint) == 0 || schema.Attribute("Name") == null)
                name = XmlConvertName((string)schema.Attribute("DisplayName") ?? name);
            var id = (string)schema.Attribute("ID");
            if (!string.IsNullOrEmpty(id) && Items.Any(f => f.Id == new Guid(id)))
                throw new ServerException("A duplicate field name \"" + name + "\" was found.", "Microsoft.SharePoint.SPDuplicateNameException");
            var unique = name;
            for (var n = 1; Items.Any(f => string.Equals(f.InternalName, unique, StringComparison.OrdinalIgnoreCase)); n++) unique = name + n;
            schema.SetAttributeValue("Name", unique);
            if (schema.Attribute("StaticName") == null) schema.SetAttributeValue("StaticName", unique);
            if (schema.Attribute("DisplayName") == null) schema.SetAttributeValue("DisplayName", name);
            if (string.IsNullOrEmpty(id)) schema.SetAttributeValue("ID", Guid.NewGuid().ToString("B"));
            if (_list != null) schema.SetAttributeValue("SourceID", _list.Id.ToString("B"));
            var field = Field.Create(_web, _list, schema);
            Items.Add(field);
            if (_list != null && addToDefaultView && _list.DefaultView != null) _list.DefaultView.ViewFields.Add(unique);
            return field;
        }

        private static string XmlConvertName(string displayName)
        {
            return System.Xml.XmlConvert.EncodeLocalName(displayName.Replace(" ", "_x0020_")).Replace("_x005F_x0020_", "_x0020_");
        }

        /// <summary>Adds an existing site column to a list.</summary>
        public Field Add(Field field)
        {
            if (Items.Any(f => f.Id == field.Id)) return Items.First(f => f.Id == field.Id);
            var copy = _list != null ? field.CopyTo(_web, _list) : field;
            Items.Add(copy);
            return copy;
        }

        public Field GetByInternalNameOrTitle(string strName)
        {
            var field = Items.FirstOrDefault(f => string.Equals(f.InternalName, strName, StringComparison.Ordinal))
                        ?? Items.FirstOrDefault(f => string.Equals(f.Title, strName, StringComparison.OrdinalIgnoreCase));
            if (field == null) throw new ServerException("Column '" + strName + "' does not exist. It may have been deleted by another user.", "System.ArgumentException");
            return field;
        }

        public Field GetByTitle(string title)
        {
            var field = Items.FirstOrDefault(f => string.Equals(f.Title, title, StringComparison.OrdinalIgnoreCase));
            if (field == null) throw new ServerException("Column '" + title + "' does not exist.", "System.ArgumentException");
            return field;
        }

        public Field GetById(Guid id)
        {
            var field = Items.FirstOrDefault(f => f.Id == id);
            if (field == null) throw new ServerException("Invalid field name. {" + id + "}", "System.ArgumentException");
            return field;
        }
    }

    /// <summary>The fields every stand-in site collection starts with.</summary>
    internal static class BuiltInFields
    {
        private static readonly string[][] Defs =
        {
            new[] { "1d22ea11-1e32-424e-89ab-9fedbadb6ce1", "ID", "ID", "Counter" },
            new[] { "fa564e0f-0c70-4ab9-b863-0177e6ddd247", "Title", "Title", "Text" },
            new[] { "8c06beca-0777-48f7-91c7-6da68bc07b69", "Created", "Created", "DateTime" },
            new[] { "28cf69c5-fa48-462a-b5cd-27b6f9d2bd5f", "Modified", "Modified", "DateTime" },
            new[] { "1df5e554-ec7e-46a6-901d-d85a3881cb18", "Author", "Created By", "User" },
            new[] { "d31655d1-1d5b-4511-95a1-7a09e9b75bf2", "Editor", "Modified By", "User" },
            new[] { "03e45e84-1992-4d42-9116-26f756012634", "ContentTypeId", "Content Type ID", "ContentTypeId" },
            new[] { "c042a256-787d-4a6f-8a8a-cf6ab767f12d", "ContentType", "Content Type", "Computed" },
            new[] { "8553196d-ec8d-4564-9861-3dbe931050c8", "FileLeafRef", "Name", "File" },
            new[] { "94f89715-e097-4e8b-ba79-ea02aa8b7adb", "FileRef", "URL Path", "Lookup" },
            new[] { "56605df6-8fa1-47e4-a04c-5b384d59609f", "FileDirRef", "Path", "Lookup" },
            new[] { "30bb605f-5bae-48fe-b4e3-1f81d9772af9", "FSObjType", "Item Type", "Lookup" },
            new[] { "dce8262a-3ae9-45aa-aab4-83bd75fb738a", "_UIVersionString", "Version", "Text" },
            new[] { "67df98f4-9dec-48ff-a553-29bece9c5bf4", "Attachments", "Attachments", "Attachments" },
            new[] { "8fca95c0-9b7d-456f-8dae-b41ee2728b85", "File_x0020_Size", "File Size", "Lookup" },
            new[] { "78a07ba4-bda8-4357-9e0f-580d64487583", "FileSizeDisplay", "File Size", "Computed" },
            new[] { "23f27201-bee3-471e-b2e7-b64fd8b7ca38", "TaxKeyword", "Enterprise Keywords", "TaxonomyFieldTypeMulti" },
        };

        internal static void AddTo(FieldCollection fields)
        {
            foreach (var d in Defs)
            {
                var schema = new XElement("Field", new XAttribute("ID", "{" + d[0] + "}"), new XAttribute("Name", d[1]), new XAttribute("StaticName", d[1]),
                    new XAttribute("DisplayName", d[2]), new XAttribute("Type", d[3]), new XAttribute("Group", "_Hidden"));
                if (d[1] != "Title" && d[1] != "TaxKeyword") schema.SetAttributeValue("ReadOnly", "TRUE");
                // The list base type's own fields, as SharePoint's schemas mark them (the keywords column comes from a feature).
                if (d[1] != "TaxKeyword") schema.SetAttributeValue("FromBaseType", "TRUE");
                if (d[3] == "TaxonomyFieldTypeMulti") schema.SetAttributeValue("Mult", "TRUE");
                fields.Items.Add(Field.Create(null, null, schema));
            }
        }
    }

    [Serializable]
    public class ContentType : ClientObject
    {
        private readonly List _list;

        internal ContentType(string id, string name, string group, List list)
        {
            StringId = id;
            Name = name;
            Group = group;
            _list = list;
            FieldLinks = new FieldLinkCollection();
        }

        public ContentTypeId Id { get { return new ContentTypeId(StringId); } }
        public string StringId { get; private set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public bool Hidden { get; set; }
        public bool ReadOnly { get; set; }
        public bool Sealed { get; set; }
        public string DocumentTemplate { get; set; }
        public string DisplayFormTemplateName { get; set; }
        public string DisplayFormUrl { get; set; }
        public string EditFormTemplateName { get; set; }
        public string EditFormUrl { get; set; }
        public string NewFormTemplateName { get; set; }
        public string NewFormUrl { get; set; }
        public string Scope { get { return _list != null ? _list.RootFolder.ServerRelativeUrl : "/"; } }
        public string DocumentTemplateUrl { get { return DocumentTemplate; } }
        public string SchemaXml { get { return new XElement("ContentType", new XAttribute("ID", StringId), new XAttribute("Name", Name ?? string.Empty)).ToString(); } }
        public FieldLinkCollection FieldLinks { get; private set; }
        public ContentType Parent { get; internal set; }

        public FieldCollection Fields
        {
            get
            {
                var fields = new FieldCollection(null, _list);
                var source = _list != null ? (IEnumerable<Field>)_list.Fields : FieldLinks.Select(l => l.Field).Where(f => f != null);
                fields.Items.AddRange(source.Where(f => FieldLinks.Any(l => l.Id == f.Id) || f.InternalName == "Title"));
                return fields;
            }
        }

        internal ContentType CopyTo(List list)
        {
            var ct = new ContentType(StringId + "00" + list.Id.ToString("N").ToUpperInvariant(), Name, Group, list) { Description = Description, Parent = this };
            foreach (var link in FieldLinks) ct.FieldLinks.Items.Add(link);
            return ct;
        }

        public void Update(bool updateChildren) { }
        public void DeleteObject() { if (_list != null) _list.ContentTypes.Items.Remove(this); }
    }

    public class ContentTypeCreationInformation
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public ContentType ParentContentType { get; set; }
    }

    [Serializable]
    public class ContentTypeCollection : ClientObjectCollection<ContentType>
    {
        private readonly Web _web;
        private readonly List _list;
        internal ContentTypeCollection(Web web, List list) { _web = web; _list = list; }

        internal void AddBuiltIn()
        {
            Items.Add(new ContentType("0x01", "Item", "List Content Types", null));
            Items.Add(new ContentType("0x0101", "Document", "Document Content Types", null));
            Items.Add(new ContentType("0x0120", "Folder", "Folder Content Types", null));
            Items.Add(new ContentType("0x012002", "Discussion", "Folder Content Types", null));
        }

        public ContentType Add(ContentTypeCreationInformation parameters)
        {
            var id = parameters.Id ?? (parameters.ParentContentType != null ? parameters.ParentContentType.StringId : "0x01") + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant();
            if (Items.Any(c => c.StringId == id || string.Equals(c.Name, parameters.Name, StringComparison.OrdinalIgnoreCase)))
                throw new ServerException("A duplicate content type \"" + parameters.Name + "\" was found.", "Microsoft.SharePoint.SPException");
            var ct = new ContentType(id, parameters.Name, parameters.Group, _list) { Description = parameters.Description, Parent = parameters.ParentContentType };
            Items.Add(ct);
            return ct;
        }

        public ContentType AddExistingContentType(ContentType contentType)
        {
            if (_list == null) { Items.Add(contentType); return contentType; }
            var ct = contentType.CopyTo(_list);
            Items.Add(ct);
            return ct;
        }

        public ContentType GetById(string contentTypeId) { return Items.FirstOrDefault(c => c.StringId == contentTypeId); }
    }

    [Serializable]
    public class FieldLink : ClientObject
    {
        internal Field Field;
        public Guid Id { get; internal set; }
        public string Name { get; internal set; }
        public bool Hidden { get; set; }
        public bool Required { get; set; }
        public void DeleteObject() { }
    }

    public class FieldLinkCreationInformation
    {
        public Field Field { get; set; }
    }

    [Serializable]
    public class FieldLinkCollection : ClientObjectCollection<FieldLink>
    {
        public FieldLink Add(FieldLinkCreationInformation parameters)
        {
            var link = Items.FirstOrDefault(l => l.Id == parameters.Field.Id);
            if (link != null) return link;
            link = new FieldLink { Field = parameters.Field, Id = parameters.Field.Id, Name = parameters.Field.InternalName };
            Items.Add(link);
            return link;
        }

        public FieldLink GetById(Guid id) { return Items.FirstOrDefault(l => l.Id == id); }
        public void Reorder(string[] internalNames) { Items.Sort((a, b) => Array.IndexOf(internalNames, a.Name).CompareTo(Array.IndexOf(internalNames, b.Name))); }
    }

    [Serializable]
    public class View : ClientObject
    {
        private readonly List _list;
        internal View(List list) { _list = list; Id = Guid.NewGuid(); ViewFields = new ViewFieldCollection(); }

        public Guid Id { get; private set; }
        public string Title { get; set; }
        public bool DefaultView { get; set; }
        public bool Hidden { get; set; }
        public bool PersonalView { get; internal set; }
        public string ViewQuery { get; set; }
        public uint RowLimit { get; set; }
        public bool Paged { get; set; }
        public ViewScope Scope { get; set; }
        public string ViewType { get; internal set; }
        public string JSLink { get; set; }
        public bool ReadOnlyView { get; internal set; }
        public string BaseViewId { get; internal set; }
        public bool MobileView { get; set; }
        public bool MobileDefaultView { get; set; }
        public bool IncludeRootFolder { get; set; }
        public bool EditorModified { get; set; }
        public bool DefaultViewForContentType { get; set; }
        public string ViewData { get; set; }
        public string Formats { get; set; }
        public string Aggregations { get; set; }
        public string AggregationsStatus { get; set; }
        public string ServerRelativeUrl { get { return _list.RootFolder.ServerRelativeUrl + (_list.BaseType == BaseType.DocumentLibrary ? "/Forms/" : "/") + (Title ?? "View").Replace(" ", string.Empty) + ".aspx"; } }
        public ViewFieldCollection ViewFields { get; private set; }
        public string HtmlSchemaXml { get { return new XElement("View", new XAttribute("Name", Id.ToString("B")), new XAttribute("DisplayName", Title ?? string.Empty)).ToString(); } }
        public string ListViewXml { get { return HtmlSchemaXml; } set { } }
        public void Update() { if (DefaultView) foreach (var v in _list.Views.Where(v => v != this)) v.DefaultView = false; }
        public void DeleteObject() { _list.Views.Items.Remove(this); }
    }

    [Serializable]
    public class ViewFieldCollection : ClientObject, IEnumerable<string>
    {
        private readonly List<string> _names = new List<string>();
        public int Count { get { return _names.Count; } }
        public string SchemaXml { get { return new XElement("FieldRefs", _names.Select(n => new XElement("FieldRef", new XAttribute("Name", n)))).ToString(); } }
        public void Add(string strField) { if (!_names.Contains(strField)) _names.Add(strField); }
        public void Remove(string strField) { _names.Remove(strField); }
        public void RemoveAll() { _names.Clear(); }
        public void MoveFieldTo(string field, int index) { _names.Remove(field); _names.Insert(Math.Min(index, _names.Count), field); }
        public IEnumerator<string> GetEnumerator() { return _names.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return _names.GetEnumerator(); }
    }

    public class ViewCreationInformation
    {
        public string Title { get; set; }
        public bool SetAsDefaultView { get; set; }
        public bool Paged { get; set; }
        public bool PersonalView { get; set; }
        public string Query { get; set; }
        public uint RowLimit { get; set; }
        public string[] ViewFields { get; set; }
        public ViewType ViewTypeKind { get; set; }
    }

    [Serializable]
    public class ViewCollection : ClientObjectCollection<View>
    {
        private readonly List _list;
        internal ViewCollection(List list) { _list = list; }

        public View Add(ViewCreationInformation parameters)
        {
            var view = new View(_list)
            {
                Title = parameters.Title, ViewQuery = parameters.Query, RowLimit = parameters.RowLimit == 0 ? 30 : parameters.RowLimit,
                Paged = parameters.Paged, PersonalView = parameters.PersonalView, ViewType = parameters.ViewTypeKind == Client.ViewType.None ? "HTML" : parameters.ViewTypeKind.ToString().ToUpperInvariant()
            };
            if (parameters.ViewFields != null) foreach (var f in parameters.ViewFields) view.ViewFields.Add(f);
            Items.Add(view);
            if (parameters.SetAsDefaultView || Items.Count == 1) { view.DefaultView = true; view.Update(); }
            return view;
        }

        public View GetByTitle(string strTitle)
        {
            var view = Items.FirstOrDefault(v => string.Equals(v.Title, strTitle, StringComparison.OrdinalIgnoreCase));
            if (view == null) throw new ServerException("The view does not exist.", "System.ArgumentException");
            return view;
        }

        public View GetById(Guid guidId)
        {
            var view = Items.FirstOrDefault(v => v.Id == guidId);
            if (view == null) throw new ServerException("The view does not exist.", "System.ArgumentException");
            return view;
        }
    }
}

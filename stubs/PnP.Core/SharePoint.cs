// Stand-in for the PnP Core SDK's SharePoint model: webs, lists, items, fields and field values as
// views of the SharePoint Online stand-in tenant (stubs/Microsoft.SharePoint.Client).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using PnP.Core.Model.Security;
using PnP.Core.Services;
using SP = Microsoft.SharePoint.Client;
using Tax = Microsoft.SharePoint.Client.Taxonomy;

namespace PnP.Core.Model.SharePoint
{
    public enum FieldType
    {
        Invalid = 0, Integer = 1, Text = 2, Note = 3, DateTime = 4, Counter = 5, Choice = 6, Lookup = 7, Boolean = 8,
        Number = 9, Currency = 10, URL = 11, Computed = 12, Threading = 13, Guid = 14, MultiChoice = 15,
        GridChoice = 16, Calculated = 17, File = 18, Attachments = 19, User = 20, Recurrence = 21, CrossProjectLink = 22,
        ModStat = 23, Error = 24, ContentTypeId = 25, PageSeparator = 26, ThreadIndex = 27, WorkflowStatus = 28,
        AllDayEvent = 29, WorkflowEventType = 30, Geolocation = 31, OutcomeChoice = 32, MaxItems = 33
    }

    public enum FileSystemObjectType { Invalid = -1, File = 0, Folder = 1, Web = 2 }

    public enum ListTemplateType
    {
        NoListTemplate = 0, GenericList = 100, DocumentLibrary = 101, Survey = 102, Links = 103, Announcements = 104,
        Contacts = 105, Events = 106, Tasks = 107, DiscussionBoard = 108, PictureLibrary = 109, XMLForm = 115,
        WebPageLibrary = 119, IssueTracking = 1100
    }

    [Flags]
    public enum RenderListDataOptionsFlags { None = 0, ContextInfo = 1, ListData = 2, ListSchema = 4, MenuView = 8 }

    public class RenderListDataOptions
    {
        public string ViewXml { get; set; }
        public RenderListDataOptionsFlags RenderOptions { get; set; }
        public string Paging { get; set; }
        public bool? DatesInUtc { get; set; }
        public string FolderServerRelativeUrl { get; set; }
    }

    public interface IFieldValue { }

    public interface IFieldLookupValue : IFieldValue
    {
        int LookupId { get; set; }
        string LookupValue { get; }
    }

    public interface IFieldUserValue : IFieldLookupValue
    {
        ISharePointPrincipal Principal { get; }
    }

    public interface IFieldUrlValue : IFieldValue
    {
        string Url { get; set; }
        string Description { get; set; }
    }

    public interface IFieldTaxonomyValue : IFieldValue
    {
        Guid TermId { get; set; }
        string Label { get; set; }
        int WssId { get; set; }
    }

    public interface IFieldValueCollection
    {
        IList<IFieldValue> Values { get; }
    }

    internal class FieldLookupValue : IFieldLookupValue
    {
        public int LookupId { get; set; }
        public string LookupValue { get; set; }
        public override string ToString() { return LookupId.ToString(CultureInfo.InvariantCulture) + ";#" + LookupValue; }
    }

    internal class FieldUserValue : FieldLookupValue, IFieldUserValue
    {
        public ISharePointPrincipal Principal { get; set; }
    }

    internal class FieldUrlValue : IFieldUrlValue
    {
        public string Url { get; set; }
        public string Description { get; set; }
    }

    internal class FieldTaxonomyValue : IFieldTaxonomyValue
    {
        public Guid TermId { get; set; }
        public string Label { get; set; }
        public int WssId { get; set; }
    }

    internal class FieldValueCollection : IFieldValueCollection
    {
        public FieldValueCollection() { Values = new List<IFieldValue>(); }
        public IList<IFieldValue> Values { get; private set; }
    }

    /// <summary>Turns stand-in tenant values into PnP field values and back.</summary>
    internal static class FieldValues
    {
        internal static object FromCsom(object value)
        {
            var user = value as SP.FieldUserValue;
            if (user != null) return new FieldUserValue { LookupId = user.LookupId, LookupValue = user.LookupValue };
            var lookup = value as SP.FieldLookupValue;
            if (lookup != null) return new FieldLookupValue { LookupId = lookup.LookupId, LookupValue = lookup.LookupValue };
            var url = value as SP.FieldUrlValue;
            if (url != null) return new FieldUrlValue { Url = url.Url, Description = url.Description };
            var tax = value as Tax.TaxonomyFieldValue;
            if (tax != null) return new FieldTaxonomyValue { Label = tax.Label, TermId = new Guid(tax.TermGuid), WssId = tax.WssId };
            var taxes = value as Tax.TaxonomyFieldValueCollection;
            if (taxes != null) { var c = new FieldValueCollection(); foreach (Tax.TaxonomyFieldValue t in (IEnumerable<Tax.TaxonomyFieldValue>)taxes) c.Values.Add((IFieldValue)FromCsom(t)); return c; }
            var many = value as SP.FieldLookupValue[];
            if (many != null) { var c = new FieldValueCollection(); foreach (var l in many) c.Values.Add((IFieldValue)FromCsom(l)); return c; }
            var ct = value as SP.ContentTypeId;
            if (ct != null) return ct.StringValue;
            return value;
        }

        internal static object ToCsom(object value)
        {
            var user = value as IFieldUserValue;
            if (user != null) return new SP.FieldUserValue { LookupId = user.LookupId, LookupValue = user.LookupValue };
            var lookup = value as IFieldLookupValue;
            if (lookup != null) return new SP.FieldLookupValue { LookupId = lookup.LookupId, LookupValue = lookup.LookupValue };
            var url = value as IFieldUrlValue;
            if (url != null) return new SP.FieldUrlValue { Url = url.Url, Description = url.Description };
            var tax = value as IFieldTaxonomyValue;
            if (tax != null) return new Tax.TaxonomyFieldValue { Label = tax.Label, TermGuid = tax.TermId.ToString(), WssId = tax.WssId };
            var many = value as IFieldValueCollection;
            if (many != null)
            {
                if (many.Values.All(v => v is IFieldTaxonomyValue))
                    return new Tax.TaxonomyFieldValueCollection(null, string.Join(";", many.Values.Cast<IFieldTaxonomyValue>().Select(t => t.Label + "|" + t.TermId)), null);
                return many.Values.Select(v => (SP.FieldLookupValue)ToCsom(v)).ToArray();
            }
            return value;
        }
    }

    public interface IField
    {
        Guid Id { get; }
        string InternalName { get; }
        string Title { get; }
        string TypeAsString { get; }
        FieldType FieldTypeKind { get; }
        bool ReadOnlyField { get; }
        bool Hidden { get; }
        bool Required { get; }
        bool AllowMultipleValues { get; }
        string LookupList { get; }
        object DefaultValue { get; }
        bool RichText { get; }
        FieldType OutputType { get; }
        IFieldValueCollection NewFieldValueCollection();
        IFieldLookupValue NewFieldLookupValue(int lookupId);
        IFieldUserValue NewFieldUserValue(ISharePointPrincipal principal);
        IFieldUrlValue NewFieldUrlValue(string url, string description = null);
        IFieldTaxonomyValue NewFieldTaxonomyValue(Guid termId, string label, int wssId = -1);
    }

    internal class Field : IField
    {
        private readonly SP.Field _field;
        internal Field(SP.Field field) { _field = field; }

        public Guid Id { get { return _field.Id; } }
        public string InternalName { get { return _field.InternalName; } }
        public string Title { get { return _field.Title; } }
        public string TypeAsString { get { return _field.TypeAsString; } }
        public FieldType FieldTypeKind { get { return (FieldType)(int)_field.FieldTypeKind; } }
        public bool ReadOnlyField { get { return _field.ReadOnlyField; } }
        public bool Hidden { get { return _field.Hidden; } }
        public bool Required { get { return _field.Required; } }
        public bool AllowMultipleValues { get { var l = _field as SP.FieldLookup; return l != null && l.AllowMultipleValues; } }
        public string LookupList { get { var l = _field as SP.FieldLookup; return l == null ? null : l.LookupList; } }
        public object DefaultValue { get { return _field.DefaultValue; } }
        public bool RichText { get { var n = _field as SP.FieldMultiLineText; return n != null && n.RichText; } }
        public FieldType OutputType { get { var c = _field as SP.FieldCalculated; return c == null ? FieldType.Invalid : (FieldType)(int)c.OutputType; } }

        public IFieldValueCollection NewFieldValueCollection() { return new FieldValueCollection(); }
        public IFieldLookupValue NewFieldLookupValue(int lookupId) { return new FieldLookupValue { LookupId = lookupId }; }

        public IFieldUserValue NewFieldUserValue(ISharePointPrincipal principal)
        {
            if (principal == null) throw new ArgumentNullException("principal");
            return new FieldUserValue { LookupId = principal.Id, LookupValue = principal.Title, Principal = principal };
        }

        public IFieldUrlValue NewFieldUrlValue(string url, string description = null) { return new FieldUrlValue { Url = url, Description = description ?? url }; }
        public IFieldTaxonomyValue NewFieldTaxonomyValue(Guid termId, string label, int wssId = -1) { return new FieldTaxonomyValue { TermId = termId, Label = label, WssId = wssId }; }
    }

    public interface IFieldCollection : IQueryableDataModelCollection<IField> { }

    internal class FieldCollection : IFieldCollection
    {
        private readonly SP.List _list;
        internal FieldCollection(PnPContext context, SP.List list) { PnPContext = context; _list = list; }
        public PnPContext PnPContext { get; private set; }
        public int Length { get { return _list.Fields.Count; } }
        public IEnumerator<IField> GetEnumerator() { return _list.Fields.Select(f => (IField)new Field(f)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public interface IContentType
    {
        string Id { get; }
        string StringId { get; }
        string Name { get; }
    }

    internal class ContentType : IContentType
    {
        internal ContentType(SP.ContentType ct) { Id = ct.StringId; Name = ct.Name; }
        public string Id { get; private set; }
        public string StringId { get { return Id; } }
        public string Name { get; private set; }
    }

    public interface IContentTypeCollection : IQueryableDataModelCollection<IContentType> { }

    internal class ContentTypeCollection : IContentTypeCollection
    {
        private readonly SP.List _list;
        internal ContentTypeCollection(PnPContext context, SP.List list) { PnPContext = context; _list = list; }
        public PnPContext PnPContext { get; private set; }
        public int Length { get { return _list.ContentTypes.Count; } }
        public IEnumerator<IContentType> GetEnumerator() { return _list.ContentTypes.Select(c => (IContentType)new ContentType(c)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public interface IListItem : IDataModel<IListItem>
    {
        int Id { get; }
        string Title { get; }
        Dictionary<string, object> Values { get; }
        object this[string key] { get; set; }
        Task UpdateAsync();
        Task UpdateOverwriteVersionAsync();
        Task UpdateOverwriteVersionBatchAsync();
        Task SystemUpdateAsync();
    }

    internal class ListItem : IListItem
    {
        private SP.ListItem _item;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal ListItem(PnPContext context, SP.ListItem item)
        {
            PnPContext = context;
            if (item != null) Bind(item);
        }

        internal void Bind(SP.ListItem item)
        {
            _item = item;
            _values.Clear();
            foreach (var pair in item.FieldValues) _values[pair.Key] = FieldValues.FromCsom(pair.Value);
        }

        public PnPContext PnPContext { get; private set; }
        public int Id { get { if (_item == null) throw new InvalidOperationException("The item is not created yet."); return _item.Id; } }
        public string Title { get { object t; return _values.TryGetValue("Title", out t) ? t as string : null; } }
        public Dictionary<string, object> Values { get { return _values; } }

        public object this[string key]
        {
            get { object v; return _values.TryGetValue(key, out v) ? v : null; }
            set { _values[key] = value; }
        }

        public bool IsPropertyAvailable(Expression<Func<IListItem, object>> expression)
        {
            var member = (expression.Body is UnaryExpression ? ((UnaryExpression)expression.Body).Operand : expression.Body) as MemberExpression;
            if (member != null && member.Member.Name == "Id") return _item != null;
            return true;
        }

        internal void Write(bool overwriteVersion)
        {
            foreach (var pair in _values)
            {
                if (pair.Key == "ID" || pair.Key == "FileRef" || pair.Key == "FileDirRef" || pair.Key == "UniqueId") continue;
                _item[pair.Key] = FieldValues.ToCsom(pair.Value);
            }
            if (overwriteVersion) _item.UpdateOverwriteVersion(); else _item.Update();
        }

        public Task UpdateAsync() { Write(false); return Task.FromResult(0); }
        public Task UpdateOverwriteVersionAsync() { Write(true); return Task.FromResult(0); }
        public Task SystemUpdateAsync() { Write(true); return Task.FromResult(0); }

        public Task UpdateOverwriteVersionBatchAsync()
        {
            PnPContext.Queue(() => Write(true));
            return Task.FromResult(0);
        }
    }

    public interface IListItemCollection : IQueryableDataModelCollection<IListItem>
    {
        Task<IListItem> AddBatchAsync(Dictionary<string, object> values, string folderPath = null, FileSystemObjectType underlyingObjectType = FileSystemObjectType.File);
        Task<IListItem> AddAsync(Dictionary<string, object> values, string folderPath = null, FileSystemObjectType underlyingObjectType = FileSystemObjectType.File);
        void Clear();
    }

    internal class ListItemCollection : IListItemCollection
    {
        private readonly SP.List _list;
        internal readonly List<IListItem> Loaded = new List<IListItem>();

        internal ListItemCollection(PnPContext context, SP.List list) { PnPContext = context; _list = list; }

        public PnPContext PnPContext { get; private set; }
        public int Length { get { return Loaded.Count; } }
        public IEnumerator<IListItem> GetEnumerator() { return Loaded.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public void Clear() { Loaded.Clear(); }

        private IListItem Create(ListItem pnpItem, Dictionary<string, object> values, string folderPath, FileSystemObjectType type)
        {
            var folder = string.IsNullOrEmpty(folderPath) ? null : folderPath.StartsWith("/") ? folderPath : _list.RootFolder.ServerRelativeUrl + "/" + folderPath.Trim('/');
            var leaf = values != null && values.ContainsKey("FileLeafRef") ? Convert.ToString(values["FileLeafRef"], CultureInfo.InvariantCulture) : null;
            var item = _list.AddItem(new SP.ListItemCreationInformation { FolderUrl = folder, LeafName = leaf ?? Guid.NewGuid().ToString(), UnderlyingObjectType = (SP.FileSystemObjectType)(int)type });
            pnpItem.Bind(item);
            if (values != null) foreach (var pair in values) pnpItem[pair.Key] = pair.Value;
            pnpItem.Write(false);
            pnpItem.Bind(item);
            Loaded.Add(pnpItem);
            return pnpItem;
        }

        public Task<IListItem> AddAsync(Dictionary<string, object> values, string folderPath = null, FileSystemObjectType underlyingObjectType = FileSystemObjectType.File)
        {
            return Task.FromResult(Create(new ListItem(PnPContext, null), values, folderPath, underlyingObjectType));
        }

        /// <summary>The item is created when the context's batch runs; until then its Id is not available.</summary>
        public Task<IListItem> AddBatchAsync(Dictionary<string, object> values, string folderPath = null, FileSystemObjectType underlyingObjectType = FileSystemObjectType.File)
        {
            var pnpItem = new ListItem(PnPContext, null);
            PnPContext.Queue(() => Create(pnpItem, values, folderPath, underlyingObjectType));
            return Task.FromResult<IListItem>(pnpItem);
        }
    }

    public interface IList : IDataModel<IList>
    {
        Guid Id { get; }
        string Title { get; }
        ListTemplateType TemplateType { get; }
        bool EnableModeration { get; }
        bool EnableVersioning { get; }
        IFieldCollection Fields { get; }
        IContentTypeCollection ContentTypes { get; }
        IListItemCollection Items { get; }
        Task<Dictionary<string, object>> LoadListDataAsStreamAsync(RenderListDataOptions renderOptions);
    }

    internal class List : IList
    {
        private readonly SP.List _list;
        private readonly ListItemCollection _items;

        internal List(PnPContext context, SP.List list)
        {
            PnPContext = context;
            _list = list;
            _items = new ListItemCollection(context, list);
        }

        public PnPContext PnPContext { get; private set; }
        public Guid Id { get { return _list.Id; } }
        public string Title { get { return _list.Title; } }
        public ListTemplateType TemplateType { get { return (ListTemplateType)_list.BaseTemplate; } }
        public bool EnableModeration { get { return _list.EnableModeration; } }
        public bool EnableVersioning { get { return _list.EnableVersioning; } }
        public IFieldCollection Fields { get { return new FieldCollection(PnPContext, _list); } }
        public IContentTypeCollection ContentTypes { get { return new ContentTypeCollection(PnPContext, _list); } }
        public IListItemCollection Items { get { return _items; } }
        public bool IsPropertyAvailable(Expression<Func<IList, object>> expression) { return true; }

        /// <summary>Runs the view's CAML over the list, adds the rows to Items and returns them ("Row"), with "NextHref" when RowLimit cut the result.</summary>
        public Task<Dictionary<string, object>> LoadListDataAsStreamAsync(RenderListDataOptions renderOptions)
        {
            var query = new SP.CamlQuery { ViewXml = renderOptions.ViewXml, FolderServerRelativeUrl = renderOptions.FolderServerRelativeUrl };
            if (!string.IsNullOrEmpty(renderOptions.Paging)) query.ListItemCollectionPosition = new SP.ListItemCollectionPosition { PagingInfo = renderOptions.Paging };
            var page = _list.GetItems(query);
            var rows = new List<Dictionary<string, object>>();
            foreach (var item in page)
            {
                _items.Loaded.RemoveAll(i => ((ListItem)i).Values.ContainsKey("ID") && Equals(((ListItem)i)["ID"], item.Id));
                var pnpItem = new ListItem(PnPContext, item);
                _items.Loaded.Add(pnpItem);
                rows.Add(pnpItem.Values);
            }
            var result = new Dictionary<string, object> { { "Row", rows } };
            if (query.ListItemCollectionPosition != null && (renderOptions.Paging == null || query.ListItemCollectionPosition.PagingInfo != renderOptions.Paging))
                result["NextHref"] = "?" + query.ListItemCollectionPosition.PagingInfo;
            return Task.FromResult(result);
        }
    }

    public interface IListCollection : IQueryableDataModelCollection<IList>
    {
        IList GetById(Guid id, params Expression<Func<IList, object>>[] selectors);
        IList GetByTitle(string title, params Expression<Func<IList, object>>[] selectors);
    }

    internal class ListCollection : IListCollection
    {
        private readonly SP.Web _web;
        internal ListCollection(PnPContext context, SP.Web web) { PnPContext = context; _web = web; }
        public PnPContext PnPContext { get; private set; }
        public int Length { get { return _web.Lists.Count; } }
        public IEnumerator<IList> GetEnumerator() { return _web.Lists.Select(l => (IList)new List(PnPContext, l)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public IList GetById(Guid id, params Expression<Func<IList, object>>[] selectors) { return new List(PnPContext, _web.Lists.GetById(id)); }
        public IList GetByTitle(string title, params Expression<Func<IList, object>>[] selectors) { return new List(PnPContext, _web.Lists.GetByTitle(title)); }
    }

    public interface ITimeZone
    {
        int Id { get; }
        string Description { get; }
        Task LoadAsync();
        DateTime UtcToLocalTime(DateTime dateTime);
        DateTime LocalTimeToUtc(DateTime dateTime);
    }

    internal class TimeZone : ITimeZone
    {
        private readonly SP.TimeZone _zone;
        internal TimeZone(SP.TimeZone zone) { _zone = zone; }
        public int Id { get { return _zone.Id; } }
        public string Description { get { return _zone.Description; } }
        public Task LoadAsync() { return Task.FromResult(0); }
        public DateTime UtcToLocalTime(DateTime dateTime) { return _zone.UTCToLocalTime(dateTime).Value; }
        public DateTime LocalTimeToUtc(DateTime dateTime) { return _zone.LocalTimeToUTC(dateTime).Value; }
    }

    public interface IRegionalSettings
    {
        ITimeZone TimeZone { get; }
        uint LocaleId { get; }
    }

    internal class RegionalSettings : IRegionalSettings
    {
        private readonly SP.RegionalSettings _settings;
        internal RegionalSettings(SP.RegionalSettings settings) { _settings = settings; }
        public ITimeZone TimeZone { get { return new TimeZone(_settings.TimeZone); } }
        public uint LocaleId { get { return _settings.LocaleId; } }
    }

    public interface IWeb : IDataModel<IWeb>
    {
        Guid Id { get; }
        string Title { get; }
        Uri Url { get; }
        int Language { get; }
        IListCollection Lists { get; }
        IRegionalSettings RegionalSettings { get; }
        ISharePointGroupCollection SiteGroups { get; }
        Task<IWeb> GetAsync(params Expression<Func<IWeb, object>>[] selectors);
        Task<ISharePointUser> EnsureUserAsync(string userPrincipalName);
        ISharePointUser GetUserById(int userId);
    }

    internal class Web : IWeb
    {
        private readonly SP.Web _web;
        internal Web(PnPContext context, SP.Web web) { PnPContext = context; _web = web; }

        public PnPContext PnPContext { get; private set; }
        public Guid Id { get { return _web.Id; } }
        public string Title { get { return _web.Title; } }
        public Uri Url { get { return new Uri(_web.Url); } }
        public int Language { get { return (int)_web.Language; } }
        public IListCollection Lists { get { return new ListCollection(PnPContext, _web); } }
        public IRegionalSettings RegionalSettings { get { return new RegionalSettings(_web.RegionalSettings); } }
        public ISharePointGroupCollection SiteGroups { get { return new SharePointGroupCollection(PnPContext, _web); } }
        public bool IsPropertyAvailable(Expression<Func<IWeb, object>> expression) { return true; }
        public Task<IWeb> GetAsync(params Expression<Func<IWeb, object>>[] selectors) { return Task.FromResult<IWeb>(this); }
        public Task<ISharePointUser> EnsureUserAsync(string userPrincipalName) { return Task.FromResult<ISharePointUser>(new SharePointUser(_web.EnsureUser(userPrincipalName))); }
        public ISharePointUser GetUserById(int userId) { return new SharePointUser(_web.GetUserById(userId)); }
    }
}

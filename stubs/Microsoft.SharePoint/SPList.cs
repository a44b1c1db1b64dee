// Stand-in for SharePoint Server's lists (Microsoft.SharePoint SPList, SPListCollection, SPQuery,
// SPView): lists of a web kept in memory with their items, folders, files and fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;

namespace Microsoft.SharePoint
{
    public enum SPListTemplateType
    {
        InvalidType = -1,
        GenericList = 100,
        DocumentLibrary = 101,
        Survey = 102,
        Links = 103,
        Announcements = 104,
        Contacts = 105,
        Events = 106,
        Tasks = 107,
        DiscussionBoard = 108,
        PictureLibrary = 109,
        XMLForm = 115,
        WebPageLibrary = 119,
        WebPartCatalog = 113,
        ListTemplateCatalog = 114,
        MasterPageCatalog = 116,
        WebTemplateCatalog = 111,
        Meetings = 200,
        IssueTracking = 1100
    }

    public enum SPBaseType
    {
        UnspecifiedBaseType = -1,
        GenericList = 0,
        DocumentLibrary = 1,
        Unused = 2,
        DiscussionBoard = 3,
        Survey = 4,
        Issue = 5
    }

    public partial class SPList : SPSecurableObject
    {
        private readonly List<SPListItem> _items = new List<SPListItem>();
        private int _nextId = 1;

        internal SPList(SPWeb web, string url, string description, SPListTemplateType templateType)
        {
            ParentWeb = web;
            ID = Guid.NewGuid();
            Title = url.Trim('/').Split('/').Last();
            Description = description;
            BaseTemplate = templateType;
            BaseType = IsLibraryTemplate(templateType) ? SPBaseType.DocumentLibrary : SPBaseType.GenericList;
            string root = BaseType == SPBaseType.DocumentLibrary ? url.Trim('/') : "Lists/" + url.Trim('/');
            RootFolder = new SPFolder(web, this, web.ServerRelativeUrl.TrimEnd('/') + "/" + root);
            Fields = new SPFieldCollection(this, web);
            Fields.AddStandardFields();
            ContentTypes = new SPContentTypeCollection { List = this };
            ContentTypes.Add(web.Site.RootWeb.ContentTypes[new SPContentTypeId(BaseType == SPBaseType.DocumentLibrary ? "0x0101" : "0x01")]);
            Views = new SPViewCollection(this);
            Views.Add("All Items", new System.Collections.Specialized.StringCollection(), "", 30, true, true);
            Created = DateTime.Now;
        }

        internal static bool IsLibraryTemplate(SPListTemplateType t)
        {
            return t == SPListTemplateType.DocumentLibrary || t == SPListTemplateType.PictureLibrary
                || t == SPListTemplateType.XMLForm || t == SPListTemplateType.WebPageLibrary;
        }

        public Guid ID { get; private set; }
        public SPWeb ParentWeb { get; private set; }
        public SPWeb Lists { get { return ParentWeb; } }
        public string Title { get; set; }
        public string Description { get; set; }
        public SPListTemplateType BaseTemplate { get; private set; }
        public SPBaseType BaseType { get; private set; }
        public SPFolder RootFolder { get; private set; }
        public SPFieldCollection Fields { get; private set; }
        public SPContentTypeCollection ContentTypes { get; private set; }
        public SPViewCollection Views { get; private set; }
        public SPView DefaultView { get { return Views.Count > 0 ? Views[0] : null; } }
        public string DefaultViewUrl { get { return RootFolder.ServerRelativeUrl + "/AllItems.aspx"; } }
        public bool OnQuickLaunch { get; set; }
        public bool EnableAttachments { get; set; } = true;
        public bool EnableVersioning { get; set; }
        public bool EnableMinorVersions { get; set; }
        public bool EnableModeration { get; set; }
        public bool ForceCheckout { get; set; }
        public bool ContentTypesEnabled { get; set; }
        public bool Hidden { get; set; }
        public bool AllowDeletion { get; set; } = true;
        public DateTime Created { get; set; }
        public DateTime LastItemModifiedDate { get; set; } = DateTime.Now;
        public int ItemCount { get { return _items.Count(i => i.FileSystemObjectType == SPFileSystemObjectType.File); } }
        public string ServerRelativeUrl { get { return RootFolder.ServerRelativeUrl; } }
        public Hashtable Properties { get; } = new Hashtable();

        protected override SPSecurableObject ParentSecurableObject { get { return ParentWeb; } }
        internal override SPWeb SecurityWeb { get { return ParentWeb; } }

        public SPListItemCollection Items
        {
            get { return new SPListItemCollection(this, _items.Where(i => i.FileSystemObjectType == SPFileSystemObjectType.File)); }
        }

        public SPListItemCollection Folders
        {
            get { return new SPListItemCollection(this, _items.Where(i => i.FileSystemObjectType == SPFileSystemObjectType.Folder)); }
        }

        internal IEnumerable<SPListItem> AllItems { get { return _items; } }

        public SPListItem GetItemById(int id)
        {
            SPListItem item = _items.FirstOrDefault(i => i.ID == id);
            if (item == null)
                throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            return item;
        }

        public SPListItem GetItemByUniqueId(Guid uniqueId)
        {
            SPListItem item = _items.FirstOrDefault(i => i.UniqueId == uniqueId);
            if (item == null)
                throw new ArgumentException("Item does not exist.");
            return item;
        }

        public SPListItemCollection GetItems(SPQuery query)
        {
            IEnumerable<SPListItem> items = _items;
            if (query != null && query.Folder != null)
                items = items.Where(i => i.Folder == query.Folder || i.ParentFolder == query.Folder);
            if (query != null && query.RowLimit > 0)
                items = items.Take((int)query.RowLimit);
            return new SPListItemCollection(this, items);
        }

        public SPListItemCollection GetItems(SPView view) { return Items; }

        public SPListItem AddItem() { return Items.Add(); }

        public SPListItem AddItem(string folderUrl, SPFileSystemObjectType underlyingObjectType, string leafName)
        {
            SPListItem item = new SPListItem(this, 0, underlyingObjectType);
            item.PendingFolderUrl = folderUrl;
            if (!string.IsNullOrEmpty(leafName))
                item["FileLeafRef"] = leafName;
            return item;
        }

        /// <summary>Stores a new item under the next free id, or keeps a stored one.</summary>
        internal void Save(SPListItem item)
        {
            if (item.ID == 0)
            {
                item.ID = _nextId++;
                item["ID"] = item.ID;
                item["Created"] = DateTime.Now;
                if (item["_ModerationStatus"] == null)
                    item["_ModerationStatus"] = (int)SPModerationStatusType.Approved;
                if (item["Author"] == null)
                    item["Author"] = ParentWeb.CurrentUser.ID + ";#" + ParentWeb.CurrentUser.Name;
                if (item["Editor"] == null)
                    item["Editor"] = item["Author"];
                _items.Add(item);
                if (item.FileSystemObjectType == SPFileSystemObjectType.Folder)
                {
                    SPFolder parent = item.PendingFolderUrl == null ? RootFolder : (ParentWeb.GetFolder(item.PendingFolderUrl) ?? RootFolder);
                    string name = Convert.ToString(item["FileLeafRef"] ?? item["Title"]);
                    item.Folder = parent.SubFolders.Add(name);
                    item.Folder.Item = item;
                }
            }
            if (!item.ModifiedSet)
                item["Modified"] = DateTime.Now;
            item.ModifiedSet = false;
            LastItemModifiedDate = DateTime.Now;
        }

        internal void Remove(SPListItem item)
        {
            _items.Remove(item);
            if (item.File != null)
                item.File.ParentFolder.Files.Detach(item.File);
        }

        internal SPFile FindFile(string serverRelativeUrl)
        {
            return _items.Select(i => i.File).FirstOrDefault(f => f != null && f.ServerRelativeUrl.Equals(serverRelativeUrl, StringComparison.OrdinalIgnoreCase));
        }

        internal SPFolder FindFolder(string serverRelativeUrl)
        {
            return RootFolder.Find(serverRelativeUrl);
        }

        internal SPListItem CreateFileItem(SPFile file)
        {
            var item = new SPListItem(this, 0, SPFileSystemObjectType.File) { File = file };
            item["FileLeafRef"] = file.Name;
            item["Title"] = System.IO.Path.GetFileNameWithoutExtension(file.Name);
            Save(item);
            return item;
        }

        /// <summary>The list's properties as the Lists web service writes them.</summary>
        public string PropertiesXml
        {
            get
            {
                return string.Format("<List ID=\"{{{0}}}\" Title=\"{1}\" Description=\"{2}\" ServerTemplate=\"{3}\" BaseType=\"{4}\" DefaultViewUrl=\"{5}\" ItemCount=\"{6}\" WebFullUrl=\"{7}\" RootFolder=\"{8}\" />",
                    ID.ToString().ToUpper(), SecurityElement.Escape(Title), SecurityElement.Escape(Description ?? ""), (int)BaseTemplate,
                    (int)BaseType, SecurityElement.Escape(DefaultViewUrl), ItemCount, SecurityElement.Escape(ParentWeb.ServerRelativeUrl),
                    SecurityElement.Escape(RootFolder.ServerRelativeUrl));
            }
        }

        /// <summary>The list's properties and its fields.</summary>
        public string SchemaXml
        {
            get
            {
                var sb = new StringBuilder(PropertiesXml.Substring(0, PropertiesXml.Length - 2) + "><Fields>");
                foreach (SPField f in Fields)
                    sb.Append(f.SchemaXml);
                sb.Append("</Fields></List>");
                return sb.ToString();
            }
        }

        public void Update() { }
        public void Update(bool bFromMigration) { }

        public void Delete()
        {
            ParentWeb.Lists.Delete(ID);
        }

        public Guid Recycle()
        {
            Delete();
            return Guid.NewGuid();
        }
    }

    /// <summary>The lists of one web.</summary>
    public partial class SPListCollection : IEnumerable<SPList>
    {
        private readonly List<SPList> _lists = new List<SPList>();
        private readonly SPWeb _web;

        internal SPListCollection(SPWeb web)
        {
            _web = web;
        }

        public int Count { get { return _lists.Count; } }
        public SPWeb Web { get { return _web; } }
        public SPList this[int index] { get { return _lists[index]; } }

        public SPList this[Guid id]
        {
            get
            {
                SPList list = _lists.FirstOrDefault(l => l.ID == id);
                if (list == null)
                    throw new ArgumentException("List does not exist.");
                return list;
            }
        }

        public SPList this[string title]
        {
            get
            {
                SPList list = TryGetList(title);
                if (list == null)
                    throw new ArgumentException("List '" + title + "' does not exist at site with URL '" + _web.Url + "'.");
                return list;
            }
        }

        public SPList TryGetList(string title)
        {
            return _lists.FirstOrDefault(l => l.Title.Equals(title, StringComparison.OrdinalIgnoreCase));
        }

        public SPList GetList(Guid id, bool bFetchMetadata) { return this[id]; }

        /// <summary>Creates a list; url is the list's web-relative URL and its first title.</summary>
        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            if (TryGetList(title) != null)
                throw new SPException("A list, survey, discussion board, or document library with the specified title already exists in this Web site.");
            SPList list = templateType == SPListTemplateType.IssueTracking ? new SPIssueList(_web, title, description, templateType)
                : SPList.IsLibraryTemplate(templateType) ? new SPDocumentLibrary(_web, title, description, templateType)
                : new SPList(_web, title, description, templateType);
            _lists.Add(list);
            return list.ID;
        }

        public Guid Add(string title, string description, string url, string featureId, int templateType, string docTemplateType)
        {
            Guid id = Add(url, description, (SPListTemplateType)templateType);
            this[id].Title = title;
            return id;
        }

        public Guid Add(string title, string description, SPListTemplate template)
        {
            return Add(title, description, template.Type);
        }

        public void Delete(Guid id)
        {
            _lists.RemoveAll(l => l.ID == id);
        }

        public IEnumerator<SPList> GetEnumerator() { return _lists.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public partial class SPQuery
    {
        public SPQuery() { }
        public SPQuery(SPView view) { Query = view.Query; ViewFields = view.ViewFields.SchemaXml; }
        public string Query { get; set; }
        public string ViewFields { get; set; }
        public string ViewAttributes { get; set; }
        public uint RowLimit { get; set; }
        public SPFolder Folder { get; set; }
        public bool IncludeMandatoryColumns { get; set; }
        public bool ViewFieldsOnly { get; set; }
        public SPListItemCollectionPosition ListItemCollectionPosition { get; set; }
    }

    public class SPListItemCollectionPosition
    {
        public SPListItemCollectionPosition(string pagingInfo) { PagingInfo = pagingInfo; }
        public string PagingInfo { get; private set; }
    }

    public class SPViewFieldCollection : List<string>
    {
        public string SchemaXml { get { return string.Concat(this.Select(f => "<FieldRef Name=\"" + f + "\" />")); } }
        public new void Add(string field) { base.Add(field); }
        public void Add(SPField field) { base.Add(field.InternalName); }
        public bool Exists(string field) { return Contains(field); }
        public void DeleteAll() { Clear(); }
    }

    public partial class SPView
    {
        /// <summary>A view read from its schema XML (a View element).</summary>
        public SPView(SPList list, System.Xml.XmlDocument viewSchema)
            : this(list, viewSchema.DocumentElement.GetAttribute("DisplayName"))
        {
            var e = viewSchema.DocumentElement;
            Query = e.SelectSingleNode("Query") == null ? "" : e.SelectSingleNode("Query").InnerXml;
            foreach (System.Xml.XmlElement f in e.SelectNodes("ViewFields/FieldRef"))
                ViewFields.Add(f.GetAttribute("Name"));
        }

        internal SPView(SPList list, string title)
        {
            ParentList = list;
            Title = title;
            ID = Guid.NewGuid();
        }

        public Guid ID { get; private set; }
        public string Title { get; set; }
        public SPList ParentList { get; private set; }
        public string Query { get; set; } = "";
        public SPViewFieldCollection ViewFields { get; } = new SPViewFieldCollection();
        public uint RowLimit { get; set; } = 30;
        public bool Paged { get; set; } = true;
        public bool DefaultView { get; set; }
        public bool Hidden { get; set; }
        public string Url { get { return ParentList.RootFolder.ServerRelativeUrl.TrimStart('/') + "/" + Title.Replace(" ", "") + ".aspx"; } }
        public string ServerRelativeUrl { get { return "/" + Url; } }
        public string SchemaXml { get { return "<View Name=\"{" + ID.ToString().ToUpper() + "}\" DisplayName=\"" + SecurityElement.Escape(Title) + "\" Url=\"" + SecurityElement.Escape(Url) + "\"><ViewFields>" + ViewFields.SchemaXml + "</ViewFields></View>"; } }
        public void Update() { }
    }

    public partial class SPViewCollection : IEnumerable<SPView>
    {
        private readonly List<SPView> _views = new List<SPView>();
        private readonly SPList _list;

        internal SPViewCollection(SPList list) { _list = list; }

        public int Count { get { return _views.Count; } }
        public SPView this[int index] { get { return _views[index]; } }
        public SPView this[Guid id] { get { return _views.First(v => v.ID == id); } }
        public SPView this[string title] { get { return _views.First(v => v.Title.Equals(title, StringComparison.OrdinalIgnoreCase)); } }

        public SPView Add(string strViewName, System.Collections.Specialized.StringCollection strCollViewFields, string strQuery, uint iRowLimit, bool bPaged, bool bMakeViewDefault)
        {
            var view = new SPView(_list, strViewName) { Query = strQuery, RowLimit = iRowLimit, Paged = bPaged, DefaultView = bMakeViewDefault };
            foreach (string f in strCollViewFields)
                view.ViewFields.Add(f);
            if (bMakeViewDefault)
            {
                _views.ForEach(v => v.DefaultView = false);
                _views.Insert(0, view);
            }
            else
                _views.Add(view);
            return view;
        }

        public void Delete(Guid viewId) { _views.RemoveAll(v => v.ID == viewId); }

        public IEnumerator<SPView> GetEnumerator() { return _views.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

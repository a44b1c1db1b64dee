// Stand-in for SharePoint Online's client object model: lists, items, folders and files kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Keeps SharePoint lists, list items, folders, files, versions and attachments in memory. A
    /// List owns its items and its root folder. Each folder or file in a list points back to a list
    /// item, and renames and moves go through that item's FileLeafRef and Update. In the client
    /// object model, calls queue up and only run, or throw, on ExecuteQuery, but here each call
    /// acts and throws at once.
    /// </summary>
    [Serializable]
    public class ListCollection : ClientObjectCollection<List>
    {
        private readonly Web _web;
        internal ListCollection(Web web) { _web = web; }

        /// <summary>
        /// QuickLaunchOption and DataSourceProperties are ignored, and every new list gets
        /// OnQuickLaunch set to true. In SharePoint, a list created with QuickLaunchOption Off
        /// stays off the quick launch.
        /// </summary>
        public List Add(ListCreationInformation parameters)
        {
            if (string.IsNullOrEmpty(parameters.Title)) throw new ServerException("A list title is needed.", "System.ArgumentException");
            if (Items.Any(l => string.Equals(l.Title, parameters.Title, StringComparison.OrdinalIgnoreCase)))
                throw new ServerException("A list, survey, discussion board, or document library with the specified title already exists in this Web site.", "Microsoft.SharePoint.SPException");
            var template = parameters.ListTemplate != null ? parameters.ListTemplate.ListTemplateTypeKind : parameters.TemplateType;
            var url = string.IsNullOrEmpty(parameters.Url) ? parameters.Title.Replace(" ", string.Empty) : parameters.Url.Trim('/');
            var list = new List(_web, parameters.Title, template, url) { Description = parameters.Description };
            if (parameters.TemplateFeatureId != Guid.Empty) list.TemplateFeatureId = parameters.TemplateFeatureId;
            Items.Add(list);
            return list;
        }

        public List GetByTitle(string title)
        {
            var list = Items.FirstOrDefault(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase));
            if (list == null) throw new ServerException(string.Format("List '{0}' does not exist at site with URL '{1}'.", title, _web.Url), "System.ArgumentException");
            return list;
        }

        public List GetById(Guid id)
        {
            var list = Items.FirstOrDefault(l => l.Id == id);
            // A list of a site that is missing fails as the request to that site does.
            if (list == null && _web.SiteCollection.Context != null && _web.SiteCollection.Context.SiteMissing) throw new ServerException("File Not Found.", "System.IO.FileNotFoundException");
            if (list == null) throw new ServerException("List does not exist.", "System.ArgumentException");
            return list;
        }

        public List GetById(string id) { return GetById(new Guid(id)); }

        public List EnsureSiteAssetsLibrary() { return Items.FirstOrDefault(l => l.Title == "Site Assets") ?? Add(new ListCreationInformation { Title = "Site Assets", TemplateType = 101, Url = "SiteAssets" }); }
    }

    public class ListCreationInformation
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public int TemplateType { get; set; }
        public Guid TemplateFeatureId { get; set; }
        public ListTemplate ListTemplate { get; set; }
        public QuickLaunchOptions QuickLaunchOption { get; set; }
        public IEnumerable<Guid> DataSourceProperties { get; set; }
    }

    public enum QuickLaunchOptions { Off = 0, On = 1, DefaultValue = 2 }

    [Serializable]
    public class List : SecurableObject
    {
        private readonly List<ListItem> _items = new List<ListItem>();
        private int _nextId = 1;

        internal List(Web web, string title, int template, string url)
        {
            ParentWeb = web;
            Title = title;
            BaseTemplate = template;
            BaseType = template == 101 || template == 109 || template == 115 || template == 119 || template == 700 || template == 850 || template == 851 ? BaseType.DocumentLibrary
                : template == 108 ? BaseType.DiscussionBoard : template == 102 ? BaseType.Survey : template == 1100 ? BaseType.Issue : BaseType.GenericList;
            Id = Guid.NewGuid();
            Created = DateTime.UtcNow;
            LastItemModifiedDate = Created;
            var listUrl = BaseType == BaseType.DocumentLibrary ? url : "Lists/" + url;
            RootFolder = new Folder(web, this, (web.ServerRelativeUrl == "/" ? string.Empty : web.ServerRelativeUrl) + "/" + listUrl, null);
            Fields = new FieldCollection(web, this);
            foreach (var name in new[] { "ID", "Title", "Created", "Modified", "Author", "Editor", "ContentTypeId", "ContentType", "FileLeafRef", "FileRef", "FileDirRef", "FSObjType", "_UIVersionString", "Attachments", "File_x0020_Size", "FileSizeDisplay" })
            {
                var siteField = web.AvailableFields.FirstOrDefault(f => f.InternalName == name);
                if (siteField != null) Fields.Items.Add(siteField.CopyTo(web, this));
            }
            ContentTypes = new ContentTypeCollection(web, this);
            var baseCt = web.AvailableContentTypes.FirstOrDefault(c => c.StringId == (BaseType == BaseType.DocumentLibrary ? "0x0101" : "0x01"));
            if (baseCt != null) ContentTypes.Items.Add(baseCt.CopyTo(this));
            Views = new ViewCollection(this);
            Views.Add(new ViewCreationInformation { Title = "All Items", SetAsDefaultView = true, ViewFields = new[] { BaseType == BaseType.DocumentLibrary ? "LinkFilename" : "LinkTitle" } });
            _roles = new RoleAssignmentCollection(this);
            EnableAttachments = BaseType != BaseType.DocumentLibrary;
            AllowDeletion = true;
            OnQuickLaunch = true;
            EntityTypeName = url.Replace(" ", "_x0020_") + (BaseType == BaseType.DocumentLibrary ? string.Empty : "List");
        }

        public Guid Id { get; private set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int BaseTemplate { get; private set; }
        public int TemplateTypeId { get { return BaseTemplate; } }
        public BaseType BaseType { get; private set; }
        public Guid TemplateFeatureId { get; internal set; }
        public Web ParentWeb { get; private set; }
        public string ParentWebUrl { get { return ParentWeb.ServerRelativeUrl; } }
        public Folder RootFolder { get; private set; }
        public FieldCollection Fields { get; private set; }
        public ContentTypeCollection ContentTypes { get; private set; }
        public ViewCollection Views { get; private set; }
        public View DefaultView { get { return Views.FirstOrDefault(v => v.DefaultView) ?? Views.FirstOrDefault(); } }
        public string DefaultViewUrl { get { return DefaultView == null ? null : DefaultView.ServerRelativeUrl; } }
        public new RoleAssignmentCollection RoleAssignments { get { return RoleAssignmentCollection.Read(this, _roles); } }
        private readonly RoleAssignmentCollection _roles;
        public new bool HasUniqueRoleAssignments { get; private set; }
        internal override RoleAssignmentCollection SecurableRoleAssignments { get { return RoleAssignments; } }
        internal override bool SecurableHasUniqueRoleAssignments { get { return HasUniqueRoleAssignments; } }
        internal override SecurableObject InheritsFrom { get { return ParentWeb; } }
        public DateTime Created { get; private set; }
        public DateTime LastItemModifiedDate { get; private set; }
        public int ItemCount { get { return _items.Count; } }
        public bool EnableVersioning { get; set; }
        public bool EnableMinorVersions { get; set; }
        public bool EnableModeration { get; set; }
        public bool EnableAttachments { get; set; }
        public bool EnableFolderCreation { get; set; }
        public bool ForceCheckout { get; set; }
        public bool ContentTypesEnabled { get; set; }
        public bool Hidden { get; set; }
        public bool OnQuickLaunch { get; set; }
        public bool ParserDisabled { get; set; }
        public bool AllowDeletion { get; set; }
        public bool NoCrawl { get; set; }
        public bool IrmEnabled { get; set; }
        public bool IsApplicationList { get; set; }
        public bool IsCatalog { get; set; }
        public int MajorVersionLimit { get; set; }
        public int MajorWithMinorVersionsLimit { get; set; }
        public int ReadSecurity { get; set; }
        public int WriteSecurity { get; set; }
        public DraftVisibilityType DraftVersionVisibility { get; set; }
        public string EntityTypeName { get; private set; }
        public string ListItemEntityTypeFullName { get { return "SP.Data." + EntityTypeName + "Item"; } }
        public string DocumentTemplateUrl { get; set; }
        public string ValidationFormula { get; set; }
        public string ValidationMessage { get; set; }
        /// <summary>
        /// Every list gets the same icon here. SharePoint gives an icon that depends on the list's
        /// type, so a document library has a different icon from a generic list.
        /// </summary>
        public string ImageUrl { get { return "/_layouts/15/images/itgen.png"; } }
        public PropertyValues AllProperties { get { return RootFolder.Properties; } }
        public Guid ParentWebId { get { return ParentWeb.Id; } }

        /// <summary>
        /// This schema has only the list's id, title, template, base type, root folder and fields.
        /// SharePoint's SchemaXml carries many more list attributes, along with its views and other
        /// settings.
        /// </summary>
        public string SchemaXml
        {
            get
            {
                return new XElement("List", new XAttribute("ID", Id.ToString("B").ToUpperInvariant()), new XAttribute("Title", Title),
                    new XAttribute("ServerTemplate", BaseTemplate), new XAttribute("BaseType", (int)BaseType), new XAttribute("RootFolder", RootFolder.ServerRelativeUrl),
                    new XElement("Fields", Fields.Select(f => XElement.Parse(f.SchemaXml)))).ToString(SaveOptions.DisableFormatting);
            }
        }

        internal IEnumerable<ListItem> AllItems { get { return _items; } }

        internal ListItem NewItem(Folder folder, FileSystemObjectType type, string leafName)
        {
            var item = new ListItem(this, _nextId++, type);
            item.SetPath(folder.ServerRelativeUrl, leafName);
            _items.Add(item);
            LastItemModifiedDate = DateTime.UtcNow;
            return item;
        }

        internal void RemoveItem(ListItem item)
        {
            _items.Remove(item);
            if (item.FileSystemObjectType == FileSystemObjectType.Folder)
            {
                var prefix = item.ServerRelativePath + "/";
                _items.RemoveAll(i => i.ServerRelativePath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
            }
        }

        public ListItem AddItem(ListItemCreationInformation parameters)
        {
            var folder = string.IsNullOrEmpty(parameters.FolderUrl) ? RootFolder : ParentWeb.GetFolderByServerRelativeUrl(parameters.FolderUrl);
            if (!folder.Exists) throw new ServerException("Folder not found: " + parameters.FolderUrl, "System.IO.DirectoryNotFoundException");
            var type = parameters.UnderlyingObjectType == FileSystemObjectType.Folder ? FileSystemObjectType.Folder : FileSystemObjectType.File;
            var item = NewItem(folder, type, parameters.LeafName);
            if (type == FileSystemObjectType.Folder) folder.Folders.Attach(new Folder(ParentWeb, this, item.ServerRelativePath, folder) { Item = item });
            return item;
        }

        public ListItem GetItemById(int id)
        {
            var item = _items.FirstOrDefault(i => i.Id == id);
            if (item == null) throw new ServerException("Item does not exist. It may have been deleted by another user.", "System.ArgumentException");
            return item;
        }

        public ListItem GetItemById(string id) { return GetItemById(int.Parse(id, CultureInfo.InvariantCulture)); }

        public ListItem GetItemByUniqueId(Guid uniqueId)
        {
            var item = _items.FirstOrDefault(i => i.UniqueId == uniqueId);
            if (item == null) throw new ServerException("Item does not exist.", "System.ArgumentException");
            return item;
        }

        /// <summary>The items a CAML query selects: its folder (or the root folder), recursive when the view's Scope says so, filtered by the Where clause, cut at RowLimit.</summary>
        public ListItemCollection GetItems(CamlQuery query)
        {
            var result = new ListItemCollection();
            result.Items.AddRange(CamlEvaluator.Select(this, query ?? CamlQuery.CreateAllItemsQuery()));
            return result;
        }

        public ListItemCollection GetItemsByIds(IEnumerable<int> ids)
        {
            var result = new ListItemCollection();
            result.Items.AddRange(_items.Where(i => ids.Contains(i.Id)));
            return result;
        }

        public View GetView(Guid viewGuid) { return Views.GetById(viewGuid); }

        public void Update() { LastItemModifiedDate = DateTime.UtcNow; }

        public void DeleteObject()
        {
            if (!AllowDeletion) throw new ServerException("This list cannot be deleted.", "Microsoft.SharePoint.SPException");
            ParentWeb.Lists.Items.Remove(this);
        }

        /// <summary>
        /// The list is deleted outright, and the returned Guid is a fresh one that is not tied to
        /// anything. SharePoint moves the list to the recycle bin, where it can be restored, and
        /// returns the recycle bin item's id.
        /// </summary>
        public ClientResult<Guid> Recycle() { DeleteObject(); return new ClientResult<Guid>(Guid.NewGuid()); }

        /// <summary>
        /// clearSubscopes is ignored. In SharePoint, passing true also resets the unique
        /// permissions of the list's folders and items.
        /// </summary>
        public void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes)
        {
            if (HasUniqueRoleAssignments) return;
            HasUniqueRoleAssignments = true;
            if (copyRoleAssignments) RoleAssignments.CopyFrom(ParentWeb.RoleAssignments);
        }

        public void ResetRoleInheritance() { RoleAssignments.Items.Clear(); HasUniqueRoleAssignments = false; }

        /// <summary>
        /// The parent web's permissions are returned even after the list breaks inheritance. In
        /// SharePoint, a list with unique role assignments has its effective permissions decided by
        /// those assignments.
        /// </summary>
        public BasePermissions EffectiveBasePermissions { get { return ParentWeb.EffectiveBasePermissions; } }
    }

    public class ListItemCreationInformation
    {
        public string FolderUrl { get; set; }
        public string LeafName { get; set; }
        public FileSystemObjectType UnderlyingObjectType { get; set; }
    }

    [Serializable]
    public class ListItemCollectionPosition : ClientValueObject
    {
        public string PagingInfo { get; set; }
    }

    [Serializable]
    public class ListItemCollection : ClientObjectCollection<ListItem>
    {
        public ListItemCollectionPosition ListItemCollectionPosition { get; internal set; }
        public ListItem GetById(int id) { return Items.FirstOrDefault(i => i.Id == id); }
    }

    [Serializable]
    public class ListItem : SecurableObject
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.Ordinal);

        internal ListItem(List list, int id, FileSystemObjectType type)
        {
            ParentList = list;
            Id = id;
            FileSystemObjectType = type;
            UniqueId = Guid.NewGuid();
            var now = DateTime.UtcNow;
            var user = list.ParentWeb.CurrentUser;
            _values["ID"] = id;
            _values["Created"] = now;
            _values["Modified"] = now;
            _values["Author"] = new FieldUserValue { LookupId = user.Id, LookupValue = user.Title, Email = user.Email };
            _values["Editor"] = new FieldUserValue { LookupId = user.Id, LookupValue = user.Title, Email = user.Email };
            _values["FSObjType"] = type == FileSystemObjectType.Folder ? "1" : "0";
            _values["_UIVersionString"] = "1.0";
            _values["UniqueId"] = UniqueId;
            var ct = list.ContentTypes.FirstOrDefault(c => type == FileSystemObjectType.Folder ? c.StringId.StartsWith("0x0120") : !c.StringId.StartsWith("0x0120"));
            _values["ContentTypeId"] = new ContentTypeId(ct != null ? ct.StringId : type == FileSystemObjectType.Folder ? "0x0120" : "0x01");
        }

        public int Id { get; private set; }
        public Guid UniqueId { get; private set; }
        public List ParentList { get; private set; }
        public FileSystemObjectType FileSystemObjectType { get; private set; }
        public File File { get; internal set; }
        public Folder Folder { get; internal set; }
        public Dictionary<string, object> FieldValues { get { return _values; } }
        /// <summary>
        /// Each value is turned into a string and HTML-encoded. SharePoint renders each value by
        /// its field type, so a user or lookup field, for example, comes back as display markup
        /// rather than as the encoded object text.
        /// </summary>
        public FieldStringValues FieldValuesAsHtml
        {
            get { return new FieldStringValues(_values.ToDictionary(p => p.Key, p => System.Net.WebUtility.HtmlEncode(Convert.ToString(p.Value, CultureInfo.InvariantCulture)))); }
        }
        public AttachmentCollection AttachmentFiles { get { return _attachments ?? (_attachments = new AttachmentCollection(this)); } }
        private AttachmentCollection _attachments;
        public new RoleAssignmentCollection RoleAssignments { get { return RoleAssignmentCollection.Read(this, _roles ?? (_roles = new RoleAssignmentCollection(this))); } }
        internal override RoleAssignmentCollection SecurableRoleAssignments { get { return RoleAssignments; } }
        internal override bool SecurableHasUniqueRoleAssignments { get { return HasUniqueRoleAssignments; } }
        internal override SecurableObject InheritsFrom { get { return ParentList.AllItems.FirstOrDefault(i => i.ServerRelativePath == Dir) ?? (SecurableObject)ParentList; } }
        private RoleAssignmentCollection _roles;
        public new bool HasUniqueRoleAssignments { get; private set; }
        public string DisplayName { get { return FileSystemObjectType == FileSystemObjectType.Folder || File != null ? System.IO.Path.GetFileNameWithoutExtension(Leaf) : (this["Title"] as string); } }
        public ContentType ContentType { get { var id = this["ContentTypeId"] as ContentTypeId; return id == null ? null : ParentList.ContentTypes.FirstOrDefault(c => c.StringId == id.StringValue); } }
        /// <summary>The item's versions, newest first: one when its file is added and one per Update, each with the values the item had then.</summary>
        public ListItemVersionCollection Versions { get { return _versions; } }
        private readonly ListItemVersionCollection _versions = new ListItemVersionCollection();

        internal string Leaf { get { return _values["FileLeafRef"] as string; } }
        internal string ServerRelativePath { get { return _values["FileRef"] as string; } }
        internal string Dir { get { return _values["FileDirRef"] as string; } }

        internal void SetPath(string folder, string leaf)
        {
            _values["FileLeafRef"] = leaf;
            _values["FileDirRef"] = folder;
            _values["FileRef"] = folder.TrimEnd('/') + "/" + leaf;
        }

        public object this[string fieldName]
        {
            get { object value; return _values.TryGetValue(fieldName, out value) ? value : null; }
            set
            {
                // A user given by its id (a user value, or the id itself in a user field) is kept as a user value with the site user's name, as the host gives it back.
                if (value is int && ParentList.Fields.Items.Any(f => f.InternalName == fieldName && f.FieldTypeKind == FieldType.User)) value = new FieldUserValue { LookupId = (int)value };
                var user = value as FieldUserValue;
                if (user != null && user.LookupValue == null) user.LookupValue = ParentList.ParentWeb.SiteUsers.Where(u => u.Id == user.LookupId).Select(u => u.Title).FirstOrDefault();
                _values[fieldName] = value; _modifiedSet |= fieldName == "Modified";
            }
        }
        private bool _modifiedSet;

        /// <summary>Writes the values set on the item (a Modified set on it is kept); a new FileLeafRef renames (moves) the item's file or folder.</summary>
        public void Update()
        {
            ApplyRename();
            if (!_modifiedSet) _values["Modified"] = DateTime.UtcNow;
            _modifiedSet = false;
            if (ParentList.EnableVersioning && File != null) File.AddVersion();
            else if (ParentList.EnableVersioning && _versions.Count > 0) _values["_UIVersionString"] = (_versions.Count + 1) + ".0";
            AddItemVersion();
        }

        /// <summary>Keeps the item's values as its current version, with its id (_UIVersion, major * 512 + minor); the earlier ones are no longer current.</summary>
        internal void AddItemVersion()
        {
            foreach (var earlier in _versions.Items) earlier.FieldValues["_IsCurrentVersion"] = false;
            var label = Version.Parse(_values["_UIVersionString"] as string);
            _versions.Items.Insert(0, new ListItemVersion(_values["_UIVersionString"] as string,
                new Dictionary<string, object>(_values) { ["_UIVersion"] = label.Major * 512 + label.Minor, ["_IsCurrentVersion"] = true }));
        }

        public void SystemUpdate() { ApplyRename(); }

        public void UpdateOverwriteVersion() { ApplyRename(); if (!_modifiedSet) _values["Modified"] = DateTime.UtcNow; _modifiedSet = false; }

        private void ApplyRename()
        {
            var leaf = Leaf;
            var path = ServerRelativePath;
            if (path == null || leaf == null) return;
            var expected = Dir.TrimEnd('/') + "/" + leaf;
            if (expected == path) return;
            _values["FileRef"] = expected;
            if (Folder != null) Folder.Move(expected);
            if (File != null) File.ServerRelativeUrl = expected;
        }

        public void DeleteObject() { ParentList.RemoveItem(this); if (Folder != null) Folder.Detach(); if (File != null) File.Detach(); }

        /// <summary>
        /// As with List.Recycle, the item is deleted outright and the Guid is random. SharePoint
        /// sends the item to the recycle bin and returns that recycle bin entry's id.
        /// </summary>
        public ClientResult<Guid> Recycle() { DeleteObject(); return new ClientResult<Guid>(Guid.NewGuid()); }

        /// <summary>
        /// The string is stored as given. SharePoint parses it by the field's type, so a number,
        /// date or lookup field holds the parsed value rather than the text.
        /// </summary>
        public void ParseAndSetFieldValue(string fieldName, string value) { this[fieldName] = value; }

        /// <summary>
        /// enableSharingForWebLinks and datesInUtc are ignored. In SharePoint, datesInUtc set to
        /// true makes the date values be read as UTC rather than in the site's time zone.
        /// </summary>
        public IList<ListItemFormUpdateValue> ValidateUpdateListItem(IList<ListItemFormUpdateValue> formValues, bool bNewDocumentUpdate, string checkInComment, bool enableSharingForWebLinks, bool datesInUtc)
        {
            return ValidateUpdateListItem(formValues, bNewDocumentUpdate, checkInComment);
        }

        public IList<ListItemFormUpdateValue> ValidateUpdateListItem(IList<ListItemFormUpdateValue> formValues, bool bNewDocumentUpdate, string checkInComment)
        {
            // A moderation status the field does not take (its choices are 0 to 4) comes back with its error and nothing is written, as on the host.
            var wrong = formValues.FirstOrDefault(v => v.FieldName == "_ModerationStatus" && !new[] { "0", "1", "2", "3", "4" }.Contains(v.FieldValue));
            if (wrong != null) return formValues.Select(v => new ListItemFormUpdateValue { FieldName = v.FieldName, FieldValue = v.FieldValue, HasException = v == wrong, ErrorMessage = v == wrong ? "Invalid choice value." : null }).ToList();
            foreach (var value in formValues) this[value.FieldName] = value.FieldValue;
            // A new document's values go into the version its upload made, as the host writes them; other updates make a version.
            if (!bNewDocumentUpdate) Update();
            else { UpdateOverwriteVersion(); if (_versions.Count > 0) _versions.Items.RemoveAt(0); AddItemVersion(); }
            return formValues.Select(v => new ListItemFormUpdateValue { FieldName = v.FieldName, FieldValue = v.FieldValue }).ToList();
        }

        /// <summary>
        /// clearSubscopes is ignored here too, whereas SharePoint clears unique permissions below
        /// the item when it is true.
        /// </summary>
        public void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes)
        {
            if (HasUniqueRoleAssignments) return;
            HasUniqueRoleAssignments = true;
            if (copyRoleAssignments) RoleAssignments.CopyFrom(InheritsFrom.RoleAssignments);
        }

        public void ResetRoleInheritance() { RoleAssignments.Items.Clear(); HasUniqueRoleAssignments = false; }

        public BasePermissions EffectiveBasePermissions { get { return ParentList.EffectiveBasePermissions; } }
    }

    public class ListItemFormUpdateValue
    {
        public string FieldName { get; set; }
        public string FieldValue { get; set; }
        public bool HasException { get; set; }
        public string ErrorMessage { get; set; }
    }

    [Serializable]
    public class Folder : ClientObject
    {
        private readonly Web _web;
        private readonly List _list;
        private bool _exists = true;

        internal Folder(Web web, List list, string serverRelativeUrl, Folder parent)
        {
            _web = web;
            _list = list;
            ServerRelativeUrl = serverRelativeUrl;
            ParentFolder = parent;
            Folders = new FolderCollection(this);
            Files = new FileCollection(this);
            Properties = new PropertyValues();
            UniqueId = Guid.NewGuid();
            TimeCreated = DateTime.UtcNow;
            TimeLastModified = TimeCreated;
        }

        internal static Folder Missing(Web web, string path) { return new Folder(web, null, path, null) { _exists = false }; }

        internal ListItem Item { get; set; }
        internal List List { get { return _list; } }
        public string Name { get { return ServerRelativeUrl.Substring(ServerRelativeUrl.LastIndexOf('/') + 1); } }
        public string ServerRelativeUrl { get; private set; }
        public Guid UniqueId { get; private set; }
        public bool Exists { get { return _exists; } }
        public int ItemCount { get { return Folders.Count + Files.Count; } }
        public string WelcomePage { get; set; }
        public DateTime TimeCreated { get; private set; }
        public DateTime TimeLastModified { get; internal set; }
        public Folder ParentFolder { get; private set; }
        public FolderCollection Folders { get; private set; }
        public FileCollection Files { get; private set; }
        public PropertyValues Properties { get; private set; }
        public IList<ContentTypeId> ContentTypeOrder { get; set; }
        public IList<ContentTypeId> UniqueContentTypeOrder { get; set; }

        public ListItem ListItemAllFields
        {
            get
            {
                if (!_exists) throw new ServerException("File Not Found.", "System.IO.FileNotFoundException");
                return Item;
            }
        }

        public void Update() { TimeLastModified = DateTime.UtcNow; }

        public void DeleteObject()
        {
            if (!_exists) throw new ServerException("File Not Found.", "System.IO.FileNotFoundException");
            if (Item != null) Item.DeleteObject(); else Detach();
        }

        internal void Detach()
        {
            if (ParentFolder != null) ParentFolder.Folders.Items.Remove(this);
            _exists = false;
        }

        internal void Move(string newUrl)
        {
            var old = ServerRelativeUrl;
            ServerRelativeUrl = newUrl;
            foreach (var f in Folders) f.Move(newUrl + f.ServerRelativeUrl.Substring(old.Length));
            foreach (var f in Files) f.ServerRelativeUrl = newUrl + f.ServerRelativeUrl.Substring(old.Length);
            if (_list != null)
                foreach (var item in _list.AllItems.Where(i => i.Dir != null && (i.Dir == old || i.Dir.StartsWith(old + "/"))).ToList())
                    item.SetPath(newUrl + item.Dir.Substring(old.Length), item.Leaf);
        }

        public void MoveToUsingPath(ResourcePath newPath) { MoveTo(newPath.DecodedUrl); }

        public void MoveTo(string newUrl)
        {
            if (Item == null) throw new ServerException("The folder cannot be moved.", "Microsoft.SharePoint.SPException");
            Item["FileLeafRef"] = newUrl.Substring(newUrl.TrimEnd('/').LastIndexOf('/') + 1).TrimEnd('/');
            Item.Update();
        }

        internal Folder FindFolder(string path)
        {
            if (string.Equals(ServerRelativeUrl, path, StringComparison.OrdinalIgnoreCase)) return this;
            if (!path.StartsWith(ServerRelativeUrl + "/", StringComparison.OrdinalIgnoreCase)) return null;
            foreach (var f in Folders)
            {
                var found = f.FindFolder(path);
                if (found != null) return found;
            }
            return null;
        }

        internal File FindFile(string path)
        {
            var slash = path.LastIndexOf('/');
            if (slash < 0) return null;
            var folder = FindFolder(path.Substring(0, slash));
            return folder == null ? null : folder.Files.FirstOrDefault(f => string.Equals(f.ServerRelativeUrl, path, StringComparison.OrdinalIgnoreCase));
        }
    }

    [Serializable]
    public class FolderCollection : ClientObjectCollection<Folder>
    {
        private readonly Folder _parent;
        internal FolderCollection(Folder parent) { _parent = parent; }

        internal void Attach(Folder folder) { Items.Add(folder); }

        /// <summary>Adds a folder under this one (a path of several levels adds each level); an existing folder is returned as it is.</summary>
        public Folder Add(string url)
        {
            var path = url.StartsWith("/") ? Uri.UnescapeDataString(url).TrimEnd('/') : _parent.ServerRelativeUrl + "/" + url.Trim('/');
            var current = _parent;
            foreach (var part in path.Substring(_parent.ServerRelativeUrl.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var next = current.Folders.FirstOrDefault(f => string.Equals(f.Name, part, StringComparison.OrdinalIgnoreCase));
                if (next == null)
                {
                    var list = current.List;
                    if (list != null)
                    {
                        var item = list.NewItem(current, FileSystemObjectType.Folder, part);
                        next = new Folder(list.ParentWeb, list, item.ServerRelativePath, current) { Item = item };
                        item.Folder = next;
                    }
                    else
                    {
                        next = new Folder(null, null, current.ServerRelativeUrl + "/" + part, current);
                    }
                    current.Folders.Attach(next);
                }
                current = next;
            }
            return current;
        }

        public Folder GetByUrl(string url)
        {
            return Items.FirstOrDefault(f => string.Equals(f.Name, url.Trim('/'), StringComparison.OrdinalIgnoreCase) || string.Equals(f.ServerRelativeUrl, url.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
        }
    }

    public class FileCreationInformation
    {
        public string Url { get; set; }
        public byte[] Content { get; set; }
        public Stream ContentStream { get; set; }
        public bool Overwrite { get; set; }
    }

    public class FileInformation : IDisposable
    {
        internal FileInformation(Stream stream) { Stream = stream; }
        public Stream Stream { get; private set; }
        public void Dispose() { Stream.Dispose(); }
    }

    [Serializable]
    public class FileCollection : ClientObjectCollection<File>
    {
        private readonly Folder _folder;
        internal FileCollection(Folder folder) { _folder = folder; }

        /// <summary>
        /// Uploads a file into the folder; an existing file is replaced only when Overwrite is set, and in a library that keeps
        /// versions its earlier content stays as a version and the upload is a new one.
        /// </summary>
        public File Add(FileCreationInformation parameters)
        {
            var leaf = parameters.Url.Substring(parameters.Url.LastIndexOf('/') + 1);
            var bytes = parameters.Content;
            if (bytes == null && parameters.ContentStream != null)
            {
                using (var ms = new MemoryStream()) { parameters.ContentStream.CopyTo(ms); bytes = ms.ToArray(); }
            }
            var existing = Items.FirstOrDefault(f => string.Equals(f.Name, leaf, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                if (!parameters.Overwrite) throw new ServerException("A file with the name " + existing.ServerRelativeUrl + " already exists.", "Microsoft.SharePoint.SPFileCollectionException");
                bool versioned = existing.ListItemAllFields.ParentList.EnableVersioning;
                if (versioned) existing.AddVersion();
                existing.SetContent(bytes ?? new byte[0]);
                if (versioned) existing.ListItemAllFields.AddItemVersion();
                return existing;
            }
            var list = _folder.List;
            if (list == null || list.BaseType != BaseType.DocumentLibrary && list.BaseTemplate != 119)
                throw new ServerException("Files can be added only to a document library.", "Microsoft.SharePoint.SPException");
            var item = list.NewItem(_folder, FileSystemObjectType.File, leaf);
            var file = new File(list.ParentWeb, item, item.ServerRelativePath, _folder);
            file.SetContent(bytes ?? new byte[0]);
            item.File = file;
            item.AddItemVersion();
            Items.Add(file);
            return file;
        }

        public File Add(string url, byte[] content, bool overwrite) { return Add(new FileCreationInformation { Url = url, Content = content, Overwrite = overwrite }); }

        /// <summary>Adds an empty page (standard, wiki or modern) at the server-relative URL.</summary>
        public File AddTemplateFile(string urlOfFile, TemplateFileType templateFileType)
        {
            var leaf = urlOfFile.Substring(urlOfFile.LastIndexOf('/') + 1);
            var file = Add(new FileCreationInformation { Url = leaf, Content = new byte[0], Overwrite = false });
            file.ListItemAllFields["ClientSideApplicationId"] = templateFileType == TemplateFileType.ClientSidePage ? "b6917cb1-93a0-4b97-a84d-7cf49975d4ec" : null;
            return file;
        }

        public File GetByUrl(string url) { return Items.FirstOrDefault(f => string.Equals(f.Name, url, StringComparison.OrdinalIgnoreCase) || string.Equals(f.ServerRelativeUrl, url, StringComparison.OrdinalIgnoreCase)); }
    }

    [Serializable]
    public class File : ClientObject
    {
        private readonly Web _web;
        private readonly ListItem _item;
        private byte[] _content;
        private bool _exists = true;

        internal File(Web web, ListItem item, string serverRelativeUrl, Folder folder)
        {
            _web = web;
            _item = item;
            ServerRelativeUrl = serverRelativeUrl;
            Folder = folder;
            UniqueId = item != null ? item.UniqueId : Guid.NewGuid();
            TimeCreated = DateTime.UtcNow;
            TimeLastModified = TimeCreated;
            Versions = new FileVersionCollection();
            MajorVersion = 1;
            CheckOutType = CheckOutType.None;
            Level = FileLevel.Published;
        }

        internal static File Missing(Web web, string path) { return new File(web, null, path, null) { _exists = false }; }

        /// <summary>A file object not yet bound to a file on the site (replaced by Files.Add).</summary>
        public File(ClientRuntimeContext context, ObjectPath objectPath) : this(null, null, null, null) { Context = context; _exists = false; }

        public string Name { get { return ServerRelativeUrl.Substring(ServerRelativeUrl.LastIndexOf('/') + 1); } }
        public string ServerRelativeUrl { get; internal set; }
        public string Title { get { return _item == null ? null : _item["Title"] as string; } }
        public Guid UniqueId { get; private set; }
        public bool Exists { get { return _exists; } }
        public long Length { get { return _content == null ? 0 : _content.Length; } }
        public DateTime TimeCreated { get; private set; }
        public DateTime TimeLastModified { get; private set; }
        public CheckOutType CheckOutType { get; private set; }
        public string CheckInComment { get; private set; }
        public int MajorVersion { get; private set; }
        public int MinorVersion { get; private set; }
        public string UIVersionLabel { get { return MajorVersion + "." + MinorVersion; } }
        public int UIVersion { get { return MajorVersion * 512 + MinorVersion; } }
        public FileLevel Level { get; private set; }
        public FileVersionCollection Versions { get; private set; }
        /// <summary>
        /// Author and ModifiedBy always give the context's current user, and CheckedOutByUser does
        /// too whenever the file is checked out. SharePoint returns the users who actually created,
        /// last changed and checked out the file.
        /// </summary>
        public User Author { get { return _web.CurrentUser; } }
        public User ModifiedBy { get { return _web.CurrentUser; } }
        public User CheckedOutByUser { get { return CheckOutType == CheckOutType.None ? null : _web.CurrentUser; } }
        internal Folder Folder { get; private set; }

        public ListItem ListItemAllFields
        {
            get
            {
                if (!_exists) throw new ServerException("File Not Found.", "System.IO.FileNotFoundException");
                return _item;
            }
        }

        internal void SetContent(byte[] content)
        {
            _content = content;
            TimeLastModified = DateTime.UtcNow;
            if (_item != null) _item["File_x0020_Size"] = _item["FileSizeDisplay"] = Length.ToString(CultureInfo.InvariantCulture);
        }

        internal void AddVersion()
        {
            var version = new FileVersion(UIVersionLabel, _content, TimeLastModified, CheckInComment);
            version.Url = "_vti_history/" + version.ID + "/" + ServerRelativeUrl.Substring(_web.ServerRelativeUrl.TrimEnd('/').Length).TrimStart('/');
            Versions.Items.Add(version);
            if (_item.ParentList.EnableMinorVersions) MinorVersion++; else { MajorVersion++; MinorVersion = 0; }
            _item["_UIVersionString"] = UIVersionLabel;
        }

        internal void Detach()
        {
            if (Folder != null) Folder.Files.Items.Remove(this);
            _exists = false;
        }

        private void EnsureExists()
        {
            if (!_exists) throw new ServerException("File Not Found.", "System.IO.FileNotFoundException");
        }

        public ClientResult<Stream> OpenBinaryStream()
        {
            EnsureExists();
            return new ClientResult<Stream>(new MemoryStream(_content ?? new byte[0], false));
        }

        public void SaveBinary(FileSaveBinaryInformation parameters)
        {
            EnsureExists();
            SetContent(parameters.Content);
        }

        public void CheckOut() { EnsureExists(); CheckOutType = CheckOutType.Online; }

        public void UndoCheckOut() { EnsureExists(); CheckOutType = CheckOutType.None; }

        public void CheckIn(string comment, CheckinType checkInType)
        {
            EnsureExists();
            CheckOutType = CheckOutType.None;
            CheckInComment = comment;
            if (checkInType == CheckinType.MajorCheckIn) { MajorVersion += MinorVersion > 0 ? 1 : 0; MinorVersion = 0; Level = FileLevel.Published; }
            else if (checkInType == CheckinType.MinorCheckIn) Level = FileLevel.Draft;
        }

        public void Publish(string comment) { EnsureExists(); if (MinorVersion > 0) { MajorVersion++; MinorVersion = 0; } Level = FileLevel.Published; CheckInComment = comment; }

        public void UnPublish(string comment) { EnsureExists(); Level = FileLevel.Draft; }

        public void Approve(string comment) { EnsureExists(); if (_item != null) _item["_ModerationStatus"] = 0; }

        public void Deny(string comment) { EnsureExists(); if (_item != null) _item["_ModerationStatus"] = 1; }

        public void DeleteObject() { EnsureExists(); if (_item != null) _item.DeleteObject(); else Detach(); }

        /// <summary>
        /// Deletion is outright here, with a random Guid. SharePoint moves the file to the recycle
        /// bin and returns the recycle bin item's id.
        /// </summary>
        public ClientResult<Guid> Recycle() { DeleteObject(); return new ClientResult<Guid>(Guid.NewGuid()); }

        public void Update() { EnsureExists(); TimeLastModified = DateTime.UtcNow; }

        public void MoveToUsingPath(ResourcePath newPath, MoveOperations flags) { MoveTo(newPath.DecodedUrl, flags); }

        public void MoveTo(string newUrl, MoveOperations flags)
        {
            EnsureExists();
            var target = _web.GetFileByServerRelativeUrl(newUrl);
            if (target.Exists && (flags & MoveOperations.Overwrite) == 0) throw new ServerException("A file with the name " + newUrl + " already exists.", "Microsoft.SharePoint.SPFileCollectionException");
            var slash = newUrl.LastIndexOf('/');
            var folder = _web.GetFolderByServerRelativeUrl(newUrl.Substring(0, slash));
            if (!folder.Exists) throw new ServerException("Folder not found: " + newUrl.Substring(0, slash), "System.IO.DirectoryNotFoundException");
            if (target.Exists) target.DeleteObject();
            var added = folder.Files.Add(new FileCreationInformation { Url = newUrl.Substring(slash + 1), Content = _content, Overwrite = true });
            foreach (var pair in _item.FieldValues.Where(p => p.Key != "ID" && p.Key != "FileLeafRef" && p.Key != "FileRef" && p.Key != "FileDirRef" && p.Key != "UniqueId"))
                added.ListItemAllFields[pair.Key] = pair.Value;
            DeleteObject();
        }

        public void CopyTo(string strNewUrl, bool bOverWrite)
        {
            EnsureExists();
            var slash = strNewUrl.LastIndexOf('/');
            var folder = _web.GetFolderByServerRelativeUrl(strNewUrl.Substring(0, slash));
            folder.Files.Add(new FileCreationInformation { Url = strNewUrl.Substring(slash + 1), Content = _content, Overwrite = bOverWrite });
        }

        private readonly Dictionary<Guid, MemoryStream> _uploads = new Dictionary<Guid, MemoryStream>();

        /// <summary>Starts a chunked upload; the file's content is replaced when FinishUpload is called.</summary>
        public ClientResult<long> StartUpload(Guid uploadId, Stream stream)
        {
            EnsureExists();
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            _uploads[uploadId] = buffer;
            return new ClientResult<long>(buffer.Length);
        }

        public ClientResult<long> ContinueUpload(Guid uploadId, long fileOffset, Stream stream)
        {
            var buffer = UploadAt(uploadId, fileOffset);
            stream.CopyTo(buffer);
            return new ClientResult<long>(buffer.Length);
        }

        public File FinishUpload(Guid uploadId, long fileOffset, Stream stream)
        {
            var buffer = UploadAt(uploadId, fileOffset);
            stream.CopyTo(buffer);
            _uploads.Remove(uploadId);
            SetContent(buffer.ToArray());
            return this;
        }

        public void CancelUpload(Guid uploadId) { _uploads.Remove(uploadId); }

        private MemoryStream UploadAt(Guid uploadId, long fileOffset)
        {
            MemoryStream buffer;
            if (!_uploads.TryGetValue(uploadId, out buffer)) throw new ServerException("The upload session was not found.", "Microsoft.SharePoint.SPException");
            if (buffer.Length != fileOffset) throw new ServerException("The offset does not match the bytes uploaded so far.", "Microsoft.SharePoint.SPException");
            return buffer;
        }

        public static void SaveBinaryDirect(ClientContext context, string serverRelativeUrl, Stream stream, bool overwriteIfExists)
        {
            var slash = serverRelativeUrl.LastIndexOf('/');
            var folder = context.Web.GetFolderByServerRelativeUrl(serverRelativeUrl.Substring(0, slash));
            if (!folder.Exists) throw new System.Net.WebException("The remote server returned an error: (409) Conflict.");
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                folder.Files.Add(new FileCreationInformation { Url = serverRelativeUrl.Substring(slash + 1), Content = ms.ToArray(), Overwrite = overwriteIfExists });
            }
        }

        public static FileInformation OpenBinaryDirect(ClientContext context, string serverRelativeUrl)
        {
            var file = context.Web.GetFileByServerRelativeUrl(serverRelativeUrl);
            if (!file.Exists) throw new System.Net.WebException("The remote server returned an error: (404) Not Found.");
            return new FileInformation(new MemoryStream(file._content ?? new byte[0], false));
        }
    }

    [Serializable]
    public class ListItemVersion : ClientObject
    {
        internal ListItemVersion(string label, Dictionary<string, object> values)
        {
            VersionLabel = label;
            FieldValues = values;
            Created = DateTime.UtcNow;
        }

        public string VersionLabel { get; private set; }
        public DateTime Created { get; private set; }
        public Dictionary<string, object> FieldValues { get; private set; }
        public object this[string fieldName] { get { object v; return FieldValues.TryGetValue(fieldName, out v) ? v : null; } }
    }

    [Serializable]
    public class ListItemVersionCollection : ClientObjectCollection<ListItemVersion> { }

    public enum FileLevel { Published = 1, Draft = 2, Checkout = 255 }

    public class FileSaveBinaryInformation
    {
        public byte[] Content { get; set; }
        public Stream ContentStream { get; set; }
    }

    [Serializable]
    public class FileVersion : ClientObject
    {
        private readonly byte[] _content;
        internal FileVersion(string label, byte[] content, DateTime created, string comment)
        {
            VersionLabel = label;
            _content = content;
            Created = created;
            CheckInComment = comment;
            Size = content == null ? 0 : content.Length;
        }

        public int ID { get { var label = Version.Parse(VersionLabel); return label.Major * 512 + label.Minor; } }
        public string Url { get; internal set; }
        public string VersionLabel { get; private set; }
        public DateTime Created { get; private set; }
        public string CheckInComment { get; private set; }
        public int Size { get; private set; }
        public bool IsCurrentVersion { get { return false; } }
        public ClientResult<Stream> OpenBinaryStream() { return new ClientResult<Stream>(new MemoryStream(_content ?? new byte[0], false)); }
    }

    [Serializable]
    public class FileVersionCollection : ClientObjectCollection<FileVersion>
    {
        public FileVersion GetById(int versionid) { return Items.FirstOrDefault(v => v.ID == versionid); }
    }

    [Serializable]
    public class Attachment : ClientObject
    {
        internal byte[] Content;
        public string FileName { get; internal set; }
        public string ServerRelativeUrl { get; internal set; }
        /// <summary>
        /// The body is empty, so the attachment stays in its collection and the item's Attachments
        /// value is unchanged. SharePoint deletes the attachment file from the item.
        /// </summary>
        public void DeleteObject() { }
    }

    public class AttachmentCreationInformation
    {
        public string FileName { get; set; }
        public Stream ContentStream { get; set; }
    }

    [Serializable]
    public class AttachmentCollection : ClientObjectCollection<Attachment>
    {
        private readonly ListItem _item;
        internal AttachmentCollection(ListItem item) { _item = item; }

        public Attachment Add(AttachmentCreationInformation attachmentCreationInfo)
        {
            if (!_item.ParentList.EnableAttachments) throw new ServerException("Attachments are disabled for this list.", "Microsoft.SharePoint.SPException");
            byte[] bytes;
            using (var ms = new MemoryStream()) { attachmentCreationInfo.ContentStream.CopyTo(ms); bytes = ms.ToArray(); }
            var attachment = new Attachment
            {
                FileName = attachmentCreationInfo.FileName,
                Content = bytes,
                ServerRelativeUrl = _item.ParentList.RootFolder.ServerRelativeUrl + "/Attachments/" + _item.Id + "/" + attachmentCreationInfo.FileName
            };
            Items.RemoveAll(a => a.FileName == attachment.FileName);
            Items.Add(attachment);
            _item["Attachments"] = true;
            return attachment;
        }
    }
}

// Stand-in for SharePoint Online's client object model: site collections and webs kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Client
{
    [Serializable]
    public class Site : ClientObject
    {
        internal Site(string url)
        {
            Url = url;
            Id = Guid.NewGuid();
            ServerRelativeUrl = StandInTenant.ServerRelative(url);
            Features = new FeatureCollection();
        }

        public Guid Id { get; private set; }
        public string Url { get; private set; }
        public string ServerRelativeUrl { get; private set; }
        public Web RootWeb { get; internal set; }
        public FeatureCollection Features { get; private set; }
        public User Owner { get; set; }
        public bool AllowSelfServiceUpgrade { get; set; }

        /// <summary>Custom list templates saved to the site's gallery; the stand-in keeps none.</summary>
        public ListTemplateCollection GetCustomListTemplates(Web web) { return new ListTemplateCollection(); }
        public Web OpenWeb(string strUrl) { return FindWeb(strUrl.StartsWith("http") ? strUrl : StandInTenant.Authority(Url) + strUrl); }
        public Web OpenWebById(Guid gWebId) { return AllWebs().FirstOrDefault(w => w.Id == gWebId); }

        internal IEnumerable<Web> AllWebs()
        {
            var stack = new Stack<Web>();
            stack.Push(RootWeb);
            while (stack.Count > 0)
            {
                var web = stack.Pop();
                yield return web;
                foreach (var child in web.Webs) stack.Push(child);
            }
        }

        /// <summary>The deepest web whose URL is a prefix of the given absolute URL.</summary>
        internal Web FindWeb(string url)
        {
            var target = StandInTenant.Normalize(url);
            if (target.EndsWith(".aspx")) target = target.Substring(0, target.LastIndexOf('/'));
            return AllWebs().Where(w => StandInTenant.IsUnder(target, StandInTenant.Normalize(w.Url)))
                .OrderByDescending(w => w.Url.Length).FirstOrDefault();
        }
    }

    [Serializable]
    public class Web : SecurableObject
    {
        private readonly Dictionary<int, User> _users;
        private readonly Site _site;
        private BasePermissions _effective;

        internal Web(Site site, Web parent, string url, string title, uint lcid, string template)
        {
            _site = site;
            ParentWeb = parent;
            Url = url.TrimEnd('/');
            ServerRelativeUrl = StandInTenant.ServerRelative(Url);
            Title = title;
            Language = lcid;
            WebTemplate = template.Split('#')[0];
            Configuration = template.Contains("#") ? short.Parse(template.Split('#')[1]) : (short)0;
            Id = Guid.NewGuid();
            Created = DateTime.UtcNow;
            LastItemModifiedDate = Created;
            Webs = new WebCollection(this);
            Lists = new ListCollection(this);
            Fields = new FieldCollection(this, null);
            ContentTypes = new ContentTypeCollection(this, null);
            AllProperties = new PropertyValues();
            Navigation = new Navigation();
            RegionalSettings = new RegionalSettings(lcid);
            RootFolder = new Folder(this, null, ServerRelativeUrl, null);
            ListTemplates = new ListTemplateCollection();
            Features = new FeatureCollection();
            if (parent == null)
            {
                SiteUsers = new UserCollection(this);
                SiteGroups = new GroupCollection(this);
                RoleDefinitions = new RoleDefinitionCollection(this);
                RoleDefinitions.AddBuiltIn();
                BuiltInFields.AddTo(Fields);
                ContentTypes.AddBuiltIn();
                ListTemplates.AddBuiltIn();
                HasUniqueRoleAssignments = true;
            }
            else
            {
                SiteUsers = parent.SiteUsers;
                SiteGroups = parent.SiteGroups;
                RoleDefinitions = parent.RoleDefinitions;
            }
            _roles = new RoleAssignmentCollection(this);
            Lists.Add(new ListCreationInformation { Title = "Documents", Url = "Shared Documents", TemplateType = 101 });
        }

        public Guid Id { get; private set; }
        public string Url { get; private set; }
        public string ServerRelativeUrl { get; private set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public uint Language { get; private set; }
        public string WebTemplate { get; private set; }
        public short Configuration { get; private set; }
        public string WebTemplateConfiguration { get { return WebTemplate + "#" + Configuration; } }
        public DateTime Created { get; private set; }
        public DateTime LastItemModifiedDate { get; internal set; }
        public string MasterUrl { get; set; }
        public string CustomMasterUrl { get; set; }
        public bool QuickLaunchEnabled { get; set; }
        public bool TreeViewEnabled { get; set; }
        public string WelcomePage { get { return RootFolder.WelcomePage; } }
        public new bool HasUniqueRoleAssignments { get; private set; }
        internal override RoleAssignmentCollection SecurableRoleAssignments { get { return RoleAssignments; } }
        internal override bool SecurableHasUniqueRoleAssignments { get { return HasUniqueRoleAssignments; } }
        internal override SecurableObject InheritsFrom { get { return ParentWeb; } }
        public Web ParentWeb { get; private set; }
        public Site SiteCollection { get { return _site; } }
        public WebCollection Webs { get; private set; }
        public ListCollection Lists { get; private set; }
        public FieldCollection Fields { get; private set; }
        public ContentTypeCollection ContentTypes { get; private set; }
        public PropertyValues AllProperties { get; private set; }
        public Navigation Navigation { get; private set; }
        public RegionalSettings RegionalSettings { get; private set; }
        public Folder RootFolder { get; private set; }
        public UserCollection SiteUsers { get; private set; }
        public GroupCollection SiteGroups { get; private set; }
        public RoleDefinitionCollection RoleDefinitions { get; private set; }
        public new RoleAssignmentCollection RoleAssignments { get { return RoleAssignmentCollection.Read(this, _roles); } }
        private readonly RoleAssignmentCollection _roles;
        public ListTemplateCollection ListTemplates { get; private set; }
        public FeatureCollection Features { get; private set; }
        public Group AssociatedOwnerGroup { get; set; }
        public Group AssociatedMemberGroup { get; set; }
        public Group AssociatedVisitorGroup { get; set; }
        public List SiteUserInfoList { get { return Lists.FirstOrDefault(l => l.Title == "User Information List"); } }

        /// <summary>The fields of this web and of the webs above it.</summary>
        public FieldCollection AvailableFields
        {
            get
            {
                var all = new FieldCollection(this, null);
                for (var w = this; w != null; w = w.ParentWeb) all.Items.AddRange(w.Fields.Where(f => all.Items.All(a => a.Id != f.Id)));
                return all;
            }
        }

        public ContentTypeCollection AvailableContentTypes
        {
            get
            {
                var all = new ContentTypeCollection(this, null);
                for (var w = this; w != null; w = w.ParentWeb) all.Items.AddRange(w.ContentTypes.Where(c => all.Items.All(a => a.StringId != c.StringId)));
                return all;
            }
        }

        /// <summary>The signed-in account of a stand-in context: the site's first user, added as "app@standin" when there is none.</summary>
        public User CurrentUser
        {
            get { return SiteUsers.FirstOrDefault() ?? SiteUsers.AddUser("i:0i.t|ms.sp.ext|app@standin", "Stand-in app", null, true); }
        }

        public User EnsureUser(string logonName)
        {
            if (string.IsNullOrEmpty(logonName)) throw new ArgumentNullException("logonName");
            var user = SiteUsers.GetByLoginNameOrNull(logonName);
            if (user != null) return user;
            var account = logonName.Contains("|") ? logonName.Substring(logonName.LastIndexOf('|') + 1) : logonName;
            return SiteUsers.AddUser(logonName, account, account.Contains("@") ? account : null, false);
        }

        public User GetUserById(int userId) { return SiteUsers.GetById(userId); }

        public void Update() { LastItemModifiedDate = DateTime.UtcNow; }

        public void DeleteObject()
        {
            if (ParentWeb == null) throw new ServerException("The root web of a site collection cannot be deleted.", "Microsoft.SharePoint.SPException");
            ParentWeb.Webs.Items.Remove(this);
        }

        public void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes)
        {
            if (HasUniqueRoleAssignments) return;
            HasUniqueRoleAssignments = true;
            if (copyRoleAssignments && ParentWeb != null) RoleAssignments.CopyFrom(ParentWeb.RoleAssignments);
        }

        public void ResetRoleInheritance()
        {
            if (ParentWeb == null) return;
            RoleAssignments.Items.Clear();
            HasUniqueRoleAssignments = false;
        }

        public BasePermissions EffectiveBasePermissions
        {
            get
            {
                if (_effective == null) { _effective = new BasePermissions(); _effective.Set(PermissionKind.FullMask); }
                return _effective;
            }
        }

        public ClientResult<bool> DoesUserHavePermissions(BasePermissions permissionMask) { return new ClientResult<bool>(true); }

        public List GetList(string strUrl)
        {
            var path = strUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? StandInTenant.ServerRelative(strUrl) : strUrl.TrimEnd('/');
            var list = Lists.FirstOrDefault(l => string.Equals(l.RootFolder.ServerRelativeUrl, path, StringComparison.OrdinalIgnoreCase));
            if (list == null) throw new ServerException("List does not exist at " + strUrl, "System.IO.FileNotFoundException");
            return list;
        }

        public Folder GetFolderByServerRelativeUrl(string serverRelativeUrl)
        {
            var path = serverRelativeUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? StandInTenant.ServerRelative(serverRelativeUrl) : Uri.UnescapeDataString(serverRelativeUrl).TrimEnd('/');
            if (string.Equals(path, RootFolder.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase)) return RootFolder;
            foreach (var list in Lists)
            {
                var folder = list.RootFolder.FindFolder(path);
                if (folder != null) return folder;
            }
            return Folder.Missing(this, path);
        }

        public Folder GetFolderByServerRelativePath(ResourcePath serverRelativePath)
        {
            return GetFolderByServerRelativeUrl(serverRelativePath.DecodedUrl);
        }

        public File GetFileByServerRelativeUrl(string serverRelativeFileUrl)
        {
            var path = serverRelativeFileUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? StandInTenant.ServerRelative(serverRelativeFileUrl) : Uri.UnescapeDataString(serverRelativeFileUrl);
            foreach (var list in Lists)
            {
                var file = list.RootFolder.FindFile(path);
                if (file != null) return file;
            }
            return File.Missing(this, path);
        }

        public File GetFileByServerRelativePath(ResourcePath serverRelativePath) { return GetFileByServerRelativeUrl(serverRelativePath.DecodedUrl); }

        public File GetFileByUrl(string fileUrl) { return GetFileByServerRelativeUrl(fileUrl); }

        public File GetFileById(Guid uniqueId)
        {
            foreach (var list in Lists)
                foreach (var item in list.AllItems)
                    if (item.File != null && item.File.UniqueId == uniqueId) return item.File;
            return File.Missing(this, uniqueId.ToString());
        }

        public ListItem GetListItem(string strUrl)
        {
            var file = GetFileByServerRelativeUrl(strUrl);
            if (file.Exists) return file.ListItemAllFields;
            var folder = GetFolderByServerRelativeUrl(strUrl);
            if (folder.Exists && folder.ListItemAllFields != null) return folder.ListItemAllFields;
            throw new ServerException("File Not Found.", "System.IO.FileNotFoundException");
        }

        public WebTemplateCollection GetAvailableWebTemplates(uint lcid, bool doIncludeCrossLanguage)
        {
            return new WebTemplateCollection(lcid);
        }

        public ListTemplateCollection GetCustomListTemplates(Web web) { return new ListTemplateCollection(); }

        public void ApplyWebTemplate(string webTemplate)
        {
            WebTemplate = webTemplate.Split('#')[0];
            Configuration = webTemplate.Contains("#") ? short.Parse(webTemplate.Split('#')[1]) : (short)0;
        }

        public static string GetWebUrlFromPageUrl(ClientRuntimeContext context, string pageFullUrl)
        {
            var site = StandInTenant.FindSite(pageFullUrl);
            var web = site == null ? null : site.FindWeb(pageFullUrl);
            return web == null ? null : web.Url;
        }
    }

    [Serializable]
    public class WebCollection : ClientObjectCollection<Web>
    {
        private readonly Web _parent;
        internal WebCollection(Web parent) { _parent = parent; }

        public Web Add(WebCreationInformation parameters)
        {
            var url = _parent.Url + "/" + parameters.Url.Trim('/');
            if (Items.Any(w => string.Equals(w.Url, url, StringComparison.OrdinalIgnoreCase)))
                throw new ServerException("A site already exists at URL " + url, "Microsoft.SharePoint.SPException");
            var web = new Web(_parent.SiteCollection, _parent, url, parameters.Title, parameters.Language == 0 ? _parent.Language : (uint)parameters.Language,
                string.IsNullOrEmpty(parameters.WebTemplate) ? "STS#0" : parameters.WebTemplate) { Description = parameters.Description };
            if (!parameters.UseSamePermissionsAsParentSite) web.BreakRoleInheritance(true, false);
            Items.Add(web);
            return web;
        }
    }

    public class WebCreationInformation
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int Language { get; set; }
        public string WebTemplate { get; set; }
        public bool UseSamePermissionsAsParentSite { get; set; }
    }

    [Serializable]
    public class WebTemplate : ClientObject
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public uint Lcid { get; set; }
        public int Id { get; set; }
        public bool IsHidden { get; set; }
        public string DisplayCategory { get; set; }
    }

    [Serializable]
    public class WebTemplateCollection : ClientObjectCollection<WebTemplate>
    {
        internal WebTemplateCollection(uint lcid)
        {
            Items.Add(new WebTemplate { Name = "STS#0", Title = "Team Site", Lcid = lcid, Id = 1 });
            Items.Add(new WebTemplate { Name = "STS#1", Title = "Blank Site", Lcid = lcid, Id = 1 });
            Items.Add(new WebTemplate { Name = "BLOG#0", Title = "Blog", Lcid = lcid, Id = 9 });
        }

        public WebTemplate GetByName(string name) { return Items.FirstOrDefault(t => t.Name == name); }
    }

    /// <summary>A web's or folder's property bag.</summary>
    [Serializable]
    public class PropertyValues : ClientObject
    {
        public PropertyValues() { FieldValues = new Dictionary<string, object>(); }
        public Dictionary<string, object> FieldValues { get; private set; }
        public object this[string fieldName]
        {
            get { object v; return FieldValues.TryGetValue(fieldName, out v) ? v : null; }
            set { FieldValues[fieldName] = value; }
        }
    }

    [Serializable]
    public class Navigation : ClientObject
    {
        public Navigation()
        {
            QuickLaunch = new NavigationNodeCollection();
            TopNavigationBar = new NavigationNodeCollection();
        }

        public bool UseShared { get; set; }
        public NavigationNodeCollection QuickLaunch { get; private set; }
        public NavigationNodeCollection TopNavigationBar { get; private set; }
    }

    [Serializable]
    public class NavigationNode : ClientObject
    {
        public int Id { get; internal set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public bool IsExternal { get; internal set; }
        public NavigationNodeCollection Children { get; internal set; }
        public void Update() { }
        public void DeleteObject() { }
    }

    [Serializable]
    public class NavigationNodeCollection : ClientObjectCollection<NavigationNode>
    {
        public NavigationNode Add(NavigationNodeCreationInformation parameters)
        {
            var node = new NavigationNode { Id = Items.Count + 1000, Title = parameters.Title, Url = parameters.Url, IsExternal = parameters.IsExternal, Children = new NavigationNodeCollection() };
            if (parameters.AsLastNode || parameters.PreviousNode == null) Items.Add(node);
            else Items.Insert(Items.IndexOf(parameters.PreviousNode) + 1, node);
            return node;
        }
    }

    public class NavigationNodeCreationInformation
    {
        public string Title { get; set; }
        public string Url { get; set; }
        public bool IsExternal { get; set; }
        public bool AsLastNode { get; set; }
        public NavigationNode PreviousNode { get; set; }
    }

    [Serializable]
    public class Feature : ClientObject
    {
        public Guid DefinitionId { get; internal set; }
        public string DisplayName { get; internal set; }
    }

    [Serializable]
    public class FeatureCollection : ClientObjectCollection<Feature>
    {
        public Feature Add(Guid featureId, bool force, FeatureDefinitionScope featdefScope)
        {
            var feature = Items.FirstOrDefault(f => f.DefinitionId == featureId);
            if (feature == null) Items.Add(feature = new Feature { DefinitionId = featureId });
            return feature;
        }

        public void Remove(Guid featureId, bool force) { Items.RemoveAll(f => f.DefinitionId == featureId); }
        public Feature GetById(Guid featureId) { return Items.FirstOrDefault(f => f.DefinitionId == featureId); }
    }

    [Serializable]
    public class RegionalSettings : ClientObject
    {
        internal RegionalSettings(uint lcid)
        {
            LocaleId = lcid;
            TimeZone = new TimeZone();
            TimeZones = new TimeZoneCollection();
            TimeZones.Items.Add(TimeZone);
        }

        public uint LocaleId { get; set; }
        public short CalendarType { get; set; }
        public short Time24 { get; set; }
        public short AdjustHijriDays { get; set; }
        public int FirstDayOfWeek { get; set; }
        public TimeZone TimeZone { get; set; }
        public TimeZoneCollection TimeZones { get; private set; }
        public void Update() { }
    }

    /// <summary>The web's time zone; the stand-in tenant keeps every web on UTC.</summary>
    [Serializable]
    public class TimeZone : ClientObject
    {
        internal TimeZone() { Id = 2; Description = "(UTC) Coordinated Universal Time"; Information = new TimeZoneInformation(); }
        public int Id { get; internal set; }
        public string Description { get; internal set; }
        public TimeZoneInformation Information { get; private set; }
        public ClientResult<DateTime> UTCToLocalTime(DateTime date) { return new ClientResult<DateTime>(DateTime.SpecifyKind(date, DateTimeKind.Unspecified)); }
        public ClientResult<DateTime> LocalTimeToUTC(DateTime date) { return new ClientResult<DateTime>(DateTime.SpecifyKind(date, DateTimeKind.Utc)); }
    }

    [Serializable]
    public class TimeZoneInformation : ClientValueObject
    {
        public int Bias { get; internal set; }
        public int DaylightBias { get; internal set; }
        public int StandardBias { get; internal set; }
    }

    [Serializable]
    public class TimeZoneCollection : ClientObjectCollection<TimeZone>
    {
        public TimeZone GetById(int id) { return Items.FirstOrDefault(t => t.Id == id); }
    }
}

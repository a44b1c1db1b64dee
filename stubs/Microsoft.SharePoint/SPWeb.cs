// Stand-in for SharePoint Server's SPWeb (Microsoft.SharePoint): a web with its sub-webs, lists,
// fields, content types, users, groups, role definitions and property bag, all kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public partial class SPWeb : SPSecurableObject, IDisposable
    {
        private readonly List<SPWeb> _webs = new List<SPWeb>();

        internal SPWeb(SPSite site, SPWeb parent, string serverRelativeUrl)
        {
            Site = site;
            ParentWeb = parent;
            ServerRelativeUrl = serverRelativeUrl;
            ID = Guid.NewGuid();
            Lists = new SPListCollection(this);
            RootFolder = new SPFolder(this, null, serverRelativeUrl);
            Fields = new SPFieldCollection(null, this);
            Fields.AddStandardFields();
            ContentTypes = new SPContentTypeCollection();
            if (parent == null)
            {
                SiteUsers = new SPUserCollection(this);
                SiteGroups = new SPGroupCollection(this);
                RoleDefinitions = new SPRoleDefinitionCollection { Web = this };
                RoleDefinitions.AddStandardRoles();
                HasUniqueRoleAssignments = true;
                // The built-in site content types the lists' own types derive from.
                SPContentType item = ContentTypes.Add(new SPContentType("0x01", "Item", null));
                ContentTypes.Add(new SPContentType("0x0101", "Document", null) { Parent = item });
            }
            else
            {
                SiteUsers = parent.SiteUsers;
                SiteGroups = parent.SiteGroups;
                RoleDefinitions = parent.RoleDefinitions;
            }
        }

        public SPSite Site { get; private set; }
        public SPWeb ParentWeb { get; private set; }
        public Guid ID { get; private set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ServerRelativeUrl { get; private set; }
        public string Name { get { return ServerRelativeUrl.Trim('/').Split('/').Last(); } }
        public string Url { get { return Site.MakeFullUrl(ServerRelativeUrl); } }
        public bool IsRootWeb { get { return ParentWeb == null; } }
        public uint Language { get; set; } = 1033;
        public System.Globalization.CultureInfo Locale { get; set; } = new System.Globalization.CultureInfo(1033);
        public string WebTemplate { get; set; } = "STS";
        public int WebTemplateId { get; set; } = 1;
        public short Configuration { get; set; }
        public bool AllowUnsafeUpdates { get; set; }
        public DateTime Created { get; set; } = DateTime.Now;
        public DateTime LastItemModifiedDate { get; set; } = DateTime.Now;
        public SPUser Author { get; set; }
        public string Theme { get; set; } = "";
        public bool QuickLaunchEnabled { get; set; } = true;

        public SPWebCollection Webs { get { return new SPWebCollection(_webs); } }
        public SPListCollection Lists { get; private set; }
        public SPFolder RootFolder { get; private set; }
        public SPFieldCollection Fields { get; private set; }
        public SPFieldCollection AvailableFields { get { return Fields; } }
        public SPContentTypeCollection ContentTypes { get; private set; }
        public SPContentTypeCollection AvailableContentTypes { get { return ContentTypes; } }
        public SPUserCollection SiteUsers { get; private set; }
        public SPUserCollection AllUsers { get { return SiteUsers; } }
        public SPUserCollection Users { get { return SiteUsers; } }
        public SPUserCollection SiteAdministrators { get { return new SPUserCollection(this, SiteUsers.Where(u => u.IsSiteAdmin)); } }
        public SPGroupCollection SiteGroups { get; private set; }
        public SPGroupCollection Groups { get { return SiteGroups; } }
        public IList<SPGroup> AssociatedGroups { get; } = new List<SPGroup>();
        public SPGroup AssociatedOwnerGroup { get; set; }
        public SPGroup AssociatedMemberGroup { get; set; }
        public SPGroup AssociatedVisitorGroup { get; set; }
        public SPRoleDefinitionCollection RoleDefinitions { get; private set; }
        public bool HasUniqueRoleDefinitions { get { return IsRootWeb; } }
        public SPFeatureCollection Features { get; } = new SPFeatureCollection();
        public SPPropertyBag Properties { get; } = new SPPropertyBag();
        public Hashtable AllProperties { get; } = new Hashtable(StringComparer.OrdinalIgnoreCase);
        public SPRegionalSettings RegionalSettings { get; } = new SPRegionalSettings();
        public string ExternalSecurityProviderSetting { get; set; } = "";
        public Microsoft.SharePoint.Navigation.SPNavigation Navigation { get { return _navigation ?? (_navigation = new Microsoft.SharePoint.Navigation.SPNavigation(this)); } }
        private Microsoft.SharePoint.Navigation.SPNavigation _navigation;

        public Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager GetLimitedWebPartManager(string strUrl, System.Web.UI.WebControls.WebParts.PersonalizationScope scope)
        {
            return new Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager(this, strUrl);
        }

        /// <summary>The user the web is opened as: the site's owner or the system account.</summary>
        public SPUser CurrentUser
        {
            get { return Site.Owner ?? EnsureUser("SHAREPOINT\\system"); }
        }

        protected override SPSecurableObject ParentSecurableObject { get { return ParentWeb; } }
        internal override SPWeb SecurityWeb { get { return this; } }

        public SPWebCollection GetSubwebsForCurrentUser() { return Webs; }

        /// <summary>Adds a sub-web at the given web-relative URL.</summary>
        public SPWeb AddWeb(string strWebUrl, string strTitle, string strDescription, uint nLCID, string strWebTemplate, bool useUniquePermissions, bool bConvertIfThere)
        {
            string path = ServerRelativeUrl.TrimEnd('/') + "/" + strWebUrl.Trim('/');
            if (_webs.Any(w => w.ServerRelativeUrl.Equals(path, StringComparison.OrdinalIgnoreCase)))
                throw new SPException("A web already exists at " + path);
            var web = new SPWeb(Site, this, path) { Title = strTitle, Description = strDescription, Language = nLCID, WebTemplate = strWebTemplate };
            web.ProvisionTemplateLists(strWebTemplate);
            if (useUniquePermissions)
                web.BreakRoleInheritance(true);
            _webs.Add(web);
            return web;
        }

        internal void RemoveWeb(SPWeb web) { _webs.Remove(web); }

        /// <summary>The lists a team site (STS) or document center (BDR) template starts with.</summary>
        internal void ProvisionTemplateLists(string webTemplate)
        {
            WebTemplate = webTemplate.Split('#')[0];
            if (WebTemplate.Equals("BDR", StringComparison.OrdinalIgnoreCase))
                Lists[Lists.Add("Documents", "This system library was created by the Document Center feature.", SPListTemplateType.DocumentLibrary)].OnQuickLaunch = true;
            if (!WebTemplate.Equals("STS", StringComparison.OrdinalIgnoreCase))
                return;
            Lists[Lists.Add("Shared Documents", "Share a document with the team.", SPListTemplateType.DocumentLibrary)].OnQuickLaunch = true;
            Lists[Lists.Add("Announcements", "Use this list to track upcoming events, status updates or other team news.", SPListTemplateType.Announcements)].OnQuickLaunch = true;
            Lists[Lists.Add("Tasks", "Use the Tasks list to keep track of work.", SPListTemplateType.Tasks)].OnQuickLaunch = true;
        }

        /// <summary>Returns the user with this login, adding it to the site's users first when missing.</summary>
        public SPUser EnsureUser(string logonName)
        {
            SPUser user = SiteUsers.Find(logonName);
            if (user == null)
            {
                user = new SPUser(this, logonName);
                SiteUsers.AddNew(user);
            }
            return user;
        }

        public bool DoesUserHavePermissions(SPBasePermissions permissionMask) { return true; }

        /// <summary>True when the user is a site administrator or holds every asked permission through a role assignment.</summary>
        public bool DoesUserHavePermissions(string login, SPBasePermissions permissionMask)
        {
            SPUser user = SiteUsers.Find(login);
            if (user == null)
                return false;
            if (user.IsSiteAdmin)
                return true;
            ulong held = 0;
            foreach (SPRoleAssignment a in RoleAssignments)
                if (a.Member == user || (a.Member is SPGroup && ((SPGroup)a.Member).Users.Find(login) != null))
                    foreach (SPRoleDefinition r in a.RoleDefinitionBindings)
                        held |= (ulong)r.BasePermissions;
            return (held & (ulong)permissionMask) == (ulong)permissionMask;
        }

        public SPList GetList(string strUrl)
        {
            string path = strUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? new Uri(strUrl).AbsolutePath : strUrl;
            path = "/" + path.Trim('/');
            SPList list = Lists.FirstOrDefault(l => path.Equals(l.RootFolder.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(l.RootFolder.ServerRelativeUrl + "/", StringComparison.OrdinalIgnoreCase));
            if (list == null)
                throw new System.IO.FileNotFoundException("No list at " + strUrl);
            return list;
        }

        public SPFolder GetFolder(string strUrl)
        {
            SPFolder folder = FindFolder(strUrl);
            return folder ?? new SPFolder(this, null, ToServerRelative(strUrl)) { ExistsValue = false };
        }

        public SPFile GetFile(string strUrl)
        {
            string path = ToServerRelative(strUrl);
            foreach (SPList list in Lists)
            {
                SPFile file = list.FindFile(path);
                if (file != null)
                    return file;
            }
            SPFile rootFile = RootFolder.Files.FirstOrDefault(f => f.ServerRelativeUrl.Equals(path, StringComparison.OrdinalIgnoreCase));
            if (rootFile != null)
                return rootFile;
            return new SPFile(null, null, path, null) { ExistsValue = false };
        }

        public SPListItem GetListItem(string strUrl)
        {
            SPFile file = GetFile(strUrl);
            return file.Exists ? file.Item : null;
        }

        public object GetObject(string strUrl)
        {
            SPFile file = GetFile(strUrl);
            if (file.Exists)
                return file;
            return FindFolder(strUrl);
        }

        internal SPFolder FindFolder(string strUrl)
        {
            string path = ToServerRelative(strUrl);
            if (path.Equals(RootFolder.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase))
                return RootFolder;
            foreach (SPList list in Lists)
            {
                SPFolder folder = list.FindFolder(path);
                if (folder != null)
                    return folder;
            }
            return null;
        }

        internal string ToServerRelative(string strUrl)
        {
            if (strUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                strUrl = Uri.UnescapeDataString(new Uri(strUrl).AbsolutePath);
            if (!strUrl.StartsWith("/"))
                strUrl = ServerRelativeUrl.TrimEnd('/') + "/" + strUrl;
            return "/" + strUrl.Trim('/');
        }

        public void Update() { }

        public void Delete()
        {
            if (ParentWeb != null)
                ParentWeb.RemoveWeb(this);
        }

        public void Dispose() { }
        public void Close() { }
    }

    public partial class SPRegionalSettings
    {
        public uint LocaleId { get; set; } = 1033;
        public short CalendarType { get; set; } = 1;
        public bool Time24 { get; set; }
        public uint FirstDayOfWeek { get; set; }
        public SPTimeZone TimeZone { get; set; } = new SPTimeZone();
        public short WorkDayStartHour { get; set; } = 480;
        public short WorkDayEndHour { get; set; } = 1020;
        public void Update() { }
    }

    public partial class SPTimeZone
    {
        public ushort ID { get; set; } = 13;
        public string Description { get; set; } = "(UTC) Coordinated Universal Time";
        public DateTime UTCToLocalTime(DateTime date) { return date; }
        public DateTime LocalTimeToUTC(DateTime date) { return date; }
    }
}

/*
 * Site wraps an SPWeb created in its constructor and forwards most properties straight to it,
 * while keeping its own identity data (site id, root site id, virtual server id, database name)
 * and its security collections. Every constructor chains down to the twelve-parameter one, which
 * builds the web and sets the starting values. Setting SiteUsers rebuilds a SID-to-user index, and
 * the lookup methods search the user, role and group collections with PLINQ queries.
 * SiteCollection adds URL lookups and casts to AreaCollection and WSSCollection,
 * SiteDatabaseServer carries connection data for a content database, and SiteTemplate holds
 * template fields for the Template property.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.Security;
using System.Collections;
using System.Linq;
using Talnelio.Common.SPWebServicesHelper.SPS2003SitesWs;
using Talnelio.Common.SPS2007Handler.ContentTypes;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// This is a logical entity represent a Site.
    /// This class wraps the Site in the SharePoint 
    /// Security Model, so you can simply refer to 
    /// a Web with its roles groups and users.
    /// </summary>
    [Serializable]
    public class Site : ISPSecurityElement
    {

        #region Fields

        /// <summary>
        /// The Site ID friend to Database
        /// </summary>
        private Guid _siteId;
        /// <summary>
        /// The SPWeb
        /// </summary>
        /// <remarks>
        /// Very Important and central field for this class.
        /// </remarks>
        protected SPWeb _web;
        /// <summary>
        /// Determines if the site's entities has been read 
        /// from the source.
        /// </summary>
        private bool _securityEntitiesUpdated;

        /// <summary>
        /// Backing store for SiteUsers; _sidToSiteUser is derived from it and rebuilt whenever
        /// SiteUsers is assigned.
        /// </summary>
        private Talnelio.Common.SPS2003Handler.Security.SPUserCollection _siteUsers;
        /// <summary>
        /// Shared backing field for both Groups and CrossSiteGroups, so either property reads the
        /// same collection, though only the CrossSiteGroups setter wraps the value in a new
        /// collection.
        /// </summary>
        private Talnelio.Common.SPS2003Handler.Security.SPGroupCollection _crossSiteGroups;
        private bool _isSPS2003PortalArea;

        /// <summary>
        /// Nullable, so "no gallery set" (null) stays distinct from Guid.Empty.
        /// </summary>
        public Guid? ListTemplateGallery;

        #endregion
        /// <summary>
        /// Plain string kept on the Site itself and initialised to string.Empty; unlike
        /// SiteCustomMetaData it is not forwarded to the web.
        /// </summary>
        public string SourceSiteCustomMetaData { get; set; }

        #region Properties
        /// <summary>
        /// Get portal site ServerRelativeUrl
        /// </summary>
        public string ServerRelativeUrl { get; set; }
        /// <summary>
        /// The Site Web.
        /// </summary>
        public SPWeb Web
        {
            // Replacing the web changes what every forwarding property below reads and writes.
            get { return _web; }
            set { _web = value; }
        }

        public Guid RootSiteId { get; set; }

        public bool IsFullyReaded { get; set; }

        /// <summary>
        /// Compares RootSiteId with the _siteId field, not with the Guid property, so a site whose
        /// id is only known through the web's WebId is not reported as root. An empty RootSiteId
        /// gives false even if _siteId is also empty.
        /// </summary>
        public virtual bool IsRootSite
        {
            get
            {
                if (RootSiteId.Equals(Guid.Empty)) return false;
                return RootSiteId.Equals(_siteId);
            }
        }
        public Guid VirtualServerId { get; set; }

        /// <summary>
        /// This is the Guid pointing the entity.
        /// </summary>
        public Guid Guid
        {
            // Prefers an explicitly set _siteId; otherwise it parses the web's WebId, and text
            // that is not a valid Guid yields Guid.Empty instead of an exception.
            get
            {
                if (!_siteId.Equals(Guid.Empty))
                    return _siteId;

                Guid guid;
                if (_web != null && !string.IsNullOrEmpty(_web.WebId))
                {
                    try
                    {
                        guid = new Guid(_web.WebId);
                    }
                    catch
                    {
                        guid = Guid.Empty;
                    }
                }
                else
                    return Guid.Empty;

                return guid;
            }
            // Writes both the field and the web's WebId so that the getter and the web agree on
            // the id.
            set
            {
                _siteId = value;
                if (_web != null)
                    _web.WebId = value.ToString();
            }
        }
        public Dictionary<string, string> PropertyBag
        {
            // Returns null when there is no web or the web has no bag; the setter writes to the
            // web directly.
            get 
            {
                if ((_web != null) && 
                    (_web.PropertyBag != null))
                    return _web.PropertyBag; 
                else return null;
            }
            set { _web.PropertyBag = value; }
        }
        /// <summary>
        /// This is the URL the entity points at. Securable.
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// This is the Title of the web.
        /// </summary>
        public string Name
        {
            // Alias of Title, so both names read and write the same web value.
            get { return Title; }
            set { Title = value; }
        }

        /// <summary>
        /// This is the Title of the web.
        /// </summary>
        public string Title
        {
            get { return _web.Title; }
            set { _web.Title = value; }
        }

        /// <summary>
        /// Derived from SiteDbName: a name that is Guid text parses, while any other name,
        /// including null or empty, is caught and gives Guid.Empty. Setting it stores the Guid's
        /// string form in SiteDbName, so the two stay in step.
        /// </summary>
        public Guid DatabaseId
        {
            get
            {
                Guid dbid;
                try
                {
                    dbid = new Guid(SiteDbName);
                }
                catch
                {
                    return Guid.Empty;
                }

                return dbid;
            }
            set
            {
                SiteDbName = value.ToString();
            }
        }

        public string SiteDbName { get; set; }

        /// <summary>
        /// This is an option description of the web.
        /// </summary>
        public string Description
        {
            get { return _web.Description; }
            set { _web.Description = value; }
        }

        /// <summary>
        /// This is an option author of the web.
        /// </summary>
        public string Author
        {
            get { return _web.Author; }
            set { _web.Author = value; }
        }

        /// <summary>
        /// This is an option owner of the web.
        /// </summary>
        [XmlIgnore]
        public SPUser Owner { get; set; }

        /// <summary>
        /// This is an option web Language ID.
        /// </summary>
        public uint LCID
        {
            get { return _web.LanguageId; }
            set { _web.LanguageId = value; }
        }

        public string DefaultLanguageCode { get; set; }
        public int DefaultLanguageId { get; set; }

        /// <summary>
        /// This is an option web Language.
        /// </summary>
        public SPLanguage Language
        {
            // Builds a new SPLanguage from LCID with an empty name on each read, so changes to the
            // returned object are not kept.
            get { return new SPLanguage(LCID, ""); }
        }

        /// <summary>
        /// This is an option web Locale's ID.
        /// </summary>
        public uint LocaleId
        {
            get { return _web.LocaleId; }
            set { _web.LocaleId = value; }
        }

        /// <summary>
        /// This is an option web Locale.
        /// </summary>
        public SPLanguage Locale
        {
            get { return new SPLanguage(LocaleId, ""); }
        }

        /// <summary>
        /// Collection of Members in the Sites Members Group.
        /// </summary>
        public SPGroup Members { get; set; }

        /// <summary>
        /// Collection of Users in the Sites Owners Group.
        /// </summary>
        public SPGroup Owners { get; set; }

        /// <summary>
        /// Collection of Users in the Sites Visitors Group.
        /// </summary>
        public SPGroup Visitors { get; set; }

        /// <summary>
        /// Collection of the Role Definitions that the given web, enherites.
        /// </summary>
        public List<SPRoleDefinition> RoleDefinitions
        {
            // Forwarded to the web; GetRoleDefByID, GetRoleDefById and SetRoleDefinitions all work
            // on this list.
            get { return _web.RoleDefinitions; }
            set { _web.RoleDefinitions = value; }
        }

        /// <summary>
        /// Collection of Role to SPGroup pairs which are carried by this Web.
        /// </summary>
        /// <remarks>This collection does not include the enherited roles.</remarks>
        [XmlIgnore]
        public SPGroupCollection Groups
        {
            // Stores the given instance as is, unlike the CrossSiteGroups setter.
            get { return _crossSiteGroups; }
            set
            {
                _crossSiteGroups = value;
            }
        }

        /// <summary>
        /// The getter converts the web's SPWebTemplate into a SiteTemplate and gives null when the
        /// web has none. The setter needs a non-null value and copies its name, id, title, image
        /// URL and flags into a new SPWebTemplate.
        /// </summary>
        [XmlIgnore]
        public SiteTemplate Template
        {
            get
            {
                if (_web.Template != null)
                    return _web.Template.ConvertToSiteTemplate();

                return null;
            }
            set
            {
                _web.Template = new SPWebTemplate(value.Name, value.ID, value.Title, value.ImageUrl, value.IsHidden, value.IsUnique, value.IsCustom);
            }
        }

        public int TemplateId
        {
            get { return _web.TemplateId; }
            set { _web.TemplateId = value; }
        }

        public ushort TimeZone
        {
            get { return _web.TimeZone; }
            set { _web.TimeZone = value; }
        }

        /// <summary>
        /// These navigation settings, like the inclusion flags and URL tables below, only forward
        /// to the web, so they read and write the SPWeb's own values.
        /// </summary>
        public bool InheritNavigation
        {
            get { return _web.InheritNavigation; }
            set { _web.InheritNavigation = value; }
        }
        public bool InheritCurrentNavigation
        {
            get { return _web.InheritCurrentNavigation; }
            set { _web.InheritCurrentNavigation = value; }
        }
        public bool OnTopLinkBar
        {
            get { return _web.OnTopNavigationBar; }
            set { _web.OnTopNavigationBar = value; }
        }
        public bool OnQuicklaunchNav
        {
            get { return _web.OnQuickLaunch; }
            set { _web.OnQuickLaunch = value; }
        }

        public string QuickLaunch
        {
            get { return _web.QuickLaunch; }
            set { _web.QuickLaunch = value; }
        }

        public string TopNavigationBar
        {
            get { return _web.TopNavigationBar; }
            set { _web.TopNavigationBar = value; }
        }

        public bool IncludeSubSiteNavigation
        {
            get { return _web.IncludeSubSiteNavigation; }
            set { _web.IncludeSubSiteNavigation = value; }
        }
        public bool IncludePageNavigation
        {
            get { return _web.IncludePageNavigation; }
            set { _web.IncludePageNavigation = value; }
        }

        public bool GlobalIncludeSubSites
        {
            get { return _web.GlobalIncludeSubSites; }
            set { _web.GlobalIncludeSubSites = value; }
        }

        public bool GlobalIncludePages
        {
            get { return _web.GlobalIncludePages; }
            set { _web.GlobalIncludePages = value; }
        }

        public bool CurrentIncludeSubsites
        {
            get { return _web.CurrentIncludeSubsites; }
            set { _web.CurrentIncludeSubsites = value; }
        }
        public bool CurrentIncludePages
        {
            get { return _web.CurrentIncludePages; }
            set { _web.CurrentIncludePages = value; }
        }

        /// <summary>
        /// Forwarded to the web; the table pairs excluded URLs with Guids for global navigation,
        /// and the next property does the same for current navigation.
        /// </summary>
        public Hashtable ExcludedUrlsWithGuid
        {
            get
            {
                return _web.ExcludedUrlsWithGuid;
            }
            set
            {
                _web.ExcludedUrlsWithGuid = value;
            }
        }
        public Hashtable ExcludedCurrentNavUrlsWithGuid
        {
            get
            {
                return _web.ExcludedCurrentNavUrlsWithGuid;
            }
            set
            {
                _web.ExcludedCurrentNavUrlsWithGuid = value;
            }
        }


        /// <summary>
        /// Kept on the Site rather than on the web and, like other XmlIgnore members, left out of
        /// GetXml output.
        /// </summary>
        [XmlIgnore]
        public SPWebTemplateCollection CustomSiteTemplates { get; set; }
        [XmlIgnore]
        public ListTemplateCollection ListTemplates
        {
            get
            {
                return _web.ListTemplates;
            }
            set
            {
                _web.ListTemplates = value;
            }
        }

        /// <summary>
        /// Plain flag that callers set once the site's security entities have been read; nothing in
        /// this class sets it.
        /// </summary>
        [XmlIgnore]
        public bool SecurityEntitiesUpdated
        {
            get { return _securityEntitiesUpdated; }
            set
            {
                _securityEntitiesUpdated = value;
            }
        }

        /// <summary>
        /// The setter clears the SID index and refills it, skipping null users and users with an
        /// empty SID, and keeps the first user for each SID. Example: users A (SID S1), B (SID S1)
        /// and C (no SID) give the index {S1: A}.
        /// </summary>
        [XmlIgnore]
        public Talnelio.Common.SPS2003Handler.Security.SPUserCollection SiteUsers
        {
            get
            { return _siteUsers; }
            set
            {
                _siteUsers = value;
                _sidToSiteUser.Clear();
                if (value == null)
                    return;

                foreach (Talnelio.Common.SPS2003Handler.Security.SPUser spUser in value)
                {
                    if (spUser == null)
                        continue;

                    if (string.IsNullOrEmpty(spUser.Sid) == false)
                    {
                        if (_sidToSiteUser.ContainsKey(spUser.Sid) == false)
                        {
                            _sidToSiteUser.Add(spUser.Sid, spUser);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Readonly, so the dictionary instance is never replaced, only cleared and refilled; a
        /// reference obtained from SidToSiteUser therefore sees later rebuilds.
        /// </summary>
        private readonly Dictionary<string, SPUser> _sidToSiteUser = new Dictionary<string, SPUser>();

        /// <summary>
        /// Rebuilds the index by reassigning SiteUsers to itself whenever its count differs from
        /// the collection's count, which also picks up users added after assignment. When users
        /// lack a SID or share one, the index stays smaller than the collection, so each such read
        /// rebuilds it.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, SPUser> SidToSiteUser
        {
            get
            {
                if ((SiteUsers != null) &&
                    (_sidToSiteUser.Count != SiteUsers.Count))
                {
                    SiteUsers = _siteUsers;
                }

                return _sidToSiteUser;
            }
        }

        /// <summary>
        /// Stores a new SPGroupCollection built from the value instead of the value itself, and
        /// keeps null as null.
        /// </summary>
        [XmlIgnore]
        public Talnelio.Common.SPS2003Handler.Security.SPGroupCollection CrossSiteGroups
        {
            get
            { return _crossSiteGroups; }
            set
            {
                _crossSiteGroups = (value == null) ? null : new SPGroupCollection(value);
            }
        }

        /// <summary>
        /// Forwarded to the web; GetRoleById searches this collection.
        /// </summary>
        [XmlIgnore]
        public SPRoleCollection Roles
        {
            get
            {
                return _web.Roles;
            }
            set
            {
                _web.Roles = value;
            }
        }

        [XmlIgnore]
        public List<Guid> ActiveGuid
        {
            get { return _web.ActiveGuid; }
            set { _web.ActiveGuid = value; }
        }

        public SPPermissionCollection Permissions
        {
            get { return _web.Permissions; }
            set { _web.Permissions = value; }
        }

        public bool InheritedSecurity
        {
            get { return _web.InheritedSecurity; }
            set { _web.InheritedSecurity = value; }
        }

        public Dictionary<string, string> MetaData
        {
            get { return _web.MetaData; }
            set { _web.MetaData = value; }
        }

        /// <summary>
        /// Kept on the Site itself, not on the web.
        /// </summary>
        public bool IsSPS2003PortalArea
        {
            get { return _isSPS2003PortalArea; }
            set { _isSPS2003PortalArea = value; }
        }

        public string WelcomePageUrl
        {
            get { return _web.WelcomePageUrl; }
            set { _web.WelcomePageUrl = value; }
        }

        /// <summary>
        /// Forwarded to the web's metadata object, separate from the SourceSiteCustomMetaData
        /// string property.
        /// </summary>
        public Common.SPS2007Handler.SourceSiteCustomMetaData SiteCustomMetaData
        {
            get { return _web.SourceSiteCustomMetaData; }
            set { _web.SourceSiteCustomMetaData = value; }
        }

        public bool IsPublishingActivated
        {
            get { return _web.IsPublishingActivated; }
            set { _web.IsPublishingActivated = value; }
        }

        public bool IsPublishingInfrastructureActivated
        {
            get { return _web.IsPublishingInfrastructureActivated; }
            set { _web.IsPublishingInfrastructureActivated = value; }
        }

        /// <summary>
        /// Content types and site columns are held on the Site itself rather than forwarded to the
        /// web.
        /// </summary>
        public SPContentTypeData[] ContentTypes { get; set; }

        public PropertyCollection SiteColumns { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Default Parameterless contructor for XML Serialization.
        /// </summary>
        public Site()
            : this(System.Guid.Empty, null, null, null)
        {
        }

        /// <summary>
        /// Each shorter constructor fills the missing arguments with empty values (Guid.Empty,
        /// string.Empty, null or 0) and forwards until the twelve-parameter constructor is reached.
        /// </summary>
        public Site(Guid id, string title, string url)
            : this(id, title, url, string.Empty)
        {
        }

        public Site(Guid id, string title, string url, string dbName)
            : this(id, title, url, dbName, null)
        {
        }

        public Site(Guid id, string title, string url, string dbName, SPUserCollection siteUsers)
            : this(id, title, url, dbName, siteUsers, Guid.Empty)
        {
        }



        public Site(Guid id, string title, string url, string dbName, SPUserCollection siteUsers, Guid rootSiteId)
            : this(id, title, url, dbName, siteUsers, rootSiteId, Guid.Empty)
        {
        }

        public Site(Guid siteId, string title, string url, string dbName, SPUserCollection siteUsers, Guid rootSiteId, Guid virtualServerId)
            : this(siteId, title, url, dbName, siteUsers, rootSiteId, virtualServerId, string.Empty, null, string.Empty)
        {
        }
        /// <summary>
        /// Constructor for a sub site
        /// </summary>
        /// <param name="parentSite">The parent site</param>
        /// <param name="title">The sub site title</param>
        /// <param name="url">The sub site URL</param>
        public Site(Site parentSite, string title, string url)
            : this(Guid.Empty, title, url, parentSite.SiteDbName, parentSite.SiteUsers, parentSite.RootSiteId, parentSite.VirtualServerId, string.Empty, null, string.Empty)
        {
        }
        public Site(Guid siteId, string title, string url, string dbName, SPUserCollection siteUsers, Guid rootSiteId, Guid virtualServerId, string description, SPUser owner, string author)
            : this(siteId, title, url, dbName, siteUsers, rootSiteId, virtualServerId, description, owner, author, 0, null)
        {

        }

        /// <summary>
        /// Creates the SPWeb before touching any forwarding property, since they all go through
        /// _web. SiteUsers and CrossSiteGroups are set through their properties, so the SID index
        /// is built and the group collection is wrapped here.
        /// </summary>
        public Site(Guid siteId, string title, string url, string dbName, SPUserCollection siteUsers, Guid rootSiteId, Guid virtualServerId, string description, SPUser owner, string author, int languageId, SPGroupCollection crossSiteGroups)
        {
            SourceSiteCustomMetaData = string.Empty;
            _web = new SPWeb();
            _siteId = siteId;
            Url = url;
            _web.Url = url;
            _web.Title = title;
            _web.Author = author;
            // The shorter constructors pass 0, which gives a web language id of 0.
            _web.LanguageId = (uint)languageId;
            SiteDbName = dbName;
            SiteUsers = siteUsers;
            RootSiteId = rootSiteId;
            VirtualServerId = virtualServerId;
            _web.Description = description;
            CrossSiteGroups = crossSiteGroups;
            Owner = owner;
            IsFullyReaded = false;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returned the SPUser that implements the given user ID in Web.
        /// </summary>
        /// <param name="userId">The User unique ID.</param>
        /// <returns>Returns null, the SPUser do not has such user id.</returns>
        public Talnelio.Common.SPS2003Handler.Security.SPUser GetUserById(string userId)
        {
            // Matches SpsId by exact, case-sensitive string equality and skips null entries; a
            // null id or a missing user list returns null.
            if (SiteUsers == null || userId == null)
                return null;

            return SiteUsers.AsParallel().FirstOrDefault(user=>user != null && user.SpsId == userId);
        }

        /// <summary>
        /// Returned the SPUser that implements the given user SID in Web.
        /// </summary>
        /// <param name="userSId">The User SID.</param>
        /// <returns>Returns null, the SPUser do not has such user SID.</returns>
        public Talnelio.Common.SPS2003Handler.Security.SPUser GetUserBySID(string userSId)
        {
            if (SiteUsers == null || userSId == null)
                return null;

            // Calls Equals on the given SID, so users whose Sid is null never match.
            return SiteUsers.AsParallel().FirstOrDefault(user=>user != null && userSId.Equals(user.Sid));
        }

        public Talnelio.Common.SPS2003Handler.Security.SPUser GetUserByLoginName(string loginName)
        {
            if (SiteUsers == null || string.IsNullOrEmpty(loginName))
                return null;

            // Login names are compared ignoring case; an empty or null name returns null without
            // searching.
            return SiteUsers.AsParallel().FirstOrDefault(user => user != null && string.Compare(user.LoginName, loginName, true) == 0);
        }

        /// <summary>
        /// Returned the SPRole that implements the given role ID in Web.
        /// </summary>
        /// <param name="roleId">The Role unique ID.</param>
        /// <returns></returns>
        public SPRole GetRoleById(string roleId)
        {
            // Returns null when there are no roles or no id, otherwise the role whose SpsId equals
            // the given string.
            if (Roles == null || roleId == null)
                return null;

            return Roles.AsParallel().FirstOrDefault(role => role != null && role.SpsId.Equals(roleId));
        }

        /// <summary>
        /// Scans RoleDefinitions in list order and returns the first definition with the given
        /// SpsId, or null when none matches.
        /// </summary>
        public Talnelio.Common.SPS2003Handler.Security.SPRoleDefinition GetRoleDefByID(int id)
        {
            foreach (Talnelio.Common.SPS2003Handler.Security.SPRoleDefinition roleDef in RoleDefinitions)
            {
                if (roleDef.SpsId == id)
                {
                    return roleDef;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches CrossSiteGroups, which is the same collection Groups exposes.
        /// </summary>
        public SPGroup GetGroupById(string groupId)
        {
            if (CrossSiteGroups == null || groupId == null)
                return null;

            return CrossSiteGroups.AsParallel().FirstOrDefault(g => g != null && groupId.Equals(g.SpsId));
        }

        /// <summary>
        /// Serialization failures are swallowed and yield string.Empty, so callers cannot tell a
        /// failure from empty output.
        /// </summary>
        public string GetXml()
        {
            try
            {
                return Utils.SerializeToXml(this);
            }
            catch
            {
                return string.Empty;
            }
        }

        public string GetWebUrl()
        {
            Uri uri = new Uri(this.Url);
            return uri.LocalPath;
        }

        /// <summary>
        /// Keeps only the SPRoleDefinition instances from the input and drops any other
        /// SecurityRole kinds. A null input leaves the current definitions unchanged.
        /// </summary>
        public void SetRoleDefinitions(IEnumerable<SecurityRole> spRoleDefs)
        {
            if (spRoleDefs != null)
                RoleDefinitions = spRoleDefs.OfType<SPRoleDefinition>().ToList();
        }

        /// <summary>
        /// Same search as GetRoleDefByID but run as a PLINQ query and visible only inside the
        /// assembly.
        /// </summary>
        internal SPRoleDefinition GetRoleDefById(int id)
        {
            return RoleDefinitions.AsParallel().FirstOrDefault(roleDef => roleDef.SpsId == id);
        }

        /// <summary>
        /// Reads the name through SecurityEntity and compares it ignoring case; an empty or null
        /// name returns null.
        /// </summary>
        public SPUser GetUserByName(string userName)
        {
            if (SiteUsers == null || string.IsNullOrEmpty(userName))
                return null;

            return SiteUsers.AsParallel().FirstOrDefault(user => user != null && string.Compare(((SecurityEntity)user).Name, userName, true) == 0);
        }
        #endregion
    }

    /// <summary>
    /// This is a logical collection of SPWeb entities.
    /// </summary>
    [Serializable]
    public class SiteCollection : List<Site>
    {
        /// <summary>
        /// A null site gives an empty collection instead of one holding a null entry.
        /// </summary>
        public SiteCollection(Site site)
        {
            if (site != null)
                this.Add(site);
        }

        public SiteCollection(IEnumerable<Site> sites) : base(sites) { }
        public SiteCollection(int capacity) : base(capacity) { }
        public SiteCollection() { }
        /// <summary>
        /// Returns a site by its URL
        /// </summary>
        /// <param name="url">The url</param>
        /// <returns>The site wth the provided URL.</returns>
        public Site GetSiteByUrl(string url)
        {
            // Whole-string comparison that ignores case under the invariant culture, so a trailing
            // slash on only one side prevents a match.
            return this.AsParallel().FirstOrDefault(liteSite => string.Compare(liteSite.Url, url, true, System.Globalization.CultureInfo.InvariantCulture) == 0);
        }

        public IEnumerable<Site> GetSitesByUrl(string url)
        {
            string fixedUrl = url == null ? null : url.TrimEnd(StringSplits.Slashes);
            foreach (Site site in this)
            {
                if (url == null || string.Compare(fixedUrl, site.Url.TrimEnd(StringSplits.Slashes), System.StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    yield return site;
                }
            }
        }
        public IEnumerable<Site> GetNonBadSites
        {
            get
            {
                // Keeps sites whose RootSiteId is not Constants.BadItemId. The unordered PLINQ
                // query is re-run on each enumeration, and its order may differ from the list's
                // order.
                return this.AsParallel().Where(site => site.RootSiteId != Constants.BadItemId);
            }
        }

        /// <summary>
        /// Casts each element through object, so every Site in the list must really be an Area at
        /// run time; otherwise ConvertAll throws InvalidCastException. The WSSCollection cast below
        /// works the same way with WSS.
        /// </summary>
        public static explicit operator AreaCollection(SiteCollection siteCollection)
        {
            return new AreaCollection(siteCollection.ConvertAll(s => (Area)(object)s));
        }


        public static explicit operator WSSCollection(SiteCollection siteCollection)
        {
            return new WSSCollection(siteCollection.ConvertAll(s => (WSS)(object)s));
        }
    }

    /// <summary>
    /// An SPS2003 Database Server.
    /// </summary>
    public class SiteDatabaseServer
    {
        /// <summary>
        /// Public fields set all together by the constructor; the parameterless constructor leaves
        /// the strings null and the numbers at zero.
        /// </summary>
        public Guid DbId;
        public string ServerAddress;
        public string ServerInstance;
        public string DbName;
        public string DbUserId;
        public string DbPassword;
        public int SiteCount;
        public int SiteCountWarning;
        public int SiteCountLimit;
        public Guid VirtualServerId;

        public SiteDatabaseServer()
            : this(Guid.Empty, null, null, null, null, null, 0, 0, 0, Guid.Empty)
        {
        }

        public SiteDatabaseServer(Guid dbId, string serverAdr, string serverInst, string dbName, string dbUserId, string dbPw, int siteCount, int siteCountWarning, int siteCountLimit, Guid virtServerId)
        {
            DbId = dbId;
            ServerAddress = serverAdr;
            ServerInstance = serverInst;
            DbName = dbName;
            DbUserId = dbUserId;
            DbPassword = dbPw;
            SiteCount = siteCount;
            SiteCountWarning = siteCountWarning;
            SiteCountLimit = siteCountLimit;
            VirtualServerId = virtServerId;
        }

        /// <summary>
        /// ServerInstance must be non-null. Example: address "sqlhost" with instance "INST" gives
        /// "sqlhost\INST", and an empty instance gives just "sqlhost".
        /// </summary>
        public string GetFullServerInstance()
        {
            return this.ServerAddress + ((this.ServerInstance.Length > 0) ? "\\" + this.ServerInstance : string.Empty);
        }

        /// <summary>
        /// True when DbUserId has at least one character; DbUserId must be non-null.
        /// </summary>
        public bool NeedUser()
        {
            return this.DbUserId.Length > 0;
        }

    }

    /// <summary>
    /// This class represents the interface 
    /// between the Office SharePoint 2007 Site Template Collection Class
    /// and the SPS2003 SiteTemplate field of the Site.
    /// </summary>
    public class SiteTemplate : Template
    {
        /// <summary>
        /// Chains to the name constructor with a null name, leaving the other template fields at
        /// their defaults.
        /// </summary>
        public SiteTemplate() : this(default(string)) { }

        public SiteTemplate(string name)
        {
            this.Name = name;
        }
        /// <summary>
        /// Sets every template field that the Site.Template setter later copies into an
        /// SPWebTemplate.
        /// </summary>
        public SiteTemplate(int id, string title, string name, bool isUnique, bool isHidden, string imageUrl, bool isCustom)
        {
            this.ID = id;
            this.Title = title;
            this.Name = name;
            this.IsUnique = isUnique;
            this.IsHidden = isHidden;
            this.ImageUrl = imageUrl;
            this.IsCustom = isCustom;
        }

        /// <summary>
        /// As with Site.GetXml, any serialization failure returns string.Empty.
        /// </summary>
        public string GetXml()
        {
            try
            {
                return Utils.SerializeToXml(this);
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}

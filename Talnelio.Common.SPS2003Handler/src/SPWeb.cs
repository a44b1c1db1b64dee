/*
 * Holds a site's settings, security data and navigation data as a serializable object. The
 * constructor creates empty sub-web URL and list ID collections and empty custom metadata, and
 * field initializers create empty permissions and metadata dictionaries. The property bag, roles,
 * groups, templates, active list GUIDs and excluded-URL tables stay null until assigned.
 * RoleDefinitions is created on first read. HasUniqueRoleDefinitions has no storage of its own and
 * always reports the opposite of InheritedSecurity.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPWebServicesHelper.SPS2003SitesWs;

#endregion

namespace Talnelio.Common.SPS2003Handler
{
    [Serializable]
    public class SPWeb
    {
        public string Url;

        /// <summary>
        /// Has no initializer, so PropertyBag is null until assigned.
        /// </summary>
        private Dictionary<string, string> _propertyBag;
        // [Site] properties

        public string WebId;
        public string Title;
        public string Description;
        public string Author;
        public uint LanguageId;
        public uint LocaleId;
        public DateTime LastModified;
        public DateTime LastModifiedForceRecrawl;
        public string NoIndex;
        public bool ValidSecurityInfo;

        /// <summary>
        /// These navigation flags default to false until assigned.
        /// </summary>
        public bool InheritNavigation;
        public bool InheritCurrentNavigation;
        public bool IncludeSubSiteNavigation;
        public bool IncludePageNavigation;
        public bool GlobalIncludeSubSites;
        public bool GlobalIncludePages;

        public bool CurrentIncludeSubsites;
        public bool CurrentIncludePages;


        public bool OnQuickLaunch;
        public bool OnTopNavigationBar;

        public bool AllowAnonymousAccess;
        public bool AnonymousViewListItems;
        public bool ExternalSecurity;

        // Category fields

        public string CategoryId;
        public string CategoryName;
        public string CategoryIdPath;
        public bool IsBucketWeb;
        public bool UsedInAutocat;
        public string CategoryBucketId;


        public string QuickLaunch;
        public string TopNavigationBar;




        /// <summary>
        /// hashtable with <key : Excluded navigation url> <value : Related web guid>
        /// </summary>
        public Hashtable ExcludedUrlsWithGuid;

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public Hashtable ExcludedCurrentNavUrlsWithGuid;

        /// <summary>
        /// Url of all direct sub-webs
        /// </summary>
        private StringCollection _subWebUrls;

        /// <summary>
        /// Guids collection of all lists
        /// </summary>
        private StringCollection _listIDs;

        /// <summary>
        /// The permissions for this web
        /// </summary>
        private SPPermissionCollection _permissions = new SPPermissionCollection();

        /// <summary>
        /// Should this web selected the InheritedSecurity box
        /// </summary>
        public bool InheritedSecurity = true;

        /// <summary>
        /// Roles on this web
        /// </summary>
        private Talnelio.Common.SPS2003Handler.Security.SPRoleCollection _roles;

        /// <summary>
        /// site template
        /// </summary>
        SPWebTemplate _template;


        /// <summary>
        /// Kept separately from _template, and this class does not keep the two in sync.
        /// </summary>
        private int _templateId;

        /// <summary>
        /// web timezone index (SR.SPS.msp_GetWebFlags)
        /// </summary>
        private ushort _timeZone;

        /// <summary>
        /// meta data
        /// </summary>
        private Dictionary<string, string> _metaData = new Dictionary<string, string>();

        /// <summary>
        /// Null until assigned, like _template, _roles and _groups.
        /// </summary>
        private ListTemplateCollection _listTemplates;

        /// <summary>
        /// Will hold the guid of lists, which are having nonempty ItemCount and are not hidden
        /// </summary>
        private List<Guid> _activeGuid;

        //  Welcome page url (SR.SPS.msp_WebWithURL)
        private string _welcomePageUrl;

        private SourceSiteCustomMetaData _spSiteCustomMetaData;

        private List<SPRoleDefinition> _roleDefs;

        private Talnelio.Common.SPS2003Handler.Security.SPGroupCollection _groups;


        /// <summary>
        /// Only these three members are created here. Later assignments through the property
        /// setters can still replace them with null.
        /// </summary>
        public SPWeb()
        {
            _subWebUrls = new StringCollection();
            _listIDs = new StringCollection();

            this._spSiteCustomMetaData = new SourceSiteCustomMetaData();
        }


        #region members

        /// <summary>
        /// site properties
        /// </summary>
        public Dictionary<string, string> PropertyBag
        {
            get { return this._propertyBag; }
            set { this._propertyBag = value; }
        }

        public StringCollection SubWebUrls
        {
            get { return this._subWebUrls; }
            set { this._subWebUrls = value; }
        }

        /// <summary>
        /// Guids collection of all lists
        /// </summary>
        public StringCollection ListIDs
        {
            get { return this._listIDs; }
            set { this._listIDs = value; }
        }

        /// <summary>
        /// Starts as an empty collection from its field initializer.
        /// </summary>
        public SPPermissionCollection Permissions
        {
            get { return this._permissions; }
            set { this._permissions = value; }
        }

        public Talnelio.Common.SPS2003Handler.Security.SPRoleCollection Roles
        {
            get { return this._roles; }
            set { this._roles = value; }
        }

        public SPWebTemplate Template
        {
            get { return this._template; }
            set { this._template = value; }
        }

        public ListTemplateCollection ListTemplates
        {
            get { return this._listTemplates; }
            set { this._listTemplates = value; }
        }

        public int TemplateId
        {
            get { return this._templateId; }
            set { this._templateId = value; }
        }

        public ushort TimeZone
        {
            get { return this._timeZone; }
            set { this._timeZone = value; }
        }

        public Dictionary<string, string> MetaData
        {
            get { return this._metaData; }
            set { this._metaData = value; }
        }

        public List<Guid> ActiveGuid
        {
            get { return this._activeGuid; }
            set { this._activeGuid = value; }
        }

        public string WelcomePageUrl
        {
            get { return this._welcomePageUrl; }
            set { this._welcomePageUrl = value; }
        }

        public SourceSiteCustomMetaData SourceSiteCustomMetaData
        {
            get { return this._spSiteCustomMetaData; }
            set { this._spSiteCustomMetaData = value; }
        }


        public bool IsPublishingActivated { get; set; }

        public bool IsPublishingInfrastructureActivated { get; set; }

        public List<SPRoleDefinition> RoleDefinitions
        {
            // Lazy creation means the getter never returns null. Assigning null just makes the
            // next read create a new empty list.
            get { return _roleDefs ?? (_roleDefs = new List<SPRoleDefinition>()); }
            set { this._roleDefs = value; }
        }

        /// <summary>
        /// InheritedSecurity defaults to true, so this is false until security inheritance is
        /// turned off.
        /// </summary>
        public bool HasUniqueRoleDefinitions { get { return !InheritedSecurity; } }

        public Talnelio.Common.SPS2003Handler.Security.SPGroupCollection Groups
        {
            get { return _groups; }
            set { this._groups = value; }
        }

        #endregion

    }
}

/*
 * Defines the serializable shapes for domain controller details, a web with its settings and
 * users, a user, and a directory entity. DomainControllerInfo, TSPWeb and TSPUser share one
 * pattern: a private field per value behind a DataMember property with no logic. Their instances
 * are therefore filled by assignment, and anything left unset carries its default. TSPWeb nests
 * TSPUser twice and holds a string dictionary, so serializing a web also serializes those objects.
 * ADEntity instead uses auto-properties, a constructor that sets all six values, and short
 * Json.NET names for compact JSON.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Domain controller details kept as six strings and a Guid; values are stored exactly as
    /// assigned, and none is checked for format.
    /// </summary>
    [DataContract]
    public class DomainControllerInfo
    {
        private string _DomainControllerName;
        private string _DomainControllerAddress;
        private string _DomainName;
        private string _DnsForestName;
        private string _DcSiteName;
        private string _ClientSiteName;
        private Guid _DomainGuid;

        [DataMember]
        public string DomainControllerName
        {
            get { return this._DomainControllerName; }
            set { this._DomainControllerName = value; }
        }

        [DataMember]
        public string DomainControllerAddress
        {
            get { return this._DomainControllerAddress; }
            set { this._DomainControllerAddress = value; }
        }

        [DataMember]
        public string DomainName
        {
            get { return this._DomainName; }
            set { this._DomainName = value; }
        }

        [DataMember]
        public string DnsForestName
        {
            get { return this._DnsForestName; }
            set { this._DnsForestName = value; }
        }

        [DataMember]
        public string DcSiteName
        {
            get { return this._DcSiteName; }
            set { this._DcSiteName = value; }
        }

        [DataMember]
        public string ClientSiteName
        {
            get { return this._ClientSiteName; }
            set { this._ClientSiteName = value; }
        }

        [DataMember]
        public Guid DomainGuid
        {
            get { return this._DomainGuid; }
            set { this._DomainGuid = value; }
        }
    }

    /// <summary>
    /// A web's identity, navigation and publishing settings. Author and CurrentUser are full
    /// TSPUser objects rather than identifiers, so each is serialized with all its own DataMember
    /// properties, and either may be null.
    /// </summary>
    [DataContract]
    public class TSPWeb
    {
        private Guid _Id;
        private string _Title;
        private string _Description;
        private string _Url;
        private TSPUser _Author;
        /// <summary>
        /// Language is unsigned and Configuration is a 16-bit value, so a producer assigning from
        /// wider or signed integers must convert explicitly, and values outside those ranges cannot
        /// be stored.
        /// </summary>
        private uint _Language;
        private bool _HasUniqueRoleAssignments;
        private bool _HasUniqueRoleDefinitions;
        private bool _AllowAnonymousAccess;
        /// <summary>
        /// The dictionary is not created here, so PropertyBag is null until assigned. The setter
        /// keeps the caller's instance, so later changes to that dictionary show up through this
        /// object.
        /// </summary>
        private Dictionary<string, string> _PropertyBag;
        private int _WebTemplateId;
        private string _WebTemplate;
        private Int16 _Configuration;
        private TSPUser _CurrentUser;
        /// <summary>
        /// QuickLaunch and TopNavigationBar are each held as a single string; this class does not
        /// build or parse their contents.
        /// </summary>
        private string _QuickLaunch;
        private string _TopNavigationBar;
        /// <summary>
        /// The publishing and navigation flags are stored independently; nothing here keeps
        /// IsPublishingActivated consistent with IsPublishingInfraStructureFeatureActivated.
        /// </summary>
        private bool _IsPublishingActivated;
        private bool _IncludeSubSiteNavigation;
        private bool _IncludePageNavigation;
        private bool _IsPublishingInfraStructureFeatureActivated;

        [DataMember]
        public Guid Id
        {
            get { return this._Id; }
            set { this._Id = value; }
        }

        [DataMember]
        public string Title
        {
            get { return this._Title; }
            set { this._Title = value; }
        }

        [DataMember]
        public string Description
        {
            get { return this._Description; }
            set { this._Description = value; }
        }

        [DataMember]
        public string Url
        {
            get { return this._Url; }
            set { this._Url = value; }
        }

        [DataMember]
        public TSPUser Author
        {
            get { return this._Author; }
            set { this._Author = value; }
        }

        [DataMember]
        public uint Language
        {
            get { return this._Language; }
            set { this._Language = value; }
        }

        [DataMember]
        public bool HasUniqueRoleAssignments
        {
            get { return this._HasUniqueRoleAssignments; }
            set { this._HasUniqueRoleAssignments = value; }
        }

        [DataMember]
        public bool HasUniqueRoleDefinitions
        {
            get { return this._HasUniqueRoleDefinitions; }
            set { this._HasUniqueRoleDefinitions = value; }
        }

        [DataMember]
        public bool AllowAnonymousAccess
        {
            get { return this._AllowAnonymousAccess; }
            set { this._AllowAnonymousAccess = value; }
        }

        [DataMember]
        public Dictionary<string, string> PropertyBag
        {
            get { return this._PropertyBag; }
            set { this._PropertyBag = value; }
        }

        [DataMember]
        public int WebTemplateId
        {
            get { return this._WebTemplateId; }
            set { this._WebTemplateId = value; }
        }

        [DataMember]
        public string WebTemplate
        {
            get { return this._WebTemplate; }
            set { this._WebTemplate = value; }
        }

        [DataMember]
        public Int16 Configuration
        {
            get { return this._Configuration; }
            set { this._Configuration = value; }
        }

        [DataMember]
        public TSPUser CurrentUser
        {
            get { return this._CurrentUser; }
            set { this._CurrentUser = value; }
        }

        [DataMember]
        public string QuickLaunch
        {
            get { return this._QuickLaunch; }
            set { this._QuickLaunch = value; }
        }

        [DataMember]
        public string TopNavigationBar
        {
            get { return this._TopNavigationBar; }
            set { this._TopNavigationBar = value; }
        }

        [DataMember]
        public bool IsPublishingActivated
        {
            get { return this._IsPublishingActivated; }
            set { this._IsPublishingActivated = value; }
        }

        [DataMember]
        public bool IncludeSubSiteNavigation
        {
            get { return this._IncludeSubSiteNavigation; }
            set { this._IncludeSubSiteNavigation = value; }
        }

        [DataMember]
        public bool IncludePageNavigation
        {
            get { return this._IncludePageNavigation; }
            set { this._IncludePageNavigation = value; }
        }

        [DataMember]
        public bool IsPublishingInfraStructureFeatureActivated
        {
            get { return this._IsPublishingInfraStructureFeatureActivated; }
            set { this._IsPublishingInfraStructureFeatureActivated = value; }
        }
    }

    /// <summary>
    /// A user or group entry with identity, role flags and raw text fields. IsDomainGroup,
    /// IsSiteAdmin and IsSiteAuditor are independent booleans with no checks between them.
    /// </summary>
    [DataContract]
    public class TSPUser
    {
        private string _Email;
        private int _Id;
        private bool _IsDomainGroup;
        private bool _IsSiteAdmin;
        private bool _IsSiteAuditor;
        private string _LoginName;
        private string _Name;
        private string _Notes;
        /// <summary>
        /// Sid is a plain string, so it is not validated as a security identifier here.
        /// </summary>
        private string _Sid;
        private Guid _SiteId;
        /// <summary>
        /// Xml is kept as a string and is not parsed; the serializer emits it as text, escaped as
        /// the output format requires.
        /// </summary>
        private string _Xml;

        [DataMember]
        public string Email
        {
            get { return this._Email; }
            set { this._Email = value; }
        }

        [DataMember]
        public int Id
        {
            get { return this._Id; }
            set { this._Id = value; }
        }

        [DataMember]
        public bool IsDomainGroup
        {
            get { return this._IsDomainGroup; }
            set { this._IsDomainGroup = value; }
        }

        [DataMember]
        public bool IsSiteAdmin
        {
            get { return this._IsSiteAdmin; }
            set { this._IsSiteAdmin = value; }
        }

        [DataMember]
        public bool IsSiteAuditor
        {
            get { return this._IsSiteAuditor; }
            set { this._IsSiteAuditor = value; }
        }

        [DataMember]
        public string LoginName
        {
            get { return this._LoginName; }
            set { this._LoginName = value; }
        }

        [DataMember]
        public string Name
        {
            get { return this._Name; }
            set { this._Name = value; }
        }

        [DataMember]
        public string Notes
        {
            get { return this._Notes; }
            set { this._Notes = value; }
        }

        [DataMember]
        public string Sid
        {
            get { return this._Sid; }
            set { this._Sid = value; }
        }

        /// <summary>
        /// SiteId is internal yet marked DataMember. DataContractSerializer and Json.NET still
        /// serialize it because of the attribute, while code outside this assembly cannot read or
        /// set it.
        /// </summary>
        [DataMember]
        internal Guid SiteId
        {
            get { return this._SiteId; }
            set { this._SiteId = value; }
        }

        [DataMember]
        public string Xml
        {
            get { return this._Xml; }
            set { this._Xml = value; }
        }
    }
}

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Marked both Serializable and DataContract. Under the DataContract, the DataMember properties
    /// below define the contract. The JsonProperty names apply only to Json.NET, so
    /// DataContractSerializer keeps the full property names.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ADEntity
    {
        /// <summary>
        /// Copies all six arguments straight into the properties with no null or format checks, so
        /// an entity may hold null strings. The class has no parameterless constructor, and
        /// DataContractSerializer builds instances without running this one.
        /// </summary>
        public ADEntity(string sid, string email, string loginName, string displayName, string description, bool isGroup)
        {
            this.Sid = sid;
            this.Email = email;
            this.LoginName = loginName;
            this.DisplayName = displayName;
            this.Description = description;
            this.IsGroup = isGroup;
        }
        /// <summary>
        /// Json.NET writes Sid under the key S, and the other members likewise use E, L, DN, D and
        /// G, so JSON readers must use these short keys rather than the property names.
        /// </summary>
        [DataMember]
        [JsonProperty(PropertyName = "S")]
        public string Sid
        {
            get;
            set;
        }
        [DataMember]
        [JsonProperty(PropertyName = "E")]
        public string Email
        {
            get;
            set;
        }
        [DataMember]
        [JsonProperty(PropertyName = "L")]
        public string LoginName
        {
            get;
            set;
        }
        [DataMember]
        [JsonProperty(PropertyName = "DN")]
        public string DisplayName
        {
            get;
            set;
        }
        [DataMember]
        [JsonProperty(PropertyName = "D")]
        public string Description
        {
            get;
            set;
        }
        /// <summary>
        /// IsGroup comes only from the constructor argument or the setter; it is not inferred from
        /// the other values.
        /// </summary>
        [DataMember]
        [JsonProperty(PropertyName = "G")]
        public bool IsGroup
        {
            get;
            set;
        }


    }
}

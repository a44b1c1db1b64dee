/*
 * Holds a list's settings as a serializable object. All constructors chain into one that fills the
 * fields, and CreateList can instead rebuild an instance from the XML that GetXml writes and then
 * overwrite its identity fields. Most settings carry up to three names: an SPSRpc name for the RPC
 * call (converted by SPSRpcAttribute.GetRpcValue), a RemoteListProperty name, and an XML attribute
 * name for serialization. The Flags bit field backs SupportFolderCreation and SupportContentType.
 * Views, ParentSite, permissions and credentials are left out of serialization, so they must be
 * set again after a round trip.
 */
#region

using System;
using System.Collections.Generic;
using System.Net;
using System.Xml.Serialization;
using Talnelio.Common;
using CalneNia;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPS2007Handler.RssSettings;

#endregion

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// Wrapper class for List object.
    /// </summary>
    [Serializable]
    public class SPList : ISPSecurityElement
    {
        #region fields

        /// <summary>
        /// Allows us to create the source xml on demand
        /// </summary>
        private SourceXmlGenerator _sourceXml;

        /// <summary>
        /// views collections
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private SPHandlerViewCollection _views;

        /// <summary>
        /// list url
        /// </summary>
        private string _url;


        /// <summary>
        /// items count in destination list
        /// </summary>
        private int? _itemsInTarget;

        /// <summary>
        /// Starts as an empty string, so the getter returns null only after null is assigned.
        /// </summary>
        private string _relatedPropertyMapping = string.Empty;


        /// <summary>
        /// list properties collection
        /// </summary>
        private PropertyCollection _properties;
        /// <summary>
        /// The constructor and CreateList both reset this to false.
        /// </summary>
        private bool _isFullyReaded;
        [NonSerialized]
        private SPPermissionCollection _permissions;
        [NonSerialized]
        private NetworkCredential _credentials;
        private bool _allowDeletion;
        private Guid _guid;
        [NonSerialized]
        [XmlIgnore]
        public Site ParentSite;
        private ListHandleViews _hanldeViews = ListHandleViews.CheckValues;
        /// <summary>
        /// Stays -1 until a template is given. The parameterless constructor passes -1 down the
        /// chain, and BaseType ends up as the cast value (SPBaseType)-1.
        /// </summary>
        private int _serverTemplate = -1;
        private SPBaseType _baseType = SPBaseType.UnspecifiedBaseType;
        /// <summary>
        /// Starts true. The constructors and CreateList assign _baseType directly, bypassing the
        /// BaseType setter, so a list built with a DocumentLibrary or Survey base type keeps this
        /// true.
        /// </summary>
        private bool _enableAttachments = true;

        #endregion

        #region constructors

        public SPList()
            : this(null, null, null, Guid.Empty, false, false) { }

        public SPList(string name, string url, Site parentSite, Guid guid)
            : this(name, url, parentSite, guid, false, false) { }

        /// <summary>
        /// The two -1 arguments are ints, so this call goes to the (int srvTmpl, int baseType)
        /// overload, which casts them to the enum types.
        /// </summary>
        public SPList(string name, string url, Site parentSite, Guid guid, bool enableVersioning, bool enableModeration)
            : this(name, url, parentSite, guid, string.Empty, enableVersioning, enableModeration, true, -1, -1) { }

        /// <summary>
        /// Uses a null description, unlike the other chains, which pass string.Empty. It also sets
        /// deletion to not allowed, the template to InvalidType and the base type to
        /// UnspecifiedBaseType.
        /// </summary>
        public SPList(Site parentSite, Guid guid)
            : this(null, null, parentSite, guid, null, false, false, false, SPListTemplateType.InvalidType, SPBaseType.UnspecifiedBaseType) { }

        public SPList(string name, string url, Site parentSite, Guid guid, string description, bool enableVersioning, bool enableModeration, bool allowDeletion, int srvTmpl, int baseType)
            : this(name, url, parentSite, guid, description, enableVersioning, enableModeration, allowDeletion, (SPListTemplateType)srvTmpl, (SPBaseType)baseType) { }

        public SPList(string name, string url, Site parentSite, Guid guid, string description, bool enableVersioning, bool enableModeration, bool allowDeletion, SPListTemplateType serverTemplate, SPBaseType baseType)
            : this(name, url, parentSite, guid, description, enableVersioning, enableModeration, allowDeletion, (int)serverTemplate, baseType) { }

        /// <summary>
        /// Properties, credentials and permissions always start as null here, and the list is
        /// marked as not fully read.
        /// </summary>
        public SPList(string name, string url, Site parentSite, Guid guid, string description, bool enableVersioning, bool enableModeration, bool allowDeletion, int serverTemplate, SPBaseType baseType)
        {
            this.Name = name;
            this._url = url;
            this.ParentSite = parentSite;

            this.Guid = guid;
            this.Description = description;
            this.EnableModeration = enableModeration;
            this.EnableVersioning = enableVersioning;

            this._serverTemplate = serverTemplate;
            this._baseType = baseType;
            this._allowDeletion = allowDeletion;

            this.Properties = null;
            _credentials = null;
            _permissions = null;
            _isFullyReaded = false;
        }

        /// <summary>
        /// Restores list-specific settings from XML only when type is exactly SPList, so subclasses
        /// such as DocumentLibrary always start from a fresh instance. If deserialization fails,
        /// the error is logged and a new instance of type is created instead. After that, the name,
        /// URL, parent site, GUID, description, moderation, versioning, template, base type,
        /// deletion, quick launch, draft visibility and ParserDisabled values from the arguments
        /// replace whatever the XML held. Other values read from the XML, such as Flags and
        /// ReadSecurity, are kept.
        /// </summary>
        public static SPList CreateList
            (
                string xml,
                Type type,
                string name,
                string url,
                Site parentSite,
                Guid guid,
                string description,
                bool enableVersioning,
                bool enableModeration,
                bool allowDeletion,
                int serverTemplate,
                int baseType,
                bool enableQuickLaunch,
                int draftVersionVisibility,
                bool? parserDisabled = null
            )
        {
            SPList res = null;

            try
            {
                // An empty string, such as the one GetXml returns on failure, skips
                // deserialization entirely.
                if (string.IsNullOrEmpty(xml) == false && type == typeof(SPList))
                {
                    res = Utils.DeserializeFromXml<SPList>(xml);
                }
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogLevel.Error, "SPS2003Handler", "Unable to create list from xml. This may cause lost of list specific properties", exc);
                res = null;
            }

            // Activator.CreateInstance needs a public parameterless constructor on type, or it
            // throws.
            if (res == null)
            {
                // NOTE: this will cause the lostes of list specific properties.
                res = Activator.CreateInstance(type) as SPList;
            }

            // Reached when type does not derive from SPList, because the "as" cast then yields
            // null.
            if (res == null)
            {
                throw new NullReferenceException("list");
            }

            res.Name = name;
            res._url = url;
            res.ParentSite = parentSite;
            res.Guid = guid;
            res.Description = description;
            res.EnableModeration = enableModeration;
            res.EnableVersioning = enableVersioning;

            res._serverTemplate = serverTemplate;
            // The base type is stored in the field directly, so the BaseType setter's attachment
            // rule does not run here.
            res._baseType = (SPBaseType)baseType;
            res._allowDeletion = allowDeletion;

            // These are cleared even when the XML held values for them.
            res.Properties = null;
            res._credentials = null;
            res._permissions = null;
            res._isFullyReaded = false;
            res.ParserDisabled = parserDisabled;

            res.EnableQuickLaunch = enableQuickLaunch;
            res.DraftVersionVisibility = draftVersionVisibility;
            return res;
        }
        #endregion

        [XmlIgnore]
        public Guid RootFolderId { get; set; }

        #region general properties
        [XmlIgnore]
        public string RelatedPropertyMapping
        {
            get { return this._relatedPropertyMapping; }
            set { this._relatedPropertyMapping = value; }
        }

        /// <summary>
        /// Defines how the source xml should be created
        /// </summary>
        [XmlIgnore]
        public SourceXmlGenerator SourceXml
        {
            get { return _sourceXml; }
            set { _sourceXml = value; }
        }
        /// <summary>
        /// The XML attribute name, EnableAssignedToEmail, differs from the property name. Any
        /// existing XML must keep using that spelling.
        /// </summary>
        [SPSRpcAttribute("EnableAssignToEmail")]
        [RemoteListPropertyAttribute("EnableAssignToEmail")]
        [XmlAttribute("EnableAssignedToEmail")]
        public bool EnableAssignToEmail { get; set; }

        /// <summary>
        /// GetRpcValue inverts this value for RPC, so true is sent as "False".
        /// </summary>
        [SPSRpcAttribute("GlobalMtgDataList")]
        [RemoteListPropertyAttribute("MultipleDataList")]
        [XmlAttribute("MultipleDataList")]
        public bool MultipleDataList { get; set; }

        [SPSRpcAttribute("ReadSecurity")]
        [RemoteListPropertyAttribute("ReadSecurity")]
        [XmlAttribute("ReadSecurity")]
        public int ReadSecurity { get; set; } = 1; // 1 - allow all, 2 - allow only author and administrators, 3 - allow only administrators

        [SPSRpcAttribute("WriteSecurity")]
        [RemoteListPropertyAttribute("WriteSecurity")]
        [XmlAttribute("WriteSecurity")]
        public int WriteSecurity { get; set; } = 1; // 4 - allow all write, 5 - allow create and edit their own, 6 - allow create only.


        [SPSRpcAttribute("AllowMultiVote")]
        [RemoteListPropertyAttribute("AllowMultiResponses")]
        [XmlAttribute("AllowMultiResponses")]
        public bool AllowMultipleResponses { get; set; }

        [SPSRpcAttribute("Description")]
        [RemoteListPropertyAttribute("Description")]
        [XmlAttribute("Description")]
        public string Description { get; set; } = "";

        [SPSRpcAttribute("NewListTitle")]
        [RemoteListPropertyAttribute("Title")]
        [XmlAttribute("Title")]
        public string Name { get; set; } = "";

        [SPSRpcAttribute("VersioningEnabled")]
        [RemoteListPropertyAttribute("EnableVersioning")]
        [XmlAttribute("EnableVersioning")]
        public bool EnableVersioning { get; set; }

        [SPSRpcAttribute("displayOnLeft")]
        [RemoteListPropertyAttribute("OnQuickLaunch")]
        [XmlAttribute("QuickLaunch")]
        public bool EnableQuickLaunch { get; set; }

        [SPSRpcAttribute("Moderated")]
        [RemoteListPropertyAttribute("EnableModeration")]
        [XmlAttribute("EnableModeration")]
        public bool EnableModeration { get; set; }

        /// <summary>
        /// Sent to RPC as DisableAttachments, where GetRpcValue maps true to "1" and false to "2".
        /// </summary>
        [SPSRpcAttribute("DisableAttachments")]
        [RemoteListPropertyAttribute("EnableAttachments")]
        [XmlAttribute("EnableAttachments")]
        public bool EnableAttachments
        {
            get { return this._enableAttachments; }
            set { this._enableAttachments = value; }
        }

        /// <summary>
        /// Sent to RPC as showUsernames, where true becomes "on" and false becomes "off".
        /// </summary>
        [SPSRpcAttribute("showUsernames")]
        [RemoteListPropertyAttribute("ShowUser")]
        [XmlAttribute("ShowUser")]
        public bool ShowUser { get; set; } = true;

        /// <summary>
        /// Null means no value was given. CreateList sets this from its optional argument, which
        /// defaults to null.
        /// </summary>
        public bool? ParserDisabled { get; set; }

        public int Locale { get; set; }

        [XmlAttribute("RequireCheckout")]
        [RemoteListPropertyAttribute("ForceCheckout")]
        public bool RequireCheckout { get; set; }


        [XmlAttribute("DraftVersionVisibility")]
        [RemoteListPropertyAttribute("DraftVersionVisibility")]
        public int DraftVersionVisibility { get; set; }

        /// <summary>
        /// A bit field. SupportFolderCreation and SupportContentType each read and write one bit,
        /// and every other bit is kept as given.
        /// </summary>
        [XmlAttribute("Flags")]
        public ulong Flags { get; set; }

        public Guid FeatureId { get; set; }

        public FeatureScopeEnum FeatureScope { get; set; }
        #endregion

        #region specific list flags
        /// <summary>
        /// The sense is inverted: folders are supported while bit 0x20000000 is clear. For example,
        /// Flags 0x20000000 reads false, and setting the property to true clears that bit back to
        /// 0.
        /// </summary>
        [RemoteListPropertyAttribute("EnableFolderCreation")]
        public virtual bool SupportFolderCreation
        {
            // NOTE: For hard coded flag values see property: MSI_Flags (type:String, ViewAttributes:2) in [Content_Type_Schema] stored procedure.
            // http://blogs.msdn.com/b/sharepointdev/archive/2010/02/16/turning-off-folders-in-a-particular-sharepoint-list-or-content-type.aspx
            get { return (this.Flags & 0x20000000) == 0; }
            set
            {
                if (value)
                {
                    this.Flags &= ~0x20000000ul; // Support Folders
                }
                else
                {
                    this.Flags |= 0x20000000ul; // Disable Folders
                }
            }
        }

        [RemoteListPropertyAttribute("ContentTypesEnabled")]
        public bool SupportContentType
        {
            // Unlike the folder bit, this bit has direct sense: content types are on while
            // 0x400000 is set. For example, setting true on Flags 0 gives 0x400000.
            get { return (this.Flags & 0x400000) != 0; }
            set
            {
                if (value)
                {
                    this.Flags |= 0x400000;
                }
                else
                {
                    this.Flags &= ~0x400000ul;
                }
            }
        }

        /// <summary>
        /// These collections have no initializer and stay null until assigned.
        /// </summary>
        public List<SPContentTypeData> ContentTypes { get; set; }

        public List<string> ContentTypesId { get; set; }

        public List<string> ContentTypeOrder { get; set; }

        public SPRssSettings RssSettings { get; set; }

        #endregion

        public List<MetaDataDefaults> MetaDataDefaults { get; set; }

        [SPSRpcAttribute("EnableMinorVersion")]
        [RemoteListPropertyAttribute("EnableMinorVersions")]
        [XmlAttribute("EnableMinorVersion")]
        public bool EnableMinorVersion { get; set; }

        /// <summary>
        /// Null until a count is assigned.
        /// </summary>
        [SPSRpcAttribute("ItemsInTarget")]
        [RemoteListPropertyAttribute("ItemsInTarget")]
        public int? ItemsInTarget
        {
            get { return this._itemsInTarget; }
            set { this._itemsInTarget = value; }
        }

        #region properties

        [XmlAttribute("AllowDeletion")]
        public bool AllowDeletion
        {
            get { return this._allowDeletion; }
            set { this._allowDeletion = value; }
        }

        [XmlAttribute("Url")]
        public string Url
        {
            get { return this._url; }
            set { this._url = value; }
        }

        /// <summary>
        /// The constructors and CreateList reset this to null.
        /// </summary>
        [XmlIgnore]
        public PropertyCollection Properties
        {
            get { return this._properties; }
            set { this._properties = value; }
        }

        [XmlIgnore]
        public NetworkCredential Credential
        {
            get { return this._credentials; }
            set { this._credentials = value; }
        }

        [XmlIgnore]
        public SPPermissionCollection Permissions
        {
            get { return this._permissions; }
            set { this._permissions = value; }
        }

        /// <summary>
        /// Starts true, meaning the list takes its security from its parent until set otherwise.
        /// </summary>
        [XmlAttribute("InheritedSecurity")]
        public bool InheritedSecurity { get; set; } = true;

        public bool IsFullyReaded
        {
            get { return this._isFullyReaded; }
            set { this._isFullyReaded = value; }
        }


        [XmlAttribute("ServerTemplate")]
        public int ServerTemplate
        {
            get { return this._serverTemplate; }
            set { this._serverTemplate = value; }
        }

        [XmlAttribute("BaseType")]
        public SPBaseType BaseType
        {
            get { return this._baseType; }
            // Setting DocumentLibrary or Survey forces EnableAttachments to false. Other values
            // leave it unchanged, and setting a different type later does not turn attachments
            // back on.
            set
            {
                this._baseType = value;
                switch (this._baseType)
                {
                    case SPBaseType.DocumentLibrary:
                    case SPBaseType.Survey:
                        this._enableAttachments = false;
                        break;
                }
            }
        }


        [XmlAttribute("Guid")]
        public Guid Guid
        {
            get { return this._guid; }
            set { this._guid = value; }
        }

        /// <summary>The list's id and its site's URL under the names the client object model code uses.</summary>
        [XmlIgnore]
        public Guid ID
        {
            get { return Guid; }
        }

        /// <summary>
        /// Returns null when no parent site is set.
        /// </summary>
        [XmlIgnore]
        public string ParentSiteUrl
        {
            get { return ParentSite == null ? null : ParentSite.Url; }
        }

        /// <summary>
        /// gets/sets views of current lists
        /// </summary>
        [XmlIgnore]
        public SPHandlerViewCollection Views
        {
            get { return this._views; }
            set { this.SetViews(value); }
        }

        public ListHandleViews HandleViews
        {
            get { return this._hanldeViews; }
            set { this._hanldeViews = value; }
        }
        #endregion

        #region methods

        /// <summary>
        /// Any serialization exception is swallowed and an empty string is returned. CreateList
        /// treats that as having no XML and builds a fresh instance.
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

        /// <summary>
        /// Stores the reference as passed. Because _views is excluded from both serializers, lists
        /// rebuilt from GetXml output start with null Views.
        /// </summary>
        private void SetViews(SPHandlerViewCollection views)
        {
            _views = views;
        }
        #endregion
    }
}

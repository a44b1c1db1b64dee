/*
 * Models a site node in a tree of info items: a composite that holds lists, areas, libraries and
 * list templates, and finds its root site by walking up its parents. Title and description live in
 * the item's property set. Most other state sits in fields whose setters raise a modified event
 * only when the value actually changes. Child lists are keyed by a hash of their URL. Each key
 * holds a chain of versions linked through PrevVersion and NextVersion, and only the newest
 * version sits in the children list. SupportedListTemplates gathers list templates from the global
 * site template, the root web and the site's own web-scoped features, and GetCreatableLists
 * filters that set for list creation. The property bag holds serialized source-instruction data
 * that the helper methods read, change and write back on each call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;
using Talnelio.Common.License;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;

using SubInstructionsList = CalneNia.SourceXmlGeneratorCollection;

namespace Talnelio.DE2.SPS2003 {
    /// <summary>
    /// Abstract base for the concrete site types; GetRootSite expects some ancestor, or this site
    /// itself, to implement ISPS2003RootSite.
    /// </summary>
    public abstract class SPS2003Site : CompositeInfoItem {
        /// <summary>
        /// Starts as an empty string, and the SiteDbName setter rejects null, so this field never
        /// holds null.
        /// </summary>
        private string _siteDbName = "";
        private string _sourceSiteCustomMetaData = string.Empty;
		/// <summary>
		/// Guid.Empty makes UrlForOpenCommand return null, and Constants.BadItemId makes IsBroken
		/// true.
		/// </summary>
		protected Guid _guid;
        private Guid _webID;
        private SPUser _owner;
        private Guid _rootSiteId;
        private SPS2003SiteTemplate _template;
        private SPS2003Language _language;
        /// <summary>
        /// Stays null until Locale is assigned; until then Locale reports _language.
        /// </summary>
        private SPS2003Language _locale;
        private int _templateId;
        private bool _isSPS2003PortalArea;
        private string _welcomePageUrl = "";
        /// <summary>
        /// Readonly and created in the constructor; it only grows, through AddWelcomePageWebPart
        /// and AddWelcomePageWebParts.
        /// </summary>
        private readonly TzSPWebPartCollection _welcomePageWebParts;
        private ushort _timeZone;
        private bool _includePageNavigation = true;
        protected bool _inheritNavigation;
        private bool _inheritCurrentNavigation = false;
        protected bool _onTopNavBar;
        protected bool _onQuickLaunch;
        /// <summary>
        /// Both navigation strings stay null until their setters receive a different value.
        /// </summary>
        private string _quickLaunch = null;
        private string _topNavigationBar = null;
        /// <summary>
        /// The setters below compare these tables by reference, so adding entries to the existing
        /// table raises no modified event.
        /// </summary>
        private Hashtable _excludedUrlsWithGuid = new Hashtable();
        private Hashtable _excludedCurrentNavUrlsWithGuid = new Hashtable();
        private bool _includeSubSiteNavigation;
        private bool _globalIncludeSubSites;
        private bool _globalIncludePages;
        private bool _currentIncludeSubsites;
        private bool _currentIncludePages;

        /// <summary>
        /// Delegates to the full constructor with both publishing flags false.
        /// </summary>
        protected SPS2003Site(
            SPS2003InfoStore infoStore,
            CompositeInfoItem parent,
            SPS2003Language language,
            string url,
            string name,
            string title,
            string description,
            Guid guid,
            Dictionary<string, string> propertyBag)
            : this(infoStore, parent, language, url, name, title, description, guid, propertyBag, false, false)
        { }

        protected SPS2003Site(
            SPS2003InfoStore infoStore,
            CompositeInfoItem parent,
            SPS2003Language language,
            string url,
            string name,
            string title,
            string description,
            Guid guid,
            Dictionary<string,string> propertyBag,
            bool isPublishingActivated,
			bool isPublishingInfrastructureActivated)
			: base(infoStore, parent, url, name, infoStore.SitePropertySet)
		{
			// Initializing is set around the first assignments; Title and Description go through
			// SetPropertyValue, so any special handling the base class gives during initialization
			// applies to them. A null language is ignored by the Language setter and leaves
			// _language null.
			Initializing = true;
            _guid = guid;
			Description = description;
			Title = title;
            Language = language;
            PropertyBag = propertyBag;
			Initializing = false;

            // Capacity 0; the collection grows as welcome-page web parts are added.
            _welcomePageWebParts = new TzSPWebPartCollection(0);
            IsPublishingActivated = isPublishingActivated;
            IsPublishingInfrastructureActivated = isPublishingInfrastructureActivated;
        }
        
        /// <summary>
        /// Hides the base InfoStore with a cast, so an info store of any other type throws
        /// InvalidCastException here.
        /// </summary>
        public new SPS2003InfoStore InfoStore
        {
            get { return (SPS2003InfoStore)_infoStore; }
        }

        public InfoItemPropertySet ChildrenPropertySet
        {
            get { return InfoStore.SiteChildrenPropertySet; }
        }

        /// <summary>
        /// Builds a new one-entry collection on each get, wrapping the store's site-children
        /// property set.
        /// </summary>
        public override InfoItemPropertySetCollection ChildrenPropertySets
        {
            get { return new InfoItemPropertySetCollection(InfoStore.SiteChildrenPropertySet); }
            set { }
        }

		/// <summary>
		/// Exactly five child types are accepted; any other list subclass fails this test in
		/// CanAdd.
		/// </summary>
		protected override bool IsValidChildItemTypes(Type type)
		{
			return 
				type == typeof(SPS2003Area) ||
				type == typeof(SPS2003DocumentLibrary) ||
				type == typeof(SPS2003ImageLibrary) ||
				type == typeof(SPS2003List) ||
				type == typeof(SPS2003ListTemplate);
		}
        
        /// <summary>
        /// Falls back on the base display name when Title is null or empty.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                if (String.IsNullOrEmpty(Title))
                {
                    return base.DisplayName;
                }
                else
                {
                    return Title;
                }
            }
        }

        /// <summary>
        /// Items that are not lists, and list templates, follow the base rule. Lists must be one of
        /// the accepted types. When a URL is present, the check walks the version chain at that
        /// URL's hash key, newest first. It rejects the item only if a version equal to it is still
        /// live. Example: with a chain of v3, v2 and v1 where v2 is deleted, adding another v2 is
        /// allowed, but adding v3 is refused.
        /// </summary>
        protected override bool CanAdd(InfoItem item)
        {
			if (!(item is SPS2003BaseList) || item is SPS2003ListTemplate)
			{
				return base.CanAdd(item);
			}

			Type itemType = item.GetType();
			if (!IsValidChildItemTypes(itemType))
			{
				return false;
			}

			if (!String.IsNullOrEmpty(item.Url))
			{
				InfoItem existingItem;
				// When the key is missing, TryGetValue leaves existingItem null and the loop is
				// skipped, so the item is accepted.
				_nameToChild.TryGetValue(GetNameForHash(item.Url), out existingItem);

				while (existingItem != null)
				{
					if ((item.Version == existingItem.Version) && !existingItem.IsDeleted)
					{
						return false;
					}

					existingItem = existingItem.PrevVersion;
				}
			}

			return true;
		}

        /// <summary>
        /// Items that are not lists, and list templates, go to the base insert. A list with an
        /// empty URL falls through both branches and is not stored at all.
        /// </summary>
        protected override void ConcreteInsertItem(InfoItem item)
        {
			if (!(item is SPS2003BaseList) || item is SPS2003ListTemplate)
			{
				base.ConcreteInsertItem(item);
				return;
			}

			// Take care of hash and versioning

			if (!String.IsNullOrEmpty(item.Url))
			{
				InfoItem existingItem;
				// No entry for this URL yet: the item becomes the only version and is counted as a
				// new child.
				if (!_nameToChild.TryGetValue(GetNameForHash(item.Url), out existingItem))
				{
					// First version
					_nameToChild.Add(GetNameForHash(item.Url), item);
                    // Leaf and composite children are counted separately with Interlocked, so
                    // concurrent inserts do not lose counts. The filtered counters move only when
                    // the item is not filtered and this site has no filter of its own.
                    if (!(item is CompositeInfoItem))
                    {
                        Interlocked.Increment(ref _numDescendants);
                        if (!item.IsFiltered && _infoStore.GetFilter(this) == null)
                        {
                            Interlocked.Increment(ref _numFilteredDescendants);
                        }
                        if (item.DeploySource != null)
                        {
                            Interlocked.Increment(ref _numNewDescendants);
                        }
                    }
                    else
                    {
                        Interlocked.Increment(ref _numComposite);
                        if (!item.IsFiltered && _infoStore.GetFilter(this) == null)
                        {
                            Interlocked.Increment(ref _numFilteredComposite);
                        }
                    }
                    // The modified event goes to the root item with a placeholder property name,
                    // not to this site.
                    RootItem.RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "DummyModifiedPropertyForGui"));
                    _children.Add(item);
				}
				else
				{
					// Find where this item goes in the list to preserve sorted order
					InfoItem position = existingItem;
					// Walks back from the newest version while the previous version is greater
					// than the new one. Example: chain v5, v3, v1 and new v2. The walk moves to v3
					// and stops because v1 is not greater than v2. v3 is greater than v2, so v2 is
					// spliced in between v3 and v1.
					while (position.PrevVersion != null && Util.CompareVersions(position.PrevVersion.Version, item.Version) > 0)
					{
						position = position.PrevVersion;
					}

					// The new item is older than position, so it goes just behind it. The head
					// stays the same and so do the children list and the hash map.
					if (Util.CompareVersions(position.Version, item.Version) > 0)
					{
						// Just insert this item before position
						InfoItem previousPrevVersion = position.PrevVersion;
						position.PrevVersion = item;
                        // need to set the new item's nextversion
                        item.NextVersion = position;
						item.PrevVersion = previousPrevVersion;
						if (previousPrevVersion != null)
						{
							previousPrevVersion.NextVersion = item;
						}
					}
					else
					{
                        // This branch is reached only when the walk never moved, so position
                        // should be the head. A head that has a newer version means the chain is
                        // inconsistent, and the insert throws instead of linking it.
                        if (position.NextVersion != null)
                        {
                            throw new DEUnexpectedException("item");
                        }

                        // The new item becomes the head. Only the newest version is kept in
                        // _children, and the version counters are not incremented again for it.
                        // Example: chain v5, v3 and new v6 gives v6 as head with v5 behind it.
                        _children.Remove(position);
						_children.Add(item);
						item.PrevVersion = position;
						position.NextVersion = item;
                        // handling a previous bug
						_nameToChild.Remove(GetNameForHash(position.Url));
						_nameToChild.Add(GetNameForHash(item.Url), item);
					}
				}
			}
        }

        /// <summary>
        /// Lists are taken out of the children list. Their hash entry is dropped only if it points
        /// at this exact item, so removing an older version leaves the current head mapped.
        /// </summary>
        protected override void ConcreteRemoveItem(InfoItem item)
        {
			if (!(item is SPS2003BaseList) || item is SPS2003ListTemplate)
			{
				base.ConcreteRemoveItem(item);
				return;
			}

            _children.Remove(item);
			InfoItem hashedItem;
			if (_nameToChild.TryGetValue(GetNameForHash(item.Url), out hashedItem) && hashedItem == item)
			{
				_nameToChild.Remove(GetNameForHash(item.Url));
			}
        }
        
        /// <summary>
        /// Stored as a property, not a field. Both accessors throw when the property set has no
        /// title property.
        /// </summary>
        public string Title
        {
            get
            {
                if (PropertySet[SPS2003InfoStore.SiteTitleProperty.Name] == null)
                    throw new DEUnexpectedException("SiteTitleProperty");
                return (string)Properties[SPS2003InfoStore.SiteTitleProperty.Name];
            }
            set
            {
                if (PropertySet[SPS2003InfoStore.SiteTitleProperty.Name] == null)
                    throw new DEUnexpectedException("SiteTitleProperty");
                object oldValue = Properties[SPS2003InfoStore.SiteTitleProperty.Name];
                // Writes only when the stored value is null or differs from the new one.
                if (oldValue == null || (string)oldValue != value)
                {
                    SetPropertyValue(SPS2003InfoStore.SiteTitleProperty.Name, value);
                }
            }
        }

        /// <summary>
        /// Same storage and rules as Title, using the description property.
        /// </summary>
        public override string Description
        {
            get
            {
                if (PropertySet[SPS2003InfoStore.SiteDescriptionProperty.Name] == null)
                    throw new DEUnexpectedException("SiteDescriptionProperty");
                return (string)Properties[SPS2003InfoStore.SiteDescriptionProperty.Name];
            }
            set
            {
                if (PropertySet[SPS2003InfoStore.SiteDescriptionProperty.Name] == null)
                    throw new DEUnexpectedException("SiteDescriptionProperty");
                object oldValue = Properties[SPS2003InfoStore.SiteDescriptionProperty.Name];
                if (oldValue == null || (string)oldValue != value)
                {
                    SetPropertyValue(SPS2003InfoStore.SiteDescriptionProperty.Name, value);
                }
            }
        }
        
        /// <summary>
        /// Null is ignored. Any non-null assignment raises the modified event, even when it is the
        /// same language.
        /// </summary>
        public SPS2003Language Language
        {
            get { return _language; }
            set
            {
                if (value == null) return;
                _language = value;
                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "Language"));
            }
        }

        /// <summary>
        /// Reports _language until a locale has been set; null assignments are ignored.
        /// </summary>
        public SPS2003Language Locale
        {
            get 
            {
                if (_locale != null) return _locale;
                return _language;
            }
            set
            {
                if (value == null) return;
                _locale = value;
                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "Locale"));
            }
        }

        /// <summary>
        /// May be null. The property-bag helpers below create it when they need to store something.
        /// </summary>
        public Dictionary<string, string> PropertyBag
        {
            get;
            set;
        }

        /// <summary>
        /// Order matters: the old owner is removed from the site groups while _owner still holds
        /// it, and only then is the new owner stored and added.
        /// </summary>
        public SPUser Owner
        {
            get { return _owner; }

            set
            {
                if (value != _owner)
                {
                    InfoStore.InfoStoreSecurity.RemoveOldOwnerFromSiteGroups(
                        this,
                        _owner);
                    _owner = value;

                    InfoStore.InfoStoreSecurity.AddNewOwnerToSiteGroups(
                        this,
                        _owner);

                    RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "Owner"));
                }
            }
        }

        /// <summary>
        /// Assigning a template copies its TemplateId, which refreshes the meeting and
        /// document-workspace flags. The meeting flag is then written again from the new id. A null
        /// template clears _template but keeps the previous TemplateId.
        /// </summary>
        public SPS2003SiteTemplate Template
        {
            get { return _template; }

            set
            {
                if (_template == value) return;
                
                _template = value;

                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "Template"));
                
                if (value != null)
                {
                    TemplateId = value.TemplateId;
                }

                if (PropertySet[SPS2003InfoStore.SiteIsMeetingSiteProperty.Name] != null)
                {
                    SetPropertyValue(SPS2003InfoStore.SiteIsMeetingSiteProperty.Name, IsMeetingSite);
                }
            }
        }

        public int ConfigurationId
        {
            get;
            set;
        }

        /// <summary>
        /// Each change rewrites the meeting-site and document-workspace properties, where the
        /// property set defines them, because both flags are derived from the id.
        /// </summary>
        public int TemplateId
        {
            get
            {
                return _templateId;
            }

            set
            {
                if (_templateId == value) return;
                _templateId = value;
                if (PropertySet[SPS2003InfoStore.SiteIsMeetingSiteProperty.Name] != null)
                {
                    SetPropertyValue(SPS2003InfoStore.SiteIsMeetingSiteProperty.Name, IsMeetingSite);
                }

                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "TemplateId"));

                if (PropertySet[SPS2003InfoStore.SiteIsDocumentWorkspaceSiteProperty.Name] != null)
                {
                    SetPropertyValue(SPS2003InfoStore.SiteIsDocumentWorkspaceSiteProperty.Name, IsDocumentSite);
                }
            }
        }

        /// <summary>
        /// Reads as an empty string when the property is undefined, null or empty. The setter does
        /// nothing when the property is undefined.
        /// </summary>
        public string TemplateName
        {
            get
            {
                if (PropertySet[SPS2003InfoStore.SiteTemplateNameProperty.Name] == null)
                {
                    return String.Empty;
                }

                string str = (string) Properties[SPS2003InfoStore.SiteTemplateNameProperty.Name];
                if (String.IsNullOrEmpty(str))
                {
                    return String.Empty;
                }
                
                return str;
            }

            set
            {
                if (PropertySet[SPS2003InfoStore.SiteTemplateNameProperty.Name] == null)
                {
                    return;
                }                

                object oldValue = Properties[SPS2003InfoStore.SiteTemplateNameProperty.Name];
                // Uses a culture-sensitive, case-sensitive compare. Even when the name is
                // unchanged, the document-workspace flag is recomputed below.
                if (oldValue == null || String.Compare(oldValue.ToString(), value) != 0)
                {
                    SetPropertyValue(SPS2003InfoStore.SiteTemplateNameProperty.Name, value);
                }

                if (PropertySet[SPS2003InfoStore.SiteIsDocumentWorkspaceSiteProperty.Name] != null)
                {
                    SetPropertyValue(SPS2003InfoStore.SiteIsDocumentWorkspaceSiteProperty.Name, IsDocumentSite);
                }
            }
        }

        public Guid Guid
        {
            get { return _guid; }

            set
            {
                if (value == _guid) return;
                
                _guid = value;

                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "Guid"));
            }
        }

        public Guid WebID
        {
            get { return _webID; }

            set
            {
                if (value == _webID) return;

                _webID = value;

                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "WebId"));
            }
        }

        // Handling Sites and Features
        public List<Guid> ActiveFeaturesGuid
        {
            // Null until assigned. GetCreatableLists then skips its feature-activation check.
            get;
            set;
        }

        /// <summary>
        /// A site whose Guid equals Constants.BadItemId reports as broken. Broken sites refuse
        /// copies and report no supported list templates.
        /// </summary>
        public override bool IsBroken
        {
            get { return Guid == Constants.BadItemId; }
        }

        /// <summary>
        /// Requires template id 9 and a template name whose text from the first '#' equals "#0",
        /// ignoring case. Example: "NAME#0" matches. "A#B#0" does not, because the text from the
        /// first '#' is "#B#0".
        /// </summary>
        public virtual bool IsBlogSite
        {
            get
            {
                if (TemplateId == 9 && !String.IsNullOrEmpty(TemplateName))
				{
					int hashMarkIndex = TemplateName.IndexOf('#');
					if (hashMarkIndex != -1 && String.Compare(TemplateName.Substring(hashMarkIndex), "#0", true) == 0)
					{
						return true;
					}
				}

                return false;
            }
        }

        /// <summary>
        /// Reads the field directly, so it reflects the last TemplateId assigned.
        /// </summary>
        public virtual bool IsMeetingSite
        {
            get { return  _templateId == 2; }
        }

        public virtual bool IsProjectSite
        {
            get { return  _templateId == 6115; }
        }

        /// <summary>
        /// Same test as IsBlogSite, but with template id 1 and the suffix "#2".
        /// </summary>
        public virtual bool IsDocumentSite
        {
            get
            {
                if (TemplateId == 1 && !String.IsNullOrEmpty(TemplateName))
                {
                    int hashMarkIndex = TemplateName.IndexOf('#');
                    if (hashMarkIndex != -1 && String.Compare(TemplateName.Substring(hashMarkIndex), "#2", true) == 0)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Same test as IsBlogSite, but with template id 56 and the suffix "#0".
        /// </summary>
        public virtual bool IsEnterpriseWiki
        {
            get
            {
                if (TemplateId == 56 && !String.IsNullOrEmpty(TemplateName))
                {
                    int hashMarkIndex = TemplateName.IndexOf('#');
                    if (hashMarkIndex != -1 && String.Compare(TemplateName.Substring(hashMarkIndex), "#0", true) == 0)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// A site with an empty Guid has no URL to open.
        /// </summary>
        public override string UrlForOpenCommand
        {
            get { return _guid == Guid.Empty ? null : base.UrlForOpenCommand; }
        }

        /// <summary>
        /// Null throws. An unchanged value raises no event. The event uses the lowercase name
        /// "siteDbName".
        /// </summary>
        public string SiteDbName
        {
            get { return _siteDbName; }

            set
            {
                if (null == value)
                {
                    throw new NullReferenceException("siteDbName");
                }

                if (value == _siteDbName) return;

                _siteDbName = value;

                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "siteDbName"));
            }
        }


        /// <summary>
        /// Users and groups always come from the root site, so every subsite sees the root's
        /// collections. Both throw if the parent chain breaks before reaching a root.
        /// </summary>
        public SPUserCollection Users
        {
            get { return GetRootSite().GetSpsUsers(); }
        }

        public SPGroupCollection Groups
        {
            get { return GetRootSite().GetSpsGroups(); }
        }


        public string SourceSiteCustomMetaData
        {
            get { return _sourceSiteCustomMetaData; }
            // Unlike most setters here, this raises no modified event.
            set { _sourceSiteCustomMetaData = value; }
        }

        // IsSPS2003PortalArea in generic code
        public bool IsSPS2003PortalArea
        {
            get { return _isSPS2003PortalArea; }
            set
            {
                if (_isSPS2003PortalArea == value) return;
                _isSPS2003PortalArea = value;
                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "IsSPS2003PortalArea"));
            }
        }

        public string WelcomePageUrl
        {
            get { return _welcomePageUrl; }
            set
            {
                if (_welcomePageUrl == value) return;
                _welcomePageUrl = value;
                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "WelcomePageUrl"));
            }
        }

        // Decoupling TzSPWebPartCollection from SPWebPartCollection (to eliminate an object model down in the DE)
        public TzSPWebPartCollection WelcomePageWebParts
        {
            // Returns the live collection, not a copy.
            get
            {
                return _welcomePageWebParts;
            }
        }

        public Guid RootSiteId
        {
            get { return _rootSiteId; }

            set
            {
                if (value == _rootSiteId) return;

                _rootSiteId = value;

                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "RootSiteId"));
            }
        }

        /// <summary>
        /// Broken sites, and sites whose global template cannot be found, get an empty array; the
        /// second case also logs a warning. Otherwise the result is built in three stages: matching
        /// global templates, then templates from the root web, then this web's own web-scoped
        /// feature templates.
        /// </summary>
        public IEnumerable<SPS2003ListTemplate> SupportedListTemplates
        {
            get
            {
                if (IsBroken)
                {
                    return Talnelio.Common.Collection.EmptyArray<SPS2003ListTemplate>.Instance;
                }

                SPS2003GlobalSiteTemplate globalSiteTemplate = InfoStore.GetGlobalSiteTemplate(this);
                
                if (globalSiteTemplate == null)
                {
                    Log.WriteLine(LogLevel.Warning, this, "FAILED getting supported templates. Cannot find GlobalSiteTemplate for site {0}, template id {1}", Url, TemplateId);
                    return Talnelio.Common.Collection.EmptyArray<SPS2003ListTemplate>.Instance;
                }

                List<SPS2003ListTemplate> templates = new List<SPS2003ListTemplate>();
                List<int> serverTemplates = new List<int>();
                List<int> baseTypes = new List<int>();
                // A template language of 0 matches every site. The distinct base types collected
                // here decide which root-web templates without a feature qualify later.
                foreach (SPS2003ListTemplate listTemplate in globalSiteTemplate.Children)
                {
                    if (listTemplate.Language == 0 || Language.LanguageId == listTemplate.Language)
                    {
                        templates.Add(listTemplate);
                        serverTemplates.Add(listTemplate.ServerTemplate);
                        if (!baseTypes.Contains(listTemplate.BaseType)) baseTypes.Add(listTemplate.BaseType);
                    }
                }

                ISPS2003RootSite rootSite = GetRootSite();
                // A site is the root when its Guid equals the RootSiteId reported by its root
                // site.
                var isRootSite = rootSite.RootSiteId.Equals(Guid);

                // add the root web's list templates
                if (rootSite is SPS2003RootWss)
                {
                    // Root-web templates are filtered in turn. For a Wss site, a template without
                    // a feature whose language differs from the site's is skipped. A non-root site
                    // skips web-scoped feature templates. What remains is added if it has a
                    // feature, or if its base type appeared among the global templates.
                    foreach (SPS2003ListTemplate listTemplate in ((SPS2003Wss)rootSite).Children.OfType<SPS2003ListTemplate>())
                    {
                        if (this is SPS2003Wss && listTemplate.Language != 0 && Language.LanguageId != listTemplate.Language && listTemplate.FeatureId == Guid.Empty)
                        {
                            continue;
                        }
                        if (!isRootSite & listTemplate.FeatureId != Guid.Empty && listTemplate.FeatureScope == FeatureScopeEnum.Web)
                        {
                            continue;
                        }
                        if (listTemplate.FeatureId != Guid.Empty || (listTemplate.FeatureId == Guid.Empty && baseTypes.Contains(listTemplate.BaseType)))
                        {
                            templates.Add(listTemplate);
                            serverTemplates.Add(listTemplate.ServerTemplate);
                        }
                    }
                }
                // add sps13wss web features
                if (this is SPS2003Wss && !isRootSite && InfoStore.InfoStoreType != InfoStoreType.SPS2003)
                {
                    // Web-scoped feature templates on this site's own children are added only for
                    // non-root Wss sites in stores not of type SPS2003.
                    foreach (SPS2003ListTemplate listTemplate in Children.OfType<SPS2003ListTemplate>())
                    {
                        if (listTemplate.FeatureId != Guid.Empty && listTemplate.FeatureScope == FeatureScopeEnum.Web)
                        {
                            templates.Add(listTemplate);
                            serverTemplates.Add(listTemplate.ServerTemplate);
                        }
                    }
                }
                // The order is global templates first, then root-web templates, then this web's
                // own. No duplicates are removed.
                return templates;
            }
        }

        // Time Zone
        public ushort TimeZone
        {
            get{return _timeZone;}
            set
            {
                if (_timeZone != value)
                {
                    _timeZone = value;
                    // The value is mirrored into the base class's SiteTimeZone before the event is
                    // raised.
                    base.SiteTimeZone = value;
                    RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "TimeZone"));
                }
            }
        }
        /// <summary>
        /// This and the navigation flags and strings below raise a modified event, named after the
        /// property, only when the value changes.
        /// </summary>
        public bool InheritNavigation
        {
            get { return _inheritNavigation; }
            set
            {
                if (_inheritNavigation != value)
                {
                    _inheritNavigation = value;
                    RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "InheritNavigation"));
                }
            }
        }
        public bool OnTopNavigationBar
        {
            get { return _onTopNavBar; }
            set
            {
                if (_onTopNavBar != value)
                {
                    _onTopNavBar = value;
                    RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "OnTopNavigationBar"));
                }
            }
        }

        public bool OnQuickLaunch
        {
            get { return _onQuickLaunch; }
            set
            {
                if (_onQuickLaunch != value)
                {
                    _onQuickLaunch = value;
                    RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "OnQuickLaunch"));
                }
            }
        }
        public bool InheritCurrentNavigation
        {
            get { return _inheritCurrentNavigation; }
            set
            {
                if (_inheritCurrentNavigation != value)
                {
                    _inheritCurrentNavigation = value;
                    RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "InheritCurrentNavigation"));
                }
            }
        }

        public string QuickLaunch
        {
            get { return _quickLaunch; }
            set
            {
                if (_quickLaunch != value)
                {
                    _quickLaunch = value;
                    RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "QuickLaunch"));
                }
            }
        }
        public string TopNavigationBar
        {
            get { return _topNavigationBar; }
            set
            {
                if (_topNavigationBar != value)
                {
                    _topNavigationBar = value;
                    RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "TopNavigationBar"));
                }
            }
        }
        public bool IncludePageNavigation
        {
            get { return _includePageNavigation; }
            set
            {
                if (_includePageNavigation != value)
                {
                    _includePageNavigation = value;
                    RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "IncludePageNavigation"));
                }
            }
        }
        public bool IncludeSubSiteNavigation
        {
            get { return _includeSubSiteNavigation; }
            set
            {
                if (_includeSubSiteNavigation != value)
                {
                    _includeSubSiteNavigation = value;
                    RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "IncludeSubSiteNavigation"));
                }
            }
        }

        public bool GlobalIncludeSubSites
        {
            get { return _globalIncludeSubSites; }
            set
            {
                if (_globalIncludeSubSites != value)
                {
                    _globalIncludeSubSites = value;
                    RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "GlobalIncludeSubSites"));
                }
            }
        }

        public bool GlobalIncludePages
        {
            get { return _globalIncludePages; }
            set
            {
                if (_globalIncludePages != value)
                {
                    _globalIncludePages = value;
                    RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "GlobalIncludePages"));
                }
            }
        }

        public bool CurrentIncludePages
        {
            get { return _currentIncludePages; }
            set
            {
                if (_currentIncludePages != value)
                {
                    _currentIncludePages = value;
                    RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "CurrentIncludePages"));
                }
            }
        }

        public bool CurrentIncludeSubsites
        {
            get { return _currentIncludeSubsites; }
            set
            {
                if (_currentIncludeSubsites != value)
                {
                    _currentIncludeSubsites = value;
                    RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "CurrentIncludeSubsites"));
                }
            }
        }

        /// <summary>
        /// Replacing the table with the same reference raises nothing. Changes made inside the
        /// table are not detected.
        /// </summary>
        public Hashtable ExcludedUrlsWithGuid
        {
            get { return _excludedUrlsWithGuid; }
            set
            {
                if (_excludedUrlsWithGuid != value)
                {
                    _excludedUrlsWithGuid = value;
                    RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "ExcludedUrlsWithGuid"));
                }
            }
        }
        public Hashtable ExcludedCurrentNavUrlsWithGuid
        {
            get { return _excludedCurrentNavUrlsWithGuid; }
            set
            {
                if (_excludedCurrentNavUrlsWithGuid != value)
                {
                    _excludedCurrentNavUrlsWithGuid = value;
                    RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "ExcludedCurrentNavUrlsWithGuid"));
                }
            }
        }
        // WCM support in generic code
        public bool IsPublishingActivated { get; set; }
        // WCM support in generic code
        public bool IsPublishingInfrastructureActivated { get; set; }
        public List<SecurityRole> Roles
        {
            // Fetched from the store's security layer on each access, not cached.
            get { return _infoStore.InfoStoreSecurity.GetItemSecurityRoles(this); }
        }

        /// <summary>
        /// Refuses copies when the store location is unknown or this site is broken. Items from a
        /// SharePoint-type store are accepted only if they are sites, or folders other than list
        /// templates. Items from any other store are accepted when they are composites.
        /// </summary>
        public override bool CanAcceptCopyOfItem(InfoItem item)
        {
            if (_infoStore.Location == InfoStoreLocation.Unknown)
            {
                return false;
            }

            if (IsBroken) return false;

            if (InfoStoreUtility.GetInfoStoreGenericType(item.InfoStore) == InfoStoreGenericType.SharePoint)
            {
                if (item is SPS2003Folder && !(item is SPS2003ListTemplate)) return true;
                if (item is SPS2003Site) return true;
                return false;
            }

            return item is CompositeInfoItem;
        }

        /// <summary>
        /// Left empty so that URL and name stay as given to the constructor, and are never
        /// recomputed from each other.
        /// </summary>
        protected override void CalcUrlByName()
        {
        }

        protected override void CalcNameByUrl()
        {
        }

        public SPS2003VirtualServer GetVirtualServer()
        {
            // Assumes the root of the tree is a virtual server; any other root throws
            // InvalidCastException.
            return (SPS2003VirtualServer) RootItem;
        }

        /// <summary>
        /// Climbs Parent links until a site implements ISPS2003RootSite, returning this site when
        /// it is the root. A parent that is not a site throws DEUnexpectedException.
        /// </summary>
        public ISPS2003RootSite GetRootSite()
        {            
            SPS2003Site site = this;
            while (!(site is ISPS2003RootSite))
            {
                if (!(site.Parent is SPS2003Site))
                {
                    throw new DEUnexpectedException("site.Parent");
                }
                site = (SPS2003Site) site.Parent;
            }
            return (ISPS2003RootSite) site;
        }

        public static bool IsOrParentOfType(Type type)
        {
            // False for null; true for SPS2003Site itself and every subclass of it.
            return type != null && (type == typeof(SPS2003Site) || type.IsSubclassOf(typeof(SPS2003Site)));
        }

        public bool HasListOfType(SPS2003ListTemplate listTemplate)
        {
            return HasListOfType(listTemplate.ServerTemplate);
        }

        public bool HasListOfType(int listTemplate)
        {
            // Looks only at direct children of type SPS2003List, matching on server template
            // number.
            return Children.OfType<SPS2003List>().Any(list => list.ServerTemplate == listTemplate);
        }

        public IEnumerable<SPS2003ListTemplate> GetCreatableLists()
        {
            // -2 means no base-type filter.
            return GetCreatableLists(-2);
        }

        /// <summary>
        /// A template is kept only if it is not hidden, is not unique-and-already-present, and is
        /// not root-only on a non-root site. It must also match the base type, its server template
        /// must be creatable in this store, and its feature must be active. A template whose check
        /// throws is logged and skipped, so one bad template does not end the loop.
        /// </summary>
        public IEnumerable<SPS2003ListTemplate> GetCreatableLists(int baseType)
        {
            List<SPS2003ListTemplate> suppotedTemplates = new List<SPS2003ListTemplate>();
            List<Guid> activeFeatures = ActiveFeaturesGuid;
            foreach (SPS2003ListTemplate listTemplate in SupportedListTemplates)
            {
                try
                {
                    if (listTemplate.IsHidden) continue;
                    if (listTemplate.IsUnique && HasListOfType(listTemplate)) continue;
                    if (listTemplate.RootSiteOnly && !(this is ISPS2003RootSite)) continue;
                    // One exception applies: when asking for the discussion-board base type, a
                    // template whose server template is the discussion board passes even if its
                    // own base type differs.
                    if (baseType != -2 && listTemplate.BaseType != baseType && !(baseType == (int)SPBaseType.DiscussionBoard && listTemplate.ServerTemplate == (int)SPListTemplateType.DiscussionBoard)) continue;
                    if (!InfoStore.IsCreatableListType(listTemplate.ServerTemplate)) continue;
                    // The feature check applies only when the active-feature list is known; a null
                    // list lets feature templates through.
                    if (listTemplate.FeatureId != Guid.Empty && activeFeatures != null && !activeFeatures.Contains(listTemplate.FeatureId)) continue;
                    suppotedTemplates.Add(listTemplate);
                }
                catch (Exception exe)
                {
                    Log.WriteLine(LogLevel.Error, this, "SPS2003Site.GetCreatableLists(): Failed handling supported list template", exe);
                }
            }

            return suppotedTemplates;
        }

        #region sourceInstructions

        /// <summary>
        /// Read, change and write back: the collection under the fixed key is deserialized, the key
        /// removed, and the whole collection serialized again. Nothing happens when the bag or the
        /// entry is absent.
        /// </summary>
        internal void RemoveFromPropertyBagListInfo(Guid key)
        {
            if (PropertyBag == null) return;
            if (!PropertyBag.ContainsKey("{DFC8691F-2432-4741-B780-3CAE3235A612}")) return;
            SubInstructionsList listInfo = WCFUtils.Deserialize<SubInstructionsList>(PropertyBag["{DFC8691F-2432-4741-B780-3CAE3235A612}"]);
            listInfo.Remove(key);
            PropertyBag["{DFC8691F-2432-4741-B780-3CAE3235A612}"] = WCFUtils.Serialize(listInfo);
        }

        /// <summary>
        /// Returns null when the bag is null, the entry is absent, or the collection has no value
        /// for this key.
        /// </summary>
        internal CalneNia.SourceXmlGenerator GetValueFromPropertyBagListInfo(Guid key)
        {
            if (PropertyBag == null) return null;
            if (!PropertyBag.ContainsKey("{DFC8691F-2432-4741-B780-3CAE3235A612}")) return null;
            SubInstructionsList listInfo = WCFUtils.Deserialize<SubInstructionsList>(PropertyBag["{DFC8691F-2432-4741-B780-3CAE3235A612}"]);
            CalneNia.SourceXmlGenerator ret;
            if (listInfo.TryGetValue(key, out ret))
                return ret;
            return null;
        }

        /// <summary>
        /// Creates the bag and an empty serialized collection as needed. An existing value for the
        /// key is kept rather than replaced, but the collection is serialized again either way.
        /// </summary>
        internal void AddValueToPropertyBagListInfo(Guid key, CalneNia.SourceXmlGenerator value)
        {
            if (PropertyBag == null)
            {
                PropertyBag = new Dictionary<string, string>();
            }
            if (!PropertyBag.ContainsKey("{DFC8691F-2432-4741-B780-3CAE3235A612}"))
            {
                PropertyBag["{DFC8691F-2432-4741-B780-3CAE3235A612}"] = WCFUtils.Serialize(new SubInstructionsList());
            }
            SubInstructionsList listInfo = WCFUtils.Deserialize<SubInstructionsList>(PropertyBag["{DFC8691F-2432-4741-B780-3CAE3235A612}"]);
            if (!listInfo.ContainsKey(key))
            {
                listInfo.Add(key, value);
            }
            PropertyBag["{DFC8691F-2432-4741-B780-3CAE3235A612}"] = WCFUtils.Serialize(listInfo);
        }
        
        internal void AddValueToPropertyBagSiteInfo(CalneNia.SourceXmlGenerator value)
        {
            // WCF serialization to String is very comletated, Thats why we use XmlSerializer
            if (PropertyBag == null)
            {
                PropertyBag = new Dictionary<string, string>();
            }
            // Each call replaces the previous site entry outright; nothing is merged as with the
            // list entries.
            PropertyBag["{E5422543-E047-48AC-A249-ECEFA6562A3F}"] = Utils.SerializeToXml(value);
        }

        protected override CalneNia.SourceXmlGenerator GetSourceXml()
        {
            // Uses the store type's name and the site's Guid, Url and WebID as they are when
            // called.
            return new CalneNia.SiteSourceXmlGenerator(InfoStore.InfoStoreType.ToString(), Guid, Url, WebID);
        }

        #endregion

        public void AddWelcomePageWebPart(TzSPWebPart welcomePageWebPart)
        {
            // Appends to the collection created in the constructor and raises no modified event;
            // the same holds for the range overload below.
            _welcomePageWebParts.Add(welcomePageWebPart);
        }

        public void AddWelcomePageWebParts(IEnumerable<TzSPWebPart> welcomePageWebParts)
        {
            _welcomePageWebParts.AddRange(welcomePageWebParts);
        }
    }
}

/*
 * Models a list node in a tree of info items, keeping its identity, server template and base type
 * in fields and most of its settings as values in its own PropertySet. The constructor rejects a
 * sibling list with the same url, copies the creation parameters, and applies each optional
 * setting only when the property set defines it. It then picks the single property set shared by
 * the list's descendant items: the one passed in, the store's default, or a registered duplicate
 * of a matching template. Replacing that set later remaps every descendant item through a property
 * mapping. Content types are cloned from the owning site, and their fields are added to that
 * children set. Changes that matter to the store raise InfoItemModified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPS2007Handler.RssSettings;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;
using Talnelio.DE2.SPS2003.MetaData;
using CalneNia;
using PropertyType = Talnelio.DE2.BusinessLogic.PropertyType;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// Abstract list built on SPS2003Folder; GetParentList returns the list itself, and
    /// ConcreteSetChildrenPropertySets accepts exactly one children property set from the list's
    /// own info store.
    /// </summary>
    public abstract class SPS2003BaseList : SPS2003Folder
    {
        // Members
        
        private string _managerXml;
        private Guid _guid;
        /// <summary>
        /// -1 until the constructor or UpdateListData assigns a server template.
        /// </summary>
        private int _serverTemplate = -1;
        private Guid _featureId;
        private FeatureScopeEnum _featureScope;
        /// <summary>
        /// -1 until assigned; GetBaseTypeName turns any value outside the listed SPBaseType members
        /// into "Unknown".
        /// </summary>
        private int _baseType = -1;
        /// <summary>
        /// Starts true and changes only through the private CanListBeDeleted setter, which raises
        /// an event only on a real change.
        /// </summary>
        private bool _canBeDeleted = true;
        private bool _isUnique;
        private bool _rootSiteOnly;
        private bool _isHidden;
        private bool _multipleDataList = true;
        /// <summary>
        /// UpdateListData overwrites this only when it is null or empty, so views already held
        /// survive a refresh unless UpdateListViews is called.
        /// </summary>
        private SPHandlerViewCollection _views = new SPHandlerViewCollection();
        private ListHandleViews _handleViewsOption = ListHandleViews.UpdatePropertiesInLerots;
        private Guid _rootFolderId;
        /// <summary>
        /// Readonly backing list; callers see it only through the read-only Templates wrapper and
        /// add through AddTemplate or AddTemplates, which raise the "Templates" event.
        /// </summary>
        private readonly List<InfoPathTemplate> _templates = new List<InfoPathTemplate>();
        private InfoPathTemplateHandling _docTemplateHandling;
        /// <summary>
        /// List-level content types; AddContentType and AddContentTypeRange skip entries already
        /// present and subscribe to each new entry's Modified event.
        /// </summary>
        private List<SPS2007ContentType> _contentTypes = new List<SPS2007ContentType>();
        private List<string> _contentTypeOrder = new List<string>();
        private List<string> _contentTypesId = new List<string>();
        private SPRssSettings _rssSettings = new SPRssSettings();
        /// <summary>
        /// Name of the children property whose list values hold the content type names;
        /// AddNewContentTypeFromSite throws if the children set lacks it.
        /// </summary>
        public const string ContentTypePropertyName = "ContentType";

        // C'tor
        protected SPS2003BaseList(ListCreationParamsStruct listCreationParams)
            : base(listCreationParams.infoStore, (CompositeInfoItem)listCreationParams.parent, listCreationParams.url, listCreationParams.name, listCreationParams.propertySet) 
        {
            // While Initializing is true, ConcreteSetChildrenPropertySets skips the remapping of
            // descendants, which the ChildrenPropertySets assignment later in this constructor
            // relies on.
            Initializing = true;

            // Verify that no other list in parent has this url
            foreach (InfoItem infoItem in (CompositeInfoItem)listCreationParams.parent)
                if (infoItem is SPS2003BaseList)
                    if (infoItem != (SPS2003BaseList)this)           
                        if (infoItem.Url == listCreationParams.url)            
                            throw new ArgumentException("url");            
            // The url check above compares strings with ==, which is ordinal and case-sensitive,
            // so "Docs" and "docs" can exist side by side.
            _guid = listCreationParams.guid;
            FeatureId = listCreationParams.featureId;
            _serverTemplate = listCreationParams.serverTemplate;
            _baseType = listCreationParams.baseType;
            IsAutomaticallyCreated = listCreationParams.automaticallyCreated;
            // The Title setter throws DEUnexpectedException if the property set given to the base
            // constructor has no ListTitleProperty, so every list property set must define it.
            Title = listCreationParams.title;
            _rootFolderId = listCreationParams.RootFolderId;
            // Each optional setting is copied only when this list's PropertySet defines the
            // matching property; otherwise the creation parameter is ignored.
            if (PropertySet[SPS2003InfoStore.SupportsVersionsProperty.Name] != null)
            {
                SupportVersions = listCreationParams.supportsVersions;
            }
            if (PropertySet[SPS2003InfoStore.ContentApprovalProperty.Name] != null)
            {
                ContentApproval = listCreationParams.contentApproval;
            }
            if (PropertySet[SPS2003InfoStore.SupportAttachmentsProperty.Name] != null)
            {
                SupportAttachments = listCreationParams.supportsAttachments;
            }
            if (PropertySet[SPS2003InfoStore.SupportFoldersProperty.Name] != null)
            {
                SupportFolders = listCreationParams.supportFolders;
            }
            if (PropertySet[SPS2003InfoStore.SupportContentTypeProperty.Name] != null)
            {
                SupportContentType = listCreationParams.supportContentType;
            }
            if (PropertySet[SPS2003InfoStore.EnableMinorVersionProperty.Name] != null)
            {
                // This runs after SupportVersions, and the EnableMinorVersion setter sets
                // SupportVersions to true when given true, so supportsVersions=false with
                // enableMinorVersion=true leaves versioning on.
                EnableMinorVersion = listCreationParams.enableMinorVersion;
            }
            if (PropertySet[SPS2003InfoStore.EnableQuickLaunchProperty.Name] != null)
            {
                EnableQuickLaunch = listCreationParams.enableQuickLaunch;
            }
            if (PropertySet[SPS2003InfoStore.DraftVersionVisibilityProperty.Name] != null)
            {
                // The stored parameter is cast directly to DraftVisibilityType, with no check on
                // its range.
                DraftVersionVisibility = (DraftVisibilityType)listCreationParams.draftVersionVisibility;
            }
            // Must come after _baseType is assigned above, because it writes the name derived from
            // that field.
            SetBaseTypePropertyValue();
            // find a suitable, non-template property set
            var compositeType = SPS2003InfoStore.CreatePropertySetCompositeType(_baseType, _serverTemplate);
            // An explicit children property set from the parameters takes priority over the
            // store's default for this composite type.
            InfoItemPropertySet defPropertySet = listCreationParams.childrenPropertySet ?? _infoStore.GetDefaultPropertySet(compositeType);
            if (defPropertySet == null)
            {
                // Fallback search: keep the first matching template set, but let a matching set
                // flagged Default replace it and end the loop. With templates A (not default) then
                // B (default) the result is B; with only A it is A.
                InfoItemPropertySet valid = null;
                foreach (InfoItemPropertySet propSet in _infoStore.PropertySets)
                {
                    if (propSet.IsTemplate && propSet.CompositeType == compositeType && !propSet.CompositeItemsPropertySet)
                    {
                        if (valid == null)
                            valid = propSet;
                        if (propSet.Default)
                        {
                            valid = propSet;
                            break;
                        }
                    }
                }
                // Creation fails here when no template set matches this composite type.
                if (valid == null)
                    throw new InvalidOperationException("Cannot create list - no valid property set available");
                // The template itself is never assigned; a duplicate of it is registered through
                // CreatePropertySet and used instead.
                defPropertySet = _infoStore.CreatePropertySet(valid.DuplicatePropertySet(),
                                                              false, compositeType, false);
            }
            // this order is important because it sets this' PropertySet in the code block
            ChildrenPropertySets = new InfoItemPropertySetCollection(defPropertySet);
            // Applied after the property sets are in place; the private setter raises
            // "canBeDeleted" only if the value differs from the default true.
            CanListBeDeleted = listCreationParams.canListBeDeleted;
            // Stores the caller's list reference as it is, so later changes to that list show
            // through ContentTypesId.
            _contentTypesId = (listCreationParams.ContentTypesId);
            // The Description setter turns null into an empty string before storing it.
            Description = listCreationParams.description;
            RequireCheckOut = listCreationParams.requireCheckout;
            // From here on, any change to ChildrenPropertySets remaps existing descendants.
            Initializing = false;            
        }

        /// <summary>
        /// The comparison is case-sensitive; an identical url does nothing, and the old url is
        /// captured before base.SetUrl replaces _url so the parent can be notified with it.
        /// </summary>
        protected override void SetUrl(string url)
        {
            string oldUrl = _url;
            if (String.Compare(_url, url, false) != 0)
            {
                base.SetUrl(url);
                if (Parent != null)
                    Parent.NotifyChildUrlChanged(this, oldUrl);
            }
        }

        /// <summary>
        /// Builds the source XML generator from the store type name, the list guid, id, url and the
        /// url made relative.
        /// </summary>
        protected override SourceXmlGenerator GetSourceXml()
        {
            return new SPS2003BaseListSourceXmlGenerator(InfoStore.InfoStoreType.ToString(),
                                               Guid, Id, Url, Talnelio.Common.Utils.MakeRelativeUrl(Url));
        }

        #region metadata
        /// <summary>
        /// Set the list base type according to the _baseType field using its type name.
        /// </summary>
        private void SetBaseTypePropertyValue()
        {
            // Does nothing when the list's property set has no ListBaseTypeProperty.
            if (PropertySet[SPS2003InfoStore.ListBaseTypeProperty.Name] != null)
            {
                SetPropertyValue(SPS2003InfoStore.ListBaseTypeProperty.Name, GetBaseTypeName(_baseType));
            }
        }

        /// <summary>
        /// Example: DocumentLibrary maps to "Library" and GenericList to "List"; a value outside
        /// the listed cases gives "Unknown".
        /// </summary>
        private static string GetBaseTypeName(int baseType)
        {
            switch (baseType)
            {
                case ((int)Talnelio.Common.SPS2003Handler.SPBaseType.DiscussionBoard):
                    return ("Discussion Board");
                case ((int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary):
                    return ("Library");
                case ((int)Talnelio.Common.SPS2003Handler.SPBaseType.GenericList):
                    return ("List");
                case ((int)Talnelio.Common.SPS2003Handler.SPBaseType.Issue):
                    return ("Issues");
                case ((int)Talnelio.Common.SPS2003Handler.SPBaseType.Survey):
                    return ("Survey");
                case ((int)Talnelio.Common.SPS2003Handler.SPBaseType.UnspecifiedBaseType):
                    return ("Unspecified");
                case ((int)Talnelio.Common.SPS2003Handler.SPBaseType.Unused):
                    return ("Unused");
                default:
                    return ("Unknown");
            }           
        }
        #endregion metadata

        #region methods

        /// <summary>
        /// Compatibility is only equality of base type; server templates are not compared.
        /// </summary>
        public bool IsCompatibleList(SPS2003BaseList list)
        {
            return BaseType == list.BaseType;
        }

        /// <summary>
        /// Refreshes this node from a live SPList. The identity fields, url and ManagerXml are
        /// always refreshed, the settings and content types only when hasModifiedPropertiesCommand
        /// is false, and the views only when none are held.
        /// </summary>
        public void UpdateListData(SPList list, bool hasModifiedPropertiesCommand = false)
        {
            if (list == null)
                throw new NullReferenceException("list");
            // The parent site's property-bag list info is re-keyed from OldGuid to the new
            // list.Guid, and only when an entry exists under OldGuid.
            var parentSite = GetParentSite();
            if (parentSite != null)
            {
                Guid oldSourceIdOfList = OldGuid;
                Guid oldIdOfList = list.Guid;
                var tempValueOfList = parentSite.GetValueFromPropertyBagListInfo(oldSourceIdOfList);
                if (tempValueOfList != null)
                {
                    parentSite.RemoveFromPropertyBagListInfo(oldSourceIdOfList);
                    parentSite.AddValueToPropertyBagListInfo(oldIdOfList, tempValueOfList);
                }
            }
            // Written to the field rather than through the Guid setter, so no "Guid" event fires;
            // the single "all" event at the end covers it.
            _guid = list.Guid;
            // SetUrl also tells the parent about the change, so it is called only when the url
            // really differs.
            if (Url != list.Url)
            {
                SetUrl(list.Url);
            }
            _serverTemplate = list.ServerTemplate;
            _baseType = (int)list.BaseType;
            _rootFolderId = list.RootFolderId;

            // When true, the flags, description and content types are left as they are.
            if (!hasModifiedPropertiesCommand) // not performed as the modifiedPropertiesCommands are performed 
            {
                // Assigns the base field _description directly rather than going through the
                // Description setter.
                _description = list.Description;
              
                if (PropertySet[SPS2003InfoStore.SupportsVersionsProperty.Name] != null)
                {
                    SupportVersions = list.EnableVersioning;
                }
                if (PropertySet[SPS2003InfoStore.ContentApprovalProperty.Name] != null)
                {
                    ContentApproval = list.EnableModeration;
                }
                if (PropertySet[SPS2003InfoStore.SupportAttachmentsProperty.Name] != null)
                {
                    SupportAttachments = list.EnableAttachments;
                }
                if (PropertySet[SPS2003InfoStore.SupportFoldersProperty.Name] != null)
                {
                    SupportFolders = list.SupportFolderCreation;
                }
                // AllowMultipleResponses exists only on SPS2003List, so other subclasses skip this
                // step.
                SPS2003List currentList = this as SPS2003List;
                if (currentList != null &&
                     PropertySet[SPS2003InfoStore.AllowMultiResponsesProperty.Name] != null)
                {
                    currentList.AllowMultipleResponses = list.AllowMultipleResponses;
                }

                if (PropertySet[SPS2003InfoStore.EnableQuickLaunchProperty.Name] != null)
                {
                    EnableQuickLaunch = list.EnableQuickLaunch;
                }
                if (PropertySet[SPS2003InfoStore.DraftVersionVisibilityProperty.Name] != null)
                {
                    DraftVersionVisibility = (DraftVisibilityType)list.DraftVersionVisibility;
                }

                // The order list is taken from the SPList by reference, and the content types are
                // rebuilt by wrapping each source entry in a new SPS2007ContentType.
                ContentTypeOrder = (list.ContentTypeOrder);
                ContentTypes.Clear();
                list.ContentTypes.ToList().ForEach(x => ContentTypes.Add(new SPS2007ContentType(x)));
            }
            // The ManagerXml setter throws unless the info store is deploying, reading,
            // committing, loading or saving, which limits when UpdateListData may be called.
            ManagerXml = list.GetXml();
            if (Views == null || Views.Count == 0)
                Views = list.Views;         
            // One event named "all" reports the whole refresh.
            RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "all"));            
        }

        /// <summary>
        /// Replaces the views unconditionally and raises no event, unlike UpdateListData.
        /// </summary>
        public void UpdateListViews(SPList list)
        {
            Views = list.Views;
        }        
        
        /// <summary>
        /// Couples related flags before storing. Turning minor versions on also turns versioning
        /// on, turning versioning off also turns minor versions off, and content approval decides
        /// whether the child "_ModerationStatus" property may be changed. Every branch passes
        /// isValueResolved as false, whatever the caller gave.
        /// </summary>
        public override void SetPropertyValue(InfoItemProperty property, object value, bool raiseModifiedEvent, bool isValueResolved = false)
        {
            // Example: setting EnableMinorVersion to true on a list with versioning off first sets
            // SupportVersions to true, then stores the minor-version value.
            if (property.Name == SPS2003InfoStore.EnableMinorVersionProperty.Name && value is bool && (bool)value)
            {
                SupportVersions = true;
                base.SetPropertyValue(property, value, raiseModifiedEvent, false);
            }
            else if (property.Name == SPS2003InfoStore.SupportsVersionsProperty.Name && value is bool && !(bool)value)
            {
                EnableMinorVersion = false;
                base.SetPropertyValue(property, value, raiseModifiedEvent, false);
            }
            else if (property.Name == SPS2003InfoStore.SupportContentTypeProperty.Name && value is bool && (bool)value)
            {
                // Enabling content types reaches the base call with no extra step; a false value
                // falls through to the final else.
                base.SetPropertyValue(property, value, raiseModifiedEvent, false);
            }
            else if (property.Name == SPS2003InfoStore.ContentApprovalProperty.Name && value is bool)
            {
                // The moderation property is touched only when the list's own PropertySet has the
                // approval key and the children set contains "_ModerationStatus".
                if (PropertySet.ContainsKey(SPS2003InfoStore.ContentApprovalProperty.Name))
                {
                    InfoItemProperty moderSatusProp = ChildrenPropertySet["_ModerationStatus"];
                    if (moderSatusProp != null)
                    {
                        // CanChangeValue follows the approval flag: editable when approval is on,
                        // locked when it is off.
                        if ((bool)value)
                        {
                            moderSatusProp.CanChangeValue = true;
                        }
                        else
                        {
                            moderSatusProp.CanChangeValue = false;
                        }
                    }
                }
                base.SetPropertyValue(property, value, raiseModifiedEvent, false);
            }
            else
                base.SetPropertyValue(property, value, raiseModifiedEvent,false);
        }

        #endregion methods

        #region Properties

        /// <summary>
        /// Lists always hold exactly one children set, so the getter returns element 0 and the
        /// setter wraps a single set in a new collection.
        /// </summary>
        public override InfoItemPropertySet ChildrenPropertySet
        {
            get
            {
                return _childrenPropertySets[0];
            }
            set
            {
                SetChildrenPropertySets(new InfoItemPropertySetCollection(value));
            }
        }

        /// <summary>
        /// The incoming collection is copied into a new one before validation, which rejects it
        /// unless it holds exactly one set.
        /// </summary>
        public override InfoItemPropertySetCollection ChildrenPropertySets
        {
            get
            {
                return _childrenPropertySets;
            }
            set
            {
                SetChildrenPropertySets(new InfoItemPropertySetCollection(value));
            }
        }
            
        /// <summary>
        /// Rejects a null collection, one with zero or several sets, and a set from another info
        /// store; assigning the set already in use returns at once without remapping or events.
        /// </summary>
        protected override void ConcreteSetChildrenPropertySets(InfoItemPropertySetCollection newChildrenPropertySets, bool retainValues)
        {
            if (newChildrenPropertySets == null)
                throw new ArgumentNullException("newChildrenPropertySets");
            if (newChildrenPropertySets.Count == 0 || newChildrenPropertySets.Count > 1)
                throw new ArgumentNullException("newChildrenPropertySets");
            if (newChildrenPropertySets[0].InfoStore != InfoStore)
                throw new ArgumentException("newChildrenPropertySets");
            if (_childrenPropertySets != null && _childrenPropertySets[0] == newChildrenPropertySets[0])
                return;

            // lets change the child property sest (Not the property set of the sp list its self)
            if (!Initializing && _childrenPropertySets != null)
            {
                // A registered mapping from the old set to the new one is preferred; otherwise the
                // store builds a default mapping.
                PropertyMapping mapping = _infoStore.GetPropertyMapper(_childrenPropertySets[0], newChildrenPropertySets[0]);
                if (mapping == null)
                    mapping = _infoStore.CreateDefaultPropertyMapping(_childrenPropertySets[0], newChildrenPropertySets[0]);
                // Breadth-first walk from the list: composite children are queued so their own
                // children are visited, and each non-composite item not already on the new set has
                // all its versions remapped.
                Queue<CompositeInfoItem> queue = new Queue<CompositeInfoItem>();
                queue.Enqueue(this);
                while (queue.Count > 0)
                {
                    foreach (InfoItem infoItem in queue.Dequeue())
                        {
                            if (infoItem is CompositeInfoItem)
                                queue.Enqueue((CompositeInfoItem)infoItem);
                            else if (infoItem.PropertySet != newChildrenPropertySets[0])
                                infoItem.UpdatePropertiesAllVersions(newChildrenPropertySets[0], mapping, retainValues);
                        }
                }
            }

            // The previous collection is kept so its sets can be reported as removed after the
            // swap.
            InfoItemPropertySetCollection _OldChildrenPropertySets = _childrenPropertySets;           
           
            _childrenPropertySets = newChildrenPropertySets;
            // Folder descendants take the new set only after all items have been remapped above.
            foreach (SPS2003Folder f in AllDescendants.OfType<SPS2003Folder>())
                f.SetNewPropertySet(newChildrenPropertySets[0]);

            // notify our info store of added property sets (need to do that after all items have been updated, hence
            // the separation into two loops)
            foreach (InfoItemPropertySet propSet in newChildrenPropertySets)
                _infoStore.RaisePropertySetAssignedOrRemovedFromList(propSet,
                                                                    new InfoItemPropertySetAssignedOrRemovedEventArgs(
                                                                        propSet));

            // notify of removed property sets
            if (_OldChildrenPropertySets != null)
                foreach (InfoItemPropertySet propSet in _OldChildrenPropertySets)
                    _infoStore.RaisePropertySetAssignedOrRemovedFromList(propSet,
                                                                        new InfoItemPropertySetAssignedOrRemovedEventArgs
                                                                            (propSet));
        }

        /// <summary>
        /// A list is its own parent list, so a lookup called on the list itself stops here.
        /// </summary>
        public override SPS2003BaseList GetParentList()
        {
            return this;
        }

        /// <summary>
        /// Plain field access; no modified event is raised and null is accepted.
        /// </summary>
        public SPHandlerViewCollection Views              
        {
            get
            {
                return _views;
            }
            set
            {
                _views = value;
            }
        }

        /// <summary>
        /// Defaults to UpdatePropertiesInLerots; changes raise no event.
        /// </summary>
        public ListHandleViews HandleViewsOption
        {
            get { return _handleViewsOption; }
            set { _handleViewsOption = value; }
        }
       
        /// <summary>
        /// No duplicate check; the same template can be added twice.
        /// </summary>
        public void AddTemplate(InfoPathTemplate template)
        {
            _templates.Add(template);
            RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "Templates"));
        }

        /// <summary>
        /// Raises a single "Templates" event for the whole batch; List.AddRange throws
        /// ArgumentNullException on a null sequence.
        /// </summary>
        public void AddTemplates(IEnumerable<InfoPathTemplate> templates)
        {
            _templates.AddRange(templates);
            RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "Templates"));
        }

        /// <summary>
        /// read-only collection of InfoPath Templates.
        /// add to collection using "AddTemplate" or "AddTemplates"
        /// </summary>
        public IEnumerable<InfoPathTemplate> Templates
        {
            // AsReadOnly wraps the live list, so templates added later appear through an existing
            // reference.
            get { return _templates.AsReadOnly(); }            
        }

        /// <summary>
        /// Raises "HandleTemplatesOption" only when the value actually changes.
        /// </summary>
        public InfoPathTemplateHandling TemplatesHandlingOption
        {
            get { return _docTemplateHandling; }
            set
            {
                if (value == _docTemplateHandling)
                    return;
                _docTemplateHandling = value;
                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "HandleTemplatesOption"));
            }
        }

        /// <summary>
        /// True when any list content type names siteCT as its parent, that is, when a list type
        /// derived from this site type is already present.
        /// </summary>
        private bool IsSiteContentTypeAlreadyAdded(SPS2007ContentType siteCT)
        {
           return _contentTypes.Any(ct => siteCT.Id == ct.ParentContentTypeId);
        }

        /// <summary>
        /// Walks up through consecutive SPS2003Wss ancestors and returns the first whose content
        /// types include the parent id of ct; returns null at the first ancestor that is not an
        /// SPS2003Wss.
        /// </summary>
        private SPS2003Site GetContentTypeOwnerSite(SPS2007ContentType ct)
        {
            InfoItem iter = Parent;
            while (iter is SPS2003Wss)
            {
                if (((SPS2003Wss) iter).ContentTypes.Any(siteCt => siteCt.Id == ct.ParentContentTypeId))
                    return (SPS2003Wss) iter;
                iter = iter.Parent;
            }
            return null;
        }

        /// <summary>
        /// For each template content type with a parent id, finds the owning site, takes that
        /// site's content type of the same name (matched by name, not id), and adds it when the
        /// base type allows it.
        /// </summary>
        internal void AddContentTypesFromListTemplate(SPS2003ListTemplate sps2003ListTemplate)
        {
            if (sps2003ListTemplate == null || sps2003ListTemplate.ContentTypes == null ||
                sps2003ListTemplate.ContentTypes.Count == 0)
                return;

            foreach (var ct in sps2003ListTemplate.ContentTypes)
            {
                SPS2003Site ctSite = null;
                if (ct.ParentContentTypeId != null)
                {
                    ctSite = GetContentTypeOwnerSite(ct);
                }
                SPS2007ContentType siteCt = null;
                // ctSite is null when the template type has no parent id or no owner site was
                // found, leaving siteCt null and the entry skipped.
                if(ctSite is SPS2003Wss)
                    siteCt = ((SPS2003Wss) ctSite).ContentTypes.FirstOrDefault(c => c.Name == ct.Name);
                
                if (siteCt != null && CanAddContentType(siteCt))
                {
                    AddNewContentTypeFromSite(siteCt);
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive name match; returns null when nothing matches.
        /// </summary>
        public SPS2007ContentType GetContentTypeByName(string name)
        {
            return ContentTypes.FirstOrDefault(ct => ct.Name == name);
        }
        /// <summary>
        /// Adds a site content type to the list. The order matters: a shared children set is copied
        /// first, SupportContentType is enabled, the clone adds its fields to the now-private set,
        /// the name becomes a ContentType value, and the clone is registered.
        /// </summary>
        private void AddNewContentTypeFromSite(SPS2007ContentType ct)
        {
            if (IsSiteContentTypeAlreadyAdded(ct))
                throw new DEUnexpectedException("content type already added to the list");

            // When more than one composite uses this children set, it is duplicated together with
            // its mappers, so the fields added below do not change the other lists.
            if (_infoStore.GetCompositesUsingChildrenPropertySet(ChildrenPropertySet).Count() > 1)
            {
                string map = _infoStore.NewPropertySetName(ServerTemplate);
                InfoItemPropertySet duplicatedSet = ChildrenPropertySet.DuplicatePropertySet();
                duplicatedSet.InfoStore = _infoStore;
                foreach (PropertyMapping mapper in _infoStore.GetPropertySetMappers(ChildrenPropertySet))
                    _infoStore.AddPropertiesMapper(mapper.CloneToNewTargetSet(duplicatedSet));
                // Assigning goes through SetChildrenPropertySets, which remaps the existing
                // descendants onto the copy.
                ChildrenPropertySet = duplicatedSet;
            }
            if (!SupportContentType)
                SupportContentType = true;

            // Cloning adds missing fields to ChildrenPropertySet, so it must run after the
            // duplication above.
            SPS2007ContentType cloneCt = CloneListContentTypeFromSiteContentType(ct);

            // Throws NullReferenceException when the children set has no "ContentType" property.
            InfoItemProperty ctProp = ChildrenPropertySet[ContentTypePropertyName];
            if (ctProp == null)
                throw new NullReferenceException("cannot find ContentType property");
            
            // Each content type name is added to the property's list values only once.
            if (!ctProp.ListValues.Contains(cloneCt.Name))
                ctProp.AddListValue(cloneCt.Name);

            AddContentType(cloneCt);
            
        }

        /// <summary>
        /// for each field in siteCT's field collection, adds the field to the list's children properties
        /// and add the field to the list's ContentType clone
        /// </summary>
        /// <param name="siteCT"></param>
        /// <returns></returns>
        private SPS2007ContentType CloneListContentTypeFromSiteContentType(SPS2007ContentType siteCT)
        {
            // The clone starts with no fields and gets them back from the list's own properties,
            // so the list content type points at list-level property objects.
            SPS2007ContentType newListCt = siteCT.Clone();
            newListCt.ClearFields();
            // Keyed by SPID; ToDictionary throws ArgumentException if two children properties
            // share one SPID.
            var existingProps = ChildrenPropertySet.OfType<SPS2003InfoItemProperty>().ToDictionary(p => p.SPID);
            foreach (SPS2003InfoItemProperty prop in siteCT.Fields)
            {
                // Computed fields are left out of the clone.
                if (prop.PropertyType == PropertyType.Computed)
                    continue;
                SPS2003InfoItemProperty newProp;
                // A list property with the same SPID is reused rather than copied again.
                if (!existingProps.TryGetValue(prop.SPID, out newProp))
                {
                    string baseName = prop.Name;
                    string name = baseName;
                    int append = 0;
                    // Name clash handling: if "Title" is taken, the loop tries "Title0", then
                    // "Title1", and so on until a free name is found.
                    while (ChildrenPropertySet[name] != null)
                    {
                        name = baseName + append;
                        ++append;
                    }
                    newProp = prop.Clone(name) as SPS2003InfoItemProperty;
                    ChildrenPropertySet.Add(newProp);
                }
                newListCt.AddField(newProp);
            }

            return newListCt;
        }

        /// <summary>
        /// Contains uses the content type's equality, by reference unless the type overrides it; a
        /// duplicate returns with no event and no second subscription.
        /// </summary>
        public void AddContentType(SPS2007ContentType ct)
        {
            if (_contentTypes.Contains(ct))
                return;
            _contentTypes.Add(ct);
            ct.Modified += OnContentTypeModified;
            RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, String.Empty));
        }

        /// <summary>
        /// Appends without removing duplicates, and raises one event.
        /// </summary>
        public void AddContentTypeOrder(IEnumerable<string> contentTypeOrder)
        {
            _contentTypeOrder.AddRange(contentTypeOrder);
            RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, String.Empty));
        }

        /// <summary>
        /// Unlike AddContentTypeOrder, this raises one modified event for each content type
        /// actually added.
        /// </summary>
        public void AddContentTypeRange(IEnumerable<SPS2007ContentType> contentTypes)
        {
            foreach (var contentType in contentTypes)
            {
                if (_contentTypes.Contains(contentType))
                    continue;
                _contentTypes.Add(contentType);
                contentType.Modified += OnContentTypeModified;
                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, String.Empty));
            }
        }

        /// <summary>
        /// Any change inside a subscribed content type is reported as a change of the list.
        /// </summary>
        private void OnContentTypeModified(object sender, SPS2007ContentTypeEventArgs e)
        {
            RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, String.Empty));
        }

        /// <summary>
        /// The setter replaces the list without subscribing to Modified on its entries.
        /// </summary>
        public List<SPS2007ContentType> ContentTypes
        {
            get
            {
                return _contentTypes;
            }
            set
            {
                _contentTypes = value;
            }
        }        
        
        public List<string> ContentTypesId
        {
            get
            {
                return _contentTypesId;
            }
            set
            {
                _contentTypesId = value;
            }
        }

        public List<string> ContentTypeOrder
        {
            get
            {
                return _contentTypeOrder;
            }
            set
            {
                _contentTypeOrder = value;
            }
        }

        /// <summary>
        /// Null is refused. Document libraries accept file content types or folders that are not
        /// discussion folders; other lists accept anything except file content types.
        /// </summary>
        private bool CanAddContentType(SPS2007ContentType ct)
        {
            if (ct == null)
                return false;
            if (BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
                return (ct.IsFileContentType() || ct.IsNonDiscussionFolder());
            else
                return !ct.IsFileContentType();
          
        }

        public SPRssSettings RssSettings
        {
            set { _rssSettings = value; }
            get { return _rssSettings; }
        }

        /// <summary>
        /// Null means no value is set.
        /// </summary>
        public bool? ParserDisabled { get; set; }

        #region SPListPropertyReadOnlyInfo

        public override bool IsBroken
        {
            get
            {
                // A list whose Guid equals Constants.BadItemId counts as broken.
                return Guid == Constants.BadItemId;
            }
        }

        #endregion // SPListPropertyReadOnlyInfo

        #region Talnelio Properties

        /// <summary>
        /// Reads Title, so it throws the same DEUnexpectedException when ListTitleProperty is
        /// missing.
        /// </summary>
        public override string DisplayName
        {
            get { return Title; }
        }

        public string Title
        {
            get
            {
                if (PropertySet[SPS2003InfoStore.ListTitleProperty.Name] == null)
                    throw new DEUnexpectedException("ListTitleProperty");
                return (string) Properties[SPS2003InfoStore.ListTitleProperty.Name];
            }
            set
            {
                if (PropertySet[SPS2003InfoStore.ListTitleProperty.Name] == null)
                    throw new DEUnexpectedException("ListTitleProperty");
                object _OldTitle = Properties[SPS2003InfoStore.ListTitleProperty.Name];
                // Writes only when the title is unset or different, which avoids a redundant
                // modified event.
                if (_OldTitle == null || (string) (_OldTitle) != value)
                    SetPropertyValue(SPS2003InfoStore.ListTitleProperty.Name, value);
            }
        }

        /// <summary>
        /// The setter raises "Guid" only on a real change; the constructor and UpdateListData write
        /// _guid directly.
        /// </summary>
        public Guid Guid
        {
            get
            {
                return _guid;
            }
            set
            {
                if (_guid == value)
                    return;
                _guid = value;
                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "Guid"));
            }
        }

        /// <summary>
        /// Returns null until the list has a non-empty guid, that is, until it exists in SPS.
        /// </summary>
        public override string UrlForOpenCommand
        {
            get
            {
                if (!_guid.Equals(System.Guid.Empty))
                    return base.UrlForOpenCommand;
                else
                    return null;
            }
        }

        public bool IsAutomaticallyCreated { get; set; }

        /// <summary>
        /// Without the property the getter reports false and the setter does nothing; the getter
        /// unboxes the stored value directly.
        /// </summary>
        public bool ContentApproval
        {
            get
            {
                if (PropertySet.ContainsKey(SPS2003InfoStore.ContentApprovalProperty.Name) == false)
                    return false;
                return (bool) Properties[SPS2003InfoStore.ContentApprovalProperty.Name];
            }
            set
            {
                if (PropertySet.ContainsKey(SPS2003InfoStore.ContentApprovalProperty.Name) == false)
                    return;
                object _OldContentApproval = Properties[SPS2003InfoStore.ContentApprovalProperty.Name];
                if (_OldContentApproval == null || (bool)_OldContentApproval != value)
                    SetPropertyValue(SPS2003InfoStore.ContentApprovalProperty.Name, value);
            }
        }

        /// <summary>
        /// Issue lists always report versioning on, whatever the property says; the setter still
        /// writes the property.
        /// </summary>
        public bool SupportVersions
        {
            get
            {
                if (BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.Issue)
                    return true;
                if (PropertySet.ContainsKey(SPS2003InfoStore.SupportsVersionsProperty.Name) == false)
                    return false;
                return (bool) Properties[SPS2003InfoStore.SupportsVersionsProperty.Name];
            }
            set
            {
                if (PropertySet.ContainsKey(SPS2003InfoStore.SupportsVersionsProperty.Name) == false)
                    return;
                object _OldSupportVersions = Properties[SPS2003InfoStore.SupportsVersionsProperty.Name];
                if (_OldSupportVersions == null || (bool)_OldSupportVersions != value)
                    SetPropertyValue(SPS2003InfoStore.SupportsVersionsProperty.Name, value);
            }
        }
        
        /// <summary>
        /// Same pattern as the other flags: false and a silent no-op when the property is missing,
        /// and a write only on change.
        /// </summary>
        public bool EnableQuickLaunch
        {
            get
            {
                if (PropertySet.ContainsKey(SPS2003InfoStore.EnableQuickLaunchProperty.Name) == false)
                    return false;
                return (bool) Properties[SPS2003InfoStore.EnableQuickLaunchProperty.Name];
            }
            set
            {
                if (PropertySet.ContainsKey(SPS2003InfoStore.EnableQuickLaunchProperty.Name) == false)
                    return;
                object _OldEnableQuickLaunch = Properties[SPS2003InfoStore.EnableQuickLaunchProperty.Name];
                if (_OldEnableQuickLaunch == null || (bool)_OldEnableQuickLaunch != value)
                    SetPropertyValue(SPS2003InfoStore.EnableQuickLaunchProperty.Name, value);
            }
        }

        public bool SupportAttachments
        {
            get
            {
                if (PropertySet.ContainsKey(SPS2003InfoStore.SupportAttachmentsProperty.Name) == false)
                    return false;
                return (bool) Properties[SPS2003InfoStore.SupportAttachmentsProperty.Name];
            }
            set
            {
                if (PropertySet.ContainsKey(SPS2003InfoStore.SupportAttachmentsProperty.Name) == false)
                    return;
                object _OldSupportAttachments = Properties[SPS2003InfoStore.SupportAttachmentsProperty.Name];
                if (_OldSupportAttachments == null || (bool)_OldSupportAttachments != value)
                    SetPropertyValue(SPS2003InfoStore.SupportAttachmentsProperty.Name, value);
            }
        }

        public bool SupportContentType
        {
            get
            {
                if (PropertySet.ContainsKey(SPS2003InfoStore.SupportContentTypeProperty.Name) == false)
                    return false;
                return (bool) Properties[SPS2003InfoStore.SupportContentTypeProperty.Name];
            }
            set
            {
                if (PropertySet.ContainsKey(SPS2003InfoStore.SupportContentTypeProperty.Name) == false)
                    return;
                object _OldSupportContentType = Properties[SPS2003InfoStore.SupportContentTypeProperty.Name];
                if (_OldSupportContentType == null || (bool)_OldSupportContentType != value)
                    SetPropertyValue(SPS2003InfoStore.SupportContentTypeProperty.Name, value);
            }
        }

        /// <summary>
        /// Unlike the other flag getters, a stored value that is not a bool, null included, reads
        /// as false here.
        /// </summary>
        public bool RequireCheckOut
        {
            get
            {
                if (PropertySet.ContainsKey(SPS2003InfoStore.RequireCheckOutProperty.Name) == false)
                    return false;
                object checkOutState = Properties[SPS2003InfoStore.RequireCheckOutProperty.Name];
                if (!(checkOutState is bool))
                    return false;
                return (bool) checkOutState;
            }
            set
            {
                if (PropertySet.ContainsKey(SPS2003InfoStore.RequireCheckOutProperty.Name) == false)
                    return;
                object _OldCheckoutState = Properties[SPS2003InfoStore.RequireCheckOutProperty.Name];
                if (_OldCheckoutState == null || (bool)_OldCheckoutState != value)
                    SetPropertyValue(SPS2003InfoStore.RequireCheckOutProperty.Name, value);
            }
        }

        /// <summary>
        /// Order of checks: an SPS2003 store allows folders only in document libraries, discussion
        /// boards never allow them, and catalogs, user information, surveys and meeting-site lists
        /// other than document libraries are refused. Otherwise the matching supported template
        /// decides, and true is returned when none matches.
        /// </summary>
        public virtual bool CanSupportFolders
        {
            get
            {
                if (_infoStore.InfoStoreType == DE2.BusinessLogic.InfoStoreType.SPS2003)
                    return (_baseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary);
                if (_baseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DiscussionBoard)
                    return false;
                try
                {
                    if (ServerTemplate == (int)SPListTemplateType.WebTemplateCatalog ||
                        ServerTemplate == (int)SPListTemplateType.WebPartCatalog ||
                        ServerTemplate == (int)SPListTemplateType.ListTemplateCatalog ||
                        ServerTemplate == (int)SPListTemplateType.UserInformation ||
                        ServerTemplate == (int)SPListTemplateType.Survey ||
                        (GetParentSite().IsMeetingSite && ServerTemplate != (int)SPListTemplateType.DocumentLibrary)
                        )
                        return false;
                    // Casting the parent to SPS2003Site, or a null GetParentSite above, throws
                    // inside the try; the exception is logged and the result is false.
                    foreach (SPS2003ListTemplate item in ((SPS2003Site)Parent).SupportedListTemplates)
                    {
                        if (item.ServerTemplate == ServerTemplate)
                            return item.CanSupportFolders;
                    }
                    return true;
                }
                catch (Exception e)
                {
                   Log.WriteLine(LogLevel.ERR, this, "Failed getting parent site's supported list. Can't evaluate 'CanSupportFolders'", e);
                }                
                return false;
            }
        }

        /// <summary>
        /// Without the property, document libraries report folders supported and other lists do
        /// not.
        /// </summary>
        public bool SupportFolders
        {
            get
            {
                if (PropertySet.ContainsKey(SPS2003InfoStore.SupportFoldersProperty.Name) == false)
                {
                    if (BaseType == (int) Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
                        return true;
                    return false;
                }
                return (bool) Properties[SPS2003InfoStore.SupportFoldersProperty.Name];
            }
            set
            {
                if (PropertySet.ContainsKey(SPS2003InfoStore.SupportFoldersProperty.Name) == false)
                    return;
                object _OldSupportFolders = Properties[SPS2003InfoStore.SupportFoldersProperty.Name];
                if (_OldSupportFolders == null || (bool)_OldSupportFolders != value)
                    SetPropertyValue(SPS2003InfoStore.SupportFoldersProperty.Name, value);
            }
        }

        /// <summary>
        /// Without the property, minor versions mirror SupportVersions.
        /// </summary>
        public bool EnableMinorVersion
        {
            get
            {
                if (PropertySet.ContainsKey(SPS2003InfoStore.EnableMinorVersionProperty.Name) == false)
                    return SupportVersions;
                return (bool) Properties[SPS2003InfoStore.EnableMinorVersionProperty.Name];
            }
            set
            {
                if (PropertySet.ContainsKey(SPS2003InfoStore.EnableMinorVersionProperty.Name) == false)
                    return;
                object _OldMinorVersion = Properties[SPS2003InfoStore.EnableMinorVersionProperty.Name];
                if (_OldMinorVersion == null || (bool)_OldMinorVersion != value)
                    SetPropertyValue(SPS2003InfoStore.EnableMinorVersionProperty.Name, value);
                // Runs even when the stored value was unchanged, so assigning true always
                // reasserts SupportVersions.
                if (value)
                {
                        SupportVersions = true;
                }
            }
        }

        public DraftVisibilityType DraftVersionVisibility
        {
            get
            {
                // Without the property, drafts default to Reader. The stored value is parsed
                // case-insensitively by name or number.
                if (PropertySet.ContainsKey(SPS2003InfoStore.DraftVersionVisibilityProperty.Name) == false)
                    return DraftVisibilityType.Reader;
                object propertyValue = Properties[SPS2003InfoStore.DraftVersionVisibilityProperty.Name];
                return (DraftVisibilityType)Enum.Parse(typeof(DraftVisibilityType), propertyValue.ToString(), true);
            }
            set
            {
                if (PropertySet.ContainsKey(SPS2003InfoStore.DraftVersionVisibilityProperty.Name) == false)
                    return;
                object _OldDraftVersionVisibility = Properties[SPS2003InfoStore.DraftVersionVisibilityProperty.Name];
                // The old value is parsed the same way as in the getter, so "reader" stored as
                // text matches Reader and causes no write.
                if (_OldDraftVersionVisibility == null || (DraftVisibilityType)Enum.Parse(typeof(DraftVisibilityType), _OldDraftVersionVisibility.ToString(), true) != value)
                    SetPropertyValue(SPS2003InfoStore.DraftVersionVisibilityProperty.Name, value);
            }
        }

        /// <summary>
        /// Missing property reads as an empty string.
        /// </summary>
        public override string Description
        {
            get
            {
                if (PropertySet.ContainsKey(SPS2003InfoStore.DescriptionProperty.Name) == false)
                    return "";
                return (string) Properties[SPS2003InfoStore.DescriptionProperty.Name];
            }
            set
            {
                // Null is stored as an empty string.
                if (value == null)
                    value = "";
                if (PropertySet.ContainsKey(SPS2003InfoStore.DescriptionProperty.Name) == false)
                    return;
                object _OldDescription = Properties[SPS2003InfoStore.DescriptionProperty.Name];
                if (_OldDescription == null || (string)_OldDescription != value)
                    SetPropertyValue(SPS2003InfoStore.DescriptionProperty.Name, value);
            }
        }


        public int ServerTemplate
        {
            get
            {
                return _serverTemplate;
            }
            set
            {
                _serverTemplate = value;
            }
        }

        public Guid RootFolderId
        {
            get
            {
                return _rootFolderId;
            }
            set
            {
                _rootFolderId = value;
            }
        }

        public Guid FeatureId
        {
            get
            {
                return _featureId;
            }
            set
            {
                _featureId = value;
            }
        }

        public FeatureScopeEnum FeatureScope
        {
            get
            {
                return _featureScope;
            }
            set
            {
                _featureScope = value;
            }
        }

        /// <summary>
        /// True for seven catalog-like templates, including master page, solution and theme
        /// catalogs, which CanSupportFolders does not check.
        /// </summary>
        public bool IsCatalog
        {
            get
            {
                return ( ServerTemplate == (int)SPListTemplateType.ListTemplateCatalog || ServerTemplate == (int)SPListTemplateType.WebPartCatalog ||
                         ServerTemplate == (int)SPListTemplateType.WebTemplateCatalog || ServerTemplate == (int)SPListTemplateType.MasterPageCatalog ||
                         ServerTemplate == (int)SPListTemplateType.UserInformation || ServerTemplate == (int)SPListTemplateType.SolutionCatalog || 
                         ServerTemplate == (int)SPListTemplateType.ThemeCatalog);
            }
        }

        /// <summary>
        /// The setter changes only the field; ListBaseTypeProperty is written only by
        /// SetBaseTypePropertyValue during construction.
        /// </summary>
        public int BaseType
        {
            get { return _baseType; }
            set { _baseType = value; }
        }
        
        public bool CanListBeDeleted
        {
            get { return _canBeDeleted; }
            private set
            {
                if (value == _canBeDeleted)
                    return;
                _canBeDeleted = value;
                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "canBeDeleted"));
            }
        }

        public bool IsUnique
        {
            get { return _isUnique; }
            set 
            {
                if (value == _isUnique)
                    return;
                _isUnique = value;
                RaiseInfoItemModified (this, new InfoItemModifiedEventArgs(this,"isUnique"));
            }               
        }

        public string RelatedPropertyMapping { set; get; }

        /// <summary>
        /// A list is in SPS once it has a non-empty guid.
        /// </summary>
        public override bool IsInSps
        {
            get { return !Guid.Equals(Guid.Empty); }
        }

        public bool RootSiteOnly
        {
            get { return _rootSiteOnly; }
            set
            {
                if (value == _rootSiteOnly)
                    return;
                _rootSiteOnly = value;
                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "rootSiteOnly"));
            }
        }

        public bool IsHidden
        {
            get { return _isHidden; }
            set
            {
                if (value == _isHidden)
                    return;
                _isHidden = value;
                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "isHidden"));
            }
        }

        public bool MultipleDataList
        {
            get { return _multipleDataList; }
            set
            {
                if (value == _multipleDataList)
                    return;
                _multipleDataList = value;
                RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "multipleDataList"));
            }
        }

        public string ManagerXml
        {
            get
            {
                return _managerXml;
            }
            set
            {
                // Throws DEUnexpectedException unless the info store is in one of these five
                // modes.
                if (!(_infoStore.IsDeploying || _infoStore.IsReading || _infoStore.IsCommitting || _infoStore.IsLoading || _infoStore.IsSaving))
                    throw new DEUnexpectedException("Cannot set ManagerXml now");
                _managerXml = value;
            }
        }

        /// <summary>
        /// UpdateListData uses this as the key of the parent site's property-bag list entry that is
        /// re-keyed to the live list's guid.
        /// </summary>
        public Guid OldGuid { get; set; }

        #endregion // Talnelio Properties

        #endregion
    }
}

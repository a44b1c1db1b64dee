/*
 * Holds the per-item settings that decide whether and how one source composite item is recreated
 * on a target store: target object type, title, URL, owner, site template, language, list template
 * and child-deployment flags. Instances live in a shared DeployItemsOptions collection indexed by
 * item. Most setters reach into that collection to recompute the options of child items, so
 * changing one item's type, list template, flat mode or URL cascades down the hierarchy.
 * ValidateTypeAndList brings type, template and URL into line. UpdateSubitems derives each child's
 * type and URL from its parent. Each effective change ends with one Modified event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// A null target type leaves the item without a target object of its own. Children of flat or
    /// typeless parents get that value. While the type is null, most getters return null or false.
    /// The Owner and Language setters throw when asked to change a value, and SetTemplate always
    /// throws.
    /// </summary>
    public class CompositeDeploymentOptions : ICloneable
    {
        #region Fields

        /// <summary>
        /// When false, assigning ChildrenPropertySet changes the value silently. The other raising
        /// setters ignore this flag.
        /// </summary>
        public bool RequireRaiseModified;
        /// <summary>
        /// New options start as IDoNotDeployOption. The setters treat it as a non-null type, so the
        /// title, owner and similar getters still return their stored values.
        /// </summary>
        private Type _targetType = typeof(IDoNotDeployOption);
        private bool _deployChildren = true;
        private bool _deployDocuments = true;
        /// <summary>
        /// Cleared whenever DeployChildren or DeployDocuments is turned off. ValidateTypeAndList
        /// also sets it from the chosen list template's folder support.
        /// </summary>
        private bool _flatDeploy;
        private bool _useUniquePermissions;
        private bool _isRelativeUrl;
        private string _title;
        private string _defaultTitle;
        private string _description;
        private ADUser _owner;
        private  SPS2003SiteTemplate _template;
        private  SPS2003Language _language;
        private string _url;
        /// <summary>
        /// Holds an SPS2003ListTemplate, an SPS2003SiteTemplateList or null; the ListTemplate
        /// setter rejects anything else.
        /// </summary>
        private object _listTemplate;
        private bool _defaultDeployHierarchy = true;
        private bool _defaultDeployChildren = true;
        private bool _enableQuickLaunch;
        private InfoItemPropertySet _childrenPropertySet;
        /// <summary>
        /// Shared collection of all items' options. Indexing it with an item is how this class
        /// finds parent and child settings, and its Target is the deployment destination used for
        /// URLs, languages and templates.
        /// </summary>
        readonly DeployItemsOptions _options;
        readonly CompositeInfoItem _item;
        /// <summary>
        /// Exposed through PropertyMappingFiles without copying, so callers add and remove entries
        /// in this same list.
        /// </summary>
        private readonly List<string> _propertyMappingFiles = new List<String>();
        public readonly List<PropertyMapping> AffectingPropertyMapping = new List<PropertyMapping>();
        #endregion
        #region ctor
        /// <summary>
        /// Only stores the collection and the item. Nothing is validated until a setter,
        /// SetTemplate or UpdateSiteTemplateAndLanguage runs.
        /// </summary>
        public CompositeDeploymentOptions(DeployItemsOptions options, CompositeInfoItem item)
        {
            _options = options;
            _item = item;
        }
        #endregion
        public event EventHandler<CompositeDeploymentOptionsEventArgs> Modified;

        /// <summary>
        /// Handlers receive event args wrapping this instance; with no subscribers the call does
        /// nothing.
        /// </summary>
        private void RaiseModified()
        {
            if(Modified != null)
            {
                Modified(this, new CompositeDeploymentOptionsEventArgs(this));
            }
        }

        public Dictionary<String, InfoItemPropertySet> AutoCreatedListTemplateToCreatedPropertySet { get; set; }

        public bool DeployChildren
        {
            get { return _deployChildren; }
            set
            {
                if(_deployChildren != value)
                {
                    _deployChildren = value;
                    // Turning children off also clears flat deployment through the field, so
                    // FlatDeploy's own setter logic does not run. UpdateSubitems then recomputes
                    // the children and a single Modified is raised.
                    if(!value)
                    {
                        _flatDeploy = false;
                    }
                    UpdateSubitems();
                    RaiseModified();
                }
            }
        }

        public bool DeployDocuments
        {
            get { return _deployDocuments; }
            set
            {
                if(_deployDocuments != value)
                {
                    _deployDocuments = value;
                    // Like DeployChildren, disabling documents forces flat deployment off, but
                    // child options are not recomputed here.
                    if(!value)
                    {
                        _flatDeploy = false;
                    }
                    RaiseModified();
                }
            }
        }

        public Type TargetType
        {
            get { return _targetType; }
            set
            {
                if(_targetType != value)
                {
                    // Accepted values are null, the list, library, folder and file types,
                    // IDoNotDeployOption, and any strict subclass of SPS2003Site. SPS2003Site
                    // itself fails IsSubclassOf. Anything else throws before the field changes.
                    if(
                        value != null &&
                        !value.IsSubclassOf(typeof(SPS2003Site)) &&
                        value != typeof(SPS2003DocumentLibrary) &&
                        value != typeof(SPS2003ImageLibrary) &&
                        value != typeof(SPS2003Folder) &&
                        value != typeof(SPS2003File) &&
                        value != typeof(SPS2003List) &&
                        value != typeof(IDoNotDeployOption))
                    {
                        throw new ArgumentException("value");
                    }
                    _targetType = value;
                    // ValidateTypeAndList runs before UpdateSubitems because it can replace the
                    // type just stored. For example, it turns SPS2003List into
                    // SPS2003DocumentLibrary when the list template is a document library, and the
                    // children must be derived from the final type.
                    ValidateTypeAndList();
                    UpdateSubitems();
                    RaiseModified();
                }
            }
        }

        public string Title
        {
            // Title, Description, Owner, Template, Language and DefaultTitle read null while there
            // is no target type. The stored value is kept and reappears once a type is set.
            get { return _targetType == null ? null : _title; }
            set
            {
                if(_title != value)
                {
                    // For folders, the name is first passed through the store's find-and-replace
                    // list and then through GetLegalNameForItem. Reading Title back can therefore
                    // give a different string than was assigned. The change check above compares
                    // the raw value with the already converted title. Other types store the value
                    // as given.
                    if(_targetType != null && _targetType == typeof(SPS2003Folder))
                    {
                        SPS2003InfoStore store = (SPS2003InfoStore)_options.Target.InfoStore;
                        value = store.FindAndReplaceName(false, store.FindAndReplaceList, true, false, value);
                        _title = _options.Target.InfoStore.GetLegalNameForItem(_targetType, null, value, false, null);
                    }
                    else
                        _title = value;
                    RaiseModified();
                }
            }
        }

        public string Description
        {
            get { return _targetType == null ? null : _description; }
            set
            {
                if(_description != value)
                {
                    _description = value;
                    RaiseModified();
                }
            }
        }

        public ADUser Owner
        {
            get { return _targetType == null ? null : _owner; }
            set
            {
                // Compares by reference, so assigning an equal but distinct ADUser counts as a
                // change. With no target type, a change throws instead of being stored.
                if(!ReferenceEquals(_owner, value))
                {
                    if(_targetType != null)
                    {
                        _owner = value;
                    }
                    else
                    {
                        throw new InvalidOperationException();
                    }
                    RaiseModified();
                }
            }
        }

        public SPS2003SiteTemplate Template
        {
            get { return _targetType == null ? null : _template; }
            // Routed through SetTemplate without recursion. That call also syncs Language with the
            // template and can switch off document deployment.
            set { SetTemplate(value); }
        }

        public SPS2003Language Language
        {
            get { return _targetType == null ? null : _language; }
            set
            {
                // After storing, ValidateTypeAndList reruns, so values that depend on the language
                // are filled in against it. Examples are a missing site template or the area
                // template looked up by language id.
                if(!ReferenceEquals(_language, value))
                {
                    if(_targetType != null)
                    {
                        _language = value;
                    }
                    else
                    {
                        throw new InvalidOperationException();
                    }
                    ValidateTypeAndList();
                    RaiseModified();
                }
            }
        }

        public string NewUrl
        {
            get{return _url;}
            set
            {
                // The old value is captured first so UpdateSubItemsUrl can replace it inside each
                // child's URL. Each child's NewUrl setter then does the same for its own children,
                // so the change propagates through every descendant that has a URL.
                if(_url != value)
                {
                    string oldUrl = _url; 
                    _url = value;
                    UpdateSubItemsUrl(oldUrl);
                    RaiseModified();
                }
            }
        }


        public bool UseUniquePermissions
        {
            // Reads false whenever there is no target type, even if true was stored. Unlike
            // SetUseUniquePermissions, this setter accepts any target type.
            get { return _targetType != null && _useUniquePermissions; }
            set
            {
                if(_useUniquePermissions != value)
                {
                    _useUniquePermissions = value;
                    RaiseModified();
                }
            }
        }

        public bool IsRelativeUrl
        {
            get { return _isRelativeUrl; }
            set
            {
                if(_isRelativeUrl != value)
                {
                    _isRelativeUrl = value;
                    RaiseModified();
                }
            }
        }

        public CompositeInfoItem Item
        {
            get { return _item; }
        }

        public InfoItemPropertySet ChildrenPropertySet
        {
            get { return _childrenPropertySet; }
            set
            {
                // Reference comparison; Modified is raised only when RequireRaiseModified is set.
                if(!ReferenceEquals(_childrenPropertySet, value))
                {
                    _childrenPropertySet = value;
                    if(RequireRaiseModified)
                    {
                        RaiseModified();
                    }
                }
            }
        }

        public object ListTemplate
        {
            get { return _listTemplate; }
            set
            {
                // The != compares object references, so assigning the same template instance again
                // does nothing. After storing, ValidateTypeAndList can switch the target type
                // between list, document library and image library, and may rewrite the URL and
                // title. UpdateSubitems then rebuilds the children.
                if(_listTemplate != value)
                {
                    if(value != null && !(value is SPS2003SiteTemplateList) && !(value is SPS2003ListTemplate))
                    {
                        throw new ArgumentException("value");
                    }
                    _listTemplate = value;
                    ValidateTypeAndList();
                    UpdateSubitems();
                    RaiseModified();
                }
            }
        }

        public string DefaultTitle
        {
            get { return _targetType == null ? null : _defaultTitle; }
            set
            {
                if(_defaultTitle != value)
                {
                    // Same treatment as Title: folder names go through find-and-replace and
                    // GetLegalNameForItem, other types are stored as given.
                    if(_targetType != null && _targetType == typeof (SPS2003Folder))
                    {
                        var store = (SPS2003InfoStore) _options.Target.InfoStore;
                        value = store.FindAndReplaceName(false, store.FindAndReplaceList, true, false, value);
                        _defaultTitle = _options.Target.InfoStore.GetLegalNameForItem(_targetType, null, value, false,
                                                                                   null);
                    }
                    else
                        _defaultTitle = value;
                    RaiseModified();
                }
            }
        }

        public bool DefaultFlatDeploy { get; set; }
        public bool FoundInLRS { get; set; }
        public string FoundInLRSId { get; set; }

        /// <summary>
        /// DefaultDeployHierarchy and DefaultDeployChildren are plain stored values, both true by
        /// default, with no side effects or Modified event.
        /// </summary>
        public bool DefaultDeployHierarchy
        {
            get { return _defaultDeployHierarchy; }
            set { _defaultDeployHierarchy = value; }
        }

        public bool DefaultDeployChildren
        {
            get { return _defaultDeployChildren; }
            set { _defaultDeployChildren = value; }
        }

        public string DefaultRelativeUrl { get; set; }

        public bool FlatDeploy
        {
            get { return _flatDeploy; }
            set
            {
                // Turning flat mode on makes UpdateSubitems clear every child's target type.
                // Turning it off lets the children's types be derived again from this item's type.
                if(_flatDeploy != value)
                {
                    _flatDeploy = value;
                    UpdateSubitems();
                    RaiseModified();
                }
            }
        }

        public bool InheritNavigation { get; set; }

        public bool OnQuickLaunch { get; set; }

        public bool OnTopNavigationBar { get; set; }

        public string IncludedPath { get; set; }

        public bool AddMissingProperties { get; set; }

        public bool ExcludeSomeMissingProperties { get; set; }

        public List<string> ExcludedMissingProperties { get; set; }

        public List<string> ExcludedTypesMissingProperties { get; set; }

        public bool AddRequiredTargetProperties { get; set; }

        public List<string> PropertyMappingFiles
        {
            get { return _propertyMappingFiles; }
        }

        public Dictionary<PropertyPair, string> ValueMappingFiles { get; set; }

        /// <summary>
        /// The private setter is used only by SetRenamedColumns, which assigns it on whichever
        /// options in the collection match a list URL.
        /// </summary>
        public List<RenamedColumnInfo> RenamedColumns { get; private set; }

        public List<String> ContentTypeAddedFromRule { get; set; }

        #region public methods

        /// <summary>
        /// Plain accessor with no Modified event. ValidateTypeAndList overwrites it whenever a list
        /// template is present, copying from the collection's options for the item or from the
        /// source list.
        /// </summary>
        public bool EnableQuickLaunch
        {
            get
            {
                return _enableQuickLaunch;
            }
            set
            {
                _enableQuickLaunch = value;
            }
        }

        public void SetRenamedColumns(string listUrl, List<RenamedColumnInfo> renamedColumnCollection)
        {
            // Scans every options entry in the shared collection, not just this one. The given
            // collection goes to each entry whose item URL equals listUrl under a case-sensitive
            // comparison. A previous non-empty list is cleared before being replaced, which also
            // empties it for any other holder of that list. When several items match, they all end
            // up sharing the given list instance.
            foreach(KeyValuePair<CompositeInfoItem, CompositeDeploymentOptions> kvp in _options.ItemsOptions)
            {
                if(
                    kvp.Key.Url.Equals(listUrl))
                {
                    if(kvp.Value.RenamedColumns != null && kvp.Value.RenamedColumns.Count > 0)
                        kvp.Value.RenamedColumns.Clear();
                    kvp.Value.RenamedColumns = renamedColumnCollection;
                }
            }
        }

        public void SetTemplate(SPS2003SiteTemplate template, bool recursive = false)
        {
            bool raiseModified = false;
            bool updateSubitems = false;
            // Throws InvalidOperationException when there is no target type, before anything
            // changes. Modified is raised at most once for this item's own change, before the
            // children are processed. UpdateSubitems runs last, so children are rebuilt after the
            // whole recursion.
            if(_targetType != null)
            {
                if(!ReferenceEquals(_template, template))
                {
                    _template = template;
                    // Document deployment is turned off through the field, leaving flat mode
                    // untouched, and a child rebuild is scheduled. This happens for a null
                    // template, or for a site-type target whose template has no default document
                    // library.
                    if((_template == null || (!_template.HasDefaultDocLib() && _targetType != null && _targetType.IsSubclassOf(typeof(SPS2003Site)))))
                    {
                        _deployDocuments = false;
                        updateSubitems = true;
                    }
                    raiseModified = true;
                }
                // Language follows the template: the store's language collection is searched for
                // the template's LanguageID. If none matches, the current language is kept.
                // Example: template id 1031 with current language 1033 switches to the store's
                // 1031 language if present, otherwise stays on 1033.
                if(_template != null && (_language == null || _language.LanguageId != template.LanguageID))
                {
                    IEnumerable<SPS2003Language> siteLanguages = ((SPS2003InfoStore)_options.Target.InfoStore).LanguageCollection;
                    if(siteLanguages != null)
                    {
                        foreach(SPS2003Language lang in siteLanguages)
                        {
                            if(lang.LanguageId == _template.LanguageID)
                            {
                                _language = lang;
                                raiseModified = true;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                throw new InvalidOperationException();
            }
            if(raiseModified)
            {
                RaiseModified();
            }
            if(recursive)
            {
                // Recursion covers only direct children that are unfiltered, unbroken composite
                // items other than list templates and whose options have a target type. Each first
                // gets this item's language, which revalidates it, then the same template with
                // recursion. The whole eligible subtree thus shares one template.
                for(int count = _item.ChildCount, i = 0; i < count; i++)
                {
                    InfoItem childItem = _item[i];
                    if(!childItem.IsFiltered && !childItem.IsBroken && childItem is CompositeInfoItem && !(childItem is SPS2003ListTemplate))
                    {
                        CompositeInfoItem childComp = childItem as CompositeInfoItem;
                        CompositeDeploymentOptions childOptions = _options[childComp];
                        if(childOptions.TargetType != null)
                        {
                            childOptions.Language = Language;
                            childOptions.SetTemplate(template, true);
                        }
                    }
                }
            }
            if(updateSubitems)
            {
                UpdateSubitems();
            }
        }
        public void SetUseUniquePermissions(bool useUniquePermissions , bool recursive)
        {
            // Only strict site subclasses accept this; other types throw before any child is
            // visited.
            if(_targetType != null && _targetType.IsSubclassOf(typeof(SPS2003Site)))
            {
                if(_useUniquePermissions != useUniquePermissions)
                {
                    _useUniquePermissions = useUniquePermissions;
                    RaiseModified();
                }
            }
            else
            {
                throw new InvalidOperationException();
            }
            if(recursive)
            {
                // Walks all descendants breadth-first with a queue. Filtered, broken and
                // list-template items are skipped together with everything below them. Descendants
                // are traversed whether or not their type matches. Only those whose target type
                // equals this item's exact type are updated, each through the property, so each
                // change raises its own Modified. Example: under a Wss item, a Wss subsite is
                // updated and its sibling lists are not, yet items below those lists are still
                // visited.
                Queue<CompositeInfoItem> Queue = new Queue<CompositeInfoItem>();
                for(int count = _item.ChildCount, i = 0; i < count; i++)
                {
                    InfoItem childItem = _item[i];
                    if(!childItem.IsFiltered && !childItem.IsBroken && childItem is CompositeInfoItem && !(childItem is SPS2003ListTemplate))
                    {
                        Queue.Enqueue(childItem as CompositeInfoItem);
                    }
                }
                while (Queue.Count > 0)
                {
                    CompositeInfoItem childComp = Queue.Dequeue();
                    if (childComp != null)
                    {
                        for (int count = childComp.ChildCount, i = 0; i < count; i++)
                        {
                            InfoItem childItem = childComp[i];
                            if (!childItem.IsFiltered && !childItem.IsBroken && childItem is CompositeInfoItem && !(childItem is SPS2003ListTemplate))
                            {
                                Queue.Enqueue(childItem as CompositeInfoItem);
                            }
                        }
                        CompositeDeploymentOptions childOptions = _options[childComp];
                        if (childOptions != null && childOptions.TargetType == _targetType)
                        {
                            childOptions.UseUniquePermissions = useUniquePermissions;
                        }
                    }
                }
            }
        }

        public object Clone()
        {
            // MemberwiseClone makes a shallow copy. The clone shares the options collection, the
            // item, the mapping lists and the Modified subscribers with this instance.
            return MemberwiseClone();
        }
        #endregion public methods
        #region private methods

        /// <summary>
        /// Collects the list definitions this item may be created from. With no parent options,
        /// candidates are the target site's supported list templates, when the target is a site.
        /// Otherwise they come from the parent's site template, when the parent targets a site
        /// subclass that has a template. Any other case yields an empty list.
        /// </summary>
        private IEnumerable<object> GetValidLists()
        {
            List<object> validLists = new List<object>();
            CompositeInfoItem parentItem = _item.Parent;
            CompositeDeploymentOptions parentItemOptions = _options[parentItem];
            if(parentItem == null || parentItemOptions == null)
            {
                if(_options.Target is SPS2003Site)
                {
                    SPS2003Site site = (SPS2003Site)_options.Target;
                    IEnumerable<SPS2003ListTemplate> listTemplates;
                    try
                    {
                        // A failure while reading the supported templates is treated as having
                        // none, so the result is empty.
                        listTemplates = site.SupportedListTemplates;
                    }
                    catch
                    {
                        listTemplates = Talnelio.Common.Collection.EmptyArray<SPS2003ListTemplate>.Instance;
                    }
                    foreach (SPS2003ListTemplate listTemplate in listTemplates)
                    {
                        // Filters, in order: a base-list item accepts only templates of its own
                        // base type. An item whose exact type is SPS2003Folder accepts only
                        // document-library base types. Hidden templates are dropped. Unique
                        // templates already present on the target are dropped. Root-site-only
                        // templates need an SPS2003RootWss target.
                        if(_item is SPS2003BaseList && listTemplate.BaseType != ((SPS2003BaseList)_item).BaseType)
                        {
                            continue;
                        }
                        if(_item.GetType() == typeof(SPS2003Folder) && listTemplate.BaseType != (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
                        {
                            continue;
                        }
                        if(listTemplate.IsHidden)
                        {
                            continue;
                        }
                        if(listTemplate.IsUnique && ((SPS2003Site) _options.Target).HasListOfType(listTemplate))
                        {
                            continue;
                        }
                        if(listTemplate.RootSiteOnly && !(_options.Target is SPS2003RootWss))
                        {
                            continue;
                        }
                        validLists.Add(listTemplate);
                    }
                }
            }
            else
            {
                var targetType = parentItemOptions.TargetType;
                if(targetType.IsSubclassOf(typeof(SPS2003Site)))
                {
                    var template = parentItemOptions.Template;
                    if(template != null)
                    {
                        int count = template.Lists.Length;
                        for(int i = 0; i < count; i++)
                        {
                            var templateList = template.Lists[i];
                            // Template lists are filtered the same way on base type and folders.
                            // Then root-web-only lists need the parent to be exactly
                            // SPS2003RootWss, and auto-created or hidden lists are dropped.
                            if(_item is SPS2003BaseList && templateList.BaseType != ((SPS2003BaseList)_item).BaseType)
                            {
                                continue;
                            }
                            if(_item.GetType() == typeof(SPS2003Folder) && templateList.BaseType != (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
                            {
                                continue;
                            }
                            if(templateList.RootWebOnly && targetType != typeof(SPS2003RootWss))
                            {
                                continue;
                            }
                            if(templateList.AutoCreated || templateList.IsHidden)
                            {
                                continue;
                            }
                            // A unique list is skipped when the same template also contains an
                            // auto-created list with the same Type value.
                            if(templateList.IsUnique)
                            {
                                bool skipList = false;
                                int defCount = template.Lists.Length;
                                for(int j = 0; j < defCount; j++)
                                {
                                    var templateListDef = template.Lists[j];
                                    if(templateListDef.AutoCreated && templateList.Type == templateListDef.Type)
                                    {
                                        skipList = true;
                                        break;
                                    }
                                }
                                if(skipList)
                                {
                                    continue;
                                }
                            }
                            validLists.Add(templateList);
                        }
                    }
                }
            }
            return validLists;
        }

        public override string ToString()
        {
            // Produces the type name, tab-separated. For Wss-family types it is followed by the
            // URL, title, owner and template name in parentheses, read from the fields directly.
            return _targetType.Name + "\t" +
                   (SPS2003Wss.IsOrParentOfType(_targetType)
                        ? "(" + _url + "\t" + _title + "\t" + _owner + "\t" + _template.Name + ")"
                        : "");
        }

        /// <summary>
        /// Returns the URL path of the chosen list definition, or empty for non-list types. The
        /// recursive call below and the URL step at the end use it to build the folder part of
        /// _url. The method sets fields directly, so no Modified event or child rebuild happens
        /// here; the calling setters do that afterwards.
        /// </summary>
        string ValidateTypeAndList()
        {
            string slash = _options.Target.InfoStore.UrlSeparator.ToString();
            string parentSlash = slash;
            string prevUrl = string.Empty;
            if(_targetType == typeof(SPS2003List) || _targetType == typeof(SPS2003DocumentLibrary) || _targetType == typeof(SPS2003ImageLibrary))
            {
                #region List is selected

                // Options currently registered for this item. When none exist, quick-launch state
                // is read from the source item, which is then cast to SPS2003BaseList.
                CompositeDeploymentOptions opt = _options[Item];

                if(_listTemplate is SPS2003ListTemplate)
                {
                    var template = _listTemplate as SPS2003ListTemplate;
                    if(opt == null)
                        _enableQuickLaunch = ((SPS2003BaseList)Item).EnableQuickLaunch;                    
                    else
                        _enableQuickLaunch = opt.EnableQuickLaunch;

                    // A template that cannot hold folders forces flat mode. The target type is
                    // then chosen from the template's base type and server template, so the list
                    // template overrides whichever list type was set.
                    _flatDeploy = !template.CanSupportFolders;
                    if(template.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
                    {
                        if(template.ServerTemplate == (int)SPListTemplateType.PictureLibrary)
                        {
                            _targetType = typeof(SPS2003ImageLibrary);
                        }
                        else
                        {
                            _targetType = typeof(SPS2003DocumentLibrary);
                        }
                    }
                    else
                    {
                        _targetType = typeof(SPS2003List);
                    }
                    if(template.IsAutomaticallyCreated)
                    {
                        var tpUrl = template.Url;
                        string tpName = tpUrl.Substring(tpUrl.LastIndexOf(_item.InfoStore.UrlSeparator) + 1);
                        _url = _url.Substring(0, _url.LastIndexOf(_item.InfoStore.UrlSeparator) + 1);
                        _url += tpName;
                        prevUrl = template.Url;
                    }
                    else
                    {
                        // Other templates keep the template's folder part and take the name from
                        // the source item. Example: template URL "Lists/Announcements" and an item
                        // URL ending in "/News" give prevUrl "Lists/News" and name "News". _url
                        // becomes "Lists/" plus the legal URL for the title, or for the name when
                        // there is no title. The URL step at the end turns this into a full URL.
                        int pos = template.Url.LastIndexOf(_item.InfoStore.UrlSeparator);
                        if(pos != -1)
                        {
                            prevUrl = template.Url.Substring(0, pos) + _item.InfoStore.UrlSeparator;
                        }
                        prevUrl += _item.Url.Substring(_item.Url.LastIndexOf(_item.InfoStore.UrlSeparator) + 1);
                        string name = prevUrl.Substring(prevUrl.LastIndexOf(_item.InfoStore.UrlSeparator) + 1);

                        _url = prevUrl.Substring(0, prevUrl.LastIndexOf(_item.InfoStore.UrlSeparator) + 1);
                        if (String.IsNullOrEmpty(_title))
                            _url += _options.Target.InfoStore.GetLegalURLForItem(_targetType, _options.Target, name,
                                                                                 true, _options, this,
                                                                                 _options.Target.Url, true);
                        else
                            _url += _options.Target.InfoStore.GetLegalURLForItem(_targetType, _options.Target, _title,
                                                                                 true, _options, this,
                                                                                 _options.Target.Url, true);
                    }
                }
                else if(_listTemplate is SPS2003SiteTemplateList)
                {
                    var template = _listTemplate as SPS2003SiteTemplateList;

                    if(opt == null)
                        _enableQuickLaunch = ((SPS2003BaseList)Item).EnableQuickLaunch;
                    else
                        _enableQuickLaunch = opt.EnableQuickLaunch;

                    _flatDeploy = !template.CanSupportFolders;
                    // If the item has any composite descendants and the template is not a
                    // discussion board, flat mode is forced off again, even when the template
                    // cannot hold folders.
                    int descendantsCount = Item.AllCompositeDescendants.Count();

                    //check for sales quota list issue
                    if (template.Type != (int)SPListTemplateType.DiscussionBoard && descendantsCount > 0)
                    {
                        _flatDeploy = false;
                    }

                    if(template.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
                    {
                        if(template.Type == (int)SPListTemplateType.PictureLibrary)
                        {
                            _targetType = typeof(SPS2003ImageLibrary);
                        }
                        else
                        {
                            _targetType = typeof(SPS2003DocumentLibrary);
                        }
                    }
                    else
                    {
                        _targetType = typeof(SPS2003List);
                    }
                    // Same auto-created handling as above, using the target store's separator.
                    if(template.AutoCreated)
                    {
                        var tpUrl = template.Url;
                        string tpName = tpUrl.Substring(tpUrl.LastIndexOf(slash) + 1);
                        _url = _url.Substring(0, _url.LastIndexOf(slash) + 1);
                        _url += tpName;
                        prevUrl = template.Url;
                    }
                    else
                    {
                        // The name comes from the item URL, and its legal URL is computed against
                        // the parent's new URL. When the item has no display name, that URL also
                        // becomes the title and default title.
                        int pos = template.Url.LastIndexOf(slash);
                        if(pos != -1)
                        {
                            prevUrl = template.Url.Substring(0, pos) + slash;
                        }
                        prevUrl += _item.Url.Substring(_item.Url.LastIndexOf(_item.InfoStore.UrlSeparator) + 1);
                        string name = prevUrl.Substring(prevUrl.LastIndexOf(slash) + 1);

                        _url = prevUrl.Substring(0, prevUrl.LastIndexOf(slash) + 1);
                        string url = _options.Target.InfoStore.GetLegalURLForItem(_targetType, _options.Target, name, true, _options, this, _options[_item.Parent].NewUrl, true);
                        _url += url;

                        if (String.IsNullOrEmpty(_item.DisplayName))
                        {
                            _title = _defaultTitle = url;
                        }
                        else
                        {
                            // The title starts as the display name and is de-duplicated against
                            // three sources. These are sibling list options in the parent, the
                            // parent template's auto-created lists, and lists auto-created by the
                            // parent template's web features. Matches are case-insensitive under
                            // the invariant culture.
                            _title = _item.DisplayName;
                            int counter = 1;
                            int titleLength = _title.Length;
                            CompositeDeploymentOptions parentItemOptions = _options[_item.Parent];
                            if(parentItemOptions != null)
                            {
                                foreach (InfoItem child in parentItemOptions.Item)
                                {
                                    if (child is CompositeInfoItem && (object)child != (object)Item)
                                    {
                                        CompositeDeploymentOptions opt2 = _options[(CompositeInfoItem)child];
                                        // A sibling counts only when it has the same title and is
                                        // deployed as a type whose direct base type is
                                        // SPS2003BaseList.
                                        if (opt2 != null && opt2.TargetType != null && opt2.TargetType != typeof(IDoNotDeployOption) && String.Compare(opt2.Title, _title, true, System.Globalization.CultureInfo.InvariantCulture) == 0 && opt2.TargetType.BaseType == typeof(SPS2003BaseList))
                                        {
                                            // Each match rebuilds the title from the first
                                            // titleLength characters, a space and the counter,
                                            // keeping it within 255 characters. Example: "Tasks"
                                            // colliding once becomes "Tasks 1", and a second
                                            // collision gives "Tasks 2", replacing the suffix. A
                                            // 254-character title would need 256, so its base is
                                            // cut to 253 characters before " 1" is appended.
                                            int len = counter.ToString().Length;
                                            int resultLenght = titleLength + len + 1;
                                            if (resultLenght <= 255)
                                                _title = _title.Substring(0, titleLength).TrimEnd() + " ";
                                            else
                                                _title = _title.Substring(0, titleLength - (resultLenght - 255)).TrimEnd() + " ";
                                            _title += counter;
                                            counter++;
                                        }
                                    }
                                }
                                // GetAutocreatedLists is asked for the root-site set when the
                                // parent targets SPS2003RootWss.
                                var parentTemplate = parentItemOptions.Template;
                                var parentTypeIsSiteRoot = parentItemOptions.TargetType == typeof (SPS2003RootWss);
                                IEnumerable<SPS2003SiteTemplateList> parentTemplateAutoList =
                                    parentTemplate != null ? parentTemplate.GetAutocreatedLists(parentTypeIsSiteRoot) : null;
                                if(parentTemplate != null)
                                {
                                    foreach(SPS2003SiteTemplateList tplList in parentTemplateAutoList)
                                    {
                                        if(tplList.AutoCreated &&
                                            String.Compare(tplList.Title, _title, true,
                                            System.Globalization.CultureInfo.InvariantCulture) == 0)
                                        {
                                            int len = counter.ToString().Length;
                                            int resultLenght = titleLength + len + 1;
                                            if(resultLenght <= 255)
                                                _title = _title.Substring(0, titleLength).TrimEnd() + " ";
                                            else
                                                _title = _title.Substring(0, titleLength - (resultLenght - 255)).TrimEnd() + " ";
                                            _title += counter;
                                            counter++;
                                        }
                                    }
                                    if(parentTemplate.WebFeatures != null)
                                    {
                                        foreach(Guid featureId in parentTemplate.WebFeatures)
                                        {
                                            // Gives the lists a feature creates; a null result for
                                            // a feature is skipped.
                                            var autoLists = WebFeatures.GetAutoCreatedList(featureId);
                                            if(autoLists != null)
                                            {
                                                foreach(var autoList in autoLists)
                                                {
                                                    if(String.Compare(autoList.Title, _title, true,
                                                        System.Globalization.CultureInfo.InvariantCulture) == 0)
                                                    {
                                                        int len = counter.ToString().Length;
                                                        int resultLenght = titleLength + len + 1;
                                                        if(resultLenght <= 255)
                                                            _title = _title.Substring(0, titleLength).TrimEnd() + " ";
                                                        else
                                                            _title = _title.Substring(0, titleLength - (resultLenght - 255)).TrimEnd() + " ";
                                                        _title += counter;
                                                        counter++;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // After de-duplication, the URL's last segment is recomputed from
                                // the final title, which also becomes the default title.
                                url = _options.Target.InfoStore.GetLegalURLForItem(_targetType, _options.Target, _title, true, _options, this, _options[_item.Parent].NewUrl, true);
                                int lastIndexOfSlash = _url.LastIndexOf(_item.InfoStore.UrlSeparator);
                                _url = _url.Substring(0, lastIndexOfSlash + 1) + url;
                            }
                            _defaultTitle = _title;
                        }
                    }
                }
                else if(_listTemplate == null)
                {
                    // With no list template yet, one is picked from GetValidLists. The order is:
                    // the library kind matching the target type, then for folders the kind
                    // matching the parent list's base type, otherwise a generic list, and finally
                    // the first valid entry. With no valid lists the template stays null and only
                    // the URL step below runs.
                    IEnumerable<object> validLists = GetValidLists();

                    if(validLists.Any())
                    {
                        if(_targetType == typeof(SPS2003DocumentLibrary))
                        {
                            _listTemplate = GetListTemplate(validLists, SPListTemplateType.DocumentLibrary);
                        }
                        else if(_targetType == typeof(SPS2003ImageLibrary))
                        {
                            _listTemplate = GetListTemplate(validLists, SPListTemplateType.PictureLibrary);
                        }
                        if(_listTemplate == null)
                        {
                            if(_item is SPS2003Folder)
                            {
                                int baseType = ((SPS2003Folder)_item).GetParentList().BaseType;

                                if(baseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.GenericList)
                                {
                                    _listTemplate = GetListTemplate(validLists, SPListTemplateType.GenericList);
                                }
                                else if(baseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
                                {
                                    // For document-library parents, the item's server template is
                                    // used when the item is a base list. A value that fails to
                                    // parse as SPListTemplateType falls back to DocumentLibrary.
                                    SPListTemplateType type = SPListTemplateType.DocumentLibrary;
                                    if(Item is SPS2003BaseList)
                                    {
                                        type = (SPListTemplateType)((SPS2003BaseList)Item).ServerTemplate;
                                    }
                                    SPListTemplateType tt;
                                    try
                                    {
                                        tt = (SPListTemplateType)Enum.Parse(typeof(SPListTemplateType), type.ToString());
                                    }
                                    catch
                                    {
                                        tt = SPListTemplateType.DocumentLibrary;
                                    }
                                    _listTemplate = GetListTemplate(validLists, tt);
                                }
                                else if(baseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DiscussionBoard)
                                {
                                    _listTemplate = GetListTemplate(validLists, SPListTemplateType.DiscussionBoard);
                                }
                                else if(baseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.Survey)
                                {
                                    _listTemplate = GetListTemplate(validLists, SPListTemplateType.Survey);
                                }
                                else if(baseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.Issue)
                                {
                                    _listTemplate = GetListTemplate(validLists, SPListTemplateType.IssueTracking);
                                }
                            }
                            else
                            {
                                _listTemplate = GetListTemplate(validLists, SPListTemplateType.GenericList);
                            }
                        }
                        if(_listTemplate == null)
                        {
                            _listTemplate = validLists.First();
                        }
                        // The recursive call now finds a template and takes one of the branches
                        // above. Its returned prevUrl feeds the URL step, which therefore runs
                        // twice, the second time over the _url the inner call produced.
                        prevUrl = ValidateTypeAndList();
                    }
                }

                #endregion
            }
            else if(_targetType != null && _targetType.IsSubclassOf(typeof(SPS2003Site)))
            {
                #region site template is selected

                // Site targets take title and description from the source item only when they are
                // empty, so values already set survive revalidation.
                if(String.IsNullOrEmpty(_title))
                {
                    _title = _item.DisplayName;
                }
                if(String.IsNullOrEmpty(_description))
                {
                    _description = _item.Description;
                }
                // The default language is the store language with id 1033. Otherwise it is the
                // first language in the collection, which leaves it null when the collection is
                // empty.
                if(_language == null)
                {
                    IEnumerable<SPS2003Language> siteLanguages =
                        ((SPS2003InfoStore)_options.Target.InfoStore).LanguageCollection;
                    SPS2003Language enUS = null;
                    foreach(SPS2003Language lang in siteLanguages)
                    {
                        if(lang.LanguageId == 1033)
                        {
                            enUS = lang;
                            break;
                        }
                    }
                    _language = enUS ?? siteLanguages.FirstOrDefault();
                }
                // A missing template is filled in. Area types look up "SPSTOPIC#0" for the
                // language, which reads _language.LanguageId. Other sites take the first
                // non-hidden entry of WssSiteTemplates in the language, falling back to the first
                // entry.
                if(_template == null)
                {
                    if(SPS2003Area.IsOrParentOfType(_targetType))
                    {
                        _template = ((SPS2003InfoStore)_options.Target.InfoStore).GetSiteTemplateByName("SPSTOPIC#0", true, _language.LanguageId);
                    }
                    else
                    {
                        var siteTemplates = ((SPS2003InfoStore) _options.Target.InfoStore).WssSiteTemplates;
                        SPS2003SiteTemplate webTemplate = siteTemplates.FirstOrDefault();
                        if (_language != null)
                        {
                            foreach (SPS2003SiteTemplate childTemplate in siteTemplates)
                            {
                                if(!childTemplate.IsHidden && childTemplate.LanguageID == _language.LanguageId)
                                {
                                    webTemplate = childTemplate;
                                    break;
                                }
                            }
                        }
                        _template = webTemplate;
                    }
                }
                // A root-site target under a parent deployed as a Wss-family type is changed to
                // SPS2003Wss.
                if(_targetType == typeof(SPS2003RootWss) && _item.Parent != null && _options[_item.Parent] != null && SPS2003Wss.IsOrParentOfType(_options[_item.Parent].TargetType))
                {
                    _targetType = typeof(SPS2003Wss);
                }
                // A template without a default document library switches document deployment off,
                // as SetTemplate does.
                if(_template != null && !_template.HasDefaultDocLib())
                {
                    _deployDocuments = false;
                }

                #endregion
            }
            else if(SPS2003Area.IsOrParentOfType(_targetType))
            {
               // Reached only for area types that are not site subclasses. They get the topic
               // template by name for the current language, replacing any template they had.
               _template = ((SPS2003InfoStore)_item.InfoStore).GetSiteTemplateByName("SPSTOPIC#0", true , _language.LanguageId);
            }
            // Every type except SPS2003RootWss has its URL rebuilt as parent URL, a separator part
            // and the item's name. prevUrl's folder becomes part of the separator: for prevUrl
            // "Lists/Tasks" and separator "/", parentSlash is "/Lists/". With no folder it stays
            // "/".
            if(_targetType != typeof(SPS2003RootWss))
            {
                int lastPos = prevUrl.LastIndexOf(slash);
                if(lastPos > 0)
                {
                    parentSlash = parentSlash + prevUrl.Substring(0, lastPos) + slash;
                }

                if(_item.Parent != null && _options[_item.Parent] != null)
                {
                    if(_options[_item.Parent].TargetType == typeof(SPS2003RootWss) ||
                       _options[_item.Parent].TargetType == typeof(SPS2003Wss))
                    {
                        // Reports, reusable-content and workflow-task lists under a Wss-family
                        // parent go directly below the parent, without the folder part.
                        if(SPSUtils.IsUrlOfReportsList(_item.Url) ||
                           SPSUtils.IsUrlOfReusableContent(_item.Url) ||
                           SPSUtils.IsUrlOfWorkflowTasks(_item.Url))
                        {
                            parentSlash = "/";                        
                        }
                    }
                }

                // The name is the last segment of the current _url, or of the item URL when no URL
                // has been set yet.
                var name = _url == null ? _item.Url.Substring(_item.Url.LastIndexOf(_item.InfoStore.UrlSeparator) + 1) : _url.Substring(_url.LastIndexOf(slash) + 1);

                // With no URL yet, some names come from elsewhere. In file-system stores, an item
                // whose URL path is only the separator takes the host name, and an area listing
                // takes its display name. Root items of CSV stores take their display name.
                if (String.IsNullOrEmpty(_url))
                {
                                 if (InfoStoreUtility.GetInfoStoreGenericType(_item.InfoStore) == InfoStoreGenericType.FileSystem)
                                {
                                    var urlSlash = new Uri(_item.Url);
                                    if (urlSlash.LocalPath == _item.InfoStore.UrlSeparator.ToString())
                                    {
                                        name = urlSlash.Host;
                                    }
                                    if (_item is SPS2003AreaListing)
                                    name = _item.DisplayName;
                                }
                                else if(_item is IRootCompositeInfoItem && (InfoStoreUtility.GetInfoStoreGenericType(_item.InfoStore) == InfoStoreGenericType.CSV_File))
                                {
                                    name = _item.DisplayName;                        
                                }
                }

                if(_item.Parent != null && _options[_item.Parent] != null)
                    {
                        _url = _options[_item.Parent].NewUrl + parentSlash;
                    }
                    else
                    {
                        _url = _options.Target.Url + parentSlash;
                    }
                _url += name;
            }
            else
            {
                if(_url != null)
                {
                    _url = _url.TrimEnd(Talnelio.Common.StringSplits.Slash);
                }

                var name = _url == null ? _item.Name.Substring(_item.Name.LastIndexOf(_item.InfoStore.UrlSeparator) + 1) : _url.Substring(_url.LastIndexOf(_options.Target.InfoStore.UrlSeparator) + 1);
                if (InfoStoreUtility.GetInfoStoreGenericType(_item.InfoStore) == InfoStoreGenericType.FileSystem)
                {
                    var urlSlash = new Uri(_item.Url);
                    if (urlSlash.LocalPath == _item.InfoStore.UrlSeparator.ToString())
                    {
                        name = urlSlash.Host;
                    }
                    if (_item is SPS2003AreaListing)
                        name = _item.DisplayName;
                }

                _url = _options.Target.Url + _options.Target.InfoStore.UrlSeparator + "sites" + _options.Target.InfoStore.UrlSeparator;
                _url += name;
            }
            return prevUrl;
        }

        public void UpdateSiteTemplateAndLanguage(SPS2003SiteTemplate template, SPS2003Language lang)
        {
            // Null arguments keep the current values. The template is stored without SetTemplate's
            // language sync and document check, and neither Modified nor a child rebuild follows
            // the revalidation.
            if (lang != null)
            {
                _language = lang;
            }
            if (template != null) //For default web/topic.
            {
                _template = template;
            }
            ValidateTypeAndList();
        }

        /// <summary>
        /// Returns the first candidate, in GetValidLists order, whose server template
        /// (SPS2003ListTemplate) or Type (SPS2003SiteTemplateList) equals the requested kind, or
        /// null when none matches.
        /// </summary>
        private static object GetListTemplate(IEnumerable<object> validLists, SPListTemplateType template)
        {
            foreach(object type in validLists)
            {
                if(type is SPS2003ListTemplate && ((SPS2003ListTemplate)type).ServerTemplate == (int)template)
                {
                    return type;
                }
                if(type is SPS2003SiteTemplateList && ((SPS2003SiteTemplateList)type).Type == (int)template)
                {
                    return type;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the field directly, unlike Template, which reads null when there is no target
        /// type.
        /// </summary>
        internal SPS2003SiteTemplate GetSiteTemplate()
        {
            return _template;
        }

        void UpdateSubItemsUrl(string oldParentUrl)
        {
            int childCount = _item.ChildCount;
            for(int i = 0; i < childCount; i++)
            {
                InfoItem ii = _item[i];
                if(ii.IsFiltered || ii.IsBroken)
                    continue;
                if(ii is CompositeInfoItem)
                {
                    CompositeInfoItem sii = (CompositeInfoItem) ii;
                    CompositeDeploymentOptions subOption = _options[sii];
                    if(subOption != null && subOption.TargetType != typeof(IDoNotDeployOption) && subOption.NewUrl != null)
                    {
                        var newParentUrl = _url;
                        subOption.NewUrl = subOption.NewUrl.Replace(oldParentUrl, newParentUrl);
                    }
                }
            }
        }

        internal void RecursivelyUpdateAllSubItems(Boolean resetLists)
        {
            // Rebuilds this item's children, then repeats for each composite child whose options
            // target a site subclass. The walk descends only through sites, and lists and folders
            // are handled by their parent's rebuild.
            CompositeInfoItem sii = Item;
            if(sii != null)
            {
                UpdateSubitems();
                foreach(CompositeInfoItem c in sii.Children.OfType<CompositeInfoItem>())
                {
                    CompositeDeploymentOptions subOption = _options[c];
                    if(subOption != null && subOption.TargetType != null && subOption.TargetType.IsSubclassOf(typeof(SPS2003Site)))
                    {
                        subOption.RecursivelyUpdateAllSubItems(resetLists);
                    }
                }
            }
        }

        public void UpdateSubitems()
        {
            // Derives each direct child's target type and URL from this item's settings. Assigning
            // a child's TargetType or NewUrl to a new value runs that child's setters. The child
            // then validates itself, rebuilds its own children and raises Modified, so the effect
            // spreads down the tree.
            int childCount = _item.ChildCount;
            for(int i = 0; i < childCount; i++)
            {
                InfoItem ii = _item[i];
                if(ii.IsFiltered || ii.IsBroken)
                    continue;
                if(ii is CompositeInfoItem)
                {
                    CompositeInfoItem sii = (CompositeInfoItem) ii;
                    CompositeDeploymentOptions subOption = _options[sii ];
                    // The options of the child's parent, looked up in the collection; their type
                    // decides the child's type.
                    CompositeDeploymentOptions superOption = _options[sii.Parent ];
                    if(subOption != null)
                    {
                        // Flat mode clears every child's type, and no URL is computed for them.
                        if(_flatDeploy)
                        {
                            subOption.TargetType = null;
                        }
                        else
                        {
                            // A parent without a type passes null down. If either side is
                            // IDoNotDeployOption, the child is left as it is, URL included.
                            if(superOption.TargetType == null)
                            {
                                subOption.TargetType = null;
                            }
                                else if(superOption.TargetType == typeof(IDoNotDeployOption) || subOption.TargetType == typeof(IDoNotDeployOption ))
                            {
                                //do nothing
                            }
                            else if(superOption.TargetType.IsSubclassOf(typeof(SPS2003Site)))
                            {
                                // Under a site parent, typeless, folder and list-type children
                                // have their options recreated by the collection, which may
                                // replace the entry. That is why the options are fetched again
                                // before the URL is set.
                                if(subOption.TargetType == null)
                                {
                                    _options.CreateOptions(sii);
                                }
                                else if(subOption.TargetType == typeof(IDoNotDeployOption))
                                {
                                    // In full rule-engine mode, children marked not to deploy
                                    // stay as they are. Otherwise they are rebuilt and then marked
                                    // not to deploy again.
                                    if(Talnelio.Common.Options.OptionRuleEngineInteractionLevel != Talnelio.Common.RuleEngineInteractionLevel.FullRuleEngine)
                                    {
                                        _options.CreateOptions(sii);
                                        if(_options[sii] != null)
                                            _options[sii].TargetType = typeof(IDoNotDeployOption);
                                    }
                                }
                                else if(subOption.TargetType == typeof(SPS2003Folder) && superOption.TargetType.IsSubclassOf(typeof(SPS2003Site)))
                                {
                                    _options.CreateOptions(sii);
                                }
                                else if(!subOption.TargetType.IsSubclassOf(typeof(SPS2003Site)) && (subOption.TargetType == typeof(SPS2003List) || subOption.TargetType == typeof(SPS2003DocumentLibrary) || subOption.TargetType == typeof(SPS2003ImageLibrary)))
                                {
                                    _options.CreateOptions(sii);
                                }
                            }
                            else if(superOption.TargetType == typeof(SPS2003List))
                            {
                                // Under a plain list, children become folders only when the list
                                // template supports folders; otherwise they get no type.
                                if(superOption.ListTemplate is SPS2003ListTemplate && ((SPS2003ListTemplate)superOption.ListTemplate).CanSupportFolders)
                                {
                                    subOption.TargetType = typeof(SPS2003Folder);
                                }
                                else if(superOption.ListTemplate is SPS2003SiteTemplateList && ((SPS2003SiteTemplateList)superOption.ListTemplate).CanSupportFolders)
                                {
                                    subOption.TargetType = typeof(SPS2003Folder);
                                }
                                else
                                {
                                    subOption.TargetType = null;
                                }
                            }
                            else if(superOption.TargetType == typeof(SPS2003Folder) || superOption.TargetType == typeof(SPS2003DocumentLibrary) || superOption.TargetType == typeof(SPS2003ImageLibrary))
                            {
                                // Children of folders and libraries become folders.
                                subOption.TargetType = typeof(SPS2003Folder);
                            }
                            // saa is the child's current name: the last segment of its new URL, or
                            // of its source URL when it has none.
                            var saa = subOption.NewUrl == null ? subOption.Item.Url.Substring(subOption.Item.Url.LastIndexOf(subOption.Item.InfoStore.UrlSeparator) + 1) : subOption.NewUrl.Substring(subOption.NewUrl.LastIndexOf(_options.Target.InfoStore.UrlSeparator) + 1);
                            var a = saa;
                            // List-type children keep their template's folder part with the name
                            // swapped in. Template URL "Lists/Announcements" and name "News" give
                            // "Lists/News". Replace swaps every occurrence of the template's last
                            // segment, and a template URL without a folder becomes just the name.
                            if (subOption.TargetType == typeof(SPS2003List) || subOption.TargetType == typeof(SPS2003DocumentLibrary) || subOption.TargetType == typeof(SPS2003ImageLibrary))
                            {
                                if(subOption.ListTemplate is SPS2003SiteTemplateList)
                                {
                                    a = ((SPS2003SiteTemplateList) subOption.ListTemplate).Url;
                                }
                                else
                                {
                                    a = ((SPS2003ListTemplate) subOption.ListTemplate).Url;
                                }
                                int pos = a.LastIndexOf(subOption.Item.InfoStore.UrlSeparator);
                                string search = a;
                                if(pos > 0)
                                {
                                    search = a.Substring(pos + 1);
                                }
                                a = a.Replace(search, saa);
                            }
                            subOption = _options[sii];
                            if(subOption != null && subOption.TargetType != typeof(IDoNotDeployOption))
                            {
                                subOption.NewUrl = _url + _options.Target.InfoStore.UrlSeparator + a;
                            }
                        }
                    }
                }
            }
        }

        public void RefreshListTemplates()
        {
            // Works only for site types. Each list-type child whose template is a site-template
            // list is matched to its counterpart in this item's current site template.
            if(_targetType == null || !SPS2003Site.IsOrParentOfType(_targetType))
            {
                return;
            }
            int childCount = _item.ChildCount;
            for(int i = 0; i < childCount; i++)
            {
                InfoItem ii = _item[i];
                if(ii.IsFiltered || ii.IsBroken)
                    continue;
                if(ii is CompositeInfoItem)
                {
                    CompositeInfoItem sii = (CompositeInfoItem) ii;
                    CompositeDeploymentOptions subOption = _options[sii];
                    if(subOption != null)
                    {
                        if(subOption.TargetType == typeof(SPS2003List) || subOption.TargetType == typeof(SPS2003DocumentLibrary) || subOption.TargetType == typeof(SPS2003ImageLibrary))
                        {
                            SPS2003SiteTemplateList template = subOption.ListTemplate as SPS2003SiteTemplateList;
                            if(template != null)
                            {
                                SPS2003SiteTemplate siteTemplate = Template;
                                if(siteTemplate != null)
                                {
                                    List<SPS2003SiteTemplateList> lists = new List<SPS2003SiteTemplateList>(siteTemplate.Lists);
                                    // Matches are tried from strictest to loosest. First base
                                    // type, type, auto-created flag and display name; then without
                                    // display name; then without the auto-created flag; then base
                                    // type and type; then base type only. At each level the first
                                    // list in template order wins.
                                    SPS2003SiteTemplateList sameList = lists.Find(delegate(SPS2003SiteTemplateList lt)
                                         {
                                             return lt.BaseType == template.BaseType &&
                                             lt.Type == template.Type &&
                                             lt.AutoCreated == template.AutoCreated &&
                                             lt.DisplayName == template.DisplayName;
                                         });
                                    if(sameList == null)
                                    {
                                        sameList = lists.Find(delegate(SPS2003SiteTemplateList lt)
                                         {
                                             return lt.BaseType == template.BaseType &&
                                             lt.Type == template.Type &&
                                             lt.AutoCreated == template.AutoCreated;
                                         });
                                    }
                                    if(sameList == null)
                                    {
                                        sameList = lists.Find(delegate(SPS2003SiteTemplateList lt)
                                        {
                                            return lt.BaseType == template.BaseType &&
                                            lt.Type == template.Type &&
                                            lt.DisplayName == template.DisplayName;
                                        });
                                    }
                                    if (sameList == null)
                                    {
                                        sameList = lists.Find(delegate(SPS2003SiteTemplateList lt)
                                        {
                                            return lt.BaseType == template.BaseType &&
                                            lt.Type == template.Type;
                                        });
                                    }
                                    if(sameList == null)
                                    {
                                        sameList = lists.Find(delegate(SPS2003SiteTemplateList lt)
                                        {
                                            return lt.BaseType == template.BaseType;
                                        });
                                    }
                                    // A match is assigned through ListTemplate, which revalidates
                                    // and rebuilds the child when the instance differs. With no
                                    // match the child is switched to IDoNotDeployOption.
                                    if(sameList != null)
                                    {
                                            subOption.ListTemplate = sameList;
                                    }
                                    else
                                    {
                                        subOption.TargetType = typeof(IDoNotDeployOption);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        internal string GetFullUrl(CompositeInfoItem item, string parentUrl)
        {
            StringBuilder sb = new StringBuilder(200);
            char del = item.InfoStore.UrlSeparator;
            if((TargetType == typeof(SPS2003BaseList) || TargetType == typeof(SPS2003List)) && (_listTemplate is SPS2003SiteTemplateList && ((SPS2003SiteTemplateList) _listTemplate).AutoCreated))
            {
                sb.Append(parentUrl.TrimEnd(del) + del + ((SPS2003SiteTemplateList ) _listTemplate).Url);
            }
            else if((TargetType == typeof(SPS2003BaseList) || TargetType == typeof(SPS2003List)) && (_listTemplate is SPS2003ListTemplate && ((SPS2003ListTemplate) _listTemplate).IsAutomaticallyCreated))
            {
                sb.Append(parentUrl.TrimEnd(del) + del + ((SPS2003ListTemplate ) _listTemplate).Url);
            }
            else
            {
                // NewUrl is used as is when it already starts with parentUrl, otherwise it is
                // appended after a separator. A null parentUrl gives an empty string, and item
                // supplies only the separator.
                if(parentUrl != null)
                {
                    if(NewUrl.StartsWith(parentUrl))
                        sb.Append(NewUrl);
                    else
                        sb.Append(parentUrl.TrimEnd(del) + del + NewUrl);
                }
            }

            return sb.ToString();
        }

        #endregion
    }
}

/*
 * Creates a list under an SPS2003 site as a commit command. The constructor does most of the work
 * up front. It picks the children property set: the one passed in, the site's default for the
 * template's composite type, or a new set copied from the template together with cloned mappers.
 * It then settles a free list name and builds the full list URL. ConcreteExecute turns that cached
 * state plus the template into creation parameters and sets NewList. GetProperties and
 * SetProperties save and restore the command as a positional list. GetProperties, Refresh and
 * GenerateLicenseActionDetails read NewList, so they need ConcreteExecute or SetProperties to have
 * run first.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;
using Talnelio.Common;
using Talnelio.DE2.DataAccess;

using CalneNia;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007LicenseService;

namespace Talnelio.DE2.SPS2003
{
    public class CreateSPS2003ListCommand : CommitItemCommand, ICreateSPS2003ObjectCommand
    {
        private SPS2003Site _targetSite;
        private string _listName;
        /// <summary>
        /// Assigned only in the full constructor; the parameterless constructor and SetProperties
        /// leave it null.
        /// </summary>
        private readonly string _listDescription;

        private bool _quickLaunchDisplayEnabled;

        /// <summary>
        /// Full list URL: site URL, separator, an optional folder taken from the template's
        /// RelativePath, then the list name segment.
        /// </summary>
        private string _listUrl;

        private InfoItemPropertySet _childrenPropertySet;

        /// <summary>
        /// Leaves every field unset; SetProperties is the member that later fills the site, name,
        /// URL and NewList.
        /// </summary>
        public CreateSPS2003ListCommand()
            : base()
        {

        }

        /// <summary>
        /// Passes a null URL, so the constructor derives the URL from the template path and the
        /// list name.
        /// </summary>
        public CreateSPS2003ListCommand(SPS2003Site targetSite, string listName, string listDescription, SPS2003ListTemplate listTemplate)
            : this(targetSite, listName, listDescription, null, listTemplate, listTemplate.ChildrenPropertySet)
        { 
            

        }

        /// <summary>
        /// The URL comes before the description here but is forwarded in the reverse order the next
        /// constructor expects.
        /// </summary>
        public CreateSPS2003ListCommand(SPS2003Site targetSite, string listName, string listUrl,string listDescription, SPS2003ListTemplate listTemplate)
            : this(targetSite, listName, listDescription, listUrl, listTemplate, listTemplate.ChildrenPropertySet)
        {

        }

        public CreateSPS2003ListCommand(SPS2003Site targetSite, string listName, string listDescription, string listUrl, SPS2003ListTemplate listTemplate, InfoItemPropertySet childrenPropertySet)
            : this(targetSite, listName, listDescription, listUrl, listTemplate, childrenPropertySet, listTemplate.EnableQuickLaunch)
        {
        }

        /// <summary>
        /// Forwards an empty full URL, so the reports, reusable content and workflow tasks checks
        /// below receive an empty string.
        /// </summary>
        public CreateSPS2003ListCommand(SPS2003Site targetSite, string listName, string listDescription,
            string listUrl, SPS2003ListTemplate listTemplate, InfoItemPropertySet childrenPropertySet, bool enableQuickLaunch)
            : this(targetSite, listName, listDescription, listUrl, listTemplate, childrenPropertySet,
                enableQuickLaunch, string.Empty)
        {
        }

        public CreateSPS2003ListCommand(SPS2003Site targetSite, string listName, string listDescription, string listUrl, SPS2003ListTemplate listTemplate, InfoItemPropertySet childrenPropertySet, bool enableQuickLaunch, string listFullUrl)
            : base(targetSite)
        {
            _quickLaunchDisplayEnabled = enableQuickLaunch;

            _targetSite = targetSite;

            bool propertySetRecentlyCreated = false;
            // Computed on every path but only used when no property set was passed in.
            int propertySetCompsiteType = SPS2003InfoStore.CreatePropertySetCompositeType(listTemplate.BaseType, listTemplate.ServerTemplate);
            if(childrenPropertySet != null)
            {
                _childrenPropertySet = childrenPropertySet;
            }
            else
            {
                _childrenPropertySet = _targetSite.InfoStore.GetDefaultPropertySet(propertySetCompsiteType);

                // A stored set is reused only if it exists and is flagged Default; otherwise a new
                // set is built from the template.
                if ((_childrenPropertySet == null) || (!_childrenPropertySet.Default))
                {
                    List<InfoItemProperty> propertiesList = new List<InfoItemProperty>();
                    // The new set is made from DuplicatePropertySet of the template's set, not
                    // from the template's property objects directly.
                    propertiesList.AddRange(listTemplate.ChildrenPropertySet.DuplicatePropertySet());
                    _childrenPropertySet = _targetSite.InfoStore.CreatePropertySet(propertiesList.ToArray(), listTemplate.ServerTemplate);
                    //for each PropMapper of the propertySet, create a clone and add it to the list childrenPropertySet Mappers
                    foreach (PropertyMapping mapperToClone in _targetSite.InfoStore.GetPropertySetMappers(listTemplate.ChildrenPropertySet))
                    {
                        PropertyMapping cloneMapper = mapperToClone.CloneToNewTargetSet(_childrenPropertySet);
                        _targetSite.InfoStore.AddPropertiesMapper(cloneMapper);
                    }

                    propertySetRecentlyCreated = true;
                }
            }

            // With a non-null argument or a found default this cannot be null, so it is reached
            // only when CreatePropertySet returned null.
            if (_childrenPropertySet == null)
                throw new DEUnexpectedException();
            else if(propertySetRecentlyCreated)
            {
                // Only a set built here is made visible and non-template; a passed-in or default
                // set keeps its flags.
                if(_childrenPropertySet.IsHidden)
                    _childrenPropertySet.IsHidden = false;
                if(_childrenPropertySet.IsTemplate)
                    _childrenPropertySet.IsTemplate = false;
            }

            ListTemplate = listTemplate;

            _listName = listName;
            // If the site already holds an item with this name, GetLegalNameForItem supplies
            // another name, which is then used for both the title and the URL.
            if (_targetSite[_listName] != null)
            {
                _listName = InfoStore.GetLegalNameForItem(typeof(SPS2003List), _targetSite, _listName, true, null);
            }

            _listDescription = listDescription;
            char separator = _targetSite.InfoStore.UrlSeparator;
            if (string.IsNullOrEmpty(listUrl))
            {
                if (!string.IsNullOrEmpty(ListTemplate.RelativePath))
                {
                    int lastBackSlash = ListTemplate.RelativePath.LastIndexOf(separator);

                    _listUrl = _targetSite.Url + separator +
                        (lastBackSlash > 0 ? ListTemplate.RelativePath.Substring(0, lastBackSlash) + separator : "")
                        + SPSUtils.GetValidSPSListName(_listName, _targetSite.InfoStore.ServerVersionNumber);
                }
                else
                {
                    _listUrl = _targetSite.Url + separator + SPSUtils.GetValidSPSListName(_listName, _targetSite.InfoStore.ServerVersionNumber);
                }
            }
            else
            {
                string listTemplatePath = ListTemplate.RelativePath ?? string.Empty;
                int lastSeparator = listTemplatePath.LastIndexOf(separator);
                string listTemplateRelativePath = lastSeparator >= 0 ? listTemplatePath.Substring(0, lastSeparator) + separator : string.Empty;
                // On Wss sites, lists whose full URL is recognised as reports, reusable content or
                // workflow tasks go straight under the site URL with no template folder.
                if (targetSite != null && targetSite is SPS2003Wss)
                {
                    if (SPSUtils.IsUrlOfReportsList(listFullUrl) || SPSUtils.IsUrlOfReusableContent(listFullUrl) || SPSUtils.IsUrlOfWorkflowTasks(listFullUrl))
                        listTemplateRelativePath = string.Empty;
                }
                string newListUrl = listUrl.Substring(listUrl.LastIndexOf(separator) + 1);
                _listUrl = _targetSite.Url + separator + listTemplateRelativePath + newListUrl;
            }
        }

        /// <summary>
        /// Compares the site by reference and the name and URL by string value with the created
        /// list. If any differ, it copies all three and returns true, so callers learn the cached
        /// values were stale.
        /// </summary>
        bool ICreateSPS2003ObjectCommand.Refresh()
        {
            if (_targetSite != this.NewList.Parent || _listName != this.NewList.Name || _listUrl != this.NewList.Url)
            {
                _targetSite = (SPS2003Site)this.NewList.Parent;
                _listName = this.NewList.Name;
                _listUrl = this.NewList.Url;
                return true;
            }
            return false;
        }

        #region CommitItemCommand Members
        public override string Description
        {
            get
            {
                return "Create new List";
            }
        }

        public override CommitCommandType CommandType
        {
            get { return CommitCommandType.Create; }
        }

        /// <summary>
        /// Always reports false, so the command is not run asynchronously.
        /// </summary>
        public override bool CanExecuteAsync
        {
            get { return false; }
        }

        /// <summary>
        /// Creation parameters are taken from the template, except the name, description, URL,
        /// quick launch flag and property set settled in the constructor. The title equals the
        /// name, guid is Guid.Empty, propertySet is null and the list is marked deletable.
        /// </summary>
        protected override bool ConcreteExecute()
        {
            ListCreationParamsStruct creationParams = new ListCreationParamsStruct();
            creationParams.allowMultipleResponses = ListTemplate.AllowMultipleResponses;
            creationParams.automaticallyCreated = ListTemplate.IsAutomaticallyCreated;
            creationParams.baseType = ListTemplate.BaseType;
            creationParams.canListBeDeleted = true;
            creationParams.childrenPropertySet = _childrenPropertySet;
            creationParams.contentApproval = ListTemplate.ContentApproval;
            creationParams.description = _listDescription;
            creationParams.enableMinorVersion = ListTemplate.EnableMinorVersion;
            creationParams.enableQuickLaunch = _quickLaunchDisplayEnabled;
            creationParams.featureId = ListTemplate.FeatureId;
            creationParams.guid = Guid.Empty;
            creationParams.infoStore = _targetSite.InfoStore;
            creationParams.name = _listName;
            creationParams.parent = _targetSite;
            creationParams.requireCheckout = ListTemplate.RequireCheckOut;
            creationParams.serverTemplate = ListTemplate.ServerTemplate;
            creationParams.supportContentType = ListTemplate.SupportContentType;
            creationParams.propertySet = null;
            creationParams.supportFolders = ListTemplate.SupportFolders;
            creationParams.supportsAttachments = ListTemplate.SupportAttachments;
            creationParams.supportsVersions = ListTemplate.SupportVersions;
            creationParams.url = _listUrl;
            creationParams.title = _listName;
            

            NewList = SPS2003List.CreateList(creationParams, ListTemplate.BaseType, ListTemplate.ServerTemplate);
            NewList.MultipleDataList = ListTemplate.MultipleDataList;
            NewList.ContentTypesId = ListTemplate.ContentTypesId;                
            // Points the base command's committed item at the list just created.
            _commitInfoItem = NewList;

            if (SourceItem != null)
                NewList.DeploySource = SourceItem;

            
            // A fresh random GUID is stored on the list, not on this command's OldGuid property.
            // It keys the site's property bag entry that holds the source XML and the mapper XML.
            NewList.OldGuid = Guid.NewGuid();            
            if(NewList.SourceXml != null)
            {
                SourceXmlGenerator sourceXmlGen = NewList.SourceXml;
                sourceXmlGen.RelatedPropertyMapping = this.PropertyMapperXml;
                _targetSite.AddValueToPropertyBagListInfo(this.NewList.OldGuid,sourceXmlGen);
            }

            

			// When the source is a non-catalog list whose parent site is a meeting site, the
			// method returns early and skips both the folder creation and the content type steps
			// below.
			if (SourceItem != null && SourceItem is SPS2003BaseList
				&& ((SPS2003BaseList)SourceItem).GetParentSite().IsMeetingSite && !((SPS2003BaseList)SourceItem).IsCatalog)
			{
				return true;
			}
				
			
			


            // Only document libraries that support folders and are not catalogs, on meeting sites,
            // get a folder named "1" directly under the list URL.
            if (_targetSite.IsMeetingSite && (ListTemplate.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary) &&
                !NewList.IsCatalog && NewList.SupportFolders)
            {
                new SPS2003Folder(NewList, NewList.Url + _targetSite.InfoStore.UrlSeparator+ "1", "1");
            }

            // Content types are copied only when the site is Wss and its store supports content
            // types.
            if (_targetSite.InfoStore.SupportsContentTypes && _targetSite is SPS2003Wss)
            {
                this.NewList.AddContentTypesFromListTemplate(ListTemplate);
            }
            return true;
        }

        /// <summary>
        /// Produces eight positional entries: site id, site type full name, list name, description,
        /// template id or -1, source id or -1, the source store's short type name, and the source
        /// item's full type name. SetProperties reads them by the same indexes.
        /// </summary>
        public override ArrayList GetProperties()
        {
            ArrayList result = new ArrayList(8);
            result.Add(_targetSite.Id.ToString());
            result.Add(_targetSite.GetType().ToString());
            result.Add(NewList.Name);
            result.Add(NewList.Description);
            result.Add(ListTemplate == null ? -1 : ListTemplate.Id);
            result.Add(SourceItem == null ? -1 : SourceItem.Id);
            result.Add(SourceItem == null ? string.Empty : SourceItem.InfoStore.GetType().Name);
            result.Add(SourceItem == null ? string.Empty : SourceItem.GetType().ToString());

            return result;
        }

        /// <summary>
        /// Accepts 7 or 8 entries for a source item; any other count leaves the source unset, and
        /// the description at index 3 is not read. With 7 entries no item type is known, so a null
        /// type goes to the lookup.
        /// </summary>
        public override void SetProperties(ArrayList properties, IItemContainer container)
        {
            int targetSiteId = int.Parse(properties[0].ToString());
            int listTemplateId = int.Parse(properties[4].ToString());
            int sourceItemId = -1;
            string infoStoreType = string.Empty;
            string sourceItemType = string.Empty;
            if (properties.Count == 7)
            {
                sourceItemId = int.Parse(properties[5].ToString());
                infoStoreType = properties[6].ToString();
            }
            else if (properties.Count == 8)
            {
                sourceItemId = int.Parse(properties[5].ToString());
                infoStoreType = properties[6].ToString();
                sourceItemType = properties[7].ToString();
            }

            // The site type is resolved by full name from this command's own assembly, so only
            // site types defined there can be restored.
            Type siteType = GetType().Assembly.GetType(properties[1].ToString());
            _targetSite = (SPS2003Site)container.GetInfoItemByDbId(targetSiteId, siteType);
            _listName = properties[2].ToString();
            // The URL is rebuilt as site URL, separator and name, without any template folder,
            // then the list is found by exact ordinal name match among the site's children.
            _listUrl = _targetSite.Url + _targetSite.InfoStore.UrlSeparator + _listName;

            foreach (InfoItem item in _targetSite)
            {
                if ((item is SPS2003BaseList) && item.Name.CompareTo(_listName) == 0)
                {
                    NewList = (SPS2003BaseList)item;
                    break;
                }
            }

            if (NewList == null)
                throw new DEUnexpectedException("newList");

            // The template id -1 means none was stored; any other id must match one of the site's
            // creatable templates, or an exception is thrown.
            if (listTemplateId != -1)
            {
                foreach (SPS2003ListTemplate listTemplate in _targetSite.GetCreatableLists())
                {
                    if (listTemplate.Id == listTemplateId)
                    {
                        this.ListTemplate = listTemplate;
                        break;
                    }
                }

                if (this.ListTemplate == null)
                    throw new DEUnexpectedException("listTemplate");
            }

            if (sourceItemId != -1)
            {
                InfoStore infoStore = NewList.InfoStore.InfoProject.GetInfoStoreByType(infoStoreType, new InfoStoreLocation());
                Type sourceItemTypeType = null;
                if (!string.IsNullOrEmpty(sourceItemType))
                {
                    sourceItemTypeType = infoStore.GetType().Assembly.GetType(sourceItemType);
                }
                // The source is resolved through the database handler of the project's store of
                // the stored type; the `as` cast gives null when the item is not a
                // CompositeInfoItem.
                this.SourceItem = infoStore.InfoProject.StoresDbHandlers[infoStore].GetInfoItemByDbId(sourceItemId, sourceItemTypeType) as CompositeInfoItem;
            }
            _commitInfoItem = NewList;
            // The base item becomes the list's parent site, which GetParameters checks before
            // adding store details.
            this._infoItem = NewList.Parent;
        }

        /// <summary>
        /// The store type, location and parent URL are added only once _infoItem is set; the name,
        /// template name and property set name follow, so the number of entries varies.
        /// </summary>
        public override ArrayList GetParameters()
        {
            ArrayList parameters = new ArrayList();
            if (_infoItem != null)
            {
                parameters.Add(FirstItem.InfoStore.GetType().ToString());
                parameters.Add(FirstItem.InfoStore.Location.ToString());
                parameters.Add(_infoItem.Url);
            }
            parameters.Add(_listName);
            if (ListTemplate != null)
            {
                parameters.Add(ListTemplate.Name);
            }

            if (_childrenPropertySet != null)
            {
                parameters.Add(_childrenPropertySet.Name);
            }

            return parameters;
        }

        public override LicenseActionDetails GenerateLicenseActionDetails()
        {
            LicenseActionDetails actionDetails = new LicenseActionDetails();
            actionDetails.action = Talnelio.Common.License.ELicenseActions.Create;
            // Sizes are in megabytes, so 1*GB records 1000 as the action size.
            const long GB = 1000; //1000MB = 1GB
            actionDetails.actionSize = 1*GB;
            actionDetails.needToCheckLS = true;
            // The base class adds store details for the created list, so NewList must already be
            // set.
            base.GetInfoStoresDetailsStr(actionDetails, NewList);
            return actionDetails; 

        }
        #endregion

        #region ICreateSPS2003ObjectCommand Members

        /// <summary>
        /// Set by ConcreteExecute or by SetProperties; null before either runs.
        /// </summary>
        public SPS2003BaseList NewList { get; private set; }
        public InfoItem CreatedItem { get { return NewList; } }

        public SPS2003ListTemplate ListTemplate { get; private set; }

        public CompositeInfoItem SourceItem { get; set; }
        /// <summary>
        /// Returns the mapper's XML, or an empty string when no mapper is assigned; ConcreteExecute
        /// stores it with the source XML.
        /// </summary>
        public string PropertyMapperXml
        {
            get
            {
                if (PropertyMapper != null)
                {
                    return PropertyMapper.GetXml();
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        public PropertyMapping PropertyMapper { get; set; }
        
        public Guid OldGuid
        {
            get;
            set;
        }
        #endregion
    }
}

/*
 * Creates a document library under an SPS2003 site and records enough state to rebuild the command
 * later. The constructor fixes the library name, description and URL. ConcreteExecute builds a
 * ListCreationParamsStruct from either a list template or fixed document-library defaults, creates
 * the list, and stores the result in _newDocumentLibrary and _commitInfoItem. GetProperties writes
 * seven values, and SetProperties reads them back by index to find the existing library, template
 * and source item again. Refresh, GetProperties, CreatedItem and GenerateLicenseActionDetails all
 * read _newDocumentLibrary, so either ConcreteExecute or SetProperties must run before them.
 */
using System;
using System.Collections;
using Microsoft.SharePoint.Client;
using CalneNia;
using Talnelio.Common;
using Talnelio.Common.License;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007LicenseService;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;
using Talnelio.DE2.DataAccess;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// Command that creates one document library. It is also exposed through
    /// ICreateSPS2003ObjectCommand so its cached target, name and URL can be resynced with the
    /// created library.
    /// </summary>
    public class CreateSPS2003DocumentLibraryCommand : CommitItemCommand, ICreateSPS2003ObjectCommand
    {
        private SPS2003Site _targetSite = null;
        private string _docLibName = null;
        private readonly string _docLibDescription;
        private readonly bool _enableQuickLaunch;
        private string _docLibUrl = null;
        private readonly InfoItemPropertySet _childrenPropertySet = null;
        private SPS2003DocumentLibrary _newDocumentLibrary = null;
        private SPS2003ListTemplate _listTemplate;
        private CompositeInfoItem _sourceItem;
        private PropertyMapping _propertyMapper;
        /// <summary>
        /// Only read and written through OldGuid; ConcreteExecute gives the new library its own
        /// fresh OldGuid instead of this value.
        /// </summary>
        private Guid _oldGuid;
        /// <summary>
        /// Parameterless constructor leaves every field unset; SetProperties must fill them before
        /// the command is used.
        /// </summary>
        public CreateSPS2003DocumentLibraryCommand()
        {
        }

        /// <summary>
        /// The shorter constructors chain to the full one, defaulting to an empty description, no
        /// child property set, no explicit URL, no template and quick launch enabled.
        /// </summary>
        public CreateSPS2003DocumentLibraryCommand(SPS2003Site targetSite, string docLibName)
            : this(targetSite, docLibName, "")
        {
        }

        public CreateSPS2003DocumentLibraryCommand(SPS2003Site targetSite, string docLibName, string docLibDescription)
            : this(targetSite, docLibName, docLibDescription, null)
        {
        }

        public CreateSPS2003DocumentLibraryCommand(SPS2003Site targetSite, string docLibName,
         string docLibDescription, InfoItemPropertySet childrenPropertySet)
            : this(targetSite, docLibName, docLibDescription, childrenPropertySet, string.Empty)
        {

        }
        public CreateSPS2003DocumentLibraryCommand(SPS2003Site targetSite, string docLibName,
            string docLibDescription, InfoItemPropertySet childrenPropertySet, string explicitUrl)
            : this(targetSite, docLibName, docLibDescription, childrenPropertySet, explicitUrl, null, true)
        {
        }
        public CreateSPS2003DocumentLibraryCommand(SPS2003Site targetSite, string docLibName,
            string docLibDescription, InfoItemPropertySet childrenPropertySet, string explicitUrl,
            SPS2003ListTemplate listTemplate, bool enableQuickLaunch)
            : base(targetSite)
        {
            _enableQuickLaunch = enableQuickLaunch;
            _targetSite = targetSite;
            _docLibName = docLibName;
            _docLibDescription = docLibDescription;
            _listTemplate = listTemplate;
            _childrenPropertySet = childrenPropertySet; 

            // The URL is the site URL, a separator and one of three tails, chosen by whether an
            // explicit URL or a template relative path is given.
            var strSep = _targetSite.InfoStore.UrlSeparator;

            if (string.IsNullOrEmpty(explicitUrl))
            {
                if (listTemplate != null && !string.IsNullOrEmpty(listTemplate.RelativePath))
                {
                    // Keeps the template's folder prefix. For example, a relative path "a/b/c"
                    // with separator "/" gives last = 3, so the URL becomes site + "/" + "a/b/" +
                    // the validated name. A last of 0 or -1 adds no prefix.
                    var last = listTemplate.RelativePath.LastIndexOf(strSep);
                    _docLibUrl = _targetSite.Url + strSep + (last > 0 ? listTemplate.RelativePath.Substring(0, last) + strSep : "") +
                                 SPSUtils.GetValidSPSLibraryName(docLibName, targetSite.InfoStore.ServerVersionNumber);
                }
                else
                {
                    // With no template path, the validated library name goes directly under the
                    // site URL.
                    this._docLibUrl = _targetSite.Url + strSep + SPSUtils.GetValidSPSLibraryName(docLibName, targetSite.InfoStore.ServerVersionNumber);
                }
            }
            else
            {
                // An explicit URL is appended as given and does not pass through
                // GetValidSPSLibraryName, unlike the other two branches.
                this._docLibUrl = _targetSite.Url + strSep + explicitUrl;
            }
        }

        public override string Description
        {
            get { return "Create new Document Library"; }
        }

        public override CommitCommandType CommandType
        {
            get { return CommitCommandType.CREATE_NEW_ITEM; }
        }

        /// <summary>
        /// Creation runs synchronously only.
        /// </summary>
        public override bool CanExecuteAsync { get { return false; } }

        public SPS2003DocumentLibrary NewDocumentLibrary
        {
            get { return _newDocumentLibrary; }
        }

        public SPS2003ListTemplate ListTemplate
        {
            get { return _listTemplate; }
        }

        public CompositeInfoItem SourceItem
        {
            get
            {
                return _sourceItem;
            }
            set
            { this._sourceItem = value; }
        }

        /// <summary>
        /// Returns an empty string when no mapper is set. That string becomes
        /// RelatedPropertyMapping in ConcreteExecute.
        /// </summary>
        public string PropertyMapperXml
        {
            get
            {
                if(_propertyMapper != null)
                {
                    return _propertyMapper.GetXml();
                }
                return String.Empty;
            }
        }

        public PropertyMapping PropertyMapper
        {
            get
            {
                return _propertyMapper;
            }
            set
            {
                _propertyMapper = value;
            }
        }

        public Guid OldGuid
        {
            get { return _oldGuid; }
            set { _oldGuid = value; }
        }

        #region ICreateSPS2003ObjectCommand Members

        /// <summary>
        /// Copies the created library's parent, name and URL back into the cached fields if any of
        /// them differ, and returns true only when a copy happened. It requires _newDocumentLibrary
        /// to be non-null.
        /// </summary>
        bool ICreateSPS2003ObjectCommand.Refresh()
        {
            if (_targetSite != _newDocumentLibrary.Parent || _docLibName != _newDocumentLibrary.Name
                            || _docLibUrl != _newDocumentLibrary.Url)
            {
                _targetSite = (SPS2003Site)_newDocumentLibrary.Parent;
                _docLibName = _newDocumentLibrary.Name;
                _docLibUrl = _newDocumentLibrary.Url;
                return true;
            }

            return false;
        }

        #endregion

        public InfoItem CreatedItem
        {
            get
            {
                return _newDocumentLibrary;
            }
        }

        /// <summary>
        /// Builds the list-creation parameters, creates the library, registers its source XML with
        /// the site, and may add a folder for meeting sites. It always returns true once creation
        /// succeeds.
        /// </summary>
        protected override bool ConcreteExecute()
        {
            ListCreationParamsStruct spsListCreationParamsStruct = default(ListCreationParamsStruct);
            spsListCreationParamsStruct.childrenPropertySet = _childrenPropertySet;
            spsListCreationParamsStruct.description = _docLibDescription;
            // The guid and propertySet are left empty so that CreateList works only from the
            // remaining fields.
            spsListCreationParamsStruct.guid = Guid.Empty;
            spsListCreationParamsStruct.infoStore = _targetSite.InfoStore;
            spsListCreationParamsStruct.name = _docLibName;
            spsListCreationParamsStruct.parent = _targetSite;
            spsListCreationParamsStruct.propertySet = null;
            spsListCreationParamsStruct.url = _docLibUrl;
            spsListCreationParamsStruct.enableQuickLaunch = _enableQuickLaunch;
            spsListCreationParamsStruct.canListBeDeleted = true;
            spsListCreationParamsStruct.automaticallyCreated = false;
            spsListCreationParamsStruct.title = _docLibName;
            // With a template, every list feature comes from the template, including attachment
            // support.
            if(_listTemplate != null)
            {
                spsListCreationParamsStruct.serverTemplate = _listTemplate.ServerTemplate;
                spsListCreationParamsStruct.baseType = _listTemplate.BaseType;
                spsListCreationParamsStruct.contentApproval = _listTemplate.ContentApproval;
                spsListCreationParamsStruct.supportsVersions = _listTemplate.SupportVersions;
                spsListCreationParamsStruct.supportFolders = _listTemplate.SupportFolders;
                spsListCreationParamsStruct.enableMinorVersion = _listTemplate.EnableMinorVersion;
                spsListCreationParamsStruct.supportContentType = _listTemplate.SupportContentType;
                spsListCreationParamsStruct.allowMultipleResponses = _listTemplate.AllowMultipleResponses;
                spsListCreationParamsStruct.featureId = _listTemplate.FeatureId ;
                spsListCreationParamsStruct.requireCheckout = _listTemplate.RequireCheckOut ;
                spsListCreationParamsStruct.supportsAttachments = _listTemplate.SupportAttachments;
            }
            else
            {
                // Without a template, a plain document library is created: folders are on, and
                // versioning, approval, content types, checkout and attachments are off.
                spsListCreationParamsStruct.serverTemplate = (int)ListTemplateType.DocumentLibrary; 
                spsListCreationParamsStruct.baseType = (int)BaseType.DocumentLibrary;
                spsListCreationParamsStruct.supportsAttachments = false;
                spsListCreationParamsStruct.contentApproval = false;
                spsListCreationParamsStruct.supportsVersions = false;
                spsListCreationParamsStruct.supportFolders = true;
                spsListCreationParamsStruct.enableMinorVersion = false;
                spsListCreationParamsStruct.supportContentType = false;
                spsListCreationParamsStruct.allowMultipleResponses = false;
                spsListCreationParamsStruct.featureId = Guid.Empty;
                spsListCreationParamsStruct.requireCheckout = false ;
            }
            // CreateList takes the document-library base type and template type as separate
            // arguments in addition to the struct's own fields.
            _newDocumentLibrary = SPS2003List.CreateList(spsListCreationParamsStruct, (int)BaseType.DocumentLibrary, (int)ListTemplateType.DocumentLibrary) as
                                  SPS2003DocumentLibrary;

            // The created library becomes the commit item that the base command acts on.
            _commitInfoItem = _newDocumentLibrary;
            if(_sourceItem != null )
            {
                (_newDocumentLibrary).DeploySource = _sourceItem;
            }
            // A fresh OldGuid is assigned on every execution and is used as the key under which
            // the source XML is added to the site's property bag.
            _newDocumentLibrary.OldGuid = System.Guid.NewGuid();
            if (_newDocumentLibrary.SourceXml != null)
            {
                var x = _newDocumentLibrary.SourceXml;
                // Attaches the property-mapping XML, or an empty string if there is no mapper,
                // before the XML is stored.
                x.RelatedPropertyMapping = this.PropertyMapperXml;

                _targetSite.AddValueToPropertyBagListInfo(_newDocumentLibrary.OldGuid, x);
              
            }

            // When the source is a non-catalog list from a meeting site, the method returns early,
            // so the meeting-site folder step below is skipped.
            if(_sourceItem != null && _sourceItem is SPS2003BaseList && ((SPS2003BaseList) _sourceItem).GetParentSite().IsMeetingSite && !((SPS2003BaseList) _sourceItem).IsCatalog)
            {
                return true;
            }

            // For a meeting target site, a folder named "1" is created inside a non-catalog
            // library that supports folders, at library URL + separator + "1".
            if (_targetSite.IsMeetingSite&&!_newDocumentLibrary.IsCatalog && _newDocumentLibrary.SupportFolders)
            {
                new SPS2003Folder(_newDocumentLibrary, _newDocumentLibrary.Url + _targetSite.InfoStore.UrlSeparator + "1", "1");
            }
            return true;
        }

        /// <summary>
        /// Writes seven values in an order that SetProperties reads by index: site id, site type,
        /// library name, template id, source id, source store type name and source type. A missing
        /// template or source is written as -1 or an empty string.
        /// </summary>
        public override ArrayList GetProperties()
        {
            return new ArrayList(7) {_targetSite.Id.ToString(), _targetSite.GetType().ToString(),_newDocumentLibrary.Name, 
                _listTemplate == null ? -1 : _listTemplate.Id,
                _sourceItem == null ? -1 : _sourceItem.Id,
                _sourceItem == null ? string.Empty : _sourceItem.InfoStore.GetType().Name,
                _sourceItem == null ? string.Empty : _sourceItem.GetType().ToString()
            };
        }

        /// <summary>
        /// Rebuilds the command from GetProperties output. Entries 0 to 3 are required; entries 4
        /// and 5 are read only when there are six or more values, and entry 6 only when there are
        /// exactly seven.
        /// </summary>
        public override void SetProperties(ArrayList properties, IItemContainer container)
        {
            int parentDbId = int.Parse(properties[0].ToString());
            int templateDbId = int.Parse(properties[3].ToString());
            int sourceItemDbId = -1;
            string sourceItemStoreName = String.Empty;
            string sourceItemTypeName = String.Empty;
            if(properties.Count >= 6)
            {
                sourceItemDbId = int.Parse(properties[4].ToString());
                sourceItemStoreName = properties[5].ToString();
                if(properties.Count == 7)
                {
                    sourceItemTypeName = properties[6].ToString();
                }
            }
         
            System.Type parentType = GetType().Assembly.GetType(properties[1].ToString());
            this._targetSite = (SPS2003Site)container.GetInfoItemByDbId(parentDbId, parentType);
            this._docLibName = properties[2].ToString();
            // The URL is rebuilt from the name alone, so a template prefix or explicit URL from
            // the constructor is not reproduced here.
            this._docLibUrl = _targetSite.Url + this._targetSite.InfoStore.UrlSeparator + _docLibName ;
            // Takes the first child library whose name compares equal to the stored name, and
            // throws if none is found.
            foreach (InfoItem child in this._targetSite)
            {
                if (child is SPS2003DocumentLibrary && child.Name.CompareTo(_docLibName) == 0)
                {
                    this._newDocumentLibrary = (SPS2003DocumentLibrary) child;
                    break;
                }
            }

            if (this._newDocumentLibrary == null)
            {
                throw new DEUnexpectedException("newDocumentLibrary");
            }

            // A template id of -1 means no template. Any other id must match one of the site's
            // creatable lists, or the method throws.
            if (templateDbId != -1)
            {
                foreach (SPS2003ListTemplate template in this._targetSite.GetCreatableLists())
                {
                    if (template.Id == templateDbId)
                    {
                        this._listTemplate = template;
                        break;
                    }
                }

                if (this._listTemplate == null)
                {
                    throw new DEUnexpectedException("listTemplate");
                }
            }
            if(sourceItemDbId != -1)
            {
                // The source store is looked up by its type name among the project's source
                // stores. The stored type name narrows the database lookup when present, and a
                // non-composite result becomes null through the "as" cast.
                InfoStore sourceStore = _newDocumentLibrary.InfoStore.InfoProject.GetInfoStoreByType(sourceItemStoreName, InfoStoreLocation.Source);
                Type sourceItemExactType = null;
                if (!string.IsNullOrEmpty(sourceItemTypeName))
                {
                    sourceItemExactType = sourceStore.GetType().Assembly.GetType(sourceItemTypeName);
                }

                _sourceItem = sourceStore.InfoProject.StoresDbHandlers[sourceStore].GetInfoItemByDbId(sourceItemDbId, sourceItemExactType) as CompositeInfoItem;
            }
            _commitInfoItem = _newDocumentLibrary;
            // The base item is set to the library's parent site, which matches the constructor's
            // base(targetSite).
            base._infoItem = _newDocumentLibrary.Parent;
        }

        /// <summary>
        /// Returns store type, store location and URL of the base item when one is set, followed by
        /// the library name.
        /// </summary>
        public override ArrayList GetParameters() {

            ArrayList param = new ArrayList();
            if (this._infoItem != null) {
                param.Add(this.FirstItem.InfoStore.GetType().ToString());
                param.Add(this.FirstItem.InfoStore.Location.ToString());
                param.Add(this._infoItem.Url);
            }
            param.Add(this._docLibName);
            return param;
        }

        /// <summary>
        /// Reports a CREATE action with a fixed size of 1000 and asks for a license-service check,
        /// using the stores of the created library.
        /// </summary>
        public override LicenseActionDetails GenerateLicenseActionDetails()
        {
            LicenseActionDetails actionDetails = new LicenseActionDetails {
                                                    action = ELicenseActions.CREATE,
                                                    actionSize = (long)1000,
                                                    needToCheckLS = true
                                                    };
            GetInfoStoresDetailsStr(actionDetails, _newDocumentLibrary);

            return actionDetails;
        }
    }
}

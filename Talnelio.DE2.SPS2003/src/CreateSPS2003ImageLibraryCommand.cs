/*
 * Defines a commit command that creates an image library in a SharePoint site. It can start from a
 * list template or from fixed picture-library defaults, and may link to a source item. The
 * constructor checks its input and works out the library URL. ConcreteExecute builds the creation
 * parameters, creates the list, and records source XML in the site's property bag under a fresh
 * GUID. On meeting sites it may also add a default folder. GetProperties and SetProperties write
 * and read a seven-entry list. When restoring, the library, its template and its source item are
 * found again by name or database id.
 */
using System;
using System.Collections;

using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;
using Talnelio.DE2.DataAccess;
using Talnelio.Common.SPS2007LicenseService;
using Talnelio.Common.SPS2003Handler;
using CalneNia;

namespace Talnelio.DE2.SPS2003
{
	/// <summary>
	/// Also implements Refresh so cached site, name and URL can follow the created library.
	/// </summary>
	public class CreateSPS2003ImageLibraryCommand : CommitItemCommand, ICreateSPS2003ObjectCommand
	{
		/// <summary>
		/// Children property set, quick-launch flag and description are fixed in the constructor
		/// and passed to list creation.
		/// </summary>
		readonly InfoItemPropertySet _childrenPropertySet;
		readonly bool _enableQuickLaunch;
		readonly string _imgLibDescription;
		
		string _imglibName;	// Name for the image library
		string _imglibUrl;	// Url for the list
		
		SPS2003ListTemplate _listTemplate;
		SPS2003ImageLibrary _newImageLibrary;
		Guid _oldGuid;
        PropertyMapping _propertyMapper;	// Property mapping 
		CompositeInfoItem _sourceItem;
		SPS2003Site _targetSite;
		

        // Constructors ---------------------------------------------
		public CreateSPS2003ImageLibraryCommand() 
		{}

		/// <summary>
		/// Shorter constructors chain to the full one. The defaults are an empty description, no
		/// children property set, no explicit URL, no template and quick launch enabled.
		/// </summary>
		public CreateSPS2003ImageLibraryCommand(SPS2003Site targetSite,string imgLibName)
			:this(targetSite,imgLibName,"")
		{}

        public CreateSPS2003ImageLibraryCommand(SPS2003Site targetSite, string imgLibName, string imgLibDescription)
			:this(targetSite,imgLibName,imgLibDescription,null)
		{}

		public CreateSPS2003ImageLibraryCommand(SPS2003Site targetSite,string imgLibName,string imgLibDescription, InfoItemPropertySet childrenPropertySet)
			:this(targetSite,imgLibName,imgLibDescription,childrenPropertySet,String.Empty)
		{}

		public CreateSPS2003ImageLibraryCommand(SPS2003Site targetSite,string imgLibName,string imgLibDescription, InfoItemPropertySet childrenPropertySet,string explicitUrl)
			:this(targetSite,imgLibName,imgLibDescription,childrenPropertySet,explicitUrl,null,true)
		{}

        /// <summary>
        /// With a template, quick launch follows the template's setting; without one it defaults to
        /// true.
        /// </summary>
        public CreateSPS2003ImageLibraryCommand(SPS2003Site targetSite, string imgLibName, string imgLibDescription, InfoItemPropertySet childrenPropertySet, string explicitUrl, SPS2003ListTemplate listTemplate)
			: this(targetSite, imgLibName, imgLibDescription, childrenPropertySet, explicitUrl, listTemplate, (listTemplate==null || listTemplate.EnableQuickLaunch)) {}


        public CreateSPS2003ImageLibraryCommand(SPS2003Site targetSite, string imgLibName, string imgLibDescription, InfoItemPropertySet childrenPropertySet, string explicitUrl, SPS2003ListTemplate listTemplate,bool enableQuickLaunch)
			:base(targetSite)
		{
			// Throws at once for a null site, because the URL below reads its InfoStore.
			if(targetSite==null)
				throw new NullReferenceException("targetSite");

			// A null or empty name is rejected because both the URL and the title are built from
			// it.
			if(String.IsNullOrEmpty(imgLibName))
				throw new DEUnexpectedException("imgLibName");

			_enableQuickLaunch = enableQuickLaunch;

			_targetSite = targetSite;
			_imglibName = imgLibName;
			_imgLibDescription = imgLibDescription;
			
			_listTemplate = listTemplate;
			_childrenPropertySet = childrenPropertySet;

            string url;
            char urlSep = _targetSite.InfoStore.UrlSeparator;
			  // An explicit URL always wins and is appended to the site URL.
			  if(String.IsNullOrEmpty(explicitUrl))
			  {			
			    // The template's relative path only changes the URL when it is non-empty.
			    if(listTemplate!=null && !String.IsNullOrEmpty(listTemplate.RelativePath))
				  {
                      // If library is located at a relative path down the hierarchy, token those folderes in the url
                      int slashIndex = listTemplate.RelativePath.LastIndexOf(urlSep);
                      // The folders before the last separator in RelativePath are kept, then the
                      // cleaned library name is added. Example: a path of A, separator, B gives
                      // site URL, separator, A, separator, name. With no separator, or one only at
                      // index 0, just the name is appended.
                      url = _targetSite.Url + urlSep + (slashIndex > 0 ? listTemplate.RelativePath.Substring(0, slashIndex) + urlSep : "") + SPSUtils.GetValidSPSLibraryName(_imglibName, _targetSite.InfoStore.ServerVersionNumber);
				  }
				  else
				  {
					  // Without a template path, the raw name is used in the URL, not the cleaned
					  // one.
					  url = _targetSite.Url + urlSep + _imglibName;
				  }
			  }				
			  else
			  {
				  url = _targetSite.Url + urlSep + explicitUrl;
			  }

			_imglibUrl = url;			
		}

		#region ICommitCommand Members -----------------------------------------------

		///<summary>
		///Tells the user what this  command actually do
		///</summary>
		public override string Description
		{
			get{return "Create new Image Library";}
		}

		public override CommitCommandType CommandType
		{
			get{ return CommitCommandType.CreateList; }
		}

        ///<summary>
        ///If true the user may commit the command using a thread other the the UI
        ///thread,if false,the commit of the command should be done using the UI thread.
        ///</summary>
		public override bool CanExecuteAsync
		{
			get{return false;}
		}

        public CompositeInfoItem SourceItem
        {
            get { return _sourceItem; }
            set { _sourceItem = value; }
        }

        public SPS2003ImageLibrary NewImageLibrary
		{
			get {return _newImageLibrary;}
		}

		public SPS2003ListTemplate ListTemplate
		{
			get{return _listTemplate;}
		}

        public string PropertyMapperXml
        {
            get
            {
                if (_propertyMapper != null)
                {
                    return _propertyMapper.GetXml();
                }

                return String.Empty;
            }
        }

        public PropertyMapping PropertyMapper
        {
            get { return _propertyMapper; }
            set { _propertyMapper = value; }
        }
        public Guid OldGuid
        {
            get { return _oldGuid; }
            set { _oldGuid = value; }
        }

        /// <summary>
        /// Needs _newImageLibrary to be set. Copies the library's current parent, name and URL into
        /// the fields and returns true only if any of them changed.
        /// </summary>
        bool ICreateSPS2003ObjectCommand.Refresh()
        {
            if (_targetSite != _newImageLibrary.Parent
                || _imglibName != _newImageLibrary.Name
                || _imglibUrl != _newImageLibrary.Url)
            {
                _targetSite = (SPS2003Site)_newImageLibrary.Parent;
                _imglibName = _newImageLibrary.Name;
                _imglibUrl = _newImageLibrary.Url;

                return true;
            }

            return false;
        }

        public InfoItem CreatedItem
        {
            get { return _newImageLibrary; }
        }

        // Do the actual work
		protected override bool ConcreteExecute() 
		{
		    // The list GUID is left empty and no property set is given, so both are left to
		    // CreateList. The title is always the library name.
		    ListCreationParamsStruct p = new ListCreationParamsStruct();
			p.childrenPropertySet = _childrenPropertySet;
			p.description= _imgLibDescription;
			p.guid=Guid.Empty;
			p.infoStore=_targetSite.InfoStore;
			p.name=_imglibName;
			p.parent=_targetSite;
			p.propertySet=null;
			p.url=_imglibUrl;
			p.enableQuickLaunch=_enableQuickLaunch;			
            p.automaticallyCreated = false;
            p.canListBeDeleted = true;
            p.title = _imglibName;

			// A template supplies every list flag. Otherwise picture-library defaults apply:
			// folders on; versions, attachments, approval and checkout off.
			if(_listTemplate!=null)
			{
				p.serverTemplate=_listTemplate.ServerTemplate;
				p.baseType=_listTemplate.BaseType;
				p.supportsAttachments=_listTemplate.SupportAttachments;
				p.contentApproval=_listTemplate.ContentApproval;
				p.supportsVersions=_listTemplate.SupportVersions;
				p.supportFolders=_listTemplate.SupportFolders;
				p.enableMinorVersion=_listTemplate.EnableMinorVersion;
				p.supportContentType=_listTemplate.SupportContentType;
				p.allowMultipleResponses=_listTemplate.AllowMultipleResponses;
				p.featureId=_listTemplate.FeatureId;
                p.requireCheckout = _listTemplate.RequireCheckOut;
			}
			else
			{
				p.serverTemplate=(int)SPListTemplateType.PictureLibrary;
				p.baseType=(int)SPBaseType.DocumentLibrary;
				p.supportsAttachments=false;
				p.contentApproval=false;
				p.supportsVersions=false;
				p.supportFolders=true;
				p.enableMinorVersion=false;
				p.supportContentType=false;
				p.allowMultipleResponses=false;
				p.featureId=Guid.Empty;
                p.requireCheckout = false;
			}

			// The cast gives null if CreateList returns anything other than an
			// SPS2003ImageLibrary, and the later member access then throws.
			_newImageLibrary = SPS2003List.CreateList(p, (int)SPBaseType.DocumentLibrary, (int)SPListTemplateType.PictureLibrary) as SPS2003ImageLibrary;
			
			_commitInfoItem = _newImageLibrary;
		    
			if(_sourceItem != null)
			{
				_newImageLibrary.DeploySource = _sourceItem;
			}

            // Save for linkbacks
		    _newImageLibrary.OldGuid = Guid.NewGuid();
            if (_newImageLibrary.SourceXml != null)
            {
                SourceXmlGenerator tmp = _newImageLibrary.SourceXml;
                // PropertyMapperXml is empty when no mapping is set.
                tmp.RelatedPropertyMapping = this.PropertyMapperXml;
                _targetSite.AddValueToPropertyBagListInfo(_newImageLibrary.OldGuid, tmp);
            }

            if (_sourceItem != null && _sourceItem is SPS2003BaseList && ((SPS2003BaseList)_sourceItem).GetParentSite().IsMeetingSite && !((SPS2003BaseList)_sourceItem).IsCatalog)
            {
                // We don't want to create the folder for list from site collection type who has folders.
            }
            else if (_targetSite.IsMeetingSite && !_newImageLibrary.IsCatalog && _newImageLibrary.SupportFolders)
            {
                new SPS2003Folder(_newImageLibrary, _newImageLibrary.Url + _targetSite.InfoStore.UrlSeparator + "1", "1");
            }

		    return true;
		}

		// Save for database persistence
		public override ArrayList GetProperties()
		{
            // Entries: site id, site type, library name, template id or -1, source id or -1,
            // source store type name or empty, source full type name or empty. SetProperties reads
            // them by index.
            return new ArrayList(7) { _targetSite.Id.ToString(),
                                          _targetSite.GetType().ToString(),
                                          _newImageLibrary.Name,
                                          _listTemplate == null ? -1 : _listTemplate.Id,
                                          _sourceItem == null ? -1 : _sourceItem.Id,
                                          _sourceItem == null ? string.Empty : _sourceItem.InfoStore.GetType().Name,
                                          _sourceItem == null ? string.Empty : _sourceItem.GetType().FullName};
		}

        // Restore from database
		public override void SetProperties(ArrayList properties, IItemContainer container)
		{
			int targetSiteId = int.Parse(properties[0].ToString());
            int listTemplateId = int.Parse(properties[3].ToString());
            
            // Read source item's parameters
            int sourceItemId = -1;
            string sourceStore = string.Empty;
            string sourceItemType = string.Empty;
            // Source data is read only when all seven entries are present. A shorter list leaves
            // the source unset.
            if (properties.Count == 7)
            {
                sourceItemId = int.Parse(properties[4].ToString());
                sourceStore = properties[5].ToString();
                sourceItemType = properties[6].ToString();
            }
            
            Type siteType = GetType().Assembly.GetType(properties[1].ToString());

			// Restore parent info
            _targetSite = (SPS2003Site)container.GetInfoItemByDbId(targetSiteId, siteType);
			
            // Restore image library info
            _imglibName = properties[2].ToString();
            // The URL is rebuilt as the site URL, separator and name, without the explicit URL or
            // template path used by the constructor.
            _imglibUrl = _targetSite.Url + _targetSite.InfoStore.UrlSeparator.ToString() + _imglibName;

			// Takes the first child image library whose name compares equal. Unlike the folder
			// command, deleted children are not skipped.
			foreach(InfoItem child in _targetSite)
			{
				if((child is SPS2003ImageLibrary) && child.Name.CompareTo(_imglibName) == 0)
				{
					_newImageLibrary = (SPS2003ImageLibrary)child;
					break;
				}
			}

			if(_newImageLibrary == null)
				throw new DEUnexpectedException("newImageLibrary");

            // A template id of -1 means no template. Otherwise the template must be among the
            // site's creatable lists, or this throws.
            if (listTemplateId != -1)
            {
                foreach (SPS2003ListTemplate lt in _targetSite.GetCreatableLists())
                {
                    if (lt.Id == listTemplateId)
                    {
                        _listTemplate = lt;
                        break;
                    }
                }
                if (_listTemplate == null)
                    throw new DEUnexpectedException("listTemplate");
            }

            // The source item is loaded through the source store's database handler. Its type is
            // resolved from that store's assembly when a type name was saved. The as cast leaves
            // it null if the item is not composite.
            if (sourceItemId != -1)
            {
                InfoStore ss = _newImageLibrary.InfoStore.InfoProject.GetInfoStoreByType(sourceStore, InfoStoreLocation.Source);
                Type itemType = null;
                if (!string.IsNullOrEmpty(sourceItemType))
                {
                    itemType = ss.GetType().Assembly.GetType(sourceItemType);
                }
                _sourceItem = ss.InfoProject.StoresDbHandlers[ss].GetInfoItemByDbId(sourceItemId, itemType) as CompositeInfoItem;
            }

            _commitInfoItem = _newImageLibrary;
			_infoItem = _newImageLibrary.Parent;
		}

		public override ArrayList GetParameters()
		{
			ArrayList param = new ArrayList();

			// Gives four entries when _infoItem is set, otherwise only the library name.
			if(this._infoItem != null)
			{            
				param.Add(this.FirstItem.InfoStore.GetType().ToString());
				param.Add(this.FirstItem.InfoStore.Location.ToString());
				param.Add(this._infoItem.Url);
			}

			param.Add(_imglibName);

			return param;
		}

		// Create action details object for license checking.
		public override LicenseActionDetails GenerateLicenseActionDetails()
		{
		    LicenseActionDetails actionDetails =
		        new LicenseActionDetails
		            {
		                action = Talnelio.Common.License.ELicenseActions.ImageReposCreate,
		                actionSize = 1000,
		                needToCheckLS = true
		            };
		    // Store details are taken from the created library, so this needs a completed execute
		    // or restore.
		    this.GetInfoStoresDetailsStr(actionDetails, _newImageLibrary);

            return actionDetails;
        }	
		#endregion

	}
}

/*
 * Defines a commit command that creates a folder under an existing SharePoint folder, either empty
 * or copied from a source folder. The constructor cleans the requested name and builds the folder
 * URL from it. ConcreteExecute may shorten that name before creating the folder. GetProperties and
 * SetProperties write and read one fixed-order list so a saved command can be rebuilt. After a
 * restore, the created folder is found again by name among the target's children. Refresh keeps
 * the cached parent, name and URL in step with the created folder.
 */
using System;
using System.Collections;

using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;
using Talnelio.DE2.DataAccess;
using Talnelio.DE2.SPS2003.Utilities;
using Talnelio.Common.SPS2007LicenseService;
using Talnelio.Common;

namespace Talnelio.DE2.SPS2003
{
	public class CreateSPS2003FolderCommand : CommitItemCommand, ICreateSPS2003ObjectCommand, ISPOMigrationPackageCommand
	{
		SPS2003Folder		_targetFolder;	    // Where to create the folder
		SPS2003Folder		_newFolder;		    // The new folder that will be created on commit
		CompositeInfoItem	_sourceFolder;		// The source folder to copy properties from
		string				_folderName;		// Name for created folder
		/// <summary>
		/// Always the target URL, the store's separator and _folderName joined together; it is
		/// rebuilt whenever the name changes.
		/// </summary>
		string				_folderUrl;			// Url for created folder
		
        // Constructors ---------------------------------------------
		public CreateSPS2003FolderCommand() 
		{}

		// Works also with folder as parent!!!
		public CreateSPS2003FolderCommand(SPS2003Folder targetFolder, string folderName) : 
			this(targetFolder, folderName, null)
		{}

		// Works also with folder as parent!!!
		public CreateSPS2003FolderCommand(SPS2003Folder targetFolder, string folderName, CompositeInfoItem sourceFolder) 
			: base(targetFolder)
		{
		    _targetFolder = targetFolder;
            // The requested name is cleaned using the blocked extensions of the root item, so
            // RootItem must be an SPS2003VirtualServer or the cast throws.
            _folderName = targetFolder.InfoStore.GetValidSPSFolderName(folderName,((SPS2003VirtualServer)_targetFolder.RootItem).BlockedExtensions);
            _folderUrl = _targetFolder.Url + _targetFolder.InfoStore.UrlSeparator + _folderName;
            _sourceFolder = sourceFolder;
		}

        // ICreateSPS2003ObjectCommand Members --------------------------------------------
        bool ICreateSPS2003ObjectCommand.Refresh()
        {
            // Needs _newFolder to be set by ConcreteExecute or SetProperties first. Returns true
            // only when the folder's parent, name or URL has changed, after copying the new values
            // into the cached fields.
            if (_targetFolder != _newFolder.Parent
                || _folderName != _newFolder.Name
                || _folderUrl != _newFolder.Url)
            {
                _targetFolder = (SPS2003Folder)_newFolder.Parent;
                _folderName = _newFolder.Name;
                _folderUrl = _newFolder.Url;

                return true;
            }

            return false;
        }
		
        #region ICommitCommand Members -----------------------------------------------

		// Description for the user
		public override string Description
		{
			get { return "Create new Folder";}
		}

		public override CommitCommandType CommandType
		{
			get { return CommitCommandType.CreateFolder; }
		}

		
		/// <summary>
		/// False means the commit runs on the UI thread, not a worker thread.
		/// </summary>
		public override bool CanExecuteAsync
		{
			get { return false; }
		}

		// Do the actual work
		protected override bool ConcreteExecute()
		{
			try
			{
			  // The untruncated name is kept so the length test below compares the name as it was
			  // before this method changed it.
			  string _originalFolderName = _folderName;
			  int urlLen = SharepointUrlUtility.GetUrlLengthForValidation(_targetFolder.Url, _folderName);

              // Work around for SPO migration and DB migration (+ not problematic report)
              if ((urlLen > InfoStore.GetMaxAllowedUrlLength(true) || !Talnelio.Common.Options.IsProblematicOnly) && Talnelio.Common.Options.OptionAutoTruncateLongFolders)
              {
                  // The smaller of the two limits wins: a store limit of 128 and an option of 100
                  // give 100, so a 120-character name is shortened.
                  int maxFileNameLength = Math.Min(InfoStore.GetMaxNameLen(typeof(SPS2003Folder), _targetFolder), Talnelio.Common.Options.OptionMaxFileOrFolderNameLength);
                  
                  // A name within the limit is left as is, even when the full URL is too long.
                  if (_originalFolderName.Length > maxFileNameLength)
                  {
                      // After truncation the name is passed through GetLegalNameForItem, which may
                      // change it again; _folderUrl is then rebuilt from the final name.
                      _folderName = FileUtil.TruncateItem(_originalFolderName, true, maxFileNameLength);

                      // _folderName should be truncated from the end (like we do for files)
                      _folderName = InfoStore.GetLegalNameForItem(typeof(SPS2003Folder), _targetFolder, _folderName, true, null);
                      _folderUrl = _targetFolder.Url + _targetFolder.InfoStore.UrlSeparator + _folderName;
                  }
              }

			  // From existing folder
              if (_sourceFolder != null)
              {
                  string sourceExportRoot;
                  // The new folder takes its content and properties from the source folder via
                  // CreateFromSourceFolder.
                  _newFolder = SPS2003Folder.CreateFromSourceFolder(_targetFolder, _folderUrl, _folderName, _sourceFolder, out sourceExportRoot);
              }
				// New empty folder
              else if (_sourceFolder == null)
              {
                  _newFolder = new SPS2003Folder(_targetFolder, _folderUrl, _folderName);

                  // Author and Editor are set to the global credential written as name@domain.
                  string username = string.Format("{0}@{1}", _targetFolder.InfoStore.NetworkConfiguration.GlobalCredentials.UserName, _targetFolder.InfoStore.NetworkConfiguration.GlobalCredentials.Domain);

                  // SharePoint Online expects the claims prefix, so it is added once and never
                  // doubled.
                  if (_targetFolder.InfoStore.InfoStoreType == InfoStoreType.SPS2013Online && !username.StartsWith("i:0#.f|membership|"))
                  {
                      username = "i:0#.f|membership|" + username;
                  }

                  _newFolder.Properties.Add(_newFolder.PropertySet["Author"], username);
                  _newFolder.Properties.Add(_newFolder.PropertySet["Editor"], username);
                  // Title defaults to the folder name, but only if the property set defines Title
                  // and no value was already added.
                  if (_newFolder.PropertySet["Title"] != null && !_newFolder.Properties.ContainsKey(_newFolder.PropertySet["Title"]))
                  {
                      _newFolder.Properties.Add(_newFolder.PropertySet["Title"], _newFolder.Name);
                  }
              }
              else
              {
                  return false;
              }

              SPS2003BaseList parentList = _targetFolder.GetParentList();
			  // The parent list is marked as supporting folders so that the new folder can live in
			  // it.
			  parentList.SupportFolders = true;

			  // The commit item is set only when creation succeeds.
			  _commitInfoItem = _newFolder;
			  return true;
			}
			catch(Exception e)
			{
                // The error is kept on the command and false is returned, so callers see failure
                // through Exception, not a throw.
                Exception = e;
			    return false;
			}
		}

		// Save for persistence
		public override ArrayList GetProperties()
		{
            // Fixed order: target id, target type, folder name, source URL, source version, source
            // store type, package id. SetProperties reads these by index, so both must change
            // together.
            ArrayList properties = new ArrayList(7) { _targetFolder.Id.ToString(), _targetFolder.GetType().ToString(), _newFolder.Name};
		    string sourceUrl = string.Empty;
		    string sourceVersion = string.Empty;
		    string sourceStore = string.Empty;
		    if (_sourceFolder != null)
		    {
		        sourceUrl = _sourceFolder.Url;
           
		        if (_sourceFolder.Version != null)
		        {
		            sourceVersion = _sourceFolder.Version;
		        }

		        sourceStore = _sourceFolder.InfoStore.GetType().Name;
		    }
		    properties.Add(sourceUrl);
		    properties.Add(sourceVersion);
		    properties.Add(sourceStore);
		    properties.Add(PackageId);

            return properties;
		}

		// Restore from database
		public override void SetProperties(ArrayList properties, IItemContainer container)
		{
			int targetFolderId = int.Parse(properties[0].ToString());
            // The type is looked up in this command's own assembly.
            Type folderType = GetType().Assembly.GetType(properties[1].ToString());

            // Restore parent info
            _targetFolder = (SPS2003Folder)container.GetInfoItemByDbId(targetFolderId, folderType);
		    
            // Restore folder info
			_folderName= properties[2].ToString();
			// The URL is rebuilt from the stored name, not saved separately.
			_folderUrl = _targetFolder.Url + _targetFolder.InfoStore.UrlSeparator.ToString() + _folderName;
		    string sourceUrl = properties[3].ToString();
		    // An empty source URL means the folder was created empty, so _sourceFolder stays null.
		    if (!String.IsNullOrEmpty(sourceUrl))
		    {
		        string sourceVersion = properties[4].ToString();
		        string storeType = properties[5].ToString();
		        InfoStore infoStore = _targetFolder.InfoStore.InfoProject.GetInfoStoreByType(storeType, InfoStoreLocation.Source);
		        _sourceFolder = (CompositeInfoItem)infoStore.GetItemByUrlAndVersion(sourceUrl, sourceVersion);
		    }

		    // Takes the first child folder that is not deleted and whose name compares equal. If
		    // there is no match, _newFolder stays null and the check below throws.
		    foreach (InfoItem child in _targetFolder)
			{
				if(child is SPS2003Folder && !child.IsDeleted && child.Name.CompareTo(_folderName) == 0)
				{
					_newFolder = (SPS2003Folder)child;
					break;
				}
			}

			if(_newFolder == null)
				throw new DEUnexpectedException("newFolder");

		    _commitInfoItem = _newFolder;
			// The parent becomes the command's item, which GetParameters uses.
			_infoItem = _newFolder.Parent;

		    PackageId = new Guid(properties[6].ToString());
        }

		/// <summary>
		/// Returns four entries when _infoItem is set (store type, location, parent URL, name),
		/// otherwise only the folder name.
		/// </summary>
		public override ArrayList GetParameters()
		{
			ArrayList param = new ArrayList();

			if(this._infoItem != null)
			{            
				param.Add(this.FirstItem.InfoStore.GetType().ToString());
				param.Add(this.FirstItem.InfoStore.Location.ToString());
				param.Add(this._infoItem.Url);
			}

			param.Add(_folderName);

			return param;
		
		}

		// Create action details object for license checking.
		public override LicenseActionDetails GenerateLicenseActionDetails()
		{
			LicenseActionDetails actionDetails = new LicenseActionDetails();
            actionDetails.action = Talnelio.Common.License.ELicenseActions.CreateFolder;
			actionDetails.needToCheckLS = true;
			actionDetails.actionSize = 500;

			// Store details come from the created folder, so this needs a completed execute or
			// restore.
			this.GetInfoStoresDetailsStr(actionDetails, _newFolder);

			return actionDetails;
		}	
		#endregion

        /// <summary>
        /// Null until ConcreteExecute succeeds or SetProperties runs.
        /// </summary>
        public SPS2003Folder NewFolder
        {
            get { return _newFolder; }
        }
        public InfoItem CreatedItem
        {
            get { return _newFolder; }
        }
        public Guid PackageId { get; set; }
    }
}

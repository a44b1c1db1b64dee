/*
 * Models a folder inside an SPS2003 list as a composite item whose children can only be folders
 * and files. Every constructor ends in one base call, and the SPS identifier is kept in _spsId,
 * where an empty value marks a folder not yet created in SPS. The name and URL setters adjust
 * incoming values against the root virtual server's blocked extensions before handing them to the
 * base class. Several members walk up the Parent chain to the nearest list, site or root site to
 * borrow property sets, users and groups. CreateFromSourceFolder builds a copy by constructing the
 * folder and then mapping the source's property values onto it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.Net3;
using Talnelio.DE2.Common;
using Talnelio.Common.License;
using SPUserCollection = Talnelio.Common.SPS2003Handler.Security.SPUserCollection;
using SPGroupCollection = Talnelio.Common.SPS2003Handler.Security.SPGroupCollection;


namespace Talnelio.DE2.SPS2003
{
	#region SPS2003Folder
	public class SPS2003Folder : CompositeInfoItem
	{

		public SPS2003Folder(CompositeInfoItem parent, string url, string name)
			: this((SPS2003InfoStore)((InfoItem)parent).InfoStore, parent, url, name)
		{
			InfoItemUniqueId = Guid.NewGuid().ToString();
		}

		public SPS2003Folder(CompositeInfoItem parent, string url, string name, CompositeInfoItem source)
			: this((SPS2003InfoStore)((InfoItem)parent).InfoStore, parent, url, name)
		{
			InfoItemUniqueId = Guid.NewGuid().ToString();
			DeploySource = source;
		}

		public SPS2003Folder(CompositeInfoItem parent, Folder folder)
			: this(parent, folder, SPS2003InfoStore.GetFolderPropertySet(parent))
		{
			InfoItemUniqueId = Guid.NewGuid().ToString();
		}

		public SPS2003Folder(CompositeInfoItem parent, Folder folder, InfoItemPropertySet propertySet)
			: this((SPS2003InfoStore)((InfoItem)parent).InfoStore, parent, folder.Url, folder.Name, propertySet)
		{
			// An empty folder Id becomes "-1" rather than staying empty, so IsInSps is true for
			// such a folder.
			if (folder.Id == "")
			{
				_spsId = "-1";
			}
			else
			{
				_spsId = folder.Id;
			}
			if (folder.MetaDataDefaults != null)
				MetaDataDefaults = folder.MetaDataDefaults;

			InfoItemUniqueId = Guid.NewGuid().ToString();
		}

		public SPS2003Folder(string url, string name, string spsId, CompositeInfoItem parent)
			: this(url, name, spsId, parent, null)
		{

		}

		public SPS2003Folder(string url, string name, string spsId, CompositeInfoItem parent, CompositeInfoItem deploySource)
			: this((SPS2003InfoStore)parent.InfoStore, parent, url, name, deploySource)
		{
			_spsId = spsId;
		}

		public SPS2003Folder(SPS2003InfoStore infoStore, CompositeInfoItem parent, string url, string name, InfoItemPropertySet propertySet)
			: this(infoStore, parent, url, name, (CompositeInfoItem)null, propertySet)
		{
		}

		public SPS2003Folder(SPS2003InfoStore infoStore, CompositeInfoItem parent, string url, string name)
			: this(infoStore, parent, url, name, null, SPS2003InfoStore.GetFolderPropertySet(parent))
		{
		}

		public SPS2003Folder(SPS2003InfoStore infoStore, CompositeInfoItem parent, string url, string name, CompositeInfoItem deploySource)
			: this(infoStore, parent, url, name, deploySource, SPS2003InfoStore.GetFolderPropertySet(parent))
		{
		}

		/// <summary>
		/// Empty means the folder has no SPS identifier yet; IsInSps and UrlForOpenCommand depend
		/// on this, and the SpsId setter refuses to set it back to empty.
		/// </summary>
		private string _spsId = "";

		public SPS2003Folder(SPS2003InfoStore infoStore, CompositeInfoItem parent, string url, string name,
		                     CompositeInfoItem deploySource, InfoItemPropertySet propertySet)
			: base(infoStore, parent, url, name, deploySource, propertySet)
		{

		}

		public SPS2003InfoStore InfoStore
		{
			get { return (SPS2003InfoStore)_infoStore; }
		}

		protected override void CalcUrlByName()
		{
			// Lists keep their own URL, so only folders rebuild theirs as parent URL, then the
			// store's separator, then the name; for example, parent URL P and name "A" give P +
			// separator + "A".
			if (this is SPS2003BaseList) return;
			_url = Parent.Url + _infoStore.UrlSeparator + _name;
			RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "Url"));

		}

		protected override void SetName(string name)
		{
			// On an SPS2003 store that is not the target, the name is taken as given; only
			// target-side names are checked and cleaned.
			if (InfoStore.InfoStoreType == InfoStoreType.SPS2003 && !_infoStore.IsTarget)
			{
				base.SetName(name);
				return;
			}

			// The comparison is case-sensitive, so a change only in letter case still goes
			// through.
			if (String.Compare(_name, name, false) == 0) return;
			string newName = name;
			// The exact type check makes subclasses such as lists skip the blocked-extension
			// cleanup; Parent.RootItem must be an SPS2003VirtualServer for the cast to work.
			if (this.GetType() == typeof (SPS2003Folder))
			{
				newName = InfoStore.GetValidSPSFolderName(name, ((SPS2003VirtualServer)Parent.RootItem).BlockedExtensions);
			}
			base.SetName(newName);
		}

		protected override void SetUrl(string url)
		{
			// The comparison happens before trimming, so a URL that differs only by surrounding
			// spaces is still processed.
			if (String.Compare(_url, url, false) == 0)
				return;
			url = url.Trim();
			string newUrl = url.ToLowerInvariant();
			// Each invalid ending found in the lower-cased URL appends one underscore to both
			// copies; because newUrl grows as the loop runs, each later ending is tested against
			// the already extended text.
			if (this.GetType() == typeof (SPS2003Folder))
			{
				foreach (string ff in Talnelio.Common.SPS2003Handler.Constants.SPSFoldersInvalidEndings)
				{
					if (newUrl.EndsWith(ff))
					{
						newUrl += "_";
						url += "_";
					}
				}
			}

			// Under a global site template the blocked-extension check is skipped; elsewhere at
			// most one underscore is added, matched without regard to case: with blocked extension
			// "exe" (turned into ".exe"), "tools.EXE" becomes "tools.EXE_".
			if (!(Parent is SPS2003GlobalSiteTemplate))
			{

				foreach (string blockedExtension in ((SPS2003VirtualServer) Parent.RootItem).BlockedExtensions)
				{
					string blockedExtensionWithDot = blockedExtension.StartsWith(".")
					                                 	? blockedExtension
					                                 	: "." + blockedExtension;

					if ((url.Trim()).EndsWith(blockedExtensionWithDot, StringComparison.InvariantCultureIgnoreCase))
					{
						url += "_";
						break;
					}
				}

			}


			base.SetUrl(url);
		}

		
		/// <summary>
		/// Returns the first children property set.
		/// </summary>
		/// <remarks>
		/// All folders have only one property sets.
		/// </remarks>
		public virtual InfoItemPropertySet ChildrenPropertySet
		{
			set 
			{
				
			}
			get
			{
				return this.ChildrenPropertySets[0];
			}
		}

		
		public override string DisplayName
		{
			get
			{
				return this.Name;
			}
		}

		
		/// <summary>
		/// Folders own no property sets: the walk starts at the parent and climbs until it reaches
		/// a list, whose sets are returned, so the folder must sit somewhere below a list.
		/// </summary>
		public override InfoItemPropertySetCollection ChildrenPropertySets
		{
			get
			{
				CompositeInfoItem item = this.Parent;
				while (!(item is SPS2003BaseList))
				{
					item = item.Parent;
				}
				return item.ChildrenPropertySets;
			}
		}

		
		protected override bool IsValidChildItemTypes(Type type)
		{
			if (type == typeof(SPS2003Folder) || type == typeof(SPS2003File))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// The add is refused only when a same-named child has, somewhere in its PrevVersion chain,
		/// the same Version and neither item is deleted: if "a.doc" version 2 exists with an
		/// earlier version 1, another "a.doc" version 1 fails, while version 3 or a deleted item
		/// passes.
		/// </summary>
		protected override bool CanAdd(InfoItem item)
		{
			Type childType = item.GetType();
			if (!IsValidChildItemTypes(childType)) return false;

			// A child with a null name skips the duplicate check and is accepted once its type is
			// valid.
			if (item.Name != null)
			{
				InfoItem sameName;
				_nameToChild.TryGetValue(GetNameForHash(item.Name), out sameName);

				while (sameName != null)
				{
					if (item.Version == sameName.Version && !item.IsDeleted && !sameName.IsDeleted)
						return false;
					sameName = sameName.PrevVersion;
				}
			}

			return true;
		}

		public override bool CanAcceptCopyOfItem(InfoItem item)
		{
			// Only target-side, non-broken folders take copies; source-side ones refuse.
			if (InfoStore.Location == InfoStoreLocation.Source || IsBroken) return false;
			// The target's parent list decides: isNotJustData is true for document libraries, and
			// listSupportsFolders controls whether folder copies are allowed.
			SPS2003BaseList listToAdd = GetParentList();
			bool isNotJustData = listToAdd.BaseType == (int)SPBaseType.DocumentLibrary;
			bool listSupportsFolders = listToAdd.CanSupportFolders;

			// For items from an SPS2003 store, sites and area listings are refused; a file is
			// taken when its list is compatible with this one, or when it comes from an area
			// listing into a list that is not a document library; a folder also needs a list that
			// supports folders.
			if (item.InfoStore is SPS2003InfoStore)
			{
				if (item is SPS2003Site || item is SPS2003AreaListing)
				{
					return false;
				}

				SPS2003BaseList itemList;
				if (item is SPS2003File)
					itemList = ((SPS2003File) item).GetParentList();
				else
					itemList = ((SPS2003Folder) item).GetParentList();

				if (item is SPS2003File && listToAdd.IsCompatibleList(itemList))
					return true;

				if (item is SPS2003File && (itemList is SPS2003AreaListing) && listToAdd.BaseType != (int)SPBaseType.DocumentLibrary)
					return true;

				if ((item is SPS2003Folder) && listSupportsFolders && listToAdd.IsCompatibleList(itemList))
					return true;
			}
			else
			{
				// For items from any other store, plain items whose source name is a valid SPS2003
				// file name are taken, data items only when the list is not a document library,
				// and composite items whenever the list supports folders.
				if (!(item is CompositeInfoItem) && !item.IsDataItem && _infoStore.IsValidName(typeof(SPS2003File), item.SourceItem.Name))
				{
					return true;
				}
				else if (!(item is CompositeInfoItem) && item.IsDataItem && !isNotJustData)
				{
					return true;
				}

				if (item is CompositeInfoItem && listSupportsFolders)
				{
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// Retruns upper level parent list
		/// </summary>
		public virtual SPS2003BaseList GetParentList()
		{
			// The walk starts from the parent, so a list calling this gets the list above it, not
			// itself; the folder has to sit below a list.
			CompositeInfoItem parent = this.Parent;
			while (!(parent is SPS2003BaseList))
			{
				parent = parent.Parent;
			}

			return parent as SPS2003BaseList;
		}


		public SPS2003Site GetParentSite()
		{
			// The site is the direct parent of the parent list; the cast expects that list to sit
			// straight under an SPS2003Site.
			return ((SPS2003Site)((InfoItem) this.GetParentList()).Parent);
		}

		public string SpsId
		{
			get { return _spsId; }
			set
			{
				// An empty ID is rejected, so once this setter has made IsInSps true it cannot
				// make it false again; null does not hit this check.
				if (value == "")
				{
					throw new ArgumentException("value");
				}
				_spsId = value;
				RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "spsId"));
			}
		}

		public List<MetaDataDefaults> MetaDataDefaults { get; set; }

        public int? ItemsInTarget { get; set; }

        public virtual bool IsInSps
		{
			get
			{
				return !string.IsNullOrEmpty(_spsId);
			}
		}

		public override string UrlForOpenCommand
		{
			get
			{
				if (this.IsInSps)
				{
					return base.UrlForOpenCommand;
				}
				// A folder not yet in SPS has no URL to open, so it returns null.
				return null;
			}
		}

		
		/// <summary>
		/// Lets us to use parent users and groups.
		/// </summary>
		public SPUserCollection Users
		{
			get
			{
				return GetRootSite().GetSpsUsers();
			}
		}

		
		/// <summary>
		/// Lets us to use parent users and groups.
		/// </summary>
		public SPGroupCollection Groups
		{
			get
			{
				return GetRootSite().GetSpsGroups();
			}
		}

		protected ISPS2003RootSite GetRootSite()
		{
			// The walk starts with the folder itself and climbs until an ISPS2003RootSite is
			// found; Users and Groups go through it, so folders under the same root share that
			// root's cached collections.
			InfoItem target = this;
			while (!(target is ISPS2003RootSite))
			{
				target = target.Parent;
			}
			return (ISPS2003RootSite)target;
		}

		/// <summary>
		/// Builds a target folder under targetFolder with sourceFolder as its deploy source, then
		/// copies the mapped property values; errorMessage lists each failed property on its own
		/// line, or stays empty.
		/// </summary>
		internal static SPS2003Folder CreateFromSourceFolder(SPS2003Folder targetFolder, string folderUrl,
		                                                     string folderName, CompositeInfoItem sourceFolder, out string errorMessage)
		{
			SPS2003Folder folder = new SPS2003Folder(targetFolder, folderUrl, folderName, sourceFolder);
			folder.MappingFromSourceItem(sourceFolder, out errorMessage);
			return folder;
		}

		private void MappingFromSourceItem(CompositeInfoItem sourceFolder, out string errorMessage)
		{
			errorMessage = "";
			if (sourceFolder == null)
			{
				throw new DEUnexpectedException("sourceFolder");
			}
			// Properties are cleared and reset to defaults before mapping, so any property the
			// mapping does not fill keeps its default instead of an old value.
			Properties.Clear();

			InitializeDefaultValues();

			// A configured mapper between the two property sets wins; otherwise a default mapping
			// is built.
			PropertyMapping mapping =
				_infoStore.GetPropertyMapper(sourceFolder.PropertySet, PropertySet) ??
				_infoStore.CreateDefaultPropertyMapping(sourceFolder.PropertySet, PropertySet);

			var failedProps = new Dictionary<InfoItemProperty, string>();
			
			MapPropertyValues(mapping, sourceFolder.Properties, false, out failedProps);
			if (failedProps.Count > 0)
			{
				foreach (var p in failedProps)
				{
					errorMessage += p.Value + "\r\n";
				}
			}
			// A single "All" notification covers every property changed above.
			RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "All"));
		}

		public void SetNewPropertySet(InfoItemPropertySet newPropertySet)
		{
			// Maps the current values from the present property set into newPropertySet, reusing a
			// configured mapper when one exists.
			PropertyMapping mapping =
				InfoStore.GetPropertyMapper(PropertySet, newPropertySet) ??
				InfoStore.CreateDefaultPropertyMapping(PropertySet, newPropertySet);

			UpdateProperties(newPropertySet, mapping, true);
		}

		protected override CalneNia.SourceXmlGenerator GetSourceXml()
		{
			// The list GUID and web URL fall back to Guid.Empty and an empty string when no parent
			// list or site is found.
			Guid listID = Guid.Empty;
			string webURL = string.Empty;

			SPS2003BaseList list = this.GetParentList();
			if (list != null)
			{
				listID = list.Guid;
				SPS2003Site site = list.GetParentSite();
				if (site != null)
				{
					webURL = site.Url;
				}
			}

			return new CalneNia.SPS2003FolderSourceXmlGenerator(InfoStore.InfoStoreType.ToString(), listID, webURL, SpsId);
		}

		public override bool SupportsAssignFolderMetadata
		{
			get
			{
				return true;
			}
		}
	}
	#endregion
	
}

/*
 * Supplies the tree, grid and menu presentation shared by the XML-based stores. Image list setup
 * adds folder, open-folder and root icons plus a filter overlay. File icons are added lazily, one
 * per extension, from the system icon and cached by extension. Item text shows deployed counts
 * over totals, switching to filtered totals in square brackets when filtering applies, and
 * tooltips gather title, URL, modified time, deploy targets and filter. Toolbar and menu commands
 * come from the store's export command and depend on whether the store is a source or a target.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Text;

using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.BusinessLogic.Security.Commands;
using Talnelio.DE2.GUI;
using Talnelio.DE2.XmlStore.Commands;
using Talnelio.DE2.XmlStore.Systems;

using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Security;

namespace Talnelio.DE2.XmlStore
{
	public class XmlInfoStoreVisualManager : InfoStoreVisualManager
	{
		/// <summary>
		/// Maps an extension, possibly empty, to the image list index added for it; entries are
		/// never removed, so each extension adds one image at most.
		/// </summary>
		private readonly Dictionary<string,int> _fileExtToImageIndex = new Dictionary<string,int>();
		/// <summary>
		/// These folder icon indices are valid only after InitializeImageList has run; they read
		/// Count - 1 right after each add.
		/// </summary>
		private int _dirIconIndex;
		private int _openDirIconIndex;
		private int _rootDirIconIndex;

		public XmlInfoStoreVisualManager(XmlInfoStore infoStore) : base(infoStore) {}

		protected override void InitializeImageList()
		{
			base.InitializeImageList();
	
			// Add a directory icon
			Bitmap bmp = EmbeddedResourcesManager.GetBitmap(this.GetType(), "xp folder closed");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_dirIconIndex = _imageList.Images.Count - 1;

			bmp = EmbeddedResourcesManager.GetBitmap(this.GetType(), "xp folder open");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_openDirIconIndex = _imageList.Images.Count - 1;
			
            bmp = EmbeddedResourcesManager.GetBitmap(this.GetType(), "XmlRoot");
            _imageList.Images.Add(bmp, Color.Fuchsia);
            _rootDirIconIndex = _imageList.Images.Count - 1;

			// Set filtered overlay icon 
			bmp = EmbeddedResourcesManager.GetBitmap(this.GetType(), "filtered");
			// The filter overlay is registered in its own overlay slot rather than as a normal
			// icon.
			SetImageListOverlayImage(bmp, Color.Fuchsia , 2);
		}

		public override int GetImageListOverlay(InfoItem item)
		{
			var ind = base.GetImageListOverlay(item);
			
			// Remove the filter icon from the root folder
			if (item is XmlRootFolder && ind == 4) {
				return 0;
            }

			return ind;
		}

		public override int GetImageListIcon(InfoItem item)
		{
            // The root test sits inside the composite branch, so it applies only when the root is
            // also a composite item.
            if (item is CompositeInfoItem)
			{
				// If it is the root - return the root folder icon
                if (item is XmlRootFolder)
                    return  _rootDirIconIndex;

                // We're folder
				return _dirIconIndex;
			}
			else if (item is XmlFile)
			{
				// Files get an icon chosen by the extension of their open URL; other leaf items
				// get the icon for an empty extension.
				return GetFileImageIndex(item.UrlForOpenCommand);
			}
			else
				return GetFileImageIndex("");
		}

		public override int GetSelectedImageListIcon(InfoItem item)
		{
			// Only non-root folders switch to the open-folder icon when selected.
			if (item is CompositeInfoItem && !(item is XmlRootFolder))
				return _openDirIconIndex;
			else
				return GetImageListIcon(item);
		}

		protected int GetFileImageIndex(string url)
		{
			if (url == null)
				url = "";

			string ext;
			try {
				// Path.GetExtension can throw on characters that are invalid in paths; the retry
				// uses a file-system-safe form of the URL.
				ext = Path.GetExtension(url);
			} catch {
				ext = Path.GetExtension(FileUtil.GetValidFileSystemName(url));
			}
			if (ext == null)
				ext = string.Empty;

			int indx;
			if (!_fileExtToImageIndex.TryGetValue(ext, out indx)) {
				// With no extension, the whole URL is passed to GetSysIcon. The default dictionary
				// compares keys case-sensitively, so ".PDF" and ".pdf" each get their own image.
				_imageList.Images.Add(this.GetSysIcon(ext.Length > 0 ? ext : url, false));
				indx = _imageList.Images.Count - 1;
				_fileExtToImageIndex.Add(ext, indx);
			}

			return indx;
		}

		// from InfoStoreVisualManager
		protected override Image GetCommandToolBarImage(Type cmdType)
		{
			// Several command types share the "Load TDX" image, every export wizard subclass gets
			// "Export", and unknown types get null.
			if (cmdType == typeof(StartFilterCommand))
				return EmbeddedResourcesManager.GetBitmap(this.GetType(), "filter");
            if (cmdType == typeof(StartLoadXmlFileCommand))
                return EmbeddedResourcesManager.GetBitmap(this.GetType(), "Load TDX");
            if (cmdType == typeof(StartDeltaMigrationCommand))
                return EmbeddedResourcesManager.GetBitmap(this.GetType(), "Load TDX");
            if (cmdType.IsSubclassOf(typeof(StartGenericExportWizardCommand)))
				return EmbeddedResourcesManager.GetBitmap(this.GetType(), "Export");
            if (cmdType == typeof(LoadGlobalAclMappingCommand))
                return EmbeddedResourcesManager.GetBitmap(this.GetType(), "Load TDX");
 
			return null;
		}

		public override Image GetTabImage()
		{
			var infoStoreType = this._infoStore.InfoStoreType;
			// Content Server uses the SPS2001 tab image; the resource name is "tabImage" followed
			// by the store type's string form.
			if (this._infoStore.InfoStoreType.Equals(InfoStoreType.ContentServer))
				infoStoreType = InfoStoreType.SPS2001;
            if (this._infoStore.InfoStoreType.Equals(InfoStoreType.DocumentumCloud))
            infoStoreType = InfoStoreType.DocumentumCloud; 

			// Wraps the resource in a new Bitmap, so the caller gets its own object.
			return new Bitmap(EmbeddedResourcesManager.GetBitmap(this.GetType(), "tabImage" + infoStoreType));
		}

		protected override string GetCommandToolBarText(Type cmdType)
		{
			if (cmdType == typeof(StartLoadXmlFileCommand))
				return "Load";

            // Two export commands are recognized by class name; any other export wizard subclass
            // reads "Export".
            if (cmdType.IsSubclassOf(typeof(StartGenericExportWizardCommand)))
            {
                if (cmdType.Name == "ConfluenceCloudStartExportCommand")
                    return "Export Cloud";
                if (cmdType.Name == "ConfluenceStartExportCommand")
                    return "Export On-Premise";
				return "Export";
            }

            if (cmdType == typeof(StartDeltaMigrationCommand))
                return "Delta Deployment";

            if (cmdType == typeof(LoadGlobalAclMappingCommand))
                return "Global ACL";
			
			return string.Empty;
		}

		protected override Type[] GetToolBarCommandTypes()
		{
			// The export command comes from the concrete store, so each XML store shows its own
			// exporter.
			return new Type[]{
				((XmlInfoStore)_infoStore).ExportStartCommand,
				typeof(StartLoadXmlFileCommand),
				typeof(StartFilterCommand),
                typeof(LoadGlobalAclMappingCommand),
                typeof(StartDeltaMigrationCommand)
			};
		}

		public override string GetItemTreeText(InfoItem item)
		{
			StringBuilder text = new StringBuilder(item.DisplayName);
			if (item is CompositeInfoItem)
			{
				CompositeInfoItem compoundItem = (CompositeInfoItem)item;
				InfoStoreFilter filter = this.InfoStore.GetFilter(compoundItem);
				// && binds tighter than ||, so the item counts as filtered when a non-empty filter
				// exists, or when the filtered descendant count is non-zero and differs from the
				// total. Example: 12 of 40 filtered, 5 deployed, and 1 of 3 filtered folders
				// deployed gives "Name [5/12 , 1/3]".
				if (filter != null && !filter.IsEmpty || compoundItem.NumFilteredDescendants != compoundItem.NumDescendants && compoundItem.NumFilteredDescendants != 0)
				{
					// Item is filtered
					text.Append(" [" + compoundItem.NumDeployedDescendants.ToString() + "/" + compoundItem.NumFilteredDescendants.ToString());
					text.Append(" , " + compoundItem.NumDeployedComposite.ToString() + "/" + compoundItem.NumFilteredComposites.ToString() + "]");
				}
				else
				{
					text.Append(" (" + compoundItem.NumDeployedDescendants.ToString() + "/" + compoundItem.NumDescendants.ToString());
					text.Append(" , " + compoundItem.NumDeployedComposite.ToString() + "/" + compoundItem.NumComposites.ToString() + ")");
				}
			}

			return text.ToString();
		}

		public override string GetItemTreeToolTip(InfoItem item)
		{
			// No special feature for file items
			if (!(item is CompositeInfoItem))
				return "";

			return this.GetItemToolTip(item);
		}

		public override string GetItemToolTip(InfoItem item)
		{
			int numDescendants = 0;
			int numDeployedDescendants = 0;
			string modified = "";

			// Find Title
			string title = item.Properties["urn:schemas-microsoft-com:office:office#Title"] != null ? item.Properties["urn:schemas-microsoft-com:office:office#Title"].ToString() : item.DisplayName;

			StringBuilder tooltip = new StringBuilder("Title: " + title);
			tooltip.Append("\nURL: " + item.Url);

			// Each item kind keeps its modified time under a different property name; an empty
			// result means no line is added.
			if (item is XmlFolder) {
				if (item.Properties["timeModified"] != null)
				{
					modified = item.Properties["timeModified"].ToString();
				}
			}
			else if (item is XmlFile) {
				if (item.Properties["DAV:getlastmodified"] != null)
				{
					modified = item.Properties["DAV:getlastmodified"].ToString();
				}
			}
			else {
				if (item.Properties["Modified"] != null)
				{
					modified = item.Properties["Modified"].ToString();
				}
			}


			if (item is CompositeInfoItem)
			{
				numDescendants = ((CompositeInfoItem)item).NumDescendants;
				numDeployedDescendants = ((CompositeInfoItem)item).NumDeployedDescendants;
			}
			
			if (!string.IsNullOrEmpty(modified))
				tooltip.Append("\nModified: " + modified);

			// Is this item a managed deploy-target?
			if (item.DeployTargets == null && numDescendants > 0)
			{
				// Shown only when DeployTargets is null; a non-null but empty list shows neither
				// this line nor the deployed block.
				tooltip.Append("\nThis item contains " + numDescendants.ToString() + " items");
			}

			// Has this item been deployed
			if (item.DeployTargets != null && item.DeployTargets.Count > 0)
			{
				if (numDescendants > 0)
					tooltip.Append("\n" + numDeployedDescendants.ToString() + " of " + numDescendants.ToString() + " items deployed");

				tooltip.Append("\nDeployed to");
				// A single target stays on the same line; several targets each get their own line
				// after a blank line.
				if (item.DeployTargets.Count == 1)
				{
					tooltip.Append(": " + item.DeployTargets[0].Url);
				}
				else
				{
					tooltip.Append(":\n");
					foreach (InfoItem t in item.DeployTargets)
						tooltip.Append("\n" + t.Url);
				}
			}

			if (item is CompositeInfoItem)
			{
				InfoStoreFilter filter = _infoStore.GetFilter((CompositeInfoItem)item);
				if (filter != null && !filter.IsEmpty)
				{
					string filterStr = filter.ToString();
					// A filter longer than 70 characters is cut to its first 70 and ends with
					// "...".
					if (filterStr.Length > 70)
						filterStr = filterStr.Substring(0, 70) + "...";
					tooltip.Append("\nFilter: " + filterStr);
				}
			}

			return tooltip.ToString();
		}

		public override string GetItemGridToolTip(InfoItem item)
		{
			return this.GetItemToolTip(item);
		}

		protected override bool ConfirmDeleteItem(InfoItemCollection items)
		{
			// Deletion goes to the base confirmation only when the first selected item is the
			// root; anything else returns false without asking.
			return items[0] is XmlRootFolder && base.ConfirmDeleteItem(items);
		}

		public override ListDictionary GetCommands()
		{
			// ListDictionary keeps insertion order, and Add throws on a duplicate key, which is
			// why each separator key carries its own number.
			ListDictionary commands = new ListDictionary();
			
			commands.Add("E&xport " + _infoStore.Title + " to TDX", new CommandInstance(((XmlInfoStore)_infoStore).ExportStartCommand));
			commands.Add("&Load " + _infoStore.Title + " TDX", new CommandInstance(typeof(StartLoadXmlFileCommand)));
			commands.Add("Export ACL", new CommandInstance(typeof(LoadGlobalAclMappingCommand)));
			
			// Filter, property set, delta deployment and folder metadata commands appear only for
			// stores that are not targets.
			if (this._infoStore.Location != InfoStoreLocation.Target)
			{
				commands.Add("&Filter", new CommandInstance(typeof(StartFilterCommand)));
				commands.Add("separator2", null);

				commands.Add("View Property Se&t", new CommandInstance(typeof(StartNavigateToPropertySetCommand)));
				commands.Add("separator3", null);

                commands.Add("&Delta Deployment", new CommandInstance(typeof(Talnelio.DE2.XmlStore.Commands.StartDeltaMigrationCommand)));

				if (this.InfoStore.SupportsAssignFolderMetadata)
				{
					commands.Add("Assign Folders &Metadata", new CommandInstance(typeof(AssignFolderMetadataCommand)));
					commands.Add("separator4", null);
				}
			}

			commands.Add("&Connection Options", new CommandInstance(typeof(StartSetConnectionOptions)));
			
			commands.Add("Security", new CommandInstance(typeof(StartAlwaysAvailableIfOneItemSelectedDummyCommand)));
			// A source store only views permissions; stores at other locations edit them.
			if (this.InfoStore.Location == InfoStoreLocation.Source)
				commands.Add("Security\\View Permissions", new CommandInstance(typeof(StartManageSecurityCommand)));
			else
				commands.Add("Security\\Edit Permissions", new CommandInstance(typeof(StartManageSecurityCommand)));
			

			if (this.InfoStore.Location == InfoStoreLocation.Source)
			{
				commands.Add("Security\\Edit Roles", new CommandInstance(typeof(StartEditRolesCommand)));
			}
			else
			{
				commands.Add("Security\\Mappings", new CommandInstance(typeof(StartEditRolesCommand)));
				// Stores that are not sources get a commit command labelled with the store type
				// name.
				commands.Add("Commit to &" + _infoStore.InfoStoreType.ToString(), new CommandInstance(typeof(StartCommitToXmlCommand)));
			}

			// In menu text "&&" shows a literal ampersand instead of marking an access key.
			commands.Add("Security\\Edit Users && Groups", new CommandInstance(typeof(StartManageSecurityEntitiesCommand)));
			commands.Add("Security\\&View Users roles", new CommandInstance(typeof(StartUsersRolesReportCommand)));
			commands.Add("Security\\&View Users permissions", new CommandInstance(typeof(StartItemPermissionReportCommand)));

			commands.Add("Security\\Import/Export role definitions", new CommandInstance(typeof(StartImportExportRoleDefinitions)));

			commands.Add("Security only Migration", new CommandInstance(typeof(StartAlwaysAvailableIfOneItemSelectedDummyCommand)));
			commands.Add("Security only Migration\\Overwrite All", new CommandInstance(typeof(StartOverWriteAllEntryCommand)));
			commands.Add("Security only Migration\\Overwrite Mapped", new CommandInstance(typeof(StartOverwriteMappedEntityCommand)));

			return commands;
		}

		public override string MenuItemText
		{
			// The menu text is the store's title, so each concrete store shows its own name.
			get { return this._infoStore.Title; }
		}
	}
}

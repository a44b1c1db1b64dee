/*
 * Supplies the file-system store's visuals: tree and grid text, tooltips, icons, toolbar buttons
 * and the context-menu command list. InitializeImageList appends three folder bitmaps after the
 * base images and records their indexes, so the icon getters depend on it having run first. File
 * icons are added lazily: GetFileImageIndex fetches a system icon once per extension and caches
 * its index, so the image list only grows. Menu entries vary with the store's Location, and tree
 * text and tooltips read descendant counts and the store's filter for composite items.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text;

using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;
using Talnelio.Common;
using Talnelio.DE2.FileSystem.Commands;
using Talnelio.Common.Commands;

namespace Talnelio.DE2.FileSystem
{
	public class FileSystemInfoStoreVisualManager : InfoStoreVisualManager
	{
		/// <summary>
		/// Image list indexes of the folder icons; they stay 0 until InitializeImageList sets each
		/// one from the list's count right after its Add.
		/// </summary>
		private int _dirIconIndex = 0;
		private int _openDirIconIndex = 0;
		private int _rootDirIconIndex = 0;
		/// <summary>
		/// Maps an extension as Path.GetExtension returns it (leading dot, or empty) to the image
		/// list index of its icon; the default comparer makes '.TXT' and '.txt' separate keys.
		/// </summary>
		private readonly Dictionary<string, int> _fileExtToImageIndex = new Dictionary<string, int>();
		
		public FileSystemInfoStoreVisualManager(FileSystemInfoStore infoStore) : base(infoStore)
		{
		}
		
		protected override void InitializeImageList()
		{
			// Base images come first, so each folder index is Count - 1 read right after its own
			// Add; inserting another Add before that read would record the wrong slot. Fuchsia
			// marks transparent pixels.
			base.InitializeImageList();
			// New folder icons
			Bitmap bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "xp folder closed");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_dirIconIndex = _imageList.Images.Count - 1;
			
			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "xp folder open");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_openDirIconIndex = _imageList.Images.Count - 1;
			
			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "FileSystemRootFolder");
			_imageList.Images.Add(bmp, Color.Fuchsia);
			_rootDirIconIndex = _imageList.Images.Count - 1;
			
			bmp = EmbeddedResourcesManager.GetBitmap(GetType(), "filtered");
			// The filter bitmap is registered with 2 passed as the overlay slot.
			SetImageListOverlayImage(bmp, Color.Fuchsia, 2);
		}
		
		public override int GetImageListOverlay(InfoItem item)
		{
			int ImageIndex = base.GetImageListOverlay(item);
			// Root folders drop overlay 4 to 0; every other overlay value, and every non-root
			// item, keeps what the base returns.
			if (!(item is FileSystemRootFolder) || ImageIndex != 4){
				return ImageIndex;
			}
			else return 0;
		}

		/// <summary>
		/// Gets the image list index of the icon associated with an InfoItem.
		/// </summary>
		/// <param name="item">An InfoItem.</param>
		/// <returns>The image list index of the icon that should represent
		/// the InfoItem in a chosen view.</returns>
		public override int GetImageListIcon(InfoItem item)
		{
			// Composite items get a folder icon, roots their own; everything else gets an icon
			// chosen by the url's extension.
			if (item is CompositeInfoItem)
			{
				if (item is FileSystemRootFolder)
					return _rootDirIconIndex;
				return _dirIconIndex;
			}
			
			return GetFileImageIndex(item.Url);
		}
		
		
		public override int GetSelectedImageListIcon(InfoItem item)
		{
			// Selected non-root folders switch to the open-folder icon; roots and files keep their
			// normal icon.
			if (item is CompositeInfoItem && !(item is FileSystemRootFolder))
				return _openDirIconIndex;
			
			return GetImageListIcon(item);
		}
		
		protected int GetFileImageIndex(string url)
		{
			// A null url becomes an empty name, which has no extension and so shares the cache
			// entry of extensionless files.
			if (url == null)
				url = "";
			
			string ext = Path.GetExtension(url);
			if (ext == null)
				ext = String.Empty;
			
			int imageIndex;
			// Example: 'docs/report.pdf' gives '.pdf'; the first such item adds the icon and
			// stores its index, later .pdf items reuse that index.
			if (!_fileExtToImageIndex.TryGetValue(ext, out imageIndex))
			{
				// With no extension the whole url is passed to GetSysIcon, yet the result is
				// cached under the empty key, so every later extensionless file gets the icon
				// fetched for the first one.
				using (Icon icon = GetSysIcon(ext.Length > 0 ? ext : url, false))
					_imageList.Images.Add(icon);
				imageIndex = ImageList.Images.Count - 1;
				_fileExtToImageIndex.Add(ext, imageIndex);
			}
			return imageIndex;
		}

		protected override Image GetCommandToolBarImage(Type cmdType)
		{
			// Both add-root commands share the 'new root' bitmap; any command without a case gets
			// null.
			if (cmdType == typeof(StartAddFileSystemRootCommand) || 
			    cmdType == typeof(StartAddHyperWaveRootCommand))
			{
				return EmbeddedResourcesManager.GetBitmap(GetType(), "new root");
			}
			else if (cmdType == typeof(StartFilterCommand))
				return EmbeddedResourcesManager.GetBitmap(GetType(), "filter");
			
			return null;
		}

		public override System.Drawing.Image GetTabImage()
		{
			string resName;
			if (_infoStore.InfoStoreType == InfoStoreType.FileSystem)
			    resName = "tabImageFileSystem";
			else
			    resName = "tabImage" + _infoStore.InfoStoreType.ToString();
			
			// The resource bitmap is wrapped in a new Bitmap, so the caller receives its own
			// instance.
			return new Bitmap(EmbeddedResourcesManager.GetBitmap(GetType(), resName));
		}
		
		protected override string GetCommandToolBarText(Type cmdType)
		{
			if (cmdType == typeof(StartAddFileSystemRootCommand))
			{
				return "Add FileSystem";
			}
			else if (cmdType == typeof(StartAddHyperWaveRootCommand))
			{
				return "Add HyperWave";
			}
			// Only the two add-root commands have text; the filter command and any other get an
			// empty string.
			return String.Empty;
		}
		
		protected override Type[] GetToolBarCommandTypes()
		{
			// The array order is the order the three toolbar commands are offered in.
			return new Type[]{typeof(StartAddFileSystemRootCommand), 
				typeof(StartAddHyperWaveRootCommand), typeof(StartFilterCommand)};
		}

		public override string GetItemTreeText(InfoItem item)
		{
			// Example: a root named Docs at C:\Docs with 12 descendants, 3 deployed, and a
			// non-empty filter leaving 5, yields 'Docs [C:\Docs] (3/12) [5]'.
			string treeText;
			if (item is FileSystemRootFolder)
				treeText = item.Name + " [" + item.Url + "]";
			else
				treeText = item.Name;
			if (item is CompositeInfoItem)
			{
				treeText += " (" + ((CompositeInfoItem)item).NumDeployedDescendants.ToString() +
					"/" + ((CompositeInfoItem)item).NumDescendants.ToString() + ")";
					
				InfoStoreFilter filter = InfoStore.GetFilter((CompositeInfoItem)item);
				if (filter != null && !filter.IsEmpty)
					treeText += " [" + ((CompositeInfoItem)item).NumFilteredDescendants.ToString() + "]";
			}
			return treeText;
		}
		
		public override string GetItemGridText(InfoItem item)
		{
			if (item == null)
				return null;
			return item.Name;
		}
		
		public override string GetItemToolTip(InfoItem item)
		{
			StringBuilder tip = new StringBuilder("Title: " + item.DisplayName);
			tip.Append("\nURL: " + TextUtils.GetShortUrl(item.Url, 50));
			// Size is shown only for non-composite items with a Size property and a positive size.
			if (!(item is CompositeInfoItem) &&
				item.Properties["Size"] != null && item.Size > 0)
			{
				tip.Append("\nSize: " + Utils.GetFileSizeString((long)item.Size));
			}
			
			if (item.Properties["Modified"] != null)
				tip.Append("\nModified: " + item.Properties["Modified"]);
			
			if (item.DeployTargets != null && item.DeployTargets.Count > 0)
			{
				tip.Append("\nDeployed to");
				// One target stays on the same line; several follow a blank line, one url per
				// line, since ':\n' precedes the '\n' before each url.
				if (item.DeployTargets.Count == 1)
					tip.Append(": " + item.DeployTargets[0].Url);
				else
				{
					tip.Append(":\n");
					foreach (InfoItem target in item.DeployTargets)
						tip.Append("\n" + target.Url);
				}
			}
			
			if (item is CompositeInfoItem)
			{
				int numDescendants = ((CompositeInfoItem)item).NumDescendants;
				int numDeployedDescendants = ((CompositeInfoItem)item).NumDeployedDescendants;
				// With 10 descendants and 4 deployed this adds '4 of 10 items deployed'; with none
				// deployed, 'This item contains 10 items'; with 0 descendants, nothing.
				if (numDescendants > 0)
				{
					if (numDeployedDescendants > 0)
						tip.Append("\n" + numDeployedDescendants.ToString() + " of "
								 + numDescendants.ToString() + " items deployed");
					else
						tip.Append("\nThis item contains " + numDescendants.ToString() + " items");
				}
				
				InfoStoreFilter filter = _infoStore.GetFilter((CompositeInfoItem)item);
				if (filter != null && !filter.IsEmpty)
				{
					string filterString = filter.ToString();
					// Filter text longer than 70 characters keeps its first 70 plus '...', so 100
					// characters become 73.
					if (filterString.Length > 70)
						filterString = filterString.Substring(0, 70) + "...";
					tip.Append("\nFilter: " + filterString);
				}
			}
			
			return tip.ToString();
		}

		public override string GetItemTreeToolTip(InfoItem item)
		{
			return GetItemToolTip(item);
		}

		public override string GetItemGridToolTip(InfoItem item)
		{
			return GetItemToolTip(item);
		}
		
		protected override bool ConfirmDeleteItem(InfoItemCollection items)
		{
			// Only the first item's type is checked: the base confirmation runs only when it is a
			// root, otherwise deletion is refused without asking.
			return (items[0] is FileSystemRootFolder) && base.ConfirmDeleteItem(items);
		}
		
		public override ListDictionary GetCommands()
		{
			// ListDictionary keeps insertion order, and Add throws on a duplicate key, which is
			// why each separator has its own name with a null value.
			ListDictionary commands = new ListDictionary();
			commands.Add("&Add File System Root",
				new CommandInstance(typeof(StartAddFileSystemRootCommand)));
			commands.Add("Add Hyper&Wave Root",
				new CommandInstance(typeof(StartAddHyperWaveRootCommand)));
			commands.Add("&Cancel Add Root",
				new CommandInstance(typeof(StopAddFileSystemRootCommand)));
			commands.Add("separator1", null);
			// Filter and property-set entries are added for every location except Source.
			if (_infoStore.Location != InfoStoreLocation.Source)
			{
				commands.Add("&Filter",
					new CommandInstance(typeof(StartFilterCommand)));
				commands.Add("separator2", null);
			    commands.Add("View Property Se&t",
			        new CommandInstance(typeof(StartNavigateToPropertySetCommand)));
			    commands.Add("separator3", null);

			}
            commands.Add("Security", new CommandInstance(typeof(StartAlwaysAvailableIfOneItemSelectedDummyCommand)));
			// Target stores list the security command as View Permissions; other locations list it
			// as Edit Permissions and add a commit entry named after the store type, for example
			// 'Commit to &FileSystem'.
			if (InfoStore.Location == InfoStoreLocation.Target)
				commands.Add("Security\\View Permissions",
					new CommandInstance(typeof(DE2.BusinessLogic.Security.StartManageSecurityCommand)));
			else
			{
				commands.Add("Security\\Edit Permissions",
					new CommandInstance(typeof(DE2.BusinessLogic.Security.StartManageSecurityCommand)));
				commands.Add("Commit to &" + _infoStore.InfoStoreType.ToString(),
					new CommandInstance(typeof(StartCommitToFileSystem)));
			}
			commands.Add("Security\\Edit Roles",
				new CommandInstance(typeof(DE2.BusinessLogic.Security.StartEditRolesCommand)));
			// In menu text '&&' shows a literal ampersand, while a single '&' marks the access
			// key.
			commands.Add("Security\\Edit Users && Groups",
					new CommandInstance(typeof(DE2.BusinessLogic.Security.StartManageSecurityEntitiesCommand)));
			commands.Add("Security\\&View Users roles",
					new CommandInstance(typeof(DE2.BusinessLogic.Security.StartUsersRolesReportCommand)));
			commands.Add("Security\\&View Users permissions",
					new CommandInstance(typeof(DE2.BusinessLogic.Security.StartItemPermissionReportCommand)));
			commands.Add("Security\\Import/Export role definitions",
					new CommandInstance(typeof(DE2.BusinessLogic.Security.StartImportExportRoleDefinitions)));
			
			
			return commands;
		}
		
		public override string MenuItemText {
			get {
				return "File S&ystem";
			}
		}
	}
}

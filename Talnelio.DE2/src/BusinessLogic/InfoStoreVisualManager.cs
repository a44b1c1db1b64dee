/*
 * Provides the abstract base that links an InfoStore to its Windows Forms views. It builds the
 * shared image list with overlay icons and decides each item's text, colour, tooltip and overlay.
 * It turns command types into context menu, top-level menu and toolbar entries. Panels created
 * through it are kept on a stack, and the current one receives refresh, filter, rename and select
 * calls. Menu popups and clicks create commands by reflection from an item-to-command table, while
 * drag-and-drop and store focus requests go to the attached visual container, whose DragDropEnded
 * event is re-raised here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Windows;
using Talnelio.Common.Interop.WinApi;
using Talnelio.DE2.BusinessLogic.MessageBoxes;
using Talnelio.DE2.Common;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.BusinessLogic
{
	/// <summary>
	/// Subclasses supply MenuItemText and override the virtual hooks for commands, icons, colours
	/// and toolbar content. The constructor subscribes to the store's FilterUpdated event, so
	/// DisposeEvents or Dispose must run to release that subscription.
	/// </summary>
	public abstract class InfoStoreVisualManager : IDisposable
	{
		#region Definitions

		/// <summary>
		/// Overlay slot numbers registered by InitializeImageList and returned by
		/// GetImageListOverlay. Each is written as N - 1, so Deployed evaluates to 1, New and
		/// Filter to 2, Modified to 3 and Readonly to 4.
		/// </summary>
		public const int DeployedOverlayIndex = 2 - 1;
		public const int FilterOverlayIndex = 3 - 1;
		public const int NewOverlayIndex = 3 - 1;
		public const int ModifiedOverlayIndex = 4 - 1;
		public const int ReadonlyOverlayIndex = 5 - 1;

		#endregion ~ Definitions

		#region Fields

		/// <summary>
		/// Shared by every panel of this manager. The constructor sets 16-bit colour depth before
		/// InitializeImageList appends the overlay bitmaps, so those images are added at that
		/// depth.
		/// </summary>
		protected ImageList _imageList = new ImageList();

		private IInfoStoreVisualContainer _container;

		/// <summary>
		/// Static, so one small-icon system image list serves the GetSysIcon lookups of every
		/// manager instance.
		/// </summary>
		private readonly static SysImageList _sysImageListSmall = new SysImageList(SysImageListSize.SmallIcons);

		/// <summary>
		/// Maps each created ToolStripItem to the CommandInstance it runs. ScanAllMenuItems and
		/// OnMenuItemClick look commands up by the item object, and separators never get an entry.
		/// </summary>
		private Hashtable _menuItemToCommandInstance = new Hashtable();

		// This stack contains all panels as they were created.
		// We use a stack and not a simple list so that when visual container has
		// only one panel visible we can close it.
		// When a second panel will open the first panel will be disposed automatically.
		// Once the second panel will be closed the stack will tell us to make the first panel visible again
		// There is no visible UI for all this process. It is transparent.

		private Stack<InfoStorePanel> _panels = new Stack<InfoStorePanel>();
		/// <summary>
		/// Set to the newly pushed panel on create, to the new stack top on close, and to whichever
		/// stacked panel the user enters. Most panel-bound calls do nothing while it is null.
		/// </summary>
		protected InfoStorePanel _currPanel;

		protected InfoStore _infoStore;

		/// <summary>
		/// While this is null, CurrentItem falls back to the first selected item.
		/// </summary>
		private InfoItem _currentItem = null;

		/// <summary>
		/// Replaced by OnSelectionChanged, which ignores null input, and by OnMenuItemClick, which
		/// copies the current panel's selection.
		/// </summary>
		private InfoItemCollection _selectedItems = null;

		// active item per menu
    private readonly ListDictionary _menuActiveItem = new ListDictionary();

		/// <summary>
		/// Built lazily on first access of ContextMenu or MenuItem. Each has its own item objects
		/// from a separate CreateMenuItems call.
		/// </summary>
		private ContextMenuStrip _contextMenu = null;

		private ToolStripMenuItem _menuItem = null;

		private ToolTip _toolTip;

		/// <summary>
		/// Set at the end of Dispose(bool). Once it is true, SelectedItems and MenuItem return null
		/// and repeated Dispose calls return at once.
		/// </summary>
		private bool _disposed = false;

		#endregion ~ Fields

		#region Construction

		/// <summary>
		/// Throws before any state is set. The virtual InitializeImageList is called from here, so
		/// a subclass override runs before the subclass constructor body.
		/// </summary>
		protected InfoStoreVisualManager(InfoStore infoStore)
		{
			if (infoStore == null)
			{
				throw new ArgumentNullException("infoStore");
			}

			_infoStore = infoStore;

			this.InfoStore.FilterUpdated += OnFilterUpdated;

			_imageList.ColorDepth = ColorDepth.Depth16Bit;

			this.InitializeImageList();
		}

		#endregion ~ Construction

		#region Destruction

		/// <summary>
		/// Walks the menu tree depth-first and detaches OnMenuItemClick from every
		/// ToolStripMenuItem. Separators and other item kinds are passed over, and a null
		/// collection ends that branch.
		/// </summary>
		private void DisposeEventsFromToolStripItemCollection(ToolStripItemCollection itemCollection)
		{
			if (itemCollection == null)
			{
				return;
			}

			int itemCount = itemCollection.Count;
			for (int i = 0; i < itemCount; ++i)
			{
        var item = itemCollection[i];

        if (item is ToolStripMenuItem)
        {
          ToolStripMenuItem menuItem = (ToolStripMenuItem)item;

          DisposeEventsFromToolStripItemCollection(menuItem.DropDownItems);

          menuItem.Click -= OnMenuItemClick;
        }
      }
		}

		/// <summary>
		/// Detaches the handlers this manager attached: the store filter event, the container's
		/// drag-drop event, the menu popup and click handlers, and each stacked panel's Enter
		/// handler. It is public, so handlers can be released without disposing, and Dispose also
		/// calls it.
		/// </summary>
		public void DisposeEvents()
		{
			this.InfoStore.FilterUpdated -= OnFilterUpdated;
			if (_container != null)
			{
				_container.DragDropEnded -= OnDragDropEnded;
			}

			if (_contextMenu != null)
			{
				DisposeEventsFromToolStripItemCollection(_contextMenu.Items);
				_contextMenu.Opening -= OnPopupContextMenu;
				_contextMenu.Disposed -= _contextMenu_Disposed;
			}

			if (_menuItem != null)
			{
				DisposeEventsFromToolStripItemCollection(_menuItem.DropDownItems);

				_menuItem.DropDownOpening -= OnPopupMenuItem;
			}

			if (_panels != null)
			{
				foreach (var panel in _panels.ToArray())
				{
					panel.Enter -= OnPanelEnter;
				}
			}
		}

		/// <summary>
		/// Disposes items one at a time, always taking index 0. Disposing a ToolStripItem removes
		/// it from its owner's collection, so the loop ends when the collection is empty. Nested
		/// drop-down items are only detached from OnMenuItemClick here.
		/// </summary>
		private void DisposeFromToolStripItemCollection(System.Windows.Forms.ToolStripItemCollection itemCollection)
		{
			if (itemCollection == null)
			{
				return;
			}

			while (itemCollection.Count > 0)
			{
				ToolStripItem item = itemCollection[0];

				if (item is ToolStripMenuItem)
				{
					ToolStripMenuItem menuItem = (ToolStripMenuItem)item;

					DisposeEventsFromToolStripItemCollection(menuItem.DropDownItems);
				}

				item.Dispose();
			}
		}

		/// <summary>
		/// Runs the managed cleanup once and suppresses finalization. Dispose(false) only sets the
		/// disposed flag.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Order matters. Handlers are detached first, while _contextMenu, _menuItem, _panels and
		/// _infoStore are still set, because DisposeEvents reads all of them. Only then are the
		/// image list, menus and panels disposed and nulled, and the store reference is cleared
		/// last.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			if (disposing)
			{
				this.DisposeEvents();

				_currentItem = null;
				_selectedItems = null;

				if (_imageList != null)
				{
					_imageList.Dispose();
					_imageList = null;
				}

				if (_container != null)
				{
					_container = null;
				}

				if (_menuItemToCommandInstance != null)
				{
					_menuItemToCommandInstance.Clear();
					_menuItemToCommandInstance = null;
				}

				if (_contextMenu != null)
				{
					this.DisposeFromToolStripItemCollection(_contextMenu.Items);
					_contextMenu.Dispose();
					_contextMenu = null;
				}

				if (_menuItem != null)
				{
					this.DisposeFromToolStripItemCollection(_menuItem.DropDownItems);
					_menuItem.Dispose();
					_menuItem = null;
				}

				if (_panels != null)
				{
					_currPanel = null;

					// Pops the remaining panels in reverse creation order and disposes each one.
					while (_panels.Count > 0)
					{
						var panel = _panels.Pop();
						panel.Dispose();
					}
					_panels.Clear();
					_panels = null;
				}

				_infoStore = null;
			}

			_disposed = true;
		}

		#endregion ~ Destruction

		#region Properties

		public InfoStore InfoStore
		{
			get
			{
				return _infoStore;
			}
		}

		/// <summary>
		/// Caption of the top-level menu that the MenuItem property builds.
		/// </summary>
		public abstract string MenuItemText
		{
			get;
		}
				
		/// <summary>
		/// Default ordering for tree nodes. Subclasses may return their own comparer.
		/// </summary>
		public virtual IComparer GetTreeNodeSorter()
		{
			return new ItemNodeSorter();
		}

		#endregion ~ Properties

		#region Events

		/// <summary>
		/// Raised by OnSelectionChanged with the stored selection, even when the call passed null
		/// and the previous selection was kept.
		/// </summary>
		public event EventHandler<InfoItemsEventArgs> ItemSelectionChanged;

		#endregion ~ Events
		
		#region Creating panels

		public InfoStorePanel CreatePanel()
		{
			return this.CreatePanel(InfoStorePanelType.Full);
		}

		public InfoStorePanel CreatePanel(InfoStorePanelType panelType)
		{
			return this.CreatePanel(panelType, true);
		}

		/// <summary>
		/// Uses the container's tooltip when a container is attached, otherwise the one set through
		/// the ToolTip property, and sets its delay to 1000 ms. The new panel goes on top of the
		/// stack and becomes current. Its Enter event later lets keyboard or mouse focus make it
		/// current again.
		/// </summary>
		public virtual InfoStorePanel CreatePanel(InfoStorePanelType panelType, bool hasContextMenu)
		{
			ToolTip toolTip = _container == null ? _toolTip : _container.ToolTip;
			toolTip.AutomaticDelay = 1000;
			InfoStorePanel panel = new InfoStorePanel(this, panelType, hasContextMenu);
			_panels.Push(panel);
			_currPanel = panel;
			panel.Enter += OnPanelEnter;

			return panel;
		}

		/// <summary>
		/// Only the current panel may be closed; any other panel throws InvalidOperationException.
		/// The stack top is popped and the panel below, if any, becomes current, so with A, B and C
		/// stacked, closing C leaves B current. The closed panel is not disposed here.
		/// </summary>
		public virtual void ClosePanel(InfoStorePanel panel)
		{
			if (panel != _currPanel)
			{
				throw new InvalidOperationException();
			}

			panel.Enter -= OnPanelEnter;

			_panels.Pop();

			if (_panels.Count > 0)
			{
				_currPanel = _panels.Peek();
			}
			else
			{
				_currPanel = null;
			}
		}

		#endregion ~ Creating panels

		#region Image list

		/// <summary>
		/// Each bitmap is appended to _imageList and registered under its slot constant, with
		/// fuchsia pixels made transparent. An override that skips this base call gets none of the
		/// four overlays.
		/// </summary>
		protected virtual void InitializeImageList()
		{
			// NOTE: These lines are adding images in the list IN RUNTIME.
			// If this ImageList is also used by a cached ListView then StateImageIndex of
			// this ListViewItem will not be able to find this new images after a refresh.
			// To avoid this we should add IsDeployed, IsNew and IsModified
			// images in the image list at design time.
			Image img = EmbeddedResourcesManager.GetBitmap(typeof(InfoStoreVisualManager), "new overlay");
			SetImageListOverlayImage(img, Color.Fuchsia, NewOverlayIndex);

			img = EmbeddedResourcesManager.GetBitmap(typeof(InfoStoreVisualManager), "modified overlay");
			SetImageListOverlayImage(img, Color.Fuchsia, ModifiedOverlayIndex);

			img = EmbeddedResourcesManager.GetBitmap(typeof(InfoStoreVisualManager), "readonly overlay");
			SetImageListOverlayImage(img, Color.Fuchsia, ReadonlyOverlayIndex);

			img = EmbeddedResourcesManager.GetBitmap(typeof(InfoStoreVisualManager), "uploaded");
			SetImageListOverlayImage(img, Color.Fuchsia, DeployedOverlayIndex);
		}

		#endregion ~ Image list

		#region Selection events

		/// <summary>
		/// Returns the explicit current item first, then the first item of the stored selection. A
		/// null or empty selection yields null.
		/// </summary>
		public InfoItem CurrentItem
		{
			get
			{
				var res = _currentItem;

				if (res == null && _selectedItems != null && _selectedItems.Count > 0)
				{
					res = _selectedItems[0];
				}

				return res;
			}
		}

		/// <summary>
		/// Acts only while a panel is current. The item is cast to CompositeInfoItem, so any other
		/// item type throws InvalidCastException. The panel reapplies that item's filter, and the
		/// item and its children are then refreshed so their overlays follow the new filter.
		/// </summary>
		private void OnFilterUpdated(object sender, InfoItemModifiedEventArgs e)
		{
			if (_currPanel != null)
			{
				_currPanel.ApplyFilter(_infoStore.GetFilter((CompositeInfoItem)e.Item));

				this.RefreshItem(e.Item, true);
			}
		}

		/// <summary>
		/// Wraps the single item in a one-element collection and goes through the collection
		/// overload.
		/// </summary>
		public void OnSelectionChanged(InfoItem selectedItem)
		{
			this.OnSelectionChanged(new InfoItemCollection(selectedItem));
		}

		/// <summary>
		/// A null argument keeps the previous selection but still raises ItemSelectionChanged with
		/// it.
		/// </summary>
		public void OnSelectionChanged(InfoItemCollection selectedItems)
		{
			if (selectedItems != null)
			{
				_selectedItems = selectedItems;
			}

			if (this.ItemSelectionChanged != null)
			{
				ItemSelectionChanged(this, new InfoItemsEventArgs(_selectedItems));
			}
		}

		/// <summary>
		/// Forwards the grid counts to the container. They are dropped when no container is
		/// attached.
		/// </summary>
		public void OnGridStatusChanged(int selectedCount, int totalItems)
		{
			if (_container != null)
			{
				_container.NotifySelectionChanged(selectedCount, totalItems);
			}
		}

		public InfoItemCollection SelectedItems
		{
			get
			{
				if (_disposed)
				{
					return null;
				}
				return _selectedItems;
			}
		}

		#endregion ~ Selection Events

		#region Data drawing

		public virtual string GetItemTreeText(InfoItem item)
		{
			return item.DisplayName;
		}

		public virtual string GetItemGridText(InfoItem item)
		{
			return item.DisplayName;
		}

		public virtual FontStyle GetItemTreeFontStyle(InfoItem item)
		{
			return FontStyle.Regular;
		}

		/// <summary>
		/// Grid colour follows the tree colour unless a subclass overrides this.
		/// </summary>
		public virtual Color GetItemGridTextColor(InfoItem item)
		{
			return this.GetItemTreeTextColor(item);
		}

		private static Color ProblematicColor { get; } = Color.FromArgb(255, 0, 0);

		/// <summary>
		/// Checked in priority order. A problematic item is red (255, 0, 0) even when it is also
		/// broken, a broken item is grey text, and every other item gets the normal control text
		/// colour.
		/// </summary>
		public virtual Color GetItemTreeTextColor(InfoItem item)
		{
			if (TargetValidator.IsProblematic(item))
			{
				return ProblematicColor;
			}
			else if (item.IsBroken)
			{
        return SystemColors.GrayText;
      }
      else
      {
        return SystemColors.ControlText;
      }
		}

		public virtual string GetItemTreeToolTip(InfoItem item)
		{
			return this.GetItemToolTip(item);
		}

		public virtual string GetItemGridToolTip(InfoItem item)
		{
			return this.GetItemToolTip(item);
		}

		/// <summary>
		/// Both the tree and grid tooltips come from here, so overriding this one method changes
		/// both.
		/// </summary>
		public virtual string GetItemToolTip(InfoItem item)
		{
			return item.Url;
		}

		#endregion ~ Data drawing

		#region InLineActions

		/// <summary>
		/// Needs a ready store and a current panel; otherwise the request is ignored. The same rule
		/// applies to BeginRenameCurrentItem.
		/// </summary>
		public virtual void BeginRenameItem(InfoItem item)
		{
			if (_infoStore.IsReady && _currPanel != null)
			{
				_currPanel.BeginRenameInfoItem(item);
			}
		}

		public virtual void BeginRenameCurrentItem()
		{
			if (_infoStore.IsReady && _currPanel != null)
			{
				_currPanel.BeginRenameCurrentInfoItem();
			}
		} 

		/// <summary>
		/// Builds the store's rename command by reflection with (manager, item, newName). A
		/// disabled command and a failed Execute both return false, with a fixed text and the
		/// command's ExitMessage respectively. Exceptions from creating or running the command are
		/// logged and turned into a generic error instead of being rethrown.
		/// </summary>
		public virtual bool RenameItem(InfoItem item, string newName, out string error)
		{
			try
			{
				InfoStoreVisualManagerCommandBase command = (InfoStoreVisualManagerCommandBase)Activator.CreateInstance(_infoStore.StartRenameItemCommandType, this, item, newName);
				if (!command.Enabled)
				{
					error = "Cannot rename item";
					return false;
				}
				if (!command.Execute())
				{
					error = command.ExitMessage;
					return false;
				}
				error = null;
				return true;
			}
			catch (Exception e)
			{
				Log.WriteLine(LogLevel.Error, this, "Failed renaming item '{0}' to '{1}'", item, newName, e);
				error = "Error while renaming item";
				return false;
			}
		}

		/// <summary>
		/// Precondition: items holds at least one element. Commands derived from
		/// InfoStoreVisualManagerCommand receive the whole collection, while any other delete
		/// command receives only items[0]. A disabled command is dropped without feedback.
		/// </summary>
		public void BeginDeleteItem(InfoItemCollection items)
		{
			if (items[0] == null)
			{
				throw new ArgumentNullException("items");
			}

			InfoStoreVisualManagerCommandBase res;
			if (this.InfoStore.StartDeleteItemCommandType.IsSubclassOf(typeof(InfoStoreVisualManagerCommand)))
			{
				res = (InfoStoreVisualManagerCommandBase)Activator.CreateInstance(this.InfoStore.StartDeleteItemCommandType, this, items);
			}
			else
			{
				res = (InfoStoreVisualManagerCommandBase)Activator.CreateInstance(this.InfoStore.StartDeleteItemCommandType, this, items[0]);
			}

			if (res.Enabled)
			{
				res.Execute();
			}
		}

		/// <summary>
		/// Picks the single or multiple warning by count and passes the first item's Url as the
		/// message argument. Only a Yes answer confirms.
		/// </summary>
		protected virtual bool ConfirmDeleteItem(InfoItemCollection items)
		{
			string msgId = items.Count == 1 ? "WarnDelete" : "WarnDeleteMultiple";
			return (MessageBoxManager.Instance.Show(VisualContainer.CurrentForm, msgId, items[0].Url)
				== DialogResult.Yes);
		}

		#endregion ~ InLineActions

		#region Icons

		/// <summary>
		/// Filtered items are hidden; subclasses may add further rules.
		/// </summary>
		public virtual bool IsVisible(InfoItem item)
		{
			return !item.IsFiltered;
		}

		public virtual int GetImageListIcon(InfoItem item)
		{
			return 0 /* default */;
		}

		public virtual int GetSelectedImageListIcon(InfoItem item)
		{
			return this.GetImageListIcon(item);
		}

		/// <summary>
		/// Returns the first match in priority order. First comes the deployed overlay: &amp;&amp;
		/// binds tighter than ||, so a version qualifies with a non-empty target list or any deploy
		/// source. Next is the filter overlay for a composite item whose filter is not empty. Last
		/// is the read-only overlay when the item can be neither deleted nor renamed; otherwise 0
		/// means no overlay. Example: a folder that cannot be deleted or renamed and has an active
		/// filter shows the filter overlay.
		/// </summary>
		public virtual int GetImageListOverlay(InfoItem item)
		{
			if (item.Versions.Any(version => version.DeployTargets != null && version.DeployTargets.Count > 0 || version.DeploySource != null))
			{
				return DeployedOverlayIndex;
			}

			if (item is CompositeInfoItem)
			{
				InfoStoreFilter filter = _infoStore.GetFilter(item as CompositeInfoItem);
				if (filter != null && !filter.IsEmpty)
				{
					return FilterOverlayIndex;
				}
			}

			if (!item.CanBeDeleted && !item.CanBeRenamed)
			{
				return ReadonlyOverlayIndex;
			}

			return 0 /* default */;
		}

		public virtual int GetImageListStateImage(InfoItem item)
		{
			return 0 /* default */;
		}

		public ImageList ImageList
		{
			get
			{
				return _imageList;
			}
		}

		#region Method GetSysIcon(filename)

		public Icon GetSysIcon(string filename)
		{
			return GetSysIcon(filename, 0);
		}

		#endregion ~ Method GetSysIcon(filename)

		#region Method GetSysIcon(fileName, state)

		/// <summary>
		/// Asks the shared system image list for the index of filename's icon in the given state,
		/// then returns the icon at that index.
		/// </summary>
		public Icon GetSysIcon(string filename, ShellIconStateConstants state)
		{
			int iconIdx = _sysImageListSmall.IconIndex(filename, true, state, true);
			return _sysImageListSmall.Icon(iconIdx);
		}
		#endregion ~ Method GetSysIcon(fileName, state)

		#region Method GetSysIcon(filename, isOnDisk)

		public Icon GetSysIcon(string filename, bool isOnDisk)
		{
			int iconIdx = _sysImageListSmall.IconIndex(filename, false, 0, true);
			return _sysImageListSmall.Icon(iconIdx);
		}

		#endregion ~ Method GetSysIcon(filename, isOnDisk)

		#endregion ~ Icons

		#region ContextMenu and MenuItem

		/// <summary>
		/// Subclasses return entries keyed by menu path, with a backslash for nesting such as
		/// "Tools\Export", and a null value marks a separator. Order is kept. Keys must be unique
		/// across the whole menu, because CreateMenuItems adds them to both a ListDictionary and a
		/// Dictionary, and both throw on duplicates.
		/// </summary>
		public virtual ListDictionary GetCommands()
		{
			// menu path (separated by \) -> command instance
			return new ListDictionary();
		}

		public virtual Keys GetCommandShortcut(CommandInstance commandInstance)
		{
			return Keys.None;
		}

		/// <summary>
		/// Adds a separator and the property viewer only for source stores. The keys must not clash
		/// with entries already in the dictionary passed in.
		/// </summary>
		public virtual void GetMetaDataCommands(ListDictionary commands)
		{
			if (_infoStore.Location == InfoStoreLocation.Source)
			{
				commands.Add("separator1", null);
				commands.Add("&View Property", new CommandInstance(typeof(StartModifyPropertyCommand)));
			}
		}
		
		/// <summary>
		/// Creates the standard menu items (open, delete, rename, etc) together with the commands of the merged controls
		/// </summary>
		protected ToolStripItem[] CreateMenuItems()
		{
			// Works in two phases: an ordered ListDictionary of label to CommandInstance is
			// assembled, then each entry becomes a menu item. The properties manager gets no Open
			// entry, and on source stores it shows Copy To instead of Deploy To. Other managers
			// get Delete and Rename only when the store supplies those command types, followed by
			// Versions and Properties.
			ListDictionary commands = new ListDictionary();

			if (!(this is PropertiesInfoStoreVisualManager)) 
			{
				commands.Add("&Open", new CommandInstance(typeof(StartOpenItemCommand)));
				commands.Add("separatorA", null);
			}

			bool newSeparator = false;

			// Commands added by the merged controls
			foreach (DictionaryEntry entry in GetCommands())
			{
				commands.Add(entry.Key, entry.Value);
				// Only the last merged entry counts. A trailing separator from GetCommands
				// suppresses separator B, while a trailing command requests it.
				newSeparator = (entry.Value != null);
			}

			if (newSeparator)
			{
				commands.Add("seperatorB", null);
				newSeparator = false;
			}
			if (_infoStore.Location == InfoStoreLocation.Source)
			{
				if (this is PropertiesInfoStoreVisualManager)
				{
					commands.Add("Copy To", new CommandInstance(typeof(StartSelectCopyTargetCommand)));
				}
				else
				{
					commands.Add("Deploy To", new CommandInstance(typeof(StartSelectCopyTargetCommand)));
				}
				commands.Add("List threshold split", new CommandInstance(typeof(StartSplitForTargetCommand)));
				newSeparator = true;
			}
			if (this is PropertiesInfoStoreVisualManager)
			{
				if (_infoStore.Location != InfoStoreLocation.Source)
				{
					if (newSeparator)
					{
						commands.Add("separatorC", null);
					}
					commands.Add("&Delete", new CommandInstance(_infoStore.StartDeleteItemCommandType));
				}
			}
			else
			{
				if (newSeparator)
				{
					commands.Add("separatorC", null);
				}
				if (_infoStore.StartDeleteItemCommandType != null)
				{
					commands.Add("&Delete", new CommandInstance(_infoStore.StartDeleteItemCommandType));
				}
				if (_infoStore.StartRenameItemCommandType != null)
				{
					commands.Add("Rena&me", new CommandInstance(_infoStore.StartRenameItemCommandType));
				}
				if (_infoStore.StartDeleteItemCommandType != null || _infoStore.StartRenameItemCommandType != null)
				{
					commands.Add("separatorD", null);
				}
				commands.Add("&Versions", new CommandInstance(typeof(StartShowItemVersionsCommand)));
				commands.Add("Propert&ies", new CommandInstance(typeof(StartShowPropertiesCommand)));
			}

			Dictionary<string, ToolStripItem> itemsMap = new Dictionary<string, ToolStripItem>();
			List<ToolStripItem> items = new List<ToolStripItem>();

			// Iterate through each eventual entries
			// Create the ContextMenu using the createCommand
			foreach (DictionaryEntry entry in commands)
			{
				ToolStripItem item;
				// Separators and keys without a backslash go into the root list. A nested key is
				// split at its last backslash, so "Tools\Export\Csv" gives parent "Tools\Export"
				// and label "Csv". The item is attached only if that parent was created earlier
				// and is a menu item.
				if (entry.Value == null)
				{
					item = new ToolStripSeparator();
					items.Add(item);
				}
				else if (entry.Key.ToString().IndexOf('\\') == -1)
				{
					Keys shortcut = GetCommandShortcut((CommandInstance)entry.Value);

					item = new ToolStripMenuItem(entry.Key.ToString(), null, OnMenuItemClick, shortcut);
					items.Add(item);
				}
				else
				{
					string path = entry.Key.ToString();

					int i = path.LastIndexOf('\\');

					string parentPath = path.Substring(0, i);
					string itemLabel = path.Substring(i + 1);

					item = new ToolStripMenuItem(itemLabel, null, OnMenuItemClick);

					ToolStripItem parent;
					if (itemsMap.TryGetValue(parentPath, out parent) && parent is ToolStripMenuItem)
					{
						((ToolStripMenuItem)parent).DropDownItems.Add(item);
					}
				}
				// Every key is recorded so that later children can find their parent. ContextMenu
				// and MenuItem each call this method, so both sets of item objects end up in the
				// shared command table.
				itemsMap.Add(entry.Key.ToString(), item);
				if (entry.Value != null)
				{
					_menuItemToCommandInstance.Add(item, entry.Value);
				}
			}

			return items.ToArray();
		}

		/// <summary>
		/// ContextMenu associated a particular InfoItem (passed to the constructed for selecting command args)
		/// </summary>
		public ContextMenuStrip ContextMenu
		{
			get
			{
				// Built once on first read. Its items are re-evaluated in OnPopupContextMenu each
				// time it opens.
				if (_contextMenu == null)
				{
					ToolStripItem[] menuItems = CreateMenuItems();
					_contextMenu = new ContextMenuStrip();
					_contextMenu.Items.AddRange(menuItems);
					_contextMenu.Opening += OnPopupContextMenu;
					_contextMenu.Disposed += _contextMenu_Disposed;	
				}

				return _contextMenu;
			}
		}

		/// <summary>
		/// MenuItem associated a particular InfoStore (for display and command args)
		/// </summary>
		public ToolStripMenuItem MenuItem
		{
			get
			{
				if (_disposed)
				{
					return null;
				}

				// Created once with MenuItemText as caption. Its drop-down items are re-evaluated
				// on DropDownOpening.
				if (_menuItem == null)
				{
					ToolStripItem[] menuItems = CreateMenuItems();
					_menuItem = new ToolStripMenuItem(MenuItemText, null, menuItems);

					_menuItem.DropDownOpening += OnPopupMenuItem;
				}

				return _menuItem;
			}
		}

    /// <summary>
    /// Creates one button per type from GetToolBarCommandTypes. Each command is built with
    /// (manager, null) only to read its Description, which becomes the tooltip, and the type goes
    /// into Tag. A description containing "Connect" takes its image from getImage first; other
    /// commands, and Connect ones that find none, use GetCommandToolBarImage. With an image, the
    /// container, which must be attached, supplies the image key and the subclass supplies the
    /// text; without one, the description is shown as text.
    /// </summary>
    public ToolStripButton[] GetToolBarButtons()
    {
      var res = new List<ToolStripButton>();

      foreach (Type ct in GetToolBarCommandTypes())
      {
        var cmd = (Command)Activator.CreateInstance(ct, this, null);
        var button = new ToolStripButton();

        button.ToolTipText = cmd.Description;
        button.Tag = ct;

        Image image = null;

        if (cmd.Description.Contains("Connect"))
        {
          image = getImage();
        }

        if (image == null)
        {
          image = GetCommandToolBarImage(ct);
        }

        if (image != null)
        {
          button.ImageKey = _container.AddToolBarImage(image);
          button.Text = GetCommandToolBarText(ct);
        }
        else if (button.ToolTipText.Equals("Overwrite All") || button.ToolTipText.Equals("Overwrite Mapped"))
        {
          button.Text = cmd.Description;
        }
        else
        {
          button.Text = cmd.Description;
        }

        res.Add(button);
      }

      return res.ToArray();
    }

    /// <summary>
    /// Returns the image for the last type in GetToolBarTypes, or null when that list is empty.
    /// </summary>
    private Image getImage()
    {
      Image img = null;

      foreach (Type type in GetToolBarTypes())
      {
        img = GetCommandToolBarImage(type);
      }
      return img;
    }

    protected virtual Image GetCommandToolBarImage(Type cmdType)
    {
      return null;
    }

    public virtual Image GetTabImage()
    {
      return null;
    }

    protected virtual string GetCommandToolBarText(Type cmdType)
    {
      return string.Empty;
    }

    protected virtual Type[] GetToolBarCommandTypes()
    {
      return Talnelio.Common.Collection.EmptyArray<Type>.Instance;
    }

    protected virtual Type[] GetToolBarTypes()
    {
      return Talnelio.Common.Collection.EmptyArray<Type>.Instance;
    }

    #region Events

    /// <summary>
    /// When the menu opens over an IInfoStoreVisualControl, the current panel's selection is
    /// refreshed first and the menu is evaluated for the item under the cursor. Otherwise it is
    /// evaluated for _currentItem.
    /// </summary>
    protected void OnPopupContextMenu(object sender, CancelEventArgs e)
    {
      ContextMenuStrip contextMenu = (ContextMenuStrip)sender;
      IInfoStoreVisualControl control = contextMenu.SourceControl as IInfoStoreVisualControl;

      if (control != null)
      {
        if (_currPanel != null)
        {
          _currPanel.RefreshSelectedItems();
        }

        InfoItem activeItem = control.GetInfoItemAtCursor();
        this.UpdateContextMenu(contextMenu, activeItem);
      }
      else
      {
        this.UpdateContextMenu(contextMenu, _currentItem);
      }
    }

    /// <summary>
    /// Recursively updates the state (Checked, Enabled) of the menu items.
    /// </summary>
    public void UpdateContextMenu(ContextMenuStrip menu, InfoItem activeItem)
    {
      this.ScanAllMenuItems(menu.Items, activeItem);

      // Remembers which item this menu object was last evaluated for.
      _menuActiveItem[menu] = activeItem;
    }

    protected void OnPopupMenuItem(object sender, EventArgs e)
    {
      // the user activated the MenuItem => the user sees the selected item
      this.UpdateMenu((ToolStripMenuItem)sender, this.CurrentItem);
    }

    public void UpdateMenu(ToolStripMenuItem menu, InfoItem activeItem)
    {
      this.ScanAllMenuItems(menu.DropDownItems, activeItem);
      _menuActiveItem[menu] = activeItem;
    }

    /// <summary>
    /// Returns true when at least one menu item at this level ends up enabled. For each menu item
    /// with a registered command, a throw-away command is built only to read Enabled. An enabled
    /// item with a submenu is disabled when the recursive scan finds no enabled child, so a parent
    /// whose three children are all disabled becomes disabled too. Commands implementing
    /// IShiftPressedCommand stay visible only while Shift is held.
    /// </summary>
    protected bool ScanAllMenuItems(ToolStripItemCollection items, InfoItem activeItem)
    {
      // Loop through all the items
      bool res = false;

      foreach (var item in items)
      {
        if (item is ToolStripMenuItem)
        {
          ToolStripMenuItem menuItem = item as ToolStripMenuItem;

          CommandInstance commandInst = (CommandInstance)_menuItemToCommandInstance[menuItem];
          if (commandInst == null || commandInst.CommandType == null)
          {
            continue;
          }

          // The argument shape must match the command's constructor. Collection-based commands get
          // a one-element InfoItemCollection and others the single item, followed by any extra
          // CtorArgs in order.
          ArrayList args = new ArrayList();

          if (commandInst.CommandType.IsSubclassOf(typeof(InfoStoreVisualManagerCommand)))
          {
            args.AddRange(new object[] {
              this,
              new InfoItemCollection(activeItem)
            });
          }
          else
          {
            args.AddRange(new object[] {
              this,
              activeItem
            });
          }

          if (commandInst.CtorArgs != null)
          {
            args.AddRange(commandInst.CtorArgs);
          }

          // create temporary instance just to run the Enabled property...
          InfoStoreVisualManagerCommandBase cmd
            = (InfoStoreVisualManagerCommandBase)Activator.CreateInstance(commandInst.CommandType, args.ToArray());

          menuItem.Enabled = cmd.Enabled;

          if (menuItem.Enabled && menuItem.DropDownItems.Count > 0

            // if item has no submenu -> state = Command.Enabled
            // othewise do nothing, because DropDownOpening event will do the setting.

            && !this.ScanAllMenuItems(menuItem.DropDownItems, activeItem))
          {
            // if all subitem are disabled, it is same as last
            menuItem.Enabled = false;
          }

          if (commandInst.CommandType.GetInterface(typeof(IShiftPressedCommand).Name) != null)
          {
            if ((Control.ModifierKeys & Keys.Shift) != Keys.Shift)
            {
              menuItem.Visible = false;
            }
            else
            {
              menuItem.Visible = true;
            }
          }

          if (menuItem.Enabled)
          {
            res = true;
          }
        }
      }

      return res;
    }
    
		/// <summary>
		/// Builds the real command from the clicked item's table entry and the current panel's
		/// selection, so a panel must be current. Collection-based commands get the whole
		/// selection; others get its first item, or null when the selection is empty. Before
		/// running, focus moves to the source or target store according to the command's store
		/// location, and any other location throws. The stored selection is then synced with the
		/// panel, and the command runs only if enabled.
		/// </summary>
		public void OnMenuItemClick(object sender, EventArgs e)
		{
			CommandInstance entry = (CommandInstance)_menuItemToCommandInstance[sender];

			ArrayList args = new ArrayList();

			if (entry.CommandType.IsSubclassOf(typeof(InfoStoreVisualManagerCommand)))
			{
				args.AddRange(new object[] { this, _currPanel.SelectedInfoItems });
			}
			else
			{
				args.AddRange(new object[] { this, _currPanel.SelectedInfoItems == null || _currPanel.SelectedInfoItems.Count == 0 ? null : _currPanel.SelectedInfoItems[0] });
			}

			if (entry.CtorArgs != null)
			{
				args.AddRange(entry.CtorArgs);
			}

			InfoStoreVisualManagerCommandBase cmd = (InfoStoreVisualManagerCommandBase)Activator.CreateInstance(entry.CommandType, args.ToArray());

			if (cmd.InfoStore.Location == InfoStoreLocation.Source)
			{
				this.VisualContainer.SetSourceInfoStoreFocus(cmd.InfoStore);
			}
			else if (cmd.InfoStore.Location == InfoStoreLocation.Target)
			{
				this.VisualContainer.SetTargetInfoStoreFocus(cmd.InfoStore);
			}
			else
			{
				throw new DEUnexpectedException();
			}

			_selectedItems = _currPanel.SelectedInfoItems;

			if (cmd == null)
			{
				throw new DEException("Failed to create command for menu item", null);
			}

			if (cmd.Enabled)
			{
				cmd.Execute();
			}
		}

		#endregion ~ Events

		/// <summary>
		/// Event handlers
		/// </summary>
		private void OnPanelEnter(object sender, EventArgs e)
		{
			// the user entered a panel => the panel has an effect on the status of the whole manager and the current infostore
			_currPanel = (InfoStorePanel)sender;
		}

		// _contextMenu has been disposed
		private static void _contextMenu_Disposed(object sender, EventArgs e)
		{
			return;
		}

		#endregion ~ ContextMenu and MenuItem

		#region GUI Integration

		/// <summary>
		/// Setting the same instance does nothing. Otherwise the DragDropEnded subscription moves
		/// from the old container to the new one, so one manager never holds two subscriptions.
		/// </summary>
		public IInfoStoreVisualContainer VisualContainer
		{
			get
			{
				return _container;
			}
			set
			{
				if (ReferenceEquals(_container, value))
				{
					return;
				}

				// Unsubscribe from the old one
				if (_container != null)
				{
					_container.DragDropEnded -= OnDragDropEnded;
				}

				_container = value;

				// Subscribe on the new one
				if (_container != null)
				{
					_container.DragDropEnded += OnDragDropEnded;
				}
			}
		}

		#endregion ~ GUI Integration

		#region DragAndDrop

		/// <summary>
		/// Requires an attached container. The drag methods below also forward to it, with this
		/// manager as the source.
		/// </summary>
		public bool DragAndDropInProgress
		{
			get
			{
				return _container.DragAndDropInProgress;
			}
		}

		public void StartDragAndDrop(InfoItemCollection draggedItems)
		{
			_container.NotifyStartDragDrop(this, draggedItems);
		}

		public void LeaveDragAndDrop()
		{
			_container.NotifyEndDragDrop(this, null, DragDropAction.None);
		}

		/// <summary>
		/// Stores the drop target in the static TargetItem, which all managers share, before
		/// notifying. The DragDropEffects value is cast directly to DragDropAction, so the numeric
		/// values of the two enums must line up.
		/// </summary>
		public void EndDragAndDrop(InfoItem targetItem, DragDropEffects effect)
		{
			TargetItem = targetItem;

			_container.NotifyEndDragDrop(this, targetItem, (DragDropAction)effect);
		}

		public static InfoItem TargetItem { get; set; }

		/// <summary>
		/// Re-raises the container's event to this manager's subscribers, keeping the original
		/// sender.
		/// </summary>
		private void OnDragDropEnded(object sender, InfoDragDropEventArgs e)
		{
			if (this.DragDropEnded != null)
			{
				DragDropEnded(sender, e);
			}
		}

		// Panel is not disposed at this point
		public event EventHandler<InfoDragDropEventArgs> DragDropEnded;

		#endregion ~ DragAndDrop

		#region Image List

		/// <summary>
		/// Appends the image and uses its new position as the overlay source. For example, with two
		/// images already present the bitmap lands at index 2, and slot index is mapped to 2.
		/// </summary>
		protected void SetImageListOverlayImage(Image img, Color transparentColor, int index)
		{
			_imageList.Images.Add(img, transparentColor);
			int imageIndex = _imageList.Images.Count - 1;

			Talnelio.Common.Windows.Utils.SetImageListOverlayImage(_imageList, index, imageIndex);
		}

		#endregion ~ Image list

		#region Panel
		#region RefreshSelectedItem

		/// <summary>
		/// Forwards to the current panel. Both refresh methods do nothing when no panel is current.
		/// </summary>
		public void RefreshItem(InfoItem item, bool refreshChildren)
		{
			if (_currPanel != null)
			{
				_currPanel.RefreshItem(item, refreshChildren);
			}
		}

		public void RefreshItems()
		{
			if (_currPanel != null)
			{
				_currPanel.RefreshItems();
			}
		}

		#endregion ~ RefreshSelectedItem
		#endregion ~ Panel

		#region Infostore

		/// <summary>
		/// Both store lookups ask the container, which must be attached.
		/// </summary>
		public InfoStore GetTargetInfoStore()
		{
			return _container.GetTargetInfoStore();
		}

		public InfoStore GetSourceInfoStore()
		{
			return _container.GetSourceInfoStore();
		}

		/// <summary>
		/// Reads the tree's current item from the current panel, or returns null when no panel is
		/// current.
		/// </summary>
		public InfoItem SelectedTreeItem
		{
			get
			{
				if (_currPanel != null)
				{
					return _currPanel.TreeView.GetCurrentInfoItem();
				}

				return null;
			}
		}

		/// <summary>
		/// By default, selecting a newly created item also starts an inline rename on it.
		/// </summary>
		public void SelectCreatedInfoItem(InfoItem item)
		{
			this.SelectCreatedInfoItem(item, true);
		}

		public void SelectCreatedInfoItem(InfoItem item, bool beginRename)
		{
			if (_currPanel != null)
			{
				_currPanel.SelectCreatedInfoItem(item, beginRename);
			}
		}

		/// <summary>
		/// A null item is ignored. An item from another store throws ArgumentException before the
		/// panel is touched. Failures inside the panel are logged and shown as an ItemNotFound
		/// message instead of propagating.
		/// </summary>
		public void SelectInfoItem(InfoItem item)
		{
			if (item == null)
			{
				return;
			}

			if (!ReferenceEquals(item.InfoStore, _infoStore))
			{
				throw new ArgumentException("Provided item is not part of the info store", "item");
			}

			try
			{
				if (_currPanel != null)
				{
					_currPanel.SelectInfoItem(item);
				}
			}
			catch (Exception e)
			{
				Log.WriteLine(LogLevel.Error, this, "Failed to select info item " + item.InfoStore.Title + " " + item.Url, e);
				MessageBoxManager.Instance.Show(null, "ItemNotFound", item.Url);
			}
		}
		#endregion ~ Infostore

		#region Misc

		public virtual Type GetTypeConnectToForm
		{
			get
			{
				return null;
			}
		}
		#endregion ~ Misc

		#region ToolTips

		/// <summary>
		/// Fallback tooltip that CreatePanel uses when no container is attached. Setting the same
		/// instance again does nothing.
		/// </summary>
		public ToolTip ToolTip
		{
			get
			{
				return _toolTip;
			}
			set
			{
				if (ReferenceEquals(value, _toolTip))
				{
					return;
				}

				_toolTip = value;
			}
		}
		#endregion ~ ToolTips

		#region Create editors

		public virtual EditPropertyPanel GetEditPropertyPanel(InfoStore infoStore, PropertyType propertyType)
		{
			return GetEditPropertyPanel(infoStore, propertyType, null, null);
		}

		/// <summary>
		/// The choice-like types (Choice, MultipleChoice, ModStat and OutcomeChoice) get the
		/// choices editor, Number and Boolean get their own editors, and every other type gets the
		/// base panel.
		/// </summary>
		public virtual EditPropertyPanel GetEditPropertyPanel(InfoStore infoStore, PropertyType propertyType, InfoItemProperty property, InfoItemPropertySet infoItemPropertySet)
		{
			if (propertyType == PropertyType.Choice
				|| propertyType == PropertyType.MultipleChoice
				|| propertyType == PropertyType.ModStat
				|| propertyType == PropertyType.OutcomeChoice)
			{
				return new EditPropertyPanelChoices(infoStore, propertyType, property);
			}
			else if (propertyType == PropertyType.Number)
			{
				return new EditPropertyPanelNumber(infoStore, propertyType, property);
			}
			else if (propertyType == PropertyType.Boolean)
			{
				return new EditPropertyPanelBoolean(infoStore, propertyType, property);
			}
			return new EditPropertyPanel(infoStore, propertyType, property);
		}
		#endregion ~ Create editors

		/// <summary>
		/// The default is an empty item; subclasses fill in its text and columns.
		/// </summary>
		public virtual ListViewItem CreateListViewItem(ListView listView, InfoItem item)
		{
			return new ListViewItem();
		}
	}
}

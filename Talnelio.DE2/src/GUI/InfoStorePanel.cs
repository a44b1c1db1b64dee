/*
 * Shows an info store as a tree docked left and, unless the panel type is TargetTreeview, a
 * composite grid filling the rest with a thin splitter between them. Selecting a composite in the
 * tree makes the grid show that composite's contents. Grid selection changes are only flagged; a
 * shared 300 ms timer later publishes them to the manager and opens any pending rename. Renames
 * run through label editing, and the manager's info store decides whether a name is accepted. Drag
 * and drop wraps items in DragData, offers Copy when the hovered item accepts them, and restores
 * the selection from before the drag when it leaves, drops or ends. Without a grid, the tree keeps
 * its own multi-selection in _items, with Ctrl, Shift and Ctrl+A handling and painted highlight
 * colors.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Security.Authentication;
using System.Security.Principal;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Branding;
using Talnelio.Common.Windows;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.MessageBoxes;

#endregion

namespace Talnelio.DE2.GUI {
    /// <summary>
    /// Summary description for InfoStorePanel.
    /// </summary>
    public class InfoStorePanel : Panel
    {
        /// <summary>
        /// Set by the grid's SelectedIndexChanged and cleared by RefreshSelectedItems on the next
        /// timer tick, so a burst of grid selection changes leads to one OnSelectionChanged call
        /// per tick instead of one per change.
        /// </summary>
        private bool _gridSelectedIndexChangedFalg;
        /// <summary>
        /// Supplies the info store, image list and context menu, and receives selection, rename,
        /// delete and drag notifications from this panel.
        /// </summary>
        private readonly InfoStoreVisualManager _manager;
        private readonly InfoStorePanelType _type;
        private InfoStoreTreeView _tree;
        private InfoStoreCompositeGrid _grid;
        private Splitter _splitter;
        /// <summary>
        /// Ticks every 300 ms for the tree, the grid and this panel's deferred work (grid selection
        /// publishing and pending renames); it is stopped when the panel is disposed.
        /// </summary>
        private readonly Timer _timer = new Timer();
        /// <summary>
        /// In tree-only panels this is the multi-selection set that is painted and published; in
        /// panels with a grid, a tree selection resets it to just the selected item.
        /// </summary>
        private readonly InfoItemCollection _items = new InfoItemCollection();
        private bool _hasContextMenu;
        /// <summary>
        /// Tree node that was selected before a drag; drag-over moves the tree selection to the
        /// hovered node, and OnTreeDragEnd puts this one back.
        /// </summary>
        private TreeNode _treePreDragSelectedNode;
        /// <summary>
        /// Snapshot of the grid rows selected before the first drag-over on a row; null means no
        /// snapshot is held, and OnGridDragEnd restores and clears it.
        /// </summary>
        private System.Collections.ArrayList _gridPreDragSelectedItems;
        /// <summary>
        /// Grid row last selected as drop target; when the cursor moves to another row it is
        /// deselected unless it was in the pre-drag snapshot.
        /// </summary>
        private ListViewItem _gridLastDropTarget;
        /// <summary>
        /// Item under the cursor at the last drag-over, handed to the manager's EndDragAndDrop when
        /// the drop happens.
        /// </summary>
        private InfoItem _dragTargetItem;
        /// <summary>
        /// True only around the BeginEdit calls made in this class; while false,
        /// OnTreeBeforeLabelEdit cancels any tree label edit, so clicking a label does not start a
        /// rename by itself.
        /// </summary>
        private bool _allowEditTreeLabel;
        /// <summary>
        /// Rename requested by the public BeginRenameInfoItem; the next timer tick consumes it, and
        /// a newer request overwrites an unprocessed one.
        /// </summary>
        private InfoItem _beginRenameItem;
        /// <summary>
        /// Anchor item for Shift range selection in tree-only panels; set on plain or Ctrl
        /// selection and moved to the clicked node after each Shift selection.
        /// </summary>
        private InfoItem _firstItem;
        /// <summary>
        /// Item of the node most recently handled by the before-select or Ctrl+A code.
        /// </summary>
        private InfoItem _infoItem;

        /// <summary>
        /// Defaults to a Full panel with the context menu attached.
        /// </summary>
        internal InfoStorePanel(InfoStoreVisualManager manager): this(manager,InfoStorePanelType.Full) {
        }

        internal InfoStorePanel(InfoStoreVisualManager manager, InfoStorePanelType type): this(manager,type,true) {
        }

        /// <summary>
        /// InitializeComponent reads _type and _hasContextMenu, so both are assigned before it
        /// runs; a null manager is rejected because every view and handler relies on it.
        /// </summary>
        internal InfoStorePanel(InfoStoreVisualManager manager, InfoStorePanelType type, bool hasContextMenu)
        {
            if (manager == null) {
                throw new ArgumentNullException("manager");
            }
            
            _manager = manager;
            _type = type;
            _hasContextMenu = hasContextMenu;
            
            InitializeComponent();
        }

        /// <summary>
        /// Names the tree and grid controls after the runtime type of the info store; for a
        /// PropertiesInfoStore the wrapped store's type name is appended, so a PropertiesInfoStore
        /// over a store of type X gives "PropertiesInfoStoreX".
        /// </summary>
        private string GetInfoStoreName() {
            string name = _manager.InfoStore.GetType().Name;
            if(_manager.InfoStore is PropertiesInfoStore) {
                name += ((PropertiesInfoStore)_manager.InfoStore).BaseInfoStore.GetType().Name;
            }
            return name;
        }

        /// <include file='doc\InfoStorePanel.uex' path='docs/doc[@for="InfoStorePanel.InitializeComponent"]/*' />
        ///<summary>
        ///This function initializes all the components for the InfoStorePanel. 
        ///</summary>
        protected void InitializeComponent() 
        {
            SuspendLayout();

            _tree = new InfoStoreTreeView(_manager);
            _tree.Name = GetInfoStoreName() + "_Tree";
            _tree.Dock = DockStyle.Left;
            _tree.TabIndex = 1;
            _tree.TabStop = true;
            _tree.LabelEdit = true;
            _tree.AllowDrop = true;
            _tree.ImageList = _manager.ImageList;

            if (_hasContextMenu) {
                _tree.ContextMenuStrip = _manager.ContextMenu;
            }

            Version ver = Environment.OSVersion.Version;
            if ( Double.Parse(ver.Major.ToString()+System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator+ver.Minor.ToString()) >= 5.1) {
                _tree.ShowLines = false;
            }
            
            _tree.AfterSelect += new TreeViewEventHandler(OnTreeAfterSelect);
            _tree.BeforeSelect += new TreeViewCancelEventHandler(OnTreeBeforeSelect);
            _tree.MouseDown += new MouseEventHandler(OnTreeMouseDown);
            _tree.NodeMouseClick += new TreeNodeMouseClickEventHandler(OnTreeNodeMouseClick);
            _tree.BeforeLabelEdit += new NodeLabelEditEventHandler(OnTreeBeforeLabelEdit);
            _tree.AfterLabelEdit += new NodeLabelEditEventHandler(OnTreeAfterLabelEdit);
            _tree.KeyDown += new KeyEventHandler(OnTreeKeyDown);
            _tree.KeyUp += new KeyEventHandler(OnTreeKeyUp);
            _tree.Enter += new EventHandler(OnTreeEnter);
            _tree.ItemDrag += new ItemDragEventHandler(OnTreeItemDrag);
            _tree.DragEnter += new DragEventHandler(OnDragEnter);
            _tree.DragLeave += new EventHandler(OnDragLeave);
            _tree.DragOver += new DragEventHandler(OnTreeDragOver);
            _tree.DragDrop += new DragEventHandler(OnDragDrop);
            _tree.KeyUp += new KeyEventHandler(OnKeyUp);
            _timer.Interval = 300;
            _timer.Enabled = true;
            _timer.Tick += new EventHandler(_tree.OnTimerTick);
            _timer.Tick += new EventHandler(OnTimerTick);
            Disposed += new EventHandler(InfoStorePanel_Disposed);

            if (_type != InfoStorePanelType.TargetTreeview) {

                _tree.Size = new Size(200,200);
                _splitter = new Splitter();
                _splitter.Size = new Size(2,10);
                _splitter.Dock = DockStyle.Left;
                _splitter.TabStop = false;

                _grid = new InfoStoreCompositeGrid(_manager);
                _grid.Name = GetInfoStoreName() + "_Grid";
                _grid.Dock = DockStyle.Fill;
                _grid.TabIndex = 2;
                _grid.TabStop = true;
                _grid.SmallImageList = _manager.ImageList;

                if (_hasContextMenu) {
                    _grid.ContextMenuStrip = _manager.ContextMenu;
                }

                _grid.LabelEdit = true;
                _grid.AllowDrop = true;
                _grid.FullRowSelect = false;
                _grid.HideSelection = false;
                _grid.FullRowSelect = true;
                _grid.AllowColumnReorder = true;

                _grid.ItemActivate += new EventHandler(OnGridItemActivate);
                _grid.Enter += new EventHandler(OnGridEnter);
                _grid.KeyDown += new KeyEventHandler(OnGridKeyDown);
                _grid.KeyUp += new KeyEventHandler(OnGridKeyUp);
                _grid.KeyPress += new KeyPressEventHandler(OnGridKeyPress);
                _grid.SelectedIndexChanged += new EventHandler(OnGridSelectedIndexChanged);
                _grid.BeforeLabelEdit += new LabelEditEventHandler(OnGridBeforeLabelEdit);
                _grid.AfterLabelEdit += new LabelEditEventHandler(OnGridAfterLabelEdit);
                _grid.ItemDrag += new ItemDragEventHandler(OnGridItemDrag);
                _grid.DragEnter += new DragEventHandler(OnDragEnter);
                _grid.DragLeave += new EventHandler(OnDragLeave);
                _grid.DragOver += new DragEventHandler(OnGridDragOver);
                _grid.DragDrop += new DragEventHandler(OnDragDrop);
                _grid.KeyUp += new KeyEventHandler(OnKeyUp);
                _timer.Tick += new EventHandler(_grid.OnTimerTick);

                Controls.AddRange(new Control[]{_grid, _splitter, _tree});            
            } else {
                _tree.Dock = DockStyle.Fill;
                Controls.Add(_tree);
            }
        
            ResumeLayout();
        }

        /// <summary>
        /// Releases the tree, the grid and their event subscriptions.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                
                // Handlers are detached before the children are disposed, and the fields are
                // nulled afterwards so the null checks in RefreshItems, RefreshItem and
                // DisposeEvents skip the disposed controls.
                DisposeEvents();

                if(_tree != null) {
                    _tree.Dispose();
                    _tree = null;
                }
                if(_grid != null) {
                    _grid.Dispose();
                    _grid = null;
                }
                Disposed -= InfoStorePanel_Disposed;
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Detaches this panel's handlers from the tree, the grid and the timer, and asks the tree
        /// and grid to drop their own subscriptions through their DisposeEvents methods.
        /// </summary>
        public void DisposeEvents() {
            if(_tree != null) {
                _tree.AfterSelect -= OnTreeAfterSelect;
                _tree.MouseDown -= OnTreeMouseDown;
                _tree.BeforeLabelEdit -= OnTreeBeforeLabelEdit;
                _tree.AfterLabelEdit -= OnTreeAfterLabelEdit;
                _tree.KeyDown -= OnTreeKeyDown;
                _tree.KeyUp -= OnTreeKeyUp;
                _tree.Enter -= OnTreeEnter;
                _tree.ItemDrag -= OnTreeItemDrag;
                _tree.DragEnter -= OnDragEnter;
                _tree.DragLeave -= OnDragLeave;
                _tree.DragOver -= OnTreeDragOver;
                _tree.DragDrop -= OnDragDrop;
                _tree.KeyUp -= OnKeyUp;
                _tree.DisposeEvents();
                if(_timer != null) {
                    _timer.Tick -= _tree.OnTimerTick;
                    _timer.Tick -= OnTimerTick;
                }
            }
            
            // The grid exists only for non-TargetTreeview panels, and it is null after Dispose.
            if(_type != InfoStorePanelType.TargetTreeview && _grid != null) {
                _grid.ItemActivate -= OnGridItemActivate;
                _grid.Enter -= OnGridEnter;
                _grid.KeyDown -= OnGridKeyDown;
                _grid.KeyUp -= OnGridKeyUp;
                _grid.KeyPress -= OnGridKeyPress;
                _grid.SelectedIndexChanged -= OnGridSelectedIndexChanged;
                _grid.BeforeLabelEdit -= OnGridBeforeLabelEdit;
                _grid.AfterLabelEdit -= OnGridAfterLabelEdit;
                _grid.ItemDrag -= OnGridItemDrag;
                _grid.DragEnter -= OnDragEnter;
                _grid.DragLeave -= OnDragLeave;
                _grid.DragOver -= OnGridDragOver;
                _grid.DragDrop -= OnDragDrop;
                _grid.KeyUp -= OnKeyUp;
                _grid.DisposeEvents();
                if(_timer != null) 
                    _timer.Tick -= _grid.OnTimerTick;
            }
        }

        /// <summary>
        /// Force InfoStorePanel to refresh its content.
        /// </summary>
        public void RefreshItems() 
        {
            // Each existing view reloads its contents; the null checks cover TargetTreeview
            // panels, which have no grid, and panels that are already disposed.
            if(_tree != null)
            {
                _tree.RefreshItems();
            }
            if(_grid != null)
            {
                _grid.RefreshItems();
            }
        }

        /// <summary>
        /// Refresh the item without flickering
        /// </summary>
        /// <param name="item"></param>
        /// <param name="refreshChildren"></param>
        public void RefreshItem(InfoItem item, bool refreshChildren)
        {
            // The tree refreshes the item's node, and its children when asked; the grid refreshes
            // only the item's row.
            if(_tree != null) {
                _tree.RefreshInfoItem(item, refreshChildren);
            }
            if(_grid != null)
            {
                _grid.RefreshItem(item);
            }
        }

        /// <summary>
        /// Navigate up in the hierarchy. This method is used by standard functions "UpAFolder" and by "Backspace" key event handling.
        /// </summary>
        public void NavigateUp()
        {
            // Expects the tree's current item to be a non-null CompositeInfoItem; otherwise the
            // cast or the Parent access throws, which the key handlers catch and log.
            CompositeInfoItem i = (CompositeInfoItem)_tree.GetCurrentInfoItem();
            // At a root composite Parent is null, so nothing changes.
            if(i.Parent != null) {
                SelectInfoItem(i.Parent);
            }
        }
            
        /// <summary>
        /// Gets the selected items in the current view (grid or tree).
        /// </summary>
        public InfoItemCollection SelectedInfoItems 
        {
            get 
            {
                InfoItemCollection result;
                // The grid counts as the current view when the panel has one and the tree lacks
                // focus. Reading this property moves keyboard focus to the chosen view. An empty
                // or null grid selection falls back to the tree's selection.
                if(_type != InfoStorePanelType.TargetTreeview && !_tree.Focused) 
                {
                    _grid.Focus();
                    result = _grid.GetSelectedInfoItems();
                    if(result == null || result.Count == 0) {
                        result = _tree.GetSelectedInfoItems();
                    }
                }
                else 
                {
                    _tree.Focus();
                    result = _tree.GetSelectedInfoItems();
                }
                return result;
            }
        }

        /// <summary>
        /// Gets the current item in the current view (grid or tree).
        /// </summary>
        public InfoItem CurrentInfoItem 
        {
            get 
            {
                // Chooses the view by the same rule as SelectedInfoItems and also moves focus to
                // it.
                if(_type != InfoStorePanelType.TargetTreeview && !_tree.Focused)
                {
                    _grid.Focus();
                    return _grid.GetCurrentInfoItem();
                }
                _tree.Focus();
                return _tree.GetCurrentInfoItem();
            }
        }

        /// <summary>
        /// Sets the current item as opened for rename
        /// </summary>
        public void BeginRenameCurrentInfoItem() {
            // Reading CurrentInfoItem focuses the chosen view; the edit box itself opens on a
            // later timer tick.
            BeginRenameInfoItem(CurrentInfoItem);
        }

        /// <summary>
        /// Sets item to be opened for rename
        /// </summary>
        public void BeginRenameInfoItem(InfoItem item) {
            // Only records the request; the private overload opens the edit on the next timer
            // tick, at most about 300 ms later.
            _beginRenameItem = item;
        }

        /// <summary>
        /// The pending request is cleared first, so each request is tried once even when it returns
        /// early or an exception is thrown.
        /// </summary>
        private  void BeginRenameInfoItem() {
            InfoItem item = _beginRenameItem;
            _beginRenameItem = null;

            // Metadata forms never open a rename, and the pending request is dropped.
            if (IsMetadataForm) {
                return;
            }

            if (item == null || !item.CanBeRenamed) {
                return ;
            }

            // The tree is used when it has focus, when there is no grid, or when the item has no
            // row in the grid; otherwise the grid row is edited.
            if (_tree.Focused || _grid == null || _grid.GetInfoItemGridItem(item) == null)
            {
                TreeNode node = _tree.GetInfoItemNode(item);
                if (node != null) {
                    // The flag lets OnTreeBeforeLabelEdit accept this edit and is lowered right
                    // after, so label edits not started here stay cancelled.
                    _allowEditTreeLabel = true;
                    // The edit box starts from DisplayName instead of the tree text from
                    // GetItemTreeText; OnTreeAfterLabelEdit puts the tree text back.
                    node.Text = item.DisplayName;
                    node.BeginEdit();
                    _allowEditTreeLabel = false;
                }
            }
            else
            {
                ListViewItem lvi = _grid.GetInfoItemGridItem(item);
                if(lvi != null) {
                    // As in the tree, the row starts editing from DisplayName, and
                    // OnGridAfterLabelEdit restores the grid text from GetItemGridText.
                    lvi.Text = item.DisplayName;
                    lvi.BeginEdit();
                }
            }
        }

        /// <summary>
        /// Only the grid filters; in tree-only panels the call has no effect.
        /// </summary>
        public void ApplyFilter(InfoStoreFilter filter) {
            if(_grid != null) {
                _grid.ApplyFilter(filter);
            }
        }

        #region Event handlers

        private void OnGridEnter(object sender, EventArgs e)
        {
            // Each event handler catches and logs at WARN level, so an exception is not raised out
            // of the WinForms event.
            try {
                if(_manager.VisualContainer != null) {
                    _manager.VisualContainer.NotifyVisualManagerFocused(_manager);
                }
                _grid.GetCurrentInfoItem();
                _manager.OnSelectionChanged(_grid.GetSelectedInfoItems());
            }
            catch(Exception ex) 
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnGridEnter", ex);
            }
        }

        /// <summary>
        /// Reports focus to the container and publishes the tree's single current item as the
        /// selection.
        /// </summary>
        private void OnTreeEnter(object sender, EventArgs e)
        {
            try {
                if(_manager.VisualContainer != null) {
                    _manager.VisualContainer.NotifyVisualManagerFocused(_manager);
                }
                InfoItem item = _tree.GetCurrentInfoItem();
                _manager.OnSelectionChanged(item);
            }
            catch(Exception ex) 
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnTreeEnter", ex);
            }
        }
        
        /// <summary>
        /// Activating a grid row ignores PropertyItem rows, opens a composite in both grid and
        /// tree, and for any other item selects it and runs StartOpenItemCommand on it.
        /// </summary>
        protected void OnGridItemActivate(object sender, EventArgs e)
        {
            try {
                InfoItem selected = _grid.GetCurrentInfoItem();
                //MetadataItem in active grid
                if(selected is PropertyItem) {
                    return ;
                } 

                // The grid switches to the composite's contents and the tree moves its selection
                // to the same composite.
                if(selected is CompositeInfoItem) {
                    _grid.Composite = (CompositeInfoItem)selected;
                    _tree.SelectInfoItem((CompositeInfoItem)selected);
                } else {
                    SelectInfoItem(selected);
                    if(selected == null) {
                        return;
                    }
                    InfoItem item = selected;
                    // An item with a DeploySource is opened through that source rather than
                    // itself.
                    if(selected.DeploySource != null) {
                        item = selected.DeploySource;
                    }
                    StartOpenItemCommand cmd = new StartOpenItemCommand(_manager,item);
                    // The command runs only when it reports itself enabled.
                    if(cmd.Enabled) {
                        cmd.Execute();
                    }
                }
            }
            catch(Exception ex) 
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnGridItemActivate", ex);
            }
        }

        /// <summary>
        /// Only sets the flag; the timer publishes, so selecting many rows at once (for example
        /// Ctrl+A) causes at most one OnSelectionChanged per tick.
        /// </summary>
        protected void OnGridSelectedIndexChanged(object sender, EventArgs e)
        {
            _gridSelectedIndexChangedFalg = true;
        }

        private void OnTimerTick(object sender, EventArgs e) 
        {
            try {
                RefreshSelectedItems();
                // The selection is published before a pending rename is opened on the same tick.
                BeginRenameInfoItem();
            }
            catch(Exception ex) 
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnTimerTick", ex);
            }
        }
        
        internal void RefreshSelectedItems() {
            // The flag is only set by grid events, so _grid is non-null whenever this branch runs.
            if(_gridSelectedIndexChangedFalg) {
                _grid.GetCurrentInfoItem();
                _manager.OnSelectionChanged(_grid.GetSelectedInfoItems());
                _gridSelectedIndexChangedFalg = false;
            }

        }
        /// <summary>
        /// Selects the item in both views; the rename is deferred to the next timer tick.
        /// </summary>
        public void SelectCreatedInfoItem(InfoItem item, bool beginRename) {
            SelectInfoItem(item);
            if(beginRename) {
                BeginRenameInfoItem(item);
            }
        }
        /// <summary>
        /// Gives the default tree colors back to top-level nodes whose path matches an item in
        /// _items, undoing HighlightSelectedNodes; only root nodes are checked, and for them
        /// FullPath is their text.
        /// </summary>
        protected void RemoveHighlightFromNodes()
        {
            try
            {
                // With an empty set there is nothing painted to reset.
                if (_items.Count == 0) return;
                System.Drawing.Color colorBack = System.Drawing.Color.FromName("backColor");
           
                System.Drawing.Color colorForeColor = System.Drawing.Color.FromName("foreColor");
                foreach (TreeNode node in _tree.Nodes)
                {
                    // The colors to restore are read from the tree view once a root node matching
                    // the first item is found; matching compares Name to FullPath ignoring case.
                    if (node.FullPath.Equals(_items[0].Name, StringComparison.OrdinalIgnoreCase))
                    {
                        colorBack = node.TreeView.BackColor;
                        colorForeColor = node.TreeView.ForeColor;
                        break;
                    }
                }
                foreach (TreeNode node in _tree.Nodes)
                {
                    // A node needs resetting once, so the inner loop stops at its first matching
                    // item.
                    foreach (InfoItem item in _items)
                    {
                        if (node.FullPath.Equals(item.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            node.BackColor = colorBack;
                            node.ForeColor = colorForeColor;
                            break;
                        }
                    }
                }
            }
            catch(Exception ex) 
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in removing paint from nodes", ex);
            }
        }

        /// <summary>
        /// TreeView allows one SelectedNode, so extra selections are shown by painting every
        /// top-level node whose path matches an item in _items with system highlight colors;
        /// exceptions are left to the calling handler's catch.
        /// </summary>
        protected void HighlightSelectedNodes()
        {
                foreach (TreeNode node in _tree.Nodes)
                {
                    foreach (InfoItem item in _items)
                    {
                        if (node.FullPath.Equals(item.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            node.BackColor = SystemColors.Highlight;
                            node.ForeColor = SystemColors.HighlightText;
                        }
                    }
                }
        }

        /// <summary>
        /// When at least two items are selected and the node for the last one is Ctrl-clicked, the
        /// selection is moved to the previous item's node, the clicked node and back again, so
        /// SelectedNode ends on the previous item's node.
        /// </summary>
        protected void OnTreeNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            try
            {
                // ModifierKeys is compared for equality, so Ctrl together with Shift or Alt does
                // not count here.
                if (_items.Count > 1 && Control.ModifierKeys == Keys.Control)
                {
                    InfoItem item;
                    item = _items[_items.Count - 1];
                    TreeNode node;
                    if (e.Node.FullPath.Equals(item.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        if (_tree.ItemToNode.TryGetValue(_items[_items.Count - 2], out node))
                        {
                            _tree.SelectedNode = node;
                            _tree.SelectedNode = e.Node;
                            _tree.SelectedNode = node;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnTreeNodeMouseClick", ex);
            }
        }

        protected void OnTreeBeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            _items.InfoItemsHash.Clear();
            // With an empty set the method returns before the anchor logic below, so _firstItem is
            // not updated on this selection.
            if (_items.Count == 0) return;
            System.Drawing.Color colorBack = System.Drawing.Color.FromName("backColor");
            System.Drawing.Color colorForeColor = System.Drawing.Color.FromName("foreColor");
            // Reads the tree's own colors: in tree-only panels only when the first selected item
            // has a node, with a grid from the first root node.
            foreach (TreeNode node in _tree.Nodes)
            {
                TreeNode tempNode;
                if ((_grid == null) && (_tree.ItemToNode.Count > 0) 
                        && _tree.ItemToNode.TryGetValue(_items[0], out tempNode))
                {
                    colorBack = node.TreeView.BackColor;
                    colorForeColor = node.TreeView.ForeColor;
                    break;
                }
                if (_grid == null)
                    continue;
                colorBack = node.TreeView.BackColor;
                colorForeColor = node.TreeView.ForeColor;
                break;
            }
            // In tree-only panels every root node gets the tree colors back, erasing the painted
            // highlight before OnTreeAfterSelect repaints; with a grid, the first root node makes
            // the method return here.
            foreach (TreeNode node in _tree.Nodes)
            {
                if (_grid == null)
                {
                    node.BackColor = colorBack;
                    node.ForeColor = colorForeColor;
                }
                else
                    return;
            }

            try
            {
                // A Ctrl-click on a node that is already selected cancels the selection change,
                // removes its item from the set and repaints the remaining highlights, toggling
                // the item off.
                if (Control.ModifierKeys == Keys.Control)
                {
                    foreach (InfoItem i in _items)
                    {
                        if (e.Node.FullPath.Equals(i.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            e.Cancel = true;
                            RemoveHighlightFromNodes();
                            _items.Remove(i);
                            HighlightSelectedNodes();
                            return;
                        }
                    }
                }
                // Records the target root node's item; without Shift it also becomes the range
                // anchor, with Shift the old anchor is kept for the range.
                foreach (TreeNode n in _tree.Nodes)
                {

                    if (e.Node == n)
                    {
                        _infoItem = n.Tag as InfoItem;
                        if (Control.ModifierKeys == Keys.Shift)
                            break;
                        _firstItem = _infoItem;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnTreeBeforeSelect", ex);
            }
        }


        /// <summary>
        /// In tree-only panels keeps _items by modifier: Ctrl toggles the item, Shift adds a range,
        /// a plain click replaces the set. With a grid, the grid follows the tree and _items
        /// becomes the single item. Either way _items is then published to the manager.
        /// </summary>
        protected void OnTreeAfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                InfoItem item = _tree.GetCurrentInfoItem();
                if (_grid == null)
                {
                    if (Control.ModifierKeys == Keys.Control)
                    {
                        // Ctrl adds a new item or removes an existing one, then the highlight is
                        // repainted.
                        if (!_items.Contains(item))
                        {
                            _items.Add(item);
                        }
                        else
                        {
                            RemoveHighlightFromNodes();
                            _items.Remove(item);
                        }
                        HighlightSelectedNodes();
                    }
                    else
                    {
                        if (Control.ModifierKeys == Keys.Shift)
                        {
                            // Shift adds every node between the anchor and the clicked node. For
                            // example, anchor at index 2 and click at index 5 adds nodes 2 to 5; a
                            // click at index 0 swaps the ends and adds 0 to 2.
                            System.Collections.Generic.Queue<TreeNode> list = new System.Collections.Generic.Queue<TreeNode>();
                            TreeNode firstNode = null;
                            foreach (TreeNode node in _tree.Nodes)
                            {
                                // The anchor is looked up by name among root nodes; if it is not
                                // found, no range is added.
                                if (_firstItem != null && node.FullPath.Equals(_firstItem.Name, StringComparison.OrdinalIgnoreCase))
                                {
                                    firstNode = node;
                                    break;
                                }
                            }
                            TreeNode secondNode = e.Node;
                            if (firstNode != null)
                            {
                                int startindex = firstNode.Index;
                                int endindex = secondNode.Index;
                                if (endindex < startindex)
                                {
                                    TreeNode tempNode = firstNode;
                                    firstNode = secondNode;
                                    secondNode = tempNode;
                                    startindex = firstNode.Index;
                                    endindex = secondNode.Index;
                                }
                                TreeNode rangeNode = firstNode;
                                // Index and NextNode are sibling positions, so the walk starts at
                                // the lower node and visits endindex - startindex + 1 siblings.
                                for (int i = startindex; i <= endindex; i++)
                                {
                                    // Holds 1 when the current node's path already matches a
                                    // selected item, so that node is not queued again.
                                    int alreadySelected = 0;
                                    foreach (InfoItem selectedItem in _items)
                                    {
                                        if (rangeNode.FullPath.Equals(selectedItem.Name, StringComparison.OrdinalIgnoreCase))
                                        {
                                            alreadySelected = 1;
                                        }
                                    }
                                    if (alreadySelected == 0)
                                    {
                                        list.Enqueue(rangeNode);
                                    }
                                    rangeNode = rangeNode.NextNode;
                                }
                            }
                            foreach (TreeNode node in list)
                            {
                                InfoItem nodeItem = node.Tag as InfoItem;
                                // The Contains check compares items, so an item reached through
                                // another matching node is still not added twice.
                                if (!_items.Contains(nodeItem))
                                {
                                    _items.Add(nodeItem);
                                }
                            }
                            HighlightSelectedNodes();
                            // The clicked root node becomes the new anchor, so the next
                            // Shift-click extends from it.
                            foreach (TreeNode n in _tree.Nodes)
                            {
                                if (e.Node == n)
                                {
                                    _firstItem = n.Tag as InfoItem;
                                }
                            }
                        }
                        else if (_items != null)
                        {
                            // A plain click clears the painted highlight and leaves only the
                            // clicked item in the set.
                            if (_items.Count > 0)
                            {
                                RemoveHighlightFromNodes();
                                _items.Clear();
                            }
                            _items.Clear();
                            _items.Add(item);
                        }
                    }
                }
                // Skipped while a drag is in progress, because drag-over moves the tree selection
                // to the hovered node and the grid should keep its contents.
                if (_grid != null && !_manager.DragAndDropInProgress) {
                    if(item == null) {
                        _grid.Composite = null;
                    } else if(item is CompositeInfoItem) {
                        _grid.Composite = (CompositeInfoItem)item;
                    } else if(item.Parent != null && _grid.Composite == item.Parent) {
                        _grid.SelectInfoItem(item);
                    }
                    // With a grid, _items holds just this item, which may be null.
                    _items.Clear();
                    _items.Add(item);
                }
                _manager.OnSelectionChanged(_items);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnTreeAfterSelect", ex);
            }
        }

        /// <summary>
        /// Null is ignored. Calls from another thread are posted to the UI thread with BeginInvoke
        /// and run later, so the selection is not yet applied when this call returns.
        /// </summary>
        public void SelectInfoItem(InfoItem item) {
            if(item == null) {
                return;
            }

            if (InvokeRequired) {
                BeginInvoke(new Action<InfoItem>(SelectInfoItem), item);
                return;
            }
            // The tree selects a composite itself, or the parent of any other item.
            if(item is CompositeInfoItem) {
                _tree.SelectInfoItem((CompositeInfoItem)item);
            } else if(item.Parent != null) {
                _tree.SelectInfoItem(item.Parent);
            }

            // During a drag the grid is left alone; a composite opens in the grid, and another
            // item is selected only if the grid already shows its parent.
            if(_grid != null && !_manager.DragAndDropInProgress) {
                if(item is CompositeInfoItem) {
                    _grid.Composite = (CompositeInfoItem)item;
                    return;
                }
                if(item.Parent != null && _grid.Composite == item.Parent) {
                    _grid.SelectInfoItem(item);
                }
                
            }
        }
        
        private void OnGridKeyDown(object sender, KeyEventArgs e)
        {
            try {
                // Acts only on keys pressed without Shift, Ctrl or Alt: Backspace goes up a level,
                // F2 asks the manager to rename the current item, F5 reloads the grid.
                if(!e.Shift && !e.Control && !e.Alt) {
                    switch(e.KeyCode) {
                        case Keys.Back :
                            NavigateUp();
                            break;
                        case Keys.F2 :
                            _manager.BeginRenameCurrentItem();
                            break;
                        case Keys.F5 :
                            _grid.RefreshItems();
                            break;
                    }
                }
            }
            catch(Exception ex) 
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnGridKeyDown", ex);
            }
        }

        private void OnGridKeyUp(object sender, KeyEventArgs e) {
            try {
                // Delete acts on key release; each read of SelectedInfoItems focuses a view and
                // queries it again.
                if(!e.Shift && !e.Control && !e.Alt ) {
                    if(e.KeyCode == Keys.Delete) {
                        if(SelectedInfoItems != null && SelectedInfoItems.Count > 0) {
                            _manager.BeginDeleteItem(SelectedInfoItems);
                        }
                    }
                }
            }
            catch(Exception ex) 
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnGridKeyUp", ex);
            }
        }

        private void OnGridKeyPress(object sender, KeyPressEventArgs e) {
            try {
                // Ctrl+A arrives in KeyPress as the control character with code 1, and it selects
                // every row in the grid.
                if(e.KeyChar == 1) {
                    foreach(ListViewItem item in _grid.Items) {
                        item.Selected = true;
                    }
                }
            }
            catch(Exception ex) 
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnGridKeyPress", ex);
            }
        }

        private void OnTreeKeyDown(object sender, KeyEventArgs e)
        {
            try {
                // F2 asks the manager to rename; F5 remembers the current composite, reloads the
                // tree and selects it again. The cast throws for a non-composite current item, and
                // the handler logs it.
                if(!e.Shift && !e.Control && !e.Alt ) {
                    switch(e.KeyCode) {
                        case Keys.F2 :
                            _manager.BeginRenameCurrentItem();
                            break;
                        case Keys.F5 :
                            CompositeInfoItem ci = (CompositeInfoItem)_tree.GetCurrentInfoItem();
                            _tree.RefreshItems();
                            if(ci != null) {
                                _tree.SelectInfoItem(ci);
                            }
                            break;
                    }
                }
            }
            catch(Exception ex) 
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnTreeKeyDown", ex);
            }

        }

        private void OnTreeKeyUp(object sender, KeyEventArgs e) {
            try {
                if(!e.Shift && !e.Control && !e.Alt ) {
                    if(e.KeyCode == Keys.Delete) {
                        // The single current item is passed to the manager as an
                        // InfoItemCollection for deletion.
                        if(CurrentInfoItem != null) {
                            _manager.BeginDeleteItem((InfoItemCollection)CurrentInfoItem);
                        }
                    }
                }
            }
            catch(Exception ex) 
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnTreeKeyUp", ex);
            }
        }


        private void OnTreeBeforeLabelEdit(object sender, NodeLabelEditEventArgs e) {            
            try {
                // Cancels edits that BeginRenameInfoItem did not start, and edits of items that
                // cannot be renamed. The item is the edited node's: Mono focuses the edit box first.
                InfoItem item = _tree.GetItemByNode(e.Node);
                if(item == null || !item.CanBeRenamed || !_allowEditTreeLabel) {
                    e.Node.Text = e.Node.Text;
                    e.CancelEdit = true;
                }
            }
            catch(Exception ex) 
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnTreeBeforeLabelEdit", ex);
            }
        }

        /// <summary>
        /// Rows that cannot be renamed get their grid text back and the edit is cancelled; unlike
        /// the tree, grid edits are not limited to those opened by BeginRenameInfoItem.
        /// </summary>
        private void OnGridBeforeLabelEdit(object sender, LabelEditEventArgs e) {
            try 
            {
                InfoItem item = _grid.GetItemByListViewItem(_grid.Items[e.Item]);
                if(!item.CanBeRenamed) {
                    _grid.Items[e.Item].Text = _manager.GetItemGridText(item);
                    e.CancelEdit = true;
                }
            }
            catch(Exception ex) 
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnGridBeforeLabelEdit", ex);
            }
        }
        
        /// <summary>
        /// The tree's own label commit is always cancelled and the node text is rebuilt with
        /// GetItemTreeText, so any rename happens only through RenameItem. A null Label means the
        /// edit ended without a new label, and no rename is tried.
        /// </summary>
        private void OnTreeAfterLabelEdit(object sender, NodeLabelEditEventArgs e) {
            try {
                InfoItem item = _tree.GetItemByNode(e.Node);
                string oldTreeLabel = e.Node.Text;
                bool renameResult = false;
                if(e.Label != null)
                { //start rename only in this case if tap event
                    renameResult = RenameItem(item, e.Label);
                }
                e.CancelEdit = true;
                e.Node.Text = _manager.GetItemTreeText(item);
                // When a rename was tried and failed, the edit opens again on DisplayName so the
                // user can correct the name.
                if(!renameResult && e.Label != null) {
                    OnTreeBeforeLabelEdit(this,new NodeLabelEditEventArgs(e.Node, oldTreeLabel));
                    // The flag lets the reopened edit pass OnTreeBeforeLabelEdit.
                    _allowEditTreeLabel = true;
                    e.Node.Text = item.DisplayName;
                    e.Node.BeginEdit(); // again start edit the item
                    _allowEditTreeLabel = false;
                }
            }
            catch(Exception ex) 
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnTreeAfterLabelEdit", ex);
            }
        }

        private void OnGridAfterLabelEdit(object sender, LabelEditEventArgs e) {
            try {
                // Cancelled first so the ListView never keeps the raw label; the row text is
                // rebuilt from GetItemGridText after the rename attempt.
                e.CancelEdit = true;
                InfoItem item = _grid.GetItemByListViewItem(_grid.Items[e.Item]);
                bool renameResult = false;
                if(e.Label != null)
                { //start rename only in this case if tap event
                    renameResult = RenameItem(item, e.Label);
                }
                _grid.Items[e.Item].Text = _manager.GetItemGridText(item);
                if(!renameResult && e.Label != null)
                {
                    // The reopened edit goes to the first selected row, which is expected to be
                    // the row that was just edited.
                    _grid.SelectedItems[0].BeginEdit(); // again start edit the item
                }
            }
            catch(Exception ex) 
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnGridAfterLabelEdit", ex);
            }
        }

        /// <summary>
        /// Trims the new name, so " Report " becomes "Report". An empty or blank name is skipped
        /// with no message and returns true, which closes the edit. A message from CanRenameItem or
        /// RenameItem is shown as an error and makes the result false.
        /// </summary>
        private bool RenameItem(InfoItem item, string newName) {
            if (newName != null)
                newName = newName.Trim();
            string message = null;

            // The manager only renames after the info store's CanRenameItem accepts the name; a
            // refusal leaves its reason in message.
            if (!String.IsNullOrEmpty(newName) && _manager.InfoStore.CanRenameItem(item, newName, out message)) {
                _manager.RenameItem(item, newName, out message);
            }

            if (message != null) {
                MessageBoxManager.Instance.Show(this, message,
                        Branding.ProductName, MessageBoxButtons.OK,
                        MessageBoxIcon.Error,
                        MessageBoxDefaultButton.Button1);
                Talnelio.Common.Windows.Utils.SendLeftMouseUp();
            }
            return message == null;
        }

        #endregion

        #region Drag and drop

        private void OnTreeMouseDown(object sender, MouseEventArgs e)
        {
            try 
            {
                // Right-click selects the node under the cursor, so the context menu and the
                // current item refer to the clicked node.
                if(e.Button == MouseButtons.Right) 
                {
                    TreeNode nodeAtCursor = _tree.GetNodeAtCursor();
                    if(nodeAtCursor != null) {
                        _tree.SelectedNode = nodeAtCursor;
                    }
                }
            }
            catch(Exception ex) 
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnTreeMouseDown", ex);
            }
        }

        private void OnTreeItemDrag(object sender, ItemDragEventArgs e)
        {
            try 
            {
                // Remembered so OnTreeDragEnd can restore the selection after drag-over has moved
                // it.
                _treePreDragSelectedNode = _tree.SelectedNode;

                InfoItem item = _tree.GetItemByNode((TreeNode)e.Item);
                // The single dragged item is passed on as an InfoItemCollection.
                OnItemDrag((InfoItemCollection)item);
            }
            catch(Exception ex) 
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnTreeItemDrag", ex);
            }
        }

        private void OnGridItemDrag(object sender, ItemDragEventArgs e)
        {
            try 
            {
                ((ListViewItem)e.Item).Selected = true;
                InfoItemCollection infoItems = new InfoItemCollection();
                foreach (ListViewItem item in _grid.SelectedItems)
                {
                    infoItems.Add(_grid.GetItemByListViewItem(item));
                }
                OnItemDrag(infoItems);
            }
            catch(Exception ex) 
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnGridItemDrag", ex);
            }
        }
        
        private void OnItemDrag(InfoItemCollection items) {
            try 
            {
                DragData data = new DragData();
                data.InfoItems = items;
                // The data is offered for Copy only; DoDragDrop returns when the drag operation
                // has finished.
                DoDragDrop(data, DragDropEffects.Copy);
            }
            catch(Exception ex)
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnItemDrag", ex);
            }
        }

        private void OnDragEnter(object sender, DragEventArgs e)
        {
            try 
            {
                // Clears the previous target; when the tree is entered by a drag that started
                // elsewhere, its current selection is captured for restoring.
                _dragTargetItem = null;
                if(sender == _tree && _treePreDragSelectedNode == null)
                {
                    _treePreDragSelectedNode = _tree.SelectedNode;
                }

                DragData data = e.Data.GetData(typeof(DragData)) as DragData;
                // Data other than DragData is refused, and the manager is told a drag started with
                // no items.
                if(data == null) {
                    _manager.StartDragAndDrop(null);
                    e.Effect = DragDropEffects.None;
                }
                else {
                    _manager.StartDragAndDrop(data.InfoItems);
                    e.Effect = GetDragDropEffect(e.AllowedEffect, e.KeyState);
                }
            }
            catch(Exception ex) 
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnDragEnter", ex);
            }
        }

        private void OnTreeDragOver(object sender, DragEventArgs e)
        {
            try 
            {
                // Converts screen to client coordinates; the node under the cursor becomes both
                // the target and the tree selection, and empty space leaves no target, giving
                // None.
                Point pt = ((Control)sender).PointToClient(new Point(e.X, e.Y));
                TreeNode target = _tree.GetNodeAt(pt.X, pt.Y);
                _dragTargetItem = null;
                if(target != null)
                {
                    _dragTargetItem = _tree.GetItemByNode(target);
                    _tree.SelectedNode = target;
                }
                e.Effect = OnDragOver(e, _dragTargetItem);
            }
            catch(Exception ex) 
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnTreeDragOver", ex);
            }
        }
        
        private void OnGridDragOver(object sender, DragEventArgs e)
        {
            try 
            {
                Point pt = ((Control)sender).PointToClient(new Point(e.X, e.Y));
                _dragTargetItem = null;
                ListViewItem target = _grid.GetItemAt(pt.X, pt.Y);
                // Empty grid space targets the composite the grid is showing.
                if(target == null)
                {
                   _dragTargetItem = _grid.Composite;
                }
                else
                {
                    // On the first hover over a row, the current selection is copied and the panel
                    // subscribes to the manager's DragDropEnded, so the selection can be restored
                    // after the drop.
                    if(_gridPreDragSelectedItems == null)
                    {
                        _gridPreDragSelectedItems = new System.Collections.ArrayList();
                        foreach(ListViewItem item in _grid.SelectedItems)
                        {
                            _gridPreDragSelectedItems.Add(item);
                        }
                        _manager.DragDropEnded += OnDragDropEnded;            
                    }

                    // The hovered row is selected as feedback only when the target changes.
                    if(_gridLastDropTarget != target)
                    {
                        target.Selected = true;
                    }
                    _dragTargetItem = _grid.GetItemByListViewItem(target);
                }

                // The previous target is deselected unless it was selected before the drag.
                if(_gridLastDropTarget != target)
                {
                    if(_gridLastDropTarget != null) {
                        if(_gridPreDragSelectedItems == null || !_gridPreDragSelectedItems.Contains(_gridLastDropTarget)) {
                            _gridLastDropTarget.Selected = false;
                        }
                    }

                    _gridLastDropTarget = target;
                }
                e.Effect = OnDragOver(e,_dragTargetItem);
            }
            catch(Exception ex) 
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnGridDragOver", ex);
            }
        }

        /// <summary>
        /// Gives Copy when the target accepts a copy of at least one dragged item; for example,
        /// with two dragged items of which only one is accepted, the result is still Copy. No
        /// target or foreign data gives None.
        /// </summary>
        private DragDropEffects OnDragOver(DragEventArgs e,InfoItem targetItem) {
            try 
            {
                DragData data = e.Data.GetData(typeof(DragData)) as DragData;
                if(data == null) {
                    return DragDropEffects.None;
                }
                else {
                    InfoItemCollection infoItems = data.InfoItems;
                    if(targetItem == null)
                    {
                        return DragDropEffects.None;
                    }
                    else
                    {
                        DragDropEffects effect  = DragDropEffects.None;
                        foreach(InfoItem item in infoItems)
                        {
                            if(targetItem.AcceptsCopyOfItem(item))
                            {
                                effect |= DragDropEffects.Copy;
                            }
                        }
                        // The combined effect is then passed through GetDragDropEffect with the
                        // current key state.
                        return GetDragDropEffect(effect,e.KeyState);
                    }
                }
            }
            catch(Exception ex) 
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnDragOver", ex);
            }
            return DragDropEffects.None;
        }
        
        private void OnDragLeave(object sender, EventArgs e)
        {
            try 
            {
                // Leaving the control restores both views' pre-drag selections and tells the
                // manager the drag left.
                OnTreeDragEnd();
                OnGridDragEnd();
                _manager.LeaveDragAndDrop();
                _dragTargetItem = null;
            }
            catch(Exception ex) 
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnDragLeave", ex);
            }
        }

        private void OnDragDrop(object sender, DragEventArgs e)
        {
            try 
            {
                // Both selections are restored before the manager performs the drop on the last
                // hovered target with the chosen effect.
                OnTreeDragEnd();
                OnGridDragEnd();
                _manager.EndDragAndDrop(_dragTargetItem, e.Effect);
                _dragTargetItem = null;
            }
            catch(Exception ex) 
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnDragDrop", ex);
            }
        }

        private void OnTreeDragEnd() {
            if(_treePreDragSelectedNode != null  && _tree.SelectedNode != _treePreDragSelectedNode) {
                _tree.SelectedNode = _treePreDragSelectedNode;
            }
            _treePreDragSelectedNode = null;
        }

        private void OnGridDragEnd()
        {
            if(_gridPreDragSelectedItems != null) {
                _grid.SelectedItems.Clear();
                foreach(ListViewItem item in _gridPreDragSelectedItems) {
                    item.Selected = true;
                }
                _gridPreDragSelectedItems = null;
            }
        }

        private void OnDragDropEnded(object sender, InfoDragDropEventArgs e) {
            try 
            {
                // Unsubscribes itself, so each subscription made in OnGridDragOver handles one
                // drag end.
                _manager.DragDropEnded -= OnDragDropEnded;
                _dragTargetItem = null;
                OnTreeDragEnd();
                OnGridDragEnd();
            }
            catch(Exception ex) 
            {
                Log.WriteLine(LogLevel.WARN, this, "Exception in OnDragDropEnded", ex);
            }
        }

        /// <summary>
        /// Bit 8 of KeyState is the Ctrl key. Both checks return Copy when Copy is allowed, so the
        /// result is Copy when allowedEffects includes Copy and None otherwise: Copy|Move gives
        /// Copy, Move alone gives None.
        /// </summary>
        static DragDropEffects GetDragDropEffect(DragDropEffects allowedEffects, int keyState) {
            const int CTRL = 8;
            if((keyState & CTRL) != 0 && (allowedEffects & DragDropEffects.Copy) != 0) {
                return DragDropEffects.Copy;
            }
            if((allowedEffects & DragDropEffects.Copy) != 0) {
                return DragDropEffects.Copy;
            }
            return DragDropEffects.None;
        }
        #endregion

        /// <summary>
        /// Gets the tree view component.
        /// </summary>
        public InfoStoreTreeView TreeView 
        {
            get { return _tree; }
        }

        /// <summary>
        /// Gets the grid view component.
        /// </summary>
        public InfoStoreCompositeGrid Grid 
        {
            // Null for TargetTreeview panels and after disposal.
            get { return _grid; }
        }

        public Splitter Splitter 
        {
            // Null for TargetTreeview panels.
            get { return _splitter; }
        }

        public InfoStorePanelType PanelType 
        {
            get { return _type;}
        }

        public InfoStoreVisualManager InfoStoreVisualManager {
            get { return _manager; }
        }

        /// <summary>
        /// When true, pending renames are dropped instead of opening an edit box.
        /// </summary>
        public bool IsMetadataForm { get; set; }

        /// <summary>
        /// Attached to the KeyUp of both views but acts only in tree-only panels: exactly Ctrl+A
        /// paints all root nodes, adds their items to _items without duplicates, and publishes the
        /// set.
        /// </summary>
        private void OnKeyUp(object sender,KeyEventArgs e)
        {
            if (_grid == null)
            {
                if (e.KeyData == (Keys.Control | Keys.A))
                {
                    foreach (TreeNode node in _tree.Nodes)
                    {
                        node.BackColor = SystemColors.Highlight;
                        node.ForeColor = SystemColors.HighlightText;
                    }
                    foreach (TreeNode node in _tree.Nodes)
                    {
                        _infoItem = node.Tag as InfoItem;
                        if (!_items.Contains(_infoItem))
                        {
                            _items.Add(_infoItem);
                        }
                    }
                    _manager.OnSelectionChanged(_items);
                }
            }
        }

        private void InfoStorePanel_Disposed(object sender, EventArgs e)
        {
            _timer.Stop();
        }
    }
}

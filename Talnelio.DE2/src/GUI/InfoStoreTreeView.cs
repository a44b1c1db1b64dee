/*
 * Mirrors the composite items of an InfoStore as a lazily filled WinForms tree. A node whose
 * children have not been built holds one placeholder child, so it shows an expand glyph; the real
 * children are created on expand. Store events only record items in the add, remove, modify and
 * move collections. OnTimerTick later applies them in a fixed order: additions, updates, removals,
 * moves, then a pending selection. RefreshItems only raises a flag, so the next tick rebuilds the
 * whole tree from the store roots and restores the selection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Windows;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;

namespace Talnelio.DE2.GUI
{
    /// <summary>
    /// Keeps ItemToNode as the map from each shown item to its node; the map is locked during most
    /// reads and writes here.
    /// </summary>
    public class InfoStoreTreeView : TreeViewEx, IInfoStoreVisualControl
    {
        /// <summary>
        /// Supplies the store, the visibility rule, the sorter and each node's text, colors, icons
        /// and tooltip; set to null on dispose.
        /// </summary>
        protected InfoStoreVisualManager _manager;
        /// <summary>
        /// Selection saved by OnTimerTick before a rebuild, so ActualRefreshItems can reselect the
        /// same item afterwards.
        /// </summary>
        protected CompositeInfoItem _selectedItem;
        /// <summary>
        /// Selection postponed by SelectInfoItem; the next tick without a refresh applies it and
        /// then clears it, even if selecting fails.
        /// </summary>
        protected CompositeInfoItem _itemToSelect;
        /// <summary>
        /// Set by RefreshItems and cleared by OnTimerTick just before it runs the full rebuild.
        /// </summary>
        protected bool _refreshItems;
        /// <summary>
        /// Static, so every instance shares it: the thread that ran the first constructor.
        /// ActualRefreshItems and SelectInfoItem compare against it to decide whether to defer.
        /// </summary>
        protected static Thread _mainThread;
        /// <summary>
        /// Non-null only during BeforeExpand. During that event the node's IsExpanded is still
        /// false, so AddItem checks this field to treat the node as open.
        /// </summary>
        private TreeNode _currentlyExpandingNode;
        /// <summary>
        /// Signatures used with BeginInvoke to repeat a call on the control's thread.
        /// </summary>
        delegate void RefreshItemNodeDelegate(InfoItem item, bool refreshChildren);
        delegate void UpdateItemNodeDelegate(CompositeInfoItem item, TreeNode node, bool forceUpdate);

        /// <summary>
        /// Text of the placeholder child node. It is recognised by comparing text, only when it is
        /// a node's single child.
        /// </summary>
        protected const string DummyNodeName = @"{C1361263-0D86-49c0-9246-7E8415FD13BE}";

        /// <summary>Ctor.</summary>
        public InfoStoreTreeView(InfoStoreVisualManager manager)
        {
            if (manager == null)
                throw new ArgumentNullException("manager");

            // With the sorter set, nodes are ordered as they are inserted, not by the order in
            // which items arrive.
            this.TreeViewNodeSorter = manager.GetTreeNodeSorter();
            this.ShowNodeToolTips = true;

            _manager = manager;
            InfoStore infoStore = _manager.InfoStore;
            // Every subscription here must be undone in DisposeEvents. Deployed events go to
            // OnItemModified, so they only queue a node update.
            infoStore.InfoItemAdded += OnItemAdded;
            infoStore.InfoItemRemoved += OnItemRemoved;
            infoStore.InfoItemModified += OnItemModified;
            infoStore.InfoItemDeployed += OnItemModified;
            infoStore.PropertySetModified += OnPropertySetModified;

            // The expand handler fills a node with real children before it opens.
            this.BeforeExpand += this.InfoStoreTreeViewBeforeExpand;

            this.HideSelection = false;
            // Only the first instance in the process sets the main thread.
            if (_mainThread == null)
                _mainThread = Thread.CurrentThread;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // ClearItems runs before _manager is nulled, and DisposeEvents needs _manager to
                // find the store it must detach from.
                ClearItems();
                DisposeEvents();

                _manager = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// After Dispose has nulled _manager, only the BeforeExpand handler is detached here.
        /// </summary>
        public void DisposeEvents()
        {
            this.BeforeExpand -= this.InfoStoreTreeViewBeforeExpand;

            if (_manager != null)
            {
                InfoStore infoStore = _manager.InfoStore;

                if (infoStore != null)
                {
                    infoStore.InfoItemAdded -= OnItemAdded;
                    infoStore.InfoItemRemoved -= OnItemRemoved;
                    infoStore.InfoItemModified -= OnItemModified;
                    infoStore.InfoItemDeployed -= OnItemModified;
                    infoStore.PropertySetModified -= OnPropertySetModified;
                }
            }
        }

        /// <summary>
        /// May run on any thread, so it only records the item; the tree is changed later in
        /// OnTimerTick.
        /// </summary>
        protected void OnItemAdded(object sender, InfoItemModifiedEventArgs e)
        {
            // Non-composite items have no node, and before the control is created there is no tree
            // to update.
            if (!(e.Item is CompositeInfoItem) || !Created)
                return;

            // Additions during a store load are dropped; nodes for them are created by a full
            // rebuild from the roots.
            if (_manager.InfoStore.IsLoading)
                return;

            // Locks are taken in the order remove, move, add.
            lock (_itemsToRemove)
            {
                lock (_itemsToMove)
                {
                    lock (_itemsToAdd)
                    {
                        // A removal followed by an addition of the same item before the next tick
                        // becomes a move. For example, an item moved from parent A to parent B
                        // raises Removed and then Added; it ends up only in _itemsToMove, so the
                        // tick recreates its node under B.
                        if (_itemsToRemove.Contains(e.Item))
                        {
                            _itemsToRemove.Remove(e.Item);
                            _itemsToMove.Add(e.Item);
                            return;
                        }

                        if (e.Item == null) return;
                        _itemsToAdd.Add(e.Item);
                    }
                }
            }
        }

        /// <summary>
        /// Runs in the UI event just before a node opens. It replaces the node's placeholder with
        /// the real children.
        /// </summary>
        private void InfoStoreTreeViewBeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            _currentlyExpandingNode = e.Node;

            // Painting is suspended while the children are added one by one.
            this.BeginUpdate();
            // Expansion is cancelled only when the node has a placeholder but its Tag is not a
            // composite item.
            if (!CalcParentNodeChildren(e.Node))
                e.Cancel = true;
            this.EndUpdate();

            _currentlyExpandingNode = null;
        }

        /// <summary>
        /// Returns true when the node has no placeholder, or after it has replaced one with real
        /// children. Returns false only when a placeholder sits under a node that has no composite
        /// item.
        /// </summary>
        private bool CalcParentNodeChildren(TreeNode node)
        {
            // A node counts as unfilled only when its single child is the placeholder.
            if (node.Nodes.Count == 1 && node.Nodes[0].Text == DummyNodeName)
            {
                InfoItem item = GetItemByNode(node);
                CompositeInfoItem citem;
                if (item != null && (citem = item as CompositeInfoItem) != null)
                {
                    // The placeholder is removed first. Then AddItem, and a nested call made
                    // through AddItem's ancestor walk, no longer see this node as unfilled and
                    // will not fill it twice.
                    node.Nodes[0].Remove();

                    // Only composite children get nodes. Each one goes through AddItem, so
                    // visibility, the map and the child's own placeholder are handled there.
                    foreach (CompositeInfoItem child in citem.Children.OfType<CompositeInfoItem>())
                        AddItem(child);
                }
                else
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Creates the node for a composite item if its parent node exists, or gives a collapsed
        /// parent a placeholder. Repeated calls for an item already in the map change nothing.
        /// </summary>
        protected void AddItem(InfoItem item)
        {
            if (!(item is CompositeInfoItem))
                throw new ArgumentException("Cannot add to tree non-composite item: " + item, "item");

            // Items the manager reports as not visible get no node.
            if (!_manager.IsVisible(item)) return;

            // The stack yields ancestors from the root down, so each parent is handled before its
            // child.
            Stack<CompositeInfoItem> parents = new Stack<CompositeInfoItem>();
            CompositeInfoItem parent = item.Parent;
            while (parent != null)
            {
                parents.Push(parent);
                parent = parent.Parent;
            }

            lock (ItemToNode)
            {
                while (parents.Count > 0)
                {
                    parent = parents.Pop();
                    TreeNode node;

                    ItemToNode.TryGetValue(parent, out node);
                    if (node != null)
                    {
                        // Each ancestor node that is open or being opened has its placeholder
                        // replaced. This creates the next level of the path down to the item.
                        // Filling an ancestor may already create the item's own node through the
                        // recursive AddItem call.
                        if (node.IsExpanded || node == _currentlyExpandingNode)
                            CalcParentNodeChildren(node);
                    }
                }

                // Skips items that already have a node, for example one just created by the
                // ancestor filling above. Also skips items that RemoveItem recorded as removed
                // before they had a node.
                if (!ItemToNode.ContainsKey(item) && !_itemsNotToAdd.Contains(item))
                {
                    TreeNode parentNode = null;
                    if (item.Parent != null)
                    {
                        // Without a parent node the item is hidden under a collapsed branch higher
                        // up.
                        if (!ItemToNode.TryGetValue(item.Parent, out parentNode))
                            return; // parent node not found, item is not visible
                        // For a collapsed parent, the item's node waits for expansion. An empty
                        // parent only gets a placeholder, so it shows an expand glyph. A parent
                        // that already has only a placeholder needs nothing. A collapsed parent
                        // that already has real children receives the new node directly.
                        if (!parentNode.IsExpanded && parentNode != _currentlyExpandingNode)
                        {
                            if (parentNode.Nodes.Count == 0)
                            {
                                CreateDummyChildNode(parentNode);
                                return;
                            }
                            if (parentNode.Nodes.Count == 1 && parentNode.Nodes[0].Text == DummyNodeName)
                                return;
                        }
                    }

                    // The Tag links the node back to its item; GetItemByNode reads it.
                    TreeNode node = new TreeNode(_manager.GetItemTreeText(item))
                    {
                        Tag = item,
                        ForeColor = _manager.GetItemTreeTextColor(item)
                    };

                    // Items without a parent become top-level nodes.
                    if (parentNode != null)
                        parentNode.Nodes.Add(node);
                    else
                        this.Nodes.Add(node);

                    // A forced update sets font, icons, state image and tooltip even when the node
                    // already seems to match.
                    UpdateItemNode((CompositeInfoItem)item, node, true);

                    // The map entry is written only after the node is in the tree.
                    ItemToNode[item] = node;

                    // A placeholder is added only when at least one child is composite. Children
                    // that are all non-composite never get nodes, so the node shows no expand
                    // glyph.
                    if (((CompositeInfoItem)item).ChildCount > 0)
                    {
                        bool hasCompositeChildren = false;
                        foreach (InfoItem child in (CompositeInfoItem)item)
                            if (child is CompositeInfoItem)
                            {
                                hasCompositeChildren = true;
                                break;
                            }

                        if (hasCompositeChildren)
                            CreateDummyChildNode(node);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when the node already has any child, real or placeholder.
        /// </summary>
        private static void CreateDummyChildNode(TreeNode node)
        {
            if (node.Nodes.Count == 0)
            {
                TreeNode dummyNode = new TreeNode(DummyNodeName);
                node.Nodes.Add(dummyNode);
            }
        }

        /// <summary>
        /// From another thread, the call is posted to the control's thread and returns at once, so
        /// the caller does not wait for the refresh.
        /// </summary>
        public void RefreshInfoItem(InfoItem item, bool refreshChildren)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new RefreshItemNodeDelegate(RefreshInfoItem), item, refreshChildren);
                return;
            }

            this.BeginUpdate();
            RefreshItem(item, refreshChildren);
            this.EndUpdate();
        }

        /// <summary>
        /// Only sets the flag, so several calls between two ticks lead to a single rebuild.
        /// </summary>
        public void RefreshItems()
        {
            _refreshItems = true;
        }

        /// <summary>
        /// First drops every queued change, since the rebuild from the roots replaces them.
        /// </summary>
        public void ActualRefreshItems()
        {
            if (this.IsDisposed)
                return;

            lock (_itemsToAdd)
            {
                lock (_itemsNotToAdd)
                {
                    _itemsToAdd.Clear();
                    _itemsNotToAdd.Clear();
                }
            }
            lock (_itemsToRemove)
            {
                lock (_modifiedItems)
                {
                    lock (_itemsToMove)
                    {
                        _itemsToRemove.Clear();
                        _modifiedItems.Clear();
                        _itemsToMove.Clear();
                    }
                }
            }

            // Off the main thread, this posts RefreshItems, which only sets the flag again. The
            // rebuild then waits for a later tick, and the queues are already empty.
            if (Thread.CurrentThread != _mainThread)
            {
                this.BeginInvoke(new ThreadStart(RefreshItems));
                return;
            }

            // The selection is read before ClearItems removes the nodes it refers to.
            CompositeInfoItem selectedItem = _selectedItem;

            this.ClearItems();
            // The roots are copied into a new list before the loop. Only the roots are added;
            // deeper levels appear through placeholders as nodes open.
            foreach (CompositeInfoItem item in new List<CompositeInfoItem>(_manager.InfoStore.Roots))
            {
                FillRecurse(item);
            }

            // This applies only when nothing was selected before, the split-reload flag is set and
            // the store is not a target. The selection then comes from the stored id, and the flag
            // and id are reset so this happens once.
            if (_selectedItem == null && Talnelio.Common.Utils.IsSplitReload && !_manager.InfoStore.IsTarget)
            {
                int selId = Talnelio.Common.Utils.SplitSelectedItemId;
                selectedItem = GetSelectedItem(selId, _manager.InfoStore.Roots);
                Talnelio.Common.Utils.IsSplitReload = false;
                Talnelio.Common.Utils.SplitSelectedItemId = 0;
            }

            if (selectedItem != null)
            {
                // SelectInfoItem throws ArgumentException when the item still has no node after
                // its ancestors are opened. The exception is ignored, so the rebuild ends without
                // that selection.
                try
                {
                    SelectInfoItem(selectedItem);
                }
                catch (ArgumentException) { }
            }
            else if (this.Nodes.Count > 0)
                this.SelectedNode = this.Nodes[0];

            // Removal and not-to-add entries recorded during the rebuild are dropped again.
            // Additions, modifications and moves queued meanwhile are kept for the next tick.
            lock (_itemsNotToAdd)
            {
                lock (_itemsToRemove)
                {
                    _itemsNotToAdd.Clear();
                    _itemsToRemove.Clear();
                }
            }
        }

        /// <summary>
        /// Depth-first search, each item before its composite children. For example, with roots [A
        /// id 1 with child B id 5] and id 5, A does not match, the search enters A's children and
        /// returns B. An id of 0 or an empty list returns null.
        /// </summary>
        private CompositeInfoItem GetSelectedItem(int id, IEnumerable<CompositeInfoItem> items)
        {
            if (id == 0 || items == null || !items.Any())
                return null;
            foreach (CompositeInfoItem item in items)
            {
                if (id == item.Id)
                {
                    return item;
                }
                var children = item.Children
                    .Where(x => x is CompositeInfoItem)
                    .Cast<CompositeInfoItem>();
                var result = GetSelectedItem(id, children);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Forces an update of the item's node and, if asked, of every descendant. Non-composite
        /// items return at once, and items without a node are skipped inside UpdateItemNode.
        /// </summary>
        public void RefreshItem(InfoItem item, bool refreshChildren)
        {
            if (!(item is CompositeInfoItem))
                return;

            UpdateItemNode((CompositeInfoItem)item, true);

            if (refreshChildren)
                foreach (InfoItem child in (CompositeInfoItem)item)
                    RefreshItem(child, true);
        }

        /// <summary>
        /// Adds only the given item; its descendants come later through its placeholder.
        /// </summary>
        protected void FillRecurse(CompositeInfoItem composite)
        {
            AddItem(composite);
        }

        /// <summary>
        /// The tree nodes and the map are cleared under the same lock, so the map never keeps nodes
        /// that are no longer in the tree.
        /// </summary>
        public void ClearItems()
        {
            if (this.IsDisposed)
                return;

            lock (ItemToNode)
            {
                Nodes.Clear();
                ItemToNode.Clear();
            }
        }

        /// <summary>
        /// Queues every shown composite item whose first children property set is the modified set;
        /// the sets are compared by reference.
        /// </summary>
        private void OnPropertySetModified(object sender, InfoItemPropertySetEventArgs e)
        {
            if (_manager.InfoStore.IsLoading)
                return;

            InfoItemPropertySet propertySet = e.PropertySet;

            lock (_modifiedItems)
            {
                lock (ItemToNode)
                {
                    // Iterates the map's keys while holding its lock, so AddItem and RemoveItem
                    // cannot change it during the loop.
                    foreach (InfoItem key in ItemToNode.Keys)
                    {
                        CompositeInfoItem item = key as CompositeInfoItem;
                        if (item != null)
                        {
                            InfoItemPropertySetCollection children = item.ChildrenPropertySets;
                            if (children.Count > 0 && children[0] == propertySet)
                                _modifiedItems.Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// _modifiedItems is a set, so many changes to one item before a tick lead to one node
        /// update.
        /// </summary>
        protected void OnItemModified(object sender, InfoItemModifiedEventArgs e)
        {
            if (!(e.Item is CompositeInfoItem))
                return;

            if (_manager.InfoStore.IsLoading)
                return;

            lock (_modifiedItems)
            {
                _modifiedItems.Add(e.Item as CompositeInfoItem);
            }
        }

        /// <summary>
        /// Applies the queued changes in one batch. The order is: a full rebuild if one was
        /// requested; otherwise additions, then updates, then removals, then moves, then a pending
        /// selection.
        /// </summary>
        internal void OnTimerTick(object sender, EventArgs e)
        {
            if (this.IsDisposed)
                return;
            // A PropertiesInfoStore is replaced by its base store, and that store's project
            // membership is checked.
            InfoStore store = _manager.InfoStore is PropertiesInfoStore
                        ? ((PropertiesInfoStore)_manager.InfoStore).BaseInfoStore
                        : _manager.InfoStore;
            // When the store is no longer in its project, all queued changes are dropped and the
            // tick does nothing else.
            if (store.InfoProject != null && !store.InfoProject.Contains(store))
            {
                lock (_itemsToAdd)
                {
                    lock (_itemsNotToAdd)
                    {
                        lock (_itemsToRemove)
                        {
                            lock (_modifiedItems)
                            {
                                lock (_itemsToMove)
                                {
                                    _itemsToAdd.Clear();
                                    _itemsNotToAdd.Clear();
                                    _itemsToRemove.Clear();
                                    _modifiedItems.Clear();
                                    _itemsToMove.Clear();
                                }
                            }
                        }
                    }
                }
                return;
            }

            // In the refresh branch, the current item is kept for reselection unless it is waiting
            // to be removed. The other queues are not applied here, because ActualRefreshItems
            // clears them.
            if (_refreshItems)
            {
                lock (_itemsToRemove)
                {
                    _refreshItems = false;
                    if (SelectedNode != null)
                    {
                        var si = GetItemByNode(this.SelectedNode);
                        if (_itemsToRemove.Contains(si))
                        {
                            _selectedItem = null;
                        }
                        else if (si is CompositeInfoItem)
                            _selectedItem = (CompositeInfoItem)si;
                    }

                    // The lock on _itemsToRemove is taken again inside ActualRefreshItems by this
                    // same thread, which Monitor allows.
                    ActualRefreshItems();
                }
            }
            else
            {
                lock (_itemsToAdd)
                {
                    lock (_itemsNotToAdd)
                    {
                        if (_itemsToAdd.Count > 0 || _itemsNotToAdd.Count > 0)
                        {
                            // Each queue is swapped for a new collection before it is processed.
                            // Handlers that run on this thread during the batch then write to the
                            // new collection, not the one being iterated.
                            List<InfoItem> itemsToAdd = _itemsToAdd;
                            List<InfoItem> itemsNotToAdd = _itemsNotToAdd;

                            _itemsToAdd = new List<InfoItem>();
                            _itemsNotToAdd = new List<InfoItem>();

                            int n = itemsToAdd.Count;
                            for (int i = 0; i < n; i++)
                            {
                                InfoItem item = itemsToAdd[i];
                                // Null, non-composite and not-to-add items are skipped.
                                if (item != null && item is CompositeInfoItem && !itemsNotToAdd.Contains(item))
                                {
                                    AddItem(item);
                                }
                            }
                            itemsToAdd.Clear();
                            itemsNotToAdd.Clear();
                        }
                    }
                }
                lock (_modifiedItems)
                {
                    if (_modifiedItems.Count > 0)
                    {
                        // Updates are not forced: a node is changed only where its text, color,
                        // overlay, icons or tooltip differ.
                        HashSet<CompositeInfoItem> modifiedItems = _modifiedItems;
                        _modifiedItems = new HashSet<CompositeInfoItem>();

                        foreach (CompositeInfoItem item in modifiedItems)
                        {
                            UpdateItemNode(item);
                        }
                        modifiedItems.Clear();
                    }
                }
                // Removals come after updates. A node that cannot be removed puts its item back
                // into the new _itemsToRemove, and the next tick tries again.
                lock (_itemsToRemove)
                {
                    if (_itemsToRemove.Count > 0)
                    {
                        List<InfoItem> itemsToRemove = _itemsToRemove;
                        _itemsToRemove = new List<InfoItem>();

                        foreach (CompositeInfoItem item in itemsToRemove)
                        {
                            RemoveItem(item);
                        }
                        itemsToRemove.Clear();
                    }
                }
                // A move removes the node and its map entries, then adds the item again, so its
                // node is rebuilt under the current parent.
                lock (_itemsToRemove)
                {
                    lock (_itemsToMove)
                    {
                        if (_itemsToMove.Count > 0)
                        {
                            List<InfoItem> itemsToMove = _itemsToMove;
                            _itemsToMove = new List<InfoItem>();

                            foreach (CompositeInfoItem item in itemsToMove)
                            {
                                RemoveItem(item);
                                AddItem(item);
                            }
                            itemsToMove.Clear();
                        }
                    }
                }
                // Any exception is ignored, and the pending selection is cleared either way, so it
                // is tried only once.
                if (_itemToSelect != null)
                {
                    try
                    {
                        SelectInfoItem(_itemToSelect);
                    }
                    catch { }
                    _itemToSelect = null;
                }
            }
        }

        /// <summary>
        /// Updates the item's node and each ancestor's node at once, without queuing. Items without
        /// nodes are skipped by the lookup.
        /// </summary>
        protected void OnItemDeployed(object sender, InfoItemModifiedEventArgs e)
        {
            if (e.Item is CompositeInfoItem)
            {
                UpdateItemNode((CompositeInfoItem)e.Item);
            }
            foreach (CompositeInfoItem ancestor in e.Item.Ancestors)
            {
                UpdateItemNode(ancestor);
            }
        }

        protected void UpdateItemNode(CompositeInfoItem item)
        {
            UpdateItemNode(item, false);
        }

        /// <summary>
        /// Items without a node are ignored. The map lookup and the update run under the map's
        /// lock.
        /// </summary>
        protected void UpdateItemNode(CompositeInfoItem item, bool forceUpdate)
        {
            lock (ItemToNode)
            {
                TreeNode node;
                if (ItemToNode.TryGetValue(item, out node))
                {
                    UpdateItemNode(item, node, forceUpdate);
                }
            }
        }

        protected void UpdateItemNode(CompositeInfoItem item, TreeNode node)
        {
            UpdateItemNode(item, node, false);
        }

        /// <summary>
        /// Posts itself to the control's thread when needed. Unless forced, it assigns only the
        /// node properties whose values differ from the manager's.
        /// </summary>
        protected void UpdateItemNode(CompositeInfoItem item, TreeNode node, bool forceUpdate)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            if (node == null)
                throw new ArgumentNullException("node");

            if (this.InvokeRequired)
            {
                this.BeginInvoke(new UpdateItemNodeDelegate(UpdateItemNode), item, node, forceUpdate);
                return;
            }

            // A changed overlay counts as a reason to reassign text, color and font below.
            bool overlayChanged = SetNodeOverlayImage(node, _manager.GetImageListOverlay(item));

            string name = _manager.GetItemTreeText(item);
            CompositeInfoItem parent = item.Parent;
            // For source-store items, filtering detaches the node from its parent node but keeps
            // the map entry. When the item is no longer filtered, the same node is reattached.
            if (parent != null && item.InfoStore.Location == InfoStoreLocation.Source)
            {
                TreeNode parentNode;
                if (ItemToNode.TryGetValue(parent, out parentNode))
                {
                    if (item.IsFiltered)
                    {
                        if (parentNode.Nodes.Contains(node))
                            parentNode.Nodes.Remove(node);
                    }
                    else if (!parentNode.Nodes.Contains(node))
                        parentNode.Nodes.Add(node);
                }
            }

            int imageListIcon = _manager.GetImageListIcon(item);
            int selectedImageListIcon = _manager.GetSelectedImageListIcon(item);
            FontStyle fontStyle = _manager.GetItemTreeFontStyle(item);
            Color color = _manager.GetItemTreeTextColor(item);
            string tooltip = _manager.GetItemTreeToolTip(item);

            try
            {
                var oldText = node.Text;
                var oldColor = node.ForeColor;
                // The font is checked only inside this block, so a change of font style alone,
                // with text, color and overlay unchanged and no forcing, leaves the font as it
                // was.
                if (forceUpdate || overlayChanged || oldText != name || color != oldColor)
                {
                    // A new font is made only when the style differs. For example, a node with no
                    // NodeFont and style Bold gets the tree font in bold. A node with no NodeFont
                    // and style Regular keeps inheriting the tree font.
                    if ((node.NodeFont != null && node.NodeFont.Style != fontStyle) || (node.NodeFont == null && fontStyle != FontStyle.Regular))
                    {
                        Font newFont = new Font(this.Font, fontStyle);
                        node.NodeFont = newFont;
                    }
                    node.Text = name;
                    node.ForeColor = color;
                }
                if (forceUpdate || node.ImageIndex != imageListIcon)
                {
                    node.ImageIndex = imageListIcon;
                }
                if (forceUpdate || node.SelectedImageIndex != selectedImageListIcon)
                {
                    node.SelectedImageIndex = selectedImageListIcon;
                }
                // The state image is set only when the tree has a state image list.
                if (this.StateImageList != null)
                    SetStateImage(node, _manager.GetImageListStateImage(item));

                if (tooltip != node.ToolTipText)
                    node.ToolTipText = tooltip;
                // This comes last, so for migrated items the gray color overrides the color set
                // above.
                if (item.IsMigrationAPIMigratedItem)
                {
                    node.ForeColor = SystemColors.GrayText;
                }
            }
            catch { }
        }

        /// <summary>
        /// Unlike the add and modify handlers, this one also records removals during a store load.
        /// </summary>
        protected void OnItemRemoved(object sender, InfoItemModifiedEventArgs e)
        {
            lock (_itemsToRemove)
            {
                if (e.Item is CompositeInfoItem)
                    _itemsToRemove.Add(e.Item);
            }
        }

        /// <summary>
        /// Removes the node and the map entries of the item and of every composite descendant. The
        /// manager's selected item is read first, so a change of selection can be reported
        /// afterwards.
        /// </summary>
        protected void RemoveItem(CompositeInfoItem item)
        {
            InfoItem selItem = _manager.SelectedTreeItem;

            lock (ItemToNode)
            {
                lock (_itemsToRemove)
                {
                    lock (_itemsNotToAdd)
                    {
                        TreeNode node;
                        if (ItemToNode.TryGetValue(item, out node))
                        {
                            try
                            {
                                node.Remove();
                            }
                            catch
                            {
                                // When the node cannot be detached, the item is queued again and
                                // its map entry stays for the next tick.
                                _itemsToRemove.Add(item);

                                return;
                            }

                            ItemToNode.Remove(item);

                            // Descendant nodes leave the tree with their parent; this recursion
                            // removes their map entries.
                            foreach (InfoItem child in item)
                            {
                                if (child is CompositeInfoItem)
                                    this.RemoveItem((CompositeInfoItem)child);
                            }

                        }
                        else
                            _itemsNotToAdd.Add(item);
                    }
                }

            }

            // When the removed item was the manager's selected tree item, the manager's selection
            // is cleared and it is told the current selection, which is null if no node is
            // selected.
            if (selItem == item)
            {
                _manager.SelectedItems.Clear();
                _manager.OnSelectionChanged(this.GetSelectedInfoItems());
            }
        }

        /// <summary>
        /// While a refresh is pending, off the main thread, or while the item is still queued for
        /// adding, it stores the item for the next tick.
        /// </summary>
        public void SelectInfoItem(CompositeInfoItem item)
        {
            lock (_itemsToAdd)
            {
                lock (ItemToNode)
                {
                    if (_refreshItems || Thread.CurrentThread != _mainThread || _itemsToAdd.Contains(item))
                    {
                        _itemToSelect = item;
                        return;
                    }

                    TreeNode node;
                    if (!ItemToNode.TryGetValue(item, out node))
                    {
                        // Ancestors are opened from the root down. Each Expand raises
                        // BeforeExpand, which creates the next level, so the item's node exists
                        // once its parent is open.
                        Stack<CompositeInfoItem> parents = new Stack<CompositeInfoItem>();
                        CompositeInfoItem parent = item.Parent;
                        while (parent != null)
                        {
                            parents.Push(parent);
                            parent = parent.Parent;
                        }

                        while (parents.Count > 0)
                        {
                            parent = parents.Pop();
                            if (ItemToNode.TryGetValue(parent, out node))
                                node.Expand();
                        }

                        // The item can still lack a node, for example when the manager hides it;
                        // the exception tells callers the item was not found.
                        if (!ItemToNode.TryGetValue(item, out node))
                            throw new ArgumentException(StringResourceManager.Instance[StringResource.Strings.ErrItemNotFound], "item");
                    }

                    // EnsureVisible scrolls the tree to the selected node.
                    this.SelectedNode = node;
                    node.EnsureVisible();
                }
            }
        }

        public InfoItem GetCurrentInfoItem()
        {
            if (this.SelectedNode == null) return null;
            return GetItemByNode(this.SelectedNode);
        }

        /// <summary>
        /// Uses the node under the mouse pointer, or the selected node when the pointer is over no
        /// node.
        /// </summary>
        public InfoItem GetInfoItemAtCursor()
        {
            Point mPosClient = PointToClient(new Point(Control.MousePosition.X, Control.MousePosition.Y));
            TreeNode node = GetNodeAt(mPosClient);
            if (node == null)
                node = this.SelectedNode;
            if (node == null)
                return null;
            return GetItemByNode(node);
        }

        /// <summary>
        /// Returns a collection of at most one item, or null when nothing is selected.
        /// </summary>
        public InfoItemCollection GetSelectedInfoItems()
        {
            InfoItem singleItem = GetCurrentInfoItem();
            if (singleItem == null) return null;
            return new InfoItemCollection(singleItem);
        }

        public InfoItem GetItemByNode(TreeNode node)
        {
            // Placeholder nodes have no Tag, so they give null.
            return node.Tag as InfoItem;
        }

        public TreeNode GetInfoItemNode(InfoItem item)
        {
            lock (ItemToNode)
            {
                TreeNode node;
                if (ItemToNode.TryGetValue(item, out node))
                {
                    return node;
                }
            }
            return null;
        }

        public TreeNode GetNodeAtCursor()
        {
            return GetNodeAt(PointToClient(Control.MousePosition));
        }

        /// <summary>
        /// Returns the live map, not a copy. Callers that lock it share the lock this class uses
        /// for tree changes.
        /// </summary>
        public Dictionary<InfoItem, TreeNode> ItemToNode
        {
            get { return _itemToNode; }
        }

        protected Dictionary<InfoItem, TreeNode> _itemToNode = new Dictionary<InfoItem, TreeNode>();
        /// <summary>
        /// Items whose node needs an update on the next tick.
        /// </summary>
        protected HashSet<CompositeInfoItem> _modifiedItems = new HashSet<CompositeInfoItem>();
        /// <summary>
        /// Items waiting for node removal; also used as a lock around selection capture and
        /// rebuilds.
        /// </summary>
        protected List<InfoItem> _itemsToRemove = new List<InfoItem>();
        /// <summary>
        /// Items removed and added again before a tick; their nodes are rebuilt.
        /// </summary>
        protected List<InfoItem> _itemsToMove = new List<InfoItem>();
        /// <summary>
        /// Items waiting for a node; SelectInfoItem defers selecting any item still listed here.
        /// </summary>
        protected List<InfoItem> _itemsToAdd = new List<InfoItem>();
        /// <summary>
        /// Items removed while they had no node; additions of them are skipped.
        /// </summary>
        protected List<InfoItem> _itemsNotToAdd = new List<InfoItem>();
    }
}

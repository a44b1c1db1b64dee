/*
 * Shows the children of one CompositeInfoItem as rows of a details-mode list view, with columns
 * from the composite's first children property set, and keeps those rows in step with store and
 * composite events. Event handlers may run off the UI thread, so they only record work: changed
 * children go into a locked pending list, and changes to columns or property sets set a refresh
 * flag. OnTimerTick later consumes both, either rebuilding through SetComposite and Fill or
 * patching rows with BeginInvoke. Two dictionaries map each shown InfoItem to its ListViewItem and
 * back, and at most one version of a source item gets a row. A generation counter, _currVersion,
 * is bumped by each Fill, so callbacks queued during an earlier fill return without effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Windows;
using Talnelio.DE2.Common;
using Talnelio.DE2.BusinessLogic;
using System.Security.Permissions;
using System.Drawing;
using System.Threading;

namespace Talnelio.DE2.GUI
{
	/// <summary>
	/// Stays subscribed to InfoStore events from construction until DisposeEvents. SetComposite
	/// moves the composite child-event subscriptions from one composite to the next. Most row
	/// changes reach the UI thread through BeginInvoke or Invoke after an InvokeRequired check.
	/// </summary>
	public class InfoStoreCompositeGrid : InfoStoreGrid
	{
        /// <summary>
        /// Subscribes to the store's removal and property events for the grid's lifetime. The three
        /// property events share OnPropertyModified, which tells them apart by ModificationType.
        /// </summary>
        public InfoStoreCompositeGrid(InfoStoreVisualManager manager): base(manager)
		{
            InfoStore infoStore = _manager.InfoStore;

            infoStore.CompositeInfoItemRemoved += new EventHandler<InfoItemModifiedEventArgs>(OnCompositeItemRemoved);
            infoStore.PropertySetModified += new EventHandler<InfoItemPropertySetEventArgs>(OnPropertySetModified);
            infoStore.PropertyRemoved += new EventHandler<InfoItemPropertyEventArgs>(OnPropertyModified);
            infoStore.PropertyModified += new EventHandler<InfoItemPropertyEventArgs>(OnPropertyModified);
            infoStore.PropertyAdded += new EventHandler<InfoItemPropertyEventArgs>(OnPropertyModified);

            this.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
            this.Enter += new EventHandler(OnEnter);
            this.LostFocus += new EventHandler(OnLostFocus);
            this.GotFocus += new EventHandler(OnGotFocus);

            // Columns are only displayed by a WinForms ListView in Details view.
            this.View = System.Windows.Forms.View.Details;

            // Columns come from EmptyPropertySet until a composite is filled.
            AddPropertySet(EmptyPropertySet);

            // Keeps the selected row highlighted while focus is elsewhere.
            this.HideSelection = false;
        }

        /// <summary>
        /// ClearItems runs before DisposeEvents, so rows and maps are emptied while the handlers
        /// are still attached.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClearItems();
                DisposeEvents();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Removes the handlers attached in the constructor and in SetComposite. C# delegate
        /// equality compares target and method, so a freshly created delegate removes the one added
        /// earlier. Store handlers are detached only when both _manager and its InfoStore are
        /// non-null.
        /// </summary>
        public override void DisposeEvents()
        {
            this.SelectedIndexChanged -= new EventHandler(OnSelectedIndexChanged);
            this.Enter -= new EventHandler(OnEnter);
            this.LostFocus -= new EventHandler(OnLostFocus);
            this.GotFocus -= new EventHandler(OnGotFocus);

            if (_manager != null)
            {
                InfoStore infoStore = _manager.InfoStore;
                if (_composite != null)
                {
                    _composite.ChildModified -= new EventHandler<InfoItemModifiedEventArgs>(OnItemModified);
                    _composite.ChildAdded -= new EventHandler<InfoItemModifiedEventArgs>(OnItemAdded);
                    _composite.ChildRemoved -= new EventHandler<InfoItemModifiedEventArgs>(OnItemRemoved);
                    _composite.ChildDeployed -= new EventHandler<InfoItemModifiedEventArgs>(OnItemModified);
                }

                if (infoStore != null)
                {
                    infoStore.CompositeInfoItemRemoved -= new EventHandler<InfoItemModifiedEventArgs>(OnCompositeItemRemoved);
                    infoStore.PropertySetModified -= new EventHandler<InfoItemPropertySetEventArgs>(OnPropertySetModified);
                    infoStore.PropertyRemoved -= new EventHandler<InfoItemPropertyEventArgs>(OnPropertyModified);
                    infoStore.PropertyModified -= new EventHandler<InfoItemPropertyEventArgs>(OnPropertyModified);
                    infoStore.PropertyAdded -= new EventHandler<InfoItemPropertyEventArgs>(OnPropertyModified);
                }
            }

            base.DisposeEvents();
        }

        protected void OnItemAdded(object sender, InfoItemModifiedEventArgs e)
        {
            if (_composite != null && e.Item.Parent == _composite)
            {
                AddInfoItemForMainThread(e.Item, _currVersion);
            }
        }

        /// <summary>
        /// Runs on whatever thread raises the composite's ChildModified or ChildDeployed event, so
        /// it only records work for OnTimerTick. Example: ModifiedProperties null, empty, or
        /// starting with "Name" queues the child; starting with "ChildrenPropertySet" does not.
        /// Such a change on the shown composite or one of its ancestors asks for a full rebuild
        /// instead.
        /// </summary>
        protected void OnItemModified(object sender, InfoItemModifiedEventArgs e)
        {
            if ((e.Item.Parent == _composite && (e.ModifiedProperties == null || (e.ModifiedProperties.Count == 0 || e.ModifiedProperties[0] != "ChildrenPropertySet"))))
            {
                // Locked because OnTimerTick swaps this list out. The Contains check keeps each
                // item queued once per tick.
                lock (_modifiedItems)
                {
                    if (!_modifiedItems.Contains(e.Item))
                    {
                        _modifiedItems.Add(e.Item);
                    }
                }
            }

            if (e.Item is CompositeInfoItem && e.ModifiedProperties != null && e.ModifiedProperties.Count > 0 && e.ModifiedProperties[0] == "ChildrenPropertySet")
            {
                if (_composite == e.Item || (_composite != null && _composite.Ancestors.Contains(e.Item)))
                {
                    // While the deploy wizard has been seen open, this assigns false. OnTimerTick
                    // then forces one rebuild after the wizard closes.
                    _refreshItems = !WasDeployWizardRuning;
                }
            }
        }

        /// <summary>
        /// Consumes the work recorded by the event handlers. It either does a full rebuild when
        /// _refreshItems is set, or updates rows for queued children of the current composite.
        /// Returns at once when the window handle does not exist yet, since BeginInvoke below needs
        /// one.
        /// </summary>
        internal void OnTimerTick(object sender, EventArgs e)
        {
            if (!IsHandleCreated)
                return;

            // A PropertiesInfoStore is unwrapped to its BaseInfoStore, because the project
            // membership test below is made on the base store.
            var _InfoStore = _manager.InfoStore as PropertiesInfoStore != null ? ((PropertiesInfoStore)_manager.InfoStore).BaseInfoStore : _manager.InfoStore;

            // if the info store was removed from the project, drop the pending modifications
            if (_InfoStore.InfoProject != null && !_InfoStore.InfoProject.Contains(_InfoStore))
            {
                lock (_modifiedItems)
                    _modifiedItems.Clear();
                return;
            }

            // The current list is taken and a fresh one installed under the lock. Handlers firing
            // during this tick add to the new list, which is handled on the next tick.
            List<InfoItem> itemsToUpdate = _modifiedItems;
            lock (_modifiedItems)
                _modifiedItems = new List<InfoItem>();

            // The deploy wizard is recognized by an open form named "WizardForm" whose title is
            // "Deploy Wizard". Once seen, WasDeployWizardRuning stays true until that form is no
            // longer open.
            var deployWiz = System.Windows.Forms.Application.OpenForms["WizardForm"];
            if (deployWiz != null)
            {
                if (deployWiz.Text == "Deploy Wizard")
                    WasDeployWizardRuning = true;
            }


            // On the first tick after the wizard closes, one full rebuild stands in for the
            // refreshes the handlers suppressed while it ran.
            if (deployWiz == null && WasDeployWizardRuning)
            {
                _refreshItems = true;
                WasDeployWizardRuning = false;
            }

            if (_refreshItems)
            {
                _refreshItems = false;
                // SetComposite returns early for the same composite, so passing through null
                // forces the unsubscribe, clear, resubscribe and Fill. The queued items taken
                // above are not processed, since the refill rebuilds every row.
                CompositeInfoItem composite = _composite;
                SetComposite(null);
                SetComposite(composite);
                return;
            }

            var itemsToAdd = new List<InfoItem>();
            foreach (InfoItem item in itemsToUpdate)
            {
                // Children that moved to another parent since they were queued are skipped. Items
                // with a row get an in-place update; the rest are collected and built in one
                // batch.
                if (item.Parent == _composite)
                {
                    ListViewItem lvi;
                    if (_itemToListItem.TryGetValue(item, out lvi))
                    {
                        // Queued with the current version, so the update is discarded if a Fill
                        // runs before it.
                        BeginInvoke((InfoItemVersionDelegate)UpdateInfoItem, item, _currVersion);
                    }
                    else
                    {
                        itemsToAdd.Add(item);
                    }
                }
            }
            if (itemsToAdd.Count > 0)
            {
                // New items are built on the UI thread through BeginInvoke, and
                // AddAndUpdateInfoItemsOnMainThread drops everything if a refill changed the
                // version meanwhile.
                BeginInvoke((AddAndUpdateInfoItemsOnMainThreadDelegate)AddAndUpdateInfoItemsOnMainThread, itemsToAdd, _currVersion);
            }

            // Empties the detached list; the handlers already write to the new one.
            itemsToUpdate.Clear();
        }

        /// <summary>
        /// Fill(null) bumps the version, so row callbacks still queued for the removed composite
        /// return without effect.
        /// </summary>
        protected void OnCompositeItemRemoved(object sender, InfoItemModifiedEventArgs e)
        {
            // if the composite item was removed, remove it from the display as well
            if (_composite == e.Item)
            {
                Fill(null);
            }
	    }

        /// <summary>
        /// Child removals are queued to the UI thread with the current version. The handle and
        /// disposed checks avoid calling BeginInvoke on a control that cannot receive it.
        /// </summary>
        protected void OnItemRemoved(object sender, InfoItemModifiedEventArgs e)
        {
            if (_composite != null && !IsDisposed && IsHandleCreated)
            {
                // if the removed item is a child of the current composite, remove it from the display as well
                if (e.Item.Parent == _composite)
                {
                    try
                    {
                        BeginInvoke((InfoItemVersionDelegate)RemoveInfoItem, e.Item, _currVersion);
                    }
                    catch
                    {  // if the app is closing,we get a exception because this is a background.  
                    }
                }

                // if the composite item was removed, remove it from the display as well
                else if (_composite == e.Item)
                {
                    Fill(null);
                }
            }
        }

        // Manage the Status Event

        private void UpdateStatus()
        {
            // Moves itself to the UI thread, then reports the selected and total row counts to the
            // manager, but only while the grid has focus. OnLostFocus reports zeros, so the status
            // follows whichever grid is focused.
            if (InvokeRequired)
            {
                BeginInvoke((ThreadStart)(() => UpdateStatus()));
            }
            else
            {

                if (Focused)
                {
                    _manager.OnGridStatusChanged(SelectedItems.Count, Items.Count);
                }
            } // !InvokeRequired
        }

        /// <summary>
        /// Fill takes its columns only from the composite's first children property set. A change
        /// to that set therefore triggers an immediate rebuild through null, and changes to other
        /// sets are ignored here.
        /// </summary>
        private void OnPropertySetModified(object sender, InfoItemPropertySetEventArgs e)
        {
            if (_composite == null)
                return;

            var sets = _composite.ChildrenPropertySets;
            if (sets.Count > 0 && sets[0] == e.PropertySet)
            {
                var comp = _composite;
                SetComposite(null);
                SetComposite(comp);
            }
        }

        /// <summary>
        /// Handles removed and modified properties; PropertyAdded is subscribed too, but its events
        /// are filtered out by ModificationType. A property from any of the composite's children
        /// property sets marks the grid for rebuild on the next tick, unless the deploy wizard has
        /// been seen running.
        /// </summary>
        private void OnPropertyModified(object sender, InfoItemPropertyEventArgs e)
        {
            if (e.ModificationType != InfoItemPropertyModificationType.Added)
            {
                if (_composite != null && _composite.ChildrenPropertySets.Contains(e.Property.InfoItemPropertySet))
                {
                    _refreshItems = !WasDeployWizardRuning;
                }
            }
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateStatus();
        }

        private void OnEnter(object sender, EventArgs e)
        {
            UpdateStatus();
        }

        private void OnLostFocus(object sender, EventArgs e)
        {
            // Uses the blocking Invoke, unlike UpdateStatus, so the zero counts are reported
            // before this handler returns.
            if (InvokeRequired)
                Invoke(new EventHandler(OnLostFocus), sender, e);
            else
                _manager.OnGridStatusChanged(0,0);
        }

        private void OnGotFocus(object sender, EventArgs e)
        {
            UpdateStatus();
        }


        // ----------------------

		public CompositeInfoItem Composite
		{
			get { return _composite;	}
			set { SetComposite(value); }
		}

		/// <summary>
		/// Moves the child-event subscriptions from the old composite to the new one, then refills.
		/// The filter is taken from the new composite's store; with null, the previous filter stays
		/// in _filter. Setting the current composite again does nothing, which is why the rebuild
		/// paths pass through null first.
		/// </summary>
		protected void SetComposite( CompositeInfoItem composite )
		{
            if (composite == _composite)
                return;

            if (_composite != null)
            {
                _composite.ChildAdded -= new EventHandler<InfoItemModifiedEventArgs>(OnItemAdded);
                _composite.ChildRemoved -= new EventHandler<InfoItemModifiedEventArgs>(OnItemRemoved);
                _composite.ChildModified -= new EventHandler<InfoItemModifiedEventArgs>(OnItemModified);
                _composite.ChildDeployed -= new EventHandler<InfoItemModifiedEventArgs>(OnItemModified);
            }

            if (composite != null)
            {
                _filter = composite.InfoStore.GetFilter(composite);
            }

            if (composite != null)
            {
                composite.ChildAdded += new EventHandler<InfoItemModifiedEventArgs>(OnItemAdded);
                composite.ChildRemoved += new EventHandler<InfoItemModifiedEventArgs>(OnItemRemoved);
                composite.ChildModified += new EventHandler<InfoItemModifiedEventArgs>(OnItemModified);
                composite.ChildDeployed += new EventHandler<InfoItemModifiedEventArgs>(OnItemModified);
            }

            Fill(composite);
		}

        /// <summary>
        /// Refills the same composite, but only when the filter object differs.
        /// </summary>
        public void ApplyFilter(InfoStoreFilter filter)
        {
            if (_filter != filter)
            {
                _filter = filter;
                Fill(_composite);
            }
        }

        /// <summary>
        /// Sets _composite to null, so callers such as Fill assign it again afterwards. The
        /// ListView itself is cleared synchronously on the UI thread before the maps and column
        /// bookkeeping are emptied.
        /// </summary>
        public void ClearItems()
        {
            _composite = null;

			if( InvokeRequired )
            {
                Invoke(new ThreadStart(ConcreteClear));
            }
            else
            {
                ConcreteClear();
            }

            _itemToListItem.Clear();
            _listItemToItem.Clear();
            _columnToInfoItemProperties.Clear();
            _columnToSortOrder.Clear();
            _propertySets.Clear();
            _propertyToColumnIndex.Clear();

            UpdateStatus();
        }

        /// <summary>
        /// Tries Clear up to three times, stopping at the first attempt that does not throw.
        /// Exceptions are swallowed.
        /// </summary>
        private void ConcreteClear()
        {
            bool done = false;
            for (int i = 0; i < 3 && !done; i++)
            {
                try
                {
                    Clear();
                    done = true;
                }
                catch
                {
                }
            }

        }

        /// <summary>
        /// Only sets the flag; the rebuild happens on the next OnTimerTick.
        /// </summary>
        public override void RefreshItems()
        {
            _refreshItems = true;
        }

        /// <summary>
        /// Updates the row at once, passing the current version so the check in UpdateInfoItem
        /// passes. Items of other parents and items without a row are ignored.
        /// </summary>
        public void RefreshItem(InfoItem item)
        {
            if (item.Parent == _composite)
            {
                UpdateInfoItem(item, _currVersion);
            }
        }

        /// <summary>
        /// Widens the first column by one and narrows it back, leaving its width unchanged. Does
        /// nothing when there are no columns.
        /// </summary>
        private void ShowHorizontalScrollbar()
        {
            if (Columns.Count > 0)
            {
                Columns[0].Width = Columns[0].Width + 1;
                Columns[0].Width = Columns[0].Width - 1;
            }
        }

        /// <summary>
        /// Rebuilds every row for the given composite; null leaves the grid empty. Incrementing
        /// _currVersion first invalidates all callbacks queued by earlier fills. Example: when the
        /// version goes from 4 to 5, a pending UpdateInfoItem carrying 4 returns without touching
        /// its row.
        /// </summary>
        protected void Fill(CompositeInfoItem composite)
        {
            _currVersion++;

            ClearItems();
            _composite = composite;

            if (_composite != null)
            {
                // An empty composite still gets its columns from the first children property set,
                // or from its own set when there is none.
                if (_composite.ChildCount == 0)
                {
                    if (_composite.ChildrenPropertySets.Count > 0)
                        AddPropertySet(_composite.ChildrenPropertySets[0]);
                    else
                        AddPropertySet(_composite.PropertySet);
                    // The first-column resize runs on the UI thread through the blocking Invoke
                    // when called from another thread.
                    if (InvokeRequired)
                    {
                        Invoke(new ThreadStart(ShowHorizontalScrollbar));
                    }
                    else
                    {
                        ShowHorizontalScrollbar();
                    }
                    return;
                }

                try
                {
                    try
                    {
                        // Painting is frozen while rows are built. The matching unfreeze is in the
                        // finally block below, so it also runs if building throws.
                        if (IsHandleCreated && !IsDisposed)
                        {
                            if (InvokeRequired)
                            {
                                BeginInvoke(new ThreadStart(FreezeDisplay));
                            }
                            else
                            {
                                FreezeDisplay();
                            }

                        }

                    }
                    catch
                    {
                    }

                    // The work runs in three steps: composite children are built first, then
                    // property sets of the other children are queued, then the other rows are
                    // built. Rows are created and mapped here but not inserted one by one.
                    InfoItemCollection children = composite.Children;
                    var count = children.Count;
                    for (int i = 0; i < count; i++)
                    {
                        InfoItem childItem = children[i];

                        if (children[i] is CompositeInfoItem)
                        {
                            // Builds the row synchronously; items the manager hides get no row.
                            AddInfoItemWithoutAddingToListView(childItem);
                        }
                    }

                    InfoItemCollection children2 = composite.Children;
                    int propCounter = 0;

                    for (int i = 0; i < count; i++)
                        if (!(children2[i] is CompositeInfoItem))
                            AddInfoItemPropertySet(children2[i]);

                    for (int i = 0; i < count; i++)
                    {
                        if (!(children2[i] is CompositeInfoItem))
                            AddInfoItemWithoutAddingToListView(children2[i]);
                        if (i % 100 == 0)
                        {
                            if (propCounter > 10)
                            {
                                Thread.Sleep(10);
                                propCounter = 0;
                            }
                        }
                    }

                    // All rows built above are inserted with one AddRange. Each row then gets grey
                    // text when IsMigrationAPIMigratedItem is set, and its overlay icon, which is
                    // set only after insertion.
                    List<ListViewItem> listviewItems = new List<ListViewItem>(_listItemToItem.Keys);
                    Items.AddRange(listviewItems.ToArray());

                    foreach (ListViewItem lvi in listviewItems)
                    {
                        var item = _listItemToItem[lvi];
                        if (item != null)
                        {
                            if (item.IsMigrationAPIMigratedItem)
                            {
                                lvi.ForeColor = SystemColors.GrayText;
                            }
                            UpdateExistingInfoItemLvi(lvi, item);
                        }
                    }

                    // Columns come from the first children property set, or from the composite's
                    // own set when it has none. They are added after the rows.
                    var sets = _composite.ChildrenPropertySets;
                    if (sets.Count > 0)
                    {
                        AddPropertySet(sets[0]);
                    }
                    else
                    {
                        AddPropertySet(_composite.PropertySet);
                    }

                }
                finally
                {
                    try
                    {
                        if (IsHandleCreated && !IsDisposed)
                        {
                            if (InvokeRequired)
                            {
                                BeginInvoke(new ThreadStart(UnFreezeDisplay));
                            }
                            else
                            {
                                UnFreezeDisplay();
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Skips items the manager hides. The column set is added later on the UI thread, stamped
        /// with the current version. Exceptions from BeginInvoke are swallowed.
        /// </summary>
        private void AddInfoItemPropertySet(InfoItem item)
        {
            if (!_manager.IsVisible(item))
                return;
            try
            {
                if (IsHandleCreated && !IsDisposed)
                {
                    BeginInvoke((InfoItemVersionDelegate)AddInfoItemPropertySetOnMainThread, item, _currVersion);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns false only when the manager hides the item. True means the row build was queued,
        /// or skipped because the handle is missing or the control is disposed.
        /// </summary>
        protected bool AddInfoItem(InfoItem item)
        {
            if (!_manager.IsVisible(item))
                return false;

            try
            {
                if (IsHandleCreated && !IsDisposed)
                {
                    BeginInvoke((InfoItemVersionDelegate)AddAndUpdateInfoItemOnMainThread, item, _currVersion);
                }
            }
            catch
            {  // if the app is closing,we get a exception because this is a background.  
            }
            return true;
        }

        /// <summary>
        /// Works like AddInfoItem but builds the row immediately and does not insert it into Items.
        /// Fill inserts all such rows at once.
        /// </summary>
        protected bool AddInfoItemWithoutAddingToListView(InfoItem item)
        {
            if (!_manager.IsVisible(item))
                return false;

            try
            {
                if (IsHandleCreated && !IsDisposed)
                {
                    AddAndUpdateInfoItemOnMainThreadWithoutAddingToListView(item, _currVersion);
                }
            }
            catch
            {  // if the app is closing,we get a exception because this is a background.  
            }

            return true;
        }


        /// <summary>
        /// Both this and UnFreezeDisplay swallow any exception from FreezePainting.
        /// </summary>
        protected void FreezeDisplay()
        {
            try
            {
                Talnelio.Common.Windows.Utils.FreezePainting(this, true);
            }
            catch { }
        }

        protected void UnFreezeDisplay()
        {
            try
            {
                Talnelio.Common.Windows.Utils.FreezePainting(this, false);
            }
            catch { }
        }

        /// <summary>
        /// Returns without effect when a newer Fill started after the request was queued. The
        /// column set comes from the item's SourceItem.
        /// </summary>
        private void AddInfoItemPropertySetOnMainThread(InfoItem item, int requestVersion)
        {
            if (_currVersion != requestVersion)
                return;
            AddPropertySet(item.SourceItem.PropertySet);

        }
        /// <summary>
        /// Creates and maps a row for an item that has none, or moves an existing row over to a
        /// newer version of the same source item. The row is not inserted into Items. A version
        /// that is the same or older leaves the grid as is. Makes up to three attempts and logs
        /// each failure; status is reported only after a successful attempt.
        /// </summary>
        protected void AddAndUpdateInfoItemOnMainThreadWithoutAddingToListView(InfoItem item, int requestVersion)
        {
            if (_currVersion != requestVersion)
                return;

            if (_itemToListItem.ContainsKey(item))
                return;

            bool done = false;
            for (int i = 0; i < 3 && !done; i++)
            {
                try
                {
                    ListViewItem lvi = null;

                    // At most one version of a source item has a row, and GetExistingVersion
                    // returns that version.
                    InfoItem existingItem = GetExistingVersion(item);

                    if (existingItem == null)
                    {
                        AddPropertySet(item.SourceItem.PropertySet);
                        lvi = _manager.CreateListViewItem(this, item);
                        _itemToListItem.Add(item, lvi);
                        _listItemToItem.Add(lvi, item);
                        UpdateInfoItemLvi(item, lvi, false);

                    }
                    else if (Util.CompareVersions(item.Version, existingItem.Version) > 0)
                    {
                        lvi = _itemToListItem[existingItem];
                        _itemToListItem.Remove(existingItem);
                        _itemToListItem.Add(item, lvi);
                        _listItemToItem[lvi] = item;

                        UpdateInfoItemLvi(item, lvi, true);
                    }

                    // Completes a selection that SelectInfoItem requested before this row existed.
                    if (lvi != null && _itemToSelectWhenFillDone == item)
                    {
                        SelectInfoItem(_itemToSelectWhenFillDone);
                        _itemToSelectWhenFillDone = null;
                    }
                    done = true;
                }
                catch (Exception exception)
                {
                    Log.WriteLine(this, exception);
                }
            }
            if (done)
                UpdateStatus();

        }

        /// <summary>
        /// Returns without change when the version is stale or the item already has a row.
        /// Otherwise, under the pending-list lock, it removes from the pending modifications one of
        /// two items. That is the item itself when no version of its source item has a row, or the
        /// shown older version when this one is newer.
        /// </summary>
        protected void AddInfoItemForMainThread(InfoItem item, int requestVersion)
        {
            if (_currVersion != requestVersion)
                return;

            if (_itemToListItem.ContainsKey(item))
                return;

            InfoItem existingItem = GetExistingVersion(item);

            lock(_modifiedItems)
            {
                 if (existingItem == null)
                 {
                    _modifiedItems.Remove(item);
                 }
                 else if (Util.CompareVersions(item.Version, existingItem.Version) > 0)
                 {
                      _modifiedItems.Remove(existingItem);
                 }
            }
        }

        protected delegate void AddAndUpdateInfoItemsOnMainThreadDelegate(List<InfoItem> items, int requestVersion);
        /// <summary>
        /// Batch form used by OnTimerTick: builds rows for items that have none and rekeys rows to
        /// newer versions, then inserts the new rows in one batch. Each item gets up to three
        /// tries. A try that reaches a break ends the attempts for that item; a thrown exception is
        /// logged and the next try follows.
        /// </summary>
        protected void AddAndUpdateInfoItemsOnMainThread(List<InfoItem> items, int requestVersion)
        {
            if (_currVersion != requestVersion)
                return;

            List<KeyValuePair<ListViewItem, InfoItem>> itemsToAdd = new List<KeyValuePair<ListViewItem, InfoItem>>();
            foreach (InfoItem item in items)
            {
                if (!_itemToListItem.ContainsKey(item))
                {

                    for (int i = 0; i < 3; i++)
                        try
                        {
                            ListViewItem lvi = null;

                            InfoItem existingItem = GetExistingVersion(item);

                            if (existingItem == null)
                            {
                                // A new item that is filtered out is skipped. An existing older
                                // version is removed through RemoveInfoItem when the newer one is
                                // filtered out.
                                if (item.IsFiltered)
                                    break;

                                AddPropertySet(item.SourceItem.PropertySet);
                                lvi = _manager.CreateListViewItem(this, item);
                                _itemToListItem.Add(item, lvi);
                                _listItemToItem.Add(lvi, item);
                                itemsToAdd.Add(new KeyValuePair<ListViewItem, InfoItem>(lvi, item));
                            }
                            else if (Util.CompareVersions(item.Version, existingItem.Version) > 0)
                            {
                                lvi = _itemToListItem[existingItem];

                                if (item.IsFiltered)
                                {
                                    RemoveInfoItem(existingItem, _currVersion);
                                    break;
                                }

                                _itemToListItem.Remove(existingItem);

                                _itemToListItem.Add(item, lvi);
                                _listItemToItem[lvi] = item;

                                UpdateInfoItemLvi(item, lvi, true);
                            }

                            if (lvi != null && _itemToSelectWhenFillDone == item)
                            {
                                SelectInfoItem(_itemToSelectWhenFillDone);
                                _itemToSelectWhenFillDone = null;
                            }

                            break;

                        }
                        catch (Exception exception)
                        {
                            Log.WriteLine(this, exception);
                        }
                }
            }

            // The new rows are passed on together, even when the list is empty.
            ConcreteAddAndUpdateInfoItemsOnMainThread(itemsToAdd);

        }


        protected delegate void ConcreteAddAndUpdateInfoItemsOnMainThreadDelegate(List<KeyValuePair<ListViewItem, InfoItem>> itemsToAdd);
        /// <summary>
        /// Fills each new row's cells before insertion, then inserts all rows with one AddRange
        /// while painting is frozen. Afterwards it sets their overlays and reports status. Moves
        /// itself to the UI thread when needed.
        /// </summary>
        protected void ConcreteAddAndUpdateInfoItemsOnMainThread(List<KeyValuePair<ListViewItem, InfoItem>> itemsToAdd)
        {
            if (InvokeRequired)
            {
                BeginInvoke((ConcreteAddAndUpdateInfoItemsOnMainThreadDelegate)ConcreteAddAndUpdateInfoItemsOnMainThread, itemsToAdd);
            }
            else
            {

                foreach (var item in itemsToAdd)
                {
                    UpdateInfoItemLvi(item.Value, item.Key, false);
                }
                FreezeDisplay();

                Items.AddRange(itemsToAdd.ConvertAll(kvp => kvp.Key).ToArray());

                foreach (KeyValuePair<ListViewItem, InfoItem> item in itemsToAdd)
                {
                    UpdateExistingInfoItemLvi(item.Key, item.Value);
                }

                UpdateStatus();

                UnFreezeDisplay();
            }
        }

        /// <summary>
        /// Single-item form queued by AddInfoItem. It works like the builder without insertion, but
        /// a new row is added to Items at once and gets its overlay immediately.
        /// </summary>
        protected void AddAndUpdateInfoItemOnMainThread(InfoItem item, int requestVersion)
        {
			if( _currVersion != requestVersion )
				return;

            if (_itemToListItem.ContainsKey(item))
                return;
			
            bool done = false;
			for( int i = 0; i < 3 && !done; i++ )
                try
                {
                    ListViewItem lvi = null;

                    InfoItem existingItem = GetExistingVersion(item);

                    if (existingItem == null)
                    {
                        AddPropertySet(item.SourceItem.PropertySet);
                        lvi = _manager.CreateListViewItem(this, item);
                        _itemToListItem.Add(item, lvi);
                        _listItemToItem.Add(lvi, item);
                        UpdateInfoItemLvi(item, lvi, false);

                        base.Items.Add(lvi);
                        UpdateExistingInfoItemLvi(lvi, item);
                    }
                    else if (Util.CompareVersions(item.Version, existingItem.Version) > 0)
                    {
                        lvi = _itemToListItem[existingItem];
                        _itemToListItem.Remove(existingItem);
                        _itemToListItem.Add(item, lvi);
                        _listItemToItem[lvi] = item;

                        UpdateInfoItemLvi(item, lvi, true);
                    }

                    if (lvi != null && _itemToSelectWhenFillDone == item)
                    {
                        SelectInfoItem(_itemToSelectWhenFillDone);
                        _itemToSelectWhenFillDone = null;
                    }
					done = true;
                }
                catch (Exception exception)
                {
                    Log.WriteLine(this, exception);
                }
            if (done)
                UpdateStatus();
        }

        /// <summary>
        /// Returns the version of the item's source item that already has a row, or null. This
        /// lookup is what keeps a source item to one row.
        /// </summary>
        protected InfoItem GetExistingVersion(InfoItem item)
        {
            return item.SourceItem.Versions.FirstOrDefault(i => _itemToListItem.ContainsKey(i));
        }

        private delegate void InfoItemVersionDelegate(InfoItem item, int version);
        /// <summary>
        /// Refreshes an existing row's cells; stale versions and items without a row are ignored.
        /// Passing true as the existing-row flag lets an item that is now filtered out be removed.
        /// </summary>
        protected void UpdateInfoItem(InfoItem item, int requestVersion)
        {
            if (_currVersion != requestVersion)
                return;
            ListViewItem lvi;
            if (!_itemToListItem.TryGetValue(item, out lvi))
                return;

            var inf = item;
            if (inf == null)
                return;

            UpdateInfoItemLvi(inf, lvi, true);
        }

        private delegate void UpdateInfoItemLviDelegate(InfoItem item, ListViewItem lvi, bool existingLvi);
        /// <summary>
        /// Writes an item's values into its row, moving itself to the UI thread when needed.
        /// existingLvi is true for rows already shown. Only then can a filtered item be removed,
        /// and only then is the overlay refreshed here.
        /// </summary>
        private void UpdateInfoItemLvi(InfoItem item, ListViewItem lvi, bool existingLvi)
        {
            if (InvokeRequired)
            {
                BeginInvoke((UpdateInfoItemLviDelegate)UpdateInfoItemLvi, item, lvi, existingLvi);
            }
            else
            {
                // if the item is now filtered out, remove it from the list view
                if (item.IsFiltered && existingLvi)  // only if it's an existing item and not a new one
                {
                    RemoveInfoItem(item, _currVersion);
                    return;
                }

                if (item.PropertySet != null)
                {
                    List<string> newSubItems = new List<string>();
                    // Iterates a clone of Properties, so changes to the collection during the loop
                    // do not affect it. A property whose column index is c goes to slot c-1, and
                    // missing slots are padded. Example: with one slot filled and c = 3, two empty
                    // slots are added and slot 2 is set. Properties without a column are skipped.
                    foreach (KeyValuePair<InfoItemProperty, object> kvp in (System.Collections.ICollection)item.Properties.Clone())
                    {
                        InfoItemProperty prop = kvp.Key;
                        if (prop.Name == InfoItemProperty.NamePropertyName)  // never show the name property in the grid (it's already in the first column)
                            continue;
                        if (prop.IsHidden)   // never show hidden properties in the grid
                            continue;

                        string strValue = item.GetPropertyString(prop);

                        // Display "Today" in case of "today" DateTime value (instead of the visual mode text)
                        if (item is PropertyItem && prop.Name == PropertiesInfoStore.DefaultValueProperty.Name
                            && ((PropertyItem)item).InfoItemProperty.PropertyType == PropertyType.DateTime
                            && ((PropertyItem)item).InfoItemProperty.DefaultValue != null
                            && (DateTime)((PropertyItem)item).InfoItemProperty.DefaultValue == Talnelio.Common.Utils.DateTimeTodayValueIndication)
                            strValue = "Today";
                        // Also shows "Today" when a DateTime property's default is the today
                        // marker and the value's text equals that default's text.
                        if (prop.PropertyType == PropertyType.DateTime && prop.DefaultValue != null && (DateTime)prop.DefaultValue == Talnelio.Common.Utils.DateTimeTodayValueIndication && strValue == prop.DefaultValue.ToString())
                            strValue = "Today";


                        int columnIndex;
                        if (!_propertyToColumnIndex.TryGetValue(prop, out columnIndex))
                            continue;

                        while (newSubItems.Count <= columnIndex - 1)
                            newSubItems.Add("");

                        newSubItems[columnIndex - 1] = strValue ?? "";
                    }

                    // Cells are replaced as a whole rather than edited one by one.
                    lvi.SubItems.Clear();
                    lvi.SubItems.AddRange(newSubItems.ToArray());

                    // set the lvi text according to the preference in the InfoStoreVisualManager
                    lvi.Text = _manager.GetItemGridText(item);

                    lvi.ForeColor = _manager.GetItemGridTextColor(item);

                    // set the lvi tooltip according to the preference in the InfoStoreVisualManager
                    string itemGridToolTip = _manager.GetItemGridToolTip(item);
                    // Compared first, so the tooltip is assigned only when it changes.
                    if (lvi.ToolTipText != itemGridToolTip)
                        lvi.ToolTipText = itemGridToolTip;
                }

                // update the list view item's custom subitems
                if (!(_manager.InfoStore is PropertiesInfoStore))
                {
                    // Ensures at least three cells exist before the deploy and version columns are
                    // written by index.
                    while (lvi.SubItems.Count <= 2)
                        lvi.SubItems.Add("");

                    if (_manager.InfoStore.Location == InfoStoreLocation.Repository)
                    {
                        if (item.SourceItem.DeployTargets == null || item.SourceItem.DeployTargets.Count == 0)
                            lvi.SubItems[DeployInfoColumnIndex].Text = "";
                        else
                        {
                            // Shows the first deploy target's Url, with "; ..." appended when
                            // there are more. No targets gives an empty cell.
                            lvi.SubItems[DeployInfoColumnIndex].Text = item.SourceItem.DeployTargets[0].Url;
                            if (item.SourceItem.DeployTargets.Count > 1)
                                lvi.SubItems[DeployInfoColumnIndex].Text += "; ...";
                        }

                    }
                    else if (_manager.InfoStore.Location == InfoStoreLocation.Target)
                    {
                        // Target stores show the deploy source's Url, or an empty cell when there
                        // is none.
                        lvi.SubItems[DeployInfoColumnIndex].Text = item.SourceItem.DeploySource == null ? "" : item.SourceItem.DeploySource.Url;
                    }

                    // Composite items in stores without composite versions keep whatever the
                    // version cell already holds.
                    if (item is CompositeInfoItem && !item.InfoStore.SupportsCompositeVersions)
                        ;   // don't display versions
                    else
                        lvi.SubItems[NumOfVersionsColumnIndex].Text = item.SourceItem.NumVersions.ToString();

                }

                // The row icon is chosen from the source item, so all versions share the same icon
                // lookup.
                lvi.ImageIndex = _manager.GetImageListIcon(item.SourceItem);

                if (existingLvi)
                    UpdateExistingInfoItemLvi(lvi, item);

            } // !InvokeRequired
        }

        /// <summary>
        /// Overlay failures are swallowed so they do not abort a row update.
        /// </summary>
        private void UpdateExistingInfoItemLvi(ListViewItem lvi, InfoItem item)
        {
            try
            {
                SetItemOverlayImage(lvi, _manager.GetImageListOverlay(item.SourceItem));
            }
            catch { }
        }

        /// <summary>
        /// Removes the row and both map entries. Stale requests are ignored, and status is reported
        /// even when the item had no row.
        /// </summary>
        protected void RemoveInfoItem(InfoItem item, int reqVersion)
        {
            if (_currVersion != reqVersion)
                return;
            ListViewItem lvi;
            if (_itemToListItem.TryGetValue(item, out lvi))
            {
                lvi.Remove();
                _listItemToItem.Remove(lvi);
                _itemToListItem.Remove(item);
            }

            UpdateStatus();
        }
		
		/// <summary>
		/// When the item has no row yet but belongs to the current composite, it is remembered, and
		/// the row builders select it once its row exists. Otherwise the selection is replaced by
		/// this one row, which is scrolled into view.
		/// </summary>
		public void SelectInfoItem( InfoItem item )
        {
            ListViewItem lvi;
			if( !_itemToListItem.TryGetValue(item, out lvi) )
			{
				if( item.Parent == _composite )
					_itemToSelectWhenFillDone = item;
				return;
			}

			SelectedItems.Clear();
			lvi.Selected = true;
			lvi.EnsureVisible();
			_itemToSelectWhenFillDone = null;
        }

        // Mono begins a row's label edit in the mouse-down on an already selected row (Windows only after the
        // click); the refused edit of a row that cannot be renamed ends there and pumps the messages, the click's
        // own mouse-up among them, which leaves Mono's click without its row (NullReferenceException). So a click
        // on such a row holds label editing off until its button is released.
        protected override void OnMouseDown(MouseEventArgs e)
        {
            ListViewItem lvi = GetItemAt(e.X, e.Y);
            InfoItem item;
            if (LabelEdit && lvi != null && lvi.Selected && _listItemToItem.TryGetValue(lvi, out item) && !item.CanBeRenamed)
            {
                LabelEdit = false;
                _labelEditHeld = true;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (_labelEditHeld)
            {
                LabelEdit = true;
                _labelEditHeld = false;
            }
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Set only in OnMouseDown and cleared in OnMouseUp, so label editing is turned back on
        /// only when this grid turned it off.
        /// </summary>
        private bool _labelEditHeld;

        /// <summary>
        /// Messages with this number are discarded while the info store is reading; all other
        /// messages go to the base window procedure.
        /// </summary>
        const int WM_SORT = 4144;
		[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.UnmanagedCode)]
		protected override void WndProc(ref Message m)
		{
			if( m.Msg == WM_SORT && _manager.InfoStore.IsReading )
				return;

			base.WndProc (ref m);
		}

		protected CompositeInfoItem  _composite = null;
		protected InfoStoreFilter _filter = null;
        /// <summary>
        /// Holds the children queued for row updates. The event handlers and OnTimerTick share it,
        /// guarded by a lock on the list itself, and OnTimerTick replaces the list each tick.
        /// </summary>
        protected List <InfoItem> _modifiedItems = new List<InfoItem>();

		/// <summary>
		/// Fill generation. Each queued callback carries the value from when it was queued and does
		/// nothing if the value has changed since.
		/// </summary>
		protected int _currVersion = 0;

		/// <summary>
		/// A child waiting to be selected until its row is built. It is cleared once selected, or
		/// when SelectInfoItem finds the row directly.
		/// </summary>
		protected InfoItem _itemToSelectWhenFillDone;
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace Talnelio.Common.Windows
{
    /// <summary>Provides live filtering functionality for .NET list objects.  It will filter a list object at runtime when the supplied filter textbox text changes.  The filtering will occur on a background thread to keep the UI interface responsive.  Concrete inheritors need only implement properties that get the list object items and their sorting order.</summary>
    public abstract class ListObjectFilter : IDisposable
    {
        /// <summary>The list object being filtered</summary>
        protected Control _listObject;

        /// <summary>Text box containing the filter</summary>
        private TextBox _tb_filter;

        /// <summary>Holds the number of active filtering tasks</summary>
        private int _activeFilteringTaskCount;

        /// <summary>Timer used to delay the initiation of the filtering task, allowing the user to type a whole filter phrase before recalculating the list.</summary>
        private System.Windows.Forms.Timer _filterDelayTimer = new System.Windows.Forms.Timer();

        /// <summary>Store the most filtered items in between filtering to determine which list objects are 'popping' back onto the filtered list</summary>
        private ArrayList _lastFilteredItems = new ArrayList();

        /// <summary>Holds the items that remain filtered out of the list</summary>
        private readonly Dictionary<object, bool> _itemsFilteredOut = new Dictionary<object, bool>();

        /// <summary>The filter object transmutes this event when the filtering has completed and the list is ready to be displayed again</summary>
        public event EventHandler FilteringComplete;

        /// <summary>Creates a filtering object that will attempt to filter the suppled list object based on the contents of the supplied text box.</summary>
        protected ListObjectFilter(TextBox textBoxFilter, Control listObject)
        {
            _tb_filter = textBoxFilter;
            _listObject = listObject;

            // Disable list object sorting (it will call Items.Sort() which corrupts the list internal data (when items are removed)
            this.ListObjectSorting = SortOrder.None;

            setupListControls();
        }

        /// <summary> Return text representation of list items</summary>
        protected virtual string GetListItemValue(object item)
        {
            return item.ToString();
        }

        #region initialize filtration

        /// <summary>Readies the filtration object by configuring timers and hooking up appropriate events.</summary>
        private void setupListControls()
        {
            _filterDelayTimer.Interval = 500;   // perform filter after 500 ms
            _filterDelayTimer.Enabled = false;
            _filterDelayTimer.Tick += _filterDelayTimer_Tick;
            // The filter box only ever holds lower case text, but the match below ignores case
            // anyway, so this affects display only.
            _tb_filter.CharacterCasing = CharacterCasing.Lower; // force to lower case
            _tb_filter.TextChanged += _tb_filter_TextChanged;
        }

        #endregion

        #region handle filter starting and stopping

        /// <summary> Handler to when the user changes the text in the filter box, will initiate a filtering task on a background thread</summary>
        private void _tb_filter_TextChanged(object sender, EventArgs e)
        {
            // This handles a user typing into the filter box - every time they hit a key 
            // we should wait half a second before initiating the filtering - THEN filter. This way we can ensure
            // that a filter phrase that is logner than one character will not immediately hide all the items in the list that don't
            // start with that first letter.

            // Disable the list so any input to it is ignored until after we refresh, then
            // restart the timer to delay the filtering - if the user continued typing the delay starts again
            DisableForFiltering();
            _filterDelayTimer.Stop();
            // Stop then Start restarts the 500 ms countdown, so a key press within that window
            // defers filtering; only the last pause of half a second triggers a run.
            _filterDelayTimer.Start();
        }

        /// <summary> Disables the filtered object</summary>
        private void DisableForFiltering()
        {
            if (_listObject.InvokeRequired)
            {
                // Invoke to the UI thread - only perform operations if on the UI thread or we'll get a cross thread exception
                _listObject.Invoke(new MethodInvoker(DisableForFiltering));
                return;
            }

            _listObject.Enabled = false;
        }

        /// <summary> Enables the filtered object</summary>
        private void EnableForFiltering()
        {
            _listObject.Enabled = true;
        }

        /// <summary>Performs the filtering operation by spawning a background thread to filter the items collection of the list</summary>
        private void _filterDelayTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped before queuing so a single pause queues one filter run rather
            // than one per tick.
            _filterDelayTimer.Stop();
            ThreadPool.QueueUserWorkItem(RunFilter);
        }

        #endregion

        #region abstract

        /// <summary>The sorting of the concrete list object type being filtered - this will be turned off during the filter operation to avoid a disastrous side effect caused by resorting the list while filtering, which will corrupt the list contents.</summary>
        protected abstract SortOrder ListObjectSorting { get; set; }

        /// <summary>Gets the collection of items that are the subject for filtering.</summary>
        protected abstract ICollection ListObjectItems { get; }

        /// <summary> Adds a range of filtered items to the list</summary>
        protected abstract void ListObjectAddItems(ArrayList items);

        #endregion

        /// <summary>Adds all the items of the list object to the supplied list, on the UI thread</summary>
        private void PopulateFullItems(ArrayList items)
        {
            if (_listObject.InvokeRequired)
            {
                _listObject.Invoke(new ThreadSafePopulateListObjectDelegate(PopulateFullItems), new object[] { items });
                return;
            }

            items.AddRange(ListObjectItems);
        }

        /// <summary>Gets a copy of all the items of the list object, on the UI thread</summary>
        private ArrayList GetAllFullItems()
        {
            if (_listObject.InvokeRequired)
            {
                return (ArrayList)_listObject.Invoke(new ThreadSafeGetFullItemsPopulateListObjDel(GetAllFullItems));
            }

            return new ArrayList(ListObjectItems);
        }

        /// <summary>.  This is the new background thread that performs the filtering operation when the filter textbox text changes.</summary>
        protected void RunFilter(object obj)
        {
            // Extract the filter from the textbox once and cache the results
            DisableForFiltering();

            // Wait for any running filtering task to finish
            while (Interlocked.CompareExchange(ref _activeFilteringTaskCount, 1, 0) != 0)
                Thread.Sleep(100);

            // The wait above claims the counter in one atomic step, so only one run proceeds
            // at a time.

            // The Text property is read on the UI thread, as the run is on a pool thread.
            string filter = (_tb_filter.InvokeRequired ? (string)_tb_filter.Invoke(new Func<string>(() => _tb_filter.Text)) : _tb_filter.Text).Trim();

            // List of matching items
            ArrayList filteredItemList = new ArrayList();

            // Items that get 'filtered' off the list
            ArrayList addingToList = new ArrayList();

            // Items that pop back onto the list
            ArrayList removingFromList = new ArrayList();

            // If filter text is empty show all items
            if (filter.Length == 0)
            {
                // An empty phrase rebuilds from every item currently in the control plus every
                // item hidden earlier, so clearing the box shows everything again.
                PopulateFullItems(filteredItemList); // show all items
                removingFromList.AddRange(_lastFilteredItems);
                _lastFilteredItems.Clear();
            }
            else
            {
                // Convert to array so we cannot modify it while enumerating
                ArrayList fullItemList = new ArrayList(_lastFilteredItems);

                // Starts as every previously hidden item; matches are removed below, so what
                // remains is the set still hidden after this run.
                _itemsFilteredOut.Clear();
                for (int i = 0; i < _lastFilteredItems.Count; i++)
                    _itemsFilteredOut.Add(_lastFilteredItems[i], true);
                // Go through each item and apply filter to determine if it goes back on the list
                int itemCount = fullItemList.Count;
                for (int i = 0; i < itemCount; i++)
                {
                    object item = fullItemList[i];
                    // Only previously hidden items are checked here; matches become candidates to
                    // reappear, for example with hidden items "beta" and "gamma" and phrase "ta",
                    // only "beta" comes back.
                    if (GetListItemValue(item).IndexOf(filter, StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        // matches filter, add back on the end
                        removingFromList.Add(item);
                        _itemsFilteredOut.Remove(item);
                    }
                }

                // Dictionary key order is not guaranteed, so the insertion merge below works on
                // whatever order this produces.
                _lastFilteredItems = new ArrayList(_itemsFilteredOut.Keys);

                // Go through each item in the full item list
                fullItemList.Clear();
                // The snapshot is taken on the UI thread, so the items read are those shown when
                // this run reaches this point.
                ArrayList allFullItemsList = GetAllFullItems();
                int nFullItemListCount = allFullItemsList.Count;

                for (int i = 0; i < nFullItemListCount; i++)
                {
                    object item = allFullItemsList[i];

                    // If text representation of the item doesn't contain the filter remove it
                    if (GetListItemValue(item).IndexOf(filter, StringComparison.InvariantCultureIgnoreCase) < 0)
                    {
                        // Visible items that fail the phrase are merged into the hidden list so a
                        // later, shorter phrase can bring them back.
                        addingToList.Add(item);
                        continue;
                    }

                    filteredItemList.Add(item);
                }

                allFullItemsList.Clear();
            }

            // Insert sort the items to be added
            if (addingToList.Count > 0)
            {
                object add = addingToList[0];
                int c = 0;
                // A single merge pass: each hidden item is compared case-insensitively with the
                // next item to add, and the item is inserted before the first existing entry it
                // sorts at or below. Both lists are assumed already ordered; otherwise the result
                // is only partly ordered.
                for (int i = 0; i < _lastFilteredItems.Count && c < addingToList.Count; i++)
                {
                    object existing = _lastFilteredItems[i];
                    bool insert;
                    do
                    {
                        insert = string.Compare(GetListItemValue(add), GetListItemValue(existing), true) <= 0;
                        if (insert)
                        {
                            // Insert into the list...
                            _lastFilteredItems.Insert(i++, add);
                            c++;
                            if (c < addingToList.Count)
                                add = addingToList[c];
                        }
                    } while (insert && c < addingToList.Count);
                }
                // Items sorting after every existing entry are appended at the end.
                while (c < addingToList.Count)
                    _lastFilteredItems.Add(addingToList[c++]);
            }

            // Insert sort the items that remain on the list
            if (filteredItemList.Count > 0)
            {
                object remaining = filteredItemList[0];
                int a = 0;
                // Same merge, combining still-visible matches with returning matches into one
                // case-insensitive ordered list for display.
                for (int i = 0; i < removingFromList.Count && a < filteredItemList.Count; i++)
                {
                    object unfiltered = removingFromList[i];
                    bool insert;
                    do
                    {
                        insert = string.Compare(GetListItemValue(remaining), GetListItemValue(unfiltered), true) <= 0;
                        if (insert)
                        {
                            // Insert into the list...
                            removingFromList.Insert(i++, remaining);
                            a++;
                            if (a < filteredItemList.Count)
                                remaining = filteredItemList[a];
                        }
                    } while (insert && a < filteredItemList.Count);
                }
                while (a < filteredItemList.Count)
                    removingFromList.Add(filteredItemList[a++]);
            }

            // add items back to the ROI
            ListObjectAddItems(removingFromList);

            // Decremented before the UI is re-enabled, so a waiting run may start while completion
            // is still being delivered.
            Interlocked.Decrement(ref _activeFilteringTaskCount);

            if (!_listObject.InvokeRequired)
            {
                EnableForFiltering();
                FireBackgroundFilteringComplete(); // Transmute that the filtering has completed
            }
            else
            {
                // Invoke blocks until the control is enabled; the completion event is posted
                // afterwards so handlers see an enabled control.
                _listObject.Invoke(new ThreadStart(EnableForFiltering));
                _listObject.BeginInvoke(new MethodInvoker(FireBackgroundFilteringComplete));
                // Transmute that the filtering has completed
            }
        }

        /// <summary>Transmutes the event indicating filtering has completed, if any subscribers.</summary>
        private void FireBackgroundFilteringComplete()
        {
            // A null check on the event field: with no subscribers there is nothing to raise.
            if (FilteringComplete != null)
            {
                FilteringComplete(this, EventArgs.Empty);
            }
        }

        #region dispose

        /// <summary>Make sure Dispose() releases unmanaged items see http://msdn2.microsoft.com/en-us/library/4bw5ewke.aspx</summary>
        public void Dispose()
        {
            if (_filterDelayTimer != null)
            {
                // The timer is disposed and nulled, and the TextChanged handler on the filter box
                // is detached below.
                _filterDelayTimer.Dispose();
                _filterDelayTimer = null;
            }

            if (_tb_filter != null)
                _tb_filter.TextChanged -= _tb_filter_TextChanged;
            _tb_filter = null;
            _listObject = null;
            GC.SuppressFinalize(this);
        }

        #endregion dispose

        private delegate void ThreadSafePopulateListObjectDelegate(ArrayList objs);

        private delegate ArrayList ThreadSafeGetFullItemsPopulateListObjDel();
    }
}

/*
 * Shows arbitrary data objects in a virtual-mode Windows Forms list view, keeping the full data in
 * allItems and the visible, filtered subset in filteredItems, where row i of the control is
 * filteredItems[i]. Data arrives through the AllItems setter (deduplicated, then sorted by
 * HandleDoWork on the background worker) or through AddItems and RemoveItems. Every change to the
 * visible subset goes through the AllFilteredItems setter, which re-sorts by a string key, drops
 * the row cache and resets VirtualListSize. Setting FilterText runs RunFilter either at once or
 * after the FilteringDelay timer fires. Rows are built on demand by GetListItem and cached over
 * the ranges the control hints at.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Talnelio.Common.Security;
using Talnelio.Common.Threading;

namespace Talnelio.Common.Windows
{
	public class ListViewVirtualModeFiltered : ListView
	{
		public delegate ListViewItem CreateListViewItem(object item);

		public delegate int RetrieveImageIndex(object item);

		/// <summary>
		/// Written only by HandleDoWork, as the sorted snapshot that allItems is copied from.
		/// </summary>
		private ArrayList sortedItems = new ArrayList();
		private ArrayList allItems = new ArrayList();
		/// <summary>
		/// Backs the virtual rows one to one, so every index the control supplies
		/// (RetrieveVirtualItem, SelectedIndices) refers to this list.
		/// </summary>
		private ArrayList filteredItems = new ArrayList();
		/// <summary>
		/// Built rows for the range starting at cacheStartIndex; null means nothing is cached and
		/// each row is built on request.
		/// </summary>
		private ListViewItem[] cachedItems = null;
		private int cacheStartIndex = 0;
		/// <summary>
		/// Trimmed text of the last filter applied, compared case-insensitively by RunFilter to
		/// skip repeated work and to decide whether to narrow or rebuild.
		/// </summary>
		private string lastFilterText = string.Empty;
		/// <summary>
		/// Set by a non-zero FilteringDelay; makes FilterText restart the timer instead of
		/// filtering at once.
		/// </summary>
		private bool delayedFiltering = false;
		private string filterText = "";
		private string lowerFilterText = "";
		private RetrieveImageIndex retrieveImageIndex = null;
		private CreateListViewItem createListViewItem = null;
		private readonly System.Windows.Forms.Timer filterTimer = new System.Windows.Forms.Timer();
		private readonly object filterLock = new object();
		private System.ComponentModel.IContainer components = null;
		private BackgroundWorkThread backgroundWorker = null;

		public ListViewVirtualModeFiltered()
		{
			DoubleBuffered = true;
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
				if(backgroundWorker != null)
					backgroundWorker.Dispose();
			}
			base.Dispose( disposing );
		}

		private void HandleCacheVirtualItems( object sender, CacheVirtualItemsEventArgs e )
		{
			try
			{
				// Rebuilds only when the requested range is not already covered, starting the
				// cache at the first requested row.
				if( cachedItems == null ||
					e.StartIndex < cacheStartIndex ||
					e.EndIndex > cacheStartIndex + cachedItems.Length )
				{
					cacheStartIndex = e.StartIndex;
					int count = e.EndIndex - e.StartIndex + 1;
					if( count > 0 )
						cachedItems = new ListViewItem[count];
					// Clips the range to the rows that exist, so no cached slot points past the
					// end of filteredItems.
					if( cacheStartIndex + count > filteredItems.Count )
						count = filteredItems.Count - e.StartIndex;
					if( count > 0 )
						cachedItems = new ListViewItem[count];
					for( int i = 0; i < cachedItems.Length; i++ )
					{
						cachedItems[ i ] = GetListItem( cacheStartIndex + i );
					}
				}
			}
			catch( Exception ex )
			{
				// Dropping the cache makes HandleRetrieveVirtualItem build every row directly
				// until the next successful hint.
				cachedItems = null;
				Log.WriteLine( LogLevel.Normal, this, "CacheVirtualItems", ex );
			}
		}

		private void HandleRetrieveVirtualItem( object sender, RetrieveVirtualItemEventArgs e )
		{
			try
			{
				if( cachedItems != null &&
					e.ItemIndex >= cacheStartIndex &&
					e.ItemIndex < cacheStartIndex + cachedItems.Length )
				{
					e.Item = cachedItems[ e.ItemIndex - cacheStartIndex ];
				}
				else
				{
					e.Item = GetListItem( e.ItemIndex );
				}
			}
			catch( Exception ex )
			{
				Log.WriteLine( LogLevel.Normal, this, "RetrieveVirtualItem", ex );
			}
		}

		private void HandleKeyPress( object sender, KeyPressEventArgs e )
		{
			// KeyChar 1 is the control character produced by Ctrl+A, so this selects every virtual
			// row one by one under a wait cursor, restored even if selection throws.
			if( ModifierKeys == Keys.Control &&
				e.KeyChar == 1 )// CTRL + A
			{
				Cursor curCursor = Cursor;
				Cursor = Cursors.WaitCursor;
				try
				{
					int count = Items.Count;
					for( int i = 0; i < count; i++ )
					{
						Items[ i ].Selected = true;
					}
				}
				finally
				{
					Cursor = curCursor;
				}
			}
		}

		protected virtual ListViewItem GetListItem( int index )
		{
			object firstColumnValue = null;
			try
			{
				// An index past the filtered list falls back to its first element instead of
				// failing.
				if( filteredItems.Count > 0 )
				{
					if( filteredItems.Count > index )
						firstColumnValue = filteredItems[ index ];
					else
						firstColumnValue = filteredItems[ 0 ];
				}
				else if( allItems.Count > 0 )
				{
					firstColumnValue = allItems[ index ];
				}
				else
				{
					// With no data at all, the row is blank, with one empty string per column.
					return CreateEmptyItem();
				}
				// A supplied creation delegate takes full charge of the row; otherwise the row
				// shows ToString, and an image index is asked for only when a small image list
				// with images exists.
				if( createListViewItem != null )
				{
					return createListViewItem( firstColumnValue );
				}
				else
				{
					ListViewItem listViewItem = new ListViewItem( firstColumnValue.ToString() );
					if( retrieveImageIndex != null )
					{
						if( SmallImageList != null )
						{
							if( SmallImageList.Images.Count > 0 )
							{
								listViewItem.ImageIndex = retrieveImageIndex( firstColumnValue );
							}
						}
					}
					return listViewItem;
				}
			}
			catch( Exception ex )
			{
				Log.WriteLine( LogLevel.Normal, this, "While RaptorAdmin user list GetListItem", ex );
				// A null row is handed back to the control when building fails; the error is only
				// logged.
				return null;
			}
		}

		private ListViewItem CreateEmptyItem()
		{
			string[] strings = new string[Columns.Count];
			for( int i = 0; i < Columns.Count; i++ )
			{
				strings[ i ] = string.Empty;
			}
			return new ListViewItem( strings );
		}

		private void ClearCache()
		{
			cachedItems = null;
		}

		public void Run()
		{
			RunFilter( null );
		}

		protected void RunFilter( object obj )
		{
			try
			{
				// Stopping the timer makes a delayed filter fire once per pause in typing.
				filterTimer.Stop();
				lock( filterLock )
				{
					string filterTxt = FilterText.Trim();
					bool useAll = false;
					// Case-insensitive comparison, so changing only letter case does not refilter.
					if( string.Compare( lastFilterText, filterTxt, true ) == 0 )
						return;
					// If the new text contains the old, the new matches are a subset of the
					// current ones, so only filteredItems is searched; for example "ab" after "a"
					// narrows, while "a" after "ab" gives -1 and rebuilds from allItems.
					if( filterTxt.IndexOf( lastFilterText, StringComparison.InvariantCultureIgnoreCase ) != -1 )
					{
						useAll = true;
					}
					// 這樣檢查, 讓從空字串跟後來的文字串不相等時
					// 執行, 例如從空字串變成 "a" 時或反之時
					lastFilterText = filterTxt;
					if( useAll )
					{
						AllFilteredItems = FilterList( filteredItems );
					}
					else
					{
						AllFilteredItems = new ArrayList( 0 );
						AddFilteredItemsToFilteredItemList( allItems );
					}
				}
			}
			catch( Exception ex )
			{
				Log.WriteLine( LogLevel.Normal, this, "RunFilter", ex );
			}
		}

		private IList FilterList( IList allFilteredItems )
		{
			// An empty filter passes the list back unchanged, so every item shows.
			if( FilterText.Length == 0 )
				return allFilteredItems;
			ArrayList result = new ArrayList();
			for( int i = 0; i < allFilteredItems.Count; i++ )
			{
				// FilterItem returns true for items to hide, so only matching items are kept.
				if( FilterItem( allFilteredItems[ i ] ) )
				{
					continue;
				}
				result.Add( allFilteredItems[ i ] );
			}
			return result;
		}

		private void HandleDoWork( object sender, DoWorkEventArgs e )
		{
			// The argument is the string-keyed set built by the AllItems setter; the SortedList
			// orders values by key.
			IDictionary<string, object> items = (IDictionary<string, object>)e.Argument;
			SortedList<string, object> ss = new SortedList<string, object>( items );
			sortedItems = new ArrayList( (ICollection)ss.Values );
			allItems = new ArrayList( sortedItems );
			// Shows every loaded item; the current filter text is not applied here.
			AllFilteredItems = allItems;
		}

		/// <summary>
		/// Update the list item when cache is refreshed
		/// </summary>
		/// <param name="e">A <see cref="T:System.Windows.Forms.RetrieveVirtualItemEventArgs"></see> that contains the event data.</param>
		protected override void OnRetrieveVirtualItem( RetrieveVirtualItemEventArgs e )
		{
			base.OnRetrieveVirtualItem( e );
			if( e.Item != null )
			{
				foreach( ListViewItem.ListViewSubItem s in e.Item.SubItems )
				{
					int len = s.Text.Length;
					// A subitem whose text is exactly 260 characters gets "..." appended before
					// display.
					if( len == 260 )
					{
						s.Text += "...";
					}
				}
			}
		}

		public void SortVirtualList()
		{
			// ArrayList.Sort passes the stored data objects, not ListViewItems, to
			// ListViewItemSorter, so the comparer must accept them.
			filteredItems.Sort( ListViewItemSorter );
			ClearCache();
			// Going through zero forces the control to re-request rows even when the count is
			// unchanged.
			base.VirtualListSize = 0;
			base.VirtualListSize = filteredItems.Count;
			Update();
		}

		public void RemoveSelectedItems()
		{
			BeginUpdate();

			ArrayList itemsToRemove;

			ListView.SelectedIndexCollection indices = SelectedIndices;
			if( allItems.Count == indices.Count )
			{
				itemsToRemove = new ArrayList( allItems );
				allItems.Clear();
			}
			else
			{
				ArrayList newList = new ArrayList( allItems.Count - indices.Count );
				int j = 0;
				int h = 0;
				itemsToRemove = new ArrayList( indices.Count );
				// Assumes ascending indices: j counts kept items, h counts removed ones, so j + h
				// is the next source position. With A,B,C,D,E and indices {1,3}: A kept, B
				// removed, C kept, D removed, then the tail loop keeps E, giving A,C,E.
				foreach( int i in indices )
				{
					for( ; j + h < i; j++ )
					{
						newList.Add( allItems[ j + h ] );
					}
					h++;
					itemsToRemove.Add( allItems[ i ] );
				}
				for( ; j + h < allItems.Count; j++ )
				{
					newList.Add( allItems[ j + h ] );
				}

				allItems = newList;
			}
			RemoveFilteredItemsFromFilteredItemList( itemsToRemove );

			Refresh();
			EndUpdate();
		}

		/// <summary>
		/// Remove single item from list view
		/// </summary>
		/// <param name="removeItem"></param>
		public void RemoveItem( object removeItem )
		{
			IList removeItems = new ArrayList( 1 );
			removeItems.Add( removeItem );
			RemoveItems( removeItems );
		}

		/// <summary>
		/// Remove all the list view items that isequal to <code>items</code>
		/// </summary>
		/// <param name="items"></param>
		public void RemoveItems( IList items )
		{
			BeginUpdate();

			// Removal matches by the items' Equals and GetHashCode, so duplicates in the argument
			// do no harm and every equal entry in allItems is removed.
			Dictionary<object, bool> removedSet = new Dictionary<object, bool>( items.Count );
			for( int i = 0; i < items.Count; i++ )
			{
				removedSet[ items[ i ] ] = true;
			}

			ArrayList newAllItems = new ArrayList();
			foreach( object o in allItems )
			{
				if( removedSet.ContainsKey( o ) )
					continue;
				newAllItems.Add( o );
			}

			allItems = newAllItems;
			RemoveFilteredItemsFromFilteredItemList( items );
			// Update the view
			Refresh();

			EndUpdate();
		}

		public void AddItem( object newItem )
		{
			IList newItems = new ArrayList( 1 );
			newItems.Add( newItem );
			AddItems( newItems );
		}

		public void AddItems( IList items )
		{
			BeginUpdate();

			// New items are added to the full list unfiltered, but only those matching the current
			// filter reach the visible list.
			allItems.AddRange( items );

			AddFilteredItemsToFilteredItemList( items );

			EndUpdate();
		}

		public bool FilterItem( object item )
		{
			// A string array is hidden only when neither of its first two elements contains the
			// filter text; any other object is tested by its ToString.
			if( item.GetType().Name == "String[]" )
			{
				return
					( ( string[] )item )[ 0 ].ToString().IndexOf( LowerFilterText, StringComparison.InvariantCultureIgnoreCase ) == -1 &&
					( ( string[] )item )[ 1 ].ToString().IndexOf( LowerFilterText, StringComparison.InvariantCultureIgnoreCase ) == -1;
			}
			return item.ToString().IndexOf( LowerFilterText, StringComparison.InvariantCultureIgnoreCase ) == -1;
		}

		public void AddFilteredItemsToFilteredItemList( IList items )
		{
			// The merged list is re-sorted by the AllFilteredItems setter, so appended items take
			// their sorted place.
			ArrayList allList = new ArrayList( filteredItems );
			ArrayList newFilteredItems = new ArrayList( FilterList( items ) );
			allList.AddRange( newFilteredItems );
			AllFilteredItems = allList;
		}

		public void RemoveFilteredItemsFromFilteredItemList( IList items )
		{
			Dictionary<object, bool> removedSet = new Dictionary<object, bool>( items.Count );
			for( int i = 0; i < items.Count; i++ )
			{
				removedSet[ items[ i ] ] = true;
			}

			ArrayList newAllItems = new ArrayList();
			foreach( object o in filteredItems )
			{
				if( removedSet.ContainsKey( o ) )
					continue;
				newAllItems.Add( o );
			}

			AllFilteredItems = newAllItems;
		}

		#region Event handler

		private void HandleFilterTimerTick( object sender, EventArgs e )
		{
			Run();
		}

		#endregion

		#region Methon

		public void SetRetrieveImageIndexDelegate( RetrieveImageIndex del )
		{
			retrieveImageIndex = del;
		}

		public void SetCreateListViewItemDelegate( CreateListViewItem del )
		{
			createListViewItem = del;
		}

		#endregion

		#region Property

		public int FilteringDelay
		{
			get
			{
				return filterTimer.Interval;
			}
			set
			{
				// A non-zero delay switches to timer-driven filtering; the timer stays off until
				// FilterText starts it.
				if( value != 0 )
				{
					delayedFiltering = true;
					filterTimer.Interval = value;
					filterTimer.Enabled = false;
					filterTimer.Tick += HandleFilterTimerTick;
					return;
				}
				// Zero switches back to filtering on every FilterText change.
				delayedFiltering = false;
				filterTimer.Stop();
				filterTimer.Enabled = false;
				filterTimer.Tick -= HandleFilterTimerTick;
			}
		}

		public string FilterText
		{
			get
			{
				return filterText;
			}
			set
			{
				// Values set before the window handle exists are discarded and do not filter.
				if( !IsHandleCreated )
					return;
				this.filterText = value;
				// A null value is kept as filterText but stored as an empty lowercase string for
				// matching.
				this.lowerFilterText = value == null ? "" : value.ToLower();
				if( delayedFiltering )
				{
					filterTimer.Stop();
					filterTimer.Start();
				}
				else
				{
					Run();
				}
			}
		}

		private string LowerFilterText
		{
			get
			{
				return lowerFilterText;
			}
		}

		public new int VirtualListSize
		{
			get
			{
				return base.VirtualListSize;
			}
			set
			{
				if( VirtualMode )
				{
					// In details view, when the list shrinks below the current top row, the last
					// remaining row is made the top item before the size changes.
					if( View == View.Details &&
						TopItem != null &&
						value > 0 )
					{
						if( TopItem.Index > value - 1 )
						{
							TopItem = this.Items[ value - 1 ];
						}
					}
				}
				base.VirtualListSize = value;
			}
		}

		public ICollection AllFilteredItems
		{
			get
			{
				return filteredItems;
			}
			set
			{
				ClearCache();
				Dictionary<string, object> listData;
				if( value != null )
				{
					listData = new Dictionary<string, object>( value.Count );
					foreach( object item in value )
					{
						try
						{
							// Collections are keyed by their first element as an object array,
							// security entities by text plus Id so equal names stay distinct, and
							// other items by ToString.
							if( item is ICollection )
							{
								listData.Add( ( ( object[] )item )[ 0 ].ToString(), item );
							}
							else if( item is SecurityEntity )
							{
								int id = ( ( SecurityEntity )item ).Id;
								listData.Add( item.ToString() + id.ToString(), item );
							}
							else
							{
								listData.Add( item.ToString(), item );
							}

						}
						catch( Exception ex )
						{
							// Any exception while keying an item, including a duplicate key, is
							// written to the console and that item is left out.
							Console.WriteLine( ex.Message );
						}
					}
				}
				else
				{
					listData = new Dictionary<string, object>();
				}
				// The sort is by key, so row order follows the string keys rather than the input
				// order.
				SortedList<string, object> ss = new SortedList<string, object>( listData );

				filteredItems = new ArrayList( (ICollection)ss.Values );
				UpdateVirtualListSize();
			}
		}

		/// <summary>
		/// Update the FilteredList size
		/// </summary>
		public void UpdateVirtualListSize()
		{
			// Calls from a non-UI thread are marshalled to the UI thread, since the control's size
			// may only change there.
			if( InvokeRequired )
			{
				Invoke( new MethodInvoker( UpdateVirtualListSize ) );
				return;
			}
			if( filteredItems.Count == VirtualListSize )
			{
				// As in SortVirtualList, an unchanged count is reset through zero so the control
				// redraws its rows.
				if( VirtualListSize != 0 )
				{
					VirtualListSize = 0;
				}
			}
			VirtualListSize = filteredItems.Count;
		}

		/// <summary>
		/// list all data items
		/// </summary>
		public ICollection AllItems
		{
			get
			{
				return allItems;
			}
			set
			{
				Dictionary<string, object> itemSet;
				if( value != null )
				{
					itemSet = new Dictionary<string, object>( value.Count );
					foreach( object item in value )
					{
						// Items with the same ToString keep only the first occurrence.
						if( !itemSet.ContainsKey( item.ToString() ) )
						{
							itemSet.Add( item.ToString(), item );
						}
					}
				}
				else
				{
					itemSet = new Dictionary<string, object>();
				}
				// This waits, processing pending messages, until the previous load finishes,
				// because RunWorkerAsync cannot start while the worker is busy.
				while( backgroundWorker.IsBusy )
				{
					Application.DoEvents();
					Thread.Sleep( 100 );
				}
				// An empty set clears both lists on the spot without using the worker.
				if( itemSet.Count > 0 )
					backgroundWorker.RunWorkerAsync( itemSet );
				else
				{
					allItems = new ArrayList( 0 );
					AllFilteredItems = new ArrayList( 0 );
				}
			}
		}

		public ArrayList SelectedItems
		{
			get
			{
				ArrayList items = new ArrayList( 0 );
				// Maps selected row indices to the data objects behind them in filteredItems.
				foreach( int i in SelectedIndices )
				{
					items.Add( filteredItems[ i ] );
				}
				return items;
			}
		}

		public void SelectedItemsClear()
		{
			SelectedIndices.Clear();
		}

		/// <summary>
		/// In virtual mode only the columns are cleared, as .NET Framework's Clear does (Mono's refuses there).
		/// </summary>
		public new void Clear()
		{
			if( VirtualMode )
				Columns.Clear();
			else
				base.Clear();
		}

		#endregion

		#region VisualStudio Component Methon

		/// <summary>
		/// Creates the worker the AllItems setter depends on and wires the virtual-mode, key and
		/// work handlers.
		/// </summary>
		private void InitializeComponent()
		{
			backgroundWorker = new Talnelio.Common.Threading.BackgroundWorkThread();
			this.SuspendLayout();
			backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler( this.HandleDoWork );
			this.RetrieveVirtualItem += new System.Windows.Forms.RetrieveVirtualItemEventHandler( this.HandleRetrieveVirtualItem );
			this.CacheVirtualItems += new System.Windows.Forms.CacheVirtualItemsEventHandler( this.HandleCacheVirtualItems );
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler( this.HandleKeyPress );
			this.ResumeLayout( false );
		}

		#endregion
	}
}

/*
 * Shows InfoItems in a ListView whose columns are built by merging property sets. AddPropertySet
 * turns each set's visible properties into columns. For Source or Target stores it also inserts a
 * versions-count column at index 1 and a deployed column at index 2. It records which properties
 * feed each column so the sort comparer can read them. Two dictionaries map list rows and
 * InfoItems both ways, and every lookup method here reads them. Column clicks install a new
 * comparer and then call RefreshItems, which subclasses override. A property set's Modified event
 * only updates the _refreshItems flag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Talnelio.Common;
using Talnelio.Common.Collection;

namespace Talnelio.DE2.GUI
{
	public class InfoStoreGrid : Talnelio.Common.Windows.ListViewEx, IInfoStoreVisualControl
	{
		#region Variables and Properties

		#region Columns Indices

		/// <summary>
		/// Fixed positions after the Name column: the Add...Column helpers insert only when the
		/// next free index equals one of these values.
		/// </summary>
		protected internal const int DeployInfoColumnIndex = 2;
		protected internal const int NumOfVersionsColumnIndex = 1;

		#endregion

		protected Talnelio.DE2.BusinessLogic.InfoStoreVisualManager _manager;
		/// <summary>
		/// Becomes true when a tracked property set changes, and false instead while
		/// WasDeployWizardRuning is set.
		/// </summary>
		protected bool _refreshItems;
		protected bool WasDeployWizardRuning;

		/// <summary>
		/// Reverse of _listItemToItem; both must describe the same rows, or the lookups in the two
		/// directions disagree.
		/// </summary>
		protected Dictionary< Talnelio.DE2.BusinessLogic.InfoItem, ListViewItem > _itemToListItem = 
			new Dictionary<Talnelio.DE2.BusinessLogic.InfoItem, ListViewItem>();

		protected Dictionary<ListViewItem, Talnelio.DE2.BusinessLogic.InfoItem> _listItemToItem = 
			new Dictionary<ListViewItem, Talnelio.DE2.BusinessLogic.InfoItem>();
		public Dictionary<ListViewItem, Talnelio.DE2.BusinessLogic.InfoItem> ListItemToItem
		{
			get { return _listItemToItem; }
		}

		/// <summary>
		/// Sets merged so far, deduplicated by Contains; each one except EmptyPropertySet is
		/// subscribed to Modified, and DisposeEvents unsubscribes them.
		/// </summary>
		protected List<Talnelio.DE2.BusinessLogic.InfoItemPropertySet> _propertySets = 
			new List<Talnelio.DE2.BusinessLogic.InfoItemPropertySet>();
		/// <summary>
		/// Every column created in this class starts as Ascending here.
		/// </summary>
		protected Dictionary<ColumnHeader, SortOrder> _columnToSortOrder = 
			new Dictionary<ColumnHeader, SortOrder>();

		/// <summary>
		/// One column can hold properties from several sets when their display names match, so the
		/// comparer receives a list per column index.
		/// </summary>
		protected Talnelio.Common.Collection.OneToListMap<int, Talnelio.DE2.BusinessLogic.InfoItemProperty> _columnToInfoItemProperties =
			new Talnelio.Common.Collection.OneToListMap<int, Talnelio.DE2.BusinessLogic.InfoItemProperty>(false);

		/// <summary>
		/// Starts at 0, so the first click on column 0 toggles the order only if a comparer is
		/// already installed.
		/// </summary>
		private int _lastOrderedColumn;
		/// <summary>
		/// Each property maps to at most one column; a property already present is skipped when
		/// sets are merged later.
		/// </summary>
		protected Dictionary<Talnelio.DE2.BusinessLogic.InfoItemProperty, int/*column index*/> _propertyToColumnIndex = 
			new Dictionary<Talnelio.DE2.BusinessLogic.InfoItemProperty, int>();

		/// <summary>
		/// Given a fresh Guid id and no store; AddPropertySet never subscribes to its Modified
		/// event.
		/// </summary>
		protected readonly Talnelio.DE2.BusinessLogic.InfoItemPropertySet EmptyPropertySet = 
			new Talnelio.DE2.BusinessLogic.InfoItemPropertySet(System.Guid.NewGuid().ToString(), "Empty Property Set", (Talnelio.DE2.BusinessLogic.InfoStore)null);

		#endregion

		#region Constructor and Dispose

		/// <summary>
		/// A null manager is rejected because AddPropertySet reads _manager.InfoStore for every
		/// property.
		/// </summary>
		public InfoStoreGrid( Talnelio.DE2.BusinessLogic.InfoStoreVisualManager manager )
		{
			if (manager == null)
			{
				throw new ArgumentNullException("manager");
			}

			_manager = manager;

			this.ColumnClick += new ColumnClickEventHandler(OnColumnClick);

			this.ShowItemToolTips = true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Handlers are removed while _manager is still set, before base disposal.
				this.DisposeEvents();

				_manager = null;
			}
			base.Dispose(disposing);
		}
		
		public virtual void DisposeEvents()
		{
			if (_propertySets != null)
			{
				foreach (Talnelio.DE2.BusinessLogic.InfoItemPropertySet propertySet in _propertySets)
				{
					// A new delegate with the same target and method is equal to the one added, so
					// -= removes the subscription.
					propertySet.Modified -= new EventHandler<Talnelio.DE2.BusinessLogic.InfoItemPropertySetEventArgs>(OnPropertySetModified);
				}
			}

			this.ColumnClick -= new ColumnClickEventHandler(OnColumnClick);
		}

		#endregion

		#region GetInfoItem Methods

		/// <summary>
		/// Gets the current InfoItem at the mouse cursor position.
		/// Returns null if there is no item at the cursor or it is not mapped to an InfoItem.
		/// </summary>
		/// <returns>Talnelio.DE2.BusinessLogic.InfoItem.</returns>
		public Talnelio.DE2.BusinessLogic.InfoItem GetInfoItemAtCursor()
		{
			// Cursor.Position is in screen coordinates; GetItemAt needs client coordinates.
			System.Drawing.Point point = this.PointToClient(Cursor.Position);
			ListViewItem item = this.GetItemAt(point.X, point.Y);
			if (item != null)
			{
				Talnelio.DE2.BusinessLogic.InfoItem infoItem;
				if (_listItemToItem.TryGetValue(item, out infoItem))
				{
					return infoItem;
				}
			}

			return null;
		}		
		
		/// <summary>
		/// Gets the current InfoItem selected in the ListView.
		/// Returns null if nothing is selected or the selected item is not mapped to an InfoItem.
		/// </summary>
		/// <returns>Talnelio.DE2.BusinessLogic.InfoItem.</returns>
		public Talnelio.DE2.BusinessLogic.InfoItem GetCurrentInfoItem()
		{			
			if ( this.SelectedItems.Count == 0 )
			{
				return null;
			}

			// With several rows selected, only the first selected row is considered.
			if ( _listItemToItem.TryGetValue(this.SelectedItems[0], out var item) )            
                return item;

			return null;
		}

		/// <summary>
		/// Gets the InfoItems selected in the ListView.
		/// Returns null if nothing is selected.
		/// </summary>
		/// <returns>Talnelio.DE2.BusinessLogic.InfoItemCollection.</returns>
		public Talnelio.DE2.BusinessLogic.InfoItemCollection GetSelectedInfoItems()
		{
			// Returns null rather than an empty collection; rows with no mapped InfoItem are
			// skipped, so the result can still be empty.
			if ( this.SelectedItems.Count == 0 )
			{
				return null;
			}

			var result = new Talnelio.DE2.BusinessLogic.InfoItemCollection();
			foreach ( ListViewItem selected in this.SelectedItems )
			{
				if ( _listItemToItem.TryGetValue( selected, out var item ) )
				{
                    result.Add( item );
                }
			}

			return result;
		}

		#endregion

		private void OnPropertySetModified(object sender, Talnelio.DE2.BusinessLogic.InfoItemPropertySetEventArgs e)
		{
			// Events from sets that are no longer tracked, such as one removed during the rollback
			// in AddPropertySet, are ignored.
			if (_propertySets.Contains( e.PropertySet ))
			{
				_refreshItems = !WasDeployWizardRuning;
			}
		}
		
		protected void AddPropertySet(Talnelio.DE2.BusinessLogic.InfoItemPropertySet propertySet)
		{
			// The typed null selects the two-argument overload and means that no properties are
			// excluded.
			AddPropertySet(propertySet, (Talnelio.DE2.BusinessLogic.InfoItemProperty[])null);		
		}

		protected virtual void AddPropertySet(Talnelio.DE2.BusinessLogic.InfoItemPropertySet propertySet, Talnelio.DE2.BusinessLogic.InfoItemProperty[] excludeProperties)
		{
			if (propertySet == null) 
			{
				return;
			}

			// Merging the same set twice is a no-op, so each property is added only once.
			if (_propertySets.Contains(propertySet))
			{
				return;
			}

			//  Propeties of data are not updated when deployment (colomns dont change and are not updated)wizard is performed in other
			//  theread while grid is open (shown). In order to fix this issue, have added try catch and Thread.Sleep(200).
			if (base.InvokeRequired)
			{
				// Invoke runs the same overload on the UI thread and blocks until it finishes; the
				// null and duplicate checks run again there.
				base.Invoke(new AddPropertySetDelegate(AddPropertySet), new object[]{ propertySet, excludeProperties});
				return;
			}

			// Taken before the try so the catch can trim the columns back to this count.
			int colIndexBeforeMergingPropertySets = base.Columns.Count;
			try
			{
				if (propertySet != this.EmptyPropertySet)
				{
					// Removing the handler before adding it keeps a single subscription even when
					// the set is merged again after a rollback.
					propertySet.Modified -= new EventHandler<Talnelio.DE2.BusinessLogic.InfoItemPropertySetEventArgs>(OnPropertySetModified);
					propertySet.Modified += new EventHandler<Talnelio.DE2.BusinessLogic.InfoItemPropertySetEventArgs>(OnPropertySetModified);
				}
				_propertySets.Add(propertySet);

				/* example for current columns 
				 0: Name  1:Versions Count  2:Deployed  3:Title  4: Size  5: System.Comments  ...
				 */
				int colIndex = colIndexBeforeMergingPropertySets = base.Columns.Count;

				// Keeps column to property mapping locally, later can change the current colum to property mapping.
				Dictionary< ColumnHeader, Talnelio.DE2.BusinessLogic.InfoItemProperty > columnToProperty = new Dictionary<ColumnHeader, Talnelio.DE2.BusinessLogic.InfoItemProperty>();
				foreach (Talnelio.DE2.BusinessLogic.InfoItemProperty property in propertySet)
				{
					int columnIndex;
					// A property that was mapped by an earlier merge keeps its column.
					if (_propertyToColumnIndex.TryGetValue(property, out columnIndex))
					{
						// Property already has a column index, so do nothing.
						continue;
					}

					if (excludeProperties != null && System.Array.IndexOf<Talnelio.DE2.BusinessLogic.InfoItemProperty>(excludeProperties, property) != -1)
					{
						continue;
					}

					// Add Versions Count and Deployed columns if needed
					Talnelio.DE2.BusinessLogic.InfoStore infoStore = _manager.InfoStore;

					// Example: with only Name present, colIndex 1 adds #Versions, and the next
					// call at index 2 adds the deployed column, so the first property lands at 3.
					// With no columns yet, the first property becomes column 0, and the next
					// iteration adds the fixed columns.
					colIndex = AddVersionsCountColumn(infoStore, colIndex);

					colIndex = AddDeployedColumn(infoStore, colIndex);

					// Checked after the fixed columns, so even a hidden or null property can
					// trigger them.
					if (!CanAddColumn(property))
					{
						continue;
					}

					// Maybe we already have a column by the same name
					columnIndex = GetMatchingColumnIndex(property, columnToProperty);
					if (columnIndex == -1)
					{
						// Name gets 120 pixels and every other column 80; a new column is appended
						// at colIndex, which advances only when a column is created.
						int width = property.Name == Talnelio.DE2.BusinessLogic.InfoItemProperty.NamePropertyName ? 120 : 80;
						this.Columns.Add(property.DisplayName, width, GetColumnTextAlign(property));
						_columnToSortOrder.Add(this.Columns[colIndex], SortOrder.Ascending);
						columnIndex = colIndex++;
					}

					// A matched column cannot already be claimed in this merge because
					// GetMatchingColumnIndex skips claimed columns, so Add does not meet a
					// duplicate key.
					columnToProperty.Add(this.Columns[columnIndex], property);
					_propertyToColumnIndex.Add(property, columnIndex);
					_columnToInfoItemProperties.AddValue(columnIndex, property);
				}
			}
			catch
			{
				System.Threading.Thread.Sleep(200); // the item refreshing by other thread, dont bother to refresh.
				// Rolls back the columns and mappings, untracks the set, and then merges it again
				// from the start.
				this.RemoveAddedColumns(propertySet, colIndexBeforeMergingPropertySets);
				_propertySets.Remove(propertySet);
				this.AddPropertySet(propertySet, excludeProperties);
			}
		}

		/// <summary>
		/// Undoes a partial merge: trims trailing columns to the saved count, then drops every
		/// mapping that belongs to the given set.
		/// </summary>
		private void RemoveAddedColumns(Talnelio.DE2.BusinessLogic.InfoItemPropertySet propertySet, int colIndexBeforeMergingPropertySets)
		{
			// remove the added column, and the placeholders (maybe there are be some).
			while (this.Columns.Count > colIndexBeforeMergingPropertySets)
			{
				this.Columns.RemoveAt(this.Columns.Count - 1);
				// After RemoveAt, Count equals the index of the column that was just removed.
				_columnToInfoItemProperties.RemoveKey(this.Columns.Count);
			}

			// Keys are copied because removing from a Dictionary while enumerating it throws.
			List<Talnelio.DE2.BusinessLogic.InfoItemProperty> keys = new List<Talnelio.DE2.BusinessLogic.InfoItemProperty>(_propertyToColumnIndex.Keys);
			foreach (Talnelio.DE2.BusinessLogic.InfoItemProperty infoItemProperty in keys)
			{
				if (infoItemProperty.InfoItemPropertySet == propertySet)
				{
					_propertyToColumnIndex.Remove(infoItemProperty);
				}
			}

			foreach (KeyValuePair<int, System.Collections.Generic.IList<Talnelio.DE2.BusinessLogic.InfoItemProperty>> pair in _columnToInfoItemProperties)
			{
				// The list is copied before entries are removed from it.
				keys = new List<Talnelio.DE2.BusinessLogic.InfoItemProperty>(pair.Value);
				foreach (Talnelio.DE2.BusinessLogic.InfoItemProperty infoItemProperty in keys)
				{
					if (infoItemProperty.InfoItemPropertySet == propertySet)
					{
						pair.Value.Remove(infoItemProperty);
					}
				}

				// A column that has no properties left loses its key entirely.
				if (pair.Value.Count == 0)
				{
					_columnToInfoItemProperties.RemoveKey(pair.Key);
				}
			}
		}

		private static HorizontalAlignment GetColumnTextAlign(Talnelio.DE2.BusinessLogic.InfoItemProperty property)
		{
			// Only int, long and double are right-aligned; other numeric types such as decimal
			// stay left-aligned.
			if (property.SystemType == typeof(int) ||
				property.SystemType == typeof(long) ||
				property.SystemType == typeof(double))
			{
				return HorizontalAlignment.Right;
			}

			return HorizontalAlignment.Left;
		}

		/// <summary>
		/// Returns the first column whose header equals the property's DisplayName, ignoring case,
		/// and which this merge has not claimed yet, or -1. Example: a second set's Title property
		/// reuses an existing Title column 3.
		/// </summary>
		private int GetMatchingColumnIndex(Talnelio.DE2.BusinessLogic.InfoItemProperty property, IDictionary<ColumnHeader, Talnelio.DE2.BusinessLogic.InfoItemProperty> columnToProperty)
		{
			int columnIndex = -1;
			foreach (ColumnHeader col in this.Columns)
			{
				if (System.String.Compare(col.Text, property.DisplayName, true) == 0 &&
					!columnToProperty.ContainsKey(col))
				{
					// Don't match first column unless then name coincide
					if (col.Index != 0 ||
						(property.Name == Talnelio.DE2.BusinessLogic.InfoItemProperty.NamePropertyName))
					{
						columnIndex = col.Index;
						break;
					}
				}
			}

			return columnIndex;
		}

		private int AddDeployedColumn(Talnelio.DE2.BusinessLogic.InfoStore infoStore, int colIndex)
		{
			// Header reads "Deployed To" for a Source store and "Deployed From" for a Target
			// store.
			if (colIndex == DeployInfoColumnIndex &&
				!(infoStore is Talnelio.DE2.BusinessLogic.PropertiesInfoStore) &&
				(infoStore.Location == Talnelio.DE2.BusinessLogic.InfoStoreLocation.Source ||
				 infoStore.Location == Talnelio.DE2.BusinessLogic.InfoStoreLocation.Target))
			{
				this.Columns.Add(
					"Deployed " + (infoStore.Location == Talnelio.DE2.BusinessLogic.InfoStoreLocation.Source ? "To" : "From"),
					90,
					HorizontalAlignment.Left);
				_columnToSortOrder.Add(this.Columns[colIndex], SortOrder.Ascending);
				colIndex++;
			}
			return colIndex;
		}

		private int AddVersionsCountColumn(Talnelio.DE2.BusinessLogic.InfoStore infoStore, int colIndex)
		{
			// Subclasses can suppress this column through ShowNumOfVersions.
			if (colIndex == NumOfVersionsColumnIndex &&
				ShowNumOfVersions &&
				!(infoStore is Talnelio.DE2.BusinessLogic.PropertiesInfoStore) &&
				(infoStore.Location == Talnelio.DE2.BusinessLogic.InfoStoreLocation.Source ||
				infoStore.Location == Talnelio.DE2.BusinessLogic.InfoStoreLocation.Target)
				)
			{
				this.Columns.Add("#Versions", 90, HorizontalAlignment.Right);
				_columnToSortOrder.Add(this.Columns[colIndex], SortOrder.Ascending);
				colIndex++;
			}
			return colIndex;
		}

		/// <summary>
		/// Overridable filter; the base rejects null and hidden properties.
		/// </summary>
		protected virtual bool CanAddColumn(Talnelio.DE2.BusinessLogic.InfoItemProperty property)
		{
			if (property != null && 
				!property.IsHidden)
			{
				return true;
			}

			return false;
		}

		protected virtual bool ShowNumOfVersions
		{
			get 
			{
				return true;
			}
		}

		#region Sorting Methods

		/// <summary>
		/// Example: the first click on column 3 sorts Ascending, a second click Descending, a third
		/// Ascending again, and a click on column 4 restarts at Ascending.
		/// </summary>
		protected void OnColumnClick(object sender, ColumnClickEventArgs e)
		{
			try
			{
				SortOrder sortOrder;
				ListViewItemComparer comparer = this.ListViewItemSorter as ListViewItemComparer;

				// Determine new sort order
				if (comparer == null)
				{
					sortOrder = SortOrder.Ascending;
				}
				else
				{
					if (_lastOrderedColumn != e.Column)  // clicked on a different column than last time
					{
						sortOrder = SortOrder.Ascending;
					}
					else
					{
						// Nextr time we sort in the opposite direction
						sortOrder = comparer.SortOrder;

						if (sortOrder == SortOrder.Ascending)
						{
							sortOrder = SortOrder.Descending;
						}
						else
						{
							sortOrder = SortOrder.Ascending;
						}
					}
				}

				// A new comparer is built on every click and reads the current row and column
				// maps.
				ListViewItemComparer newComparer = new ListViewItemComparer(e.Column, _listItemToItem, _columnToInfoItemProperties);
				newComparer.SortOrder = sortOrder;

				this.ListViewItemSorter = newComparer;
				_lastOrderedColumn = e.Column;
				this.RefreshItems();
			}
			catch (System.Exception ex)
			{
				// Sorting failures are logged with the column index and not rethrown.
				Log.WriteLine(LogLevel.Errors, this, "Failed sorting ListView based on column {0}", e.Column, ex);
			}
		}

		#endregion
		
		public System.Windows.Forms.ListViewItem GetInfoItemGridItem(Talnelio.DE2.BusinessLogic.InfoItem item)
		{
			System.Windows.Forms.ListViewItem listViewItem;
			// A null item throws from TryGetValue; an unmapped item returns null.
			if (_itemToListItem.TryGetValue(item, out listViewItem))
			{
				return listViewItem;
			}

			return null;
		}

        public Talnelio.DE2.BusinessLogic.InfoItem GetItemByListViewItem(System.Windows.Forms.ListViewItem lvi)
        {
            // Same contract as GetInfoItemGridItem, but from a row to its InfoItem.
            if (_listItemToItem.TryGetValue(lvi, out var itm))
            {
                return itm;
            }
            return null;
        }


		/// <summary>
		/// Does nothing here; OnColumnClick calls it after installing a new comparer.
		/// </summary>
		public virtual void RefreshItems()
		{}

		/// <summary>
		/// Matches the two-argument AddPropertySet overload so Invoke can marshal that call.
		/// </summary>
		protected delegate void AddPropertySetDelegate(Talnelio.DE2.BusinessLogic.InfoItemPropertySet propertySet, Talnelio.DE2.BusinessLogic.InfoItemProperty[] excludeProperties);

	}
}

using System.Windows.Forms;
using System.Collections;

namespace Talnelio.Common.Windows
{
    /// <summary>Allow live filtering of a list view as the user is filling out a filter text box</summary>
    public class ListViewFilter : ListObjectFilter
    {
        /// <summary>Pass through constructor to base class</summary>
        public ListViewFilter(TextBox textBoxFilter, ListView listView)
            : base(textBoxFilter, listView)
        {
        }

        /// <summary> Gets space for the filtered object to restore the sort order to after filtering </summary>
        protected override SortOrder ListObjectSorting
        {
            get
            {
                return ((ListView)_listObject).Sorting;
            }
            set
            {
                ((ListView)_listObject).Sorting = value;
            }
        }

        /// <summary>Returns the list view items collection as a collection of objects.</summary>
        protected override ICollection ListObjectItems
        {
            get { return ((ListView)_listObject).Items; }
        }

        /// <summary> Return text representation of list items</summary>
        protected override string GetListItemValue(object item)
        {
            // Items in a list view are assumed to be ListViewItem; any other type throws an
            // invalid cast here.
            return ((ListViewItem)item).Text;
        }

        #region filtering

        /// <summary> Sets the filtered items in the list view</summary>
        protected override void ListObjectAddItems(ArrayList items)
        {
            // Prepare update 
            new SetFilteredItemsTask((ListView)_listObject, items, null)
                .SetItemsOnObjectHandle();
        }

        #endregion filtering

        #region setting the filterd items on the object

        /// <summary> Task to set the items on a list view handle</summary>
        private class SetFilteredItemsTask
        {
            /// <summary> List of items being filtered</summary>
            private readonly ArrayList _allItems;

            /// <summary> Items that are to be filtered out if any</summary>
            private readonly ArrayList _filteredItems;

            /// <summary> List view being set</summary>
            private readonly ListView _lvObject;

            /// <summary> Constructor</summary>
            public SetFilteredItemsTask(ListView lvObject, ArrayList allItems, ArrayList filteredItems)
            {
                _allItems = allItems;
                _lvObject = lvObject;
                _filteredItems = filteredItems;
            }

            /// <summary> Set the filtered items list on the proper object handle</summary>
            public void SetItemsOnObjectHandle()
            {
                // must execute on UI thread
                if (_lvObject.InvokeRequired)
                {
                    _lvObject.BeginInvoke(new MethodInvoker(SetItemsOnObjectHandle));
                    return;
                }

                _lvObject.BeginUpdate();

                // lets not have sort ruining out work
                SortOrder originalSort = _lvObject.Sorting;
                // Sorting is turned off while items are removed so the control does not resort its
                // collection during removal.
                _lvObject.Sorting = SortOrder.None; // Don't sort items to be added - it gets false in list
                if (_filteredItems == null)
                {
                    _lvObject.Items.Clear();
                }
                else
                {
                    for (int i = 0; i < _filteredItems.Count; i++)
                    {
                        _lvObject.Items.Remove(_filteredItems[i] as ListViewItem);
                    }
                }
                // The original order setting is put back before adding, so a sorted list view will
                // re-sort the added items; the base class sets it to None at construction, which
                // keeps the merged order.
                _lvObject.Sorting = originalSort;

                // The cast to ListViewItem array fails if any supplied item is of another type.
                _lvObject.Items.AddRange((ListViewItem[])_allItems.ToArray(typeof(ListViewItem)));
                _lvObject.EndUpdate();
            }
        }

        #endregion setting the filtered items on the object
    }
}

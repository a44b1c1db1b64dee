using System;
using System.Collections;
using System.Windows.Forms;

namespace Talnelio.Common.Windows
{
    /// <summary>Allow live filtering of a combo box as the user is filling out a filter text box</summary>
    public class ComboBoxFilter : ListObjectFilter
    {
        /// <summary>Pass through constructor to base class</summary>
        public ComboBoxFilter(TextBox textBoxFilter, ComboBox comboBox)
            : base(textBoxFilter, comboBox)
        {
        }

        /// <summary> Gets space for the filtered object to restore the sort order to after filtering </summary>
        protected override SortOrder ListObjectSorting
        {
            // A combo box only knows sorted or unsorted, so Descending maps to unsorted on set and
            // can never be read back.
            get { return ((ComboBox)_listObject).Sorted ? SortOrder.Ascending : SortOrder.None; }
            set { if (value == SortOrder.Ascending) ((ComboBox)_listObject).Sorted = true; else ((ComboBox)_listObject).Sorted = false; }
        }

        /// <summary>Returns the combo box items collection as a collection of objects.</summary>
        protected override ICollection ListObjectItems
        {
            get { return ((ComboBox)_listObject).Items; }
        }

        #region filtering

        /// <summary> Sets the filtered items in the combo boxes</summary>
        protected override void ListObjectAddItems(ArrayList items)
        {
            // Prepare update
            new SetItemsTask((ComboBox)_listObject, items, null)
                .SetItemsOnObjectHandle();
        }

        #endregion filtering

        #region setting the filterd items on the object

        /// <summary> Task to set the items on a combo box</summary>
        private class SetItemsTask
        {
            /// <summary> List of items being filtered</summary>
            private readonly ArrayList _allItems;

            /// <summary> Items that are to be filtered out if any</summary>
            private readonly ArrayList _filteredItems;

            /// <summary> Combo box to set items on</summary>
            private readonly ComboBox _cbObject;

            /// <summary> Constructor</summary>
            public SetItemsTask(ComboBox cbObject, ArrayList allItems, ArrayList filteredItems)
            {
                _allItems = allItems;
                _cbObject = cbObject;
                _filteredItems = filteredItems;
            }

            /// <summary> Set the filtered items list on the proper object handle</summary>
            public void SetItemsOnObjectHandle()
            {
                // must execute on UI thread
                if (_cbObject.InvokeRequired)
                {
                    // BeginInvoke returns at once, so the caller can finish and raise completion
                    // before the items are actually set.
                    _cbObject.BeginInvoke(
                        new MethodInvoker(SetItemsOnObjectHandle));
                    return;
                }

                // The selection is captured before the clear, which resets it, so it can be
                // restored afterwards.
                object selectedItem = _cbObject.SelectedItem; // REPORT THIS BUG TO MICROSOFT - this value resets after clear

                _cbObject.BeginUpdate();
                if (_filteredItems == null)
                {
                    _cbObject.Items.Clear();
                }
                else
                {
                    for (int i = 0; i < _filteredItems.Count; i++)
                        _cbObject.Items.Remove(_filteredItems[i]);
                }

                _cbObject.Items.AddRange(_allItems.ToArray());
                // if there was a selected item and it contains the item then restore so we don't flicker into 'Showing 10 of 10 Projects'
                if (_allItems.Contains(selectedItem))
                    _cbObject.SelectedItem = selectedItem;

                _cbObject.EndUpdate();
            }
        }

        #endregion setting the filtered items on the object
    }
}

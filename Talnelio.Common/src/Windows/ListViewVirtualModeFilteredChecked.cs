/*
 * Keeps the checkbox state of a virtual-mode, filtered list view in a dictionary keyed by each
 * row's Tag, because virtual rows are built on demand and hold no state of their own. The
 * ItemChecked handler, the space-key handler and the mouse handlers all record changes through
 * addItemToModelInternal. That method adds checked tags and removes unchecked ones, so the
 * dictionary holds only checked tags. GetListItem reads the dictionary back whenever a row is
 * built, so a row's check survives being rebuilt as long as its Tag compares equal.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Talnelio.Common.Windows
{
    public class ListViewVirtualModeFilteredChecked : ListViewVirtualModeFiltered
    {
        /// <summary>
        /// Only key presence matters: every stored value is true, and unchecking removes the key. A
        /// row with a null Tag cannot be recorded, because Dictionary rejects null keys.
        /// </summary>
        private readonly Dictionary<Object, Boolean> _oCheckedCache;

        /// <summary>
        /// Returns the dictionary's live key collection, so it reflects later check changes; its
        /// order is not defined.
        /// </summary>
        public ICollection<Object> CheckedItemsTags
        {
            get
            {
                return _oCheckedCache.Keys;
            }
        }

        public ListViewVirtualModeFilteredChecked()
        {
            _oCheckedCache = new Dictionary<Object, Boolean>();
            // Mono ticks a virtual row on a click on its box or on space and raises ItemChecked.
            ItemChecked += fillItemModel;
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x115) // WM_VSCROLL
            {
                if ((m.WParam.ToInt32() & 0xFFFF) == 8) // SB_ENDSCROLL
                {
                    // Repaints the control and its children once a scroll finishes.
                    Invalidate(true);
                }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Flips each selected row on its own. For example, a checked row A and an unchecked row B
        /// become unchecked A and checked B. The finally block restores the cursor and repaints
        /// even if a step throws.
        /// </summary>
        private void spaceSelectionHandler(Object oSender, KeyPressEventArgs oArgs)
        {
            if (CheckBoxes)
            {
                if (oArgs.KeyChar == ' ')
                {
                    var oListView = (ListView) oSender;

                    var oOldCursor = Cursor;
                    try
                    {
                        Cursor = Cursors.WaitCursor;
                        foreach (int iSelectedIndex in oListView.SelectedIndices)
                        {
                            var oItem = oListView.Items[iSelectedIndex];
                            Boolean bNewCheckedValue = !oItem.Checked;
                            oItem.Checked = bNewCheckedValue;
                            addItemToModelInternal(oItem, bNewCheckedValue);
                            
                        }
                        
                    }
                    finally
                    {
                        Cursor = oOldCursor;
                        oListView.Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// A tag in the cache gives a checked row; any other tag gives an unchecked row. Rows with
        /// a null Tag, or any row while CheckBoxes is off, are returned as the base built them.
        /// </summary>
        protected override ListViewItem GetListItem(int i)
        {
            ListViewItem oItem = base.GetListItem(i);
            if (CheckBoxes)
            {
                if (oItem != null && oItem.Tag != null)
                {
                    Boolean bIsChecked;
                    if (_oCheckedCache.TryGetValue(oItem.Tag, out bIsChecked))
                    {
                        oItem.Checked = bIsChecked;
                    }
                    else
                    {
                        oItem.Checked = false;
                    }
                }
            }
            return oItem;
        }

        /// <summary>
        /// Storing true twice only overwrites, and removing an absent tag is skipped. The call is
        /// therefore idempotent, so recording one change both here and through ItemChecked does no
        /// harm.
        /// </summary>
        private void addItemToModelInternal(ListViewItem oItem, Boolean bIsChecked)
        {
            if (bIsChecked)
            {
                _oCheckedCache[oItem.Tag] = true;
            }
            else
            {
                if (_oCheckedCache.ContainsKey(oItem.Tag))
                {
                    _oCheckedCache.Remove(oItem.Tag);
                }
            }
        }

        private void fillItemModel(Object oSender, ItemCheckedEventArgs oArgs)
        {
            addItemToModelInternal(oArgs.Item, oArgs.Item.Checked);
        }

        /// <summary>
        /// Asks for default drawing. For an unchecked item it sets Checked to true and then to
        /// false, leaving the value unchanged.
        /// </summary>
        private static void drawItemHandler(Object oSender, DrawListViewItemEventArgs oArgs)
        {
            oArgs.DrawDefault = true;
            if (!oArgs.Item.Checked)
            {
                oArgs.Item.Checked = true;
                oArgs.Item.Checked = false;
            }
        }

        /// <summary>
        /// Acts only on clicks whose X is less than 16 right of the row's left bound. The new value
        /// is the inverse of the clicked row's value. If that row is selected, every selected row
        /// gets this single value and the whole list repaints; otherwise only the clicked row
        /// changes and only its bounds repaint.
        /// </summary>
        private void checkMouseEventHandler(Object oSender, MouseEventArgs oArgs)
        {
            if (CheckBoxes)
            {
                var oListView = (ListView) oSender;
                var oItem = oListView.GetItemAt(oArgs.X, oArgs.Y);
                if (oItem != null && oArgs.X < oItem.Bounds.Left + 16)
                {
                    Boolean bNewCheckedValue = !oItem.Checked;
                    if (oItem.Selected)
                    {
                        var oOldCursor = Cursor;
                        try
                        {
                            Cursor = Cursors.WaitCursor;
                            foreach (int iSelectedIndex in oListView.SelectedIndices)
                            {
                                var oCheckedItem = oListView.Items[iSelectedIndex];
                                oCheckedItem.Checked = bNewCheckedValue;
                                addItemToModelInternal(oCheckedItem, bNewCheckedValue);
                                
                            }
                            
                        }
                        finally
                        {
                            Cursor = oOldCursor;
                        }
                        oListView.Invalidate();
                    }
                    else
                    {
                        oItem.Checked = bNewCheckedValue;
                        addItemToModelInternal(oItem, bNewCheckedValue);
                        oListView.Invalidate(oItem.Bounds);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the row's current Checked into the cache, whatever earlier handlers did, and
        /// repaints just that row.
        /// </summary>
        private void mouseUpEventHandler(Object oSender, MouseEventArgs oArgs)
        {
            if (CheckBoxes)
            {
                var oListView = (ListView)oSender;
                var oItem = oListView.GetItemAt(oArgs.X, oArgs.Y);
                if (oItem != null)
                {
                    addItemToModelInternal(oItem, oItem.Checked);
                    oListView.Invalidate(oItem.Bounds);
                }
            }
        }

        /// <summary>
        /// Header cells use the default drawing.
        /// </summary>
        private static void drawColumnHeaderHandler(Object oSender, DrawListViewColumnHeaderEventArgs oArgs)
        {
            oArgs.DrawDefault = true;
        }
    }
}

/*
 * Sorts list-view rows by the displayed text of one subitem column. Comparer.Default supplies an
 * ordinal-aware string comparison, and the SortOrder property controls direction in the same way
 * as the info-item comparer.
 */
using System.Collections;
using System.Windows.Forms;

namespace Talnelio.DE2.GUI
{
    public class MappedItemComparer : IComparer
    {
        private readonly int _col;
        private SortOrder _sortOrder = SortOrder.Ascending;

        public MappedItemComparer()
        {
            _col = -1;
        }

        public MappedItemComparer(int column)
        {
            _col = column;
        }

        public int Compare(object x, object y)
        {
            // The column index must be within the sub-item count of both rows; the parameterless
            // constructor's -1 is not a usable index.
            object x1 = ((ListViewItem)x).SubItems[_col].Text;
            object y1 = ((ListViewItem)y).SubItems[_col].Text;

            if (x1 is System.Array)
                x1 = ((System.Array)x1).GetValue(0);

            if (y1 is System.Array)
                y1 = ((System.Array)y1).GetValue(0);

            int comparison = Comparer.Default.Compare(x1, y1);
            // Ascending (1) keeps the sign, Descending negates it, and None (0) makes every pair
            // equal.
            return _sortOrder == SortOrder.Descending ? -comparison : ((int)_sortOrder * comparison);
        }

        public SortOrder SortOrder
        {
            get { return _sortOrder; }
            set { _sortOrder = value; }
        }
    }
}

using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;

namespace Talnelio.DE2.GUI
{
    /// <summary>
    /// A custom string compare object for the ListView.ListViewItemSorter type.
    /// It will sort a given column using a string sort only.
    /// </summary>
    public class TalnelioStringComparer : IComparer
    {
        /// <summary>
        /// Used only when both compared objects are arrays; the column index picks the element to
        /// compare.
        /// </summary>
        private readonly int _col;

        private SortOrder _sortOrder = SortOrder.Ascending;

        /// <summary>
        /// Must be set before Compare is called, either in the constructor or through the property;
        /// it is invoked with no arguments on each value.
        /// </summary>
        private MethodInfo _getStringMethod;

        /// <summary>
        /// Constructor Setting the sort column.
        /// </summary>
        /// <param name="column">The column to sort.</param>
        public TalnelioStringComparer(int column)
        {
            _col = column;
        }

        /// <summary>
        /// Constructor Setting the sort column.
        /// </summary>
        /// <param name="column">The column to sort.</param>
        /// <param name="getStringMethod">The method to implement Compare()</param>
        public TalnelioStringComparer(int column, MethodInfo getStringMethod)
        {
            _col = column;
            _getStringMethod = getStringMethod;
        }

        /// <summary>
        /// Gets or sets GetStringMethod.
        /// </summary>
        public MethodInfo GetStringMethod
        {
            get { return _getStringMethod; }
            set { _getStringMethod = value; }
        }

        /// <summary>
        /// Gets or sets the sorting order.
        /// </summary>
        public SortOrder SortOrder
        {
            get { return _sortOrder; }
            set { _sortOrder = value; }
        }

        #region IComparer Members

        /// <summary>
        /// Compares two objects as 2 string.
        /// </summary>
        /// <param name="x">First object to compare</param>
        /// <param name="y">Second object to compare</param>
        /// <returns></returns>
        public int Compare(object x, object y)
        {
            object xValue = x;
            object yValue = y;

            // If two arrays
            if ((x is System.Array) && (y is Array))
            {
                // Arrays are compared by the element at the sort column; any other objects are
                // compared as they are.
                xValue = ((Array)x).GetValue(_col);
                yValue = ((Array)y).GetValue(_col);
            }
            // else 2 objects

            object xString = _getStringMethod.Invoke(xValue, null);
            object yString = _getStringMethod.Invoke(yValue, null);

            int ret = System.Collections.Comparer.Default.Compare(xString, yString);
            // Descending negates the result; otherwise the result is multiplied by the enum value.
            return _sortOrder == SortOrder.Descending ? -ret : (int)_sortOrder * ret;
        }
        #endregion
    }
}

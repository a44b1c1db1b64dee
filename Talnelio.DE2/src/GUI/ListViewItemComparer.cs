/*
 * Sorts list-view rows by the info item each row maps to. Fixed rules come first: rows with a
 * mapped item come before unmapped rows, composite items come before plain ones, and broken items
 * go last. Otherwise column 2 compares deployment URLs and every other column compares a property
 * value read through the column-to-property map. Text that parses as whole numbers is compared
 * numerically. The SortOrder property sets the direction of the final comparison.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Collection;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.GUI
{
    public class ListViewItemComparer : IComparer
    {
        private readonly int _col;
        /// <summary>
        /// Maps each list row to its info item. It must be supplied through the three-argument
        /// constructor, because the parameterless one leaves it null.
        /// </summary>
        private Dictionary<ListViewItem, InfoItem> _listItemToItem;
        /// <summary>
        /// For each column index, holds the candidate properties (possibly one per property set)
        /// that the column displays.
        /// </summary>
        protected OneToListMap<int, InfoItemProperty> _columnToInfoItemProperties;
        private SortOrder _sortOrder = SortOrder.Ascending;

        public ListViewItemComparer()
        {
            _col = 0;
        }

        public ListViewItemComparer(int column, Dictionary<ListViewItem, InfoItem> listItemToItem, OneToListMap<int, InfoItemProperty> columnToInfoItemProperties)
        {
            _col = column;
            _listItemToItem = listItemToItem;
            _columnToInfoItemProperties = columnToInfoItemProperties;
        }

        /// <summary>
        /// With SortOrder.Ascending (1), an unmapped x returns 1 and sorts after a mapped y. With
        /// Descending (2), it returns 2, so the sign does not change and unmapped rows stay last.
        /// Composite items likewise stay first in either direction. The broken-item rules return a
        /// fixed 1 or -1 whatever the sort order is.
        /// </summary>
        public int Compare(object x, object y)
        {
            InfoItem itemX = null;
            InfoItem itemY = null;
            _listItemToItem.TryGetValue((ListViewItem) x, out itemX);
            _listItemToItem.TryGetValue((ListViewItem) y, out itemY);

            if (((itemX == null) && (itemY == null)))
                return (int)_sortOrder;
            if (((itemX != null) && (itemY == null)))
                return (int)_sortOrder * -1;
            if (((itemX == null) && (itemY != null)))
                return (int)_sortOrder;
            if (((itemX is CompositeInfoItem) && !(itemY is CompositeInfoItem)))
                return (int)_sortOrder * -1;
            if (((!(itemX is CompositeInfoItem) && (itemY is CompositeInfoItem))))
                return (int)_sortOrder;
            if (((itemX.IsBroken && !itemY.IsBroken)))
                return 1;
            if (((itemY.IsBroken && !itemX.IsBroken)))
                return -1;

            object valueX;
            object valueY;
            // Column 2 holds a deployment URL, not a property. The choice between source and
            // target URL is made from itemX's store alone and applied to both items.
            if (((_col == 2)))
            {
                if (itemX.InfoStore.Location == InfoStoreLocation.Target)
                {
                    valueX = this.GetDeployTargetUrl(itemX);
                    valueY = this.GetDeployTargetUrl(itemY);
                }
                else
                {
                    valueX = this.GetDeploySourceUrl(itemX);
                    valueY = this.GetDeploySourceUrl(itemY);
                }
            }
            else
            {
                valueX = this.GetPropertyValue(itemX);
                valueY = this.GetPropertyValue(itemY);

                // Values that are already integral types skip this block. Otherwise, if both
                // values' text parses as int, they are compared as numbers: "9" and "10" compare
                // as 9 < 10, where as strings "10" would come first. The empty catch leaves the
                // original values in place if ToString throws.
                try
                {
                    if (!(valueX is int) && !(valueX is long) && !(valueX is short) && !(valueX is byte) &&
                        !(valueY is int) && !(valueY is long) && !(valueY is short) && !(valueY is byte))
                    {

                        int valueXInt = 0;
                        int valueYInt = 0;

                        bool isSpecialIntX = false;
                        if (valueX != null)
                            isSpecialIntX = int.TryParse(valueX.ToString(), out valueXInt);

                        bool isSpecialIntY = false;
                        if (valueY != null)
                            isSpecialIntY = int.TryParse(valueY.ToString(), out valueYInt);

                        if (isSpecialIntX && isSpecialIntY)
                        {
                            valueX = valueXInt;
                            valueY = valueYInt;
                        }
                    }
                } catch
                {
                }
            }

            // Two missing values count as equal. Comparer.Default places a single null before any
            // non-null value.
            if (((valueX == null) && (valueY == null)))
                return 0;

            int comparison = Comparer.Default.Compare(valueX, valueY);
            // SortOrder.None is 0, so the multiplication turns every result into 0 and leaves the
            // rows unordered. Ascending keeps the comparison's sign, and Descending negates it.
            return _sortOrder == SortOrder.Descending ? -comparison : ((int)_sortOrder * comparison);
        }

        /// <summary>
        /// Picks the column's property whose set is the item's own property set. If several match,
        /// the last one wins.
        /// </summary>
        private object GetPropertyValue(InfoItem item)
        {
            object result = null;

            try
            {
                InfoItemProperty propertyForColumn = null;
                foreach (InfoItemProperty prop in _columnToInfoItemProperties.GetValuesCollection(_col))
                {
                    if (prop.InfoItemPropertySet == item.PropertySet)
                        propertyForColumn = prop;
                }

                if (propertyForColumn != null)
                {
                    // For the name column the result is the source item's type name, a tab, then
                    // the display name, so rows group by type before they order by name.
                    if (propertyForColumn.Name == InfoItemProperty.NamePropertyName)
                        result = item.SourceItem.GetType() + "\t" + item.SourceItem.DisplayName;
                    else
                        result = item.SourceItem.Properties[propertyForColumn];
                }
            }
            catch
            {
                // Any failure during lookup, such as a missing mapping or a missing source item,
                // gives a null value, which then sorts as missing.
                result = null;
            }

            // Multi-valued properties sort by their first element, and an empty array counts as a
            // missing value.
            if (result is System.Array)
            {
                if (((System.Array)result).Length > 0)
                    result = ((System.Array)result).GetValue(0);
                else
                    result = null;
            }

            return result;

        }

        private string GetDeploySourceUrl(InfoItem item)
        {
            if (item.DeploySource != null)
                return item.DeploySource.Url;
            // Items with no deploy source sort by the empty string, so they come before any URL in
            // ascending order.
            return "";
        }

        private string GetDeployTargetUrl(InfoItem item)
        {
            if (item.DeployTargets != null && item.DeployTargets.Count != 0)
                return item.DeployTargets[0].Url;
            return "";
        }

        public SortOrder SortOrder
        {
            get { return _sortOrder; }
            set { _sortOrder = value; }
        }
    }
}

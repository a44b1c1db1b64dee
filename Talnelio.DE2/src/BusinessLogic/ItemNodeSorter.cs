using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// Orders tree nodes with null nodes last, then nodes without an InfoItem tag, then broken
    /// items after working ones, then by the tag's runtime type name, and then by node text.
    /// </summary>
    public class ItemNodeSorter : IComparer<TreeNode>, IComparer
    {
        public int Compare(TreeNode nodeX, TreeNode nodeY)
        {
            if (nodeX == null && nodeY == null)
            {
                return 0;
            }

            if (nodeX == null)
            {
                return 1;
            }

            if (nodeY == null)
            {
                return -1;
            }

            // A tag of any other type counts as missing, so a node tagged with a string sorts
            // after every node tagged with an InfoItem.
            InfoItem infoX = nodeX.Tag as InfoItem;
            InfoItem infoY = nodeY.Tag as InfoItem;
            if (infoX == null && infoY == null)
            {
                return 0;
            }

            if (infoX == null)
            {
                return 1;
            }

            if (infoY == null)
            {
                return -1;
            }

            if (infoX.IsBroken != infoY.IsBroken)
            {
                if (infoX.IsBroken)
                {
                    return 1;
                }

                return -1;
            }

            Type typeX = infoX.GetType();
            Type typeY = infoY.GetType();
            if (typeX != typeY)
            {
                // Only the short type name is compared, so two types with the same Name in
                // different namespaces fall through to no tie-break here and simply compare by
                // name.
                return String.Compare(typeX.Name, typeY.Name);
            }

            return String.Compare(nodeX.Text, nodeY.Text);
        }

        public int Compare(object x, object y)
        {
            // Arguments that are not TreeNodes become null, so they sort last like null nodes.
            TreeNode nodeX = x as TreeNode;
            TreeNode nodeY = y as TreeNode;

            return Compare(nodeX, nodeY);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// A discussion board item of a MOSS (2007) list; ExistingItemID is the item's id on the target.
    /// </summary>
    public class MOSSDiscussionItem : DiscussionItem
    {
        public int ExistingItemID;

        public MOSSDiscussionItem(string name, string url, string id, SPList parent, PropertyCollection props)
            : base(name, url, id, parent, props)
        {
        }

        /// <summary>
        /// The item of the list whose ordering is this item's without the part a reply adds to its
        /// parent's; null for a root post or when the parent is not in the list.
        /// </summary>
        public MOSSDiscussionItem FindParentInList(IEnumerable<Item> items)
        {
            var ordering = Ordering ?? string.Empty;
            int childPart = OrderingBasicLength - 4;
            if (ordering.Length <= OrderingBasicLength)
                return null;
            var parentOrdering = ordering.Substring(0, ordering.Length - childPart);
            return items.OfType<MOSSDiscussionItem>().FirstOrDefault(i => i != this && i.Ordering == parentOrdering);
        }

        /// <summary>Appends a reply to this item's children and sets this item as its parent.</summary>
        public void AddChild(DiscussionItem child)
        {
            _childItems.Add(child);
            child.ParentItem = this;
        }

        /// <summary>
        /// The part a reply adds to its parent's thread index: the tail of the parent's ordering.
        /// </summary>
        public new static string GetChildAdditionToThreadIndex(Item sourceItem)
        {
            var childOrdering = "000005AA2C";
            var ordering = ((MOSSDiscussionItem)sourceItem).Ordering ?? string.Empty;
            if (ordering.Length > (OrderingBasicLength - 4))
                childOrdering = ordering.Substring(ordering.Length - (OrderingBasicLength - 4));
            return childOrdering;
        }
    }
}

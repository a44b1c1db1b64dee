using System;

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

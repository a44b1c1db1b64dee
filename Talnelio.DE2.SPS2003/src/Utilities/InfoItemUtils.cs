namespace Talnelio.DE2.SPS2003.Utilities {
    using Talnelio.DE2.BusinessLogic;

    public static class InfoItemUtils {

        /// <summary>
        /// Gets the item from the root view to this item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static InfoItem GetItemRootList(InfoItem item) {
            // Walks up parents until a document library or base list is found; an item with no
            // such ancestor ends in a null reference on a null parent.
            if (item.Parent is SPS2003DocumentLibrary || item.Parent is SPS2003BaseList) {
                return item.Parent;
            }else {
                return GetItemRootList(item.Parent);
            }
        }
    }
}

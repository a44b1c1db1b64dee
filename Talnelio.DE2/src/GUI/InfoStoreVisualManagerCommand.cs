/*
 * Base for visual-manager commands that act on a whole collection of info items. The base class
 * receives only the first item, or null for a null or empty collection. The full collection is
 * kept here and exposed under two property names.
 */
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.GUI
{
    public abstract class InfoStoreVisualManagerCommand : InfoStoreVisualManagerCommandBase
    {
        private InfoItemCollection _infoItems;

        protected InfoStoreVisualManagerCommand()
        {
        }

        /// <summary>
        /// The conditional guards the indexer: a null or empty collection passes null as the active
        /// item instead of reading element 0.
        /// </summary>
        protected InfoStoreVisualManagerCommand(InfoStoreVisualManager manager, InfoItemCollection infoItems)
            : base(manager, (infoItems == null || infoItems.Count == 0) ? null : infoItems[0])
        {
            _manager = manager;
            _infoItems = infoItems;
        }
        public InfoItemCollection InfoItems
        {
            get { return _infoItems; }
        }

        /// <summary>
        /// Returns the same collection as InfoItems; there is no separate selection state.
        /// </summary>
        public InfoItemCollection SelectedItems
        {
            get { return _infoItems; }
        }
    }
}

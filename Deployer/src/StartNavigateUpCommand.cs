/*
 * Moves the selection in a store's visual manager one level up from the first selected item.
 * Composite items go to their parent and other items to their grandparent. The command is disabled
 * while the item's store or project is not ready, or when that ancestor is missing.
 */
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2
{
    public class StartNavigateUpCommand : InfoStoreVisualManagerCommandBase
    {
        public StartNavigateUpCommand()
        {
        }

        public StartNavigateUpCommand( InfoStoreVisualManager manager, InfoItem infoItem )
            : base( manager, infoItem )
        {
        }

        public override string Description
        {
            get { return "Up"; }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                {
                    return false;
                }

                if (_infoItem == null || FirstItem.Parent == null)
                {
                    return false;
                }

                InfoItem item = FirstItem;
                // An item with no store skips both readiness checks instead of being disabled.
                if (item.InfoStore != null && !item.InfoStore.IsReady)
                {
                    return false;
                }

                if (item.InfoStore != null && item.InfoStore.InfoProject != null && !item.InfoStore.InfoProject.IsReady)
                {
                    return false;
                }

                // Composite items need only the parent checked above. A non-composite item whose
                // parent has no parent is disabled.
                if (item is CompositeInfoItem)
                {
                    return true;
                }
                return item.Parent.Parent != null;
            }
        }

        /// <summary>
        /// Any selection size is accepted; both enablement and execution use only FirstItem.
        /// </summary>
        protected override bool CommandSupportsExecutionForTheNumberOfItemsSelected()
        {
            return true;
        }

        protected override bool ConcreteExecute()
        {
            if (FirstItem is CompositeInfoItem)
            {
                _manager.SelectInfoItem(FirstItem.Parent);
            }
            else
            {
                // For non-composite items the immediate parent is skipped, matching the
                // grandparent rule in enablement.
                _manager.SelectInfoItem(FirstItem.Parent.Parent);
            }
            return true;
        }
    }
}

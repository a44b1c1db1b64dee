/*
 * A no-op command whose enabled state comes from the base class. It supplies its own
 * selection-count rule: exactly one selected list item, or a selected tree item when there is no
 * list selection. Executing it does nothing and returns false, and its description is empty.
 */
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.GUI
{
    /// <summary>
    /// available when exactly one item is selected
    /// </summary>
    public class StartAlwaysAvailableIfOneItemSelectedDummyCommand : InfoStoreVisualManagerCommandBase
    {
        public StartAlwaysAvailableIfOneItemSelectedDummyCommand()
        {
        }

        public StartAlwaysAvailableIfOneItemSelectedDummyCommand(InfoStoreVisualManager manager, InfoItem activeItem) : base(manager, activeItem)
        {
        }

        protected override bool ConcreteEnabled
        {
            get { return base.ConcreteEnabled; }
        }

        public override string Description
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// A non-null list selection decides the result alone, so a selected tree item is
        /// considered only when SelectedItems is null. For example, an empty list selection returns
        /// false even if a tree item is selected.
        /// </summary>
        protected override bool CommandSupportsExecutionForTheNumberOfItemsSelected()
        {
            if (_manager == null)
                return false;

            if (_manager.SelectedItems != null)
                return (_manager.SelectedItems.Count == 1);

            if (_manager.SelectedTreeItem != null)
                return true;

            return false;
        }

        protected override bool ConcreteExecute()
        {
            return false;
        }
    }
}

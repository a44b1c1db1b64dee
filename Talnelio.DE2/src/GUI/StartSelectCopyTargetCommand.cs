/*
 * A command that copies the selected items into target locations the user picks.
 */
using System.Windows.Forms;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.GUI
{
    /// <summary>
    /// lets the user select the target locations <br />
    /// and executes InfoStore.ConcreteCopyItemsToTarget <br />
    /// copies the selected items into the InfoStore of each selected target location
    /// </summary>
    public class StartSelectCopyTargetCommand : InfoStoreVisualManagerCommand
    {
        public StartSelectCopyTargetCommand()
        {
        }

        public StartSelectCopyTargetCommand(InfoStoreVisualManager manager, InfoItemCollection activeItem) : base(manager, activeItem)
        {
        }

        /// <summary>
        /// Places no limit on the number of selected items.
        /// </summary>
        protected override bool CommandSupportsExecutionForTheNumberOfItemsSelected()
        {
            return true;
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                    return false;

                if (InfoItems == null || InfoItems.Count == 0)
                    return false;

                // Both stores must exist and must not be loading or reading, so copying never
                // starts while either side is still being populated.
                InfoStore sourceInfoStore = _manager.GetSourceInfoStore();
                if (sourceInfoStore == null || sourceInfoStore.IsLoading || sourceInfoStore.IsReading)
                    return false;

                // The store-level rule decides whether this particular set of items can be copied.
                if (!InfoStore.CanCopyItems(InfoItems))
                    return false;

                InfoStore targetInfoStore = _manager.GetTargetInfoStore();
                // A target store with no roots offers nowhere to copy to.
                if (targetInfoStore == null || targetInfoStore.Roots.Count == 0 
                    || targetInfoStore.IsLoading || targetInfoStore.IsReading)
                    return false;

                // Only the first item's type is checked. A property set is never copied, and a
                // single property is copied only when the project's target store has the metadata
                // editor enabled.
                if (InfoItems[0] is PropertySetItem)
                    return false;

                if (InfoItems[0] is PropertyItem)
                {
                    if (targetInfoStore.InfoProject == null || targetInfoStore.InfoProject.GetTargetInfoStore() == null ||
                        !targetInfoStore.InfoProject.GetTargetInfoStore().EnableMetaDataEditor)
                        return false;
                }

                return true;
            }
        }

        public override string Description
        {
            get { return "Deploy To..."; }
        }

        protected override bool ConcreteExecute()
        {
            // The user picks targets for a copy action. A null result means no choice was made,
            // and the command reports false.
            InfoItemCollection targetInfoItems = _manager.VisualContainer.ShowDeploymentTarget(InfoItems, ActionType.Copy);
            if (targetInfoItems == null)
                return false;

            // Each chosen target item's own store performs the copy, so one execution can write
            // into several stores.
            foreach (InfoItem targetInfoItem in targetInfoItems)
            {
                targetInfoItem.InfoStore.ConcreteCopyItemsToTarget(InfoItems, targetInfoItem);
            }
            return true;
        }
    }
}

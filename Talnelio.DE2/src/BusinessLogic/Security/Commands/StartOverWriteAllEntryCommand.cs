/*
 * Copies the security of the selected items to targets the user picks, using the
 * overwrite-all-entry security mode. ConcreteEnabled allows this only when both the source and
 * target stores exist and are idle. ConcreteExecute sets the shared migration options, asks for
 * deployment targets, and passes the whole selection to each target's store.
 */
using Talnelio.Common;
using Talnelio.Common.License;
using Talnelio.Common.Security;
using Talnelio.DE2.GUI;
using Talnelio.DE2.BusinessLogic.MessageBoxes;
namespace Talnelio.DE2.BusinessLogic.Security.Commands
{
    public class StartOverWriteAllEntryCommand : InfoStoreVisualManagerCommandBase
    {
        private ItemPermissionReport _report;
        private readonly InfoStore _sourceInfoStore;
        private readonly InfoStoreSecurity _sourceSecurity;

        public StartOverWriteAllEntryCommand() { }

        public StartOverWriteAllEntryCommand(InfoStoreVisualManager manager, InfoItem activeItem)
            : base(manager, activeItem)
        {
        }

        public override string Description
        {
            get
            {
                return "Overwrite All";
            }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                // Each check below disables the command. They cover the base rules, a missing
                // active item, a source or target store that is absent or still loading or
                // reading, and a target store with no roots.
                if (!base.ConcreteEnabled)
                    return false;
                if (_infoItem == null)
                    return false;
                InfoStore source = _manager.GetSourceInfoStore();
                if (source == null || source.IsLoading || source.IsReading)
                {
                    return false;
                }
                InfoStore target = _manager.GetTargetInfoStore();
                if (target == null || target.Roots.Count == 0 || target.IsLoading || target.IsReading)
                    return false;
                // Property sets are never offered. A single property is offered only when the
                // target project's own target store has the metadata editor enabled.
                if (_infoItem is PropertySetItem)
                    return false;
                if (_infoItem is PropertyItem)
                {
                    if (target.InfoProject == null || target.InfoProject.GetTargetInfoStore() == null || !target.InfoProject.GetTargetInfoStore().EnableMetaDataEditor)
                        return false;
                }
                return true;
            }
        }



        protected override bool CommandSupportsExecutionForTheNumberOfItemsSelected()
        {
            return true;
        }

        protected override bool ConcreteExecute()
        {
            // Both options are set before the target dialog and the copy calls, so they are
            // already in place when those run.
            Options.OptionHandleSecurity = Talnelio.Common.HandleSecurity.OverWriteAllEntry;
            Options.IsSecurityOnlyMigration = true;
            InfoItemCollection target = _manager.VisualContainer.ShowDeploymentTarget(_manager.SelectedItems,
                                                                                   ActionType.Copy);
            // A null result means no target was chosen, so nothing is copied and the command
            // reports failure.
            if (target == null)
                return false;
            // Each chosen target receives every selected item through its own store, so two
            // targets mean two copy calls.
            foreach (InfoItem current in target)
            {
                current.InfoStore.ConcreteCopyItemsToTarget(_manager.SelectedItems, current);
            }
            return true;
        }
    }

}

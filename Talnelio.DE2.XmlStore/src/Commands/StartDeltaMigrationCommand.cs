/*
 * Runs a delta deployment of an XML root folder as a chain of commands linked by events. Execution
 * starts an automatic export and load that uses the delta schedule specification. When the load
 * finishes, the project is saved. When the save finishes, the delta options are swapped in and a
 * deploy-and-commit command is queued. Before the swap, each current option is copied to its Temp
 * counterpart so GetDefaultOptions can restore it. Each handler detaches itself before it
 * continues, and the shared Options and Utils.AutoCommit values carry the delta state across the
 * steps.
 */
using System;
using System.Linq;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;


namespace Talnelio.DE2.XmlStore.Commands
{
    public class StartDeltaMigrationCommand : InfoStoreVisualManagerCommandBase
    {
        /// <summary>
        /// Held so OnLoadExecuted can detach from the same instance that raised the event.
        /// </summary>
        private StartAutoExportLoadCommand _exportLoadCmd;
        /// <summary>
        /// Passed to Utils.AutoCommit only after the save, where it decides whether OnItemSupplied
        /// restores the saved options.
        /// </summary>
        private bool _autoCommit;

        /// <summary>
        /// A call with only two arguments binds here rather than to the overload with the optional
        /// parameter, so autoCommit is false either way.
        /// </summary>
        public StartDeltaMigrationCommand(InfoStoreVisualManager manager, InfoItem activeItem)
            : base(manager, activeItem)
        {
            _autoCommit = false;
        }

        public StartDeltaMigrationCommand(InfoStoreVisualManager manager, InfoItem activeItem,bool autoCommit=false)
            : base(manager, activeItem)
        {
            _autoCommit = autoCommit;
        }

        /// <summary>
        /// Enabled only for an XmlRootFolder with no deployed descendants, in a ready store whose
        /// first item is a composite that is not broken; the type test runs before the cast on the
        /// root.
        /// </summary>
        protected override bool ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled) return false;

                if (_infoItem == null)
                    return false;

                if (!(_infoItem is XmlRootFolder))
                    return false;

                if (((XmlRootFolder)_infoItem).NumDeployedDescendants > 0)
                    return false;

                return InfoStore.IsReady &&
                    FirstItem is CompositeInfoItem &&
                    !FirstItem.IsBroken;
            }
        }

        public override string Description
        {
            get { return "Delta Deployment " + InfoStore.Title; }
        }

        protected override bool ConcreteExecute()
        {
            // The delta schedule specification path becomes the export specification of the plan.
            _exportLoadCmd = new StartAutoExportLoadCommand(_manager, _infoItem, new MigrationPlan { ExportSpecification = Talnelio.Common.Options.SpecificationFilePathForDeltaSchedule });
            _exportLoadCmd.LoadExecuted += OnLoadExecuted;
            _exportLoadCmd.Execute();

            // The remaining steps run later from the event handlers, not within this call.
            return false;
        }

        private void OnLoadExecuted(object sender, CommandExecutedEventArgs e)
        {
            // Detached first so a later load on the same command does not start another save.
            _exportLoadCmd.LoadExecuted -= OnLoadExecuted;

            SaveProject();
        }

        private void SaveProject()
        {
            var c = new SaveProjectCommand(InfoStore.InfoProject);
            c.Executed += OnSaveExecuted;
            // When the save command is not enabled, Executed never fires here and the chain stops
            // before any option changes.
            if (c.Enabled)
                c.ExecuteAsync();
        }

        private void OnSaveExecuted(object sender, CommandExecutedEventArgs e)
        {
            // These are set before the check below, so they change even when nothing is queued.
            Options.OptionDeployAsDeltaMigration = true;
            Utils.AutoCommit = _autoCommit;
            e.Command.Executed -= OnSaveExecuted;
            // Deployment is queued only when the first root has at least one non-composite
            // descendant.
            if ((InfoStore.FirstRoot as CompositeInfoItem).AllNonCompositeDescendants.Count()>0)
            {
                // Swapped in before the command is queued so the deployment sees the delta values.
                SetDeployDeltaOptionAsMainOptions();
                AutoDeployCommitItemSupplyCommand c = new AutoDeployCommitItemSupplyCommand(_manager, (InfoStore.FirstRoot as CompositeInfoItem).Children);
                c.Executed += OnItemSupplied;
                // Queued rather than run directly; OnItemSupplied fires when the queued command
                // executes.
                AutoMigration.AddDeployCommitCommandQueue(c);
            }
        }
        private void OnItemSupplied(object sender, CommandExecutedEventArgs e)
        {
            e.Command.Executed -= OnItemSupplied;
            // With AutoCommit off, the delta values and the delta flag stay in force after this
            // run.
            if (Utils.AutoCommit)
            {
                Utils.AutoCommit = false;
                Options.OptionDeployAsDeltaMigration = false;
                GetDefaultOptions();
            }

        }
        /// <summary>
        /// Saves each current option into its Temp copy, then loads the Delta value.
        /// OptionDeployUseExistingContainers is saved here but gets no Delta value, so it keeps its
        /// current setting during the run.
        /// </summary>
        private void SetDeployDeltaOptionAsMainOptions()
        {
            // Every Temp copy is written before any Delta value is loaded, since the second block
            // overwrites the originals.
            Options.OptionDeployVersionsTemp = Options.OptionDeployVersions;
            Options.OptionDeployApprovedVersionsOnlyTemp = Options.OptionDeployApprovedVersionsOnly;
            Options.OptionDeployMinorAsMajorVersionsTemp = Options.OptionDeployMinorAsMajorVersions;
            Options.OptionDeployVersionModifiedDateTime1Temp = Options.OptionDeployVersionModifiedDateTime1;
            Options.OptionDeployVersionModifiedDateTime2Temp = Options.OptionDeployVersionModifiedDateTime2;
            Options.OptionDeployNumMajorAndMinorVersionsTemp = Options.OptionDeployNumMajorAndMinorVersions;
            Options.OptionDeployNumVersionsTemp = Options.OptionDeployNumVersions;
            Options.OptionDeployVersionModifiedConditionTemp = Options.OptionDeployVersionModifiedCondition;
            Options.OptionDeploySecurityTemp = Options.OptionDeploySecurity;
            Options.OptionHandleExistingItemTemp = Options.OptionHandleExistingItem;
            Options.OptionHandleSecurityTemp = Options.OptionHandleSecurity;
            Options.OptionIncrementalSkipNewItemsTemp = Options.OptionIncrementalSkipNewItems;
            Options.OptionIncrementalSkipSecurityForExistingItemsTemp = Options.OptionIncrementalSkipSecurityForExistingItems;
            Options.OptionDeployUseExistingContainersTemp = Options.OptionDeployUseExistingContainers;




            Options.OptionDeployVersions = Options.OptionDeployVersionsDelta;
            Options.OptionDeployApprovedVersionsOnly = Options.OptionDeployApprovedVersionsOnlyDelta;
            Options.OptionDeployMinorAsMajorVersions = Options.OptionDeployMinorAsMajorVersionsDelta;
            Options.OptionDeployVersionModifiedDateTime1 = Options.OptionDeployVersionModifiedDateTime1Delta;
            Options.OptionDeployVersionModifiedDateTime2 = Options.OptionDeployVersionModifiedDateTime2Delta;
            Options.OptionDeployNumMajorAndMinorVersions = Options.OptionDeployNumMajorAndMinorVersionsDelta;
            Options.OptionDeployNumVersions = Options.OptionDeployNumVersionsDelta;
            Options.OptionDeployVersionModifiedCondition = Options.OptionDeployVersionModifiedConditionDelta;
            Options.OptionDeploySecurity = Options.OptionDeploySecurityDelta;
            Options.OptionHandleExistingItem = Options.OptionHandleExistingItemDelta;
            Options.OptionHandleSecurity = Options.OptionHandleSecurityDelta;
            Options.OptionIncrementalSkipNewItems = Options.OptionIncrementalSkipNewItemsDelta;
            Options.OptionIncrementalSkipSecurityForExistingItems = Options.OptionIncrementalSkipSecurityForExistingItemsDelta;
           

        }
        /// <summary>
        /// Copies every Temp value back, including OptionDeployUseExistingContainers; it must run
        /// after SetDeployDeltaOptionAsMainOptions has filled the Temp copies, or it restores
        /// whatever they held before.
        /// </summary>
        private void GetDefaultOptions()
        {
            Options.OptionDeployVersions = Options.OptionDeployVersionsTemp;
            Options.OptionDeployApprovedVersionsOnly = Options.OptionDeployApprovedVersionsOnlyTemp;
            Options.OptionDeployMinorAsMajorVersions = Options.OptionDeployMinorAsMajorVersionsTemp;
            Options.OptionDeployVersionModifiedDateTime1 = Options.OptionDeployVersionModifiedDateTime1Temp;
            Options.OptionDeployVersionModifiedDateTime2 = Options.OptionDeployVersionModifiedDateTime2Temp;
            Options.OptionDeployNumMajorAndMinorVersions = Options.OptionDeployNumMajorAndMinorVersionsTemp;
            Options.OptionDeployNumVersions = Options.OptionDeployNumVersionsTemp;
            Options.OptionDeployVersionModifiedCondition = Options.OptionDeployVersionModifiedConditionTemp;
            Options.OptionDeploySecurity = Options.OptionDeploySecurityTemp;
            Options.OptionHandleExistingItem = Options.OptionHandleExistingItemTemp;
            Options.OptionHandleSecurity = Options.OptionHandleSecurityTemp;
            Options.OptionIncrementalSkipNewItems = Options.OptionIncrementalSkipNewItemsTemp;
            Options.OptionDeployUseExistingContainers = Options.OptionDeployUseExistingContainersTemp;
            Options.OptionIncrementalSkipSecurityForExistingItems = Options.OptionIncrementalSkipSecurityForExistingItemsTemp;
        }
    }
}

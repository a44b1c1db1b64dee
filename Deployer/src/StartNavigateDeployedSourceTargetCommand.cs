/*
 * Selects, in the main form, the deploy counterpart of the first selected item: its deploy source
 * if it has one, otherwise its first deploy target. The command is enabled only when the base
 * allows it, an item is set and at least one counterpart exists.
 */
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2
{
    public class StartNavigateDeployedSourceTargetCommand : InfoStoreVisualManagerCommandBase
    {
        public StartNavigateDeployedSourceTargetCommand()
        {
        }

        public StartNavigateDeployedSourceTargetCommand(InfoStoreVisualManager manager, InfoItem infoItem)
            : base(manager, infoItem)
        {
        }

        public override string Description
        {
            get { return "Find Source/Target"; }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                {
                    return false;
                }

                // A target list that exists but is empty counts as no counterpart, which keeps the
                // index 0 used in execution in range.
                return (_infoItem != null) && (FirstItem.SourceItem.DeploySource != null
                                               || (FirstItem.SourceItem.DeployTargets != null &&
                                                   FirstItem.SourceItem.DeployTargets.Count != 0));
            }
        }

        protected override bool ConcreteExecute()
        {
            // When an item has both a source and targets, the source wins.
            if (FirstItem.SourceItem.DeploySource != null)
            {
                MainForm.Instance.SelectInfoItem(FirstItem.DeploySource);
            }
            else
            {
                MainForm.Instance.SelectInfoItem(FirstItem.SourceItem.DeployTargets[0]);
            }
            return true;
        }
    }
}

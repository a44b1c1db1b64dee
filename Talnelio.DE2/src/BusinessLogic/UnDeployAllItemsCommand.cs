using Talnelio.Common;
using Talnelio.Common.Commands;

using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;
using System.Collections.Generic;
using System.Linq;


namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// Represents a command to undeploy lists an sites.
    /// <para>The command is depended, and should be called, after the appropriate infoItems
    /// deploy commands have comleted their phase.</para>
    /// </summary>
    public class UnDeployAllItemsCommand : CommandWithProgressStatusIndicator
    {
        #region ctor / Aggregation

        public UnDeployAllItemsCommand(InfoStoreVisualManager manager)
        {
            this.Manager = manager;
        }
        #endregion

        #region Execution

        /// <summary>
        /// Override from <see cref="CommandWithProgressStatusIndicator"/>
        /// </summary>
        protected override bool ConcreteExecute()
        {
            // First locate a root that has deployed descendants.
            CompositeInfoItem rootItem = Manager.InfoStore.Roots.FirstOrDefault(root => root.NumDeployedDescendants > 0);

            // Set the indicator and start iterating
            this._progressStatusIndicator.Update(0.0, string.Format("Removing {0} from project", Manager.InfoStore.Title));

            List<InfoItem> itemsToBeRemoved = new List<InfoItem>();
            // Takes a copy so that the deletes below, which change the store, do not change the
            // collection being iterated.
            itemsToBeRemoved.AddRange(Manager.InfoStore.AllItems);
            if (rootItem != null)
            {
                itemsToBeRemoved.Add(rootItem);
            }

            foreach (InfoItem infoItem in itemsToBeRemoved)
            {
                if (infoItem.DeployTargets != null && infoItem.DeployTargets.Count > 0
                    && infoItem.RootItem == Manager.CurrentItem)
                {
                    // Delete the targets until the item has no relations
                    while (infoItem.DeployTargets.Count > 0)
                    {
                        InfoItem targetItem = infoItem.DeployTargets[0];

                        // Create a commit command
                        DeleteItemCommand deleteCommand = new DeleteItemCommand(targetItem);
                        deleteCommand.Execute();
                        // The command is executed at once and then removed from the pending
                        // commits, so no commit is recorded for it.
                        targetItem.InfoStore.RemoveCommandExecuted(deleteCommand);                        
                    }
                }
            }
            
            return true;
        }

        public override bool CanExecuteAsync
        {
            get { return true; }
        }
        #endregion

        #region Description
        public override string Description
        {
            get { return "Undeploying all deploied items"; }
        }
        #endregion
        
        public InfoStoreVisualManager Manager { get; set; }
    }
}

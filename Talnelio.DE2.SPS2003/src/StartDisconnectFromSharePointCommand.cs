using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.DE2.GUI;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using System.Windows.Forms;
using Talnelio.DE2.SPS2003.MessageBoxes;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// Allows to initiate "Disconnect from SharePoint" command. The command closes working copy
    /// of SPS.
    /// </summary>
    public class StartDisconnectFromSharePointCommand : InfoStoreVisualManagerCommandBase
    {
        InfoStoreLocation _location;
        readonly IInfoStoreVisualContainer _infoStoreVisualContainer;

        public StartDisconnectFromSharePointCommand()
        {
        }
        public StartDisconnectFromSharePointCommand(InfoStoreVisualManager manager, InfoItem activeItem) : base(manager, activeItem)
        {
            _infoStoreVisualContainer = manager.VisualContainer;
        }

        /// <summary>
        /// Returns description ID
        /// </summary>
        public override string Description { get { return string.Format("Remove {0} from project", _manager.InfoStore.Title); } }

        /// <summary>
        /// Checks that the project and the info store are ready and that all roots are virtual servers.
        /// </summary>
        protected override bool ConcreteEnabled
        {
            get
            {
                // Removal is only offered when every root is a virtual server; a store with no
                // roots disables it too.
                if (!this.InfoStore.InfoProject.IsReady || !this.InfoStore.IsReady || _manager.InfoStore.Roots.Count == 0)
                    return false;

                foreach (CompositeInfoItem item in _manager.InfoStore.Roots)
                {
                    if (!(item is SPS2003VirtualServer))
                        return false;
                }
                return true;
            }

        }

        
        /// <summary>
        /// Returns true once removal has started, not when it finishes, because both paths continue
        /// asynchronously.
        /// </summary>
        protected override bool ConcreteExecute()
        {
            if (DeployedItemsExist())
            {
                if (MessageBoxManager.Instance.Show(this.InfoStore.InfoProject.VisualContainer.CurrentForm, "RemoveSPSWithDeployedItems", _manager.InfoStore.Title) == DialogResult.Yes)
                {
                    // Deployed items are undone first; the removal itself starts from the undeploy
                    // completion handler, so the order is kept.
                    Command unDeployCommand = new UnDeployAllItemsCommand(_manager);

                    //register to events
                    unDeployCommand.Executed += OnUnDeployAllItemsCommandExecuted;

                    //execut the command
                    unDeployCommand.ExecuteAsync();
                    
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (MessageBoxManager.Instance.Show(this.InfoStore.InfoProject.VisualContainer.CurrentForm, "RemoveSPS", _manager.InfoStore.Title) == DialogResult.Yes)
                {
                    PerformRemove();
                }
                else
                {
                    return false;
                }
            }


            return true;

        }

        private void PerformRemove()
        {
            DisconnectFromSharePointCommand command = new DisconnectFromSharePointCommand(_manager);

            // aync execute - listen to event to get executed event handler so we can remove command
            // remove command from queue so we can add a new one immediately.
            _progressStatusIndicator.Update(0, string.Format("Removing {0} from project", _manager.InfoStore.Title));

            // The location is captured before disconnecting, while the store still reports it.
            _location = _manager.InfoStore.Location;
            // The handler is attached before ExecuteAsync so a fast completion is not missed.
            command.Executed += OnDisconnectFromSharePointCommandExecuted;
            command.ExecuteAsync();
        }

        private bool DeployedItemsExist()
        {
            // Only the roots are checked, which relies on NumDeployedDescendants counting the
            // whole subtree.
            foreach (CompositeInfoItem item in _manager.InfoStore.Roots)
            {
                if (item.NumDeployedDescendants > 0)
                {
                    return true;
                }
            }

            return false;
        }

      
        /// <summary>
        /// Handler of the UnDeployAllItemsCommand event OnExecuted
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e"></param>
        private void OnUnDeployAllItemsCommandExecuted(object sender, CommandExecutedEventArgs e)
        {

            UnDeployAllItemsCommand command = e.Command as UnDeployAllItemsCommand;
            // The handler is detached so a reused command cannot trigger a second removal.
            if (command != null)
                command.Executed -= OnUnDeployAllItemsCommandExecuted;
            // Removal runs even if the undeploy reported failure, because the event result is not
            // checked.
            PerformRemove();
        }

        /// <summary>
        /// Handler of the DisconnectFromSharePointCommand event OnExecuted  
        /// </summary>
        /// <param name="sender">Indicates the sender object</param>
        /// <param name="e">Holds event data</param>
        private void OnDisconnectFromSharePointCommandExecuted(object sender, CommandExecutedEventArgs e)
        {
            DisconnectFromSharePointCommand command = e.Command as DisconnectFromSharePointCommand;
            if (command != null)
                command.Executed -= OnDisconnectFromSharePointCommandExecuted;

        }
    }
}

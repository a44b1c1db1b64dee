/*
 * Removes the selected XML root folder after confirmation and then saves the project, chaining
 * asynchronous commands through their Executed events. If any root in the store has deployed
 * descendants, the user is asked whether to undeploy everything; removal then starts only after
 * UnDeployAllItemsCommand has finished. This order matters because RemoveXmlRootFolderCommand is
 * disabled while deployed descendants remain. Every handler detaches itself, so each step in the
 * undeploy, remove, save chain runs once.
 */
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;
using Talnelio.Common.Commands;
using Talnelio.DE2.XmlStore.MessageBoxes;
using System.Windows.Forms;

namespace Talnelio.DE2.XmlStore
{
    public class StartRemoveXmlRootFolderCommand : InfoStoreVisualManagerCommand
    {
        public StartRemoveXmlRootFolderCommand()
        { }

        public StartRemoveXmlRootFolderCommand(InfoStoreVisualManager manager, InfoItem item)
            : base(manager, item)
        { }

        public StartRemoveXmlRootFolderCommand(InfoStoreVisualManager manager, InfoItemCollection items) : base(manager, items)
        { }

        public override string Description
        {
            get
            {
                return "Removing root folder";
            }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                {
                    return false;
                }

                if (_infoItem == null)
                {
                    return false;
                }

                if (!FirstItem.InfoStore.IsReady)
                {
                    return false;
                }

                if (!(FirstItem is XmlRootFolder))
                {
                    return false;
                }

                return true;
            }
        }

        protected override bool ConcreteExecute()
        {
            // The check covers all roots in the store, not just the selected one.
            if (DeployedItemsExist())
            {
                DialogResult result;

                // Choosing Yes starts the undeploy asynchronously, and removal waits for its
                // Executed event.
                result = MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm, "DeleteWithDeployedDescendants");
                if (result == DialogResult.Yes)
                {
                    UnDeployAllItemsCommand unDeployCommand = new UnDeployAllItemsCommand(_manager);
                    unDeployCommand.Executed += OnUnDeployAllItemsCommandExecuted;
                    unDeployCommand.ExecuteAsync();
                }
                else
                {
                    // Declining either prompt returns false and nothing is changed.
                    return false;
                }
            }
            else {
                DialogResult result = MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm, "RemoveSource", InfoStore.Title);
                if (result == DialogResult.Yes)
                {
                    PerformRemove();
                }
                else
                {
                    return false;
                }
            }

            // True means the chain was started; the removal and the save may still be running.
            return true;
        }

        private bool DeployedItemsExist()
        {
            foreach (CompositeInfoItem infoItem in _manager.InfoStore.Roots)
            {
                if (infoItem.NumDeployedDescendants > 0)
                {
                    return true;
                }
            }

            return false;
        }

        private void OnUnDeployAllItemsCommandExecuted(object sender, CommandExecutedEventArgs e)
        {
            UnDeployAllItemsCommand cmd = e.Command as UnDeployAllItemsCommand;
            if (cmd != null)
            {
                // The handler detaches only when the sender is really an UnDeployAllItemsCommand,
                // but removal runs in either case.
                cmd.Executed -= OnUnDeployAllItemsCommandExecuted;
            }

            PerformRemove();
        }

        private void PerformRemove()
        {
            RemoveXmlRootFolderCommand cmd = new RemoveXmlRootFolderCommand(FirstItem);
            _progressStatusIndicator.Update(0, string.Format("Removing {0} from project", _manager.InfoStore.Title));
            cmd.Executed += RemoveCmd_Executed;
            // Runs asynchronously; the project save follows in RemoveCmd_Executed.
            cmd.ExecuteAsync();
        }

        private void RemoveCmd_Executed(object sender, CommandExecutedEventArgs e)
        {
            e.Command.Executed -= RemoveCmd_Executed;
            SaveProjectCommand saveCmd = new SaveProjectCommand(_manager.InfoStore.InfoProject);
            // The save is skipped if SaveProjectCommand is not enabled.
            if (saveCmd.Enabled)
            {
                saveCmd.ExecuteAsync();
            }
        }

    }
}

/*
 * Starts a background load of target items and reports when it completes. ConcreteExecute builds
 * an AutoTargetLoadCommand for the root item and URL list, subscribes to its LoadExecuted, starts
 * it asynchronously and returns at once. When the inner command signals completion, the handler
 * unsubscribes and refreshes in the visual manager the root's composite descendants whose Url is
 * in the requested list. It then marks the command finished, which changes Description and
 * IsReady, and raises its own LoadExecuted with the inner command's success flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// Class represting a command used to load the target.
    /// </summary>
    public class StartAutoTargetLoadCommand : InfoStoreVisualManagerCommand
    {
        /// <summary>
        /// Kept in a field so the completion handler can detach itself from the same instance it
        /// subscribed to.
        /// </summary>
        private AutoTargetLoadCommand _autoTargetLoadCommand;
        private InfoItem _rootItem;
        /// <summary>
        /// Used twice: passed to the inner load, then used as the filter for which loaded items get
        /// refreshed.
        /// </summary>
        private List<String> _targetUrls;
        /// <summary>
        /// Set only by the completion handler; until then Description reads "Loading Target" and
        /// IsReady is false.
        /// </summary>
        private Boolean _isFinished;

        /// <summary>
        /// Constructor for Target loading
        /// </summary>
        /// <param name="manager"></param>
        public StartAutoTargetLoadCommand(InfoStoreVisualManager manager, InfoItem infoItem, List<String> targetUrls)
            : base(manager, null)
        {
            // The root item must be an SPS2003VirtualServer: the completion handler casts it with
            // "as" and dereferences the result, so another type throws there.
            _rootItem = infoItem;
            _targetUrls = targetUrls;
        }

        public override String Description
        {
            get
            {
                return this._isFinished ? "Loading Target Finished" : "Loading Target";
            }
        }

        public override Boolean CanExecuteAsync
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns True if all of the data is loaded
        /// </summary>
        public Boolean IsReady
        {
            get
            {
                return this._isFinished;
            }
        }

        protected override Boolean ConcreteExecute()
        {
            Log.WriteLine(LogLevel.Info, "StartAutoTargetLoadCommand", "Target Loading Started");


            // A new inner command is built on every execution, so each run subscribes its own
            // handler.
            _autoTargetLoadCommand = new AutoTargetLoadCommand(_rootItem, _targetUrls);
            _autoTargetLoadCommand.LoadExecuted += AutoTargetLoadCommand_Executed;
            // The inner load runs asynchronously, so returning true here means only that loading
            // started; completion is reported through LoadExecuted.
            _autoTargetLoadCommand.ExecuteAsync();
            return true;
        }

        /// <summary>
        /// Handler for Command Execution
        /// </summary>
        private void AutoTargetLoadCommand_Executed(Object sender, CommandExecutedEventArgs e)
        {

            Log.WriteLine(LogLevel.Info, "StartAutoTargetLoadCommand", "Target Loading finished");


            // Detaching first means the handler runs once for this inner command even if it raises
            // LoadExecuted again.
            _autoTargetLoadCommand.LoadExecuted -= AutoTargetLoadCommand_Executed;

            // Refresh the loaded items whose URLs were requested
            foreach (InfoItem item in (_rootItem as SPS2003VirtualServer).AllCompositeDescendants.Where(x => _targetUrls.Contains(x.Url)))
            {
                this.InfoStoreVisualManager.RefreshItem(item, true);
            }
            // Set before the event is raised so subscribers already see IsReady as true.
            _isFinished = true;
            if (this.LoadExecuted != null)
                this.LoadExecuted(this, new CommandExecutedEventArgs(this, e.Succeeded));
        }

        /// <summary>
        /// Event Fired when the command finished execution
        /// </summary>
        public event EventHandler<CommandExecutedEventArgs> LoadExecuted;
    }
}

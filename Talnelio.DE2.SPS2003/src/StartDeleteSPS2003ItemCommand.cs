/*
 * Deletes the planned items chosen in the visual manager. Enablement requires a ready, connected
 * store, a non-empty item list, and a manager selection in which every item passes the
 * deletability check. Execution asks for confirmation once, then runs a separate DeleteItemCommand
 * for each item. If an item no longer exists in the store after its delete succeeds, the recorded
 * delete command is dropped from the store. The result is true only if every delete ran and
 * succeeded.
 */
using System;
using System.Collections.Generic;
using Talnelio.DE2.GUI;
using Talnelio.DE2.BusinessLogic;
using System.Windows.Forms;
using System.Diagnostics;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.DE2.SPS2003.MessageBoxes;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// Deletes the selected planned items after one confirmation, issuing a separate delete command
    /// for each.
    /// </summary>
    public class StartDeleteSPS2003ItemCommand : InfoStoreVisualManagerCommand
    {
        public StartDeleteSPS2003ItemCommand() { }

        public StartDeleteSPS2003ItemCommand(InfoStoreVisualManager manager, InfoItemCollection infoItems)
            : base(manager, infoItems) { }

        public StartDeleteSPS2003ItemCommand(InfoStoreVisualManager manager, InfoItem infoItem)
            : base(manager, new InfoItemCollection(infoItem)) { }

        /// <summary>
        /// While this command runs, no other item delete or deployment may run alongside it.
        /// </summary>
        protected override IList<Type> CommandsThatCannotExecuteSimultaniously
        {
            get
            {
                return new List<Type>(new Type[] { typeof(DeleteItemCommand), typeof(DeployToSPSCommand) });
            }
        }

        public override string Description
        {
            get { return "Delete item"; }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                    return false;
                if (!this.InfoStore.IsReady || this.InfoStore.Location == InfoStoreLocation.Disconnected)
                    return false;
                if (this.InfoItems == null || this.InfoItems.Count == 0)
                    return false;

                // The deletability check walks the manager's current selection, not
                // this.InfoItems, which execution deletes.
                return CanAllItemsBeDeleted();
            }
        }

        private bool CanAllItemsBeDeleted()
        {
            // A missing manager or an empty selection counts as not deletable, so the command is
            // disabled.
            if (_manager == null || _manager.SelectedItems == null || _manager.SelectedItems.Count == 0)
                return false;

            foreach (InfoItem item in _manager.SelectedItems)
            {
                // Home areas, virtual servers, lists that refuse deletion, and root sites of 2010
                // stores block the whole selection.
                if (item.IsBroken || item is SPS2003HomeArea || item is SPS2003VirtualServer || item is SPS2003BaseList && !((SPS2003BaseList)item).CanListBeDeleted || item is SPS2003RootWss && (item.InfoStore.InfoStoreType == InfoStoreType.Microsoft2010FileSystem || item.InfoStore.InfoStoreType == InfoStoreType.SPS2010))
                    return false;
            }

            return true;
        }

        protected override bool CommandSupportsExecutionForTheNumberOfItemsSelected()
        {
            // Always true, so a single selection or a multiple one both qualify.
            return true;
        }

        protected override bool ConcreteExecute()
        {
            string warningMessageKey, param;
            // A single item is named by its URL in the warning; several items share one generic
            // message without a parameter.
            if (this.InfoItems.Count == 1)
            {
                warningMessageKey = "WarnDelete";
                param = this.FirstItem.Url;
            }
            else
            {
                warningMessageKey = "WarnDeleteMultiple";
                param = null;
            }

            // Only an explicit No cancels; any other dialog result goes on to delete.
            if (MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm, warningMessageKey, param) == DialogResult.No)
                return false;

            bool allCommandsSucceeded = true;
            foreach (InfoItem item in this.InfoItems)
            {
                // Each item gets its own command, so one item's failure leaves the others'
                // commands intact.
                Command deleteCommand = new DeleteItemCommand(item);
                // A disabled or failing delete marks the result false but does not stop the
                // remaining items.
                if (!deleteCommand.Enabled)
                    allCommandsSucceeded = false;
                else
                {
                    try
                    {
                        if (!deleteCommand.Execute())
                            allCommandsSucceeded = false;
                        else
                            if (!item.InfoStore.ItemExists(item))
                            {
                                // The cast requires DeleteItemCommand to implement
                                // IPersistentCommand; otherwise it throws and the catch below
                                // marks the result false.
                                item.InfoStore.RemoveCommandExecuted((IPersistentCommand)deleteCommand);
                                Log.WriteLine(LogLevel.Debug, this, "Removed the unneceesary command 'DeleteSPS2003ItemCommand' to delete newly created item: '{0}' after deleting the item", item.Url);
                            }
                    }
                    catch
                    {
                        // Exceptions are swallowed here, so one failure is reported only through
                        // the false result.
                        allCommandsSucceeded = false;
                    }
                }
            }

            return allCommandsSucceeded;
        }
    }
}

/*
 * Deletes one info item from its store and writes a trace-log line when the item had new,
 * undeployed content. It can be saved and rebuilt: GetProperties writes the item's identity and
 * deployment details into an ArrayList by position, and SetProperties, called after the empty
 * constructor, reads positions 0 to 2 to find the item again.
 * CommitCommand.SetDeploymentPhaseInformation reads positions 3 to 7 of the same list, so all
 * three methods depend on one fixed layout.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using Talnelio.Common;
using Talnelio.Common.Commands;

using Talnelio.DE2.DataAccess;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// Represents a command to delete an info item object.
    /// <para>Make sure the info item supports this command (usually this is done
    /// through the visual manages).</para>
    /// </summary>
    public class DeleteItemCommand : CommitItemCommand
    {
        #region ctor / Aggregation

        /// <summary>
        /// This constructor is here just for inherited classes
        /// </summary>
        public DeleteItemCommand() : base() { }

        public DeleteItemCommand(InfoItem item)
            : base(item)
        {
            // The item is stored both as the base command's item and as CommitInfoItem, so code
            // that reads either one sees the item being deleted.
            this.CommitInfoItem = item;
        }
        #endregion

        #region Properties - overrides / virtuals

        public override bool Enabled
        {
            get { return true; }
        }

        /// <summary>
        /// Lists IDeployCommand as a type this command may not run alongside; each read builds a
        /// new list.
        /// </summary>
        protected override IList<System.Type> CommandsThatCannotExecuteSimultaniously
        {            
            get { return new List<System.Type>(new System.Type[] { typeof(IDeployCommand) }); }
        }

        public override string Description { get { return "Delete item"; } }

        public override CommitCommandType CommandType
        {
            get { return CommitCommandType.Structure; }
        }

        public override bool CanExecuteAsync
        {
            get { return false; }
        }
        #endregion

        #region Execution - overrides / virtual methods

        protected override bool ConcreteEnabled
        {
            get
            {
                // The command is disabled until the store is ready and an item is attached.
                if (!InfoStore.IsReady || _infoItem == null)
                    return false;

                return true;
            }
        }

        protected override bool ConcreteExecute()
        {
            // The reference and its descendant count are taken before RemoveItem, so the log line
            // can still use the item's Url and count after it has been removed from the store.
            InfoItem itemToDelete = _infoItem;

            // Get the new descendants count
            int newDescendantsCount;
            // A composite item counts its new descendants; any other item counts 1 if it has a
            // DeploySource and 0 if not, so a plain deployed item logs "-1".
            if (itemToDelete is CompositeInfoItem)
            {
                newDescendantsCount = ((CompositeInfoItem)itemToDelete).NumNewDescendants;
            }
            else
            {
                newDescendantsCount = itemToDelete.DeploySource != null ? 1 : 0;
            }

            // Remove it
            FirstItem.InfoStore.RemoveItem(_infoItem);

            // Log
            if (newDescendantsCount > 0)
            {
                // The log line is the store type, a tab, "Undeployed item" and the URL, then two
                // tabs and the count with a minus sign.
                string format = InfoStore.InfoStoreType.ToString() + "\tUndeployed item {0}\t\t-{1}";
                Talnelio.Common.Log.WriteLine(LogLevel.Trace, "TransactionsLog", format, itemToDelete.Url, newDescendantsCount);
            }

            return true;
        }
        #endregion

        #region Persistent support - GetProperties and SetProperties
        public override ArrayList GetProperties()
        {
            // The order of entries is the stored layout: id, type name, delete-before-commit flag,
            // name, URL, existing item ID, parent list GUID, parent site URL. Reordering it breaks
            // restoring.
            return new ArrayList { _infoItem.Id.ToString(),
                    _infoItem.GetType().ToString(),
                    _infoItem.ExecuteDeleteBeforeCommit,
                    _infoItem.Name,                        
                    _infoItem.Url,
                    _infoItem.ExistingItemID,
                    _infoItem.ParentListGUID,
                    _infoItem.ParentSiteUrl
                    };
        }

        public override void SetProperties(ArrayList properties, IItemContainer container)
        {
            bool executedDeleteCommand = false;

            // If the list has fewer than three entries, or entry 2 does not parse as a bool, the
            // flag stays false.
            if (properties.Count > 2)
            {
                bool.TryParse(properties[2].ToString(), out executedDeleteCommand);
            }

            // Entry 0 must be a number; Int32.Parse throws otherwise.
            int hostId = Int32.Parse(properties[0].ToString());
            InfoItem item = null;

            // Set flag
            DeploymentExecutedDeleteCommand = executedDeleteCommand;

            // The item is looked up unless the delete had already run and the id is 0 or less. For
            // example, flag true with id 0 skips the lookup.
            if (executedDeleteCommand == false || hostId > 0)
            {
                item = (InfoItem)container.GetInfoItemByDbId(properties[1].ToString(), hostId);
            }

            // When no item is found, _infoItem and CommitInfoItem keep their earlier values.
            if (item != null)
            {
                _infoItem = item;
                this._commitInfoItem = _infoItem;
            }
        }
        #endregion

        #region GetParameters
        public override ArrayList GetParameters()
        {
            ArrayList parameters = new ArrayList();

            // Without an item the list is empty; otherwise it holds the store type name, the store
            // location and the item URL, in that order.
            if (_infoItem != null)
            {
                parameters.Add(FirstItem.InfoStore.GetType().ToString());
                parameters.Add(FirstItem.InfoStore.Location.ToString());
                parameters.Add(_infoItem.Url);
            }

            return parameters;
        }
        #endregion
    }
}

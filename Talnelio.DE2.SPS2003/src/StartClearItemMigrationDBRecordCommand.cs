/*
 * Clears the Migration DB entries of the selected SPS2003 lists after the user confirms.
 * ConcreteEnabled and ConcreteExecute both rely on IsItemAllowtoClear to pick lists out of the
 * manager's selection, so items of other kinds are ignored throughout. On Yes, each list's entries
 * are deleted through the delta service by list GUID, the returned counts are summed and one
 * summary message is shown. _isFinished then switches Description from the in-progress text to the
 * completed text.
 */
using Talnelio.Common;
using Talnelio.Common.MessageBoxes;
using Talnelio.Common.SPS2007SPOMigrationApiService;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;
using System;
using System.Linq;

using System.Windows.Forms;

namespace Talnelio.DE2.SPS2003
{
    public class StartClearItemMigrationDBRecordCommand : InfoStoreVisualManagerCommand
    {
        /// <summary>
        /// Set only at the end of ConcreteExecute, so Description shows the completed text after
        /// any run.
        /// </summary>
        private bool _isFinished;

        public StartClearItemMigrationDBRecordCommand(InfoStoreVisualManager manager, InfoItemCollection infoItems)
            : base(manager, infoItems)
        {
        }

        public override String Description
        {
            get
            {
                return _isFinished ? "Migration DB records cleared successfully" : "Clearing Item's Migration DB records";
            }
        }

        public override bool CanExecuteAsync
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Passes for any non-null selection of one or more items, whatever their kind;
        /// ConcreteEnabled adds the check for lists.
        /// </summary>
        protected override bool CommandSupportsExecutionForTheNumberOfItemsSelected()
        {
            if (this.SelectedItems!=null && this.SelectedItems.Count >= 1)
                return true;
            else
                return false;
        }

        protected override Boolean ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                    return false;

                // Without a manager or a selection there is nothing to inspect, so the command
                // stays disabled.
                if (_manager == null || _manager.SelectedItems == null)
                    return false;

                // Enabled when at least one selected item is a list.
                if (_manager.SelectedItems.Count == 1 && IsItemAllowtoClear(_manager.SelectedItems[0]))
                {
                    return true;
                }
                else if (_manager.SelectedItems.Count > 1)
                {
                    // With two or more items, one list among them is enough; for example,
                    // selecting a file and a list gives true.
                    foreach (var item in _manager.SelectedItems)
                    {
                        if (IsItemAllowtoClear(item))
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// An item qualifies when it is an SPS2003BaseList or derives from one; a null item fails
        /// the type test and is refused.
        /// </summary>
        private bool IsItemAllowtoClear(InfoItem item)
        {
            if (item is SPS2003BaseList)
                return true;
            return false;
        }
        protected override Boolean ConcreteExecute()
        {
            // Only list names appear in the confirmation, even when other items are selected as
            // well.
            string LibraryNames = string.Join(", ", _manager.SelectedItems.Where(x => x is SPS2003BaseList).Select(x => x.Name));
            DialogResult r = MessageBoxManager.Instance.Show(_manager.InfoStore.InfoProject.VisualContainer.CurrentForm,
                   string.Format("Are you sure you want to delete all the entries of List '{0}' from Migration DB?", LibraryNames), MessageBoxButtons.YesNo, MessageBoxIcon.Information);
            if (r == DialogResult.Yes)
            {
                int DeletedEntriesCount = 0;

                foreach (var item in _manager.SelectedItems)
                {
                    if (IsItemAllowtoClear(item))
                    {
                        // The GUID string is what the delete call receives; the name is used only
                        // in log lines.
                        string listId = (item as SPS2003BaseList).Guid.ToString();
                        string listName = (item as SPS2003BaseList).Name;

                        try
                        {
                            // The format puts the name before the id, giving lines such as "List
                            // 'Docs(guid)'".
                            Log.WriteLine(LogLevel.Debug, this, "Started clearing entries of List '{1}({0})' from MigrationDB.", listId, listName);
                            // A failure on one list is logged and adds nothing to the total, and
                            // the remaining lists are still cleared.
                            int entriesCount = DeltaServiceClient.Fetch<int>(x => x.DeleteDeploymentItemsByListId(listId), true);

                            // For example, lists that return 3 and 5 deleted entries leave a total
                            // of 8 for the summary.
                            DeletedEntriesCount += entriesCount;
                            Log.WriteLine(LogLevel.Debug, this, "Completed clearing '{2}' entries of List '{1}({0})' from MigrationDB.", listId, listName, entriesCount);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Debug, this, "Issue clearing entries of List '{1}({0})' from MigrationDB.", listId, listName, ex);
                            Log.WriteLine(LogLevel.Debug, this, "Exception from Migration service.", listId, listName, ex.InnerException);
                        }

                    }
                }

                // The total shown covers only the lists that were cleared without an error.
                DialogResult r2 = MessageBoxManager.Instance.Show(_manager.InfoStore.InfoProject.VisualContainer.CurrentForm,
                     string.Format("'{0}'  entries have been removed from Migration DB for List '{1}'", DeletedEntriesCount, LibraryNames), MessageBoxButtons.OK, MessageBoxIcon.Information);

            }

            // Also set when the user answers No, so the description then reports success though
            // nothing was cleared.
            _isFinished = true;
            // Returns true whatever happened, including when every list failed, so a failure
            // appears only in the log.
            return true;
        }

    }
}

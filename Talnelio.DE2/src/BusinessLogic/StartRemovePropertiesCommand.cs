#region

using System.Windows.Forms;
using Talnelio.DE2.BusinessLogic.MessageBoxes;
using Talnelio.DE2.GUI;

#endregion

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// The start command of the removal of properties and property sets. The
    /// class asks the user for confirmation and then removes the selected
    /// items from the store.
    /// Descriptions, enabled status, restore/save etc is handled in this class.
    /// </summary>
    public class StartRemovePropertiesCommand : InfoStoreVisualManagerCommandBase
    {

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public StartRemovePropertiesCommand()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="manager">The <see cref="InfoStoreVisualManager"/>
        /// that will support the execution of this command</param>
        /// <param name="infoItem">The <see cref="InfoItemPropertySet"/> selected, the
        /// info item that will support the action of this command</param>
        public StartRemovePropertiesCommand(InfoStoreVisualManager manager, InfoItem infoItem)
            : base(manager, infoItem)
        {

        }
        #endregion

        #region Properties
        /// <summary>
        /// Ensures that this command supports execution for more than one item selected
        /// (only if there is a manager). 
        /// </summary>
        /// <returns>True if all ok, false otherwise, for example
        /// if there is no manager</returns>
        protected override bool CommandSupportsExecutionForTheNumberOfItemsSelected()
        {
            // Multiple selection is accepted whenever a manager exists, because the removal goes
            // through the manager's store.
            if (_manager == null)
            {
                return false;
            }
            return true;  
        }
        /// <summary>
        /// Short description of the results of the 
        /// command ( Remove Existing properties )
        /// </summary>
        public override string Description
        {
            get
            {
                // The wording follows the first item only, even when several items are selected.
                if(!(FirstItem is PropertySetItem))
                    return "Remove Existing Property";
                else
                    return "Remove Existing PropertySet";
            }
        }

        /// <summary>
        /// The <see cref="InfoStoreVisualManagerCommandBase.ConcreteEnabled"/> of the 
        /// <see cref="InfoStoreVisualManagerCommandBase.Item"/>  must be enabled,
        /// and the store must be able to remove the selected items (<see cref="InfoStore.CanRemoveItems"/>)
        /// </summary>
        protected override bool ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                {
                    return false;
                }

                if (FirstItem == null)
                {
                    return false;
                }

                

                return FirstItem.InfoStore.CanRemoveItems(_infoItem);
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Asks the user for confirmation and removes the selected items
        /// from the store.
        /// </summary>
        /// <returns>True if there were not problems, false otherwise</returns>
        protected override bool ConcreteExecute()
        {
            string message = "Are you sure you want to delete ";


            if (FirstItem is PropertySetItem)
            {
                // A null _infoItem stands for a multi-item selection, so the message names no
                // single item.
                if (_infoItem != null)
                    message += "property set '" + FirstItem.DisplayName + "'";
                else
                    message += "all selected property sets";
            }
            else
            {
                if (_infoItem != null)
                    message += "property '" + FirstItem.DisplayName + "'";
                else
                    message += "all selected properties";
            }

            message += "?";

            DialogResult result =
                MessageBoxManager.Instance.Show(_manager.VisualContainer.CurrentForm, message, MessageBoxButtons.YesNo,
                                                MessageBoxIcon.Exclamation,
                                                MessageBoxDefaultButton.Button2);
            // Answering No still returns true, which means a declined confirmation does not count
            // as a failure.
            if (result != DialogResult.Yes)
            {
                return true;
            }

            _manager.InfoStore.RemoveItem(_infoItem);
            return true;
        }
        #endregion

    }
}

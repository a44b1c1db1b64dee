/*
 * A command that opens the manager's properties window.
 */
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.GUI
{
	/// <summary>
	/// Present the properties of infoitems. The function executes the method ShowProperties
	/// of the manager's visual container
	/// </summary>
	public class StartShowPropertiesCommand : InfoStoreVisualManagerCommandBase
    {
        public StartShowPropertiesCommand()
        {
        }

        public StartShowPropertiesCommand(InfoStoreVisualManager manager, InfoItem infoItem) : base(manager, infoItem)
        {
        }

        public override string Description
        {
            get { return "Show Properties Window"; }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                if( !base.ConcreteEnabled )
                    return false;

                // Reads the project's ready state through the manager's store, so both must be
                // present when this is queried.
                if (!_manager.InfoStore.InfoProject.IsReady)
                    return false;

                InfoItem firstItem = FirstItem;
                if( firstItem == null )
                    return false;

                // Property and property-set items have no properties window of their own.
                if (firstItem is PropertyItem || firstItem is PropertySetItem)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Places no limit on the number of selected items.
        /// </summary>
        protected override bool CommandSupportsExecutionForTheNumberOfItemsSelected()
        {
            return true;
        }

        protected override bool ConcreteExecute()
        {
            // Does nothing when there is no visual container but still reports success.
            if (_manager.VisualContainer != null)
                _manager.VisualContainer.ShowProperties();
            return true;
        }
    }
}

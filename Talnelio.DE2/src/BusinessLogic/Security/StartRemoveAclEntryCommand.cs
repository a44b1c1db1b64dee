/*
 * Declares a command on the visual manager's selected item that is always enabled and whose
 * execution returns true.
 */
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public class StartRemoveAclEntryCommand : InfoStoreVisualManagerCommandBase
    {
        #region Constructors

        public StartRemoveAclEntryCommand()
        {
        }

        public StartRemoveAclEntryCommand(InfoStoreVisualManager manager, InfoItem item)
            : base(manager, item)
        {
        }

        #endregion

        #region Public Properties

        protected override bool ConcreteEnabled
        {
            get
            {
                // Enabled regardless of the store, the item or the selection.
                return true;
            }
        }

        #endregion

        #region Public Methods
        protected override bool ConcreteExecute()
        {
            return true;
        }
        #endregion
    }
}

/*
 * Opens a dialog for choosing security entities for the first selected item. The visual manager
 * that shows the dialog is created from the store's security and disposed right after, and the
 * choice is kept in SelectedEntities for the caller to read once execution returns.
 */
using Talnelio.Common.Security;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public class StartAddAclEntryCommand : InfoStoreVisualManagerCommandBase
    {
        #region Private Fields

        private SecurityEntityCollection _selectedEntities;

        #endregion

        #region Constructors

        public StartAddAclEntryCommand()
        {
        }

        public StartAddAclEntryCommand(InfoStoreVisualManager manager, InfoItem item)
            : base(manager, item)
        {
        }

        #endregion

        #region Public Properties

        protected override bool ConcreteEnabled
        {
            get
            {
                // Always enabled, whatever the store or item state.
                return true;
            }
        }

        #endregion

        #region Public Methods
        protected override bool ConcreteExecute()
        {
            using (var securityVisualManager = _manager.InfoStore.InfoStoreSecurity.CreateVisualManager())
            {
                // Each execution replaces the previous selection with whatever the dialog returns.
                _selectedEntities = securityVisualManager.ShowSelectSecurityEntityDialog(FirstItem);
            }
            return true;
        }

        public SecurityEntityCollection SelectedEntities
        {
            get { return _selectedEntities; }
        }
        #endregion
    }
}

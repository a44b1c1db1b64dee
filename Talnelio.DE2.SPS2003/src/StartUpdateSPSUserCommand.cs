/*
 * Opens a dialog for changing the SharePoint user credentials of the info store. The dialog
 * receives a reader that is created for the call and disposed after the dialog closes.
 */
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// This command changes the SharePoint user credentials of the infoStore
    /// </summary>
    public class StartUpdateSPSUserCommand : InfoStoreVisualManagerCommandBase
    {
        #region constructors

        public StartUpdateSPSUserCommand(InfoStoreVisualManager manager, InfoItem activeItem)
            : base(manager, activeItem)
        {
        }

        public StartUpdateSPSUserCommand()
        {
        }

        #endregion

        #region public properties

        public override string Description
        {
            get
            {
                return "Change SharePoint User";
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

                // The store's project must not be loading, and the store must be ready and have at
                // least one root.
                return !InfoStore.InfoProject.IsLoading && InfoStore.IsReady && _manager.InfoStore.Roots.Count != 0;
            }
        }
        #endregion

        #region protected methods

        protected override bool ConcreteExecute()
        {
            // The reader lives only as long as the dialog, because both using blocks close when
            // ShowDialog returns.
            using (IReader reader = InfoStore.CreateReader())
            {
                // The manager is cast to SPS2003InfoStoreVisualManager. A manager of another type
                // throws InvalidCastException here.
                using (ChangeCredentialsForm frm = new ChangeCredentialsForm(reader, (SPS2003InfoStoreVisualManager)_manager))
                {
                    frm.ShowDialog();
                }
            }
            return true;
        }

        #endregion
    }
}

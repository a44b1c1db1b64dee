/*
 * Opens a dialog that refreshes Active Directory users for the current info store. The command is
 * offered only when the store is an SPS target store that is ready, is not loading or reading, is
 * not an on-premise-as-online store, and allows security updates. The base checks run first.
 */
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.SPS2003
{
    public class StartRefreshADUsers : InfoStoreVisualManagerCommandBase
    {
        #region constructors
        public StartRefreshADUsers(InfoStoreVisualManager manager, InfoItem activeItem)
            : base(manager, activeItem)
        {
        }

        /// <summary>
        /// This constructor is required for command to be instantiated via reflection
        /// </summary>
        public StartRefreshADUsers()
        {
        }

        #endregion

        #region public properties

        public override string Description
        {
            get
            {
                return "Refreshing Active Directory Users, Could take some time..";
            }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                // If the base check fails, the store flags are never read.
                if(base.ConcreteEnabled == false)
                {
                    return false;
                }
                return InfoStore.IsReady && !InfoStore.IsLoading && !InfoStore.IsReading && !InfoStore.IsOnPremiseAsOnline
                    && this.InfoStore.InfoStoreType == InfoStoreType.SPSTargetStore && InfoStore.CanUpdateSecurity;
            }
        }

        #endregion

        #region protected methods

        protected override bool ConcreteExecute()
        {
            // The dialog gets the command's info store. It is shown modally and disposed when it
            // closes, and the command always reports success.
            using (RefreshUsersForm frmTopics = new RefreshUsersForm(InfoStore))
            {
                frmTopics.ShowDialog();
            }

            return true;
        }
        #endregion

    }
}

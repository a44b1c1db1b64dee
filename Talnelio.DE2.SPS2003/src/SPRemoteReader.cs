/*
 * Reader for remote SharePoint stores. It picks a contents manager from the configured SharePoint
 * type and carries the manager's deactivation flag across resets. ResetContentManager copies the
 * flag out of the current manager before the base reset, and CreateContentsManager writes it into
 * each new manager.
 */
using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.Common.SP2013OnlineHandler;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPRemoteHandler;
using System.Windows.Forms;

namespace Talnelio.DE2.SPS2003
{
    class SPRemoteReader : SPS2010Reader
    {
        /// <summary>
        /// Deactivation state saved from the last contents manager. It stays false until a reset
        /// has read one.
        /// </summary>
        bool _isDeactivated;
        public SPRemoteReader(SPS2010InfoStore store)
            : base(store)
        {

        }

        protected override ISPSContentsManager CreateContentsManager(SPS2003NetworkConfiguration networkConfiguration)
        {
            ISPSContentsManager cm;
            // Office365, SPS2013Online and SP2013 use the 2013 remote manager unless the store is
            // on-premise treated as online. Those stores, and every other type, get
            // SPRemoteContentsManager.
            if (networkConfiguration.SharePointType == SharePointType.Office365 ||
                networkConfiguration.SharePointType == SharePointType.SPS2013Online ||
                networkConfiguration.SharePointType == SharePointType.SP2013)
            {
                if (base.InfoStore.IsOnPremiseAsOnline)
                {
                    cm = new SPRemoteContentsManager(networkConfiguration, (ADSecurityEntityCollection)_trustedDomainAdEntities);
                    (cm as SPRemoteContentsManager).IsDeactivated = _isDeactivated;
                }
                else
                {
                    cm = new SP2013RemoteContentsManager(networkConfiguration, (ADSecurityEntityCollection)_trustedDomainAdEntities);
                    (cm as SP2013RemoteContentsManager).IsDeactivated = _isDeactivated;
                }
            }
            else
            {
                cm = new SPRemoteContentsManager(networkConfiguration, (ADSecurityEntityCollection)_trustedDomainAdEntities);
                (cm as SPRemoteContentsManager).IsDeactivated = _isDeactivated;
            }
            return cm;
        }

        public override void ResetContentManager()
        {
            // Saving the flag before base.ResetContentManager keeps it from being lost with the
            // old manager. If there is no manager yet, the last saved value stays.
            if (_contentsManager != null)
            {
                if (_contentsManager is SPRemoteContentsManager)
                    _isDeactivated = (_contentsManager as SPRemoteContentsManager).IsDeactivated;
                else
                    _isDeactivated = (_contentsManager as SP2013RemoteContentsManager).IsDeactivated;
            }
            base.ResetContentManager();
        }
    }
}

/*
 * Supplies the menu text for a remote SharePoint 2010 store, labelled by whether it is the source
 * or target side.
 */
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
    public class SPRemoteInfoStoreVisualManager : SPS2010InfoStoreVisualManager
    {
        public SPRemoteInfoStoreVisualManager(SPRemoteInfoStore infoStore)
            : base(infoStore)
        {
        }

        public override string MenuItemText
        {
            get
            {
                // Only the SPRemote store type has a label. Any other type reaching this manager
                // throws.
                if (_infoStore.InfoStoreType == InfoStoreType.SPRemote)
                {
                    return base.InfoStore.Location == InfoStoreLocation.Source
                        ? "&Source SharePoint 2010 Remote"
                        : "&Target SharePoint 2010 Remote";
                }
                throw new System.InvalidOperationException("Unknown SharePoint type");
            }
        }


    }
}

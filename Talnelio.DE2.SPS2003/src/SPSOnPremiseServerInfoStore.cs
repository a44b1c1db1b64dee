/*
 * Online store variant that sets IsOnPremiseAsOnline when constructed and returns a fixed title;
 * everything else is inherited from the online base store.
 */
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
    public class SPSOnPremiseServerInfoStore : SPS2013OnlineInfoStore
    {
        public SPSOnPremiseServerInfoStore()
        {
            IsOnPremiseAsOnline = true;
        }

        public override string Title
        {
            get
            {
                return "SharePoint 2019 As Online";
            }
        }
    }
}

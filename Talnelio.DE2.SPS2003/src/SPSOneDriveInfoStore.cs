/*
 * Online store variant flagged as personal storage by its constructor. It has the same shape as
 * SPSMicrosoftTeamsInfoStore and differs only in the fixed Title and Description text it returns.
 */
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
    public class SPSOneDriveInfoStore : SPS2013OnlineInfoStore
    {
        public SPSOneDriveInfoStore()
        {
            IsPersonalStorage = true;
        }

        public string Description
        {
            get
            {
                return "Connect to OneDrive";
            }
        }


        public override string Title
        {
            get
            {
                return "OneDrive";
            }
        }
    }
}

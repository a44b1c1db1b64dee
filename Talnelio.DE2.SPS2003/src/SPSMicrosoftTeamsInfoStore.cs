/*
 * Online store variant that sets IsPersonalStorage when constructed and returns fixed Title and
 * Description text; everything else is inherited from the online base.
 */
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
	public class SPSMicrosoftTeamsInfoStore : SPS2013OnlineInfoStore
	{
		public SPSMicrosoftTeamsInfoStore()
		{
			IsPersonalStorage = true;
		}

		public string Description
		{
			get
			{
				return "Connect to Microsoft Teams";
			}
		}


		public override string Title
		{
			get
			{
				return "Microsoft Teams";
			}
		}
	}
}

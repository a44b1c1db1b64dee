/*
 * Carries the single SPS2003 info store that a commit operation works on.
 */
namespace Talnelio.DE2.SPS2003
{
	public struct CommitToSPS2003Configuration
	{
		public SPS2003InfoStore InfoStore;
		
		public CommitToSPS2003Configuration( SPS2003InfoStore infoStore )
		{
			this.InfoStore = infoStore;
		}
	}
}

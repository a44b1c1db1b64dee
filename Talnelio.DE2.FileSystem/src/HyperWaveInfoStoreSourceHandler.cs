/*
 * Creates a source handler for an info store, adding nothing to the base handler.
 */
using CalneNia;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.FileSystem
{
	public class HyperWaveInfoStoreSourceHandler : InfoStoreSourceHandler
	{
        public HyperWaveInfoStoreSourceHandler(InfoStore infoStore)
			: base(infoStore)
		{
		}
	}
}

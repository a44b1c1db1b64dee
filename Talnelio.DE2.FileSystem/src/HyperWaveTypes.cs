#if HyperWave || FileSystem
using Talnelio.Common;

namespace Talnelio.DE2.FileSystem
{
	public enum HyperWaveTypes
	{
		Document=0,
		Folder=1,
		FSFolder=2,
		Link=3,
		URL=4,
		File=5,
		CGI=100,
		collection=101,
		Generic=102,
		Image=103,
		Movie=104,
		PostScript=105,
		Program=106,
		RegistryEntry=107,
		Remote=108,
		Scene=109,
		Sound=110,
		text=111
	}
}
#endif

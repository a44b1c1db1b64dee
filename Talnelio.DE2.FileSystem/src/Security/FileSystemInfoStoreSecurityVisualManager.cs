using Talnelio.DE2.BusinessLogic.Security;

namespace Talnelio.DE2.FileSystem.Security
{
	/// <summary>
	/// Adds nothing to the base visual manager; it gives both security types a concrete class to
	/// return.
	/// </summary>
	public class FileSystemInfoStoreSecurityVisualManager : InfoStoreSecurityVisualManager
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FileSystemInfoStoreSecurityVisualManager"/> class.
		/// </summary>
		/// <param name="infoStoreSecurity">The infoStore security.</param>
		public FileSystemInfoStoreSecurityVisualManager(InfoStoreSecurity infoStoreSecurity)
			: base(infoStoreSecurity)
		{
		}

	}
}

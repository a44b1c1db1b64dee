/*
 * Bundles the settings for a connect operation: the target info store, the machine name and
 * credentials, optional site URLs, and flags for reading all versions, loading the hierarchy only
 * and the supported lists. Each shorter constructor passes a default to the next, so only the last
 * constructor assigns fields.
 */
using System.Collections;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
	public struct ConnectToSPSConfiguration
	{
		public SPS2003InfoStore	InfoStore;
		public string			MachineName, UserName, Password;
		public ArrayList		SitesUrls;
		public bool				ReadAllVersions;
		public bool				HierarchyOnly;
		public int[]			SupportedLists;
		

		/// <summary>
		/// Through the chain, leaving out every optional argument yields SitesUrls null,
		/// hierarchyOnly false, readAllVersions true and SupportedLists null.
		/// </summary>
		public ConnectToSPSConfiguration( SPS2003InfoStore infoStore, string machineName, string userName, string password ) : this( infoStore, machineName, userName, password, (ICollection)null )
		{
		}

		public ConnectToSPSConfiguration( SPS2003InfoStore infoStore, string machineName, string userName, string password, ICollection sitesUrls ) : this( infoStore, machineName, userName, password, sitesUrls, false )
		{
		}
		
		public ConnectToSPSConfiguration( SPS2003InfoStore infoStore, string machineName, string userName, string password, ICollection sitesUrls, bool hierarchyOnly ) : this( infoStore, machineName, userName, password, sitesUrls, hierarchyOnly, true )
		{
		}

		public ConnectToSPSConfiguration( SPS2003InfoStore infoStore, string machineName, string userName, string password, ICollection sitesUrls, bool hierarchyOnly, bool readAllVersions ) : this( infoStore, machineName, userName, password, sitesUrls, hierarchyOnly, readAllVersions, null )
		{
		}

		public ConnectToSPSConfiguration( SPS2003InfoStore infoStore, string machineName, string userName, string password, ICollection sitesUrls, bool hierarchyOnly, bool readAllVersions, int[] supportedLists )
		{
			this.InfoStore = infoStore;
			this.MachineName = machineName;
			this.UserName = userName;
			this.Password = password;
			// The caller's collection is copied into a new ArrayList, so later changes to it do
			// not reach SitesUrls; a null collection stays null.
			this.SitesUrls = (sitesUrls == null ? null : new ArrayList(sitesUrls));
			this.ReadAllVersions = readAllVersions;
			this.HierarchyOnly = hierarchyOnly;
			this.SupportedLists = supportedLists;
		}
	}
}
